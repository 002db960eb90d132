// Stand-in for the engine UI's image: a loaded picture known by its resource key.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class Image
    {
        private readonly ResourceKey mKey;

        public Image()
        {
        }

        public Image(ResourceKey key)
        {
            mKey = key;
        }

        public ResourceKey Key
        {
            get { return mKey; }
        }
    }
}
