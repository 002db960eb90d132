/*
 * Short-backed social commodity kinds, numbered 0 to 11, followed by aliases; Unknown4 and
 * Unknown5 equal Insulting (4) and Friendly (5).
 */
namespace Sims3.Gameplay.Socializing
{
    public enum CommodityTypes : short
    {
        Undefined = 0,
        Neutral,
        Boring,
        Creepy,
        Insulting,
        Friendly,
        Funny,
        Amorous,
        Awkward,
        Steamed,
        RelationshipChange,
        GetRomanceFeedback,
        Unknown4 = Insulting,
        Unknown5 = Friendly,
        Amused = Funny,
        FunPrank = Funny,
        /// <summary>
        /// Chatty, Social, Needy and Unknown5 all equal Friendly (5), so a switch can hold only one
        /// case for these names.
        /// </summary>
        Chatty = Friendly,
        Social = Friendly,
        Needy = Friendly,
        Romantic = Amorous,
        Embarrassed = Awkward,
        Inappropriate = Creepy,
        Hostile = Steamed
    }
}
