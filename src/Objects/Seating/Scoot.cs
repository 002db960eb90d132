/*
 * Moves a seated sim sideways along its seating group to a target seat, one neighbouring seat per
 * animation step. The target is TargetSeat when a caller sets it, as MultiSeatObject does, or else
 * the seat at the preferred routing slot; the definition test checks that a clicked seat is
 * reachable by scooting.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Objects.Seating
{
	public class Scoot : PartInteraction<Sim, IHasSeatingGroup>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		public Seat TargetSeat;
		
		/// <summary>
		/// Runs only for a sim that already holds a seat in the target's group.
		/// </summary>
		public override bool Test()
		{
			return Target.SeatingGroup[Actor] != null;
		}

		protected override bool Run()
		{
			StandardEntry(false);
			EnterStateMachine("SeatingPairs", "EnterSitting", "x", "SeatOrigin");
			var seatingGroup = Target.SeatingGroup;
			var seat = seatingGroup[Actor];
			var seat2 = TargetSeat ?? seatingGroup.GetSeat(PreferredRoutingSlot, Target);
			Seat.Direction direction;
			// Fails before any scoot animation if the target cannot be reached; the returned
			// direction picks the side to move toward, with Right mirroring the animation.
			if (!seat2.CouldScootToHere(Actor, out direction))
			{
				StandardExit(false, false);
				return false;
			}

			var flag = direction == Seat.Direction.Right;
			SetParameter("IsMirrored", flag);
			Seat.EnsureLivingChairPosture(Actor);
			BeginCommodityUpdates();
			// Each pass claims the neighbouring seat, animates, moves use lists and posture over,
			// then frees the seat left behind; it stops with false if the neighbour is missing or
			// in use. Example: moving right from seat A to seat C takes two passes, A to B then B
			// to C.
			while (seat2.ContainedSim != Actor)
			{
				var seat3 = flag ? seat.Right : seat.Left;
				if ((seat3 == null) || seat3.InUse)
				{
					StandardExit(false, false);
					return false;
				}
				seat3.SetContainedSim(Actor, ((IGameObject)Target).PartComponent);
				SetActor("SeatOrigin", seat.Container);
				SetActor("SeatEndpoint", seat3.Container);
				SetParameter("SuffixOrigin", seat.IKSuffix);
				SetParameter("SuffixEndpoint", seat3.IKSuffix);
				if (mCurrentStateMachine.HasActorDefinition("surface"))
					mCurrentStateMachine.SetActor("surface", (IHasScriptProxy)Target);
				
				AnimateSim("Scoot");
				
				var seat4 = seat3 as IHotTubSeat;
				if (seat4 != null)
					seat4.TransferDrinksIfNeeded(seat as IHotTubSeat);

				AnimateSim("MaybeScootAgain");
				
				((IGameObject)seat.Host).RemoveFromUseList(Actor);
				((IGameObject)seat3.Host).AddToUseList(Actor);
				((Actor.Posture as ISeatPosture)).Seat = seat3;
				Actor.Posture.CurrentStateMachine.SetParameter("sitTemplateSuffix", seat3.IKSuffix);
				seat.SetContainedSim(null, ((IGameObject)Target).PartComponent);
				seat = seat3;
			}

			EndCommodityUpdates(true);
			StandardExit(false, false);
			AnimateSim("ExitSitting");
			return true;
		}

		private sealed class Definition : InteractionDefinition<Sim, IHasSeatingGroup, Scoot>
		{
			protected override bool Test(Sim a, IHasSeatingGroup target, bool isAutonomous,
				ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}

			/// <summary>
			/// Passes when the actor is seated here and nothing was clicked; with a click, the
			/// nearest part must be a seat the actor could scoot to.
			/// </summary>
			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters,
				ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				var seatingGroup = parameters.Target as IHasSeatingGroup;
				if (seatingGroup != null && seatingGroup.SeatingGroup[parameters.Actor as Sim] != null)
				{
					if (parameters.Hit == GameObjectHit.NoHit)
						return InteractionTestResult.Pass;

					var part = ((IGameObject)seatingGroup).PartComponent.GetNearestPart(parameters.Hit.mPoint) as Seat;
					if (part != null)
					{
						Seat.Direction direction;
						return
							InteractionDefinitionUtilities.FromBool(part.CouldScootToHere(parameters.Actor as Sim, out direction));
					}
				}

				return InteractionTestResult.GenericFail;
			}
		}
	}
}
