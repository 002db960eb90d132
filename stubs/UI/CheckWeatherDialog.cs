// Stand-in for the engine UI's weather forecast box: one line a day.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class CheckWeatherDialog : ModalDialog
    {
        public struct CheckWeatherDayInfo
        {
            public string LocalizedDayName;
            public string LocalizedWeatherDescription;
            public int LowTemp;
            public int HighTemp;
            public ResourceKey ImageKey;
        }

        public readonly List<CheckWeatherDayInfo> Days;

        public CheckWeatherDialog(List<CheckWeatherDayInfo> days) : base("CheckWeather", 1, true, PauseMode.PauseSimulator, null)
        {
            Days = days;
        }

        public static void Show(List<CheckWeatherDayInfo> days)
        {
            if (EnableModalDialogs)
            {
                new CheckWeatherDialog(days).StartModal();
            }
        }
    }
}
