// Stand-in for the engine's slot placement results: whether the hand tool may put an object in a slot, and the extra checks an object asks for.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum SlotPlacementCheckResults : uint
    {
        PlacementIsIllegal = 0u,
        PlacementIsLegal = 1u,
        IgnoreSlotPlacementFlags = 2u
    }

    public class AdditionalSlotPlacementCheckResults
    {
        public bool IgnoreSlotPlacementFlags;

        public SlotPlacementCheckResults GetResults()
        {
            return IgnoreSlotPlacementFlags ? SlotPlacementCheckResults.IgnoreSlotPlacementFlags : SlotPlacementCheckResults.PlacementIsIllegal;
        }
    }
}
