/*
 * Runs one firefighter emergency on a target lot. It raises the alarm and builds the emergency
 * from fires, window fires, gas leaks, angry gnomes, and sims trapped behind locked doors or under
 * rubble, then times the response and, on completion, pays and grades each responding firefighter.
 * MakeMapTagForRandomJobVisible claims the static ActiveFireFighter.sActiveJob slot and starts
 * station alarms. SetupTasks prepares the lot, calls the base setup, records the start time and
 * creates the emergency situation. The grade comes from minutes since setup plus alarm delays,
 * checked against per-job scoring bands. OnCompletion or Cleanup releases the active slot and
 * calls CleanUpJob, which unlocks doors and removes fires and alarms; earthquake jobs chain
 * further sub jobs until a set count is reached.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FireFightingObjects;
using Sims3.Gameplay.Seasons;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    /// <summary>
    /// Only one instance at a time is held in ActiveFireFighter.sActiveJob.
    /// MakeMapTagForRandomJobVisible, OnEarthquakeStartAlarmCallback and PersistPostLoad set it,
    /// and Cleanup and OnCompletion clear it only while it still points at this instance.
    /// </summary>
    public class FireFightingJob : Job
    {
        /// <summary>
        /// Response grades from best to worst. CurrentGrade picks one, PlayGradeSting maps A and B
        /// to the high sting, C and D to the medium one and F to the low one, and GradeAsText
        /// localizes the enum name itself.
        /// </summary>
        public enum Grade : short
        {
            GradeA,
            GradeB,
            GradeC,
            GradeD,
            GradeF
        }

        /// <summary>
        /// Localization key suffixes for the timeout notice; TimeoutOccurred picks the slacker one
        /// for sims with the ProfessionalSlacker trait.
        /// </summary>
        private const string kFailureTns = "FailureTns";
        private const string kFailureSlackerTns = "FailureSlackerTns";

        // scores
        private const string kGradeHiSting = "sting_career_grade_hi";
        /// <summary>
        /// Sound names for the completion sting chosen by grade; TimeoutOccurred always plays the
        /// low one.
        /// </summary>
        private const string kGradeMedSting = "sting_career_grade_med";
        private const string kGradeLoSting = "sting_career_grade_lo";

        /// <summary>
        /// Added in TimeTaken unless bQuickResponse was set by an improved station alarm, so a
        /// plain alarm pushes the grade toward worse bands.
        /// </summary>
        [Tunable]
        [TunableComment("Number of minutes to add when fire was discovered by a bad alarm")]
        public static float kMinToAddToInitialTime = 15f;

        /// <summary>
        /// Upper end of the maintenance delay. MakeMapTagForRandomJobVisible maps the alarm's
        /// maintenance level from 0 to 100 onto this value down to 0 and stores the result in
        /// mAdditonalAlarmDelay.
        /// </summary>
        [Tunable]
        [TunableComment("Number of minutes to add based on the maintence level of the alarm, lerps between this and 0 minutes for a perfectly maintained alarm")]
        static float kMainteneceInitalTimeDelay = 15f;

        private const string sLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/FirefighterJob";

        /// <summary>
        /// Passed as the minimum room size to GetRoutableIndoorPositions when FindPossiblePositions
        /// gathers the spots used for trapped and rubble-trapped sims.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  uint Description:  Min size in Tile quadrants small fire can go into")]
        static int kMinSizeRoomForSmallFire = 10;

        /// <summary>
        /// Upper bound on the FindIsolatedFirePosition and AddFire rounds in SetupTask for
        /// TaskId.Fires; with 5, the loop stops at the first placed fire or after five rounds.
        /// </summary>
        private const int kMaxOutOfWorldTries = 5;

        /// <summary>
        /// Percent chance passed to RandomUtil.RandomChance in OnCompletion. On success, the sim
        /// named in the completion notice starts a grateful-sim alarm for the situation's victims.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  1-100  Description:  Chance will get a phone call later that night")]
        static int kChanceToReceiveThanksCall = 60;

        /// <summary>
        /// A negative value added through UpdateXp when the job times out; it is skipped for
        /// professional slackers.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  float  Description:  XP lose for missing a job")]
        static float kXpLoseForJobFailing = -30f;

        [Tunable]
        [TunableComment("How long to shake the camera when there is an earthquake.")]
        static float kEarthquakeCameraShakeDuration = 4f;

        [Tunable]
        [TunableComment("Camera Shake Intensity")]
        static float kEarthquakeCameraShakeIntensity = 1f;

        /// <summary>
        /// Length of an earthquake chain. OnCompletion pushes another sub job while
        /// NumJobsCompleted is below this count, then shows the all-completed notice.
        /// </summary>
        [Tunable]
        [TunableComment("Number of Earthquake jobs to spawn")]
        static int kNumEarthquakeJobsToCreate = 3;

        /// <summary>
        /// The earthquake start runs as two alarms on the job sim. This delay leads from the shake
        /// to the notice, and kEarthquakeTimeUntilAlarms leads from the notice to starting the
        /// station alarms.
        /// </summary>
        [Tunable]
        [TunableComment("Sim Minutes: TimeDelay between camera shake and first TNS popping up when an earthquake happens.")]
        static float kEarthquakeTimeUntilTNS = 4f;

        [Tunable]
        [TunableComment("Sim Minutes: Time delay between earthquake TNS and alarms going off.")]
        static float kEarthquakeTimeUntilAlarms = 3f;

        /// <summary>
        /// Guards SetupTasks against running twice. InProgress makes a second caller wait, and
        /// either Finished value is returned to later callers without redoing setup.
        /// </summary>
        private enum SetupState : short
        {
            None,
            InProgress,
            FinishedSetupSuccess,
            FinishedSetupFailure
        }

        /// <summary>
        /// ShutDown also sets this to FinishedSetupFailure, so a later SetupTasks call without a
        /// live situation returns false.
        /// </summary>
        private FireFightingJob.SetupState mSetupState = FireFightingJob.SetupState.None;

        /// <summary>
        /// Filled once by OnEarthquakeButtonPressed with the other selectable active firefighters
        /// on the job sim's lot at that moment; it stays null until then.
        /// </summary>
        public List<Sim> InitialFirefighters;

        /// <summary>
        /// True when the activating sim's lot has a fire station alarm with the improved-alarm
        /// upgrade; it removes kMinToAddToInitialTime from TimeTaken.
        /// </summary>
        private bool bQuickResponse;
        /// <summary>
        /// bSimHasDied forces grade F and makes CleanUpJob call the reaper. bFailedJob is set once
        /// no trapped sim who is teen or older and can still be killed remains, after which SimDied
        /// ignores further deaths.
        /// </summary>
        private bool bSimHasDied;
        private bool bFailedJob;
        /// <summary>
        /// Zero ticks means setup has not yet recorded a start, which CurrentGrade treats as grade
        /// A.
        /// </summary>
        private DateAndTime mStartTime = new DateAndTime(0);
        private FirefighterEmergencySituation mSituation;

        /// <summary>
        /// Cached spot for isolated fires. Each successful AddFire moves it to another good
        /// location in the same room, so repeated calls spread fires across that room.
        /// </summary>
        private Vector3 mPositionForSmallFire = Vector3.Invalid;

        /// <summary>
        /// Each key is an indoor routable position and its value is the facing used for
        /// rubble-trapped sims. Each used key is removed so no two trapped sims share a spot, and
        /// the map is filled only for large-fire and earthquake jobs.
        /// </summary>
        private Dictionary<Vector3, Vector3> mPossiblePlacementPositions;
        private List<Sim> mTrappedSims;
        private List<Sim> mRubbleTrappedSims;

        /// <summary>
        /// Fires and IsolatedFires share one flag, so only the first fire of either task makes
        /// SetupTask return true; window fires have their own flag.
        /// </summary>
        private bool mbInitialFireTaskAdded = false;
        private bool mbInitialWindowFireTaskAdded = false;

        /// <summary>
        /// Doors this job locked that UnlockEntrances must reopen: entrances locked for window
        /// fires, and doors of trapped rooms that cannot be broken down.
        /// </summary>
        private List<Door> mPreLockedDoors = null;

        /// <summary>
        /// Lot ids where active household sims stand during setup; FindSimToTrap skips outside sims
        /// on these lots. SetupTasks sets the list back to null once the base setup returns.
        /// </summary>
        private List<ulong> ActiveSimLotIds;

        /// <summary>
        /// The open earthquake notice, whose button calls OnEarthquakeButtonPressed, and the
        /// pending alarm of the two-step earthquake start.
        /// </summary>
        StyledNotification mEarthquakeNotification = null;
        AlarmHandle mEarthquakeAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Handle of the 15-minute check armed by StartFireCompleteAlarm; kInvalidHandle means none
        /// is pending, which is what lets a new one be armed.
        /// </summary>
        AlarmHandle mSendCompletedFireTaskAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Fire tasks completed by OnForceSendCompleteFireTaskAlarmCallback rather than by a sim.
        /// The list is created lazily, so null means there are none.
        /// </summary>
        private List<TaskId> mForceCompletedTasks = null;

        /// <summary>
        /// Incremented by each OnCompletion; earthquake jobs compare it with
        /// kNumEarthquakeJobsToCreate.
        /// </summary>
        public int NumJobsCompleted = 0;

        /// <summary>
        /// Lot tiles at the bottom and top of every staircase, filled by StoreInvalidFireLocations.
        /// It stays null when the lot has no stairs or the job is not a small-fire, large-fire or
        /// earthquake job.
        /// </summary>
        public List<LotLocation> InvalidFireLocations = null;

        /// <summary>
        /// Between 0 and kMainteneceInitalTimeDelay minutes, added in TimeTaken; it stays 0 when
        /// the career lot has no fire station alarm.
        /// </summary>
        float mAdditonalAlarmDelay = 0;

        /// <summary>
        /// Prefixes the job's localization table to the key, so "FailureTns" becomes
        /// "Gameplay/ActiveCareer/ActiveCareers/FirefighterJob:FailureTns".
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/FirefighterJob:" + name, parameters);
        }

        /// <summary>
        /// Builds the key the same way, using the overload that takes the sim's gender.
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/ActiveCareer/ActiveCareers/FirefighterJob:" + name, parameters);
        }

        internal FireFightingJob()
        {
        }

        internal FireFightingJob(JobCreationSpec spec)
            : base(spec)
        {
        }

        /// <summary>
        /// Starts this emergency unless another firefighter job already holds the active slot, in
        /// which case this job is dropped with the debug leave reason. An earthquake job only
        /// starts the sound, the shake and the first alarm here; the active slot is claimed later
        /// in OnEarthquakeStartAlarmCallback.
        /// </summary>
        public override void MakeMapTagForRandomJobVisible()
        {
            if (ActiveFireFighter.sActiveJob != null)
            {
                LeaveJob(Career.LeaveJobReason.kDebug);
                return;
            }
            else
            {
                Sim jobSim = Occupation.OwnerDescription.CreatedSim;
                // The earthquake branch returns before the active slot is claimed and before the
                // timeout alarm is set.
                if (Id == JobId.Earthquake)
                {
                    Audio.StartSound("earthquake");
                    Sims3.SimIFace.CameraController.Shake(kEarthquakeCameraShakeIntensity, kEarthquakeCameraShakeDuration);
                    mEarthquakeAlarm = jobSim.AddAlarm(kEarthquakeTimeUntilTNS, TimeUnit.Minutes, new AlarmTimerCallback(OnEarthquakeStartTNSCallback), "Trigger Quake TNS", AlarmType.AlwaysPersisted);
                    return;
                }
                else if (Id == JobId.EarthquakeSubJob)
                {
                    // A sub job shows a notice whose button queues the trip to the job, then goes
                    // on through the normal start below.
                    mEarthquakeNotification = jobSim.ShowTNSIfSelectable(TNSNames.EarthquakeNextEmergencyTNS, jobSim, null, new StyledNotification.ButtonPressed(OnEarthquakeButtonPressed),
                        jobSim.IsFemale, jobSim.IsFemale);
                }

                ActiveFireFighter.sActiveJob = this;

                (Occupation as ActiveFireFighter)?.StartAlarms();
                // Other household members are alerted only if they are active firefighters, not
                // visibly pregnant, and within their work hours right now.
                foreach (Sim s in jobSim.Household.Sims)
                {
                    if (s != jobSim)
                    {
                        ActiveFireFighter fireFighter = s.Occupation as ActiveFireFighter;
                        if (fireFighter != null && !s.SimDescription.IsVisuallyPregnant && fireFighter.IsWorkHour(SimClock.CurrentTime()))
                            fireFighter.StartAlarms();
                    }
                }

                Lot lot = LotManager.GetLot(Occupation.ActiveCareerLotID);
                if (lot != null)
                {
                    FireStationAlarm[] objs = lot.GetObjects<FireStationAlarm>();
                    if (objs != null && objs.Length > 0)
                    {
                        FireStationAlarm alarm = objs[0];
                        // Going by the tunable's description, maintenance level 0 gives the full
                        // delay and level 100 gives none. With the default of 15, a level of 40
                        // gives 15 × 0.6 = 9 minutes. Only the first alarm found on the career lot
                        // is read.
                        mAdditonalAlarmDelay = MathHelpers.LinearInterpolate(0f, 100f, kMainteneceInitalTimeDelay, 0f, alarm.MaintenenceComponent.MaintenanceLevel);                  
                    }
                }

                // The timeout alarm uses the specification's hours available; when it fires,
                // TimeoutOccurred shows the failure notice and applies the XP loss.
                SetTimeoutAlarm(Specification.mHoursAvailable);
            }
        }

        /// <summary>
        /// First earthquake step, run kEarthquakeTimeUntilTNS minutes after the shake. It shows the
        /// notice and schedules the second step kEarthquakeTimeUntilAlarms minutes later, reusing
        /// mEarthquakeAlarm.
        /// </summary>
        private void OnEarthquakeStartTNSCallback()
        {
            Sim jobSim = Occupation.OwnerDescription.CreatedSim;
            string text = Localization.LocalizeString(jobSim.IsFemale, "Gameplay/Excel/Notifications/Notifications:FireFighterEarthquakeJobTNS", new object[] { jobSim });
            Occupation.ShowOccupationTNS(text, jobSim, false, false);

            mEarthquakeAlarm = jobSim.AddAlarm(kEarthquakeTimeUntilAlarms, TimeUnit.Minutes, new AlarmTimerCallback(OnEarthquakeStartAlarmCallback), "Trigger Quake TNS", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Second earthquake step. It claims the active slot, starts the owner's alarms and clears
        /// the handle, so CleanUpJob has no alarm left to remove.
        /// </summary>
        private void OnEarthquakeStartAlarmCallback()
        {
            ActiveFireFighter.sActiveJob = this;
            (Occupation as ActiveFireFighter)?.StartAlarms();
            mEarthquakeAlarm = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// Button handler for the sub job notice. It closes the notice, sounds the station alarms
        /// on the sim's current lot, updates the map tag and queues the go-to-job interaction.
        /// </summary>
        public void OnEarthquakeButtonPressed()
        {
            if (mEarthquakeNotification != null)
            {
                mEarthquakeNotification.CloseNow();
                mEarthquakeNotification = null;
            }

            ActiveFireFighter fireFighter = Occupation as ActiveFireFighter;
            Sim jobSim = fireFighter.OwnerDescription.CreatedSim;

            // Start the alarm sound
            FireStationAlarm.StartAlarms(jobSim.LotCurrent);

            fireFighter.ActivateAlarm = true;
            fireFighter.UpdateMapTag();

            InteractionInstance intaraction = fireFighter.CreateGoToActiveCareerJobInteraction();
            jobSim.InteractionQueue.Add(intaraction);

            // The list is recorded only on the first press, so later presses keep the original
            // responders.
            if (InitialFirefighters == null)
            {
                InitialFirefighters = new List<Sim>();
                IEnumerable<Sim> sims = jobSim.MyLotCurrent.GetSims();
                foreach (Sim s in sims)
                {
                    if (s != jobSim && s.IsActiveFirefighter && s.IsSelectable)
                        InitialFirefighters.Add(s);
                }
            }

        }

        /// <summary>
        /// Builds one instance of the given task on the lot, and the boolean it returns follows a
        /// different rule in each branch. Task ids without a branch, and AngryGnomes, fall through
        /// to the final true.
        /// </summary>
        protected override bool SetupTask(TaskId taskId)
        {
            if (taskId == TaskId.Fires)
            {
                Fire fire=  null;
                Vector3 location = Vector3.Invalid;
                // Retries up to kMaxOutOfWorldTries times until AddFire returns a fire.
                for (int i = 0; fire == null && i < kMaxOutOfWorldTries; i++)
                {
                    location = FindIsolatedFirePosition();
                    fire = FireManager.AddFire(location);
                }

                // A fire placed after the first one of either fire task still burns, but the
                // method returns false for it.
                if (fire != null && !mbInitialFireTaskAdded)
                {
                    mbInitialFireTaskAdded = true;
                    return true;
                }
                return false;
            }
            else if(taskId == TaskId.IsolatedFires)
            {
                // The position search runs only once; later calls reuse the cached position and
                // shift it.
                if (mPositionForSmallFire == Vector3.Invalid)
                {
                    mPositionForSmallFire = FindIsolatedFirePosition();
                }
                
                if(mPositionForSmallFire != Vector3.Invalid)
                {
                    Fire fire = FireManager.AddFire(mPositionForSmallFire);
                    if (fire != null) 
                    {
                        Vector3 normal = RandomUtil.GetRandomDirXZ();
                        // Moves the cached position to another good spot in the same room for the
                        // next fire, using a random direction as the search normal.
                        GlobalFunctions.FindGoodLocationInSameRoom(fire, ref mPositionForSmallFire, ref normal, false);

                        if (!mbInitialFireTaskAdded)
                        {
                            mbInitialFireTaskAdded = true;
                            return true;
                        }
                    }
                }
                return false;
            }
            else if (taskId == TaskId.WindowFires)
            {
                // Only the first window that can be set on fire is lit per call, and only the
                // job's first window fire returns true.
                Windows[] windows = Lot.GetObjects<Windows>();
                foreach (Windows window in windows)
                {
                    if (window.TestCanBeSetOnFire())
                    {
                        window.StartOnFire(Windows.FireStates.OnFire, true);
                        if (!mbInitialWindowFireTaskAdded)
                        {
                            mbInitialWindowFireTaskAdded = true;
                            return true;
                        }

                        break;
                    }
                }
                return false;
            }
            else if (taskId == TaskId.AngryGnomes)
            {
                // The gnome is made angry and set to be destroyed when grabbed; OnTaskComplete
                // later removes the grabbed gnome from the managed list.
                RandomObjectPlacementParams createParams =new RandomObjectPlacementParams(true, true);
                IMagicGnome gnome = CreateObject("MagicGnome", ProductVersion.BaseGame, createParams) as IMagicGnome;
                gnome.IsAngry = true;
                gnome.DestroyOnGrab = true;
            }
            else if (taskId == TaskId.TrappedSims)
            {
                // Needs placement positions, which FindPossiblePositions fills only for large-fire
                // and earthquake jobs.
                if(mPossiblePlacementPositions.Count >0)
                {
                    Sim trappedSim = FindSimToTrap(false);
                    if(trappedSim != null)
                    {
                        if(mTrappedSims == null)
                            mTrappedSims = new List<Sim>();

                        mTrappedSims.Add(trappedSim);
                        // SimDied and FindSimToTrap both read mTrappedSims, so the sim is added
                        // there before being protected, greeted on the lot and moved.
                        AddToProtectedSimDescriptionList(trappedSim.SimDescription);
                        trappedSim.GreetSimOnLot(Lot);

                        // A random unused spot is taken, and its key is removed after placement so
                        // the next trapped sim gets a different spot.
                        List<Vector3> possiblePlacementPositions = new List<Vector3>(mPossiblePlacementPositions.Keys);
                        Vector3 placementPosition = RandomUtil.GetRandomObjectFromList(possiblePlacementPositions);
                        trappedSim.SetObjectToReset();
                        Simulator.Sleep(0);
                        trappedSim.SetPosition(placementPosition);
                        mPossiblePlacementPositions.Remove(placementPosition);
                        // Locks every reachable door of the room the sim now stands in;
                        // roomsTraversed starts empty for each trapped sim.
                        List<int> roomsTraversed = new List<int>();
                        int roomId = World.GetRoomId(placementPosition);
                        LockDoorsInRoom(roomId, roomsTraversed);
                        return true;
                    }
                }
                return false;
            }
            else if (taskId == TaskId.GasLeak)
            {
                // Starts a leak in the first stove that has none, one stove per call. The
                // ObjectDisposed hook makes disposing of that stove complete the GasLeak task
                // through OnStoveDisposed.
                IStove[] stoves = Queries.GetObjects<IStove>(Lot);
                foreach (IStove stove in stoves)
                {
                    if (!stove.HasGasLeak)
                    {
                        GameObject gameObj = stove as GameObject;
                        if (gameObj != null)
                        {
                            gameObj.ObjectDisposed += new GameObject.ObjectDisposedEvent(OnStoveDisposed);
                            stove.StartGasLeak();
                            return true;
                        }
                    }
                }
                return false;
            }
            else if (taskId == TaskId.TrappedRubble)
            {
                // Same placement as for TrappedSims, except that toddlers and younger are
                // excluded, the sim is turned to the stored facing, and no doors are locked.
                if (mPossiblePlacementPositions.Count > 0)
                {
                    Sim trappedSim = FindSimToTrap(true);
                    if (trappedSim != null)
                    {
                        if (mRubbleTrappedSims == null)
                            mRubbleTrappedSims = new List<Sim>();

                        mRubbleTrappedSims.Add(trappedSim);
                        AddToProtectedSimDescriptionList(trappedSim.SimDescription);

                        trappedSim.GreetSimOnLot(Lot);

                        List<Vector3> possiblePlacementPositions = new List<Vector3>(mPossiblePlacementPositions.Keys);
                        Vector3 placementPosition = RandomUtil.GetRandomObjectFromList(possiblePlacementPositions);
                        Vector3 forwardPosition = mPossiblePlacementPositions[placementPosition];
                        trappedSim.SetObjectToReset();
                        Simulator.Sleep(0);
                        trappedSim.SetPosition(placementPosition);
                        trappedSim.SetForward(forwardPosition);
                        mPossiblePlacementPositions.Remove(placementPosition);
                        return true;
                    }
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Undoes a task's setup. Both fire tasks remove every fire on the lot, and each gas leak
        /// is stopped after its dispose hook is removed, so a stove disposed of later no longer
        /// reports GasLeak completion.
        /// </summary>
        protected override void CleanupTask(TaskId taskId)
        {
            if (taskId == TaskId.Fires || taskId == TaskId.IsolatedFires)
            {
                Lot.FireManager.RemoveAllFires(true);
            }
            else if (taskId == TaskId.GasLeak)
            {
                IStove[] stoves = Queries.GetObjects<IStove>(Lot);
                foreach (IStove stove in stoves)
                {
                    if (stove.HasGasLeak)
                    {
                        IScriptObject obj = stove as IScriptObject;
                        if (obj != null)
                        {
                            GameObject gameObj = obj as GameObject;
                            if (gameObj != null)
                                gameObj.ObjectDisposed -= new GameObject.ObjectDisposedEvent(OnStoveDisposed);
                        }
                        stove.StopGasLeak();
                    }

                }
            }
        }

        /// <summary>
        /// Releases the active slot if this job holds it, unlocks pre-locked doors before the base
        /// cleanup, puts out burning windows, then runs CleanUpJob.
        /// </summary>
        public override void Cleanup()
        {
            if (ActiveFireFighter.sActiveJob == this)
                ActiveFireFighter.sActiveJob = null;

            UnlockEntrances();
            base.Cleanup();

            Windows[] objs = Lot.GetObjects<Windows>();
            foreach(Windows window in objs)
            {
                if (window.IsOnFire())
                    window.ExtinguishFire();
            }

            CleanUpJob();
        }

        /// <summary>
        /// Marks setup as failed before the base shutdown, so SetupTasks will not start setup
        /// again.
        /// </summary>
        protected override void ShutDown()
        {
            mSetupState = SetupState.FinishedSetupFailure;
            base.ShutDown();
        }
        /// <summary>
        /// Finishing the window fires reopens the locked entrances; for angry gnomes, the grabbed
        /// gnome leaves the managed object list.
        /// </summary>
        public override void OnTaskComplete(TaskId taskId, GameObject target)
        {
            base.OnTaskComplete(taskId, target);

            if (taskId == TaskId.WindowFires)
            {
                UnlockEntrances();
            }
            else if (taskId == TaskId.AngryGnomes)
            {
                RemoveFromManagedObjectList(ActiveFireFighter.sGrabbedGnome);
            }
        }

        /// <summary>
        /// A live situation makes this return true at once. Otherwise, concurrent callers yield
        /// until an in-progress setup ends and then return its stored result, so setup runs at most
        /// once per job.
        /// </summary>
        public override bool SetupTasks()
        {
            if (mSituation != null)
            {
                return true;
            }

            while (mSetupState == SetupState.InProgress)
            {
                Simulator.Sleep(0);
            }

            if (mSetupState == SetupState.FinishedSetupSuccess)
            {
                return true;
            }
            else if (mSetupState == SetupState.FinishedSetupFailure)
            {
                return false;
            }

            bool result = false;
            try
            {
                mSetupState = SetupState.InProgress;
                
                // Small fires get the limited fire situation. Large fires and both earthquake
                // kinds get the large one; they also greet the active sim on the lot and collect
                // trap positions and active-household lot ids before the base setup.
                if (Id == JobId.SmallFires)
                {
                    Lot.FireManager.EmergencyFireSituation = Sims3.Gameplay.Controllers.FireManager.FireSituationTypes.Limitied;
                    StoreInvalidFireLocations();
                }
                else if (Id == JobId.LargeFires || Id == JobId.Earthquake || Id == JobId.EarthquakeSubJob)
                {
                    Lot.FireManager.EmergencyFireSituation = Sims3.Gameplay.Controllers.FireManager.FireSituationTypes.Large;
                    
                    // Make sure the active sim is greeted on the lot
                    Sim actor = Sims3.Gameplay.Actors.Sim.ActiveActor;
                    if (actor != null)
                        actor.GreetSimOnLot(Lot);

                    FindPossiblePositions();
                    StoreInvalidFireLocations();

                    // Setup list of ids for the active lots of the active household
                    ActiveSimLotIds = new List<ulong>();
                    if (Household.ActiveHousehold != null)
                    {
                        List<Sim> activeHouseholdSims = Household.ActiveHousehold.Sims;
                        foreach (Sim sim in activeHouseholdSims)
                            ActiveSimLotIds.Add(sim.LotCurrent.LotId);
                    }
                }

                // The start time is taken after the base setup, so grading counts from here. The
                // minute handler refreshes the job tracker until CleanUpJob removes it.
                bool setupResult = base.SetupTasks();
                mStartTime = SimClock.CurrentTime();
                Responder.Instance.SimMinuteChanged += new VoidEventHandler(SimMinuteChanged);

                // Sims trapped in rooms or under rubble, gathered by SetupTask, are handed to the
                // new situation.
                mSituation = FirefighterEmergencySituation.CreateFirefighterEmergencySituation(
                    Specification.mLot, mTrappedSims, mRubbleTrappedSims, this);

                // For large fires with window fires pending, each unlocked door that is outside or
                // touches room 0, and has any fire position not outdoors, is locked to nobody.
                // Those doors are kept in mPreLockedDoors until the window fires are done; without
                // window fires, earlier locks are undone now.
                if (Id == JobId.LargeFires)
                {
                    World.LotSetForceDoorVisibilityCheck(Lot.LotId, true);

                    List<TaskId> pendingTasks = PendingTasks;
                    if (pendingTasks != null && pendingTasks.Contains(TaskId.WindowFires))
                    {
                        Door[] doors = Lot.GetObjects<Door>();
                        foreach (Door door in doors)
                        {
                            if (!door.IsLocked && (door.IsOutside || door.ConnectsToRoom(0)))
                            {
                                Vector3[] points = door.GetFirePositions();
                                foreach (Vector3 point in points)
                                {
                                    if (!World.IsPositionOutside(point))
                                    {
                                        door.SetLockType(CommonDoor.tLock.Nobody);
                                        if (mPreLockedDoors == null)
                                            mPreLockedDoors = new List<Door>();
                                        mPreLockedDoors.Add(door);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        UnlockEntrances();
                    }
                }

                // The lot id list is needed only while the tasks are being set up.
                ActiveSimLotIds = null;
                result = setupResult;
            }
            finally
            {
                // This runs even if setup throws, leaving FinishedSetupFailure so later calls
                // return false instead of spinning on InProgress.
                if (result)
                {
                    mSetupState = SetupState.FinishedSetupSuccess;
                }
                else
                {
                    mSetupState = SetupState.FinishedSetupFailure;
                }
            }

            return result;
        }

        /// <summary>
        /// Called every sim minute while subscribed; it refreshes the tracker only when the active
        /// sim is an active firefighter.
        /// </summary>
        private void SimMinuteChanged()
        {
            Sim actor = Sim.ActiveActor;
            if (actor != null && actor.IsActiveFirefighter)
            {
                CareerManager mgr = actor.CareerManager;
                if (mgr != null)
                {
                    mgr.UpdateJobTrackerUI();
                }                
            }
        }

        /// <summary>
        /// A residential lot counts as occupied only if a resident is at home; a residential lot
        /// with no household counts as empty.
        /// </summary>
        private bool AnyOneHome()
        {
            if (Lot.IsResidentialLot)
            {
                Household household = Lot.Household;
                if (household != null)
                {
                    foreach (Sim sim in household.Sims)
                    {
                        if (sim.IsAtHome)
                            return true;
                    }
                }
                return false;
            }
            else
            {
                // This is not a residential lot so it always counts as occupied
                return true;
            }
        }

        /// <summary>
        /// Pay, the notice and the sting happen only when a situation exists and has at least one
        /// firefighter. Shutdown, CleanUpJob, the counter and the completion event happen in every
        /// case.
        /// </summary>
        protected override void OnCompletion()
        {
            if (ActiveFireFighter.sActiveJob == this)
                ActiveFireFighter.sActiveJob = null;

            if (mSituation != null)
            {

                bool anyOneHome = AnyOneHome();

                List<Sim> sims = mSituation.Firefighters;
                if (sims.Count > 0)
                {
                    foreach (Sim sim in sims)
                    {
                        ActiveFireFighter iter = sim.Occupation as ActiveFireFighter;
                        if (iter != null)
                        {
                            iter.CompletedAJob = true;

                            // Earthquake jobs start no return-to-station alarm; when nobody is
                            // home, the alarm is started with 1f instead of its default.
                            if (Id != JobId.Earthquake && Id != JobId.EarthquakeSubJob)
                            {
                                // If noone is home don't wait a timeout
                                if (anyOneHome)
                                    iter.StartReturnToStationAlarm();
                                else
                                    iter.StartReturnToStationAlarm(1f);
                            }

                            float xp = 0;
                            int moneyEarnedFromEmergency;
                            // XP and pay are applied only when TryGetXpAndCash finds values for
                            // this job id; the completion effect also needs the career and level
                            // static data.
                            if (iter.TryGetXpAndCash(Id, out xp, out moneyEarnedFromEmergency))
                            {
                                iter.UpdatePerformanceOrExperience(xp);

                                iter.PayOwnerSim(moneyEarnedFromEmergency, GotPaidEvent.PayType.kCareerNormalPay);
                                iter.MoneyEarnedFromLastJob = moneyEarnedFromEmergency;

                                ActiveCareerStaticData staticData = Occupation.GetOccupationStaticData(Occupation.Guid) as ActiveCareerStaticData;
                                if (staticData != null)
                                {
                                    ActiveCareerLevelStaticData levelData = Occupation.GetCurrentLevelStaticDataForActiveCareer();
                                    if (levelData != null)
                                        ActiveCareer.ShowJobCompletionXpEffect(sim, staticData.HeadlineIcon, xp, levelData.JobExperienceLowEnd, levelData.JobExperienceHighEnd, moneyEarnedFromEmergency);
                                }
                            }
                            EventTracker.SendEvent(EventTypeId.kFirefighterHandleEmergencies, sim);
                        }
                    }

                    // The notice goes to the owner's sim if that sim responded, otherwise to a
                    // random responder.
                    Sim createdSim = Occupation.OwnerDescription.CreatedSim;
                    if (createdSim == null || !sims.Contains(createdSim))
                        createdSim = RandomUtil.GetRandomObjectFromList(sims);


                    // The notice text is the job's completion line, when scoring data exists,
                    // followed by the elapsed time and the grade.
                    string tnsDesc = "";
                    FirefightingScoringData scoringData = ActiveFireFighter.GetScoringData(Id);
                    if (scoringData != null)
                        tnsDesc = Localization.LocalizeString(createdSim.IsFemale, scoringData.CompletionTnsKey) + "\n";

                    // TimeTaken includes the alarm delays, so the time shown can exceed the clock
                    // time since setup.
                    float timeTaken = TimeTaken();

                    string timeDesc = SimClockUtils.GetTextRelativeExact(TimeUnit.Hours, timeTaken, true);
                    tnsDesc += Localization.LocalizeString(createdSim.IsFemale, "Gameplay/Excel/ActiveCareers/ActiveCareers:FirefighterCompletionTNS", new object[] { timeDesc, GradeAsText });

                    // Show TNS
                    Occupation.ShowOccupationTNS(tnsDesc, createdSim, false, false);

                    if (RandomUtil.RandomChance(kChanceToReceiveThanksCall))
                    {
                        // Uses the chosen sim's occupation; the victims are read from the
                        // situation before CleanUpJob clears it.
                        ActiveFireFighter ff = createdSim.Occupation as ActiveFireFighter;
                        ff.StartGratefulSimAlarm(mSituation.Victims);
                    }

                    PlayGradeSting();
                }
            }
            
            // This does the clean up.
            this.ShutDown();
            
             // cleanup states
             this.CleanUpJob();
             
             NumJobsCompleted++;
             
             // earthquake handling.
             if (this.Id == JobId.Earthquake || this.Id == JobId.EarthquakeSubJob)
             {
                 // With the default of 3, counter values 1 and 2 push the next sub job and pass
                 // the counter along, and 3 shows the final notice.
                 if (NumJobsCompleted < kNumEarthquakeJobsToCreate)
                 {
                     ((ActiveFireFighter)Occupation).PushEarthquakeSubJob(NumJobsCompleted);
                 }
                 else
                 {
                     Sim createdSim = Occupation.OwnerDescription.CreatedSim;
                     createdSim.ShowTNSIfSelectable(TNSNames.AllEarthquakeJobsCompleted, createdSim, null, new object[] { createdSim });
                 }
             }


            //Sending the fireman event when the Job has been completed.


            EventTracker.SendEvent(new OccupationJobEvent(Sims3.Gameplay.EventSystem.EventTypeId.kOccupationJobCompleted, this));


        }

        /// <summary>
        /// Applies only when the owner is selectable. It shows a failure notice, costs
        /// kXpLoseForJobFailing XP unless the sim is a professional slacker, and plays the low
        /// sting.
        /// </summary>
        protected override void TimeoutOccurred()
        {
            if (!Occupation.IsOwnerSelectable())
            {
                return;
            }

            Sim createdSim = Occupation.OwnerDescription.CreatedSim;
            bool isProfessionalSlacker = createdSim.HasTrait(TraitNames.ProfessionalSlacker);
            string tnsDesc = LocalizeString(createdSim.IsFemale, isProfessionalSlacker ? kFailureSlackerTns : kFailureTns, new object[0]);
            
            Occupation.ShowOccupationTNS(tnsDesc, createdSim, false, false);

            // no performance loss for professional slackers
            if (!isProfessionalSlacker)
            {
                XpBasedCareer occupation = Occupation as XpBasedCareer;
                if (occupation != null)
                    occupation.UpdateXp(kXpLoseForJobFailing);
            }

            Audio.StartSound(kGradeLoSting);
        }

        /// <summary>
        /// Keeps the map tag visible only while the active sim is on a lot other than the emergency
        /// lot.
        /// </summary>
        public override bool AlwaysShowMapTag()
        {
            Sim actor = Sim.ActiveActor;
            if (actor != null)
            {
                if (actor.LotCurrent != this.Lot)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Going to work means running RespondToEmegency with the emergency lot as target.
        /// </summary>
        public override void GetInteractionDefinitionAndTargetToGoToWork(out InteractionDefinition definition, out GameObject target)
        {
            definition = RespondToEmegency.Singleton;
            target = this.Lot;
        }

        /// <summary>
        /// Reads the improved-alarm upgrade from the first fire station alarm on the activating
        /// sim's lot; world lots and lots without an alarm leave bQuickResponse unchanged.
        /// </summary>
        public override void OnSimActivatedJob(Sim actor)
        {
            Lot lot = actor.LotCurrent;
            if (lot != null && !lot.IsWorldLot)
            {
                FireStationAlarm[] alarms = lot.GetObjects<FireStationAlarm>();
                if (alarms != null && alarms.Length > 0)
                {
                    bQuickResponse = alarms[0].Upgradable.ImprovedFireAlarm;
                }                
            }

        }

        /// <summary>
        /// The job that holds the active slot skips the base end-of-day handling.
        /// </summary>
        public override void FinishDayAtWork()
        {
            if (this != ActiveFireFighter.sActiveJob)
                base.FinishDayAtWork();
        }

        public List<TaskId> ForceCompletedTasks
        {
            get { return mForceCompletedTasks; }
        }

        /// <summary>
        /// After loading, the first job with an enabled map tag claims the active slot if it is
        /// empty.
        /// </summary>
        public override void PersistPostLoad()
        {
            base.PersistPostLoad();
            if (ActiveFireFighter.sActiveJob == null && this.MapTagEnabled)
                ActiveFireFighter.sActiveJob = this;

        }

        #region Load Fixup
        /// <summary>
        /// Resubscribes the minute handler after loading, but only for the active, set-up job with
        /// its map tag shown, matching the subscription made in SetupTasks.
        /// </summary>
        public override void OnLoadFixup()
        {
            base.OnLoadFixup();

            if (ActiveFireFighter.sActiveJob == this && MapTagEnabled && HasBeenSetup)
            {
                Responder.Instance.SimMinuteChanged += new VoidEventHandler(SimMinuteChanged);
            }
        }
        #endregion
        #region Private helper functions

        /// <summary>
        /// Rooms smaller than kMinSizeRoomForSmallFire are left out, and "fireRubblePile" is passed
        /// along to the position search.
        /// </summary>
        private void FindPossiblePositions()
        {
            mPossiblePlacementPositions = Lot.GetRoutableIndoorPositions(Occupation.OwnerDescription.CreatedSim, (uint)kMinSizeRoomForSmallFire,
                "fireRubblePile", ProductVersion.EP3);
        }

        /// <summary>
        /// Returns a random spot on the job lot where a fire can go and the owner's sim can route
        /// to within 0.5 units. It returns Vector3.Invalid when the owner has no sim or every try
        /// fails. A temporary fire tile is made out of world only to test spots and is destroyed at
        /// the end.
        /// </summary>
        private Vector3 FindIsolatedFirePosition()
        {
            Vector3 position = Vector3.Invalid;
            Sim sim = Occupation.OwnerDescription.CreatedSim;
            if (sim != null)
            {
                // make sure sim is on the lot.
                Lot lot = Lot;
                sim.GreetSimOnLot(lot);
                ulong lotLidID = lot.LotId;

                bool isSkyscraper = lot.HasVirtualResidentialSlots;

                IGameObject newFire = GlobalFunctions.CreateObjectOutOfWorld("FireTile");
                Route route = sim.CreateRoute();
                LotLocation lotLoc = LotLocation.Invalid;

                // Inside-only tries come first (10 on skyscraper lots, 5 otherwise), then five
                // tries that may use outside positions; a normal lot therefore gets at most 5 + 5
                // = 10 attempts.
                int tries = (isSkyscraper) ? 10 : 5;
                bool useOutside = false;

                while (position == Vector3.Invalid && (useOutside == false || tries > 0))
                {
                    Vector3 curPosition = lot.GetRandomPosition(true, useOutside);

                    bool isLocationOutsideRoutableArea = false;
                    // On skyscraper lots, a spot in a hidden or fogged room is rejected before any
                    // routing test.
                    if (isSkyscraper)
                    {
                        // For skyscrapers we need to check if the room this is in is an entyire floor that is a hidden room, or a fogged apartment.
                        World.GetLotLocation(curPosition, ref lotLoc);
                        int roomID = World.GetRoomId(lotLidID, lotLoc);
                        if (lot.IsRoomHidden(roomID) || TombRoomManager.IsPointInAFoggedRoom(curPosition))
                        {
                            // Fires won't be created in hidden rooms.
                            isLocationOutsideRoutableArea = true;
                        }
                    }

                    if (!isLocationOutsideRoutableArea)
                    {
                        Vector3 normal = RandomUtil.GetRandomDirXZ();
                        // A spot is rejected only when a good location was found and the route to
                        // it fails; if FindGoodLocationInSameRoom fails, the unadjusted spot goes
                        // on to the weather check.
                        if (GlobalFunctions.FindGoodLocationInSameRoom(newFire, ref curPosition, ref normal, false))
                        {
                            if (!route.PlanToPointRadius(curPosition, 0.5f).Succeeded())
                            {
                                isLocationOutsideRoutableArea = true;
                            }
                        }
                    }

                    // Skip candidate cells that are not sheltered from the current precipitation
                    if (!isLocationOutsideRoutableArea)
                        if (SeasonsManager.Enabled && SeasonsManager.CurrentWeather == Weather.Rain)
                            if (!SeasonsManager.IsShelteredFromPrecipitation(curPosition))
                                isLocationOutsideRoutableArea = true;

                    if (!isLocationOutsideRoutableArea)
                    {
                        position = curPosition;
                        break;
                    }

                    tries--;
                    // Switches to the outside phase once the inside tries run out; when the
                    // outside tries also reach zero, the loop condition ends the search.
                    if (tries == 0 && !useOutside)
                    {
                        useOutside = true;
                        tries = 5;
                    }
                }

                // This destroy will remove the object from the world.  Need to explicitly use the interface in order to avoid an ambiguious destroy in the IGameObject interface.
                ((IScriptObject)(newFire)).Destroy();
            }

            return position;
        }

        /// <summary>
        /// Only the bottom and top slot positions of each staircase are recorded.
        /// </summary>
        private void StoreInvalidFireLocations()
        {
            Stairs[] stairs = Lot.GetObjects<Stairs>();
            if (stairs!=null && stairs.Length > 0)
            {
                InvalidFireLocations = new List<LotLocation>();

                foreach (Stairs stair in stairs)
                {
                    LotLocation loc = LotLocation.Invalid;
                    World.GetLotLocation(stair.GetPositionOfSlot(Sims3.Gameplay.Core.Stairs.RoutingSlots.Stairs_Bottom0), ref loc);
                    InvalidFireLocations.Add(loc);

                    World.GetLotLocation(stair.GetPositionOfSlot(Sims3.Gameplay.Core.Stairs.RoutingSlots.Stairs_Top0), ref loc);
                    InvalidFireLocations.Add(loc);
                }
            }
        }

        /// <summary>
        /// First looks for an untrapped member of the lot's household who is home, not at work,
        /// alive and without an active role, taking the first match in household order;
        /// childOrOlder also excludes toddlers and younger.
        /// </summary>
        private Sim FindSimToTrap(bool childOrOlder)
        {
            List<Sim> householdSims = Lot.Household.Sims;
            foreach (Sim sim in householdSims)
            {
                SimDescription simDescription = sim.SimDescription;
                if (sim.IsAtHome && !sim.IsAtWork && !simDescription.HasActiveRole && !simDescription.IsDead)
                {
                    if (!childOrOlder || !simDescription.ToddlerOrBelow)
                    {
                        if (mTrappedSims == null || !mTrappedSims.Contains(sim))
                        {
                            if (mRubbleTrappedSims == null || !mRubbleTrappedSims.Contains(sim))
                            {
                                return sim;
                            }
                        }
                    }
                }
            }

            // Failing that, picks at random among human sims of other non-special, non-active
            // households. Each must be valid, alive, not a service sim, without an active role and
            // older than toddler, and must be instantiated, not at work, not already trapped, and
            // not on a lot where an active household sim stood at setup. Returns null if none
            // qualify.
            List<Sim> sims = new List<Sim>();
            List<SimDescription> descriptions = Household.EveryHumanSimDescription();
            foreach (SimDescription desc in descriptions)
            {
                if (desc.IsValidDescription
                    && !desc.IsDead
                    && !desc.IsServicePerson
                    && !desc.HasActiveRole
                    && !desc.Household.IsSpecialHousehold
                    && !desc.Household.IsActive
                    && !desc.ToddlerOrBelow)
                {
                    Sim sim = desc.CreatedSim;
                    if (sim != null && !sim.IsAtWork)
                    {
                        Lot lot = sim.LotCurrent;
                        if (lot == null || !ActiveSimLotIds.Contains(lot.LotId) )
                        {
                            if (mTrappedSims == null || !mTrappedSims.Contains(sim))
                            {
                                if (mRubbleTrappedSims == null || !mRubbleTrappedSims.Contains(sim))
                                {
                                    sims.Add(sim);
                                }
                            }
                        }
                    }
                }

            }

            if (sims.Count > 0)
                return RandomUtil.GetRandomObjectFromList(sims);

            return null;
        }

        /// <summary>
        /// Locks the doors of a room and, through non-door portals, of the rooms it connects to.
        /// Each room id is visited only once, and room 0 is never entered.
        /// </summary>
        private void LockDoorsInRoom(int roomId, List<int> traversedRooms)
        {
            if (traversedRooms.Contains(roomId) || roomId == 0)
                return;
            
            traversedRooms.Add(roomId);

            List<IPortalConnectionObject> objs = Lot.GetObjectsInRoom<IPortalConnectionObject>(roomId);
            foreach( IPortalConnectionObject obj in objs)
            {
                Door door = obj as Door;
                if (door != null)
                {
                    // We don't want to lock entrances used by other reasons.
                    if (!door.IsLocked && !(door is IAmNotAFrontDoor))
                    {
                        door.SetLockType(CommonDoor.tLock.Nobody);
                        // This door can't be broken down.
                        if (door is IBreakDoorNotAllowed)
                        {
                            if (mPreLockedDoors == null)
                                mPreLockedDoors = new List<Door>();
                            mPreLockedDoors.Add(door);
                        }
                        else
                        {
                            door.StartEffect(Door.kBreakDownLockedEffect);
                        }
                    }
                }
                else
                {
                    // Doors do not carry the search further; only other portal objects lead it
                    // into neighboring rooms.
                    int[] connectingRooms = obj.GetRoomConnections();

                    foreach (int connectingRoom in connectingRooms)
                    {
                        // GetRoomConnections doesn't give a room with a room object
                        if (connectingRoom != roomId)
                            LockDoorsInRoom(connectingRoom, traversedRooms);
                    }
                }
            }
        }

        /// <summary>
        /// A band matches when the time is above its lower edge and at or below its upper edge;
        /// with GradeATime 60 and GradeBTime 90, 60 minutes is A and 75 is B. Before setup or
        /// without scoring data the grade is A, and a death is always F.
        /// </summary>
        private Grade CurrentGrade()
        {
            if (mStartTime.Ticks == 0)
                return Grade.GradeA;

            FirefightingScoringData scoringData = ActiveFireFighter.GetScoringData(Id);
            if (scoringData == null)
                return Grade.GradeA;

            // A trapped sim's death grades F whatever the time taken.
            if (bSimHasDied)
                return Grade.GradeF;

            float timeTaken = TimeTaken();
            if (IsBetweenGradeTime(timeTaken, 0, scoringData.GradeATime))
            {
                return Grade.GradeA;
            }
            else if (IsBetweenGradeTime(timeTaken, scoringData.GradeATime, scoringData.GradeBTime))
            {
                return Grade.GradeB;
            }
            else if (IsBetweenGradeTime(timeTaken, scoringData.GradeBTime, scoringData.GradeCTime))
            {
                return Grade.GradeC;
            }
            else if (IsBetweenGradeTime(timeTaken, scoringData.GradeCTime, scoringData.GradeDTime))
            {
                return Grade.GradeD;
            }

            // Past GradeDTime the grade is D; a death has already graded F above.
            if (!bSimHasDied)
                return Grade.GradeD;

            return Grade.GradeF;
        }

        private void PlayGradeSting()
        {
            Grade grade = CurrentGrade();
            switch (grade)
            {
                case Grade.GradeA:
                case Grade.GradeB:
                {
                    Audio.StartSound(kGradeHiSting);
                    break;
                }
                case Grade.GradeC:
                case Grade.GradeD:
                {
                    Audio.StartSound(kGradeMedSting);
                    break;
                }
                default:
                {
                    Audio.StartSound(kGradeLoSting);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the caption key from the enum name, for example "Ui/Caption/HUD/School:GradeC".
        /// </summary>
        private string GradeAsText
        {
            get
            {
                Grade grade = CurrentGrade();
                return Localization.LocalizeString("Ui/Caption/HUD/School:" + grade, new object[0]);
            }
        }

        /// <summary>
        /// Elapsed minutes since setup, plus kMinToAddToInitialTime without a quick-response alarm,
        /// plus the maintenance delay; 20 minutes elapsed with no upgrade and a delay of 9 gives 20
        /// + 15 + 9 = 44.
        /// </summary>
        private float TimeTaken()
        {
            float minutes = SimClock.ElapsedTime(TimeUnit.Minutes, mStartTime);
            if (!bQuickResponse)
                minutes += kMinToAddToInitialTime;

            minutes += mAdditonalAlarmDelay;

            return minutes;
        }

        private bool IsBetweenGradeTime(float min, float minTime, float maxTime)
        {
            return min > minTime && min <= maxTime;
        }

        /// <summary>
        /// Called from both Cleanup and OnCompletion; mSituation is nulled after Exit, so a second
        /// call skips the situation exit.
        /// </summary>
        protected virtual void CleanUpJob()
        {
            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            Responder.Instance.SimMinuteChanged -= new VoidEventHandler(SimMinuteChanged);

            // A death during the job calls the reaper service to the lot.
            if (bSimHasDied)
            {
                GrimReaper.Instance.MakeServiceRequest(Lot, true, ObjectGuid.InvalidObjectGuid);
            }

            if (mSituation != null)
            {
                mSituation.Exit();
                mSituation = null;
            }

            // Every active firefighter in the active household has the alarm flag cleared and this
            // job's map tag removed.
            Household currentHoushold = Household.ActiveHousehold;
            if (currentHoushold != null)
            {
                foreach (Sim sim in currentHoushold.Sims)
                {
                    ActiveFireFighter ff = sim.Occupation as ActiveFireFighter;
                    if (ff != null)
                    {
                        ff.ActivateAlarm = false;

                        MapTagManager mapTagManager = sim.MapTagManager;
                        if (mapTagManager != null)
                            mapTagManager.RemoveActiveCareerJobMapTag(this);
                    }
                }
            }
            

              FireManager fireMgr = Lot.FireManager;            
              fireMgr.RemoveAllFires(true);
             // Make sure that normal fire clean up will work if more fire tasks were added.
              fireMgr.EmergencyFireSituation = FireManager.FireSituationTypes.None;
              
                // On large-fire lots, every locked door not marked IAmNotAFrontDoor is unlocked
                // and its effect stopped, including the doors LockDoorsInRoom locked.
                if (Id == JobId.LargeFires)
              {
                  World.LotSetForceDoorVisibilityCheck(Lot.LotId, false);
                  Door[] doors = Lot.GetObjects<Door>();
                  foreach (Door door in doors)
                  {
                      // Only unlock doors for firestation doors or doors we locked
                      if (!(door is IAmNotAFrontDoor) && door.IsLocked)
                      {
                          door.SetLockType(CommonDoor.tLock.Anybody);
                          door.StopEffect();
                      }
                  }
              }

              // Station alarms on every lot are stopped only when no job holds the active slot.
              if (ActiveFireFighter.sActiveJob == null)
              {
                  FireStationAlarm[] objs = Queries.GetObjects<FireStationAlarm>();
                  if (objs != null && objs.Length > 0)
                  {
                      foreach (FireStationAlarm obj in objs)
                          obj.StopAlarm();
                  }
              }

              AlarmManager.Global.RemoveAlarm(mEarthquakeAlarm);
              mEarthquakeAlarm = AlarmHandle.kInvalidHandle;


              // Clearing the handle lets StartFireCompleteAlarm arm a new check.
              AlarmManager.Global.RemoveAlarm(mSendCompletedFireTaskAlarm);
              mSendCompletedFireTaskAlarm = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// Reopens only doors that are still locked and not destroyed, then drops the list so a
        /// second call does nothing.
        /// </summary>
        public void UnlockEntrances()
        {
            if (mPreLockedDoors != null)
            {
                foreach (Door door in mPreLockedDoors)
                {
                    if (door.IsLocked && !door.HasBeenDestroyed)
                    {
                        door.SetLockType(CommonDoor.tLock.Anybody);
                    }
                }
                mPreLockedDoors.Clear();
                mPreLockedDoors = null;
            }
        }

        /// <summary>
        /// Two strings for the tracker: the elapsed time text and the grade caption.
        /// </summary>
        public List<string> GetCurrentProgressText()
        {
            return new List<string>(new string[] {
                SimClockUtils.GetTextRelativeExact(TimeUnit.Hours, TimeTaken(), true),
                Localization.LocalizeString("Ui/Caption/HUD/School:GradeTitle", new object[] { GradeAsText }) } );
        }

        /// <summary>
        /// The death of a trapped or rubble-trapped sim marks the grade F and drops that task. The
        /// job fails only if no sim in that list, the dead one included, is teen or older and can
        /// still be killed. Finding such a sim returns at once, so the rubble list is not checked
        /// in that call.
        /// </summary>
        public void SimDied(Sim diedSim)
        {
            if (bFailedJob)
                return;

            if (mTrappedSims != null && mTrappedSims.Contains(diedSim))
            {
                bSimHasDied = true;

                PendingTasks.Remove(TaskId.TrappedSims);
                Tasks.Remove(TaskId.TrappedSims);
                foreach (Sim sim in mTrappedSims)
                {
                    SimDescription simDescription = sim.SimDescription;
                    if (simDescription.TeenOrAbove && sim.CanBeKilled())
                        return;
                }

                bFailedJob = true;
            }

            if (mRubbleTrappedSims != null && mRubbleTrappedSims.Contains(diedSim))
            {
                bSimHasDied = true;

                PendingTasks.Remove(TaskId.TrappedRubble);
                Tasks.Remove(TaskId.TrappedRubble);
                foreach (Sim sim in mRubbleTrappedSims)
                {
                    SimDescription simDescription = sim.SimDescription;
                    if (simDescription.TeenOrAbove && sim.CanBeKilled())
                        return;
                }

                bFailedJob = true;
            }
        }

        /// <summary>
        /// Disposal of a leaking stove counts as the owner's sim completing GasLeak.
        /// </summary>
        private void OnStoveDisposed(GameObject objectToDispose)
        {
            Occupation.SimCompletedTask(Occupation.OwnerDescription.CreatedSim, TaskId.GasLeak, null);
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        virtual internal void PushOnLotInteraction(Sim Actor, Sim[] passengers)
        {
        }

        /// <summary>
        /// Arms at most one pending check, and only while a fire task is still among the tasks.
        /// </summary>
        public void StartFireCompleteAlarm()
        {
            if (mSendCompletedFireTaskAlarm == AlarmHandle.kInvalidHandle)
            {
                List<TaskId> tasks = Tasks;
                if (tasks.Contains(TaskId.IsolatedFires) || tasks.Contains(TaskId.Fires))
                {
                    mSendCompletedFireTaskAlarm = AlarmManager.Global.AddAlarm(15f, TimeUnit.Minutes, new AlarmTimerCallback(OnForceSendCompleteFireTaskAlarmCallback), "Auto complete fire tas if still not complete", AlarmType.AlwaysPersisted,  Occupation.OwnerDescription.CreatedSim);
                }
            }
        }

        /// <summary>
        /// Runs fifteen minutes after arming. If the lot has no fire, the remaining fire tasks are
        /// recorded in mForceCompletedTasks and completed for the owner's sim. The handle is
        /// cleared either way, so StartFireCompleteAlarm can arm again.
        /// </summary>
        public void OnForceSendCompleteFireTaskAlarmCallback()
        {
            if (Lot.FireManager.NoFire)
            {
                Sim sim = Occupation.OwnerDescription.CreatedSim;
                if (sim != null)
                {
                    List<TaskId> tasks = this.Tasks;
                    if (tasks.Contains(TaskId.IsolatedFires))
                    {
                        Lazy.Add<List<TaskId>, TaskId>(ref mForceCompletedTasks, TaskId.IsolatedFires);
                        Occupation.SimCompletedTask(sim, TaskId.IsolatedFires, null);
                    }
                    if (tasks.Contains(TaskId.Fires))
                    {
                        Lazy.Add<List<TaskId>, TaskId>(ref mForceCompletedTasks, TaskId.Fires);
                        Occupation.SimCompletedTask(sim, TaskId.Fires, null);
                    }
                }
            }
            mSendCompletedFireTaskAlarm = AlarmHandle.kInvalidHandle;
        }
        #endregion

    }
}
