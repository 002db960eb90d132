// Stand-in for the engine UI's pie menu entry: a named item, its style and icon, its picker rows and its child items.
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.ObjectPicker;

namespace Sims3.UI.Hud
{
    /// <summary>
    /// A tree node: AddChild sets the child's parent and appends it, and FindChild returns the
    /// first direct child with an exactly equal name, or null.
    /// </summary>
    public class MenuItem
    {
        public delegate bool PickerTestDelegate(List<object> selectedObjects, ref GreyedOutTooltipCallback greyedOutTooltipCallback);
        public delegate string ObjectPickerTitleDelegate();

        public enum Style
        {
            Enabled,
            Greyed,
            Container
        }

        public enum IconStyle
        {
            Default,
            Trait,
            Posture,
            Immediate,
            Opportunity,
            Online,
            CustomThumbnail
        }

        public string mName;
        public string mToolTip;
        public object mTag;
        public Style mStyle;
        public IconStyle mIconStyle;
        public ResourceKey mIconKey;
        public ThumbnailKey mIconThumbnailKey;
        public List<TabInfo> mListObjs;
        public List<HeaderInfo> mHeaders;
        public int mNumSelectableRows;
        public List<RowInfo> mPickedObjects;
        public ObjectPickerTitleDelegate mTitleDelegate;
        public PickerTestDelegate mPickerTestDelegate;
        public MenuItem mParent;
        public List<MenuItem> mChildren = new List<MenuItem>();

        public void AddChild(MenuItem child)
        {
            child.mParent = this;
            mChildren.Add(child);
        }

        public MenuItem FindChild(string name)
        {
            foreach (MenuItem child in mChildren)
            {
                if (child.mName == name)
                {
                    return child;
                }
            }
            return null;
        }
    }
}
