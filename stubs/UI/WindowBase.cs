// Stand-in for the engine UI's window: a node of the window tree with an id, an area and child windows.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public enum TriggerActivationMode
    {
        OnEntry,
        HookOnly,
        IgnoreIfUIHandled
    }

    public class WindowBase
    {
        public delegate Tooltip CreateTooltipCallback(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition);

        private readonly List<WindowBase> mChildren = new List<WindowBase>();
        private readonly Dictionary<uint, string> mTriggerHooks = new Dictionary<uint, string>();
        private uint mNextHook = 1;
        private WindowBase mParent;
        private Rect mArea;

        public WindowBase()
        {
        }

        public WindowBase(uint winHandle)
        {
            WinHandle = winHandle;
        }

        public uint WinHandle { get; private set; }
        public uint ID { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string TooltipText { get; set; }
        public Color FillColor { get; set; }
        public Color ShadeColor { get; set; } = new Color(0xFFFFFFFFu);
        public CreateTooltipCallback CreateTooltipCallbackFunction { get; set; }

        public event UIEventHandler<UIFocusChangeEventArgs> FocusLost;
        public event UIEventHandler<UIMouseEventArgs> MouseDown;
        public event UIEventHandler<UIMouseEventArgs> MouseUp;
        public event UIEventHandler<UIMouseEventArgs> MouseMove;
        public event UIEventHandler<UITriggerEventArgs> TriggerDown;
        public event UIEventHandler<UITriggerEventArgs> TriggerUp;
        public event UIEventHandler<UIEventArgs> Tick;
        public event UIEventHandler<UIHandledEventArgs> FadeTransitionFinished;

        public WindowBase Parent
        {
            get { return mParent; }
        }

        public Rect Area
        {
            get { return mArea; }
            set { mArea = value; }
        }

        public Vector2 Position
        {
            get { return mArea.TopLeft; }
            set { mArea = new Rect(value.x, value.y, value.x + mArea.Width, value.y + mArea.Height); }
        }

        public Rect PhysicalArea
        {
            get
            {
                Vector2 topLeft = WindowToScreen(new Vector2(0f, 0f));
                return new Rect(topLeft.x, topLeft.y, topLeft.x + mArea.Width, topLeft.y + mArea.Height);
            }
        }

        public int ChildCount
        {
            get { return mChildren.Count; }
        }

        public void AddChild(WindowBase child)
        {
            if (child.mParent != null)
            {
                child.mParent.mChildren.Remove(child);
            }
            child.mParent = this;
            mChildren.Add(child);
        }

        public void RemoveChild(WindowBase child)
        {
            if (child != null && child.mParent == this)
            {
                mChildren.Remove(child);
                child.mParent = null;
            }
        }

        public WindowBase GetChildByIndex(uint index)
        {
            return index < mChildren.Count ? mChildren[(int)index] : null;
        }

        public WindowBase GetChildByID(uint id, bool recursive)
        {
            foreach (WindowBase child in mChildren)
            {
                if (child.ID == id)
                {
                    return child;
                }
                if (recursive)
                {
                    WindowBase found = child.GetChildByID(id, true);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public Vector2 WindowToScreen(Vector2 point)
        {
            for (WindowBase window = this; window != null; window = window.mParent)
            {
                point = new Vector2(point.x + window.mArea.TopLeft.x, point.y + window.mArea.TopLeft.y);
            }
            return point;
        }

        public Vector2 ScreenToWindow(Vector2 point)
        {
            Vector2 origin = WindowToScreen(new Vector2(0f, 0f));
            return new Vector2(point.x - origin.x, point.y - origin.y);
        }

        public void CenterInParent()
        {
            if (mParent != null)
            {
                float x = (mParent.mArea.Width - mArea.Width) / 2f;
                float y = (mParent.mArea.Height - mArea.Height) / 2f;
                mArea = new Rect(x, y, x + mArea.Width, y + mArea.Height);
            }
        }

        /// <summary>
        /// Mode and priority are ignored in this stub; a hook only records its name under the next
        /// number from a counter that starts at 1, and nothing ever fires it. In the game UI, the
        /// hook is registered with the engine's input handling, where mode and priority decide when
        /// it fires.
        /// </summary>
        public uint AddTriggerHook(string name, TriggerActivationMode mode, int priority)
        {
            uint hook = mNextHook++;
            mTriggerHooks[hook] = name;
            return hook;
        }

        public uint AddModalTriggerHook(string name, TriggerActivationMode mode, int priority)
        {
            return AddTriggerHook(name, mode, priority);
        }

        public void RemoveTriggerHook(uint hook)
        {
            mTriggerHooks.Remove(hook);
        }

        public virtual void Init()
        {
        }

        /// <summary>
        /// Does nothing in this stub. In the game UI, invalidating a window makes the engine redraw
        /// it.
        /// </summary>
        public virtual void Invalidate()
        {
        }

        public void RaiseMouseDown(UIMouseEventArgs args)
        {
            MouseDown?.Invoke(this, args);
        }

        public void RaiseMouseUp(UIMouseEventArgs args)
        {
            MouseUp?.Invoke(this, args);
        }

        public void RaiseMouseMove(UIMouseEventArgs args)
        {
            MouseMove?.Invoke(this, args);
        }

        public void RaiseFocusLost(UIFocusChangeEventArgs args)
        {
            FocusLost?.Invoke(this, args);
        }

        public bool RaiseTrigger(uint triggerCode, bool down)
        {
            UITriggerEventArgs args = new UITriggerEventArgs();
            args.TriggerCode = triggerCode;
            (down ? TriggerDown : TriggerUp)?.Invoke(this, args);
            return args.Handled;
        }

        public void RaiseTick()
        {
            Tick?.Invoke(this, new UIEventArgs());
        }

        public void RaiseFadeTransitionFinished()
        {
            FadeTransitionFinished?.Invoke(this, new UIHandledEventArgs());
        }
    }
}
