// Stand-in for the engine UI's two-list sim picker (sims on the left can be moved to the right); unanswered, nothing changes.
using System.Collections.Generic;

namespace Sims3.UI.View
{
    public class DualPaneSimPicker : ModalDialog
    {
        public class DualPaneSimPickerRowController
        {
            private readonly TableRow mRow;
            private readonly TableContainer mTable;
            private readonly PhoneSimPicker.SimPickerInfo mInfo;
            private bool mEnabled = true;

            public DualPaneSimPickerRowController(TableRow row, TableContainer table, PhoneSimPicker.SimPickerInfo info)
            {
                mRow = row;
                mTable = table;
                mInfo = info;
                if (row.CellControllers.Count > 0)
                {
                    TableThumbAndTextController name = new TableThumbAndTextController(row.CellWindows[0]);
                    name.Entry = info.FirstName + " " + info.LastName;
                    name.Thumbnail = info.Thumbnail;
                    row.CellControllers[0] = name;
                }
            }

            public PhoneSimPicker.SimPickerInfo Info
            {
                get { return mInfo; }
            }

            public TableContainer Table
            {
                get { return mTable; }
            }

            public bool Enabled
            {
                get { return mEnabled; }
                set
                {
                    mEnabled = value;
                    foreach (WindowBase cell in mRow.CellWindows)
                    {
                        cell.Enabled = value;
                    }
                }
            }
        }

        public readonly List<PhoneSimPicker.SimPickerInfo> Left;
        public readonly List<PhoneSimPicker.SimPickerInfo> Right;
        public readonly string LeftTitle;
        public readonly string RightTitle;
        private List<PhoneSimPicker.SimPickerInfo> mResult;

        public DualPaneSimPicker(List<PhoneSimPicker.SimPickerInfo> left, List<PhoneSimPicker.SimPickerInfo> right, string leftTitle, string rightTitle)
            : base("DualPaneSimPicker", 1, true, PauseMode.PauseSimulator, null)
        {
            Left = left;
            Right = right;
            LeftTitle = leftTitle;
            RightTitle = rightTitle;
            OkayID = 1;
            CancelID = 2;
        }

        protected override bool OnEnd(uint endID)
        {
            // With no panes to move sims between, okay gives a copy of the right list as it was
            // passed in; in the game it holds the player's final choice.
            mResult = endID == OkayID ? new List<PhoneSimPicker.SimPickerInfo>(Right) : null;
            return true;
        }

        public static List<PhoneSimPicker.SimPickerInfo> Show(List<PhoneSimPicker.SimPickerInfo> left, List<PhoneSimPicker.SimPickerInfo> right, string leftTitle, string rightTitle)
        {
            if (!EnableModalDialogs)
            {
                return null;
            }
            DualPaneSimPicker picker = new DualPaneSimPicker(left, right, leftTitle, rightTitle);
            picker.StartModal();
            return picker.mResult;
        }
    }
}
