// Stand-in for the engine's LotDisplayLevelInfo: which floor of a lot is shown, and the range of floors it has.
namespace Sims3.SimIFace
{
    public struct LotDisplayLevelInfo
    {
        public int mCurrent;
        public int mMin;
        public int mMax;
        public int mMaxAvailableLevel;
        public int mInitialDisplayLevel;
    }
}
