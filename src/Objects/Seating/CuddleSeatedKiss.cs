/*
 * Kiss played as a nested social inside a running seated cuddle. The master side first makes its
 * parent CuddleSeated the master, so the state machine it owns can be driven, then copies Rejected
 * to the linked partner and requests either "Kiss" or "KissReject" followed by "ExitSitting"; the
 * other side just loops until the master finishes. Both sides then report the social, and on
 * success record the first kiss and a full moon buff at night. A rejected kiss also ends the
 * cuddle, so resuming it on Cleanup is turned off.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Objects.Seating
{
	public class CuddleSeatedKiss : NestedCuddleInteraction
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		ReactionBroadcaster mReactToSocialBroadcaster;

		protected override bool Run()
		{
			if (!StartSync())
			{
				return false;
			}

			StandardEntry(false);
			BeginCommodityUpdates();
			if (IsMaster)
			{
				// Swaps seats if needed so this Actor's CuddleSeated holds the state machine
				// requested below.
				ReturnInstance.EnsureMaster();
				StartSocial("Kiss");
				InitiateSocialUI(Actor, Target);
				(LinkedInteractionInstance as NestedCuddleInteraction).Rejected = Rejected;

				// Disposed in Cleanup.
				this.mReactToSocialBroadcaster = new ReactionBroadcaster(Actor, Conversation.ReactToSocialParams, SocialComponent.ReactToJealousEventMedium);
				SocialComponent.SendCheatingEvents(Actor, Target, !Rejected);
				// On rejection the cuddle is left entirely: the Sims exit sitting and the social
				// context is closed.
				if (Rejected)
				{
					ReturnInstance.mCurrentStateMachine.RequestState(null, "KissReject");
					ReturnInstance.mCurrentStateMachine.RequestState(null, "ExitSitting");
					FinishSocial("Kiss", true);
					FinishSocialContext();
				}
				else
				{
					ReturnInstance.mCurrentStateMachine.RequestState(null, "Kiss");
					FinishSocial("Kiss", true);
				}
			}
			else
			{
				// The non-master side waits here while the master's state requests play.
				DoLoop(ExitReason.Default);
			}
			FinishLinkedInteraction(this.IsMaster);
			EndCommodityUpdates(!Rejected);
			StandardExit(false, false);
			EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, Actor, Target, "Kiss", !IsMaster, !Rejected, false, CommodityTypes.Undefined));
			if (!Rejected)
			{
				Actor.SimDescription.SetFirstKiss(Target.SimDescription);
				if (SimClock.IsNightTime() && SimClock.IsFullMoon())
				{
					Actor.BuffManager.AddElement(BuffNames.KissedUnderFullMoon, Origin.None);
					EventTracker.SendEvent(EventTypeId.kKissedUnderFullMoon, Actor);
				}
			}
			else
			{
				// The cuddle has already exited sitting, so the parent must not be resumed.
				InvokeDoResumeOnCleanup = false;
			}
			WaitForSyncComplete();
			return !Rejected;
		}

		public override void Cleanup()
		{
			// Disposed before base.Cleanup, which may resume the parent cuddle.
			if (this.mReactToSocialBroadcaster != null)
			{
				this.mReactToSocialBroadcaster.Dispose();
				this.mReactToSocialBroadcaster = null;
			}
			base.Cleanup();
		}

		private sealed class Definition : InteractionDefinition<Sim, Sim, CuddleSeatedKiss>
		{
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (SocialTest.isToad(a, target))
				{
					return false;
				}
				// Both Sims must already be in a seated cuddle or a nested cuddle social.
				return CuddleSeatedKiss.Test(a, target);
			}
		}
	}
}
