/*
 * Declares a persisted game object that supplies a tooltip string for when it has no interactions.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IHasNoInteractionsCustomTooltip : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		string GetNoInteractionsTooltip();
	}
}
