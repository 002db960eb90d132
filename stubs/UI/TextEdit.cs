// Stand-in for the engine UI's text edit box: its text and the cursor and selection anchor in it.
namespace Sims3.UI
{
    public class TextEdit : Window
    {
        public uint CursorIndex { get; set; }
        public uint AnchorIndex { get; set; }

        public event UIEventHandler<UITextChangeEventArgs> TextChange;

        public void SetText(string text)
        {
            Caption = text;
            UITextChangeEventArgs args = new UITextChangeEventArgs();
            args.NewText = text;
            TextChange?.Invoke(this, args);
        }
    }
}
