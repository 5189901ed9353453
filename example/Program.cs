// The start: a console host that does the game's part for the three mods through the stand-in in
// stubs/. It loads the core defs and each mod folder, makes the world and the map, then reads one
// player command a line from standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;

/// <summary>
/// Host stands in for the game loop. It loads folders into static lists and the DefDatabase, fills
/// the DefOf fields, builds one world and map, and then turns each input line into direct calls on
/// that state.
/// </summary>
public static class Host
{
    /// <summary>
    /// Seeded with the assembly that holds Thing, so core types can be found before any mod DLL is
    /// added. Mod assemblies are appended in load order, and because FindType takes the first
    /// match, an earlier assembly wins when two types share a name.
    /// </summary>
    private static readonly List<Assembly> assemblies = new List<Assembly> { typeof(Thing).Assembly };
    /// <summary>
    /// Deferred setters for def references that Parse queues. They run only after every folder is
    /// read, so a def may name one defined in a later file or a later mod.
    /// </summary>
    private static readonly List<Action> resolvers = new List<Action>();
    /// <summary>
    /// Every parsed def in load order, used for the ResolveReferences pass and the count printed at
    /// start.
    /// </summary>
    private static readonly List<Def> allDefs = new List<Def>();

    public static int Main(string[] args)
    {
        // With no arguments the three mod folders are used; any arguments replace that list
        // entirely rather than adding to it.
        string[] mods = args.Length > 0 ? args : new[] { "001_BiomeOcean", "002_SnappyDresser", "003_WelbeLia" };
        // The core folder is read first, so its keyed strings are overwritten by a later folder
        // that uses the same key.
        foreach (string folder in new[] { "stubs/Core" }.Concat(mods)) LoadFolder(folder);
        // Queued references must be filled before any def's ResolveReferences runs, because that
        // pass may read them.
        resolvers.ForEach(r => r());
        allDefs.ForEach(d => d.ResolveReferences());
        // Each public static field of a class marked DefOf, in any loaded assembly, gets the def
        // whose defName equals the field name, looked up by the field's type. This must come after
        // all loading and before NewGame, which reads FactionDefOf.Colony.
        foreach (Type t in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.GetCustomAttribute<DefOf>() != null))
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static)) f.SetValue(null, GenDefDatabase.GetDef(f.FieldType, f.Name));
        }
        NewGame();
        Console.WriteLine("Loaded " + string.Join(", ", mods) + ": " + allDefs.Count + " defs.");
        string line;
        // Reads until standard input ends, one command per line, echoing each line first.
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            try
            {
                // The split words drive the command; the raw line is passed too, so that type can
                // keep its spacing.
                Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), line);
            }
            catch (Refusal r)
            {
                // A Refusal prints only its message and is not logged as an error, so it does not
                // change the exit code.
                Console.WriteLine(r.Message);
            }
            catch (Exception e)
            {
                // Any other exception, such as a number that fails to parse or a missing argument,
                // is logged and the loop goes on with the next line.
                Log.Error(e.ToString());
            }
        }
        // The exit code is 1 when Log.ErrorCount is above zero at the end, otherwise 0.
        return Log.ErrorCount > 0 ? 1 : 0;
    }

    /// <summary>A player mistake: one line is printed and nothing changes.</summary>
    private class Refusal : Exception
    {
        public Refusal(string message) : base(message) { }
    }

    /// <summary>
    /// Matches either the full name or the short name, so a def element may be written as
    /// "AmmoSetDef" or "Combat_Realism.AmmoSetDef". The first match over all assemblies in load
    /// order wins, and no match throws.
    /// </summary>
    private static Type FindType(string name) =>
        assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name || t.Name == name) ?? throw new Exception("No type " + name);

    /// <summary>
    /// Records the folder in LoadedModManager.modFolders, then reads its Assemblies, then its Defs,
    /// then its English keyed strings. Files are taken from all subfolders in path order, and a
    /// missing subfolder gives nothing.
    /// </summary>
    private static void LoadFolder(string folder)
    {
        LoadedModManager.modFolders.Add(folder);
        IEnumerable<string> Files(string sub, string pattern) =>
            Directory.Exists(Path.Combine(folder, sub)) ? Directory.GetFiles(Path.Combine(folder, sub), pattern, SearchOption.AllDirectories).OrderBy(f => f) : new string[0];
        // DLLs are loaded before the folder's defs, so element names and Class attributes in its
        // XML can name types from its own assembly.
        foreach (string dll in Files("Assemblies", "*.dll")) assemblies.Add(Assembly.LoadFrom(Path.GetFullPath(dll)));
        foreach (string file in Files("Defs", "*.xml"))
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // Each element under the root is one def, and the element's name is the def's type.
            foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                Type type = FindType(e.Name);
                Def def = (Def)Parse(e, type);
                // The def type is known only at runtime, so DefDatabase<T>.Add is reached through
                // reflection on the closed generic type.
                typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new object[] { def });
                allDefs.Add(def);
            }
        }
        foreach (string file in Files("Languages/English/Keyed", "*.xml"))
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // Keys are stored by element name; a repeated key keeps the last text read.
            foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>()) Translator.keyed[e.Name] = e.InnerText;
        }
    }

    /// <summary>Reads a def or any part of one by field name: a list as li nodes, a Class attribute
    /// for a subclass, a def reference by its defName (resolved once every file is read).</summary>
    private static object Parse(XmlNode node, Type type)
    {
        // A Class attribute replaces the declared type, for example a subclass item in a list
        // whose declared element type is a base class.
        string cls = node.Attributes?["Class"]?.Value;
        if (cls != null) type = FindType(cls);
        string text = node.InnerText.Trim();
        // A field of type Type takes a type name as its text and is resolved through FindType.
        if (type == typeof(Type)) return FindType(text);
        // Leaf values (strings, IntVec3, primitives and enums) are converted from the trimmed text
        // by Scribe.FromText and have no child elements.
        if (type == typeof(string) || type == typeof(IntVec3) || type.IsPrimitive || type.IsEnum) return Scribe.FromText(text, type);
        bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        // Passing true allows a non-public parameterless constructor.
        object obj = Activator.CreateInstance(type, true);
        foreach (XmlElement child in node.ChildNodes.OfType<XmlElement>())
        {
            // In a list the child's element name is ignored, and any element counts as one item.
            // Otherwise the name must match an instance field, public or not, or Parse throws.
            FieldInfo field = isList ? null : type.GetField(child.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            Type fieldType = isList ? type.GetGenericArguments()[0] : field?.FieldType;
            if (fieldType == null) throw new Exception("No field " + child.Name + " in " + type.Name);
            // For a list, a placeholder is added first so the item keeps its position even when
            // its value is a def filled in later. Value types get their default and reference
            // types get null, and index is that slot.
            int index = isList ? ((IList)obj).Add(fieldType.IsValueType ? Activator.CreateInstance(fieldType) : null) : -1;
            Action<object> set = isList ? v => ((IList)obj)[index] = v : v => field.SetValue(obj, v);
            // A def-typed field or list item holds only a defName here; the lookup by fieldType
            // runs later from the resolvers list.
            if (typeof(Def).IsAssignableFrom(fieldType))
            {
                string defName = child.InnerText.Trim();
                resolvers.Add(() => set(GenDefDatabase.GetDef(fieldType, defName)));
            }
            else
            {
                set(Parse(child, fieldType));
            }
        }
        return obj;
    }

    /// <summary>
    /// Builds a fresh 100×1×100 map covered with the terrain named Soil, plus the world, managers
    /// and storyteller. It needs at least one StorytellerDef, because First throws on an empty
    /// sequence.
    /// </summary>
    private static void NewGame()
    {
        Find.Map = new Map { Size = new IntVec3(100, 1, 100) };
        Find.Map.terrainGrid = new TerrainGrid(DefDatabase<TerrainDef>.GetNamed("Soil"));
        Find.World = new World();
        Find.TickManager = new TickManager();
        Find.LetterStack = new LetterStack();
        Find.WindowStack = new WindowStack();
        Find.Storyteller = new Storyteller { def = DefDatabase<StorytellerDef>.AllDefs.First() };
        Find.FactionManager = new FactionManager();
        // The colony faction must be set before the next line, because Faction.OfColony reads it
        // from Find.FactionManager.
        Find.FactionManager.OfColony = new Faction { def = FactionDefOf.Colony, name = "Colony" };
        // The colony occupies the first slot of AllFactionsInViewOrder, so the first faction added
        // by command gets loadID 1.
        Find.FactionManager.AllFactionsInViewOrder.Add(Faction.OfColony);
    }

    /// <summary>
    /// Builds a cell at height 0 and refuses one off the map; a non-numeric coordinate throws
    /// instead and is logged.
    /// </summary>
    private static IntVec3 Cell(string x, string z)
    {
        IntVec3 c = new IntVec3(int.Parse(x), 0, int.Parse(z));
        return c.InBounds() ? c : throw new Refusal("Cell " + c + " is outside the map.");
    }

    /// <summary>
    /// Numbers are 1-based as printed in the listings: "2" on a three-item list gives list[1],
    /// while "0" or "4" is refused.
    /// </summary>
    private static T Pick<T>(List<T> list, string n)
    {
        int i = int.Parse(n);
        return i >= 1 && i <= list.Count ? list[i - 1] : throw new Refusal("There is no number " + n + " here.");
    }

    /// <summary>
    /// An unknown name prints a line and returns null, and callers then skip their work.
    /// </summary>
    private static T Named<T>(string defName) where T : Def
    {
        T def = DefDatabase<T>.GetNamedSilentFail(defName);
        if (def == null) Console.WriteLine("Unknown def: " + defName);
        return def;
    }

    private static void Execute(string[] a, string line)
    {
        // Blank lines and lines starting with # do nothing.
        if (a.Length == 0 || a[0].StartsWith("#")) return;
        // The last window in the stack is the top one, and every UI command acts on it.
        Window top = Find.WindowStack.Windows.LastOrDefault();
        if (top == null && (a[0] == "ui" || a[0] == "click" || a[0] == "scroll" || a[0] == "type"))
        {
            Console.WriteLine("No window is open.");
            return;
        }
        switch (a[0])
        {
            case "square":
                // Arguments are elevation, temperature, rainfall and a Hilliness name, for example
                // "square 5 10 800 Flat".
                WorldSquare sq = new WorldSquare { elevation = float.Parse(a[1]), temperature = float.Parse(a[2]), rainfall = float.Parse(a[3]), hilliness = (Hilliness)Enum.Parse(typeof(Hilliness), a[4]) };
                // Only biomes with a workerClass compete, and the highest score wins.
                // OrderByDescending is stable, so on a tie the biome listed first in the
                // DefDatabase wins. For 5, 10, 800 the TemperateForest worker scores 10 and the
                // other land workers score 0.
                sq.biome = DefDatabase<BiomeDef>.AllDefs.Where(b => b.workerClass != null).OrderByDescending(b => b.Worker.GetScore(sq)).First();
                Find.World.grid.squares.Add(sq);
                // A square's number is its index in the grid list, starting from 0.
                Console.WriteLine("Square " + (Find.World.grid.squares.Count - 1) + ": " + sq.biome);
                break;
            case "faction":
                FactionDef fdef = Named<FactionDef>(a[1]);
                if (fdef == null) break;
                List<Faction> all = Find.FactionManager.AllFactionsInViewOrder;
                int square = int.Parse(a[2]);
                if (square < 0 || square >= Find.World.grid.squares.Count) throw new Refusal("There is no square " + a[2] + ".");
                // Goodwill is optional and defaults to 0. loadID is the current faction count, so
                // with only the colony present the new faction gets 1 and is named, for example,
                // "Outlanders 1".
                Faction fac = new Faction { def = fdef, homeSquare = square, goodwill = a.Length > 3 ? float.Parse(a[3]) : 0f, loadID = all.Count };
                fac.name = fdef.LabelCap + " " + fac.loadID;
                all.Add(fac);
                Console.WriteLine("Faction " + fac.name + " at square " + fac.homeSquare + ", goodwill " + fac.goodwill);
                break;
            case "terrain":
                TerrainDef tdef = Named<TerrainDef>(a[1]);
                // The range is inclusive. Both corners are checked against the map even when the
                // def is unknown, and if to lies below from on either axis, nothing is changed.
                IntVec3 from = Cell(a[2], a[3]), to = a.Length > 5 ? Cell(a[4], a[5]) : from;
                for (int x = from.x; tdef != null && x <= to.x; x++)
                {
                    for (int z = from.z; z <= to.z; z++) Find.TerrainGrid.SetTerrain(new IntVec3(x, 0, z), tdef);
                }
                break;
            case "spawn":
                // Rotation is an optional integer that defaults to 0.
                Spawn(a[1], Cell(a[2], a[3]), new Rot4(a.Length > 4 ? int.Parse(a[4]) : 0));
                break;
            case "colonist":
                Pawn colonist = PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed("Colonist"), Faction.OfColony);
                // Words after the two coordinates are apparel defNames; unknown ones are reported
                // and skipped, and the rest are worn before the pawn spawns.
                foreach (ThingDef worn in a.Skip(3).Select(Named<ThingDef>).Where(d => d != null)) colonist.apparel.Wear((Apparel)ThingMaker.MakeThing(worn));
                GenSpawn.Spawn(colonist, Cell(a[1], a[2]));
                Console.WriteLine("Colonist at " + colonist.Position);
                break;
            case "power":
                // Any word but "on" switches power off, for every thing at the cell that has a
                // CompPowerTrader.
                foreach (CompPowerTrader comp in Find.ThingGrid.ThingsListAt(Cell(a[1], a[2])).Select(t => t.GetComp<CompPowerTrader>()).Where(c => c != null)) comp.PowerOn = a[3] == "on";
                break;
            case "destroy":
                IntVec3 cell = Cell(a[1], a[2]);
                // The list is copied so the loop does not walk the grid's own list while
                // destroying things on it.
                List<Thing> here = Find.ThingGrid.ThingsListAt(cell).ToList();
                if (here.Count == 0) Console.WriteLine("Nothing stands at " + cell + ".");
                foreach (Thing t in here)
                {
                    t.Destroy();
                    Console.WriteLine("Destroyed " + t.LabelCap + " at " + t.Position);
                }
                break;
            case "tick":
                // Ticking is refused while any open window has forcePause set; the message names
                // the top window.
                if (Find.WindowStack.Windows.Any(w => w.forcePause)) { Console.WriteLine("Paused while " + top.GetType().Name + " is open."); break; }
                // The count is a plain number of ticks; zero or a negative count runs none but
                // still prints the tick.
                for (int i = int.Parse(a[1]); i > 0; i--) Tick();
                Console.WriteLine("Tick " + Find.TickManager.TicksGame);
                break;
            case "look":
                Look(a);
                break;
            case "gizmo":
                List<Gizmo> gizmos = Find.ThingGrid.ThingsListAt(Cell(a[1], a[2])).SelectMany(t => t.GetGizmos()).ToList();
                if (a.Length > 3) (Pick(gizmos, a[3]) as Command_Action).action();
                else for (int i = 0; i < gizmos.Count; i++) Console.WriteLine((i + 1) + ". " + (gizmos[i] as Command)?.defaultLabel + ": " + (gizmos[i] as Command)?.defaultDesc);
                break;
            case "menu":
                // Options are built for the first free spawned colonist, which is null when none
                // exists.
                Pawn pawn = Find.MapPawns.FreeColonistsSpawned.FirstOrDefault();
                List<FloatMenuOption> options = Find.ThingGrid.ThingsListAt(Cell(a[1], a[2])).SelectMany(t => t.GetFloatMenuOptions(pawn)).ToList();
                if (a.Length > 3) Pick(options, a[3]).action?.Invoke();
                else for (int i = 0; i < options.Count; i++) Console.WriteLine((i + 1) + ". " + options[i].Label + (options[i].Disabled ? " (disabled)" : ""));
                break;
            case "ui":
                // The mouse is placed far outside the window so a repaint hovers over nothing;
                // what it draws is collected in GUI.drawn and printed.
                Draw(top, EventType.Repaint, new Vector2(-10000f, -10000f));
                Console.WriteLine("Window " + top.GetType().Name);
                GUI.drawn.ForEach(d => Console.WriteLine("  " + d));
                break;
            case "click":
                // Coordinates are in window-content space, and a click is a MouseDown pass
                // followed by a MouseUp pass at the same point.
                Vector2 at = new Vector2(float.Parse(a[1]), float.Parse(a[2]));
                Draw(top, EventType.MouseDown, at);
                Draw(top, EventType.MouseUp, at);
                break;
            case "scroll":
                Draw(top, EventType.Repaint, new Vector2(-10000f, -10000f));
                // A repaint pass runs first, then a ScrollWheel pass whose vertical delta is the
                // given number.
                Draw(top, EventType.ScrollWheel, new Vector2(-10000f, -10000f), new Vector2(0f, float.Parse(a[1])));
                break;
            case "type":
                // The text is everything after "type " in the raw line, so inner and trailing
                // spaces survive. It is offered to exactly one repaint and then cleared.
                GUI.typed = line.Substring(line.IndexOf("type") + 5);
                Draw(top, EventType.Repaint, new Vector2(-10000f, -10000f));
                GUI.typed = null;
                break;
            case "close":
                if (top != null) top.Close();
                break;
            case "incident":
                IncidentDef idef = Named<IncidentDef>(a[1]);
                if (idef == null) break;
                // The storyteller check comes first. The incident then runs with empty parameters:
                // no faction, not forced and no caravan.
                if (!idef.Worker.StorytellerCanUseNow()) Console.WriteLine("Incident " + idef + " refused: it cannot happen now.");
                else Console.WriteLine("Incident " + idef + (idef.Worker.TryExecute(new IncidentParms()) ? " happened." : " failed."));
                break;
            case "save":
                Save(a[1]);
                break;
            case "load":
                Load(a[1]);
                break;
            default:
                Console.WriteLine("Unknown command: " + a[0]);
                break;
        }
    }

    /// <summary>
    /// The name is tried as a ThingDef, then a TerrainDef, then a PawnKindDef, so a ThingDef wins
    /// when a name exists in more than one. Only the last lookup reports an unknown name.
    /// </summary>
    private static void Spawn(string defName, IntVec3 c, Rot4 rot)
    {
        Def def = (Def)DefDatabase<ThingDef>.GetNamedSilentFail(defName) ?? (Def)DefDatabase<TerrainDef>.GetNamedSilentFail(defName) ?? Named<PawnKindDef>(defName);
        if (def == null) return;
        // For a ThingDef, its interaction cell offset is rotated with the thing and must also fall
        // inside the map.
        if (def is ThingDef td && !(c + td.interactionCellOffset.RotatedBy(rot)).InBounds()) throw new Refusal("The interaction cell of " + def + " would be outside the map.");
        // Every place worker must accept the cell, and the first refusal prints its reason and
        // stops the spawn.
        foreach (PlaceWorker pw in (def as BuildableDef)?.PlaceWorkers ?? new List<PlaceWorker>())
        {
            AcceptanceReport report = pw.AllowsPlacing((BuildableDef)def, c, rot);
            if (!report.Accepted)
            {
                Console.WriteLine("Cannot place " + def + ": " + report.Reason);
                return;
            }
        }
        if (def is TerrainDef terrain)
        {
            Find.TerrainGrid.SetTerrain(c, terrain);
            Console.WriteLine("Terrain " + def + " at " + c);
            return;
        }
        // A pawn kind gives a pawn with no faction, while a building joins the colony.
        Thing thing = def is PawnKindDef kind ? PawnGenerator.GeneratePawn(kind, null) : ThingMaker.MakeThing((ThingDef)def);
        if (thing is Building) thing.SetFaction(Faction.OfColony);
        GenSpawn.Spawn(thing, c, rot);
        // A thing that is no longer spawned once GenSpawn.Spawn returns is reported as gone.
        Console.WriteLine(thing.Spawned ? "Spawned " + thing.LabelCap + " at " + thing.Position : thing.LabelCap + " is gone.");
    }

    /// <summary>
    /// Advances the game clock by one, then ticks every spawned thing and finally lets map
    /// conditions expire.
    /// </summary>
    private static void Tick()
    {
        int now = ++Find.TickManager.TicksGame;
        // Things are walked from a snapshot, so things spawned or destroyed during the tick do not
        // disturb the loop; ones destroyed earlier in the same tick are skipped.
        foreach (Thing t in Find.ListerThings.AllThings.ToList())
        {
            if (!t.Spawned) continue;
            if (t.def.tickerType == TickerType.Normal) t.Tick();
            else if (t.def.tickerType == TickerType.Rare && now % 250 == 0) t.TickRare();
        }
        Find.MapConditionManager.MapConditionManagerTick();
    }

    private static void Look(string[] a)
    {
        if (a.Length < 3)
        {
            foreach (Thing t in Find.ListerThings.AllThings) Console.WriteLine(t.LabelCap + " at " + t.Position);
            // The time left is start plus duration minus now: started at 100 with a duration of
            // 60000 and now 1100, it shows 59000.
            foreach (MapCondition mc in Find.MapConditionManager.ActiveConditions) Console.WriteLine("Condition " + mc.def + ", " + (mc.startTick + mc.duration - Find.TickManager.TicksGame) + " ticks left");
            return;
        }
        IntVec3 c = Cell(a[1], a[2]);
        Console.WriteLine("Terrain " + Find.TerrainGrid.TerrainAt(c));
        foreach (Thing t in Find.ThingGrid.ThingsListAt(c).ToList())
        {
            Console.WriteLine(t.LabelCap + " (" + t.def + ")" + (t.Faction != null ? ", " + t.Faction.name : ""));
            foreach (string s in t.GetInspectString().Split('\n').Where(s => s.Trim() != "")) Console.WriteLine("  " + s.Trim());
            t.Draw();
            if (!(t is Pawn p)) continue;
            foreach (Apparel ap in p.apparel.WornApparel) Console.WriteLine("  wears " + ap.def + " " + ap.DrawColor);
            Console.WriteLine("  drawn: " + string.Join(", ", p.Drawer.renderer.graphics.apparelGraphics.Select(g => g.graphicPath)));
            if (p.trader == null) continue;
            Console.WriteLine("  trader kind " + p.trader.traderKind + ", goods:");
            foreach (Thing g in p.trader.Goods) Console.WriteLine("    " + g.def + ": " + g.Label);
            // Lists every ThingDef that at least one of the trader kind's stock generators says it
            // handles.
            Console.WriteLine("  deals in: " + string.Join(", ", DefDatabase<ThingDef>.AllDefs.Where(d => p.trader.traderKind.stockGenerators.Any(s => s.HandlesThingDef(d)))));
        }
    }

    /// <summary>
    /// Runs one GUI pass of the window for a single event. GUI.drawn is cleared first, so it holds
    /// only this pass's output.
    /// </summary>
    private static void Draw(Window w, EventType type, Vector2 mouse, Vector2 delta = default)
    {
        Event.current = new Event { type = type, windowMouse = mouse, delta = delta };
        GUI.drawn.Clear();
        // The content rect is the window rect less 36 on each axis, so a 600×400 window draws into
        // 564×364.
        w.DoWindowContents(new Rect(0f, 0f, w.currentWindowRect.width - 36f, w.currentWindowRect.height - 36f));
    }

    /// <summary>
    /// Writes the terrain of every cell, then each thing through its own ExposeData, then
    /// conditions with their remaining ticks. Scribe.writer and the Saving mode must be set first
    /// so ExposeData writes into the open thing element.
    /// </summary>
    private static void Save(string file)
    {
        using (XmlWriter w = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
        {
            Scribe.writer = w;
            Scribe.mode = LoadSaveMode.Saving;
            w.WriteStartElement("savegame");
            w.WriteStartElement("terrain");
            for (int x = 0; x < Find.Map.Size.x; x++)
            {
                // Each cell is stored as "x,z,defName", so a 100×100 map gives 10,000 entries.
                for (int z = 0; z < Find.Map.Size.z; z++) w.WriteElementString("li", x + "," + z + "," + Find.TerrainGrid.TerrainAt(new IntVec3(x, 0, z)));
            }
            w.WriteEndElement();
            foreach (Thing t in Find.ListerThings.AllThings)
            {
                w.WriteStartElement("thing");
                t.ExposeData();
                w.WriteEndElement();
            }
            foreach (MapCondition mc in Find.MapConditionManager.ActiveConditions) w.WriteElementString("condition", mc.def + "," + (mc.startTick + mc.duration - Find.TickManager.TicksGame));
            w.WriteEndElement();
            Scribe.mode = LoadSaveMode.Inactive;
        }
        Console.WriteLine("Saved " + Find.ListerThings.AllThings.Count + " things to " + file);
    }

    private static void Load(string file)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(file);
        Map old = Find.Map;
        // A fresh Map replaces the current one, keeping its size and its TerrainGrid object, which
        // the saved terrain then overwrites cell by cell.
        Find.Map = new Map { Size = old.Size, terrainGrid = old.terrainGrid };
        foreach (XmlNode li in doc.DocumentElement["terrain"].ChildNodes)
        {
            string[] p = li.InnerText.Split(',');
            // Saved cells pass through Cell, so a cell outside the current map is refused.
            Find.TerrainGrid.SetTerrain(Cell(p[0], p[1]), DefDatabase<TerrainDef>.GetNamed(p[2]));
        }
        foreach (XmlNode node in doc.DocumentElement.ChildNodes.Cast<XmlNode>().Where(n => n.Name == "thing"))
        {
            // The LoadingVars mode is set only while each thing is built from its element, and the
            // thing is then spawned at its saved position and rotation.
            Scribe.mode = LoadSaveMode.LoadingVars;
            Thing t = (Thing)Scribe.MakeDeep(typeof(Thing), node, null);
            Scribe.mode = LoadSaveMode.Inactive;
            GenSpawn.Spawn(t, t.Position, t.Rotation);
        }
        foreach (XmlNode node in doc.DocumentElement.ChildNodes.Cast<XmlNode>().Where(n => n.Name == "condition"))
        {
            string[] p = node.InnerText.Split(',');
            // Conditions restart at the current tick with the saved remaining duration, so the
            // time left is kept even though the tick count is not saved.
            Find.MapConditionManager.Register(new MapCondition { def = DefDatabase<MapConditionDef>.GetNamed(p[0]), startTick = Find.TickManager.TicksGame, duration = int.Parse(p[1]) });
        }
        Console.WriteLine("Loaded " + Find.ListerThings.AllThings.Count + " things from " + file);
    }
}
