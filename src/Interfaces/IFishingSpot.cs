/*
 * Declares a persisted game object with calls to activate its spawner and to release all its
 * alarms.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFishingSpot : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void ActivateSpawner();

		void ReleaseAllAlarms();
	}
}
