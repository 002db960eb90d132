// Stand-in for the engine's Season: the seasons of the year, as flags.
using System;

namespace Sims3.SimIFace.Enums
{
    [Flags]
    public enum Season
    {
        None = 0x0,
        Summer = 0x1,
        Spring = 0x2,
        Winter = 0x4,
        Fall = 0x8,
        SpringFestival = 0x10
    }
}
