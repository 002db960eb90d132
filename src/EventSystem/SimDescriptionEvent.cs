/*
 * Event that stores a SimDescription and passes its CreatedSim to the base event as the actor. The
 * two-argument constructor passes a null target.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.EventSystem
{
	public class SimDescriptionEvent : Event
	{
		public SimDescription SimDescription;

		protected SimDescriptionEvent()
		{
		}

		public SimDescriptionEvent(EventTypeId id, SimDescription description)
			: this(id, description, null)
		{
		}

		public SimDescriptionEvent(EventTypeId id, SimDescription description, IGameObject target)
			: base(id, description.CreatedSim, target)
		{
			SimDescription = description;
		}
	}
}
