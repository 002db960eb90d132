/*
 * Target side of a Make Move started by MakeMoveSimA, which runs the animation and sets Rejected
 * here before its sync completes. This side joins the sync without initiating, marks itself
 * Started, which MakeMoveSimA waits for, then Committed, and waits for the sync to complete. On
 * rejection it sends a hot tub Sim back to relaxing.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Seating
{
	public class MakeMoveSimB : SocialInteractionBase
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			Seat.EnsureLivingChairPosture(Actor);

			IHasSeatingGroup group = Actor.Posture.Container as IHasSeatingGroup;
			// Looked up before syncing so a failed sync can still push hot tub relaxing from this
			// seat.
			Seat seatX = group.SeatingGroup[Actor];

			if (!StartSync(false))
			{
				StartSeatedCuddleA.PushRelaxIfHottub(seatX, Autonomous, CancellableByPlayer);
				return false;
			}

			StandardEntry(false);

			Actor.SynchronizationLevel = Sim.SyncLevel.Started; // Force the other Sim... who was NotStarted

			BeginCommodityUpdates();

			// Commits this side before waiting for MakeMoveSimA to finish the animation.
			Actor.SynchronizationLevel = Sim.SyncLevel.Committed;
			FinishLinkedInteraction(false);
			WaitForSyncComplete();
			
			EndCommodityUpdates(!Rejected);

			// Rejected was copied in by MakeMoveSimA before the sync completed.
			if (Rejected)
			{
				StartSeatedCuddleA.PushRelaxIfHottub(seatX, Autonomous, CancellableByPlayer);
			}

			StandardExit(false, false);

			return !Rejected;
		}

		private sealed class Definition : InteractionDefinition<Sim, Sim, MakeMoveSimB>
		{
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}
	}
}
