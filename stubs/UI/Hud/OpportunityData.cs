// Stand-in for the engine UI's opportunity tracker line: what the opportunity panel shows of one opportunity.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public struct OpportunityData
    {
        public ulong mGuid;
        public string mName;
        public string mDescription;
        public List<string> mProgressText;
        public string mHint;
        public bool mIsRepeatable;
        public ThumbnailKey mThumbnail;
        public string mDeadline;
        public string mInteractionText;
        public bool mIsAdventure;
    }
}
