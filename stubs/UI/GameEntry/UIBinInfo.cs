// Stand-in for the engine UI's bin item: a household and/or lot as the household and lot bins list it.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    public class UIBinInfo
    {
        public ulong ContentId;
        public long ExportDate;
        public long ModifiedDate;
        public ExportBinType BinType;
        public int DownloadType;
        public string HouseholdName;
        public ulong HouseholdId;
        public int HouseholdFunds;
        public List<UISimInfo> HouseholdSims;
        public int HouseholdDifficulty;
        public string HouseholdBio;
        public ulong LotId;
        public string LotName;
        public string LotNameKey;
        public string LotAddress;
        public string LotAddressKey;
        public string LotDescription;
        public string LotDescriptionKey;
        public int LotWorth;
        public float LotSizeX;
        public float LotSizeY;
        public bool IsHouseboatLot;
        public uint LotTypeFilter;
        public LotType LotType;
        public CommercialLotSubType CommercialLotSubType;
        public ResidentialLotSubType ResidentialLotSubType;

        public UIBinInfo(ulong contentId, long exportDate, long modifiedDate, ExportBinType binType, int downloadType, string householdName, ulong householdId,
            int householdFunds, List<UISimInfo> householdSims, int householdDifficulty, string householdBio, ulong lotId, string lotName, string lotNameKey,
            string lotAddress, string lotAddressKey, string lotDescription, string lotDescriptionKey, int lotWorth, float lotSizeX, float lotSizeY, bool isHouseboatLot)
        {
            ContentId = contentId;
            ExportDate = exportDate;
            ModifiedDate = modifiedDate;
            BinType = binType;
            DownloadType = downloadType;
            HouseholdName = householdName;
            HouseholdId = householdId;
            HouseholdFunds = householdFunds;
            HouseholdSims = householdSims == null ? null : new List<UISimInfo>(householdSims);
            HouseholdDifficulty = householdDifficulty;
            HouseholdBio = householdBio;
            LotId = lotId;
            LotName = lotName;
            LotNameKey = lotNameKey;
            LotAddress = lotAddress;
            LotAddressKey = lotAddressKey;
            LotDescription = lotDescription;
            LotDescriptionKey = lotDescriptionKey;
            LotWorth = lotWorth;
            LotSizeX = lotSizeX;
            LotSizeY = lotSizeY;
            IsHouseboatLot = isHouseboatLot;
        }

        public bool HasHousehold
        {
            get { return HouseholdId != 0 && HouseholdId != ulong.MaxValue; }
        }

        public bool HasLot
        {
            get { return LotId != 0 && LotId != ulong.MaxValue; }
        }

        public bool CanMerge(UIBinInfo other)
        {
            if (other == null || other == this)
            {
                return false;
            }
            return HasHousehold != other.HasHousehold && HasLot != other.HasLot;
        }
    }
}
