/*
 * Persistable game object bound to an owner sim description, with a pattern, a live-form sim and
 * description, and hooks for the owner's neglect and selectability changes.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
	[Persistable]
	public interface IImaginaryDoll : Sims3.Gameplay.Interfaces.IGameObject, Sims3.Gameplay.Interfaces.IScriptObject, Sims3.SimIFace.IScriptLogic, Sims3.SimIFace.IHasScriptProxy, Sims3.Gameplay.Interfaces.IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		/// <summary>
		/// Returns whether delivery to the baby's description succeeded; displayTnsOnReception and
		/// numSiblings are passed in by the caller.
		/// </summary>
		bool TryDeliverToSim(SimDescription baby, bool displayTnsOnReception, int numSiblings);
	
		ulong GetOwnerSimDescriptionId();

		void OnOwnerIsNeglecting();

		SimDescription GetLiveFormSimDescription();

		Sim GetLiveFormSim();

		ImaginaryFriendPattern GetPattern();

		/// <summary>
		/// Binds the doll to the sim description passed in.
		/// </summary>
		void SetOwner(SimDescription simDescription);

		void OnOwnerBecameSelectable();

		void OnOwnerBecameUnselectable();

		/// <summary>
		/// Returns the interaction that turns the doll live for the given sim.
		/// </summary>
		InteractionInstance GetTurnLiveInteraction(Sim imFr);
	}
}
