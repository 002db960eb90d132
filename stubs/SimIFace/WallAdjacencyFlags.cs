// Stand-in for the engine's WallAdjacencyFlags: which sides of an object the hand tool found against a wall, as flags.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum WallAdjacencyFlags : uint
    {
        None = 0x0u,
        Front = 0x1u,
        Back = 0x2u,
        Left = 0x4u,
        Right = 0x8u
    }
}
