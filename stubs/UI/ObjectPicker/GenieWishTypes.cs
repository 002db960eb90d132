// Stand-in for the engine UI's genie wish kinds.
namespace Sims3.UI.ObjectPicker
{
    public enum GenieWishTypes
    {
        WorldPeace,
        WorldMisery,
        RaiseDead,
        MoreWishes,
        MakeSimLoveMe,
        LongLife,
        LargeFamily,
        Happiness,
        Freedom,
        Fortune,
        Beauty
    }
}
