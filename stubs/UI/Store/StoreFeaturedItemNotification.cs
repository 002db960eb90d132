// Stand-in for the engine UI's store notice advertising one featured store item.
namespace Sims3.UI.Store
{
    public class StoreFeaturedItemNotification : Notification
    {
        public readonly IFeaturedStoreItem Item;

        public StoreFeaturedItemNotification(IFeaturedStoreItem item)
        {
            Item = item;
        }
    }
}
