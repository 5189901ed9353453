/*
 * Plant that must stand on WaterShallow. On spawn elsewhere it tries 70 random walkable cells
 * within 70 of its position and moves to the first WaterShallow one; if none is found it destroys
 * itself.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace BiomeOcean
{
    public class Plant_Ocean : Plant
    {
        public override void SpawnSetup()
        {
            base.SpawnSetup();
            TerrainDef Terrain = DefDatabase<TerrainDef>.GetNamed("WaterShallow");
            if (Find.TerrainGrid.TerrainAt(Position) != Terrain)
            {
                for (int i = 0; i < 70; i++)
                {
                    IntVec3 randomCell = CellFinder.RandomClosewalkCellNear(Position, 70);
                    // Unlike FishPawn, this does not check whether the chosen cell is impassable.
                    if (Find.TerrainGrid.TerrainAt(randomCell) == Terrain)
                    {
                        Position = randomCell;
                        return;
                    }
                }
                Destroy();
            }
        }
    }
}
