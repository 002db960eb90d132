// Stand-in for the engine UI's drawables: what a window paints (an image for an ImageDrawable).
namespace Sims3.UI
{
    public class Drawable
    {
    }

    public class ImageDrawable : Drawable
    {
        public Image Image { get; set; }
    }
}
