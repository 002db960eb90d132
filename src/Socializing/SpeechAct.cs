/*
 * Byte-backed speech acts in declaration order. None sits at 9, between Compliment (8) and Flirt
 * (10), and default(SpeechAct) is Boast (0), not None.
 */
namespace Sims3.Gameplay.Socializing
{
    public enum SpeechAct : byte
    {
        Boast,
        Talk,
        Complain,
        Worry,
        Request,
        Enthuse,
        BeRomanticButNotFlirty,
        Flatter,
        Compliment,
        None,
        Flirt
    }
}
