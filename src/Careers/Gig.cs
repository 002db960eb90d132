/*
 * Defines a gig, a scheduled job for a performance career at a lot, built from a JobCreationSpec
 * plus a desired audience size. The constructor copies the spec's task ids and sets two alarms.
 * One fires a tunable number of hours before the start to set up show floors and crowd objects and
 * route NPC audience members to the lot. The other is a timeout at start plus hours available.
 * Three public alarm handles are cleared by their own handlers, and ShutDown removes any that are
 * still valid. SteadyGig is a persistable record describing a recurring gig slot.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// Implements IAlarmOwner because the instance passes itself as owner when adding its
    /// PullAudience alarm.
    /// </summary>
    public class Gig : Job, Sims3.Gameplay.Utilities.IAlarmOwner
    {
        public delegate void GigTimeoutDelegate();

        /// <summary>
        /// Lead time for the audience alarm: with the default 1 and a start 10 hours away,
        /// PrepareVenueForShow fires in 9 hours.
        /// </summary>
        [Sims3.SimIFace.Tunable]
        public static float kHoursBeforeGigToPullAudience = 1f;

        /// <summary>
        /// Applied to cash only, in ModifyXPAndCash: a reward of 200 becomes 300.
        /// </summary>
        [Sims3.SimIFace.Tunable]
        private static float kSteadyGigRewardMultiplier = 1.5f;

        public Sims3.Gameplay.Utilities.DateAndTime StartTime
        {
            get
            {
                return Specification.mStartTime;
            }
        }
        public Sims3.Gameplay.Utilities.DateAndTime EndTime
        {
            get
            {
                return this.mEndTime;
            }
        }
        public string VenueName
        {
            get
            {
                return Specification.mLot.Name;
            }
        }
        public int DesiredAudienceSize
        {
            get
            {
                return this.mDesiredAudienceSize;
            }
        }
        /// <summary>
        /// Returns false only when an owner sim exists and is either selectable or a passport sim;
        /// a null owner counts as an NPC gig.
        /// </summary>
        public bool IsNPCGig
        {
            get
            {
                if (this.Occupation.OwnerSim != null)
                {
                    if (this.Occupation.OwnerSim.IsSelectable || Passport.Passport.IsPassportSim(this.Occupation.OwnerSim))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// These handles start invalid so that ShutDown skips removal for any alarm that was never
        /// set or has already fired.
        /// </summary>
        public Sims3.Gameplay.Utilities.AlarmHandle mPhoneCallAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
        public Sims3.Gameplay.Utilities.AlarmHandle mReminderAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
        public Sims3.Gameplay.Utilities.AlarmHandle mLateAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Invoked with no arguments by TimeoutOccurred when set.
        /// </summary>
        public Gig.GigTimeoutDelegate OnGigTimeoutDelegate;
        /// <summary>
        /// Called by OnCompletion with the owner's created sim and 0, after the base completion
        /// logic has run.
        /// </summary>
        public Callback CallbackOnCompletion;
        private int mDesiredAudienceSize;
        /// <summary>
        /// Number of audience routing failures for this gig. It is never reset, and it is compared
        /// against half the desired audience size.
        /// </summary>
        private int mAudienceFailures;        
        /// <summary>
        /// Set once in the constructor to start time plus hours available.
        /// </summary>
        private Sims3.Gameplay.Utilities.DateAndTime mEndTime;
        public Gig()
        {
        }
        public Gig(JobCreationSpec spec, int audienceSize)
            : base(spec)
        {
            // Entries equal to TaskId.None are skipped. mPendingTasks is built as a separate list,
            // so removing pending tasks leaves mTasks intact. OnJobTimeout relies on this when it
            // compares the two counts.
            mTasks = new List<TaskId>();

            foreach (TaskCreationStaticData taskData in spec.JobStaticData.Tasks)
            {
                if (taskData.Id != TaskId.None)
                {
                    mTasks.Add(taskData.Id);
                }
            }
            
            mPendingTasks = new List<TaskId>(mTasks);
            this.mDesiredAudienceSize = audienceSize;
            this.mAudienceFailures = 0;

            // Delay equals hours until start minus the lead time. For example, a start 6 hours
            // away with a lead of 1 gives an alarm 5 hours from now.
            AlarmManager.Global.AddAlarm(
                SimClock.HoursUntil(Specification.mStartTime) - kHoursBeforeGigToPullAudience,
                TimeUnit.Hours,
                new AlarmTimerCallback(this.PrepareVenueForShow),
                "PullAudience",
                AlarmType.AlwaysPersisted,
                this);

            // The timeout lands at the end of the gig window: a start 6 hours away with 4 hours
            // available gives 10 hours.
            SetTimeoutAlarm(SimClock.HoursUntil(Specification.mStartTime) + Specification.mHoursAvailable);

            // Computed in ticks so the end time matches the timeout alarm set just above.
            this.mEndTime = new DateAndTime(Specification.mStartTime.Ticks + SimClock.ConvertToTicks(Specification.mHoursAvailable, TimeUnit.Hours));
        }

        /// <summary>
        /// Gig tasks need no per-task setup, so every task is accepted as-is.
        /// </summary>
        protected override bool SetupTask(TaskId taskId)
        {
            return true;
        }

        override public void StartDayAtWork()
        {
            // this is a hack.  we get called in the constructor for a "Start job now" scenario, when actually
            // the gig won't happen until a day later.  Since SetTimeOutAlarm is continuing to be called today-ys
            // implementation, we've got to check if this gig is actually happening today.
            if (!SimClock.IsSameDay(SimClock.CurrentTime(), this.StartTime))
            {
                return;
            }
            base.StartDayAtWork();
        }
        /// <summary>
        /// Only gigs with a random customer get their map tag enabled here; other gigs keep their
        /// current tag state.
        /// </summary>
        public override void MakeMapTagForRandomJobVisible()
        {
            if (this.Specification.mCustomerType == JobCustomerType.Random)
            {
                base.MapTagEnabled = true;
            }
        }
        protected override void CleanupTask(TaskId taskId)
        {
        }

        /// <summary>
        /// Base completion runs first, then the optional callback.
        /// </summary>
        protected override void OnCompletion()
        {
            base.OnCompletion();
            if (this.CallbackOnCompletion != null)
            {
                this.CallbackOnCompletion(Occupation.OwnerDescription.CreatedSim, 0);
            }
        }

        /// <summary>
        /// XP is left untouched. Cash is scaled when the owning performance career has a steady gig
        /// today, and the result is truncated: 101 becomes 151, not 151.5.
        /// </summary>
        protected override void ModifyXPAndCash(ref float xp, ref int cash)
        {
            if ((Occupation as PerformanceCareer).TryToGetTodaysSteadyGig() != null)
            {
                cash = (int)(cash * kSteadyGigRewardMultiplier);
            }
        }

        /// <summary>
        /// The enabled flag makes this run its refresh only once per gig. The job tracker UI is
        /// updated even when there is no map tag manager.
        /// </summary>
        public void ShowMapTagNow()
        {
            if (!bMapTagEnabled)
            {
                bMapTagEnabled = true;
                MapTags.MapTagManager tagManager = Actor.MapTagManager;
                if (tagManager != null)
                {
                    tagManager.RefreshActiveCareerMapTags();
                }
                Actor.CareerManager.UpdateJobTrackerUI();
            }
        }

        /// <summary>
        /// The posture defaults to standing and switches to sitting only for performance artist or
        /// magician careers. Every show floor is reset and then set up with locations for that
        /// posture, crowd objects are created to match, and enough NPCs are requested to fill the
        /// gap. For example, a desired size of 12 with 5 sims already on the lot routes 7.
        /// </summary>
        private void PrepareVenueForShow()
        {
            PerformanceCareer.PerformanceAudiencePosture posture = PerformanceCareer.PerformanceAudiencePosture.Standing;
            if (Specification.mOccupation is SingerCareer)
            {
                posture = PerformanceCareer.PerformanceAudiencePosture.Standing;
            }
            else if ((Specification.mOccupation is PerformanceArtistCareer) || (Specification.mOccupation is MagicianCareer))
            {
                posture = PerformanceCareer.PerformanceAudiencePosture.Sitting;
            }
            
            foreach (IShowFloor floor in Lot.GetObjects<IShowFloor>())
            {
                floor.ResetShowFloor();
                if (posture == PerformanceCareer.PerformanceAudiencePosture.Standing)
                {
                    floor.SetupShowFloorWithStandingLocations();
                }
                else if (posture == PerformanceCareer.PerformanceAudiencePosture.Sitting)
                {
                    floor.SetupShowFloorWithSittingLocations();
                }
            }

            foreach (ICrowdMonster monster in Lot.GetObjects<ICrowdMonster>())
            {
                if (posture == PerformanceCareer.PerformanceAudiencePosture.Standing)
                {
                    monster.CreateStandingCrowdMonster();
                }
                else if (posture == PerformanceCareer.PerformanceAudiencePosture.Sitting)
                {
                    monster.CreateSittingCrowdMonster();
                }
            }

            // The count requested can be zero or negative when the lot already holds at least the
            // desired number of sims.
            Lot.RouteRandomNPCSimsHere(mDesiredAudienceSize - Lot.GetSimsCount(), new Lot.RouteRandomNPCSimsToLotTest(this.BringRandomSimTest), new Callback(this.OnAudienceRouteFail));
        }

        /// <summary>
        /// Accepts only NPCs who are older than child, not already on the lot, not at work, and not
        /// visible on screen unless map view is on. An accepted sim is greeted on the lot before
        /// returning true, which is why OnAudienceRouteFail removes that greeting.
        /// </summary>
        private bool BringRandomSimTest(Sim sim, Lot lot)
        {
            if (!sim.IsNPC)
            {
                return false;
            }
            if (sim.LotCurrent == lot)
            {
                return false;
            }
            if (sim.SimDescription.ChildOrBelow)
            {
                return false;
            }

            if (!CameraController.IsMapViewModeEnabled() && World.IsObjectOnScreen(sim.ObjectId))
            {
                return false;
            }
            if (sim.IsAtWork)
            {
                return false;
            }

            sim.GreetSimOnLot(lot);
            return true;
        }
        /// <summary>
        /// Undoes the greeting made in BringRandomSimTest and counts the failure. With a desired
        /// size of 10, the notification first shows on the 6th failure and again on every failure
        /// after that, since the counter is never reset.
        /// </summary>
        private void OnAudienceRouteFail(Sim actor, float x)
        {
            actor.RemoveSimGreetedOnLot(Lot);

            mAudienceFailures++;
            if (Occupation.OwnerSim != null && mAudienceFailures > mDesiredAudienceSize * 0.5f && Occupation != null && Occupation.OwnerSim != null)
            {
                string msg = Localization.LocalizeString(Occupation.OwnerSim.IsFemale, "Gameplay/PerformanceCareers:AudienceFailure", new object[0]);
                Occupation.OwnerSim.ShowTNSIfSelectable(msg, StyledNotification.NotificationStyle.kGameMessagePositive);                
            }
        }
        /// <summary>
        /// The pending and total task counts are equal when no task was ever removed from the
        /// pending list, meaning the gig was never worked.
        /// </summary>
        protected override void OnJobTimeout()
        {
            PerformanceCareer performanceOccupation = Occupation as PerformanceCareer;
            if (PendingTasks == null || Tasks == null || PendingTasks.Count == Tasks.Count)
            {
                // missed gig event goes off if I missed it completely, and the
                // gig is not in progress (aka I didn't take a Steady Gig and canceled it)
                if (performanceOccupation == null || !performanceOccupation.IsPerformingAShow)
                {
                    EventTracker.SendEvent(new OccupationJobEvent(EventTypeId.kOccupationJobMissed, this));

                    if (Passport.Passport.IsPassportSim(Occupation.OwnerSim))
                    {
                        Passport.Passport.SendHostedSimHome_GenericFailure();
                    }

                }
            }

            // The timeout delegate runs whether or not the gig was missed.
            TimeoutOccurred();

            // Cleanup is skipped while a show is running, so an in-progress performance is not
            // torn down by the timeout.
            if (performanceOccupation == null || !performanceOccupation.IsPerformingAShow)
            {
                Cleanup();
            }

            // The timeout alarm has already fired, so its handle is marked invalid rather than
            // removed.
            mTimeoutAlarmHandle = AlarmHandle.kInvalidHandle;
        }
        protected override void TimeoutOccurred()
        {
            if (OnGigTimeoutDelegate != null)
            {
                OnGigTimeoutDelegate();
            }
        }

        /// <summary>
        /// Each still-valid alarm is removed and its handle reset before the gig is unscheduled
        /// from its lot and the base shutdown runs.
        /// </summary>
        protected override void ShutDown()
        {
	        if( mPhoneCallAlarm != AlarmHandle.kInvalidHandle )
	        {
		        AlarmManager.Global.RemoveAlarm(mPhoneCallAlarm);
		        mPhoneCallAlarm = AlarmHandle.kInvalidHandle;
	        }
            if (mReminderAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mReminderAlarm);
                mReminderAlarm = AlarmHandle.kInvalidHandle;
            }
            if (mLateAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mLateAlarm);
                mLateAlarm = AlarmHandle.kInvalidHandle;
            }

            Specification.mLot.UnscheduleGig(this);
	        base.ShutDown();
        }

        public void ShowGigNotificationTns()
        {
            // Clearing the handle first keeps ShutDown from trying to remove this alarm again.
            mPhoneCallAlarm = AlarmHandle.kInvalidHandle;

            PerformanceCareer performanceOccupation = Occupation as PerformanceCareer;
            // The job location and map tag are updated even when no message ends up being shown.
            performanceOccupation.SetCurrentJobLocation(Lot);
            ShowMapTagNow();

            string msg = null;
            Sim notifySim = null;
            if (performanceOccupation.OwnerSim != null)
            {
                // Random-customer gigs use the Notify strings and other gigs use the Announcement
                // strings. Home gigs name a random adult of the household, while venue gigs name
                // the lot proprietor and add the venue name, address and start hour.
                if (this.Specification.mCustomerType == JobCustomerType.Random)
                {
                    if (this.Id == JobId.GigHome)
                    {
                        msg = Localization.LocalizeString(performanceOccupation.OwnerSim.IsFemale, "Gameplay/PerformanceCareers/" + performanceOccupation.LocalizationName + ":HomeGigNotify", new object[]{performanceOccupation.StageName});
                        notifySim = PerformanceCareer.GetRandomAdultFromHousehold(Lot);
                    }
                    else
                    {
                        msg = Localization.LocalizeString(performanceOccupation.OwnerSim.IsFemale, "Gameplay/PerformanceCareers/" + performanceOccupation.LocalizationName + ":VenueGigNotify", new object[]{performanceOccupation.StageName, VenueName, Lot.Address, StartTime.Hour});
                        notifySim = PerformanceCareer.GetProprietorFromLot(Lot);
                    }
                }
                else
                {
                    if (this.Id == JobId.GigHome)
                    {
                        msg = Localization.LocalizeString(performanceOccupation.OwnerSim.IsFemale, "Gameplay/PerformanceCareers/" + performanceOccupation.LocalizationName + ":HomeGigAnnouncement", new object[]{performanceOccupation.StageName});
                        notifySim = PerformanceCareer.GetRandomAdultFromHousehold(Lot);
                    }
                    else
                    {
                        msg = Localization.LocalizeString(performanceOccupation.OwnerSim.IsFemale, "Gameplay/PerformanceCareers/" + performanceOccupation.LocalizationName + ":VenueGigAnnouncement", new object[]{performanceOccupation.StageName, VenueName, Lot.Address, StartTime.Hour});
                        notifySim = PerformanceCareer.GetProprietorFromLot(Lot);
                    }
                }
            }

            // With a notifying sim the message is shown in phone style tied to that sim. Without
            // one, the message falls back to a plain negative message.
            if (msg != null)
            {
                if (notifySim != null)
                {
                    performanceOccupation.OwnerSim.ShowTNSIfSelectable(msg, StyledNotification.NotificationStyle.kSimPhoneNoResponse, notifySim.ObjectId);
                }
                else
                {
                    performanceOccupation.OwnerSim.ShowTNSIfSelectable(msg, StyledNotification.NotificationStyle.kGameMessageNegative);
                }
            }
        }
        /// <summary>
        /// The reminder is shown only when the owner is on a different lot than the gig's.
        /// </summary>
        public void ShowGigReminderTns()
        {
            mReminderAlarm = AlarmHandle.kInvalidHandle;

            PerformanceCareer performanceOccupation = Occupation as PerformanceCareer;
            if (performanceOccupation.OwnerSim != null)
            {
                if (performanceOccupation.OwnerSim.LotCurrent.LotId != Lot.LotId)
                {
                    string msg = Localization.LocalizeString(Occupation.OwnerSim.IsFemale, "Gameplay/PerformanceCareers/" + performanceOccupation.LocalizationName + ":GigReminder", new object[]{performanceOccupation.StageName, VenueName, Lot.Address});
                    Occupation.OwnerSim.ShowTNSIfSelectable(msg, StyledNotification.NotificationStyle.kGameMessageNegative);
                }
            }
        }
        /// <summary>
        /// The late message is shown only if the owner is away from the gig lot, but every
        /// turntable on the lot cancels its show interactions regardless.
        /// </summary>
        public void ShowGigLateTns()
        {
            mLateAlarm = AlarmHandle.kInvalidHandle;

            PerformanceCareer performanceOccupation = Occupation as PerformanceCareer;
            if (performanceOccupation.OwnerSim != null)
            {
                if (performanceOccupation.OwnerSim.LotCurrent.LotId != Lot.LotId)
                {
                    string msg = Localization.LocalizeString(Occupation.OwnerSim.IsFemale, "Gameplay/PerformanceCareers:GigLate", new object[]{performanceOccupation.StageName, VenueName});
                    performanceOccupation.OwnerSim.ShowTNSIfSelectable(msg, StyledNotification.NotificationStyle.kGameMessagePositive);
                }
            }

            IDjTurntable[] turntables = Sims3.Gameplay.Queries.GetObjects<IDjTurntable>(Lot);
            foreach (IDjTurntable turntable in turntables)
            {
                turntable.CancelShowInteractions();
            }
        }
    }

    /// <summary>
    /// A persistable description of a recurring gig: job type, weekday, start hour, duration, venue
    /// lot, missed count and proprietor id.
    /// </summary>
    [Persistable]
    public class SteadyGig
    {        
        public JobId   Type;
        public DaysOfTheWeek Day;
        public float   StartHour;
        public int     Duration;
        public Lot     Venue;
        public int     TimesMissed;
        public ulong   ProprietorId;

        /// <summary>
        /// Returns the venue lot's address, not a separate name.
        /// </summary>
        public string VenueName
        {
            get
            {
                return Venue.Address;
            }
        }
        /// <summary>
        /// A new steady gig starts with no misses.
        /// </summary>
        public SteadyGig()
        {
            TimesMissed = 0;
        }
    }
}
