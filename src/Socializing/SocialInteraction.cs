/*
 * Runs the two halves of a two-Sim social: the initiator approaches or calls over the target, and
 * the target receives the social and plans where both Sims should stand. On the initiator side,
 * BeginSocialInteraction calls SocialRouteA, which calls LockSimB, which calls PushSocialB to
 * queue a paired receiver instance on the target. The receiver runs ReceiveSocialInteraction,
 * which places the pair with a jig, a ring route, a group layout or a baby setup, and writes the
 * initiator's route into the linked instance's mRoute. The two instances share state through
 * LinkedInteractionInstance and the flags mbInitialRoute, mbApproachRoute and mbBRoutePlanned.
 * Each side polls the other's flags in Sleep loops bounded by kSocialTimeoutTime, then both step
 * through the sync levels Started, Routed and Committed. The file also picks weighted pet
 * rejection reactions, extends posture preconditions for carried children, and provides a debug
 * toggle for group routing.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Objects.Seating;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Socializing
{
	/// <summary>
	/// Base for both the initiating and the receiving social; the same fields are read and written
	/// across the pair through LinkedInteractionInstance, so a field set on one instance is often
	/// consumed by the other.
	/// </summary>
	public abstract class SocialInteraction : SocialInteractionBase, IPersistPostLoad
	{
		/// <summary>
		/// When false, ReceiveSocialInteraction runs only the two-person facing test, because flag3
		/// becomes the inverse of flag2 and the group branch cannot be reached.
		/// </summary>
		private static bool sGroupConversationRoutingEnabled = true;
		/// <summary>
		/// Outer radius of the second, looser destination ring that SocialRouteA plans around the
		/// target; also exposed read-only through SocialRouteRadiusMax.
		/// </summary>
		[Tunable]
		[TunableComment("The max range SimA will plan around SimB in a social interaction.")]
		protected static float kSocialRouteRadiusMax = 3f;
		/// <summary>
		/// Compared squared against the actor-to-target offset; with 5 the threshold is 25, so a
		/// target 6 m away (36) gets a full radial approach route if it is standing still.
		/// </summary>
		[TunableComment("If SimA is closer (in meters) than this distance to SimB, the social will start right away.")]
		[Tunable]
		protected static float kSocialRouteMinDist = 5f;
		/// <summary>
		/// Bound, in sim minutes, on every polling loop in this file that waits for the other side
		/// of the pair to set a route flag.
		/// </summary>
		[Tunable]
		[TunableComment("General timeout, to use, in minutes.")]
		protected static float kSocialTimeoutTime = 30f;
		/// <summary>
		/// Compared squared against the horizontal offset from simB to a candidate jig position;
		/// with 6 any spot more than 36 squared metres away moves the search to the next stage.
		/// </summary>
		[TunableComment("Distance limit for finding a place to place a social jig.")]
		[Tunable]
		protected static float kSocialJigPlacementLimit = 6f;
		/// <summary>
		/// Passed to every WaitForSynchronizationLevelWithSim call, so each sync step can block for
		/// up to this many minutes before reporting a timeout.
		/// </summary>
		[Tunable]
		[TunableComment("Sync timeout, to use, in minutes.")]
		public static float kSocialSyncGiveupTime = 30f;
		/// <summary>
		/// Together with kSocialBumpDistMax, this gives the distance range passed to Wander when
		/// simB's spot is flagged as blocked in SetupTwoPersonSocial.
		/// </summary>
		[TunableComment("Min distance to try and push a sim away from a wall or object when a social starts.")]
		[Tunable]
		protected static float kSocialBumpDistMin = 0.35f;
		[Tunable]
		[TunableComment("Max distance to try and push a sim away from a wall or object when a social starts.")]
		protected static float kSocialBumpDistMax = 0.5f;
		/// <summary>
		/// A route segment is cut this far before the route's end, and a callback fires when a
		/// segment starts with less than this plus 0.5 left; with 3 that is under 3.5 m, which lets
		/// the partner start moving before arrival.
		/// </summary>
		[TunableComment("The distance away that Sim A will wave to greet Sim B.")]
		[Tunable]
		protected static float kApproachGreetDistance = 3f;
		[TunableComment("Time in sim minutes between Sim A's approach greet and the time Sim B turns to face.")]
		[Tunable]
		protected static float kTurnToFaceTime = 0.8f;
		public const float kSegmentMarginOfError = 0.5f;
		/// <summary>
		/// WaitToBeTalkedTo instance queued on the target by CallOver; LockSimB cancels it once the
		/// real receiver social replaces it, and Cleanup cancels it if it is still pending.
		/// </summary>
		private InteractionInstance mCallOver;
		/// <summary>
		/// Shared with the receiver through PushSocialB; created in SetupTwoPersonSocial when
		/// simB's spot is flagged and a fallback placement is needed.
		/// </summary>
		public SocialJig SocialJig;
		/// <summary>
		/// Set on the receiver by PushSocialB; when true, ReceiveSocialInteraction skips group
		/// placement and uses the two-person facing test.
		/// </summary>
		protected bool mbPairedSocial;
		/// <summary>
		/// Set on the initiator by the receiver after a two-person route; it makes
		/// BeginSocialInteraction turn the initiator to face the target if the two are not already
		/// facing.
		/// </summary>
		protected bool mbValidateFacing;
		/// <summary>
		/// Separation distance; it is the ring radius for routes and the spacing expected by
		/// SimsAreFacing and SimsNeedToRoute.
		/// </summary>
		protected float mSocialDist;
		/// <summary>
		/// Route for this instance's Actor, often planned by the linked instance; it is consumed by
		/// DoRoute and then nulled so it is not run twice.
		/// </summary>
		protected Route mRoute;
		/// <summary>
		/// Listens for the target falling asleep; PersistPostLoad uses whether it is non-null to
		/// decide whether to register it again.
		/// </summary>
		protected EventListener mSleepingListener;
		/// <summary>
		/// Outcome of the begin or receive step; SetResultCodeIfNoneIsSet keeps the first code,
		/// while some failure paths assign it directly.
		/// </summary>
		protected SocialResultCode mResultCode;
		/// <summary>
		/// Set by the initiator when its initial route is done or its greet segment is reached; the
		/// receiver will not plan until this is true.
		/// </summary>
		protected bool mbInitialRoute;
		/// <summary>
		/// Set when the initiator's approach reaches the greet distance, or when no approach wait
		/// is needed; receivers that only turn to face wait on it.
		/// </summary>
		protected bool mbApproachRoute;
		/// <summary>
		/// Set on the receiver once its own route is planned; an initiator that only turned to face
		/// polls the linked instance's copy before syncing.
		/// </summary>
		protected bool mbBRoutePlanned;
		/// <summary>
		/// True when this Sim only turns in place, or takes a short turn route, instead of walking
		/// a full approach; both sides compare their copies to choose which handshake to use.
		/// </summary>
		protected bool mbIsTurnToFace;
		/// <summary>
		/// Written by RunGenericPetReject with the reaction drawn in GetGenericPetRejectStateName.
		/// </summary>
		public GenericPetRejectorStates mGenericPetRejectorStateChosen = GenericPetRejectorStates.None;

		/// <summary>
		/// A selectable target is always allowed. Otherwise the target is allowed only when its
		/// head interaction has priority at or below Autonomous; a missing queue or an empty head
		/// gives false.
		/// </summary>
		public static bool SocializationAllowedCommonTest(Sim simA, Sim simB)
		{
			if (simB.IsSelectable)
			{
				return true;
			}
			InteractionQueue interactionQueue = simB.InteractionQueue;
			if (interactionQueue != null)
			{
				InteractionInstance headInteraction = interactionQueue.GetHeadInteraction();
				if (headInteraction != null)
				{
					return headInteraction.GetPriority().Level <= InteractionPriorityLevel.Autonomous;
				}
			}
			return false;
		}

		public static float SocialRouteRadiusMax
		{
			get
			{
				return kSocialRouteRadiusMax;
			}
		}

		/// <summary>
		/// Keeps the first meaningful code; None as input is ignored, so a later generic failure
		/// cannot overwrite an earlier, more specific cause.
		/// </summary>
		private void SetResultCodeIfNoneIsSet(SocialResultCode code)
		{
			if (mResultCode == SocialResultCode.None && code != SocialResultCode.None)
			{
				mResultCode = code;
			}
		}

		/// <summary>
		/// A sleeping target can be socialized with only when it is a toddler or younger and the
		/// actor is not acting autonomously.
		/// </summary>
		public static bool CanInteractWithSleepingSim(Sim actor, Sim target)
		{
			return target.SimDescription.ToddlerOrBelow && !actor.IsInAutonomousInteraction();
		}

		public override void Cleanup()
		{
			base.Cleanup();
			// The jig reference is cleared on both linked instances before Destroy, so when the
			// partner cleans up it finds null and does not destroy the jig a second time.
			SocialJig socialJig = SocialJig;
			if (SocialJig != null)
			{
				SocialJig = null;
				SocialInteraction x = LinkedInteractionInstance as SocialInteraction;
				if (x != null)
				{
					x.SocialJig = null;
				}
				socialJig.Destroy();
			}
			mImpassableRegion.Cleanup();
			// Removes the sleep listener so it cannot fire after the social ends.
			EventTracker.RemoveListener(mSleepingListener);
			if (mCallOver != null)
			{
				if (Target.InteractionQueue != null)
				{
					Target.InteractionQueue.CancelInteraction(mCallOver, false);
				}
				mCallOver = null;
			}
		}

		/// <summary>
		/// Fires once when the target falls asleep. The RouteFailed exit reason stops the actor's
		/// pending route and waits, and returning Remove unregisters the listener.
		/// </summary>
		private ListenerAction CancelSocialOnEventTrackerEvent(Event e)
		{
			Actor.AddExitReason(ExitReason.RouteFailed);
			SetResultCodeIfNoneIsSet(SocialResultCode.SocialNotAvailableOnTarget);
			return ListenerAction.Remove;
		}

		/// <summary>
		/// Listeners are not restored by loading; a non-null field only records that one was
		/// active, so a fresh listener is registered on the same target, and otherwise the field is
		/// cleared.
		/// </summary>
		public virtual void PersistPostLoad()
		{
			if (mSleepingListener != null && Target != null)
			{
				mSleepingListener = EventTracker.AddListener(EventTypeId.kSimFellAsleep, CancelSocialOnEventTrackerEvent, Target, null);
			}
			else
			{
				mSleepingListener = null;
			}
		}

		/// <summary>
		/// Defaults to a paired social with no call-over.
		/// </summary>
		public bool BeginSocialInteraction(InteractionDefinition socialToPushToTarget)
		{
			return BeginSocialInteraction(socialToPushToTarget, true, false);
		}

		/// <summary>
		/// Uses the target's social radius with the actor as the separation distance.
		/// </summary>
		public bool BeginSocialInteraction(InteractionDefinition socialToPushToTarget, bool pairedSocial, bool doCallOver)
		{
			return BeginSocialInteraction(socialToPushToTarget, pairedSocial, Target.GetSocialRadiusWith(Actor), doCallOver);
		}

		/// <summary>
		/// Initiator entry point: optionally calls the target over, routes or locks the target,
		/// then syncs with the receiver through Started, Routed and Committed before popping carry
		/// postures. Returns true only when every step succeeded and no exit reason is set.
		/// </summary>
		public bool BeginSocialInteraction(InteractionDefinition socialToPushToTarget, bool pairedSocial, float separationDist, bool doCallOver)
		{
			mSocialDist = separationDist;
			// A call-over is only considered for a user-directed active Sim walking up to a
			// routing NPC, and not while the actor swims or scuba dives.
			if (((doCallOver && Actor.IsActiveSim) && (!Autonomous && Target.IsNPC)) && (Target.IsRouting && (!(Actor.Posture is SwimmingInPool) && !(Actor.Posture is ScubaDiving))))
			{
				if (LotManager.RoomIdIsOutside(Target.RoomId))
				{
					// Skipped when the target is doing something the player chose, so a
					// user-directed target is not interrupted.
					if (Target.CurrentInteraction == null || Target.CurrentInteraction.Autonomous)
					{
						// v runs from the actor to the target. The target is within range when the
						// squared length is at most 100² = 10000. The dot product with the
						// target's forward is compared against cos(π/2) = 0, so a positive value
						// means the target is heading away from the actor. For example, an actor
						// at the origin and a target at (10,0,0) facing +x give a dot of 1, so the
						// target is called over.
						Vector3 v = Target.Position - Actor.Position;
						float num = v.LengthSqr();
						v = v.Normalize();
						float num2 = 100f;
						if (num <= num2 * num2)
						{
							float num3 = ((float)Math.PI / 2f);
							float num4 = v * Target.ForwardVector;
							if (num4 > Math.Cos((double)num3))
							{
								CallOver();
							}
						}
					}
				}
			}
			mResultCode = SocialResultCode.None;
			Sim actor = Actor;
			Sim target = Target;
			// Sims already in the same conversation, or an actor riding the target, need no
			// approach; for a non-paired social the target is only locked.
			bool flag = (actor.Conversation != null && actor.Conversation == target.Conversation) || actor.IsRiding(Target);
			bool flag2;
			SocialResultCode resultCode;
			if (flag && !pairedSocial)
			{
				resultCode = LockSimB(socialToPushToTarget, pairedSocial, separationDist);
				flag2 = resultCode == SocialResultCode.Succeeded;
			}
			else
			{
				// A target in a car sequence, or one asleep and not allowed, fails before the
				// sleep listener is added, so nothing needs to be unregistered.
				if (target.SimRoutingComponent.IsInCarSequence() || (target.IsSleeping && !CanInteractWithSleepingSim(actor, target)))
				{
					SetResultCodeIfNoneIsSet(SocialResultCode.SocialNotAvailableOnTarget);
					return false;
				}
				mSleepingListener = EventTracker.AddListener(EventTypeId.kSimFellAsleep, CancelSocialOnEventTrackerEvent, target, null);
				if (SocialRouteA(socialToPushToTarget, pairedSocial, separationDist, out resultCode))
				{
					flag2 = true;
				}
				else
				{
					flag2 = false;
				}
			}
			// Marks the initial route done even if routing failed or was skipped, so the
			// receiver's wait on mbInitialRoute can end.
			SetInitialRouteComplete();
			bool flag3 = false;
			if (flag2)
			{
				actor.LoopIdle();
				// StartSync links the two Sims. From here on, each step waits on the receiver's
				// sync level or its flags.
				if (StartSync(true))
				{
					SocialInteraction socialInteraction = LinkedInteractionInstance as SocialInteraction;
					// When the initiator only turned to face, the receiver must first plan its own
					// route; this polls for that, failing after kSocialTimeoutTime or on any exit
					// reason or cancellation.
					if (mbIsTurnToFace)
					{
						DateAndTime currentTime = SimClock.CurrentTime();
						while (!socialInteraction.mbBRoutePlanned)
						{
							if (SimClock.ElapsedTime(TimeUnit.Minutes, currentTime) >= kSocialTimeoutTime || actor.HasExitReason(ExitReason.Default) || target.HasExitReason(ExitReason.Default) || socialInteraction.Cancelled)
							{
								mResultCode = SocialResultCode.PathPlanToToSocialTargetFailed;
								return false;
							}
							Simulator.Sleep(0u);
						}
					}
					// If the initiator turned in place but the receiver is doing a full route, no
					// greet callback will ever fire, so the approach is marked complete here to
					// release the receiver.
					if (mbIsTurnToFace && !socialInteraction.mbIsTurnToFace)
					{
						SetApproachRouteComplete();
					}
					actor.SynchronizationLevel = Sim.SyncLevel.Started;
					// After the receiver reports Routed, mRoute holds the route the receiver
					// planned for this actor. When both sides are turn-to-face, a greet segment 3
					// m before the end releases the receiver's approach wait.
					if (actor.WaitForSynchronizationLevelWithSim(target, Sim.SyncLevel.Routed, kSocialSyncGiveupTime))
					{
						if (mRoute != null)
						{
							if (mbIsTurnToFace && socialInteraction.mbIsTurnToFace && mRoute.PlanResult.Succeeded())
							{
								mRoute.CreateSegmentAtDistanceBeforeEndOfRoute(kApproachGreetDistance);
								mRoute.RegisterCallback(ReleaseSimBApproach, RouteCallbackType.SegmentStart, RouteCallbackConditions.LessThan(kApproachGreetDistance + 0.5f));
							}
							flag2 = actor.DoRoute(mRoute);
							mRoute = null;
							if (Actor.Posture is ScubaDiving && flag2)
							{
								actor.LoopIdle();
							}
						}
					}
					else
					{
						// flag3 records that the Routed sync timed out, which later triggers the
						// route-failure balloon unless the user cancelled.
						flag3 = true;
						resultCode = SocialResultCode.SyncToSocialTargetTimedOut;
						flag2 = false;
					}
					// Committed is published even after a failure, so the receiver's own Committed
					// wait can still resolve.
					actor.SynchronizationLevel = Sim.SyncLevel.Committed;
					if (!actor.WaitForSynchronizationLevelWithSim(target, Sim.SyncLevel.Committed, kSocialSyncGiveupTime))
					{
						resultCode = SocialResultCode.SyncToSocialTargetTimedOut;
						flag2 = false;
					}
				}
				else
				{
					flag2 = false;
				}
			}
			if (flag3 && !actor.HasExitReason(ExitReason.UserCanceled))
			{
				actor.PlayRouteFailure(target.GetThoughtBalloonThumbnailKey());
			}
			// Any exit reason overrides success, whatever step set it.
			if (actor.HasExitReason())
			{
				flag2 = false;
				resultCode = SocialResultCode.CanceledByExitReason;
			}
			// mbValidateFacing is set by the receiver after a two-person placement; the final turn
			// corrects any drift in facing.
			if (flag2 && mbValidateFacing && !SimsAreFacing(actor, target))
			{
				actor.RoutingComponent.RouteTurnToFace(target.PositionOnFloor);
			}
			// Subclass hook; returning false fails the social after all routing and syncing.
			if (!OnBeginSocialInteractionDone())
			{
				flag2 = false;
			}
			if (flag2)
			{
				// Carried items are dropped for the social, except that the umbrella and jetpack
				// stay when the current interaction supports them.
				actor.PopCanePostureIfNecessary();
				if (!(actor.CurrentInteraction is IUmbrellaSupportedSocial))
				{
					Sims3.Gameplay.Objects.Umbrella.PopUmbrellaPostureIfNecessary(actor, false);
				}
				actor.PopBackpackPostureIfNecessary();
				if (!(actor.CurrentInteraction is IJetpackInteraction))
				{
					actor.PopJetpackPostureIfNecessary();
				}
			}
			// For example, if the sleep listener already set SocialNotAvailableOnTarget, a later
			// CanceledByExitReason is not recorded.
			SetResultCodeIfNoneIsSet(resultCode);
			if (flag2)
			{
				// Applied in both directions, so each Sim can gain the playtime buff for the
				// other's species.
				CheckForPlayTimeBuffs(base.Actor, base.Target);
				CheckForPlayTimeBuffs(base.Target, base.Actor);
			}
			return flag2;
		}

		/// <summary>
		/// Variant that uses the target's social radius as separation.
		/// </summary>
		public bool BeginSocialInteractionNoRouting(InteractionDefinition socialToPushToTarget, bool pairedSocial)
		{
			return BeginSocialInteractionNoRouting(socialToPushToTarget, pairedSocial, Target.GetSocialRadiusWith(Actor));
		}

		/// <summary>
		/// Starts the social in place without routing or waiting on sync levels. Both route flags
		/// are set at once, so a receiver polling them proceeds immediately.
		/// </summary>
		public bool BeginSocialInteractionNoRouting(InteractionDefinition socialToPushToTarget, bool pairedSocial, float separationDist)
		{
			mSocialDist = separationDist;
			mResultCode = SocialResultCode.None;
			mbIsTurnToFace = true;
			Sim actor = Actor;
			Sim target = Target;
			// Called unconditionally here, so a WaitToBeTalkedTo instance is queued on the target
			// even without the distance and heading checks used in BeginSocialInteraction.
			CallOver();
			SocialResultCode result = SocialResultCode.Succeeded;
			bool flag = true;
			SetInitialRouteComplete();
			actor.LoopIdle();
			SetApproachRouteComplete();
			if (actor.HasExitReason())
			{
				flag = false;
				result = SocialResultCode.CanceledByExitReason;
			}
			// The facing check is unconditional here, unlike the mbValidateFacing gate in
			// BeginSocialInteraction.
			if (!SimsAreFacing(actor, target))
			{
				actor.RoutingComponent.RouteTurnToFace(target.PositionOnFloor);
			}
			if (!OnBeginSocialInteractionDone())
			{
				flag = false;
			}
			if (flag)
			{
				actor.PopCanePostureIfNecessary();
				Sims3.Gameplay.Objects.Umbrella.PopUmbrellaPostureIfNecessary(actor, false);
				actor.PopBackpackPostureIfNecessary();
				actor.PopJetpackPostureIfNecessary();
			}
			SetResultCodeIfNoneIsSet(result);
			if (flag)
			{
				CheckForPlayTimeBuffs(base.Actor, base.Target);
				CheckForPlayTimeBuffs(base.Target, base.Actor);
			}
			return flag;
		}

		/// <summary>
		/// The species of a picks a trait and buff pair, and b gains that buff if it has the trait.
		/// For example, if a is a cat and b has CatPerson, b gets CatPlaytime. Species outside the
		/// switch leave the trait and buff at Unknown and Undefined.
		/// </summary>
		private void CheckForPlayTimeBuffs(Sim a, Sim b)
		{
			TraitNames traitNames = TraitNames.Unknown;
			BuffNames undefined = BuffNames.Undefined;
			switch (a.SimDescription.Species)
			{
			case CASAgeGenderFlags.Cat:
				traitNames = TraitNames.CatPerson;
				undefined = BuffNames.CatPlaytime;
				break;
			case CASAgeGenderFlags.Dog:
			case CASAgeGenderFlags.LittleDog:
				traitNames = TraitNames.DogPerson;
				undefined = BuffNames.DogPlaytime;
				break;
			case CASAgeGenderFlags.Horse:
				traitNames = TraitNames.Equestrian;
				undefined = BuffNames.HorsePlaytime;
				break;
			}
			if (b.HasTrait(traitNames))
			{
				b.BuffManager.AddElement(undefined, Origin.None);
			}
		}

		/// <summary>
		/// Overridden by subclasses to veto the social after routing; the default accepts.
		/// </summary>
		protected virtual bool OnBeginSocialInteractionDone()
		{
			return true;
		}

		/// <summary>
		/// Route callback on the initiator's greet segment; it unregisters itself so it fires at
		/// most once per route.
		/// </summary>
		public void ReleaseSimBInitial(Route r, RouteEvent re)
		{
			SetInitialRouteComplete();
			r.UnregisterCallback(ReleaseSimBInitial);
		}

		/// <summary>
		/// Same pattern as ReleaseSimBInitial, but for the approach flag polled by receivers that
		/// only turn to face.
		/// </summary>
		public void ReleaseSimBApproach(Route r, RouteEvent re)
		{
			SetApproachRouteComplete();
			r.UnregisterCallback(ReleaseSimBApproach);
		}

		public void SetInitialRouteComplete()
		{
			mbInitialRoute = true;
		}

		public void SetApproachRouteComplete()
		{
			mbApproachRoute = true;
		}

		/// <summary>
		/// Queues a user-directed WaitToBeTalkedTo on the target so the target waits. The actor
		/// turns toward the target, and human actors play the call-over animation, which runs from
		/// Enter to Exit.
		/// </summary>
		private void CallOver()
		{
			mCallOver = Sim.WaitToBeTalkedTo.Singleton.CreateInstance(Actor, Target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
			Actor.RouteTurnToFace(Target.Position);
			Target.InteractionQueue.Add(mCallOver);
			if (Actor.IsHuman)
			{
				StateMachineClient stateMachineClient = StateMachineClient.Acquire(Simulator.CurrentTask, "social_callOver");
				if (stateMachineClient != null)
				{
					stateMachineClient.SetActor("x", Actor);
					stateMachineClient.EnterState("x", "Enter");
					stateMachineClient.RequestState(true, "x", "Exit");
				}
			}
		}

		/// <summary>
		/// Locks the target first so the receiver is queued before the actor moves, then chooses a
		/// route. If the Sims are on different levels, or far apart with the target standing, the
		/// actor takes a radial approach; if the target is in a portal, it takes a turn-to-face.
		/// Nearby Sims get only a turn when they are not already placed. Returns false with
		/// TargetIsEqualToInitiator when actor and target are the same Sim.
		/// </summary>
		private bool SocialRouteA(InteractionDefinition socialToPushToTarget, bool pairedSocial, float separationDist, out SocialResultCode resultCode)
		{
			Sim actor = Actor;
			Sim target = Target;
			Vector3 position = target.Position;
			if (actor != target)
			{
				resultCode = LockSimB(socialToPushToTarget, pairedSocial, separationDist);
				bool flag = resultCode == SocialResultCode.Succeeded;
				if (flag)
				{
					Route route = actor.CreateRoute();
					// Pool socials add their own route options before planning.
					Pool.PoolSocialInteractionB.Definition definition = socialToPushToTarget as Pool.PoolSocialInteractionB.Definition;
					if (definition != null)
					{
						definition.AddRouteOptionsIfNecessary(route);
					}
					mbIsTurnToFace = false;
					Vector3 vector = position - actor.Position;
					// For example, a target 4 m away on the same level takes the else branch,
					// where the actor only turns to face, because 16 is below 25.
					if (actor.Level != target.Level || (vector.LengthSqr() > kSocialRouteMinDist * kSocialRouteMinDist && !target.IsRouting))
					{
						// A target passing through a portal has no stable spot to approach, so the
						// actor only turns to face the target's recorded position.
						if (target.RoutingComponent.GetCurrentRouteAction() is PortalAction)
						{
							actor.RoutingComponent.PlanRouteTurnToFace(route, position);
							mbIsTurnToFace = true;
						}
						else
						{
							// The route is restricted to the target's current room on its lot.
							route.SetValidRooms(target.LotCurrent.LotId, new int[]
							{
								target.RoomId
							});
							if (SocialJig != null)
							{
								route.AddObjectToIgnoreForRoute(SocialJig.ObjectId);
							}
							// The first destination is the exact separation ring, facing the
							// target, with weight 1. The second is a looser band from the
							// separation plus 0.2 out to kSocialRouteRadiusMax, preferring the
							// middle, with weight 0.5. For example, a separation of 1 gives a band
							// from 1.2 to 3 with a preferred radius of 2.1.
							RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
							radialRangeDestination.mTargetObject = target;
							radialRangeDestination.mCenterPoint = position;
							radialRangeDestination.mfMinRadius = separationDist;
							radialRangeDestination.mFacingPreference = RouteOrientationPreference.AgainstAgent;
							radialRangeDestination.ScoreFunctionWeights[2] = 1f;
							radialRangeDestination.Weight = 1f;
							radialRangeDestination.mfPreferredSpacing = 0.2f;
							route.AddDestination(radialRangeDestination);
							radialRangeDestination = new RouteDestinations.RadialRangeDestination();
							radialRangeDestination.mTargetObject = target;
							radialRangeDestination.mCenterPoint = position;
							radialRangeDestination.mfPreferredSpacing = 0.2f;
							radialRangeDestination.mfMinRadius = separationDist + radialRangeDestination.mfPreferredSpacing;
							radialRangeDestination.mfMaxRadius = kSocialRouteRadiusMax;
							radialRangeDestination.mfPreferredRadius = (radialRangeDestination.mfMinRadius + radialRangeDestination.mfMaxRadius) * 0.5f;
							radialRangeDestination.ScoreFunctionWeights[5] = 1f;
							radialRangeDestination.Weight = 0.5f;
							route.AddDestination(radialRangeDestination);
							route.Plan();
						}
					}
					else
					{
						if (SimsNeedToRoute(actor, target))
						{
							actor.RoutingComponent.PlanRouteTurnToFace(route, position);
						}
						else
						{
							// The Sims are already placed and facing, so the method returns
							// success with no route, and mbIsTurnToFace stays false.
							return flag;
						}
						mbIsTurnToFace = true;
					}
					if (route != null)
					{
						// The code is pessimistic until DoRoute succeeds, so a failed route
						// reports PathPlanToToSocialTargetFailed.
						resultCode = SocialResultCode.PathPlanToToSocialTargetFailed;
						// Only full approach routes get the greet segment; ReleaseSimBInitial then
						// lets the receiver start planning before the actor arrives.
						if (!mbIsTurnToFace && route.PlanResult.Succeeded())
						{
							route.CreateSegmentAtDistanceBeforeEndOfRoute(kApproachGreetDistance);
							route.RegisterCallback(ReleaseSimBInitial, RouteCallbackType.SegmentStart, RouteCallbackConditions.LessThan(kApproachGreetDistance + 0.5f));
						}
						flag = actor.DoRoute(route);
						if (flag)
						{
							resultCode = SocialResultCode.Succeeded;
							actor.LoopIdle();
						}
					}
				}
				return flag;
			}
			resultCode = SocialResultCode.TargetIsEqualToInitiator;
			return false;
		}

		/// <summary>
		/// Fails early when syncing is not possible. A pending call-over is cancelled because the
		/// receiver social now occupies the target.
		/// </summary>
		private SocialResultCode LockSimB(InteractionDefinition socialToPushToTarget, bool pairedSocial, float separationDist)
		{
			if (!SafeToSync())
			{
				return SocialResultCode.FailedToPushSocialB;
			}
			SocialResultCode result = SocialResultCode.Succeeded;
			Sim target = Target;
			if (mCallOver != null)
			{
				target.InteractionQueue.CancelInteraction(mCallOver, false);
				mCallOver = null;
			}
			if (!PushSocialB(socialToPushToTarget, separationDist, pairedSocial))
			{
				result = SocialResultCode.FailedToPushSocialB;
			}
			return result;
		}

		/// <summary>
		/// An autonomous priority is raised to NonCriticalNPCBehavior for the receiver. The go-here
		/// flag is copied because ReceiveSocialInteraction checks it on both sides.
		/// </summary>
		protected virtual SocialInteractionB CreateSocialB(InteractionDefinition socialToPushToTarget)
		{
			InteractionPriority priority = GetPriority();
			if (priority.Level == InteractionPriorityLevel.Autonomous)
			{
				priority.Level = InteractionPriorityLevel.NonCriticalNPCBehavior;
			}
			SocialInteractionB socialInteractionB = socialToPushToTarget.CreateInstance(Actor, Target, priority, Autonomous, CancellableByPlayer) as SocialInteractionB;
			socialInteractionB.PartOfGoHereSituation = PartOfGoHereSituation;
			return socialInteractionB;
		}

		/// <summary>
		/// Copies the separation, paired flag and shared jig onto the receiver before queueing it;
		/// returns false when no definition is given.
		/// </summary>
		protected bool PushSocialB(InteractionDefinition socialToPushToTarget, float socialDist, bool paired)
		{
			if (socialToPushToTarget != null)
			{
				SocialInteractionB socialInteractionB = CreateSocialB(socialToPushToTarget);
				socialInteractionB.mSocialDist = socialDist;
				socialInteractionB.mbPairedSocial = paired;
				socialInteractionB.SocialJig = SocialJig;
				return PushSocialB(socialInteractionB);
			}
			return false;
		}

		/// <summary>
		/// The link to the receiver is set whenever the queue accepts it, even if the cancellation
		/// step then returns false.
		/// </summary>
		private bool PushSocialB(SocialInteraction socialB)
		{
			if (socialB != null)
			{
				bool flag = Target.InteractionQueue.Add(socialB);
				if (flag)
				{
					flag = CancelNonBSocialInteractionsFromQueue(Target);
					LinkedInteractionInstance = socialB;
					Target.InteractionQueue.HasInteraction(socialB);
				}
				return flag;
			}
			return false;
		}

		/// <summary>
		/// Collects queued initiator socials other than the current one, plus any linked,
		/// non-receiver interactions. It returns false without cancelling anything if a linked
		/// interaction outranks this social. Cancellation runs after the scan so the queue is not
		/// modified while it is enumerated.
		/// </summary>
		public bool CancelNonBSocialInteractionsFromQueue(Sim sim)
		{
			List<InteractionInstance> list = new List<InteractionInstance>();
			foreach (InteractionInstance interactionInstance in sim.InteractionQueue.InteractionList)
			{
				if (interactionInstance is SocialInteractionA && interactionInstance != sim.CurrentInteraction)
				{
					list.Add(interactionInstance);
				}
				else if (!(interactionInstance is SocialInteractionB) && interactionInstance.LinkedInteractionInstance != null)
				{
					if (GetPriority().CompareTo(interactionInstance.GetPriority()) < 0)
					{
						return false;
					}
					list.Add(interactionInstance);
				}
			}
			foreach (InteractionInstance instance in list)
			{
				sim.InteractionQueue.CancelInteraction(instance, false);
			}
			return true;
		}

		/// <summary>
		/// Plans simA to the ring at mSocialDist around simB, with no swimming, inside simB's room
		/// unless simB is on a world lot. If simA is already walking, planning starts from its
		/// current destination. simB then gets a turn-to-face toward simA's planned end point. Both
		/// routes are returned only if both plans succeed.
		/// </summary>
		private bool RouteSimsToSocial(Sim simA, Sim simB, out Route simARoute, out Route simBRoute)
		{
			Route route = simA.CreateRoute();
			RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
			radialRangeDestination.mCenterPoint = simB.PositionOnFloor;
			radialRangeDestination.mfMinRadius = mSocialDist;
			radialRangeDestination.mfPreferredSpacing = 0.1f;
			radialRangeDestination.mFacingPreference = RouteOrientationPreference.AgainstAgent;
			radialRangeDestination.mTargetObject = simB;
			radialRangeDestination.ScoreFunctionWeights[0] = 1f;
			route.AddDestination(radialRangeDestination);
			route.SetOption(Route.RouteOption.DoAllowSwim, false);
			if (simB.LotCurrent != null && !simB.LotCurrent.IsWorldLot)
			{
				route.SetValidRooms(simB.LotCurrent.LotId, new int[]
				{
					simB.RoomId
				});
			}
			bool flag = false;
			if (simA.IsRouting && simA.RoutingComponent.GetCurrentRoute() != null)
			{
				Vector3 destPoint = simA.RoutingComponent.GetCurrentRoute().GetDestPoint();
				RoutePlanResult routePlanResult = route.PlanFromPoint(destPoint);
				flag = routePlanResult.Succeeded();
			}
			else
			{
				RoutePlanResult routePlanResult = route.Plan();
				flag = routePlanResult.Succeeded();
			}
			if (flag)
			{
				Vector3 mDestination = route.PlanResult.mDestination;
				Route route2 = simB.CreateRouteTurnToFace(mDestination);
				if (route2.PlanResult.Succeeded())
				{
					// mbIsTurnToFace is set only when simB is this instance's own actor, which is
					// the receiver in ReceiveSocialInteraction.
					if (simB == Actor)
					{
						mbIsTurnToFace = true;
					}
					// Set so a failed turn for simB does not play the route-failure reaction.
					route2.DoRouteFail = false;
					simBRoute = route2;
					simARoute = route;
					return true;
				}
			}
			simARoute = null;
			simBRoute = null;
			return false;
		}

		/// <summary>
		/// mRoute always receives simB's route. In the reversed attempt, simB becomes the walker
		/// toward a Sim who is outside and away from home, and the out arguments are swapped so
		/// each route still lands on the right instance.
		/// </summary>
		private bool PlaceSocial(Sim simA, Sim simB, SocialInteraction socialA)
		{
			Route route;
			Route route2;
			if (RouteSimsToSocial(simA, simB, out route, out route2))
			{
				mRoute = route2;
				socialA.mRoute = route;
				return true;
			}
			if (simA.IsOutside && !simA.IsAtHome && simB.IsAtHome && RouteSimsToSocial(simB, simA, out route2, out route))
			{
				mRoute = route2;
				socialA.mRoute = route;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Requires opposite forward vectors, with a dot product within 0.001 of -1. simA's point
		/// projected mSocialDist ahead must then land within sqrt(0.002), about 0.045 m, of simB
		/// horizontally. For example, A at (0,0,0) facing +x and B at (1,0,0) facing -x with a
		/// distance of 1 give a dot of -1 and a zero offset, so they are facing.
		/// </summary>
		private bool SimsAreFacing(Sim simA, Sim simB)
		{
			Vector3 forwardVector = simA.ForwardVector;
			Vector3 forwardVector2 = simB.ForwardVector;
			float num = forwardVector.x * forwardVector2.x + forwardVector.y * forwardVector2.y + forwardVector.z * forwardVector2.z;
			if (!MathUtils.IsSimilar(num, -1f, 0.001f))
			{
				return false;
			}
			Vector3 position = simA.Position;
			position += simA.ForwardVector * mSocialDist;
			position.y = 0f;
			Vector3 position2 = simB.Position;
			position2.y = 0f;
			position -= position2;
			return !(position.LengthSqr() > 0.002f);
		}

		/// <summary>
		/// True when the Sims are not facing, are on different levels, differ in height by more
		/// than 0.133, or differ in horizontal distance from mSocialDist by more than 0.002.
		/// </summary>
		private bool SimsNeedToRoute(Sim simA, Sim simB)
		{
			if (!SimsAreFacing(simA, simB))
			{
				return true;
			}
			float num = 0.133f;
			Vector3 position = simB.Position;
			position -= simA.Position;
			float num2 = Math.Abs(position.y);
			position.y = 0f;
			return simA.Level != simB.Level || num2 > num || !MathUtils.IsSimilar(position.Length(), mSocialDist, 0.002f);
		}

		/// <summary>
		/// Babies only get the ring route; no bumping or jig placement is tried.
		/// </summary>
		private bool SetupTwoPersonSocialWithBaby(Sim simA, Sim simB, SocialInteraction socialA)
		{
			Route route;
			Route route2;
			if (RouteSimsToSocial(simA, simB, out route, out route2))
			{
				mRoute = route2;
				socialA.mRoute = route;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tests whether simB can idle where it stands with both Sims present, using half the
		/// separation. A flagged obstacle or adjacency first tries a small bump of simB. If simB's
		/// spot is still flagged, it falls back to a jig placed in stages. Spots that were never
		/// flagged go straight to PlaceSocial.
		/// </summary>
		private bool SetupTwoPersonSocial(Sim simA, Sim simB, SocialInteraction socialA)
		{
			RouteIsOkToIdleFlags routeIsOkToIdleFlags = Route.IsOkToIdleAtCurrentLocation(simB.ObjectId, new ulong[]
			{
				simA.ObjectId.Value,
				simB.ObjectId.Value
			}, mSocialDist * 0.5f, simB.SimDescription.AgeGenderSpecies);
			bool flag;
			if (routeIsOkToIdleFlags == RouteIsOkToIdleFlags.OkToIdleObstacleIntersection || routeIsOkToIdleFlags == RouteIsOkToIdleFlags.OkToIdleSegmentAdjacency)
			{
				// When the initiator only turned in place, simB waits for the approach before
				// moving, so the bump does not start while simA is still walking.
				if (socialA.mbIsTurnToFace)
				{
					mbBRoutePlanned = true;
					DateAndTime currentTime = SimClock.CurrentTime();
					while (!socialA.mbApproachRoute)
					{
						if (SimClock.ElapsedTime(TimeUnit.Minutes, currentTime) >= kSocialTimeoutTime || simA.HasExitReason(ExitReason.Default) || simB.HasExitReason(ExitReason.Default) || socialA.Cancelled)
						{
							mResultCode = SocialResultCode.PathPlanToToSocialTargetFailed;
							return false;
						}
						Simulator.Sleep(0u);
					}
				}
				flag = simB.Wander(kSocialBumpDistMin, kSocialBumpDistMax, RouteDistancePreference.PreferNearest, new int[]
				{
					simB.RoomId
				}, false);
				if (flag)
				{
					// The flags are re-read after the bump; these new flags decide whether the jig
					// fallback below runs.
					routeIsOkToIdleFlags = Route.IsOkToIdleAtCurrentLocation(simB.ObjectId, new ulong[]
					{
						simA.ObjectId.Value,
						simB.ObjectId.Value
					}, mSocialDist * 0.5f, simB.SimDescription.AgeGenderSpecies);
					if (routeIsOkToIdleFlags != RouteIsOkToIdleFlags.OkToIdleObstacleIntersection && routeIsOkToIdleFlags != RouteIsOkToIdleFlags.OkToIdleOutdoorPassthrough && routeIsOkToIdleFlags != RouteIsOkToIdleFlags.OkToIdleSegmentAdjacency && PlaceSocial(simA, simB, socialA))
					{
						return true;
					}
				}
			}
			if (routeIsOkToIdleFlags == RouteIsOkToIdleFlags.OkToIdleOutdoorPassthrough || routeIsOkToIdleFlags == RouteIsOkToIdleFlags.OkToIdleObstacleIntersection || routeIsOkToIdleFlags == RouteIsOkToIdleFlags.OkToIdleSegmentAdjacency)
			{
				// The jig is created with both Sims registered. A stage counter walks the
				// strategies: 0 searches near simB, 1 near simA, and 2 near the mailbox outdoors
				// or in adjacent rooms indoors, while 3 fails. Each failed attempt yields one tick
				// and advances the stage, so the loop ends only through a return.
				SocialJig = SocialJigTwoPerson.CreateJigForTwoPersonSocial(simA, simB, mSocialDist);
				SocialJig.RegisterParticipants(simA, simB);
				Vector3 vector = Vector3.Invalid;
				Vector3 vector2 = Vector3.Invalid;
				int num = 0;
				FindGoodLocationBooleans findGoodLocationBooleans = FindGoodLocationBooleans.ForceSurfaceBelowUsToBeAtSameHeight | FindGoodLocationBooleans.PositionsAndFacingsGoodBeforeAdjustments | FindGoodLocationBooleans.FacingsGoodBeforeAdjustments | FindGoodLocationBooleans.PositionsGoodBeforeAdjustments;
				// Scuba diving adds the water-depth limits to every search.
				if (simB.Posture is ScubaDiving)
				{
					findGoodLocationBooleans |= (FindGoodLocationBooleans.LimitWaterInRoomToDeepWater | FindGoodLocationBooleans.LimitWaterInRoomToShallowWater);
				}
				while (num != -1)
				{
					// A cancelled simB aborts and clears both planned routes.
					if (simB.HasExitReason())
					{
						mRoute = null;
						socialA.mRoute = null;
						return false;
					}
					switch (num)
					{
					case 0:
					{
						vector = simB.PositionOnFloor;
						vector2 = simB.ForwardVector;
						if (!GlobalFunctions.FindGoodLocationNearby(SocialJig, ref vector, ref vector2, 0f, GlobalFunctions.FindGoodLocationStrategies.SamePosition | GlobalFunctions.FindGoodLocationStrategies.SameRoom, findGoodLocationBooleans))
						{
							Simulator.Sleep(0u);
							num++;
							continue;
						}
						// Even in stage 1, the distance limit is measured from simB's floor
						// position.
						Vector3 v = vector - simB.PositionOnFloor;
						v.y = 0f;
						if (v.LengthSqr() > kSocialJigPlacementLimit * kSocialJigPlacementLimit)
						{
							Simulator.Sleep(0u);
							num++;
							continue;
						}
						break;
					}
					case 1:
					{
						vector = simA.PositionOnFloor;
						vector2 = simA.ForwardVector;
						if (!GlobalFunctions.FindGoodLocationNearby(SocialJig, ref vector, ref vector2, 0f, GlobalFunctions.FindGoodLocationStrategies.SamePosition | GlobalFunctions.FindGoodLocationStrategies.SameRoom, findGoodLocationBooleans))
						{
							Simulator.Sleep(0u);
							num++;
							continue;
						}
						Vector3 v = vector - simB.PositionOnFloor;
						v.y = 0f;
						if (v.LengthSqr() > kSocialJigPlacementLimit * kSocialJigPlacementLimit)
						{
							Simulator.Sleep(0u);
							num++;
							continue;
						}
						break;
					}
					case 2:
					{
						// Stage 2 is not tried while either Sim is swimming in a pool.
						if (simB.Posture is SwimmingInPool || simA.Posture is SwimmingInPool)
						{
							Route route = socialA.mRoute = null;
							mRoute = route;
							return false;
						}
						vector = simB.PositionOnFloor;
						vector2 = simB.ForwardVector;
						if (simB.IsOutside)
						{
							Mailbox mailbox = simB.LotCurrent.FindMailbox();
							if (mailbox == null)
							{
								Simulator.Sleep(0u);
								num++;
								continue;
							}
							vector = mailbox.Position;
							if (!GlobalFunctions.FindGoodLocationNearby(SocialJig, ref vector, ref vector2, 0f, GlobalFunctions.FindGoodLocationStrategies.SameLot, findGoodLocationBooleans))
							{
								Simulator.Sleep(0u);
								num++;
								continue;
							}
						}
						else
						{
							// Indoors, the equal-height requirement is dropped for the final
							// search across adjacent rooms.
							findGoodLocationBooleans &= ~FindGoodLocationBooleans.ForceSurfaceBelowUsToBeAtSameHeight;
							if (!GlobalFunctions.FindGoodLocationNearby(SocialJig, ref vector, ref vector2, 0f, GlobalFunctions.FindGoodLocationStrategies.AdjacentRooms | GlobalFunctions.FindGoodLocationStrategies.SameLot, findGoodLocationBooleans))
							{
								Simulator.Sleep(0u);
								num++;
								continue;
							}
						}
						break;
					}
					case 3:
					{
						Route route = null;
						socialA.mRoute = route;
						mRoute = route;
						return false;
					}
					}
					if (vector == Vector3.Invalid)
					{
						Simulator.Sleep(0u);
						num++;
					}
					else
					{
						if (simA.Posture is SwimmingInPool)
						{
							vector.y += 2.75f;
						}
						SocialJig.SetPosition(vector);
						SocialJig.SetForward(vector2);
						// The jig is made invisible before it enters the world. Participants are
						// cleared before slot lookup so the slots are assigned fresh for simA and
						// simB.
						SocialJig.SetOpacity(0f, 0f);
						SocialJig.AddToWorld();
						SocialJig.ClearParticipants();
						Vector3 slotPosition = SocialJig.GetSlotPosition(SocialJig.GetSlotForActor(simA, true));
						Vector3 slotPosition2 = SocialJig.GetSlotPosition(SocialJig.GetSlotForActor(simB, false));
						if (simA.Posture is SwimmingInPool)
						{
							// A swimming initiator needs both slots to be on water, or the next
							// stage is tried.
							if (World.GetTerrainType(slotPosition) != TerrainType.Water || World.GetTerrainType(slotPosition2) != TerrainType.Water)
							{
								Simulator.Sleep(0u);
								num++;
								continue;
							}
						}
						// num2 is the squared distance from simB to simA's slot, and num3 is the
						// squared distance from simB to simB's slot. simB takes whichever slot is
						// nearer to it. For example, 4 against 0.25 sends simB to jig slot B and
						// simA to slot A.
						Vector3 position = simB.PositionOnFloor;
						slotPosition -= position;
						float num2 = slotPosition.LengthSqr();
						slotPosition2 -= position;
						float num3 = slotPosition2.LengthSqr();
						Route route;
						if (num2 > num3)
						{
							route = SocialJig.RouteToJigB(simB, simA.ObjectId);
						}
						else
						{
							route = SocialJig.RouteToJigA(simB, simA.ObjectId);
						}
						if (route.PlanResult.Succeeded())
						{
							// simA's current destination is passed as a point for its new route to
							// avoid.
							Vector3 avoidPoint = Vector3.Invalid;
							if (simA.IsRouting && simA.RoutingComponent.GetCurrentRoute() != null)
							{
								avoidPoint = simA.RoutingComponent.GetCurrentRoute().GetDestPoint();
							}
							if (num2 > num3)
							{
								socialA.mRoute = SocialJig.RouteToJigA(simA, simB.ObjectId, avoidPoint);
							}
							else
							{
								socialA.mRoute = SocialJig.RouteToJigB(simA, simB.ObjectId, avoidPoint);
							}
							// Publishing Routed and mbBRoutePlanned before simB moves lets the
							// initiator's Routed wait end, and the yield lets it start its own jig
							// route at the same time.
							mbBRoutePlanned = true;
							simB.SynchronizationLevel = Sim.SyncLevel.Routed;
							Simulator.Sleep(0u);
							if (simB.DoRoute(route))
							{
								simB.LoopIdle();
								return true;
							}
						}
						// A failed plan or route for simB moves on to the next placement stage.
						num++;
					}
				}
			}
			return PlaceSocial(simA, simB, socialA);
		}

		/// <summary>
		/// Joins simA to simB's conversation group. If the group cannot lay itself out, a temporary
		/// jig finds free space near simB and simB walks there before the layout is tried again.
		/// Pending group moves for each Sim are turned into routes on the matching instance.
		/// </summary>
		private bool SetupGroupSocial(Sim simA, Sim simB, SocialInteraction socialA)
		{
			// Same approach wait as in SetupTwoPersonSocial, so the group layout is computed only
			// after the initiator has finished walking.
			if (socialA.mbIsTurnToFace)
			{
				mbBRoutePlanned = true;
				DateAndTime currentTime = SimClock.CurrentTime();
				while (!socialA.mbApproachRoute)
				{
					if (SimClock.ElapsedTime(TimeUnit.Minutes, currentTime) >= kSocialTimeoutTime || simA.HasExitReason(ExitReason.Default) || simB.HasExitReason(ExitReason.Default) || socialA.Cancelled)
					{
						mResultCode = SocialResultCode.PathPlanToToSocialTargetFailed;
						return false;
					}
					Simulator.Sleep(0u);
				}
			}
			Conversation conversation = simB.Conversation;
			if (conversation == null)
			{
				return false;
			}
			SocialGroupInteractionSituation socialGroupSituation = conversation.SocialGroupSituation;
			socialGroupSituation.AddSim(simA);
			if (!socialGroupSituation.CalcSocialPlacement(null))
			{
				SocialJig socialJig = null;
				bool flag2;
				Vector3 dest;
				Vector3 vector;
				try
				{
					// The probe object exists only to query a free location and is destroyed in
					// finally, even if the search throws.
					socialJig = (GlobalFunctions.CreateObjectOutOfWorld("WorkOutJig") as SocialJig);
					socialJig.RegisterParticipants(simA, simB);
					FindGoodLocationBooleans findGoodLocationBooleans = FindGoodLocationBooleans.ForceSurfaceBelowUsToBeAtSameHeight | FindGoodLocationBooleans.PositionsAndFacingsGoodBeforeAdjustments | FindGoodLocationBooleans.FacingsGoodBeforeAdjustments | FindGoodLocationBooleans.PositionsGoodBeforeAdjustments;
					World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(simB.Position);
					fglParams.BooleanConstraints |= findGoodLocationBooleans;
					flag2 = GlobalFunctions.FindGoodLocation(socialJig, fglParams, out dest, out vector);
				}
				finally
				{
					if (socialJig != null)
					{
						socialJig.Destroy();
					}
				}
				if (!flag2 || !simB.RouteToPoint(dest))
				{
					mResultCode = SocialResultCode.FailedToMigrateWithGroup;
					return false;
				}
				// Layout is retried with simB as the anchor; on failure simA is removed from the
				// conversation it was just added to.
				if (!socialGroupSituation.CalcSocialPlacement(simB))
				{
					simA.SocialComponent.LeaveConversation();
					mResultCode = SocialResultCode.FailedToMigrateWithGroup;
					return false;
				}
			}
			InteractionObjectPair interactionObjectPair;
			// Pending group interactions are taken over as routes. A go-to-position becomes a
			// route to the slot's matrix, planned from simA's current destination if simA is
			// walking; a turn-to-face becomes a turn route.
			if (socialGroupSituation.TryRemovePendingSimInteraction(simA, out interactionObjectPair))
			{
				SocialGroupInteractionSituation.GoToGroupSocialPosition.Definition definition = interactionObjectPair.InteractionDefinition as SocialGroupInteractionSituation.GoToGroupSocialPosition.Definition;
				Sim.TurnToFacePoint.Definition definition2 = interactionObjectPair.InteractionDefinition as Sim.TurnToFacePoint.Definition;
				if (definition != null)
				{
					SocialInteraction.SocialPosition mSocialPosition = definition.mSocialPosition;
					Matrix44 matrix = mSocialPosition.GetMatrix();
					Route route = simA.CreateRoute();
					if (simA.IsRouting && simA.RoutingComponent.GetCurrentRoute() != null)
					{
						Vector3 @object = simA.RoutingComponent.GetCurrentRoute().GetDestPoint();
						route.PlanToMatrixFromPoint(ref @object, ref matrix);
					}
					else
					{
						route.PlanToMatrix(ref matrix);
					}
					socialA.mRoute = route;
				}
				else if (definition2 != null)
				{
					Vector3 mPoint = definition2.mPoint;
					Route route = simA.CreateRouteTurnToFace(mPoint);
					socialA.mRoute = route;
				}
			}
			if (socialGroupSituation.TryRemovePendingSimInteraction(simB, out interactionObjectPair))
			{
				SocialGroupInteractionSituation.GoToGroupSocialPosition.Definition definition3 = interactionObjectPair.InteractionDefinition as SocialGroupInteractionSituation.GoToGroupSocialPosition.Definition;
				Sim.TurnToFacePoint.Definition definition4 = interactionObjectPair.InteractionDefinition as Sim.TurnToFacePoint.Definition;
				if (definition3 != null)
				{
					SocialInteraction.SocialPosition mSocialPosition2 = definition3.mSocialPosition;
					Matrix44 matrix2 = mSocialPosition2.GetMatrix();
					Route route;
					route = simB.CreateRoute();
					route.PlanToMatrix(ref matrix2);
					mRoute = route;
				}
				else if (definition4 != null)
				{
					Vector3 mPoint2 = definition4.mPoint;
					Route route = simB.CreateRouteTurnToFace(mPoint2);
					mRoute = route;
				}
			}
			// Starts the group situation once both routes are stored.
			socialGroupSituation.Begin(null);
			return true;
		}

		/// <summary>
		/// Receiver entry point, run on the target of the original social. It syncs with the
		/// initiator, waits for mbInitialRoute, and chooses a placement: jig, ridden mount, baby,
		/// two-person or group. It then runs its own route while the initiator runs the one planned
		/// for it, and ends with a Committed sync that sets mResultCode.
		/// </summary>
		public bool ReceiveSocialInteraction()
		{
			mResultCode = SocialResultCode.None;
			Sim target = Target;
			Sim actor = Actor;
			actor.SynchronizationLevel = Sim.SyncLevel.Started;
			actor.SynchronizationTarget = target;
			actor.SynchronizationRole = Sim.SyncRole.Receiver;
			mbIsTurnToFace = false;
			bool flag = false;
			SocialInteraction socialInteraction = LinkedInteractionInstance as SocialInteraction;
			// A transition interaction is preferred over the current one when checking that the
			// initiator is really the linked social.
			InteractionInstance interactionInstance = target.InteractionQueue.TransitionInteraction ?? target.CurrentInteraction;
			if (socialInteraction != null && socialInteraction != interactionInstance)
			{
				// A mismatch is tolerated only when both share a group id, or when either side is
				// part of a go-here situation.
				if (interactionInstance is ISyncViaGroupId)
				{
					if (socialInteraction.GroupId != interactionInstance.GroupId)
					{
						mResultCode = SocialResultCode.PathPlanToToSocialTargetFailed;
						return false;
					}
				}
				else if (!socialInteraction.PartOfGoHereSituation && !PartOfGoHereSituation)
				{
					mResultCode = SocialResultCode.PathPlanToToSocialTargetFailed;
					return false;
				}
			}
			actor.LoopIdle();
			bool flag2 = false;
			bool flag3 = false;
			DateAndTime currentTime = SimClock.CurrentTime();
			// Blocks until the initiator finishes its initial route or reaches its greet segment,
			// with the same timeout and cancellation exits as the other waits.
			while (!socialInteraction.mbInitialRoute)
			{
				if (SimClock.ElapsedTime(TimeUnit.Minutes, currentTime) >= kSocialTimeoutTime || target.HasExitReason(ExitReason.Default) || actor.HasExitReason(ExitReason.Default) || socialInteraction.Cancelled)
				{
					mResultCode = SocialResultCode.PathPlanToToSocialTargetFailed;
					return false;
				}
				Simulator.Sleep(0u);
			}
			bool flag4 = true;
			if (SocialJig != null)
			{
				// An invalid jig, or one that cannot be placed, clears both routes and fails the
				// receive.
				if (!Sims3.SimIFace.Objects.IsValid(SocialJig.ObjectId) || !SocialJig.EnsurePlacement(target, actor))
				{
					mRoute = (socialInteraction.mRoute = null);
					flag4 = false;
				}
				else
				{
					Vector3 avoidPoint = Vector3.Invalid;
					if (target.IsRouting && target.RoutingComponent.GetCurrentRoute() != null)
					{
						avoidPoint = target.RoutingComponent.GetCurrentRoute().GetDestPoint();
					}
					Route route = SocialJig.RouteToJigA(target, actor.ObjectId, avoidPoint);
					Route route2 = SocialJig.RouteToJigB(actor, target.ObjectId);
					RoutePlanResult planResult = route.PlanResult;
					// Both jig routes must plan; flag then marks that the initiator can be
					// released as soon as this side publishes Routed.
					if (planResult.Succeeded() && route2.PlanResult.Succeeded())
					{
						socialInteraction.mRoute = route;
						mRoute = route2;
						flag = true;
					}
					else
					{
						mRoute = (socialInteraction.mRoute = null);
						flag4 = false;
					}
				}
			}
			else
			{
				RidingPosture ridingPosture = actor.Posture as RidingPosture;
				if (ridingPosture != null)
				{
					// A riding receiver turns its mount toward the target instead of moving
					// itself.
					Sim sim = ridingPosture.Container as Sim;
					if (sim != null)
					{
						Route route3 = sim.CreateRouteTurnToFace(target.Position);
						route3.ExecutionFromNonSimTaskIsSafe = true;
						sim.DoRoute(route3);
					}
				}
				else if (actor.SimDescription.Baby)
				{
					// A carried baby stays where it is; other babies get the ring-route setup.
					if (!actor.Posture.Satisfies(CommodityKind.BeingCarried, null))
					{
						flag4 = SetupTwoPersonSocialWithBaby(target, actor, socialInteraction);
					}
				}
				else
				{
					// Only postures that can route, or swimming, are placed; other postures keep
					// flag4 true and skip placement.
					bool flag5 = actor.Posture is SwimmingInPool || actor.Posture.AllowsRouting();
					if (flag5)
					{
						Conversation conversation = actor.Conversation;
						if (conversation != null)
						{
							// The conversation's discourage region is turned off while placement
							// is planned and turned back on afterwards.
							conversation.DiscourageRegion.Disable();
						}
						List<Sim> list = new List<Sim>();
						if (actor.Conversation != null)
						{
							list.AddRange(actor.Conversation.Members);
						}
						if (!list.Contains(target))
						{
							list.Add(target);
						}
						if (!list.Contains(actor))
						{
							list.Add(actor);
						}
						// Paired socials, the debug toggle or a pair of two or fewer Sims use the
						// two-person test. flag3 marks Sims that are already placed, so group
						// placement is also skipped for them.
						if (mbPairedSocial || !sGroupConversationRoutingEnabled || list.Count <= 2)
						{
							flag2 = SimsNeedToRoute(target, actor);
							flag3 = !flag2;
						}
						if (flag2)
						{
							flag4 = SetupTwoPersonSocial(target, actor, socialInteraction);
						}
						else if (actor.Conversation != null && !flag3)
						{
							flag4 = SetupGroupSocial(target, actor, socialInteraction);
						}
						if (conversation != null)
						{
							conversation.DiscourageRegion.Enable();
						}
					}
				}
			}
			if (mRoute != null)
			{
				// Babies never run the planned route; it is dropped without being executed.
				if (actor.SimDescription.ToddlerOrAbove)
				{
					// When both sides only turn to face, this side publishes Routed and waits for
					// the initiator's greet callback before turning.
					if (mbIsTurnToFace && socialInteraction.mbIsTurnToFace)
					{
						actor.SynchronizationLevel = Sim.SyncLevel.Routed;
						mbBRoutePlanned = true;
						DateAndTime currentTime2 = SimClock.CurrentTime();
						while (!socialInteraction.mbApproachRoute)
						{
							if (SimClock.ElapsedTime(TimeUnit.Minutes, currentTime2) >= kSocialTimeoutTime || target.HasExitReason(ExitReason.Default) || actor.HasExitReason(ExitReason.Default) || socialInteraction.Cancelled)
							{
								mResultCode = SocialResultCode.PathPlanToToSocialTargetFailed;
								return false;
							}
							Simulator.Sleep(0u);
						}
					}
					else if (flag)
					{
						actor.SynchronizationLevel = Sim.SyncLevel.Routed;
						mbBRoutePlanned = true;
						Simulator.Sleep(0u);
					}
					flag4 = actor.DoRoute(mRoute);
					actor.LoopIdle();
				}
				mRoute = null;
			}
			mbIsTurnToFace = false;
			if (flag4)
			{
				actor.SynchronizationLevel = Sim.SyncLevel.Routed;
				mbBRoutePlanned = true;
				// flag2 means a two-person placement ran, so the initiator is asked to re-check
				// facing and this Sim turns if needed.
				if (actor.WaitForSynchronizationLevelWithSim(target, Sim.SyncLevel.Routed, kSocialSyncGiveupTime))
				{
					if (flag2)
					{
						socialInteraction.mbValidateFacing = true;
						if (!SimsAreFacing(target, actor))
						{
							flag4 = actor.RoutingComponent.RouteTurnToFace(target.PositionOnFloor);
							actor.LoopIdle();
						}
					}
				}
			}
			if (flag4)
			{
				actor.PopCanePostureIfNecessary();
				// Carried items are dropped as on the initiator side, but the umbrella and jetpack
				// exemptions check the linked social rather than this Sim's current interaction.
				if (!(socialInteraction is IUmbrellaSupportedSocial))
				{
					Sims3.Gameplay.Objects.Umbrella.PopUmbrellaPostureIfNecessary(actor, false);
				}
				actor.PopBackpackPostureIfNecessary();
				if (!(socialInteraction is IJetpackInteraction))
				{
					actor.PopJetpackPostureIfNecessary();
				}
				actor.SynchronizationLevel = Sim.SyncLevel.Committed;
				// The final result reflects Committed: success, an exit reason, or a timeout, in
				// that order of checks.
				bool flag6 = actor.WaitForSynchronizationLevelWithSim(target, Sim.SyncLevel.Committed, kSocialSyncGiveupTime);
				if (flag6)
				{
					mResultCode = SocialResultCode.Succeeded;
				}
				else if (actor.HasExitReason())
				{
					mResultCode = SocialResultCode.CanceledByExitReason;
				}
				else
				{
					mResultCode = SocialResultCode.SyncToSocialTargetTimedOut;
				}
				return flag6;
			}
			// Reached when any placement or route step failed.
			mResultCode = SocialResultCode.PathPlanToToSocialTargetFailed;
			return false;
		}

		private bool SocialRouteB(Sim simB, Sim simA, SocialPosition socialPos)
		{
			// A baby cannot route, so it succeeds only when it already stands within 0.1 m of the
			// position (0.01 squared).
			if (simB.SimDescription.Baby)
			{
				float num = (simB.Position - socialPos.Position).LengthSqr();
				return num < 0.01f;
			}
			Route route = simB.CreateRoute();
			Matrix44 matrix = socialPos.GetMatrix();
			matrix.DebugDrawMatrixTimed(10f);
			route.PlanToMatrix(ref matrix);
			bool flag = simB.DoRoute(route);
			if (flag)
			{
				simB.LoopIdle();
			}
			return flag;
		}

		/// <summary>
		/// Weights come from the target's traits for its species. A weighted draw picks both the
		/// rejection state and the animation name, and that name sets four animation parameters on
		/// smc. For human or None species, the name is Neutral and the state stays Human. For other
		/// species the name keeps its placeholder.
		/// </summary>
		protected void GetGenericPetRejectStateName(StateMachineClient smc, out GenericPetRejectorStates resultState)
		{
			TraitManager traitManager = Target.TraitManager;
			bool flag = traitManager.HasElement(TraitNames.AggressivePet);
			// Skittish and Shy share the same weight slot.
			bool flag2 = traitManager.HasElement(TraitNames.SkittishPet) || traitManager.HasElement(TraitNames.ShyPet);
			bool flag3 = traitManager.HasElement(TraitNames.ProudPet);
			List<float> list = new List<float>();
			List<string> list2 = new List<string>();
			string name = "NoProperStringFound";
			resultState = GenericPetRejectorStates.Human;
			switch (Target.SimDescription.Species)
			{
			case CASAgeGenderFlags.Cat:
			case CASAgeGenderFlags.Raccoon:
				// Each weight table holds two values: index 1 is used when the trait is present
				// and index 0 when it is not.
				list.Add(flag ? SocialInteractionA.kGenericRejectorWeightsCatAggressive[1] : SocialInteractionA.kGenericRejectorWeightsCatAggressive[0]);
				list.Add(flag2 ? SocialInteractionA.kGenericRejectorWeightsCatSkittishOrShy[1] : SocialInteractionA.kGenericRejectorWeightsCatSkittishOrShy[0]);
				list.Add(flag3 ? SocialInteractionA.kGenericRejectorWeightsCatProud[1] : SocialInteractionA.kGenericRejectorWeightsCatProud[0]);
				list.Add(SocialInteractionA.kGenericRejectorWeightsCatOther);
				list2.Add("Agressive");
				list2.Add("Coward");
				list2.Add("Neutral");
				list2.Add("Neutral");
				{
					int weightedIndex = RandomUtil.GetWeightedIndex(list.ToArray());
					switch (weightedIndex)
					{
					case 0:
						resultState = GenericPetRejectorStates.CatAggressive;
						break;
					case 1:
						resultState = GenericPetRejectorStates.CatSkittishOrShy;
						break;
					case 2:
						resultState = GenericPetRejectorStates.CatProud;
						break;
					case 3:
						resultState = GenericPetRejectorStates.CatOther;
						break;
					}
					name = list2[weightedIndex];
				}
				break;
			case CASAgeGenderFlags.Dog:
			case CASAgeGenderFlags.LittleDog:
				list.Add(flag ? SocialInteractionA.kGenericRejectorWeightsDogAggressive[1] : SocialInteractionA.kGenericRejectorWeightsDogAggressive[0]);
				list.Add(flag2 ? SocialInteractionA.kGenericRejectorWeightsDogSkittishOrShy[1] : SocialInteractionA.kGenericRejectorWeightsDogSkittishOrShy[0]);
				list.Add(flag3 ? SocialInteractionA.kGenericRejectorWeightsDogProud[1] : SocialInteractionA.kGenericRejectorWeightsDogProud[0]);
				list.Add(SocialInteractionA.kGenericRejectorWeightsDogOther);
				list2.Add("Agressive");
				list2.Add("Coward");
				list2.Add("Neutral");
				list2.Add("Neutral");
				{
					int weightedIndex2 = RandomUtil.GetWeightedIndex(list.ToArray());
					switch (weightedIndex2)
					{
					case 0:
						resultState = GenericPetRejectorStates.DogAggressive;
						break;
					case 1:
						resultState = GenericPetRejectorStates.DogSkittishOrShy;
						break;
					case 2:
						resultState = GenericPetRejectorStates.DogProud;
						break;
					case 3:
						resultState = GenericPetRejectorStates.DogOther;
						break;
					}
					name = list2[weightedIndex2];
				}
				break;
			case CASAgeGenderFlags.Horse:
			{
				SimDescription simDescription = Actor.SimDescription;
				bool flag4 = traitManager.HasElement(TraitNames.MeanPet);
				bool flag5 = traitManager.HasAnyElement(new TraitNames[]
				{
					TraitNames.GentlePet,
					TraitNames.LazyPet,
					TraitNames.LazyHorse
				});
				int num = 0;
				list.Add((flag || flag4) ? SocialInteractionA.kGenericRejectorWeightsHorseAggressiveOrOrnery[1] : SocialInteractionA.kGenericRejectorWeightsHorseAggressiveOrOrnery[0]);
				list.Add(SocialInteractionA.kGenericRejectorWeightsHorseOther);
				// When the actor rides the target, only the name is drawn from the two mounted
				// entries, and resultState keeps the Human value set above.
				if (Actor.IsRiding(Target))
				{
					list2.Add("AgressiveMounted");
					list2.Add("NeutralMounted");
					num = RandomUtil.GetWeightedIndex(list.ToArray());
					name = list2[num];
					break;
				}
				float value = 0f;
				// The kick weight stays 0 unless the horse is not gentle or lazy, the actor is a
				// human teen or older, the horse is not being ridden, and the horse is aggressive
				// or the actor's mood is below the threshold. Liking above the first threshold
				// uses the first kick weight, above the second uses the second, and anything lower
				// uses the third.
				if (!flag5 && simDescription.IsHuman && simDescription.TeenOrAbove && !Target.IsInBeingRiddenPosture)
				{
					int moodValue = Actor.MoodManager.MoodValue;
					if (flag || moodValue < SocialInteractionA.kGenericRejectorKickMoodThreshold)
					{
						Relationship relationship = Relationship.Get(Actor, Target, true);
						float liking = relationship.LTR.Liking;
						if (liking > SocialInteractionA.kGenericRejectorKickLTRLikingThreshold[0])
						{
							value = SocialInteractionA.kGenericRejectorWeightsKick[0];
						}
						else if (liking > SocialInteractionA.kGenericRejectorKickLTRLikingThreshold[1])
						{
							value = SocialInteractionA.kGenericRejectorWeightsKick[1];
						}
						else
						{
							value = SocialInteractionA.kGenericRejectorWeightsKick[2];
						}
					}
				}
				list.Add(value);
				list2.Add("Agressive");
				list2.Add("Neutral");
				list2.Add("Agressive");
				num = RandomUtil.GetWeightedIndex(list.ToArray());
				switch (num)
				{
				case 0:
					resultState = GenericPetRejectorStates.HorseAggressiveOrOrnery;
					break;
				case 1:
					resultState = GenericPetRejectorStates.HorseOther;
					break;
				case 2:
					resultState = GenericPetRejectorStates.HorseOrneryRare;
					break;
				}
				name = list2[num];
				break;
			}
			case CASAgeGenderFlags.None:
			case CASAgeGenderFlags.Human:
				name = "Neutral";
				break;
			}
			// The rare ornery state also pushes a Horse Kick social as a continuation on the
			// target.
			if (resultState == GenericPetRejectorStates.HorseOrneryRare)
			{
				SocialInteractionA.Definition interactionDefinition = new SocialInteractionA.Definition("Horse Kick", new string[0], null, false);
				InteractionInstance interactionInstance = interactionDefinition.CreateInstance(Actor, Target, GetPriority(), Autonomous, false);
				Target.InteractionQueue.PushAsContinuation(interactionInstance, true);
			}
			// The four parameter values share one prefix and differ only in their final letter.
			string prefix = "a2a_soc_neutral_genReject" + name + "_boring_neutral_";
			string param = prefix + "x";
			string param2 = prefix + "y";
			string param3 = prefix + "w";
			string param4 = prefix + "z";
			smc.SetProductVersion(ProductVersion.EP5);
			smc.SetParameter("AnimX", param);
			smc.SetParameter("AnimY", param2);
			smc.SetParameter("AnimW", param3);
			smc.SetParameter("AnimZ", param4);
		}

		/// <summary>
		/// For any state other than None, it queues a hidden GenericPetReject with the roles
		/// swapped, so the target becomes its actor, carrying the chosen state as a continuation of
		/// this social.
		/// </summary>
		protected void PlayGenericPetRejectResponses(GenericPetRejectorStates rejectorState)
		{
			if (rejectorState != GenericPetRejectorStates.None)
			{
				GenericPetReject genericPetReject = GenericPetReject.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as GenericPetReject;
				genericPetReject.ChosenRejectorState = rejectorState;
				genericPetReject.Hidden = true;
				Actor.InteractionQueue.TryPushAsContinuation(this, genericPetReject);
			}
		}

		/// <summary>
		/// The order matters: the target must be set on the state machine before
		/// GetGenericPetRejectStateName writes the animation parameters, and the response is queued
		/// after the animation and before the linked interaction is finished and synced.
		/// </summary>
		public void RunGenericPetReject()
		{
			EnterStateMachine("social_generic", "Enter", "x");
			SetActor("y", Target);
			GetGenericPetRejectStateName(mCurrentStateMachine, out mGenericPetRejectorStateChosen);
			BeginCommodityUpdates();
			AnimateSim("social");
			PlayGenericPetRejectResponses(mGenericPetRejectorStateChosen);
			EndCommodityUpdates(true);
			FinishLinkedInteraction();
			WaitForSyncComplete();
		}

		/// <summary>
		/// Released in Cleanup together with the jig and listener.
		/// </summary>
		protected ImpassableRegion mImpassableRegion = new ImpassableRegion();

		/// <summary>
		/// Persisted pose for a group slot; GetMatrix turns it into the transform that route
		/// planning targets.
		/// </summary>
		[PersistableAttribute]
		public class SocialPosition
		{
			public Vector3 Position;
			public Vector3 Forward;

			private SocialPosition()
			{
			}

			public SocialPosition(Vector3 pos, Vector3 facePos)
			{
				Position = pos;
				Forward = facePos;
			}

			/// <summary>
			/// Builds an orthonormal frame from Forward used as a direction: right = UnitY ×
			/// Forward, up = Forward × right, then the position. For example, Forward (0,0,1) gives
			/// right (1,0,0) and up (0,1,0).
			/// </summary>
			public Matrix44 GetMatrix()
			{
				Vector3 a = Vector3.CrossProduct(Vector3.UnitY, Forward);
				a.Normalize();
				Vector3 a2 = Vector3.CrossProduct(Forward, a);
				return new Matrix44(a.V4, a2.V4, Forward.V4, Position.V4);
			}
		}

		/// <summary>
		/// Definition base that, when AllowCarryChild is set, replaces the instance's posture
		/// preconditions with options that also accept carrying a child, a pet or a holo pet.
		/// </summary>
		public abstract class SocialInteractionDefinition<T> : InteractionDefinition<Sim, Sim, T> where T : SocialInteraction, new()
		{
			public bool AllowCarryChild;

			protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
			{
				InteractionInstance interactionInstance = base.CreateInstance(ref parameters);
				if (AllowCarryChild)
				{
					PosturePreconditionSetData posturePreconditionSetData = new PosturePreconditionSetData(CommodityKind.CarryingChild, 0f);
					PosturePreconditionOptionsData posturePreconditionOptionsData = new PosturePreconditionOptionsData();
					posturePreconditionOptionsData.AddOption(posturePreconditionSetData);
					posturePreconditionSetData = new PosturePreconditionSetData(CommodityKind.CarryingPet, 0f);
					posturePreconditionOptionsData.AddOption(posturePreconditionSetData);
					posturePreconditionSetData = new PosturePreconditionSetData(CommodityKind.CarryingHoloPet, 0f);
					posturePreconditionOptionsData.AddOption(posturePreconditionSetData);
					// With no existing preconditions, plain standing is added with value 1.
					// Otherwise each existing set is copied, and PostureSocializing sets gain the
					// MayCarryChild check.
					if (interactionInstance.PosturePreconditions == null)
					{
						posturePreconditionSetData = new PosturePreconditionSetData(CommodityKind.Standing, 1f);
						posturePreconditionOptionsData.AddOption(posturePreconditionSetData);
					}
					else
					{
						foreach (PreconditionSet preconditionSet in interactionInstance.PosturePreconditions.Sets)
						{
							PosturePreconditionSetData posturePreconditionSetData2 = new PosturePreconditionSetData(preconditionSet.Commodity, preconditionSet.Value);
							foreach (CommodityKind name in preconditionSet.Conditions)
							{
								posturePreconditionSetData2.AddCheck(name);
							}
							if (posturePreconditionSetData2.Commodity == CommodityKind.PostureSocializing)
							{
								posturePreconditionSetData2.AddCheck(CommodityKind.MayCarryChild);
							}
							posturePreconditionOptionsData.AddOption(posturePreconditionSetData2);
						}
					}
					interactionInstance.PosturePreconditions = new PreconditionOptions(posturePreconditionOptionsData);
				}
				return interactionInstance;
			}
		}

		/// <summary>
		/// Debug interaction on terrain that flips sGroupConversationRoutingEnabled; its name shows
		/// the action the next click will take.
		/// </summary>
		public class ToggleGroupConversationRouting : ImmediateInteraction<Sim, Terrain>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				sGroupConversationRoutingEnabled = !sGroupConversationRoutingEnabled;
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, ToggleGroupConversationRouting>
			{
				protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
				{
					string formatString = sGroupConversationRoutingEnabled ? "Disable" : "Enable";
					return "DEBUG: " + formatString + " Group Conversation Routing";
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						"Motion Tech . . . "
					};
				}

				protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Hidden response social run by the Sim that answers a pet rejection. It first joins its
		/// Target without calling it over, then queues a reaction on the Target for the chosen
		/// state. It then draws its own counter-reaction from its traits and plays a joint
		/// animation with Target and Actor.
		/// </summary>
		private sealed class GenericPetReject : SocialInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			public GenericPetRejectorStates ChosenRejectorState;

			/// <summary>
			/// The receiver half is hidden as well, so neither side shows in the queue.
			/// </summary>
			protected override SocialInteractionB CreateSocialB(InteractionDefinition socialToPushToTarget)
			{
				SocialInteractionB socialInteractionB = base.CreateSocialB(socialToPushToTarget);
				socialInteractionB.Hidden = true;
				return socialInteractionB;
			}

			protected override bool Run()
			{
				// Failing to start the social ends the interaction quietly, by returning true.
				if (!BeginSocialInteraction(new SocialInteractionB.Definition(null, GetInteractionName(), false), true, false))
				{
					return true;
				}
				if (ChosenRejectorState == GenericPetRejectorStates.None)
				{
					return true;
				}
				InteractionInstance instance;
				switch (ChosenRejectorState)
				{
				case GenericPetRejectorStates.CatSkittishOrShy:
					// Unless the Target has AdventurousPet, it hides under a random bed or
					// multi-seat object within the hide radius, or runs away from the Actor if
					// there is none.
					if (!Target.HasTrait(TraitNames.AdventurousPet))
					{
						List<IGameObject> list = new List<IGameObject>();
						foreach (IBed iBed in Sims3.Gameplay.Queries.GetObjects<IBed>(Target.Position, SocialInteractionA.kGenericPetRejectHideUnderObjectRadius))
						{
							list.Add(iBed);
						}
						foreach (MultiSeatObject multiSeatObject in Sims3.Gameplay.Queries.GetObjects<MultiSeatObject>(Target.Position, SocialInteractionA.kGenericPetRejectHideUnderObjectRadius))
						{
							list.Add(multiSeatObject);
						}
						if (list.Count > 0)
						{
							IGameObject gameObject = RandomUtil.GetRandomObjectFromList<IGameObject>(list);
							instance = Sim.HideUnderObject.Singleton.CreateInstance(gameObject, Target, GetPriority(), true, true);
						}
						else
						{
							instance = Sim.RunAwayFromSim.Singleton.CreateInstance(Actor, Target, GetPriority(), true, true);
						}
						Target.InteractionQueue.AddNext(instance);
					}
					break;
				case GenericPetRejectorStates.DogProud:
				case GenericPetRejectorStates.CatProud:
				{
					instance = TraitManager.PlayTraitIdle.Singleton.CreateInstance(Target, Target, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true);
					instance.Hidden = true;
					(instance as TraitManager.PlayTraitIdle).TraitIdle = TraitNames.ProudPet;
					Target.InteractionQueue.AddNext(instance);
					break;
				}
				case GenericPetRejectorStates.DogSkittishOrShy:
				{
					instance = Sim.RunAwayFromSim.Singleton.CreateInstance(Actor, Target, GetPriority(), true, true);
					Target.InteractionQueue.AddNext(instance);
					break;
				}
				}
				TraitManager traitManager = Actor.TraitManager;
				bool flag = traitManager.HasElement(TraitNames.AggressivePet);
				bool flag2 = traitManager.HasElement(TraitNames.SkittishPet);
				bool flag3 = traitManager.HasElement(TraitNames.ProudPet);
				List<float> list2 = new List<float>();
				string text = string.Empty;
				int weightedIndex;
				// For cat and dog actors, the dog weight tables are used. The run-away weight is
				// nonzero only after an aggressive rejection; index 1 runs away, index 2 plays the
				// proud idle, and index 3 does nothing, each without animating.
				if (Actor.IsADogSpecies || Actor.IsCat)
				{
					list2.Add(flag ? SocialInteractionA.kGenericRejectorWeightsDogAggressive[1] : SocialInteractionA.kGenericRejectorWeightsDogAggressive[0]);
					if (ChosenRejectorState == GenericPetRejectorStates.CatAggressive || ChosenRejectorState == GenericPetRejectorStates.DogAggressive || ChosenRejectorState == GenericPetRejectorStates.HorseAggressiveOrOrnery)
					{
						list2.Add(flag2 ? SocialInteractionA.kGenericRejectorWeightsDogSkittishOrShy[1] : SocialInteractionA.kGenericRejectorWeightsDogSkittishOrShy[0]);
					}
					else
					{
						list2.Add(0f);
					}
					list2.Add(flag3 ? SocialInteractionA.kGenericRejectorWeightsDogProud[1] : SocialInteractionA.kGenericRejectorWeightsDogProud[0]);
					list2.Add(SocialInteractionA.kGenericRejectorWeightsDogOther);
					weightedIndex = RandomUtil.GetWeightedIndex(list2.ToArray());
					switch (weightedIndex)
					{
					case 0:
						text = "Agressive";
						break;
					case 1:
					{
						instance = Sim.RunAwayFromSim.Singleton.CreateInstance(Target, Actor, GetPriority(), true, true);
						Actor.InteractionQueue.AddNext(instance);
						return true;
					}
					case 2:
					{
						instance = TraitManager.PlayTraitIdle.Singleton.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true);
						instance.Hidden = true;
						(instance as TraitManager.PlayTraitIdle).TraitIdle = TraitNames.ProudPet;
						Actor.InteractionQueue.AddNext(instance);
						return true;
					}
					case 3:
						return true;
					}
				}
				else if (Actor.IsHorse)
				{
					list2.Add(flag ? SocialInteractionA.kGenericRejectorWeightsHorseAggressiveOrOrnery[1] : SocialInteractionA.kGenericRejectorWeightsHorseAggressiveOrOrnery[0]);
					list2.Add(SocialInteractionA.kGenericRejectorWeightsHorseOther);
					weightedIndex = RandomUtil.GetWeightedIndex(list2.ToArray());
					if (weightedIndex == 1)
					{
						return true;
					}
					text = "Agressive";
				}
				else if (Actor.IsHuman)
				{
					return true;
				}
				// The joint animation uses the Target in role x and the Actor in role y, with the
				// x and y parameter values reused for W and Z.
				string prefix = "a2a_soc_neutral_genReject" + text + "_boring_neutral_";
				string param = prefix + "x";
				string param2 = prefix + "y";
				AcquireStateMachine("social_generic");
				mCurrentStateMachine.SetActor("x", Target);
				mCurrentStateMachine.SetActor("y", Actor);
				mCurrentStateMachine.EnterState("x", "enter");
				mCurrentStateMachine.EnterState("y", "enter");
				mCurrentStateMachine.SetParameter("AnimX", param);
				mCurrentStateMachine.SetParameter("AnimY", param2);
				mCurrentStateMachine.SetParameter("AnimW", param);
				mCurrentStateMachine.SetParameter("AnimZ", param2);
				mCurrentStateMachine.SetProductVersion(ProductVersion.EP5);
				AnimateJoinSims("social");
				return true;
			}

			private sealed class Definition : InteractionDefinition<Sim, Sim, GenericPetReject>
			{
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Socializing/GenericPetReject:InteractionName", new object[0]);
				}

				/// <summary>
				/// Wild animals are excluded as targets.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !target.IsWildAnimal;
				}
			}
		}

		/// <summary>
		/// None means no response social is pushed; the other values select the reactions in
		/// GenericPetReject.Run and the animation choice.
		/// </summary>
		public enum GenericPetRejectorStates : short
		{
			None,
			DogAggressive,
			DogSkittishOrShy,
			DogProud,
			DogOther,
			CatAggressive,
			CatSkittishOrShy,
			CatProud,
			CatOther,
			HorseAggressiveOrOrnery,
			HorseOrneryRare,
			HorseOther,
			Human
		}

		/// <summary>
		/// Reported by the begin and receive steps; None marks that no outcome has been recorded
		/// yet.
		/// </summary>
		protected enum SocialResultCode
		{
			None,
			Succeeded,
			PathPlanToToSocialTargetFailed,
			SocialAlgorithmFailedToPlace,
			SyncToSocialTargetTimedOut,
			CanceledByExitReason,
			TargetIsEqualToInitiator,
			FailedToMigrateWithGroup,
			SocialNotAvailableOnTarget,
			FailedToPushSocialB
		}
	}
}
