/*
 * Declares a persisted game object that returns its owning Sim and can return its light to normal
 * color.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFrontStageKit : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		Sim GetOwner();

		void ReturnLightToNormalColor();
	}
}
