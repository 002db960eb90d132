// Stand-in for the engine's IEvent: an event an animation state machine raises (its id and sub-type).
namespace Sims3.SimIFace
{
    public interface IEvent
    {
        uint EventId { get; }

        uint EventSubType { get; }
    }
}
