/*
 * Implements the shared base for performer careers. It schedules gigs of several kinds on venue
 * lots that hold a show controller: random, solicited, steady, passport and NPC gigs. For each gig
 * it arms the alarms that notify, remind, move and force-start the performer. It turns a finished
 * show into a buff, a notification and possibly a weekly steady gig. Trick interactions roll
 * failure, rare failure and rare success from the performer's skill and move the performance meter
 * during a show. Performing for tips links a performer loop, watcher interactions that subscribe
 * to its trick and finish events, and a give-tip interaction that flags the watcher at the head of
 * a Sim's queue.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using StyledNotification = Sims3.UI.StyledNotification;

using Slot = Sims3.SimIFace.Slot;
using Vector3 = Sims3.SimIFace.Vector3;
using Vector2 = Sims3.SimIFace.Vector2;
using VisualEffect = Sims3.SimIFace.VisualEffect;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    /// <summary>
    /// Abstract base for performer careers. Subclasses supply name tables, tuning, trick lists,
    /// broadcaster parameters and social definitions. This class owns gig scheduling, steady gigs,
    /// the current stage, career props and tip totals. Gig alarms are created with this instance as
    /// their owner, so they are tied to this career object.
    /// </summary>
    public abstract class PerformanceCareer : ActiveCareer, IAlarmOwner
    {
        #region PerformaceCareer Objects
        /// <summary>
        /// Holds the small and large stage prop layouts for this career. Both constructors create
        /// it, so it is set for any instance built through them.
        /// </summary>
        private ShowStageLayouts mStageLayouts;
        /// <summary>
        /// The stage controller the performer is on, set through SetShowStage. Null means no show.
        /// IsPerformingAShow, HasPerformingInteractions, the stage-prop trick lookup and the
        /// failure stage effect all read it.
        /// </summary>
        protected IShowController mStagePerformingOn = null;
        /// <summary>
        /// Broadcaster that invites nearby Sims to watch a perform-for-tips session.
        /// StartPerforming creates it and CleanupBroadcasts disposes it and sets it back to null.
        /// </summary>
        protected ReactionBroadcaster mWatchBroadcaster = null;
        protected ReactionBroadcaster mTrickBroadcaster = null;
        protected int mEnjoyingTrickBuffMoodScore = 0;

        /// <summary>
        /// Set the first time a show completes on a lot where this career had a gig. From then on,
        /// each workday start also triggers the sending-a-Sim and port tutorial lessons.
        /// </summary>
        private bool mHasCompletedAGig;
        /// <summary>
        /// Notification helper for the most recently granted steady gig. Only one is held: granting
        /// another steady gig replaces it. LeaveJobNow disposes it.
        /// </summary>
        private SteadyGigNotificationHelper mSteadyNotifier;

        /// <summary>
        /// Dictionary from client sim description id to last solicited times
        /// </summary>
        Dictionary<ulong, DateAndTime> mLastSolicitedTimes = new Dictionary<ulong, DateAndTime>();

        /// <summary>
        /// Weekly recurring gigs, each with a venue, weekday, start hour, duration, proprietor id
        /// and miss count. Lookups by day return the first match. These count toward the cap of
        /// seven in CanSolicitGig together with scheduled jobs.
        /// </summary>
        protected List<SteadyGig> mSteadyGigs = new List<SteadyGig>();

        /// <summary>
        /// One skill record per trick, indexed by the numeric PerformanceTricks value. SetupTricks
        /// fills all 55 slots, so GetTrickSkill needs a trick value below 55.
        /// </summary>
        protected PerformanceTrickSkill[] mTrickSkills = new PerformanceTrickSkill[55];

        /// <summary>
        /// Object ids of career reward props registered by AdditionalCareerObjectSetup.
        /// RemoveCareerItems destroys these props. OnLoadFixup drops ids whose objects no longer
        /// exist.
        /// </summary>
        private List<ObjectGuid> mPerformanceObjects = new List<ObjectGuid>();
        /// <summary>
        /// Instance names of career props reported through OnCareerObjectDelete, with no
        /// duplicates. OnLoadFixup recreates each one in the owner's inventory and then empties the
        /// list.
        /// </summary>
        private List<string> mDeletedPerformanceObjects = new List<string>();

        // Timers
        private AlarmHandle mGotoGigAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Handles of the latest go-to-gig and force-start alarms. Each handler sets its own handle
        /// back to invalid when it fires, and LeaveJobNow removes any that are still set.
        /// Scheduling another gig overwrites both handles with the new alarms.
        /// </summary>
        private AlarmHandle mStartGigAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Whether an audience stands or sits while watching.
        /// </summary>
        public enum PerformanceAudiencePosture
        {
            Standing,
            Sitting
        } ;

        #region Tunable

        [Tunable, TunableComment("Range:  0 - 100  Description:  This tunable sets the amount of practice required to learn a Trick")]
        protected static float kLearnTrick = 5f;

        [Tunable, TunableComment("Range 0 - 100, Description: This is how fast they learn the trick.")]
        protected static float kPointsPerSimMinute = 1f;

        [Tunable, TunableComment("Range:  0 - 100  Description:  This tunable sets the maximum skill a sim can have in any Trick")]
        protected static float kTrickSkillCap = 100f;
        
        /// <summary>
        /// Indexed by the trick's associated skill level, so it needs an entry for every level from
        /// 0 to 10. FailThisTrick adds the clumsy penalty and any subclass penalty on top. For
        /// example, a clumsy performer at level 2 gets 0.125 + 0.05 = 0.175 as a 0–1 chance.
        /// </summary>
        [Tunable, TunableComment("Range: [0..1] Description:  percent chance of a fail when attempting tricks checked per update loop, skill levels 0-10")]
        protected static float[] kFailChance = new float[] {0.15f, 0.15f, 0.125f, 0.1f, 0.075f, 0.05f, 0.05f, 0.03f, 0.02f, 0.01f, 0.01f };

        /// <summary>
        /// Rolled only after the normal fail roll has already failed, so the overall rare-failure
        /// odds are the product of both tables. At level 5 with no penalties that is 0.05 × 0.05 =
        /// 0.0025.
        /// </summary>
        [Tunable, TunableComment("Range:  [0..1]  Description:  percent chance of a rare fail when attempting tricks checked per update loop, skill levels 0-10")]
        protected static float[] kRareFailChance = new float[] { 0.15f, 0.15f, 0.125f, 0.1f, 0.075f, 0.05f, 0.05f, 0.03f, 0.02f, 0.01f, 0.01f };

        /// <summary>
        /// Passed to RandomUtil.RandomChance, which reads its argument on the 0–100 percentage
        /// scale used elsewhere here. It is rolled only for tricks that did not fail and whose
        /// subclass enables rare success.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - 100  Description:  percent chance of a rare success when attempting tricks")]
        protected static float kRareSuccessChance = 0.01f;

        /// <summary>
        /// Added, not multiplied, to both the normal and the rare fail chance when the performer
        /// has the Clumsy trait.
        /// </summary>
        [Tunable, TunableComment("Range: [0..1] Description: the penalty percent added to fail chances for being clumsy")]
        protected static float kClumsyPenalty = 0.05f;

        /// <summary>
        /// Used only by looping tricks: PerformLoop ends the loop once the loop lifetime is greater
        /// than this value.
        /// </summary>
        [Tunable, TunableComment("Time that the interaction will last if it is loopable")]
        protected static float kStageTime = 15.0f;

        /// <summary>
        /// Lower bound of the random hour for the gig-offer phone call and for the steady-gig
        /// notification alarm. A draw of 13.5 with the defaults rings at 13:30 on the alarm's day.
        /// </summary>
        [Tunable, TunableComment("The earliest hour of day at which a performer Sim will get calls asking them to perform gigs")]
        protected static float kStartTimeToNotifyOfGigs = 12f;

        [Tunable, TunableComment("The latest hour of day at which a performer Sim will get calls asking them to perform gigs")]
        protected static float kEndTimeToNotifyOfGigs = 15f;

        /// <summary>
        /// kGigWindowStart and kGigWindowEnd bound the whole start hour drawn in
        /// TryCreateGigForCustomer. A coin flip may then push it half an hour later, so a drawn 18
        /// can become 18.5.
        /// </summary>
        [Tunable, TunableComment("The earliest hour of day at which gigs can start")]
        protected static int kGigWindowStart = 18;

        [Tunable, TunableComment("The latest hour of day at which gigs can start")]
        protected static int kGigWindowEnd = 20;

        /// <summary>
        /// The gig length in Sim hours is drawn between this bound and kGigDurationMax and stored
        /// as the spec's available hours. A steady gig later copies that value as its duration.
        /// </summary>
        [Tunable, TunableComment("All gigs are at least this long (in Sim Hours)")]
        protected static int kGigDurationMin = 2;

        [Tunable, TunableComment("Gigs cannot be longer than this (in Sim Hours)")]
        protected static int kGigDurationMax = 4;

        /// <summary>
        /// OnSolicitJobAccepted grants this XP before rolling whether the client books, so it is
        /// paid whether or not a gig results.
        /// </summary>
        [Tunable, TunableComment("Experience earned for soliciting a gig")]
        public static float kXPforSoliciting = 10f;

        [Tunable, TunableComment("Experience earned for failing to solicit a gig")]
        public static float kXPforSolicitingFail = 10f;

        /// <summary>
        /// DoesClientAcceptSolicitation refuses any client solicited less than this many hours ago.
        /// For example, a client solicited at 10:00 refuses until 10:00 the next day.
        /// </summary>
        [Tunable, TunableComment("If you have solicited a Sim within this many hours, they will always reject further solicitations")]
        private static float kSolicitationCooldownTime = 24f;

        /// <summary>
        /// Starting value of the percentage that DoesClientBookGig rolls. Career level, skill,
        /// relationship and the venue modifier are added to it before it is clamped to 0–100.
        /// </summary>
        [Tunable, TunableComment("Base chance (0 to 100) of a client booking the Gig ('client books gig?' calculation).")]
        private static float kClientBooksGigBaseChance = 40f;

        [Tunable, TunableComment("The skill level contribution to the 'client books gig?' calculation.  We multiply the skill level (which is typically a number between 0 and 10) by this value.")]
        private static float kClientBooksGigSkillMultiplier = 2f;

        /// <summary>
        /// The sign of the short-term context decides which STC multiplier applies. A positive
        /// context with value 200 adds 200 × 0.035 = 7 points to the booking chance.
        /// </summary>
        [Tunable, TunableComment("The STC contribution to the 'client books gig?'' calculation when the STC is in a positive context.  We multiply the STC value (which is typically a number between 0 and 10000, " +
        "with the second tier usually starting around 100 or 150, and the third tier usually starting around 200 or 300, see Socializing.xls) by this value.  You should probably specify a positive value here.")]
        private static float kClientBooksGigStcPositiveMultiplier = 0.035f;

        [Tunable, TunableComment("The STC contribution to the 'client books gig?' calculation when the STC is in a negative context.  We multiply the STC value (which is typically a number between 0 and 10000, " +
        "with the second tier usually starting around 100 or 150, and the third tier usually starting around 200 or 300, see Socializing.xls) by this value.  You should probably specify a negative (or zero) value here.")]
        private static float kClientBooksGigStcNegativeMultiplier = -0.1f;

        /// <summary>
        /// When the long-term relationship is positive, liking is scaled by this value. Liking 40
        /// adds 20 points to the booking chance.
        /// </summary>
        [Tunable, TunableComment("The LTR contribution to the 'client books gig?' calculation when the LTR Liking value is positive.  We multiply the LTR value (see Socializing.xls for LTR thresholds) by this value.  " +
        "You should probably specify a positive value here.")]
        private static float kClientBooksGigLtrPositiveMultiplier = 0.5f;

        [Tunable, TunableComment("The LTR contribution to the 'client books gig?' calculation when the LTR Liking value is negative.  We multiply the LTR value (see Socializing.xls for LTR thresholds) by this value.  " +
        "You should probably specify a negative (or zero) value here.")]
        private static float kClientBooksGigLtrNegativeMultiplier = -1f;

        /// <summary>
        /// ForceStartGig's alarm is set at the gig's start hour plus this value divided by 60, so
        /// 0.25 hours later with the default.
        /// </summary>
        [Tunable, TunableComment("This many Sim minutes after a gig's scheduled start time, the Sim will automatically start the show if they haven't already")]
        private static float kForceStartGigMinutes = 15f;

        /// <summary>
        /// CompletedShowCallback indexes this array by the numeric performance result and rolls the
        /// entry as a percentage. With the defaults only the last two results can earn a steady
        /// gig, at 20 and 80 percent.
        /// </summary>
        [Tunable, TunableComment("Chance to get a steady gig after performing at a venue.  These numbers correspond to Performance Results, e.g. " + 
            "the first number in this array is your chance to get a steady gig if you had a Poor performance, the last number is the chance when you had a Legendary performance.  " +
            "The chance is a percentage: 100 is a 100% chance of getting a steady gig.")]
        private static float[] kSteadyGigChances = new float[] { 0, 0, 0, 20, 80 };

        /// <summary>
        /// Returned by ChanceOfHeckleFail only while FeelingHeckled is set; otherwise that chance
        /// is zero.
        /// </summary>
        [Tunable, TunableComment("Chance that being Heckled leads to failure on next interaction")]
        protected static float kChangeOfHeckleFail = 0.1f;

        /// <summary>
        /// CanChallengeSimToPerformanceDuel requires the challenger to be at least this level. It
        /// also raises the lower end of the accepted opponent range to this level.
        /// </summary>
        [Tunable, TunableComment("The minimum career level a Sim must be before he can challenge another to a Performance Duel")]
        public static int kMinLevelToChallengeToPerformanceDuel = 2;

        /// <summary>
        /// Duration, with kEmbarrassedBuffAffect as the mood effect, of the Embarrassed buff that
        /// PerformanceTrick.AddBuffs gives after a failed trick.
        /// </summary>
        [Tunable, TunableComment("Embarrassed Buff Duration in Sim Minutes")]
        public static float kEmbarrassedBuffDuration = 10.0f;

        [Tunable, TunableComment("Embarrassed Buff Affect this should be a negative whole number")]
        public static int kEmbarrassedBuffAffect = -10;

        /// <summary>
        /// GetCareerCar creates a limo only at or above this career level and returns null below
        /// it.
        /// </summary>
        [Tunable, TunableComment("The level that performers are escorted in a limo")]
        public static int kLevelForALimoRide = 8;

        #endregion

        /// <summary>
        /// Persisted pair of slot-to-prop layouts, one for a small and one for a large stage. Both
        /// dictionaries are created empty in the constructor. They are exposed by reference only,
        /// so callers fill them in place.
        /// </summary>
        [PersistableAttribute]
        public sealed class ShowStageLayouts
        {
            private Dictionary<Slot, ObjectWithOrientation> mSmallStageLayout;
            public Dictionary<Slot, ObjectWithOrientation> SmallStageLayout
            {
                get
                {
                    return mSmallStageLayout;
                }
            }

            private Dictionary<Slot, ObjectWithOrientation> mLargeStageLayout;
            public Dictionary<Slot, ObjectWithOrientation> LargeStageLayout
            {
                get
                {
                    return mLargeStageLayout;
                }
            }

            public ShowStageLayouts()
            {
                mSmallStageLayout = new Dictionary<Slot, ObjectWithOrientation>();
                mLargeStageLayout = new Dictionary<Slot, ObjectWithOrientation>();
            }
        }

        /// <summary>
        /// Per-career tuning object that each subclass returns from Tuning. It drives audience
        /// size, tip odds and amounts, where watchers stand, reaction odds and perform-for-tips
        /// rewards.
        /// </summary>
        [PersistableAttribute]
        public class PerformanceTrickTuning
        {
            /// <summary>
            /// Returns the static array, so every tuning instance shares the same audience sizes.
            /// GetDesiredAudienceSize reads indices 0 to 4.
            /// </summary>
            public int[] AudienceSizePerVenue
            {
                get { return kAudienceSizePerVenue; }
            }

            [TunableComment("Range: Int [0,10]. Skill level at which sims listening will get the Enjoying tricks Buff.")]
            public int LevelToProvideEnjoyingPerformanceBuff = 5;

            [TunableComment("Range: Positive int. How much mood score the Enjoying tricks buff will give.")]
            public int MoodScoreForEnjoyingPerformance = 10;

            [TunableComment("Range: Positive int. How much additional mood score to give per skill level above LevelToProvideEnjoyingTricksBuff.")]
            public int MoodScoreBonusPerLevelAboveRequirement = 5;

            [TunableComment("The minimum career level before the sim can Perform for Tips")]
            public int PerformForTipsMinCareerLevel = 1;

            /// <summary>
            /// Minutes of watch-loop time between an undecided NPC watcher's tip rolls. WatchLoop
            /// schedules the next roll this far past the current loop time.
            /// </summary>
            [TunableComment("Time in minutes between tests of whether or not a Sim should tip.")]
            public int TimePerTipTest = 5;

            /// <summary>
            /// WatchPerformForTips.Run indexes this by the performer's career level to get the
            /// watcher's 0–1 tip chance per check. Level 7 gives 0.15.
            /// </summary>
            [TunableComment("Range: [0..1] Description:  percent chance of being tipped per career level")]
            public float[] ChanceOfTipPerCareerLevel = new float[] { 0, 0.01f, 0.02f, 0.03f, 0.04f, 0.05f, 0.1f, 0.15f, 0.2f, 0.25f, 0.3f };

            [TunableComment("Range: [0..1] Description:  percent chance of being tipped per skill level")]
            public float[] ChanceOfTipPerSkillLevel = new float[] { 0, 0.01f, 0.02f, 0.03f, 0.04f, 0.05f, 0.1f, 0.15f, 0.2f, 0.25f, 0.3f };

            /// <summary>
            /// Multiplied into the watcher's per-check tip chance once for each matching trait in
            /// TraitsMoreLikelyToTip. A watcher with both listed traits gets the chance multiplied
            /// by 2 × 2 = 4.
            /// </summary>
            [TunableComment("Sims who are more likely to tip get this added to base chance.")]
            public float MoreLikelyToTipMultiplier = 2f;

            [TunableComment("Sims who are more likely to tip.")]
            public TraitNames[] TraitsMoreLikelyToTip = new TraitNames[] { TraitNames.EasilyImpressed, TraitNames.Good };

            /// <summary>
            /// Multiplied into the tip chance once per matching trait in TraitsLessLikelyToTip,
            /// before the more-likely multipliers apply. A base of 0.1 for an Evil and Frugal
            /// watcher becomes 0.1 × 0.5 × 0.5 = 0.025.
            /// </summary>
            [TunableComment("Sims who are less likely to tip get this added to base chance.")]
            public float LessLikelyToTipMultiplier = 0.5f;

            /// <summary>
            /// Entry order matters. GetDesiredAudienceSize reads index 0 for park, 1 for bistro, 2
            /// for hangout, 3 for private and 4 for big show gigs.
            /// </summary>
            [TunableComment("Range: Park, Bistro, PerformanceClub, PrivateClub, BigShow. Description: The number of Sims to pull to a lot per type. ")]
            private static int[] kAudienceSizePerVenue = new int[] {6, 7, 8, 12, 8 };

            [TunableComment("Sims who are less likely to tip.")]
            public TraitNames[] TraitsLessLikelyToTip = new TraitNames[] { TraitNames.Evil, TraitNames.Frugal, TraitNames.Snob };

            /// <summary>
            /// GiveTip multiplies this by the performer's career level and randomizes the result
            /// between 75 and 125 percent. It then truncates the value to an integer and adds one.
            /// </summary>
            [TunableComment("Base Amount of money given per tipper per performer's career level")]
            public int TipMoneyPerLevel = 10;

            /// <summary>
            /// GainFriendly adds this much liking each time the MinutesForLikingGain alarm fires
            /// while a Sim watches. That alarm repeats on the performer.
            /// </summary>
            [TunableComment("Liking increase from watching on perform for tips.")]
            public float LikingIncreaseForWatchPlaying = 5f;

            [TunableComment("Sim minutes of watching before a liking increase will occur for perform for tips")]
            public float MinutesForLikingGain = 30f;

            /// <summary>
            /// PerformerPerformForTips.Run checks these reasons together with BuffFailureState. If
            /// the actor has any of them when the loop ends, the finished event reports that
            /// tipping is not allowed and no waiting period follows.
            /// </summary>
            [TunableComment("Exit Reasons which will keep the Sim from getting tips at the end of this interaction.")]
            public ExitReason ReasonsNotToAllowTips = ExitReason.HigherPriorityNext | ExitReason.BuffFailureState;

            /// <summary>
            /// Upper bound, in Sim minutes, of the post-show wait during which the performer stays
            /// while watchers are still subscribed to the finished event.
            /// </summary>
            [TunableComment("The longest possible time in minutes that a performer sim will wait for final tips when finished performing for tips.")]
            public float LongestTimeMinutesPerformerWaitsForTips = 120f;

            /// <summary>
            /// Both perform-for-tips rates are paid per alarm tick as rate × tick minutes. With a
            /// five-minute tick that is 1.25 career XP here and 0.25 skill points from the next
            /// rate.
            /// </summary>
            [TunableComment("At end of Perform for Tips, amount of XP awarded per minute spent performing for tips")]
            public float PerformForTipsXPEarnedPerMinute = 0.25f;

            [TunableComment("At end of Perform for Tips, amount of associated skill points awarded per minute spent performing for tips")]
            public float PerformForTipsSkillAwardPerMinute = 0.05f;

            /// <summary>
            /// RouteToWatch builds its radial destination from this angle and the three radii
            /// below. The watcher stands in a cone of this width around the performer's facing,
            /// between the minimum and maximum radius, preferring the preferred one.
            /// </summary>
            [TunableComment("[PerformForTips Watch] Range in Radians. Cone angle allowed for sim watching game.")]
            public float PerformForTipsConeAngleToWatch = 1.57f;

            [TunableComment("[PerformForTips Watch] The minimum distance away from the performer viewers will watch from.")]
            public float PerformForTipsMinRadiusToWatch = 2f;

            [TunableComment("[PerformForTips Watch] The preferred distance away from the performer viewers will watch from.")]
            public float PerformForTipsPreferredRadiusToWatch = 5f;

            [TunableComment("[PerformForTips Watch] The maximum distance away from the performer viewers will watch from.")]
            public float PerformForTipsMaxRadiusToWatch = 7f;

            /// <summary>
            /// ReactToPerformance starts from this 0–1 chance and multiplies it. With both
            /// multipliers applied it becomes 0.1 × 2 × 1.5 = 0.3.
            /// </summary>
            [TunableComment("[PerformForTips Watch] The base chance that spectators will play negative reactions")]
            public float BaseChanceOfNegativeReaction = 0.1f;

            [TunableComment("[PerformForTips Watch] if spectator has negative LTR with performer, multiplier to the chance that the spectator will play a negative reaction")]
            public float ReactionMultiplierForNegativeLTR = 2.0f;

            [TunableComment("[PerformForTips Watch] if spectator has inappropriate or insane trait, multiplier to the chance that the spectator will play a negative reaction")]
            public float ReactionMultiplierForInnapropriateness = 1.5f;
        }

        /// <summary>
        /// Persisted skill level for a single trick, stored in mTrickSkills.
        /// </summary>
        [PersistableAttribute]
        public class PerformanceTrickSkill
        {
            public int mSkillLevel;
        }

        #endregion

        #region PerformaceCareer Functions
        /// <summary>
        /// Subclass-supplied string-key prefixes. A random index is appended to each to look up a
        /// localized given or family name.
        /// </summary>
        protected abstract string FamilyNameKeyBase { get; }
        protected abstract string MaleGivenNameKeyBase { get; }
        protected abstract string FemaleGivenNameKeyBase { get; }

        /// <summary>
        /// Entry counts of the name tables. The name pickers pass each count minus one to
        /// RandomUtil.GetInt as the bound for the appended index.
        /// </summary>
        protected abstract int GetNumberOfFamilyNames { get; }
        protected abstract int GetNumberOfMaleGivenNames { get; }
        protected abstract int GetNumberFemaleGivenNames { get; }

        public abstract InteractionDefinition SocialDefinitionSolicitAccept { get; }
        public abstract InteractionDefinition SocialDefinitionSolicitAcceptCarrying { get; }
        public abstract InteractionDefinition SocialDefinitionSolicitReject { get; }

        /// <summary>
        /// The skill tied to this career. Tricks read its level for fail odds, perform-for-tips
        /// awards points to it, and DoesClientBookGig adds its level to the booking chance.
        /// </summary>
        public abstract SkillNames GetAssociatedSkill();
        public abstract CommodityKind GetAssociatedCommodityKind();
        /// <summary>
        /// Multiplier passed to AlterSkillUpdateMultiplier for the associated commodity when a
        /// performer who is not performing a service runs a trick or performs for tips.
        /// </summary>
        public abstract float GetSkillModifier();

        /// <summary>
        /// Builds the localization key from the enum name of the job id.
        /// </summary>
        public static string GetJobName(JobId job)
        {
            return Localization.LocalizeString("Gameplay/Excel/JobsAndTasks/Jobs:" + job.ToString());
        }

        /// <summary>
        /// Picks a random localized given name from the male or female table and a random family
        /// name, then joins them with a space.
        /// </summary>
        public string GetRandomStageName(bool isFemale)
        {
            string fistName = StringTable.GetLocalizedString(isFemale ? FemaleGivenNameKeyBase + RandomUtil.GetInt(GetNumberFemaleGivenNames-1) : MaleGivenNameKeyBase + RandomUtil.GetInt(GetNumberOfMaleGivenNames-1));
            // The family name goes through Localization with the gender flag, while the given name
            // is looked up directly in the string table.
            string lastName = Localization.LocalizeString(isFemale, FamilyNameKeyBase + RandomUtil.GetInt(GetNumberOfFamilyNames-1));

            string str = fistName + " " + lastName;
            // For the Japanese locale the family name comes first.
            if (StringTable.GetLocale() == "ja-jp")
            {
                str = lastName + " " + fistName;
            }
            return str;
        }

        /// <summary>
        /// Overload that uses the owner's gender. GivePerformerName also passes it to the name
        /// dialog as the reroll callback.
        /// </summary>
        public string GetRandomStageName()
        {
            return GetRandomStageName(OwnerSim.IsFemale);
        }

        public abstract PerformanceTrickTuning Tuning { get; }
        public abstract ReactionBroadcasterParams WatchBroadcasterParams { get; }
        public abstract ReactionBroadcasterParams TrickBroadcasterParams { get; }

        /// <summary>
        /// Tricks that the perform-for-tips loop draws from at random. A null or empty list stops
        /// that interaction before any setup.
        /// </summary>
        public abstract List<PerformanceTricks> GetPossibleTricksList();
        public abstract bool CanPerformTips();
        public abstract string LocalizationName { get; }
        /// <summary>
        /// Buff that CompletedShowCallback adds to the performer for the given show result.
        /// </summary>
        public abstract BuffNames GetShowFinishedBuff(PerformanceMeter.PerformanceResult quality);
        /// <summary>
        /// One attempt to queue an autonomous show interaction on the target;
        /// PushAutonomousShowInteraction retries it.
        /// </summary>
        public abstract bool PushAutonomousShowInteractionInternal(IGameObject target);
        public abstract bool RequestAutonomousShowInteraction(PerformanceTricks trick, IGameObject target);
        /// <summary>
        /// Event that StartPerforming sends when a perform-for-tips session begins.
        /// </summary>
        public abstract EventTypeId PerformForTipsEventId { get; }

        /// <summary>
        /// Hook run once near the start of PerformerPerformForTips.Run, after the trick list check
        /// and before routing to the jig.
        /// </summary>
        public virtual void PerformForTipsInit()
        {
        }

        /// <summary>
        /// Retries the subclass push until it succeeds. After the first call, retries run while the
        /// attempt counter goes from 0 through 100; when it reaches 101 the loop stops. That is at
        /// most 102 calls in total, and the method returns false if all fail.
        /// </summary>
        public bool PushAutonomousShowInteraction(IGameObject target)
        {
            int attempt = 0;
            bool val = PushAutonomousShowInteractionInternal(target);
            while (!val)
            {
                if (attempt > 100)
                {
                    break;
                }
                val = PushAutonomousShowInteractionInternal(target);
                attempt++;
            }
            return val;
        }

        public abstract string LocalizedPieMenuLabel { get; }
        public abstract string StageIdleJazzGraph { get; }
        public abstract int AutographSocialLevel { get; }
        public abstract float CareerLevelMultiplier { get; }
        public abstract List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target);

        #region Properties
        /// <summary>
        /// When set, ChanceOfHeckleFail returns kChangeOfHeckleFail instead of zero.
        /// </summary>
        public bool FeelingHeckled
        {
            get
            {
                return mFeelingHeckled;
            }
            set
            {
                mFeelingHeckled = value;
            }
        }

        public ShowStageLayouts StageLayouts
        {
            get
            {
                return mStageLayouts;
            }
        }

        /// <summary>
        /// True only while a stage is set and that stage reports this career's owner as its
        /// performing Sim. A stage set while someone else performs does not count.
        /// </summary>
        public bool IsPerformingAShow
        {
            get
            {
                return ((mStagePerformingOn != null) && (mStagePerformingOn.PerformingSim == OwnerSim));
            }
        }

        /// <summary>
        /// Asks the current stage whether the owner has a performance interaction. It is false when
        /// there is no owner or no stage.
        /// </summary>
        public bool HasPerformingInteractions
        {
            get
            {
                if (OwnerSim != null)
                {
                    if ((StagePerformingOn != null) && (StagePerformingOn.PerformerHasPerformanceInteraction(OwnerSim)))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public IShowController StagePerformingOn
        {
            get
            {
                return mStagePerformingOn;
            }
        }
        #endregion

        /// <summary>
        /// Job spawning is blocked while on vacation, visibly pregnant or travelling. It is also
        /// blocked in the future world unless the career is available there, and when the owner is
        /// not selectable.
        /// </summary>
        protected override bool OkayToSpawnJob
        {
            get
            {
                return (GameUtils.IsOnVacation() == false
                        && OwnerDescription.IsVisuallyPregnant == false
                        && GameStates.IsTravelling == false
                        && false == (GameUtils.IsFutureWorld() && false == AvailableInFutureWorld)
                        && IsOwnerSelectable());
            }
        }

        /// <summary>
        /// Highlights the weekdays of steady gigs only; one-off gigs do not appear here.
        /// </summary>
        public override string DaysToHighlight
        {
            get
            {
                List<DaysOfTheWeek> daysOfTheWeek = new List<DaysOfTheWeek>();
                foreach (SteadyGig steadyGig in mSteadyGigs)
                {
                    daysOfTheWeek.Add(steadyGig.Day);
                }

                return ParserFunctions.ParseListOfDaysToString(daysOfTheWeek);
            }
        }

        /// <summary>
        /// An empty header when there are no steady gigs, so this tooltip section shows nothing.
        /// </summary>
        public override string DaysToWorkTootlipHeader
        {
            get
            {
                if (mSteadyGigs.Count > 0)
                {
                    return Localization.LocalizeString(false, "Gameplay/PerformanceCareers:SteadyGigTooltipHeader");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Builds one localized line per steady gig with the weekday, venue address and start hour.
        /// The lines are joined by newlines, with none before the first.
        /// </summary>
        public override string DaysToWorkTooltip
        {
            get
            {
                int amount = 0;
                string result = string.Empty;
                foreach (SteadyGig steadyGig in mSteadyGigs)
                {
                    if (amount != 0)
                    {
                        result += '\n';
                    }
                    result += Localization.LocalizeString(OwnerDescription.IsFemale, "Gameplay/Careers/ProfessionalSports:GameTimeTooltipDescription", ParserFunctions.ParseDayEnumToString(steadyGig.Day), steadyGig.Venue.Address, SimClockUtils.GetText(steadyGig.StartHour));
                    ++amount;
                }

                return result;
            }
        }

        public float ChanceOfHeckleFail
        {
            get
            {
                if (FeelingHeckled == false)
                {
                    return 0;
                }
                else
                {
                    return kChangeOfHeckleFail;
                }
            }
        }

        public virtual bool UsePerformForTipsBoomBox()
        {
            return false;
        }


        /// <summary>
        /// Scheduled jobs and steady gigs share a cap of seven. For example, 5 jobs plus 2 steady
        /// gigs gives 7, which blocks soliciting.
        /// </summary>
        public bool CanSolicitGig()
        {
            int gigCount = 0;
            gigCount += JobCount;
            gigCount += mSteadyGigs.Count;
            if (gigCount >= 7)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches any job, gig or not, by lot id with no time window; DoesClientHaveGigAtLot only
        /// counts gigs close to their start.
        /// </summary>
        public bool HasGigScheduledAtVenue(Lot venueLot)
        {
            if (Jobs != null)
            {
                foreach (Job job in Jobs)
                {
                    if (job.Lot.LotId == venueLot.LotId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A client inside the cooldown refuses. An expired entry is removed here, which lets
        /// DoesClientBookGig add a new timestamp for the same client.
        /// </summary>
        public bool DoesClientAcceptSolicitation(Sim client)
        {
            if (mLastSolicitedTimes.ContainsKey(client.SimDescription.SimDescriptionId))
            {
                // Elapsed whole-clock hours since the stored time are compared with the cooldown;
                // an entry 23.9 hours old still refuses.
                if (SimClock.ElapsedTime(TimeUnit.Hours, mLastSolicitedTimes[client.SimDescription.SimDescriptionId]) < kSolicitationCooldownTime)
                {
                    return false;
                }

                mLastSolicitedTimes.Remove(client.SimDescription.SimDescriptionId);
            }

            return true;
        }

        /// <summary>
        /// Records the solicitation time first, so even an outcome that refuses below starts the
        /// cooldown. Dictionary.Add throws on a key already present, so
        /// DoesClientAcceptSolicitation must run first to clear this client's old entry.
        /// </summary>
        public bool DoesClientBookGig(Sim client)
        {
            mLastSolicitedTimes.Add(client.SimDescription.SimDescriptionId, SimClock.CurrentTime());

            // Checked after the time is recorded, so a client whose lot cannot host a gig still
            // enters the cooldown.
            if (CanPerformAtClientsLotType(client) == false)
            {
                return false;
            }

			// Base chance
            float chance = kClientBooksGigBaseChance;

            // Career performance contribution
            float careerContribution = mLevel * CareerLevelMultiplier;
            // Worked example with an assumed level multiplier of 5. Base 40 plus level 3 × 5 gives
            // 55, and skill 4 × 2 adds 8 for 63. A positive relationship with liking 20 adds 10
            // for 73. A positive context with value 100 adds 3.5, so the final roll is a 76.5
            // percent chance.
            chance += careerContribution;

            // Skill level contribution
            int skill = OwnerSim.SkillManager.GetSkillLevel(GetAssociatedSkill());
            // Only a positive skill level adds anything.
            if (skill > 0)
            {
                float skillContribution = ((float)skill) * kClientBooksGigSkillMultiplier;
                chance += skillContribution;
            }

			// Subtract chance if lot can't accomodate Sim's career.
			if (client.SimDescription.HasActiveRole && client.SimDescription.AssignedRole.Type == Role.RoleType.Proprietor)
			{
				// For a proprietor, the venue type of the lot the client stands on supplies a
				// modifier that is subtracted. If that venue type has no tuning the client refuses
				// outright, after the cooldown was already recorded.
				ulong lotID = client.LotCurrent.LotId;
				
				MetaAutonomyTuning venueType = MetaAutonomyManager.GetTuning(LotManager.GetLot(lotID).GetMetaAutonomyVenueType());
				if (venueType == null)
				{
					return false;
				}
				chance -= venueType.mBookGigModifier;
				
			}
            // Relationship contribution
            Relationship rel = OwnerSim.GetRelationship(client, false);
            // With no relationship, both relationship terms are skipped.
            if (rel != null)
            {
                // Long term relationship
                float ltrMult = rel.LTR.IsPositive ? kClientBooksGigLtrPositiveMultiplier : kClientBooksGigLtrNegativeMultiplier;
                // Liking is scaled by the multiplier chosen above from the relationship's
                // positivity.
                float ltrContrib = rel.CurrentLTRLiking * ltrMult;
                chance += ltrContrib;

                // Short term context
                float stcMult = rel.STC.IsPositive ? kClientBooksGigStcPositiveMultiplier : kClientBooksGigStcNegativeMultiplier;
                // The short-term context's current value is scaled by the multiplier chosen from
                // that context's positivity.
                float stcContrib = rel.STC.CurrentCommodityValue * stcMult;
                chance += stcContrib;
            }

            // Clamp negative
            chance = Math.Max(chance, 0);

            // Clamp high end (just for good measure because we use the result as a percentage)
            chance = Math.Min(chance, 100);

            // Roll the dice
            bool ret = RandomUtil.RandomChance(chance);

            // Fin
            return ret;
        }

        /// <summary>
        /// A proprietor client qualifies when the commercial subtype of the lot they stand on is
        /// one this level can perform at. Any other client qualifies when some random customer job
        /// of this level has a residential destination. A level with no random customer jobs never
        /// qualifies.
        /// </summary>
        public bool CanPerformAtClientsLotType(Sim client)
        {
            ActiveCareerLevelStaticData levelData = GetLevelStaticDataForActiveCareer(mLevel);
            JobId[] randomGigIds = levelData.RandomCustomerJobIds;
            if (randomGigIds == null)
            {
                return false;
            }
            if (client.SimDescription.HasActiveRole && client.SimDescription.AssignedRole.Type == Role.RoleType.Proprietor)
            {
                if (GetLotTypesICanPerformAt().Contains(World.GetCommercialLotSubType(client.LotCurrent.LotId)))
                {
                    return true;
                }
            }
            else
            {
                foreach(JobId jobId in randomGigIds)
                {
                    JobStaticData data;
                    if (GetOccupationStaticData().JobStaticDataMap.TryGetValue((uint)jobId, out data))
                    {
                        if (data.DestinationType == JobDestinaitonType.Residential)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Concatenates the commercial subtypes of every random customer job at the current level,
        /// keeping duplicates. An empty result means no venue qualifies.
        /// </summary>
        protected List<CommercialLotSubType> GetLotTypesICanPerformAt()
        {
            ActiveCareerLevelStaticData levelData = GetLevelStaticDataForActiveCareer(mLevel);
            JobId[] randomGigIds = levelData.RandomCustomerJobIds;
            List<CommercialLotSubType> ret = new List<CommercialLotSubType>();
            if (randomGigIds != null)
            {
                foreach (JobId jobId in randomGigIds)
                {
                    JobStaticData data;
                    if (GetOccupationStaticData().JobStaticDataMap.TryGetValue((uint)jobId, out data))
                    {
                        if (data.CommercialLotSubTypes != null)
                        {
                            foreach(CommercialLotSubType rubbish in data.CommercialLotSubTypes)
                            {
                                ret.Add(rubbish);
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Scans the occupation's full job map in the dictionary's enumeration order. It returns
        /// the first job that lists the subtype, or JobId.Invalid if none does.
        /// </summary>
        protected JobId GetCorrespondingJobForLotType(CommercialLotSubType lotType)
        {
            foreach (KeyValuePair<uint, JobStaticData> staticData in GetOccupationStaticData().JobStaticDataMap)
            {
                if (staticData.Value.CommercialLotSubTypes != null)
                {
                    for (int i = 0; i < staticData.Value.CommercialLotSubTypes.Length; i++)
                    {
                        if (staticData.Value.CommercialLotSubTypes[i] == lotType)
                        {
                            return (JobId)staticData.Key;
                        }
                    }
                }
            }
            return JobId.Invalid;
        }

        /// <summary>
        /// Counts only gigs on this exact lot object whose start is less than
        /// kHoursBeforeGigToPullAudience hours away.
        /// </summary>
        public bool DoesClientHaveGigAtLot(Lot lot)
        {
            if (Jobs != null)
            {
                foreach (Job job in Jobs)
                {
                    if (job is Gig && job.Lot == lot)
                    {
                        Gig gig = job as Gig;
                        float timeUntil = SimClock.HoursUntil(gig.StartTime); 
                        if (timeUntil < Gig.kHoursBeforeGigToPullAudience) // After this, the gig lot becomes unavailable for solicit
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when any Sim in the actor's household has a performance career with such a gig on
        /// the lot.
        /// </summary>
        public static bool DoesClientHouseholdHaveGigAtLot(Sim actor, Lot lot)
        {
            foreach (Sim sim in actor.Household.Sims)
            {
                if ((sim.OccupationAsPerformanceCareer != null)
                    && (sim.OccupationAsPerformanceCareer.DoesClientHaveGigAtLot(lot)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The five venue gig types need at least one show controller on the lot before the base
        /// checks run. Other job types go straight to the base rules.
        /// </summary>
        protected override bool IsJobValidForCreation(JobId jobId, Lot lot)
        {
            if (jobId == JobId.GigPark || 
                jobId == JobId.GigBistro ||
                jobId == JobId.GigHangout ||
                jobId == JobId.GigPrivate ||
                jobId == JobId.GigBigShow)
            {
                IShowController[] controllers = lot.GetObjects<IShowController>();
                if (controllers.Length < 1)
                {
                    return false;
                }
            }
            return base.IsJobValidForCreation(jobId, lot);
        }

        /// <summary>
        /// Uses the proprietor of the first show controller on the lot, or returns null when the
        /// lot has none.
        /// </summary>
        public static Sim GetProprietorFromLot(Lot lot)
        {
            IShowController[] showControllers = lot.GetObjects<IShowController>();
            if (showControllers.Length > 0)
            {
                return showControllers[0].OwnerProprietor;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Picks a random young adult, adult or elder human from the lot's household, or returns
        /// null when there is none.
        /// </summary>
        public static Sim GetRandomAdultFromHousehold(Lot lot)
        {
            List<Sim> householdAdultsCuddle = lot.Household.GetSimsOfType(CASAGSAvailabilityFlags.HumanYoungAdult | CASAGSAvailabilityFlags.HumanAdult | CASAGSAvailabilityFlags.HumanElder);

            if ((householdAdultsCuddle == null) || (householdAdultsCuddle.Count == 0))
            {
                return null;
            }

            return householdAdultsCuddle[RandomUtil.GetInt(householdAdultsCuddle.Count - 1)];
        }
        #endregion
        #region PerformaceCareer Constructor
        /// <summary>
        /// Both constructors create empty stage layouts, clear the stage and fill the trick skill
        /// array the same way.
        /// </summary>
        public PerformanceCareer()
        {
            mStageLayouts = new ShowStageLayouts();
            mStagePerformingOn = null;
            SetupTricks();
        }

        public PerformanceCareer(OccupationNames guid)
            : base(guid)
        {
            mStageLayouts = new ShowStageLayouts();
            mStagePerformingOn = null;
            SetupTricks();
        }

        /// <summary>
        /// Creates a new record for each of the 55 trick slots, so GetTrickSkill returns a record
        /// for any trick value below 55.
        /// </summary>
        private void SetupTricks()
        {
            int numSkills = 55;
            for (int i = 0; i < numSkills; i++)
            {
                mTrickSkills[i] = new PerformanceTrickSkill();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// When not quitting and the owner is valid, this restores career props that were deleted:
        /// it drops stored ids whose objects are gone, then recreates each deleted prop in the
        /// owner's inventory and records the new id. The deleted list is emptied in every case
        /// before the base fixup runs.
        /// </summary>
        public override bool OnLoadFixup(bool isQuitCareer)
        {
            if (!isQuitCareer)
            {
                if (OwnerSim != null)
                {
                    if (OwnerSim.SimDescription != null)
                    {
                        if (OwnerSim.SimDescription.IsValid)
                        {
                            // Both the pruning and the recreation run only when some prop was
                            // reported deleted.
                            if (mDeletedPerformanceObjects.Count > 0)
                            {
                                // An inventory component is added if absent, since the recreated
                                // props are placed in the inventory.
                                if (OwnerSim.Inventory == null)
                                {
                                    OwnerSim.AddComponent<InventoryComponent>();
                                }

                                // Pruning works on a copy because the loop enumerates
                                // mPerformanceObjects, and removing from a list during its
                                // enumeration throws.
                                List<ObjectGuid> existingPerformanceObjects = new List<ObjectGuid>(mPerformanceObjects);
                                //Remove all the objects we know don't exist
                                foreach (ObjectGuid guid in mPerformanceObjects)
                                {
                                    GenericPerformanceObject genericPerformance = guid.ObjectFromId<GenericPerformanceObject>();
                                    if (genericPerformance == null)
                                    {
                                        existingPerformanceObjects.Remove(guid);
                                    }
                                }

                                mPerformanceObjects.Clear();
                                mPerformanceObjects.AddRange(existingPerformanceObjects);

                                IGameObject newObject;
                                foreach (string s in mDeletedPerformanceObjects)
                                {
                                    // Recreation uses the stored instance name. A prop that cannot
                                    // be created, or cannot be added to the inventory, is not
                                    // tracked.
                                    newObject = GlobalFunctions.CreateObjectOutOfWorld(s, ProductVersion.EP6);
                                    if (newObject != null)
                                    {
                                        if (OwnerSim.TryAddObjectToInventory(newObject))
                                        {
                                            mPerformanceObjects.Add(((IScriptObject)(newObject)).ObjectId);
                                        }
                                    }
                                }

                                existingPerformanceObjects.Clear();
                                existingPerformanceObjects = null;
                            }
                        }
                    }
                }
            }
            // Emptied even when the branch above was skipped, so old deletions do not carry over
            // to a later load.
            mDeletedPerformanceObjects.Clear();

            bool baseLoadFixup = base.OnLoadFixup(isQuitCareer);
            // If the base fixup fails while the owner is running an interaction, the owner is
            // marked for reset. The base result is returned unchanged either way.
            if(!baseLoadFixup && OwnerSim != null && OwnerSim.InteractionQueue != null && OwnerSim.InteractionQueue.IsInteractionRunning())
            {
                OwnerSim.SetObjectToReset();
            }
            return baseLoadFixup;
        }

        /// <summary>
        /// Below kLevelForALimoRide the result is null, so callers must handle a null car. The limo
        /// is created out of the world and flagged to be destroyed on release.
        /// </summary>
        public Car GetCareerCar()
        {
            Car car = null;
            if (Level >= kLevelForALimoRide)
            {
                car = GlobalFunctions.CreateObjectOutOfWorld("CarLimo") as Car;
                car.DestroyOnRelease = true;
            }

            return car;
        }

        public bool IsCelebrity
        {
            get
            {
                return Level >= 0;
            }
        }
        #endregion

        /// <summary>
        /// Daily start: refresh days off and remove job-creation alarms, and drop every job when
        /// visibly pregnant. Otherwise schedule today's steady gig if there is one, or random gigs
        /// when no gig falls on today. Map tags are refreshed at the end.
        /// </summary>
        protected override void RegularWorkDayStartAlarmHandler()
        {
            // Set of days off in case it changes (done each day because it could depend
            // on the current day.
            UpdateDaysOff();

            // Job-creation alarms are removed before the pregnancy check, so none remain when all
            // jobs are dropped.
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
            Tutorialette.TriggerLesson(Lessons.CareerOutfits, OwnerSim);
            if (mHasCompletedAGig)
            {
                Tutorialette.TriggerLesson(Lessons.SendingASim, OwnerSim);
                Tutorialette.TriggerLesson(Lessons.SimPort, OwnerSim);
            }
            // A steady gig for today takes priority. Random gigs are created only on days with no
            // gig of this career already set for this weekday.
            SteadyGig steadyGig = TryToGetTodaysSteadyGig();
            if (steadyGig != null)
            {
                // Pull the specific gig
                CreateGigFromSteadyGig(this, steadyGig);
            }
            else if (!HasGigOnDay(SimClock.CurrentDayOfWeek))
            {
                CreateJobsFromSpreadsheetData();
            }
            UpdateMapTagManager();
        }

        protected override void RegularWorkDayEndAlarmHandler()
        {

        }

        /// <summary>
        /// Draws a job count from the level's weighted counts and tries that many random gigs. It
        /// stops early once OkayToSpawnJob turns false and returns whether at least one gig was
        /// created. Without occupation, level or job tables it returns false and creates nothing.
        /// </summary>
        protected bool CreateJobsFromSpreadsheetData()
        {
            bool jobCreated = false;

            OccupationStaticData occupationStaticData = GetOccupationStaticData();
            if (occupationStaticData == null)
            {
                return jobCreated;
            }

            OccupationLevelStaticData currentLevelStaticData = GetCurrentLevelStaticData();
            if (currentLevelStaticData == null)
            {
                return jobCreated;
            }

            // Bail if there's no job data for the current level
            if (currentLevelStaticData.RandomCustomerJobIds == null ||
                currentLevelStaticData.RandomJobCounts == null)
            {
                return jobCreated;
            }
            int index;
            // The weights and counts are parallel lists; the chosen entry's value is the number of
            // attempts, and the index output is not needed.
            int jobCount = RandomUtil.GetWeightedRandomObjectFromList<int>(currentLevelStaticData.RandomJobCountWeights, currentLevelStaticData.RandomJobCounts, out index);

            for (int i = 0; i < jobCount; i++)
            {
                if (!OkayToSpawnJob)
                {
                    return jobCreated;
                }

                JobCreationSpec jobCreationSpec;
                // A chosen spec is marked as a random customer and scheduled immediately, so its
                // day is today or tomorrow.
                if (ChooseNewRandomJobToCreate(occupationStaticData, currentLevelStaticData, out jobCreationSpec))
                {
                    jobCreationSpec.mCustomerType= JobCustomerType.Random;

                    Job notUsed;
                    if (TryCreateGigForCustomer(jobCreationSpec, currentLevelStaticData, out notUsed))
                    {
                        jobCreated = true;
                    }
                }
            }
            UpdateMapTagManager();
            return jobCreated;
        }

        /// <summary>
        /// Immediate overload, used for random, passport and NPC gigs.
        /// </summary>
        public bool TryCreateGigForCustomer(JobCreationSpec jobCreationSpec, OccupationLevelStaticData levelStaticData, out Job job)
        {
            return TryCreateGigForCustomer(jobCreationSpec, levelStaticData, out job, true);
        }

        /// <summary>
        /// Fills in the spec's destination, duration and start time and hands it to
        /// CreateGigFromSpec. It fails when the lot has no show controller, or in the non-immediate
        /// case when every other weekday is already taken.
        /// </summary>
        public bool TryCreateGigForCustomer(JobCreationSpec jobCreationSpec, OccupationLevelStaticData levelStaticData, out Job job, bool immediate)
        {
            job = null;
            jobCreationSpec.mJobDestinationType = jobCreationSpec.JobStaticData.DestinationType;
            // Whole-hour duration drawn between the tuned minimum and maximum.
            jobCreationSpec.mHoursAvailable = RandomUtil.GetInt(kGigDurationMin, kGigDurationMax);
            IShowController[] controllers = jobCreationSpec.mLot.GetObjects<IShowController>();
            if (controllers.Length < 1)
            {
                return false;
            }
            // Start hour drawn from the gig window; a coin flip below may add half an hour.
            float timeStart = (float)RandomUtil.GetInt(kGigWindowStart, kGigWindowEnd);
            DaysOfTheWeek dayOfTheWeek = SimClock.CurrentDayOfWeek;

            //Every venue except for residential starts the gig in this time,
            // and we don't want gigs showing up right away slightly off from the tns	
            if ((SimClock.Hours24 >= timeStart - Gig.kHoursBeforeGigToPullAudience) || controllers[0].InSimFest == true)
            {
                // Example, calling the audience lead L: with a start of 19, any current hour from
                // 19 − L on moves the gig to tomorrow. A stage inside a SimFest always moves it to
                // tomorrow.
                dayOfTheWeek = SimClock.DayAfter(dayOfTheWeek);
            }

            // Solicited gigs search from tomorrow. They skip days that already hold a steady gig,
            // another gig of this career, or any gig scheduled on the lot. Coming back around to
            // today means the week is full, so the attempt fails.
            if (!immediate)
            {
                dayOfTheWeek = SimClock.DayAfter(SimClock.CurrentDayOfWeek);
                while ((HasSteadyGigOnDay(dayOfTheWeek) == true) || (HasGigOnDay(dayOfTheWeek) == true )|| (jobCreationSpec.mLot.GetScheduledGigOnSpecificDay(dayOfTheWeek) != null))
                {
                    dayOfTheWeek = SimClock.DayAfter(dayOfTheWeek);
                    // Bail if we've gone all the way around
                    if (dayOfTheWeek == SimClock.CurrentDayOfWeek)
                    {
                        return false;
                    }
                }
            }

            // Half the time the start moves half an hour later, so 19 becomes 19.5.
            if (RandomUtil.CoinFlip())
            {
                timeStart += 0.5f;
            }

            long ticksFromNow;
            // A same-day gig counts the hours until the start hour. Another day uses the ticks to
            // the next occurrence of that weekday plus the start hour; 19.5 two days ahead gives
            // the ticks to that day plus 19.5 hours.
            if (dayOfTheWeek == SimClock.CurrentDayOfWeek)
            {
                ticksFromNow = SimClock.ConvertToTicks(SimClock.HoursUntil(timeStart), TimeUnit.Hours);
            }
            else
            {
                ticksFromNow = SimClock.GetTicksToNext(dayOfTheWeek) + SimClock.ConvertToTicks(timeStart, TimeUnit.Hours);
            }
            // The absolute start is the current tick plus the computed offset.
            jobCreationSpec.mStartTime = new DateAndTime(SimClock.CurrentTicks + ticksFromNow);
            return CreateGigFromSpec(jobCreationSpec, false, out job);
        }

        /// <summary>
        /// Turns today's steady gig into a recurring-customer gig at the stored start hour and
        /// duration. If the gig cannot be scheduled, the steady gig is cancelled and its notice is
        /// shown.
        /// </summary>
        protected void CreateGigFromSteadyGig(Occupation occ, SteadyGig steadyGig)
        {
            JobCreationSpec jobCreationSpec = new JobCreationSpec(occ, steadyGig.Type);
            jobCreationSpec.mLot = steadyGig.Venue;
            jobCreationSpec.mJobDestinationType = JobDestinaitonType.ResidentialAndCommercial; // its too late to escape

            jobCreationSpec.mCustomerType = JobCustomerType.Recurring;
            long ticksFromNow = SimClock.ConvertToTicks(SimClock.HoursUntil(steadyGig.StartHour), TimeUnit.Hours);
            jobCreationSpec.mStartTime = new DateAndTime(SimClock.CurrentTicks + ticksFromNow);
            jobCreationSpec.mHoursAvailable = steadyGig.Duration;
            Job ret;
            bool value = CreateGigFromSpec(jobCreationSpec, true, out ret);
            if (value == false)
            {
                CancelSteadyGig(steadyGig);
            }
        }

        /// <summary>
        /// Creates the gig and decides whether it may take the lot's slot for that weekday. If so
        /// it schedules the gig and sets its alarms. It returns false with a null job when the spec
        /// has no lot, the proprietor refuses, an existing gig cannot be displaced, or the lot
        /// rejects scheduling.
        /// </summary>
        public bool CreateGigFromSpec(JobCreationSpec jobCreationSpec, bool steady, out Job job)
        {
            if (jobCreationSpec.mLot != null)
            {          
                // Create job for the customer
                Gig newGig = new Gig(jobCreationSpec, GetDesiredAudienceSize(jobCreationSpec.mJobId));

                // Override any gig already at that location
                Gig existingGig = jobCreationSpec.mLot.GetScheduledGigOnSpecificDay(jobCreationSpec.mStartTime.DayOfWeek);
                // Viewable means the new gig may be scheduled. It starts true only when the lot
                // has no gig on that weekday.
                bool viewable = existingGig == null;

                // Proprietor Check
                if (!Proprietor.CanScheduleGig(jobCreationSpec))
                {
                    viewable = false;
                }
                else if (existingGig != null)
                {
                    // An existing gig that is already inside its audience-pull lead is never
                    // displaced.
                    if (existingGig.StartTime.Ticks - SimClock.ConvertToTicks(Gig.kHoursBeforeGigToPullAudience, TimeUnit.Hours) <= SimClock.CurrentTicks)
                    {
                        viewable = false; // gig's too close
                    }
                    else if ((newGig.Occupation.OwnerSim.IsSelectable && Passport.Passport.IsHostedPassportSim(existingGig.Occupation.OwnerSim))
                        || ((Passport.Passport.IsHostedPassportSim(newGig.Occupation.OwnerSim) && existingGig.Occupation.OwnerSim.IsSelectable)))
                    {
                        // A conflict between a player Sim and a hosted passport Sim asks the
                        // player. The existing gig is labelled by its stage name, then by its
                        // owner's career stage name, then by its owner's Sim name.
                        string currentStageName = existingGig.Occupation.StageName;
                        if ((currentStageName == null) || (currentStageName == string.Empty))
                        {
                            string lastGigStageName = null;

                            PerformanceCareer lastOccupation = existingGig.Occupation.OwnerSim.OccupationAsPerformanceCareer;

                            if (lastOccupation != null)
                            {
                                lastGigStageName = lastOccupation.StageName;
                            }

                            if ((lastGigStageName == null) || (lastGigStageName == string.Empty))
                            {
                                lastGigStageName = existingGig.Occupation.OwnerSim.Name;
                            }
                            currentStageName = lastGigStageName;
                        }

                        string content = Localization.LocalizeString("Gameplay/PerformanceCareers:CancelGigQuery", StageName, currentStageName);
                        string title = Localization.LocalizeString("Ui/Caption/Global:VariableSimName", newGig.Occupation.OwnerSim);
                        // Answering yes removes the existing gig, ending it first if its owner is
                        // already working it. A hosted passport owner is then sent home.
                        if (TwoButtonDialog.Show(content, title, Localization.LocalizeString("Ui/Caption/Global:VariableSimName", existingGig.Occupation.OwnerSim)))
                        {
                            // YES to replace
                            if (existingGig == existingGig.Occupation.CurrentJob) //It is possible (even probable) that they showed up for the job already
                            {
                                existingGig.LeaveJob(Career.LeaveJobReason.kJobBecameInvalid);
                            }
                            existingGig.Occupation.RemoveJob(existingGig, true);

                            if (Passport.Passport.IsHostedPassportSim(existingGig.Occupation.OwnerSim))
                            {
                                Passport.Passport.SendHostedSimHome_GigCancelled();
                            }
                            viewable = true;
                        }
                    }
                    // All cases handled, we'll just replace other gigs, except for Passport stuffs
                    else if ((newGig.Occupation.OwnerSim.IsSelectable || (Passport.Passport.IsHostedPassportSim(newGig.Occupation.OwnerSim) && !existingGig.Occupation.OwnerSim.IsSelectable)) &&
                        !Passport.Passport.IsHostedPassportSim(existingGig.Occupation.OwnerSim))
                    {
                        // Otherwise the existing gig is replaced without asking when its owner is
                        // not a hosted passport Sim and either the new owner is selectable, or a
                        // hosted passport owner meets a non-selectable one. Any other combination
                        // leaves viewable false.
                        if (existingGig == existingGig.Occupation.CurrentJob) //It is possible (even probable) that they showed up for the job already
                        {
                            existingGig.LeaveJob(Career.LeaveJobReason.kJobBecameInvalid);
                        }
                        existingGig.Occupation.RemoveJob(existingGig, true);
                        viewable = true; // the other gig is unviewable because it was an autonomous NPC
                    }
                }

                if (viewable)
                {
                    // Add job to sim
                    if (jobCreationSpec.mLot.ScheduleGig(newGig))
                    {
                        // The lot accepted the gig, so it now joins this career. Alarms follow on
                        // the gig's weekday. Non-steady gigs get a phone call between 12 and 15
                        // and a reminder two hours before the start. Every gig gets a late notice
                        // at the start hour, a go-to push kHoursBeforeAutonomyPushesToGoWork hours
                        // before, and a force start kForceStartGigMinutes after. For a 19:00 start
                        // the reminder comes at 17, the late notice at 19 and the force start at
                        // 19.25.
                        AddJob(newGig);
                        job = newGig;
                        // Steady gigs skip the phone-call and reminder alarms. Instead their
                        // location and map tag show at once, with a reminder notice.
                        if (steady)
                        {
                            SetCurrentJobLocation(newGig.Lot);
                            newGig.ShowMapTagNow();
                            string str = Localization.LocalizeString(OwnerSim.IsFemale, "Gameplay/PerformanceCareers:SteadyGigReminder", newGig.VenueName, StageName);
                            OwnerSim.ShowTNSIfSelectable(str, StyledNotification.NotificationStyle.kSystemMessage);
                        }
                        else
                        {
                            // Add TNS tied to the first call time alarm 
                            newGig.mPhoneCallAlarm = AlarmManager.Global.AddAlarmDayNonRepeating(RandomUtil.GetFloat(kStartTimeToNotifyOfGigs, kEndTimeToNotifyOfGigs), jobCreationSpec.mStartTime.DayOfWeek, new AlarmTimerCallback(newGig.ShowGigNotificationTns), "GigNotify", AlarmType.AlwaysPersisted, this);

                            // Add reminder TNS for later
                            newGig.mReminderAlarm = AlarmManager.Global.AddAlarmDayNonRepeating(jobCreationSpec.mStartTime.Hour - 2, jobCreationSpec.mStartTime.DayOfWeek, new AlarmTimerCallback(newGig.ShowGigReminderTns), "GigReminder", AlarmType.AlwaysPersisted, this);
                        }
                        // Add late TNS tied to the gig start time
                        newGig.mLateAlarm = AlarmManager.Global.AddAlarmDayNonRepeating(jobCreationSpec.mStartTime.Hour, jobCreationSpec.mStartTime.DayOfWeek, new AlarmTimerCallback(newGig.ShowGigLateTns), "GigLate", AlarmType.AlwaysPersisted, this);

                        // Add alarm to go to the gig on the start day.
                                   
                        mGotoGigAlarm = AlarmManager.Global.AddAlarmDayNonRepeating(jobCreationSpec.mStartTime.Hour - kHoursBeforeAutonomyPushesToGoWork, jobCreationSpec.mStartTime.DayOfWeek, new AlarmTimerCallback(PushToGigLocation), "Push to gig location", AlarmType.AlwaysPersisted, this);
                        
                        // Add alarm to start the gig
                        mStartGigAlarm = AlarmManager.Global.AddAlarmDayNonRepeating(jobCreationSpec.mStartTime.Hour + (kForceStartGigMinutes / 60), jobCreationSpec.mStartTime.DayOfWeek, new AlarmTimerCallback(ForceStartGig), "Force start gig", AlarmType.AlwaysPersisted, this);

                        return true;
                    }
                }
            }
            // Reached when nothing was scheduled; the out job is set to null here too.
            job = null;
            return false;
        }

        /// <summary>
        /// Creates a one-person jig out of the world and places it near the actor. Failing that, it
        /// allows any spot, including off the lot and in front of doors. It then adds the jig
        /// invisibly and routes the actor to the given slot. The jig is returned through the out
        /// parameter even on failure, so callers can destroy it.
        /// </summary>
        public static bool CareerRouteToPerformanceJig(out SocialJigOnePerson jig, Sim actor, string jigName, Slot slotName)
        {
            bool good = false;
            jig = GlobalFunctions.CreateObjectOutOfWorld(jigName, ProductVersion.EP6) as SocialJigOnePerson;
            if (jig == null)
            {
                return false;
            }
            jig.RegisterParticipants(actor, null);
            Vector3 jigPos = actor.Position;
            Vector3 jigForward = actor.ForwardVector;
            good = GlobalFunctions.FindGoodLocationNearby(jig, ref jigPos, ref jigForward);
            if (!good)
            {
                World.FindGoodLocationParams param = new World.FindGoodLocationParams(actor.Position);
                param.BooleanConstraints = FindGoodLocationBooleans.AllowInFrontOfDoors | FindGoodLocationBooleans.AllowOffLot;
                good = GlobalFunctions.FindGoodLocation(jig, param, out jigPos, out jigForward);
            }

            if (good)
            {
                jig.SetPosition(jigPos);
                jig.SetForward(jigForward);
                // Zero opacity keeps the placement jig invisible.
                jig.SetOpacity(0f, 0f);
                jig.AddToWorld();
                Route route = actor.CreateRoute();
                // The route ignores the jig itself so its footprint does not block the path to its
                // own slot.
                route.AddObjectToIgnoreForRoute(jig.ObjectId);
                if (!route.PlanToSlot(jig, slotName).Succeeded())
                {
                    actor.RouteTurnToFace(jig.Position);
                    actor.PlayRouteFailure();
                    return false;
                }

                good = actor.DoRoute(route);
            }
            return good;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        #region Career attribute functions

        /// <summary>
        /// On a new job, the associated skill is added to the owner, the missed-job listener is
        /// registered, and an NPC owner gets a generated stage name.
        /// </summary>
        public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
        {
            base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);

            OwnerSim.SkillManager.AddElement(GetAssociatedSkill());

            // Adding listener for missed job penalty for corporate limelight opp
            EventTracker.AddListener(EventTypeId.kOccupationJobMissed, new  ProcessEventDelegate(OnJobMissed));

            if (OwnerSim.IsNPC)
            {
                GiveNPCName(OwnerSim);
            }
        }

        /// <summary>
        /// Player-controlled owners get the naming dialog. NPCs get a random name, and only if they
        /// have none.
        /// </summary>
        public override void UpdateCareerAttributes()
        {
            if (OwnerSim.OccupationAsPerformanceCareer != null)
            {
                if (!OwnerSim.IsNPC)
                {
                    OwnerSim.OccupationAsPerformanceCareer.GivePerformerName(OwnerSim, true);
                }
                else
                {
                    OwnerSim.OccupationAsPerformanceCareer.GiveNPCName(OwnerSim);
                }
            }
        }

        /// <summary>
        /// Opens a dialog prefilled with the current stage name, or a random one when there is
        /// none. Input is limited to 27 characters, and GetRandomStageName serves rerolls. An empty
        /// answer keeps the default, so a stage name is set afterward.
        /// </summary>
        public void GivePerformerName(Sim OwnerSim, bool initialCareerSelection)
        {
            bool female = OwnerSim.IsFemale;

            string defaultName = null;
            if (OwnerSim.OccupationAsPerformanceCareer.StageName == null || OwnerSim.OccupationAsPerformanceCareer.StageName == string.Empty)
            {
                string fistName = StringTable.GetLocalizedString(female ? OwnerSim.OccupationAsPerformanceCareer.FemaleGivenNameKeyBase + RandomUtil.GetInt(OwnerSim.OccupationAsPerformanceCareer.GetNumberFemaleGivenNames - 1) : OwnerSim.OccupationAsPerformanceCareer.MaleGivenNameKeyBase + RandomUtil.GetInt(OwnerSim.OccupationAsPerformanceCareer.GetNumberOfMaleGivenNames - 1));
                string lastName = Localization.LocalizeString(OwnerSim.IsFemale, OwnerSim.OccupationAsPerformanceCareer.FamilyNameKeyBase + RandomUtil.GetInt(OwnerSim.OccupationAsPerformanceCareer.GetNumberOfFamilyNames - 1));

                defaultName = fistName + " " + lastName;
                if (StringTable.GetLocale() == "ja-jp")
                {
                    defaultName = lastName + " " + fistName;
                }
            }
            else
            {
                defaultName = OwnerSim.OccupationAsPerformanceCareer.StageName;
            }

            string name = StringInputDialogRandom.Show(Localization.LocalizeString("Ui/CreateNameUI:Title"), Localization.LocalizeString("Ui/CreateNameUI:Title"), defaultName,
                27, StringInputDialog.Validation.OnlyEmptyAllowed | StringInputDialog.Validation.SimpleName, initialCareerSelection, GetRandomStageName);

            if (name != null && name != string.Empty)
            {
                OwnerSim.OccupationAsPerformanceCareer.StageName = name;
            }
            else
            {
                OwnerSim.OccupationAsPerformanceCareer.StageName = defaultName;
            }
            OwnerSim.CareerManager.UpdateCareerUI();


        }

        /// <summary>
        /// Assigns a random stage name only when the career has none; an existing name is kept.
        /// </summary>
        public void GiveNPCName(Sim OwnerSim)
        {
            if (OwnerSim.OccupationAsPerformanceCareer.StageName == null || OwnerSim.OccupationAsPerformanceCareer.StageName == string.Empty)
            {
                string fistName = StringTable.GetLocalizedString(OwnerSim.IsFemale ? OwnerSim.OccupationAsPerformanceCareer.FemaleGivenNameKeyBase + RandomUtil.GetInt(OwnerSim.OccupationAsPerformanceCareer.GetNumberFemaleGivenNames - 1) : OwnerSim.OccupationAsPerformanceCareer.MaleGivenNameKeyBase + RandomUtil.GetInt(OwnerSim.OccupationAsPerformanceCareer.GetNumberOfMaleGivenNames - 1));
                string lastName = Localization.LocalizeString(OwnerSim.IsFemale, OwnerSim.OccupationAsPerformanceCareer.FamilyNameKeyBase + RandomUtil.GetInt(OwnerSim.OccupationAsPerformanceCareer.GetNumberOfFamilyNames - 1));

                OwnerSim.OccupationAsPerformanceCareer.StageName = fistName + " " + lastName;

                // As in GetRandomStageName, the Japanese locale puts the family name first.
                if (StringTable.GetLocale() == "ja-jp")
                {
                    OwnerSim.OccupationAsPerformanceCareer.StageName = lastName + " " + fistName;
                }
            }
        }

        /// <summary>
        /// True when some random customer job of this Sim's level is valid on the target's lot and
        /// not on cooldown. That lot is the current one for a proprietor and the home lot
        /// otherwise. A null lot ends the search with false. Vacation, or the future world when
        /// unavailable there, blocks it outright.
        /// </summary>
        public override bool CanCreateRandomJobForCustomer(Sim target)
        {
            if (OwnerSim == null)
            {
                return false;
            }

            if ((GameUtils.IsOnVacation() == true) ||
                (GameUtils.IsFutureWorld() && !AvailableInFutureWorld))
            {
                return false;
            }

            JobId[] randomJobIds;
            Dictionary<uint, JobStaticData> randomSourceData = new Dictionary<uint, JobStaticData>();

            if (GetStaticRandomCustomerJobs(OwnerSim, out randomJobIds, out randomSourceData) == false)
            {
                return false;
            }

            JobStaticData jobData;
            foreach(JobId randomJob in randomJobIds)
            {
                if (randomSourceData.TryGetValue((uint)randomJob, out jobData))
                {
                    Lot targetLot;

                    if (target.SimDescription.HasActiveRole && target.SimDescription.AssignedRole.Type == Role.RoleType.Proprietor)
                    {
                        targetLot = target.LotCurrent;
                    }
                    else
                    {
                        targetLot = target.LotHome;
                    }
                    if (targetLot == null)
                    {
                        return false;
                    }
                    if (IsJobValidForCreation(randomJob, targetLot) && !IsJobProhibitedDueToCooldown(randomJob, targetLot.LotId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Performance careers do not apply job cooldowns to any lot.
        /// </summary>
        protected override bool IsJobProhibitedDueToCooldown(JobId jobId, ulong lotId)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// On reaching level 2 as a selectable Sim, the venue lesson starts and the park gig
        /// opportunity is queued. On every level-up, it gets relationships with human proprietors
        /// whose role object's lot subtype this level can perform at.
        /// </summary>
        protected override void OnLevelUp()
        {
            base.OnLevelUp();

            // The first time this Sim has attained Level 2...
            if ((CareerLevel == 2) && (OwnerSim != null) && (OwnerSim.IsSelectable))
            {
                Tutorialette.TriggerLesson(Lessons.PerformanceVenueSystem, OwnerSim);
                OwnerSim.StartOneShotFunction(ShowParkGigOpportunity, Abstracts.GameObject.OneShotFunctionDisposeFlag.OnDispose);
            }

            // Aquire relationships with proprietors nearby, so that those lots appear in the "Solicit" interaction
            List<CommercialLotSubType> LotTypes = GetLotTypesICanPerformAt();
            foreach (CAS.SimDescription proprietor in CAS.Household.EveryHumanSimDescription()) // Cycle through every proprietor.
            {
                if (proprietor.HasActiveRole && proprietor.AssignedRole.Type == Role.RoleType.Proprietor // If this Sim is a proprietor...
                    && LotTypes.Contains(proprietor.AssignedRole.RoleGivingObject.LotCurrent.CommercialLotSubType)) // and my performance level applies to this lot type...
                {
                    Relationship testRel = Relationship.Get(OwnerDescription, proprietor, true);
                }
            }
        }

        /// <summary>
        /// Offers the park opportunity that matches the concrete career type, if it is still
        /// available.
        /// </summary>
        public void ShowParkGigOpportunity()
        {
            if (this is SingerCareer
                && OwnerSim.OpportunityManager.IsOpportunityAvailable(OpportunityNames.EP6_CareerSinger_CompletedGig_Park))
            {
                OwnerSim.OpportunityManager.AddOpportunityNow(OpportunityNames.EP6_CareerSinger_CompletedGig_Park, true, false);
            }
            
            if (this is MagicianCareer
                && OwnerSim.OpportunityManager.IsOpportunityAvailable(OpportunityNames.EP6_Magician_CompletedGig_Park))
            {
                OwnerSim.OpportunityManager.AddOpportunityNow(OpportunityNames.EP6_Magician_CompletedGig_Park, true, false);
            }

            if (this is PerformanceArtistCareer
                && OwnerSim.OpportunityManager.IsOpportunityAvailable(OpportunityNames.EP6_PerformanceArtist_CompletedGig_Park))
            {
                OwnerSim.OpportunityManager.AddOpportunityNow(OpportunityNames.EP6_PerformanceArtist_CompletedGig_Park, true, false);
            }
                       
        }

        /// <summary>
        /// Grants solicitation XP up front, then rolls DoesClientBookGig. A proprietor gets a
        /// recurring gig at the venue type they stand on; other clients get a home gig on their
        /// home lot. Both use non-immediate scheduling, so the gig lands on a free day from
        /// tomorrow on. Without a gig a rejection notice shows, and the solicited event is sent in
        /// every case.
        /// </summary>
        public void OnSolicitJobAccepted(Sim client)
        {
            bool gigCreated = false;
            UpdateXp(kXPforSoliciting);
            if (DoesClientBookGig(client))
            {
                if (client.SimDescription.HasActiveRole && client.SimDescription.AssignedRole.Type == Role.RoleType.Proprietor)
                {
                    JobId jobId = GetCorrespondingJobForLotType(client.LotCurrent.CommercialLotSubType);
                    if (jobId != JobId.Invalid)
                    {
                        JobCreationSpec jobSpec = new JobCreationSpec(this, jobId);
                        jobSpec.mLot = client.LotCurrent;
                        jobSpec.mCustomerType = JobCustomerType.Recurring;
                        Job notneededJob;
                        if (TryCreateGigForCustomer(jobSpec, GetCurrentLevelStaticData(), out notneededJob, false))
                        {
                            gigCreated = true;
                            Gig gig = notneededJob as Gig;
                            string tns = Localization.LocalizeString("Gameplay/PerformanceCareers/" + LocalizationName + ":SolicitationAcceptedTns", StageName, jobSpec.mLot.Name, jobSpec.mLot.Address, gig.StartTime);
                            OwnerSim.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, client.ObjectId);
                        }
                    }
                }
                else
                {
                    JobCreationSpec jobSpec = new JobCreationSpec(this, JobId.GigHome);
                    jobSpec.mLot = client.LotHome;
                    Job notneededJob;
                    if (TryCreateGigForCustomer(jobSpec, GetCurrentLevelStaticData(), out notneededJob, false))
                    {
                        gigCreated = true;
                        string tns = Localization.LocalizeString("Gameplay/PerformanceCareers/" + LocalizationName + ":HomeSolicitationAcceptedTns", StageName);
                        OwnerSim.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, client.ObjectId);
                    }
                }
            }
            if (!gigCreated)
            {
                string tns = Localization.LocalizeString("Gameplay/PerformanceCareers/" + LocalizationName + ":SolicitationRejectedTns", StageName);
                OwnerSim.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, client.ObjectId);
            }
            EventTracker.SendEvent(EventTypeId.kSolicitedGig, OwnerSim, client);
        }

        /// <summary>
        /// A rejected solicitation still earns kXPforSolicitingFail and sends the solicited event.
        /// </summary>
        public void OnSolicitJobRejected(Sim client)
        {
            UpdateXp(kXPforSolicitingFail);
            EventTracker.SendEvent(EventTypeId.kSolicitedGig, OwnerSim, client);
        }

        /// <summary>
        /// Returns three labelled lines with the address, start and end of the current gig, or null
        /// when the current job is not a gig.
        /// </summary>
        public override List<string> ActiveJobExtraInfo()
        {
            Gig gig = CurrentJob as Gig;
            if (gig != null)
            {
                return new List<string>(new string[] { Localization.LocalizeString(OwnerSim.IsFemale, "Gameplay/PerformanceCareers:AddressLabel") + "\n" + gig.Lot.Address,
                Localization.LocalizeString(OwnerSim.IsFemale, "Gameplay/PerformanceCareers:StartTimeLabel") + "\n" + gig.StartTime.ToString(),
                Localization.LocalizeString(OwnerSim.IsFemale, "Gameplay/PerformanceCareers:EndTimeLabel") + "\n" + gig.EndTime.ToString()
                });
            }

            return null;
        }

        /// <summary>
        /// Leaving the job destroys career props and removes the go-to and force-start alarms if
        /// they are set. It also disposes the steady-gig notifier.
        /// </summary>
        protected override void LeaveJobNow(Career.LeaveJobReason reason)
        {
            base.LeaveJobNow(reason);

            RemoveCareerItems();

            // Unregister alarms
            if (mGotoGigAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mGotoGigAlarm);
                mGotoGigAlarm = AlarmHandle.kInvalidHandle;
            }
            if (mStartGigAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mStartGigAlarm);
                mStartGigAlarm = AlarmHandle.kInvalidHandle;
            }
            if (mSteadyNotifier != null)
            {
                mSteadyNotifier.Dispose();
                mSteadyNotifier = null;
            }
        }

        #region Career Objects
        /// <summary>
        /// Stored once per name, so a prop deleted twice is recreated once on load.
        /// </summary>
        public void OnCareerObjectDelete(string objectInstanceName)
        {
            if (!mDeletedPerformanceObjects.Contains(objectInstanceName))
            {
                mDeletedPerformanceObjects.Add(objectInstanceName);
            }
        }

        /// <summary>
        /// Resets each prop that still exists before destroying it. Ids of objects that are gone
        /// are passed over, and the list is emptied afterward.
        /// </summary>
        public void RemoveCareerItems()
        {
            foreach (ObjectGuid guid in mPerformanceObjects)
            {

                GenericPerformanceObject genericPerformance = guid.ObjectFromId<GenericPerformanceObject>();
                if (genericPerformance != null)
                {
                    genericPerformance.ResetPerformanceObject();
                    genericPerformance.Destroy();
                }
            }

            mPerformanceObjects.Clear();
        }

        /// <summary>
        /// Rejoining hands back the rewards of every level below the current one.
        /// </summary>
        public override bool OnRejoiningQuitCareer()
        {
            if (base.OnRejoiningQuitCareer())
            {
                GiveAllCurrentCareerObjects(false);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Re-grants the rewards of levels 1 to Level − 1, or up to Level when includeCurrentLevel
        /// is set. Level 4 gives levels 1–3, or 1–4.
        /// </summary>
        public void GiveAllCurrentCareerObjects(bool includeCurrentLevel)
        {
            int maxLevel = Level;
            if (includeCurrentLevel)
            {
                maxLevel++;
            }

            for (int i = 1; i < maxLevel; i++)
            {
                XpBasedCareerLevelStaticData levelData = GetLevelStaticData(i) as XpBasedCareerLevelStaticData;
                XpBasedCareerReward[] allNormalRewards = levelData.Rewards;
                CareerRewards(allNormalRewards);
            }
        }

        /// <summary>
        /// Each reward prop is tracked for later removal and tagged with the owner's description,
        /// which ReturnPerformanceObjects matches on.
        /// </summary>
        protected override void AdditionalCareerObjectSetup(GameObject rewardObject)
        {
            base.AdditionalCareerObjectSetup(rewardObject);
            GenericPerformanceObject genericPerformanceObject = rewardObject as GenericPerformanceObject;
            if (genericPerformanceObject != null)
            {
                mPerformanceObjects.Add(genericPerformanceObject.ObjectId);
                genericPerformanceObject.SimOwner = OwnerDescription;
            }
        }
        #endregion

        #region overrides
        public override Occupation Clone()
        {
            mPerformanceObjects = new List<ObjectGuid>();
            mDeletedPerformanceObjects = new List<string>();
            mLastSolicitedTimes = new Dictionary<ulong, DateAndTime>();
            mSteadyGigs = new List<SteadyGig>();
            mTrickSkills = new PerformanceTrickSkill[55];
            return base.Clone();
        }

        public override bool IsPerformance
        {
            get
            {
                return true;
            }
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            return result;
        }
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);
            return result;
        }
        #endregion

        #region Public Interface

        /// <summary>
        /// Maps the gig type to its venue subtypes, three of them for park gigs. It returns true
        /// when any commercial lot of those subtypes holds a show controller. Other job types query
        /// with an empty subtype list.
        /// </summary>
        public static bool VerifyUserHasLotForJobIdType(JobId jobType)
        {
            List<Lot> commercialLots = new List<Lot>();
            List<CommercialLotSubType> commercialLotSubTypes = new List<CommercialLotSubType>();

            switch (jobType)
            {
                case JobId.GigBigShow:
                    commercialLotSubTypes.Add(CommercialLotSubType.kEP6_BigShow);
                    break;
                case JobId.GigBistro:
                    commercialLotSubTypes.Add(CommercialLotSubType.kEP6_Bistro);
                    break;
                case JobId.GigHangout:
                    commercialLotSubTypes.Add(CommercialLotSubType.kEP6_Hangout);
                    break;
                case JobId.GigPark:
                    commercialLotSubTypes.Add(CommercialLotSubType.kEP4_ParkLarge);
                    commercialLotSubTypes.Add(CommercialLotSubType.kEP4_ParkMedium);
                    commercialLotSubTypes.Add(CommercialLotSubType.kEP6_Park);
                    break;
                case JobId.GigPrivate:
                    commercialLotSubTypes.Add(CommercialLotSubType.kEP6_PrivateClub);
                    break;
                default:
                    break;
            }

            commercialLots = LotManager.GetCommercialLots(commercialLotSubTypes);
            if (commercialLots != null)
            {
                foreach (Lot lot in commercialLots)
                {
                    if (lot.CountObjects<IShowController>() > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Schedules an immediate gig of the given type on a candidate venue, preferring lots whose
        /// stage is not in a SimFest. It then announces the gig and gives each child-or-older human
        /// of the active household a passport show tag on that stage. It returns false when the job
        /// type, candidate lots or scheduling fail.
        /// </summary>
        public bool CreatePassportGig(JobId type)
        {
            JobCreationSpec jobSpec = null;
            JobStaticData jobStaticData;
            Job job;
            OccupationStaticData occupationStaticData = GetOccupationStaticData();
            OccupationLevelStaticData currentLevelStaticData = GetCurrentLevelStaticData();

            if (!occupationStaticData.JobStaticDataMap.TryGetValue((uint)type, out jobStaticData))
            {
                return false;
            }

            Lot pickedLot = null;
            List<Lot> lots;

            if (!TryGetCandidateCommercialLots(type, jobStaticData.CommercialLotSubTypes, out lots))
            {
                return false;
            }

            pickedLot = ChooseRandomLotWithoutSimFest(lots);

            if (pickedLot == null)
            {
                // If every candidate is in a SimFest, any candidate is used.
                pickedLot = lots[RandomUtil.GetInt(lots.Count - 1)];
            }

            jobSpec = new JobCreationSpec(this, type);
            jobSpec.mLot = pickedLot;

            if (!TryCreateGigForCustomer(jobSpec, currentLevelStaticData, out job))
            {
                return false;
            }


            // Send TNS
            string[] parameters = new string[2];
            parameters[0] = jobSpec.mStartTime.ToString();
            parameters[1] = jobSpec.mLot.Name;
            // A venue with an empty name is shown with a generic localized location label.
            if (String.Compare(parameters[1], "") == 0)
            {
                parameters[1] = Localization.LocalizeString("Ui/Caption/Passport:CustomGigLocation");
            }
            StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString("Ui/Caption/Passport:GigScheduledTNS", parameters), StyledNotification.NotificationStyle.kSimTalking);
            StyledNotification.Show(format);
            job.MapTagEnabled = true;


            mCurrentJobLocation = jobSpec.mLot;

            // Show map tags for this new gig
            if (Household.ActiveHousehold != null)
            {
                IShowController[] controllers = mCurrentJobLocation.GetObjects<IShowController>();
                // Takes the first show controller; scheduling the gig there required one to exist.
                GameObject controller = controllers[0] as GameObject;

                if (controller != null)
                {
                    foreach (Sim sim in Household.ActiveHousehold.Sims)
                    {
                        if (sim.IsHuman && sim.SimDescription.ChildOrAbove)
                        {
                            MapTagManager mapTagManager = sim.MapTagManager;
                            if (mapTagManager != null)
                            {
                                PassportShow tag = new PassportShow(controller, mCurrentJobLocation, sim, jobSpec.mStartTime);
                                // The old tag on the controller is removed before the new one is
                                // added, so each Sim keeps a single tag for this stage.
                                mapTagManager.RemoveTag(controller);
                                mapTagManager.AddTag(tag);
                                mapTagManager.RefreshTag(tag);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only lots whose first show controller is outside a SimFest qualify; the result is null
        /// when none do.
        /// </summary>
        private Lot ChooseRandomLotWithoutSimFest(List<Lot> choices)
        {
            List<Lot> tempList = new List<Lot>();

            foreach (Lot lot in choices)
            {
                IShowController[] ishows = lot.GetObjects<IShowController>();
                if ((ishows.Length > 0) && ishows[0].InSimFest == false)
                {
                    tempList.Add(lot);
                }
            }
            if (tempList.Count > 0)
            {
                return tempList[RandomUtil.GetInt(tempList.Count - 1)];
            }
            return null;
        }

        /// <summary>
        /// Builds a base spec for the type, schedules it immediately, enables its map tag and
        /// reports the lot and start time through the out parameters. On failure those stay null
        /// and invalid.
        /// </summary>
        public bool CreateNPCGig(JobId type, out Lot targetLot, out DateAndTime startTime)
        {
            JobCreationSpec jobSpec = null;
            targetLot = null;
            startTime = DateAndTime.Invalid;

            JobStaticData jobStaticData;
            Job job;
            OccupationStaticData occupationStaticData = GetOccupationStaticData();
            OccupationLevelStaticData currentLevelStaticData = GetCurrentLevelStaticData();
            

            if (!occupationStaticData.JobStaticDataMap.TryGetValue((uint)type, out jobStaticData))
            {
                return false;
            }

            if (!InitializeBaseJobCreationSpec(ref jobSpec, type, jobStaticData))
            {
                return false;
            }

            if (!TryCreateGigForCustomer(jobSpec, currentLevelStaticData, out job))
            {
                return false;      
            }

            job.MapTagEnabled = true;
            mCurrentJobLocation = jobSpec.mLot;

            //send the lot we want the sim to head towards
            targetLot = job.Lot;

            //send the time in which to post the map tag
            startTime = jobSpec.mStartTime;
            return true;
        }

        /// <summary>
        /// Does <b>not</b> take discriminatory factors like sim love and repeat attendees into account.
        /// </summary>
        public virtual int GetDesiredAudienceSize(JobId jobType)
        {
            // Any other job type, home gigs included, falls back to an audience of 10.
            int ret = 0;
            switch (jobType)
            {
                case JobId.GigPark:
                    ret = Tuning.AudienceSizePerVenue[0];
                    break;
                case JobId.GigBistro:
                    ret = Tuning.AudienceSizePerVenue[1];
                    break;
                case JobId.GigHangout:
                    ret = Tuning.AudienceSizePerVenue[2];
                    break;
                case JobId.GigPrivate:
                    ret = Tuning.AudienceSizePerVenue[3];
                    break;
                case JobId.GigBigShow:
                    ret = Tuning.AudienceSizePerVenue[4];
                    break;
                default:
                    ret = 10;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Sets the stage that IsPerformingAShow and stage-prop tricks read, or clears it with
        /// null.
        /// </summary>
        public void SetShowStage(IShowController theStage)
        {
            mStagePerformingOn = theStage;
        }
        #endregion

        /// <summary>
        /// Alarm handler for the go-to-gig time. It clears its handle, and when today's gig is on
        /// another lot it queues the go-to-job interaction unless a duplicate is queued. Passport
        /// Sims fade in with the enter glow and get route callbacks, or go home with an error if
        /// their stage is gone. NPC gigs also add the NPC show map tags.
        /// </summary>
        public void PushToGigLocation()
        {
            mGotoGigAlarm = AlarmHandle.kInvalidHandle;

            Tutorialette.TriggerLesson(Lessons.StageProps, OwnerSim);

            Gig gig = GetTodaysGig();
            if ((gig != null) && (OwnerSim != null))
            {
                if ((OwnerSim.LotCurrent == null) || ((OwnerSim.LotCurrent != null) && (OwnerSim.LotCurrent.LotId != gig.Lot.LotId)))
                {
                    InteractionInstance jobInteraction = null;

                    if (Passport.Passport.IsPassportSim(OwnerSim))
                    {
                        IShowController[] showControllers = gig.Lot.GetObjects<IShowController>();
                        if (showControllers.Length == 0)
                        {
                            // stage gone - gig wasn't canceled somehow
                            string title = Localization.LocalizeString("Ui/Caption/Passport:StageDeletedErrorTitle");
                            string message = Localization.LocalizeString("Ui/Caption/Passport:StageDeletedErrorBody");
                            SimpleMessageDialog.Show(title, message);
                            // Hosting is closed as a generic failure before the pickup home is
                            // scheduled.
                            Sims3.SimIFace.SocialFeatures.Passport.CompletePassportHosting(PASSPORTFINISHTYPE.PASSPORTFINISH_GENERICFAILURE);
                            Passport.Passport.SchedulePickUpToReturnHome();
                            return;
                        }

                        OwnerSim.FadeIn();
                        EnablePassportEnterEffect();
                        // Decrements the autonomy-disabled count so the passport Sim can act on
                        // its own.
                        OwnerSim.Autonomy.DecrementAutonomyDisabled();
                        jobInteraction = CreateGoToActiveCareerJobInteraction(OnRouteToGigLotStart, OnRouteToGigLotComplete, OnRouteToGigLotFailed);
                    }
                    else
                    {
                        jobInteraction = CreateGoToActiveCareerJobInteraction();
                    }
                    if (jobInteraction != null)
                    {
                        OwnerSim.InteractionQueue.AddAfterCheckingForDuplicates(jobInteraction);
                    }
                }
            }
            if (gig != null && gig.IsNPCGig)
            {
                NPCShowManager.AddMapTags();
            }
        }

        public void OnRouteToGigLotStart(Sim s, float x)
        {
            if ((OwnerSim != null) && (Passport.Passport.IsPassportSim(OwnerSim)))
            {
                OwnerSim.SimDescription.StartedHeadingToShow = true;
            }
        }

        /// <summary>
        /// When a passport Sim arrives, it is marked as on the show lot and the show starts at once
        /// instead of waiting for the force-start alarm.
        /// </summary>
        public void OnRouteToGigLotComplete(Sim s, float x)
        {
            if ((OwnerSim != null) && (Passport.Passport.IsPassportSim(OwnerSim)))
            {
                OwnerSim.SimDescription.GotToShowLot = true;
                ForceStartGig();
            }
        }

        /// <summary>
        /// A failed route sends a hosted passport Sim home.
        /// </summary>
        public void OnRouteToGigLotFailed(Sim s, float x)
        {
            if ((OwnerSim != null) && (Passport.Passport.IsPassportSim(OwnerSim)))
            {
                Passport.Passport.SendHostedSimHome_GenericFailure();
            }
        }

        private VisualEffect glowLoop = null;
        private VisualEffect glowEnd = null;
        /// <summary>
        /// Ends any running enter or exit glow first, so at most one glow is attached. The new one
        /// is parented to the spine joint at a fixed offset.
        /// </summary>
        public void EnablePassportEnterEffect()
        {
            EndPassportEnterEffect();
            EndPassportExitEffect();
            glowLoop = VisualEffect.Create("ep6PassportEnter_main");
            Vector3 parentPos = new Vector3(0.097f, -1.58f, -0.113f);
            glowLoop.ParentTo(OwnerSim, Sim.FXJoints.Spine0, ref parentPos);
            glowLoop.Start();
        }

        public void EndPassportEnterEffect()
        {
            if (glowLoop != null)
            {
                glowLoop.Stop();
                glowLoop.Dispose();
                glowLoop = null;
            }
        }

        /// <summary>
        /// Stops existing glows like the enter effect does, but only passport Sims get the exit
        /// glow attached.
        /// </summary>
        public void EnablePassportExitEffect()
        {
            EndPassportEnterEffect();
            EndPassportExitEffect();
            if (Passport.Passport.IsPassportSim(OwnerSim))
            {
                glowEnd = VisualEffect.Create("ep6PassportExit_main");
                Vector3 parentPos = new Vector3(0.097f, -1.58f, -0.113f);
                glowEnd.ParentTo(OwnerSim, Sim.FXJoints.Spine0, ref parentPos);
                glowEnd.Start();
            }
        }

        public void EndPassportExitEffect()
        {
            if (glowEnd != null)
            {
                glowEnd.Stop();
                glowEnd.Dispose();
                glowEnd = null;
            }
        }

        private void GoToStage()
        {
            Gig gig = GetTodaysGig();
            Camera.FocusOnLot(gig.Lot.LotId, 1.0f);
        }

        /// <summary>
        /// Clears its own alarm handle. For an NPC gig it first restores autonomy, clears the NPC
        /// show schedule and tags, and marks the owner as not at work. The show starts autonomously
        /// on the first stage only when the owner stands on the gig lot; otherwise nothing starts.
        /// </summary>
        public void ForceStartGig()
        {
            mStartGigAlarm = AlarmHandle.kInvalidHandle;

            Gig gig = GetTodaysGig();
            if ((gig != null) && (OwnerSim != null))
            {
                if (gig.IsNPCGig == true)
                {
                    OwnerSim.Autonomy.DecrementAutonomyDisabled();
                    NPCShowManager.isNPCShowScheduled = false;
                    NPCShowManager.ClearShowTags();
                    OwnerSim.CareerManager.Occupation.IsAtWork = false;
                }

                if (OwnerSim.LotCurrent.LotId == gig.Lot.LotId)
                {
                    IShowController[] showControllers = gig.Lot.GetObjects<IShowController>();
                    if (showControllers.Length > 0)
                    {
                        OwnerSim.Autonomy.DecrementAutonomyDisabled();
                        showControllers[0].StartAutonomousShow(OwnerSim);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first gig whose start falls on today's weekday, in job order, or null.
        /// </summary>
        public Gig GetTodaysGig()
        {
            if (Jobs != null)
            {
                foreach (Job job in Jobs)
                {
                    Gig gig = job as Gig;
                    if (gig != null)
                    {
                        if (gig.StartTime.DayOfWeek == SimClock.CurrentDayOfWeek)
                        {
                            return gig;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first gig on this exact lot object, whatever its day.
        /// </summary>
        public Gig GetGigOnLot(Lot lot)
        {
            if (Jobs != null)
            {
                foreach (Job job in Jobs)
                {
                    Gig gig = job as Gig;
                    if (gig != null && gig.Lot == lot)
                    {
                        return gig;
                    }
                }
            }

            return null;
        }

        public bool HasGigOnDay(DaysOfTheWeek day)
        {
            if (Jobs != null)
            {
                foreach (Job job in Jobs)
                {
                    Gig gig = job as Gig;
                    if (gig != null)
                    {
                        if (gig.StartTime.DayOfWeek == day)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Lists scheduled gigs that have a lot. It then adds valid steady gigs that no listed gig
        /// already covers with the same venue name and weekday. Finally it sorts by weekday.
        /// </summary>
        public List<UiGigInfo> GetAllScheduledGigs()
        {
            List<UiGigInfo> gigList = new List<UiGigInfo>();

            if (Jobs != null)
            {
                foreach (Job job in Jobs)
                {
                    Gig gig = job as Gig;
                    if (gig != null)
                    {
                        if (gig.Specification.mLot != null)
                        {
                            UiGigInfo info = new UiGigInfo();
                            info.VenueName = gig.VenueName;
                            info.VenueIcon = GetJobThumbnailKeyFromId(gig.Specification.mJobId);
                            info.GigDayOfWeek = (int)gig.StartTime.DayOfWeek;
                            info.GigDayOfWeekString = Localization.LocalizeString("Gameplay/Utilities/SimClock:" + gig.StartTime.DayOfWeek.ToString());
                            info.GigStartTime = SimClockUtils.GetText((int)gig.StartTime.Hour, (int)gig.StartTime.Minute);
                            info.GigEndTime = SimClockUtils.GetText((int)gig.EndTime.Hour, (int)gig.EndTime.Minute);
                            info.IsSteady = false;
                            gigList.Add(info);
                        }
                    }
                }
            }
            foreach (SteadyGig steadyGig in mSteadyGigs)
            {
                if (IsSteadyGigValid(steadyGig))
                {
                    bool unique = true;
                    foreach (UiGigInfo gigInfo in gigList)
                    {
                        if ((gigInfo.VenueName == steadyGig.Venue.Name) && (gigInfo.GigDayOfWeek == (int)steadyGig.Day))
                        {
                            unique = false;
                            break;
                        }
                    }
                    if (unique)
                    {
                        UiGigInfo info = new UiGigInfo();
                        info.VenueName = steadyGig.Venue.Name;
                        info.VenueIcon = GetJobThumbnailKeyFromId(steadyGig.Type);
                        info.GigDayOfWeek = (int)steadyGig.Day;
                        info.GigDayOfWeekString = Localization.LocalizeString("Gameplay/Utilities/SimClock:" + steadyGig.Day.ToString());
                        info.GigStartTime = SimClockUtils.GetText((int)steadyGig.StartHour, 0);
                        // The end hour is the start plus the duration, so a 19:00 start lasting 3
                        // hours shows 22:00.
                        info.GigEndTime = SimClockUtils.GetText((int)steadyGig.StartHour + steadyGig.Duration, 0);
                        info.IsSteady = true;
                        gigList.Add(info);
                    }
                }
            }
            gigList.Sort(UiGigInfoComparison);
            return gigList;
        }

        /// <summary>
        /// Venue icon for each gig type; other types get a default key.
        /// </summary>
        protected ThumbnailKey GetJobThumbnailKeyFromId(JobId jobId)
        {
            ThumbnailKey thumbnailKey = new ThumbnailKey();
            switch (jobId)
            {
                case JobId.GigPark:
                    thumbnailKey = new ThumbnailKey(ResourceKey.CreatePNGKey("w_park_venue", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)), ThumbnailSize.Large);
                    break;
                case JobId.GigBistro:
                    thumbnailKey = new ThumbnailKey(ResourceKey.CreatePNGKey("w_bistro", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)), ThumbnailSize.Large);
                    break;
                case JobId.GigHangout:
                    thumbnailKey = new ThumbnailKey(ResourceKey.CreatePNGKey("w_hangout_show", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
                    break;
                case JobId.GigPrivate:
                    thumbnailKey = new ThumbnailKey(ResourceKey.CreatePNGKey("w_private_show", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
                    break;
                case JobId.GigBigShow:
                    thumbnailKey = new ThumbnailKey(ResourceKey.CreatePNGKey("w_big_show", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Large);
                    break;
            }
            return thumbnailKey;
        }

        /// <summary>
        /// A steady gig is valid only while its venue exists and still holds a show controller.
        /// </summary>
        public bool IsSteadyGigValid(SteadyGig steadyGig)
        {
            if (steadyGig.Venue != null)
            {
                IShowController[] controllers = steadyGig.Venue.GetObjects<IShowController>();
                if (controllers != null && controllers.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Orders by weekday number alone; List.Sort gives entries on the same day no defined
        /// relative order.
        /// </summary>
        public static Comparison<UiGigInfo> UiGigInfoComparison = delegate(UiGigInfo info1, UiGigInfo info2)
                {
                    return (int)(info1.GigDayOfWeek - info2.GigDayOfWeek);
                };

        #region Steady Gigs
        /// <summary>
        /// Returns the first steady gig on today's weekday, or null.
        /// </summary>
        public SteadyGig TryToGetTodaysSteadyGig()
        {
            foreach (SteadyGig steadyGig in mSteadyGigs)
            {
                if (steadyGig.Day == SimClock.CurrentDayOfWeek)
                {
                    return steadyGig;
                }
            }
            return null;
        }

        public bool HasSteadyGigOnDay(DaysOfTheWeek day)
        {
            foreach (SteadyGig steadyGig in mSteadyGigs)
            {
                if (steadyGig.Day == day)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Matches on the stored proprietor id; CancelSteadyGigOwnedBySim passes on a null result,
        /// which CancelSteadyGig ignores.
        /// </summary>
        public SteadyGig TryToGetSteadyGigOwnedBySim(Sim proprietor)
        {
            foreach (SteadyGig gig in mSteadyGigs)
            {
                if (gig.ProprietorId == proprietor.SimDescription.SimDescriptionId)
                {
                    return gig;
                }
            }
            return null;
        }

        public void CancelSteadyGigOwnedBySim(Sim proprietor)
        {
            CancelSteadyGig(TryToGetSteadyGigOwnedBySim(proprietor));
        }
        #endregion

        /// <summary>
        /// Resolves each steady gig's proprietor: the venue's live proprietor first, else the full
        /// or mini description found by id. If that description has no Sim yet, one is instantiated
        /// at the venue. Gigs whose proprietor cannot be resolved are skipped.
        /// </summary>
        public List<Sim> GetSteadyGigProprietors()
        {
            List<Sim> proprietors = new List<Sim>();
            foreach (SteadyGig steadyGig in mSteadyGigs)
            {
                Sim proprietor = steadyGig.Venue.mProprietor;
                if (proprietor == null)
                {
                    SimDescription propDesc = SimDescription.Find(steadyGig.ProprietorId);
                    if (propDesc == null)
                    {
                        MiniSimDescription mini = MiniSimDescription.Find(steadyGig.ProprietorId);
                        if (mini != null)
                        {
                            propDesc = mini.UnpackSim();
                        }
                    }
                    if (propDesc != null)
                    {
                        if (propDesc.CreatedSim == null)
                        {
                            proprietor = propDesc.Instantiate(steadyGig.Venue);
                        }
                        else
                        {
                            proprietor = propDesc.CreatedSim;
                        }
                    }
                }
                if (proprietor != null)
                {
                    proprietors.Add(proprietor);
                }
            }

            return proprietors;
        }

        /// <summary>
        /// Called when a show ends on a lot; without a gig there it does nothing. Otherwise it
        /// records completion, sends the task and completed-gig events, and adds the result buff
        /// and a notice with a sting. A venue with a steady gig resets its miss count and cancels
        /// on a poor result; any other venue may earn a new steady gig.
        /// </summary>
        public void CompletedShowCallback(PerformanceMeter.PerformanceResult showQuality, Lot lot)
        {
            Gig gig = GetGigOnLot(lot);
            if (gig == null)
            {
                return;
            }

            mHasCompletedAGig = true;

            SimCompletedTask(OwnerSim, TaskId.PerformGig, null);
            EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kCompletedGig, OwnerSim, gig.Id, lot.GetMetaAutonomyType, showQuality));
            string tns = Localization.LocalizeString(OwnerSim.IsFemale, "Gameplay/PerformanceCareers/" + LocalizationName + ":GigCompletion" + showQuality.ToString(), StageName);
            Sim proprietor = GetProprietorFromLot(lot);
            string sting = string.Empty;

            switch (showQuality)
            {
                case PerformanceMeter.PerformanceResult.Legendary:
                    sting = "sting_em_legendary";
                    break;
                case PerformanceMeter.PerformanceResult.Excellent:
                    sting = "sting_em_excellent";
                    break;
                case PerformanceMeter.PerformanceResult.Great:
                    sting = "sting_em_great";
                    break;
                case PerformanceMeter.PerformanceResult.Standard:
                    sting = "sting_em_standard";
                    break;
                case PerformanceMeter.PerformanceResult.Poor:
                    sting = "sting_em_poor";
                    break;
            }

            OwnerSim.BuffManager.AddElement(GetShowFinishedBuff(showQuality), Origin.FromPerformingOnStage);
            if (proprietor != null)
            {
                OwnerSim.ShowTNSAndPlayStingIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, proprietor.ObjectId, ObjectGuid.InvalidObjectGuid, sting);
            }
            else
            {
                OwnerSim.ShowTNSAndPlayStingIfSelectable(tns, StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid, sting);
            }

            // Only the first steady gig on this venue is handled. The method returns here, so a
            // venue that already has a steady gig never earns another.
            foreach (SteadyGig times in mSteadyGigs)
            {
                if (times.Venue.LotId == gig.Lot.LotId)
                {
                    times.TimesMissed = 0;
                    if (showQuality == PerformanceMeter.PerformanceResult.Poor)
                    {
                        CancelSteadyGig(times);
                    }
                    return;
                }
            }

            // For example, the fourth result value rolls a 20 percent chance. Residential lots
            // return before a steady gig is made, even after a winning roll.
            float chance = kSteadyGigChances[(int)showQuality];
            if (RandomUtil.RandomChance(chance))
            {
                if (gig.Lot.IsResidentialLot)
                {
                    return;
                }
				
                // The steady gig copies today's weekday, the gig's start hour and length, and the
                // venue, so it recurs weekly in the same slot.
                SteadyGig steadyGig = new SteadyGig();
                steadyGig.Type = gig.Id;
                steadyGig.Day = SimClock.CurrentDayOfWeek;
                steadyGig.StartHour = gig.StartTime.Hour;
                steadyGig.Duration = gig.Specification.mHoursAvailable;
                steadyGig.Venue = gig.Lot;
                if (proprietor != null)
                {
                    steadyGig.ProprietorId = proprietor.SimDescription.SimDescriptionId;
                }
                mSteadyGigs.Add(steadyGig);
                // The notification alarm fires at a random hour between the notify bounds on the
                // next day. The new helper replaces any earlier one.
                mSteadyNotifier = new SteadyGigNotificationHelper(steadyGig, OwnerSim);
                mSteadyNotifier.mSteadyGigAlarm = AlarmManager.Global.AddAlarmDayNonRepeating(RandomUtil.GetFloat(kStartTimeToNotifyOfGigs, kEndTimeToNotifyOfGigs),
                    SimClock.DayAfter(SimClock.CurrentDayOfWeek), new AlarmTimerCallback(mSteadyNotifier.AlarmCallback), "SteadyGigNotify", AlarmType.AlwaysPersisted, null);

                EventTracker.SendEvent(EventTypeId.kReceivedSteadyGig, OwnerSim);
            }
        }

        /// <summary>
        /// Listener registered when a job is set up. Each missed-job event it receives on a day
        /// with a steady gig counts a miss, and a second miss without a completed show there in
        /// between cancels the steady gig. It always asks to stay registered.
        /// </summary>
        public ListenerAction OnJobMissed(Event e)
        {
            SteadyGig steadyGig = TryToGetTodaysSteadyGig();
            if (steadyGig != null)
            {
                steadyGig.TimesMissed++;
                if (steadyGig.TimesMissed >= 2)
                {
                    CancelSteadyGig(steadyGig);
                }
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Shows a cancel notice tied to the venue's proprietor when there is one, then removes the
        /// steady gig. Null is ignored.
        /// </summary>
        private void CancelSteadyGig(SteadyGig gig)
        {
            if (gig == null)
            {
                return;
            }
            string tns = Localization.LocalizeString(OwnerSim.IsFemale, "Gameplay/PerformanceCareers:SteadyGigCancel", StageName, gig.VenueName);
            Sim proprietor = GetProprietorFromLot(gig.Venue);
            if (proprietor != null)
            {
                OwnerSim.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, proprietor.ObjectId);
            }
            else
            {
                OwnerSim.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kDebugAlert);
            }
            mSteadyGigs.Remove(gig);
        }

        /// <summary>
        /// Returns props the owner left on the home lot, checked by owner. Every performance prop
        /// on the current lot is returned without an owner check.
        /// </summary>
        public void ReturnPerformanceObjects()
        {
            if (OwnerSim.LotHome != null)
            {
                IGenericPerformanceObject[] leftHomePropsInWorld = OwnerSim.LotHome.GetObjects<IGenericPerformanceObject>();
                if (leftHomePropsInWorld.Length > 0)
                {
                    foreach (IGenericPerformanceObject go in leftHomePropsInWorld)
                    {
                        if (go.SimOwner == OwnerSim.SimDescription)
                        {
                            go.ReturnToOwner();
                        }
                    }
                }
            }

            IGenericPerformanceObject[] leftCurrentLotPropsInWorld = OwnerSim.LotCurrent.GetObjects<IGenericPerformanceObject>();
            if (leftCurrentLotPropsInWorld.Length > 0)
            {
                foreach (IGenericPerformanceObject go in leftCurrentLotPropsInWorld)
                {
                    go.ReturnToOwner();
                }
            }
        }

        /// <summary>
        /// A challenger at or above the minimum level may duel a performer within one level, with
        /// the lower bound raised to the minimum. Level 5 accepts 4–6, and level 2 accepts 2–3.
        /// </summary>
        public bool CanChallengeSimToPerformanceDuel(Sim otherSim)
        {
            if (otherSim == null)
            {
                return (false);
            }

            if (CareerLevel < kMinLevelToChallengeToPerformanceDuel)
            {
                return (false);
            }

            PerformanceCareer performanceCareer = otherSim.OccupationAsPerformanceCareer;
            if (performanceCareer == null)
            {
                return (false);
            }

            // Career level is within 1
            int minAcceptableLevel = CareerLevel - 1;
            if(minAcceptableLevel < kMinLevelToChallengeToPerformanceDuel)
            {
                minAcceptableLevel = kMinLevelToChallengeToPerformanceDuel;
            }

            int maxAcceptableLevel = CareerLevel + 1;

            if ((performanceCareer.CareerLevel < minAcceptableLevel) || (performanceCareer.CareerLevel > maxAcceptableLevel))
            {
                return (false);
            }

            return true;
        }

        public ReactionBroadcaster WatchBroadcaster
        {
            get
            {
                return mWatchBroadcaster;
            }
            set
            {
                mWatchBroadcaster = value;
            }
        }

        public ReactionBroadcaster TrickBroadcaster
        {
            get
            {
                return mTrickBroadcaster;
            }
        }

        protected int mTipsCurrentGig = 0;

        public int TipsCurrentGig
        {
            get
            {
                return mTipsCurrentGig;
            }
        }

        bool mPlayingForTips = false;
        /// <summary>
        /// Turning this on from off resets the tip total, so each session counts its own tips.
        /// Setting it on again while already on keeps the total.
        /// </summary>
        public bool PlayingForTips
        {
            get
            {
                return mPlayingForTips;
            }
            set
            {
                if (value == true && mPlayingForTips == false)
                {
                    mTipsCurrentGig = 0;
                }
                mPlayingForTips = value;                
            }
        }
        /// <summary>
        /// Adds the tip to the session total that Run reports when the session ends.
        /// </summary>
        public virtual void MadeTips(int tip, bool wasFromVenue)
        {
            mTipsCurrentGig += tip;
        }

        protected bool mFeelingHeckled = false;
        public virtual void BeingWatched()
        {
        }

        #region Perform For Tips Interactions
        /// <summary>
        /// Lets GiveTipToPerformer reach the watcher at the head of a Sim's queue without knowing
        /// its concrete class.
        /// </summary>
        protected interface IWatchPerformForTipsInteraction
        {
            bool CanSelectableSimTip();
            void MakeSimTip();
        }
        #endregion

        /// <summary>
        /// Indexes directly by the enum value, so values of 55 or more fall outside the array.
        /// </summary>
        public PerformanceTrickSkill GetTrickSkill(PerformanceTricks trick)
        {
            return mTrickSkills[(int)trick];
        }

        /// <summary>
        /// Maps each trick to its name string. The hypnotism tricks defer to the hypnotizer proxy,
        /// and any other trick throws.
        /// </summary>
        public static string GetTrickName(PerformanceTricks t)
        {
            string trickString;
            switch (t)
            {
                case PerformanceTricks.AppearingObjects:
                    trickString = "AppearingObjects";
                    break;
                case PerformanceTricks.Fireball:
                    trickString = "Fireball";
                    break;
                case PerformanceTricks.FreeBirds:
                    trickString = "FreeBirds";
                    break;
                case PerformanceTricks.InstantCard:
                    trickString = "InstantCard";
                    break;
                case PerformanceTricks.WandIntoFlowers:
                    trickString = "WandIntoFlowers";
                    break;
                case PerformanceTricks.JuggleClubs:
                    trickString = "JuggleClubs";
                    break;
                case PerformanceTricks.JuggleTorches:
                    trickString = "JuggleTorches";
                    break;
                case PerformanceTricks.JuggleKnives:
                    trickString = "JuggleKnives";
                    break;
                case PerformanceTricks.TwirlFire:
                    trickString = "TwirlFire";
                    break;
                case PerformanceTricks.HumanStatue:
                    trickString = "HumanStatue";
                    break;
                case PerformanceTricks.PullingRope:
                    trickString = "PullingRope";
                    break;
                case PerformanceTricks.TrappedInBox:
                    trickString = "TrappedInBox";
                    break;
                case PerformanceTricks.WalkingInWind:
                    trickString = "WalkingInWind";
                    break;
                case PerformanceTricks.Contortion:
                    trickString = "Contortion";
                    break;
                case PerformanceTricks.LevitateSelf:
                    trickString = "LevitateSelf";
                    break;
                case PerformanceTricks.GiantRingOfFireTrick1:
                    trickString = "GiantRingOfFireTrick1";
                    break;
                case PerformanceTricks.GiantRingOfFireTrick2:
                    trickString = "GiantRingOfFireTrick2";
                    break;
                case PerformanceTricks.GiantRingOfFireTrick3:
                    trickString = "GiantRingOfFireTrick3";
                    break;
                case PerformanceTricks.BalancingBallTrick1:
                    trickString = "BalancingBallTrick1";
                    break;
                case PerformanceTricks.BalancingBallTrick2:
                    trickString = "BalancingBallTrick2";
                    break;
                case PerformanceTricks.BalancingBallTrick3:
                    trickString = "BalancingBallTrick3";
                    break;
                case PerformanceTricks.HypnotizeGeneric:
                case PerformanceTricks.HypnotizeKnock:
                case PerformanceTricks.HypnotizeDuck:
                    trickString = NSOHypnotizerProxy.GetTrickName(t);
                    break;
                default:
                    throw new Exception("GetTrickName called with trick type that does not have a name!");
            }
            return trickString;
        }

        /// <summary>
        /// Builds the key from the enum's name.
        /// </summary>
        public static string GetLocalizedTrickName(PerformanceTricks t)
        {
            return Localization.LocalizeString("Gameplay/PerformanceCareers/Wishes:" + t);
        }

        /// <summary>
        /// Predicate used by the guessing game to find Sims whose current interaction is a
        /// show-watching one.
        /// </summary>
        private static bool SimWatchingShow(Sim sim)
        {
            return (sim.InteractionQueue.GetCurrentInteraction() is IShowSlave);
        }

        /// <summary>
        /// Builds the interaction for a trick at high priority, or at critical NPC priority for
        /// singing. Stage-prop tricks search every performance slot of the actor's current stage
        /// for the matching prop. The result is null without a stage, a prop or a watcher, and for
        /// the three tricks that have no interaction.
        /// </summary>
        public static InteractionInstance GetInteractionFromTrickEnum(PerformanceTricks trick, Sim actor, IGameObject target)
        {
            InteractionPriorityLevel pri = InteractionPriorityLevel.High;
            InteractionInstance ret = null;
            switch (trick)
            {
                case PerformanceTricks.AppearingObjects:
                case PerformanceTricks.Fireball:
                case PerformanceTricks.FreeBirds:
                case PerformanceTricks.InstantCard:
                case PerformanceTricks.WandIntoFlowers:
                case PerformanceTricks.LevitateSelf:
                    MagicianCareer.MagicianSoloTricks.Definition def1 = new MagicianCareer.MagicianSoloTricks.Definition(trick);
                    ret = def1.CreateInstance(target, actor, new InteractionPriority(pri), false, true);
                    break;
                case PerformanceTricks.JuggleClubs:
                case PerformanceTricks.JuggleTorches:
                case PerformanceTricks.JuggleKnives:
                    PerformanceArtistCareer.PerformanceArtistJuggle.Definition def2 = new PerformanceArtistCareer.PerformanceArtistJuggle.Definition(trick);
                    ret = def2.CreateInstance(target, actor, new InteractionPriority(pri), false, true);
                    break;
                case PerformanceTricks.TwirlFire:
                    ret = PerformanceArtistCareer.PerformanceArtistTwirlFire.Singleton.CreateInstance(target, actor, new InteractionPriority(pri), false, true);
                    break;
                case PerformanceTricks.TrappedInBox:
                case PerformanceTricks.PullingRope:
                case PerformanceTricks.WalkingInWind:
                    PerformanceArtistCareer.PerformanceArtistPerformMime.Definition def3 = new PerformanceArtistCareer.PerformanceArtistPerformMime.Definition(trick);
                    ret = def3.CreateInstance(target, actor, new InteractionPriority(pri), false, true);
                    break;
                case PerformanceTricks.Contortion:
                    ret = PerformanceArtistCareer.PerformanceArtistPerformContortion.Singleton.CreateInstance(target, actor, new InteractionPriority(pri), false, true);
                    break;
				case PerformanceTricks.Singing:
					ret = SingerCareer.PerformSong.Singleton.CreateInstance(target, actor, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true);
                    break;
                case PerformanceTricks.HumanStatue:
                    ret = PerformanceArtistCareer.PerformanceArtistPerformHumanStatue.Singleton.CreateInstance(target, actor, new InteractionPriority(pri), false, true);
                    break;
                case PerformanceTricks.CrowdSinging:
                    SingerCareer.PerformSong.Definition def5 = new SingerCareer.PerformSong.Definition(SingerSongType.Invalid, true);
                    ret = def5.CreateInstance(target, actor, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true);
                    break;
                case PerformanceTricks.FlamingArrows:
                case PerformanceTricks.SpontaneousCombustion:
                case PerformanceTricks.ExplodingObject:
                    ret = null;
                    break;
                case PerformanceTricks.GuessingGame:
                    MagicianCareer.MagicianSocialTricks.Definition def4 = new MagicianCareer.MagicianSocialTricks.Definition(trick);
                    List<Sim> options = new List<Sim>();
                    // The guessing game targets a random Sim on the lot who is watching the show;
                    // with none it returns null.
                    options.AddRange(actor.LotCurrent.GetSims(SimWatchingShow));
                    if (options.Count == 0)
                    {
                        return null;
                    }
                    Sim simGuessingOn = options[RandomUtil.GetInt(options.Count - 1)];
                    ret = def4.CreateInstance(simGuessingOn, actor, new InteractionPriority(pri), false, true);
                    break;
                case PerformanceTricks.SawingInHalf:
                case PerformanceTricks.LightFixture:
                    if ((actor.OccupationAsPerformanceCareer != null)
                        && (actor.OccupationAsPerformanceCareer.StagePerformingOn != null))
                    {
                        IShowController stageController = actor.OccupationAsPerformanceCareer.StagePerformingOn;
                        // When several slots hold a matching prop, the last one found wins because
                        // the loop keeps overwriting ret.
                        foreach (Slot slot in stageController.GetAllPerformanceSlots())
                        {
                            BoxOfDanger containedBox = (stageController as IGameObject).GetContainedObject(slot) as BoxOfDanger;
                            if (containedBox != null)
                            {
                                BoxOfDanger.DoTrick.Definition boxDef = new BoxOfDanger.DoTrick.Definition(trick);
                                ret = boxDef.CreateInstance(containedBox, actor, new InteractionPriority(pri), false, true);
                            }
                        }
                    }
                    break;
                case PerformanceTricks.Disappearing:
                case PerformanceTricks.ExtraInBox:
                    if ((actor.OccupationAsPerformanceCareer != null)
                        && (actor.OccupationAsPerformanceCareer.StagePerformingOn != null))
                    {
                        IShowController stageController = actor.OccupationAsPerformanceCareer.StagePerformingOn;
                        foreach (Slot slot in stageController.GetAllPerformanceSlots())
                        {
                            BoxOfMystery containedBox = (stageController as IGameObject).GetContainedObject(slot) as BoxOfMystery;
                            if (containedBox != null)
                            {
                                BoxOfMystery.PerformTrick.Definition boxDef = new BoxOfMystery.PerformTrick.Definition(trick);
                                ret = boxDef.CreateInstance(containedBox, actor, new InteractionPriority(pri), false, true);
                            }
                        }
                    }
                    break;
                case PerformanceTricks.HypnotizeGeneric:
                case PerformanceTricks.HypnotizeDuck:
                case PerformanceTricks.HypnotizeKnock:
                    if ((actor.OccupationAsPerformanceCareer != null)
                        && (actor.OccupationAsPerformanceCareer.StagePerformingOn != null))
                    {

                        IShowController stageController = actor.OccupationAsPerformanceCareer.StagePerformingOn;
                        foreach (Slot slot in stageController.GetAllPerformanceSlots())
                        {
                            GenericPerformanceObject containedObject = (stageController as IGameObject).GetContainedObject(slot) as GenericPerformanceObject;
                            if (containedObject != null)
                            {
                                ret = NSOHypnotizerProxy.CreateInteractionInstance(trick, actor, containedObject);
                            }
                        }
                    }
                    break;
                case PerformanceTricks.GiantRingOfFireTrick1:
                case PerformanceTricks.GiantRingOfFireTrick2:
                case PerformanceTricks.GiantRingOfFireTrick3:
                    if ((actor.OccupationAsPerformanceCareer != null) && (actor.OccupationAsPerformanceCareer.StagePerformingOn != null))
                    {
                        IShowController stageController = actor.OccupationAsPerformanceCareer.StagePerformingOn;
                        foreach (Slot slot in stageController.GetAllPerformanceSlots())
                        {
                            GiantRingOfFire containedObject = (stageController as IGameObject).GetContainedObject(slot) as GiantRingOfFire;
                            if (containedObject != null)
                            {
                                GiantRingOfFire.PerformOn.Definition performOnDef = new GiantRingOfFire.PerformOn.Definition(trick);
                                ret = performOnDef.CreateInstance(containedObject, actor, new InteractionPriority(pri), false, true);
                            }
                        }
                    }
                    break;
                case PerformanceTricks.BalancingBallTrick1:
                case PerformanceTricks.BalancingBallTrick2:
                case PerformanceTricks.BalancingBallTrick3:
                    if ((actor.OccupationAsPerformanceCareer != null) && (actor.OccupationAsPerformanceCareer.StagePerformingOn != null))
                    {
                        IShowController stageController = actor.OccupationAsPerformanceCareer.StagePerformingOn;
                        foreach (Slot slot in stageController.GetAllPerformanceSlots())
                        {
                            BalancingBall containedObject = (stageController as IGameObject).GetContainedObject(slot) as BalancingBall;
                            if (containedObject != null)
                            {
                                BalancingBall.BalanceBall.Definition performOnDef = new BalancingBall.BalanceBall.Definition(trick);
                                ret = performOnDef.CreateInstance(containedObject, actor, new InteractionPriority(pri), false, true);
                            }
                        }
                    }
                    break;				
				case PerformanceTricks.MakeAPose:
                    if ((actor.OccupationAsPerformanceCareer != null)
                        && (actor.OccupationAsPerformanceCareer.StagePerformingOn != null))
                    {
                        IShowController stageController = actor.OccupationAsPerformanceCareer.StagePerformingOn;
                        foreach (Slot slot in stageController.GetAllPerformanceSlots())
                        {
                            FrontStageKit containedObject = (stageController as IGameObject).GetContainedObject(slot) as FrontStageKit;
                            if (containedObject != null)
                            {
                                ret = FrontStageKit.MakeAPose.Singleton.CreateInstance(containedObject, actor, new InteractionPriority(pri), false, true);
                            }
                        }
                    }
                    break;
                case PerformanceTricks.KissesToCrowd:
                    if ((actor.OccupationAsPerformanceCareer != null)
                        && (actor.OccupationAsPerformanceCareer.StagePerformingOn != null))
                    {
                        IShowController stageController = actor.OccupationAsPerformanceCareer.StagePerformingOn;
                        foreach (Slot slot in stageController.GetAllPerformanceSlots())
                        {
                            FrontStageKit containedObject = (stageController as IGameObject).GetContainedObject(slot) as FrontStageKit;
                            if (containedObject != null)
                            {
                                ret = FrontStageKit.KissesToCrowd.Singleton.CreateInstance(containedObject, actor, new InteractionPriority(pri), false, true);
                            }
                        }
                    }
                    break;
                case PerformanceTricks.Flourish:
                    if ((actor.OccupationAsPerformanceCareer != null)
                        && (actor.OccupationAsPerformanceCareer.StagePerformingOn != null))
                    {
                        IShowController stageController = actor.OccupationAsPerformanceCareer.StagePerformingOn;
                        foreach (Slot slot in stageController.GetAllPerformanceSlots())
                        {
                            FrontStageKit containedObject = (stageController as IGameObject).GetContainedObject(slot) as FrontStageKit;
                            if (containedObject != null)
                            {
                                ret = FrontStageKit.Flourish.Singleton.CreateInstance(containedObject, actor, new InteractionPriority(pri), false, true);
                            }
                        }
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Immediate self-interaction that reopens the stage-name dialog. It is offered only to
        /// Sims with a performance career.
        /// </summary>
        public class GiveName : ImmediateInteraction<Sim, Sim>
        {
            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<GiveName>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/PerformanceCareers:GiveName");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.OccupationAsPerformanceCareer != null;
                }
            }

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Actor.OccupationAsPerformanceCareer.GivePerformerName(Actor, false);
                return true;
            }
        }

        /// <summary>
        /// Cancel-steady-gig social whose menu path is the career's top-level socialization text
        /// followed by an ellipsis.
        /// </summary>
        public sealed class CancelSteadyGigInteraction : SocialInteractionA
        {
            private sealed class Definition : SocialInteractionA.Definition
            {
                public Definition()
                {
                }

                public Definition(string text, string path)
                    : base(text, new string[] { path }, null, false)
                {
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    if (actor.OccupationAsPerformanceCareer != null)
                    {
                        string menu = actor.OccupationAsPerformanceCareer.SocializationTextTopLevel + Localization.Ellipsis;
                        results.Add(new InteractionObjectPair(new Definition("Cancel Steady Gig", menu), iop.Target));
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition("Cancel Steady Gig", "");
        }

        /// <summary>
        /// Base trick interaction. It routes when needed, rolls failure, rare failure and rare
        /// success, and plays the jazz graph in one-shot or looping form. During a show it moves
        /// the performance meter, and afterward it gives career XP to magician and
        /// performance-artist careers.
        /// </summary>
        public abstract class PerformanceTrick : Interaction<Sim, IGameObject>
        {
            private int mAssociatedSkillLevel;
            public PerformanceTricks mTrickType;

            protected bool mIsDuringShow = false;
            protected bool mIsLoopable = false;

            private bool mFailedTrick = false;
            private bool mRareFailedTrick = false;
            private bool mRareSuccessTrick = false;

            protected abstract bool UseJazzPracticeTrickState { get; }
            protected abstract bool UseJazzTrickNameParameter { get; }
            protected abstract bool UseJazzSkillLevelParameter { get; }
            protected abstract bool UseRareFailure { get; }
            protected abstract bool UseRareSuccess { get; }

            [Tunable, TunableComment("Experience earned for performing a trick.")]
            public static float kXPforPerformingMagicianTricks = 10f;

            [Tunable, TunableComment("Experience earned after failing a trick.")]
            public static float kXPforFailingMagicianTricks = 5f;

            [Tunable, TunableComment("Experience earned for performing a trick.")]
            public static float kXPforPerformingPerformanceArtistTricks = 10f;

            [Tunable, TunableComment("Experience earned after failing a trick.")]
            public static float kXPforFailingPerformanceArtistTricks = 5f;

            [Tunable, TunableComment("Bonus to performance meter on doing a trick. Range 0.0 - 1.0")]
            public static float kTrickBonus = 0.1f;

            [Tunable, TunableComment("Penalty to performance meter on failing a trick. Range 0.0 - 1.0")]
            public static float kTrickPenalty = 0.1f;

            protected abstract string JazzGraphName { get; }
            /// <summary>
            /// Extra fail chance that subclasses add to both fail rolls.
            /// </summary>
            protected virtual float CustomFailurePenalties()
            {
                return 0f;
            }

            protected virtual void AddBuffs(Sim Actor)
            {
                Actor.BuffManager.AddElement(BuffNames.Embarrassed, kEmbarrassedBuffAffect, kEmbarrassedBuffDuration, Origin.FromPublicFailure);
            }

            /// <summary>
            /// The BornToDoThis buff stops the normal failure. Otherwise the roll uses the table
            /// entry for the skill level plus the clumsy and subclass penalties, as a 0–1 chance.
            /// </summary>
            protected virtual bool FailThisTrick()
            {
                if (Actor.BuffManager.HasElement(BuffNames.BornToDoThis))
                {
                    return false;
                }

                float chanceToFail = kFailChance[mAssociatedSkillLevel];
                if (Actor.TraitManager.HasElement(TraitNames.Clumsy))
                {
                    chanceToFail += kClumsyPenalty;
                }
                chanceToFail += CustomFailurePenalties();

                if (RandomUtil.RandomChance01((chanceToFail)))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Runs only after a normal failure. It is off when the subclass disables rare failure,
            /// and when the actor has no performance career and is not a service performer.
            /// </summary>
            private bool RareFailThisTrick()
            {
                if(!UseRareFailure)
                {
                    return false;
                }
                float chanceToFail;
                PerformanceCareer career = Actor.OccupationAsPerformanceCareer;
                bool isPerformer = Actor.Service is PerformerBase;

                if (career == null && !isPerformer)
                    return false;

                chanceToFail = kRareFailChance[mAssociatedSkillLevel];
                if (Actor.TraitManager.HasElement(TraitNames.Clumsy))
                {
                    chanceToFail += kClumsyPenalty;
                }
                chanceToFail += CustomFailurePenalties();

                if (RandomUtil.RandomChance01((chanceToFail)))
                {
                    return true;
                }
                return false;
            }

            protected virtual void HandleRareSuccess()
            {}

            #region Loop Functions

            /// <summary>
            /// A non-loopable trick exits on the first pass. A looping trick runs until its loop
            /// lifetime passes kStageTime, then exits, adds the meter bonus during a show and
            /// finishes.
            /// </summary>
            private void PerformLoop(StateMachineClient smc, LoopData loopData)
            {
                if (!mIsLoopable || mIsLoopable && loopData.mLifeTime > kStageTime)
                {
                    AnimateSim("Exit");

                    if (mIsDuringShow)
                    {
                        PerformanceMeter.AddPerformanceProgress(Actor, kTrickBonus, mTrickType, Autonomous);
                    }
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }
            #endregion

            /// <summary>
            /// Plays the perform or rare-success state, then rare failure, failure, or stage exit
            /// effects with the exit state. During a show the meter moves by the penalty or the
            /// bonus. Any failure then adds the embarrassment buffs.
            /// </summary>
            protected void RunOneShotAnimation()
            {
                // facilitate twirl cu
                BeginCommodityUpdates();
                if (mRareSuccessTrick)
                {
                    AnimateSim("RareSuccess");
                    HandleRareSuccess();
                }
                else
                {
                    AnimateSim("PerformTrick");
                }
                if (mRareFailedTrick)
                {
                    AnimateSim("RareFailure");
                }
                else if (mFailedTrick)
                {
                    AnimateSim("Fail");
                }
                else
                {
                    OnExitStageEffects();
                    AnimateSim("Exit");
                }

                if (mIsDuringShow)
                {
                    // A rare failure also set mFailedTrick, so it takes the penalty too.
                    PerformanceMeter.AddPerformanceProgress(Actor, mFailedTrick ? -kTrickPenalty : kTrickBonus, mTrickType, Autonomous);
                }

                // facilitate twirl cu
                EndCommodityUpdates(true);

                if (mFailedTrick)
                {
                    AddBuffs(Actor);
                }
            }

            protected virtual void CreatePropActors()
            {
            }

            /// <summary>
            /// Service performers keep the default skill gain rate.
            /// </summary>
            protected virtual void SetSkillModifier()
            {
                if (!(Actor.IsPerformingAService))
                {
                    float skillChange = Actor.OccupationAsPerformanceCareer.GetSkillModifier();
                    AlterSkillUpdateMultiplier(Actor.OccupationAsPerformanceCareer.GetAssociatedCommodityKind(), skillChange);
                }
            }

            protected virtual void OnEnterStageEffects()
            {
                return;
            }

            protected virtual void OnExitStageEffects()
            {
                return;
            }

            protected virtual void StartSuccessStageEffect(StateMachineClient sender, IEvent evt)
            {
            }
            /// <summary>
            /// Posts a failure effect event to the current stage, if there is one.
            /// </summary>
            protected virtual void StartFailStageEffect(StateMachineClient sender, IEvent evt)
            {
                PerformanceCareer career = Actor.Occupation as PerformanceCareer;
                ShowEventType showEvt = ShowEventType.kShowEffectFailure;

                if (career != null && career.StagePerformingOn != null)
                {
                    career.StagePerformingOn.PostEvent(showEvt);
                }
            }

            /// <summary>
            /// Runs setup, the fail rolls, the animation and the rewards in that order.
            /// </summary>
            protected override bool Run()
            {
                PerformanceCareer performance = Actor.OccupationAsPerformanceCareer;
                if (performance != null)
                {
                    // Outside both a show and a perform-for-tips session, the trick first routes
                    // to its own jig; a failed route ends it.
                    if (!performance.IsPerformingAShow)
                    {
                        if (!(Actor.CurrentInteraction is PerformerPerformForTips))
                        {
                            if (RouteToPerformanceJig() == false)
                            {
                                Actor.AddExitReason(ExitReason.RouteFailed);
                                Actor.PlayRouteFailure();
                                return false;
                            }
                        }
                    }
                }

                bool putIn = true;
                if (Actor.Service is PerformerBase)
                {
                    // Service performers always act at skill 10, which reads the last fail-table
                    // entry.
                    mAssociatedSkillLevel = 10;
                }
                else
                {
                    Actor.SkillManager.AddElement(performance.GetAssociatedSkill());
                    mAssociatedSkillLevel = Actor.SkillManager.GetSkillLevel(performance.GetAssociatedSkill());
                }

                if (Target is IShowController)
                {
                    // An actor already using the show controller is not put into its use list
                    // again, and StandardExit leaves it there.
                    if (Target.IsActorUsingMe(Actor))
                    {
                        putIn = false;
                    }
                }

                if (Actor.Service is PerformerBase)
                {
                    mIsDuringShow = false;
                }
                else
                {
                    // Meter changes apply only while a career stage is set.
                    mIsDuringShow = (performance != null) && (performance.StagePerformingOn != null);
                }

                StandardEntry(putIn);

                BeginCommodityUpdates();
                SetSkillModifier();

                mCurrentStateMachine = StateMachineClient.Acquire(Actor, JazzGraphName, AnimationPriority.kAPDefault);
                mCurrentStateMachine.SetActor("x", Actor);
                CreatePropActors();
                mCurrentStateMachine.EnterState("x", "Enter");
                if(UseJazzTrickNameParameter)
                {
                    mCurrentStateMachine.SetParameter("TrickName", mTrickType);
                }
                if(UseJazzSkillLevelParameter)
                {
                    mCurrentStateMachine.SetParameter("PerformerSkill", Actor.SkillManager.GetSkillLevelParameterForJazzGraph(SkillNames.PerformanceArtist));
                }
                OnEnterStageEffects();
                // The stage effect handlers are bound to the graph's script events 201 and 301.
                AddOneShotScriptEventHandler(201, StartSuccessStageEffect);
                AddOneShotScriptEventHandler(301, StartFailStageEffect);

                // roll to see if this trick is a success or a failure
                // only roll twice if we failed the first test
                if (FailThisTrick())
                {
                    // The rare roll happens only after a normal failure, and juggling knives or
                    // clubs never escalates to a rare failure. Rare success is tried only when no
                    // failure happened.
                    mFailedTrick = true;
                    if (RareFailThisTrick())
                    {
                        // No rare failure when juggling knives or clubs
                        if (((mTrickType == PerformanceTricks.JuggleKnives)
                            || (mTrickType == PerformanceTricks.JuggleClubs)) == false)
                        {
                            mRareFailedTrick = true;
                        }
                    }                    
                }
                else if(UseRareSuccess)
                {
                    mRareSuccessTrick = RandomUtil.RandomChance(kRareSuccessChance);
                }

                // The graph receives both fail flags so it can pick its branches.
                mCurrentStateMachine.SetParameter("IsFail", mFailedTrick);
                mCurrentStateMachine.SetParameter("IsRareFail", mRareFailedTrick);

                bool ran = true;
                // A looping trick either plays a failure and finishes with a penalty, or loops
                // until PerformLoop ends it. A one-shot trick runs RunOneShotAnimation.
                if (mIsLoopable)
                {
                    AnimateSim("PerformTrick");
                    if (mFailedTrick)
                    {
                        if (mRareFailedTrick)
                        {
                            AnimateSim("RareFailure");
                            AddBuffs(Actor);
                            Actor.AddExitReason(ExitReason.Finished);
                        }
                        else
                        {
                            AnimateSim("Fail");
                            AddBuffs(Actor);
                            Actor.AddExitReason(ExitReason.Finished);
                        }

                        if (mIsDuringShow)
                        {
                            PerformanceMeter.AddPerformanceProgress(Actor, -kTrickPenalty, mTrickType, Autonomous);
                        }
                    }
                    else
                    {
                        // CU needs to happen internally
                        ran = DoLoop(ExitReason.Default, PerformLoop, mCurrentStateMachine);
                        OnExitStageEffects();
                        AnimateSim("Exit");                        
                    }
                }
                else
                {
                    RunOneShotAnimation();
                }


                // The trick event reports success only when neither failure flag is set.
                EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, Actor, mTrickType, !mFailedTrick && !mRareFailedTrick));
                if (!mFailedTrick && !mRareFailedTrick)
                {
                    // Only magician and performance-artist careers gain XP here, with the tuned
                    // amount for success or for failure.
                    if (performance is MagicianCareer)
                    {
                        performance.UpdateXp(kXPforPerformingMagicianTricks);
                    }
                    if (performance is PerformanceArtistCareer)
                    {
                        performance.UpdateXp(kXPforPerformingPerformanceArtistTricks);
                    }
                }
                else
                {
                    if (performance is MagicianCareer)
                    {
                        performance.UpdateXp(kXPforFailingMagicianTricks);
                    }
                    if (performance is PerformanceArtistCareer)
                    {
                        performance.UpdateXp(kXPforFailingPerformanceArtistTricks);
                    }
                }

                // facilitate twirl cu
                EndCommodityUpdates(ran);

                StandardExit(putIn, putIn);
                return true;
            }
            /// <summary>
            /// Subclasses override this to route to a practice spot; the base keeps the current
            /// spot.
            /// </summary>
            protected virtual bool RouteToPerformanceJig()
            {
                return true;
            }
        }
        #region Singleton Interactions
        /// <summary>
        /// Performer side of a tips session. It sets up a jig, a tip jar and an optional boom box,
        /// loops random tricks, and raises the trick-finished and performance-finished events that
        /// watchers subscribe to. It grants XP on a timer and waits for late tips before reporting
        /// earnings.
        /// </summary>
        public class PerformerPerformForTips : Interaction<Sim, Sim>, IPersistPostLoad
        {
            /// <summary>
            /// The flag tells subscribers whether tipping is allowed at that moment. Cleanup raises
            /// both events with false.
            /// </summary>
            public delegate void PerformanceFinished(bool tippingIsAllowed);

            public event PerformanceFinished PerformanceFinishedEvent;
            public event PerformanceFinished PerformanceTrickFinishedEvent;
            /// <summary>
            /// Tick length of the XP alarm in Sim minutes; it also multiplies the per-minute reward
            /// rates.
            /// </summary>
            [Tunable, TunableComment("The rate in Sim minutes that career XP is awarded while Performing for Tips")]
            static float kXPAwardTimeStep = 5f;
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Set while performing, so Cleanup can undo StartPerforming if Run was cut short.
            /// </summary>
            private bool mStopShouldBeCalled = false;
            private InteractionInstance mCurrentTrickInstance;
            private List<PerformanceTricks> mTrickList;
            private SocialJigOnePerson mJig;
            private IPerformanceTips mTipJar;
            private IPerformanceTips mBoomBox;
            private VisualEffect mVfxHandleMusicSpeaker;
            private bool mPerforming;
            private AlarmHandle mXPGainAlarm;

            public bool IsPerforming()
            {
                return mPerforming;
            }

            /// <summary>
            /// Gives a tip to tip jar
            /// </summary>
            /// <param name="tipper">Sim to give the tip</param>
            /// <returns>false if the sim can't route for some reason. Possible not to get a tip if money was taken</returns>
            public bool GiveTip(Sim tipper)
            {
                // With no jar there is nothing to tip into.
                if (mTipJar == null)
                {
                    return false;
                }
                // The tipper routes to a half-circle facing out from the jar, at least 1.25 meters
                // away. Notify exit reasons no longer interrupt this route.
                Route route = tipper.CreateRoute();
                RouteDestinations.RadialRangeDestination radialOnTipJar = new RouteDestinations.RadialRangeDestination();
                radialOnTipJar.mCenterPoint = mTipJar.Position;
                radialOnTipJar.mConeVector = mTipJar.ForwardVector;
                radialOnTipJar.mFacingPreference = RouteOrientationPreference.YesPreferCurrentPlus180;
                radialOnTipJar.mfConeAngle = (float)Math.PI;
                radialOnTipJar.mfMinRadius = 1.25f; //We know that we are 2 meters away from the performer, so let's go for 75% of that
                radialOnTipJar.mfPreferredSpacing = 0.1f;
                radialOnTipJar.mTargetObject = mTipJar;
                route.AddDestination(radialOnTipJar);
                route.SetValidRooms(0, null);
                route.ExitReasonsInterrupt &= ~(int)ExitReason.ExitOnNotify;
                route.Plan();
                if (tipper.DoRoute(route))
                {
                    tipper.PlaySoloAnimation("a2o_guitar_tip_x", true);
                    PerformanceCareer career = Actor.OccupationAsPerformanceCareer;
                    // Example: level 4 at 10 per level gives 40, which randomizes to between 30
                    // and 50. A draw of 37.6 is truncated to 37, and adding one gives 38.
                    int newAmount = career.CareerLevel;
                    newAmount *= (career.Tuning.TipMoneyPerLevel);
                    newAmount = (int)(RandomUtil.GetDouble(newAmount * .75, newAmount * 1.25));
                    newAmount += 1; // always one more

                    bool isSelectable = tipper.IsSelectable;
                    // A selectable tipper pays from its own funds. An NPC tip adds money to the
                    // performer and counts toward the session total.
                    if (isSelectable)
                    {
                        tipper.ModifyFunds(-newAmount);
                    }
                    else
                    {
                        Target.ModifyFunds(newAmount);
                        career.MadeTips(newAmount, false);
                    }
                    Sims3.Gameplay.EventSystem.EventTracker.SendEvent(new Sims3.Gameplay.EventSystem.IncrementalEvent(Sims3.Gameplay.EventSystem.EventTypeId.kGotTips, Actor, null, newAmount));
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// On each loop pass, a fatigued performer has the buff re-added with a tips origin and
            /// finishes. Otherwise one random trick runs to completion, and listeners hear that
            /// tipping is allowed. The trick's exit reasons are then cleared unless an external
            /// cancel happened.
            /// </summary>
            public void LoopHandler(StateMachineClient smc, LoopData loopData)
            {
                if (Actor.BuffManager.HasElement(BuffNames.Fatigued))
                {
                    Actor.BuffManager.RemoveElement(BuffNames.Fatigued);
                    Actor.BuffManager.AddElement(BuffNames.Fatigued, Origin.FromPerformingForTips);
                    Actor.SoreBuffOrigin = Origin.FromPerformingForTips;
                    Actor.AddExitReason(ExitReason.Finished);
                }
                else
                {
                    PerformanceTricks trick = RandomUtil.GetRandomObjectFromList<PerformanceTricks>(mTrickList);
                    mCurrentTrickInstance = PerformanceCareer.GetInteractionFromTrickEnum(trick, Actor, Actor);
                    if (mCurrentTrickInstance != null)
                    {
                        mCurrentTrickInstance.RunInteraction();
                        if (PerformanceTrickFinishedEvent != null)
                        {
                            bool canBeTipped = true;
                            PerformanceTrickFinishedEvent(canBeTipped);
                        }
                        if (!Actor.HasExitReason(ExitReason.CancelExternal))
                        {
                            Actor.ClearExitReasons();
                        }
                        // Singer tricks may leave a script cancel reason that would end the
                        // session, so that reason is removed.
                        if (Actor.OccupationAsPerformanceCareer is SingerCareer
                            && Actor.HasExitReason(ExitReason.CanceledByScript))
                        {
                            // just reset this one
                            Actor.RemoveExitReason(ExitReason.CanceledByScript);
                        }
                    }
                }
            }

            /// <summary>
            /// Stops before any setup when there is no career or no tricks.
            /// </summary>
            protected override bool Run()
            {
                PerformanceCareer career = Actor.OccupationAsPerformanceCareer;
                if (career == null)
                {
                    return false;
                }
                mTrickList = career.GetPossibleTricksList();
                if (mTrickList == null || mTrickList.Count == 0)
                {
                    return false;
                }
                career.PerformForTipsInit();
                SocialJigOnePerson jig = null;
                // Each career routes to its own jig and slot. After a failed route the jig is kept
                // in mJig, so Cleanup destroys it.
                if (career.Guid == OccupationNames.SingerCareer)
                {
                    if (false == CareerRouteToPerformanceJig(out jig, Actor, "singer_playForTips_jig", SocialJigOnePerson.RoutingSlots.SimA))
                    {
                        mJig = jig;
                        Actor.PlayRouteFailure();
                        return false;
                    }
                }
                else if (career.Guid == OccupationNames.MagicianCareer)
                {
                    if (false == CareerRouteToPerformanceJig(out jig, Actor, "LevitateMagicianSoloForTipsJig", (Slot)824351308u))
                    {
                        mJig = jig;
                        Actor.PlayRouteFailure();
                        return false;
                    }
                }
                else if (career.Guid == OccupationNames.PerformanceArtistCareer)
                {
                    if (false == CareerRouteToPerformanceJig(out jig, Actor, "KitPerformerForTipsJig", (Slot)824351308u))
                    {
                        mJig = jig;
                        Actor.PlayRouteFailure();
                        return false;
                    }
                }
                mJig = jig;
                // Changes into the performing outfit only if the performer is not already wearing
                // it.
                if (Actor.CurrentOutfitCategory != OutfitCategories.CareerPerforming)
                {
                    Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork, OutfitCategories.CareerPerforming);
                }
                // The tip jar and boom box positions come from slots on the jig, so they are
                // created after routing.
                CreateAndPlaceTipsContainer();
                if (career.UsePerformForTipsBoomBox())
                {
                    CreateAndPlaceBoomBox();
                }
                bool ran = false;

                StandardEntry(false);
                // The XP alarm repeats every kXPAwardTimeStep minutes on the performer; Cleanup
                // removes it.
                mXPGainAlarm = Target.AddAlarmRepeating(kXPAwardTimeStep, TimeUnit.Minutes,
                            PerformForTipsXP, kXPAwardTimeStep, TimeUnit.Minutes, "Perform for Tips XP Alarm", AlarmType.AlwaysPersisted);
                StartPerforming();
                mPerforming = true;
                BeginCommodityUpdates();
                SetSkillModifier();
                ran = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopHandler), mCurrentStateMachine);
                mPerforming = false;
                StopPerforming();
                // Tipping is refused when the session ended for a tuned reason or a buff failure;
                // watchers learn this through the finished event.
                bool tippingAllowed = !Actor.HasExitReason(career.Tuning.ReasonsNotToAllowTips | ExitReason.BuffFailureState);
                if (PerformanceFinishedEvent != null)
                {
                    PerformanceFinishedEvent(tippingAllowed);
                }
                EndCommodityUpdates(ran);

                if (tippingAllowed)
                {
                    // Wait during the time in which tips are given
                    double endTimeWhenCanTip = SimClock.ElapsedTime(TimeUnit.Minutes) + career.Tuning.LongestTimeMinutesPerformerWaitsForTips;
                    // The performer waits up to the tuned time while any watcher is still
                    // subscribed. Each watcher unsubscribes in its cleanup, so the wait ends early
                    // once none remain.
                    while (PerformanceFinishedEvent != null && SimClock.ElapsedTime(TimeUnit.Minutes) < endTimeWhenCanTip)
                    {
                        Simulator.Sleep(30);
                    }
                }
                // A positive session total shows a summary notice and is reported as career pay.
                if (career.TipsCurrentGig > 0)
                {
                    string str = Localization.LocalizeString(Actor.IsFemale, "Gameplay/PerformanceCareers:TipsEarnedTNS", career.StageName, career.TipsCurrentGig);
                    Actor.ShowTNSIfSelectable(str, StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                    EventTracker.SendEvent(new GotPaidEvent(Actor, career.TipsCurrentGig, GotPaidEvent.PayType.kCareerNormalPay));
                }
                StandardExit(false);
                return true;
            }

            /// <summary>
            /// Removes the XP alarm, tells remaining listeners that tipping is over and drops them,
            /// and undoes StartPerforming if it is still active. It then destroys the jar, speaker
            /// effect, boom box and jig.
            /// </summary>
            public override void Cleanup()
            {
                Target.RemoveAlarm(mXPGainAlarm);

                bool stoppedEarly = false;
                if (PerformanceTrickFinishedEvent != null)
                {
                    PerformanceTrickFinishedEvent(stoppedEarly);
                    PerformanceTrickFinishedEvent = null;
                }
                if (PerformanceFinishedEvent != null)
                {
                    PerformanceFinishedEvent(stoppedEarly);
                    PerformanceFinishedEvent = null;
                }
                if (mStopShouldBeCalled)
                {
                    StopPerforming();
                }
                if (mTipJar != null)
                {
                    mTipJar.Destroy();
                    mTipJar = null;
                }
                if (mVfxHandleMusicSpeaker != null)
                {
                    mVfxHandleMusicSpeaker.Stop(VisualEffect.TransitionType.HardTransition);
                    mVfxHandleMusicSpeaker.Dispose();
                    mVfxHandleMusicSpeaker = null;
                }
                if (mBoomBox != null)
                {
                    mBoomBox.Destroy();
                    mBoomBox = null;
                }
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Adds the watch and give-tip interactions to the performer so other Sims can choose
            /// them.
            /// </summary>
            private void AddWhilePlayingInteractions()
            {
                Actor.AddInteraction(WatchPerformForTips.Singleton);
                Actor.AddInteraction(GiveTipToPerformer.Singleton);
            }

            public class Definition : SoloSimInteractionDefinition<PerformanceCareer.PerformerPerformForTips>
            {
                public string[] mMenuPath;
                public Definition()
                {
                    mMenuPath = new string[0];
                }
                public Definition(string[] menuPath)
                {
                    mMenuPath = menuPath;
                }

                /// <summary>
                /// Offers the entry under the career's own pie-menu label when the career allows
                /// tips.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    PerformanceCareer occ = actor.OccupationAsPerformanceCareer;
                    if (occ != null)
                    {
                        if (occ.CanPerformTips())
                        {
                            results.Add(new InteractionObjectPair(new Definition(new string[] { occ.LocalizedPieMenuLabel }), iop.Target));
                        }
                    }
                }

                /// <summary>
                /// Allowed outdoors or on a community lot, and only when not in a stage show.
                /// Fatigue greys it out with a tooltip.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    PerformanceCareer occ = a.OccupationAsPerformanceCareer;
                    if (occ != null)
                    {
                        if (occ.CanPerformTips())
                        {
                            if (!(occ.IsPerformingAShow) && (a.IsOutside || (a.LotCurrent.IsCommunityLot)))
                            {
                                if (a.BuffManager.HasElement(BuffNames.Fatigued))
                                {
                                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("Gameplay/PerformanceCareers:TooFatiguedToPerform");
                                    return false;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    return false;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return mMenuPath;
                }
            }

            #region Perform For Tips functions
            /// <summary>
            /// After a load in mid-session, the watcher interactions are put back on the performer.
            /// </summary>
            public void PersistPostLoad()
            {
                if (mPerforming)
                {
                    AddWhilePlayingInteractions();
                }
            }
            /// <summary>
            /// Registers the performer with the jar and boom box and starts the speaker effect. It
            /// marks the career as playing for tips and adds the watcher interactions and the watch
            /// broadcaster. Finally it sends the career's tips event.
            /// </summary>
            protected void StartPerforming()
            {
                if (mTipJar != null)
                {
                    mTipJar.AddToUseList(Actor);
                    mTipJar.SetPerformer(Actor);
                }
                if (mBoomBox != null)
                {
                    mBoomBox.AddToUseList(Actor);
                    mBoomBox.SetPerformer(Actor);
                    mVfxHandleMusicSpeaker = VisualEffect.Create("ep6jukeboxspeaker_main");
                    mVfxHandleMusicSpeaker.ParentTo(mBoomBox, (Slot)831137836u);
                    mVfxHandleMusicSpeaker.Start();

                }                
                mStopShouldBeCalled = true;
                PerformanceCareer career = Actor.OccupationAsPerformanceCareer;
                career.PlayingForTips = true;
                AddWhilePlayingInteractions();
                career.WatchBroadcaster = new ReactionBroadcaster(Target, career.WatchBroadcasterParams, WatchPerformForTips.Singleton);
                Sims3.Gameplay.EventSystem.EventTracker.SendEvent(career.PerformForTipsEventId, Actor);
            }

            /// <summary>
            /// Reverses StartPerforming and clears mStopShouldBeCalled, so Cleanup does not repeat
            /// it.
            /// </summary>
            protected void StopPerforming()
            {
                if (mTipJar != null)
                {
                    mTipJar.RemoveFromUseList(Actor);
                }
                if (mVfxHandleMusicSpeaker != null)
                {
                    mVfxHandleMusicSpeaker.Stop(VisualEffect.TransitionType.SoftTransition);
                }
                if (mBoomBox != null)
                {
                    mBoomBox.RemoveFromUseList(Actor);
                }
                PerformanceCareer career = Actor.OccupationAsPerformanceCareer;
                if (career != null)
                {
                    career.PlayingForTips = false;
                }
                CleanupBroadcasts();
                mStopShouldBeCalled = false;
            }

            /// <summary>
            /// Disposes the watch broadcaster and removes the watcher interactions from the
            /// performer.
            /// </summary>
            private void CleanupBroadcasts()
            {
                PerformanceCareer career = Actor.OccupationAsPerformanceCareer;
                if (career != null && career.WatchBroadcaster != null)
                {
                    career.WatchBroadcaster.Dispose();
                    career.WatchBroadcaster = null;
                }
                Actor.RemoveInteractionByType(PerformanceCareer.GiveTipToPerformer.Singleton);
                Actor.RemoveInteractionByType(PerformanceCareer.WatchPerformForTips.Singleton);
            }

            /// <summary>
            /// The jar is snapped to the floor at a jig slot and faded in. If creation fails,
            /// mTipJar stays null and GiveTip refuses.
            /// </summary>
            protected void CreateAndPlaceTipsContainer()
            {
                Vector3 v3_ptorpos = mJig.GetPositionOfSlot((Slot)(2820733094));
                Vector3 v3_vec = Actor.ForwardVector;
                v3_ptorpos = World.SnapToFloor(v3_ptorpos);
                mTipJar = (GlobalFunctions.CreateObject("PerformanceTipJar", v3_ptorpos, 1, v3_vec) as IPerformanceTips);
                if (mTipJar == null)
                {
                    return;
                }
                mTipJar.SetOpacity(0f, 0f);
                mTipJar.AddToWorld();
                mTipJar.FadeIn();
            }
            /// <summary>
            /// The speaker is placed at another jig slot without floor snapping and faded in.
            /// </summary>
            protected void CreateAndPlaceBoomBox()
            {
                Vector3 v3_ptorpos = mJig.GetPositionOfSlot((Slot)(2820733095));
                Vector3 v3_vec = Actor.ForwardVector;
                mBoomBox = (GlobalFunctions.CreateObject("StereoSpeakerAmp", ProductVersion.EP6, v3_ptorpos, 1, v3_vec, null, null) as IPerformanceTips);
                mBoomBox.SetOpacity(0f, 0f);
                mBoomBox.AddToWorld();
                mBoomBox.FadeIn();
            }
            protected virtual void SetSkillModifier()
            {
                if (!(Actor.IsPerformingAService))
                {
                    float skillChange = Actor.OccupationAsPerformanceCareer.GetSkillModifier();
                    AlterSkillUpdateMultiplier(Actor.OccupationAsPerformanceCareer.GetAssociatedCommodityKind(), skillChange);
                }
            }

            /// <summary>
            /// Alarm callback paying 1.25 career XP per tick with the defaults, plus 0.25 skill
            /// points unless the actor is a service performer.
            /// </summary>
            private void PerformForTipsXP()
            {
                PerformanceCareer career = Actor.OccupationAsPerformanceCareer;
                if (career != null)
                {
                    career.UpdateXp(career.Tuning.PerformForTipsXPEarnedPerMinute * kXPAwardTimeStep);
                    if (!(Actor.Service is PerformerBase))
                    {
                        Actor.SkillManager.AddSkillPoints(career.GetAssociatedSkill(), career.Tuning.PerformForTipsSkillAwardPerMinute * kXPAwardTimeStep);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Watcher side of a tips session. It routes near the performer, listens for trick and
        /// finish events, reacts after each trick, and may tip when a trick ends or the performance
        /// finishes.
        /// </summary>
        public class WatchPerformForTips : Interaction<Sim, Sim>, IWatchPerformForTipsInteraction
        {
            /// <summary>
            /// Tipping state: NoTip until a roll or the player's give-tip sets WillTip, then
            /// HasTipped once a tip succeeds.
            /// </summary>
            private enum Tipping
            { 
                NoTip,
                WillTip,
                HasTipped,
                ShouldNotTip
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private float mGoalTimeToTestTip = 0;
            private Tipping mTippingStatus = Tipping.NoTip;
            private float mTipChancePerCheck;
            private bool mItsAGoodTimeToTip = true;
            private AlarmHandle mFriendGainAlarm;


            /// <summary>
            /// Fails unless the target has a performance career, is playing for tips, and is
            /// running the performer loop, which must still be performing.
            /// </summary>
            protected override bool Run()
            {
                PerformanceCareer career = Target.OccupationAsPerformanceCareer;
                if (career == null)
                {
                    return false;
                }
                if (!RouteToWatch())
                {
                    return false;
                }
                if (!(career.PlayingForTips))
                {
                    return false;
                }
                PerformerPerformForTips performFroTips = Target.CurrentInteraction as PerformerPerformForTips;
                if (performFroTips == null)
                {
                    return false;
                }

                LowerPriority();
                if (performFroTips.IsPerforming())
                {
                    AddEventListeners();
                }
                else
                {
                    return false;
                }

                bool ran = false;

                StandardEntry(false);
                BeginCommodityUpdates();
                EnterStateMachine("GenericWatch", "Enter", "x");
                AnimateSim("NeutralWatchLoop");

                mFriendGainAlarm = Target.AddAlarmRepeating(career.Tuning.MinutesForLikingGain, TimeUnit.Minutes,
                    GainFriendly, career.Tuning.MinutesForLikingGain, TimeUnit.Minutes, "Friendship Gain for Watch Perform for Tips", AlarmType.AlwaysPersisted);

                // Per-check tip chance from career level and the watcher's traits. Level 6 gives
                // 0.1, and an Evil watcher halves it to 0.05.
                mTipChancePerCheck = career.Tuning.ChanceOfTipPerCareerLevel[career.CareerLevel];
                foreach (TraitNames trait in career.Tuning.TraitsLessLikelyToTip)
                {
                    if (Actor.TraitManager.HasElement(trait))
                    {
                        mTipChancePerCheck *= career.Tuning.LessLikelyToTipMultiplier;
                    }
                }

                foreach (TraitNames trait in career.Tuning.TraitsMoreLikelyToTip)
                {
                    if (Actor.TraitManager.HasElement(trait))
                    {
                        mTipChancePerCheck *= career.Tuning.MoreLikelyToTipMultiplier;
                    }
                }
                // Reactions and tipping wait for the first trick-finished event.
                mShouldReactNow = false;
                mItsAGoodTimeToTip = false;
                mGoalTimeToTestTip = career.Tuning.TimePerTipTest;
                ran = DoLoop(ExitReason.Default, new InsideLoopFunction(WatchLoop), mCurrentStateMachine);
                // A watcher still set to tip when the loop ends tries once more.
                if (mTippingStatus == Tipping.WillTip)
                {
                    AttemptToGiveATip();
                }
                AnimateSim("Exit");
                EndCommodityUpdates(ran);
                StandardExit(false);
                return ran;
            }

            public override void Cleanup()
            {
                Target.RemoveAlarm(mFriendGainAlarm);
                RemoveEventListeners();
                base.Cleanup();
            }

            /// <summary>
            /// Routes into a cone in front of the performer at the tuned radii, inside the
            /// performer's room. If planning fails, it retries with a plain radial range around the
            /// performer in that room.
            /// </summary>
            public bool RouteToWatch()
            {
                PerformanceCareer career = Target.OccupationAsPerformanceCareer;
                RouteDestinations.RadialRangeDestination radialBeside = new RouteDestinations.RadialRangeDestination();
                radialBeside.mTargetObject = Target;                   
                radialBeside.mCenterPoint = Target.Position;
                radialBeside.mConeVector = Target.ForwardVector;
                radialBeside.mfConeAngle = career.Tuning.PerformForTipsConeAngleToWatch;
                radialBeside.mfMinRadius = career.Tuning.PerformForTipsMinRadiusToWatch;
                radialBeside.mfMaxRadius = career.Tuning.PerformForTipsMaxRadiusToWatch;
                radialBeside.mfPreferredRadius = career.Tuning.PerformForTipsPreferredRadiusToWatch;
                radialBeside.mFacingPreference = RouteOrientationPreference.YesPreferCurrentPlus180;
                radialBeside.ScoreFunctionWeights[2] = 1f;

                Route route;
                route = Actor.CreateRoute();
                route.AddDestination(radialBeside);
                route.SetValidRooms(Target.LotCurrent.LotId, new int[1] { Target.RoomId });
                route.SetOption(Route.RouteOption.Unknown, true);
                route.SetOption(Route.RouteOption.PrefersRouteHere, true);
                RoutePlanResult result = route.Plan();

                // Plan another route if we couldn't find one
                if (result.Succeeded() == false)
                {
                    route = Actor.CreateRoute();
                    route.PlanToPointRadialRange(Target.Position, career.Tuning.PerformForTipsMinRadiusToWatch, career.Tuning.PerformForTipsMaxRadiusToWatch, RouteDistancePreference.PreferNearest, RouteOrientationPreference.YesPreferCurrentPlus180,
                        Target.LotCurrent.LotId, new int[1] { Target.RoomId });
                    result = route.Plan();
                }

                if (result.Succeeded() && Actor.DoRoute(route))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Subscribes to the performer's current interaction; RemoveEventListeners unsubscribes
            /// with delegates that compare equal.
            /// </summary>
            private void AddEventListeners()
            {
                PerformerPerformForTips performerPerformForTipsInteraction = Target.CurrentInteraction as PerformerPerformForTips;
                if (performerPerformForTipsInteraction != null)
                {
                    performerPerformForTipsInteraction.PerformanceFinishedEvent += new PerformerPerformForTips.PerformanceFinished(PerformerDone);
                    performerPerformForTipsInteraction.PerformanceTrickFinishedEvent += new PerformerPerformForTips.PerformanceFinished(PerformerFinishedTrick);
                }
            }
            private void RemoveEventListeners()
            {
                PerformerPerformForTips performerPerformForTipsInteraction = Target.CurrentInteraction as PerformerPerformForTips;
                if (performerPerformForTipsInteraction != null)
                {
                    performerPerformForTipsInteraction.PerformanceFinishedEvent -= new PerformerPerformForTips.PerformanceFinished(PerformerDone);
                    performerPerformForTipsInteraction.PerformanceTrickFinishedEvent -= new PerformerPerformForTips.PerformanceFinished(PerformerFinishedTrick);
                }
            }

            /// <summary>
            /// Alarm callback that raises the watcher's liking for the performer.
            /// </summary>
            private void GainFriendly()
            {
                Relationship rel = Relationship.Get(Actor, Target, true);
                PerformanceCareer career = Target.OccupationAsPerformanceCareer;
                rel.LTR.UpdateLiking(career.Tuning.LikingIncreaseForWatchPlaying);
            }

            private bool mShouldReactNow = false;
            /// <summary>
            /// Schedules a reaction and records whether tipping is allowed, for WatchLoop to act
            /// on.
            /// </summary>
            private void PerformerFinishedTrick(bool tippingIsAllowed)
            {
                mShouldReactNow = true;
                mItsAGoodTimeToTip = tippingIsAllowed;
            }

            /// <summary>
            /// The end of the performance finishes the watcher. If tipping is still allowed, the
            /// end of Run may tip.
            /// </summary>
            private void PerformerDone(bool tippingIsAllowed)
            {
                Actor.AddExitReason(ExitReason.Finished);
                mItsAGoodTimeToTip = tippingIsAllowed;
            }

            /// <summary>
            /// Picks boo or laugh for a negative reaction, otherwise cheer or clap, each at half
            /// odds. A negative relationship with an Insane performer gives a 0.1 × 2 × 1.5 = 0.3
            /// chance of the negative pair.
            /// </summary>
            protected void ReactToPerformance()
            {
                PerformanceCareer career = Target.OccupationAsPerformanceCareer;
                float chanceOfNegativeReaction = career.Tuning.BaseChanceOfNegativeReaction;

                Relationship rel = Relationship.Get(Actor, Target, true);
                // work out negative emotions
                if (!rel.LTR.IsPositive)
                {
                    chanceOfNegativeReaction *= career.Tuning.ReactionMultiplierForNegativeLTR;
                }
                if (Target.HasTrait(TraitNames.Inappropriate) || Target.HasTrait(TraitNames.Insane))
                {
                    chanceOfNegativeReaction *= career.Tuning.ReactionMultiplierForInnapropriateness;
                }
                if (RandomUtil.RandomChance01(chanceOfNegativeReaction))
                {
                    if (RandomUtil.CoinFlip())
                    {
                        AnimateSim("Boo");
                    }
                    else
                    {
                        AnimateSim("Laugh");
                    }

                }
                else
                {
                    if (RandomUtil.CoinFlip())
                    {
                        AnimateSim("Cheer");
                    }
                    else
                    {
                        AnimateSim("Clap");
                    }
                }
            }

            /// <summary>
            /// Clears a pending Finished reason while GiveTip routes and restores it afterward, so
            /// the watcher still ends.
            /// </summary>
            protected void AttemptToGiveATip()
            {
                PerformerPerformForTips performFroTips = Target.CurrentInteraction as PerformerPerformForTips;
                if (performFroTips == null)
                {
                    return;
                }
                bool hadExitReason = false;
                if (Actor.HasExitReason(ExitReason.Finished))
                {
                    hadExitReason = true;
                    Actor.ClearExitReasons();
                }

                bool tipped = performFroTips.GiveTip(Actor);
                if (tipped)
                {
                    mTippingStatus = Tipping.HasTipped;
                }
                if (hadExitReason)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Returns to the spot the watcher stood on. If that point cannot be planned, it runs
            /// RouteToWatch again and finishes the watcher if that fails too.
            /// </summary>
            protected void RouteBackToViewingPosition(Vector3 oldPos)
            {
                Route route = Actor.CreateRoute();
                if (route.PlanToPoint(oldPos).Succeeded())
                {
                    Actor.DoRoute(route);
                    Actor.RouteTurnToFace(Target.Position);
                }
                else
                {
                    bool routedBack = RouteToWatch();
                    if (routedBack == false)
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                    return;
                }
                return;
            }

            /// <summary>
            /// An undecided NPC watcher rolls its tip chance every TimePerTipTest minutes of loop
            /// time, and a pending reaction plays. When a trick end allows tipping, a watcher set
            /// to tip does so and walks back to its spot.
            /// </summary>
            protected void WatchLoop(StateMachineClient smc, LoopData ld)
            {
                PerformanceCareer career = Target.OccupationAsPerformanceCareer;
                int loopTime = (int)ld.mLifeTime;
                if (Actor.IsNPC && mTippingStatus == Tipping.NoTip &&
                    loopTime > mGoalTimeToTestTip)
                {
                    if (RandomUtil.RandomChance01(mTipChancePerCheck))
                    {
                        mTippingStatus = Tipping.WillTip;
                    }
                    mGoalTimeToTestTip = loopTime + career.Tuning.TimePerTipTest;
                }
                if (mShouldReactNow)
                {
                    ReactToPerformance();
                    mShouldReactNow = false;
                }
                if (mItsAGoodTimeToTip)
                {
                    if (mTippingStatus == Tipping.WillTip)
                    {
                        Vector3 oldViewingPos = Actor.Position;
                        AttemptToGiveATip();
                        RouteBackToViewingPosition(oldViewingPos);
                    }
                    mItsAGoodTimeToTip = false;
                }
            }

            /// <summary>
            /// Player tip option: available only while the performer plays for tips, the performer
            /// is an NPC, and this watcher has not decided yet.
            /// </summary>
            public bool CanSelectableSimTip()
            {
                PerformanceCareer career = Target.OccupationAsPerformanceCareer;
                if (career.PlayingForTips && mTippingStatus == Tipping.NoTip 
                    && Target.IsNPC)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Player request that marks the watcher to tip at the next allowed moment.
            /// </summary>
            public void MakeSimTip()
            {
                if (mTippingStatus == Tipping.NoTip)
                {
                    mTippingStatus = Tipping.WillTip;
                }
            }

            public class Definition : InteractionDefinition<Sim, Sim, WatchPerformForTips>
            {
                /// <summary>
                /// Blocks watching oneself, watching an enemy, watching while carrying a child, and
                /// performers who are not playing for tips.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a == target)
                    {
                        return false;
                    }
                    Relationship rel = Relationship.Get(a, target, false);
                    if (rel != null && rel.LTR.CurrentLTR == LongTermRelationshipTypes.Enemy)
                    {
                        return false;
                    }
                    if (a.CarryingChildPosture != null)
                    {
                        return false;
                    }
                    PerformanceCareer job = target.OccupationAsPerformanceCareer;
                    if (job == null)
                    {
                        return false;
                    }
                    if (!(job.PlayingForTips))
                    {
                        return false;
                    }
                    return true;
                }

                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return Localization.LocalizeString("Gameplay/PerformanceCareers:Watch");
                }
            }
        }

        /// <summary>
        /// Immediate interaction that takes the actor's head visible interaction and, if it is a
        /// tips watcher that may tip, marks it to tip.
        /// </summary>
        public class GiveTipToPerformer : ImmediateInteraction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            #region Definitions
            public class Definition : ImmediateInteractionDefinition<Sim, Sim, GiveTipToPerformer>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Sims3.Gameplay.Interactions.InteractionInstance watchingInteraction;
                    a.InteractionQueue.GetNumAndHeadVisibleInteraction(out watchingInteraction);
                    IWatchPerformForTipsInteraction performWatch = watchingInteraction as IWatchPerformForTipsInteraction;
                    return (performWatch != null && performWatch.CanSelectableSimTip());
                }

                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return Localization.LocalizeString("Gameplay/PerformanceCareers:GiveTipToPerformer");
                }
            }
            #endregion 

            protected override bool Run()
            {
                Sims3.Gameplay.Interactions.InteractionInstance watchingInteraction;
                Actor.InteractionQueue.GetNumAndHeadVisibleInteraction(out watchingInteraction);
                IWatchPerformForTipsInteraction performWatch = watchingInteraction as IWatchPerformForTipsInteraction;
                if (performWatch != null)
                {
                    performWatch.MakeSimTip();
                }
                return true;
            }
        }
        #endregion
    }
}
