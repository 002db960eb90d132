/*
 * Defines the ownable child bicycle. At startup it adds ownership and travel interactions on top
 * of the base child bicycle, each registered both on the world object and in inventories.
 * PreviousLot exposes the inherited previous-lot field.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles;
public class ChildBicycle : BaseChildBicycle, IOwnableVehicle, IGameObject
{
    /// <summary>
    /// Returns the inherited mPreviousLot unchanged.
    /// </summary>
    public Lot PreviousLot()
    {
        return mPreviousLot;
    }

    [Tunable]
    private static CarTunables kCarTuning = new CarTunables();

    public override CarTunables CarTuning => kCarTuning;

    /// <summary>
    /// The base startup runs first. Each of the six interactions is then added twice, once for the
    /// placed object and once for inventories, so all of them are available in both places.
    /// </summary>
    public override void OnStartup()
    {
        base.OnStartup();

        AddInteraction(Bicycle.SetOwner.Singleton);
        AddInventoryInteraction(Bicycle.SetOwner.Singleton);
        AddInteraction(CarOwnable.GoHome.Singleton);
        AddInventoryInteraction(CarOwnable.GoHome.Singleton);
        AddInteraction(CarOwnable.GoShopping.Singleton);
        AddInventoryInteraction(CarOwnable.GoShopping.Singleton);
        AddInteraction(CarOwnable.VisitLot.Singleton);
        AddInventoryInteraction(CarOwnable.VisitLot.Singleton);
        AddInteraction(CarOwnable.VisitCommunityLot.Singleton);
        AddInventoryInteraction(CarOwnable.VisitCommunityLot.Singleton);
        AddInteraction(CarOwnable.GoToWorkOrSchoolProxy.Singleton);
        AddInventoryInteraction(CarOwnable.GoToWorkOrSchoolProxy.Singleton);
    }
}
