/*
 * Time-passed event that also builds a LotEvent with the same id, actor and target plus the lot
 * id. The scaled increment stays on this event.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;

    public class TimePassedOnLotEvent : TimePassedEvent
    {
        private LotEvent mLotEvent;

        protected TimePassedOnLotEvent()
        {
        }

        public TimePassedOnLotEvent(EventTypeId id, IActor a, IGameObject target, float increment, ulong lotId)
            : base(id, a, target, increment)
        {
            this.mLotEvent = new LotEvent(id, a, target, lotId);
        }

        public LotEvent LotEvent
        {
            get
            {
                return this.mLotEvent;
            }
        }

    }
}
