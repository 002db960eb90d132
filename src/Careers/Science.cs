/*
 * Runs the science career: a Career subclass whose pay and on-shift performance rise with the
 * owner's Science skill, and whose promotions give either a random harvestable or a skill book the
 * Sim has not started. The last harvestable name is kept across saves through ExportContent and
 * ImportContent. Nested CareerTone and Career.EventDaily subclasses supply the career's work tone
 * and its random daily events, and each reaches the owning career through its Career argument or
 * property. The tone keeps its timer in a field of the Science instance, not in itself. The
 * gardening events share a base that rolls a quality and a plant rarity into instance fields
 * before calling the subclass hook that uses them. The two transfer events draw a level near the
 * current one and offer a move through a dialog.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// Both constructors only forward to Career; the extra state is the reward name, the tone timer
    /// and the per-shift performance modifier declared below.
    /// </summary>
    public class Science : Career
    {
        /// <summary>
        /// Property-stream key under which ExportContent writes mLastPromotionRewardAsSeed and
        /// ImportContent reads it back; both must use the same key for a saved value to load.
        /// </summary>
        const uint kHashLastPromotionReward = 0x0A32B2F1;
        /// <summary>
        /// Name of the harvestable given at the last promotion that offered a choice;
        /// GivePromotionRewardObjects rerolls until it picks a different name, and the value
        /// survives saves through the property stream.
        /// </summary>
        string mLastPromotionRewardAsSeed;

        /// <summary>
        /// Scales the inherited hourly base pay by the Science skill salary bonus and rounds down.
        /// </summary>
        public override float PayPerHourBase
        {
            get 
            {
                // The multiplier is 1 + ScienceSkill.BonusCareerSalary whenever the owner has the
                // Science skill at all, whatever its level; without the skill, pay is left
                // unscaled.
                float bonusMult = OwnerDescription.SkillManager.HasElement(SkillNames.Science) ? 1 + ScienceSkill.BonusCareerSalary : 1f;
                // Floors to whole units: with a base of 23 and a bonus of 0.15, 23 * 1.15 = 26.45,
                // which becomes 26.
                return (float)(Math.Floor((float)(base.PayPerHourBase * bonusMult))); 
            }
        }

        public Science() : base()
        {
        }

        public Science(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {
        }

        /// <summary>
        /// A comma list in PromotionRewardData means one random harvestable, and a single entry is
        /// read as a skill name that yields an unstarted skill book. Null or empty data gives
        /// nothing.
        /// </summary>
        protected override void GivePromotionRewardObjects(CareerLevel newLevel)
        {
            if (String.IsNullOrEmpty(newLevel.PromotionRewardData)) {
                return;
            }

            string rewardName = newLevel.PromotionRewardData;
            // Only a comma marks the multi-choice form; a single name with no comma always goes
            // down the skill-book path.
            if (newLevel.PromotionRewardData.Contains(",")) {
                // If there are multiple rewards to choose from, give a semi-random reward
                string[] nameList = null;
                ParserFunctions.ParseCommaSeparatedString(newLevel.PromotionRewardData, out nameList, false);

                // The reward memory is read from and written to the Sim's current occupation,
                // taken as a Science career.
                Science curCareer = OwnerDescription.CareerManager.Occupation as Science;

                // Have to do a loop in case two choices are identical
                do {
                    // The pick repeats until it differs from the stored name; with the list "a,b"
                    // and a last reward of "a", the loop can only stop on "b".
                    rewardName = RandomUtil.GetRandomStringFromList(nameList);
                } while (rewardName == curCareer.mLastPromotionRewardAsSeed);

                // Store the reward as a String so that we can check for duplicates the next time around
                curCareer.mLastPromotionRewardAsSeed = rewardName;

                // Exactly one harvestable of the chosen name goes into the instantiated Sim's
                // inventory.
                Gardening.AddHarvestablesToSimInventory(OwnerDescription.CreatedSim, rewardName, 1);
            }
            else {
                SkillNames skillName = SkillNames.None;
                // A name that does not parse falls back to SkillNames.None, which skips the book
                // reward.
                ParserFunctions.TryParseEnum<SkillNames>(rewardName, out skillName, SkillNames.None, true);
                if (skillName != SkillNames.None) {
                    // The candidates are the skill's books up to the Sim's current level in that
                    // skill.
                    List<BookSkillData> skillBookUptoLevel = BookSkillData.GetAllSkillBookDataUptoLevel(skillName, OwnerDescription.SkillManager.GetSkillLevel(skillName));
                    bool removed;
                    // Removing an item inside foreach breaks the enumerator, so each pass removes
                    // at most one started book and then breaks out. The do-while starts a fresh
                    // scan until a full pass removes nothing.
                    do {
                        removed = false;
                        foreach(BookSkillData bookData in skillBookUptoLevel) {
                            if (ReadBookData.HasSimStartedBook(OwnerDescription, bookData.ID, true)) {
                                skillBookUptoLevel.Remove(bookData);
                                removed = true;
                                break;
                            }
                        }
                    } while (removed);
                    // Nothing is given if every candidate book has been started or the Sim is not
                    // instantiated.
                    if (skillBookUptoLevel.Count > 0 && (OwnerDescription.CreatedSim != null)) {
                        BookSkillData ptr = RandomUtil.GetRandomObjectFromList<BookSkillData>(skillBookUptoLevel);
                        // The book is created outside the world, then placed straight into the
                        // inventory.
                        Book b = BookSkill.CreateOutOfWorld(ptr);
                        OwnerDescription.CreatedSim.Inventory.TryToAdd(b);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the specialist event on top of the base promotion and demotion handling.
        /// </summary>
        protected override void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
        {
            base.OnPromoteDemote(oldLevel, newLevel);
            // Fires for any change that lands at level 10 or higher, demotions included, and only
            // after the base handling has run.
            if (newLevel.Level >= 10)
            {
                EventTracker.SendEvent(EventTypeId.kScientificSpecialist, OwnerSim);
            }
        }

        /// <summary>
        /// Sim hours built up by DoIndependentExperiment.OnTimePassed, reset to zero after each
        /// reward roll. Unlike mLastPromotionRewardAsSeed, it is not written by ExportContent.
        /// </summary>
        private float mTimeSpentInIndependentExptSinceLastBenefit;

        /// <summary>
        /// Remembers what StartWorking added to PerformanceBonusPerHour, so FinishWorking subtracts
        /// the same amount even if the skill changed during the shift.
        /// </summary>
        private float mPerformanceModifier = 0f;
        public override void StartWorking()
        {
            // Cleared first, so a Sim without the Science skill adds and later removes zero.
            mPerformanceModifier = 0f;
            ScienceSkill skill = OwnerDescription.SkillManager.GetElement(SkillNames.Science) as ScienceSkill;
            if (skill != null)
            {
                mPerformanceModifier = ScienceSkill.BonusCareerPerformance;
                // The bonus is in place before base.StartWorking runs.
                base.PerformanceBonusPerHour += mPerformanceModifier;
            }
            base.StartWorking();
        }

        public override void FinishWorking()
        {
            // Reverses the StartWorking adjustment before the base end-of-shift handling.
            base.PerformanceBonusPerHour -= mPerformanceModifier;
            base.FinishWorking();
        }

        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            // Null or empty is written as an empty string, so the key is always present in the
            // stream.
            if (!String.IsNullOrEmpty(mLastPromotionRewardAsSeed)) {
                writer.WriteString(kHashLastPromotionReward, mLastPromotionRewardAsSeed);
            }
            else {
                writer.WriteString(kHashLastPromotionReward, String.Empty);
            }
            return true;
        }

        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            string tmp;
            // A missing key reads as empty; only a non-empty value replaces the field, so an empty
            // saved string leaves the current value untouched.
            reader.ReadString(kHashLastPromotionReward, out tmp, String.Empty);
            if(!String.IsNullOrEmpty(tmp))
            {
                mLastPromotionRewardAsSeed = tmp;
            }
            return true;
        }

        #region Tones

        #region DoIndependentExpt tone

        /// <summary>
        /// When Sims do this tone, they may be rewarded with one of the following:
        ///   1. Improved performance
        ///   or
        ///   2. Promotion
        ///   or
        ///   3. Nothing
        /// </summary>
        public class DoIndependentExperiment : CareerTone
        {
            #region Localization

            /// <summary>
            /// Prefix for this tone's strings; LocalizeString joins it, a colon and the entry name
            /// into the full key and passes gender and format arguments through.
            /// </summary>
            const string sLocalizationKey = "Gameplay/Careers/Science/DoIndependentExperiment";

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            #endregion // Localization

            #region Tunables

            /// <summary>
            /// The length of this tone, in Sim hours.
            /// For example: if kTimeDoingToneToGainBenefit = 5f, then every 5 hours Sim spends in this tone, Sim will be rewarded with some benefit:
            /// ex: promotion, or performance gain, or nothing.
            /// The benefit is random. To adjust the chance of no benefit:  kChanceOfGettingPromotionFromDoIndependentExpt and kChanceOfGettingPerformanceBonusFromDoIndependentExpt
            /// </summary>
            [Tunable, TunableComment("Sim hours spent in 'do independent expt' tone to get a some benefit. Positive float. Unit: Sim hours.")]
            protected static float kTimeSpentInDoExptToGainBenefit = 5f;

            /// <summary>
            /// How much performance should Sim get each hour Sim spends in 'Do Independent Expt' tone, if performance is all Sim gets as a benefit.
            /// </summary>
            [Tunable, TunableComment("Performance gain for doing 'do independent expt'. Positive float. Unit: same as the one used by Career.mPerformance.")]
            protected static float kAmountOfBonusPerformance = 5f;

            /// <summary>
            /// Chance of Sim getting the benefit: promotion.
            /// If chance of no benefit is 0, then the chance of getting the promotion is: (1-kChanceOfGettingPerformanceBonusFromDoIndependentExpt)
            /// </summary>
            [Tunable, TunableComment("Chance of getting a promotion. Positive float. Constraint: A number higher than the tunable for performance bonus but at most 1f. If you tune it to 1f, there is be no chance of no benefit. Unit: Sim hours.")]
            protected static float kChanceOfGettingPromotionFromDoIndependentExpt = 0.9f;

            /// <summary>
            /// Chance of Sim getting the benefit: performance.
            /// If chance of no benefit is 0, then the chance of getting the promotion is: (1-kChanceOfGettingPerformanceBonusFromDoIndependentExpt)
            /// </summary>
            [Tunable, TunableComment("Chance of getting a performance gain while performing 'do independent expt' tone. Constraint: if this number is 1, then the chance for promotion and benefit being awarded will not exist. Positive float. Range: [0, 1].")]
            protected static float kChanceOfGettingPerformanceBonusFromDoIndependentExpt = 0.6f;

            #endregion // Tunables

            public class Definition : CareerToneDefinition
            {
                public Definition(string name) : base(name) { }

                protected override CareerTone CreateToneOverride()
                {
                    // Each call makes a new tone object. Because the benefit timer lives on the
                    // Science career, every instance used by one career shares it.
                    return new DoIndependentExperiment();
                }
            }

            /// <summary>
            /// Each tick either adds elapsed time to the career's timer or, once the timer is past
            /// the interval, rolls one reward, shows a notification and resets the timer.
            /// </summary>
            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
                // The timer and the rewards are read from and applied to the owning Science
                // career.
                Science scienceCareer = Career as Science;

                // The comparison is strict. With the default 5 hours, the tick that pushes the
                // total past 5 only adds time, and the roll happens on the next tick.
                if (scienceCareer.mTimeSpentInIndependentExptSinceLastBenefit > kTimeSpentInDoExptToGainBenefit)
                {
                    string message;

                    // One draw sets the outcome by bands: below 0.6 is a performance gain, 0.6 up
                    // to 0.9 is the 100-point boost, and the rest is failure. With the defaults, a
                    // draw of 0.75 yields "Promotion". If the promotion chance were tuned below
                    // the performance chance, the promotion band would be empty.
                    float random = RandomUtil.GetFloat(0.0f, 1.0f);
                    if (random < kChanceOfGettingPerformanceBonusFromDoIndependentExpt)
                    {
                        message = "IncreasedPerformance";
                        scienceCareer.AddPerformance(kAmountOfBonusPerformance);
                    }
                    else if (random < kChanceOfGettingPromotionFromDoIndependentExpt)
                    {
                        message = "Promotion";
                        // The "Promotion" outcome is a flat 100 performance points, not a direct
                        // level change.
                        scienceCareer.AddPerformance(100f);
                    }
                    else
                    {
                        message = "Failure";
                    }
                    
                    // The outcome word is also the localization entry name under this tone's key.
                    string notificationString = LocalizeString(scienceCareer.IsOwnerFemale, message, scienceCareer.OwnerDescription);
                    StyledNotification.Format fmtTypeNotification = new StyledNotification.Format(notificationString, StyledNotification.NotificationStyle.kSystemMessage);
                    StyledNotification.Show(fmtTypeNotification);

                    // Reset after every roll, failure included, so each roll needs another full
                    // interval.
                    scienceCareer.mTimeSpentInIndependentExptSinceLastBenefit = 0f;
                }
                else 
                {
                    // deltaTime is divided by 60 to match the hour unit of
                    // kTimeSpentInDoExptToGainBenefit.
                    scienceCareer.mTimeSpentInIndependentExptSinceLastBenefit += deltaTime / 60f;
                }
            }
        }

        #endregion // DoIndependentExpt

        #endregion // Tones

        #region Events

        #region AddWeirdBuff

        /// <summary>
        /// Daily event that shows a notification and then adds one of two buffs, chosen by coin
        /// flip, with work as the origin.
        /// </summary>
        public class AddWeirdBuff : Career.EventDaily
        {
            #region Localization

            const string sLocalizationKey = "Gameplay/Careers/Science/AddWeirdBuff";

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            #endregion // Localization

            public AddWeirdBuff(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, DisplayTypes.TNS)
            {
            }
            private AddWeirdBuff() : base()
            {
            }

            public override void RunEvent(Career c)
            {
                // The notification comes before the buff, and both go through CreatedSim, so the
                // Sim must be instantiated.
                Display(LocalizeString(c.OwnerDescription.IsFemale, "WeirdBuffTNS", c.OwnerDescription), c.OwnerDescription.CreatedSim.ObjectId, c);

                // Each of the two ids has an equal chance.
                BuffNames name = (RandomUtil.CoinFlip()) ? (BuffNames)0x8BFC001DAD2C6FE0 : (BuffNames)0x8BFC001DAD2C6FF0;
                c.OwnerDescription.CreatedSim.BuffManager.AddElement(name, Origin.FromWork);
            }
        }
        #endregion

        #region Explosion

        /// <summary>
        /// Daily event that notifies the owner and then adds the Singed buff from work.
        /// </summary>
        public class Explosion : Career.EventDaily
        {
            #region Localization

            const string sLocalizationKey = "Gameplay/Careers/Science/Explosion";

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            #endregion // Localization

            public Explosion(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, DisplayTypes.TNS)
            {
            }
            private Explosion() : base()
            {
            }

            public override void RunEvent(Career c)
            {
                Display(LocalizeString(c.OwnerDescription.IsFemale, "ExplosionCausedSinged", c.OwnerDescription), c.OwnerDescription.CreatedSim.ObjectId, c);
                c.OwnerDescription.CreatedSim.BuffManager.AddElement(BuffNames.Singed, Origin.FromWork);
            }
        }
        #endregion

        #region ParticipateInExperiment

        /// <summary>
        /// Picks a random coworker to have a friendly relationship built between.
        /// Adds a random buff to the Sim to simulate the subject behaving strangely.
        /// </summary>
        public abstract class ParticipateInExperiment : Career.EventDaily
        {
            #region Tunables

            /// <summary>
            /// Friendly short-term amount applied between the owner and the chosen coworker when
            /// the experiment is accepted.
            /// </summary>
            [Tunable]
            [TunableComment("Amount of STC for the career owner and the random coworker chosen to be the creator of the new plant/substance. Positive float. Range [1, 100]. Default value: 50.")]
            static float kFriendlyCommodityAmount = 50f;

            #endregion // Tunables

            #region Localization

            const string sLocalizationKey = "Gameplay/Careers/Science/ParticipateInExperiment";

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            #endregion // Localization

            public ParticipateInExperiment(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, DisplayTypes.ChoiceDialog)
            {
            }
            public ParticipateInExperiment() : base()
            {
            }

            /// <summary>
            /// Entry name of the choice dialog text under this event's key; GetNotificationText
            /// supplies the follow-up notification.
            /// </summary>
            protected abstract string DialogBoxText { get; }

            protected abstract string GetNotificationText(SimDescription desc);

            /// <summary>
            /// Picks one coworker, asks through a choice dialog, and only on acceptance gives a
            /// random buff plus friendly standing with that coworker. With no coworkers, nothing is
            /// shown.
            /// </summary>
            public override void RunEvent(Career c)
            {
                // Don't change the order as per tune
                BuffNames[] ExperimentBuffs = new BuffNames[] { 
                    BuffNames.AdrenalineRush, 
                    BuffNames.AfraidOfTheDark, 
                    BuffNames.Buzzed, 
                    BuffNames.Meal, 
                    BuffNames.FeelingLucky, 
                    BuffNames.FeelingUnlucky, 
                    BuffNames.MintyBreath, 
                    BuffNames.Tranquil, 
                    BuffNames.FlameOn, 
                    BuffNames.Itchy, 
                    BuffNames.OddlyPowerful };

                // Only turn into a friend if there are at least two coworkers (including the career owner)
                if (c.Coworkers.Count > 0)
                {
                    // Both bounds are used as inclusive: with 3 coworkers, the index is 0, 1 or 2.
                    int rand = RandomUtil.GetInt(0, c.Coworkers.Count-1);
                    SimDescription sim2 = c.Coworkers[rand];
                    
                    // The dialog is filled with the owner and the coworker's full name, and its
                    // result decides whether anything else happens.
                    bool hasDecided = Display(LocalizeString(c.OwnerDescription.IsFemale, DialogBoxText, c.OwnerDescription, sim2.FullName), c.OwnerDescription.CreatedSim.ObjectId, c);
                    
                    if(hasDecided)
                    {
                        // Uniform over all 11 entries, so each buff has a 1 in 11 chance.
                        int buffChoice = RandomUtil.GetInt(0, ExperimentBuffs.Length - 1);
                        BuffNames name = ExperimentBuffs[buffChoice];

                        // A buff the Sim already has is left alone rather than added again.
                        if (!c.OwnerDescription.CreatedSim.BuffManager.HasElement(name))
                        {
                            c.OwnerDescription.CreatedSim.BuffManager.AddElement(name, Origin.FromWork);
                        }

                        Relationship relationship = Relationship.Get(c.OwnerDescription, sim2, true);
                        // Set STC between the career owner and the coworker - TNS "You and <coworker> bonded over an experiment."
                        relationship.UpdateSTCFromOutsideConversation(c.OwnerDescription, sim2, CommodityTypes.Friendly, kFriendlyCommodityAmount);
                        // The notification is shown whether or not the buff was newly added.
                        ShowEventTNS(GetNotificationText(c.OwnerDescription), c.OwnerDescription.CreatedSim.ObjectId, c.CareerIconColored);
                    }
                }
            }
        }
        #endregion

        #region ParticipateInNewPlantExperiment

        /// <summary>
        /// Plant variant: only the dialog entry and the notification text differ from the base
        /// event.
        /// </summary>
        public class ParticipateInNewPlantExperiment : ParticipateInExperiment
        {
            public ParticipateInNewPlantExperiment(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, careerName)
            {
            }
            public ParticipateInNewPlantExperiment() : base()
            {
            }

            protected override string DialogBoxText
            {
                get
                {
                    return "TestSubjectForPlantExperiment";
                }
            }

            protected override string GetNotificationText(SimDescription desc)
            {
                // Uses the full key directly instead of the base's private prefix helper, with the
                // created Sim as the format argument.
                return Localization.LocalizeString(desc.IsFemale, "Gameplay/Careers/Science/ParticipateInExperiment:TestSubjectForPlantExperimentTNS", desc.CreatedSim);
            }
        }
        #endregion

        #region ParticipateInNewSubstanceExperiment

        /// <summary>
        /// Substance variant: like the plant variant, it changes only the dialog entry and the
        /// notification text.
        /// </summary>
        public class ParticipateInNewSubstanceExperiment : ParticipateInExperiment
        {
            public ParticipateInNewSubstanceExperiment(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, careerName)
            {
            }
            public ParticipateInNewSubstanceExperiment() : base()
            {
            }

            protected override string DialogBoxText
            {
                get { return "TestSubjectForSubstanceExperiment"; }
            }

            protected override string GetNotificationText(SimDescription desc)
            {
                // Same key prefix as the base event, spelled out in full, with the substance
                // notification entry.
                return Localization.LocalizeString(desc.IsFemale, "Gameplay/Careers/Science/ParticipateInExperiment:TestSubjectForSubstanceExperimentTNS", desc.CreatedSim);
            }
        }
        #endregion

        #region GardeningSkillBenefit
        /// <summary>
        /// Base for daily events that hand out a garden object of a rolled quality and rarity; only
        /// Sims whose Gardening skill is player-visible are eligible.
        /// </summary>
        public abstract class GardeningSkillBenefit : Career.EventDaily
        {
            #region Tunables

            /// <summary>
            /// Neutral's weight is 1 plus this value, and each quality step above Neutral lowers it
            /// by one.
            /// </summary>
            [Tunable]
            [TunableComment("The weight given to Neutral Quality so that it is has a higher chance of getting chosen randomly. Positive float. Good Default value = Distance between Neutral and Outstanding i.e. 6.0f")]
            static float kHighestWeightForNeutralQuality = 6f;

            // The percentage chance of selecting a plant of rarity: Uncommon.
            // The chance of selecting Common/Rare is calculated by minusing: 1 - kPercentageChanceOfChoosingUnCommonPlantRarity - kPercentageChanceOfChoosingRarePlantRarity
            // Do not overspecify.
            // For example, if you set kPercentageChanceOfChoosingCommonPlantRarity = 0.75, then the chance of selecting 
            //             Common = 0.75, and the chance of selecting Uncommon = 1 - kPercentageChanceOfChoosingCommonPlantRarity = 0.25
            // If kPercentageChanceOfChoosingCommonPlantRarity  is 0.6, and kPercentageChanceOfChoosingUnCommonPlantRarity is 0.3, then the chance of choosing Rare = 1-0.6-0.3 = 0.1
            /// Please keep the following relationship in mind: sum of chances of being selected = 1...
            [Tunable]
            [TunableComment("The chance of choosing Plant Rarity: Common. Positive float. Range [0, 1]. Constraints: this tunable + Uncommon Rarity + Rare Plant Rarity = 1. (NOTE: rare plant rarity is not a tunable.)")]
            static float kPercentageChanceOfChoosingCommonPlantRarity = 0.6f;
            [Tunable]
            [TunableComment("The chance of choosing Plant Rarity: Uncommon. Positive float. Range [0, 1]. Constraints: Common Rarity + Uncommon Rarity + Rare Plant Rarity = 1. (NOTE: rare plant rarity is not a tunable.)")]
            static float kPercentageChanceOfChoosingUnCommonPlantRarity = 0.3f;

            #endregion // Tunables

            /// <summary>
            /// Pairs a quality with a weight so the weighted random pick in RunEvent can choose
            /// among qualities.
            /// </summary>
            internal class WeightedQuality : IWeightable
            {
                private Quality mQuality;

                private float mWeight;

                public WeightedQuality(Quality quality, float weight)
                {
                    mQuality = quality;
                    mWeight = weight;
                }

                public float Weight
                {
                    get { return mWeight; }
                }

                public Quality Quality
                {
                    get { return mQuality; }
                }
            }

            /// <summary>
            /// Rolled in RunEvent and read by EventSpecificEffect. Because it is stored on the
            /// event object, each run overwrites the previous roll.
            /// </summary>
            protected Quality randomQuality;

            protected PlantRarity randomPlantRarity;

            public GardeningSkillBenefit(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, DisplayTypes.TNS)
            {
            }
            public GardeningSkillBenefit() : base()
            {
            }

            public override bool IsEligible(Career c)
            {
                return c.OwnerDescription.SkillManager.IsPlayerVisible(SkillNames.Gardening);
            }

            public override void RunEvent(Career c)
            {
                // This weight is not a tunable.
                // Events are weighted by the career... this is just a helper.
                float weight = 1f;

                List<WeightedQuality> qualities = new List<WeightedQuality>();
                // Only qualities from Neutral up to Outstanding are candidates; lower ones are
                // never rolled.
                for (Quality quality = Quality.Neutral; quality <= Quality.Outstanding; quality++)
                {
                    // Counts enum steps away from Neutral; since the loop starts at Neutral, this
                    // is the number of steps above it.
                    float distFromMean = Math.Abs((int)Quality.Neutral - (int)quality);
                    // With the defaults, Neutral gets 1 + 6 - 0 = 7, the next quality 6, and a
                    // quality six steps up gets 1. Max keeps a weight at zero rather than negative
                    // if the tunable is set below the distance.
                    float newWeight = Math.Max(0.0f, weight + (kHighestWeightForNeutralQuality - distFromMean));
                    qualities.Add(new WeightedQuality(quality, newWeight));
                }

                WeightedQuality[] choices = qualities.ToArray();
                // Higher weights are favoured, so Neutral is the most likely result.
                WeightedQuality weightedChoice = (WeightedQuality)RandomUtil.GetWeightedRandomObjectFromList(choices);
                randomQuality = weightedChoice.Quality;

                float randPlantRarity = RandomUtil.GetFloat(0.0f, 1.0f);
                // For a draw r, r ≤ 0.6 gives Common; otherwise r - 0.6 ≤ 0.3 gives Uncommon;
                // otherwise Rare. For r = 0.95, 0.35 exceeds 0.3, so the result is Rare.
                randomPlantRarity = (randPlantRarity <= kPercentageChanceOfChoosingCommonPlantRarity) ? PlantRarity.Common :
                              ((randPlantRarity - kPercentageChanceOfChoosingCommonPlantRarity <= kPercentageChanceOfChoosingUnCommonPlantRarity) ? PlantRarity.Uncommon : PlantRarity.Rare);
                // Both rolls must be stored before this call, because the subclass reads them
                // here. The call uses CreatedSim, so the Sim must be instantiated.
                EventSpecificEffect(c.OwnerDescription.CreatedSim);
            }

            protected abstract void EventSpecificEffect(Sim actor);
        }

        /// <summary>
        /// With good gardening skill in this event, Sim may get duplicates of plants in the game's plant rarity and quality.
        /// </summary>
        public class HarvestableBenefit : GardeningSkillBenefit
        {
            #region Localization

            const string sLocalizationKey = "Gameplay/Careers/Science/HarvestableBenefit";

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            #endregion // Localization

            public HarvestableBenefit(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, careerName)
            {
            }
            public HarvestableBenefit() : base()
            {
            }

            protected override void EventSpecificEffect(Sim actor)
            {
                // Differs from SeedBenefit's call in the third flag and in using Exposed
                // disclosure.
                IGameObject newPlantable = PlantHelper.CreateRandomPlantable(randomPlantRarity, randomQuality, false, false, PlayerDisclosure.Exposed);

                // If no plantable comes back, no notification is shown and nothing is added.
                if (newPlantable != null)
                {
                    Display(LocalizeString(actor.IsFemale, "HarvestableBenefit", actor.Name), actor.ObjectId, actor.Occupation as Career);
                    actor.Inventory.TryToAdd(newPlantable);
                }
            }
        }

        /// <summary>
        /// With good gardening skill, Sim may receive seeds of plants that are in the game, with the game's plant rarity and quality range.
        /// </summary>
        public class SeedBenefit : GardeningSkillBenefit
        {
            #region Localization

            const string sLocalizationKey = "Gameplay/Careers/Science/SeedBenefit";

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            #endregion // Localization

            public SeedBenefit(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, careerName)
            {
            }
            public SeedBenefit() : base()
            {
            }

            protected override void EventSpecificEffect(Sim actor)
            {
                // Same rolled rarity and quality as the harvestable case, but with the third flag
                // set and Concealed disclosure.
                IGameObject newSeed = PlantHelper.CreateRandomPlantable(randomPlantRarity, randomQuality, true, false, PlayerDisclosure.Concealed);

                // If creation fails, the Sim gets neither the notification nor a seed.
                if (newSeed != null)
                {
                    Display(LocalizeString(actor.IsFemale, "SeedBenefit", actor.Name), actor.ObjectId, actor.Occupation as Career);
                    actor.Inventory.TryToAdd(newSeed);
                }            
            }
        }
        #endregion

        #region TransferToMilitaryCareer

        /// <summary>
        /// Daily offer to move into the Military career at a level near the current one, open only
        /// to Sims who meet a Handiness metric at their current level.
        /// </summary>
        public class TransferToMilitaryCareer : Career.EventTransferToDifferentCareer
        {
            #region Localization

            const string sLocalizationKey = "Gameplay/Careers/Science/TransferToMilitaryCareer";

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            #endregion // Localization

            public TransferToMilitaryCareer(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, careerName)
            {
            }
            private TransferToMilitaryCareer() : base()
            {
            }

            protected override Occupation NewCareer
            {
                get { return CareerManager.GetStaticCareer(OccupationNames.Military); }
            }

            protected override string BranchName
            {
                get
                {
                    return "Base";
                }
            }

            protected override int GetNewCareerLevel(Career oldCareer)
            {
                int curLevel = oldCareer.CurLevel.Level;
                // Draws one level below, the same level or one above: level 4 gives 3, 4 or 5.
                int level = RandomUtil.GetInt(curLevel - 1, curLevel + 1);
                return level;
            }

            public override bool IsEligible(Career c)
            {
                // Eligible only when Handiness is player-visible and the current level has a
                // Handiness skill metric scoring 0 or more. A level without such a metric leaves
                // the Sim ineligible.
                if (c.OwnerDescription.SkillManager.IsPlayerVisible(SkillNames.Handiness))
                {
                    SkillNames id = SkillNames.Handiness;
                    foreach (PerfMetric metric in c.CurLevel.Metrics)
                    {
                        MetricSkillX skillMetric = metric as MetricSkillX;
                        if ((skillMetric != null) && (skillMetric.SkillGuid == id))
                        {
                            int num2 = metric.CalcMetric(c);
                            if (num2 >= 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }

            public override void RunEvent(Career c)
            {
                // The level is drawn once, before any branch is searched.
                int level = GetNewCareerLevel(c);

                CareerLevel newLevel = null;
                Career newCareer = NewCareer as Career;
                // Nothing happens if the static career cannot be read as a Career.
                if (newCareer == null)
                    return;

                // Branches are checked in dictionary order, and the first that holds the drawn
                // level produces the offer. The break after either answer means at most one dialog
                // is shown; if no branch holds that level, the event does nothing.
                foreach (Dictionary<int, CareerLevel> occLevel in newCareer.CareerLevels.Values)
                {
                    if (occLevel.TryGetValue(level, out newLevel))
                    {
                        // Stays invalid when the Sim is not instantiated, and the dialog is still
                        // shown with that id.
                        ObjectGuid simId = ObjectGuid.InvalidObjectGuid;
                        if (c.OwnerDescription.CreatedSim != null)
                        {
                            simId= c.OwnerDescription.CreatedSim.ObjectId;
                        }

                        Occupation simCareer = c.OwnerDescription.CareerManager.Occupation;

                        // The current title and level come from the Sim's occupation, whereas the
                        // medical event reads them from the career passed in.
                        bool accepted = Display(LocalizeString(c.OwnerDescription.IsFemale, "TransferToMilitaryCareer", c.OwnerDescription, newLevel.GetLocalizedName(c.OwnerDescription), newLevel.Level, simCareer.CurLevelJobTitle, simCareer.Level), simId, c.OwnerDescription.IsFemale, c);

                        if (!accepted)
                        {
                            break;
                        }

                        // The drawn level number, not newLevel, is what DoTransfer receives.
                        DoTransfer(c, level);
                        break;
                    }
                }
            }
        }
        #endregion

        #region TransferToMedicalCareer

        /// <summary>
        /// Follows the same flow as the military transfer but has no eligibility override, so only
        /// the base event's rules decide who gets it.
        /// </summary>
        public class TransferToMedicalCareer : Career.EventTransferToDifferentCareer
        {
            #region Localization

            const string sLocalizationKey = "Gameplay/Careers/Science/TransferToMedicalCareer";

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            #endregion // Localization

            public TransferToMedicalCareer(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, careerName)
            {
            }
            private TransferToMedicalCareer() : base() { }

            protected override Occupation NewCareer
            {
                get { return CareerManager.GetStaticCareer(OccupationNames.Medical); }
            }

            protected override string BranchName
            {
                get
                {
                    return "Base";
                }
            }

            protected override int GetNewCareerLevel(Career oldCareer)
            {
                int curLevel = oldCareer.CurLevel.Level;
                // Same one-level spread as the military transfer, such as 2, 3 or 4 from level 3.
                int level = RandomUtil.GetInt(curLevel - 1, curLevel + 1);
                return level;
            }

            public override void RunEvent(Career c)
            {
                int level = GetNewCareerLevel(c);

                CareerLevel newLevel = null;
                Career newCareer = NewCareer as Career;
                if (newCareer == null)
                    return;

                // Only the first branch that holds the drawn level is offered, and a refusal ends
                // the search.
                foreach (Dictionary<int, CareerLevel> occLevel in newCareer.CareerLevels.Values)
                {
                    if (occLevel.TryGetValue(level, out newLevel))
                    {
                        ObjectGuid simId = ObjectGuid.InvalidObjectGuid;
                        if (c.OwnerDescription.CreatedSim != null)
                        {
                            simId = c.OwnerDescription.CreatedSim.ObjectId;
                        }
                        // Here the current title comes from c.CurLevel and the level from
                        // c.CareerLevel.
                        bool accepted = Display(LocalizeString(c.OwnerDescription.IsFemale, "TransferToMedicalCareer", c.OwnerDescription, newLevel.GetLocalizedName(c.OwnerDescription), newLevel.Level, c.CurLevel.GetLocalizedName(c.OwnerDescription), c.CareerLevel), simId, c.OwnerDescription.IsFemale, c);

                        if (!accepted)
                        {
                            break;
                        }

                        DoTransfer(c, level);
                        break;
                    }
                }
            }
        }
        #endregion

        #region GreatDiscovery

        /// <summary>
        /// Daily event that grants the same flat 100 performance points as the tone's "Promotion"
        /// outcome.
        /// </summary>
        public class GreatDiscovery : Career.EventDaily
        {
            #region Localization

            const string sLocalizationKey = "Gameplay/Careers/Science/GreatDiscovery";

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            #endregion // Localization

            public GreatDiscovery(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, DisplayTypes.TNS)
            {
            }
            private GreatDiscovery() : base()
            {
            }

            public override void RunEvent(Career c)
            {
                ObjectGuid simId = ObjectGuid.InvalidObjectGuid;
                // An uninstantiated Sim is tolerated by passing an invalid id to the notification.
                if (c.OwnerDescription.CreatedSim != null)
                {
                    simId = c.OwnerDescription.CreatedSim.ObjectId;
                }
                Display(LocalizeString(c.OwnerDescription.IsFemale, "GreatDiscoveryPromotion", c.OwnerDescription), simId, c);
                // Performance is added after the notification is shown.
                c.AddPerformance(100f);
            }
        }
        #endregion

        #endregion // Events
    }
}
