// Stand-in for the engine UI's university course line of the class schedule panel.
using Sims3.SimIFace;

namespace Sims3.UI.Controller.HUD
{
    public class UIAcademicCourseInfo
    {
        public string CourseName { get; set; }
        public string LocationName { get; set; }
        public ThumbnailKey LocationIcon { get; set; }
        public float StartTimeFloat { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int FirstDay { get; set; }
        public string DaysWithClass { get; set; }
    }
}
