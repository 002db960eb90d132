// Stand-in for the engine UI's opportunity offer box; unanswered, the offer is turned down.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public class OpportunityDialog : ModalDialog
    {
        public enum OpportunityType
        {
            Normal,
            Case,
            Adventure,
            FreeVacation,
            WhimRequest
        }

        public enum DescriptionBackgroundType
        {
            Normal,
            POSITIVE,
            AppearanceNotification
        }

        public struct MaptagObjectInfo
        {
            public ObjectGuid mObjectGuid;
            public ulong mLotId;
            public ulong mHouseholdLotId;
            public IMapTag mMapTag;
        }

        private static OpportunityDialog sShowing;

        public readonly string Title;
        public readonly string Description;
        public readonly string Requirements;
        public readonly string Reward;
        public readonly OpportunityType Type;
        public readonly MaptagObjectInfo MapTagInfo;
        private bool mAccepted;

        public OpportunityDialog(OpportunityType type, string title, string description, string requirements, string reward, MaptagObjectInfo mapTagInfo)
            : base("OpportunityDialog", 1, true, PauseMode.PauseSimulator, null)
        {
            Type = type;
            Title = title;
            Description = description;
            Requirements = requirements;
            Reward = reward;
            MapTagInfo = mapTagInfo;
            OkayID = 1;
            CancelID = 2;
        }

        protected override bool OnEnd(uint endID)
        {
            mAccepted = endID == OkayID;
            return true;
        }

        public static bool IsShowingMaptags()
        {
            return sShowing != null && sShowing.MapTagInfo.mMapTag != null;
        }

        public static List<IMapTag> GetCurrentMapTags()
        {
            List<IMapTag> tags = new List<IMapTag>();
            if (IsShowingMaptags())
            {
                tags.Add(sShowing.MapTagInfo.mMapTag);
            }
            return tags;
        }

        public static bool Show(ThumbnailKey portrait, ObjectGuid creator, ObjectGuid subject, string displayName, OpportunityType type, string title,
            string description, string requirements, string reward, MaptagObjectInfo mapTagInfo)
        {
            return Show(portrait, creator, subject, displayName, type, title, description, requirements, reward, mapTagInfo, true, DescriptionBackgroundType.Normal, false, false);
        }

        /// <summary>
        /// The portrait, creator, subject, display name and the last four arguments are dropped by
        /// this stub, while the game's offer box shows the portrait and name it is given.
        /// </summary>
        public static bool Show(ThumbnailKey portrait, ObjectGuid creator, ObjectGuid subject, string displayName, OpportunityType type, string title,
            string description, string requirements, string reward, MaptagObjectInfo mapTagInfo, bool showTooltip, DescriptionBackgroundType background,
            bool isFemale, bool hasBeenSeen)
        {
            if (!EnableModalDialogs)
            {
                return false;
            }
            OpportunityDialog dialog = new OpportunityDialog(type, title, description, requirements, reward, mapTagInfo);
            sShowing = dialog;
            try
            {
                dialog.StartModal();
            }
            finally
            {
                sShowing = null;
            }
            return dialog.mAccepted;
        }
    }
}
