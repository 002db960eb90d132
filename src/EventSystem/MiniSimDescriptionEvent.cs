/*
 * Event that carries an IMiniSimDescription and not a live Sim, so the base event is always given
 * a null actor. The two-argument constructor passes a null target.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.EventSystem
{
	public class MiniSimDescriptionEvent : Event
	{
		public IMiniSimDescription MiniSimDescription;

		protected MiniSimDescriptionEvent()
		{
		}

		public MiniSimDescriptionEvent(EventTypeId id, IMiniSimDescription description)
			: this(id, description, null)
		{
		}

		public MiniSimDescriptionEvent(EventTypeId id, IMiniSimDescription description, IGameObject target)
			: base(id, (IActor)null, target)
		{
			MiniSimDescription = description;
		}
	}
}
