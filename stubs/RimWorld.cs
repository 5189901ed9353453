// Stand-in for the game's RimWorld and RimWorld.Planet namespaces, not the game itself: only the
// members that the mods call, each written from how they call it.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld.Planet;
using UnityEngine;
using Verse;
using Verse.AI.Group;
using Verse.Sound;

namespace RimWorld
{
    public enum TechLevel : byte { Undefined = 0, Animal = 1, Neolithic = 2, Medieval = 3, Industrial = 4, Spacer = 5, Ultra = 6, Transcendent = 7 }

    public class StatDef : Def
    {
        public float defaultBaseValue;
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    public static class StatExtension
    {
        /// <summary>
        /// The stuff argument is ignored here: the value is the def's own statBases entry or else
        /// the stat's default. The game's stat calculation also applies the stuff's factors and
        /// offsets.
        /// </summary>
        public static float GetStatValueAbstract(this BuildableDef def, StatDef stat, ThingDef stuff = null) =>
            (def as ThingDef)?.statBases.FirstOrDefault(m => m.stat == stat)?.value ?? stat.defaultBaseValue;
    }

    public class StuffCategoryDef : Def
    {
    }

    public class StuffProperties
    {
        public List<StuffCategoryDef> categories = new List<StuffCategoryDef>();
        public bool CanMake(ThingDef t) => t.stuffCategories != null && t.stuffCategories.Any(categories.Contains);
    }

    public static class GenDate
    {
        public static int SecondsToTicks(float seconds) => Mathf.RoundToInt(60f * seconds);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute
    {
    }

    [DefOf] public static class ThingDefOf { public static ThingDef Silver, Components, Apparel_PersonalShield; }
    [DefOf] public static class ThingCategoryDefOf { public static ThingCategoryDef Resources; }
    [DefOf] public static class StuffCategoryDefOf { public static StuffCategoryDef Metallic, Woody; }
    [DefOf] public static class StatDefOf { public static StatDef MarketValue, MedicalPotency; }
    [DefOf] public static class PawnKindDefOf { public static PawnKindDef Slave; }
    [DefOf] public static class FactionDefOf { public static FactionDef Colony; }
    [DefOf] public static class SoundDefOf { public static SoundDef Click; }
    [DefOf] public static class BiomeDefOf { public static BiomeDef IceSheet, Desert, Tundra, BorealForest, TemperateForest, TropicalRainforest; }

    public abstract class BiomeWorker
    {
        public abstract float GetScore(WorldSquare square);
    }

    /// <summary>Stand-in land biome workers: sea scores -100, land 10 in its own climate, else 0.</summary>
    public class BiomeWorker_IceSheet : BiomeWorker { public override float GetScore(WorldSquare s) => s.elevation <= 0f ? -100f : s.temperature < -20f ? 10f : 0f; }
    public class BiomeWorker_Tundra : BiomeWorker { public override float GetScore(WorldSquare s) => s.elevation <= 0f ? -100f : s.temperature >= -20f && s.temperature < -5f ? 10f : 0f; }
    public class BiomeWorker_BorealForest : BiomeWorker { public override float GetScore(WorldSquare s) => s.elevation <= 0f ? -100f : s.temperature >= -5f && s.temperature < 5f ? 10f : 0f; }
    public class BiomeWorker_Desert : BiomeWorker { public override float GetScore(WorldSquare s) => s.elevation <= 0f ? -100f : s.temperature >= 5f && s.rainfall < 600f ? 10f : 0f; }
    public class BiomeWorker_TemperateForest : BiomeWorker { public override float GetScore(WorldSquare s) => s.elevation <= 0f ? -100f : s.temperature >= 5f && s.temperature < 20f && s.rainfall >= 600f ? 10f : 0f; }
    public class BiomeWorker_TropicalRainforest : BiomeWorker { public override float GetScore(WorldSquare s) => s.elevation <= 0f ? -100f : s.temperature >= 20f && s.rainfall >= 600f ? 10f : 0f; }

    public class BiomeDef : Def
    {
        public Type workerClass;
        public List<PawnKindDef> wildAnimals = new List<PawnKindDef>();
        public List<ThingDef> wildPlants = new List<ThingDef>();
        private BiomeWorker worker;
        public BiomeWorker Worker => worker ?? (worker = (BiomeWorker)Activator.CreateInstance(workerClass));
        public IEnumerable<PawnKindDef> AllWildAnimals => wildAnimals;
    }

    public class CompProperties_Power : CompProperties
    {
        public float basePowerConsumption;
    }

    /// <summary>No power grid here: the host switches PowerOn, which starts on.</summary>
    public class CompPowerTrader : ThingComp
    {
        public bool PowerOn = true;
        public float PowerOutput;
        public CompProperties_Power Props => (CompProperties_Power)props;
        public override void PostExposeData() => Scribe_Values.LookValue(ref PowerOn, "powerOn", true);
        public override string CompInspectStringExtra() => "Power " + (PowerOn ? "on" : "off") + ", output " + PowerOutput + " W";
    }

    public class Building_PowerPlant : Building
    {
        protected CompPowerTrader powerComp;
        protected virtual float DesiredPowerOutput => -powerComp.Props.basePowerConsumption;

        public override void SpawnSetup()
        {
            base.SpawnSetup();
            powerComp = GetComp<CompPowerTrader>();
        }

        public override void Tick()
        {
            base.Tick();
            powerComp.PowerOutput = powerComp.PowerOn ? DesiredPowerOutput : 0f;
        }
    }

    public enum QualityCategory { Awful, Shoddy, Poor, Normal, Good, Superior, Excellent, Masterwork, Legendary }
    public enum ArtGenerationContext { Outsider }

    public class CompQuality : ThingComp
    {
        public QualityCategory Quality = QualityCategory.Normal;
        public void SetQuality(QualityCategory q, ArtGenerationContext source) => Quality = q;
    }

    public static class QualityUtility
    {
        /// <summary>
        /// The pawn kind is ignored here and the result is uniform from Shoddy to Excellent; in the
        /// game the outcome depends on the pawn kind.
        /// </summary>
        public static QualityCategory RandomGeneratedGearQuality(PawnKindDef pawnKind) => (QualityCategory)Rand.RangeInclusive(1, 6);
    }

    public enum ApparelLayer { OnSkin, Middle, Shell, Overhead }
    public enum BodyType { Male }

    public class ApparelProperties
    {
        public List<ApparelLayer> layers = new List<ApparelLayer>();
        public string wornGraphicPath;
        public ApparelLayer LastLayer => layers.Last();
    }

    public class Apparel : Thing
    {
        public Pawn wearer;
        private Color color = Color.white;
        public Color DrawColor => color;
        public void SetColor(Color c) => color = c;

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.LookValue(ref color.r, "colorR", 1f);
            Scribe_Values.LookValue(ref color.g, "colorG", 1f);
            Scribe_Values.LookValue(ref color.b, "colorB", 1f);
            Scribe_Values.LookValue(ref color.a, "colorA", 1f);
        }
    }

    public struct ApparelGraphicRecord
    {
        public string graphicPath;
        public Apparel sourceApparel;
    }

    public static class ApparelGraphicRecordGetter
    {
        /// <summary>Headgear has one graphic; other apparel has one per body type.</summary>
        public static bool TryGetGraphicApparel(Apparel apparel, BodyType bodyType, out ApparelGraphicRecord rec)
        {
            string path = apparel.def.apparel.wornGraphicPath;
            rec = new ApparelGraphicRecord { sourceApparel = apparel, graphicPath = apparel.def.apparel.LastLayer == ApparelLayer.Overhead ? path : path + "_" + bodyType };
            return !string.IsNullOrEmpty(path);
        }
    }

    public class Pawn_ApparelTracker
    {
        private readonly Pawn pawn;
        public List<Apparel> WornApparel = new List<Apparel>();
        public Pawn_ApparelTracker(Pawn pawn) { this.pawn = pawn; }
        public int WornApparelCount => WornApparel.Count;
        public IEnumerable<Apparel> WornApparelInDrawOrder => WornApparel.OrderBy(a => a.def.apparel.LastLayer);

        public void Wear(Apparel a)
        {
            a.wearer = pawn;
            WornApparel.Add(a);
            pawn.Drawer.renderer.graphics.ResolveApparelGraphics();
        }
    }

    public class Pawn_StoryTracker
    {
        public BodyType BodyType = BodyType.Male;
    }

    public class PawnGraphicSet
    {
        private readonly Pawn pawn;
        public List<ApparelGraphicRecord> apparelGraphics = new List<ApparelGraphicRecord>();
        public PawnGraphicSet(Pawn pawn) { this.pawn = pawn; }

        public void ResolveApparelGraphics()
        {
            apparelGraphics.Clear();
            foreach (Apparel a in pawn.apparel.WornApparelInDrawOrder)
            {
                if (pawn.story != null && ApparelGraphicRecordGetter.TryGetGraphicApparel(a, pawn.story.BodyType, out ApparelGraphicRecord rec)) apparelGraphics.Add(rec);
            }
        }
    }

    public class PawnRenderer
    {
        public PawnGraphicSet graphics;
    }

    public class Pawn_DrawTracker
    {
        public PawnRenderer renderer;
        public Pawn_DrawTracker(Pawn pawn) { renderer = new PawnRenderer { graphics = new PawnGraphicSet(pawn) }; }
    }

    public class Need_Food
    {
        public float CurLevel = 0.5f;
        public float MaxLevel = 1f;
    }

    public class Pawn_NeedsTracker
    {
        public Need_Food food = new Need_Food();
    }

    public class Pawn_TraderTracker
    {
        public TraderKindDef traderKind;
        public List<Thing> stock = new List<Thing>();
        /// <summary>A destroyed thing leaves the stock it was in.</summary>
        public IEnumerable<Thing> Goods => stock.Where(t => !t.Destroyed);
    }

    public class PawnGenerationRequest
    {
        public PawnKindDef kindDef;
        public Faction faction;
    }

    public static class PawnGenerator
    {
        public static Pawn GeneratePawn(PawnKindDef kindDef, Faction faction)
        {
            // Only the race thing is made and given its kind and faction; no starting apparel or
            // other gear is generated, unlike the game's pawn generator.
            Pawn p = (Pawn)ThingMaker.MakeThing(kindDef.race);
            p.kindDef = kindDef;
            p.SetFaction(faction);
            return p;
        }
    }

    public static class PawnApparelGenerator
    {
        public static void GenerateStartingApparelFor(Pawn pawn, PawnGenerationRequest request)
        {
            foreach (ThingDef def in request.kindDef.apparelRequired) pawn.apparel.Wear((Apparel)ThingMaker.MakeThing(def));
        }
    }

    public class FactionDef : Def
    {
        public TechLevel techLevel;
        public PawnKindDef basicMemberKind;
        public List<TraderKindDef> caravanTraderKinds = new List<TraderKindDef>();
    }

    /// <summary>Goodwill is toward the colony; a faction below zero is hostile to it.</summary>
    public class Faction
    {
        public FactionDef def;
        public string name;
        public int homeSquare;
        public int loadID;
        public float goodwill;
        public static Faction OfColony => Find.FactionManager.OfColony;
        public float ColonyGoodwill => goodwill;
        public string GetUniqueLoadID() => "Faction_" + loadID;
        public float GoodwillWith(Faction other) => other == OfColony ? goodwill : this == OfColony ? other.goodwill : 0f;
        public bool HostileTo(Faction other) => other != null && other != this && GoodwillWith(other) < 0f;
    }

    public class FactionManager
    {
        public Faction OfColony;
        public List<Faction> AllFactionsInViewOrder = new List<Faction>();
        public Faction FirstFactionOfDef(FactionDef def) => AllFactionsInViewOrder.FirstOrDefault(f => f.def == def);
    }

    public enum PriceType { Cheap, Normal, Expensive, Exorbitant }

    public abstract class StockGenerator
    {
        public PriceType price = PriceType.Normal;
        public abstract IEnumerable<Thing> GenerateThings();
        public virtual bool HandlesThingDef(ThingDef thingDef) => false;
    }

    public class TraderKindDef : Def
    {
        public List<StockGenerator> stockGenerators = new List<StockGenerator>();
    }

    public enum TraderCaravanRole { Trader, Guard }

    public static class TraderCaravanUtility
    {
        public static TraderCaravanRole GetCaravanRole(Pawn p) => p.trader != null ? TraderCaravanRole.Trader : TraderCaravanRole.Guard;
    }

    public class LordJob_TradeWithColony : LordJob
    {
        public Faction faction;
        public IntVec3 chillSpot;
        public LordJob_TradeWithColony(Faction faction, IntVec3 chillSpot) { this.faction = faction; this.chillSpot = chillSpot; }
    }

    public static class RCellFinder
    {
        /// <summary>No colony layout here: the spot is the map's centre.</summary>
        public static bool TryFindRandomSpotJustOutsideColony(Pawn pawn, out IntVec3 result)
        {
            result = new IntVec3(Find.Map.Size.x / 2, 0, Find.Map.Size.z / 2);
            return true;
        }
    }

    public enum LetterType { Good }

    public class LetterStack
    {
        /// <summary>
        /// Prints the letter to the console and ignores the target and debug text, whereas the game
        /// adds a letter to the on-screen stack.
        /// </summary>
        public void ReceiveLetter(string label, string text, LetterType type, TargetInfo target, string debugText = null) =>
            Console.WriteLine("Letter (" + type + "): " + label + ": " + text);
    }

    public class StorytellerDef : Def
    {
        public float desiredPopulationMin, desiredPopulationMax, desiredPopulationCritical;
    }

    public class Storyteller
    {
        public StorytellerDef def;
    }

    public class MapCondition
    {
        public MapConditionDef def;
        public int startTick, duration;
        public bool Expired => Find.TickManager.TicksGame >= startTick + duration;
    }

    public class MapConditionManager
    {
        public List<MapCondition> ActiveConditions = new List<MapCondition>();
        public bool ConditionIsActive(MapConditionDef def) => ActiveConditions.Any(c => c.def == def);
        public void Register(MapCondition cond) => ActiveConditions.Add(cond);
        public void MapConditionManagerTick() => ActiveConditions.RemoveAll(c => c.Expired);
    }

    public class IncidentParms
    {
        public Faction faction;
        public bool forced;
        public bool traderCaravan;
        public IntVec3 spawnCenter;
    }

    public class IncidentDef : Def
    {
        public Type workerClass;
        public MapConditionDef mapCondition;
        public float durationDays = 1f;
        private IncidentWorker worker;

        public IncidentWorker Worker
        {
            get
            {
                if (worker == null)
                {
                    worker = (IncidentWorker)Activator.CreateInstance(workerClass);
                    worker.def = this;
                }
                return worker;
            }
        }
    }

    public class IncidentWorker
    {
        public IncidentDef def;
        public bool StorytellerCanUseNow() => StorytellerCanUseNowSub();
        protected virtual bool StorytellerCanUseNowSub() => true;
        public bool TryExecute(IncidentParms parms) => TryExecuteWorker(parms);
        protected virtual bool TryExecuteWorker(IncidentParms parms) => false;
    }

    public class IncidentWorker_MakeMapCondition : IncidentWorker
    {
        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            Find.MapConditionManager.Register(new MapCondition { def = def.mapCondition, startTick = Find.TickManager.TicksGame, duration = (int)(def.durationDays * 60000f) });
            return true;
        }
    }

    /// <summary>A group of a faction's pawns walking in from the map's west edge; a trader caravan
    /// is led by a trader that carries the goods of one of the faction's caravan trader kinds.</summary>
    public class IncidentWorker_NeutralGroup : IncidentWorker
    {
        protected virtual bool IsFactionAllowed(Faction f) => f != Faction.OfColony && !f.HostileTo(Faction.OfColony);

        protected virtual bool TryResolveParms(IncidentParms parms)
        {
            if (parms.faction == null)
            {
                parms.faction = Find.FactionManager.AllFactionsInViewOrder.Where(IsFactionAllowed).FirstOrDefault();
            }
            parms.spawnCenter = new IntVec3(0, 0, Find.Map.Size.z / 2);
            return parms.faction != null && IsFactionAllowed(parms.faction);
        }

        protected List<Pawn> SpawnPawns(IncidentParms parms)
        {
            List<Pawn> pawns = new List<Pawn>();
            Faction f = parms.faction;
            if (parms.traderCaravan)
            {
                if (f.def.caravanTraderKinds.Count == 0) return pawns;
                Pawn trader = PawnGenerator.GeneratePawn(f.def.basicMemberKind, f);
                trader.trader = new Pawn_TraderTracker { traderKind = f.def.caravanTraderKinds.RandomElement() };
                foreach (StockGenerator gen in trader.trader.traderKind.stockGenerators.ToList()) trader.trader.stock.AddRange(gen.GenerateThings());
                pawns.Add(trader);
            }
            for (int i = 0; i < 2; i++) pawns.Add(PawnGenerator.GeneratePawn(f.def.basicMemberKind, f));
            foreach (Pawn p in pawns) GenSpawn.Spawn(p, CellFinder.RandomClosewalkCellNear(parms.spawnCenter, 5));
            return pawns;
        }
    }
}

namespace RimWorld.Planet
{
    public enum Hilliness { Undefined, Flat, SmallHills, LargeHills, Mountainous }

    public static class HillinessUtility
    {
        public static string GetLabel(Hilliness h) => h.ToString();
    }

    public class WorldSquare
    {
        public float elevation, temperature, rainfall;
        public Hilliness hilliness;
        public BiomeDef biome;
    }

    public class WorldGrid
    {
        public List<WorldSquare> squares = new List<WorldSquare>();
        public WorldSquare Get(int index) => squares[index];
    }

    public class World
    {
        public WorldGrid grid = new WorldGrid();

        /// <summary>Two of the natural rocks (those that are mined into a chunk), chosen by square.</summary>
        public IEnumerable<ThingDef> NaturalRockTypesIn(int square)
        {
            List<ThingDef> rocks = DefDatabase<ThingDef>.AllDefs.Where(d => d.building?.mineableThing != null).ToList();
            return Enumerable.Range(square, Math.Min(2, rocks.Count)).Select(i => rocks[i % rocks.Count]);
        }
    }
}
