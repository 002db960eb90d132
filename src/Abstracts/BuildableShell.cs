using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class BuildableShell : ShellWithDoor, IBecameActiveLotListener
    {
        /// <summary>
        /// Shared by the daily shell-day alarm in OnStartup and by the day/night test in
        /// InitializeSound, so both agree on when shell daytime begins. With the default of 0,
        /// daytime starts exactly at sunrise.
        /// </summary>
        [Tunable]
        [TunableComment("delta (in hours) from sunrise for triggering day non-shell specific sounds")]
        public static float kShellDaySoundsDelta = 0;
        [Tunable]
        [TunableComment("delta (in hours) from sunset for triggering night non-shell specific sounds")]
        public static float kShellNightSoundsDelta = 0;

        /// <summary>
        /// The four shell ambience names are turned into Sound objects only by InitializeSound, and
        /// only when ShouldPlayAmbient allows it. Renaming one changes the sound for every shell.
        /// </summary>
        [Tunable]
        [TunableComment("Day Shell Sounds that all shells play. Played from the top of buildings.")]
        public static string kShellDayTopSound = "city_day_lp";
        [Tunable]
        [TunableComment("Night Shell Sounds that all shells play. Played from the top of buildings.")]
        public static string kShellNightTopSound = "city_night_lp";
        [Tunable]
        [TunableComment("Day Shell Sounds that all shells play. Played from the bottom of buildings.")]
        public static string kShellDayBottomSound = "city_day_lo_lp";
        [Tunable]
        [TunableComment("Night Shell Sounds that all shells play. Played from the bottom of buildings.")]
        public static string kShellNightBottomSound = "city_night_lo_lp";

        /// <summary>
        /// Read as minutes, because every use passes TimeUnit.Minutes. With 2, a day sound that
        /// replaces a playing night sound starts two minutes after the night sound is stopped.
        /// </summary>
        [Tunable]
        [TunableComment("delay between stopping one set of sounds, and starting the next.  Used to(hopefully) prevent overlap")]
        public static float kSoundChangeDelayDelta = 2;

        // Sound members
        Sound mShellAmbienceDayTopSoundObj;
        Sound mShellAmbienceNightTopSoundObj;
        Sound mShellAmbienceDayBottomSoundObj;
        Sound mShellAmbienceNightBottomSoundObj;
        /// <summary>
        /// The four mShellAmbience objects are created together in InitializeSound and last until
        /// Dispose. mDaySoundObj and mNightSoundObj come from Tuning.kDaySounds and kNightSounds
        /// and exist only between OnBecameActiveLot and OnBecameInactiveLot, so any of the six may
        /// be null when a callback runs.
        /// </summary>
        Sound mDaySoundObj;
        Sound mNightSoundObj;

        /// <summary>
        /// Extra tunable data for this building. All lights are exxed with this data, for now.
        /// </summary>
        public class BuildableShellTuning
        {
            [TunableComment("whether the shell is a penthouse building")]
            public bool kIsPenthouse = false;
            /// <summary>
            /// Each times array holds hour offsets that are added to the sunrise or sunset hour.
            /// Entries pair by index with the matching delay array, and a missing delay entry falls
            /// back to 1 hour in UpdateLightAlarms. For example, kLowTimesFromSunset {-2} with
            /// delay {2} and sunset at 20 gives a low-lighting alarm at 18 plus a random extra
            /// delay up to 2 hours.
            /// </summary>
            [TunableComment("times (in hours) at whitch light material state returns to default delta from Sunrise")]
            public float[] kDefaultTimesFromSunrise = new float[] { -1 };
            [TunableComment("max delay ( in hours) at witch light material state returns to default delta from Sunrise, must match up to previous 1:1")]
            public float[] kDefaultDelayTimesFromSunrise = new float[] { 1 };
            [TunableComment("times (in hours) at whitch light material state returns to low delta from Sunrise")]
            public float[] kLowTimesFromSunrise = new float[] { -3 };
            [TunableComment("max delay ( in hours) at witch light material state returns to low delta from Sunrise, must match up to previous 1:1")]
            public float[] kLowDelayTimesFromSunrise = new float[] { 1 };
            [TunableComment("times (in hours) at whitch light material state returns to high delta from Sunrise")]
            public float[] kHighTimesFromSunrise = new float[] {};
            [TunableComment("max delay ( in hours) at witch light material state returns to high delta from Sunrise, must match up to previous 1:1")]
            public float[] kHighDelayTimesFromSunrise = new float[] {};
            [TunableComment("times (in hours) at whitch light material state returns to default delta from Sunset")]
            public float[] kDefaultTimesFromSunset = new float[] {};
            [TunableComment("max delay ( in hours) at witch light material state returns to default delta from Sunset, must match up to previous 1:1")]
            public float[] kDefaultDelayTimesFromSunset = new float[] {};
            [TunableComment("times (in hours) at whitch light material state returns to low delta from Sunset")]
            public float[] kLowTimesFromSunset = new float[] { -2 };
            [TunableComment("max delay ( in hours) at witch light material state returns to low delta from Sunset, must match up to previous 1:1")]
            public float[] kLowDelayTimesFromSunset = new float[] { 2 };
            [TunableComment("times (in hours) at whitch light material state returns to high delta from Sunset")]
            public float[] kHighTimesFromSunset = new float[] { 3 };
            [TunableComment("max delay ( in hours) at witch light material state returns to high delta from Sunset, must match up to previous 1:1")]
            public float[] kHighDelayTimesFromSunset = new float[] { 3 };

            /// <summary>
            /// These deltas set both the daily alarms that start the neighbour sounds and the
            /// night/day split in OnBecameActiveLot. With sunrise at 6 and a delta of 3, day sounds
            /// begin at 9.
            /// </summary>
            [TunableComment("delta( in hours) from sunrise for triggering day sounds")]
            public float kDaySoundsDelta = 3;
            [TunableComment("delta( in hours) from sunset for triggering night sounds")]
            public float kNightSoundsDelta = 1;

            [TunableComment("Day Sounds, currently shell_apt_exp_day_plist or shell_apt_cheap_day_plist")]
            public string kDaySounds = "shell_apt_cheap_day_plist";
            [TunableComment("Night Sounds, currently shell_apt_exp_night_plist or shell_apt_cheap_night_plist")]
            public string kNightSounds = "shell_apt_cheap_night_plist";

            /// <summary>
            /// Added to the ground-level height at the shell's x/z when the neighbour day or night
            /// sound is started, so it sets how high above ground those sounds are placed.
            /// </summary>
            [TunableComment("Vertical Sound Displacement (so penthouse appts neighbor noise is from below), normal can be middle of floor.")]
            public float kVerticalSoundDisplacement = 3;

            [TunableComment("Number of floors.")]
            public int kNumberOfFloors = 35;
            [TunableComment("Number of rooms per floor. Don't exceed 99.")]
            public int kNumberOfRoomsPerFloor = 12;

            /// <summary>
            /// PlaceDoor creates the door object from this name together with
            /// kShellDoorProductVersion.
            /// </summary>
            [TunableComment("Door for the shell")]
            public string kShellDoor = "shellDoorMetalGlass";
            [TunableComment("Product version of the door for the shell")]
            public ProductVersion kShellDoorProductVersion = (ProductVersion)32u;
        }
        /// <summary>
        /// Buildable building's tunings. Should be overriden by each of the tunable 
        /// buildable buildings.
        /// </summary>
        public abstract BuildableShellTuning Tuning
        {
            // Read on almost every alarm and sound callback, so a subclass must return a usable
            // object from OnStartup onward.
            get;
        }

        public override void OnStartup()
        {
            // Runs before anything else so the lighting alarms exist from the start. Times already
            // past today are skipped until the midnight re-run, so the Dystopia check below sets
            // the initial material directly.
            UpdateLightAlarms();

            if (IsInDystopiaWorld())
                SetMaterial("Distopia");

            // Initialize the Ambience playback
            InitializeSound();
            
            // If there are normal sounds, set them to play
            if (string.IsNullOrEmpty(Tuning.kDaySounds) == false || string.IsNullOrEmpty(Tuning.kNightSounds) == false)
            {
                // AddAlarmDay repeats daily on every weekday. NeverPersisted alarms are not saved,
                // so each startup schedules them again. These two are added only when at least one
                // neighbour sound name is set.
                this.AddAlarmDay(World.GetSunriseTime() + Tuning.kDaySoundsDelta, DaysOfTheWeek.All,
                    new AlarmTimerCallback(StartDaySound), "BuildableShell: Start Day Sounds", AlarmType.NeverPersisted);
                this.AddAlarmDay(World.GetSunsetTime() + Tuning.kNightSoundsDelta, DaysOfTheWeek.All,
                    new AlarmTimerCallback(StartNightSound), "BuildableShell: Start Night Sounds", AlarmType.NeverPersisted);            
            }

            // All buildables start playing the ambient shellness sounds here
            this.AddAlarmDay(World.GetSunriseTime() + kShellDaySoundsDelta, DaysOfTheWeek.All,
                new AlarmTimerCallback(StartShellDaySound), "BuildableShell: Start Shell Day Sounds", AlarmType.NeverPersisted);
            // The shell ambience alarms are added regardless of tuning. If the sounds were never
            // created, StartShellDaySound and StartShellNightSound do nothing because
            // ShellSoundInited is false.
            this.AddAlarmDay(World.GetSunsetTime() + kShellNightSoundsDelta, DaysOfTheWeek.All,
                new AlarmTimerCallback(StartShellNightSound), "BuildableShell: Start Shell Night Sounds", AlarmType.NeverPersisted);

            // These let a Sim visit the shell, alone or with others. Whether a visit is possible
            // is decided per Sim by CanVisitShell.
            AddInteraction(VisitShell.Singleton);
            AddInteraction(VisitShellWith.Singleton);

            SetVisibility(IsVisible);

            // Subscribes OnEnterOrExitMapView to the camera's map-view toggle callback.
            CameraController.OnCameraMapViewEnabledCallback += OnEnterOrExitMapView;
        }

        /// <summary>
        /// Add custom cheat interactions
        /// </summary>
        /// <param name="cheatInteractions">List to add cheat interactions to</param>
        protected override void AddCheatInteractions(List<InteractionDefinition> cheatInteractions)
        {
            // Both cheats are added ahead of whatever the base class contributes.
            cheatInteractions.Add(ResetAllSlottedSims.Singleton);
            cheatInteractions.Add(ResetAllBuildableShellDoors.Singleton);

            base.AddCheatInteractions (cheatInteractions);
        }

        #region Cheats

        /// <summary>
        /// Cheat whose Run makes a single call to
        /// Household.FindSuitableServiceAndTownieAccomodations(true) and always reports success.
        /// Its definition's Test always returns true.
        /// </summary>
        private sealed class ResetAllSlottedSims : ImmediateInteraction<IActor, Shell>
        {
            // Fields
            private const string sLocalizationKey = "Gameplay/Abstracts/BuildableShell/ResetAllSlottedSims";

            // Methods
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Abstracts/BuildableShell/ResetAllSlottedSims:" + name, parameters);
            }

            protected override bool Run()
            {
                Household.FindSuitableServiceAndTownieAccomodations(true);
                return true;
            }

            // Nested Types
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, Shell, ResetAllSlottedSims>
            {
                // Methods
                protected override string GetInteractionName(IActor a, Shell target, InteractionObjectPair interaction)
                {
                    return ResetAllSlottedSims.LocalizeString("ResetAllSlottedSims", new object[0]);
                }

                protected override bool Test(IActor a, Shell target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            // Properties
            public static readonly InteractionDefinition Singleton = new ResetAllSlottedSims.Definition();
        }

        /// <summary>
        /// Cheat that rebuilds shell doors across the whole world. On every lot it destroys each
        /// DoorBuildableShell, then asks each of the lot's buildable shells to PlaceDoor.
        /// Destroying first lets PlaceDoor's empty-slot check pass for doors that were removed.
        /// </summary>
        private sealed class ResetAllBuildableShellDoors : ImmediateInteraction<IActor, Shell>
        {
            // Fields
            private const string sLocalizationKey = "Gameplay/Abstracts/BuildableShell/ResetAllBuildableShellDoors";

            // Methods
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Abstracts/BuildableShell/ResetAllBuildableShellDoors:" + name, parameters);
            }

            protected override bool Run()
            {
                // Works on every lot in LotManager.AllLots, not only the lot of the targeted
                // shell.
                foreach (Lot lot in LotManager.AllLots)
                {
                    foreach (DoorBuildableShell door in lot.GetObjects<DoorBuildableShell>())
                    {
                        door.Destroy();
                    }
                    foreach (BuildableShell shell in lot.BuildableShells)
                    {
                        shell.PlaceDoor();
                    }
                }
                return true;
            }

            // Nested Types
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, Shell, ResetAllBuildableShellDoors>
            {
                // Methods
                protected override string GetInteractionName(IActor a, Shell target, InteractionObjectPair interaction)
                {
                    return ResetAllBuildableShellDoors.LocalizeString("ResetAllBuildableShellDoors", new object[0]);
                }

                protected override bool Test(IActor a, Shell target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            // Properties
            public static readonly InteractionDefinition Singleton = new ResetAllBuildableShellDoors.Definition();
        }
        #endregion

        public override void Dispose()
        {
            // Each field is set to null after disposal, because pending delayed alarms such as
            // DoStartDaySound and DoStartShellDaySound check for null or ShellSoundInited before
            // using the sound objects.
            if (mShellAmbienceDayTopSoundObj != null)
            {
                mShellAmbienceDayTopSoundObj.Dispose();
                mShellAmbienceDayTopSoundObj = null;
            }
            if (mShellAmbienceNightTopSoundObj != null)
            {
                mShellAmbienceNightTopSoundObj.Dispose();
                mShellAmbienceNightTopSoundObj = null;
            }
            if (mShellAmbienceDayBottomSoundObj != null)
            {
                mShellAmbienceDayBottomSoundObj.Dispose();
                mShellAmbienceDayBottomSoundObj = null;
            }
            if (mShellAmbienceNightBottomSoundObj != null)
            {
                mShellAmbienceNightBottomSoundObj.Dispose();
                mShellAmbienceNightBottomSoundObj = null;
            }
            if (mDaySoundObj != null)
            {
                mDaySoundObj.Dispose();
                mDaySoundObj = null;
            }
            if (mNightSoundObj != null)
            {
                mNightSoundObj.Dispose();
                mNightSoundObj = null;
            }
            // The base Dispose runs last, after all sound objects held here are released.
            base.Dispose();
        }

        public void OnLotBecameSelected()
        {
            // To fix the issue with building shells not being visible if not in a draw distance
            // Also fixes other issues with high altitudes
            World.ObjectSetNeverFade(this.ObjectId, true);
        }

        public void OnLotBecameUnselected()
        {
            // To fix the issue with building shells not being visible if not in a draw distance
            // Also fixes other issues with high altitudes
            World.ObjectSetNeverFade(this.ObjectId, false);
        }

        /// <summary>
        /// Add Alarm With RandomDelta value
        /// </summary>
        private void AddAlarmWithRandomDelta(float hourBase, float maxDelta, AlarmTimerCallback callback, string alarmName)
        {
            // Schedules a one-shot alarm only for hours still ahead today and skips hours already
            // past. For example, with hourBase 5 (sunrise 6 minus 1) at current hour 3, the alarm
            // is set 2 hours ahead plus a random amount from RandomUtil.GetFloat(maxDelta). At
            // current hour 7 nothing is scheduled.
            float currentHour = SimClock.HoursPassedOfDay;
            float multiplyedBase = hourBase - currentHour;
            if(multiplyedBase < 0)
                return;
            multiplyedBase += RandomUtil.GetFloat(maxDelta);
            AddAlarm(multiplyedBase, TimeUnit.Hours, callback, alarmName, AlarmType.NeverPersisted);
        }

        /// <summary>
        /// Updates the skyscraper light alarms
        /// </summary>
        private void UpdateLightAlarms()
        {
            // Each of the six loops schedules one alarm per entry. An empty times array schedules
            // nothing, and a delay array shorter than its times array falls back to a 1-hour
            // maximum delay.
            for(int i = 0; i < Tuning.kDefaultTimesFromSunrise.Length; i++)
            {
                float maxDelay = (i < Tuning.kDefaultDelayTimesFromSunrise.Length) ? Tuning.kDefaultDelayTimesFromSunrise[i] : 1.0f;
                AddAlarmWithRandomDelta(Tuning.kDefaultTimesFromSunrise[i] + World.GetSunriseTime(), maxDelay, DefaultLighting, "Default lighting alarm");
            }
            for (int i = 0; i < Tuning.kLowTimesFromSunrise.Length; i++)
            {
                float maxDelay = (i < Tuning.kLowDelayTimesFromSunrise.Length) ? Tuning.kLowDelayTimesFromSunrise[i] : 1.0f;
                AddAlarmWithRandomDelta(Tuning.kLowTimesFromSunrise[i] + World.GetSunriseTime(), maxDelay, FewLighting, "Low lighting alarm");
            }
            for (int i = 0; i < Tuning.kHighTimesFromSunrise.Length; i++)
            {
                float maxDelay = (i < Tuning.kHighDelayTimesFromSunrise.Length) ? Tuning.kHighDelayTimesFromSunrise[i] : 1.0f;
                AddAlarmWithRandomDelta(Tuning.kHighTimesFromSunrise[i] + World.GetSunriseTime(), maxDelay, MaxLighting, "High lighting alarm");
            }
            for (int i = 0; i < Tuning.kDefaultTimesFromSunset.Length; i++)
            {
                float maxDelay = (i < Tuning.kDefaultDelayTimesFromSunset.Length) ? Tuning.kDefaultDelayTimesFromSunset[i] : 1.0f;
                AddAlarmWithRandomDelta(Tuning.kDefaultTimesFromSunset[i] + World.GetSunsetTime(), maxDelay, DefaultLighting, "Default lighting alarm");
            }
            for (int i = 0; i < Tuning.kLowTimesFromSunset.Length; i++)
            {
                float maxDelay = (i < Tuning.kLowDelayTimesFromSunset.Length) ? Tuning.kLowDelayTimesFromSunset[i] : 1.0f;
                AddAlarmWithRandomDelta(Tuning.kLowTimesFromSunset[i] + World.GetSunsetTime(), maxDelay, FewLighting, "Low lighting alarm");
            }
            for (int i = 0; i < Tuning.kHighTimesFromSunset.Length; i++)
            {
                float maxDelay = (i < Tuning.kHighDelayTimesFromSunset.Length) ? Tuning.kHighDelayTimesFromSunset[i] : 1.0f;
                AddAlarmWithRandomDelta(Tuning.kHighTimesFromSunset[i] + World.GetSunsetTime(), maxDelay, MaxLighting, "High lighting alarm");
            }
            // Base 24 with no random delta places this alarm at midnight. Re-running there re-arms
            // all of the next day's lighting alarms, because the skip-if-past rule would otherwise
            // leave later days without any.
            AddAlarmWithRandomDelta(24, 0, UpdateLightAlarms, "Buildable Shell Lighting Update Alarm");
        }

        /// <summary>
        /// Checks to see if we are in the Dystopia world
        /// </summary>
        /// <returns>True if in the Dystopia world.  False if not.</returns>
        private bool IsInDystopiaWorld()
        {
            // Check if we are in the Dystopia world
            if (GameUtils.IsInstalled((ProductVersion)1048576u))
            {
                // Returns true only when the product-version check passes, the service instance
                // exists and the current world state equals value 1. Every other case falls
                // through to false.
                CauseEffectService service = CauseEffectService.GetInstance();
                if (service != null)
                {
                    CauseEffectWorldState worldState = service.GetCurrentCauseEffectWorldState();
                    switch (worldState)
                    {
                        case (CauseEffectWorldState)1:
                            // Yep, set the material accordingly
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Called when there is little light around.
        /// </summary>
        private void DefaultLighting()
        {
            // Shared by the sunrise and sunset alarms for the default entries. In the Dystopia
            // state the plain Distopia material replaces Default.
            if(IsInDystopiaWorld())
            {
                SetMaterial("Distopia");
                return;
            }
            SetMaterial("Default");
        }

        /// <summary>
        /// Called when there is a little light around. 
        /// </summary>
        private void FewLighting()
        {
            // In the Dystopia state FewLighting and MaxLighting both set the same DistopiaLights
            // material, so low and high lighting look alike there.
            if(IsInDystopiaWorld())
            {
                SetMaterial("DistopiaLights");
                return;
            }
            SetMaterial("OpenFewLights1");
        }

        /// <summary>
        /// Called when there is the most light around. 
        /// </summary>
        void MaxLighting()
        {
            if(IsInDystopiaWorld())
            {
                SetMaterial("DistopiaLights");
                return;
            }
            SetMaterial("OpenManyLights1");
        }

        /// <summary>
        /// Turns off/on playing sounds of town day/nighttime.
        /// </summary>
        public void OnBecameActiveLot()
        {
            // Both sound objects are created only if ambient sound is allowed and the tuning name
            // is non-empty. An object that already exists is kept and reused.
            if (ShouldPlayAmbient())
            {
                if (mDaySoundObj == null && string.IsNullOrEmpty(Tuning.kDaySounds) == false)
                {
                    // Create the day time sound
                    mDaySoundObj = new Sound(Tuning.kDaySounds);
                }
                if (mNightSoundObj == null && string.IsNullOrEmpty(Tuning.kNightSounds) == false)
                {
                    // Create the night time sound
                    mNightSoundObj = new Sound(Tuning.kNightSounds);
                }
            }

            // Now decide which one to play
            float currentHour = SimClock.HoursPassedOfDay;
            // Night covers the hours before sunrise plus kDaySoundsDelta and after sunset plus
            // kNightSoundsDelta. With sunrise 6, delta 3, sunset 20 and delta 1, hour 8 and hour
            // 21.5 count as night, and hour 12 counts as day.
            float sunriseTime = World.GetSunriseTime();
            float sunsetTime = World.GetSunsetTime();

            // world is at night
            if (currentHour < sunriseTime + Tuning.kDaySoundsDelta ||  currentHour > sunsetTime + Tuning.kNightSoundsDelta)
            {
                // Stopping the sound first makes StartNightSound's IsPlaying check pass, so the
                // sound is restarted now that the lot is active. The day branch below does the
                // same for the day sound.
                if (mNightSoundObj != null)
                {
                    // Night sound becomes available
                    mNightSoundObj.Stop();
                    StartNightSound();
                }
            }
            // world is during day
            else if(mDaySoundObj != null)
            {
                // Day sound becomes available
                mDaySoundObj.Stop();
                StartDaySound();
            }
        }

        /// <summary>
        /// Turns off sounds of town day/nighttime.
        /// </summary>
        public void OnBecameInactiveLot()
        {
            // Only the neighbour sounds are released here. The shell ambience keeps playing and
            // keeps following its daily alarms.
            if (mDaySoundObj != null)
            {
                mDaySoundObj.Dispose();
                mDaySoundObj = null;
            }
            if (mNightSoundObj != null)
            {
                mNightSoundObj.Dispose();
                mNightSoundObj = null;
            }
        }

        /// <summary>
        /// Initializes the shell ambient sound.
        /// </summary>
        void InitializeSound()
        {
            // Called from OnStartup and OnHandToolPlacement. The null checks keep a second call
            // from creating duplicates, and all four objects are created together or not at all.
            if (ShouldPlayAmbient())
            {
                // Create all 4 sounds now. Sounds are created, defaulted & prepared
                // here to avoid any kind of lag while playing the sound.
                if (mShellAmbienceDayTopSoundObj == null)
                {
                    mShellAmbienceDayTopSoundObj = new Sound(kShellDayTopSound);
                }
                if (mShellAmbienceNightTopSoundObj == null)
                {
                    mShellAmbienceNightTopSoundObj = new Sound(kShellNightTopSound);
                }
                if (mShellAmbienceDayBottomSoundObj == null)
                {
                    mShellAmbienceDayBottomSoundObj = new Sound(kShellDayBottomSound);
                }
                if (mShellAmbienceNightBottomSoundObj == null)
                {
                    mShellAmbienceNightBottomSoundObj = new Sound(kShellNightBottomSound);
                }
            }

            float currentHour = SimClock.HoursPassedOfDay;
            float sunriseTime = World.GetSunriseTime();
            float sunsetTime = World.GetSunsetTime();

            // Uses the shell deltas rather than the tuning deltas. With both deltas at 0, sunrise
            // 6 and sunset 20, hour 5 starts the night ambience and hour 12 starts the day
            // ambience.
            if (currentHour < sunriseTime + kShellDaySoundsDelta || currentHour > sunsetTime + kShellNightSoundsDelta)
            {
                // Start nighttime 
                StartShellNightSound();
            }
            else
            {
                // Start daytime if we are daytime
                StartShellDaySound();
            }
        }

        /// <summary>
        ///  Future world doesn't get town ambient sounds at all.
        ///  Or university town only Ep5_shop and EP5_dorms don't get town ambient sounds.
        ///  Otherwise always play the sounds.
        /// </summary>
        bool ShouldPlayAmbient()
        {
            // Checked first, so the university lot rules below never apply in that world.
            if (GameUtils.IsFutureWorld())
            {
                return false;
            }

            // A null LotCurrent skips the university check, and the method returns true.
            if (LotCurrent != null && GameUtils.IsUniversityWorld())
            {
                // Only these two commercial lot subtype values turn the ambience off, and only in
                // a university world.
                if (LotCurrent.CommercialLotSubType == (CommercialLotSubType)73u
                    || LotCurrent.CommercialLotSubType == (CommercialLotSubType)9u)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Return the flag to determine whether the shell sound is initialized.
        /// </summary>
        bool ShellSoundInited
        {
            // The day-top object stands in for all four, since InitializeSound always creates the
            // four together.
            get { return mShellAmbienceDayTopSoundObj != null; }
        }

        /// <summary>
        /// Start playing the day sounds
        /// </summary>
        private void StartDaySound()
        {
            // Remembers whether the night sound was audible before stopping it, so the day sound
            // can be delayed to avoid overlap.
            bool wasNightSoundPlaying = false;

            if (mNightSoundObj != null)
            {
                wasNightSoundPlaying = mNightSoundObj.IsPlaying();
                mNightSoundObj.Stop();
            }            
            // Does nothing if the day sound is missing or already playing, which makes repeated
            // alarm calls harmless.
            if (mDaySoundObj != null && !mDaySoundObj.IsPlaying())
            {
                if (!wasNightSoundPlaying)
                {
                    DoStartDaySound();
                }
                else
                {
                    // The delayed start goes through DoStartDaySound, which checks the state
                    // again, because the lot may have become inactive and nulled the sound during
                    // the wait.
                    this.AddAlarm(kSoundChangeDelayDelta, TimeUnit.Minutes, DoStartDaySound,
                        "BuildableShell: Start Delayed Day Sounds", AlarmType.NeverPersisted);
                }
            }
        }

        /// <summary>
        /// Actually starts playing the day sounds
        /// </summary>
        private void DoStartDaySound()
        {
            // The same guard as StartDaySound is repeated because this method also runs from the
            // delayed alarm.
            if (mDaySoundObj != null && !mDaySoundObj.IsPlaying())
            {
                // Copies the shell's position, then sets height to the level height at that x/z
                // plus Tuning.kVerticalSoundDisplacement.
                Vector3 daySoundPosition = new Vector3(Position);
                daySoundPosition.y = World.GetLevelHeight(daySoundPosition.x, daySoundPosition.z,
                    1) + Tuning.kVerticalSoundDisplacement;
                mDaySoundObj.Start(daySoundPosition);
            }
        }

        /// <summary>
        /// Start playing the night sounds
        /// </summary>
        private void StartNightSound()
        {
            // Mirrors StartDaySound: stops the day sound and delays the night start by
            // kSoundChangeDelayDelta minutes if the day sound was playing.
            bool wasDaySoundPlaying = false;

            if (mDaySoundObj != null)
            {
                wasDaySoundPlaying = mDaySoundObj.IsPlaying();
                mDaySoundObj.Stop();
            }
            if (mNightSoundObj != null && !mNightSoundObj.IsPlaying())
            {
                if (!wasDaySoundPlaying)
                {
                    DoStartNightSound();
                }
                else
                {
                    this.AddAlarm(kSoundChangeDelayDelta, TimeUnit.Minutes, DoStartNightSound,
                        "BuildableShell: Start Delayed Night Sounds", AlarmType.NeverPersisted);
                }
            }
        }

        /// <summary>
        /// Target of both the immediate and the delayed night start. It re-checks for a null or
        /// already playing sound, then places the sound like DoStartDaySound.
        /// </summary>
        private void DoStartNightSound()
        {
            if (mNightSoundObj != null && !mNightSoundObj.IsPlaying())
            {
                Vector3 nightSoundPosition = new Vector3(Position);
                nightSoundPosition.y = World.GetLevelHeight(nightSoundPosition.x, nightSoundPosition.z,
                    1) + Tuning.kVerticalSoundDisplacement;
                mNightSoundObj.Start(nightSoundPosition);
            }
        }

        // These sounds are the all SHELL side sounds that make all shells sound like Day
        private void StartShellDaySound()
        {
            // Only the night-top sound is checked for whether night was audible. Both night sounds
            // are stopped before the day pair may start.
            if (ShellSoundInited)
            {
                bool wasNightSoundPlaying = mShellAmbienceNightTopSoundObj.IsPlaying();

                mShellAmbienceNightTopSoundObj.Stop();
                mShellAmbienceNightBottomSoundObj.Stop();

                // If the day-top sound is already playing the pair is left alone, so the daily
                // alarm firing again does not restart it.
                if (!mShellAmbienceDayTopSoundObj.IsPlaying())
                {
                    if (!wasNightSoundPlaying)
                    {
                        DoStartShellDaySound();
                    }
                    else
                    {
                        this.AddAlarm(kSoundChangeDelayDelta, TimeUnit.Minutes, DoStartShellDaySound,
                            "BuildableShell: Start Delayed Shell Day Sounds", AlarmType.NeverPersisted);
                    }
                }
            }
        }

        /// <summary>
        /// Actually starts the day sound for the shell
        /// </summary>
        private void DoStartShellDaySound()
        {
            // The guard is repeated because the delayed alarm may run after Dispose has nulled the
            // objects.
            if (ShellSoundInited && !mShellAmbienceDayTopSoundObj.IsPlaying())
            {
                // The day-top object is started at the level height at the shell's x/z, and the
                // day-bottom object at the shell's own Position.
                Vector3 elevatedPosition = Position;
                Vector3 groundPosition = new Vector3(elevatedPosition);
                groundPosition.y = World.GetLevelHeight(groundPosition.x, groundPosition.z, 1);

                mShellAmbienceDayTopSoundObj.Start(groundPosition);
                mShellAmbienceDayBottomSoundObj.Start(elevatedPosition);
            }
        }

        /// <summary>
        /// Mirrors StartShellDaySound with the roles swapped: it stops both day ambience sounds and
        /// defers the night pair if the day-top sound was playing.
        /// </summary>
        private void StartShellNightSound()
        {
            if (ShellSoundInited)
            {
                bool wasDaySoundPlaying = mShellAmbienceDayTopSoundObj.IsPlaying();

                mShellAmbienceDayTopSoundObj.Stop();
                mShellAmbienceDayBottomSoundObj.Stop();

                if (!mShellAmbienceNightTopSoundObj.IsPlaying())
                {
                    if (!wasDaySoundPlaying)
                    {
                        DoStartShellNightSound();
                    }
                    else
                    {
                        this.AddAlarm(kSoundChangeDelayDelta, TimeUnit.Minutes, DoStartShellNightSound,
                            "BuildableShell: Start Delayed Shell Night Sounds", AlarmType.NeverPersisted);
                    }
                }
            }
        }

        /// <summary>
        /// Actually starts the night sound for the shell
        /// </summary>
        private void DoStartShellNightSound()
        {
            // Positions the night pair as the day pair is positioned: the top object at the level
            // height and the bottom object at Position.
            if (ShellSoundInited && !mShellAmbienceNightTopSoundObj.IsPlaying())
            {
                Vector3 elevatedPosition = Position;
                Vector3 groundPosition = new Vector3(elevatedPosition);
                groundPosition.y = World.GetLevelHeight(groundPosition.x, groundPosition.z, 1);

                mShellAmbienceNightTopSoundObj.Start(groundPosition);
                mShellAmbienceNightBottomSoundObj.Start(elevatedPosition);
            }
        }
        
        /// <summary>
        /// Creates a door only when the fixed slot is empty, so calling it again while a door is
        /// slotted does nothing.
        /// </summary>
        public virtual void PlaceDoor()
        {
            // A fixed slot id. The same slot is checked, measured and used for parenting below.
            Slot slot = (Slot)2820733094u;

            // If our door is already removed, place a new door
            if (GetContainedObject(slot) == null)
            {
                // The door is created at the slot's position facing the slot's forward vector,
                // built from the name and product version in Tuning, and then parented into the
                // slot.
                Vector3 slotPosition = GetSlotPosition(slot);
                Vector3 offsetPosition = GetForwardOfSlot(slot);
                IGameObject obj = GlobalFunctions.CreateObject(Tuning.kShellDoor,
                    Tuning.kShellDoorProductVersion, slotPosition, 0, offsetPosition, null, null);
                obj.ParentToSlot(this, slot);
            }
        }

        /// <summary>
        /// Open and close shell entrance door depending the lot's level and the object's level.
        /// </summary>
        /// <param name="newLevel">New lot level.</param>
        /// <param name="oldLevel">Old lot level.</param>
        /// <param name="shellMaxLevel">The max level of the shell.</param>
        public virtual void OnLotLevelChanged(int newLevel, int oldLevel, int shellMaxLevel)
        {
            // With the shell on level 2, moving from level 3 to 1 sets the door's opacity to 0,
            // and moving from 2 to 3 sets it to 1. Moves that stay on the same side of level 2
            // change nothing.
            CommonDoor shellDoor = MainEntranceDoor;

            if (shellDoor != null)
            {
                int shellLevel = Level;

                if (newLevel <= shellLevel)
                {
                    if (oldLevel > shellLevel)
                    {
                        shellDoor.SetOpacity(0f, 0.0f);
                    }
                }
                else if (oldLevel <= shellLevel)
                {
                    shellDoor.SetOpacity(1f, 0.0f);
                }
            }
        }

        /// <summary>
        /// Reset the sound, reset the unit assignment and place the door.
        /// </summary>
        public override void OnHandToolPlacement()
        {
            // Restarts the ambience for the new position. InitializeSound keeps existing objects
            // and only starts the sound for the current time of day.
            InitializeSound();

            // Only a MailboxWall has its unit assignment reset. Any other mailbox type, or none,
            // is skipped. LotCurrent is dereferenced without a null check.
            Core.MailboxWall mailbox = LotCurrent.FindMailbox() as Core.MailboxWall;
            if (mailbox != null)
            {
                mailbox.ResetUnitAssignment();
            }

            PlaceDoor();
        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            // The door is destroyed before pickup, so the next OnHandToolPlacement finds the slot
            // empty and PlaceDoor creates a new one.
            CommonDoor shellDoor = MainEntranceDoor;

            if (shellDoor != null)
            {
                shellDoor.Destroy();
            }
            base.OnHandToolPickup(pickupType);
        }

        public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
        {
            // If the actor cannot visit the shell, the lot's own interactions are merged in.
            // Otherwise five fixed lot-targeted interactions are added, all targeting LotCurrent
            // rather than the shell.
            List<InteractionObjectPair> objects = base.GetAllInteractionsForActor(s);

            if (LotCurrent != null)
            {
                // We can only purchase our home lot from a Sim that can view the Shell. If we can't view the Shell, 
                // we are inside or in our home Lot, and we need to exit in order to purchase our Home Lot.
                if (CanVisitShell(s as Sim) == false)
                {
                    // Give the core lot object InteractionObjectPair's if the actor's current or home lot is not the lot
                    // we are trying to purchase
                    AddInteractionsForObject(s, LotCurrent, ref objects);
                }
                else
                {
                    objects.Add(new InteractionObjectPair(PurchaseVenue.Singleton, LotCurrent));
                    objects.Add(new InteractionObjectPair(CheckUpgradeRequirements.Singleton, LotCurrent));
                    objects.Add(new InteractionObjectPair(CollectMoney.Singleton, LotCurrent));
                    objects.Add(new InteractionObjectPair(BuildOnThisLot.Singleton, LotCurrent));
                    objects.Add(new InteractionObjectPair(BuyOnThisLot.Singleton, LotCurrent));
                }
            }
            return objects;
        }

        public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
        {
            // Falls back to the lot only when the shell itself offers nothing, keeping the shell
            // clickable for lot interactions.
            bool hasAnyInteraction = base.HasAnyInteraction(actor, ref parameters);

            // If we cannot find any interaction is this, check the core lot object for interactions
            if (!hasAnyInteraction && LotCurrent != null)
            {
                return LotCurrent.HasAnyInteraction(actor, ref parameters);
            }

            return hasAnyInteraction;
        }

        /// <summary>
        /// An empty override, so the base class's build-mode visibility logic does not run for this
        /// shell.
        /// </summary>
        protected override void SetVisibilityForBuildMode()
        {
        }

        /// <returns>True if the Sim is routed to the Shell object. False otherwise.</returns>
        public override bool RouteToShell(Sim actor)
        {
            // Routes to the lot's front door of type 0 rather than to the shell itself. It returns
            // false when the lot has no such door or the route fails.
            CommonDoor frontDoor = LotCurrent.GetFrontDoor((eFrontDoorType)0);

            return (frontDoor != null && actor.DoRoute(frontDoor.GetRouteThroughDoor(actor)));
        }
        /// <summary>
        /// This is implemented only for the DoRouteWithFollowers interaction.
        /// </summary>
        /// <returns>True if the Sim is routed to the Shell object. False otherwise.</returns>
        public override bool RouteToShell(Sim actor, List<Sim> followers)
        {
            // The same as the single-Sim overload, except that followers are routed along with the
            // actor through DoRouteWithFollowers.
            CommonDoor frontDoor = LotCurrent.GetFrontDoor((eFrontDoorType)0);

            return (frontDoor != null && actor.DoRouteWithFollowers(frontDoor.GetRouteThroughDoor(actor),followers));                
        }
        /// <returns>True if the Sim can visit this Shell object.</returns>
        public override bool CanVisitShell(Sim actor)
        {
            // Checks run in order: a shell on the actor's home or virtual home lot is never
            // visitable, one on any other lot always is, and one on the actor's current lot is
            // visitable only while the actor is outside at level 0.
            Lot lot = LotCurrent;

            // We cannot visit our own shell
            if (lot == actor.LotHome || lot == actor.VirtualLotHome)
            {
                return false;
            }

            // Ok, we can see any other shells
            if (actor.LotCurrent != lot)
            {
                return true;
            }

            // we see the shell from inside other shells & apartments,
            //but not from within the same lot shell&apartments
            if (actor.IsOutside && actor.Level == 0)
            {
                return true;
            }

            return false;
        }
    }
}
