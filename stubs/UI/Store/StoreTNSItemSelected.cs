// Stand-in for the engine UI's store notice callback: the player picked a featured item from a store notice.
namespace Sims3.UI.Store
{
    public delegate void StoreTNSItemSelected(IFeaturedStoreItem product);
}
