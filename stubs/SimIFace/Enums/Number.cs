// Stand-in for the engine's Number: a small count or index as animation state machine parameters take it (callers cast an int to it).
namespace Sims3.SimIFace.Enums
{
    public enum Number
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
        Nine = 9,
        Ten = 10
    }
}
