/*
 * Converts between percentage scores and letter grades, using tunable percentage cutoffs.
 * CalculateGrade maps a percentage onto a grade. ConvertGradeToFloat maps a grade back onto its
 * cutoff. CalculateAverageOfGrades uses both to average several grades and return the result as a
 * grade.
 */
using Sims3.Gameplay.ActiveCareer;

using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;


namespace Sims3.Gameplay.Academics
{
    [Persistable(false)]
    public class AcademicsUtility
    {
      /// <summary>
      /// Numeric values rise from F (0) to A (4).
      /// </summary>
      public enum AcademicGrade
      {
         F = 0,
         D = 1,
         C = 2,
         B = 3,
         A = 4,
      }

        /// <summary>
        /// Denominator used by CalculateAverageOfGrades, so the averaged cutoff values are read as
        /// percentages of this scale.
        /// </summary>
        [Tunable,TunableComment("Maximum value a grade represents.  Used in calculating the average of multiple grades.")]
        public static float kGradeMaxValue = 100f;

        [Tunable, TunableComment("Minimum percent of GoalXP at which a sim will get an A")]
        public static float kGradeAPercent = 90f;

        [Tunable, TunableComment("Minimum percent of GoalXP at which a sim will get an B")]
        public static float kGradeBPercent = 75f;

        [Tunable, TunableComment("Minimum percent of GoalXP at which a sim will get an C")]
        public static float kGradeCPercent = 60f;

        [Tunable, TunableComment("Minimum percent of GoalXP at which a sim will get an D. Anything below this will be an F")]
        public static float kGradeDPercent = 40f;

        [Tunable, TunableComment("The Localization Key for the University Name.")]
        public static string kUniversityName = "Ui/Caption/Global/WorldName/EP09:University";
  

        /// <summary>
        /// Scales currentValue to a percentage of maxValue and grades it; for example, 30 of 40
        /// gives 75, which is a B.
        /// </summary>
        public static AcademicGrade CalculateGrade(float currentValue, float maxValue)
        {
            float val = ((currentValue / maxValue) * 100.0f);
            return CalculateGrade(val);
        }

        public static AcademicGrade CalculateGrade(float val)
        {
            // Cutoffs are checked from highest to lowest and each one includes its own value, so
            // 89.9 gives B and 90 gives A.
            if (val >= kGradeAPercent)
                return AcademicGrade.A;
            else if (val >= kGradeBPercent)
                return AcademicGrade.B;
            else if (val >= kGradeCPercent)
                return AcademicGrade.C;
            else if (val >= kGradeDPercent)
                return AcademicGrade.D;
            else
                return AcademicGrade.F;
        }

        public static float ConvertGradeToFloat(AcademicGrade grade)
        {
            // F has no case, so it stays at 0.
            float val = 0.0f;
            switch (grade)
            {
                case AcademicGrade.A:
                    val = kGradeAPercent;
                    break;
                case AcademicGrade.B:
                    val = kGradeBPercent;
                    break;
                case AcademicGrade.C:
                    val = kGradeCPercent;
                    break;
                case AcademicGrade.D:
                    val = kGradeDPercent;
                    break;
            }
            return val;
        }

        /// <summary>
        /// Averages the cutoff values, so A and C give (90 + 60) / 2 = 75, which is a B. An empty
        /// list gives 0/0 = NaN, every comparison fails, and the result is F.
        /// </summary>
        public static AcademicGrade CalculateAverageOfGrades(params AcademicGrade[] list)
        {
            float val = 0;
            for(int i = 0; i < list.Length; i++)
            {
                val += ConvertGradeToFloat(list[i]);
            }

            float average = (val / list.Length);
            return CalculateGrade(average, kGradeMaxValue);
        }

        public static string GetGradeString(AcademicGrade grade)
        {
            // The key ends in the enum name, for example "GradeB".
            return Localization.LocalizeString("Ui/Caption/HUD/School:Grade" + grade.ToString());
        }

    }
}
