/*
 * Tracks, for a romantic pair of sims, how visible their romance is and which of them cheats, and
 * turns that into accusations, breakups and romance reputations. Events such as displays of
 * affection, visits, calls, love letters and betrayals add points through UpdateVisibilityPoints,
 * which clamps to 0–100, maps the total to one of three levels, fires level-up events and
 * recomputes both sims' reputations, while DecayVisibility takes points back over time. While
 * either direction is Cheating, lot-change listeners on both sims may push an accusation when the
 * pair meet. Reputations are counted from mini relationships and refreshed daily for the active
 * household, and state moves between worlds through mini relationships and the export stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using SimDescription = Sims3.Gameplay.CAS.SimDescription;
using Vector3 = Sims3.SimIFace.Vector3;

namespace Sims3.Gameplay.Socializing
{
    /// <summary>
    /// Owned by one Relationship (mParent), whose SimDescriptionA and SimDescriptionB define the A
    /// and B sides used by every directional field and flag below. The parent-taking constructors
    /// add the romance topic and hook accusation listeners; Cleanup undoes both, as
    /// ExecuteCleanSlateBehavior does before it replaces a state.
    /// </summary>
    [Persistable]
    public class RomanceVisibilityState : IExportableContent
    {
        internal const float kMinimumVisibilityPoints = 0f;

        /// <summary>
        /// Upper bound applied by SetVisibilityPointsInternal; the lower bound there is a literal
        /// 0.
        /// </summary>
        internal const float kMaximumVisibilityPoints = 100f;

        /// <summary>
        /// Prefix joined to every key passed to LocalizeReputationKey, so a key such as
        /// "BetrayalFail" is looked up under this namespace.
        /// </summary>
        internal const string kReputationLocalizationNameSpace = "Gameplay/Reputation:";

        internal const string kIconNamePureTrack = "romance_rep_pure";

        internal const string kIconNameExperiencedTrack = "romance_rep_experienced";

        internal const string kIconNameRomancerTrack = "romance_rep_romancer";

        internal const string kIconNameCheaterTrack = "romance_rep_cheater";

        /// <summary>
        /// Same text as the action key passed to the TellAboutBetrayersOtherRelationship
        /// definition's base constructor.
        /// </summary>
        private const string kTalkAboutBetrayerActionKey = "Tell About Betrayers Other Relationship";

        /// <summary>
        /// Same text as the literal topic name that AddRomanceTopic gives to each instantiated sim.
        /// </summary>
        internal const string kRomanceTopic = "Active Romance";

        /// <summary>
        /// Property-stream keys used by ExportContent and ImportContent; each field must be read
        /// back under the key it was written with.
        /// </summary>
        private const uint kHashRomanceAtoB = 1730364816u;

        private const uint kHashRomanceBtoA = 1730364817u;

        private const uint kHashFlagField = 1730364818u;

        private const uint kHashVisibilityPoints = 1730364819u;

        /// <summary>
        /// Handle of the daily reputation alarm, or kInvalidHandle when none is registered. The
        /// alarm is added as NeverPersisted, so AddReputationTrackingAlarm has to run again after a
        /// load for tracking to resume.
        /// </summary>
        private static AlarmHandle sOnceADayReputationTracking = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// GetLevel reads only indices 0 and 1, so exactly three levels come out regardless of the
        /// array length, and the two values must ascend for the middle range to exist. With (30,
        /// 70): 29.9 is level Zero, 30 is One, 70 is Two.
        /// </summary>
        [Tunable]
        [TunableComment("These values define the number of levels as well as the distinction between different romance visibility levels. E.g. (30, 70) implies that we support three levels. [0-30), [30-70), and [70, 100]. Range for individual value (0, 100).")]
        private static float[] kRomanceVisibilityLevelThresholds = new float[]
		{
			30f,
			70f
		};

        /// <summary>
        /// GetRomanceVisibilityForPda tests these cases in the order 0, 3, 2, 1, so an audience sim
        /// who is both a household member and romantically involved with one of the pair earns
        /// index 3.
        /// </summary>
        [Tunable]
        [TunableComment("These values define the increase in visibility each time a PDA social is performed. Every index has specific use. 0th index: random NPC without any relationship with either PDA-ing sim, 1st index: NPC with some relationship with one of the two PDA-ing sim, 2nd index: household member, 3rd index: sim with existing romantic relationship with either of the two PDA-ing sims. Range for individual value (0, 100).")]
        private static float[] kRomanceVisibilityPoints = new float[]
		{
			2f,
			5f,
			10f,
			30f
		};

        [Tunable]
        [TunableComment("This is the range around the PDA-ing sims that is used for finding audience to the romance visibility. Positive float. Initial GPE default: 10f.")]
        internal static float kRomanceVisibilityRadius = 10f;

        [Tunable]
        [TunableComment("If the romantic sims visit or get invited to each other's house, this is the increase in the visibility. Positive float. Initial GPE default: 5f.")]
        private static float kRomanceVisibilityPointsForVisitOrInviteOver = 5f;

        [Tunable]
        [TunableComment("If the romantic sims call each other and the target sim is at home with other household members, this is the increase in the visibility. Positive float. Initial GPE default: 5f.")]
        public static float kRomanceVisibilityPointsForPhoneCall = 5f;

        [Tunable]
        [TunableComment("Increase in visibility If someone other than the recipient of a love letter checks the mail.")]
        public static float kRomanceVisibilityPointsForLoveLetter = 10f;

        [Tunable]
        [TunableComment("When the betrayal sequence has triggered (Accuse of Cheating or Confess Cheating), we update the romance visibility state to reach this tunable threshold. Positive float. Range: [0, 100]. Initial GPE default: 90f.")]
        private static float kAbsoluteRomanceVisibilityPointsPostBetrayal = 90f;

        [Tunable]
        [TunableComment("This is the minimum number of hours we wait before decaying the romantic visibility points. Positive float. Initial GPE default: 24f.")]
        private static float kMinimumHoursToStartRomanceVisibilityDecay = 24f;

        [Tunable]
        [TunableComment("Once we have crossed the minimum number of hours before decay, we subtract visibility points proportional to this number (per hour). E.g. we happen to test for decay 30 hours into the future, we will decay (30 - kMinimumHoursToStartRomanceVisibilityDecay) * kDecayInRomanceVisibilityPointsPerHour. Positive float. Initial GPE default: 2f.")]
        private static float kDecayInRomanceVisibilityPointsPerHour = 2f;

        [Tunable]
        [TunableComment("When the two cheating sims are on the same lot, this is the base chance of pushing Accuse of Cheating. Positive float. Range [0, 1]. Initial GPE default: 0.1f.")]
        private static float kChanceOfAccusingOfBetrayalBase = 0.1f;

        [Tunable]
        [TunableComment("If the LTR liking is higher than this number, then we'll apply kReducedChanceOfAccusingDueToGoodLtr to reduce the chance of accusing. Positive float. Range: Valid LTR liking bounds [-100, 100]. Initial GPE default: 90f.")]
        private static float kMinimumLtrLikingToReduceChanceOfAccusing = 90f;

        [Tunable]
        [TunableComment("When the two cheating sims are on the same lot, and the LTR threshold kMinimumLtrLikingToReduceChanceOfAccusing is crossed, we reduce the chance of accusition by this ammount. Positive float. Range [0, 1]. Initial GPE default: 0.2f.")]
        private static float kReducedChanceOfAccusingDueToGoodLtr = 0.2f;

        [Tunable]
        [TunableComment("When the two cheating sims are on the same lot, and the sim about to be accused has the lifetime reward Above Reproach, then we reduce the chance fo being accused by this amount. Positive float. Range [0, 1]. Initial GPE default: 0.5f.")]
        private static float kReducedChanceOfAccusingDueToTraitAboveReproach = 0.5f;

        [Tunable]
        [TunableComment("When the cheating sim walks on to the same lot as the parter, if the partner has one of these traits we will increase the chance of accusing.")]
        private static TraitNames[] kTraitsThatIncreaseChanceOfAccusing = new TraitNames[]
		{
			TraitNames.FamilyOriented,
			TraitNames.Good
		};

        [Tunable]
        [TunableComment("When the cheating sim walks on to the same lot as the parter, if the partner has one of these traits we will reduce the chance of accusing.")]
        private static TraitNames[] kTraitsThatReduceChanceOfAccusing = new TraitNames[]
		{
			TraitNames.Evil,
			TraitNames.MeanSpirited,
			TraitNames.Flirty
		};

        [Tunable]
        [TunableComment("When the two cheating sims are on the same lot and we do the trait checks, this is the amount we add or subtract to the chance of accusing based on whether the trait is in good versus the bad list. Positive float. Range [0, 1]. Initial GPE default: 0.1f.")]
        private static float kChanceOfAccusingFromTrait = 0.2f;

        [Tunable]
        [TunableComment("When the two cheating sims are on the same lot and we do check to accuse of cheating, this is the amount we subtract to the chance of accusing if the sim being accused happens to have EternallyFaithful Reputation. Positive float. Range [0, 1]. Initial GPE default: 0.2f.")]
        private static float kChanceOfAccusingWhenTargetIsEternallyFaithful = 0.2f;

        /// <summary>
        /// Indexed by (int)RomanceVisibilityLevel in GetChanceOfAccusing, so it needs one entry for
        /// each of the three levels GetLevel can return.
        /// </summary>
        [Tunable]
        [TunableComment("When the two cheating sims are on the same lot this is the chance of accusing per cheating relationship. Ad the visibility of a cheating relationship increases, the chance of being accused increases. Positive float array. Range [0, 1]. Length: 3 - one per Visibility Level.")]
        private static float[] kChanceOfAccusingOfBetrayalPerVisibilityLevel = new float[]
		{
			0.1f,
			0.2f,
			0.4f
		};

        [Tunable]
        [TunableComment("When accusing of cheating while on the world lot, this is the max distance the two Sims can be from each other.")]
        private static float kAccusingOnWorldLotMaxDistanceApart = 15f;

        [Tunable]
        [TunableComment("When we add the Betrayed buff, we will apply this timeout. Index 0: Fiancee, Spouse. Index 1: Partner. Index 2: Romantic Interest. Units: Sim Hours. Positive float array.")]
        internal static float[] kBetrayedBuffTimeOutPerLtr = new float[]
		{
			10f,
			8f,
			3f
		};

        [Tunable]
        [TunableComment("If either Sim X and/or Y has a betrayed buff, if the relationship manages to improve over this number, we will reduce the Betrayed buff's timeout. Positive float. Range [-100, 100] i.e. valid LTR liking range. Initial GPE default: 80.0f.")]
        internal static float kLtrLikingThresholdToReduceBetrayedTimeout = 80f;

        /// <summary>
        /// Values are in hours; RemoveBetrayedBuffInNecessary multiplies each by 60 before handing
        /// it to the buff, so the default 1 becomes 60.
        /// </summary>
        [Tunable]
        [TunableComment("Whenever there is gameplay realted to fix a betrayal, we use these tunables to reduce the timeout on the Betrayed buff. Index 0: LTR liking improvement (i.e. read comments on kLtrLikingThresholdToReduceBetrayedTimeout). Index 1: Giving gift. Index 2: Apologize. Units: Sim Hours. Positive float array.")]
        internal static float[] kBetrayedBuffTimeOutReduction = new float[]
		{
			1f,
			1f,
			1f
		};

        [Tunable]
        [TunableComment("When the betrayed buff times out, we check if the pair of sims improved their relationship liking by this amount. Only if they improve the relationship, does the betrayal not convert into break up. Positive float. Initial GPE default: 30.0f.")]
        internal static float kLtrLikingDeltaToFixBetrayedRelationship = 30f;

        [Tunable]
        [TunableComment("If two sims have an active romance visibility state, this multiplier is applied to every romantic social. Positive float. > 1 to make the score higher. Initial GPE default: 1.4f")]
        internal static float kIncreasedRomanticSocialMultiplier = 1.4f;

        [Tunable]
        [TunableComment("If sims with traits mentioned in kTraitsThatLikeEternallyFaithFulSims socialize with EternallyFaithful Reputed sims, this multipler is applied to the LTR liking change. Positive float. > 1 to make the score higher. Initial GPE default: 1.4f")]
        internal static float kLtrLikingMultiplerForEternallyFaithfulReputation = 1.4f;

        [Tunable]
        [TunableComment("When the cheating sim walks on to the same lot as the parter, if the partner has one of these traits we will increase the chance of accusing.")]
        internal static TraitNames[] kTraitsThatLikeEternallyFaithFulSims = new TraitNames[]
		{
			TraitNames.FamilyOriented,
			TraitNames.Good
		};

        [Tunable]
        [TunableComment("If a sim is getting cheated, other sims have an increased chance of performing th esocial 'Tell About Betrayers Other Relationship'. Positive float. > 1 to make the score higher. Initial GPE default: 2f")]
        internal static float kSocialMultiplierToTellAboutBetrayersOtherRelationship = 2f;

        /// <summary>
        /// Read only by GetWeightToPlaceCallOrInviteOver.
        /// </summary>
        [Tunable]
        [TunableComment("Weights to place call or call over sim. Index 0: Sims with active romance. Index 1: Sims without any romance. Positive float array.")]
        private static float[] kWeightsToPlaceCallOrInviteOver = new float[]
		{
			70f,
			30f
		};

        [Tunable]
        [TunableComment("Whenever we clean slate, we remove these LTR bits. Array wth members of type: LongTermRelationship.InteractionBits.")]
        internal static LongTermRelationship.InteractionBits[] kLtrBitsToRemoveOnCleanSlate = new LongTermRelationship.InteractionBits[]
		{
			LongTermRelationship.InteractionBits.Romantic,
			LongTermRelationship.InteractionBits.Date,
			LongTermRelationship.InteractionBits.Propose,
			LongTermRelationship.InteractionBits.BreakUp,
			LongTermRelationship.InteractionBits.Divorce,
			LongTermRelationship.InteractionBits.BreakEngagement
		};

        /// <summary>
        /// Hour of day at which AddReputationTrackingAlarm schedules DoReputationTracking on every
        /// day of the week.
        /// </summary>
        [Tunable]
        [TunableComment("At this hour (daily) we compute time sensitive reputation tracks. Positive float. 24 Hour clock. Units: Sim Hour. Initial GPE default: 10f")]
        internal static float kHourToComputeReputationTracking = 10f;

        /// <summary>
        /// GetPureReputation tests index 1 before index 0, so index 1 must be the longer span. With
        /// (2, 4): a level-two romance 3 days old gives Faithful, one 4 days old gives
        /// EternallyFaithful, one 1 day old gives nothing.
        /// </summary>
        [Tunable]
        [TunableComment("If the Pure track constraints satisfy, these numbers indicate the number of days one needs to be in an active romance before completely qualifying for Pure Reputation. Index 0: Faithful. Index 1: Eternally Faithful. Index 1 value > Index 2 value. Positive float. Units: Sim Days.")]
        internal static float[] kDaysOfActiveRomanceForPureReputationTrack = new float[]
		{
			2f,
			4f
		};

        /// <summary>
        /// UpdateSimReputation enters the cheater track when either count meets its index 0 value;
        /// GetCheaterReputation then takes the highest tier reached by either count, so 0 visible
        /// romances with 3 betrayals gives Dirtbag.
        /// </summary>
        [Tunable]
        [TunableComment("For computing the Cheater Track level, you need to have these many simultaneous level two romance relationships to be: Index 0: Cheater, Index 1: Dirtbag, Index 2: Slimeball. Positive integrers. Increasing values. Units: Count.")]
        private static int[] kNumberOfLevelTwoRomanceVisibilityForCheaterTrack = new int[]
		{
			2,
			5,
			10
		};

        [Tunable]
        [TunableComment("For computing the Cheater Track level, you need to have these many betrayal history to be: Index 0: Cheater, Index 1: Dirtbag, Index 2: Slimeball. Positive integrers. Increasing values. Units: Count.")]
        private static int[] kNumberOfBetrayalsForCheaterTrack = new int[]
		{
			1,
			3,
			5
		};

        /// <summary>
        /// Compared with the number of currently active romances only, summed over all three
        /// visibility levels.
        /// </summary>
        [Tunable]
        [TunableComment("For computing the Romancer Track level, you need to have these many active romances to be: Index 0: Naughty, Index 1: Manipulator, Index 2: Casanova. Positive integrers. Increasing values. Units: Count.")]
        private static int[] kNumberOfRomancesForRomancerTrack = new int[]
		{
			2,
			4,
			6
		};

        /// <summary>
        /// Compared with active plus past romances, and consulted only when no Pure, Cheater or
        /// Romancer reputation applied.
        /// </summary>
        [Tunable]
        [TunableComment("For computing the Experienced Track level, you need to have these many active/inactive romances to be: Index 0: ExploringTheirOptions, Index 1: Player, Index 2: DonJuan. Positive integrers. Increasing values. Units: Count.")]
        private static int[] kNumberOfRomancesForExperiencedTrack = new int[]
		{
			5,
			9,
			12
		};

        [Tunable]
        [TunableComment("If a sim is a Manipulator or a Casanova, we add these social effectiveness to the sim. Type: SocialManager.SocialEffectiveness.")]
        internal static SocialManager.SocialEffectiveness[] kRomancerReputationTrackIncreasedSocialEffectiveness = new SocialManager.SocialEffectiveness[]
		{
			SocialManager.SocialEffectiveness.Romance
		};

        [Tunable]
        [TunableComment("If either of the two sims in a new relationship is a Casanova and the two sims have same gender preference, we provide this initial boost in liking of their relaitonship. Positive float. Range (0, 100). Initial GPE default: 25f")]
        internal static float kCasanovaReputationNewRelationshipLtrLikingBoost = 25f;

        [Tunable]
        [TunableComment("If either of the two sims in a new relationship is a Slimeball and the two sims have same gender preference, we provide this initial hit in liking of their relaitonship. Positive float. Range (0, 100). Initial GPE default: 25f")]
        internal static float kSlimeballReputationNewRelationshipLtrLikingHit = 25f;

        [Tunable]
        [TunableComment("If sims has DonJuan Reputation and he/she has an STC update in Amorous context, we apply this multipler to the update. Positive float. > 1 to make the score higher. Initial GPE default: 1.4f")]
        internal static float kStcUpdateMultiplerForAmorousContexts = 1.4f;

        [Tunable]
        [TunableComment("If a sim is a Player or a Romancer, we add these social effectiveness to the sim. Type: SocialManager.SocialEffectiveness.")]
        internal static SocialManager.SocialEffectiveness[] kExperiencedReputationTrackIncreasedSocialEffectiveness = new SocialManager.SocialEffectiveness[]
		{
			SocialManager.SocialEffectiveness.RomanceWithTraitSpecificSims
		};

        /// <summary>
        /// Direction of the romance from A toward B; Cheating here means A cheats on B, as set by
        /// SetRomanceToCheating(true).
        /// </summary>
        internal RomanceVisibilityStateType mSimAToSimB;

        internal RomanceVisibilityStateType mSimBToSimA;

        /// <summary>
        /// One value shared by both directions. SetVisibilityPointsInternal keeps it within [0,
        /// kMaximumVisibilityPoints], but ImportContent and UpdateFromMiniRelationships assign it
        /// directly.
        /// </summary>
        private float mVisibilityPoints;

        private Relationship mParent;

        /// <summary>
        /// Not saved, so after a load these exist only once RegisterToAccuseCheatingSim runs again,
        /// for example through RegisterForAccusingCheatingPartners for a sim.
        /// </summary>
        [Persistable(false)]
        private EventListener mSimAChangedLotListener;

        [Persistable(false)]
        private EventListener mSimBChangedLotListener;

        /// <summary>
        /// Starts at tick zero and moves only when DecayVisibility actually removes points.
        /// </summary>
        private DateAndTime mWhenLastDecayedRomanceVisibility;

        /// <summary>
        /// Time of the last accusation check that got past the lot and distance tests; random
        /// accusations are allowed only 24 hours after it.
        /// </summary>
        private DateAndTime mWhenLastAccusedOfBetrayal;

        /// <summary>
        /// Time the romance began, read through StartTime by callers; reset by RestartStartTime
        /// and, when still zero after travel, by MergeTravelInformationOnTravelBackHome.
        /// </summary>
        private DateAndTime mStartTime;

        /// <summary>
        /// Bit set of RomanceVisibilityFlags covering the whole pair; saved as a short by
        /// ExportContent.
        /// </summary>
        private RomanceVisibilityFlags mFlagField;

        /// <summary>
        /// Leaves every field at its default, including a null mParent, which ToString checks
        /// before using it.
        /// </summary>
        internal RomanceVisibilityState()
        {
        }

        /// <summary>
        /// Starts a romance with no direction marked, so no accusation listeners are hooked.
        /// </summary>
        internal RomanceVisibilityState(Relationship parent)
        : this(parent, RomanceVisibilityStateType.None, RomanceVisibilityStateType.None)
        {
        }

        internal RomanceVisibilityState(Relationship parent, RomanceVisibilityStateType simAToSimB, RomanceVisibilityStateType simBToSimA)
        {
            mParent = parent;
            mSimAToSimB = simAToSimB;
            mSimBToSimA = simBToSimA;
            mVisibilityPoints = 0f;
            // Tick zero for both timestamps means the first decay measures hours from tick zero
            // and the 24-hour accusation gate is already open.
            mWhenLastDecayedRomanceVisibility = new DateAndTime(0L);
            mWhenLastAccusedOfBetrayal = new DateAndTime(0L);
            mStartTime = SimClock.CurrentTime();
            mFlagField = RomanceVisibilityFlags.None;
            // Hooks listeners only if a direction passed in is already Cheating; otherwise
            // RegisterToAccuseCheatingSim returns at once.
            RegisterToAccuseCheatingSim();
            AddRomanceTopic();
        }

        /// <summary>
        /// A state can outlive the romance. It counts as active only while the parent's current
        /// long-term relationship type is marked romantic in LTRData, and most methods here skip
        /// work or return zero when it is not.
        /// </summary>
        internal bool IsActive
        {
            get
            {
                LTRData data = LTRData.Get(mParent.LTR.CurrentLTR);
                if (data == null || !data.IsRomantic)
                {
                    return false;
                }

                return true;
            }
        }

        internal DateAndTime StartTime
        {
            get
            {
                return mStartTime;
            }
        }

        internal float Points
        {
            get
            {
                return mVisibilityPoints;
            }
        }

        /// <summary>
        /// One flag for the pair rather than per direction; TryGetBetrayer skips romances that have
        /// it set.
        /// </summary>
        internal bool KnowsAboutOtherSimCheating
        {
            get
            {
                return (mFlagField & RomanceVisibilityFlags.KnowsAboutOtherSimCheating) != RomanceVisibilityFlags.None;
            }
        }

        /// <summary>
        /// Removes the lot-change listeners and lets each instantiated sim decide whether to drop
        /// the romance topic; call it before discarding a state.
        /// </summary>
        public void Cleanup()
        {
            UnRegisterToAccuseCheatingSim();
            CheckRemoveRomanceTopic();
        }

        /// <summary>
        /// With default tunables: 70 when the pair have an active romance state, 30 when they have
        /// no relationship, no state or an inactive one.
        /// </summary>
        public static float GetWeightToPlaceCallOrInviteOver(SimDescription x, SimDescription y)
        {
            float num = kWeightsToPlaceCallOrInviteOver[1];
            RomanceVisibilityState romanceVisibilityState = GetRomanceVisibilityState(x, y);
            if (romanceVisibilityState != null && romanceVisibilityState.IsActive)
            {
                num = kWeightsToPlaceCallOrInviteOver[0];
            }

            return num;
        }

        /// <summary>
        /// Returns null when the two sims have no relationship; otherwise whatever state the
        /// relationship holds, which may itself be null.
        /// </summary>
        public static RomanceVisibilityState GetRomanceVisibilityState(SimDescription x, SimDescription y)
        {
            Relationship relationship = Relationship.Get(x, y, false);
            if (relationship != null)
            {
                return relationship.RomanceVisibilityState;
            }

            return null;
        }

        /// <summary>
        /// Compares only against the first two thresholds, so points below 0 fall in Zero and
        /// points above 100 in Two.
        /// </summary>
        internal static RomanceVisibilityLevel GetLevel(float romanceVisbilityPoints)
        {
            if (romanceVisbilityPoints < kRomanceVisibilityLevelThresholds[0])
            {
                return RomanceVisibilityLevel.Zero;
            }

            if (romanceVisbilityPoints < kRomanceVisibilityLevelThresholds[1])
            {
                return RomanceVisibilityLevel.One;
            }

            return RomanceVisibilityLevel.Two;
        }

        /// <summary>
        /// Wraps the single gender in an array so both overloads share one lookup.
        /// </summary>
        internal static string LocalizeReputationKey(bool isFemale, string key, params object[] optionalArguments)
        {
            return LocalizeReputationKey(new bool[]
			{
				isFemale
			}, key, optionalArguments);
        }

        internal static string LocalizeReputationKey(bool[] isFemales, string key, params object[] optionalArguments)
        {
            return Localization.LocalizeString(isFemales, kReputationLocalizationNameSpace + key, optionalArguments);
        }

        /// <summary>
        /// When a sim leaves home, any NPC partner who already holds a Betrayed buff toward that
        /// sim breaks up with them.
        /// </summary>
        internal static void BreakUpBetrayedRomancesWhenLeavingHome(Sim sim)
        {
            List<RomanceVisibilityState> list;
            SimDescription simDescription = sim.SimDescription;
            if (!TryGetAllRomances(simDescription, out list))
            {
                return;
            }

            foreach (RomanceVisibilityState item in list)
            {
                SimDescription otherSim = item.GetOtherSim(simDescription);
                Sim createdSim = otherSim.CreatedSim;
                // Only instantiated NPC partners in a still-active romance who are not departing
                // early are considered.
                if (createdSim == null || !createdSim.IsNPC || !item.IsActive || GameStates.IsEarlyDepartureSim(otherSim.SimDescriptionId))
                {
                    continue;
                }

                BuffBetrayed.BuffInstanceBetrayed buffInstanceBetrayed;
                if (BuffBetrayed.DoesSimFeelBetrayed(createdSim, simDescription, out buffInstanceBetrayed))
                {
                    // The notification goes only to a selectable sim, but the breakup below
                    // happens either way.
                    if (sim.IsSelectable)
                    {
                        bool[] isFemales = new bool[2]
						{
							sim.IsFemale,
							createdSim.IsFemale
						};
                        string text = LocalizeReputationKey(isFemales, "BetrayalFail", simDescription, otherSim);
                        StyledNotification.Format format = new StyledNotification.Format(text, StyledNotification.NotificationStyle.kSystemMessage);
                        StyledNotification.Show(format);
                    }

                    buffInstanceBetrayed.BreakUpWithBetrayer(simDescription, false);
                }
            }
        }

        /// <summary>
        /// Collects the romance states of all of the sim's relationships that have one, active or
        /// not.
        /// </summary>
        internal static bool TryGetAllRomances(SimDescription sim, out List<RomanceVisibilityState> romances)
        {
            romances = null;
            if (sim == null)
            {
                return false;
            }

            IEnumerable<Relationship> enumerable = Relationship.Get(sim);
            if (enumerable == null)
            {
                return false;
            }

            foreach (Relationship item in enumerable)
            {
                RomanceVisibilityState romanceVisibilityState = item.RomanceVisibilityState;
                if (romanceVisibilityState != null)
                {
                    if (romances == null)
                    {
                        romances = new List<RomanceVisibilityState>();
                    }

                    romances.Add(romanceVisibilityState);
                }
            }

            // romances stays null unless some relationship carries a state, so true always comes
            // with a non-empty list and false with null.
            return romances != null;
        }

        /// <summary>
        /// Returns only the level-two bucket; the other two counts are discarded.
        /// </summary>
        internal static int GetActiveLevelTwoRomanceCount(SimDescription sim)
        {
            int level;
            int level2;
            int level3;
            GetActiveRomanceCount(sim, out level, out level2, out level3);
            return level3;
        }

        /// <summary>
        /// Counts active romances at any level; the romance being examined by a caller is included
        /// in the total.
        /// </summary>
        internal static int GetActiveRomanceCount(SimDescription sim)
        {
            int level;
            int level2;
            int level3;
            return GetActiveRomanceCount(sim, out level, out level2, out level3);
        }

        /// <summary>
        /// Sum of the three level buckets; past romances are computed but not added.
        /// </summary>
        internal static int GetActiveRomanceCount(SimDescription sim, out int level0, out int level1, out int level2)
        {
            int num;
            CalculateAllRomanceCount(sim, out level0, out level1, out level2, out num);
            return level0 + level1 + level2;
        }

        /// <summary>
        /// Reads mini relationships, so sims without a full Relationship in this world are counted
        /// too. Each active romance falls in the bucket of its own visibility level; each
        /// relationship that only used to be romantic adds to inActiveRomance.
        /// </summary>
        private static void CalculateAllRomanceCount(SimDescription sim, out int romanceLevel0, out int romanceLevel1, out int romanceLevel2, out int inActiveRomance)
        {
            inActiveRomance = 0;
            romanceLevel0 = 0;
            romanceLevel1 = 0;
            romanceLevel2 = 0;
            List<IMiniRelationship> miniRelationships = Relationship.GetMiniRelationships(sim);
            foreach (IMiniRelationship item in miniRelationships)
            {
                if (item.AreRomantic())
                {
                    float romanceVisibilityPoints = item.RomanceVisibilityPoints;
                    RomanceVisibilityLevel level = GetLevel(romanceVisibilityPoints);
                    switch (level)
                    {
                        case RomanceVisibilityLevel.Zero:
                            romanceLevel0++;
                            break;

                        case RomanceVisibilityLevel.One:
                            romanceLevel1++;
                            break;

                        case RomanceVisibilityLevel.Two:
                            romanceLevel2++;
                            break;
                    }

                    // Skipping the past-romance test keeps a current romance from also being
                    // counted as a former one.
                    continue;
                }

                if (item.WasRomantic())
                {
                    inActiveRomance++;
                }
            }
        }

        /// <summary>
        /// Builds a multi-line summary for debugging; the accuse chances are added only when both
        /// descriptions are given.
        /// </summary>
        internal static string GetDebugTextForRomanceVisibilityInternal(SimDescription simA, SimDescription simB, string nameA, string nameB, RomanceVisibilityStateType aToB, RomanceVisibilityStateType bToA, RomanceVisibilityLevel level, float points, bool isActive)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append($"<{nameA}, {nameB}>");
            stringBuilder.AppendLine();
            stringBuilder.Append($"[A->B, B->A]: {aToB}, {bToA}");
            stringBuilder.AppendLine();
            stringBuilder.Append($"Level: {level} Points: {points:0.##} Active: {isActive}");
            stringBuilder.AppendLine();
            if (simA != null && simB != null)
            {
                // GetChanceOfAccusing takes the accusee first, so the "A->B" figure is the chance
                // with B accused by A.
                stringBuilder.Append($"Accuse Chance A->B: {GetChanceOfAccusing(simB, simA):0.##} B->A: {GetChanceOfAccusing(simA, simB):0.##}");
                stringBuilder.AppendLine();
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// aCheatsOnB selects the direction: true marks A as cheating on B, false marks B as
        /// cheating on A.
        /// </summary>
        internal void SetRomanceToCheating(bool aCheatsOnB)
        {
            if (aCheatsOnB)
            {
                // The cheating counter on the sim's description rises only on the first
                // transition, so repeated calls do not count the same relationship twice.
                if (mSimAToSimB != RomanceVisibilityStateType.Cheating)
                {
                    mSimAToSimB = RomanceVisibilityStateType.Cheating;
                    mParent.SimDescriptionA.IncrementNumberOfCheatingRelationships();
                }
            }
            else if (mSimBToSimA != RomanceVisibilityStateType.Cheating)
            {
                mSimBToSimA = RomanceVisibilityStateType.Cheating;
                mParent.SimDescriptionB.IncrementNumberOfCheatingRelationships();
            }

            // Marking a direction as cheating may now require lot-change listeners.
            RegisterToAccuseCheatingSim();
        }

        /// <summary>
        /// Returns null when the given sim is neither side of the parent relationship.
        /// </summary>
        public SimDescription GetOtherSim(SimDescription sim)
        {
            if (mParent.SimDescriptionA == sim)
            {
                return mParent.SimDescriptionB;
            }

            if (mParent.SimDescriptionB == sim)
            {
                return mParent.SimDescriptionA;
            }

            return null;
        }

        /// <summary>
        /// Returns the directional state from source toward target, or None when the two are not
        /// exactly this pair in either order.
        /// </summary>
        public RomanceVisibilityStateType GetRomanceVisibilityStateForMsdCreation(SimDescription source, SimDescription target)
        {
            if (mParent.SimDescriptionA == source && mParent.SimDescriptionB == target)
            {
                return mSimAToSimB;
            }

            if (mParent.SimDescriptionB == source && mParent.SimDescriptionA == target)
            {
                return mSimBToSimA;
            }

            return RomanceVisibilityStateType.None;
        }

        internal void SetKnowsAboutOtherSimCheating()
        {
            mFlagField |= RomanceVisibilityFlags.KnowsAboutOtherSimCheating;
        }

        internal void ResetKnowsAboutOtherSimCheating()
        {
            mFlagField &= ~RomanceVisibilityFlags.KnowsAboutOtherSimCheating;
        }

        /// <summary>
        /// AtoB makes A the accuser and B the accused in CheckIfCoupleNeedsToAccuseEachOther; BtoA
        /// is the reverse.
        /// </summary>
        private void SetAutoPushAccuseOfCheatingAtoB()
        {
            mFlagField |= RomanceVisibilityFlags.AutoPushAccuseOfCheatingAtoB;
        }

        private void SetAutoPushAccuseOfCheatingBtoA()
        {
            mFlagField |= RomanceVisibilityFlags.AutoPushAccuseOfCheatingBtoA;
        }

        /// <summary>
        /// Only sims instantiated at this moment receive the topic.
        /// </summary>
        private void AddRomanceTopic()
        {
            Sim sim = mParent.SimDescriptionA.CreatedSim;
            if (sim != null)
            {
                ActiveTopic.AddToSim(sim, "Active Romance");
            }

            Sim sim2 = mParent.SimDescriptionB.CreatedSim;
            if (sim2 != null)
            {
                ActiveTopic.AddToSim(sim2, "Active Romance");
            }
        }

        /// <summary>
        /// The sim decides whether to drop the topic, so a sim with other romances can keep it.
        /// </summary>
        private void CheckRemoveRomanceTopic()
        {
            Sim sim = mParent.SimDescriptionA.CreatedSim;
            if (sim != null)
            {
                sim.CheckRemoveRomanceTopic();
            }

            Sim sim2 = mParent.SimDescriptionB.CreatedSim;
            if (sim2 != null)
            {
                sim2.CheckRemoveRomanceTopic();
            }
        }

        /// <summary>
        /// Returns how many points a public display of affection by this pair earns when seen by
        /// audience, and reports whether the audience is romantically involved with A or B so
        /// AccuseSimForPda can follow up. Both outputs stay false when the romance is inactive or
        /// the audience is a toddler or younger.
        /// </summary>
        internal float GetRomanceVisibilityForPda(Sim audience, out bool bAudienceRomanticWithA, out bool bAudienceRomanticWithB)
        {
            bAudienceRomanticWithA = false;
            bAudienceRomanticWithB = false;
            if (!IsActive)
            {
                return 0f;
            }

            SimDescription simDescription = audience.SimDescription;
            if (simDescription.ToddlerOrBelow)
            {
                return 0f;
            }

            Household household = simDescription.Household;
            SimDescription simDescriptionA = mParent.SimDescriptionA;
            SimDescription simDescriptionB = mParent.SimDescriptionB;
            Relationship relationship = Relationship.Get(simDescriptionA, simDescription, false);
            Relationship relationship2 = Relationship.Get(simDescriptionB, simDescription, false);
            bAudienceRomanticWithA = relationship != null && relationship.AreRomantic();
            bAudienceRomanticWithB = relationship2 != null && relationship2.AreRomantic();
            float result;
            // With default tunables: a stranger to both gives 2, a romantic partner of either
            // gives 30, a household member gives 10, anyone else who knows one of them gives 5.
            if (relationship == null && relationship2 == null)
            {
                result = kRomanceVisibilityPoints[0];
            }
            else if (bAudienceRomanticWithA || bAudienceRomanticWithB)
            {
                result = kRomanceVisibilityPoints[3];
            }
            else if (household == mParent.SimDescriptionA.Household || household == mParent.SimDescriptionB.Household)
            {
                result = kRomanceVisibilityPoints[2];
            }
            else
            {
                result = kRomanceVisibilityPoints[1];
            }

            return result;
        }

        /// <summary>
        /// An audience romantic with A accuses A and one romantic with B accuses B, so both
        /// accusations can be queued from one display.
        /// </summary>
        internal void AccuseSimForPda(Sim audience, SimDescription simDescriptionA, bool bAudienceRomanticWithA, SimDescription simDescriptionB, bool bAudienceRomanticWithB)
        {
            if (bAudienceRomanticWithA)
            {
                PushAccuseSimOfBetrayal(audience, simDescriptionA.CreatedSim);
            }

            if (bAudienceRomanticWithB)
            {
                PushAccuseSimOfBetrayal(audience, simDescriptionB.CreatedSim);
            }
        }

        /// <summary>
        /// Raises visibility between the visitor and each resident of the lot; residents with no
        /// romance state toward the visitor are skipped.
        /// </summary>
        internal static void UpdateRomanceVisibilityForInvitation(Sim visitor, Lot lot)
        {
            List<SimDescription> allSimDescriptionsThatLiveOnThisLot = lot.GetAllSimDescriptionsThatLiveOnThisLot();
            SimDescription simDescription = visitor.SimDescription;
            foreach (SimDescription item in allSimDescriptionsThatLiveOnThisLot)
            {
                RomanceVisibilityState romanceVisibilityState = GetRomanceVisibilityState(simDescription, item);
                romanceVisibilityState?.UpdateVisibilityPoints(kRomanceVisibilityPointsForVisitOrInviteOver, true);
            }
        }

        public void UpdateRomanceVisibilityForPhoneCalls()
        {
            UpdateVisibilityPoints(kRomanceVisibilityPointsForPhoneCall, true);
        }

        /// <summary>
        /// Raises the points to the post-betrayal floor without lowering them: at 40 points with
        /// the default 90, 50 points are added; at 95 nothing changes. Going through
        /// UpdateVisibilityPoints lets level-up events fire.
        /// </summary>
        public void UpdateRomanceVisibilityForBetrayalSequence()
        {
            float num = kAbsoluteRomanceVisibilityPointsPostBetrayal - mVisibilityPoints;
            if (num > 0f)
            {
                UpdateVisibilityPoints(num, true);
            }
        }

        /// <summary>
        /// Adds points without reputation notifications.
        /// </summary>
        public void UpdateRomanceVisibilityForLoveLetter()
        {
            UpdateVisibilityPoints(kRomanceVisibilityPointsForLoveLetter, false);
        }

        /// <summary>
        /// Sets points to zero directly, with no reputation refresh and no level events.
        /// </summary>
        public void CleanVisibilityPoint()
        {
            SetVisibilityPointsInternal(0f);
        }

        public void RestartStartTime()
        {
            mStartTime = SimClock.CurrentTime();
        }

        /// <summary>
        /// Debug path: sets points exactly, then refreshes both reputations with notifications, but
        /// fires no level-up events and leaves listeners as they are.
        /// </summary>
        internal void DebugSetPoints(float romancePoints)
        {
            SetVisibilityPointsInternal(romancePoints);
            SimDescription simDescriptionA = mParent.SimDescriptionA;
            SimDescription simDescriptionB = mParent.SimDescriptionB;
            UpdateSimReputation(simDescriptionA, true);
            UpdateSimReputation(simDescriptionB, true);
        }

        /// <summary>
        /// Central update used by every gameplay source of points. Adds romancePoints, clamps,
        /// refreshes both sims' reputations, announces a rise in level, and re-checks accusation
        /// listeners. Negative values are used for decay.
        /// </summary>
        private void UpdateVisibilityPoints(float romancePoints, bool bTriggerReputationNotification)
        {
            // Level before the change, compared with the level after to detect a rise.
            RomanceVisibilityLevel level = GetLevel(mVisibilityPoints);
            SimDescription simDescriptionA = mParent.SimDescriptionA;
            SimDescription simDescriptionB = mParent.SimDescriptionB;
            // An inactive romance keeps its points, but both reputations are still recomputed so
            // they reflect the ended romance.
            if (!IsActive)
            {
                UpdateSimReputation(simDescriptionA, bTriggerReputationNotification);
                UpdateSimReputation(simDescriptionB, bTriggerReputationNotification);
                return;
            }

            SetVisibilityPointsInternal(mVisibilityPoints + romancePoints);
            RomanceVisibilityLevel level2 = GetLevel(mVisibilityPoints);
            UpdateSimReputation(simDescriptionA, bTriggerReputationNotification);
            UpdateSimReputation(simDescriptionB, bTriggerReputationNotification);
            Sim sim = simDescriptionA.CreatedSim;
            Sim sim2 = simDescriptionB.CreatedSim;
            // Only rises trigger messages. Example: 25 plus 10 gives 35, Zero to One, so the
            // warning goes to A if A is selectable with more than one active romance, otherwise to
            // B under the same test. A jump straight from Zero to Two runs only the level Two
            // case.
            if (level2 > level)
            {
                bool flag = sim != null && sim.IsSelectable;
                bool flag2 = sim2 != null && sim2.IsSelectable;
                switch (level2)
                {
                    case RomanceVisibilityLevel.One:
                    {
                        // GetActiveRomanceCount includes this romance, so more than one means the
                        // sim has another active romance.
                        if (flag && GetActiveRomanceCount(simDescriptionA) > 1)
                        {
                            sim.ShowTNSIfSelectable(TNSNames.LevelOneRomanceReachedWarning, sim, null, new object[2]
							{
								sim,
								sim2
							});
                        }
                        else if (flag2 && GetActiveRomanceCount(simDescriptionB) > 1)
                        {
                            sim2.ShowTNSIfSelectable(TNSNames.LevelOneRomanceReachedWarning, sim2, null, new object[2]
							{
								sim2,
								sim
							});
                        }

                        break;
                    }

                    case RomanceVisibilityLevel.Two:
                    {
                        if (mSimAToSimB == RomanceVisibilityStateType.Virtuous && mSimBToSimA == RomanceVisibilityStateType.Virtuous)
                        {
                            EventTracker.SendEvent(EventTypeId.kHighlyVisibleVirtuousRomance, sim, sim2);
                        }

                        // Each selectable sim with more than one level-two romance, this one
                        // included, gets its own event.
                        if (flag && GetActiveLevelTwoRomanceCount(simDescriptionA) > 1)
                        {
                            EventTracker.SendEvent(EventTypeId.kMultipleVisibleRomances, sim);
                        }

                        if (flag2 && GetActiveLevelTwoRomanceCount(simDescriptionB) > 1)
                        {
                            EventTracker.SendEvent(EventTypeId.kMultipleVisibleRomances, sim2);
                        }

                        break;
                    }
                }
            }

            // The romance may have become inactive, or a direction cheating, since listeners were
            // last checked.
            RegisterToAccuseCheatingSim();
        }

        /// <summary>
        /// For pairs without a full romance state, falls back to the mini relationships on both
        /// sides and updates them only when both are flagged as an active romance. Returns without
        /// change when romance is null and either description is missing.
        /// </summary>
        public static void UpdateVisibilityPoints(RomanceVisibilityState romance, SimDescription sdA, MiniSimDescription msdB, float romancePoints, bool bTriggerReputationNotification)
        {
            if (romance != null)
            {
                romance.UpdateVisibilityPoints(romancePoints, bTriggerReputationNotification);
            }
            else
            {
                if (sdA == null || msdB == null)
                {
                    return;
                }

                MiniSimDescription miniSimDescription = MiniSimDescription.Find(sdA.SimDescriptionId);
                IMiniRelationship miniRelationship = miniSimDescription.GetMiniRelationship(msdB);
                MiniRelationship miniRelationship2 = miniRelationship as MiniRelationship;
                IMiniRelationship miniRelationship3 = msdB.GetMiniRelationship(miniSimDescription);
                MiniRelationship miniRelationship4 = miniRelationship3 as MiniRelationship;
                if (miniRelationship2 != null && miniRelationship4 != null && miniRelationship2.HasFlags(MiniRelationship.FlagField.IsRomanceActive) && miniRelationship4.HasFlags(MiniRelationship.FlagField.IsRomanceActive))
                {
                    // Both sides receive the same amount; no clamp is applied in this method.
                    miniRelationship2.RomanceVisibilityPoints += romancePoints;
                    miniRelationship4.RomanceVisibilityPoints += romancePoints;
                    // Only sdA's reputation is recomputed here.
                    UpdateSimReputation(sdA, bTriggerReputationNotification);
                }
            }
        }

        /// <summary>
        /// Example: 95 plus 10 stores 100; 5 minus 12 stores 0.
        /// </summary>
        private void SetVisibilityPointsInternal(float desiredRomanceVisibilityPoints)
        {
            mVisibilityPoints = desiredRomanceVisibilityPoints;
            mVisibilityPoints = MathUtils.Clamp(mVisibilityPoints, 0f, kMaximumVisibilityPoints);
        }

        /// <summary>
        /// Removes points for each hour beyond the threshold since the last decay. Example with
        /// defaults: 50 hours since the last decay gives (50 - 24) * 2 = 52 points removed.
        /// </summary>
        internal void DecayVisibility()
        {
            if (!IsActive)
            {
                return;
            }

            float num = SimClock.ElapsedTime(TimeUnit.Hours, mWhenLastDecayedRomanceVisibility);
            float num2 = num - kMinimumHoursToStartRomanceVisibilityDecay;
            if (num2 > 0f)
            {
                UpdateVisibilityPoints(-1f * num2 * kDecayInRomanceVisibilityPointsPerHour, false);
                // The timestamp moves only when points were removed, so calls within the threshold
                // keep measuring from the same moment.
                mWhenLastDecayedRomanceVisibility = SimClock.CurrentTime();
            }
        }

        /// <summary>
        /// Re-hooks accusation listeners for every romance of the sim, since the listeners are not
        /// saved and need instantiated sims.
        /// </summary>
        internal static void RegisterForAccusingCheatingPartners(Sim sim)
        {
            List<RomanceVisibilityState> list;
            if (!TryGetAllRomances(sim.SimDescription, out list))
            {
                return;
            }

            foreach (RomanceVisibilityState item in list)
            {
                item.RegisterToAccuseCheatingSim();
            }
        }

        internal static void UnRegisterForAccusingCheatingPartners(Sim sim)
        {
            List<RomanceVisibilityState> list;
            if (!TryGetAllRomances(sim.SimDescription, out list))
            {
                return;
            }

            foreach (RomanceVisibilityState item in list)
            {
                item.UnRegisterToAccuseCheatingSim();
            }
        }

        /// <summary>
        /// Removes and forgets both listeners; safe to call when none are hooked.
        /// </summary>
        private void UnRegisterToAccuseCheatingSim()
        {
            if (mSimAChangedLotListener != null)
            {
                EventTracker.RemoveListener(mSimAChangedLotListener);
                mSimAChangedLotListener = null;
            }

            if (mSimBChangedLotListener != null)
            {
                EventTracker.RemoveListener(mSimBChangedLotListener);
                mSimBChangedLotListener = null;
            }
        }

        /// <summary>
        /// Hooks a lot-change listener on each sim while a direction is Cheating and the betrayed
        /// side can react.
        /// </summary>
        private void RegisterToAccuseCheatingSim()
        {
            // With no cheating direction the method returns without removing listeners already
            // hooked.
            if (mSimAToSimB != RomanceVisibilityStateType.Cheating && mSimBToSimA != RomanceVisibilityStateType.Cheating)
            {
                return;
            }

            if (!IsActive)
            {
                UnRegisterToAccuseCheatingSim();
                return;
            }

            // For one-way cheating, a StoneHearted cheater or a NoJealousy victim turns
            // accusations off. When both cheat, listeners are dropped only if both directions are
            // turned off this way.
            if (mSimAToSimB == RomanceVisibilityStateType.Cheating)
            {
                if (mSimBToSimA != RomanceVisibilityStateType.Cheating)
                {
                    if (mParent.SimDescriptionA.TraitManager.HasAnyElement(TraitNames.StoneHearted) || mParent.SimDescriptionB.TraitManager.HasAnyElement(TraitNames.NoJealousy))
                    {
                        UnRegisterToAccuseCheatingSim();
                        return;
                    }
                }
                else if (mParent.SimDescriptionA.TraitManager.HasAnyElement(TraitNames.StoneHearted) || mParent.SimDescriptionB.TraitManager.HasAnyElement(TraitNames.NoJealousy))
                {
                    if (mParent.SimDescriptionB.TraitManager.HasAnyElement(TraitNames.StoneHearted) || mParent.SimDescriptionA.TraitManager.HasAnyElement(TraitNames.NoJealousy))
                    {
                        UnRegisterToAccuseCheatingSim();
                        return;
                    }
                }
            }
            else if (mParent.SimDescriptionB.TraitManager.HasAnyElement(TraitNames.StoneHearted) || mParent.SimDescriptionA.TraitManager.HasAnyElement(TraitNames.NoJealousy))
            {
                UnRegisterToAccuseCheatingSim();
                return;
            }

            Sim sim = mParent.SimDescriptionA.CreatedSim;
            Sim sim2 = mParent.SimDescriptionB.CreatedSim;
            // Both sims must be instantiated because the listeners are attached to Sim objects.
            if (sim == null || sim2 == null)
            {
                UnRegisterToAccuseCheatingSim();
                return;
            }

            // The null checks keep a second call from adding duplicate listeners.
            if (mSimAChangedLotListener == null)
            {
                mSimAChangedLotListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLotOfType, CheckIfCoupleNeedsToAccuseEachOther, sim);
            }

            if (mSimBChangedLotListener == null)
            {
                mSimBChangedLotListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLotOfType, CheckIfCoupleNeedsToAccuseEachOther, sim2);
            }
        }

        /// <summary>
        /// Runs when either sim moves to a lot. Decides whether the betrayed sim accuses the
        /// cheater now; returning Remove drops this listener from the event tracker.
        /// </summary>
        private ListenerAction CheckIfCoupleNeedsToAccuseEachOther(Event e)
        {
            // Outside live mode the listener stays but does nothing.
            if (!GameStates.IsLiveState)
            {
                return ListenerAction.Keep;
            }

            if (mSimAToSimB != RomanceVisibilityStateType.Cheating && mSimBToSimA != RomanceVisibilityStateType.Cheating)
            {
                return ListenerAction.Remove;
            }

            if (!IsActive)
            {
                return ListenerAction.Remove;
            }

            SimDescription simDescriptionA = mParent.SimDescriptionA;
            SimDescription simDescriptionB = mParent.SimDescriptionB;
            Sim sim = simDescriptionA.CreatedSim;
            Sim sim2 = simDescriptionB.CreatedSim;
            if (sim == null || sim2 == null)
            {
                return ListenerAction.Remove;
            }

            Sim sim3 = e.Actor as Sim;
            if (sim3 != sim && sim3 != sim2)
            {
                // An event for some other sim means this listener is stale.
                return ListenerAction.Remove;
            }

            if (sim.LotCurrent != sim2.LotCurrent)
            {
                return ListenerAction.Keep;
            }

            // On the world lot the pair count as together only within
            // kAccusingOnWorldLotMaxDistanceApart of each other.
            if (sim.LotCurrent.IsWorldLot)
            {
                float distanceToObject = sim.GetDistanceToObject(sim2);
                if (distanceToObject > kAccusingOnWorldLotMaxDistanceApart)
                {
                    return ListenerAction.Keep;
                }
            }

            bool flag = (mFlagField & RomanceVisibilityFlags.AutoPushAccuseOfCheatingAtoB) != RomanceVisibilityFlags.None;
            bool flag2 = (mFlagField & RomanceVisibilityFlags.AutoPushAccuseOfCheatingBtoA) != RomanceVisibilityFlags.None;
            bool flag3 = false;
            Sim victim = null;
            Sim naughtySim = null;
            // A set auto-push flag forces the accusation, skipping the 24-hour gate and the dice
            // roll; AtoB wins when both are set.
            if (flag || flag2)
            {
                flag3 = true;
                if (flag)
                {
                    victim = sim;
                    naughtySim = sim2;
                }
                else
                {
                    victim = sim2;
                    naughtySim = sim;
                }
            }
            else
            {
                // Random accusations are limited to one check per 24 sim hours.
                if (SimClock.ElapsedTime(TimeUnit.Hours, mWhenLastAccusedOfBetrayal) < 24f)
                {
                    return ListenerAction.Keep;
                }

                float num = 0f;
                if (mSimAToSimB == RomanceVisibilityStateType.Cheating)
                {
                    num = GetChanceOfAccusing(simDescriptionA, simDescriptionB);
                }

                float num2 = 0f;
                if (mSimBToSimA == RomanceVisibilityStateType.Cheating)
                {
                    num2 = GetChanceOfAccusing(simDescriptionB, simDescriptionA);
                }

                // Only the direction with the higher chance rolls. Example: A cheats with chance
                // 0.5 and B does not, so B is the victim, A the accused, and the accusation is
                // pushed half the time. On a tie the B-cheats branch runs if its chance is above
                // zero.
                if (num > num2)
                {
                    victim = sim2;
                    naughtySim = sim;
                    flag3 = RandomUtil.RandomChance01(num);
                }
                else if (num2 > 0f)
                {
                    victim = sim;
                    naughtySim = sim2;
                    flag3 = RandomUtil.RandomChance01(num2);
                }
            }

            if (flag3)
            {
                PushAccuseSimOfBetrayal(victim, naughtySim);
            }

            // The timestamp is updated whether or not an accusation was pushed, so a failed roll
            // also waits 24 hours.
            mWhenLastAccusedOfBetrayal = SimClock.CurrentTime();
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Either breaks up at once or queues "Accuse of Cheating" from actor to target.
        /// </summary>
        public static void PushAccuseSimOfBetrayal(Sim accuseSocialActor, Sim accuseSocialTarget)
        {
            BuffBetrayed.BuffInstanceBetrayed buffInstanceBetrayed = accuseSocialActor.BuffManager.GetElement(BuffNames.Betrayed) as BuffBetrayed.BuffInstanceBetrayed;
            SimDescription simDescription = accuseSocialTarget.SimDescription;
            // A sim already holding a Betrayed buff toward the target gets the breakup
            // notification and breakup instead of another accusation.
            if (BuffBetrayed.DoesSimFeelBetrayed(accuseSocialActor, simDescription, out buffInstanceBetrayed))
            {
                buffInstanceBetrayed.ShowTNSAndBreakUp(accuseSocialActor, simDescription);
                return;
            }

            SocialInteractionA.Definition definition = new SocialInteractionA.Definition("Accuse of Cheating", new string[0], null, false);
            InteractionPriorityLevel priorityLevel = InteractionPriorityLevel.UserDirected;
            // NPC accusers use a critical NPC priority; others get user-directed priority.
            if (accuseSocialActor.IsNPC)
            {
                priorityLevel = InteractionPriorityLevel.CriticalNPCBehavior;
            }

            InteractionInstance interaction = definition.CreateInstance(accuseSocialTarget, accuseSocialActor, new InteractionPriority(priorityLevel), false, false);
            accuseSocialActor.InteractionQueue.AddAfterCheckingForDuplicates(interaction);
        }

        /// <summary>
        /// Adds up a chance from fixed terms and returns it without clamping to [0, 1]. Example
        /// with defaults: base 0.1, accusee has another active level-two romance +0.4, accuser is
        /// Good +0.2, liking at least 90 −0.2, giving 0.5.
        /// </summary>
        private static float GetChanceOfAccusing(SimDescription accuseeSimDescription, SimDescription accuserSimDescription)
        {
            float num = kChanceOfAccusingOfBetrayalBase;
            if (TryGetAllRomances(accuseeSimDescription, out var romances))
            {
                foreach (RomanceVisibilityState item in romances)
                {
                    Relationship relationship = item.mParent;
                    // Only the accusee's other active romances count; the romance with the accuser
                    // is excluded.
                    if (relationship.SimDescriptionA != accuserSimDescription && relationship.SimDescriptionB != accuserSimDescription && item.IsActive)
                    {
                        RomanceVisibilityLevel level = GetLevel(item.mVisibilityPoints);
                        num += kChanceOfAccusingOfBetrayalPerVisibilityLevel[(int)level];
                    }
                }
            }

            Relationship relationship2 = Relationship.Get(accuseeSimDescription, accuserSimDescription, false);
            if (relationship2 != null && relationship2.LTR.Liking >= kMinimumLtrLikingToReduceChanceOfAccusing)
            {
                num -= kReducedChanceOfAccusingDueToGoodLtr;
            }

            TraitNames[] array = kTraitsThatIncreaseChanceOfAccusing;
            foreach (TraitNames traitName in array)
            {
                if (accuserSimDescription.HasTrait(traitName))
                {
                    num += kChanceOfAccusingFromTrait;
                }
            }

            array = kTraitsThatReduceChanceOfAccusing;
            foreach (TraitNames traitName2 in array)
            {
                if (accuserSimDescription.HasTrait(traitName2))
                {
                    num -= kChanceOfAccusingFromTrait;
                }
            }

            if (accuseeSimDescription.Reputation == Reputation.EternallyFaithful)
            {
                num -= kChanceOfAccusingWhenTargetIsEternallyFaithful;
            }

            if (accuseeSimDescription.HasTrait(TraitNames.AboveReproach))
            {
                num -= kReducedChanceOfAccusingDueToTraitAboveReproach;
            }

            return num;
        }

        /// <summary>
        /// Shortens the Betrayed buff that victim holds toward naughty, according to how the
        /// betrayal is being repaired; does nothing when no such buff exists.
        /// </summary>
        internal static void RemoveBetrayedBuffInNecessary(Sim victim, SimDescription naughty, WaysToFixBetrayedBuff type)
        {
            if (!BuffBetrayed.DoesSimFeelBetrayed(victim, naughty, out var buffInstance))
            {
                return;
            }

            float delta = 0f;
            switch (type)
            {
                case WaysToFixBetrayedBuff.ImproveLongTermRelationship:
                    // Example: a tunable of 1 hour passes 60 to the buff.
                    delta = 60f * kBetrayedBuffTimeOutReduction[0];
                    break;

                case WaysToFixBetrayedBuff.GiveGiftsOrFlowers:
                    delta = 60f * kBetrayedBuffTimeOutReduction[1];
                    break;

                case WaysToFixBetrayedBuff.Apologize:
                    // An apology counts only once per betrayer; later apologies pass a delta of 0.
                    if (!buffInstance.HasSimApoligizedOnce(naughty))
                    {
                        buffInstance.SetSimHasApologizedOnce(naughty);
                        delta = 60f * kBetrayedBuffTimeOutReduction[2];
                    }

                    break;
            }

            buffInstance.UpdateBetrayerTimeOut(naughty, delta);
        }

        /// <summary>
        /// Ends the romance between the victim and the betrayer, either by queuing a breakup social
        /// or by setting relationship state directly.
        /// </summary>
        internal static void BreakUpFromBetrayal(SimDescription victim, IMiniSimDescription naughtyMiniSim, bool useInteraction)
        {
            if (victim == null || naughtyMiniSim == null)
            {
                return;
            }

            Sim sim = victim.CreatedSim;
            // A betrayer known only as a mini description has both mini relationships updated
            // through the breakup callback.
            if (naughtyMiniSim is MiniSimDescription miniSimDescription)
            {
                MiniSimDescription miniSimDescription2 = MiniSimDescription.Find(victim.SimDescriptionId);
                if (miniSimDescription2 != null)
                {
                    MiniRelationship miniRelationship = miniSimDescription.GetMiniRelationship(miniSimDescription2) as MiniRelationship;
                    MiniRelationship miniRelationship2 = miniSimDescription2.GetMiniRelationship(miniSimDescription) as MiniRelationship;
                    SocialCallback.BreakUpUpdateTargetPartner(miniRelationship, miniSimDescription2);
                    SocialCallback.BreakUpUpdateTargetPartner(miniRelationship2, miniSimDescription);
                    sim?.SocialComponent.UpdateSocializingUI();
                }
            }

            // The rest needs a full description and a Relationship; mini-only betrayers stop here.
            if (!(naughtyMiniSim is SimDescription simDescription))
            {
                return;
            }

            Sim sim2 = simDescription.CreatedSim;
            Relationship relationship = Relationship.Get(victim, simDescription, false);
            if (relationship == null)
            {
                return;
            }

            bool flag = true;
            LongTermRelationship lTR = relationship.LTR;
            if (sim != null && sim2 != null)
            {
                // The social path runs only when both sims are instantiated and the caller asks
                // for an interaction.
                if (useInteraction)
                {
                    InteractionInstance interaction = null;
                    // A queued Slap by the betrayer is cancelled before the breakup social.
                    if (sim2.InteractionQueue.HasInteractionOfSocialActionKey("Slap", ref interaction))
                    {
                        sim2.InteractionQueue.RemoveInteractionByRef(interaction);
                    }

                    // The strongest bond picks the social: marriage leads to Divorce, engagement
                    // or commitment to Break Up, plain romance to Lets Just Be Friends.
                    string text = null;
                    if (lTR.HasInteractionBit(LongTermRelationship.InteractionBits.Marry))
                    {
                        text = "Divorce";
                    }
                    else if (lTR.HasInteractionBit(LongTermRelationship.InteractionBits.Propose) || lTR.HasInteractionBit(LongTermRelationship.InteractionBits.MakeCommitment))
                    {
                        text = "Break Up";
                    }
                    else if (lTR.HasInteractionBit(LongTermRelationship.InteractionBits.Romantic))
                    {
                        text = "Lets Just Be Friends";
                    }

                    if (!string.IsNullOrEmpty(text))
                    {
                        SocialInteractionA.Definition definition = new SocialInteractionA.Definition(text, new string[0], null, false);
                        InteractionInstance interaction2 = definition.CreateInstance(sim2, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false);
                        interaction2.MustRun = true;
                        // flag stays true when the queue rejects the social, so the direct path
                        // below still ends the romance.
                        flag = !sim.InteractionQueue.Add(interaction2);
                    }
                }
            }

            if (!flag)
            {
                return;
            }

            // Direct path, in the same order of strength; the boolean passed to
            // BreakUpDescriptions is true only for marriage.
            if (lTR.HasInteractionBit(LongTermRelationship.InteractionBits.Marry))
            {
                relationship.SetInteractionBitsAfterBreakup();
                SocialCallback.BreakUpDescriptions(victim, simDescription, true);
                return;
            }

            if (lTR.HasInteractionBit(LongTermRelationship.InteractionBits.Propose) || lTR.HasInteractionBit(LongTermRelationship.InteractionBits.MakeCommitment))
            {
                relationship.SetInteractionBitsAfterBreakup();
                SocialCallback.BreakUpDescriptions(victim, simDescription, false);
                return;
            }

            // A plain romance loses its Romantic bit and the BreakUp and Divorce bits.
            if (lTR.HasInteractionBit(LongTermRelationship.InteractionBits.Romantic))
            {
                lTR.RemoveInteractionBit(LongTermRelationship.InteractionBits.Romantic);
                lTR.RemoveInteractionBit(LongTermRelationship.InteractionBits.BreakUp);
                lTR.RemoveInteractionBit(LongTermRelationship.InteractionBits.Divorce);
            }
        }

        /// <summary>
        /// Marks the victim's side so the next lot-change check pushes an accusation regardless of
        /// chance; a sim outside this pair sets nothing.
        /// </summary>
        internal void SetAutoPushAccuseOfCheating(SimDescription victim)
        {
            if (mParent.SimDescriptionA == victim)
            {
                SetAutoPushAccuseOfCheatingAtoB();
            }
            else if (mParent.SimDescriptionB == victim)
            {
                SetAutoPushAccuseOfCheatingBtoA();
            }
        }

        /// <summary>
        /// True when sim has at least one active romance at level Two with someone other than
        /// simToIgnore.
        /// </summary>
        private static bool DoesSimHaveRomanticAffairs(SimDescription sim, SimDescription simToIgnore)
        {
            int num = 0;
            bool flag = false;
            if (TryGetAllRomances(sim, out var romances))
            {
                foreach (RomanceVisibilityState item in romances)
                {
                    if (item.IsActive)
                    {
                        SimDescription otherSim = item.GetOtherSim(sim);
                        if (otherSim != simToIgnore)
                        {
                            num++;
                            if (!flag && GetLevel(item.mVisibilityPoints) >= RomanceVisibilityLevel.Two)
                            {
                                flag = true;
                            }
                        }
                    }
                }
            }

            // flag is only set after num was incremented, so flag alone decides the result.
            return flag && num > 0;
        }

        /// <summary>
        /// Finds the first active romance of victim, not already marked as known, whose partner has
        /// a highly visible affair with someone else.
        /// </summary>
        public static bool TryGetBetrayer(Sim victim, out SimDescription betrayer)
        {
            betrayer = null;
            if (TryGetAllRomances(victim.SimDescription, out var romances))
            {
                foreach (RomanceVisibilityState item in romances)
                {
                    if (item.IsActive && !item.KnowsAboutOtherSimCheating)
                    {
                        SimDescription otherSim = item.GetOtherSim(victim.SimDescription);
                        if (DoesSimHaveRomanticAffairs(otherSim, victim.SimDescription))
                        {
                            betrayer = otherSim;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Schedules DoReputationTracking daily at kHourToComputeReputationTracking.
        /// </summary>
        internal static void AddReputationTrackingAlarm()
        {
            sOnceADayReputationTracking = AlarmManager.Global.AddAlarmDay(kHourToComputeReputationTracking, DaysOfTheWeek.All, DoReputationTracking, "Reputation Tracking", AlarmType.NeverPersisted, null);
        }

        /// <summary>
        /// Clears the handle so a later call does nothing.
        /// </summary>
        internal static void RemoveReputationTrackingAlarm()
        {
            if (sOnceADayReputationTracking != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(sOnceADayReputationTracking);
                sOnceADayReputationTracking = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Daily refresh of reputations with notifications for the active household; skipped on
        /// vacation or without an active household.
        /// </summary>
        private static void DoReputationTracking()
        {
            if (GameUtils.IsOnVacation())
            {
                return;
            }

            Household activeHousehold = Household.ActiveHousehold;
            if (activeHousehold == null)
            {
                return;
            }

            foreach (SimDescription simDescription in activeHousehold.SimDescriptions)
            {
                UpdateSimReputation(simDescription, true);
            }
        }

        /// <summary>
        /// Recomputes a teenager-or-older sim's romance reputation from counts of active romances
        /// per level, past romances and betrayals. Tracks are tried in the order Pure, Cheater,
        /// Romancer, Experienced, each only if the earlier ones gave None. Example with defaults: 1
        /// active romance and 4 past ones fail the Romancer minimum of 2 but total 5, giving
        /// ExploringTheirOptions.
        /// </summary>
        public static void UpdateSimReputation(SimDescription sim, bool bTriggerReputationNotification)
        {
            if (sim.ChildOrBelow)
            {
                return;
            }

            CalculateAllRomanceCount(sim, out var romanceLevel, out var romanceLevel2, out var romanceLevel3, out var inActiveRomance);
            int num = romanceLevel + romanceLevel2 + romanceLevel3;
            int activeCount = num + inActiveRomance;
            Reputation reputation = Reputation.None;
            TNSNames notificationId = TNSNames.Invalid;
            ulong targetSimDescriptionId = 0uL;
            if (activeCount > 0)
            {
                int numberOfRomanticBetrayals = sim.NumberOfRomanticBetrayals;
                // Pure needs no betrayals and exactly one active romance, at level Two.
                if (numberOfRomanticBetrayals == 0 && romanceLevel3 == 1 && romanceLevel2 == 0 && romanceLevel == 0)
                {
                    reputation = GetPureReputation(sim, ref targetSimDescriptionId, ref notificationId);
                }

                if (reputation == Reputation.None && (romanceLevel3 >= kNumberOfLevelTwoRomanceVisibilityForCheaterTrack[0] || numberOfRomanticBetrayals >= kNumberOfBetrayalsForCheaterTrack[0]))
                {
                    reputation = GetCheaterReputation(romanceLevel3, ref notificationId, numberOfRomanticBetrayals);
                }

                if (reputation == Reputation.None && num >= kNumberOfRomancesForRomancerTrack[0])
                {
                    reputation = GetRomancerReputation(num, ref notificationId);
                }

                if (reputation == Reputation.None)
                {
                    reputation = GetExperiencedReputation(activeCount, ref notificationId);
                }
            }

            // Only the Pure track sets a target, so only Faithful and EternallyFaithful use the
            // targeted notification.
            if (targetSimDescriptionId != 0)
            {
                SimDescription simDescription = SimDescription.Find(targetSimDescriptionId);
                if (simDescription != null)
                {
                    SetReputationHelper(sim, simDescription, reputation, notificationId, bTriggerReputationNotification);
                }
                else
                {
                    MiniSimDescription miniSimDescription = MiniSimDescription.Find(targetSimDescriptionId);
                    if (miniSimDescription != null)
                    {
                        SetReputationHelper(sim, simDescription, reputation, notificationId, bTriggerReputationNotification);
                    }
                }
            }
            else
            {
                SetReputationHelper(sim, reputation, notificationId, bTriggerReputationNotification);
            }
        }

        /// <summary>
        /// Looks only at the first relationship that has an active romance start time and level-two
        /// visibility, and returns as soon as it finds one, even if it is too young to qualify.
        /// </summary>
        private static Reputation GetPureReputation(SimDescription sim, ref ulong targetSimDescriptionId, ref TNSNames notificationId)
        {
            Reputation result = Reputation.None;
            List<IMiniRelationship> miniRelationships = Relationship.GetMiniRelationships(sim);
            foreach (IMiniRelationship item in miniRelationships)
            {
                if (item.TryGetActiveRomanceStartTime(out var startTime) && GetLevel(item.RomanceVisibilityPoints) == RomanceVisibilityLevel.Two)
                {
                    float num = SimClock.ElapsedTime(TimeUnit.Days, new DateAndTime(startTime));
                    if (num >= kDaysOfActiveRomanceForPureReputationTrack[1])
                    {
                        notificationId = TNSNames.SimHasEternallyFaithfulReputation;
                        targetSimDescriptionId = item.GetOtherSimDescriptionId(sim);
                        result = Reputation.EternallyFaithful;
                    }
                    else if (num >= kDaysOfActiveRomanceForPureReputationTrack[0])
                    {
                        notificationId = TNSNames.SimHasFaithfulReputation;
                        targetSimDescriptionId = item.GetOtherSimDescriptionId(sim);
                        result = Reputation.Faithful;
                    }

                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Higher tiers are tested first, so reaching either count for a tier is enough.
        /// </summary>
        private static Reputation GetCheaterReputation(int level2, ref TNSNames notificationId, int betrays)
        {
            Reputation result;
            if (level2 >= kNumberOfLevelTwoRomanceVisibilityForCheaterTrack[2] || betrays >= kNumberOfBetrayalsForCheaterTrack[2])
            {
                notificationId = TNSNames.SimHasSlimeballReputation;
                result = Reputation.Slimeball;
            }
            else if (level2 >= kNumberOfLevelTwoRomanceVisibilityForCheaterTrack[1] || betrays >= kNumberOfBetrayalsForCheaterTrack[1])
            {
                notificationId = TNSNames.SimHasDirtbagReputation;
                result = Reputation.Dirtbag;
            }
            else
            {
                notificationId = TNSNames.SimHasCheaterReputation;
                result = Reputation.Cheater;
            }

            return result;
        }

        private static Reputation GetRomancerReputation(int activeCount, ref TNSNames notificationId)
        {
            Reputation result;
            if (activeCount >= kNumberOfRomancesForRomancerTrack[2])
            {
                notificationId = TNSNames.SimHasCasanovaReputation;
                result = Reputation.Casanova;
            }
            else if (activeCount >= kNumberOfRomancesForRomancerTrack[1])
            {
                notificationId = TNSNames.SimHasManipulatorReputation;
                result = Reputation.Manipulator;
            }
            else
            {
                notificationId = TNSNames.SimHasNaughtyReputation;
                result = Reputation.Naughty;
            }

            return result;
        }

        /// <summary>
        /// Returns None with the notification left unchanged when the total is below the index 0
        /// value.
        /// </summary>
        private static Reputation GetExperiencedReputation(int totalCount, ref TNSNames notificationId)
        {
            Reputation result = Reputation.None;
            if (totalCount >= kNumberOfRomancesForExperiencedTrack[2])
            {
                notificationId = TNSNames.SimHasCasanovaReputation;
                result = Reputation.DonJuan;
            }
            else if (totalCount >= kNumberOfRomancesForExperiencedTrack[1])
            {
                notificationId = TNSNames.SimHasManipulatorReputation;
                result = Reputation.Player;
            }
            else if (totalCount >= kNumberOfRomancesForExperiencedTrack[0])
            {
                notificationId = TNSNames.SimHasNaughtyReputation;
                result = Reputation.ExploringTheirOptions;
            }

            return result;
        }

        private static void SetReputationHelper(SimDescription sim, Reputation reputation, TNSNames notificationId, bool bTriggerReputationNotification)
        {
            SetReputationHelper(sim, null, reputation, notificationId, bTriggerReputationNotification);
        }

        /// <summary>
        /// Does nothing if the reputation is unchanged, so notifications appear only on a change.
        /// The new reputation is stored even when no notification is shown.
        /// </summary>
        private static void SetReputationHelper(SimDescription sim, SimDescription target, Reputation reputation, TNSNames notificationId, bool bTriggerReputationNotification)
        {
            if (sim == null || sim.Reputation == reputation)
            {
                return;
            }

            sim.SetReputation(reputation);
            if (!bTriggerReputationNotification)
            {
                return;
            }

            if (notificationId == TNSNames.Invalid)
            {
                return;
            }

            Sim sim2 = sim.CreatedSim;
            if (sim2 != null)
            {
                string text = LocalizeReputationKey(sim2.IsFemale, reputation.ToString());
                if (target != null)
                {
                    sim2.ShowTNSIfSelectable(notificationId, null, sim2, sim2, target, text);
                }
                else
                {
                    // Without a target, the Faithful and EternallyFaithful notifications are not
                    // shown.
                    switch (reputation)
                    {
                        case Reputation.Faithful:
                        case Reputation.EternallyFaithful:
                            break;

                        default:
                            sim2.ShowTNSIfSelectable(notificationId, null, sim2, sim2, text);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Wipes the active sim's romantic history with everyone but the spouse, resets the
        /// reputation statistics, and gives the marriage a fresh romance state.
        /// </summary>
        public static void ExecuteCleanSlateBehavior(Sim activeSim)
        {
            ulong num = 0uL;
            SimDescription simDescription = null;
            SimDescription simDescription2 = activeSim.SimDescription;
            ulong simDescriptionId = simDescription2.SimDescriptionId;
            Genealogy genealogy = simDescription2.Genealogy;
            if (genealogy != null)
            {
                Genealogy spouse = genealogy.Spouse;
                if (spouse != null)
                {
                    simDescription = spouse.SimDescription;
                    if (simDescription != null)
                    {
                        num = simDescription.SimDescriptionId;
                    }
                }
            }

            List<IMiniRelationship> miniRelationships = Relationship.GetMiniRelationships(simDescription2);
            foreach (IMiniRelationship item in miniRelationships)
            {
                // The spouse's relationship and any relationship that never was romantic are left
                // untouched.
                if ((num != 0L && item.GetOtherSimDescriptionId(simDescription2) == num) || (!item.AreRomantic() && !item.WasRomantic()))
                {
                    continue;
                }

                item.CleanSlate(simDescriptionId);
            }

            simDescription2.ResetReputationStatistics();
            if (simDescription != null)
            {
                Relationship relationship = Relationship.Get(simDescription2, simDescription, false);
                if (relationship != null)
                {
                    // The old state's listeners and topic are removed before it is replaced with
                    // one built by UpdateRomanceVisibilityForBrandNewRomance.
                    relationship.RomanceVisibilityState.Cleanup();
                    relationship.RomanceVisibilityState = null;
                    relationship.UpdateRomanceVisibilityForBrandNewRomance();
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the parent or either description is missing.
        /// </summary>
        public override string ToString()
        {
            if (mParent == null)
            {
                return string.Empty;
            }

            SimDescription simDescriptionA = mParent.SimDescriptionA;
            SimDescription simDescriptionB = mParent.SimDescriptionB;
            if (simDescriptionA == null || simDescriptionB == null)
            {
                return string.Empty;
            }

            return GetDebugTextForRomanceVisibilityInternal(simDescriptionA, simDescriptionB, simDescriptionA.FullName, simDescriptionB.FullName, mSimAToSimB, mSimBToSimA, GetLevel(mVisibilityPoints), mVisibilityPoints, IsActive);
        }

        /// <summary>
        /// Copies the directions, points and flags only; the parent, timestamps and listeners of
        /// this instance stay as they were.
        /// </summary>
        internal void CopyRomanceVisibilityState(RomanceVisibilityState romance)
        {
            mSimAToSimB = romance.mSimAToSimB;
            mSimBToSimA = romance.mSimBToSimA;
            mVisibilityPoints = romance.mVisibilityPoints;
            mFlagField = romance.mFlagField;
        }

        /// <summary>
        /// Rebuilds directions and points from the mini relationships carried across worlds. A mini
        /// relationship tagged with A's id supplies the B-to-A direction, and one tagged with B's
        /// id supplies A-to-B.
        /// </summary>
        internal void UpdateFromMiniRelationships(MiniRelationship mrA, MiniRelationship mrB)
        {
            ulong simDescriptionId = mParent.SimDescriptionA.SimDescriptionId;
            ulong simDescriptionId2 = mParent.SimDescriptionB.SimDescriptionId;
            if (mrA.SimDescriptionId == simDescriptionId)
            {
                mSimBToSimA = mrA.RomanceState;
            }
            else if (mrA.SimDescriptionId == simDescriptionId2)
            {
                mSimAToSimB = mrA.RomanceState;
            }

            if (mrB.SimDescriptionId == simDescriptionId)
            {
                mSimBToSimA = mrB.RomanceState;
            }
            else if (mrB.SimDescriptionId == simDescriptionId2)
            {
                mSimAToSimB = mrB.RomanceState;
            }

            // The lower of the two sides wins: 40 and 55 give 40.
            float value = Math.Min(mrA.RomanceVisibilityPoints, mrB.RomanceVisibilityPoints);
            mVisibilityPoints = value;
            if (!GameStates.IsTravelling)
            {
                // A zero-point update re-clamps the value, refreshes both reputations and
                // re-checks listeners; it is skipped while travelling.
                UpdateVisibilityPoints(this, null, null, 0f, false);
            }
        }

        /// <summary>
        /// On returning home, applies what changed on the trip: a cheating direction, the
        /// difference in points, and a start time if none was set.
        /// </summary>
        internal static void MergeTravelInformationOnTravelBackHome(MiniRelationship mr, Relationship r)
        {
            if (!GameStates.TravellingHome || mr == null || r == null)
            {
                return;
            }

            RomanceVisibilityState romanceVisibilityState = r.RomanceVisibilityState;
            if (romanceVisibilityState == null)
            {
                return;
            }

            if (mr.RomanceState == RomanceVisibilityStateType.Cheating)
            {
                // A mini relationship tagged with B's id means A cheated on B.
                romanceVisibilityState.SetRomanceToCheating(r.SimDescriptionB.SimDescriptionId == mr.SimDescriptionId);
            }

            // The difference goes through UpdateVisibilityPoints so it is clamped and level events
            // fire: 60 abroad against 45 at home adds 15.
            float num = mr.RomanceVisibilityPoints - romanceVisibilityState.Points;
            if (num != 0f)
            {
                romanceVisibilityState.UpdateVisibilityPoints(num, false);
            }

            if (romanceVisibilityState.StartTime.Ticks == 0L)
            {
                romanceVisibilityState.mStartTime = SimClock.CurrentTime();
            }
        }

        /// <summary>
        /// Gives every romantic relationship lacking a state a new one, and clears invalid action
        /// memory on every relationship whether romantic or not.
        /// </summary>
        public static void EnsureRomanceVisibilityStatesForRomanticLtrs()
        {
            foreach (KeyValuePair<SimDescription, Dictionary<SimDescription, Relationship>> sAllRelationship in Relationship.sAllRelationships)
            {
                foreach (KeyValuePair<SimDescription, Relationship> item in sAllRelationship.Value)
                {
                    Relationship value = item.Value;
                    LongTermRelationshipTypes currentLTR = value.LTR.CurrentLTR;
                    if (LTRData.Get(currentLTR).IsRomantic && value.RomanceVisibilityState == null)
                    {
                        value.UpdateRomanceVisibilityForBrandNewRomance();
                    }

                    value.ClearInvalidActionMemory();
                }
            }
        }

        /// <summary>
        /// Writes both directions and the flags as 16-bit values and the points as a float.
        /// </summary>
        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteInt16(kHashRomanceAtoB, (short)mSimAToSimB);
            writer.WriteInt16(kHashRomanceBtoA, (short)mSimBToSimA);
            writer.WriteInt16(kHashFlagField, (short)mFlagField);
            writer.WriteFloat(kHashVisibilityPoints, mVisibilityPoints);
            return true;
        }

        /// <summary>
        /// Values that are not defined enum members are reset to 0. Points are read with a default
        /// of 0 and are not clamped here.
        /// </summary>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            short value;
            reader.ReadInt16(kHashRomanceAtoB, out value, 0);
            if (!Enum.IsDefined(typeof(RomanceVisibilityStateType), value))
            {
                value = 0;
            }

            mSimAToSimB = (RomanceVisibilityStateType)value;
            reader.ReadInt16(kHashRomanceBtoA, out value, 0);
            if (!Enum.IsDefined(typeof(RomanceVisibilityStateType), value))
            {
                value = 0;
            }

            mSimBToSimA = (RomanceVisibilityStateType)value;
            reader.ReadInt16(kHashFlagField, out value, 0);
            // A value with bits outside the known flags resets to None on import. Combinations of
            // known flags are kept.
            if ((value & ~(short)(RomanceVisibilityFlags.KnowsAboutOtherSimCheating | RomanceVisibilityFlags.AutoPushAccuseOfCheatingAtoB | RomanceVisibilityFlags.AutoPushAccuseOfCheatingBtoA)) != 0)
            {
                value = 0;
            }

            mFlagField = (RomanceVisibilityFlags)value;
            reader.ReadFloat(kHashVisibilityPoints, out mVisibilityPoints, 0f);
            return true;
        }

        /// <summary>
        /// Stored as a short, which is why ExportContent casts it to Int16.
        /// </summary>
        [Flags]
        private enum RomanceVisibilityFlags : short
        {
            None = 0x0,
            KnowsAboutOtherSimCheating = 0x1,
            AutoPushAccuseOfCheatingAtoB = 0x2,
            AutoPushAccuseOfCheatingBtoA = 0x4
        }

        public sealed class TellAboutBetrayersOtherRelationship : SocialInteractionA
        {
            /// <summary>
            /// Caches the definition's name as the already localized passive name.
            /// </summary>
            public override string GetInteractionName()
            {
                Definition obj = InteractionDefinition as Definition;
                mPassiveName = obj.InteractionName;
                mPassiveNameLocalized = true;
                return obj.InteractionName;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : SocialInteractionA.Definition
            {
                public Definition() : base("Tell About Betrayers Other Relationship", new string[0], null, false)
                {
                }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    SocialInteractionA singleton = new TellAboutBetrayersOtherRelationship();
                    singleton.Init(ref parameters);
                    return singleton;
                }

                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return SocialTest.TestTellAboutBetrayersOtherRelationship(actor, target, null, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Names the social after the target's betrayer; with no betrayer the name is
                /// empty.
                /// </summary>
                protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
                {
                    ActionData actionData = Socializing.ActionData.Get(ActionKey);
                    RomanceVisibilityState.TryGetBetrayer(target, out var betrayer);
                    if (betrayer != null)
                    {
                        string text = null;
                        bool isCloseUp = false;
                        InteractionName = actionData.GetName(s, target, betrayer, ref text, ref isCloseUp);
                    }
                    else
                    {
                        InteractionName = string.Empty;
                    }

                    return InteractionName;
                }
            }
        }
    }
}
