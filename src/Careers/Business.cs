/*
 * Implements a career that counts meetings held, turns that count into a performance metric, and
 * runs daily career events for pranks, impromptu meetings and transfers to the Political career.
 * MeetingsHeldToday rises from three sources: time spent in the HoldMeetings work tone, the
 * HoldMeetingInAtRabbitHole interaction, and the ImpromptuMeeting event. A daily alarm at the
 * level's finish time shifts that count into a rolling window and resets it, and
 * MetricMeetingsHeld adds the window to today's count. Prank state sits in public fields on the
 * Business instance. PlayPrankOnCoworker.RunEvent performs or reschedules the prank, and
 * OnEndOfDay settles it and records the last target so the same coworker cannot be pranked on
 * consecutive days.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// Career subclass that owns the meeting counters, the daily roll-over alarm and the prank
    /// fields that its nested tone, interaction and event classes read and write.
    /// </summary>
    public class Business : Career
    {
        #region Constants And Ctr

        /// <summary>
        /// Work tone that credits one meeting for every full kSimHoursToCallMeetingWothwhile hours
        /// the Sim stays in it.
        /// </summary>
        public class HoldMeetings : CareerTone
        {
            /// <summary>
            /// Snapshot of MeetingsHeldToday taken when the tone begins, so only meetings added
            /// since then are compared against time in tone.
            /// </summary>
            private int mMeetingsHeldBeforeStartOfTone;
            /// <summary>
            /// Elapsed game time in hours when the tone began; OnTimePassed measures time in tone
            /// from this value.
            /// </summary>
            private float mTimeForStartOfTone;

            /// <summary>
            /// The tone is offered only when the base test passes and the current career level
            /// lists a MetricMeetingsHeld among its metrics, so levels that do not track meetings
            /// never show it.
            /// </summary>
            public override bool Test(InteractionInstance ii, out StringDelegate reason)
            {
                bool result = base.Test(ii, out reason);
                bool metricExists = false;

                Business business = Career as Business;
                if (business != null && business.CurLevel != null)
                {
                    foreach (PerfMetric metric in business.CurLevel.Metrics)
                    {
                        if (metric is MetricMeetingsHeld)
                        {
                            metricExists = true;
                            break;
                        }
                    }
                }

                // Both conditions are required; a passing base test alone does not make the tone
                // available.
                if (result)
                {
                    return metricExists;
                }

                return false;
            }

            /// <summary>
            /// Records the start time and the current meeting count as the baseline for
            /// OnTimePassed.
            /// </summary>
            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                mTimeForStartOfTone = SimClock.ElapsedTime(TimeUnit.Hours);

                Business business = Career as Business;
                if (business != null)
                {
                    mMeetingsHeldBeforeStartOfTone = business.MeetingsHeldToday;
                }
            }

            /// <summary>
            /// Adds at most one meeting per call, so a backlog is worked off over several ticks.
            /// </summary>
            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
                Business business = Career as Business;

                if (business != null)
                {
                    float timeInTone = SimClock.ElapsedTime(TimeUnit.Hours) - mTimeForStartOfTone;
                    // Whole number of meetings the time in tone has earned. With the default of
                    // 1.5 hours, 3.2 hours in tone gives floor(2.13) = 2.
                    double meetingsToAdd = Math.Floor((timeInTone / kSimHoursToCallMeetingWothwhile));
                    // Meetings gained since the tone began are compared with those earned. Any
                    // source that raises MeetingsHeldToday counts here, so an impromptu meeting
                    // during the tone uses up one of the earned slots. With 2 earned and 1 gained,
                    // this increments once.
                    if ((int)meetingsToAdd > business.MeetingsHeldToday - mMeetingsHeldBeforeStartOfTone)
                    {
                        business.MeetingsHeldToday++;
                    }
                }
            }

            /// <summary>
            /// Factory that hands the career system a new HoldMeetings instance for each use of the
            /// tone.
            /// </summary>
            public class Definition : CareerToneDefinition
            {
                public Definition(string name) : base(name)
                {
                }

                protected override CareerTone CreateToneOverride()
                {
                    return new HoldMeetings();
                }
            }
        }

        /// <summary>
        /// Target of the previous day's prank, set in OnEndOfDay; a matching target on the next
        /// attempt triggers the consecutive-day penalty path.
        /// </summary>
        public SimDescription LastPrankedSim;
        /// <summary>
        /// Coworker the current prank is aimed at; OnEndOfDay clears it.
        /// </summary>
        public SimDescription SimAffectedByPrank;
        /// <summary>
        /// Sim planning the prank; the prank event runs only when this equals the career owner.
        /// </summary>
        public SimDescription SimConspiringPrank;
        /// <summary>
        /// True while a prank is pending. PerformPrank and the consecutive-day check clear it, so
        /// if it is still set at end of day the prank never ran.
        /// </summary>
        public bool IsPrankSet;
        /// <summary>
        /// Outcome of the last prank attempt; it decides which message the consecutive-day check
        /// shows.
        /// </summary>
        public bool WasLastPrankSuccessful;
        /// <summary>
        /// Meetings credited since the last daily roll-over; MeetingsHeldCallback moves it into the
        /// window and resets it to zero.
        /// </summary>
        public Int32 MeetingsHeldToday;
        /// <summary>
        /// Per-hour performance bonus added by StartWorking, kept so FinishWorking removes exactly
        /// the same amount.
        /// </summary>
        private float mPerformanceModifier;

        /// <summary>
        /// Rolling per-day meeting counts, oldest at index 0 and newest at the last index. Its
        /// length is fixed when the instance is created, while the loops that read it use the
        /// tunable's current value.
        /// </summary>
        private Int32[] mMeetingsOnLastNDays = new Int32[kWindowForRememberingMeetings];

        /// <summary>
        /// Handle of the daily roll-over alarm; kInvalidHandle means no alarm is scheduled yet.
        /// </summary>
        private AlarmHandle mUpdateMeetingsHeldHandle = AlarmHandle.kInvalidHandle;

        [Tunable]
        [TunableComment("Number of days you want to remember the meetings held per work day. Natural number (1 or above). Initial GPE default: 7.")]
        private static Int32 kWindowForRememberingMeetings = 7;

        [TunableComment("Sim hours needed to be in this tone to count it as a valid meeting for the day. Positive float. Unit: Sim hours. Initial GPE default: 1.5f")]
        [Tunable]
        private static float kSimHoursToCallMeetingWothwhile = 1.5f;

        /// <summary>
        /// Performance metric whose value is the total number of meetings over the remembered
        /// window plus today.
        /// </summary>
        public class MetricMeetingsHeld : PerfMetric
        {
            public MetricMeetingsHeld(XmlDbRow row, Int32 metricNumber) : base(row, metricNumber)
            {
            }

            /// <summary>
            /// With the default window of 7, day counts {1,0,2,0,0,1,0} and 2 meetings today give 4
            /// + 2 = 6. A career that is not Business yields 0.
            /// </summary>
            protected override float FindMetricValue(Career career)
            {
                Business business = career as Business;

                Int32 meetingsTillToday = 0;

                if (business != null)
                {
                    for (Int32 i = 0; i < kWindowForRememberingMeetings; i++)
                    {
                        meetingsTillToday += business.mMeetingsOnLastNDays[i];
                    }

                    meetingsTillToday += business.MeetingsHeldToday;
                }

                return meetingsTillToday;
            }

            public override string MetricTitle(Career career)
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:TitleHoldMeetings");
            }

            public override string MetricDescription(Career career)
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionHoldMeetings");
            }
        }

        public Business()
        {
        }

        public Business(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable) : base(myRow, levelTable, eventDataTable)
        {
        }

        [TunableComment("Min mood value to be able to hold a meeting in Business rabbithole. Range: [-100, 100]. Initial GPE Default: 20")]
        [Tunable]
        private static Int32 kMinMoodToHoldMeeting = 20;

        [Tunable]
        [TunableComment("Earliest hour to be able to start meeting at highest level. Range: [0, 23]. Units: Sim housrs. Initial GPE Default: 7f")]
        private static float kEarliestTimeToHoldMeeting = 7.0f;

        [Tunable]
        [TunableComment("Latest hour to be able to start meeting at highest level. Range: [0, 23]. Units: Sim housrs. Initial GPE Default: 20f")]
        private static float kLatestTimeToHoldMeeting = 20.0f;

        /// <summary>
        /// Rabbit-hole interaction that holds one timed meeting, then credits it and pays the Sim.
        /// </summary>
        public class HoldMeetingInAtRabbitHole : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>
        {
            #region Constants And Ctr

            private const string sLocalizationKey = "Gameplay/Careers/Business/HoldMeetingInAtRabbitHole";

            /// <summary>
            /// Prefixes the entry name with this interaction's localization section before looking
            /// up the gendered string.
            /// </summary>
            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Careers/Business/HoldMeetingInAtRabbitHole:" + name, parameters);
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            #endregion

            #region Gameplay

            /// <summary>
            /// Replaces the stage list with a single timed stage lasting the tunable meeting length
            /// in minutes, so the default of 1.5 hours gives 90.
            /// </summary>
            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();

                TimedStage stage = new TimedStage(GetInteractionName(), kSimHoursToCallMeetingWothwhile * 60, false, true, true);

                Stages = new List<Stage>(new Stage[] { stage });
                ActiveStage = stage;
            }

            /// <summary>
            /// Runs the timed stage inside the rabbit hole. The meeting counts, pays
            /// kMoneyForHoldingMeetings and shows a notification only when DoLoop returns true, and
            /// the Sim must still hold a Business occupation at that point.
            /// </summary>
            protected override bool InRabbitHole()
            {
                StartStages();
                BeginCommodityUpdates();

                bool isWorkingNow = DoLoop(ExitReason.Default);

                if (isWorkingNow)
                {
                    Business business = Actor.Occupation as Business;
                    if (business != null)
                    {
                        business.MeetingsHeldToday++;
                        Actor.ModifyFunds(kMoneyForHoldingMeetings);
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "MoneyEarned", new object[] { Actor, kMoneyForHoldingMeetings }), StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                    }
                }

                // Commodity updates end on every path, and the loop result is passed so they can
                // tell a completed meeting from an interrupted one.
                EndCommodityUpdates(isWorkingNow);

                return isWorkingNow;
            }

            /// <summary>
            /// Definition that can be general or bound to one Sim; the bound form is the one added
            /// to rabbit holes for a specific Sim.
            /// </summary>
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, RabbitHole, HoldMeetingInAtRabbitHole>
            {
                /// <summary>
                /// When set, only this Sim may run the interaction; when null, any eligible
                /// Business Sim may.
                /// </summary>
                public Sim Actor = null;

                public Definition()
                {
                }

                public Definition(Sim actor)
                {
                    Actor = actor;
                }

                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return Business.HoldMeetingInAtRabbitHole.LocalizeString(actor.IsFemale, "HoldMeeting", new object[0]);
                }

                /// <summary>
                /// Checks eligibility first, then the time window, then mood. Ineligible Sims get
                /// false with no tooltip, and Sims who fail the time or mood check get false with a
                /// greyed-out explanation.
                /// </summary>
                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    bool eligibleToRun = false;

                    // A bound definition only checks that the Sim is the bound actor and is in the
                    // Business career; it does not look for the meetings metric.
                    if (Actor != null)
                    {
                        eligibleToRun = a == Actor && a.Occupation.mCareerGuid == OccupationNames.Business;
                    }
                    else
                    {
                        // An unbound definition needs a Business career whose current level
                        // includes MetricMeetingsHeld.
                        Career actorCareer = a.OccupationAsCareer;

                        if (actorCareer != null && actorCareer.mCareerGuid == OccupationNames.Business)
                        {
                            foreach (PerfMetric metric in actorCareer.CurLevel.Metrics)
                            {
                                if (metric is MetricMeetingsHeld)
                                {
                                    eligibleToRun = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (eligibleToRun)
                    {
                        // Hour of the day on a 24-hour clock; both ends of the window are
                        // inclusive, so with the defaults any time from 7.0 to 20.0 passes.
                        float timeNow = SimClock.Hours24;

                        if (timeNow >= kEarliestTimeToHoldMeeting && timeNow <= kLatestTimeToHoldMeeting)
                        {
                            // Mood must be at least kMinMoodToHoldMeeting, which defaults to 20,
                            // on the -100 to 100 scale.
                            if (a.MoodManager.MoodValue >= kMinMoodToHoldMeeting)
                            {
                                return true;
                            }
                            else
                            {
                                greyedOutTooltipCallback = delegate
                                {
                                    return LocalizeString(a.IsFemale, "MoodConstraintOnMeetings", new object[] { a.SimDescription});
                                };
                            }
                        }
                        else
                        {
                            greyedOutTooltipCallback = delegate
                            {
                                return LocalizeString(a.IsFemale, "NoTimeToHoldMeeting", new object[] { a.SimDescription});
                            };
                        }
                    }

                    return false;
                }
            }

            #endregion
        }

        #endregion

        #region Gameplay

        [Tunable]
        [TunableComment("For some reason, the prankee is not at work, the alarm restarts, this value is a default time before the alarm waits and fires again. Positive float. Units: Sim Hours. Initial GPE Default: 1.0f")]
        private static float kTimeToWaitForNextPrankAttempt = 1.0f;

        [Tunable]
        [TunableComment("Increase in the LTR liking value when prank succeeds on a non-boss coworker. Positive float. Initial GPE Default: 5.0f")]
        private static float kLTRIncreaseWhenPrankSucceeds = 5.0f;

        [TunableComment("Increase in the LTR liking value when prank succeeds on boss. Positive float. Initial GPE Default: 15.0f")]
        [Tunable]
        private static float kLTRIncreaseWhenPrankSucceedsOnBoss = 15.0f;

        [TunableComment("Increase in the LTR liking value when prank fails on a non-boss coworker. Negative float. Initial GPE Default: -5.0f")]
        [Tunable]
        private static float kLTRDecreaseWhenPrankFails = -5.0f;

        [TunableComment("Increase in the LTR liking value when prank fails on boss. Negative float. Initial GPE Default: -15.0f")]
        [Tunable]
        private static float kLTRDecreaseWhenPrankFailsOnBoss = -15.0f;

        [TunableComment("STC value given on either positive or negative Commodities when you play a prank. Positive Int. Range [1, 99]. Initial GPE Default: 50. Note: Preferably dont change it.")]
        [Tunable]
        private static Int32 kSTCValueOnPranks = 50;

        [Tunable]
        [TunableComment("This is the amount by which career performance increases or decreases when a prank on boss succeeds or fails respectively. Positive float. Range [1, 100]. Initial GPE Default: 15")]
        private static float kCareerPerformanceChange = 15f;

        [TunableComment("Performance reduces if the sim tries to play a prank on a sim on the next day (after failing on it the previous day). Negative float. Initial GPE default: -10.0f")]
        [Tunable]
        private static float kCareerPerformanceLostWhenPrankRepeated = -10.0f;

        [TunableComment("Money paid per meeting on a rabbithole. Positive int. Initial GPE default: 100.")]
        [Tunable]
        private static Int32 kMoneyForHoldingMeetings = 100;

        [Tunable]
        [TunableComment("Positive int. Initial GPE default: 500")]
        private static Int32 kAmountGiftedToSimTransferingToPoliticalCareer = 500;

        /// <summary>
        /// Career level at or above which GetCareerCar supplies a limousine.
        /// </summary>
        [Tunable]
        private static Int32 kLevelForLimo = 7;

        /// <summary>
        /// Schedules the roll-over alarm if none exists, then reapplies the current level's reward
        /// so rabbit holes regain the meeting interaction before the base startup runs.
        /// </summary>
        public override void OnStartup()
        {
            if (mUpdateMeetingsHeldHandle == AlarmHandle.kInvalidHandle)
            {
                UpdateMeetingsHeldAlarm();
            }

            GivePromotionRewardObjects(CurLevel);
            base.OnStartup();
        }

        /// <summary>
        /// Applies only when the level's reward data is the unlock key. It then adds the Sim-bound
        /// meeting interaction to the owner object of every location of every career.
        /// </summary>
        protected override void GivePromotionRewardObjects(CareerLevel newLevel)
        {
            string rewardData = newLevel.PromotionRewardData;

            if (!string.IsNullOrEmpty(rewardData) && rewardData == "UnlockMeetingsOnAllRabbitHoles")
            {
                foreach (Career career in CareerManager.CareerList)
                {
                    foreach (CareerLocation location in career.Locations)
                    {
                        if (location.Owner != null)
                        {
                            bool needsInteraction = true;

                            // A rabbit hole that already has any HoldMeetingInAtRabbitHole
                            // definition is skipped, whichever Sim it was added for, so repeated
                            // calls add no duplicates.
                            foreach (InteractionObjectPair pair in location.Owner.Interactions)
                            {
                                if (pair.InteractionDefinition is HoldMeetingInAtRabbitHole.Definition)
                                {
                                    needsInteraction = false;
                                    break;
                                }
                            }

                            if (needsInteraction)
                            {
                                location.Owner.AddHoldMeetingInAtRabbitHoleInteractionForSim(OwnerDescription.CreatedSim);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always applies the reward for the given level; there is no further condition.
        /// </summary>
        public override void GivePromotionRewardObjectsIfShould(CareerLevel newLevel)
        {
            GivePromotionRewardObjects(newLevel);
        }

        /// <summary>
        /// Strips the meeting interaction granted by the old level before the base class applies
        /// the new level. Reaching level 10 or above sends the event.
        /// </summary>
        protected override void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
        {
            if (oldLevel != null)
            {
                RemoveHoldMeetingInteractionForSim(oldLevel.PromotionRewardData);
            }

            base.OnPromoteDemote(oldLevel, newLevel);

            if (newLevel.Level >= 10)
            {
                EventTracker.SendEvent(EventTypeId.kScientificSpecialist, OwnerSim);
            }
        }

        /// <summary>
        /// After the base class sets the level, makes sure the roll-over alarm exists. The alarm
        /// keeps the finish time of the level that was current when it was first created, until the
        /// handle is cleared.
        /// </summary>
        protected override void SetLevel(CareerLevel level)
        {
            base.SetLevel(level);
            UpdateMeetingsHeldAlarm();
        }

        /// <summary>
        /// Resets the modifier each shift, so a Sim without the trait adds 0. A Sim with the trait
        /// gets the trait's performance bonus added per hour for that shift.
        /// </summary>
        public override void StartWorking()
        {
            mPerformanceModifier = 0f;

            if (OwnerDescription.TraitManager.HasElement(TraitNames.SupernaturalSkeptic))
            {
                mPerformanceModifier = TraitTuning.SupernaturalSkepticTraitPerformanceBonus;
                PerformanceBonusPerHour += mPerformanceModifier;
            }

            base.StartWorking();
        }

        /// <summary>
        /// Undoes exactly what StartWorking added, keeping PerformanceBonusPerHour from drifting
        /// across shifts.
        /// </summary>
        public override void FinishWorking()
        {
            PerformanceBonusPerHour -= mPerformanceModifier;
            base.FinishWorking();
        }

        /// <summary>
        /// After the base class handles leaving, removes the meeting interaction granted by the
        /// current level and cancels the roll-over alarm, so a former Business Sim's counts stop
        /// rolling over.
        /// </summary>
        protected override void LeaveJobNow(Career.LeaveJobReason reason)
        {
            base.LeaveJobNow(reason);

            if (CurLevel != null)
            {
                RemoveHoldMeetingInteractionForSim(CurLevel.PromotionRewardData);
            }

            if (mUpdateMeetingsHeldHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mUpdateMeetingsHeldHandle);
                mUpdateMeetingsHeldHandle = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Removes the alarm without checking the handle first and marks it invalid so later code
        /// sees no alarm scheduled.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            AlarmManager.Global.RemoveAlarm(mUpdateMeetingsHeldHandle);
            mUpdateMeetingsHeldHandle = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// Mirror of GivePromotionRewardObjects: for the unlock key only, removes this Sim's
        /// meeting interaction from every career location owner.
        /// </summary>
        private void RemoveHoldMeetingInteractionForSim(string promotionRewardString)
        {
            if (!string.IsNullOrEmpty(promotionRewardString) && promotionRewardString == "UnlockMeetingsOnAllRabbitHoles")
            {
                foreach (Career career in CareerManager.CareerList)
                {
                    foreach (CareerLocation location in career.Locations)
                    {
                        if (location.Owner != null)
                        {
                            location.Owner.RemoveHoldMeetingInAtRabbitHoleInteractionForSim(OwnerDescription.CreatedSim);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a repeating alarm for every day of the week at the current level's finish time,
        /// persisted with saves. It does nothing if a handle is already held, which keeps repeated
        /// calls from stacking alarms.
        /// </summary>
        private void UpdateMeetingsHeldAlarm()
        {
            if (mUpdateMeetingsHeldHandle == AlarmHandle.kInvalidHandle)
            {
                mUpdateMeetingsHeldHandle = AlarmManager.Global.AddAlarmDay(CurLevel.FinishTime(), DaysOfTheWeek.All, new AlarmTimerCallback(MeetingsHeldCallback), "Business - Meetings Held Metric", AlarmType.AlwaysPersisted, OwnerDescription);
            }
        }

        /// <summary>
        /// Daily roll-over. For a window of 7, {a,b,c,d,e,f,g} with today = t becomes
        /// {b,c,d,e,f,g,t}, and the oldest day drops out. Today's count then goes back to 0.
        /// </summary>
        private void MeetingsHeldCallback()
        {
            for (Int32 i = 0; i < kWindowForRememberingMeetings - 1; i++)
            {
                mMeetingsOnLastNDays[i] = mMeetingsOnLastNDays[i + 1];
            }

            // Guards the newest-slot write so a window below 1 does not index out of range.
            if (kWindowForRememberingMeetings >= 1)
            {
                mMeetingsOnLastNDays[kWindowForRememberingMeetings - 1] = MeetingsHeldToday;
            }

            MeetingsHeldToday = 0;
        }

        /// <summary>
        /// From kLevelForLimo upward, creates a limousine outside the world and flags it to be
        /// destroyed when released. Lower levels return null.
        /// </summary>
        public override Car GetCareerCar()
        {
            if (CurLevel != null && CurLevel.Level >= kLevelForLimo)
            {
                Car limo = GlobalFunctions.CreateObjectOutOfWorld("CarLimo") as Car;
                limo.DestroyOnRelease = true;
                return limo;
            }

            return null;
        }

        /// <summary>
        /// Returns success without writing any Business-specific data.
        /// </summary>
        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            return true;
        }

        /// <summary>
        /// Returns success without reading any Business-specific data.
        /// </summary>
        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            return true;
        }

        #region Transfer to Political Career.

        /// <summary>
        /// Base for events that offer to move a Business Sim into the Political career's Base
        /// branch at a nearby level. Subclasses supply the dialog text and any follow-up bonus.
        /// </summary>
        public abstract class TransferToPoliticalCareer : Career.EventTransferToDifferentCareer
        {
            public TransferToPoliticalCareer()
            {
            }

            public TransferToPoliticalCareer(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName) : base(row, careerLevels, careerName)
            {
            }

            protected override Occupation NewCareer
            {
                get { return CareerManager.GetStaticCareer(OccupationNames.Political); }
            }

            protected abstract string TransferStringKey
            {
                get;
            }

            protected override string BranchName
            {
                get { return "Base"; }
            }

            /// <summary>
            /// Picks a level between one below and one above the current level, then clamps it to
            /// the range 1 to 10. For example, level 1 can draw 0, which becomes 1, and level 10
            /// can draw 11, which becomes 10.
            /// </summary>
            protected override int GetNewCareerLevel(Career oldCareer)
            {
                int oldLevel = oldCareer.CurLevel.Level;
                int levelFound = RandomUtil.GetInt(oldLevel - 1, oldLevel + 1);

                // If level is less than 1, set it to 1.
                if (levelFound < 1)
                {
                    levelFound = 1;
                }

                // If level more than highest level, set it to highest level.
                if (levelFound > 10)
                {
                    levelFound = 10;
                }

                return levelFound;
            }

            /// <summary>
            /// Hook run on the new career right after a transfer; subclasses decide what, if
            /// anything, to change.
            /// </summary>
            public abstract void TankPerformanceMetrics(Career c);

            /// <summary>
            /// Shows the transfer dialog with the Sim, the target level's name and number, and the
            /// old job title and level, and returns the player's answer. The Sim's object is
            /// attached only when the Sim is instantiated.
            /// </summary>
            public bool GetPlayerChoice(SimDescription simDescription, CareerLevel targetLevel)
            {
                ObjectGuid target = ObjectGuid.InvalidObjectGuid;

                if (simDescription.CreatedSim != null)
                {
                    target = simDescription.CreatedSim.ObjectId;
                }

                Occupation oldCareer = simDescription.CareerManager.Occupation;

                return Display(Localization.LocalizeString(simDescription.IsFemale, TransferStringKey, new object[] { simDescription, targetLevel.GetLocalizedName(simDescription), targetLevel.Level, oldCareer.CurLevelJobTitle, oldCareer.Level }), target, simDescription.IsFemale, simDescription.Occupation);
            }

            /// <summary>
            /// Stops quietly if the Political career is not available as a Career.
            /// </summary>
            public override void RunEvent(Career c)
            {
                int levelFound = GetNewCareerLevel(c);

                CareerLevel newLevel = null;

                Career career = NewCareer as Career;

                if (career == null)
                {
                    return;
                }

                // Scans the level branches for one holding the chosen level number. The first
                // match ends the loop whether the player accepts or declines.
                foreach(Dictionary<int, CareerLevel> levelBranch in career.CareerLevels.Values)
                {
                    if (levelBranch.TryGetValue(levelFound, out newLevel))
                    {
                        if (!GetPlayerChoice(c.OwnerDescription, newLevel))
                        {
                            break;
                        }

                        // The Sim is read before the transfer, and its OccupationAsCareer is read
                        // afterwards, so TankPerformanceMetrics receives the new Political career.
                        Sim sim = c.OwnerDescription.CreatedSim;

                        DoTransfer(c, levelFound);
                        TankPerformanceMetrics(sim.OccupationAsCareer);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Variant whose follow-up adds a money gift to the new Political career.
        /// </summary>
        public class TransferToPoliticalCareerHigh : TransferToPoliticalCareer
        {
            /// <summary>
            /// Adds kAmountGiftedToSimTransferingToPoliticalCareer (default 500) to
            /// CampaignMoneyRaised, and only when the new level tracks campaign money. Otherwise it
            /// changes nothing.
            /// </summary>
            public override void TankPerformanceMetrics(Career c)
            {
                Political pCareer = c as Political;
                if (pCareer != null)
                {
                    foreach (PerfMetric metric in pCareer.CurLevel.Metrics)
                    {
                        if (metric is Political.MetricCampaignMoney)
                        {
                            pCareer.CampaignMoneyRaised += kAmountGiftedToSimTransferingToPoliticalCareer;
                            break;
                        }
                    }
                }
            }

            private TransferToPoliticalCareerHigh()
            {
            }

            public TransferToPoliticalCareerHigh(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName) : base(row, careerLevels, careerName)
            {
            }

            protected override string TransferStringKey
            {
                get
                {
                    return "Gameplay/Careers/Business/TransferToPoliticalCareerHigh:TransferToPoliticalCareerHigh";
                }
            }
        }

        /// <summary>
        /// Variant that transfers with no follow-up change.
        /// </summary>
        public class TransferToPoliticalCareerLow : TransferToPoliticalCareer
        {
            public override void TankPerformanceMetrics(Career c) { }

            private TransferToPoliticalCareerLow()
            {
            }

            public TransferToPoliticalCareerLow(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName) : base(row, careerLevels, careerName)
            {
            }

            protected override string TransferStringKey
            {
                get
                {
                    return "Gameplay/Careers/Business/TransferToPoliticalCareerLow:TransferToPoliticalCareerLow";
                }
            }
        }

        #endregion

        /// <summary>
        /// Daily event that shows a notification and credits one meeting toward today's count.
        /// </summary>
        public class ImpromptuMeeting : EventDaily
        {
            #region Constants And Ctr

            private ImpromptuMeeting()
            {
            }

            public ImpromptuMeeting(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName) : base(row, careerLevels, Career.Event.DisplayTypes.TNS)
            {
            }

            private const string sLocalizationKey = "Gameplay/Careers/Business/ImpromptuMeeting";

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Careers/Business/ImpromptuMeeting:" + name, parameters);
            }


            #endregion

            #region Gameplay

            public override void RunEvent(Career c)
            {
                ObjectGuid target = ObjectGuid.InvalidObjectGuid;

                if (c.OwnerDescription.CreatedSim != null)
                {
                    target = c.OwnerDescription.CreatedSim.ObjectId;
                }

                // The owning Sim's object is attached only if the Sim is instantiated; otherwise
                // the notification is shown with an invalid target.
                Display(LocalizeString(c.OwnerDescription.IsFemale, "ImpromptuMeetingEvent", new object[] { c.OwnerDescription }), target, (Occupation)c);

                Business business = c as Business;
                if (business != null)
                {
                    business.MeetingsHeldToday++;
                }
            }

            #endregion
        }


        /// <summary>
        /// Daily event that plays the planned prank on a coworker once that coworker is at work and
        /// applies the relationship and performance results. Its state lives in the prank fields of
        /// the Business instance.
        /// </summary>
        public class PlayPrankOnCoworker : EventDaily
        {
            #region Constants And Ctr

            private PlayPrankOnCoworker()
            {
            }

            public PlayPrankOnCoworker(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName) : base(row, careerLevels, Career.Event.DisplayTypes.TNS)
            {
            }

            private const string sLocalizationKey = "Gameplay/Careers/Business/PlayPrankOnCoworker";

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Careers/Business/PlayPrankOnCoworker:" + name, parameters);
            }


            #endregion

            #region Gameplay

            /// <summary>
            /// Eligible only for the career of the Sim who is planning the prank.
            /// </summary>
            public override bool IsEligible(Career c)
            {
                Business business = c as Business;

                return business != null && business.OwnerDescription == business.SimConspiringPrank;
            }

            /// <summary>
            /// Settles the day's prank state for the planner. If IsPrankSet is still true, the
            /// prank never ran, so a failure message is shown and the attempt counts as
            /// unsuccessful.
            /// </summary>
            public override void OnEndOfDay(Career c)
            {
                // Sim is not at work anymore or was not able play couldn't play the prank. Display a Dummy TNS saying that the prank failed.
                Business business = c as Business;
                if (business != null && business.SimConspiringPrank != null && business.OwnerDescription == business.SimConspiringPrank)
                {
                    if (business.IsPrankSet)
                    {
                        Display(LocalizeString(business.SimConspiringPrank.IsFemale, "PrankCouldNotBeDone", new object[] { business.SimAffectedByPrank, business.SimConspiringPrank }), business.SimConspiringPrank.CreatedSim.ObjectId, (Occupation)c);
                        business.WasLastPrankSuccessful = false;
                    }
                    // Remembers the target for the next day unless it matches the previous target,
                    // in which case the record is cleared. For example, prank X on day 1 sets
                    // LastPrankedSim to X, a try on X on day 2 is blocked and clears it, and X can
                    // be pranked again on day 3. A null target also clears it.
                    if (business.SimAffectedByPrank != null && business.LastPrankedSim != business.SimAffectedByPrank)
                    {
                        business.LastPrankedSim = business.SimAffectedByPrank;
                    }
                    else
                    {
                        business.LastPrankedSim = null;
                    }

                    business.SimAffectedByPrank = null;
                    business.IsPrankSet = false;
                }
            }

            /// <summary>
            /// Acts only when the target and the planner are both instantiated and the target has
            /// an occupation. If the target is at work the prank runs; otherwise the event is
            /// retried later.
            /// </summary>
            public override void RunEvent(Career c)
            {
                Business business = c as Business;

                if (business != null)
                {
                    if (business.SimAffectedByPrank != null && business.SimAffectedByPrank.CreatedSim != null && business.SimAffectedByPrank.CreatedSim.Occupation != null && business.OwnerDescription != null && business.OwnerDescription.CreatedSim != null)
                    {
                        if (business.SimAffectedByPrank.CreatedSim.Occupation.IsAtWork)
                        {
                            PerformPrank(business);
                        }
                        else
                        {
                            SetAnotherAlarm(business);
                        }
                    }
                }
            }

            /// <summary>
            /// Runs the consecutive-day check first, and a repeat attempt ends there. Otherwise the
            /// prank is funny or bad depending on the short-term context and the long-term
            /// relationship class, the liking and short-term context change, and pranking the boss
            /// also changes performance.
            /// </summary>
            private void PerformPrank(Business business)
            {
                if (CheckIfAttemptingPrankOnConsecutiveDay(business))
                {
                    return;
                }

                bool isSucceeded = false;

                Sim actorSim = business.SimConspiringPrank.CreatedSim;
                Sim targetSim = business.SimAffectedByPrank.CreatedSim;

                // Counts as a boss prank when the target is the planner's boss in the planner's
                // occupation.
                bool isSimOnBossLevel = business.SimAffectedByPrank == actorSim.Occupation.Boss;
                float LiktorOffset = 0.0f;

                // Get the relationship between them.
                Relationship relationship = Relationship.Get(actorSim, targetSim, true);
                LTRData ltrDataOnCurrentLTR = LTRData.Get(relationship.LTR.CurrentLTR);

                // 2. Play the prank. The funny or bad one is chosen by the LTR score between the target and this SIM.
                if (!relationship.STC.InNegativeContext || ltrDataOnCurrentLTR.RelationshipClass >= LTRData.RelationshipClassification.Medium)
                {
                    Display(LocalizeString(actorSim.IsFemale, "FunnyPrankWorked", new object[] { actorSim.SimDescription, business.SimAffectedByPrank}), actorSim.ObjectId, (Occupation)business);
                    isSucceeded = true;

                    if (isSimOnBossLevel)
                    {
                        LiktorOffset = kLTRIncreaseWhenPrankSucceedsOnBoss;
                    }
                    else
                    {
                        LiktorOffset = kLTRIncreaseWhenPrankSucceeds;
                    }

                    relationship.LTR.UpdateLiking(LiktorOffset);
                    relationship.UpdateSTCFromOutsideConversation(targetSim, actorSim, CommodityTypes.FunPrank, (float)kSTCValueOnPranks);
                }
                else if (relationship.STC.InNegativeContext || ltrDataOnCurrentLTR.RelationshipClass == LTRData.RelationshipClassification.Low)
                {
                    Display(LocalizeString(actorSim.IsFemale, "BadPrankFailed", new object[] { actorSim.SimDescription, business.SimAffectedByPrank }), actorSim.ObjectId, (Occupation)business);

                    CommodityTypes typeOfBadPrankPlayed = CommodityTypes.Undefined;

                    // Picks which negative commodity the bad prank applies to the short-term
                    // context.
                    switch (RandomUtil.GetInt(4))
                    {
                        case 0:
                        {
                            typeOfBadPrankPlayed = CommodityTypes.Boring;
                            break;
                        }

                        case 1:
                        {
                            typeOfBadPrankPlayed = CommodityTypes.Creepy;
                            break;
                        }

                        case 2:
                        {
                            typeOfBadPrankPlayed = CommodityTypes.Insulting;
                            break;
                        }

                        case 3:
                        {
                            typeOfBadPrankPlayed = CommodityTypes.Awkward;
                            break;
                        }

                        case 4:
                        {
                            typeOfBadPrankPlayed = CommodityTypes.Steamed;
                            break;
                        }
                    }

                    // Liking decreases by the tunable amounts, by default -15 for the boss and -5
                    // for anyone else.
                    if (isSimOnBossLevel)
                    {
                        LiktorOffset = kLTRDecreaseWhenPrankFailsOnBoss;
                    }
                    else
                    {
                        LiktorOffset = kLTRDecreaseWhenPrankFails;
                    }

                    relationship.LTR.UpdateLiking(LiktorOffset);
                    relationship.UpdateSTCFromOutsideConversation(targetSim, actorSim, typeOfBadPrankPlayed, (float)kSTCValueOnPranks);
                }

                // 3. If prank is played on boss, raise or reduce the performance.
                if (isSimOnBossLevel)
                {
                    // With the default of 15, a successful boss prank adds 15 performance and a
                    // failed one takes away 15.
                    float performanceChange = isSucceeded ? kCareerPerformanceChange : -1.0f * kCareerPerformanceChange;
                    business.AddPerformance(performanceChange);
                }

                // Clearing IsPrankSet here keeps OnEndOfDay from also reporting the prank as not
                // done.
                business.WasLastPrankSuccessful = isSucceeded;
                business.IsPrankSet = false;
            }

            /// <summary>
            /// Replaces the pending sure-shot event alarm with one that fires after the shorter of
            /// kTimeToWaitForNextPrankAttempt and the time left until the event, with a minimum of
            /// 0. With defaults, 0.4 hours left gives 0.4, 3 hours left gives 1, and a negative
            /// remaining time gives 0.
            /// </summary>
            private void SetAnotherAlarm(Business business)
            {
                Sim conspiringSim = business.SimConspiringPrank.CreatedSim;

                AlarmHandle pranksAlarmHandle = business.CareerEventManager.SureShotEventAlarmHandle;
                conspiringSim.RemoveAlarm(pranksAlarmHandle);

                float timeToWait = (float)Math.Max(0, Math.Min(kTimeToWaitForNextPrankAttempt, GetTimeUntilEvent(business)));

                business.CareerEventManager.SureShotEventAlarmHandle = conspiringSim.AddAlarm(timeToWait, TimeUnit.Hours, business.CareerEventManager.SureShotEventDelegate, "SureShotCareerEventAlarmTwo", AlarmType.AlwaysPersisted);
            }

            /// <summary>
            /// Returns true and ends the attempt when the target matches the previous day's target.
            /// After a success only a notification is shown; after a failure the planner also loses
            /// kCareerPerformanceLostWhenPrankRepeated performance.
            /// </summary>
            private bool CheckIfAttemptingPrankOnConsecutiveDay(Business business)
            {
                if (business.LastPrankedSim != null && business.LastPrankedSim == business.SimAffectedByPrank)
                {
                    // If last prank was succeeded then a Dummy TNS is shown.
                    if (business.WasLastPrankSuccessful)
                    {
                        string msg = LocalizeString(business.SimConspiringPrank.IsFemale, "AttemptToPrankAgain", new object[0]);
                        StyledNotification.Format format = new StyledNotification.Format(msg, business.SimAffectedByPrank.CreatedSim.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);

                        StyledNotification.Show(format);
                    }
                    // If was a failure. People get angry and performance is reduced.
                    else
                    {
                        string msg = LocalizeString(business.SimConspiringPrank.IsFemale, "BossGettingAngry", new object[] { business.SimConspiringPrank });
                        StyledNotification.Format format = new StyledNotification.Format(msg, StyledNotification.NotificationStyle.kSimTalking);

                        // The notification shows the planner's object if the planner is
                        // instantiated, and otherwise the planner's large thumbnail.
                        if (business.SimConspiringPrank.CreatedSim != null)
                        {
                            format.mObject2 = business.SimConspiringPrank.CreatedSim.ObjectId;
                        }
                        else
                        {
                            format.mObject2Key = business.SimConspiringPrank.GetThumbnailKey(ThumbnailSize.Large, 0);
                        }

                        StyledNotification.Show(format);

                        business.AddPerformance(kCareerPerformanceLostWhenPrankRepeated);
                    }

                    // Both outcomes count the attempt as failed and clear the pending flag, so
                    // OnEndOfDay shows no extra message.
                    business.WasLastPrankSuccessful = false;
                    business.IsPrankSet = false;

                    return true;
                }

                return false;
            }

            #endregion
        }

        #endregion
    }
}
