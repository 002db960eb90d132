/*
 * Runs a group outing or a two-sim date as one situation object. Static entry points decide
 * whether two sims may group or date, then either reject with a notification, add a sim to an
 * existing situation, or build a new one. Each instance maps participants to a record holding a
 * head effect and a join time, and keeps a leader plus, for dates, the dating pair. A repeating
 * alarm re-checks members every 15 minutes. Every removal passes through ParticpantExited and then
 * ExitingGroupingSituation, which scores the leaver, shows text, changes relationships, and ends
 * the situation once at most one member remains.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.UI.Hud;
using Sims3.UI.Controller;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Tutorial;

namespace Sims3.Gameplay.Situations
{   
    /// <summary>
    /// The situation lasts while at least two participants remain. Leadership stays inside the
    /// original leader's household, and RomanticGrouping switches effects, thresholds and scoring
    /// between the group rules and the date rules.
    /// </summary>
    public class GroupingSituation : RootSituation
    {
        #region UI enums
        /// <summary>
        /// UnSet is used only by ShowNPCGroupResult, as the starting value before the first stored
        /// result is read. The numbers themselves are never used in arithmetic here.
        /// </summary>
        public enum HappinessLevel
        {
            Unhappy = -1,
            Neutral = 0,
            Happy = 1,
            UnSet = 2,
        }
        /// <summary>
        /// Every removal carries one of these reasons. CheckForScoreReason uses it to skip scoring
        /// for CleanUp, SimDestoyed and some selectable cases, and the two score methods pick their
        /// notification text and level overrides from it.
        /// </summary>
        public enum LeavingReasons
        {
            CleanUp = 0,
            Disband,
            SimDestoyed,
            UserDirected,
            Mood,
            Work,
            Energy,
            MemberConflict,
            TooRomantic,
            TooManyPeople,

            // Date only
            AskToLeave,
            AskToStayOver,
            PdaWithOther,
        }
        /// <summary>
        /// GetSoftRejectReasons checks these in a fixed order and returns the first that matches.
        /// SoftReject has no case of its own for TooManySims, so that reason shows the default
        /// message.
        /// </summary>
        public enum SoftRejectReasons
        {
            None = 0,
            OccupationStartSoon,
            EnergyTooLow,
            PrevBadTimeOut,
            TooManySims,
        }
        #endregion

        #region Fields
        private const string sLocalizationKey = "Gameplay/Situations/GroupingSituation";
        public const string kGoWithGroupSuffix = "_Group";
        public const string kGoWithPackSuffix = "_Pack";
        public const string kGoWithDateSuffix = "_Date";
        /// <summary>
        /// This is both the delay before the first validation and the interval between later ones
        /// (StartValidationAlarm passes it twice).
        /// </summary>
        private const float kMinutesBetweenChecks = 15f;
        private const string kParticpantEffect = "ep3Grouping";
        private const string kDateParticipantEffect = "ep4Dating";

        /// <summary>
        /// The household of this sim decides who counts as "family" for motives, interactions and
        /// leadership. The validation alarm and the lot listener are tied to it, so both are
        /// rebuilt when RemoveAndReplaceLeader picks a new leader.
        /// </summary>
        private Sim mLeader;
        /// <summary>
        /// Zero means no member with the ExcellentGroupie trait has been seen yet.
        /// ValidateGroupCallback stores the first such sim's id and never clears it, so the looser
        /// thresholds and the extra result text keep applying even after that sim leaves.
        /// </summary>
        private ulong mExcellentGroupieId;
        /// <summary>
        /// This is null when there are no members. RemoveFromParticipantList sets it back to null
        /// when the last entry goes, so every reader checks for null first.
        /// </summary>
        private PairedListDictionary<Sim, GroupingInfo> mParticipants;
        /// <summary>
        /// Entries are keyed by SimDescriptionId, so a sim that leaves twice keeps only its latest
        /// level. ShowNPCGroupResult combines the entries and then drops the whole map.
        /// </summary>
        private PairedListDictionary<ulong, HappinessLevel> mNPCLeavingResult;
        /// <summary>
        /// The listener is not saved; PostLoad registers it again after a load.
        /// </summary>
        [Persistable(false)]
        private EventListener mSimMovedToLotEventListener;
        /// <summary>
        /// While this is true, AddParticpant and ValidateGroupCallback return at once.
        /// RomanceOccurringFor sets it only for the duration of its work. The disband methods set
        /// it and then call Exit, so it is never cleared on those paths.
        /// </summary>
        private bool mbSkipValidation;
        /// <summary>
        /// When true, new members get the date effect and the date motive floors, skewers use the
        /// Date type, and OnParticipantRemoved scores leavers with ScoreDateParticipant.
        /// </summary>
        public bool RomanticGrouping;
        /// <summary>
        /// This holds exactly two entries, the dating pair, written by SetGroupAsRomantic. Later
        /// calls overwrite both slots instead of growing the array.
        /// </summary>
        private SimDescription[] mSimsInDate;
        /// <summary>
        /// This limits the bad-date cooldown notification to one showing per situation instance,
        /// because the shown code never resets it.
        /// </summary>
        private bool mCantBeRomanticTNSShown;
        #endregion

        #region UI members
        /// <summary>
        /// One record per participant. Effect stays null when the leader was not selectable when
        /// the sim joined. StartTime is compared against kMinMustRemainInGroup when the sim leaves.
        /// </summary>
        [Persistable]
        private class GroupingInfo
        {
            public VisualEffect Effect;
            public DateAndTime StartTime;

            public GroupingInfo()
            { }

            public GroupingInfo(VisualEffect effect, DateAndTime startTime)
            {
                Effect = effect;
                StartTime = startTime;
            }
        }

        /// <summary>
        /// MaxGroupSizedReached tests Count &gt;= this value and NumSpaceLeft subtracts Count from
        /// it. AddParticpant does not check it, so the limit applies only through
        /// GetSoftRejectReasons.
        /// </summary>
        [Tunable, TunableComment("Range:  2-8  Description:  The max number of sims allowed in group")]
        public static int kMaxNumberSims = 8;
        /// <summary>
        /// OnParticpantAdded raises Bladder, Hunger, Energy and Hygiene up to this value when they
        /// are lower, and sets Fun and Social to it outright, for sims outside the leader's
        /// household or in a group whose leader is not selectable.
        /// </summary>
        [Tunable, TunableComment("Range:  50-100  Description:  Max value set for motive (hunger,bladder)")]
        static float kMaxMotiveValue = 0f;
        /// <summary>
        /// A mood at or below this value makes ValidateGroupCallback remove an NPC with the Mood
        /// reason, and makes GetLeavingHappiness report Unhappy for a sim that is not in the date.
        /// </summary>
        [Tunable, TunableComment("Range:  -100 to -1 Description:  This is min mood threshhold for exiting group")]
        static float kMinMoodLevelForUnHappyExit = -30f;
        /// <summary>
        /// A mood at or above this value gives a Happy exit in GetLeavingHappiness, unless a motive
        /// check has already returned Unhappy.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - 100  Description:  This is the min threshhold for a happy exit")]
        static float kkMinMoodLevelForHappyExit = 50f;
        /// <summary>
        /// ScoreNPCParticipant adds this value, or kLTRGain for a happy exit, to the liking of each
        /// selectable remaining member towards the NPC who left.
        /// </summary>
        [Tunable, TunableComment("Range:    Description:  LTR value active sims will lose when npc leaves unhappy")]
        static float kLTRLoss = -5;
        [Tunable, TunableComment("Range:    Description:  LTR value active sims will gain when npc leaves happy")]
        static float kLTRGain = 10; 
        /// <summary>
        /// If Fun, Social or Hunger is at or below this value, GetLeavingHappiness returns Unhappy
        /// before it looks at mood. For example, Fun of -60 against -50 means an unhappy exit even
        /// with a high mood.
        /// </summary>
        [Tunable, TunableComment("Range:  -100 to 100  Description:  Max value for a core motive that will result in unhappy exit")]
        static float kMaxMotiveForUnhappyExit = -50;
        /// <summary>
        /// In a plain group of more than two, ContinueRomanticSTC shows the romance dialog only
        /// when the current STC is one of these types. Other romantic STCs pass without any change.
        /// </summary>
        [Tunable, TunableComment("Description:  STC to be considered to show too romantic dialog")]
        static ShortTermContextTypes[] kSTCConsideredTooRomantic = new ShortTermContextTypes[] {
            ShortTermContextTypes.Hot, ShortTermContextTypes.Seductive
        };
        /// <summary>
        /// ValidateGroupCallback compares every pair of members. A non-leader whose current STC
        /// with any other remaining member is one of these types is removed with MemberConflict.
        /// </summary>
        [Tunable, TunableComment("Short Term Commodity that sims have with relationship with each other will force sim to leave group..Look at CommodityTable tab in Socializing.xls for valid types")]
        public static CommodityTypes[] kShortTermCommoditiesToExit = new CommodityTypes[] {
            CommodityTypes.Creepy, CommodityTypes.Insulting,
            CommodityTypes.Awkward, CommodityTypes.Steamed
        };
        [Tunable, TunableComment("Range:  0 - 10  Description:  Multiplier added to Autonomy scoring")]
        public static float kScoringMulitplierForGroup = 2;
        /// <summary>
        /// Used in two places: as a soft-reject reason when the group is asked, and during
        /// validation to send an NPC with a job away. For example, work in 3 hours against the
        /// 4-hour value gives OccupationStartSoon or Work.
        /// </summary>
        [Tunable, TunableComment("Range:  float  Description:  Number Hours until work beofe sim leaves group")]
        public static float kNumHoursBeforeWorkToLeaveGroup = 4f;
        /// <summary>
        /// Energy at or below this value soft-rejects a target and makes validation remove an NPC,
        /// unless that NPC is a guest allowed to stay over.
        /// </summary>
        [Tunable, TunableComment("Range:  float  Description:  Min Energy level before sim leaves group")]
        public static float kMinEnergyBeforeLeavingGroup = -40f;
        /// <summary>
        /// This is the outer radius passed to RouteToPointRadialRange in FollowLeader; the inner
        /// radius is 1.
        /// </summary>
        [Tunable, TunableComment("Range:  float  Description:  Radius sim will follow leader")]
        static float kRadiusToFollowLeader = 2f;

        /// <summary>
        /// A participant who leaves by UserDirected before this many minutes have passed since its
        /// StartTime has its level forced to Unhappy. For example, leaving after 30 minutes against
        /// 45 gives an Unhappy result with the "LeftEarly" text.
        /// </summary>
        [Tunable, TunableComment("Range:  float (minutes)  Description:  if sim leaves the group before this time, sim will leave unhappy")]
        static float kMinMustRemainInGroup = 45f;

        /// <summary>
        /// ShowJoinTns shows the join notification again only once strictly more than this many
        /// minutes have passed since the last one.
        /// </summary>
        [Tunable, TunableComment("Range:  Greater than 0  Description:  Minutes before showing tns when joining")]
        static float kMinTillShowingTnsAgain = 30f;

        [Tunable, TunableComment("Range:  In Minutes  Description:  How much time must pass before sim a can group with another sim Bif sim B had left unhappy")]
        public static float kMinTillUnhappySimCanGroupAgain = 60;
        /// <summary>
        /// Validation removes a Loner when the member count is strictly greater than this value.
        /// With 4, a fifth member makes every Loner in the group leave with TooManyPeople,
        /// including a selectable one or the leader.
        /// </summary>
        [Tunable, TunableComment("Range:  int  Description:  Number of sims before loner sim quits group")]
        public static int kNumSimBeforeLonerQuits = 4;

        /// <summary>
        /// If fewer than this many hours have passed since SetGroupAsRomantic, ScoreDateParticipant
        /// lowers a dating sim's level by one step.
        /// </summary>
        [Tunable, TunableComment("Range:  int  (hours) Description:  Hours required since the date started to have a succesful date")]
        public static float kMinimumTimeForSuccessfulDate = 3;

        /// <summary>
        /// ContinueRomanticSTC refuses romance when fewer than this many hours have passed since
        /// the relationship's WhenLastHadBadDate, which SetCooldownForBadDate stamps.
        /// </summary>
        [Tunable, TunableComment("Range:  int (hours)  Description:  Hours required for cooldown to ask for date after a bad date")]
        public static float kBadDateCooldownTime = 6;

        [Tunable, TunableComment("Multiplier: 1 - x : Multiplier for advertising romantic socials to be added when on a date")]
        public static float kDateRomanticSocialMultiplier = 1.6f;

        /// <summary>
        /// This is the range around the PDA-ing sims that is used for finding the other sim
        /// as the audience for a PDA with someone while being on a date.
        /// </summary>
        [Tunable, TunableComment("This is the range around the PDA-ing sims that is used for finding the " +
            "other sim as the audience for a PDA with someone while being on a date. Positive float. " +
            "Initial GPE default: 10f.")]
        internal static float kPdaVisibilityRadius = 10f;

        /// <summary>
        /// CanGoOnDate rolls this percentage only when the first sim has the Irresistible trait. A
        /// success skips the relationship test, but the age rules still apply first.
        /// </summary>
        [Tunable, TunableComment("Range: 0 - 100  Description: Chance that a Sim with the Irresistible trait will be" +
            " have data proposal accepted.")]
        public static float kIrresistibleTraitDateAcceptanceChance = 95f;

        // Date bonuses
        [Tunable, TunableComment("Range:  -100 to -1 Description:  This is min mood threshhold for exiting group")]
        static float kMinDateMoodLevelForUnHappyExit = -30f;
        /// <summary>
        /// The date values below take the place of the group values whenever GetLeavingHappiness
        /// runs with isDate, and the motive floor whenever RomanticGrouping is set. The
        /// ExcellentGroupie mood modifiers are not applied to date thresholds.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - 100  Description:  This is the min threshhold for a happy exit")]
        static float kMinDateMoodLevelForHappyExit = 50f;
        [Tunable, TunableComment("Range:  -100 to 100  Description:  Max value for a core motive that will result in unhappy exit")]
        static float kMaxDateMotiveForUnhappyExit = -50;
        [Tunable, TunableComment("Range:  50-100  Description:  Max value set for motive (hunger,bladder)")]
        static float kMaxDateMotiveValue = 0f;
        [Tunable, TunableComment("Range:    Description:  LTR value active sims will lose when npc leaves unhappy")]
        static float kDateLTRLoss = -5;
        [Tunable, TunableComment("Range:    Description:  LTR value active sims will gain when npc leaves happy")]
        static float kDateLTRGain = 10; 
        #endregion

        #region UI method
           /// <summary>
           /// Prefixes the key with the class's localization path plus a colon, so callers pass
           /// only the short key name.
           /// </summary>
           public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Situations/GroupingSituation:" + name, parameters);
        }

        /// <summary>
        /// Same prefixing as the overload above; this one picks the gendered variant of the string.
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Situations/GroupingSituation:" + name, parameters);
        }

        /// <summary>
        /// Returns the situation both sims end up in, or null when they cannot group. If the
        /// initiator already has a situation, the receiver is added to it. Otherwise the initiator
        /// joins a selectable receiver's situation. If neither applies, a new situation is built
        /// with the initiator as leader, unless another household member already leads a group. Any
        /// path that would turn a date into a group first asks for confirmation through a dialog.
        /// </summary>
        public static GroupingSituation StartGroupingSituation(Sim initiator, Sim receiver, bool askedForADate)
        {
            if (!CanStartGroupingSituation(initiator, receiver)) return null;

            GroupingSituation situation = initiator.GetSituationOfType<GroupingSituation>();

            if (situation == null)
            {
                // Only a selectable receiver's group is joined. An NPC receiver that already
                // belongs to some group is instead taken out of it further down.
                if (receiver.IsSelectable)
                {
                    situation = receiver.GetSituationOfType<GroupingSituation>();

                    if (situation != null)
                    {

                        // On Cancel nothing changes and null is returned. On Accept the receiver's
                        // date becomes a plain group before the initiator is added to it.
                        if (!situation.ConfirmRemovingRomanticGrouping(receiver))
                            return null;

                        situation.AddParticpant(initiator);
                        return situation;
                    }
                }

                // Reached when the receiver is not selectable or has no situation, so situation is
                // still null here.
                if (situation == null)
                {
                // The household may have only one group leader. Only members that lead a group
                // block this call; a household sim who is just a participant somewhere does not.
                foreach (Sim sim in initiator.Household.Sims)
                {
                    if (sim != initiator
                        && sim != receiver)
                    {
                        GroupingSituation sit = sim.GetSituationOfType<GroupingSituation>();

                        if (sit != null
                            && sit.Leader == sim)
                        {
                            initiator.ShowTNSIfSelectable(TNSNames.GroupingAlreadyStarted, null, sim, new object[] { sim });
                            return null;
                        }
                    }
                }
            

                    // Remove other sim from grouping situation

                GroupingSituation.RemoveSimFromGroupSituation(receiver);

                // The receiver has just been removed from any earlier group with UserDirected,
                // which may score it and end that group if one member is left. The constructor
                // then makes the initiator the leader and adds both sims.
                return new GroupingSituation(initiator, receiver, askedForADate);
                }
            }
            
            // If the receiver is already a member, the existing situation is returned unchanged.
            if (!situation.IsSimInGroup(receiver))
            {
                // Adding a third sim to the initiator's date would turn it into a group, so the
                // user must confirm. Cancel returns null.
                if (!situation.ConfirmRemovingRomanticGrouping(receiver))
                        return null;

                // Remove other sim from grouping situation

                GroupingSituation.RemoveSimFromGroupSituation(receiver);

                // The receiver leaves its previous group first, so it never belongs to two
                // grouping situations at once.
                situation.AddParticpant(receiver);
            }

            return situation;
        }

        /// <summary>
        /// Only other household members count. If the actor itself leads a group, this still
        /// returns false.
        /// </summary>
        public static bool DoesGroupingSituationExistForFamily(Sim actor)
        {
            List<Sim> allSim = actor.Household.Sims;

            foreach (Sim sim in allSim)
            {
                if (sim != actor)
                {
                    GroupingSituation situation = sim.GetSituationOfType<GroupingSituation>();

                    if (situation != null
                        && situation.Leader == sim)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing unless the actor is selectable. Each follower on the actor's current lot
        /// goes through StartGroupingSituation. The first success creates or finds the actor's
        /// situation, and later followers are added to it. Followers that are rejected are skipped
        /// without a notification.
        /// </summary>
        public static void StartGroupingSitatuationWithFollowers(Sim actor, List<Sim> followers)
        {
            if (actor.IsSelectable)
            {
                Lot lot = actor.LotCurrent;

                foreach (Sim follower in followers)
                {
                    if (follower.LotCurrent == lot)
                    {
                        StartGroupingSituation(actor, follower, false);
                    }
                }
            }
        }

        public static bool ShouldSoftReject(Sim actor, Sim target)
        {
            if (GetSoftRejectReasons(actor, target) != SoftRejectReasons.None)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A Loner target gets its own message before any reason is worked out. The remaining
        /// reasons each map to one notification, and anything else, including TooManySims, uses the
        /// default.
        /// </summary>
        public static void SoftReject(Sim actor, Sim target)
        {
            if (target.HasTrait(TraitNames.Loner))
            {
                actor.ShowTNSIfSelectable(TNSNames.GroupingLonerSoftRejectTns, target, null);
            }
            else
            {
                SoftRejectReasons reason = GetSoftRejectReasons(actor, target);

                switch (reason)
                { 
                    case SoftRejectReasons.OccupationStartSoon:
                        actor.ShowTNSIfSelectable(TNSNames.GroupingSoftRejectWork, target, null);
                        return;
                    case SoftRejectReasons.EnergyTooLow:
                        actor.ShowTNSIfSelectable(TNSNames.GroupingSoftRejectEnergy, target, null);
                        return;
                    case SoftRejectReasons.PrevBadTimeOut:
                        actor.ShowTNSIfSelectable(TNSNames.GroupingBadTimeOutBefore, target, null);
                        return;
                    default:
                        actor.ShowTNSIfSelectable(TNSNames.GroupingSoftRejectDefault, target, null);
                        return;
                }
            }
        }

        /// <summary>
        /// A selectable target is never soft-rejected. Otherwise the checks run in order (work
        /// soon, low energy, full actor group, full target group for same-household pairs) and the
        /// first one found wins. For example, a target with work in 2 hours and energy at -50 gets
        /// OccupationStartSoon.
        /// </summary>
        private static SoftRejectReasons GetSoftRejectReasons(Sim actor, Sim target)
        {
            if (target.IsSelectable)
            {
                return SoftRejectReasons.None;
            }

            Occupation occupation = target.Occupation;
            if (occupation != null)
            {
                if (occupation.HoursUntilWork <= kNumHoursBeforeWorkToLeaveGroup)
                {
                    return SoftRejectReasons.OccupationStartSoon;
                }
            }

            if (target.Motives != null && target.Motives.GetValue(CommodityKind.Energy) <= kMinEnergyBeforeLeavingGroup)
            {
                return SoftRejectReasons.EnergyTooLow;
            }

            // The actor's own group is checked first. For a same-household pair the target's group
            // is checked as well, so a full group on either side blocks the request.
            GroupingSituation groupSituation = actor.GetSituationOfType<GroupingSituation>();

            if (groupSituation != null && groupSituation.MaxGroupSizedReached())
            {
                return SoftRejectReasons.TooManySims;
            }

            if (actor.Household == target.Household)
            {
                // I am part of a family group, can someone join my group

                groupSituation = target.GetSituationOfType<GroupingSituation>();

                if (groupSituation != null && groupSituation.MaxGroupSizedReached())
                {
                    return SoftRejectReasons.TooManySims;
                }
            }

            return SoftRejectReasons.None;
        }

        /// <summary>
        /// With no relationship record there is no hard rejection. Only a negative short-term
        /// context or enemy status counts.
        /// </summary>
        public static bool ShouldHardReject(Sim actor, Sim target)
        {

            // Negative Relationship

            Relationship rel = Relationship.Get(actor, target, false);
            if (rel != null)
            {
                if (rel.STC.InNegativeContext || rel.AreEnemies())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enemy status is checked before negative STC. When no relationship exists, the
        /// negative-STC message is shown. When a relationship exists but neither condition holds,
        /// nothing is shown.
        /// </summary>
        public static void HardReject(Sim actor, Sim target)
        {

            // Negative Relationship

            Relationship rel = Relationship.Get(actor, target, false);
            if (rel == null)
            {
                actor.ShowTNSIfSelectable(TNSNames.GroupingHardRejectNegativeSTC, target, null);
            }
            else
            {
                if (rel.AreEnemies())
                {
                    actor.ShowTNSIfSelectable(TNSNames.GroupingHardRejectEnemy, target, null);
                }
                else if (rel.STC.InNegativeContext)
                {
                    actor.ShowTNSIfSelectable(TNSNames.GroupingHardRejectNegativeSTC, target, null);
                }
            }
        }

        /// <summary>
        /// Returns whether a romantic STC between two sims may continue. The answer is true when
        /// either sim is not instantiated, both are NPCs, or the sims are not fellow members of the
        /// actor's plain group. In a group of two, romance quietly turns the group into a date
        /// unless a bad-date cooldown is running. In a larger group, only the STC types in
        /// kSTCConsideredTooRomantic raise a dialog, and the user's choice decides the result.
        /// </summary>
        public static bool ContinueRomanticSTC(SimDescription actor, SimDescription target, ShortTermContextTypes currentSTC)
       {
            Sim simActor = actor.CreatedSim;

            if (simActor == null) return true;

            Sim simTarget = target.CreatedSim;

            if (simTarget == null) return true;

            // Both Sims are NPCs

            if (simActor.IsNPC && simTarget.IsNPC)
            {
                return true;
            }

            GroupingSituation groupSituation = simActor.GetSituationOfType<GroupingSituation>();

            if (groupSituation != null
                && groupSituation.IsSimInGroup(simTarget)
                && groupSituation.RomanticGrouping == false)
            {
                // In a larger group, STC types outside kSTCConsideredTooRomantic run through the
                // loop without a match and reach the final return true.
                if (groupSituation.Count > 2)
                {
                    foreach (ShortTermContextTypes stcType in kSTCConsideredTooRomantic)
                    {
                        if (currentSTC == stcType)
                        {
                            // The relationship may be null, and then no cooldown check is made.
                            // For example, a bad date 4 hours ago with a 6-hour cooldown gives
                            // elapsed time 4 < 6, so the TNS is shown once and the romance is
                            // refused.
                            Relationship rel = Relationship.Get(simActor, simTarget, false);

                            // Check for Bad From A Previous Date

                            if (rel != null && SimClock.ElapsedTime(TimeUnit.Hours, rel.WhenLastHadBadDate, SimClock.CurrentTime()) < kBadDateCooldownTime)
                            {
                                groupSituation.ShowTNSForNotBeingAbleToHaveDate(simActor, simTarget);
                                return false;
                            }

                            // Accept converts the group. RomanceOccurringFor removes the other
                            // members with TooRomantic unless they have the Inappropriate trait,
                            // then marks the two sims as the date.
                            if (AcceptCancelDialog.Show(LocalizeString(actor.IsFemale, "BeingRomantic", simActor, simTarget)))
                            {
                                ShowTNSForTransitionToDate(simActor, simTarget);

                                groupSituation.RomanceOccurringFor(simActor, simTarget);

                                return true;
                            }
                            else
                            {
                                // On Cancel the "later" message goes to whichever of the two sims
                                // is selectable, with the actor checked first. Each sim is listed
                                // first in its own message.
                                if (simActor.IsSelectable)
                                {
                                    simActor.ShowTNSIfSelectable(TNSNames.GroupingLookAtRomanceLater, simActor, simTarget);
                                }
                                else if (simTarget.IsSelectable)
                                {
                                    simTarget.ShowTNSIfSelectable(TNSNames.GroupingLookAtRomanceLater, simTarget, simActor);
                                }

                                return false;
                            }
                        }
                    }
                }
                else
                {
                    // With two or fewer members there is no dialog. Only the same bad-date
                    // cooldown can block the switch to a date.
                    Relationship relat = Relationship.Get(simActor, simTarget, false);

                    // Check for Bad From A Previous Date
                    
                    if (relat != null && SimClock.ElapsedTime(TimeUnit.Hours, relat.WhenLastHadBadDate, SimClock.CurrentTime()) < kBadDateCooldownTime)
                    {
                        groupSituation.ShowTNSForNotBeingAbleToHaveDate(simActor, simTarget);
                        return false;
                    }

                    ShowTNSForTransitionToDate(simActor, simTarget);

                    // Effects and skewers are switched before SetGroupAsRomantic sets the flag.
                    // ChangeVisualEffectToRomantic replaces only existing effects, so members
                    // without an effect keep none.
                    groupSituation.ChangeEffectAndSkewerToRomanticForAllParticipants();
                    groupSituation.SetGroupAsRomantic(simActor, simTarget);
                }
            }

            return true;
        }

        /// <summary>
        /// Shows one notification at most, to simA if it is selectable and otherwise to simB. The
        /// receiving sim is always the first format argument.
        /// </summary>
        public static void ShowTNSForTransitionToDate(Sim simA, Sim simB)
        {
            if (simA.IsSelectable)
            {
                simA.ShowTNSIfSelectable(TNSNames.GroupingChangedToDate, null, null, new object[] { simA, simB });
            }
            else if (simB.IsSelectable)
            {
                simB.ShowTNSIfSelectable(TNSNames.GroupingChangedToDate, null, null, new object[] { simB, simA });
            }
        }

        /// <summary>
        /// The shown flag means that repeated refusals within the same situation produce this
        /// notification only once.
        /// </summary>
        public void ShowTNSForNotBeingAbleToHaveDate(Sim simA, Sim simB)
        {
            if (!mCantBeRomanticTNSShown)
            {
                simA.ShowTNSIfSelectable(TNSNames.DateDisabledForCooldown, null, null, new object[] { simB, simA });
                mCantBeRomanticTNSShown = true;
            }
        }

        public static void RemoveSimFromGroupSituation(Sim s)
        {

            RemoveSimFromGroupSituation(s, LeavingReasons.UserDirected);
        }

        /// <summary>
        /// Does nothing when the sim has no grouping situation. Otherwise the sim leaves, and the
        /// situation may end if one member remains.
        /// </summary>
        public static void RemoveSimFromGroupSituation(Sim s, LeavingReasons reason)
        {
            GroupingSituation situation = s.GetSituationOfType<GroupingSituation>();

            if (situation != null)
            {
                situation.LeaveGroup(s, reason);
            }
        }

        /// <summary>
        /// Checks run in order: both sims must be older than children, neither may be a pet, simB
        /// may not be an NPC ghost, no soft or hard rejection may apply, and neither sim may hold
        /// an active Proprietor role.
        /// </summary>
        public static bool CanStartGroupingSituation(Sim simA, Sim simB)
        {
            SimDescription simDescriptionB = simB.SimDescription;

            if (simA.SimDescription.ChildOrBelow || simDescriptionB.ChildOrBelow)
            {
                return false;
            }

            if (simDescriptionB.IsPet || simA.IsPet)
            {
                return false;
            }

            // Only NPC ghosts are refused; a selectable ghost may still group.
            if (simB.IsNPC && simDescriptionB.IsGhost)
            {
                return false;
            }

            // Both reject tests take simA as the actor, so they look at simB's job, energy and
            // group size and at the pair's relationship. A selectable simB is never soft-rejected.
            if (ShouldSoftReject(simA, simB) || ShouldHardReject(simA, simB))
            {
                return false;
            }

            if (simA.SimDescription.HasActiveRole && simA.SimDescription.AssignedRole.Type == Role.RoleType.Proprietor
                || simDescriptionB.HasActiveRole && simDescriptionB.AssignedRole.Type == Role.RoleType.Proprietor)
            {
                return false;
            }


            return true;
        }

        public static bool CanGoOnDate(Sim a, Sim b)
        {
            SimDescription simDescriptionA = a.SimDescription;
            SimDescription simDescriptionB = b.SimDescription;

            return CanGoOnDate(simDescriptionA, simDescriptionB);
        }

        /// <summary>
        /// Both sims must be young adults or older, or both must be teens. A teen with a young
        /// adult returns false before any random roll. After that, an Irresistible first sim wins
        /// by chance alone; otherwise a romantic long-term relationship or a romantic STC is
        /// needed.
        /// </summary>
        public static bool CanGoOnDate(SimDescription a, SimDescription b)
        {
            if(!(a.YoungAdultOrAbove && b.YoungAdultOrAbove))
            {
                if(!(a.Teen && b.Teen))
                {
                    return false;
                }
            }

            // Only a's trait is checked, so the result can depend on argument order. With the
            // default 95, about 95 in 100 calls return true here.
            if (a.TraitManager.HasElement(TraitNames.Irresistible)
                && RandomUtil.RandomChance(kIrresistibleTraitDateAcceptanceChance))
            {
                return true;
            }

            Relationship relationship = Relationship.Get(a, b, false);

            if (relationship != null)
            {
                if (relationship.AreRomantic()
                    || (relationship.STC != null && relationship.STC.IsRomantic))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks only at the short-term context. Unlike CanGoOnDate, a romantic long-term
        /// relationship alone does not count.
        /// </summary>
        public static bool IsInRomanticContext(Sim a, Sim b)
        {
            Relationship rel = Relationship.Get(a, b, false);

            if (rel != null && rel.STC != null)
            {
                if (rel.STC.IsRomantic)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When a sim on a date shows affection to someone other than its date partner, the partner
        /// leaves the date with PdaWithOther. This happens only if the partner is within
        /// kPdaVisibilityRadius, in the same room, and can see either sim. The partner is removed,
        /// not the actor.
        /// </summary>
        public static void EndDateIfPdaIsNotWithDatingSim(Sim actor, Sim target)
        {
            GroupingSituation situation = actor.GetSituationOfType<GroupingSituation>();

            if (situation == null) return;

            Sim otherSimInDate = null;

            if (situation.RomanticGrouping && situation.IsSimInDate(actor, out otherSimInDate))
            {
                if (otherSimInDate == target)
                {
                    return;
                }

                // The room test compares against the actor's room, so a partner close by but in
                // another room does not react.
                int roomID = actor.RoomId;

                foreach (Sim sim in Queries.GetObjects<Sim>(actor.Position, kPdaVisibilityRadius))
                {
                    if (sim == otherSimInDate 
                        && sim.RoomId == roomID
                        && (sim.CanSeeObject(actor) || sim.CanSeeObject(target)))
                    {
                        situation.LeaveGroup(sim, LeavingReasons.PdaWithOther);
                        break;
                    }
                }
            }
        }
        #endregion
                
        #region UI Members
        /// <summary>
        /// The invalid value means no alarm is running. StartValidationAlarm adds an alarm only
        /// when the handle is invalid, so RemoveAlarmHandle must run first whenever the alarm is
        /// restarted.
        /// </summary>
        private AlarmHandle mValidationAlarmHandle = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Zero ticks means the join notification has never been shown, and ShowJoinTns treats that
        /// as "show now".
        /// </summary>
        private DateAndTime mTimeSinceShowingLastTns = new DateAndTime(0);
        /// <summary>
        /// SetGroupAsRomantic stamps this time. ScoreDateParticipant measures the length of the
        /// date from it.
        /// </summary>
        private DateAndTime mTimeSinceRomanticGroup = new DateAndTime(0);
        #endregion

        #region Constructors

        public GroupingSituation()
        { }

        /// <summary>
        /// The romance flag is set before any member is added, so AddParticpant chooses the date
        /// effect and the date motive floors. The leader is added before the alarm and listener
        /// start, and the other sim is added last.
        /// </summary>
        public GroupingSituation(Sim leader, Sim other, bool goOnDate)
            : base(null)
        {
            mLeader = leader;

            // A date starts when one was asked for, or when the two already share a romantic STC,
            // even if no date was asked for.
            if (goOnDate || IsInRomanticContext(leader, other))
            {
                SetGroupAsRomantic(leader, other);
            }

            // The leader joins first so that, when the other sim is added, the pairwise
            // interactions and events find the leader already in mParticipants.
            AddParticpant(leader);
            StartValidationAlarm();
            StartListenToMovedEvent();

            AddParticpant(other);

            // The grouping lesson is triggered only for plain groups, not for a situation that
            // starts as a date.
            if (!RomanticGrouping)
            {
                Tutorialette.TriggerLesson(Lessons.Grouping, leader);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns null rather than an empty sequence when there are no members, and otherwise the
        /// live key collection. Code that may remove members while iterating first copies it into a
        /// list.
        /// </summary>
        public IEnumerable<Sim> Participants
        {
            get
            {
                if (mParticipants == null)
                    return null;
                else
                    return mParticipants.Keys;
            }
        }

        public int Count
        {
            get 
            {
                if (mParticipants != null)
                {
                    return mParticipants.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public Sim Leader
        {
            get { return mLeader; }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// The alarm is registered as NeverPersisted and the listener is not saved.
        /// RemoveAlarmHandle clears whatever value the field holds, so the invalid-handle guard in
        /// StartValidationAlarm lets a new alarm be added.
        /// </summary>
        public override void PostLoad()
        {
            base.PostLoad();

            RemoveAlarmHandle();
            StartValidationAlarm();
            StartListenToMovedEvent();
        }

        /// <summary>
        /// The listener is removed first, so no follow-leader work starts during teardown. Each
        /// member gets OnParticipantRemoved with CleanUp, which drops its role, effect, skewer and
        /// interactions; CheckForScoreReason then skips scoring. The map is cleared afterwards.
        /// </summary>
        protected override void CleanUp()
        {
            RemoveEventLister();

            if (mParticipants != null)
            {
                foreach (Sim sim in mParticipants.Keys)
                {
                    OnParticipantRemoved(sim, LeavingReasons.CleanUp);
                }

                mParticipants = null;
            }

            RemoveAlarmHandle();
            base.CleanUp();
        }

        /// <summary>
        /// For example, with the limit at 8, a group of 8 is full and a group of 7 is not.
        /// </summary>
        public bool MaxGroupSizedReached()
        {
            return Count >= kMaxNumberSims;
        }

        /// <summary>
        /// For example, 8 - 5 = 3 places are left.
        /// </summary>
        public int NumSpaceLeft()
        {
            return kMaxNumberSims - Count;
        }

        /// <summary>
        /// Does nothing while validation is skipped or when the sim is already a member. It does
        /// not check the size limit.
        /// </summary>
        public void AddParticpant(Sim participant)
        {
            if (mbSkipValidation)
                return;

            if (mParticipants == null)
            {
                mParticipants = new PairedListDictionary<Sim, GroupingInfo>();
            }

            if (!mParticipants.ContainsKey(participant))
            {
                VisualEffect effect = null;

                // NOTE:  Keep the order/conditionals the same as OnParticpantAdded.
                if (mLeader.IsSelectable)
                {
                    // An effect is created only under a selectable leader. Its type follows
                    // RomanticGrouping at the time of joining.
                    effect = VisualEffect.Create(RomanticGrouping ? kDateParticipantEffect : kParticpantEffect);
                }
                // The sim is recorded with the current time before OnParticpantAdded runs. That
                // code iterates mParticipants and expects the new sim to be present already.
                mParticipants.Add(participant, new GroupingInfo(effect, SimClock.CurrentTime()));

                OnParticpantAdded(participant, effect);
            }
        }

        /// <summary>
        /// Attaches a new member to the situation. It assigns the role, runs the horse hook, starts
        /// the effect, tops up motives, sends the skewer, registers pairwise ask-to-leave
        /// interactions and fires grouping events. The order of the horse hook and the effect
        /// matters, as the comment inside notes.
        /// </summary>
        private void OnParticpantAdded(Sim participant, VisualEffect effect)
        {
            // Notify participant is added to this situation.
            participant.AssignRole(this);

            // B/C TS3: OnAddedToGroupingSituation must go before the effect so that the mount so the
            // static rider cane be positioned above the horse before it is parented to the sim.
            if (GameUtils.IsInstalled(ProductVersion.EP4))
                BorrowHorseSituation.OnAddedToGroupingSituation(participant, mLeader);

            // The effect is parented to the Spine1 headline joint before it starts. It is null
            // when the leader was not selectable when the sim joined.
            if (effect != null)
            {
                participant.ParentHeadlineFx(effect, Sim.FXJoints.Spine1);
                effect.Start();
            }

            // For NPC, fill in motives

            if (mLeader != null)
            {
                // Motive topping applies to every member when the leader is not selectable.
                // Otherwise it applies only to sims outside the leader's household.
                if (!mLeader.IsSelectable || participant.Household != mLeader.Household)
                {
                    // Update NPC's Motives
                    Motives motives = participant.Motives;

                    // These four are only raised. With the default floor of 0, Hunger at -20
                    // becomes 0 and Hunger at 40 stays 40.
                    UpdateMotiveIfNecessary(motives, CommodityKind.Bladder);
                    UpdateMotiveIfNecessary(motives, CommodityKind.Hunger);
                    UpdateMotiveIfNecessary(motives, CommodityKind.Energy);
                    UpdateMotiveIfNecessary(motives, CommodityKind.Hygiene);

                    // Update Fun.  Only update fun if necessary.  Also, the set value on fun triggers an
                    // event to be sent via EventTracker.  The set value process is an expensive process
                    // because of various systems need to be updated in via this event.  Additionally,
                    // because ExcellentGroupie Buff causes Mood change, this compounds the expense.

                    float maximumMotiveValue = RomanticGrouping ? kMaxDateMotiveValue : kMaxMotiveValue;
                    // Unlike the four above, Fun is set to the floor even when it is higher. Decay
                    // is switched on for the SetValue call and then restored to its earlier state.
                    Motive funMotive = motives.GetMotive(CommodityKind.Fun);

                    if (funMotive != null)
                    {
                        bool hasDecay = funMotive.HasDecay;
                        funMotive.SetDecay(true);
                        funMotive.SetValue(participant, maximumMotiveValue, 1f);
                        funMotive.SetDecay(hasDecay);
                    }

                    // Update Social
                    motives.SetValue(CommodityKind.Social, maximumMotiveValue);

                    // Greet
                    Lot lot = mLeader.LotHome;

                    // The greeting happens only when the new member stands on the leader's home
                    // lot.
                    if (participant.LotCurrent == lot)
                    {
                        participant.GreetSimOnLot(lot);
                    }
                }
            }

            Household leaderHousehold = mLeader.Household;

            // The skewer type follows RomanticGrouping; only a selectable leader sends skewers.
            if (mLeader.IsSelectable)
            {
                 Responder.Instance.HudModel.SendSkewerNotfication(RomanticGrouping ? SkewerNotificationType.Date : SkewerNotificationType.Group, participant.ObjectId, true);
            }

            // A new definition is built for each existing member. Its name depends on whether the
            // new member is human, and it is used for both directions of the pair.
            foreach (Sim participantInGroup in mParticipants.Keys)
            {
                if (participantInGroup != participant)
                {
                    SituationSocial.Definition def = null;

                    if (participant.IsHuman)
                    {
                        def = new NotAutonomousForSelectableSims("Ask to Leave", new string[0], null, false);
                    }
                    else
                    {
                        def = new NotAutonomousForSelectableSims("Ask Pet to Leave", new string[0], null, false);
                    }

                    // Ensure that interactions don't get cached.
                    def.DisallowInteractionNameCaching = true;

                    // Each direction is registered only when that side belongs to the leader's
                    // household. OnParticipantRemoved undoes this with the same household test.
                    if (participantInGroup.Household == leaderHousehold)
                    {
                        AddSituationSpecificInteraction(participant, participantInGroup, def, null, null, null, "Sims3.Gameplay.Autonomy.RefuseEntrance+Definition");
                    }

                    if (participant.Household == leaderHousehold)
                    {
                        AddSituationSpecificInteraction(participantInGroup, participant, def, null, null, null, "Sims3.Gameplay.Autonomy.RefuseEntrance+Definition");
                    }

                    // The grouping event fires once in each direction for every existing member,
                    // and only for plain groups.
                    if (!this.RomanticGrouping)
                    {
                        // Send Event
                        EventTracker.SendEvent(EventTypeId.kGroupingWithSim, participant, participantInGroup);
                        EventTracker.SendEvent(EventTypeId.kGroupingWithSim, participantInGroup, participant);
                    }
                }
            }
        }

        /// <summary>
        /// Only raises the value, using the date floor or the group floor as RomanticGrouping
        /// decides.
        /// </summary>
        private void UpdateMotiveIfNecessary(Motives motives, CommodityKind commodity)
        {
            float max = RomanticGrouping ? kMaxDateMotiveValue : kMaxMotiveValue;

            if (motives.GetValue(commodity) < max)
            {
                motives.SetValue(commodity, max);
            }
        }

        public void LeaveGroup(Sim participant)
        {
            LeaveGroup(participant, LeavingReasons.UserDirected);
        }

        /// <summary>
        /// The exit is processed first. ExitingGroupingSituation then ends the whole situation if
        /// one member or none remains.
        /// </summary>
        public void LeaveGroup(Sim participant, LeavingReasons reason)
        {
            ParticpantExited(participant, reason);
            ExitingGroupingSituation();
        }

        /// <summary>
        /// SimDestoyed makes CheckForScoreReason skip scoring, so a deleted sim produces no
        /// notification or relationship change.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            ParticpantExited(participant, LeavingReasons.SimDestoyed);
            ExitingGroupingSituation();
        }

        /// <summary>
        /// A leaving leader goes through RemoveAndReplaceLeader. For other members of a date with
        /// more than two sims, a departing dating sim first takes everyone except its partner out
        /// with Disband. For example, with A and B dating plus C and D, A leaving removes C and D,
        /// then A, and leaves B alone for ExitingGroupingSituation to end the situation.
        /// </summary>
        private void ParticpantExited(Sim participant, LeavingReasons reason)
        {
            if (participant == mLeader)
            {
                RemoveAndReplaceLeader(reason);
            }
            else
            {
                if (RomanticGrouping)
                {
                    if (Count > 2)
                    {
                        Sim simInDate = null;
                        List<Sim> participantsToRemove = new List<Sim>();

                        // The others are collected first and removed afterwards, because
                        // RemoveFromParticipantList changes the map being iterated.
                        if (IsSimInDate(participant, out simInDate))
                        {
                            foreach (Sim simLeftInGroup in mParticipants.Keys)
                            {
                                if (simLeftInGroup != simInDate && simLeftInGroup != participant)
                                {
                                    participantsToRemove.Add(simLeftInGroup);
                                }   
                            }

                            foreach (Sim simLeftInGroup in participantsToRemove)
                            {
                                RemoveFromParticipantList(simLeftInGroup, LeavingReasons.Disband);
                            }
                        }
                    }
                }

                RemoveFromParticipantList(participant, reason);
            }
        }

        /// <summary>
        /// Runs while the sim is still in mParticipants, because RemoveFromParticipantList removes
        /// it afterwards. That keeps its effect record, StartTime and place in Count available to
        /// scoring. The skewer is always cleared with the Group type, even on a date.
        /// </summary>
        private void OnParticipantRemoved(Sim participant, LeavingReasons reason)
        {
            participant.RemoveRole(this);

            if (GameUtils.IsInstalled(ProductVersion.EP4))
                BorrowHorseSituation.OnRemovedFromGroupingSituation(participant, mLeader);

            StopEffectForParticipant(participant);

            // During leader replacement mLeader is still the departing leader at this point, so
            // its selectability decides.
            if (mLeader.IsSelectable)
            {
                Responder.Instance.HudModel.SendSkewerNotfication(SkewerNotificationType.Group, participant.ObjectId, false);
            }

            if (RomanticGrouping)
            {
                ScoreDateParticipant(participant, reason, true);
            }
            else
            {
                ScoreNPCParticipant(participant, reason, true);
            }

            // Uses the same household test as OnParticpantAdded. Participants still contains the
            // leaver itself at this point.
            if (Participants != null)
            {
                if (participant.Household == mLeader.Household)
                {
                    foreach (Sim q in Participants)
                    {
                        participant.RemoveSituationSpecificInteractions(q);
                    }
                }
                else
                {
                    foreach (Sim q in Participants)
                    {
                        q.RemoveSituationSpecificInteractions(participant);
                    }
                }
            }
        }
        
        /// <summary>
        /// Removal side effects run even when the sim is not in the map; in that case false is
        /// returned. Removing the last entry sets the map back to null.
        /// </summary>
        private bool RemoveFromParticipantList(Sim participant, LeavingReasons reason)
        {
            OnParticipantRemoved(participant, reason);

            if (mParticipants != null && mParticipants.Remove(participant))
            {
                if (mParticipants.Count == 0)
                    mParticipants = null;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Registers at most once, and only for a selectable leader, with the leader as the sim the
        /// event is tracked for.
        /// </summary>
        public void StartListenToMovedEvent()
        {
            if (mSimMovedToLotEventListener == null
                && mLeader.IsSelectable)
            {
                mSimMovedToLotEventListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, OnSimMovedToLot, mLeader);
            }
        }

        private void RemoveEventLister()
        {
            if (mSimMovedToLotEventListener != null)
            {
                EventTracker.RemoveListener(mSimMovedToLotEventListener);
                mSimMovedToLotEventListener = null;
            }
        }

        /// <summary>
        /// Always asks to keep listening. If all participants share one boat, nothing happens. If
        /// the moving sim sits in a boat, participants aboard leave the group. Otherwise every
        /// non-leader whose current interaction does not target the leader's target lot is pushed
        /// to follow the leader.
        /// </summary>
        public ListenerAction OnSimMovedToLot(Event e)
        {
            if (e.Id == EventTypeId.kEventSimMovedToLot)
            {
                // Called before the null check on Participants, so it must handle a null sequence.
                if (Boat.AreSimsUsingTheSameBoat(Participants))
                {
                    // Do nothing.  All sims are using the boat.
                    return ListenerAction.Keep;
                }

                if (Participants != null)
                {
                    Sim actor = e.Actor as Sim;
                    if (actor != null)
                    {
                        // Only the sim that raised the event is checked for a boat posture, and
                        // only that boat's occupants leave.
                        SittingInBoat boatPosture = actor.Posture as SittingInBoat;

                        if (boatPosture != null)
                        {
                            Boat boat = boatPosture.Container as Boat;

                            if (boat != null)
                            {
                                foreach (Sim occupant in boat.Occupants)
                                {
                                    if (mParticipants.Keys.Contains(occupant))
                                    {
                                        LeaveGroup(occupant);
                                    }
                                }

                                return ListenerAction.Keep;
                            }
                        }
                    }

                    // This stays null while the leader has no interaction. Then every participant
                    // with a target lot differs from it and is pushed to follow.
                    Lot leaderLot = null;
                    InteractionInstance leaderInteraction = mLeader.CurrentInteraction;
                    if (leaderInteraction != null)
                    {
                        leaderLot = leaderInteraction.GetTargetLot();
                    }
                   
                    foreach (Sim participant in Participants)
                    {
                        if (participant != Leader)
                        {
                            InteractionInstance interaction = participant.CurrentInteraction;

                            // An idle participant, with no current interaction, is always pushed
                            // to follow.
                            if (interaction == null
                                || interaction.GetTargetLot() != leaderLot)
                            {
                                if (!participant.InteractionQueue.HasInteractionOfType(FollowLeader.Singleton))
                                {
                                    // The leader is the target and the participant the actor, at
                                    // non-critical NPC priority. The queue check stops duplicate
                                    // follow interactions from piling up across repeated events.
                                    ForceSituationSpecificInteraction(Leader, participant, FollowLeader.Singleton, null, null, null, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior));
                                }
                            }

                        }
                    }
                }
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Alarm callback. It first ends the situation if at most one member is left, then gathers
        /// leavers from a snapshot and removes them afterwards, so every decision uses the same
        /// starting membership. Per sim the order is: loner limit, groupie note, then for NPCs only
        /// work, energy and mood, then member conflict for non-leaders.
        /// </summary>
        private void ValidateGroupCallback()
        {
            if (mbSkipValidation)
                return;

            if (ExitingGroupingSituation())
                return;

            // Leavers are gathered here instead of being removed during the scan, because removal
            // changes mParticipants.
            PairedListDictionary<Sim, LeavingReasons> sims = new PairedListDictionary<Sim, LeavingReasons>();
            List<Sim> check = new List<Sim>(Participants);

            int numPart = check.Count;

            foreach (Sim participant in check)
            {
                // The count comes from the snapshot, so a Loner leaves even if others are also
                // leaving in this pass.
                if (participant.HasTrait(TraitNames.Loner) && numPart > kNumSimBeforeLonerQuits)
                {
                    sims.Add(participant, LeavingReasons.TooManyPeople);
                    continue;
                }

                // Runs only for sims that reach this point, so a Loner removed just above is never
                // recorded as the groupie.
                if (mExcellentGroupieId == 0 && participant.HasTrait(TraitNames.ExcellentGroupie))
                {
                    mExcellentGroupieId = participant.SimDescription.SimDescriptionId;
                }

                if (participant.IsNPC)
                {
                    Occupation occupation = participant.Occupation;

                    // Party animals and sims with the Blizzard buff ignore the work check.
                    if (occupation != null
                        && !participant.HasTrait(TraitNames.PartyAnimal)
                        && !participant.BuffManager.HasElement(BuffNames.Blizzard))
                    {
                        if (occupation.HoursUntilWork <= kNumHoursBeforeWorkToLeaveGroup)
                        {
                            sims.Add(participant, LeavingReasons.Work);
                            continue;
                        }
                    }

                    VisitSituation visitSit = VisitSituation.FindVisitSituationInvolvingGuest(participant);
                    Motives motives = participant.Motives;

                    // Guests allowed to stay over are not sent away for low energy.
                    if (visitSit == null || visitSit.AllowedToStayOver == false)
                    {
                        if (motives != null
                            && motives.GetValue(CommodityKind.Energy) <= kMinEnergyBeforeLeavingGroup)
                        {
                            sims.Add(participant, LeavingReasons.Energy);
                            continue;
                        }
                    }

                    // The date mood threshold applies only to members of the dating pair; the
                    // others in a romantic group use the group threshold.
                    bool isDate = false;
                    if (RomanticGrouping)
                    {
                        Sim simInDate = null;
                        isDate = IsSimInDate(participant, out simInDate);
                        
                    }

                    float minMoodValue = isDate ? kMinDateMoodLevelForUnHappyExit : kMinMoodLevelForUnHappyExit;
                    if (participant.MoodManager.MoodValue  <= minMoodValue)
                    {
                        sims.Add(participant, LeavingReasons.Mood);
                        continue;
                    }
                }

                // Check if the participant has short term commodities with 
                // the other participant/sims

                if (participant != mLeader)
                {
                    // Starting to check for bad references to the other participant/sims

                    LeavingReasons reasonToLeave = LeavingReasons.CleanUp;

                    // Sims already marked to leave are skipped, so a leaver cannot also cause
                    // conflict exits for others. CleanUp acts as the "no conflict" value, and the
                    // first conflicting relationship ends the scan.
                    foreach (Sim participant2 in check)
                    {
                        if (participant != participant2
                            && (!sims.ContainsKey(participant2)))
                        {
                            if (participant2.HasBeenDestroyed)
                            {
                                // Sim has been destoyed.. so we do nothing.
                                // Don't remove/throw off other participants during a clean up process
                                continue;
                            }

                            Relationship relationship = Relationship.Get(participant, participant2, false);
                            
                            if (relationship != null)
                            {
                                // check for valid short term negative  context

                                foreach (CommodityTypes quitType in kShortTermCommoditiesToExit)
                                {
                                    // Only the current commodity is compared, so a relationship
                                    // that has moved past an exit commodity no longer counts.
                                    if (relationship.STC.CurrentCommodity == quitType)
                                    {
                                        reasonToLeave = LeavingReasons.MemberConflict;
                                        break;
                                    }
                                }

                                if (reasonToLeave != LeavingReasons.CleanUp)
                                {
                                    sims.Add(participant, reasonToLeave);
                                    break;
                                }
                            }
                        }
                    }// Each participant check
                }
            }

            // Removal stops once the map is gone. ExitingGroupingSituation then ends the situation
            // if exactly one member remains.
            foreach (KeyValuePair<Sim, LeavingReasons> removeThisParticipant in sims)
            {
                ParticpantExited(removeThisParticipant.Key, removeThisParticipant.Value);

                if (mParticipants == null)
                {
                    // we have remove all the participants...
                    break;
                }
            }

            ExitingGroupingSituation();
        }

        private void RemoveAlarmHandle()
        {
            if (mValidationAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mValidationAlarmHandle);
                mValidationAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Adds the alarm only when none is running. The first check fires after
        /// kMinutesBetweenChecks and then repeats; the alarm is not saved and is owned by the
        /// leader.
        /// </summary>
        private void StartValidationAlarm()
        {
            if (mValidationAlarmHandle == AlarmHandle.kInvalidHandle)
            {
                mValidationAlarmHandle = AlarmManager.AddAlarmRepeating(kMinutesBetweenChecks, TimeUnit.Minutes, ValidateGroupCallback, (float)kMinutesBetweenChecks, TimeUnit.Minutes, "Grouping Situation Validation", AlarmType.NeverPersisted, mLeader);
            }
        }

        /// <summary>
        /// The household is read before the removal, because mLeader still points at the old leader
        /// until it is replaced. If at most one member remains, the situation ends. If no other
        /// household member remains, it ends even with several NPCs still present. Otherwise a
        /// random household member becomes leader, and the alarm and listener are rebuilt for that
        /// sim. Returns true only when a new leader was chosen.
        /// </summary>
        private bool RemoveAndReplaceLeader(LeavingReasons reason)
        {
            // Remember the leader's household.
            Household leaderHousehold = mLeader.Household;

            RemoveFromParticipantList(mLeader, reason);

            if (ExitingGroupingSituation())
            {
                return false;
            }

            // Get all of the remaining members in this group's household.
            List<Sim> remainingHouseholdSims = new List<Sim>();
            // mParticipants is known to be non-null here, because ExitingGroupingSituation
            // returned false.
            foreach (Sim s in mParticipants.Keys)
            {
                if (leaderHousehold == s.Household)
                {
                    remainingHouseholdSims.Add(s);
                }
            }

            // If there aren't any more members in this group's household left, end it.
            if (remainingHouseholdSims.Count == 0)
            {
                Exit();
                return false;
            }

            // The choice is random, so any remaining household member may become leader, including
            // one who just joined.
            mLeader = RandomUtil.GetRandomObjectFromList<Sim>(remainingHouseholdSims);
            RemoveAlarmHandle();
            StartValidationAlarm();
            RemoveEventLister();
            StartListenToMovedEvent();

            return true;
        }

        /// <summary>
        /// Ends the situation when there are no members or just one, and reports whether it did.
        /// </summary>
        private bool ExitingGroupingSituation()
        {
            if (mParticipants == null || mParticipants.Count == 1)
            {
                Exit();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The effect is stopped, disposed and cleared, so later calls for the same sim do nothing.
        /// </summary>
        private void StopEffectForParticipant(Sim participant)
        {
            GroupingInfo info = null;
            if (mParticipants != null && mParticipants.TryGetValue(participant, out info) && info.Effect != null)
            {
                info.Effect.Stop();
                info.Effect.Dispose();
                info.Effect = null;
                mParticipants[participant] = info;
            }
        }

        /// <summary>
        /// For example, with no groupie and not on a date: Fun at -60 against -50 gives Unhappy;
        /// otherwise mood -30 gives Unhappy, mood 55 gives Happy, and mood 10 gives Neutral. A sim
        /// without motives skips the motive test and is judged on mood alone.
        /// </summary>
        private HappinessLevel GetLeavingHappiness(Sim participant, bool isDate)
        {
            Motives motives = participant.Motives;
            if (motives != null)
            {
                float maxMotiveForUnhappyExit;

                if (isDate)
                {
                    maxMotiveForUnhappyExit = kMaxDateMotiveForUnhappyExit;
                }
                else
                {
                    maxMotiveForUnhappyExit = kMaxMotiveForUnhappyExit;
                }

                // The motive modifier also applies on dates, while the mood modifiers further down
                // apply only to plain groups.
                if (mExcellentGroupieId != 0)
                {
                    maxMotiveForUnhappyExit += TraitTuning.ExcellentGroupieMaxMotiveForUnhappyExitModifier;
                }

                // these are the only motives that will result in a unhappy leave
                // fun, social, social/hunger

                if (motives.GetValue(CommodityKind.Fun) <= maxMotiveForUnhappyExit ||
                    motives.GetValue(CommodityKind.Social) <= maxMotiveForUnhappyExit ||
                    motives.GetValue(CommodityKind.Hunger) <= maxMotiveForUnhappyExit)
                {
                    return HappinessLevel.Unhappy;
                }
            }

            // The integer mood is compared against float thresholds, so -30 equals the default -30
            // and counts as unhappy.
            float minMoodLevelForUnHappyExit = isDate ? kMinDateMoodLevelForUnHappyExit : kMinMoodLevelForUnHappyExit;
            float minMoodLevelForHappyExit = isDate ? kMinDateMoodLevelForHappyExit : kkMinMoodLevelForHappyExit;

            if (!isDate && mExcellentGroupieId != 0)
            {
                minMoodLevelForUnHappyExit += TraitTuning.ExcellentGroupieMinMoodForUnhappyExitModifier;
                minMoodLevelForHappyExit += TraitTuning.ExcellentGroupieMinMoodForHappyExitModifier;
            }

            int moodLevel = participant.MoodManager.MoodValue;
            if (moodLevel <= minMoodLevelForUnHappyExit)
            {
                return HappinessLevel.Unhappy;
            }
            else if (moodLevel >= minMoodLevelForHappyExit)
            {
                return HappinessLevel.Happy;
            }

            return HappinessLevel.Neutral;
        }

        /// <summary>
        /// UnSet returns an empty string, and the callers show no notification for it.
        /// </summary>
        private string GetLeavingHappinessText(bool isFemale, HappinessLevel level)
        {
            switch (level)
            {
                case HappinessLevel.Unhappy:
                    return LocalizeString(isFemale, "UnhappyExit");
                case HappinessLevel.Neutral:
                    return LocalizeString(isFemale, "NeutralExit");
                case HappinessLevel.Happy:
                    return LocalizeString(isFemale, "HappyExit");
                default:
                    return string.Empty;
            }
        }

        private string GetDateLeavingHappinessText(bool isFemale, HappinessLevel level)
        {
            switch (level)
            {
                case HappinessLevel.Unhappy:
                    return LocalizeString(isFemale, "UnhappyDateExit");
                case HappinessLevel.Neutral:
                    return LocalizeString(isFemale, "NeutralDateExit");
                case HappinessLevel.Happy:
                    return LocalizeString(isFemale, "HappyDateExit");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The first result creates the map. A later result for the same sim replaces its earlier
        /// level.
        /// </summary>
        private void StoreNPCGroupResult(Sim participant, HappinessLevel level)
        {
            if (mNPCLeavingResult == null)
            {
                mNPCLeavingResult = new PairedListDictionary<ulong, HappinessLevel>();
                mNPCLeavingResult.Add(participant.SimDescription.SimDescriptionId, level);
            }
            else
            {
                ulong simID = participant.SimDescription.SimDescriptionId;
                if (mNPCLeavingResult.ContainsKey(simID))
                {
                    mNPCLeavingResult[simID] = level;
                }
                else
                {
                    mNPCLeavingResult.Add(simID, level);
                }
            }
        }

        /// <summary>
        /// All stored levels must agree to count; any disagreement means Neutral, and then nothing
        /// is shown. For example, {Happy, Happy} gives Happy, and {Happy, Unhappy} gives Neutral.
        /// The map is cleared in every case that had results.
        /// </summary>
        private void ShowNPCGroupResult(IEnumerable<Sim> participantsLeft)
        {
            if (mNPCLeavingResult == null)
            {
                return;
            }

            HappinessLevel level = HappinessLevel.UnSet;

            foreach (HappinessLevel checkLevel in mNPCLeavingResult.Values)
            {

                // level is unset, first time checking, so set level
                if (level == HappinessLevel.UnSet)
                {
                    level = checkLevel;
                }
                else
                {
                    // level does not match to what we have stored.  So it is neutral,
                    // no need to check any further and display will just be a Neutral display

                    if (level != checkLevel)
                    {
                        level = HappinessLevel.Neutral;
                        break;
                    }
                }
            }

            // Clear out the dictionary.
            mNPCLeavingResult = null;

            // A uniform Neutral result also returns here, so only all-Happy or all-Unhappy results
            // produce text or buffs.
            if (level == HappinessLevel.Neutral)
            {
                return;
            }

            string notification = null;
            BuffNames buff = BuffNames.Undefined;
            bool excellentGroupieAdsFired = false;
            // The groupie is looked up by id and may be null if its description no longer exists;
            // then no appended text is added.
            SimDescription excellentGroupie = (mExcellentGroupieId != 0) ? SimDescription.Find(mExcellentGroupieId) : null;

            if (level == HappinessLevel.Unhappy)
            {
                notification = LocalizeString(mLeader.IsFemale, "GroupEpicFail");
                if (excellentGroupie != null)
                {
                    notification += LocalizeString(mLeader.IsFemale, "GroupEpicFailAppend", excellentGroupie);
                }
                buff = BuffNames.BadTimeOut;
            }
            else if (level == HappinessLevel.Happy)
            {
                notification = LocalizeString(mLeader.IsFemale, "GroupEpicSuccess");
                if (excellentGroupie != null)
                {
                    notification += LocalizeString(mLeader.IsFemale, "GroupEpicSuccessAppend", excellentGroupie);
                }
                buff = BuffNames.GreatTimeOut;
                excellentGroupieAdsFired = true;
            }
            else
            {
                notification = LocalizeString(mLeader.IsFemale, "GroupNeutralEnd");
                if (excellentGroupie != null)
                {
                    notification += LocalizeString(mLeader.IsFemale, "GroupNeutralEndAppend", excellentGroupie);
                }
            }

            // Show notification

            if (!string.IsNullOrEmpty(notification) && mLeader.IsSelectable)
            {
                StyledNotification.Format format = new StyledNotification.Format(notification, StyledNotification.NotificationStyle.kGameMessageNegative);
                StyledNotification.Show(format, "w_form_a_group");

                //add buff to the household participants
                foreach (Sim participant in participantsLeft)
                {
                    // Buffs and the great-grouping event are given only when a notification was
                    // shown to a selectable leader, and only to selectable sims in the list.
                    if (participant.IsSelectable)
                    {
                        participant.BuffManager.AddElement(buff, Origin.FromGroup);

                        if (excellentGroupieAdsFired)
                        {
                            EventTracker.SendEvent(EventTypeId.kHaveGreatGrouping, participant);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for Neutral. The notification needs showTNS and a selectable leader. Buffs
        /// are given to selectable sims in the list either way, even when no notification appears.
        /// </summary>
        private void ShowDateGroupResult(IEnumerable<Sim> participantsLeft, HappinessLevel overallLevel, bool showTNS)
        {
            if (overallLevel == HappinessLevel.Neutral)
            {
                return;
            }

            string notification = null;
            BuffNames buff = BuffNames.Undefined;

            if (overallLevel == HappinessLevel.Unhappy)
            {
                notification = LocalizeString(mLeader.IsFemale, "DateEpicFail");
                buff = BuffNames.BadDate;
            }
            else if (overallLevel == HappinessLevel.Happy)
            {
                notification = LocalizeString(mLeader.IsFemale, "DateEpicSuccess");
                buff = BuffNames.GreatDate;
            }

            // Show notification

            if (!string.IsNullOrEmpty(notification) && mLeader.IsSelectable)
            {
                if(showTNS)
                {
                    StyledNotification.Format format = new StyledNotification.Format(notification, StyledNotification.NotificationStyle.kGameMessageNegative);
                    StyledNotification.Show(format, (overallLevel == HappinessLevel.Happy) ? "w_have_great_date" : "w_have_bad_date");
                }
            }

            //add buff to the household participants
            foreach (Sim participant in participantsLeft)
            {
                if (participant.IsSelectable)
                {
                    participant.BuffManager.AddElement(buff, Origin.FromDate);
                }
            }
        }

        /// <summary>
        /// CleanUp and SimDestoyed never score. For a selectable leaver, UserDirected and a
        /// leader's own Disband also skip scoring. NPCs are scored for every other reason.
        /// </summary>
        private bool CheckForScoreReason(LeavingReasons reason, Sim participant)
        {
            if (reason == LeavingReasons.CleanUp)
            {
                return false;
            }
            if (reason == LeavingReasons.SimDestoyed)
            {
                return false;
            }
            else if (participant.IsSelectable)
            {
                if (reason == LeavingReasons.UserDirected)
                {
                    return false;
                }
                if (reason == LeavingReasons.Disband
                    && participant == mLeader)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Scores a member leaving a plain group. Nothing happens unless the leader is selectable.
        /// The level from GetLeavingHappiness is then replaced for some reasons: Mood is always
        /// Unhappy, and UserDirected is Happy unless the sim left early. Reasons without a case,
        /// such as AskToStayOver or PdaWithOther, show no text but still store a result and change
        /// liking.
        /// </summary>
        private void ScoreNPCParticipant(Sim participant, LeavingReasons reason, bool showGroupResult)
        {
            if (!CheckForScoreReason(reason, participant))
            {
                return;
            }

            if (mLeader != null && mLeader.IsSelectable)
            {
                string notification = null;
                string notification2 = null;
                HappinessLevel level = GetLeavingHappiness(participant, false);

                switch (reason)
                {
                    case LeavingReasons.Disband:
                    case LeavingReasons.AskToLeave:
                        notification = GetLeavingHappinessText(participant.IsFemale, level);
                        break;

                    case LeavingReasons.SimDestoyed:
                        level = HappinessLevel.Neutral;
                        break;

                    // For example, leaving after 30 minutes with a 45-minute minimum gives Unhappy
                    // and wraps the happy text inside "LeftEarly"; after 60 minutes the plain
                    // happy text is shown.
                    case LeavingReasons.UserDirected:
                        level = HappinessLevel.Happy;
                        notification2 = GetLeavingHappinessText(participant.IsFemale, level);

                        GroupingInfo groupInfo = null;

                        if (mParticipants != null
                            && mParticipants.TryGetValue(participant, out groupInfo))
                        {
                            float timeInSituation = SimClock.ElapsedTime(TimeUnit.Minutes, groupInfo.StartTime);

                            if (timeInSituation < kMinMustRemainInGroup)
                            {
                                level = HappinessLevel.Unhappy;
                                notification = LocalizeString(participant.IsFemale, "LeftEarly", notification2);
                            }
                            else
                            {
                                notification = notification2;
                            }
                        }

                        break;

                    case LeavingReasons.Mood:
                        level = HappinessLevel.Unhappy;
                        notification = GetLeavingHappinessText(participant.IsFemale, level);
                        break;

                    // Work, Energy, TooRomantic, TooManyPeople and MemberConflict each wrap the
                    // computed happiness text in a reason-specific string.
                    case LeavingReasons.Work:
                        notification2 = GetLeavingHappinessText(participant.IsFemale, level);
                        notification = LocalizeString(participant.IsFemale, "AlmostWorkTime", notification2);
                        break;

                    case LeavingReasons.Energy:
                        notification2 = GetLeavingHappinessText(participant.IsFemale, level);
                        notification = LocalizeString(participant.IsFemale, "TooTired", notification2);
                        break;

                    case LeavingReasons.TooRomantic:
                        notification2 = GetLeavingHappinessText(participant.IsFemale, level);
                        notification = LocalizeString(participant.IsFemale, "GroupTurnedRomantic", notification2);
                        break;

                    case LeavingReasons.TooManyPeople:
                        notification2 = GetLeavingHappinessText(participant.IsFemale, level);
                        notification = LocalizeString(participant.IsFemale, "LeavingTooManyPeople", notification2);
                        break;

                    case LeavingReasons.MemberConflict:
                        notification2 = GetLeavingHappinessText(participant.IsFemale, level);
                        notification = LocalizeString(participant.IsFemale, "MemberConflict", notification2);
                        break;
                }

                if (!string.IsNullOrEmpty(notification))
                {
                    // NOTE:  We get participant.ObjectId as the subject of the notification.
                    mLeader.ShowTNSIfSelectable(notification, StyledNotification.NotificationStyle.kSimTalking, participant.ObjectId);
                }

                // Only NPC leavers store a result, change liking and may be sent home; a
                // selectable leaver gets only the notification.
                if (participant.IsNPC)
                {
                    StoreNPCGroupResult(participant, level);

                    // Don't do anything if the participant has no LTR effects.

                    float ltrLossOrGain = 0;
                    if (level == HappinessLevel.Unhappy)
                    {
                        ltrLossOrGain = kLTRLoss;
                    }
                    else if (level == HappinessLevel.Happy)
                    {
                        ltrLossOrGain = kLTRGain;
                    }

                    if (ltrLossOrGain != 0)
                    {
                        bool notify = false;
                        // The snapshot still contains the leaver, which the loop skips. A
                        // relationship is created when none exists.
                        List<Sim> sims = new List<Sim>(mParticipants.Keys);
                        foreach (Sim sim in sims)
                        {
                            if (sim != participant)
                            {
                                if (sim.IsSelectable)
                                {
                                    Relationship relationship = Relationship.Get(sim, participant, true);

                                    relationship.LTR.UpdateLiking(ltrLossOrGain);
                                }
                                else
                                {
                                    notify = true;
                                }
                            }
                        }

                        // The combined result is shown only when no non-selectable member other
                        // than the leaver remains, and only for a non-neutral exit, because this
                        // block runs only when the liking change is not zero.
                        if (!notify)
                        {
                            if (showGroupResult)
                            {
                                ShowNPCGroupResult(sims);
                            }
                        }
                    }
                    // The leaver's queue is cleared and it is sent home unless it is a guest
                    // allowed to stay over.
                    switch (reason)
                    {
                        case LeavingReasons.Mood:
                        case LeavingReasons.Work:
                        case LeavingReasons.Energy:
                        case LeavingReasons.MemberConflict:
                        case LeavingReasons.TooRomantic:
                        case LeavingReasons.TooManyPeople:
                            VisitSituation visitSit = VisitSituation.FindVisitSituationInvolvingGuest(participant);

                            if (visitSit == null
                                || visitSit.AllowedToStayOver == false)
                            {
                                participant.InteractionQueue.CancelAllInteractions();
                                Sim.MakeSimGoHome(participant, false);
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Scores a member leaving a date situation. For a dating sim, a date shorter than
        /// kMinimumTimeForSuccessfulDate lowers the level one step, and dateHadMinimumTime records
        /// that shortness. More than two members caps Happy at Neutral. For example, a 2-hour date
        /// with mood 60 goes Happy, then Neutral. Members outside the pair get only text and a
        /// possible cooldown.
        /// </summary>
        private void ScoreDateParticipant(Sim participant, LeavingReasons reason, bool showGroupResult)
        {
            if (!CheckForScoreReason(reason, participant))
            {
                return;
            }

            bool dateHadMinimumTime = false;

            if (mLeader != null && mLeader.IsSelectable)
            {
                string notification = null;
                string notification2 = null;
                Sim simDatingWith = null;

                bool isDate = IsSimInDate(participant, out simDatingWith);
                HappinessLevel level = GetLeavingHappiness(participant, isDate);

                // Non-dating members skip the time and crowd adjustments and keep their
                // GetLeavingHappiness level.
                if (isDate)
                {
                    float timeSinceRomanticGrouping = SimClock.ElapsedTime(TimeUnit.Hours, mTimeSinceRomanticGroup);

                    // Neutral becomes Unhappy and Happy becomes Neutral; Unhappy stays Unhappy.
                    if (timeSinceRomanticGrouping < kMinimumTimeForSuccessfulDate)
                    {
                        dateHadMinimumTime = true;

                        switch (level)
                        {
                            case HappinessLevel.Neutral:
                                level = HappinessLevel.Unhappy;
                                break;
                            case HappinessLevel.Happy:
                                level = HappinessLevel.Neutral;
                                break;
                        }
                    }

                    // This cap runs after the time adjustment, so a short date in a crowded group
                    // can only end Neutral or Unhappy.
                    if (Count > 2 && level == HappinessLevel.Happy)
                    {
                        level = HappinessLevel.Neutral;
                    }
                }

                switch (reason)
                {
                    case LeavingReasons.SimDestoyed:
                        level = HappinessLevel.Neutral;
                        break;

                    case LeavingReasons.AskToStayOver:
                        if (isDate)
                        {
                            level = HappinessLevel.Happy;
                            notification = GetDateLeavingHappinessText(participant.IsFemale, level);
                        }
                        else
                        {
                            notification = GetLeavingHappinessText(participant.IsFemale, level);
                        }
                        break;

                    // Public affection with someone else always makes the dating sim's exit
                    // Unhappy.
                    case LeavingReasons.PdaWithOther:
                        if (isDate)
                        {
                            level = HappinessLevel.Unhappy;
                            notification = GetDateLeavingHappinessText(participant.IsFemale, level);
                        }
                        else
                        {
                            notification = GetLeavingHappinessText(participant.IsFemale, level);
                        }
                        break;

                    // On a short date, the early-leave texts replace the normal ones and a Happy
                    // level shows nothing. An unhappy teen gets "LeftDateEarly" with an empty
                    // insert. Non-dating members follow the same 45-minute rule as plain groups,
                    // but without the "LeftEarly" wrapper.
                    case LeavingReasons.Disband:
                    case LeavingReasons.UserDirected:
                    case LeavingReasons.AskToLeave:

                        GroupingInfo groupInfo = null;
                        if (isDate)
                        {
                            if (dateHadMinimumTime)
                            {
                                switch (level)
                                {
                                    case HappinessLevel.Happy:
                                        break;
                                    case HappinessLevel.Neutral:
                                        notification = LocalizeString(participant.IsFemale, "LeftDateEarlyNeutral");
                                        break;
                                    case HappinessLevel.Unhappy:
                                        if (participant.SimDescription.Teen == true)
                                        {
                                            notification = LocalizeString(participant.IsFemale, "LeftDateEarly", "");
                                        }
                                        else
                                        {
                                            notification = LocalizeString(participant.IsFemale, "LeftDateEarlyUnhappy");
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                notification = GetDateLeavingHappinessText(participant.IsFemale, level);
                            }
                        }
                        else
                        {
                            // A member missing from the map gets no text and keeps its computed
                            // level.
                            if (mParticipants != null
                                && mParticipants.TryGetValue(participant, out groupInfo))
                            {
                                float timeInSituation = SimClock.ElapsedTime(TimeUnit.Minutes, groupInfo.StartTime);

                                if (timeInSituation < kMinMustRemainInGroup)
                                {
                                    level = HappinessLevel.Unhappy;
                                }

                                notification2 = GetLeavingHappinessText(participant.IsFemale, level);
                                notification = notification2;
                            }
                        }
                        break;

                    case LeavingReasons.Mood:
                        level = HappinessLevel.Unhappy;
                        if (isDate)
                        {
                            notification = GetDateLeavingHappinessText(participant.IsFemale, level);
                        }
                        else
                        {
                            notification = GetLeavingHappinessText(participant.IsFemale, level);
                        }
                        break;

                    case LeavingReasons.Work:
                        notification2 = isDate ? GetDateLeavingHappinessText(participant.IsFemale, level) :
                            GetLeavingHappinessText(participant.IsFemale, level);
                        // The blank lines separate the reason text from the happiness text
                        // inserted into it.
                        notification = LocalizeString(participant.IsFemale, "AlmostWorkTime", "\n\n" + notification2);
                        break;

                    case LeavingReasons.Energy:
                        notification2 = isDate ? GetDateLeavingHappinessText(participant.IsFemale, level) :
                            GetLeavingHappinessText(participant.IsFemale, level);
                        notification = LocalizeString(participant.IsFemale, "TooTired", "\n\n" + notification2);
                        break;

                    case LeavingReasons.TooRomantic:
                        notification2 = isDate ? GetDateLeavingHappinessText(participant.IsFemale, level) :
                            GetLeavingHappinessText(participant.IsFemale, level);
                        notification = LocalizeString(participant.IsFemale, "GroupTurnedRomantic", "\n\n" + notification2);
                        break;

                    case LeavingReasons.TooManyPeople:
                        notification2 = isDate ? GetDateLeavingHappinessText(participant.IsFemale, level) :
                            GetLeavingHappinessText(participant.IsFemale, level);
                        notification = LocalizeString(participant.IsFemale, "LeavingTooManyPeople", "\n\n" + notification2);
                        break;

                    case LeavingReasons.MemberConflict:
                        notification2 = isDate ? GetDateLeavingHappinessText(participant.IsFemale, level) :
                            GetLeavingHappinessText(participant.IsFemale, level);
                        notification = LocalizeString(participant.IsFemale, isDate ? "DateMemberConflict" : "MemberConflict", "\n\n" + notification2);
                        break;
                }

                // AskToStayOver never shows this per-leaver notification; only the combined result
                // further down may appear.
                if (!string.IsNullOrEmpty(notification) && reason != LeavingReasons.AskToStayOver)
                {
                    // NOTE:  We get participant.ObjectId as the subject of the notification.
                    mLeader.ShowTNSIfSelectable(notification, StyledNotification.NotificationStyle.kSimTalking, participant.ObjectId);
                }

                // Any Unhappy exit and every MemberConflict stamps the bad-date time between the
                // leaver and its partner. ContinueRomanticSTC reads that time for its cooldown.
                if (level == HappinessLevel.Unhappy || reason == LeavingReasons.MemberConflict)
                {
                    SetCooldownForBadDate(participant, simDatingWith);
                }

                // Non-dating members stop here: no finish events, liking change, combined result
                // or sending home.
                if (!isDate)
                {
                    return;
                }

                // The finish event fires once in each direction with the final level.
                EventTracker.SendEvent(new FinishDateEvent(participant, simDatingWith, level));
                EventTracker.SendEvent(new FinishDateEvent(simDatingWith, participant, level));

                // LTR loss/gain
                float ltrLossOrGain = 0;
                if (level == HappinessLevel.Unhappy)
                {
                    ltrLossOrGain = kDateLTRLoss;
                }
                else if (level == HappinessLevel.Happy)
                {
                    ltrLossOrGain = kDateLTRGain;
                }

                if (ltrLossOrGain != 0)
                {
                    // Unlike plain groups, every other member's liking changes, whether selectable
                    // or not. A positive change also sets the Amorous STC at 150 when it is not
                    // already current, and social feedback is shown for both sides.
                    List<Sim> sims = new List<Sim>(mParticipants.Keys);
                    foreach (Sim sim in sims)
                    {
                        if (sim != participant)
                        {
                            Relationship relationship = Relationship.Get(sim, participant, true);

                            relationship.LTR.UpdateLiking(ltrLossOrGain);

                            if (ltrLossOrGain > 0)
                            {
                                if (relationship.STC.CurrentCommodity != CommodityTypes.Amorous)
                                {
                                    relationship.STC.Set(sim, participant, CommodityTypes.Amorous, 150);
                                }
                            }

                            CommodityTypes stcType = relationship.STC.CurrentCommodity;
                            SocialComponent.SetSocialFeedback(stcType, sim, ltrLossOrGain > 0, 0, LongTermRelationshipTypes.Undefined, LongTermRelationshipTypes.Undefined);
                            SocialComponent.SetSocialFeedback(stcType, participant, ltrLossOrGain > 0, 0, LongTermRelationshipTypes.Undefined, LongTermRelationshipTypes.Undefined);
                        }
                    }
                }

                // A selectable dating sim gets no combined result and is not sent home.
                if (participant.IsSelectable)
                {
                    return;
                }

                // The result appears only when the partner is selectable. showTNS is false only
                // for AskToStayOver on a short date; buffs are still given then.
                if (showGroupResult && simDatingWith.IsSelectable)
                {
                    ShowDateGroupResult(new List<Sim>(mParticipants.Keys), level, reason != LeavingReasons.AskToStayOver || dateHadMinimumTime == false);
                }

                switch (reason)
                {
                    case LeavingReasons.Mood:
                    case LeavingReasons.Work:
                    case LeavingReasons.Energy:
                    case LeavingReasons.MemberConflict:
                    case LeavingReasons.TooRomantic:
                    case LeavingReasons.TooManyPeople:
                        VisitSituation visitSit = VisitSituation.FindVisitSituationInvolvingGuest(participant);

                        if (visitSit == null
                            || visitSit.AllowedToStayOver == false)
                        {
                            participant.InteractionQueue.CancelAllInteractions();
                            Sim.MakeSimGoHome(participant, false);
                        }

                        break;
                }
            }
        }
        /// <summary>
        /// Records the bad date only on an existing relationship; none is created.
        /// </summary>
        private static void SetCooldownForBadDate(Sim simA, Sim simB)
        {
            Relationship relationship = Relationship.Get(simA, simB, false);

            if (relationship != null)
            {
                relationship.WhenLastHadBadDate = SimClock.CurrentTime();
            }
        }

        /// <summary>
        /// Returns true only when RomanticGrouping is set, the sim is one of the pair, and the
        /// partner has an instantiated sim, which is returned through otherSim. For example, with
        /// the pair {A, B}, asking for A gives true and B's sim, while asking for C gives false and
        /// null.
        /// </summary>
        public bool IsSimInDate(Sim participant, out Sim otherSim)
        {
            bool otherSimInDate = false;

            otherSim = null;

            if (RomanticGrouping == false)
                return false;

            SimDescription simDescription = participant.SimDescription;

            foreach (SimDescription s in mSimsInDate)
            {
                if (s == simDescription)
                {
                    otherSimInDate = true;
                }
                else
                {
                    otherSim = s.CreatedSim;
                }
            }

            // This also covers a partner whose sim is not instantiated, so callers always get
            // either both values set or neither.
            if (!otherSimInDate || otherSim == null)
            {
                otherSimInDate = false;
                otherSim = null;
            }

            return otherSimInDate;
        }

        /// <summary>
        /// Either order works for the two dating sims, because IsSimInDate returns the partner of
        /// whichever sim is passed first.
        /// </summary>
        public bool AreBothSimsInDate(Sim simA, Sim simB)
        {
            if (simA != null && simB != null)
            {
                Sim otherSim = null;

                bool primaryPartner = IsSimInDate(simA, out otherSim);

                return (primaryPartner && otherSim == simB);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Turns the group into a date between simA and simB. Validation is blocked while members
        /// are removed, and the finally block unblocks it even if something throws. A snapshot is
        /// iterated because ParticpantExited changes the map. RomanticGrouping is still false
        /// during the removals, so leavers are scored with the plain-group rules and their
        /// TooRomantic text.
        /// </summary>
        private void RomanceOccurringFor(Sim simA, Sim simB)
        {
            mbSkipValidation = true;

            try
            {
                if (mParticipants != null)
                {
                    List<Sim> check = new List<Sim>(mParticipants.Keys);

                    // remove all NON INAPPROPRITATE TRAIT
                    foreach (Sim participant in check)
                    {
                        if (participant != simA && participant != simB)
                        {
                            // Sims with the Inappropriate trait stay in the group and get the date
                            // effect; all other non-pair members leave.
                            if (!participant.HasTrait(TraitNames.Inappropriate))
                            {
                                ParticpantExited(participant, LeavingReasons.TooRomantic);
                            }
                            else
                            {
                                // Okay, participant is there, but stuck with sim because of trait, so change it to bright pink
                                simA.ShowTNSIfSelectable(TNSNames.InappropriateNotLeaving, participant, null);

                                ChangeVisualEffectToRomantic(mParticipants[participant], participant);

                                if (mLeader.IsSelectable)
                                {
                                    Responder.Instance.HudModel.SendSkewerNotfication(SkewerNotificationType.Date, participant.ObjectId, true);
                                }
                            }
                        }
                        else
                        {
                            // Each member of the pair gets the date effect, and a date skewer if
                            // it is selectable.
                            ChangeVisualEffectToRomantic(mParticipants[participant], participant);

                            if (participant.IsSelectable)
                            {
                                Responder.Instance.HudModel.SendSkewerNotfication(SkewerNotificationType.Date, participant.ObjectId, true);
                            }
                        }
                    }
                }

                // Set group as romantic

                SetGroupAsRomantic(simA, simB);
            }
            finally
            {
                // Clears the skip flag after SetGroupAsRomantic has also run, so a later
                // validation sees a complete date.
                mbSkipValidation = false;
            }
        }

        /// <summary>
        /// Only an existing effect is replaced; a member that joined under an unselectable leader
        /// stays without one.
        /// </summary>
        private void ChangeVisualEffectToRomantic(GroupingInfo info, Sim sim)
        {
            if (info.Effect != null)
            {
                info.Effect.Stop();
                info.Effect.Dispose();
                info.Effect = VisualEffect.Create(kDateParticipantEffect);
                sim.ParentHeadlineFx(info.Effect, Sim.FXJoints.Spine1);
                info.Effect.Start();
            }
        }

        /// <summary>
        /// The reverse of the romantic swap, again leaving members without an effect untouched.
        /// </summary>
        private void ChangeVisualEffectToGrouping(GroupingInfo info, Sim sim)
        {
            if (info.Effect != null)
            {
                info.Effect.Stop();
                info.Effect.Dispose();
                info.Effect = VisualEffect.Create(kParticpantEffect);
                sim.ParentHeadlineFx(info.Effect, Sim.FXJoints.Spine1);
                info.Effect.Start();
            }
        }

        /// <summary>
        /// Runs while RomanticGrouping may still be false, so it changes only visuals and skewers.
        /// The flag is set separately.
        /// </summary>
        public void ChangeEffectAndSkewerToRomanticForAllParticipants()
        {
            foreach (Sim participant in mParticipants.Keys)
            {
                if (participant.IsSelectable)
                {
                    Responder.Instance.HudModel.SendSkewerNotfication(SkewerNotificationType.Date, participant.ObjectId, true);
                }

                ChangeVisualEffectToRomantic(mParticipants[participant], participant);
            }
        }

        /// <summary>
        /// A plain group returns true without a dialog. On Accept the group stops being a date:
        /// effects and skewers go back to the group style, and every romantic STC between any two
        /// members is undone towards Friendly with the value 10. mSimsInDate and the date start
        /// time are left as they are.
        /// </summary>
        private bool ConfirmRemovingRomanticGrouping(Sim sim)
        {
            if (RomanticGrouping == false)
            {
                return true;
            }

            if (AcceptCancelDialog.Show(GroupingSituation.LocalizeString(sim.IsFemale, "IsInRomanticGroup", sim)))
            {
                // Once the flag is cleared, IsSimInDate returns false, so the old pair no longer
                // counts as dating.
                RomanticGrouping = false;

                IEnumerable<Sim> participants = this.Participants;

                foreach (Sim participiant in this.Participants)
                {
                    ChangeVisualEffectToGrouping(mParticipants[participiant], participiant);

                    if (participiant.IsSelectable)
                    {
                        Responder.Instance.HudModel.SendSkewerNotfication(SkewerNotificationType.Group, participiant.ObjectId, true);
                    }

                    foreach (Sim otherParticipant in participants)
                    {
                        if (participiant != otherParticipant)
                        {
                            // Both orders of each pair are visited, so each romantic relationship
                            // may be undone twice, once from each sim's side.
                            Relationship relationship = Relationship.Get(participiant, otherParticipant, false);

                            if (relationship != null)
                            {
                                if (relationship.STC.IsRomantic)
                                {
                                    relationship.STC.UndoCurrentSTC(CommodityTypes.Friendly, participiant.SimDescription, 10);
                                }
                            }
                        }
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only the GoingOnDate dream is tried, and only for sims that have a dream manager.
        /// </summary>
        private void HandleDreamComeTrue(Sim sim)
        {
            SleepDreamManager sdm = SleepDreamManager.GetSleepDreamManagerForSim(sim);
            if (sdm != null)
            {
                sdm.TryForDreamComeTrue(SleepDreamManager.DreamType.GoingOnDate);
            }
        }

        /// <summary>
        /// Each call sets the flag, restarts the date clock, overwrites the pair, fires the start
        /// event once in each direction, and adds one to the pair's date count. Calling it again
        /// therefore restarts the minimum-length timer and counts another date.
        /// </summary>
        public void SetGroupAsRomantic(Sim a, Sim b)
        {
            RomanticGrouping = true;
            mTimeSinceRomanticGroup = SimClock.CurrentTime();

            if (mSimsInDate == null)
            {
                mSimsInDate = new SimDescription[] { a.SimDescription, b.SimDescription };
            }
            else
            {
                mSimsInDate[0] = a.SimDescription;
                mSimsInDate[1] = b.SimDescription;
            }

            EventTracker.SendEvent(EventTypeId.kStartedDate, a, b);
            EventTracker.SendEvent(EventTypeId.kStartedDate, b, a);

            // The relationship is created if missing, so the date count is always recorded.
            Relationship rel = Relationship.Get(a, b, true);
            if (rel != null)
            {
                rel.NumberOfDates++;
            }

            if (a.IsSelectable)
            {
                HandleDreamComeTrue(a);
            }
            if (b.IsSelectable)
            {
                HandleDreamComeTrue(b);
            }
        }

        /// <summary>
        /// A leader without an effect means it was not selectable when it joined. Once it becomes
        /// selectable, the situation ends instead of adding the missing effects and skewers.
        /// </summary>
        public void LeaderHasBecomeSelectable()
        {
            GroupingInfo grpInfo;

            if (mParticipants != null
                && mParticipants.TryGetValue(Leader, out grpInfo) 
                && grpInfo.Effect == null)
            {
                Exit();
            }
        }

        /// <summary>
        /// Any leader that stops being selectable ends the situation.
        /// </summary>
        public void LeaderHasBecomeUnselectable()
        {
            Exit();
        }

        /// <summary>
        /// False both for non-members and when the situation has no members.
        /// </summary>
        public bool IsSimInGroup(Sim s)
        {
            return mParticipants != null && mParticipants.ContainsKey(s);
        }

        /// <summary>
        /// Validation is blocked. Each member is scored with Disband, but showGroupResult is false,
        /// so the combined result appears once afterwards for the full key set; then the situation
        /// exits. A selectable leader is not scored, because CheckForScoreReason skips a leader's
        /// own Disband.
        /// </summary>
        public void DisbandGroupingSituation()
        {
            mbSkipValidation = true;

            if (mParticipants != null)
            {
                foreach (Sim participant in mParticipants.Keys)
                {
                    ScoreNPCParticipant(participant, LeavingReasons.Disband, false);
                }

                ShowNPCGroupResult(mParticipants.Keys);
            }

            Exit();
        }

        /// <summary>
        /// Unlike a group disband, each date member's scoring may show its own combined result,
        /// because showGroupResult is true and there is no final pass.
        /// </summary>
        public void DisbandDateSituation()
        {
            mbSkipValidation = true;

            if (mParticipants != null)
            {
                foreach (Sim participant in mParticipants.Keys)
                {
                    ScoreDateParticipant(participant, LeavingReasons.Disband, true);
                }
            }

            Exit();
        }

        /// <summary>
        /// While one confirmation dialog is open, other calls wait for it to close.
        /// </summary>
        bool mbConfirmLeaveGroupDisplayed;

        public bool ConfirmLeaveGroup(Sim s)
        {
            return ConfirmLeaveGroup(s, "Gameplay/Situations/GroupingSituation:ContinueExclusiveInteraction");
        }

        /// <summary>
        /// NPCs leave at once and the method returns true. A selectable sim sees an accept/cancel
        /// dialog built from key, and the return value tells whether it left. The finally block
        /// reopens the dialog slot even if showing it throws.
        /// </summary>
        public bool ConfirmLeaveGroup(Sim s, string key)
        {
            if (s.IsSelectable)
            {
                // Waiting callers yield each tick with Simulator.Sleep(0). If their sim has left
                // in the meantime, they return true without a dialog.
                while (mbConfirmLeaveGroupDisplayed)
                {
                    Simulator.Sleep(0);

                    if (mParticipants == null || !mParticipants.ContainsKey(s))
                    {
                        return true;
                    }
                }

                mbConfirmLeaveGroupDisplayed = true;

                bool okay = false;

                try
                {
                    string notification = Localization.LocalizeString(s.IsFemale, key, s);

                    okay = AcceptCancelDialog.Show(notification);
                    if (okay)
                    {
                        LeaveGroup(s);
                    }
                }
                finally
                {
                    mbConfirmLeaveGroupDisplayed = false;
                }
                return okay;
            }
            else
            {
                // An NPC leaves with UserDirected, which still scores it.
                LeaveGroup(s);

                return true;
            }
        }

        /// <summary>
        /// For example, shown at 10:00 with a 30-minute limit: a request at 10:20 is skipped and
        /// one at 10:31 is shown. The very first request is always shown.
        /// </summary>
        public void ShowJoinTns(Sim actor, Sim target)
        {
            if (mTimeSinceShowingLastTns.Ticks == 0 || SimClock.ElapsedTime(TimeUnit.Minutes, mTimeSinceShowingLastTns) > kMinTillShowingTnsAgain)
            {
                actor.ShowTNSIfSelectable(TNSNames.GroupingAccepted, target, actor);
                mTimeSinceShowingLastTns = SimClock.CurrentTime();
            }
        }
        #endregion

        #region Interactions
        /// <summary>
        /// Makes the target leave with UserDirected. The menu name changes to "QuitPack" when the
        /// actor is in a pack situation.
        /// </summary>
        public class QuitGroup : ImmediateInteraction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                GroupingSituation situation = Target.GetSituationOfType<GroupingSituation>();

                if (situation != null)
                {
                    situation.LeaveGroup(Target);
                }

                return true;
            }

            private sealed class Definition : SoloSimInteractionDefinition<QuitGroup>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    bool isPack = false;

                    if (actor.IsInGroupOrPackSituation(out isPack))
                    {
                        if (isPack == true)
                        {
                            return GroupingSituation.LocalizeString(actor.IsFemale, "QuitPack");
                        }
                    }

                    return base.GetInteractionName(actor, target, iop);
                }

                /// <summary>
                /// Offered only when the group has more than two members, so quitting never leaves
                /// a lone member; with exactly two, DisbandGroup is the option.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GroupingSituation grouping = target.GetSituationOfType<GroupingSituation>();

                    return (grouping != null && grouping.Count > 2);
                }
            }
        }

        /// <summary>
        /// Picks the date or the group disband by RomanticGrouping. Returns false when the target
        /// has no grouping situation.
        /// </summary>
        public class DisbandGroup : ImmediateInteraction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                GroupingSituation situation = Target.GetSituationOfType<GroupingSituation>();

                if (situation != null)
                {
                    if (situation.RomanticGrouping)
                    {
                        situation.DisbandDateSituation();
                    }
                    else
                    {
                        situation.DisbandGroupingSituation();
                    }

                    return true;
                }

                return false;
            }

            private sealed class Definition : SoloSimInteractionDefinition<DisbandGroup>
            {
                /// <summary>
                /// The date name wins over the pack name, and both need IsInGroupOrPackSituation to
                /// succeed; otherwise the default name is used.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    bool isDate = false;
                    bool isPack = false;
                    actor.IsInGroupOrDateSituation(out isDate);
                    bool inGroup = actor.IsInGroupOrPackSituation(out isPack);

                    if (inGroup == true)
                    {
                        if (isDate == true)
                        {
                            return GroupingSituation.LocalizeString(actor.IsFemale, "EndDate");
                        }
                        else if (isPack == true)
                        {
                            return GroupingSituation.LocalizeString(actor.IsFemale, "EndPack");
                        }
                    }
                    return base.GetInteractionName(actor, target, iop);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GroupingSituation grouping = target.GetSituationOfType<GroupingSituation>();

                    if (grouping != null)
                    {
                        return true;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// The follower is the actor and the leader is the target. If the leader is routing to a
        /// valid destination, the actor routes near it, within a ring from 1 to
        /// kRadiusToFollowLeader. The failure handler is attached only for that route and removed
        /// in finally.
        /// </summary>
        private sealed class FollowLeader : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // A leader standing still skips this step, and only the lot check below applies.
                if (Target.IsRouting)
                {
                    SimRoutingComponent routing = Target.SimRoutingComponent;
                    Vector3 location;

                    if (routing != null
                        && routing.GetDestination(out location)
                        && location != Vector3.Invalid)
                    {
                        try
                        {
                            // If routing fails, the sim may end up routing to a point behind
                            // a window.  This callback corrects that problem by causing the
                            // sim to exit immediately following a routing failure.

                            routing.OnRouteActionsFinished +=
                                new RoutingComponent.RouteActionsFinishedDelegate(OnRouteActionsFinished);

                            /*
                             * kRadiusToFollowLeader is purposefully large to cause the sim to "arrive"
                             * more quickly.  "Arriving" when the sim is in the wrong lot means that
                             * the sim will need to find a valid portal to reach the target's lot.
                             */
                            Actor.RouteToPointRadialRange(location, 1f, kRadiusToFollowLeader);
                        }
                        finally
                        {
                            routing.OnRouteActionsFinished -=
                                new RoutingComponent.RouteActionsFinishedDelegate(OnRouteActionsFinished);
                        }
                    }
                }

                // If the follower is still on another lot, an exit reason left by a failed route
                // is cleared first, so the second route to the leader's current position is not
                // cut short.
                if (Actor.LotCurrent != Target.LotCurrent)
                {
                    if (Actor.HasExitReason(ExitReason.CancelExternal))
                    {
                        Actor.ClearExitReasons();
                    }
                    Actor.RouteToPointRadialRange(Target.Position, 1f, kRadiusToFollowLeader);
                }

                return true;
            }

            /// <summary>
            /// A failed route adds CancelExternal, which ends the current routing early; Run clears
            /// it before trying again.
            /// </summary>
            private void OnRouteActionsFinished(GameObject routingObject, bool routeSuccess)
            {
                if (!routeSuccess)
                {
                    Actor.AddExitReason(ExitReason.CancelExternal);
                }
            }


            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, FollowLeader>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "FollowLeader");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // While this is only usually beneficial if we're actually in a the same lot,
                    // the leader may travel to another lot and return at any time.  Therefore,
                    // do not unnecessarily check whether we are already in the same lot.

                    return true;
                }
            }
        }

        /// <summary>
        /// Adds the target to the actor's group only when both are on the same lot. The size limit
        /// is not checked here.
        /// </summary>
        public class JoinGroup : ImmediateInteraction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if(Actor.LotCurrent == Target.LotCurrent)
                {
                    GroupingSituation grouping = Actor.GetSituationOfType<GroupingSituation>();
                    if (grouping != null)
                    {
                        grouping.AddParticpant(Target);
                    }
                }
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, JoinGroup>
            {
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Career..." };
                }

                /// <summary>
                /// Offered only on a shared lot, when the actor has a group that the target is not
                /// already in, and never for a date that already has two or more members.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.LotCurrent == target.LotCurrent)
                    {
                        GroupingSituation grouping = a.GetSituationOfType<GroupingSituation>();

                        if (grouping != null)
                        {
                            if (grouping.IsSimInGroup(target))
                            {
                                return false;
                            }

                            if (grouping.RomanticGrouping && grouping.Count >= 2)
                            {
                                return false;
                            }

                            return true;
                        }
                    }

                    return false;
                }
            }
        }
        #endregion

    }
}
