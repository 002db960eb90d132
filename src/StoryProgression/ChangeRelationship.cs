/*
 * Changes the relationship between two sims as a minor story-progression action. The factory maps
 * six keys to three action types, and the "Existing" keys prefer a second sim who already has a
 * relationship with the first. The constructor picks both sims, using SimSearchContext.IsValid to
 * filter the second one. From the current relationship it then plans a target state and liking,
 * which it stores with both ids. Execute reads the live relationship again, moves its liking to
 * the planned value and decides separately whether to force a romantic state change, which may
 * include marriage. The static Next*State tables are shared by the constructor, the search filter
 * and Execute; a result of Default means "no step available".
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.StoryProgression
{
    public class ChangeRelationship : StoryAction
    {
        /// <summary>
        /// Increase and Decrease move along the friend and enemy tables; Romance moves along the
        /// romance table.
        /// </summary>
        protected enum ActionType
        {
            Increase,
            Decrease,
            Romance,
        }

        private class Factory : StoryActionFactory
        {
            private const string kIncreaseRelationship = "Befriend";
            private const string kDecreaseRelationship = "Antagonize";
            private const string kRomance = "Romance";

            private const string kIncreaseExistingRelationship = "BefriendExisting";
            private const string kDecreaseExistingRelationship = "AntagonizeExisting";
            private const string kRomanceExisting = "RomanceExisting";

            public override string[] GetActionKeys()
            {
                return new string[] { kIncreaseRelationship, kDecreaseRelationship, kRomance, 
                    kIncreaseExistingRelationship, kDecreaseExistingRelationship, kRomanceExisting };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                if (actionParams.ActionKey == kIncreaseRelationship ||
                    actionParams.ActionKey == kIncreaseExistingRelationship)
                {
                    // The "Existing" variant sets targetExistingSim, which makes the constructor
                    // try a sim with an existing relationship first.
                    return new ChangeRelationship(tuning, ActionType.Increase, kMaxRelationshipChange, actionParams.ActionKey == kIncreaseExistingRelationship, actionParams);
                }
                else if (actionParams.ActionKey == kDecreaseRelationship ||
                        actionParams.ActionKey == kDecreaseExistingRelationship)
                {
                    // The negated cap makes the drawn liking delta negative for antagonizing.
                    return new ChangeRelationship(tuning, ActionType.Decrease, -kMaxRelationshipChange, actionParams.ActionKey == kDecreaseExistingRelationship, actionParams);
                }
                else if (actionParams.ActionKey == kRomance ||
                        actionParams.ActionKey == kRomanceExisting)
                {
                    return new ChangeRelationship(tuning, ActionType.Romance, kMaxRelationshipChange, actionParams.ActionKey == kRomanceExisting, actionParams);
                }
                // An unrecognised key produces no action.
                return null;
            }
        }

        [Tunable]
        [TunableComment("[Range: [0,100] Maximum amount that a relationship can change at once")]
        private static float kMaxRelationshipChange = 50;
        /// <summary>
        /// Percent chance, checked in Execute for actions other than an unblocked Romance, of
        /// stepping one romance stage when liking already meets the target stage's entry level.
        /// </summary>
        [Tunable]
        [TunableComment("[Range: [0,100] Chance of escalating to the next romance stage when relationship changes")]
        private static float kChanceOfRomanticEscalation = 20;
        /// <summary>
        /// Percent chance, checked in Execute, of taking a second romance step after a successful
        /// first one.
        /// </summary>
        [Tunable]
        [TunableComment("[Range: [0,100] Chance of jumping over several romance levels when choosing to advance romance")]
        private static float kChanceOfRepeatedRomance = 50;
        /// <summary>
        /// Baseline liking used when a decrease would make the pair enemies: the planned state
        /// stays Default and liking is set to this value plus the drawn delta.
        /// </summary>
        [Tunable]
        [TunableComment("Threshold for being considered an enemy for story progression- note the sims aren't actually enemies")]
        public static float kEnemyThreshold = -50f;

        private ActionType mActionType;
        /// <summary>
        /// Both ids stay 0 unless the matching sim was found, and IsValid rejects either one being
        /// 0.
        /// </summary>
        private ulong mSimIdA;
        private ulong mSimIdB;
        /// <summary>
        /// Planned relationship: target state, liking and interaction bits. It stays null when no
        /// second sim was found.
        /// </summary>
        private SimUtils.RelationshipSpec mNewLTR;

        protected override bool IsMajorAction
        {
            get
            {
                return false;
            }
        }

        protected ChangeRelationship(ActionTuning tuning, ActionType type, float maxRelationshipChange, bool targetExistingSim,
            StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            mActionType = type;

            SimDescription simDesc;
            if (mActionType != ActionType.Romance)
            {
                simDesc = SelectRandomSimDescription(null, actionParams);
            }
            else
            {
                // Romance restricts the first sim to IsRomanceCandidate, which excludes children
                // and married sims.
                simDesc = SelectRandomSimDescription(IsRomanceCandidate, actionParams);
            }
            if (simDesc != null)
            {
                // The delta is signed like maxRelationshipChange, so it is negative for Decrease.
                float deltaLiking = RandomUtil.GetFloat(maxRelationshipChange);
                SimSearchContext context = new SimSearchContext(simDesc, mActionType);
                mSimIdA = simDesc.SimDescriptionId;
                SimDescription simDescB;
                if (targetExistingSim)
                {
                    // Tries a sim who already has a relationship with the first sim, then falls
                    // back to any sim that passes the same filter.
                    simDescB = SelectRandomSimDescriptionWithRelationship(simDesc, context.IsValid, StoryProgressionService.kInvalidCreationParams);
                    if (simDescB == null)
                    {
                        simDescB = SelectRandomSimDescription(context.IsValid, StoryProgressionService.kInvalidCreationParams);
                    }
                }
                else
                {
                    simDescB = SelectRandomSimDescription(context.IsValid, StoryProgressionService.kInvalidCreationParams);
                }
                if (simDescB != null)
                {
                    mSimIdB = simDescB.SimDescriptionId;
                    Relationship rel = Relationship.Get(simDesc, simDescB, false);
                    mNewLTR = SimUtils.RelationshipSpec.MakeFrom(rel);
                    // Default is kept when the relevant table has no step; newLiking then stays 0,
                    // except in the enemy case below.
                    LongTermRelationshipTypes newLTRState = LongTermRelationshipTypes.Default;
                    float newLiking = 0;

                    bool includesPet = simDesc.IsPet || simDescB.IsPet;
                    bool isAllPets = simDesc.IsPet && simDescB.IsPet;
                    if (mActionType == ActionType.Increase)
                    {
                        newLTRState = NextPositiveFriendState(mNewLTR.LTRName, includesPet);
                    }
                    if (mActionType == ActionType.Decrease)
                    {
                        // Example: Acquaintance maps to Enemy, so the state is reset to Default
                        // and liking becomes -50 plus the delta; a delta of -20 gives -70.
                        newLTRState = NextNegativeEnemyState(mNewLTR.LTRName);
                        if (newLTRState == LongTermRelationshipTypes.Enemy)
                        {
                            newLTRState = LongTermRelationshipTypes.Default;
                            newLiking = kEnemyThreshold + deltaLiking;
                        }
                    }
                    if (mActionType == ActionType.Romance)
                    {
                        newLTRState = NextPositiveRomanceState(mNewLTR.LTRName, isAllPets);
                    }

                    // LTRData is fetched only for a real target state. In the enemy case it stays
                    // null, so the threshold-based liking set above is kept.
                    LTRData data = null;
                    if (newLTRState != LongTermRelationshipTypes.Default)
                    {
                        data = LTRData.Get(newLTRState);
                    }
                    if (data!=null)
                    {
                        // The planned liking is the target state's base liking offset by the
                        // delta; for example, Friend stepping to BestFriend takes BestFriend's
                        // base liking plus the delta.
                        newLiking = data.Liking + deltaLiking;
                    }


                    mNewLTR.LTRName = newLTRState;
                    mNewLTR.Liking = newLiking;

                    // The planned relationship is always marked as met, including between
                    // strangers.
                    mNewLTR.Bits |= LongTermRelationship.InteractionBits.HasMet;
                }
            }
        }

        public override bool IsValid()
        {
            // Requires a complete plan and both sims still findable by id.
            if (mNewLTR == null ||
                mSimIdA == 0 ||
                mSimIdB == 0)
            {
                return false;
            }
            SimDescription simDescA = SimDescription.Find(mSimIdA);
            SimDescription simDescB = SimDescription.Find(mSimIdB);
            if (simDescA != null && simDescB != null)
            {
                return true;
            }
            return false;
        }

        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            SimDescription sim1 = SimDescription.Find(mSimIdA);
            SimDescription sim2 = SimDescription.Find(mSimIdB);
            if (sim1 != null && sim2 != null)
            {
                Relationship rel = Relationship.Get(sim1, sim2, false);
                SimUtils.RelationshipSpec ltr = SimUtils.RelationshipSpec.MakeFrom(rel);
                foreach (Demographics.Demographic demo in demographics)
                {
                    // A current liking of exactly 0 is treated as no existing relationship, so the
                    // plan is added; otherwise the demographic is given both the old and the
                    // planned spec.
                    if (ltr.Liking == 0)
                    {
                        demo.Add(mNewLTR, sim1, sim2);
                    }
                    else
                    {
                        demo.Modify(ltr, mNewLTR, sim1, sim2);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the next friendlier state, or Default when none exists. Pets use a shorter
        /// table, and BestFriend itself has no further step, so it maps to Default in both tables.
        /// </summary>
        public static LongTermRelationshipTypes NextPositiveFriendState(LongTermRelationshipTypes currentState, bool isPetInvolved)
        {
            // Example for pets: Stranger goes to Friend and Spouse goes to BestFriend.
            if (isPetInvolved) {
                switch (currentState)
                {
                    case LongTermRelationshipTypes.Disliked:
                    case LongTermRelationshipTypes.Enemy:
                        return LongTermRelationshipTypes.Acquaintance;
                    case LongTermRelationshipTypes.Stranger:
                    case LongTermRelationshipTypes.Acquaintance:
                        return LongTermRelationshipTypes.Friend;
                    case LongTermRelationshipTypes.Friend:
                    case LongTermRelationshipTypes.Spouse:
                        return LongTermRelationshipTypes.BestFriend;
                    default:
                        return LongTermRelationshipTypes.Default;
                }
            } else {
                switch (currentState)
                {
                    case LongTermRelationshipTypes.Disliked:
                    case LongTermRelationshipTypes.ExSpouse:
                    case LongTermRelationshipTypes.Ex:
                    case LongTermRelationshipTypes.Enemy:
                    case LongTermRelationshipTypes.OldEnemies:
                        return LongTermRelationshipTypes.Acquaintance;
                    case LongTermRelationshipTypes.Stranger:
                    case LongTermRelationshipTypes.Acquaintance:
                    case LongTermRelationshipTypes.DistantFriend:
                    case LongTermRelationshipTypes.RomanticInterest:
                        return LongTermRelationshipTypes.Friend;
                    case LongTermRelationshipTypes.Friend:
                    case LongTermRelationshipTypes.GoodFriend:
                    case LongTermRelationshipTypes.BestFriendsForever:
                    case LongTermRelationshipTypes.Partner:
                    case LongTermRelationshipTypes.Fiancee:
                    case LongTermRelationshipTypes.Spouse:
                        // Romantic states such as Partner, Fiancee and Spouse also map to
                        // BestFriend here.
                        return LongTermRelationshipTypes.BestFriend;
                    default:
                        return LongTermRelationshipTypes.Default;
                }
            }
        }

        /// <summary>
        /// Returns the next less friendly state, or Default. Disliked, Enemy and OldEnemies have no
        /// lower step, and the table is the same for pets.
        /// </summary>
        public static LongTermRelationshipTypes NextNegativeEnemyState(LongTermRelationshipTypes currentState)
        {
            switch (currentState)
            {
                case LongTermRelationshipTypes.Stranger:
                case LongTermRelationshipTypes.Acquaintance:
                case LongTermRelationshipTypes.DistantFriend:
                case LongTermRelationshipTypes.ExSpouse:
                case LongTermRelationshipTypes.Ex:
                    return LongTermRelationshipTypes.Enemy;
                case LongTermRelationshipTypes.Friend:
                case LongTermRelationshipTypes.GoodFriend:
                case LongTermRelationshipTypes.BestFriendsForever:
                case LongTermRelationshipTypes.RomanticInterest:
                    return LongTermRelationshipTypes.Acquaintance;
                case LongTermRelationshipTypes.BestFriend:
                case LongTermRelationshipTypes.OldFriend:
                case LongTermRelationshipTypes.Partner:
                case LongTermRelationshipTypes.Fiancee:
                case LongTermRelationshipTypes.Spouse:
                    return LongTermRelationshipTypes.Friend;
                default:
                    return LongTermRelationshipTypes.Default;
            }
        }

        /// <summary>
        /// Romance ladder for non-pets: a friendly or ex state goes to RomanticInterest, then
        /// Partner, then Fiancee, then Spouse. For two pets, Acquaintance, Friend and BestFriend go
        /// straight to Spouse. Spouse and any unlisted state return Default.
        /// </summary>
        public static LongTermRelationshipTypes NextPositiveRomanceState(LongTermRelationshipTypes currentState, bool isPetToPet)
        {
            if (isPetToPet)
            {
                switch (currentState)
                {
                    case LongTermRelationshipTypes.Acquaintance:
                    case LongTermRelationshipTypes.Friend:
                    case LongTermRelationshipTypes.BestFriend:
                        return LongTermRelationshipTypes.Spouse;
                    default:
                        return LongTermRelationshipTypes.Default;
                }
            } else {
                switch (currentState)
                {
                    case LongTermRelationshipTypes.Acquaintance:
                    case LongTermRelationshipTypes.Friend:
                    case LongTermRelationshipTypes.GoodFriend:
                    case LongTermRelationshipTypes.BestFriend:
                    case LongTermRelationshipTypes.ExSpouse:
                    case LongTermRelationshipTypes.Ex:
                        return LongTermRelationshipTypes.RomanticInterest;
                    case LongTermRelationshipTypes.RomanticInterest:
                        return LongTermRelationshipTypes.Partner;
                    case LongTermRelationshipTypes.Partner:
                        return LongTermRelationshipTypes.Fiancee;
                    case LongTermRelationshipTypes.Fiancee:
                        return LongTermRelationshipTypes.Spouse;
                    default:
                        return LongTermRelationshipTypes.Default;
                }
            }
        }

        /// <summary>
        /// The reverse of the romance ladder, used only by Execute when partners drift apart.
        /// Non-pet partners and fiancees become Ex and spouses become ExSpouse; a pet spouse
        /// becomes Friend.
        /// </summary>
        public static LongTermRelationshipTypes NextNegativeRomanceState(LongTermRelationshipTypes currentState, bool isPetToPet)
        {
            if (isPetToPet)
            {
                switch (currentState)
                {
                    case LongTermRelationshipTypes.Spouse:
                        return LongTermRelationshipTypes.Friend;
                    default:
                        return LongTermRelationshipTypes.Default;
                }
            }
            else
            {
                switch (currentState)
                {
                    case LongTermRelationshipTypes.RomanticInterest:
                        return LongTermRelationshipTypes.Acquaintance;
                    case LongTermRelationshipTypes.Partner:
                    case LongTermRelationshipTypes.Fiancee:
                        return LongTermRelationshipTypes.Ex;
                    case LongTermRelationshipTypes.Spouse:
                        return LongTermRelationshipTypes.ExSpouse;
                    default:
                        return LongTermRelationshipTypes.Default;
                }
            }
        }

        /// <summary>
        /// Picks a shared surname: whichever spouse already carries the name of simA's household,
        /// otherwise simA's name. The other spouse then takes that name.
        /// </summary>
        public static void HandleMarriage(SimDescription simA, SimDescription simB)
        {
            Household myHousehold = simA.Household;
            string marriageName;
            if (simA.LastName == myHousehold.Name)
            {
                marriageName = simA.LastName;
                simB.LastName = marriageName;
            }
            else if (simB.LastName == myHousehold.Name)
            {
                marriageName = simB.LastName;
                simA.LastName = marriageName;
            }
            else
            {
                marriageName = simA.LastName;
                simB.LastName = marriageName;
            }
            // Only simA's household is scanned, and only members who are teen or younger and a
            // child of both spouses are renamed.
            foreach (SimDescription child in myHousehold.SimDescriptions)
            {
                if (child.TeenOrBelow &&
                    Socializing.Genealogy.IsChild(child.Genealogy, simA.Genealogy) &&
                    Socializing.Genealogy.IsChild(child.Genealogy, simB.Genealogy))
                {
                    child.LastName = marriageName;
                }
            }
        }

        public override void Execute()
        {
            SimDescription simDesc1 = SimDescription.Find(mSimIdA);
            SimDescription simDesc2 = SimDescription.Find(mSimIdB);
            if (simDesc1 != null && simDesc2 != null)
            {
                // The third argument is true here, whereas the constructor and UpdateDemographics
                // pass false.
                Socializing.Relationship rel = Socializing.Relationship.Get(simDesc1, simDesc2, true);
                LongTermRelationship ltr = rel.LTR;
                float oldLiking = ltr.Liking;
                bool isAllPets = simDesc1.IsPet && simDesc2.IsPet;
                ltr.AddInteractionBit(mNewLTR.Bits);
                // Passes the difference between the planned and current liking rather than the
                // planned value itself. The planned state in mNewLTR is not applied directly; any
                // state change comes only from the romance logic below.
                ltr.UpdateLiking(mNewLTR.Liking - oldLiking);
                
                LongTermRelationshipTypes newLTR = LongTermRelationshipTypes.Default;

                // The romance logic runs for existing partners unless the action is Decrease, or
                // for two unpartnered sims when simDesc1 can have autonomous romance with
                // simDesc2.
                if (((simDesc1.Partner == simDesc2 && mActionType != ActionType.Decrease) ||
                    (simDesc1.Partner == null && simDesc2.Partner == null && simDesc1.CanHaveAutonomousRomance(simDesc2))))
                {
                    bool hasCommitmentIssues = simDesc1.TraitManager.HasElement(TraitNames.CommitmentIssues) || 
                        simDesc2.TraitManager.HasElement(TraitNames.CommitmentIssues);
                    // An unblocked Romance action always tries one step. With
                    // kChanceOfRepeatedRomance it tries a second, for example RomanticInterest to
                    // Partner to Fiancee, and keeps the first step if the second returns Default.
                    if (mActionType == ActionType.Romance && !hasCommitmentIssues)
                    {
                        newLTR = NextPositiveRomanceState(ltr.CurrentLTR, isAllPets);
                        if (newLTR != LongTermRelationshipTypes.Default)
                        {
                            if (RandomUtil.RandomChance(kChanceOfRepeatedRomance))
                            {
                                LongTermRelationshipTypes newLTR2 = NextPositiveRomanceState(newLTR, isAllPets);
                                if (newLTR2 != LongTermRelationshipTypes.Default)
                                {
                                    newLTR = newLTR2;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Every other case, including Romance blocked by CommitmentIssues, may
                        // escalate one step by chance. The step is kept only if the liking,
                        // already updated above, meets the target state's StoryProgressionEntry.
                        bool escalateRomantically = RandomUtil.RandomChance(kChanceOfRomanticEscalation);
                        if (escalateRomantically)
                        {
                            newLTR = NextPositiveRomanceState(ltr.CurrentLTR, isAllPets);
                            if (newLTR != LongTermRelationshipTypes.Default)
                            {
                                LTRData data = LTRData.Get(newLTR);
                                if (ltr.Liking < data.StoryProgressionEntry)
                                {
                                    newLTR = LongTermRelationshipTypes.Default;
                                }
                            }
                        }
                    }

                    // A step to Spouse is cancelled when the two sims live in different
                    // households.
                    if (newLTR == LongTermRelationshipTypes.Spouse &&
                        simDesc1.Household != simDesc2.Household)
                    {
                        newLTR = LongTermRelationshipTypes.Default;
                    }
                }
                else if (simDesc1.Partner == simDesc2 && mActionType == ActionType.Decrease)
                {
                    // Partners in a Decrease action step down the romance ladder only when liking
                    // has fallen below the current state's StoryProgressionExit.
                    LTRData data = LTRData.Get(ltr.CurrentLTR);
                    if (ltr.Liking < data.StoryProgressionExit)
                    {
                        newLTR = NextNegativeRomanceState(ltr.CurrentLTR, isAllPets);
                    }
                }
                if (newLTR != LongTermRelationshipTypes.Default)
                {
                    ltr.ForceChangeState(newLTR);
                    // Surname handling and the midlife-crisis marriage hook apply only when at
                    // least one of the two is not a pet.
                    if (newLTR == LongTermRelationshipTypes.Spouse &&
                        !isAllPets)
                    {
                        HandleMarriage(simDesc1, simDesc2);

                        MidlifeCrisisManager.OnBecameMarried(simDesc1, simDesc2);
                    }
                }
            }
        }

        /// <summary>
        /// A sim qualifies if teen or older and either has no partner, has no relationship record
        /// with that partner, or has a partner who is not its spouse.
        /// </summary>
        private static bool IsRomanceCandidate(SimDescription sim)
        {
            if (sim.TeenOrAbove)
            {
                if (sim.Partner == null)
                {
                    return true;
                }
                Relationship rel = Relationship.Get(sim, sim.Partner, false);
                if (rel == null)
                {
                    return true;
                }
                if (rel.LTR.CurrentLTR != LongTermRelationshipTypes.Spouse)
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            SimDescription simDescA = SimDescription.Find(mSimIdA);
            SimDescription simDescB = SimDescription.Find(mSimIdB);
            // A sim that can no longer be found is shown as "???".
            return base.ToString() + ": " + ((simDescA != null) ? simDescA.FullName : "???") +
                " + " + ((simDescB != null) ? simDescB.FullName : "???") + " -> " + mNewLTR.ToString();
        }

        /// <summary>
        /// Captures the first sim and the action type so that IsValid can be passed as a predicate
        /// to the selection methods.
        /// </summary>
        private class SimSearchContext
        {
            private SimDescription mChosenSim;
            private ActionType mActionType;

            public SimSearchContext(SimDescription chosenSim, ActionType actionType)
            {
                mChosenSim = chosenSim;
                mActionType = actionType;
            }

            /// <summary>
            /// Rejects the first sim itself. For Romance it accepts that sim's current partner, or,
            /// when neither sim has a partner, a sim that romance is allowed with and that has a
            /// romance step available; a sim partnered elsewhere is rejected. For Increase and
            /// Decrease it accepts only a sim whose friend or enemy table gives a step. Enemy
            /// counts as a step, so a decrease toward enemies passes this filter.
            /// </summary>
            public bool IsValid(SimDescription sim)
            {
                if (sim != mChosenSim)
                {
                    Relationship rel = Relationship.Get(sim, mChosenSim, false);
                    SimUtils.RelationshipSpec ltr = SimUtils.RelationshipSpec.MakeFrom(rel);
                    LongTermRelationshipTypes newLTRState = LongTermRelationshipTypes.Default;
                    bool includesPet = sim.IsPet || mChosenSim.IsPet;
                    bool isAllPets = sim.IsPet && mChosenSim.IsPet;
                    if (mActionType == ActionType.Romance)
                    {
                        if (mChosenSim.Partner == sim)
                        {
                            return true;
                        }
                        else if (mChosenSim.Partner == null && sim.Partner == null)
                        {
                            return mChosenSim.CanHaveAutonomousRomance(sim) &&
                                NextPositiveRomanceState(ltr.LTRName, isAllPets) != LongTermRelationshipTypes.Default;
                        }
                        return false;
                    }
                    else
                    {
                        if (mActionType == ActionType.Increase)
                        {
                            newLTRState = ChangeRelationship.NextPositiveFriendState(ltr.LTRName, includesPet);
                        }
                        if (mActionType == ActionType.Decrease)
                        {
                            newLTRState = ChangeRelationship.NextNegativeEnemyState(ltr.LTRName);
                        }
                        return newLTRState != LongTermRelationshipTypes.Default;
                    }
                }
                return false;
            }
        }
    }
}
