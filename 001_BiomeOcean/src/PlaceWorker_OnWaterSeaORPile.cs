/*
 * Placement rule for buildings on sea terrain. Pile, SeaSandPump, SeaSandCollector and BPile must
 * go on Pile, WaterSea, EbbPile or Seabeach. Ship must go on WaterShallow, WaterDeep or WaterSea.
 * Any other def using this worker is refused on those four sea terrains. Further checks refuse a
 * BPile on an existing Pile or EbbPile, and a SeaSandCollector whose cell at rotated offset
 * (0,0,-1) is water, Marsh or Seabeach.
 */
using Verse;


namespace BiomeOcean
{
    public class PlaceWorker_OnWaterSeaORPile : PlaceWorker
    {
        public override AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot)
        {
            string terrain = Find.TerrainGrid.TerrainAt(loc).defName;
            if (checkingDef.defName == "Pile" || checkingDef.defName == "SeaSandPump" || checkingDef.defName == "SeaSandCollector" || checkingDef.defName == "BPile" || checkingDef.defName == "Ship")
            {
                if (checkingDef.defName == "Ship")
                {
                    // Ship is decided here alone; it never reaches the sea-terrain branch below.
                    if (terrain == "WaterShallow" || terrain == "WaterDeep" || terrain == "WaterSea") { return AcceptanceReport.WasAccepted; }
                    else { return "PlaceWorker.MustWaterSeaOrPile".Translate(); }
                }
                if (terrain == "Pile" || terrain == "WaterSea" || terrain == "EbbPile" || terrain == "Seabeach")
                {
                    // Cell at rotated offset (0,0,-1) from the placement cell; only the
                    // SeaSandCollector check below reads it.
                    TerrainDef interactionTerrain = Find.TerrainGrid.TerrainAt(loc + new IntVec3(0, 0, -1).RotatedBy(rot));
                    if (checkingDef.defName == "Ship" && terrain != "WaterShallow" && terrain != "WaterDeep" && terrain != "WaterSea")
                    {
                        return "PlaceWorker.MustWaterSeaOrPile".Translate();
                    }
                    if (checkingDef.defName == "BPile")
                    {
                        if (terrain == "Pile" || terrain == "EbbPile")
                        {

                            return "PlaceWorker.AlreadyPile".Translate();
                        }
                    }
                    if (checkingDef.defName == "SeaSandCollector")
                    {
                        // The cell must be none of these five terrains, so water, Marsh or
                        // Seabeach there blocks placement.
                        if (interactionTerrain == TerrainDef.Named("WaterShallow") || interactionTerrain == TerrainDef.Named("WaterDeep") || interactionTerrain == TerrainDef.Named("Marsh") || interactionTerrain == TerrainDef.Named("WaterSea") || interactionTerrain == TerrainDef.Named("Seabeach"))
                        {
                            return new AcceptanceReport("PlaceWorker.InteractivePointMustshore".Translate());
                        }
                    }
                    return AcceptanceReport.WasAccepted;
                }
                return "PlaceWorker.MustWaterSeaOrPile".Translate();
            }
            // Defs outside the list above are refused on the four sea terrains and accepted
            // anywhere else.
            if (terrain == "Pile" || terrain == "WaterSea" || terrain == "Seabeach" || terrain == "EbbPile")
            {
                return "PlaceWorker.TerrainCannotSupport".Translate();
            }
            return AcceptanceReport.WasAccepted;
        }
    }
}
