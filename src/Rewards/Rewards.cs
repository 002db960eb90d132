/*
 * Holds reward vocabulary: an interface exposing an object's AdventureRewardNames value, modifier
 * kinds, ordered reward strengths, reward kinds, and a delegate that maps a list of game objects
 * to an int.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Rewards
{
    /// <summary>
    /// Lets code read an object's adventure reward value through this interface without knowing the
    /// object's concrete type.
    /// </summary>
    public interface IAdventureRewards
    {
        AdventureRewardNames RewardType { get; }
    }
}

namespace Sims3.Gameplay.Rewards
{
    /// <summary>
    /// Undefined is 0, then Mood 1 through Skill 4.
    /// </summary>
    public enum ModifierType
    {
        Undefined = 0,
        Mood,
        RelationshipWithBoss,
        RelationshipWithCoworkers,
        Skill
    }

    /// Define the strength of each reward. 
    public enum RewardAmount
    {
        /// <summary>
        /// Values are None 0 through Largest 5 in declaration order, so Largest (5) compares
        /// greater than Small (2), and None is the default.
        /// </summary>
        None, Smallest, Small, Medium, Large, Largest
    }

    /// <summary>
    /// Undefined is 0, and the rest are implicit from BookSkill (1) to TraitChip (66), so inserting
    /// a member shifts every later value.
    /// </summary>
    public enum RewardType
    {
        Undefined = 0,
        BookSkill,
        Buff,
        CareerDemotion,
        CareerFired,
        CareerRaise,
        CareerPromotion,
        CareerPerformance,
        DailyPayMultiplier,
        Ingredient,
        Money,
        RandomGroupMeal,
        RandomPlantable,
        RandomObject,
        RelationshipWithTarget,
        RelationshipWithCoworkers,
        RelationshipWithBoss,
        RelationshipWithStranger,
        LifetimeHappiness,
        SkillPercentage,
        UnknownRecipe,
        RandomFish,
        RelationshipWithRabbitHoleWorkers,
        PaintingValueBoost,
        UnlearnedComposition,
        GroupMeal,
        CompedMeal,
        RoyaltyIncreasePercentage,
        BookQualityIncrease,
        ObjectInMail,
        Harvestable,
        ConcertsPerformed,
        OmniPlantSeeds,
        AncientCoin,
        VisaPoints,
        TreasureComponentRow,
        ActiveCareerPerformance,
        MedatorInstance,
        Scrap,
        RandomInvention,
        CelebrityPoints,
        CelebrityPointsFromGig,
        RockBandGigPay,
        PetSkillPercentage,
        RemoveBuff,
        CommodityDecayModifier,
        SetCommodity,
        AddToCommodity,
        AddOccult,
        RemoveOccult,
        AgeUp,
        AgeDown,
        SetBodyShapeFitness,
        SetBodyShapeWeight,
        Trait,
        RandomizeTraits,
        OppositeTraits,
        IncreaseToSkillLevel,
        BookGeneral,
        RandomAlchemyPotion,
        UnchartedIslandDiscovery,
        RequestCauseEffectWorldType,
        TemporaryTrait,
        SkillMultiplier,
        RandomBuff,
        RemoveBuffs,
        TraitChip
    }

    public delegate int VariableMoneyRewardDelgate(List<IGameObject> objList);
}
