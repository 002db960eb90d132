/*
 * Plain data record for one collectible type: weight and price bounds, a price-weight slope,
 * rarity, look-at interest and hunting data. GetLocalizedName returns Name unchanged unless a
 * subclass overrides it.
 */
using Sims3.Gameplay.PetObjects;

namespace Sims3.Gameplay.Abstracts
{
    public class RockGemMetalData
    {
        public CollectedRgmType Type;
        public string Name;
        public string Description;
        public string MedatorName;
        public string Rarity;
        public float MinWeight;
        public float MaxWeight;
        public float MinPrice;
        public int MaxPrice;
        public float PriceWeightSlope;
        public int LookAtInterestValue;
        public RGMHuntableData HuntingData;

        public virtual string GetLocalizedName()
        {
            return Name;
        }
    }
}
