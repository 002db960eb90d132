namespace Sims3.Gameplay.Situations
{
    // What a protest is about. The values index the cause tables of ImprovedProtestSituation:
    // kCauseIconNames and kCauseDifficulty by the value itself, the sign and speech balloon
    // tables by the value minus one. The Global_ causes carry household-wide rewards. PayRaise
    // comes after Global_TooHard, so background protests never pick it.
    public enum ImprovedProtestCauses
    {
        Invalid = 0,
        ProtesterH_Atoms = 1,
        ProtesterH_Clown = 2,
        ProtesterH_Computers = 3,
        ProtesterH_Criminal = 4,
        ProtesterH_NoAstronaut = 5,
        ProtesterH_NoBeetle = 6,
        ProtesterH_NoJellyfish = 7,
        ProtesterH_NoLama = 8,
        ProtesterH_NoLockNessMonster = 9,
        ProtesterH_NoMasks = 10,
        ProtesterH_NoRing = 11,
        ProtesterH_NoUnicorn = 12,
        ProtesterH_NoUniforms = 13,
        ProtesterH_Radioactive = 14,
        ProtesterH_Yeti = 15,
        ProtesterP_Doctor = 16,
        ProtesterP_Firefighter = 17,
        ProtesterP_Fisher = 18,
        ProtesterP_Gardener = 19,
        ProtesterP_Interior = 20,
        ProtesterP_Inventor = 21,
        ProtesterP_Nectar = 22,
        ProtesterP_Painter = 23,
        ProtesterP_Photographer = 24,
        ProtesterP_Private = 25,
        ProtesterP_Sculptor = 26,
        ProtesterP_Stylist = 27,
        ProtesterP_Wanted = 28,
        Global_NoHappy = 29,
        Global_TooPoor = 30,
        Global_ResourceLow = 31,
        Global_Underskilled = 32,
        Global_TooHard = 33,
        PayRaise = 34,
    }
}
