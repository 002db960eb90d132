/*
 * Declares a pedestal that adds an interaction to its contained object and removes it from a given
 * object.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	public interface ITreasurePedestal : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void AddInteractionToContainedObject();

		void RemoveInteractionFromContainedObject(IGameObject containedObject);
	}
}
