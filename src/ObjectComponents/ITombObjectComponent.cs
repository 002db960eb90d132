/*
 * Declares a tomb object component keyed by an adventure string. Triggers are registered,
 * activated and deactivated for a Sim, and ActivatedBehavior values are bound to callbacks and
 * queried for links.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
	public interface ITombObjectComponent
	{
		string AdventureKey
		{
			get;
			set;
		}

		TombObjectData TombObjectData
		{
			get;
		}

		void RegisterTrigger(Trigger trigger);

		void RegisterBehavior(ActivatedBehavior activatedBehavior, ActivatedBehaviorCallback callback);

		bool ActivateTrigger(Trigger trigger, Sim sim);

		bool DeactivateTrigger(Trigger trigger, Sim sim);

		bool IsTriggerLinkedToAnyActivatedBehavior(Trigger trigger);

		/// <summary>
		/// T must be a class implementing ICanHasTombObjectComponent, and any number of behaviors
		/// can be passed.
		/// </summary>
		bool IsActivatedBehaviorLinkedFromObjectType<T>(params ActivatedBehavior[] activatedBehavior) where T : class, ICanHasTombObjectComponent;

		List<ActivatedBehavior> GetLinkedActivatedBehaviors();

		void RegisterOnTombObjectComponentChangedCallback(VoidEventHandler callback);

		void OnHover();
	}
}
