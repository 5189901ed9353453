/*
 * On spawn, a BPile converts the terrain of its own cell and removes itself: Seabeach becomes
 * EbbPile and WaterSea becomes Pile. On any other terrain the building stays as placed.
 */
using RimWorld;
using Verse;

namespace BiomeOcean
{
   public class Building_BPile : Building
    {
        TerrainDef Pile;

        TerrainDef EbbPile;

        TerrainDef Seabeach;

        TerrainDef WaterSea;
      
        public override void SpawnSetup()
        {
            //生成時地形チェック
            base.SpawnSetup();
            Pile = DefDatabase<TerrainDef>.GetNamed("Pile", true);
            EbbPile = DefDatabase<TerrainDef>.GetNamed("EbbPile", true);

            Seabeach = DefDatabase<TerrainDef>.GetNamed("Seabeach", true);
            WaterSea = DefDatabase<TerrainDef>.GetNamed("WaterSea", true);
            if (Find.TerrainGrid.TerrainAt(Position) == Seabeach && Pile != null)
            {
                Find.TerrainGrid.SetTerrain(Position, EbbPile);
                Destroy(DestroyMode.Vanish);
            }
            // Runs after the Seabeach check, but a cell just set to EbbPile no longer reads as
            // WaterSea, so at most one conversion happens.
            if (Find.TerrainGrid.TerrainAt(Position) == WaterSea && Pile != null)
            {
                Find.TerrainGrid.SetTerrain(Position, Pile);
                Destroy(DestroyMode.Vanish);
            }
        }
    }
}
