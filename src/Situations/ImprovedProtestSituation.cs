/*
 * Runs a scheduled protest on a lot as a parent situation. A daily alarm may create an NPC
 * protest, and Create arms alarms for a warning notice, the start, a mid-protest notice and the
 * end. At the start the organizer places a jig with a podium and banner, and a child state
 * (standard, hunger strike or riot) is set. A repeating pulse then decays the score, turns it into
 * a head count, and recruits or drops NPC protesters through a reaction broadcast. Protesters are
 * tracked as description ids in lists shared by the pulse, the arrival callbacks and the
 * interactions, which find the situation by lot, organizer or membership. At the end the score is
 * scaled into an outcome whose child state rewards, disperses or sends police, then calls back to
 * exit the parent.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Queries = Sims3.Gameplay.Queries;
using Route = Sims3.SimIFace.Route;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Situations
{
    /// <summary>
    /// Situation holds the Ground work to implement the User Directed Improved Protest.
    /// ImprovedProtestSituation is the main Parent Situation to start the whole process.
    /// </summary>
    public class ImprovedProtestSituation : RootSituation
    {
        /// <summary>
        /// Keys for picket sign art, in the same order as mPicketSignFileNames, so a key's integer
        /// value indexes that array; the last member has the value 32, matching mLastSignEnumIndex.
        /// </summary>
        public enum PicketSignKey
        {
            SignPicketAtoms,
            SignPicketClown,
            SignPicketComputer,
            SignPicketHandcuffs,
            SignPicketNoAstronauts,
            SignPicketNoBeetles,
            SignPicketNoJellyfish,
            SignPicketNoLamas,
            SignPicketNoLochNessMonster,
            SignPicketNoMasks,
            SignPicketNoRings,
            SignPicketNoUnicorn,
            SignPicketPoliceCar,
            SignPicketRadioactive,
            SignPicketYeti,
            SignPicketDoctors,
            SignPicketFirefighters,
            SignPicketFishing,
            SignPicketGardening,
            SignPicketInteriorDesign,
            SignPicketInventing,
            SignPicketNectar,
            SignPicketPainting,
            SignPicketPhotography,
            SignPicketPrivateInvestigators,
            SignPicketSculpting,
            SignPicketStylists,
            SignPicketWantedSims,
            SignPeopleAreNotHappyEnough,
            SignPeopleAreTooPoor,
            SignWorldResourcesTooLow,
            SignUnderskilled,
            SignHarshGradingAtUniversity
        }

        /// <summary>
        /// Result chosen by CalculateOutcomeFromScore; DoEndProtest maps each value to its own
        /// outcome child state.
        /// </summary>
        public enum ProtestOutcomeType
        {
            BrokenUpByPolice,
            LostMomentum,
            Victory
        }

        /// <summary>
        /// Highest index into mPicketSignFileNames, which holds 33 entries;
        /// ChooseProtestSignPicture uses it as the bound for its random index.
        /// </summary>
        private const int mLastSignEnumIndex = 32;

        #region Performance Variables       
        /// <summary>
        /// Set by EndProtestCallback; once true, the daily ScheduleTodaysprotest exits this
        /// situation before it rolls for a new one.
        /// </summary>
        protected bool mIsOkToDisposeDuringScheduleTodaysProtest = false;
        /// <summary>
        /// Organizer kept as a description id rather than a Sim, so OrganizerAsSim resolves it on
        /// each call and returns null while the sim is not instantiated.
        /// </summary>
        protected ulong mProtestOrganizer;
        /// <summary>
        /// Ids of NPC protesters added on arrival; counts against ProtesterLimit and is the count
        /// the pulse compares with the attendance target.
        /// </summary>
        protected List<ulong> mProtesters = new List<ulong>();
        /// <summary>
        /// Ids queued by GatherBroadcastCallback to walk over but not yet arrived; the pulse waits
        /// on them, and KillRemainingPotentialProtestors cancels their queues.
        /// </summary>
        protected List<ulong> mPotentialProtestors = new List<ulong>();
        /// <summary>
        /// Ids of sims who joined by player choice through AddUserDirectedProtestor; kept apart so
        /// they bypass the head-count check and are never picked for removal by the pulse.
        /// </summary>
        protected List<ulong> mUserDirectedProtesters = new List<ulong>();
        /// <summary>
        /// Ids the recruiting broadcast reached but CanProtest rejected; the pulse adds up to 20 of
        /// them to the broadcast budget and clears the list when attendance is met or enough sims
        /// are on their way.
        /// </summary>
        protected List<ulong> mSimsThatFailToJoin = new List<ulong>();
        /// <summary>
        /// Running score on the 100 point scale used by the outcome thresholds; raised by actions
        /// and flyers, lowered by pulse decay, and multiplied in place when the outcome is
        /// computed.
        /// </summary>
        protected float mProtestScore;
        /// <summary>
        /// Official start time; SetupAlarms measures all four alarms from it.
        /// </summary>
        protected DateAndTime mProtestTime;
        /// <summary>
        /// Attendance target; it starts at 100, so CanProtest admits NPCs freely until the first
        /// pulse recomputes it from the score as a value from 1 to 13.
        /// </summary>
        protected int mProtestAttendanceMax = 100;
        /// <summary>
        /// Sign material chosen from the cause in the constructor; CarryPicketSign applies it to
        /// the picket sign.
        /// </summary>
        private string mCurProtestSignName = string.Empty; 
        #endregion

        #region BaseClass Access
        /// <summary>
        /// Length of the victory state; its alarm calls OutcomeHandled, which exits the parent.
        /// </summary>
        [Tunable, TunableComment("The time in sim minutes that the sims will celebrate their victory")]
        protected static float kProtestCelebrationDuration = 15.0f;

        [Tunable, TunableComment("The amount of lifetime happiness from a victorious protest")]
        public static float kLifetimeHappinessRewardFromCause = 15f;

        /// <summary>
        /// Passed with kSpawnerCountRewardFromCause to ObjectSpawner.SetProtestBoosts after a
        /// resources-too-low victory; SpawnerAlarmCallback resets both once kTimeToAffectSpawners
        /// days have passed.
        /// </summary>
        [Tunable, TunableComment("The percent to amplify spawning - 1.0+ because it's a multiplier")]
        protected static float kSpawnerPercentRewardFromCause = 1.0f;

        [Tunable, TunableComment("The boost to # spawned - 0+ because it's added")]
        protected static int kSpawnerCountRewardFromCause = 1;

        [Tunable, TunableComment("The percent to amplify skill learning - 1.0+ because it's a multiplier")]
        public static float kSkillIncreasePctRewardFromCause = 1f;

        /// <summary>
        /// Delay in days for the global alarm that resets the spawner boost.
        /// </summary>
        [Tunable,TunableComment("The time in days spawning is boosted")]
        protected static float kTimeToAffectSpawners = 1f;

        [Tunable, TunableComment("The percent to boost grades - 0.0 - 1.0")]
        protected static float kGradeBoostPctRewardFromCause = 1f;

        /// <summary>
        /// Fraction passed to GiveRaiseFromProtestReward for each active household career after a
        /// low-wages victory; 0.15 is a 15 percent raise.
        /// </summary>
        [Tunable, TunableComment("The percent raise to give sims when successfully protesting low wages - 0.0 - 1.0")]
        protected static float kRaisePctRewardFromCause = 0.15f;
        #endregion

        #region Protest Tuning
        /// <summary>
        /// Hours before the start for the warning notice; with the default of 4 and a start 6 hours
        /// away, SetupAlarms fires it after 2 hours.
        /// </summary>
        [Tunable,TunableComment("The time in sim hours before the protest to show the tns")]
        protected static float kProtestTNSHoursBefore = 4.0f;

        /// <summary>
        /// Indexed by the integer value of the situation type; SetupAlarms adds this many hours to
        /// the start time to get the end alarm.
        /// </summary>
        [Tunable, TunableComment("The duration of the protest once it has officially started in sim hours")]
        protected static float[] kProtestDuration = { 0.0f, 1.0f, 1.0f, 1.0f };

        /// <summary>
        /// Same indexing as kProtestDuration; hours after the start for MidProtestTNSCallback. With
        /// the defaults it equals the duration, so the notice fires at the same delay as the end
        /// alarm.
        /// </summary>
        [Tunable, TunableComment("Sim hours into the protest to give them a TNS describing the state of the protest")]
        protected static float[] kMidProtestNoticeTime = { 0.0f, 1.0f, 1.0f, 1.0f };

        /// <summary>
        /// Upper bound of the uniform random factor CalculateOutcomeFromScore applies after the
        /// difficulty and skill multipliers; kMinRandomOutcomeMultiplier is the lower bound.
        /// </summary>
        [Tunable, TunableComment("The max size of the modifier to apply to the outcome of the protest")]
        protected static float kMaxRandomOutcomeMultiplier = 1.5f;

        [Tunable, TunableComment("The min size of the modifier to apply to the outcome of the protest")]
        protected static float kMinRandomOutcomeMultiplier = 0.75f;

        /// <summary>
        /// Outcome boundaries: a final score at or below 25 means broken up, at or below 65 means
        /// lost momentum, and anything higher is victory. MidProtestTNSCallback compares against
        /// the same values with strict less-than.
        /// </summary>
        [Tunable,TunableComment("The protest score under which da popo breaks up the protest - 100 point scale")]
        protected static float kBrokenUpOutcomeThreshold = 25f;

        [Tunable, TunableComment("The protest score under which momentum was lost (provided it wasn't broken up) - 100 point scale")]
        protected static float kLostMomentumOutcomeThreshold = 65f;
        #endregion

        #region Protest Score Variables
        /// <summary>
        /// Interval of the repeating pulse alarm; PulseOneShot multiplies the per-minute decay by
        /// it, so each pulse subtracts 15 minutes' worth.
        /// </summary>
        [Tunable,TunableComment("The time between protest self updates in sim minutes")]
        protected static float kPulseTime = 15.0f;
        /// <summary>
        /// Shared parameters for the recruiting broadcast; PulseOneShot rewrites
        /// MaxSimsToProcessPerTick before each broadcast, so the value carries over between
        /// protests.
        /// </summary>
        [Tunable, TunableComment("ImprovedProtestType broadcaster.")]
        static ReactionBroadcasterParams kProtestBroadcastParams = new ReactionBroadcasterParams();
        /// <summary>
        /// Twelve ascending thresholds scanned by ConvertScoreToAttendence; each one the score
        /// strictly exceeds adds one to a base of one.
        /// </summary>
        [Tunable,TunableComment("ImprovedProtestType score attendance thresholds.  If the protest score is over the amount attendence will increase by 1.")]
        static float[] kProtestAttendenceThresholds = { 0, 10, 20, 30, 40, 50, 60, 70, 80, 85, 90, 95};
        /// <summary>
        /// Inner and outer radius of the ring around the podium that TryRouteNearProtestCenter
        /// plans to; the outer value also limits the fallback route toward the organizer.
        /// </summary>
        [Tunable, TunableComment("DONT CHANGE UNLESS YOU KNOW WHAT YOU ARE DOING.  Units: meters/tiles Minimum Radius " +
            "for routing to city hall for protest")]
        private static float kMinProtestRadius = 0f;
        [Tunable, TunableComment("DONT CHANGE UNLESS YOU KNOW WHAT YOU ARE DOING.  Units: meters/tiles Max Radius " +
            "for routing to city hall for protest")]
        private static float kMaxProtestRadius = 15f;
        #endregion

        #region Celebration Tuning
        /// <summary>
        /// Tuning handed to Sim.Celebrate by both victory celebration interactions.
        /// </summary>
        [Tunable, TunableComment("Tuning for sims celebrating during the great success celebration.")]
        private static Sim.Celebrate.Tuning kCelebrationOfGreatSuccessTuning =
            new Sim.Celebrate.Tuning();
        #endregion

        #region NPC ImprovedProtestType Scheduling Tunables
        /// <summary>
        /// Probability, indexed from Sunday at 0 to Saturday at 6 as SimClock.DayToInt returns,
        /// that ScheduleTodaysprotest goes on to schedule a protest.
        /// </summary>
        [Tunable,TunableComment("Chances (0 to 1) of each day of the week having an NPC ImprovedProtestType.  Format: "+
            "(chanceSun, chanceMon, chanceTues, chanceWed, chanceThurs, chanceFri, chanceSat).")]
        static float[] kChanceOfProtestForDaysOfWeek = { 0.2f, 0.5f,  0.5f, 0.5f, 0.5f, 0.75f, 0.8f };
        /// <summary>
        /// Each day's array holds the earliest, latest and preferred start hours; kprotestTimes
        /// collects the seven arrays by day index.
        /// </summary>
        [Tunable, TunableComment("Valid ImprovedProtestType times on Sundays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  "+
            "Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
        static float[] kProtestTimesSunday = { 16.0f, 20.0f, 18.0f };
        [Tunable, TunableComment("Valid ImprovedProtestType times on Mondays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  " +
            "Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
        static float[] kProtestTimesMonday = { 17.5f, 20.5f, 19.5f };
        [Tunable,TunableComment("Valid ImprovedProtestType times on Tuesdays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  " +
            "Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
        static float[] kProtestTimesTuesday = { 17.5f, 20.5f, 19.5f };
        [Tunable, TunableComment("Valid ImprovedProtestType times on Wednesdays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  " +
            "Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
        static float[] kProtestTimesWednesday = { 17.5f, 20.5f, 19.5f };
        [Tunable,TunableComment("Valid ImprovedProtestType times on Thursdays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  " +
            "Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
        static float[] kProtestTimesThursday = { 17.5f, 20.5f, 19.5f };
        [Tunable, TunableComment("Valid ImprovedProtestType times on Fridays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  " +
            "Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
        static float[] kProtestTimesFriday = { 17.5f, 22.0f, 21.0f };
        [Tunable, TunableComment("Valid ImprovedProtestType times on Saturdays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  " +
            "Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
        static float[] kProtestTimesSaturday = { 16.0f, 22.0f, 21.0f };
        /// <summary>
        /// Probability of using the preferred hour; otherwise ScheduleTodaysprotest draws a uniform
        /// hour between the earliest and latest.
        /// </summary>
        [Tunable,TunableComment("When we're calculating the time at which an NPC ImprovedProtestType starts, this variable is the "+
            "chance that we force it to start at the 'preferred' time for the current day of the week "+
            "(i.e. the 3rd values in the kProtestTimesMonday, kProtestTimesTuesday, etc. arrays).")]
        static float kChanceForcePreferredStartTime = 0.5f;
         /// <summary>
         /// Hour of the daily alarm added in PostWorldLoad; a start hour that has already passed at
         /// that time makes the day skip.
         /// </summary>
         [Tunable,TunableComment("Each day at this hour we roll to see if we're going to schedule a ImprovedProtestType for later in the "+
            "day.  Set to 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  Pick a value that won't have any NPC Parties going on (late enough " +
            "that the last night's ImprovedProtestType will be over, but early enough that there are still a number of hours before the " +
            "earliest possible start time for any day's ImprovedProtestType).")]
        static float kScheduleHour = 4.0f;
        #endregion

        #region Publics and Callbacks
        /// <summary>
        /// Handles kept so CleanUp can remove every pending alarm; kInvalidHandle marks one never
        /// added.
        /// </summary>
        private AlarmHandle mPreProtestTNSAlarmHandle = AlarmHandle.kInvalidHandle;
        private AlarmHandle mProtestBeginAlarmHandle = AlarmHandle.kInvalidHandle;
        private AlarmHandle mProtestEndAlarmHandle = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Notice kept so StartProtestCallback and CleanUp can close it early; mMidProtestTNS is
        /// kept the same way for CleanUp.
        /// </summary>
        StyledNotification mProtestAboutToBeginTNS = null;
        AlarmHandle mMidProtestTNSAlarmHandle = AlarmHandle.kInvalidHandle;
        StyledNotification mMidProtestTNS = null;
        /// <summary>
        /// Set by Riot.Init when the riot state begins.
        /// </summary>
        protected bool mIsStarted = false;
        /// <summary>
        /// Repeating pulse alarm owned by the organizer. It also marks that the pulse has started,
        /// since FinishedGotToImprovedProtest only creates it while the handle is invalid.
        /// </summary>
        protected AlarmHandle mPulse = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Selects the child state in StartProtestCallback and the banner and barrels in
        /// PlaceObjects, and indexes the duration and mid-notice arrays.
        /// </summary>
        protected ImprovedProtestSituationType mSituationType;
        protected ImprovedProtestCauses mCause;
        /// <summary>
        /// Arrival and setup handlers of the active child state, bound in StartProtestCallback; the
        /// arrival handler gives each newcomer the state's behavior.
        /// </summary>
        protected Callback mChildOnArrivalCallback = null;
        protected Callback mChildOnFinishedSetupCallback = null;
        private ProtestOutcomeType mOutcome;
        /// <summary>
        /// Difficulty read from kCauseDifficulty by cause; it must stay within 0 to 2 because it
        /// indexes every three-entry difficulty array.
        /// </summary>
        private int mProtestDifficulty = 0;
        /// <summary>
        /// Sim minutes left before decay resumes; AddToProtestScore resets it, and each pulse
        /// subtracts kPulseTime from it instead of decaying the score.
        /// </summary>
        private float mDecayDelayPostAction;
        

        #endregion

        #region Statics
        /// <summary>
        /// Day arrays by DayToInt index with Sunday at 0, built from the array references when the
        /// class initializes.
        /// </summary>
        private static float[][] kprotestTimes =  {kProtestTimesSunday, kProtestTimesMonday,   kProtestTimesTuesday,   kProtestTimesWednesday, kProtestTimesThursday, kProtestTimesFriday, kProtestTimesSaturday};

        /// <summary>
        /// Indexed by the cause's integer value with Invalid at 0; the constructor reads it for
        /// mProtestDifficulty.
        /// </summary>
        [Tunable, TunableComment("The difficulty rating of a given protest: 0-2, where 0 is low and 2 is high")]
        public static uint[] kCauseDifficulty = new uint[35]; // change this array length with new causes

        /// <summary>
        /// Score lost per sim minute by difficulty. With the 15 minute pulse, difficulty 2 loses 15
        /// points per pulse, difficulty 1 loses 7.5 and difficulty 0 loses 1.5.
        /// </summary>
        [Tunable,TunableComment("Rate of decay in score per minute of sim time based on protest difficulty")]
        public static float[] kDecayPerMinute = new float[3] { 0.1f, 0.5f, 1.0f };

        /// <summary>
        /// Flyer bonus by difficulty: 10 points on an easy cause, 1 on a hard one. Unlike
        /// AddToProtestScore, AddToProtestScoreFromHandoutFlyer does not reset the decay pause.
        /// </summary>
        [Tunable,TunableComment("ImprovedProtestType score bonus for handing out a flyer")]
        static float[] kScoreBonusAddedPerSuccessfulFlyerHandout = new float[3]{ 10f, 5f, 1f };

        /// <summary>
        /// First multiplier in CalculateOutcomeFromScore, by difficulty, so a hard cause keeps 75
        /// percent of its score.
        /// </summary>
        [Tunable,TunableComment("ImprovedProtestType score bonus for handing out a flyer")]
        static float[] kDifficultyMultiplierOnOutcomeCalculation = new float[3] { 1.0f, 0.9f, 0.75f };

        /// <summary>
        /// Indexed by the organizer's rebel influence skill level from 0 to 10; levels below 5 give
        /// no bonus and level 10 doubles the score.
        /// </summary>
        [Tunable,TunableComment("ImprovedProtestType score bonus for handing out a flyer")]
        static float[] kRebelSkillLevelMultiplierOnOutcomeCalculation = new float[11] { 1f, 1f, 1f, 1f, 1f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f, 2f };

        /// <summary>
        /// Decay pause after AddToProtestScore, by difficulty; 60 minutes is four 15 minute pulses
        /// with no decay.
        /// </summary>
        [Tunable,TunableComment("Time to delay decaying after an interaction on the protest in sim minutes")]
        static float[] kDecayDelayAfterActions = new float[3] {60.0f, 45.0f, 30.0f };

        /// <summary>
        /// Minutes after a flyer handout before CanCanvassSim allows the same sim again.
        /// </summary>
        [Tunable,TunableComment("Sim minutes before you can repeat canvass someone")]
        protected static float kCanvasTimeout = 60f;

        [Tunable, TunableComment("Rebel skill unlock level to be able to protest happiness.")]
        public static int kRebelUnlockLevelToProtestHappiness = 1;

        [Tunable, TunableComment("Rebel skill unlock level to be able to protest money.")]
        public static int kRebelUnlockLevelToProtestMoney = 1;

        [Tunable, TunableComment("Rebel skill unlock level to be able to protest spawners.")]
        public static int kRebelUnlockLevelToProtestSpawners = 1;

        [Tunable, TunableComment("Rebel skill unlock level to be able to protest grades.")]
        public static int kRebelUnlockLevelToProtestGrades = 1;

        [Tunable, TunableComment("Rebel skill unlock level to be able to protest skills.")]
        public static int kRebelUnlockLevelToProtestSkills = 1;

        [Tunable,TunableComment("ImprovedProtestType score increment for GiveImpassionedSpeech")]
        public static float kBonusFromGiveImpassionedSpeech = 5.0f;

        [Tunable,TunableComment("ImprovedProtestType score increment for RileTheCrowd")]
        public static float kBonusFromRileTheCrowd = 5.0f;

        [Tunable,TunableComment("ImprovedProtestType score increment for LeadAChant")]
        public static float kBonusFromLeadAChant = 5.0f;

        /// <summary>
        /// Base loop length of CarryPicketSign; a uniform offset of up to kRandomnessToDuration
        /// either way is added, so the default loop lasts 5 to 15 minutes.
        /// </summary>
        [Tunable,TunableComment("Time to loop in Carry Picket Sign before choosing another interaction, time in sim minutes 0+")]
        public static float kCarryPicketSignDuration = 10f;

        /// <summary>
        /// Base loop length of UseMegaphone; its offset is drawn from a Gaussian between the same
        /// plus and minus bounds.
        /// </summary>
        [Tunable,TunableComment("Time to loop in Megaphone rant before choosing another interaction, time in sim minutes 0+")]
        public static float kUseMegaphoneDuration = 10f;

        [Tunable,TunableComment("Max amount of random time added to megaphone and picket interactions to add variety.")]
        public static float kRandomnessToDuration = 5f;

        /// <summary>
        /// Percent chance rolled once per UseMegaphone run and passed to the animation as a
        /// parameter, as is kFeedbackChance below.
        /// </summary>
        [Tunable,TunableComment("Chance to get the 'Is this thing on?' reaction starting an interaction.  Float 0-100")]
        static float kFailTurnOnChance = 10f;

        [Tunable,TunableComment("Chance to have the megaphone feedback when starting an interaction.  Float 0-100")]
        static float kFeedbackChance = 10f;

        /// <summary>
        /// Minimum game days between the last Create call and the next NPC scheduling.
        /// </summary>
        [Tunable,TunableComment("Days to wait after a protest to schedule an NPC protest")]
        static float kDaysToWaitForNPCProtests = 1f;

        /// <summary>
        /// Elapsed game days at the last Create call; static, so it spans every protest, player or
        /// NPC.
        /// </summary>
        static float mLastDayHadProtest = 0f;

        /// <summary>
        /// Parameters for the broadcast that each RantLoop call sends from the ranter, feeding
        /// UseMegaphone.GatherBroadcastCallback.
        /// </summary>
        [Tunable, TunableComment("React to rant broadcaster.")]
        static ReactionBroadcasterParams kReactToRantBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Band a watcher keeps from the ranter; a watcher already between the two distances who
        /// can see the ranter only turns to face it.
        /// </summary>
        [Tunable, TunableComment("Minimum distance a sim will stand away from the ranter to watch.")]
        static float kMinWatchDistance = 3f;

        [Tunable, TunableComment("Maximum distance a sim will stand away from the ranter to watch.")]
        static float kMaxWatchDistance = 6f;

        /// <summary>
        /// Percent chance, per sim the rant broadcast reaches, that a non-protester queues
        /// WatchRanter.
        /// </summary>
        [Tunable, TunableComment("Percent chance to observe a ranting sim. 0-100 float")]
        static float kChanceToObserveRanter = 6f;

        /// <summary>
        /// Minimum sim minutes between reactions in WatchLoop.
        /// </summary>
        [Tunable, TunableComment("The time between reactions played by watching sims in sim minutes.")]
        public static float kTimeBetweenWatcherReactions;

        /// <summary>
        /// Animation state names that WatchLoop picks from.
        /// </summary>
        [Tunable, TunableComment("The time between reactions played by watching sims in sim minutes.")]
        public static string[] kReactionNames = new string[] { "Clap", "Cheer", "Boo", "Surprise" };

        /// <summary>
        /// Parameters for the single broadcast sent when the cop starts yelling.
        /// </summary>
        [Tunable,TunableComment("Police breakup reaction broadcaster.")]
        static ReactionBroadcasterParams kPoliceBreakupParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Range of the route-away each reached protester gets from the police broadcast,
        /// preferring the far end.
        /// </summary>
        [Tunable, TunableComment("Minimum distance in meters the sim will route away when the police yell at them.")]
        public static float kMinRetreatDistance = 25.0f;

        [Tunable, TunableComment("Maximum distance in meters the sim will route away when the police yell at them.")]
        public static float kMaxRetreatDistance = 50.0f;

        /// <summary>
        /// Length of the police megaphone loop in DoTimedLoop.
        /// </summary>
        [Tunable,TunableComment("Time in sim minutes for the cop to yell at protestors.")]
        public static float kTimeForPoliceYelling = 10f;

        [Tunable,TunableComment("Radius around the podium for the cop to reach when breaking up a protest.")]
        public static float kPoliceDistanceFromPodium = 10f;

        /// <summary>
        /// Percent chance that BaseProtest.StartProtestSpecificInteraction picks UseMegaphone over
        /// CarryPicketSign.
        /// </summary>
        [Tunable,TunableComment("Percent chance protester will do a megaphone interaction instead of a carry picket sign interaction.")]
        public static float kStandardProtestUseMegaphoneInteractionChance = 50f;

        /// <summary>
        /// Rolled with RandomChance01 on each picket or rant loop callback during a hunger strike.
        /// </summary>
        [Tunable,TunableComment("Percent chance protester will show the hungry thought bubble during a hunger strike.")]
        public static float kChanceForHungerThoughtBubble = 0.1f;

        /// <summary>
        /// Sign material names indexed by cause minus one, since the causes enum starts with
        /// Invalid at 0; the constructor picks by cause, ChooseProtestSignPicture by random index.
        /// </summary>
        public static string[] mPicketSignFileNames = 
        {  
           "SignPicketAtoms",
           "SignPicketClown",
           "SignPicketComputer",
           "SignPicketHandcuffs",
           "SignPicketNoAstronauts",
           "SignPicketNoBeetles",
           "SignPicketNoJellyfish",
           "SignPicketNoLamas",
           "SignPicketNoLochNessMonster",
           "SignPicketNoMasks",
           "SignPicketNoRings",
           "SignPicketNoUnicorn",
           "SignPicketPoliceCar",
           "SignPicketRadioactive",
           "SignPicketYeti",
           "SignPicketDoctor",
           "SignPicketFirefighter",
           "SignPicketFisher",
           "SignPicketGardener",
           "SignPicketInteriorDesigner",
           "SignPicketInventor",
           "SignPicketNectarMaker",
           "SignPicketPainter",
           "SignPicketPhotographer",
           "SignPicketPrivateEye",
           "SignPicketSculptor",
           "SignPicketStylist",
           "SignWanted",
           "SignPicketNotHappy",
           "SignPicketTooPoor",
           "SignPicketResourcesLow",
           "SignPicketUnderSkilled",
           "SignPicketHarshGrading"
        };

        /// <summary>
        /// Cause-specific balloon names with the same cause-minus-one indexing; an entry equal to
        /// string.Empty gives the cause no balloon, and GetSpeechBalloon skips it.
        /// </summary>
        public static string[] mSpeechBalloonNames =
        { 
            "balloon_atoms",
            "balloon_clown",
            "balloon_computer",
            "balloon_handcuffs",
            "balloon_astronaut",
            "balloon_beetles",
            "balloon_jellyfish",
            "balloon_llama",
            "balloon_lochness",
            "",
            "balloon_weddingrings",
            "balloon_unicorn",
            "balloon_policecar",
            "balloon_radioactive",
            "balloon_yeti",
            "balloon_stethoscope",
            "balloon_flames",
            "balloon_fishrod",
            "balloon_flowerpot",
            "balloon_house",
            "balloon_lightbulb",
            "balloon_flower",
            "balloon_painting",
            "balloon_camera",
            "",
            "",
            "",
            "balloon_burglar",
            "balloon_rain",
            "balloon_simoleon",
            "balloon_globe",
            "balloon_newspaper",
            "balloon_chalkboard"          
        };

        /// <summary>
        /// Generic balloons that are always in GetSpeechBalloon's pool.
        /// </summary>
        public static string[] mRandomSpeechBalloons = { "balloon_podium", "balloon_newspaper", "balloon_holdingHands", "balloon_finger" };

        /// <summary>
        /// Handle of the daily scheduling alarm; PostWorldShutdown removes it.
        /// </summary>
        private static AlarmHandle sScheduleProtestAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Icon names indexed directly by cause, so entry 0 lines up with Invalid and this array is
        /// one longer than the sign and balloon arrays.
        /// </summary>
        public static string[] kCauseIconNames =
        {
            "invalid",//no protest
            "w_protest_atom",//ProtesterH_Atoms
            "w_protest_clown",//ProtesterH_Clown
            "w_protest_computer",//ProtesterH_Computers
            "w_protest_handcuffs",//ProtesterH_Criminal
            "w_protest_astronaut",//ProtesterH_NoAstronaut
            "w_protest_ladybug",//ProtesterH_NoBeetle
            "w_protest_jellyfish",//ProtesterH_NoJellyfish
            "w_protest_llama",//ProtesterH_NoLama
            "w_protest_loch_ness",//ProtesterH_NoLockNessMonster
            "w_protest_burglar",//ProtesterH_NoMasks
            "w_protest_ring",//ProtesterH_NoRing
            "w_protest_unicorn",//ProtesterH_NoUnicorn
            "w_protest_police",//ProtesterH_NoUniforms
            "w_protest_radioactive",//ProtesterH_Radioactive
            "w_protest_yeti",//ProtesterH_Yeti
            "w_protest_doctor",//ProtesterP_Doctor
            "w_protest_firefighter",//ProtesterP_Firefighter
            "w_protest_fishing",//ProtesterP_Fisher
            "w_protest_earth",//ProtesterP_Gardener
            "w_protest_interior_design",//ProtesterP_Interior
            "w_protest_inventing",//ProtesterP_Inventor
            "w_protest_nectar",//ProtesterP_Nectar
            "w_protest_painting",//ProtesterP_Painter
            "w_protest_photography",//ProtesterP_Photographer
            "w_protest_investigator",//ProtesterP_Private
            "w_protest_sculpture",//ProtesterP_Sculptor
            "w_protest_stylist",//ProtesterP_Stylist
            "w_protest_criminal",//ProtesterP_Wanted
            "w_not_enough_happiness_cause_topic",//Global_NoHappy
            "w_low_wages_cause_topic",//Global_TooPoor
            "w_scarce_natural_resource",//Global_ResourceLow
            "w_lack_of_skill_protesting",//Global_Underskilled
            "w_unfair_grading_curve_cause_topic"//Global_TooHard
        };
        #endregion

        #region NPC Protest Scheduling
        /// <summary>
        /// Adds the daily scheduling alarm; nothing is scheduled on vacation or when the product
        /// version it checks is not installed.
        /// </summary>
        public static void PostWorldLoad()
        {
            if (GameUtils.IsOnVacation() || !GameUtils.IsInstalled(ProductVersion.EP4))
                return;

            // The alarm is never persisted, so it lasts only from this call until
            // PostWorldShutdown and has to be added again on each world load.
            sScheduleProtestAlarm = AlarmManager.Global.AddAlarmDay(kScheduleHour, DaysOfTheWeek.All,
                new AlarmTimerCallback(ScheduleTodaysprotest), "NPC ImprovedProtestType scheduling", AlarmType.NeverPersisted, null);
        }
        public static void PostWorldShutdown()
        {
            AlarmManager.Global.RemoveAlarm(sScheduleProtestAlarm);
            sScheduleProtestAlarm = AlarmHandle.kInvalidHandle;
        }
        /// <summary>
        /// Daily roll for an NPC protest. It exits protests that already ended, then stops if one
        /// ran too recently, the day's chance fails, or any protest still exists. It then picks a
        /// start hour, a lot among the event plazas and the city hall lot, a random instantiated
        /// non-player adult, and a non-global cause, and calls Create with a random score. Every
        /// exception is swallowed, so a failure just skips the day.
        /// </summary>
        static void ScheduleTodaysprotest()
        {
            try
            {
            // Ended protests are collected first and exited in a second loop, so no situation
            // exits while sAllSituations is being enumerated.
            List<Situation> protestsToRemove = new List<Situation>();
            foreach (Situation pSit in Situation.sAllSituations)
            {
                ImprovedProtestSituation protest = pSit as ImprovedProtestSituation;
                if (protest != null)
                {
                    if (protest.IsOkToDisposeDuringScheduleTodaysProtest)
                    {
                        protestsToRemove.Add(protest);
                    }
                }
            }

            foreach (Situation situation in protestsToRemove.ToArray())
            {
                situation.Exit();
            }

            // Example: the last protest was at day 10.2 and it is now day 11.0; the gap of 0.8 is
            // below the default 1 day wait, so nothing is scheduled.
            float days = SimClock.ElapsedTime(TimeUnit.Days);
            if (days - mLastDayHadProtest < kDaysToWaitForNPCProtests)
                return;

            // The day index selects both the chance and the time window. Any protest already
            // running on any lot also blocks the roll, so a new NPC protest never overlaps an
            // existing one.
            DaysOfTheWeek day = SimClock.CurrentDayOfWeek;
            int i = SimClock.DayToInt(day); //from 0... sunday to 6 ... saturday

            // Only roll checks if we still have a slot for an NPC ImprovedProtestType.
            if (RandomUtil.RandomChance01(kChanceOfProtestForDaysOfWeek[i]) == false || ImprovedProtestExists())
            {
                return;
            }

            // Don't bother scheduling if it's too late in the day.
            float[] timing = kprotestTimes[i];
            // Starts from the preferred hour; on a Monday that is 19.5, or, when the 0.5 chance
            // fails, a uniform draw between 17.5 and 20.5.
            float hourToTryStartingRange = timing[2];

            if (RandomUtil.RandomChance01(kChanceForcePreferredStartTime) == false)
            {
                hourToTryStartingRange = RandomUtil.GetFloat(timing[0], timing[1]);
            }

            // Hours from now; at the 4:00 roll, a 19.5 start is 15.5 hours ahead. A negative
            // result means the hour has already passed today.
            float hourToSchedule = hourToTryStartingRange - SimClock.CurrentTime().Hour;

            if (hourToSchedule < 0)
            {
                return;
            }

            // Converted to an absolute tick count for the protest start.
            long upcomingProtestTicks = SimClock.CurrentTicks + SimClock.ConvertToTicks(hourToSchedule, TimeUnit.Hours);

            DateAndTime timeToStart = new DateAndTime(upcomingProtestTicks);

            List<Lot> possibleLots = new List<Lot>();
            // Candidate lots are every small and large event plaza plus the lot of the first city
            // hall found.
            List<Lot> commercialLots = LotManager.GetCommercialLots(CommercialLotSubType.kEP4_EventPlazaSmall);
          
            if (commercialLots != null)
            {
                foreach (Lot lot in commercialLots)
                {
                    possibleLots.Add(lot);
                }
            }

            commercialLots = LotManager.GetCommercialLots(CommercialLotSubType.kEP4_EventPlazaLarge);
            if (commercialLots != null)
            {
                foreach (Lot lot in commercialLots)
                {
                    possibleLots.Add(lot);
                }
            }

            ICityHall[] cityHalls = Queries.GetObjects<ICityHall>();
            if (cityHalls != null && cityHalls.Length > 0)
            {
                Lot cityHallLot = cityHalls[0].LotCurrent;
                possibleLots.Add(cityHallLot);
            }

            if (possibleLots.Count < 1)
            {
                return;
            }

            Lot chosenLot = RandomUtil.GetRandomObjectFromList<Lot>(possibleLots);

            // Eligible organizers are not service sims, are young adults or older, are
            // instantiated, and are not controlled by the player.
            List<SimDescription> allSims = Household.AllSimsLivingInWorld();

            List<SimDescription> eligibleSims = new List<SimDescription>();
            foreach (SimDescription sim in allSims)
            {
                if(!sim.IsServicePerson && sim.YoungAdultOrAbove && sim.CreatedSim != null && !sim.CreatedSim.IsSelectable)
                    eligibleSims.Add(sim);
            }

            SimDescription chosenSim = RandomUtil.GetRandomObjectFromList<SimDescription>(eligibleSims);

            List<ImprovedProtestCauses> possibleCauses = new List<ImprovedProtestCauses>();

            // Every defined cause up to Global_TooHard except Invalid and the five Global causes,
            // so NPC protests never reach the household-wide rewards in HandleCauseAward.
            foreach (ImprovedProtestCauses cause in Enum.GetValues(typeof(ImprovedProtestCauses)))
            {
                if (cause != ImprovedProtestCauses.Global_NoHappy &&
                    cause != ImprovedProtestCauses.Global_TooPoor &&
                    cause != ImprovedProtestCauses.Global_ResourceLow &&
                    cause != ImprovedProtestCauses.Global_Underskilled &&
                    cause != ImprovedProtestCauses.Global_TooHard &&
                    cause <= ImprovedProtestCauses.Global_TooHard &&
                    cause != ImprovedProtestCauses.Invalid)
                {                 
                    possibleCauses.Add(cause);
                }
            }
            // Create returns null and does nothing when the chosen lot already hosts a protest.
            ImprovedProtestSituation newProtest = Create(chosenSim.CreatedSim, chosenLot, timeToStart, RandomUtil.GetInt(0,100),
                ImprovedProtestSituationType.StandardProtest, RandomUtil.GetRandomObjectFromList<ImprovedProtestCauses>(possibleCauses));
        }
            catch (Exception) { }
}
               
        #endregion

        protected ImprovedProtestSituation() { }

        /// <summary>
        /// Stores the organizer as an id and derives the sign name and difficulty from the cause.
        /// The cause must not be Invalid, since the sign array is read at cause minus one.
        /// </summary>
        protected ImprovedProtestSituation(Sim organizer, Lot lot, DateAndTime toStart, int initialScore, ImprovedProtestSituationType protestType, ImprovedProtestCauses cause)
            : base(lot)
        {
            mProtestOrganizer = organizer.SimDescription.SimDescriptionId;
            mProtestTime = toStart;
            mProtestScore = initialScore;
            mSituationType = protestType;
            mCause = cause;
            int causeIndex = ((int)mCause)-1;
            mCurProtestSignName = mPicketSignFileNames[causeIndex];
            mProtestDifficulty = (int)kCauseDifficulty[(int)mCause];
        }

        #region Core
        /// <summary>
        /// Tears the protest down. It closes the notices, removes the four scheduled alarms and the
        /// pulse, and cancels sims still walking over. It strips every protester of the role and
        /// situation interactions, restores motive decay, and sends NPCs home. Finally it destroys
        /// the jig and props and runs the base cleanup. Exceptions are swallowed, so a failure
        /// partway leaves the remaining steps undone.
        /// </summary>
        protected override void CleanUp()
        {
            try
            {
                if(mSimsCanvassed != null)
                {
                    mSimsCanvassed.Clear();
                    mSimsCanvassed = null;
                }
                 if (mProtestAboutToBeginTNS != null)
                 {
                     mProtestAboutToBeginTNS.CloseNow();
                     mProtestAboutToBeginTNS = null;
                 }
                 if (mMidProtestTNS != null)
                 {
                     mMidProtestTNS.CloseNow();
                     mMidProtestTNS = null;
                 }
                if (mPreProtestTNSAlarmHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mPreProtestTNSAlarmHandle);
                }
                 if (mProtestBeginAlarmHandle != AlarmHandle.kInvalidHandle)
                 {
                     AlarmManager.RemoveAlarm(mProtestBeginAlarmHandle);
                 }
                 if (mProtestEndAlarmHandle != AlarmHandle.kInvalidHandle)
                 {
                     AlarmManager.RemoveAlarm(mProtestEndAlarmHandle);
                 }
                 if (mMidProtestTNSAlarmHandle != AlarmHandle.kInvalidHandle)
                 {
                     AlarmManager.RemoveAlarm(mMidProtestTNSAlarmHandle);
                 }

                 KillRemainingPotentialProtestors();

                // Includes user-directed protesters; player sims are released but not sent home.
                List<Sim> sims = AllProtestorsAsSims();
                foreach (Sim sim in sims)
                {
                    if (sim != null && sim.InteractionQueue != null)
                    {
                        sim.RemoveRole(this);
                        sim.RemoveSituationSpecificInteractions(sim);
                        sim.InteractionQueue.CancelAllInteractions();
                        // Undoes the FreezeDecayEverythingExcept that AddBeAtProtestMotive applies
                        // to NPCs.
                        sim.Motives.RestoreDecays();
                        if (!sim.IsSelectable)
                        {
                            Sim.MakeSimGoHome(sim, false);
                        }
                    }
                }

                mProtesters.Clear();
                mUserDirectedProtesters.Clear();
                mSimsThatFailToJoin.Clear();

                if (mPulse != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mPulse);
                }

                DestroySetupObjects();
                base.CleanUp();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Entry point for making a protest; returns null and does nothing when the lot already has
        /// one. Otherwise an organizer with a blog app adds the social networking modifier to the
        /// starting score. The situation is then built, its four alarms are armed, and the static
        /// last-protest day is stamped so NPC scheduling waits.
        /// </summary>
        public static ImprovedProtestSituation Create(Sim organizer, Lot lot, DateAndTime toStart, int initialScore, ImprovedProtestSituationType protestType, ImprovedProtestCauses cause)
        {
            ImprovedProtestSituation situation = null;
            if (FindProtest(lot) == null)
            {
                // The organizer must be non-null, because its skill manager is read before any
                // other check.
                Sims3.Gameplay.Skills.SocialNetworkingSkill socialNSkill = organizer.SkillManager.GetElement(SkillNames.SocialNetworking) as Sims3.Gameplay.Skills.SocialNetworkingSkill;

                if (socialNSkill != null && socialNSkill.HasABlogApp())
                {
                    initialScore += socialNSkill.ModifierForProtestingAttendanceScore();
                }

                situation = new ImprovedProtestSituation(organizer, lot, toStart, initialScore, protestType, cause);
                situation.SetupAlarms();
                situation.ChooseProtestSignPicture();
                mLastDayHadProtest = SimClock.ElapsedTime(TimeUnit.Days);
            }
            return situation;
        }

        /// <summary>
        /// Linear scan of all situations that returns the first one whose organizer id matches the
        /// sim's; null when there is none.
        /// </summary>
        public static ImprovedProtestSituation FindProtestByOrganizer(Sim sim)
        {
            ImprovedProtestSituation protestSituation = null;
            foreach (Situation situation in Situation.sAllSituations)
            {
                ImprovedProtestSituation protest = situation as ImprovedProtestSituation;
                if (protest != null && protest.ProtestOrganizer == sim.SimDescription.SimDescriptionId)
                {
                    protestSituation = protest;
                    break;
                }
            }
            return protestSituation;
        }

        /// <summary>
        /// Searches only the situations listed on the sim's situation component, matching either
        /// the NPC list or the user-directed list; returns null for a null sim or a missing
        /// component.
        /// </summary>
        public static ImprovedProtestSituation FindProtestByProtestor(Sim sim)
        {
            ImprovedProtestSituation protestSituation = null;
            if (sim != null && sim.Autonomy != null && sim.Autonomy.SituationComponent != null && sim.Autonomy.SituationComponent.Situations != null)
            {
                foreach (Situation situation in sim.Autonomy.SituationComponent.Situations)
                {
                    ImprovedProtestSituation protest = situation as ImprovedProtestSituation;
                    if (protest != null)
                    {
                        if (protest.Protesters.Contains(sim.SimDescription.SimDescriptionId))
                        {
                            protestSituation = protest;
                            break;
                        }
                        else if (protest.mUserDirectedProtesters.Contains(sim.SimDescription.SimDescriptionId))
                        {
                            protestSituation = protest;
                            break;
                        }
                    }
                }
            }
            return protestSituation;
        }

        /// <summary>
        /// Keeps the first protest found on the lot even though the scan continues; null when there
        /// is none.
        /// </summary>
        public static ImprovedProtestSituation FindProtest(Lot lot)
        {
            ImprovedProtestSituation protestSituation = null;
            foreach (Situation situation in Situation.sAllSituations)
            {
                ImprovedProtestSituation protest = situation as ImprovedProtestSituation;
                if (protest != null && protest.Lot == lot && protestSituation == null)
                {
                    protestSituation = protest;
                }
            }
            return protestSituation;
        }

        /// <summary>
        /// True when a protest exists anywhere in the world; ScheduleTodaysprotest uses it to keep
        /// protests from overlapping.
        /// </summary>
        public static bool ImprovedProtestExists()
        {
            foreach (Situation sit in Situation.sAllSituations)
            {
                if (sit is ImprovedProtestSituation)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Immediate teardown of the protest on a lot: CleanUp, then Dispose, with no Exit and no
        /// outcome.
        /// </summary>
        public static void CancelNPCProtest(Lot onLot)
        {
            ImprovedProtestSituation improvedProtestSituation = ImprovedProtestSituation.FindProtest(onLot);
            if (improvedProtestSituation != null)
            {
                improvedProtestSituation.CleanUp();
                improvedProtestSituation.Dispose();
                improvedProtestSituation = null;
            }
        }

        /// <summary>
        /// Plans a route into the protest lot; the result only says whether the sim got there.
        /// </summary>
        public bool RouteToGatheringArea(Sim s)
        {
            Route route = s.CreateRoute();
            Lot.PlanRouteIntoLot(route, true, s);
            bool routeSuccessful = s.DoRoute(route);
            return routeSuccessful;
        }

        /// <summary>
        /// Finds the protest by the sim's current lot, so it returns false unless the sim already
        /// stands on a protest lot. It tries a ring 0 to 15 m around the podium; if there is no
        /// podium or that route fails, it routes within 15 m of the organizer instead. The result
        /// reports only the podium route, so false can still mean the sim walked to the organizer.
        /// </summary>
        public bool TryRouteNearProtestCenter(Sim s)
        {
            ImprovedProtestSituation protestSituation = ImprovedProtestSituation.FindProtest(s.LotCurrent);
            if (protestSituation == null)
            {
                return false;
            }

            bool successfullRoute = false;
            // if there is a Podium route near it
            if (protestSituation.Podium != null)
            {
                Route route = s.CreateRoute();
                route.PlanToPointRadialRange(protestSituation.Podium.Position, ImprovedProtestSituation.kMinProtestRadius, ImprovedProtestSituation.kMaxProtestRadius);
                route.DoRouteFail = false;
                successfullRoute = s.DoRoute(route);
            }

            // if no podium route near organizer
            if (protestSituation.OrganizerAsSim() != null && !successfullRoute)
            {
                s.RouteToDynamicObjectRadius(protestSituation.OrganizerAsSim(), ImprovedProtestSituation.kMaxProtestRadius, null);
            }

            return successfullRoute;
        }

        /// <summary>
        /// Gate for joining. It rejects sims in situations that rule out meta autonomy, service
        /// sims, and anyone already on either list. Player-directed joins skip the head count,
        /// while NPC joins need the NPC list below ProtesterLimit. Example: with a limit of 7 and 7
        /// NPCs present, an eighth NPC is refused but the player is still admitted.
        /// </summary>
        public bool CanProtest(Sim s, bool isUserDirected)
        {
            if (s.IsSimInSituationWhichRulesOutMetaAutonomy)
            {
                return false;
            }
            if (s.Service != null)
            {
                return false;
            }
            if (isUserDirected)
            {
                return !IsProtesting(s) && !IsUserDirectedProtesting(s);
            }
            else
            {
                return ((mProtesters.Count < ProtesterLimit) && !IsProtesting(s) && !IsUserDirectedProtesting(s));
            }
        }

        /// <summary>
        /// Checked by the picket interaction while a sim keeps protesting. A player sim acting on a
        /// direct order always passes, and an autonomous player sim needs full autonomy. After the
        /// situation and service checks, the NPC count must still be below the limit.
        /// </summary>
        public bool CanStillProtest(Sim s, bool isAutonomous)
        {
            if (s.IsSelectable)
            {
                if (!isAutonomous)
                {
                    return true;
                }
                if (AutonomyRestrictions.GetLevel() < AutonomyLevel.Full)
                {
                    return false;
                }               
            }

            if (s.IsSimInSituationWhichRulesOutMetaAutonomy)
            {
                return false;
            }
            if (s.Service != null)
            {
                return false;
            }

            return (mProtesters.Count < ProtesterLimit);
        }

        /// <summary>
        /// Time of the last flyer for each sim description id, read by CanCanvassSim and cleared in
        /// CleanUp.
        /// </summary>
        private Dictionary<ulong, DateAndTime> mSimsCanvassed = new Dictionary<ulong, DateAndTime>();//an simdescription id mapped to a simtime to keep track of who you can and cant canvass

        /// <summary>
        /// Records the canvassed sim's time, overwriting any older entry, and adds the
        /// difficulty-based flyer bonus; a null sim or description is ignored.
        /// </summary>
        public void AddToProtestScoreFromHandoutFlyer(Sim sim)
        {
            if (sim != null && sim.SimDescription != null)
            {
                if (mSimsCanvassed.ContainsKey(sim.SimDescription.SimDescriptionId))
                {
                    mSimsCanvassed[sim.SimDescription.SimDescriptionId] = SimClock.CurrentTime();
                }
                else
                {
                    mSimsCanvassed.Add(sim.SimDescription.SimDescriptionId, SimClock.CurrentTime());
                }
                mProtestScore += kScoreBonusAddedPerSuccessfulFlyerHandout[mProtestDifficulty];
            }
        }

        /// <summary>
        /// A sim never canvassed can always be canvassed; otherwise the time since its entry must
        /// exceed kCanvasTimeout. With 60 minutes, a sim handed a flyer at 18:00 becomes available
        /// again just after 19:00.
        /// </summary>
        public bool CanCanvassSim(Sim sim)
        {
            if (sim != null && sim.SimDescription != null && mSimsCanvassed != null && mSimsCanvassed.ContainsKey(sim.SimDescription.SimDescriptionId))
            {
                long ticks = SimClock.ConvertToTicks((float)kCanvasTimeout, TimeUnit.Minutes);
                // Builds the 60 minute span as a DateAndTime from a tick count, so it can be
                // compared with the difference of two times.
                DateAndTime timeout = new DateAndTime(ticks);

                return (SimClock.CurrentTime() - mSimsCanvassed[sim.SimDescription.SimDescriptionId] > timeout) ? true : false;
            }

            return true;
        }

        /// <summary>
        /// Adds the amount and restarts the decay pause for the current difficulty. For example, 30
        /// minutes on a hard cause means the next two pulses skip decay.
        /// </summary>
        public void AddToProtestScore(float amount)
        {
            mProtestScore += amount;
            mDecayDelayPostAction = kDecayDelayAfterActions[mProtestDifficulty];
        }
        #endregion
        #region Setup Objects
        /// <summary>
        /// Jig and props placed by StartImprovedProtest. The breakup cop later plans a route to a
        /// slot on this jig.
        /// </summary>
        private Jig mSetupJig = null;
        private List<IGameObject> mObjects = null;
        IPodium mPodium = null;
        /// <summary>
        /// The list must be non-empty with the podium first, as PlaceObjects creates it; the podium
        /// is then marked in use for this protest type.
        /// </summary>
        public void StoreSetupObjects(Jig fromSetup, List<IGameObject> objects)
        {
            mSetupJig = fromSetup;
            mObjects = objects;
            mPodium = mObjects[0] as IPodium;
            mPodium.SetInUseAtProtest(mSituationType);
        }

        /// <summary>
        /// Destroys the props and the jig. A podium still in use is told to destroy itself later
        /// instead of being removed from under its user; everything else is destroyed and disposed
        /// at once. Every field ends null, so a second call does nothing.
        /// </summary>
        public void DestroySetupObjects()
        {
            if (mObjects != null)
            {
                foreach (IGameObject obj in mObjects)
                {
                    if (obj == mPodium && mPodium.InUse)
                    {
                        mPodium.SetToSelfDestroy();
                    }
                    else
                    {
                        obj.Destroy();
                        obj.Dispose();
                    }
                }
                mObjects.Clear();
                mObjects = null;
            }

            if (mSetupJig != null)
            {
                mSetupJig.Destroy();
                mSetupJig = null;
            }
            mPodium = null;
        }
        #endregion
        #region Protester Management
        public bool IsOkToDisposeDuringScheduleTodaysProtest
        {
            get { return mIsOkToDisposeDuringScheduleTodaysProtest; }
        }

        public ulong ProtestOrganizer
        {
            get { return mProtestOrganizer; }
        }

        /// <summary>
        /// Returns the live list, so callers that add or remove ids change the situation's state
        /// directly.
        /// </summary>
        public List<ulong> Protesters 
        { 
            get { return mProtesters; } 
        }

        public List<ulong> PotentialProtestors
        {
            get { return mPotentialProtestors; }
        }
        public List<ulong> SimsThatFailToJoin
        {
            get { return mSimsThatFailToJoin; }
        }
        public float ProtestScore
        {
            get { return mProtestScore; }
        }

        public DateAndTime ProtestTime
        {
            get { return mProtestTime; }
        }

        /// <summary>
        /// The attendance target, not a fixed cap; it changes on every pulse with the score.
        /// </summary>
        public int ProtesterLimit
        {
            get { return mProtestAttendanceMax; }
        }

        public string CurProtestSignName
        {
            get { return mCurProtestSignName; }
        }

        public ImprovedProtestCauses ProtestCause
        {
            get { return mCause; }
        }

        public ProtestOutcomeType OutcomeType
        {
            get { return mOutcome; }
        }

        public Jig SetupJig
        {
            get { return mSetupJig; }
        }

        public IPodium Podium
        {
            get { return mPodium; }
        }

        /// <summary>
        /// Resolves the stored id on each call; null when the description is gone or the sim is not
        /// instantiated.
        /// </summary>
        public Sim OrganizerAsSim()
        {
            Sim organizer = null;
            SimDescription organizerSimDesc = SimDescription.Find(mProtestOrganizer);
            if (organizerSimDesc != null)
            {
                organizer = organizerSimDesc.CreatedSim;
            }
            return organizer;
        }

        /// <summary>
        /// NPC list only, skipping ids that have no instantiated sim.
        /// </summary>
        public List<Sim> ProtestorsAsSims()
        {
            List<Sim> protestors = new List<Sim>();

            foreach (ulong protestor in Protesters)
            {
                SimDescription protestorSimDesc = SimDescription.Find(protestor);
                if (protestorSimDesc != null && protestorSimDesc.CreatedSim != null)
                {
                    protestors.Add(protestorSimDesc.CreatedSim);
                }
            }
            return protestors;
        }

        /// <summary>
        /// Adds a player-directed protester once: runs the child's arrival handler with 0, raises
        /// the attended event, and gives the sim the situation role. A repeated join is ignored and
        /// sends no second event.
        /// </summary>
        public void AddUserDirectedProtestor(Sim sim)
        {
            if (!mUserDirectedProtesters.Contains(sim.SimDescription.SimDescriptionId))
            {
                mUserDirectedProtesters.Add(sim.SimDescription.SimDescriptionId);
                if (mChildOnArrivalCallback != null)
                {
                    mChildOnArrivalCallback.Invoke(sim, 0.0f);
                }
                EventTracker.SendEvent(EventTypeId.kAttendedProtest, sim);
                sim.AssignRole(this);
            }
        }

        /// <summary>
        /// The NPC list followed by the user-directed list, skipping sims that are not
        /// instantiated.
        /// </summary>
        public List<Sim> AllProtestorsAsSims()
        {
            List<Sim> protestors = new List<Sim>();
            foreach (ulong protestorID in Protesters)
            {
                SimDescription protestorSimDesc = SimDescription.Find(protestorID);
                if (protestorSimDesc != null && protestorSimDesc.CreatedSim != null)
                {
                    protestors.Add(protestorSimDesc.CreatedSim);
                }
            }
            foreach (ulong protestorID in mUserDirectedProtesters)
            {
                SimDescription protestorSimDesc = SimDescription.Find(protestorID);
                if (protestorSimDesc != null && protestorSimDesc.CreatedSim != null)
                {
                    protestors.Add(protestorSimDesc.CreatedSim);
                }
            }
            return protestors;
        }

        /// <summary>
        /// Picks uniformly from the four generic balloons plus the cause's own balloon when it has
        /// one. Example: cause value 1 maps to index 0, giving a pool of five and a one in five
        /// chance of the cause balloon. A cause whose entry is empty draws from the four only.
        /// </summary>
        public string GetSpeechBalloon()
        {
            string balloon = mRandomSpeechBalloons[0];
            int causeKey = ((int)mCause) - 1; //ImprovedProtestCauses enum starts with Invalid as 0
            List<string> speechBalloons = new List<string>();
            speechBalloons.AddRange(mRandomSpeechBalloons);     
            if (causeKey >= 0 && causeKey < mSpeechBalloonNames.Length && mSpeechBalloonNames[causeKey] != string.Empty)
            {
                speechBalloons.Add(mSpeechBalloonNames[causeKey]);
            }
            balloon = RandomUtil.GetRandomObjectFromList<string>(speechBalloons);
            return balloon;
        }

        /// <summary>
        /// Adds an NPC protester once, raising the attended event and assigning the role; a
        /// duplicate changes nothing.
        /// </summary>
        public void AddProtester(Sim s)
        {
            if (!mProtesters.Contains(s.SimDescription.SimDescriptionId))
            {
                mProtesters.Add(s.SimDescription.SimDescriptionId);
                EventTracker.SendEvent(EventTypeId.kAttendedProtest, s);
                s.AssignRole(this);
            }
        }

        /// <summary>
        /// Drops the sim from both lists and removes its role and situation interactions; a null
        /// sim is ignored.
        /// </summary>
        public void RemoveProtester(Sim s)
        {
            if (s != null)
            {
                mProtesters.Remove(s.SimDescription.SimDescriptionId);
                mUserDirectedProtesters.Remove(s.SimDescription.SimDescriptionId);
                s.RemoveRole(this);
                s.RemoveSituationSpecificInteractions(s);
            }
        }

        public bool IsProtesting(Sim s)
        {
            return mProtesters.Contains(s.SimDescription.SimDescriptionId);
        }

        public bool IsUserDirectedProtesting(Sim s)
        {
            return mUserDirectedProtesters.Contains(s.SimDescription.SimDescriptionId);
        }

        public int NumProtesters()
        {
            return mProtesters.Count;
        }

        /// <summary>
        /// Needs at least two NPC protesters, then redraws until the pick is not the organizer.
        /// Returns null if the chosen id no longer resolves to a description.
        /// </summary>
        public Sim GetRandomProtestor()
        {
            if (mProtesters == null || mProtesters.Count < 2)
            {
                return null;
            }
            ulong protestorID = 0;
            do
            {
                protestorID = RandomUtil.GetRandomObjectFromList<ulong>(Protesters);
            } while (protestorID == mProtestOrganizer);

            SimDescription protestorSimDesc = SimDescription.Find(protestorID);
            if (protestorSimDesc == null)
            {
                return null;
            }
            return protestorSimDesc.CreatedSim;
        }

        /// <summary>
        /// Empty, so a deleted participant triggers nothing here and its id stays in the lists
        /// until cleanup.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
        }

        /// <summary>
        /// Base attendance commodity; the child states report their own through ProtestCommodity.
        /// </summary>
        public virtual CommodityKind BeAtProtestMotive()
        {
            return CommodityKind.BeAtImprovedProtest;
        }
        #endregion

        #region Alarm Functions
        /// <summary>
        /// Repeating alarm owned by the sim. It first fires after one sim minute and then every
        /// pulseFrequencyInSimMinutes, and it is saved with the game.
        /// </summary>
        protected AlarmHandle AddPulseAlarm(Sim sim, AlarmTimerCallback callback, float pulseFrequencyInSimMinutes, string alarmName)
        {
            return sim.AddAlarmRepeating(1.0f, TimeUnit.Minutes, callback, pulseFrequencyInSimMinutes, TimeUnit.Minutes, alarmName, AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Random sign name from mPicketSignFileNames; the constructor sets mCurProtestSignName
        /// separately from the cause.
        /// </summary>
        string ChooseProtestSignPicture()
        {
            int signEnumIndex = RandomUtil.GetInt(mLastSignEnumIndex);
            return mPicketSignFileNames[signEnumIndex];
        }

        /// <summary>
        /// Arms four one-shot alarms relative to mProtestTime, all persisted and owned by this
        /// situation. Example: with the start 6 hours away and the type's tuning at 1 hour, the
        /// start callback fires after 330 minutes, the end after 420, the warning notice after 120,
        /// and the mid notice after 420.
        /// </summary>
        void SetupAlarms()
        {
            long oneHour = SimClock.ConvertToTicks(1.0f, TimeUnit.Hours);
            long ticksUntilStart = mProtestTime.Ticks - SimClock.CurrentTicks;
            // The start callback fires half an hour before mProtestTime, so the organizer begins
            // walking and setting up before the official start.
            long ticksUntilTNS = ticksUntilStart - oneHour / 2;
            float timeToTNS = SimClock.ConvertFromTicks(ticksUntilTNS, TimeUnit.Minutes);
            mProtestBeginAlarmHandle = AlarmManager.AddAlarm(timeToTNS, TimeUnit.Minutes, new AlarmTimerCallback(StartProtestCallback), "ProtestBeginAlarmHandle", AlarmType.AlwaysPersisted, this);
            
            // Measured from now, so the end lands the type's duration in hours after mProtestTime.
            long end = ticksUntilStart + (long)(oneHour * kProtestDuration[(int)mSituationType]);
            long ticksTillEnd = end;
            float timeUntilEnd = SimClock.ConvertFromTicks(ticksTillEnd, TimeUnit.Minutes);
            mProtestEndAlarmHandle = AlarmManager.AddAlarm(timeUntilEnd, TimeUnit.Minutes, new AlarmTimerCallback(EndProtestCallback), "ProtestEndAlarmHandle", AlarmType.AlwaysPersisted, this);

            // The offset is kProtestTNSHoursBefore hours, 4 by default, whatever the variable name
            // says.
            long oneHourBefore = ticksUntilStart - (long)(kProtestTNSHoursBefore * oneHour);
            float timeToTNSBefore = SimClock.ConvertFromTicks(oneHourBefore, TimeUnit.Minutes);
            mPreProtestTNSAlarmHandle = AlarmManager.AddAlarm(timeToTNSBefore, TimeUnit.Minutes, new AlarmTimerCallback(ProtestTNSCallback), "ProtestTNSAlarmHandle", AlarmType.AlwaysPersisted, this);

            long midProtestNoticeTicks = ticksUntilStart + (long)(oneHour * kMidProtestNoticeTime[(int)mSituationType]);
            float timeToMidProtestNotice = SimClock.ConvertFromTicks(midProtestNoticeTicks, TimeUnit.Minutes);
            mMidProtestTNSAlarmHandle = AlarmManager.AddAlarm(timeToMidProtestNotice, TimeUnit.Minutes, new AlarmTimerCallback(MidProtestTNSCallback), "mMidProtestTNSAlarmHandle", AlarmType.AlwaysPersisted, this);
        }
        #endregion
        #region Protest Score Decay
        /// <summary>
        /// Starts at 1 for the organizer and adds one for each threshold the score strictly
        /// exceeds. Example: 55 exceeds 0 through 50, six thresholds, giving 7. Exactly 50 gives 6,
        /// zero or below gives 1, and anything above 95 gives the maximum of 13.
        /// </summary>
        int ConvertScoreToAttendence()
        {
            int attendence = 1;// the organizer must be one
            // The bound of 12 matches the tuning array's length, so the array must keep at least
            // 12 entries.
            for (int i = 0; i < 12; i++)
            {
                if (mProtestScore > kProtestAttendenceThresholds[i])
                {
                    attendence++;
                }
            }

            return attendence;
        }

        /// <summary>
        /// Scales mProtestScore in place, so a second call would compound the scaling. The order is
        /// the difficulty multiplier, the organizer's rebel skill multiplier, a random factor from
        /// 0.75 to 1.5, then the thresholds. Example: 80 on difficulty 1 becomes 72, rebel level 6
        /// makes it 86.4, and a factor of 0.75 gives 64.8, which is lost momentum. If the organizer
        /// is not instantiated, only the difficulty factor applies and the result stays Victory.
        /// </summary>
        ProtestOutcomeType CalculateOutcomeFromScore()
        {
            mProtestScore *= kDifficultyMultiplierOnOutcomeCalculation[mProtestDifficulty];//ideal is higher

            ProtestOutcomeType outcome = ProtestOutcomeType.Victory;
            // check if already broken up
            // check if we lost momentum
            // otherwise she's a winner
            Sim organiser = OrganizerAsSim();
            if (organiser != null && organiser.SkillManager != null)
            {
                Skill influenceRebelSkill = organiser.SkillManager.GetElement(SkillNames.InfluenceRebel);
                if (influenceRebelSkill != null)
                {
                    mProtestScore *= kRebelSkillLevelMultiplierOnOutcomeCalculation[influenceRebelSkill.SkillLevel];
                }

                float modifier = RandomUtil.GetFloat(kMinRandomOutcomeMultiplier, kMaxRandomOutcomeMultiplier);
                mProtestScore *= modifier;
                if (mProtestScore <= kBrokenUpOutcomeThreshold)
                {
                    outcome = ProtestOutcomeType.BrokenUpByPolice;
                }
                else if (mProtestScore <= kLostMomentumOutcomeThreshold)
                {
                    outcome = ProtestOutcomeType.LostMomentum;
                }
            }

            return outcome;
        }
        #endregion
        #region Post-Protest Outcomes (Broken Up)
        /// <summary>
        /// Removes the props and jig, detaches the arrival handler so a late arrival triggers no
        /// child behavior, and stops the pulse so the score and head count freeze.
        /// </summary>
        public void FinishedProtestCleanup()
        {
            DestroySetupObjects();
            mChildOnArrivalCallback = null;
            if (mPulse != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mPulse);
            }
        }

        /// <summary>
        /// Raises the finished event, computes the outcome, and switches to its state. Victory and
        /// lost momentum clear the props first. Broken up keeps them, because the cop routes to a
        /// slot on mSetupJig; OnCopArrived or OnCopFailedToArrive runs FinishedProtestCleanup
        /// afterwards.
        /// </summary>
        void DoEndProtest()
        {
            EventTracker.SendEvent(EventTypeId.kFinishedMyScheduledProtest, OrganizerAsSim());

            mOutcome = CalculateOutcomeFromScore();
            switch (mOutcome)
            {
                default:
                    break;
                case ProtestOutcomeType.Victory:
                    FinishedProtestCleanup();
                    SetState(new ProtestOutcomeVictory(this));
                    break;
                case ProtestOutcomeType.LostMomentum:
                    FinishedProtestCleanup();
                    SetState(new ProtestOutcomeLostMomentum(this));
                    break;
                case ProtestOutcomeType.BrokenUpByPolice:
                    SetState(new ProtestOutcomeBrokenUpByPolice(this));
                    break;
            }
        }
        #endregion
    #region Callbacks
    /// <summary>
    /// Fires half an hour before the start. With the organizer instantiated, it removes the
    /// organizer topic, closes the warning notice, pulls the organizer out of any group, clears the
    /// queue, and puts StartImprovedProtest next at critical priority. It then creates the child
    /// state for the protest type and binds its handlers before SetState. Without an organizer, no
    /// child state is set.
    /// </summary>
    void StartProtestCallback()
    {
        Sim protestOrganizer = OrganizerAsSim();
        if (protestOrganizer != null)
        {
            Sims3.Gameplay.Socializing.ActiveTopic.RemoveTopicFromSim(protestOrganizer, "ProtestOrganizer");
            if (mProtestAboutToBeginTNS != null)
            {
                mProtestAboutToBeginTNS.CloseNow();
                mProtestAboutToBeginTNS = null;
            }

            if (protestOrganizer.IsInGroupingSituation())
            {
                Situations.GroupingSituation groupGathering = protestOrganizer.GetSituationOfType<Situations.GroupingSituation>();
                groupGathering.LeaveGroup(protestOrganizer);
            }

            // On success, FinishedGotToImprovedProtest starts the pulse as the organizer's
            // arrival; on failure, FailedSetUpImprovedProtest exits the whole situation.
            InteractionInstance interaction = StartImprovedProtest.Singleton.CreateInstanceWithCallbacks(this.Lot, protestOrganizer,
                        new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true, null,
                        FinishedGotToImprovedProtest, FailedSetUpImprovedProtest);
            protestOrganizer.InteractionQueue.CancelAllInteractions();
            protestOrganizer.InteractionQueue.AddNext(interaction);
            switch (mSituationType)
            {
                case ImprovedProtestSituationType.StandardProtest:
                    StandardProtest standardProtest = new StandardProtest(this);
                    mChildOnArrivalCallback = standardProtest.OnArrival;
                    mChildOnFinishedSetupCallback = standardProtest.OnFinishedSetup;
                    SetState(standardProtest);
                    break;
                case ImprovedProtestSituationType.HungerStrike:
                    HungerStrike hungerStrike = new HungerStrike(this);
                    mChildOnArrivalCallback = hungerStrike.OnArrival;
                    mChildOnFinishedSetupCallback = hungerStrike.OnFinishedSetup;
                    SetState(hungerStrike);
                    break;
                case ImprovedProtestSituationType.Riot:
                    Riot riot  = new Riot(this);
                    mChildOnArrivalCallback = riot.OnArrival;
                    mChildOnFinishedSetupCallback = riot.OnFinishedSetup;
                    SetState(riot);
                    break;
            }
        }
    }

    /// <summary>
    /// Marks the protest as finished for the daily scheduler and defers the outcome work to a
    /// simulator task instead of running it inside the alarm callback.
    /// </summary>
    void EndProtestCallback()
    {
        mIsOkToDisposeDuringScheduleTodaysProtest = true;
        Simulator.AddObject(new OneShotFunctionTask(DoEndProtest));
    }

    /// <summary>
    /// Shown only when the organizer is selectable; kept so it can be closed at the start or during
    /// cleanup.
    /// </summary>
    void ProtestTNSCallback()
    {
        Sim protestOrganizer = OrganizerAsSim();
        if (protestOrganizer != null)
        {
            mProtestAboutToBeginTNS = protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestAboutToBeginTNS, OrganizerAsSim(), Lot, Lot.Name);
        }
    }

    /// <summary>
    /// Picks the failing, slowing or succeeding notice from the raw score before any outcome
    /// multipliers, so it can differ from the final outcome. Example: a score of 40 is at least 25
    /// but below 65, so the slowing notice is shown.
    /// </summary>
    void MidProtestTNSCallback()
    {
        Sim protestOrganizer = OrganizerAsSim();
        if (protestOrganizer != null)
        {
            if (mProtestScore < kBrokenUpOutcomeThreshold)
            {
                mMidProtestTNS = protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestFailing, protestOrganizer, Lot, protestOrganizer);
            }
            else if (mProtestScore < kLostMomentumOutcomeThreshold)
            {
                mMidProtestTNS = protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestSlowingDown, protestOrganizer, Lot, protestOrganizer);
            }
            else
            {
                mMidProtestTNS = protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestSucceeding, protestOrganizer, Lot, protestOrganizer);
            }
        }
    }
    #endregion

    #region First Stage
    /// <summary>
    /// Handler for each sim the recruiting broadcast reaches. It skips player sims, the organizer,
    /// and anyone already in a protest. A sim that passes CanProtest is queued to walk over unless
    /// the walk or start interaction is already queued, recorded as a potential protester, and
    /// taken off the reject list. A sim that fails is added to the reject list once.
    /// </summary>
    public void GatherBroadcastCallback(Sim s, ReactionBroadcaster broadcaster)
    {
        if (s.IsSelectable)
        {
            return;
        }
        if (s.SimDescription.SimDescriptionId == mProtestOrganizer)
        {
            return;
        }
        if (FindProtestByProtestor(s) != null)
        {
            return;
        }
        if (CanProtest(s, false))
        {
            if (!s.InteractionQueue.HasInteractionOfType(GoToImprovedProtest.Singleton) &&
                !s.InteractionQueue.HasInteractionOfType(StartImprovedProtest.Singleton))
            {
                // Both callbacks point to the same handler, which rechecks the lot and CanProtest
                // itself, so even after a failed walk the sim is added only if it stands on the
                // protest lot.
                InteractionInstance interaction = GoToImprovedProtest.Singleton.CreateInstanceWithCallbacks(this.Lot, s,
                    new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true, null,FinishedGotToImprovedProtest, FinishedGotToImprovedProtest);
                s.InteractionQueue.AddNext(interaction);
                this.PotentialProtestors.Add(s.SimDescription.SimDescriptionId);
            }
            SimsThatFailToJoin.Remove(s.SimDescription.SimDescriptionId);
        }
        else
        {
            if (!SimsThatFailToJoin.Contains(s.SimDescription.SimDescriptionId))
            {
                SimsThatFailToJoin.Add(s.SimDescription.SimDescriptionId);
            }
        }
    }
    /// <summary>
    /// Arrival handler for the organizer's setup and for NPC walks. The organizer's first arrival
    /// runs one pulse at once and starts the repeating pulse. Then, if the sim stands on a lot with
    /// a live protest and CanProtest allows it, the sim is added, taken off the potential list, and
    /// handed to the child's arrival handler. Reaching the attendance target cancels everyone still
    /// walking over.
    /// </summary>
    public void FinishedGotToImprovedProtest(Sim s, float x)
    {
        bool isFirstProtester = false;
        if (mPulse == AlarmHandle.kInvalidHandle && s.SimDescription.SimDescriptionId == mProtestOrganizer)
        {
            OnPulse();
            mPulse = AddPulseAlarm(s, new AlarmTimerCallback(this.OnPulse), ImprovedProtestSituation.kPulseTime, "ImprovedProtesting Pulse");
            isFirstProtester = true;
        }

        if (s != null && s.LotCurrent != null)
        {
            ImprovedProtestSituation protestSituation = ImprovedProtestSituation.FindProtest(s.LotCurrent);
            if (protestSituation != null && CanProtest(s, false) && !protestSituation.SituationExited)
            {
                // The event records whether this arrival started the pulse.
                EventTracker.SendEvent(new ImprovedProtestingEvent(s, mSituationType, mCause, isFirstProtester, false, ProtestOutcomeType.Victory));
                AddProtester(s);
                PotentialProtestors.Remove(s.SimDescription.SimDescriptionId);
                if (mChildOnArrivalCallback != null)
                {
                    mChildOnArrivalCallback.Invoke(s, x);
                }

                if (Protesters.Count >= mProtestAttendanceMax)
                {
                    KillRemainingPotentialProtestors();
                }             
            }
        }       
    }

    /// <summary>
    /// A setup failure ends the whole protest.
    /// </summary>
    public void FailedSetUpImprovedProtest(Sim s, float x)
    {
        Exit();
    }

    /// <summary>
    /// Cancels the entire queue of each sim still walking over, then empties the list.
    /// </summary>
    void KillRemainingPotentialProtestors()
    {
        foreach (ulong potentialID in PotentialProtestors)
        {
            SimDescription simDesc = SimDescription.Find(potentialID);
            if (simDesc != null)
            {
                Sim fail = simDesc.CreatedSim;
                if (fail != null && fail.InteractionQueue != null)
                {
                    fail.InteractionQueue.CancelAllInteractions();
                }
            }
        }
        PotentialProtestors.Clear();
    }
    #endregion
    #region Pulse
    /// <summary>
    /// One pulse: decays the score or counts down the decay pause, recomputes the attendance
    /// target, then evens out the head count. Example: a target of 7 with 3 present and 7 walking
    /// over gives a deficit of 4; 1.5 times 4 is 6, below 7, so the pulse just waits.
    /// </summary>
    void PulseOneShot()//decay
    {
        // Decay applies only once the pause from the last scoring action has run out.
        if (mDecayDelayPostAction <= 0f)
        {
            mProtestScore -= kDecayPerMinute[mProtestDifficulty] * ImprovedProtestSituation.kPulseTime;
        }
        else
        {
            mDecayDelayPostAction -= ImprovedProtestSituation.kPulseTime;
        }
        mProtestAttendanceMax = ConvertScoreToAttendence();

        int diff = mProtestAttendanceMax - mProtesters.Count;

        if (mProtestAttendanceMax != mProtesters.Count)
        {
            // Waits while the sims walking over outnumber one and a half times the deficit, and
            // clears the reject list so those sims can be reconsidered on a later broadcast.
            if (diff > 0 && 1.5f * diff < PotentialProtestors.Count)//just wait for people to show up, they're on their way!
            {
                SimsThatFailToJoin.Clear();//don't want a glut of rejects going again
                return;
            }
            else if (mProtestAttendanceMax > mProtesters.Count)//adding
            {          
                int simsThatFailEnough = Math.Min(SimsThatFailToJoin.Count, 20);
                // The broadcast budget is the deficit plus up to 20 rejected sims; example: a
                // deficit of 3 with 30 rejects gives 23.
                ImprovedProtestSituation.kProtestBroadcastParams.MaxSimsToProcessPerTick = (mProtestAttendanceMax - mProtesters.Count) + simsThatFailEnough;
                Sim organizer = OrganizerAsSim();
                if (organizer != null)
                {
                    ReactionBroadcaster.CreateOneShotPulse(organizer, kProtestBroadcastParams, GatherBroadcastCallback);
                }
            }
            else //removing
            {
                // Over target: for each extra head, drops one random non-organizer NPC, cancels
                // its queue, removes it, and strips the child's commodity and, on a hunger strike,
                // its buff. Stops early once fewer than two NPC protesters remain.
                int diffRemoval = mProtesters.Count - mProtestAttendanceMax;
                for (int i = 0; i < diffRemoval; i++)
                {
                    Sim newIntruder = GetRandomProtestor();
                    if (newIntruder == null)
                    {
                        return;
                    }
                    if (newIntruder.InteractionQueue != null)
                    {
                        newIntruder.InteractionQueue.CancelAllInteractions();
                    }

                    RemoveProtester(newIntruder);
                    BaseProtest baseState = Child as BaseProtest;
                    if (baseState != null)
                    {
                        baseState.RemoveBeAtProtestMotive(newIntruder, baseState.ProtestCommodity);
                    }

                    if(this.mSituationType == ImprovedProtestSituationType.HungerStrike)
                    {
                        newIntruder.BuffManager.RemoveElement(BuffNames.HungerStrike);
                    }


                }
                
            }//end removing
            
        }//end !=
        else//they be even
        {
            // On target, rejects are cleared so they can be reached again later.
            SimsThatFailToJoin.Clear();
        }
    }

    /// <summary>
    /// Pulse alarm callback; queues PulseOneShot as a simulator function instead of running it
    /// inside the alarm.
    /// </summary>
    public void OnPulse()
    {
        Simulator.AddObject(new OneShotFunction(PulseOneShot));
    }
    #endregion
    #region Outcomes
    /// <summary>
    /// Completion callback used by the outcome states; exits the parent situation.
    /// </summary>
    public void OutcomeHandled()
    {
        Exit();
    }
    #endregion
    #region Commands and Helpers Called in Code - Those Interactions at the Bottom are usually called from the buttons on the Podium

    /// <summary>
    /// Organizer's setup interaction, queued by StartProtestCallback. Its test passes only for a
    /// sim organizing some protest. Run routes onto the lot, places the jig near the sim, spawns
    /// props into its slots, stores them, and walks the sim near the podium.
    /// </summary>
    new public sealed class StartImprovedProtest : Interaction<Sim, Lot>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        new private sealed class Definition : MetaInteractionDefinition<Sim, Lot, StartImprovedProtest>
        {
            protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString("Gameplay/Systems/ImprovedProtestSituation:StartImprovedProtest");
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                foreach (Situation situation in Situation.sAllSituations)
                {
                    ImprovedProtestSituation protest = situation as ImprovedProtestSituation;
                    if (protest != null && protest.ProtestOrganizer == a.SimDescription.SimDescriptionId)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public StartImprovedProtest()
        { }

        /// <summary>
        /// Slot ids on the jig used to position each prop.
        /// </summary>
        SimIFace.Slot kPodiumSlot = (SimIFace.Slot)2820733094;
        SimIFace.Slot kBannerSlot = (SimIFace.Slot)2820733095;
        SimIFace.Slot kBarrelSlot1 = (SimIFace.Slot)2820733092;
        SimIFace.Slot kBarrelSlot2 = (SimIFace.Slot)2820733093;

        /// <summary>
        /// Builds the prop list with the podium first when the jig has at least one slot, since
        /// StoreSetupObjects reads index 0 as the podium. The banner needs at least two slots and
        /// is chosen by type, and riots also get two flaming barrels. Creation errors for the
        /// banner and barrels are swallowed, so a missing one is simply left out. Each created prop
        /// gets an opacity transition starting from 0.
        /// </summary>
        List<IGameObject> PlaceObjects(Jig jig, ImprovedProtestSituationType type)
        {

            List<IGameObject> objects = new List<IGameObject>();
            Slot[] slots = jig.GetContainmentSlots();
            if (slots.Length > 0)
            {
                Vector3 location = jig.GetPositionOfSlot(kPodiumSlot);
                Vector3 forward = jig.GetForwardOfSlot(kPodiumSlot);
                IGameObject podium = GlobalFunctions.CreateObject("PodiumClassic", ProductVersion.EP4, location, 1, forward, null, null);
                if (podium != null)
                {
                    podium.SetOpacityTransition(0.0f, 5f, 1f);
                    objects.Add(podium);
                }             
            }
            string bannerName = "SignBannerProtestStandard";
            if (type == ImprovedProtestSituationType.HungerStrike)
            {
                bannerName = "SignBannerProtestHunger";
            }
            else if (type == ImprovedProtestSituationType.Riot)
            {
                bannerName = "SignBannerProtestRowdy";
            }
            if (slots.Length > 1)
            {
                Vector3 location = jig.GetPositionOfSlot(kBannerSlot);
                Vector3 forward = jig.GetForwardOfSlot(kBannerSlot);
                IGameObject banner = null;
                try
                {
                    banner = GlobalFunctions.CreateObject(bannerName, ProductVersion.EP4, location, 1,
                                                          forward, "Sims3.Gameplay.Objects.Miscellaneous.ProtestBanner", null);
                }
                catch (Exception) { }
                if (banner != null)
                {
                    banner.SetOpacityTransition(0.0f, 5f, 1f);
                    objects.Add(banner);
                }           
            }
            if (type == ImprovedProtestSituationType.Riot)
            {
                Vector3 location = jig.GetPositionOfSlot(kBarrelSlot1);
                Vector3 forward = jig.GetForwardOfSlot(kBarrelSlot1);
                IGameObject barrel1 = null;
                try
                {
                    barrel1 = GlobalFunctions.CreateObject("garbageCanFlaming", ProductVersion.EP4, location, 1,
                                                          forward, "Sims3.Gameplay.Objects.Miscellaneous.FlamingBarrel", null);
                }
                catch (Exception) { }
                if (barrel1 != null)
                {
                    barrel1.SetOpacityTransition(0.0f, 5f, 1f);
                    objects.Add(barrel1);
                }

                location = jig.GetPositionOfSlot(kBarrelSlot2);
                forward = jig.GetForwardOfSlot(kBarrelSlot2);
                IGameObject barrel2 = null;
                try
                {
                    barrel2 = GlobalFunctions.CreateObject("garbageCanFlaming", ProductVersion.EP4, location, 1,
                                                          forward, "Sims3.Gameplay.Objects.Miscellaneous.FlamingBarrel", null);
                }
                catch (Exception) { }
                if (barrel2 != null)
                {
                    barrel2.SetOpacityTransition(0.0f, 5f, 1f);
                    objects.Add(barrel2);
                }

            }

            return objects;
        }

        protected override bool Run()
        {
            ImprovedProtestSituation protest = null;
            foreach (Situation situation in Situation.sAllSituations)
            {
                ImprovedProtestSituation p = situation as ImprovedProtestSituation;
                if (p != null && p.ProtestOrganizer == Actor.SimDescription.SimDescriptionId)
                {
                    protest = p;
                    break;
                }
            }

            if (protest == null)
            {
                return false;
            }

            // If the organizer cannot reach the lot, the protest is torn down on the spot with
            // CleanUp and Dispose, with no outcome.
            bool routed = protest.RouteToGatheringArea(Actor);
            if (!routed)
            {
                protest.CleanUp();
                protest.Dispose();
                protest = null;
                return false;
            }
           
            // The jig search starts from where the organizer stands after routing; the jig is
            // created out of world so FindGoodLocationNearby can adjust this position before it is
            // added.
            Vector3 position = Actor.Position;
            Vector3 forward = Actor.ForwardVector;

            // create the jig
            Jig jig = (GlobalFunctions.CreateObjectOutOfWorld("improvedProtesting_jig", ProductVersion.EP4) as Jig);
            if (jig == null)
            {
                return false;
            }

            if (!GlobalFunctions.FindGoodLocationNearby(jig, ref position, ref forward, true))
            {
                return false;
            }
            jig.SetPosition(position);
            jig.SetForward(forward);
            jig.AddToWorld();

            List<IGameObject> objects = PlaceObjects(jig, protest.mSituationType);
            // setup the objects
            protest.StoreSetupObjects(jig, objects);

            protest.TryRouteNearProtestCenter(Actor);

            return true;
        }
    }//end StartImprovedProtest Class

    /// <summary>
    /// NPC walk interaction queued by GatherBroadcastCallback. Its test needs a protest on the
    /// target lot that CanProtest admits the sim to. Run routes onto the lot and toward the podium,
    /// then rechecks, because the head count may have filled on the way.
    /// </summary>
    new public sealed class GoToImprovedProtest : Interaction<Sim, Lot>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        new private sealed class Definition : MetaInteractionDefinition<Sim, Lot, GoToImprovedProtest>
        {
            protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString("Gameplay/Systems/ImprovedProtestSituation:GoToImprovedProtest");
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                ImprovedProtestSituation protestSituation = ImprovedProtestSituation.FindProtest(target);
                if (protestSituation == null)
                {
                    return false;
                }
                if (protestSituation.CanProtest(a, false) == false)
                {
                    return false;
                }
                return true;
            }
        }
        public GoToImprovedProtest()
        { }

        protected override bool Run()
        {
            ImprovedProtestSituation protestSituation = ImprovedProtestSituation.FindProtest(base.Target);
            if (protestSituation == null)
            {
                return false;
            }
          
            bool routedToProtest = protestSituation.RouteToGatheringArea(base.Actor);
            if (!routedToProtest)
            {
                return false;
            }

            protestSituation.TryRouteNearProtestCenter(Actor);

            if (protestSituation.CanProtest(base.Actor, false) == false)//if we reached the protest and it's become impossible for us to join
            {
                return false;
            }

            return true;
        }//end run
    }//end GoToImprovedProtest Class

    /// <summary>
    /// Player command, given on a protesting NPC, to join that NPC's protest. It is never offered
    /// autonomously, and the target must be on the NPC list of the protest on its lot. The actor
    /// leaves any group, routes onto the lot, and joins as a user-directed protester without the
    /// head-count check.
    /// </summary>
    new public sealed class JoinImprovedProtest : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        new private sealed class Definition : InteractionDefinition<Sim, Sim, JoinImprovedProtest>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString("Gameplay/Systems/ImprovedProtestSituation:JoinImprovedProtest");
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (isAutonomous)
                {
                    return false;
                }
                ImprovedProtestSituation protestSituation = ImprovedProtestSituation.FindProtest(target.LotCurrent);
                if (protestSituation == null)
                {
                    return false;
                }
                if (protestSituation.IsProtesting(target) == false)
                {
                    return false;
                }
                return true;
            }
        }
        public JoinImprovedProtest()
        { }

        protected override bool Run()
        {
            GroupingSituation groupingSituation;
            if (base.Actor.IsInGroupingSituation())
            {
                groupingSituation = base.Actor.GetSituationOfType<GroupingSituation>();
                groupingSituation.LeaveGroup(base.Actor);
            }
            ImprovedProtestSituation protestSituation = ImprovedProtestSituation.FindProtest(Target.LotCurrent);
            if (protestSituation == null)
            {
                return false;
            }
            bool success = protestSituation.RouteToGatheringArea(Actor);
            if(!success)
            {
                return false;
            }
            protestSituation.AddUserDirectedProtestor(Actor);
            return true;
        }//end run
    }//end JoinImprovedProtest

    /// <summary>
    /// Picket loop for protesters. The test only needs some protest situation on the actor; Run
    /// also needs membership and CanStillProtest. The loop lasts kCarryPicketSignDuration plus a
    /// uniform offset of up to kRandomnessToDuration either way, 5 to 15 minutes by default.
    /// </summary>
    new public sealed class CarryPicketSign : Interaction<Sim, Sim>
    {
        public static readonly ISoloInteractionDefinition Singleton = new Definition();

        new private sealed class Definition : SoloSimInteractionDefinition<CarryPicketSign>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString("Gameplay/Systems/ImprovedProtestSituation:CarryPicketSign");
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a != null && a.Autonomy != null && a.Autonomy.SituationComponent != null && a.Autonomy.SituationComponent.Situations != null)
                {
                    foreach (Situation situation in a.Autonomy.SituationComponent.Situations)
                    {
                        ImprovedProtestSituation protestSituation = situation as ImprovedProtestSituation;
                        if (protestSituation != null)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        public CarryPicketSign()
        { }

        private GameObject mSign;
        private float mPicketLoopTime;

        protected override bool Run()
        {
            ImprovedProtestSituation protest = ImprovedProtestSituation.FindProtestByProtestor(Actor);
            if (protest == null)
            {
                return false;
            }
            if (!protest.CanStillProtest(Actor, false))
            {
                return false;
            }

            mPicketLoopTime = ImprovedProtestSituation.kCarryPicketSignDuration + RandomUtil.GetFloat(-ImprovedProtestSituation.kRandomnessToDuration, ImprovedProtestSituation.kRandomnessToDuration);

            StandardEntry();
            EnterStateMachine("CarryPicketSign", "Enter", "x");
            // A coin flip picks between two sign models, and both get the protest's sign material.
            if (RandomUtil.CoinFlip())
            {
                mSign = (GameObject)GlobalFunctions.CreateObjectOutOfWorld("SignsPicket");
                mSign.SetMaterial(protest.CurProtestSignName);
            }
            else
            {
                mSign = (GameObject)GlobalFunctions.CreateObjectOutOfWorld("SignsPicketCollegiate", ProductVersion.EP4);
                mSign.SetMaterial(protest.CurProtestSignName);
            }

            SetActor("sign", mSign);
            AnimateSim("Loop Protest");

            BeginCommodityUpdates();
            bool result = DoLoop(ExitReason.Default, PicketLoop, mCurrentStateMachine);
            EndCommodityUpdates(result);
            AnimateSim("Exit");
            StandardExit();
            return result;
        }

        /// <summary>
        /// Destroys the sign object created in Run before the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            if (mSign != null)
            {
                mSign.Destroy();
                mSign = null;
            }
            base.Cleanup();
        }

        /// <summary>
        /// Loop callback: requests exit once the loop's lifetime passes the chosen length; during a
        /// hunger strike it sometimes shows the starving balloon.
        /// </summary>
        public void PicketLoop(StateMachineClient smc, InteractionInstance.LoopData data)
        {
            if (data.mLifeTime > mPicketLoopTime)
            {
                Actor.AddExitReason(ExitReason.Finished);
                return;
            }
            ImprovedProtestSituation protest = ImprovedProtestSituation.FindProtestByProtestor(Actor);
            if (protest != null && protest.Child != null && protest.Child is ImprovedProtestSituation.HungerStrike && RandomUtil.RandomChance01(ImprovedProtestSituation.kChanceForHungerThoughtBubble))
            {
                ThoughtBalloonManager.BalloonData data2 = new ThoughtBalloonManager.BalloonData("balloon_moodlet_starving");
                data2.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                Actor.ThoughtBalloonManager.ShowBalloon(data2);
            }
        }
    } //end CarryPicketSign class


    /// <summary>
    /// Megaphone rant. It routes near the podium, rolls the turn-on and feedback animation flags,
    /// and picks a length of kUseMegaphoneDuration plus a Gaussian offset within plus or minus
    /// kRandomnessToDuration. It then loops while broadcasting to nearby sims. The megaphone is
    /// created out of world and destroyed at the end of Run or in Cleanup.
    /// </summary>
    new public sealed class UseMegaphone : Interaction<Sim, Sim>
    {
        public static readonly ISoloInteractionDefinition Singleton = new Definition();

        public sealed class Definition : SoloSimInteractionDefinition<UseMegaphone>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString("Gameplay/Systems/ImprovedProtestSituation:UseMegaphone");
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a != null && a.Autonomy != null && a.Autonomy.SituationComponent != null && a.Autonomy.SituationComponent.Situations != null)
                {
                    foreach (Situation situation in a.Autonomy.SituationComponent.Situations)
                    {
                        ImprovedProtestSituation protestSituation = situation as ImprovedProtestSituation;
                        if (protestSituation != null)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        public UseMegaphone()
        { }

        private float mMegaphoneLoopTime;
        IMegaphone mMegaphone;

        /// <summary>
        /// Broadcast handler. A sim watches only on a kChanceToObserveRanter percent roll, only if
        /// it is not an NPC protester in its own protest, and only if no WatchRanter is already
        /// queued. The queued watch targets the ranter.
        /// </summary>
        public void GatherBroadcastCallback(Sim s, ReactionBroadcaster broadcaster)
        {
            ImprovedProtestSituation protest = ImprovedProtestSituation.FindProtestByProtestor(s);
            if (!RandomUtil.RandomChance(ImprovedProtestSituation.kChanceToObserveRanter) || (protest != null && protest.IsProtesting(s)))
            {//don't want all sims to stop to listen
                return;
            }

            if (s.InteractionQueue.HasInteractionOfType(WatchRanter.Singleton))
            {
                return;
            }

            InteractionInstance interaction = WatchRanter.Singleton.CreateInstance(this.Actor, s, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true);
            s.InteractionQueue.AddNext(interaction);
        }

        protected override bool Run()
        {
            ImprovedProtestSituation protest = ImprovedProtestSituation.FindProtest(Actor.LotCurrent);
            if (protest == null)
            {
                return false;
            }

            protest.TryRouteNearProtestCenter(Actor);

            StandardEntry();
            bool shouldTurnOn = RandomUtil.RandomChance(ImprovedProtestSituation.kFailTurnOnChance);
            bool shouldFeedback = RandomUtil.RandomChance(ImprovedProtestSituation.kFeedbackChance);
            mMegaphoneLoopTime = ImprovedProtestSituation.kUseMegaphoneDuration + RandomUtil.RandomFloatGaussianDistribution(-ImprovedProtestSituation.kRandomnessToDuration, ImprovedProtestSituation.kRandomnessToDuration);
            mMegaphone = GlobalFunctions.CreateObjectOutOfWorld("megaphone", ProductVersion.EP4) as IMegaphone;

            if (mMegaphone == null)
            {
                return false;
            }
            mMegaphone.AddToUseList(Actor);
            EnterStateMachine("Megaphone", "Enter", "x");
            SetActor("megaphone", mMegaphone);
            mMegaphone.SetGeometryState("inUse");
            SetParameter("shouldTurnOn", shouldTurnOn);
            SetParameter("shouldFeedback", shouldFeedback);

            BeginCommodityUpdates();
            AnimateSim("Rant");
            base.StartStages();
            bool result = DoLoop(ExitReason.Default, RantLoop, mCurrentStateMachine);
            AnimateSim("Exit");
            EndCommodityUpdates(result);
            mMegaphone.RemoveFromUseList(Actor);
            mMegaphone.Destroy();
            mMegaphone = null;
            StandardExit();
            return result;
        }

        /// <summary>
        /// The broadcast goes out before the time check, so every loop callback, the last one
        /// included, can draw watchers.
        /// </summary>
        private void RantLoop(StateMachineClient smc, InteractionInstance.LoopData data)
        {
            ReactionBroadcaster.CreateOneShotPulse(Actor, ImprovedProtestSituation.kReactToRantBroadcastParams, GatherBroadcastCallback);
            if (data.mLifeTime > mMegaphoneLoopTime)
            {
                Actor.AddExitReason(ExitReason.Finished);
                return;
            }
            ImprovedProtestSituation protest = ImprovedProtestSituation.FindProtestByProtestor(Actor);
            if (protest != null && protest.Child != null && protest.Child is ImprovedProtestSituation.HungerStrike && RandomUtil.RandomChance01(ImprovedProtestSituation.kChanceForHungerThoughtBubble))
            {
                ThoughtBalloonManager.BalloonData data2 = new ThoughtBalloonManager.BalloonData("balloon_moodlet_starving");
                data2.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                Actor.ThoughtBalloonManager.ShowBalloon(data2);
            }
        }

        /// <summary>
        /// Releases and destroys the megaphone if Run did not reach its own teardown.
        /// </summary>
        public override void Cleanup()
        {
            if (mMegaphone != null)
            {
                if (mMegaphone.IsActorUsingMe(Actor))
                {
                    mMegaphone.RemoveFromUseList(Actor);
                }
                mMegaphone.Destroy();
                mMegaphone = null;
            }
            base.Cleanup();
        }
    }//end useMegaphone

    /// <summary>
    /// A non-protester watching a ranter; it runs only while the target's head interaction is
    /// UseMegaphone and ends when that stops.
    /// </summary>
    private sealed class WatchRanter : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, Sim, WatchRanter>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString("Gameplay/Systems/ImprovedProtestSituation:WatchRanter", target.Name);
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
        public WatchRanter()
        { }

        private float mLastReactionTime;

        /// <summary>
        /// A watcher already inside the 3 to 6 m band with line of sight stays put and only turns
        /// to face. Otherwise it routes to a point in that band with a line of sight check, and a
        /// failed route ends the watch.
        /// </summary>
        public bool RouteToWatch(Sim actor)
        {
            bool shouldRoute = true;
            float distance = (actor.Position - Target.Position).Length();
            if (distance > ImprovedProtestSituation.kMinWatchDistance && distance < ImprovedProtestSituation.kMaxWatchDistance)
            {
                shouldRoute = !actor.CouldSeeObject(Target, actor.Position);
            }

            if (shouldRoute)
            {
                Route route = actor.CreateRoute();
                route.SetOption(Route.RouteOption.DoLineOfSightCheckUserOverride, true);
                route.PlanToPointRadialRange(Target.Position, ImprovedProtestSituation.kMinWatchDistance, ImprovedProtestSituation.kMaxWatchDistance);
                if (!actor.DoRoute(route))
                {
                    return false;
                }
            }
            else
            {
                actor.RouteTurnToFace(Target.Position);
            }
            return true;
        }

        /// <summary>
        /// Compares interaction definition types, so any UseMegaphone at the head of the target's
        /// queue counts.
        /// </summary>
        private bool IsTargetsHeadInteractionUseMegaphone()
        {
            bool isUsingMegaphone = false;
            if (Target != null && Target.InteractionQueue != null)
            {
                InteractionInstance headInteraction = Target.InteractionQueue.GetHeadInteraction();
                if (headInteraction != null && headInteraction.InteractionDefinition.GetType() == UseMegaphone.Singleton.GetType())
                {
                    isUsingMegaphone = true;
                }
            }
            return isUsingMegaphone;
        }

        protected override bool Run()
        {
            if (!IsTargetsHeadInteractionUseMegaphone())
            {
                return false;
            }
            if (!RouteToWatch(Actor))
            {
                return false;
            }

            StandardEntry(false);
            EnterStateMachine("GenericWatch", "Enter", "x");
            AnimateSim("NeutralWatchLoop");
            BeginCommodityUpdates();
            bool result = DoLoop(ExitReason.Default, WatchLoop, null);
            EndCommodityUpdates(result);
            AnimateSim("Exit");
            StandardExit(false, false);
            return result;
        }

        /// <summary>
        /// Reacts at most once per kTimeBetweenWatcherReactions sim minutes, using a random name
        /// from kReactionNames. mLastReactionTime starts at 0, so the first callback reacts as soon
        /// as the elapsed game minutes exceed the interval.
        /// </summary>
        private void WatchLoop(StateMachineClient smc, InteractionInstance.LoopData data)
        {
            if (!IsTargetsHeadInteractionUseMegaphone())
            {
                Actor.AddExitReason(ExitReason.Finished);
                return;
            }
            if (SimClock.ElapsedTime(TimeUnit.Minutes) - mLastReactionTime > ImprovedProtestSituation.kTimeBetweenWatcherReactions)
            {
                mLastReactionTime = SimClock.ElapsedTime(TimeUnit.Minutes);
                int reactionIndex = RandomUtil.GetInt(0, ImprovedProtestSituation.kReactionNames.Length - 1);
                AnimateSim(ImprovedProtestSituation.kReactionNames[reactionIndex]);
            }
        }
    }//end WatchRanter

    
    /// <summary>
    /// Base of the three in-protest child states. It listens to every sim's lot change and drops
    /// non-organizers who leave the lot. It gives arrivals the state's commodity and chains protest
    /// interactions: each finished one starts another, and a failed one removes an NPC.
    /// </summary>
    public abstract class BaseProtest : ChildSituation<ImprovedProtestSituation>
    {
        protected BaseProtest() { }
        public BaseProtest(ImprovedProtestSituation parent)
            : base(parent)
        {
            // Subscribed here for a new state and again in PostLoad for a loaded one; Dispose
            // removes it.
            Sim.OnLotChangedEvent += new Sim.OnLotChanged(OnSimLotChanged);
        }

        /// <summary>
        /// Removes the commodity from NPC protesters only.
        /// </summary>
        protected override void CleanUp()
        {
            foreach (Sim sim in Parent.ProtestorsAsSims())
            {
                RemoveBeAtProtestMotive(sim, ProtestCommodity);
            }
            base.CleanUp();
        }

        public override void Dispose()
        {
            foreach (Sim sim in Parent.ProtestorsAsSims())
            {
                sim.InteractionQueue.CancelAllInteractions();
            }
            // A new delegate removes the subscription, because delegate equality compares target
            // and method.
            Sim.OnLotChangedEvent -= new Sim.OnLotChanged(OnSimLotChanged);
            base.Dispose();
        }

        /// <summary>
        /// Creates the commodity on the sim; NPCs also get every other motive's decay frozen.
        /// </summary>
        public void AddBeAtProtestMotive(Sim sim, CommodityKind commodity)
        {
            if (sim != null)
            {
                sim.Motives.CreateMotive(commodity);
                if (!sim.IsSelectable)
                {
                    sim.Motives.FreezeDecayEverythingExcept(false, new CommodityKind[] { commodity });
                }
            }
        }

        virtual public void RemoveBeAtProtestMotive(Sim sim, CommodityKind commodity)
        {
            if (sim != null)
            {
                sim.Motives.RemoveMotive(commodity);
                sim.Motives.RestoreDecays();
            }
        }

        /// <summary>
        /// Runs for every sim in the world on each lot change; only a move off this protest's lot
        /// has any effect.
        /// </summary>
        private void OnSimLotChanged(Sim s, Lot oldLot, Lot newLot)
        {
            if (s.SimDescription.SimDescriptionId != Parent.ProtestOrganizer) //if you aren't the organizer, and you were on the protest lot, but are no longer, remove yourself
            {
                if (oldLot == Parent.Lot && newLot != Parent.Lot)
                {
                    Parent.RemoveProtester(s);
                    this.RemoveBeAtProtestMotive(s, this.ProtestCommodity);
                }
            }
        }

        public abstract CommodityKind ProtestCommodity { get; }

        /// <summary>
        /// Restores the lot-change subscription after a load.
        /// </summary>
        public override void PostLoad()
        {
            base.PostLoad();
            Sim.OnLotChangedEvent += new Sim.OnLotChanged(OnSimLotChanged);
        }

        #region ProtestSpecificInteraction

        virtual public void StartProtestSpecificInteraction(Sim s)
        {
            if (RandomUtil.RandomChance(kStandardProtestUseMegaphoneInteractionChance))
            {
                ForceSituationSpecificInteraction(s, s, UseMegaphone.Singleton as InteractionDefinition, null, OnFinishedProtestInteraction, OnFailedProtestInteraction);
            }
            else
            {
                ForceSituationSpecificInteraction(s, s, CarryPicketSign.Singleton as InteractionDefinition, null, OnFinishedProtestInteraction, OnFailedProtestInteraction);
            }
        }

        /// <summary>
        /// Each finished interaction immediately starts the next, so protesters keep looping until
        /// removed.
        /// </summary>
        private void OnFinishedProtestInteraction(Sim actor, float x)
        {
            StartProtestSpecificInteraction(actor);
        }

        /// <summary>
        /// Player sims stay listed after a failed interaction; NPCs are removed.
        /// </summary>
        private void OnFailedProtestInteraction(Sim actor, float x)
        {
            if (!actor.IsSelectable)
            {
                Parent.RemoveProtester(actor);
            }
        }
        #endregion
    }

    /// <summary>
    /// Default child state; arrivals start the megaphone or picket chain and get the standard
    /// commodity.
    /// </summary>
    public class StandardProtest : BaseProtest
    {
        protected StandardProtest() { }
        public StandardProtest(ImprovedProtestSituation parent)
            : base(parent)
        {}

        public override CommodityKind ProtestCommodity
        {
            get { return CommodityKind.BeAtImprovedProtest; }
        }

        public void OnFinishedSetup(Sim s, float x)
        {
        }

        public void OnArrival(Sim s, float x)
        {
            StartProtestSpecificInteraction(s);
            if (s != null)
            {
                AddBeAtProtestMotive(s, ProtestCommodity);
            }
        }
    }//end StandardProtest

    /// <summary>
    /// Hunger strike: arrivals get the hunger strike buff and its commodity, and CleanUp removes
    /// the buff from all protesters, user-directed ones included.
    /// </summary>
    public class HungerStrike : BaseProtest
    {
        [Tunable,TunableComment("Rebel influence unlock level required to be able to organize a hunger strike")]
        public static int kRebelScoreToUnlock = 3;

        protected HungerStrike() { }
        public HungerStrike(ImprovedProtestSituation parent)
            : base(parent)
        { }

        protected override void CleanUp()
        {
            List<Sim> sims = Parent.AllProtestorsAsSims();
            foreach (Sim sim in sims)
            {
                sim.BuffManager.RemoveElement(BuffNames.HungerStrike);
            }

            base.CleanUp();
        }

        public override CommodityKind ProtestCommodity
        {
            get { return CommodityKind.BeAtHungerStrike; }
        }

        #region Events
        /// <summary>
        /// Interaction offered only to sims whose protest child is a hunger strike; it plays the
        /// sneak animation and raises the sneak-a-taste event.
        /// </summary>
        public sealed class SneakATaste : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();


            private sealed class Definition : SoloSimInteractionDefinition<SneakATaste>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Systems/HungerStrike:SneakATaste");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a != null && a.Autonomy != null && a.Autonomy.SituationComponent != null && a.Autonomy.SituationComponent.Situations != null)
                    {
                        foreach (Situation situation in a.Autonomy.SituationComponent.Situations)
                        {
                            ImprovedProtestSituation protestSituation = situation as ImprovedProtestSituation;
                            if (protestSituation != null && protestSituation.Child != null && protestSituation.Child is ImprovedProtestSituation.HungerStrike)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }


            public SneakATaste()
            { }

            protected override bool Run()
            {
                bool success = false;
                ImprovedProtestSituation protest = ImprovedProtestSituation.FindProtestByProtestor(Actor);
                if (protest == null)
                {
                    return false;
                }
                ImprovedProtestSituation.HungerStrike hungerStrike = protest.Child as ImprovedProtestSituation.HungerStrike;
                if (hungerStrike == null)
                {
                    return false;
                }
                StandardEntry();
                EnterStateMachine("SneakATaste", "Enter", "x");
                BeginCommodityUpdates();
                mCurrentStateMachine.RequestState("x", "Sneak");
                EventTracker.SendEvent(new Event(EventTypeId.kSneakATaste));
                mCurrentStateMachine.RequestState("x", "Exit");
                EndCommodityUpdates(success);
                StandardExit();
                return success;
            }
        }

        #endregion

        public void OnFinishedSetup(Sim s, float x)
        {
        }

        public void OnArrival(Sim s, float x)
        {
            if (s != null)
            {
                s.BuffManager.AddElement(BuffNames.HungerStrike, Origin.FromImprovedProtest);
                AddBeAtProtestMotive(s, ProtestCommodity);
            }
        }
    }//end HungerStrike

    /// <summary>
    /// Riot state. Init marks the parent started and gives protesters already present the rowdy
    /// commodity; later arrivals get it through OnArrival. Fights pair protesters of the same age
    /// band.
    /// </summary>
    public class Riot : BaseProtest
    {
        [Tunable, TunableComment("Rebel influence unlock level required to be able to organize a hunger strike")]
        public static int kRebelScoreToUnlock = 2;

        protected Riot() { }
        public Riot(ImprovedProtestSituation parent) : base(parent)
        { }

        public override void Init(ImprovedProtestSituation parent)
        {
            parent.mIsStarted = true;
            foreach(Sim sim in parent.ProtestorsAsSims())
            {
                AddBeAtProtestMotive(sim, ProtestCommodity);
            }
        }

        /// <summary>
        /// Starts a fight in a riot with more than one NPC protester. Autonomous use needs at least
        /// one same-band protester without this interaction queued, and Run draws the target from
        /// them. Directed use needs the chosen target in the actor's band: both young adult or
        /// older, or both teens.
        /// </summary>
        public sealed class StartRowdyFight : SocialInteraction
        {
            private sealed class Definition : InteractionDefinition<Sim, Sim, StartRowdyFight>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Systems/ImprovedProtestSituation:StartRowdyFight");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    ImprovedProtestSituation improvedProtestSituation = null;
                    if (a != null && a.Autonomy != null && a.Autonomy.SituationComponent != null && a.Autonomy.SituationComponent.Situations != null)
                    {
                        foreach (Situation situation in a.Autonomy.SituationComponent.Situations)
                        {
                            improvedProtestSituation = situation as ImprovedProtestSituation;
                            if (improvedProtestSituation != null && improvedProtestSituation != null && improvedProtestSituation.Child != null && improvedProtestSituation.Child is Riot &&
                                improvedProtestSituation.Protesters.Count > 1)
                            {
                                Riot riotSituation = improvedProtestSituation.Child as Riot;
                                if (riotSituation != null)
                                {
                                    if (isAutonomous) //target is null
                                    {
                                        List<Sim> fightables = new List<Sim>();
                                        foreach (Sim sim in improvedProtestSituation.ProtestorsAsSims())
                                        {
                                            // && binds tighter than ||, so this reads as both
                                            // young adult or older, or both teens.
                                            if (a.SimDescription.YoungAdultOrAbove && sim.SimDescription.YoungAdultOrAbove ||
                                                a.SimDescription.Teen && sim.SimDescription.Teen)
                                            {
                                                if (!sim.InteractionQueue.HasInteractionOfType(typeof(ImprovedProtestSituation.Riot.StartRowdyFight)))
                                                {
                                                    fightables.Add(sim);
                                                }
                                            }
                                        }
                                        return fightables.Count > 0;
                                    }
                                    else
                                    {
                                        if (a.SimDescription.YoungAdultOrAbove && target.SimDescription.YoungAdultOrAbove ||
                                            a.SimDescription.Teen && target.SimDescription.Teen)
                                        {
                                            return true;
                                        }
                                    }//end else
                                }//end riotsituation
                            }
                        }
                    }
                    return false;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                ImprovedProtestSituation protest = ImprovedProtestSituation.FindProtestByProtestor(Actor);
                if (protest == null)
                {
                    return false;
                }

                ImprovedProtestSituation.Riot riot = protest.Child as ImprovedProtestSituation.Riot;
                if (riot == null)
                {
                    return false;
                }

                Sim target = null;
                if (Autonomous)
                {
                    List<Sim> fightables = new List<Sim>();
                    foreach (Sim sim in protest.ProtestorsAsSims())
                    {
                        if (Actor.SimDescription.YoungAdultOrAbove && sim.SimDescription.YoungAdultOrAbove ||
                            Actor.SimDescription.Teen && sim.SimDescription.Teen)
                        {
                            if (!sim.InteractionQueue.HasInteractionOfType(typeof(ImprovedProtestSituation.Riot.StartRowdyFight)))
                            {
                                fightables.Add(sim);
                            }
                        }
                    }
                    if (fightables.Count > 0)
                    {
                        target = RandomUtil.GetRandomObjectFromList<Sim>(fightables);
                    }
                }
                else
                {
                    target = Target;
                }

                if (target != null)
                {
                    riot.CreateFight(Actor, target, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), Autonomous, !Autonomous);
                    return true;
                }
                return false;
            }
        } //end StartRowdyFight

        /// <summary>
        /// Debug entry that runs CheckCreateFight at the riot on the nearest lot.
        /// </summary>
        public sealed class DebugStartRowdyFight : ImmediateInteraction<Sim, IGameObject>
        {
            [DoesntRequireTuning]
            new private sealed class Definition : ImmediateInteractionDefinition<Sim, IGameObject, DebugStartRowdyFight>
            {
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Debug_StartRowdyFight";
                }
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Lot lot = LotManager.GetNearestLot(a.Position);
                    ImprovedProtestSituation protest = ImprovedProtestSituation.FindProtest(lot);
                    if (protest != null && protest.Child != null && protest.Child is ImprovedProtestSituation.Riot &&
                        protest.Protesters.Count > 1)
                    {
                        Riot riotSituation = protest.Child as Riot;
                        return riotSituation != null;
                    }
                    return false;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Lot lot = LotManager.GetNearestLot(Actor.Position);
                ImprovedProtestSituation protest = ImprovedProtestSituation.FindProtest(lot);
                if (protest != null && protest.Child != null && protest.Child is ImprovedProtestSituation.Riot &&
                    protest.Protesters.Count>1)
                {
                    ImprovedProtestSituation.Riot riotSituation = protest.Child as ImprovedProtestSituation.Riot;
                    riotSituation.CheckCreateFight();
                }
                return true;
            }
        } //end DebugStartRowdyFight

        public void CheckCreateFight()
        {
            Sim actor;
            Sim target;
            GetValidFighters(out actor, out target);
            if (actor != null && target != null)
            {
                CreateFight(actor, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, false);
            }
        }

        /// <summary>
        /// Splits the NPC protesters into a young-adult-or-older list and a teen list, then draws
        /// two distinct sims from one band. Example: 3 adults and 1 teen give an adult pair. When
        /// both bands hold two or more, a coin flip picks the band; when neither does, both outputs
        /// are null.
        /// </summary>
        public void GetValidFighters(out Sim actor, out Sim target)
        {
            Sim newActor = null;
            Sim newTarget = null;
            List<Sim> availableAdults = new List<Sim>();
            List<Sim> availableTeens = new List<Sim>();
            foreach (Sim sim in Parent.ProtestorsAsSims())
            {
                if (sim.SimDescription.YoungAdultOrAbove)
                {
                    availableAdults.Add(sim);
                }
                if (sim.SimDescription.Teen)
                {
                    availableTeens.Add(sim);
                }
            }

            if (availableAdults.Count > 1 && availableTeens.Count > 1)//if you're an adult/teen don't fight a teen/adult
            {
                if (RandomUtil.CoinFlip())
                {
                    newActor = RandomUtil.GetRandomObjectFromList<Sim>(availableAdults);
                    availableAdults.Remove(newActor);
                    newTarget = RandomUtil.GetRandomObjectFromList<Sim>(availableAdults);
                }
                else
                {
                    newActor = RandomUtil.GetRandomObjectFromList<Sim>(availableTeens);
                    availableTeens.Remove(newActor);
                    newTarget = RandomUtil.GetRandomObjectFromList<Sim>(availableTeens);
                }
            }
            else if (availableAdults.Count > 1)
            {
                newActor = RandomUtil.GetRandomObjectFromList<Sim>(availableAdults);
                availableAdults.Remove(newActor);
                newTarget = RandomUtil.GetRandomObjectFromList<Sim>(availableAdults);
            }
            else if (availableTeens.Count > 1)
            {
                newActor = RandomUtil.GetRandomObjectFromList<Sim>(availableTeens);
                availableTeens.Remove(newActor);
                newTarget = RandomUtil.GetRandomObjectFromList<Sim>(availableTeens);
            }

            actor = newActor;
            target = newTarget;
        }

        /// <summary>
        /// Forces the fight social and raises a rowdy fight event for each side.
        /// </summary>
        public void CreateFight(Sim actor, Sim target, InteractionPriority priority, bool autonomous, bool cancellableByPlayer)
        {
            Sim.ForceSocial(actor, target, "Fight!", InteractionPriorityLevel.CriticalNPCBehavior, false, false, true);
            EventTracker.SendEvent(new SocialEvent(EventTypeId.kRowdyFight, actor, target, "Fight!", false, false, false, CommodityTypes.Undefined));
            EventTracker.SendEvent(new SocialEvent(EventTypeId.kRowdyFight, target, actor, "Fight!", false, false, false, CommodityTypes.Undefined));
        }

        public override CommodityKind ProtestCommodity
        {
            get { return CommodityKind.BeAtRowdyProtest; }
        }

        public void OnFinishedSetup(Sim s, float x)
        {
        }

        public void OnArrival(Sim s, float x)
        {
            if (s != null)
            {
                AddBeAtProtestMotive(s, ProtestCommodity);
            }
        }
    }//end Riot

    /// <summary>
    /// Debug entry that creates a standard protest on the nearest lot for the selected sim,
    /// starting 150 minutes from now with a score of 100.
    /// </summary>
    public sealed class DEBUG_TriggerImprovedProtest : ImmediateInteraction<Sim, IGameObject>
    {
        [DoesntRequireTuning]
        new private sealed class Definition : ImmediateInteractionDefinition<Sim, IGameObject, DEBUG_TriggerImprovedProtest>
        {
            protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
            {
                return "DEBUG_TriggerImprovedProtest";
            }
            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            Lot lot = LotManager.GetNearestLot(Actor.Position);

            DateAndTime timeToStart = SimClock.CurrentTime();
            // Converts 150 minutes to ticks and back, then adds the ticks to the current time.
            float length = SimClock.ConvertFromTicks(SimClock.ConvertToTicks(150f, TimeUnit.Minutes), TimeUnit.Minutes);
            timeToStart.Ticks += SimClock.ConvertToTicks(length, TimeUnit.Minutes);
            
            ImprovedProtestSituation.Create(PlumbBob.SelectedActor, lot, timeToStart, 100, ImprovedProtestSituationType.StandardProtest, ImprovedProtestCauses.ProtesterH_NoUniforms);
            return true;
        }
    }


    /// <summary>
    /// Debug entry that exits every protest; the list is copied first so exiting does not disturb
    /// the enumeration.
    /// </summary>
    public sealed class DEBUG_DeleteImprovedProtest : ImmediateInteraction<Sim, IGameObject>
    {
        [DoesntRequireTuning]
        new private sealed class Definition : ImmediateInteractionDefinition<Sim, IGameObject, DEBUG_DeleteImprovedProtest>
        {
            protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
            {
                return "DEBUG_DeleteImprovedProtest";
            }
            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                foreach (Situation sit in Situation.sAllSituations)
                {
                    if (sit is ImprovedProtestSituation)
                        return true;
                }
                return false;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            foreach (Situation situation in new List<Situation>(Situation.sAllSituations))
            {
                if (situation is ImprovedProtestSituation)
                {
                    situation.Exit();
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Victory state. Init arms an alarm that exits the parent after the celebration, sends the
    /// organizer and every protester to celebrate, and credits each protester's rebel skill. It
    /// then applies the cause's reward: global causes go through HandleCauseAward, and all other
    /// causes give every protester a victory buff.
    /// </summary>
    public class ProtestOutcomeVictory : ChildSituation<ImprovedProtestSituation>
    {
        protected ProtestOutcomeVictory() { }
        public ProtestOutcomeVictory(ImprovedProtestSituation parent) : base(parent)
        { }

        private AlarmHandle mStopCelebrationHandle = AlarmHandle.kInvalidHandle;
        
        public override void Init(ImprovedProtestSituation parent)
        {
            // Fires after kProtestCelebrationDuration minutes, 15 by default; the alarm belongs to
            // the parent.
            mStopCelebrationHandle = AlarmManager.AddAlarm(kProtestCelebrationDuration, TimeUnit.Minutes, parent.OutcomeHandled, 
            "StopCelebrationAlarm", AlarmType.AlwaysPersisted, Parent );

            Sim protestOrganizer = Parent.OrganizerAsSim();
            if (protestOrganizer != null)
            {
                protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestOutcomeVictoryTNS, protestOrganizer, Lot, protestOrganizer);

                protestOrganizer.InteractionQueue.CancelAllInteractions();
                InteractionInstance interaction = CelebrateYourVictory.Singleton.CreateInstance(protestOrganizer, protestOrganizer,
                            new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, true);
                protestOrganizer.InteractionQueue.AddNext(interaction);
                protestOrganizer.BuffManager.AddElement(BuffNames.VictoriousProtest, Origin.FromImprovedProtest);
            }

            foreach (Sim sim in parent.AllProtestorsAsSims())
            {
                sim.InteractionQueue.CancelAllInteractions();
                InteractionInstance interaction = CelebrateImprovedProtest.Singleton.CreateInstance(sim, sim,
                            new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, true);
                sim.InteractionQueue.AddNext(interaction);
                Skills.InfluenceSkillRebel skill = sim.SkillManager.GetElement(SkillNames.InfluenceRebel) as Skills.InfluenceSkillRebel;
                if (skill != null)
                {
                    skill.AddSuccessfulProtests();
                }
            }

            switch (parent.ProtestCause)
            {
                case ImprovedProtestCauses.Global_NoHappy:
                case ImprovedProtestCauses.Global_TooPoor:
                case ImprovedProtestCauses.Global_ResourceLow:
                case ImprovedProtestCauses.Global_Underskilled:
                case ImprovedProtestCauses.Global_TooHard:
                    HandleCauseAward();
                    break;
                default:
                    
                    foreach (Sim sim in parent.AllProtestorsAsSims())
                    {
                        sim.BuffManager.AddElement(BuffNames.VictoriousProtest, Origin.FromImprovedProtest);
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps each global cause to its household-wide reward; other causes do nothing here.
        /// </summary>
        public void HandleCauseAward()
        {
            switch (Parent.ProtestCause)
            {
                case ImprovedProtestCauses.Global_NoHappy:
                    GiveLifetimeHappiness();
                    break;
                case ImprovedProtestCauses.Global_TooPoor:
                    GiveRaises();
                    break;
                case ImprovedProtestCauses.Global_ResourceLow:
                    AffectSpawners();
                    break;
                case ImprovedProtestCauses.Global_Underskilled:
                    AffectSkills();
                    break;
                case ImprovedProtestCauses.Global_TooHard:
                    AffectAcademics();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Organizer's celebration; pushes a Sim.Celebrate instance with the victory tuning as a
        /// continuation.
        /// </summary>
        new public sealed class CelebrateYourVictory : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, CelebrateYourVictory>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Systems/ImprovedProtestSituation:CelebrateYourVictory");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return ImprovedProtestSituation.FindProtestByOrganizer(a) != null;
                }
            }

            protected override bool Run()
            {
                ImprovedProtestSituation protest = ImprovedProtestSituation.FindProtestByOrganizer(Actor);
                if (protest != null)
                {
                    InteractionDefinition celebrateSituationStartInteractionDefinition = new Sim.Celebrate.Definition(ImprovedProtestSituation.kCelebrationOfGreatSuccessTuning);
                    InteractionInstance interactionInstance = celebrateSituationStartInteractionDefinition.CreateInstance(protest.OrganizerAsSim(),
                                        Actor, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), Autonomous, true);
                    Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);                   
                }
                return true;
            }
        }//end

        /// <summary>
        /// The same celebration for any protester found by membership.
        /// </summary>
        new public sealed class CelebrateImprovedProtest : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, CelebrateImprovedProtest>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Systems/ImprovedProtestSituation:CelebrateImprovedProtest");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return ImprovedProtestSituation.FindProtestByProtestor(a) != null;
                }
            }

            protected override bool Run()
            {
                ImprovedProtestSituation protest = ImprovedProtestSituation.FindProtestByProtestor(Actor);
                if (protest != null)
                {
                    InteractionDefinition celebrateSituationStartInteractionDefinition = new Sim.Celebrate.Definition(ImprovedProtestSituation.kCelebrationOfGreatSuccessTuning);
                    InteractionInstance interactionInstance = celebrateSituationStartInteractionDefinition.CreateInstance(protest.OrganizerAsSim(),
                                        Actor, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), Autonomous, true);
                    Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
                }
                return true;
            }
        }//end

        /// <summary>
        /// Shows the cause notice to a selectable organizer and buffs every member of the active
        /// household, whether or not they protested.
        /// </summary>
        private void GiveLifetimeHappiness()
        {
            Sim protestOrganizer = Parent.OrganizerAsSim();
            if (protestOrganizer != null)
            {
                protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestCause_PeopleAreNotHappyEnough, protestOrganizer, Lot, protestOrganizer);
            }
            foreach (SimDescription sim in Household.ActiveHousehold.SimDescriptions)
            {
                sim.CreatedSim.BuffManager.AddElement(BuffNames.HappilyEverAfter, Origin.FromImprovedProtest);
            }
        }

        /// <summary>
        /// Applies kRaisePctRewardFromCause to each active household member whose occupation is a
        /// Career.
        /// </summary>
        private void GiveRaises()
        {
            Sim protestOrganizer = Parent.OrganizerAsSim();
            if (protestOrganizer != null)
            {
                protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestCause_PeopleAreTooPoor, protestOrganizer, Lot, protestOrganizer);
            }
            foreach (SimDescription sim in Household.ActiveHousehold.SimDescriptions)
            {
                Career career = sim.Occupation as Career;
                if (career != null)
                {
                    career.GiveRaiseFromProtestReward(ImprovedProtestSituation.kRaisePctRewardFromCause);
                }
            }
        }

        /// <summary>
        /// Sets the static spawner boosts and schedules a global alarm kTimeToAffectSpawners days
        /// later to reset them.
        /// </summary>
        private void AffectSpawners()
        {
            Sim protestOrganizer = Parent.OrganizerAsSim();
            if (protestOrganizer != null)
            {
                protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestCause_WorldResourcesTooLow, protestOrganizer, Lot, protestOrganizer);
            }
            Abstracts.ObjectSpawner.SetProtestBoosts(ImprovedProtestSituation.kSpawnerPercentRewardFromCause, ImprovedProtestSituation.kSpawnerCountRewardFromCause);//set the static temp fields
            AlarmTimerCallback callback = SpawnerAlarmCallback;
            AlarmManager.Global.AddAlarm(ImprovedProtestSituation.kTimeToAffectSpawners, TimeUnit.Days, callback, "SpawnerAlarmCallback", AlarmType.AlwaysPersisted, null);
        }

        private void AffectSkills()
        {
            Sim protestOrganizer = Parent.OrganizerAsSim();
            if (protestOrganizer != null)
            {
                protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestCause_Underskilled, protestOrganizer, Lot, protestOrganizer);
            }

            foreach (SimDescription sim in Household.ActiveHousehold.SimDescriptions)
            {
                sim.CreatedSim.BuffManager.AddElement(BuffNames.IncreasedUnderstanding, Origin.FromImprovedProtest);
            }
        }

        private void AffectAcademics()
        {
            Sim protestOrganizer = Parent.OrganizerAsSim();
            if (protestOrganizer != null)
            {
                protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestCause_HarshGradingAtUniversity, protestOrganizer, Lot, protestOrganizer);
            }

            foreach (SimDescription sim in Household.ActiveHousehold.SimDescriptions)
            {
                sim.CreatedSim.BuffManager.AddElement(BuffNames.ImprovedAcademicPerformanceFromProtest, Origin.FromImprovedProtest);
            }
        }

        /// <summary>
        /// Resets both spawner boosts to 0.
        /// </summary>
        public static void SpawnerAlarmCallback()
        {
            Abstracts.ObjectSpawner.SetProtestBoosts(0f, 0);//reset
        }
    }// end ProtestOutcomeVictory

    /// <summary>
    /// Police breakup. Init warns a selectable organizer, takes the first unassigned cop from the
    /// police pool, instantiates it if needed, gives it a service car and the situation role, and
    /// forces the drive-and-yell interaction. Either arrival callback sends the cop away, runs the
    /// parent's prop cleanup, and exits. When no cops or no protesters remain, the completed
    /// callback exits the parent too.
    /// </summary>
    public class ProtestOutcomeBrokenUpByPolice : ChildSituation<ImprovedProtestSituation>
    {
        protected ProtestOutcomeBrokenUpByPolice() { }
        public ProtestOutcomeBrokenUpByPolice(ImprovedProtestSituation parent) : base(parent)
        {
            // Completion goes back to the parent, whose Exit ends the protest.
            mCompletedCallback = parent.OutcomeHandled;
        }

        public override void Init(ImprovedProtestSituation parent)
        {
            Sim protestOrganizer = parent.OrganizerAsSim();
            if (protestOrganizer == null)
            {
                // Without an organizer nothing is staged, and this state exits at once.
                Exit();
                return;
            }
            protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestOutcomePoliceBreakupTNS, protestOrganizer, Lot, protestOrganizer);
            Cops = new Dictionary<Sim, Sim>();
            CopCars = new Dictionary<Sim, CarService>();
            // Null when every pool cop is assigned; in that case only the notice is shown.
            List<SimDescription> cops = CreateNewCopsFromPool();
            if (cops != null)
            {
                SimDescription sd = cops[0];
                Sim copSim = sd.CreatedSim;
                if (copSim != null)
                {
                    Cops.Add(copSim, protestOrganizer);
                    copSim.SwitchToOutfitWithoutSpin(OutfitCategories.Knitting);
                }
                else
                {
                    SimOutfit sd_outfit = sd.GetOutfit(OutfitCategories.Knitting, 0);
                    if (sd_outfit == null)
                    {
                        copSim = sd.Instantiate(sd.LotHome);
                        Cops.Add(copSim, protestOrganizer);
                    }
                    else
                    {
                        copSim = sd.Instantiate(sd.LotHome, sd_outfit.Key);
                        Cops.Add(copSim, protestOrganizer);
                    }

                }
                CopCars.Add(copSim, CarNpcManager.Singleton.CreateServiceCar(ServiceType.Police));
                copSim.AssignRole(parent);
                ForceSituationSpecificInteraction(copSim, copSim, new PoliceGoToProtesttLocation.Definition(this), null,
                                                  OnCopArrived, OnCopFailedToArrive, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior));
            }
        }

        /// <summary>
        /// After the yelling the cop drives off in its car and leaves the map, and the props are
        /// cleared.
        /// </summary>
        public void OnCopArrived(Sim s, float x)
        {
            ForceSituationSpecificInteraction(Parent.Lot, s, new Core.DriveAwayInServiceCar.Definition(CopCars[s]), null, null, null);
            Cops.Remove(s);
            Parent.FinishedProtestCleanup();
            if (Parent.Protesters.Count < 1 || Cops.Count < 1)
            {
                OutcomeFinished();
            }
            Exit();
        }

        public void OnCopFailedToArrive(Sim s, float x)
        {
            ForceSituationSpecificInteraction(Parent.Lot, s, new Core.DriveAwayInServiceCar.Definition(CopCars[s]), null, null, null);
            Cops.Remove(s);
            if (Cops.Count < 1)
            {
                OutcomeFinished();
            }
            Parent.FinishedProtestCleanup();
            Exit();
        }

        /// <summary>
        /// Cops maps each cop to the sim it was sent for, the organizer; CopCars maps each cop to
        /// its car.
        /// </summary>
        private Function mCompletedCallback;
        public Dictionary<Sim, Sim> Cops;
        public Dictionary<Sim, CarService> CopCars;
        public IPoliceStation Station;

        public sealed class PoliceGoToProtesttLocation : Interaction<Sim, IGameObject>
        {
            [DoesntRequireTuning]
            new public sealed class Definition : InteractionDefinition<Sim, IGameObject, PoliceGoToProtesttLocation>
            {
                public ProtestOutcomeBrokenUpByPolice breakupSituation;

                public Definition() { }
                public Definition(ProtestOutcomeBrokenUpByPolice situation)
                {
                    breakupSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Systems/ImprovedProtestSituation:BreakUpProtest");
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }//end definition
            public static readonly InteractionDefinition Singleton = new Definition();

            IMegaphone mMegaphone;

            /// <summary>
            /// Needs the cop registered in both maps. It drives to the lot in the service car, gets
            /// out, and routes toward a jig slot without failing on a bad route. It then rants
            /// through a megaphone for kTimeForPoliceYelling while one broadcast scatters the
            /// protesters.
            /// </summary>
            protected override bool Run()
            {
                 ProtestOutcomeBrokenUpByPolice.PoliceGoToProtesttLocation.Definition definition = InteractionDefinition as ProtestOutcomeBrokenUpByPolice.PoliceGoToProtesttLocation.Definition;
                if (!definition.breakupSituation.Cops.ContainsKey(Actor) || !definition.breakupSituation.CopCars.ContainsKey(Actor))
                {
                    return false;
                }
                CarService service = definition.breakupSituation.CopCars[Actor];
                Lot lot = definition.breakupSituation.Lot;
                if (service == null || !CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(service, Actor, lot, 10f, false))
                {
                    return false;
                }
                //cop arrived
                service.GetOut(Actor);
                Route r = Actor.CreateRoute();
                // Uses the protest's setup jig, which DoEndProtest leaves in place for this
                // outcome.
                r.PlanToSlot(definition.breakupSituation.Parent.mSetupJig, (SimIFace.Slot)824351308);//podium position
                r.DoRouteFail = false;
                Actor.DoRoute(r);

                mMegaphone = GlobalFunctions.CreateObjectOutOfWorld("megaphone", ProductVersion.EP4) as IMegaphone;
                if (mMegaphone == null)
                {
                    return false;
                }
                mMegaphone.AddToUseList(Actor);
                EnterStateMachine("Megaphone", "Enter", "x");
                SetActor("megaphone", mMegaphone);
                mMegaphone.SetGeometryState("inUse");
                SetParameter("shouldTurnOn", false);
                SetParameter("shouldFeedback", false);
                AnimateSim("Rant");
                ReactionBroadcaster.CreateOneShotPulse(Actor, kPoliceBreakupParams, ReactToPoliceman);
                DoTimedLoop(kTimeForPoliceYelling, ExitReason.Default);
                AnimateSim("Exit");
                mMegaphone.RemoveFromUseList(Actor);
                mMegaphone.Destroy();
                mMegaphone = null;
                return true;
            }

            /// <summary>
            /// Protesters on either list who are reached by the broadcast drop everything and route
            /// 25 to 50 m away, preferring the far end; other sims are left alone.
            /// </summary>
            public void ReactToPoliceman(Sim s, ReactionBroadcaster broadcaster)
            {
                ProtestOutcomeBrokenUpByPolice.PoliceGoToProtesttLocation.Definition definition = InteractionDefinition as ProtestOutcomeBrokenUpByPolice.PoliceGoToProtesttLocation.Definition;
                if (definition.breakupSituation.Parent.IsProtesting(s) || definition.breakupSituation.Parent.IsUserDirectedProtesting(s))//lets leave the banned picketers alone
                {
                    s.InteractionQueue.CancelAllInteractions();
                    Terrain.RouteAway routeAwayFromPolice =
                        s.SimRoutingComponent.CreateRouteAway(ImprovedProtestSituation.kMinRetreatDistance, ImprovedProtestSituation.kMaxRetreatDistance, false, new InteractionPriority(InteractionPriorityLevel.High), false, false, false, RouteDistancePreference.PreferFartherLocations);
                    s.InteractionQueue.AddNext(routeAwayFromPolice);
                }
            }

            public override void Cleanup()
            {
                if (mMegaphone != null)
                {
                    if (mMegaphone.IsActorUsingMe(Actor))
                    {
                        mMegaphone.RemoveFromUseList(Actor);
                    }
                    mMegaphone.Destroy();
                    mMegaphone = null;
                }
                base.Cleanup();
            }
        }//end PoliceGoToProtesttLocation

        /// <summary>
        /// Police pool members not currently assigned to a service; returns null rather than an
        /// empty list when none are free.
        /// </summary>
        public static List<SimDescription> CreateNewCopsFromPool()
        {
            List<SimDescription> result = new List<SimDescription>();
            Police policeService = Police.Instance;
            if (policeService != null)
            {
                foreach (SimDescription sim in policeService.Pool)
                {
                    if(!Police.Instance.IsServiceAssigned(sim))
                    {
                        result.Add(sim);
                    }
                }
            }

            if (result.Count > 0)
            {
                return result;
            }

            return null;
        }

        public void OutcomeFinished(Sim s, float x)
        {
            OutcomeFinished();
        }

        public void OutcomeFinished()
        {
            if (mCompletedCallback != null)
            {
                mCompletedCallback();
            }
        }
    }//end ProtestOutcomeBrokenUpByPolice

    /// <summary>
    /// Lost momentum: shows the notice to a selectable organizer, sends every protester home, and
    /// calls the completion at once, so the parent exits during Init.
    /// </summary>
    public class ProtestOutcomeLostMomentum : ChildSituation<ImprovedProtestSituation>
    {
        private Function mCompletedCallback;

        protected ProtestOutcomeLostMomentum() { }
        public ProtestOutcomeLostMomentum(ImprovedProtestSituation parent) : base(parent)
        {
            mCompletedCallback = parent.OutcomeHandled;
        }

        public override void Init(ImprovedProtestSituation parent)
        {
            Sim protestOrganizer = Parent.OrganizerAsSim();
            if (protestOrganizer != null)
            {
                protestOrganizer.ShowTNSIfSelectable(TNSNames.ImprovedProtestOutcomeLostMomentumTNS, protestOrganizer, Lot, protestOrganizer);
            }

            foreach (Sim sim in parent.AllProtestorsAsSims())
            {
                Sim.MakeSimGoHome(sim, false);
            }
            mCompletedCallback();
        }
    }

    /// <summary>
    /// Read access to the routing radii for code outside this class.
    /// </summary>
    public static float MinProtestRadius
    {
        get { return ImprovedProtestSituation.kMinProtestRadius; }
    }

    public static float MaxProtestRadius
    {
        get { return ImprovedProtestSituation.kMaxProtestRadius; }
    }
    #endregion
}//end improvedprotest situation class
}
