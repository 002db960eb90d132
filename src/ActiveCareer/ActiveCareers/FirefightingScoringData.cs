/*
 * Immutable data set by the constructor: four grade time thresholds, A to D, and the notification
 * key used when the job is completed.
 */
namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class FirefightingScoringData
    {
        public readonly float GradeATime;

        public readonly float GradeBTime;

        public readonly float GradeCTime;

        public readonly float GradeDTime;

        public readonly string CompletionTnsKey;

        public FirefightingScoringData(float gradeATime, float gradeBTime, float gradeCTime, float gradeDTime, string completionTnsKey)
        {
            GradeATime = gradeATime;
            GradeBTime = gradeBTime;
            GradeCTime = gradeCTime;
            GradeDTime = gradeDTime;
            CompletionTnsKey = completionTnsKey;
        }
    }
}
