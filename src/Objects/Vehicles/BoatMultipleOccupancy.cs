/*
 * Gives a boat a driver plus up to three passenger seats, tracked in mPassengers, and manages who
 * is aboard when a route starts and ends. Before a route begins, fishing on board is cancelled and
 * nearby swimmers who left this boat are queued to climb back in, and the route waits a bounded
 * time for both to settle. When a route ends, everyone gets out first and the riders are
 * remembered for the trip home. Only then is the boat parked, since parking is skipped while
 * anyone is still aboard. Seat choice prefers the slot a swimmer left, and the chosen seat slot
 * drives the animation parameters.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace.RouteDestinations;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.CelebritySystem;
using Sims3.UI.CAS;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Controllers;
using Sims3.UI.Hud;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public abstract class BoatMultipleOccupancy : BoatOwnable
    {
        /// <summary>
        /// Holds passengers only. The driver is held separately in Driver, and Occupants joins the
        /// two with the driver first.
        /// </summary>
        protected List<Sim> mPassengers = new List<Sim>();

        /// <summary>
        /// Seat slots on the boat model. The three passenger slots are tried in the order of
        /// sPassengerSlots when seating, and the front seat slot is read only by
        /// SetStateMachineParameters.
        /// </summary>
        private static readonly Slot kPassengerSlot0 = (Slot)2820733092u;
        private static readonly Slot kPassengerSlot1 = (Slot)2820733093u;
        private static readonly Slot kPassengerSlot2 = (Slot)2820733090u;
        private static readonly Slot kFrontSeatSlot = (Slot)2820733095u;

        /// <summary>
        /// This order is the fallback seating order in AddToVehiclePassenger, and its length of
        /// three matches GetMaxNumPassengers.
        /// </summary>
        private static readonly Slot[] sPassengerSlots = new Slot[] { kPassengerSlot0, kPassengerSlot1, kPassengerSlot2 };

        public override Sim[] Passengers
        {
            get
            {
                // ToArray hands back a snapshot, so callers such as OnRouteFinished keep the list
                // of riders even as sims are later removed from mPassengers.
                return mPassengers.ToArray();
            }
        }

        public override Slot[] GetPassengerSlots
        {
            get
            {
                return sPassengerSlots;
            }
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            // Puts the vomit interaction into the debug list ahead of the base class's entries.
            debugInteractions.Add(Boat.VomitBoat.Singleton);
            base.AddDebugInteractions(debugInteractions);
        }


        public override int GetMaxNumPassengers()
        {
            return 3;
        }

        public override void OnRouteStarted()
        {
            // The timestamp is taken before any of the waiting below.
            mLastRouteTimeStamp = SimClock.CurrentTime();

            bool hasFishers = false;

            // Fishing on board must stop before departure. Every occupant gets its FishHere
            // interactions cancelled, and the flag makes the wait loop below give them time to
            // finish.
            if (NumSimsFishing > 0)
            {
                hasFishers = true;

                foreach (Sim car in Occupants)
                    car.InteractionQueue.CancelAllInteractionsByType(FishHere.Singleton);
            }


            List<Sim> swimToBoat = new List<Sim>();
            // Swimmers recorded by OnSimGetOutIntoWater who are within
            // kBoatTryBoardDistanceThresholdOnRoute of the boat are told to climb back aboard.
            // Distances are compared squared, so a threshold of 10 is checked as 100.
            if (mPassengersInTheWater != null && mPassengersInTheWater.Count > 0)
            {
                Vector3 currentPosition = Position;

                Boat.BoardBoat.Definition boardingDefinition;

                float squareDistanceThreshold = Boat.kBoatTryBoardDistanceThresholdOnRoute * Boat.kBoatTryBoardDistanceThresholdOnRoute;
                foreach (ulong swimmer in mPassengersInTheWater.Keys)
                {
                    Sim swimmingSim = SimDescription.GetCreatedSim(swimmer);
                    // A sim that is no longer instantiated cannot board, so its water record is
                    // dropped.
                    if (swimmingSim == null)
                    {
                        mPassengersInTheWater.Remove(swimmer);
                    }
                    else if (!swimmingSim.InteractionQueue.HasInteractionOfTypeAndTarget(Boat.WaterskiSki.Singleton, this))
                    {
                        // Reached only for swimmers not already waterskiing behind this boat;
                        // those skiers stay in the water.
                        Vector3 swimmerPosition = swimmingSim.Position;
                        if ((currentPosition - swimmerPosition).LengthSqr() < squareDistanceThreshold)
                        {
                            // Setting hasFishers here also makes the wait loop run for boarding
                            // swimmers, even when nobody was fishing.
                            hasFishers = true;

                            boardingDefinition = new Boat.BoardBoat.Definition(false, false, true);
                            // Boarding is queued next at user-directed priority, so it runs ahead
                            // of whatever the swimmer already had queued.
                            InteractionInstance instance = boardingDefinition.CreateInstance(this, swimmingSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                            swimmingSim.InteractionQueue.AddNext(instance);
                            swimToBoat.Add(swimmingSim);
                        }
                    }
                }
            }

            if (hasFishers)
            {
                int iter = 0;
                List<Sim> boarded = new List<Sim>();
                // Waits until nobody fishes and every queued swimmer has boarded. It gives up
                // after 30 passes of Simulator.Sleep(30), so a stuck sim cannot hold the route
                // forever.
                while ((NumSimsFishing > 0 || swimToBoat.Count > 0) && iter < 30)
                {
                    Simulator.Sleep(30);
                    ++iter;

                    if (swimToBoat.Count > 0)
                    {
                        foreach (Sim swimmingSim in swimToBoat)
                        {
                            // A swimmer counts as done once seated in the boat or once its
                            // BoardBoat for this boat is gone from the queue, which also covers
                            // cancelled boarding.
                            if(swimmingSim.Posture is SittingInBoat || !swimmingSim.InteractionQueue.HasInteractionOfTypeAndTarget(Boat.BoardBoat.Singleton, this))
                                boarded.Add(swimmingSim);
                        }
                        // Removal happens after the scan because a list cannot be changed while
                        // foreach walks it.
                        foreach (Sim sim in boarded)
                            swimToBoat.Remove(sim);
                        boarded.Clear();
                    }
                }
            }


            base.OnRouteStarted();
        }

        public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
        {

            Sim driver = Driver;
            if (driver != null)
            {
                // Riders are captured before GetOut takes everyone out. Park is called only after
                // GetOut because the two-argument Park returns early while the boat has occupants.
                mPreviousPassengers = Passengers;
                mPreviousCarriedPassengers = null;
                GetOut(Occupants, false, atDestination);
                Lot lot = GetLotToParkAt(driver, r, routeSuccess);
                // Arriving home ends the trip, so nobody needs bringing back and the driver's boat
                // reservation is released. Elsewhere, sims carried in a passenger's right hand are
                // remembered too, so GetSimsThatGoHomeWithActor can return them.
                if (lot == driver.LotHome)
                {
                    mPreviousPassengers = null;
                    driver.SetReservedBoat(null);
                }
                else
                {
                    foreach (Sim sim in mPreviousPassengers)
                    {
                        Sim sim2 = sim.GetObjectInRightHand() as Sim;
                        if (sim2 != null)
                        {
                            Lazy.Add<List<Sim>, Sim>(ref mPreviousCarriedPassengers, sim2);
                        }
                    }
                }
                Park(lot, driver);
                NotifySelectVehicleInteractionOnRouteFinished(r, routeSuccess, atDestination, driver);
            }
        }

        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            // Passengers are forgotten before the base reset, which may park the boat through
            // BoatOwnable.DoReset.
            mPassengers.Clear();
            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Returns the seat for a new passenger. The sim is added to mPassengers first even when no
        /// seat is free, in which case (Slot)0u is returned.
        /// </summary>
        protected override Slot AddToVehiclePassenger(Sim a)
        {
            mPassengers.Add(a);
            OnSimAddedToBoat(a);
            Slot seatSlot;
            ulong key = a.SimDescription.SimDescriptionId;
            // A swimmer returning from the water gets back the seat it left, if that seat is still
            // empty. Its water record is removed either way.
            if (Lazy.TryGetValue<PairedListDictionary<ulong, Slot>, ulong, Slot>(mPassengersInTheWater, key, out seatSlot))
            {
                Lazy.RemoveKey<PairedListDictionary<ulong, Slot>, ulong, Slot>(ref mPassengersInTheWater, key);
                if (this.GetContainedObject(seatSlot) == null)
                {
                    return seatSlot;
                }
            }
            // Otherwise the first empty slot in sPassengerSlots order is used; for example, with
            // slot 0 taken the sim gets slot 1.
            foreach (Slot currentSeatSlot in GetPassengerSlots)
            {
                if (GetContainedObject(currentSeatSlot) == null)
                {
                    return currentSeatSlot;
                }
            }
            return (Slot)0u;
        }

        public override Sim[] Occupants
        {
            get
            {
                if (Driver != null)
                {
                    // With a driver and two passengers this builds a three-element array: the
                    // driver at index 0 and the passengers at 1 and 2 in boarding order.
                    Sim[] simArray = new Sim[mPassengers.Count + 1];
                    simArray[0] = Driver;
                    mPassengers.CopyTo(simArray, 1);
                    return simArray;
                }
                return Passengers;
            }
        }

        protected override void ReleaseSim(Sim s, bool immediate)
        {
            // The player-sim count is taken before removal, so the route's player flag is cleared
            // only on the change from some player sims to none.
            uint num = PlayerSimCount();
            ReleaseSimRef(s);
            OnRemoveSimFromVehicle(s);
            if (num != 0 && PlayerSimCount() == 0)
            {
                Route.SetIsPlayerObject(ObjectId, false);
            }
            // ShouldRelease returns false in this class, so Release is skipped unless a subclass
            // overrides it.
            if (ShouldRelease())
            {
                Release(!immediate);
            }
        }

        public override void ReleaseSimRef(Sim s)
        {
            if (s == Driver)
            {
                Driver = null;
            }
            else
            {
                mPassengers.Remove(s);
            }
        }

        protected override bool ValidAgeToUse(SimDescription desc, bool bIgnoreCanDrive)
        {
            // Teens and older may use the boat; bIgnoreCanDrive has no effect here.
            return desc.TeenOrAbove;
        }

        protected override bool ShouldRelease()
        {
            return false;
        }

        protected override BoatSeat GetBoatSeatFromSlot(Slot seatSlot, int seatIndex)
        {
            // Odd seat indices map to the rear seat and even ones to the front; for example, index
            // 1 gives RearLeft and 2 gives FrontLeft.
            if (seatIndex % 2 != 0)
                return BoatSeat.RearLeft;

            return BoatSeat.FrontLeft;
        }

        public override void SetStateMachineParameters(Sim sim, Sims3.SimIFace.StateMachineClient smc, Slot seatSlot)
        {
            smc.SetParameter("IsDriver", seatSlot == DriverSlot);
            smc.SetParameter("IsFront", seatSlot == kFrontSeatSlot || seatSlot == kPassengerSlot0);
            int num = Car.SeatIndexFromSlot(seatSlot);
            smc.SetParameter("BoatSeat", GetBoatSeatFromSlot(seatSlot, num));
            // Seat index 2 takes no suffix. Other indices get an underscore and at least two
            // digits, so 1 becomes "_01".
            if (num == 2)
            {
                smc.SetParameter("carSeatSuffix", "");
                return;
            }
            smc.SetParameter("carSeatSuffix", string.Format("_{0:0#}", num));
        }
    }
}
