/*
 * Holds the Bartending skill's tuning values and static lookup tables, as one part of a partial
 * class. Nearly every field is a private static value tagged Tunable, with a TunableComment that
 * gives its range, so the game's tuning system can replace the default set here. The values fall
 * into groups: drink-making times, lifetime opportunity targets and rewards, new-drink discovery
 * chances, quality thresholds, bartender job rules, tips and prices, venue hours, and staggered
 * closing. The field initializers at the end create tables for bar, drink, ingredient, social and
 * mood data, venue helpers and open bar tabs. This part declares no methods, so it imposes no
 * order of calls.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
    public partial class Bartending : Skill
    {
        /// <summary>
        /// Computed once, when the class is first initialized, as the 64-bit hash of a resource
        /// name. Being static readonly and not Tunable, it cannot be changed through tuning.
        /// </summary>
        private static readonly ulong kIconQuestionMarkHash =
            ResourceUtils.HashString64("misc_question_mark");

        /// <summary>
        /// This value and the next three define two windows: 10 to 17 minutes at level 0 and 5 to
        /// 12 minutes at max level. Both windows are 7 minutes wide, so more skill moves the window
        /// down by 5 minutes without narrowing it. In the defaults, each Min is below its Max.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The minimum time it takes, in Sim minutes, to make one drink at skill level 0 ")]
        private static float kTimeToMakeDrinkMinAtZero = 10f;

        /// <summary>
        /// Pairs with the minimum above to give a 7-minute spread at level 0.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The maximum time it takes, in Sim minutes, to make one drink at skill level 0")]
        private static float kTimeToMakeDrinkMaxAtZero = 17f;

        [Tunable] [TunableComment("Range:  0+  Description:  The minimum time it takes, in Sim minutes, to make one drink at max skill level")]
        private static float kTimeToMakeDrinkMinAtMax = 5f;

        [Tunable] [TunableComment("Range:  0+  Description:  The maximum time it takes, in Sim minutes, to make one drink at max skill level")]
        private static float kTimeToMakeDrinkMaxAtMax = 12f;

        /// <summary>
        /// Each lifetime opportunity counts something different and has its own target. With the
        /// defaults, the total-drinks goal of 250 is the largest and the 15 new drinks is the
        /// smallest.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The amount of mixed mood drinks necessary to achieve the Master of Mood lifetime opportunity")]
        private static int kLifetimeOpportunityMoodTarget = 100;

        [Tunable] [TunableComment("Range:  0+  Description:  The amount of total drinks necessary to achieve the Poseidon lifetime opportunity")]
        private static int kLifetimeOpportunityTotalTarget = 250;

        [Tunable] [TunableComment("Range:  0+  Description:  The amount of new drinks made necessary to achieve the Cool Creator lifetime opportunity")]
        private static int kLifetimeOpportunityUniqueTarget = 15;

        [Tunable] [TunableComment("Range:  0+  Description:  The amount of drinks served while bartending necessary to achieve the Master Bartender lifetime opportunity")]
        private static int kLifetimeOpportunityServedTarget = 100;

        [Tunable] [TunableComment("Range:  0+  Description:  The number of drinks learned necessary to achieve the Professor of Drinks lifetime opportunity")]
        private static int kLifetimeOpportunityLearnedTarget = 50;

        /// <summary>
        /// The entries are plain strings, so the compiler does not check whether a misspelled key
        /// names a real drink. Three drinks are granted by default.
        /// </summary>
        [Tunable] [TunableComment("Range:  String[]  Description:  An array of data drink keys that are learned when achieving the Professor of Drinks lifetime opportunity")]
        private static string[] kLifetimeOpportunityLearnedRewardDrinks = new[]
                                                                              {"UberPartyDrink", "UberRomanticDrink", "UberCrazyDrink"};
        
        /// <summary>
        /// Duration and strength have separate multipliers. With both at 1.5, a mood buff that
        /// would last 4 hours lasts 6, and its strength grows by half.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The duration multiplier on mood buffs yielded by the Master of Mood achievement")]
        private static float kLifetimeOpportunityMoodDurationMultiplier = 1.5f;

        [Tunable] [TunableComment("Range:  0+  Description:  The strength multiplier on mood buffs yielded by the Master of Mood achievement")]
        private static float kLifetimeOpportunityMoodStrengthMultiplier = 1.5f;

        /// <summary>
        /// Unlike the Quality-typed minimums that follow, this boost is kept as an int count.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The quality boost on mood drinks mixed by Sims with the Master of Mood achievement")]
        private static int kLifetimeOpportunityMoodQualityBoost = 1;

        /// <summary>
        /// The Poseidon floor (VeryNice) is set separately from the Cool Creator floor for new
        /// drinks (Nice), two fields down.
        /// </summary>
        [Tunable] [TunableComment("Range:  Quality  Description:  The minimum quality of drinks mixed by Sims with the Poseidon achievement")]
        private static Quality kLifetimeOpportunityTotalMinimumQuality = Quality.VeryNice;

        [Tunable] [TunableComment("Range:  Quality  Description:  The minimum quality of new unique drinks mixed by Sims with the Cool Creator achievement")]
        private static Quality kLifetimeOpportunityUniqueMinimumQuality = Quality.Nice;

        /// <summary>
        /// An int, like the Master of Mood boost, but it applies to existing unique drinks, not new
        /// ones.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The quality boost of existing unique drink mixed by Sims with the Cool Creator achievement")]
        private static int kLifetimeOpportunityUniqueQualityBoost = 1;

        /// <summary>
        /// An int LTR gain that applies per served drink, separate from the tip multiplier below.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The LTR gain with customers when serving a drink mixed by a Sim with the Master Bartender achievement")]
        private static int kLifetimeOpportunityServedLtrBoost = 5;

        /// <summary>
        /// A multiplier, not an addition: earnings of 100 become 130.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The multiplier on money earned by Sims with the Master Bartender achievement")]
        private static float kLifetimeOpportunityServedTipMultiplier = 1.3f;

        /// <summary>
        /// Both tracking thresholds are inclusive ("at or below", "at or above"), so qualities
        /// strictly between Bad and Great fall into neither bucket.
        /// </summary>
        [Tunable] [TunableComment("Range:  Quality  Description:  The quality at or below which drinks are tracked as Terrible")]
        private static Quality kTrackedStatTerribleThreshold = Quality.Bad;

        [Tunable] [TunableComment("Range:  Quality  Description:  The quality at or above which drinks are tracked as Great")]
        private static Quality kTrackedStatGreatThreshold = Quality.Great;

        /// <summary>
        /// The discovery chance draws on four sources, each with its own chance and weight: base,
        /// skill, the mood curve and the previous-discoveries curve. The four weights default to
        /// 0.25 each and so add up to exactly 1.
        /// </summary>
        [Tunable] [TunableComment("Range:  0 - 1  Description:  The base chance that a new drink will be discovered")]
        private static float kCreateDrinkChanceBase = 0.3f;
        
        [Tunable] [TunableComment("Range:  0+  Description:  The weight that the base chance has in determining the overall chance that a new drink will be discovered")]
        private static float kCreateDrinkWeightBase = 0.25f;

        /// <summary>
        /// The skill chance rises tenfold, from 0.05 at level 0 to 0.5 at max level.
        /// </summary>
        [Tunable] [TunableComment("Range:  0 - 1  Description:  The skill yielded chance that a new drink will be discovered at skill level zero")]
        private static float kCreateDrinkChanceSkillMinimum = 0.05f;

        [Tunable] [TunableComment("Range:  0 - 1  Description:  The skill yielded chance that a new drink will be disocvered at skill level max")]
        private static float kCreateDrinkChanceSkillMaximum = 0.5f;
        
        [Tunable] [TunableComment("Range:  0+  Description:  The weight that the skill yielded chance has in determining the overall chance that a new drink will be discovered")]
        private static float kCreateDrinkWeightSkill = 0.25f;

        /// <summary>
        /// Each X entry pairs with the Y entry at the same index, so both arrays hold five entries.
        /// By these points, a mood of -100 maps to 0, a mood of 0 to 0.2 and a mood of +100 to 0.5.
        /// The field is a float array even though its range reads int[].
        /// </summary>
        [Tunable] [TunableComment("Range:  int[]  Description:  The Mood values of the Mood vs. chance curve")]
        private static float[] kCreateDrinkChanceMoodXValues = new float[] { -100, -50, 0, 50, 100 };

        [Tunable] [TunableComment("Range:  float[]  Description:  The chance values of the Mood vs. chance curve")]
        private static float[] kCreateDrinkChanceMoodYValues = new float[] { 0.0f, 0.1f, 0.2f, 0.3f, 0.5f };
        
        [Tunable] [TunableComment("Range:  0+  Description:  The weight that the mood yielded chance has in determining the overall chance that a new drink will be discovered")]
        private static float kCreateDrinkWeightMood = 0.25f;

        /// <summary>
        /// Paired index by index with the Y values below, three points each: 0 previous discoveries
        /// gives 0.25, 10 gives 0.05 and 25 gives -0.4. The term is a boost for a Sim with no
        /// discoveries and a penalty at 25.
        /// </summary>
        [Tunable] [TunableComment("Range:  int[]  Description:  The previous discoveries values of the previous discoveries vs. chance curve")]
        private static float[] kCreateDrinkChanceBoostXValues = new float[] { 0, 10, 25 };

        /// <summary>
        /// Unlike the other chance values, these Y values go below 0. This is the only part of the
        /// discovery chance that can pull the total down.
        /// </summary>
        [Tunable] [TunableComment("Range:  float[]  Description:  The chance values of the previous discoveries vs. chance curve")]
        private static float[] kCreateDrinkChanceBoostYValues = new float[] { 0.25f, 0.05f, -0.4f };

        [Tunable] [TunableComment("Range:  0+  Description:  The weight that the previous discoveries yielded chance has in determining the overall chance that a new drink will be discovered")]
        private static float kCreateDrinkWeightBoost = 0.25f;

        /// <summary>
        /// The chance that a new drink is a mood drink grows 16-fold, from 0.05 at level 0 to 0.8
        /// at max level.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The chance that new drinks will be mood drinks at skill level 0")]
        private static float kCreateDrinkMoodChanceAtSkillZero = 0.05f;

        [Tunable] [TunableComment("Range:  0+  Description:  The chance that new drinks will be mood drinks at skill level max")]
        private static float kCreateDrinkMoodChanceAtSkillMax = 0.8f;

        /// <summary>
        /// Base quality spans from Bad at level 0 to Perfect at max level, before the int skew
        /// below is applied.
        /// </summary>
        [Tunable] [TunableComment("Range:  Quality  Description:  The base quality of new drinks at skill level zero")]
        private static Quality kCreateDrinkQualityBaseAtSkillZero = Quality.Bad;

        [Tunable] [TunableComment("Range:  Quality  Description:  The base quality of new drinks at skill level max")]
        private static Quality kCreateDrinkQualityBaseAtSkillMax = Quality.Perfect;

        /// <summary>
        /// The skew bounds are ints and symmetric around zero (-2 to 2), so the random skew can
        /// move a base quality down as far as up.
        /// </summary>
        [Tunable] [TunableComment("Range:  int  Description:  The lower bound random skew factor for base qualities")]
        private static int kCreateDrinkQualitySkewMin = -2;

        [Tunable] [TunableComment("Range:  int  Description:  The upper bound random skew factor for base qualities")]
        private static int kCreateDrinkQualitySkewMax = 2;

        /// <summary>
        /// The three reaction thresholds are set in rising order: Foul for bad reactions, Neutral
        /// for neutral ones and Great for good ones.
        /// </summary>
        [Tunable] [TunableComment("Range:  Quality  Description:  The quality threshold for Bad reactions")]
        private static Quality kReactionThresholdBad = Quality.Foul;

        [Tunable] [TunableComment("Range:  Quality  Description:  The quality threshold for Neutral reactions")]
        private static Quality kReactionThresholdNeutral = Quality.Neutral;

        [Tunable] [TunableComment("Range:  Quality  Description:  The quality threshold for Good reactions")]
        private static Quality kReactionThresholdGood = Quality.Great;

        /// <summary>
        /// With the defaults, the warning comes at the 4th bad drink and dismissal at the 7th,
        /// leaving room for three more bad drinks after the warning.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  Number of bad drinks that will trigger a Tns warning when working as a bartender")]
        private static int kWorkAsBartenderBadDrinkWarningThreshold = 4;

        [Tunable] [TunableComment("Range:  0+  Description:  Number of bad drinks that will get the Sim fired when working as a bartender")]
        private static int kWorkAsBartenderBadDrinkThreshold = 7;

        /// <summary>
        /// The good-drink message threshold (7) equals the firing threshold for bad drinks.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  Number of good drinks that will trigger a Tns message when working as a bartender")]
        private static int kWorkAsBartenderGoodDrinkThreshold = 7;

        /// <summary>
        /// 40 Sim hours is one full day plus 16 hours.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The time, in Sim hours, bad bartenders are banished from working at a particular venue")]
        private static float kWorkAsBartenderBanishmentPeriod = 40f;

        /// <summary>
        /// With a range of 0.5 to 2, the best ingredients are worth four times as much as the
        /// worst.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The value multiplier for ingredients of the lowest quality")]
        private static float kIngredientMultiplierMinimum = 0.5f;

        [Tunable] [TunableComment("Range:  0+  Description:  The value multiplier for ingredients of the highest quality")]
        private static float kIngredientMultiplierMaximum = 2f;

        /// <summary>
        /// The tip fraction quadruples, from 0.05 at the venue's minimum quality to 0.2 at its
        /// maximum.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The tip amount when the drink is at the minimum quality level for the venue")]
        private static float kTipMultiplierMinimum = 0.05f;

        [Tunable] [TunableComment("Range:  0+  Description:  The tip amount when the drink is at the maximum quality level for the venue")]
        private static float kTipMultiplierMaximum = 0.2f;

        [Tunable] [TunableComment("Range:  0+  Description:  The tip multiplier when serving a unique drink")]
        private static float kTipMultiplierUniqueDrink = 0.1f;

        /// <summary>
        /// A multiplier of 0.5 halves the tip of a Frugal Sim.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The tip multiplier for Frugal sims")]
        private static float kTipMultiplierTraitFrugal = 0.5f;

        /// <summary>
        /// 24 Sim hours is one Sim day.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The cooldown time, in Sim hours, after which unique drinks can be served again")]
        private static float kUniqueDrinkCooldownTime = 24f;

        /// <summary>
        /// For unique drinks, the skill contribution tops out at 0.25 and the mood contribution
        /// runs from 0 to 0.2. The count contribution reaches its full 0.4 only after 30 unique
        /// drinks. The skew fields below move the result by at most 0.1 either way.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The quality contribution of skill when mixing unique drinks")]
        private static float kUniqueDrinkQualityContributionSkill = 0.25f;

        [Tunable] [TunableComment("Range:  0+  Description:  The quality contribution of minimum mood when mixing unique drinks")]
        private static float kUniqueDrinkQualityContributionMoodMin = 0.0f;

        [Tunable] [TunableComment("Range:  0+  Description:  The quality contribution of maximum mood when mixing unique drinks")]
        private static float kUniqueDrinkQualityContributionMoodMax = 0.2f;

        [Tunable] [TunableComment("Range:  0+  Description:  The number of unique drinks mixed that will yield the maximum contribution")]
        private static int kUniqueDrinkQualityContributionNumberTarget = 30;

        [Tunable] [TunableComment("Range:  0+  Description:  The quality contribution when the target number of drinks has been mixed")]
        private static float kUniqueDrinkQualityContributionNumber = 0.4f;

        /// <summary>
        /// The skew bounds are floats, symmetric around zero.
        /// </summary>
        [Tunable] [TunableComment("Range:  floats  Description:  The lower bound quality random skew")]
        private static float kDrinkQualityContributionSkewMinimum = -0.1f;

        [Tunable] [TunableComment("Range:  floats  Description:  The upper bound quality random skew")]
        private static float kDrinkQualityContributionSkewMaximum = 0.1f;

        [Tunable] [TunableComment("Range:  0+  Description:  The increase in party score when drinking a Party mood drink")]
        private static float kMoodPartyDrinkScoreModifier = 1f;

        /// <summary>
        /// This quality floor applies only to Snob and celebrity namesakes. Naming drinks after
        /// other Sims also needs skill level 10, set on the next field.
        /// </summary>
        [Tunable] [TunableComment("Range:  Quality  Description:  The minimum quality drink that Snob sims and Celebrities require to not be insulted when named after them")]
        private static Quality kNameDrinkAfterCelebrityQuality = Quality.Nice;

        [Tunable] [TunableComment("Range:  0+  Description:  The skill level at which Sim can name drinks after other Sims")]
        private static int kNameDrinkAfterLevelRequired = 10;

        [Tunable] [TunableComment("Range:  0+  Description:  The LTR gain obtained with Sims after whom drinks are named, when drinking such drinks")]
        private static float kNameDrinkAfterLtrGain = 1f;

        [Tunable] [TunableComment("Range:  Quality  Description:  The quality at which drinks have a special bubbly effect")]
        private static Quality kVisualEffectBubblyQuality = Quality.Nice;

        /// <summary>
        /// These times are hours of the day: 17 is 5 PM and 3 is 3 AM, so the default shift runs
        /// past midnight and lasts 10 hours. With the deltas below, the bartender arrives at 16.25
        /// (0.75 hours early) and leaves at 3.25.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The dafault time a bartender starts to work, unless the venue specifies an opening time")]
        private static float kBartenderDefaultStartTime = 17f;

        [Tunable] [TunableComment("Range:  0+  Description:  The default time a bartender stops working, unless the venue specifies a closing time")]
        private static float kBartenderDefaultEndTime = 3f;

        [Tunable] [TunableComment("Range:  0+  Description:  The time, in Sim hours, the Bartender will show up at a venue before the opening time")]
        private static float kBartenderStartTimeDelta = 0.75f;

        [Tunable] [TunableComment("Range:  0+  Description:  The time, in Sim hours, the Bartender will leave a venue after closing time")]
        private static float kBartenderEndTimeDelta = 0.25f;

        /// <summary>
        /// This default quality range, Neutral to VeryNice, is only the fallback for venues without
        /// an override.
        /// </summary>
        [Tunable] [TunableComment("Range:  Quality  Description:  The minimum quality of drinks mixed by bartenders if a venue ovveride doesn't exist")]
        private static Quality kBartenderDefaultDrinkQualityMinimum = Quality.Neutral;

        [Tunable] [TunableComment("Range:  Quality  Description:  The maximum quality of drinks mixed by bartenders if a venue ovveride doesn't exist")]
        private static Quality kBartenderDefaultDrinkQualityMaximum = Quality.VeryNice;

        /// <summary>
        /// At a venue multiplier of 2, each drink in a round costs 6 × 2 = 12.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The base cost to charge for a drink when buying a round. This will be multiplied by the venue multiplier")]
        private static int kRoundOfDrinksBaseCostPerDrink = 6;

        /// <summary>
        /// This minimum gates the color, pick and glass chances that follow, and only for non-mood
        /// unique drinks.
        /// </summary>
        [Tunable] [TunableComment("Range:  Quality  Description:  The minimum quality unique drinks must have such that non-mood ones will receive custom colors/picks/glasses")]
        private static Quality kUniqueDrinkCustomItemsMinimumQuality = Quality.VeryNice;

        [Tunable] [TunableComment("Range:  0+  Description:  The chance that appropriate quality non-mood unique drinks will have a custom color")]
        private static float kUniqueDrinkCustomColorChance = 0.5f;

        /// <summary>
        /// Three colors are available to non-mood unique drinks by default.
        /// </summary>
        [Tunable] [TunableComment("Range:  DrinkColor[]  Description:  Colors that are availble for unique drinks with no mood")]
        private static DrinkColor[] kUniqueDrinkCustomColors = new DrinkColor[] {DrinkColor.Yellow, DrinkColor.Purple, DrinkColor.Green};

        [Tunable] [TunableComment("Range:  0  Description:  The chance that appropriate quality non-mood unique drinks will have a custom pick")]
        private static float kUniqueDrinkCustomPickChance = 0.5f;

        [Tunable] [TunableComment("Range:  DrinkPick[]  Description:  Picks that are available for unique drinks with no mood")]
        private static DrinkPick[] kUniqueDrinkCustomPicks = new DrinkPick[] {DrinkPick.Black, DrinkPick.Black, DrinkPick.Star};

        /// <summary>
        /// At 0.75, a nicer glass is more likely than a custom color or a custom pick, which are
        /// 0.5 each.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The chance that appropriate quality non-moo drinks will have a nicer glass")]
        private static float kUniqueDrinkCustomGlassChance = 0.75f;

        /// <summary>
        /// Two stars start at Neutral and three stars at VeryNice. Lower qualities reach neither
        /// threshold.
        /// </summary>
        [Tunable] [TunableComment("Range:  Quality  Description:  Quality threshold for showing two stars on drink speech balloons")]
        private static Quality kSpeechBalloonQualityTwoStars = Quality.Neutral;

        [Tunable] [TunableComment("Range:  Quality  Description:  Quality threshold for showing three stars on drink speech balloons")]
        private static Quality kSpeechBalloonQualityThreeStars = Quality.VeryNice;

        /// <summary>
        /// The condition is "above" level 3, so by its description a level-3 celebrity does not
        /// qualify. When it applies, a failure drink counts twice instead of once.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The celebrity level above which failure drinks have a chance of being counted multiple times")]
        private static int kFailureDrinkInfractionCelebrityLevel = 3;

        [Tunable] [TunableComment("Range:  0+  Description:  The number of infractions counted for failure drinks when the receiving Sim is a celebrity or has the appropriate traits")]
        private static int kFailureDrinkInfractionCount = 2;

        /// <summary>
        /// Four traits trigger multiple counting of failure drinks.
        /// </summary>
        [Tunable] [TunableComment("Range:  TraitNames[]  Description:  Traits that cause failure drinks to have a chance of being counted multiple times")]
        private static TraitNames[] kFailureDrinkInfractionTraits = new TraitNames[]
        {
            TraitNames.Evil,
            TraitNames.MeanSpirited,
            TraitNames.Snob,
            TraitNames.HotHeaded
        };

        /// <summary>
        /// Learning needs skill level 4. If the chance grows by 0.05 for each drink, a Sim who has
        /// drunk a recipe three times has 0.15 + 3 × 0.05 = 0.3.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The skill level after which Sims can learn data drinks")]
        private static int kKnownRecipesLearnSkillLevelRequired = 4;

        [Tunable] [TunableComment("Range:  0+  Description:  The base chance of learning a recipe when making it or drinking it")]
        private static float kKnownRecipesLearnChanceBase = 0.15f;

        [Tunable] [TunableComment("Range:  0+  Description:  The increase in base chance of learning a recipe every time a Sim drinks it")]
        private static float kKnownRecipeLearnChanceIncrease = 0.05f;

        /// <summary>
        /// A birthday cake costs twice as much as a pizza (80 and 40).
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The base cost, in Simoleons, to buy a Birthday Cake at a bar")]
        private static int kBuyBirthdayCakeBaseCost = 80;

        [Tunable] [TunableComment("Range:  0+  Description:  The base cost, in Simoleons, to buy a Pizza at a bar")]
        private static int kBuyPizzaBaseCost = 40;

        /// <summary>
        /// The blowtorch needs level 6. The base chance of 0.2 is multiplied by 1.5 for each
        /// encouraged trait: two traits give 0.2 × 1.5 × 1.5 = 0.45, and all three give 0.675.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The minimum drink required to use the blow-torch to make flaming drinks")]
        private static int kFlamingDrinkSkillLevelRequired = 6;

        [Tunable] [TunableComment("Range:  0+  Description:  The base chance that the Sim will use the blowtorch if a drink is not specifically marked as flaming")]
        private static float kFlamingDrinkBaseChance = 0.2f;

        [Tunable] [TunableComment("Range:  0+  Description:  The chance multiplier that the Sim will use the blowtorch for every trait that encourages them to do so")]
        private static float kFlamingDrinkTraitMultiplier = 1.5f;

        /// <summary>
        /// Three traits encourage the blowtorch.
        /// </summary>
        [Tunable] [TunableComment("Range:  TraitNames[]  Description:  The traits that encourage Sims to use the blowtorch and make flaming drinks more often")]
        private static TraitNames[] kFlamingDrinkEncouragedTraits = new TraitNames[]
        {
            TraitNames.Insane,
            TraitNames.PartyAnimal,
            TraitNames.Pyromaniac
        };

        /// <summary>
        /// The putrid cut-off is exclusive ("below Bad"), while the effects minimum on the next
        /// field is inclusive ("minimum Neutral").
        /// </summary>
        [Tunable] [TunableComment("Range:  Quality  Description:  The quality below which drinks will have a putrid effect and material state")]
        private static Quality kPutridEffectQuality = Quality.Bad;

        [Tunable] [TunableComment("Range:  Quality  Description:  The minimum quality required for drinks to yield their standard gameplay effects")]
        private static Quality kRequiredQualityForEffects = Quality.Neutral;

        /// <summary>
        /// Measured in Sim minutes, unlike the hour-based venue times around it.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  How often the exit venue alarm repeats for pushing guests to leave a closed venue (in mins).")]
        private static float kExitVenueAlarmRepeatTime = 5f;

        [Tunable] [TunableComment("Range:  0+  Description:  The maximum number of characters allowed when naming custom drinks")]
        private static int kCustomDrinkTitleMaximumLength = 128;

        /// <summary>
        /// If the effect scales per fruit, a drink with two plasma fruits changes the motive by 10.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The Vampire Thirst motive delta per plasma fruit in dirnks")]
        private static int kPlasmaFruitThirstMotiveDelta = 5;

        /// <summary>
        /// One of only two public tunables here, so it can be read from outside the class.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  Time in hours before a venue opens when the visit lot option is not greyed out")]
        public static float kTimeBeforeVenueOpenWhenAllowedToVisit = 1f;

        [Tunable] [TunableComment("Range:  0+  Description: Chance that an NPC will choose to immediately go home when the venue closes. Be aware that sims might be pushed to leave multiple times")]
        public static float kChanceNPCImmediatelyGoesHomeAfterVenueCloses = 50f;

        /// <summary>
        /// A 2-hour window checked every 15 minutes gives 120 / 15 = 8 checks before closing, each
        /// with a 0.3 chance.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The time delta, in Sim hours, before closing when NPC Sims will start going home")]
        private static float kStaggeredExitTimeDelta = 2f;

        [Tunable] [TunableComment("Range:  0+  Description:  The time interval, in Sim minutes, when we will try to send NPC Sims home when close to closing time")]
        private static float kStaggeredExitTimeInterval = 15f;

        [Tunable] [TunableComment("Range:  0+  Description:  The chance that an NPC Sim will go home when close to closing time")]
        private static float kStaggeredExitChance = 0.3f;

        /// <summary>
        /// 6 is the hour of the day (6 AM). Whether a party has ended is checked every 30 minutes.
        /// </summary>
        [Tunable] [TunableComment("Range:  0+  Description:  The time at which, even with parties going on, venues will close")]
        private static float kTimeOfPartyEnd = 6f;

        [Tunable] [TunableComment("Range:  0+  Description:  The interval, in Sim minutes, at which we check if a party has ended")]
        private static float kPartyEndCheckInterval = 30f;
        /// <summary>
        /// Keyed by the lot's meta-autonomy type, so each type maps to at most one BarData.
        /// </summary>
        private static Dictionary<Lot.MetaAutonomyType, BarData> sData = new Dictionary<Lot.MetaAutonomyType, BarData>();
        /// <summary>
        /// Drink, ingredient and social data are keyed by string. These tables start empty and
        /// carry no persistence attribute.
        /// </summary>
        private static PairedListDictionary<string, DrinkData> sDrinks = new PairedListDictionary<string, DrinkData>();
        private static PairedListDictionary<string, IngredientData> sIngredients = new PairedListDictionary<string, IngredientData>();
        private static PairedListDictionary<string, SocialData> sSocials = new PairedListDictionary<string, SocialData>();
        /// <summary>
        /// The mood data and venue helpers are plain lists, so their entries have no key.
        /// </summary>
        private static List<MoodData> sMoods = new List<MoodData>();
        private static List<BartendingVenueHelper> sHelpers = new List<BartendingVenueHelper>();

        /// <summary>
        /// The only field here marked PersistableStatic. Each ulong key maps to a Party paired with
        /// an int.
        /// </summary>
        [PersistableStatic(false)]
        private static PairedListDictionary<ulong, Pair<Party, int>> sOpenBarTabs = new PairedListDictionary<ulong, Pair<Party, int>>();
    }
}
