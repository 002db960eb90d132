// Stand-in for the engine UI's plain window: a window that draws an image or colour.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class Window : WindowBase
    {
        private Drawable mDrawable = new ImageDrawable();

        public Window()
        {
        }

        public Window(uint winHandle) : base(winHandle)
        {
        }

        public string Caption { get; set; }

        public Drawable Drawable
        {
            get { return mDrawable; }
            set { mDrawable = value; }
        }

        public void SetImage(ResourceKey key)
        {
            SetImage(UIManager.LoadUIImage(key));
        }

        public void SetImage(Image image)
        {
            ImageDrawable drawable = mDrawable as ImageDrawable;
            if (drawable != null)
            {
                drawable.Image = image;
            }
        }
    }
}
