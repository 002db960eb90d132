// Stand-in for the engine UI's store model: the featured store items the gameplay gives the store screens.
using System.Collections.Generic;

namespace Sims3.UI.Store
{
    public interface IStoreUIModel
    {
        List<IFeaturedStoreItem> GetFeaturedTNSItems();
        List<IFeaturedStoreItem> GetFeaturedTNSListItems();
    }
}
