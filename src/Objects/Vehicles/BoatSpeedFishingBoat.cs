/*
 * Three boat types customise shared vehicle behaviour: what each one shows, how Sims sit in it and
 * how its animation state machines are driven. The speed fishing boat supplies its own environment
 * tuning and mooring effect slot, and it treats every interaction as indoors. The rowboat keeps
 * its seating tied to mPassengers.Count: adding a passenger grows the list first, then reads the
 * slot table for the new count and slides seated Sims forward, and DriverSlot follows the same
 * count. When the rowboat moves a Sim it fades the Sim out, reattaches it to the new slot, resets
 * the animation parameters and fades it back in. The sailboat keeps mSailState in step with its
 * geometry and sound as drivers board or leave, the boat parks and Sims fish.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Skills;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Queries = Sims3.Gameplay.Queries;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.Vehicles
{
    /// <summary>
    /// A speed boat that uses its own tuning and mooring effect slot, and reports itself as indoors
    /// for interactions.
    /// </summary>
    public class BoatSpeedFishingBoat : BoatSpeedBoat, ICanCountAsBeingIndoors
    {
		[Tunable]
		private static EnvironmentMotive kSpeedFishingEnvironmentTuning = new EnvironmentMotive();

		private static Slot kBoatFXMooringSlot = (Slot)831137839u;


        public override EnvironmentMotive EnvironmentTuning
        {
            get { return BoatSpeedFishingBoat.kSpeedFishingEnvironmentTuning; }
        }

        public override Slot FXMooringSlot
        {
            get { return kBoatFXMooringSlot; }
        }

		/// <summary>
		/// Returns true whatever the instance is, so every interaction on this boat counts as
		/// indoors.
		/// </summary>
		public bool IsInteractionConsideredIndoors(InteractionInstance instance)
		{
			return true;
		}
    }

    /// <summary>
    /// A rowboat whose seats shift as Sims board. The driver starts in kSingleRowerSlot and moves
    /// to kMainRowerSlot when a third passenger arrives.
    /// </summary>
    public class BoatRowBoat : BoatMultipleOccupancy, IFishingCapableBoat, IBoatNotUsuallyUsedForTransportation
    {
        public const Slot kSingleRowerSlot = (Slot)2820733088u; /* slot 6: the driver's slot of Sim driving a boat with just one Sim in it.*/
        public const Slot kMainRowerSlot = (Slot)2820733095u; /* slot 5: on Driver's starboard side, is the main rower's slot.*/
        public const Slot kSecondRowerSlot = (Slot)2820733092u; /* slot 4: on Driver's port side, is the second rower's slot.*/

		[Tunable]
		public static EnvironmentMotive kEnvironmentTuning = new EnvironmentMotive();

		private static Slot kHeadlightSlot = (Slot)831137836u;
		private static string kHeadlightEffectName = "rowboatHeadLight";

		/// <summary>
		/// Holds the headlight effect while it is on. It is null while the lights are off, so the
		/// null check in TurnHeadlightsOn stops a second effect from being created.
		/// </summary>
		private VisualEffect mHeadlightEffect;

		#region Gets/Sets

		public override EnvironmentMotive EnvironmentTuning
        {
            get { return BoatRowBoat.kEnvironmentTuning; }
        }

        public Sim GetSecondRower()
        {
            // Reads the slot whose value equals kSecondRowerSlot and returns null when that slot
            // is empty or holds something that is not a Sim.
            return (GetContainedObject((Slot)2820733092u) as Sim);
        }

		protected override void TurnHeadlightsOn()
		{
			base.TurnHeadlightsOn();
			// The effect is created, parented to the headlight slot and started only once. Repeat
			// calls while it is on only run the base behaviour.
			if (mHeadlightEffect == null)
			{
				mHeadlightEffect = VisualEffect.Create(kHeadlightEffectName);
				mHeadlightEffect.ParentTo(this, kHeadlightSlot);
				mHeadlightEffect.Start();
			}
		}


		protected override void TurnHeadlightsOff()
		{
			base.TurnHeadlightsOff();
			// Disposing and clearing the field lets the next TurnHeadlightsOn build a fresh
			// effect.
			if (mHeadlightEffect != null)
			{
				mHeadlightEffect.Dispose();
				mHeadlightEffect = null;
			}
		}

		protected override bool ValidAgeToUse(SimDescription desc, bool bIgnoreCanDrive)
		{
			// Allows children and older Sims and ignores bIgnoreCanDrive, so the driving check
			// never affects this boat.
			return desc.ChildOrAbove;
		}
        /// <summary>
        ///  Gets the current state machine name, which is based on what kind of vehicle it is.
        ///  </summary>
        /// <returns>
        ///  String to use for the state machine name
        ///  </returns>
        public override string GetObjectStateMachineName()
        {
            string result;
            result = "RowBoat";
            return result;
        }
        /// <summary>
        ///  Returns the boats seat based on the boat slot.
        ///  </summary>
        /// <param name="seatSlot">
        ///  The slot the Sim is currently sitting in.
        ///  </param>
        /// <param name="seatIndex">
        ///  An index for which of the passenger slots.
        ///  </param>
        /// <returns>
        ///  The current seat in the boat.
        ///  </returns>
        protected override BoatSeat GetBoatSeatFromSlot(Slot seatSlot, int seatIndex)
        {
            BoatSeat result;
            result = BoatSeat.middle;
            int num;
            num = seatIndex;
            // The slot argument is ignored and only the index picks the seat. Indices 1 and 3 give
            // left, 2 and 4 give right, and 5, 6 or any other value (0 or 7, for example) give
            // middle.
            switch(num)
            {
                case 1:
                case 3:
                    result = BoatSeat.left;
                    break;
                case 2:
                case 4:
                    result = BoatSeat.right;
                    break;
                case 5:
                case 6:
                    result = BoatSeat.middle;
                    break;
            }
            return result;
        }

        public override void SetStateMachineParameters(Sim sim, StateMachineClient smc, Slot seatSlot)
        {
            SetStateMachineParameters(sim, smc, seatSlot, false);
        }

        public void SetStateMachineParameters(Sim sim, StateMachineClient smc, Slot seatSlot, bool isFishing)
        {
            // IsFront is true only for the three rower slots, compared by their raw values.
            bool flag = seatSlot == (Slot)2820733095u || seatSlot == (Slot)2820733092u || seatSlot == (Slot)2820733088u;
            smc.SetParameter("IsFront", flag);
            // DriverSlot depends on the passenger count, so the same slot can count as the driver
            // seat with two passengers but not with three.
            smc.SetParameter("IsDriver", seatSlot == DriverSlot);

            int num = Car.SeatIndexFromSlot(seatSlot);
            int num2 = -1;
            // When fishing, the animation suffix is remapped: index 5 uses suffix 4, index 6 uses
            // suffix 1, and any other index keeps its own number.
            if(isFishing)
            {
                if(num == 5)
                {
                    num2 = 4;
                }
                else if(num == 6)
                {
                    num2 = 1;
                }
            }

            SetSeatSuffixParameter(smc, num2 != -1 ? num2 : num);
            BoatSeat boatSeat = GetBoatSeatFromSlot(seatSlot, num);
            // When fishing from a front seat, the seat side is mirrored. Left becomes right, and
            // both right and middle become left. For example, index 6 maps to middle, so it is
            // sent as left while fishing.
            if(isFishing)
            {
                if(flag)
                {
                    boatSeat = (boatSeat == BoatSeat.left ? BoatSeat.right : BoatSeat.left);
                }
            }

            smc.SetParameter("BoatSeat", boatSeat);
        }

        protected override void DoSpecificBoatStateMachineBehaviorOnGetOutIntoWater(Sim actor, Slot seatSlot, StateMachineClient smc)
        {
            // The boat idle starts before the base handles the Sim leaving into the water.
            StartBoatIdle(true);
            base.DoSpecificBoatStateMachineBehaviorOnGetOutIntoWater(actor, seatSlot, smc);
        }

        public override void OnRouteStarted()
        {
            base.OnRouteStarted();

            // The seating is repaired before waiting on the idles, because the repair may move a
            // rower into kSingleRowerSlot.
            EnsureDriverIsInRightSlot();

			// Both the second rower and the driver must finish their "Sit" idle before the route
			// goes ahead.
			Sim sim = GetContainedObject(kSecondRowerSlot) as Sim;
			if (sim != null)
			{
				WaitForSimToFinishIdle(sim.Posture.CurrentStateMachine, "Sit");
			}
			if (Driver != null)
			{
				SittingInBoat postureObject = Driver.Posture as SittingInBoat;
				if (postureObject != null)
				{
					WaitForSimToFinishIdle(postureObject.CurrentStateMachine, "Sit");
				}
			}
		}

        public override void OnRouteFinishedAsBoat()
        {
            // The second rower and the driver are sent back to "SimIdle" before the base finishes
            // the route. The two requests pass different first arguments.
            Sim sim = (GetContainedObject(kSecondRowerSlot) as Sim);
            if(sim != null)
            {
                sim.Posture.CurrentStateMachine.RequestState(false, "x", "SimIdle");
            }

            if(Driver != null)
            {
                SittingInBoat postureObject = Driver.Posture as SittingInBoat;
                if(postureObject != null)
                {
                    StateMachineClient stateMachineClient = postureObject.CurrentStateMachine;
                    if(stateMachineClient != null)
                    {
                        stateMachineClient.RequestState(true, "x", "SimIdle");
                    }
                }
            }

            base.OnRouteFinishedAsBoat();
        }

        /// <summary>
        ///  Gets the type of boat this is.  Each vehicle needs a unique type for boats.
        ///  </summary>
        /// <returns>
        ///  A BoatType enum value, unique for each boat, in order to allow for custom wake FX.
        ///  </returns>
        public override BoatType GetBoatType()
        {
            BoatType result;
            result = BoatType.RowBoat;
            return result;
        }

        public override Sim.WalkStyle GetBoatWalkStyle(bool isSlow)
        {
            // Always the single-driver style. The per-seat rowing styles come from
            // GetRiderWalkStyle.
            return Sim.WalkStyle.RowboatSingleDriver;
        }

        public override Sim.WalkStyle GetRiderWalkStyle(GameObject rider, bool isSlow)
        {
            Sim.WalkStyle localizer = Sim.WalkStyle.AutoSelect;
            Sim sim = rider as Sim;
            if(sim != null)
            {
                SittingInBoat postureObject = sim.Posture as SittingInBoat;
                if(postureObject != null)
                {
                    // Only the three rower slots have a rowing style. A Sim in any other seat, a
                    // rider that is not a Sim, or a posture other than SittingInBoat falls back to
                    // AutoSelect.
                    switch(postureObject.SeatSlot)
                    {
                        case (Slot)2820733088u:
                            {
                                localizer = Sim.WalkStyle.RowboatSingleDriver;
                                break;
                            }
                        case (Slot)2820733092u:
                            {
                                localizer = Sim.WalkStyle.RowboatDriverLeft;
                                break;
                            }
                        case (Slot)2820733095u:
                            {
                                localizer = Sim.WalkStyle.RowboatDriverRight;
                                break;
                            }
                    }
                }
            }

            return localizer;
        }

        /// <summary>
        ///  This function extends the base implementation to prevent Sims under the route's policy sphere from causing a route abort.
        ///  </summary>
        /// <param name="slaveRiders">
        ///          List of slave riders.
        ///  </param>
        /// <param name="bSlavesRoute">
        ///          Should slaves setup their own route
        ///  </param>
        /// <param name="processedPath">
        ///           (in/out) The processed path being created.
        ///  </param>
        public override bool IsSlaveRoute(ref List<GameObject> slaveRiders, ref bool bSlavesRoute, Route processedPath)
        {
            if(Driver != null)
            {
                // The driver rides as a slave and is excluded from the route's obstacle checks, so
                // it cannot block its own boat's path.
                slaveRiders.Add(Driver);
                if(processedPath != null)
                {
                    processedPath.AddObjectToIgnoreForRoute(Driver.ObjectId);
                }
            }

            foreach(Sim sim in Passengers)
            {
                // Only passengers whose IsFront parameter matches the hash of "yes" are added.
                // Back-seat passengers are left out of slaveRiders.
                if(sim.Posture.CurrentStateMachine.GetParameter("IsFront") == ResourceUtils.HashString32("yes"))
                {
                    slaveRiders.Add(sim);
                    if(processedPath != null)
                    {
                        processedPath.AddObjectToIgnoreForRoute(sim.ObjectId);
                    }
                }
            }

            // Slaves are told not to plan routes of their own, and true reports that this boat
            // uses slave routing.
            bSlavesRoute = false;
            return true;
        }

        /// <summary>
        ///  Gets the drivers preferred slot.
        ///  </summary>
        /// <returns>
        ///  The preferred slot that the Sim sitting in the driver's seat should use.
        ///  </returns>
        public override Slot DriverSlot
        {
            get
            {
				// With three or more passengers the driver sits at kMainRowerSlot, which leaves
				// kSingleRowerSlot free. This matches the move made by AdjustSimsInRowBoat(3).
				if (mPassengers.Count >= 3)
				{
					return kMainRowerSlot;
				}
				return kSingleRowerSlot;
            }
        }

		/// <summary>
		///  Retrieves and array of slot ids for the given vehicle.
		///  </summary>
		/// <value>
		///  An array of the reserved slot ids for this vehicle.
		///  </value>
		public override Slot[] GetPassengerSlots
		{
			get
			{
				int passengerCount = mPassengers.Count;

				// The layout follows the current count, so the result can change between calls as
				// Sims board or leave. Counts of 0 or above 3 use the base slots.
				switch(passengerCount)
				{
					case 1:
						return sRowBoatOnePassengerSlot;
					case 2:
						return sRowBoatTwoPassengersSlots;
					case 3:
						return sRowBoatThreePassengersSlots;
					default:
						return base.GetPassengerSlots;
				}
			}
		}

		private static readonly Slot[] sRowBoatOnePassengerSlot = new Slot[] { (Slot)2820733091u };
		private static readonly Slot[] sRowBoatTwoPassengersSlots = new Slot[] { (Slot)2820733093u, (Slot)2820733090u };
		/// <summary>
		/// The three-passenger layout keeps the two-passenger slots and adds the slot whose value
		/// equals kSecondRowerSlot.
		/// </summary>
		private static readonly Slot[] sRowBoatThreePassengersSlots = new Slot[] { (Slot)2820733093u, (Slot)2820733090u, (Slot)2820733092u };

		#endregion


		#region Vehicle Interactions

		protected override void DoReset(ResetInformation resetInformation)
		{
			// The oars are removed before the base reset runs.
			SetGeometryState("OarsOff");
			base.DoReset(resetInformation);
		}

		protected override void OnRemoveSimFromVehicle(Sim s)
		{
			base.OnRemoveSimFromVehicle(s);
			// The oars come off only when the last occupant leaves. A departing passenger does not
			// remove them while anyone is still aboard.
			if(!HasAnyOccupants())
			{
				SetGeometryState("OarsOff");
			}
		}

		#endregion


		protected override Slot AddToVehicleDriver(Sim sim)
		{
			// The oars are shown before the base seats the driver.
			SetGeometryState("OarsOn");
			return base.AddToVehicleDriver(sim);
		}

		protected override Slot AddToVehiclePassenger(Sim sim)
		{
			// The Sim is added before the count is read, so the count includes the new Sim. For
			// example, a second passenger gives num 2, which selects index 1 of the two-slot
			// layout.
			mPassengers.Add(sim);
			OnSimAddedToBoat(sim);

			int num = mPassengers.Count;
			if(num <= 3)
			{
				Slot slot = GetPassengerSlots[num - 1];
				// The slot is used only if it is empty. The slot Sims are moved into is a
				// different one from the slot handed back.
				if(GetContainedObject(slot) == null)
				{
					AdjustSimsInRowBoat(num);
					return slot;
				}
			}

			// A slot of 0 means no seat was assigned, either because the boat is past three
			// passengers or because the target slot was taken. The Sim stays in mPassengers in
			// both cases.
			return (Slot)0u;
		}

		private void AdjustSimsInRowBoat(int numPassengersInBoat)
		{
			Slot slotToMoveFrom = (Slot)0u;
			Slot slotToMoveTo = (Slot)0u;
			// With two passengers, the Sim in the one-passenger slot moves to the first
			// two-passenger slot. With three, the Sim in kSingleRowerSlot moves to kMainRowerSlot.
			// Any other count moves nobody.
			if(numPassengersInBoat == 2)
			{
				slotToMoveFrom = (Slot)2820733091u;
				slotToMoveTo = (Slot)2820733093u;
			}
			else if(numPassengersInBoat == 3)
			{
				slotToMoveFrom = (Slot)2820733088u;
				slotToMoveTo = (Slot)2820733095u;
			}

			if(slotToMoveFrom != (Slot)0u)
			{
				MoveSimBetweenSlots(slotToMoveFrom, slotToMoveTo);
			}
		}

		/// <summary>
		/// This is a helper method to make sure that there is a driver in the driver's seat.
		/// Since passengers can hop into fishing boats at will, this allows us to move the other passengers over
		/// to the left and right slots to keep the driver's seat populated ( we can't tell passengers to let the driver in--
		/// they are perpetually fishing ).
		/// This is ONLY called if there is already a Driver in this boat.
		/// </summary>
		private void EnsureDriverIsInRightSlot()
		{
			Sim middle = GetContainedObject(kSingleRowerSlot) as Sim;
			if (middle != null)
			{
				// don't want to crash if someone's in that slot
				return;
			}

			// Quick refresher on names of slots on the rowboat :
			// kSingleRowerSlot -> slot 6: the driver's slot of Sim driving a boat with just one Sim in it.
			// kMainRowerSlot -> slot 5: on Driver's starboard side, is the main rower's slot.
			// kSecondRowerSlot -> slot 4: on Driver's port side, is the second rower's slot.

			Sim main = GetContainedObject(kMainRowerSlot) as Sim;
			Sim second = GetContainedObject(kSecondRowerSlot) as Sim;
			bool mainOccupied = main != null;
			bool secondOccupied = second != null;

			// With both rower seats filled, or both empty, there is no single Sim that should
			// become the driver, so nothing is moved.
			if (mainOccupied && secondOccupied)
			{
				// no way to figure out which one is the missing driver. let it GO.
				return;
			}

			if (!mainOccupied && !secondOccupied)
			{
				// no other rowers to move.
				return;
			}

			if (!mainOccupied)
			{
				MoveSimBetweenSlots(kSecondRowerSlot, kSingleRowerSlot);
			}
			else
			{
				MoveSimBetweenSlots(kMainRowerSlot, kSingleRowerSlot);
			}

			// The walk style is picked from the seat slot in GetRiderWalkStyle, so a route already
			// in progress must refresh it after the driver changes seats.
			FollowRouteAction action = (RoutingComponent.GetCurrentRouteAction() as FollowRouteAction);
			if (action != null)
			{
				BoatSteeringAdaptor adaptor = action.SteeringAdaptor as BoatSteeringAdaptor;
				if (adaptor != null)
				{
					adaptor.ForceUpdateWalkStyle(action.RouteToBeFollowed);
				}
			}
		}

		private void MoveSimBetweenSlots(Slot slotToMoveFrom, Slot slotToMoveTo)
		{
			// Nothing happens if the source slot is empty or holds something that is not a Sim.
			// The target slot is not checked for an occupant.
			Sim sim = this.GetContainedObject(slotToMoveFrom) as Sim;
			if(sim != null)
			{
				try
				{
					SittingInBoat postureObject = sim.Posture as SittingInBoat;
					if(postureObject != null)
					{
						StateMachineClient stateMachineClient = postureObject.CurrentStateMachine;
						if(stateMachineClient != null)
						{
							// The Sim fades out and waits for its "Sit" idle before it is
							// detached. This keeps the slot change from cutting into the idle
							// animation.
							sim.FadeOut(true);
							WaitForSimToFinishIdle(stateMachineClient, "Sit");

							Slots.DetachFromSlot(sim.ObjectId);
							Slots.AttachToSlot(sim.ObjectId, this.ObjectId, (uint)slotToMoveTo, true, false);

							// The posture's SeatSlot is updated before the parameters are reset,
							// because parameters such as IsFront and the walk style are read from
							// that slot.
							postureObject.SeatSlot = slotToMoveTo;

							// Uses the three-argument overload, so isFishing is false and no seat
							// remapping takes place.
							SetStateMachineParameters(sim, stateMachineClient, slotToMoveTo);

							WaitForSimToStartIdle(stateMachineClient, "SimIdle");
							sim.FadeIn(true);
						}
					}
				}
				finally
				{
					// The finally block runs even when a posture or state machine check fails or a
					// step throws, so the Sim is never left faded out.
					sim.FadeIn(false);
				}
			}
		}

		private void SetSeatSuffixParameter(StateMachineClient smc, int seatIndex)
		{
			// Seat index 2 gets an empty suffix. Any other index is zero-padded to two digits, so
			// 4 becomes "_04" and 12 becomes "_12".
			if(seatIndex == 2)
			{
				smc.SetParameter("carSeatSuffix", "");
				return;
			}

			smc.SetParameter("carSeatSuffix", string.Format("_{0:0#}", seatIndex));
		}
	}

    /// <summary>
    /// A sailboat whose sail geometry and sound follow driving, parking and fishing.
    /// </summary>
    public class BoatSailBoat : BoatMultipleOccupancy, IFishingCapableBoat
    {
		public enum SailState
		{
			SailUp,
			SailTied,
			SailPacked
		}

		/// <summary>
		/// Starts packed. SetSailState is the only code here that changes this field.
		/// </summary>
		protected SailState mSailState = SailState.SailPacked;

		[Tunable]
		public static EnvironmentMotive kEnvironmentTuning = new EnvironmentMotive();
		private static readonly Slot[] sPassengerSlots = new Slot[] {
			(Slot)2820733095u, (Slot)2820733092u, (Slot)2820733090u
		};

		#region Gets/Sets

		public override EnvironmentMotive EnvironmentTuning
        {
            get { return BoatSailBoat.kEnvironmentTuning; }
        }

        /// <summary>
        /// The driver and passenger slots are fixed and do not depend on how many Sims are aboard.
        /// </summary>
        public override Slot DriverSlot
        {
            get
            {
                return (Slot)2820733093u;
                
            }
        }

        public override Slot[] GetPassengerSlots
        {
			get { return sPassengerSlots; }
        }

        public override string GetObjectStateMachineName()
        {
            return "SailBoat";
        }

        public override BoatType GetBoatType()
        {
            return BoatType.SailBoat;
        }

        public override Sim.WalkStyle GetBoatWalkStyle(bool isSlow)
        {
            return Sim.WalkStyle.Sailboat;
        }

        public override Sim.WalkStyle GetRiderWalkStyle(GameObject rider, bool isSlow)
        {
            return Sim.WalkStyle.Sailboat;
        }

        public override bool IsSlaveRoute(ref List<GameObject> slaveRiders, ref bool bSlavesRoute, Route processedPath)
        {
            // Returns false without touching slaveRiders or bSlavesRoute, so the sailboat adds no
            // riders as slaves.
            return false;
        }

		#endregion


		#region Boat Interactions

		protected override void DoReset(ResetInformation resetInformation)
		{
			// The sail is packed before the base reset runs.
			SetSailState(SailState.SailPacked);
			base.DoReset(resetInformation);
		}

		protected override void OnRemoveSimFromVehicle(Sim s)
		{
			base.OnRemoveSimFromVehicle(s);
			// The sail is tied whenever the boat has no driver after a Sim leaves, even if
			// passengers are still aboard.
			if(Driver == null)
			{
				SetSailState(SailState.SailTied);
			}
		}

		#endregion


		protected override Slot AddToVehicleDriver(Sim sim)
		{
			// The sail goes up before the base seats the driver.
			SetSailState(SailState.SailUp);
			return base.AddToVehicleDriver(sim);
		}


        public override void DoSpecificAfterParkingBehavior()
        {
            base.DoSpecificAfterParkingBehavior();

            // A trailer parent packs the sail and a mooring post ties it. Any other parent leaves
            // the sail as it was.
            if(Parent as BoatTrailer != null)
            {
                SetSailState(SailState.SailPacked);
                return;
            }

            if(Parent as MooringPost != null)
            {
                SetSailState(SailState.SailTied);
            }
        }

        public override void OnHandToolPlacementInSlot(IGameObject objectSlottedInto, Slot slot)
        {
            base.OnHandToolPlacementInSlot(objectSlottedInto, slot);
            // Same rule as after parking, applied to the object the boat is slotted into.
            if(objectSlottedInto as BoatTrailer != null)
            {
                SetSailState(SailState.SailPacked);
                return;
            }

            if(objectSlottedInto as MooringPost != null)
            {
                SetSailState(SailState.SailTied);
            }
        }

        public override void OnRouteStarted()
        {
            if(Driver != null)
            {
                SittingInBoat postureObject = Driver.Posture as SittingInBoat;
                if(postureObject != null)
                {
                    // IsDriving is set before the base starts the route, and it is cleared again
                    // in OnRouteFinishedAsBoat.
                    postureObject.CurrentStateMachine.SetParameter("IsDriving", true);
                }
            }

            base.OnRouteStarted();
        }

        public override void OnRouteFinishedAsBoat()
        {

            if(Driver != null)
            {
                SittingInBoat postureObject = Driver.Posture as SittingInBoat;
                if(postureObject != null)
                {
                    StateMachineClient stateMachineClient = postureObject.CurrentStateMachine;
                    if(stateMachineClient != null)
                    {                      
                        stateMachineClient.SetParameter("IsDriving", false);
                    }
                }
            }

            base.OnRouteFinishedAsBoat();

        }

        public void SetSailState(SailState state)
        {
            // Each call plays the sound and sets the geometry, even if the sail is already in that
            // state. Both packed and tied play the mast-down sound. A value outside the three
            // cases only updates the field.
            switch(state)
            {
                case SailState.SailPacked:
                    Audio.StartObjectSound(ObjectId, "sailboat_mast_down", false);
                    SetGeometryState("packed");
                    break;

                case SailState.SailUp:
                    Audio.StartObjectSound(ObjectId, "sailboat_mast_up", false);
                    SetGeometryState("sailUp");
                    break;

                case SailState.SailTied:
                    Audio.StartObjectSound(ObjectId, "sailboat_mast_down", false);
                    SetGeometryState("sailTied");
                    break;
            }

            mSailState = state;
            return;
        }


		public override void SimStartedFishing(Sim sim)
		{
			// The sail is tied before the base records the Sim as fishing.
			SetSailState(SailState.SailTied);
			base.SimStartedFishing(sim);
		}


		public override void SimStoppedFishing(Sim sim)
		{
			base.SimStoppedFishing(sim);
			// The count is read after the base call, and the sail goes up only when no Sim is left
			// fishing. This happens whether or not there is a driver.
			if (NumSimsFishing == 0)
			{
				SetSailState(SailState.SailUp);
			}
		}

    }
}
