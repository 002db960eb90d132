// Stand-in for the engine UI's child adoption picker: the age and gender asked for; unanswered, it is cancelled.
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public struct AdoptReturnStructure
    {
        public bool mCancelled;
        public bool mIsFemale;
        public CASAgeGenderFlags mAge;
    }

    public class AdoptionDialog : ModalDialog
    {
        public readonly string Caption;
        public bool IsFemale { get; set; }
        public CASAgeGenderFlags Age { get; set; } = CASAgeGenderFlags.Child;
        private AdoptReturnStructure mResult;

        public AdoptionDialog(string caption)
            : base("Adoption", 1, true, PauseMode.PauseSimulator, null)
        {
            Caption = caption;
            OkayID = 1;
            CancelID = 2;
        }

        protected override bool OnEnd(uint endID)
        {
            mResult.mCancelled = endID != OkayID;
            mResult.mIsFemale = IsFemale;
            mResult.mAge = Age;
            return true;
        }

        public static AdoptReturnStructure Show(string caption)
        {
            AdoptReturnStructure cancelled = new AdoptReturnStructure();
            cancelled.mCancelled = true;
            if (!EnableModalDialogs)
            {
                return cancelled;
            }
            AdoptionDialog dialog = new AdoptionDialog(caption);
            dialog.mResult = cancelled;
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
