/*
 * Holds the default numbers that trait behaviour reads: chances, multipliers, distances, times,
 * mood values and lists of enum values. Each is a static field marked Tunable, with its default
 * written as the initializer. Most fields are private and can only be read, through the matching
 * static property in the Properties region. The others are public static fields that callers read
 * and may assign directly. The class has no methods: static initialization sets every value before
 * first use, nothing here changes a value afterwards, and arrays are handed out by reference.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.UI;
using ActiveTopic = Sims3.Gameplay.Socializing.ActiveTopic;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.UI.Hud;
using Urnstone = Sims3.Gameplay.Objects.Urnstone;
using Sims3.Gameplay.Careers;

namespace Sims3.Gameplay.TuningValues
{
    /// <summary>
    /// Static class, so it is never instantiated and every member is reached as TraitTuning.Name.
    /// Each getter reads its field at the moment of the call, so a caller sees whatever value the
    /// field holds then, not a copy captured earlier.
    /// </summary>
    public static class TraitTuning
    {
        #region Properties
        /// <summary>
        /// Every property in this region returns one private field and has no setter, so these
        /// values cannot be assigned through the properties. Read by route code together with
        /// ChanceForRouteLeadIn, which is a public field with no property.
        /// </summary>
        public static float RouteDistanceForIdle { get { return kRouteDistanceForIdle; } }
        /// <summary>
        /// One value shared by several traits: the field note names Loser, Hotheaded and Neurotic.
        /// Changing it moves all three reactions together.
        /// </summary>
        public static float ChanceToReactOnRouteFailure { get { return kChanceToReactOnRouteFailure; } }
        /// <summary>
        /// Start and End pairs like this one bound a random pick in Sim minutes; Start should stay
        /// at or below End, as with the defaults of 10 and 30.
        /// </summary>
        public static int AbsentMindedTraitSimIdleFrequencyStart { get { return kAbsentMindedTraitSimIdleFrequencyStart; } }
        public static int AbsentMindedTraitSimIdleFrequencyEnd { get { return kAbsentMindedTraitSimIdleFrequencyEnd; } }
        /// <summary>
        /// Cleaning, eating and cooking each have their own Start/End pair, so tuning the general
        /// idle pair leaves those three activity-specific ranges unchanged.
        /// </summary>
        public static int AbsentMindedTraitSimCleanIdleFrequencyStart { get { return kAbsentMindedTraitSimCleanIdleFrequencyStart; } }
        public static int AbsentMindedTraitSimCleanIdleFrequencyEnd { get { return kAbsentMindedTraitSimCleanIdleFrequencyEnd; } }
        public static int AbsentMindedTraitSimEatingIdleFrequencyStart { get { return kAbsentMindedTraitSimEatingIdleFrequencyStart; } }
        public static int AbsentMindedTraitSimEatingIdleFrequencyEnd { get { return kAbsentMindedTraitSimEatingIdleFrequencyEnd; } }
        public static int AbsentMindedTraitSimCookingIdleFrequencyStart { get { return kAbsentMindedTraitSimCookingIdleFrequencyStart; } }
        public static int AbsentMindedTraitSimCookingIdleFrequencyEnd { get { return kAbsentMindedTraitSimCookingIdleFrequencyEnd; } }
        /// <summary>
        /// Chance values in this group are fractions of one: the default 0.9 means about nine rolls
        /// in ten succeed.
        /// </summary>
        public static float AbsentMindedTraitSimChanceToIdleWhileCooking { get { return kAbsentMindedTraitSimChanceToIdleWhileCooking; } }
        public static float AbsentMindedTraitSimChanceToIdleWhileEating { get { return kAbsentMindedTraitSimChanceToIdleWhileEating; } }
        public static float AbsentMindedTraitSimChanceToIdleWhileCleaning { get { return kAbsentMindedTraitSimChanceToIdleWhileCleaning; } }
        /// <summary>
        /// A single multiplier covers four skills (Logic, Hacking, Writing, Handiness per the field
        /// note), so changing it slows or speeds all four at once.
        /// </summary>
        public static float AbsentMindedTraitSimSkillMultiplier { get { return kAbsentMindedTraitSimSkillMultiplier; } }
        /// <summary>
        /// Returns 1.4 by default; a gain of 10 visa points becomes 14.
        /// </summary>
        public static float AdventurousVisaPointMultiplier { get { return kAdventurousVisaPointMultiplier; } }
        public static float AdventurousStirCrazyDelayMultiplier { get { return kAdventurousStirCrazyDelayMultiplier; } }
        public static float AdventurousWentToLocationLengthMultiplier { get { return kAdventurousWentToLocationLengthMultiplier; } }
        /// <summary>
        /// Performance per hour, so the bonus grows with time worked: at the default of 5, eight
        /// hours add 40.
        /// </summary>
        public static float AmbitiousTraitPerformanceBonus { get { return kAmbitiousTraitPerformanceBonus; } }
        public static float AmbitiousTraitAnxietyDays { get { return kAmbitiousTraitAnxietyDays; } }
        public static float AmbitiousTraitLifetimeHappinessMultiplier { get { return kAmbitiousTraitLifetimeHappinessMultiplier; } }
        /// <summary>
        /// The painting, guitar and writing multipliers are separate fields with equal defaults of
        /// 1.5, so each can be tuned alone.
        /// </summary>
        public static float ArtisticTraitSimPaintingSkillMultiplier { get { return kArtisticTraitSimPaintingSkillMultiplier; } }
        public static float ArtisticTraitSimGuitarSkillMultiplier { get { return kArtisticTraitSimGuitarSkillMultiplier; } }
        public static float ArtisticTraitSimWritingSkillMultiplier { get { return kArtisticTraitSimWritingSkillMultiplier; } }
        public static float AthleticTraitSimSkillMultiplier { get { return kAthleticTraitSimSkillMultiplier; } }
        /// <summary>
        /// Below 1 slows fatigue; the default 0.7 turns a fatigue gain of 10 into 7.
        /// </summary>
        public static float AthleticTraitSimFatigueMultiplier { get { return kAthleticTraitSimFatigueMultiplier; } }
        /// <summary>
        /// Additive rather than multiplicative, as the field note says; see
        /// kBookwormTraitHomeworkRateMultiplier for a worked sum.
        /// </summary>
        public static float BookwormTraitHomeworkRateMultiplier { get { return kBookwormTraitHomeworkRateMultiplier; } }
        public static float BookWormWritingQualityModifier { get { return kBookWormWritingQualityModifier; } }
        public static float BroodingTraitPaintingSkillMultiplier { get { return kBroodingTraitPaintingSkillMultiplier; } }
        public static float BroodingTraitCookingSkillMultiplier { get { return kBroodingTraitCookingSkillMultiplier; } }
        public static float BroodingTraitWritingSkillMultiplier { get { return kBroodingTraitWritingSkillMultiplier; } }
        /// <summary>
        /// Applies only to interesting or impressive socials, per the field note; other social
        /// contexts are unaffected by it.
        /// </summary>
        public static float NoSenseOfHumorTraitSimLTRMultiplierForInterestingSocials { get { return kNoSenseOfHumorTraitSimLTRMultiplierForInterestingSocials; } }
        public static float NoSenseOfHumorTraitDistanceToBeBored { get { return kNoSenseOfHumorTraitDistanceToBeBored; } }
        /// <summary>
        /// Brave, Daredevil and ImmuneToFire each have their own extinguish multiplier (0.5, 0.5
        /// and 0.3), read through separate properties.
        /// </summary>
        public static float BraveTraitExtinguishFireSpeedMultiplier { get { return kBraveTraitExtinguishFireSpeedMultiplier; } }
        public static float BraveTraitSimExtinguishTime { get { return kBraveTraitSimExtinguishTime; } }
        public static float BraveTraitSimPerformanceBonus { get { return kBraveTraitSimPerformanceBonus; } }
        public static float CharismaticTraitSimSkillMultiplier { get { return kCharismaticTraitSimSkillMultiplier; } }
        /// <summary>
        /// Gain and decay are separate knobs: 1.5 speeds gain while 0.6 slows decay, and neither
        /// value is derived from the other.
        /// </summary>
        public static float CharismaticLTRGainMultiplier { get { return kCharismaticLTRGainMultiplier; } }
        public static float CharismaticLTRDecayMultiplier { get { return kCharismaticLTRDecayMultiplier; } }
        public static float ChildishTraitSimLTRMultiplierForRepetition { get { return kChildishTraitSimLTRMultiplierForRepetition; } }
        /// <summary>
        /// On a 0–100 scale, unlike ClumsyTraitChanceToTrip on the next line, which is a 0–1
        /// probability.
        /// </summary>
        public static float ClumsyTraitChanceBurnSelfOnFireplace { get { return kClumsyTraitChanceBurnSelfOnFireplace; } }
        public static float ClumsyTraitChanceToTrip { get { return kClumsyTraitChanceToTrip; } }
        public static float ComputerWhizTraitGamesFunMultiplier { get { return kComputerWhizTraitGamesFunMultiplier; } }
        public static float ComputerWhizTraitLogicSkillMultiplier { get { return kComputerWhizTraitLogicSkillMultiplier; } }
        public static float ComputerWhizTraitRepairMultiplier { get { return kComputerWhizTraitRepairMultiplier; } }
        public static float ComputerWhizTraitUpgradeMultiplier { get { return kComputerWhizTraitUpgradeMultiplier; } }
        public static float ComputerWhizTraitChanceToGetCaughtWhileHacking { get { return kComputerWhizTraitChanceToGetCaughtWhileHacking; } }
        /// <summary>
        /// Liking thresholds, not multipliers; a Commitment Issues Sim needs liking of at least 80
        /// with the partner for each step.
        /// </summary>
        public static float CommitmentIssuesTraitLikingToProposeMarriage { get { return kCommitmentIssuesTraitLikingToProposeMarriage; } }
        public static float CommitmentIssuesTraitLikingToGetMarried { get { return kCommitmentIssuesTraitLikingToGetMarried; } }
        public static float CouchPotatoTraitComfyBuffMultiplier { get { return kCouchPotatoTraitComfyBuffMultiplier; } }
        /// <summary>
        /// The field kCouchPotatoMoodForWorkOut is an int and is widened to float on return, so the
        /// threshold can only be tuned in whole mood points.
        /// </summary>
        public static float CouchPotatoMoodForWorkOut { get { return kCouchPotatoMoodForWorkOut; } }
        public static float CouchPotatoTraitSofaTVDistanceForBonus { get { return kCouchPotatoTraitSofaTVDistanceForBonus; } }
        public static float CouchPotatoTraitSofaNearTVBonus { get { return kCouchPotatoTraitSofaNearTVBonus; } }
        public static float CouchPotatoTraitOversleepAmountInHours { get { return kCouchPotatoTraitOversleepAmountInHours; } }
        /// <summary>
        /// Start and End are hours of the day, and the defaults (20 and 5) run past midnight, so a
        /// range test on them has to wrap.
        /// </summary>
        public static float CowardTraitTimeToGetAfraidOfDarkStart { get { return kCowardTraitTimeToGetAfraidOfDarkStart; } }
        public static float CowardTraitTimeToGetAfraidOfDarkEnd { get { return kCowardTraitTimeToGetAfraidOfDarkEnd; } }
        public static float CowardTraitChanceToFaintWhenSeeingGhost { get { return kCowardTraitChanceToFaintWhenSeeingGhost; } }
        public static float CowardTraitChanceToFaintWhenSeeingBurglar { get { return kCowardTraitChanceToFaintWhenSeeingBurglar; } }
        public static float CowardTraitChanceToFaintWhenSeeingFire { get { return kCowardTraitChanceToFaintWhenSeeingFire; } }
        public static float CowardTraitRunAwayFromRepomanChance { get { return kCowardTraitRunAwayFromRepomanChance; } }
        public static float DaredevilTraitExtinguishFireSpeedMultiplier { get { return kDaredevilTraitExtinguishFireSpeedMultiplier; } }
        public static float DaredevilTraitSimExtinguishTime { get { return kDaredevilTraitSimExtinguishTime; } }
        public static int DaredevilTraitOnFireBuffMood { get { return kDaredevilTraitOnFireBuffMood; } }
        /// <summary>
        /// Returns the ReactionBroadcasterParams value held in kDaredevilTraitWatchThisBroadcaster,
        /// which is built with that type's parameterless constructor.
        /// </summary>
        public static ReactionBroadcasterParams DaredevilTraitWatchThisBroadcaster { get { return kDaredevilTraitWatchThisBroadcaster; } }
        public static float DislikesChildrenTraitDistanceForGrumpyIdle { get { return kDislikesChildrenTraitDistanceForGrumpyIdle; } }
        public static float DislikesChildrenTraitDistanceFromChildForAutonomousShoo { get { return kDislikesChildrenTraitDistanceFromChildForAutonomousShoo; } }
        public static float EvilTraitDistanceToGainFiendishlyDelighted { get { return kEvilTraitDistanceToGainFiendishlyDelighted; } }
        public static float EvilTraitSimPerformanceBonus { get { return kEvilTraitSimPerformanceBonus; } }
        public static float EvilTraitWitnessDeathFunGain { get { return kEvilTraitWitnessDeathFunGain; } }
        public static float ExcitableTraitSimChanceOfBuff { get { return kExcitableTraitSimChanceOfBuff; } }
        public static float FamilyOrientedTraitAdvertisingMultiplier { get { return kFamilyOrientedTraitAdvertisingMultiplier; } }
        public static float FamilyOrientedTraitPottyTrainMultiplier { get { return kFamilyOrientedTraitPottyTrainMultiplier; } }
        public static float FamilyOrientedTraitTeachToTalkMultiplier { get { return kFamilyOrientedTraitTeachToTalkMultiplier; } }
        public static float FamilyOrientedTraitTeachToWalkMultiplier { get { return kFamilyOrientedTraitTeachToWalkMultiplier; } }
        /// <summary>
        /// Lucky and Unlucky multipliers come in matching pairs; Lucky values sit below 1 and
        /// Unlucky ones above 1, except for the career success and raise pairs, which are reversed.
        /// </summary>
        public static float FeelingLuckyTraitBurglarMultiplier { get { return kFeelingLuckyTraitBurglarMultiplier; } }
        public static float FeelingLuckyTraitBurnFoodMultiplier { get { return kFeelingLuckyTraitBurnFoodMultiplier; } }
        public static float FeelingLuckyTraitCookingFireMultiplier { get { return kFeelingLuckyTraitCookingFireMultiplier; } }
        public static float FeelingLuckyTraitBirthdayCakeFireMultiplier { get { return kFeelingLuckyTraitBirthdayCakeFireMultiplier; } }
        public static float FeelingLuckyTraitSpreadFireMultiplier { get { return kFeelingLuckyTraitSpreadFireMultiplier; } }
        /// <summary>
        /// A plain chance rather than a multiplier, and it has no Unlucky counterpart among these
        /// properties.
        /// </summary>
        public static float FeelingLuckyTraitCatchFireChance { get { return kFeelingLuckyTraitCatchFireChance; } }
        public static float FeelingLuckyTraitUpgradeFailureMultiplier { get { return kFeelingLuckyTraitUpgradeFailureMultiplier; } }
        public static float FeelingLuckyTraitUpgradeBadFailureMultiplier { get { return kFeelingLuckyTraitUpgradeBadFailureMultiplier; } }
        public static float FeelingLuckyTraitObjectBreakMultiplier { get { return kFeelingLuckyTraitObjectBreakMultiplier; } }
        public static float FeelingLuckyTraitShockMultiplier { get { return kFeelingLuckyTraitShockMultiplier; } }
        public static float FeelingLuckyTraitCareerOpportunitySuccessMultiplier { get { return kFeelingLuckyTraitCareerOpportunitySuccessMultiplier; } }
        public static float FeelingLuckyTraitRaiseMultiplier { get { return kFeelingLuckyTraitRaiseMultiplier; } }
        public static float FeelingUnluckyTraitBurglarMultiplier { get { return kFeelingUnluckyTraitBurglarMultiplier; } }
        public static float FeelingUnluckyTraitBurnFoodMultiplier { get { return kFeelingUnluckyTraitBurnFoodMultiplier; } }
        public static float FeelingUnluckyTraitCookingFireMultiplier { get { return kFeelingUnluckyTraitCookingFireMultiplier; } }
        public static float FeelingUnluckyTraitBirthdayCakeFireMultiplier { get { return kFeelingUnluckyTraitBirthdayCakeFireMultiplier; } }
        public static float FeelingUnluckyTraitSpreadFireMultiplier { get { return kFeelingUnluckyTraitSpreadFireMultiplier; } }
        public static float FeelingUnluckyTraitUpgradeFailureMultiplier { get { return kFeelingUnluckyTraitUpgradeFailureMultiplier; } }
        public static float FeelingUnluckyTraitUpgradeBadFailureMultiplier { get { return kFeelingUnluckyTraitUpgradeBadFailureMultiplier; } }
        public static float FeelingUnluckyTraitObjectBreakMultiplier { get { return kFeelingUnluckyTraitObjectBreakMultiplier; } }
        public static float FeelingUnluckyTraitShockMultiplier { get { return kFeelingUnluckyTraitShockMultiplier; } }
        public static float FeelingUnluckyTraitCareerOpportunitySuccessMultiplier { get { return kFeelingUnluckyTraitCareerOpportunitySuccessMultiplier; } }
        public static float FeelingUnluckyTraitRaiseMultiplier { get { return kFeelingUnluckyTraitRaiseMultiplier; } }
        /// <summary>
        /// Minutes an Unlucky Sim stays on fire before dying, per the field note, unlike the
        /// Daredevil timeout, which is a public field.
        /// </summary>
        public static float FeelingUnluckyTraitBurnTime { get { return kFeelingUnluckyTraitBurnTime; } }
        public static float FlirtyTraitAddChanceToMeetSimWhenGettingDrinks { get { return kFlirtyTraitAddChanceToMeetSimWhenGettingDrinks; } }
        public static float FriendlyTraitAddChanceToMeetSimWhenGettingDrinks { get { return kFriendlyTraitAddChanceToMeetSimWhenGettingDrinks; } }
        public static float GeniusTraitSimSkillMultiplier { get { return kGeniusTraitSimSkillMultiplier; } }
        /// <summary>
        /// Radius in tiles that decides which nearby objects are offered for contemplation.
        /// </summary>
        public static float GeniusTraitContemplateDistance { get { return kGeniusTraitContemplateDistance; } }
        public static float GeniusTraitContemplateLengthInMinutes { get { return kGeniusTraitContemplateLengthInMinutes; } }
        public static float HumorTraitSimLTRMultiplierForJokes { get { return kHumorTraitSimLTRMultiplierForJokes; } }
        public static float GardeningTraitSimSkillMultiplier { get { return kGardeningTraitSimSkillMultiplier; } }
        public static float HandyTraitSimHandinessSkillMultiplier { get { return kHandyTraitSimHandinessSkillMultiplier; } }
        public static float HatesOutdoorsTraitAdvertisingMultiplier { get { return kHatesOutdoorsTraitAdvertisingMultiplier; } }
        public static float HotHeadedTraitAngryMoodMultiplier { get { return kHotHeadedTraitAngryMoodMultiplier; } }
        public static float ImmuneToFireTraitExtinguishFireSpeedMultiplier { get { return kImmuneToFireTraitExtinguishFireSpeedMultiplier; } }
        public static float InappropriateTraitReactionRadius { get { return kInappropriateTraitReactionRadius; } }
        /// <summary>
        /// Two Insane values; the second is held as a float even though it is used as a count of
        /// tries.
        /// </summary>
        public static float InsaneTraitSimChanceToWanderAround { get { return kInsaneTraitSimChanceToWanderAround; } }
        public static float InsaneTraitChancesToTestRandomInteraction { get { return kInsaneTraitChancesToTestRandomInteraction; } }
        public static float KleptomaniacTraitChanceToStealObject { get { return kKleptomaniacTraitChanceToStealObject; } }
        /// <summary>
        /// A per-level factor, not a cap: the cap is career level times this value, so level 4
        /// gives 4 × 350 = 1400 Simoleons.
        /// </summary>
        public static float KleptomaniacTraitSimoleonsPerCareerLevel { get { return kKleptomaniacTraitSimoleonsPerCareerLevel; } }
        public static float KleptomaniacTraitMaxValueOfObjectStolenAtSchool { get { return kKleptomaniacTraitMaxValueOfObjectStolenAtSchool; } }
        /// <summary>
        /// Swipe start and end are hours of the day (20 and 7 by default), so the window crosses
        /// midnight.
        /// </summary>
        public static float KleptomaniacTraitSwipeStartTime { get { return kKleptomaniacTraitSwipeStartTime; } }
        public static float KleptomaniacTraitSwipeEndTime { get { return kKleptomaniacTraitSwipeEndTime; } }
        public static float KleptomaniacTraitSwipeDistance { get { return kKleptomaniacTraitSwipeDistance; } }
        public static float KleptomaniacTraitResetObjectTime { get { return kKleptomaniacTraitResetObjectTime; } }
        /// <summary>
        /// Returned as int; a whole number of Sim days, unlike most values here.
        /// </summary>
        public static int KleptomaniacTraitDaysToTryReplaceObject { get { return kKleptomaniacTraitDaysToTryReplaceObject; } }
        public static float KleptomaniacTraitChanceToStealFromRestaurant { get { return kKleptomaniacTraitChanceToStealFromRestaurant; } }
        public static int KleptomaniacTraitObjectsStealPerDay { get { return kKleptomaniacTraitObjectsStealPerDay; } }
        /// <summary>
        /// Negative by default (-50), so adding it lowers liking.
        /// </summary>
        public static float KleptomaniacLTRPenalty { get { return kKleptomaniacLTRPenalty; } }
        public static float KleptomaniacStealingInnapropriateness { get { return kKleptomaniacStealingInnapropriateness; } }
        /// <summary>
        /// Three Loner values work together: a bonus for the Sim's own bedroom, a per-Sim penalty,
        /// and a cap on that penalty.
        /// </summary>
        public static float LonerTraitAdvertisingMultiplier { get { return kLonerTraitAdvertisingMultiplier; } }
        public static float LonerTraitAdvertisingMultiplierForSims { get { return kLonerTraitAdvertisingMultiplierForSims; } }
        public static float LonerTraitAdvertisingMultiplierForSimsMax { get { return kLonerTraitAdvertisingMultiplierForSimsMax; } }
        public static float LoserTraitCareerEventChance { get { return kLoserTraitCareerEventChance; } }
        public static float LovesOutdoorsTraitAdvertisingMultiplier { get { return kLovesOutdoorsTraitAdvertisingMultiplier; } }
        public static float LovesOutdoorsTraitWildlifeFriendSkillMultiplier { get { return kLovesOutdoorsTraitWildlifeFriendSkillMultiplier; } }
        public static float MeanTraitMoodPenaltyPerEnemy { get { return kMeanTraitMoodPenaltyPerEnemy; } }
        public static float MoochTraitSmallMoneyMoochSkill { get { return kMoochTraitSmallMoneyMoochSkill; } }
        /// <summary>
        /// The small mooch is more likely to succeed (0.7) and gives less skill (10) than the large
        /// one (0.5 chance, 20 skill).
        /// </summary>
        public static float MoochTraitSmallMoneyMoochChance { get { return kMoochTraitSmallMoneyMoochChance; } }
        public static float MoochTraitLargeMoneyMoochSkill { get { return kMoochTraitLargeMoneyMoochSkill; } }
        public static float MoochTraitLargeMoneyMoochChance { get { return kMoochTraitLargeMoneyMoochChance; } }
        /// <summary>
        /// Begin and End bound the random factor applied to the mooch amount table; see the fields
        /// for a worked range.
        /// </summary>
        public static float MoochTraitMoneyRandomBegin { get { return kMoochTraitMoneyRandomBegin; } }
        public static float MoochTraitMoneyRandomEnd { get { return kMoochTraitMoneyRandomEnd; } }
        /// <summary>
        /// The quadruple roll is checked before the double, per the field note on
        /// kMoochTraitMoneyQuadChance.
        /// </summary>
        public static float MoochTraitMoneyDoubleChance { get { return kMoochTraitMoneyDoubleChance; } }
        public static float MoochTraitMoneyQuadChance { get { return kMoochTraitMoneyQuadChance; } }
        /// <summary>
        /// Skill level caps for children and teens, both 4 by default and returned as int.
        /// </summary>
        public static int MoochTraitChildSkill { get { return kMoochTraitChildSkill; } }
        public static int MoochTraitTeenSkill { get { return kMoochTraitTeenSkill; } }
        public static float NaturalCookTraitSkillPointModifier { get { return kNaturalCookTraitSkillPointModifier; } }
        public static float NaturalCookTraitChanceToLearnRecipe { get { return kNaturalCookTraitChanceToLearnRecipe; } }
        public static float NaturalCookTraitChanceToLearnRecipeAtRestaurant { get { return kNaturalCookTraitChanceToLearnRecipeAtRestaurant; } }
        /// <summary>
        /// Cooking level gate, as an int, for the Kick Up a Notch action.
        /// </summary>
        public static int NaturalCookTraitLevelToEnhanceFood { get { return kNaturalCookTraitLevelToEnhanceFood; } }
        public static float NaturalCookTraitChanceToPlayEnhanceAnimation { get { return kNaturalCookTraitChanceToPlayEnhanceAnimation; } }
        public static int NaturalCookTraitEnhanceFoodPoints { get { return kNaturalCookTraitEnhanceFoodPoints; } }
        /// <summary>
        /// Natural Cook, Born to Cook and Perfectionist each have their own food point field, all
        /// 15 by default.
        /// </summary>
        public static int BornToCookTraitEnhanceFoodPoints { get { return kBornToCookTraitEnhanceFoodPoints; } }
        public static float NeuroticTraitFreakOutChance { get { return kNeuroticTraitFreakOutChance; } }
        public static float NeuroticTraitFreakOutTime { get { return kNeuroticTraitFreakOutTime; } }
        /// <summary>
        /// An int look-at priority on a 0–100 scale, not a chance.
        /// </summary>
        public static int NeuroticTraitFreakOutLookAtPriority { get { return kNeuroticTraitFreakOutLookAtPriority; } }
        public static float NeuroticTraitAnxiousChance { get { return kNeuroticTraitAnxiousChance; } }
        public static float NeuroticTraitAnxiousDelay { get { return kNeuroticTraitAnxiousDelay; } }
        /// <summary>
        /// Applied to mood changes; 1.25 turns a -20 mood effect into -25.
        /// </summary>
        public static float OverEmotionalTraitMoodMultiplier { get { return kOverEmotionalTraitMoodMultiplier; } }
        public static float PartyAnimalTraitIncreasedChanceGuestFood { get { return kPartyAnimalTraitIncreasedChanceGuestFood; } }
        public static int PartyAnimalTraitWooToGainLifeOfParty { get { return kPartyAnimalTraitWooToGainLifeOfParty; } }
        public static int PerfectionistTraitEnhanceFoodPoints { get { return kPerfectionistTraitEnhanceFoodPoints; } }
        public static float PerfectionistTraitWritingQualityModifier { get { return kPerfectionistTraitWritingQualityModifier; } }
        /// <summary>
        /// Negative by default (-0.5), so as an additive term it lowers the homework rate.
        /// </summary>
        public static float PerfectionistTraitHomeworkRateMultiplier { get { return kPerfectionistTraitHomeworkRateMultiplier; } }
        public static float PerfectionistTraitWritingPagesSlowerPerMinuteMultiplier { get { return kPerfectionistTraitWritingPagesSlowerPerMinuteMultiplier; } }
        public static int PerfectionistTraitCuttingBoardLoops { get { return kPerfectionistTraitCuttingBoardLoops; } }
        /// <summary>
        /// These are whole-number chance additions on a 0–100 scale, returned as int.
        /// </summary>
        public static int PerfectionistTraitPaintingBrilliantChanceAdd { get { return kPerfectionistTraitPaintingBrilliantChanceAdd; } }
        public static int PerfectionistTraitPaintingMasterpieceChanceAdd { get { return kPerfectionistTraitPaintingMasterpieceChanceAdd; } }
        public static int PerfectionistTraitPaintingStageTime { get { return kPerfectionistTraitPaintingStageTime; } }
        public static float PhotographersEyeSkillMultiplier { get { return kPhotographersEyeSkillMultiplier; } }
        public static float PhotographersEyePhotographValueMultiplier { get { return kPhotographersEyePhotographValueMultiplier; } }
        /// <summary>
        /// Two separate Schmoozer LTR multipliers: one for positive socials with coworkers, one for
        /// career tones.
        /// </summary>
        public static float SchmoozerTraitLTRMultiplierForCoworkers { get { return kSchmoozerTraitLTRMultiplierForCoworkers; } }
        public static float SchmoozerTraitCareerToneMultiplier { get { return kSchmoozerTraitCareerToneMultiplier; } }
        public static float SchmoozerPerformanceBonusAtSchool { get { return kSchmoozerPerformanceBonusAtSchool; } }
        /// <summary>
        /// Gain and loss multipliers for Shy Sims; loss defaults to 1, which leaves losses
        /// unchanged.
        /// </summary>
        public static float ShyTraitLtrGainMultiplier { get { return kShyTraitLtrGainMultiplier; } }
        public static float ShyTraitLtrLossMultiplier { get { return kShyTraitLtrLossMultiplier; } }
        public static float SlobTraitChanceToLeavePuddle { get { return kSlobTraitChanceToLeavePuddle; } }
        public static float SlobTraitChanceToThrowUpSpoiledFood { get { return kSlobTraitChanceToThrowUpSpoiledFood; } }
        /// <summary>
        /// Object value threshold in Simoleons, compared against the value of an object shown
        /// during come and see.
        /// </summary>
        public static float SnobTraitMinimumValueForApproval { get { return kSnobTraitMinimumValueForApproval; } }
        /// <summary>
        /// Applied to both positive and negative environment scores, so it sharpens dislikes as
        /// much as likes.
        /// </summary>
        public static float SnobTraitEnvironmentScoreMultiplier { get { return kSnobTraitEnvironmentScoreMultiplier; } }
        public static int SnobTraitNewStuffMood { get { return kSnobTraitNewStuffMood; } }
        public static float SnobTraitEnvironmentBonusForMirror { get { return kSnobTraitEnvironmentBonusForMirror; } }
        public static float VegetarianTraitChanceToGetNauseousWhenEatingMeat { get { return kVegetarianTraitChanceToGetNauseousWhenEatingMeat; } }
        public static float VirtuosoTraitSimGuitarSkillMultiplier { get { return kVirtuosoTraitSimGuitarSkillMultiplier; } }
        public static float VirtuosoTraitSimGuitarCashMultiplier { get { return kVirtuosoTraitSimGuitarCashMultiplier; } }
        /// <summary>
        /// Fun per hour, not a multiplier: at 20, two hours of homework add 40 fun.
        /// </summary>
        public static float WorkaholicTraitHomeworkFunPerHour { get { return kWorkaholicTraitHomeworkFunPerHour; } }
        public static float WorkaholicTraitHomeworkRateModifier { get { return kWorkaholicTraitHomeworkRateModifier; } }
        public static float WorkaholicTraitTutorHomeworkRateModifier { get { return kWorkaholicTraitTutorHomeworkRateModifier; } }
        /// <summary>
        /// Gatherer values mostly default to 1; see the fields for which ones are multipliers and
        /// which are counts or chances.
        /// </summary>
        public static float GathererTraitCatchInsectModifier { get { return kGathererTraitCatchInsectModifier; } }
        public static float GathererTraitInsectValueModifier { get { return kGathererTraitInsectValueModifier; } }
        public static float GathererTraitSeedQualityMultiplier { get { return kGathererTraitSeedQualityMultiplier; } }
        /// <summary>
        /// An int count of extra harvestables, granted on the chance returned by
        /// GathererTraitExtraHarvestablesChance.
        /// </summary>
        public static int GathererTraitNumberOfExtraHarvestables { get { return kGathererTraitNumberOfExtraHarvestables; } }
        public static float GathererTraitExtraHarvestablesChance { get { return kGathererTraitExtraHarvestablesChance; } }
        public static float GathererTraitSpaceRocksAnalyzeBetter { get { return kGathererTraitSpaceRocksAnalyzeBetter; } }
        public static int GathererTraitWerewolfHuntObjectQualityModifier { get { return kGathererTraitWerewolfHuntObjectQualityModifier; } }
        public static float GathererTraitIngotQualityModifier { get { return kGathererTraitIngotQualityModifier; } }
        public static float GathererTraitGemCutQualityModifier { get { return kGathererTraitGemCutQualityModifier; } }
        public static float GathererTraitSpawnModifier { get { return kGathererTraitSpawnModifier; } }
        /// <summary>
        /// A starting relationship value (25 by default), not a multiplier.
        /// </summary>
        public static float AttractiveInitialRelationship { get { return kAttractiveInitialRelationship; } }
        /// <summary>
        /// Bookshop Bargainer and Haggler both add 25 percentage points to a sale percentage on a
        /// 0–100 scale.
        /// </summary>
        public static float BookshopBargainerSalePercentAdd { get { return kBookshopBargainerSalePercentAdd; } }
        public static int ExtraCreativeBrilliantChanceAdd { get { return kExtraCreativeBrilliantChanceAdd; } }
        public static int ExtraCreativeMasterpieceChanceAdd { get { return kExtraCreativeMasterpieceChanceAdd; } }
        public static float ExtraCreativeValueMultiplier { get { return kExtraCreativeValueMultiplier; } }
        /// <summary>
        /// An additional modifier: 0.25 on top of normal gain, i.e. 1.25 times.
        /// </summary>
        public static float FastLearnerSkillGainMod { get { return kFastLearnerSkillGainMod; } }
        public static float FastMetabolismBodyShapeAdd { get { return kFastMetabolismBodyShapeAdd; } }
        public static float HagglerSalePercentAdd { get { return kHagglerSalePercentAdd; } }
        public static float HardlyHungryHungerDecayMultiplier { get { return kHardlyHungryHungerDecayMultiplier; } }
        public static float HardlyHungryVampireThirstDecayMultiplier { get { return kHardlyHungryVampireThirstDecayMultiplier; } }
        public static float HighRollerRoyaltyMultiplier { get { return kHighRollerRoyaltyMultiplier; } }
        public static float LegendaryHostMinLikingValue { get { return kLegendaryHostMinLikingValue; } }
        public static float MultiTaskerWorkPerformanceAdd { get { return kMultiTaskerWorkPerformanceAdd; } }
        public static float MultiTaskerHomeworkTimeMultiplier { get { return kMultiTaskerHomeworkTimeMultiplier; } }
        /// <summary>
        /// An int cap on traits learned.
        /// </summary>
        public static int ObservantNumTraitsToLearn { get { return kObservantNumTraitsToLearn; } }
        public static float OfficeHeroRelationshipMultiplier { get { return kOfficeHeroRelationshipMultiplier; } }
        public static float OfficeHeroRelationshipMultiplierLoss { get { return kOfficeHeroRelationshipMultiplierLoss; } }
        /// <summary>
        /// An int multiplier; the default of 2 doubles opportunity rewards.
        /// </summary>
        public static int OpportunisticRewardMultiplier { get { return kOpportunisticRewardMultiplier; } }
        public static float PermaCleanHygieneDecayMultiplier { get { return kPermaCleanHygieneDecayMultiplier; } }
        public static float SpeedyCleanerCleanTimeMultiplier { get { return kSpeedyCleanerCleanTimeMultiplier; } }
        public static float SuperGreenThumbPlantQualityMultiplier { get { return kSuperGreenThumbPlantQualityMultiplier; } }
        public static float VacationerMissingWorkPerformanceMultiplier { get { return kVacationerMissingWorkPerformanceMultiplier; } }
        public static float MeditativeTranceSleepEnergyGainMultiplier { get { return kMeditativeTranceSleepEnergyGainMultiplier; } }
        public static float CarefreeFunGainMultiplier { get { return kCarefreeFunGainMultiplier; } }
        public static int PreparedTravelerDurationIncrease { get { return kPreparedTravelerDurationIncrease; } }
        public static float JetsetterCostMultiplier { get { return kJetsetterCostMultiplier; } }
        public static float LearnedRelicHunterTreasureValueMultiplier { get { return kLearnedRelicHunterTreasureValueMultiplier; } }
        /// <summary>
        /// The array properties here return the field's own array, not a copy, so writing an
        /// element through the result changes it for every later reader.
        /// </summary>
        public static RockGemMetal[] LearnedRelicHunterValuableGems { get { return kLearnedRelicHunterValuableGems; } }
        public static RockGemMetal[] LearnedRelicHunterValuableMetals { get { return kLearnedRelicHunterValuableMetals; } }
        public static Sims3.Gameplay.Objects.Gardening.PlantRarity[] LearnedRelicHunterValuableRarities { get { return kLearnedRelicHunterValuableRarities; } }
        public static CollectableRelicType[] LearnedRelicHunterValuableCollectableRelics { get { return kLearnedRelicHunterValuableCollectableRelics; } }
        public static CollectableRelicGuid[] LearnedRelicHunterValuableNamedCollectableRelics { get { return kLearnedRelicHunterValuableNamedCollectableRelics; } }
        /// <summary>
        /// Keystones are matched by name strings rather than an enum.
        /// </summary>
        public static string[] LearnedRelicHunterValuableKeystones { get { return kLearnedRelicHunterValuableKeystones; } }
        public static PileTuningSizes[] LearnedRelicHunterValuableCoinPileSizes { get { return kLearnedRelicHunterValuableCoinPileSizes; } }
        /// <summary>
        /// Multiplier over XP in self-employed active careers, 1.25 by default.
        /// </summary>
        public static float EntrepreneurialMindXPMultiplier { get { return kEntrepreneurialMindXPMultiplier; } }
        public static float CarefulCrafterSculptureValueMultiplier { get { return kCarefulCrafterSculptureValueMultiplier; } }
        public static float CarefulCrafterInventionValueMultiplier { get { return kCarefulCrafterInventionValueMultiplier; } }
        public static float EfficientBuilderScrapCostMultiplier { get { return kEfficientBuilderScrapCostMultiplier; } }
        /// <summary>
        /// Store and consignment sell multipliers are separate fields with the same 1.2 default.
        /// </summary>
        public static float SuaveSellerSellMultiplierStore { get { return kSuaveSellerSellMultiplierStore; } }
        public static float SuaveSellerSellMultiplierConsignment { get { return kSuaveSellerSellMultiplierConsignment; } }
        public static float CareerBoosterCashMultiplier { get { return kCareerBoosterCashMultiplier; } }
        public static float WateringHoleRegularPriceMultiplier { get { return kWateringHoleRegularPriceMultiplier; } }
        /// <summary>
        /// An int added to crafted drink quality.
        /// </summary>
        public static int BetterBartenderQualityBoostOnCraftedDrinks { get { return kBetterBartenderQualityBoostOnCraftedDrinks; } }
        public static float TheHustlerFoosballOverturnPointChance { get { return kTheHustlerFoosballOverturnPointChance; } }
        /// <summary>
        /// Also reachable as the public field kTheHustlerShuffleboardProbabilityDistribution, so
        /// callers can assign the array itself, not just its elements.
        /// </summary>
        public static float[] TheHustlerShuffleboardProbabilityDistribution { get { return kTheHustlerShuffleboardProbabilityDistribution; } }
        public static float ExcellentGroupieMaxMotiveForUnhappyExitModifier { get { return kExcellentGroupieMaxMotiveForUnhappyExitModifier; } }
        public static float ExcellentGroupieMinMoodForUnhappyExitModifier { get { return kExcellentGroupieMinMoodForUnhappyExitModifier; } }
        public static float ExcellentGroupieMinMoodForHappyExitModifier { get { return kExcellentGroupieMinMoodForHappyExitModifier; } }
        public static float NeatCleaningFun { get { return kNeatCleaningFun; } }
        public static float RebelliousSimPerformanceBonus { get { return kRebelliousSimPerformanceBonus; } }
        /// <summary>
        /// Pet values from here on apply to pets and horses; decay multipliers above 1 make a
        /// motive drop faster.
        /// </summary>
        public static float LazyPetEnergyDecayMultiplier { get { return kLazyPetEnergyDecayMultiplier; } }
        public static float LazyPetRacingSkillMultiplier { get { return kLazyPetRacingSkillMultiplier; } }
        /// <summary>
        /// Startle scoring multipliers below 1 (Adventurous, Aggressive) make random startles less
        /// likely; Shy and Skittish use values above 1.
        /// </summary>
        public static float AdventurousPetRandomStartleScoringMultiplier { get { return kAdventurousPetRandomStartleScoringMultiplier; } }
        public static float AggressivePetRandomStartleScoringMultiplier { get { return kAggressivePetRandomStartleScoringMultiplier; } }
        public static float AgilePetExerciseDecayMultiplier { get { return kAgilePetExerciseDecayMultiplier; } }
        public static float AgilePetJumpingSkillMultiplier { get { return kAgilePetJumpingSkillMultiplier; } }
        public static float BravePetTraitLtrGainMultiplier { get { return kBravePetTraitLtrGainMultiplier; } }
        /// <summary>
        /// Buff timer scales: 0.6 shortens a 100-minute buff to 60.
        /// </summary>
        public static float BravePetTraitSpookedTimerMultiplier { get { return kBravePetTraitSpookedTimerMultiplier; } }
        public static float BravePetTraitPanickedTimerMultiplier { get { return kBravePetTraitPanickedTimerMultiplier; } }
        public static float CluelessPetTraitLtrGainMultiplier { get { return kCluelessPetTraitLtrGainMultiplier; } }
        /// <summary>
        /// Clueless and Nervous pets each have their own idle Start/End pair, both 10 and 30 by
        /// default.
        /// </summary>
        public static int CluelessPetTraitSimIdleFrequencyStart { get { return kCluelessPetTraitSimIdleFrequencyStart; } }
        public static int CluelessPetTraitSimIdleFrequencyEnd { get { return kCluelessPetTraitSimIdleFrequencyEnd; } }
        public static float FastPetExerciseDecayMultiplier { get { return kFastPetExerciseDecayMultiplier; } }
        public static float FastPetRacingSkillMultiplier { get { return kFastPetRacingSkillMultiplier; } }
        public static float FriendlyPetTraitOtherPetsLtrGainMultiplier { get { return kFriendlyPetTraitOtherPetsLtrGainMultiplier; } }
        public static float FriendlyPetTraitWithHumansLtrGainMultiplier { get { return kFriendlyPetTraitWithHumansLtrGainMultiplier; } }
        public static float HatesJumpingExerciseDecayMultiplier { get { return kHatesJumpingExerciseDecayMultiplier; } }
        public static float HatesJumpingSkillMultiplier { get { return kHatesJumpingSkillMultiplier; } }
        public static float HunterPetTraitCatHuntingSkillMultiplier { get { return kHunterPetTraitCatHuntingSkillMultiplier; } }
        public static float HunterPetTraitDogHuntingSkillMultiplier { get { return kHunterPetTraitDogHuntingSkillMultiplier; } }
        public static float NervousPetTraitLtrGainMultiplier { get { return kNervousPetTraitLtrGainMultiplier; } }
        public static int NervousPetTraitSimIdleFrequencyStart { get { return kNervousPetTraitSimIdleFrequencyStart; } }
        public static int NervousPetTraitSimIdleFrequencyEnd { get { return kNervousPetTraitSimIdleFrequencyEnd; } }
        public static float GeniusPetTraitLtrGainMultiplier { get { return kGeniusPetTraitLtrGainMultiplier; } }
        /// <summary>
        /// Genius Pet, Super Smart Pet and Loyal Dog skill gain mods are additions, 0.25 each, not
        /// multipliers.
        /// </summary>
        public static float GeniusPetSkillGainMod { get { return kGeniusPetSkillGainMod; } }
        public static float SuperSmartPetSkillGainMod { get { return kSuperSmartPetSkillGainMod; } }
        /// <summary>
        /// Applies to Sims, not pets, despite sitting in the pet block; 0.15 additional gain on
        /// Science.
        /// </summary>
        public static float SociallyAwkwardScienceSkillGainMod { get { return kSociallyAwkwardScienceSkillGainMod; } }
        public static float GentlePetTraitLtrGainMultiplier { get { return kGentlePetTraitLtrGainMultiplier; } }
        public static float HyperPetEnergyDecayMultiplier { get { return kHyperPetEnergyDecayMultiplier; } }
        public static float HyperPetTraitSleepEnergyGainMultiplier { get { return kHyperPetTraitSleepEnergyGainMultiplier; } }
        public static float IndependentPetSocialDecayMultiplier { get { return kIndependentPetSocialDecayMultiplier; } }
        public static float IndependentPetTraitFunMultiplier { get { return kIndependentPetTraitFunMultiplier; } }
        public static float IndependentPetTraitSocialAdvertisingMultiplier { get { return kIndependentPetTraitSocialAdvertisingMultiplier; } }
        public static float LoyalDogTraitLtrGainMultiplier { get { return kLoyalDogTraitLtrGainMultiplier; } }
        /// <summary>
        /// A check period in Sim minutes for a lying-down Loyal dog, not a duration of the lying
        /// down itself.
        /// </summary>
        public static float LoyalDogLayDownTimer { get { return kLoyalDogLayDownTimer; } }
        public static float LoyalDogLayDownNearFavoriteSimScoringMultiplier { get { return kLoyalDogLayDownNearFavoriteSimScoringMultiplier; } }
        public static float LoyalDogPetFollowScoringMultiplier { get { return kLoyalDogPetFollowScoringMultiplier; } }
        public static float LoyalDogTraitAdvertisingMultiplier { get { return kLoyalDogTraitAdvertisingMultiplier; } }
        public static float LoyalDogSkillGainMod { get { return kLoyalDogSkillGainMod; } }
        public static float LoyalDogTraitAdvertisingMultiplierForFavoriteSim { get { return kLoyalDogTraitAdvertisingMultiplierForFavoriteSim; } }
        public static float OrneryPetTraitLtrGainMultiplier { get { return kOrneryPetTraitLtrGainMultiplier; } }
        public static float PlayfulPetFunDecayMultiplier { get { return kPlayfulPetFunDecayMultiplier; } }
        public static float PlayfulHorseSocialDecayMultiplier { get { return kPlayfulHorseSocialDecayMultiplier; } }
        public static float PlayfulHorseExerciseDecayMultiplier { get { return kPlayfulHorseExerciseDecayMultiplier; } }
        public static float PlayfulPetFunMultiplier { get { return kPlayfulPetFunMultiplier; } }
        public static float ProudCatGroomSelfScoringMultiplier { get { return kProudCatGroomSelfScoringMultiplier; } }
        /// <summary>
        /// Hygiene value below which ProudCatGroomSelfScoringMultiplier applies.
        /// </summary>
        public static float ProudCatHygieneMotiveThreshold { get { return kProudCatHygieneMotiveThreshold; } }
        /// <summary>
        /// Int buff effect values that replace the Smelly Pet buff's own value; Proud Dog is
        /// negative (-20) and Piggy positive (20).
        /// </summary>
        public static int ProudDogSmellyPetBuffEffectValue { get { return kProudDogSmellyPetBuffEffectValue; } }
        public static float PiggyPetHungerDecayMultiplier { get { return kPiggyPetHungerDecayMultiplier; } }
        public static int PiggyPetSmellyPetBuffEffectValue { get { return kPiggyPetSmellyPetBuffEffectValue; } }
        public static float ShyPetRandomStartleScoringMultiplier { get { return kShyPetRandomStartleScoringMultiplier; } }
        public static float ShyPetTraitSocialAdvertisingMultiplier { get { return kShyPetTraitSocialAdvertisingMultiplier; } }
        public static float ShyPetTraitSocialAdvertisingMultiplierForFavoriteHuman { get { return kShyPetTraitSocialAdvertisingMultiplierForFavoriteHuman; } }
        public static float ShyPetFunMultiplier { get { return kShyPetFunMultiplier; } }
        public static float ShyPetSocialMultiplier { get { return kShyPetSocialMultiplier; } }
        public static float ShyPetSkillGainMod { get { return kShyPetSkillGainMod; } }
        public static float ShyPetScoringMultiplierForSleepingInEnclosedArea { get { return kShyPetScoringMultiplierForSleepingInEnclosedArea; } }
        public static float ShyPetChanceToChooseEnclosedCatCondo { get { return kShyPetChanceToChooseEnclosedCatCondo; } }
        public static float SkittishPetNauseousBuffChanceMultiplier { get { return kSkittishPetNauseousBuffChanceMultiplier; } }
        public static float SkittishPetRandomStartleScoringMultiplier { get { return kSkittishPetRandomStartleScoringMultiplier; } }
        public static float SkittishPetObjectStartleModifier { get { return kSkittishPetObjectStartleModifier; } }
        /// <summary>
        /// The two trait lists pair with the multiplier property that follows each of them.
        /// </summary>
        public static TraitNames[] TraitsThatAffectPetSkillFatigueNegatively { get { return kTraitsThatAffectPetSkillFatigueNegatively; } }
        public static float PetSkillFatigueNegativeEffectMultiplier { get { return kPetSkillFatigueNegativeEffectMultiplier; } }
        public static TraitNames[] TraitsThatAffectPetSkillFatiguePositively { get { return kTraitsThatAffectPetSkillFatiguePositively; } }
        public static float PetSkillFatiguePositiveEffectMultiplier { get { return kPetSkillFatiguePositiveEffectMultiplier; } }
        public static float AlphaPetTraitHuntingSkillMultiplier { get { return kAlphaPetTraitHuntingSkillMultiplier; } }
        public static float BelovedPetLtrMultiplier { get { return kBelovedPetLtrMultiplier; } }
        public static float BelovedPetAdvertisingMultiplier { get { return kBelovedPetAdvertisingMultiplier; } }
        /// <summary>
        /// Three increasing LTR gates (30, 50, 80) for saddle, mount and throw-rider behaviour of
        /// an untrained horse.
        /// </summary>
        public static float UntrainedHorseSaddleLtrThreshold { get { return kUntrainedHorseSaddleLtrThreshold; } }
        public static float UntrainedHorseMountLtrThreshold { get { return kUntrainedHorseMountLtrThreshold; } }
        public static float UntrainedHorseThrowRiderLtrThreshold { get { return kUntrainedHorseThrowRiderLtrThreshold; } }
        public static float UntrainedHorseChanceToThrowRider { get { return kUntrainedHorseChanceToThrowRider; } }
        public static float UntrainedHorseUnsaddleMeDuration { get { return kUntrainedHorseUnsaddleMeDuration; } }
        public static float UntrainedHorseAlarmDuration { get { return kUntrainedHorseAlarmDuration; } }
        /// <summary>
        /// Training points per alarm callback; together with UntrainedHorsePointThreshold they fix
        /// how many callbacks remove the trait.
        /// </summary>
        public static float UntrainedHorseSaddledPoints { get { return kUntrainedHorseSaddledPoints; } }
        public static float UntrainedHorseRiddenPoints { get { return kUntrainedHorseRiddenPoints; } }
        public static float UntrainedHorsePointThreshold { get { return kUntrainedHorsePointThreshold; } }
        /// <summary>
        /// Diva and Snob mirror bonuses are separate fields, both 20 by default.
        /// </summary>
        public static float DivaTraitEnvironmentBonusForMirror { get { return kDivaTraitEnvironmentBonusForMirror; } }
        public static float DivaArgumentLTRPenalty { get { return kDivaArgumentLTRPenalty; } }
        public static float DivaTraitLtrGainMultiplier { get { return kDivaTraitLtrGainMultiplier; } }
        public static float DivaTraitLtrLossMultiplier { get { return kDivaTraitLtrLossMultiplier; } }
        /// <summary>
        /// Diva break-up and slap chances are fractions, 0.9 by default.
        /// </summary>
        public static float DivaTraitSimChanceOfBreakingUpAfterArgument { get { return kDivaTraitSimChanceOfBreakingUpAfterArgument; } }
        public static float DivaTraitSimChanceOfSlappingAfterInsult { get { return kDivaTraitSimChanceOfSlappingAfterInsult; } }
        public static float LycanthropyHumanTraitSimSkillMultiplier { get { return kLycanthropyHumanTraitSimSkillMultiplier; } }
        public static float LycanthropyHumanTraitSimFatigueMultiplier { get { return kLycanthropyHumanTraitSimFatigueMultiplier; } }
        public static float LycanthropyHumanTraitSimLTRMultiplier { get { return kLycanthropyHumanTraitSimLTRMultiplier; } }
        /// <summary>
        /// An int bonus, although the field note speaks of floats.
        /// </summary>
        public static int LycanthropyWerewolfBonusForNiceNails { get { return kLycanthropyWerewolfBonusForNiceNails; } }
        /// <summary>
        /// Three werewolf decay slowdowns, one each for energy, bladder and fun, all 0.9 by
        /// default.
        /// </summary>
        public static float LycanthropyWerewolfSlowingEnergyMotives { get { return kLycanthropyWerewolfSlowingEnergyMotives; } }
        public static float LycanthropyWerewolfSlowingBladderMotives { get { return kLycanthropyWerewolfSlowingBladderMotives; } }
        public static float LycanthropyWerewolfSlowingFunMotives { get { return kLycanthropyWerewolfSlowingFunMotives; } }
        /// <summary>
        /// Mood threshold on a -100 to 150 meter, per the field note.
        /// </summary>
        public static float LycanWerewolfFeralMoodMin { get { return kLycanWerewolfFeralMoodMin; } }
        public static float SupernaturalSkepticTraitPerformanceBonus { get { return kSupernaturalSkepticTraitPerformanceBonus; } }
        public static float SupernaturalSkepticTraitSpellcraftingSkillMultiplier { get { return kSupernaturalSkepticTraitSpellcraftingSkillMultiplier; } }
        /// <summary>
        /// Wand and potion each have a fail bump and an epic fail bump, 10 and 5 by default.
        /// </summary>
        public static float SupernaturalSkepticTraitWandFailBump { get { return kSupernaturalSkepticTraitWandFailBump; } }
        public static float SupernaturalSkepticTraitWandEpicFailBump { get { return kSupernaturalSkepticTraitWandEpicFailBump; } }
        public static float SupernaturalSkepticTraitPotionFailBump { get { return kSupernaturalSkepticTraitPotionFailBump; } }
        public static float SupernaturalSkepticTraitPotionEpicFailBump { get { return kSupernaturalSkepticTraitPotionEpicFailBump; } }
        /// <summary>
        /// Seven int mood values for Proper Sim buffs, positive for decorated and negative for
        /// dirty surroundings.
        /// </summary>
        public static int ProperMoodForDecoratedBuff { get { return kProperMoodForDecoratedBuff; } }
        public static int ProperMoodForNicelyDecoratedBuff { get { return kProperMoodForNicelyDecoratedBuff; } }
        public static int ProperMoodForBeautifullyDecoratedBuff { get { return kProperMoodForBeautifullyDecoratedBuff; } }
        public static int ProperMoodForDisgustedBuff { get { return kProperMoodForDisgustedBuff; } }
        public static int ProperMoodForDirtySurroundingsBuff { get { return kProperMoodForDirtySurroundingsBuff; } }
        public static int ProperMoodForFilthySurroundingsBuff { get { return kProperMoodForFilthySurroundingsBuff; } }
        public static int ProperMoodForVileSurroundingsBuff { get { return kProperMoodForVileSurroundingsBuff; } }
        /// <summary>
        /// Multiplier on Amorous commodity STC update for the Irresistible trait.
        /// </summary>
        public static float STCUpdateMultiplerIrresistibleTrait { get { return kSTCUpdateMultiplerIrresistibleTrait; } }
        /// <summary>
        /// Avant Garde values: a skill multiplier, then two percentage increases on a 0–100 scale.
        /// </summary>
        public static float BoostEarningStreetArtSkillWithAvantGardeTrait { get { return kBoostEarningStreetArtSkillWithAvantGardeTrait; } }
        public static float BoostCreatingStreetArtMasterpieceWithAvantGardeTrait { get { return kBoostCreatingStreetArtMasterpieceWithAvantGardeTrait; } }
        public static float BoostInValueForStreetArtWithAvantGardeTrait { get { return kBoostInValueForStreetArtWithAvantGardeTrait; } }
        /// <summary>
        /// Efficient chip values for Servobots; the skill gain one is additive, see its field.
        /// </summary>
        public static float EfficientChipRaiseMultiplier { get { return kEfficientChipRaiseMultiplier; } }
        public static float EfficientChipSkillGainMultiplier { get { return kEfficientChipSkillGainMultiplier; } }
        public static float EfficientChipMaintenenceDecayMultiplier { get { return kEfficientChipMaintenenceDecayMultiplier; } }
        public static float EfficientChipBatteryPowerGainMultiplier { get { return kEfficientChipBatteryPowerGainMultiplier; } }
        public static float BoostEarningBotBuildingWithBotFanTrait { get { return kBoostEarningBotBuildingWithBotFanTrait; } }
        /// <summary>
        /// Multiplier on relationship gain with robots for Bot Fan Sims.
        /// </summary>
        public static float BotFanRelationshipMultiplier { get { return kBotFanRelationshipMultiplier; } }
        #endregion

        // Miscellaneous Tuning Values.
        [Tunable, TunableComment("Range:  Tiles.  Description:  Minimum route length in order for Sim to play a route lead-in.")]
        static float kRouteDistanceForIdle = 5f;

        /// <summary>
        /// Public with no matching property, so callers read and may assign it directly; the length
        /// test it depends on is kRouteDistanceForIdle, 5 tiles by default.
        /// </summary>
        [Tunable, TunableComment("Range:  Probability under 1.0f.  Description: Chance that a Sim will play a trait route lead-in if the route is sufficiently long.")]
        public static float ChanceForRouteLeadIn = 1f;

        /// <summary>
        /// The nap time pairs are public with no properties. Each pair bounds a Gaussian pick in
        /// Sim minutes, so Start should not exceed End.
        /// </summary>
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  Starting range of a gaussian distribution for minutes for normal Sims to snore.")]
        public static float kNormalSimNapTimeStart = 3f;

        /// <summary>
        /// The normal range is 3 to 6 minutes; the light sleeper range (15–30) is five times longer
        /// and the heavy sleeper range (2–4) shorter.
        /// </summary>
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  Ending range of a gaussian distribution for minutes for normal Sims to snore.")]
        public static float kNormalSimNapTimeEnd = 6f;

        /// <summary>
        /// Light sleepers snore over the widest range of the three groups, 15 to 30 minutes by
        /// default.
        /// </summary>
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  Starting range of a gaussian distribution for minutes for Light Sleeper Sims to snore.")]
        public static float kLightSleeperSimNapTimeStart = 15f;

        /// <summary>
        /// Paired with kLightSleeperSimNapTimeStart; lowering this below 15 would invert the range.
        /// </summary>
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  Ending range of a gaussian distribution for minutes for Light Sleeper Sims to snore.")]
        public static float kLightSleeperSimNapTimeEnd = 30f;

        /// <summary>
        /// Heavy sleepers get the shortest range, 2 to 4 minutes.
        /// </summary>
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  Starting range of a gaussian distribution for minutes for Heavy Sleeper Sims to snore.")]
        public static float kHeavySleeperSimNapTimeStart = 2f;

        /// <summary>
        /// Paired with kHeavySleeperSimNapTimeStart (2).
        /// </summary>
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  Ending range of a gaussian distribution for minutes for Heavy Sleeper Sims to snore.")]
        public static float kHeavySleeperSimNapTimeEnd = 4f;

        /// <summary>
        /// A fraction of one: 0.5 means about one route failure in two gets a reaction, for each of
        /// the traits named in the note.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  A 'Loser', 'Hotheaded', 'Neurotic' Sim has a perentage chance of reacting after a route failure defined by this tunable.")]
        static float kChanceToReactOnRouteFailure = 0.5f;

        #region Absent-Minded
        /// <summary>
        /// General idle Start for Absent-Minded Sims; 10 with End 30 picks a wait between 10 and 30
        /// Sim minutes.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'AbsentMinded' trait Sim will pause and do a 'think hard' idle.  The time is randomly chosen from a range beginning with this tunable and ending with the 'frequencyEnd' tunable.")]
        static int kAbsentMindedTraitSimIdleFrequencyStart = 10;

        /// <summary>
        /// Must not fall below kAbsentMindedTraitSimIdleFrequencyStart, or the random range is
        /// inverted.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'AbsentMinded' trait Sim will pause and do a 'think hard' idle.")]
        static int kAbsentMindedTraitSimIdleFrequencyEnd = 30;

        /// <summary>
        /// Cleaning uses the same 10–30 window as the general idle, but as separate fields.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'AbsentMinded' trait Sim will pause and do a 'think hard' while cleaning.  The time is randomly chosen from a range beginning with this tunable and ending with the 'frequencyEnd' tunable.")]
        static int kAbsentMindedTraitSimCleanIdleFrequencyStart = 10;

        /// <summary>
        /// Paired with kAbsentMindedTraitSimCleanIdleFrequencyStart.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'AbsentMinded' trait Sim will pause and do a 'think hard' while cleaning.")]
        static int kAbsentMindedTraitSimCleanIdleFrequencyEnd = 30;

        /// <summary>
        /// Eating idles come more often than general ones: 2 to 10 minutes rather than 10 to 30.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'AbsentMinded' trait Sim will pause and do a 'think hard' while eating.  The time is randomly chosen from a range beginning with this tunable and ending with the 'frequencyEnd' tunable.")]
        static int kAbsentMindedTraitSimEatingIdleFrequencyStart = 2;

        /// <summary>
        /// Paired with kAbsentMindedTraitSimEatingIdleFrequencyStart (2).
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'AbsentMinded' trait Sim will pause and do a 'think hard' while eating.")]
        static int kAbsentMindedTraitSimEatingIdleFrequencyEnd = 10;

        /// <summary>
        /// Cooking shares the 2–10 window with eating.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'AbsentMinded' trait Sim will pause and do a 'think hard' while cooking.  The time is randomly chosen from a range beginning with this tunable and ending with the 'frequencyEnd' tunable.")]
        static int kAbsentMindedTraitSimCookingIdleFrequencyStart = 2;

        /// <summary>
        /// Paired with kAbsentMindedTraitSimCookingIdleFrequencyStart.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'AbsentMinded' trait Sim will pause and do a 'think hard' while cooking.")]
        static int kAbsentMindedTraitSimCookingIdleFrequencyEnd = 10;

        /// <summary>
        /// With the frequency window, this is the second gate: the timer picks when, and this 0.9
        /// roll decides whether the idle plays.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  The percentage change an 'AbsentMinded' trait Sim will pause and do a 'think hard' idle while cooking.")]
        static float kAbsentMindedTraitSimChanceToIdleWhileCooking = 0.9f;

        /// <summary>
        /// Same 0.9 default as cooking; a separate field so eating can be tuned alone.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  The percentage change an 'AbsentMinded' trait Sim will pause and do a 'think hard' idle while eating.")]
        static float kAbsentMindedTraitSimChanceToIdleWhileEating = 0.9f;

        /// <summary>
        /// Cleaning counterpart of the two chances above, also 0.9.
        /// </summary>
        [Tunable, TunableComment("Range:  Float values below 1.0f.  Description:  The percentage chance an 'AbsentMinded' trait Sim will pause and do an idle while cleaning.")]
        static float kAbsentMindedTraitSimChanceToIdleWhileCleaning = 0.9f;

        /// <summary>
        /// At 0.3, a gain of 10 skill points in any of the four listed skills becomes 3.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  A 'AbsentMinded' trait Sim gains skill in Logic, Hacking, Writing, and Handiness at this tunable percentage rate.  0.3f means 30% normal speed.")]
        static float kAbsentMindedTraitSimSkillMultiplier = 0.3f;
        #endregion

        #region Adventurous
        /// <summary>
        /// Multiplies visa point gain: 10 points become 14.
        /// </summary>
        [Tunable, TunableComment("Multiplier for the visa points gain for adventurous sims")]
        static float kAdventurousVisaPointMultiplier = 1.4f;

        /// <summary>
        /// 0.5 halves the delay before Stir Crazy, so an Adventurous Sim gets it twice as soon.
        /// </summary>
        [Tunable, TunableComment("Multiplier for the delay length of receiving the stir crazy buff.")]
        static float kAdventurousStirCrazyDelayMultiplier = 0.5f;

        /// <summary>
        /// 0.5 halves how long the went-to-location buff lasts.
        /// </summary>
        [Tunable, TunableComment("Multiplier for the length of the went to location buff.")]
        static float kAdventurousWentToLocationLengthMultiplier = 0.5f;
        #endregion

        #region Ambitious
        /// <summary>
        /// Added per hour of work; over eight hours the default adds 40 performance.
        /// </summary>
        [Tunable, TunableComment("Range:  Performance per hour.  Description:  Ambitious trait Sims get a tunable increase to performance gain per hour.")]
        static float kAmbitiousTraitPerformanceBonus = 5f;

        /// <summary>
        /// One Sim day without skill or promotion triggers Anxious To Advance; a value of 2 would
        /// allow two days.
        /// </summary>
        [Tunable, TunableComment("Range:  Sim days.  Description:  Number of days after which an Ambitious Sim will get 'Anxious To Advance' buff if he/she hasn't gained any skill points or gotten a promotion.")]
        static float kAmbitiousTraitAnxietyDays = 1f;

        /// <summary>
        /// 2.0 doubles lifetime happiness from fulfilled promised dreams, e.g. 500 becomes 1000.
        /// </summary>
        [Tunable, TunableComment("Range: Float multiplier.  Description:  Ambitious Trait Sims get additional lifetime happiness when fulfilling promised dreams.")]
        static float kAmbitiousTraitLifetimeHappinessMultiplier = 2.0f;
        #endregion

        #region Anti-TV
        /// <summary>
        /// Public with no property; 0.9 means sabotage succeeds about nine times in ten.
        /// </summary>
        [Tunable, TunableComment("Range:  Float values below 1.0f.  Description:  The chance that an Anti-TV Sim successfully sabotages the TV and breaks it.")]
        public static float AntiTVTraitChanceToSabotageTV = 0.9f;
        #endregion

        #region Artistic
        /// <summary>
        /// 1.5 gives 50% more painting skill: 10 points become 15.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If an 'Artistic' trait Sim is learning Painting Skill, they get this extra skill gain multiplier.")]
        static float kArtisticTraitSimPaintingSkillMultiplier = 1.5f;

        /// <summary>
        /// Guitar counterpart of the painting multiplier, same 1.5 default.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If an 'Artistic' trait Sim is learning Guitar Skill, they get this extra skill gain multiplier.")]
        static float kArtisticTraitSimGuitarSkillMultiplier = 1.5f;

        /// <summary>
        /// Writing counterpart, same 1.5 default.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If an 'Artistic' trait Sim is learning Writing Skill, they get this extra skill gain multiplier.")]
        static float kArtisticTraitSimWritingSkillMultiplier = 1.5f;

        /// <summary>
        /// Public with no property, unlike the three Artistic multipliers above; 1.5 means 50%
        /// bonus, as its note says.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If an 'Artistic' trait Sim is learning Xylophone Skill, they get this extra skill gain multiplier.  1.5f means 50% bonus.")]
        public static float ArtisticTraitSimXylophoneSkillMultiplier = 1.5f;
        #endregion

        #region Athletic
        /// <summary>
        /// 1.5 on Athletic skill; the Lycanthropy Human trait has its own equal pair of values
        /// further down.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If a 'Athletic' trait Sim is learning Athletic Skill, they get this extra skill gain multiplier.")]
        static float kAthleticTraitSimSkillMultiplier = 1.5f;

        /// <summary>
        /// Below 1 slows fatigue gain while working out: 10 becomes 7.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  If a 'Athletic' trait Sim is working out, they get this fatigue multiplier which slows down fatigue gain.")]
        static float kAthleticTraitSimFatigueMultiplier = 0.7f;
        #endregion

        #region Bookworm
        /// <summary>
        /// Additive: summed into the homework rate factor. With the Perfectionist term (-0.5), a
        /// factor of 1 plus 1 minus 0.5 gives 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Additive float multiplier.  Description:  Increased rate of completing homework if the Sim has the Bookworm trait.")]
        static float kBookwormTraitHomeworkRateMultiplier = 1f;

        /// <summary>
        /// Percentage points added to the hit or best-seller chance, on a scale that tops out at 50
        /// per the note; 20 is added as is.
        /// </summary>
        [Tunable, TunableComment("Range: Percentage to write a hit / best-seller up to 50.  Description:  Increased chance of writing a hit or best-seller book for Book-Worm trait Sims.")]
        static float kBookWormWritingQualityModifier = 20f;
        #endregion

        #region Brooding
        /// <summary>
        /// At 0.9 a Brooding Sim learns painting 10% slower: 10 points become 9.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float values below 1.0f.  Description:  If a 'Brooding' trait Sim is learning Painting Skill, they get this extra skill gain multiplier.")]
        static float kBroodingTraitPaintingSkillMultiplier = 0.9f;

        /// <summary>
        /// Cooking counterpart, also 0.9.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float values below 1.0f.  Description:  If a 'Brooding' trait Sim is learning Cooking Skill, they get this extra skill gain multiplier.")]
        static float kBroodingTraitCookingSkillMultiplier = 0.9f;
        
        /// <summary>
        /// Writing counterpart, also 0.9.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float values below 1.0f.  Description:  If a 'Brooding' trait Sim is learning Writing Skill, they get this extra skill gain multiplier.")]
        static float kBroodingTraitWritingSkillMultiplier = 0.9f;
        
        /// <summary>
        /// Public with no property; the social motive is set to this value, not moved by it, so 30
        /// is where it lands whatever it was before.
        /// </summary>
        [Tunable, TunableComment("The value that a brooding sim's social will be set to when they lose a friend.")]
        public static float kBroodingSocialValueOnLoseFriend = 30;
        #endregion

        #region Sense of Humor
        /// <summary>
        /// Below 1 makes the relationship change smaller: 0.5 halves a change of 10 to 5.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  If a 'No Sense Of Humor' Sim is trying to increase 'impressive' social context, the relationship change will be multiplied by this tunable, making it harder.")]
        static float kNoSenseOfHumorTraitSimLTRMultiplierForInterestingSocials = 0.5f;

        /// <summary>
        /// Radius for the yawn reaction to bore to death, 5 by default.
        /// </summary>
        [Tunable, TunableComment("Range:  Distance.  Description:  Distance at which Sims will play a yawn animation if in the area of effect of the 'bore to death' social.")]
        static float kNoSenseOfHumorTraitDistanceToBeBored = 5f;
        #endregion

        #region Brave
        /// <summary>
        /// 0.5 halves extinguish time: a 30-minute fire takes 15.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats under 1.0f.  Description: Brave Sims put out fires faster at a rate defined by this multiplier (less than 1.0f means time is shortened).")]
        static float kBraveTraitExtinguishFireSpeedMultiplier = 0.5f;
        /// <summary>
        /// Sim minutes of firefighting before a Brave Sim stops to put itself out.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description:  Number of Sim minutes that a Brave Sim will put out fires before running to put self out.")]
        static float kBraveTraitSimExtinguishTime = 20f;
        /// <summary>
        /// Performance bonus in the careers named in the note; the same 5 as Evil and Rebellious,
        /// but a separate field.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description:  Brave Sims get a performance bonus in the Military and Law Enforcement careers.")]
        static float kBraveTraitSimPerformanceBonus = 5f;
        #endregion

        #region Charismatic
        /// <summary>
        /// Charisma skill gain times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If a 'Charismatic' trait Sim is learning Charisma, they get this extra skill gain multiplier.")]
        static float kCharismaticTraitSimSkillMultiplier = 1.5f;        

        /// <summary>
        /// Applies whether the charismatic Sim initiates or is the target; a gain of 10 becomes 15.
        /// </summary>
        [Tunable, TunableComment("Float multiplier of the LTR gain that charismatic sims get from conversation (either target or initiating sim)")]
        static float kCharismaticLTRGainMultiplier = 1.5f;

        /// <summary>
        /// 0.6 slows relationship decay: a decay of 10 becomes 6.
        /// </summary>
        [Tunable, TunableComment("Float multiplier of LTR decay of charismatic sims")]
        static float kCharismaticLTRDecayMultiplier = 0.6f;
        #endregion

        #region Childish
        /// <summary>
        /// Doubles the boring context effect for Childish targets of repetitive socials.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If a 'Childish' trait Sim is the target of a social that is repetitive, the boring context effect is multiplied by this tunable value.")]
        static float kChildishTraitSimLTRMultiplierForRepetition = 2f;
        #endregion

        #region Clumsy
        /// <summary>
        /// A 0–100 addition: 25 adds 25 percentage points. Adding a 0–1 value here would be a
        /// hundred times too small.
        /// </summary>
        [Tunable, TunableComment("Range: 0 - 100.  Description:  Additional chance for Clumsy trait Sims to burn him/herself on the fireplace when doing 'Play With Fire'.")]
        static float kClumsyTraitChanceBurnSelfOnFireplace = 25f;

        /// <summary>
        /// A 0–1 probability: 0.25 means about one route end in four.
        /// </summary>
        [Tunable, TunableComment("Range:  Probability under 1.0f.  Description:  Chance for a clumsy trait to trip at end of route.")]
        static float kClumsyTraitChanceToTrip = 0.25f;
        #endregion

        #region Computer Whiz
        /// <summary>
        /// 2 doubles fun from computer games.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  'Computer Whiz' Sims gain fun from 'Play Computer Games' at a multiplier specified by this tunable.")]
        static float kComputerWhizTraitGamesFunMultiplier = 2f;

        /// <summary>
        /// Logic skill from computer chess times 2.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description: 'Computer Whiz' Sims gain extra skill from playing chess on the computer.")]
        static float kComputerWhizTraitLogicSkillMultiplier = 2f;

        /// <summary>
        /// Below 1 shortens repair time: 0.1 makes a 60-minute repair take 6.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  'Computer Whiz' Sims repair computers faster than normal Sims at this multiplier.")]
        static float kComputerWhizTraitRepairMultiplier = 0.1f;

        /// <summary>
        /// Same 0.1 scale for upgrades: 60 minutes become 6.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  'Computer Whiz' Sims upgrade computers faster than normal Sims at this multiplier.")]
        static float kComputerWhizTraitUpgradeMultiplier = 0.1f;

        /// <summary>
        /// Rolled every 30 minutes of hacking per the note; at 0.5, the chance of avoiding capture
        /// over an hour of independent rolls is 0.25.
        /// </summary>
        [Tunable, TunableComment("Range:  Float values below 1.0f.  Description:  Chance for a 'Computer Whiz' Sim to get caught every 30 minutes while hacking.")]
        static float kComputerWhizTraitChanceToGetCaughtWhileHacking = 0.5f;
        #endregion

        #region Commitment Issues
        /// <summary>
        /// Liking of 80 or more is needed to propose.
        /// </summary>
        [Tunable, TunableComment("Range: Liking values.  Description:  LTR liking value a Commitment Issues sim must have with partner to 'propose marriage'.")]
        static float kCommitmentIssuesTraitLikingToProposeMarriage = 80f;

        /// <summary>
        /// Separate from the propose threshold, so the two steps can use different liking levels.
        /// </summary>
        [Tunable, TunableComment("Range: Liking values.  Description:  LTR liking value a Commitment Issues sim must have with partner to 'get married'.")]
        static float kCommitmentIssuesTraitLikingToGetMarried = 80f;
        #endregion

        #region Couch Potato
        /// <summary>
        /// 1.5 strengthens the Comfy buff: an effect of 10 becomes 15.
        /// </summary>
        [Tunable, TunableComment("Range:  Positive floats above 1.0f.  Description:  Multiplier for Comfy buff effect for Couch Potato trait Sims.")]
        static float kCouchPotatoTraitComfyBuffMultiplier = 1.5f;

        /// <summary>
        /// Int mood threshold, read as float through CouchPotatoMoodForWorkOut; 0 means any
        /// non-negative mood allows working out.
        /// </summary>
        [Tunable, TunableComment("Range:  Mood value.  Description:  Minimum mood value for a Couch Potato Sim to work out.")]
        static int kCouchPotatoMoodForWorkOut = 0;

        /// <summary>
        /// Tile distance within which a sofa counts as near a TV.
        /// </summary>
        [Tunable, TunableComment("Range:  Floor tiles.  Description:  Number of floor tiles the couch is away from the TV to count as being close enough for the couch potato to prefer to sit there.")]
        static float kCouchPotatoTraitSofaTVDistanceForBonus = 10f;

        /// <summary>
        /// The advertising bonus given to sofas within kCouchPotatoTraitSofaTVDistanceForBonus of a
        /// TV.
        /// </summary>
        [Tunable, TunableComment("Range:  Advertising bonus.  Description:  Score advertising bonus when choosing a place to sit - Couch Potato sims will choose to sit on sofas that are near TVs.")]
        static float kCouchPotatoTraitSofaNearTVBonus = 2f;

        /// <summary>
        /// Hours of oversleep after the well-rested buff, 3 by default.
        /// </summary>
        [Tunable, TunableComment("Range:  Sim Hours.  Description:  Number of hours that a Couch Potato will attempt to sleep in after well-rested buff is acquired.")]
        static float kCouchPotatoTraitOversleepAmountInHours = 3f;
        #endregion

        #region Coward
        /// <summary>
        /// Hour of day, on a 0–23 scale; 20 means 8 pm.
        /// </summary>
        [Tunable, TunableComment("Range: Sim hour (0-23).  Description: Float that represents the time of day when a Coward Sim would get scared of the dark.")]
        static float kCowardTraitTimeToGetAfraidOfDarkStart = 20f;

        /// <summary>
        /// 5 is earlier than the start of 20, so the fear window runs 20:00–24:00 and 0:00–5:00.
        /// </summary>
        [Tunable, TunableComment("Range: Sim hour (0-23).  Description: Float that represents the time of day when a Coward Sim would stop getting scared of the dark.")]
        static float kCowardTraitTimeToGetAfraidOfDarkEnd = 5f;

        /// <summary>
        /// 1 is the top of the probability range, so every roll succeeds at the default.
        /// </summary>
        [Tunable, TunableComment("Range: Positive probability under 1.0f.  Description:  Probability that a Coward Sim will faint when seeing a Ghost.")]
        static float kCowardTraitChanceToFaintWhenSeeingGhost = 1f;

        /// <summary>
        /// Burglar counterpart, also 1.
        /// </summary>
        [Tunable, TunableComment("Range: Positive probability under 1.0f.  Description:  Probability that a Coward Sim will faint when seeing a Burglar.")]
        static float kCowardTraitChanceToFaintWhenSeeingBurglar = 1f;

        /// <summary>
        /// Fire counterpart, also 1.
        /// </summary>
        [Tunable, TunableComment("Range: Positive probability under 1.0f.  Description:  Probability that a Coward Sim will faint when seeing a fire.")]
        static float kCowardTraitChanceToFaintWhenSeeingFire = 1f;

        /// <summary>
        /// Run-away chance for the Repoman, also 1 by default.
        /// </summary>
        [Tunable, TunableComment("Range: Positive probability under 1.0f.  Description:  Probability that a Coward Sim will run away when seeing the Repoman.")]
        static float kCowardTraitRunAwayFromRepomanChance = 1f;
        #endregion

        #region Daredevil
        /// <summary>
        /// Same 0.5 default as Brave, but a separate field.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats under 1.0f.  Description: Daredevil Sims put out fires faster at a rate defined by this multiplier (less than 1.0f means time is shortened).")]
        static float kDaredevilTraitExtinguishFireSpeedMultiplier = 0.5f;
        /// <summary>
        /// A check interval in Sim minutes rather than a fixed firefighting time, unlike the Brave
        /// field of the same 20.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description:  How often a Daredevil Sim checks to see if there's no fires left and is ready to put self out.")]
        static float kDaredevilTraitSimExtinguishTime = 20f;
        /// <summary>
        /// Int mood value given to the On Fire buff for a Daredevil; positive, so being on fire
        /// raises mood.
        /// </summary>
        [Tunable, TunableComment("Range: Mood values.  Description:  Positive mood value a Daredevil receives when getting the 'On Fire' buff.")]
        static int kDaredevilTraitOnFireBuffMood = 50;
        /// <summary>
        /// Public with no property; the constant expression 20 * 9 gives 180 Sim minutes, three
        /// hours.
        /// </summary>
        [Tunable, TunableComment("Range: +floats  Description:  Sim minutes OnFireBuff should last for a daredevil sim. They never die from timeout, the buff just goes away.")]
        public static float kDaredevilOnFireTimeout = 20 * 9;
        /// <summary>
        /// Default-constructed, so it carries the defaults of the ReactionBroadcasterParams type
        /// unless tuning supplies others.
        /// </summary>
        [Tunable, TunableComment("Broadcaster params for daredevil trait 'watch this' interaction reactions. Room only variant.")]
        static ReactionBroadcasterParams kDaredevilTraitWatchThisBroadcaster = new ReactionBroadcasterParams();
        #endregion

        #region Disciplined
        /// <summary>
        /// Public with no property; 1.5 means 50% more Martial Arts skill.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If a 'Disciplined' trait Sim is learning Martial Arts Skill, they get this extra skill gain multiplier.")]
        public static float kDisciplinedTraitsMartialArtsSkillMultiplier = 1.5f;
        /// <summary>
        /// Fun added by the named martial arts interactions, public and 50 by default.
        /// </summary>
        [Tunable, TunableComment("Fun that a disciplined sim gets from doing martial arts interactions (spar, training dummy, board breaking)")]
        public static float kDisciplinedTraitMartialArtsFun = 50.0f;
        #endregion

        #region Dislikes Children
        /// <summary>
        /// Tile radius for child-hating idles, 10 by default.
        /// </summary>
        [Tunable, TunableComment("Range: Tiles.  Description:  Distance away that a child needs to be from a 'Dislikes Children' trait Sim on the world lot for that Sim to display child-hating idles.")]
        static float kDislikesChildrenTraitDistanceForGrumpyIdle = 10f;

        /// <summary>
        /// Tile limit for autonomous shooing; separate from the idle radius though both default to
        /// 10.
        /// </summary>
        [Tunable, TunableComment("Range:  Tiles.  Description:  Maximum number of tiles away that a child can be from the Dislikes Children trait Sim to be autonomously shooed.")]
        static float kDislikesChildrenTraitDistanceFromChildForAutonomousShoo = 10f;
        #endregion

        #region Evil
        /// <summary>
        /// Radius in tiles for reacting to a bad event.
        /// </summary>
        [Tunable, TunableComment("Range: Tiles.  Description:  Distance at which an Evil sim will react to a bad event and gain the FiendishlyDelightedBuff.")]
        static float kEvilTraitDistanceToGainFiendishlyDelighted = 10f;

        /// <summary>
        /// Per the note, applies to the Criminal career only.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description:  Evil Sims get a performance bonus in the Criminal career.")]
        static float kEvilTraitSimPerformanceBonus = 5f;

        /// <summary>
        /// A motive gain, not a multiplier; 50 is added once per witnessed death, per the note.
        /// </summary>
        [Tunable, TunableComment("Range: Fun/Stress motive change.  Description:  Evil Sims get a fun gain when watching non-family/loved one Sims die.")]
        static float kEvilTraitWitnessDeathFunGain = 50f;
        #endregion

        #region Excitable
        /// <summary>
        /// A fraction: 0.5 means one in two qualifying routes adds the excited buff.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  'Excitable' trait Sims routing towards another Sim in the Romantic or Friendly LTR state with a positive STC will have a chance of adding the excited buff.  This tunable is that percentage chance.")]
        static float kExcitableTraitSimChanceOfBuff = 0.5f;
        #endregion

        #region Family Oriented
        /// <summary>
        /// Triples advertising scores for interactions with family members.
        /// </summary>
        [Tunable, TunableComment("Range: Advertising multiplier.  Description:  Score advertising bonus when a Family Oriented sim does an interaction with a family member.")]
        static float kFamilyOrientedTraitAdvertisingMultiplier = 3f;

        /// <summary>
        /// 1.5 speeds potty training: a 60-minute task takes 40.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats above 1.0f.  Description:  Family-Oriented Sims teaching a toddler to use the potty does it at a tunably faster rate.")]
        static float kFamilyOrientedTraitPottyTrainMultiplier = 1.5f;

        /// <summary>
        /// Teach to talk counterpart, same 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats above 1.0f.  Description:  Family-Oriented Sims teaching a toddler to talk does it at a tunably faster rate.")]
        static float kFamilyOrientedTraitTeachToTalkMultiplier = 1.5f;

        /// <summary>
        /// Teach to walk counterpart, same 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats above 1.0f.  Description:  Family-Oriented Sims teaching a toddler to walk does it at a tunably faster rate.")]
        static float kFamilyOrientedTraitTeachToWalkMultiplier = 1.5f;
        #endregion

        #region Feeling Lucky/Unlucky
        /// <summary>
        /// Below 1 lowers the chance: a 10% burglar chance becomes 3%.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats under 1.0f.  Description:  Multiplier on the chance that a Feeling Lucky trait Sim will have a burglar come to his house.")]
        static float kFeelingLuckyTraitBurglarMultiplier = 0.3f;

        /// <summary>
        /// Burn food chance times 0.3.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats under 1.0f.  Description:  Multiplier on the chance that a Feeling Lucky trait Sim will suffer a random failure while cooking and burn food.")]
        static float kFeelingLuckyTraitBurnFoodMultiplier = 0.3f;

        /// <summary>
        /// Applied after food burns, so it stacks with the burn multiplier: 0.3 × 0.3 = 0.09 of the
        /// base cooking-fire chance.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats under 1.0f.  Description:  Multiplier on the chance that an appliance catches on fire when a Feeling Lucky trait Sim burns food.")]
        static float kFeelingLuckyTraitCookingFireMultiplier = 0.3f;

        /// <summary>
        /// Birthday cake fire chance times 0.3.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats under 1.0f.  Description:  Multiplier on the chance that a birthday cake for a Lucky Sim will catch on fire.")]
        static float kFeelingLuckyTraitBirthdayCakeFireMultiplier = 0.3f;

        /// <summary>
        /// Fire spread chance times 0.3.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats under 1.0f.  Description:  Multiplier on the chance that a 'Feeling Lucky' Sim that has caught on fire will spread the fire.")]
        static float kFeelingLuckyTraitSpreadFireMultiplier = 0.3f;

        /// <summary>
        /// A chance rather than a multiplier: one in ten times standing on a fire tile.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats under 1.0f.  Description:  Chance that a 'Feeling Lucky' Sim will catch on fire when standing on a fire tile.")]
        static float kFeelingLuckyTraitCatchFireChance = 0.1f;

        /// <summary>
        /// Upgrade failure chance times 0.1.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats under 1.0f.  Description:  Multiplier on the chance that a 'Feeling Lucky' Sim will fail an upgrade.")]
        static float kFeelingLuckyTraitUpgradeFailureMultiplier = 0.1f;

        /// <summary>
        /// Applied only once an upgrade has failed, so combined with the failure multiplier a bad
        /// failure falls to 0.1 × 0.1 = 0.01 of its base chance.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats under 1.0f.  Description:  Multiplier on the chance that if a 'Feeling Lucky' Sim does fail an upgrade, the multiplier on the chance of a bad failure (shock).")]
        static float kFeelingLuckyTraitUpgradeBadFailureMultiplier = 0.1f;

        /// <summary>
        /// Object break chance times 0.1.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats under 1.0f.  Description:  Multiplier on the chance that a 'Feeling Lucky' Sim will break an object while using it.")]
        static float kFeelingLuckyTraitObjectBreakMultiplier = 0.1f;

        /// <summary>
        /// Repair shock chance times 0.1.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats under 1.0f.  Description:  Multiplier on the chance that a 'Feeling Lucky' Sim will get electrocuted while repairing an object.")]
        static float kFeelingLuckyTraitShockMultiplier = 0.1f;

        /// <summary>
        /// Above 1 raises win chance: 40% becomes 60%.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that a 'Feeling Lucky' Sim will 'win' a career event or opportunity that has a 'win' and 'lose' condition.")]
        static float kFeelingLuckyTraitCareerOpportunitySuccessMultiplier = 1.5f;

        /// <summary>
        /// Raise chance times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that a 'Feeling Lucky' Sim will get a raise at work.")]
        static float kFeelingLuckyTraitRaiseMultiplier = 1.5f;

        /// <summary>
        /// Above 1 raises the burglar chance: 10% becomes 20%.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that a Feeling Unlucky trait Sim will have a burglar come to his house.")]
        static float kFeelingUnluckyTraitBurglarMultiplier = 2f;

        /// <summary>
        /// Burn food chance doubled.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that a Feeling Unlucky trait Sim will suffer a random failure while cooking and burn food.")]
        static float kFeelingUnluckyTraitBurnFoodMultiplier = 2f;

        /// <summary>
        /// Combined with the burn multiplier, the chance of a cooking fire rises to 2 × 2 = 4 times
        /// its base.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that an appliance catches on fire when a Feeling Unlucky trait Sim burns food.")]
        static float kFeelingUnluckyTraitCookingFireMultiplier = 2f;

        /// <summary>
        /// Birthday cake fire chance doubled.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that a birthday cake for a Unlucky Sim will catch on fire.")]
        static float kFeelingUnluckyTraitBirthdayCakeFireMultiplier = 2f;

        /// <summary>
        /// Fire spread chance doubled.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that a 'Feeling Unlucky' Sim that has caught on fire will spread the fire.")]
        static float kFeelingUnluckyTraitSpreadFireMultiplier = 2f;

        /// <summary>
        /// Upgrade failure chance doubled.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that a 'Feeling Unlucky' Sim will fail an upgrade.")]
        static float kFeelingUnluckyTraitUpgradeFailureMultiplier = 2f;

        /// <summary>
        /// Applied after a failure, so with the failure multiplier a bad failure becomes 2 × 4 = 8
        /// times as likely.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that if a 'Feeling Unlucky' Sim does fail an upgrade, the multiplier on the chance of a bad failure (shock).")]
        static float kFeelingUnluckyTraitUpgradeBadFailureMultiplier = 4f;

        /// <summary>
        /// Object break chance tripled.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that a 'Feeling Unlucky' Sim will break an object while using it.")]
        static float kFeelingUnluckyTraitObjectBreakMultiplier = 3f;

        /// <summary>
        /// Repair shock chance doubled.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that a 'Feeling Unlucky' Sim will get electrocuted while repairing an object.")]
        static float kFeelingUnluckyTraitShockMultiplier = 2f;

        /// <summary>
        /// Below 1 cuts the win chance: 50% becomes 10%.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats below 1.0f.  Description:  Multiplier on the chance that a 'Feeling Unlucky' Sim will 'win' a career event or opportunity that has a 'win' and 'lose' condition.")]
        static float kFeelingUnluckyTraitCareerOpportunitySuccessMultiplier = .2f;

        /// <summary>
        /// Raise chance halved.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats below 1.0f.  Description:  Multiplier on the chance that a 'Feeling Unlucky' Sim will get a raise at work.")]
        static float kFeelingUnluckyTraitRaiseMultiplier = .5f;

        /// <summary>
        /// Minutes on fire before death for an Unlucky Sim, 20 by default.
        /// </summary>
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  Number of minutes that a 'Feeling Unlucky' Sim will have the On Fire buff before dying due to fire.")]
        static float kFeelingUnluckyTraitBurnTime = 20f;
        #endregion  

        #region Friendly and Flirty
        /// <summary>
        /// Added to a base chance: a 20% chance of meeting someone becomes 70%.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  'Flirty' trait Sims have an increased chance to meet someone when getting drinks alone.")]
        static float kFlirtyTraitAddChanceToMeetSimWhenGettingDrinks = 0.5f;

        /// <summary>
        /// Friendly counterpart, also 0.5 added; separate from the Flirty field.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  'Friendly' trait Sims have an increased chance to meet someone when getting drinks alone.")]
        static float kFriendlyTraitAddChanceToMeetSimWhenGettingDrinks = 0.5f;
        #endregion

        #region Frugal
        /// <summary>
        /// Public with no property; objects above 100 Simoleons trigger the sigh.
        /// </summary>
        [Tunable, TunableComment("Range:  Simoleons.  Description:  Simoleons above which value a Frugal Sim will disapprove of a newly bought object.")]
        public static float FrugalTraitValueForSigh = 100f;
        #endregion

        #region Genius
        /// <summary>
        /// 1.5 on the four skills named in the note: 10 points become 15.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  A 'Genius' trait Sim gains skill in Logic, Chess, Hacking, and Mooch at this tunable percentage rate.  1.5f means 150% normal speed.")]
        static float kGeniusTraitSimSkillMultiplier = 1.5f;

        /// <summary>
        /// Radius in tiles for finding objects to contemplate.
        /// </summary>
        [Tunable, TunableComment("Range: Tiles.  Description:  Distance around a 'Genius' Sim where nearby objects are available to be contemplated.")]
        static float kGeniusTraitContemplateDistance = 5f;

        /// <summary>
        /// Contemplation lasts 20 Sim minutes by default.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  Amount of time a 'Genius' Sim will contemplate a nearby object.")]
        static float kGeniusTraitContemplateLengthInMinutes = 20f;

        /// <summary>
        /// Public with no property; 0.6 means six in ten attempts solve the problem.
        /// </summary>
        [Tunable, TunableComment("RAnge:  Float under 1.0f.  Description:  Chance a Genius Sim solves an unsolved problem.")]
        public static float GeniusTraitChanceToSolveProblem = .6f;
        #endregion

        #region Good Sense of Humor
        /// <summary>
        /// Doubles the positive joke outcome on liking: 5 becomes 10.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If a 'Good Sense of Humor' trait Sim is involved in a joke, the positive outcome of the joke will have a greater effect on the LTR between the two sims (increase the liking value more).")]
        static float kHumorTraitSimLTRMultiplierForJokes = 2f;
        #endregion

        #region Green Thumb
        /// <summary>
        /// Gardening skill gain times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If a 'Green Thumb' trait Sim is learning Gardening Skill, they get this extra skill gain multiplier.")]
        static float kGardeningTraitSimSkillMultiplier = 1.5f;
        #endregion

        #region Handy
        /// <summary>
        /// Handiness skill gain times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Handy Sims learn Handiness Skill at an accelerated rate defined by this tunable.")]
        static float kHandyTraitSimHandinessSkillMultiplier = 1.5f;
        #endregion

        #region Hates Outdoors
        /// <summary>
        /// An additive penalty on the advertising multiplier for outdoor objects, per the note, and
        /// kept under 1.
        /// </summary>
        [Tunable, TunableComment("Range: Float multiplier.  Description:  'Hates Outdoor' Trait Sims get an autonomy advertisement multiplier additive penalty for objects that are outside.  This multiplier should be under 1.0f.")]
        static float kHatesOutdoorsTraitAdvertisingMultiplier = 0.5f;
        #endregion

        #region Hotheaded
        /// <summary>
        /// Angry debuffs scaled up: -20 becomes -30.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float values above 1.0f.  Description:  HotHeaded Sims are more affected by Angry debuffs by the multiplier given in this tunable.")]
        static float kHotHeadedTraitAngryMoodMultiplier = 1.5f;

        /// <summary>
        /// Public with no property; 0.6 sits between the normal 0.5 and Mean Spirited 0.7.
        /// </summary>
        [Tunable, TunableComment("Range:  0.0 - 1.0  Description:  The chance Hotheaded Sims have of reacting to danger in tombs")]
        public static float kHotHeadedReactToDangerChance = 0.6f;
        #endregion
         
        #region Immune to Fire
        /// <summary>
        /// The fastest of the three extinguish multipliers: 30 minutes become 9.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats under 1.0f.  Description: ImmuneToFire Sims put out fires faster at a rate defined by this multiplier (less than 1.0f means time is shortened).")]
        static float kImmuneToFireTraitExtinguishFireSpeedMultiplier = 0.3f;
        #endregion

        #region Inappropriate
        /// <summary>
        /// Tile radius from the inappropriate Sim within which the host reacts.
        /// </summary>
        [Tunable, TunableComment("Range:  Tiles.  Description:  Tiles away that a host is from an inappropriate guest at which the host will play the 'react to inappropriate action' animation.  For example, if an inappropriate Sim takes a sponge bath and the host is X tiles away, this animation will trigger.")]
        static float kInappropriateTraitReactionRadius = 10f;
        #endregion

        #region Insane
        /// <summary>
        /// A fraction: 0.75 means three in four times the Sim picks another spot near the window.
        /// </summary>
        [Tunable, TunableComment("This is the chance for a sim to be deciding another place to stand somewhere around the window. Positive float between 0 and 1.")]
        static float kInsaneTraitSimChanceToWanderAround = 0.75f;

        /// <summary>
        /// Used as a count of tries, though held as a float: 5 random interactions are tested
        /// before the fallback.
        /// </summary>
        [Tunable, TunableComment("Range: Integers.  Description:  Number of interactions an Insane Sim will randomly consider and test tree before going to a fallback plan of choosing a random commodity to find the best action of.")]
        static float kInsaneTraitChancesToTestRandomInteraction = 5f;
        #endregion

        #region Kleptomaniac
        /// <summary>
        /// 1 is the top of the range, so at the default every chance to steal at work succeeds.
        /// </summary>
        [Tunable, TunableComment("Range: Floats below 1.0f.  Description:  Chance that a Kleptomaniac Sim will steal a random object from work.")]
        static float kKleptomaniacTraitChanceToStealObject = 1f;

        /// <summary>
        /// Multiplied by career level to cap stolen value: level 4 caps at 1400.
        /// </summary>
        [Tunable, TunableComment("Range: Simoleons.  Description:  The formula for the maximum value of an object that a Kleptomaniac Sim can steal is [career level * this tunable].")]
        static float kKleptomaniacTraitSimoleonsPerCareerLevel = 350f;

        /// <summary>
        /// A flat cap at school, 500, not scaled by level.
        /// </summary>
        [Tunable, TunableComment("Range: Simoleons.  Description:  The maximum value of an object that can be stolen by a Kleptomaniac Sim from school.")]
        static float kKleptomaniacTraitMaxValueOfObjectStolenAtSchool = 500f;

        /// <summary>
        /// Hour of day when swiping can start, 20 by default.
        /// </summary>
        [Tunable, TunableComment("Range: Sim hours.  Description:  Starting range of the time of day at which a Kleptomaniac Sim can swipe something.")]
        static float kKleptomaniacTraitSwipeStartTime = 20f;

        /// <summary>
        /// Earlier than the start hour, so the window wraps midnight: 20:00 to 7:00.
        /// </summary>
        [Tunable, TunableComment("Range: Sim hours.  Description:  Ending range of the time of day at which a Kleptomaniac Sim can swipe something.")]
        static float kKleptomaniacTraitSwipeEndTime = 7f;

        /// <summary>
        /// Tile radius for objects considered for swiping.
        /// </summary>
        [Tunable, TunableComment("Range:  Tiles.  Description:  Number of tiles away that a Kleptomaniac Sim will consider swiping an object.")]
        static float kKleptomaniacTraitSwipeDistance = 8f;

        /// <summary>
        /// Hour of day for resets, written with a leading zero; 04f is simply 4.0.
        /// </summary>
        [Tunable, TunableComment("Range: Time of day.  Description:  Time of day at which objects swiped by a Kleptomaniac on a community or NPC lot will get reset.")]
        static float kKleptomaniacTraitResetObjectTime = 04f;

        /// <summary>
        /// An int number of Sim days during which the refresh alarm keeps trying to replace a
        /// swiped object.
        /// </summary>
        [Tunable, TunableComment("Range: Sim days.  Description:  Number of Sim days to allow the object refresh alarm to try to replace an object that was swiped on a community or NPC lot.")]
        static int kKleptomaniacTraitDaysToTryReplaceObject = 5;

        /// <summary>
        /// Written as the int literal 1, stored as 1.0; at the default every chance at the
        /// restaurant succeeds.
        /// </summary>
        [Tunable, TunableComment("Range: Float under 1.0f.  Description:  Chance of a Kleptomaniac Sim to steal a bowl or plate from the Restaurant rabbit hole.")]
        static float kKleptomaniacTraitChanceToStealFromRestaurant = 1;

        /// <summary>
        /// An int daily cap of 3 thefts.
        /// </summary>
        [Tunable, TunableComment("RAnge: Number of objects.  Description:  Number of objects a kleptomaniac Sim is allowed to steal per day.")]
        static int kKleptomaniacTraitObjectsStealPerDay = 3;

        /// <summary>
        /// Negative, so adding it lowers liking by 50 when caught.
        /// </summary>
        [Tunable, TunableComment("LTR hit that a Klepto gets if someone catches them stealing")]
        static float kKleptomaniacLTRPenalty = -50;

        /// <summary>
        /// Inappropriateness level for stealing, 5 by default.
        /// </summary>
        [Tunable, TunableComment("The innapprorpiate level for stealing an object.")]
        static float kKleptomaniacStealingInnapropriateness = 5;
        #endregion

        #region Light Sleeper
        /// <summary>
        /// Public with no property; 120 minutes is two hours of sleep at a time.
        /// </summary>
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  Number of Sim minutes that an Insomniac Sim is able to sleep at a time.")]
        public static float LightSleeperMinutesAbleToSleep = 120f;
        #endregion

        #region Loner
        /// <summary>
        /// Doubles advertising for objects in the Loner's bedroom, and applies only when the Sim
        /// owns a bed, per the note.
        /// </summary>
        [Tunable, TunableComment("Range:  Advertising multiplier.  Description:  Additional advertising boost for objects in the same room as a Loner Sim's bedroom (if (s)he owns a bed)")]
        static float kLonerTraitAdvertisingMultiplier = 2f;

        /// <summary>
        /// Penalty per Sim in the room: 3 Sims give 0.3.
        /// </summary>
        [Tunable,TunableComment("Range:  Advertising multiplier penalty per Sim.  Description:  Advertising penalty (percentage) for each Sim in the same room as the object being considered.")]
        static float kLonerTraitAdvertisingMultiplierForSims = 0.1f;

        /// <summary>
        /// Caps the penalty at 0.5, reached at 5 Sims; an eighth Sim still gives 0.5, not 0.8.
        /// </summary>
        [Tunable, TunableComment("Range:  Advertising multiplier peanlty.  Description:  Maximum advertising penalty for a large number of Sims in a room for the Loner sim - this is so objects in rooms with lots of Sims doesn't advertise 0.")]
        static float kLonerTraitAdvertisingMultiplierForSimsMax = 0.5f;
        #endregion

        #region Loser
        /// <summary>
        /// 0.99 means nearly every career event is the mocking notice.
        /// </summary>
        [Tunable, TunableComment("Range: Floats below 1.0f.  Description:  Loser Trait sims have a chance of getting a career event which just displays a TNS that mocks the Sim instead of a proper event.")]
        static float kLoserTraitCareerEventChance = 0.99f;
        #endregion

        #region Loves To Swim
        /// <summary>
        /// Public with no property; Scuba Diving gain times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: When a sim has the LovesToSwim trait, they get this extra skill gain multiplier for the ScubaDiving skill. e.g. 1.5 means 50% faster.")]
        public static float kLovesToSwimScubaDivingSkillMultiplier = 1.5f;

        /// <summary>
        /// Public; halves fatigue while swimming.
        /// </summary>
        [Tunable, TunableComment("Multiplier applied to Fatigue delta while swimming when a sim has the LovesToSwim trait. Default: 0.5")]
        public static float kLovesToSwimFatigueMultiplier = 0.5f;

        /// <summary>
        /// Public; a second roll taken only when the Sim would lose, so a loss becomes a win three
        /// times in ten.
        /// </summary>
        [Tunable, TunableComment("Range: 0-1.0; If a sim with the LovesToSwim trait were supposed to lose a fight with a shark using default tuning, this is the chance they would win instead.")]
        public static float kLovesToSwimChanceToWinSharkFight = 0.3f;
        #endregion

        #region Sailor
        /// <summary>
        /// Public; applied after a kraken attack has been decided, so 0.3 stops three in ten of
        /// those attacks.
        /// </summary>
        [Tunable, TunableComment("Range: 0-1.0f; If a kraken attack is decided to happen, if one of the sims on the boat is a sailor then this is the chance that the attack will be foiled by the sailor(ie. it will not happen). GPE default 0.3")]
        public static float kSailorChanceOfAvertingKrakenAttack = 0.3f;

        /// <summary>
        /// Public; a 0.2 chance for a baby conceived on a houseboat.
        /// </summary>
        [Tunable, TunableComment("Range: 0-1.0; Chance of baby to have Sailor Trait if conceived on a houseboat")]
        public static float kSailorChanceOfForcedTraitOnHouseboat = 0.2f;

        /// <summary>
        /// Public; halves seasickness for sailors.
        /// </summary>
        [Tunable, TunableComment("Range: 0-1.0; If a sailor sim were to get seasick, this is the chance that instead they would not get sick.")]
        public static float kSailorChanceOfNotGettingSeasick = 0.5f;
        #endregion
  
        #region Loves Outdoors
        /// <summary>
        /// An additive bonus under 1, the mirror of the Hates Outdoors penalty.
        /// </summary>
        [Tunable, TunableComment("Range:  Float multiplier.  Description:  'Loves Outdoor' Trait Sims get an autonomy advertisement multiplier additive bonus for objects that are outside.  This multiplier bonus should be under 1.0f.")]
        static float kLovesOutdoorsTraitAdvertisingMultiplier = 0.5f;

        /// <summary>
        /// Wildlife Friend skill gain times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: When a sim with the Loves Outdoors trait, they get this extra skill gain multiplier for the WildlifeFriend skill. e.g. 1.5 means 50% faster.")]
        static float kLovesOutdoorsTraitWildlifeFriendSkillMultiplier = 1.5f;

        /// <summary>
        /// Public with no property; the same 1.5 as Loves Outdoors, but for Animal Lover.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: When a sim with the Animal Lover trait, they get this extra skill gain multiplier for the WildlifeFriend skill. e.g. 1.5 means 50% faster.")]
        public static float kAnimalLoverTraitWildlifeFriendSkillMultiplier = 1.5f;
        #endregion

        #region Mean
        /// <summary>
        /// Per enemy and negative: three enemies give -15.
        /// </summary>
        [Tunable, TunableComment("Range:  Mood value.  Description:  Mood penalty per enemy that the MeanSpirited Trait Sim has.")]
        static float kMeanTraitMoodPenaltyPerEnemy = -5;
        /// <summary>
        /// Public int; +10 mood for the Enemy buff.
        /// </summary>
        [Tunable, TunableComment("Range:  Mood value.  Description:  Mood bonus when the MeanSpirited Trait Sim has the 'Enemy' buff.")]
        public static int MeanSpiritedMoodForEnemyBuff = 10;
        /// <summary>
        /// Public; 0.7 is the highest of the three react-to-danger chances.
        /// </summary>
        [Tunable, TunableComment("Range:  0.0 - 1.0  Description:  The chance Mean Spirited Sims have of reacting to danger")]
        public static float kMeanSpiritedReactToDangerChance = 0.7f;
        #endregion

        #region Mooch
        /// <summary>
        /// Skill points for a small successful mooch, 10.
        /// </summary>
        [Tunable, TunableComment("Range: Skill points.  Description:  Number of skill points a Mooch trait Sim gets for a successful small mooch of money.")]
        static float kMoochTraitSmallMoneyMoochSkill = 10f;

        /// <summary>
        /// 0.7 success for small mooches.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float below 1.0f.  Description:  Chance that a Mooch trait Sim will successfully mooch a small amount of money.")]
        static float kMoochTraitSmallMoneyMoochChance = 0.7f;

        /// <summary>
        /// Large mooches give double the small skill, 20.
        /// </summary>
        [Tunable, TunableComment("Range: Skill points.  Description:  Number of skill points a Mooch trait Sim gets for a successful large mooch of money.")]
        static float kMoochTraitLargeMoneyMoochSkill = 20f;

        /// <summary>
        /// Large mooches succeed less often, 0.5.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float below 1.0f.  Description:  Chance that a Mooch trait Sim will successfully mooch a large amount of money.")]
        static float kMoochTraitLargeMoneyMoochChance = 0.5f;

        /// <summary>
        /// Lower bound of the random factor on the mooch table: a table amount of 100 can drop to
        /// 70.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats below 1.0f.  Description:  The lower boundary of a gaussian distribution that gets multiplied to the table of mooch amounts.")]
        static float kMoochTraitMoneyRandomBegin = 0.7f;

        /// <summary>
        /// Upper bound: 100 can rise to 130.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats above 1.0f.  Description:  The upper boundary of a gaussian distribution that gets multiplied to the table of mooch amounts.")]
        static float kMoochTraitMoneyRandomEnd = 1.3f;

        /// <summary>
        /// Doubling chance, 0.5, checked only when quadrupling does not apply.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats below 1.0f.  Description:  Probability chance the mooch amount gets doubled.")]
        static float kMoochTraitMoneyDoubleChance = 0.5f;

        /// <summary>
        /// Takes precedence over doubling: on success a 100 amount becomes 400, and the doubling
        /// roll is skipped.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats below 1.0f.  Description:  Probability chance the mooch amount gets quadrupled.  Takes precedence over doubling.")]
        static float kMoochTraitMoneyQuadChance = 0.25f;

        /// <summary>
        /// Children cap at Mooch level 4.
        /// </summary>
        [Tunable, TunableComment("Range: Skill levels.  Description:  Highest level of mooch skill a child can gain.")]
        static int kMoochTraitChildSkill = 4;

        /// <summary>
        /// Teens share the same cap of 4, in a separate field.
        /// </summary>
        [Tunable, TunableComment("Range: Skill levels.  Description:  Highest level of mooch skill a teen can gain.")]
        static int kMoochTraitTeenSkill = 4;
        #endregion

        #region Natural Cook
        /// <summary>
        /// Skill points times 1.2.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: A multiplier for skill points if this sim has the Natural Cook trait.")]
        static float kNaturalCookTraitSkillPointModifier = 1.2f;

        /// <summary>
        /// Subtracted per level from 100%: level 6 gives 100 − 6 × 5 = 70%.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 0.1f.  Description: Chance that a Natural Cook Sim learns a recipe after eating it, assuming 100% at level 0 and subtracting this tunable percentage for each level thereafter.")]
        static float kNaturalCookTraitChanceToLearnRecipe = 0.05f;

        /// <summary>
        /// A flat 0.05 at restaurants, not reduced per level.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description: Chance that a Natural Cook Sim learns a recipe after eating at a restaurant.")]
        static float kNaturalCookTraitChanceToLearnRecipeAtRestaurant = 0.05f;

        /// <summary>
        /// Cooking level 4 is needed for Kick Up a Notch.
        /// </summary>
        [Tunable, TunableComment("Range: Skill level.  Description:  Minimum cooking skill level for a Natural Cook Sim to be able to 'Kick Up a Notch' on food.")]
        static int kNaturalCookTraitLevelToEnhanceFood = 4;

        /// <summary>
        /// Written as 1, so at the default the animation plays every time.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  Chance that a Natural Cook Sim will play the 'Kick Up a Notch' animation after automatically preparing food.")]
        static float kNaturalCookTraitChanceToPlayEnhanceAnimation = 1;

        /// <summary>
        /// Food points added after Kick Up a Notch, 15.
        /// </summary>
        [Tunable, TunableComment("Range: Cooking points.  Description: Natural Cook trait Sims give a bonus to foods if they have used the 'Kick Up a Notch' interaction on it.  This is the number of bonus food points the trait gives.")]
        static int kNaturalCookTraitEnhanceFoodPoints = 15;

        /// <summary>
        /// Born to Cook counterpart, also 15.
        /// </summary>
        [Tunable, TunableComment("Range: Cooking points.  Description: Born to Cook trait Sims give a bonus to foods if they have used the 'Kick Up a Notch' interaction on it.  This is the number of bonus food points the trait gives.")]
        static int kBornToCookTraitEnhanceFoodPoints = 15;
        #endregion

        #region Neurotic
        /// <summary>
        /// Written as 1, so at the default every qualifying situation triggers a freak-out.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats under 1.0f.  Description:  Chance that a Neurotic Sim will play a spaz reaction after a variety of situations (burn food, get debuff, route blocked).")]
        static float kNeuroticTraitFreakOutChance = 1;

        /// <summary>
        /// Freak-out length, 15 minutes.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  Amount of time a Neurotic Sim will play a freak out interaction.")]
        static float kNeuroticTraitFreakOutTime = 15f;

        /// <summary>
        /// On a 0–100 priority scale, not a chance.
        /// </summary>
        [Tunable, TunableComment("Range: 0-100.  Description:  Look at priority for other Sims to watch a Neurotic Sim 'Freak Out'.")]
        static int kNeuroticTraitFreakOutLookAtPriority = 50;

        /// <summary>
        /// Written as 1, so at the default every use of those objects brings the anxiety buff.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats under 1.0f.  Description:  Chance that a Neurotic Sim will get an anxiety buff after using a fireplace, sink, or stove.")]
        static float kNeuroticTraitAnxiousChance = 1;

        /// <summary>
        /// One hour of delay after use.
        /// </summary>
        [Tunable, TunableComment("Range: Sim hours.  Description:  Number of hours after using a sink, fireplace, or stove that a Neurotic Sim will get worried about it.")]
        static float kNeuroticTraitAnxiousDelay = 1;        
        #endregion

        #region Over-Emotional
        /// <summary>
        /// Mood changes times 1.25: +20 becomes +25.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float values above 1.0f.  Description:  OverEmotional Sims are more affected by mood changes by the multiplier given in this tunable.")]
        static float kOverEmotionalTraitMoodMultiplier = 1.25f;
        #endregion

        #region Party Animal
        /// <summary>
        /// Added to guests' food gift chance: 0.3 becomes 0.55.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description:  Additional chance that guests attending a party thrown by a party animal will bring food gifts.")]
        static float kPartyAnimalTraitIncreasedChanceGuestFood = 0.25f;

        /// <summary>
        /// Four unique guests woo'd at one party grant Life of the Party.
        /// </summary>
        [Tunable, TunableComment("Range:  Positive integers.  Description:  After successfully 'Woo'ing this tunable number of unique party guests at the same party, the Party Animal will gain the 'Life of the Party' buff.")]
        static int kPartyAnimalTraitWooToGainLifeOfParty = 4;
        #endregion

        #region Perception
        /// <summary>
        /// Public with no property; Logic skill times 1.2.
        /// </summary>
        [Tunable, TunableComment("Range Float above 1.0f, Sims with Perceptive learn the logic skill at an accelerated rate defined by this tunable.")]
        public static float PerceptiveLogicSkillMultiplier = 1.2f;

        /// <summary>
        /// On a 0–100 scale: 20 means one in five.
        /// </summary>
        [Tunable, TunableComment("Percentage chance of learning a random trait from a social (only applies if the social has the LearnRandomTrait set)")]
        public static float kPercentChanceOfLearningRandomTraitPerceptive = 20f;

        /// <summary>
        /// A fraction added to the stakeout success chance: 0.8 becomes 0.85.
        /// </summary>
        [Tunable, TunableComment("Bonus chance to not fail when conducting a stakeout")]
        public static float PerceptiveBonusToNotFailOnStakeout = 0.05f;

        /// <summary>
        /// Adds 0.2 to the witness chance.
        /// </summary>
        [Tunable, TunableComment("Bonus chance to witness a crime instead of detering crime")]
        public static float PerceptiveBonusToWitnessCrimeOnStakeout = 0.2f;

        /// <summary>
        /// Public; multiplies opportunity rewards 1.5 times.
        /// </summary>
        [Tunable, TunableComment("Multiplier to gaining career XP from opportunities")]
        public static float PerceptiveMultiplierOppMoney = 1.5f;
        #endregion

        #region Perfectionist
        /// <summary>
        /// Food points added to a Perfectionist's cooking, 15.
        /// </summary>
        [Tunable, TunableComment("Range: Cooking points.  Description: Perfectionist trait Sims give a bonus to foods he/she has cooked.")]
        static int kPerfectionistTraitEnhanceFoodPoints = 15;

        /// <summary>
        /// Same 20-point boost as Bookworm, but a separate field.
        /// </summary>
        [Tunable, TunableComment("Range: Percentage to write a hit / best-seller up to 50.  Description:  Increased chance of writing a hit or best-seller book for Perfectionist trait Sims.")]
        static float kPerfectionistTraitWritingQualityModifier = 20f;

        /// <summary>
        /// Negative additive term: a rate factor of 1 drops to 0.5.
        /// </summary>
        [Tunable, TunableComment("Range: Additive float multiplier.  Description:  Decreased rate of completing homework if the Sim has the Perfectionist trait.")]
        static float kPerfectionistTraitHomeworkRateMultiplier = -0.5f;

        /// <summary>
        /// 0.8 of normal pages per minute: 10 pages become 8.
        /// </summary>
        [Tunable, TunableComment("Range: Pages per minute.  Description:  Perfectionist trait Sims take longer to write novels and are slower at the pages per minute defined by this tunable.")]
        static float kPerfectionistTraitWritingPagesSlowerPerMinuteMultiplier = 0.8f;

        /// <summary>
        /// An int number of extra cutting board loops, 15.
        /// </summary>
        [Tunable, TunableComment("Range: Animation loops on the cutting board.  Description:  Perfectionist trait Sims take longer to prepare food and use an additional tunable number of chops on the cutting board.")]
        static int kPerfectionistTraitCuttingBoardLoops = 15;

        /// <summary>
        /// Int chance addition on a 0–100 scale: 40 points.
        /// </summary>
        [Tunable, TunableComment("Range: Int values below 100. Description: Increase in chance to paint a brilliant painting for sims with the Perfectionist trait.")]
        static int kPerfectionistTraitPaintingBrilliantChanceAdd = 40;

        /// <summary>
        /// Masterpiece counterpart, also 40.
        /// </summary>
        [Tunable, TunableComment("Range: Int values below 100. Description: Increase in chance to paint a masterpiece for sims with the Perfectionist trait.")]
        static int kPerfectionistTraitPaintingMasterpieceChanceAdd = 40;

        /// <summary>
        /// Minutes added to each painting stage, 15.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  Additional Sim minutes that a Perfectionist trait needs to paint for each stage of a painting.")]
        static int kPerfectionistTraitPaintingStageTime = 15;
        #endregion

        #region Photographers Eye
        /// <summary>
        /// Photography skill times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range Float above 1.0f, Sims with Photographers Eye learn the photography skill at an accerated rate defined by this tunable.")]
        static float kPhotographersEyeSkillMultiplier = 1.5f;

        /// <summary>
        /// Photo value times 1.3: 100 becomes 130.
        /// </summary>
        [Tunable, TunableComment("Multiplier to the value of pictures taken by a sim that has photographers eye.")]
        static float kPhotographersEyePhotographValueMultiplier = 1.3f;
        #endregion

        #region Pyromaniac
        /// <summary>
        /// Public; 0.5 splits inheritance evenly between the two traits.
        /// </summary>
        [Tunable, TunableComment("Range: Float under 1.0f.  Description:  Chance that a Sim will get the 'Pyromaniac' trait from a parent instead of 'Immune to Fire' trait.")]
        public static float PyromaniacTraitChanceForInheritance = 0.5f;

        /// <summary>
        /// Energy gain from flame fruit, 50.
        /// </summary>
        [Tunable, TunableComment("Range:  Motive gain.  Description:  Energy gain from a Pyromaniac Sim eating flame fruit.")]
        public static float PyromaniacTraitEnergyGainFromFlameFruit = 50.0f;

        /// <summary>
        /// Fun gain from flame fruit, 50.
        /// </summary>
        [Tunable, TunableComment("Range:  Motive gain.  Description:  Fun gain from a Pyromaniac Sim eating flame fruit.")]
        public static float PyromaniacTraitFunGainFromFlameFruit = 50.0f;

        /// <summary>
        /// One in two transmogrify attempts succeed.
        /// </summary>
        [Tunable, TunableComment("Range:  Float under 1.0f.  Description:  Chance that a 'Pyromaniac' Sim will successfully transmogrify a fruit into a flame fruit.")]
        public static float PyromaniacTraitChanceToTransmogrifyFlameFruit = .5f;

        /// <summary>
        /// Tile radius for choosing something to burn.
        /// </summary>
        [Tunable, TunableComment("Range:  Tiles.  Description:  Tiles away from current location that a Pyromaniac Sim considers burning something.")]
        public static float PyromaniacTraitBurnRadius = 10f;

        /// <summary>
        /// Doubles the cozy fire buff.
        /// </summary>
        [Tunable, TunableComment("Range:  Positive floats.  Description:  Multiplier that a Pyromaniac Sim gets for the cozy fire buff.")]
        public static float PyromaniacTraitCozyFireMoodMultiplier = 2f;
        #endregion

        #region Savvy Sculptor
        /// <summary>
        /// Public with no property; Sculpting skill times 1.2.
        /// </summary>
        [Tunable, TunableComment("Range Float above 1.0f, Sims with Savvy Sculptor learn the sculpting skill at an accerated rate defined by this tunable.")]
        public static float SavvySculptorSkillMultiplier = 1.2f;
        #endregion

        #region Schmoozer
        /// <summary>
        /// Triples liking from positive socials with coworkers or the boss.
        /// </summary>
        [Tunable, TunableComment("Range: Multipliers above 1.0f.  Description:  LTR Multiplier when a Schmoozer Sim engages in a positive social with a Coworker or Boss")]
        static float kSchmoozerTraitLTRMultiplierForCoworkers = 3f;

        /// <summary>
        /// Triples liking from career tones.
        /// </summary>
        [Tunable, TunableComment("Range:  Multipliers above 1.0f.  Description:  LTR Multiplier when a Schmoozer Sim engages in social career tones (Suck up to Boss, Hang With Coworkers)")]
        static float kSchmoozerTraitCareerToneMultiplier = 3f;

        /// <summary>
        /// Performance per hour at school: five hours add 25.
        /// </summary>
        [Tunable, TunableComment("Range: Performance bonus per hour.  Description:  Schmoozer trait Sims are supposed to get a performance bonus per hour while at school (defined by this tunable).")]
        static float kSchmoozerPerformanceBonusAtSchool = 5f;
        #endregion

        #region Shy
        /// <summary>
        /// 0.7 slows gain with non-friends: 10 becomes 7.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR gain rate between a Shy and anyone who is not at least a friend.")]
        static float kShyTraitLtrGainMultiplier = 0.7f;

        /// <summary>
        /// At 1.0 losses are unchanged.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR loss rate between a Shy and anyone who is not at least a friend.")]
        static float kShyTraitLtrLossMultiplier = 1.0f;
        #endregion

        #region Slob
        /// <summary>
        /// A fraction: 0.9 means nine baths or showers in ten leave a puddle.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  A 'Slob' trait Sim has a chance to add a puddle after bathing or showering.")]
        static float kSlobTraitChanceToLeavePuddle = 0.9f;

        /// <summary>
        /// 1 means every lick of spoiled food causes vomiting.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  A 'Slob' trait Sim has a chance of throwing up after licking spoiled food from a container.")]
        static float kSlobTraitChanceToThrowUpSpoiledFood = 1f;
        #endregion

        #region Snob
        /// <summary>
        /// Objects below 800 Simoleons trigger the snobby reaction.
        /// </summary>
        [Tunable, TunableComment("Range: Simoleons.  Description:  Minimum number of simoleons an object must be worth for a snob to not play a snobby reaction during the 'come and see'.")]
        static float kSnobTraitMinimumValueForApproval = 800f;

        /// <summary>
        /// Doubles both signs: +10 becomes +20 and -10 becomes -20.
        /// </summary>
        [Tunable, TunableComment("Range: Multiplier above 1.0f.  Description: Snob Sims get a multiplier on environment score (both positive and negative) which is this tunable.")]
        static float kSnobTraitEnvironmentScoreMultiplier = 2f;

        /// <summary>
        /// Int mood for New Stuff, 30.
        /// </summary>
        [Tunable, TunableComment("Range: Mood value.  Description:  Mood value for the 'New Stuff' buff when a Snob Sim gets it.")]
        static int kSnobTraitNewStuffMood = 30;

        /// <summary>
        /// Mirror bonus on a 0–100 environment scale, 20.
        /// </summary>
        [Tunable, TunableComment("Range: Float values between 0 - 100.  Description:  Additional environment score bonus that mirrors provide to Snob sims.")]
        static float kSnobTraitEnvironmentBonusForMirror = 20f;
        #endregion

        #region Vegetarian
        /// <summary>
        /// Half of meat meals bring nausea.
        /// </summary>
        [Tunable, TunableComment("Range:  Percentage chance below 1.0f.  Description:  Chance that a Vegetarian Sim will get Nauseous when eating meat.")]
        static float kVegetarianTraitChanceToGetNauseousWhenEatingMeat = 0.5f;
        #endregion

        #region Virtuoso
        /// <summary>
        /// Guitar skill times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  A 'Virtuoso' trait Sim gains skill in musical skills tunably faster (currently only Guitar).")]
        static float kVirtuosoTraitSimGuitarSkillMultiplier = 1.5f;

        /// <summary>
        /// Guitar earnings times 1.5: 100 becomes 150.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  A 'Virtuoso' trait Sim will earn cash and money at a tunably higher percentage when playing the Guitar.")]
        static float kVirtuosoTraitSimGuitarCashMultiplier = 1.5f;

        /// <summary>
        /// Public with no property; the Xylophone counterpart of the Artistic field.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If an 'Virtuoso' trait Sim is learning Xylophone Skill, they get this extra skill gain multiplier.  1.5f means 50% bonus.")]
        public static float VirtuosoTraitSimXylophoneSkillMultiplier = 1.5f;
        #endregion

        #region Workaholic
        /// <summary>
        /// Fun per hour on homework: 30 minutes add 10.
        /// </summary>
        [Tunable, TunableComment("Range: Fun per Sim hour.  Description:  Amount of fun per hour a Workaholic Trait Sim gets for working / copying / helping / being helped on homework.")]
        static float kWorkaholicTraitHomeworkFunPerHour = 20;

        /// <summary>
        /// Additive term on the homework rate, 1.
        /// </summary>
        [Tunable, TunableComment("Range: Additive float multiplier.  Description:  Increased rate of completing homework if the Sim has the Workaholic trait.")]
        static float kWorkaholicTraitHomeworkRateModifier = 1f;

        /// <summary>
        /// Applied to the tutored Sim's rate, so the tutee's own traits are not needed for the
        /// boost.
        /// </summary>
        [Tunable, TunableComment("Range: Additive float multiplier.  Description:  Increased rate of completing homework if the Sim is being tutored by a Workaholic trait Sim.")]
        static float kWorkaholicTraitTutorHomeworkRateModifier = 1f;
        #endregion

        #region Gatherer

        /// <summary>
        /// Default 1 on a 0–100 scale; a modifier on insect catching.
        /// </summary>
        [Tunable]
        [TunableComment("0 - 100% chance modifier to catch an insect if we have the Gatherer trait.")]
        static float kGathererTraitCatchInsectModifier = 1f;

        /// <summary>
        /// 1 on a 0–1 range.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 1  Description:  This is the percentage value increase for insects caught by a Gatherer sim")]
        static float kGathererTraitInsectValueModifier = 1f;

        /// <summary>
        /// A multiplier of 1 leaves seed quality unchanged; 10 gives perfect quality, per the note.
        /// </summary>
        [Tunable]
        [TunableComment("0 - x multiplier for seed quality with Gatherer trait. NOTE: 10.0 makes everything perfect quality. Probably keep this under 2.0")]
        static float kGathererTraitSeedQualityMultiplier = 1f;

        /// <summary>
        /// An int, 2 extra harvestables, granted only when kGathererTraitExtraHarvestablesChance
        /// succeeds.
        /// </summary>
        [Tunable]
        [TunableComment("0 - x number of extra harvestables with Gatherer trait.")]
        static int kGathererTraitNumberOfExtraHarvestables = 2;

        /// <summary>
        /// 0.3 chance of the extra harvestables.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 1  Description:  The chance that a Gatherer sim will receive extra harvestables")]
        static float kGathererTraitExtraHarvestablesChance = 0.3f;

        /// <summary>
        /// A multiplier of 10 on space rock results.
        /// </summary>
        [Tunable]
        [TunableComment("0 - x multiplier - Analyzing space rocks yields better with Gatherer Trait.")]
        static float kGathererTraitSpaceRocksAnalyzeBetter = 10;

        /// <summary>
        /// Adds 1 to the Werewolf Hunt object quality.
        /// </summary>
        [Tunable]
        [TunableComment("0 - x - added to quality value of object found in Werewolf Hunt with Gatherer Trait")]
        static int kGathererTraitWerewolfHuntObjectQualityModifier = 1;

        /// <summary>
        /// A multiplier of 1 leaves ingot value unchanged.
        /// </summary>
        [Tunable]
        [TunableComment("0 - x - multiplier for ingot value with Gatherer Trait")]
        static float kGathererTraitIngotQualityModifier = 1f;

        /// <summary>
        /// A multiplier of 1 leaves gem cut value unchanged.
        /// </summary>
        [Tunable]
        [TunableComment("0 - x - multiplier for gem cut value with Gatherer Trait")]
        static float kGathererTraitGemCutQualityModifier = 1f;

        /// <summary>
        /// A multiplier of 1 leaves spawn times unchanged for a Sim on a spawner's lot.
        /// </summary>
        [Tunable]
        [TunableComment("0 - x - multiplier to increase / decrease spawn times if Sim is on same lot of a spawner")]
        static float kGathererTraitSpawnModifier = 1f;
        #endregion

        #region Downloadable Traits-----------------------

        #region Attractive
        /// <summary>
        /// Starting liking, 25, for Sims whose gender preference matches.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats. Description: Initial relationship for sims with proper gender preference for sims with Attractive trait.")]
        static float kAttractiveInitialRelationship = 25f;
        #endregion

        #region Bookshop Bargainer
        /// <summary>
        /// Percentage points added to the book sale percent: 10% off becomes 35%.
        /// </summary>
        [Tunable, TunableComment("Range: Float values [0,100]. Description: Value added to sale percentage on books for Bookshop Bargainer sims.")]
        static float kBookshopBargainerSalePercentAdd = 25f;
        #endregion

        #region Extra Creative
        /// <summary>
        /// Int chance addition, same 40 as Perfectionist.
        /// </summary>
        [Tunable, TunableComment("Range: Int values below 100. Description: Increase in chance to paint a brilliant painting for sims with the Extra Creative trait.")]
        static int kExtraCreativeBrilliantChanceAdd = 40;
        /// <summary>
        /// Masterpiece counterpart, also 40.
        /// </summary>
        [Tunable, TunableComment("Range: Int values below 100. Description: Increase in chance to paint a masterpiece for sims with the Extra Creative trait.")]
        static int kExtraCreativeMasterpieceChanceAdd = 40;
        /// <summary>
        /// Painting value times 2.5: 200 becomes 500.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats. Description: Multipler applied to overall value of a painting if the painter has the Extra Creative trait.")]
        static float kExtraCreativeValueMultiplier = 2.5f;
        #endregion

        #region Fast Learner
        /// <summary>
        /// Added to normal gain: 1 plus 0.25 makes 1.25.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float values. Description: Additional skill gain modifier for sims with the Fast Learner trait.")]
        static float kFastLearnerSkillGainMod = 0.25f;
        #endregion

        #region Fast Metabolism
        /// <summary>
        /// Added to the body shape multiplier: 1 becomes 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float values. Description: Added to the body shape multiplier for sims with the Fast Metabolism trait.")]
        static float kFastMetabolismBodyShapeAdd = 0.5f;
        #endregion

        #region Fertility Treatment
        /// <summary>
        /// Public; on a 0–100 scale, added once per treated parent, so two treated parents add 20.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0-100  Description:  Additive chance provided by a fertility treatment.  If both sims have it this will be added to the base chance twice.")]
        public static float kFertilityBabyMakingChanceIncrease = 10f;

        /// <summary>
        /// Applied per treated parent: two give 3.5 × 3.5 = 12.25.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float above 1.0f. Description: Multiplier aplied per parent with fertility treatment to the chance of multiple babies post max cap.")]
        public static float kFertilityMultipleBabiesMultiplier = 3.5f;

        /// <summary>
        /// The litter counterpart, 10 per parent.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0-100  Description:  Additive chance provided by a fertility treatment.  If both sims have it this will be added to the base chance twice.")]
        public static float kFertilityLitterMakingChanceIncrease = 10f;

        /// <summary>
        /// Per parent: two give 1.5 × 1.5 = 2.25.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float 1.0-10.0. Description: Multiplier applied per parent with fertility treatment to the chance of multiple babies post max cap.")]
        public static float kFertilityLargeLitterMultiplier = 1.5f;
        #endregion

        #region Haggler
        /// <summary>
        /// Percentage points added on all store items: 10% off becomes 35%.
        /// </summary>
        [Tunable, TunableComment("Range: Float values [0,100]. Description: Value added to sale percentage for all store items for Haggler sims.")]
        static float kHagglerSalePercentAdd = 25f;
        #endregion

        #region Hardly Hungry:
        /// <summary>
        /// Hunger decays at a quarter of the normal rate.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f. Description: If the sim purchases the Hardly Hungry trait, Hunger decays more slowy.")]
        static float kHardlyHungryHungerDecayMultiplier = 0.25f;

        /// <summary>
        /// Vampire thirst decays at half the normal rate.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f. Description: If a vampire sim purchases the Hardly Hungry trait, thirst decays more slowy.")]
        static float kHardlyHungryVampireThirstDecayMultiplier = 0.5f;
        #endregion

        #region High Roller
        /// <summary>
        /// Royalty checks times 1.25: 400 becomes 500.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: Multiplier applied to royalty check amounts for sims with the Multi-Tasker trait.")]
        static float kHighRollerRoyaltyMultiplier = 1.25f;
        #endregion

        #region Legendary Host:
        /// <summary>
        /// Floor for liking gain at a Legendary Host's party, 15.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float value. Description: The minimum amount of liking update guests will get at a party thrown by a Legendary Host.")]
        static float kLegendaryHostMinLikingValue = 15f;
        #endregion

        #region Multi-Tasker:
        /// <summary>
        /// Added to work performance change, 5.
        /// </summary>
        [Tunable, TunableComment("Range: Positive values. Description: Flat value added to work performance change for sims with the Multi-Tasker trait.")]
        static float kMultiTaskerWorkPerformanceAdd = 5f;

        /// <summary>
        /// Homework rate times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: Multiplier applied to homework rate for sims with the Multi-Tasker trait.")]
        static float kMultiTaskerHomeworkTimeMultiplier = 1.5f;
        #endregion

        #region Observant:
        /// <summary>
        /// Int cap of 3 learned traits.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive int.  Description:  Max number of traits for an observant sim to learn.")]
        static int kObservantNumTraitsToLearn = 3;
        #endregion

        #region Office Hero:
        /// <summary>
        /// Coworker liking gain times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float above 1.0f. Description: Multiplier applied to relationship gain for Office Hero sims in the Hang With Coworkers Tone and whenever relationship is changed with a coworker.")]
        static float kOfficeHeroRelationshipMultiplier = 1.5f;

        /// <summary>
        /// Coworker liking loss halved.
        /// </summary>
        [Tunable, TunableComment("Range: Float below 1.0f. Description: Multiplier applied to relationship loss for Office Hero sims whenever relationship is changed with a coworker.")]
        static float kOfficeHeroRelationshipMultiplierLoss = 0.5f;
        #endregion

        #region Opportunistic:
        /// <summary>
        /// Int, doubles opportunity rewards.
        /// </summary>
        [Tunable, TunableComment("Range: Positive int. Description: Multiplier applied to opportunity rewards for Opportunistic sims.")]
        static int kOpportunisticRewardMultiplier = 2;
        #endregion

        #region Perma-Clean:
        /// <summary>
        /// Hygiene decays at a quarter of the normal rate.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f. Description: If the sim purchases the Perman Clean trait, Hygiene decays more slowly.")]
        static float kPermaCleanHygieneDecayMultiplier = 0.25f;
        #endregion

        #region Speedy Cleaner:
        /// <summary>
        /// Cleaning rate doubled: a 20-minute clean takes 10.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: Multiplier applied to cleaning rate for sims with the Speedy Cleaner trait.")]
        static float kSpeedyCleanerCleanTimeMultiplier = 2f;
        #endregion

        #region Super-Green Thumb:
        /// <summary>
        /// Plant quality times 1.45.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: Multiplier applied to plant quality value for Super-Green Thumb sims.")]
        static float kSuperGreenThumbPlantQualityMultiplier = 1.45f;
        #endregion

        #region Vacationer:
        /// <summary>
        /// Missed-work penalty halved: -20 becomes -10.
        /// </summary>
        [Tunable, TunableComment("Range: Float below 1.0f. Description: Multiplier applied to regular missing work performance penalty for Vacationer sims.")]
        static float kVacationerMissingWorkPerformanceMultiplier = 0.5f;
        #endregion

        #endregion

        #region Young Adult Quirks

        /// <summary>
        /// Stacks with the bed's own gain: a bed factor of 1.2 gives 1.2 × 1.5 = 1.8.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 1.0. This is a multiplier applied to energy gain while sleeping. Note that we multiply this with any existing gain from whatever bed the sim is sleeping on.")]
        static float kMeditativeTranceSleepEnergyGainMultiplier = 1.5f;

        /// <summary>
        /// Fun gain times 1.25.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 1.0. This is a multiplier applied to fun for sims with the Carefree trait.")]
        static float kCarefreeFunGainMultiplier = 1.25f;

        /// <summary>
        /// Adds 3 days to the maximum vacation stay.
        /// </summary>
        [Tunable, TunableComment("Range: Int > 0. Number of days to increase max vacation stay for sims with the PreparedTraveler trait.")]
        static int kPreparedTravelerDurationIncrease = 3;

        /// <summary>
        /// Trip cost times 0.75: 1000 becomes 750.
        /// </summary>
        [Tunable, TunableComment("Range: Float < 1. Multiplier applied to cost of trip for sims with the Jetsetter trait.")]
        static float kJetsetterCostMultiplier = 0.75f;

        /// <summary>
        /// Applied to treasure value, probability or count, per the note, 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 1. Multiplier applied to value/probability/number of treasures collected by sim with LearnedRelicHunter trait.")]
        static float kLearnedRelicHunterTreasureValueMultiplier = 1.5f;

        /// <summary>
        /// Array listing the gem types that get the boost; the property returns this array itself.
        /// </summary>
        [Tunable, TunableComment("Gem Types that will get a probability boost for sims with the LearnedRelicHunter trait.")]
        static RockGemMetal[] kLearnedRelicHunterValuableGems = new RockGemMetal[] { RockGemMetal.Aqua, RockGemMetal.Smoky };

        /// <summary>
        /// Metal types that get the boost.
        /// </summary>
        [Tunable, TunableComment("Metal Types that will get a probability boost for sims with the LearnedRelicHunter trait.")]
        static RockGemMetal[] kLearnedRelicHunterValuableMetals = new RockGemMetal[] { RockGemMetal.Plutonium, RockGemMetal.Soulpeace};

        /// <summary>
        /// Plant rarities that get the boost.
        /// </summary>
        [Tunable, TunableComment("Plant rarities that will get a probability boost for sims with the LearnedRelicHunter trait.")]
        static Sims3.Gameplay.Objects.Gardening.PlantRarity[] kLearnedRelicHunterValuableRarities = new Objects.Gardening.PlantRarity[] { Objects.Gardening.PlantRarity.Uncommon, Objects.Gardening.PlantRarity.Special };

        /// <summary>
        /// Collectable relic types that get the boost.
        /// </summary>
        [Tunable, TunableComment("Collectible Relic Types that will get a probability boost for sims with the LearnedRelicHunter trait.")]
        static CollectableRelicType[] kLearnedRelicHunterValuableCollectableRelics = new CollectableRelicType[] { CollectableRelicType.DangerousCreatures, CollectableRelicType.GoldFigurines };

        /// <summary>
        /// Specific named relics that get the boost.
        /// </summary>
        [Tunable, TunableComment("Specific Collectible Relic that will get a probability boost for sims with the LearnedRelicHunter trait.")]
        static CollectableRelicGuid[] kLearnedRelicHunterValuableNamedCollectableRelics = new CollectableRelicGuid[] { CollectableRelicGuid.CanopicJarB, CollectableRelicGuid.Dragon };

        /// <summary>
        /// Keystones are matched by these name strings.
        /// </summary>
        [Tunable, TunableComment("Keystone names or types that will get a probability boost for sims with the LearnedRelicHunter trait.")]
        static string[] kLearnedRelicHunterValuableKeystones = new string[] { "Crescent", "Star" };

        /// <summary>
        /// Coin pile sizes that get the boost.
        /// </summary>
        [Tunable, TunableComment("Ancient coin pile sizes that will get a probability boost for sims with the LearnedRelicHunter trait.")]
        static PileTuningSizes[] kLearnedRelicHunterValuableCoinPileSizes = new PileTuningSizes[] { PileTuningSizes.kVeryLargeSize, PileTuningSizes.kLargeSize };

        #region Entrepreneurial Mind
        /// <summary>
        /// XP times 1.25 in self-employed active careers.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Multiplier applied to all XP gained in Active careers in which you work for yourself.")]
        static float kEntrepreneurialMindXPMultiplier = 1.25f;
        #endregion

        #region Careful Crafter
        /// <summary>
        /// Sculpture value times 1.25.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Multiplier applied to the value of items made via sculpting.")]
        static float kCarefulCrafterSculptureValueMultiplier = 1.25f;
        /// <summary>
        /// Invention value times 1.25.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Multiplier applied to the value of items made via inventing.")]
        static float kCarefulCrafterInventionValueMultiplier = 1.25f;
        #endregion

        #region Efficient Builder
        /// <summary>
        /// Negative additive term: a scrap cost factor of 1 drops to 0.75.
        /// </summary>
        [Tunable, TunableComment("Range: Float < 0. Additive Multiplier applied to the scrap cost of items made via inventing")]
        static float kEfficientBuilderScrapCostMultiplier = -0.25f;
        #endregion

        #region Suave Seller
        /// <summary>
        /// Sale price times 1.2 at regular stores.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Multiplier applied the price you can sell items at a regular store.")]
        static float kSuaveSellerSellMultiplierStore = 1.2f;
        /// <summary>
        /// Sale price times 1.2 at consignment stores.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Multiplier applied the price you can sell items at a consignment store.")]
        static float kSuaveSellerSellMultiplierConsignment = 1.2f;
        #endregion

        #region Career Booster
        /// <summary>
        /// Active career cash times 1.2.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Multiplier applied to the stipend or job completion cash of active careers.")]
        static float kCareerBoosterCashMultiplier = 1.2f;
        #endregion

        #region Watering Hole Regular
        /// <summary>
        /// Food and drink prices times 0.3: 100 becomes 30.
        /// </summary>
        [Tunable, TunableComment("Range: Float 0-1. Description: Watering Hole Regular trait - Multiplier for food and drink prices.")]
        static float kWateringHoleRegularPriceMultiplier = 0.30f;
        #endregion

        #region Better Bartender
        /// <summary>
        /// Int, adds 2 to drink quality.
        /// </summary>
        [Tunable, TunableComment("Range: Int 0+  Description: Better Bartender: Quality boost on crafted drinks.")]
        static int kBetterBartenderQualityBoostOnCraftedDrinks = 2;
        #endregion

        #region The Hustler
        /// <summary>
        /// Public with no property; a dartboard value on a 0–100 scale, 15.
        /// </summary>
        [Tunable, TunableComment("Range: Float 0-100.0  Description: The Hustler: Dartboard - ")]
        public static float kTheHustlerDartboardBonus = 15.0f;

        /// <summary>
        /// Each hustler on the scored-on team gets one 0.5 roll; two independent rolls flip the
        /// point with a chance of 1 − 0.25 = 0.75.
        /// </summary>
        [Tunable, TunableComment("Range: Float 0~1  Description: The Hustler: Foosball - who scores is based on foosball skill difference. If a hustler is scored on, there is this chance of flipping the score onto the opponents. Two hustlers on a team gives two chances to flip the point onto the opponents. Opposing hustlers cancel out point flip attempts.")]
        static float kTheHustlerFoosballOverturnPointChance = 0.5f;

        /// <summary>
        /// Public and also exposed by a property, so both hold the same array. Entries map in order
        /// to Great, Good, Horrible and Miss, and the four sum to 100.
        /// </summary>
        [Tunable, TunableComment("Range: Float 0~1  Description: The Hustler: Shuffleboard - Probability distribution for getting Great, Good, Horrible, and Miss. This overrides skill-based results for the Hustler.")]
        public static float[] kTheHustlerShuffleboardProbabilityDistribution = new float[] { 66f, 20f, 9f, 5f };
        #endregion

        #region Excellent Groupie
        /// <summary>
        /// Negative, so the max motive for an unhappy exit drops by 10.
        /// </summary>
        [Tunable, TunableComment("Range: Float -100 to 0  Description: Excellent Groupie: Augments the Max Motive for Unhappy Exit by this much. Should be negative, to lower the amount.")]
        static float kExcellentGroupieMaxMotiveForUnhappyExitModifier = -10.0f;

        /// <summary>
        /// Drops the min mood for an unhappy exit by 10.
        /// </summary>
        [Tunable, TunableComment("Range: Float -100 to 0  Description: Excellent Groupie: Augments the Min Mood for Unhappy Exit by this much. Should be negative, to lower the amount.")]
        static float kExcellentGroupieMinMoodForUnhappyExitModifier = -10.0f;

        /// <summary>
        /// Drops the min mood for a happy exit by 10.
        /// </summary>
        [Tunable, TunableComment("Range: Float -100 to 0  Description: Excellent Groupie: Augments the Min Mood for Happy Exit by this much. Should be negative, to lower the amount.")]
        static float kExcellentGroupieMinMoodForHappyExitModifier = -10.0f;
        #endregion

        #region Equine Zen
        /// <summary>
        /// Public; exercise refill times 1.3.
        /// </summary>
        [Tunable, TunableComment("Equine Zen: Amount having trait affects refill of exercise motive")]
        public static float EquineZenMultiplier = 1.3f;
        #endregion
        #endregion

        #region Desert Pony
        /// <summary>
        /// Public; horse thirst decays at a quarter of the normal rate.
        /// </summary>
        [Tunable, TunableComment("Desert Pony: Multiplier on decay amount for horseThirst (0.1 -1.0 to make decay slower)")]
        public static float kDesertPonyHorseThirstMultiplier = 0.25f;
        #endregion

        #region Mogul

        /// <summary>
        /// Public; applied to positive resort income only: 1000 becomes 2250.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive Floats  Description:  All (positive) income from resorts will be multiplied by this value.")]
        public static float kMogulIncomeMultiplier = 2.25f;
        #endregion

        #region Release the Kraken
        /// <summary>
        /// Public; a 12-hour cooldown.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Positive Floats  Description:  The number of hours that the Release The Kraken interaction will be on cooldown after using it.")]
        public static float kKrakenReleaseCooldownHours = 12f;
        #endregion

        #region Lungs Of Steel
        /// <summary>
        /// Public int, applied after skill and trait modifiers: 30 seconds become 300.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  1+  Description:  For the Breath Holding Contest. This multiplier is applied to the time a sim with Lungs of Steel will spend underwater (after applying skill and trait modifiers)")]
        public static int kBreathHoldingContestMultiplier = 10;
        #endregion

        #region Neat
        /// <summary>
        /// Fun delta while cleaning, 2.
        /// </summary>
        [Tunable, TunableComment("Fun motive delta while cleaning for neat sims.")]
        static float kNeatCleaningFun = 2;
        #endregion

        #region Cultural Trait Tuning
        /// <summary>
        /// Public; 0.7 chance of inheriting a culture trait.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float under 1.0f.  Description:  Chance that a Sim will get a culture trait from a parent.")]
        public static float CultureTypeTraitChanceForInheritance = 0.7f;
        #endregion

        #region
        /// <summary>
        /// Public; the base chance of 0.5, below the Hotheaded 0.6 and Mean Spirited 0.7.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0.0 - 1.0  Description:  The chance Sims will react to danger in tombs")]
        public static float kNormalReactToDangerChance = 0.5f;
        #endregion

        #region Born Salesman
        /// <summary>
        /// Public; reputation from sales times 1.15.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The reputation gain multiplier for Sims with the born salesman trait on sales")]
        public static float BornSalesmanReputationOnSaleBonusMultiplier = 1.15f;

        /// <summary>
        /// Public; a separate 1.2 from the Suave Seller field.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Multiplier applied to the price you sell items at a consignment store with the Born Salesman trait.")]
        public static float BornSalesmanSellMultiplierConsignment = 1.2f;

        /// <summary>
        /// Quality below 0.5 gets no positive feedback.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The minimum quality necessary to receive positive feedback for a Born Salesman")]
        public static float BornSalesmanQualityMinimumThresholdForPositiveFeedback = 0.5f;

        /// <summary>
        /// 0.08 at the minimum quality.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The chance of getting a positive feedback at the minimum quality required for a Born Salesman")]
        public static float BornSalesmanQualityMinimumChanceOfPositiveFeedback = 0.08f;

        /// <summary>
        /// 0.3 at maximum quality, the top end of the feedback chance range.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The chance of getting a positive feedback at the maximum quality level for a Born Salesman")]
        public static float BornSalesmanQualityMaximumChanceOfPositiveFeedback = 0.3f;
        #endregion

        #region Eccentric
        /// <summary>
        /// Public; Inventing skill times 1.2.
        /// </summary>
        [Tunable, TunableComment("Range Float above 1.0f, Sims with eccentric trait learn the inventing skill at an accerated rate defined by this tunable.")]
        public static float EccentricSkillMultiplier = 1.2f;
        #endregion

        #region Dramatic
        /// <summary>
        /// Public; 0.6 chance of crying at level-up.
        /// </summary>
        [Tunable, TunableComment("Chance to cry when leveling up in their career")]
        public static float DramaticChanceToCryOnLevelUp = .6f;

        /// <summary>
        /// Lower bound, 10, of the fake passout time.
        /// </summary>
        [Tunable, TunableComment("Min passout time when faking it")]
        public static float DramaticMinFakePassout = 10f;

        /// <summary>
        /// Upper bound, 30; must stay at or above the minimum.
        /// </summary>
        [Tunable, TunableComment("Max passout time when faking it")]
        public static float DramaticMaxFakePassout = 30f;
        #endregion

        #region Next Big Thing
        /// <summary>
        /// Public; as a percent increase, pay of 200 becomes 300.
        /// </summary>
        [Tunable, TunableComment("Range:  under 1.0f  Description:  Percent increase of being paid for gig")]
        public static float kNextBigThingIncreasePercentOfPay = .5f;

        /// <summary>
        /// Celebrity points rise by half.
        /// </summary>
        [Tunable, TunableComment("Range:  under 1.0f  Description:  Percent increase of celeb point for gig")]
        public static float kNextBigThingIncreasePercentOfCelebPoints = .5f;
        #endregion

        #region Nurturing
        /// <summary>
        /// Public; liking gain times 1.5 when either Sim is Nurturing.
        /// </summary>
        [Tunable, TunableComment("Range:  over 1.0f  Description:  Percent increase of LTR value increase when one of the sims has nurturing trait")]
        public static float kNurturingTraitLtrGainMultiplier = 1.5f;

        /// <summary>
        /// Tantrum chance times 0.25: 40% becomes 10%.
        /// </summary>
        [Tunable, TunableComment("Range: Float >= 0f. Multiplier for the chance to throw tantrums when scolded by someone with the nurturing trait.")]
        public static float kNurturingTantrumChanceMultiplier = 0.25f;
        #endregion

        #region Rebellious
        /// <summary>
        /// Performance bonus in the three careers listed in the note, 5.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description:  Rebellious Sims get a performance bonus in the Criminal, Film and Music careers.")]
        static float kRebelliousSimPerformanceBonus = 5f;
        #endregion 

        #region Pets
        #region Pet Lazy
        /// <summary>
        /// Energy decays 25% faster.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats above 1.0. Description: Lazy pets get tired more quickly. 1.25 means they'll lose energy 25% faster.")]
        static float kLazyPetEnergyDecayMultiplier = 1.25f;

        /// <summary>
        /// Racing skill at 0.6: 10 becomes 6.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float values below 1.0f. Description: A Lazy pet gains skill in Racing at this tunable percentage rate. e.g. 0.6f means 60% normal speed.")]
        static float kLazyPetRacingSkillMultiplier = 0.6f;

        /// <summary>
        /// Public; doubles the pet Comfy buff.
        /// </summary>
        [Tunable, TunableComment("Range:  Positive floats above 1.0f.  Description:  Multiplier for Pet version of Comfy buff effect for pets with Lazy Pet trait.")]
        public static float kLazyPetTraitComfyBuffMultiplier = 2f;
        #endregion

        #region Pet Adventurous
        /// <summary>
        /// Halves random startle advertising.
        /// </summary>
        [Tunable, TunableComment("Range: Positive Floats < 1.0. Description: Adventurous pets are less likely to startle randomly. This is a multiplier on the autonomy advertising for the random pet startle interaction.")]
        static float kAdventurousPetRandomStartleScoringMultiplier = 0.5f;
        #endregion

        #region Pet Aggressive
        /// <summary>
        /// Aggressive counterpart, also 0.5.
        /// </summary>
        [Tunable, TunableComment("Range: Positive Floats < 1.0. Description: Aggressive pets are less likely to startle randomly. This is a multiplier on the autonomy advertising for the random pet startle interaction.")]
        static float kAggressivePetRandomStartleScoringMultiplier = 0.5f;
        #endregion

        #region Pet Agile
        /// <summary>
        /// Exercise decays 25% faster.
        /// </summary>
        [Tunable, TunableComment("Range: Floats above 1.0. Description: Agile pets need to exercise more often. 1.25 means they'll lose the exercise motive 25% faster.")]
        static float kAgilePetExerciseDecayMultiplier = 1.25f;

        /// <summary>
        /// Jumping skill times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Floats above 1.0. Description: Agile pets gain skill in Jumping at this tunable percentage rate. e.g. 1.5f means 150% normal speed.")]
        static float kAgilePetJumpingSkillMultiplier = 1.5f;
        #endregion

        #region Pet Brave
        /// <summary>
        /// Applies only when both human and pet are Brave, per the note; 1.3.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR gain rate between a human with the brave trait and pet with the brave trait.")]
        static float kBravePetTraitLtrGainMultiplier = 1.3f;

        /// <summary>
        /// Spooked lasts 60% of its normal time.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: Multiplier for shortening the buff timer for the Spooked buff when the pet has this trait. e.g. 0.6 lasts 60% of the normal time.")]
        static float kBravePetTraitSpookedTimerMultiplier = 0.6f;

        /// <summary>
        /// Panicked lasts 60% of its normal time.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: Multiplier for shortening the buff timer for the Panicked buff when the pet has this trait. e.g. 0.6 lasts 60% of the normal time.")]
        static float kBravePetTraitPanickedTimerMultiplier = 0.6f;
        #endregion

        #region Pet Clueless
        /// <summary>
        /// Applies when the human has Absent-Minded or Easily Impressed, per the note; 1.3.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR gain rate between a human with either the Absent-Minded or Easily Impressed traits and a pet with the Clueless Pet trait.")]
        static float kCluelessPetTraitLtrGainMultiplier = 1.3f;

        /// <summary>
        /// Idle Start, 10 minutes.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'Clueless Pet' trait Sim will pause and do an idle.  The time is randomly chosen from a range beginning with this tunable and ending with the 'frequencyEnd' tunable.")]
        static int kCluelessPetTraitSimIdleFrequencyStart = 10;

        /// <summary>
        /// Idle End, 30; must stay at or above Start.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'Clueless Pet' trait Sim will pause and do an idle.")]
        static int kCluelessPetTraitSimIdleFrequencyEnd = 30;
        #endregion

        #region Pet Fast
        /// <summary>
        /// Exercise decays 25% faster.
        /// </summary>
        [Tunable, TunableComment("Range: Floats above 1.0. Description: Fast pets need to exercise more often. 1.25 means they'll lose the exercise motive 25% faster.")]
        static float kFastPetExerciseDecayMultiplier = 1.25f;

        /// <summary>
        /// Racing skill times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Floats above 1.0. Description: Fast pets gain skill in Racing at this tunable percentage rate. e.g. 1.5f means 150% normal speed.")]
        static float kFastPetRacingSkillMultiplier = 1.5f;
        #endregion

        #region Pet Friendly
        /// <summary>
        /// Pet-to-pet liking gain times 1.3.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR gain rate between pets when a pet with the Friendly Pet trait is involved.")]
        static float kFriendlyPetTraitOtherPetsLtrGainMultiplier = 1.3f;

        /// <summary>
        /// Pet-to-human liking gain times 1.5, higher than the pet-to-pet value.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR gain rate between a pet and a human when the pet has the Friendly Pet trait.")]
        static float kFriendlyPetTraitWithHumansLtrGainMultiplier = 1.5f;
        #endregion

        #region Pet Hates Jumping
        /// <summary>
        /// 0.8 slows exercise decay.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats above 1.0. Description: Horse with hates jumping trait decay exercise slower. 1.25 means they'll lose energy 25% faster.")]
        static float kHatesJumpingExerciseDecayMultiplier = 0.8f;

        /// <summary>
        /// Jumping skill at 0.6.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float values below 1.0f. Description: Horse with hates jumping trait gains skill in Jumping at this tunable percentage rate. e.g. 0.6f means 60% normal speed.")]
        static float kHatesJumpingSkillMultiplier = 0.6f;
        #endregion

        #region Hunter Pet Trait
        /// <summary>
        /// Cat Hunting skill times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: Cats with the Hunter trait get a skill gain multiplier for the CatHunting skill. e.g. 1.5 means 50% faster.")]
        static float kHunterPetTraitCatHuntingSkillMultiplier = 1.5f;

        /// <summary>
        /// Dog Hunting skill times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: Dogs with the Hunter trait get a skill gain multiplier for the DogHunting skill. e.g. 1.5 means 50% faster.")]
        static float kHunterPetTraitDogHuntingSkillMultiplier = 1.5f;
        #endregion

        #region Nervous Pet
        /// <summary>
        /// Applies with a Neurotic human, 1.3.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR gain rate between a human with the neurotic trait and pet with the nervousPet trait.")]
        static float kNervousPetTraitLtrGainMultiplier = 1.3f;

        /// <summary>
        /// Idle Start, 10.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'NervousPet' trait Sim will pause and do an idle.  The time is randomly chosen from a range beginning with this tunable and ending with the 'frequencyEnd' tunable.")]
        static int kNervousPetTraitSimIdleFrequencyStart = 10;

        /// <summary>
        /// Idle End, 30.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently an 'NervousPet' trait Sim will pause and do an idle.")]
        static int kNervousPetTraitSimIdleFrequencyEnd = 30;
        #endregion

        #region Pet Genius
        /// <summary>
        /// Applies with a Mean or Evil human, 1.3.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR gain rate between a human with either the Mean or Evil traits and a pet with the Genius Pet trait.")]
        static float kGeniusPetTraitLtrGainMultiplier = 1.3f;

        /// <summary>
        /// Added to normal gain: 1.25 times.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Description: Additional skill gain modifier for dogs with the Genius Pet trait. 0.25 means 25% faster")]
        static float kGeniusPetSkillGainMod = 0.25f;

        /// <summary>
        /// Super Smart counterpart, also 0.25.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Description: Additional skill gain modifier for dogs with the Super Smart Pet trait. 0.25 means 25% faster")]
        static float kSuperSmartPetSkillGainMod = 0.25f;

        /// <summary>
        /// Science gain plus 0.15, for Sims.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Description: Additional science skill gain modifier for Sims with the Socially Awkward trait. 0.15 means 15% faster")]
        static float kSociallyAwkwardScienceSkillGainMod = 0.15f;
        #endregion

        #region Pet Gentle
        /// <summary>
        /// Applies with a Good or Friendly human, 1.3.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR gain rate between a human with the Good or Friendly traits and pet with the GentlePet trait.")]
        static float kGentlePetTraitLtrGainMultiplier = 1.3f;
        #endregion

        #region Pet Hyper
        /// <summary>
        /// Energy decays at 0.75 of its normal rate.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats above 1.0. Description: Hyper pets lose energy at a slower rate. 0.75 means they'll lose energy 25% slower.")]
        static float kHyperPetEnergyDecayMultiplier = 0.75f;

        /// <summary>
        /// Sleep energy gain times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats above 1.0. Description: This is a multiplier applied to energy gain while sleeping or napping. e.g. 1.5 will cause the pet to gain energy 50% faster.")]
        static float kHyperPetTraitSleepEnergyGainMultiplier = 1.5f;
        #endregion

        #region Pet Independent
        /// <summary>
        /// Social decays at 0.75 of its normal rate.
        /// </summary>
        [Tunable, TunableComment("Range: Positive Floats < 1.0. Description: Independent pets need to socialize less often. 0.75 means their social motive will decay 75% of the normal rate.")]
        static float kIndependentPetSocialDecayMultiplier = 0.75f;

        /// <summary>
        /// Fun from the named solo interactions times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: Independent pets enjoy certain solo interactions more. Dog: Chase Ball, Cat: Stalk Toy and Hunt. 1.5 means 150% of the normal fun gain.")]
        static float kIndependentPetTraitFunMultiplier = 1.5f;

        /// <summary>
        /// Halves social advertising.
        /// </summary>
        [Tunable, TunableComment("Range: Positive Floats < 1.0. Description: Social advertising penalty for pets with the Independent Pet trait.")]
        static float kIndependentPetTraitSocialAdvertisingMultiplier = 0.5f;
        #endregion

        #region Pet Loyal (Dog Only)
        /// <summary>
        /// Liking gain times 1.3.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR gain rate when a dog with the LoyalPet trait is involved.")]
        static float kLoyalDogTraitLtrGainMultiplier = 1.3f;

        /// <summary>
        /// Check interval in Sim minutes, 30.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: How often (in sim minutes) a dog with the LoyalPet trait that is laying down will check to see if it its favorite human is in another room, to get up and lay down there instead.")]
        static float kLoyalDogLayDownTimer = 30f;

        /// <summary>
        /// Six times the laydown scoring when the favorite Sim is in the same room.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 1.0. Description: Scoring multiplier used by Loyal Trait dogs for the laydown interactions (lay down, sleep, nap) when their favorite sim is in the same room.")]
        static float kLoyalDogLayDownNearFavoriteSimScoringMultiplier = 6f;

        /// <summary>
        /// Scoring multiplier for following, 3.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 1.0. Description: ")]
        static float kLoyalDogPetFollowScoringMultiplier = 3f;

        /// <summary>
        /// Triples advertising for objects in the favorite Sim's room, and only when both are on
        /// the same lot.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Description: For dogs that has the Loyal Pet trait - Multiplier for interactions on objects in the same room as the Sim with the best relationship with the dog. Only works if both are on same lot.")]
        static float kLoyalDogTraitAdvertisingMultiplier = 3f;

        /// <summary>
        /// Added to skill gain, 0.25.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Description: Additional skill gain modifier for dogs with the Loyal Pet trait.")]
        static float kLoyalDogSkillGainMod = 0.25f;

        /// <summary>
        /// Five times the advertising for interactions involving the favorite Sim.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Description: For dogs that has the Loyal Pet trait - Multiplier for interactions/socials involving their favorite sim.")]
        static float kLoyalDogTraitAdvertisingMultiplierForFavoriteSim = 5f;
        #endregion

        #region Pet Ornery
        /// <summary>
        /// Applies with a Mean or Evil human, 1.3.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR gain rate between a human with either the Mean or Evil traits and a pet with the Ornery Pet trait.")]
        static float kOrneryPetTraitLtrGainMultiplier = 1.3f;
        #endregion

        #region Pet Playful
        /// <summary>
        /// Fun decays 25% faster.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Floats above 1.0. Description: Playful pets need to have fun more often. 1.25 means they'll lose the fun motive 25% faster.")]
        static float kPlayfulPetFunDecayMultiplier = 1.25f;

        /// <summary>
        /// Horse social decays 25% faster.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Floats above 1.0. Description: Playful horses need to socialized more often. 1.25 means they'll lose the social motive 25% faster.")]
        static float kPlayfulHorseSocialDecayMultiplier = 1.25f;

        /// <summary>
        /// Horse exercise decays 25% faster.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Floats above 1.0. Description: Playful horses need to exercise more often. 1.25 means they'll lose the exercise motive 25% faster.")]
        static float kPlayfulHorseExerciseDecayMultiplier = 1.25f;

        /// <summary>
        /// Applies to both the pet and any interacting Sim: 10 fun becomes 15 for each.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f. Description: Multiplier to fun gain when a pet has the Playful Pet trait. This applies to the pet as well as the Sim interacting with the pet (if there is one).")]
        static float kPlayfulPetFunMultiplier = 1.5f;
        #endregion

        #region Pet Proud
        /// <summary>
        /// Triples groom-self scoring once hygiene is below kProudCatHygieneMotiveThreshold.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float > 1.0. Description: Autonomy score multiplier applied to Proud trait cats when their hygiene drops below the kProudCatHygieneMotiveThreshold value.")]
        static float kProudCatGroomSelfScoringMultiplier = 3f;

        /// <summary>
        /// At 50, hygiene of 49 gets the multiplier and 50 does not.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float < 100.0. Description: Motive threshhold below which the kProudCatGroomSelfScoringMultiplier is applied to the groom self autonomy score.")]
        static float kProudCatHygieneMotiveThreshold = 50.0f;

        /// <summary>
        /// Replaces the Smelly Pet value, -20.
        /// </summary>
        [Tunable, TunableComment("Range: Negative integer > -100. Description: Replaces the spreadsheet effect value of the Smelly Pet buff on a Proud Trait dog.")]
        static int kProudDogSmellyPetBuffEffectValue = -20;
        #endregion

        #region Pet Piggy
        /// <summary>
        /// Hunger decays 25% faster.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats above 1.0. Description: Piggy pets lose energy at a slower rate. 1.25 means they'll lose hunger 25% faster.")]
        static float kPiggyPetHungerDecayMultiplier = 1.25f;

        /// <summary>
        /// Replaces the Smelly Pet value with a positive 20.
        /// </summary>
        [Tunable, TunableComment("Range: Positive integer <= 100. Description: Replaces the spreadsheet effect value of the Smelly Pet buff on a Piggy Trait dog or horse.")]
        static int kPiggyPetSmellyPetBuffEffectValue = 20;
        #endregion

        #region Pet Shy
        /// <summary>
        /// Doubles random startle advertising.
        /// </summary>
        [Tunable, TunableComment("Range: Positive Floats > 1.0. Description: Shy pets are more likely to startle randomly. This is a multiplier on the autonomy advertising for the random pet startle interaction.")]
        static float kShyPetRandomStartleScoringMultiplier = 2f;

        /// <summary>
        /// Social advertising at 0.1 of normal.
        /// </summary>
        [Tunable, TunableComment("Range: Positive Floats < 1.0. Description: Social advertising penalty for pets with the Shy Pet trait.")]
        static float kShyPetTraitSocialAdvertisingMultiplier = 0.1f;

        /// <summary>
        /// Triples social advertising toward the favorite human.
        /// </summary>
        [Tunable, TunableComment("Range: Positive Floats > 1.0. Description: Social advertising bonus for pets with the Shy Pet trait when socializing with their favorite human (BFF or highest liking).")]
        static float kShyPetTraitSocialAdvertisingMultiplierForFavoriteHuman = 3f;

        /// <summary>
        /// Fun times 1.5, only with the favorite Sim.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f. Description: Multiplier to fun gain when a pet has the Shy Pet trait. Only applies if interacting with favorite sim.")]
        static float kShyPetFunMultiplier = 1.5f;

        /// <summary>
        /// Social times 1.5, only with the favorite Sim.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f. Description: Multiplier to social gain when a pet has the Shy Pet trait. Only applies if interacting with favorite sim.")]
        static float kShyPetSocialMultiplier = 1.5f;

        /// <summary>
        /// Skill gain modifier with the favorite Sim, 1.25.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 0. Description: Additional skill gain modifier for pets with the Shy Pet trait when interacting with their favorite sim.")]
        static float kShyPetSkillGainMod = 1.25f;

        /// <summary>
        /// Doubles scoring for enclosed sleep spots.
        /// </summary>
        [Tunable, TunableComment("Range: Float > 1.0. Description: Autonomy scoring multiplier for Shy Pets for sleeping/napping in enclosed areas. (Cubby of Cat Condo or Pet House.)")]
        static float kShyPetScoringMultiplierForSleepingInEnclosedArea = 2f;

        /// <summary>
        /// On a 0–100 scale: 80 means four in five.
        /// </summary>
        [Tunable, TunableComment("Range: Float 0-100.0. Description: Chance for a Shy cat to choose the enclosed area of the Cat Condo instead of another level (if available).")]
        static float kShyPetChanceToChooseEnclosedCatCondo = 80f;
        #endregion
         
        #region Pet Skitish
        /// <summary>
        /// Nauseous roll chance times 1.5: 20% becomes 30%.
        /// </summary>
        [Tunable, TunableComment("Range: Positive Floats > 1.0. Description: Skittish pets get nauseous more easily. This multiplier affects any rolls to get the Nauseous Pet buff. 1.5 means 50% greater chance.")]
        static float kSkittishPetNauseousBuffChanceMultiplier = 1.5f;

        /// <summary>
        /// Doubles random startle advertising.
        /// </summary>
        [Tunable, TunableComment("Range: Positive Floats > 1.0. Description: Skittish pets are more likely to startle randomly. This is a multiplier on the autonomy advertising for the random pet startle interaction.")]
        static float kSkittishPetRandomStartleScoringMultiplier = 2f;

        /// <summary>
        /// Added on a 0–100 scale: a 10 startle chance becomes 25.
        /// </summary>
        [Tunable, TunableComment("Range: Positive Floats 0-100.0f. Description: Skittish pets are more likely to startle from objects. This value is added to the startle chance value defined in the startle spreadsheet if the pet is skittish.")]
        static float kSkittishPetObjectStartleModifier = 15.0f;
        #endregion

        #region Pet Skill Fatigue------
        /// <summary>
        /// Traits paired with kPetSkillFatigueNegativeEffectMultiplier; the property returns this
        /// array itself.
        /// </summary>
        [Tunable, TunableComment("Description:  List of traits that cause you to gain pet skill fatigue slower")]
        static TraitNames[] kTraitsThatAffectPetSkillFatigueNegatively = new TraitNames[] {
            TraitNames.LazyPet,
            TraitNames.LazyHorse,
            TraitNames.HatesJumpingPet};

        /// <summary>
        /// Fatigue gain times 1.5 for the listed traits.
        /// </summary>
        [Tunable, TunableComment("Range:  > 1.0f  Description:  Multiplier on pet fatigue gain rate when the pet has one of the given negative skills")]
        static float kPetSkillFatigueNegativeEffectMultiplier = 1.5f;

        /// <summary>
        /// Traits paired with kPetSkillFatiguePositiveEffectMultiplier.
        /// </summary>
        [Tunable, TunableComment("Description:  List of traits that cause you to gain pet skill fatigue faster")]
        static TraitNames[] kTraitsThatAffectPetSkillFatiguePositively = new TraitNames[] { TraitNames.HyperPet, TraitNames.FastPet, TraitNames.AgilePet};

        /// <summary>
        /// Fatigue gain times 0.8 for the listed traits.
        /// </summary>
        [Tunable, TunableComment("Range:  0-1.0f  Description:  Multiplier on pet fatigue gain rate when the pet has one of the given positive skills")]
        static float kPetSkillFatiguePositiveEffectMultiplier = 0.8f;
        #endregion

        #region Pet Combined Traits

        #region Pet Alpha Trait
        /// <summary>
        /// Applies to both hunting skills, 1.5.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float values above 1.0f. Description: Cats/Dogs with the AlphaPet trait get a skill gain multiplier for both DogHunting/CatHunting skill. e.g. 1.5 means 50% faster.")]
        static float kAlphaPetTraitHuntingSkillMultiplier = 1.5f;
        #endregion

        #region Pet Beloved Trait
        /// <summary>
        /// Liking times 1.1.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float values above 1.0f. Description: Cats/Dogs/Horses with the BelovedPet trait get a LTR multiplier")]
        static float kBelovedPetLtrMultiplier = 1.1f;

        /// <summary>
        /// Triples advertising for positive socials toward the pet.
        /// </summary>
        [Tunable, TunableComment("Range: Advertising multiplier.  Description:  Score advertising bonus when a Human do positive social to a BelovedPet.")]
        static float kBelovedPetAdvertisingMultiplier = 3f;
        #endregion

        #region Pet Untrained Trait
        /// <summary>
        /// Liking below 30 blocks saddling.
        /// </summary>
        [Tunable, TunableComment("Range: Floats between -100 and 100 Description: LTR below which an untrained horse will refuse to be saddled.")]
        static float kUntrainedHorseSaddleLtrThreshold = 30;
        /// <summary>
        /// Below 50 blocks mounting.
        /// </summary>
        [Tunable, TunableComment("Range: Floats between -100 and 100 Description: LTR below which an untrained horse will refuse to be mounted.")]
        static float kUntrainedHorseMountLtrThreshold = 50;
        /// <summary>
        /// Below 80 enables rider throwing.
        /// </summary>
        [Tunable, TunableComment("Range: Floats between -100 and 100 Description: LTR below which an untrained horse has a chance to throw a rider.")]
        static float kUntrainedHorseThrowRiderLtrThreshold = 80;
        /// <summary>
        /// A chance on a 0–100 scale, 20.
        /// </summary>
        [Tunable, TunableComment("Range: Floats between -100 and 100 Description: Chance that an untrained horse will throw its rider.")]
        static float kUntrainedHorseChanceToThrowRider = 20;
        /// <summary>
        /// Duration for Unsaddle Me!, 20.
        /// </summary>
        [Tunable, TunableComment("Range: Floats > 0 Description: Duration for the Unsaddle Me! when a horse has the untrained trait.")]
        static float kUntrainedHorseUnsaddleMeDuration = 20.0f;
        /// <summary>
        /// Alarm duration, 30.
        /// </summary>
        [Tunable, TunableComment("Range: Floats > 0 Description: Alarm duration for when untrained horses are saddled and/or being ridden.")]
        static float kUntrainedHorseAlarmDuration = 30.0f;
        /// <summary>
        /// 5 points per saddled callback: 20 callbacks reach 100.
        /// </summary>
        [Tunable, TunableComment("Range: Floats > 0 Description: Number of training points to be given per alarm callback for being saddled.")]
        static float kUntrainedHorseSaddledPoints = 5.0f;
        /// <summary>
        /// Despite its note, this is the ridden value: 10 per callback reaches 100 in 10 callbacks.
        /// </summary>
        [Tunable, TunableComment("Range: Floats > 0 Description: Number of training points to be given per alarm callback for being saddled.")]
        static float kUntrainedHorseRiddenPoints = 10.0f;
        /// <summary>
        /// Points at which the trait is removed, 100.
        /// </summary>
        [Tunable, TunableComment("Range: Floats > 0 Description: Number of training points until the untrainted trait is removed.")]
        static float kUntrainedHorsePointThreshold = 100.0f;
        #endregion
        #endregion

        #region Pet Preference Traits
        /// <summary>
        /// Public; liking with all animals times 1.1.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: Animal lovers get a LTR multiplier with all animals.")]
        public static float kAnimalLoverLtrMultiplier = 1.1f;

        /// <summary>
        /// Public; liking with the preferred animal times 1.1.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: Cat Person with a cat/Dog person with a dog/equestrian with a horse get a LTR multiplier.")]
        public static float kPreferredPetLtrMultiplier = 1.1f;

        /// <summary>
        /// Public int; mourning buff strength -40.
        /// </summary>
        [Tunable, TunableComment("Range: int values for buff strength. Description: Cat Person with a cat/Dog person with a dog/equestrian with a horse get a different strength mourning buff.")]
        public static int kMourningMoodStrengthWhenPreferredPetDies = -40;

        /// <summary>
        /// Public int; -55, stronger than the others.
        /// </summary>
        [Tunable, TunableComment("Range: int values for buff strength. Description: Animal Lovers get a different strength mourning buff.")]
        public static int kMourningMoodStrengthWhenPetDiesAndSimIsAnimalLover = -55;

        /// <summary>
        /// Public int; -40, the same as the preferred pet value.
        /// </summary>
        [Tunable, TunableComment("Range: int values for buff strength. Description: Strength of the mourning buff when a pet dies, for sims that don't have a modifying trait.")]
        public static int kMourningMoodStrengthWhenAPetDies = -40;

        /// <summary>
        /// Public; skill gain times 1.1.
        /// </summary>
        [Tunable, TunableComment("Range: float value multiplier. Description: Cat Person with a hunting cat/Dog person with a dog doing tricks or hunting.")]
        public static float kPreferredPetSkillGainBoost = 1.1f;

        /// <summary>
        /// Public; Riding skill times 1.1.
        /// </summary>
        [Tunable, TunableComment("Range: float value multiplier. Description: Equestrian trait gains riding skill faster.")]
        public static float kEquestrianRidingSkillMultiplier = 1.1f;

        /// <summary>
        /// Public; social gain per hour with pets, 100.
        /// </summary>
        [Tunable, TunableComment("Range: how many socials will gain per hour. Description: Sim has RaisedbyWolves trait gain more social commodity update while interact with pets.")]
        public static float kRaisedbyWolvesSocialUpdate = 100f;
        #endregion
        #endregion

        #region Diva 
        /// <summary>
        /// Mirror bonus on a 0–100 scale, 20.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float values between 0 - 100.  Description:  Additional environment score bonus that mirrors provide to Diva Sims.")]        
        static float kDivaTraitEnvironmentBonusForMirror = 20f;

        /// <summary>
        /// Negative, lowers liking by 50.
        /// </summary>
        [Tunable, TunableComment("LTR hit that a Diva receives for arguing with their romantic partner")]
        static float kDivaArgumentLTRPenalty = -50;

        /// <summary>
        /// Liking gain times 0.7.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR gain rate between a Diva and anyone else.")]
        static float kDivaTraitLtrGainMultiplier = 0.7f;

        /// <summary>
        /// At 1.0, losses are unchanged.
        /// </summary>
        [Tunable, TunableComment("Range: Positive float. Description: LTR Multiplier for LTR loss rate between a Diva and anyone else.")]
        static float kDivaTraitLtrLossMultiplier = 1.0f;

        /// <summary>
        /// A 0.9 break-up chance.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float values below 1.0f.  Description:  The percentage chance a 'Diva' trait Sim breaking-up after an argument")]
        static float kDivaTraitSimChanceOfBreakingUpAfterArgument = 0.9f;

        /// <summary>
        /// A 0.9 slap chance.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float values below 1.0f.  Description:  The percentage chance a 'Diva' trait Sim slapping when another Sim insults the Diva")]
        static float kDivaTraitSimChanceOfSlappingAfterInsult = 0.9f;
        #endregion

        #region Natural Born Performer
        /// <summary>
        /// Public; added as a fraction of the default: a gain of 10 becomes 15.
        /// </summary>
        [Tunable, TunableComment("Range 0 - 1: Description: Learning Multiplyer for Sims with Natural Born Performer e.g. .5 = [Default]+([Default]*.5)")]
        public static float kNaturalBornPerformerMultiplyer = .5f;

        /// <summary>
        /// Public; percentage points subtracted: 20% becomes 15%.
        /// </summary>
        [Tunable, TunableComment("Range 0 - 100: Description: Reduced Chance Of Failure.  e.g. 10 = [Default]% - 10%")]
        public static float kNaturalBornPerformerReducedChanceToFailWhilePerforming = 5;

        /// <summary>
        /// Public; on a 0–100 scale, one in four.
        /// </summary>
        [Tunable, TunableComment("Range 0 - 100: Description: Chance while performing the sim receives the Born To Do This buff.")]
        public static float kChanceForBornToDoThis = 25;
        #endregion

        #region Life of the Party

        /// <summary>
        /// Public; social decays 1.5 times faster.
        /// </summary>
        [Tunable, TunableComment("Range 1-5: Description: Percent increase in social decay e.g. 1.5 will decay 1 and a half times faster then usual")]
        public static float kSocialButterflySocialDecayIncrease = 1.5f;

        /// <summary>
        /// Public; 5 socials a day for the buff.
        /// </summary>
        [Tunable, TunableComment("Number of Socials a day for It's all about me buff")]
        public static float kSocialsForItsAllAboutMeBuff = 5f;

        /// <summary>
        /// Public; 3 socials a day avoid the invisible buff.
        /// </summary>
        [Tunable, TunableComment("Number of Socials a day needed to not get It's like I'm invisible")]
        public static float kSocialsForNotItsLikeImInvisible = 3f;
        #endregion

        #region The Ambtitious Ones-------
        #region FEARLESS VOYAGER
        /// <summary>
        /// Public; opportunity rewards times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Positive int. Description: Multiplier applied to opportunity rewards for FearlessVoyager sims.")]
        public static float FearlessVoyagerRewardMultiplier = 1.5f;
        #endregion

        #region PERFECT HOST
        /// <summary>
        /// Public; opportunity rewards times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Positive int. Description: Multiplier applied to opportunity rewards for PerfectHost sims.")]
        public static float PerfectHostRewardMultiplier = 1.5f;
        #endregion
        #endregion

        #region Occult Traits -----

        #region Lycanthropy Human Trait

        /// <summary>
        /// Athletic skill times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f.  Description:  If a 'LycanthropyHuman' trait Sim is learning Athletic Skill, they get this extra skill gain multiplier.")]
        static float kLycanthropyHumanTraitSimSkillMultiplier = 1.5f;

        /// <summary>
        /// Fatigue times 0.7.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  If a 'LycanthropyHuman' trait Sim is working out, they get this fatigue multiplier which slows down fatigue gain.")]
        static float kLycanthropyHumanTraitSimFatigueMultiplier = 0.7f;

        /// <summary>
        /// Liking gain times 1.5, when both Sims have the trait.
        /// </summary>
        [Tunable, TunableComment("Range: Float values below 1.0f.  Description:  If a 'LycanthropyHuman' trait Sim is socializing with another sim with the 'LycanthropyHuman' trait, they get this multiplier to LTR gains.")]
        static float kLycanthropyHumanTraitSimLTRMultiplier = 1.5f;

        /// <summary>
        /// Int bonus, 20.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float values between 0 - 100.  Description:  Additional bonus that NiceNails buff provides to LycanthropyWerewolf Sims.")]
        static int kLycanthropyWerewolfBonusForNiceNails = 20;

        /// <summary>
        /// Energy decays at 0.9.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float values between 0.01 - 1.0.  Description:  Werewolf Modifier to slow energy motive loss.")]
        static float kLycanthropyWerewolfSlowingEnergyMotives = .9f;

        /// <summary>
        /// Bladder decays at 0.9.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float values between 0.01 - 1.0.  Description:  Werewolf Modifier to slow bladder motive loss.")]
        static float kLycanthropyWerewolfSlowingBladderMotives = .9f;

        /// <summary>
        /// Fun decays at 0.9.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float values between 0.01 - 1.0.  Description:  Werewolf Modifier to slow fun motive loss.")]
        static float kLycanthropyWerewolfSlowingFunMotives = .9f;

        /// <summary>
        /// Mood threshold of -40.
        /// </summary>
        [Tunable]
        [TunableComment("Mood when Sim will feral change to Werewolf Form.  Mood meter is 150 though -100")]
        static float kLycanWerewolfFeralMoodMin = -40;
        #endregion

        #region Occult Trait

        /// <summary>
        /// Public; Night Owl ends at hour 6.
        /// </summary>
        [Tunable, TunableComment("Time in the morning to remove the Night Owl buff")]
        public static float NightOwlTimeToRemove = 6;

        /// <summary>
        /// Public; Its Too Early ends at hour 10.
        /// </summary>
        [Tunable, TunableComment("Time in the morning to remove the It's too Early buff")]
        public static float ItsTooEarlyTimeToRemove = 10;

        /// <summary>
        /// Public; Its Too Early starts at 6, the same hour that Night Owl ends.
        /// </summary>
        [Tunable, TunableComment("Start time for Too Early buff")]
        public static float ItsTooEarlyTimeToStart = 6;

        /// <summary>
        /// Public; starts at 22, so the Night Owl window runs across midnight to 6.
        /// </summary>
        [Tunable, TunableComment("Start time for Past My Bedtime buff")]
        public static float NightOwlTimeToStart = 22;

        /// <summary>
        /// Public; fun modifier of 0.15.
        /// </summary>
        [Tunable, TunableComment("Night Owl Fun Modifier")]
        public static float NightOwlFunModifier = 0.15f;

        /// <summary>
        /// Public; energy decays at 0.9 during the full moon.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float values between 0.01 - 1.0.  Description:  Occult Modifier to slow energy motive loss during full moon.")]
        public static float kOccultSlowingEnergyMotives = .9f;
        #endregion

        #region Supernatural Skeptic Trait ----
        /// <summary>
        /// Performance bonus, 5, in the careers named in the note.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description: Performance bonus for Supernatural Skeptics in Business, Politics, Policing, or Journalism.")]
        static float kSupernaturalSkepticTraitPerformanceBonus = 5f;

        /// <summary>
        /// Spellcrafting at 0.9.
        /// </summary>
        [Tunable, TunableComment("Range: All floats.  Description: Spellcrafting Skill modifier for Supernatural Skeptics.")]
        static float kSupernaturalSkepticTraitSpellcraftingSkillMultiplier = .9f;

        /// <summary>
        /// Adds 10 to wand failure.
        /// </summary>
        [Tunable, TunableComment("Range: All floats.  Description: Increased chance of failure using a Wand for Supernatural Skeptics.")]
        static float kSupernaturalSkepticTraitWandFailBump = 10f;

        /// <summary>
        /// Adds 5 to wand epic failure.
        /// </summary>
        [Tunable, TunableComment("Range: All floats.  Description: Increased chance of epic failure using a Wand for Supernatural Skeptics.")]
        static float kSupernaturalSkepticTraitWandEpicFailBump = 5f;

        /// <summary>
        /// Adds 10 to potion failure.
        /// </summary>
        [Tunable, TunableComment("Range: All floats.  Description: Increased chance of failure making a Potion for Supernatural Skeptics.")]
        static float kSupernaturalSkepticTraitPotionFailBump = 10f;

        /// <summary>
        /// Adds 5 to potion epic failure.
        /// </summary>
        [Tunable, TunableComment("Range: All floats.  Description: Increased chance of epic failure making a Potion for Supernatural Skeptics.")]
        static float kSupernaturalSkepticTraitPotionEpicFailBump = 5f;
        #endregion

        #region Proper Trait -----
        /// <summary>
        /// Mood +5.
        /// </summary>
        [Tunable, TunableComment("Range: Mood value. Description: Mood value for the 'Decorated' buff when a Proper Sim gets it.")]
        static int kProperMoodForDecoratedBuff = 5;

        /// <summary>
        /// Mood +10.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Mood value. Description: Mood value for the 'Nicely Decorated' buff when a Proper Sim gets it.")]
        static int kProperMoodForNicelyDecoratedBuff = 10;

        /// <summary>
        /// +10, the same as Nicely Decorated.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Mood value. Description: Mood value for the 'Beautifully Decorated' buff when a Proper Sim gets it.")]
        static int kProperMoodForBeautifullyDecoratedBuff = 10;

        /// <summary>
        /// Mood -5.
        /// </summary>
        [Tunable, TunableComment("Range: Mood value. Description: Mood value for the 'Disgusted' buff when a Proper Sim gets it.")]
        static int kProperMoodForDisgustedBuff = -5;

        /// <summary>
        /// Mood -5.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Mood value. Description: Mood value for the 'Dirty Surroundings' buff when a Proper Sim gets it.")]
        static int kProperMoodForDirtySurroundingsBuff = -5;

        /// <summary>
        /// Mood -10.
        /// </summary>
        [Tunable, TunableComment("Range: Mood value. Description: Mood value for the 'Filthy Surroundings' buff when a Proper Sim gets it.")]
        static int kProperMoodForFilthySurroundingsBuff = -10;

        /// <summary>
        /// -10, the same as Filthy.
        /// </summary>
        [Tunable, TunableComment("Range: Mood value. Description: Mood value for the 'Vile Surroundings' buff when a Proper Sim gets it.")]
        static int kProperMoodForVileSurroundingsBuff = -10;
        #endregion
        #endregion

        #region Festival Frequenter
        /// <summary>
        /// Public; doubles festival tickets.
        /// </summary>
        [Tunable, TunableComment("A Sim with the Festival Frequenter reward trait will use this multiplier whenever they gain festival tickets.")]
        public static float FestivalFrequenterTicketMultiplier = 2.0f;

        /// <summary>
        /// Public; half off Festival interactions.
        /// </summary>
        [Tunable, TunableComment("Range: 0.0-1.0. Description: The percent discount a Festival Frequenter will receive on 'Festival' interactions.")]
        public static float FestivalFrequenterInteractionDiscount = 0.5f;
        #endregion

        #region Loves the Cold/Heat Castaway
        /// <summary>
        /// Public; below -20, outdoors.
        /// </summary>
        [Tunable]
        [TunableComment("Below this temp, Sims with Loves the cold Trait will start playing 'loves cold trait idle' if they are outside")]
        public static float kLovesTheColdTempToUnlockIdle = -20;

        /// <summary>
        /// Public; above 20, outdoors.
        /// </summary>
        [Tunable]
        [TunableComment("Above this temp, Sims with Loves the Heat Trait will start playing 'loves heat trait idle' if they are outside")]
        public static float kLovesTheHeatTempToUnlockIdle = 20;
        #endregion

        /// <summary>
        /// STC update times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: All floats.  Description: Multiplier applied to Amorous Commodity STC update when Sim has Irresistible trait.")]
        static float kSTCUpdateMultiplerIrresistibleTrait = 1.5f;

        #region Avant Garde Trait
        /// <summary>
        /// Street Art skill times 1.15.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: If AvantGarde Sim is learning the Street Art Skill, they get this extra sill gain multiplier")]
        static float kBoostEarningStreetArtSkillWithAvantGardeTrait = 1.15f;

        /// <summary>
        /// Masterpiece chance plus 5.
        /// </summary>
        [Tunable, TunableComment("Range: 0-100% Percent increase to create a Street Art Masterpiece because sim has Avant Garde Trait")]
        static float kBoostCreatingStreetArtMasterpieceWithAvantGardeTrait = 5f;

        /// <summary>
        /// Street Art value plus 15%.
        /// </summary>
        [Tunable, TunableComment("Range: 0-100% Percent increase in value of Street Art created by sim with Avant Garde Trait")]
        static float kBoostInValueForStreetArtWithAvantGardeTrait = 15f;
        #endregion

        #region Robot Traits

        //Servobot improved functionality

        #region Efficient Trait
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier on the chance that a Servobot with the Efficient chip will get a raise at work.")]
        static float kEfficientChipRaiseMultiplier = 1.5f;

        /// <summary>
        /// Additive: 1 plus this value gives the rate, so 1 doubles gain and -1 gives none.
        /// </summary>
        [Tunable, TunableComment("Multiplier applied to the skill gain for Bots with the Efficient chip. 0.0f means normal skill gain, 1.0f means double, -1.0f means no skill gain.")]
        static float kEfficientChipSkillGainMultiplier = 1f;

        /// <summary>
        /// Maintenance decays at 0.7.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats below 1.0f.  Description:  Multiplier that reduces the Maintenence motive decay of a Servobot with the Efficient chip.")]
        static float kEfficientChipMaintenenceDecayMultiplier = 0.7f;

        /// <summary>
        /// Battery gain times 1.2.
        /// </summary>
        [Tunable, TunableComment("Range:  Floats above 1.0f.  Description:  Multiplier that increases the Battery Power motive gain of a Servobot with the Efficient chip.")]
        static float kEfficientChipBatteryPowerGainMultiplier = 1.2f;
        #endregion

        #region Bot Fan Trait
        /// <summary>
        /// Bot Building skill times 1.15.
        /// </summary>
        [Tunable, TunableComment("Range: Float values above 1.0f. Description: If BotFan Sim is learning the BotBuilding Skill, they get this extra sill gain multiplier")]
        static float kBoostEarningBotBuildingWithBotFanTrait = 1.15f;
        /// <summary>
        /// Liking with robots times 1.5.
        /// </summary>
        [Tunable, TunableComment("Range: Float above 1.0f. Description: Multiplier applied to relationship gain for bot fan sims whenever relationship is changed with a robot.")]
        static float kBotFanRelationshipMultiplier = 1.5f;
        #endregion
        #endregion
    }
}
