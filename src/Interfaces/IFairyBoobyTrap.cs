/*
 * Adds a fairy-trap check and a failure step, driven through a state machine client, to the booby
 * trap contracts.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFairyBoobyTrap : IBoobyTrapExtended, IBoobyTrap, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The ref parameter lets the implementer hand a tooltip callback back to the caller.
		/// </summary>
		bool CanSetFairyTrap(Sim sim, ref GreyedOutTooltipCallback greyedOutTooltipCallback);

		void FailSettingTrap(Sim sim, StateMachineClient smc);
	}
}
