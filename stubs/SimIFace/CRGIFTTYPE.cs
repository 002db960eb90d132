// Stand-in for the engine's CRGIFTTYPE: a value of the social-network (Crossroads) service.
namespace Sims3.SimIFace
{
    public enum CRGIFTTYPE
    {
        kPotion = 0,
        kReturn = 1,
        kGift = 2,
        kNone = 3
    }
}
