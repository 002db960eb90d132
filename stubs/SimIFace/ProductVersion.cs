// Stand-in for the engine's ProductVersion: the flags of the base game and each installed pack.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum ProductVersion : uint
    {
        Undefined = 0x0u,
        Unknown = 0x0u,
        BaseGame = 0x1u,
        Base = BaseGame,
        EP1 = 0x2u,
        EP2 = 0x4u,
        EP3 = 0x8u,
        EP4 = 0x10u,
        EP5 = 0x20u,
        EP6 = 0x40u,
        EP7 = 0x80u,
        EP8 = 0x100u,
        EP9 = 0x200u,
        EP09 = EP9,
        EP10 = 0x400u,
        EP11 = 0x800u,
        EP12 = 0x1000u,
        EP13 = 0x2000u,
        SP1 = 0x4000u,
        SP2 = 0x8000u,
        SP3 = 0x10000u,
        SP4 = 0x20000u,
        SP5 = 0x40000u,
        SP6 = 0x80000u,
        SP7 = 0x100000u,
        SP8 = 0x200000u,
        SP9 = 0x400000u,
        EP19 = 0x800000u,
        FreeTime = 0x1000000u,
        FutureWorld = 0x2000000u,
        FutureExpansion = 0x4000000u,
        Undecided = 0x8000000u,
        EP0 = 0x10000000u,
        MaxSize = 0x40000000u,
        Invalid = 0x80000000u,
        MaxValue = 0xFFFFFFFFu
    }
}
