// Stand-in for the engine's CROSSROADSSYSTEMWALLFILTERTYPE: a value of the social-network (Crossroads) service.
namespace Sims3.SimIFace
{
    public enum CROSSROADSSYSTEMWALLFILTERTYPE
    {
        CROSSROADSSYSTEMWALLFILTERTYPE_ALL = 0
    }
}
