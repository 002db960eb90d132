// Stand-in for the engine UI's drop-down list: entries with optional tags and the current selection.
using System.Collections.Generic;

namespace Sims3.UI
{
    public class ComboBox : WindowBase
    {
        private uint mCurrentSelection;

        public readonly List<string> ValueList = new List<string>();
        public readonly List<object> EntryTags = new List<object>();

        public event UIEventHandler<UISelectionChangeEventArgs> SelectionChange;

        public uint CurrentSelection
        {
            get { return mCurrentSelection; }
            set
            {
                if (mCurrentSelection != value)
                {
                    mCurrentSelection = value;
                    UISelectionChangeEventArgs args = new UISelectionChangeEventArgs();
                    args.NewIndex = (int)value;
                    SelectionChange?.Invoke(this, args);
                }
            }
        }
    }
}
