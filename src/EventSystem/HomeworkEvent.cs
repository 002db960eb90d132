/*
 * Carries an event of any given id together with the Homework object involved, next to the base
 * actor and target.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;

namespace Sims3.Gameplay.EventSystem
{
    public class HomeworkEvent : Event
    {
        private Homework mHomework;

        protected HomeworkEvent()
        {
        }

        public HomeworkEvent(EventTypeId id, IActor actor, IGameObject target, Homework homework)
            : base(id, actor, target)
        {
            mHomework = homework;
        }

        public Homework Homework
        {
            get { return mHomework; }
        }
    }
}
