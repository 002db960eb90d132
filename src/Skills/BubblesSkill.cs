/*
 * Defines a skill that stays out of view: it reports itself hidden for every age and species and
 * not visible in the UI. Its level-up text override is empty, so this class shows no level-up
 * message.
 */
namespace Sims3.Gameplay.Skills
{
    using Sims3.SimIFace.CAS;
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Opportunities;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.SimIFace;
    using Sims3.UI;
    using System.Xml.Serialization;

    public class BubblesSkill : Skill
    {
        public BubblesSkill(SkillNames guid)
            : base(guid)
        {
        }

        private BubblesSkill()
        {
        }

        public override bool IsHiddenSkill(CASAGSAvailabilityFlags ageSpecies)
        {
            return true;
        }

        public override bool IsVisibleInUI()
        {
            return false;
        }

        protected override void SkillLevelUpText()
        {
        }
    }
}
