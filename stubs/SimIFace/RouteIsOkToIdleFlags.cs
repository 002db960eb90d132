// Stand-in for the engine's RouteIsOkToIdleFlags: why a spot is or is not fit to idle on, as flags.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum RouteIsOkToIdleFlags : uint
    {
        OkToIdleSegmentAdjacency = 0x1,
        OkToIdleObstacleIntersection = 0x2,
        OkToIdleOutdoorPassthrough = 0x4,
        OkToIdleHere = 0x8,
        Clear = 0x10,
        TooManyIdlers = 0x20
    }
}
