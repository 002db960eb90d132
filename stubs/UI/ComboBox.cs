// Stand-in for the engine UI's drop-down list: entries with optional tags and the current selection.
using System.Collections.Generic;

namespace Sims3.UI
{
    public class ComboBox : WindowBase
    {
        private uint mCurrentSelection;

        // The entries' texts; each entry's tag stands at the same index in EntryTags.
        public class Entries
        {
            private readonly List<string> mTexts = new List<string>();
            private readonly List<object> mTags;

            public Entries(List<object> tags)
            {
                mTags = tags;
            }

            public int Count
            {
                get { return mTexts.Count; }
            }

            public string this[int index]
            {
                get { return mTexts[index]; }
                set { mTexts[index] = value; }
            }

            public void Add(string text)
            {
                Add(text, null);
            }

            public void Add(string text, object tag)
            {
                mTexts.Add(text);
                mTags.Add(tag);
            }

            public void Clear()
            {
                mTexts.Clear();
                mTags.Clear();
            }
        }

        public readonly List<object> EntryTags = new List<object>();
        public readonly Entries ValueList;

        public ComboBox()
        {
            ValueList = new Entries(EntryTags);
        }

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
