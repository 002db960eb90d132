// Stand-in for the engine's EAText: formats money, numbers and clock times as text for the UI (invariant culture).
using System.Globalization;

namespace Sims3.SimIFace
{
    public static class EAText
    {
        public static string GetNumberString(long value)
        {
            return value.ToString("N0", CultureInfo.InvariantCulture);
        }

        public static string GetNumberString(double value)
        {
            return value.ToString("#,0.##", CultureInfo.InvariantCulture);
        }

        public static string GetMoneyString(long value)
        {
            return (value < 0 ? "-$" : "$") + System.Math.Abs(value).ToString("N0", CultureInfo.InvariantCulture);
        }

        // A negative seconds value leaves the seconds out.
        public static string GetTimeString(int hours, int minutes, int seconds, bool twelveHourClock)
        {
            string tail = seconds >= 0 ? ":" + seconds.ToString("00", CultureInfo.InvariantCulture) : string.Empty;
            if (!twelveHourClock)
            {
                return hours.ToString("00", CultureInfo.InvariantCulture) + ":" + minutes.ToString("00", CultureInfo.InvariantCulture) + tail;
            }
            int shown = hours % 12 == 0 ? 12 : hours % 12;
            return shown.ToString(CultureInfo.InvariantCulture) + ":" + minutes.ToString("00", CultureInfo.InvariantCulture) + tail + (hours < 12 ? " AM" : " PM");
        }
    }
}
