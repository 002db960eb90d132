// Stand-in for the engine UI's lifetime reward categories.
namespace Sims3.UI.Hud
{
    public enum LifetimeRewardCategories
    {
        Count
    }
}
