// Stand-in for the engine UI's text grid: rows of text cells with a selection.
using System.Collections.Generic;

namespace Sims3.UI
{
    /// <summary>
    /// Keeps cell text in memory as rows of column-to-text maps that grow on write; Click and
    /// MouseOver raise events with OnGridCell or Cell only for existing rows, and Click moves the
    /// selection only under a rule other than None with a positive maximum.
    /// </summary>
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

        private readonly List<Dictionary<int, string>> mRows = new List<Dictionary<int, string>>();
        private SelectionRule mSelectionRule;
        private int mMaxSelections;

        public event UIEventHandler<UIGridMouseEventArgs> SingleClick;
        public event UIEventHandler<UIGridMouseEventArgs> CellMouseOver;

        public int SelectedColumn { get; private set; }
        public int SelectedRow { get; private set; }

        private readonly Dictionary<int, float> mRowHeights = new Dictionary<int, float>();

        public int ColumnCount { get; set; }

        public int RowCount
        {
            get { return mRows.Count; }
            set
            {
                while (mRows.Count < value)
                {
                    mRows.Add(new Dictionary<int, string>());
                }
                if (mRows.Count > value)
                {
                    mRows.RemoveRange(value, mRows.Count - value);
                }
            }
        }

        public void SetRowHeight(int row, float height)
        {
            mRowHeights[row] = height;
        }

        public void GetSelection(ref int column, ref int row)
        {
            column = SelectedColumn;
            row = SelectedRow;
        }

        public void SetSelectionRule(SelectionRule rule, int maxSelections)
        {
            mSelectionRule = rule;
            mMaxSelections = maxSelections;
        }

        public void SetCellTextValue(int column, int row, string text)
        {
            while (mRows.Count <= row)
            {
                mRows.Add(new Dictionary<int, string>());
            }
            mRows[row][column] = text;
        }

        public string GetCellTextValue(int column, int row)
        {
            string text;
            return row < mRows.Count && mRows[row].TryGetValue(column, out text) ? text : string.Empty;
        }

        public void SetSelection(int column, int row)
        {
            SelectedColumn = column;
            SelectedRow = row;
        }

        public void ClearAllCells()
        {
            mRows.Clear();
        }

        public void Click(int column, int row)
        {
            UIGridMouseEventArgs args = new UIGridMouseEventArgs();
            args.Column = column;
            args.Row = row;
            args.CursorHitTestResult = row < mRows.Count ? CursorHitTestResult.OnGridCell : CursorHitTestResult.None;
            if (mSelectionRule != SelectionRule.None && mMaxSelections > 0)
            {
                SetSelection(column, row);
            }
            SingleClick?.Invoke(this, args);
        }

        public void MouseOver(int column, int row)
        {
            UIGridMouseEventArgs args = new UIGridMouseEventArgs();
            args.Column = column;
            args.Row = row;
            args.CursorHitTestResult = row < mRows.Count ? CursorHitTestResult.Cell : CursorHitTestResult.None;
            CellMouseOver?.Invoke(this, args);
        }
    }
}
