// Stand-in for the engine UI's phone sim picker: a list of sims to choose from; unanswered, nothing is picked.
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.CAS;
using Sims3.UI.Controller;

namespace Sims3.UI
{
    public class PhoneSimPicker : ModalDialog
    {
        public enum NumSelectionsMode
        {
            Multiple = 0,
            Single = 1
        }

        public struct SimPickerInfo
        {
            public object SimDescription;
            public string FirstName;
            public string LastName;
            public ThumbnailKey Thumbnail;
            public float RelationShip;
            public string RelationshipText;
            public LongTermRelationshipTypes LtrType;
            public bool IsPetToPetRel;
            public bool CoWorker;
            public bool Friend;
            public string RelationshipWithFirstName;
            public bool PreSelected;
            public WorldName HomeWorld;
        }

        public readonly List<SimPickerInfo> Sims;
        public readonly string Title;
        public readonly int NumSelections;
        private List<object> mResult;

        public PhoneSimPicker(List<SimPickerInfo> sims, string title, int numSelections, PauseMode pauseMode) : base("PhoneSimPicker", 1, true, pauseMode, null)
        {
            Sims = sims;
            Title = title;
            NumSelections = numSelections;
            OkayID = 1;
            CancelID = 2;
        }

        public List<object> Selection { get; set; }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID ? Selection : null;
            return true;
        }

        // A sim by its row number or first name.
        protected override uint Answer(string answer)
        {
            int row = Row(answer, Sims.Count, delegate(int i) { return Sims[i].FirstName; });
            if (row < 0)
            {
                return base.Answer(answer);
            }
            Selection = new List<object> { Sims[row].SimDescription };
            return OkayID;
        }

        public static List<object> Show(bool modal, PauseMode pauseMode, List<SimPickerInfo> sims, string title, string confirmText, string cancelText, int numSelections)
        {
            return Show(modal, pauseMode, sims, title, confirmText, cancelText, numSelections, false);
        }

        /// <summary>
        /// The confirm and cancel texts, showRelationship and the modal flag are ignored here, and
        /// the picker always starts modally. The game's picker shows confirmText and cancelText on
        /// its buttons.
        /// </summary>
        public static List<object> Show(bool modal, PauseMode pauseMode, List<SimPickerInfo> sims, string title, string confirmText, string cancelText, int numSelections, bool showRelationship)
        {
            if (!EnableModalDialogs)
            {
                return null;
            }
            PhoneSimPicker picker = new PhoneSimPicker(sims, title, numSelections, pauseMode);
            picker.StartModal();
            return picker.mResult;
        }

        public static SimPickerInfo CreateForeignSimPickerInfo(IMiniSimDescription reference, IMiniSimDescription target, IMiniRelationship relationship)
        {
            SimPickerInfo info = new SimPickerInfo();
            info.SimDescription = target;
            info.FirstName = target.FirstName;
            info.LastName = target.LastName;
            info.Thumbnail = target.GetThumbnailKey(ThumbnailSize.Large, 0);
            info.HomeWorld = target.HomeWorld;
            info.RelationshipWithFirstName = reference.FirstName;
            if (relationship != null)
            {
                info.RelationShip = relationship.CurrentLTRLiking;
                info.LtrType = relationship.CurrentLTR;
                info.IsPetToPetRel = relationship.IsPetToPetRelationship;
                info.Friend = relationship.AreFriends();
                info.RelationshipText = relationship.CurrentLTR.ToString();
            }
            else
            {
                info.LtrType = LongTermRelationshipTypes.Acquaintance;
                info.RelationshipText = LongTermRelationshipTypes.Acquaintance.ToString();
            }
            return info;
        }
    }
}
