/*
 * Pawn confined to WaterShallow. On spawn and on each tick, if it is off WaterShallow it tries 70
 * random walkable cells within 70 of its position. It moves to the first passable WaterShallow
 * cell it finds, or else is destroyed (with DestroyMode.Kill when ticking). While walking, if its
 * next path cell is not WaterShallow, it tries to step the opposite way and ends its current job.
 */
using RimWorld;
using Verse.AI.Group;
using Verse;
using UnityEngine;
using Verse.AI;
using Verse.Sound;

namespace BiomeOcean
{
	public class FishPawn : Pawn
	{
        TerrainDef WaterShallow = DefDatabase<TerrainDef>.GetNamed("WaterShallow");
        public override void SpawnSetup()
		{
			base.SpawnSetup();
			if (Find.TerrainGrid.TerrainAt(Position) != WaterShallow)
			{
				for (int i = 0; i < 70; i++)
				{
                    IntVec3 randomCell = CellFinder.RandomClosewalkCellNear(Position, 70);
					if (Find.TerrainGrid.TerrainAt(randomCell) == WaterShallow && randomCell.Impassable() == false)
					{
						Position = randomCell;
						return;
					}
				}
				Destroy();
			}

		}
		public override void Tick()
		{
            base.Tick();

			TerrainDef Terrain = DefDatabase<TerrainDef>.GetNamed("WaterShallow");
			// Dead, destroyed or downed fish are left where they are.
			if (base.Dead || base.Destroyed || base.Downed)
			{
				return;
			}
			bool moving = pather.Moving;
			if (Find.TerrainGrid.TerrainAt(Position) != Terrain)
			{
				for (int i = 0; i < 70; i++)
				{
					IntVec3 randomCell = CellFinder.RandomClosewalkCellNear(Position, 70);
					if (Find.TerrainGrid.TerrainAt(randomCell) == Terrain && randomCell.Impassable() is false)
					{
						Position = randomCell;
						if (moving)
						{
							jobs.EndCurrentJob(JobCondition.Ongoing);
						}
						return;
					}
				}
				Destroy(DestroyMode.Kill);
				return;
			}
			if (moving && Find.TerrainGrid.TerrainAt(pather.nextCell) != Terrain)//目的地が海じゃかったら
			{
				var step = pather.nextCell - Position;
				// Each axis of the step is reversed. UnityEngine's integer Random.Range excludes
				// its maximum, so each component is 1 or -1; e.g. a step of (1,0,-1) becomes
				// (-1,0,1).
				if (step.x <= -1) step.x = Random.Range(1, 2);
				else if (step.x >= 1) step.x = -Random.Range(1, 2);
				if (step.z <= -1) step.z = Random.Range(1, 2);
				else if (step.z >= 1) step.z = -Random.Range(1, 2);
				IntVec3 result = Position + step;

				if (result.Impassable() == false &&
					Find.TerrainGrid.TerrainAt(result) == Terrain) //目的地　を　現在位置+リットから移動範囲予測　に代入
				{
					pather.nextCell = result;
				}
				
				// The job ends even when the reversed cell is rejected, so the fish stops instead
				// of walking onto other terrain.
				jobs.EndCurrentJob(JobCondition.Ongoing);
			}
		}
	}
}
