/*
 * A speedboat-style vehicle that tracks its riders in its own passenger list rather than in seat
 * slots. AddToVehiclePassenger appends each rider to mPassengers, and Occupants builds a
 * driver-first array from that list. ReleaseSim removes one rider, clears the route player-object
 * flag once the last player sim is gone, and releases the boat when nobody is left aboard. A
 * finished route unloads every occupant at once. Several water-related hooks are empty, and every
 * interaction on the boat counts as indoors.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Enums = Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Objects.Vehicles
{
  public class BoatTaxi : Boat, ICanCountAsBeingIndoors
  {
    /// <summary>
    /// Riders other than the driver, in the order they were added; Occupants copies them after the
    /// driver.
    /// </summary>
    protected List<Sim> mPassengers = new List<Sim>();

    [Tunable]
    public new static EnvironmentMotive kEnvironmentTuning =
      new EnvironmentMotive();

    [Tunable]
    public new static CarTunables kSpeedBoatTuning = new CarTunables();

    public override GameObject.EnvironmentMotive EnvironmentTuning
    {
      get
      {
        return BoatTaxi.kEnvironmentTuning;
      }
    }

    public override Vehicle.CarTunables CarTuning
    {
      get
      {
        return BoatTaxi.kSpeedBoatTuning;
      }
    }

    /// <summary>
    /// Passengers currently on this speedboat, excluding the driver if
    /// applicable.
    /// </summary>
    public override Sim[] Passengers
    {
      get
      {
        return this.mPassengers.ToArray();
      }
    }

    /// <summary>
    /// Returns a one-element array left at the default Slot value; AddToVehiclePassenger hands back
    /// Slot.None, so riders are not looked up by slot.
    /// </summary>
    public override Slot[] GetPassengerSlots
    {
      get
      {
        Slot[] passengerSlots = new Slot[1];
        return passengerSlots;
      }
    }

    /// <summary>
    /// Reported cap of seven passengers; AddToVehiclePassenger does not check it itself.
    /// </summary>
    public override int GetMaxNumPassengers()
    {
      return 7;
    }

    /// <summary>
    /// Called when a route on this Car ends, either at the destination or when
    /// it times out.
    /// </summary>
    /// <param name="r">The route on this car that finished</param>
    /// <param name="routeSuccess">True if the route completed successfully,
    /// False if the route timed out</param>
    /// <param name="atDestination">True if the route is completed at its
    /// destination</param>
    public override void OnRouteFinished(Route r, bool routeSuccess,
                                         bool atDestination)
    {
      // Unloads the driver and all passengers together, whether or not the route succeeded.
      this.GetOut(this.Occupants, false, atDestination);
    }

    public override Enums.BoatType GetBoatType()
    {
      return Enums.BoatType.Speedboat;
    }

    public override Sim.WalkStyle GetBoatWalkStyle(bool isSlow)
    {
      // isSlow selects Speedboat, otherwise SpeedboatFast.
      return isSlow ? Sim.WalkStyle.Speedboat : Sim.WalkStyle.SpeedboatFast;
    }

    public override Sim.WalkStyle GetRiderWalkStyle(GameObject rider, bool isSlow)
    {
    	return Sim.WalkStyle.AutoSelect;
    }

    public override bool IsSlaveRoute(ref List<GameObject> slaveRiders, 
      ref bool bSlavesRoute, Route processedPath)
    {
    	// No slave riders are collected; both ref arguments are left as passed in.
    	return false;
    }

    public override ulong DriverInTheWaterSimId
    {
      get
      {
        // 0 is reported as the driver-in-water id, and the setter discards any value.
        return 0UL;
      }
      set
      {
      }
    }

    public override PairedListDictionary<ulong, Slot> PassengersInTheWater
    {
      get
      {
		// Callers get null here, and assignments are discarded.
		return null;
      }
      set
      {
      }
    }

    public override string GetObjectStateMachineName()
    {
      return "SpeedBoat";
    }

    public override bool IsPermittedForNPCUseInCurrentWorld()
    {
      return true;
    }

    protected override Slot AddToVehiclePassenger(Sim a)
    {
      // No duplicate check: adding the same sim twice lists it twice, and ReleaseSimRef then
      // removes only one entry.
      this.mPassengers.Add(a);
      this.OnSimAddedToBoat(a);
      return Slot.None;
    }

    public override Sim[] Occupants
    {
      get
      {
        // With a driver and two passengers the array has length 3: the driver at index 0 and the
        // passengers at 1 and 2.
        if (this.Driver != null)
        {
          Sim[] occupants = new Sim[this.mPassengers.Count + 1];
          occupants[0] = this.Driver;
          this.mPassengers.CopyTo(occupants, 1);
          return occupants;
        }

        // Without a driver this is just a copy of the passenger list.
        return this.Passengers;
      }
    }

    protected override void Release(bool fadeOut)
    {
      // Clears the boat's dynamic footprint before the base release runs.
      this.RoutingComponent.UpdateDynamicFootprint(this, false);
      base.Release(fadeOut);
    }

    protected override void ReleaseSim(Sim s, bool immediate)
    {
      // Counted before removal so the drop from some player sims to none can be seen; for example
      // 1 before and 0 after clears the player-object flag.
      uint num = this.PlayerSimCount();
      this.ReleaseSimRef(s);
      this.OnRemoveSimFromVehicle(s);
      if (num != 0U && this.PlayerSimCount() == 0U)
        Route.SetIsPlayerObject(this.ObjectId, false);
      // Releases only once ShouldRelease finds the boat empty; a non-immediate release fades out.
      if (!this.ShouldRelease())
        return;
      this.Release(!immediate);
    }

    public override void ReleaseSimRef(Sim s)
    {
      // The driver is cleared; anyone else is removed from mPassengers, which does nothing for a
      // sim not in the list.
      if (s == this.Driver)
      {
        this.Driver = (Sim) null;
      }
      else
      {
        this.mPassengers.Remove(s);
      }
    }

    protected override bool ValidAgeToUse(SimDescription desc, 
      bool bIgnoreCanDrive)
    {
      // Allows children and older, whatever bIgnoreCanDrive says.
      return desc.ChildOrAbove;
    }

    protected override bool ShouldRelease()
    {
      // Requires no driver, no passengers and a still-valid object id.
      return this.Driver == null && this.Passengers.Length == 0 && 
        Sims3.SimIFace.Objects.IsValid(this.ObjectId);
    }

    protected override Enums.BoatSeat GetBoatSeatFromSlot(Slot seatSlot, 
      int seatIndex)
    {
      // Odd indices map to Front and even ones to Back: 0 is Back, 1 Front, 2 Back.
      return seatIndex % 2 != 0 ? Enums.BoatSeat.Front : Enums.BoatSeat.Back;
    }

    public override void SetStateMachineParameters(Sim sim, 
      StateMachineClient smc, Slot seatSlot)
    {
    }

    protected override void OnSimGetOutIntoWater(Sim a, Slot seatSlot)
    {
    }

    /// <summary>
    /// Accepts every sim as a passenger.
    /// </summary>
    public override bool CanSimUseBoatAsPassenger(Sim s)
    {
		return true;
    }
    
    public bool IsInteractionConsideredIndoors(InteractionInstance instance)
    {
      // Every interaction is treated as indoors.
      return true;
    }
  }
}
