using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Abstract base for events about one trait. It stores the trait name and offers three
	/// constructors, which differ only in whether an actor and a target object reach the base
	/// Event, for derived trait events to chain to.
	/// </summary>
	public abstract class TraitEvent : Event
	{
		public TraitNames TraitName;
		protected TraitEvent()
		{
			return;
		}
		public TraitEvent(EventTypeId id, TraitNames traitName) : base(id)
		{
			this.TraitName = traitName;
		}
		public TraitEvent(EventTypeId id, Sim actor, TraitNames traitName) : base(id, actor)
		{
			this.TraitName = traitName;
		}
		public TraitEvent(EventTypeId id, Sim actor, IGameObject target, TraitNames traitName) : base(id, actor, target)
		{
			this.TraitName = traitName;
		}
	}
}
