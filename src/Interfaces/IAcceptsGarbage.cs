/*
 * Persistable contract for trash cans. A Sim routes to the can, a state machine drives the lid
 * callbacks, and TrashUnitsUsed is tracked against TrashUnitCapacity. Further members check
 * fullness, lid, tipping, breakage and whether a Sim can empty the can now.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
	 public interface IAcceptsGarbage : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool RouteToCan(Sim sim, bool checkInUse);

		Slot[] RouteEnterSlots
		{
			get;
		}

		/// <summary>
		/// Unlike the read-only TrashUnitCapacity, the used count can be set from outside the
		/// implementer.
		/// </summary>
		int TrashUnitsUsed
		{
			get;
			set;
		}

		StateMachineClient GetStateMachine(Sim s, bool enterBroken);

		/// <summary>
		/// Both lid callbacks take a sender and an IEvent, the shape of a StateMachineClient event
		/// handler.
		/// </summary>
		void EventCallbackRemoveLid(StateMachineClient sender, IEvent evt);

		void EventCallbackAddLid(StateMachineClient sender, IEvent evt);

		bool HasLid();

		void SetStateEmpty();

		bool CanBeEmptiedNowBySim(Sim s, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback);

		bool CheckForBreakage(Sim sim);

		bool IsTippedOver
		{
			get;
		}

		void PickUpCan(Sim sim, StateMachineClient smc);

		bool IsCanFull();

		int TrashUnitCapacity
		{
			get;
		}
	}
}
