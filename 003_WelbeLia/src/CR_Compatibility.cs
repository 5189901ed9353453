using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;
using System.Reflection;

namespace WelbeLia
{
    public class AmmoSet
    {
        public string name;
        public List<ThingDef> ammoSet = new List<ThingDef>();
    }

    public class CRWeapon
    {
        public string weapondef = "";
        public int ammoSetIndex = 0;
    }

    /// <summary>
    /// Holds Combat Realism ammo data read through defs and reflection, so this code never
    /// references the Combat Realism assembly directly.
    /// </summary>
    public static class CR_Compatibility
    {
        public static StockGenerator_Handler ammohandler;
        public static bool usesCR = false;
        public static List<CRWeapon> weapons = new List<CRWeapon>();
        public static List<AmmoSet> ammo = new List<AmmoSet>();
        /// <summary>
        /// Detects Combat Realism by the type name of a weapon comp; returns on the first match and
        /// leaves usesCR false otherwise.
        /// </summary>
        public static bool CheckForCR()
        {
            //Reset usesCR to false everytime this function is called
            usesCR = false;
            //This takes the list of weapons I generate myself (vanilla and modded) and searches the comps list for the specific text of CR
            //CompProps for weapons.  If found (probably only once) we're going to add support.
            foreach (ThingDef weapon in WelbeLiaData.weapons)
            {
                if (!weapon.comps.NullOrEmpty<CompProperties>())
                {
                    foreach (CompProperties comp in weapon.comps)
                    {
                        if (comp.ToString() == "Combat_Realism.CompProperties_AmmoUser")
                        {
                            usesCR = true;
                            return usesCR;
                        }
                    }
                }
            }
            return usesCR;
        }

        /// <summary>
        /// Returns the index of the ammo set whose name equals defname, or -1 for null or no match.
        /// </summary>
        public static int MatchAmmoIndex(string defname)
        {
            //Try to match the "correct" ammo collection with the weapon.
            if (defname == null)
            {
                return -1;
            }
            for (int index = 0; index < ammo.Count; index++)
            {
                if (ammo[index].name == defname)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Requires CheckForCR to have run. Reads every "Ammo" subcategory two levels down as an
        /// ammo set, then maps each weapon to the set of its first matching ammo type. Calling it
        /// again appends duplicate entries to ammo and weapons.
        /// </summary>
        public static void SetData()
        {
            if (usesCR)
            {
                //Setup
                ammohandler = new StockGenerator_Handler(PriceType.Normal);

                //Get CR ammo
                foreach (ThingCategoryDef cat in DefDatabase<ThingCategoryDef>.AllDefs)
                {
                    if (cat.defName == "Ammo")
                    {
                        foreach (ThingCategoryDef ammotype in cat.childCategories)
                        {
                            foreach (ThingCategoryDef ammoset in ammotype.childCategories)
                            {
                                AmmoSet temp = new AmmoSet();
                                temp.name = ammoset.defName;
                                foreach (ThingDef ammoDef in ammoset.childThingDefs)
                                {
                                    temp.ammoSet.Add(ammoDef);
                                    // Every ammo def becomes tradable through ammohandler, which
                                    // BuildInventory adds to traders.
                                    ammohandler.AddHandledItem(ammoDef);
                                }
                                ammo.Add(temp);
                            }
                        }
                        break;
                    }
                }

                //No ammo, problem
                if (ammo.NullOrEmpty())
                {
                    Log.Message("WelbeLia:  No valid ammo found, but I think you have Combat Realism running.  This probably means something very weird is going on.");
                    return;
                }

                //No Faction_Goods, problem
                if (WelbeLiaData.data.NullOrEmpty())
                {
                    Log.Message("WelbeLia:  No valid weapons found.  This probably means something very weird is going on.");
                    return;
                }

                //Match ammo for each weapon.
                //New design:  (Deviates greatly from old design.  I've kept low level checks from the old design to prevent crashes since I don't have a global error handler to report exceptions)
                //    Find the comps that refer to ammo sets, this is easy because since all of the vanilla guns use the same class, we can search for the
                //    exact class.  The advantage of this over Combat_Realism.AmmoUtility.TryGetClosestAmmoDefs is that this works with mods (in theory :/)
                //    without forcing the traders to load the Combat_Realism libraries.
                //    This section is the part that attracts the most attention since it implies cross assembly hacky reflection.  The comps are a lists
                //    of random classes (I think because it needs to be able to handle a variety of equipment, like scopes, etc.), in this case they will always
                //    be of type Combat_Realism.CompProperties_AmmoUser.  They can have multiple (additional) comps, but I didn't code for this because the game
                //    crashes being unable to cast the class unless there's only 1.
                //    I wish I could cast as something and penetrate the assembly but lack of type inference means that, till we know the exact type, there's
                //    no way to do it.  All other comps properties should be left alone since they don't implement ammo sets, and they are only casted to the only
                //    instance of ammosets with that type I could find (which works as hardcoded things like this do).  I assume there is a better way, but I don't know
                //    it, and if it saves me from having ot inject CR assemblies into traders before they're kidnapped it will be worth the price of "hackishness".
                foreach (ThingDef weapon in WelbeLiaData.weapons)
                {
                    if (weapon.comps != null)
                    {
                        foreach (CompProperties comp in weapon.comps)
                        {
                            // Reads comp fields by name through reflection so the Combat Realism
                            // types are never needed at compile time.
                            FieldInfo[] fields = comp.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                            if (fields != null && fields.Length != 0)
                            {
                                for (int i = 0; i < fields.Length; i++)
                                {
                                    string name = fields[i].Name;
                                    // GetValue returns null for unset fields, which are skipped.
                                    string value = fields[i].GetValue(comp)?.ToString();
                                    if (name == "ammoSet" && value != null)
                                    {
                                        FieldInfo[] ammoSetFields = fields[i].FieldType.GetFields();
                                        for (int ammocnt = 0; ammocnt < ammoSetFields.Length; ammocnt++)
                                        {
                                            if (ammoSetFields[ammocnt].Name == "ammoTypes")
                                            {
                                                object ammoInstance = fields[i].GetValue(comp);
                                                foreach (ThingDef type in (List<ThingDef>)ammoSetFields[ammocnt].GetValue(ammoInstance))
                                                {
                                                    // Uses only the first category of the ammo type as
                                                    // the set name.
                                                    int index = CR_Compatibility.MatchAmmoIndex(type.thingCategories[0].defName);
                                                    if (index >= 0)
                                                    {
                                                        CRWeapon temp = new CRWeapon();
                                                        temp.weapondef = weapon.defName;
                                                        temp.ammoSetIndex = index;
                                                        weapons.Add(temp);
                                                        // Stops after the first matched ammo type, so each
                                                        // weapon gets at most one ammo set.
                                                        break;
                                                    }
                                                    else
                                                        Log.Message("WelbeLia:  (Combat Realism compatibility) No ammo set found for " + type.defName);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
        }
    }
}
