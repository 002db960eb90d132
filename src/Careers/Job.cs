/*
 * Defines the abstract base for one job of an Occupation: a set of tasks on a lot or rabbit hole,
 * plus the notifications, map tag, timeout alarm, music, story-progression protection and spawned
 * objects that go with it. The spec constructor stores the JobCreationSpec, and SetupTasks asks
 * the subclass's SetupTask for each tuned task, filling mTasks and copying them into
 * mPendingTasks. Turning MapTagEnabled on for the first time shows the new-job notification or
 * auto-pushes the go-to-job interaction. Each OnTaskComplete removes one pending entry; when none
 * are left, OnCompletion pays the owner and calls ShutDown. A timeout, LeaveJob or a disposed
 * rabbit hole instead goes through Cleanup, which calls ShutDown, cleans up pending tasks and
 * destroys created objects; PersistPostLoad rebuilds transient state after a load.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Vehicles;
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using System.Collections.Generic;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// Persisted with its tasks, pending tasks, timeout alarm handle and strikes; subclasses supply
    /// how each TaskId is set up and torn down.
    /// </summary>
    [Persistable]
    public abstract class Job : IPersistPostLoad
    {
        #region Constances
        /// <summary>
        /// Prefix joined with the job's introduction keys to form full localization keys in
        /// DisplayIntroductoryTns.
        /// </summary>
        private static readonly string kJobsAndTasksLocKeyBase = "Gameplay/Excel/JobsAndTasks/Jobs:";
        #endregion

        #region Variables
        // Runtime
        private AccessControlRecord mAccessControlRecordDisableAutonomous;
        /// <summary>
        /// Created together with mAccessControlRecordDisableAutonomous on the first managed object,
        /// and shared by every object in mCreatedObjects so all of them can be released at once.
        /// </summary>
        private AccessControlRecord mAccessControlRecordEnableForWorker;
        /// <summary>
        /// Handle from Audio.StartSound; 0 means no job music is playing, which StartMusic,
        /// StopMusic and PersistPostLoad all test.
        /// </summary>
        private uint mMusicHandle;
        /// <summary>
        /// Ids of SimDescriptions given the FullFromOccupationJob protection, kept so each flag can
        /// be removed later; set to null once the protection is removed.
        /// </summary>
        protected List<ulong> mProtectedSimDescriptionIds = null;
        /// <summary>
        /// Listener on the rabbit hole's disposal; RabbitHoleDisposedDelegate clears it so ShutDown
        /// does not try to remove it a second time.
        /// </summary>
        private EventListener mRabbitHoleDisposed;
        /// <summary>
        /// Backing value of MapTagEnabled; RemoveMapTag writes it directly, which skips the
        /// setter's UI refresh and notification logic.
        /// </summary>
        internal bool bMapTagEnabled;
        /// <summary>
        /// Set on the first false-to-true change of MapTagEnabled, so the job-available
        /// notification is offered only once per job.
        /// </summary>
        internal bool bMapTagFirstEnabled;

        [Persistable(false)]
        protected StyledNotification mNewJobNotification;
        /// <summary>
        /// Pending listener that waits for the owner to reach the job lot before showing the
        /// introduction notification.
        /// </summary>
        private EventListener mSimEnteredSpecificLotListener;

        [TunableComment("When a Sim is on a Job but no one is home, do strikes still count against them?")]
        [Tunable]
        public static bool kStrikesCountWithoutWitnesses = false;
        [TunableComment("When a Sim is on a Job, every this many strikes they will get a warning from a responsible Sim on the client's Lot.")]
        [Tunable]
        public static int kNumberOfStrikesBeforeAngryResponse = 1;
        [TunableComment("When a Sim is on a Job, after this many strikes they will be fired.")]
        [Tunable]
        public static int kNumberOfStrikesBeforeSimIsFired = 2;
        #endregion

        #region Persist Variables
        /// <summary>
        /// Source of the job's lot, id, occupation, destination type, rabbit hole, customer type,
        /// timing and static data; every property below reads from it.
        /// </summary>
        internal readonly JobCreationSpec Specification;
        /// <summary>
        /// Every task set up for the job, in creation order; the same TaskId can appear more than
        /// once when tuning asks for several copies.
        /// </summary>
        protected List<TaskId> mTasks;
        /// <summary>
        /// Tasks not yet completed; the job is complete when this list exists and is empty.
        /// </summary>
        protected List<TaskId> mPendingTasks;
        /// <summary>
        /// kInvalidHandle when no timeout alarm is active.
        /// </summary>
        protected AlarmHandle mTimeoutAlarmHandle;
        /// <summary>
        /// Objects spawned for this job; null whenever it would be empty, so the access records are
        /// rebuilt on the next add.
        /// </summary>
        protected List<IGameObject> mCreatedObjects = null;

        /// <summary>
        /// Recorded strikes; PersistPostLoad drops any whose static data can no longer be found.
        /// </summary>
        public List<Strike> Strikes;

        /// <summary>
        /// Records one strike against the worker: the interaction that caused it and the event type
        /// used to look up its static data.
        /// </summary>
        [Persistable]
        public class Strike
        {
            public ulong InteractionInstanceId;

            private EventTypeId mEventTypeId;
            /// <summary>
            /// Setting the event type clears the cached static data so the getter fetches data for
            /// the new id.
            /// </summary>
            public EventTypeId EventTypeId
            {
                get
                {
                    return this.mEventTypeId;
                }
                set
                {
                    this.mCachedData = null;
                    this.mEventTypeId = value;
                }
            }
            [Persistable(false)]
            private InappropriateActionStaticData mCachedData;
            /// <summary>
            /// Lazily resolves and caches the static data for EventTypeId; returns null when the
            /// lookup finds nothing, which PersistPostLoad uses to discard the strike.
            /// </summary>
            public InappropriateActionStaticData InappropriateActionStaticData
            {
                get
                {
                    if (this.mCachedData == null)  // This is null when loading game since it's transient
                    {
                        this.mCachedData = Occupation.GetInappropriateActionStaticData(this.EventTypeId);
                    }
                    return this.mCachedData;
                }
            }
            private Strike()  // For persistence
            {
            }
            /// <summary>
            /// The event type is assigned through the property before the cache is stored, because
            /// the setter clears mCachedData and would otherwise discard the data just passed in.
            /// </summary>
            public Strike(ulong interactionInstanceId, InappropriateActionStaticData data)
            {
                this.InteractionInstanceId = interactionInstanceId;
                this.EventTypeId = data.EventTypeId;
                this.mCachedData = data;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The owner's instantiated Sim, or null when the owner description is invalid or no Sim is
        /// in the world.
        /// </summary>
        protected Sim Actor
        {
            get
            {
                SimDescription actorDesc = this.Occupation.OwnerDescription;
                if (actorDesc != null && actorDesc.IsValidDescription)
                {
                    return actorDesc.CreatedSim;
                }
                return null;
            }
        }

        /// <summary>
        /// Looks up this job's tuning by casting the JobId to uint as the key into the occupation's
        /// JobStaticDataMap; null when the occupation has no static data or no entry for this job.
        /// </summary>
        protected TaskCreationStaticData[] StaticTasks
        {
            get
            {
                OccupationStaticData occupationData = this.Occupation.GetOccupationStaticData();
                JobStaticData data;
                if ((occupationData != null) && (occupationData.JobStaticDataMap.TryGetValue((uint)this.Id, out data)))
                {
                    return data.Tasks;
                }


                return null;
            }
        }

        internal Lot Lot
        {
            get
            {
                return Specification.mLot;
            }
        }
        public JobId Id
        {
            get
            {
                return Specification.mJobId;
            }
        }
        public Occupation Occupation
        {
            get
            {
                return Specification.mOccupation;
            }
        }
        internal JobDestinaitonType JobDestinationType
        {
            get
            {
                return Specification.mJobDestinationType;
            }
        }
        internal Abstracts.RabbitHole RabbitHole
        {
            get
            {
                return Specification.mRabbitHole;
            }
        }
        public List<TaskId> Tasks
        {
            get
            {
                return this.mTasks;
            }
        }
        public List<TaskId> PendingTasks
        {
            get
            {
                return this.mPendingTasks;
            }
        }
        public virtual string JobTitle
        {
            get
            {
                return Specification.JobStaticData.LocalizedJobTitle;
            }
        }
        public virtual string JobInteractionName
        {
            get
            {
                return Specification.JobStaticData.LocalizedJobInteraction;
            }
        }
        public virtual TNSNames JobCompletionTNS
        {
            get
            {
                return Specification.JobStaticData.JobCompletionTNSID;
            }
        }
        public virtual bool UseSecondayMapTagColor
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Setter acts only on a real change: it refreshes the actor's active-career map tags and
        /// job tracker UI, then on the first switch to true shows the job-available notification or
        /// auto-pushes the job.
        /// </summary>
        internal virtual bool MapTagEnabled
        {
            get
            {
                return this.bMapTagEnabled;
            }

            set
            {
                if (this.MapTagEnabled != value)
                {
                    this.bMapTagEnabled = value;

                    if (this.Actor != null)
                    {
                        MapTagManager mapTagManager = this.Actor.MapTagManager;

                        if (mapTagManager != null)
                            mapTagManager.RefreshActiveCareerMapTags();

                        this.Actor.CareerManager.UpdateJobTrackerUI();
                    }

                    // If This is the first time 'on' then present the info dialog.
                    if (!this.bMapTagFirstEnabled && MapTagEnabled)
                    {
                        this.bMapTagFirstEnabled = true;
                        this.ShowJobAvailableTns();
                    }
                }
            }

        }
        /// <summary>
        /// True once SetupTasks or AddTask has added at least one task.
        /// </summary>
        public bool HasBeenSetup
        {
            get
            {
                return this.mTasks != null && this.mTasks.Count > 0;
            }
        }
        /// <summary>
        /// Subclasses return false to stop ShowJobAvailableTns from auto-pushing the go-to-job
        /// interaction.
        /// </summary>
        protected virtual bool CanBeAutoPushed
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns whether the task could be set up; only successful tasks are added in SetupTasks.
        /// </summary>
        protected abstract bool SetupTask(TaskId taskId);
        protected abstract void CleanupTask(TaskId taskId);

        /// <summary>
        /// Leaves every field at its default, including a null Specification and a null
        /// mProtectedSimDescriptionIds, so all state comes from the persisted values and
        /// PersistPostLoad.
        /// </summary>
        public Job()
        {

        }

        /// <summary>
        /// Task lists stay null until SetupTasks runs; the protection id list is created here
        /// because AddToProtectedSimDescriptionList expects it to exist.
        /// </summary>
        public Job(JobCreationSpec spec)
        {
            this.Specification = spec;

            this.mTasks = null;
            this.mPendingTasks = null;
            this.bMapTagEnabled = false;
            this.bMapTagFirstEnabled = false;
            this.mCreatedObjects = null;
            this.mTimeoutAlarmHandle = AlarmHandle.kInvalidHandle;
            mProtectedSimDescriptionIds = new List<ulong>();
            SetRabbitHoleDisposedEventListener();
        }

        /// <summary>
        /// Removes any remaining protection flags when the object is collected; the method does
        /// nothing if ShutDown already ran it.
        /// </summary>
        ~Job()
        {
            RemoveStoryLineProgressionProtection();
        }

        /// <summary>
        /// Shows the new-job notification only for a selectable Sim with the map tag on; the button
        /// text differs for Gig jobs, and pressing the button calls PushPerformJob.
        /// </summary>
        private void DoShowJobAvailableTNS()
        {
            Occupation occupation = this.Occupation;
            Sim actor = occupation.OwnerDescription.CreatedSim;

            // show 'go to job location' as tns button tv only if it's the first task and player hasn't done or isn't doing it yet.
            if (actor != null && actor.IsSelectable && this.MapTagEnabled)
            {
                string jobButtonString;
                if (this is Gig)
                {
                    jobButtonString = Localization.LocalizeString("Gameplay/Excel/JobsAndTasks/Jobs:GoToJobLocationTnsButtonText", new object[0]);
                }
                else
                {
                    jobButtonString = Localization.LocalizeString("Gameplay/Excel/JobsAndTasks/Jobs:PerformJobTnsButtonText", new object[0]);
                }

                this.mNewJobNotification = actor.ShowTNSIfSelectable(TNSNames.NewActiveCareerJob,
                    null,
                    actor,
                    new StyledNotification.ButtonPressed(this.PushPerformJob),
                    actor.IsFemale,
                    actor.IsFemale,
                    new object[]
                    {
                        actor,
                        occupation.CareerName,
                        this.JobTitle,
                        jobButtonString
                    });

                // Subscribes so mNewJobNotification is cleared however the notification closes.
                this.mNewJobNotification.Closed += this.OnNewJobNotificationClosed;
            }
        }

        /// <summary>
        /// Decides between auto-pushing the job, showing the notification, or doing nothing.
        /// Auto-push takes priority and skips the notification; for example, with IfOnlyOne tuning
        /// and two active jobs, no notification is shown unless auto-push applies.
        /// </summary>
        private void ShowJobAvailableTns()
        {
            ActiveCareer.ActiveCareer activeCareer = this.Occupation as ActiveCareer.ActiveCareer;
            if (activeCareer == null)
            {
                // Most careers do not include #multitasking.  Only handle the case of 1 active job.
                if (this.Occupation.NumActiveJobs == 1)
                {
                    this.DoShowJobAvailableTNS();
                }
                return;
            }

            ActiveCareerLevelStaticData levelStaticData = activeCareer.GetCurrentLevelStaticDataForActiveCareer();

            // Without level tuning there is no notification behaviour to read, so nothing is shown
            // or pushed.
            if (levelStaticData == null)
            {
                return;
            }

            bool newJobTns = false;
            switch (levelStaticData.NewJobTnsBehavior)
            {
                case JobNotificationType.None:
                    newJobTns = false;
                    break;

                case JobNotificationType.IfOnlyOne:
                    newJobTns = activeCareer.NumActiveJobs == 1;
                    break;

                case JobNotificationType.Always:
                    newJobTns = true;
                    break;
            }

            if (activeCareer.AutoPushPerformJobOnAcquire || activeCareer.AutoPushPerformJob)
            {
                if (this.CanBeAutoPushed)
                {
                    this.PushPerformJob();
                    activeCareer.AutoPushPerformJobOnAcquire = false;  // LuaScript determines whether this can be set to false.
                    return;
                }
            }

            if (newJobTns)
            {
                this.DoShowJobAvailableTNS();
            }
        }

        /// <summary>
        /// Clears queued interactions that would send the Sim to carpool, school, regular work, a
        /// pro sports game or an occupation job location, then queues the occupation's go-to-job
        /// interaction unless an identical one is already queued.
        /// </summary>
        protected virtual void PushPerformJob()
        {
            Sim actor = this.Occupation.OwnerDescription.CreatedSim;
            if (actor != null)
            {
                actor.InteractionQueue.CancelAllInteractionsByType(CarpoolManager.GetInCarpool.Singleton);
                actor.InteractionQueue.CancelAllInteractionsByType(GoToSchoolInRabbitHole.Singleton);
                actor.InteractionQueue.CancelAllInteractionsByType(WorkInRabbitHole.Singleton);
                actor.InteractionQueue.CancelAllInteractionsByType(ProSports.PlayGame.Singleton);
                actor.InteractionQueue.CancelAllInteractionsByType(GoToOccupationJobLocation.Singleton);

                InteractionInstance interaction = this.Occupation.CreateGoToActiveCareerJobInteraction(this);
                actor.InteractionQueue.AddAfterCheckingForDuplicates(interaction);
            }
        }
        public void CloseNewJobNotification()
        {
            if (this.mNewJobNotification != null)
            {
                this.mNewJobNotification.CloseNow();
            }
        }

        public void OnNewJobNotificationClosed()
        {
            this.mNewJobNotification = null;
        }

        /// <summary>
        /// Fired by the timeout alarm. If the owner is still on the job lot, the alarm is rearmed
        /// for ActiveCareer.kTemporaryTimeoutIncreaseForJob hours instead of ending the job.
        /// </summary>
        protected virtual void OnJobTimeout()
        {
            Sim actor = this.Actor;
            if (actor != null && actor.LotCurrent == this.Lot)
            {
                // sim is at lot, keep alarm going.
                this.SetTimeoutAlarm(ActiveCareer.ActiveCareer.kTemporaryTimeoutIncreaseForJob);
            }
            else
            {
                // Counts as missed only when no task was completed: 3 tasks with 3 pending sends
                // kOccupationJobMissed, while 3 tasks with 1 pending times out without it; null
                // lists also count as missed.
                if (this.PendingTasks == null || this.Tasks == null || this.PendingTasks.Count == this.Tasks.Count)
                {
                    EventTracker.SendEvent(new OccupationJobEvent(EventTypeId.kOccupationJobMissed, this));
                }
                this.TimeoutOccurred();
                this.Cleanup();
                this.mTimeoutAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Safe to call repeatedly; the handle is reset so later calls and SetTimeoutAlarm see no
        /// active alarm.
        /// </summary>
        private void RemoveTimeoutAlarm()
        {
            if (this.mTimeoutAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(this.mTimeoutAlarmHandle);
                this.mTimeoutAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Zero or negative hours add no alarm. This does not remove an existing alarm, so callers
        /// that may already have one go through RestartTimer. The alarm is AlwaysPersisted, so it
        /// survives saving and loading.
        /// </summary>
        protected void SetTimeoutAlarm(float hours)
        {
            if (hours > 0.0f)
            {
                this.mTimeoutAlarmHandle = AlarmManager.Global.AddAlarm(hours, TimeUnit.Hours, this.OnJobTimeout, "Active Career: Job timeout", AlarmType.AlwaysPersisted, this.Occupation.OwnerDescription);
            }
        }

        /// <summary>
        /// Watches for disposal of this job's rabbit hole only, passing it as the event target;
        /// jobs without a rabbit hole register nothing.
        /// </summary>
        private void SetRabbitHoleDisposedEventListener()
        {
            if (this.RabbitHole != null)
            {
                this.mRabbitHoleDisposed = EventTracker.AddListener(EventTypeId.kEventObjectDisposed, new ProcessEventDelegate(this.RabbitHoleDisposedDelegate), null, this.RabbitHole);
            }
        }

        /// <summary>
        /// A non-positive value leaves the current alarm untouched rather than cancelling it.
        /// </summary>
        public void RestartTimer(float hours)
        {
            if (hours > 0.0f)
            {
                this.RemoveTimeoutAlarm();
                this.SetTimeoutAlarm(hours);
            }
        }

        /// <summary>
        /// Returns the map tag manager's result, or false when there is no Sim or manager; the flag
        /// is cleared in every case.
        /// </summary>
        private bool RemoveMapTag()
        {
            this.bMapTagEnabled = false;

            Sim actor = this.Actor;
            if (actor != null)
            {
                MapTagManager manager = actor.MapTagManager;
                if (manager != null)
                {
                    return manager.RemoveActiveCareerJobMapTag(this);
                }
            }

            return false;
        }

        /// <summary>
        /// Tears down everything visible or scheduled for the job: location, notification, map tag,
        /// alarm, rabbit-hole listener, protection, registration with the occupation, camera
        /// callback and music. The tracker UI refresh comes last so it reflects the job's removal.
        /// </summary>
        protected virtual void ShutDown()
        {
            if (this.Occupation.CurrentJob == this)
            {
                this.Occupation.SetCurrentJobLocation(null);   // Will clear Lot so that Tracker UI is present.
            }

            this.CloseNewJobNotification();
            this.RemoveMapTag();
            this.RemoveTimeoutAlarm();

            if (this.mRabbitHoleDisposed != null)
            {
                EventTracker.RemoveListener(this.mRabbitHoleDisposed);
            }

            this.RemoveStoryLineProgressionProtection();

            this.Occupation.RemoveJob(this, false);

            CameraController.OnCameraMapViewEnabledCallback -= OnCameraMapViewEnabledCallback;

            this.StopMusic();

            if (this.Actor != null)
            {
                CareerManager careerManager = this.Actor.CareerManager;
                if (careerManager != null)
                {
                    careerManager.UpdateJobTrackerUI();
                }
            }
        }
        /// <summary>
        /// A random-customer job whose start time is still ahead (ElapsedTime negative, e.g. -3
        /// when it starts in three hours) stays hidden; MakeMapTagForRandomJobVisible shows it
        /// later.
        /// </summary>
        public virtual void StartDayAtWork()
        {
            if ( this.Specification.mCustomerType == JobCustomerType.Random
                && SimClock.ElapsedTime(TimeUnit.Hours, this.Specification.mStartTime) < 0.0f)
            {
                return;
            }

            this.MapTagEnabled = true;
        }
        /// <summary>
        /// Closes the notification before hiding the tag so a stale job prompt does not stay on
        /// screen.
        /// </summary>
        public virtual void FinishDayAtWork()
        {
            this.CloseNewJobNotification();
            this.MapTagEnabled = false;
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void OnSimActivatedJob(Sim actor)
        {
           
        }

        /// <summary>
        /// Does nothing for jobs without a lot, such as rabbit-hole jobs with no lot set.
        /// </summary>
        public void SetCurrentJobLocation()
        {
            if (this.Lot != null)
            {
                this.Occupation.SetCurrentJobLocation(this.Lot);
            }
        }

        public virtual bool AlwaysShowMapTag()
        {
            return false;
        }

        /// <summary>
        /// Protects every member of a residential lot's household; commercial lots and lots with no
        /// household add nothing.
        /// </summary>
        public virtual void AddStoryLineProgressionProtection()
        {
            if (this.Specification.mLot != null)
            {
                if (this.Specification.mLot.IsResidentialLot)
                {
                    if (this.Specification.mLot.Household != null)
                    {
                        foreach (SimDescription simDesc in this.Specification.mLot.Household.AllSimDescriptions)
                        {
                            this.AddToProtectedSimDescriptionList(simDesc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deduplicates by SimDescriptionId, so each Sim gets the protection flag at most once per
        /// job and is removed once later.
        /// </summary>
        protected void AddToProtectedSimDescriptionList(SimDescription sim)
        {
            if (sim != null && !mProtectedSimDescriptionIds.Contains(sim.SimDescriptionId))
            {
                MiniSimDescription mini = sim.GetMiniSimForProtection();
                mini.AddProtection(MiniSimDescription.ProtectionFlag.FullFromOccupationJob);
                mProtectedSimDescriptionIds.Add(sim.SimDescriptionId);
            }
        }
        /// <summary>
        /// After the first run the list is null, so calls from ShutDown, Cleanup and the finalizer
        /// after that do nothing. During game shutdown, the flags are left in place but the list is
        /// still dropped.
        /// </summary>
        protected virtual void RemoveStoryLineProgressionProtection()
        {
            if (mProtectedSimDescriptionIds != null && mProtectedSimDescriptionIds.Count > 0)
            {
                if (!GameStates.IsGameShuttingDown) // only do this in real time, otherwise we cause a list to be alterd while we are iterating it.
                {
                    foreach (ulong id in mProtectedSimDescriptionIds)
                    {
                        MiniSimDescription mini = MiniSimDescription.Find(id);
                        if (mini != null)
                        {
                            mini.RemoveProtection(MiniSimDescription.ProtectionFlag.FullFromOccupationJob);
                        }
                    }
                }
                mProtectedSimDescriptionIds.Clear();
                mProtectedSimDescriptionIds = null;
            }
        }

        /// <summary>
        /// Listener callback: it stays registered until the owner is actually on the job lot, then
        /// shows the introduction once and removes itself.
        /// </summary>
        public ListenerAction OnSimEnteredSpecificLot(Event e)
        {
            if (e.Id == EventTypeId.kSimEnterSpecificLot)
            {
                Sim actor = this.Occupation.OwnerDescription.CreatedSim;
                if (actor != null && actor.LotCurrent == this.Lot)
                {
                    this.DisplayIntroductoryTns(actor);
                    this.mSimEnteredSpecificLotListener = null;

                    return ListenerAction.Remove;
                }
            }

            return ListenerAction.Keep;
        }
        /// <summary>
        /// If the owner is already on the job lot, the introduction is shown now and the arrival
        /// listener is dropped; otherwise the listener from RegisterForIntroductionTNS shows it on
        /// arrival.
        /// </summary>
        public void OnStartDisplayIntroductoryTns()
        {
            Sim actor = this.Occupation.OwnerDescription.CreatedSim;

            // Only show the tns if the client is on his/her lot - otherwise take the event listener.
            if (actor.LotCurrent == this.Lot)
            {
                if (this.mSimEnteredSpecificLotListener != null)
                {
                    EventTracker.RemoveListener(this.mSimEnteredSpecificLotListener);
                    this.mSimEnteredSpecificLotListener = null;
                }

                this.DisplayIntroductoryTns(actor);
            }
        }
        /// <summary>
        /// Picks the localization key by lot type and whether a household Sim is available, and
        /// shows nothing when the needed key is empty. The residential key that features a Sim is
        /// localized with that Sim's gender and description as its token.
        /// </summary>
        private void DisplayIntroductoryTns(Sim owner)
        {
            string text;
            JobStaticData data = this.Specification.JobStaticData;
            Sim simInDialog = this.PickSimToShowInIntroductionTNS();

            if (this.Lot.IsResidentialLot)
            {
                if (simInDialog != null)
                {
                    if (String.IsNullOrEmpty(data.JobIntroductionWithSimKey))
                    {
                        return;
                    }
                    else
                    {
                        text = Localization.LocalizeString(simInDialog.IsFemale, Job.kJobsAndTasksLocKeyBase + data.JobIntroductionWithSimKey, new object[] { simInDialog.SimDescription });
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(data.JobIntroductionKey))
                    {
                        return;
                    }
                    else
                    {
                        text = Localization.LocalizeString(Job.kJobsAndTasksLocKeyBase + data.JobIntroductionKey, new object[] { });
                    }
                }
            }
            else
            {
                if (String.IsNullOrEmpty(data.JobIntroductionKey))
                {
                    return;
                }
                else
                {
                    text = Localization.LocalizeString(Job.kJobsAndTasksLocKeyBase + data.JobIntroductionKey, new object[] { owner.SimDescription });
                }
            }

            // When the chosen Sim is the owner, the notification is shown as if no second Sim were
            // present, and no Sim is passed in.
            bool hasSim = simInDialog != null && simInDialog != owner;

            TNSNames tnsName = (TNSNames)(hasSim ? 0x48UL : 0x49UL);
            Sim simInTNS = hasSim ? simInDialog : null;

            owner.ShowTNSIfSelectable(tnsName, simInTNS, owner, new object[] { text });
        }
        /// <summary>
        /// Prefers the first adult household member who is on the lot, otherwise a random adult.
        /// For example, a household with a teen and two adults who are both away yields one of the
        /// two adults; it returns null with no household or no adults.
        /// </summary>
        protected virtual Sim PickSimToShowInIntroductionTNS()
        {
            if (this.Lot.Household == null)
            {
                return null;
            }

            List<Sim> list = new List<Sim>();
            foreach (Sim member in this.Lot.Household.Sims)
            {
                if (member.SimDescription.AdultOrAbove)
                {
                    list.Add(member);
                }
            }

            foreach (Sim s in list)
            {
                if (s.LotCurrent == this.Lot)
                {
                    return s;
                }
            }

            if (list.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList<Sim>(list);
            }

            return null;
        }

        /// <summary>
        /// Spawns the object on the job lot and registers it for access control and later
        /// destruction; a failed creation returns null and registers nothing.
        /// </summary>
        protected Abstracts.GameObject CreateObject(string instanceName, ProductVersion product, RandomObjectPlacementParams ropParams)
        {
            Abstracts.GameObject newObject = GlobalFunctions.CreateObjectOnLot(instanceName, product, null, this.Lot, ropParams, true) as Abstracts.GameObject;
            this.AddToManagedObjectList(newObject);
            return newObject;
        }

        /// <summary>
        /// Every created object gets both shared records: autonomous use is denied for everyone,
        /// while the owner keeps all interactions.
        /// </summary>
        protected void AddToManagedObjectList(Abstracts.GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }

            if (this.mCreatedObjects == null)
            {
                this.mCreatedObjects = new List<IGameObject>();
                this.mAccessControlRecordDisableAutonomous = new AccessControlRecord();
                this.mAccessControlRecordDisableAutonomous.Deny = InteractionsDisabledType.Autonomous;
                this.mAccessControlRecordEnableForWorker = new AccessControlRecord(this.Occupation.OwnerDescription);
                this.mAccessControlRecordEnableForWorker.Allow = InteractionsDisabledType.All;
            }
            this.mCreatedObjects.Add(gameObject);
            gameObject.AddAccessControlRecord(this.mAccessControlRecordDisableAutonomous);
            gameObject.AddAccessControlRecord(this.mAccessControlRecordEnableForWorker);
        }

        /// <summary>
        /// Access records are removed only when the object was in the list. Once the list is empty,
        /// the list and both records are dropped so the next add builds fresh ones.
        /// </summary>
        protected bool RemoveFromManagedObjectList(Abstracts.GameObject gameObject)
        {
            if (gameObject == null || this.mCreatedObjects == null)
            {
                return false;
            }

            bool result = this.mCreatedObjects.Remove(gameObject);
            if (result)
            {
                gameObject.RemoveAccessControlRecord(this.mAccessControlRecordDisableAutonomous);
                gameObject.RemoveAccessControlRecord(this.mAccessControlRecordEnableForWorker);
            }
            if (this.mCreatedObjects.Count == 0)
            {
                this.mCreatedObjects = null;
                this.mAccessControlRecordDisableAutonomous = null;
                this.mAccessControlRecordEnableForWorker = null;
            }

            return result;
        }
        /// <summary>
        /// Iterates a copy because RemoveFromManagedObjectList changes the list and sets it to null
        /// after removing the last object.
        /// </summary>
        protected void ClearManagedObjectList()
        {
            if (this.mCreatedObjects == null)
            {
                return;
            }
            foreach (IGameObject obj in this.mCreatedObjects.ToArray())
            {
                Abstracts.GameObject gameObject = obj as Abstracts.GameObject;

                this.RemoveFromManagedObjectList(gameObject);
            }
        }

        /// <summary>
        /// Destroys every spawned object not already destroyed, then releases the access records
        /// and empties the list.
        /// </summary>
        protected void NukeAllCreatedObjects()
        {
            if (this.mCreatedObjects == null)
            {
                return;
            }

            foreach (Abstracts.GameObject obj in this.mCreatedObjects)
            {
                if (!obj.HasBeenDestroyed)
                {
                    obj.Destroy();
                }
            }

            this.ClearManagedObjectList();
        }

        public bool WasObjectCreatedForJob(Abstracts.GameObject gameObject)
        {
            return this.mCreatedObjects != null && this.mCreatedObjects.Contains(gameObject);
        }

        /// <summary>
        /// Plays the failure sting only for kFired; other reasons end the job silently.
        /// </summary>
        public virtual void LeaveJob(Career.LeaveJobReason leaveJobReason)
        {
            this.Cleanup();

            if (leaveJobReason == Career.LeaveJobReason.kFired)  // don't issue on complete TNS
            {
                Audio.StartSound("sting_career_fail");
            }
        }
        /// <summary>
        /// Only random-customer jobs are shown here, and their timeout starts at the same moment
        /// from mHoursAvailable; a non-positive value adds no alarm.
        /// </summary>
        public virtual void MakeMapTagForRandomJobVisible()
        {
            if (this.Specification.mCustomerType == JobCustomerType.Random)
            {
                this.MapTagEnabled = true;
                SetTimeoutAlarm(this.Specification.mHoursAvailable);
            }
        }

        /// <summary>
        /// Registers only when an introduction key exists, and only for events from the owner's
        /// Sim.
        /// </summary>
        public void RegisterForIntroductionTNS()
        {
            JobStaticData data = this.Specification.JobStaticData;
            if (!String.IsNullOrEmpty(data.JobIntroductionKey) || !String.IsNullOrEmpty(data.JobIntroductionWithSimKey))
            {
                this.mSimEnteredSpecificLotListener = EventTracker.AddListener(EventTypeId.kSimEnterSpecificLot, new ProcessEventDelegate(this.OnSimEnteredSpecificLot), this.Occupation.OwnerDescription.CreatedSim);
            }
        }
        public void UnregisterForIntroductionTNS()
        {
            if (this.mSimEnteredSpecificLotListener != null)
            {
                EventTracker.RemoveListener(this.mSimEnteredSpecificLotListener);
                this.mSimEnteredSpecificLotListener = null;
            }
        }

        /// <summary>
        /// Both outputs start as null and stay null for cases not handled here. Mixed and
        /// rabbit-hole-lot jobs use GoToLot when the actor is already greeted on a residential lot,
        /// VisitLot when not greeted, and VisitCommunityLot on a commercial lot.
        /// </summary>
        public virtual void GetInteractionDefinitionAndTargetToGoToWork(out InteractionDefinition definition, out GameObject target)
        {
            target = null;
            definition = null;

            switch (this.JobDestinationType)
            {
                case JobDestinaitonType.Residential:
                    definition = VisitLot.Singleton;
                    target = this.Lot;
                    break;

                case JobDestinaitonType.Commercial:
                    definition = VisitCommunityLot.Singleton;
                    target = this.Lot;
                    break;

                case JobDestinaitonType.ResidentialAndCommercial:
                case JobDestinaitonType.RabbitHoleLot:
                    target = this.Lot;
                    if (this.Lot != null)
                    {
                        if (this.Lot.IsResidentialLot)
                        {
                            if (this.Actor.IsGreetedOnLot(this.Lot))
                            {
                                definition = GoToLot.Singleton;
                            }
                            else
                            {
                                definition = VisitLot.Singleton;
                            }
                        }
                        else
                        {
                            definition = VisitCommunityLot.Singleton;
                        }
                    }
                    break;

                case JobDestinaitonType.RabbitHole:
                    // Without visit time tuning, both outputs stay null. With tuning, a job that
                    // is not a GenericRabbitHoleJob gets the rabbit hole as its target but no
                    // definition.
                    int[] times = Occupation.GetTimeTuningForVisitInRabbitHole(this.Occupation.Guid, this.Id);
                    if (times != null)
                    {
                        target = this.RabbitHole;
                        GenericRabbitHoleJob myJob = this as GenericRabbitHoleJob;
                        if (myJob != null)
                        {
                            definition = new GenericRabbitHoleJobInteraction.Definition(myJob);
                        }

                    }
                    break;
            }
        }
        /// <summary>
        /// Draws a random count between each entry's bounds and calls SetupTask that many times.
        /// For example, if a count of 2 comes out and both calls succeed, the TaskId is added twice
        /// and must be completed twice. Returns false, with no music or camera callback, when no
        /// task was added.
        /// </summary>
        public virtual bool SetupTasks()
        {
            TaskCreationStaticData[] taskStaticData = this.StaticTasks;

            if (taskStaticData != null)
            {
                int count, i;
                foreach (TaskCreationStaticData tcd in taskStaticData) //these are the different lists of tasks that will be made for this job
                {
                    count = RandomUtil.GetInt(tcd.LowerBound, tcd.UpperBound);

                    for (i = 0; i < count; ++i) //we grab tasks out of a tuning fragment, count number of times.
                    {
                        if (this.SetupTask(tcd.Id)) //sets up task, but doesn't make tng/xp change
                        {
                            AddTask(tcd.Id);
                        }
                    }
                }
                if (this.mTasks != null && this.mPendingTasks == null) //we'll make a list of all the tasks we're going to do and store it into uncomplete tasks so we can check this off as we're going.
                {
                    this.mPendingTasks = new List<TaskId>(this.mTasks);
                }
            }

            // Don't start music or setup map/camera callbacks if the job fails to setup.
            if (this.mTasks == null || this.mTasks.Count == 0)
            {
                return false;
            }

            CameraController.OnCameraMapViewEnabledCallback += OnCameraMapViewEnabledCallback;
            this.StartMusic();

            return true;
        }

        /// <summary>
        /// ShutDown runs first. Then only tasks still pending get CleanupTask, since completed ones
        /// are not in mPendingTasks, and spawned objects are destroyed.
        /// </summary>
        public virtual void Cleanup()
        {
            this.ShutDown();

            if (mPendingTasks != null)
            {
                foreach (TaskId id in this.mPendingTasks)
                {
                    this.CleanupTask(id);
                }
            }

            this.NukeAllCreatedObjects();

            this.RemoveStoryLineProgressionProtection();
        }
        /// <summary>
        /// List.Remove takes out only one occurrence and returns false for tasks not pending, so
        /// completing the same task again does not trigger completion twice.
        /// </summary>
        public virtual void OnTaskComplete(TaskId taskId, GameObject target)
        {
            if (this.mPendingTasks == null)
            {
                return;
            }

            if (this.mPendingTasks.Remove(taskId))
            {
                if (this.Occupation.OwnerDescription.IsAlien)
                    AlienUtils.ApplyABPChangeForTaskCompletion(this.Occupation.OwnerSim);

                if (this.IsComplete())
                {
                    this.OnCompletion();
                }
            }
        }
        /// <summary>
        /// Adds the id without checking for an existing entry, so the job needs one more completion
        /// of that task before IsComplete is true again.
        /// </summary>
        public virtual void OnTaskUncomplete(TaskId taskId, GameObject target)
        {
            if (this.mPendingTasks == null)
            {
                return;
            }

            this.mPendingTasks.Add(taskId);
        }
        /// <summary>
        /// A job whose tasks were never set up (null pending list) never counts as complete.
        /// </summary>
        protected virtual bool IsComplete()
        {
            return this.mPendingTasks != null && this.mPendingTasks.Count == 0;
        }

        /// <summary>
        /// Hook that lets subclasses adjust the tuned experience and cash before they are applied
        /// in OnCompletion.
        /// </summary>
        protected virtual void ModifyXPAndCash(ref float xp, ref int cash)
        {
        }
        protected virtual void DisplayOnCompletionTNS()
        {
            this.Actor.ShowTNSIfSelectable(this.JobCompletionTNS, null, null, new object[] { this.Actor });
        }
        /// <summary>
        /// Order: completion notification, ShutDown, find-customer event, payment when tuning gives
        /// xp and cash, assessment of teen-or-older household Sims for active careers, then
        /// kOccupationJobCompleted.
        /// </summary>
        protected virtual void OnCompletion()
        {
            if (this.JobCompletionTNS != TNSNames.Invalid)
            {
                DisplayOnCompletionTNS();
            }
            this.ShutDown();

            // Handle thinking getting another customer...            
            EventTracker.SendEvent(EventTypeId.kActiveCareerFindCustomer, this.Occupation.OwnerDescription.CreatedSim);

            float experience;
            int  cash;
            if (this.Occupation.TryGetXpAndCash(this.Id, out experience, out cash))
            {
                this.ModifyXPAndCash(ref experience, ref cash);
                this.Occupation.UpdatePerformanceOrExperience(experience);
                this.Occupation.PayOwnerSim(cash, GotPaidEvent.PayType.kCareerNormalPay);
                this.Occupation.MoneyEarnedFromLastJob = cash;  // for lua scripts

                Sim actor = this.Occupation.OwnerDescription.CreatedSim;
                if (actor != null)
                {
                    ActiveCareerStaticData occupationData = Occupation.GetOccupationStaticData(this.Occupation.Guid) as ActiveCareerStaticData;
                    if (occupationData != null)
                    {
                        // The amount shown in the completion effect is the same cash value just
                        // paid.
                        int photonsReceived = cash;
                        ActiveCareerLevelStaticData levelStaticData = this.Occupation.GetCurrentLevelStaticDataForActiveCareer();
                        if (levelStaticData != null)
                        {
                            ActiveCareer.ActiveCareer.ShowJobCompletionXpEffect(actor, occupationData.HeadlineIcon, experience, levelStaticData.JobExperienceLowEnd, levelStaticData.JobExperienceHighEnd, photonsReceived);
                        }
                    }
                }

                // Gig and academic jobs complete without the job-completion sting.
                if (!(this is Gig) && !(this is Academics.AcademicJob))
                {
                    Audio.StartSound("sting_job_completion");
                }
            }

            ActiveCareer.ActiveCareer activeCareer = this.Occupation as ActiveCareer.ActiveCareer;
            if (activeCareer != null)
            {
                if (this.Lot.Household != null)
                {
                    // add all sims at the associated lot at the time of event.
                    foreach (Sim sim in this.Lot.Household.Sims)
                    {
                        if (sim.SimDescription.TeenOrAbove)
                        {
                            activeCareer.AssessSim(sim, false);
                        }
                    }
                }
            }

            EventTracker.SendEvent(new OccupationJobEvent(EventTypeId.kOccupationJobCompleted, this));
        }
        /// <summary>
        /// Creates the list on the first task so HasBeenSetup stays false until something is added.
        /// </summary>
        protected void AddTask(TaskId taskId)
        {
            if (this.mTasks == null)
            {
                this.mTasks = new List<TaskId>();
            }

            this.mTasks.Add(taskId);
        }
        protected virtual void TimeoutOccurred()
        {
        }
        /// <summary>
        /// Music stops while map view is open and resumes when it closes; StartMusic itself
        /// re-checks map view and the handle.
        /// </summary>
        private void OnCameraMapViewEnabledCallback(bool enabled)
        {
            if (enabled)
            {
                StopMusic();
            }
            else
            {
                StartMusic();
            }
        }
        /// <summary>
        /// The handle check prevents starting a second copy while one is already playing.
        /// </summary>
        public void StartMusic()
        {
            if (!CameraController.IsMapViewModeEnabled() && (mMusicHandle == 0))
            {
                StartMusicInternal();
            }
        }
        /// <summary>
        /// Plays the tuned clip at the rabbit hole's position, or the lot's when there is no rabbit
        /// hole; with no clip or no location the handle stays 0.
        /// </summary>
        private void StartMusicInternal()
        {
            JobStaticData data = this.Specification.JobStaticData;
            if ((data != null) && (!String.IsNullOrEmpty(data.MusicClipName)))
            {
                GameObject gameObject = RabbitHole ?? (GameObject)Lot;
                if (gameObject != null)
                {
                    mMusicHandle = Audio.StartSound(data.MusicClipName, gameObject.Position);
                }
            }
        }
        /// <summary>
        /// Resets the handle so a later StartMusic can start the clip again.
        /// </summary>
        public void StopMusic()
        {
            if (mMusicHandle != 0)
            {
                Audio.StopSound(mMusicHandle);
                mMusicHandle = 0;
            }
        }
        #endregion

        #region IPersistPostLoad
        /// <summary>
        /// Runs after a load to rebuild state that depends on live objects. Pending tasks are
        /// recreated from mTasks when missing, which treats every task as not yet done.
        /// </summary>
        public virtual void PersistPostLoad()
        {
            if (this.mPendingTasks == null && this.mTasks != null)
            {
                this.mPendingTasks = new List<TaskId>(this.mTasks);
            }

            if (this.Strikes != null)
            {
                int i = 0;
                // Removing in place without advancing the index. For example, with three strikes
                // where the middle one has no data, index 1 is removed and the former third strike
                // is checked next at index 1.
                while (i < this.Strikes.Count)
                {
                    if (this.Strikes[i].InappropriateActionStaticData == null)
                    {
                        this.Strikes.RemoveAt(i);
                    }
                    else
                    {
                        ++i;
                    }
                }
            }

            // A non-null listener field means the job was still waiting for the owner to arrive,
            // so a new listener replaces the stored one.
            if (this.mSimEnteredSpecificLotListener != null)
            {
                this.mSimEnteredSpecificLotListener = EventTracker.AddListener(EventTypeId.kSimEnterSpecificLot,
                    new ProcessEventDelegate(this.OnSimEnteredSpecificLot), this.Occupation.OwnerDescription.CreatedSim);
            }

            SetRabbitHoleDisposedEventListener();

            // Restore the music
            if ((mMusicHandle != 0) && MapTagEnabled && HasBeenSetup)
            {
                this.StartMusicInternal();
            }
        }

        public virtual void OnLoadFixup()
        {

        }

        /// <summary>
        /// Clears the field before LeaveJob so ShutDown skips removing it, and returns Remove so
        /// the tracker drops the listener; the job is then treated as invalid.
        /// </summary>
        private ListenerAction RabbitHoleDisposedDelegate(Event e)
        {
            this.mRabbitHoleDisposed = null;
            this.LeaveJob(Career.LeaveJobReason.kJobBecameInvalid);
            return ListenerAction.Remove;
        }
        #endregion
    }
}
