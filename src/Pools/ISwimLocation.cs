/*
 * Persistable swim-spot interface: route a Sim to its edge, give the water surface height at a
 * position, and handle the pee action for a Sim.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Pools
{
	[Persistable]
	public interface ISwimLocation : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool RouteToEdge(Sim sim);

		float GetPoolSurfaceHeight(Vector3 position);

		void PeeInPool(Sim sim);
	}
}
