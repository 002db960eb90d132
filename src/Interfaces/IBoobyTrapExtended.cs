/*
 * Splits trap setting into steps that share one StateMachineClient: GetSetTrapStateMachine
 * supplies it, and the pre, main and post steps take it, with the first two returning bool.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBoobyTrapExtended : IBoobyTrap, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		StateMachineClient GetSetTrapStateMachine(Sim sim);

		bool PreSetTrap(Sim sim, StateMachineClient smc);

		bool SetTrap(Sim sim, StateMachineClient smc);

		void PostSetTrap(Sim sim, StateMachineClient smc);
	}
}
