// Stand-in for the outside Combat Realism mod, not that mod: only the comp property types whose
// public fields 003_WelbeLia reads by reflection. Its defs are in stubs/CombatRealism/Defs.
using System.Collections.Generic;
using Verse;

namespace Combat_Realism
{
    public class AmmoSetDef : Def
    {
        public List<ThingDef> ammoTypes = new List<ThingDef>();
    }

    public class CompProperties_AmmoUser : CompProperties
    {
        public AmmoSetDef ammoSet;
    }

    public class CompAmmoUser : ThingComp
    {
    }
}
