// Stand-in for the engine UI's resort staffing window: shows the shift times and costs; unanswered, the shifts stay as they were.
namespace Sims3.UI.Resort
{
    public struct ShiftTimeAndCost
    {
        public int dayShiftStart;
        public int nightShiftStart;
        public int graveyardShiftStart;
        public float dayShiftCost;
        public float nightShiftCost;
        public float graeyardShiftCost;
        public string dayShiftStartText;
        public string nightShiftStartText;
        public string graveyardShiftStartText;
    }

    public class ShiftsWindow : ModalDialog
    {
        public readonly ShiftTimeAndCost Parameters;
        public SetHoursDialog.Shifts Selection { get; set; }
        private SetHoursDialog.Shifts mResult;

        public ShiftsWindow(SetHoursDialog.Shifts shifts, ShiftTimeAndCost parameters)
            : base("ShiftsWindow", 1, true, PauseMode.PauseSimulator, null)
        {
            Parameters = parameters;
            Selection = shifts;
            mResult = shifts;
            OkayID = 1;
            CancelID = 2;
        }

        protected override bool OnEnd(uint endID)
        {
            if (endID == OkayID)
            {
                mResult = Selection;
            }
            return true;
        }

        public static SetHoursDialog.Shifts Show(SetHoursDialog.Shifts shifts, ShiftTimeAndCost parameters)
        {
            if (!EnableModalDialogs)
            {
                return shifts;
            }
            ShiftsWindow dialog = new ShiftsWindow(shifts, parameters);
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
