// Stand-in for the engine UI's edit-town model: the town editor's households and lots.
using System.Collections.Generic;

namespace Sims3.UI.GameEntry
{
    public interface IEditTownModel
    {
        bool IsLoading { get; }
        void RemoveHouseholdFromInWorldBin(ulong householdId);
        UIBinInfo FindLotBinInfo(ulong lotId);
        UIBinInfo FindCommunityLotBinInfo(ulong lotId);
        UIBinInfo FindHouseholdBinInfo(ulong lotId);
        List<UIBinInfo> GetGameBinInfoList();
    }
}
