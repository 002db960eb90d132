// Stand-in for the engine's PlaceAction: how a household or lot is placed from a bin (pay and place, move in...).
namespace Sims3.SimIFace
{
    public enum PlaceAction
    {
        PayAndPlace = 0,
        MoveIn = 1,
        ReallyPlayFromBin = 2,
        Rehab = 3,
        Activate = 4,
        VirtualPlayFromCAS = 5
    }
}
