// Stand-in for the engine's SkillLevel: the named levels of a skill.
namespace Sims3.SimIFace.Enums
{
    public enum SkillLevel
    {
        Bad = 0,
        Good = 1,
        Neutral = 2,
        Novice = 3,
        Normal = 4,
        Master = 5,
        Expert = 6,
        SkillDefault = 7,
        novice = 8,
        Poor = 9,
        Champion = 10,
        poor = 11,
        Skilled = 12,
        expert = 13,
        Advanced = 14,
        VeryGood = 15,
        eNovice = 16,
        eNone = 17,
        eExpert = 18,
        eNormal = 19,
        eSkilled = 20,
        Decent = 21,
        Moderate = 22,
        NearFail = 23,
        Excellent = 24,
        One = 25,
        Two = 26,
        Three = 27,
        Four = 28
    }
}
