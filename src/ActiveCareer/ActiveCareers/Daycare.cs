/*
 * Runs the daycare active career, in which the owner sim looks after toddlers and, from a set
 * career level, afterschool children brought in by parents from other households. Persisted alarms
 * on the owner sim drive each day: a pre-start alarm fills empty slots and starts a
 * DaycareWorkdaySituation that summons the children, later alarms end the day, and the situation's
 * exit callback scores each child and pays experience and money. Lost customers, missed
 * appointments and suspensions feed a counter that can revoke the license and fire the owner.
 * Weekend bookings come from phone calls rolled on the last workday. Nested classes hold tuning
 * data, daycare interactions, the map tag and debug menu entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    /// <summary>
    /// Career object for one daycare owner. Its child managers, keyed by SimDescriptionId, are the
    /// current customers. mDaycareSituation is non-null only while a day runs, and most schedule
    /// handlers test it before acting.
    /// </summary>
    public class Daycare : ActiveCareer
    {
        private const string sLocalizationKey = "Gameplay/ActiveCareers/Daycare";

        /// <summary>
        /// Icon name that DaycareMapTag.IconKey turns into a PNG key, only while a daycare
        /// situation exists for the owner.
        /// </summary>
        public const string kDaycareActiveCareerMapTagIcon = "hud_mt_i_daycare";
        public const float kDaycareBabysitterCreationTimeDelay = 0.5f;
        public const int kSuperNannyLevel = 5;
        /// <summary>
        /// Active topic put on the owner by SetupDaycareOwner and taken off by CleanupDaycareOwner,
        /// so it lasts as long as the job rather than one day.
        /// </summary>
        private const string kDayCareActiveTopic = "Day Care Topic";
        /// <summary>
        /// Work-hour topic added in OnJobStartTime and removed by the end-of-day one-shot, so it
        /// only marks the hours of a running day.
        /// </summary>
        internal const string kDayCareWorHoursActiveTopic = "Day Care Work Hour Topic";
        /// <summary>
        /// Used by GetMotiveDecayUpdate as an energy gain per hour for toddlers, scaled by the
        /// hours passed: 0.25 hours gives 2500.
        /// </summary>
        private const float kToddlerEnergyAddPerHour = 10000f;
        /// <summary>
        /// Root submenu label shared by every debug interaction below, so they are grouped under
        /// one entry.
        /// </summary>
        private const string kDaycareDebugInteractionPath = "Daycare ...";

        /// <summary>
        /// One entry per LevelData row, in row order, so row 1 is level 1. GetCurrentLevelData
        /// indexes it and ParseStaticData uses its count to size the money arrays.
        /// </summary>
        public static List<DaycareLevelStaticData> sLevelData = null;

        /// <summary>
        /// Per-commodity motive tuning for toddlers. Stays null unless ParseStaticData finds the
        /// MotiveValuesToddler table.
        /// </summary>
        public static Dictionary<CommodityKind, DaycareMotiveStaticData> sMotiveDataToddler = null;
        public static Dictionary<CommodityKind, DaycareMotiveStaticData> sMotiveDataAfterschoolChild = null;

        /// <summary>
        /// Overall rating tuning keyed by Rating. GetExperience and GetMoney look up the rating
        /// that RatingTuning.GetRating derived from a child's total score.
        /// </summary>
        public static Dictionary<Rating, RatingTuning<OverallRatingData>> sOverallRatingData = null;
        /// <summary>
        /// Maps the owner's liking for a child to an experience multiplier used in GetExperience.
        /// </summary>
        public static Dictionary<Rating, RatingTuning<float>> sLTRRatingData = null;

        /// <summary>
        /// AddAlarms and GetHoursTillWork add a further half hour to this value. With the default
        /// 0.5 the pre-start alarm fires one hour before StartTime.
        /// </summary>
        [TunableComment("The time before the regular work day start hour that parent's are triggered to start routing to the daycare with their kids (only applies to toddlers).")]
        [Tunable]
        public static readonly float kTimeBeforeRegularWorkDayStartHours = 0.5f;

        /// <summary>
        /// The workday and weekend pre-end alarms fire at FinishTime minus this value, and those
        /// handlers end the day, so the day closes this early.
        /// </summary>
        [Tunable, TunableComment("The time before the regular work day end hour that parent's are triggered to start routing to the daycare to pick up kids and also the time children will leave.")]
        public static readonly float kTimeBeforeRegularWorkDayEndHours = 0.5f;

        [TunableComment("The initial ltr when first meeting the daycare toddler.  If the owner already knew the toddler prior to daycare and had a higher relationship than this value then we keep that instead.  But if it was lower we use this.")]
        [Tunable]
        public static readonly float kInitialLtrToddler = 5.0f;

        [Tunable, TunableComment("The initial ltr when first meeting the daycare child.  If the owner already knew the child prior to daycare and had a higher relationship than this value then we keep that instead.  But if it was lower we use this.")]
        public static readonly float kInitialLtrChild = 5.0f;

        #region Scoring Special

        [Tunable, TunableComment("The rating level at or below which we display the motive in the lowest motive tooltip.  If no motives are at or below this then the tooltip displays a 'doing great' message.  The ratings colors are in the daycare tuning spreadsheet.")]
        public static readonly Rating kTooltipMotiveDisplayRatingAtOrBelow = Rating.Neutral;
        #endregion Scoring Special

        #region Motive Accidents

        [TunableComment("The chance from 0 - 100.0f of one bad (low) motive chosen at random when a toddler starts daycare")]
        [Tunable]
        public static readonly float kDaycareChildChanceBadMotive = 25.0f;

        [Tunable, TunableComment("The chance from 0 - 100.0f of one bad (low) motive chosen at random when an afterschool child starts daycare")]
        public static readonly float kDaycareAfterschoolChildChanceBadMotive = 0.0f;
        #endregion Motive Accidents

        #region Score record, bad ratings, and day suspension tuning.

        [Tunable]
        [TunableComment("The number of days that we track daily scores for a child, used to calculate parent withdrawing child if there are too many bad ratings (tuned by kNumBadRatingsToFail).")]
        public static readonly int kNumScoringRecordsHistory = 4;

        [Tunable, TunableComment("The number of bad ratings until a parent withdraws their child in a timeframe of (kNumScoringRecordsHistory days).  When the child is withdrawn their slot goes on cooldown of kDaycareLostCustomerCooldownDays before they are replaced.  If all children are lost the daycare is suspended.")]
        public static readonly int kNumBadRatingsToFail = 2;

        /// <summary>
        /// IncrementCustomerLost adds one list entry with this value. UpdateDaycareChildren
        /// decrements it at each workday start and drops it once it is zero, so with 2 the entry
        /// goes 2, 1, 0 and is removed on the third pass.
        /// </summary>
        [TunableComment("The number of days until a daycare customer is replaced if the child is lost due to bad care scores")]
        [Tunable]
        public static readonly uint kDaycareLostCustomerCooldownDays = 2;
        #endregion Score record, bad ratings, and day suspension tuning.

        #region Child neglect timeout

        [Tunable, TunableComment("The number of minutes until a daycare customer gives up on a dropoff and leaves angrily")]
        public static readonly uint kParentDropOffGiveupTimeMinutes = 120;

        [Tunable]
        [TunableComment("The number of minutes without interaction until a daycare child is considered neglected and is withdrawn from the daycare")]
        public static readonly uint kChildNeglectTimeMinutes = 120;

        [TunableComment("The number of meters outside of which a daycare child is considered neglected (if any adult sim in the daycare household is in this radius then the child is considered cared for)")]
        [Tunable]
        public static readonly uint kChildNeglectRadiusMeters = 12;
        #endregion Child neglect timeout

        #region Motive accidents

        [Tunable, TunableComment("How often the motive accident chance (kMotiveAccidentChance) is evaluated in minutes.")]
        public static readonly uint kMotiveAccidentEvaluationFrequencyMinutes = 60;

        [TunableComment("The probability that a motive accident will occur (from 0 - 100.0).")]
        [Tunable]
        public static readonly float kMotiveAccidentChance = 10.0f;

        [Tunable, TunableComment("The max number of motive accidents that can occur in one daycare day.")]
        public static readonly int kNumMotiveAccidentsMax = 5;
        #endregion Motive accidents

        #region Sim Missed Appointment Tuning

        /// <summary>
        /// Caps the missed appointment list in StartDaycareDay and also sets the list's initial
        /// capacity.
        /// </summary>
        [Tunable]
        [TunableComment("The number of days that we track missed appointments scores, used to calculate parent withdrawing child if there are too many missed appointments in these many days (tuned by kNumBadRatingsToFail).")]
        public static readonly int kNumMissedAppointmentsRecordsHistory = 4;
        #endregion Sim Missed Appointment Tuning

        #region Daycare retirement from suspensions

        /// <summary>
        /// OnMissedAppointment compares the sum over all kept days against this value, so misses
        /// across several days add up.
        /// </summary>
        [Tunable, TunableComment("The number of missed appointments until the daycare is suspended in a timeframe of (kNumMissedAppointmentsRecordsHistory days).")]
        public static readonly int kNumMissedAppointmentsToFail = 6;

        /// <summary>
        /// Checked after mSuspensions is incremented. With 3, the third suspension fires the owner
        /// and stamps the revocation time.
        /// </summary>
        [TunableComment("The number of times a sim's daycare license can be suspended before it is revoked and the sim becomes unemployed.")]
        [Tunable]
        public static readonly int kMaxSuspensionsUntilLicenseRevoked = 3;

        /// <summary>
        /// OnRejoiningQuitCareer lets the sim rejoin only when the elapsed days since revocation
        /// are strictly greater than this value.
        /// </summary>
        [Tunable, TunableComment("The number of days after a sim's daycare license is revoked that they can take the daycare career again.")]
        public static readonly int kLicenseRevokedCooldownDays = 3;
        #endregion Daycare retirement from suspensions

        #region Sim Penalty Class Tuning

        [TunableComment("The cost in Simoleans of attending a penalty class at city hall to remove a day care suspension.")]
        [Tunable]
        public static readonly int kPenaltyClassCostSimoleans = 100;

        [Tunable, TunableComment("The length in minutes of a penalty class at city hall to remove a day care suspension.")]
        public static readonly int kPenaltyClassTimeMinutes = 120;
        #endregion Sim Penalty Class Tuning

        #region Late Parents
        [TunableComment("The chance from 0.0 - 100.0f per daycare child of a late parent at end of day pickups.")]
        [Tunable]
        public static readonly float kDaycareChildChanceLateParent = 10.0f;

        [Tunable]
        [TunableComment("The minimum number of hours that a late parent will be late for end of day pickup of their child.")]
        public static readonly float kDaycareChildLateParentTimeMinHours = 1.0f;

        [Tunable, TunableComment("The maximum number of hours that a late parent will be late for end of day pickup of their child.")]
        public static readonly float kDaycareChildLateParentTimeMaxHours = 3.0f;

        [TunableComment("The minimum simolean reward for a toddler with a late parent pickup.")]
        [Tunable]
        public static readonly int kLateParentRewardSimoleansMin = 25;

        [Tunable, TunableComment("The maximum simolean reward for a toddler with a late parent pickup.")]
        public static readonly int kLateParentRewardSimoleansMax = 100;

        /// <summary>
        /// GetExperience adds (this - 1) times the base experience for a late-parent child, so 1.5
        /// adds half the base.
        /// </summary>
        [TunableComment("The experience bonus multiplier for a toddler with a late parent pickup.")]
        [Tunable]
        public static readonly float kLateParentExperienceMultiplier = 1.5f;
        #endregion Late Parents

        #region Weekend Daycare

        /// <summary>
        /// EvaluateWeekendDaycareChance tests Level with &gt;=, so weekend calls are rolled from
        /// this level on.
        /// </summary>
        [TunableComment("The level after which the daycare starts having weekend daycare calls.")]
        [Tunable]
        private static readonly int kCareerLevelForWeekendDaycare = 3;

        /// <summary>
        /// RandomUtil.RandomChance reads this on a 0 to 100 scale. It is rolled once per current
        /// child manager on the last workday.
        /// </summary>
        [TunableComment("The chance from 0.0 - 100.0f that a particular daycare customer will offer a weekend daycare chance for Saturday or Sunday for a given week.  The number of total customers that can do this is capped by a value in the daycare tuning spreadsheet per each career level (MaxWeekendDaycareChildren in LevelData).")]
        [Tunable]
        private static readonly float kWeekendDaycareChance = 10.0f;

        /// <summary>
        /// Upper bound of the random hour a weekend call rings. The lower bound is one hour after
        /// FinishTime.
        /// </summary>
        [Tunable, TunableComment("The cutoff hour that a daycare customer will call about a weekend daycare chance.  The calls will come in between the finish work hour for daycare and this tunable value on the night before the weekend day on which the customer will bring in their child.")]
        private static readonly float kWeekendDaycareCallCutoffHour = 21.0f;

        /// <summary>
        /// Added to experience on Saturday or Sunday as (this - 1) times the base, like the other
        /// multipliers.
        /// </summary>
        [TunableComment("The experience bonus multiplier for a weekend daycare.")]
        [Tunable]
        private static readonly float kWeekendDaycareExperienceMultiplier = 1.25f;

        /// <summary>
        /// On Saturday or Sunday GetMoney multiplies the pay by this and rounds, so 40 becomes 50
        /// at 1.25.
        /// </summary>
        [Tunable]
        [TunableComment("The pay multiplier for a weekend daycare.")]
        private static readonly float kWeekendPayMultiplier = 1.25f;

        /// <summary>
        /// Liking delta applied to the parent-owner relationship when the player accepts the
        /// weekend offer.
        /// </summary>
        [TunableComment("The ltr delta with a child's parent from accepting a weekend daycare opportunity.")]
        [Tunable]
        private static readonly float kLtrGainFromWeekendOpportunityAccept = 10.0f;

        /// <summary>
        /// Liking delta applied to the parent-owner relationship when the offer is declined,
        /// including a missed call whose dialog is then declined.
        /// </summary>
        [Tunable, TunableComment("The ltr delta with a child's parent from rejecting a weekend daycare opportunity.")]
        private static readonly float kLtrGainFromWeekendOpportunityReject = -10.0f;
        #endregion Weekend Daycare

        #region Afterschool Children

        /// <summary>
        /// IsValidDaycareSim and GetCreationCounts compare Level to this, and
        /// ParentWithdrawChildIfAgedUpToIneligible uses it to decide whether a toddler turning into
        /// a child may stay.
        /// </summary>
        [Tunable]
        [TunableComment("The level after which the daycare can take care of afterschool children in addition to toddlers.")]
        private static readonly int kCareerLevelForAfterschoolChildren = 4;

        /// <summary>
        /// Rolled per remaining open slot in GetCreationCounts once afterschool children are
        /// allowed.
        /// </summary>
        [TunableComment("The chance that a new customer will be an afterschool child instead of a toddler after kCareerLevelForAfterschoolChildren has been reached.")]
        [Tunable]
        private static readonly float kDaycareAfterschoolChildChance = 50.0f;

        /// <summary>
        /// Applied only to sims from the household that UpdateDaycareChildren generates, not to
        /// children pulled from existing households.
        /// </summary>
        [Tunable, TunableComment("The max starting age in sim days for a toddler or child created by the daycare.  A random value is chosen between zero and this number.  For example, if a toddler ages up in 5 days and you set this to 2 days then they will age up in 3 to 5 days.")]
        private static readonly float kMaxStartingAgeInSimDays = 2.0f;

        [Tunable]
        [TunableComment("The starting completion percentage complete for homework for children in a daycare.")]
        public static readonly float kHomeworkStartingPercentageNormal = 50.0f;

        [Tunable]
        [TunableComment("The starting completion percentage complete for a problem child in a daycare.")]
        public static readonly float kHomeworkStartingPercentageProblemChild = 50.0f;

        [Tunable]
        [TunableComment("The bonus score for an afterschool child having finished his homework at your daycare.")]
        public static readonly int kBonusForFinishingAfterschoolHomework = 5;
        #endregion Afterschool Children

        #region Problem Child

        /// <summary>
        /// At this level and above, a newly added child who is not a valid toddler becomes the
        /// problem child if no problem child exists yet.
        /// </summary>
        [Tunable, TunableComment("The level after which the daycare starts getting a problem child.")]
        private static readonly int kCareerLevelForProblemChild = 5;

        /// <summary>
        /// GetMotiveDecayUpdate multiplies this by the hours passed for the problem child's fun, so
        /// two hours gives -10.
        /// </summary>
        [TunableComment("The extra fun motive decay for problem child per hour.")]
        [Tunable]
        public static readonly float kExtraFunMotiveDecayPerHourForProblemChild = -5.0f;

        /// <summary>
        /// OnTalkAboutProblems adds a random score between this and the max value to the problem
        /// child's progress.
        /// </summary>
        [Tunable, TunableComment("The min number of points you get after doing 'talk about problems' interaction with problem child (random value awarded between min an max).")]
        public static readonly float kTalkAboutProblemsScoreForProblemChildMin = 5.0f;

        [Tunable]
        [TunableComment("The max number of points you get after doing 'talk about problems' interaction with problem child (random value awarded between min an max).")]
        public static readonly float kTalkAboutProblemsScoreForProblemChildMax = 10.0f;

        /// <summary>
        /// Added to the problem child's progress at day end when the day's rating is Good.
        /// </summary>
        [Tunable]
        [TunableComment("The min number of points you get after doing 'talk about problems' interaction with problem child (random value awarded between min an max).")]
        public static readonly float kGoodRatingProblemChildScore = 10.0f;

        /// <summary>
        /// Added to the problem child's progress at day end when the day's rating is Great.
        /// </summary>
        [TunableComment("The min number of points you get after doing 'talk about problems' interaction with problem child (random value awarded between min an max).")]
        [Tunable]
        public static readonly float kGreatRatingProblemChildScore = 15.0f;

        [Tunable]
        [TunableComment("The amount of simoleans the daycare owner gets for rehabilitating a problem child (granted when he arrives the next day).")]
        public static readonly int kProblemChildVictoryBonusSimoleans = 1000;

        [TunableComment("Description:  sting for victory TNS (problem child)")]
        [Tunable]
        public static string kStingVictory = "sting_daycare_victory";

        /// <summary>
        /// Sting played with the suspension and license-revoked notices in TriggerSuspension.
        /// </summary>
        [Tunable, TunableComment("Description:  sting for suspended TNS")]
        public static string kStingSuspended = "sting_daycare_badb";

        [Tunable]
        [TunableComment("Description:  sting for parent withdrawing child due to too many bad ratings TNS")]
        public static string kStingParentWithdrewChild = "sting_daycare_bada";

        /// <summary>
        /// Compared with &gt;= against the child's liking for the owner to choose the warmer age-up
        /// farewell message.
        /// </summary>
        [Tunable, TunableComment("The relationship level over which the daycare owner is considered having a great relationship with the child for the purposes of flavor text displayed when a child ages up and leaves the daycare.")]
        public static readonly float kChildAgeUpRelationshipGreatLevel = 75.0f;

        #endregion Problem Child

        #region Daycare interactions

        /// <summary>
        /// Indexed by the DaycareInteractions value, so TalkAboutProblems (index 5) needs level 6
        /// by default.
        /// </summary>
        [TunableComment("Minimum Daycare career level requirement to unlock an interaction. Index 0: Tell Tale. Index 1: Receive Gifts. Index 2: Go Play With Others. Index 3: Joys of Children. Index 4: Admonish Child. Index 5: Talk About Problems")]
        [Tunable]
        internal static int[] kDaycareCareerLevelToUnlockInteraction = new int[] { 3, 3, 4, 5, 5, 6 };

        #region Gifts

        /// <summary>
        /// Read by RandomUtil.RandomChance01, so it is on a 0 to 1 scale, unlike the 0 to 100
        /// chances above.
        /// </summary>
        [Tunable]
        [TunableComment("The chance to give the day care sim a gift (from the parents). This chance is used only if the kid was treated very well i.e. the rating was Great. Positive float. Range [0, 1]. Initial GPE default 0.40f")]
        internal static readonly float kChanceToGiveGiftToDaycareSpecialist = 0.4f;

        /// <summary>
        /// Compared with &gt;= against the days since the child manager's GiftFromFamilyTimestamp,
        /// which is reset when a gift is granted.
        /// </summary>
        [TunableComment("Minimum number of days between two gifts being sent by a parent to the daycare sim for his great work. Positive float. Units: Sim days. Initial GPE default 2f")]
        [Tunable]
        private static readonly float kMinimumTimeIntervalBetweenSendingGifts = 2.0f;
        #endregion
        #region Super Nanny Reward Trait

        [Tunable]
        [TunableComment("Lifetime reward trait Super Nanny - Gains LTR faster with all nonAdult Age Groups. Positive float > 1. Initial GPE default 1.1.")]
        internal static float kSuperNannyLikingMultipler = 1.1f;

        [Tunable, TunableComment("Lifetime reward trait Super Nanny - While computing the progress of fixing the problem child, we apply this multipler to the positive score updates. Positive float > 1. Initial GPE default 1.1.")]
        public static float kSuperNannyFixingProblemChildMultipler = 1.1f;

        [Tunable]
        [TunableComment("Lifetime reward trait Super Nanny - While performing this social, the skill gain rate is modified by this multipler. Positive float > 1. Initial GPE default 1.1.")]
        internal static float kSuperNannyTeachToTalkSkillGainMultiplier = 1.1f;

        [TunableComment("Lifetime reward trait Super Nanny - While performing this social, the skill gain rate is modified by this multipler. Positive float > 1. Initial GPE default 1.1.")]
        [Tunable]
        internal static float kSuperNannyTeachToWalkSkillGainMultiplier = 1.1f;

        [Tunable]
        [TunableComment("Lifetime reward trait Super Nanny - While performing this social, the skill gain rate is modified by this multipler. Positive float > 1. Initial GPE default 1.1.")]
        public static float kSuperNannyTeachToPottySkillGainMultiplier = 1.1f;
        #endregion
        #region Stopping Problem Child via Admonish
        [TunableComment("Admonished buff timeout for Problem Child. This is a number smaller than the usual timeout for Admonished buff timeout. Positive float. Units: Sim Minutes. Initial GPE default 60.")]
        [Tunable]
        internal static float kAdmonishedBuffTimeoutForProblemChild = 60f;
        #endregion

        #region Joys of Children
        /// <summary>
        /// MakeChild rolls this first and does nothing on a failed roll.
        /// </summary>
        [TunableComment("If Joys of children social succeeds, this is the chance (after succesful social) that the sim will either start pregnancy with partner or adopt a kid. Positive float. Range: [0, 1]. Initial GPE default 0.80f")]
        [Tunable]
        static float kChanceOfDecidingToReproduceOrAdoptAKid = 0.8f;
        #endregion

        #region Tell Tale
        /// <summary>
        /// TellTale waits this long after queuing ListenToTale on the kids, so they can route
        /// before the story starts.
        /// </summary>
        [TunableComment("Once the story teller has called all the kids, the sim waits for this duration before starting the story telling animations. Positive float. Units: Sim Minutes. Initial GPE default 30.")]
        [Tunable]
        static float kTellTaleHangOutTimeBeforeStoryStarts = 30.0f;
        #region Tell Tale [Audience - Friendly]
        /// <summary>
        /// Added as Friendly commodity to each listener's relationship with the teller when its
        /// loop ends successfully.
        /// </summary>
        [Tunable]
        [TunableComment("How much the friendly commodity increases one time at the end of a tell tale.")]
        static float kTellTaleFriendlyCommodityIncrease = 30f;
        #endregion
        /// <summary>
        /// Cone width used only on the first routing attempt of ListenToTale, centred on the
        /// teller's forward vector.
        /// </summary>
        [TunableComment("Angle in front of story teller (where the kids prefer to sit). Positive float. Units: Radians. Initial GPE default 2.094 (i.e. 120 degrees).")]
        [Tunable]
        static float kConeAngleInFrontStoryTellerToStandOrSitOnFloor = 2.094f;

        /// <summary>
        /// TellTale picks its loop length between index 0 and index 1, for example 30 to 60
        /// minutes.
        /// </summary>
        [Tunable, TunableComment("We pick a random number between this bound of time to tell tale. Positive floats. Index 0: Minimum. Index 1: Maximum. Units: Sim Minutes.")]
        static float[] kTellTaleDuration = new float[] { 30f, 60f };
        #endregion
        #endregion Daycare interactions

        #region Miscellaneous
        /// <summary>
        /// CanMotiveAccidentOccur compares the hours left until FinishTime against this value.
        /// </summary>
        [Tunable, TunableComment("Number of hours before the end of the daycare day when a toddler is allowed to have a motive accident.")]
        static float kHoursBeforeEndOfDayToddlerMotiveAccidentCanOccur = 1.5f;
        #endregion
        [Tunable]
        [TunableComment("Range: Negative floats.  Description:  Once a daycare child or below sim reaches this threshold for hunger, social worker will be requested.")]
        public static float kDaycareHungerMotiveDistressForSocialWorker = -80.0f;

        [Tunable, TunableComment("Range: Negative floats.  Description:  Once a daycare child or below sim reaches this threshold for social, social worker will be requested.")]
        public static float kDaycareSocialMotiveDistressForSocialWorker = -90.0f;

        [Tunable, TunableComment("Range: Negative floats.  Description:  Once a daycare child or below sim reaches this threshold for temperature, social worker will be requested.")]
        public static float kDaycareTemperatureTooColdMotiveDistressForSocialWorker = -80.0f;

        [Tunable, TunableComment("Range: positive floats.  Description:  Once a daycare child or below sim goes above this threshold for temperature, social worker will be requested.")]
        public static float kDaycareTemperatureTooHotMotiveDistressForSocialWorker = 80.0f;

        [TunableComment("Range: positive floats.  Description:  During daycare hours, once the social worker decides he/she needs to watch the house, he/she waits for this number of hours to check again on all children again and deciding whether to show up at the house.")]
        [Tunable]
        public static float kDaycareHoursToCheckForSocialWorkerTrigger = 2f;

        [TunableComment("Range: positive floats.  Description:  Toddler drop off times are staggered with minimum of this many number of minutes in between.")]
        [Tunable]
        public static float kDaycareToddlerDropoffMinimumTimeOffset = 10.0f;

        [Tunable]
        [TunableComment("Range: positive floats larger than kDaycareToddlerDropoffMinimumTimeOffset.  Description:  Toddler drop off times are staggered with maximum of this many number of minutes in between.")]
        public static float kDaycareToddlerDropoffMaximumTimeOffset = 14.0f;

        [Tunable, TunableComment("Range: positive floats.  Description:  Toddler pickup times are staggered with minimum of this many number of minutes in between.")]
        public static float kDaycareToddlerPickupMinimumTimeOffset = 8.0f;

        [Tunable]
        [TunableComment("Range: positive floats larger than kDaycareToddlerDropoffMinimumTimeOffset.  Description:  Toddler pickup times are staggered with maximum of this many number of minutes in between.")]
        public static float kDaycareToddlerPickupMaximumTimeOffset = 12.0f;

        public static readonly InteractionPriority kDaycareInteractionPriority = new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior, 0.0f);

        /// <summary>
        /// Order must match kDaycareCareerLevelToUnlockInteraction. A value with no array entry
        /// makes CanSimPerformInteraction return false through its length check.
        /// </summary>
        public enum DaycareInteractions
        {
            TellTale,
            ReceiveGifts,
            GoPlay,
            JoysOfChildren,
            AdmonishChild,
            TalkAboutProblems
        }

        /// <summary>
        /// How EndDaycareDayOneShot closes a day: Success ends the workday as successful,
        /// Incomplete ends it as unsuccessful, ForceTerminate terminates the situation, and the
        /// last two also remove or withdraw every child afterwards.
        /// </summary>
        enum EndDayType
        {
            Success,
            Incomplete,
            ForceTerminate,
            IncompleteAndRemoveAllChildren,
            IncompleteAndWithdrawAllChildren
        }

        #region initialization and data struct classes
        /// <summary>
        /// Per-level capacity read from one LevelData row. The weekend maximum caps how many
        /// weekend calls EvaluateWeekendDaycareChance schedules.
        /// </summary>
        public class DaycareLevelStaticData
        {
            //the total number of daycare children at once
            public readonly uint RequiredDaycareChildren;
            //the total number of weekend daycares (under the above total number)
            public readonly uint MaxWeekendDaycareChildren;

            internal DaycareLevelStaticData(uint nRequiredDaycareChildren, uint nMaxWeekendDaycareChildren)
            {
                RequiredDaycareChildren = nRequiredDaycareChildren;
                MaxWeekendDaycareChildren = nMaxWeekendDaycareChildren;
            }
        }

        /// <summary>
        /// Payload of one overall rating. nMoneyForLevels holds one pay value per career level and
        /// GetMoney indexes it with Level - 1.
        /// </summary>
        public struct OverallRatingData
        {
            public float fExperience;
            public int[] nMoneyForLevels;
        }

        /// <summary>
        /// Per-commodity tuning from one motive table row. MotiveAccidentValue holds the marker
        /// when the row's accident value is "none".
        /// </summary>
        public class DaycareMotiveStaticData
        {
            /// <summary>
            /// Marker meaning the motive has no accident value. GetMotiveFailCommodities filters on
            /// it.
            /// </summary>
            public static readonly float kInvalidMotiveAccidentValue = float.MaxValue;

            public readonly CommodityKind CommodityKind;
            public readonly bool Scored;
            public readonly float InitialValueMin;
            public readonly float InitialValueMax;
            public readonly float BadValueMin;
            public readonly float BadValueMax;
            public readonly float MotiveAccidentValue;
            public readonly string PersistentThoughtBalloonThumbFilename;

            /// <summary>
            /// Returns the keys of all entries whose accident value is not the marker, in
            /// dictionary enumeration order.
            /// </summary>
            public static List<CommodityKind> GetMotiveFailCommodities(Dictionary<CommodityKind, DaycareMotiveStaticData> motiveDataDict)
            {
                List<CommodityKind> commodityKinds = new List<CommodityKind>();
                foreach (KeyValuePair<CommodityKind, DaycareMotiveStaticData> motiveData in motiveDataDict)
                {
                    if (motiveData.Value.MotiveAccidentValue != DaycareMotiveStaticData.kInvalidMotiveAccidentValue)
                        commodityKinds.Add(motiveData.Key);
                }
                return commodityKinds;
            }

            public DaycareMotiveStaticData(CommodityKind commodity, bool bScored, float fInitialValueMin, float fInitialValueMax, float fBadValueMin, float fBadValueMax, float fMotiveAccidentValue, string persistentThoughtBalloonThumbFilename)
            {
                this.CommodityKind = commodity;
                this.Scored = bScored;
                this.InitialValueMin = fInitialValueMin;
                this.InitialValueMax = fInitialValueMax;
                this.BadValueMin = fBadValueMin;
                this.BadValueMax = fBadValueMax;
                this.MotiveAccidentValue = fMotiveAccidentValue;
                this.PersistentThoughtBalloonThumbFilename = persistentThoughtBalloonThumbFilename;
            }
        }
        #endregion initialization and data struct classes

        #region Localization Methods

        /// <summary>
        /// Builds the key as "Gameplay/ActiveCareers/Daycare:" + name and passes one gender flag
        /// for the whole string.
        /// </summary>
        public static string LocalizeDaycareString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, Daycare.sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Puts parent, child and owner first, then the caller's extra parameters, with one gender
        /// flag for each of the first three. A string such as TnsMessage_ScoreReportMoney therefore
        /// sees its extra value as the fourth parameter.
        /// </summary>
        public static string LocalizeDaycareString(string name, SimDescription parent, SimDescription child, SimDescription owner, params object[] parameters)
        {
            bool[] genderArray = new bool[] { parent.IsFemale, child.IsFemale, owner.IsFemale };
            object[] objArray = new object[] { parent, child, owner };

            // Sized for the three sims plus the extras, so copying the extras at index 3 fills the
            // array exactly.
            object[] objParameters = new object[objArray.Length + parameters.Length];
            objArray.CopyTo(objParameters, 0);
            parameters.CopyTo(objParameters, objArray.Length);

            return Localization.LocalizeString(genderArray, Daycare.sLocalizationKey + ":" + name, objParameters);
        }
        #endregion Localization Methods

        /// <summary>
        /// Current customers keyed by the child's SimDescriptionId. The key set is what summoning,
        /// pruning and scoring walk.
        /// </summary>
        private Dictionary<ulong, DaycareChildManager> mDaycareChildManagers = new Dictionary<ulong, DaycareChildManager>();
        /// <summary>
        /// Children barred from coming back after a poor-care withdrawal. Only the key matters;
        /// every stored value is true.
        /// </summary>
        private Dictionary<ulong, bool> mForbiddenList = new Dictionary<ulong, bool>();
        /// <summary>
        /// One missed appointment count per daycare day, oldest first. StartDaycareDay appends
        /// today's zero and OnMissedAppointment adds to the last entry.
        /// </summary>
        private List<int> mMissedAppointmentsRecordsHistory = new List<int>(kNumMissedAppointmentsRecordsHistory);
        /// <summary>
        /// One remaining-days counter per lost customer. Its count lowers the number of children
        /// wanted and can trigger suspension.
        /// </summary>
        private List<uint> mCustomerReplacementCooldownDays = new List<uint>();

        /// <summary>
        /// True only while alarm setup runs, so DaysOfWeekToWork returns the plain base schedule
        /// during that time.
        /// </summary>
        private bool mIsSettingUpWorkdayAlarms = false;

        /// <summary>
        /// Listeners that end a running day. SetupDaycareOwner creates or re-registers them and
        /// CleanupDaycareOwner removes and clears them.
        /// </summary>
        private EventListener mEventListenerPregnancy = null;
        private EventListener mEventListenerPaidTimeOff = null;
        private EventListener mEventListenerUnpaidTimeOff = null;
        private EventListener mEventListenerMoving = null;
        private EventListener mEventListenerEditGameMoving = null;

        #region Primary daily/weekly schedule data

        /// <summary>
        /// Persisted alarm handles owned by the owner sim. AddAlarms creates only those still
        /// invalid, and RemoveAlarms resets all of them to invalid.
        /// </summary>
        private AlarmHandle mPreWorkdayStartAlarm = AlarmHandle.kInvalidHandle;
        private AlarmHandle mPreWorkdayEndAlarm = AlarmHandle.kInvalidHandle;
        private AlarmHandle mPreWeekendDaycareStartAlarm = AlarmHandle.kInvalidHandle;
        private AlarmHandle mWeekendDaycareStartAlarm = AlarmHandle.kInvalidHandle;
        private AlarmHandle mPreWeekendDaycareEndAlarm = AlarmHandle.kInvalidHandle;
        private AlarmHandle mAfterSchoolAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Children booked for the next weekend day. The pre-weekend alarm summons them and then
        /// clears the list.
        /// </summary>
        private List<ulong> mWeekendDaycareChildrenSimDescIds = new List<ulong>();
        /// <summary>
        /// Children whose weekend offer was declined. Excluded from new offers until the next
        /// pre-weekend alarm clears the list.
        /// </summary>
        private List<ulong> mWeekendDaycareChildrenCallRejectedSimDescIds = new List<ulong>();
        /// <summary>
        /// Alarms that will ring weekend phone calls. Removed on the first workday of the week and
        /// whenever alarms are removed.
        /// </summary>
        private List<AlarmHandle> mWeekendPhoneCallAlarmHandles = new List<AlarmHandle>();
        /// <summary>
        /// Weekend days that had a daycare day this week. Added to DaysOfWeekToWork for display and
        /// cleared on the first workday.
        /// </summary>
        private List<DaysOfTheWeek> mWeekendDaysWorkedThisWeek = new List<DaysOfTheWeek>();
        #endregion

        #region Run state data

        /// <summary>
        /// Non-null from StartDaycareDay until OnDaycareSituationExit clears it, so it means a day
        /// is in progress.
        /// </summary>
        private DaycareWorkdaySituation mDaycareSituation = null;
        /// <summary>
        /// Invalid unless the license was revoked. OnRejoiningQuitCareer uses it for the rejoin
        /// cooldown.
        /// </summary>
        private DateAndTime mLicenseRevokedDateAndTime = DateAndTime.Invalid;
        private bool mSuspended = false;
        /// <summary>
        /// Counts suspensions for license revocation. Only ResetSuspensionStatus sets it back to
        /// zero.
        /// </summary>
        private int mSuspensions = 0;
        public bool PenaltyClassPaidFor = false;
        /// <summary>
        /// Once true, GetCreationCounts stops reserving a slot for an afterschool child and the
        /// first-afterschool-child notice stops.
        /// </summary>
        private bool mHasHadAfterschoolChildBefore = false;
        #endregion

        #region Asynchronous one shot handling
        /// <summary>
        /// Guids of pending selectable and unselectable one-shots. A valid guid blocks scheduling a
        /// second one of the same kind until the callback resets it.
        /// </summary>
        private ObjectGuid mSelectableOneShot = ObjectGuid.InvalidObjectGuid;
        private ObjectGuid mUnselectableOneShot = ObjectGuid.InvalidObjectGuid;
        /// <summary>
        /// Pending end-of-day one-shot. While set, EndDaycareDay ignores further requests, so the
        /// first EndDayType requested wins.
        /// </summary>
        private OneShotFunction mEndDaycareDayOneShot = null;
        #endregion

        #region construction
        public Daycare() 
        {
        }

        public Daycare(OccupationNames guid)
            : base(guid)
        {
        }
        #endregion construction

        #region Initialization of Daycare static data

        /// <summary>
        /// Loads the "Daycare" data file into the static tables. A table that is absent leaves its
        /// static field untouched. Within each rating table, each Rating may appear once, since
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        public static void ParseStaticData ()
        {
            XmlDbData xmlDBData = XmlDbData.ReadData("Daycare");

            XmlDbTable table = null;

            // LevelData is read first because the ScoreTuningOverall block sizes its money arrays
            // from sLevelData.Count.
            if (xmlDBData.Tables.TryGetValue("LevelData", out table)) {

                sLevelData = new List<DaycareLevelStaticData>();

                foreach (XmlDbRow row in table.Rows) {

                    uint nRequiredDaycareChildren = row.GetUInt("RequiredDaycareChildren");
                    uint nMaxWeekendDaycareChildren = row.GetUInt("MaxWeekendDaycareChildren");
                    sLevelData.Add(new DaycareLevelStaticData(nRequiredDaycareChildren, nMaxWeekendDaycareChildren));
                }
            }

            if (xmlDBData.Tables.TryGetValue("MotiveValuesToddler", out table)) {
                ParseMotiveStaticData(table, out sMotiveDataToddler);
            }

            if (xmlDBData.Tables.TryGetValue("MotiveValuesAfterschoolChild", out table)) {
                ParseMotiveStaticData(table, out sMotiveDataAfterschoolChild);
            }
            
             // Mood and motive score tables belong to DaycareWorkdaySituation, which reads them
             // during the day. They are filled here with the rest of the tuning.
             if (xmlDBData.Tables.TryGetValue("ScoreTuningMotives", out table)) {

                DaycareWorkdaySituation.sScoreMotiveData = new Dictionary<Rating, RatingTuning<int>>();

                foreach (XmlDbRow row in table.Rows) {
                    Rating rating = Rating.Neutral;
                    // A missing or unparsable Rating column falls back to Neutral, so two such
                    // rows collide on the same key.
                    row.TryGetEnum<Rating>("Rating", out rating, Rating.Neutral);

                    float fDiffThresholdMinPos = row.GetFloat("DiffThreshold");
                    int nScoreInfluence = row.GetInt("ScoreInfluence");

                    DaycareWorkdaySituation.sScoreMotiveData.Add(rating, new RatingTuning<int>(rating, fDiffThresholdMinPos, nScoreInfluence));
                }
            }

             if (xmlDBData.Tables.TryGetValue("ScoreTuningMood", out table)) {

                DaycareWorkdaySituation.sScoreMoodData = new Dictionary<Rating, RatingTuning<int>>();

                foreach (XmlDbRow row in table.Rows) {
                    Rating rating = Rating.Neutral;
                    row.TryGetEnum<Rating>("Rating", out rating, Rating.Neutral);

                    float fDiffThresholdMinPos = row.GetFloat("DiffThreshold");
                    int nScoreInfluence = row.GetInt("ScoreInfluence");

                    DaycareWorkdaySituation.sScoreMoodData.Add(rating, new RatingTuning<int>(rating, fDiffThresholdMinPos, nScoreInfluence));
                }
            }

            if (xmlDBData.Tables.TryGetValue("ScoreTuningOverall", out table)) {

                sOverallRatingData = new Dictionary<Rating, RatingTuning<OverallRatingData>>();

                foreach (XmlDbRow row in table.Rows) {
                    Rating rating          = Rating.Neutral;
                    row.TryGetEnum<Rating>("Rating", out rating, Rating.Neutral);

                    int nTotalScoreThreshold = row.GetInt("TotalScoreThreshold");

                    OverallRatingData tRatingData = new OverallRatingData();
                    tRatingData.fExperience       = row.GetFloat("Experience");
                    // One money value per level row: with five level rows the columns Money_Level1
                    // to Money_Level5 are read.
                    tRatingData.nMoneyForLevels   = new int[Daycare.sLevelData.Count];

                    for (int i = 0; i < Daycare.sLevelData.Count; i++) {
                        tRatingData.nMoneyForLevels[i] = row.GetInt("Money_Level" + (i + 1));
                    }

                    sOverallRatingData.Add(rating, new RatingTuning<OverallRatingData>(rating, nTotalScoreThreshold, tRatingData));
                }
            }

            if (xmlDBData.Tables.TryGetValue("LTRTuning", out table)) {

                sLTRRatingData = new Dictionary<Rating, RatingTuning<float>>();

                foreach (XmlDbRow row in table.Rows) {
                    Rating rating       = Rating.Neutral;
                    row.TryGetEnum<Rating>("Rating", out rating, Rating.Neutral);

                    int nLtrThreshold        = row.GetInt("LTRThreshold");
                    float nExperienceMultiplier = row.GetFloat("ExperienceMultiplier");

                    sLTRRatingData.Add(rating, new RatingTuning<float>(rating, nLtrThreshold, nExperienceMultiplier));
                }
            }

            if (xmlDBData.Tables.TryGetValue("RatingTextColor", out table)) {
                RatingTuningUtil.InitRatingTextColor(table);
            }
        }

        /// <summary>
        /// Fills a new dictionary from a motive table. A row whose MotiveName does not parse is
        /// stored under CommodityKind.None.
        /// </summary>
        private static void ParseMotiveStaticData(XmlDbTable table, out Dictionary<CommodityKind, Daycare.DaycareMotiveStaticData> motiveData)
        {
            motiveData = new Dictionary<CommodityKind, DaycareMotiveStaticData>();

            foreach (XmlDbRow row in table.Rows)
            {
                CommodityKind commodity = CommodityKind.None;
                row.TryGetEnum<CommodityKind>("MotiveName", out commodity, CommodityKind.None);
                bool bScored = row.GetBool("Scored");
                float fInitialValueMin = row.GetFloat("InitialValueMin");
                float fInitialValueMax = row.GetFloat("InitialValueMax");
                float fBadValueMin = row.GetFloat("BadValueMin");
                float fBadValueMax = row.GetFloat("BadValueMax");
                float fMotiveAccidentValue;
                string motiveAccidentValueString = row.GetString("MotiveAccidentValue");
                // "none" in any letter case marks the motive as having no accident. Otherwise the
                // float is read, with the marker used as the fallback when parsing fails.
                if(motiveAccidentValueString.ToLower() == "none")
                {
                    fMotiveAccidentValue = DaycareMotiveStaticData.kInvalidMotiveAccidentValue;
                }
                else
                {
                    fMotiveAccidentValue = row.GetFloat("MotiveAccidentValue", DaycareMotiveStaticData.kInvalidMotiveAccidentValue);
                }
                string persistentThoughtBalloonThumbFilename = row.GetString("PersistentThoughtBalloonThumbFilename");

                motiveData.Add(commodity, new DaycareMotiveStaticData(commodity, bScored, fInitialValueMin, fInitialValueMax, fBadValueMin, fBadValueMax, fMotiveAccidentValue, persistentThoughtBalloonThumbFilename));
            }
        }
        #endregion Initialization of Daycare static data

        /// <summary>
        /// Returns the first sim's Daycare occupation found in the active household, or null when
        /// there is none or no active household.
        /// </summary>
        public static Daycare GetDaycareActiveCareer()
        {
            if (Household.ActiveHousehold != null && Household.ActiveHousehold.Sims != null)
            {
                foreach (Sim sim in Household.ActiveHousehold.Sims)
                {
                    Daycare daycare = sim.Occupation as Daycare;
                    if (daycare != null)
                    {
                        return daycare;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True only when the actor holds Daycare and its level reaches the table entry for the
        /// interaction. For example, AdmonishChild (index 4) needs level 5 by default.
        /// </summary>
        public static bool CanSimPerformInteraction(Sim actor, DaycareInteractions interaction)
        {
            Occupation occupation = actor.Occupation;

            if (occupation is Daycare
                && (int)interaction < kDaycareCareerLevelToUnlockInteraction.Length
                && occupation.Level >= kDaycareCareerLevelToUnlockInteraction[(int)interaction])
                return true;

            return false;
        }

        /// <summary>
        /// Membership test on the manager keys, with null treated as not a daycare child.
        /// </summary>
        public bool IsDaycareChild(SimDescription simDesc)
        {
            if (simDesc == null)
                return false;

            return mDaycareChildManagers.ContainsKey(simDesc.SimDescriptionId);
        }

        /// <summary>
        /// With FinishTime at 17:00 and the time at 15:00, 2 hours remain, which is more than 1.5,
        /// so true. At 15:36 only 1.4 hours remain, so false.
        /// </summary>
        public bool CanMotiveAccidentOccur()
        {
            return (SimClock.HoursUntil(this.FinishTime) > kHoursBeforeEndOfDayToddlerMotiveAccidentCanOccur);
        }

        /// <summary>
        /// The parent withdraws their kid if they feel they are not getting enough care
        /// </summary>
        /// <param name="childSimDescId"></param>
        public void ParentWithdrawChildPoorCare(ulong childSimDescId)
        {
            // Removal runs first, then the ban, then the cooldown entry, since that last step may
            // suspend the daycare, which withdraws any remaining children.
            RemoveDaycareChild(childSimDescId);
            this.AddToForbiddenList(childSimDescId);
            this.IncrementCustomerLost();
        }

        /// <summary>
        /// Withdraws the child only when it no longer qualifies or is about to age into an
        /// ineligible stage on instantiation. Children not in the managers are ignored.
        /// </summary>
        public void ParentWithdrawChildIfAgedUpToIneligible(ulong childSimDescId) {
            DaycareChildManager childManager = null;
            if (mDaycareChildManagers.TryGetValue(childSimDescId, out childManager)) {
                SimDescription daycareChildSimDesc = SimDescription.Find(childSimDescId);
                // A toddler about to become a child may stay once the level allows afterschool
                // children. Below that level it must leave.
                bool isToddlerAboutToBecomeChildAndIneligibleForAfterschoolChildren = daycareChildSimDesc.WillAgeUpOnInstantiation
                                                                                    && daycareChildSimDesc.Age == CASAgeGenderFlags.Toddler
                                                                                    && Level < kCareerLevelForAfterschoolChildren;
                bool isChildAboutToBecomeTeen = daycareChildSimDesc.WillAgeUpOnInstantiation
                                                                              && daycareChildSimDesc.Age == CASAgeGenderFlags.Child;

                // Staying needs all three: still valid for this level, not a toddler leaving below
                // the afterschool level, and not a child turning teen.
                if (IsValidDaycareSim(daycareChildSimDesc) && !isToddlerAboutToBecomeChildAndIneligibleForAfterschoolChildren && !isChildAboutToBecomeTeen) {
                    return;
                }

                SimDescription parentSimDesc = childManager.GetParentSimDesc();
                SimDescription daycareOwnerSimDesc = this.OwnerDescription;

                Relationship relationship = Relationship.Get(daycareChildSimDesc, daycareOwnerSimDesc, false);

                string tnsMessageLocalizationKey;

                // A missing relationship counts as not great, so the plain farewell text is used.
                if (relationship != null && relationship.LTR.Liking >= kChildAgeUpRelationshipGreatLevel) {
                    tnsMessageLocalizationKey = "TnsMessage_ChildWithdrewDueToAgeUp_Great";
                }
                else {
                    tnsMessageLocalizationKey = "TnsMessage_ChildWithdrewDueToAgeUp";
                }

                daycareOwnerSimDesc.CreatedSim.ShowTNSAndPlayStingIfSelectable(LocalizeDaycareString(tnsMessageLocalizationKey, parentSimDesc, daycareChildSimDesc, daycareOwnerSimDesc), StyledNotification.NotificationStyle.kSimTalking, parentSimDesc, daycareOwnerSimDesc, string.Empty);
                RemoveDaycareChild(childSimDescId);
            }
        }

        /// <summary>
        /// Returns false when the id has no manager. Otherwise it cleans up the manager, drops it,
        /// and detaches the child sim from whichever daycare situation holds it.
        /// </summary>
        public bool RemoveDaycareChild(ulong childSimDescId)
        {
            DaycareChildManager childManager = null;
            if (mDaycareChildManagers.TryGetValue(childSimDescId, out childManager))
            {
                childManager.Cleanup();
                mDaycareChildManagers.Remove(childSimDescId);

                SimDescription daycareChildSimDesc = SimDescription.Find(childSimDescId);

                if (daycareChildSimDesc != null && daycareChildSimDesc.CreatedSim != null)
                {
                    // A child in the workday situation is only removed from it, while a transport
                    // situation (dropoff or pickup) is terminated outright.
                    DaycareSituation daycareSituation = DaycareSituation.GetDaycareSituationForChild(daycareChildSimDesc.CreatedSim);

                    DaycareWorkdaySituation workdaySituation = daycareSituation as DaycareWorkdaySituation;
                    if (workdaySituation != null)
                    {
                        workdaySituation.RemovePerson(daycareChildSimDesc.CreatedSim);
                    }

                    DaycareTransportSituation transportSituation = daycareSituation as DaycareTransportSituation;
                    if (transportSituation != null)
                    {
                        transportSituation.TerminateSituation();
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the id was newly added. A repeat id leaves the list unchanged and
        /// returns false.
        /// </summary>
        public bool AddToForbiddenList(ulong childSimDescId)
        {
            if (!mForbiddenList.ContainsKey(childSimDescId))
            {
                mForbiddenList.Add(childSimDescId, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each lost customer holds one slot on cooldown. When cooldown entries reach the level's
        /// required children count, the daycare is suspended.
        /// </summary>
        public void IncrementCustomerLost()
        {
            mCustomerReplacementCooldownDays.Add(kDaycareLostCustomerCooldownDays);

            DaycareLevelStaticData levelData = GetCurrentLevelData();
            // With RequiredDaycareChildren 4, the fourth concurrent cooldown entry triggers the
            // suspension.
            if (mCustomerReplacementCooldownDays.Count >= levelData.RequiredDaycareChildren)
            {
                TriggerSuspension(true);
            }
        }

        public bool IsSuspended()
        {
            return mSuspended;
        }

        /// <summary>
        /// Sets the flag before withdrawing children. Each withdrawal calls IncrementCustomerLost,
        /// which can call this method again, and the flag turns those nested calls into no-ops.
        /// </summary>
        public void TriggerSuspension(bool showTns)
        {
            if (!mSuspended)
            {
                mSuspended = true;

                // Terminate any in progress daycare day situation
                if (mDaycareSituation != null)
                {
                    // The one-shot withdraws every child once the day is shut down, which also
                    // puts each child on the forbidden list.
                    EndDaycareDay(EndDayType.IncompleteAndWithdrawAllChildren);
                }
                else
                {
                    // Withdraw all the children since daycare was suspended even if no daycare day situation was running
                    List<ulong> childIds = new List<ulong>(mDaycareChildManagers.Keys);
                    // Iterates a copy of the keys because each withdrawal removes an entry from
                    // the dictionary.
                    for (int i = 0, count = childIds.Count; i < count; i++)
                    {
                        ulong childSimDescId = childIds[i];
                        ParentWithdrawChildPoorCare(childSimDescId);
                    }
                }

                // Keep track of number of times suspended
                mSuspensions++;
                string tnsMessageLocalizationKey;

                // Revoke sims daycare license if they have been suspended enough times
                if (mSuspensions >= kMaxSuspensionsUntilLicenseRevoked)
                {
                    // Reaching the limit fires the owner. The revocation time starts the rejoin
                    // cooldown that OnRejoiningQuitCareer checks.
                    LeaveJob(Career.LeaveJobReason.kFired);
                    mLicenseRevokedDateAndTime = SimClock.CurrentTime();

                    tnsMessageLocalizationKey = "TnsMessage_DaycareLicenseRevoked";
                }
                else
                {
                    tnsMessageLocalizationKey = "TnsMessage_DaycareSuspensionTriggered";
                }

                if (showTns)
                {
                    OwnerSim.ShowTNSAndPlayStingIfSelectable(LocalizeDaycareString(OwnerSim.IsFemale, tnsMessageLocalizationKey, OwnerDescription), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, OwnerSim.ObjectId, kStingSuspended);
                }
            }
        }

        /// <summary>
        /// Lifts the current suspension and frees all cooldown slots, but keeps the suspension
        /// count and any revocation time.
        /// </summary>
        public void RemoveSuspension()
        {
            mSuspended = false;
            mCustomerReplacementCooldownDays.Clear();
        }

        /// <summary>
        /// Full reset used when rejoining after revocation: the suspension count and revocation
        /// time go back to their initial values.
        /// </summary>
        public void ResetSuspensionStatus()
        {
            RemoveSuspension();
            mSuspensions = 0;
            mLicenseRevokedDateAndTime = DateAndTime.Invalid;
        }

        /// <summary>
        /// Does nothing when the owner sim is not instantiated. Otherwise it adds the buff and
        /// counts the miss against the current day.
        /// </summary>
        public void OnMissedAppointment()
        {
            Sim ownerSim = this.OwnerSim;

            if (ownerSim != null)
            {
                ownerSim.BuffManager.AddElement(BuffNames.MissingAppointment, Origin.FromMissingWork);

                // Adds to the last entry, which is today's because StartDaycareDay appends a zero
                // for each new day.
                int indexLast = mMissedAppointmentsRecordsHistory.Count - 1;
                int triggerCount = mMissedAppointmentsRecordsHistory[indexLast];
                mMissedAppointmentsRecordsHistory[indexLast] = triggerCount + 1;

                // Iterate through missed appointment records, and see if we've had too many missed appointments to continue, suspend daycare if so
                int totalMissedAppointments = 0;
                foreach (int missedAppointments in mMissedAppointmentsRecordsHistory)
                {
                    totalMissedAppointments += missedAppointments;
                }

                // With the default six and four days kept, for example 2 + 1 + 0 + 3 = 6 misses
                // suspends the daycare.
                if (totalMissedAppointments >= kNumMissedAppointmentsToFail)
                {
                    TriggerSuspension(true);
                }
            }
        }

        /// <summary>
        /// Returns null when the child has no manager.
        /// </summary>
        public DaycareChildManager GetChildManager(ulong childSimDescId)
        {
            DaycareChildManager childManager = null;
            mDaycareChildManagers.TryGetValue(childSimDescId, out childManager);
            return childManager;
        }

        /// <summary>
        /// Returns an extra per-update change for two cases and zero otherwise. The problem child
        /// check comes first, so a problem child gets only the fun change. Half an hour gives -2.5
        /// fun for the problem child.
        /// </summary>
        public float GetMotiveDecayUpdate(float currentValue, CommodityKind commodity, float hoursPassed, Sim sim)
        {
            if (commodity == CommodityKind.Fun && IsProblemChildStatic(sim.SimDescription.SimDescriptionId))
            {
                return Daycare.kExtraFunMotiveDecayPerHourForProblemChild * hoursPassed;
            }
            else if (commodity == CommodityKind.Energy && sim.SimDescription.Toddler)
            {
                return kToddlerEnergyAddPerHour * hoursPassed;
            }

            return 0.0f;
        }

        // utilities
        public static bool IsProblemChildStatic(ulong simDescId)
        {
            return DaycareChildManagerProblemChild.IsProblemChildStatic(simDescId);
        }

        /// <summary>
        /// Levels above the number of level rows use the last row: with 6 rows, level 8 reads index
        /// 5.
        /// </summary>
        DaycareLevelStaticData GetCurrentLevelData()
        {
            int level = this.Level;
            if (this.Level > Daycare.sLevelData.Count)
            {
                level = Daycare.sLevelData.Count;
            }

            DaycareLevelStaticData levelData = Daycare.sLevelData[level - 1];  

            return levelData;
        }

        /// <summary>
        /// Any of the registered events for the owner ends a running day as incomplete. Keep leaves
        /// the listener registered for later days.
        /// </summary>
        private ListenerAction OnEventEndDaycareDay(Event e)
        {
            if (e.Actor == this.OwnerSim)
            {
                EndDaycareDay(EndDayType.Incomplete);
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Adds a DaycareMapTag on the owner's home lot unless the base already supplied a tag for
        /// that lot.
        /// </summary>
        public override Dictionary<ObjectGuid, ActiveCareerMapTag> GetMapTags()
        {
            Dictionary<ObjectGuid, ActiveCareerMapTag> mapTags = base.GetMapTags();

            Sim ownerSim = OwnerSim;
            ObjectGuid homeLotObjectGuid = ownerSim.LotHome.ObjectId;

            if (mapTags == null)
            {
                mapTags = new Dictionary<ObjectGuid, ActiveCareerMapTag>();

                ActiveCareerMapTag activeCareerMapTag = new DaycareMapTag(ownerSim);

                mapTags.Add(homeLotObjectGuid, activeCareerMapTag);
            }
            else if (!mapTags.ContainsKey(homeLotObjectGuid))
            {
                ActiveCareerMapTag activeCareerMapTag = new DaycareMapTag(ownerSim);

                mapTags.Add(homeLotObjectGuid, activeCareerMapTag);
            }

            return mapTags;
        }

        /// <summary>
        /// Adds the rule of one daycare owner per household on top of the base checks, and greys
        /// the option out with a tooltip naming the current owner.
        /// </summary>
        public override bool CanAcceptCareer(ObjectGuid simGuid, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (base.CanAcceptCareer(simGuid, ref greyedOutTooltipCallback)) {

                // Only one sim per household may hold the daycare profession
                Sim simThatWantsToBeDaycareOwner = GameObject.GetObject<Sim>(simGuid);
                if (simThatWantsToBeDaycareOwner != null) {
                    Sim daycareOwnerSim = GetDaycareOwnerInHousehold(simThatWantsToBeDaycareOwner, simThatWantsToBeDaycareOwner.Household);
                    if (daycareOwnerSim != null) {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Daycare.LocalizeDaycareString(simThatWantsToBeDaycareOwner.IsFemale, "TnsMessage_CouldNotAcquireDaycareProfessionBecauseOtherSimInHouseholdAlreadyHasDaycareProfession", simThatWantsToBeDaycareOwner.SimDescription, daycareOwnerSim.SimDescription));
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Safe to repeat: each listener is either created once or re-registered from the stored
        /// object.
        /// </summary>
        private void SetupDaycareOwner()
        {
            Sim simOwner = OwnerSim;

            if (simOwner != null)
            {
                ActiveTopic.AddToSim(simOwner, kDayCareActiveTopic);
            }

            CreateOrAddExistingEventListenerToEndDaycareDay(EventTypeId.kPregnancyContractionsStarted, ref mEventListenerPregnancy );
            CreateOrAddExistingEventListenerToEndDaycareDay(EventTypeId.kOccupationTookPaidTimeOff, ref mEventListenerPaidTimeOff );
            CreateOrAddExistingEventListenerToEndDaycareDay(EventTypeId.kOccupationTookUnpaidTimeOff, ref mEventListenerUnpaidTimeOff );
            CreateOrAddExistingEventListenerToEndDaycareDay(EventTypeId.kMovedHouses, ref mEventListenerMoving );
            CreateOrAddExistingEventListenerToEndDaycareDay(EventTypeId.kEditGameMovedHouse, ref mEventListenerEditGameMoving );
        }

        /// <summary>
        /// A stored listener is re-registered rather than recreated, as after a load. Without an
        /// owner sim no listener is created, and a later call can try again.
        /// </summary>
        private void CreateOrAddExistingEventListenerToEndDaycareDay(EventTypeId eventTypeId, ref EventListener eventListener )
        {
            if (eventListener == null)
            {
                if (OwnerSim != null)
                {
                    eventListener = EventTracker.AddListener(eventTypeId, OnEventEndDaycareDay, this.OwnerSim);
                }
            }
            else
            {
                EventTracker.AddListener(eventListener);
            }
        }

        /// <summary>
        /// Counterpart of SetupDaycareOwner. The listener fields end null, so a later setup creates
        /// them anew.
        /// </summary>
        private void CleanupDaycareOwner()
        {
            Sim simOwner = OwnerSim;

            if (simOwner != null)
            {
                ActiveTopic.RemoveTopicFromSim(simOwner, kDayCareActiveTopic);
            }

            RemoveEventListener( ref mEventListenerPregnancy );
            RemoveEventListener( ref mEventListenerPaidTimeOff );
            RemoveEventListener( ref mEventListenerUnpaidTimeOff );
            RemoveEventListener( ref mEventListenerMoving );
            RemoveEventListener( ref mEventListenerEditGameMoving );
        }

        private void RemoveEventListener( ref EventListener eventListener )
        {
            if ( eventListener != null )
            {
                EventTracker.RemoveListener(eventListener);
                eventListener = null;
            }
        }
        /// <summary>
        /// Alarms and owner setup come after the base job setup, which sets StartTime, FinishTime
        /// and the days that the alarms are built from.
        /// </summary>
        public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
        {
            base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);

            AddAlarms();
            SetupDaycareOwner();

            MapTagManager mapTagManager = OwnerSim.MapTagManager;
            if (mapTagManager != null)
            {
                mapTagManager.Reset();
            }
        }

        /// <summary>
        /// Runs owner cleanup and alarm removal first, so no new day or listener-driven end can
        /// fire while children are removed.
        /// </summary>
        protected override void LeaveJobNow(Career.LeaveJobReason reason)
        {
           CleanupDaycareOwner();

           RemoveAlarms();

           // A running day is closed through the one-shot, which removes every child without
           // adding them to the forbidden list.
           if (mDaycareSituation != null)
           {
               EndDaycareDay(EndDayType.IncompleteAndRemoveAllChildren);
           }
           else if ( !GameStates.IsWorldShuttingDown )
           {
               List<ulong> childIds = new List<ulong>(mDaycareChildManagers.Keys);

               bool bHasHadActiveToddlerTransportSituationOnLot = false;

               //see if there is an active toddler transport situation on the lot 
               foreach ( ulong childSimDescId in childIds ) 
               {
                   SimDescription daycareChildSimDesc = SimDescription.Find(childSimDescId);
                   if (daycareChildSimDesc != null && daycareChildSimDesc.CreatedSim != null)
                   {
                       DaycareToddlerTransportSituation transportSituation = DaycareSituation.GetDaycareSituationForChild(daycareChildSimDesc.CreatedSim) as DaycareToddlerTransportSituation;
                       if (transportSituation != null)
                       {
                           bHasHadActiveToddlerTransportSituationOnLot = true;
                           break;
                       }
                   }
               }

               if ( !bHasHadActiveToddlerTransportSituationOnLot )
               {
                   DaycareToddlerTransportSituation.DisposeAllDaycareBabysitters(true);
               }
           }

           // Free cooldown slots, so a sim that joins again starts with full capacity.
           mCustomerReplacementCooldownDays.Clear();

           base.LeaveJobNow(reason);
        }

        /// <summary>
        /// Raises the flag around base alarm setup so the base reads the plain schedule from
        /// DaysOfWeekToWork.
        /// </summary>
        protected override void OnSetupWorkDayAlarms(bool removeJobCreationAlarms)
        {
            mIsSettingUpWorkdayAlarms = true;

            base.OnSetupWorkDayAlarms(removeJobCreationAlarms);

            mIsSettingUpWorkdayAlarms = false;
        }

        /// <summary>
        /// Pending one-shots are destroyed and their guids reset so no callback runs against a
        /// disposed career.
        /// </summary>
        public override void OnDispose()
        {
            RemoveAlarms();

            Simulator.DestroyObject(mUnselectableOneShot);
            mUnselectableOneShot = ObjectGuid.InvalidObjectGuid;
            Simulator.DestroyObject(mSelectableOneShot);
            mSelectableOneShot = ObjectGuid.InvalidObjectGuid;

            base.OnDispose();
        }

        /// <summary>
        /// Returns another household member holding Daycare, skipping the given sim, or null.
        /// </summary>
        private Sim GetDaycareOwnerInHousehold(Sim simThatWantsToBeDaycareOwner, Household household)
        {
            foreach (Sim householdSim in household.Sims)
            {
                if (simThatWantsToBeDaycareOwner != householdSim && householdSim.Occupation is Daycare)
                {
                    return householdSim;
                }
            }
            return null;
        }

        /// <summary>
        /// Defers the work to a one-shot. A second request while one is pending is ignored.
        /// </summary>
        public override void OnOwnerBecameSelectable()
        {
            if (mSelectableOneShot == ObjectGuid.InvalidObjectGuid)
            {
                mSelectableOneShot = Simulator.AddObject(new OneShotFunction(OnSelectableCallback));
            }
        }

        public override void OnOwnerBecameUnselectable()
        {
            if (mUnselectableOneShot == ObjectGuid.InvalidObjectGuid)
            {
                mUnselectableOneShot = Simulator.AddObject(new OneShotFunction(OnUnselectableCallback));
            }
        }

        /// <summary>
        /// A daycare child who becomes selectable is dropped from the daycare.
        /// </summary>
        public void OnSimBecameSelectable(Sim sim)
        {
            if (mDaycareChildManagers.ContainsKey(sim.SimDescription.SimDescriptionId))
            {
                RemoveDaycareChild(sim.SimDescription.SimDescriptionId);
            }
        }

        /// <summary>
        /// Runs the deferred selectable work. The finally block clears the guid even on an
        /// exception, so later requests can schedule again.
        /// </summary>
        private void OnSelectableCallback()
        {
            try
            {
                if (!GameStates.IsTravelling)
                {
                    EnsureSimHasOccupationOutfit();
                    RegisterForTaskEvents();
                }
                OwnerBecameSelectableCleanup();
                AddAlarms();

                if (OwnerSim != null)
                {
                    // Checks for another daycare owner in the household. If one exists, this owner
                    // retires with a notice, as happens when households merge.
                    Sim simThatWantsToBeDaycareOwner = GetDaycareOwnerInHousehold(OwnerSim, OwnerSim.Household);
                    if (simThatWantsToBeDaycareOwner != null)
                    {
                        OwnerSim.ShowTNSIfSelectable(LocalizeDaycareString(OwnerSim.IsFemale, "TnsMessage_RetiredDueToMoveIn", OwnerDescription, simThatWantsToBeDaycareOwner.SimDescription), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, OwnerSim.ObjectId);
                        LeaveJobNow(Career.LeaveJobReason.kRetired);
                    }

                    if (mDaycareChildManagers != null)
                    {
                        foreach (DaycareChildManager childManager in mDaycareChildManagers.Values)
                        {
                            DaycareChildManagerProblemChild problemChildManager = childManager as DaycareChildManagerProblemChild;
                            if (problemChildManager != null)
                            {
                                problemChildManager.OnDaycareOwnerBecameSelectable();
                            }
                        }
                    }
                }
            }
            finally
            {
                // Cleared last so that this callback cannot be scheduled twice while it runs.
                mSelectableOneShot = ObjectGuid.InvalidObjectGuid;
            }
        }

        /// <summary>
        /// Ends any running day as incomplete and removes alarms, so nothing is scheduled while the
        /// owner is not played. Problem child managers are told before the owner cleanup.
        /// </summary>
        private void OnUnselectableCallback()
        {
            try
            {
                EndDaycareDay(EndDayType.Incomplete);
                RemoveAlarms();

                if (mDaycareChildManagers != null)
                {
                    foreach (DaycareChildManager childManager in mDaycareChildManagers.Values)
                    {
                        DaycareChildManagerProblemChild problemChildManager = childManager as DaycareChildManagerProblemChild;
                        if (problemChildManager != null)
                        {
                            problemChildManager.OnDaycareOwnerBecameUnselectable();
                        }
                    }
                }
                OwnerUnselectableCleanup();
            }
            finally
            {
                mUnselectableOneShot = ObjectGuid.InvalidObjectGuid;
            }
        }

        #region Alarms

        /// <summary>
        /// Creates each persisted alarm only if its handle is invalid, so repeated calls do not
        /// duplicate alarms. Does nothing without an owner sim.
        /// </summary>
        private void AddAlarms()
        {
            Sim ownerSim = OwnerSim;

            if (ownerSim == null)
            {
                return;
            }

            // Raised so that DaysOfWeekToWork returns the base days while the weekday alarms are
            // built.
            mIsSettingUpWorkdayAlarms = true;

            // For example, StartTime 9 with the default 0.5 gives 9 - (0.5 + 0.5) = 8.0. The end
            // hour with FinishTime 17 is 16.5.
            float hourBeforeWorkdayStartToRouteToWork = StartTime - (kTimeBeforeRegularWorkDayStartHours + 0.5f);

            float hourBeforeWorkDayFinishHourToRouteToWork = FinishTime - kTimeBeforeRegularWorkDayEndHours;

            // setup workday start alarm
            if (mPreWorkdayStartAlarm == AlarmHandle.kInvalidHandle)
            {
                // Fires on regular workdays ahead of start time, so parents can route with
                // toddlers before the day begins.
                mPreWorkdayStartAlarm = ownerSim.AddAlarmDay(hourBeforeWorkdayStartToRouteToWork, DaysOfWeekToWork, new AlarmTimerCallback(PreWorkdayStartAlarmHandler), "PreWorkdayStartAlarmHandler - " + ownerSim, AlarmType.AlwaysPersisted);
                ownerSim.AlarmWillYield(mPreWorkdayStartAlarm);
            }

            // setup workday end alarm
            if (mPreWorkdayEndAlarm == AlarmHandle.kInvalidHandle)
            {
                mPreWorkdayEndAlarm = ownerSim.AddAlarmDay(hourBeforeWorkDayFinishHourToRouteToWork, DaysOfWeekToWork, new AlarmTimerCallback(PreWorkdayEndAlarmHandler), "PreWorkdayEndAlarmHandler - " + ownerSim, AlarmType.AlwaysPersisted);
                ownerSim.AlarmWillYield(mPreWorkdayEndAlarm);
            }

            // Setup the weekend workday start alarm for triggering weekend daycares
            if (mPreWeekendDaycareStartAlarm == AlarmHandle.kInvalidHandle)
            {
                // Weekend counterpart that starts booked weekend days at the same hour as the
                // weekday pre-start alarm.
                mPreWeekendDaycareStartAlarm = ownerSim.AddAlarmDay(hourBeforeWorkdayStartToRouteToWork, (DaysOfTheWeek.Sunday | DaysOfTheWeek.Saturday), new AlarmTimerCallback(PreWeekendWorkDayStartAlarmHandler), "PreWeekendWorkDayStartAlarmHandler - " + ownerSim, AlarmType.AlwaysPersisted);
                ownerSim.AlarmWillYield(mPreWeekendDaycareStartAlarm);
            }

            // Setup weekend daycare workday alarms
            if (mWeekendDaycareStartAlarm == AlarmHandle.kInvalidHandle)
            {
                // Fires at StartTime on weekend days to run OnJobStartTime, which the base workday
                // start handler covers on weekdays.
                mWeekendDaycareStartAlarm = ownerSim.AddAlarmDay(StartTime, (DaysOfTheWeek.Sunday | DaysOfTheWeek.Saturday), new AlarmTimerCallback(WeekendWorkDayStartAlarmHandler), "WeekendWorkDayStartAlarmHandler - " + ownerSim, AlarmType.AlwaysPersisted);
                ownerSim.AlarmWillYield(mWeekendDaycareStartAlarm);
            }

            if (mPreWeekendDaycareEndAlarm == AlarmHandle.kInvalidHandle)
            {
                mPreWeekendDaycareEndAlarm = ownerSim.AddAlarmDay(hourBeforeWorkDayFinishHourToRouteToWork, (DaysOfTheWeek.Sunday | DaysOfTheWeek.Saturday), new AlarmTimerCallback(PreWeekendWorkDayEndAlarmHandler), "PreWeekendWorkDayEndAlarmHandler - " + ownerSim, AlarmType.AlwaysPersisted);
                ownerSim.AlarmWillYield(mPreWeekendDaycareEndAlarm);
            }

            // Setup the afterschool child alarm to trigger at the end of elementary school
            if (mAfterSchoolAlarm == AlarmHandle.kInvalidHandle)
            {
                Career elementarySchoolCareer = CareerManager.GetStaticCareer(OccupationNames.SchoolElementary);
                // Timed to the level-1 elementary school finish hour and its school days, so
                // afterschool children are summoned as school lets out.
                mAfterSchoolAlarm = ownerSim.AddAlarmDay(elementarySchoolCareer.Level1.FinishTime(), elementarySchoolCareer.Level1.DaysToWork, new AlarmTimerCallback(AfterSchoolEndAlarmHandler), "AfterschoolEndAlarmHandler - " + ownerSim, AlarmType.AlwaysPersisted);
                ownerSim.AlarmWillYield(mAfterSchoolAlarm);
            }

            mIsSettingUpWorkdayAlarms = false;
        }

        /// <summary>
        /// Resets all handles to invalid even without an owner sim, so AddAlarms recreates them
        /// later.
        /// </summary>
        private void RemoveAlarms()
        {
            if (OwnerSim != null)
            {
                OwnerSim.RemoveAlarm(mPreWorkdayStartAlarm);
                OwnerSim.RemoveAlarm(mPreWorkdayEndAlarm);
                OwnerSim.RemoveAlarm(mPreWeekendDaycareStartAlarm);
                OwnerSim.RemoveAlarm(mWeekendDaycareStartAlarm);
                OwnerSim.RemoveAlarm(mPreWeekendDaycareEndAlarm);
                OwnerSim.RemoveAlarm(mAfterSchoolAlarm);
            }

            mPreWorkdayStartAlarm = AlarmHandle.kInvalidHandle;
            mPreWorkdayEndAlarm = AlarmHandle.kInvalidHandle;
            mPreWeekendDaycareStartAlarm = AlarmHandle.kInvalidHandle;
            mWeekendDaycareStartAlarm = AlarmHandle.kInvalidHandle;
            mPreWeekendDaycareEndAlarm = AlarmHandle.kInvalidHandle;
            mAfterSchoolAlarm = AlarmHandle.kInvalidHandle;

            RemoveWeekendCallAlarms();
        }

        /// <summary>
        /// The list is cleared in all cases, so the stored handles never outlive a removal.
        /// </summary>
        private void RemoveWeekendCallAlarms()
        {
            if (OwnerSim != null)
            {
                foreach (AlarmHandle weekendAlarmHandle in mWeekendPhoneCallAlarmHandles)
                {
                    OwnerSim.RemoveAlarm(weekendAlarmHandle);
                }
            }

            mWeekendPhoneCallAlarmHandles.Clear();
        }

        #endregion Alarms

        #region Retirement, License Revocation, and Rejoining

        /// <summary>
        /// Returns availability
        /// </summary>
        public override bool IsActiveCareerAvailable()
        {
            return true;
        }

        /// <summary>
        /// After revocation, rejoining needs more than kLicenseRevokedCooldownDays elapsed. It then
        /// resets all suspension state. Too early, it shows a reminder and refuses.
        /// </summary>
        public override bool OnRejoiningQuitCareer()
        {
            if (base.OnRejoiningQuitCareer())
            {
                if (mLicenseRevokedDateAndTime != DateAndTime.Invalid)
                {
                    // With the default 3, rejoining 3.5 days after revocation passes, while
                    // exactly 3 days does not.
                    if (SimClock.ElapsedTime(TimeUnit.Days, mLicenseRevokedDateAndTime) > kLicenseRevokedCooldownDays)
                    {
                        ResetSuspensionStatus();

                        return true;
                    }
                    else
                    {
                        OwnerSim.ShowTNSIfSelectable(LocalizeDaycareString(OwnerSim.IsFemale, "TnsMessage_DaycareLicenseRevokedCooldownReminder", OwnerDescription), StyledNotification.NotificationStyle.kGameMessageNegative, OwnerSim.ObjectId, ObjectGuid.InvalidObjectGuid);
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
        #endregion Retirement, License Revocation, and Rejoining

        /// <summary>
        /// Rebuilds runtime state for an active career after load: listeners, pruned managers,
        /// manager fixups, then alarms. A failing base fixup force-terminates any day instead.
        /// </summary>
        public override bool OnLoadFixup(bool isQuitCareer)
        {
            bool bRetVal = base.OnLoadFixup(isQuitCareer);
            if ( !isQuitCareer )
            {
                if (!bRetVal)
                {
                    EndDaycareDay(EndDayType.ForceTerminate);
                    return false;
                }
                SetupDaycareOwner();
                // Prunes before the per-manager fixup, so managers whose child is gone or invalid
                // are not fixed up.
                PruneChildManagers ( true );
                foreach ( DaycareChildManager childManager in mDaycareChildManagers.Values )
                {
                    childManager.OnLoadFixup();
                }
                AddAlarms();
                return true;
            }

            return bRetVal;
        }

        #region Overidden general properties

        /// <summary>
        /// A suspended daycare reports missing work regardless of the base state.
        /// </summary>
        public override bool MissingWork
        {
            get
            {
                if (mSuspended)
                    return true;
                else
                    return base.MissingWork;
            }
        }

        /// <summary>
        /// Outside the window from the pre-start hour to FinishTime, a running day shows as
        /// overtime. Otherwise the base text is shown.
        /// </summary>
        public override string GetHoursTillWork
        {
            get
            {
                if (mSuspended)
                {
                    return LocalizeDaycareString(OwnerDescription.IsFemale, "CareerPanel_Suspended");
                }
                else
                {
                    float fHourOfDay = SimClock.CurrentTime().Hour;
                    // With StartTime 9 and the default, the window opens at 8.0, so a day still
                    // running at 18:00 with FinishTime 17 shows as overtime.
                    if (fHourOfDay < (StartTime - (kTimeBeforeRegularWorkDayStartHours + 0.5f)) || fHourOfDay > FinishTime)
                    {
                        if (mDaycareSituation != null)
                        {
                            return Localization.LocalizeString("Ui/Caption/Hud/CareerPanel:WorkingOvertime");
                        }
                    }
                    return base.GetHoursTillWork;
                }
            }
        }

        /// <summary>
        /// Both tooltip properties return suspension text only while suspended, and null otherwise.
        /// </summary>
        public override string DaysToWorkTootlipHeader
        {
            get
            {
                if (mSuspended)
                {
                    return LocalizeDaycareString(OwnerDescription.IsFemale, "CareerPanel_Suspended");
                }
                else
                {
                    return null;
                }
            }
        }

        public override string DaysToWorkTooltip
        {
            get
            {
                if (mSuspended)
                {
                    return LocalizeDaycareString(OwnerDescription.IsFemale, "CareerPanel_SuspendedTooltip");
                }
                else
                {
                    return null;
                }
            }
        }

        public override string DaysToWork
        {
            get
            {
                return ParserFunctions.ParseDaysFlagFieldToString(DaysOfWeekToWork);
            }
        }

        /// <summary>
        /// Adds weekend days to the base schedule for display and for IsWorkDay: a pending weekend
        /// booking, a day running on a weekend, and weekend days already worked this week.
        /// </summary>
        public override DaysOfTheWeek DaysOfWeekToWork
        {
            get
            {
                // Without this, the weekday pre-start and pre-end alarms would also be set on the
                // temporary weekend days, on top of the dedicated weekend alarms.
                if ( mIsSettingUpWorkdayAlarms )
                {
                    return base.DaysOfWeekToWork;
                }

                DaysOfTheWeek days = base.DaysOfWeekToWork;
                DaysOfTheWeek today = SimClock.CurrentDayOfWeek;

                bool isTodayWeekendDay = (today == DaysOfTheWeek.Saturday || today == DaysOfTheWeek.Sunday);

                // Before StartTime on a weekend day, the booking is for today. Otherwise it shows
                // on the next weekend day.
                if (mWeekendDaycareChildrenSimDescIds.Count > 0)
                {
                    if (isTodayWeekendDay && SimClock.CurrentTime().Hour < StartTime)
                    {
                        days |= today;
                    }
                    else
                    {
                        days |= GetNextWeekend();
                    }
                }

                if (mDaycareSituation != null)
                {
                    if (isTodayWeekendDay)
                    {
                        days |= today;
                    }
                }

                foreach (DaysOfTheWeek weekendDay in mWeekendDaysWorkedThisWeek)
                {
                    days |= weekendDay;
                }

                return days;
            }
        }

        /// <summary>
        /// Returns the lowest day flag set in the base schedule among the first six bits, or None.
        /// </summary>
        private DaysOfTheWeek GetFirstWorkday()
        {
            DaysOfTheWeek days = base.DaysOfWeekToWork;
            for (int i = 0; i < 6; i++)
            {
                DaysOfTheWeek dayFlag = (DaysOfTheWeek)(1 << i);
                if ((days & dayFlag) != 0)
                {
                    return dayFlag;
                }
            }
            return DaysOfTheWeek.None;
        }

        /// <summary>
        /// Scans from bit 6 down and returns the highest day flag set in the base schedule.
        /// </summary>
        private DaysOfTheWeek GetLastWorkday()
        {
            DaysOfTheWeek days = base.DaysOfWeekToWork;
            for (int i = 6; i >= 0; i--)
            {
                DaysOfTheWeek dayFlag = (DaysOfTheWeek)(1 << i);
                if ((days & dayFlag) != 0)
                {
                    return dayFlag;
                }
            }
            return DaysOfTheWeek.None;
        }

        /// <summary>
        /// Refreshes the career UI so the changed weekend days appear.
        /// </summary>
        private void OnWeekendDaysChanged()
        {
            CareerManager careerManager = OwnerDescription.CareerManager;
            if (careerManager != null)
            {
                careerManager.UpdateCareerUI();
            }
        }

        /// <summary>
        /// Gets the NEXT upcoming weekend day
        /// </summary>
        private DaysOfTheWeek GetNextWeekend()
        {
            // On Sunday the next weekend day is the following Saturday. Any other day returns
            // Saturday.
            if ( SimClock.CurrentDayOfWeek == DaysOfTheWeek.Saturday )
            {
                return DaysOfTheWeek.Sunday;
            }
            return DaysOfTheWeek.Saturday;
        }
        #endregion

        #region Daycare day schedule logic

        /// <summary>
        /// A suspension, vacation or leave, or a free vacation through ParentsLeavingTownSituation
        /// skips the day.
        /// </summary>
        private bool ShouldWorkToday()
        {
            return (!mSuspended && !HasVacationOrLeave && !ParentsLeavingTownSituation.IsSimOnFreeVacation(OwnerDescription.SimDescriptionId));
        }

        public override bool ShouldBeAtWork()
        {
            return IsWorkDay && IsWorkHour(SimClock.CurrentTime()) && ShouldWorkToday();
        }

        /// <summary>
        /// Announces the start, adds the work-hour topic and pushes the career outfit change.
        /// Called at start time only when a day situation already exists.
        /// </summary>
        private void OnJobStartTime()
        {
            Sim sim = this.OwnerSim;
            sim.ShowTNSIfSelectable(LocalizeDaycareString(sim.IsFemale, "TnsMessage_DaycareDayStarted", OwnerDescription), StyledNotification.NotificationStyle.kSystemMessage, sim.ObjectId, ObjectGuid.InvalidObjectGuid);

            ActiveTopic.AddToSim(sim, Daycare.kDayCareWorHoursActiveTopic);
            sim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.GoingToWork, OutfitCategories.Career);
        }

        /// <summary>
        /// This triggers ahead of the job start time alarm to allow for transit time for dropping kids off
        /// </summary>
        private void PreWorkdayStartAlarmHandler()
        {
            // The reminder shows even though no day will start.
            if (mSuspended)
            {
                OwnerSim.ShowTNSIfSelectable(LocalizeDaycareString(OwnerSim.IsFemale, "TnsMessage_DaycareSuspensionReminder", OwnerDescription), StyledNotification.NotificationStyle.kGameMessageNegative, OwnerSim.ObjectId, ObjectGuid.InvalidObjectGuid);
            }

            DateAndTime currentTime = SimClock.CurrentTime();
            // The first workday of the week discards last week's weekend calls and worked weekend
            // days.
            if (currentTime.DayOfWeek == GetFirstWorkday())
            {
                RemoveWeekendCallAlarms();
                mWeekendDaysWorkedThisWeek.Clear();
                OnWeekendDaysChanged();
            }

            if (ShouldWorkToday())
            {
                UpdateDaycareChildren();
                // Weekend calls are rolled once per week on the last regular workday, after the
                // roster has been refreshed.
                if ( SimClock.CurrentTime().DayOfWeek == GetLastWorkday())
                {
                    EvaluateWeekendDaycareChance();
                }

                // This is here to check to see if all children were withdrawn, in which case we can skip the day
                if (ShouldWorkToday())
                {
                    // Start the daycare day and summon the kids
                    StartDaycareDay();
                    SummonToddlers(mDaycareChildManagers.Keys);
                }
            }
        }

        /// <summary>
        /// Runs the base start logic first. The daycare part only announces the start when the
        /// pre-start alarm created a situation.
        /// </summary>
        protected override void RegularWorkDayStartAlarmHandler()
        {
            base.RegularWorkDayStartAlarmHandler();
            if (ShouldAbortStartOfDayLogic)
            {
                return;
            }

            if (ShouldWorkToday() && mDaycareSituation != null)
            {
                OnJobStartTime();
            }
        }

        /// <summary>
        /// Ends a running day as a success half an hour before FinishTime by default. Without a
        /// running day it does nothing.
        /// </summary>
        private void PreWorkdayEndAlarmHandler()
        {
            if (mDaycareSituation != null)
            {
                EndDaycareDay(EndDayType.Success);
            }
        }

        private void WeekendWorkDayStartAlarmHandler()
        {
            if (ShouldWorkToday() && mDaycareSituation != null)
            {
                OnJobStartTime();
            }
        }

        /// <summary>
        /// Starts a weekend day only for booked children who are still valid and still customers.
        /// The bookings are cleared afterwards even if the day could not start.
        /// </summary>
        private void PreWeekendWorkDayStartAlarmHandler()
        {
            // Cleared every weekend morning, so children declined earlier can receive an offer
            // again.
            mWeekendDaycareChildrenCallRejectedSimDescIds.Clear();

            // Clean up our daycare children list before we summon them
            PruneChildManagers(true);

            // Clean our weekend daycare list of all invalid children
            int index = 0;
            // In-place removal: the index advances only when the entry is kept.
            while (index < mWeekendDaycareChildrenSimDescIds.Count)
            {
                SimDescription childSimDesc = SimDescription.Find(mWeekendDaycareChildrenSimDescIds[index]);
                if (IsValidDaycareSim(childSimDesc) && mDaycareChildManagers.ContainsKey(childSimDesc.SimDescriptionId))
                {
                    index++;
                }
                else
                {
                    mWeekendDaycareChildrenSimDescIds.RemoveAt(index);
                }
            }

            if (mWeekendDaycareChildrenSimDescIds.Count > 0)
            {
                if (ShouldWorkToday())
                {
                    // Recorded before the day starts, so DaysOfWeekToWork lists this weekend day
                    // for the rest of the week.
                    mWeekendDaysWorkedThisWeek.Add(SimClock.CurrentTime().DayOfWeek);
                    StartDaycareDay();
                    SummonToddlers(mWeekendDaycareChildrenSimDescIds);
                    SummonChildren(mWeekendDaycareChildrenSimDescIds);
                }

                mWeekendDaycareChildrenSimDescIds.Clear();
            }
        }

        private void PreWeekendWorkDayEndAlarmHandler()
        {
            if (mDaycareSituation != null)
            {
                EndDaycareDay(EndDayType.Success);
            }
        }

        /// <summary>
        /// Summons afterschool children into a day already running. SummonChildren skips toddlers,
        /// and pruning here does not withdraw aging children.
        /// </summary>
        private void AfterSchoolEndAlarmHandler()
        {
            if (ShouldWorkToday() && mDaycareSituation != null)
            {
                // Clean up our daycare children list before we summon them
                PruneChildManagers(false);

                // Summon all the afterschool kids
                SummonChildren(mDaycareChildManagers.Keys);
            }
        }

        /// <summary>
        /// Creates the day situation and registers the exit callback that scores the day and clears
        /// mDaycareSituation.
        /// </summary>
        private void StartDaycareDay()
        {
            mDaycareSituation = DaycareWorkdaySituation.CreateSituation(this);
            mDaycareSituation.OnExit += new Situation.SituationCallback(this.OnDaycareSituationExit);

            // The history holds at most kNumMissedAppointmentsRecordsHistory entries after the
            // Add below. With the default 4, that is four days of records, today included.
            while (mMissedAppointmentsRecordsHistory.Count >= kNumMissedAppointmentsRecordsHistory)
            {
                mMissedAppointmentsRecordsHistory.RemoveAt(0);
            }

            mMissedAppointmentsRecordsHistory.Add(0);
        }

        /// <summary>
        /// Ends the day asynchronously through a one-shot. Requests are dropped while one is
        /// pending, so the first requested type is the one that runs.
        /// </summary>
        private void EndDaycareDay(EndDayType endDayType) 
        {
            if ( mEndDaycareDayOneShot == null )
            {
                mEndDaycareDayOneShot = new EndDaycareDayOneShot(this, endDayType);
                Simulator.AddObject ( mEndDaycareDayOneShot );
            }
        }

        /// <summary>
        /// Public entry that ends a running day as incomplete through the same one-shot.
        /// </summary>
        public void ImmediateEndDaycareDayIncomplete()
        {
            EndDaycareDay(EndDayType.Incomplete);
        }

        /// <summary>
        /// Removes daycare managers for children that are gone or no longer valid.
        /// If bCheckForAgeUp, then withdraws children who have aged up to ineligibility.
        /// </summary>
        private void PruneChildManagers(bool bCheckForAgeUp)
        {
            // Iterates a copy of the keys because removal and withdrawal change the dictionary.
            List<ulong> childIds = new List<ulong>(mDaycareChildManagers.Keys);

            for (int i = 0, count = childIds.Count; i < count; i++)
            {
                ulong childSimDescId = childIds[i];
                SimDescription daycareChildSimDesc = SimDescription.Find(childSimDescId);
                // A child is kept only if it still exists, is not in the owner's household, and is
                // valid for the level. Otherwise its manager is removed without a ban.
                if (daycareChildSimDesc != null && (OwnerDescription.Household == null || !OwnerDescription.Household.Contains( daycareChildSimDesc )) && IsValidDaycareSim(daycareChildSimDesc))
                {

                    if (bCheckForAgeUp && daycareChildSimDesc.WillAgeUpOnInstantiation) {
                        ParentWithdrawChildIfAgedUpToIneligible(childSimDescId);
                    }
                }
                else
                {
                    RemoveDaycareChild(childSimDescId);
                }
            }
        }

        /// <summary>
        /// Check to see if we have all the kids we should. If we don't then find or construct new Sims and
        /// give them to our daycare
        /// </summary>
        protected void UpdateDaycareChildren()
        {
            // Update all the customer ids list
            for (int i = 0; i < mCustomerReplacementCooldownDays.Count;)
            {
                // Each pass ages cooldown slots by one day. A slot already at zero is removed and
                // frees capacity for the search below.
                if (mCustomerReplacementCooldownDays[i] == 0)
                {
                    mCustomerReplacementCooldownDays.RemoveAt(i);
                }
                else
                {
                    mCustomerReplacementCooldownDays[i]--;
                    i++;
                }
            }

            // Pruning runs before the counts so slots freed by removed or aged-up children are
            // refilled today.
            PruneChildManagers ( true );

            uint nToddlers = 0;
            uint nChildren = 0;
            GetCreationCounts(out nToddlers, out nChildren);
            if ((nToddlers + nChildren) > 0)
            {
                // A shuffled copy gives a random pick order. The passes below remove visited
                // households from it.
                List<Household> householdPool = new List<Household>(Household.sHouseholdList);
                RandomUtil.RandomizeListOfObjects<Household>(householdPool);

                //pull first from lots, then from anyone on the household pool if we can't get enough kids from lots
                AddValidDaycareChildrenFromHouseholds(householdPool, ref nToddlers, ref nChildren, false);
                // The first pass takes only households with a home lot. This second pass also
                // allows townies, and skips households already removed by the first.
                AddValidDaycareChildrenFromHouseholds(householdPool, ref nToddlers, ref nChildren, true);

                if ((nToddlers + nChildren) > 0)
                {
                    // When existing households cannot supply enough, a new household is generated,
                    // sized for the missing kids plus two more members.
                    SimUtils.HouseholdCreationSpec spec = SimUtils.HouseholdCreationSpec.MakeTypicalFamily((int)(nToddlers + nChildren) + 2, (int)nToddlers, (int)nChildren, 0);
                    Household tempHousehold = spec.Instantiate();

                    // Each generated sim gets a random offset of 0 to kMaxStartingAgeInSimDays sim
                    // days, so they age up at different times.
                    foreach (SimDescription simDesc in tempHousehold.SimDescriptions) // make the kids age up at different times
                    {
                        float fSimDaysToAgeNextAgingStage = RandomUtil.GetFloat(Daycare.kMaxStartingAgeInSimDays);
                        simDesc.AgingYearsSinceLastAgeTransition = AgingManager.Singleton.SimDaysToAgingYears(fSimDaysToAgeNextAgingStage);
                    }

                    AddValidDaycareChildrenFromHousehold(tempHousehold, ref nToddlers, ref nChildren);
                }
            }
        }

        /// <summary>
        /// Walks the list from the end so RemoveAt does not skip entries. Returns early once all
        /// wanted children are found.
        /// </summary>
        private void AddValidDaycareChildrenFromHouseholds(List<Household> households, ref uint nToddlers, ref uint nChildren, bool allowTownies)
        {
            if ((nToddlers + nChildren) == 0)
                return;

            Sim ownerSim = OwnerSim;
            for ( int i = households.Count - 1; i >= 0; i-- ) 
            {
                Household household = households[i];
                
                // The owner's own household and special households are dropped from the pool
                // without being examined.
                if ( household == ownerSim.Household || household.IsSpecialHousehold )
                {
                    households.RemoveAt(i);
                }
                else if ( household.LotHome != null || allowTownies )
                {
                    households.RemoveAt(i);
                    if (AddValidDaycareChildrenFromHousehold(household, ref nToddlers, ref nChildren))
                    {
                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// Toddlers qualify at any level. Afterschool children qualify only from
        /// kCareerLevelForAfterschoolChildren.
        /// </summary>
        private bool IsValidDaycareSim(SimDescription simDesc) {
            return IsValidDaycareToddler(simDesc) || (Level >= kCareerLevelForAfterschoolChildren && IsValidAfterschoolChild(simDesc));
        }

        /// <summary>
        /// Returns a valid parent for the child; teens and elders in the household are only used if no other adult qualifies.
        /// </summary>
        public static SimDescription GetParentSimDesc(SimDescription childSimDesc) {
            foreach (Genealogy parent in childSimDesc.Genealogy.Parents) {
                SimDescription parentSimDesc = parent.SimDescription;
                if (IsValidParentDesc(childSimDesc, parentSimDesc)) {
                    return parentSimDesc;
                }
            }

            // Teens and elders are set aside in the household pass and only tried when no other
            // member qualifies.
            List<SimDescription> potentialTeenParents = null;

            foreach (SimDescription parentSimDesc in childSimDesc.Household.SimDescriptions) {
                if (parentSimDesc.ChildOrBelow) {
                    continue;
                }

                if (parentSimDesc.Teen || parentSimDesc.Elder) {
                    Lazy.Add<List<SimDescription>, SimDescription>(ref potentialTeenParents, parentSimDesc);
                    continue;
                }

                if (IsValidParentDesc(childSimDesc, parentSimDesc)) {
                    return parentSimDesc;
                }
            }

            // check for potential teen parents.
            if (potentialTeenParents == null) {
                return null;
            }
            foreach (SimDescription teenParentSimDesc in potentialTeenParents) {
                if (IsValidParentDesc(childSimDesc, teenParentSimDesc)) {
                    return teenParentSimDesc;
                }
            }
            return null;

        }

        /// <summary>
        /// A child without an eligible parent cannot be a customer, since both validity checks
        /// require one.
        /// </summary>
        public static bool HasValidParentDesc(SimDescription child) {
            return GetParentSimDesc(child) != null;
        }

        /// <summary>
        /// Rejects the child itself, children and below, dead sims unless they are playable ghosts,
        /// and anyone in the active household.
        /// </summary>
        private static bool IsValidParentDesc(SimDescription child, SimDescription prospectiveParent) {
            if (child == null || prospectiveParent == null) {
                return false;
            }

            if (child == prospectiveParent) {
                return false;
            }
            if (prospectiveParent.ChildOrBelow) {
                return false;
            }
            if (prospectiveParent.IsDead && !prospectiveParent.IsPlayableGhost) {
                return false;
            }
            if (prospectiveParent.Household == Household.ActiveHousehold) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A toddler qualifies only if it will not age up on instantiation, is not banned, and has
        /// an eligible parent.
        /// </summary>
        private bool IsValidDaycareToddler(SimDescription simDesc)
        {
            return simDesc != null
                && simDesc.Age == CASAgeGenderFlags.Toddler
                && !simDesc.WillAgeUpOnInstantiation
                && !mForbiddenList.ContainsKey(simDesc.SimDescriptionId)
                && HasValidParentDesc(simDesc);
        }
        
        private bool IsValidAfterschoolChild(SimDescription simDesc)
        {
            if (simDesc == null)
            {
                return false;
            }

            // A toddler about to become a child counts as an afterschool child, while a child
            // about to become a teen does not.
            bool toddlerToChild = simDesc.Age == CASAgeGenderFlags.Toddler && simDesc.WillAgeUpOnInstantiation;
            bool childToTeen = simDesc.Age == CASAgeGenderFlags.Child && simDesc.WillAgeUpOnInstantiation;

            return ((simDesc.Child && !childToTeen)
                || toddlerToChild)
                && simDesc.BoardingSchool == null
                && !mForbiddenList.ContainsKey(simDesc.SimDescriptionId)
                && HasValidParentDesc(simDesc);
        }

        /// <summary>
        /// Gets the number of toddlers and children to add.  Afterschool children are only allowed after a certain level is obtained.
        /// </summary>
        private void GetCreationCounts(out uint nToddlers, out uint nChildren)
        {
            // Both counts start at zero, so every early return leaves nothing to add.
            nToddlers = 0;
            nChildren = 0;

            // Compute how many we need here
            DaycareLevelStaticData levelData = GetCurrentLevelData();
            // With RequiredDaycareChildren 5, one cooldown slot and two managers, four are wanted
            // and two new children are needed.
            int nDesiredDaycareChildrenCount = (int)levelData.RequiredDaycareChildren - mCustomerReplacementCooldownDays.Count;

            if (mDaycareChildManagers.Count >= nDesiredDaycareChildrenCount)
            {
                return;
            }

            // Below the afterschool level, every open slot goes to a toddler.
            uint nCount = (uint)(nDesiredDaycareChildrenCount - mDaycareChildManagers.Count);
            if (Level < kCareerLevelForAfterschoolChildren)
            {
                nToddlers = nCount;
                return;
            }

            // The first time afterschool children are allowed, make sure at least one is an afterschool child
            if (!mHasHadAfterschoolChildBefore)
            {
                // Reserves one open slot for an afterschool child until the first one has been
                // added, which then sets mHasHadAfterschoolChildBefore.
                nChildren = 1;
                nCount--;
            }

            // Randomly roll whether each remaining slot is a toddler or an afterschool child
            for (int i = 0; i < (int)nCount; i++)
            {
                if (RandomUtil.RandomChance(kDaycareAfterschoolChildChance))
                {
                    nChildren++;
                }
                else
                {
                    nToddlers++;
                }
            }
        }

        /// <summary>
        /// Returns whether or not we are done adding children - since we can add from multiple households
        /// </summary>
        private bool AddValidDaycareChildrenFromHousehold(Household household, ref uint nDesiredToddlers, ref uint nDesiredChildren)
        {
            // Returns true when nothing more is needed, so callers stop searching further
            // households.
            if ((nDesiredToddlers + nDesiredChildren) <= 0)
                return true;

            List<SimDescription> householdSimDescList = household.CurrentMembers.SimDescriptionList;
            foreach (SimDescription simDesc in householdSimDescList) 
            {
                // Members who already have a manager are skipped, so a household can be revisited
                // without duplicates.
                if (!mDaycareChildManagers.ContainsKey(simDesc.SimDescriptionId))
                {
                    bool foundValidDaycareCustomer = false;

                    bool bIsValidDaycareToddler = IsValidDaycareToddler(simDesc);
                    bool bWillSimAgeUpOnInstantiation = simDesc.WillAgeUpOnInstantiation;

                    // A valid toddler fills a toddler slot first. A sim that does not fit a
                    // toddler slot may still fill a child slot.
                    if (nDesiredToddlers > 0 && bIsValidDaycareToddler != false && !bWillSimAgeUpOnInstantiation)
                    {
                        foundValidDaycareCustomer = true;
                        nDesiredToddlers--;
                    }
                    else if (nDesiredChildren > 0 && IsValidAfterschoolChild(simDesc) && !bWillSimAgeUpOnInstantiation)
                    {
                        foundValidDaycareCustomer = true;
                        nDesiredChildren--;
                    }

                    if (foundValidDaycareCustomer)
                    {
                        // Below the problem child level, when a problem child already exists, or
                        // when the sim is a valid toddler, the standard manager is used.
                        if (Level < kCareerLevelForProblemChild
                            || DaycareChildManagerProblemChild.HasProblemChild()
                            || bIsValidDaycareToddler)
                        {
                            mDaycareChildManagers.Add(simDesc.SimDescriptionId, new DaycareChildManager(simDesc, this));
                        }
                        else // Otherwise this afterschool child becomes the problem child
                        {
                            mDaycareChildManagers.Add(simDesc.SimDescriptionId, new DaycareChildManagerProblemChild(simDesc, this));
                        }

                        // The first afterschool child triggers a one-time notice and flips the
                        // flag that stops the reserved slot in GetCreationCounts.
                        if (!mHasHadAfterschoolChildBefore && simDesc.Age == CASAgeGenderFlags.Child)
                        {
                            SimDescription parentSimDesc = mDaycareChildManagers[simDesc.SimDescriptionId].GetParentSimDesc();
                            OwnerSim.ShowTNSAndPlayStingIfSelectable(LocalizeDaycareString("TnsMessage_FirstTimeAfterschoolChild", parentSimDesc, simDesc, OwnerDescription), StyledNotification.NotificationStyle.kSystemMessage, parentSimDesc, OwnerDescription, string.Empty);
                            mHasHadAfterschoolChildBefore = true;
                        }

                        // Returns as soon as the last wanted slot is filled, even with household
                        // members left.
                        if ((nDesiredToddlers + nDesiredChildren) <= 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Summons through a dropoff situation only the toddlers whose simDescIds are in daycareChildrenSimDecsIds
        /// </summary>
        /// <param name="daycareChildrenSimDecsIds"></param>
        private void SummonToddlers(IEnumerable<ulong> daycareChildrenSimDecsIds)
        {
            // Resets the shared DropoffIndex before creating this batch of dropoff situations.
            DaycareToddlerDropoffSituation.DropoffIndex = 0;

            // Copies the ids because the argument can be the live key collection of the child
            // managers.
            List<ulong> simIds = new List<ulong>(daycareChildrenSimDecsIds);
            for (int i = 0, count = simIds.Count; i < count; i++)
            {
                ulong simDescId = simIds[i];
                SimDescription simDesc = SimDescription.Find(simDescId);

                if (IsValidDaycareToddler(simDesc))
                {
                    DaycareToddlerDropoffSituation.CreateSituation(this, simDesc);
                }                
            }
        }

        /// <summary>
        /// Summons through an arrive situation only the afterschool children whose simDescIds are in daycareChildrenSimDecsIds
        /// </summary>
        private void SummonChildren(IEnumerable<ulong> daycareChildrenSimDecsIds)
        {
            // Only ids that pass IsValidAfterschoolChild get an arrive situation, so toddlers in
            // the same list are skipped.
            List<ulong> simIds = new List<ulong>(daycareChildrenSimDecsIds);
            for (int i = 0, count = simIds.Count; i < count; i++)
            {
                ulong simDescId = simIds[i];
                SimDescription simDesc = SimDescription.Find(simDescId);

                if (IsValidAfterschoolChild(simDesc))
                {
                    DaycareChildArriveSituation.CreateSituation(this, simDesc);
                }  
            }
        }

        /// <summary>
        /// Note that the chance to summon weekend daycare calls is rolled per daycare child in one go before the alarm.
        /// </summary>
        private void EvaluateWeekendDaycareChance()
        {
            // Schedules up to MaxWeekendDaycareChildren weekend call alarms for this week, rolling
            // once per current child manager.
            if (Level >= kCareerLevelForWeekendDaycare)
            {
                uint nNumWeekendDaycares = 0;
                uint nMaxWeekendDaycares = GetCurrentLevelData().MaxWeekendDaycareChildren;

                // A level with zero weekend capacity schedules no calls.
                if (nMaxWeekendDaycares == 0)
                    return;

                for (int i = 0, count = mDaycareChildManagers.Count; i < count; i++)
                {
                    if (RandomUtil.RandomChance(kWeekendDaycareChance))
                    {
                        // With FinishTime 17 and cutoff 21, the call rings at a random hour
                        // between 18 and 21 on Friday or Saturday.
                        float hourWeekendDaycareOpportunityIsShownToPlayer = RandomUtil.GetFloat(this.FinishTime + 1.0f, kWeekendDaycareCallCutoffHour);
                        DaysOfTheWeek dayOfWeek = RandomUtil.CoinFlip() ? DaysOfTheWeek.Friday : DaysOfTheWeek.Saturday;

                        AlarmHandle weekendCallAlarmHandle = OwnerSim.AddAlarmDay(hourWeekendDaycareOpportunityIsShownToPlayer, dayOfWeek, OfferWeekendDaycare, "Trigger OfferWeekendDaycare  - " + OwnerSim, AlarmType.AlwaysPersisted);
                        mWeekendPhoneCallAlarmHandles.Add(weekendCallAlarmHandle);
                        OwnerSim.AlarmWillYield(weekendCallAlarmHandle);
                        
                        nNumWeekendDaycares++;

                        // Stops rolling once the cap is reached. Fewer calls are scheduled when
                        // fewer rolls succeed.
                        if (nNumWeekendDaycares >= nMaxWeekendDaycares)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs from a weekend call alarm and places the phone call with the standard opportunity
        /// timeout.
        /// </summary>
        public void OfferWeekendDaycare()
        {
            PhoneService.PlaceCall(new WeekendDaycareCall(this, OwnerSim), OpportunityManager.PhoneCallTimeout);
        }

        /// <summary>
        /// Picks a random customer who is neither booked for the weekend nor declined. Returns null
        /// when none is left.
        /// </summary>
        private SimDescription GetRandomNonWeekendDaycareChild()
        {
            List<ulong> nonWeekendDaycareSimIds = new List<ulong>();
            foreach (ulong daycareSimId in mDaycareChildManagers.Keys)
            {
                if (!mWeekendDaycareChildrenSimDescIds.Contains(daycareSimId) && !mWeekendDaycareChildrenCallRejectedSimDescIds.Contains(daycareSimId))
                {
                    nonWeekendDaycareSimIds.Add(daycareSimId);
                }
            }

            if (nonWeekendDaycareSimIds.Count > 0)
            {
                ulong randomNonWeekendDaycareSimId = RandomUtil.GetRandomObjectFromList<ulong>(nonWeekendDaycareSimIds);
                SimDescription randomNonWeekendDaycareSimDesc = SimDescription.Find(randomNonWeekendDaycareSimId);
                return randomNonWeekendDaycareSimDesc;
            }

            return null;
        }

        /// <summary>
        /// Scores the finished day only if the daycare is not suspended, the day ended successfully
        /// and there are scoring records. mDaycareSituation is cleared only at the end because
        /// GetExperience reads it.
        /// </summary>
        private void OnDaycareSituationExit(Situation assignment)
        {
            Sim ownerSim = OwnerDescription.CreatedSim;
            if (!mSuspended && mDaycareSituation != null && mDaycareSituation.SuccessfullyFinishedDay && mDaycareSituation.ScoringRecords.Count > 0)
            {
                List<ulong> giftingParentIds = null;
                float totalExperience = 0f;
                int totalMoney = 0;
                StringBuilder scoreReport = new StringBuilder();
                scoreReport.AppendLine(LocalizeDaycareString(OwnerDescription.CreatedSim.IsFemale, "TnsMessage_ScoreReportTitle", OwnerDescription));

                foreach (KeyValuePair<ulong, DaycareWorkdaySituation.ScoringRecord> scoringRecordPair in mDaycareSituation.ScoringRecords)
                {
                    ulong childSimDescId = scoringRecordPair.Key;
                    DaycareWorkdaySituation.ScoringRecord scoringRecord = scoringRecordPair.Value;
                    DaycareChildManager childManager;
                    // Records for children no longer in the managers are skipped, so a withdrawn
                    // child earns nothing.
                    if (mDaycareChildManagers.TryGetValue(childSimDescId, out childManager) && childManager != null)
                    {
                        childManager.UpdateScoreRecords(scoringRecord.Score);
                        // The total score maps to one overall rating, which then selects
                        // experience, pay, report text and notices.
                        Rating rating = RatingTuning<OverallRatingData>.GetRating(ref sOverallRatingData, scoringRecord.Score);

                        string experienceDebugString;
                        float experience = GetExperience(childSimDescId, rating, out experienceDebugString);
                        totalExperience += experience;
                        scoreReport.AppendLine(GetDaycareChildReportLocalizedString(childSimDescId, rating));

                        childManager.PreviousDayDebugString = "Day Report for ";
                        childManager.PreviousDayDebugString += childManager.ChildSimDesc != null ? childManager.ChildSimDesc.FullName : "Sim Desc Not Found";
                        childManager.PreviousDayDebugString += "\n\n";
                        childManager.PreviousDayDebugString += scoringRecord.ScoreDebugString;
                        childManager.PreviousDayDebugString += "\n\nOverall rating was " + rating + "\n";
                        childManager.PreviousDayDebugString += experienceDebugString;

                        SimDescription parentSimDesc = childManager.GetParentSimDesc();
                        if (parentSimDesc != null)
                        {
                            if (rating == Rating.Great)
                            {
                                ownerSim.ShowTNSAndPlayStingIfSelectable(LocalizeDaycareString("TnsMessage_ChildEndOfDayRatingGreat", parentSimDesc, childManager.ChildSimDesc, OwnerDescription), StyledNotification.NotificationStyle.kGameMessagePositive, parentSimDesc, OwnerDescription, string.Empty);

                                // A Great rating may add the parent to the gift list when
                                // ReceiveGifts is unlocked, the 0 to 1 roll succeeds, and enough
                                // days have passed since the last gift.
                                if (CanSimPerformInteraction(ownerSim, DaycareInteractions.ReceiveGifts)
                                    && RandomUtil.RandomChance01(kChanceToGiveGiftToDaycareSpecialist)
                                    && SimClock.ElapsedTime(TimeUnit.Days, childManager.GiftFromFamilyTimestamp) >= kMinimumTimeIntervalBetweenSendingGifts)
                                {
                                    if (giftingParentIds == null)
                                    {
                                        giftingParentIds = new List<ulong>();
                                    }
                                    giftingParentIds.Add(parentSimDesc.SimDescriptionId);
                                    childManager.GiftFromFamilyTimestamp = SimClock.CurrentTime();
                                    childManager.PreviousDayDebugString += "Gift received\n";
                                }
                            }
                            else if (rating == Rating.Terrible)
                            {
                                ownerSim.ShowTNSAndPlayStingIfSelectable(LocalizeDaycareString("TnsMessage_ChildEndOfDayRatingTerrible", parentSimDesc, childManager.ChildSimDesc, OwnerDescription), StyledNotification.NotificationStyle.kGameMessagePositive, parentSimDesc, OwnerDescription, string.Empty);
                            }
                        }

                        // Good and Great ratings add fixed progress for the problem child. Other
                        // ratings add nothing here.
                        DaycareChildManagerProblemChild problemChildManager = childManager as DaycareChildManagerProblemChild;
                        if (problemChildManager != null)
                        {
                            switch (rating)
                            {
                                case Rating.Good:
                                    problemChildManager.AddProblemChildScore(kGoodRatingProblemChildScore);
                                    childManager.PreviousDayDebugString += "Problem child good score of " + kGoodRatingProblemChildScore + " added to problem child progress\n";
                                    break;
                                case Rating.Great:
                                    problemChildManager.AddProblemChildScore(kGreatRatingProblemChildScore);
                                    childManager.PreviousDayDebugString += "Problem child great score of " + kGreatRatingProblemChildScore + " added to problem child progress\n";
                                    break;
                            }
                        }

                        string moneyDebugString;
                        // Each child is paid on its own, while the report shows the summed total.
                        int money = GetMoney(childSimDescId, rating, out moneyDebugString);
                        totalMoney += money;
                        PayOwnerSim(money, GotPaidEvent.PayType.kCareerBonus);
                        childManager.PreviousDayDebugString += moneyDebugString;

                        // Weekend days add a thank-you notice for ratings at or above Neutral when
                        // the parent is known.
                        if (SimClock.CurrentDayOfWeek == DaysOfTheWeek.Saturday || SimClock.CurrentDayOfWeek == DaysOfTheWeek.Sunday)
                        {
                            if (rating >= Rating.Neutral && parentSimDesc != null)
                            {
                                ownerSim.ShowTNSAndPlayStingIfSelectable(LocalizeDaycareString("TnsMessage_WeekendNeutralOrBetterRating", parentSimDesc, childManager.ChildSimDesc, ownerSim.SimDescription), StyledNotification.NotificationStyle.kGameMessagePositive, parentSimDesc, ownerSim.SimDescription, string.Empty);
                            }
                        }
                    }
                }

                // Experience is granted once for the summed total, and only when it is positive.
                if (totalExperience > 0f)
                {
                    UpdateXp(totalExperience);
                }

                scoreReport.AppendLine("\n" + LocalizeDaycareString(OwnerDescription.CreatedSim.IsFemale, "TnsMessage_ScoreReportMoney", OwnerDescription, totalMoney));

                if (ownerSim != null)
                {
                    ownerSim.ShowTNSIfSelectable(scoreReport.ToString(), StyledNotification.NotificationStyle.kSystemMessage, ownerSim.ObjectId, ObjectGuid.InvalidObjectGuid);

                    if (giftingParentIds != null)
                    {
                        // One gift package holds all gifting parents. It is destroyed if it cannot
                        // be set up and put in the mailbox.
                        DaycareCustomerGift gift = GlobalFunctions.CreateObjectOutOfWorld("Package", "Sims3.Gameplay.Objects.Misc.DaycareCustomerGift", null) as DaycareCustomerGift;
                        if (gift != null && !gift.SetGiftParametersAndPutInMailbox(OwnerDescription, giftingParentIds))
                        {
                            gift.Destroy();
                        }
                    }
                }
            }

            mDaycareSituation = null;
        }

        /// <summary>
        /// Bonuses add to the base instead of multiplying each other. Base 10, LTR multiplier 1.2,
        /// late parent 1.5 and weekend 1.25 give 10 + 2 + 5 + 2.5 = 19.5.
        /// </summary>
        private float GetExperience(ulong childSimDescId, Rating scoreRatingLevel, out string experienceDebugString)
        {
            RatingTuning<OverallRatingData> ratingTuning = sOverallRatingData[scoreRatingLevel];
            float baseExperience = ratingTuning.tRatingData.fExperience;
            float experience = baseExperience;

            SimDescription childSimDesc = SimDescription.Find(childSimDescId);
            // The existing relationship is read from the relationship table. With none, liking
            // counts as zero.
            Relationship relationship = Relationship.Get(childSimDesc, OwnerDescription, false);
            float liking = relationship != null ? relationship.LTR.Liking : 0f;
            float ltrMultiplier = RatingTuning<float>.GetData(ref sLTRRatingData, liking);
            // A multiplier below 1 lowers the experience, for example 0.8 subtracts a fifth of the
            // base.
            experience += (ltrMultiplier - 1f) * baseExperience;
            string multipliersDebugString = "ltr mult = " + ltrMultiplier;

            if (mDaycareSituation.IsLateParentChild(childSimDesc))
            {
                experience += (kLateParentExperienceMultiplier - 1f) * baseExperience;
                multipliersDebugString += ", late parent mult = " + kLateParentExperienceMultiplier;
            }

            if (SimClock.CurrentDayOfWeek == DaysOfTheWeek.Saturday || SimClock.CurrentDayOfWeek == DaysOfTheWeek.Sunday)
            {
                experience += (kWeekendDaycareExperienceMultiplier - 1f) * baseExperience;
                multipliersDebugString += ", weekend daycare mult = " + kWeekendDaycareExperienceMultiplier;
            }

            experienceDebugString = "Experience gain as was " + experience + " (base xp = " + baseExperience + ", " + multipliersDebugString + ")\n";
            return experience;
        }

        /// <summary>
        /// Pay comes from the rating's per-level array at Level - 1. A level outside the array pays
        /// 0 and records the reason in the debug string.
        /// </summary>
        private int GetMoney(ulong childSimDescId, Rating scoreRatingLevel, out string moneyDebugString)
        {
            RatingTuning<OverallRatingData> ratingTuning = sOverallRatingData[scoreRatingLevel];
            int levelIndex = Level - 1;
            if (levelIndex < 0 || levelIndex >= ratingTuning.tRatingData.nMoneyForLevels.Length)
            {
                moneyDebugString = "Error computing money gain there was no score tuning for the current daycare level " + Level;
                return 0;
            }

            int money = ratingTuning.tRatingData.nMoneyForLevels[levelIndex];
            moneyDebugString = "Money gain was " + money;

            if (SimClock.CurrentDayOfWeek == DaysOfTheWeek.Saturday || SimClock.CurrentDayOfWeek == DaysOfTheWeek.Sunday)
            {
                // Math.Round turns the weekend pay into an integer: 45 × 1.25 = 56.25 becomes 56.
                money = (int)Math.Round(money * kWeekendPayMultiplier);
                moneyDebugString = moneyDebugString + " (boosted to " + money + " from weekend multiplier of kWeekendPayMultiplier)";
            }

            return money;
        }

        /// <summary>
        /// Children with school homework get a suffix, giving keys such as
        /// TnsMessage_ScoreReportGood_HomeworkDone. Toddlers use the plain key.
        /// </summary>
        private string GetDaycareChildReportLocalizedString(ulong childSimDescId, Rating ratingLevel)
        {
            SimDescription childSimDesc = SimDescription.Find(childSimDescId);
            string homeworkSuffix = string.Empty;
            if (childSimDesc.Age == CASAgeGenderFlags.Child && childSimDesc.CareerManager.School != null && childSimDesc.CareerManager.School.OwnersHomework != null)
            {
                if (childSimDesc.CareerManager.School.OwnersHomework.IsComplete())
                {
                    homeworkSuffix = "_HomeworkDone";
                }
                else
                {
                    homeworkSuffix = "_HomeworkNotDone";
                }
            }

            switch (ratingLevel)
            {
                case Rating.Terrible:
                    return LocalizeDaycareString(OwnerDescription.CreatedSim.IsFemale, "TnsMessage_ScoreReportTerrible" + homeworkSuffix, childSimDesc);
                case Rating.Bad:
                    return LocalizeDaycareString(OwnerDescription.CreatedSim.IsFemale, "TnsMessage_ScoreReportBad" + homeworkSuffix, childSimDesc);
                case Rating.Neutral:
                    return LocalizeDaycareString(OwnerDescription.CreatedSim.IsFemale, "TnsMessage_ScoreReportNeutral" + homeworkSuffix, childSimDesc);
                case Rating.Good:
                    return LocalizeDaycareString(OwnerDescription.CreatedSim.IsFemale, "TnsMessage_ScoreReportGood" + homeworkSuffix, childSimDesc);
                case Rating.Great:
                    return LocalizeDaycareString(OwnerDescription.CreatedSim.IsFemale, "TnsMessage_ScoreReportGreat" + homeworkSuffix, childSimDesc);
                default:
                    return "Error";
            }
        }

        /// <summary>
        /// Deferred end of day. It terminates transports, removes the work-hour topic, ends or
        /// terminates the situation, and then applies any removal for all children.
        /// </summary>
        private class EndDaycareDayOneShot : OneShotFunction
        {
            private Daycare mDaycare;
            private EndDayType mEndDayType;

            private EndDaycareDayOneShot()
            {
            }

            /// <summary>
            /// Binds the callback at construction, so scheduling the object through
            /// Simulator.AddObject is all that is needed.
            /// </summary>
            public EndDaycareDayOneShot(Daycare daycare, EndDayType endDayType)
            {
                mDaycare = daycare;
                mEndDayType = endDayType;
                SetFunction(new Function(Callback));
            }

            private void Callback()
            {
                try
                {
                    // Transports are terminated first so no dropoff or pickup continues into a day
                    // that is closing.
                    List<ulong> childIds = new List<ulong>(mDaycare.mDaycareChildManagers.Keys);
                    for (int i = 0, count = childIds.Count; i < count; i++)
                    {
                        ulong childSimDescId = childIds[i];
                        SimDescription daycareChildSimDesc = SimDescription.Find(childSimDescId);
                        if (daycareChildSimDesc != null && daycareChildSimDesc.CreatedSim != null)
                        {
                            DaycareTransportSituation transportSituation = DaycareSituation.GetDaycareSituationForChild(daycareChildSimDesc.CreatedSim) as DaycareTransportSituation;
                            if (transportSituation != null)
                            {
                                transportSituation.TerminateSituation();
                            }
                        }
                    }

                    Sim ownerSim = mDaycare.OwnerSim;
                    if (ownerSim != null)
                    {
                        ActiveTopic.RemoveTopicFromSim(ownerSim, kDayCareWorHoursActiveTopic);
                    }

                    // Ending the workday can raise the exit event, whose scoring still needs the
                    // child managers, so removal and withdrawal come after this step.
                    if (mDaycare.mDaycareSituation != null)
                    {
                        if (mEndDayType == EndDayType.ForceTerminate)
                        {
                            mDaycare.mDaycareSituation.TerminateSituation();
                        }
                        else
                        {
                            bool success = mEndDayType == EndDayType.Success;
                            mDaycare.mDaycareSituation.EndWorkday(success);
                        }
                    }

                    // Uses a fresh copy of the keys, since the steps above may already have
                    // changed the managers.
                    List<ulong> remainingChildIds = new List<ulong>(mDaycare.mDaycareChildManagers.Keys);
                    foreach (ulong childSimDescId in remainingChildIds)
                    {
                        switch (mEndDayType)
                        {
                            case EndDayType.IncompleteAndRemoveAllChildren:
                                mDaycare.RemoveDaycareChild(childSimDescId);
                                break;
                            case EndDayType.IncompleteAndWithdrawAllChildren:
                                mDaycare.ParentWithdrawChildPoorCare(childSimDescId);
                                break;
                        }
                    }
                }
                finally
                {
                    // Cleared in finally so a failure here does not block every later
                    // EndDaycareDay call.
                    mDaycare.mEndDaycareDayOneShot = null;
                }
            }
        }

        /// <summary>
        /// Phone call offering a weekend slot for one random customer. Answering or missing the
        /// call both run the same offer dialog.
        /// </summary>
        public class WeekendDaycareCall : SimPhoneCall
        {
            private Daycare mDaycare;

            public WeekendDaycareCall(Daycare daycare, Sim sim) : base(sim)
            {
                mDaycare = daycare;
            }

            private WeekendDaycareCall()
            {
            }

            /// <summary>
            /// BeQueried makes the answer come from GetQueryResponse, which runs the dialog.
            /// </summary>
            public override AnswerType GetAnswerType()
            {
                return AnswerType.BeQueried;
            }

            public override QueryResponse GetQueryResponse(Sim actor)
            {
                if (ProcessWeekendDaycareOffer())
                    return QueryResponse.RespondPositively;
                return QueryResponse.RespondNegatively;
            }

            /// <summary>
            /// The offer is deferred to a one-shot, so the dialog also appears when the call is
            /// missed.
            /// </summary>
            protected override void OnMissed()
            {
                Simulator.AddObject(new OneShotFunction(OnMissedFunction));

                base.OnMissed();
            }

            private void OnMissedFunction()
            {
                ProcessWeekendDaycareOffer();
            }

            /// <summary>
            /// Shows the accept or cancel dialog for a random eligible child, records the choice,
            /// changes liking with the parent, and returns whether it was accepted. Returns false
            /// with no dialog when the target is not selectable or no child is eligible.
            /// </summary>
            private bool ProcessWeekendDaycareOffer()
            {
                if (TargetSim.IsSelectable)
                {
                    SimDescription childSimDesc = mDaycare.GetRandomNonWeekendDaycareChild();

                    if (childSimDesc != null)
                    {
                        SimDescription parentSimDesc = mDaycare.mDaycareChildManagers[childSimDesc.SimDescriptionId].GetParentSimDesc();
                        SimDescription daycareOwnerSimDesc = TargetSim.SimDescription;

                        String localizedQuestion = LocalizeDaycareString("DialogText_WeekendDaycareOffer", parentSimDesc, childSimDesc, daycareOwnerSimDesc);
                        bool wantsWeekendDaycare;

                        // Accepting books the child and refreshes the UI, so the weekend day
                        // appears in the schedule. Declining excludes the child from further
                        // offers until the next weekend morning.
                        if (AcceptCancelDialog.Show(localizedQuestion))
                        {
                            mDaycare.mWeekendDaycareChildrenSimDescIds.Add(childSimDesc.SimDescriptionId);
                            mDaycare.OnWeekendDaysChanged();
                            wantsWeekendDaycare = true;
                        }
                        else
                        {
                            mDaycare.mWeekendDaycareChildrenCallRejectedSimDescIds.Add(childSimDesc.SimDescriptionId);
                            wantsWeekendDaycare = false;
                        }

                        float ltrDelta;
                        if (wantsWeekendDaycare)
                        {
                            TargetSim.ShowTNSAndPlayStingIfSelectable(LocalizeDaycareString("DialogText_WeekendDaycareOfferAccepted", parentSimDesc, childSimDesc, daycareOwnerSimDesc), StyledNotification.NotificationStyle.kGameMessagePositive, parentSimDesc, daycareOwnerSimDesc, string.Empty);
                            ltrDelta = Daycare.kLtrGainFromWeekendOpportunityAccept;
                        }
                        else
                        {
                            TargetSim.ShowTNSAndPlayStingIfSelectable(LocalizeDaycareString("DialogText_WeekendDaycareOfferRejected", parentSimDesc, childSimDesc, daycareOwnerSimDesc), StyledNotification.NotificationStyle.kGameMessagePositive, parentSimDesc, daycareOwnerSimDesc, string.Empty);
                            ltrDelta = Daycare.kLtrGainFromWeekendOpportunityReject;
                        }

                        // Created if absent, so the liking change applies even between sims who
                        // have no relationship yet.
                        Relationship relationship = Relationship.Get(parentSimDesc, daycareOwnerSimDesc, true);
                        relationship.LTR.UpdateLiking(ltrDelta);
                        
                        return wantsWeekendDaycare;        
                    }
                }

                return false;
            }
        }

        #endregion Daycare day schedule logic

        #region Daycare interaction classes

        /// <summary>
        /// Owner-run story time: gathers every child and toddler on the lot around a jig, plays a
        /// timed loop, then releases the audience through AudienceDisperseEvent.
        /// </summary>
        public sealed class TellTale : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            private sealed class Definition : SoloSimInteractionDefinition<TellTale>
            {
                /// <summary>
                /// Needs a non-NPC actor whose level unlocks TellTale, and at least one child or
                /// toddler on the actor's current lot.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.IsNPC == true)
                        return false;

                    if (CanSimPerformInteraction(a, DaycareInteractions.TellTale) == false)
                        return false;

                    // GetKidsToListenToTale returns null when no kid is found, so a null list
                    // greys out the interaction.
                    List<Sim> listOfKids = TellTale.GetKidsToListenToTale(a);

                    return listOfKids != null;
                }
            }

            #region Event related
            /// <summary>
            /// ListenToTale instances subscribe to this event. Raising it ends their loops.
            /// </summary>
            public delegate void ExitListenToTaleInteraction();
            public event ExitListenToTaleInteraction AudienceDisperseEvent;
            #endregion

            #region Variables
            /// <summary>
            /// Loop length in sim minutes, chosen when the story starts.
            /// </summary>
            private float mTaleDuration;
            private TellTaleJig mTellTaleJig;
            #endregion

            #region Methods
            public Jig Jig { get { return mTellTaleJig; } }

            /// <summary>
            /// Creates and places the jig, routes the teller to it, calls the kids, waits for them,
            /// then loops the story. Any failure before the loop returns false.
            /// </summary>
            protected override bool Run()
            {
                List<Sim> listOfKids = GetKidsToListenToTale(Actor);

                if (listOfKids == null)
                    return false;

                // The jig must exist before the kids are called, because ListenToTale routes
                // around it through the Jig property.
                mTellTaleJig = GlobalFunctions.CreateObjectOutOfWorld("tellTale_jig", ProductVersion.EP4) as TellTaleJig;
                if (mTellTaleJig == null)
                    return false;
                
                // Let the tell tale jig know who is the story teller.
                mTellTaleJig.SetStoryTeller(Actor);

                // Let the tell tale jig know all audience members.
                mTellTaleJig.SetStoryListeners(listOfKids);

                Vector3 startingLocation = Actor.Position;
                Vector3 forward = Actor.ForwardVector;
                
                // Set jig to Actor's location and forward vector.
                mTellTaleJig.SetPosition(startingLocation);
                mTellTaleJig.SetForward(forward);
                // The jig starts at the teller's position and facing, then moves to a nearby free
                // spot. If none is found the interaction fails.
                if ( GlobalFunctions.FindGoodLocationNearby(mTellTaleJig, ref startingLocation, ref forward, true) == false )
                {
                    return false;
                }
                mTellTaleJig.SetPosition(startingLocation);
                mTellTaleJig.SetForward ( forward );
                mTellTaleJig.AddToWorld();

                Route route = CreateRoute ( Actor, mTellTaleJig );
                // The route's lock key and ignore list come from CreateRoute, so the jig does not
                // block the path to its own slot.
                route.PlanToSlot(mTellTaleJig, Slot.RoutingSlot_0); 

                if ( Actor.DoRoute( route ) == false )
                {
                    return false;
                }

                EnterStateMachine("social_callOver", "Enter", "x");
                AnimateSim("Exit");

                // Each kid gets a user-directed ListenToTale that targets the teller, which it
                // uses to find the running TellTale.
                foreach (Sim kid in listOfKids)
                {
                    InteractionInstance interaction = ListenToTale.Singleton.CreateInstance(Actor, kid, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);               

                    kid.InteractionQueue.Add(interaction);
                }

                // Wait to let kids gather.
                Actor.WaitForExitReason(kTellTaleHangOutTimeBeforeStoryStarts, ExitReason.UserCanceled);

                // The interaction ends if the gathering wait was cancelled or interrupted.
                if (Actor.HasExitReason())
                    return false;

                StandardEntry();
                BeginCommodityUpdates();
                // Tuned default picks a length between 30 and 60 minutes.
                mTaleDuration = RandomUtil.GetFloat(kTellTaleDuration[0], kTellTaleDuration[1]);  // Select a random length of tale duration.
                EnterStateMachine("Daycare", "Enter", "x");
                AnimateSim("Tell Tale Loop");
                DoLoop(ExitReason.Default, new InsideLoopFunction(TellTaleLoopDelegate), mCurrentStateMachine);

                // The audience is released and the jig destroyed before the exit animation,
                // whether the loop finished or was cancelled.
                PostTellTaleCleanup();

                //if the player canceled the interaction, then exit differently.
                bool bSuccess = true;
                // A user cancel plays the interrupted exit and reports failure to the commodity
                // updates and to the caller.
                if (Actor.HasExitReason(ExitReason.UserCanceled) == true)
                {
                    AnimateSim("Exit - Tell Tale Interrupted");
                    bSuccess = false;
                }
                else
                {
                    AnimateSim("Exit");
                }
                EndCommodityUpdates(bSuccess);
                StandardExit();
                return bSuccess;
            }

            /// <summary>
            /// Returns null for a missing actor or jig. The route locks the jig's id and ignores
            /// both the jig and the actor as obstacles.
            /// </summary>
            public static Route CreateRoute(Sim actor, Jig jig)
            {
                if (actor == null || jig == null)
                    return null;

                Route route = actor.CreateRoute();
                route.SetLockKeys(new ulong[] { jig.ObjectId.mValue });
                route.AddObjectToIgnoreForRoute(jig.ObjectId);
                route.AddObjectToIgnoreForRoute(actor.ObjectId);
                return route;
            }

            /// <summary>
            /// Releases the audience, then also ends any ListenToTale still running on kids on the
            /// lot that targets this actor, for when Run ended early.
            /// </summary>
            public override void Cleanup()
            {
                PostTellTaleCleanup();
                List<Sim> listOfKids = GetKidsToListenToTale ( Actor );
                if ( listOfKids != null )
                {
                    InteractionQueue interactionQueue;
                    foreach ( Sim kid in listOfKids )
                    {
                        interactionQueue = kid.InteractionQueue;
                        if ( interactionQueue != null )
                        {
                            ListenToTale runningInteraction = interactionQueue.RunningInteraction as ListenToTale;
                            if ( runningInteraction != null && runningInteraction.Target == this.Actor )
                            {
                                kid.AddExitReason ( ExitReason.Finished );
                            }
                        }
                    }
                }
                base.Cleanup();
            }

            private void PostTellTaleCleanup()
            {
                DisperseAudience();
                DestroyJig();
            }

            /// <summary>
            /// Raises the event once and then drops all handlers, so the second call from Cleanup
            /// does nothing.
            /// </summary>
            private void DisperseAudience()
            {
                if (AudienceDisperseEvent != null)
                {
                    AudienceDisperseEvent();
                    AudienceDisperseEvent = null;
                }
            }

            private void DestroyJig()
            {
                if (mTellTaleJig != null)
                {
                    mTellTaleJig.Destroy();
                    mTellTaleJig = null;
                }
            }

            /// <summary>
            /// Ends the loop once its lifetime reaches the chosen duration, for example 45 minutes.
            /// </summary>
            private void TellTaleLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime >= mTaleDuration)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Collects every child and toddler on the actor's current lot, whatever their
            /// household. Returns null rather than an empty list when there are none.
            /// </summary>
            private static List<Sim> GetKidsToListenToTale(Sim actor)
            {
                List<Sim> listOfKids = null;

                foreach (Sim sim in actor.LotCurrent.GetSims())
                {
                    if (sim == actor)
                    {
                        continue;
                    }

                    SimDescription simDescription = sim.SimDescription;

                    if (simDescription.Child || simDescription.Toddler)
                    {
                        if (listOfKids == null)
                        {
                            listOfKids = new List<Sim>();
                        }

                        listOfKids.Add(sim);
                    }
                }

                return listOfKids;
            }

            #endregion
        }

        /// <summary>
        /// Audience side of TellTale: routes a kid near the teller, loops until the teller
        /// disperses the audience, then adds Friendly commodity with the teller.
        /// </summary>
        private sealed class ListenToTale : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, ListenToTale>
            {
                /// <summary>
                /// Always available, since only TellTale queues it on kids it has already chosen.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            TellTale mTellTale;

            #region Methods
            protected override bool Run()
            {
                // Fails when the target is no longer running TellTale, for example when the story
                // was cancelled first.
                mTellTale = Target.InteractionQueue.RunningInteraction as TellTale;
                if (mTellTale == null)
                    return false;

                // Find a suitable place around the story teller: first in a cone in front, then anywhere nearby.
                bool routingSucessful = RouteToConeInFrontOfStoryTeller(true);
                if (!routingSucessful)
                    routingSucessful = RouteToConeInFrontOfStoryTeller(false);

                if (!routingSucessful)
                    return false;


                StandardEntry();
                BeginCommodityUpdates();
                // Subscribed only after routing succeeds. UnregisterEvent removes the handler on
                // every exit path.
                mTellTale.AudienceDisperseEvent += ExitInteraction;
                EnterStateMachine("Daycare", "Enter", "x");
                AnimateSim("Listen To Tale Loop");

                bool success = false;
                // The relationship bonus is given only when the loop succeeds and the imaginary
                // friend rule allows the two to socialize.
                if (DoLoop(ExitReason.Default) && OccultImaginaryFriend.CanSimSocializeWithSim(Actor, Target))
                {
                    Relationship relationship = Relationship.Get(Actor, Target, true);
                    if (relationship != null)
                    {
                        relationship.UpdateSTCAndLTR(Actor, Target, CommodityTypes.Friendly, kTellTaleFriendlyCommodityIncrease);
                    }
                    success = true;
                }

                UnregisterEvent();
                AnimateSim("Exit");
                
                EndCommodityUpdates(success);
                StandardExit();
                return success;
            }

            public override void Cleanup()
            {
                UnregisterEvent();

                base.Cleanup();
            }

            /// <returns>Returns true if an open spot has been found.</returns>
            private bool RouteToConeInFrontOfStoryTeller(bool firstTry)
            {
                Jig jigTellTale = mTellTale.Jig;
                if (jigTellTale == null)
                    return false;

                Sim.RouteFailFrequency routeFailFrequencyPrev = Actor.PlayRouteFailFrequency;
                try
                {
                    Route route = TellTale.CreateRoute ( Actor, jigTellTale );
                    route.SetValidRooms(jigTellTale.LotCurrent.LotId, new int[] { jigTellTale.RoomId });
                    route.SetOption(Route.RouteOption.DesireInsideOnly, true);
                    // The first try stays in the jig's room without inside/outside transitions.
                    // The second allows transitions.
                    route.SetOption(Route.RouteOption.AllowNonInsideOutsideTransition, !firstTry);

                    RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
                    radialRangeDestination.mTargetObject = Target;
                    radialRangeDestination.mCenterPoint = Target.Position;
                    radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsObject;
                    radialRangeDestination.ScoreFunctionWeights[6] = 1.0f;
                    radialRangeDestination.mfPreferredSpacing = 0.1f;
                    radialRangeDestination.mfRayCastVerticalOffset = 1.75f;

                    // first try stands in a cone in front of the teller
                    if (firstTry)
                    {
                        Actor.PlayRouteFailFrequency = Sim.RouteFailFrequency.NeverPlayRouteFail;
                        radialRangeDestination.mConeVector = Target.ForwardVector;
                        radialRangeDestination.mfConeAngle = kConeAngleInFrontStoryTellerToStandOrSitOnFloor;
                        radialRangeDestination.mfMinRadius = 0.75f;
                        radialRangeDestination.mfMaxRadius = 3.0f;
                    }
                    else // otherwise try anywhere in a wider ring around the story teller
                    {
                        radialRangeDestination.mfMinRadius = 0.75f;
                        radialRangeDestination.mfMaxRadius = 6.0f;
                        radialRangeDestination.ScoreFunctionWeights[2] = 1.0f;
                    }

                    route.AddDestination(radialRangeDestination);
                    route.Plan();

                    return Actor.DoRoute(route);
                }
                finally
                {
                    Actor.PlayRouteFailFrequency = routeFailFrequencyPrev;
                    // if we had a route failure during the first try, clear it so not to break the second try
                    if (firstTry)
                        Actor.RemoveExitReason(ExitReason.RouteFailed);
                }
            }

            /// <summary>
            /// Handler for AudienceDisperseEvent: ending the kid's loop with Finished.
            /// </summary>
            private void ExitInteraction()
            {
                Actor.AddExitReason ( ExitReason.Finished );
            }

            /// <summary>
            /// Removes the handler and drops the reference. Safe to call from both Run and Cleanup.
            /// </summary>
            private void UnregisterEvent()
            {
                if (mTellTale != null)
                {
                    mTellTale.AudienceDisperseEvent -= ExitInteraction;
                    mTellTale = null;
                }
            }
            #endregion
        }

        /// <summary>
        /// Problem-child interaction that routes to an unbroken repairable object and breaks it.
        /// </summary>
        public sealed class Tantrum : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GameObject, Tantrum>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only the problem child can run it, and only on a repairable object that is
                    // not broken yet.
                    return target.Repairable != null && !target.Repairable.Broken && Daycare.IsProblemChildStatic(a.SimDescription.SimDescriptionId);
                }
            }

            protected override bool Run()
            {
                bool wasDamagingObject = false;

                // Routes within 0.5 to 2 metres. A failed route returns false without entering the
                // interaction.
                if (Actor.RouteToObjectRadialRange(Target, 0.5f, 2f))
                {
                    StandardEntry();
                    BeginCommodityUpdates();

                    // Checked again after routing, since the object may have broken while the
                    // child walked over.
                    if (!Target.Repairable.Broken)
                    {
                        EnterStateMachine("Daycare", "Enter", "x");
                        Animate("x", "Throw Tantrum");
                        Animate("x", "Exit");

                        Target.Repairable.BreakObject(null, true);
                        
                        wasDamagingObject = true;
                    }
                    EndCommodityUpdates(wasDamagingObject);
                    StandardExit();
                }
                return wasDamagingObject;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }
        }

        /// <summary>
        /// Social with the problem child that uses a dedicated two-person jig. OnTalkAboutProblems
        /// adds to the child's progress.
        /// </summary>
        public sealed class TalkAboutProblems : SocialInteractionA
        {
            private const string kTalkAboutProblemsDaycareProblemChildSocialActionKey = "Talk About Problems Daycare Problem Child";
            private const string kTalkAboutProblemsSocialJig = "daycareProblems_1pt25_r2_c0_jig";
            private const string sLocalizationKey = "Gameplay/Excel/Socializing/Action";
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:" + name, parameters);
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : SocialInteractionA.Definition
            {
                /// <summary>
                /// Binds the social action by key with no extra path entries.
                /// </summary>
                public Definition() : base(kTalkAboutProblemsDaycareProblemChildSocialActionKey, new string[0], null, false)
                {
                }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    SocialInteractionA si = new TalkAboutProblems();
                    si.Init(ref parameters);
                    return si;
                }
            }

            /// <summary>
            /// Requires the actor's level to unlock TalkAboutProblems, level 6 by default, and the
            /// target to be the problem child.
            /// </summary>
            public static bool CanTalkAboutProblems(Sim a, Sim target)
            {
                if (CanSimPerformInteraction(a, DaycareInteractions.TalkAboutProblems) && IsProblemChildStatic(target.SimDescription.SimDescriptionId))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Adds a random 5 to 10 points by default to the problem child's progress. Does
            /// nothing when the actor holds no Daycare or the target has no problem child manager.
            /// </summary>
            public static void OnTalkAboutProblems(Sim actor, Sim target)
            {
                Daycare daycare = actor.Occupation as Daycare;

                if (daycare != null)
                {
                    DaycareChildManagerProblemChild problemChildManager = daycare.GetChildManager(target.SimDescription.SimDescriptionId) as DaycareChildManagerProblemChild;

                    if (problemChildManager != null)
                    {
                        float randomScoreProblemChild =  RandomUtil.GetFloat(Daycare.kTalkAboutProblemsScoreForProblemChildMin, Daycare.kTalkAboutProblemsScoreForProblemChildMax);
                        problemChildManager.AddProblemChildScore(randomScoreProblemChild);
                    }
                }
            }

            /// <summary>
            /// The jig is set before base.Run so the social uses it instead of a default placement.
            /// </summary>
            protected override bool Run() {
                this.SocialJig = GlobalFunctions.CreateObjectOutOfWorld(kTalkAboutProblemsSocialJig, ProductVersion.EP4) as SocialJigTwoPerson;
                return base.Run();
            }

        }

        /// <summary>
        /// Persisted record of the parent from a successful Joys of Children social. MakeChild may
        /// later give that parent a baby or an adopted child.
        /// </summary>
        [Persistable]
        public class JoysOfChildrenSuccess {
            /// <summary>
            /// SimDescriptionId of the parent. MakeChild resolves it and does nothing if the sim no
            /// longer exists.
            /// </summary>
            private ulong mParent;

            private JoysOfChildrenSuccess() {

            }

            internal JoysOfChildrenSuccess(ulong sim) {
                mParent = sim;
            }

            /// <summary>
            /// After an 80% roll by default, either starts a pregnancy with the parent's partner or
            /// adopts a baby, toddler or child into the parent's household.
            /// </summary>
            internal void MakeChild() {
                if (!RandomUtil.RandomChance01(kChanceOfDecidingToReproduceOrAdoptAKid)) {
                    return;
                }

                SimDescription parentDesc = SimDescription.Find(mParent);
                
                if (parentDesc == null) {
                    return;
                }

                Household household = parentDesc.Household;
                // A household already at ten members, counting pregnancies, gets no new child.
                if (household.NumActorMembersCountingPregnancy >= 10) {
                    return;
                }

                // A townie household with a virtual lot still qualifies, since the child is
                // instantiated on that lot.
                Lot lot = household.LotHome ?? household.VirtualLotHome;

                if (lot == null) {
                    return;
                }

                bool startPregnancy = true;

                SimDescription partnerDesc = parentDesc.Partner;

                // Try for a baby with the partner; adopt if that is not possible.
                if (partnerDesc != null) {                    
                    Sim partner = (partnerDesc.CreatedSim ?? partnerDesc.Instantiate(lot));
                    if (partner != null) {
                        GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                        Sim parent = parentDesc.CreatedSim ?? parentDesc.Instantiate(lot);

                        if (parent != null && Pregnancy.CanTryForBaby(partner, parent, ref greyedOutTooltipCallback)) {
                            // startPregnancy ends true, and so the adoption block runs, unless a
                            // pregnancy actually started.
                            startPregnancy = !Pregnancy.Start(partner, parent);
                        }
                    }
                }

                if (startPregnancy) {

                    SimUtils.SimCreationSpec spec = new SimUtils.SimCreationSpec();
                    // The age comes from a three-entry array indexed by RandomUtil.GetInt(0, 2).
                    spec.Age = new CASAgeGenderFlags[] { 
                        CASAgeGenderFlags.Baby, 
                        CASAgeGenderFlags.Toddler, 
                        CASAgeGenderFlags.Child
                    }[RandomUtil.GetInt(0, 2)];
                    spec.Normalize();

                    SimDescription childDesc = spec.Instantiate();

                    if (childDesc != null) {                        
                        childDesc.LastName =  parentDesc.LastName;
                        childDesc.WasAdopted = true;

                        // The adopted child joins the household, is linked as the parent's child,
                        // starts as a good friend of the parent, and is instantiated off screen on
                        // the lot.
                        household.Add(childDesc);
                        parentDesc.Genealogy.AddChild(childDesc.Genealogy);

                        Relationship relationshipWithParent = Relationship.Get(parentDesc, childDesc, true);

                        if (relationshipWithParent != null) {
                            relationshipWithParent.ForceChangeState(LongTermRelationshipTypes.GoodFriend);
                        }

                        childDesc.InstantiateOffScreen(lot);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the daycare provider help a child in their care with homework, by queuing the
        /// child's own help-with-homework interaction with the provider as helper.
        /// </summary>
        public sealed class HelpDaycareChildWithHomework : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, HelpDaycareChildWithHomework>
            {
                /// <summary>
                /// Requires the child to be in a daycare situation with this provider and to have
                /// homework that passes its own base test.
                /// </summary>
                protected override bool Test(Sim daycareSim, Sim childSim, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only allow the interaction while the child is in a daycare situation with this provider
                    if (DaycareSituation.IsChildInDaycareSituationWithDaycareProvider(childSim, daycareSim))
                    {
                        SimDescription childSimDesc = childSim.SimDescription;
                        if (childSimDesc.Child && childSimDesc.CareerManager.School != null &&
                            childSimDesc.CareerManager.School.OwnersHomework != null &&
                            childSimDesc.CareerManager.School.OwnersHomework.BaseTest(childSim))
                        {
                            return true;
                        }
                    }

                    return false;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Careers/Metrics:HelpWithHomework");
                }
            }

            protected override bool Run()
            {
                SimDescription childSimDesc = Target.SimDescription;

                // Built on the homework object and targeting the child, with this interaction's
                // priority and autonomy. SetHelper ties it to the provider.
                InteractionInstance instance = Homework.GetHelpWithHomework.Singleton.CreateInstance(childSimDesc.CareerManager.School.OwnersHomework, Target, this.GetPriority(), Autonomous, CancellableByPlayer) as Homework.GetHelpWithHomework;
                (instance as Homework.GetHelpWithHomework).SetHelper(Actor);

                // AddNext puts it at the front of the child's queue. Failing to queue makes this
                // interaction fail.
                if (!Target.InteractionQueue.AddNext(instance))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Map tag on the owner's home lot that shows the daycare icon and is active only while a
        /// daycare situation exists for the owner.
        /// </summary>
        internal class DaycareMapTag : ActiveCareerMapTag
        {
            protected DaycareMapTag()
            {
            }

            public DaycareMapTag(Sim owner)
                : base(owner, null)
            {
            }

            /// <summary>
            /// Without a daycare situation the icon is the invalid key, so no icon is drawn.
            /// </summary>
            public override ResourceKey IconKey
            {
                get
                {
                    DaycareSituation daycareSituation = DaycareSituation.GetDaycareSituationForSim(Owner);
                    if (daycareSituation != null)
                    {
                        return ResourceKey.CreatePNGKey(kDaycareActiveCareerMapTagIcon, 0);
                    }
                    return ResourceKey.kInvalidResourceKey;
                }
            }

            public override GameObject Target
            {
                get
                {
                    return Owner.LotHome;
                }
            }

            public override bool IsActive
            {
                get
                {
                    DaycareSituation daycareSituation = DaycareSituation.GetDaycareSituationForSim(Owner);
                    return daycareSituation != null;
                }
            }

            public override string HoverText
            {
                get
                {
                    return Localization.LocalizeString(Owner.IsFemale, "Gameplay/Occupation/XpBasedCareer:Daycare");
                }
            }
        }

        #endregion Daycare interaction classes

        #region Debug Tooling

        /// <summary>
        /// Base for debug menu entries that list one submenu item per child manager. Test checks
        /// the target's Daycare, while AddInteractions reads the actor's Daycare.
        /// </summary>
        public abstract class DEBUG_DaycareChildManagerInteraction<TInteractionThis> : ImmediateInteraction<Sim, Sim>
        where TInteractionThis : InteractionInstance, new()
        {

            [DoesntRequireTuning]
            protected abstract class DefinitionBase<TInteraction> : InteractionDefinition<Sim, Sim, TInteraction>
            where TInteraction : InteractionInstance, new()
            {
                /// <summary>
                /// Zero marks the placeholder definition made when there are no child managers.
                /// </summary>
                private ulong mChildSimDescId = 0;
                public ulong ChildSimDescId
                {
                    get { return mChildSimDescId; }
                }

                public DefinitionBase()
                {
                }

                protected DefinitionBase(ulong childSimDescId)
                {
                    mChildSimDescId = childSimDescId;
                }

                /// <summary>
                /// Greys the entry out with a tooltip while the target's daycare has no child
                /// managers.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Daycare daycare = target.Occupation as Daycare;
                    if (daycare != null)
                    {
                        if (daycare.mDaycareChildManagers.Values.Count > 0)
                        {
                            return true;
                        }
                        else
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("No child managers have been created for the daycare yet");
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Label for the submenu that holds the per-child entries.
                /// </summary>
                protected abstract string GetInteractionPath();
                
                /// <summary>
                /// Per-child entries sit one level deeper, under this class's label. The
                /// placeholder sits directly under the daycare debug root.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    if (mChildSimDescId != 0)
                    {
                        return new string[] { kDaycareDebugInteractionPath, GetInteractionPath() };
                    }
                    else
                    {
                        return new string[] { kDaycareDebugInteractionPath };
                    }
                }

                /// <summary>
                /// Per-child entries are named after the child, or empty if the child cannot be
                /// found. The placeholder uses the submenu label as its name.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    if (mChildSimDescId != 0)
                    {
                        SimDescription childSimDesc = SimDescription.Find(mChildSimDescId);
                        if (childSimDesc != null)
                        {
                            return "For " + childSimDesc.FullName;
                        }
                        return string.Empty;
                    }
                    else
                    {
                        return GetInteractionPath();
                    }
                }

                /// <summary>
                /// Expands the single registered definition into one entry per child manager, or
                /// one placeholder when there are none.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    Daycare daycare = actor.Occupation as Daycare;
                    if (daycare != null)
                    {
                        if (daycare.mDaycareChildManagers.Values.Count > 0)
                        {
                            foreach (DaycareChildManager childManager in daycare.mDaycareChildManagers.Values)
                            {
                                DefinitionBase<TInteraction> debugDef = CreateDefinition(childManager.ChildSimDescId);
                                results.Add(new InteractionObjectPair(debugDef, target));
                            }
                        }
                        else
                        {
                            DefinitionBase<TInteraction> debugDef = CreateDefinition(0);  //this will trigger the code path for no label
                            results.Add(new InteractionObjectPair(debugDef, target));
                        }                        
                    }
                }

                protected abstract DefinitionBase<TInteraction> CreateDefinition(ulong childSimDescId);
            }
        }


        /// <summary>
        /// Debug entry that shows a per-child debug string as notices, wrapping lines at 40
        /// characters and splitting into pages of 35 lines.
        /// </summary>
        public class DEBUG_DaycareChildManagerTns<TInteractionThis> : DEBUG_DaycareChildManagerInteraction<TInteractionThis>
        where TInteractionThis : InteractionInstance, new()
        {
            private const int kTnsWidth = 40;
            private const int kTnsLinesPerPage = 35;

            [DoesntRequireTuning]
            protected abstract class DefinitionBaseTns<TInteraction> : DefinitionBase<TInteraction>
            where TInteraction : InteractionInstance, new()
            {
                public DefinitionBaseTns()
                {
                }

                protected DefinitionBaseTns(ulong childSimDescId)
                    : base(childSimDescId)
                {
                }


                /// <summary>
                /// Selects which stored debug string of the child manager to show.
                /// </summary>
                public abstract string GetDebugString(DaycareChildManager childManager);
            }

            protected override bool Run()
            {
                Daycare daycare = Target.Occupation as Daycare;
                DefinitionBaseTns<TInteractionThis> def = InteractionDefinition as DefinitionBaseTns<TInteractionThis>;
                DaycareChildManager childManager = daycare.mDaycareChildManagers[def.ChildSimDescId];
                string debugString;
                if (childManager != null)
                {
                    debugString = def.GetDebugString(childManager);
                }
                else
                {
                    debugString = "Error daycare child manager not found";
                }

                // Splits on both line-ending styles so each line can be wrapped on its own.
                string[] debugStringLines = debugString.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

                List<string> debugStringLinesList = new List<string>(debugStringLines);
                // A line over 40 characters keeps its first 40, and the rest is inserted after it
                // and wrapped on the next pass: 95 characters become 40, 40 and 15.
                for (int i = 0; i < debugStringLinesList.Count; i++)
                {
                    if (debugStringLinesList[i].Length > kTnsWidth)
                    {
                        string beginningChunk = debugStringLinesList[i].Substring(0, kTnsWidth);
                        string endChunk = debugStringLinesList[i].Substring(kTnsWidth);

                        debugStringLinesList[i] = beginningChunk;
                        debugStringLinesList.Insert(i + 1, endChunk);
                    }
                }

                // 70 lines gives 70 / 35 + 1 = 3 pages. (70 + 3) / 35 = 2 is not above 3, so three
                // pages remain.
                int numPages = (debugStringLinesList.Count / kTnsLinesPerPage) + 1;

                // Adds a page when the header lines inserted below would push the content past the
                // page count.
                if (((debugStringLinesList.Count + numPages) / kTnsLinesPerPage) > numPages)
                {
                    numPages++;
                }

                if (numPages > 1)
                {
                    // Inserts a header at the start of every page. Each insert shifts the
                    // following lines, so the later headers land on the new page boundaries.
                    for (int currentPageNum = 0; currentPageNum < numPages; currentPageNum++)
                    {
                        debugStringLinesList.Insert(currentPageNum * kTnsLinesPerPage, "Page " + (currentPageNum + 1) + " of " + numPages + "\n");
                    }

                    // Each page becomes a separate notice holding up to 35 lines, headers
                    // included.
                    for (int currentPageNum = 0; currentPageNum < numPages; currentPageNum++)
                    {
                        StringBuilder debugStringPage = new StringBuilder();
                        int count = debugStringLinesList.Count;
                        for (int lineIndex = currentPageNum * kTnsLinesPerPage; lineIndex < (currentPageNum + 1) *kTnsLinesPerPage && lineIndex < count; lineIndex++)
                        {
                            debugStringPage.AppendLine(debugStringLinesList[lineIndex]);
                        }
                        daycare.OwnerSim.ShowTNSIfSelectable(debugStringPage.ToString(), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid);
                    }
                } 
                else
                {
                    daycare.OwnerSim.ShowTNSIfSelectable(debugString, StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid);
                }
                
                return true;
            }
        }



        /// <summary>
        /// Debug entry showing a child's previous-day report, which OnDaycareSituationExit builds.
        /// </summary>
        public sealed class DEBUG_DaycareScoreRecords : DEBUG_DaycareChildManagerTns<DEBUG_DaycareScoreRecords>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : DefinitionBaseTns<DEBUG_DaycareScoreRecords>
            {
                public Definition()
                {
                }

                private Definition(ulong childSimDescId)
                    : base(childSimDescId)
                {
                }

                protected override string GetInteractionPath()
                {
                    return "Daycare Child Record ...";
                }

                protected override DefinitionBase<DEBUG_DaycareScoreRecords> CreateDefinition(ulong childSimDescId)
                {
                    return new Definition(childSimDescId);
                }

                public override string GetDebugString(DaycareChildManager childManager)
                {
                    return childManager.PreviousDayDebugString;
                }
            }
        }

        /// <summary>
        /// Debug entry showing a child's last transport situation debug string.
        /// </summary>
        public sealed class DEBUG_DaycareTransportSituation : DEBUG_DaycareChildManagerTns<DEBUG_DaycareTransportSituation>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : DefinitionBaseTns<DEBUG_DaycareTransportSituation>
            {
                public Definition()
                {
                }

                private Definition(ulong childSimDescId)
                    : base(childSimDescId)
                {
                }

                protected override string GetInteractionPath()
                {
                    return "Daycare Transport Record ...";
                }

                protected override DefinitionBase<DEBUG_DaycareTransportSituation> CreateDefinition(ulong childSimDescId)
                {
                    return new Definition(childSimDescId);
                }

                public override string GetDebugString(DaycareChildManager childManager)
                {
                    return childManager.PreviousTransportSituationDebugString;
                }
            }
        }

        /// <summary>
        /// Debug entry that withdraws the chosen child as if for poor care, with the same ban and
        /// cooldown slot that can suspend the daycare.
        /// </summary>
        public sealed class DEBUG_DaycareForceParentToWithdrawChild : DEBUG_DaycareChildManagerInteraction<DEBUG_DaycareForceParentToWithdrawChild>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : DefinitionBase<DEBUG_DaycareForceParentToWithdrawChild>
            {
                public Definition()
                {
                }

                private Definition(ulong childSimDescId)
                    : base(childSimDescId)
                {
                }

                protected override string GetInteractionPath()
                {
                    return "Force Parent To Withdraw Child ...";
                }

                protected override DefinitionBase<DEBUG_DaycareForceParentToWithdrawChild> CreateDefinition(ulong childSimDescId)
                {
                    return new Definition(childSimDescId);
                }
            }


            protected override bool Run()
            {
                Daycare daycare = Target.Occupation as Daycare;
                Definition def = InteractionDefinition as Definition;
                daycare.ParentWithdrawChildPoorCare(def.ChildSimDescId);

                return base.Run();
            }
        }


        /// <summary>
        /// Debug entry that sets the problem child's progress to a chosen value, or shows a
        /// placeholder label when there is no problem child.
        /// </summary>
        public class DEBUG_DaycareProblemChild : ImmediateInteraction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            protected class Definition : InteractionDefinition<Sim, Sim, DEBUG_DaycareProblemChild>
            {
                private string kProblemChildInteractionPath = "Problem Child ...";
                /// <summary>
                /// Target progress value. -1 marks the placeholder entry, and values from 100 name
                /// the entry "Solve Problem Child".
                /// </summary>
                public readonly float mfValue;

                public Definition()
                {
                }

                protected Definition(float fValue)
                {
                    mfValue = fValue;
                }



                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Daycare daycare = target.Occupation as Daycare;
                    if (daycare != null)
                    {
                        if (DaycareChildManagerProblemChild.HasProblemChild())
                        {
                            return true;
                        }
                        else
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("No problem child in the daycare");
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Preset entries sit inside the "Problem Child ..." submenu. The placeholder sits
                /// directly under the daycare debug root.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    if (mfValue < 0)
                    {
                        return new string[] { kDaycareDebugInteractionPath };
                    }
                    else
                    {
                        return new string[] { kDaycareDebugInteractionPath, kProblemChildInteractionPath };
                    }
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    if (mfValue < 0)
                    {
                        return kProblemChildInteractionPath;
                    }
                    else if (mfValue >= 100)
                    {
                        return "Solve Problem Child";
                    }
                    else
                    {
                        return "Set Problem Child To " + 100 * mfValue / 100.0f + "% solved";
                    }
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    Daycare daycare = actor.Occupation as Daycare;
                    if (daycare != null)
                    {
                        if (DaycareChildManagerProblemChild.HasProblemChild())
                        {
                            // Four presets: 0, 50, 99.9 and 100.
                            results.Add(new InteractionObjectPair(new DEBUG_DaycareProblemChild.Definition(0.0f), target));
                            results.Add(new InteractionObjectPair(new DEBUG_DaycareProblemChild.Definition(50.0f), target));
                            results.Add(new InteractionObjectPair(new DEBUG_DaycareProblemChild.Definition(99.9f), target));
                            results.Add(new InteractionObjectPair(new DEBUG_DaycareProblemChild.Definition(100.0f), target));
                        } 
                        else
                        {
                            DEBUG_DaycareProblemChild.Definition def = new DEBUG_DaycareProblemChild.Definition(-1.0f);
                            results.Add(new InteractionObjectPair(def, target));
                        }
                    }
                }
            }

            
            /// <summary>
            /// Finds the problem child's manager on the target's daycare. Returns false when there
            /// is none.
            /// </summary>
            protected override bool Run() 
            {
                Daycare daycare = Target.Occupation as Daycare;
                DaycareChildManagerProblemChild problemChildManager = daycare.GetChildManager(DaycareChildManagerProblemChild.GetProblemChildSimDescriptionId()) as DaycareChildManagerProblemChild;
                if (problemChildManager != null)
                {
                    Definition definition = InteractionDefinition as Definition;
                    // Adds the difference between the chosen value and the current score: a score
                    // of 30 with target 50 adds 20.
                    float deltaProblemChildProgress = definition.mfValue - problemChildManager.ProblemChildScore;
                    problemChildManager.AddProblemChildScore(deltaProblemChildProgress);
                    return true;
                }

                return false;
            }
        }
        #endregion Debug Tooling

    }
}
