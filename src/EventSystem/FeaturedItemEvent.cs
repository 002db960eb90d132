using Sims3.Gameplay.Interfaces;
using Sims3.UI.Store;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Announces a featured store item under a caller-chosen event id, using the id-only base
	/// constructor.
	/// </summary>
	public class FeaturedItemEvent : Event
	{
		public IFeaturedStoreItem mItem;
		protected FeaturedItemEvent()
		{
			return;
		}
		public FeaturedItemEvent(EventTypeId id, IFeaturedStoreItem item) : base(id)
		{
			this.mItem = item;
		}
	}
}
