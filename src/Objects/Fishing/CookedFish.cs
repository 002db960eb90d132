/*
 * FishData holds per-species fishing values such as weight range, price slope, skill points, bait,
 * water type, rarity and ingredient data, plus optional cat-hunting prey data parsed from a
 * database row. CookedFish is a persistable cooked ingredient that keeps the FishType of the fish
 * it was cooked from.
 */
using System;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Fishing
{
    public class FishData
    {
        public string StringKeyName;
        public string StringKeyDescription;
        public string MedatorName;
        public WaterTypes LocationFound;
        public string PrefferedBait;
        public int Level;
        public float MinWeight;
        public float MaxWeight;
        public bool OverMax;
        public int MinPrice;
        public float PriceWeightSlope;
        public float SkillPoints;
        public float WeightSkillSlope;

        public string FishBowlMaterialState;
        public IngredientData IngredientData;
        public EffectSize EffectSize;
        public string EdibleRawAnimation;

        public string Rarity;

        public ProductVersion Version;

        // Cat Hunting
        protected ObjectComponents.CatHuntingComponent.PreyData mPreyData;
        public ObjectComponents.CatHuntingComponent.PreyData PreyData { get { return mPreyData; } }
        /// <summary>
        /// Each call replaces any earlier prey data with a new PreyData filled from the row; until
        /// this runs, PreyData returns null.
        /// </summary>
        public void ParseCatHuntingDataRow(Sims3.Gameplay.Utilities.XmlDbRow dr)
        {
            mPreyData = new Sims3.Gameplay.ObjectComponents.CatHuntingComponent.PreyData();
            mPreyData.ParseFishRow(dr);
        }
    }

    [Persistable]
    public class CookedFish :
        CookedIngredient
    {
        FishType mFishType;

        public FishType FishType => mFishType;

        /// <summary>
        /// Parameterless constructor that leaves mFishType at its default value.
        /// </summary>
        private CookedFish()
        { }
        /// <summary>
        /// The base constructor receives the fish first, then the species is read from fish.Type,
        /// so fish must be non-null.
        /// </summary>
        public CookedFish(Fish fish) : base(fish)
        {
            mFishType = fish.Type;
        }
    }
}
