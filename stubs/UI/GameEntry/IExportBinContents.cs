// Stand-in for the engine UI's view of an exported bin item (a household or lot package).
namespace Sims3.UI.GameEntry
{
    public interface IExportBinContents
    {
        int HouseholdFunds { get; }
        ulong LotId { get; }
    }
}
