// Stand-in for the engine's SacsEventSubTypes: the sub-types of animation (SACS) events.
namespace Sims3.SimIFace
{
    public enum SacsEventSubTypes
    {
        kSacsNotUsingLevel = 0,
        kSacsOverlayLevel = 1
    }
}
