/*
 * Defines a skill that hides itself from every age and species and from the UI.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace.CAS;
namespace Sims3.Gameplay.Skills;

public class GamblingSkill : Skill
{
    public GamblingSkill(SkillNames guid) : base(guid)
    {
    }

    GamblingSkill()
    {
    }

    /// <summary>
    /// Ignores ageSpecies; the answer is constant.
    /// </summary>
    public override bool IsHiddenSkill(CASAGSAvailabilityFlags ageSpecies)
    {
        return true;
    }

    public override bool IsVisibleInUI()
    {
        return false;
    }
}
