/*
 * Declares a welcome kit whose single member starts its effects.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	public interface IWelcomeKit : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void StartWelcomeKitFX();
	}
}
