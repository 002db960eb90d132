/*
 * A hidden interaction that runs on the sim a rider is mounted on, linked to the rider's social
 * through RiderInteraction. Its definition test always passes. Run checks that the rider's
 * interaction is queued or transitioning on the sync target, then loops with commodity updates.
 * After the loop it passes its exit reason to the rider's interaction and waits for that
 * interaction to finish before the final sync.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Socializing
{
	public class MountedSlaveSocialInteraction : Sim.MountedSlaveInteraction
	{
		private sealed class MountedSlaveSocialDefinition : InteractionDefinition<Sim, Sim, MountedSlaveSocialInteraction>
		{
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}

		public static readonly InteractionDefinition SocialSingleton = new MountedSlaveSocialDefinition();

		/// <summary>
		/// Set by MountedSocialInteractionA right after queueing this interaction.
		/// LinkedInteractionInstance reads and writes this same field.
		/// </summary>
		public InteractionInstance RiderInteraction;

		public override InteractionInstance LinkedInteractionInstance
		{
			get
			{
				return RiderInteraction;
			}
			set
			{
				RiderInteraction = value;
			}
		}

		public override void ConfigureInteraction()
		{
			base.ConfigureInteraction();
			Hidden = true;
		}

		protected override bool Run()
		{
			bool flag = false;
			// Returns false without starting commodity updates when there is no rider interaction
			// or no sync target. It also does so when the rider's interaction is neither queued on
			// nor transitioning for the sync target.
			if (RiderInteraction == null)
			{
				return false;
			}
			Sim syncTarget = GetSyncTarget();
			if (syncTarget==null)
			{
				return flag;
			}

			if (!syncTarget.InteractionQueue.HasInteraction(RiderInteraction) && syncTarget.InteractionQueue.TransitionInteraction != RiderInteraction)
			{
				return flag;
			}
			// Commodity updates wrap the loop, and EndCommodityUpdates gets the loop's result. The
			// sync wait comes last.
			BeginCommodityUpdates();
			flag = DoLoop(ExitReason.Default);
			CopyExitReasonToLinkedInteraction();
			WaitForMasterInteractionToFinish();
			EndCommodityUpdates(flag);
			WaitForSyncComplete();
			return flag;
		}
	}
}
