// Stand-in for the engine UI's kinds of item in the household and lot bins.
namespace Sims3.UI.GameEntry
{
    public enum ExportBinType
    {
        Household,
        LotWithHousehold,
        LotOnly,
        DeskTopHousehold,
        DeskTopLot,
        InGameHousehold,
        InGameLot,
        InGameEmptyLot,
        SimDescription,
        kLotContents
    }
}
