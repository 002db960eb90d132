/*
 * Target side of starting a cuddle with a Sim who sits in SeatX. If this Sim is not already in
 * SeatY, it routes to a free seat beside SeatX and either plays a rejection and walks away, or
 * sits down there. Then it completes the sync with the linked interaction and, for a Frankenstein
 * Sim in a hot tub, pushes a short-out.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Seating
{
	public class StartSeatedCuddleB : SocialInteractionBase
	{
		public static readonly InteractionDefinition Singleton = new Definition();
		/// <summary>
		/// Both definitions accept any pair; they only differ by type.
		/// </summary>
		public static readonly InteractionDefinition HotTubSingleton = new HotTubDefinition();
		public Seat SeatX;
		public Seat SeatY;
		public bool Reject;

		[Tunable]
		public static int kTargetLookAtPriority = Sim.LookAtPriorityForSocializingSim;

		protected override bool Run()
		{
			if (!StartSync(false))
			{
				StartSeatedCuddleA.PushRelaxIfHottub(SeatY, Autonomous, CancellableByPlayer);
				return false;
			}

			Actor.LookAtManager.SetInteractionLookAt(Target, kTargetLookAtPriority, LookAtJointFilter.HeadAndEyes);

			// A given SeatY is kept only if this Sim is actually in it; otherwise a seat is found
			// below.
			if (SeatY != null && SeatY.ContainedSim != Actor)
			{
				SeatY = null;
			}
			if (SeatY == null)
			{
				// Candidates are SeatX's left and right seats, where this Sim can use them.
				List<PartData> list = new List<PartData>();
				if (PartData.CanBeUsedBy(SeatX.Left, Actor))
				{
					list.Add(SeatX.Left);
				}
				if (PartData.CanBeUsedBy(SeatX.Right, Actor))
				{
					list.Add(SeatX.Right);
				}
				SimIFace.Slot slot;
				PartData partData;
				if (!Actor.RouteToUnusedPart(list, null, out slot, out partData))
				{
					return false;
				}
				// A rejection happens only after routing next to the seat: turn, react, release
				// the partner with level Routed, then move away.
				if (Reject)
				{
					Actor.RouteTurnToFace(Target.Position);
					Actor.PlayReaction(ReactionTypes.SocialRejectB, ReactionSpeed.ImmediateWithoutOverlay);
					Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
					FinishLinkedInteraction(false);
					WaitForSyncComplete();
					Actor.RouteAway(StartSeatedCuddleA.kMinDistanceToMoveAwayWhenRejected, StartSeatedCuddleA.kMaxDistanceToMoveAwayWhenRejected, true, new InteractionPriority(InteractionPriorityLevel.Zero), false, true, true, RouteDistancePreference.NoPreference);
					return true;
				}
				else
				{
					// The seat to sit in is resolved from the slot routed to.
					SeatY = SeatX.Host.SeatingGroup.GetSeat(slot, (IHasSeatingGroup)partData.Container);
					if (!SeatY.SitDown(Actor, slot, SeatX.ContainedSim, Autonomous))
					{
						// Failing to sit still releases the partner with level Routed before
						// returning false.
						Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
						FinishLinkedInteraction(false);
						WaitForSyncComplete();
						return false;
					}
				}
			}

			// Completed here tells the linked side this Sim is seated.
			Seat.EnsureLivingChairPosture(Actor);

			Actor.SynchronizationLevel = Sim.SyncLevel.Completed;
			FinishLinkedInteraction(false);
			WaitForSyncComplete();

			// Frankenstein Sims seated in a hot tub get a short-out pushed.
			if (Actor.SimDescription.IsFrankenstein && Actor.Parent is IHotTub)
			{
				OccultFrankenstein.PushFrankensteinShortOut(Actor);
			}
			return true;
		}

		private sealed class Definition : InteractionDefinition<Sim, Sim, StartSeatedCuddleB>
		{
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}

		private sealed class HotTubDefinition : InteractionDefinition<Sim, Sim, StartSeatedCuddleB>
		{
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}
	}
}
