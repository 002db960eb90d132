/*
 * Persistable game-object contract with one action, KickOverFlamingo, performed by the given Sim.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
	 public interface IAmFlamingo : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void KickOverFlamingo(Sim actor);
	}
}
