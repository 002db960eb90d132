/*
 * Declares a persisted game object with a post-purchase hook that receives the buying Sim.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IHasPostBuyBehavior : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void OnPostBuy(Sim buyer);
	}
}
