// Stand-in for the engine's Weather: the kinds of weather.
namespace Sims3.SimIFace.Enums
{
    public enum Weather
    {
        Rain = 0,
        Snow = 1,
        Clear = 2,
        Hail = 3,
        Sunny = 4,
        Fog = 5,
        Thunderstorm = 6,
        Hailing = 7,
        BewitchingRain = 8,
        RevivingSprinkle = 9,
        Raining = 10,
        Blizzard = 11,
        Foggy = 12,
        Cloudy = 13,
        Snowing = 14,
        Extreme = 15,
        Rainbow = 16,
        Frost = 17,
        Rainy = 18
    }
}
