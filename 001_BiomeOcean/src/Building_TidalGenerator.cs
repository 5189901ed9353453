/*
 * Tidal power plant whose output depends on contact with WaterSea. Each tick it checks two cells
 * under it; if either is not WaterSea, output drops to 0 at once. While in contact and switched
 * on, it rerolls output every 250 ticks as basePowerConsumption times a random factor from 15 to
 * 20, negated, and keeps it in cachedPowerOutput, which is written to the power comp each tick.
 * Draw shows that output as a bar, and the info text set in Tick appears in the inspect string.
 */
using RimWorld;
using UnityEngine;
using Verse;
using System.Text;
using Verse.AI;

namespace BiomeOcean
{
    public class Building_TidalGenerator : Building_PowerPlant
    {
        private string info = "TidalGenerator.StatusTest".Translate();

        public int updateOutputEveryXTicks = 250;

        private int ticksSinceOutputUpdate;

        private float cachedPowerOutput;

        private int puffTicks = 40;

        private float spinPosition;

        /// <summary>
        /// Output as a fraction of 20 times the negated basePowerConsumption. E.g. with
        /// basePowerConsumption -100 and factor 17, output is 1700 and the bar is 1700 / 2000 =
        /// 0.85 full, so a running generator shows 0.75 to 1.
        /// </summary>
        private float PowerPercent => powerComp.PowerOutput / (-powerComp.Props.basePowerConsumption * 20f);

        private static readonly Material PowerBarFilledMat =
            SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.5f, 0.475f, 0.1f));

        private static readonly Material PowerBarUnfilledMat =
            SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.153f, 0.153f, 0.153f));

        /// <summary>
        /// Static, so every tidal generator shares one bar size, rewritten from def.size.z on each
        /// spawn.
        /// </summary>
        private static Vector2 BarSize;

        public override void Draw()
        {
            //Add fillable bar like buildables use for power.
            base.Draw();
            GenDraw.FillableBarRequest r = default(GenDraw.FillableBarRequest);

            r.center = DrawPos + Vector3.up * 0.1f;
            r.size = BarSize;
            r.fillPercent = PowerPercent;
            r.filledMat = PowerBarFilledMat;
            r.unfilledMat = PowerBarUnfilledMat;
            r.margin = 0.15f;
            Rot4 rotation = base.Rotation;
            rotation.Rotate(RotationDirection.Clockwise);
            r.rotation = rotation;
            GenDraw.DrawFillableBar(r);
        }

        public override void SpawnSetup()
        {
            base.SpawnSetup();

            // E.g. a def 4 cells deep gives a bar 1.5 long.
            BarSize = new Vector2(def.size.z - 2.5f, 0.06f); //線の太さと伸び
            spinPosition = Rand.Range(0f, 15f);
        }

        public override void Tick()
        {
            base.Tick();

            puffTicks--;
            // Checks rotated offsets (0,0,-1) and (0,0,0), so both the origin cell and the cell at
            // rotated offset (0,0,-1) must be WaterSea.
            for (int z = -1; z <= 0; z++)
            {
                TerrainDef terrain = Find.TerrainGrid.TerrainAt(this.Position + new IntVec3(0, 0, z).RotatedBy(this.Rotation));
                if (terrain != TerrainDef.Named("WaterSea"))
                {
                    info = "TidalGenerator.NoContactSea".Translate();
                    // Returning here skips the write at the end, so cachedPowerOutput keeps its
                    // old value and is applied again once contact returns.
                    this.powerComp.PowerOutput = 0;
                    return;
                }
            }
            if (this.powerComp == null || !this.powerComp.PowerOn)
            {
                this.cachedPowerOutput = 0f;
                info = "TidalGenerator.StatusOffline".Translate();
            }
            else
            {
                // puffTicks starts at 40 and is reset to 20, so the first puffs come 40 ticks in
                // and then every 20 ticks. The countdown keeps running while off or out of water,
                // so puffs come at once when output resumes.
                if (!(this.puffTicks > 0))
                {
                    // Rotated x of -1 and +1 with z from -1 to 2 gives eight dust puffs, four on
                    // each side.
                    for (int z = -1; z <= 2; z++)
                    {
                        IntVec3 cell = this.Position + new IntVec3(1, 0, z).RotatedBy(this.Rotation);
                        MoteThrower.ThrowDustPuff(cell.ToVector3Shifted(), 1f);
                        cell = this.Position + new IntVec3(-1, 0, z).RotatedBy(this.Rotation);
                        MoteThrower.ThrowDustPuff(cell.ToVector3Shifted(), 1f);
                    }
                    this.puffTicks = 20;
                }

                this.ticksSinceOutputUpdate++;
                // ticksSinceOutputUpdate is not saved, so after loading it restarts at 0 while the
                // restored cachedPowerOutput stays in effect.
                if (this.ticksSinceOutputUpdate >= this.updateOutputEveryXTicks)
                {
                    float factor = UnityEngine.Random.Range(15f, 20f);
                    this.ticksSinceOutputUpdate = 0;
                    this.cachedPowerOutput = -(this.powerComp.Props.basePowerConsumption * factor);
                    // A factor above 18 reports high output; 15 to 18 reports low.
                    if (factor > 18.0f)
                    {
                        info = "TidalGenerator.StatusHigh".Translate();
                    }
                    else
                    {
                        info = "TidalGenerator.StatusLow".Translate();
                    }
                }
            }
            this.powerComp.PowerOutput = this.cachedPowerOutput;
        }

        /// <summary>
        /// Returns the same cached value that Tick writes to the comp.
        /// </summary>
        protected override float DesiredPowerOutput => cachedPowerOutput;

        public override string GetInspectString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(base.GetInspectString());
            stringBuilder.AppendLine();
            stringBuilder.Append(info);
            return stringBuilder.ToString();
        }

        public override void ExposeData()
        {
            base.ExposeData();
            // The puff timer and info are not saved either; info starts again from its field
            // initializer after loading.
            Scribe_Values.LookValue<float>(ref this.cachedPowerOutput, "cachedPowerOutput", 0.0f, false);
        }
    }

}
