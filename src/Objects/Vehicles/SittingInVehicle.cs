/*
 * Keeps a Sim seated in a vehicle as a posture that blocks autonomy, routing, normal socials and
 * reaction overlays. The constructor turns autonomy off, and both OnExitPosture and OnReset turn
 * it back on. Idle attaches the Sim to its seat slot and drives the vehicle's animation state
 * machine from Standing to Sit, handing the caller a bridge origin. If the Sim has no seat slot,
 * or attaching to it fails, Idle parents the Sim to a car passenger or driver slot with no
 * animation. OnReset takes the Sim out of the vehicle and releases the state machine.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using static Sims3.SimIFace.Animation;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.SACS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using static Sims3.Gameplay.ActorSystems.BuffSoaked;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Locations;
using Sims3.Gameplay.Utilities;
namespace Sims3.Gameplay.Objects.Vehicles
{
	public class SittingInVehicle : Posture
	{
		/// <summary>
		/// The seated Sim, who is also the "x" actor in the vehicle state machine.
		/// </summary>
		private Sim mSim;

		private Vehicle mContainer;

		/// <summary>
		/// Seat to attach the Sim to. Idle sets it to Slot.None when attaching fails, which sends
		/// later Idle calls down the no-animation path and makes OverridePlumbBob true.
		/// </summary>
		private Slot mSeatSlot;

		/// <summary>
		/// Localization key that the Name property resolves on each read.
		/// </summary>
		private string mNameKey;

		private SittingInVehicle()
		{
		}

		/// <summary>
		/// Base posture gets no parent posture. Autonomy is disabled only when a Sim with an
		/// autonomy component is passed; OnExitPosture and OnReset each call the matching
		/// decrement.
		/// </summary>
		public SittingInVehicle(Vehicle car, Sim sim, Slot seatSlot, string nameKey) : base(null)
		{
			this.mSim = sim;
			if (this.mSim != null && this.mSim.Autonomy != null)
			{
				this.mSim.Autonomy.IncrementAutonomyDisabled();
			}
			this.mContainer = car;
			this.mSeatSlot = seatSlot;
			this.mNameKey = nameKey;
		}

		public Slot SeatSlot
		{
			get
			{
				return this.mSeatSlot;
			}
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
				return this.mContainer;
			}
		}

		public override string Name
		{
			get
			{
				return Localization.LocalizeString(this.mNameKey, new object[0]);
			}
		}

		/// <summary>
		/// SittingInCar is always satisfied. IsTarget is satisfied for a null target, the seated
		/// Sim or this vehicle, so a check against another object returns 0.
		/// </summary>
		public override float Satisfaction(CommodityKind condition, IGameObject target)
		{
			switch (condition)
			{
			case CommodityKind.SittingInCar:
				return 1f;
			case CommodityKind.IsTarget:
				if (target == null || target == this.mSim || target == this.mContainer)
				{
					return 1f;
				}
				break;
			}
			return 0f;
		}

		public override InteractionInstance GetStandingTransition()
		{
			// Standing up always means running the vehicle's get-out interaction on the container,
			// at the Sim's inherited priority.
			return Vehicle.GetOutOfVehicle.Singleton.CreateInstance(this.Container, this.mSim, this.mSim.InheritedPriority(), false, false);
		}

		public override InteractionInstance GetCancelTransition()
		{
			return null;
		}

		public override ScriptPosture GetSacsPostureParameter()
		{
			return ScriptPosture.kPostureSittingInCar;
		}

		public override void Shoo(bool yield, List<Sim> shooedSims)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override BridgeOrigin Idle()
		{
			base.Idle();
			return this.Idle(true);
		}

		/// <summary>
		/// The first check returns early when the Sim is already parented to this vehicle, so
		/// repeated idles do not re-attach or restart animation.
		/// </summary>
		public BridgeOrigin Idle(bool yield)
		{
			if (this.mSim.Parent == this.Container)
			{
				return this.mSim.BridgeOrigin;
			}
			if (this.mSeatSlot != Slot.None)
			{
				// On failure the seat is cleared and control falls through to the passenger/driver
				// slot attach below. Idle then returns null with no animation.
				if (!Slots.IsSuccess(Slots.AttachToSlot(this.mSim.ObjectId, this.mContainer.ObjectId, (uint)this.mSeatSlot, true, false)))
				{
					this.mSeatSlot = Slot.None;
				}
				else
				{
					// Soaked effects are paused while seated; OnExitPosture unpauses them.
					BuffInstanceSoaked buffInstanceSoaked = this.mSim.BuffManager.GetElement(BuffNames.Soaked) as BuffInstanceSoaked;
					if (buffInstanceSoaked != null)
					{
						buffInstanceSoaked.PauseEffects();
					}
					if (this.CurrentStateMachine == null)
					{
						// The state machine is acquired only once. Later Idle calls reuse it and
						// only request Sit again.
						this.CurrentStateMachine = StateMachineClient.Acquire(this.mSim.ObjectId, this.mContainer.GetObjectStateMachineName(), this.mContainer.GetObjectStateMachineAnimationPriority(this.mSim, this.mSeatSlot), yield);
						if (this.CurrentStateMachine != null)
						{
							this.CurrentStateMachine.SetActor("x", this.mSim);
							this.CurrentStateMachine.SetActor("car", this.mContainer);
							this.CurrentStateMachine.EnterState("x", "Standing");
							this.mContainer.SetStateMachineParameters(this.mSim, this.CurrentStateMachine, this.mSeatSlot);
							this.mSim.RoutingComponent.RoutingParent = this.mContainer;
						}
					}
					if (this.CurrentStateMachine != null)
					{
						BridgeOrigin bridgeOrigin = this.mSim.BridgeOrigin;
						if (bridgeOrigin != null)
						{
							// Any bridge origin the Sim was holding is cleared and its request is
							// made before the new Sit request, so two bridges never drive the Sim
							// at once.
							this.mSim.BridgeOrigin = null;
							bridgeOrigin.MakeRequest(false);
						}
						this.CurrentStateMachine.RequestState(yield, "x", "Sit", DriverRequestFlags.FullStateChain);
						// The returned bridge starts from the Standing state that was entered
						// above.
						return new BridgeOrigin(this.CurrentStateMachine, "x", true, new string[]
						{
							"Standing"
						});
					}
					return null;
				}
			}
			else
			{
				// With no seat slot there is no animation, so any pending bridge origin is just
				// released.
				BridgeOrigin currentBridgeOrigin = this.mSim.BridgeOrigin;
				if (currentBridgeOrigin != null)
				{
					this.mSim.BridgeOrigin = null;
					currentBridgeOrigin.MakeRequest(false);
				}
			}
			Car car = this.mContainer as Car;
			if (car != null)
			{
				Slot[] passengerSlots = car.GetPassengerSlots();
				if (passengerSlots.Length > 0)
				{
					// Uses the last passenger slot. For a car with no passenger slots it falls
					// back to the driver slot.
					Slot s = passengerSlots[passengerSlots.Length - 1];
					Slots.AttachToSlot(this.mSim.ObjectId, this.mContainer.ObjectId, (uint)s, false, false);
				}
				else
				{
					Slots.AttachToSlot(this.mSim.ObjectId, this.mContainer.ObjectId, (uint)car.DriverSlot, false, false);
				}
			}
			return null;
		}

		public override Posture OnReset(IGameObject objectBeingReset)
		{
			// Runs before the Sim is taken out, so the autonomy count set by the constructor is
			// released even when the vehicle is gone.
			this.mSim.Autonomy.DecrementAutonomyDisabled();
			if (this.Container != null)
			{
				Vehicle vehicle = this.Container as Vehicle;
				if (vehicle != null)
				{
					// Must be read before GetOut, because after the Sim is out the vehicle's
					// Driver no longer points at them.
					bool wasDriver = vehicle.Driver == this.mSim;
					vehicle.GetOut(this.mSim, true);
					if (Sims3.SimIFace.Objects.IsValid(this.mSim.ObjectId))
					{
						this.mSim.SetObjectToReset();
						// An NPC-generated ownable car with no home lot goes into the driver's
						// inventory, so it is not left with no owner once the driver is reset.
						if (wasDriver && vehicle is CarOwnable && ((CarOwnable)vehicle).GeneratedOwnableForNpc && ((CarOwnable)vehicle).LotHome == null)
						{
							this.mSim.Inventory.TryToAdd(vehicle);
						}
					}
				}
			}
			if (this.CurrentStateMachine != null)
			{
				this.CurrentStateMachine.Dispose();
				this.CurrentStateMachine = null;
			}
			return null;
		}

		public override void OnExitPosture()
		{
			BuffInstanceSoaked buffInstanceSoaked = this.mSim.BuffManager.GetElement(BuffNames.Soaked) as BuffInstanceSoaked;
			if (buffInstanceSoaked != null)
			{
				buffInstanceSoaked.UnpauseEffects();
			}
			this.mSim.Autonomy.DecrementAutonomyDisabled();
			this.mSim.BuffManager.UnpauseBuff(BuffNames.NewCarSmell);
			this.mSim.BuffManager.UnpauseBuff(BuffNames.Carpooling);
			this.mSim.BuffManager.UnpauseBuff(BuffNames.FeelingAlive);
			this.mSim.BuffManager.UnpauseBuff(BuffNames.WastingNaturalResources);
			this.mSim.BuffManager.UnpauseBuff(BuffNames.SavingTheEnvironment);
			this.mSim.BuffManager.UnpauseBuff(BuffNames.RebelRide);
			// A routing Sim that was cancelled because this posture ended is marked as cancelled
			// by script instead.
			if (this.mSim.IsRouting && this.mSim.HasExitReason(ExitReason.CancelledByPosture))
			{
				this.mSim.RemoveExitReason(ExitReason.CancelledByPosture);
				this.mSim.AddExitReason(ExitReason.CanceledByScript);
			}
			base.OnExitPosture();
		}

		public override bool Compatible(Posture currentPosture)
		{
			// Carrying a child, an object, a pet or a holo-pet does not block entering this
			// posture; anything else defers to the base rule.
			return currentPosture.Satisfies(CommodityKind.CarryingChild, null) || currentPosture.Satisfies(CommodityKind.CarryingObject, null) || currentPosture.Satisfies(CommodityKind.CarryingPet, null) || currentPosture.Satisfies(CommodityKind.CarryingHoloPet, null) || base.Compatible(currentPosture);
		}

		public override bool OverridePlumbBob
		{
			get
			{
				// True for mobile motive cars, or when the Sim has no seat, which includes a seat
				// whose attach failed.
				return this.mContainer is CarMotiveMobile || this.mSeatSlot == Slot.None;
			}
		}

		public override bool ParentPlumbBob(PlumbBob plumbbob, Slot originalSlot, Vector3 originalOffset)
		{
			if (!this.OverridePlumbBob)
			{
				return false;
			}
			// The plumb bob rides half a unit above the vehicle's effects slot. The same vector is
			// passed as both offset arguments.
			Vector3 vector = new Vector3(0f, 0.5f, 0f);
			TransformParentingReturnCode returnCode = Slots.AttachToSlot(plumbbob.ObjectId, this.mContainer.ObjectId, Vehicle.VehicleFx2, false, ref vector, ref vector, 0f);
			return Slots.IsSuccess(returnCode);
		}
	}
}
