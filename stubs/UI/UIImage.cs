// Stand-in for the engine UI's image handle: an image the UI loaded, known by a handle or a resource key.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class UIImage : Image
    {
        private readonly uint mHandle;

        public UIImage(uint handle)
        {
            mHandle = handle;
        }

        public UIImage(ResourceKey key) : base(key)
        {
        }

        public uint Handle
        {
            get { return mHandle; }
        }
    }
}
