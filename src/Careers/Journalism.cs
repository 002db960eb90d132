/*
 * Tracks a journalist's stories and venue reviews and turns them into a performance metric.
 * Interviews and trash-scoping fill candidate lists; each UpdateReport or UpdateReview call
 * advances a 0–100 completion, and finishing one applies liking and performance changes and counts
 * it toward today. A daily alarm at the level's finish time pushes today's count into a sliding
 * window of past days and drops reviews older than their window; MetricStoriesAndReviews sums that
 * window plus today. Startup and rejoining recreate the lists that leaving the job nulls, and
 * every level change rebuilds the alarm.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.Careers
{
	public class Journalism : Career
	{
		/// <summary>
		/// One venue review, in progress or finished; the two-argument constructor starts it at 0%
		/// completion, marks it positive and stamps it with the current time.
		/// </summary>
		public class ReviewedRabbitHole
		{
			public RabbitHole EventLocation;

			public ShowVenue.ShowTypes EventWatched;

			public DateAndTime TimeOfEvent;

			/// <summary>
			/// Percent done; UpdateReview adds kCompletionRateReview on each call and the review
			/// counts as finished at 100 or more, so the default rate of 10 needs ten calls.
			/// </summary>
			public float ReviewCompletion;

			public bool IsReviewNegative;

            public ReviewedRabbitHole()
            {
            }

            public ReviewedRabbitHole(RabbitHole location, ShowVenue.ShowTypes eventWatched)
            {
                EventLocation = location;
                EventWatched = eventWatched;
                // This time stamp is what ReportsAndReviewsCallback measures against when it
                // expires old reviews.
                TimeOfEvent = SimClock.CurrentTime();
                ReviewCompletion = 0f;
                IsReviewNegative = false;
            }
        }

        public class MetricStoriesAndReviews : PerfMetric
        {
            public MetricStoriesAndReviews(XmlDbRow row, int metricNumber)
                : base(row, metricNumber)
            {
            }

            /// <summary>
            /// Sums every day in the window plus today; e.g. a window of [1,0,2,0,0,1,3] with 2
            /// today gives 9. A career that is not Journalism scores 0.
            /// </summary>
            protected override float FindMetricValue(Career career)
            {
                Journalism journalism = career as Journalism;
                int num = 0;
                if (journalism != null)
                {
                    // The loop bound and the array length both come from
                    // kWindowForRememberingStories; the array is sized from it when the career is
                    // constructed.
                    for (int i = 0; i < kWindowForRememberingStories; i++)
                    {
                        num += journalism.mStoriesWrittenPastNDays[i];
                    }
                    num += journalism.StoriesWrittenToday;
                }
                return num;
            }

            public override string MetricTitle(Career career)
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:TitleStoriesAndReviews", new object[0]);
            }

            public override string MetricDescription(Career career)
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionStoriesAndReviews", new object[0]);
            }
        }

        /// <summary>
        /// Career tone that raises the Writing skill while it is active: BeginCareerTone starts the
        /// gain at kWritingSkillGain and EndCareerTone stops it.
        /// </summary>
        public class PracticeWriting : CareerTone
        {
            [TunableComment("Rate at which writign skill improves. For now, its a single constant rate for all career levels. If needed, I can make this tunable per level (talk to Robin). Positive float. Unit: Skill gain rate. Initial GPE Default: 2.0f"), Tunable]
            private static float kWritingSkillGain = 2f;

            public class Definition : CareerToneDefinition
            {
                public Definition(string name)
                    : base(name)
                {
                }

                protected override CareerTone CreateToneOverride()
                {
                    return new PracticeWriting();
                }
            }

            /// <summary>
            /// Offered only when the Writing skill is visible to the player and the current level
            /// has a skill metric for Writing; any missing career, level or owner makes it
            /// unavailable.
            /// </summary>
            public override bool Test(InteractionInstance ii, out StringDelegate reason)
            {
                reason = null;
                Journalism journalism = Career as Journalism;
                if (journalism != null && journalism.CurLevel != null && journalism.OwnerDescription != null && journalism.OwnerDescription.SkillManager.IsPlayerVisible(SkillNames.Writing))
                {
                    SkillNames skillGuid = SkillNames.Writing;
                    // Returns on the first metric that tracks Writing; a level whose metrics cover
                    // only other skills fails the test.
                    foreach (PerfMetric metric in journalism.CurLevel.Metrics)
                    {
                        MetricSkillX metricSkillX = metric as MetricSkillX;
                        if (metricSkillX != null && metricSkillX.SkillGuid == skillGuid)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                if (Career.OwnerDescription != null && Career.OwnerDescription.SkillManager != null)
                {
                    Career.OwnerDescription.SkillManager.StartSkillGain(SkillNames.Writing, kWritingSkillGain);
                }
            }

            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                if (Career.OwnerDescription != null && Career.OwnerDescription.SkillManager != null)
                {
                    Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.Writing);
                }
            }

            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
            }
        }

        /// <summary>
        /// Daily event that marks the owner's current writing piece as having had advice from the
        /// boss.
        /// </summary>
        public class FreeAdvice : EventDaily
        {
            private FreeAdvice()
            {
            }

            public FreeAdvice(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, Event.DisplayTypes.TNS)
            {
            }

            /// <summary>
            /// Eligible only while a writing piece is in progress and has not yet had the advice;
            /// only then is the base eligibility check consulted.
            /// </summary>
            public override bool IsEligible(Career c)
            {
                if (c.OwnerDescription != null && c.OwnerDescription.SkillManager != null)
                {
                    Writing skill = c.OwnerDescription.SkillManager.GetSkill<Writing>(SkillNames.Writing);
                    if (skill != null && skill.CurrentWriting != null && !skill.CurrentWriting.HasReceivedAdviceFromBoss)
                    {
                        return base.IsEligible(c);
                    }
                }
                return false;
            }

            public override void RunEvent(Career c)
            {
                if (c.OwnerDescription != null && c.OwnerDescription.SkillManager != null)
                {
                    Writing skill = c.OwnerDescription.SkillManager.GetSkill<Writing>(SkillNames.Writing);
                    if (skill != null && skill.CurrentWriting != null)
                    {
                        // Setting this flag makes IsEligible false for the same piece, so the
                        // event runs at most once per piece.
                        skill.CurrentWriting.HasReceivedAdviceFromBoss = true;
                    }
                }
            }
        }

        [Tunable]
        [TunableComment("Number of days you want to remember the stories written per work day.")]
        private static int kWindowForRememberingStories = 7;

        [TunableComment("Number of days you want to remember the reviews written per work day."), Tunable]
        private static float kWindowForRememberingReviews = 7f;

        /// <summary>
        /// Each UpdateReport call adds this amount to a 0–100 percentage, so with 10 a story
        /// finishes on the tenth call.
        /// </summary>
        [Tunable, TunableComment("Story compeletion rate per Sim minute.")]
        private static float kCompletionRateStory = 10f;

        [TunableComment("Review compeletion rate per Sim minute."), Tunable]
        private static float kCompletionRateReview = 10f;

        /// <summary>
        /// Applied as a liking change between the owner and the subject when a story finishes.
        /// </summary>
        [TunableComment("Change in LTR between two Sims when a negative story is written about them."), Tunable]
        private static float kLTRChangeNegativeStory = -20f;

        /// <summary>
        /// With the defaults, a finished negative story or review adds 20 performance and a
        /// positive one adds 5.
        /// </summary>
        [TunableComment("Change in performance when a negative story is written."), Tunable]
        private static float kPerformanceIncreaseNegativeStory = 20f;

        [Tunable, TunableComment("Change in LTR between two Sims when a positive story is written about them.")]
        private static float kLTRChangePositiveStory = 10f;

        [TunableComment("Change in performance when a positive story is written."), Tunable]
        private static float kPerformanceIncreasePositiveStory = 5f;

        [TunableComment("Change in performance when a negative review is written."), Tunable]
        private static float kPerformanceIncreaseNegativeReview = 20f;

        [Tunable, TunableComment("Change in performance when a positive review is written.")]
        private static float kPerformanceIncreasePositiveReview = 5f;

		/// <summary>
		/// Target of the story now being written; null when none. Cleared on completion, promotion
		/// or demotion, and leaving the job.
		/// </summary>
		public SimDescription StorySubject;

		/// <summary>
		/// Percent done on the current story; returned to 0 when the story finishes or the subject
		/// is set to null.
		/// </summary>
		public float StoryCompletion;

		/// <summary>
		/// Chooses which branch UpdateReport takes when the story finishes.
		/// </summary>
		public bool IsStoryNegative;

		/// <summary>
		/// Sims available for either kind of story; a Sim is removed once a story about them
		/// finishes.
		/// </summary>
		public List<SimDescription> SimsInterviewed = new List<SimDescription>();

		/// <summary>
		/// Sims who can only be the subject of a negative story.
		/// </summary>
		public List<SimDescription> SimsTrashScoped = new List<SimDescription>();

        /// <summary>
        /// Sims already written about; HasSimBeenInterviewed treats them as interviewed so they
        /// cannot be interviewed again. Cleared on promotion or demotion, and on raises at level 10
        /// or higher.
        /// </summary>
        public List<SimDescription> CompletedStorySubjects = new List<SimDescription>();
		
        /// <summary>
        /// Counts finished stories and finished reviews alike; the daily callback stores it in the
        /// window and resets it.
        /// </summary>
        public int StoriesWrittenToday;

		/// <summary>
		/// Sliding window of daily counts: index 0 is the oldest day and the last index is the most
		/// recent completed day.
		/// </summary>
		private int[] mStoriesWrittenPastNDays = new int[kWindowForRememberingStories];

        /// <summary>
        /// Holds the bonus StartWorking added, so FinishWorking subtracts exactly that; it stays 0
        /// for owners without the trait.
        /// </summary>
        private float mPerformanceModifier;

		public List<ReviewedRabbitHole> RabbitHolesReviewed = new List<ReviewedRabbitHole>();

		/// <summary>
		/// kInvalidHandle means no alarm is held.
		/// </summary>
		private AlarmHandle mUpdateReportsandReviewsHandle = AlarmHandle.kInvalidHandle;

        public Journalism()
        {
        }

        public Journalism(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {
        }

        /// <summary>
        /// Lists and the alarm are prepared before the base startup runs.
        /// </summary>
        public override void OnStartup()
        {
            SetupReportsAndReviews();
            base.OnStartup();
        }

        public override void AddUnforgettableActiveTopics()
        {
            ActiveTopic.AddToSim(OwnerSim, "Journalism Career");
        }

        /// <summary>
        /// Leaving the job nulls the lists, so rejoining must recreate them and the alarm before
        /// the base handling.
        /// </summary>
        public override bool OnRejoiningQuitCareer()
        {
            SetupReportsAndReviews();
            return base.OnRejoiningQuitCareer();
        }

        /// <summary>
        /// A level change drops all gathered material and the story in progress.
        /// </summary>
        protected override void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
        {
            base.OnPromoteDemote(oldLevel, newLevel);
            SimsInterviewed.Clear();
            SimsTrashScoped.Clear();
            CompletedStorySubjects.Clear();
            StorySubject = null;
            StoryCompletion = 0f;
        }

        /// <summary>
        /// The alarm time and whether an alarm is needed both depend on the level, so the alarm is
        /// rebuilt after the base sets it.
        /// </summary>
        protected override void SetLevel(CareerLevel level)
        {
            base.SetLevel(level);
            UpdateReportsAndReviewsAlarm();
        }

        /// <summary>
        /// Owners with the SupernaturalSkeptic trait get an extra hourly performance bonus for this
        /// shift; the modifier is reset first so a shift without the trait subtracts nothing later.
        /// </summary>
        public override void StartWorking()
        {
            mPerformanceModifier = 0f;
            if (OwnerDescription.TraitManager.HasElement(TraitNames.SupernaturalSkeptic))
            {
                mPerformanceModifier = TraitTuning.SupernaturalSkepticTraitPerformanceBonus;
                PerformanceBonusPerHour += mPerformanceModifier;
            }
            base.StartWorking();
        }

        public override void FinishWorking()
        {
            PerformanceBonusPerHour -= mPerformanceModifier;
            base.FinishWorking();
        }

        /// <summary>
        /// Nulls the story and review lists and removes the alarm; SetupReportsAndReviews recreates
        /// them if the Sim rejoins.
        /// </summary>
        protected override void LeaveJobNow(LeaveJobReason reason)
        {
            base.LeaveJobNow(reason);
            SimsInterviewed     = null;
            SimsTrashScoped     = null;
            CompletedStorySubjects = null;
            StorySubject    = null;
            StoriesWrittenToday = 0;
            RabbitHolesReviewed = null;
            if (mUpdateReportsandReviewsHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mUpdateReportsandReviewsHandle);
                mUpdateReportsandReviewsHandle = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// At level 10 or higher each raise clears the completed list, so Sims already written
        /// about can be interviewed again.
        /// </summary>
        public override void GiveRaise(bool fromDemand)
        {
            base.GiveRaise(fromDemand);
            if (CurLevel.Level >= 10)
            {
                CompletedStorySubjects.Clear();
            }
        }

        /// <summary>
        /// True only when the current level scores the stories-and-reviews metric; this also gates
        /// reviews and whether the daily alarm is added.
        /// </summary>
        public override bool CanInterview()
        {
            foreach (PerfMetric metric in CurLevel.Metrics)
            {
                if (metric is MetricStoriesAndReviews)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A target qualifies if the level allows interviews and the target is neither already
        /// interviewed nor already written about.
        /// </summary>
        public override bool CanInterview(SimDescription target)
        {
            if (CanInterview() && HasSimBeenInterviewed(target) == false)
            {
                return true;
            }
            return false;
        }

        public override void SimInterviewed(SimDescription interviewee)
        {
            SimsInterviewed.Add(interviewee);
        }

        /// <summary>
        /// A report is possible when at least one Sim is in either candidate list.
        /// </summary>
        public override bool CanWriteReport()
        {
            return (SimsInterviewed.Count > 0 || SimsTrashScoped.Count > 0);
        }

        public bool HasSimBeenInterviewed(SimDescription interviewee)
        {
            if (SimsInterviewed.Contains(interviewee) || CompletedStorySubjects.Contains(interviewee))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the list itself, not a copy, so a caller that changes it changes this career's
        /// candidates.
        /// </summary>
        public override List<SimDescription> ValidPositiveReportSubjects()
        {
            return SimsInterviewed;
        }

        /// <summary>
        /// Union of both pools without duplicates, interviewed Sims first; e.g. interviewed [A,B]
        /// and trash-scoped [B,C] give [A,B,C].
        /// </summary>
        public override List<SimDescription> ValidNegativeReportSubjects()
        {
            List<SimDescription> validSims = new List<SimDescription>(SimsInterviewed);
            foreach (SimDescription sim in SimsTrashScoped)
            {
                if (!validSims.Contains(sim))
                {
                    validSims.Add(sim);
                }
            }
            return validSims;
        }

        /// <summary>
        /// Null clears the subject and resets progress; a non-null subject replaces the current one
        /// but keeps StoryCompletion as it is.
        /// </summary>
        public override void SetReportSubject(SimDescription subject)
        {
            if (subject == null)
            {
                StorySubject = null;
                StoryCompletion = 0f;
            }
            else
            {
                StorySubject = subject;
            }
        }

        /// <summary>
        /// Each call adds kCompletionRateStory and shows the total as a fraction on the progress
        /// meter (e.g. 30 shows as 0.3). Returns true only on the call that reaches 100 or more,
        /// after applying the outcome and resetting for the next story.
        /// </summary>
        public override bool UpdateReport()
        {
            StoryCompletion += kCompletionRateStory;
            ProgressMeter.UpdateProgressMeter(OwnerDescription.CreatedSim, StoryCompletion * 0.01f, ProgressMeter.GlowType.Strong);
			if (StoryCompletion >= 100f)
			{
				if (IsStoryNegative)
				{
					// The localization key ends in a randomly chosen number, so one of several
					// numbered message variants is shown.
					string msg = Localization.LocalizeString("Gameplay/Careers/Journalism:ReportBad" + RandomUtil.GetInt(1, 3), new object[]
					{
						OwnerDescription,
						StorySubject
					});
					OwnerDescription.CreatedSim.ShowTNSIfSelectable(msg, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, OwnerDescription.CreatedSim.ObjectId);
					Relationship relationship = Relationship.Get(OwnerDescription, StorySubject, true);
					relationship.LTR.UpdateLiking(kLTRChangeNegativeStory);
					AddPerformance(kPerformanceIncreaseNegativeStory);
				}
				else
				{
					string msg = Localization.LocalizeString("Gameplay/Careers/Journalism:ReportGood" + RandomUtil.GetInt(1, 3), new object[]
					{
						OwnerDescription,
						StorySubject
					});
					OwnerDescription.CreatedSim.ShowTNSIfSelectable(msg, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, OwnerDescription.CreatedSim.ObjectId);
					Relationship relationship = Relationship.Get(OwnerDescription, StorySubject, true);
					relationship.LTR.UpdateLiking(kLTRChangePositiveStory);
					AddPerformance(kPerformanceIncreasePositiveStory);
				}
				// The finished subject leaves both candidate pools and joins the completed list,
				// so they cannot be picked or interviewed again.
				SimsInterviewed.Remove(StorySubject);
				SimsTrashScoped.Remove(StorySubject);
                CompletedStorySubjects.Add(StorySubject);
				StorySubject = null;
				StoryCompletion = 0f;
				// Counts toward today's total for the performance metric.
				StoriesWrittenToday++;
				return true;
			}
			return false;
        }

        public override SimDescription GetCurrentReportSubject()
        {
            return StorySubject;
        }

        public override float GetCurrentReportCompletion()
        {
            return StoryCompletion;
        }

        /// <summary>
        /// The alarm is removed whenever the career is cleaned up.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            AlarmManager.Global.RemoveAlarm(mUpdateReportsandReviewsHandle);
            mUpdateReportsandReviewsHandle = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// Any existing entry for the venue, finished or not, blocks a new review until the daily
        /// callback expires it.
        /// </summary>
        public bool CanReviewRabbitHole(RabbitHole rabbitHole)
        {
            if (CanInterview())
            {
                foreach (ReviewedRabbitHole review in RabbitHolesReviewed)
                {
                    if (review.EventLocation == rabbitHole)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the level allows interviews and at least one recorded review is still below
        /// 100%.
        /// </summary>
        public bool CanWriteReview()
        {
            if (CanInterview())
            {
                foreach (ReviewedRabbitHole reviewedRabbitHole in RabbitHolesReviewed)
                {
                    if (reviewedRabbitHole.ReviewCompletion < 100f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only a finished review that was marked negative counts.
        /// </summary>
        public bool BadReviewWrittenOnRabbitHole(RabbitHole rabbitHole)
        {
            foreach (ReviewedRabbitHole review in RabbitHolesReviewed)
            {
                if (review.EventLocation == rabbitHole && review.IsReviewNegative && review.ReviewCompletion >= 100f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same progression as UpdateReport, but finished reviews stay in RabbitHolesReviewed until
        /// they expire. They also count in StoriesWrittenToday, so stories and reviews feed the
        /// same metric.
        /// </summary>
        public bool UpdateReview(ReviewedRabbitHole review)
        {
            review.ReviewCompletion += kCompletionRateReview;
            ProgressMeter.UpdateProgressMeter(OwnerDescription.CreatedSim, review.ReviewCompletion * 0.01f, ProgressMeter.GlowType.Strong);
            if (review.ReviewCompletion >= 100f)
            {
                if (review.IsReviewNegative)
                {
                    string msg = Localization.LocalizeString("Gameplay/Careers/Journalism:ReviewBad" + RandomUtil.GetInt(1, 3), new object[]
                    {
						OwnerDescription,
						review.EventLocation.CatalogName
                    });
                    OwnerDescription.CreatedSim.ShowTNSIfSelectable(msg, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, OwnerDescription.CreatedSim.ObjectId);
                    AddPerformance(kPerformanceIncreaseNegativeReview);
                }
                else
                {
                    string msg = Localization.LocalizeString("Gameplay/Careers/Journalism:ReviewGood" + RandomUtil.GetInt(1, 3), new object[]
                    {
						OwnerDescription,
						review.EventLocation.CatalogName
                    });
                    OwnerDescription.CreatedSim.ShowTNSIfSelectable(msg, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, OwnerDescription.CreatedSim.ObjectId);
                    AddPerformance(kPerformanceIncreasePositiveReview);
                }
                StoriesWrittenToday++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both concert types share one name, kNoShow maps to the restaurant name, and any other
        /// type gets a placeholder string.
        /// </summary>
        public string GetLocalizedEventName(ShowVenue.ShowTypes eventWatched)
        {
            switch (eventWatched)
            {
                case ShowVenue.ShowTypes.kConcert:
                case ShowVenue.ShowTypes.kPlayerConcert:
                    return Localization.LocalizeString("Gameplay/Careers/Journalism:EventConcert");
			    case ShowVenue.ShowTypes.kMovie:
                    return Localization.LocalizeString("Gameplay/Careers/Journalism:EventMovie");
			    case ShowVenue.ShowTypes.kPlay:
                    return Localization.LocalizeString("Gameplay/Careers/Journalism:EventPlay");
			    case ShowVenue.ShowTypes.kSymphony:
                    return Localization.LocalizeString("Gameplay/Careers/Journalism:EventSymphony");
			    case ShowVenue.ShowTypes.kStadiumGame:
				    return Localization.LocalizeString("Gameplay/Careers/Journalism:EventSportingEvent");
			    case ShowVenue.ShowTypes.kNoShow:
					return Localization.LocalizeString("Gameplay/Careers/Journalism:EventRestaurant");
			    default:
				    return "***";
			    }
        }

        /// <summary>
        /// Rebuilds the alarm: any existing alarm is removed, then a new one is added when the
        /// level can interview, so a level that still qualifies keeps a daily rollover.
        /// </summary>
        private void UpdateReportsAndReviewsAlarm()
        {
            if (mUpdateReportsandReviewsHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mUpdateReportsandReviewsHandle);
                mUpdateReportsandReviewsHandle = AlarmHandle.kInvalidHandle;
            }
            if (CanInterview())
            {
                mUpdateReportsandReviewsHandle = AlarmManager.Global.AddAlarmDay(CurLevel.FinishTime(), DaysOfTheWeek.All, ReportsAndReviewsCallback, "Journalism - Reports And Reviews Metric", AlarmType.AlwaysPersisted, OwnerDescription);
            }
        }

		/// <summary>
		/// Shifts the window one day toward the front, dropping the oldest count, then stores
		/// today's count at the end; e.g. [1,2,3,4,5,6,7] with 8 today becomes [2,3,4,5,6,7,8].
		/// </summary>
		private void ReportsAndReviewsCallback()
		{
			for (int i = 0; i < kWindowForRememberingStories - 1; i++)
			{
				mStoriesWrittenPastNDays[i] = mStoriesWrittenPastNDays[i + 1];
			}
			// With a window of 0 the loop does nothing and this guard skips the store, which would
			// otherwise use index -1.
			if (kWindowForRememberingStories >= 1)
			{
				mStoriesWrittenPastNDays[kWindowForRememberingStories - 1] = StoriesWrittenToday;
			}
			// Iterates over a copy so reviews can be removed from the real list during the loop.
			List<ReviewedRabbitHole> pastReviews = new List<ReviewedRabbitHole>(RabbitHolesReviewed);
			foreach (ReviewedRabbitHole review in pastReviews)
			{
				// A review is dropped once at least kWindowForRememberingReviews days have passed
				// since it was created, which lets the venue be reviewed again.
				if (SimClock.ElapsedTime(TimeUnit.Days, review.TimeOfEvent) >= kWindowForRememberingReviews)
				{
					RabbitHolesReviewed.Remove(review);
				}
			}
			StoriesWrittenToday = 0;
		}

		/// <summary>
		/// Recreates any list that is null, sets up the alarm if none is held, and leaves existing
		/// data alone; it is called from startup and rejoining.
		/// </summary>
		private void SetupReportsAndReviews()
		{
			if (SimsInterviewed == null)
			{
				SimsInterviewed = new List<SimDescription>();
			}
			if (SimsTrashScoped == null)
			{
				SimsTrashScoped = new List<SimDescription>();
			}
			if (CompletedStorySubjects == null)
			{
				CompletedStorySubjects = new List<SimDescription>();
			}
			// The alarm is only set up when none is held, so a repeated startup keeps the alarm
			// already held.
			if (mUpdateReportsandReviewsHandle == AlarmHandle.kInvalidHandle)
			{
				UpdateReportsAndReviewsAlarm();
			}
			if (RabbitHolesReviewed == null)
			{
				RabbitHolesReviewed = new List<ReviewedRabbitHole>();
			}
		}

        /// <summary>
        /// Handles only the reward named "UnlockImpressiveStory", which gives the owner a new
        /// conversation topic.
        /// </summary>
        protected override void GivePromotionRewardObjects(CareerLevel newLevel)
        {
            if (newLevel.PromotionRewardData == "UnlockImpressiveStory")
            {
                ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Career Journalism");
            }
        }

        /// <summary>
        /// Reports success without writing any career data.
        /// </summary>
        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            return true;
        }

        /// <summary>
        /// Reports success without reading any career data.
        /// </summary>
        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            return true;
        }
    }
}
