/*
 * Signed three-state value: False is -1, True is 1, and 0 means either, which is also the default.
 */
namespace Sims3.Gameplay.Socializing
{
    public enum MaybeBool : sbyte
    {
        False = -1,
        EitherTrueOrFalse = 0,
        True = 1,
        Maybe = EitherTrueOrFalse,
        Undefined = EitherTrueOrFalse
    }
}
