/*
 * Prey for cat hunting, on top of the pet-carry and route-radius interfaces. It updates its visual
 * state from a CatHuntingComponent model state and reports whether it is unconscious.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.ObjectComponents;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICatPrey : IPetCarryable, IBaseCarryable, IHasRouteRadius, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent, ICarryPutAwayFromSeated
	{
		void UpdateVisualState(CatHuntingComponent.CatHuntingModelState currentState);

		bool IsUnconscious
		{
			get;
		}
	}
}
