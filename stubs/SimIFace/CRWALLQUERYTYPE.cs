// Stand-in for the engine's CRWALLQUERYTYPE: a value of the social-network (Crossroads) service.
namespace Sims3.SimIFace
{
    public enum CRWALLQUERYTYPE
    {
        WALLQUERY_CACHE_ONLY = 0,
        WALLQUERY_CACHE_AND_SERVER = 1
    }
}
