// Stand-in for the engine's PlaceResult: the outcome of placing a household or lot contents from a bin.
namespace Sims3.SimIFace
{
    public enum PlaceResult
    {
        WasUnableToLoadContents = 0,
        RanOutOfMoney = 1,
        Impossible = 2,
        IsSuccesfull = 3,
        WasUnableToLoadHousehold = 4,
        Okay = 5,
        HouseholdMerged = 6,
        SourceMissing = 7,
        WasUnableToLoadLot = 8,
        Success = IsSuccesfull,
        LotAlreadyOccupied = 10,
        NoLot = 11
    }
}
