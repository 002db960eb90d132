using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Raised as kTraitReinforced with only a trait name, through the id-only TraitEvent
	/// constructor.
	/// </summary>
	public class TraitReinforcedEvent : TraitEvent
	{
		protected TraitReinforcedEvent()
		{
			return;
		}
		public TraitReinforcedEvent(TraitNames traitName) : base(EventTypeId.kTraitReinforced, traitName)
		{
		}
	}
}
