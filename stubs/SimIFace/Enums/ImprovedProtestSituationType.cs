// Stand-in for the engine's ImprovedProtestSituationType: the kinds of protest.
namespace Sims3.SimIFace.Enums
{
    public enum ImprovedProtestSituationType
    {
        Invalid = 0,
        StandardProtest = 1,
        HungerStrike = 2,
        Riot = 3,
        RallyWorkers = 4
    }
}
