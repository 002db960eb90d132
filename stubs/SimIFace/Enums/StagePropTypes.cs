// Stand-in for the engine's stage prop and snack bowl kinds (sizes and themes of stage props, snack bowl contents).
namespace Sims3.SimIFace.Enums
{
    public enum StagePropSize
    {
        Small,
        Medium,
        Large
    }

    public enum StagePropTheme
    {
        None,
        Classic,
        Modern
    }

    public enum SnackBowlType
    {
        Empty,
        Chips,
        Popcorn
    }
}
