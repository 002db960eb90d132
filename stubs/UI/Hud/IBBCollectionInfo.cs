// Stand-in for the engine UI's view of the build/buy collections list.
namespace Sims3.UI.Hud
{
    public interface IBBCollectionInfo
    {
    }
}
