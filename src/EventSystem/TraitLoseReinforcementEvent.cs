using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Raised as kLoseReinforcementTrait for a Sim actor, with TraitEvent holding the trait name.
	/// </summary>
	public class TraitLoseReinforcementEvent : TraitEvent
	{
		protected TraitLoseReinforcementEvent()
		{
			return;
		}
		public TraitLoseReinforcementEvent(Actors.Sim actor, TraitNames traitName) : base(EventTypeId.kLoseReinforcementTrait, actor, traitName)
		{
		}
	}
}
