// Stand-in for the engine UI's skill journal statistic line.
namespace Sims3.UI.Hud
{
    public interface ITrackedStat
    {
        string Description { get; }
    }
}
