/*
 * A solo interaction that plays a looping panic animation and shows a high-priority scream thought
 * balloon for a tunable number of sim minutes, then plays the exit. A one-shot animation event
 * fades the sim back in and sets mFixedUp. If that event never fires, for example because the
 * interaction is cut short, Cleanup restores full opacity instead. Either path shows the plumb bob
 * again for the active sim. PushGetOut queues this interaction after hiding the plumb bob and
 * taking the sim out of a boat.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Controllers
{
	public class PanicOnWater : Interaction<Sim, Sim>
	{
		private sealed class Definition : SoloSimInteractionDefinition<PanicOnWater>
		{
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}

		[Tunable]
		[TunableComment("Time in Sim minutes for the Panic animations to time out.")]
		private static float kPanicTimeout = 30f;

		/// <summary>
		/// Set by the fade-in event so Cleanup knows the sim is already visible.
		/// </summary>
		private bool mFixedUp;

		public static readonly ISoloInteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			EnterStateMachine("panicafterattack", "Enter", "x");
			// Event 200 from the state machine triggers the fade-in partway through the animation.
			AddOneShotScriptEventHandler(200u, FadeActorIn);
			BeginCommodityUpdates();
			SetParameter("isMermaid", OccultMermaid.IsMatureMermaidAndWearingTail(Actor));
			AnimateSim("PanicLoop");
			ResourceKey key = ResourceKey.CreatePNGKey("iq_krakenattack", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10));
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(new ThumbnailKey(key, ThumbnailSize.Large));
			balloonData.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
			balloonData.mPriority = ThoughtBalloonPriority.High;
			balloonData.mCoolDown = ThoughtBalloonCooldown.None;
			balloonData.Duration = ThoughtBalloonDuration.Medium;
			Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
			// The loop lasts kPanicTimeout sim minutes, which is 30 unless tuned.
			DoTimedLoop(kPanicTimeout);
			AnimateSim("Exit");
			EndCommodityUpdates(succeeded: true);
			return true;
		}

		private void FadeActorIn(StateMachineClient sender, IEvent evt)
		{
			Actor.FadeIn();
			if (Actor.IsActiveSim)
			{
				PlumbBob.ShowPlumbBob();
			}
			mFixedUp = true;
		}

		public override void Cleanup()
		{
			if (!mFixedUp)
			{
				// This is the fallback for when the fade-in event never ran: the sim is made fully
				// opaque and the plumb bob returns.
				Actor.SetOpacity(1f, 0f);
				if (Actor.IsActiveSim)
				{
					PlumbBob.ShowPlumbBob();
				}
			}
			base.Cleanup();
		}
	}
}
