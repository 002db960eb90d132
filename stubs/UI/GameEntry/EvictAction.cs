// Stand-in for the engine UI's ways to evict a household in edit town.
namespace Sims3.UI.GameEntry
{
    public enum EvictAction
    {
        ToBin,
        FromWorld
    }
}
