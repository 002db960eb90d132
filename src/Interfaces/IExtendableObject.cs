/*
 * Declares a persisted game object that answers one yes-or-no question, IsParentedExtended, about
 * a given child object.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IExtendableObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool IsParentedExtended(IGameObject child);
	}
}
