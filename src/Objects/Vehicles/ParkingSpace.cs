/*
 * Holds one vehicle in a slot and tracks which vehicle has claimed the space. Parking records the
 * vehicle as reserved before parenting it to the slot, so the later fade-in alarm can find it.
 * Hand-tool placement and removal update the same reservation, and after world load each space
 * reclaims whatever vehicle it holds. Subclasses change the slot choice and the parked-vehicle
 * lookups.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles;

public class ParkingSpace : GameObject, INotHauntable, IVehicleContainer, ISupportsBuyingVehicles, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, CustomContent.IExportableContent
{
    private const Slot kParkingSlot = (Slot)2820733094u;

    private const int kFillsNumSpaces = 1;

    /// <summary>
    /// Set by parking or hand placement. Cleared on unslotting, or after fade-in unless the car is
    /// a CarOwnable whose home lot is this lot.
    /// </summary>
    private IUsesParkingSpace mReservedVehicle;

    /// <summary>
    /// Shared by every space; GetPurchasableVehicleInfo returns this same list.
    /// </summary>
    public static List<Vehicle.VehicleInfo> sPurchasableVehicleInfo = new List<Vehicle.VehicleInfo>();

    public virtual int FillsNumSpaces => kFillsNumSpaces;

    public IUsesParkingSpace ReservedVehicle => mReservedVehicle;

    public static void PostWorldLoadFixup()
    {
        foreach (ParkingSpace obj in Queries.GetObjects<ParkingSpace>())
        {
            IUsesParkingSpace parkedVehicle = obj.GetParkedVehicle();
            // An empty space keeps whatever reservation it already had.
            if (parkedVehicle != null && parkedVehicle != obj.mReservedVehicle)
            {
                obj.mReservedVehicle = parkedVehicle;
            }
        }
    }

    public List<Vehicle.VehicleInfo> GetPurchasableVehicleInfo()
    {
        return sPurchasableVehicleInfo;
    }

    public Vehicle GetContainedVehicle()
    {
        return GetParkedVehicle() as Vehicle;
    }

    public bool TryParkVehicle(Vehicle vehicle)
    {
        if (vehicle is IUsesParkingSpace vehicle2)
        {
            ParkVehicle(vehicle2, doFade: false);
            return true;
        }
        return false;
    }

    public virtual IUsesParkingSpace GetParkedVehicle()
    {
        return GetContainedObject(kParkingSlot) as IUsesParkingSpace;
    }

    public override void OnStartup()
    {
        base.OnStartup();
        AddInteraction(Vehicle.BuyVehicleFromISupportsBuyingVehicles.Singleton);
    }

    public void ParkVehicle(IUsesParkingSpace vehicle)
    {
        ParkVehicle(vehicle, doFade: true);
    }

    public void ParkVehicle(IUsesParkingSpace vehicle, bool doFade)
    {
        // When the slot is occupied, nothing happens: the vehicle is not parked and the
        // reservation stays unchanged.
        if (GetParkedVehicle() == null)
        {
            if (doFade)
            {
                vehicle.FadeOut();
            }
            // This is set before parenting because FadeCarIn reads the vehicle from this field
            // when the alarm fires.
            mReservedVehicle = vehicle;
            vehicle.ParentToSlot(this, GetSlot(vehicle));
            PushSimsFromFootprint(GetFootprintNameHashes()[0], null, new List<Sim>(), false);
            if (doFade)
            {
                AddAlarm(kGlobalObjectFadeTime, TimeUnit.Minutes, FadeCarIn, "Fade Car In", AlarmType.AlwaysPersisted);
            }
        }
    }

    public void UnReserveSpot(IUsesParkingSpace vehicle)
    {
        if (mReservedVehicle == vehicle)
        {
            mReservedVehicle = null;
        }
    }

    protected virtual Slot GetSlot(IUsesParkingSpace vehicle)
    {
        return kParkingSlot;
    }

    private void FadeCarIn()
    {
        IUsesParkingSpace usesParkingSpace = mReservedVehicle;
        if (usesParkingSpace != null)
        {
            usesParkingSpace.FadeIn();
            usesParkingSpace.EnterParkingSpace();
            // Only a CarOwnable whose home is this lot keeps the spot reserved; any other vehicle
            // frees it once faded in.
            if (!(usesParkingSpace is CarOwnable carOwnable) || carOwnable.LotHome != LotCurrent)
            {
                mReservedVehicle = null;
            }
        }
    }

    public virtual IOwnableVehicle GetContainedOwnableCar()
    {
        return GetContainedObject(kParkingSlot) as IOwnableVehicle;
    }

    public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
    {
        bool flag = false;
        // A vehicle fits when it needs no more spots than this space fills. For example, a
        // two-spot vehicle fits a LargeParkingSpace (2 ≤ 2) but not a plain space (2 > 1).
        if (objectToPlaceInSlot is IUsesParkingSpace usesParkingSpace && usesParkingSpace.NumParkingSpotsOccupied <= FillsNumSpaces)
        {
            flag = true;
        }
        checks.IgnoreSlotPlacementFlags = flag;
        // Slot flags stay ignored for a fitting vehicle even when this lot check rejects it.
        flag &= Vehicle.IsValidLotToPlace(GetOwnerLot());

        return flag;
    }

    public override void OnHandToolChildSlotted(IGameObject objectPlacedInSlot, Slot slot)
    {
        IUsesParkingSpace usesParkingSpace = (mReservedVehicle = objectPlacedInSlot as IUsesParkingSpace);
        usesParkingSpace.EnterParkingSpace();
    }

    public override void OnHandToolChildUnslotted(IGameObject objectRemovedFromSlot, Slot slot)
    {
        mReservedVehicle = null;
        IUsesParkingSpace usesParkingSpace = objectRemovedFromSlot as IUsesParkingSpace;
        usesParkingSpace.ExitParkingSpace();
    }
}
