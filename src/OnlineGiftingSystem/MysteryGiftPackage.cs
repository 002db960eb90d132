/*
 * Groups several gifts into one weighted entry as four separate arrays of types, init data, counts
 * and versions, storing the caller's array references; only the weight is private, read through
 * IWeightable's Weight.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.OnlineGiftingSystem
{
    internal class MysteryGiftPackage : IWeightable
    {
        public string[] mType;
        public string[] mInitData;
        public int[] mCount;
        public ProductVersion[] mVersion;
        private float mWeight;

        public MysteryGiftPackage(string[] type, string[] initData, int[] count, ProductVersion[] version, float weight)
        {
            mType = type;
            mInitData = initData;
            mCount = count;
            mVersion = version;
            mWeight = (float)weight;
        }

        public float Weight
        {
            get
            {
            	return mWeight;
            }
        }

        /// <summary>
        /// Counts only mType entries; the other arrays' lengths are never compared with it, and a
        /// null mType throws NullReferenceException here.
        /// </summary>
        public int GiftCount
        {
            get
            {
                return this.mType.Length;
            }
        }

    }
}
