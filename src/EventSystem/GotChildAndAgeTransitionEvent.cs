/*
 * Raised as kGotChildAndAgeTransition between two Sims. One stored flag tells which of the two
 * cases occurred.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	public class GotChildAndAgeTransitionEvent : Event
	{
		bool mWasAgeTransition;
		protected GotChildAndAgeTransitionEvent()
		{
			return;
		}
		public GotChildAndAgeTransitionEvent(Sim actor, Sim target, bool wasAgeTransition) : base(EventTypeId.kGotChildAndAgeTransition, actor, target)
		{
			this.mWasAgeTransition = wasAgeTransition;
		}
		public bool WasAgeTransition
		{
			get
			{
				return this.mWasAgeTransition;
			}
		}
		/// <summary>
		/// Always the inverse of WasAgeTransition, so exactly one of the two properties is true.
		/// </summary>
		public bool WasGotChild
		{
			get
			{
				return !this.mWasAgeTransition;
			}
		}
	}
}
