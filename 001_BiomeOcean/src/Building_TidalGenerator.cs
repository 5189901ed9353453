using RimWorld;
using UnityEngine;
using Verse;
using System.Text;
using Verse.AI;

namespace BiomeOcean
{
    /// <summary>
    /// Yields power only while both its own cell and the cell one step behind it, along its
    /// rotation, are WaterSea; otherwise output is forced to zero.
    /// </summary>
    public class Building_TidalGenerator : Building_PowerPlant
    {
        private string info = "TidalGenerator.StatusTest".Translate();

        public int updateWeatherEveryXTicks = 250;

        private int ticksSinceWeatherUpdate;

        private float cachedPowerOutput;

        private int Burnticks = 40;

        private float spinPosition;

        /// <summary>
        /// Fraction of the maximum, which is 20 times base consumption. With basePowerConsumption
        /// -100 the maximum is 2000, so the 15 to 20 factor fills the bar from 0.75 to 1.0.
        /// </summary>
        private float PowerPercent => powerComp.PowerOutput / (-powerComp.Props.basePowerConsumption * 20f);

        private static readonly Material WindTurbineBarFilledMat =
            SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.5f, 0.475f, 0.1f));

        private static readonly Material WindTurbineBarUnfilledMat =
            SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.153f, 0.153f, 0.153f));

        private static Vector2 BarSize;

        public override void Draw()
        {
            //Add fillable bar like buildables use for power.
            base.Draw();
            GenDraw.FillableBarRequest r = default(GenDraw.FillableBarRequest);

            r.center = DrawPos + Vector3.up * 0.1f;
            r.size = BarSize;
            r.fillPercent = PowerPercent;
            r.filledMat = WindTurbineBarFilledMat;
            r.unfilledMat = WindTurbineBarUnfilledMat;
            r.margin = 0.15f;
            Rot4 rotation = base.Rotation;
            rotation.Rotate(RotationDirection.Clockwise);
            r.rotation = rotation;
            GenDraw.DrawFillableBar(r);
        }

        public override void SpawnSetup()
        {
            base.SpawnSetup();

            // Static, so the most recently spawned generator sets the bar size for all of them.
            // With def.size.z of 5 the bar is 2.5 long.
            BarSize = new Vector2(def.size.z - 2.5f, 0.06f); //線の太さと伸び
            spinPosition = Rand.Range(0f, 15f);
        }

        public override void Tick()
        {
            base.Tick();

            IntVec3 vect = new IntVec3();
            TerrainDef def1 = null;
            DefDatabase<TerrainDef>.GetNamed("WaterSea");

            Burnticks--;
            // Offsets z = -1 and z = 0 are the two cells checked. The early return also skips the
            // puff and reroll counters.
            for (int x = -1; x <= 0; x++)
            {
                vect = this.Position + new IntVec3(0, 0, x).RotatedBy(this.Rotation);
                def1 = Find.TerrainGrid.TerrainAt(vect);
                if (def1 != TerrainDef.Named("WaterSea"))
                {
                    info = "TidalGenerator.NoContactSea".Translate();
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
                // After the first 40 ticks, throws 8 puffs every 20 ticks along both long sides (x
                // = ±1, z from -1 to 2).
                if (!(this.Burnticks > 0))
                {
                    for (int x = -1; x <= 2; x++)
                    {
                        vect = this.Position + new IntVec3(1, 0, x).RotatedBy(this.Rotation);
                        MoteThrower.ThrowDustPuff(vect.ToVector3Shifted(), 1f);
                        vect = this.Position + new IntVec3(-1, 0, x).RotatedBy(this.Rotation);
                        MoteThrower.ThrowDustPuff(vect.ToVector3Shifted(), 1f);
                    }
                    this.Burnticks = 20;
                }

                this.ticksSinceWeatherUpdate++;
                // Rerolls every 250 ticks. With base -100 and a factor of 17, output is 1700 and
                // the status is Low; it shows High only above 18.
                if (this.ticksSinceWeatherUpdate >= this.updateWeatherEveryXTicks)
                {
                    float num = UnityEngine.Random.Range(15f, 20f);
                    this.ticksSinceWeatherUpdate = 0;
                    this.cachedPowerOutput = -(this.powerComp.Props.basePowerConsumption * num);
                    if (num > 18.0f)
                    {
                        info = "TidalGenerator.StatusHigh".Translate();
                    }
                    else
                    {
                        info = "TidalGenerator.StatusLow".Translate();
                    }
                }
            }
            // Written every tick, so the cached value comes back as soon as sea contact is
            // regained.
            this.powerComp.PowerOutput = this.cachedPowerOutput;
        }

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
            // Only the output is saved. The tick counter and status text start fresh on load, and
            // the saved output holds until the next reroll.
            Scribe_Values.LookValue<float>(ref this.cachedPowerOutput, "cachedPowerOutput", 0.0f, false);
        }
    }

}
