// The sim's degrees panel: for each degree the sim has studied, the credits earned of those it needs and the grade.
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;

namespace Host
{
    public static partial class Start
    {
        private static void ShowDegrees(string name)
        {
            Sim sim = FindSim(name);
            AcademicDegreeManager degrees = sim != null && sim.SimDescription.CareerManager != null ? sim.SimDescription.CareerManager.DegreeManager : null;
            if (degrees == null || degrees.List.Count == 0)
            {
                Say("  no degrees of " + name);
                return;
            }
            foreach (AcademicDegree degree in degrees.List)
            {
                Say("  degree " + degree.AcademicDegreeName + ": " + degree.EarnedNumberOfCreditsTowardDegree + " of " + degree.RequiredNumberOfCredit + " credits, grade " + degree.CurrentGpaAsLetterGrade);
            }
        }
    }
}
