/*
 * Declares a persistable wedding cake whose only member returns the cut-cake interaction
 * definition.
 */
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IWeddingCake : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		InteractionDefinition GetCutWeddingCakeDefinition();
	}
}
