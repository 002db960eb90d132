// Stand-in for the engine's WallMode: how walls are shown (full, half, none).
namespace Sims3.SimIFace
{
    public enum WallMode
    {
        HalfWalls = 0,
        NoWalls = 1,
        FullWalls = 2
    }
}
