/*
 * Shared base for performer skills that passes its constructors to Skill and runs the base
 * level-up handling on each level gained.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Skills
{
    public abstract class PerformerSkills : Skill
    {
        public PerformerSkills() :base(){ }

        public PerformerSkills(SkillNames guid) : base(guid){ }

        public override void SkillLeveledUp() 
        {
            base.SkillLeveledUp();
            Sim createdSim = base.SkillOwner.CreatedSim;
        }
    }
}
