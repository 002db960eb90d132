// Stand-in for the engine UI's text grid: rows of text cells with a selection.
using System.Collections.Generic;

namespace Sims3.UI
{
    public class Grid : WindowBase
    {
        public enum SelectionRule
        {
            None,
            OneCell,
            OneRowOfCells
        }

        public enum CursorHitTestResult
        {
            None,
            Cell,
            OnGridCell,
            Header
        }

        private readonly List<Dictionary<uint, string>> mRows = new List<Dictionary<uint, string>>();
        private SelectionRule mSelectionRule;
        private int mMaxSelections;

        public event UIEventHandler<UIGridMouseEventArgs> SingleClick;
        public event UIEventHandler<UIGridMouseEventArgs> CellMouseOver;

        public uint SelectedColumn { get; private set; }
        public uint SelectedRow { get; private set; }

        public uint RowCount
        {
            get { return (uint)mRows.Count; }
        }

        public void SetSelectionRule(SelectionRule rule, int maxSelections)
        {
            mSelectionRule = rule;
            mMaxSelections = maxSelections;
        }

        public void SetCellTextValue(uint column, uint row, string text)
        {
            while (mRows.Count <= row)
            {
                mRows.Add(new Dictionary<uint, string>());
            }
            mRows[(int)row][column] = text;
        }

        public string GetCellTextValue(uint column, uint row)
        {
            string text;
            return row < mRows.Count && mRows[(int)row].TryGetValue(column, out text) ? text : string.Empty;
        }

        public void SetSelection(uint column, uint row)
        {
            SelectedColumn = column;
            SelectedRow = row;
        }

        public void ClearAllCells()
        {
            mRows.Clear();
        }

        public void Click(uint column, uint row)
        {
            UIGridMouseEventArgs args = new UIGridMouseEventArgs();
            args.Column = (int)column;
            args.Row = (int)row;
            args.CursorHitTestResult = row < mRows.Count ? CursorHitTestResult.OnGridCell : CursorHitTestResult.None;
            if (mSelectionRule != SelectionRule.None && mMaxSelections > 0)
            {
                SetSelection(column, row);
            }
            SingleClick?.Invoke(this, args);
        }

        public void MouseOver(uint column, uint row)
        {
            UIGridMouseEventArgs args = new UIGridMouseEventArgs();
            args.Column = (int)column;
            args.Row = (int)row;
            args.CursorHitTestResult = row < mRows.Count ? CursorHitTestResult.Cell : CursorHitTestResult.None;
            CellMouseOver?.Invoke(this, args);
        }
    }
}
