/*
 * Declares a game object, not marked Persistable, whose wavy state callers switch on or off.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	public interface IFlagPole : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void SetWavy(bool wavy);
	}
}
