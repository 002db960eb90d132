// Stand-in for the engine UI's text window: a caption whose area can fit the text.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class Text : Window
    {
        public const float kCharWidth = 7f;
        public const float kLineHeight = 16f;

        public Color TextColor { get; set; }

        /// <summary>
        /// Uses fixed 7-by-16 character cells; the game instead measures the caption with the
        /// window's font.
        /// </summary>
        public void AutoSize(bool vertical)
        {
            string caption = Caption ?? string.Empty;
            Rect area = Area;
            if (vertical)
            {
                float width = area.Width > 0f ? area.Width : kCharWidth * caption.Length;
                int perLine = System.Math.Max(1, (int)(width / kCharWidth));
                int lines = System.Math.Max(1, (caption.Length + perLine - 1) / perLine);
                Area = new Rect(area.TopLeft.x, area.TopLeft.y, area.TopLeft.x + width, area.TopLeft.y + lines * kLineHeight);
            }
            else
            {
                Area = new Rect(area.TopLeft.x, area.TopLeft.y, area.TopLeft.x + kCharWidth * caption.Length, area.TopLeft.y + kLineHeight);
            }
        }
    }
}
