/*
 * Drives a scripted game through text commands to check the caravan trade feature end to end: the
 * status window that lists factions and their caravan toggles, the details window of goods,
 * caravan arrival and stock, handover of schedule timers between trade posts, and save and load.
 * Each test builds a world with World, sends commands with Do and reads back its text output or
 * the dumped UI. Clicks rely on the status window's layout of one row per faction, 80 pixels tall,
 * with a checkbox at its top left. A few tests also call the handler, goods generator and ammo
 * helpers directly, without a game.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RimWorld;
using Verse;
using WelbeLia;
using Xunit;

public class TradeTests
{
    /// <summary>A tribe, an outlander union, pirates and a spacer enclave, a trade post and a
    /// colonist.</summary>
    private static Game World(params string[] mods)
    {
        // The mod list passes straight through, so a test can load extra mods on top of the base
        // world.
        Game g = new Game(mods);
        g.Do("square 100 10 1000 Flat", "square 100 25 1500 Mountainous", "square 100 -30 300 SmallHills",
            "faction Tribe 0 20", "faction Outlander 1 30", "faction Pirate 2 -80", "faction Spacer 1 10",
            "spawn TradePost 50 50", "colonist 45 45");
        return g;
    }

    /// <summary>
    /// Reads a faction's schedule text: the label at x 480 that sits three lines below the
    /// faction's heading in the UI dump. An empty string means no such label was found.
    /// </summary>
    private static string Days(string ui, string faction) => Regex.Match(ui, faction + @"\n(?:.*\n){3}  Label \(480,\d+ 500x80\) (.*)").Groups[1].Value;

    [Fact]
    public void StatusWindowListsFactionsAndTogglesFriendlyCaravans()
    {
        using Game g = World();
        Assert.Contains("1. Caravan Trade Status", g.Do("menu 50 50"));
        string ui = g.Do("menu 50 50 1", "ui");
        foreach (string row in new[] { "Tribe 1\nTribe\nTech level: Neolithic\nBiome: temperate forest (Flat)", "Outlander union 2", "Pirate band 3", "Spacer enclave 4\nSpacer enclave\nTech level: Spacer" }) Assert.Contains(row, ui);
        Assert.DoesNotContain("Colony", ui);
        // The third faction argument shows beside the row, so -80 below marks the pirates as
        // hostile.
        Assert.Contains("Label (360,30 120x80) 20", ui);
        Assert.Contains("Label (360,190 120x80) -80\nHostile", ui);
        Assert.Contains("Cannot trade with hostile factions.", ui);
        // Rows start at y 30 and step by 80, so y 50 hits the Tribe checkbox at 42 and y 210 the
        // pirates' checkbox at 202, which is disabled and stays unticked.
        ui = g.Do("click 10 50", "click 10 210", "ui");
        Assert.Contains("Checkbox (0,42 24x24) [x]", ui);
        Assert.Matches(@"Traders should arrive in about \d+ days\.", Days(ui, "Tribe 1"));
        Assert.Contains("Checkbox (0,202 24x24) [ ] disabled", ui);
        // The outlanders were never ticked, so no countdown was started for them.
        Assert.Equal("No caravans scheduled.", Days(ui, "Outlander union 2"));
        // A click in the row outside the checkbox opens that faction's details window.
        Assert.Contains("Window FactionTradeDetails\n  Label (0,0 800x25) Tribe 1 (Tribe)", g.Do("click 100 60", "ui"));
    }

    [Fact]
    public void DetailsWindowShowsExportsAndImports()
    {
        using Game g = World();
        string tribe = g.Do("menu 50 50 1", "click 100 60", "ui");
        Assert.Contains("Label (50,40 200x30) Goods Exported:", tribe);
        Assert.Contains("Label (450,40 200x30) Goods Imported", tribe);
        Assert.Matches(@"Label \(450,\d+ 714x25\) weapons \(Medieval\+\)", tribe);
        Assert.Matches(@"Label \(450,\d+ 714x25\) apparel \(Medieval\+\)", tribe);
        Assert.Matches(@"Label \(50,\d+ 714x25\) crops \(", tribe);
        string spacer = g.Do("close", "click 100 300", "ui");
        Assert.Contains("weapons (Ultra+)", spacer);
        // The click at y 220 falls in the pirate row, whose goods list imports wood but does not
        // export it.
        string iceSheet = g.Do("close", "click 100 220", "ui");
        Assert.Matches(@"Label \(450,\d+ 714x25\) wood \(", iceSheet);
        Assert.DoesNotMatch(@"Label \(50,\d+ 714x25\) wood", iceSheet);
        // Of the friendly factions, one alone trades in slaves (exported and imported) and parts.
        string outlander = g.Do("close", "click 100 140", "ui");
        // Each match must end its line, so the count is the exported and the imported slaves plus
        // one parts label.
        Assert.Equal(3, Regex.Matches(tribe + outlander + spacer, @"\) (slaves|live organs|prosthetics)\n").Count);

        FactionTradeDetails details = new FactionTradeDetails(null);
        // The words pair up levels 3–4, 5–6 and 7–8. Index 9 falls past the last real level and
        // returns the sentinel text.
        Assert.Equal(new[] { "none", "few", "little", "some", "some", "lots", "lots", "plentiful", "plentiful", "YOU SHOULD NOT SEE THIS" }, Enumerable.Range(0, 10).Select(details.LevelToWord));
    }

    /// <summary>The newest post owns the timers; destroying the owner hands them to the first
    /// other post, and destroying that one (now first in the list) to the next.</summary>
    [Fact]
    public void PostRunsTheTimersOfFactionsWithCaravansOnAndHandsThemOnWhenDestroyed()
    {
        using Game g = World();
        // The first post is at 50 50, so the post at 54 50, spawned last, starts as the owner of
        // the timers.
        string before = g.Do("spawn TradePost 52 50", "spawn TradePost 54 50", "menu 50 50 1", "click 10 50", "ui");
        int days = int.Parse(Regex.Match(Days(before, "Tribe 1"), @"\d+").Value);
        // The output order shows the owner going first and then the post at 50 50, which became
        // the first post and the new owner.
        Assert.Contains("Destroyed Trade post at (54, 0, 50)\n> destroy 50 50\nDestroyed Trade post at (50, 0, 50)\n", g.Do("close", "destroy 54 50", "destroy 50 50"));
        Assert.Contains("Nothing stands at (50, 0, 50).", g.Do("destroy 50 50"));
        string after = g.Do("tick 60000", "menu 52 50 1", "ui");
        // Ticking 60000 on the last post cuts the countdown by exactly one day, so the timer went
        // through both handovers and kept running.
        Assert.Equal("Traders should arrive in about " + (days - 1) + " days.", Days(after, "Tribe 1"));
        Assert.Equal("No caravans scheduled.", Days(after, "Spacer enclave 4"));
    }

    [Fact]
    public void ScheduledCaravanBringsTheFactionsGoods()
    {
        using Game g = World();
        g.Do("menu 50 50 1", "click 10 50", "close");
        // Ticks ten times the 60000 that take one day off the countdown in the test above.
        string arrival = g.Do("tick 600000");
        Assert.Contains("Letter (Good): Scheduled caravan: A trade caravan from Tribe 1 has arrived.", arrival);
        Assert.True(Regex.Matches(g.Do("look"), "Villager at").Count >= 3);
        string trader = Assert.Single(g.Traders());
        Assert.Contains("Villager (Human), Tribe 1\n", trader);
        Assert.Contains("trader kind Caravan_Neolithic_CombatSupplier", trader);
        MatchCollection silver = Regex.Matches(trader, @"Silver: silver x(\d+)");
        Assert.Equal(2, silver.Count);
        // Each of the two silver stacks must fall between 350 and 500.
        Assert.All(silver, m => Assert.InRange(int.Parse(m.Groups[1].Value), 350, 500));
        Assert.Matches(@"(Steel|Plasteel|WoodLog): ", trader);
        // None of these items may appear in the stock, since each is above the tribe's Neolithic
        // tech level.
        foreach (string higher in new[] { "Gun_Pistol:", "Gun_ChargeRifle:", "Apparel_Parka:", "Apparel_SimpleHelmet:", "Apparel_PersonalShield:" }) Assert.DoesNotContain(higher, trader);
    }

    [Fact]
    public void CaravanKindsAreFilteredByTechLevel()
    {
        using Game g = World();
        // Ticks the Tribe, outlander and spacer rows. Only two caravans arrive, and the spacers
        // use the outlander kind, as the sorted kinds show.
        string o = g.Do("menu 50 50 1", "click 10 50", "click 10 130", "click 10 290", "close", "tick 600000");
        Assert.Contains("from Tribe 1 has arrived", o);
        Assert.Contains("from Spacer enclave 4 has arrived", o);
        Assert.DoesNotContain("from Outlander union 2", o);
        Assert.Equal(new[] { "Caravan_Neolithic_CombatSupplier", "Caravan_Outlander_CombatSupplier" }, g.Traders().Select(t => Regex.Match(t, @"trader kind (\w+)").Groups[1].Value).OrderBy(k => k));
    }

    [Fact]
    public void TradersDealInTheirFactionsHandlers()
    {
        using Game g = World();
        g.Do("menu 50 50 1", "click 10 50", "click 10 290", "close", "tick 600000");
        List<string> traders = g.Traders();
        Assert.Equal(2, traders.Count);
        string tribe = traders.Single(t => t.Contains("Tribe 1\n")), spacer = traders.Single(t => t.Contains("Spacer enclave 4\n"));
        Assert.Contains("trader kind Caravan_Outlander_CombatSupplier", spacer);
        string Deals(string t) => Regex.Match(t, "deals in: (.*)").Groups[1].Value;
        Assert.Contains("Components", Deals(tribe));
        Assert.DoesNotContain("Synthread", Deals(tribe));
        Assert.Contains("Synthread", Deals(spacer));
        Assert.DoesNotContain("TradePost", Deals(spacer));
        Assert.DoesNotContain("Silver", Deals(tribe));

        // Two spacer enclaves share a caravan kind; only the one that trades in parts deals in them.
        using Game two = World();
        // The extra faction adds a fifth row at y 350, so the click at y 370 ticks the second
        // spacer enclave.
        two.Do("faction Spacer 1 10", "menu 50 50 1", "click 10 290", "click 10 370", "close", "tick 600000");
        List<string> spacers = two.Traders();
        Assert.Equal(2, spacers.Count);
        Assert.All(spacers, t => Assert.Contains("trader kind Caravan_Outlander_CombatSupplier", t));
        Assert.Single(spacers, t => Deals(t).Contains("Heart"));
    }

    [Fact]
    public void HandlerRules()
    {
        // No game is built in this test, so the shared silver def is assigned by hand before the
        // handler is used.
        ThingDefOf.Silver = new ThingDef { defName = "Silver" };
        StockGenerator_Handler h = new StockGenerator_Handler(PriceType.Cheap);
        Assert.False(h.HandlesThingDef(new ThingDef { defName = "Steel" }));
        h.AddHandledItem(new ThingDef { defName = "Steel" });
        // A second Steel def is counted once, and the new instance below still matches, so defs
        // are matched by defName, not by reference.
        h.AddHandledItem(new ThingDef { defName = "Steel" });
        Assert.Equal(1, h.HandledCount());
        Assert.True(h.HandlesThingDef(new ThingDef { defName = "Steel" }));
        Assert.False(h.HandlesThingDef(new ThingDef { defName = "Cloth" }));
        // A handler that knows one def yields a single thing with a stack count of 1.
        Thing hack = Assert.Single(h.GenerateThings());
        Assert.Equal(1, hack.stackCount);

        Goods_Generator gen = new Goods_Generator();
        // Level n covers the quantities above n cubed up to (n+1) cubed. For example, 9 to 27 give
        // 2 and 513 gives 8; quantity 1 is level 1 and 0 is level 0.
        Assert.Equal(new[] { 0, 1, 1, 2, 2, 3, 7, 8 }, new[] { 0, 1, 8, 9, 27, 28, 512, 513 }.Select(gen.QuantityToLevel));
        // Level 2 converts back to a quantity between 8 and 27, and level 0 converts to 0.
        Assert.InRange(gen.LevelToQuantity(2), 8, 27);
        Assert.Equal(0, gen.LevelToQuantity(0));
    }

    [Fact]
    public void SaveAndLoadKeepSeedTimersAndCaravanFlags()
    {
        using Game g = World();
        // The two things reloaded are the trade post and the colonist spawned by World.
        Assert.Contains("Loaded 2 things", g.Do("save /tmp/early.xml", "load /tmp/early.xml"));
        string status = g.Do("menu 50 50 1", "click 10 50", "close", "tick 60000", "menu 50 50 1", "ui");
        string details = g.Do("click 100 60", "ui");
        g.Do("close", "close", "save /tmp/trade.xml", "menu 50 50 1", "click 10 50", "close", "tick 60000");
        // Cuts the output down to its last window dump, so only the final UI is compared.
        string Ui(string o) => o.Substring(o.LastIndexOf("Window "));
        // The game is saved after one day, then changed and ticked again. Loading that save, then
        // saving and loading it a second time, must restore the status window captured before the
        // save.
        Assert.Equal(Ui(status), Ui(g.Do("load /tmp/trade.xml", "save /tmp/again.xml", "load /tmp/again.xml", "menu 50 50 1", "ui")));
        Assert.Equal(details, g.Do("click 100 60", "ui"));
    }

    /// <summary>The flare gun from tests/SpareGun has no ammo set, and is skipped.</summary>
    [Fact]
    public void CombatRealismAmmoComesWithItsGuns()
    {
        using Game g = new Game("001_BiomeOcean", "002_SnappyDresser", "003_WelbeLia", "stubs/CombatRealism", "tests/SpareGun");
        // Without the tribe and the pirates, rows two to four (y 130, 210, 290) are the three
        // spacer enclaves, and only those get caravans.
        g.Do("square 100 10 1000 Flat", "square 100 25 1500 Mountainous", "faction Outlander 0 30", "faction Spacer 1 10", "faction Spacer 0 10", "faction Spacer 1 10",
            "spawn TradePost 50 50", "menu 50 50 1", "click 10 130", "click 10 210", "click 10 290", "close", "tick 1500000");
        List<string> traders = g.Traders();
        Assert.Equal(3, traders.Count);
        List<string> goods = traders.SelectMany(t => t.Split('\n')).ToList();
        int guns = 0;
        for (int i = 0; i < goods.Count; i++)
        {
            // Each gun's ammo is listed on the line just before the gun.
            if (goods[i].Contains("CR_Gun_Rifle:")) Assert.Matches("Ammo_Rifle_(FMJ|AP):", goods[i - 1]);
            if (goods[i].Contains("CR_Gun_Revolver:")) Assert.Contains("Ammo_Pistol_FMJ:", goods[i - 1]);
            if (goods[i].Contains("CR_Gun_")) guns++;
        }
        Assert.True(guns > 0);
        Assert.All(traders, t => Assert.Contains("Ammo_Rifle_FMJ, Ammo_Rifle_AP, Ammo_Pistol_FMJ", t));
        // A null gun has no ammo to match and gives -1.
        Assert.Equal(-1, CR_Compatibility.MatchAmmoIndex(null));
    }
}
