/*
 * Draws two RimWorld windows over the shared per-faction goods data in WelbeLiaData.data.
 * FactionTradeInfo lists every non-colony faction as an 80-unit row with its home biome, goodwill,
 * caravan countdown and a checkbox. That checkbox writes straight into the faction's
 * Faction_Goods.sendsCaravan flag, which the trade post's rare tick reads to decide whose caravan
 * timers run. Clicking a row opens FactionTradeDetails, which finds the same faction's entry and
 * lays out two columns: what it exports and what it buys. The list window fills its faction list
 * when its size is read, and builds the goods data in PreOpen if none exists yet, so each row can
 * be matched to an entry.
 */
using RimWorld;
using RimWorld.Planet;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
namespace WelbeLia
{
    public class FactionTradeInfo : Window
    {
        /// <summary>
        /// Counts every faction in view order, the colony included, so it can be one more than the
        /// number of rows drawn; DoWindowContents switches to a scroll view once it passes 7.
        /// </summary>
        public int factionCount;
        private Vector2 scrollPosition = Vector2.zero;
        private List<Faction> factions;
        /// <summary>
        /// Total height of the drawn rows, set by ShowFactions after drawing, so each frame's
        /// scroll view uses the previous frame's height; it starts at 0.
        /// </summary>
        private float scrollViewHeight;
        public override Vector2 InitialWindowSize
        {
            get
            {
                // The faction list is only rebuilt here, when the window size is read, so the rows
                // stay fixed while the window is open; both values are reset so a second read
                // doesn't double the list.
                this.factions = new List<Faction>();
                this.factionCount = 0;
                foreach (Faction faction in Find.FactionManager.AllFactionsInViewOrder)
                {
                    this.factionCount++;
                    // The colony's own faction is left out, while a null entry would be kept.
                    if (faction == null || faction.def != FactionDefOf.Colony)
                    {
                        this.factions.Add(faction);
                    }
                }
                return new Vector2(800f, 680f);
            }
        }
        public FactionTradeInfo()
        {
            this.closeOnEscapeKey = true;
            // Input outside the window is not swallowed, so the game behind it stays usable while
            // the list is open.
            this.absorbInputAroundWindow = false;
        }
        public override void PreOpen()
        {
            base.PreOpen();
            // Goods data may not have been built yet if no trade post has ticked since loading, so
            // it is generated here before the rows read WelbeLiaData.data.
            if (WelbeLiaData.dataGenerated == false)
            {
                Goods_Generator goodsgenerator = new Goods_Generator();
                goodsgenerator.MakeFactionGoods();
            }
        }
        public override void DoWindowContents(Rect inRect)
        {
            Text.Font = GameFont.Small;
            Rect textarea = new Rect(0f, 0f, 800f, 25f);
            string text = "Select factions to ask for scheduled caravans:    (Click to view goods)\n";
            Widgets.Label(textarea, text);
            // Everything under the 30-unit header is drawn inside this group, so row coordinates
            // start at 0 just below the header.
            Rect viewRect = new Rect(0f, 30f, inRect.width, inRect.height);
            GUI.BeginGroup(viewRect);
            // With more than 7 factions counted, the rows go in a scroll view; 85 units are held
            // back at the bottom for the OK button, and the inner view is 16 narrower to leave
            // room for the scrollbar. The test must match the one before EndScrollView so each
            // begun scroll view is closed.
            if (factionCount > 7)
            {
                Rect scrollerRect = new Rect(0f, 0f, viewRect.width, viewRect.height - 85f);
                Rect viewScrollerRect = new Rect(0f, 0f, viewRect.width - 16f, scrollViewHeight);
                Widgets.BeginScrollView(scrollerRect, ref scrollPosition, viewScrollerRect);
            }
            ShowFactions();
            if (factionCount > 7)
            {
                Widgets.EndScrollView();
            }
            GUI.EndGroup();
            // The OK button is centred near the bottom edge and closes only this window.
            if (Widgets.TextButton(new Rect(inRect.width / 2 - 25f, inRect.height - 25f, 75f, 25f), "OK".Translate(), true, false))
            {
                this.Close(false);
            }
        }
        /// <summary>
        /// Stacks rows 80 units apart by index, so the third faction is drawn at y 160. The heights
        /// returned are summed into scrollViewHeight, for example 9 factions give 720. The window's
        /// current width is passed on as the width of each row's highlight and timer column.
        /// </summary>
        public void ShowFactions()
        {
            int row = 0;
            float height = 0f;
            Rect rect = new Rect(0f, 30f, this.currentWindowRect.width, this.currentWindowRect.height);
            foreach (Faction faction in this.factions)
            {
                height += this.DrawFactionRow(faction, row * 80, rect);
                row++;
            }
            scrollViewHeight = height;
        }
        /// <summary>
        /// Draws one faction's row at rowY and returns the fixed row height that ShowFactions adds
        /// up.
        /// </summary>
        private float DrawFactionRow(Faction faction, float rowY, Rect fillRect)
        {
            Rect nameRect = new Rect(30f, rowY, 270f, 80f);
            Rect rowRect = new Rect(30f, rowY, fillRect.width, 80f);
            if (Mouse.IsOver(rowRect))
            {
                GUI.DrawTexture(rowRect, TexUI.HighlightTex);
                // The detail window opens when the left button is released over the row; other
                // buttons only show the highlight.
                if (Event.current.type == EventType.MouseUp)
                {
                    if (Event.current.button == 0)
                    {
                        FactionTradeDetails window = new FactionTradeDetails(faction);
                        Find.WindowStack.Add(window);
                    }
                }
            }
            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.UpperLeft;
            // Four lines: name, faction type, tech level, and the biome and hilliness of the world
            // tile at the faction's homeSquare.
            string text = faction.name + "\n" + faction.def.LabelCap + "\nTech level: " + faction.def.techLevel.ToString() + "\nBiome: " + Current.World.grid.Get(faction.homeSquare).biome.label + " (" + HillinessUtility.GetLabel(Current.World.grid.Get(faction.homeSquare).hilliness) + ")";
            Widgets.Label(nameRect, text);
            // Columns run as name 30 to 300, a 60-unit gap to 360, goodwill 360 to 480, and the
            // timer text from 480 on.
            Rect gapRect = new Rect(nameRect.xMax, rowY, 60f, 80f);
            Rect goodwillRect = new Rect(gapRect.xMax, rowY, 120f, 80f);
            //Iterate through our list of faction goods data stuff to find out which
            //info to show.
            foreach (Faction_Goods tempfaction in WelbeLiaData.data)
            {
                if (tempfaction.faction == faction)
                {
                    // Only factions found in WelbeLiaData.data get a timer text and a checkbox.
                    // A faction with no entry still shows its name and goodwill.
                    string timertext = "";
                    if (!tempfaction.sendsCaravan)
                    {
                        timertext = "No caravans scheduled.";
                        if (faction.HostileTo(Faction.OfColony))
                        {
                            timertext = "Cannot trade with hostile factions.";
                        }
                    }
                    else
                    {
                        // Remaining count is integer-divided by 240; for example to 3600 and since
                        // 1200 give 2400 / 240 = 10 days, and anything under 240 left gives 0 and
                        // the "any time" text.
                        int days = tempfaction.ticks_to_next_caravan - tempfaction.ticks_since_caravan;
                        days /= 240;
                        if (days < 1)
                        {
                            timertext = "Traders could arrive at any time.";
                        }
                        else
                        {
                            timertext = "Traders should arrive in about " + days + " days.";
                        }
                    }
                    float width = fillRect.width - nameRect.xMax;
                    Widgets.Label(new Rect(goodwillRect.xMax, rowY, width, 80), timertext);
                    // The checkbox at the row's left edge edits sendsCaravan by reference, so
                    // ticking it starts or stops this faction's countdown in the trade post's
                    // TickRare at once; it is disabled while the faction is hostile to the colony.
                    Widgets.Checkbox(new Vector2(0, rowY + 12), ref tempfaction.sendsCaravan, 24f, faction.HostileTo(Faction.OfColony));
                }

			}
			// Goodwill is rounded to the nearest whole number, and hostile factions get a second
			// line.
			string goodwillText = Mathf.RoundToInt(faction.GoodwillWith(Faction.OfColony)).ToStringCached();
            if (Faction.OfColony.HostileTo(faction))
            {
                goodwillText = goodwillText + "\n" + "Hostile".Translate();
            }
            // Red for negative goodwill, yellow for exactly zero, green for positive.
            if (faction.ColonyGoodwill < 0f)
            {
                GUI.color = Color.red;
            }
            else if (faction.ColonyGoodwill == 0f)
            {
                GUI.color = Color.yellow;
            }
            else
            {
                GUI.color = Color.green;
            }
            Widgets.Label(goodwillRect, goodwillText);
            // Colour is put back to white so widgets drawn later in the frame are not tinted.
            GUI.color = Color.white;
            TooltipHandler.TipRegion(goodwillRect, "CurrentGoodwill".Translate());
            Text.Anchor = TextAnchor.UpperLeft;
            return 80f;
        }
    }
    /// <summary>
    /// Shows, for the one faction handed in by the list window, which goods its Faction_Goods entry
    /// says it sells and which it buys, in two columns.
    /// </summary>
    public class FactionTradeDetails : Window
    {
        public int factionCount;
        private Vector2 scrollPosition = Vector2.zero;
        private float scrollViewHeight;
        private Faction faction;
        public override Vector2 InitialWindowSize
        {
            get
            {
                return new Vector2(800f, 680f);
            }
        }
        public FactionTradeDetails(Faction f)
        {
            this.closeOnEscapeKey = true;
            this.absorbInputAroundWindow = false;
            faction = f;
        }
        public override void PreOpen()
        {
            base.PreOpen();

        }
        /// <summary>
        /// Maps a level to a word: 0 none, 1 few, 2 little, 3 and 4 some, 5 and 6 lots, 7 and 8
        /// plentiful; any other value, negatives included, gets the fallback text. The export
        /// column only calls it for levels above 0.
        /// </summary>
        public string LevelToWord(int level)
        {
            string word = "YOU SHOULD NOT SEE THIS";
            switch(level)
            {
                case 0:
                    word = "none";
                    break;
                case 1:
                    word = "few";
                    break;
                case 2:
                    word = "little";
                    break;
                case 3:
                    word = "some";
                    break;
                case 4:
                    word = "some";
                    break;
                case 5:
                    word = "lots";
                    break;
                case 6:
                    word = "lots";
                    break;
                case 7:
                    word = "plentiful";
                    break;
                case 8:
                    word = "plentiful";
                    break;
                default:
                    word = "YOU SHOULD NOT SEE THIS";
                    break;
            }
            return word;
        }
        public override void DoWindowContents(Rect inRect)
        {
            int lcount = 0;
            string label = "";
            float xpos = 50f;

            // Draws the current label at x = xpos, y = 50 + 25 * lcount, then advances lcount, so
            // callers set label first and each call takes the next row. It captures the locals, so
            // resetting lcount sends later rows back to the top.
            Action makelabel = () => {
                Widgets.Label(new Rect(xpos, 50 + (lcount) * 25, inRect.width - 50f, 25f), label);lcount++;
            };


            Text.Font = GameFont.Small;
            //Write header, includes faction name and faction type  'xxx(colonists)'
            Rect textarea = new Rect(0f, 0f, 800f, 25f);
            label = faction.name + " (" + faction.def.LabelCap + ")";
            Widgets.Label(textarea, label);
            textarea = new Rect(50f, 40f, 200f, 30f);
            label = "Goods Exported:";
            Widgets.Label(textarea, label);
            //Part related to goods we sell to them
            Rect exports = new Rect(0f, 50f, inRect.width, inRect.height - 50f);
            // Only the matching entry draws columns; a faction with no entry shows just its header
            // and the export heading.
            foreach (Faction_Goods tempfaction in WelbeLiaData.data)
            {
                if (tempfaction.faction == faction)
                {
                    int j = 0;
                    GUI.BeginGroup(exports);
                    // resources and resourcelevel are read side by side by position j, which
                    // advances for every resource, skipped ones too, so the two lists stay
                    // aligned; a level of 0 hides that resource.
                    foreach (ThingDef k in tempfaction.resources)
                    {
                        if (tempfaction.resourcelevel[j] > 0)
                        {
                            label = k.label;
                            label = label + " (" + LevelToWord(tempfaction.resourcelevel[j]) + ")";
                            makelabel();
                        }
                        j++;
                    }
                    if (tempfaction.stonelevel > 0)
                    {
                        label = "stone" + " (" + LevelToWord(tempfaction.stonelevel) + ")";
                        makelabel();
                    }
                    if (tempfaction.bringscomponents)
                    {
                        label = "components";
                        makelabel();
                    }
                    if (tempfaction.bringsmanufactured)
                    {
                        label = "manufactured goods";
                        makelabel();
                    }
                    // The label is chosen from medicinequalitymax with each later test overriding
                    // the earlier: 0.5 gives low, 1.0 average, 1.2 high, and exactly 0.9 still
                    // counts as low. It is drawn only when the maximum is above 0.
                    if (tempfaction.medicinequalitymax <= 0.9f && tempfaction.medicinequalitymax > 0.0f)
                    {
                        label = "medicine (low quality)";
                    }
                    if (tempfaction.medicinequalitymax > 0.9f)
                    {
                        label = "medicine (average quality)";
                    }
                    if (tempfaction.medicinequalitymax > 1.1f)
                    {
                        label = "medicine (high quality)";
                    }
                    if (tempfaction.medicinequalitymax > 0f)
                    {
                        makelabel();
                    }
                    if (!tempfaction.crops.NullOrEmpty())
                    {
                        string word2 = "crops" + " (";
                        // The number of crop kinds picks the word, and 5 or more all read
                        // "plentiful".
                        switch(tempfaction.crops.Count)
                        {
                            case 1:
                                word2 += "very few";
                                break;
                            case 2:
                                word2 += "few";
                                break;
                            case 3:
                                word2 += "some";
                                break;
                            case 4:
                                word2 += "many";
                                break;
                            case 5:
                                word2 += "plentiful";
                                break;
                            default:
                                word2 += "plentiful";
                                break;

                        }
                        word2 += ")";
                        label = word2;
                        makelabel();
                    }
                    if (!tempfaction.textiles.NullOrEmpty())
                    {
                        string word3 = "textiles" + " (";
                        // Textiles use the same count-to-word scale as crops.
                        switch (tempfaction.textiles.Count)
                        {
                            case 1:
                                word3 += "very few";
                                break;
                            case 2:
                                word3 += "few";
                                break;
                            case 3:
                                word3 += "some";
                                break;
                            case 4:
                                word3 += "many";
                                break;
                            case 5:
                                word3 += "plentiful";
                                break;
                            default:
                                word3 += "plentiful";
                                break;

                        }
                        word3 += ")";
                        label = word3;
                        makelabel();
                    }
                    if (tempfaction.huntedanimals > 0)
                    {
                        label = "hunted animal products";
                        makelabel();
                    }
                    // Weapon levels 1 to 3 read few, some and many.
                    if (tempfaction.weaponlevel > 0)
                    {
                        string word4 = "";
                        if (tempfaction.weaponlevel == 1)
                        {
                            word4 = "few";
                        }
                        if (tempfaction.weaponlevel == 2)
                        {
                            word4 = "some";
                        }
                        if (tempfaction.weaponlevel == 3)
                        {
                            word4 = "many";
                        }
                        label = "weapons" + " (" + word4 + ")";
                        makelabel();
                    }
                    // Apparel levels 1 to 3 read little, some and much.
                    if (tempfaction.armourlevel > 0)
                    {
                        string word4 = "";
                        if (tempfaction.armourlevel == 1)
                        {
                            word4 = "little";
                        }
                        if (tempfaction.armourlevel == 2)
                        {
                            word4 = "some";
                        }
                        if (tempfaction.armourlevel == 3)
                        {
                            word4 = "much";
                        }
                        label = "apparel" + " (" + word4 + ")";
                        makelabel();
                    }
                    if (tempfaction.slavetrader)
                    {
                        label = "slaves";
                        makelabel();
                    }
                    // A parts trader lists live organs when it also deals slaves, and prosthetics
                    // otherwise.
                    if (tempfaction.slavetrader && tempfaction.partstrader)
                    {
                        label = "live organs";
                        makelabel();
                    }
                    if (!tempfaction.slavetrader && tempfaction.partstrader)
                    {
                        label = "prosthetics";
                        makelabel();
                    }
                    GUI.EndGroup();
                    textarea = new Rect(450f, 40f, 200f, 30f);
                    label = "Goods Imported";
                    Widgets.Label(textarea, label);
                    //Part related to goods they buy from us.
                    Rect imports = new Rect(400f, 50f, inRect.width, inRect.height - 50f);
                    lcount = 0;
                    GUI.BeginGroup(imports);
                    // Every bought resource shows the same resourceprice string in parentheses.
                    foreach (ThingDef k in tempfaction.buyingresources)
                    {
                        label = k.label + " " + "(" + tempfaction.resourceprice+ ")";
                        makelabel();
                    }
                    // The checks below list as imports the goods the export column leaves out:
                    // stone at stone level 0, components and manufactured goods when not brought,
                    // crops when the crop list is empty, meat and leather when nothing is hunted.
                    if (tempfaction.stonelevel == 0)
                    {
                        label = "stone" + " " + "(" + tempfaction.resourceprice + ")";
                        makelabel();
                    }
                    if (!tempfaction.bringscomponents)
                    {
                        label = "components";
                        makelabel();
                    }
                    if (!tempfaction.bringsmanufactured)
                    {
                        label = "manufactured goods";
                        makelabel();
                    }
                    // For example a maximum of 0 reads "low quality+", 0.5 "average quality+" and
                    // 1.0 "high quality"; the line is drawn only below 1.1, so a faction whose own
                    // medicine is rated above 1.1 lists no medicine import.
                    if (tempfaction.medicinequalitymax == 0.0f)
                    {
                        label = "medicine (low quality+)";
                    }
                    if (tempfaction.medicinequalitymax > 0f)
                    {
                        label = "medicine (average quality+)";
                    }
                    if (tempfaction.medicinequalitymax > 0.9f)
                    {
                        label = "medicine (high quality)";
                    }
                    if(tempfaction.medicinequalitymax < 1.1)
                    {
                        makelabel();
                    }
                    if (tempfaction.crops.Count == 0)
                    {
                        label = "crops" + " " + "(" + tempfaction.resourceprice + ")";
                        makelabel();
                    }
                    if (tempfaction.textilelevel == 0)
                    {
                        label = "textiles" + " " + "(" + tempfaction.resourceprice + ")";
                        makelabel();
                    }
                    if (tempfaction.huntedanimals == 0)
                    {
                        label = "meat and leather";
                        makelabel();
                    }
                    // The tech level is cast to int; below 7 the faction asks for weapons one
                    // level above its own, shown by that TechLevel's name with a "+", so int 3
                    // shows the name of level 4.
                    if ((int)tempfaction.faction.def.techLevel < 7)
                    {
                        int tlev = (int)tempfaction.faction.def.techLevel + 1;
                        label = "weapons" + " " + "(" + ((TechLevel)tlev).ToString() + "+)";
                        makelabel();
                    }
                    if ((int)tempfaction.faction.def.techLevel < 7)
                    {
                        int tlev = (int)tempfaction.faction.def.techLevel + 1;
                        label = "apparel" + " " + "(" + ((TechLevel)tlev).ToString() + "+)";
                        makelabel();
                    }
                    // A slave trader lists slaves in both columns.
                    if (tempfaction.slavetrader)
                    {
                        label = "slaves";
                        makelabel();
                    }
                    GUI.EndGroup();
                }

            }
            if (Widgets.TextButton(new Rect(inRect.width / 2 - 25f, inRect.height - 25f, 75f, 25f), "OK".Translate(), true, false))
            {
                this.Close(false);
            }
        }
    }
}
