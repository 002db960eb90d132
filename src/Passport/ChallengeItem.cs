/*
 * Holds one challenge's passport display data (a name, stamp count, stamp image keys and flag
 * word), where only the stamp count can change after construction.
 */
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Passport
{
    public class ChallengeItem : IChallegeProgressItem
    {
        private string mChallengeName;

        private int mNumStamps;

        private ResourceKey[] mImageArray;

        private uint mStampFlags;

        public string ChallengeName
        {
            get
            {
                return this.mChallengeName;
            }
        }

        public int NumStamps
        {
            get
            {
                return this.mNumStamps;
            }
            // No range check, so a negative count is stored as given.
            set
            {
                this.mNumStamps = value;
            }
        }

        public ResourceKey[] StampImages
        {
            get
            {
                return this.mImageArray;
            }
        }

        public uint StampFlags
        {
            get
            {
                return this.mStampFlags;
            }
        }

        public ChallengeItem()
        {
            this.mChallengeName = "Default";
            this.mNumStamps = 0;
            this.mStampFlags = 0;
            // Starts as an empty array rather than null, so readers of StampImages can loop over
            // it without a null check.
            this.mImageArray = new ResourceKey[] { };
        }
    }
}
