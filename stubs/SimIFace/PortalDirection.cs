// Stand-in for the engine's PortalDirection: the direction a sim crosses a portal.
namespace Sims3.SimIFace
{
    public enum PortalDirection
    {
        kPortalForward = 0,
        kPortalExitToTheLeft = 1,
        kPortalExitToTheRight = 2,
        kPortalBackward = 3
    }
}
