// Stand-in for the engine UI's item grid: cells made of a window and a tag, with a selection and a click event.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class ItemGridCellItem
    {
        public WindowBase mWin;
        public object mTag;

        public ItemGridCellItem(WindowBase win, object tag)
        {
            mWin = win;
            mTag = tag;
        }
    }

    public class ItemGridCellClickEvent
    {
        public int mIndex;
        public object mTag;
    }

    public class ItemGrid : WindowBase
    {
        public delegate void ItemGridItemClickedEventHandler(ItemGrid sender, ItemGridCellClickEvent itemClicked);

        private readonly List<ItemGridCellItem> mItems = new List<ItemGridCellItem>();

        public int SelectedItem { get; set; } = -1;
        public uint VisibleRows { get; set; }
        public Vector2 CellArea { get; set; }
        public int ShownItem { get; private set; } = -1;

        public event ItemGridItemClickedEventHandler ItemClicked;

        public int Count
        {
            get { return mItems.Count; }
        }

        public void AddItem(ItemGridCellItem item)
        {
            mItems.Add(item);
            AddChild(item.mWin);
        }

        public void Clear()
        {
            mItems.Clear();
            SelectedItem = -1;
        }

        /// <summary>
        /// The animate flag is ignored and nothing scrolls in this stub, which only copies
        /// SelectedItem into ShownItem. The game's grid moves its view to the selected cell.
        /// </summary>
        public void ShowSelectedItem(bool animate)
        {
            ShownItem = SelectedItem;
        }

        public void Click(int index)
        {
            if (index < 0 || index >= mItems.Count)
            {
                return;
            }
            SelectedItem = index;
            ItemGridCellClickEvent click = new ItemGridCellClickEvent();
            click.mIndex = index;
            click.mTag = mItems[index].mTag;
            ItemClicked?.Invoke(this, click);
        }
    }
}
