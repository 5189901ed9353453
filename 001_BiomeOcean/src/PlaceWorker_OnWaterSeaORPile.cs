using Verse;


namespace BiomeOcean
{
    /// <summary>
    /// The sea structures listed below need sea terrain. Every other def is refused on Pile,
    /// WaterSea, Seabeach and EbbPile.
    /// </summary>
    public class PlaceWorker_OnWaterSeaORPile : PlaceWorker
    {
        public override AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot)
        {
            string terrain = Find.TerrainGrid.TerrainAt(loc).defName;
            IntVec3 vect = new IntVec3();
            TerrainDef def1 = null;
            if (checkingDef.defName == "Pile" || checkingDef.defName == "SeaSandPump" || checkingDef.defName == "SeaSandCollector" || checkingDef.defName == "BPile" || checkingDef.defName == "Ship")
            {
                // A ship accepts any water, including shallow and deep, but not Pile or beach.
                if (checkingDef.defName == "Ship")
                {
                    if (terrain == "WaterShallow" || terrain == "WaterDeep" || terrain == "WaterSea") { return AcceptanceReport.WasAccepted; }
                    else { return "PlaceWorker.MustWaterSeaOrPile".Translate(); }
                }
                // Piles, pumps and collectors need Pile, WaterSea, EbbPile or Seabeach.
                if (terrain == "Pile" || terrain == "WaterSea" || terrain == "EbbPile" || terrain == "Seabeach")
                {
                    // The cell one step toward -z after rotation. The collector is refused if that
                    // cell is water, marsh or beach.
                    vect = loc + new IntVec3(0, 0, -1).RotatedBy(rot);
                    def1 = Find.TerrainGrid.TerrainAt(vect);
                    if (checkingDef.defName == "Ship" && terrain != "WaterShallow" && terrain != "WaterDeep" && terrain != "WaterSea")
                    {
                        return "PlaceWorker.MustWaterSeaOrPile".Translate();
                    }
                    // A pile can only be driven where none exists yet, so only on WaterSea or
                    // Seabeach.
                    if (checkingDef.defName == "BPile")
                    {
                        if (terrain == "Pile" || terrain == "EbbPile")
                        {

                            return "PlaceWorker.AlreadyPile".Translate();
                        }
                    }
                    if (checkingDef.defName == "SeaSandCollector")
                    {
                        if (def1 == TerrainDef.Named("WaterShallow") || def1 == TerrainDef.Named("WaterDeep") || def1 == TerrainDef.Named("Marsh") || def1 == TerrainDef.Named("WaterSea") || def1 == TerrainDef.Named("Seabeach"))
                        {
                            return new AcceptanceReport("PlaceWorker.InteractivePointMustshore".Translate());
                        }
                    }
                    return AcceptanceReport.WasAccepted;
                }
                return "PlaceWorker.MustWaterSeaOrPile".Translate();
            }
            // Ordinary buildings cannot stand on sea or pile terrain.
            if (terrain == "Pile" || terrain == "WaterSea" || terrain == "Seabeach" || terrain == "EbbPile")
            {
                return "PlaceWorker.TerrainCannotSupport".Translate();
            }
            return AcceptanceReport.WasAccepted;
        }
    }
}
