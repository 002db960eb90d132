// Stand-in for the engine UI's career chooser; unanswered, no career is chosen.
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
