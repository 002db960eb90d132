/*
 * Declares the hook an object receives when a tomb object component is added to it, with that
 * component passed in.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ObjectComponents
{
	[Persistable]
	public interface ICanHasTombObjectComponent : Interfaces.IGameObject, Interfaces.IScriptObject, IScriptLogic, IHasScriptProxy, Interfaces.IObjectUI, IExportableContent
	{
		void OnAddTombObjectComponent(ITombObjectComponent tombObjectComponent);
	}
}
