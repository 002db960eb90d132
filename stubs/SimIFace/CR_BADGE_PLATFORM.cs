// Stand-in for the engine's CR_BADGE_PLATFORM: a value of the social-network (Crossroads) service.
namespace Sims3.SimIFace
{
    public enum CR_BADGE_PLATFORM
    {
        CR_BADGE_PLATFORM_CAL = 0
    }
}
