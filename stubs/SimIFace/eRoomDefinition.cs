// Stand-in for the engine's eRoomDefinition: how a room is bounded when the engine looks rooms up.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum eRoomDefinition : uint
    {
        NativeRoom = 1u << 0,
        Walls = 1u << 1,
        eHackedWallsOnly = 1u << 2,
        LightBlocking = 1u << 3,
        IncludePlatformAndStaircase = 1u << 4,
        ExcludePlatformAndStaircase = 1u << 5,
        PhysicallyConnectedRoom = 1u << 6,
        Winding = 1u << 7,
        Outside = 1u << 8,
        Room = 1u << 9,
        Interior = 1u << 10,
        Plex = 1u << 11,
        FireRoom = 1u << 12,
        Waterproof = 1u << 13
    }
}
