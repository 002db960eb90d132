/*
 * Declares a tomb-component object that exposes a custom target position for its cause and effect
 * behavior.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ObjectComponents
{
	[Persistable]
	public interface IHasCustomCauseEffectBehavior : ICanHasTombObjectComponent, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		Vector3 CauseEffectTargetPosition
		{
			get;
		}
	}
}
