// Stand-in for the engine UI's university enrollment choice for one sim.
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
    public interface IEnrollmentData
    {
        ISimDescription EnrollingSimDesc { get; }
        ulong AcademicDegreeName { get; }
        uint CourseLoad { get; }
    }
}
