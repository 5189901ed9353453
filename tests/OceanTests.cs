/*
 * Covers the ocean mod in two ways. Most tests drive a host process through Game.Do and check the
 * printed look output, while OceanScoreRules, PileDriverStaysOnOtherTerrain and the end of
 * PlacementRulesForSeaStructures call the mod's classes in this process on a map from
 * Game.BareMap. The tests cover world generation, the ocean biome score, pile drivers, the sea
 * sand collector and pump, the tidal generator, fish and seaweed placement, the tide incident and
 * placement rules. Several save part way through a work cycle and then load, to check that
 * progress counters are stored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BiomeOcean;
using RimWorld.Planet;
using Verse;
using Xunit;

public class OceanTests
{
    [Fact]
    public void WorldGenerationPicksOceanOnlyBelowSeaLevel()
    {
        using Game g = new Game();
        Assert.Contains("Square 0: Ocean", g.Do("square -50 20 2500 Flat"));
        Assert.DoesNotContain("Ocean", g.Do("square 100 20 2500 Flat"));
    }

    [Fact]
    public void OceanScoreRules()
    {
        BiomeWorker_Ocean worker = new BiomeWorker_Ocean();
        // Elevation 1 is above sea level and scores -100, while elevation 0 still counts, as the
        // last case shows.
        Assert.Equal(-100f, worker.GetScore(new WorldSquare { elevation = 1f, temperature = 30f, rainfall = 3000f }));
        // Temperature -11 scores 0 but -10 passes, and rainfall 1999 scores 0 but 2000 passes, so
        // the bounds are -10 degrees and 2000 rainfall, both inclusive.
        Assert.Equal(0f, worker.GetScore(new WorldSquare { elevation = -10f, temperature = -11f, rainfall = 3000f }));
        Assert.Equal(0f, worker.GetScore(new WorldSquare { elevation = -10f, temperature = 30f, rainfall = 1999f }));
        Assert.Equal(10f, worker.GetScore(new WorldSquare { elevation = 0f, temperature = -10f, rainfall = 2000f }));
    }

    [Fact]
    public void PileDriverTurnsBeachAndSeaIntoPilesAndVanishes()
    {
        using Game g = new Game();
        string o = g.Do("terrain Seabeach 10 10", "terrain WaterSea 11 10", "spawn BPile 10 10", "spawn BPile 11 10", "look 10 10", "look 11 10", "look");
        // Both drivers report themselves gone, and the two assertions below show that one cell
        // became EbbPile and the other Pile.
        Assert.Equal(2, Regex.Matches(o, "Pile driver is gone").Count);
        Assert.Contains("Terrain EbbPile", o);
        Assert.Contains("Terrain Pile", o);
        Assert.DoesNotContain("Pile driver at", o);
    }

    [Fact]
    public void PileDriverStaysOnOtherTerrain()
    {
        Game.BareMap();
        Game.Terrain("Pile"); Game.Terrain("EbbPile"); Game.Terrain("Seabeach"); Game.Terrain("WaterSea");
        IntVec3 c = new IntVec3(5, 0, 5);
        Find.TerrainGrid.SetTerrain(c, Game.Terrain("Sand"));
        Thing pile = GenSpawn.Spawn(ThingMaker.MakeThing(new ThingDef { defName = "BPile", thingClass = typeof(Building_BPile) }), c);
        Assert.True(pile.Spawned);
        Assert.Equal("Sand", Find.TerrainGrid.TerrainAt(c).defName);
    }

    [Fact]
    public void CollectorDropsSeaSandWhilePoweredOnSeaAndKeepsItsCounter()
    {
        using Game g = new Game();
        // The water rectangle runs from 10 11 to 12 12, so the output cell at 11 10 stays dry;
        // after 4999 ticks nothing has dropped yet.
        g.Do("terrain WaterSea 10 11 12 12", "spawn SeaSandCollector 11 11", "tick 4999");
        Assert.DoesNotContain("SeaSand", g.Do("look 11 10"));
        string first = g.Do("tick 1", "look 11 10", "look 11 11");
        // The 5000th tick drops one stack of 5 to 14 sea sand.
        float n = Game.Number(first, @"Sea sand x(\d+) \(SeaSand\)");
        Assert.InRange(n, 5, 14);
        Assert.Contains("Status: collecting sea sand.", first);
        string second = g.Do("tick 5000", "look 11 10");
        // A second drop merges into the same stack, so exactly one stack is seen and it holds n
        // plus another 5 to 14.
        Assert.Single(Regex.Matches(second, @"\(SeaSand\)"));
        float m = Game.Number(second, @"Sea sand x(\d+) ");
        Assert.InRange(m, n + 5, n + 14);
        Assert.Contains("Status: offline.", g.Do("power 11 11 off", "tick 250", "look 11 11"));
        Assert.Contains("Status: not on sea water or a pile.", g.Do("power 11 11 on", "terrain Sand 11 11", "tick 250", "look 11 11"));

        // The save is taken 2500 ticks into the 5000-tick cycle. After the load, 2499 ticks leave
        // the stack at m and the next tick adds to it, so the loaded counter resumes from the
        // saved point.
        string saved = g.Do("terrain WaterSea 11 11", "tick 2500", "save /tmp/collector.xml", "tick 2500", "load /tmp/collector.xml", "look 11 11", "tick 2499", "look 11 10");
        Assert.Contains("Status: starting.", saved);
        // Only the output after the last look 11 10 command counts, which isolates the look taken
        // after 2499 ticks.
        Assert.Contains("x" + m + " (SeaSand)", saved.Substring(saved.LastIndexOf("look 11 10")));
        Assert.DoesNotContain("x" + m + " (SeaSand)", g.Do("tick 1", "look 11 10"));
    }

    [Fact]
    public void CollectorRefusedWhereItsInteractionSpotIsWater()
    {
        using Game g = new Game();
        // The water now reaches row 9 and so covers 11 10, the cell where the collector drops its
        // sand, and placement is refused; turning that cell to soil lets the same spawn succeed.
        string o = g.Do("terrain WaterSea 10 9 12 12", "spawn SeaSandCollector 11 11", "look");
        Assert.Contains("Cannot place SeaSandCollector: The interaction spot must be on the shore.", o);
        Assert.Contains("Spawned Sea sand collector", g.Do("terrain Soil 11 10", "spawn SeaSandCollector 11 11"));
    }

    [Fact]
    public void PumpTurnsNearestPileIntoSandWhilePowered()
    {
        using Game g = new Game();
        // The pump at 11 11 has a Pile one cell away at 11 12 and an EbbPile at 12 13, and only
        // the nearer one has turned to sand after 5000 ticks.
        g.Do("terrain WaterSea 11 11", "terrain Pile 11 12", "terrain EbbPile 12 13", "spawn SeaSandPump 11 11", "tick 5000");
        Assert.Contains("Terrain Sand", g.Do("look 11 12"));
        Assert.Contains("Terrain EbbPile", g.Do("power 11 11 off", "tick 5000", "look 12 13"));
        // Half a cycle runs before the save and half after, so the pile is sand only after the
        // second 2500 ticks.
        g.Do("power 11 11 on", "tick 2500", "save /tmp/pump.xml", "tick 2500");
        Assert.Contains("Terrain Sand", g.Do("look 12 13"));
        // Loading brings the EbbPile back, and 2500 more ticks finish it, which shows the saved
        // progress was kept.
        Assert.Contains("Terrain EbbPile", g.Do("load /tmp/pump.xml", "look 12 13"));
        Assert.Contains("Terrain Sand", g.Do("tick 2500", "look 12 13"));
    }

    [Fact]
    public void TidalGeneratorYieldsOnlyWithSeaContact()
    {
        using Game g = new Game();
        // Water covers 10 10 to 12 20, so the generator at 11 15 starts in contact with the sea.
        string o = g.Do("terrain WaterSea 10 10 12 20", "spawn TidalGenerator 11 15", "tick 250", "look 11 15");
        float output = Game.Number(o, @"output ([\d.]+) W");
        Assert.InRange(output, 1500f, 2000f);
        // Status reads high tide above 1800 W; the bar is output divided by 2000, so 1900 W shows
        // 0.95 full.
        Assert.Contains(output > 1800f ? "Status: high tide." : "Status: low tide.", o);
        Assert.Equal(output / 2000f, Game.Number(o, @"bar: ([\d.]+) full"), 2);
        // Turning 11 14 to sand drops the output to 0 W within one tick; loading the save brings
        // back the earlier output.
        o = g.Do("save /tmp/tidal.xml", "terrain Sand 11 14", "tick 1", "look 11 15");
        Assert.Contains("output 0 W", o);
        Assert.Contains("Status: no contact with the sea.", o);
        Assert.Contains("output " + output.ToString(System.Globalization.CultureInfo.InvariantCulture) + " W", g.Do("load /tmp/tidal.xml", "tick 1", "look 11 15"));
    }

    private static string SpawnOnLandInShallows(Game g, string def)
    {
        // Fills the map with shallows and then paints a 3 by 3 soil patch, so the spawn at its
        // centre lands on land at least two cells from water. The position is read back from the
        // spawn message, because the thing does not stay at 51 51.
        g.Do("terrain WaterShallow 0 0 99 99", "terrain Soil 50 50 52 52");
        Match m = Regex.Match(g.Do("spawn " + def + " 51 51"), @"at \((\d+), 0, (\d+)\)");
        return g.Do("look " + m.Groups[1].Value + " " + m.Groups[2].Value);
    }

    /// <summary>A wandering fish stops before leaving its patch; had it stepped off, it would
    /// most likely be moved onto the larger shallows to the east.</summary>
    [Fact]
    public void FishWandersOnItsShallowsIsMovedOntoShallowsAndDiesWithoutThem()
    {
        using Game g = new Game();
        g.Do("terrain WaterShallow 40 40 45 45", "terrain WaterShallow 60 0 99 99", "spawn Fish 42 42");
        // Samples the fish position ten times, 500 ticks apart.
        List<string> cells = Enumerable.Range(0, 10).Select(_ => Regex.Match(g.Do("tick 500", "look"), @"Fish at \((\d+), 0, (\d+)\)")).Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToList();
        Assert.All(cells, c => Assert.Matches("^4[0-5] 4[0-5]$", c));
        Assert.True(cells.Distinct().Count() > 3);
        // This helper paints shallows over the whole map, so the later sand fill is what takes
        // water away from the fish.
        Assert.Contains("Terrain WaterShallow", SpawnOnLandInShallows(g, "Fish"));
        string o = g.Do("terrain Sand 0 0 99 99", "tick 1", "look");
        Assert.Contains("Fish died.", o);
        Assert.Contains("Fish corpse at", o);
        Assert.DoesNotContain("Fish at", o);
    }

    [Fact]
    public void OceanPlantIsMovedOntoShallows()
    {
        using Game g = new Game();
        // The seaweed shows up on the look line just after the shallow water terrain.
        Assert.Contains("Terrain WaterShallow\nSeaweed (Seaweed)", SpawnOnLandInShallows(g, "Seaweed"));
    }

    [Fact]
    public void TideIncidentWaitsAfterItsWorkerIsMadeAndNeverOverlaps()
    {
        using Game g = new Game();
        // The first request at tick 100 is refused, and so is the one at tick 15099.
        Assert.Contains("refused", g.Do("tick 100", "incident Tide"));
        Assert.Contains("refused", g.Do("tick 14999", "incident Tide"));
        // At tick 15100, exactly 15000 ticks after the first request, the tide happens and starts
        // the TideMode condition.
        Assert.Contains("Incident Tide happened.", g.Do("tick 1", "incident Tide"));
        Assert.Contains("Condition TideMode", g.Do("look"));
        // While that condition runs, a second tide is refused; 30000 ticks later one is allowed
        // again.
        Assert.Contains("refused", g.Do("incident Tide"));
        Assert.Contains("happened", g.Do("tick 30000", "incident Tide"));
    }

    [Fact]
    public void PlacementRulesForSeaStructures()
    {
        using Game g = new Game();
        // Ship is refused on the default terrain at 20 20 and on sand at 21 20, but accepted on
        // WaterDeep at 22 20; the pump at 30 30 is refused.
        string o = g.Do("terrain Pile 10 10", "spawn BPile 10 10", "spawn Ship 20 20", "terrain Sand 21 20", "spawn Ship 21 20", "terrain WaterDeep 22 20", "spawn Ship 22 20", "spawn SeaSandPump 30 30");
        Assert.Contains("Cannot place BPile: A pile has already been driven here.", o);
        Assert.Equal(2, Regex.Matches(o, "Cannot place Ship: Must be placed on sea water or a pile.").Count);
        Assert.Contains("Spawned Ship at (22, 0, 20)", o);
        Assert.Contains("Cannot place SeaSandPump: Must be placed on sea water or a pile.", o);

        Game.BareMap();
        Find.TerrainGrid.SetTerrain(new IntVec3(3, 0, 3), Game.Terrain("WaterSea"));
        PlaceWorker_OnWaterSeaORPile pw = new PlaceWorker_OnWaterSeaORPile();
        // Called directly on the bare map, the place worker refuses a Wall on the sea water cell
        // with the TerrainCannotSupport key and accepts it on the soil cell next to it.
        Assert.Equal("PlaceWorker.TerrainCannotSupport", pw.AllowsPlacing(new ThingDef { defName = "Wall" }, new IntVec3(3, 0, 3), new Rot4(0)).Reason);
        Assert.True(pw.AllowsPlacing(new ThingDef { defName = "Wall" }, new IntVec3(4, 0, 3), new Rot4(0)).Accepted);
    }
}
