/*
 * Powered building standing on WaterSea or Pile that periodically produces SeaSand at its
 * interaction cell. TickRare checks the terrain under it, then, while powered, counts rare ticks
 * and calls CollectSand every 20th. CollectSand adds to an existing SeaSand stack there or spawns
 * a new one. Each TickRare stores a status text in info, which GetInspectString appends below the
 * base inspect text.
 */
using System.Linq;
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;

namespace BiomeOcean
{
	public class Building_SeaSandCollector : Building
	{
		private int rareTicksSinceCollect;

		private CompPowerTrader powerComp;

		private string info= "TidalGenerator.StatusTest".Translate();

		public static readonly ThingDef SeaSandDef = DefDatabase<ThingDef>.GetNamed("SeaSand", true);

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
			// Saved under the key "ticksSinceExpand", so progress toward the next batch survives
			// save and load.
			Scribe_Values.LookValue(ref rareTicksSinceCollect, "ticksSinceExpand");
		}

		public override void SpawnSetup()
		{
			base.SpawnSetup();
			powerComp = GetComp<CompPowerTrader>();
		}

		public override void TickRare()
		{
            string terrain = Find.TerrainGrid.TerrainAt(Position).defName;
            // Any other terrain under the building stops collection and leaves the counter where
            // it is.
            if (terrain != "WaterSea" && terrain != "Pile")
            {
				info= "SSC.StateAbnormal".Translate();
				return;
            }
            if (this.powerComp.PowerOn){
                info= "SSC.SetateNormal".Translate();
                rareTicksSinceCollect++;
				// Twenty rare ticks at the game's 250 ticks per rare tick is 5000 ticks between
				// batches.
				if (rareTicksSinceCollect >= 20)

				{
					CollectSand();
                    rareTicksSinceCollect = 0;
                }

				MoteThrower.ThrowDustPuff(Position.ToVector3Shifted(), 1f);
			}else{
				info= "TidalGenerator.StatusOffline".Translate();
			}
		}

		private void CollectSand()
		{
			// Adds the batch to the first SeaSand stack on the interaction cell, up to its stack
			// limit. A new stack is spawned only when none is there.
			Thing seaSand = FindSeaSand;
			int amount;
			if (seaSand != null)
			{
				amount = Rand.Range(5, 15);
				// Mathf.Min caps the stack at SeaSandDef.stackLimit, so sand that would exceed the
				// limit is not spawned anywhere; e.g. a stack one short of the limit only gains 1.
				seaSand.stackCount  = Mathf.Min(seaSand.stackCount + amount, SeaSandDef.stackLimit);
			}
			else
			{
				Thing thing = ThingMaker.MakeThing(SeaSandDef);
				thing.stackCount = Rand.Range(5, 15);
				GenSpawn.Spawn(thing, this.InteractionCell);
			}
		}

		private Thing FindSeaSand
		{
			get
			{
				foreach (Thing item in Find.ThingGrid.ThingsListAt(this.InteractionCell))
				{
					if (item.def == SeaSandDef)
					{
						return item;
					}
				}
				return null;
			}
		}
	}

}
