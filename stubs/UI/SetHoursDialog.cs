// Stand-in for the engine UI's work-hours picker; only its shift kinds are used by the gameplay.
namespace Sims3.UI
{
    public static class SetHoursDialog
    {
        public enum Shifts
        {
            None,
            Unspecified,
            Day,
            Night,
            Graveyard
        }
    }
}
