/*
 * Scores world squares for the ocean biome: -100 above elevation 0, 0 below -10 degrees or under
 * 2000 rainfall, otherwise 10.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace BiomeOcean
{
	public class BiomeWorker_Ocean : BiomeWorker
	{
		public override float GetScore(WorldSquare square)
		{
			if(square.elevation > 0f) 
			{
				return -100f;
			}
			if (square.temperature < -10f)
			{
				return 0f;
			}
			if (square.rainfall < 2000f)
			{
				return 0f;
			}
			return 10f;
		}
	}
}
