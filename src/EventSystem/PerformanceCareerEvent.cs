using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using static Sims3.Gameplay.Core.PerformanceMeter;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Records a performance-career happening for a Sim in one of three shapes: a performance with
	/// its job type, venue and result; a trick with its success; or a song. Each constructor caches
	/// the performer's performance career, leaves the other shapes' fields at their defaults and
	/// sets the hosted flag to false. The detailed text prints every field, so the unused fields
	/// show their default values.
	/// </summary>
	public class PerformanceCareerEvent : Event
	{
		PerformanceCareer mCareer;
		JobId mJobType;
		Lot.MetaAutonomyType mVenueType;
		PerformanceResult mPerformanceResult;
		PerformanceTricks mTrickId;
		SingerSongType mSong;
		/// <summary>
		/// Every constructor sets this to false.
		/// </summary>
		bool mIsHosted;
		bool mSucceeded;
		protected PerformanceCareerEvent()
		{
			return;
		}
		public PerformanceCareerEvent(EventTypeId id, Sim performer, JobId jobType, Lot.MetaAutonomyType venueType, PerformanceResult result) : base(id, performer)
		{
			// performer must not be null, since its occupation is read here.
			this.mCareer = performer.OccupationAsPerformanceCareer;
			this.mJobType = jobType;
			this.mVenueType = venueType;
			this.mPerformanceResult = result;
			this.mIsHosted = false;
		}
		public PerformanceCareerEvent(EventTypeId id, Sim performer, PerformanceTricks trick, bool trickSucceeded) : base(id, performer)
		{
			this.mCareer = performer.OccupationAsPerformanceCareer;
			this.mTrickId = trick;
			this.mSucceeded = trickSucceeded;
			this.mIsHosted = false;
		}
		public PerformanceCareerEvent(EventTypeId id, Sim performer, SingerSongType song) : base(id, performer)
		{
			this.mCareer = performer.OccupationAsPerformanceCareer;
			this.mSong = song;
			this.mIsHosted = false;
		}
		protected override void ToDetailedStringInternal(System.Text.StringBuilder builder)
		{
			if (builder == null)
			{
				return;
			}
			base.ToDetailedStringInternal(builder);
			// A null career prints as ServiceNPC. All seven values are tab-separated on one line.
			// For example, a song event shows the song along with the default job, venue, trick
			// and result values.
			builder.AppendLine(string.Format("Career: {0}\tJobType: {1}\tVenueType: {2}\tTrickType: {3}\tSongType: {4}\tPerformanceResult: {5}\tSucceeded: {6}", new object[] { (this.mCareer == null) ? "ServiceNPC" : this.mCareer.ToString(), this.mJobType.ToString(), this.mVenueType.ToString(), this.mTrickId.ToString(), this.mSong.ToString(), this.mPerformanceResult.ToString(), this.mSucceeded.ToString() }));
			return;
		}

		public bool IsHosted
		{
			get
			{
				return this.mIsHosted;
			}
		}
		/// <summary>
		/// Meaningful only for the trick constructor; the others leave it false.
		/// </summary>
		public bool Succeeded
		{
			get
			{
				return this.mSucceeded;
			}
		}
		public PerformanceCareer Career
		{
			get
			{
				return this.mCareer;
			}
		}
		public JobId JobType
		{
			get
			{
				return this.mJobType;
			}
		}
		public Lot.MetaAutonomyType VenueType
		{
			get
			{
				return this.mVenueType;
			}
		}
		public PerformanceResult PerformanceResult
		{
			get
			{
				return this.mPerformanceResult;
			}
		}
		public PerformanceTricks TrickType
		{
			get
			{
				return this.mTrickId;
			}
		}
		public SingerSongType SongType
		{
			get
			{
				return this.mSong;
			}
		}
	}
}
