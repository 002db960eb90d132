// Stand-in for the engine's CROSSROADSWALLFILTERTYPE: a value of the social-network (Crossroads) service.
namespace Sims3.SimIFace
{
    public enum CROSSROADSWALLFILTERTYPE
    {
        CROSSROADSWALLFILTERTYPE_POSTS = 0,
        CROSSROADSWALLFILTERTYPE_HWA = 1,
        ALL_POSTS = 2
    }
}
