/*
 * Models a Sim seated in a boat, tied to the boat, Sim, seat slot and name key given at
 * construction. Idle attaches the Sim to its seat and starts the boat's state machine for that
 * seat, returning a bridge origin on "Sit". If the seat cannot be used, Idle parents the Sim to a
 * passenger or driver slot instead. Leaving goes through the boat's get-out interaction, which is
 * told which interaction to run afterwards. Cancelling drops the Sim into the water or, when
 * someone aboard cannot swim, sends the driver home. Reset and exit undo the seating, the state
 * machine and the paused soaked effects.
 */
using Sims3.Gameplay.Core;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.Gameplay.Socializing;


namespace Sims3.Gameplay.Objects.Vehicles
{
	public class SittingInBoat : Posture, IHaveCustomTransitionForNullPosturePreconditions, IDoNotGoToStandingOnTransitionFailed
	{
		private Sim mSim;

		private Boat mContainer;

		private Slot mSeatSlot;

		[Tunable]
		[TunableComment("SimMinutes, Num Sim minutes after sim enters Sitting in Boat posture the sim will prefer to do interactions in this posture over all others")]
		public static int kStayInBoatPostureTime = 30;

		private string mNameKey;

		public Slot SeatSlot
		{
			get
			{
				return mSeatSlot;
			}
			set
			{
				mSeatSlot = value;
			}
		}

		private SittingInBoat()
		{
		}

		/// <summary>
		/// The posture is built with no base target; the boat is kept in mContainer and exposed
		/// through Container.
		/// </summary>
		public SittingInBoat(Boat boat, Sim sim, Slot seatSlot, string nameKey)
			: base(null)
		{
			mSim = sim;
			mContainer = boat;
			mSeatSlot = seatSlot;
			mNameKey = nameKey;
		}

		public override bool AllowsOverlays()
		{
			// The driver of a speed boat gets no overlays; other seats and boat types fall back to
			// the base rule.
			if (mContainer is BoatSpeedBoat && mContainer.Driver == mSim)
			{
				return false;
			}
			return base.AllowsOverlays();
		}

		public override bool AllowsReactionOverlay()
		{
			return false;
		}

		public override bool AllowsNormalSocials()
		{
			return false;
		}

		public override bool AllowsRouting()
		{
			return false;
		}

		public override bool PerformIdleLogic
		{
			get
			{
				return false;
			}
		}

		protected override void PopulateInteractions()
		{
		}

		public override IGameObject Container
		{
			get
			{
				return mContainer;
			}
		}

		public override string Name
		{
			get
			{
				// Uses the female form of the name when the Sim is female; with a null Sim the
				// non-female form is used.
				return Localization.LocalizeString(mSim != null && mSim.IsFemale, mNameKey, new object[0]);
			}
		}

		/// <summary>
		/// Scores 1 for the SittingInBoat commodity, and 1 for IsTarget only when the target is
		/// null, the Sim itself or its boat; any other target or commodity scores 0.
		/// </summary>
		public override float Satisfaction(CommodityKind condition, IGameObject target)
		{
			switch (condition)
			{
				case CommodityKind.SittingInBoat:
					return 1f;
				case CommodityKind.IsTarget:
					if (target != null && target != mSim && target != mContainer)
					{
						return 0f;
					}
					return 1f;
				default:
					return 0f;
			}
		}

		public override InteractionInstance GetTransition(InteractionInstance interaction)
		{
			InteractionInstance result = null;
			// An interaction with no posture preconditions always gets the standing transition;
			// otherwise the base picks one.
			if (interaction.PosturePreconditions == null)
			{
				result = GetStandingTransition();
			}
			else
			{
				result = base.GetTransition(interaction);
			}
			Boat.GetOutOfBoat getOutOfBoat = result as Boat.GetOutOfBoat;
			// When the transition is a get-out-of-boat, the original interaction is stored on it
			// so it runs after the Sim is out.
			if (getOutOfBoat != null)
			{
				getOutOfBoat.NextInteraction = interaction;
			}
			return result;
		}

		public override InteractionInstance GetStandingTransition()
		{
			return Boat.GetOutOfBoat.Singleton.CreateInstance(Container, mSim, mSim.InheritedPriority(), false, false);
		}

		public override InteractionInstance GetCancelTransition()
		{
			// If any occupant cannot get out into the water, nobody is dropped overboard: the
			// driver, if there is one, gets a user-directed trip home queued, and null means no
			// cancel transition runs.
			bool someoneCannotSwim = false;
			Boat boat = Container as Boat;
			if (boat != null)
			{
				foreach (Sim occupant in boat.Occupants)
				{
					if (!Boat.CanSimGetOutIntoWater(occupant))
					{
						someoneCannotSwim = true;
						break;
					}
				}
			}
			if (someoneCannotSwim)
			{
				Sim driver = boat.Driver;
				if (driver == null)
				{
					return null;
				}
				driver.InteractionQueue.Add(GoHome.Singleton.CreateInstance(driver.LotHome, driver, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false));
				return null;
			}
			// Otherwise the cancel transition puts this Sim out into the water.
			return Boat.GetOutOfBoat.GetOutIntoWaterSingleton.CreateInstance(Container, mSim, mSim.InheritedPriority(), false, false);
		}

		public override ScriptPosture GetSacsPostureParameter()
		{
			return ScriptPosture.kCarrySittingInWater;
		}

		public override void Shoo(bool yield, List<Sim> shooedSims)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Runs the base idle, then the yielding variant below.
		/// </summary>
		public override BridgeOrigin Idle()
		{
			base.Idle();
			return Idle(true);
		}

		public BridgeOrigin Idle(bool yield)
		{
			// A Sim already parented to the boat keeps its current bridge origin, so repeated
			// idles do not re-attach it or restart the state machine.
			if (mSim.Parent == Container)
			{
				return mSim.BridgeOrigin;
			}
			// The taxi driver seat never takes the seat-slot path; it falls through to the
			// driver-slot attachment at the end.
			bool isTaxiDriverSeat = Container is BoatTaxi && mSeatSlot == mContainer.DriverSlot;
			if (mSeatSlot != 0 && !isTaxiDriverSeat)
			{
				if (!Slots.IsSuccess(Slots.AttachToSlot(mSim.ObjectId, mContainer.ObjectId, (uint)mSeatSlot, true, false)))
				{
					// A failed attach clears mSeatSlot, which also turns OverridePlumbBob on, and
					// control falls through to the fallback attachment.
					mSeatSlot = 0;
				}
				else
				{
					BuffSoaked.BuffInstanceSoaked buffInstanceSoaked = mSim.BuffManager.GetElement(BuffNames.Soaked) as BuffSoaked.BuffInstanceSoaked;
					if (buffInstanceSoaked != null)
					{
						// Soaked effects stay paused while seated and are resumed in
						// OnExitPosture.
						buffInstanceSoaked.PauseEffects();
					}
					// The state machine is created once and reused on later idles; OnReset
					// disposes of it.
					if (CurrentStateMachine == null)
					{
						CurrentStateMachine = mContainer.CreateStateMachineForSpecificBoat(mSim, mSeatSlot, yield);
					}
					if (CurrentStateMachine != null)
					{
						// The pending bridge origin is released and overlays, facial idles and
						// animations are stopped before the boat idle starts, so the seat
						// animation begins from a stopped state.
						BridgeOrigin bridgeOrigin = mSim.BridgeOrigin;
						if (bridgeOrigin != null)
						{
							mSim.BridgeOrigin = null;
							bridgeOrigin.MakeRequest(false);
						}
						mSim.OverlayComponent.StopAllOverlays();
						mSim.IdleManager.StopFacialIdle(true);
						Animation.StopAllAnimation(mSim.ObjectId);
						mContainer.GetSimIntoIdleForSpecificBoat(CurrentStateMachine, yield);
						return new BridgeOrigin(CurrentStateMachine, "x", true, new string[]
						{
							"Sit"
						});
					}
					// Null when the boat supplies no state machine for this seat.
					return null;
				}
			}
			else
			{
				// With a zero seat slot or on a taxi driver seat, any bridge origin is released
				// before the fallback attachment.
				BridgeOrigin currentOrigin = mSim.BridgeOrigin;
				if (currentOrigin != null)
				{
					mSim.BridgeOrigin = null;
					currentOrigin.MakeRequest(false);
				}
			}
			Boat boat = mContainer;
			if (boat != null)
			{
				Slot[] passengerSlots = boat.GetPassengerSlots;
				if (!isTaxiDriverSeat && passengerSlots != null && passengerSlots.Length > 0)
				{
					// A taxi uses a fixed slot constant, other boats their last passenger slot;
					// for example, with three passenger slots index 2 is used. The taxi driver
					// seat, or a boat with no passenger slots, uses the driver slot.
					Slot slot = boat is BoatTaxi ? (Slot)0xA820F8A4u : passengerSlots[passengerSlots.Length - 1];
					Slots.AttachToSlot(mSim.ObjectId, mContainer.ObjectId, (uint)slot, false, false);
				}
				else
				{
					Slots.AttachToSlot(mSim.ObjectId, mContainer.ObjectId, (uint)boat.DriverSlot, false, false);
				}
			}
			// The fallback path hands back no bridge origin.
			return null;
		}

		public override Posture OnReset(IGameObject objectBeingReset)
		{
			// Takes the Sim out of the vehicle, then queues a reset if the Sim object still
			// exists. When that Sim drove a boat generated for an NPC with no home lot, the boat
			// is put into the Sim's inventory.
			if (Container != null)
			{
				Vehicle vehicle = Container as Vehicle;
				if (vehicle != null)
				{
					bool wasDriver = vehicle.Driver == mSim;
					vehicle.GetOut(mSim, true);
					if (Sims3.SimIFace.Objects.IsValid(mSim.ObjectId))
					{
						mSim.SetObjectToReset();
						if (wasDriver)
						{
							BoatOwnable boatOwnable = vehicle as BoatOwnable;
							if (boatOwnable != null && boatOwnable.GeneratedOwnableForNpc && boatOwnable.LotHome == null)
							{
								mSim.Inventory.TryToAdd(vehicle);
							}
						}
					}
				}
			}
			if (CurrentStateMachine != null)
			{
				CurrentStateMachine.Dispose();
				CurrentStateMachine = null;
			}
			// Always null, so no posture remains after a reset.
			return null;
		}

		public override void OnExitPosture()
		{
			BuffSoaked.BuffInstanceSoaked buffInstanceSoaked = mSim.BuffManager.GetElement(BuffNames.Soaked) as BuffSoaked.BuffInstanceSoaked;
			if (buffInstanceSoaked != null)
			{
				buffInstanceSoaked.UnpauseEffects();
			}
			// A Sim still routing with a posture-cancel reason has it swapped for a script-cancel
			// reason.
			if (mSim.IsRouting && mSim.HasExitReason(ExitReason.CancelledByPosture))
			{
				mSim.RemoveExitReason(ExitReason.CancelledByPosture);
				mSim.AddExitReason(ExitReason.CanceledByScript);
			}
			base.OnExitPosture();
		}

		public override bool Compatible(Posture currentPosture)
		{
			// Carry postures are always compatible, so a Sim carrying a child, object, pet or holo
			// pet can sit in the boat; everything else follows the base check.
			if (currentPosture.Satisfies(CommodityKind.CarryingChild, null) || currentPosture.Satisfies(CommodityKind.CarryingObject, null) || currentPosture.Satisfies(CommodityKind.CarryingPet, null) || currentPosture.Satisfies(CommodityKind.CarryingHoloPet, null))
			{
				return true;
			}
			return base.Compatible(currentPosture);
		}

		public override float GetAutonomyScoreMultiplierForInteraction(Sim actor, IGameObject target, PosturePreconditionOptionsData options)
		{
			// Autonomy scores zero while the boat routes and for kStayInBoatPostureTime minutes
			// after its last route. With the default 30, an interaction 10 minutes after the boat
			// stopped scores 0, while one at 31 minutes gets the base multiplier.
			if (mContainer.RoutingComponent.IsRouting)
			{
				return 0f;
			}
			if (SimClock.ElapsedTime(TimeUnit.Minutes, mContainer.LastRouteTimeStamp) < (float)kStayInBoatPostureTime)
			{
				return 0f;
			}
			return base.GetAutonomyScoreMultiplierForInteraction(actor, target, options);
		}

		public override bool OverridePlumbBob
		{
			get
			{
				// The plumb bob is reparented only when the Sim has no seat slot.
				return mSeatSlot == 0;
			}
		}

		public override bool ParentPlumbBob(Core.PlumbBob plumbbob, Slot originalSlot, Vector3 originalOffset)
		{
			if (!OverridePlumbBob)
			{
				return false;
			}
			// Attaches the plumb bob to the boat's effect slot, offset 0.5 up on y.
			Vector3 position = new Vector3(0f, 0.5f, 0f);
			TransformParentingReturnCode code = Slots.AttachToSlot(plumbbob.ObjectId, mContainer.ObjectId, Vehicle.VehicleFx2, false, ref position, ref position, 0f);
			return Sims3.SimIFace.Slots.IsSuccess(code);
		}
	}
}
