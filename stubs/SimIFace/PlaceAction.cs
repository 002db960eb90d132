// Stand-in for the engine's PlaceAction: how a household or lot is placed from a bin, as flags the gameplay tests one by
// one (pay for the lot, move in, make active); playing from the bin does all three, a household made in CAS has its lot
// paid already, a rehab only moves in.
namespace Sims3.SimIFace
{
    [System.Flags]
    public enum PlaceAction
    {
        PayAndPlace = 1,
        MoveIn = 2,
        Activate = 4,
        ReallyPlayFromBin = PayAndPlace | MoveIn | Activate,
        Rehab = MoveIn,
        VirtualPlayFromCAS = MoveIn | Activate
    }
}
