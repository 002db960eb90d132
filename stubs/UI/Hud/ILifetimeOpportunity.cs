// Stand-in for the engine UI's skill journal challenge (a lifetime opportunity of a skill).
namespace Sims3.UI.Hud
{
    public interface ILifetimeOpportunity
    {
        string Title { get; }
        string RewardDescription { get; }
        string AchievedDescription { get; }
        bool Completed { get; }
        bool IsNew { get; set; }
    }
}
