// Stand-in for the engine UI's work-hours picker; only its shift kinds are used by the gameplay.
// Day, Night and Graveyard are the morning, afternoon and night shifts under their other names.
namespace Sims3.UI
{
    public static class SetHoursDialog
    {
        [System.Flags]
        public enum Shifts
        {
            Unspecified = 0,
            None = Unspecified,
            Day = 1,
            Night = 2,
            Graveyard = 4,
            Morning = Day,
            Afternoon = Night,
            NightShift = Graveyard
        }
    }
}
