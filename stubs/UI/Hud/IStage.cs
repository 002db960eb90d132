// Stand-in for the engine UI's view of a stage of an interaction (its progress shown on the interaction queue).
namespace Sims3.UI.Hud
{
    public interface IStage
    {
        string Name { get; }
        bool Selectable { get; }
        bool VisibleProgress { get; }
        float TotalTime();
        float TimeRemaining(IInteractionInstance instance);
        bool IsComplete(IInteractionInstance instance);
        float PortionComplete(IInteractionInstance instance);
        void Start();
    }
}
