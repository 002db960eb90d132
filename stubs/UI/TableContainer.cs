// Stand-in for the engine UI's table: rows of cell windows, each row with the controller the gameplay gives it, and a selection.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class CellController
    {
        protected readonly WindowBase mCell;

        public CellController(WindowBase cell)
        {
            mCell = cell;
        }

        public WindowBase Cell
        {
            get { return mCell; }
        }

        public bool Enabled
        {
            get { return mCell.Enabled; }
            set { mCell.Enabled = value; }
        }
    }

    public class TableTextController : CellController
    {
        public TableTextController(WindowBase cell) : base(cell)
        {
        }

        public string Entry { get; set; }
        public Color Color { get; set; }
        public int SortValue { get; set; }
    }

    public class TableThumbAndTextController : TableTextController
    {
        public TableThumbAndTextController(WindowBase cell) : base(cell)
        {
        }

        public ThumbnailKey Thumbnail { get; set; }
        public uint ImageSize { get; set; }
    }

    public class TableRow
    {
        public const int kColumns = 4;

        public readonly List<WindowBase> CellWindows = new List<WindowBase>();
        public readonly List<CellController> CellControllers = new List<CellController>();

        public TableRow()
        {
            // This stub gives every row four cells, whatever the table's columns, whereas in the
            // game a row gets one cell for each column of the table.
            for (int i = 0; i < kColumns; i++)
            {
                Window cell = new Window();
                cell.ID = (uint)i;
                CellWindows.Add(cell);
                CellControllers.Add(new CellController(cell));
            }
        }

        public object RowController { get; set; }
    }

    public class TableContainer : WindowBase
    {
        public delegate void ItemDoubleClickedHandler(TableContainer sender, TableRow row);

        private readonly List<TableRow> mRows = new List<TableRow>();
        private int mSelectedItem = -1;
        private int mTopRow;

        public bool Sortable { get; set; }

        public event ItemDoubleClickedHandler ItemDoubleClicked;
        public event UIEventHandler<UISelectionChangeEventArgs> SelectionChanged;

        public int NumberRows
        {
            get { return mRows.Count; }
        }

        public int TopRow
        {
            get { return mTopRow; }
        }

        public int SelectedItem
        {
            get { return mSelectedItem; }
            set { SetSelection(value); }
        }

        public TableRow CreateRow()
        {
            return new TableRow();
        }

        public void AddRow(TableRow row)
        {
            mRows.Add(row);
        }

        // Draws the rows added; they count from AddRow on.
        public void Flush()
        {
        }

        public TableRow GetRow(int index)
        {
            return index >= 0 && index < mRows.Count ? mRows[index] : null;
        }

        public void RemoveRowByController(object controller)
        {
            int index = mRows.FindIndex(delegate (TableRow row) { return row.RowController == controller; });
            if (index >= 0)
            {
                mRows.RemoveAt(index);
                if (mSelectedItem == index)
                {
                    mSelectedItem = -1;
                }
                else if (mSelectedItem > index)
                {
                    mSelectedItem--;
                }
            }
        }

        public void Clear()
        {
            mRows.Clear();
            mSelectedItem = -1;
        }

        public void SetSelection(int index)
        {
            int newIndex = index >= 0 && index < mRows.Count ? index : -1;
            if (newIndex != mSelectedItem)
            {
                mSelectedItem = newIndex;
                UISelectionChangeEventArgs args = new UISelectionChangeEventArgs();
                args.NewIndex = newIndex;
                SelectionChanged?.Invoke(this, args);
            }
        }

        public void ClearSelection()
        {
            SetSelection(-1);
        }

        public void GetFirstVisibleCell(ref int column, ref int row)
        {
            column = mRows.Count > 0 ? 0 : -1;
            row = mRows.Count > 0 ? mTopRow : -1;
        }

        public void ScrollRowToTop(int row)
        {
            mTopRow = row < 0 ? 0 : row;
        }

        public void DoubleClick(int index)
        {
            TableRow row = GetRow(index);
            if (row != null && ItemDoubleClicked != null)
            {
                ItemDoubleClicked(this, row);
            }
        }
    }

    // A table whose rows also stand in a grid of text cells, and which remembers its area to resize from.
    public class AnimationTableContainer : TableContainer
    {
        private readonly Grid mGrid = new Grid();

        public AnimationTableContainer()
        {
            mGrid.ColumnCount = TableRow.kColumns;
            AddChild(mGrid);
        }

        public Grid InternalGrid
        {
            get { return mGrid; }
        }

        public Rect InitialArea { get; private set; }

        public void InitializeResizeVariables()
        {
            InitialArea = Area;
        }
    }
}
