using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Raised as kTraitGained for a Sim and a trait; the trait argument comes before the Sim.
	/// </summary>
	public class TraitGainedEvent : TraitEvent
	{
		protected TraitGainedEvent()
		{
			return;
		}
		public TraitGainedEvent(TraitNames traitName, Actors.Sim sim) : base(EventTypeId.kTraitGained, sim, traitName)
		{
		}
	}
}
