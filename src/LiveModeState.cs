/*
 * Runs live mode. Startup shows the HUD and handles arrival after travel: when the game is new, or
 * when a Civic Plaza dystopia or utopia world is seen for the first time, it plays a camera flyby;
 * otherwise it waits for the relevant lot to load. It then unpauses the game, triggers lessons,
 * restores occult states and runs wizard checks. If the state was built with forceSave, Startup
 * keeps asking for an unused save name and saves through SaveWhenModalExits, which requeues itself
 * until no modal window is open. LoadUI and UnloadUI own the MapTagController and the HUD, and
 * Shutdown hides the UI and pauses the game.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Services;
using Sims3.SimIFace.Enums;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Seasons;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay
{
	public class LiveModeState : InWorldSubState
	{
		#region Control ID's
		private enum ControlID : uint
		{
			HUDWindow = 0x563C2FA1,

			HouseholdSkewerWindow = 0xE6D47B0D,
			VisitorSkewerWindow = 0xE6D47B0E,

			SocializationWindow = 0x04BEDE98
		}
		#endregion

		/// <summary>
		/// Created in LoadUI and added to the simulator. UnloadUI destroys it by ObjectId and sets
		/// the field to null.
		/// </summary>
		private MapTagController mMapTagController;
		/// <summary>
		/// Set from the constructor and used once. Startup clears it before showing the save
		/// prompt.
		/// </summary>
		private bool mNeedToForceSave;
		/// <summary>
		/// Set through SetForcedFilenameForSave_OnMovingWorlds. SaveWhenModalExits copies it into
		/// OptionsModel.SaveName before saving and sets it to null afterwards, but only when it is
		/// non-empty.
		/// </summary>
		public string mForcedSaveFilename;

		public MapTagController MapTagController
		{
			get { return mMapTagController; }
		}
		#region Methods

		public LiveModeState(bool forceSave)
			:
			base(InWorldState.SubState.LiveMode, "Live Mode")
		{
			mNeedToForceSave = forceSave;
		}

		public override void Startup()
		{
			// hookupCameraToSim becomes true only when travelling. prepareUIForPostFlybyUnwrap
			// additionally needs a Civic Plaza world whose dystopia or utopia has not yet been
			// experienced.
			bool hookupCameraToSim = false;
			bool prepareUIForPostFlybyUnwrap = false;

			UIManager.BlackBackground(false);

			base.Startup();

			ShowUI(true);

			if ( CameraController.IsMapViewModeEnabled() && false == TutorialModel.Singleton.IsTutorialRunning() )
			{
				CameraController.EnableCameraMapView( true );
			}

			CASExitLoadScreen.Close();

			if ( GameStates.IsTravelling )
			{
				hookupCameraToSim = true;

				if ( GameUtils.GetCurrentWorldType() == WorldType.CivicPlaza ) // We just arrived in Civic
				{
					if ( CauseEffectService.IsDystopiaWorld && !CauseEffectService.IsDystopiaWorldExperienced )
					{
						prepareUIForPostFlybyUnwrap = true;
					}
					else if ( CauseEffectService.IsUtopiaWorld && !CauseEffectService.IsUtopiaWorldExperienced )
					{
						prepareUIForPostFlybyUnwrap = true;
					}
				}
				GameStates.OnArrivalAtVacationWorld();
			}

			// If we had a selected Sim ready, switch to it
			if (GameStates.sNextSimToSelect != null)
			{
				PlumbBob.ForceSelectActor(GameStates.sNextSimToSelect);
				GameStates.sNextSimToSelect = null;
			}

			bool needToUnloadLoadingScreen = false;

			// With a loading screen present, a perf test or either camera command-line switch
			// unloads it at once with no camera work. Otherwise, arrival after travel may play the
			// flyby or wait on the Sim's lot, and a normal load restores the saved camera and
			// waits on the active lot.
			if (LoadingScreenController.Instance != null)
			{
				if (GameStates.IsPerfTestRunning  ||
					 CommandLine.FindSwitch("campos") != null ||
					 CommandLine.FindSwitch("camtarget") != null)
				{
					GameUtils.EnableSceneDraw(true);
					LoadingScreenController.Unload();
				}
				else
				{
					bool doFlybyCheck = false;

					if( doFlybyCheck || hookupCameraToSim )
					{
						uint flybyPathIndex = CameraController.GetCustomFlyThroughIndex();

						// A flyby plays only for a new game or a first dystopia or utopia visit,
						// and a path index of 0 skips it.
						if ( ( GameStates.IsNewGame || prepareUIForPostFlybyUnwrap ) && flybyPathIndex != 0 )
						{
							// Wait till the lot is ready to hiding the UI.
							WaitForLotLoad(true, false);

							this.ShowUI(false);
							this.ShowMaptags(false);

							// Play Musak.
							AudioManager.MusicMode = Core.MusicMode.Flyby;

							// The handler is attached before the flyby starts. It detaches itself,
							// restores the UI and maptags, and unpauses the game.
							CameraController.OnCameraFlyThroughFinishedCallback += OnCameraFlyThroughFinishedEvent;
							CameraController.StartFlyThrough(flybyPathIndex, false);

							// This marks that a flyby was started. The later unpause is skipped,
							// so the game stays paused until the flyby finishes.
							needToUnloadLoadingScreen = true;

							// Draw the scene, not the loading screen.
							GameUtils.EnableSceneDraw(true);
							LoadingScreenController.Unload();

							// Wait for LoadingScreen to actually be unloaded.
							while (LoadingScreenController.Instance != null)
							{
								Sleep(0);
							}
						}
						else
						{
							WaitForLotLoad(true, true);	// Last true will enable scene draw.
							Camera.SetView(CameraView.LiveDefault, true, true);
						}
					}
					else
					{
						// Without travel, the saved camera is restored and WaitForLotLoad(false,
						// ...) waits on the active lot instead of the Sim's.
						Camera.RestorePersistedState();

						WaitForLotLoad(false, true);
						Camera.SetView(CameraView.LiveDefault, true, true);
					}
				}
			}
			else if (hookupCameraToSim)
			{
				// With no loading screen but after travel, a university world waits on the active
				// lot; any other world waits on the active Sim's current lot.
				bool activeSimLot = (GameUtils.IsUniversityWorld() == false);

				// Wait till the lot is ready.
				WaitForLotLoad(activeSimLot, true);	// Last true will enable scene draw.
				Camera.SetView(CameraView.LiveDefault, true, true);
			}

			UserToolUtils.UserToolGeneric(200u, new ResourceKey(0x0UL, 0x0u, 0x0u));

			if (needToUnloadLoadingScreen == false)
			{
				// Only unpause by default if we didn't need to play a flyby.
				GameUtils.Unpause();
			}

			// Flyby music is kept while the flyby plays; in every other case the music mode is
			// reset.
			if (AudioManager.MusicMode != Core.MusicMode.Flyby)
			{
				AudioManager.MusicMode = Core.MusicMode.None;
			}

			EdgeScrollCheck();
			InWorldSubState.OpportunityDialogCheck();

			DreamsAndPromisesManager.ValidateLifetimeWishes();

			LifeEventManager.ValidatePendingLifeEvents();

			if( GameUtils.IsInstalled( ProductVersion.EP9 ) )
			{
				Tutorialette.TriggerLesson( Lessons.Degrees, Sim.ActiveActor );
			}

			if( GameUtils.GetCurrentWorldType() == WorldType.SimCity )
			{
				Tutorialette.TriggerLesson( Lessons.Traveling, Sim.ActiveActor );
			}

			// Pop off the Careers: General lesson.
			if( ActiveCareer.ActiveCareer.ActiveCareerShowGeneralLesson )
			{
				Tutorialette.TriggerLesson( Lessons.Professions, Sim.ActiveActor );
			}

			// Tutorial for aging.
			Tutorialette.TriggerLesson( Lessons.AgingStageLengths, Sim.ActiveActor );

			Sim sim = PlumbBob.SelectedActor;
			if (sim != null)
			{
				// Check for apartment.
				if (sim.LotHome != null && sim.LotHome.HasVirtualResidentialSlots)
				{
					Tutorialette.TriggerLesson(Lessons.ApartmentLiving, sim);
				}

				Household h = sim.Household;
				// The Pranks lesson is triggered once if any household member is a child or teen,
				// and the break prevents repeats.
				foreach (SimDescription sDesc in h.SimDescriptions)
				{
					if (sDesc.Child || sDesc.Teen)
					{
						Tutorialette.TriggerLesson(Lessons.Pranks, null);
						break;
					}
				}

				// The curse screen effect is reapplied at the buff's current stage. Shutdown
				// resets it with stage 0.
				BuffMummysCurse.BuffInstanceMummysCurse curseBuff = sim.BuffManager.GetElement(BuffNames.MummysCurse) as BuffMummysCurse.BuffInstanceMummysCurse;
				if ( curseBuff != null )
				{
					BuffMummysCurse.SetCursedScreenFX(curseBuff.CurseStage, false);
				}

				if( sim.CareerManager != null )
				{
					sim.CareerManager.UpdateCareerUI();
				}

				Responder.Instance.TrySpawnWeatherStone();
			}

			// Post-move data is set up before the moving data is cleared, and the two wizard
			// checks run after that.
			GameStates.SetupPostMoveData();
			GameStates.ClearMovingData();

			MovingWorldsWizardCheck();
			PlaceLotWizardCheck();

			foreach (Sim s in LotManager.Actors)
			{
				OccultManager occultManager = s.OccultManager;
				if (occultManager != null)
				{
					occultManager.RestoreOccultIfNecessary();
				}
			}

			// The prompt repeats until it returns a non-empty name. For example, if "Town" matches
			// an existing "Town.sims3", cancelling the overwrite sets the name to null and asks
			// again, while accepting deletes that file and leaves the loop.
			if ( mNeedToForceSave)
			{
				mNeedToForceSave = false;

			    // Prompt for a new file name.
			    string name = Responder.Instance.OptionsModel.SaveName;
			    ILocalizationModel model = Responder.Instance.LocalizationModel;
			    do
			    {
			        name = StringInputDialog.Show(model.LocalizeString(
			            "Gameplay/Passport/Passport:ForceSaveTitle", new object[0]),
			            model.LocalizeString("Ui/Caption/Moving:ForceGameSaveText", new object[0]),
			            string.Empty, StringInputDialog.Validation.FILE_NAME_VALIDATION);

			        if (this.SaveFileNameExists(name) == true)
			        {
			            string headerText = model.LocalizeString("Ui/Caption/Options:SaveConfirm", new object[] { });

			            if (AcceptCancelDialog.Show(headerText, true) == false)
			            {
			                name = null;
			            }
			            else
			            {
			                GameUtils.DeleteSaveFile(name);
			            }
			        }
			    } while (name == null || name == string.Empty);

			    SetForcedFilenameForSave_OnMovingWorlds(name);
				this.SaveWhenModalExits();
			}
		}

		/// <summary>
		/// Saves only when no modal window is open and simulator yielding is enabled. Otherwise it
		/// queues itself as a one-shot task and tries again later, as many times as needed.
		/// </summary>
		public void SaveWhenModalExits()
		{
			// Can NOT call the normal save code when a modal is visible.
			if ((UIManager.GetModalWindow() == null) && (Simulator.YieldingDisabled == false))
			{
				// Take a forced save request and pass it along to the optionsmodel which picks up saving filenames from the options model and not the fileprefix.
				if (mForcedSaveFilename != null && mForcedSaveFilename != string.Empty)
				{
				    Responder.Instance.OptionsModel.SaveName = mForcedSaveFilename;
				}
				// Force save complete.
				Responder.Instance.OptionsModel.SaveGame(true);
				
				if (mForcedSaveFilename != null && mForcedSaveFilename != string.Empty)
				{
				    this.mForcedSaveFilename = null;
				}
			}
			else
			{
				// Once the modal UI isn't active, we can resume the save code.
				Simulator.AddObject(new OneShotFunctionTask(SaveWhenModalExits));
			}
		}

		//Save when loading into life mode
		public void SetForcedFilenameForSave_OnMovingWorlds(string name)
		{
		    mForcedSaveFilename = name;
		}

		/// <summary>
		/// Compares names without regard to case, after removing a trailing ".sims3" (6 characters)
		/// from each file in the user save location. For example, "MySave.SIMS3" becomes "MySave",
		/// which matches "mysave".
		/// </summary>
		private bool SaveFileNameExists(string fileName)
		{
			foreach (string nextFile in new WorldFileSearch((uint)SaveFileLocation.User))
			{
				string testName = nextFile;
				if (testName.ToLower().EndsWith(".sims3"))
				{
					testName = testName.Substring(0, testName.Length - 6);
				}

				if (testName.ToLower() == fileName.ToLower())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The UI is hidden before base shutdown. The game is then paused and the curse screen
		/// effect is reset to stage 0.
		/// </summary>
		public override void Shutdown()
		{
			ShowUI(false);

			base.Shutdown();

			GameUtils.Pause();

			BuffMummysCurse.SetCursedScreenFX( 0, false );
		}

		/// <summary>
		/// For 0 seconds this yields once. For other values it keeps yielding until the wall-clock
		/// deadline passes; for example, 1.5 loops until DateTime.Now is past the start time plus
		/// 1.5 s, and the simulator keeps running meanwhile.
		/// </summary>
		private void Sleep(double secs)
		{
			if( secs == 0 )
			{
				Simulator.Sleep(0u);
			}
			else
			{
				DateTime dateTime = DateTime.Now.AddSeconds(secs);
				while (DateTime.Now < dateTime)
				{
					Simulator.Sleep(0u);
				}
			}
		}

		/// <summary>
		/// Waits only when an active Sim exists and a lot is found. With activeSimLot, it uses the
		/// Sim's current lot, tethers the camera and locks the lot, then shows the Map and Far
		/// views around World.WaitForLot with fixed waits of 1.5 s and 3 s. Otherwise it waits 1.5
		/// s and uses the active lot, but only when map view is off.
		/// </summary>
		private void WaitForLotLoad(bool activeSimLot, bool cleanup)
		{
			// If a Sim is setup, then wait for him or her to arrive in a lot.
			if(Sim.ActiveActor != null)
			{
				Lot lot = null;

				// If the Active Sim is to be used, give him or her a chance to arrive.
				if ( activeSimLot )
				{
					lot = Sim.ActiveActor.LotCurrent;
				}
				else if(  false == CameraController.IsMapViewModeEnabled() )
				{
					this.Sleep(1.5);

					lot = LotManager.ActiveLot;
				}
				if(lot != null)
				{
					if(activeSimLot)
					{
						// Set the camera's focus preference to the Sim's target lot,
						// to ensure that the camera is biased in the right direction.
						CameraController.TetherToLot(lot.LotId, true);
						Simulator.Sleep(0u);

						Camera.SetMapViewActiveLotMode(true);

						// This lock is released through DelayedMapViewActiveLotMode, either in the
						// cleanup below or, on the flyby path, through PostZoomFunction once the
						// flyby ends.
						LotManager.LockActiveLot(lot);

						Camera.SetView(CameraView.Map, true, true);

						this.Sleep(1.5);

						World.WaitForLot(lot.LotId, true, true);
						CameraController.Untether();

						Camera.SetView(CameraView.Far, true, true);

						// Sleep till the camera movement ends.
						this.Sleep(3);
					}
					else
					{
						World.WaitForLot(lot.LotId, true, true);
					}
				}
			}

			// Cleanup unloads the loading screen and yields until its instance is gone. It then
			// unlocks the active lot, if it is locked, and leaves active-lot map mode.
			if(cleanup)
			{
				// Make sure that the loading screen is completely unloaded by the game before doing anything else.
				GameUtils.EnableSceneDraw(true);
				LoadingScreenController.Unload();

				while (LoadingScreenController.Instance != null)
				{
					this.Sleep(0);
				}
				if( LotManager.ActiveLotLocked )
				{
					DelayedMapViewActiveLotMode();
				}
			}
		}

		/// <summary>
		/// Reverses LockActiveLot and SetMapViewActiveLotMode(true) from WaitForLotLoad.
		/// </summary>
		private void DelayedMapViewActiveLotMode()
		{
			LotManager.UnlockActiveLot();

			Camera.SetMapViewActiveLotMode(false);
		}

		private void OnCameraFlyThroughFinishedEvent(uint pathIndex)
		{
			// Release the callback handler.
			CameraController.OnCameraFlyThroughFinishedCallback -= OnCameraFlyThroughFinishedEvent;

			Camera.SetView(CameraView.LiveDefault, true, true);

			// Unlocking the lot is handed to GameStates.PostZoomFunction with 10.0f, instead of
			// being done right away.
			GameStates.PostZoomFunction(DelayedMapViewActiveLotMode, 10.0f);

			ShowUI(true);
			ShowMaptags(true);

			// Stop the special music.
			AudioManager.MusicMode = Core.MusicMode.None;

			GameUtils.Unpause();
		}

		public override bool OnTriggerDown(UITriggerEventArgs eventArgs)
		{
			// Speed triggers are applied only while the tutorial mask shows the pause control. The
			// method always returns false, even when it has changed the speed.
			if( TutorialControlMask.IsVisible( TutorialControlMask.ControlIds.GameSpeedPause ) )
			{
				switch( (GameStateTriggerCode)eventArgs.TriggerCode )
				{
					case GameStateTriggerCode.PauseSimulator:
						Sims3.UI.Responder.Instance.HudModel.CurrentGameSpeed = Sims3.SimIFace.Gameflow.GameSpeed.Pause;
						break;

					case GameStateTriggerCode.MediumSpeed:
						Sims3.UI.Responder.Instance.HudModel.CurrentGameSpeed = Sims3.SimIFace.Gameflow.GameSpeed.Normal;
						break;

					case GameStateTriggerCode.FastSpeed:
						Sims3.UI.Responder.Instance.HudModel.CurrentGameSpeed = Sims3.SimIFace.Gameflow.GameSpeed.Fast;
						break;

					case GameStateTriggerCode.UltraSpeed:
						Sims3.UI.Responder.Instance.HudModel.CurrentGameSpeed = Sims3.SimIFace.Gameflow.GameSpeed.Ultra;
						break;

					case GameStateTriggerCode.SkipToEndOfInteractionSpeed:
						Sims3.UI.Responder.Instance.HudModel.CurrentGameSpeed = Sims3.SimIFace.Gameflow.GameSpeed.SkipToEndOfInteraction;
					break;
				}
			}

			return false;
		}

		public override void LoadUI()
		{
			// Load the MapTagController even in "no UI mode".
			mMapTagController = new MapTagController();

			Simulator.AddObject( mMapTagController );

			Sims3.UI.Hud.HudController.Load();
		}

		public override void UnloadUI()
		{
			// Reverses LoadUI by destroying the simulator object and then unloading the HUD.
			if ( mMapTagController != null )
			{
				Simulator.DestroyObject( mMapTagController.ObjectId );
				mMapTagController = null;
			}

			Sims3.UI.Hud.HudController.Unload();
		}

		/// <summary>
		/// Sets the visibility of two child windows of the top window, and does nothing when no top
		/// window exists. It is called with false for the flyby and for Shutdown, and with true on
		/// entry and when the flyby finishes.
		/// </summary>
		public void ShowUI( bool show )
		{
			WindowBase topWindow = UIManager.GetUITopWindow();
			if( topWindow != null )
			{
				WindowBase hudWindow			= topWindow.GetChildByID( 0x0372D50Du, true );
				WindowBase situationFloaters	= topWindow.GetChildByID( 0x0372D510u, true );

				hudWindow.Visible = show;
				situationFloaters.Visible = show;
			}
		}

		/// <summary>
		/// Maptags are hidden only during the flyby, and the flyby-finished handler shows them
		/// again.
		/// </summary>
		public void ShowMaptags( bool show )
		{
			WindowBase topWindow = UIManager.GetUITopWindow();
			if( topWindow != null )
			{
				WindowBase customMapTagDisplay = topWindow.GetChildByID( 0x0372D50Cu, true );
				customMapTagDisplay.Visible = show;
			}
		}

		#endregion
	}
}
