/*
 * Supplies a career performance metric that averages the owner's relationship career ratings
 * across coworkers. Its title and description come from the current career level.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.UI;

namespace Sims3.Gameplay.Careers
{
    public class MetricRelCoworkers : PerfMetric
    {
        public MetricRelCoworkers(XmlDbRow row, int metricNumber)
            : base(row, metricNumber)
        {
        }

        protected override float FindMetricValue(Career career)
        {
            // Returning early on an empty list keeps the division below from computing zero over
            // zero.
            if (career.Coworkers.Count == 0)
            {
                return 0;
            }

            float sum = 0;
            foreach (SimDescription coworker in career.Coworkers)
            {
                Relationship rel = career.OwnerDescription.GetRelationship(coworker, false);
                if (rel != null)
                {
                    sum += rel.GetCareerRating();
                }
            }

            // The divisor counts every coworker, so those without a relationship count as zeros;
            // for example, ratings 40 and 20 plus one such coworker give 60 / 3 = 20.
            return sum / career.Coworkers.Count;
        }

        public override string MetricTitle(Career career)
        {
            return career.CurLevel.GetCoworkerMetricTitle();
        }

        public override string MetricDescription(Career career)
        {
            return career.CurLevel.GetCoworkerMetricDescription();
        }
    }
}
