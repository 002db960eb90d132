// Stand-in for the engine UI's view of a running servo-bot competition interaction (shown in the competition panel).
namespace Sims3.UI.Hud
{
    public interface IBotCompetitionInteractionInstance
    {
        bool ShouldShowCompetitionPanel { get; }
        int BotCompetitionType { get; }
    }
}
