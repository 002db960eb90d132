/*
 * Declares a persisted carryable glass that can push drinking as a continuation for a Sim, be put
 * away, and be flagged as a poolbar drink.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IGlass : ICarryable, IBaseCarryable, IHasRouteRadius, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool PushDrinkAsContinuation(Actors.Sim actor);

		void PutGlassAway();

		bool IsPoolbarDrink
		{
			get;
			set;
		}
	}
}
