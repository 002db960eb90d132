/*
 * Interface with one method taking five strings: actor, object, event text, slot and event type.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Interfaces
{
    public interface ISacsAware
    {
        void LogDebugOutput(string actorName, string objectName, string eventText, string slotName, string eventType);
    }
}
