/*
 * Defines a saveable pair of a thing ID and a colour, and a placement rule that allows a building
 * def only when none of it exists yet. The pair saves both values through ExposeData. The rule
 * counts colonist buildings of the def together with placed blueprints of it, and refuses
 * placement if there is at least one.
 */
using System;
using System.Linq;
using Verse;
using UnityEngine;
using RimWorld;

namespace Snappy_Dresser
{
    public class UniformItem : IExposable
    {
        /// <summary>
        /// Deep list loading creates items through this parameterless constructor and then calls
        /// ExposeData.
        /// </summary>
        public UniformItem()
        {
        }

        public UniformItem(int thingID, Color color)
        {
            ID = thingID;
            Color = color;
        }

        public int ID { get; set; }
        public Color Color { get; set; }

        public void ExposeData()
        {
            // Properties can't be passed by ref, so values go through locals. Saving writes the
            // current values, and loading writes the read values back.
            int id = ID;
            Color color = Color;
            Scribe_Values.LookValue(ref id, "ID");
            Scribe_Values.LookValue(ref color, "Color");
            ID = id;
            Color = color;
        }
    }

    public class PlaceWorker_MaximumOne : PlaceWorker
    {
        public override AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot)
        {
            ThingDef thingDef = checkingDef as ThingDef;
            
            
            if (thingDef == null)
            {
                return "Def not found";
            }

            // Example: one built dresser and no blueprints gives a count of 1, so placement is
            // refused; only a count of 0 is accepted.
            int count = Find.ListerBuildings.allBuildingsColonist.Where(b => b.def == thingDef).Count() + Find.ListerThings.ThingsOfDef(thingDef.blueprintDef).Count;
            if (count < 1)
            {
                return true;
            }

            // A string converts to a rejected report that carries this message as the reason.
            return "Snappy.NoMoreThanOne".Translate();
        }
    }
}
