/*
 * Holds one weighted mystery-gift entry, with type and init data strings, a count and a
 * ProductVersion in public fields, while the weight stays private and is read through
 * IWeightable's Weight property.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.OnlineGiftingSystem
{
    internal class MysteryGiftObject : IWeightable
    {
        private float mWeight;
        public string mType;
        public string mInitData;
        public int mCount;
        public ProductVersion mVersion;

        public MysteryGiftObject(string type, string initData, int count, ProductVersion version, float weight)
        {
            mType = type;
            mInitData = initData;
            mCount = count;
            mVersion = version;
            // weight is already a float, so the cast leaves it unchanged.
            mWeight = (float)weight;
        }

        public float Weight
        {
            get
            {
                return mWeight;
            }
        }
    }

}
