/*
 * Runs the example host as a child dotnet process, one fresh game for each instance, and talks to
 * it over redirected standard input and output. Do writes commands and an end marker, then reads
 * until the host echoes that marker, so each call returns only the output for its own commands.
 * Dispose closes input and asserts exit code 0, so a host crash fails the test. BareMap and
 * Terrain instead build the static Find state inside the test process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RimWorld;
using Verse;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The start, run as a player runs it: one fresh game per instance, fed commands on
/// standard input.</summary>
public sealed class Game : IDisposable
{
    private static readonly string Root = FindRoot(AppContext.BaseDirectory);
    private readonly Process process;
    public readonly string Startup;

    public Game(params string[] mods)
    {
        // The build configuration is the name of the folder above the framework folder, so
        // bin/Debug/net10.0/ gives Debug and the host runs from that same configuration.
        string config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent.Name;
        ProcessStartInfo psi = new ProcessStartInfo("dotnet") { WorkingDirectory = Root, RedirectStandardInput = true, RedirectStandardOutput = true };
        psi.ArgumentList.Add(Path.Combine(Root, "example", "bin", config, "net10.0", "example.dll"));
        foreach (string m in mods) psi.ArgumentList.Add(m);
        process = Process.Start(psi);
        // Holds the startup output up to and including the first line that starts with Loaded.
        Startup = ReadUntil(l => l.StartsWith("Loaded "));
    }

    private static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "Mods.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

    /// <summary>Runs the commands and returns what the host printed for them.</summary>
    public string Do(params string[] commands)
    {
        foreach (string c in commands) process.StandardInput.WriteLine(c);
        // The host echoes each input line after a "> " prompt, so this marker comes back as "> #
        // end" and ends the read.
        process.StandardInput.WriteLine("# end");
        process.StandardInput.Flush();
        return ReadUntil(l => l == "> # end");
    }

    private string ReadUntil(Func<string, bool> stop)
    {
        StringBuilder sb = new StringBuilder();
        string line;
        // Reading also stops at end of output and returns whatever was read.
        while ((line = process.StandardOutput.ReadLine()) != null)
        {
            sb.AppendLine(line);
            if (stop(line)) break;
        }
        return sb.ToString();
    }

    /// <summary>The look output of every pawn that trades, one pawn each.</summary>
    public List<string> Traders() =>
        Regex.Matches(Do("look"), @"^(?:Villager|Slave) at \((\d+), 0, (\d+)\)", RegexOptions.Multiline).Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).Distinct()
            .SelectMany(c => Regex.Split(Do("look " + c), @"\n(?=\S)")).Where(o => o.Contains("trader kind")).ToList();

    /// <summary>
    /// float.Parse throws when the pattern does not match, because group 1 is then an empty string.
    /// </summary>
    public static float Number(string text, string pattern) => float.Parse(Regex.Match(text, pattern).Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

    public void Dispose()
    {
        process.StandardInput.Close();
        process.WaitForExit();
        Xunit.Assert.Equal(0, process.ExitCode);
    }

    /// <summary>A bare map for tests that call a mod's code directly, in this process.</summary>
    public static void BareMap()
    {
        Find.Map = new Map { Size = new IntVec3(20, 1, 20) };
        Find.Map.terrainGrid = new TerrainGrid(Terrain("Soil"));
        Find.FactionManager = new FactionManager { OfColony = new Faction() };
        Find.TickManager = new TickManager();
    }

    public static TerrainDef Terrain(string name)
    {
        TerrainDef def = DefDatabase<TerrainDef>.GetNamedSilentFail(name) ?? new TerrainDef { defName = name };
        DefDatabase<TerrainDef>.Add(def);
        return def;
    }
}
