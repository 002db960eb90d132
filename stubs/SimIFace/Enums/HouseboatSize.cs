// Stand-in for the engine's HouseboatSize: the houseboat hull sizes.
namespace Sims3.SimIFace.Enums
{
    public enum HouseboatSize
    {
        None = 0,
        Size8x18CurvedBow = 1,
        Size6x20CurvedBow = 2,
        Unknown = 3,
        Invalid = 4,
        Large = 5,
        Size6x20 = 6,
        kInvalid = 7,
        Small = 8,
        Medium = 9
    }
}
