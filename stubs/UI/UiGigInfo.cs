// Stand-in for the engine UI's gig line of a performance career's schedule.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class UiGigInfo
    {
        public string VenueName { get; set; }
        public ThumbnailKey VenueIcon { get; set; }
        public int GigDayOfWeek { get; set; }
        public string GigDayOfWeekString { get; set; }
        public string GigStartTime { get; set; }
        public string GigEndTime { get; set; }
        public bool IsSteady { get; set; }
    }
}
