// Stand-in for the engine's Season: the four seasons of the year, as flags (the gameplay keeps one slot per value).
using System;

namespace Sims3.SimIFace.Enums
{
    [Flags]
    public enum Season
    {
        Summer = 0x1,
        Spring = 0x2,
        Winter = 0x4,
        Fall = 0x8
    }
}
