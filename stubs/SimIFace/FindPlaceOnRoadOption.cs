// Stand-in for the engine's FindPlaceOnRoadOption: options of a search for a spot on the road.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum FindPlaceOnRoadOption : uint
    {
        None = 0u,
        kNone = 0u,
        Default = 0u,
        DEFAULT = 0u,
        eDefaultOptions = 0u,
        bImmediateWarp = 1u << 0,
        SkipSimCheck = 1u << 1,
        MaintainLaneOffsetFromReference = 1u << 2,
        kNoRoadOffStart = 1u << 3,
        UseOuterEdgeOfLot = 1u << 4,
        SidewalkOnly = 1u << 5,
        PreferUnblocked = 1u << 6,
        PathSpawner = 1u << 7,
        IsRoute = 1u << 8,
        GetFacingDirectionForwards = 1u << 9,
        GetFOV = 1u << 10,
        AtPosition = 1u << 11
    }
}
