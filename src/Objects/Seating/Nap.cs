/*
 * Has a sim nap across two adjacent seats of a seating group. FindSeatsToNapOn picks the pair. Run
 * reserves the second seat for the actor, routes to the first and sits, then plays the paired nap
 * animation with the sleeping flag set and lights turned off. DoLoop runs NapLoop for snoring,
 * light-sleeper checks and TiredFromMoving removal until the timed stage or another exit ends it.
 * A successful finish adds HadANiceNap. Both definitions require at least two seats and a usable
 * pair. Only Definition also asks AbleToNap, while ForceDefinition is registered in its static
 * constructor as an inappropriate maid action.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects.Seating
{
	public class Nap : PartInteraction<Sim, IHasSeatingGroup>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		const string sLocalizationKey = "Gameplay/Objects/Seating/Nap";
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		public override void ConfigureInteraction()
		{
			// The single timed stage lasts Sim.NapLengthInMinutes and is started by StartStages in
			// Run.
			TimedStage stageOne = new TimedStage(GetInteractionName(), Sim.NapLengthInMinutes, false, true, true);
			Stages = new List<Stage> {stageOne};
		}

		/// <summary>
		/// Passed by reference to BedSnore, which keeps the snore timing across loop calls.
		/// </summary>
		float NapSoundTime = float.MinValue;

		private void NapLoop(Sims3.SimIFace.StateMachineClient smc,
		                     Sims3.Gameplay.Interactions.InteractionInstance.LoopData data)
		{
			// TimeToRemove is scaled by 60 before it is compared with the loop lifetime.
			if (data.mLifeTime > BuffTiredFromMoving.TimeToRemove*60f)
			{
				Actor.BuffManager.RemoveElement(BuffNames.TiredFromMoving);
			}
			TraitFunctions.BedSnore(Actor, data.mLifeTime, ref NapSoundTime);
			TraitFunctions.CheckLightSleeperDisturbed(Actor);
		}
		// Look for a seat that is [PreferredRoutingSlot] or an open seat.
		// Check 3 possible places for a seat because some seats are not right for the Sim
		private static bool HasSeatsToNapOn(Sim Actor, IHasSeatingGroup Target)
		{
			Seat one, two;
			// Tests have no routing slot yet, so Slot.None is used as the preferred slot.
			return FindSeatsToNapOn(Actor, Target, Slot.None, out one, out two);
		}

		// Look for a seat that is [PreferredRoutingSlot] or an open seat.
		// Check 3 possible places for a seat because some seats are not right for the Sim
		private bool FindSeatsToNapOn(out Seat one, out Seat two)
		{
			return FindSeatsToNapOn(Actor, Target, PreferredRoutingSlot, out one, out two);
		}

		// Look for a seat that is [PreferredRoutingSlot] or an open seat.
		// Check 3 possible places for a seat because some seats are not right for the Sim
		private static bool FindSeatsToNapOn(Sim Actor, IHasSeatingGroup Target, Slot PreferredRoutingSlot, out Seat one,
		                                     out Seat two)
		{
			// Three passes, each starting only if the previous one left a seat null. The first
			// pairs the actor's reserved seat with the preferred seat or a usable neighbour. The
			// second starts from the preferred seat and takes its left or right neighbour. The
			// third scans the whole group.
			one = Target.SeatingGroup[Actor];
			two = Target.SeatingGroup.GetSeat(PreferredRoutingSlot, Target);
			// Prevents a pair made of one seat counted twice.
			if (one == two)
			{
				two = null;
			}
			if (PartData.CanBeUsedBy(one, Actor))
			{
				if (!one.IsAdjacentTo(two) || !PartData.CanBeUsedBy(two, Actor))
				{
					if (PartData.CanBeUsedBy(one.Left, Actor))
					{
						two = one.Left;
					}
					else if (PartData.CanBeUsedBy(one.Right, Actor))
					{
						two = one.Right;
					}
					else
					{
						two = null;
					}
				}
			}
			if ((one == null) || (two == null))
			{
				one = Target.SeatingGroup.GetSeat(PreferredRoutingSlot, Target);
				two = null;
				if (PartData.CanBeUsedBy(one, Actor))
				{
					if (PartData.CanBeUsedBy(one.Left, Actor))
					{
						two = one.Left;
					}
					else if (PartData.CanBeUsedBy(one.Right, Actor))
					{
						two = one.Right;
					}
				}
			}
			if ((one == null) || (two == null))
			{
				one = null;
				two = null;
				// There is no break, so the last usable pair in enumeration order wins, not the
				// first.
				foreach (Seat seat in Target.SeatingGroup)
				{
					if (PartData.CanBeUsedBy(seat, Actor))
					{
						if (PartData.CanBeUsedBy(seat.Left, Actor))
						{
							one = seat;
							two = seat.Left;
						}
						else if (PartData.CanBeUsedBy(seat.Right, Actor))
						{
							one = seat;
							two = seat.Right;
						}
					}
				}
			}
			if (one == null || two == null)
			{
				return false;
			}
			if (one == two)
			{
				return false;
			}
			// The second seat must also be free, since Run reserves it for the actor.
			if (two.InUse)
			{
				return false;
			}
			return true;
		}

		protected override bool Run()
		{
			Seat one, two;
			if (!FindSeatsToNapOn(out one, out two))
			{
				return false;
			}
			// The pose is mirrored when the second seat lies to the right of the first.
			bool isMirrored = two == one.Right;
			// The second seat is reserved before routing, and each failure path below releases it
			// again.
			two.SetContainedSim(Actor, Target.Sittable);
			int index;
			// If the first seat is already occupied, routing is skipped; the check below then
			// requires the occupant to be the actor.
			if (one.ContainedSim == null)
			{
				if (!Actor.RouteToSlotListAndCheckInUse(one.Host, one.RoutingSlot, out index) || Target.HasBeenDestroyed)
				{
					Actor.AddExitReason(ExitReason.RouteFailed);
					if (!Target.HasBeenDestroyed)
					{
						two.SetContainedSim(null, Target.Sittable);
					}
					return false;
				}
				// Another sim took the seat during the route.
				if (one.ContainedSim != null)
				{
					two.SetContainedSim(null, Target.Sittable);
					return false;
				}
				if (!one.SitDown(Actor, one.RoutingSlot[index], null, Autonomous))
				{
					two.SetContainedSim(null, Target.Sittable);
					return false;
				}
			}
			if (one.ContainedSim != Actor)
			{
				two.SetContainedSim(null, Target.Sittable);
				return false;
			}
			if (!Actor.Posture.Satisfies(CommodityKind.Sitting, one.Container))
			{
				Actor.SetObjectToReset();
				Target.SetObjectToReset();
				return false;
			}

			Seat.EnsureLivingChairPosture(Actor);

			LotManager.TurnOffDisturbingElectronics(Actor.LotCurrent, Actor.RoomId);
			EnterStateMachine("SeatingPairs", "EnterSitting", "x");
			SetActor("SeatOrigin", one.Host);
			EnterState("SeatOrigin", "EnterSitting");
			SetParameter("IsMirrored", isMirrored);
			SetParameter("SuffixOrigin", one.IKSuffix);
			SetParameter("SuffixEndpoint", two.IKSuffix);
			// The surface actor is set only when the state machine defines one.
			if (mCurrentStateMachine.HasActorDefinition("surface"))
			{
				mCurrentStateMachine.SetActor("surface", one.Host);
			}
			BeginCommodityUpdates();
			// The sleeping flag is cleared after the loop and again in Cleanup, so it does not
			// stay set if Run exits early.
			Actor.SetIsSleeping(true);
			LightGameObject.AutoLightsOff(Actor);
			AnimateSim("Nap");
			StartStages();
			bool success = DoLoop(ExitReason.Default, NapLoop, null);
			EndCommodityUpdates(success);
			if (success)
			{
				Actor.BuffManager.AddElement(BuffNames.HadANiceNap, Origin.FromNapping);
			}
			Actor.SetIsSleeping(false);
			LightGameObject.AutoLightsOn(Actor);
			AnimateSim("ExitSitting");
			// Releases the reservation made before routing.
			two.SetContainedSim(null, Target.Sittable);
			return success;
		}

		public override void Cleanup()
		{
			Actor.SetIsSleeping(false);
			base.Cleanup();
		}

		[DoesntRequireTuning]
		private sealed class ForceDefinition : InteractionDefinition<Sim, IHasSeatingGroup, Nap>
		{
			/// <summary>
			/// The nap spans two seats, so groups with fewer sections are rejected before
			/// searching.
			/// </summary>
			private const int kMinSeatingSectionsForNap = 2;

			protected override bool Test(Sim a, IHasSeatingGroup target, bool isAutonomous,
			                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if ((target.SeatingGroup == null) || (target.SeatingGroup.Count < kMinSeatingSectionsForNap))
				{
					return false;
				}
				if (!HasSeatsToNapOn(a, target))
				{
					return false;
				}
				return true;
			}

			static ForceDefinition()
			{
				// Registers an instance of this definition with the maid as an inappropriate
				// action.
				Maid.AddInappropriateAction<IHasSeatingGroup, Nap>(new ForceDefinition(), true);
			}
		}

		private sealed class Definition : InteractionDefinition<Sim, IHasSeatingGroup, Nap>, IProvidesTraitShortcutName
		{
			private const int kMinSeatingSectionsForNap = 2;

			protected override bool Test(Sim a, IHasSeatingGroup target, bool isAutonomous,
			                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if ((target.SeatingGroup == null) || (target.SeatingGroup.Count < kMinSeatingSectionsForNap))
				{
					return false;
				}
				if (!HasSeatsToNapOn(a, target))
				{
					return false;
				}
				// Final check; it may set the greyed-out tooltip when the sim cannot nap.
				return a.AbleToNap(isAutonomous, ref greyedOutTooltipCallback, target);
			}

			public string GetTraitShortcutName(Sim actor, IGameObject target, InteractionObjectPair iop)
			{
				return Nap.LocalizeString(actor.IsFemale, "InteractionNameShortcut", new object[0]);
			}
		}
	}
}
