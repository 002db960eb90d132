/*
 * Wraps a destroyed object as the event target, with a SimDescription that falls back to the
 * object's own when none is given, plus a caller-supplied flag.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.DreamsAndPromises
{
	public class DnPSubjectDestroyedEvent : Event
	{
		SimDescription mSimDescription;
		bool mWasSimDescriptionDestroyed;

		protected DnPSubjectDestroyedEvent() { }
		/// <summary>
		/// Null is passed as the actor, so only the target object is set on the base event.
		/// </summary>
		public DnPSubjectDestroyedEvent(GameObject obj, SimDescription desc, bool fromSimDesiscriptionDestruction) :
			base(EventTypeId.kDnPSubjectDestroyed, null, obj)
		{
			mSimDescription = desc;
			mWasSimDescriptionDestroyed = fromSimDesiscriptionDestruction;

			// The fallback applies only when desc is null and obj is a Sim; otherwise
			// SimDescription stays null.
			if (mSimDescription == null)
			{
				if (obj != null)
				{
					Sims3.Gameplay.Actors.Sim sim = obj as Sims3.Gameplay.Actors.Sim;
					if (sim != null)
					{
						mSimDescription = sim.SimDescription;
					}
				}
			}
		}

		public SimDescription SimDescription
		{
			get { return mSimDescription;  }
		}

		public bool WasSimDescriptionDestroyed
		{
			get { return mWasSimDescriptionDestroyed; }
		}

		public GameObject GameObject
		{
			get
			{
				// Yields null when the target is not a GameObject.
				return TargetObject as GameObject;
			}
		}
	}
}
