/*
 * Reports an amount spent and whether the Sim is crunching at work, with the Sim as actor under a
 * caller-chosen event id.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	public class CrunchAtWorkEvent : Event
	{
		public int mSpent;
		public bool mIsCrunching;
		private CrunchAtWorkEvent()
		{
			return;
		}
		public CrunchAtWorkEvent(EventTypeId id, Sim Actor, int spent, bool isCrunch) : base(id, Actor)
		{
			this.mSpent = spent;
			this.mIsCrunching = isCrunch;
		}
	}
}
