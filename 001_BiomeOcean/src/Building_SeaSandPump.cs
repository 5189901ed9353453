/*
 * Powered pump that gradually turns the Pile and EbbPile terrain around it into Sand. While
 * powered, TickRare adds 250 to a tick counter. Once the counter reaches TicksPerCell,
 * ExpandSandField converts one matching cell among the first 25 radial offsets around the pump,
 * and the counter restarts.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace BiomeOcean
{
    public class Building_SeaSandPump : Building
    {
        private int ticksSinceExpand;

        private int timesExpanded;

        private CompPowerTrader powerComp;

        private TerrainDef SandDef;

        private int MaxCellsToAffect = 25;

        private int TicksPerCell = 5000;

        private void ExpandSandField()
        {
            // GenRadial.RadialPattern is ordered by distance from the centre and index 0 is the
            // pump's own cell, so breaking at the first match converts the nearest Pile or EbbPile
            // cell.
            for (int i = 0; i < MaxCellsToAffect; i++)
            {
                IntVec3 current = Position + GenRadial.RadialPattern[i];
                if (current.InBounds())
                {
                    TerrainDef Pile= DefDatabase<TerrainDef>.GetNamed("Pile", true);
                        TerrainDef EbbPile= DefDatabase<TerrainDef>.GetNamed("EbbPile", true);
                    if (Find.TerrainGrid.TerrainAt(current) == Pile || Find.TerrainGrid.TerrainAt(current) == EbbPile)
                    {
                        Find.TerrainGrid.SetTerrain(current, SandDef);
                        break;
                    }
                }
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.LookValue(ref ticksSinceExpand, "ticksSinceExpand");
            Scribe_Values.LookValue(ref timesExpanded, "timesExpanded");
        }

        public override void SpawnSetup()
        {
            base.SpawnSetup();
            powerComp = GetComp<CompPowerTrader>();
            SandDef = DefDatabase<TerrainDef>.GetNamed("Sand", true);

            timesExpanded = 0;
        }

        public override void TickRare()
        {
            if (!powerComp.PowerOn)
            {
                return;
            }
            // Adds 250, the rare tick interval, so the counter is in game ticks: 5000 / 250 = 20
            // powered rare ticks per converted cell.
            ticksSinceExpand += 250;
            if (ticksSinceExpand >= TicksPerCell)
            {
                ExpandSandField();
                // Reset even when no Pile or EbbPile cell was found, so the next attempt is
                // another full cycle away.
                ticksSinceExpand = 0;
            }

            MoteThrower.ThrowDustPuff(Position.ToVector3Shifted(), 1f);
        }
    }

}
