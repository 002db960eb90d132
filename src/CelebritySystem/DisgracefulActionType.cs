/*
 * Short-backed codes for disgraceful acts. FightInPublic through FalselyAccused take 0 to 16
 * implicitly, and Invalid and the four entries after it are pinned at 17 to 21.
 */
namespace Sims3.Gameplay.CelebritySystem
{
    public enum DisgracefulActionType : short
    {
        FightInPublic,
        Cheating,
        Divorce,
        JobSetback,
        CaughtRummaging,
        Arrested,
        ChildOutOfMarriage,
        CaughtSneakingIntoClub,
        DetonatingSmashing,
        WooHooInPublic,
        WooHooWithOccult,
        BiteSomeoneInPublic,
        GetReposessed,
        ChildTaken,
        PeeingSelf,
        PassingOut,
        FalselyAccused,
        Invalid = 17,
        InconsideratePatronsOfTheChurch = 18,
        MotiveFoundEmbarrassing = 19,
        MurderAttempt = 20,
        WasUncoveredAsShapeshifterOrGhost = 21,
        /// <summary>
        /// From here on every member is an alias that reuses an earlier value. For example,
        /// VampireBite equals BiteSomeoneInPublic, which is 11, so both names compare equal.
        /// </summary>
        CaughtWoohooing = WooHooInPublic,
        Cheated = Cheating,
        DetonatedObject = DetonatingSmashing,
        PregnantWhenNotMarriedToOtherParent = ChildOutOfMarriage,
        RummageReaction = CaughtRummaging,
        SimFailedRepomanRepo = GetReposessed,
        VampireBite = BiteSomeoneInPublic
    }
}
