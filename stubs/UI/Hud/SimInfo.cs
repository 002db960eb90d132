// Stand-in for the engine UI's sim portrait data: what the HUD shows for one sim of the household.
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.Hud
{
    public class SimInfo
    {
        public enum Motives
        {
            AlienBrainPower = 6,
            Count
        }

        public class SimOccultInfo
        {
            public OccultTypes OccultType;
            public ProductVersion OccultProductVersion;
            public bool ShowAgeIcon;
            public bool ShowGenderIcon;
            public bool ShowMotiveOverlays;
            public string[] MotiveNameID;
            public string[] MotiveDescriptionID;
            public ResourceKey[,] MotiveIconPNGKey;

            public SimOccultInfo(CASAgeGenderFlags species)
            {
                OccultType = OccultTypes.None;
                OccultProductVersion = ProductVersion.BaseGame;
                ShowAgeIcon = true;
                ShowGenderIcon = true;
                ShowMotiveOverlays = false;
                MotiveNameID = new string[(int)Motives.Count];
                MotiveDescriptionID = new string[(int)Motives.Count];
                MotiveIconPNGKey = new ResourceKey[(int)Motives.Count, 2];
            }
        }

        public ObjectGuid mGuid;
        public string mName;
        public bool mIsFemale;
        public CASAgeGenderFlags mAge;
        // The sim's star sign, an enum of the gameplay's that the portrait only displays.
        public System.Enum mZodiac;
        public Color mMoodBackColor;
        public Color mMoodFillColor;
        public Color mMoodSingleColor;
        public ulong UninstantiatedSimDescriptionId;
        public bool UninstantiatedButInHousehold;
        public string ReasonForNotBeingInstantiated;
    }
}
