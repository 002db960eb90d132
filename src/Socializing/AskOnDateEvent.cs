/*
 * Records whether a date request was accepted, as a kAskedOnDate event whose base Event gets the
 * actor and target sims.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Socializing
{
	// Events that are dispatched through the EventSystem.

	public class AskOnDateEvent : Event
	{
		bool mAccepted;

		/// <summary>
		/// Leaves mAccepted at its default of false.
		/// </summary>
		protected AskOnDateEvent() { }
		public AskOnDateEvent(Sim actor, Sim target, bool accepted) : base(EventTypeId.kAskedOnDate, actor, target as IGameObject)
		{
			mAccepted = accepted;
		}
		public bool Accepted { get { return mAccepted; } }
	}
}
