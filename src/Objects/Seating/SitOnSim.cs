/*
 * A pet jumps onto the lap of a Sim seated on a multi-seat object. The pet's Run queues a linked
 * BeSatOnByPet on the seated Sim, synchronizes with it, routes to a point just in front of the
 * seat and turns to face the Sim. It then plays the lap animations. While the pet stays, liking
 * rises in fixed steps until a random duration runs out. A rejection plays a reject animation and
 * applies kLTRDecrease instead. Cleanup restores look-ats and the seat's lean parameter, which Run
 * changes.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Seating
{
	public class SitOnSim : SocialInteraction
	{
		public class Definition : SocialInteractionDefinition<SitOnSim>
		{
			protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Available only when the target is sitting on a MultiSeatObject and is not
				// napping.
				SittingPosture sittingPosture = target.Posture as SittingPosture;
				if (sittingPosture == null)
				{
					return false;
				}
				if (!(sittingPosture.Container is MultiSeatObject))
				{
					return false;
				}
				if (target.InteractionQueue.GetCurrentInteraction() is Nap)
				{
					return false;
				}
				return true;
			}

			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
			{
				return Localization.LocalizeString("Gameplay/Actors/Sim/SitOnSim:InteractionName", new object[] { actor, target });
			}
		}

		[Tunable]
		[TunableComment("Range:  float  Description:  Score Multiplier for lazy pets")]
		private static float kLazyPetScoreMultiplier = 1.3f;

		[TunableComment("Range:  float  Description:  Score Multiplier for friendly pets")]
		[Tunable]
		private static float kFriendlyPetScoreMultiplier = 1.3f;

		[Tunable]
		[TunableComment("Range:  float  Description:  Score Multiplier for independent pets")]
		private static float kIndependentPetScoreMultiplier = 1.3f;

		[Tunable]
		[TunableComment("Range:  float  Description:  Amount of time in sim minutes before giving ltr gain")]
		private static float kMinutesBeforeAddingLtr = 1.3f;

		[TunableComment("Range:  float  Description:  Ltr given after x amount of time")]
		[Tunable]
		private static float kLTRIncrease = 1.3f;

		[TunableComment("Range:  float  Description:  Ltr given if pet rejects")]
		[Tunable]
		private static float kLTRDecrease = 1.3f;

		[Tunable]
		[TunableComment("Range:  float  Description:  Time range for a pet to sit in the sim's lap while being pet.")]
		private static float[] kTimeRangeToSit = new float[2] { 15f, 30f };

		[Tunable]
		[TunableComment("Range:  float  Description:  Fun multiplier given to sims with the animallover, catperson, or dogperson traits.")]
		public static float kSimFunMultiplier = 1.5f;

		public static readonly Definition Singleton = new Definition();

		private float mTimePassedInMinutes;

		private float mMaxInteractionTime;

		/// <summary>
		/// Trait checks run in order and the first match wins. A lazy pet gets 1.3. A friendly pet
		/// gets 1.3 only when its liking of the target is above 0; otherwise it gets 1 and the
		/// independent check is skipped because of the else. An independent pet without the
		/// friendly trait gets 1.3. All other pets get 1.
		/// </summary>
		[ScoringFunction]
		public static float SitOnSimScoringMultiplier(Sim actor, InteractionObjectPair interactionObjectPair)
		{
			TraitManager traitManager = actor.TraitManager;
			if (traitManager.HasElement(TraitNames.LazyPet))
			{
				return SitOnSim.kLazyPetScoreMultiplier;
			}
			if (traitManager.HasElement(TraitNames.FriendlyPet))
			{
				Relationship relationship = actor.GetRelationship(interactionObjectPair.Target as Sim, false);
				if (relationship != null && relationship.LTR.Liking > 0f)
				{
					return SitOnSim.kFriendlyPetScoreMultiplier;
				}
			}
			else if (traitManager.HasElement(TraitNames.IndependentPet))
			{
				return SitOnSim.kIndependentPetScoreMultiplier;
			}
			return 1f;
		}

		protected override bool Run()
		{
			if (!SafeToSync())
			{
				return false;
			}
			// The seated Sim's side is created and linked before syncing, so a failure to queue it
			// ends the interaction before any routing.
			BeSatOnByPet beSatOnByPet = BeSatOnByPet.Singleton.CreateInstance(Actor, Target, GetPriority(), Autonomous, CancellableByPlayer) as BeSatOnByPet;
			LinkedInteractionInstance = beSatOnByPet;
			if (!Target.InteractionQueue.Add(beSatOnByPet))
			{
				return false;
			}
			Actor.SynchronizationRole = Sim.SyncRole.Initiator;
			Actor.SynchronizationLevel = Sim.SyncLevel.Started;
			Actor.SynchronizationTarget = Target;
			if (!StartSync(true))
			{
				return false;
			}
			if (!Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Started, 60f))
			{
				return false;
			}
			ISeatPosture seatPosture = Target.Posture as ISeatPosture;
			if (seatPosture == null)
			{
				return false;
			}
			Seat seat = seatPosture.Seat;
			// A seat with three routing slots uses the middle one (index 1); any other seat uses
			// index 0.
			Slot routingSlot = seat.RoutingSlot[seat.RoutingSlot.Length == 3 ? 1 : 0];
			GameObject gameObject = Target.Posture.Container as GameObject;
			Quaternion slotRotation = Quaternion.MakeFromForwardVector(gameObject.GetForwardOfSlot(routingSlot));
			// Moves the destination 0.181 back along the slot's forward direction, so the pet
			// stops just in front of the seat and not on the slot itself.
			Vector3 vector = Quaternion.VRotate(slotRotation, new Vector3(0f, 0f, 0.181f));
			Vector3 destination = gameObject.GetPositionOfSlot(routingSlot) - vector;
			Route route = Actor.CreateRoute();
			route.SetOption(Route.RouteOption.PlaySynchronouslyAnimation, true);
			route.PlanToPoint(destination);
			if (!Actor.DoRoute(route))
			{
				return false;
			}
			route = Actor.CreateRouteTurnToFace(Target.Position);
			route.SetOption(Route.RouteOption.PlaySynchronouslyAnimation, true);
			if (!Actor.DoRoute(route))
			{
				return false;
			}
			Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
			StandardEntry(false);
			// If the seated Sim fails to reach Routed within 60, every animation is skipped and
			// only StandardExit runs.
			if (Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Routed, 60f))
			{
				Actor.LookAtManager.DisableLookAts();
				BeginCommodityUpdates();
				StartSocial("Sit On Sim");
				beSatOnByPet.Rejected = Rejected;
				// Stops the seated Sim leaning forward while the pet gets on and off; Cleanup sets
				// the parameter back to false.
				StateMachineClient stateMachineClient = Target.Posture.CurrentStateMachine;
				if (stateMachineClient != null)
				{
					stateMachineClient.SetParameter("DoNotLeanForwardOnEnterExit", true);
				}
				EnterStateMachine("SitOnLap", "Enter", "x", "y");
				SetActor("sofa1", seat.Container);
				SetParameter("SuffixX", seat.IKSuffix);
				SetParameter("SuffixY", seat.IKSuffix);
				if (!Rejected)
				{
					AnimateJoinSims("JumpOn");
					AnimateSim("Pet");
					EventTracker.SendEvent(EventTypeId.kSitOnLap, Actor, Target);
					// For example, a draw of 22 from the range 15–30 makes LoopDelFunc end the
					// loop once mLifeTime passes 22.
					mMaxInteractionTime = RandomUtil.GetFloat(SitOnSim.kTimeRangeToSit[0], SitOnSim.kTimeRangeToSit[1]);
					DoLoop(ExitReason.Default, LoopDelFunc, null);
				}
				else
				{
					AnimateJoinSims("Reject");
					Relationship relationship = Relationship.Get(Actor, Target, true);
					relationship.LTR.UpdateLiking(SitOnSim.kLTRDecrease);
				}
				AnimateSim("Exit");
				// Marks the pet's side complete before the seated Sim idles and the link is
				// finished, so WaitForSyncComplete can return.
				Actor.SynchronizationLevel = Sim.SyncLevel.Completed;
				Target.LoopIdle();
				FinishSocial("Sit On Sim", false);
				FinishLinkedInteraction(true);
				WaitForSyncComplete();
				EndCommodityUpdates(!Rejected);
				Actor.LookAtManager.EnableLookAts();
			}
			StandardExit(false, false);
			return !Rejected;
		}

		public override void Cleanup()
		{
			// Either Sim may already be destroyed when cleanup runs, so each one is checked before
			// it is touched.
			if (!Actor.HasBeenDestroyed)
			{
				Actor.LookAtManager.EnableLookAts();
			}
			if (!Target.HasBeenDestroyed)
			{
				StateMachineClient stateMachineClient = Target.Posture.CurrentStateMachine;
				if (stateMachineClient != null)
				{
					stateMachineClient.SetParameter("DoNotLeanForwardOnEnterExit", false);
				}
			}
			base.Cleanup();
		}

		/// <summary>
		/// Called on each loop tick. For example, with ticks of 0.5, the total reaches 1.5 on the
		/// third tick, which passes 1.3; liking then rises by kLTRIncrease and the total resets to
		/// 0, so the extra 0.2 is lost.
		/// </summary>
		private void LoopDelFunc(StateMachineClient smc, InteractionInstance.LoopData ld)
		{
			mTimePassedInMinutes += ld.mDeltaTime;
			if (mTimePassedInMinutes >= SitOnSim.kMinutesBeforeAddingLtr)
			{
				Relationship relationship = Relationship.Get(Actor, Target, true);
				relationship.LTR.UpdateLiking(SitOnSim.kLTRIncrease);
				mTimePassedInMinutes = 0f;
			}
			if (ld.mLifeTime > mMaxInteractionTime)
			{
				Actor.AddExitReason(ExitReason.Finished);
			}
		}
	}
}
