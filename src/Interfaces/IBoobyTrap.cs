/*
 * A contract for a trap object. CanSetTrap tests a Sim and can hand back a greyed-out tooltip
 * callback by ref. Set-trap interactions are built per Sim, and TriggerTrap fires the trap on a
 * Sim. Properties give the set-trap name and tooltip, the effect slot and the buff origin.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBoobyTrap : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool CanSetTrap(Sim sim, ref GreyedOutTooltipCallback greyedOutTooltipCallback);

		bool TriggerTrap(Sim sim);

		InteractionInstance GetSetTrapInteraction(Sim sim);

		InteractionInstance GetSetTrapForInteraction(Sim sim);

		string SetTrapInteractionName
		{
			get;
		}

		string SetTrapInteractionTooltip
		{
			get;
		}

		Slot TrapFxSlot
		{
			get;
		}

		Origin PrankedBuffOrigin
		{
			get;
		}
	}
}
