// Stand-in for the engine's CAS FavoriteFoodType: the foods a sim can favour (stored as an unsigned value).
namespace Sims3.SimIFace.CAS
{
    public enum FavoriteFoodType : uint
    {
        None = 0,
        Blood = 1,
        Fish = 2,
        Chocolate = 3,
        Vegetable = 4,
        SweetSpicy = 5,
        Undefined = 6
    }
}
