// Stand-in for the game's Verse namespace, not the game itself: only the members that the mods
// call, each written from how they call it. Rendering, sound and motes are no-ops.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse.AI;
using Verse.AI.Group;
using Verse.Sound;

namespace Verse
{
    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
        public override bool Equals(object o) => o is IntVec3 v && v == this;
        public override int GetHashCode() => (x * 397 ^ y) * 397 ^ z;
        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
        public static IntVec3 FromString(string s)
        {
            int[] p = s.Trim('(', ')', ' ').Split(',').Select(v => int.Parse(v.Trim())).ToArray();
            return new IntVec3(p[0], p[1], p[2]);
        }
        /// <summary>Turns the offset clockwise once per quarter of the rotation.</summary>
        public IntVec3 RotatedBy(Rot4 rot)
        {
            switch (rot.AsInt)
            {
                case 1: return new IntVec3(z, y, -x);
                case 2: return new IntVec3(-x, y, -z);
                case 3: return new IntVec3(-z, y, x);
                default: return this;
            }
        }
        public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, y, z + 0.5f);
    }

    public struct IntVec2
    {
        public int x, z;
    }

    public enum RotationDirection { Clockwise }

    public struct Rot4
    {
        private int rotInt;
        public Rot4(int rot) { rotInt = ((rot % 4) + 4) % 4; }
        public int AsInt => rotInt;
        public void Rotate(RotationDirection dir) => rotInt = (rotInt + 1) % 4;
    }

    public static class Log
    {
        public static int ErrorCount;
        public static void Message(string text) => Console.WriteLine("[log] " + text);
        public static void Warning(string text) => Console.WriteLine("[warning] " + text);
        public static void Error(string text) { ErrorCount++; Console.WriteLine("[error] " + text); }
    }

    /// <summary>Int Range excludes the upper bound; float Range and RangeInclusive include it.</summary>
    public static class Rand
    {
        private static System.Random rng = new System.Random(0);
        public static int Seed { set { rng = new System.Random(value); } }
        public static float Value => rng.Next(0, 1000001) / 1000000f;
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static float Range(float min, float max) => min + (max - min) * Value;
        public static int RangeInclusive(int min, int max) => max <= min ? min : rng.Next(min, max + 1);
    }

    public static class GenCollection
    {
        public static bool NullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;
        public static IEnumerable<T> InRandomOrder<T>(this IEnumerable<T> source) => source.Select(x => (x, Rand.Value)).OrderBy(p => p.Item2).Select(p => p.x).ToList();
        public static T RandomElement<T>(this IList<T> list) => list[Rand.Range(0, list.Count)];
        public static T RandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weight)
        {
            List<T> list = source.ToList();
            float roll = Rand.Range(0f, list.Sum(weight));
            foreach (T item in list)
            {
                roll -= weight(item);
                if (roll <= 0f) return item;
            }
            return list.Last();
        }
        public static string ToStringCached(this int i) => i.ToString(CultureInfo.InvariantCulture);
        public static Rect AtZero(this Rect r) => new Rect(0f, 0f, r.width, r.height);
    }

    /// <summary>Keyed strings of the loaded mods; a missing key translates to itself.</summary>
    public static class Translator
    {
        public static Dictionary<string, string> keyed = new Dictionary<string, string>();
        public static string Translate(this string key, params object[] args) =>
            keyed.TryGetValue(key, out string text) ? (args.Length == 0 ? text : string.Format(text, args)) : key;
    }

    public static class LoadedModManager
    {
        public static List<string> modFolders = new List<string>();
    }

    public static class ContentFinder<T> where T : class
    {
        /// <summary>A blank texture of the PNG's size, from the first mod folder that has it.</summary>
        public static T Get(string itemPath, bool reportFailure = true)
        {
            foreach (string folder in LoadedModManager.modFolders)
            {
                string file = System.IO.Path.Combine(folder, "Textures", itemPath + ".png");
                if (System.IO.File.Exists(file))
                {
                    byte[] png = System.IO.File.ReadAllBytes(file);
                    int w = png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19];
                    int h = png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23];
                    return new Texture2D(w, h) { name = itemPath } as T;
                }
            }
            if (reportFailure) Log.Error("Could not load " + typeof(T).Name + " at " + itemPath);
            return null;
        }
    }

    public class Def
    {
        public string defName = "UnnamedDef";
        public string label;
        public string LabelCap => string.IsNullOrEmpty(label) ? defName : char.ToUpper(label[0]) + label.Substring(1);
        public override string ToString() => defName;
        public virtual void ResolveReferences() { }
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();
        public static IEnumerable<T> AllDefs => defs;
        public static List<T> AllDefsListForReading => defs;
        public static void Add(T def) { defs.RemoveAll(d => d.defName == def.defName); defs.Add(def); }
        public static T GetNamedSilentFail(string defName) => defs.FirstOrDefault(d => d.defName == defName);
        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            T def = GetNamedSilentFail(defName);
            if (def == null && errorOnFail) Log.Error("Failed to find " + typeof(T).Name + " named " + defName);
            return def;
        }
    }

    public static class GenDefDatabase
    {
        public static Def GetDef(Type defType, string defName, bool errorOnFail = true) =>
            (Def)typeof(DefDatabase<>).MakeGenericType(defType).GetMethod("GetNamed").Invoke(null, new object[] { defName, errorOnFail });
    }

    public enum Traversability { Standable, Impassable }
    public enum TickerType { Never, Normal, Rare }
    public enum Tradeability { Never, Stockable }

    public class BuildableDef : Def
    {
        public List<Type> placeWorkers = new List<Type>();
        private List<PlaceWorker> placeWorkersInstantiated;
        public List<PlaceWorker> PlaceWorkers => placeWorkersInstantiated ?? (placeWorkersInstantiated = placeWorkers.Select(t => (PlaceWorker)Activator.CreateInstance(t)).ToList());
    }

    public class TerrainDef : BuildableDef
    {
        public Traversability passability;
        public static TerrainDef Named(string defName) => DefDatabase<TerrainDef>.GetNamed(defName);
    }

    public class ThingCountClass
    {
        public ThingDef thingDef;
        public int count = 1;
    }

    public class BuildingProperties
    {
        public ThingDef mineableThing;
    }

    public class RaceProperties
    {
        public bool humanlike;
        public ThingDef corpseDef;
        public bool Humanlike => humanlike;
    }

    public class ThingDef : BuildableDef
    {
        public Type thingClass = typeof(Thing);
        public TickerType tickerType;
        public IntVec2 size = new IntVec2 { x = 1, z = 1 };
        public IntVec3 interactionCellOffset;
        public bool impassable;
        public int stackLimit = 1;
        public Tradeability tradeability;
        public TechLevel techLevel;
        public bool smallVolume;
        public List<CompProperties> comps = new List<CompProperties>();
        public List<StatModifier> statBases = new List<StatModifier>();
        public List<ThingCategoryDef> thingCategories;
        public List<StuffCategoryDef> stuffCategories;
        public StuffProperties stuffProps;
        public List<string> techHediffsTags;
        public List<ThingCountClass> butcherProducts = new List<ThingCountClass>();
        public BuildingProperties building;
        public RaceProperties race;
        public ApparelProperties apparel;
        public ThingDef blueprintDef;
        public bool IsStuff => stuffProps != null;
        public float BaseMarketValue => this.GetStatValueAbstract(StatDefOf.MarketValue);
        public override void ResolveReferences()
        {
            foreach (ThingCategoryDef cat in thingCategories ?? new List<ThingCategoryDef>()) cat.childThingDefs.Add(this);
        }
    }

    public class ThingCategoryDef : Def
    {
        public ThingCategoryDef parent;
        public List<ThingCategoryDef> childCategories = new List<ThingCategoryDef>();
        public List<ThingDef> childThingDefs = new List<ThingDef>();
        public override void ResolveReferences() => parent?.childCategories.Add(this);
    }

    public class PawnKindDef : Def
    {
        public ThingDef race;
        public List<ThingDef> apparelRequired = new List<ThingDef>();
    }

    public class MapConditionDef : Def
    {
        public static MapConditionDef Named(string defName) => DefDatabase<MapConditionDef>.GetNamed(defName);
    }

    public class EffecterDef : Def
    {
        public static EffecterDef Named(string defName) => DefDatabase<EffecterDef>.GetNamed(defName);
    }

    public class AcceptanceReport
    {
        private readonly string reason;
        private readonly bool accepted;
        public AcceptanceReport(string reason) { this.reason = reason; }
        private AcceptanceReport(bool accepted) { this.accepted = accepted; }
        public bool Accepted => accepted;
        public string Reason => reason;
        public static AcceptanceReport WasAccepted => new AcceptanceReport(true);
        public static implicit operator AcceptanceReport(string reason) => new AcceptanceReport(reason);
        public static implicit operator AcceptanceReport(bool accepted) => new AcceptanceReport(accepted);
    }

    public abstract class PlaceWorker
    {
        public virtual AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot) => AcceptanceReport.WasAccepted;
    }

    public enum DestroyMode { Vanish, Kill }

    public interface IExposable
    {
        void ExposeData();
    }

    public class CompProperties
    {
        public Type compClass;
    }

    public class ThingComp
    {
        public Thing parent;
        public CompProperties props;
        public virtual void PostSpawnSetup() { }
        public virtual void PostExposeData() { }
        public virtual string CompInspectStringExtra() => null;
    }

    public static class ThingCompUtility
    {
        public static T TryGetComp<T>(this Thing thing) where T : ThingComp => thing.GetComp<T>();
    }

    public class Thing : IExposable
    {
        public ThingDef def;
        public ThingDef stuff;
        public int stackCount = 1;
        public List<ThingComp> comps = new List<ThingComp>();
        private IntVec3 positionInt;
        private Rot4 rotationInt;
        private Faction factionInt;
        private bool spawned, destroyed;

        public bool Spawned => spawned;
        public bool Destroyed => destroyed;
        public Faction Faction => factionInt;
        public void SetFaction(Faction f) => factionInt = f;
        public Rot4 Rotation { get => rotationInt; set => rotationInt = value; }
        /// <summary>Setting it on a spawned thing moves it on the thing grid.</summary>
        public IntVec3 Position
        {
            get => positionInt;
            set
            {
                if (spawned) Find.ThingGrid.Deregister(this);
                positionInt = value;
                if (spawned) Find.ThingGrid.Register(this);
            }
        }
        public IntVec3 InteractionCell => Position + def.interactionCellOffset.RotatedBy(Rotation);
        public Vector3 DrawPos => Position.ToVector3Shifted();
        public virtual string Label
        {
            get
            {
                CompQuality q = GetComp<CompQuality>();
                return (stuff != null ? stuff.label + " " : "") + (def.label ?? def.defName) + (q != null ? " (" + q.Quality + ")" : "") + (stackCount > 1 ? " x" + stackCount : "");
            }
        }
        public string LabelCap => char.ToUpper(Label[0]) + Label.Substring(1);

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        public virtual void PostMake()
        {
            foreach (CompProperties p in def.comps.Where(p => p.compClass != null))
            {
                ThingComp comp = (ThingComp)Activator.CreateInstance(p.compClass);
                comp.parent = this;
                comp.props = p;
                comps.Add(comp);
            }
        }

        public virtual void SpawnSetup()
        {
            spawned = true;
            Find.Map.Register(this);
            foreach (ThingComp c in comps) c.PostSpawnSetup();
        }

        public virtual void DeSpawn()
        {
            Find.Map.Deregister(this);
            spawned = false;
        }

        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (destroyed) return;
            destroyed = true;
            if (spawned) DeSpawn();
        }

        public virtual void Tick() { }
        public virtual void TickRare() { }
        public virtual void Draw() { }
        public virtual string GetInspectString() => string.Join("\n", comps.Select(c => c.CompInspectStringExtra()).Where(s => s != null));
        public virtual IEnumerable<Gizmo> GetGizmos() => Enumerable.Empty<Gizmo>();
        public virtual IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn selPawn) => Enumerable.Empty<FloatMenuOption>();

        public IEnumerable<Thing> ButcherProducts(Pawn butcher, float efficiency)
        {
            foreach (ThingCountClass product in def.butcherProducts)
            {
                Thing t = ThingMaker.MakeThing(product.thingDef);
                t.stackCount = Math.Max(1, (int)(product.count * efficiency));
                yield return t;
            }
        }

        public virtual void ExposeData()
        {
            Scribe_Values.LookValue(ref def, "def");
            Scribe_Values.LookValue(ref stuff, "stuff");
            Scribe_Values.LookValue(ref positionInt, "pos");
            int rot = rotationInt.AsInt;
            Scribe_Values.LookValue(ref rot, "rot");
            rotationInt = new Rot4(rot);
            Scribe_Values.LookValue(ref stackCount, "stackCount", 1);
            string faction = factionInt?.GetUniqueLoadID();
            Scribe_Values.LookValue(ref faction, "faction");
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                factionInt = Find.FactionManager.AllFactionsInViewOrder.FirstOrDefault(f => f.GetUniqueLoadID() == faction);
            }
            foreach (ThingComp c in comps) c.PostExposeData();
        }
    }

    public class Building : Thing
    {
    }

    /// <summary>
    /// Empty here, so none of the game's plant behaviour, such as growth or harvesting, runs; a
    /// plant acts as a plain thing.
    /// </summary>
    public class Plant : Thing
    {
    }

    public class Corpse : Thing
    {
        public Pawn innerPawn;
    }

    public class Pawn : Thing
    {
        public PawnKindDef kindDef;
        public Pawn_PathFollower pather;
        public Pawn_JobTracker jobs;
        public Pawn_ApparelTracker apparel;
        public Pawn_StoryTracker story;
        public Pawn_DrawTracker Drawer;
        public Pawn_NeedsTracker needs;
        public Pawn_TraderTracker trader;
        private bool dead;
        public bool Dead => dead;
        /// <summary>
        /// Always false here, while in the game a pawn is downed by its health state, for example
        /// from injuries or lost consciousness.
        /// </summary>
        public bool Downed => false;
        public RaceProperties RaceProps => def.race;
        public override string Label => kindDef?.label ?? def.label;

        public override void PostMake()
        {
            base.PostMake();
            pather = new Pawn_PathFollower(this);
            jobs = new Pawn_JobTracker(this);
            apparel = new Pawn_ApparelTracker(this);
            Drawer = new Pawn_DrawTracker(this);
            needs = new Pawn_NeedsTracker();
            if (RaceProps.Humanlike) story = new Pawn_StoryTracker();
        }

        public override void Tick()
        {
            // Only the path follower and job tracker advance here; in the game a pawn's tick also
            // drives its needs, health and other trackers, so needs never change on their own.
            if (!Spawned) return;
            pather.PatherTick();
            jobs.JobTrackerTick();
        }

        /// <summary>Destroying with Kill kills the pawn, which leaves its race's corpse.</summary>
        public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (mode != DestroyMode.Kill || dead)
            {
                base.Destroy(mode);
                return;
            }
            dead = true;
            IntVec3 at = Position;
            bool wasSpawned = Spawned;
            base.Destroy(mode);
            Log.Message(LabelCap + " died.");
            if (wasSpawned && RaceProps.corpseDef != null)
            {
                Corpse corpse = (Corpse)ThingMaker.MakeThing(RaceProps.corpseDef);
                corpse.innerPawn = this;
                GenSpawn.Spawn(corpse, at);
            }
        }

        public void QueueJob(Job job) => jobs.jobQueue.Add(job);
        public void AddToStock(Thing thing) => trader.stock.Add(thing);

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.LookValue(ref kindDef, "kindDef");
            List<Apparel> worn = apparel.WornApparel;
            Scribe_Collections.LookList(ref worn, "apparel", LookMode.Deep);
            if (Scribe.mode == LoadSaveMode.LoadingVars && worn != null)
            {
                foreach (Apparel a in worn) apparel.Wear(a);
            }
        }
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.stuff = stuff;
            thing.PostMake();
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 loc, Rot4 rot = default(Rot4))
        {
            thing.Position = loc;
            thing.Rotation = rot;
            thing.SpawnSetup();
            return thing;
        }
    }

    public class TerrainGrid
    {
        private readonly TerrainDef[] grid;
        public TerrainGrid(TerrainDef initial) { grid = Enumerable.Repeat(initial, Find.Map.Size.x * Find.Map.Size.z).ToArray(); }
        public TerrainDef TerrainAt(IntVec3 c) => grid[c.z * Find.Map.Size.x + c.x];
        public void SetTerrain(IntVec3 c, TerrainDef def) => grid[c.z * Find.Map.Size.x + c.x] = def;
    }

    public class ThingGrid
    {
        private readonly Dictionary<IntVec3, List<Thing>> cells = new Dictionary<IntVec3, List<Thing>>();
        /// <summary>
        /// An empty cell gives a fresh list that the grid does not keep, so anything added to it is
        /// lost; in the game every cell has its own stored list.
        /// </summary>
        public List<Thing> ThingsListAt(IntVec3 c) => cells.TryGetValue(c, out List<Thing> list) ? list : new List<Thing>();
        public void Register(Thing t) { if (!cells.ContainsKey(t.Position)) cells[t.Position] = new List<Thing>(); cells[t.Position].Add(t); }
        public void Deregister(Thing t) => ThingsListAt(t.Position).Remove(t);
    }

    public class ListerThings
    {
        public List<Thing> AllThings = new List<Thing>();
        public List<Thing> ThingsOfDef(ThingDef def) => AllThings.Where(t => t.def == def).ToList();
    }

    public class ListerBuildings
    {
        public List<Building> allBuildingsColonist = new List<Building>();
        public IEnumerable<T> AllBuildingsColonistOfClass<T>() where T : Building => allBuildingsColonist.OfType<T>();
    }

    public class MapPawns
    {
        public IEnumerable<Pawn> FreeColonistsSpawned => Find.ListerThings.AllThings.OfType<Pawn>().Where(p => p.Faction == Faction.OfColony && p.RaceProps.Humanlike).ToList();
        public int ColonistCount => FreeColonistsSpawned.Count();
    }

    public class Map
    {
        public IntVec3 Size;
        public TerrainGrid terrainGrid;
        public ThingGrid thingGrid = new ThingGrid();
        public ListerThings listerThings = new ListerThings();
        public ListerBuildings listerBuildings = new ListerBuildings();
        public MapPawns mapPawns = new MapPawns();
        public MapConditionManager mapConditionManager = new MapConditionManager();
        public LordManager lordManager = new LordManager();
        public Dictionary<Thing, Pawn> reservations = new Dictionary<Thing, Pawn>();

        public void Register(Thing t)
        {
            listerThings.AllThings.Add(t);
            thingGrid.Register(t);
            if (t is Building b && t.Faction == Faction.OfColony) listerBuildings.allBuildingsColonist.Add(b);
        }

        public void Deregister(Thing t)
        {
            listerThings.AllThings.Remove(t);
            thingGrid.Deregister(t);
            if (t is Building b) listerBuildings.allBuildingsColonist.Remove(b);
        }
    }

    public class TickManager
    {
        public int TicksGame;
    }

    /// <summary>The game's state, static as the mods expect; the host fills it for each new game.</summary>
    public static class Find
    {
        public static Map Map;
        public static World World;
        public static FactionManager FactionManager;
        public static TickManager TickManager;
        public static Storyteller Storyteller;
        public static LetterStack LetterStack;
        public static WindowStack WindowStack;
        public static TerrainGrid TerrainGrid => Map.terrainGrid;
        public static ThingGrid ThingGrid => Map.thingGrid;
        public static ListerThings ListerThings => Map.listerThings;
        public static ListerBuildings ListerBuildings => Map.listerBuildings;
        public static MapPawns MapPawns => Map.mapPawns;
        public static MapConditionManager MapConditionManager => Map.mapConditionManager;
        public static LordManager LordManager => Map.lordManager;
    }

    public static class Current
    {
        public static World World => Find.World;
    }

    public static class GridsUtility
    {
        public static bool InBounds(this IntVec3 c) => c.x >= 0 && c.z >= 0 && c.x < Find.Map.Size.x && c.z < Find.Map.Size.z;
        public static bool Impassable(this IntVec3 c) =>
            !c.InBounds() || Find.TerrainGrid.TerrainAt(c).passability == Traversability.Impassable || Find.ThingGrid.ThingsListAt(c).Any(t => t.def.impassable);
    }

    public static class GenRadial
    {
        /// <summary>Offsets within 12 cells, nearest first.</summary>
        public static readonly IntVec3[] RadialPattern =
            (from x in Enumerable.Range(-12, 25) from z in Enumerable.Range(-12, 25) where x * x + z * z <= 144 orderby x * x + z * z select new IntVec3(x, 0, z)).ToArray();
    }

    public static class CellFinder
    {
        /// <summary>A random standable cell within the radius, or the root when none is found.</summary>
        public static IntVec3 RandomClosewalkCellNear(IntVec3 root, int radius)
        {
            for (int i = 0; i < 50; i++)
            {
                IntVec3 c = root + new IntVec3(Rand.RangeInclusive(-radius, radius), 0, Rand.RangeInclusive(-radius, radius));
                if (!c.Impassable()) return c;
            }
            return root;
        }
    }

    public static class MoteThrower
    {
        /// <summary>
        /// Empty body: no mote is made, unlike the game, which spawns a dust puff mote at the
        /// location.
        /// </summary>
        public static void ThrowDustPuff(Vector3 loc, float size) { }
    }

    public static class SolidColorMaterials
    {
        public static Material SimpleSolidColorMaterial(Color col) => new Material { color = col };
    }

    public static class GenDraw
    {
        public struct FillableBarRequest
        {
            public Vector3 center;
            public Vector2 size;
            public float fillPercent;
            public Material filledMat, unfilledMat;
            public float margin;
            public Rot4 rotation;
        }

        /// <summary>The renderer is not here: the bar is printed instead of drawn.</summary>
        public static void DrawFillableBar(FillableBarRequest r) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  bar: {0:0.00} full, {1:0.##} long", r.fillPercent, r.size.x));
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }
    public enum LookMode { Undefined, Deep }

    /// <summary>Saves to and loads from XML: a value per child node, a list as li nodes.</summary>
    public static class Scribe
    {
        public static LoadSaveMode mode;
        public static XmlWriter writer;
        public static XmlNode curParent;

        public static string ToText(object value) =>
            value is Def d ? d.defName : value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();

        public static object FromText(string text, Type type)
        {
            if (typeof(Def).IsAssignableFrom(type)) return GenDefDatabase.GetDef(type, text);
            if (type == typeof(IntVec3)) return IntVec3.FromString(text);
            if (type == typeof(Color)) { float[] v = text.Trim('R', 'G', 'B', 'A', '(', ')').Split(',').Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray(); return new Color(v[0], v[1], v[2], v[3]); }
            if (type.IsEnum) return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Makes the thing that a saved node names by its def, then loads it.</summary>
        public static object MakeDeep(Type type, XmlNode node, object[] ctorArgs)
        {
            IExposable obj = typeof(Thing).IsAssignableFrom(type)
                ? ThingMaker.MakeThing((ThingDef)FromText(node["def"].InnerText, typeof(ThingDef)))
                : (IExposable)Activator.CreateInstance(type, ctorArgs);
            XmlNode saved = curParent;
            curParent = node;
            obj.ExposeData();
            curParent = saved;
            return obj;
        }
    }

    public static class Scribe_Values
    {
        public static void LookValue<T>(ref T value, string label, T defaultValue = default(T), bool forceSave = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving && (forceSave || !Equals(value, defaultValue)) && value != null)
            {
                Scribe.writer.WriteElementString(label, Scribe.ToText(value));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XmlNode node = Scribe.curParent[label];
                value = node == null ? defaultValue : (T)Scribe.FromText(node.InnerText, typeof(T));
            }
        }
    }

    public static class Scribe_Collections
    {
        public static void LookList<T>(ref List<T> list, string label, LookMode lookMode = LookMode.Undefined, params object[] ctorArgs)
        {
            if (Scribe.mode == LoadSaveMode.Saving && list != null)
            {
                Scribe.writer.WriteStartElement(label);
                foreach (T item in list)
                {
                    Scribe.writer.WriteStartElement("li");
                    if (lookMode == LookMode.Deep) ((IExposable)item).ExposeData();
                    else Scribe.writer.WriteString(Scribe.ToText(item));
                    Scribe.writer.WriteEndElement();
                }
                Scribe.writer.WriteEndElement();
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XmlNode node = Scribe.curParent[label];
                list = node?.ChildNodes.Cast<XmlNode>().Select(li => (T)(lookMode == LookMode.Deep ? Scribe.MakeDeep(typeof(T), li, ctorArgs) : Scribe.FromText(li.InnerText, typeof(T)))).ToList();
            }
        }
    }

    public enum GameFont { Small }

    public static class Text
    {
        public static GameFont Font;
        public static TextAnchor Anchor;
    }

    public static class BaseContent
    {
        public static readonly Texture2D WhiteTex = new Texture2D(1, 1) { name = "WhiteTex" };
    }

    public static class TexUI
    {
        public static readonly Texture2D HighlightTex = new Texture2D(1, 1) { name = "HighlightTex" };
    }

    public static class Mouse
    {
        public static bool IsOver(Rect rect) => GUI.MouseIn(rect);
    }

    public static class TooltipHandler
    {
        /// <summary>
        /// Empty body: no tooltip is ever shown, whereas the game shows the tip while the mouse is
        /// over the rectangle.
        /// </summary>
        public static void TipRegion(Rect rect, string tip) { }
    }

    public static class Widgets
    {
        public static void Label(Rect rect, string label) => GUI.Label(rect, label);

        public static bool TextButton(Rect rect, string label, bool drawBackground = true, bool doMouseoverSound = false)
        {
            GUI.Record("Button", rect, label);
            return GUI.Pressed(rect, EventType.MouseUp);
        }

        public static bool ImageButton(Rect rect, Texture2D tex)
        {
            GUI.Record("ImageButton", rect, tex?.name);
            return GUI.Pressed(rect, EventType.MouseUp);
        }

        public static void ThingIcon(Rect rect, Thing thing) => GUI.Record("Icon", rect, thing.def.defName);

        public static void Checkbox(Vector2 topLeft, ref bool checkOn, float size = 24f, bool disabled = false)
        {
            Rect rect = new Rect(topLeft.x, topLeft.y, size, size);
            if (!disabled && GUI.Pressed(rect, EventType.MouseUp)) checkOn = !checkOn;
            GUI.Record("Checkbox", rect, (checkOn ? "[x]" : "[ ]") + (disabled ? " disabled" : ""));
        }

        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect) => scrollPosition = GUI.BeginScrollView(outRect, scrollPosition, viewRect);
        public static void EndScrollView() => GUI.EndScrollView();
    }

    public abstract class Window
    {
        public bool closeOnEscapeKey, doCloseButton, doCloseX, forcePause, absorbInputAroundWindow;
        public Rect currentWindowRect;
        public virtual Vector2 InitialWindowSize => new Vector2(500f, 500f);
        public virtual void PreOpen() { }
        public virtual void PreClose() { }
        public abstract void DoWindowContents(Rect inRect);
        public virtual void Close(bool doCloseSound = true) => Find.WindowStack.TryRemove(this);
    }

    public class WindowStack
    {
        public List<Window> Windows = new List<Window>();

        public void Add(Window window)
        {
            Vector2 size = window.InitialWindowSize;
            // The window is placed at the origin, while the game centres a newly added window on
            // the screen.
            window.currentWindowRect = new Rect(0f, 0f, size.x, size.y);
            window.PreOpen();
            Windows.Add(window);
        }

        public bool TryRemove(Window window)
        {
            if (!Windows.Remove(window)) return false;
            window.PreClose();
            return true;
        }
    }

    public class Gizmo
    {
        public bool disabled;
    }

    public class Command : Gizmo
    {
        public string defaultLabel, defaultDesc;
        public Texture2D icon;
        public SoundDef activateSound;
        public int groupKey;
    }

    public class Command_Action : Command
    {
        public Action action;
    }

    public enum MenuOptionPriority { Default, Medium }

    public class FloatMenuOption
    {
        public string Label;
        public Action action;
        public FloatMenuOption(string label, Action action, MenuOptionPriority priority = MenuOptionPriority.Default, Action mouseoverGuiAction = null, Thing revalidateClickTarget = null)
        {
            // The priority, mouseover action and revalidation target are ignored; in the game the
            // priority decides the order of the options in the menu.
            Label = label;
            this.action = action;
        }
        public bool Disabled => action == null;
    }
}

namespace Verse.Sound
{
    public class SoundDef : Def
    {
    }
}
