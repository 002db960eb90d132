// Stand-in for the engine's CRFRIENDSEARCH_SORT_FILTER: a value of the social-network (Crossroads) service.
namespace Sims3.SimIFace
{
    public enum CRFRIENDSEARCH_SORT_FILTER
    {
        NICKNAME_ASC = 0,
        CRFRIENDSEARCH_SORT_BYUSERNAMEASC = 1
    }
}
