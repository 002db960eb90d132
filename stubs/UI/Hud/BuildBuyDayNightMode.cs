// Stand-in for the engine UI's day/night lighting choice in build and buy mode.
namespace Sims3.UI.Hud
{
    public enum BuildBuyDayNightMode
    {
        kPreT4bDefaultDay,
        kDay,
        kNight
    }
}
