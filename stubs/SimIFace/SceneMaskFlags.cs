// Stand-in for the engine's SceneMaskFlags: which parts of the scene (terrain, lots, objects, sims...) must be loaded, as flags.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum SceneMaskFlags : uint
    {
        None = 0x0u,
        Terrain = 0x1u,
        Lots = 0x2u,
        Objects = 0x4u,
        Sims = 0x8u,
        All = 0xFFFFFFFFu
    }
}
