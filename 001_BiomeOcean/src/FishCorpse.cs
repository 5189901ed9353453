/*
 * Fish corpse whose spawn setup only runs the base Corpse setup.
 */
using Verse;
using RimWorld;
using Verse.AI;
using Verse.AI.Group;
using UnityEngine;
using Verse.Sound;

namespace BiomeOcean
{
	public class FishCorpse : Corpse
	{
		public override void SpawnSetup()
		{
			base.SpawnSetup();
		}
	}
}
