// Stand-in for the engine UI's one-line text tooltip.
namespace Sims3.UI
{
    public class SimpleTextTooltip : Tooltip
    {
        public const string kLayoutName = "SimpleTextTooltip";

        private readonly bool mArrow;

        public SimpleTextTooltip(string text) : this(text, true)
        {
        }

        public SimpleTextTooltip(string text, bool arrow) : this(text, arrow, kLayoutName, 1)
        {
        }

        public SimpleTextTooltip(string text, bool arrow, string layoutName, int exportId) : base(layoutName, exportId)
        {
            mArrow = arrow;
            Text caption = new Text();
            caption.Caption = text;
            caption.AutoSize(false);
            mTooltipWindow.AddChild(caption);
            mTooltipWindow.Area = caption.Area;
        }

        public bool Arrow
        {
            get { return mArrow; }
        }

        public string Text
        {
            get
            {
                Text caption = mTooltipWindow == null ? null : mTooltipWindow.GetChildByIndex(0) as Text;
                return caption == null ? null : caption.Caption;
            }
        }
    }
}
