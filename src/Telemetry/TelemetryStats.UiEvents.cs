/*
 * Collects per-session gameplay and UI telemetry by turning game, UI and social events into
 * counters, keyed tallies or stored records on the TelemetryStats instance. Some handlers are
 * event-system listeners that return ListenerAction.Keep so they stay registered after each call.
 * Others are plain .NET event handlers for achievement, passport, wall and friend events. UI
 * telemetry comes through the static HandleTelemetryEvent and ReportTelemetryEvent, which write to
 * the shared Session instance and do nothing while it is null. Start/stop timers for the motive
 * panel and the camera zoom bands are switched as UI state changes, and the career handlers share
 * a per-sim workday flag map to detect missed workdays.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DynamicChallenges;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;

using static Sims3.Gameplay.Passport.PassportChallenges;
using Sims3.Gameplay.Telemetry;
using Sims3.UI;
using static Sims3.UI.BuildController;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using static Sims3.SimIFace.SocialFeatures;
using static Sims3.SimIFace.SocialFeatures.Passport;
using static Sims3.SimIFace.SocialFeatures.Wall;
using static Sims3.SimIFace.World;

namespace Sims3.Gameplay.Telemetry
{
    public partial class TelemetryStats
    {	
		private static TelemetryModuleId kTelemetryModule = TelemetryModuleId.Gameplay;
						
		/// <summary>
		/// Adds up wall-clock time over any number of start/stop intervals. For example, starting,
		/// stopping after 3 seconds, then starting again gives an Elapsed of 5 seconds two seconds
		/// later, while it is still running.
		/// </summary>
		class Timer
		{
			/// <summary>
			/// Only meaningful while mIsRunning is true; Stop and Elapsed read it only in that
			/// state.
			/// </summary>
			DateTime mLastStartTime;					// most recent start time
			bool mIsRunning = false;					// is the timer running?
		    TimeSpan mTimeElapsed = TimeSpan.Zero;		// accumulated time
			
			public Timer()
		    {		        		       		            		        
		    }
			
			/// <summary>
			/// Calling Start while already running does nothing, so the current interval keeps its
			/// original start time and repeated start requests do not lose time.
			/// </summary>
			public void Start()
			{
				if ( mIsRunning == false ) 
				{		
					mLastStartTime = DateTime.Now;
					mIsRunning = true;
				}
			}
			
			/// <summary>
			/// Folds the open interval into the total. A Stop while not running changes nothing, so
			/// extra Stop calls are harmless.
			/// </summary>
			public void Stop()
			{
				if ( mIsRunning == true )
				{					
					mTimeElapsed += DateTime.Now - mLastStartTime;
				    mIsRunning = false;	
				}
			}
			
			/// <summary>
			/// While running, the result includes the open interval without closing it, so the
			/// timer can be read at any point and keeps running.
			/// </summary>
			public TimeSpan Elapsed()
			{
				if ( mIsRunning == true )
					return ( mTimeElapsed + ( DateTime.Now - mLastStartTime ) );
				else
					return mTimeElapsed;
			}
		}
		
        partial class PetTimer
        {
            // stop all the timers
            public void StopAllTimers()
            {
                // Calling Stop on all three in turn closes whichever one is open.
                mTimeControllingChild.Stop();
                mTimeControllingAdult.Stop();
                mTimeControllingElder.Stop();
            }
        }

		/// <summary>
		/// GatherCameraStats tests these in order. A zoom distance at or below kNearDist is near,
		/// otherwise one at or below kFarDist is middle, and anything larger is far.
		/// </summary>
		[Tunable, TunableComment("Near distance for camera telemetry tracking")]
		private static float kNearDist = 5;
		[Tunable, TunableComment("Far distance for camera telemetry tracking")]
		private static float kFarDist = 5;

        #region Achievement telemetry

		/// <summary>
		/// Every completion is recorded, including repeats of the same challenge GUID. The list is
		/// created on first use, so it stays null in sessions with no completions.
		/// </summary>
		void OnAchievementComplete(object sender, DynamicChallenge.AchievementCompleteEventArgs args)
		{
			if (mSessionCompletedAchievementGuids == null)
			{
				mSessionCompletedAchievementGuids = new List<System.Guid>();
			}
			mSessionCompletedAchievementGuids.Add(args.mChallengeGuid);

			// Offline completions are also counted separately. They still go into the GUID list
			// above.
			if (args.mCompletedOffline)
			{
				mSessionAchievementCompletedOffline++;
			}
		}
		
		void OnAchievementUploadFailed(object sender, EventArgs args)
		{
			mOfflineAchievementUploadFails++;
		}

		void OnAchievementUploadSucceeded(object sender, EventArgs args)
		{
			mOfflineAchievementUploadSucesses++;
		}
		
        #endregion

        #region Passport Telemetry

        /// <summary>
        /// Stores each reported result code in arrival order. Repeated identical codes are all
        /// kept.
        /// </summary>
        void OnPassportError(object sender, Passport.Passport.PassportNotifyEventArgs eventArgs)
        {           
            if (mSimportErrors == null)
            {
                mSimportErrors = new List<uint>();
            }
                                    
            mSimportErrors.Add(eventArgs.mResult);
        }

        #endregion

        #region Sim telemetry

        ListenerAction OnSentSimLeftWorld(Event e)
        {
            mSimsSentAway++;
            return ListenerAction.Keep;
        }

        ListenerAction OnSimRemoved(Event e)
        {
            mSimsRemoved++;
            return ListenerAction.Keep;
        }
        #endregion

        #region Tomb Telemetry

        ListenerAction OnRewardPurchased(Event e)
        {
            // Events of any other type are ignored and the listener stays registered.
            GuidEvent<TraitNames> guidEvent = e as GuidEvent<TraitNames>;

            if (guidEvent != null)
            {
                Lazy.Allocate(ref mRewardsPurchased);
                mRewardsPurchased.Add(guidEvent.Guid);                
            }
            
            return ListenerAction.Keep;
        }

        ListenerAction OnTombEvent(Event e)
        {
            StringEvent strEvent = e as StringEvent;
            // Only tomb events by a selectable (player-controlled) actor are tallied.
            if ( strEvent == null || !strEvent.Actor.IsSelectable )
                return ListenerAction.Keep;
            Lot lot = strEvent.TargetObject as Lot;
            
            // key for these events is the address of the tomb's lot and the event's string key
            Pair<string, string> key = new Pair<string, string>(lot.AddressLocalizationKey, strEvent.StringKey);

            // The key is built for every event, but only entry and completion ids update a count.
            // Any other id falls through unchanged.
            switch ( e.Id )
            {
                case EventTypeId.kSimEnteredTomb:
                    Lazy.Allocate(ref mTombEntryCounts);                                        
                    // The first occurrence of a key stores 1, and later ones increment it.
                    if ( mTombEntryCounts.ContainsKey(key) == false )
                        mTombEntryCounts.Add(key, 1);
                    else
                        mTombEntryCounts[key]++;
                    break;

                case EventTypeId.kSimCompletedTomb:
                    Lazy.Allocate(ref mTombCompletionCounts);
                    if ( mTombCompletionCounts.ContainsKey(key) == false )
                        mTombCompletionCounts.Add(key, 1);
                    else
                        mTombCompletionCounts[key]++;
                    break;               
            }    
                  
            return ListenerAction.Keep;
        }       

		ListenerAction OnVacationTelemetryInfoEvent(Event e)
        {
            VacationInfoEvent vacationEvent = e as VacationInfoEvent;
            
            if (vacationEvent == null)
            {
                return ListenerAction.Keep;
            }

            VacationTelemetryInfo vacationTelemetryInfo = vacationEvent.VacationTelemetryInfo;
            // A vacation event with no info attached adds nothing. Each non-null info object is
            // appended as-is, so one vacation can add several records if the event fires more than
            // once.
            if (vacationTelemetryInfo != null)
            {
                Lazy.Allocate(ref mVacationInfo);
                mVacationInfo.Add(vacationTelemetryInfo);
            }

            return ListenerAction.Keep;
        }	
        #endregion

        #region Party Telemetry

        ListenerAction OnChildAdopted(Event e)
        {
            mAdoptionCount++;
            return ListenerAction.Keep;
        }

        ListenerAction OnChildBorn(Event e)
        {
            mChildrenBorn++;
            return ListenerAction.Keep;
        }

        ListenerAction OnPartyBegan(Event e)
        {
            PartyEvent partyEvent = e as PartyEvent;
            if (partyEvent == null )
                return ListenerAction.Keep;

                        
            Lazy.Allocate(ref mPartyInfo);
            // Takes a snapshot record of the party when it begins. Each party start adds a new
            // entry, and nothing is merged.
            mPartyInfo.Add(new PartyTelemetryInfo(partyEvent.Party));
            return ListenerAction.Keep;
        }

		#endregion

        #region Minor Pet telemetry
        ListenerAction OnMinorPetAcquired(Event e)
        {
            MinorPet pet = e.TargetObject as MinorPet;

            if (pet == null)
            {
                return ListenerAction.Keep;
            }

            Lazy.Allocate(ref mMinorPetSpeciesCaught);
            
            MinorPetSpecies species = pet.Species;
            // Seeding the species with 0 and then always incrementing means the first catch of a
            // species stores 1.
            if (!mMinorPetSpeciesCaught.ContainsKey(species))
            {
                mMinorPetSpeciesCaught.Add(species, 0);
            }

            mMinorPetSpeciesCaught[species]++;
            
            return ListenerAction.Keep;
        }
        #endregion

        #region AgeOptionChangeEvent

        ListenerAction OnAgeOptionChanged(Event e)
        {
            AgeOptionChangeEvent changeEvent = e as AgeOptionChangeEvent;
            if (changeEvent == null) return ListenerAction.Keep;

            Lazy.Allocate(ref mAgeOptionChanges);

            // The species and age flags are ORed into one CASAgeGenderFlags value, so each
            // species/age combination gets its own list.
            CASAgeGenderFlags typeKey = (CASAgeGenderFlags) ((uint)changeEvent.Species | (uint)changeEvent.Age);
            float slocDiff = changeEvent.Difference;
            if (!mAgeOptionChanges.ContainsKey(typeKey))
            {
                mAgeOptionChanges.Add(typeKey, new List<float>());
            }
            // Every difference is kept in order, not summed, so repeated changes for the same
            // combination each appear.
            mAgeOptionChanges[typeKey].Add(slocDiff);            

            return ListenerAction.Keep;
        }
        #endregion

        #region Telemetry

        /// <summary>
        /// Bridges UI telemetry events into ReportTelemetryEvent. Args of any other type are
        /// dropped, and so is every event while no Session exists.
        /// </summary>
        static void HandleTelemetryEvent(object sender, EventArgs args)
        {
            TelemetryEventArgs tArgs = args as TelemetryEventArgs;
            if (tArgs != null )
            {
                if ( Session != null)
                {
                    TelemetryStats.ReportTelemetryEvent( tArgs.EventID, tArgs.EventData1, tArgs.EventData2 ); 
                }
            }
        }

        /// <summary>
        /// The meaning of data1 and data2 depends on the event id. Camera events use data1 to pick
        /// a counter slot, and panel events cast it to a UI enum. Ids without a case here are
        /// ignored.
        /// </summary>
        public static void ReportTelemetryEvent(TelemetryEventID eventID, int data1, int data2)
        {
            if ( Session == null )
                return; 

            switch ( eventID )
            {
                case TelemetryEventID.CameraTilted:
                    Session.mCameraPitchCount[data1]++;
                    break;

                case TelemetryEventID.CameraRotated:
                    Session.mCameraRotateCount[data1]++;
                    if ( data1 == 1 )
                        Session.mCameraPitchCount[data1]++;
                    break;

                case TelemetryEventID.CameraZoomed:
                    Session.mCameraZoomCount[data1]++;
                    break;

                case TelemetryEventID.BuildModePanelOpened:
                {
                    // data1 holds the build/buy catalog panel state. Each state is seeded with 0
                    // on first sight, so the first opening counts as 1.
                    ItemState state = (ItemState) data1;
                    if (Session.mBuildModePanelActivated.ContainsKey(state) == false)
                        Session.mBuildModePanelActivated.Add(state, 0);
                    Session.mBuildModePanelActivated[state]++;
                    break;
                }

                case TelemetryEventID.UndoRedoInBuildMode:
                    // Undo is attributed to the current game mode. In any mode other than Buy or
                    // Build the event is not counted.
                    if ( Session.mGameMode == TelemetryStats.GameModes.Buy )
                        Session.mBuyUndoCount++;
                    else if ( Session.mGameMode == TelemetryStats.GameModes.Build )
                        Session.mBuildUndoCount++;
                    break;

                case TelemetryEventID.RedoInBuildMode:
                    // Same mode split as undo; redo outside Buy or Build mode is dropped.
                    if (Session.mGameMode == TelemetryStats.GameModes.Buy)
                        Session.mBuyRedoCount++;
                    else if ( Session.mGameMode == TelemetryStats.GameModes.Build )
                        Session.mBuildRedoCount++;
                    break;

                case TelemetryEventID.InfoPanelChanged:
                {
                    InfoState state = (InfoState)data1;
                    // Switching to the motive panel starts its timer, and switching to any other
                    // info panel stops it, so the timer totals time with the motive panel shown.
                    // Since Start does nothing while running, repeated motive events do not
                    // restart the interval.
                    if (state == InfoState.MotivePanel)
                    {
                        // motive fades in and out
                        Session.mbMotivePanelShowing = true;
                        Session.mTimerMotivePanel.Start();
                    }                          
                    else
                    {
                        Session.mbMotivePanelShowing = false;                        
                        Session.mTimerMotivePanel.Stop();
                    }                           

                    break;
                }

                case TelemetryEventID.TutorialButtonClicked:
                    // Only the latest response per tutorial id is kept: the 0 seed is at once
                    // overwritten by data2, and a later click replaces the earlier value.
                    if ( Session.mTutorialResponseByID.ContainsKey( data1 ) == false )
                        Session.mTutorialResponseByID.Add( data1, 0 );

                    Session.mTutorialResponseByID[data1] = data2;               
                    break;

                case TelemetryEventID.AudioSettingsChanged:
                    // Stays set for the rest of the session. LogAudioSettings reports it.
                    Session.mbAudioChangedDuringSession = true ;
                    break;
            }
        }

        /// <summary>
        /// Takes the current camera zoom distance. It keeps exactly one of the near, medium or far
        /// timers running for the band the camera is in, but only in Live, Build or Buy mode. In
        /// any other mode all three are stopped.
        /// </summary>
        public void GatherCameraStats(float zoomDistance)
        {
            bool valid = mGameMode == TelemetryStats.GameModes.Live || mGameMode == TelemetryStats.GameModes.Build || mGameMode == TelemetryStats.GameModes.Buy;
            
            if ( valid == false )
            {
                // stop the zoom timer if it is running
                if ( mbCameraTimerRunning == true )
                {
                    // The flag guards the stop-all step so it runs once when leaving a tracked
                    // mode, not on every call.
                    mbCameraTimerRunning = false;

                    mTimerCameraNear.Stop();
                    mTimerCameraMedium.Stop();
                    mTimerCameraFar.Stop();

                    // Resetting to Unknown makes the next call in a tracked mode count as a band
                    // change, so that band's timer is started again.
                    mCameraLevel = CameraZoomLevel.Unknown;
                }
            }
            else
            {
                // Timers are switched only when the band changes. For example, with both tunables
                // at 5, a distance of 3 starts the near timer, a further call at 4 does nothing,
                // and a call at 8 stops near and starts far.
                if (zoomDistance <= kNearDist )
                {
                    if ( mCameraLevel != CameraZoomLevel.Near )
                    {
                        mTimerCameraMedium.Stop();
                        mTimerCameraFar.Stop();

                        mTimerCameraNear.Start();

                        mCameraLevel = CameraZoomLevel.Near;
                    }
                }
                else if ( zoomDistance <= kFarDist )
                {
                    if ( mCameraLevel != CameraZoomLevel.Middle )
                    {
                        mTimerCameraNear.Stop();
                        mTimerCameraFar.Stop();

                        mTimerCameraMedium.Start();

                        mCameraLevel = CameraZoomLevel.Middle;
                    }
                }
                else
                {
                    if ( mCameraLevel != CameraZoomLevel.Far )
                    {
                        mTimerCameraNear.Stop();
                        mTimerCameraMedium.Stop();

                        mTimerCameraFar.Start();

                        mCameraLevel = CameraZoomLevel.Far;                               
                    }
                }
            }
        }

        void LogAudioSettings()
        {
            // The changed flag is read from the static Session, not from this instance.
            TelemetryStats.LogTelemetryEvent( TelemetryGroupId.Audio, "Audio:Changed:" + TelemetryStats.Session.mbAudioChangedDuringSession );
            // outVal is reused for every option read below. Each log label is paired with the
            // device option key read just before it.
            uint outVal;

            DeviceConfig.GetOption( TelemetryStats.kAudioQualityKey, out outVal );            
            TelemetryStats.LogTelemetryEvent( TelemetryGroupId.Audio, "Audio:AQ:" + outVal );

            DeviceConfig.GetOption( TelemetryStats.kVoiceLevelKey, out outVal );
            TelemetryStats.LogTelemetryEvent( TelemetryGroupId.Audio, "Audio:VL:" + outVal );

            DeviceConfig.GetOption( TelemetryStats.kSoundFXLevelKey, out outVal );
            TelemetryStats.LogTelemetryEvent( TelemetryGroupId.Audio, "Audio:SFXL:" + outVal );

            DeviceConfig.GetOption( TelemetryStats.kMusicLevelKey, out outVal );
            TelemetryStats.LogTelemetryEvent( TelemetryGroupId.Audio, "Audio:MKL:" + outVal );

            DeviceConfig.GetOption( TelemetryStats.kAmbientLevelKey, out outVal );
            TelemetryStats.LogTelemetryEvent( TelemetryGroupId.Audio, "Audio:AKL:" + outVal );

            DeviceConfig.GetOption( TelemetryStats.kVoiceMuteKey, out outVal );
            TelemetryStats.LogTelemetryEvent( TelemetryGroupId.Audio, "Audio:VM:" + outVal );

            DeviceConfig.GetOption( TelemetryStats.kSoundFXMuteKey, out outVal );
            TelemetryStats.LogTelemetryEvent( TelemetryGroupId.Audio, "Audio:SFXM:" + outVal );

            DeviceConfig.GetOption( TelemetryStats.kMusicMuteKey, out outVal );
            TelemetryStats.LogTelemetryEvent( TelemetryGroupId.Audio, "Audio:MM:" + outVal );

            DeviceConfig.GetOption( TelemetryStats.kFocusMuteKey, out outVal );
            TelemetryStats.LogTelemetryEvent( TelemetryGroupId.Audio, "Audio:FM:" + outVal );            
        }

        #endregion

        #region CareerFired

        ListenerAction OnCareerFired(Event e)
        {
            CareerEvent careerEvent = e as CareerEvent;

            if (careerEvent != null)
            {   
                // Only careers owned by a selectable sim are counted, keyed by occupation alone,
                // so firings from different sims in the same occupation add together.
                if (careerEvent.Career.IsOwnerSelectable())
                {
                    Lazy.Allocate(ref mCareerFiredCounts);                

                    OccupationNames career = careerEvent.Guid;

                    if (mCareerFiredCounts.ContainsKey(career))
                    {                        
                        mCareerFiredCounts[career]++;
                    }
                    else
                    {
                        mCareerFiredCounts.Add(career, 1);                        
                    }
                }
            }

            return ListenerAction.Keep;
        }

        ListenerAction OnCareerQuitJob(Event e)
        {
            CareerEvent careerEvent = e as CareerEvent;

            if (careerEvent != null)
            {
                // Same rule as firings: only selectable owners count, and the tally is per
                // occupation across all sims.
                if (careerEvent.Career.IsOwnerSelectable())
                {
                    Lazy.Allocate(ref mCareerQuitCounts);
                    OccupationNames career = careerEvent.Guid;

                    if (mCareerQuitCounts.ContainsKey(career))
                    {
                        mCareerQuitCounts[career]++;
                    }
                    else
                    {
                        mCareerQuitCounts.Add(career, 1);
                    }
                }
            }

            return ListenerAction.Keep;
        }

        #endregion

        #region CareerWorkday

        /// <summary>
        /// Marks that this sim went to work in this occupation. OnOccupationShouldHaveWorkedToday
        /// reads and clears the flag.
        /// </summary>
        ListenerAction OnOccupationStartedWorkDay(Event e)
        {
            CareerEvent careerEvent = e as CareerEvent;

            if (careerEvent != null)
            {
                if (careerEvent.Career.IsOwnerSelectable())
                {
                    Lazy.Allocate(ref mCareerWentToWorkToday);
                    ulong simID = careerEvent.Career.OwnerDescription.SimDescriptionId;
                    OccupationNames career = careerEvent.Guid;

                    // The key is the sim's description id together with the occupation, so a sim
                    // with more than one occupation has separate flags.
                    Pair<ulong,OccupationNames> CareerSim = new Pair<ulong,OccupationNames>(simID,career);

                    if (mCareerWentToWorkToday.ContainsKey(CareerSim))
                    {
                        mCareerWentToWorkToday[CareerSim] = true;
                    }
                    else
                    {
                        mCareerWentToWorkToday.Add(CareerSim, true);
                    }
                }
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Run when a workday check is due. A missing or false flag for this sim and occupation
        /// counts as a missed day. A true flag is cleared to false so the next day must set it
        /// again.
        /// </summary>
        ListenerAction OnOccupationShouldHaveWorkedToday(Event e)
        {
            CareerEvent careerEvent = e as CareerEvent;

            if (careerEvent != null)
            {
                if (careerEvent.Career.IsOwnerSelectable())
                {
                    Lazy.Allocate(ref mCareerWentToWorkToday);
                    Lazy.Allocate(ref mCareerMissedDayCounts);

                    ulong simID = careerEvent.Career.OwnerDescription.SimDescriptionId;
                    OccupationNames career = careerEvent.Guid;

                    Pair<ulong, OccupationNames> CareerSim = new Pair<ulong, OccupationNames>(simID, career);

                    // Trace: a start event sets the flag true, and this check clears it with no
                    // miss counted. If no start happens on the next day, the flag is still false
                    // at the next check, so the occupation's missed count goes up by one and the
                    // flag stays false.
                    if (mCareerWentToWorkToday.ContainsKey(CareerSim))
                    {
                        if (mCareerWentToWorkToday[CareerSim] == false)
                        {
                            if (mCareerMissedDayCounts.ContainsKey(career))
                            {
                                mCareerMissedDayCounts[career]++;
                            }
                            else
                            {
                                mCareerMissedDayCounts.Add(career, 1);
                            }
                        }
                        else
                        {
                            mCareerWentToWorkToday[CareerSim] = false;
                        }
                    }
                    else
                    {
                        // A sim never seen starting work in this occupation counts as missing the
                        // day. A false flag is stored so the next check takes the existing-entry
                        // path.
                        if (mCareerMissedDayCounts.ContainsKey(career))
                        {
                            mCareerMissedDayCounts[career]++;
                        }
                        else
                        {
                            mCareerMissedDayCounts.Add(career, 1);
                        }

                        mCareerWentToWorkToday.Add(CareerSim, false); 
                    }
                }
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Counts ended workdays per occupation and career level. A promotion therefore starts a
        /// new tally under the new level.
        /// </summary>
        ListenerAction OnOccupationEndOfWorkDay(Event e)
        {
            CareerEvent careerEvent = e as CareerEvent;

            if (careerEvent != null)
            {
                OccupationNames career = careerEvent.Guid;
                // The level is read before the selectable check and is only used when the owner is
                // selectable.
                int careerLevel = careerEvent.Career.Level;

                if (careerEvent.Career.IsOwnerSelectable())
                {
                    Lazy.Allocate(ref mOccupationWorkDayEndedCounts);
                    
                    Pair<OccupationNames, int> CareerEntry = new Pair<OccupationNames, int>(career,careerLevel);

                    if (mOccupationWorkDayEndedCounts.ContainsKey(CareerEntry))
                    {
                        mOccupationWorkDayEndedCounts[CareerEntry]++;
                    }
                    else
                    {
                        mOccupationWorkDayEndedCounts.Add(CareerEntry, 1);
                    }
                }
            }

            return ListenerAction.Keep;
        }

        #endregion

        #region SocialFeatures

        //Wall.mEvent
        void OnSendPost(object sender, WallEventArgs e)
        {
            // The total post count includes posts to one's own wall, so the self count is a subset
            // of it.
            if (e.mIsSelf)
            {
                mWallSendPostToSelfCount++;
            }
            mWallSendPostCount++;
        }
        
        void OnPlayerConnectToFriendOnTheirWall(object sender, System.EventArgs e)
        {
            mWallPlayerConnectToFriendOnTheirWallCount++;
        }

        void OnPostToSocial(object sender, PostToSocialEventArgs e)
        {
            // Only two networks are counted, and posts to any other network type are ignored.
            switch (e.mPostType)
            {
                case CRSOCIALNETWORKS.CRSOCIALNETWORKS_FACEBOOK:
                    mWallPostToFacebookCount++;
                    break;
                case CRSOCIALNETWORKS.CRSOCIALNETWORKS_TWITTER:
                    mWallPostToTwitterCount++;
                    break;
            }
        }

        void OnSendComment(object sender, WallEventArgs e)
        {
            // As with posts, the total includes self comments.
            if (e.mIsSelf)
            {
                mWallSendCommentToSelfCount++;
            }
            mWallSendCommentCount++;
        }

        void OnSendPostImage(object sender, WallEventArgs e)
        {
            // The total includes images posted to one's own wall.
            if (e.mIsSelf)
            {
                mWallSendPostImageToSelfCount++;
            }
            mWallSendPostImageCount++;
        }

        void OnHidePost(object sender, System.EventArgs e)
        {
            mWallHidePostCount++;
        }

        void OnFlagPost(object sender, System.EventArgs e)
        {
            mWallFlagPostCount++;
        }

        void OnDeletePost(object sender, System.EventArgs e)
        {
            mWallDeletePostCount++;
        }

        void OnFlagComment(object sender, System.EventArgs e)
        {
            mWallFlagCommentCount++;
        }

        void OnDeleteComment(object sender, System.EventArgs e)
        {
            mWallDeleteCommentCount++;
        }

        void OnLikeComment(object sender, System.EventArgs e)
        {
            mWallLikeCommentCount++;
        }

        void OnLikePost(object sender, System.EventArgs e)
        {
            mWallLikePostCount++;
        }

        void OnLikeSystemPost(object sender, System.EventArgs e)
        {
            mLikeSystemPostCount++;
        }

        //ConnectEvent.mEvents
        void OnChallengeCompleted(object sender, System.EventArgs e)
        {
            mProfileChallengeCompletedCount++;
        }

        void OnBlockFriend(object sender, System.EventArgs e)
        {
            mFriendsBlockFriendCount++;
        }
        void OnUnblockFriend(object sender, System.EventArgs e)
        {
            mFriendsUnblockFriendCount++;
        }
        void OnInviteFriend(object sender, System.EventArgs e)
        {
            mFriendsInviteFriendCount++;
        }
        void OnAcceptFriend(object sender, System.EventArgs e)
        {
            mFriendsAcceptFriendCount++;
        }
        void OnRejectFriend(object sender, System.EventArgs e)
        {
            mFriendsRejectFriendCount++;
        }
        void OnRemoveFriend(object sender, System.EventArgs e)
        {
            mFriendsRemoveFriendCount++;
        }
        void OnSearchForFriend(object sender, System.EventArgs e)
        {
            mSearchedForFriendCount++;
        }

        //Passport.mEvents
        void OnAcceptHostMySimInvite(object sender, PassportPostingEventArgs e)
        {
            // Keeps the whole event args object for each accepted invite. The list is created on
            // first use and stays null if none occur.
            if (mPassportAcceptHostMySimInviteArgs == null)
            {
                mPassportAcceptHostMySimInviteArgs = new List<PassportPostingEventArgs>();
            }
            mPassportAcceptHostMySimInviteArgs.Add(e);
        }
        /// <summary>
        /// Rejected invites are stored the same way as accepted ones, in their own list.
        /// </summary>
        void OnRejectPassportInvite(object sender, PassportPostingEventArgs e)
        {
            if (mPassportRejectPassportInviteArgs == null)
            {
                mPassportRejectPassportInviteArgs = new List<PassportPostingEventArgs>();
            }
            mPassportRejectPassportInviteArgs.Add(e);
        }
        void OnCancelPassport(object sender, EventArgs e)
        {
            mPassportCancelPassportCount++;
        }
        /// <summary>
        /// Each completed passport challenge's args are kept in arrival order, duplicates included.
        /// </summary>
        void OnCompletedPassportChallenge(object sender, ChallengeCompleteEventArgs eventArgs)
        {
            if (mChallengeCompleteEventArgs == null)
            {
                mChallengeCompleteEventArgs = new List<ChallengeCompleteEventArgs>();
            }
            mChallengeCompleteEventArgs.Add(eventArgs);
        }

        #endregion

    }

}
