using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Raised as kMarriedAndSawSim between two Sims. A single flag tells whether the case was the
	/// marriage, and WasSawSim returns its inverse, so exactly one of the two is true.
	/// </summary>
	public class SawMarriedSimEvent : Event
	{
		bool mWasMarriage;
		protected SawMarriedSimEvent()
		{
			return;
		}
		public SawMarriedSimEvent(Sim actor, Sim target, bool wasMarriage) : base(EventTypeId.kMarriedAndSawSim, actor, target)
		{
			this.mWasMarriage = wasMarriage;
		}
		public bool WasMarriage
		{
			get
			{
				return this.mWasMarriage;
			}
		}
		public bool WasSawSim
		{
			get
			{
				return !this.mWasMarriage;
			}
		}
	}
}
