/*
 * Base for boats that carry only a driver: passengers get no seat slot, any child or older sim may
 * use the boat, and ShouldRelease returns false. When a route finishes the driver gets out, the
 * boat parks on a chosen lot, and the select-vehicle interaction is told of the result. Releasing
 * a sim clears the Driver reference, takes the sim off the use list, refreshes or removes map tags
 * for the active household, and clears the route's player-object flag once no player sims remain.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public abstract class BoatSingleOccupancy : BoatOwnable
    {
        /// <summary>
        /// Slot.None gives a passenger no seat.
        /// </summary>
        protected override Slot AddToVehiclePassenger(Sim passenger)
        {
            return Slot.None;
        }

        protected override bool ValidAgeToUse(SimDescription desc, bool bIgnoreCanDrive)
        {
            return desc.ChildOrAbove;
        }

        /// <summary>
        /// Does not call the base method. With no driver nothing happens, and the boat is neither
        /// parked nor reported.
        /// </summary>
        public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
        {
            Sim driver = Driver;
            if (driver != null)
            {
                GetOut(driver, false, atDestination);
                Lot lotToParkAt = GetLotToParkAt(driver, r, routeSuccess);
                // Parking on the driver's home lot clears the driver's boat reservation. Any other
                // lot keeps it.
                if (lotToParkAt == driver.LotHome)
                {
                    driver.SetReservedBoat(null);
                }

                Park(lotToParkAt, driver);
                NotifySelectVehicleInteractionOnRouteFinished(r, routeSuccess, atDestination, driver);
            }
        }
        protected override BoatSeat GetBoatSideForFishing(Slot seatSlot)
        {
            return BoatSeat.Back;
        }
        protected override void ReleaseSim(Sim s, bool immediate)
        {
            // The count is taken before removal so the drop from some player sims to none can be
            // seen. For example, 1 before and 0 after clears the flag, while 0 before leaves it
            // untouched.
            uint num = base.PlayerSimCount();
            ReleaseSimRef(s);
            OnRemoveSimFromVehicle(s);
            if ((num != 0) && (base.PlayerSimCount() == 0))
            {
                Route.SetIsPlayerObject(base.ObjectId, false);
            }
            // ShouldRelease returns false in this class, so Release is reached only if a subclass
            // overrides it to return true.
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
        }

        protected override void OnRemoveSimFromVehicle(Sim s)
        {
            if (base.IsActorUsingMe(s))
            {
                RemoveFromUseList(s);
            }
            if (((Sim.ActiveActor != null) && (Sim.ActiveActor.Household != null)) && (Sim.ActiveActor.Household.AllActors != null))
            {
                foreach (Sim sim in Sim.ActiveActor.Household.AllActors)
                {
                    if (sim != null && sim.MapTagManager != null && sim.MapTagManager.HasTag(this))
                    {                        
                        // While player sims still use the boat the tag is refreshed. Once none
                        // remain it is removed from that household member's map.
                        if (PlayerSimCount() > 0)
                        {                            
                            sim.MapTagManager.RefreshTag(this);
                        }
                        else
                        {
                            sim.MapTagManager.RemoveTag(this);
                        }                                
                    }
                }
            }
            base.UpdateFadePriority();
        }

        protected override bool ShouldRelease()
        {
            return false;
        }
    }
}
