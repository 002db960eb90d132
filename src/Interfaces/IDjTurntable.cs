/*
 * A DJ turntable contract that starts a play interaction for a Sim, names its DJ owner, reports
 * whether it is on, cancels show interactions and checks whether an inventory may take it.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Objects;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IDjTurntable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool StartDoPlayInteraction(Sim sim);

		Sim GetDJOwnerSim();

		bool GetTurnedOn();

		void CancelShowInteractions();

		bool CanAddToInventory(Inventory inventory);
	}
}
