namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// An electronic object that disturbs Sims. It reports whether it is on and turns off, either
	/// directly or through a state machine event. It tests whether it can disturb a room, whether
	/// it is wired to share disturbance, and which Type that shared disturbance uses.
	/// </summary>
	[Persistable]
	public interface IDisturbingElectronicObject : IDisturbingSoundObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool IsTurnedOn();

		void TurnOff();

		void TurnOff(StateMachineClient smc, IEvent evt);

		bool CanDisturbRoomWhenTurnedOn(int roomId, bool bWiredToShareDisturbance);

		bool IsWiredToShareDisturbance(IDisturbingElectronicObject[] potentialWiredElectronics);

		Type GetSharedDisturbanceType();
	}
}
