/*
 * Bit flags in one int: five kind bits (0 to 4), Hidden, Certificate and HiddenWithSkillProgress
 * (bits 5 to 7), and CanDecay at bit 8. For example, Mental | CanDecay is 2 | 256 = 258. Also
 * declares the subject-scoring delegate.
 */
using System;

namespace Sims3.Gameplay.Skills
{
    [Flags]
    public enum SkillCategory : int
    {
        None = 0,

        Physical = (1 << 0),
        Mental = (1 << 1),
        Musical = (1 << 2),
        Creative = (1 << 3),
        Artistic = (1 << 4),

        Hidden = (1 << 5),
        Certificate = (1 << 6),
        HiddenWithSkillProgress = (1 << 7),

        CanDecay = (1 << 8)
    }

    public delegate SubjectScoringFunctionResult SubjectScoringFunction(SubjectDefinition definition, SubjectScoringHelper helper);
}
