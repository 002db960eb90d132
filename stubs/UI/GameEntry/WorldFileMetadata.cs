// Stand-in for the engine UI's world file details shown by the world pickers; ordered by caption.
using System;
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    public class WorldFileMetadata : IComparable<WorldFileMetadata>
    {
        public string mWorldFile;
        public string mCaption;
        public string mDescription;
        public UIImage mWorldThumb;
        public int mLotCount;
        public WorldType mWorldType;

        public int CompareTo(WorldFileMetadata other)
        {
            if (other == null)
            {
                return 1;
            }
            return string.Compare(mCaption ?? mWorldFile, other.mCaption ?? other.mWorldFile, StringComparison.CurrentCulture);
        }
    }
}
