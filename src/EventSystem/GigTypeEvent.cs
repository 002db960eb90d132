using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Links a Sim, passed to the base as the actor, to the job id of a gig, and appends the job
	/// type to the base detailed text.
	/// </summary>
	public class GigTypeEvent : Event
	{
		public JobId mJobType;
		protected GigTypeEvent()
		{
			return;
		}
		public GigTypeEvent(EventTypeId id, Sim owner, JobId jobId) : base(id, owner)
		{
			this.mJobType = jobId;
		}
		protected override void ToDetailedStringInternal(StringBuilder builder)
		{
			if (builder == null)
			{
				return;
			}
			base.ToDetailedStringInternal(builder);
			builder.AppendLine(string.Format("JobType: {0}", this.mJobType.ToString()));
			return;
		}

	}
}
