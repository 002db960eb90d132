/*
 * Tracks a Sim's drink-mixing statistics and reacts to bartending events: mixing a drink, serving
 * or failing to serve a customer, and ending a bartending shift. OnMixedDrink updates counters and
 * may pass a recipe key to OnTryToLearnHowToMakeDrink, which keeps a per-recipe learn chance that
 * grows after each failed roll. Mixing, learning and serving all finish by calling
 * TestForNewLifetimeOpp. Bar earnings go into a lifetime total and a session total, and
 * OnStopBartending reports the session total and then resets it. Static helpers look up bar data
 * by venue type to pick glass actors, speech balloons, notification senders and uniforms, and a
 * small group of handlers applies fruit-juice side effects to the drinker.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using static Sims3.UI.StyledNotification;

namespace Sims3.Gameplay.Skills
{
    public partial class Bartending : Skill
    {
        #region Methods

        /// <summary>
        /// Runs for each drink the owner mixes. The great and terrible counts are tested separately
        /// against their own thresholds. The per-mood dictionary skips only Regular drinks, while
        /// the general mood counter depends on IsMood.
        /// </summary>
        private void OnMixedDrink(Drink drink)
        {
            mNumberOfDrinksMade++;
            if (drink.Quality.ComparesTo(kTrackedStatGreatThreshold, QualityComparison.EqualOrBetter))
                mNumberOfGreatDrinksMade++;

            if (drink.Quality.ComparesTo(kTrackedStatTerribleThreshold, QualityComparison.EqualOrWorse))
                mNumberOfTerribleDrinksMade++;

            if (IsMood(drink.Mood))
                mNumberOfMoodDrinksMade++;

            if (drink.Mood != DrinkMood.Regular)
            {
                // The first drink of a mood adds a zero entry, so the increment below never reads
                // a missing key.
                if (!mNumberOfSpecificMoodDrinksMade.ContainsKey(drink.Mood))
                    mNumberOfSpecificMoodDrinksMade.Add(drink.Mood, 0);
                mNumberOfSpecificMoodDrinksMade[drink.Mood] = mNumberOfSpecificMoodDrinksMade[drink.Mood] + 1;
            }

            // Only drinks built from drink data carry a recipe key that can be learned.
            if (drink.IsDataDrink)
                OnTryToLearnHowToMakeDrink(drink.DataKey);

            // The event is sent after the counters are updated, so anything that handles it sees
            // this drink already counted.
            EventTracker.SendEvent(new MixedDrinkEvent(mSkillOwner.CreatedSim, drink));

            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Learning needs enough skill and a recipe that is not yet a key in
        /// mNumberOfDataDrinksMade. A recipe's chance starts at the base value and grows by
        /// kKnownRecipeLearnChanceIncrease after every failed roll. For example, with a base of 10
        /// and a step of 5, tries roll at 10, 15, 20 and so on until one succeeds.
        /// </summary>
        private void OnTryToLearnHowToMakeDrink(string drink)
        {
            if (SkillLevel >= kKnownRecipesLearnSkillLevelRequired && !mNumberOfDataDrinksMade.ContainsKey(drink))
            {
                if (!mDataDrinkLearnChances.ContainsKey(drink))
                    mDataDrinkLearnChances.Add(drink, kKnownRecipesLearnChanceBase);

                float chance = mDataDrinkLearnChances[drink];
                // A chance of -1 marks a recipe whose roll already succeeded but was held back by
                // the mood's unlock level. It skips the roll, so the recipe is learned on the
                // first attempt once the skill level allows it.
                if (chance == -1 || RandomUtil.RandomChance(chance))
                {
                    DrinkData dataDrink = GetDrinkData(drink);
                    if (dataDrink != null && dataDrink.IsLearnable)
                    {
                        MoodData moodData = GetMoodData(dataDrink.Mood);
                        // The mood's unlock level is above the current skill, so learning is put
                        // off rather than granted.
                        if (moodData != null && moodData.LevelUnlock > SkillLevel)
                        {
                            // The notice appears only once. After the chance is set to -1 this
                            // test fails, and later blocked attempts return without a message.
                            if (mDataDrinkLearnChances[drink] > 0)
                            {
                                mDataDrinkLearnChances[drink] = -1;
                                ShowTNSWindow(LocalizeString(SkillOwner.IsFemale, "LearnedRecipeSkillTooLow",
                                    new object[] { SkillOwner, dataDrink.GetLocalizedName() }));
                            }
                            return;
                        }

                        // The chance entry is no longer needed: once the recipe is added below,
                        // the outer ContainsKey guard stops any further attempts.
                        mDataDrinkLearnChances.Remove(drink);
                        ShowTNSWindow(LocalizeString(SkillOwner.IsFemale, "LearnedRecipe",
                            new object[] {  SkillOwner, dataDrink.GetLocalizedName() }));

                        if (!mNumberOfDataDrinksMade.ContainsKey(drink))
                            mNumberOfDataDrinksMade.Add(drink, 0);

                        // The completion state is read before the count changes, so the reward
                        // runs only on the change from incomplete to complete.
                        bool wasCompleted = LifetimeOpportunityLearnedDrinksCompleted;
                        mNumberOfDataDrinksMade[drink]++;
                        TestForNewLifetimeOpp();

                        if(!wasCompleted && LifetimeOpportunityLearnedDrinksCompleted)
                        {
                            // Each reward recipe's count is set to zero. This adds it as known,
                            // and also resets the count of any reward recipe that was already
                            // known.
                            foreach (string learnedRewardDrink in kLifetimeOpportunityLearnedRewardDrinks)
                                mNumberOfDataDrinksMade[learnedRewardDrink] = 0;
                        }
                    }
                }
                else
                    mDataDrinkLearnChances[drink] += kKnownRecipeLearnChanceIncrease;
            }
        }

        /// <summary>
        /// The wage is the hours since the posture started times the venue's hourly pay, cut to an
        /// int: 2.5 hours at 40 per hour gives 100. The session total also holds earnings from
        /// OnServedSim, so the notice can still appear on a lot without bar data.
        /// </summary>
        public void OnStopBartending(Lot lot, DateAndTime timePostureStarted)
        {
            BarData barData;
            if (TryGetBarData(lot.GetMetaAutonomyType, out barData))
            {
                float hoursBartended = SimClock.ElapsedTime(TimeUnit.Hours, timePostureStarted);
                int moneyMade = (int)(hoursBartended * barData.HourlyPay);
                mAmountOfMoneyMadeBartending += moneyMade;
                mAmountOfMoneyMadeInThisSession += moneyMade;
                EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kMadeMoneyBartending, 
                    SkillOwner.CreatedSim, null, moneyMade));
            }
            if (mAmountOfMoneyMadeInThisSession > 0)
                mSkillOwner.CreatedSim.ShowTNSIfSelectable(LocalizeString(mSkillOwner.IsFemale, "BartendingMoneyMadeInSession", 
                    new object[] { mSkillOwner, mAmountOfMoneyMadeInThisSession }), NotificationStyle.kSystemMessage,
                    ObjectGuid.InvalidObjectGuid, mSkillOwner.CreatedSim.ObjectId);
            // Reset on every call, even when nothing was reported, so the next shift starts from
            // zero.
            mAmountOfMoneyMadeInThisSession = 0;
        }

        /// <summary>
        /// Every served drink counts and adds moneyEarned to both totals, even on venues without
        /// bar data. The venue-specific lot handling and the balloon happen only when bar data
        /// exists.
        /// </summary>
        public void OnServedSim(Sim servedSim, Sim roleBartender, int moneyEarned, Quality adjustedQuality,
            Lot lot, DrinkDescription description)
        {
            mNumberOfDrinksServed++;

            mAmountOfMoneyMadeBartending += moneyEarned;
            mAmountOfMoneyMadeInThisSession += moneyEarned;
            EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kMadeMoneyBartending, SkillOwner.CreatedSim, null, moneyEarned));

            BarData barData;
            if (TryGetBarData(lot.GetMetaAutonomyType, out barData))
            {
                LotHelper lotHelper = GetLotHelper(lot);
                bool isAcceptable = false;
                // The lot helper reports through isAcceptable whether the drink suited the venue.
                // That flag chooses between the positive and negative second balloon.
                lotHelper.OnBartenderMadeDrink(servedSim, SkillOwner.CreatedSim, roleBartender, 
                    adjustedQuality, barData, out isAcceptable);
                ShowDrinkSpeechBalloon(servedSim, lot.GetMetaAutonomyType, description, isAcceptable);
            }

            
            // Once the served-drinks lifetime opportunity is complete, each served customer's
            // liking toward the owner rises by a fixed boost.
            if (LifetimeOpportunityServedDrinksCompleted)
            {
                // Increase LTR
                Relationship relationship = Relationship.Get(mSkillOwner, servedSim.SimDescription, true);
                relationship.LTR.UpdateLiking(kLifetimeOpportunityServedLtrBoost);
            }

            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Failures reach the lot helper only on venues that have bar data; on any other lot this
        /// does nothing.
        /// </summary>
        public void OnFailedToServeSim(Sim customer, Sim roleBartender, Lot lot)
        {
            BarData barData;
            if (TryGetBarData(lot.GetMetaAutonomyType, out barData))
            {
                LotHelper lotHelper = GetLotHelper(lot);
                lotHelper.OnBartenderFailedToServeSim(customer, SkillOwner.CreatedSim, roleBartender);
            }
        }

        /// <summary>
        /// Uses "glassBar" as the actor name for regular glasses.
        /// </summary>
        public static void SetGlassActor(StateMachineClient smc, IGlass actor)
        {
            SetGlassActor(smc, actor, "glassBar");
        }

        /// <summary>
        /// Cocktail glasses get the pool-bar or standard cocktail actor name and set isRegularGlass
        /// to false; any other glass uses the given name. The same name is passed to SetActor and
        /// EnterState, so the state machine must define an actor with that name.
        /// </summary>
        public static void SetGlassActor(StateMachineClient smc, IGlass actor, string regularGlassActorName)
        {
            string actorName = regularGlassActorName;
            bool isRegularGlass = true;
            if (Bartending.IsCocktailGlass(actor as GameObject))
            {
                if(actor.IsPoolbarDrink)
                    actorName = "glassCocktailPool";
                else
                    actorName = "glassCocktail";

                isRegularGlass = false;
            }
            
            smc.SetActor(actorName, actor);
            smc.EnterState(actorName, "Enter");
            smc.SetParameter("isRegularGlass", isRegularGlass);
        }

        /// <summary>
        /// The chance of yielding a new drink recipe
        /// </summary>
        public bool ShouldCreateNewDrink()
        {
            // The probability is a weighted sum of four terms: a constant, a curve over current
            // mood, a curve over how many unique drinks already exist, and a skill term. The skill
            // term rises linearly from its minimum at level 0 to its maximum at MaxSkillLevel, so
            // at half the maximum level it sits midway between the two.
            Curve moodCurve = new Curve(kCreateDrinkChanceMoodXValues, kCreateDrinkChanceMoodYValues);
            float moodChance = moodCurve.Fx(mSkillOwner.CreatedSim.MoodManager.MoodValue);
            
            Curve boostCurve = new Curve(kCreateDrinkChanceBoostXValues, kCreateDrinkChanceBoostYValues);
            float boostChance = boostCurve.Fx(mUniqueDrinks.Count);
            
            float skillChance = MathHelpers.LinearInterpolate(0, MaxSkillLevel, kCreateDrinkChanceSkillMinimum,
                kCreateDrinkChanceSkillMaximum, SkillLevel);

            // Take sum product of the chances
            return RandomUtil.RandomChance01(
                kCreateDrinkWeightBase * kCreateDrinkChanceBase +
                kCreateDrinkWeightMood * moodChance +
                kCreateDrinkWeightBoost * boostChance +
                kCreateDrinkWeightSkill * skillChance);
        }

        /// <summary>
        /// Whether or not a Sim will use the blowtorch to make the drink flaming
        /// </summary>
        public bool ShouldMakeFlamingDrink(Drink drink)
        {
            // Below the required skill level a drink never flames.
            if (SkillLevel >= kFlamingDrinkSkillLevelRequired)
            {
                DrinkData dataDrink;
                if (drink.IsDataDrink)
                {
                    dataDrink = GetDrinkData(drink.DataKey);
                    // Data drinks marked as flaming always flame; every other drink falls through
                    // to the random roll.
                    if (dataDrink != null && dataDrink.IsFlaming)
                        return true;
                }

                float chance = kFlamingDrinkBaseChance;
                foreach (TraitNames trait in kFlamingDrinkEncouragedTraits)
                {
                    // Each matching trait multiplies the chance. With a multiplier of 2, two such
                    // traits turn a base of 0.1 into 0.4.
                    if (SkillOwner.HasTrait((ulong)trait))
                        chance *= kFlamingDrinkTraitMultiplier;
                }

                return RandomUtil.RandomChance01(chance);
            }
            return false;
        }

        public static void ShowDrinkSpeechBalloon(Sim actor, Lot.MetaAutonomyType venueType, DrinkDescription description)
        {
            // A null verdict makes the overload below show a single balloon with no positive or
            // negative part.
            ShowDrinkSpeechBalloon(actor, venueType, description, null);
        }

        public static void ShowDrinkSpeechBalloon(Sim actor, Lot.MetaAutonomyType venueType,
            DrinkDescription description, bool? isAcceptableDrink)
        {
            string localizedString = string.Empty;

            // A mood not listed here leaves the key empty, and the check below then skips the
            // balloon.
            switch (description.Mood)
            {
                case DrinkMood.Crazy:
                    localizedString = "ep3_balloon_drink_mood_crazy";
                    break;
                case DrinkMood.Energy:
                    localizedString = "ep3_balloon_drink_mood_energy";
                    break;
                case DrinkMood.Party:
                    localizedString = "ep3_balloon_drink_mood_party";
                    break;
                case DrinkMood.Romantic:
                    localizedString = "ep3_balloon_drink_romantic";
                    break;
                case DrinkMood.SkillGain:
                    localizedString = "ep3_balloon_drink_mood_skillgain";
                    break;
                case DrinkMood.WashWorry:
                    localizedString = "ep3_balloon_drink_mood_negbuffremoval";
                    break;
                case DrinkMood.Regular:
                    localizedString = "ep3_balloon_drink";
                    break;
            }

            BarData barData;
            if (!string.IsNullOrEmpty(localizedString) && TryGetBarData(venueType, out barData))
            {
                string starDescription = string.Empty;
                // Only mood drinks get a star suffix, and it depends on the venue's minimum
                // quality. A party drink at a venue whose minimum meets the three-star threshold
                // uses "ep3_balloon_drink_mood_party3". Regular drinks and low-minimum venues use
                // the bare key.
                if (IsMood(description.Mood))
                {
                    if (barData.QualityMinimum.ComparesTo(kSpeechBalloonQualityThreeStars, QualityComparison.EqualOrBetter))
                        starDescription = "3";
                    else if (barData.QualityMinimum.ComparesTo(kSpeechBalloonQualityTwoStars, QualityComparison.EqualOrBetter))
                        starDescription = "2";
                }

                string localizedKey = string.Format("{0}{1}", localizedString, starDescription);

                ThoughtBalloonManager.BalloonData bd;
                // When a verdict is given, a double balloon pairs the drink with a positive or
                // negative icon.
                if (isAcceptableDrink.HasValue)
                    bd = new ThoughtBalloonManager.DoubleBalloonData(localizedKey, isAcceptableDrink.Value ? "ep3_balloon_drink_positive" : "ep3_balloon_drink_negative");
                else
                    bd = new ThoughtBalloonManager.BalloonData(localizedKey);
                bd.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                bd.Duration = ThoughtBalloonDuration.Short;

                actor.ThoughtBalloonManager.ShowBalloon(bd);
            }
        }

        /// <summary>
        /// The sender is the role Sim of the first bar on the lot with a filled role, shown as a
        /// positive game message. If there is none, the notice goes out as a system message with no
        /// sender.
        /// </summary>
        public static void ShowBartenderTnsMessage(Sim actor, string localizedString, Lot lot)
        {
            // pick the role's sim, unless there is no role, then use the sim
            ObjectGuid senderGuid = ObjectGuid.InvalidObjectGuid;
            NotificationStyle style = NotificationStyle.kSystemMessage;
            foreach (IBarAdvanced bar in lot.GetObjects<IBarAdvanced>())
            {
                if (bar.CurrentRole != null && bar.CurrentRole.SimInRole != null)
                {
                    senderGuid = bar.CurrentRole.SimInRole.ObjectId;
                    style = NotificationStyle.kGameMessagePositive;
                    break;
                }
            }

            // Leave the receiverGuid blank. Send the message only to client-controlled Sims
            actor.ShowTNSIfSelectable(localizedString, style, senderGuid, ObjectGuid.InvalidObjectGuid);
        }

        /// <summary>
        /// Finds the bar uniform, if the venue supports uniforms and the SimDescription type has a valid uniform
        /// </summary>
        public static ResourceKey GetBarUniformKey(SimDescription description, 
            Lot.MetaAutonomyType venueType, BarUniform uniform)
        {
            // The resource name is built from the age prefix, then the gender prefix, then the
            // venue's uniform name, and is keyed with the venue's uniform product version. The
            // invalid key is returned when the venue has no bar data, the uniform kind is not
            // handled, or the name is empty.
            BarData barData;
            if (TryGetBarData(venueType, out barData))
            {
                string name = string.Empty;
                switch (uniform)
                {
                    case BarUniform.Bartender:
                        name = barData.BartenderUniformName;
                        break;
                    case BarUniform.Pianist:
                        name = barData.PianistUniformName;
                        break;
                }
                if (!string.IsNullOrEmpty(name))
                {
                    string resourceName = string.Format("{0}{1}{2}", OutfitUtils.GetAgePrefix(description.Age, true),
                        OutfitUtils.GetGenderPrefix(description.Gender), name);
                    return ResourceKey.CreateOutfitKeyFromProductVersion(resourceName, barData.UniformProductVersion);
                }
            }
            return ResourceKey.kInvalidResourceKey;
        }

        public static bool SwitchIntoBarUniform(Sim actor, Lot.MetaAutonomyType venueType, BarUniform uniform, bool shouldSpin)
        {
            // The uniform is merged over the Sim's first Everyday outfit and stored in the Career
            // category, which the Sim then switches to. Returns false, with no outfit change, when
            // there is no uniform key or the merge fails.
            ResourceKey uniformKey = GetBarUniformKey(actor.SimDescription, venueType, uniform);
            if (uniformKey != ResourceKey.kInvalidResourceKey)
            {
                SimOutfit barUniform = new SimOutfit(uniformKey);

                SimOutfit newBarUniform;
                SimOutfit currentOutfit = actor.SimDescription.GetOutfit(OutfitCategories.Everyday, 0);
                if (OutfitUtils.TryApplyUniformToOutfit(currentOutfit, barUniform, actor.SimDescription,
                    "Bartending.SwitchIntoBarUniform", out newBarUniform))
                {
                    actor.SimDescription.AddOutfit(newBarUniform, OutfitCategories.Career, true);

                    currentOutfit = null;
                    newBarUniform = null;
                    barUniform = null;

                    if (shouldSpin)
                        actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork, OutfitCategories.Career, true);
                    else
                        actor.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.GoingToWork, OutfitCategories.Career);

                    return true;
                }
            }
            return false;
        }

        #region Customer's Drink Effect Callbacks

        /// <summary>
        /// The drinker's vampire thirst changes by a fixed delta.
        /// </summary>
        private static void OnVampireDrankPlasmaFruit(Sim actor)
        {
            actor.Motives.ChangeValue(CommodityKind.VampireThirst, kPlasmaFruitThirstMotiveDelta);
        }

        private static void OnVampireDrankGarlic(Sim actor)
        {
            // Garlic juice uses the vampire garlic effects, with the origin marked as juice.
            ActorSystems.OccultVampire.GarlicEffects(actor, ActorSystems.Origin.FromJuice);
        }

        private static void OnDrankLifefruit(Sim actor)
        {
            // Life fruit juice uses the same effects as eating the fruit.
            Ingredient.LifeFruitEatEffects(actor);
        }

        private static void OnDrankWatermelon(Sim actor)
        {
            // Only affects Sims who are currently pregnant.
            if (actor.SimDescription.IsPregnant)
            {
                actor.SimDescription.Pregnancy.IncreaseFemaleChance();
            }
        }

        private static void OnDrankApple(Sim actor)
        {
            // Side effect of apples (drinking their juice) - only affects Sims who are currently pregnant.
            if (actor.SimDescription.IsPregnant)
            {
                actor.SimDescription.Pregnancy.IncreaseMaleChance();
            }
        } 

        #endregion

        #endregion
    }
}
