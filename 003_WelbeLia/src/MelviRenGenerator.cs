/*
 * Spawns a trader caravan for one faction and replaces the trader's stock with goods built from
 * that faction's Faction_Goods entry in WelbeLiaData.data. CaravanGenerator swaps the faction
 * def's caravan trader kinds for the duration of the call, GenerateCaravan spawns the pawns and
 * gives them a trade lord, and then each trader pawn is emptied by ClearTradeInventory and
 * refilled by BuildInventory. BuildInventory adds silver, raw materials, manufactured goods,
 * crops, stone, meat, gear, slaves and implants, using HuntingResults, StoneResults, GearResults
 * and GetStuffByTL to build the randomised parts. It also gives the trader a private TraderKindDef
 * whose stock generators are StockGenerator_Handler instances. Ammo is added only when
 * CR_Compatibility.usesCR is set and SetData has filled its weapon and ammo lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using Verse.AI.Group;
using RimWorld;

namespace WelbeLia
{
    /// <summary>
    /// Used both as an incident worker and as a direct caravan builder through CaravanGenerator.
    /// </summary>
    public class MelviRenGenerator : IncidentWorker_NeutralGroup
    {
        /// <summary>
        /// Returns the butchered products of a random number of wild animals from the faction's
        /// home biome, or null when the faction hunts nothing or the biome has no wild animals.
        /// </summary>
        private List<Thing> HuntingResults(Pawn trader, Faction_Goods fg)
        {
            if (fg.huntedanimals == 0)
            {
                return null;
            }
            //Find species wild near faction base
            List<Thing> result = new List<Thing>();
            // The home tile's biome decides which species can be hunted, so a faction in a cold
            // biome only sells products of that biome's animals.
            List<PawnKindDef> animaldefs = Find.World.grid.Get(fg.faction.homeSquare).biome.AllWildAnimals.ToList();
            if (animaldefs.NullOrEmpty())
            {
                return null;
            }
            // The count of animals falls between a third of huntedanimals and all of it, so
            // huntedanimals 7 gives 2 to 7 animals (integer division turns 7/3 into 2).
            int animalcount = Rand.RangeInclusive((fg.huntedanimals / 3), fg.huntedanimals);
            List<Thing> tempresult = new List<Thing>();
            for (int i = 0; i < animalcount; i++)
            {
                // Each pass picks a species at random, so one species can come up more than once.
                int animalindex = Rand.Range(0, animaldefs.Count);
                //Generate random pawn as an excuse to use ButcherProducts
                tempresult = PawnGenerator.GeneratePawn(animaldefs[animalindex], fg.faction).ButcherProducts(trader, 1f).ToList();
                if (!tempresult.NullOrEmpty())
                {
                    foreach (Thing product in tempresult)
                    {
                        result.Add(product);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns mined products of the rocks found at the faction's home tile, adding batches
        /// until about quant units have been produced; returns null for quant below 1 and an empty
        /// list when the tile has no natural rock types.
        /// </summary>
        private List<Thing> StoneResults(Pawn trader, Faction_Goods fg, int quant)
        {
            if (quant < 1)
            {
                return null;
            }
            List<Thing> result = new List<Thing>();
            List<ThingDef> rocktypes = Find.World.NaturalRockTypesIn(fg.faction.homeSquare).ToList();
            if (!rocktypes.NullOrEmpty())
            {
                int quantleft = quant;
                int rockindex = 0;
                // Only rock defs whose building has a mineableThing lower quantleft, so the loop
                // can only finish once such a rock is picked.
                while (quantleft > 0)
                {
                    rockindex = Rand.Range(0, rocktypes.Count);
                    Thing rock = ThingMaker.MakeThing(rocktypes[rockindex]);
                    rock.stackCount = 1;
                    // The rock itself is only used to look up what mining it yields; the rock
                    // thing is never added to the result.
                    if (rock.def.building.mineableThing != null)
                    {
                        Thing stone = ThingMaker.MakeThing(rocktypes[rockindex].building.mineableThing);
                        stone.stackCount = 1;
                        // The mined thing is butchered at full efficiency by the trader, and those
                        // products are what the trader sells.
                        List<Thing> tempresult = stone.ButcherProducts(trader, 1f).ToList();
                        if (!tempresult.NullOrEmpty())
                        {
                            foreach (Thing product in tempresult)
                            {
                                result.Add(product);
                                // A whole batch is added even when it takes quantleft below zero,
                                // so the total can go past quant by up to one batch.
                                quantleft -= product.stackCount;
                            }
                        }
                        else
                        {
                            //There's got to be a better way to prevent an infinite loop here, but I'm out of ideas at the moment, and it might be 
                            //a performance hit compared to this anyway, as things tennd to be date driven rather than event driven in RW.
                            quantleft -= 20;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Picks a random stuff for a stuffable item, favouring cheap materials, with the
        /// preference weakening as the tech level rises. Returns null when the item takes no stuff
        /// or no known stuff can make it, which ThingMaker.MakeThing then treats as "no stuff".
        /// </summary>
        private ThingDef GetStuffByTL(ThingDef item, TechLevel tl)
        {
            if (item.stuffCategories.NullOrEmpty())
            {
                return null;
            }
            List<ThingDef> valid = new List<ThingDef>();
            // Only stuffs from WelbeLiaData.stuff whose stuff properties can make this item are
            // candidates.
            foreach (ThingDef td in WelbeLiaData.stuff)
            {
                if (td.stuffProps.CanMake(item))
                {
                    valid.Add(td);
                }
            }
            if (valid.NullOrEmpty())
            {
                return null;
            }

            ThingDef selection = new ThingDef();
            List<float> outcomes = new List<float>();
            outcomes.Add(0f);
            float maxoutcome = 0f;
            // The square root of the tech level's numeric value divides the price gap, so at
            // higher tech levels expensive stuffs are penalised less.
            double techcurve = Math.Sqrt((float)tl);
            foreach (ThingDef td in valid)
            {
                float value = td.BaseMarketValue;
                // Flooring at 1.01 keeps the transformed value above 1, so every weight stays
                // positive and below 1.
                if (value < 1.01)
                {
                    value = 1.01f;
                }
                // Small-volume stuffs count as ten times their price, which makes them much rarer
                // picks.
                if (td.smallVolume)
                {
                    value = value * 10f;
                }
                // Worked example: with techcurve 2, a stuff worth 5 becomes (4 / 2) + 1 = 3 and
                // gets weight 1/3, while a stuff worth 1.01 stays near 1 and gets weight close to
                // 1.
                value = (float)(((value - 1) / techcurve) + 1);
                float inverse = 1 / value;
                maxoutcome += inverse;
                outcomes.Add(maxoutcome);
            }
            // outcomes holds running totals starting at 0, so each candidate owns the slice
            // between its total and the previous one, and a roll in [0, maxoutcome] lands in one
            // of those slices.
            float randomval = Rand.Range(0, maxoutcome);
            for (int i = 1; i < outcomes.Count; i++)
            {
                // The loop does not stop at the first match, so a roll exactly on a shared
                // boundary keeps the later candidate.
                if (randomval <= outcomes[i] && randomval >= outcomes[i - 1])
                {
                    selection = valid[i - 1];
                }
            }

            return selection;
        }
        /// <summary>
        /// Builds a random set of weapons or apparel whose combined market value uses up a budget
        /// set by level and the faction's tech level. Returns null when level is below 1, and an
        /// empty list when no gear is at or below the faction's tech level.
        /// </summary>
        private List<Thing> GearResults(Pawn trader, Faction_Goods fg, int level, bool isweapon)
        {
            if (level < 1)
            {
                return null;
            }
            List<Thing> result = new List<Thing>();
            List<ThingDef> validgear = new List<ThingDef>();
            if (isweapon)
            {
                foreach (ThingDef weapon in WelbeLiaData.weapons)
                {
                    int wpn_tl = 0;
                    // Gear with no tech level counts as Neolithic, so it is offered by every
                    // faction at Neolithic or above.
                    if (weapon.techLevel == TechLevel.Undefined)
                    {
                        wpn_tl = (int)TechLevel.Neolithic;
                    }
                    else
                    {
                        wpn_tl = (int)weapon.techLevel;
                    }
                    if (wpn_tl <= (int)fg.faction.def.techLevel)
                    {
                        validgear.Add(weapon);
                    }
                }
            }
            else
            {
                foreach (ThingDef apparel in WelbeLiaData.apparel)
                {
                    int app_tl = 0;
                    if (apparel.techLevel == TechLevel.Undefined)
                    {
                        app_tl = (int)TechLevel.Neolithic;
                    }
                    else
                    {
                        app_tl = (int)apparel.techLevel;
                    }
                    if (app_tl <= (int)fg.faction.def.techLevel)
                    {
                        validgear.Add(apparel);
                    }
                }
            }

            if (!validgear.NullOrEmpty())
            {
                // The budget per level is 800 up to Industrial, 1500 at Spacer and 2000 from Ultra
                // up; for example, level 2 at Spacer gives 3000.
                float valueleft = 0;
                if (fg.faction.def.techLevel <= TechLevel.Industrial)
                {
                    valueleft = level * 800;
                }
                if (fg.faction.def.techLevel >= TechLevel.Spacer)
                {
                    valueleft = level * 1500;
                }
                // This check comes after the Spacer check, so for Ultra and above it overwrites
                // the 1500 rate with 2000.
                if (fg.faction.def.techLevel >= TechLevel.Ultra)
                {
                    valueleft = level * 2000;
                }
                int rand = 0;
                while (valueleft > 0)
                {
                    // Picks are made with replacement, so the same def can appear several times.
                    rand = Rand.Range(0, validgear.Count);
                    bool legalitem = true;
                    int item_tl = (int)validgear[rand].techLevel;
                    // Undefined tech level is treated as Neolithic here, matching the mapping used
                    // for filtering.
                    if (item_tl == (int)TechLevel.Undefined)
                    {
                        item_tl = (int)TechLevel.Neolithic;
                    }
                    // Gear below the faction's own tech level is turned down half the time, which
                    // tilts stock toward the faction's current technology.
                    if ((item_tl < (int)fg.faction.def.techLevel) && Rand.RangeInclusive(1, 2) == 1)
                    {
                        legalitem = false;
                    }

                    if (legalitem)
                    {
                        int stackcount = 1;
                        // Stuff comes from GetStuffByTL; for gear that takes no stuff this is
                        // null.
                        Thing item = ThingMaker.MakeThing(validgear[rand], GetStuffByTL(validgear[rand], fg.faction.def.techLevel));
                        //Combat Realism compatibility.  Add a randomly selected (for it's type) amount of ammo with guns.
                        if (CR_Compatibility.usesCR & isweapon)
                        {
                            // Finds this weapon's entry in the list that SetData built, and adds
                            // one stack of a random ammo type from its matched set.
                            foreach (CRWeapon weapon in CR_Compatibility.weapons)
                            {
                                if (item.def.defName == weapon.weapondef)
                                {
                                    int ammoindex = weapon.ammoSetIndex;
                                    // ammoSetIndex comes from MatchAmmoIndex, so it points into
                                    // CR_Compatibility.ammo as that list stood when SetData ran.
                                    int ammorand = Rand.Range(0, CR_Compatibility.ammo[ammoindex].ammoSet.Count);
                                    Thing ammo = ThingMaker.MakeThing(CR_Compatibility.ammo[ammoindex].ammoSet[ammorand], null);
                                    if (ammo != null)
                                    {
                                        if (ammo.def.stackLimit > 1)
                                        {
                                            //Cost between 100 and 250, max quant of 400, minimum of 1, randrange from 1/4 max to max
                                            int ammounitcost = (int)ammo.def.BaseMarketValue;
                                            if (ammounitcost < 1)
                                            {
                                                ammounitcost = 1;
                                            }
                                            // Aims at about 250 silver of ammo: a round worth 2
                                            // gives 125, so the stack holds 31 to 125 rounds. A
                                            // round worth less than 1 truncates to 0 and is raised
                                            // to 1, giving 250 before the caps of 400 and the
                                            // stack limit.
                                            int ammoquant = 250 / ammounitcost;
                                            if (ammoquant > 400)
                                            {
                                                ammoquant = 400;
                                            }
                                            if (ammoquant > ammo.def.stackLimit)
                                            {
                                                ammoquant = ammo.def.stackLimit;
                                            }
                                            if (ammoquant < 1)
                                            {
                                                ammoquant = 1;
                                            }
                                            int minammo = ammoquant / 4;
                                            if (minammo < 1)
                                            {
                                                minammo = 1;
                                            }
                                            // Ammo spends from the same budget as the gear, which
                                            // leaves less value for further weapons.
                                            ammo.stackCount = Rand.RangeInclusive(minammo, ammoquant);
                                            valueleft -= ammo.def.BaseMarketValue * ammo.stackCount;
                                        }
                                    }
                                    result.Add(ammo);
                                    break;
                                }
                            }
                        }

                        // Only stackable gear gets a random count; unstackable gear stays at a
                        // single item, and stackcount stays at 1 for the budget.
                        if (item.def.stackLimit > 1)
                        {
                            //Cost between 50 and 600, max quant of 20, minimum of 1, randrange from 1/4 max to max
                            int itemunitcost = (int)item.def.BaseMarketValue;
                            if (itemunitcost < 1)
                            {
                                itemunitcost = 1;
                            }
                            // Aims at about 600 silver per stack, capped at 20: an item worth 50
                            // gives 12, so the stack holds 3 to 12.
                            int itemquant = 600 / itemunitcost;
                            if (itemquant > 20)
                            {
                                itemquant = 20;
                            }
                            if (itemquant > item.def.stackLimit)
                            {
                                itemquant = item.def.stackLimit;
                            }
                            if (itemquant < 1)
                            {
                                itemquant = 1;
                            }
                            int minitem = itemquant / 4;
                            if (minitem < 1)
                            {
                                minitem = 1;
                            }
                            item.stackCount = Rand.RangeInclusive(minitem, itemquant);
                            stackcount = item.stackCount;
                        }

                        CompQuality q = item.TryGetComp<CompQuality>();
                        if (q != null)
                        {
                            // Quality is rolled from the trader's own pawn kind, so traders of
                            // different kinds carry gear of different quality.
                            q.SetQuality(QualityUtility.RandomGeneratedGearQuality(trader.kindDef), ArtGenerationContext.Outsider);
                        }
                        result.Add(item);
                        // Items worth under 1 still cost 50 from the budget. Every other pass
                        // costs at least 1, and a rejection costs 25, so the loop always ends.
                        if (item.def.BaseMarketValue < 1)
                        {
                            valueleft -= 50;
                        }
                        else
                        {
                            valueleft -= item.def.BaseMarketValue * stackcount;
                        }
                    }
                    else
                    {
                        // A rejected pick still uses up budget, which limits how many picks the
                        // loop can make.
                        valueleft -= 25;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fills one trader pawn's stock from the Faction_Goods entries whose faction matches the
        /// pawn's faction, and swaps in a private trader kind whose stock generators say what it
        /// will deal in.
        /// </summary>
        public void BuildInventory(Pawn p)
        {
            //Setup
            Goods_Generator gen = new Goods_Generator();
            // The lord is needed later so that generated slaves join the caravan's group; without
            // it nothing is built.
            Lord lord = Find.LordManager.LordOf(p);
            if (lord == null)
            {
                Log.Message("WelbeLia:  Build inventory failed, it shouldn't do this. (No lord found for trader)");
                return;
            }

            //For each faction, build a personalized inventory
            foreach (Faction_Goods fg in WelbeLiaData.data)
            {
                // Every matching entry adds to the same trader. Each one replaces the trader kind
                // and clears its generators again, so only the last matching entry's handlers
                // remain.
                if (fg.faction == p.Faction)
                {
                    // Clearing the generators first means only the handlers added below decide
                    // what this trader buys and sells. The trader gets its own copy of its kind,
                    // so the shared def and every other trader of that kind keep theirs.
                    p.trader.traderKind = new TraderKindDef { defName = p.trader.traderKind.defName, label = p.trader.traderKind.label };
                    p.trader.traderKind.stockGenerators.Clear();

                    //Silver, need some cash to buy their favorit goodies
                    for (int i = 0; i < (int)fg.faction.def.techLevel; i++)
                    {
                        // This runs once per step of the faction's tech level cast to an integer,
                        // so more advanced factions carry more stacks of 350 to 500 silver each.
                        Thing silver = ThingMaker.MakeThing(ThingDefOf.Silver);
                        silver.stackCount = Rand.RangeInclusive(350, 500);
                        p.AddToStock(silver);
                    }

                    //Raw Materials
                    int index = 0;
                    foreach (ThingDef resource in fg.resources)
                    {
                        Thing add = ThingMaker.MakeThing(resource);
                        // resourcelevel is read at the same position as resources, so it needs at
                        // least as many entries as resources has.
                        add.stackCount = gen.LevelToQuantity(fg.resourcelevel[index]);
                        p.AddToStock(add);
                        index++;
                    }

                    //Technological components (only the most advanced version, so select traders, and its ridiculously valuable so it usually happens by chance)
                    if (fg.bringscomponents)
                    {
                        Thing add = ThingMaker.MakeThing(ThingDefOf.Components);
                        // Components always use level 1, the lowest quantity LevelToQuantity gives
                        // here.
                        add.stackCount = gen.LevelToQuantity(1);
                        p.AddToStock(add);
                    }

                    //This means they create smaller, technological things.
                    if (fg.bringsmanufactured && WelbeLiaData.manufactured.Count > 0)
                    {
                        // The number of manufactured kinds is random, and the shuffled copy below
                        // makes each one a different def.
                        int manufacturedcount = Rand.Range(1, WelbeLiaData.manufactured.Count);
                        List<ThingDef> shuffled = WelbeLiaData.manufactured.InRandomOrder().ToList();
                        for (int i = 0; i < manufacturedcount; i++)
                        {
                            // The price is floored at 0.25 so cheap goods don't give huge stacks:
                            // a good worth 10 with a roll of 200 gives 20 units.
                            float unitvalue = Mathf.Max(shuffled[i].BaseMarketValue, 0.25f);
                            int manufacturedquant = (int)(Rand.Range(150f, 300f) / unitvalue);
                            if (manufacturedquant < 1)
                            {
                                manufacturedquant = 1;
                            }
                            Thing add = ThingMaker.MakeThing(shuffled[i], GetStuffByTL(shuffled[i], fg.faction.def.techLevel));
                            // Unstackable manufactured goods keep their default count of one.
                            if (shuffled[i].stackLimit > 1)
                            {
                                add.stackCount = manufacturedquant;
                            }
                            p.AddToStock(add);
                        }
                    }

                    //Medicine
                    if (!fg.medicine.NullOrEmpty())
                    {
                        foreach (ThingDef medicine in fg.medicine)
                        {
                            Thing add = ThingMaker.MakeThing(medicine);
                            // Each medicine def gets its own stack of 3 to 15.
                            add.stackCount = Rand.RangeInclusive(3, 15);
                            p.AddToStock(add);
                        }
                    }

                    //Harvested crops - would be the natural resource you would expect a faction to have.  Again not so great since every faction trades for food and cloth
                    if (!fg.crops.NullOrEmpty())
                    {
                        foreach (ThingDef crop in fg.crops)
                        {
                            Thing add = ThingMaker.MakeThing(crop);
                            // Every crop shares one quantity level, croplevel, rolled again for
                            // each stack.
                            add.stackCount = gen.LevelToQuantity(fg.croplevel);
                            p.AddToStock(add);
                        }
                    }

                    //Textiles - similar situation
                    if (!fg.textiles.NullOrEmpty())
                    {
                        foreach (ThingDef textile in fg.textiles)
                        {
                            Thing add = ThingMaker.MakeThing(textile);
                            add.stackCount = gen.LevelToQuantity(fg.textilelevel);
                            p.AddToStock(add);
                        }
                    }

                    //Stone - again not so great, beyond wanting some limited quantity for construction.
                    int stoneqty = 0;
                    // A stone level of 0 leaves stoneqty at 0, which makes StoneResults return
                    // null and adds no stone.
                    if (fg.stonelevel > 0)
                    {
                        stoneqty = gen.LevelToQuantity(fg.stonelevel);
                    }
                    List<Thing> stone = StoneResults(p, fg, stoneqty);
                    if (!stone.NullOrEmpty())
                    {
                        foreach (Thing item in stone)
                        {
                            p.AddToStock(item);
                        }
                    }

                    //Hunted meat.  Not a great source of income since they don't control the animal spawner, and they just sell a smaller quantity
                    //of what would be widely distributed anyway.
                    List<Thing> meat = HuntingResults(p, fg);
                    if (!meat.NullOrEmpty())
                    {
                        foreach (Thing item in meat)
                        {
                            p.AddToStock(item);
                        }
                    }

                    //Weapons
                    List<Thing> weapons = GearResults(p, fg, fg.weaponlevel, true);
                    List<Thing> armour = GearResults(p, fg, fg.armourlevel, false);

                    if (!weapons.NullOrEmpty())
                    {
                        foreach (Thing item in weapons)
                        {
                            p.AddToStock(item);
                        }
                    }

                    if (!armour.NullOrEmpty())
                    {
                        foreach (Thing item in armour)
                        {
                            p.AddToStock(item);
                        }
                    }

                    //Special item handling
                    foreach (StockGenerator_Handler handler in fg.stockhandlers)
                    {
                        // These handlers, together with the ones added below, are the only stock
                        // generators the private trader kind has, so they decide which defs the
                        // trader will deal in.
                        p.trader.traderKind.stockGenerators.Add(handler);
                    }
                    
                    //Combat Realism compatibility (add Ammo handler, even though traders wont stock reloadables, thats their job (you hoser))
                    if (CR_Compatibility.usesCR)
                    {
                        // ammohandler holds every ammo def that SetData found, so the trader will
                        // trade ammo whenever Combat Realism was detected.
                        p.trader.traderKind.stockGenerators.Add(CR_Compatibility.ammohandler);
                    }


                    //Slave handling
                    if (fg.slavetrader)
                    {
                        int slaveminimum = 0;
                        int slavemaximum = 0;
                        // The storyteller's population targets set how many slaves come with the
                        // caravan.
                        int pcritical = (int)Find.Storyteller.def.desiredPopulationCritical;
                        int pmax = (int)Find.Storyteller.def.desiredPopulationMax;
                        int pmin = (int)Find.Storyteller.def.desiredPopulationMin;
                        int pcolonist = Find.MapPawns.ColonistCount;
                        // The checks run in order and later ones override earlier ones. With a
                        // minimum of 3, a maximum of 7 and a critical level of 10, a colony of 8
                        // ends with 0 to 2 slaves.
                        if (pcolonist < pmin)
                        {
                            slaveminimum = 4;
                            slavemaximum = 6;
                        }
                        if (pcolonist == pmin)
                        {
                            slaveminimum = 3;
                            slavemaximum = 5;
                        }
                        if (pcolonist > pmin)
                        {
                            slaveminimum = 2;
                            slavemaximum = 4;
                        }
                        if (pcolonist >= pmax)
                        {
                            slaveminimum = 0;
                            slavemaximum = 2;
                        }
                        if (pcolonist >= pcritical)
                        {
                            slaveminimum = 0;
                            slavemaximum = 1;
                        }
                        int slavequant = Rand.RangeInclusive(slaveminimum, slavemaximum);
                        StockGenerator_Handler slavehandler = new StockGenerator_Handler(PriceType.Normal);
                        for (int i = 0; i < slavequant; i++)
                        {
                            //Generate slaves
                            Pawn generatedPawn = PawnGenerator.GeneratePawn(PawnKindDefOf.Slave, fg.faction);
                            // These generation settings carry only kind and faction, which the
                            // starting apparel generator reads to dress the slave.
                            PawnGenerationRequest defaults = new PawnGenerationRequest();
                            defaults.kindDef = generatedPawn.kindDef;
                            defaults.faction = generatedPawn.Faction;
                            PawnApparelGenerator.GenerateStartingApparelFor(generatedPawn, defaults);
                            // Slaves are placed on a walkable cell within 5 cells of the trader,
                            // so the trader must already be spawned.
                            IntVec3 c = CellFinder.RandomClosewalkCellNear(p.Position, 5);
                            GenSpawn.Spawn(generatedPawn, c);
                            // Joining the trader's lord makes the slaves travel and leave with the
                            // caravan.
                            lord.AddPawn(generatedPawn);
                        }
                        //Add handler for each slave type in selling inventory
                        Pawn s = PawnGenerator.GeneratePawn(PawnKindDefOf.Slave, fg.faction);
                        // A throwaway slave pawn is made only to get its pawn def, so the handler
                        // will accept pawns of that def, and the pawn is then destroyed.
                        slavehandler.AddHandledItem(s.def);
                        p.trader.traderKind.stockGenerators.Add(slavehandler);
                        s.Destroy();

                    }

                    //Bionics/Implants
                    if (fg.partstrader)
                    {
                        int partquant = 0;

                        //Add harvested corpses
                        if (fg.slavetrader && fg.faction.def.techLevel >= TechLevel.Spacer)
                        {
                            // Body parts only come from advanced factions that also trade slaves,
                            // 2 to 4 picks each time.
                            partquant = Rand.RangeInclusive(2, 4);
                            for (int i = 0; i < partquant; i++)
                            {
                                // Each pick is weighted by the inverse of market value, so a part
                                // worth 500 is chosen about half as often as one worth 250.
                                ThingDef corpse = WelbeLiaData.bodyparts.RandomElementByWeight((ThingDef td) => 1.0f / td.BaseMarketValue);
                                Thing c = ThingMaker.MakeThing(corpse, GetStuffByTL(corpse, fg.faction.def.techLevel));
                                p.AddToStock(c);
                            }
                        }
                        //Add basic implants
                        if (fg.faction.def.techLevel <= TechLevel.Industrial && !WelbeLiaData.basicimplants.NullOrEmpty())
                        {
                            // Basic implants are for factions at Industrial or below, 1 to 4
                            // weighted picks, and only when the list has entries.
                            partquant = Rand.RangeInclusive(1, 4);
                            for (int i = 0; i < partquant; i++)
                            {
                                ThingDef implant = WelbeLiaData.basicimplants.RandomElementByWeight((ThingDef td) => 1.0f/td.BaseMarketValue);
                                Thing b = ThingMaker.MakeThing(implant, GetStuffByTL(implant, fg.faction.def.techLevel));
                                p.AddToStock(b);
                            }
                        }
                        //Add advanced implants
                        if (fg.faction.def.techLevel > TechLevel.Industrial)
                        {
                            // Above Industrial, lowtechimplants takes the place of the basic list,
                            // with the same 1 to 4 inverse-value weighting.
                            partquant = Rand.RangeInclusive(1, 4);
                            for (int i = 0; i < partquant; i++)
                            {
                                ThingDef lowimplant = WelbeLiaData.lowtechimplants.RandomElementByWeight((ThingDef td) => 1.0f / td.BaseMarketValue);
                                Thing l = ThingMaker.MakeThing(lowimplant, GetStuffByTL(lowimplant, fg.faction.def.techLevel));
                                p.AddToStock(l);
                            }
                        }
                        //Rare High tech implants
                        if (fg.faction.def.techLevel > TechLevel.Spacer)
                        {
                            // High-tech implants need a tech level above Spacer, and a roll of 0
                            // to 2 means many caravans carry none.
                            partquant = Rand.RangeInclusive(0, 2);
                            for (int i = 0; i < partquant; i++)
                            {
                                ThingDef hightechimplant = WelbeLiaData.hightechimplants.RandomElementByWeight((ThingDef td) => 1.0f / td.BaseMarketValue);
                                Thing h = ThingMaker.MakeThing(hightechimplant, GetStuffByTL(hightechimplant, fg.faction.def.techLevel));
                                p.AddToStock(h);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destroys everything among the trader's goods, pawns included. Always returns true.
        /// </summary>
        public bool ClearTradeInventory(Pawn p)
        {
            // Goods are copied first because destroying them during enumeration would alter the
            // collection being walked.
            List<Thing> itemstoremove = new List<Thing>();
            foreach (Thing t in p.trader.Goods)
            {
                itemstoremove.Add(t);
            }
            for (int i = 0; i < itemstoremove.Count; i++)
            {
                Thing tempThing = itemstoremove[i];
                if (tempThing != null)
                {
                    // Destroying each copied entry removes it from the trader's goods; null
                    // entries are skipped.
                    tempThing.Destroy();
                }

            }
            return true;
        }

        /// <summary>
        /// Spawns caravan pawns for parms, forms a trade lord around them, posts the arrival
        /// letter, and restocks each trader. Returns false when the parameters can't be resolved or
        /// no pawns spawn.
        /// </summary>
        private bool GenerateCaravan(IncidentParms parms)
        {
            if (!TryResolveParms(parms))
            {
                return false;
            }
            // SpawnPawns belongs to the base incident worker and picks its trader kind from the
            // faction def's caravanTraderKinds, which CaravanGenerator may have swapped.
            var pawns = SpawnPawns(parms);
            if (pawns.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < pawns.Count; i++)
            {
                // Pawns without needs or a food need are skipped; the rest arrive with a full food
                // need.
                if (pawns[i].needs != null && pawns[i].needs.food != null)
                {
                    pawns[i].needs.food.CurLevel = pawns[i].needs.food.MaxLevel;
                }
            }
            IntVec3 meet;
            // The first pawn is the reference for finding a meeting spot just outside the colony.
            RCellFinder.TryFindRandomSpotJustOutsideColony(pawns[0], out meet);
            LordJob_TradeWithColony lordJob = new LordJob_TradeWithColony(parms.faction, meet);
            // The lord has to exist before BuildInventory runs, because BuildInventory looks the
            // trader's lord up and does nothing if there is none.
            LordMaker.MakeNewLord(parms.faction, lordJob, pawns);
            Find.LetterStack.ReceiveLetter("Scheduled caravan", "LetterTraderCaravanArrival".Translate(new object[]
			{
				parms.faction.name
			}), LetterType.Good, pawns[0], null);
            for (int i = 0; i < pawns.Count; i++)
            {
                if (TraderCaravanUtility.GetCaravanRole(pawns[i]) == TraderCaravanRole.Trader)
                {
                    // The default stock is destroyed first, so the trader ends up holding only
                    // what BuildInventory adds.
                    ClearTradeInventory(pawns[i]);
                    BuildInventory(pawns[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// Sends one trading caravan of faction f. For Neolithic and Spacer factions it swaps in
        /// WelbeLiaData's trader kind lists while the caravan is made, then restores the original
        /// list.
        /// </summary>
        public void CaravanGenerator(Faction f)
        {
            //Save caravanTraderKinds list.  This outward facing caravan is only meant to be a standard trading caravan.  Internal caravans which are
            //meant to resupply such caravans will instead use the approriate trading list to pump out resources, food, etc. to lower tek/outtech factions.
            List<TraderKindDef> saveList = f.def.caravanTraderKinds;
            // The swap changes the shared faction def, so until the restore below it applies to
            // every faction that uses this def.
            if (f.def.techLevel == TechLevel.Neolithic)
            {
                f.def.caravanTraderKinds = WelbeLiaData.neotrader;
            }
            if (f.def.techLevel == TechLevel.Spacer)
            {
                f.def.caravanTraderKinds = WelbeLiaData.outtrader;
            }

            //generate caravan
            IncidentParms parms = new IncidentParms();
            parms.faction = f;
            parms.forced = true;
            parms.traderCaravan = true;
            // The result is ignored; the trader kind list is restored whether or not the caravan
            // spawned.
            GenerateCaravan(parms);

            //Reset caravanTraderKinds whether it was changed or not, just to keep it sterile when we're done.
            f.def.caravanTraderKinds = saveList;
        }

        protected override bool IsFactionAllowed(Faction f)
        {
            // A faction with no caravan trader kinds could not be given a trader, so this incident
            // refuses it.
            return base.IsFactionAllowed(f) && f.def.caravanTraderKinds.Any();
        }

        protected override bool TryResolveParms(IncidentParms parms)
        {
            if (!base.TryResolveParms(parms))
            {
                return false;
            }
            // This always marks the parameters as a trader caravan, which GenerateCaravan relies
            // on after the base resolution succeeds.
            parms.traderCaravan = true;
            return true;
        }


    }
}
