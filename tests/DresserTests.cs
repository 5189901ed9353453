/*
 * Runs a game host through Game.Do with a dresser at 30 30 and a colonist at 35 35 wearing a
 * simple helmet and a basic shirt, then reads the printed look, gizmo, menu and ui output with
 * regular expressions. The tests cover hiding helmets and saving that setting, the menu job that
 * walks the colonist over and opens the dresser window, recolouring through the colour window, and
 * the one-dresser limit. Click commands give screen positions inside the open window.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class DresserTests
{
    private static Game Dressed()
    {
        Game g = new Game();
        g.Do("spawn Dresser 30 30", "colonist 35 35 Apparel_SimpleHelmet Apparel_BasicShirt");
        return g;
    }

    /// <summary>The apparel a colonist at the cell is drawn with, as look prints it.</summary>
    private static string Drawn(Game g, string cell) => Regex.Match(g.Do("look " + cell), "drawn: (.*)").Groups[1].Value;

    /// <summary>
    /// Returns the colour text that look prints after "wears &lt;def&gt;", trimmed, or an empty
    /// string when the colonist does not wear that def.
    /// </summary>
    private static string Worn(Game g, string cell, string def) => Regex.Match(g.Do("look " + cell), "wears " + def + " (.*)").Groups[1].Value.Trim();

    [Fact]
    public void HelmetGizmoHidesAndShowsHelmetsAndIsSaved()
    {
        using Game g = Dressed();
        Assert.Contains("1. Hide helmets", g.Do("gizmo 30 30"));
        g.Do("gizmo 30 30 1", "tick 250");
        Assert.Equal("Apparel/ShirtBasic_Male", Drawn(g, "35 35"));
        Assert.Contains("Helmets are hidden.", g.Do("look 30 30"));
        Assert.Contains("1. Show helmets", g.Do("gizmo 30 30"));
        g.Do("gizmo 30 30 1");
        Assert.Equal("Apparel/ShirtBasic_Male, Apparel/SimpleHelmet", Drawn(g, "35 35"));
        // The gizmo toggle order is hide, save, show, load, so the load must bring back the hidden
        // state that was saved.
        Assert.Contains("Helmets are hidden.", g.Do("gizmo 30 30 1", "save /tmp/dresser.xml", "gizmo 30 30 1", "load /tmp/dresser.xml", "look 30 30"));
        // Writes a uniform entry with ID 7 into the save, then loads and saves again, so the match
        // below checks that the entry survives a full load and save.
        string save = File.ReadAllText("/tmp/dresser.xml").Replace("<Uniform />", "<Uniform><li><ID>7</ID><Color>RGBA(0.500, 0.000, 1.000, 1.000)</Color></li></Uniform>");
        File.WriteAllText("/tmp/dresser.xml", save);
        g.Do("load /tmp/dresser.xml", "save /tmp/dresser.xml");
        Assert.Matches(@"<Uniform>\s*<li>\s*<ID>7</ID>\s*<Color>RGBA\(0.500, 0.000, 1.000, 1.000\)</Color>", File.ReadAllText("/tmp/dresser.xml"));
    }

    [Fact]
    public void DresserMenuSendsTheColonistToGetDressed()
    {
        using Game g = Dressed();
        Assert.Contains("1. Change apparel colour", g.Do("menu 30 30"));
        // After 60 ticks the colonist is still walking and no window is open, but after 70 ticks
        // the window is open.
        Assert.Contains("No window is open.", g.Do("menu 30 30 1", "tick 60", "ui"));
        string ui = g.Do("tick 10", "ui");
        Assert.Contains("Window DresserUI", ui);
        // Apparel rows are 50 pixels high from y 100, one row per worn item: the helmet at 100 and
        // the shirt at 150.
        Assert.Contains("Label (50,100 314x50) simple helmet", ui);
        Assert.Contains("Label (50,150 314x50) shirt", ui);
        // The colonist now stands at 30 29, the cell where the later Worn calls find it.
        Assert.Contains("Colonist (Human)", g.Do("look 30 29"));
    }

    [Fact]
    public void DresserWindowRecoloursOneItemOrAll()
    {
        using Game g = Dressed();
        // The click at 420 165 falls in the shirt row and opens its colour window; typing 200 into
        // the field at x 10 gives red 200/255 = 0.784 on close.
        g.Do("menu 30 30 1", "tick 70", "click 420 165", "click 10 250", "type 200", "close");
        Assert.Equal("RGBA(0.784, 1.000, 1.000, 1.000)", Worn(g, "30 29", "Apparel_BasicShirt"));
        Assert.Equal("RGBA(1.000, 1.000, 1.000, 1.000)", Worn(g, "30 29", "Apparel_SimpleHelmet"));
        // The click at 200 70 colours every item at once; typing 0 into the field at x 60 turns
        // white into RGBA(1, 0, 1, 1), so that field sets green.
        g.Do("click 200 70", "click 60 250", "type 0", "close");
        Assert.Equal("RGBA(1.000, 0.000, 1.000, 1.000)", Worn(g, "30 29", "Apparel_BasicShirt"));
        Assert.Equal("RGBA(1.000, 0.000, 1.000, 1.000)", Worn(g, "30 29", "Apparel_SimpleHelmet"));
        using Game bare = new Game();
        // The colour window opens even for a colonist who wears no apparel.
        Assert.Contains("Window ColourUI", bare.Do("spawn Dresser 30 30", "colonist 35 35", "menu 30 30 1", "tick 70", "click 200 70", "ui"));
    }

    [Fact]
    public void ClosingTheDresserWindowRedrawsTheApparelUntilTheFifthRareTickStripsIt()
    {
        using Game g = Dressed();
        g.Do("gizmo 30 30 1", "tick 250", "menu 30 30 1", "tick 70");
        Assert.DoesNotContain("SimpleHelmet", Drawn(g, "30 29"));
        g.Do("close");
        Assert.Contains("SimpleHelmet", Drawn(g, "30 29"));
        // The helmet was hidden at tick 250, so 1000 more ticks cover four rare ticks and the
        // helmet is still drawn; only the fifth, at 1250 more ticks, strips it.
        g.Do("tick 1000");
        Assert.Contains("SimpleHelmet", Drawn(g, "30 29"));
        g.Do("tick 250");
        Assert.DoesNotContain("SimpleHelmet", Drawn(g, "30 29"));
    }

    [Fact]
    public void ColourWindowTakesPickerPresetsAndValidFieldsOnClose()
    {
        using Game g = Dressed();
        g.Do("menu 30 30 1", "tick 70", "click 420 115");
        // The text field clamps 300 to 255.
        Assert.Contains("TextField (0,241 40x20) 255", g.Do("click 10 250", "type 300", "ui"));
        // Leading zeros are dropped, so 007 shows as 7, and nothing reaches the apparel before the
        // window closes.
        Assert.Contains("TextField (0,241 40x20) 7", g.Do("type 007", "ui"));
        Assert.Equal("RGBA(1.000, 1.000, 1.000, 1.000)", Worn(g, "30 29", "Apparel_SimpleHelmet"));
        Assert.Contains("Box (0,20 300x20) RGBA(0.000, 0.000, 0.000, 0.000)", g.Do("click 100 100", "ui"));
        // The final click at 250 100 comes after green 90 is typed, yet the helmet ends fully
        // transparent black on close.
        g.Do("click 60 250", "type 90", "click 250 100", "close");
        Assert.Equal("RGBA(0.000, 0.000, 0.000, 0.000)", Worn(g, "30 29", "Apparel_SimpleHelmet"));
    }

    [Fact]
    public void OnlyOneDresser()
    {
        using Game g = Dressed();
        Assert.Contains("Cannot place Dresser: Only one dresser can be built.", g.Do("spawn Dresser 40 40"));
    }
}
