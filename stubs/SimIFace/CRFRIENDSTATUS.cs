// Stand-in for the engine's CRFRIENDSTATUS: a value of the social-network (Crossroads) service.
namespace Sims3.SimIFace
{
    public enum CRFRIENDSTATUS
    {
        CRFRIENDSTATUS_EVERYONE = 0,
        CRFRIENDSTATUS_APPROVED = 1,
        ACCEPTED = 2
    }
}
