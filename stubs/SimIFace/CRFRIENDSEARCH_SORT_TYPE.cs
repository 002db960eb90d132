// Stand-in for the engine's CRFRIENDSEARCH_SORT_TYPE: a value of the social-network (Crossroads) service.
namespace Sims3.SimIFace
{
    public enum CRFRIENDSEARCH_SORT_TYPE
    {
        CR_FRIENDSEARCH_SORT_DESC = 0,
        CR_FRIENDSEARCH_SORT_ASC = 1
    }
}
