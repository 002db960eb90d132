/*
 * Supplies what a repair animation needs: a check, a state machine name with enter, loop and exit
 * state names, parameter setup, routing slots, VFX start and stop, and handedness.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	public interface IFairyRepairable
	{
		bool repairCheck(Sim Actor, IGameObject Target, ref GreyedOutTooltipCallback greyedOutTooltipCallback);

		string JazzStateMachineName();

		string JazzEnterState();

		string JazzLoopState();

		string JazzExitState();

		void JazzSetParam(StateMachineClient smc, Sim Actor, IGameObject Target);

		Slot[] RepairRountingSlots();

		void StartRepairVFX();

		void StopRepairVFX();

		bool IsLeftHanded();
	}
}
