/*
 * Runs scheduled caravans from a colony building and keeps the shared per-faction goods and timer
 * state in a static class. One trade post is the owner in WelbeLiaData.owner, and only its
 * TickRare builds the goods data when needed, advances the countdown of each faction that has
 * opted in, and calls the caravan generator when a countdown runs out. On save the timers and
 * opt-in flags are packed into two strings; loading clears dataGenerated so the goods data is
 * built again. Destroying the owner hands ownership to another colonist post, and the building's
 * float menu opens the faction status window.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;
namespace WelbeLia
{
    public class TRC_TradePost : Building
    {
        public TRC_TradePost()
        {
            // Every newly constructed post takes ownership, so the latest one is owner until
            // ClaimData reassigns it.
            WelbeLiaData.owner = this;
        }
        public override void ExposeData()
        {
            base.ExposeData();
            string timers = "";
            string traders = "";
            // The timers and flags are packed only while the goods data is current; otherwise the
            // strings already held (as loaded, or empty) are saved as they are.
            if (Scribe.mode == LoadSaveMode.Saving && WelbeLiaData.dataGenerated)
            {
                foreach (Faction_Goods tempfaction in WelbeLiaData.data)
                {
                    // Each entry appends "since:to[load ID]", for example 120:3600[id], and the
                    // flag string gets "True[id]" or "False[id]"; the load ID ties each value to
                    // its faction.
                    timers = timers + tempfaction.ticks_since_caravan.ToString() + ":" + tempfaction.ticks_to_next_caravan.ToString() + "[" + tempfaction.faction.GetUniqueLoadID() + "]";
                    traders = traders + tempfaction.sendsCaravan.ToString() + "[" + tempfaction.faction.GetUniqueLoadID() + "]";
                }
                WelbeLiaData.savevars = timers;
                WelbeLiaData.savetraders = traders;
            }
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                // Loading marks the data stale, so the next owner tick or status window builds it
                // again.
                WelbeLiaData.dataGenerated = false;
            }
            if (Scribe.mode == LoadSaveMode.LoadingVars || Scribe.mode == LoadSaveMode.Saving)
            {
                // A save without a seed loads as -1.
                Scribe_Values.LookValue<int>(ref WelbeLiaData.randomseed, "randomseed", -1, false);
                Scribe_Values.LookValue<string>(ref WelbeLiaData.savevars, "caravantimers", "", false);
                Scribe_Values.LookValue<string>(ref WelbeLiaData.savetraders, "sendscaravan", "", false);
            }
        }
        public override void TickRare()
        {
            base.TickRare();
            // With no owner, the first colonist post in the building list is made owner; any post
            // that isn't the owner does nothing more this tick.
            if (WelbeLiaData.owner == null)
            {
                ClaimData();
            }
            if (WelbeLiaData.owner == this)
            {
                if (WelbeLiaData.dataGenerated == false)
                {
                    Goods_Generator goodsgenerator = new Goods_Generator();
                    goodsgenerator.MakeFactionGoods();
                }
                foreach (Faction_Goods tempfaction in WelbeLiaData.data)
                {
                    if (tempfaction.sendsCaravan)
                    {
                        // The counters advance once per rare tick, not per game tick.
                        tempfaction.ticks_since_caravan++;
                        if (tempfaction.ticks_since_caravan >= tempfaction.ticks_to_next_caravan)
                        {
                            // The next interval is a roll of 2400 to 4800, plus 3600, minus the
                            // ticks just counted; for example a roll of 3000 after 3600 ticks
                            // gives 3000 - 3600 + 3600 = 3000. The counter then restarts at 0 and
                            // the caravan generator is handed the faction.
                            tempfaction.ticks_to_next_caravan = Rand.RangeInclusive(2400, 4800) - tempfaction.ticks_since_caravan + 3600;
                            tempfaction.ticks_since_caravan = 0;
                            MelviRenGenerator caravangenerator = new MelviRenGenerator();
                            caravangenerator.CaravanGenerator(tempfaction.faction);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears the owner and gives it to the first colonist-owned post in the building list;
        /// with none, owner stays null and no timers run until a post claims it in TickRare.
        /// </summary>
        private void ClaimData()
        {
            WelbeLiaData.owner = null;
            foreach (TRC_TradePost tradepost in Find.ListerBuildings.AllBuildingsColonistOfClass<TRC_TradePost>())
            {
                if (WelbeLiaData.owner == null)
                {
                    WelbeLiaData.owner = tradepost;
                }
            }
        }
        public override IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn myPawn)
        {
            Action openwindow = () => {
                FactionTradeInfo window = new FactionTradeInfo();
                Find.WindowStack.Add(window);
            };
            // The only menu option, whatever pawn is picked, opens the caravan status list.
            return new List<FloatMenuOption>() { new FloatMenuOption("Caravan Trade Status", openwindow, MenuOptionPriority.Medium, null, null) };
        }
        public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            // Ownership is handed on once base.Destroy has taken this post out of the building
            // list, so the timers keep running under another post.
            base.Destroy(mode);
            if (WelbeLiaData.owner == this)
            {
                ClaimData();
            }
        }
    }
    //Holds static info necessary to have it only occur once.
    public static class WelbeLiaData
    {
        /// <summary>
        /// Packed timer and flag strings carried between loading and saving.
        /// </summary>
        public static string savevars = "";
        public static string savetraders = "";
        /// <summary>
        /// True once data holds generated entries; loading sets it back to false.
        /// </summary>
        public static bool dataGenerated = false;
        //Stores faction info.
        public static List<Faction_Goods> data;
        //Sets the source of data.
        public static TRC_TradePost owner;
        /// <summary>
        /// Saved and loaded with the timers, defaulting to -1.
        /// </summary>
        public static int randomseed = -1;
        //list, indexed by faction base tech level - 1, of what they make.
        public static List<ThingDef> stuff;
        public static List<ThingDef> weapons;
        public static List<ThingDef> apparel;
        public static List<ThingDef> manufactured;
        public static List<ThingDef> bodyparts;
        public static List<ThingDef> basicimplants;
        public static List<ThingDef> lowtechimplants;
        public static List<ThingDef> hightechimplants;
        public static List<TraderKindDef> neotrader = new List<TraderKindDef>();
        public static List<TraderKindDef> outtrader = new List<TraderKindDef>();
        static WelbeLiaData()
        {
            if(dataGenerated)
            {
                Log.Message("Trade Requests:  You shouldn't see this, as goods are already generated.  It's a bug, though handled this way.");
                return;
            }
        }
    }
    public class Faction_Goods
    {
        public const int stufftypes = 6;
        //Things the Faction produces, and wants to sell:
        public Faction faction;
        //Crops.  This means all faction produced edible goods (pemmican, et. al.)
        public int croplevel;
        public List<ThingDef> crops = new List<ThingDef>();
        public int textilelevel;
        public List<ThingDef> textiles = new List<ThingDef>();
        public List<ThingDef> resources = new List<ThingDef>();
        /// <summary>
        /// Level for the resource at the same index in resources; 0 keeps it off the export list.
        /// </summary>
        public List<int> resourcelevel = new List<int>();
        public int stonelevel;
        //Weapons
        public int weaponlevel;
        public List<ThingDef> weapons = new List<ThingDef>();
        //Armour
        public int armourlevel;
        public List<ThingDef> apparel = new List<ThingDef>();        
        //Components
        //Manufactured parts -- plasteel, things they make -- chemfuel, et. al.
        public bool bringscomponents;
        public bool bringsmanufactured;
        //Medicine
        public float medicinequalitymin;
        public float medicinequalitymax;
        public List<ThingDef> medicine = new List<ThingDef>();
        public List<ThingDef> buyingmedicine = new List<ThingDef>();
        //Hunted products
        //Leather, meat.
        public int huntedanimals;
        //Animals
        //Includes slaves (from pirates)
        public bool slavetrader;
        //Bionics, body parts
        public bool partstrader;
        /// <summary>
        /// Set by the status window's checkbox; only factions with this true have their timers
        /// advanced.
        /// </summary>
        public bool sendsCaravan;
        //Timers.
        //Incremented by one on rares, saved.
        public int ticks_since_caravan;
        /// <summary>
        /// Count at which the next caravan is sent, measured in rare ticks like
        /// ticks_since_caravan.
        /// </summary>
        public int ticks_to_next_caravan;
        public PriceType huntedprice = PriceType.Normal;
        /// <summary>
        /// Shown in parentheses after each import in the details window.
        /// </summary>
        public string resourceprice = "";
        public List<StockGenerator_Handler> stockhandlers;
        public List<ThingDef> buyingresources = new List<ThingDef>();
    }
}
