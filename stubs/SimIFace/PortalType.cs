// Stand-in for the engine's routing portal kinds, portal flags, and the answers of blocker and stair checks.
using System;

namespace Sims3.SimIFace
{
    public enum PortalType : uint
    {
        Portal = 0u,
        PortalType_PortalPathAStar = 1u,
        StrcSpiral_01 = 2u,
        Type_FiremanPole = 3u,
        Pool = 4u,
        Platform = 5u,
        Stairs = 6u,
        WaterSlide = 7u,
        DivingBoard = 8u
    }

    [Flags]
    public enum RoutePortalFlags : uint
    {
        None = 0x0u,
        OneWayPortal = 0x1u,
        UseExactDestination = 0x2u,
        IgnoreLongRouteDistancePenalty = 0x4u
    }

    public enum BlockedStatus
    {
        Unblocked = 0,
        NotBlocked = Unblocked,
        Clear = Unblocked,
        Partial = 1,
        Blocked = 2
    }

    public enum StairTraversalResult
    {
        AnimationStarted,
        PathDataTooBig
    }
}
