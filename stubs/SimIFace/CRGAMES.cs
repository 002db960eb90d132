// Stand-in for the engine's CRGAMES: a value of the social-network (Crossroads) service.
namespace Sims3.SimIFace
{
    public enum CRGAMES
    {
        BASEGAME = 0,
        EP9 = 1,
        EP8 = 2,
        EP7 = 3,
        EP6 = 4,
        EP5 = 5,
        EP4 = 6,
        EP3 = 7,
        EP2 = 8,
        EP11 = 9,
        EP10 = 10,
        EP1 = 11
    }
}
