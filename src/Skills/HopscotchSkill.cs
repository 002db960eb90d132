/*
 * A skill that reports itself as hidden for every age and species and is never shown in the UI;
 * both constructors only forward to the base Skill.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.Skills
{
    public class HopscotchSkill : Skill
    {
        public HopscotchSkill(SkillNames guid)
            : base(guid)
        {
        }

        HopscotchSkill()
            : base()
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
    }
}
