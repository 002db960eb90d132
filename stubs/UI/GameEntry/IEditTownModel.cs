// Stand-in for the engine UI's edit-town model: the town editor's households and lots.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    public interface IEditTownModel
    {
        bool IsLoading { get; }
        void Initialize();
        void Shutdown();
        void RemoveHouseholdFromInWorldBin(ulong householdId);
        UIBinInfo FindLotBinInfo(ulong lotId);
        UIBinInfo FindCommunityLotBinInfo(ulong lotId);
        UIBinInfo FindHouseholdBinInfo(ulong lotId);
        List<UIBinInfo> GetGameBinInfoList();
        List<UIBinInfo> GetInWorldHouseholdBinInfoList();
        void EvictHousehold(UIBinInfo info, EvictAction action);
        PlaceResult PlaceFromGameBin(UIBinInfo info, ulong lotId, PlaceAction action);
        List<UIBinInfo> GetExportBinInfoList();
        PlaceResult PlaceFromExportBin(UIBinInfo info, ulong lotId, PlaceAction action);
        bool PayForLot(UIBinInfo info, ulong lotId);
    }
}
