/*
 * Accepts only food trucks, which must still pass the base size and lot checks; every other object
 * is refused.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles;

public class WideParkingSpace : ParkingSpace
{
    public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
    {
        if (objectToPlaceInSlot is FoodTruckBase)
        {
            return base.HandToolAllowPlacementInSlot(objectToPlaceInSlot, slot, checks);
        }
        return false;
    }
}
