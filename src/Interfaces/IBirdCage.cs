/*
 * A bird cage contract that sets its door state and can stop the door's state machine.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBirdCage : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		void SetDoorState();

		void StopDoorStateMachine();
	}
}
