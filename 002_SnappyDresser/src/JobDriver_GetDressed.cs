/*
 * Drives a pawn to the target's interaction cell, then holds it in place for one second of game
 * time with the research effect. When that second toil finishes, it opens the dresser window for
 * the pawn. The toils run in the order they are yielded.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace Snappy_Dresser
{
    internal class JobDriver_GetDressed : JobDriver
    {
        const TargetIndex Tar = TargetIndex.A;

        protected override IEnumerable<Toil> MakeNewToils()
        {
            // The FailOn condition always returns false, so it adds no failure check to the walk.
            Toil toilGoto = Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.InteractionCell).FailOn(delegate
            {
                return false;
            });
            yield return toilGoto;
            yield return Toils_UseDresser(pawn);
            yield break;
        }

        private void ShowDresserUI(Pawn pawn)
        {
            DresserUI window = new DresserUI(pawn);
            Find.WindowStack.Add(window);
        }
        /// <summary>
        /// Builds a one-second stand-still toil with the research effect and an empty finish
        /// action.
        /// </summary>
        private Toil Toils_GetUniform(Pawn pawn)
        {   
            Toil toil = null;
            toil = new Toil
            {
                initAction = delegate
                {
                    toil.actor.pather.StopDead();
                },
                defaultCompleteMode = ToilCompleteMode.Delay,
                defaultDuration = GenDate.SecondsToTicks(1f)
            };
            toil.WithEffect(EffecterDef.Named("Research"), TargetIndex.A);
            toil.AddFinishAction(delegate { });
            return toil;
        }

        private Toil Toils_UseDresser(Pawn pawn)
        {
            // The variable is declared before it is assigned so that the initAction lambda can
            // refer to the toil it belongs to.
            Toil toil = null;
            toil = new Toil
            {
                initAction = delegate
                {
                    toil.actor.pather.StopDead();
                },
                defaultCompleteMode = ToilCompleteMode.Delay,
                defaultDuration = GenDate.SecondsToTicks(1f)
            };
            toil.WithEffect(EffecterDef.Named("Research"), TargetIndex.A);
            // The dresser window is opened by the finish action, so it appears only after the toil
            // ends.
            toil.AddFinishAction(delegate { ShowDresserUI(pawn);  } );
            return toil;
        }

    }
}
