// Stand-in for the engine UI's non-modal dialog window: made from a window handle, initialised by its owner, closed by its close button.
using System;

namespace Sims3.UI
{
    public class Dialog : Window, IDisposable
    {
        public event UIEventHandler<UIDialogFinishedEventArgs> CloseButtonPressed;

        public Dialog(uint winHandle) : base(winHandle)
        {
        }

        public bool Initialized { get; private set; }

        public virtual void Init()
        {
            Initialized = true;
        }

        public void PressCloseButton()
        {
            UIDialogFinishedEventArgs args = new UIDialogFinishedEventArgs();
            CloseButtonPressed?.Invoke(this, args);
        }

        public virtual void Dispose()
        {
            Visible = false;
            if (Parent != null)
            {
                Parent.RemoveChild(this);
            }
        }
    }
}
