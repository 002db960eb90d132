using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Tags an event with a social feature type and, optionally, the performance-career event that
	/// caused it. With a performance event, the actor is copied from it and its own detailed text
	/// replaces the base text. Without one, the id-only base constructor is used and the base text
	/// is printed. Either way the feature type is appended last.
	/// </summary>
	public class SocialFeaturesEvent : Event
	{
		private SocialFeatureEventType mSocialFeatureID;
		private PerformanceCareerEvent mPerformanceEvent;
		protected SocialFeaturesEvent()
		{
			return;
		}
		/// <summary>
		/// e must be non-null, because its Actor is read in the base call.
		/// </summary>
		public SocialFeaturesEvent(SocialFeatureEventType socialID, PerformanceCareerEvent e) : base(EventTypeId.kSocialFeatureEventID, e.Actor)
		{
			this.mSocialFeatureID = socialID;
			this.mPerformanceEvent = e;
		}
		public SocialFeaturesEvent(SocialFeatureEventType socialID) : base(EventTypeId.kSocialFeatureEventID)
		{
			this.mSocialFeatureID = socialID;
			this.mPerformanceEvent = null;
		}
		protected override void ToDetailedStringInternal(System.Text.StringBuilder builder)
		{
			if (builder == null)
			{
				return;
			}
			if (this.PerformanceEvent == null)
			{
				base.ToDetailedStringInternal(builder);
			}
			else
			{
				builder.AppendLine(this.PerformanceEvent.ToDetailedString());
			}
			builder.AppendLine(string.Format("EventType: {0}", this.SocialFeatureID.ToString()));
			return;
		}

		public SocialFeatureEventType SocialFeatureID
		{
			get
			{
				return this.mSocialFeatureID;
			}
		}
		public PerformanceCareerEvent PerformanceEvent
		{
			get
			{
				return this.mPerformanceEvent;
			}
		}
	}
}
