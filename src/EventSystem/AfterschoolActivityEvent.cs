/*
 * Event that records which afterschool activity it concerns. The actor and target go to the base
 * Event constructor, and listeners read the public ActivityType field.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Careers;
    using Sims3.Gameplay.Interfaces;

    public class AfterschoolActivityEvent : Event
    {
        public AfterschoolActivityType ActivityType;

        protected AfterschoolActivityEvent()
        {
        }

        public AfterschoolActivityEvent(EventTypeId id, IActor a, IGameObject target, AfterschoolActivityType activityType)
            : base(id, a, target)
        {
            this.ActivityType = activityType;
        }
    }
}
