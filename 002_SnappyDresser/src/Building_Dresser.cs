/*
 * Provides a colonist building that can hide colonists' overhead apparel and sends a pawn to
 * change apparel colours. ToggleStarted flips the saved invisibleHelm flag. While it is set,
 * TickRare runs RemoveHelmAll every fifth rare tick to strip overhead graphics from free
 * colonists. Turning it off calls RemoveHelmAll at once, which rebuilds their apparel graphics.
 * GetFloatMenuOptions checks reservation and reachability, then queues a GetDressed job on this
 * building. That job leads to the dresser window.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Verse;
using Verse.AI;
using RimWorld;

namespace Snappy_Dresser
{
    public class Building_Dresser : Building
    {
        /// <summary>
        /// When true, overhead apparel is taken out of colonists' drawn graphics; the flag is saved
        /// and shown in the inspect string.
        /// </summary>
        public bool invisibleHelm = false;
        /// <summary>
        /// Looked up by name when the building object is created; the float menu builds its jobs
        /// from this def.
        /// </summary>
        JobDef GetDressed = DefDatabase<JobDef>.GetNamed("GetDressed");

        /// <summary>
        /// Each dresser reads and writes its own list, so nothing carries over into another game.
        /// </summary>
        public List<UniformItem> UniformColours = new List<UniformItem>();

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Collections.LookList<UniformItem>(ref UniformColours, "Uniform", LookMode.Deep);

              Scribe_Values.LookValue<bool>(ref this.invisibleHelm, "invisibleHelm", false, false);
            // If loading leaves the list null, it is replaced with an empty one so code reading it
            // always gets a list.
            if (UniformColours == null)
            {
                UniformColours = new List<UniformItem>();
            }
        }

        public static Texture2D hideIcon = ContentFinder<Texture2D>.Get("UI/HideIcon", true);
        public static Texture2D showIcon = ContentFinder<Texture2D>.Get("UI/ShowIcon", true);

        /// <summary>
        /// One command object is reused; GetGizmos rewrites its label, description, icon and action
        /// on every call so they match the current flag.
        /// </summary>
        private Command_Action item = new Command_Action();
        /// <summary>
        /// Counts rare ticks since the last removal pass; ToggleStarted sets it to 5 so that hiding
        /// takes effect on the very next rare tick.
        /// </summary>
        private int rareTicksSinceRemoval = 5;
        
        public override IEnumerable<Gizmo> GetGizmos()
        {
            item.disabled = false;

            if (!invisibleHelm)
            {
                item.defaultLabel = "Snappy.HideHelmLable".Translate();
                item.defaultDesc = "Snappy.HideHelmDesc".Translate();
                item.icon = hideIcon;
            }
            else
            {
                item.defaultLabel = "Snappy.ShowHelmLable".Translate();
                item.defaultDesc = "Snappy.ShowHelmDesc".Translate();
                item.icon = showIcon;
            }
            item.activateSound = SoundDefOf.Click;
            item.action = ToggleStarted;
            // A fixed group key lets the commands of several selected dressers share one button.
            item.groupKey = 887767441;
            foreach (Gizmo gizmo in base.GetGizmos())
            {
                yield return gizmo;
            }
            yield return item;
        }

        /// <summary>
        /// Example: hiding sets the counter to 5, and the next TickRare raises it to 6, which is 5
        /// or more, so a removal pass runs. Showing resets the counter to 0 and calls RemoveHelmAll
        /// right away; with the flag now false, that call rebuilds the graphics.
        /// </summary>
        public void ToggleStarted()
        {
            invisibleHelm = !invisibleHelm;
            rareTicksSinceRemoval = 5;
            if(!invisibleHelm)
            {
                rareTicksSinceRemoval = 0;
                RemoveHelmAll();
            }
        }

        private void RemoveHelmAll()
        {
            var colonists = Find.MapPawns.FreeColonistsSpawned;
            foreach (var pawn in colonists)
            {
                if (!pawn.RaceProps.Humanlike) { break; }
                    if (!invisibleHelm)
                    {
                        // Rebuilding the apparel graphics brings back any overhead layers removed
                        // by earlier passes.
                        pawn.Drawer.renderer.graphics.ResolveApparelGraphics();
                    }
                    else
                    {
                        var wornApparel = pawn.apparel.WornApparelInDrawOrder;
                        foreach (Apparel a in wornApparel)
                        {
                            // Only apparel whose last layer is Overhead is affected. Its graphic
                            // record is fetched for the wearer's body type and removed from the
                            // renderer's list, so the item stays worn but is not drawn.
                            if (a.def.apparel.LastLayer == ApparelLayer.Overhead)
                            {
                                ApparelGraphicRecord record;
                                ApparelGraphicRecordGetter.TryGetGraphicApparel(a, a.wearer.story.BodyType, out record);
                                a.wearer.Drawer.renderer.graphics.apparelGraphics.Remove(record);

                                }
                            }
                        }
                    }
            }

        public override string GetInspectString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(base.GetInspectString());
            // Puts the helm status on its own line below the base inspect text.
            stringBuilder.AppendLine();

            if (this.invisibleHelm)
            {
                stringBuilder.Append("Snappy.HelmInvisibleInfo".Translate());
            }
            else
            {
                stringBuilder.Append("Snappy.HelmVisibleInfo".Translate());
            }
            return stringBuilder.ToString();
        }

        public override void TickRare()
        {
            base.TickRare();
            rareTicksSinceRemoval++;
            // A pass runs once the counter reaches 5, and then the counter restarts at 0. Passes
            // therefore repeat every fifth rare tick and strip overhead graphics rebuilt in
            // between, for example by the dresser window when it closes.
            if(rareTicksSinceRemoval >= 5 && invisibleHelm)
            {
                RemoveHelmAll();
                rareTicksSinceRemoval = 0;
            }
        }

        public override IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn myPawn)
        {
            List<FloatMenuOption> list = new List<FloatMenuOption>();
            // Reservation is checked before reachability. Each failure returns a single option
            // with a null action that names the reason.
            if (!myPawn.CanReserve(this, 1))
            {
                FloatMenuOption cannotUseReserved = new FloatMenuOption("CannotUseReserved".Translate(), null);
                return new List<FloatMenuOption>
                {
                    cannotUseReserved
                };
            }
            if (!myPawn.CanReach(this, PathEndMode.Touch, Danger.Deadly, false, TraverseMode.ByPawn))
            {
                FloatMenuOption cannotUseNoPath = new FloatMenuOption("CannotUseNoPath".Translate(), null);
                return new List<FloatMenuOption>
                {
                    cannotUseNoPath
                };
            }
            Action action = delegate
            {
                // Choosing the option queues the GetDressed job on this dresser, stops the pawn's
                // current jobs and reserves the dresser for one pawn.
                Job job = new Job(GetDressed, this);
                            myPawn.QueueJob(job);
                            myPawn.jobs.StopAll(false);
                            myPawn.Reserve(this, 1);
            };
            FloatMenuOption item = new FloatMenuOption("Snappy.ChangeColor".Translate(), action);
            list.Add(item);
            return list;
        }

        public override void SpawnSetup()
        {
            base.SpawnSetup();
        }
    }
}
