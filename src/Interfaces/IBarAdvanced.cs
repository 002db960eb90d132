/*
 * Extends IBar with role-giver behaviour, an inventory admission check for game objects, and a way
 * to push an order-drink interaction between two Sims using a Bartending DrinkDescription.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using static Sims3.Gameplay.Skills.Bartending;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBarAdvanced : IBar, IRoleGiverExtended, IRoleGiver, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool CanAddToInventory(IGameObject obj);

		void PushOrderDrinkForInteraction(Sim actor, Sim target, DrinkDescription description);
	}
}
