/*
 * Lets the storyteller start this map condition only 15000 ticks after the worker is created, and
 * not while a TideMode condition is active.
 */
namespace BiomeOcean
{
    using RimWorld;
    using Verse;
    using Verse.AI;
    using Verse.AI.Group;
    using Verse.Sound;
    public class IncidentWorker_StartWaveMode : IncidentWorker_MakeMapCondition
    {
        /// <summary>
        /// Set once at construction, so the delay counts from that tick.
        /// </summary>
        private int startTick = Find.TickManager.TicksGame;

        protected override bool StorytellerCanUseNowSub()
        {
            return Find.TickManager.TicksGame >= this.startTick + 15000 && !Find.MapConditionManager.ConditionIsActive(MapConditionDef.Named("TideMode"));
        }
    }
}
