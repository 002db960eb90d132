// Stand-in for the engine's SequenceType: the kinds of animation sequences.
namespace Sims3.SimIFace.Enums
{
    public enum SequenceType
    {
        Random = 0,
        PingPong = 1,
        LowToHigh = 2,
        HighToLow = 3
    }
}
