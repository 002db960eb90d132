// Stand-in for the engine's CRFRIENDSTATUS_SEARCH: a value of the social-network (Crossroads) service.
namespace Sims3.SimIFace
{
    public enum CRFRIENDSTATUS_SEARCH
    {
        CR_FRIENDSTATUS_ACCEPTED = 0,
        CRFRIENDSTATUS_SEARCH_APPROVED = 1,
        ALL_FRIENDS = 2
    }
}
