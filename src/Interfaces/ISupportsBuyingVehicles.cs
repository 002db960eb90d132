/*
 * Declares an object that lists purchasable vehicle info, reports a vehicle it holds, and tries to
 * park a given vehicle.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ISupportsBuyingVehicles : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		List<Vehicle.VehicleInfo> GetPurchasableVehicleInfo();

		Vehicle GetContainedVehicle();

		/// <summary>
		/// The bool result lets callers see whether the park attempt succeeded.
		/// </summary>
		bool TryParkVehicle(Vehicle vehicle);
	}
}
