// Stand-in for the engine UI's button: a window that raises Click when pressed.
namespace Sims3.UI
{
    public class Button : Window
    {
        public bool Selected { get; set; }
        public bool Highlighted { get; set; }

        public event UIEventHandler<UIButtonClickEventArgs> Click;

        public bool Press()
        {
            if (!Enabled || Click == null)
            {
                return false;
            }
            UIButtonClickEventArgs args = new UIButtonClickEventArgs();
            args.ButtonID = ID;
            Click(this, args);
            return args.Handled;
        }
    }
}
