// Stand-in for the game's Verse.AI and Verse.AI.Group namespaces, not the game itself: jobs run a
// driver's toils in turn, pawns walk one cell a tick in a straight line, lords only group pawns.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public class JobDef : Def
    {
        public Type driverClass;
    }

    public enum TargetIndex { A }

    public struct TargetInfo
    {
        public Thing Thing;
        public static implicit operator TargetInfo(Thing t) => new TargetInfo { Thing = t };
    }
}

namespace Verse.AI
{
    public enum PathEndMode { Touch, InteractionCell }
    public enum Danger { Deadly }
    public enum TraverseMode { ByPawn }
    public enum JobCondition { Ongoing, Succeeded, Incompletable, InterruptForced }
    public enum ToilCompleteMode { Instant, PatherArrival, Delay }

    public class Job
    {
        public JobDef def;
        public TargetInfo targetA;
        public Job(JobDef def, TargetInfo targetA) { this.def = def; this.targetA = targetA; }
        /// <summary>
        /// GetTarget ignores its index and always returns targetA; the game's Job holds targetA,
        /// targetB and targetC and returns the one the index names.
        /// </summary>
        public TargetInfo GetTarget(TargetIndex ind) => targetA;
    }

    public class Toil
    {
        public Pawn actor;
        public Action initAction;
        public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
        public int defaultDuration;
        public List<Action> finishActions = new List<Action>();
        public List<Func<bool>> failConditions = new List<Func<bool>>();
        public void AddFinishAction(Action action) => finishActions.Add(action);
    }

    public static class ToilExtensions
    {
        public static Toil FailOn(this Toil toil, Func<bool> condition)
        {
            toil.failConditions.Add(condition);
            return toil;
        }

        /// <summary>Effecters are visual only, so nothing is shown.</summary>
        public static Toil WithEffect(this Toil toil, EffecterDef effectDef, TargetIndex ind) => toil;
    }

    public static class Toils_Goto
    {
        public static Toil GotoThing(TargetIndex ind, PathEndMode peMode)
        {
            Toil toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
            toil.initAction = delegate
            {
                Thing t = toil.actor.jobs.curJob.GetTarget(ind).Thing;
                // Touch here walks onto the target's own cell, while the game's Touch ends at a
                // cell touching the target.
                toil.actor.pather.StartPath(peMode == PathEndMode.InteractionCell ? t.InteractionCell : t.Position);
            };
            return toil;
        }
    }

    public abstract class JobDriver
    {
        public Pawn pawn;
        public Job job;
        private List<Toil> toils;
        private int curToilIndex = -1;
        private int ticksLeft;
        private Toil CurToil => curToilIndex >= 0 && curToilIndex < toils.Count ? toils[curToilIndex] : null;

        protected abstract IEnumerable<Toil> MakeNewToils();

        internal void Start()
        {
            toils = MakeNewToils().ToList();
            foreach (Toil t in toils) t.actor = pawn;
            ReadyForNextToil();
        }

        private void ReadyForNextToil()
        {
            CurToil?.finishActions.ForEach(a => a());
            curToilIndex++;
            if (CurToil == null)
            {
                pawn.jobs.EndCurrentJob(JobCondition.Succeeded);
                return;
            }
            ticksLeft = CurToil.defaultDuration;
            CurToil.initAction?.Invoke();
            if (CurToil.defaultCompleteMode == ToilCompleteMode.Instant) ReadyForNextToil();
        }

        internal void DriverTick()
        {
            Toil toil = CurToil;
            if (toil == null) return;
            if (toil.failConditions.Any(f => f()))
            {
                pawn.jobs.EndCurrentJob(JobCondition.Incompletable);
            }
            else if ((toil.defaultCompleteMode == ToilCompleteMode.PatherArrival && !pawn.pather.Moving) || (toil.defaultCompleteMode == ToilCompleteMode.Delay && --ticksLeft <= 0))
            {
                ReadyForNextToil();
            }
        }

        /// <summary>An ended job runs the finish actions of the toil it stopped in.</summary>
        internal void Cleanup()
        {
            Toil toil = CurToil;
            curToilIndex = toils.Count;
            toil?.finishActions.ForEach(a => a());
        }
    }

    /// <summary>A wild pawn with nothing to do now and then walks to a standable cell nearby.</summary>
    public class JobDriver_Wander : JobDriver
    {
        public static readonly JobDef Def = new JobDef { defName = "Wander", driverClass = typeof(JobDriver_Wander) };

        protected override IEnumerable<Toil> MakeNewToils()
        {
            Toil toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
            toil.initAction = () => pawn.pather.StartPath(CellFinder.RandomClosewalkCellNear(pawn.Position, 8));
            yield return toil;
        }
    }

    public class Pawn_JobTracker
    {
        private readonly Pawn pawn;
        public Job curJob;
        public JobDriver curDriver;
        public List<Job> jobQueue = new List<Job>();
        public Pawn_JobTracker(Pawn pawn) { this.pawn = pawn; }

        public void EndCurrentJob(JobCondition condition)
        {
            if (curJob == null) return;
            JobDriver driver = curDriver;
            curJob = null;
            curDriver = null;
            pawn.pather.StopDead();
            driver.Cleanup();
            foreach (Thing t in Find.Map.reservations.Where(r => r.Value == pawn).Select(r => r.Key).ToList()) Find.Map.reservations.Remove(t);
        }

        /// <summary>
        /// This StopAll only ends the current job and ignores ifLayingKeepLaying; queued jobs stay,
        /// whereas the game's StopAll also clears the job queue.
        /// </summary>
        public void StopAll(bool ifLayingKeepLaying = false) => EndCurrentJob(JobCondition.InterruptForced);

        public void JobTrackerTick()
        {
            // An idle pawn with no faction and an empty queue gets a wander job at random, about
            // once in 200 ticks; the game picks jobs through think trees instead.
            if (curJob == null && jobQueue.Count == 0 && pawn.Faction == null && Rand.Range(0, 200) == 0) jobQueue.Add(new Job(JobDriver_Wander.Def, default));
            if (curJob == null && jobQueue.Count > 0)
            {
                curJob = jobQueue[0];
                jobQueue.RemoveAt(0);
                curDriver = (JobDriver)Activator.CreateInstance(curJob.def.driverClass, true);
                curDriver.pawn = pawn;
                curDriver.job = curJob;
                curDriver.Start();
                return;
            }
            curDriver?.DriverTick();
        }
    }

    public class Pawn_PathFollower
    {
        private readonly Pawn pawn;
        private IntVec3 destination;
        private bool moving;
        public IntVec3 nextCell;
        public Pawn_PathFollower(Pawn pawn) { this.pawn = pawn; }
        public bool Moving => moving;

        /// <summary>nextCell is the cell the pawn steps onto on its next tick.</summary>
        public void StartPath(IntVec3 dest)
        {
            destination = dest;
            moving = pawn.Position != dest;
            nextCell = StepFrom(pawn.Position);
        }

        public void StopDead() => moving = false;

        private IntVec3 StepFrom(IntVec3 p) => p + new IntVec3(Math.Sign(destination.x - p.x), 0, Math.Sign(destination.z - p.z));

        public void PatherTick()
        {
            if (!moving) return;
            pawn.Position = nextCell;
            moving = nextCell != destination;
            nextCell = StepFrom(nextCell);
        }
    }

    public static class ReservationUtility
    {
        /// <summary>
        /// maxPawns is ignored, so a thing held by any other pawn cannot be reserved, whereas the
        /// game lets up to maxPawns pawns share one thing.
        /// </summary>
        public static bool CanReserve(this Pawn p, Thing target, int maxPawns = 1) =>
            !Find.Map.reservations.TryGetValue(target, out Pawn claimant) || claimant == p;

        public static void Reserve(this Pawn p, Thing target, int maxPawns = 1) => Find.Map.reservations[target] = p;

        /// <summary>No path finder here: a spawned target counts as reachable.</summary>
        public static bool CanReach(this Pawn p, Thing target, PathEndMode peMode, Danger maxDanger, bool canBash = false, TraverseMode mode = TraverseMode.ByPawn) => target.Spawned;
    }
}

namespace Verse.AI.Group
{
    public class LordJob
    {
    }

    public class Lord
    {
        public Faction faction;
        public LordJob LordJob;
        public List<Pawn> ownedPawns = new List<Pawn>();
        public void AddPawn(Pawn p) => ownedPawns.Add(p);
    }

    public class LordManager
    {
        public List<Lord> lords = new List<Lord>();
        public Lord LordOf(Pawn p) => lords.FirstOrDefault(l => l.ownedPawns.Contains(p));
    }

    public static class LordMaker
    {
        public static Lord MakeNewLord(Faction faction, LordJob lordJob, IEnumerable<Pawn> startingPawns)
        {
            Lord lord = new Lord { faction = faction, LordJob = lordJob };
            lord.ownedPawns.AddRange(startingPawns);
            Find.LordManager.lords.Add(lord);
            return lord;
        }
    }
}
