// Stand-in for the engine UI's object picker: a table of tabs and rows to pick from; unanswered, nothing is picked.
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.ObjectPicker;

namespace Sims3.UI
{
    public class ObjectPickerDialog : ModalDialog
    {
        public readonly string Title;
        public readonly List<TabInfo> Tabs;
        public readonly List<HeaderInfo> Headers;
        public readonly int NumSelectableRows;
        public readonly List<RowInfo> PreSelectedRows;
        private List<RowInfo> mResult;

        public ObjectPickerDialog(string title, List<TabInfo> tabs, List<HeaderInfo> headers, int numSelectableRows, List<RowInfo> preSelectedRows, PauseMode pauseMode)
            : base("ObjectPicker", 1, true, pauseMode, null)
        {
            Title = title;
            Tabs = tabs;
            Headers = headers;
            NumSelectableRows = numSelectableRows;
            PreSelectedRows = preSelectedRows;
            OkayID = 1;
            CancelID = 2;
        }

        public List<RowInfo> Selection { get; set; }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID ? Selection : null;
            return true;
        }

        // A row of any tab by its number or its first column's text.
        protected override uint Answer(string answer)
        {
            List<RowInfo> rows = new List<RowInfo>();
            foreach (TabInfo tab in Tabs ?? new List<TabInfo>())
            {
                rows.AddRange(tab.RowInfo);
            }
            int row = Row(answer, rows.Count, delegate(int i) { return rows[i].ColumnInfo != null && rows[i].ColumnInfo.Count > 0 ? rows[i].ColumnInfo[0].Text : null; });
            if (row < 0)
            {
                return base.Answer(answer);
            }
            Selection = new List<RowInfo> { rows[row] };
            return OkayID;
        }

        public static List<RowInfo> Show(string title, string okText, string cancelText, List<TabInfo> tabs, List<HeaderInfo> headers, int numSelectableRows)
        {
            return Show(true, PauseMode.PauseSimulator, title, okText, cancelText, tabs, headers, numSelectableRows, new Vector2(-1f, -1f), false, null, false);
        }

        public static List<RowInfo> Show(string title, string okText, string cancelText, List<TabInfo> tabs, List<HeaderInfo> headers, int numSelectableRows, List<RowInfo> preSelectedRows, bool viewTypeToggle)
        {
            return Show(true, PauseMode.PauseSimulator, title, okText, cancelText, tabs, headers, numSelectableRows, new Vector2(-1f, -1f), viewTypeToggle, preSelectedRows, false);
        }

        public static List<RowInfo> Show(bool lockMenuWhileShowing, PauseMode pauseMode, string title, string okText, string cancelText, List<TabInfo> tabs, List<HeaderInfo> headers, int numSelectableRows)
        {
            return Show(lockMenuWhileShowing, pauseMode, title, okText, cancelText, tabs, headers, numSelectableRows, new Vector2(-1f, -1f), false, null, false);
        }

        public static List<RowInfo> Show(bool lockMenuWhileShowing, PauseMode pauseMode, string title, string okText, string cancelText, List<TabInfo> tabs, List<HeaderInfo> headers, int numSelectableRows, Vector2 position, bool viewTypeToggle)
        {
            return Show(lockMenuWhileShowing, pauseMode, title, okText, cancelText, tabs, headers, numSelectableRows, position, viewTypeToggle, null, false);
        }

        /// <summary>
        /// Only the title, tabs, headers, row count, preselected rows and pause mode reach the
        /// dialog. The button texts, position, view and header toggles and menu lock are ignored
        /// here, whereas the game's picker puts okText and cancelText on its buttons.
        /// </summary>
        public static List<RowInfo> Show(bool lockMenuWhileShowing, PauseMode pauseMode, string title, string okText, string cancelText, List<TabInfo> tabs, List<HeaderInfo> headers, int numSelectableRows, Vector2 position, bool viewTypeToggle, List<RowInfo> preSelectedRows, bool showHeadersAndToggle)
        {
            if (!EnableModalDialogs)
            {
                return null;
            }
            ObjectPickerDialog dialog = new ObjectPickerDialog(title, tabs, headers, numSelectableRows, preSelectedRows, pauseMode);
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
