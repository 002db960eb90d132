/*
 * A nested cuddle interaction in which two seated Sims make out for a timed stage. The master side
 * drives the shared state machine, social bookkeeping, jealousy broadcasts and cheating events,
 * while the linked side only loops until it is told to stop. On rejection the master plays a
 * reject animation and leaves the seat instead of running the timed stage. Both sides send social
 * events, and the broadcaster created by the master is disposed in Cleanup.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.Objects.Seating
{
	public class CuddleSeatedMakeOut : NestedCuddleInteraction
	{
		[Tunable]
		[TunableComment("Length of time two sims make out for on seats.")]
		private static float kMakeoutLength = 30f;

		public static readonly InteractionDefinition Singleton = new CuddleSeatedMakeOut.Definition();

		private sealed class Definition : InteractionDefinition<Sim, Sim, CuddleSeatedMakeOut>
		{
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Toad Sims are refused outright; everyone else must pass the same test as
				// CuddleSeated.
				if (SocialTest.isToad(a, target))
				{
					return false;
				}
				return NestedSocialInteraction<CuddleSeated>.Test(a, target);
			}
		}

		public override void ConfigureInteraction()
		{
			TimedStage stage = new TimedStage(GetInteractionName(), CuddleSeatedMakeOut.kMakeoutLength, false, true, false);
			Stages = new List<Stage>(new Stage[1] { stage });
		}

		protected override bool Run()
		{
			if (!StartSync())
			{
				return false;
			}
			StandardEntry(false);
			BeginCommodityUpdates();
			// Only the master animates and records the social; the linked side just loops until
			// FinishLinkedInteraction ends it.
			if (IsMaster)
			{
				ReturnInstance.EnsureMaster();
				StartSocial("Make Out");
				InitiateSocialUI(Actor, Target);
				(LinkedInteractionInstance as NestedCuddleInteraction).Rejected = Rejected;
				mReactToSocialBroadcaster = new ReactionBroadcaster(Actor, Conversation.ReactToSocialParams, new ReactionBroadcaster.BroadcastCallback(SocialComponent.ReactToJealousEventHigh));
				SocialComponent.SendCheatingEvents(Actor, Target, !Rejected);
				// Finds the Actor's seat so the state machine can choose hot-tub animations when
				// the seat is an IHotTubSeat.
				IHasSeatingGroup seatingContainer = Actor.Posture.Container as IHasSeatingGroup;
				Seat seat = seatingContainer.SeatingGroup[Actor];
				ReturnInstance.mCurrentStateMachine.SetParameter("IsHottub", seat is IHotTubSeat);
				// Rejected: play the reject and exit-sitting states, then close the social context
				// at once, since no stages run.
				if (Rejected)
				{
					ReturnInstance.mCurrentStateMachine.RequestState(null, "MakeOutReject");
					ReturnInstance.mCurrentStateMachine.RequestState(null, "ExitSitting");
					FinishSocial("Make Out", true);
					FinishSocialContext();
				}
				else
				{
					ReturnInstance.mCurrentStateMachine.RequestState(null, "MakeOut");
					StartStages();
					DoLoop(ExitReason.Default);
					FinishSocial("Make Out", true);
				}
			}
			else
			{
				DoLoop(ExitReason.Default);
			}
			FinishLinkedInteraction(IsMaster);
			EndCommodityUpdates(!Rejected);
			StandardExit(false, false);
			// Sent by both sides; !IsMaster marks the recipient's copy, and !Rejected records
			// whether it was accepted.
			EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, Actor, Target, "Make Out", !IsMaster, !Rejected, false, CommodityTypes.Undefined));
			EventTracker.SendEvent(EventTypeId.kMadeOut, Actor, Target);
			if (!Rejected)
			{
				Actor.SimDescription.SetFirstKiss(Target.SimDescription);
			}
			else
			{
				// After a rejection the interaction that was interrupted is not resumed during
				// cleanup.
				InvokeDoResumeOnCleanup = false;
			}
			WaitForSyncComplete();
			return !Rejected;
		}

		public override void Cleanup()
		{
			// The broadcaster exists only if the master branch ran, so it is checked for null
			// before disposal.
			if (mReactToSocialBroadcaster != null)
			{
				mReactToSocialBroadcaster.Dispose();
			}
			mReactToSocialBroadcaster = null;
			base.Cleanup();
		}

		private ReactionBroadcaster mReactToSocialBroadcaster;
	}
}
