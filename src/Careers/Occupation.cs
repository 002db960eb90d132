/*
 * Holds the per-Sim state and shared behaviour that every occupation builds on: work schedule,
 * days off, coworkers, carpools, outfits, retirement, and the random customer jobs of active
 * careers. Subclasses supply hours, days and level data through the abstract and virtual members,
 * and the base methods combine them. For example, DaysUntilWork and SetHoursUntilWork feed
 * HoursUntilWork, which drives the HUD text, IsAllowedToWork and EnsureVacationDays. Jobs live in
 * mJobs keyed by lot, so an occupation holds at most one job per lot, and mCurrentJobLocation
 * selects the current one. The day-start and day-end alarm handlers spend days off, spawn customer
 * jobs, and settle sick-day, pay and anniversary outcomes. The static maps and the job cooldown
 * list are shared by every instance.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ActiveTopic = Sims3.Gameplay.Socializing.ActiveTopic;
using Audio = Sims3.SimIFace.Audio;
using CASUtils = Sims3.SimIFace.CAS.CASUtils;
using Career = Sims3.Gameplay.Careers.Career;
using CareerLocation = Sims3.Gameplay.Careers.CareerLocation;
using Math = System.Math;
using Queries = Sims3.Gameplay.Queries;
using TwoButtonDialog = Sims3.UI.TwoButtonDialog;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// The Base class for all Occupations and contains the basic functionality that all
    /// occupations share.
    /// </summary>
    [Persistable]
    public abstract class Occupation : IHasGuid<OccupationNames>, IExportableContent, IOccupationEntry, IPersistPostLoad
    {
        #region Constants
        /// <summary>
        /// Localization key that GetCarpoolInteractionKey returns unless a subclass overrides that
        /// method.
        /// </summary>
        public const string kCarpoolInteractionName = "Gameplay/Objects/Vehicles/CarpoolManager:CareerInteractionName";
        /// <summary>
        /// Key returned by GetTakeHomeCarpoolInteractionKey for the ride back home.
        /// </summary>
        protected const string kGoHomeInteractionName = "Gameplay/Objects/Vehicles/CarpoolManager:SchoolGoHomeInteractionName";
        protected const string kGoToFriendsHouseInteractionName = "Gameplay/Objects/Vehicles/CarpoolManager:GoToFriendsHouse";
        /// <summary>
        /// Sting played when the retirement celebration starts, reached through the overridable
        /// RetirementStingName.
        /// </summary>
        private const string kOccupationRetirementStingName = "sting_career_grade_hi";
        /// <summary>
        /// Marker for "no work hour". It equals the -1 that the base StartTime and FinishTime
        /// return, so IsWorkHour finds no work hours unless a subclass supplies real times.
        /// </summary>
        public const float kInvalidWorkHour = -1.0f;

        /// <summary>
        /// Multiplied by the anniversary count in RegularWorkDayEndAlarmHandler. With the default
        /// of 1000, a third anniversary pays 3000.
        /// </summary>
        [TunableComment("The amount of bonus pay given to a sim on their work anniversary")]
        [Tunable]
        private static int kWorkAnniveraryBonusPay = 1000;

        /// <summary>
        /// CanRetire compares it with SimClock.ElapsedTime in days since mDateHired, and only when
        /// OwnerDescription.IsFrankenstein is true.
        /// </summary>
        [Tunable]
        [TunableComment("The number of days a SimBot must be on a job in order to be able to retire from it.")]
        private static int kSimBotMinDaysOnJobForRetirement = 15;

        /// <summary>
        /// The three retirement tunings go together to Sim.Celebrate.Event in
        /// TriggerRetirementCelebration, as the broadcaster parameters, the retiring owner's tuning
        /// and the witnesses' tuning.
        /// </summary>
        [Tunable]
        private static ReactionBroadcasterParams kRetirementCelebrationBroadcasterParams = new ReactionBroadcasterParams();
        [Tunable]
        private static Sim.Celebrate.Tuning kRetirementCelebrationOwnerSimTuning = new Sim.Celebrate.Tuning();
        [Tunable]
        private static Sim.Celebrate.Tuning kRetirementCelebrationWitnessTuning = new Sim.Celebrate.Tuning();

        // Encoding used for import/export:
        private const uint kKeyBoss = 0x097AB217; // mBoss
        private const uint kKeyFormerBoss = 0x097AB224; // mFormerBoss
        private const uint kKeyCoworkers = 0x097AB225; // Coworkers
        private const uint kKeyDateHired = 0x097AB226; // mDateHired
        private const uint kKeyAgeWhenOccupationFirstStarted = 0x097AB227; // mAgeWhenJobFirstStarted
        private const uint kKeyHighestLevelAchieved = 0x097AB228; // mHighestLevelAchieved
        private const uint kKeyWhenCurLevelStarted = 0x097AB229; // mWhenCurLevelStarted
        private const uint kKeyStageName = 0x0CF5A3C9; // mStageName

        //tuning variables for falsely calling in sick for work
        [Tunable]
        [TunableComment("Range: 0.0 - 1.0.  The base chance a Sim who called in fake sick to work will get caught.  This check is done once at the end of the work day.")]
        private static float kFakeSickDayCaughtChanceBase = 0.15f;
        [Tunable]
        [TunableComment("Range: 0.0 - 1.0.  This value will be added to the Sim's chance if they leave their home lot during their work hours.")]
        private static float kFakeSickDayCaughtChanceLeftHomeMod = 0.1f;
        [Tunable]
        [TunableComment("Range: 0.0 - 1.0.  This value will be added/subtracted to the Sim's chance of being caught if they have any traits in kFakeSickDayLesserChanceTraits or kFakeSickDayGreaterChanceTraits.")]
        private static float kFakeSickDayCaughtChanceTraitMod = 0.05f;
        /// <summary>
        /// With the default of 0.02 per sick day, the 0.2 cap below is reached at ten recorded sick
        /// days, so later sick days add nothing more.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0.0 - 1.0.  This value will be multiplied by the Sims existing number of sick days taken (fake or real) and added to their caught chance.  This value will be capped at kFakeSickDayCaughtChanceNumSickDaysModCap.")]
        public static float kFakeSickDayCaughtChanceNumSickDaysMod = 0.02f;
        [Tunable]
        [TunableComment("Range: 0.0 - 1.0.  The modifier for number of existing sick days will not exceed this value.")]
        public static float kFakeSickDayCaughtChanceNumSickDaysModCap = 0.2f;
        [Tunable]
        [TunableComment("The change in performance if a Sim is caught calling in fake sick to work.")]
        public static int kFakeSickDayCaughtPerfChange = -25;
        /// <summary>
        /// Having one or several of these traits lowers the chance by
        /// kFakeSickDayCaughtChanceTraitMod only once. The greater-chance list works the same way,
        /// so a Sim with traits from both lists ends up with no trait change.
        /// </summary>
        [Tunable]
        [TunableComment("If a Sim has any of these traits, will be subtracted from their chance of getting caught.")]
        private static TraitNames[] kFakeSickDayLesserChanceTraits =
        {
            TraitNames.Workaholic,
            TraitNames.OfficeHero,
            TraitNames.Lucky,
        };
        [Tunable]
        [TunableComment("If a Sim has any of these traits, will be added to their chance of getting caught.")]
        private static TraitNames[] kFakeSickDayGreaterChanceTraits =
        {
            TraitNames.AbsentMinded,
            TraitNames.Loser,
            TraitNames.Unlucky,
        };
        #endregion

        #region Services
        /// <summary>
        /// Listeners for inappropriate-action events, alive only while a job location is set. They
        /// are not persisted, so PersistPostLoad registers them again when a location is loaded.
        /// </summary>
        [Persistable(false)]
        private List<EventListener> mEventListeners;

        /// <summary>
        /// Every constructed occupation is appended here. The list is created on the first
        /// construction and is shared by all instances.
        /// </summary>
        public static List<Occupation> sLoadedOccupations;

        /// <summary>
        /// Appends this instance to sLoadedOccupations, creating the list on first use.
        /// </summary>
        public Occupation()
        {
            if (sLoadedOccupations == null)
            {
                sLoadedOccupations = new List<Occupation>();
            }
            sLoadedOccupations.Add(this);
        }
        #endregion Services

        #region Attributes
        #region Readonly Attributes
        /// <summary>
        /// Static data per occupation, keyed by the occupation GUID cast to ulong. Until it is
        /// filled it is null, and every lookup helper below then returns null or an empty result.
        /// </summary>
        internal static Dictionary<ulong, OccupationStaticData> sOccupationStaticDataMap = null;
        protected static List<KeyValuePair<OccupationNames, JobId>> sValidJobsNotInstalled = null;
        /// <summary>
        /// Inappropriate-action data keyed by EventTypeId cast to uint. It is used both to register
        /// listeners and to find the strike data for an incoming event.
        /// </summary>
        protected static Dictionary<uint, InappropriateActionStaticData> sInappropriateActionStaticDataMap = null;
        #endregion Readonly Attributes

        #region Read/Write Attributes
        #region Public
        /// <summary>
        /// Identifies which occupation this is. Guid and CareerGuid expose it, and every static
        /// data lookup keys on it.
        /// </summary>
        public OccupationNames mCareerGuid;

        public SimDescription OwnerDescription;

        /// <summary>
        /// Boss and FormerBoss are exported by SimDescriptionId and resolved again with
        /// SimDescription.Find on import.
        /// </summary>
        public SimDescription Boss;
        public SimDescription FormerBoss;
        /// <summary>
        /// Kept in step with each coworker's CareerManager by AddCoworker and RemoveCoworker.
        /// AddCoworker, RemoveCoworker and ClearCoworkers use the list directly.
        /// RemoveInvalidCoworkers and HaveCoworkerRelation check it for null first.
        /// </summary>
        public List<SimDescription> Coworkers;

        /// <summary>
        /// Defaults to the time of construction. OnLoadFixup resets it to now when it loads with
        /// zero ticks, and CanRetire measures SimBot tenure from it.
        /// </summary>
        public DateAndTime mDateHired = SimClock.CurrentTime();
        public DateAndTime mDateLeftOccupation;

        /// <summary>
        /// Compared with the current age in CanRetire: only a Sim who started before becoming an
        /// elder, and is now an elder, qualifies by age. Import defaults it to the owner's current
        /// age.
        /// </summary>
        public CASAgeGenderFlags mAgeWhenJobFirstStarted;
        /// <summary>
        /// Its alarm is recreated on load and at the end of each work day for a selectable owner.
        /// LeaveJobNow removes the alarm and clears this field.
        /// </summary>
        public Anniversary WorkAnniversary = null;
        /// <summary>
        /// Reset to 1 by LeaveJobNow. It is not otherwise changed in this class.
        /// </summary>
        public float SetObjectPerformanceOrXpMultiplier = 1.0f;
        /// <summary>
        /// Both earnings counters are zeroed by RegularWorkDayEndAlarmHandler.
        /// MoneyEarnedFromLastJob is also exposed as AmountEarnedFromLastJob.
        /// </summary>
        public int MoneyEarnedDuringWorkDay = 0;
        public int MoneyEarnedFromLastJob = 0;
        #endregion Public

        #region Protected
        /// <summary>
        /// Not persisted, so it is false after load until OnLoadFixup finds static data for
        /// mCareerGuid.
        /// </summary>
        [Persistable(false)]
        protected bool mbIsValid = false;
        /// <summary>
        /// Raw flag written through the IsAtWork setter. The IsAtWork getter also counts standing
        /// on the job lot, or heading there, as being at work.
        /// </summary>
        protected bool mIsAtWork = false;

        /// <summary>
        /// A value of -1 means no level is recorded yet. Import keeps the current value when its
        /// key is absent.
        /// </summary>
        protected int mHighestLevelAchievedVal = -1;
        /// <summary>
        /// Remaining paid days off. TakePaidTimeOff adds to it, and UpdateDaysOff spends one per
        /// scheduled work day at the start alarm.
        /// </summary>
        protected int mDaysOff = 0;
        /// <summary>
        /// Remaining unpaid days off. UpdateDaysOff spends one on a work day only when no paid day
        /// is left.
        /// </summary>
        protected int mUnpaidDaysOff = 0;
        /// <summary>
        /// Set when UpdateDaysOff spends a paid day, and consumed by PayPto at the end of that day
        /// so the day is paid only once.
        /// </summary>
        protected bool mPaySimForTimeOff = false;
        /// <summary>
        /// Set when a day off was spent today. It keeps HasVacationOrLeave true for the rest of the
        /// day, after the counter has already dropped. It is cleared at the end of the work day.
        /// </summary>
        protected bool mTookDayOff = false;
        /// <summary>
        /// Cache written by SetHoursUntilWork. The HoursUntilWork getter recomputes it on every
        /// read.
        /// </summary>
        protected float mHoursUntilWork = 0.0f;

        /// <summary>
        /// Carpool records created by ScheduleCarpool. GetWorkersForPickup and
        /// GetWorkersForTakeHome compare other Sims' records with these by reference to decide who
        /// shares a ride.
        /// </summary>
        protected CarpoolManager.CarpoolData mPickUpCarpool = null;
        protected CarpoolManager.CarpoolData mTakeHomeCarpool = null;

        /// <summary>
        /// When set, IsAllowedToWork returns true regardless of the schedule. ScheduleCarpoolDebug
        /// sets it.
        /// </summary>
        protected bool mIsSpecialWorkTime = false;
        protected float mHourSpecialWorkTimeEnds;
        /// <summary>
        /// Lot of the current job, and the key into mJobs that CurrentJob uses. Change it only
        /// through SetCurrentJobLocation, which keeps listeners, cooldown records and intro notices
        /// in step.
        /// </summary>
        protected Lot mCurrentJobLocation = null;
        /// <summary>
        /// Exposed as AvailableInFutureWorld. When false, start-of-day logic, job spawning and
        /// customer jobs are all blocked in the future world.
        /// </summary>
        protected bool mAvailableInFuture = false;
        
        /// <summary>
        /// The four work-day alarm handles are not persisted. CleanUpAlarmHandles removes all of
        /// them together.
        /// </summary>
        [Persistable(false)]
        protected AlarmHandle mRegularWorkDayGoToWorkHandle = AlarmHandle.kInvalidHandle;
        [Persistable(false)]
        protected AlarmHandle mRegularWorkDayTwoHoursBeforeStartHandle = AlarmHandle.kInvalidHandle;
        [Persistable(false)]
        protected AlarmHandle mRegularWorkDayStartHandle = AlarmHandle.kInvalidHandle;
        [Persistable(false)]
        protected AlarmHandle mRegularWorkDayEndHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Time of the last level change. IsTimeDuringWorkDay uses it so that a promotion inside
        /// today's shift, or a hiring day, does not count as a work day.
        /// </summary>
        protected DateAndTime mWhenCurLevelStarted = SimClock.CurrentTime();

        /// <summary>
        /// Starts true and is set again by ScheduleCarpool. When false, the two-hour alarm
        /// schedules a go-to-work alarm instead of announcing the carpool.
        /// </summary>
        protected bool mbCarpoolEnabled = true;

        /// <summary>
        /// The WorkingFromHome setter can store true only when CanWorkFromHome is true. Sims
        /// working from home are left out of carpool pickup.
        /// </summary>
        protected bool mIsWorkingFromHome;
        #endregion Protected

        #region Private
        /// <summary>
        /// Listener for completed occupation tasks. RegisterForTaskEvents creates at most one per
        /// instance, and LeaveJobNow removes it.
        /// </summary>
        [Persistable(false)]
        private EventListener mTaskEventListener = null;
        /// <summary>
        /// Jobs keyed by the lot they take place on, so there is at most one job per lot. Null
        /// means no jobs: AddJob creates the dictionary lazily, and RemoveJob sets it back to null
        /// when the last job goes.
        /// </summary>
        private Dictionary<Lot, Job> mJobs = null;

        /// <summary>
        /// Alarms that reveal spawned random jobs. RemoveJobCreationAlarms cancels them all and
        /// nulls the list at each day start.
        /// </summary>
        protected List<AlarmHandle> mSpawnRandomJobs = null;

        protected string mStageName = null;
        #region Sick Day Variables
        /// <summary>
        /// Written through CalledInSick. It selects the sick wording in PayPto, which then clears
        /// it, and it suppresses the carpool notice.
        /// </summary>
        private bool mCalledInSick = false;
        /// <summary>
        /// The fake-sick-day flags are read and then cleared by RegularWorkDayEndAlarmHandler,
        /// which decides once per day whether the Sim is caught.
        /// </summary>
        protected bool mIsFakeSickDay = false;
        protected bool mHasLeftHomeOnFakeSickDay = false;
        protected bool mHasReceivedFakeSickDayPunishment = false;
        /// <summary>
        /// Multiplied by kFakeSickDayCaughtChanceNumSickDaysMod in the caught chance. This class
        /// only reads it.
        /// </summary>
        protected int mTimesCalledInSick = 0;
        #endregion Sick Day Variables
        #endregion Private

        /// <summary>
        /// Static and shared by every occupation. It holds the career outfit that
        /// ApplyOccupationUniform took out of slot 0 while it was still worn, so it can be uncached
        /// later.
        /// </summary>
        public static SimOutfit backupOutfit = null;
        #endregion Read/Write Attributes
        #endregion Attributes

        #region Abstract Members
        /// <summary>
        /// Builds the concrete Job for a spec. TryCreateJob calls it for every job id except the
        /// two generic rabbit hole ids.
        /// </summary>
        protected abstract Job CreateJob(JobCreationSpec spec);
        /// <summary>
        /// Receives task XP, kFakeSickDayCaughtPerfChange when a fake sick day is caught, and other
        /// changes from outside this class.
        /// </summary>
        public abstract void UpdatePerformanceOrExperience(float value);
        public abstract int HighestLevel { get; }
        public abstract string DreamsAndPromisesIcon { get; }
        public abstract string SpeechBalloonImage { get; }
        public abstract bool IsFinalLevel { get; }
        public abstract Occupation Clone();
        public abstract string GetLocalizedCareerName(bool bIsFemale);
        public abstract string GetTnsMessageForLearningInfoAboutSim(SimDescription simLearningInformation);
        public abstract DaysOfTheWeek DaysOfWeekToWork { get; }
        public abstract bool TryDisplayingGetHiredUi(CareerLocation location, ref AcquireOccupationParameters parameters, out string newJobName);
        public abstract DaysOfTheWeek PensionPayDays { get; }
        public abstract string CareerOfferInfo { get; }
        public abstract string CareerEntryTitle { get; }
        public abstract float CareerOfferPayPerHour { get; }
        public abstract string CareerOfferWorkHours { get; }
        public abstract string CareerOfferWorkDays { get; }
        public abstract bool ShowRockStarUI { get; }
        public abstract string CareerName { get; }
        public abstract string CareerIcon { get; }
        public abstract string CareerIconColored { get; }
        public abstract int CareerLevel { get; }
        public abstract string CurLevelJobTitle { get; }
        public abstract string CarpoolTime { get; }
        public abstract string StartTimeText { get; }
        public abstract string FinishTimeText { get; }
        public abstract string DaysToWork { get; }
        public abstract string DaysToHighlight { get; }
        public abstract string DaysToWorkTootlipHeader { get; }
        public abstract string DaysToWorkTooltip { get; }
        public abstract string PerformanceGrade { get; }
        public abstract List<PerfFactor> PerfFactors { get; }
        public abstract int PensionAmount();
        public abstract float PayPerHourOrStipend { get; }
        public abstract string CurLevelDescription { get; }
        public abstract float Performance { get; }
        public abstract bool IsActive { get; }
        public abstract bool IsPerformance { get; }
        public abstract bool IsSkillBased { get; }
        public abstract int TotalCareerMoneyEarned();
        public abstract int MoneyTargetToNextCareerLevel();
        public abstract List<string> ResponsibilitiesLocalizationKeys { get; }
        public abstract List<string> ResponsibilitiesLocalizationShortKeys { get; }
        public abstract List<string> ResponsibilitiesIcons { get; }
        public abstract bool IsOvermax { get; }
        public abstract int OvermaxLevel { get; }
        #endregion Abstract Members

        #region Properties
        /// <summary>
        /// Live view of the mJobs values, or null when there are no jobs. Copy it before changing
        /// jobs while iterating, as InvalidateAllJobsOnLot does.
        /// </summary>
        public IEnumerable<Job> Jobs
        {
            get
            {
                return (this.mJobs == null) ? null : this.mJobs.Values; 
            }
        }
        /// <summary>
        /// Null when there are no jobs or no current location. Otherwise it is the job stored under
        /// mCurrentJobLocation, or null if that lot holds no job.
        /// </summary>
        public virtual Job CurrentJob
        {
            get
            {
                if ((this.mJobs == null)
                    || (this.mCurrentJobLocation == null))
                {
                    return null;
                }
                Job value;
                this.mJobs.TryGetValue(this.mCurrentJobLocation, out value);
                return value;
            }
        }
        /// <summary>
        /// Jobs whose map tag is enabled. It returns null rather than an empty list when none
        /// qualify, and PlayerVisibleJobCount turns that null into 0.
        /// </summary>
        public List<Job> PlayerVisibleJobs
        {
            get
            {
                if (this.Jobs == null)
                {
                    return null;
                }
                List<Job> list = null;
                foreach (Job job in this.Jobs)
                {
                    if (job.MapTagEnabled)
                    {
                        if (list == null)
                        {
                            list = new List<Job>();
                        }
                        list.Add(job);
                    }
                }
                return list;
            }
        }
        public int PlayerVisibleJobCount
        {
            get
            {
                List<Job> playerVisibleJobs = this.PlayerVisibleJobs;
                return playerVisibleJobs != null ? playerVisibleJobs.Count : 0;
            }
        }
        public int JobCount
        {
            get
            {
                return (this.mJobs == null) ? 0 : this.mJobs.Count;
            }
        }
        public DateAndTime WhenCurLevelStarted
        {
            get
            {
                return this.mWhenCurLevelStarted;
            }
        }
        #region Protected
        /// <summary>
        /// Zero ticks means no spawn has happened yet, which lets CreateJobsForRandomCustomers skip
        /// its cooldown check on the first run.
        /// </summary>
        private DateAndTime mLastTimeRandomJobsWereSpawned = new DateAndTime(0);

        /// <summary>
        /// Time after which CanRequestUnpaidTimeOffNow allows a new request. Zero ticks lets the
        /// first request through.
        /// </summary>
        private DateAndTime mUnpaidTimeOffCooldownTimeStamp = new DateAndTime(0);

        public CarpoolManager.CarpoolData PickUpCarpool
        {
            get
            {
                return this.mPickUpCarpool;
            }
        }
        public CarpoolManager.CarpoolData TakeHomeCarpool
        {
            get
            {
                return this.mTakeHomeCarpool;
            }
        }
        public bool IsSpecialWorkTime
        {
            get
            {
                return this.mIsSpecialWorkTime;
            }
        }
        public int HighestLevelAchieved
        {
            get
            {
                return this.mHighestLevelAchievedVal;
            }
        }
        public int Level
        {
            get
            {
                return this.CareerLevel;
            }
        }
        public virtual Career.CareerCategory Category
        {
            get
            {
                return Career.CareerCategory.FullTime;
            }
        }
        public virtual string CurLevelBranchName
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// The setter forces false unless CanWorkFromHome is true, so occupations that cannot work
        /// from home never store true.
        /// </summary>
        public virtual bool WorkingFromHome
        {
            get
            {
                return this.mIsWorkingFromHome;
            }
            set
            {
                if(this.CanWorkFromHome)
                    this.mIsWorkingFromHome = value;
                else
                    this.mIsWorkingFromHome = false;
            }
        }

        public virtual bool CanWorkFromHome
        {
            get
            {
                return false;
            }
        }
        public virtual CareerLocation CareerLoc
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
        /// <summary>
        /// Owner object of the career location, or null when there is no location. The base
        /// CareerLoc always returns null.
        /// </summary>
        public virtual GameObject OfficeLocation
        {
            get
            {
                CareerLocation careerLoc = this.CareerLoc;
                return (careerLoc == null) ? null : careerLoc.Owner;
            }
        }
        public DateAndTime DateHired
        {
            get
            {
                return this.mDateHired;
            }
        }
        public bool IsValid
        {
            get
            {
                return this.mbIsValid;
            }
        }
        /// <summary>
        /// Null when the description is missing or invalid. Otherwise it returns the created Sim,
        /// which callers still check for null.
        /// </summary>
        public Sim OwnerSim
        {
            get
            {
                if ((this.OwnerDescription == null) || (!this.OwnerDescription.IsValidDescription))
                    return null;
                return OwnerDescription.CreatedSim;
            }
        }
        public bool AvailableInFutureWorld
        {
            get
            {
                return mAvailableInFuture;
            }
            set
            {
                this.mAvailableInFuture = value;
            }
        }
        public virtual bool SpecialWorkDay
        {
            get
            {
                return false;
            }
        }
        public virtual bool IsWorkDay
        {
            get
            {
                DateAndTime currentTime = SimClock.CurrentTime();
                return IsTimeDuringWorkDay(currentTime);
            }
        }

        /// <summary>
        /// Decides whether the calendar day of curTime counts as a work day. Two checks run before
        /// the weekday mask. First, on the day of the last level change, a change made within the
        /// shift hours makes the day a non-work day. Second, with WaitOneDayBeforeStartingJob, the
        /// hiring day never counts, and another level-change day counts only if more than
        /// MinHoursBetweenShiftsAfterPromotion hours lie between the change and the next StartTime.
        /// Example: a promotion at 20:00 before a 9:00 start gives 13 hours.
        /// </summary>
        private bool IsTimeDuringWorkDay(DateAndTime curTime)
        {
            //check to see if it's the same day as they were promoted... if so, do not count it as a work day..the sim should have already celebrated about the promotion :)
            if (SimClock.IsSameDay(this.mWhenCurLevelStarted, curTime))
            {
                if (SimClock.IsTimeBetweenTimes(this.mWhenCurLevelStarted.Hour, StartTime, FinishTime))
                {
                    return false;
                }
            }

            if (WaitOneDayBeforeStartingJob) 
            {
                if (SimClock.IsSameDay(this.mWhenCurLevelStarted, curTime))
                {
                    if (SimClock.IsSameDay(DateHired, curTime))
                    {
                        return false;
                    }
                    float hoursSincePromotionUntilNext8am = SimClock.HoursUntil(this.mWhenCurLevelStarted, StartTime);
                    return (hoursSincePromotionUntilNext8am > MinHoursBetweenShiftsAfterPromotion);
                }
            }

            return (((DaysOfWeekToWork & curTime.DayOfWeek) != 0));
        }

        /// <summary>
        /// Returns true if the sim is not scheduled to work today
        /// or is taking a day of vacation or sick leave.
        /// </summary>
        public bool IsDayOff
        {
            get
            {
                // Vacation or leave decides first. Otherwise a day is off only when it is neither
                // a scheduled work day nor a special work day.
                if (HasVacationOrLeave)
                    return true;
                return !IsWorkDay && !SpecialWorkDay;
            }
        }

        protected bool ShouldAbortStartOfDayLogic
        {
            get
            {
                // Start-of-day work is skipped on days off, for owners the player does not
                // control, while travelling, and in the future world unless this occupation is
                // available there.
                return IsDayOff || !IsOwnerSelectable() || GameStates.IsTravelling || (GameUtils.IsFutureWorld() && !AvailableInFutureWorld);
            }
        }

        public virtual int MinCoworkers
        {
            get
            {
                return 0;
            }
        }

        public virtual int MaxCoworkers
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// A failure notice is wanted only when there is an interaction and its Test fails.
        /// </summary>
        public virtual bool ShowFailureToGoToWorkTns(InteractionInstance interaction)
        {
            return (interaction != null) && !interaction.Test();
        }

        protected virtual string RetirementStingName
        {
            get
            {
                return kOccupationRetirementStingName;
            }
        }

        public string StageName
        {
            get
            {
                return mStageName;
            }
            set
            {
                mStageName = value;
            }
        }

        public bool IsFakeSickDay
        {
            get
            {
                return mIsFakeSickDay;
            }
            set
            {
                mIsFakeSickDay = value;
            }
        }

        public bool HasLeftHomeOnFakeSickDay
        {
            get
            {
                return mHasLeftHomeOnFakeSickDay;
            }
            set
            {
                mHasLeftHomeOnFakeSickDay = value;
            }
        }

        public bool HasReceivedFakeSickDayPunishment
        {
            get
            {
                return mHasReceivedFakeSickDayPunishment;
            }
            set
            {
                mHasReceivedFakeSickDayPunishment = value;
            }
        }

        public int TimesCalledInSick
        {
            get
            {
                return mTimesCalledInSick;
            }
            set
            {
                mTimesCalledInSick = value;
            }
        }

        public bool CalledInSick
        {
            set
            {
                mCalledInSick = value;
            }
        }

        #region Derived Class Overridable Properties
        /// <summary>
        /// The base values give no early arrival, no rest gap after a promotion, and a wait of one
        /// day after hiring. Subclasses override these to change IsAllowedToWork and
        /// IsTimeDuringWorkDay.
        /// </summary>
        public virtual float NumHoursEarlyCanShowUpForWork
        {
            get
            {
                return 0;
            }
        }
        public virtual float MinHoursBetweenShiftsAfterPromotion
        {
            get
            {
                return 0;
            }
        }

        public virtual bool WaitOneDayBeforeStartingJob
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// CreateGoToWorkHandle schedules the push to work this many hours before the start. The
        /// default is kHoursBeforeAutonomyPushesToGoWork.
        /// </summary>
        public virtual float AverageTimeToReachWork
        {
            get
            {
                return kHoursBeforeAutonomyPushesToGoWork;
            }
        }
        public virtual float PayPerHourBase
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// The base start, length and finish are all -1, the same as kInvalidWorkHour, so
        /// IsWorkHour treats the base class as having no work hours.
        /// </summary>
        public virtual float StartTime
        {
            get
            {
                return -1.0f;
            }
        }
        public virtual float DayLength
        {
            get
            {
                return -1.0f;
            }
        }
        public virtual float FinishTime
        {
            get
            {
                return -1.0f;
            }
        }
        /// <summary>
        /// Recomputes through SetHoursUntilWork on every read, so the cached field is current after
        /// each access.
        /// </summary>
        public virtual float HoursUntilWork
        {
            get
            {
                SetHoursUntilWork();
                return this.mHoursUntilWork;
            }
        }
        public virtual float HoursUntilWakeupTime
        {
            get
            {
                return SimClock.HoursUntil(WakeupTime);
            }
        }
        /// <summary>
        /// An hour before the carpool pickup, or before the start when there is no carpool, wrapped
        /// into 0 to 24. Example: a start of 0.5 gives (0.5 - 1 + 24) % 24 = 23.5, the evening
        /// before. A start outside 0 to 24, including the base -1, falls back to
        /// Sim.DefaultWakeupTime.
        /// </summary>
        public virtual float WakeupTime
        {
            get
            {
                if (StartTime < 0 || StartTime >= 24.0f)
                {
                    return Sim.DefaultWakeupTime;
                }

                if (HasCarpool)
                {
                    return (CarpoolPickUpTimeToWork - 1.0f + 24.0f) % 24.0f;
                }
                else
                {
                    return (StartTime - 1.0f + 24.0f) % 24.0f;
                }
            }
        }

        /// <summary>
        /// Indexed by the attempt number in CreateJobsForRandomCustomers, capped at the last entry.
        /// With the defaults, attempts one to three never skip cooldowns, the fourth skips with
        /// chance 0.2, the fifth with 0.5, and the sixth onward always.
        /// </summary>
        [Tunable]
        [TunableComment("The chance we will ignore job cooldown for each fallback.  This allows people to get jobs even in small worlds or with eight Sims in the same occupation in the same household, but keeps the distribution of jobs better in regular worlds.  Initial GPE default '0, 0, 0, 0.2f, 0.5f, 1'")]
        private static float[] kChanceToIgnoreCooldownChances = { 0.0f, 0.0f, 0.0f, 0.2f, 0.5f, 1.0f };

        [Tunable]
        [TunableComment("The number of past jobs we remember accross all Sims to avoid creating similar ones too soon. Initial GPE default 30")]
        private static int kJobCooldownListLength = 30;

        /// <summary>
        /// Records of recent jobs, shared by all occupations and persisted as a static. It is built
        /// with capacity 200, but PersistPostLoad rebuilds it with kJobCooldownListLength when the
        /// two capacities differ.
        /// </summary>
        [PersistableStatic]
        private static ForgetfulList<JobCooldownRecord> sJobCooldownList = new ForgetfulList<JobCooldownRecord>(200, false);

        /// <summary>
        /// Set only around each spawn attempt in CreateJobsForRandomCustomers and reset to 0 right
        /// after. So IsJobProhibitedDueToCooldown ignores cooldowns only during those attempts.
        /// </summary>
        private static float sChanceToIgnoreCooldown = 0;

        [Tunable]
        [TunableComment("In case we do not have a history of time taken by sim to reach work, autonomy runs an alarm to send the sim to work. Initial GPE default 1.0f")]
        protected static float kHoursBeforeAutonomyPushesToGoWork = 1.0f;
        #endregion Derived Class Overridable Properties
        #endregion
        #endregion Properties

        #region Lifecycle
        public virtual void OnDispose()
        {
        }

        public virtual void OnStartup()
        {
            RegisterForTaskEvents();
        }

        /// <summary>
        /// Returns false, leaving mbIsValid false, when no static occupation exists for
        /// mCareerGuid. Otherwise it marks the instance valid and repairs loaded state: a zero hire
        /// date becomes now, and negative day-off counters become 0. An existing task listener is
        /// added back unless the career is loaded as a quit career. The owner's topics and the
        /// anniversary alarm are restored.
        /// </summary>
        public virtual bool OnLoadFixup(bool isQuitCareer)
        {
            Occupation staticOccupation = CareerManager.GetStaticOccupation(mCareerGuid);
            if (staticOccupation == null)
            {
                return false;
            }
            mbIsValid = true;
            if (mDateHired.Ticks == 0)
            {
                mDateHired = SimClock.CurrentTime();
            }
            if (mDaysOff < 0)
            {
                mDaysOff = 0;
            }
            if (mUnpaidDaysOff < 0)
            {
                mUnpaidDaysOff = 0;
            }
            if (!isQuitCareer && (mTaskEventListener != null))
            {
                EventTracker.AddListener(mTaskEventListener);
            }
            if (OwnerSim != null)
            {
                AddUnforgettableActiveTopics();
            }
            if (WorkAnniversary != null)
            {
                WorkAnniversary.CreateAlarm();
            }
            return true;
        }

        public virtual void Cleanup()
        {
            CleanUpAlarmHandles();
        }

        public virtual void RepairLocation()
        {
        }

        /// <summary>
        /// Skipped while travelling. Otherwise it makes sure the owner has a career outfit, adds
        /// the level's uniforms, and starts listening for task events, which RegisterForTaskEvents
        /// does only once.
        /// </summary>
        public virtual void OnOwnerBecameSelectable()
        {
            if (!GameStates.IsTravelling)
            {
                EnsureSimHasOccupationOutfit();
                AddAnyUniformsForCurrentLevelToWardrobe();
                RegisterForTaskEvents();
            }
        }

        /// <summary>
        /// Leaves only the current job, with kOwnerBecameInactive. Other jobs stay in mJobs.
        /// </summary>
        public virtual void OnOwnerBecameUnselectable()
        {
            if (CurrentJob != null)
            {
                CurrentJob.LeaveJob(Career.LeaveJobReason.kOwnerBecameInactive);
            }
        }

        /// <summary>
        /// Requires an instantiated Sim that has a household and is selectable. OwnerDescription
        /// itself must be non-null.
        /// </summary>
        public bool IsOwnerSelectable()
        {
            Sim sim = OwnerDescription.CreatedSim;
            return (sim != null) && (sim.Household != null) && sim.IsSelectable;
        }
        #endregion Lifecycle

        #region Static Helpers
        /// <summary>
        /// Asks the static occupation for the name. A null actor selects the male form.
        /// </summary>
        public static string GetLocalizedCareerName(OccupationNames career, ISimDescription actor)
        {
            Occupation occupation = CareerManager.GetStaticOccupation(career);
            return occupation.GetLocalizedCareerName((actor != null) && actor.IsFemale);
        }

        /// <summary>
        /// Follows the task id to its tracked-as entry and localizes that entry's text. If the
        /// requested singular or plural text is empty, the other form is used. Any missing static
        /// entry gives null.
        /// </summary>
        public static string LocalizeTrackedAsString(OccupationNames occupation, TaskId taskId, bool plural)
        {
            OccupationStaticData occupationStaticData = GetOccupationStaticData(occupation);
            if (occupationStaticData == null)
            {
                return null;
            }
            TaskStaticData taskStaticData;
            if (!occupationStaticData.TaskStaticDataMap.TryGetValue((uint)taskId, out taskStaticData))
            {
                return null;
            }
            TrackedAsStaticData trackedAsStaticData;
            if (!occupationStaticData.TrackedAsStaticDataMap.TryGetValue(taskStaticData.TrackedAs, out trackedAsStaticData))
            {
                return null;
            }
            string key;
            if (plural)
            {
                key = string.IsNullOrEmpty(trackedAsStaticData.TrackedAsTextPlural) ? trackedAsStaticData.TrackedAsTextSingular : trackedAsStaticData.TrackedAsTextPlural;
            }
            else
            {
                key = string.IsNullOrEmpty(trackedAsStaticData.TrackedAsTextSingular) ? trackedAsStaticData.TrackedAsTextPlural : trackedAsStaticData.TrackedAsTextSingular;
            }
            return Localization.LocalizeString("Gameplay/Excel/JobsAndTasks/TrackedAsMappings:" + key, new object[0]);
        }

        /// <summary>
        /// For school, the icon comes from sim.School. Otherwise nothing is shown when the Sim has
        /// no occupation. The Sim appears as the second icon only when showSecondIcon is set.
        /// </summary>
        public static void ShowOccupationTNS(string displayText, Sim sim, bool isSchool, bool showSecondIcon)
        {
            ObjectGuid secondIcon = showSecondIcon ? sim.ObjectId : ObjectGuid.InvalidObjectGuid;
            StyledNotification.Format format = new StyledNotification.Format(displayText, ObjectGuid.InvalidObjectGuid, secondIcon, StyledNotification.NotificationStyle.kGameMessagePositive);
            if (isSchool)
            {
                StyledNotification.Show(format, sim.School.CareerIconColored);
                return;
            }
            if (sim.Occupation != null)
            {
                StyledNotification.Show(format, sim.Occupation.CareerIconColored);
            }
        }

        public static bool ShowCareerOptionDialog(string displayText, string trueButton, string falseButton)
        {
            return TwoButtonDialog.Show(displayText, trueButton, falseButton);
        }

        public static bool ShowYesNoCareerOptionDialog(string displayText)
        {
            return AcceptCancelDialog.Show(displayText);
        }

        /// <summary>
        /// Classifies by fixed GUID lists. Any GUID not listed maps to None, which CanQuit and
        /// CanRetire both treat as not allowed.
        /// </summary>
        public static OccupationType GetOccupationType(OccupationNames job)
        {
            switch (job)
            {
                case OccupationNames.Military:
                case OccupationNames.Music:
                case OccupationNames.LawEnforcement:
                case OccupationNames.Medical:
                case OccupationNames.Criminal:
                case OccupationNames.Political:
                case OccupationNames.Culinary:
                case OccupationNames.GameDeveloper:
                case OccupationNames.ArtAppraiser:
                case OccupationNames.Astronomer:
                case OccupationNames.Education:
                case OccupationNames.Film:
                case OccupationNames.PTFilm:
                case OccupationNames.PTAlienTestSubject:
                case OccupationNames.Science:
                case OccupationNames.PTBookstoreClerk:
                case OccupationNames.PTGroceryStoreClerk:
                case OccupationNames.SchoolElementary:
                case OccupationNames.SchoolHigh:
                case OccupationNames.PTDaySpaReceptionist:
                case OccupationNames.PTDaySpaSpecialist:
                case OccupationNames.Business:
                case OccupationNames.SportsAgent:
                case OccupationNames.FortuneTeller:
                case OccupationNames.BotArena:
                case OccupationNames.PTMausoleum:
                case OccupationNames.Journalism:
                case OccupationNames.ProfessionalSports:
                    return OccupationType.Rabbithole;

                case OccupationNames.Daycare:
                case OccupationNames.Firefighter:
                case OccupationNames.PrivateEye:
                case OccupationNames.InteriorDesigner:
                case OccupationNames.Stylist:
                case OccupationNames.GhostHunter:
                case OccupationNames.MagicianCareer:
                case OccupationNames.SingerCareer:
                case OccupationNames.PerformanceArtistCareer:
                case OccupationNames.Lifeguard:
                case OccupationNames.AcademicCareer:
                    return OccupationType.ActiveCareer;

                case OccupationNames.Writer:
                case OccupationNames.Painter:
                case OccupationNames.Gardener:
                case OccupationNames.Fisher:
                case OccupationNames.Inventor:
                case OccupationNames.Sculptor:
                case OccupationNames.Photographer:
                case OccupationNames.NectarMaker:
                    return OccupationType.SkillProfessions;

                default:
                    // A contiguous block of further skill professions.
                    ulong guid = (ulong)job;
                    // Both ends of the range are inclusive, so five values match.
                    if ((guid >= 329889992742084208ul) && (guid <= 329889992742084212ul))
                    {
                        return OccupationType.SkillProfessions;
                    }
                    return OccupationType.None;
            }
        }

        /// <summary>
        /// Null when the static maps are not loaded, the occupation is unknown, or the job id is
        /// missing from its job map.
        /// </summary>
        public static JobStaticData GetJobStaticData(OccupationNames occupation, JobId jobId)
        {
            OccupationStaticData occupationStaticData;
            if ((sOccupationStaticDataMap != null) && sOccupationStaticDataMap.TryGetValue((ulong)occupation, out occupationStaticData))
            {
                Dictionary<uint, JobStaticData> jobStaticDataMap = occupationStaticData.JobStaticDataMap;
                JobStaticData jobStaticData;
                if ((jobStaticDataMap != null) && jobStaticDataMap.TryGetValue((uint)jobId, out jobStaticData))
                {
                    return jobStaticData;
                }
            }
            return null;
        }

        public static OccupationStaticData GetOccupationStaticData(OccupationNames occupation)
        {
            OccupationStaticData occupationStaticData;
            if ((sOccupationStaticDataMap != null) && sOccupationStaticDataMap.TryGetValue((ulong)occupation, out occupationStaticData))
            {
                return occupationStaticData;
            }
            return null;
        }

        /// <summary>
        /// Returns an empty array rather than null before the map is loaded, so callers can iterate
        /// without checking.
        /// </summary>
        public static IEnumerable<InappropriateActionStaticData> GetInappropriateActionStaticData()
        {
            if (sInappropriateActionStaticDataMap == null)
            {
                return new InappropriateActionStaticData[0];
            }
            return sInappropriateActionStaticDataMap.Values;
        }

        public static InappropriateActionStaticData GetInappropriateActionStaticData(EventTypeId eventTypeId)
        {
            InappropriateActionStaticData data = null;
            if ((sInappropriateActionStaticDataMap != null) && sInappropriateActionStaticDataMap.TryGetValue((uint)eventTypeId, out data))
            {
                return data;
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the actor's current level lists at least one random customer job
        /// and the occupation has a job map. The jobs out value can already be set on a false
        /// return when the map is missing.
        /// </summary>
        public static bool GetStaticRandomCustomerJobs(Sim actor, out JobId[] jobs, out Dictionary<uint, JobStaticData> jobStaticDataMap)
        {
            jobs = null;
            jobStaticDataMap = null;
            Occupation occupation = actor.Occupation;
            if (occupation == null)
            {
                return false;
            }
            OccupationStaticData occupationStaticData = occupation.GetOccupationStaticData();
            if (occupationStaticData == null)
            {
                return false;
            }
            OccupationLevelStaticData levelStaticData = occupation.GetCurrentLevelStaticData();
            if (levelStaticData == null)
            {
                return false;
            }
            // Both outputs are filled from the same static data, so callers look the ids up in the
            // map they receive.
            jobs = levelStaticData.RandomCustomerJobIds;
            if ((jobs != null) && (jobs.Length > 0))
            {
                jobStaticDataMap = occupationStaticData.JobStaticDataMap;
                if (jobStaticDataMap != null)
                {
                    return true;
                }
            }
            return false;
        }

        public static int[] GetTimeTuningForVisitInRabbitHole(OccupationNames occupation, JobId jobId)
        {
            JobStaticData jobStaticData = GetJobStaticData(occupation, jobId);
            if (jobStaticData != null)
            {
                return jobStaticData.RabbitHoleDurationMinMax;
            }
            return null;
        }

        /// <summary>
        /// True when the Sim's current job stands on the given lot. Jobs on other lots do not
        /// count.
        /// </summary>
        public static bool SimIsWorkingAtJobOnLot(Sim sim, Lot lot)
        {
            return (sim.Occupation != null) && (sim.Occupation.CurrentJob != null) && (sim.Occupation.CurrentJob.Lot == lot);
        }

        /// <summary>
        /// Scans only the active household, and counts only jobs whose HasBeenSetup is true.
        /// </summary>
        public static bool DoesLotHaveAnyActiveJobs(Lot lot)
        {
            if (Household.ActiveHousehold != null)
            {
                foreach (Sim sim in Household.ActiveHousehold.Sims)
                {
                    Job job;
                    if ((sim.Occupation != null) && (sim.Occupation.mJobs != null) && sim.Occupation.mJobs.TryGetValue(lot, out job) && job.HasBeenSetup)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Requires both the same occupation GUID and a job on the lot, checked for each active
        /// household Sim.
        /// </summary>
        public static bool DoesLotHaveAnyJobsForOccupation(Lot lot, OccupationNames occupation)
        {
            foreach (Sim sim in Household.ActiveHousehold.Sims)
            {
                if ((sim.Occupation != null) && (sim.Occupation.CareerGuid == (ulong)occupation) && sim.Occupation.HasJobAtLot(lot))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empties the shared cooldown list and replaces it with a new list of capacity 200.
        /// PersistPostLoad later resizes it to kJobCooldownListLength.
        /// </summary>
        public static void ClearJobCooldowns()
        {
            if (sJobCooldownList != null)
            {
                sJobCooldownList.Clear();
            }
            sJobCooldownList = new ForgetfulList<JobCooldownRecord>(200, false);
        }

        /// <summary>
        /// Only fire stations and salons count. A null lot gives false.
        /// </summary>
        internal static bool IsLotAnActiveCareerLocation(Lot l)
        {
            bool isActiveCareerLocation = false;
            if (l != null)
            {
                isActiveCareerLocation = (l.CommercialLotSubType == CommercialLotSubType.kEP2_FireStation) || (l.CommercialLotSubType == CommercialLotSubType.kEP2_Salon);
            }
            return isActiveCareerLocation;
        }

        /// <summary>
        /// Needs EP6 installed. It checks the selected actor's performance career and returns true
        /// when one of that career's current-level random customer jobs can take place on this
        /// lot's commercial subtype.
        /// </summary>
        public static bool IsLotAPerformanceCareerLocation(Lot l)
        {
            if ((l != null) && GameUtils.IsInstalled(ProductVersion.EP6))
            {
                // Reads PlumbBob.SelectedActor, so the answer depends on the selected Sim rather
                // than on any Sim on the lot.
                PerformanceCareer performanceCareer = PlumbBob.SelectedActor.OccupationAsPerformanceCareer;
                if (performanceCareer != null)
                {
                    OccupationStaticData occupationStaticData = performanceCareer.GetOccupationStaticData();
                    ActiveCareerLevelStaticData levelStaticData = performanceCareer.GetLevelStaticDataForActiveCareer(performanceCareer.Level);
                    if (levelStaticData.RandomCustomerJobIds != null)
                    {
                        foreach (JobId jobId in levelStaticData.RandomCustomerJobIds)
                        {
                            JobStaticData jobStaticData;
                            occupationStaticData.JobStaticDataMap.TryGetValue((uint)jobId, out jobStaticData);
                            if ((jobStaticData != null) && (jobStaticData.CommercialLotSubTypes != null))
                            {
                                foreach (CommercialLotSubType subType in jobStaticData.CommercialLotSubTypes)
                                {
                                    if (l.CommercialLotSubType == subType)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion Static Helpers

        #region Static Data Access
        public virtual void AddUnforgettableActiveTopics()
        {
        }

        public virtual bool CanInterview()
        {
            return false;
        }

        public virtual bool CanInterview(SimDescription interviewee)
        {
            return false;
        }

        public virtual void SimInterviewed(SimDescription interviewee)
        {
        }

        /// <summary>
        /// Looks up data by this instance's mCareerGuid. Null when the map is not loaded or has no
        /// entry.
        /// </summary>
        public OccupationStaticData GetOccupationStaticData()
        {
            OccupationStaticData occupationStaticData = null;
            if (sOccupationStaticDataMap != null)
            {
                sOccupationStaticDataMap.TryGetValue((ulong)mCareerGuid, out occupationStaticData);
            }
            return occupationStaticData;
        }

        /// <summary>
        /// The typed variants cast with as, so they return null when the data is of another kind.
        /// </summary>
        public XpBasedCareerStaticData GetOccupationStaticDataForXpBasedCareer()
        {
            return GetOccupationStaticData() as XpBasedCareerStaticData;
        }

        public SkillBasedCareerStaticData GetOccupationStaticDataForSkillBasedCareer()
        {
            return GetOccupationStaticData() as SkillBasedCareerStaticData;
        }

        public ActiveCareerStaticData GetOccupationStaticDataForActiveCareer()
        {
            return GetOccupationStaticData() as ActiveCareerStaticData;
        }

        /// <summary>
        /// Looks up data for Level, which returns the subclass's CareerLevel.
        /// </summary>
        public OccupationLevelStaticData GetCurrentLevelStaticData()
        {
            return GetLevelStaticData(Level);
        }

        public OccupationLevelStaticData GetLevelStaticData(int level)
        {
            OccupationLevelStaticData levelStaticData = null;
            OccupationStaticData occupationStaticData = GetOccupationStaticData();
            if (occupationStaticData != null)
            {
                occupationStaticData.LevelStaticDataMap.TryGetValue(level, out levelStaticData);
            }
            return levelStaticData;
        }

        public XpBasedCareerLevelStaticData GetCurrentLevelStaticDataForXpBasedCareer()
        {
            return GetCurrentLevelStaticData() as XpBasedCareerLevelStaticData;
        }

        public XpBasedCareerLevelStaticData GetLevelStaticDataForXpBasedCareer(int level)
        {
            return GetLevelStaticData(level) as XpBasedCareerLevelStaticData;
        }

        /// <summary>
        /// The result is null unless the current level data is an ActiveCareerLevelStaticData.
        /// </summary>
        public ActiveCareerLevelStaticData GetCurrentLevelStaticDataForActiveCareer()
        {
            return GetCurrentLevelStaticDataForXpBasedCareer() as ActiveCareerLevelStaticData;
        }

        public ActiveCareerLevelStaticData GetLevelStaticDataForActiveCareer(int level)
        {
            return GetLevelStaticDataForXpBasedCareer(level) as ActiveCareerLevelStaticData;
        }
        #endregion Static Data Access

        #region Work Schedule
        /// <summary>
        /// True inside today's work hours on a work day that is not off, and only when there is a
        /// way to work: a carpool, a current job or a visible job.
        /// </summary>
        public virtual bool ShouldBeAtWork()
        {
            return IsWorkDay && !IsDayOff && IsWorkHour(SimClock.CurrentTime()) && (HasCarpool || (CurrentJob != null) || (PlayerVisibleJobCount > 0));
        }

        /// <summary>
        /// False without a valid owner or a created Sim. Otherwise true when the Sim stands on the
        /// current job lot, when the raw flag is set, or when its running interaction is taking it
        /// to work.
        /// </summary>
        public virtual bool IsAtWork
        {
            get
            {
                if ((OwnerDescription == null) || !OwnerDescription.IsValidDescription)
                {
                    return false;
                }
                Sim sim = OwnerSim;
                if (sim == null)
                {
                    return false;
                }
                if ((mCurrentJobLocation == sim.LotCurrent) || mIsAtWork)
                {
                    return true;
                }
                return IsSimGoingToWork();
            }
            set
            {
                mIsAtWork = value;
            }
        }

        public virtual bool CanSocializeAtWork
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Tests the weekday after the given day. Example: with Monday to Friday, Friday gives
        /// false because Saturday is not listed.
        /// </summary>
        public bool IsFollowingDayInTheWorkDayList(DaysOfTheWeek day)
        {
            day = SimClock.DayAfter(day);
            return (DaysOfWeekToWork & day) != 0;
        }

        /// <summary>
        /// Hours from now to FinishTime, wrapping past midnight. Example: finishing at 2 when it is
        /// 22 gives (2 - 22 + 24) % 24 = 4. Returns -1 when FinishTime is outside 0 to 24.
        /// </summary>
        public virtual float HoursUntilEndOfRegularWorkDay()
        {
            if ((FinishTime < 0f) || (FinishTime >= 24f))
            {
                return -1f;
            }
            return (FinishTime - SimClock.HoursPassedOfDay + 24f) % 24f;
        }

        /// <summary>
        /// False outside the owner's home world, except in the university world, and false when
        /// either hour is invalid. Inside the shift hours, the calendar day is checked with
        /// IsTimeDuringWorkDay, and vacation or leave makes the answer false.
        /// </summary>
        public virtual bool IsWorkHour(DateAndTime queryTime)
        {
            WorldName currentWorld = GameUtils.GetCurrentWorld();
            if ((OwnerDescription.HomeWorld != currentWorld) && (currentWorld != WorldName.University))
            {
                return false;
            }
            float startTime = StartTime;
            float finishTime = FinishTime;
            if ((startTime == kInvalidWorkHour) || (finishTime == kInvalidWorkHour))
            {
                return false;
            }
            if (SimClock.IsTimeBetweenTimes(queryTime.Hour, startTime, finishTime))
            {
                // Shifts past midnight belong to the day they started on.
                if ((finishTime < startTime) && (queryTime.Hour < finishTime))
                {
                    // Example: a 22 to 6 shift queried at 3 on Tuesday moves back one day, so
                    // Monday's schedule decides.
                    queryTime.Ticks -= SimClock.ConvertToTicks(1f, TimeUnit.Days);
                }
                if (IsTimeDuringWorkDay(queryTime))
                {
                    return !HasVacationOrLeave;
                }
            }
            return false;
        }

        /// <summary>
        /// Probes the time of the next shift start plus five minutes, which lands inside the shift
        /// rather than on its edge. Example: a start in 0.5 hours with
        /// NumHoursEarlyCanShowUpForWork of 1 probes 35 minutes ahead. That probe is a work hour
        /// and 0.5 is within the allowance, so the Sim may go. Special work time allows work at any
        /// time.
        /// </summary>
        public virtual bool IsAllowedToWork()
        {
            float hoursUntilWork = HoursUntilWork;
            DateAndTime time = SimClock.CurrentTime();
            if (hoursUntilWork > 0f)
            {
                time.Ticks += SimClock.ConvertToTicks(hoursUntilWork, TimeUnit.Hours) + SimClock.ConvertToTicks(5f, TimeUnit.Minutes);
            }
            return mIsSpecialWorkTime || ((hoursUntilWork <= NumHoursEarlyCanShowUpForWork) && IsWorkHour(time));
        }

        /// <summary>
        /// Counts whole days to skip before the next shift. On a day off it walks forward through
        /// the weekdays, spending pending days off on work days. On a work day it returns 0 until
        /// FinishTime, and after that it counts non-work days up to the next work day. Night
        /// shifts, where FinishTime is before StartTime, always give 0 on work days. It returns 0
        /// when no weekdays are set.
        /// </summary>
        protected int DaysUntilWork()
        {
            int days = 0;
            if (DaysOfWeekToWork == 0)
            {
                return days;
            }
            DateAndTime now = SimClock.CurrentTime();
            DaysOfTheWeek day = SimClock.CurrentDayOfWeek;
            int daysOff = mDaysOff + mUnpaidDaysOff;
            // Example, Monday to Friday from 9, on Saturday at 10: Sunday is not a work day, so
            // days becomes 1. Monday is a work day and no days off are pending, so it returns 1,
            // and SetHoursUntilWork gives 24 + 23 = 47 hours.
            if (IsDayOff)
            {
                // Before today's start time, today itself is one day to skip. On a vacation day it
                // also uses up one pending day off. Example: Monday at 8 with one paid day off
                // returns 1, pointing at Tuesday.
                if (now.Hour < StartTime)
                {
                    days++;
                    if (daysOff > 0)
                    {
                        daysOff--;
                    }
                }
                while (true)
                {
                    if (IsFollowingDayInTheWorkDayList(day))
                    {
                        if (daysOff <= 0)
                        {
                            return days;
                        }
                        days++;
                        daysOff--;
                    }
                    else
                    {
                        days++;
                    }
                    day = SimClock.DayAfter(day);
                }
            }
            // Example, Monday to Friday 9 to 17, on Friday at 18: Saturday and Sunday are skipped,
            // returning 2, and SetHoursUntilWork gives 48 + 15 = 63 hours.
            if ((now.Hour <= FinishTime) || (FinishTime < StartTime))
            {
                return 0;
            }
            while (!IsFollowingDayInTheWorkDayList(day))
            {
                days++;
                day = SimClock.DayAfter(day);
            }
            return days;
        }

        /// <summary>
        /// Counts days up to the next day off, starting at 1 for tomorrow. Pending days off, or no
        /// work days at all, give 1. Example, Monday to Friday on a Monday: Tuesday to Friday each
        /// add one and Saturday stops the loop, giving 5.
        /// </summary>
        public int DaysUntilDayOff()
        {
            if (DaysOfWeekToWork == 0)
            {
                return 1;
            }
            DaysOfTheWeek day = SimClock.CurrentDayOfWeek;
            if ((mDaysOff + mUnpaidDaysOff) > 0)
            {
                return 1;
            }
            int days = 1;
            while (IsFollowingDayInTheWorkDayList(day))
            {
                days++;
                day = SimClock.DayAfter(day);
            }
            return days;
        }

        /// <summary>
        /// During scheduled work it reports working, going to work or missing work. Otherwise a Sim
        /// still at work is working overtime once past FinishTime, except inside the early-arrival
        /// window before a night shift. A Career owner must also have no exit reason to count as
        /// working overtime. Failing those, it shows the time until the next shift.
        /// </summary>
        public virtual string GetHoursUntilWorkString()
        {
            if (ShouldBeAtWork())
            {
                if (IsAtWork)
                {
                    return GetAtWorkText();
                }
                if (IsSimGoingToWork())
                {
                    return GetGoingToWorkText();
                }
                return GetMissingWorkText();
            }
            bool workingOvertime = false;
            if (IsAtWork)
            {
                float hour = SimClock.CurrentTime().Hour;
                // Example: for a 22 to 6 shift with one early hour, at 21.5 the Sim is inside the
                // early window, so this is not overtime.
                if ((StartTime > FinishTime) && (hour > FinishTime) && (hour < StartTime) && (hour > (StartTime - NumHoursEarlyCanShowUpForWork)))
                {
                    workingOvertime = false;
                }
                else if (this is Career)
                {
                    if ((OwnerSim != null) && !OwnerSim.HasExitReason())
                    {
                        workingOvertime = hour >= FinishTime;
                    }
                }
                else
                {
                    workingOvertime = hour >= FinishTime;
                }
            }
            if (workingOvertime)
            {
                return Localization.LocalizeString("Ui/Caption/Hud/CareerPanel:WorkingOvertime", new object[0]);
            }
            return Localization.LocalizeString("Ui/Caption/Hud/CareerPanel:StartsIn", new object[] { GetHoursUntilWorkStringRaw() });
        }

        protected virtual string GetAtWorkText()
        {
            return Career.LocalizeCareerString(OwnerDescription.IsFemale, "WorkingText", new object[0]);
        }

        protected virtual string GetGoingToWorkText()
        {
            return Career.LocalizeCareerString(OwnerDescription.IsFemale, "GoingToWork", new object[0]);
        }

        protected virtual string GetMissingWorkText()
        {
            return Career.LocalizeCareerString(OwnerDescription.IsFemale, "MissingWorkText", new object[0]);
        }

        /// <summary>
        /// The running interaction counts when it is marked as working, when it targets the current
        /// job lot, or when it is a take-to-work interaction that reports taking the Sim to work.
        /// </summary>
        public bool IsSimGoingToWork()
        {
            Sim sim = OwnerSim;
            if (sim != null)
            {
                InteractionInstance running = sim.InteractionQueue.RunningInteraction;
                if (running != null)
                {
                    if (running is ICountsAsWorking)
                    {
                        return true;
                    }
                    if (running.GetTargetLot() == mCurrentJobLocation)
                    {
                        return true;
                    }
                    ITakeSimToWorkLocation takeToWork = running as ITakeSimToWorkLocation;
                    if (takeToWork != null)
                    {
                        return takeToWork.IsTakingSimToWork();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Splits HoursUntilWork into days and rounded-up hours. Example: 47.5 gives 1 day and
        /// ceil(23.5) = 24 hours, which rolls over to 2 days and 0 hours. Zero parts are left out,
        /// and a leading space remains when only hours are shown.
        /// </summary>
        public string GetHoursUntilWorkStringRaw()
        {
            int days = (int)(HoursUntilWork / 24f);
            int hours = (int)Math.Ceiling((double)(HoursUntilWork % 24f));
            if (hours == 24)
            {
                days++;
                hours = 0;
            }
            string text = string.Empty;
            if (days > 0)
            {
                text += Localization.LocalizeString("Localization:DayText", new object[] { days });
            }
            if (hours > 0)
            {
                text = text + " " + Localization.LocalizeString("Localization:HourText", new object[] { hours });
            }
            return text;
        }

        public virtual void FinishWorking()
        {
        }

        /// <summary>
        /// Uses DaysUntilWork. Zero days means the shift is today or in progress, giving 0 when the
        /// Sim should be at work and otherwise the hours to StartTime. Each further day adds 24
        /// hours.
        /// </summary>
        public virtual void SetHoursUntilWork()
        {
            int days = DaysUntilWork();
            if (days == 0)
            {
                if (ShouldBeAtWork())
                {
                    mHoursUntilWork = 0f;
                    return;
                }
                mHoursUntilWork = SimClock.HoursUntil(StartTime);
                return;
            }
            mHoursUntilWork = (24 * days) + SimClock.HoursUntil(StartTime);
        }

        public virtual void UpdateCareer(float hoursPassed)
        {
        }
        #endregion Work Schedule

        #region Coworkers
        public virtual void SetBoss(SimDescription boss)
        {
        }

        /// <summary>
        /// Adds a coworker only once, and registers this occupation in the coworker's CareerManager
        /// so the link exists on both sides.
        /// </summary>
        public virtual void AddCoworker(SimDescription coworker)
        {
            if (!Coworkers.Contains(coworker))
            {
                Coworkers.Add(coworker);
                coworker.CareerManager.SetCoworkerAtOccupation(this);
            }
        }

        /// <summary>
        /// The coworker's side is cleared only while its description is still valid.
        /// </summary>
        public virtual void RemoveCoworker(SimDescription coworker)
        {
            if (Coworkers.Contains(coworker))
            {
                Coworkers.Remove(coworker);
                if (coworker.IsValidDescription)
                {
                    coworker.CareerManager.ClearCoworkerAtOccupation(this);
                }
            }
        }

        /// <summary>
        /// Removes the owner from each coworker's own occupation and leaves this list unchanged.
        /// ClearCoworkers empties it afterwards.
        /// </summary>
        public virtual void RemoveOwnerFromCoworkers()
        {
            SimDescription owner = OwnerDescription;
            foreach (SimDescription coworker in Coworkers)
            {
                Occupation occupation = coworker.Occupation;
                if (occupation != null)
                {
                    occupation.RemoveCoworker(owner);
                }
            }
        }

        public void ClearCoworkers()
        {
            RemoveOwnerFromCoworkers();
            Coworkers.Clear();
            CareerManager careerManager = OwnerDescription.CareerManager;
            if (careerManager != null)
            {
                careerManager.ClearCoworkerAt();
            }
        }

        public virtual string GetCurLevelCoworkerTitle(SimDescription coworker)
        {
            return null;
        }

        /// <summary>
        /// Drops invalid coworkers first. Then, for an active household below MinCoworkers, it
        /// draws a target between MinCoworkers and MaxCoworkers and calls AddCoworker for the gap.
        /// Example: 1 coworker with a target of 3 adds two. With the base 0 and 0, nothing is
        /// added.
        /// </summary>
        protected void CheckCoworkers()
        {
            RemoveInvalidCoworkers();
            Household household = OwnerDescription.Household;
            if ((household != null) && household.IsActive && (Coworkers.Count < MinCoworkers))
            {
                int targetCount = RandomUtil.GetInt(MinCoworkers, MaxCoworkers);
                for (int i = targetCount - Coworkers.Count; i > 0; i--)
                {
                    AddCoworker();
                }
            }
        }

        /// <summary>
        /// Iterates over a copy because RemoveCoworker changes Coworkers. It removes invalid
        /// descriptions, dead Sims unless they are playable ghosts, and non-humans.
        /// </summary>
        protected void RemoveInvalidCoworkers()
        {
            if (Coworkers != null)
            {
                List<SimDescription> coworkers = new List<SimDescription>(Coworkers);
                foreach (SimDescription coworker in coworkers)
                {
                    if (!coworker.IsValidDescription
                        || ((coworker.DeathStyle != SimDescription.DeathType.None) && !coworker.IsPlayableGhost)
                        || !coworker.IsHuman)
                    {
                        RemoveCoworker(coworker);
                    }
                }
            }
        }

        /// <summary>
        /// First tries young adult or older Sims without an occupation from other non-special
        /// households. If none of them takes the job, it asks story progression to create a
        /// household and tries that household's adults. Returns false when both attempts fail.
        /// </summary>
        protected virtual bool AddCoworker()
        {
            Dictionary<SimDescription, bool> candidates = new Dictionary<SimDescription, bool>();
            foreach (Household household in Household.sHouseholdList)
            {
                if (!household.IsSpecialHousehold && (household != OwnerDescription.Household))
                {
                    foreach (SimDescription simDescription in household.SimDescriptions)
                    {
                        if (simDescription.YoungAdultOrAbove && (simDescription.CareerManager.Occupation == null))
                        {
                            candidates.Add(simDescription, true);
                        }
                    }
                }
            }
            if (ChooseCoworkerFromSet(candidates))
            {
                return true;
            }
            CreateHousehold createHousehold = StoryProgressionService.CreateAction(new StoryProgressionService.StoryActionCreationParams("Create Household")) as CreateHousehold;
            if ((createHousehold != null) && createHousehold.IsValid())
            {
                createHousehold.Execute();
                Household newHousehold = Household.Find(createHousehold.HouseholdId);
                if (newHousehold != null)
                {
                    candidates.Clear();
                    foreach (SimDescription simDescription in newHousehold.SimDescriptions)
                    {
                        if (simDescription.YoungAdultOrAbove)
                        {
                            candidates.Add(simDescription, true);
                        }
                    }
                    if (ChooseCoworkerFromSet(candidates))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal virtual bool ShouldConsiderAsCoworker(SimDescription candidate)
        {
            return true;
        }

        /// <summary>
        /// Passes the career location with two flags for hiring coworkers. Subclasses can change
        /// these parameters.
        /// </summary>
        protected virtual AcquireOccupationParameters OccupationParametersForCoworker()
        {
            return new AcquireOccupationParameters(CareerLoc, false, true);
        }

        /// <summary>
        /// Picks candidates at random. The first one accepted by AcquireOccupation with the
        /// coworker parameters is linked through AddCoworker. Candidates that fail
        /// AcquireOccupation are removed before the next pick.
        /// </summary>
        protected bool ChooseCoworkerFromSet(Dictionary<SimDescription, bool> candidateCoworkers)
        {
            while (candidateCoworkers.Count > 0)
            {
                List<SimDescription> candidates = new List<SimDescription>(candidateCoworkers.Keys);
                SimDescription candidate = RandomUtil.GetRandomObjectFromList<SimDescription>(candidates);
                if (ShouldConsiderAsCoworker(candidate))
                {
                    AcquireOccupationParameters parameters = OccupationParametersForCoworker();
                    if (candidate.AcquireOccupation(parameters))
                    {
                        AddCoworker(candidate);
                        return true;
                    }
                    candidateCoworkers.Remove(candidate);
                }
            }
            return false;
        }

        public static bool HaveCoworkerRelation(Sim actor, Sim target)
        {
            return HaveCoworkerRelation(actor.SimDescription, target.SimDescription);
        }

        /// <summary>
        /// Either Sim listing the other as a coworker is enough. Both Sims need an occupation.
        /// </summary>
        public static bool HaveCoworkerRelation(SimDescription actor, SimDescription target)
        {
            if ((actor.Occupation != null) && (target.Occupation != null))
            {
                if ((actor.Occupation.Coworkers != null) && actor.Occupation.Coworkers.Contains(target))
                {
                    return true;
                }
                if ((target.Occupation.Coworkers != null) && target.Occupation.Coworkers.Contains(actor))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool HaveBossRelation(Sim actor, Sim target)
        {
            return HaveBossRelation(actor.SimDescription, target.SimDescription);
        }

        /// <summary>
        /// Either Sim being the other's boss counts. Both Sims need an occupation.
        /// </summary>
        public static bool HaveBossRelation(SimDescription actor, SimDescription target)
        {
            if ((actor.Occupation != null) && (target.Occupation != null))
            {
                if (actor.Occupation.Boss == target)
                {
                    return true;
                }
                if (target.Occupation.Boss == actor)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool HaveWorkingRelation(Sim actor, Sim target)
        {
            return HaveWorkingRelation(actor.SimDescription, target.SimDescription);
        }

        public static bool HaveWorkingRelation(SimDescription actor, SimDescription target)
        {
            return HaveCoworkerRelation(actor, target) || HaveBossRelation(actor, target);
        }
        #endregion Coworkers

        #region Work Day Alarms
        /// <summary>
        /// Settles the day. It pays time off when no work was due, or sends
        /// kOccupationShouldHaveWorkedToday. It hides the job map tags and clears the day's
        /// earnings, then decides whether a fake sick day is caught and resets the sick-day flags.
        /// It sends the end-of-day event, refreshes the anniversary alarm, and pays any anniversary
        /// not skipped by a day off. mTookDayOff is cleared last because the anniversary check
        /// reads it.
        /// </summary>
        protected virtual void RegularWorkDayEndAlarmHandler()
        {
            if (!ShouldHaveWorkedToday())
            {
                PayPto();
            }
            else
            {
                EventTracker.SendEvent(new CareerEvent(EventTypeId.kOccupationShouldHaveWorkedToday, this));
            }
            MakeJobMapTagsInvisible();
            MoneyEarnedDuringWorkDay = 0;
            MoneyEarnedFromLastJob = 0;
            Sim sim = OwnerDescription.CreatedSim;
            if (mIsFakeSickDay && !mHasReceivedFakeSickDayPunishment && (sim != null))
            {
                // Example: base 0.15, plus 0.05 for an Unlucky Sim, plus 0.1 for leaving home,
                // plus 4 sick days at 0.02 gives 0.38. The sick-day part is capped at
                // kFakeSickDayCaughtChanceNumSickDaysModCap, and the total is clamped to 0 to 1
                // before the roll.
                float caughtChance = kFakeSickDayCaughtChanceBase;
                if (sim.TraitManager.HasAnyElement(kFakeSickDayGreaterChanceTraits))
                {
                    caughtChance += kFakeSickDayCaughtChanceTraitMod;
                }
                if (sim.TraitManager.HasAnyElement(kFakeSickDayLesserChanceTraits))
                {
                    caughtChance -= kFakeSickDayCaughtChanceTraitMod;
                }
                if (HasLeftHomeOnFakeSickDay)
                {
                    caughtChance += kFakeSickDayCaughtChanceLeftHomeMod;
                }
                caughtChance += MathUtils.Clamp(TimesCalledInSick * kFakeSickDayCaughtChanceNumSickDaysMod, 0f, kFakeSickDayCaughtChanceNumSickDaysModCap);
                if (RandomUtil.RandomChance01(MathUtils.Clamp(caughtChance, 0f, 1f)))
                {
                    // The notice comes from the work place, or from the boss as speech when the
                    // boss is instantiated.
                    ObjectGuid iconId = CareerLoc.Owner.ObjectId;
                    StyledNotification.NotificationStyle style = StyledNotification.NotificationStyle.kGameMessageNegative;
                    if ((Boss != null) && (Boss.CreatedSim != null))
                    {
                        iconId = Boss.CreatedSim.ObjectId;
                        style = StyledNotification.NotificationStyle.kSimTalking;
                    }
                    sim.ShowTNSIfSelectable(Localization.LocalizeString(sim.IsFemale, "Gameplay/Careers/FakeSickDay:CaughtTNS", new object[] { sim }), style, iconId, sim.ObjectId);
                    UpdatePerformanceOrExperience(kFakeSickDayCaughtPerfChange);
                }
            }
            mIsFakeSickDay = false;
            mHasLeftHomeOnFakeSickDay = false;
            mHasReceivedFakeSickDayPunishment = false;
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kOccupationEndOfWorkDay, this));
            if ((WorkAnniversary != null) && (sim != null) && sim.IsSelectable)
            {
                WorkAnniversary.CreateAlarm();
                // Anniversaries are paid only if no day off was taken today. The flag is cleared
                // first, so each anniversary pays once. Rabbit hole careers and firefighters each
                // get the notice, bonus, possible reward and event; other occupations only clear
                // the flag.
                if (WorkAnniversary.ShouldCelebrate && !mTookDayOff)
                {
                    WorkAnniversary.ShouldCelebrate = false;
                    if (GetOccupationType(mCareerGuid) == OccupationType.Rabbithole)
                    {
                        sim.ShowTNSAndPlayStingIfSelectable("sting_work_anniversary", TNSNames.WorkAnniversaryTNS, sim, sim, null, null, sim.IsFemale, sim.IsFemale, new object[] { sim, WorkAnniversary.AnniversaryCount, CareerLoc.Owner.GetLocalizedName() });
                        // Example: the third anniversary with the default bonus pays 3000.
                        sim.ModifyFunds(kWorkAnniveraryBonusPay * WorkAnniversary.AnniversaryCount);
                        CheckForReward(sim, WorkAnniversary.AnniversaryCount, false);
                        EventTracker.SendEvent(EventTypeId.kWorkAnniversary, sim);
                    }
                    else if (mCareerGuid == OccupationNames.Firefighter)
                    {
                        sim.ShowTNSAndPlayStingIfSelectable("sting_work_anniversary", TNSNames.FirefighterWorkAnniversaryTNS, sim, sim, null, null, sim.IsFemale, sim.IsFemale, new object[] { sim, WorkAnniversary.AnniversaryCount });
                        sim.ModifyFunds(kWorkAnniveraryBonusPay * WorkAnniversary.AnniversaryCount);
                        CheckForReward(sim, WorkAnniversary.AnniversaryCount, true);
                        EventTracker.SendEvent(EventTypeId.kWorkAnniversary, sim);
                    }
                }
            }
            mTookDayOff = false;
        }

        /// <summary>
        /// Rewards exist only for anniversaries 3, 5 and 7. The object is created out of the world
        /// and kept only if it fits in the inventory; otherwise it is destroyed. Rewards for
        /// non-firefighters also carry the work place name.
        /// </summary>
        private void CheckForReward(Sim s, int anniversaryCount, bool isFirefighter)
        {
            string rewardName = string.Empty;
            switch (anniversaryCount)
            {
                case 3:
                    rewardName = "AnniversaryPlaque";
                    break;
                case 5:
                    rewardName = "AnniversaryWatch";
                    break;
                case 7:
                    rewardName = "AnniversaryLlama";
                    break;
            }
            if (!string.IsNullOrEmpty(rewardName))
            {
                IAnniversarySculpture sculpture = GlobalFunctions.CreateObjectOutOfWorld(rewardName, ProductVersion.EP11) as IAnniversarySculpture;
                if (sculpture != null)
                {
                    if (s.Inventory.TryToAdd((IGameObject)sculpture))
                    {
                        sculpture.SimFirstName = s.FirstName;
                        sculpture.NumYears = anniversaryCount;
                        if (isFirefighter)
                        {
                            sculpture.IsFirefighter = true;
                            return;
                        }
                        sculpture.IsFirefighter = false;
                        sculpture.WorkPlaceName = CareerLoc.Owner.GetLocalizedName();
                        return;
                    }
                    ((IScriptObject)sculpture).Destroy();
                }
            }
        }

        /// <summary>
        /// Spends a day off if today has one, cancels yesterday's spawn alarms, and removes all
        /// jobs for a visibly pregnant owner. If start-of-day logic may run, it updates the map
        /// tags and starts job spawning as a one-shot function on the owner Sim, because that
        /// spawning sleeps between attempts.
        /// </summary>
        protected virtual void RegularWorkDayStartAlarmHandler()
        {
            UpdateDaysOff();
            RemoveJobCreationAlarms();
            if (OwnerDescription.IsVisuallyPregnant)
            {
                RemoveAllJobs();
                return;
            }
            if (ShouldAbortStartOfDayLogic)
            {
                return;
            }
            UpdateMapTagManager();
            OwnerSim.StartOneShotFunction(new Function(CreateJobsForRandomCustomers), GameObject.OneShotFunctionDisposeFlag.OnDispose);
        }

        /// <summary>
        /// Rechecked before every spawn attempt. It is false on vacation, when visibly pregnant,
        /// while travelling, in the future world unless available there, on days off, for
        /// unselectable owners, and outside work hours.
        /// </summary>
        protected virtual bool OkayToSpawnJob
        {
            get
            {
                if (GameUtils.IsOnVacation() || OwnerDescription.IsVisuallyPregnant || GameStates.IsTravelling || (GameUtils.IsFutureWorld() && !AvailableInFutureWorld))
                {
                    return false;
                }
                return !IsDayOff && IsOwnerSelectable() && IsWorkHour(SimClock.CurrentTime());
            }
        }

        /// <summary>
        /// Asks OnSetupWorkDayAlarms to also remove job creation alarms. The base implementation
        /// does nothing.
        /// </summary>
        protected void SetupWorkDayAlarms()
        {
            OnSetupWorkDayAlarms(true);
        }

        protected virtual void OnSetupWorkDayAlarms(bool removeJobCreationAlarms)
        {
        }

        public virtual string GetTextForFailureToGoToWork()
        {
            return string.Empty;
        }

        /// <summary>
        /// Removes all four work-day alarms and marks each handle invalid.
        /// </summary>
        protected void CleanUpAlarmHandles()
        {
            AlarmManager mgr = AlarmManager.Global;
            mgr.RemoveAlarm(mRegularWorkDayGoToWorkHandle);
            mRegularWorkDayGoToWorkHandle = AlarmHandle.kInvalidHandle;
            mgr.RemoveAlarm(mRegularWorkDayTwoHoursBeforeStartHandle);
            mRegularWorkDayTwoHoursBeforeStartHandle = AlarmHandle.kInvalidHandle;
            mgr.RemoveAlarm(mRegularWorkDayStartHandle);
            mRegularWorkDayStartHandle = AlarmHandle.kInvalidHandle;
            mgr.RemoveAlarm(mRegularWorkDayEndHandle);
            mRegularWorkDayEndHandle = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// Schedules the alarm two hours before StartTime on each work day. A start before 2:00
        /// moves the alarm to the evening before. Example: starting at 1 on Monday to Friday gives
        /// 23:00 on Sunday to Thursday.
        /// </summary>
        protected void SetupTwoHourBeforeStartHandle()
        {
            float alarmHour = StartTime - 2f;
            DaysOfTheWeek alarmDays;
            if (alarmHour < 0f)
            {
                List<DaysOfTheWeek> daysBefore = new List<DaysOfTheWeek>();
                foreach (DaysOfTheWeek day in ParserFunctions.ParseDayFlagFieldToDayList(DaysOfWeekToWork))
                {
                    daysBefore.Add(SimClock.DayBefore(day));
                }
                alarmDays = ParserFunctions.ParseListOfDaysToFlagEnum(daysBefore);
                alarmHour = (alarmHour + 24f) % 24f;
            }
            else
            {
                alarmDays = DaysOfWeekToWork;
            }
            mRegularWorkDayTwoHoursBeforeStartHandle = AlarmManager.Global.AddAlarmDay(alarmHour, alarmDays, new AlarmTimerCallback(RegularWorkDayTwoHourBeforeStartAlarmHandler), "Career: hour before regular starting time", AlarmType.NeverPersisted, OwnerDescription);
        }

        /// <summary>
        /// A holiday gives a paid day off and ends the handler. Otherwise, an owner who is not
        /// selectable, has carpool disabled or has no carpool gets a go-to-work alarm. A carpool
        /// owner gets the carpool notice unless sick, faking sick or in an academic career.
        /// </summary>
        protected virtual void RegularWorkDayTwoHourBeforeStartAlarmHandler()
        {
            if (TryGiveDayOffForHoliday())
            {
                return;
            }
            Sim sim = OwnerSim;
            if (sim != null)
            {
                if (!sim.IsSelectable || !mbCarpoolEnabled || !HasCarpool)
                {
                    CreateGoToWorkHandle();
                    return;
                }
                if (!mCalledInSick && !mIsFakeSickDay && !IsAcademicCareer)
                {
                    StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString("Gameplay/Objects/Vehicles/CarpoolManager:CarpoolComing", new object[] { sim }), ObjectGuid.InvalidObjectGuid, sim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                    StyledNotification.Show(format, CareerIconColored);
                }
            }
        }

        /// <summary>
        /// Probes 2.1 hours ahead, just past the start that this alarm precedes by two hours. It
        /// grants one paid day off when that moment is a work hour on a holiday.
        /// </summary>
        protected bool TryGiveDayOffForHoliday()
        {
            DateAndTime time = SimClock.CurrentTime();
            time.Ticks += SimClock.ConvertToTicks(2.1f, TimeUnit.Hours);
            if (IsWorkHour(time))
            {
                HolidayManager holidayManager = HolidayManager.Instance;
                if ((holidayManager != null) && holidayManager.IsThisDayAHoliday(time))
                {
                    TakePaidTimeOff(1);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Schedules the push to go to work AverageTimeToReachWork hours before the start. Example:
        /// a start at 9 when it is 6.5 gives 2.5 hours to the start and an alarm in 1.5 hours. At
        /// 8.5 the result is negative, so the alarm fires at once.
        /// </summary>
        protected void CreateGoToWorkHandle()
        {
            DateAndTime now = SimClock.CurrentTime();
            float hoursUntilStart = (StartTime - now.Hour + 24f) % 24f;
            float hoursUntilAlarm = hoursUntilStart - AverageTimeToReachWork;
            if (hoursUntilAlarm < 0f)
            {
                hoursUntilAlarm = 0f;
            }
            mRegularWorkDayGoToWorkHandle = AlarmManager.Global.AddAlarm(hoursUntilAlarm, TimeUnit.Hours, new AlarmTimerCallback(RegularWorkDayGoToWorkHandle), "Career: time to push go to work", AlarmType.AlwaysPersisted, OwnerDescription);
        }

        protected virtual void RegularWorkDayGoToWorkHandle()
        {
        }

        /// <summary>
        /// Asks whether a moment 0.1 hours before today's FinishTime was a work hour. Example: at
        /// 17 with FinishTime 17, it tests 16.9. IsWorkHour is false during vacation or leave, so a
        /// day off gives false.
        /// </summary>
        protected bool ShouldHaveWorkedToday()
        {
            DateAndTime time = SimClock.CurrentTime();
            float hoursSinceFinish = time.Hour - FinishTime;
            hoursSinceFinish += 0.1f;
            time.Ticks -= SimClock.ConvertToTicks(hoursSinceFinish, TimeUnit.Hours);
            return IsWorkHour(time);
        }

        /// <summary>
        /// Pays only when the owner has a household, then sends a GotPaidEvent.
        /// </summary>
        public virtual void PayOwnerSim(int amount, GotPaidEvent.PayType payType)
        {
            if (OwnerDescription.Household != null)
            {
                OwnerDescription.ModifyFunds(amount);
                EventTracker.SendEvent(new GotPaidEvent(OwnerDescription.CreatedSim, amount, payType));
            }
        }
        #endregion Work Day Alarms

        #region Outfits
        public virtual ResourceKey GetWorkOutfitForToday(CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            return ResourceKey.kInvalidResourceKey;
        }

        public virtual bool TryGetUniformForCurrentLevel(out SimOutfit uniform)
        {
            return TryGetUniformForCurrentLevel(OwnerDescription.Age, OwnerDescription.Gender, out uniform);
        }

        public virtual bool TryGetUniformForCurrentLevel(CASAgeGenderFlags age, CASAgeGenderFlags gender, out SimOutfit uniform)
        {
            uniform = null;
            return false;
        }

        public virtual void AddAnyUniformsForCurrentLevelToWardrobe()
        {
        }

        protected void RemoveAllExcessOccupationOutfits()
        {
            ResourceKey currentOutfitKey = (OwnerSim != null) ? CASUtils.GetOutfitInGameObject(OwnerSim.ObjectId) : ResourceKey.kInvalidResourceKey;
            ArrayList outfits = OwnerDescription.GetOutfits(OutfitCategories.Career);
            // Walks backwards so removals do not shift indexes still to be visited; the outfit
            // currently worn is kept, or the first when none is: an age-up needs one Career outfit.
            for (int i = outfits.Count - 1; i >= 0; i--)
            {
                SimOutfit outfit = outfits[i] as SimOutfit;
                if (outfit.Key != currentOutfitKey && outfits.Count > 1)
                {
                    OwnerDescription.RemoveOutfit(OutfitCategories.Career, i, true);
                }
            }
        }

        /// <summary>
        /// Adds a uniform only when the owner has no career outfit at all.
        /// </summary>
        public virtual void EnsureSimHasOccupationOutfit()
        {
            if (OwnerDescription.GetOutfitCount(OutfitCategories.Career) == 0)
            {
                SetOccupationOutfitForCurrentLevel();
            }
        }

        protected void SetOccupationOutfitForCurrentLevel()
        {
            SimOutfit uniform;
            if (TryGetUniformForCurrentLevel(out uniform))
            {
                ApplyOccupationUniform(uniform);
            }
            AddAnyUniformsForCurrentLevelToWardrobe();
        }

        /// <summary>
        /// Merges the uniform into the first everyday outfit and makes the result career slot 0.
        /// Nothing changes for a missing or invalid uniform, when clothes changes are disallowed,
        /// or when merging changes nothing. A worn slot 0 outfit is kept in backupOutfit rather
        /// than dropped, and an older backup is uncached unless it is the one being worn.
        /// </summary>
        protected void ApplyOccupationUniform(SimOutfit uniform)
        {
            if ((uniform == null)
                || !uniform.IsValid
                || OwnerDescription.OccultManager.DisallowClothesChange()
                || ((OwnerSim != null) && (OwnerSim.BuffManager != null) && OwnerSim.BuffManager.DisallowClothesChange()))
            {
                return;
            }
            SimOutfit newOutfit;
            ResourceKey currentOutfitKey = (OwnerSim != null) ? CASUtils.GetOutfitInGameObject(OwnerSim.ObjectId) : ResourceKey.kInvalidResourceKey;
            SimOutfit everydayOutfit = OwnerDescription.GetOutfit(OutfitCategories.Everyday, 0);
            bool applied = OutfitUtils.TryApplyUniformToOutfit(everydayOutfit, uniform, OwnerDescription, "Occupation.TryApplyUniformToOutfit", out newOutfit);
            if ((everydayOutfit.Key == newOutfit.Key) || !applied)
            {
                return;
            }
            if ((backupOutfit != null) && (backupOutfit.Key != currentOutfitKey))
            {
                backupOutfit.Uncache();
            }
            if ((OwnerDescription.GetOutfit(OutfitCategories.Career, 0) != newOutfit) && (newOutfit.Key != currentOutfitKey))
            {
                if (OwnerDescription.GetOutfits(OutfitCategories.Career).Count > 0)
                {
                    if (OwnerDescription.GetOutfit(OutfitCategories.Career, 0).Key == currentOutfitKey)
                    {
                        backupOutfit = OwnerDescription.GetOutfit(OutfitCategories.Career, 0);
                        OwnerDescription.RemoveOutfit(OutfitCategories.Career, 0, false);
                    }
                    else
                    {
                        OwnerDescription.RemoveOutfit(OutfitCategories.Career, 0, true);
                    }
                }
                OwnerDescription.AddOutfit(newOutfit, OutfitCategories.Career, true);
            }
        }

        /// <summary>
        /// Sets the fun change on the owner's current interaction. Workaholics get funPerHour,
        /// floored at 0. Others get the stronger of decay and funPerHour when both are positive or
        /// both negative, and otherwise funPerHour. Example: decay 2 with 5 gives 5, decay -3 with
        /// -1 gives -3, and decay 2 with -4 gives -4.
        /// </summary>
        public void UpdateFunMotiveAtWork()
        {
            Sim sim = OwnerDescription.CreatedSim;
            if ((sim != null) && (sim.CurrentInteraction != null))
            {
                bool isEnabled = true;
                MotiveDelta funMotiveDelta = null;
                // Subclasses can remove an earlier delta here and pass on its enabled state, which
                // the new delta then takes.
                ClearPriorFunMotiveDelta(ref funMotiveDelta, ref isEnabled);
                float funPerHour;
                if (this is School)
                {
                    funPerHour = OwnerDescription.CareerManager.School.FunPerHourWhileWorking;
                }
                else
                {
                    Career career = OwnerDescription.CareerManager.Occupation as Career;
                    funPerHour = (career != null) ? career.FunPerHourWhileWorking : 0f;
                }
                if (OwnerDescription.TraitManager.HasElement(TraitNames.Workaholic))
                {
                    funMotiveDelta = sim.CurrentInteraction.AddMotiveDelta(CommodityKind.Fun, Math.Max(0f, funPerHour), true, true);
                }
                else
                {
                    Motive funMotive = sim.Motives.GetMotive(CommodityKind.Fun);
                    if (funMotive != null)
                    {
                        float decay = funMotive.Decay;
                        if ((decay > 0f) && (funPerHour >= 0f))
                        {
                            funMotiveDelta = sim.CurrentInteraction.AddMotiveDelta(CommodityKind.Fun, Math.Max(decay, funPerHour), true, true);
                        }
                        else if ((decay < 0f) && (funPerHour <= 0f))
                        {
                            funMotiveDelta = sim.CurrentInteraction.AddMotiveDelta(CommodityKind.Fun, Math.Min(decay, funPerHour), true, true);
                        }
                        else
                        {
                            funMotiveDelta = sim.CurrentInteraction.AddMotiveDelta(CommodityKind.Fun, funPerHour, true, true);
                        }
                    }
                }
                if (funMotiveDelta != null)
                {
                    funMotiveDelta.Enabled = isEnabled;
                    SetFunMotiveDelta(ref funMotiveDelta);
                }
            }
        }

        protected virtual void ClearPriorFunMotiveDelta(ref MotiveDelta funMotiveDelta, ref bool isEnabled)
        {
        }

        protected virtual void SetFunMotiveDelta(ref MotiveDelta funMotiveDelta)
        {
        }
        #endregion Outfits

        #region Job Changes
        public virtual bool AssignOccupation(Occupation occupation)
        {
            CareerManager careerManager = OwnerDescription.CareerManager;
            return careerManager.AssignJob(occupation);
        }

        public virtual void OnAcquireOccupation(Sim sim)
        {
        }

        public virtual void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
        {
            RegisterForTaskEvents();
        }

        public virtual void JumpStartJob(AcquireOccupationParameters jobParameters)
        {
        }

        public virtual string GetNewOccupationTnsText()
        {
            return null;
        }

        public virtual bool OnRejoiningQuitCareer()
        {
            return true;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so reference fields such as Coworkers and mJobs
        /// are shared with the source.
        /// </summary>
        public virtual Occupation CloneCareerAtNewStartingLevel()
        {
            return MemberwiseClone() as Occupation;
        }

        /// <summary>
        /// Only occupations whose GUID GetOccupationType classifies can be quit.
        /// </summary>
        public virtual bool CanQuit()
        {
            OccupationType type = GetOccupationType(mCareerGuid);
            return (type == OccupationType.ActiveCareer) || (type == OccupationType.Rabbithole) || (type == OccupationType.SkillProfessions);
        }

        /// <summary>
        /// Runs the virtual LeaveJob with a notice, then sends the quit and data-changed events.
        /// </summary>
        public void LeaveJob(Career.LeaveJobReason reason)
        {
            LeaveJob(true, reason);
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kCareerQuitJob, this));
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kCareerDataChanged, this));
        }

        /// <summary>
        /// The base implementation only shows the quit notice, skipped for graduation, and plays
        /// the fail sting when fired. Both happen only for a selectable owner.
        /// </summary>
        public virtual void LeaveJob(bool showTNS, Career.LeaveJobReason reason)
        {
            if (ShouldShowNotification())
            {
                if (showTNS && (reason != Career.LeaveJobReason.kGraduated))
                {
                    ShowOccupationTNS(Localization.LocalizeString(OwnerDescription.CreatedSim.IsFemale, "Gameplay/Careers/Career:QuitJob", new object[] { OwnerDescription }));
                }
                if (reason == Career.LeaveJobReason.kFired)
                {
                    Audio.StartSound("sting_career_fail");
                }
            }
        }

        /// <summary>
        /// Tears the occupation down in this order: resets the multiplier and days off, removes the
        /// work alarms and extra outfits, unassigns the occupation, leaves the current job and
        /// removes all jobs. It then stamps the leaving date, drops the task listener, updates the
        /// UI and sends the events. Last, it removes the anniversary alarm, and a retirement starts
        /// the celebration.
        /// </summary>
        protected virtual void LeaveJobNow(Career.LeaveJobReason reason)
        {
            SetObjectPerformanceOrXpMultiplier = 1f;
            mDaysOff = 0;
            mUnpaidDaysOff = 0;
            CleanUpAlarmHandles();
            RemoveAllExcessOccupationOutfits();
            AssignOccupation(null);
            if (CurrentJob != null)
            {
                CurrentJob.LeaveJob(reason);
            }
            RemoveAllJobs();
            mDateLeftOccupation = SimClock.CurrentTime();
            EventTracker.RemoveListener(mTaskEventListener);
            mTaskEventListener = null;
            CareerManager careerManager = OwnerDescription.CareerManager;
            // The UI is refreshed only after the jobs and listener are gone, so it shows the
            // emptied state.
            careerManager.UpdateCareerUI();
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kEventCareerChanged, this));
            EventTracker.SendEvent(new LeftJobEvent(this, reason));
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kCareerDataChanged, this));
            if (WorkAnniversary != null)
            {
                AlarmManager.Global.RemoveAlarm(WorkAnniversary.AnniversaryAlarm);
                WorkAnniversary = null;
            }
            if (reason == Career.LeaveJobReason.kRetired)
            {
                TriggerRetirementCelebration();
            }
        }

        public virtual void PromoteSim()
        {
        }

        public virtual void DemoteSim()
        {
        }

        public virtual void FireSim(bool FromDemandRaise)
        {
        }

        public virtual void DoTransferOfOccupation(SimDescription owner, string branch, int level)
        {
        }

        public virtual bool CanSimTransferToThisOccupation(int level, string branchName)
        {
            return false;
        }
        #endregion Job Changes

        #region Time Off
        /// <summary>
        /// Adds paid days and clears any pending unpaid days. Values of 0 or less are ignored.
        /// </summary>
        public void TakePaidTimeOff(int daysOff)
        {
            if (daysOff > 0)
            {
                mDaysOff += daysOff;
                mUnpaidDaysOff = 0;
                SetHoursUntilWork();
                Sim sim = OwnerSim;
                if (sim != null)
                {
                    EventTracker.SendEvent(EventTypeId.kOccupationTookPaidTimeOff, sim);
                }
            }
        }

        protected virtual int GetPayForPto()
        {
            return 0;
        }

        /// <summary>
        /// Pays at most once per paid day off, using the flag set by UpdateDaysOff. mCalledInSick
        /// selects the sick-day wording and is cleared even when nothing is paid.
        /// </summary>
        protected void PayPto()
        {
            if (mPaySimForTimeOff)
            {
                mPaySimForTimeOff = false;
                int pay = GetPayForPto();
                if (pay > 0)
                {
                    PayOwnerSim(pay, GotPaidEvent.PayType.kCareerVacationPay);
                    EventTracker.SendEvent(new GotPaidEvent(OwnerDescription.CreatedSim, pay, GotPaidEvent.PayType.kCareerVacationPay));
                    if (ShouldShowNotification())
                    {
                        if (mCalledInSick)
                        {
                            ShowOccupationTNS(Career.LocalizeCareerString(OwnerDescription.IsFemale, "PtoPaySick", new object[] { OwnerDescription.CreatedSim, pay }));
                        }
                        else
                        {
                            ShowOccupationTNS(Career.LocalizeCareerString(OwnerDescription.IsFemale, "PtoPay", new object[] { OwnerDescription.CreatedSim, pay }));
                        }
                    }
                }
            }
            mCalledInSick = false;
        }

        public int PaidDaysOff
        {
            get
            {
                return mDaysOff;
            }
        }

        /// <summary>
        /// Counts pending days and also today's spent day off, through mTookDayOff.
        /// </summary>
        public bool HasVacationOrLeave
        {
            get
            {
                return (mDaysOff > 0) || (mUnpaidDaysOff > 0) || mTookDayOff;
            }
        }

        public bool HasUnpaidDaysOff
        {
            get
            {
                return mUnpaidDaysOff > 0;
            }
        }

        public virtual bool IsEligibleForUnpaidTimeOff
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Requires eligibility, no pending unpaid days, and that the cooldown set by
        /// TakeUnpaidTimeOff has passed.
        /// </summary>
        public bool CanRequestUnpaidTimeOffNow()
        {
            if (IsEligibleForUnpaidTimeOff && !HasUnpaidDaysOff)
            {
                DateAndTime now = SimClock.CurrentTime();
                if (now > mUnpaidTimeOffCooldownTimeStamp)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works only when no unpaid days are pending. The cooldown runs from the request time, so
        /// a cooldownHours of 72 blocks new requests for three days.
        /// </summary>
        public void TakeUnpaidTimeOff(int daysOff, int cooldownHours)
        {
            if ((daysOff > 0) && (mUnpaidDaysOff == 0))
            {
                mUnpaidDaysOff = daysOff;
                mUnpaidTimeOffCooldownTimeStamp = SimClock.CurrentTime();
                mUnpaidTimeOffCooldownTimeStamp.Ticks += SimClock.ConvertToTicks(cooldownHours, TimeUnit.Hours);
                Sim sim = OwnerSim;
                if (sim != null)
                {
                    EventTracker.SendEvent(EventTypeId.kOccupationTookUnpaidTimeOff, sim);
                }
            }
        }

        /// <summary>
        /// Adds unpaid days until the next shift is more than hours away. Each added day makes
        /// DaysUntilWork skip one more work day. With no work days, DaysUntilWork stays 0 and
        /// HoursUntilWork never passes 24, so the loop would not end; that is why this case returns
        /// first.
        /// </summary>
        public void EnsureVacationDays(float hours)
        {
            if (DaysOfWeekToWork == 0)
            {
                return;
            }
            bool addedDays = false;
            while (HoursUntilWork <= hours)
            {
                mUnpaidDaysOff++;
                SetHoursUntilWork();
                addedDays = true;
            }
            if (addedDays)
            {
                Sim sim = OwnerSim;
                if (sim != null)
                {
                    EventTracker.SendEvent(EventTypeId.kOccupationTookUnpaidTimeOff, sim);
                }
            }
        }

        /// <summary>
        /// Runs at each day start. On a work day, one paid day is spent first and flags pay. Only
        /// when no paid days are left is an unpaid day spent. Either case sets mTookDayOff for the
        /// rest of the day.
        /// </summary>
        protected void UpdateDaysOff()
        {
            mTookDayOff = false;
            mPaySimForTimeOff = false;
            if (IsWorkDay)
            {
                if (mDaysOff > 0)
                {
                    mDaysOff--;
                    mTookDayOff = true;
                    mPaySimForTimeOff = true;
                    return;
                }
                if (mUnpaidDaysOff > 0)
                {
                    mUnpaidDaysOff--;
                    mTookDayOff = true;
                }
            }
        }
        #endregion Time Off

        #region Retirement
        public virtual string RetirementText
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// DaysOfTheWeek.All counts as 7. Otherwise the set bits are counted, so Monday and Friday
        /// give 2.
        /// </summary>
        public int PensionPayDaysInAWeek()
        {
            if (PensionPayDays != DaysOfTheWeek.All)
            {
                return MathUtils.CountBits((uint)PensionPayDays);
            }
            return 7;
        }

        /// <summary>
        /// Shows the pension notice to a selectable owner, then pays and sends a GotPaidEvent.
        /// OwnerSim.ObjectId is read only inside the notice branch, where the Sim is known to
        /// exist.
        /// </summary>
        public void RetirementAlarmCallback()
        {
            int pension = PensionAmount();
            Sim sim = OwnerSim;
            if (ShouldShowNotification())
            {
                string text = Localization.LocalizeString(OwnerDescription.IsFemale, "Gameplay/Careers/Career:RetirementPension", new object[] { OwnerDescription, pension });
                StyledNotification.Format format = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, sim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                StyledNotification.Show(format, OwnerDescription.CareerManager.RetiredCareer.CareerIconColored);
            }
            PayOwnerSim(pension, GotPaidEvent.PayType.kCareerRetirementPay);
            EventTracker.SendEvent(new GotPaidEvent(sim, pension, GotPaidEvent.PayType.kCareerRetirementPay));
        }

        /// <summary>
        /// The age rule is: started before elder and now elder. The SimBot rule is: IsFrankenstein
        /// with enough days since hiring. Either rule also needs a rabbit hole or active career.
        /// </summary>
        public virtual bool CanRetire()
        {
            if (((mAgeWhenJobFirstStarted != CASAgeGenderFlags.Elder) && (OwnerDescription.Age == CASAgeGenderFlags.Elder))
                || (OwnerDescription.IsFrankenstein && (SimClock.ElapsedTime(TimeUnit.Days, mDateHired) >= kSimBotMinDaysOnJobForRetirement)))
            {
                OccupationType type = GetOccupationType(mCareerGuid);
                if ((type == OccupationType.Rabbithole) || (type == OccupationType.ActiveCareer))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks for confirmation only when the owner is selectable. Without a selectable owner it
        /// retires straight away.
        /// </summary>
        public bool Retire()
        {
            if (CanRetire())
            {
                if (!ShouldShowNotification() || DisplayRetirementUI(OwnerDescription.CreatedSim))
                {
                    RetireNoConfirmation();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Records this as the retired career. When pension days are set, it adds an alarm at 12:00
        /// on those days. It then leaves the job without a notice.
        /// </summary>
        public void RetireNoConfirmation()
        {
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kCareerRetired, this));
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kCareerDataChanged, this));
            OwnerDescription.CareerManager.RetiredCareer = this;
            if (PensionPayDays != 0)
            {
                OwnerDescription.CareerManager.RetirementPensionAlarm = AlarmManager.Global.AddAlarmDay(12f, PensionPayDays, new AlarmTimerCallback(RetirementAlarmCallback), "Retirement Pension Alarm", AlarmType.NeverPersisted, OwnerDescription);
            }
            LeaveJob(false, Career.LeaveJobReason.kRetired);
        }

        /// <summary>
        /// The celebration runs only for a selectable owner. Its start callback adds confetti and
        /// the sting for the owner alone.
        /// </summary>
        private void TriggerRetirementCelebration()
        {
            if (IsOwnerSelectable())
            {
                new Sim.Celebrate.Event(OwnerSim, kRetirementCelebrationOwnerSimTuning, kRetirementCelebrationWitnessTuning, kRetirementCelebrationBroadcasterParams, OnRetirementCelebrationStarted);
            }
        }

        private void OnRetirementCelebrationStarted(Sim s, float x)
        {
            if (s == OwnerSim)
            {
                VisualEffect.FireOneShotEffect("ep2PartyConfettiRetire", s, Sim.FXJoints.Head, VisualEffect.TransitionType.SoftTransition);
                s.Play3dStingIfSelectable(RetirementStingName);
            }
        }

        public bool ShouldShowNotification()
        {
            Sim sim = OwnerSim;
            return (sim != null) && sim.IsSelectable;
        }

        public void ShowOccupationTNS(string displayText)
        {
            if (ShouldShowNotification())
            {
                ShowOccupationTNS(displayText, OwnerDescription.CreatedSim, this is School, true);
            }
        }

        public void ShowOccupationTNS(string displayText, bool showSecondIcon)
        {
            if (ShouldShowNotification())
            {
                ShowOccupationTNS(displayText, OwnerDescription.CreatedSim, this is School, showSecondIcon);
            }
        }

        /// <summary>
        /// Without retirement text there is no dialog and the answer is false, so Retire does
        /// nothing for such occupations when the owner is selectable.
        /// </summary>
        private bool DisplayRetirementUI(Sim sim)
        {
            int pension = PensionAmount();
            string retirementText = RetirementText;
            if (!string.IsNullOrEmpty(retirementText))
            {
                string text = Localization.LocalizeString(sim.IsFemale, retirementText, new object[] { sim, pension });
                return ShowYesNoCareerOptionDialog(text);
            }
            return false;
        }
        #endregion Retirement

        #region Carpool
        public virtual float CarpoolPickUpTimeToWork
        {
            get
            {
                return -1f;
            }
        }

        public virtual float CarpoolPickUpTimeDropAtWork
        {
            get
            {
                return -1f;
            }
        }

        public virtual float CarpoolPickUpTimeToHome
        {
            get
            {
                return -1f;
            }
        }

        public virtual CarNpcManager.NpcCars CarpoolType
        {
            get
            {
                return CarNpcManager.NpcCars.Taxi;
            }
        }

        public virtual Lot CarpoolLotEndLocation
        {
            get
            {
                return null;
            }
        }

        public virtual bool HasCarpool
        {
            get
            {
                return false;
            }
        }

        protected virtual bool AllowToTakeHome()
        {
            return false;
        }

        public bool CarpoolEnabled
        {
            get
            {
                return mbCarpoolEnabled;
            }
        }

        protected virtual string GetCarpoolInteractionKey()
        {
            return kCarpoolInteractionName;
        }

        protected virtual string GetTakeHomeCarpoolInteractionKey()
        {
            return kGoHomeInteractionName;
        }
        #endregion Carpool

        #region Delegates

        protected virtual Sims3.Gameplay.Objects.Vehicles.OnArrivedDelegate GetWorkDelegate()
        {
            return null;
        }
        protected virtual Sims3.Gameplay.Objects.Vehicles.RiderListDelegate GetRiderDelegate()
        {
            return new Sims3.Gameplay.Objects.Vehicles.RiderListDelegate(this.GetWorkersForPickup);
        }
        protected virtual Sims3.Gameplay.Objects.Vehicles.RiderListDelegate GetTakeHomeDelegate()
        {
            return new Sims3.Gameplay.Objects.Vehicles.RiderListDelegate(this.GetWorkersForTakeHome);
        }
        protected virtual Sims3.Gameplay.Objects.Vehicles.OnArrivedDelegate GetOnArrivedDelegate()
        {
            return new Sims3.Gameplay.Objects.Vehicles.OnArrivedDelegate(this.SendSimHome);
        }
        #endregion

        #region Carpool Scheduling
        public void RescheduleCarpool()
        {
            ScheduleCarpool(true);
        }

        public virtual bool AllowScheduleCarpool()
        {
            return false;
        }

        /// <summary>
        /// Replaces both carpools for a selectable owner that has a home lot, permission and an end
        /// lot. Existing carpools are removed first, and a pickup time of -1 stops there. The ride
        /// home drops off one hour after its pickup, and both rides run on DaysOfWeekToWork.
        /// </summary>
        public virtual void ScheduleCarpool(bool bReschedule)
        {
            Sim sim = OwnerDescription.CreatedSim;
            Lot endLot = CarpoolLotEndLocation;
            if ((sim != null) && sim.IsSelectable && (sim.LotHome != null) && AllowScheduleCarpool() && (endLot != null))
            {
                if (mPickUpCarpool != null)
                {
                    CarpoolManager.Singleton.RemoveCarpool(mPickUpCarpool, this);
                }
                if (mTakeHomeCarpool != null)
                {
                    CarpoolManager.Singleton.RemoveCarpool(mTakeHomeCarpool, this);
                }
                if (CarpoolPickUpTimeToWork == -1f)
                {
                    return;
                }
                CarpoolManager.CarpoolTuning toWorkTuning = new CarpoolManager.CarpoolTuning();
                toWorkTuning.TimeOfPickUp = CarpoolPickUpTimeToWork;
                toWorkTuning.TimeOfDropOff = CarpoolPickUpTimeDropAtWork;
                mPickUpCarpool = CarpoolManager.Singleton.ScheduleCarpool(CarpoolType, DaysOfWeekToWork, GetRiderDelegate(), toWorkTuning, sim.LotHome, endLot, GetWorkDelegate(), GetCarpoolInteractionKey());
                CarpoolManager.CarpoolTuning toHomeTuning = new CarpoolManager.CarpoolTuning();
                toHomeTuning.TimeOfPickUp = CarpoolPickUpTimeToHome;
                toHomeTuning.TimeOfDropOff = toHomeTuning.TimeOfPickUp + 1f;
                mTakeHomeCarpool = CarpoolManager.Singleton.ScheduleCarpool(CarpoolType, DaysOfWeekToWork, GetTakeHomeDelegate(), toHomeTuning, endLot, sim.LotHome, GetOnArrivedDelegate(), GetTakeHomeCarpoolInteractionKey());
                mbCarpoolEnabled = true;
            }
        }

        /// <summary>
        /// Schedules both rides every day, starting from now: pickup in half an hour, drop-off an
        /// hour after that, and the ride home five hours after pickup. Setting mIsSpecialWorkTime
        /// lets IsAllowedToWork pass regardless of the schedule.
        /// </summary>
        public bool ScheduleCarpoolDebug()
        {
            Sim sim = OwnerSim;
            if ((sim != null) && sim.IsSelectable && (sim.LotHome != null) && AllowScheduleCarpool())
            {
                if (mPickUpCarpool != null)
                {
                    CarpoolManager.Singleton.RemoveCarpool(mPickUpCarpool, this);
                }
                if (mTakeHomeCarpool != null)
                {
                    CarpoolManager.Singleton.RemoveCarpool(mTakeHomeCarpool, this);
                }
                DaysOfTheWeek days = DaysOfTheWeek.All;
                Lot workLot = CareerLoc.Owner.RabbitHoleProxy.LotCurrent;
                CarpoolManager.CarpoolTuning toWorkTuning = new CarpoolManager.CarpoolTuning();
                toWorkTuning.TimeOfPickUp = SimClock.CurrentTime().Hour + 0.5f;
                toWorkTuning.TimeOfDropOff = SimClock.CurrentTime().Hour + 0.5f + 1f;
                mPickUpCarpool = CarpoolManager.Singleton.ScheduleCarpool(CarpoolType, days, GetRiderDelegate(), toWorkTuning, sim.LotHome, workLot, GetWorkDelegate(), GetCarpoolInteractionKey());
                CarpoolManager.CarpoolTuning toHomeTuning = new CarpoolManager.CarpoolTuning();
                toHomeTuning.TimeOfPickUp = toWorkTuning.TimeOfPickUp + 5f;
                toHomeTuning.TimeOfDropOff = toHomeTuning.TimeOfPickUp + 1f;
                mTakeHomeCarpool = CarpoolManager.Singleton.ScheduleCarpool(CarpoolType, days, GetTakeHomeDelegate(), toHomeTuning, CareerLoc.Owner.RabbitHoleProxy.LotCurrent, sim.LotHome, GetOnArrivedDelegate(), GetTakeHomeCarpoolInteractionKey());
                mIsSpecialWorkTime = true;
                mbCarpoolEnabled = true;
            }
            return mbCarpoolEnabled;
        }

        /// <summary>
        /// Removes both carpools from the manager when it exists, and always clears both fields.
        /// </summary>
        public virtual void RemoveCarpool()
        {
            if (mPickUpCarpool != null)
            {
                if (CarpoolManager.Singleton != null)
                {
                    CarpoolManager.Singleton.RemoveCarpool(mPickUpCarpool, this);
                }
                mPickUpCarpool = null;
            }
            if (mTakeHomeCarpool != null)
            {
                if (CarpoolManager.Singleton != null)
                {
                    CarpoolManager.Singleton.RemoveCarpool(mTakeHomeCarpool, this);
                }
                mTakeHomeCarpool = null;
            }
        }

        /// <summary>
        /// Rides to work are shared. A household member joins when on the start lot (if that is
        /// checked), allowed to work now, and not working from home, and is either the owner or on
        /// the same pickup carpool record.
        /// </summary>
        protected virtual List<Sim> GetWorkersForPickup(Lot startLot, Lot destLot, bool bCheckCurrentLot)
        {
            List<Sim> workers = new List<Sim>();
            Sim activeActor = Sim.ActiveActor;
            Sim owner = OwnerSim;
            if ((activeActor != null) && (activeActor.Household != null) && (owner != null))
            {
                foreach (Sim sim in activeActor.Household.Sims)
                {
                    Occupation occupation = sim.Occupation;
                    if ((occupation != null)
                        && ((sim.LotCurrent == startLot) || !bCheckCurrentLot)
                        && occupation.IsAllowedToWork()
                        && !occupation.WorkingFromHome)
                    {
                        if ((sim == owner) || (occupation.PickUpCarpool == mPickUpCarpool))
                        {
                            workers.Add(sim);
                        }
                    }
                }
            }
            return workers;
        }

        /// <summary>
        /// Takes home household members who are on this ride home and on the start lot when that is
        /// checked. Sims with a stay-late opportunity are skipped. Sims carrying a vehicle other
        /// than a boat are queued to drive home instead of riding.
        /// </summary>
        private List<Sim> GetWorkersForTakeHome(Lot startLot, Lot destLot, bool bCheckCurrentLot)
        {
            List<Sim> workers = new List<Sim>();
            Sim activeActor = Sim.ActiveActor;
            if ((activeActor != null) && (activeActor.Household != null))
            {
                foreach (Sim sim in activeActor.Household.Sims)
                {
                    Occupation occupation = sim.Occupation;
                    if ((occupation == null)
                        || !occupation.AllowToTakeHome()
                        || (occupation.TakeHomeCarpool != mTakeHomeCarpool)
                        || ((sim.LotCurrent != startLot) && bCheckCurrentLot)
                        || (sim.OpportunityManager == null))
                    {
                        continue;
                    }
                    Opportunity careerOpportunity = sim.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Career);
                    if ((careerOpportunity != null) && (careerOpportunity is IStayLateOpportunity))
                    {
                        continue;
                    }
                    IOwnableVehicle vehicle = sim.Inventory.Find<IOwnableVehicle>(delegate(IGameObject obj, object data)
                    {
                        return !(obj is BoatOwnable);
                    });
                    if (vehicle == null)
                    {
                        workers.Add(sim);
                    }
                    else if (!sim.InteractionQueue.HasInteractionOfType(GoHome.Singleton))
                    {
                        sim.InteractionQueue.AddAfterCheckingForDuplicates(CarOwnable.GoHome.Singleton.CreateInstance(vehicle, sim, sim.InheritedPriority(), false, true));
                    }
                }
            }
            return workers;
        }

        /// <summary>
        /// Queues GoHome to run next, marked as must-run. Returns true without adding when a GoHome
        /// is already queued.
        /// </summary>
        protected bool SendSimHome(Sim sim, Lot lot, bool bFromOnEntered)
        {
            if (!sim.InteractionQueue.HasInteractionOfType(GoHome.Singleton))
            {
                InteractionInstance goHome = GoHome.Singleton.CreateInstance(lot, sim, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), false, true);
                goHome.MustRun = true;
                return sim.InteractionQueue.AddNext(goHome);
            }
            return true;
        }

        public virtual InteractionInstance GetInteractionToTakeSimToWork()
        {
            return null;
        }

        public virtual bool CanTeleportToWork()
        {
            return false;
        }

        /// <summary>
        /// Attaches this occupation's rider and arrival delegates to an existing carpool record,
        /// using the pickup pair or the take-home pair.
        /// </summary>
        public void FixupCarpoolDelegates(CarpoolManager.CarpoolData info, bool bForPickup)
        {
            if (info != null)
            {
                if (bForPickup)
                {
                    info.SetDelegates(GetRiderDelegate(), GetWorkDelegate());
                    return;
                }
                info.SetDelegates(GetTakeHomeDelegate(), GetOnArrivedDelegate());
            }
        }
        #endregion Carpool Scheduling

        #region Level Progression
        /// <summary>
        /// Plays promotion reactions for an instantiated owner: topics, a reset of the ambitious
        /// anxiety alarm, cheers and trait buffs, and random chances for crying. The raise event is
        /// sent only when OvermaxLevel is 0 or less.
        /// </summary>
        protected void OnLevelProgression()
        {
            Sim sim = OwnerDescription.CreatedSim;
            if (sim != null)
            {
                ActiveTopic.AddToSim(sim, "Announce Promotion");
                if (Boss != null)
                {
                    ActiveTopic.AddToSim(sim, "Thank For Promotion", Boss);
                }
                if (sim.AmbitiousToAdvanceHandle != AlarmHandle.kInvalidHandle)
                {
                    sim.SetNewAlarmTime(sim.AmbitiousToAdvanceHandle, TraitTuning.AmbitiousTraitAnxietyDays, TimeUnit.Days);
                    sim.BuffManager.RemoveElement(BuffNames.AnxiousToAdvance);
                }
                if (sim.HasTrait(TraitNames.Ambitious))
                {
                    sim.PlayReaction(ReactionTypes.Cheer, ReactionSpeed.AfterInteraction);
                }
                sim.PlayReaction(ReactionTypes.PumpFist, ReactionSpeed.AfterInteraction, new Sim.PlayReactionCallback(ReactionInteraction.PositiveReactionCallback), null);
                if (sim.HasTrait(TraitNames.Excitable))
                {
                    sim.BuffManager.AddElement(BuffNames.Excited, Origin.FromPromotion);
                }
                if (sim.HasTrait(TraitNames.Loser))
                {
                    sim.BuffManager.AddElement(BuffNames.Winner, Origin.FromPromotion);
                }
                if (sim.HasTrait(TraitNames.OverEmotional) && RandomUtil.RandomChance01(Career.kOverEmotionalSimChanceToCryOnPromotion))
                {
                    sim.PlayReaction(ReactionTypes.JoyousCrying, ReactionSpeed.AfterInteraction);
                }
                if (sim.HasTrait(TraitNames.Dramatic) && RandomUtil.RandomChance01(TraitTuning.DramaticChanceToCryOnLevelUp))
                {
                    sim.PlayReaction(ReactionTypes.JoyousCrying, ReactionSpeed.AfterInteraction);
                }
            }
            if (OvermaxLevel <= 0)
            {
                EventTracker.SendEvent(new CareerEvent(EventTypeId.kCareerGotRaise, this));
            }
        }
        #endregion Level Progression

        #region Shared Functions
        /// <summary>
        /// Cancels all pending reveal alarms for spawned jobs and forgets them.
        /// </summary>
        protected virtual void RemoveJobCreationAlarms()
        {
            AlarmManager mgr = AlarmManager.Global;

            if (this.mSpawnRandomJobs != null)
            {
                foreach (AlarmHandle alarm in this.mSpawnRandomJobs)
                {
                    mgr.RemoveAlarm(alarm);
                }
                this.mSpawnRandomJobs = null;
            }
        }

        /// <summary>
        /// Registers inappropriate-action listeners when a job location is first set, and removes
        /// them when it is cleared. On a real change, the old job's cooldown record is marked
        /// finished and its intro notice unregistered before the switch. Then the new job is marked
        /// in progress and registered.
        /// </summary>
        public void SetCurrentJobLocation(Lot lot)
        {
            if ((this.mCurrentJobLocation != null) && (lot == null))
            {
                this.UnregisterInappropriateActionEventListeners();
            }
            else if ((this.mCurrentJobLocation == null) && (lot != null))
            {
                this.RegisterInappropriateActionEventListeners();
            }
            if (this.mCurrentJobLocation != lot)
            {
                Occupation.MarkJobForCooldown(CurrentJob, false);
                if (CurrentJob != null)
                {
                    CurrentJob.UnregisterForIntroductionTNS();
                }
                this.mCurrentJobLocation = lot;
                if (CurrentJob != null)
                {
                    CurrentJob.RegisterForIntroductionTNS();
                }
                Occupation.MarkJobForCooldown(CurrentJob, true);
                if (this.OwnerSim != null)
                {
                    this.OwnerSim.CareerManager.UpdateJobTrackerUI();
                }
            }
        }


        /// <summary>
        /// Removes any record equal to this one before adding it, so a matching record is replaced
        /// rather than repeated.
        /// </summary>
        private static void MarkJobForCooldown(Job job, bool inProgress)
        {
            if (job != null)
            {
                JobCooldownRecord record = new JobCooldownRecord(job, inProgress);
                Occupation.sJobCooldownList.Remove(record);
                Occupation.sJobCooldownList.Add(record);
            }
        }

        /// <summary>
        /// Dates the record at the given time. TryCreateJobForCustomer passes the job's start time,
        /// which may lie ahead.
        /// </summary>
        private static void MarkJobForCooldown(Job job, DateAndTime date)
        {
            if (job != null)
            {
                JobCooldownRecord record = new JobCooldownRecord(job, date);
                Occupation.sJobCooldownList.Remove(record);
                Occupation.sJobCooldownList.Add(record);
            }
        }

        /// <summary>
        /// Outside work hours, forgets the job location when the owner is gone, or is neither on
        /// that lot nor doing something aimed at it.
        /// </summary>
        public void ClearCurrentJobLocationIfNecessary()
        {
            if ((this.mCurrentJobLocation != null)
                && !IsWorkHour(SimClock.CurrentTime()))
            {
                if ((this.OwnerSim == null)
                    || ((this.OwnerSim.LotCurrent != this.mCurrentJobLocation)
                        && ((this.OwnerSim.CurrentInteraction == null)
                            || (this.OwnerSim.CurrentInteraction.GetTargetLot() != this.mCurrentJobLocation))))
                {
                    this.SetCurrentJobLocation(null);
                }
            }
        }

        /// <summary>
        /// Switches the job music only when the current job differs from oldJob.
        /// </summary>
        public void UpdateJobAudio(Job oldJob)
        {
            Job newJob = CurrentJob;
            if (newJob != oldJob)
            {
                if (oldJob != null)
                {
                    oldJob.StopMusic();
                }
                if (newJob != null)
                {
                    newJob.StartMusic();
                }
            }
        }

        public InteractionInstance CreateGoToActiveCareerJobInteraction(Job job)
        {
            return CreateGoToActiveCareerJobInteraction(job, null, null, null);
        }

        /// <summary>
        /// Null for a missing or hidden job, or when there is no owner. The target lot is the job
        /// lot, except that a Singagram job goes to its target's current lot. Callbacks are
        /// attached only when at least one is given.
        /// </summary>
        public InteractionInstance CreateGoToActiveCareerJobInteraction(Job job, Callback onStarted, Callback onCompleted, Callback onFailed)
        {
            if ((job == null)
                || !job.MapTagEnabled)
            {
                return null;
            }

            Sim owner = OwnerSim;
            if (owner == null)
            {
                return null;
            }

            InteractionDefinition interactionDef = GetInteractionToTakeSimToJobLocation(job);
            Lot targetLot = null;

            // Exception for the Singagram job.
            if (job is Sims3.Gameplay.ActiveCareer.ActiveCareers.SingagramJob)
            {
                targetLot = (job as Sims3.Gameplay.ActiveCareer.ActiveCareers.SingagramJob).Target.LotCurrent;
            }
            else
            {
                targetLot = job.Lot;
            }

            InteractionInstance interactionInstance = null;
            if ((onStarted == null) && (onCompleted == null) && (onFailed == null))
            {
                interactionInstance = interactionDef.CreateInstance(targetLot, owner,
                    new InteractionPriority(InteractionPriorityLevel.UserDirected),
                    false, true);
            }
            else
            {
                interactionInstance = interactionDef.CreateInstanceWithCallbacks(targetLot, owner,
                    new InteractionPriority(InteractionPriorityLevel.UserDirected),
                    false, true, onStarted, onCompleted, onFailed);
            }
            return interactionInstance;
        }

        public static void SimCompletedTask(Sim sim, TaskId taskId)
        {
            SimCompletedTask(sim, taskId, null);
        }

        public static void SimUncompletedTask(Sim sim, TaskId taskId)
        {
            SimUncompletedTask(sim, taskId, null);
        }

        /// <summary>
        /// Completed and undone tasks share the event id kSimCompletedOccupationTask. The last
        /// argument marks the undone case, which OnSimCompletedOccupationTask reads as Undone.
        /// </summary>
        public static void SimCompletedTask(Sim sim, TaskId taskId, Sims3.Gameplay.Abstracts.GameObject target)
        {
            EventTracker.SendEvent(new OccupationTaskEvent(EventTypeId.kSimCompletedOccupationTask, sim, taskId,
                        target, false));
        }

        public static void SimUncompletedTask(Sim sim, TaskId taskId, Sims3.Gameplay.Abstracts.GameObject target)
        {
            EventTracker.SendEvent(new OccupationTaskEvent(EventTypeId.kSimCompletedOccupationTask, sim, taskId,
                        target, true));
        }


        /// <summary>
        /// Spawns a weighted random number of customer jobs for the current level, no more often
        /// than the level's cooldown allows. Each job gets up to ten attempts, each after a random
        /// sleep of 30 to 120, and spawning stops at once when it is no longer okay. Later attempts
        /// ignore cooldowns more often. The level data is fetched again after each sleep, so a
        /// level change during the sleep is picked up.
        /// </summary>
        protected void CreateJobsForRandomCustomers()
        {
            if (GetOccupationStaticData() == null) { return; }

            OccupationLevelStaticData curLevelStaticData = GetCurrentLevelStaticData();
            if (curLevelStaticData == null) { return; }

            if (curLevelStaticData.RandomCustomerJobIds == null) return;
            if (curLevelStaticData.RandomJobCounts == null) return;

            // Zero ticks means no earlier spawn, so the first run skips the cooldown.
            if (this.mLastTimeRandomJobsWereSpawned != new DateAndTime(0))
            {
                // Elapsed time is measured in days, and adding 0.5 lets a spawn half a day early
                // pass. Example: a last spawn 0.6 days ago with a cooldown of 1 gives 1.1, so
                // spawning goes ahead.
                float hoursPassedSinceLastSpawn = SimClock.ElapsedTime(TimeUnit.Days, this.mLastTimeRandomJobsWereSpawned, SimClock.CurrentTime());
                hoursPassedSinceLastSpawn += 0.5f;
                if (hoursPassedSinceLastSpawn < curLevelStaticData.RandomJobCooldownTime) { return; }
            }
            this.mLastTimeRandomJobsWereSpawned = SimClock.CurrentTime();
              
            int jobCount;
            int amountOfJobsToSpawn = RandomUtil.GetWeightedRandomObjectFromList<int>(curLevelStaticData.RandomJobCountWeights, curLevelStaticData.RandomJobCounts, out jobCount);
            for (int i = 0; i < amountOfJobsToSpawn; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    curLevelStaticData = null;
                    Simulator.Sleep((uint)RandomUtil.GetInt(30,120));
                    if (!OkayToSpawnJob) { return; }
                    curLevelStaticData = GetCurrentLevelStaticData();
                    // Example with the defaults: attempt index 4 reads 0.5, and every index from 5
                    // up reads the last entry, 1.0.
                    sChanceToIgnoreCooldown = Occupation.kChanceToIgnoreCooldownChances[Math.Min(j, Occupation.kChanceToIgnoreCooldownChances.Length - 1)];
                    JobCreationSpec jobCreationSpec;
                    if (ChooseNewRandomJobToCreate(GetOccupationStaticData(), curLevelStaticData, out jobCreationSpec))
                    {
                        if (TryCreateJobForCustomer(jobCreationSpec, curLevelStaticData))
                        {
                            // Reset after every attempt, successful or not, so the ignore chance
                            // never reaches other cooldown checks.
                            sChanceToIgnoreCooldown = 0;
                            break;
                        }
                    }
                    sChanceToIgnoreCooldown = 0;
                }
            }
            UpdateMapTagManager();
        }

        protected virtual JobDestinaitonType GetJobDestinationType(JobId jobId, JobStaticData jobStaticData)
        {
            return jobStaticData.DestinationType;
        }

        /// <summary>
        /// Picks a weighted random job id for the level and builds a spec for it. Returns false
        /// when the id has no static data or no lot is found.
        /// </summary>
        protected virtual bool ChooseNewRandomJobToCreate(OccupationStaticData careerStaticData, OccupationLevelStaticData levelStaticData, out JobCreationSpec jobCreationSpec)
        {
            jobCreationSpec = null;
            int weightForJob;
            JobId jobId = RandomUtil.GetWeightedRandomObjectFromList<JobId>(levelStaticData.RandomCustomerJobIdWeights, levelStaticData.RandomCustomerJobIds, out weightForJob);

            JobStaticData jobStaticData;
            if (!careerStaticData.JobStaticDataMap.TryGetValue((uint)jobId, out jobStaticData)) { return false; }

            return InitializeBaseJobCreationSpec(ref jobCreationSpec, jobId, jobStaticData);
        }

        protected bool InitializeBaseJobCreationSpec(ref JobCreationSpec jobCreationSpec, JobId jobId, JobStaticData jobStaticData)
        {
            return InitializeBaseJobCreationSpec(ref jobCreationSpec, jobId, jobStaticData, true);
        }

        /// <summary>
        /// Finds a lot for the job according to its destination type and fills the spec. With
        /// validation, lots where any active household Sim already has a job are skipped. Without
        /// it, any candidate may be picked at random. Rabbit hole types shuffle the rabbit holes
        /// and use the first valid one. A fixed JobStartTime sets the start at its next occurrence;
        /// otherwise TryCreateJob picks a start later.
        /// </summary>
        protected bool InitializeBaseJobCreationSpec(ref JobCreationSpec jobCreationSpec, JobId jobId, JobStaticData jobStaticData, bool enableValidationOnJob)
        {
            Lot lot = null;
            RabbitHole rabbitHole = null;

            Household activeHousehold = Household.ActiveHousehold;
            if (enableValidationOnJob)
            {
                // Disallow creation of jobs for the day they are unavailable on.
                // E.g. a tarot reader who only does readings on weekends will not be a available for
                // a job on Tuesday, Wednesday, Thursday, and Friday.
                if ((jobStaticData.DaysAvailable & SimClock.CurrentDayOfWeek) != SimClock.CurrentDayOfWeek)
                {
                    jobCreationSpec = null;
                    return false;
                }
            }

            JobDestinaitonType destinationType = GetJobDestinationType(jobId, jobStaticData);
            switch (destinationType)
            {
                case JobDestinaitonType.Residential:
                    {
                        List<Lot> candidateResidentialLots;
                        if (TryGetCandidateResidentialLots(jobId, out candidateResidentialLots))
                        {
                            if (enableValidationOnJob)
                            {
                                this.SelectDestinationLotForRandomJob(candidateResidentialLots, activeHousehold, out lot);
                            }
                            else
                            {
                                SelectDestinationLotForRandomJob(candidateResidentialLots, out lot);
                            }
                        }
                    }
                    break;
                case JobDestinaitonType.Commercial:
                    {
                        List<Lot> candidateCommercialLots;
                        if (TryGetCandidateCommercialLots(jobId, jobStaticData.CommercialLotSubTypes, out candidateCommercialLots))
                        {
                            if (enableValidationOnJob)
                            {
                                this.SelectDestinationLotForRandomJob(candidateCommercialLots, activeHousehold, out lot);
                            }
                            else
                            {
                                SelectDestinationLotForRandomJob(candidateCommercialLots, out lot);
                            }
                        }
                    }
                    break;
                case JobDestinaitonType.ResidentialAndCommercial:
                    {
                        List<Lot> candidateResidentialLots;
                        List<Lot> candidateCommercialLots;
                        List<Lot> bothLots = new List<Lot>();
                        if (TryGetCandidateResidentialLots(jobId, out candidateResidentialLots))
                        {
                            bothLots.AddRange(candidateResidentialLots);
                        }
                        if (TryGetCandidateCommercialLots(jobId, jobStaticData.CommercialLotSubTypes, out candidateCommercialLots))
                        {
                            bothLots.AddRange(candidateCommercialLots);
                        }
                        if (bothLots.Count > 0)
                        {
                            if (enableValidationOnJob)
                            {
                                this.SelectDestinationLotForRandomJob(bothLots, activeHousehold, out lot);
                            }
                            else
                            {
                                SelectDestinationLotForRandomJob(bothLots, out lot);
                            }
                        }
                    }
                    break;
                case JobDestinaitonType.RabbitHole:
                    {
                        RabbitHoleType rabbitHoleType = jobStaticData.RabbitHoleType;
                        if (rabbitHoleType != RabbitHoleType.None)
                        {
                            List<RabbitHole> rabbitHoles = RabbitHole.GetRabbitHolesOfType(rabbitHoleType);
                            this.RemoveRabbitHolesThatCantHaveJobs(ref rabbitHoles);
                            if ((rabbitHoles != null) && (rabbitHoles.Count > 0))
                            {
                                // Shuffled so that repeated spawns spread across rabbit holes of
                                // the same type.
                                RandomUtil.RandomizeListOfObjects<RabbitHole>(rabbitHoles);

                                foreach (RabbitHole rhole in rabbitHoles)
                                {
                                    Lot rabbitHoleLot = ((rhole != null) ? rhole.LotCurrent : null);
                                    if (IsJobValidForCreation(jobId, rabbitHoleLot))
                                    {
                                        if ((enableValidationOnJob) && (AnySimInHouseholdHasJobOnLot(activeHousehold, rabbitHoleLot)))
                                            break;	// skip until a new day if household has job somewhere else, don't loop to the next rabbit hole

                                        lot = rabbitHoleLot;
                                        rabbitHole = rhole;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case JobDestinaitonType.RabbitHoleLot:
                    {
                        RabbitHoleType[] rabbitHoleTypesForLot = jobStaticData.RabbitHoleTypes;
                        if (rabbitHoleTypesForLot.Length > 0)
                        {
                            // Rabbit holes of every listed type are pooled before filtering and
                            // shuffling, so each type competes equally for the job.
                            List<RabbitHole> rabbitHolesForLot = new List<RabbitHole>();
                            // Create a list of RabbitHoles by adding the list of each RabbitHole type.
                            foreach (RabbitHoleType rabbitHoleType in rabbitHoleTypesForLot)
                            {
                                List<RabbitHole> rabbitHoles = RabbitHole.GetRabbitHolesOfType(rabbitHoleType);
                                if ((rabbitHoles != null) && (rabbitHoles.Count > 0))
                                {
                                    rabbitHolesForLot.AddRange(rabbitHoles);
                                }
                            }

                            this.RemoveRabbitHolesThatCantHaveJobs(ref rabbitHolesForLot);
                            if ((rabbitHolesForLot != null) && (rabbitHolesForLot.Count>0))
                            {
                                RandomUtil.RandomizeListOfObjects<RabbitHole>(rabbitHolesForLot);

                                // Store the Lot of the first valid RabbitHole found.
                                foreach (RabbitHole rabbitHole2 in rabbitHolesForLot)
                                {
                                    Lot lotForRabbitHole = rabbitHole2.RabbitHoleProxy.LotCurrent;
                                    if (IsJobValidForCreation(jobId, lotForRabbitHole))
                                    {
                                        if ((enableValidationOnJob) && (AnySimInHouseholdHasJobOnLot(activeHousehold, lotForRabbitHole)))
                                            break;	// skip until a new day if household has job somewhere else, don't loop to the next rabbit hole
                                        lot = lotForRabbitHole;
                                        rabbitHole = rabbitHole2;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            // Without a lot, no spec is created and the method returns false.
            if (lot == null)
            {
                return false;
            }

            jobCreationSpec = new JobCreationSpec(this, jobId);
            jobCreationSpec.mLot = lot;
            jobCreationSpec.mRabbitHole = rabbitHole;

            float hoursUntilJobStart;
            if (jobStaticData.JobStartTime != -1.0f)
            {
                // Example: a JobStartTime of 14 at 10 puts the start four hours ahead.
                hoursUntilJobStart = SimClock.HoursUntil(jobStaticData.JobStartTime);
                jobCreationSpec.mStartTime = SimClock.Add(SimClock.CurrentTime(),
                    TimeUnit.Hours, hoursUntilJobStart);
            }

            return true;
        }

        private void RemoveRabbitHolesThatCantHaveJobs(ref List<RabbitHole> rabbitHoleList)
        {
            // Remove rabbit holes that can never have jobs (no lot, the world lot, or the subway).
            for (int i = 0; i < rabbitHoleList.Count; )
            {
                RabbitHole rh = rabbitHoleList[i];
                Lot lotForRabbitHole = rh.RabbitHoleProxy.LotCurrent;
                bool invalidLot = (lotForRabbitHole == null)
                    || (lotForRabbitHole.IsWorldLot);
                if (invalidLot
                    || (rh.Guid == RabbitHoleType.Subway))
                {
                    // RemoveAt shifts the next item into slot i, so the index stays where it is.
                    rabbitHoleList.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
        }

        /// <summary>
        /// Builds a spec for a given lot without any random choice. The lot must pass
        /// IsJobValidForCreation and match the destination type, and for rabbit hole types a rabbit
        /// hole of the right type must stand on it. ResidentialAndCommercial needs no extra check.
        /// </summary>
        public virtual bool TryCreateJobCreationSpec(JobId jobId, Lot lot, out JobCreationSpec jobCreationSpec)
        {
            if (lot == null) { jobCreationSpec = null; return false; }

            JobStaticData jobStaticData = GetJobStaticData(Guid, jobId);
            if (jobStaticData == null) { jobCreationSpec = null; return false; }

            if (!IsJobValidForCreation(jobId, lot)) { jobCreationSpec = null; return false; }

            RabbitHole rabbitHole = null;

            JobDestinaitonType destinationType = GetJobDestinationType(jobId, jobStaticData);
            switch (destinationType)
            {
                case JobDestinaitonType.Residential:
                    if ((lot == null) || (!lot.IsResidentialLot)) { jobCreationSpec = null; return false; }
                    break;
                case JobDestinaitonType.Commercial:
                    if ((lot == null) || (!lot.IsCommunityLot)) { jobCreationSpec = null; return false; }
                    break;
                case JobDestinaitonType.RabbitHole:
                    {
                        RabbitHoleType rabbitHoleType = jobStaticData.RabbitHoleType;
                        if (rabbitHoleType != RabbitHoleType.None)
                        {
                            List<RabbitHole> rabbitHoles = RabbitHole.GetRabbitHolesOfType(rabbitHoleType);
                            if ((rabbitHoles != null) && (rabbitHoles.Count > 0))
                            {
                                foreach (RabbitHole rh in rabbitHoles)
                                {
                                    Lot rabbitHoleLot = ((rh != null) ? rh.LotCurrent : null);
                                    if (rabbitHoleLot == lot)
                                    {
                                        rabbitHole = rh;
                                        break;
                                    }
                                }
                            }
                        }
                        if (rabbitHole == null) { jobCreationSpec = null; return false; }
                    }
                    break;
                case JobDestinaitonType.RabbitHoleLot:
                    {
                        RabbitHoleType[] rabbitHoleTypesForLot = jobStaticData.RabbitHoleTypes;
                        if (rabbitHoleTypesForLot != null)
                        {
                            // Scans every rabbit hole in the world for one whose type is listed
                            // and whose lot is this lot.
                            List<RabbitHole> rabbitHolesForLot = new List<RabbitHole>(Queries.GetObjects<RabbitHole>());
                            foreach (RabbitHole rho in rabbitHolesForLot)
                            {
                                foreach (RabbitHoleType type in rabbitHoleTypesForLot)
                                {
                                    if ((rho.Guid == type) && (rho.LotCurrent == lot))
                                    {
                                        rabbitHole = rho;
                                        break;
                                    }
                                }
                                if (rabbitHole != null) { break; }
                            }
                        }
                        if (rabbitHole == null) { jobCreationSpec = null; return false; }
                    }
                    break;
            }

            jobCreationSpec = new JobCreationSpec(this, jobId);
            jobCreationSpec.mLot = lot;
            jobCreationSpec.mRabbitHole = rabbitHole;
            return true;
        }

        /// <summary>
        /// Uses the validating path, with a random choice of lot.
        /// </summary>
        public virtual bool TryCreateJobCreationSpec(JobId jobId, out JobCreationSpec jobCreationSpec)
        {
            JobStaticData jobStaticData = GetJobStaticData(Guid, jobId);
            if (jobStaticData == null) { jobCreationSpec = null; return false; }
            jobCreationSpec = null;
            return InitializeBaseJobCreationSpec(ref jobCreationSpec, jobId, jobStaticData);
        }

        public bool TryCreateJobForCustomer(JobCreationSpec jobCreationSpec, OccupationLevelStaticData levelStaticData)
        {
            Job job;
            return TryCreateJobForCustomer(jobCreationSpec, levelStaticData, out job);
        }

        /// <summary>
        /// Marks the spec as a random customer job, creates and stores the job, then sets an alarm
        /// at its start time that reveals its map tag. A start already in the past fires at once.
        /// The handle is kept so the next day start can cancel it, and a cooldown record dated at
        /// the start time is added.
        /// </summary>
        public bool TryCreateJobForCustomer(JobCreationSpec jobCreationSpec, OccupationLevelStaticData levelStaticData, out Job job)
        {
            job = null;
            jobCreationSpec.mJobDestinationType = jobCreationSpec.JobStaticData.DestinationType;
            jobCreationSpec.mCustomerType = JobCustomerType.Random;
            if ((jobCreationSpec.mLot != null) && TryCreateJob(jobCreationSpec, levelStaticData, out job))
            {
                SpawnRandomJobHelper jobSpawnHelper = new SpawnRandomJobHelper(job);
                // Hours from now to the job's start; negative when the start has already passed.
                float hoursUntilSpawn = SimClock.ElapsedTime(TimeUnit.Hours, SimClock.CurrentTime(), jobCreationSpec.mStartTime);
                if (hoursUntilSpawn < 0)
                {
                    hoursUntilSpawn = 0;
                }

                AlarmHandle alarmHandle = AlarmManager.Global.AddAlarm(hoursUntilSpawn, TimeUnit.Hours,
                    new AlarmTimerCallback(jobSpawnHelper.SpawnRandomJob),
                    "Active Career: Spawn Random Job",
                    AlarmType.AlwaysPersisted,
                    OwnerDescription);
                
                if(this.mSpawnRandomJobs == null) mSpawnRandomJobs = new List<AlarmHandle>();
                
                mSpawnRandomJobs.Add(alarmHandle);

                DateAndTime creationTime = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, hoursUntilSpawn); //When the job runs. In other words, the wall clock time that the job would start

                Occupation.MarkJobForCooldown(job, creationTime);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries the level's random customer jobs in random order, skipping any that cannot go to a
        /// residential lot. The first job that can be created is placed at the customer's home.
        /// </summary>
        public virtual bool CreateRandomJobForCustomer(Sim customer)
        {
            if (customer.LotHome != null)
            {
                JobId[] jobsToTrack;
                Dictionary<uint, JobStaticData> jobStaticDataMap = new Dictionary<uint, JobStaticData>();
                // The dictionary made above is replaced by the out parameter.
                if (GetStaticRandomCustomerJobs(OwnerSim, out jobsToTrack, out jobStaticDataMap))
                {
                    List<JobId> jobIdList = new List<JobId>(jobsToTrack);
                    while (jobIdList.Count > 0)
                    {
                        JobStaticData jobStaticData;
                        JobId jobId = RandomUtil.GetRandomObjectFromList<JobId>(jobIdList);
                        if (jobStaticDataMap.TryGetValue((uint)jobId, out jobStaticData))
                        {
                            if ((jobStaticData.DestinationType == JobDestinaitonType.Residential) ||
                                (jobStaticData.DestinationType == JobDestinaitonType.ResidentialAndCommercial))
                            {
                                JobCreationSpec jobCreationSpec = new JobCreationSpec(this, jobId);
                                jobCreationSpec.mLot = customer.LotHome;
                                if (TryCreateJobForCustomer(jobCreationSpec, GetCurrentLevelStaticData()))
                                {
                                    return true;
                                }
                            }
                        }
                        jobIdList.Remove(jobId);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Requires owner and customer homes that differ, a residential customer home, no vacation,
        /// and the future world only if this occupation is available there. Then it is true when
        /// any residential-capable job is valid on that lot and not on cooldown.
        /// </summary>
        public virtual bool CanCreateRandomJobForCustomer(Sim customer)
        {
            if ((this.OwnerSim == null)
                || (this.OwnerSim.LotHome == null)
                || (customer.LotHome == null)
                || (this.OwnerSim.LotHome == customer.LotHome)
                || !customer.LotHome.IsResidentialLot)
                return false;

            if (GameUtils.IsOnVacation() || (GameUtils.IsFutureWorld() && !AvailableInFutureWorld))
            {
                return false;
            }

            JobId[] jobsToTrack;
            Dictionary<uint, JobStaticData> jobStaticDataMap = new Dictionary<uint, JobStaticData>();
            if (GetStaticRandomCustomerJobs(this.OwnerSim, out jobsToTrack, out jobStaticDataMap))
            {
                foreach (JobId jobId in jobsToTrack)
                {
                    JobStaticData jobStaticData;
                    if (jobStaticDataMap.TryGetValue((uint)jobId, out jobStaticData))
                    {
                        if ((jobStaticData.DestinationType == JobDestinaitonType.Residential) ||
                            (jobStaticData.DestinationType == JobDestinaitonType.ResidentialAndCommercial))
                        {
                            Lot residentalLot = customer.LotHome;

                            // Does this job have a chance of being created?
                            if (IsJobValidForCreation(jobId, residentalLot)
                                && !IsJobProhibitedDueToCooldown(jobId, residentalLot.LotId))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region Helpers
        protected bool TryGetCandidateResidentialLots(out List<Lot> lots)
        {
            return TryGetCandidateResidentialLots(JobId.Invalid, out lots);
        }

        /// <summary>
        /// Collects the home lots of other households in the world that pass
        /// AddLotIfValidForNewJob. Returns false when none pass.
        /// </summary>
        protected bool TryGetCandidateResidentialLots(JobId jobId, out List<Lot> lots)
        {
            lots = null;
            List<Household> householdLivingInWorald = Household.GetHouseholdsLivingInWorld();
            householdLivingInWorald.Remove(OwnerDescription.Household);
            if (householdLivingInWorald.Count > 0)
            {
                foreach (Household household in householdLivingInWorald)
                {
                    AddLotIfValidForNewJob(jobId, household.LotHome, ref lots);
                }
                if ((lots != null) && (lots.Count > 0))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does the same for commercial lots of the listed subtypes. No subtypes means no lots.
        /// </summary>
        protected bool TryGetCandidateCommercialLots(JobId jobId, CommercialLotSubType[] lotSubTypes, out List<Lot> lots)
        {
            lots = null;
            if ((lotSubTypes != null) && (lotSubTypes.Length > 0))
            {
                List<Lot> commercialLots = LotManager.GetCommercialLots(new List<CommercialLotSubType>(lotSubTypes));
                if (commercialLots != null)
                {
                    foreach (Lot lot in commercialLots)
                    {
                        AddLotIfValidForNewJob(jobId, lot, ref lots);
                    }
                    if ((lots != null) && (lots.Count > 0))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A job id of 0 skips the checks. Other ids need a valid lot that is not on cooldown.
        /// Interior designers never take lots with virtual residential slots. The list is created
        /// only when a lot is added, so it stays null when nothing qualifies.
        /// </summary>
        private void AddLotIfValidForNewJob(JobId jobId, Lot candidateLot, ref List<Lot> lots)
        {
            bool isValid;
            if ((uint)jobId == 0u)
            {
                isValid = true;
            }
            else
            {
                isValid = IsJobValidForCreation(jobId, candidateLot)
                    && !IsJobProhibitedDueToCooldown(jobId, candidateLot.LotId);
            }
            if ((this is InteriorDesigner) && candidateLot.HasVirtualResidentialSlots)
            {
                isValid = false;
            }

            if ((isValid) && (lots == null))
                lots = new List<Lot>();
            if (isValid)
                lots.Add(candidateLot);
        }

        /// <summary>
        /// Each cooldown definition's Specificity flags narrow which shared records match. A set
        /// PerJob flag needs the same job, PerLot the same lot, PerSim this owner, and
        /// PerOccupation this occupation; a clear flag matches any record. A matching record within
        /// the definition's Hours blocks the job. Example: PerLot with 48 hours blocks any job,
        /// from any Sim, on a lot used 30 hours ago.
        /// </summary>
        protected virtual bool IsJobProhibitedDueToCooldown(JobId jobId, ulong lotId)
        {
            // Ignore jobs without ids.
            if ((uint)jobId == 0u)
            {
                return false;
            }

            OccupationStaticData occStatic = GetOccupationStaticData();
            if (occStatic == null)
            {
                return false;
            }

            JobStaticData jobStatic;
            if (!occStatic.JobStaticDataMap.TryGetValue((uint)jobId, out jobStatic))
            {
                return false;
            }

            if (jobStatic.JobCooldownDefinitions == null)
            {
                return false;
            }

            // During spawn attempts this may skip the check, with that attempt's chance.
            if (RandomUtil.RandomChance01(Occupation.sChanceToIgnoreCooldown))
            {
                return false;
            }

            foreach (JobCooldownDefinition definition in jobStatic.JobCooldownDefinitions)
            {
                foreach (JobCooldownRecord record in Occupation.sJobCooldownList)
                {
                    if (((definition.Specificity & CooldownSpecificity.PerJob) == 0) || record.JobId == jobId)
                    {
                        if (((definition.Specificity & CooldownSpecificity.PerLot) == 0) || record.LotId == lotId)
                        {
                            if (((definition.Specificity & CooldownSpecificity.PerSim) == 0) || record.SimId == OwnerDescription.SimDescriptionId)
                            {
                                if (((definition.Specificity & CooldownSpecificity.PerOccupation) == 0) || record.OccupationId == Guid)
                                {
                                    float hoursSince = SimClock.ElapsedTime(TimeUnit.Hours, record.Date);
                                    // Abs makes records dated ahead, such as jobs that spawn
                                    // later, count the same as past ones.
                                    if (Math.Abs(hoursSince) < definition.Hours)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Shuffles the candidates in place and returns the first lot where no active household Sim
        /// has a job.
        /// </summary>
        protected bool SelectDestinationLotForRandomJob(List<Lot> candidatelots, Household activeHousehold, out Lot lot)
        {
            if ((candidatelots == null) || (candidatelots.Count == 0) || (activeHousehold == null) || (activeHousehold.Sims == null))
            {
                lot = null;
                return false;
            }
            RandomUtil.RandomizeListOfObjects<Lot>(candidatelots);
            foreach (Lot candidateLot in candidatelots)
            {
                if (!AnySimInHouseholdHasJobOnLot(activeHousehold, candidateLot))
                {
                    lot = candidateLot;
                    return true;
                }
            }
            lot = null;
            return false;
        }

        protected bool SelectDestinationLotForRandomJob(List<Lot> candidatelots, out Lot lot)
        {
            if ((candidatelots == null) || (candidatelots.Count == 0))
            {
                lot = null;
                return false;
            }
            lot = RandomUtil.GetRandomObjectFromList<Lot>(candidatelots);
            return true;
        }

        protected virtual bool AnySimInHouseholdHasJobOnLot(Household household, Lot candidateLot)
        {
            if ((household != null) && (candidateLot != null))
            {
                foreach (Sim sim in household.Sims)
                {
                    Occupation occupation = sim.Occupation;
                    if ((occupation != null) && occupation.HasJobAtLot(candidateLot))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// When the spec has no start, picks a random start between
        /// RandomJobSpawnDurationFromStartTime and that plus RandomJobSpawnDurationCap hours from
        /// now; values of 1 and 2 give 1 to 3 hours. The two generic rabbit hole ids get
        /// GenericRabbitHoleJob, the rest come from CreateJob, and the job is stored through
        /// AddJob.
        /// </summary>
        protected bool TryCreateJob(JobCreationSpec jobCreationSpec, OccupationLevelStaticData levelStaticData, out Job job)
        {
            if (jobCreationSpec.mLot == null)
            {
                job = null;
                return false;
            }
            if (jobCreationSpec.mStartTime == new DateAndTime(0))
            {
                float spawnDurationFromStart = levelStaticData.RandomJobSpawnDurationFromStartTime;
                float spawnDurationCap = levelStaticData.RandomJobSpawnDurationCap;
                float hoursUntilSpawn = RandomUtil.GetFloat(spawnDurationFromStart, (spawnDurationFromStart + spawnDurationCap));
                jobCreationSpec.mStartTime = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, hoursUntilSpawn);
            }
            jobCreationSpec.mHoursAvailable = jobCreationSpec.JobStaticData.HoursAvailable;
            if ((jobCreationSpec.mJobId == JobId.GenericRabbitHoleJob) || (jobCreationSpec.mJobId == JobId.GetRewardFromRabbitHole))
            {
                job = new GenericRabbitHoleJob(jobCreationSpec);
            }
            else
            {
                job = CreateJob(jobCreationSpec);
            }
            return AddJob(job);
        }

        /// <summary>
        /// Rejects job id 0, a null or world lot, virtual service lots, and lots where this
        /// occupation already has a job, since mJobs allows one job per lot.
        /// </summary>
        protected virtual bool IsJobValidForCreation(JobId jobId, Lot lot)
        {
            if ((uint)jobId == 0u)
            {
                return false;
            }
            if (lot == null)
            {
                return false;
            }
            if (lot.IsWorldLot)
            {
                return false;
            }
            if (lot.CommercialLotSubType == CommercialLotSubType.VirtualPeopleServices)
            {
                return false;
            }
            return ((this.mJobs == null) || !this.mJobs.ContainsKey(lot));
        }

        /// <summary>
        /// Collects the ids from level 1 to HighestLevel without repeats, in first-seen order.
        /// </summary>
        public List<JobId> GetJobIdsForAllLevels()
        {
            List<JobId> jobIds = new List<JobId>();
            for (int currentLevel = 1; currentLevel <= this.HighestLevel; currentLevel++)
            {
                List<JobId> jobIdsForLevel = GetJobIdsForLevel(currentLevel);
                foreach (JobId jobId in jobIdsForLevel)
                {
                    if (!jobIds.Contains(jobId))
                    {
                        jobIds.Add(jobId);
                    }
                }
            }
            return jobIds;
        }

        public List<JobId> GetJobIdsForCurrentLevel()
        {
            return GetJobIdsForLevel(this.Level);
        }

        public List<JobId> GetJobIdsForLevel(int level)
        {
            List<JobId> jobIds = new List<JobId>();
            OccupationLevelStaticData levelStaticData = GetLevelStaticData(level);
            if ((levelStaticData == null) || (levelStaticData.RandomCustomerJobIds == null) || (levelStaticData.RandomCustomerJobIds.Length == 0))
            {
                return jobIds;
            }
            jobIds = new List<JobId>(levelStaticData.RandomCustomerJobIds);
            return jobIds;
        }

        /// <summary>
        /// Adds the listener only once, and only for a selectable owner.
        /// </summary>
        protected void RegisterForTaskEvents()
        {
            if ((this.mTaskEventListener == null) && IsOwnerSelectable())
            {
                this.mTaskEventListener = EventTracker.AddListener(EventTypeId.kSimCompletedOccupationTask, this.OnSimCompletedOccupationTask);
            }
        }

        /// <summary>
        /// Receives task events for all Sims and acts only for this owner with a real task. A
        /// completed task grants its XP and cash; an undone one grants nothing. While the owner
        /// counts as at work, the current job is told of the completion or the undo. It returns
        /// Keep every time.
        /// </summary>
        private ListenerAction OnSimCompletedOccupationTask(Event e)
        {
            OccupationTaskEvent sct = (e as OccupationTaskEvent);
            if (sct == null)
            {
                return ListenerAction.Keep;
            }
            Sim sim = (sct.Actor as Sim);
            if (sim == null)
            {
                return ListenerAction.Keep;
            }
            Occupation occupation = sim.Occupation;
            if (occupation == null)
            {
                return ListenerAction.Keep;
            }
            TaskId taskId = sct.TaskId;
            if (taskId == TaskId.NoTask)
            {
                return ListenerAction.Keep;
            }
            if (sim != this.OwnerSim)
            {
                return ListenerAction.Keep;
            }
            float xp;
            int cash;
            if (this.TryGetXpAndCash(taskId, out xp, out cash) && !sct.Undone)
            {
                this.UpdatePerformanceOrExperience(xp);
                this.PayOwnerSim(cash, GotPaidEvent.PayType.kCareerNormalPay);
            }
            Job job = this.CurrentJob;
            IGameObject targetObject = sct.TargetObject;
            if (this.CanUpdateJobOfCompletion(targetObject) && (job != null))
            {
                if (sct.Undone)
                {
                    job.OnTaskUncomplete(taskId, (targetObject as Sims3.Gameplay.Abstracts.GameObject));
                }
                else
                {
                    job.OnTaskComplete(taskId, (targetObject as Sims3.Gameplay.Abstracts.GameObject));
                }
            }
            return ListenerAction.Keep;
        }

        protected virtual bool CanUpdateJobOfCompletion(IGameObject targetObject)
        {
            return this.IsAtWork;
        }

        /// <summary>
        /// Cash is the task's cash times the active career level's multiplier, truncated to int. XP
        /// is taken unchanged.
        /// </summary>
        private bool TryGetXpAndCash(TaskId taskId, out float xp, out int cash)
        {
            if (taskId != TaskId.NoTask)
            {
                OccupationStaticData occupationStaticData = GetOccupationStaticData();
                TaskStaticData taskStaticData;
                if ((occupationStaticData != null) && occupationStaticData.TaskStaticDataMap.TryGetValue((uint)taskId, out taskStaticData))
                {
                    xp = taskStaticData.Xp;
                    float cashFromTask = taskStaticData.Cash;
                    ActiveCareerLevelStaticData currentLevelStaticData = GetCurrentLevelStaticDataForActiveCareer();
                    if (currentLevelStaticData != null)
                    {
                        cashFromTask *= currentLevelStaticData.TaskCashMultipler;
                    }
                    cash = (int)cashFromTask;
                    return true;
                }
            }
            xp = 0;
            cash = 0;
            return false;
        }

        /// <summary>
        /// Cash for a job is the base payout, times the booster trait multiplier, compounded by the
        /// overmax increase for each level above the first, times the level multiplier, then
        /// truncated. Example: 100 at overmax level 3 with a 0.1 increase gives 100 × 1.1 × 1.1 =
        /// 121 before the level multiplier.
        /// </summary>
        public bool TryGetXpAndCash(JobId jobId, out float xp, out int cash)
        {
            if ((uint)jobId != 0u)
            {
                OccupationStaticData os = GetOccupationStaticData();
                JobStaticData js;
                if (os != null && os.JobStaticDataMap.TryGetValue((uint)jobId, out js))
                {
                    xp = js.PayoutExperience;
                    float cashGain = js.PayoutCash;
                    if (OwnerDescription.TraitManager.HasElement(TraitNames.CareerCashBooster))
                    {
                        cashGain *= TraitTuning.CareerBoosterCashMultiplier;
                    }
                    ActiveCareerStaticData acss = os as ActiveCareerStaticData;
                    if (acss != null && IsOvermax)
                    {
                        for (int i = 1; i < OvermaxLevel; i++)
                        {
                            cashGain *= (1f + acss.OvermaxPercentagePayIncrease);
                        }
                    }
                    ActiveCareerLevelStaticData acs = GetCurrentLevelStaticDataForActiveCareer();
                    if (acs != null)
                    {
                        cashGain *= acs.TaskCashMultipler;
                    }
                    cash = (int)cashGain;
                    return true;
                }
            }
            xp = 0;
            cash = 0;
            return false;
        }

        /// <summary>
        /// Requires a job with a lot and an occupation whose owner is valid. If the lot already
        /// holds an academic course, that course is force-ended. The lot must be free afterwards,
        /// or the job is refused. A stored job gets a cooldown record and story progression
        /// protection.
        /// </summary>
        protected bool AddJob(Job job)
        {
            if (job == null) { return false; }
            Lot lot = job.Lot;
            Occupation occupation = job.Occupation;
            if ((occupation == null) || (lot == null)) { return false; }
            SimDescription simDescriptionForOccupation = occupation.OwnerDescription;
            if ((simDescriptionForOccupation == null) || !simDescriptionForOccupation.IsValidDescription) { return false; }
            if (this.mJobs == null) { this.mJobs = new Dictionary<Lot, Job>(); }
            if (this.mJobs.ContainsKey(lot))
            {
                AcademicCourse duplicateCourse = this.mJobs[lot] as AcademicCourse;
                if (duplicateCourse != null)
                {
                    duplicateCourse.ForceEnd();
                }
                // Recreated in case ForceEnd left mJobs null.
                if (this.mJobs == null) { this.mJobs = new Dictionary<Lot, Job>(); }
            }
            if (this.mJobs.ContainsKey(lot)) { return false; }
            this.mJobs.Add(lot, job);
            Occupation.MarkJobForCooldown(job, false);

            job.AddStoryLineProgressionProtection();

            return true;
        }

        /// <summary>
        /// Leaving the current job, or cleaning up, can itself remove the job; once the job is
        /// gone, true is returned. Removing the last job sets mJobs to null.
        /// </summary>
        public virtual bool RemoveJob(Job job, bool bCleanup)
        {
            if ((this.mJobs == null) || (job == null) || (job.Lot == null)) { return false; }
            if (job == this.CurrentJob)
            {
                job.LeaveJob(Career.LeaveJobReason.kDebug);
                if (job != this.CurrentJob)
                {
                    if ((this.mJobs == null) || !this.mJobs.ContainsValue(job)) { return true; }
                }
            }
            if (bCleanup)
            {
                job.Cleanup();
                if ((this.mJobs == null) || !this.mJobs.ContainsValue(job)) { return true; }
            }
            bool removed = this.mJobs.Remove(job.Lot);
            if (removed && (this.mJobs.Count == 0)) { this.mJobs = null; }
            return removed;
        }

        public void RemoveAllJobs()
        {
            RemoveAllJobs(null);
        }

        /// <summary>
        /// Leaves the current job unless it is excluded, then removes the remaining jobs with
        /// cleanup. The enumerator is restarted after each removal because the dictionary has
        /// changed. A failed removal discards the whole dictionary.
        /// </summary>
        public void RemoveAllJobs(Job excludeJob)
        {
            Job curJob = CurrentJob;
            if ((curJob != null) && (excludeJob != curJob)) { curJob.LeaveJob(Career.LeaveJobReason.kJobBecameInvalid); }
            if ((this.mJobs == null)) { return; }
            var enumerator = this.mJobs.GetEnumerator();
            while (enumerator.MoveNext())
            {
                Job job = enumerator.Current.Value;
                if (excludeJob == job) { continue; }
                if (this.RemoveJob(job, true))
                {
                    if (this.mJobs == null) { return; }
                    enumerator = this.mJobs.GetEnumerator();
                }
                else
                {
                    this.mJobs = null;
                }
            }
        }

        public bool HasJobAtLot(Lot lot)
        {
            return (lot != null) && (this.mJobs != null) && this.mJobs.ContainsKey(lot);
        }

        /// <summary>
        /// Null when there is no job on the lot, or when playerVisible is set and the job's map tag
        /// is disabled.
        /// </summary>
        public virtual Job FindJobForLot(Lot lot, bool playerVisible)
        {
            Job job;
            if ((this.mJobs != null) && this.mJobs.TryGetValue(lot, out job))
            {
                if (!playerVisible || job.MapTagEnabled)
                {
                    return job;
                }
            }
            return null;
        }

        public virtual Dictionary<ObjectGuid, ActiveCareerMapTag> GetMapTags()
        {
            if (this.mJobs == null) { return null; }
            Sim sim = this.OwnerDescription.CreatedSim;
            if (sim == null) { return null; }
            Dictionary<ObjectGuid, ActiveCareerMapTag> mapTags = null;
            foreach (Lot lot in this.mJobs.Keys)
            {
                if (mapTags == null) { mapTags = new Dictionary<ObjectGuid, ActiveCareerMapTag>(); }
                Job job = this.mJobs[lot];
                ActiveCareerMapTag mapTag = new ActiveCareerMapTag(sim, job);
                mapTags.Add(lot.ObjectId, mapTag);
            }
            return mapTags;
        }

        public virtual void AddInteractionsForJobMapTag(Job job, List<InteractionObjectPair> interactions)
        {
            InteractionDefinition interactionDef = GetInteractionToTakeSimToJobLocation(job);
            Lot targetLot = null;

            // Exception for the Singagram job.
            if (job is Sims3.Gameplay.ActiveCareer.ActiveCareers.SingagramJob)
            {
                targetLot = (job as Sims3.Gameplay.ActiveCareer.ActiveCareers.SingagramJob).Target.LotCurrent;
            }
            else
            {
                targetLot = job.Lot;
            }
            InteractionObjectPair iop = new InteractionObjectPair(interactionDef, targetLot);
            interactions.Add(iop);
        }

        public virtual InteractionDefinition GetInteractionToTakeSimToJobLocation(Job job)
        {
            return GoToOccupationJobLocation.Singleton;
        }

        /// <summary>
        /// Hands all jobs to the owner's map tag manager, then calls StartDayAtWork on each job.
        /// </summary>
        public void UpdateMapTagManager()
        {
            if (this.mJobs == null) { return; }
            Sim sim = this.OwnerDescription.CreatedSim;
            if (sim == null) { return; }
            Sims3.Gameplay.MapTags.MapTagManager mapTagManager = sim.MapTagManager;
            if (mapTagManager != null) { mapTagManager.UpdateActiveCareerMapTags(mJobs); }
            MakeJobMapTagsVisible();
        }

        public virtual void RefreshMapTagForOccupation()
        {
            Sim sim = OwnerDescription.CreatedSim;
            if (sim != null)
            {
                MapTagManager mapTagManager = sim.MapTagManager;
                if (mapTagManager != null) { mapTagManager.RefreshActiveCareerMapTags(); }
            }
        }

        protected void MakeJobMapTagsVisible()
        {
            if (mJobs == null) { return; }
            foreach (Job job in mJobs.Values)
            {
                job.StartDayAtWork();
            }
        }

        /// <summary>
        /// Ends the work day of each job and disables the owner's active career map tags.
        /// </summary>
        protected void MakeJobMapTagsInvisible()
        {
            if (mJobs == null) { return; }
            foreach (Job job in mJobs.Values)
            {
                job.FinishDayAtWork();
            }
            Sim sim = OwnerDescription.CreatedSim;
            if (sim != null)
            {
                MapTagManager mapTagManager = sim.MapTagManager;
                if (mapTagManager != null)
                {
                    mapTagManager.DisableMapTagsForActiveCareer();
                }
            }
        }

        /// <summary>
        /// Registers one listener per inappropriate-action event type, all routed to
        /// ProcessEventDelegate.
        /// </summary>
        private void RegisterInappropriateActionEventListeners()
        {
            mEventListeners = new List<EventListener>();
            foreach (InappropriateActionStaticData inappropriateActionStaticDatum in GetInappropriateActionStaticData())
            {
                mEventListeners.Add(EventTracker.AddListener(inappropriateActionStaticDatum.EventTypeId, ProcessEventDelegate));
            }
        }

        private void UnregisterInappropriateActionEventListeners()
        {
            if (mEventListeners != null)
            {
                foreach (EventListener listener in mEventListeners)
                {
                    EventTracker.RemoveListener(listener);
                }
            }
            mEventListeners = null;
        }

        /// <summary>
        /// Turns an inappropriate action by the owner on the job lot into a strike. Events from
        /// other Sims, away from work or off the lot are ignored, and the listener removes itself
        /// when there is no current job. When strikes need witnesses, a client Sim must be on the
        /// lot. One strike is kept per interaction; a later event from the same interaction
        /// replaces the stored event only if it has higher priority.
        /// </summary>
        private ListenerAction ProcessEventDelegate(Event e)
        {
            if (!IsAtWork) { return ListenerAction.Keep; }
            if (CurrentJob == null) { return ListenerAction.Remove; }
            Sim sim = (e.Actor as Sim);
            if (sim == null) { return ListenerAction.Keep; }
            if (sim.SimDescription != OwnerDescription) { return ListenerAction.Keep; }
            InteractionInstance interactionInstance = sim.CurrentInteraction;
            if (interactionInstance == null) { return ListenerAction.Keep; }
            // The event's own target is preferred, falling back to the interaction's target.
            IGameObject target = e.TargetObject ?? interactionInstance.Target;
            if (target.LotCurrent != mCurrentJobLocation) { return ListenerAction.Keep; }
            if (sim.HasTrait(TraitNames.InappropriateButInAGoodWay)) { return ListenerAction.Keep; }
            InappropriateActionStaticData inappropriateActionStaticData = GetInappropriateActionStaticData(e.Id);
            if (inappropriateActionStaticData == null) { return ListenerAction.Keep; }
            if (!Job.kStrikesCountWithoutWitnesses)
            {
                Sim simOnLot = GetClientSimOnLot();
                if (simOnLot == null) { return ListenerAction.Keep; }
            }
            if (CurrentJob.Strikes == null) { CurrentJob.Strikes = new List<Job.Strike>(); }
            Job.Strike strike = null;
            foreach (Job.Strike str in CurrentJob.Strikes)
            {
                if (str.InteractionInstanceId == interactionInstance.Id)
                {
                    strike = str;
                    if (strike.InappropriateActionStaticData.Priority >= inappropriateActionStaticData.Priority) { break; }
                    strike.EventTypeId = inappropriateActionStaticData.EventTypeId;
                    break;
                }
            }
            if (strike == null)
            {
                strike = new Job.Strike(interactionInstance.Id, inappropriateActionStaticData);
                CurrentJob.Strikes.Add(strike);
                // Reaching kNumberOfStrikesBeforeSimIsFired ends the visit with a firing callback,
                // or only shows a notice when there is no visit. Otherwise a scolding comes
                // whenever the count plus one is a multiple of
                // kNumberOfStrikesBeforeAngryResponse: with 3, that is the 2nd, 5th and 8th
                // strikes.
                if (CurrentJob.Strikes.Count >= Job.kNumberOfStrikesBeforeSimIsFired)
                {
                    VisitSituation curSituation = VisitSituation.FindVisitSituationInvolvingGuest(OwnerSim);
                    if (curSituation != null)
                    {
                        curSituation.DoTimeForGuestToLeave(VisitSituation.GuestLeaveReason.InappropriateBehavior,
                            GetFiredForInappropriateBehaviorTnsText, GetFiredCallback);
                    }
                    else
                    {
                        sim.ShowTNSIfSelectable(GetFiredForInappropriateBehaviorTnsText(GetClientSimOnLot(), OwnerSim), StyledNotification.NotificationStyle.kGameMessageNegative);
                    }
                }
                else if (((CurrentJob.Strikes.Count + 1) % Job.kNumberOfStrikesBeforeAngryResponse) == 0)
                {
                    VisitSituation curSituation = VisitSituation.FindVisitSituationInvolvingGuest(OwnerSim);
                    if (curSituation != null)
                    {
                        curSituation.DoGuestBehavingInappropriately(GetClientSimOnLot(), GetScoldingTnsText);
                    }
                    else
                    {
                        sim.ShowTNSIfSelectable(GetScoldingTnsText(GetClientSimOnLot(), OwnerSim), StyledNotification.NotificationStyle.kGameMessageNegative);
                    }
                }
            }
            return ListenerAction.Keep;
        }

        private void GetFiredCallback(Sim sim, float x)
        {
            CurrentJob.LeaveJob(Career.LeaveJobReason.kFired);
        }

        private string GetFiredForInappropriateBehaviorTnsText(Sim speaker, Sim listener)
        {
            return Localization.LocalizeGenderString(GetOccupationStaticData(Guid).FiredForInappropriateBehaviorLocalizationKey, new object[] { speaker, listener });
        }

        private string GetScoldingTnsText(Sim speaker, Sim listener)
        {
            Job currentJob = CurrentJob;
            if (currentJob == null || currentJob.Strikes == null || currentJob.Strikes.Count == 0)
                return null;

            Job.Strike strike = currentJob.Strikes[currentJob.Strikes.Count - 1];
            return Localization.LocalizeGenderString(strike.InappropriateActionStaticData.ScoldingTnsLocalizationKey, new object[] { speaker, listener });
        }

        /// <summary>
        /// Prefers a young adult or older resident of the job lot. Otherwise it returns the last
        /// teen resident found, or null.
        /// </summary>
        private Sim GetClientSimOnLot()
        {
            if (mCurrentJobLocation == null) { return null; }
            Sim simPickSecond = null;
            foreach (Sim sim in mCurrentJobLocation.GetSims())
            {
                if (sim.LotHome == mCurrentJobLocation)
                {
                    if (sim.SimDescription.YoungAdultOrAbove)
                    {
                        return sim;
                    }
                    if (sim.SimDescription.TeenOrAbove)
                    {
                        simPickSecond = sim;
                    }
                }
            }
            return simPickSecond;
        }

        /// <summary>
        /// When the loaded capacity of the cooldown list differs from kJobCooldownListLength, it is
        /// copied into a new list with that capacity.
        /// </summary>
        public void PersistPostLoad()
        {
            // Register the inappropriate action listeners again on load (listeners are not persisted)
            if (mCurrentJobLocation != null)
            {
                RegisterInappropriateActionEventListeners();
            }
            if (sJobCooldownList.MaxCount != kJobCooldownListLength)
            {
                ForgetfulList<JobCooldownRecord> newList = new ForgetfulList<JobCooldownRecord>(kJobCooldownListLength, false);

                foreach (JobCooldownRecord record in sJobCooldownList)
                {
                    newList.Add(record);
                }

                sJobCooldownList = newList;
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Persistable holder that lets the persisted spawn alarm reach its job later. The reveal
        /// is skipped when the owner is not selectable.
        /// </summary>
        [Persistable]
        internal class SpawnRandomJobHelper
        {
            private Job mJob;
            private SpawnRandomJobHelper() { }

            internal SpawnRandomJobHelper(Job job)
            {
                this.mJob = job;
            }

            internal void SpawnRandomJob()
            {
                if (mJob != null)
                {
                    if (!mJob.Occupation.IsOwnerSelectable()) { return; }
                    mJob.MakeMapTagForRandomJobVisible();
                }
            }
        }
        #endregion

        #region Helper Attributes
        public OccupationNames Guid
        {
            get
            {
                return mCareerGuid;
            }
        }
        #endregion Helper Attributes

        #region IExportableContent
        /// <summary>
        /// Writes each boss by SimDescriptionId only when set, and the dates as ticks. Each key
        /// pairs with one of the constants above.
        /// </summary>
        public virtual bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            if (Boss != null)
            {
                writer.WriteUint64(kKeyBoss, Boss.SimDescriptionId);
            }
            if (FormerBoss != null)
            {
                writer.WriteUint64(kKeyFormerBoss, FormerBoss.SimDescriptionId);
            }
            writer.WriteInt64(kKeyDateHired, this.mDateHired.Ticks);
            writer.WriteUint32(kKeyAgeWhenOccupationFirstStarted, (uint)this.mAgeWhenJobFirstStarted);
            writer.WriteInt32(kKeyHighestLevelAchieved, this.mHighestLevelAchievedVal);
            writer.WriteInt64(kKeyWhenCurLevelStarted, this.mWhenCurLevelStarted.Ticks);
            writer.WriteString(kKeyStageName, this.mStageName);
            return true;
        }

        /// <summary>
        /// Missing keys leave values unchanged, except the start age, which defaults to the owner's
        /// current age, and the stage name, which becomes empty. Bosses are resolved by id with
        /// SimDescription.Find.
        /// </summary>
        public virtual bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            ulong key;
            if (reader.ReadUint64(kKeyBoss, out key, 0))
            {
                Boss = SimDescription.Find(key);
            }
            if (reader.ReadUint64(kKeyFormerBoss, out key, 0))
            {
                FormerBoss = SimDescription.Find(key);
            }
            long val;
            if (reader.ReadInt64(kKeyDateHired, out val, 0))
            {
                mDateHired = new DateAndTime(val);
            }
            uint val2;
            reader.ReadUint32(kKeyAgeWhenOccupationFirstStarted, out val2, (uint)OwnerDescription.Age);
            mAgeWhenJobFirstStarted = (CASAgeGenderFlags)val2;
            reader.ReadInt32(kKeyHighestLevelAchieved, out this.mHighestLevelAchievedVal, this.mHighestLevelAchievedVal);
            if (reader.ReadInt64(kKeyWhenCurLevelStarted, out val, 0))
            {
                this.mWhenCurLevelStarted = new DateAndTime(val);
            }
            reader.ReadString(kKeyStageName, out this.mStageName, string.Empty);
            return true;
        }
        #endregion IExportableContent

        #region OccupationEntryUI Helpers
        public ulong CareerGuid
        {
            get
            {
                return (ulong)this.mCareerGuid;
            }
        }

        public bool IsOwnerFemale
        {
            get
            {
                return OwnerDescription.IsFemale;
            }
        }

        public ISimDescription CareerBoss
        {
            get
            {
                return Boss;
            }
        }

        public virtual string DaysWithTests
        {
            get
            {
                return "";
            }
        }

        public virtual string GetHoursTillWork
        {
            get
            {
                return GetHoursUntilWorkString();
            }
        }

        /// <summary>
        /// Missing work here means having a visible job while not at work.
        /// </summary>
        public virtual bool MissingWork
        {
            get
            {
                return (this.PlayerVisibleJobCount > 0) && !this.IsAtWork;
            }
        }

        public virtual bool ShouldShowJobTrackerTooltip
        {
            get
            {
                return false;
            }
        }

        public virtual int NumActiveJobs
        {
            get
            {
                if (this.mJobs == null)
                {
                    return 0;
                }
                int num = 0;
                foreach (Job job in this.mJobs.Values)
                {
                    if (job.MapTagEnabled)
                    {
                        num++;
                    }
                }
                return num;
            }
        }

        public Dictionary<uint, TaskInfo> ActiveJobTasks
        {
            get
            {
                return this.ConvertTasksToTaskInfo();
            }
        }

        /// <summary>
        /// Reads CurrentJob without a check, so call it only when a current job exists.
        /// </summary>
        public string ActiveJobTitle
        {
            get
            {
                return this.CurrentJob.JobTitle;
            }
        }

        public virtual Tooltip JobTrackerTooltip()
        {
            return null;
        }

        public virtual List<string> ActiveJobExtraInfo()
        {
            return null;
        }

        public virtual bool HasOpenHours
        {
            get
            {
                return false;
            }
        }

        public virtual bool UseGotoWorkButton
        {
            get
            {
                return true;
            }
        }

        public virtual ulong ActiveCareerLotID
        {
            get
            {
                return 0;
            }
        }

        public virtual void OnCheatPerformance(float f)
        {
        }

        /// <summary>
        /// Shown when the retired career is this occupation and the owner has no current
        /// occupation.
        /// </summary>
        public virtual bool ShowRetiredCareerUI
        {
            get
            {
                if ((this.OwnerDescription != null) && (this.OwnerDescription.CareerManager != null) && (this.OwnerDescription.CareerManager.RetiredCareer != null) && (this.OwnerDescription.CareerManager.RetiredCareer.Guid == this.mCareerGuid))
                {
                    return this.OwnerDescription.CareerManager.Occupation == null;
                }
                return false;
            }
        }

        public int AmountEarnedFromLastJob
        {
            get
            {
                return this.MoneyEarnedFromLastJob;
            }
        }

        public virtual bool UsesJobTracker
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasEmployer
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Greys out the offer only when the Sim already has this same occupation. A missing Sim or
        /// description allows it.
        /// </summary>
        public virtual bool CanAcceptCareer(ObjectGuid simGuid, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Sim sim = GameObject.GetObject<Sim>(simGuid);
            if (sim != null)
            {
                SimDescription simDescription = sim.SimDescription;
                if (simDescription == null)
                {
                    return true;
                }
                if (simDescription.Occupation == null || simDescription.Occupation.Guid != Guid)
                {
                    return true;
                }

                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(simDescription.IsFemale, "Gameplay/Occupation:GreyedOutUiTooltipAlreadyHasOccupation", new object[] { simDescription }));
                return false;
            }
            return true;
        }

        private Dictionary<uint, TaskInfo> ConvertTasksToTaskInfo()
        {
            return ConvertTasksToTaskInfo(true);
        }

        /// <summary>
        /// Builds one entry per distinct task of the current job, counting how often it appears and
        /// how many are still pending. Example: tasks A, A, B with pending A gives A as 1 of 2 and
        /// not done, and B as done. Without a pending list, nothing counts as done. Tasks lacking
        /// static or tracked-as data are left out.
        /// </summary>
        protected Dictionary<uint, TaskInfo> ConvertTasksToTaskInfo(bool bShowCounts)
        {
            Dictionary<uint, TaskInfo> taskDictionary = new Dictionary<uint, TaskInfo>();

            OccupationStaticData occupationStaticData = GetOccupationStaticData();
            if ((occupationStaticData == null) || (this.CurrentJob == null)) { return taskDictionary; }
            List<TaskId> tasks = this.CurrentJob.Tasks;
            if (tasks == null) { return taskDictionary; }
            TaskStaticData taskStaticData;
            TrackedAsStaticData trackedAsStaticData;
            foreach (TaskId task in tasks)
            {
                if (occupationStaticData.TaskStaticDataMap.TryGetValue((uint)task, out taskStaticData) && occupationStaticData.TrackedAsStaticDataMap.TryGetValue(taskStaticData.TrackedAs, out trackedAsStaticData))
                {
                    if (taskDictionary.ContainsKey((uint)task)) { continue; } // Cannot rely on the list being unique, so skip tasks that were already added.

                    int total = 0;
                    foreach (TaskId taskToCount in CurrentJob.Tasks) { if (taskToCount == task) { total++; } }
                    bool taskAccomplished = false;
                    int remaining = total;
                    List<TaskId> pendingTasks = this.CurrentJob.PendingTasks;
                    if (pendingTasks != null)
                    {
                        remaining = 0;
                        foreach (TaskId pending in pendingTasks) { if (pending == task) { remaining++; } }
                        taskAccomplished = (remaining == 0);
                    }
                    // Plural text is requested when the task appears more than once.
                    string subject = LocalizeTrackedAsString(Guid, task, total > 1);
                    string lbl = subject;
                    if (trackedAsStaticData.TrackedAsType == TaskTrackedAsTypes.CountOutOfTotal)
                    {
                        if (bShowCounts) { lbl = Localization.LocalizeString("Gameplay/ActiveCareer/TaskTracking:CountOutOfTotal", new object[] { subject, (total - remaining), total }); }
                        else { lbl = Localization.LocalizeString("Gameplay/ActiveCareer/TaskTracking:Total", new object[] { subject, total }); }
                    }
                    TaskInfo info = new TaskInfo(lbl, taskAccomplished);
                    taskDictionary.Add((uint)task, info);
                }
            }
            return taskDictionary;
        }

        public virtual bool IsAcademicCareer
        {
            get
            {
                return false;
            }
        }

        public virtual int DaysUntilFinals
        {
            get
            {
                return -1;
            }
        }

        public virtual bool HasTermStarted
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsMotiveUnlocked
        {
            get
            {
                return false;
            }
        }

        public virtual string AcademicResponsibilitiesTooltip
        {
            get
            {
                return "";
            }
        }
        #endregion

        #region Event Processing (Wasteful NPC Improvement [Event Driven Craplet])
        internal static void OnBulldozeLot(Lot lot)
        {
            Occupation.InvalidateAllJobsOnLot(lot);
        }

        internal static void OnHouseholdEvicted(Sims3.Gameplay.CAS.Household household)
        {
            Lot lot = household.LotHome;
            Occupation.InvalidateAllJobsOnLot(lot);
        }

        /// <summary>
        /// Works over a copy of each job list, so jobs can leave while the loop runs.
        /// </summary>
        public static void InvalidateAllJobsOnLot(Lot lot)
        {
            foreach (Sim sim in Queries.GetObjects<Sim>())
            {
                Occupation occupation = sim.Occupation;
                if ((occupation != null) && (occupation.Jobs != null))
                {
                    List<Job> jobs = new List<Job>(occupation.Jobs);
                    foreach (Job job in jobs)
                    {
                        if (job.Lot == lot)
                        {
                            job.LeaveJob(Career.LeaveJobReason.kJobBecameInvalid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaves jobs whose lot no longer suits them: residential jobs on non-residential lots,
        /// commercial jobs on non-community lots, mixed jobs on lots of neither type, and rabbit
        /// hole jobs whose rabbit hole moved away or was destroyed. Only the occupations of the
        /// active household are checked.
        /// </summary>
        public static void ValidateJobConsistencyWithLotType(Lot lot)
        {
            if (lot == null) { return; }

            List<Occupation> occupationOnLot = GetActiveHouseholdOccupations();
            if (occupationOnLot == null) { return; }

            LotType lotType = lot.LotType;
            foreach (Occupation occupation in occupationOnLot)
            {
                Job job = occupation.FindJobForLot(lot, false);
                if (job != null)
                {
                    bool foundMatchingType = false;
                    switch (job.Specification.mJobDestinationType)
                    {
                        case JobDestinaitonType.Residential:
                            foundMatchingType = !lot.IsResidentialLot;
                            break;
                        case JobDestinaitonType.Commercial:
                            foundMatchingType = !lot.IsCommunityLot;
                            break;
                        case JobDestinaitonType.ResidentialAndCommercial:
                            foundMatchingType = (lotType != LotType.Residential) && (lotType != LotType.Commercial);
                            break;
                        case JobDestinaitonType.RabbitHole:
                        case JobDestinaitonType.RabbitHoleLot:
                            Sims3.Gameplay.Abstracts.RabbitHole rabbitHole = job.RabbitHole;
                            foundMatchingType = (rabbitHole.LotCurrent != lot) || (rabbitHole.HasBeenDestroyed);
                            break;
                    }
                    if (foundMatchingType)
                    {
                        job.LeaveJob(Career.LeaveJobReason.kJobBecameInvalid);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when no active household Sim has an occupation.
        /// </summary>
        private static List<Occupation> GetActiveHouseholdOccupations()
        {
            List<Occupation> jobsOnLot = null;
            Household activeHousehold = Household.ActiveHousehold;
            if (activeHousehold != null)
            {
                foreach (Sim sim in activeHousehold.Sims)
                {
                    Occupation occupation = sim.Occupation;
                    if (occupation != null)
                    {
                        if (jobsOnLot == null)
                        {
                            jobsOnLot = new List<Occupation>();
                        }
                        jobsOnLot.Add(occupation);
                    }
                }
            }
            return jobsOnLot;
        }
        #endregion

        /// <summary>
        /// The base implementation reports no boosted starting level with -1.
        /// </summary>
        public virtual int CalculateBoostedStartingLevel()
        {
            return -1;
        }
    }
}
