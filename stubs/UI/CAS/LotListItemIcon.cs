// Stand-in for the engine UI's lot list icons.
namespace Sims3.UI.CAS
{
    public enum LotListItemIcon
    {
        MyLot,
        Commercial,
        StrangersLot,
        EmptyStrangersLot
    }
}
