using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Raised as kGainedReinforcementTrait with the Sim as actor, chaining to TraitEvent to store
	/// the trait name.
	/// </summary>
	public class TraitGainedReinforcementEvent : TraitEvent
	{
		protected TraitGainedReinforcementEvent()
		{
			return;
		}
		public TraitGainedReinforcementEvent(Sim actor, TraitNames traitName) : base(EventTypeId.kGainedReinforcementTrait, actor, traitName)
		{
		}
	}
}
