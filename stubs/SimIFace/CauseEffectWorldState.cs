// Stand-in for the engine's CauseEffectWorldState: the state of the future world that the player's deeds brought about.
namespace Sims3.SimIFace
{
    public enum CauseEffectWorldState
    {
        Rainbow = 1,
        Dystopia = 2,
        Utopia = 1,
        Dystopian = 2,
        Normal = 0,
        Dumpster = 2,
        CEWS_Rainbow = 1,
        CEWS_Dystopia = 2,
        RainbowWorldState = 1,
        DystopianWorldState = 2,
        Repair = 4,
        kDystopiaState = 2,
        NumWorldTypes = 3,
        kUtopiaState = 1,
        WorldChanged = 5,
        None = -1,
        MAX_CauseEffectWorldState = 3,
        CauseEffectWorldState_Rainbowland = 1,
        CauseEffectWorldState_Dystopia = 2
    }
}
