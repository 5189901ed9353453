using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace WelbeLia
{
    public class Goods_Generator
    {

    	// This converts a number of items (ie 200 chairs) to a level from 0-8 (0 being none, 1 being a few, etc)
    	public int QuantityToLevel(int quantity)
    	{
    		// Cube thresholds: 1-8 is level 1, 9-27 level 2, 28-64 level 3, and so on up to over
    		// 512 for level 8.
    		if(quantity <= 0)	return 0;
    		else if (quantity > 512) return 8;
    		else if (quantity > 343) return 7;
    		else if (quantity >216) return 6;
    		else if (quantity > 125) return 5;
    		else if (quantity > 64) return 4;
    		else if (quantity > 27) return 3;
    		else if (quantity > 8) return 2;
    		else if (quantity >= 1) return 1;
            return 0;
    	}
    	
    	// This converts a level from 0-8 (0 being none, 1 being a few, etc) to a number of items (ie 200 chairs).
    	// This makes sure that some quantity is placed in randomly.
    	public int LevelToQuantity(int level)
    	{
    		if(level <= 0)	return 0;
    		// Returns a count between level³ and (level+1)³, inclusive; level 2 gives 8 to 27,
    		// level 8 gives 512 to 729. QuantityToLevel uses the same cubes as bounds, so going
    		// there and back gives roughly the same level.
    		return Rand.RangeInclusive(level*level*level , (level + 1)*(level + 1)*(level + 1));
    	}


    
    	// This is a function to check if an item can be stocked by traders.
    	private bool FactionCanTrade(ThingDef td) 
    	{
			bool b = true;
    		if(td.tradeability != Tradeability.Stockable) b=false;				
    		return b;
    	}
    	
    	// This is a function to check if the item is in the resources category
    	private bool IsResource(ThingDef td)
    	{
    		if(td.thingCategories.Contains(ThingCategoryDefOf.Resources))	return true;
    		return false;
    	}
    	
    
    	// this is a function that takes a list of available items, and a price and bins them into a stock bin(whichever one is passed in since it is a reference)
    	private int AddStockHandler(ref List<StockGenerator_Handler> target, List<ThingDef> source, PriceType price)
    	{
    		
			int count = 0;
			StockGenerator_Handler handler = new StockGenerator_Handler(price);
			if(source.NullOrEmpty())	return 0;
			foreach(ThingDef td in source)
			{
				handler.AddHandledItem(td);
				count++;
			}
			target.Add(handler);
			return count;
    	
    	}

    	private bool InStuffCategory(List<StuffCategoryDef> categories, StuffCategoryDef wanted)
    	{
    		if(categories.NullOrEmpty())	return false;
    		foreach(StuffCategoryDef category in categories)	{if (category == wanted)	return true;}
    		return false;
    	}
    	
    	
    	// This is a function that takes a ThingDef and determines a stock level (0-8)
    	// from how many of the item a given currency amount would buy.
    	// It randomises the value based on the tech level passed in.
    	private int ResourcesByTech(ThingDef td, int value, TechLevel tl)
		{
			float mv = td.BaseMarketValue;
			if(mv <= 0) 
			{
				Log.Message("Trade Caravan Overhaul:   Item named " + td + " has zero or negative market value.   This doesn't sound right.");
			}
			// value is a silver amount, so count is how many items it would buy; 250 silver at
			// market value 5 gives 50, which is level 3. A market value of zero or less only logs
			// a message and still divides.
			float count = value / mv;
			int r = QuantityToLevel((int)count);
			
			// Tribal tech: from 10 equal outcomes, 2 give +2, 2 give -2, 2 give -1 and 4 leave r
			// as it is. Higher tech: from 8, one each gives +1, -1, +2, -2, two give -3 and two
			// give nothing, so the result leans low. The result is then clamped to 0..8.
			if(tl == TechLevel.Neolithic || tl == TechLevel.Medieval)
			{
				// outlanders and tribals aren't as picky about resources.
				int v = Rand.RangeInclusive(1,10);
				if(v == 1) r += 2;
				if(v == 2) r += 2;
				if(v == 3) r -= 2;
				if(v == 4) r -= 2;
				if(v == 5) r -= 1;
				if(v == 6) r -= 1;
			

			
			}
			
			if(tl > TechLevel.Medieval)
			{
				// factions at this tech level can afford higher quality items
				int v = Rand.RangeInclusive(1,8);
				if(v == 1) r+=1;
				if(v == 2) r-=1;
				if(v == 3) r+=2;
				if(v == 4) r-=2;
				if(v == 5) r-=3;
				if(v == 6) r-=3;
								
			}
			
			if(r > 8) r = 8;
			if(r < 0) r = 0;
			return r;
			
		}
		
		// This function takes a list of resources and a faction then figures out if the faction has these resources,
		// and how much of it they have.
		private void ResourceAdder(List<ThingDef> resources, Faction f, ref Faction_Goods fg)
		{
			BiomeDef b = Current.World.grid.Get(f.homeSquare).biome;
			// int take is so we can add things to the list and compare to the level later.
			int take = 0;
			foreach(ThingDef td in resources)
			{

				int n = 0;
				int k = 0;

				if(f.def.techLevel == TechLevel.Neolithic || f.def.techLevel == TechLevel.Medieval)
				{
					// tribal and medieval factions dont always have high value resources
					// base is 250 plus or minus up to 125
					n = 250 + Rand.RangeInclusive(-125 , 125);
					k = (ResourcesByTech(td, n, TechLevel.Neolithic) );
					fg.resourceprice = "cheap price";
					
				}
				
				if(f.def.techLevel > TechLevel.Medieval)
				{
					// typical tech factions

					// base is 250 plus or minus up to 125
					n = 250 + Rand.RangeInclusive(-125,125);
					k = (ResourcesByTech(td, n, TechLevel.Industrial) );
					fg.resourceprice = "normal price";
					
				}




				// The following dictates wood and metal levels based on the biome and terrain.

				bool metal = InStuffCategory(td.stuffProps?.categories, StuffCategoryDefOf.Metallic);
				bool wood = InStuffCategory(td.stuffProps?.categories, StuffCategoryDefOf.Woody);


				
				
				if(b == BiomeDefOf.IceSheet)
				{
					// extreme cold biome.  no wood supplies in the winter deep in the north pole.
					if(wood)	{k = 0;}
				}

				if(b == BiomeDefOf.Desert || b == BiomeDefOf.Tundra)
				{
					if(wood) {k-=2;}
				}
				
				if(b == BiomeDefOf.BorealForest || b == BiomeDefOf.TemperateForest || b == BiomeDefOf.TropicalRainforest )
				{
					// lots of timber!

					if(wood) {k+=2;}
				}

				if(Current.World.grid.Get(f.homeSquare).hilliness == Hilliness.Flat)
				{
					// little metal.
					if(metal) { k-=3; }
				}
				
				
				if(Current.World.grid.Get(f.homeSquare).hilliness == Hilliness.SmallHills)
				{
					// slightly less metal.
					if(metal) { k-=1; }

				}
				
				if(Current.World.grid.Get(f.homeSquare).hilliness == Hilliness.LargeHills)
				{
					// lotsa rocks and stones
					if(metal) { k+=1; }
				}
				
				if(Current.World.grid.Get(f.homeSquare).hilliness == Hilliness.Mountainous)
				{

    				if(metal) { k+=2; }

				}

				// A quarter of resources are never stocked, and another quarter only stay if their
				// level is 4 or more. The lower bound is not clamped here; anything at 0 or below
				// counts as bought, not sold.
				int m = Rand.RangeInclusive(1,4);

				if(m == 1) k = 0;
				if(m == 2 && k < 4) k = 0;
				if(k > 8)	k = 8;

				// resources and resourcelevel are added together so the same index matches a def
				// to its level.
				if(k > 0)
				{

					fg.resourcelevel.Add(k);
					fg.resources.Add(td);
				    take++;
				}
				else
				{
					fg.buyingresources.Add(td);
				}

			}
		}
		
		
		// This function takes a list of medicines and a faction then figures out if the faction has medicine they can trade and how much,
		// as well as if they seek quality medicine, and at what quality.
		private void MedicineAdder(List<ThingDef> medicine, Faction f, ref Faction_Goods fg)
		{
				if(f.def.techLevel == TechLevel.Neolithic)
				{
					// Neolithic: 1 or 2 set a cap of 0.9 or 1.0; 3 and 4 keep the defaults of
					// Faction_Goods.
					int n = Rand.RangeInclusive(1,4);
					
					if(n == 1) { fg.medicinequalitymax = 0.9f; }
					if(n == 2) { fg.medicinequalitymax = 1.0f; }
					
					
				}
				if(f.def.techLevel > TechLevel.Neolithic)
				{
					int n = Rand.RangeInclusive(1,8);
					
					if(n < 3) { fg.medicinequalitymax = 0.9f; }
					if(n > 6) { fg.medicinequalitymax = 1.1f; }
					// With n == 5 the faction sells only potency between 1.0 and 1.75, so weaker
					// medicine is neither sold nor bought.
					if(n == 5) { fg.medicinequalitymin = 1.0f; fg.medicinequalitymax = 1.75f;} // a requirement for advanced medicine factions
					
					
				}
				
				if(!medicine.NullOrEmpty())
				{
				
					foreach(ThingDef td in medicine)
					{
						// Medicine inside the min..max potency window is sold; anything above max
						// is bought. Anything below min is neither.
						if(td.GetStatValueAbstract(StatDefOf.MedicalPotency, null) >= fg.medicinequalitymin && td.GetStatValueAbstract(StatDefOf.MedicalPotency, null) <= fg.medicinequalitymax) {fg.medicine.Add(td);}
						if(td.GetStatValueAbstract(StatDefOf.MedicalPotency, null) > fg.medicinequalitymax) {fg.buyingmedicine.Add(td);}
						
					}
				}
		}
					
			
		
		// function to remove caravan traders so we can control what factions have access to what caravans.
        // copymode 0 is to nuke the caravan completely.  Copymode 1 is to copy it to the WelbeLiaData.neotrader list
        // 2 is to copy it to the WelbeLiaData.outtrader list.
		private void NukeCaravan(Faction f,string s, int copymode)
		{

			int n = f.def.caravanTraderKinds.FindIndex((TraderKindDef x) => x.defName == s);
			if(n >= 0)
			{
				 // The removal goes through the first faction of the same def, whose def is
				 // shared, so all factions of that def lose the caravan kind. Index n is read
				 // before Remove, so the copy to neotrader or outtrader gets the same element that
				 // is then removed.
				 Faction tmpfaction = Find.FactionManager.FirstFactionOfDef(f.def);

                if (copymode == 1)
                {
                    WelbeLiaData.neotrader.Add(f.def.caravanTraderKinds[n]);
                }

                if (copymode == 2)
                {
                    WelbeLiaData.outtrader.Add(f.def.caravanTraderKinds[n]);
                }

				tmpfaction.def.caravanTraderKinds.Remove(f.def.caravanTraderKinds[n]);

            }


		}
		
		
		// do not allow caravan traders outside faction tech range
		private void CaravanFilter(Faction f)
		{
			NukeCaravan(f, "Caravan_Neolithic_BulkGoods", 0);
			NukeCaravan(f, "Caravan_Neolithic_CombatSupplier", 1);
            NukeCaravan(f, "Caravan_Neolithic_SlavesMerchant", 0);
			NukeCaravan(f, "Caravan_Outlander_BulkGoods", 0);
			NukeCaravan(f, "Caravan_Outlander_CombatSupplier", 2);
			NukeCaravan(f, "Caravan_Outlander_Exotic", 0);
			NukeCaravan(f, "Caravan_Outlander_PirateMerchant", 0);
			
		}


    	// This function uses all avaliable faction and trade data from the game and assembles it
    	// into a series of objects that say:
    	// - what a faction has to trade,
    	// - what the faction wants to buy,
    	// - the level of technology the faction has
    	// - specialities, food, clothing, weaponry types.
    	// - etc
    	// The intent is to have a few things seem to come out of nowhere, so merchants can bring more complicated
    	// and unique items from civilisations other than their own.
		public void MakeFactionGoods()
		{
			
			// factionpartprice is set back to Expensive for each faction, so a faction whose roll
			// sets nothing does not inherit the component price of the faction before it.
			PriceType factionpartprice = PriceType.Expensive;

			

			if(WelbeLiaData.randomseed == -1)
			{
				WelbeLiaData.randomseed = Rand.RangeInclusive(1,100000);
			}

			// Seeding from the stored seed makes every later Rand call repeat the same faction
			// goods on each load; the seed is only drawn once, while it still holds -1, and any
			// change to the order of Rand calls below changes what a saved world produces. The
			// game's own random sequence is reseeded from gameseed at the end.
			int gameseed = Rand.RangeInclusive(1, 100000);
			Rand.Seed = WelbeLiaData.randomseed;

			WelbeLiaData.data = new List<Faction_Goods>();
			List<ThingDef> td = new List<ThingDef>();
			List<ThingDef> resources = new List<ThingDef>();
			List<ThingDef> planteats = new List<ThingDef>();
			List<ThingDef> meateats = new List<ThingDef>();
			List<ThingDef> leather = new List<ThingDef>();
			List<ThingDef> fabric = new List<ThingDef>();
			List<ThingDef> medicine = new List<ThingDef>();
			List<ThingDef> blocks = new List<ThingDef>();
			List<ThingDef> weapons = new List<ThingDef>();
			List<ThingDef> apparel = new List<ThingDef>();
			List<ThingDef> bodyparts = new List<ThingDef>();
			List<ThingDef> manufactured = new List<ThingDef>();
			List<ThingDef> items = new List<ThingDef>();
			List<ThingDef> furniture = new List<ThingDef>();
			List<ThingDef> stuff = new List<ThingDef>();
			List<ThingDef> foodmeals = new List<ThingDef>();
			
			List<StockGenerator_Handler> th;
			List<ThingDef> tmplist = new List<ThingDef>();
			
			
			// we start by creating lists of items to do things with later.
			
			PriceType lowpartprice, normpartprice;
			
			
			
						
			
			foreach(ThingDef t in DefDatabase<ThingDef>.AllDefsListForReading)
			{
				if(t.tradeability == Tradeability.Stockable)
				{
					td.Add(t);
				}
			}
			

			foreach(ThingDef t in td)
			{
				if(t.IsStuff) {stuff.Add(t);}
				if(t.thingCategories != null && t != ThingDefOf.Silver)
				{
					// filter the traded item list down into resources, raw material, plant, leather, cloth etc
					// these get sold off in bulk
					if(t.ToString() == "RawHops")
					{
						planteats.Add(t);
					}
					else
					{
						foreach(ThingCategoryDef tcd in t.thingCategories)
						{
							// Only the first matching category counts because of break; a def
							// whose categories match none of these names lands in items once for
							// each such category.
							if(tcd.defName == "ResourcesRaw") { resources.Add(t); break;}
							if(tcd.defName == "Medicine") { medicine.Add(t); break;}
							if(tcd.defName == "Textiles") { fabric.Add(t); break;}
							if(tcd.defName == "Leathers") { leather.Add(t); break;}
							if(tcd.defName == "MeatRaw") { meateats.Add(t); break;}
							if(tcd.defName == "PlantFoodRaw") { planteats.Add(t); break;}
							if(tcd.defName == "Medicine") { medicine.Add(t); break;}
							if(tcd.defName == "StoneBlocks") { blocks.Add(t); break;}
							if(tcd.defName == "Grenades" || tcd.defName == "WeaponsRanged" || tcd.defName == "WeaponsMelee") { weapons.Add(t); break;}
							if(tcd.defName == "Apparel" || tcd.defName == "Headgear")
							{
								// This writes to the shared def, so the personal shield counts as
								// Spacer tech for every faction and for the weapon and apparel
								// tiering below.
								if(t == ThingDefOf.Apparel_PersonalShield) {t.techLevel = TechLevel.Spacer;} // personal shields are treated as spacer tech.
								apparel.Add(t);
								break;
							}
							if(tcd.defName == "Furniture" || tcd.defName == "Art") { furniture.Add(t); break;}
							if(tcd.defName == "FoodMeals") { foodmeals.Add(t); break;}
							if(tcd.defName == "Items") { break;}
							if(tcd.defName == "BodyPartsAndImplants") { bodyparts.Add(t); break;}
							if(tcd.defName == "Manufactured") 
							{
							
								if(t.defName != "Components")	{manufactured.Add(t);break;}
								break;

							}
							
							items.Add(t);
						}
					}
				}
			}
			
			
			WelbeLiaData.bodyparts = new List<ThingDef>();
			WelbeLiaData.basicimplants = new List<ThingDef>();
			WelbeLiaData.lowtechimplants = new List<ThingDef>();
			WelbeLiaData.hightechimplants = new List<ThingDef>();
			
			foreach(ThingDef t in bodyparts)
			{
			
				// Body parts with no tech hediff tags are the plain, natural parts; a tagged part
				// can end up in more than one implant list if it has several matching tags.
				if(t.techHediffsTags.NullOrEmpty()) 
				{
					WelbeLiaData.bodyparts.Add(t);
					
				}
				else
				{
					
					foreach(string s in t.techHediffsTags)
					{
						if(s == "BasicProstheses")
						{
							WelbeLiaData.basicimplants.Add(t);
						}
						
						if(s == "Simple")
						{
							WelbeLiaData.lowtechimplants.Add(t);
						}
						
						if(s == "Advanced" || s == "AdvancedWeapon" || s == "SpecialWeapon")
						{
							WelbeLiaData.hightechimplants.Add(t);
						}
					}
				}
			
			}

			
			// Assemble data into global objects. 
			WelbeLiaData.stuff = stuff;
			WelbeLiaData.weapons = weapons;
			WelbeLiaData.apparel = apparel;
			WelbeLiaData.manufactured = manufactured;
			
			
			
			// Assemble StockHandlers of the same type.
			th = new List<StockGenerator_Handler>();
			tmplist = new List<ThingDef>();
			StockGenerator_Handler sh;
			
			lowpartprice = PriceType.Normal;
			normpartprice = PriceType.Normal;
			
			foreach(Faction f in Find.FactionManager.AllFactionsInViewOrder)
			{
				if(f != Faction.OfColony)
				{
				
					// caravan filter nuking happens FIRST since it modifies factions
					CaravanFilter(f);

				}
				
				
			}
			
			
			foreach(Faction f in Find.FactionManager.AllFactionsInViewOrder)
			{

				if(f != Faction.OfColony)
				{
					
					th = new List<StockGenerator_Handler>();
					BiomeDef b = Current.World.grid.Get(f.homeSquare).biome;
						
				
					Faction_Goods fg = new Faction_Goods();
					fg.faction = f;
					factionpartprice = PriceType.Expensive;
					fg.ticks_since_caravan = 0;
					fg.ticks_to_next_caravan = Rand.RangeInclusive(1200,2400);
					
					ResourceAdder(resources, f, ref fg);
					
					MedicineAdder(medicine, f, ref fg);
					
					
					// Only the tribal and industrial branches set lowpartprice and normpartprice;
					// a faction of another tech level keeps the values left by the faction handled
					// before it.
					if(f.def.techLevel == TechLevel.Neolithic || f.def.techLevel == TechLevel.Medieval)
					{
						
						
						lowpartprice = PriceType.Cheap;
						normpartprice = PriceType.Normal;

						int n = Rand.RangeInclusive(1,5);
						if(n == 1) {fg.bringscomponents = true;factionpartprice = PriceType.Normal;}
						if(n == 2) {fg.bringscomponents = true;factionpartprice = PriceType.Expensive;}

						if(Rand.RangeInclusive(1,3) < 3) { fg.huntedanimals = 8;fg.huntedprice = PriceType.Cheap;}
						else { fg.huntedprice = PriceType.Normal;}
						
				
					}
					
					PriceType manufacturedprice = PriceType.Normal;
					
					if(f.def.techLevel >= TechLevel.Industrial)
					{
						
						
						lowpartprice = PriceType.Normal;
						normpartprice = PriceType.Expensive;

						int n = Rand.RangeInclusive(1,5);
						if(n == 1) {fg.bringsmanufactured = true;fg.bringscomponents = true;factionpartprice = PriceType.Normal;manufacturedprice = PriceType.Cheap;}
						if(n == 2) {fg.bringscomponents = true;factionpartprice = PriceType.Expensive;}
						if(n == 3) {fg.bringscomponents = true;factionpartprice = PriceType.Exorbitant;}
						if(n == 4) { fg.bringsmanufactured = true; manufacturedprice=PriceType.Normal; }
						if(n == 5) { fg.bringsmanufactured = true; manufacturedprice=PriceType.Expensive; }

						if(Rand.RangeInclusive(1,4) < 2) { fg.huntedanimals = 8;fg.huntedprice = PriceType.Normal;}
						else { fg.huntedprice = PriceType.Expensive;}

						

					}
					
					
					
					fg.weaponlevel = Rand.RangeInclusive(0,3);
					fg.armourlevel = Rand.RangeInclusive(0,3);
					
					
					// any hunting factions must have animals to hunt around the home faction grid space.
					if(b.AllWildAnimals.ToList().NullOrEmpty())
					{
						fg.huntedanimals = 0;
					}
					
					
					sh = new StockGenerator_Handler(fg.huntedprice);
					
					if(!meateats.NullOrEmpty<ThingDef>())
					{
					
						foreach(ThingDef tmptd in meateats)
						{
							sh.AddHandledItem(tmptd);
						}
					}
					if(!leather.NullOrEmpty<ThingDef>())
					{
						foreach(ThingDef tmptd in leather)
						{
							sh.AddHandledItem(tmptd);
						}
					}
					th.Add(sh);
				
				
				// stone blocks
				int size;
				
				// materialsize and craftedsize are how many crop and textile kinds go into the
				// cheap handler; terrain and tech shift them, so they can end below zero
				// (mountainous with 0 gives -2) and the loops below then add nothing.
				int materialsize = Rand.RangeInclusive(0,2);
				int craftedsize = Rand.RangeInclusive(0,1);
				
				fg.stonelevel = 0;
				
				if(Current.World.grid.Get(f.homeSquare).hilliness == Hilliness.Flat)
				{
					fg.stonelevel = -2;
					materialsize +=2;
					craftedsize++;
				}
				
				
				if(Current.World.grid.Get(f.homeSquare).hilliness == Hilliness.SmallHills)
				{
					fg.stonelevel += Rand.RangeInclusive(2, 4);
				}
				
				if(Current.World.grid.Get(f.homeSquare).hilliness == Hilliness.LargeHills)
				{
					fg.stonelevel += Rand.RangeInclusive(3,6);
					materialsize--;
				}
				
				if(Current.World.grid.Get(f.homeSquare).hilliness == Hilliness.Mountainous)
				{
					fg.stonelevel += Rand.RangeInclusive(4,8);
					materialsize-=2;
					// textilelevel is decremented here, and 6 is added to it further down.
					fg.textilelevel--;
				}
				
				if(f.def.techLevel == TechLevel.Neolithic)
				{
					fg.stonelevel += 2;
					materialsize++;
					craftedsize++;
				}				

				// cannot go over 0/8  level ranges
				if(fg.stonelevel < 0) fg.stonelevel = 0;
				if(fg.stonelevel > 8) fg.stonelevel = 8;
				
				if(!blocks.NullOrEmpty<ThingDef>())
				{
					
				
					if(fg.stonelevel > 0) {sh = new StockGenerator_Handler(lowpartprice);}	else {sh = new StockGenerator_Handler(normpartprice);}
					
					
					foreach(ThingDef s in blocks)
					{
						sh.AddHandledItem(s);
						
					}
					th.Add(sh);
				}						
				
				// food is the one I can guarantee everyone has so i'll put it in the beginning.
				fg.croplevel = 5;
				fg.textilelevel += 6;
				
										
				tmplist = new List<ThingDef>(planteats);
				sh = new StockGenerator_Handler(lowpartprice);
				
				for(int i = 0; i < materialsize; i++)
				{
				
					
					if(!tmplist.NullOrEmpty<ThingDef>())
					{
						
						// Picks without repetition: each chosen crop is removed from tmplist, so
						// what is left goes to the normal-price handler below and no crop lands in
						// both handlers. A materialsize greater than the number of crops stops
						// picking once tmplist is empty.
						size = Rand.Range(0, tmplist.Count);
						fg.crops.Add(tmplist[size]);
						sh.AddHandledItem(tmplist[size]);
				
						tmplist.RemoveAt(size);
				
					}
				}
				
				th.Add(sh);
				
				sh = new StockGenerator_Handler(normpartprice);
				
				if(!tmplist.NullOrEmpty<ThingDef>())
				{
					foreach(ThingDef s in tmplist)
					{
						sh.AddHandledItem(s);
					}
				}
				
				th.Add(sh);
				
				
				tmplist = new List<ThingDef>(fabric);
				sh = new StockGenerator_Handler(lowpartprice);
								
				for(int i = 0; i < craftedsize; i++)
				{
					if(!tmplist.NullOrEmpty<ThingDef>())
					{
						bool allowed = true;
						size = Rand.Range(0, tmplist.Count);
						if(tmplist[size].defName == "Hyperweave" || tmplist[size].defName == "Synthread")
						{
							// fine textiles only for factions that have the technology.
							if(fg.faction.def.techLevel < TechLevel.Spacer)
							{
								allowed = false;
							}
						}
						
						if(allowed)
						{
							fg.textiles.Add(tmplist[size]);
							sh.AddHandledItem(tmplist[size]);
						}
						else
						{
							// A refused fine textile still gets removed, and i-- keeps trying so
							// craftedsize allowed textiles are picked when enough exist; the
							// refused one still ends up in the normal-price handler that gets the
							// leftovers.
							i--;
						}
						
						tmplist.RemoveAt(size);
					}
				
				}
				
				th.Add(sh);
				
				sh = new StockGenerator_Handler(normpartprice);
				
				if(!tmplist.NullOrEmpty<ThingDef>())
				{
					foreach(ThingDef s in tmplist)
					{
						sh.AddHandledItem(s);
					}
				}
				
				th.Add(sh);
				
				sh = new StockGenerator_Handler(PriceType.Normal); 
				if(!foodmeals.NullOrEmpty())
				{
					foreach(ThingDef t in foodmeals)
					{
						sh.AddHandledItem(t);
					}
				}
				
				th.Add(sh);	
				sh = null;
				
				
				// AddStockHandler adds a handler only when the list has items, so an empty buy or
				// sell list adds nothing to th.
				AddStockHandler(ref th, fg.resources, lowpartprice);
				AddStockHandler(ref th, fg.buyingresources, normpartprice);
				AddStockHandler(ref th, fg.medicine, PriceType.Normal);
				AddStockHandler(ref th, fg.buyingmedicine, PriceType.Expensive);
				
				
				// weapons and apparel are tech level dependent buts its really complicated
				
				StockGenerator_Handler weaponslower = new StockGenerator_Handler(PriceType.Cheap);
				StockGenerator_Handler weaponscurrent = new StockGenerator_Handler(PriceType.Normal);
				StockGenerator_Handler weaponshigher = new StockGenerator_Handler(PriceType.Expensive);
				
				List<ThingDef> actualWeapons = new List<ThingDef>();
				if(!weapons.NullOrEmpty())
				{
					
					foreach(ThingDef t in weapons)
					{
						// Weapons and apparel are tiered by tech against the faction: lower is
						// cheap, the same level is normal and is also the faction's own list,
						// higher is expensive.
						if(t.techLevel < fg.faction.def.techLevel) {weaponslower.AddHandledItem(t);}
						
						if(t.techLevel == fg.faction.def.techLevel) 
						{	
							// the actual bits the faction makes
							weaponscurrent.AddHandledItem(t);
							actualWeapons.Add(t);
						}
						
						
						if(t.techLevel > fg.faction.def.techLevel) {weaponshigher.AddHandledItem(t);}

						
					}
				}
				
				fg.weapons = actualWeapons;
				
				th.Add(weaponslower);
				th.Add(weaponscurrent);
				th.Add(weaponshigher);

				
				StockGenerator_Handler apparellower = new StockGenerator_Handler(PriceType.Cheap);
				StockGenerator_Handler apparelcurrent = new StockGenerator_Handler(PriceType.Normal);
				StockGenerator_Handler apparelhigher = new StockGenerator_Handler(PriceType.Expensive);
								
				List<ThingDef> actualApparel = new List<ThingDef>();
				
				if(!apparel.NullOrEmpty())
				{
					
					foreach(ThingDef t in apparel)
					{
						
						if(t.techLevel < fg.faction.def.techLevel) {apparellower.AddHandledItem(t);}
						
						if(t.techLevel == fg.faction.def.techLevel) {apparelcurrent.AddHandledItem(t);actualApparel.Add(t);}
						if(t.techLevel > fg.faction.def.techLevel) {apparelhigher.AddHandledItem(t);}
					}
				}
				
				fg.apparel = actualApparel;
				
				th.Add(apparellower);
				th.Add(apparelcurrent);
				th.Add(apparelhigher);
				
				
				
				StockGenerator_Handler components = new StockGenerator_Handler(factionpartprice);
				
				components.AddHandledItem(ThingDefOf.Components);
				th.Add(components);
				
				if(fg.bringsmanufactured)
				{
					sh = new StockGenerator_Handler(manufacturedprice);
				}
				else
				{
					sh = new StockGenerator_Handler(PriceType.Expensive);
				}
				
				foreach(ThingDef t in manufactured)
				{
					sh.AddHandledItem(t);
				}
				
				th.Add(sh);
				
				if(!furniture.NullOrEmpty())
				{
					sh = new StockGenerator_Handler(PriceType.Normal); 
				
					foreach(ThingDef t in furniture)
					{
						sh.AddHandledItem(t);
					}
				
					th.Add(sh);
				}
				
				fg.stockhandlers = th;


				WelbeLiaData.data.Add(fg);

				}
			}
			
			
			// now to apply trade data.
			
			bool hasTech = false;
			
			// Factions are visited in random order so that which friendly industrial faction gets
			// the single parts and slave trade right is not always the first in view order;
			// hasTech stays true after the first one, so every later friendly faction gets neither
			// right.
			foreach(Faction_Goods fg in WelbeLiaData.data.InRandomOrder<Faction_Goods>().ToList<Faction_Goods>())
			{

				// set up faction request & supplies stock handlers.
				StockGenerator_Handler sgh;
				
				PriceType basicimplantprice = PriceType.Cheap;
				PriceType bodypartprice = PriceType.Normal;
				PriceType lowtechimplantprice = PriceType.Normal;
				PriceType hightechimplantprice = PriceType.Normal;
				
				if(!fg.faction.HostileTo(Faction.OfColony))
				{
				
				if(hasTech == false && fg.faction.def.techLevel >= TechLevel.Industrial)
				{
					
					// only one friendly faction on a world can have part trading rights
					
					hasTech = true;
					fg.partstrader = true;
					fg.slavetrader = true;
				}
				
					
				}
				else
				{
					// enemy factions will have a chance to HAVE a slave trade route.
					if(Rand.Range(0, 5) == 1)
					{
						fg.slavetrader = true;
					
					}
					
					// enemy factions will have a chance to have implant trading.
					if(fg.faction.def.techLevel >= TechLevel.Industrial && Rand.Range(0,2) == 1)
					{
						fg.partstrader = true;
					}
				
				}
				
				if(fg.partstrader == true)
				{
					
					// Non-spacer part traders pay more for high-tech implants; under industrial,
					// every implant tier gets one price step higher.
					if(fg.faction.def.techLevel < TechLevel.Spacer) {hightechimplantprice = PriceType.Expensive;}
					
					if(fg.faction.def.techLevel < TechLevel.Industrial)
					{
						basicimplantprice = PriceType.Normal;
						lowtechimplantprice = PriceType.Expensive;
						hightechimplantprice = PriceType.Exorbitant;
					
					}
					
					if(fg.slavetrader == true)
					{
					
						sgh = new StockGenerator_Handler(bodypartprice);
					
						foreach(ThingDef t in WelbeLiaData.bodyparts)
						{
							sgh.AddHandledItem(t);
						}
						fg.stockhandlers.Add(sgh);
					}
					
					
				}
				
				
				// The three implant handlers are added for every faction, not only for part
				// traders; partstrader only changes their prices and the plain body parts handler.
				sgh = new StockGenerator_Handler(basicimplantprice);
				
				if(!WelbeLiaData.basicimplants.NullOrEmpty<ThingDef>())
				{
					foreach(ThingDef t in WelbeLiaData.basicimplants)
					{
						sgh.AddHandledItem(t);
					}
				}
				
				fg.stockhandlers.Add(sgh);
				
				sgh = new StockGenerator_Handler(lowtechimplantprice);
				
				foreach(ThingDef t in WelbeLiaData.lowtechimplants)
				{
					sgh.AddHandledItem(t);
				}
				
				fg.stockhandlers.Add(sgh);
				
				sgh = new StockGenerator_Handler(hightechimplantprice);
				
				foreach(ThingDef t in WelbeLiaData.hightechimplants)
				{
					sgh.AddHandledItem(t);
				}
				
				fg.stockhandlers.Add(sgh);
				
			}
			
			if(CR_Compatibility.CheckForCR()) {CR_Compatibility.SetData();}
			
			
			// apply save vars to faction
			if(WelbeLiaData.savevars != "")
			{
				foreach(string s in WelbeLiaData.savevars.Split(']'))
				{

					if(s != "")
					{

						string[] p = s.Split('[');
						string[] k = p[0].Split(':');
						foreach(Faction_Goods fg in WelbeLiaData.data)
						{

							if(fg.faction.GetUniqueLoadID() == p[1])
							{
								
								// TryParse writes 0 into the field when the text does not parse,
								// so a malformed number resets that timer instead of keeping the
								// random value set earlier.
								Int32.TryParse(k[0], out fg.ticks_since_caravan);
								Int32.TryParse(k[1], out fg.ticks_to_next_caravan);
							
							
							}
						}
						
						
						
					}
				}
			}
			
			
			// apply save vars to factions.
			if(WelbeLiaData.savetraders != "")
			{
				foreach(string s in WelbeLiaData.savetraders.Split(']'))
				{

					if(s != "")
					{
						
						string[] p = s.Split('[');
						
						foreach(Faction_Goods fg in WelbeLiaData.data)
						{
							
							if(fg.faction.GetUniqueLoadID() == p[1])
							{
							
							Boolean.TryParse(p[0], out fg.sendsCaravan);
							
							}
							
						}
						
					}
					
				}
			}
			
			
			Log.Message("WelbeLia:  Faction goods & trade data has been set up.");
			Rand.Seed = gameseed;
			WelbeLiaData.dataGenerated = true;
		}
    
    
    }
}
