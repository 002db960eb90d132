// Stand-in for the engine UI's career chooser; unanswered, no career is chosen.
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    public class CareerSelectionDialog : ModalDialog
    {
        public readonly bool IsFemale;
        private IOccupationEntry mResult;

        public CareerSelectionDialog(bool isFemale) : base("CareerSelection", 1, true, PauseMode.PauseSimulator, null)
        {
            IsFemale = isFemale;
            OkayID = 1;
            CancelID = 2;
        }

        public IOccupationEntry Choice { get; set; }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID ? Choice : null;
            return true;
        }

        // A career of the model's list by its number or name; choosing one tells the model, as a click on it does.
        protected override uint Answer(string answer)
        {
            ICareerSelectionModel model = Responder.Instance != null ? Responder.Instance.CareerSelectionModel : null;
            List<IOccupationEntry> entries = model != null ? model.CareerSelectionEntries : new List<IOccupationEntry>();
            int row = Row(answer, entries.Count, delegate(int i) { return entries[i].CareerName; });
            if (row < 0 && IsYes(answer) && entries.Count == 1)
            {
                row = 0;
            }
            if (row < 0)
            {
                return CancelID;
            }
            Choice = entries[row];
            model.CareerSelected(Choice);
            return OkayID;
        }

        public static IOccupationEntry Show(bool isFemale)
        {
            if (!EnableModalDialogs)
            {
                return null;
            }
            CareerSelectionDialog dialog = new CareerSelectionDialog(isFemale);
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
