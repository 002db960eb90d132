/*
 * Time-passed event paired with a StringEvent built from the same id, actor and target plus a
 * string. The increment is scaled by the base class.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;

    public class TimePassedStringEvent : TimePassedEvent
    {
        private StringEvent mStringEvent;
        protected TimePassedStringEvent()
        {
        }

        public TimePassedStringEvent(EventTypeId id, IActor a, IGameObject target, float increment, string stringData) : base(id, a, target, increment)
        {
            this.mStringEvent = new StringEvent(id, a, target, stringData);
        }

        public StringEvent StringEvent
        {
            get
            {
                return this.mStringEvent;
            }
        }

    }
}
