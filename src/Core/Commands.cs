/*
 * Holds one tunable switch; when it is off, Lot's camera level stepping outside live mode skips
 * its level checks.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
    public static class Commands
    {
        [Tunable, TunableComment("When true, build and buy inside buildings such as apartments and tombs is limited to the rooms the household may change.")]
        public static bool sRestrictBuildBuyInBuildings = true;
    }
}
