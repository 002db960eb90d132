/*
 * Declares Reputation values, GossipType values, and two internal short-backed enums,
 * RomanceVisibilityLevel and WaysToFixBetrayedBuff.
 */
namespace Sims3.Gameplay.Socializing
{
    public enum Reputation : short
    {
        None,
        Faithful,
        EternallyFaithful,
        Cheater,
        Dirtbag,
        Slimeball,
        Naughty,
        Manipulator,
        Casanova,
        ExploringTheirOptions,
        Player,
        DonJuan
    }

    /// <summary>
    /// None comes last, at 36, so default(GossipType) is BirthBaby (0), not None. Names shared with
    /// Reputation have different numbers: Casanova is 33 here but 8 in Reputation, so casting a
    /// number from one enum to the other changes its meaning.
    /// </summary>
    public enum GossipType
    {
        BirthBaby,
        BirthMommy,
        Twins,
        Triplets,
        Adoption,
        Death,
        MovedIn,
        MovedAway,
        LotsOfMoney,
        RanOutOfMoney,
        Retirement,
        NewJob,
        GettingFired,
        GettingPromoted,
        Flirting,
        Insulted,
        HadAFightWith,
        WasUnfaithful,
        Engagement,
        Marriage,
        MarriageOnTheRocks,
        SplitUp,
        BecameEnemies,
        BladderFailure,
        Fire,
        Burglar,
        HousePartySoon,
        OffLotPartySoon,
        Untrue,
        HotSpotSelected,
        VisibleVirtuousRomance,
        MultipleVisibleRomances,
        EternallyFaithful,
        Casanova,
        DonJuan,
        Slimeball,
        None
    }    

    internal enum RomanceVisibilityLevel : short
    {
        /// <summary>
        /// Zero, One and Two hold 0, 1 and 2, so the number in each name matches its value.
        /// </summary>
        Zero,
        One,
        Two
    }

    internal enum WaysToFixBetrayedBuff : short
    {
        ImproveLongTermRelationship,
        GiveGiftsOrFlowers,
        Apologize
    }
}
