/*
 * Short-backed enum with None as 0 and three explicit sources, 1 to 3.
 */
namespace Sims3.Gameplay.Seasons
{
    public enum CheckWeatherSource : short
    {
        None = 0,
        Newspaper = 1,
        Tv = 2,
        Computer = 3
    }
}
