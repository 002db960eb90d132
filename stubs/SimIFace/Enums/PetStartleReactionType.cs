// Stand-in for the engine's PetStartleReactionType: how a pet reacts to a startle.
namespace Sims3.SimIFace.Enums
{
    public enum PetStartleReactionType
    {
        Invalid = 0,
        Panic = 1,
        Coward = 2,
        Spooked = 3,
        Recoil = 4,
        Calm = 5,
        Clomp = 6,
        ForceFleeMove = 7,
        FlushUp = 8,
        Aggressive = 9,
        SelfScratch = 10,
        OrneryBuck = 11,
        Hide = 12,
        Neigh = 13,
        BothPanicAndWake = 14,
        Snort = 15,
        Default = 16,
        NoChance = 17,
        Curious = 18
    }
}
