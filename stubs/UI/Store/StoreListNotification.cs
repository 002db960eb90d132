// Stand-in for the engine UI's store notice listing several featured store items.
using System.Collections.Generic;

namespace Sims3.UI.Store
{
    public class StoreListNotification : Notification
    {
        public readonly List<IFeaturedStoreItem> Items;

        public StoreListNotification(List<IFeaturedStoreItem> items)
        {
            Items = new List<IFeaturedStoreItem>(items);
        }
    }
}
