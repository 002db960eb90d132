/*
 * Declares a persisted game object that is also an alarm owner, supplying a watch interaction
 * definition and a call to force assembly if needed.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IGroupScienceStation : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, IAlarmOwner
	{
		InteractionDefinition GetWatchInteractionDefinition();

		void ForceAssemblyIfNeeded();
	}
}
