/*
 * Declares a persisted game object that exposes a read-only open state, a float relationship
 * threshold and a ring interaction definition.
 */
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IElectronicGate : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		InteractionDefinition GetRingSingleton();

		bool IsOpen
		{
			get;
		}

		float MinVisitRelationship
		{
			get;
		}
	}
}
