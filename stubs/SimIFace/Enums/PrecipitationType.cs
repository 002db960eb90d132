// Stand-in for the engine's PrecipitationType: what falls from the sky.
namespace Sims3.SimIFace.Enums
{
    public enum PrecipitationType
    {
        Flowers = 0,
        Magical = 1,
        Rain = 2,
        Snow = 3,
        Hail = 4
    }
}
