/*
 * Event about a job. The actor is not passed in; it is taken as the sim created from the
 * occupation owner's description.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Careers;
    using Sims3.Gameplay.Interfaces;
    using System.Text;

    public class OccupationJobEvent : Event
    {
        private Job mJob;

        private OccupationJobEvent()
        {
        }

        /// <summary>
        /// job, its Occupation and its OwnerDescription must all be non-null, because they are read
        /// in the base call before the body runs.
        /// </summary>
        public OccupationJobEvent(EventTypeId id, Job job)
            : base(id, job.Occupation.OwnerDescription.CreatedSim)
        {
            this.mJob = job;
        }

        /// <summary>
        /// Logs only the job's Id after the base details.
        /// </summary>
        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);
                builder.AppendLine(string.Format("Job: {0}", this.mJob.Id.ToString()));
            }
        }

        public Job Job
        {
            get
            {
                return this.mJob;
            }
        }

    }
}
