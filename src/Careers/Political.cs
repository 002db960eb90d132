/*
 * Runs a political career in which money raised from donations is both a running campaign fund and
 * the performance metric. Donation and inspirational-speech code adds to the fund and to
 * relationships. A daily choice event can take money out of the fund, or get the Sim fired and
 * later offered a criminal job. Level changes and a raise at the top level set the fund back to
 * zero, and export and import carry it between saves. Higher levels add celebrity status and a
 * limousine as the career car.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Opportunities;
using Sims3.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Careers
{
    public class Political : Career
    {
        /// <summary>
        /// Key under which ExportContent writes CampaignMoneyRaised and ImportContent reads it
        /// back, so the two must use the same value; a read that finds nothing under this key falls
        /// back to the default of 0.
        /// </summary>
        private const uint kHashCampaignMoneyRaised = 0x42CB6CC9;

        [Tunable, TunableComment("Range: 0-200  The look-at interestingness of looking at someone giving an inspirational speech")]
        private static int kWatchInspirationalSpeechLookAtInterestingness = 120;
        [Tunable, TunableComment("Range: 0-10  The career level at which 'Ask For Campaign Donation' is availible")]
        private static int kCampaignDonationLevel = 0;
        [Tunable, TunableComment("Range: 0-10  The career level at which 'Give Inspriational speech' is availible")]
        private static int kInspirationalSpeechLevel = 4;
        [Tunable, TunableComment("Range: 0-1f  Description: Percentage of consituent's lot value that is donated to campaign fund")]
        private static float kDonationPercent = 0.2f;
        [Tunable, TunableComment("Range: 0-1f  Description: The multiplier applied to Campaigner/Campaignee's LTR.Liking value which in turn will be applied as a multiplier to how much money to donate")]
        private static float kCampaignDonationLTRMultiplier = 0.01f;
        [Tunable, TunableComment("The maximum amount a single sim can donate from one donation interaction in simoleons")]
        private static int kDonationMax = 500;
        [Tunable, TunableComment("The multiplier applied to the donation amount when the sim has the PoliticalCareer_Donations opportunity")]
        private static float kPoliticalCareer_DonationsMultiplier = 10;

        /// <summary>
        /// Together with kEmbezzleMin this clamps the stolen amount. For example, a fund of 5000 ×
        /// 0.2 = 1000 is cut to 500.
        /// </summary>
        [Tunable, TunableComment("The maximum amount the Political sim can steal from the campaign fund in simoleons")]
        private static int kEmbezzleMax = 500;
        /// <summary>
        /// This is a floor, not a share of the fund: a fund of 100 × 0.2 = 20 is raised to 50.
        /// </summary>
        [Tunable, TunableComment("The minimum amount the Political sim will get when stealing from the campaign fund in simoleons")]
        private static int kEmbezzleMin = 50;
        /// <summary>
        /// Returned as-is by EventTakeCampaignFunds.Likelihood for every career it is asked about.
        /// </summary>
        [Tunable, TunableComment("Range: 0-1f  Description: The percentage chance a day of the opportunity to steal from the campaign fund being offered")]
        private static float kChanceStealing = 0.1f; 
        /// <summary>
        /// Passed to RandomUtil.RandomChance as a whole percent. With 40, the steal goes through
        /// unnoticed 60% of the time.
        /// </summary>
        [Tunable, TunableComment("The percent chance from 0 to 100 that the sim will get caught when stealing money from the campaign fund")]
        private static int kChanceCaught = 40; 
        [Tunable, TunableComment("The percentage of the campaign fund that is stolen if the sim chooses to. Range: 0-1f.")]
        private static float kPercentCampaignFundsToSteal = 0.2f;

        [Tunable, TunableComment("Level at which the Sim becomes a Celebrity and people start reacting to the SIm on the street.")]
        private static int kCelebrityLevel = 10;
        /// <summary>
        /// Branch name used to index the criminal career's levels when InviteCriminalCareer
        /// jump-starts the new job.
        /// </summary>
        [Tunable, TunableComment("")]
        private static string kCriminalStartBranch = "Base";
        /// <summary>
        /// Level number inside kCriminalStartBranch at which the criminal job starts. It must exist
        /// in that branch or the indexer lookup fails.
        /// </summary>
        [Tunable, TunableComment("")]
        private static int kCriminalStartLevel = 4;

        [Tunable, TunableComment("Broadcaster that causes Sims to be impressed during inspirational speech (political).")]
        private static ReactionBroadcasterParams kInspirationalSpeechBroadcastParams = new ReactionBroadcasterParams();
     
        [Tunable]
        [TunableComment("Length of time in hours for TakeARisk tone to complete")]
        private static float kRiskDuration = 80;
        /// <summary>
        /// PoliticalTakeARisk compares one roll against running totals of these chances: below 0.1
        /// gives the promotion, below 0.4 the proposal, and below 0.8 the brown-nosing. Any roll at
        /// or above the sum of the first three falls to the last branch.
        /// </summary>
        [Tunable, TunableComment("Odds of getting promoted outcome occuring in TakeARisk. Range:0-1f")]
        private static float kChanceRiskOutcome1 = 0.1f;
        [Tunable, TunableComment("Odds of increased boss relationship outcome occuring in TakeARisk.  Range:0-1f")]
        private static float kChanceRiskOutcome2 = 0.3f;
        [Tunable]
        [TunableComment("Odds of increased boss relationship but decrease coworker relationship.  Range:0-1f")]
        private static float kChanceRiskOutcome3 = 0.4f;
        [Tunable, TunableComment("Odds of decrease boss and coworker relationship.  Range:0-1f")]
        private static float kChanceRiskOutcome4 = 0.2f;
        [TunableComment("Improve LTR with boss by this much If TakeARisk results in Just Boss Relationship improvement")]
        [Tunable]
        private static float kRiskImproveBoss = 40f;
        [Tunable,TunableComment("Improve LTR with boss by this much if TakeARisk results in the brown nosing.")]
        private static float kRiskImproveBossByBrownnose = 40f;
        [Tunable, TunableComment("Hurt LTR with coworkers by this much if TakeARisk results in the brown nosing.")]
        private static float kRiskHurtCowrkersByBrownnose = -40f;
        [TunableComment("Hurt LTR with boss by this much if TakeARisk results in in no one being impressed( negative float)")]
        [Tunable]
        private static float kRiskHurtBoss = -20f;
        [Tunable]
        [TunableComment("Hurt LTR with coworkers by this much if TakeARisk results in no one being impressed( negative float)")]
        private static float kRiskHurtCoworkers = -20f;
        /// <summary>
        /// Friendly short-term and long-term amount that both BeImpressed.Run and
        /// BeImpressedCallback add between a listener and the speaker.
        /// </summary>
        [Tunable]
        [TunableComment("Hurt LTR with coworkers by this much if TakeARisk results in no one being impressed( negative float)")]
        private static float kBeImpressedSTCAndLTRToAdd = 40f;
        [TunableComment("The amount the sim has to raise in a single fundraiser party to complete this opportunity.")]
        [Tunable]
        private static int kPoliticalCareer_MegaFundRaiserAmount = 10000;


        /// <summary>
        /// GetCareerCar creates a limousine only at this level or above.
        /// </summary>
        [Tunable]
        private static int kLevelForLimo = 7;

        /// <summary>
        /// The campaign fund. CampaignDonation raises it and the embezzle event lowers it. SetLevel
        /// and a top-level GiveRaise set it to zero. MetricCampaignMoney reads it, and
        /// ExportContent and ImportContent save and restore it.
        /// </summary>
        public int CampaignMoneyRaised;
        /// <summary>
        /// Holds the exact bonus StartWorking added to PerformanceBonusPerHour, so FinishWorking
        /// can remove the same amount even if trait tuning changes mid-shift.
        /// </summary>
        private float mPerformanceModifier;

        public static int WatchInspirationalSpeechLookAtInterestingness
        {
            get { return kWatchInspirationalSpeechLookAtInterestingness; }
        }

        public static int CampaignDonationLevel
        {
            get { return kCampaignDonationLevel; }
        }

        public static int InspirationalSpeechLevel
        {
            get { return kInspirationalSpeechLevel; }
        }

        public static float DonationPercent
        {
            get { return kDonationPercent; }
        }

        public static float DonationMax
        {
            get { return kDonationMax; }
        }

        public static float PoliticalCareer_DonationsMultiplier
        {
            get { return kPoliticalCareer_DonationsMultiplier; }
        }


        public float EmbezzleMax
        {
            get { return kEmbezzleMax; }
        }

        public float EmbezzleMin
        {
            get { return kEmbezzleMin; }
        }

        public float ChanceStealing
        {
            get { return kChanceStealing; }
            
        }

        public int ChanceCaught
        {
            get { return kChanceCaught; }            
        }

        public float PercentCampaignFundsToSteal
        {
            get { return kPercentCampaignFundsToSteal; }
        }



        public static float RiskDuration
        {
            get { return kRiskDuration; }
        }
       
        public float RiskImproveBoss
        {
            get { return kRiskImproveBoss; }
        }

        public float RiskHurtBoss
        {
            get { return kRiskHurtBoss; }
        }

        public static int PoliticalCareer_MegaFundRaiserAmount
        {
            get { return kPoliticalCareer_MegaFundRaiserAmount; }
        }
        
        #region Constructors
        public Political() { }

        public Political(
            Utilities.XmlDbRow myRow, 
            XmlDbTable levelTable, 
            XmlDbTable eventDataTable)
            :base(myRow, levelTable, eventDataTable)
        {
            // Every Political built from the data rows adds the one shared event instance to its
            // daily event list, which is how the embezzle choice can come up during work.
            CareerEventList.Add((EventDaily)EventTakeCampaignFunds.Instance);
        }     
        #endregion

        #region Career Overrides

        /// <summary>
        /// Adds the same three topics that SetLevel adds when the Sim exists, so these topics
        /// remain available to the career owner.
        /// </summary>
        public override void AddUnforgettableActiveTopics()
        {
            ActiveTopic.AddToSim(OwnerSim, "Political Trait");
            ActiveTopic.AddToSim(OwnerSim, "Campaign Donation");
            ActiveTopic.AddToSim(OwnerSim, "Give Inspirational Speech");
        }

        #region TakeARisk
        /// <summary>
        /// Draws one value in [0, 1) and takes the first cumulative band it falls under. For
        /// example, a roll of 0.35 fails the 0.1 test, passes the 0.4 test, and raises boss liking
        /// by kRiskImproveBoss.
        /// </summary>
        public static void PoliticalTakeARisk(Career c)
        {
            float num = RandomUtil.GetFloat(0, 1);
            if (num < kChanceRiskOutcome1)
            {
                c.ShowOccupationTNS(Localization.LocalizeString(c.OwnerDescription.IsFemale, "Gameplay/Careers/Political:Research", new object[] { c.OwnerDescription }));
                c.ShouldPromote = true;
            }
            else if (num < (kChanceRiskOutcome1 + kChanceRiskOutcome2))
            {
                c.ShowOccupationTNS(Localization.LocalizeString(
                       c.OwnerDescription.IsFemale, 
                       "Gameplay/Careers/Political:Proposal", 
                       new object[] { c.OwnerDescription }));
                c.OwnerDescription.GetRelationship(c.Boss, true).LTR.UpdateLiking(kRiskImproveBoss);
            }
            else if (num < (kChanceRiskOutcome1 + kChanceRiskOutcome2 + kChanceRiskOutcome3))
            {
                c.ShowOccupationTNS(Localization.LocalizeString(
                        c.OwnerDescription.IsFemale, 
                        "Gameplay/Careers/Political:BrownNose", 
                        new object[] { c.OwnerDescription}));
                // The brown-nosing outcome pairs a boss gain with a loss against every coworker in
                // c.Coworkers.
                c.OwnerDescription.GetRelationship(c.Boss, true).LTR.UpdateLiking(kRiskImproveBossByBrownnose);
                foreach (SimDescription sim in c.Coworkers)
                {
                    c.OwnerDescription.GetRelationship(sim, true).LTR.UpdateLiking(kRiskHurtCowrkersByBrownnose);
                }
            }
            else
            {
                // The failure outcome lowers liking with the boss and with every coworker, because
                // both tunables are negative.
                c.ShowOccupationTNS(Localization.LocalizeString(c.OwnerDescription.IsFemale, "Gameplay/Careers/Political:ProposalFail", new object[] { c.OwnerDescription }));
                c.OwnerDescription.GetRelationship(c.Boss, true).LTR.UpdateLiking(kRiskHurtBoss);
                foreach (SimDescription sim in c.Coworkers)
                {
                    c.OwnerDescription.GetRelationship(sim, true).LTR.UpdateLiking(kRiskHurtCoworkers);
                }
            }

        }
        #endregion

        /// <summary>
        /// Daily career event that offers the Sim a chance to take money from the campaign fund
        /// through a choice dialog. There is one shared instance, exposed through Instance.
        /// </summary>
        public class EventTakeCampaignFunds : Career.EventDaily
        {
            private const string sLocalizationKey = "Gameplay/Careers/Political/EventTakeCampaignFunds";

            [Tunable, TunableComment("Range:  Sim hours.  Description:  Number of Sim hours after being caught stealing funds that the Sim is offered the criminal career.")]
            private static float kTimeForCriminalJobOffer = 0.5f;

            private static EventTakeCampaignFunds sInstance = new EventTakeCampaignFunds();

            /// <summary>
            /// Prefixes the event's own localization path to a short entry name, such as
            /// StealFundsText.
            /// </summary>
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Careers/Political/EventTakeCampaignFunds:" + name, parameters);
            }

            public static EventTakeCampaignFunds Instance
            {
                get { return sInstance; }
            }


            /// <summary>
            /// The private constructor leaves sInstance as the only instance; the choice-dialog
            /// display type is what makes Display return a yes/no result to RunEvent.
            /// </summary>
            private EventTakeCampaignFunds() : base(DisplayTypes.ChoiceDialog) {}

            public override float Likelihood(Career c)
            {
                return kChanceStealing;
            }

            public override void RunEvent(Career c)
            {
                // Expects c to be a Political, because this event is registered by the Political
                // constructor; a different career here would give a null p.
                Political p = c as Political;
                if (p.ShouldShowNotification())
                {
                    // Money moves only when the dialog's Display call returns true. Otherwise the
                    // event ends with no change.
                    if (Display(LocalizeString(p.OwnerDescription.IsFemale, 
                            "StealFundsText",
                            p.OwnerDescription), 
                        ObjectGuid.InvalidObjectGuid,
                        p.OwnerDescription.IsFemale,
                        c))
                    {
                        if (!RandomUtil.RandomChance(p.ChanceCaught))
                        {
                            // The fraction is cut toward zero by the int cast and then clamped.
                            // For example, a fund of 1234 × 0.2 = 246.8 becomes 246, which lies
                            // inside the 50–500 range and is taken as is.
                            int num = (int)(p.CampaignMoneyRaised * p.PercentCampaignFundsToSteal);

                            if (num > kEmbezzleMax)
                                num = kEmbezzleMax;
                            else if (num < kEmbezzleMin)
                                num = kEmbezzleMin;

                            p.OwnerDescription.ModifyFunds(num);
                            // The Sim's household gains the same amount that leaves the fund, so
                            // the metric drops with it.
                            p.CampaignMoneyRaised -= num;

                            p.ShowOccupationTNS(LocalizeString(
                                p.OwnerDescription.IsFemale, 
                                "StealResultText",
                                p.OwnerDescription.CreatedSim,
                                num));
                        }
                        else
                        {
                            // The nearest criminal career location is looked up here and tested
                            // for null afterwards. If none is found, the Sim is still fired but
                            // gets no job offer.
                            CareerLocation cl = FindClosestCareerLocation(p.OwnerDescription.CreatedSim, OccupationNames.Criminal);                            

                            p.ShowOccupationTNS(LocalizeString(p.OwnerDescription.IsFemale, 
                                "CaughtStealingText", 
                                p.OwnerDescription));

                            // Firing happens before the alarm is set, so the criminal offer
                            // arrives after the Sim has already left this job.
                            p.LeaveJob(false, LeaveJobReason.kFired);

                            // The alarm calls InviteCriminalCareer after kTimeForCriminalJobOffer
                            // sim hours (30 sim minutes by default). It is tied to the Sim and set
                            // to DeleteOnReset, and it is added only when both the location and
                            // the instantiated Sim exist.
                            if (cl != null && p.OwnerDescription.CreatedSim != null)
                                p.OwnerDescription.CreatedSim.AddAlarm(
                                    kTimeForCriminalJobOffer,
                                    TimeUnit.Hours,
                                    p.InviteCriminalCareer,
                                    "Inviting to Criminal Career",
                                    AlarmType.DeleteOnReset);
                        }
                    }
                }
            }
            

            /// <summary>
            /// Limits the event to levels in the branch of Level1 whose metrics include a
            /// campaign-money metric. The break stops checking further metrics once a match is
            /// found, so each level is added once.
            /// </summary>
            protected override List<CareerLevel> GetAvailableLevels(Career c)
            {
                List<CareerLevel> levels = new List<CareerLevel>();

                foreach (CareerLevel level in c.CareerLevels[c.Level1.BranchName].Values)
                    foreach (PerfMetric metric in level.Metrics)
                        if (metric is Political.MetricCampaignMoney)
                        {
                            levels.Add(level);
                            break;
                        }

                return levels;
            }
        }


        /// <summary>
        /// Called by the alarm set when the Sim is caught stealing. It finds the closest location
        /// of the static criminal career and acquires that occupation jump-started at
        /// kCriminalStartBranch and kCriminalStartLevel, without gifting promotion awards.
        /// </summary>
        private void InviteCriminalCareer()
        {
            Career career = CareerManager.GetStaticCareer(OccupationNames.Criminal);
            CareerLocation location = Career.FindClosestCareerLocation(OwnerDescription.CreatedSim, career.Guid);

            AcquireOccupationParameters param = new AcquireOccupationParameters(location, true, true);
            param.CharacterImportRequest = false;
            param.JumpStartJob = true;
            param.GiftPromotionAwards = false;
            param.JumpStartLevel = career.CareerLevels[kCriminalStartBranch][kCriminalStartLevel];

            OwnerDescription.AcquireOccupation(param);
        }

        /// <summary>
        /// Reports whether the current level scores performance on the campaign fund. CurLevel must
        /// be set before calling.
        /// </summary>
        public bool HasCampaignMoneyMetric()
        {
            foreach (PerfMetric pm in CurLevel.Metrics)
                if (pm is MetricCampaignMoney)
                    return true;
            return false;
        }

        /// <summary>
        /// Performance metric whose value is the raw CampaignMoneyRaised; it is built from a metric
        /// row in the career data.
        /// </summary>
        public class MetricCampaignMoney : PerfMetric
        {
            public MetricCampaignMoney(XmlDbRow row, int metricNumber)
                : base(row, metricNumber)
            {
            }

            protected override float FindMetricValue(Career career)
            {
                // For any career that is not Political the metric reads as 0.
                if (career is Political)
                    return ((Political)career).CampaignMoneyRaised;
                return 0;
            }

            public override string MetricTitle(Career career)
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:TitleCampaignMoney");
            }

            public override string MetricDescription(Career career)
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionCampaignMoney");
            }
        }

        /// <summary>
        /// After the base level change, the fund is cleared, the three active topics are added
        /// again, and celebrity status is refreshed, because IsCelebrity depends on the level. All
        /// of this happens only when the owner's Sim is instantiated; otherwise the fund carries
        /// over.
        /// </summary>
        protected override void SetLevel(CareerLevel level)
        {
            base.SetLevel(level);
            if (OwnerDescription.CreatedSim != null)
            {
                CampaignMoneyRaised = 0;

                ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Political Trait");
                ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Campaign Donation");
                ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Give Inspirational Speech");

                OwnerDescription.CreatedSim.UpdateCelebrity();
            }
        }

        public override void GiveRaise(bool fromDemand)
        {
            // At a level with no next levels the fund is cleared before the base raise runs. At
            // other levels it is left untouched here.
            if(CurLevel.NextLevels.Count == 0)
                CampaignMoneyRaised = 0;
            base.GiveRaise(fromDemand);
        }

        public override bool IsCelebrity
        {
            get
            {
                // A career with no current level never counts as celebrity. Otherwise level 10 or
                // above, by default, does.
                if (CurLevel == null)
                    return false;
                return (CurLevel.Level >= kCelebrityLevel);
            }
        }

        public override void StartWorking()
        {
            // Reset each shift so that a Sim without the trait later subtracts 0 in FinishWorking.
            mPerformanceModifier = 0;
            if (OwnerDescription.TraitManager.HasElement(TraitNames.SupernaturalSkeptic))
            {
                mPerformanceModifier = TraitTuning.SupernaturalSkepticTraitPerformanceBonus;
                PerformanceBonusPerHour += mPerformanceModifier;
            }
            base.StartWorking();
        }

        public override void FinishWorking()
        {
            // Undoes exactly what StartWorking added. StartWorking and FinishWorking must come in
            // pairs, or the bonus builds up over shifts.
            PerformanceBonusPerHour -= mPerformanceModifier;
            base.FinishWorking();
        }

        #endregion

        #region Donation
        /// <summary>
        /// Starts from the target household's total worth × kDonationPercent. A multiplier of 1, or
        /// 10 when the actor's active career opportunity is the donations one aimed at this target,
        /// then gets liking × 0.01 added. For example, a worth of 2000 gives 400, and liking 50
        /// gives a multiplier of 1.5, for 600. Strong negative liking can bring the multiplier to 0
        /// or below.
        /// </summary>
        private static float GetDonationAmount(Sim actor, Sim target)
        {
            float num = target.Household.CalculateTotalWorth() * kDonationPercent;
            float educationalBonus = 1f;
            if ((actor.OpportunityManager != null) &&
                actor.OpportunityManager.HasOpportunity(OpportunityCategory.Career))
            {
                // HasOpportunity having returned true is taken to mean GetActiveOpportunity
                // returns an opportunity here, because the result is used without a null check.
                Opportunities.Opportunity curOpportunity =
                    actor.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Career);

                if (curOpportunity.Guid == OpportunityNames.PoliticalCareer_Donations &&
                    curOpportunity.TargetObject == target)
                {
                    educationalBonus = PoliticalCareer_DonationsMultiplier;
                }
            }
            
            // The false argument means no relationship is created here. When none exists the
            // liking term is skipped and the multiplier stays as set above.
            Relationship r = Relationship.Get(actor, target, false);
            if (r != null)
                educationalBonus += r.LTR.Liking * kCampaignDonationLTRMultiplier;
            return num * educationalBonus;
        }

        public static void MakeCampaignDonation(Sim actor, Sim target)
        {
            // Only an upper cap is applied. With the example above, 600 is cut to kDonationMax
            // (500), and smaller or negative amounts pass through unchanged.
            float amount = Math.Min(GetDonationAmount(actor, target), (float)kDonationMax);

            CampaignDonation(actor, target, amount, true);
        }

        /// <summary>
        /// Adds a rounded donation to the actor's fund, fires the money-raised and
        /// asked-for-donation events, and optionally shows a talking notification. The actor's
        /// occupation must be Political.
        /// </summary>
        public static void CampaignDonation(Sim actor, Sim target, float donationAmount, bool bShowMessage)
        {
            Political occupation = actor.Occupation as Political;
            // Math.Round on the float uses the double overload with banker's rounding, so 412.5
            // becomes 412 and 413.5 becomes 414.
            int num = (int)Math.Round(donationAmount, 0);
            occupation.CampaignMoneyRaised += num;

            // The incremental event carries the same rounded amount that was added to the fund.
            EventTracker.SendEvent(
                new IncrementalEvent(EventTypeId.kRaisedTonsOfMoney, actor, target, 
                    num));
            EventTracker.SendEvent(EventTypeId.kAskedForDonation, actor, target);

            if (bShowMessage)
            {
                // The gender pair picks the text variant. Both female gives "Female_Female",
                // female target with male actor gives "_Female", male target with female actor
                // gives "Female", and both male use the bare key.
                string appendString = "";
                if (target.IsFemale)
                {
                    if (actor.IsFemale)
                    {
                        appendString = "Female_Female";
                    }
                    else
                    {
                        appendString = "_Female";
                    }
                }
                else if (actor.IsFemale)
                {
                    appendString = "Female";
                }

                // Text arguments are the target, the amount given, the actor, and the fund total
                // after this donation.
                StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString(
                        "Gameplay/Careers/Political:DonateText" + appendString,
                        target,
                        num,
                        actor,
                        occupation.CampaignMoneyRaised),
                        ObjectGuid.InvalidObjectGuid, 
                        actor.ObjectId,
                        StyledNotification.NotificationStyle.kSimTalking);
                
                StyledNotification.Show(format);
            }
        }
        #endregion

        #region Inspirational Speech

        /// <summary>
        /// Starts a reaction broadcaster around the speaker using the tunable params. Each Sim that
        /// reacts is passed to BeImpressedCallback; the broadcaster is not kept in a field here.
        /// </summary>
        public static void BeInspirational(Sim actor)
        {
            new ReactionBroadcaster(actor, kInspirationalSpeechBroadcastParams, BeImpressedCallback);
        }

        /// <summary>
        /// Interaction in which the actor gains friendly standing with the target. Its Definition
        /// always passes its test and uses a fixed name, and Run always reports success.
        /// </summary>
        public class BeImpressed : Interaction<Sim,Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Passing true to Relationship.Get asks for a relationship even when none exists,
                // and r is used without a null check.
                Relationship r = Relationship.Get(Actor, Target, true);

                r.UpdateSTCAndLTR(Actor, Target, CommodityTypes.Friendly,
                    Political.kBeImpressedSTCAndLTRToAdd);

                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : 
                InteractionDefinition<Sim, Sim, Political.BeImpressed>
            {
                protected override string GetInteractionName(Sim sim, Sim target, 
                    InteractionObjectPair interaction)
                {
                    return "BeImpressed";
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, 
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
       
        /// <summary>
        /// Runs once for each Sim the speech reaches. A Sim broadcaster gets the friendly STC/LTR
        /// boost with the listener. The listener then shows a one-shot social effect at the hat
        /// joint and is asked to look toward the speaker with the tuned interestingness.
        /// </summary>
        private static void BeImpressedCallback(Sim s, ReactionBroadcaster rb)
        {
            Sim broadcaster = rb.BroadcastingObject as Sim;
            
            if (broadcaster != null)
            {
                Relationship r = Relationship.Get(s, broadcaster, true);
                if(r != null)
                    r.UpdateSTCAndLTR(s, broadcaster, CommodityTypes.Friendly,
                                        kBeImpressedSTCAndLTRToAdd);
            
            }

            VisualEffect effect = VisualEffect.Create("socialPlusFx");
            effect.ParentTo(s, Sim.FXJoints.HatGrip);
            effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);

            s.LookAtManager.ConsiderReactionLookAt(broadcaster,
                Political.WatchInspirationalSpeechLookAtInterestingness ,
                LookAtJointFilter.HeadBones);
        }
        #endregion

        #region Custom car accesor

        /// <summary>
        /// From kLevelForLimo up, each call creates a new limousine outside the world, marked to be
        /// destroyed when released. Below that level, or with no current level, the method returns
        /// null.
        /// </summary>
        public override Car GetCareerCar()
        {
			if (CurLevel != null && CurLevel.Level >= kLevelForLimo)
            {
                Car limo = GlobalFunctions.CreateObjectOutOfWorld("CarLimo") as Car;
                limo.DestroyOnRelease = true;
                return limo;
            }
            else
            {
                return null;
            }
        }


        #endregion

        #region Import/Export

        /// <summary>
        /// Writes only the campaign fund under the hashed key, and always reports success.
        /// </summary>
        protected override bool ExportContent(IPropertyStreamWriter writer)
        {            
            writer.WriteInt32(kHashCampaignMoneyRaised, CampaignMoneyRaised);
            return true;
        }

        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            int value;

            // The third argument is the default that ReadInt32 falls back to, so data without the
            // key restores a fund of 0.
            reader.ReadInt32(kHashCampaignMoneyRaised, out value, 0);
            CampaignMoneyRaised = value;

            return true;
        }
        #endregion
    }
}
