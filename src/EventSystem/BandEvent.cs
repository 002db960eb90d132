/*
 * Event tagged with a skill name. The name is set once at construction and read through SkillName,
 * while the actor and target go to the base Event.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Skills;

    public class BandEvent : Event
    {
        private SkillNames mSkillName;

        protected BandEvent()
        {
        }

        public BandEvent(EventTypeId id, IActor a, IGameObject target, SkillNames skillName)
            : base(id, a, target)
        {
            this.mSkillName = skillName;
        }

        public SkillNames SkillName
        {
            get
            {
                return this.mSkillName;
            }
        }

    }
}
