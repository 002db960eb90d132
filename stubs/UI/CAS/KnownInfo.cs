// Stand-in for the engine UI's known-info line: one thing a sim knows about another, with its icon.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.CAS
{
    public class KnownInfo
    {
        public string mInfo;
        public ResourceKey mIconKey;
        public KnownInfoType mType;
        public uint mCelebrityLevel;
        public List<ResourceKey> mDegreeIcons = new List<ResourceKey>();

        public KnownInfo(string info, ResourceKey iconKey, KnownInfoType type)
        {
            mInfo = info;
            mIconKey = iconKey;
            mType = type;
        }
    }
}
