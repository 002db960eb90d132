/*
 * Supplies a career performance metric whose value is the current mood of the Sim that the career
 * owner's description has instantiated. Its localized title is fixed, and its description uses
 * separate wording when the career is a School.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Careers
{
    public class MetricMood : PerfMetric
    {
        public MetricMood(XmlDbRow row, int metricNumber)
            : base(row, metricNumber)
        {
        }

        protected override float FindMetricValue(Career career)
        {
            // A description without a created Sim has no mood manager to read, so the metric
            // reports zero.
            if (career.OwnerDescription.CreatedSim == null)
            {
                return 0;
            }

            return career.OwnerDescription.CreatedSim.MoodManager.MoodValue;
        }

        public override string MetricTitle(Career career)
        {
            return Localization.LocalizeString("Gameplay/Careers/Metrics:TitleMood");
        }

        public override string MetricDescription(Career career)
        {
            if (career is School)
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionMoodSchool");                
            }
            else
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionMood");                
            }
        }
    }
}
