/*
 * Supplies a career performance metric scored from the career rating of the owner's relationship
 * with the career's boss. It falls back to zero when there is no boss or no relationship.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Careers
{
    public class MetricRelBoss : PerfMetric
    {
        public MetricRelBoss(XmlDbRow row, int metricNumber)
            : base(row, metricNumber)
        {
        }

        protected override float FindMetricValue(Career career)
        {
            if (career.Boss != null)
            {
                // A null relationship gets the same zero as a missing boss, so either case leaves
                // the metric at its floor value.
                Relationship rel = career.OwnerDescription.GetRelationship(career.Boss, false);
                if (rel != null)
                {
                    return rel.GetCareerRating();
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public override string MetricTitle(Career career)
        {
            return Localization.LocalizeString("Gameplay/Careers/Metrics:TitleRelBoss");
        }

        public override string MetricDescription(Career career)
        {
            return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionRelBoss");
        }
    }
}
