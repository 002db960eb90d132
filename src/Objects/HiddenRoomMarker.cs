/*
 * Room marker for hidden rooms that plays looping ambient day and night sounds. The sounds are
 * chosen by an AmbientSoundType, which is set through a build/buy and debug interaction and saved
 * with world builder data. InitializeSound rebuilds both ObjectSound instances, starts the one
 * that matches the current hour relative to sunrise and sunset, and adds daily non-persisted
 * alarms that switch between them. When a switch happens while the other sound was playing, the
 * new sound starts only after a short delay alarm. Sounds and alarms are torn down on disposal or
 * when the lot becomes inactive, and rebuilt on placement, on a type change on the active lot, or
 * when the lot becomes active.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects
{
    public class HiddenRoomMarker : TombRoomMarker, IDoNotGetFogged, IBecameActiveLotListener
    {
        /// <summary>
        /// Cheap and Expensive index kDaySounds and kNightSounds as 0 and 1. None, the value 2, is
        /// never used as an index because InitializeSound skips it.
        /// </summary>
        public enum AmbientSoundType : uint
        {
            Cheap,
            Expensive,
            None
        }

        /// <summary>
        /// Immediate interaction that offers one menu entry per AmbientSoundType and stores the
        /// picked value on the marker.
        /// </summary>
        private sealed class SetAmbientSoundType : ImmediateInteraction<Sim, HiddenRoomMarker>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, HiddenRoomMarker, SetAmbientSoundType>
            {
                /// <summary>
                /// The value each generated definition applies. The Singleton keeps the enum
                /// default, Cheap.
                /// </summary>
                public AmbientSoundType SoundType;

                public Definition()
                {
                }

                private Definition(AmbientSoundType soundType)
                {
                    SoundType = soundType;
                }

                protected override bool Test(Sim actor, HiddenRoomMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The current type is greyed out, so only a different type can be picked.
                    if (target.mSoundType == SoundType)
                    {
                        greyedOutTooltipCallback = () => LocalizeString("AlreadySelectedTooltip");
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, HiddenRoomMarker target, InteractionObjectPair iop)
                {
                    // The name key is built from the enum name; for example, Expensive gives
                    // "AmbientTypeExpensive".
                    return LocalizeString("AmbientType" + SoundType.ToString());
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, HiddenRoomMarker target, List<InteractionObjectPair> results)
                {
                    // Expands the singleton into one definition per enum value, three entries
                    // including None, all under the submenu named by GetPath.
                    foreach (AmbientSoundType soundType in Enum.GetValues(typeof(AmbientSoundType)))
                    {
                        Definition definition = new Definition(soundType);
                        results.Add(new InteractionObjectPair(definition, target));
                    }
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[1]
                    {
                        LocalizeString("AmbientSoundTypePathName")
                    };
                }
            }

            private const string sLocalizationKey = "Gameplay/Objects/HiddenRoomMarker/SetAmbientSoundType";

            public static readonly InteractionDefinition Singleton = new Definition();

            private static string LocalizeString(string name, params object[] parameters)
            {
                // Keys take the form of the class prefix, a colon, then the name.
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            protected override bool Run()
            {
                AmbientSoundType soundType = (InteractionDefinition as Definition).SoundType;
                Target.mSoundType = soundType;
                // The sound is rebuilt only on the active lot. Elsewhere the new type takes effect
                // the next time InitializeSound runs, for instance from OnBecameActiveLot.
                if (Target.LotCurrent == LotManager.ActiveLot)
                {
                    Target.InitializeSound();
                }
                return true;
            }
        }

        [Tunable]
        [TunableComment("delta( in hours) from sunrise for triggering day sounds")]
        public static float kDaySoundsDelta = 3f;

        [TunableComment("delta( in hours) from sunset for triggering night sounds")]
        [Tunable]
        public static float kNightSoundsDelta = 1f;

        [Tunable]
        [TunableComment("delay between stopping one set of sounds, and starting the next.  Used to(hopefully) prevent overlap")]
        public static float kSoundChangeDelayDelta = 2f;

        /// <summary>
        /// Looping sound objects that InitializeSound creates and KillSounds stops, disposes and
        /// nulls.
        /// </summary>
        private ObjectSound mDaySoundObj = null;

        private ObjectSound mNightSoundObj = null;

        /// <summary>
        /// Alarm handles are not persisted. kInvalidHandle marks "no alarm", and each handle is
        /// reset after removal so that later code can tell whether to add a new alarm.
        /// </summary>
        [Persistable(false)]
        private AlarmHandle mDayAlarmHandle = AlarmHandle.kInvalidHandle;

        [Persistable(false)]
        private AlarmHandle mNightAlarmHandle = AlarmHandle.kInvalidHandle;

        [Persistable(false)]
        private AlarmHandle mDelayAlarmHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Indexed by (int)AmbientSoundType: 0 for Cheap, 1 for Expensive.
        /// </summary>
        public static readonly string[] kDaySounds = new string[2]
        {
            "bb_apt_cheap_day_plist",
            "bb_apt_exp_day_plist"
        };

        public static readonly string[] kNightSounds = new string[2]
        {
            "bb_apt_cheap_night_plist",
            "bb_apt_exp_night_plist"
        };

        /// <summary>
        /// None means no sounds and no alarms.
        /// </summary>
        private AmbientSoundType mSoundType = AmbientSoundType.None;

        /// <summary>
        /// Removes whichever of the three alarms exist and resets each handle, so InitializeSound
        /// and the Start methods can add them again.
        /// </summary>
        private void RemoveAlarms()
        {
            if (mDayAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mDayAlarmHandle);
                mDayAlarmHandle = AlarmHandle.kInvalidHandle;
            }
            if (mNightAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mNightAlarmHandle);
                mNightAlarmHandle = AlarmHandle.kInvalidHandle;
            }
            if (mDelayAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mDelayAlarmHandle);
                mDelayAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Nulling the fields after disposal is what lets InitializeSound recreate both sounds.
        /// </summary>
        private void KillSounds()
        {
            if (mDaySoundObj != null)
            {
                mDaySoundObj.Stop();
                mDaySoundObj.Dispose();
                mDaySoundObj = null;
            }
            if (mNightSoundObj != null)
            {
                mNightSoundObj.Stop();
                mNightSoundObj.Dispose();
                mNightSoundObj = null;
            }
        }

        private void InitializeSound()
        {
            // Existing sounds are discarded first, so a type change builds new sound objects with
            // the new names.
            KillSounds();
            if (mSoundType != AmbientSoundType.None)
            {
                ObjectGuid objId = ObjectId;
                if (mDaySoundObj == null)
                {
                    mDaySoundObj = new ObjectSound(objId, kDaySounds[(int)mSoundType]);
                }
                if (mNightSoundObj == null)
                {
                    mNightSoundObj = new ObjectSound(objId, kNightSounds[(int)mSoundType]);
                }
                float hoursPassedOfDay = SimClock.HoursPassedOfDay;
                float sunriseTime = World.GetSunriseTime();
                float sunsetTime = World.GetSunsetTime();
                // Night runs from sunset plus kNightSoundsDelta, through midnight, to sunrise plus
                // kDaySoundsDelta. With sunrise at 6, sunset at 20 and the default deltas of 3 and
                // 1: hour 8.5 is below 9 and plays night sounds, hour 12 plays day sounds, and
                // hour 21.5 is above 21 and plays night sounds.
                if (hoursPassedOfDay < sunriseTime + kDaySoundsDelta || hoursPassedOfDay > sunsetTime + kNightSoundsDelta)
                {
                    StartNightSound();
                }
                else
                {
                    StartDaySound();
                }
                // Alarms are added only when absent, so repeated calls do not stack them. An alarm
                // that already exists keeps its earlier trigger time.
                if (mDayAlarmHandle == AlarmHandle.kInvalidHandle)
                {
                    mDayAlarmHandle = AddAlarmDay(sunriseTime + kDaySoundsDelta, DaysOfTheWeek.All, StartDaySound, "HiddenRoom: Start Day Sounds", AlarmType.NeverPersisted);
                }
                if (mNightAlarmHandle == AlarmHandle.kInvalidHandle)
                {
                    mNightAlarmHandle = AddAlarmDay(sunsetTime + kNightSoundsDelta, DaysOfTheWeek.All, StartNightSound, "HiddenRoom: Start Night Sounds", AlarmType.NeverPersisted);
                }
            }
            else
            {
                // With type None, the sounds were already killed above and the alarms are removed
                // here as well.
                RemoveAlarms();
            }
        }

        /// <summary>
        /// Stops the night sound and starts the day sound looping. If the night sound had been
        /// playing, the start is put off kSoundChangeDelayDelta minutes through the single delay
        /// alarm, and no second delay alarm is added while one is pending.
        /// </summary>
        private void StartDaySound()
        {
            if (mNightSoundObj != null)
            {
                bool flag = mNightSoundObj.IsPlaying();
                mNightSoundObj.Stop();
                // A day sound that is already playing is left alone, so repeated alarm firings do
                // not restart it.
                if (!mDaySoundObj.IsPlaying())
                {
                    if (flag)
                    {
                        if (mDelayAlarmHandle == AlarmHandle.kInvalidHandle)
                        {
                            mDelayAlarmHandle = AddAlarm(kSoundChangeDelayDelta, TimeUnit.Minutes, StartDaySoundDelayedWrapper, "HiddenRoom: Delayed Start Sounds", AlarmType.NeverPersisted);
                        }
                    }
                    else
                    {
                        mDaySoundObj.Start(true);
                    }
                }
            }
        }

        private void StartDaySoundDelayedWrapper()
        {
            // Clears the handle before retrying, so the retry sees no pending delay. The night
            // sound is stopped by then, so the day sound starts at once.
            mDelayAlarmHandle = AlarmHandle.kInvalidHandle;
            StartDaySound();
        }

        /// <summary>
        /// Mirror of StartDaySound with day and night swapped, using the same delay alarm handle.
        /// </summary>
        private void StartNightSound()
        {
            if (mDaySoundObj != null)
            {
                bool flag = mDaySoundObj.IsPlaying();
                mDaySoundObj.Stop();
                if (!mNightSoundObj.IsPlaying())
                {
                    if (flag)
                    {
                        if (mDelayAlarmHandle == AlarmHandle.kInvalidHandle)
                        {
                            mDelayAlarmHandle = AddAlarm(kSoundChangeDelayDelta, TimeUnit.Minutes, StartNightSoundDelayedWrapper, "HiddenRoom: Delayed Start Sounds", AlarmType.NeverPersisted);
                        }
                    }
                    else
                    {
                        mNightSoundObj.Start(true);
                    }
                }
            }
        }

        private void StartNightSoundDelayedWrapper()
        {
            mDelayAlarmHandle = AlarmHandle.kInvalidHandle;
            StartNightSound();
        }

        public override void OnStartup()
        {
            // Marks the room info as non-tomb before the base startup runs.
            TombRoomInfo.TombType = TombType.NonTomb;
            base.OnStartup();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Sounds and alarms are torn down after the base disposal.
            KillSounds();
            RemoveAlarms();
        }

        public override void SaveWorldBuilderData()
        {
            base.SaveWorldBuilderData();
            // Saved under "AmbientSoundType" with None as the default; LoadWorldBuilderData reads
            // it back with the same key and default.
            WorldBuilderData.Set(kWorldBuilderSystemName, ObjectId, "AmbientSoundType", mSoundType, AmbientSoundType.None);
        }

        public override void LoadWorldBuilderData()
        {
            base.LoadWorldBuilderData();
            mSoundType = WorldBuilderData.Get(kWorldBuilderSystemName, ObjectId, "AmbientSoundType", AmbientSoundType.None);
            // After loading, this marker is registered with its lot as the hidden room.
            LotCurrent.WorldBuilderSetHiddenRoom(this);
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            debugInteractions.Add(SetAmbientSoundType.Singleton);
        }

        protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            buildBuyInteractions.Add(SetAmbientSoundType.Singleton);
        }

        protected override void SetFlagsAndSeed()
        {
            base.SetFlagsAndSeed();
            // Outside build/buy-like states the seed is set here. OnHandToolPlacement sets it
            // whatever the state.
            if (!GameStates.IsBuildBuyLikeState)
            {
                World.SetRoomMarkerSeed(ObjectId, RoomMarkerTypes.HiddenRoomMarker);
            }
        }

        public override void OnHandToolPlacement()
        {
            base.OnHandToolPlacement();
            World.SetRoomMarkerSeed(ObjectId, RoomMarkerTypes.HiddenRoomMarker);
            // Placement rebuilds the sounds and alarms for the current type.
            InitializeSound();
        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            base.OnHandToolPickup(pickupType);
            World.ClearRoomMarkerSeed(ObjectId, RoomMarkerTypes.HiddenRoomMarker);
            // Picking the marker up from a tomb or hidden room unfogs that room, provided the lot
            // has a tomb room manager.
            if (TombRoomManager.IsObjectInATombOrHiddenRoom(this) && LotCurrent.TombRoomManager != null)
            {
                LotCurrent.TombRoomManager.UnfogRoomWithTombRoomMarker(this);
            }
        }

        public override void OnHandToolDeleted()
        {
            base.OnHandToolDeleted();
            World.ClearRoomMarkerSeed(ObjectId, RoomMarkerTypes.HiddenRoomMarker);
        }

        public override void UpdateVisibilityForBuildBuy()
        {
            // When build/buy in buildings is restricted and buy debug is off, every hidden flag
            // bit is set through the cast of -1; otherwise only Instantiated is set.
            if (Commands.sRestrictBuildBuyInBuildings && !BuyController.IsBuyDebugEnabled())
            {
                SetHiddenFlags(unchecked((HiddenFlags)(-1)));
            }
            else
            {
                SetHiddenFlags(HiddenFlags.Instantiated);
            }
        }

        public void OnBecameActiveLot()
        {
            // Rebuilds the sounds and alarms for the stored type when the lot becomes active.
            InitializeSound();
        }

        public void OnBecameInactiveLot()
        {
            // Applies the same teardown as Dispose; InitializeSound restores both when the lot is
            // active again.
            RemoveAlarms();
            KillSounds();
        }
    }
}
