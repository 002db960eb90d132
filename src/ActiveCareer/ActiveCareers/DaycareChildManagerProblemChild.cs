/*
 * Tracks the daycare child marked as the problem child and the score that fixes it. A persisted
 * static ID marks that child: the constructor sets it, and cleanup, owner unselection or victory
 * clear it. The hidden trait and the motive are added along with it and removed on victory or
 * cleanup. When AddProblemChildScore brings the score to the cap, the owner is notified and the
 * owner and child are queued into a hug. A persisted alarm then pays a bonus at the daycare start
 * time on the next day.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class DaycareChildManagerProblemChild : DaycareChildManager
    {
        /// <summary>
        /// The always-persisted victory alarm calls back into this helper. It keeps SimDescription
        /// IDs instead of object references and looks them up only when the alarm fires.
        /// </summary>
        [PersistableAttribute]
        private class ProblemChildVictoryHelper
        {
            private ulong mDaycareOwnerId;
            private ulong mProblemChildId;
            private ulong mParentId;
            public AlarmHandle AlarmHandle;
            private ProblemChildVictoryHelper()
            {
            }
            public ProblemChildVictoryHelper(SimDescription daycareOwner, SimDescription problemChild, SimDescription parent)
            {
                mDaycareOwnerId = daycareOwner.SimDescriptionId;
                mProblemChildId = problemChild.SimDescriptionId;
                mParentId = parent.SimDescriptionId;
            }
            /// <summary>
            /// Runs when the alarm fires and looks up the owner, child and parent by ID. If the
            /// child and parent are still found and the owner's occupation is still a Daycare, it
            /// shows the reward notice and pays kProblemChildVictoryBonusSimoleans as a career
            /// bonus. The alarm is removed in every case, so the bonus is paid at most once.
            /// </summary>
            public void VictoryCallback()
            {
                SimDescription simDescription = SimDescription.Find(mDaycareOwnerId);
                Sim createdSim = simDescription.CreatedSim;
                SimDescription simDescription2 = SimDescription.Find(mProblemChildId);
                SimDescription simDescription3 = SimDescription.Find(mParentId);
                Daycare daycare = createdSim.Occupation as Daycare;
                if (simDescription2 != null && simDescription3 != null && daycare != null)
                {
                    createdSim.ShowTNSAndPlayStingIfSelectable(Daycare.LocalizeDaycareString("TnsMessage_ProblemChildVictoryReward", simDescription3, simDescription2, simDescription, Daycare.kProblemChildVictoryBonusSimoleans), StyledNotification.NotificationStyle.kGameMessagePositive, simDescription3, simDescription, string.Empty);
                    daycare.PayOwnerSim(Daycare.kProblemChildVictoryBonusSimoleans, GotPaidEvent.PayType.kCareerBonus);
                }
                createdSim.RemoveAlarm(this.AlarmHandle);
            }
        }
        /// <summary>
        /// Holds the fixed problem child, as actor, while it waits for the hug that
        /// AddProblemChildScore queues for the daycare owner, as target.
        /// </summary>
        private sealed class DaycareWaitForHug : Interaction<Sim, Sim>
        {
            private sealed class Definition : InteractionDefinition<Sim, Sim, DaycareChildManagerProblemChild.DaycareWaitForHug>
            {
                /// <summary>
                /// Always passes; within this class the interaction is queued only from
                /// AddProblemChildScore.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            private const float kHugGiveupTimeMinutes = 60f;
            public static readonly InteractionDefinition Singleton = new DaycareChildManagerProblemChild.DaycareWaitForHug.Definition();
            protected override bool Run()
            {
                this.StandardEntry();
                this.BeginCommodityUpdates();
                // The loop body runs at each step of 1. It ends with Finished once the child's
                // next queued interaction is the receiving side of a Friendly Hug. It ends with
                // TimedOut once the loop's lifetime passes 60, the value also held in
                // kHugGiveupTimeMinutes.
                bool result = this.DoLoop(ExitReason.Default, delegate(StateMachineClient smc, InteractionInstance.LoopData ld)
                {
                    SocialInteractionB socialInteractionB = base.Actor.InteractionQueue.GetNextInteraction() as SocialInteractionB;
                    if (socialInteractionB != null && socialInteractionB.ActionData.Key == "Friendly Hug")
                    {
                        base.Actor.AddExitReason(ExitReason.Finished);
                    }
                    if (ld.mLifeTime > 60f)
                    {
                        base.Actor.AddExitReason(ExitReason.TimedOut);
                    }
                }, null, 1f);
                // However the loop ended, the SoCold buff is removed and any Haunted ghost is
                // despawned on both the child and the owner before commodity updates close.
                this.Target.BuffManager.RemoveElement(BuffNames.SoCold);
                this.Actor.BuffManager.RemoveElement(BuffNames.SoCold);
                BuffHaunted.BuffInstanceHaunted buffInstanceHaunted = this.Target.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
                if (buffInstanceHaunted != null)
                {
                    buffInstanceHaunted.DeSpawnGhost();
                }
                buffInstanceHaunted = (this.Actor.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted);
                if (buffInstanceHaunted != null)
                {
                    buffInstanceHaunted.DeSpawnGhost();
                }
                base.EndCommodityUpdates(result);
                this.StandardExit();
                return result;
            }
        }
        private const string kDaycareOwnerHugSocialActionKey = "Friendly Hug";
        /// <summary>
        /// Upper bound for mProblemChildScore; reaching it makes IsSolved true.
        /// </summary>
        public const float kProblemChildScoreMax = 100f;
        /// <summary>
        /// Static and persisted, so only one problem child is registered at a time across all
        /// instances, and 0 means none. Each constructor call overwrites it.
        /// </summary>
        [PersistableStatic]
        private static ulong ProblemChildSimDescId;
        private float mProblemChildScore;
        public float ProblemChildScore
        {
            get
            {
                return this.mProblemChildScore;
            }
        }
        public bool IsSolved
        {
            get
            {
                return this.ProblemChildScore >= 100f;
            }
        }
        public bool FirstDaycareDay = true;
        private DaycareChildManagerProblemChild()
        {
        }
        public DaycareChildManagerProblemChild(SimDescription childSimDesc, Daycare daycare)
            : base(childSimDesc, daycare)
        {
            // Registers this child as the current problem child and adds the hidden trait. The
            // motive is created only if the child's sim is instantiated at this moment.
            this.SetDaycareProblemChild(childSimDesc.SimDescriptionId);
            childSimDesc.TraitManager.AddHiddenElement(TraitNames.DaycareProblemChildHiddenTrait);
            if (childSimDesc.CreatedSim != null)
            {
                childSimDesc.CreatedSim.Motives.CreateMotive(CommodityKind.BeDaycareProblemChild);
            }
        }
        public static bool HasProblemChild()
        {
            return DaycareChildManagerProblemChild.ProblemChildSimDescId != 0uL;
        }
        public static bool IsProblemChildStatic(ulong childSimDescId)
        {
            return DaycareChildManagerProblemChild.ProblemChildSimDescId == childSimDescId;
        }
        public static ulong GetProblemChildSimDescriptionId()
        {
            return DaycareChildManagerProblemChild.ProblemChildSimDescId;
        }
        private void SetDaycareProblemChild(ulong childSimDescId)
        {
            DaycareChildManagerProblemChild.ProblemChildSimDescId = childSimDescId;
        }
        /// <summary>
        /// Solving and unselection both clear the static ID, so this re-registers the child when
        /// the owner becomes selectable again, unless it is already solved.
        /// </summary>
        public void OnDaycareOwnerBecameSelectable()
        {
            if (!this.IsSolved)
            {
                this.SetDaycareProblemChild(this.ChildSimDescId);
            }
        }
        public void OnDaycareOwnerBecameUnselectable()
        {
            DaycareChildManagerProblemChild.ClearProblemChild();
        }
        /// <summary>
        /// Clears the static ID unconditionally, whichever child it currently names.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            this.RemoveProblemChildMotivesAndTraits();
            DaycareChildManagerProblemChild.ClearProblemChild();
        }
        /// <summary>
        /// Undoes the constructor's trait and motive. Nothing happens if the child ID no longer
        /// validates, and the motive is skipped if the sim isn't instantiated.
        /// </summary>
        private void RemoveProblemChildMotivesAndTraits()
        {
            if (SimDescription.ValidateSim(this.ChildSimDescId))
            {
                SimDescription childSimDescription = base.GetChildSimDescription();
                if (childSimDescription != null)
                {
                    childSimDescription.TraitManager.RemoveElement(TraitNames.DaycareProblemChildHiddenTrait);
                    if (childSimDescription.CreatedSim != null)
                    {
                        childSimDescription.CreatedSim.Motives.RemoveMotive(CommodityKind.BeDaycareProblemChild);
                    }
                }
            }
        }
        /// <summary>
        /// Positive amounts are ignored once the score reaches 100. When the daycare level is above
        /// 5 they are scaled by kSuperNannyFixingProblemChildMultipler. Zero or negative amounts
        /// bypass both checks and can lower the score.
        /// </summary>
        public void AddProblemChildScore(float score)
        {
            if (score > 0f)
            {
                if (this.mProblemChildScore >= 100f)
                {
                    return;
                }
                if (this.mDaycare.Level > 5)
                {
                    score *= Daycare.kSuperNannyFixingProblemChildMultipler;
                }
            }
            this.mProblemChildScore += score;
            // Reaching the cap triggers victory. For example, at 95, adding 10 at level 5 or below
            // gives 105, which is clamped to 100. Later positive calls return early, so this block
            // repeats only if a negative amount first drops the score below 100.
            if (this.mProblemChildScore >= 100f)
            {
                this.mProblemChildScore = 100f;
                SimDescription childSimDescription = base.GetChildSimDescription();
                Sim createdSim = childSimDescription.CreatedSim;
                this.RemoveProblemChildMotivesAndTraits();
                SimDescription parentSimDesc = base.GetParentSimDesc();
                Sim createdSim2 = this.mDaycare.OwnerDescription.CreatedSim;
                createdSim2.ShowTNSAndPlayStingIfSelectable(Daycare.LocalizeDaycareString("TnsMessage_ProblemChildVictory", parentSimDesc, childSimDescription, createdSim2.SimDescription), StyledNotification.NotificationStyle.kSimTalking, parentSimDesc, createdSim2.SimDescription, Daycare.kStingVictory);
                // The owner is queued to hug the child. The child is queued with DaycareWaitForHug
                // targeting the owner, so it stays put for that hug.
                SocialInteractionA.Definition interactionDefinition = new SocialInteractionA.Definition("Friendly Hug", new string[0], null, false);
                createdSim2.InteractionQueue.Add(interactionDefinition.CreateInstance(createdSim, createdSim2, Daycare.kDaycareInteractionPriority, false, false));
                createdSim.InteractionQueue.Add(DaycareChildManagerProblemChild.DaycareWaitForHug.Singleton.CreateInstance(createdSim2, createdSim, Daycare.kDaycareInteractionPriority, false, false));
                // The reward alarm fires at the daycare start time on the day after today. Its
                // handle is stored on the helper so VictoryCallback can remove it.
                DaysOfTheWeek whichDay = SimClock.DayAfter(SimClock.CurrentDayOfWeek);
                DaycareChildManagerProblemChild.ProblemChildVictoryHelper victoryHelper = new DaycareChildManagerProblemChild.ProblemChildVictoryHelper(createdSim2.SimDescription, childSimDescription, parentSimDesc);
                victoryHelper.AlarmHandle = createdSim2.AddAlarmDay(this.mDaycare.StartTime, whichDay, new AlarmTimerCallback(victoryHelper.VictoryCallback), "ProblemChildVictoryHelper VictoryCallback for " + childSimDescription, AlarmType.AlwaysPersisted);
                // After this, HasProblemChild returns false. OnDaycareOwnerBecameSelectable won't
                // re-register the child because IsSolved is now true.
                DaycareChildManagerProblemChild.ClearProblemChild();
                EventTracker.SendEvent(EventTypeId.kFixedProblemChild, this.mDaycare.OwnerSim, createdSim);
            }
        }
        private static void ClearProblemChild()
        {
            DaycareChildManagerProblemChild.ProblemChildSimDescId = 0uL;
        }
    }
}
