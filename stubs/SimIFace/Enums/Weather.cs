// Stand-in for the engine's Weather: the kinds of weather. The gameplay reads (Weather)0 as no weather, rain as 3 and
// hail as 5 (Autonomy.kRainWeather, kHailWeather), and Clear as the fair weather that it runs as Sunny (the first weather
// of a game, what it falls back to), so Clear is Sunny under another name.
namespace Sims3.SimIFace.Enums
{
    public enum Weather
    {
        Snow = 1,
        Sunny = 2,
        Clear = Sunny,
        Rain = 3,
        Fog = 4,
        Hailing = 5,
        BewitchingRain = 6,
        RevivingSprinkle = 7,
        Hail = 8,
        Thunderstorm = 9,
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
