// Stand-in for the engine UI's graduation kinds shown in CAS.
namespace Sims3.UI.CAS
{
    public enum GraduationType
    {
        None,
        Valedictorian,
        Graduated,
        NoSchool,
        NotPlayable,
        Graduate,
        College
    }
}
