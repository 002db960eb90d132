// Stand-in for the engine's PortalLockedCallbackResults: what a portal lock check answers.
namespace Sims3.SimIFace
{
    public enum PortalLockedCallbackResults
    {
        None = 0,
        Locked = 1,
        Discouraged = 2,
        Unlocked = 3
    }
}
