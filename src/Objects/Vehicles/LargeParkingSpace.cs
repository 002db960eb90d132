/*
 * Counts as two spaces and holds either a two-spot vehicle in the base slot or a one-spot vehicle
 * in a separate small-car slot. The lookup overrides check the small-car slot first and fall back
 * to the base slot.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles;

public class LargeParkingSpace : ParkingSpace
{
    private const Slot kSmallCarParkingSlot = (Slot)2820733095u;

    private const int kFillsNumSpaces = 2;

    public override int FillsNumSpaces => kFillsNumSpaces;

    public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
    {
        // A two-spot vehicle is kept out of the small-car slot. Anything else goes through the
        // base size and lot checks.
        if (objectToPlaceInSlot is IUsesParkingSpace { NumParkingSpotsOccupied: 2u } && slot == kSmallCarParkingSlot)
        {
            return false;
        }
        return base.HandToolAllowPlacementInSlot(objectToPlaceInSlot, slot, checks);
    }

    protected override Slot GetSlot(IUsesParkingSpace vehicle)
    {
        if (vehicle.NumParkingSpotsOccupied == 1)
        {
            return kSmallCarParkingSlot;
        }
        return base.GetSlot(vehicle);
    }

    public override IUsesParkingSpace GetParkedVehicle()
    {
        if (GetContainedObject(kSmallCarParkingSlot) is IUsesParkingSpace result)
        {
            return result;
        }
        return base.GetParkedVehicle();
    }

    public override IOwnableVehicle GetContainedOwnableCar()
    {
        if (GetContainedObject(kSmallCarParkingSlot) is IOwnableVehicle result)
        {
            return result;
        }
        return base.GetContainedOwnableCar();
    }
}
