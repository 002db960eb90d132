// Stand-in for the engine UI's tooltip: a window made from a named layout, shown near the mouse.
using System;

namespace Sims3.UI
{
    public class Tooltip : IDisposable
    {
        protected WindowBase mTooltipWindow;
        private readonly string mLayoutName;

        public Tooltip(string layoutName, int exportId)
        {
            mLayoutName = layoutName;
            // Only a bare window; the game instead builds the tooltip window from the named
            // layout.
            mTooltipWindow = new Window();
            mTooltipWindow.ID = (uint)exportId;
            UIManager.GetUITopWindow().AddChild(mTooltipWindow);
        }

        public string LayoutName
        {
            get { return mLayoutName; }
        }

        public WindowBase TooltipWindow
        {
            get { return mTooltipWindow; }
        }

        public virtual void Dispose()
        {
            if (mTooltipWindow != null && mTooltipWindow.Parent != null)
            {
                mTooltipWindow.Parent.RemoveChild(mTooltipWindow);
            }
            mTooltipWindow = null;
        }
    }
}
