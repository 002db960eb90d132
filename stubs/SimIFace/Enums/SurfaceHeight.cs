// Stand-in for the engine's SurfaceHeight: the heights of surfaces objects sit on.
namespace Sims3.SimIFace.Enums
{
    public enum SurfaceHeight
    {
        Floor = 0,
        Table = 1,
        Pocket = 2,
        SimInventory = 3,
        Middle = 4,
        Bar = 5,
        Low = 6,
        Wall = 7,
        CoffeeTable = 8,
        Counter = 9,
        Medium = 10
    }
}
