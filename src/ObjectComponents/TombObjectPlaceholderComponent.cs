/*
 * A null-object ITombObjectComponent that stands in before a real component is added. Registration
 * calls throw, and every query returns false, an empty list or null. The hover, hand-tool and
 * change-callback hooks do nothing, so callers can use it without null checks.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
namespace Sims3.Gameplay.ObjectComponents
{
	[Persistable(true)]
	public class TombObjectPlaceholderComponent : ITombObjectComponent
	{
		/// <summary>
		/// The one shared instance, marked as persistable static state.
		/// </summary>
		[PersistableStatic]
		public static ITombObjectComponent Singleton = new TombObjectPlaceholderComponent();

		/// <summary>
		/// The private constructor keeps Singleton the only instance.
		/// </summary>
		private TombObjectPlaceholderComponent()
		{
		}

		/// <summary>
		/// Registration is refused rather than dropped, so a caller that registers too early fails
		/// loudly instead of losing the trigger.
		/// </summary>
		public void RegisterTrigger(Trigger trigger)
		{
			throw new System.Exception("You cannot call this method before the dynamic component is added.");
		}

		public void RegisterBehavior(ActivatedBehavior activatedBehavior, ActivatedBehaviorCallback callback)
		{
			throw new System.Exception("You cannot call this method before the dynamic component is added.");
		}

		/// <summary>
		/// Returns false because nothing is registered to activate.
		/// </summary>
		public bool ActivateTrigger(Trigger trigger, Sim sim)
		{
			return false;
		}

		public bool DeactivateTrigger(Trigger trigger, Sim sim)
		{
			return false;
		}

		public bool IsTriggerLinkedToAnyActivatedBehavior(Trigger trigger)
		{
			return false;
		}

		public bool IsActivatedBehaviorLinkedFromObjectType<T>(params ActivatedBehavior[] activatedBehavior) where T : class, ICanHasTombObjectComponent
		{
			return false;
		}

		/// <summary>
		/// A fresh list on each call, so a caller that changes it cannot affect later callers.
		/// </summary>
		public List<ActivatedBehavior> GetLinkedActivatedBehaviors()
		{
			return new List<ActivatedBehavior>();
		}

		/// <summary>
		/// The callback is discarded and never invoked.
		/// </summary>
		public void RegisterOnTombObjectComponentChangedCallback(VoidEventHandler callback)
		{
		}

		public void OnHandToolHidden()
		{
		}

		public void OnHover()
		{
		}

		public TombObjectData TombObjectData => null;

		public string AdventureKey
		{
			get
			{
				return null;
			}
			// The assigned value is ignored, so the getter still returns null.
			set
			{
			}
		}
	}
}
