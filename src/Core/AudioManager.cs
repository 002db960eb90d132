/*
 * Drives game music and global sound state. Init registers the song-finished callback, subscribes
 * to game-speed and map-view events, installs audio event modifiers and starts the theme; Shutdown
 * undoes each step. LoadWorld, EnterWorld and ExitWorld switch music around world loading unless
 * the game is travelling. Every music change goes through SetMusicMode, which maps a MusicMode to
 * a sound event name, stops the current handle when needed and records the mode. SongComplete
 * restarts buy or build music when it ends on its own, and all state lives in static fields.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using GameSpeed = Sims3.SimIFace.Gameflow.GameSpeed;
using SoundFinished = Sims3.SimIFace.Sound.SoundFinished;


namespace Sims3.Gameplay.Core
{
    class AudioManager
    {
        #region Constants
        #endregion

        #region Methods

        public static void Init()
        {
            // Built once and passed to every StartSound call, so SongComplete hears about each
            // music handle that finishes.
            mSongFinishedCallback = new SoundFinished(SongComplete);

            Gameflow.GameSpeedChanged += new GameSpeedChangedCallback(GameSpeedChangedCallback);
            CameraController.OnCameraMapViewEnabledCallback += OnCameraMapViewEnabledEvent;
            // Installs the four modifiers built in the fields below; Shutdown passes nulls to
            // remove them.
            Audio.SetEventModifiers(mSimModifier, mSkillModifier, mQualityModifier, mMaterialModifier);

            // Starts the theme, since mMusicMode begins as None and the same-mode check cannot
            // skip it.
            SetMusicMode(MusicMode.Theme);
        }

        public static void Shutdown()
        {
            SetMusicMode(MusicMode.None);

            // Removing a new delegate works because delegates compare equal by target and method.
            Gameflow.GameSpeedChanged -= new GameSpeedChangedCallback(GameSpeedChangedCallback);
            CameraController.OnCameraMapViewEnabledCallback -= OnCameraMapViewEnabledEvent;
            Audio.SetEventModifiers(null, null, null, null);
        }

        public static void LoadWorld()
        {
            // While travelling, the current music is left playing.
            if (GameStates.IsTravelling==false)
            {
                SetMusicMode(MusicMode.Load);
            }
        }

        public static void EnterWorld()
        {
            // When travelling, preserve the loading music until we get into cas/gameplay mode.
            if (GameStates.IsTravelling == false)
            {
                SetMusicMode(MusicMode.None);
            }

            // Runs whether or not the music changed.
            Audio.InitWorld();
        }

        public static void ExitWorld()
        {
            // Stops effect, voice and pause-group sounds before the world shuts down.
            Audio.StopGroup((uint)AudioGroup.Sfx, true);
            Audio.StopGroup((uint)AudioGroup.SfxNoPitch, true);
            Audio.StopGroup((uint)AudioGroup.Vox, true);
            Audio.StopGroup((uint)AudioGroup.GamePause, true);

            if (GameStates.IsTravelling == false)
            {
                // Outside travel, leaving a world returns to the theme music.
                SetMusicMode(MusicMode.Theme);
            }

            Audio.ShutdownWorld();
        }

        /// <summary>
        /// Pauses or resumes the GamePause and Vox groups only when the paused state actually
        /// changes; Sfx is never paused here. While not paused it then sets one sound property on
        /// Vox and Sfx by speed: 1.0, 1.07, then 1.2 for both Speed3 and Speed4. Other speeds leave
        /// it unchanged.
        /// </summary>
        private static void GameSpeedChangedCallback(GameSpeed newSpeed, bool locked)
        {
            // Map speed change state to sound audio state.
            if (mIsPaused && newSpeed != GameSpeed.Pause)
            {
                mIsPaused = false;
                Audio.PauseGroup((uint)AudioGroup.GamePause, false);
                Audio.PauseGroup((uint)AudioGroup.Vox, false);
            }
            else if (!mIsPaused && newSpeed == GameSpeed.Pause)
            {
                mIsPaused = true;
                Audio.PauseGroup((uint)AudioGroup.GamePause, true);
                Audio.PauseGroup((uint)AudioGroup.Vox, true);
            }


            // Runs in the same call that unpauses, so the new speed's value applies at once.
            if (!mIsPaused)
            {
                switch (newSpeed)
                {
                    default:
                        break;
                    case GameSpeed.Normal:
                        Audio.SetSoundProperty((uint)AudioGroup.Vox, 1908158473u, 1.0f);
                        Audio.SetSoundProperty((uint)AudioGroup.Sfx, 1908158473u, 1.0f);
                        break;
                    case GameSpeed.Speed2:
                        Audio.SetSoundProperty((uint)AudioGroup.Vox, 1908158473u, 1.07f);
                        Audio.SetSoundProperty((uint)AudioGroup.Sfx, 1908158473u, 1.07f);
                        break;
                    case GameSpeed.Speed3:
                        Audio.SetSoundProperty((uint)AudioGroup.Vox, 1908158473u, 1.2f);
                        Audio.SetSoundProperty((uint)AudioGroup.Sfx, 1908158473u, 1.2f);
                        break;
                    case GameSpeed.Speed4:
                        Audio.SetSoundProperty((uint)AudioGroup.Vox, 1908158473u, 1.2f);
                        Audio.SetSoundProperty((uint)AudioGroup.Sfx, 1908158473u, 1.2f);
                        break;
                }
            }

        }

        private static void OnCameraMapViewEnabledEvent(bool enabled)
        {
            // Ignored while GameStates.IsPlayFlowState is true.
            if (GameStates.IsPlayFlowState)
            {
                // Skip while play mode select screen is up.
                return;
            }

            if (enabled)
            {
                // Play wander tune when playing in lot mode and going to world mode.
                if (mMusicMode == MusicMode.None)
                {
                    SetMusicMode(MusicMode.Map);
                }
            }
            else
            {
                // Stop tune when playing in world mode and going to a lot mode.
                if (mMusicMode == MusicMode.Map)
                {
                    SetMusicMode(MusicMode.None);
                }
            }
        }

        /// <summary>
        /// Only a stop reason of 0 on the current music handle counts. In Buy or Build mode the
        /// matching song restarts, so those modes loop; other modes' music simply ends.
        /// </summary>
        static void SongComplete(uint soundHandle, ulong objId, uint stopReason)
        {
            if (stopReason == 0)
            {
                if (soundHandle == mMusicHandle)
                {
                    if (mMusicMode == MusicMode.Buy)
                    {
                        mMusicHandle = Audio.StartSound("music_mode_buy", mSongFinishedCallback);
                    }
                    else if (mMusicMode == MusicMode.Build)
                    {
                        mMusicHandle = Audio.StartSound("music_mode_build", mSongFinishedCallback);
                    }
                }
            }
        }

        /// <summary>
        /// Returning early on the same mode keeps a repeated call from restarting the song.
        /// </summary>
        private static void SetMusicMode(MusicMode mode)
        {
            if (mode == mMusicMode)
            {
                return;
            }

            string songNameEvent = "";
            // Only a switch between Build and Buy clears this, and it leaves the name empty. The
            // old song keeps playing while the mode changes. When that song ends, SongComplete
            // starts the new mode's music: buy music keeps playing after a switch to Build, then
            // music_mode_build follows.
            bool stopSong = true;

            // Modes without a case here, such as None, leave the name empty, so the current song
            // stops and nothing new starts.
            switch (mode)
            {
                case MusicMode.Theme:
                    songNameEvent = "music_theme";
                    break;
                case MusicMode.Load:
                    songNameEvent = "music_load";
                    break;
                case MusicMode.TravelChina:
                    songNameEvent = "load_loop_china";
                    break;
                case MusicMode.TravelEgypt:
                    songNameEvent = "load_loop_egypt";
                    break;
                case MusicMode.TravelFrance:
                    songNameEvent = "load_loop_france";
                    break;
                case MusicMode.TravelUniversity:
                    songNameEvent = "sims3_ep9_load_loop";
                    break;
                case MusicMode.TravelFuture:
                    songNameEvent = "sims3_ep11_load_loop";
                    break;
                case MusicMode.CAS:
                    songNameEvent = "music_mode_cas";
                    break;
                case MusicMode.Map:
                    // Map music is chosen per world, with a default for worlds not listed.
                    WorldName worldName = GameUtils.GetCurrentWorld();

                    switch (worldName)
                    {
                        case WorldName.China:
                            songNameEvent = "music_mode_map_china";
                            break;
                        case WorldName.Egypt:
                            songNameEvent = "music_mode_map_egypt";
                            break;
                        case WorldName.France:
                            songNameEvent = "music_mode_map_france";
                            break;
                        default:
                            // Play map music.
                            songNameEvent = "music_mode_map";
                            break;
                    }

                    break;
                case MusicMode.EditTown:
                    songNameEvent = "music_mode_edit_town";
                    break;
                case MusicMode.InGameStore:
                    songNameEvent = "music_mode_ingame_store";
                    break;
                case MusicMode.Build:
                    if (mMusicMode == MusicMode.Buy)
                    {
                        // Don't stop the buymusic.
                        stopSong = false;
                    }
                    else
                    {
                        songNameEvent = "music_mode_build";
                    }
                    break;
                case MusicMode.Buy:
                    if (mMusicMode == MusicMode.Build)
                    {
                        // Don't stop the build music.
                        stopSong = false;
                    }
                    else
                    {
                        songNameEvent = "music_mode_buy";
                    }
                    break;
                case MusicMode.Flyby:
                    {
                        // Flyby picks a per-world event, falling back to the default map music.
                        switch (GameUtils.GetCurrentWorld())
                        {
                            case WorldName.China:
                                songNameEvent = "flyby_china";
                                break;
                            case WorldName.Egypt:
                                songNameEvent = "flyby_egypt";
                                break;
                            case WorldName.France:
                                songNameEvent = "flyby_france";
                                break;
                            case WorldName.University:
                                songNameEvent = "sting_ep9_flyby_arrive";
                                break;
                            case WorldName.Future:
                                songNameEvent = "sting_ep11_portal_flyby";
                                break;
                            default:
                                songNameEvent = "music_mode_map";
                                break;
                        }
                    }
                    break;
            }

            // Stop the current music if needed.
            if (mMusicHandle != 0)
            {
                if (stopSong)
                {
                    Audio.StopSound(mMusicHandle);
                    mMusicHandle = 0;
                }
            }

            if (songNameEvent != "")
            {
                mMusicHandle = Audio.StartSound(songNameEvent, mSongFinishedCallback);
            }

            // The mode is recorded even when no new song started.
            mMusicMode = mode;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Tracks whether the pause groups are paused, so each pause or resume happens only once
        /// per transition.
        /// </summary>
        static bool mIsPaused = false;
        static uint mMusicHandle = 0;
        static SoundFinished mSongFinishedCallback;
        static MusicMode mMusicMode = MusicMode.None;
        /// <summary>
        /// Each modifier wraps a static method on Sim or GameObject. Init hands all four to
        /// Audio.SetEventModifiers.
        /// </summary>
        static AudioEventSimModifier mSimModifier = new AudioEventSimModifier(Sim.AudioEventModifier);
        static AudioEventSkillModifier mSkillModifier = new AudioEventSkillModifier(Sim.AudioEventSkillModifier);
        static AudioEventQualityModifier mQualityModifier = new AudioEventQualityModifier(GameObject.AudioEventQualityModifier);
        static AudioEventMaterialModifier mMaterialModifier = new AudioEventMaterialModifier(GameObject.AudioEventMaterialModifier);

        #endregion

        #region Properties

        /// <summary>
        /// The setter goes through SetMusicMode, so setting the current mode does nothing.
        /// </summary>
        public static MusicMode MusicMode
        {
            get
            {
                return mMusicMode;
            }
            set
            {
                SetMusicMode(value);
            }
        }

        #endregion
    }
}
