/*
 * Carries a GroupingSituation happiness level chosen by the caller, as a kFinishedDate event whose
 * base Event gets the actor and target sims.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;

namespace Sims3.Gameplay.Socializing
{
	// Events that are dispatched through the EventSystem.

	public class FinishDateEvent : Event
	{
		GroupingSituation.HappinessLevel mLevel;

		/// <summary>
		/// Leaves mLevel at the enum's default value, since no level is supplied.
		/// </summary>
		protected FinishDateEvent() { }
		public FinishDateEvent(Sim actor, Sim target, GroupingSituation.HappinessLevel level) : base(EventTypeId.kFinishedDate, actor, target as IGameObject)
		{
			mLevel = level;
		}

		public GroupingSituation.HappinessLevel HappinessLevel { get { return mLevel; } }
	}
}
