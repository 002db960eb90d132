// Stand-in for the engine's CRSOCIALNETWORKS: a value of the social-network (Crossroads) service.
namespace Sims3.SimIFace
{
    public enum CRSOCIALNETWORKS
    {
        CRSOCIALNETWORK_TWITTER = 0,
        CRSOCIALNETWORK_FACEBOOK = 1,
        CRSOCIALNETWORKS_TWITTER = 2,
        CRSOCIALNETWORKS_FACEBOOK = 3
    }
}
