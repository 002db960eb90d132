/*
 * Declares a persisted game object that hands out its clear-fire-rubble interaction definition.
 */
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFireRubblePile : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		InteractionDefinition GetClearFireRubbleDefinition();
	}
}
