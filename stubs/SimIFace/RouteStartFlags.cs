// Stand-in for the engine's RouteStartFlags: options of starting a route, as flags.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum RouteStartFlags : uint
    {
        Animate = 0x1
    }
}
