// Stand-in for the engine UI's view of a build/buy collection.
namespace Sims3.UI.Hud
{
    public interface IBBCollectionData
    {
        string CollectionName { get; }
    }
}
