/*
 * Declares a persisted game object that reports, through one read-only flag, whether it is
 * emitting smoke or fire.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFireOrSmokeEmittingObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool IsEmittingSmokeOrFire
		{
			get;
		}
	}
}
