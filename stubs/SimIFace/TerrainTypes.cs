// Stand-in for the engine's TerrainTypes: the terrain paint materials.
namespace Sims3.SimIFace
{
    public enum TerrainTypes
    {
        Dirt = 0,
        Grass = 1,
        Brick = 2,
        Clay = 3,
        Sand = 4,
        MediumGrass = 5,
        TallGrass = 6,
        Leaves = 7,
        Medium = 8,
        mLotDirt = 9,
        shallow_snow_walk = 10,
        Forest = 11,
        shallow_snow = 12,
        Mud = 13,
        Carpet = 14,
        ThickGround = 15,
        Soil = 16,
        Meadow = 17,
        mLotSand = 18,
        DeepShallowSnowWalk = 19,
        DeepShallowSnow = 20,
        Gravel = 21
    }
}
