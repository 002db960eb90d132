using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Reports an acquired reputation through the SimDescriptionEvent base, using
	/// kAcquiredRepuation and the Sim's description rather than the Sim itself.
	/// </summary>
	public class ReputationEvent : SimDescriptionEvent
	{
		public Reputation Repuation;
		protected ReputationEvent()
		{
			return;
		}
		public ReputationEvent(Reputation reputation, SimDescription sim) : base(EventTypeId.kAcquiredRepuation, sim)
		{
			this.Repuation = reputation;
		}
	}
}
