/*
 * Declares a persistable object that cannot be added to family inventory and exposes its owning
 * GameObject through a read-only property.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ISubObject : ICanNotAddToFamilyInventory, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		GameObject SubObjectOwner
		{
			get;
		}
	}
}
