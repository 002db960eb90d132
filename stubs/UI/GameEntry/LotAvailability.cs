// Stand-in for the engine UI's results of looking for a lot to move to.
namespace Sims3.UI.GameEntry
{
    public enum LotAvailability
    {
        Available,
        NoLotCanFitContents,
        CantAffordAnyLot,
        AreNoLots
    }
}
