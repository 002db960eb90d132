namespace Sims3.Gameplay.Abstracts
{
    // The kinds of bowling throw a Sim can make: the standard throw, the special throw of a
    // skilled bowler, the cheat, a deliberate miss, a throw with no ball (a fake), and Reset,
    // which clears the pins rather than being a throw.
    public enum ThrowType
    {
        Standard,
        Special,
        Cheat,
        Miss,
        NoBall,
        Reset
    }
}
