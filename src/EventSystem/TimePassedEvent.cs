/*
 * Incremental event that divides the given increment by 60 before storing it; passing 90 stores
 * 1.5.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;

    public class TimePassedEvent : IncrementalEvent
    {
        protected TimePassedEvent()
        {
        }

        public TimePassedEvent(EventTypeId id, IActor a, IGameObject target, float increment)
            : base(id, a, target, increment / 60f)
        {
        }

    }
}
