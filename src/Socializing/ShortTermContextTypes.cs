/*
 * Short-backed short-term contexts grouped under their comment headings and numbered implicitly
 * from Undefined (0) to Steamed (22).
 */
namespace Sims3.Gameplay.Socializing
{
    public enum ShortTermContextTypes : short
    {
        Undefined = 0,
        // Boring
        Dull,
        Drab,
        InsufferablyTedious,
        // Creepy
        Odd,
        Creepy,
        Frightening,
        VeryScary,
        // Insulting
        Impolite,
        Insulting,
        UnforgivablyRude,
        // Friendly
        Ok,
        Friendly,
        VeryFriendly,
        // Funny
        Amusing,
        Funny,
        Hilarious,
        // Amorous
        Flirty,
        Seductive,
        Hot,
        Awkward,
        VeryAwkward,
        Steamed,
        /// <summary>
        /// Neutral is 0, the same value as Undefined and the default, so it is not a new context
        /// after Steamed (22).
        /// </summary>
        Neutral = Undefined
    }
}
