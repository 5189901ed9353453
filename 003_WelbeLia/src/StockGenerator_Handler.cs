/*
 * A stock generator that holds a list of defs, matched by defName, to control what a trader will
 * deal in. GenerateThings only logs and returns a single silver, so the items themselves have to
 * come from elsewhere, as in BuildInventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;

namespace WelbeLia
{
    public class StockGenerator_Handler : StockGenerator
    {
        private List<ThingDef> handled = new List<ThingDef>();

        public StockGenerator_Handler(PriceType setprice)
        {
            this.price = setprice;
        }

        public int HandledCount()
        {
            if (handled.NullOrEmpty<ThingDef>())
            {
                return 0;
            }
            return handled.Count<ThingDef>();
        }

        /// <summary>
        /// Returns one piece of silver on every call and logs a message each time.
        /// </summary>
        public override IEnumerable<Thing> GenerateThings()
        {
            Log.Message("WelbeLia: Trader GenerateThings() was called.  This is informational only, no errors should occur.");
            List<Thing> thingstogenerate = new List<Thing>();
            Thing hack = ThingMaker.MakeThing(ThingDefOf.Silver);
            hack.stackCount = 1;
            thingstogenerate.Add(hack);
            return thingstogenerate;
        }

        /// <summary>
        /// Duplicates are found by defName, so adding the same def again leaves the list unchanged.
        /// </summary>
        public void AddHandledItem(ThingDef td)
        {
            bool exists = false;
            //Iterate over handled items to see if this one exists already
            if (!handled.NullOrEmpty<ThingDef>())
            {
                foreach (ThingDef tempdef in handled)
                {
                    if (td.defName == tempdef.defName)
                    {
                        exists = true;
                    }
                }
            }
            //If this is a new item, add it
            if (!exists)
            {
                handled.Add(td);
            }
        }

        /// <summary>
        /// Returns true when any held def has the same defName as thingDef, and false when none do
        /// or nothing has been added.
        /// </summary>
        public override bool HandlesThingDef(ThingDef thingDef)
        {
            if (handled.NullOrEmpty<ThingDef>())
            {
                return false;
            }
            bool value = false;
            foreach (ThingDef tempdef in handled)
            {
                if (thingDef.defName == tempdef.defName)
                {
                    value = true;
                }
            }
            return value;
        }

    }
}
