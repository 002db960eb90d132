/*
 * Declares a velvet rope object that records Sims by description id as temporary or VIP entries,
 * decides entry, and pushes Sims through the ropes or to watch the door. It also handles bribes,
 * door placement and pickup, and nightly cleanup.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IVelvetRopes : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, IHandleObjectEnviorenmentEvents
	{
		void AddSimToTempList(ulong simDescriptionID);

		void AddVIPToRope(ulong simDescriptionID);

		bool PushGoThroughRopes(Sim s, InteractionPriority priority);

		bool PushWatchDoor(Sim s, InteractionPriority priority);

		bool ChargeSimForBribe(Sim s);

		void OnDoorPlacement();

		void OnDoorPickup(ePickupTypeHandTool pickupType);

		bool CanBribe();

		bool CanSimEnter(SimDescription sim, bool checkIfExiting);

		void NightlyCleanUp();

		bool IsBouncerAvailable();

		bool DoesSimOwnLot(Sim sim);
	}
}
