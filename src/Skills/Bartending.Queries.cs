/*
 * Answers bartending queries: drink quality, drinker reactions, prices, tips, venue hours, glass
 * and visual states, and mood choice. Most venue queries look up a BarData through TryGetBarData
 * and fall back to tuning defaults when the venue type has none. Mood queries scan sMoods through
 * GetMoodData. Crafted quality comes from a raw score (GetQualityValue) or from mood or custom
 * data, and passes through GetQualityAfterLifetimeAchievementAdjustements.
 * GetAdjustedQualityForDrink then adjusts the stored quality for each drinker before
 * GetReactionNameForDrink turns it into a reaction. The instance members read per-skill state:
 * made-drink counts and mDrinksAboutToBeNamed, which NameDrinkAfter fills and OnNamedDrinkAfter
 * consumes.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Skills;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Skills
{
    public partial class Bartending : Skill
    {
        /// <summary>
        /// Thresholds are tested from best to worst, so the first one the adjusted quality meets or
        /// beats decides the reaction. A quality below kReactionThresholdBad falls through to the
        /// nauseous reaction. The returned strings are the same constants that the IsReaction
        /// helpers compare against.
        /// </summary>
        public static string GetReactionNameForDrink(Sim actor, Drink drink)
        {
            Quality quality = GetAdjustedQualityForDrink(actor, drink);
            string result;
            if (QualityHelper.ComparesTo(quality, kReactionThresholdGood, QualityComparison.EqualOrBetter))
            {
                result = kReactionGood;
            }
            else if (QualityHelper.ComparesTo(quality, kReactionThresholdNeutral, QualityComparison.EqualOrBetter))
            {
                result = kReactionNeutral;
            }
            else if (QualityHelper.ComparesTo(quality, kReactionThresholdBad, QualityComparison.EqualOrBetter))
            {
                result = kReactionBad;
            }
            else
            {
                result = kReactionNauseous;
            }
            return result;
        }

        /// <summary>
        /// Works from the drink's stored quality and adjusts it for this drinker only, without
        /// writing back to the drink. Ingredients missing from sIngredients are skipped. Each
        /// reaction whose ShouldReact accepts the actor boosts the running quality in ingredient
        /// order.
        /// </summary>
        public static Quality GetAdjustedQualityForDrink(Sim actor, Drink drink)
        {
            Quality result = drink.Quality;
            // An Insane drinker of a Crazy-mood drink starts from Perfect, but the ingredient
            // reactions below still apply on top of it, so a negative modifier can lower it again.
            if (actor.HasTrait(TraitNames.Insane) && drink.Mood == DrinkMood.Crazy)
            {
                result = Quality.Perfect;
            }
            IngredientData ingredientData;
            foreach (Ingredient ingredient in drink.Ingredients)
            {
                if (sIngredients.TryGetValue(ingredient.Key, out ingredientData))
                {
                    foreach (IngredientData.IngredientReactionData ingredientReactionData in ingredientData.Reactions)
                    {
                        if (ingredientReactionData.ShouldReact(actor))
                        {
                            result = QualityHelper.GetBoostedQuality(result, ingredientReactionData.QualityModifier);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sums independent contributions into a float score that QualityHelper.GetQuality later
        /// turns into a Quality. Skill maps minSkill..maxSkill onto 0..skillContribution, and mood
        /// maps the full mood range onto moodMin..moodMax. The number of times the drink was made
        /// maps 0..numberTarget onto 0..numberContribution. For example, with minSkill 0, maxSkill
        /// 10, skillContribution 4 and skill level 5, the skill term is 2.
        /// </summary>
        public static float GetQualityValue(float minSkill, float maxSkill, float skillContribution, float skillLevel, float moodMin, float moodMax, float mood, float numberTarget, float numberContribution, int number, IEnumerable<Ingredient> ingredients)
        {
            float result = 0f;
            result += MathHelpers.LinearInterpolate(minSkill, maxSkill, 0f, skillContribution, skillLevel);
            result += MathHelpers.LinearInterpolate(MoodManager.kMoodMinValue, MoodManager.kMoodSuperBarEnd, moodMin, moodMax, mood);
            result += MathHelpers.LinearInterpolate(0f, numberTarget, 0f, numberContribution, number);
            foreach (Ingredient current in ingredients)
            {
                // Each ingredient's quality is read on a 1 to 11 scale and mapped onto that
                // ingredient's own DrinkQualityMin..Max, so every extra ingredient adds another
                // term.
                result += MathHelpers.LinearInterpolate(1f, 11f, current.Data.DrinkQualityMin, current.Data.DrinkQualityMax, (float)current.GetQuality());
            }
            // The Gaussian term means identical inputs can still produce different scores.
            result += RandomUtil.RandomFloatGaussianDistribution(kDrinkQualityContributionSkewMinimum, kDrinkQualityContributionSkewMaximum);
            return result;
        }

        /// <summary>
        /// Handles drinks defined by DrinkData. An actor without the Bartending skill gets Neutral
        /// and skips the lifetime and trait adjustments entirely, unlike the mood and custom
        /// overloads.
        /// </summary>
        public static Quality GetQualityForDrink(Sim actor, DrinkData drinkData, IEnumerable<Ingredient> ingredients)
        {
            Bartending skill = actor.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);
            if (skill != null)
            {
                int num;
                // TryGetValue leaves num at 0 for a drink never made, so the count term
                // contributes nothing.
                skill.mNumberOfDataDrinksMade.TryGetValue(drinkData.Name, out num);
                // NPCs use a fixed mood value of 50 instead of reading their mood manager.
                float moodVal = actor.IsNPC ? 50f : actor.MoodManager.MoodValue;
                return GetQualityAfterLifetimeAchievementAdjustements(actor, QualityHelper.GetQuality(GetQualityValue(0f, skill.MaxSkillLevel, kUniqueDrinkQualityContributionSkill, skill.SkillLevel, kUniqueDrinkQualityContributionMoodMin, kUniqueDrinkQualityContributionMoodMax, moodVal, kUniqueDrinkQualityContributionNumberTarget, kUniqueDrinkQualityContributionNumber, num, ingredients)), drinkData.Mood);
            }
            return Quality.Neutral;
        }

        /// <summary>
        /// An unknown mood yields Neutral, but the bartender, lifetime and trait adjustments still
        /// run on it.
        /// </summary>
        private static Quality GetQualityForDrink(Sim actor, DrinkMood mood, IEnumerable<Ingredient> ingredients)
        {
            Quality quality = Quality.Neutral;
            MoodData moodData = GetMoodData(mood);
            if (moodData != null)
            {
                quality = moodData.GetQuality(actor, ingredients);
            }
            return GetQualityAfterLifetimeAchievementAdjustements(actor, quality, mood);
        }

        /// <summary>
        /// The custom data computes its own base quality, and the data's mood decides whether the
        /// mood boost applies.
        /// </summary>
        private static Quality GetQualityForDrink(Sim actor, CustomDrinkData data, IEnumerable<Ingredient> ingredients)
        {
            return GetQualityAfterLifetimeAchievementAdjustements(actor, data.GetQuality(actor, ingredients), data.Mood);
        }

        /// <summary>
        /// Applies adjustments in a fixed order: bartender override, mood boost, minimum floor,
        /// trait boost. A sim in BartenderService or with the Bartender role ignores the incoming
        /// quality and gets a random level in the venue's drink range, or in the default range.
        /// Because the floor comes after the mood boost, the result is at least the floor. The
        /// trait boost can then raise it further. A null actor returns the quality unchanged.
        /// </summary>
        private static Quality GetQualityAfterLifetimeAchievementAdjustements(Sim actor, Quality quality, DrinkMood mood)
        {
            if (actor != null)
            {
                if (actor.Service is BartenderService || actor.SimDescription.AssignedRole is Bartender)
                {
                    Quality value = kBartenderDefaultDrinkQualityMinimum;
                    Quality value2 = kBartenderDefaultDrinkQualityMaximum;
                    BarData barData;
                    if (TryGetBarData(actor.LotCurrent.GetMetaAutonomyType, out barData))
                    {
                        value = barData.DrinkQualityMinimum;
                        value2 = barData.DrinkQualityMaximum;
                    }
                    // Casting the enum bounds to int and back picks a quality level between the
                    // two bounds.
                    quality = (Quality)RandomUtil.GetInt((int)value, (int)value2);
                }
                Bartending skill = actor.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);

                if (skill != null)
                {
                    // The mood boost only counts for real moods; None and Regular are excluded by
                    // IsMood.
                    if (skill.LifetimeOpportunityMoodDrinksCompleted && Bartending.IsMood(mood))
                    {
                        quality = QualityHelper.GetBoostedQuality(quality, kLifetimeOpportunityMoodQualityBoost);
                    }
                    if (skill.LifetimeOpportunityTotalDrinksCompleted)
                    {
                        // Math.Max on the underlying values treats a larger enum value as the
                        // higher quality and raises the result to at least
                        // kLifetimeOpportunityTotalMinimumQuality.
                        quality = (Quality)Math.Max((int)quality, (int)kLifetimeOpportunityTotalMinimumQuality);
                    }
                    if (actor.HasTrait(TraitNames.BetterBartender))
                    {
                        quality = QualityHelper.GetBoostedQuality(quality, TraitTuning.BetterBartenderQualityBoostOnCraftedDrinks);
                    }
                }
            }
            return quality;
        }

        /// <summary>
        /// Venues without bar data require only Neutral.
        /// </summary>
        public static Quality GetRequiredQualityForVenue(Lot.MetaAutonomyType venueType)
        {
            BarData barData;
            if (TryGetBarData(venueType, out barData))
            {
                return barData.QualityMinimum;
            }
            return Quality.Neutral;
        }

        /// <summary>
        /// The defaults stand unless the venue has bar data with hours. Otherwise the shift starts
        /// at opening minus kBartenderStartTimeDelta and ends at closing plus
        /// kBartenderEndTimeDelta. For example, opening at 18 with a delta of 1 gives a start of
        /// 17.
        /// </summary>
        public static void GetRoleTimes(out float startTime, out float endTime, Lot.MetaAutonomyType venueType)
        {
            startTime = kBartenderDefaultStartTime;
            endTime = kBartenderDefaultEndTime;
            BarData barData;
            if (TryGetBarData(venueType, out barData))
            {
                if (barData.HasHours())
                {
                    startTime = barData.HourOpen - kBartenderStartTimeDelta;
                    endTime = barData.HourClose + kBartenderEndTimeDelta;
                }
            }
        }

        /// <summary>
        /// On a false return the ref arguments keep whatever values the caller passed in.
        /// </summary>
        public static bool TryGetHoursOfOperation(Lot lot, ref float openHour, ref float closingHour)
        {
            BarData barData;
            if (TryGetBarData(lot.GetMetaAutonomyType, out barData))
            {
                if (barData.HasHours())
                {
                    openHour = barData.HourOpen;
                    closingHour = barData.HourClose;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only lots with regular hours qualify, so a party on a lot without hours still returns
        /// false.
        /// </summary>
        public static bool TryGetHoursOfOperationExtended(Lot lot, ref float openHour, ref float closingHour)
        {
            if (TryGetHoursOfOperation(lot, ref openHour, ref closingHour))
            {
                List<BachelorParty> situations = Situation.GetSituations<BachelorParty>();
                foreach (BachelorParty situation in situations)
                {
                    // The first started BachelorParty on this lot replaces the closing hour with
                    // kTimeOfPartyEnd. The opening hour is kept.
                    if (situation.Lot == lot && situation.Started)
                    {
                        closingHour = kTimeOfPartyEnd;
                        break;
                    }
                }
                return true;
            }
            return false;
        }

        private static DrinkColor GetColorForMood(DrinkMood mood)
        {
            MoodData moodData = GetMoodData(mood);
            if (moodData != null)
            {
                return moodData.Color;
            }
            return DrinkColor.None;
        }

        /// <summary>
        /// A putrid drink ignores its colour and uses its own fixed values, matching
        /// GetMaterialStateName.
        /// </summary>
        private static void GetRgbValuesForDrink(Drink drink, out float r, out float g, out float b)
        {
            if (IsDrinkPutrid(drink))
            {
                r = 0.42f;
                g = 0.39f;
                b = 0.28f;
                return;
            }
            switch (drink.Color)
            {
                case DrinkColor.Green:
                    r = 0.2f;
                    g = 0.5f;
                    b = 0.2f;
                    return;
                case DrinkColor.Orange:
                    r = 0.94f;
                    g = 0.56f;
                    b = 0.23f;
                    return;
                case DrinkColor.Purple:
                    r = 0.57f;
                    g = 0.1f;
                    b = 0.92f;
                    return;
                case DrinkColor.Rainbow:
                    // Each channel is drawn fresh on every call, so a Rainbow drink gets a
                    // different colour each time it is queried.
                    r = RandomUtil.GetFloat(1f);
                    g = RandomUtil.GetFloat(1f);
                    b = RandomUtil.GetFloat(1f);
                    return;
                case DrinkColor.Red:
                    r = 1f;
                    g = 0f;
                    b = 0.09f;
                    return;
                case DrinkColor.Yellow:
                    r = 1f;
                    g = 0.96f;
                    b = 0f;
                    return;
                case DrinkColor.None:
                    r = 0.34f;
                    g = 0.33f;
                    b = 0.5f;
                    return;
            }
            // Covers enum values not listed in the switch, using the same values as None.
            r = 0.34f;
            g = 0.33f;
            b = 0.5f;
        }

        private static DrinkGlass GetGlassForMood(DrinkMood mood)
        {
            MoodData moodData = GetMoodData(mood);
            if (moodData != null)
            {
                return moodData.Glass;
            }
            return DrinkGlass.Bar;
        }

        private static DrinkPick GetPickForMood(DrinkMood mood)
        {
            MoodData moodData = GetMoodData(mood);
            if (moodData != null)
            {
                return moodData.Pick;
            }
            return DrinkPick.None;
        }

        /// <summary>
        /// Priority is custom data, then data drink, then the mood table. An unknown mood gives the
        /// Bar glass.
        /// </summary>
        public static DrinkGlass GetGlassForDrink(DrinkData data, CustomDrinkData customData, DrinkMood mood)
        {
            DrinkGlass drinkGlass;
            if (customData != null)
            {
                drinkGlass = customData.Glass;
            }
            else if (data != null)
            {
                drinkGlass = data.Glass;
            }
            else
            {
                drinkGlass = GetGlassForMood(mood);
            }
            return drinkGlass;
        }

        /// <summary>
        /// Maps a glass object back to its type by instance name, the reverse of
        /// GetObjectInstanceNameForGlass. Both round names map to Round. A null name or any other
        /// name is treated as Bar.
        /// </summary>
        private static DrinkGlass GetGlassFromObject(GameObject glass)
        {
            string text = glass.ObjectInstanceName;
            if (text != null)
            {
                if (text == kGlassNameParty)
                {
                    return DrinkGlass.Party;
                }
                if (text == kGlassNameRound || text == kGlassNameRoundEP10)
                {
                    return DrinkGlass.Round;
                }
            }
            return DrinkGlass.Bar;
        }

        /// <summary>
        /// The cake price is scaled by the venue multiplier but gets no happy-hour discount, unlike
        /// pizza, drinks and food. The int cast truncates, so 25 times 1.5 gives 37.
        /// </summary>
        public static int GetCostForBirthdayCake(Lot.MetaAutonomyType venueType)
        {
            float num = kBuyBirthdayCakeBaseCost;
            BarData barData;
            if (TryGetBarData(venueType, out barData))
            {
                num *= barData.PriceMultiplier;
            }
            return (int)num;
        }

        public static int GetCostForPizza(Lot.MetaAutonomyType venueType)
        {
            float num = kBuyPizzaBaseCost;
            BarData barData;
            if (TryGetBarData(venueType, out barData))
            {
                num *= barData.PriceMultiplier;
                if (barData.IsHappyHour())
                {
                    num *= barData.HappyHourPriceMultiplier;
                }
            }
            return (int)num;
        }

        /// <summary>
        /// The base price comes from DrinkData for data drinks and from MoodData otherwise. If
        /// either is missing the price is 0, and multipliers leave it at 0. The venue multiplier
        /// and, during happy hour, the happy-hour multiplier then apply before truncation.
        /// </summary>
        public static int GetCostForDrink(DrinkDescription description, Lot.MetaAutonomyType venueType)
        {
            float value = 0f;
            if (description.IsDataDrink)
            {
                DrinkData data = description.Data;
                if (data != null)
                {
                    value = data.Price;
                }
            }
            else
            {
                MoodData moodData = GetMoodData(description.Mood);
                if (moodData != null)
                {
                    value = moodData.Price;
                }
            }
            BarData barData;
            if (TryGetBarData(venueType, out barData))
            {
                value *= barData.PriceMultiplier;
                if (barData.IsHappyHour())
                {
                    value *= barData.HappyHourPriceMultiplier;
                }
            }
            return (int)value;
        }

        public static int GetCostForFood(Recipe recipe, Lot.MetaAutonomyType venueType)
        {
            float num = recipe.VenueValue;
            BarData barData;
            if (TryGetBarData(venueType, out barData))
            {
                num *= barData.PriceMultiplier;
                if (barData.IsHappyHour())
                {
                    num *= barData.HappyHourPriceMultiplier;
                }
            }
            return (int)num;
        }

        /// <summary>
        /// Venues without bar data serve Neutral food.
        /// </summary>
        public static Quality GetFoodQuality(Lot.MetaAutonomyType venueType)
        {
            BarData barData;
            if (TryGetBarData(venueType, out barData))
            {
                return (Quality)RandomUtil.GetInt((int)barData.FoodQualityMinimum, (int)barData.FoodQualityMaximum);
            }
            return Quality.Neutral;
        }

        /// <summary>
        /// Any pick not listed, including None, uses the no-pick geometry state.
        /// </summary>
        public static string GetGeometryStateName(DrinkPick pick)
        {
            DrinkPick drinkPick = pick;
            switch (drinkPick)
            {
                case DrinkPick.Black:
                    return "pickBlack";
                case DrinkPick.Blue:
                    return "pickBlue";
                case DrinkPick.Heart:
                    return "pickHearts";
                case DrinkPick.Lightning:
                    return "pickLightning";
                case DrinkPick.Meter:
                    return "pickMeter";
                case DrinkPick.Plumbob:
                    return "pickPlumbob";
                case DrinkPick.Question:
                    return "pickQuestion";
                case DrinkPick.Red:
                    return "pickRed";
                case DrinkPick.Star:
                    return "pickStar";
                default:
                    break;
            }
            return "drinkNoPick";
        }

        /// <summary>
        /// Putrid drinks take the putrid material regardless of their colour.
        /// </summary>
        public static string GetMaterialStateName(Drink drink)
        {
            if (IsDrinkPutrid(drink))
            {
                return "drinkPutrid";
            }
            return GetMaterialStateName(drink.Color);
        }

        /// <summary>
        /// Colours not listed, including None, fall back to "default".
        /// </summary>
        private static string GetMaterialStateName(DrinkColor color)
        {
            DrinkColor drinkColor = color;
            switch (drinkColor)
            {
                case DrinkColor.Green:
                    return "drinkGreen";
                case DrinkColor.Orange:
                    return "drinkOrange";
                case DrinkColor.Purple:
                    return "drinkPurple";
                case DrinkColor.Rainbow:
                    return "drinkRainbow";
                case DrinkColor.Red:
                    return "drinkRed";
                case DrinkColor.Yellow:
                    return "drinkYellow";
                default:
                    break;
            }
            return "default";
        }

        /// <summary>
        /// Moods without an icon, such as Regular and None, return an empty string.
        /// </summary>
        private static string GetIconNameForMood(DrinkMood mood)
        {
            DrinkMood drinkMood = mood;
            switch (drinkMood)
            {
                case DrinkMood.Crazy:
                    return "drinktype_i_crazy";
                case DrinkMood.Energy:
                    return "drinktype_i_energy";
                case DrinkMood.Party:
                    return "drinktype_i_party";
                case DrinkMood.Romantic:
                    return "drinktype_i_romantic";
                case DrinkMood.SkillGain:
                    return "drinktype_i_skillgain";
                case DrinkMood.WashWorry:
                    return "drinktype_i_negmoodletremoval";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A linear scan where the first entry with the mood wins, so later duplicates are never
        /// seen. Null tells callers to use their own fallback.
        /// </summary>
        private static MoodData GetMoodData(DrinkMood mood)
        {
            foreach (MoodData current in sMoods)
            {
                if (current.Mood == mood)
                {
                    return current;
                }
            }
            return null;
        }

        /// <summary>
        /// An unknown mood gives 0, so it adds no mood share to the tip.
        /// </summary>
        private static float GetTipMultiplierForMood(DrinkMood mood)
        {
            MoodData moodData = GetMoodData(mood);
            if (moodData != null)
            {
                return moodData.TipMultiplier;
            }
            return 0f;
        }

        /// <summary>
        /// Returns 0 for residential lots and for selectable drinkers. With bar data, the tip sums
        /// these parts: ingredient worth weighted by ingredient quality, a mood share of the price,
        /// a unique-drink share, and a quality share. The total is then capped at price times
        /// PriceCapMultiplier. Without bar data the tip stays 0, because the lifetime multiplier
        /// only scales it. For example, a price of 20 with a cap multiplier of 2 caps the tip at
        /// 40.
        /// </summary>
        public static int GetTipAmount(Sim actor, Sim creator, Drink drink, Lot.MetaAutonomyType venueType, DrinkDescription requestedDrink)
        {
            float num = 0f;
            if (venueType != Lot.MetaAutonomyType.Residential && !actor.IsSelectable)
            {
                BarData barData;
                if (TryGetBarData(venueType, out barData))
                {
                    // The price is taken from the requested drink, not the drink served, so all
                    // price-based parts follow what was ordered.
                    float num2 = GetCostForDrink(requestedDrink, venueType);
                    float num4 = num2 * barData.PriceCapMultiplier;
                    foreach (Ingredient current in drink.Ingredients)
                    {
                        // Ingredient quality on the 1 to 11 scale maps onto the ingredient
                        // multiplier range, which scales that ingredient's Value.
                        float num3 = MathHelpers.LinearInterpolate(1f, 11f, kIngredientMultiplierMinimum, kIngredientMultiplierMaximum, (float)current.GetQuality());
                        num += current.Value * num3;
                    }
                    // The notice fires when ingredient worth alone already exceeds the cap, before
                    // the other parts are added.
                    if (num > num4)
                    {
                        creator.ShowTNSIfSelectable(LocalizeString(creator.IsFemale, "BartenderExpensiveIngredients", new object[0]), StyledNotification.NotificationStyle.kGameMessagePositive, actor.ObjectId, creator.ObjectId);
                    }
                    num += num2 * GetTipMultiplierForMood(drink.Mood);
                    if (drink.IsUniqueDrink)
                    {
                        num += num2 * kTipMultiplierUniqueDrink;
                    }
                    float num5 = 0f;
                    // The quality share applies only when the drink meets the venue minimum. It is
                    // interpolated across QualityMinimum..QualityMaximum, and below the minimum it
                    // adds nothing.
                    if (QualityHelper.ComparesTo(drink.Quality, barData.QualityMinimum, QualityComparison.EqualOrBetter))
                    {
                        num5 = MathHelpers.LinearInterpolate((float)barData.QualityMinimum, (float)barData.QualityMaximum, kTipMultiplierMinimum, kTipMultiplierMaximum, (float)drink.Quality);
                    }
                    if (actor.HasTrait(TraitNames.Frugal))
                    {
                        // The Frugal trait scales only the quality share, not the ingredient, mood
                        // or unique parts.
                        num5 *= kTipMultiplierTraitFrugal;
                    }
                    num += num2 * num5;
                    num = Math.Min(num, num4);
                }
                Bartending skill = creator.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);
                if (skill != null && skill.LifetimeOpportunityServedDrinksCompleted)
                {
                    // This is applied after the cap, so a creator with this lifetime reward can
                    // earn tips above the cap.
                    num *= kLifetimeOpportunityServedTipMultiplier;
                }
            }
            return (int)num;
        }

        /// <summary>
        /// Picks who speaks a notification. The first sim on the lot with BartenderService is
        /// chosen. Failing that, the first household member at home, young adult or older, other
        /// than the actor. Otherwise the object holding the actor's posture.
        /// </summary>
        private static ObjectGuid GetTnsSpeakerForResidentialLot(Sim actor)
        {
            foreach (Sim current in actor.LotCurrent.GetSims())
            {
                if (current.Service is BartenderService)
                {
                    return current.ObjectId;
                }
            }
            if (actor.LotCurrent.Household != null)
            {
                foreach (Sim current2 in actor.LotCurrent.Household.Sims)
                {
                    if (current2.IsAtHome && current2.SimDescription.YoungAdultOrAbove && current2 != actor)
                    {
                        return current2.ObjectId;
                    }
                }
            }
            return actor.Posture.Container.ObjectId;
        }

        /// <summary>
        /// Builds a name by filling the localized format with six localized parts.
        /// </summary>
        public static string GetGeneratedDrinkName()
        {
            string name = LocalizeString("NameGeneratorOverallAdjective");
            string name2 = LocalizeString("NameGeneratorElement");
            string name3 = LocalizeString("NameGeneratorNumberModifier");
            string name4 = LocalizeString("NameGeneratorAdjective");
            string name5 = LocalizeString("NameGeneratorDrink");
            string name6 = LocalizeString("NameGeneratorSuffix");
            string text = LocalizeString("NameGeneratorFormat", new object[]
            {
                name,
                name2,
                name3,
                name4,
                name5,
                name6
            });
            // '#' is removed, runs of spaces are collapsed and the ends trimmed, so empty parts
            // leave no gaps.
            text = text.Replace("#", string.Empty);
            // Each pass halves runs of spaces, so the loop repeats until none remain. For example,
            // "Big  #  Drink" becomes "Big    Drink", then "Big  Drink", then "Big Drink".
            while (text.Contains("  "))
            {
                text = text.Replace("  ", " ");
            }
            return text.Trim();
        }

        /// <summary>
        /// The happy-hour start is always passed, even to the plain token. A lot that is not a bar
        /// with hours gets an empty string.
        /// </summary>
        public static string GetHoursOfOperation(Lot lot)
        {
            BarData barData;
            if (TryGetBarData(lot.GetMetaAutonomyType, out barData) && barData.HasHours())
            {
                string token = "VenueTooltip";
                if (barData.HasHappyHour())
                {
                    token = "VenueTooltipHappyHour";
                }
                return LocalizeString(token, new object[]
                {
                    barData.HourOpen,
                    barData.HourClose,
                    barData.HappyHourStart
                });
            }
            return string.Empty;
        }

        /// <summary>
        /// Weighted by rarity and limited to moods the owner's skill level has unlocked.
        /// </summary>
        private DrinkMood GetMoodForDrink()
        {
            return GetBestMoodFor(SkillOwner, MoodData.Weight.Rarity, true);
        }

        /// <summary>
        /// Weighted by popularity and limited to moods the owner's skill level has unlocked.
        /// </summary>
        public DrinkMood GetRandomMoodForDrink()
        {
            return GetBestMoodFor(SkillOwner, MoodData.Weight.Popularity, true);
        }

        /// <summary>
        /// Uses popularity weights with no skill gate, so every mood in sMoods can be chosen.
        /// </summary>
        private static DrinkMood GetBestMoodFor(Sim actor)
        {
            return GetBestMoodFor(actor.SimDescription, MoodData.Weight.Popularity, false);
        }

        /// <summary>
        /// Weighted random choice over sMoods. Each weight starts at Rarity or Popularity, gains 1
        /// for each encouraged trait the sim has and loses 1 for each discouraged one, then is
        /// floored at 0. For example, popularity 2 with one encouraged and two discouraged traits
        /// gives a weight of 1. If no mood qualifies, for instance when the sim is gated but has no
        /// Bartending skill, Regular is returned.
        /// </summary>
        private static DrinkMood GetBestMoodFor(SimDescription actor, MoodData.Weight weightType, bool skillGated)
        {
            List<DrinkMood> list = new List<DrinkMood>();
            List<float> list2 = new List<float>();
            Skill skill = null;
            if (skillGated)
            {
                skill = actor.SkillManager.GetElement(SkillNames.Bartending);
            }
            foreach (MoodData current in sMoods)
            {
                // When gated, the sim's skill level must reach the mood's LevelUnlock.
                if (!skillGated || (skill != null && skill.SkillLevel >= current.LevelUnlock))
                {
                    float num = current.Rarity;
                    if (weightType == MoodData.Weight.Popularity)
                    {
                        num = current.Popularity;
                    }
                    foreach (TraitNames current2 in current.TraitsEncouraged)
                    {
                        if (actor.HasTrait((ulong)current2))
                        {
                            num += 1f;
                        }
                    }
                    foreach (TraitNames current3 in current.TraitsDiscouraged)
                    {
                        if (actor.HasTrait((ulong)current3))
                        {
                            num -= 1f;
                        }
                    }
                    list.Add(current.Mood);
                    list2.Add(Math.Max(0f, num));
                }
            }
            if (list.Count > 0)
            {
                float chosenWeight;
                return RandomUtil.GetWeightedRandomObjectFromList<DrinkMood>(list2, list, out chosenWeight);
            }
            return DrinkMood.Regular;
        }

        /// <summary>
        /// A mood never made returns 0.
        /// </summary>
        public int GetNumberOfMoodDrinksMade(DrinkMood mood)
        {
            int result;
            mNumberOfSpecificMoodDrinksMade.TryGetValue(mood, out result);
            return result;
        }

        /// <summary>
        /// Party uses the party name, and any glass other than Party or Round uses the bar name.
        /// Round picks its name by whether ProductVersion.EP3 is installed. GetGlassFromObject
        /// accepts both round names.
        /// </summary>
        private static string GetObjectInstanceNameForGlass(DrinkGlass glass)
        {
            DrinkGlass drinkGlass = glass;
            if (drinkGlass == DrinkGlass.Party)
            {
                return kGlassNameParty;
            }
            if (drinkGlass != DrinkGlass.Round)
            {
                return kGlassNameBar;
            }
            if (GameUtils.IsInstalled(ProductVersion.EP3))
            {
                return kGlassNameRound;
            }
            return kGlassNameRoundEP10;
        }

        /// <summary>
        /// Chooses the same way as GetObjectInstanceNameForGlass, so a glass's name and product
        /// version stay consistent.
        /// </summary>
        private static ProductVersion GetProductVersionForGlass(DrinkGlass glass)
        {
            DrinkGlass drinkGlass = glass;
            if (drinkGlass != DrinkGlass.Party && drinkGlass != DrinkGlass.Round)
            {
                return ProductVersion.BaseGame;
            }
            if (GameUtils.IsInstalled(ProductVersion.EP3))
            {
                return ProductVersion.EP3;
            }
            return ProductVersion.EP10;
        }

        public static bool IsActiveBarVenueRole(Sim sim)
        {
            Role assignedRole = sim.SimDescription.AssignedRole;
            // Both Bartender and Bouncer count, but only while the role is active.
            return assignedRole != null && assignedRole.IsActive && (assignedRole is Bartender || assignedRole is Bouncer);
        }

        public static bool IsBarVenue(Lot lot)
        {
            BarData barData;
            // A venue counts as a bar only when it has bar data that defines hours.
            return TryGetBarData(lot.GetMetaAutonomyType, out barData) && barData.HasHours();
        }

        public static bool IsCocktailGlass(GameObject glass)
        {
            // Any glass not recognised as Party or Round is a plain bar glass.
            return GetGlassFromObject(glass) != DrinkGlass.Bar;
        }

        public static bool IsMood(DrinkMood mood)
        {
            return mood != DrinkMood.None && mood != DrinkMood.Regular;
        }

        private static bool IsDrinkPutrid(Drink drink)
        {
            // Uses the drink's stored quality, not the per-drinker adjusted quality.
            return QualityHelper.ComparesTo(drink.Quality, kPutridEffectQuality, QualityComparison.EqualOrWorse);
        }

        public static bool IsReactionNaseous(string reactionName)
        {
            return reactionName == kReactionNauseous;
        }

        public static bool IsReactionNegative(string reactionName)
        {
            // Bad and nauseous both count as negative; neutral is neither negative nor positive.
            return reactionName == kReactionNauseous || reactionName == kReactionBad;
        }

        public static bool IsReactionPositive(string reactionName)
        {
            return reactionName == kReactionGood;
        }

        /// <summary>
        /// Keeps one pending drink per target, so a later call replaces an earlier one.
        /// </summary>
        public void NameDrinkAfter(Sim target, CustomDrinkData data)
        {
            mDrinksAboutToBeNamed[target.SimDescription.SimDescriptionId] = data;
        }

        /// <summary>
        /// Only snobs and celebrities can refuse, and only when their pending drink is below
        /// kNameDrinkAfterCelebrityQuality. A target with no pending entry is accepted.
        /// </summary>
        public bool IsNamedDrinkAcceptableForSim(Sim target)
        {
            if (target.HasTrait(TraitNames.Snob) || target.SimDescription.IsCelebrity)
            {
                CustomDrinkData customDrinkData;
                if (mDrinksAboutToBeNamed.TryGetValue(target.SimDescription.SimDescriptionId, out customDrinkData))
                {
                    return QualityHelper.ComparesTo(customDrinkData.Quality, kNameDrinkAfterCelebrityQuality, QualityComparison.EqualOrBetter);
                }
            }
            return true;
        }

        public static bool IsSimAllowedToBartend(Sim actor, Lot.MetaAutonomyType venueType)
        {
            Bartending skill = actor.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);
            if (skill != null)
            {
                BarData barData;
                // If the venue has no bar data, any sim with the skill may bartend; otherwise the
                // skill level must meet the venue's requirement.
                return !TryGetBarData(venueType, out barData) || skill.SkillLevel >= barData.SkillLevelRequired;
            }
            // Without the skill, only resort bar workers qualify, and only when
            // ProductVersion.EP10 is installed.
            return GameUtils.IsInstalled(ProductVersion.EP10) && actor.Service is ResortWorkerBar;
        }

        public static bool IsPizzaAvailable(Lot.MetaAutonomyType venueType)
        {
            BarData barData;
            return TryGetBarData(venueType, out barData) && barData.IsPizzaAvailable;
        }

        public static bool IsVenueDiveBar(Lot.MetaAutonomyType venueType)
        {
            return venueType == Lot.MetaAutonomyType.DiveBarCriminal || venueType == Lot.MetaAutonomyType.DiveBarIrish || venueType == Lot.MetaAutonomyType.DiveBarSports;
        }

        public static bool IsVenueCocktailLounge(Lot.MetaAutonomyType venueType)
        {
            // True for the Asian, Celebrity and Vampire lounge types.
            Lot.MetaAutonomyType metaAutonomyType = venueType;
            if (metaAutonomyType != Lot.MetaAutonomyType.CocktailLoungeAsian && metaAutonomyType != Lot.MetaAutonomyType.CocktailLoungeCelebrity)
            {
                return venueType == Lot.MetaAutonomyType.CocktailLoungeVampire;
            }
            return true;
        }

        public static bool IsVenueDanceClub(Lot.MetaAutonomyType venueType)
        {
            return venueType == Lot.MetaAutonomyType.DanceClubLiveMusic || venueType == Lot.MetaAutonomyType.DanceClubPool || venueType == Lot.MetaAutonomyType.DanceClubRave;
        }

        public static bool IsVenueNightlifeVenue(Lot.MetaAutonomyType venueType)
        {
            return IsVenueDiveBar(venueType) || IsVenueCocktailLounge(venueType) || IsVenueDanceClub(venueType);
        }

        /// <summary>
        /// The pending entry is removed before the dialog opens, so each naming is consumed once.
        /// Empty input keeps the drink's current name. The event is sent before NameAfter applies
        /// the new name.
        /// </summary>
        public void OnNamedDrinkAfter(Sim target)
        {
            CustomDrinkData customDrinkData;
            if (mDrinksAboutToBeNamed.TryGetValue(target.SimDescription.SimDescriptionId, out customDrinkData))
            {
                mDrinksAboutToBeNamed.Remove(target.SimDescription.SimDescriptionId);
                string title = LocalizeString(target.IsFemale, "NameDrinkAfterDialogTitle", new object[]
				{
					target
				});
                string prompt = LocalizeString(target.IsFemale, "NameDrinkAfterDialogPrompt", new object[]
				{
					target,
					customDrinkData.Name
				});
                string newName = StringInputDialog.Show(title, prompt, LocalizeString(target.IsFemale, "NameDrinkAfterDialogDefaultText", new object[]
				{
					target,
					customDrinkData.Name
				}), false, kCustomDrinkTitleMaximumLength);
                if (string.IsNullOrEmpty(newName))
                {
                    newName = customDrinkData.Name;
                }
                EventTracker.SendEvent(EventTypeId.kNamedDrinkAfter, SkillOwner.CreatedSim, target);
                customDrinkData.NameAfter(target, newName);
            }
        }
    }
}
