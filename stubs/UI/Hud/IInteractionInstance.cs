// Stand-in for the engine UI's view of an interaction in a sim's queue.
namespace Sims3.UI.Hud
{
    public interface IInteractionInstance
    {
        object IInstanceActor { get; }
        ulong Id { get; }
    }
}
