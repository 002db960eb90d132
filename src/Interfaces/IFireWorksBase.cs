/*
 * Declares a persisted game object that can be launched with no Sim, given a fromFire flag, and
 * reports whether it is idle.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFireWorksBase : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void LaunchWithoutSim(bool fromFire);

		bool IsIdle();
	}
}
