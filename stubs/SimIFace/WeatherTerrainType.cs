// Stand-in for the engine's WeatherTerrainType: the weather cover of the ground.
namespace Sims3.SimIFace
{
    public enum WeatherTerrainType
    {
        Normal = 0,
        RegularSnow = 1,
        Snow = 2,
        Rainy = 3,
        DeepSnow = 4
    }
}
