/*
 * Reports entering or leaving an in-world substate. The flag picks kEnterWorldSubState when true
 * and kExitWorldSubState when false, and the substate is exposed read-only.
 */
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	public class InWorldSubStateEvent : Event
	{
		InWorldSubState mState;
		protected InWorldSubStateEvent()
		{
			return;
		}
		public InWorldSubStateEvent(InWorldSubState state, bool enteringState) : base((!enteringState) ? EventTypeId.kExitWorldSubState : EventTypeId.kEnterWorldSubState)
		{
			this.mState = state;
		}
		public InWorldSubState State
		{
			get
			{
				return this.mState;
			}
		}

	}
}
