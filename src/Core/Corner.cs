/*
 * Four rectangle corners numbered 0 to 3, with Max as their count, 4. The upper-case names and
 * Total are aliases for these same values.
 */
namespace Sims3.Gameplay.Core
{
    public enum Corner
    {
        Origin,
        YAxis,
        Extent,
        XAxis,
        Max,
        TOP_LEFT = Origin,
        BOTTOM_LEFT = YAxis,
        BOTTOM_RIGHT = Extent,
        TOP_RIGHT = XAxis,
        NUM_CORNERS = Max,
        COUNT = Max,
        SIZE = Max,
        Total = Max
    }
}
