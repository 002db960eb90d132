/*
 * Runs a law enforcement career on top of the base Career class: it adds work tones, pairs each
 * officer with one mutual partner from the same workplace, pages Special Agent branch sims for
 * extra shifts, and tracks interviews and police reports for a performance metric. The partner
 * link is kept on both sides, so each officer's mPartner points at the other and either side can
 * clear it. Paging works through sim alarms in a fixed order: a page at a random hour off work, a
 * punishment flag one hour later, and an end alarm that clears both flags. Reports move sims from
 * SimsInterviewed to SimsReported, and a daily global alarm at the level's finish time rolls
 * today's count into a window that the reports metric sums. Promotion rewards, the raid unlock
 * flag that is saved and loaded, and transfers to three other careers complete the class.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.Gameplay.Services;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Autonomy;
using Sims3.Metadata;
using Sims3.Gameplay;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects.Vehicles;

/*
 * Career Law Enforcement
 */

namespace Sims3.Gameplay.Careers
{
    public class LawEnforcement : Career
    {
        #region Tone Definitions

        /// <summary>
        /// Performing an Independent Task - Build case
        /// </summary>
        public class BuildCaseTone : CareerTone
        {
            const string sLocalizationKey = "Gameplay/Careers/LawEnforcement/BuildCaseTone";

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            public class Definition : CareerToneDefinition
            {
                public Definition(string name) : base(name) { }

                protected override CareerTone CreateToneOverride()
                {
                    return new LawEnforcement.BuildCaseTone();
                }
            }

            [Tunable, TunableComment("Performance Modifier when building an independent case")]
            private static float kPerformanceModifier = -2;

            [Tunable, TunableComment("Lower limit of time (in minutes) required to complete building an independent case")]
            private static float kMinimumMinutesToComplete = 60 * 10;

            [Tunable, TunableComment("Upper limit of time (in minutes) required to complete building an independent case")]
            private static float kMaximumMinutesToComplete = 60 * 20;

            [Tunable, TunableComment("The minimum level of Logic skill needed for the sim to succeed in building their case. " +
                "All levels below this number guarantee a failure. All levels above this level increase in probability linearly " +
                "until the maximum level, at which point probability becomes 100%")]
            private static int kMinimumLogicSkillForSuccess = 0;

            [Tunable, TunableComment("The maximum level of Logic skill needed for the sim to succeed in building their case. " +
                "All levels above this number guarantee a success. All levels below this level decrease in probability linearly " +
                "until the minimum level, at which point probability becomes 0%")]
            private static int kMaximumLogicSkillForSuccess = 10;

            [Tunable, TunableComment("Amount of performance change when the sim successfully builds an independent case.")]
            private static float kPerformanceChangeOnSuccess = 100;

            [Tunable, TunableComment("Amount of LTR added to each coworker's relationship to the sim when they fail to build a case.")]
            private static float kRelationshipChangeOnFailure = -10;

            /// <summary>
            /// Minutes of case building still to go. It is kept between BeginCareerTone and
            /// EndCareerTone, so a sim who leaves the tone and comes back resumes the same case
            /// instead of drawing a new length.
            /// </summary>
            private float mIndependentTaskTimeLeft;

            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                // A new length is drawn only when no case is in progress, meaning the value is
                // zero or below, as it is at first use or after a case finished. For example, a
                // draw of 900 lies within the 600 to 1200 minute tunable range.
                if (mIndependentTaskTimeLeft <= 0)
                {
                    mIndependentTaskTimeLeft = RandomUtil.GetFloat(kMinimumMinutesToComplete, kMaximumMinutesToComplete);
                }
                // The per-hour bonus added here must be taken off again in EndCareerTone with the
                // same value, or the career keeps the penalty after the tone ends.
                Career.PerformanceBonusPerHour += kPerformanceModifier;
            }

            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                Career.PerformanceBonusPerHour -= kPerformanceModifier;
            }

            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
                // deltaTime is taken off the remaining minutes; once the count reaches zero or
                // below, the case resolves once and the tone is cleared.
                mIndependentTaskTimeLeft -= deltaTime;
                if (mIndependentTaskTimeLeft <= 0)
                {
                    // Clamped to zero so the next BeginCareerTone sees a finished case and draws a
                    // fresh length.
                    mIndependentTaskTimeLeft = 0;
                    int logicSkillLevel = Career.OwnerDescription.SkillManager.GetSkillLevel(SkillNames.Logic);
                    // A Logic level below 1 fails no matter what chance the skill formula would
                    // give; otherwise the roll uses the chance between the two tunable levels for
                    // the current level.
                    if (logicSkillLevel >= 1 && 
                        RandomUtil.RandomChance(Skill.GetSuccessChance(kMinimumLogicSkillForSuccess, kMaximumLogicSkillForSuccess, logicSkillLevel)))
                    {
                        Career.AddPerformance(kPerformanceChangeOnSuccess);
                        Career.ShowOccupationTNS(LocalizeString(Career.OwnerDescription.IsFemale, "BuildCaseSuccessText"));
                    }
                    else
                    {
                        Career.ShowOccupationTNS(LocalizeString(Career.OwnerDescription.IsFemale, "BuildCaseFailureText"));
                        // On failure, every relationship of the owner whose other sim holds a
                        // LawEnforcement occupation loses liking, whether or not that sim shares
                        // the owner's workplace.
                        foreach (Relationship r in Relationship.GetRelationships(Career.OwnerDescription))
                        {
                            SimDescription coworker = r.GetOtherSimDescription(Career.OwnerDescription);
                            if (coworker != null && 
                                coworker.CareerManager.Occupation is LawEnforcement)
                            {
                                r.LTR.UpdateLiking(kRelationshipChangeOnFailure);
                            }
                        }
                    }
                    // Clearing the tone ends it once its case has resolved, so a new case only
                    // starts when the tone is picked again.
                    interactionInstance.CurrentTone = null;
                }
            }
        }

        public class WorkoutTone : CareerTone
        {
            public class Definition : CareerToneDefinition
            {
                public Definition(string name) : base(name) { }

                protected override CareerTone CreateToneOverride()
                {
                    return new LawEnforcement.WorkoutTone();
                }
            }

            [Tunable, TunableComment("Law Enforcement Career, 'Use Workout Facility' Tone: Performance Modifier")]
            private static float kPerformanceModifier = -2;

            [Tunable, TunableComment("Law Enforcement Career, 'Use Workout Facility' Tone: Athletic Skill Gain Rate")]
            private static float kAthleticSkillGainRate = 1f;

            /// <summary>
            /// Clock time at the start of the tone, used in EndCareerTone to report the hours spent
            /// working out.
            /// </summary>
            private DateAndTime mStartTime;

            #region Overrides of CareerTone
            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                mStartTime = SimClock.CurrentTime();
                // Skill gain is started here and stopped in EndCareerTone with the same rate; the
                // two calls must stay paired.
                Career.OwnerDescription.SkillManager.StartSkillGain(SkillNames.Athletic, kAthleticSkillGainRate);
                Career.PerformanceBonusPerHour += kPerformanceModifier;

                // These four workout dreams are excluded while the tone runs and are removed again
                // in EndCareerTone.
                interactionInstance.AddExcludedDream(DreamNames.workout);
                interactionInstance.AddExcludedDream(DreamNames.workout_for_num_hours);
                interactionInstance.AddExcludedDream(DreamNames.workout_for_num_hours_straight);
                interactionInstance.AddExcludedDream(DreamNames.workout_until_fatigued);
            }

            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                // Elapsed hours since the tone began, sent as the amount of the
                // stopped-working-out event.
                float amountWorkingOut = SimClock.ElapsedTime(TimeUnit.Hours, mStartTime);
                if (Career.OwnerDescription.CreatedSim != null)
                {
                    EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kStoppedWorkingOut, Career.OwnerDescription.CreatedSim, null, amountWorkingOut));
                }

                Athletic skill = interactionInstance.InstanceActor.SkillManager.GetElement(SkillNames.Athletic) as Athletic;
                if (skill != null)
                {
                    // mTotalTime is divided by 60 and credited as both cardio and strength time,
                    // then zeroed so a later run of the tone starts from nothing.
                    skill.AddCardioTime(mTotalTime / 60.0f);
                    skill.AddStrengthTime(mTotalTime / 60.0f);
                }

                mTotalTime = 0.0f;

                interactionInstance.RemoveExcludedDream(DreamNames.workout);
                interactionInstance.RemoveExcludedDream(DreamNames.workout_for_num_hours);
                interactionInstance.RemoveExcludedDream(DreamNames.workout_for_num_hours_straight);
                interactionInstance.RemoveExcludedDream(DreamNames.workout_until_fatigued);

                Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.Athletic, kAthleticSkillGainRate);
                Career.PerformanceBonusPerHour -= kPerformanceModifier;
            }

            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
                // Only an instantiated sim gets the per-tick worked-out event, which carries this
                // tick's deltaTime.
                if (Career.OwnerDescription.CreatedSim != null)
                {
                    EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kWorkedOut, Career.OwnerDescription.CreatedSim, null, deltaTime));
                }
            }

            public override bool ShouldAddTone(Career career)
            {
                // The tone is offered only when the Athletic skill is visible to the player. It
                // reads the tone's own Career rather than the career argument.
                return Career.OwnerDescription.SkillManager.IsPlayerVisible(SkillNames.Athletic);
            }

            #endregion
        }

        /// <summary>
        /// Chat with partner tone.
        /// </summary>
        public class ChatWithPartnerTone : HangWithCoworkersTone
        {
            /// <summary>
            /// The Definition of this tone.
            /// </summary>
            public class ChatWithPartnerDefinition : CareerToneDefinition
            {
                /// <summary>
                /// Constructor for the ChatWithPartnerDefinition.
                /// </summary>
                public ChatWithPartnerDefinition(string name) : base(name) { }

                /// <summary>
                /// Creates a ChatWithPartnerTone object.
                /// </summary>
                /// <returns>
                /// The new ChatWithPartnerTone.
                /// </returns>
                protected override CareerTone CreateToneOverride()
                {
                    // A fresh tone object is built for each use of the definition.
                    return new ChatWithPartnerTone();
                }
            }

            /// <summary>
            /// Reading Partner goes through the property getter, which may assign a new partner
            /// first when the current one is no longer valid. Checking for a partner can therefore
            /// pair the sim as a side effect.
            /// </summary>
            private bool HasPartner(Career career, out SimDescription partner)
            {
                partner = null;

                if (career is LawEnforcement)
                {
                    // Any Career that is not LawEnforcement leaves partner null, so the tone is
                    // never offered there.
                    partner = (career as LawEnforcement).Partner;
                }

                return partner != null;
            }

            /// <seealso cref="CareerTone"/>
            public override bool ShouldAddTone(Career career)
            {
                SimDescription partner;
                return HasPartner(career, out partner);
            }

            /// <seealso cref="HangWithCoworkersTone"/>
            protected override List<SimDescription> GetCoworkersKnown()
            {
                SimDescription partner;
                // The chat tone limits its coworker list to the partner alone, or to an empty list
                // when there is none.
                if (HasPartner(Career, out partner))
                {
                    return new List<SimDescription>(1) { partner };
                }
                return new List<SimDescription>(0);
            }
        }
        #endregion

        #region Enums & Statics

        /// <summary>
        /// Length of the daily report window. It also sets the size of mReportsWrittenPastNDays
        /// when a career object is built.
        /// </summary>
        [Tunable, TunableComment("Number of days you want to remember the police reports written per work day.")]
        static int kWindowForRememberingReports = 7;

        [Tunable, TunableComment("Hours (integer > 0) required to work when paged.")]
        static int kHoursToWorkWhenPaged = 4;

        [Tunable, TunableComment("Maximum number (integer > 0) of times a sim can be paged per week.")]
        static int kMaxBeeperEventsPerWeek = 3;

        [Tunable, TunableComment("Percentage chance (float 0-100) of being paged on a particular day after work.")]
        static float kChanceOfBeeperGoingOff = 50;

        [Tunable, TunableComment("Range: Positive floats. Description: Promotion reward given for level 1.")]
        static float kLtrLikingIncreaseWithCoworkersAndBoss = 5;

        [Tunable, TunableComment("Performance increase for reporting a criminal or klepto.")]
        static float kPerformanceIncreaseReportedCriminal = 5;
        [Tunable, TunableComment("Report compeletion rate per Sim minute.")]
        static float kCompletionRateReport = 10;

        const string sLocalizationKey = "Gameplay/Careers/LawEnforcement";

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Property key under which ExportContent and ImportContent store the raid unlock flag.
        /// </summary>
        const uint kHashUnlockedRaid = 2498181662;

        #endregion //Enums & Statics

        #region Data for this Occupation
        /// <summary>
        /// Partner link. HasValidPartner treats it as valid only while the partner's own link
        /// points back at this sim.
        /// </summary>
        SimDescription mPartner = null;
        public bool CanRaidCriminalWarehouses { get { return mbUnlockedRaidCriminalInteraciton; } }

        /// <summary>
        /// Bonus added to PerformanceBonusPerHour in StartWorking, and taken off again in
        /// FinishWorking.
        /// </summary>
        float mPerformanceModifier = 0.0f;

        /// <summary>
        /// Count of whole weeks elapsed when the object was built. RegularWorkDayEndAlarmHandler
        /// uses it to notice a new week and reset the page count.
        /// </summary>
        int mElapsedWeeks = (int)SimClock.ElapsedTime(TimeUnit.Weeks);

        bool mbUnlockedRaidCriminalInteraciton = false;

        /// <summary>
        /// Accumulated forensic minutes. Any positive value counts as an analysis in progress until
        /// ResetForensicAnalysisStatistics zeroes it.
        /// </summary>
        float mMinutesSpentDoingForensicAnalysis = 0.0f;
        public bool IsCurrentlyRunningforensicAnalysis { get { return mMinutesSpentDoingForensicAnalysis > 0; } }
        public float MinutesSpentDoingForensicAnalysis { get { return mMinutesSpentDoingForensicAnalysis; } }

        /// <summary>
        /// Sims interviewed but not yet reported. A completed report moves a sim from here to
        /// SimsReported.
        /// </summary>
        public List<SimDescription> SimsInterviewed = new List<SimDescription>();
        /// <summary>
        /// Sims already reported. HasSimBeenInterviewed checks this list too, so these sims cannot
        /// be interviewed again until the list is cleared.
        /// </summary>
        public List<SimDescription> SimsReported = new List<SimDescription>();
        public SimDescription ReportSubject;        // Who a report is being made on
        public float ReportCompletion;              // How complete the report is
        public int ReportsCompltetedToday;
        /// <summary>
        /// Rolling per-day report counts with the oldest day at index 0 and the newest at the last
        /// index. ReportsCallback shifts it each day.
        /// </summary>
        private int[] mReportsWrittenPastNDays = new int[kWindowForRememberingReports];

        /// <summary>
        /// Used to punish those sims who do not work during the forced work hour demands after a police pager event, or ignore the police pager.
        /// </summary>
        bool mPunishForMissingWork;

        /// <summary>
        /// Pager object in the sim's inventory. SetLevel creates it only on the Special Agent
        /// branch, and BeeperEventHandler needs it to be non-null.
        /// </summary>
        LawEnforcementBeeper mBeeper;
        /// <summary>
        /// Pages fired this week, compared with kMaxBeeperEventsPerWeek and reset when the week
        /// count advances.
        /// </summary>
        int mBeeperEventsThisWeek;

        /// <summary>
        /// Handle of the daily global reports alarm. kInvalidHandle means no alarm is set.
        /// </summary>
        AlarmHandle mUpdateReportsHandle = AlarmHandle.kInvalidHandle;

        #region Special Agent Outfits
        /// <summary>
        /// Outfit cached for the current work day, cleared when the work day ends.
        /// </summary>
        SimOutfit mTodaysOutfit = null;
        #endregion //Special Agent Outfits
        #endregion //Data for this Occupation

        #region Initialization
        public LawEnforcement()
        { }

        /// <seealso cref="Career.Career(XmlDbRow, XmlDbTable, XmlDbTable)"/>
        public LawEnforcement(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        { }
        #endregion //Initialization

        #region Daily Work Updates

        /// <seealso cref="Career.ShouldBeAtWork"/>
        public override bool ShouldBeAtWork()
        {
            // During the punishment window after a page, the sim counts as due at work regardless
            // of the regular schedule.
            if (mPunishForMissingWork)
            {
                return true;
            }

            return base.ShouldBeAtWork();
        }

        public override void OnStartup()
        {
            // The report lists and alarm are set up before base startup runs.
            SetUpReportsAndReviews();

            base.OnStartup();
        }

        public override bool OnRejoiningQuitCareer()
        {
            SetUpReportsAndReviews();

            return base.OnRejoiningQuitCareer();
        }

        /// <seealso cref="Career.AddUnforgettableActiveTopics"/>
        public override void AddUnforgettableActiveTopics()
        {
            ActiveTopic.AddToSim(OwnerSim, "Law Enforcement Career");
        }

        /// <seealso cref="Sims3.Gameplay.Careers.Career.HoursUntilWork"/>
        public override float HoursUntilWork
        {
            // The three cases run in priority order. Punishment reports work as due now (0 hours),
            // a special paged shift reports 1 hour, and otherwise the base schedule applies.
            get
            {
                if (mPunishForMissingWork)
                {
                    return 0;
                }

                if (mIsSpecialWorkTime)
                {
                    return 1;               // Punish the sim for taking it easy before they have to work 
                }
                // normal work hour
                return base.HoursUntilWork;
            }
        }

        /// <seealso cref="Career.StartWorking"/>
        public override void StartWorking()
        {
            // The modifier is reset each shift so FinishWorking only removes what this shift
            // added. Brave, or a Brave-acting or Oddly Powerful instantiated sim, takes priority
            // over Supernatural Skeptic, and at most one bonus is applied.
            mPerformanceModifier = 0.0f;
            if (OwnerDescription.TraitManager.HasElement(TraitNames.Brave) ||
                (OwnerDescription.CreatedSim != null && 
                (OwnerDescription.CreatedSim.IsBrave || 
                OwnerDescription.CreatedSim.BuffManager.HasElement(BuffNames.OddlyPowerful))))
            {
                mPerformanceModifier = TraitTuning.BraveTraitSimPerformanceBonus;
                PerformanceBonusPerHour += mPerformanceModifier;
            }
            else if (OwnerDescription.TraitManager.HasElement(TraitNames.SupernaturalSkeptic))
            {
                mPerformanceModifier = TraitTuning.SupernaturalSkepticTraitPerformanceBonus;
                PerformanceBonusPerHour += mPerformanceModifier;
            }
            base.StartWorking();
        }

        /// <seealso cref="Career.FinishWorking"/>
        public override void FinishWorking()
        {
            PerformanceBonusPerHour -= mPerformanceModifier;
            base.FinishWorking();
        }

        public override ResourceKey GetWorkOutfitForToday(CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            // Special Agent levels 6 through 9 wear a random career outfit, drawn once per work
            // day and cached in mTodaysOutfit. All other levels use the base outfit.
            if (CurLevelBranchName == "SpecialAgent" && CurLevel.Level > 5 && CurLevel.Level < 10)
            {
                if (mTodaysOutfit == null)
                {
                    mTodaysOutfit = GetRandomCareerOutfit(OwnerDescription);
                    ApplyOccupationUniform(mTodaysOutfit);
                }

                return mTodaysOutfit.Key;
            }

            return base.GetWorkOutfitForToday(age, gender);
        }
        #endregion //Daily Work Updates

        #region Promotion or Leaving

        protected override void RegularWorkDayEndAlarmHandler()
        {
            base.RegularWorkDayEndAlarmHandler();

            // Once the elapsed whole-week count has moved past the stored one, the page count
            // starts again from zero.
            if ((int)SimClock.ElapsedTime(TimeUnit.Weeks) > mElapsedWeeks)
            {
                mElapsedWeeks = (int)SimClock.ElapsedTime(TimeUnit.Weeks);
                mBeeperEventsThisWeek = 0;
            }
            
            // A page is possible only with a pager, an instantiated sim, and pages left this week,
            // and then only on a 50 percent style roll against kChanceOfBeeperGoingOff. The delay
            // is random and below HoursUntilWork minus the paged hours. For example, 14 hours
            // until work and a 4-hour page give a delay under 10 hours, so the paged shift ends
            // before the regular one.
            if (mBeeper != null && OwnerDescription.CreatedSim != null && mBeeperEventsThisWeek < kMaxBeeperEventsPerWeek && RandomUtil.RandomChance(kChanceOfBeeperGoingOff))
            {
                // Schedule a beeper event to start during non-work hours
                float hoursToWait = RandomUtil.GetFloat(HoursUntilWork - kHoursToWorkWhenPaged);
                // The alarm belongs to CreatedSim, so it is only added while the sim is instantiated.
                // BeeperEventHandler checks all its conditions again when it fires, because things
                // may have changed in the meantime.
                OwnerDescription.CreatedSim.AddAlarm(hoursToWait, TimeUnit.Hours, BeeperEventHandler, "Law Enforcement Career Beeper event", AlarmType.AlwaysPersisted);
            }

            // The outfit cache is cleared so the next work day draws again.
            mTodaysOutfit = null;
        }

        public override void GiveRaise(bool fromDemand)
        {
            base.GiveRaise(fromDemand);

            // From level 10 up, a raise empties the reported list, so those sims can be
            // interviewed again.
            if (CurLevel.Level >= 10)
            {
                SimsReported.Clear();
            }
        }

        protected override void SetCoworkersAndBoss()
        {
            base.SetCoworkersAndBoss();
            // After the base class picks coworkers and boss, a sim without a valid partner gets
            // one chosen from the new coworkers.
            if (!HasValidPartner())
            {
                SetNewPartner();
            }
        }

        protected override bool AddCoworker()
        {
            // The first workplace worker whose partner is this sim, and who is not yet a coworker,
            // is added before any other candidate. Only when there is none does the base selection
            // run.
            foreach (SimDescription coworker in CareerLoc.Workers)
            {
                if (coworker != OwnerDescription)
                {
                    LawEnforcement lawEnforcement = coworker.CareerManager.Occupation as LawEnforcement;
                    if (lawEnforcement != null && 
                        lawEnforcement.IsCurrentPartner(OwnerDescription) && 
                        !Coworkers.Contains(coworker))
                    {
                        AddCoworker(coworker);
                        return true;
                    }
                }
            }
            return base.AddCoworker();
        }

        internal override bool ShouldConsiderAsCoworker(SimDescription candidate)
        {
            if (candidate == null || candidate.CareerManager == null)
            {
                return false;
            }
            LawEnforcement lawEnforcement = candidate.CareerManager.Occupation as LawEnforcement;
            // Sims outside this career are always candidates. LawEnforcement sims count only while
            // they lack a valid partner, so paired officers are not drawn in as extra coworkers.
            return lawEnforcement == null || !lawEnforcement.HasValidPartner();
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // The global reports alarm is not owned by the sim, so it is removed here and the
            // handle marked invalid.
            AlarmManager.Global.RemoveAlarm(mUpdateReportsHandle);
            mUpdateReportsHandle = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// Writes the field directly, without going through the Partner setter, so clearing one
        /// side does not cascade back into the other.
        /// </summary>
        private void ResetPartner()
        {
            mPartner = null;
        }

        private void SetNewPartner()
        {
            SimDescription newPartner = null;
            // Only a selectable, instantiated sim picks a partner. For any other sim this method
            // sets Partner to null.
            if (OwnerDescription.CreatedSim != null && OwnerDescription.CreatedSim.IsSelectable)
            {
                List<SimDescription> partners = GetCandidatePartners();
                if (partners.Count > 0)
                {
                    newPartner = RandomUtil.GetRandomObjectFromList(partners);
                }
            }
            // Assigning through the setter first clears the old partner's link back to this sim,
            // if a different partner was set.
            Partner = newPartner;
            if (newPartner != null)
            {
                // Candidates all have a LawEnforcement occupation, so this cast is non-null.
                // Setting the new partner's Partner completes the mutual link and clears any stale
                // partner that side still held.
                LawEnforcement newPartnerOccupation = newPartner.CareerManager.Occupation as LawEnforcement;
                newPartnerOccupation.Partner = OwnerDescription;
                // Strangers are forced straight into a Friend relationship so the new pair already
                // know each other.
                if (Relationship.AreStrangers(OwnerDescription, newPartner))
                {
                    Relationship newRelationship = Relationship.Get(OwnerDescription, newPartner, true);
                    newRelationship.ForceChangeState(LongTermRelationshipTypes.Friend);
                }
            }
        }

        private List<SimDescription> GetCandidatePartners()
        {
            List<SimDescription> candidates = new List<SimDescription>();
            foreach (SimDescription coworker in Coworkers)
            {
                LawEnforcement lawEnforcementCoworker = coworker.CareerManager.Occupation as LawEnforcement;
                // Coworkers who already have a valid partner are skipped, so pairing stays
                // one-to-one.
                if (lawEnforcementCoworker != null && !lawEnforcementCoworker.HasValidPartner())
                {
                    candidates.Add(coworker);
                }
            }
            return candidates;
        }

        private bool HasValidPartner()
        {
            // A partner is valid only when alive, employed, in this career at the same workplace,
            // and linked back to this sim. A partner who moved, died, quit or re-paired fails one
            // of these checks.
            if (mPartner != null && mPartner.DeathStyle == SimDescription.DeathType.None && mPartner.CareerManager != null)
            {
                LawEnforcement partnerOccupation = mPartner.CareerManager.Occupation as LawEnforcement;
                if (partnerOccupation != null && partnerOccupation.CareerLoc == CareerLoc)
                {
                    return partnerOccupation.IsCurrentPartner(OwnerDescription);
                }
            }
            return false;
        }

        private bool IsCurrentPartner(SimDescription partner)
        {
            if (mPartner == null)
            {
                return false;
            }
            return mPartner == partner;
        }

        /// <summary>
        /// Reading the property repairs the pairing first. Because the getter may call
        /// SetNewPartner, any read can change partners.
        /// </summary>
        SimDescription Partner
        {
            get
            {
                if (!HasValidPartner())
                {
                    SetNewPartner();
                }
                return mPartner;
            }
            set
            {
                // Assigning the same value does nothing. Otherwise the old partner's link is
                // cleared through ResetPartner, while the new partner's side is left to the
                // caller.
                if (mPartner != value)
                {
                    SimDescription oldPartner = mPartner;
                    mPartner = value;
                    if (oldPartner != null && oldPartner.CareerManager != null)
                    {
                        Occupation career = oldPartner.CareerManager.Occupation;
                        if (career != null && career is LawEnforcement)
                        {
                            (career as LawEnforcement).ResetPartner();
                        }
                    }
                }
            }
        }

        /// <seealso cref="Career.GivePromotionRewardObjects"/>
        protected override void GivePromotionRewardObjects(CareerLevel newLevel)
        {
            string promotionReward = newLevel.PromotionRewardData;
            if (String.IsNullOrEmpty(promotionReward))
            {
                return;
            }

            // The promotion reward string from the new level picks one action. An unknown string
            // does nothing, and a null or empty string returned earlier.
            switch (promotionReward)
            {
                case "BoostRelationship":
                    // Both coworker and boss relationships are created if missing, then raised by
                    // kLtrLikingIncreaseWithCoworkersAndBoss.
                    if (Coworkers != null)
                    {
                        foreach (SimDescription coworker in Coworkers)
                        {
                            Relationship rel = OwnerDescription.GetRelationship(coworker, true);
                            rel.LTR.UpdateLiking(kLtrLikingIncreaseWithCoworkersAndBoss);
                        }
                    }
                    if (Boss != null)
                    {
                        Relationship rel = OwnerDescription.GetRelationship(Boss, true);
                        rel.LTR.UpdateLiking(kLtrLikingIncreaseWithCoworkersAndBoss);
                    }
                    break;

                case "UnlockHiddenTrait":
                    OwnerDescription.TraitManager.AddHiddenElement(TraitNames.CanApprehendBurglar);
                    ShowOccupationTNS(LocalizeString(OwnerDescription.IsFemale, "HiddenTraitUnlocked", OwnerDescription, newLevel.GetLocalizedName(OwnerDescription)), false);
                    break;

                case "UnlockPoliceCar":
                    {
                        Sim reward = OwnerDescription.CreatedSim;
                        if (reward != null)
                        {
                            // The police car is only created and added to the inventory for an
                            // instantiated sim. Without one, no car or notice is given.
                            CarOwnable car = GlobalFunctions.CreateObjectOutOfWorld("CarPolice", "Sims3.Gameplay.Objects.Vehicles.CarPoliceOwnable") as CarOwnable;
                            reward.Inventory.TryToAdd(car);
                            ShowOccupationTNS(LocalizeString(OwnerDescription.IsFemale, "PoliceCarUnlocked", OwnerDescription, newLevel.GetLocalizedName(OwnerDescription)), false);
                        }   
                    }
                    break;

                case "ImpressiveStorySocial":
                    ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Career Journalism");
                    break;

                case "RaidCriminals":
                    // The unlock flag is saved by ExportContent and cleared in OnPromoteDemote
                    // when the level that granted it is left. The notification reads the
                    // instantiated sim's ObjectId.
                    mbUnlockedRaidCriminalInteraciton = true;
                    StyledNotification.Format msg = new StyledNotification.Format(
                        LawEnforcement.LocalizeString(OwnerDescription.IsFemale, "RaidCriminalsTns", OwnerDescription),
                        ObjectGuid.InvalidObjectGuid,
                        OwnerDescription.CreatedSim.ObjectId,
                        StyledNotification.NotificationStyle.kGameMessagePositive);
                    StyledNotification.Show(msg);
                    break;

                case "ComputerLaptop":
                    CreateRewardObject(newLevel, promotionReward);
                    break;

                case "UnlockComputerInteraction":
                    ShowOccupationTNS(LocalizeString(OwnerDescription.IsFemale, "UnlockComputerInteraction", OwnerDescription, newLevel.GetLocalizedName(OwnerDescription)), false);
                    break;

                default:
                    break;
            }
        }

        protected override void SetLevel(CareerLevel level)
        {
            base.SetLevel(level);
            // Special Agent levels get a pager in inventory. If it cannot be added there, it is
            // destroyed right away. Leaving the branch destroys an existing pager.
            if (CurLevel.BranchName == "SpecialAgent" && mBeeper == null)
            {
                mBeeper = GlobalFunctions.CreateObjectOutOfWorld("LawEnforcementBeeper") as LawEnforcementBeeper;
                // With no instantiated sim, the pager is kept without being placed in any
                // inventory.
                if (mBeeper != null && OwnerDescription.CreatedSim != null && !OwnerDescription.CreatedSim.Inventory.TryToAdd(mBeeper))
                {
                    // was not able to add the object to sim's inventory
                    mBeeper.Destroy();
                    mBeeper = null;
                }
            }
            else if (mBeeper != null && CurLevel.BranchName != "SpecialAgent")
            {
                mBeeper.Destroy();
                mBeeper = null;
            }

            // The reports alarm is rebuilt because the new level may allow interviews or not, and
            // may end at a different time.
            UpdateReportsAlarm();
        }
        #endregion //Promotion or Leaving

        #region Overridden Career Events
        protected override void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
        {
            base.OnPromoteDemote(oldLevel, newLevel);
            // The raid unlock is removed whenever the level being left is the one whose reward is
            // RaidCriminals, both on promotion and on demotion.
            if (oldLevel.PromotionRewardData == "RaidCriminals")
            {
                mbUnlockedRaidCriminalInteraciton = false;
            }

            // Will need to review these statistics whenever they are promoted or demoted
            SimsInterviewed.Clear();
            SimsReported.Clear();
            ReportSubject = null;
            ReportCompletion = 0;
        }

        /// <seealso cref="Career.LeaveJobNow"/>
        protected override void LeaveJobNow(LeaveJobReason reason)
        {
            base.LeaveJobNow(reason);
            // The setter clears the partner's link back to this sim, so the partner is free to
            // re-pair.
            Partner = null;
            if (mBeeper != null)
            {
                mBeeper.Destroy();
                mBeeper = null;
            }
            if (mUpdateReportsHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mUpdateReportsHandle);
                mUpdateReportsHandle = AlarmHandle.kInvalidHandle;
            }
	
            // The report lists are nulled, not emptied. SetUpReportsAndReviews creates them again
            // on rejoin or startup.
            SimsInterviewed = null;
            SimsReported = null;
            ReportSubject = null;
            ReportCompletion = 0;
            ReportsCompltetedToday = 0;
        }

        public override bool CanInterview()
        {
            // Interviewing is allowed only while the current level measures performance with
            // MetricReportsWritten.
            foreach (PerfMetric metric in CurLevel.Metrics)
            {
                if (metric is MetricReportsWritten)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool CanInterview(SimDescription target)
        {
            return CanInterview() && !HasSimBeenInterviewed(target);
        }

        public override bool CanWriteReport()
        {
            // A report needs at least one interviewed, unreported sim.
            return SimsInterviewed.Count > 0;
        }

        /// <summary>
        /// Has this SimDescription been interviewed previously
        /// </summary>
        public bool HasSimBeenInterviewed(SimDescription interviewee)
        {
            // If it is in either of these lists, we already know this Sim
            if (SimsInterviewed.Contains(interviewee) ||
                SimsReported.Contains(interviewee))
            {
                return true;
            }

            return false;
        }

        public override void SimInterviewed(SimDescription interviewee)
        {
            SimsInterviewed.Add(interviewee);
        }

        public override List<SimDescription> ValidPositiveReportSubjects()
        {
            // Returns the live list itself, so the caller sees the later removals made by
            // UpdateReport.
            return SimsInterviewed;
        }

        public override void SetReportSubject(SimDescription subject)
        {
            // Clearing the subject also resets progress, while a new non-null subject keeps the
            // current completion value.
            if (subject == null)
            {
                ReportSubject = null;
                ReportCompletion = 0;
            }
            else
            {
                ReportSubject = subject;
            }
        }

        public override bool UpdateReport()
        {
            // Each call adds kCompletionRateReport points toward 100. At the tunable 10, ten calls
            // finish a report, and the progress meter shows the value scaled to 0 through 1.
            ReportCompletion += kCompletionRateReport;
            ProgressMeter.UpdateProgressMeter(OwnerDescription.CreatedSim, ReportCompletion * 0.01f, ProgressMeter.GlowType.Strong);
            if (ReportCompletion >= 100)
            {
                // A subject in the Criminal occupation or with the Kleptomaniac trait earns the
                // performance bonus. The message key gets a random numeric suffix from
                // RandomUtil.GetInt(1, 3), choosing among text variants.
                if ((ReportSubject.CareerManager.Occupation is Criminal) || ReportSubject.TraitManager.HasElement(TraitNames.Kleptomaniac))
                {
                    OwnerDescription.CreatedSim.ShowTNSIfSelectable(Localization.LocalizeString(OwnerDescription.IsFemale,
                        sLocalizationKey + ":ReportCompleteCriminal" + RandomUtil.GetInt(1, 3), OwnerDescription, ReportSubject), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, OwnerDescription.CreatedSim.ObjectId);
                    AddPerformance(kPerformanceIncreaseReportedCriminal);
                }
                else
                {
                    OwnerDescription.CreatedSim.ShowTNSIfSelectable(Localization.LocalizeString(OwnerDescription.IsFemale,
                        sLocalizationKey + ":ReportComplete" + RandomUtil.GetInt(1, 3), OwnerDescription, ReportSubject), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, OwnerDescription.CreatedSim.ObjectId);
                }
                // The subject moves from interviewed to reported, so it cannot be interviewed
                // again. The day's count rises and feeds MetricReportsWritten.
                SimsInterviewed.Remove(ReportSubject);
                SimsReported.Add(ReportSubject);

                ReportSubject = null;
                ReportCompletion = 0;
                ReportsCompltetedToday++;
                return true;        // Report Complete
            }
            return false;
        }

        public override SimDescription GetCurrentReportSubject()
        {
            return ReportSubject;
        }

        public override float GetCurrentReportCompletion()
        {
            return ReportCompletion;
        }

        private void SetUpReportsAndReviews()
        {
            // The reports and reviews stuff is actually transient and doesn't have persistence data, so these lists might not have been initialized.
            if (SimsInterviewed == null)
            {
                SimsInterviewed = new List<SimDescription>();
            }

            if (SimsReported == null)
            {
                SimsReported = new List<SimDescription>();
            }

            // The alarm is added only if there is none yet; an alarm already held is kept.
            if (mUpdateReportsHandle == AlarmHandle.kInvalidHandle)
            {
                UpdateReportsAlarm();
            }
        }
        #endregion //Overridden Career Events

        #region Forensic Analyis
        public void UpdateTimeSpentOnForensicAnalysis(float minutes)
        {
            // Minutes are only added here. The caller compares the total through
            // IsForensicAnalysisComplete and resets it when an analysis ends.
            mMinutesSpentDoingForensicAnalysis += minutes;
        }

        public void ResetForensicAnalysisStatistics()
        {
            mMinutesSpentDoingForensicAnalysis = 0.0f;
        }

        public bool IsForensicAnalysisComplete(float completionTime)
        {
            return mMinutesSpentDoingForensicAnalysis >= completionTime;
        }
        #endregion

        #region Beeper
        /// <summary>
        /// Simulate a crime happening by calling out the sims who pass their roll to come out and work
        /// </summary>
        private void BeeperEventHandler()
        {
            // These conditions are checked again when the alarm fires, because the sim may have
            // changed career, lost the pager, started work or gone on leave since it was
            // scheduled. The paged shift must also still end before regular work begins.
            if (OwnerDescription != null && 
                OwnerDescription.CreatedSim != null &&
                OwnerDescription.CareerManager.Occupation == this && 
                mBeeper != null && 
                (HoursUntilWork - kHoursToWorkWhenPaged) > 0 && 
                !IsAtWork && 
                !HasVacationOrLeave)
            {
                // If sim doesn't do their work, punish later in the week
                OwnerDescription.CreatedSim.AddAlarm(1, TimeUnit.Hours, HourAfterBeeperEventHandler, "Law Enforcement Career event hour after start", AlarmType.AlwaysPersisted);
                // Add alarm to end the special work event
                OwnerDescription.CreatedSim.AddAlarm(kHoursToWorkWhenPaged, TimeUnit.Hours, EndOfBeeperEventHandler, "Law Enforcement Career Beeper event END", AlarmType.AlwaysPersisted);
                // Adding 24 before the modulo keeps the hour in 0 to 23. For example, a page at 22
                // with a 4-hour shift gives (22 + 4 + 24) % 24 = 2.
                mHourSpecialWorkTimeEnds = (SimClock.HoursPassedOfDay + kHoursToWorkWhenPaged + 24) % 24;   // Making positive
                mIsSpecialWorkTime = true;
                mBeeperEventsThisWeek += 1;
                if (ShouldShowNotification())
                {
                    ShowOccupationTNS(LocalizeString(OwnerDescription.IsFemale, "BeeperEventText", OwnerDescription));
                }

                // A user-priority work interaction is queued next at the workplace, sending the
                // sim to the paged shift.
                OwnerDescription.CreatedSim.InteractionQueue.AddNext(WorkInRabbitHole.Singleton.CreateInstance(CareerLoc.Owner, OwnerDescription.CreatedSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
            }
        }

        private void HourAfterBeeperEventHandler()
        {
            // From one hour into the page, ShouldBeAtWork and HoursUntilWork treat the sim as due
            // at work.
            mPunishForMissingWork = true;
        }

        private void EndOfBeeperEventHandler()
        {
            mIsSpecialWorkTime = false;
            mPunishForMissingWork = false;
            // When the paged shift ends, both flags clear. If regular work is not allowed now, the
            // sim's current interaction is asked to exit.
            if (!IsAllowedToWork())
            {
                OwnerDescription.CreatedSim.AddExitReason(ExitReason.CanceledByScript);
            }
        }
        #endregion //Beeper

        /// <summary>
        /// Because the recursive call runs after the handle is reset, it recurses at most once.
        /// </summary>
        private void UpdateReportsAlarm()
        {
            // With no alarm and a level that allows interviews, an alarm is added. An existing
            // alarm is removed, and then added again if the level allows interviews.
            if (mUpdateReportsHandle == AlarmHandle.kInvalidHandle && CanInterview())
            {
                // The alarm fires every day at the current level's finish time, tied to this sim
                // description, and runs ReportsCallback.
                mUpdateReportsHandle = AlarmManager.Global.AddAlarmDay(CurLevel.FinishTime(), DaysOfTheWeek.All, ReportsCallback, "Law Enforcement - Reports Metric", AlarmType.AlwaysPersisted, OwnerDescription);
            }
            else if (mUpdateReportsHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mUpdateReportsHandle);
                mUpdateReportsHandle = AlarmHandle.kInvalidHandle;
                UpdateReportsAlarm();
            }
        }

        private void ReportsCallback()
        {
            // Each day slides one step toward index 0, dropping the oldest count. With a window of
            // 7, slots 1 through 6 move to 0 through 5, and today's count goes into slot 6.
            for (int i=0; i<kWindowForRememberingReports-1; i++)
            {
                mReportsWrittenPastNDays[i] = mReportsWrittenPastNDays[i + 1];
            }
            if (kWindowForRememberingReports >= 1)
            {
                mReportsWrittenPastNDays[kWindowForRememberingReports - 1] = ReportsCompltetedToday;
            }
            ReportsCompltetedToday = 0;
        }

        #region Content and Metrics
        /// <summary>
        /// Only the raid unlock flag is written; report and partner data are not saved here.
        /// </summary>
        protected override bool ExportContent(IPropertyStreamWriter writer)
        { 
            // unlocking of criminal raid
            writer.WriteBool(kHashUnlockedRaid, mbUnlockedRaidCriminalInteraciton);
            return true; 
        }

        protected override bool ImportContent(IPropertyStreamReader reader)
        {         
            // unlocking of criminal raid
            reader.ReadBool(kHashUnlockedRaid, out mbUnlockedRaidCriminalInteraciton, false);
            // A save without the key loads the flag as false.
            return true; 
        }

        public class MetricRelPartner : PerfMetric
        {
            const string sLocalizationKey = "Gameplay/Careers/LawEnforcement/MetricRelPartner";

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            public MetricRelPartner(XmlDbRow row, int metricNumber)
                : base(row, metricNumber)
            { }

            protected override float FindMetricValue(Career career)
            {
                // The metric reads the Partner property, which may pick a new partner first. With
                // no partner, or no existing relationship, the metric is 0; GetRelationship is
                // called with false, so no relationship is created.
                if (career is LawEnforcement && (career as LawEnforcement).Partner != null)
                {
                    Relationship rel = (career as LawEnforcement).OwnerDescription.GetRelationship((career as LawEnforcement).Partner, false);
                    if (rel == null)
                    {
                        return 0f;
                    }
                    return rel.GetCareerRating();
                }
                return 0f;
            }

            public override string MetricTitle(Career career)
            { return Localization.LocalizeString("Gameplay/Careers/Metrics:TitleRelPartner"); }

            public override string MetricDescription(Career career)
            { return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionRelPartner"); }
        }

        public class MetricReportsWritten : PerfMetric
        {
            public MetricReportsWritten(XmlDbRow row, int metricNumber) : base(row, metricNumber)
            { }

            protected override float FindMetricValue(Career career)
            {
                LawEnforcement thisLaw = career as LawEnforcement;
                int reportsCounter = 0;
                if (thisLaw != null)
                {
                    // The metric is the sum of the stored days plus the count for today so far.
                    // For example, counts of 1, 0, 2, 0, 0, 1, 0 with 1 today give 5.
                    for (int i = 0; i < kWindowForRememberingReports; i++)
                    {
                        reportsCounter += thisLaw.mReportsWrittenPastNDays[i];
                    }
                    reportsCounter += thisLaw.ReportsCompltetedToday;
                }
                return reportsCounter;
            }

            public override string MetricTitle(Career career)
            { return Localization.LocalizeString("Gameplay/Careers/Metrics:TitlePoliceReports"); }

            public override string MetricDescription(Career career)
            { return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionPoliceReports"); }
        }
        #endregion //Content and Metrics

        #region Transfer to different Occupation events
        public abstract class TransferFromLawEnforcement : EventTransferToDifferentCareer
        {
            private OccupationNames mNewCareer;

            public TransferFromLawEnforcement(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName, OccupationNames newCareer)
                : base(row, careerLevels, careerName)
            {
                mNewCareer = newCareer;
            }

            public TransferFromLawEnforcement()
            { }

            /// <summary>
            /// The target career is looked up by the occupation name passed from the subclass
            /// constructor.
            /// </summary>
            protected override Occupation NewCareer
            {
                get
                {
                    Career newCareer = CareerManager.GetStaticCareer(mNewCareer);
                    return newCareer;
                }
            }

            protected override string BranchName
            { get { return "Base"; } }

            protected abstract string TransferStringKey { get; }

            protected override int GetNewCareerLevel(Career oldCareer)
            {
                int oldCareerLevel = oldCareer.CurLevel.Level;
                // A random level near the current one, from one below to one above as drawn by
                // RandomUtil.GetInt. For example, level 5 gives a level from 4 to 6.
                int newCareerLevel = RandomUtil.GetInt(oldCareerLevel - 1, oldCareerLevel + 1);
                return newCareerLevel;
            }

            public override void RunEvent(Career c)
            {
                int careerLevel = GetNewCareerLevel(c);

                CareerLevel newCareerLevel = null;
                Career cNew = this.NewCareer as Career;
                if (cNew == null)
                {
                    return;
                }
                // Branches are searched in dictionary order, and only the first one that has the
                // drawn level is used. If none has it, no transfer is offered.
                foreach (Dictionary<int, CareerLevel> innerDict in cNew.CareerLevels.Values)
                {
                    if (innerDict.TryGetValue(careerLevel, out newCareerLevel))
                    {
                        ObjectGuid sim = default(ObjectGuid);
                        if (c.OwnerDescription.CreatedSim != null)
                        {
                            sim = c.OwnerDescription.CreatedSim.ObjectId;
                        }
                        Occupation curCareer = c.OwnerDescription.CareerManager.Occupation;
                        // The message passes the new level's title and number and the current job
                        // title and level. The transfer happens only if Display reports that it
                        // was shown; either way, no further branches are tried.
                        bool wasDisplayed = Display(
                            Localization.LocalizeString(c.OwnerDescription.IsFemale, TransferStringKey,
                            c.OwnerDescription, newCareerLevel.GetLocalizedName(c.OwnerDescription), newCareerLevel.Level, curCareer.CurLevelJobTitle, curCareer.Level),
                            sim, c.OwnerDescription.IsFemale, c);

                        if (!wasDisplayed)
                        {
                            break;
                        }
                        else
                        {
                            DoTransfer(c, careerLevel);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Transfers to Military, passing the text key for this move.
        /// </summary>
        public class TransferToMilitaryCareer : TransferFromLawEnforcement
        {
            protected override string TransferStringKey
            {
                get { return "Gameplay/Careers/LawEnforcement/TransferToMilitaryCareer:TransferToMilitaryCareer"; }
            }

            public TransferToMilitaryCareer(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, careerName, OccupationNames.Military)
            { }

            private TransferToMilitaryCareer()
            { }
        }

        /// <summary>
        /// Transfers to Medical, passing the text key for this move.
        /// </summary>
        public class TransferToMedicalCareer : TransferFromLawEnforcement
        {
            protected override string TransferStringKey
            {
                get { return "Gameplay/Careers/LawEnforcement/TransferToMedicalCareer:TransferToMedicalCareer"; }
            }

            public TransferToMedicalCareer(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, careerName, OccupationNames.Medical)
            { }

            private TransferToMedicalCareer()
            { }
        }

        /// <summary>
        /// Transfers to ProfessionalSports, passing the text key for this move.
        /// </summary>
        public class TransferToAthleticCareer : TransferFromLawEnforcement
        {
            protected override string TransferStringKey
            {
                get { return "Gameplay/Careers/LawEnforcement/TransferToAthleticCareer:TransferToAthleticCareer"; }
            }

            public TransferToAthleticCareer(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, careerName, OccupationNames.ProfessionalSports)
            { }

            private TransferToAthleticCareer()
            { }
        }
        #endregion
    }
}
