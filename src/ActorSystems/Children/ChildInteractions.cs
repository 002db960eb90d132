/*
 * Runs the child-care social interactions for babies and toddlers: taking a child from whoever
 * carries it, seating a toddler in a high chair to be fed, putting a child in a crib,
 * bottle-feeding a toddler on the floor, and an evil Sim stealing candy. Most Run methods pick a
 * target object or posture, then hand the real work to other interactions queued with AddNext or
 * PushAsContinuation, so returning true often means only that the follow-up was queued.
 * FeedOnFloor and DrinkBottle share one state machine: FeedOnFloor acquires it, enters both Sims,
 * and passes it to a DrinkBottle pushed onto the toddler's queue. The high chair and crib
 * interactions each choose the nearest empty object on the target's lot.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI.CAS;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.RouteDestinations;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Pools;

namespace Sims3.Gameplay.ActorSystems.Children
{
    /// <summary>
    /// Moves a child into the actor's arms. If someone else is carrying the child, that carrier is
    /// first made to put it down, with a wait of up to about 30 lifetime units. Then a posture
    /// transition makes the actor pick the child up.
    /// </summary>
    public sealed class TakeChild : SocialInteraction
    {
        public sealed class Definition : InteractionDefinition<Sim, Sim, TakeChild>, IUsableDuringBirthSequence, IUsableDuringFire
        {
            /// <summary>
            /// Imposes no conditions of its own and accepts every actor and target pair.
            /// </summary>
            protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static Definition Singleton = new Definition();

        /// <summary>
        /// Optional hooks that are passed to the pick-up transition. When both stay null, Run
        /// builds the transition without callbacks.
        /// </summary>
        private Callback mChildPickedUpCallbackSucceeded;

        private Callback mChildPickedUpCallbackFailed;

        /// <summary>
        /// This only takes effect if it is called before Run, because Run reads the fields once
        /// when it creates the transition.
        /// </summary>
        public void SetChildPickedUpCallbackSucceeded(Callback callback)
        {
            mChildPickedUpCallbackSucceeded = callback;
        }

        public void SetChildPickedUpCallbackFailed(Callback callback)
        {
            mChildPickedUpCallbackFailed = callback;
        }

        protected override bool Run()
        {
            // Only a child who is already being carried needs handing over. Otherwise Run goes
            // straight to the pick-up.
            if (Target.Posture is BeingCarriedPosture)
            {
                BeingCarriedPosture beingCarriedPosture = (BeingCarriedPosture)Target.Posture;

                Sim parent = beingCarriedPosture.Parent;
                // The actor already holds the child. Run returns true without queuing anything, so
                // neither callback is invoked.
                if (parent == base.Actor)
                {
                    return true;
                }

                // A proxy transition run by the current carrier with the child as target. Its
                // Standing precondition requires the carrier to end up standing.
                InteractionInstance interactionInstance = PostureTransitionProxyInteraction.Singleton.CreateInstance(Target, parent, GetPriority(), Autonomous, CancellableByPlayer);

                ChildUtils.SetPosturePrecondition(interactionInstance, CommodityKind.Standing);

                // AddNext places this directly after the carrier's current interaction rather than
                // at the back of the queue.
                parent.InteractionQueue.AddNext(interactionInstance);

                // Polls once per second. When the carrier no longer satisfies CarryingChild for
                // this child, the loop ends as Finished. If the carrier still holds the child at a
                // poll where mLifeTime is past 30, for example 31, it ends as TimedOut instead.
                DoLoop(ExitReason.Default, delegate(StateMachineClient unused, LoopData ld)
                {
                    if (!parent.Posture.Satisfies(CommodityKind.CarryingChild, Target))
                    {
                        base.Actor.AddExitReason(ExitReason.Finished);
                    }
                    else if (ld.mLifeTime > 30f)
                    {
                        base.Actor.AddExitReason(ExitReason.TimedOut);
                    }
                }, null, 1f);
            }

            // A timed-out wait means the child was never released, so no pick-up is attempted.
            if (Actor.HasExitReason(ExitReason.TimedOut))
            {
                return false;
            }

            InteractionInstance interactionInstance2 = null;
            // If either callback is set, the callback variant is used and both fields are passed,
            // even when one of them is null.
            if (mChildPickedUpCallbackSucceeded == null && mChildPickedUpCallbackFailed == null)
            {
                interactionInstance2 = PostureTransitionProxyInteraction.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
            }
            else
            {
                interactionInstance2 = PostureTransitionProxyInteraction.Singleton.CreateInstanceWithCallbacks(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer, null, mChildPickedUpCallbackSucceeded, mChildPickedUpCallbackFailed);
            }

            // Requires the actor to end in a CarryingChild posture with this child as the target.
            ChildUtils.SetPosturePrecondition(interactionInstance2, CommodityKind.CarryingChild, CommodityKind.IsTarget);

            // The pick-up runs as a continuation after Run has returned true. Its success or
            // failure shows only through the callbacks.
            Actor.InteractionQueue.PushAsContinuation(interactionInstance2, true);

            return true;
        }
    }

    /// <summary>
    /// Places a toddler in the nearest empty high chair, then feeds it there. The feeding is
    /// chained through a callback so that it runs after the seating.
    /// </summary>
    internal sealed class FeedToddlerInHighChair : Interaction<Sim, Sim>
    {
        private sealed class Definition : InteractionDefinition<Sim, Sim, FeedToddlerInHighChair>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The target must be a toddler that is not already in a high chair. It must be
                // either carried by this actor or fail the BeingCarried check with no specific
                // carrier. At least one empty high chair must exist on the target's lot.
                if (target.SimDescription.Toddler && !target.Posture.Satisfies(CommodityKind.InHighChair, target) && (target.Posture.Satisfies(CommodityKind.BeingCarried, a) || !target.Posture.Satisfies(CommodityKind.BeingCarried, null)))
                {
                    IHighChair[] objects = Queries.GetObjects<IHighChair>(target.LotCurrent);
                    foreach (IHighChair highChair in objects)
                    {
                        if (highChair.IsEmpty())
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// The feeding instance is built in Run and pushed later by FeedInChairCallback.
        /// </summary>
        private InteractionInstance mFeedInst;

        /// <summary>
        /// A lone chair is used only if it is empty. With several chairs, the nearest empty one
        /// wins by squared distance, which ranks the same as true distance. For example, chairs at
        /// squared distances 9 and 4 give the one at 4. Because the comparison is strict, the first
        /// chair found wins a tie. The lot is queried again because chairs may have filled since
        /// Test ran.
        /// </summary>
        protected override bool Run()
        {
            IHighChair[] objects = Queries.GetObjects<IHighChair>(Target.LotCurrent);
            float num = float.MaxValue;
            IHighChair highChair = null;
            if (objects.Length == 1)
            {
                if (objects[0].IsEmpty())
                {
                    highChair = objects[0];
                }
            }
            else
            {
                IHighChair[] array = objects;
                foreach (IHighChair highChair2 in array)
                {
                    if (!highChair2.IsEmpty())
                    {
                        continue;
                    }

                    float num2 = (highChair2.Position - Target.Position).LengthSqr();
                    if (!(num2 < num))
                    {
                        continue;
                    }

                    num = num2;
                    highChair = highChair2;
                }
            }

            // No empty chair is left, for example because another toddler took the last one after
            // Test, so Run fails.
            if (highChair == null)
            {
                return false;
            }

            BeginCommodityUpdates();

            // mFeedInst is assigned before the put-in interaction is queued. This ensures the
            // field is set by the time FeedInChairCallback can fire.
            InteractionInstance interactionInstance = highChair.PutInChair(Actor, FeedInChairCallback);

            mFeedInst = highChair.FeedToddlerInChair(Actor);

            Actor.InteractionQueue.AddNext(interactionInstance);

            // Commodity updates bracket only the queuing here. The seating and feeding happen in
            // the queued interactions.
            EndCommodityUpdates(succeeded: true);

            return true;
        }

        /// <summary>
        /// Invoked by the put-in interaction. Its parameters are unused, and it only chains the
        /// prepared feeding after the seating.
        /// </summary>
        private void FeedInChairCallback(Sim s, float x)
        {
            Actor.InteractionQueue.PushAsContinuation(mFeedInst, true);
        }
    }

    /// <summary>
    /// Puts a baby or toddler into the nearest empty crib on its lot, with nothing chained
    /// afterwards.
    /// </summary>
    internal sealed class PutChildInCrib : Interaction<Sim, Sim>
    {
        private sealed class Definition : InteractionDefinition<Sim, Sim, PutChildInCrib>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The same conditions as the high chair test, but it accepts babies as well as
                // toddlers and checks for InCrib and empty cribs.
                if (target.SimDescription.ToddlerOrBelow && !target.Posture.Satisfies(CommodityKind.InCrib, target) && (target.Posture.Satisfies(CommodityKind.BeingCarried, a) || !target.Posture.Satisfies(CommodityKind.BeingCarried, null)))
                {
                    ICrib[] objects = Queries.GetObjects<ICrib>(target.LotCurrent);
                    foreach (ICrib crib in objects)
                    {
                        if (crib.IsEmpty())
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// A tired or exhausted child gets a bed-time label whose key is "PutToBed" followed by
            /// the target's age. Any other child gets the plain "PutInCrib" label.
            /// </summary>
            protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
            {
                if (target.BuffManager.HasElement(BuffNames.Tired) || target.BuffManager.HasElement(BuffNames.Exhausted))
                {
                    return ChildUtils.Localize(target.IsFemale, "PutToBed" + target.SimDescription.Age, target);
                }

                return ChildUtils.Localize(target.IsFemale, "PutInCrib");
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Chooses a crib with the same lone-object and nearest-empty rules as
        /// FeedToddlerInHighChair.Run, and fails if none is empty.
        /// </summary>
        protected override bool Run()
        {
            ICrib[] objects = Queries.GetObjects<ICrib>(Target.LotCurrent);
            float num = float.MaxValue;
            ICrib crib = null;
            if (objects.Length == 1)
            {
                if (objects[0].IsEmpty())
                {
                    crib = objects[0];
                }
            }
            else
            {
                ICrib[] array = objects;
                foreach (ICrib crib2 in array)
                {
                    if (!crib2.IsEmpty())
                    {
                        continue;
                    }

                    float num2 = (crib2.Position - Target.Position).LengthSqr();
                    if (!(num2 < num))
                    {
                        continue;
                    }

                    num = num2;
                    crib = crib2;
                }
            }

            if (crib == null)
            {
                return false;
            }

            BeginCommodityUpdates();

            // The crib's own interaction does the placement and runs as a continuation of this
            // one.
            InteractionInstance interactionInstance = crib.PutInCrib(Actor);

            Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);

            EndCommodityUpdates(succeeded: true);

            return true;
        }
    }
    /// <summary>
    /// Adds nothing to SocialInteraction.
    /// </summary>
    public class CarriedChildInteractionA : SocialInteraction
    {
    }

    /// <summary>
    /// The receiving side of a carried-child social interaction. Its definition forces a carried
    /// posture on every instance it creates.
    /// </summary>
    public class CarriedChildInteractionB : SocialInteractionB
    {
        public class Definition : NoAgeCheckDefinition
        {
            public Definition(string name)
                : base(name, false)
            {
            }

            public Definition()
            {
            }

            /// <summary>
            /// The instance from the base class has its posture preconditions replaced by a single
            /// option. The option requires BeingCarried, with weight 1, and the IsTarget check.
            /// </summary>
            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                InteractionInstance result = base.CreateInstance(ref parameters);

                PosturePreconditionSetData posturePreconditionSetData = new PosturePreconditionSetData(CommodityKind.BeingCarried, 1f);

                posturePreconditionSetData.AddCheck(CommodityKind.IsTarget);

                PosturePreconditionOptionsData posturePreconditionOptionsData = new PosturePreconditionOptionsData();

                posturePreconditionOptionsData.AddOption(posturePreconditionSetData);

                result.PosturePreconditions = new PreconditionOptions(posturePreconditionOptionsData);

                return result;
            }
        }
    }

    /// <summary>
    /// A toddler on the floor is given a bottle. The Sims animate together, then the toddler drinks
    /// through a DrinkBottle that shares this state machine.
    /// </summary>
    internal sealed class FeedOnFloor : SocialInteraction
    {
        private sealed class Definition : InteractionDefinition<Sim, Sim, FeedOnFloor>, IOverridesAgeTests
        {
            public SpecialCaseAgeTests GetSpecialCaseAgeTests()
            {
                return SpecialCaseAgeTests.IfOtherHouseholdOnlyAtTargetsHomeAndWhenFriendly;
            }

            /// <summary>
            /// The floor-interaction test from ChildUtils runs first, followed by the shared test
            /// with duplicate checks turned on.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!ChildUtils.TestInteractionWithChildOnFloor(a, target, isAutonomous))
                {
                    return false;
                }

                return Test(target, isAutonomous, checkForDuplicateInteractions: true);
            }

            /// <summary>
            /// Shared by the definition test, which runs the duplicate checks, and the instance
            /// Test, which skips them. Any Sim that is not a toddler is rejected.
            /// </summary>
            public static bool Test(Sim target, bool isAutonomous, bool checkForDuplicateInteractions)
            {
                if (!target.SimDescription.Toddler)
                {
                    return false;
                }

                if (checkForDuplicateInteractions)
                {
                    // Rejects a toddler that already has a DrinkBottle queued, or whose head
                    // interaction is linked to another FeedOnFloor.
                    if (target.InteractionQueue.HasInteractionOfType(DrinkBottle.Singleton))
                    {
                        return false;
                    }

                    InteractionInstance headInteraction = target.InteractionQueue.GetHeadInteraction();
                    if (headInteraction != null && headInteraction.LinkedInteractionInstance != null && headInteraction.LinkedInteractionInstance.InteractionDefinition == Singleton)
                    {
                        return false;
                    }
                }

                // Autonomous feeding is refused while the toddler sits in a high chair.
                // Player-directed feeding there is still allowed.
                if (isAutonomous && target.Posture != null && target.Posture.Container is IHighChair)
                {
                    return false;
                }

                return true;
            }
        }

        [Tunable]
        [TunableComment("Positive float.  The amount of LTR liking increase between the two sims from feeding.")]
        private static float kLTRLikingDelta = 10f;

        public static readonly InteractionDefinition Singleton = new Definition();

        public override bool Test()
        {
            return Definition.Test(Target, Autonomous, false);
        }

        protected override bool Run()
        {
            // A True or False result from the floor setup ends Run at once. Any other result
            // continues with the animation.
            switch (ChildUtils.StartInteractionWithChildOnFloor(this, "TakeBottle"))
            {
                case ChildUtils.Return.True:
                    return true;
                case ChildUtils.Return.False:
                    return false;
            }

            // The state machine is acquired on the toddler, so it can outlive this interaction's
            // role as feeder.
            mCurrentStateMachine = StateMachineClient.Acquire(Target, "GiveBottle");
            SetActorAndEnter("x", Actor, "Enter");
            SetActorAndEnter("y", Target, "Enter");

            BeginCommodityUpdates();

            AnimateJoinSims("GiveBottle");

            InteractionPriority priority = GetPriority();
            // A priority below UserDirected is replaced with NonCriticalNPCBehavior, valued at
            // HungerIntensity times the toddler's hunger maximum. If there is no tuning, the
            // maximum counts as 1, so a maximum of 100 gives 100 × HungerIntensity. Higher
            // priorities pass to the bottle unchanged.
            if (priority.Level < InteractionPriorityLevel.UserDirected)
            {
                MotiveTuning motiveTuning = Target.GetMotiveTuning(CommodityKind.Hunger);
                float priorityValue = ((motiveTuning != null) ? motiveTuning.Max : 1f);
                priority = new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, ScoringFunctionsForBabiesAndToddlers.HungerIntensity * priorityValue);
            }

            Actor.CheckAndAddDislikesChildrenBuff(Target);

            // The toddler drinks with itself as the target. Handing over the machine lets
            // DrinkBottle request its states without entering the Sims again.
            DrinkBottle drinkBottle = DrinkBottle.Singleton.CreateInstance(Target, Target, priority, false, true) as DrinkBottle;
            drinkBottle.mCurrentStateMachine = mCurrentStateMachine;
            Target.InteractionQueue.PushAsContinuation(drinkBottle, true);

            // The feeder leaves the machine so that only the toddler, as "y", remains for the
            // drinking states.
            mCurrentStateMachine.RemoveActor("x");

            EndCommodityUpdates(succeeded: true);

            ChildUtils.UpdateRelationshipWithChild(Actor, Target, kLTRLikingDelta);

            return ChildUtils.FinishInteractionWithChildOnFloor(this);
        }
    }
    /// <summary>
    /// An evil Sim takes candy from a baby or toddler. The child cries, nearby onlookers react with
    /// shock, and the thief gets a buff and extra weight.
    /// </summary>
    public class StealCandy : SocialInteraction
    {
        private sealed class Definition : InteractionDefinition<Sim, Sim, StealCandy>, IOverridesAgeTests
        {
            public SpecialCaseAgeTests GetSpecialCaseAgeTests()
            {
                return SpecialCaseAgeTests.None;
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!ChildUtils.TestInteractionWithChildOnFloor(a, target, isAutonomous))
                {
                    return false;
                }

                // The actor needs the Evil trait, and the target must be a baby or toddler.
                // Autonomous use is barred when the actor is the target's parent or step-parent.
                return a.HasTrait(TraitNames.Evil) && target.SimDescription.ToddlerOrBelow && (!isAutonomous || !target.Genealogy.IsParentOrStepParent(a.Genealogy));
            }
        }

        [Tunable]
        [TunableComment("Range: Distance.  Description:  Distance at which other Sims will react with horror when seeing evil Sim steal.")]
        private static float kReactionRange = 5f;

        [Tunable]
        [TunableComment("Range:  Sim minutes.  Description:  Minutes baby/toddler should cry after candy is stolen.")]
        private static float kCryMinutes = 15f;

        [Tunable]
        [TunableComment("Range:  Fat percentage.  Description:  Fat percentage gain from eating lollipops.  As demonstrated in the Sims 3 Trailer.")]
        private static float kFatPercentageGain = 0.05f;

        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            switch (ChildUtils.StartInteractionWithChildOnFloor(this, "HaveCandyStolen"))
            {
                case ChildUtils.Return.True:
                    return true;
                case ChildUtils.Return.False:
                    return false;
            }

            EnterStateMachine("socialTrait_evil", "Enter", "x");

            BeginCommodityUpdates();

            // A baby is animated only from the actor's side, followed by a 110-unit sleep. A
            // toddler is joined into the machine as "y" and animated with the actor.
            if (Target.SimDescription.Baby)
            {
                AnimateSimNoYield("StealCandyBaby");
                Simulator.Sleep(110u);
            }
            else
            {
                SetActor("y", Target);
                mCurrentStateMachine.EnterState("y", "Enter");
                AnimateJoinSims("StealCandyToddler");
            }

            Actor.BuffManager.AddElement(BuffNames.FiendishlyDelighted, Origin.FromStealingCandyFromBaby);

            EventTracker.SendEvent(EventTypeId.kStoleCandyFromBaby, Actor, Target);

            TimedCry.StartCrying(Target, "CryAfterCandyStolen", kCryMinutes, IdleManager.CryingReasons.StolenCandy);
            // Onlookers are Sims within kReactionRange of the actor who are children or older, who
            // are neither the actor nor the target, and who share a room with either of them.
            foreach (Sim item in Queries.GetObjects<Sim>(Actor.Position, kReactionRange))
            {
                if (item != Actor && item != Target && item.SimDescription.ChildOrAbove && (item.RoomId == Actor.RoomId || item.RoomId == Target.RoomId))
                {
                    item.PlayReaction(ReactionTypes.Shocked, Actor, ReactionSpeed.AfterInteraction);
                }
            }

            EndCommodityUpdates(succeeded: true);

            // The floor interaction is finished before the baby's exit animation. Its result is
            // kept and returned at the end.
            bool result = ChildUtils.FinishInteractionWithChildOnFloor(this);

            if (Target.SimDescription.Baby)
            {
                AnimateSim("ExitBaby");
            }

            // Adds kFatPercentageGain to the actor's weight, 0.05 by default, and leaves fitness
            // as it is.
            Actor.SimDescription.SetBodyShape(Actor.SimDescription.Weight + kFatPercentageGain, Actor.SimDescription.Fitness);

            return result;
        }
    }

    /// <summary>
    /// The toddler side of bottle feeding. It depends on mCurrentStateMachine having been set by
    /// FeedOnFloor before it was pushed.
    /// </summary>
    internal sealed class DrinkBottle : Interaction<Sim, IGameObject>
    {
        private sealed class Definition : InteractionDefinition<Sim, IGameObject, DrinkBottle>
        {
            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        [Tunable]
        [TunableComment("Range: Sim minutes.  Description:  How long it takes the Sim to drink the bottle.")]
        private static float kEatFoodTime = 15f;

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Look-ats stay off while drinking and are restored when the loop ends. Cleanup restores
        /// them as well if the interaction stops early.
        /// </summary>
        protected override bool Run()
        {
            Actor.LookAtManager.DisableLookAts();

            BeginCommodityUpdates();

            mCurrentStateMachine.RequestState("y", "Drink");

            bool flag = DoLoop(ExitReason.Default, LoopDelegate, null);

            mCurrentStateMachine.RequestState("y", "Exit");

            EndCommodityUpdates(flag);

            Actor.LookAtManager.EnableLookAts();

            return flag;
        }

        /// <summary>
        /// Skips the look-at reset for a destroyed Sim.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (!Actor.HasBeenDestroyed)
            {
                Actor.LookAtManager.EnableLookAts();
            }
        }

        /// <summary>
        /// Each tick closes part of the gap to maximum hunger, dividing it by max(1, kEatFoodTime −
        /// lifetime + 1). With hunger at 40 of 100, lifetime 0 and 15 minutes, the change is 60 /
        /// 16 = 3.75. Once lifetime reaches 15 the divisor is 1, so any remaining gap is filled.
        /// The loop finishes once lifetime exceeds kEatFoodTime.
        /// </summary>
        private void LoopDelegate(StateMachineClient smc, LoopData loopData)
        {
            float value = Actor.Motives.GetValue(CommodityKind.Hunger);
            float max = Actor.Motives.GetMax(CommodityKind.Hunger);
            Actor.Motives.ChangeValue(CommodityKind.Hunger, (max - value) / Math.Max(1f, kEatFoodTime - loopData.mLifeTime + 1f));
            if (loopData.mLifeTime > kEatFoodTime)
            {
                Actor.AddExitReason(ExitReason.Finished);
            }
        }
    }
}
