/*
 * Models a Sim carrying a baby or toddler from both sides, plus a toddler walking posture.
 * CarryingChildPosture is the parent's side and BeingCarriedPosture is the child's side; both hold
 * the same Child and Parent, and the child side relies on the parent side owning and disposing the
 * shared state machine. The parent leaves carrying through GetStandingTransition, which returns a
 * go-home, an autonomy-chosen put-down, or a forced PutDownChild. The child leaves through
 * PushPutDownOnParent, which queues a linked PutDownChild on the carrier and then waits for the
 * child to stop being carried. WalkingToddlerPosture is entered and left through its StandUp and
 * SitDown interactions, and its Idle pops back to the posture below it.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI.Controller;
using Slot=Sims3.SimIFace.Slot;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.ActorSystems.Children
{
    /// <summary>
    /// Parent-side posture. Its Container is the carried child. The constructor pauses the
    /// DislikesChildren buff, and both OnExitPosture and OnReset unpause it.
    /// </summary>
    public class CarryingChildPosture : Posture
    {
		#region Data
		/// <summary>
		/// Passed to AddShortTermDesireToSocializeWith in AddSocialBoost. RemoveSocialBoost clears
		/// it, and ExitPostureViaCurrentInteraction calls RemoveSocialBoost.
		/// </summary>
		[Tunable, TunableComment("Range: positive decimals  Description: the bonus to give interactions with the child a Sim is carrying.")]
		private static float CarriedChildAutonomyBoost = 100.0f;

        public Sim Child;
        public Sim Parent;
        /// <summary>
        /// OnReset resets this stroller. BeingCarriedPosture.Stroller reads it through the parent's
        /// CarryingChildPosture.
        /// </summary>
        public Stroller Stroller;
        /// <summary>
        /// Holds only the object id. The PreferredStroller getter resolves the id on every read,
        /// and assigning null stores InvalidObjectGuid.
        /// </summary>
        ObjectGuid mPreferredStroller;
        public Stroller PreferredStroller
        {
            get { return mPreferredStroller.ObjectFromId<Stroller>(); }
            set
            {
                if (value == null)
                    mPreferredStroller = ObjectGuid.InvalidObjectGuid;
                else
                    mPreferredStroller = value.ObjectId;
            }
        }
		#endregion Data

        private CarryingChildPosture()
        {
        }

        public CarryingChildPosture(Sim parent, Sim child, StateMachineClient smc)
            : base(smc)
        {
            this.Child = child;
            this.Parent = parent;

            // Pauses the buff only when the parent has the trait. Exit and reset call UnpauseBuff
            // regardless of the trait.
            if ( parent.HasTrait(TraitNames.DislikesChildren) ) {
                parent.BuffManager.AddElementPaused(BuffNames.DislikesChildren
                    , Origin.FromTalkingWithChildren
                    );
                }
            }

        public override bool PerformIdleLogic
        {
            get { return true; }
        }

        public override bool AllowsReactionOverlay()
        {
            return true;
        }

        public override bool AllowsNormalSocials()
        {
            return true;
        }

        public override bool AllowsRouting()
        {
            return true;
        }

        protected override void PopulateInteractions()
        {
        }

        /// <summary>
        /// Returns the child, so the IsTarget case in Satisfaction matches only the carried child.
        /// </summary>
        public override IGameObject Container
        {
            get { return Child; }
        }

        public override string Name
        {
            // Appends the child's age to the key, so a carried baby and a carried toddler get
            // different localized names.
            get { return Localization.LocalizeString(this.Child.IsFemale, "Gameplay/Actors/Postures:Carrying" + this.Child.SimDescription.Age, this.Child); }
        }

        public override float Satisfaction(CommodityKind condition, IGameObject target)
        {
            // Carrying, CarryingChild and MayCarryChild always score 1. IsTarget scores 1 only for
            // the carried child, and IsSim scores 1 for any Sim target. ToddlerCanExitPosture
            // scores 0.5 here but 1 in the other two postures. Every other case scores 0.
            switch (condition)
            {
                case CommodityKind.CarryingObject:
                case CommodityKind.CarryingChild:
                    return 1.0f;

                case CommodityKind.IsTarget:
                    if (target == this.Container)
                    {
                        return 1.0f;
                    }
                    break;

                case CommodityKind.ToddlerCanExitPosture:
                    return 0.5f;

                case CommodityKind.IsSim:
                    if (target is Sim)
                        return 1.0f;
                    break;

                case CommodityKind.MayCarryChild:
                    return 1.0f;
            }

            return 0.0f;
        }

        /// <summary>
        /// Picks the interaction that takes the parent out of carrying. The first branch covers
        /// autonomous routing off a non-home lot with the child of the same household, where the
        /// child could be left behind. The normal path runs an autonomy search. A forced
        /// PutDownChild is the fallback.
        /// </summary>
        public override InteractionInstance GetStandingTransition()
        {
            InteractionInstance headInteraction = Parent.InteractionQueue.GetHeadInteraction();
            InteractionInstance newII = null;

            bool leftPeople;
            Sim unleavedSim;
            int unleavedCaregiversRemaining;

            //
            // Error:  If the child is not old enough to be left alone at the new lot, then
            //      we can't permit the next action to be autonomous routing off this lot -
            //      that would leave the child alone somewhere.
            //      In that case, we need to drop the autonomous routing action so that
            //      a new action can be found.
            // We need to check "!= null" because sometimes GetHeadInteraction() reports
            //      an interaction that can't be found in a SQ.
            if ((headInteraction != null) && (headInteraction.Target != null)
                && ChildUtils.ShouldApplyAutonomousOffLotToddlerRoutingRules( Parent, headInteraction )
                && (Parent.LotCurrent != Parent.LotHome)
                && (headInteraction.Target.LotCurrent != Parent.LotCurrent)
                && ( Child.Household == Parent.Household )
                ) {
                // If the child will be left alone somewhere, AND there is no other adult
                // available, then head back home.
                if( !CaregiverRoutingMonitor.EnoughCaregiversRemain(
                        Parent.Household
                        , Parent.LotCurrent
                        , null // no hypothetical positioning
                        , false // hypothetical does not delete child
                        , out leftPeople
                        , out unleavedCaregiversRemaining
                        , out unleavedSim )
                        || (unleavedCaregiversRemaining == 1) )
                    {    // start of error handler
                    // Taken both when EnoughCaregiversRemain fails and when it reports exactly one
                    // unleaved caregiver. The destination is the child's home lot, not the
                    // parent's.
                    Lot homeLot = Child.LotHome;
                    if (homeLot != null)
                        newII = GoHome.Singleton.CreateInstance( homeLot
                            , Parent
                            , new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior)
                            , headInteraction.Autonomous
                            , headInteraction.CancellableByPlayer
                            );
                    else // no home
                        newII = Sim.GoToVirtualHome.Singleton.CreateInstance(
                            Parent
                            , Parent
                            , new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior)
                            , headInteraction.Autonomous
                            , headInteraction.CancellableByPlayer
                            );
                    // Returns early, so the autonomy search and the scorer modifier below are
                    // never reached on this path.
                    return newII;
                    }   // if child will be left alone
                }

            CommodityKind requestedCommodity = CommodityKind.Standing;
            // Standing is kept only when the head interaction targets the child. Otherwise the
            // parent must put the child down. For example, a null head interaction with a baby
            // gives PutDownBaby.
            if ((headInteraction == null) || (headInteraction.Target != Child))
                { // We're short-cutting out because of something else we're doing.
                if (Child.SimDescription.Baby)
                    requestedCommodity = CommodityKind.PutDownBaby;
                else
                    requestedCommodity = CommodityKind.PutDownToddler;
                }

            if (headInteraction != null && headInteraction.PosturePreconditions != null)
            {
                // Only the first precondition set whose commodity matches is used, because of the
                // break. The helper scores postures against the head interaction's target during
                // the search.
                foreach (PreconditionSet set in headInteraction.PosturePreconditions.Sets)
                {
                    if (set.Commodity == requestedCommodity)
                    {
                        FindTransitionInteractionHelper helper = new FindTransitionInteractionHelper(headInteraction, headInteraction.Target);
                        Parent.Autonomy.InteractionScorer.InteractionModifier = new InteractionScorer.EvaluateInteraction(helper.CalculatePostureCheckScore);
                        helper.mSet = set;
                        break;
                    }
                }
            }

            newII = Parent.Autonomy.FindBestActionForCommodityOnLot(
                requestedCommodity
                , Parent.LotCurrent
                , AutonomySearchType.PositionArchetype
                );
            // The modifier is set on the parent's shared InteractionScorer. Clearing it right
            // after the search keeps it out of every later scoring pass for this Sim.
            Parent.Autonomy.InteractionScorer.InteractionModifier = null;

            // If there aren't any interactions available at all, force a putdown.
            if (newII == null)
            {
                // Reached when the search finds nothing. The put-down uses the parent's inherited
                // priority, is not autonomous, and can be cancelled by the player.
                newII = PutDownChild.Singleton.CreateInstance(
                    Child
                    , Parent
                    , Parent.InheritedPriority()
                    , false
                    , true );
            }

            return newII;
        }

        public override BridgeOrigin Idle()
        {
            base.Idle();

            // Moves both actors to Carry and then to their idle states. The returned origin starts
            // at the Carry state of this same state machine.
            CurrentStateMachine.RequestState(false, "x", "Carry");
            CurrentStateMachine.RequestState(true, "y", "Carry");

            CurrentStateMachine.RequestState(false, "x", "IdleX");
            CurrentStateMachine.RequestState(true, "y", "IdleY");

            return new BridgeOrigin(CurrentStateMachine, null, true, new string[]{ "Carry" });
        }

        public override void Shoo(bool yield, List<Sim> shooedSims)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override ScriptPosture GetSacsPostureParameter()
        {
            return ScriptPosture.kPostureCarryBaby;
        }

        /// <summary>
        /// Resets the stroller and replaces the child's posture with whatever its own OnReset
        /// returns. It then disposes the state machine, which the child's posture only drops its
        /// reference to. Returning null leaves the parent with no posture.
        /// </summary>
        public override Posture OnReset(IGameObject objectBeingReset)
        {
            // Make sure our stroller also gets reset just in case it's waiting for us and currently on
            // a different lot
            if (this.Stroller != null)
            {
                this.Stroller.SetObjectToReset();
            }

            // Make sure our child gets reset
            if (this.Child != null && this.Child.Posture != null)
            {
                this.Child.Posture = this.Child.Posture.OnReset(objectBeingReset);
            }

            if (this.CurrentStateMachine != null)
            {
                this.CurrentStateMachine.Dispose();
                this.CurrentStateMachine = null;
            }

            // Restore buffs we turned off
            Parent.BuffManager.UnpauseBuff(BuffNames.DislikesChildren);

            // Return null when reset
            return null;
        }

        public override void OnExitPosture()
        {
            if (this.Child != null && this.Child.Posture != null)
            {
                this.Child.Posture.Satisfies(CommodityKind.BeingCarried, Parent);
            }

            // Disposes the state machine before base.OnExitPosture runs, which matches the reset
            // path.
            if (this.CurrentStateMachine != null)
            {
                this.CurrentStateMachine.Dispose();
                this.CurrentStateMachine = null;
            }

            // Restore buffs we turned off
            Parent.BuffManager.UnpauseBuff(BuffNames.DislikesChildren);

            base.OnExitPosture();
        }

        public void AddSocialBoost()
        {
            // Raises the parent's short-term wish to socialize with the carried child by the
            // tunable amount.
            this.Parent.SocialComponent.AddShortTermDesireToSocializeWith(this.Child, CarryingChildPosture.CarriedChildAutonomyBoost);
        }

        public void RemoveSocialBoost()
        {
            this.Parent.SocialComponent.RemoveShortTermDesireToSocializeWith(this.Child);
        }

        public void SnapToddler(IGameObject target)
        {
            SnapToddler(target, Slot.RoutingSlotStart);
        }

        /// <summary>
        /// Unparents the child first so it can be placed freely. Slot.RoutingSlotStart means "no
        /// slot": the child takes the target's own position and forward vector instead of a slot's.
        /// </summary>
        public void SnapToddler(IGameObject target, Slot slotForPosAndOri)
        {
            Child.UnParent();
            if (slotForPosAndOri == Slot.RoutingSlotStart)
            {
                Child.SetPosition(target.Position);
                Child.SetForward(target.ForwardVector);
                return;
            }
            Child.SetPosition(target.GetSlotPosition(slotForPosAndOri));
            Child.SetForward(target.GetForwardOfSlot(slotForPosAndOri));
        }

        /// <summary>
        /// Removes the social boost, pops the child's posture and then the parent's, and only then
        /// snaps the child. Placement therefore happens after both carry postures are gone.
        /// </summary>
        public void ExitPostureViaCurrentInteraction(IGameObject target, Slot slotForPosAndOri)
        {
            RemoveSocialBoost();

            Child.PopPosture();
            Parent.PopPosture();

            SnapToddler(target, slotForPosAndOri);
        }

        public void ExitPostureViaCurrentInteraction(IGameObject target)
        {
            ExitPostureViaCurrentInteraction(target, Slot.RoutingSlotStart);
        }

        internal void AnimateInteractionWithCarriedChild(string stateName)
        {
            // Drives the parent-owned state machine for actor "x" into the named state.
            CurrentStateMachine.RequestState("x", stateName);
        }
    }

    /// <summary>
    /// Child-side posture. Its Container is the carrier. It allows no routing, no normal socials
    /// and no idle logic. It offers PushPutDownOnParent on the child, and its standing transition
    /// is a self-targeted PushPutDownOnParent.
    /// </summary>
    public class BeingCarriedPosture : BabyToddlerPosture
    {
		/// <summary>
		/// Used only in GetPostureMotiveDecayUpdate, and only while the parent is rocking.
		/// </summary>
		[Tunable, TunableComment("Range: Social boost per hour. Description: Social motive delta for Child when Parent is rocking in Rocking Chair.")]
        private static float kRockingSocialPerHour = 75;

        public Sim Child;
        public Sim Parent;

        private BeingCarriedPosture()
        {
        }

        public BeingCarriedPosture(Sim parent, Sim child, StateMachineClient smc)
            : base(child, smc)
        {
            this.Child = child;
            this.Parent = parent;
        }

        /// <summary>
        /// Allows the display, for child, of emotions and flustered reactions involving
        /// the Sim doing the lifting/carrying/throwing at the child.
        /// </summary>
        public override bool AllowsReactionOverlay()
        {
            return true;
        }

        /// <summary>
        /// Does not allow social interactions while being carried.
        /// </summary>
        public override bool AllowsNormalSocials()
        {
            return false;
        }

        public override bool AllowsRouting()
        {
            return false;
        }

		public override bool PerformIdleLogic
		{
			get { return false; }
		}

        protected override void PopulateInteractions()
        {
            // Targets the child, so the put-down request is offered on the carried child itself.
            AddInteraction(PushPutDownOnParent.Singleton, Child);
        }

        public override IGameObject Container
        {
            get { return Parent; }
        }

        public override string Name
        {
            get { return Localization.LocalizeString(this.Child.IsFemale, "Gameplay/Actors/Postures:BeingCarried"); }
        }

        /// <summary>
        /// Run either by the carried child on itself or autonomously by another Sim. It queues a
        /// linked PutDownChild on the carrier and waits until the child is no longer carried.
        /// </summary>
        public sealed class PushPutDownOnParent : Interaction<Sim, Sim>
        {
            private Sim Child;
            private Sim Parent;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The age-test override stops a baby from being the actor, while a toddler may still
            /// request its own put-down.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, BeingCarriedPosture.PushPutDownOnParent>, IOverridesAgeTests
            {
                protected override bool Test( Sim a, Sim target, bool isAutonomous
                                , ref GreyedOutTooltipCallback greyedOutTooltipCallback
                                )
                {
                    if (target == null)
                    {
                        throw new ApplicationException("Test function called on a null target.");
                    }

                    if (target.Posture == null)
                    {
                        throw new ApplicationException("Test function called on a target with no posture.  (target.HasBeenDestroyed = " + target.HasBeenDestroyed + ".)");
                    }

                    // Rejects the carrier, whose CarryingChildPosture.Container is this child.
                    if (a.Posture.Container == target)
                    {
                        return false;
                    }

                    // Another Sim may only do this autonomously. A user-directed request is
                    // allowed only when the actor targets itself.
                    if (a != target && !isAutonomous)
                    {
                        return false;
                    }

                    InteractionInstance headInteraction = a.InteractionQueue.GetHeadInteraction();
                    // Special case: Clicking yourself!
                    if ((a == target) && (headInteraction != null) && (headInteraction.LinkedInteractionInstance != null))
                    {
                        headInteraction = headInteraction.LinkedInteractionInstance;
                    }

                    // Declines when an autonomous interaction already heads the queue with the
                    // same target.
                    if ((headInteraction != null) && (headInteraction.Autonomous) && (headInteraction.Target == target))
                    {
                        return false;
                    }

                    // Stops duplicates queued on either the actor or the target.
                    if (a.InteractionQueue.HasInteractionOfType(PushPutDownOnParent.Singleton) ||
                        target.InteractionQueue.HasInteractionOfType(PushPutDownOnParent.Singleton))
                    {
                        return false;
                    }

                    // Passes only while the target's posture reports BeingCarried.
                    return target.Posture.Satisfies(CommodityKind.BeingCarried, null);
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.DisallowIfActorIsBaby;
                }
            }

            /// <summary>
            /// Repeats the head-interaction and BeingCarried checks when the instance runs, because
            /// the state can change between queueing and running.
            /// </summary>
            public override bool Test()
            {
                // Special case: Clicking yourself!
                InteractionInstance headInteraction = Actor.InteractionQueue.GetHeadInteraction();
                if ((Actor == Target) && (headInteraction != null) && (headInteraction.LinkedInteractionInstance != null))
                {
                    headInteraction = headInteraction.LinkedInteractionInstance;
                }

                if ((headInteraction != null) && (headInteraction.Autonomous) && (headInteraction.Target == Target))
                {
                    return false;
                }

                return Target.Posture.Satisfies(CommodityKind.BeingCarried, null);
            }

            protected override bool Run()
            {
                // An autonomous instance that is not the actor's current interaction returns
                // false rather than running.
                if (Autonomous)
                {
                    // An autonomous instance that is no longer the actor's current interaction
                    // quits instead of running.
                    if (Actor.CurrentInteraction != this)
                    {
                        return false;
                    }
                }

                if (!Test())
                {
					return false;
                }

				Child = Target;
				// The carrier is read from the child's live posture, not from the posture's Parent
				// field. The method stops if the container is not a Sim or if the actor is that
				// carrier.
				Parent = Child.Posture.Container as Sim;
				if (Parent == null)
				{
					return false;
				}
				if (Actor == Parent)
				{
                    return false;
                }

				// When the child asks for itself, a toddler that cannot walk and whose head
				// interaction targets its current lot is put down at that interaction's target
				// position. Any other case uses the closest spot.
				if (Actor == Child)
				{
					PutDownChild putDownChild = PutDownChild.Singleton.CreateInstance(Child, Parent, GetPriority(), false, CancellableByPlayer) as PutDownChild;
					InteractionInstance interaction = Child.InteractionQueue.GetHeadInteraction();
					if (interaction != null && !ChildUtils.ToddlerCanWalk(Child) && interaction.GetTargetLot() == Child.LotCurrent)
					{
						putDownChild.PutDownTargetLocation = interaction.GetTargetPosition();
						putDownChild.PutDownType = ChildUtils.Where.SpecificSpot;
					}
					else
					{
						putDownChild.PutDownType = ChildUtils.Where.ClosestSpot;
					}
					// Linking lets the queued PutDownChild refer back to this request before it
					// joins the carrier's queue.
					putDownChild.LinkedInteractionInstance = this;
					Parent.InteractionQueue.Add(putDownChild);
				}
                else if (Actor.Posture.AllowsRouting())
                {
					// A routing Sim routes to the parent with RouteCallback, which queues the
					// put-down, and quits if routing fails. A non-routing actor queues it at once.
					if (!Actor.RouteToDynamicObjectRadius(Parent, 1.3f, 2f, RouteCallback))
                    {
						return false;
					}
				}
				else
				{
					RouteCallback(null, null);
				}

				// Polls with one-unit waits until the child stops being carried or the actor gets
				// an exit reason. For example, if 31 sim minutes pass since the start and the
				// child is still carried, the actor gets TimedOut and the loop ends.
				DateAndTime time = SimClock.CurrentTime();
                while (Child.Posture.Satisfies( CommodityKind.BeingCarried, null )
                        && !Actor.WaitForExitReason( 1f, ExitReason.Default ))
				{
					float delta = SimClock.ElapsedTime(TimeUnit.Minutes, time);
					if (delta > 30.0f)
					{
						Actor.AddExitReason(ExitReason.TimedOut);
						break;
					}
				}

				// Reports success only if the child's posture now satisfies Standing. A timeout
				// therefore returns false.
				return Child.Posture.Satisfies(CommodityKind.Standing, null);
            }

			/// <summary>
			/// Ignores its route arguments and always asks for the closest spot.
			/// </summary>
			private void RouteCallback(Route r, RouteEvent re)
			{
				PutDownChild putDownChild = PutDownChild.Singleton.CreateInstance(Child, Parent, GetPriority(), false, CancellableByPlayer) as PutDownChild;
				putDownChild.PutDownType = ChildUtils.Where.ClosestSpot;
				putDownChild.LinkedInteractionInstance = this;
				Parent.InteractionQueue.Add(putDownChild);
            }
		}

		public override float GetPostureMotiveDecayUpdate(float currentValue,
			CommodityKind commodity, float hoursPassed)
		{
			// Social returns kRockingSocialPerHour times the hours passed while the parent is
			// rocking, so half an hour gives 75 × 0.5 = 37.5. Otherwise it returns 0, as does
			// every other commodity.
			switch ( commodity ) {
				case CommodityKind.Social:
					return ( SleepWhileBeingCarried.ParentIsRocking(Child) )
						? kRockingSocialPerHour * hoursPassed
						: 0.0f;
				default:
					return 0.0f;
				}
		}

        public override float Satisfaction(CommodityKind condition, IGameObject target)
        {
            // For IsTarget, a null target, a non-Sim target or the carrier scores 1, and any other
            // Sim scores 0.
            switch (condition)
            {
                case CommodityKind.BeingCarried:
                    return 1.0f;
                case CommodityKind.ToddlerCanExitPosture:
                    return 1.0f;
                case CommodityKind.IsTarget:
                    if (target != null && target is Sim && target != this.Container)
                    {
                        return 0.0f;
                    }
                    return 1.0f;
            }

            return 0.0f;
        }

        public override void OnExitPosture()
        {
            base.OnExitPosture();
            // Re-enables the child's dynamic footprint after the base exit has run.
            Child.SimRoutingComponent.EnableDynamicFootprint();
        }

        public override InteractionInstance GetStandingTransition()
        {
            // Takes priority and cancellability from the child's head interaction. With no head
            // interaction, it uses UserDirected priority and makes the request cancellable.
            InteractionInstance Interaction = Child.InteractionQueue.GetHeadInteraction();
            InteractionPriority Priority = Interaction != null ? Interaction.GetPriority() : new InteractionPriority(InteractionPriorityLevel.UserDirected);
            bool Cancelable = Interaction != null ? Interaction.CancellableByPlayer : true;
            // The child targets itself and the instance is not autonomous, which matches the
            // self-click path in the definition's Test.
            return PushPutDownOnParent.Singleton.CreateInstance(Child, Child, Priority, false, Cancelable);
        }

        public override BridgeOrigin Idle()
        {
            base.Idle();
            // Returns the child's stored bridge origin instead of building a new one.
            return Child.BridgeOrigin;
        }

        public override void Shoo(bool yield, List<Sim> shooedSims)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override ScriptPosture GetSacsPostureParameter()
        {
            return ScriptPosture.kPostureBeingCarried;
        }

        public override Posture OnReset(IGameObject objectBeingReset)
        {
            // Don't need to do anything since our StateMachine is really our parent's and just gets disposed of
            this.CurrentStateMachine = null;

            // Return null when reset
            return null;
        }

        public Stroller Stroller
        {
            get
            {
                // Returns null if the child has no parent or the parent is not in
                // CarryingChildPosture. Otherwise it returns the parent's current Stroller, not
                // the preferred one.
                if (this.Parent == null)
                {
                    return null;
                }

                if (this.Parent.CarryingChildPosture == null)
                {
                    return null;
                }

                return this.Parent.CarryingChildPosture.Stroller;
            }
        }
    }

    /// <summary>
    /// Implicit toddler walking posture built only through Create. StandUp enters it and SitDown
    /// leaves it, both through ChildUtils.FixToddlerPosture.
    /// </summary>
    public class WalkingToddlerPosture : Posture
    {
        public Sim Child;

        public class StandUp : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, StandUp>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return ChildUtils.Localize(actor.IsFemale, "StandUp");
                }

                protected override bool Test(Sim Actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to a toddler whose posture satisfies Standing and who can walk.
                    return Actor.Posture.Satisfies(CommodityKind.Standing, Actor) &&
                        ChildUtils.ToddlerCanWalk(Actor);
                }
            }

            protected override bool Run()
            {
                return ChildUtils.FixToddlerPosture(Actor, CommodityKind.WalkingToddler, Target);
            }
        }

        private sealed class SitDown : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, SitDown>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return ChildUtils.Localize(actor.IsFemale, "SitDown");
                }

                protected override bool Test(Sim Actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only while the actor's posture satisfies WalkingToddler. It moves
                    // the toddler back to Standing.
                    return Actor.Posture.Satisfies(CommodityKind.WalkingToddler, Actor);
                }
            }

            protected override bool Run()
            {
                return ChildUtils.FixToddlerPosture(Actor, CommodityKind.Standing, Target);
            }
        }

        private WalkingToddlerPosture()
        {
        }

        public static WalkingToddlerPosture Create(Sim toddler)
        {
            WalkingToddlerPosture newPosture = new WalkingToddlerPosture();
            newPosture.Child = toddler;
            // Acquires the ToddlerTransitions machine with the toddler bound as actor "x". Idle
            // and EndRouteSitting request states on that actor.
            newPosture.CurrentStateMachine = StateMachineClient.Acquire(newPosture.Child, "ToddlerTransitions");
            newPosture.CurrentStateMachine.SetActor("x", newPosture.Child);
            return newPosture;
        }

        public override bool AllowsReactionOverlay()
        {
            return true;
        }

        public override bool AllowsNormalSocials()
        {
            return false;
        }

        public override bool AllowsRouting()
        {
            return true;
        }

        public override bool PerformIdleLogic
        {
            get { return true; }
        }

        protected override void PopulateInteractions()
        {
        }

        public override IGameObject Container
        {
            get { return Child; }
        }

        public override string Name
        {
            get { return ChildUtils.Localize(Child.IsFemale, "Walking");	}
        }

        public override float Satisfaction(CommodityKind condition, IGameObject target)
        {
            // Scores 1 for WalkingToddler, for ToddlerCanExitPosture, and for IsTarget when the
            // target is the toddler itself. Every other case scores 0.
            switch (condition)
            {
                case CommodityKind.WalkingToddler:
                    return 1.0f;

                case CommodityKind.IsTarget:
                    if (target == this.Child)
                    {
                        return 1.0f;
                    }
                    break;

                case CommodityKind.ToddlerCanExitPosture:
                    return 1.0f;
            }

            return 0.0f;
        }

        public override bool Implicit
        {
            get { return true; }
        }

        public override InteractionInstance GetStandingTransition()
        {
            // Leaves through SitDown on the toddler itself, at Autonomous priority, not marked
            // autonomous and not cancellable by the player.
            return SitDown.Singleton.CreateInstance(this.Child, this.Child, new InteractionPriority(InteractionPriorityLevel.Autonomous), false, false);
        }

        public override BridgeOrigin Idle()
        {
            base.Idle();

            BridgeOrigin BridgeOrigin = Child.BridgeOrigin;
            // A pending origin on this posture's machine is cleared from the child before
            // MakeRequest, so it is used only once. Without one, the method requests Crawling and
            // pops this posture. It then returns the Idle of whatever posture the child now has.
            if ((BridgeOrigin != null) && (BridgeOrigin.IsOnStateMachine(this.CurrentStateMachine)))
            {
                Child.BridgeOrigin = null;
                BridgeOrigin.MakeRequest();
            }
            else
            {
                CurrentStateMachine.RequestState("x", "Crawling");
                Child.PopPosture();
            }

            return Child.Posture.Idle();
        }

        public override ScriptPosture GetSacsPostureParameter()
        {
            return ScriptPosture.kPostureWalking;
        }

        public override void Shoo(bool yield, List<Sim> shooedSims)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override Posture OnReset(IGameObject objectBeingReset)
        {
            return null;
        }

        internal void EndRouteSitting()
        {
            // Prepares a Crawling origin on this machine, hooks SatDown to its BridgeOriginUsed
            // event, and parks it on the child so Idle can use it.
            BridgeOrigin BridgeOrigin = new BridgeOrigin(CurrentStateMachine, "x", new string[]{ "Crawling" });
            BridgeOrigin.BridgeOriginUsed += new VoidEventHandler(SatDown);
            Child.BridgeOrigin = BridgeOrigin;
        }

        private void SatDown()
        {
            // Pops the walking posture when the stored origin is used.
            Child.PopPosture();
        }
    }
}
