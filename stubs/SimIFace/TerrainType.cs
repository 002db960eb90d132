// Stand-in for the engine's TerrainType: the kinds of terrain a point lies on, as flags.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum TerrainType : ulong
    {
        Ocean = 0x1,
        Water = 0x2,
        Dirt = 0x4,
        Pool = 0x8,
        Grass = 0x10,
        LotTerrain = 0x20,
        Puddle = 0x40,
        All = 0x80,
        Underwater = 0x100,
        Pond = 0x200,
        OutOfBounds = 0x400,
        Gravel = 0x800,
        Outdoor = 0x1000,
        FakeSaltWater = 0x2000,
        Mud = 0x4000,
        NOT_GROUNDED = 0x8000,
        LotTerr = 0x10000,
        OCEAN_TILE = 0x20000,
        FloorTile = 0x40000,
        HighWater = 0x80000,
        Road = 0x100000,
        WorldTerrain = 0x200000,
        PoolHigh = 0x400000,
        Sand = 0x800000,
        Pool_Deep = 0x1000000,
        Bridge = 0x2000000,
        Earth = 0x4000000,
        WorldTerr = 0x8000000,
        Pool_Dirt = 0x10000000,
        Default = 0x20000000,
        WorldPond = 0x40000000,
        PoolWater = 0x80000000,
        Dock = 0x100000000,
        WaterShallow = 0x200000000
    }
}
