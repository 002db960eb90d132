/*
 * Runs the in-world game state. Startup builds one sub-state object per SubState slot, registers
 * them on a private StateMachine, restores travel, aging and notification data, picks a game speed
 * and routes to the first sub-state; Shutdown undoes this. Every change of sub-state goes through
 * GotoSubState. It records the previous and next ids, lets the current sub-state veto the change,
 * keeps the home-screen notification in step and raises InWorldSubStateChanging before requesting
 * the next state. The Goto helpers and the save prompt read IsCurrentlySwitchingSubStates, which
 * combines the static dialog flag with the machine's pending id, to ignore requests while a change
 * or prompt is under way. Input reaches OnTriggerDown, which offers it to the current sub-state
 * first, and UpdateUI shows or hides HUD windows according to mToggleState.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.UI;
using GameSpeed = Sims3.SimIFace.Gameflow.GameSpeed;
using Sims3.SimIFace.VideoRecording;
using static Sims3.SimIFace.SocialFeatures;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.Dialogs;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay
{
	/// <summary>
	/// Outer game state that owns the in-world sub-state machine. It also listens for
	/// social-feature login events through Notify.
	/// </summary>
	public class InWorldState : StateMachineState, ISocialFeaturesEventListener
	{
		/// <summary>
		/// Registers under the GameState.InWorld id so the outer state machine can enter and leave
		/// this state.
		/// </summary>
		public InWorldState()
			: base((int)GameState.InWorld, "In World")
		{
		}

		private const string sLocalizationKey = "Gameplay/InWorldState";
		/// <summary>
		/// Set by GotoSubState from the machine's current state, or None when the machine has no
		/// current state.
		/// </summary>
		private InWorldState.SubState mPrevStateId = InWorldState.SubState.None;
		/// <summary>
		/// Holds the id last requested by GotoSubState. It is reset to None when the current
		/// sub-state refuses to exit.
		/// </summary>
		private InWorldState.SubState mNextStateId = InWorldState.SubState.None;
		/// <summary>
		/// Indexed by (int)SubState and sized by Count (20), so only ids below Count have a slot;
		/// None and Camming never do.
		/// </summary>
		private InWorldSubState[] mSubStates = new InWorldSubState[(int)InWorldState.SubState.Count];
		private const uint kNumStates = 4;
		/// <summary>
		/// Gates GotoBuildMode; GotoBlueprintMode needs both this and mEnableBuyMode. While false,
		/// requests are dropped silently.
		/// </summary>
		private bool mEnableBuildMode = true;
		private bool mEnableBuyMode = true;
		private const uint kHUDUiNoDebugging = 0x01;
		private const uint KNoHudWithExceptions = 0x04;
		/// <summary>
		/// Chooses the HUD layout applied by UpdateUI. ToggleUI flips it between the two constants
		/// above, and leaving LiveMode or shutting down resets it to kHUDUiNoDebugging.
		/// </summary>
		private uint mToggleState = kHUDUiNoDebugging;
		/// <summary>
		/// True while the connected home-screen notification exists. Notify and GotoSubState share
		/// it so the notification is created only once and cleared only if present; Shutdown resets
		/// it.
		/// </summary>
		private bool mHasNotification;
		private Layout mDebugDisplayPanelLayout;
		/// <summary>
		/// Created and initialized in Startup once world objects exist, and shut down and released
		/// in Shutdown.
		/// </summary>
		private Initializers mPostWorldInitializers;
		public InWorldState.SubState PrevStateId
		{
			get
			{
				return mPrevStateId;
			}
		}
		public InWorldState.SubState NextSubState
		{
			get
			{
				return mNextStateId;
			}
		}
		public static event InWorldState.InWorldSubStateChangingCallback InWorldSubStateChanging;

		/// <summary>
		/// Prefixes the key with this state's localization table, so name "X" is looked up as
		/// "Gameplay/InWorldState:X".
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/InWorldState:" + name, parameters);
		}
		private StateMachine mStateMachine;
		/// <summary>
		/// Captured at Startup from GameStates.IsTravelling, before the travel import and fix-ups
		/// run.
		/// </summary>
		private bool mEnteredFromTravelling;
		public bool EnteredFromTravelling
		{
			get
			{
				return mEnteredFromTravelling;
			}
		}
		/// <summary>
		/// Static so the static PromptedSave can set it. While true, IsCurrentlySwitchingSubStates
		/// reports a switch in progress, so Goto requests made during the modal dialog are ignored.
		/// </summary>
		private static bool sStateChangeDialogUp;

		/// <summary>
		/// The order matters: sub-states are registered before travel import and initializers run,
		/// fix-ups follow, and routing to a sub-state comes last. An exception anywhere in the body
		/// is caught at the end, and the remaining steps are skipped.
		/// </summary>
		public override void Startup()
		{
			try
			{
				base.Startup();
				Responder.GameStartup();
				mEnteredFromTravelling = GameStates.IsTravelling;
				if (World.IsEditInGameFromWBMode())
				{
					// When the world is being edited in game from world-builder mode, mood
					// contributors are switched off for autonomy.
					Autonomy.Autonomy.DisableMoodContributors = true;
				}
				this.mStateMachine = StateMachine.Create(1, "InWorld");
				// Only LiveModeState takes a constructor argument: whether the game is moving
				// between worlds.
				this.mSubStates[(int)InWorldState.SubState.LiveMode] = new LiveModeState(GameStates.IsMovingWorlds);
				this.mSubStates[(int)InWorldState.SubState.BuildMode] = new BuildModeState();
				this.mSubStates[(int)InWorldState.SubState.BuyMode] = new BuyModeState();
				this.mSubStates[(int)InWorldState.SubState.ShoppingMode] = new ShoppingModeState();
				this.mSubStates[(int)InWorldState.SubState.CASFullMode] = new CASFullModeState();
				this.mSubStates[(int)InWorldState.SubState.CASDresserMode] = new CASDresserModeState();
				this.mSubStates[(int)InWorldState.SubState.CASMirrorMode] = new CASMirrorModeState();
				this.mSubStates[(int)InWorldState.SubState.CASTattooMode] = new CASTattooModeState();
				this.mSubStates[(int)InWorldState.SubState.CASStylistMode] = new CASStylistModeState();
				this.mSubStates[(int)InWorldState.SubState.CASTackMode] = new CASTackModeState();
				this.mSubStates[(int)InWorldState.SubState.CASCollarMode] = new CASCollarModeState();
				this.mSubStates[(int)InWorldState.SubState.CASSurgeryFaceMode] = new CASSurgeryFaceModeState();
				this.mSubStates[(int)InWorldState.SubState.CASSurgeryBodyMode] = new CASSurgeryBodyModeState();
				this.mSubStates[(int)InWorldState.SubState.PlayFlow] = new PlayFlowState();
				this.mSubStates[(int)InWorldState.SubState.EditTown] = new EditTownState();
				this.mSubStates[(int)InWorldState.SubState.BlueprintMode] = new BlueprintModeState();
				this.mSubStates[(int)InWorldState.SubState.CASMermaidMode] = new CASMermaidModeState();
				this.mSubStates[(int)InWorldState.SubState.CABotMode] = new CABModeState();
				this.mSubStates[(int)InWorldState.SubState.CABEditMode] = new CABModeEditState();

				// CareerSelectionMode has no state of its own, so its slot stays empty.
				foreach (InWorldSubState subState in mSubStates)
				{
					if (subState != null)
					{
						// Null slots are skipped, so the CareerSelectionMode slot never reaches
						// the machine.
						mStateMachine.AddState(subState);
					}
				}

				// The machine joins the manager only after all sub-states are added; Shutdown
				// removes it again.
				StateMachineManager.AddMachine(this.mStateMachine);

				// Remap all the simdescription ids in memory used here before continuing.
				if (GameStates.IsTravelling || GameStates.IsEditingOtherTown)
				{
					try
					{
						// A failed remap is swallowed so the load still goes on to import and
						// fix-ups.
						CharacterImportOnGameLoad.RemapSimDescriptionIds();
					}
					catch (Exception)
					{
					}
				}

				if (GameStates.IsTravelling)
				{
					// Travelling imports the arriving household. Otherwise, in a normal world that
					// is not editing another town, leftover travel data is cleared so it cannot
					// leak into this session.
					GameStates.ImportTravellingHousehold();
				}
				else if (!GameStates.IsEditingOtherTown)
				{
					if (GameUtils.GetCurrentWorldType() == WorldType.Normal)
					{
						if (GameStates.HasTravelData)
						{
							GameStates.ClearTravelStatics();
						}
					}
				}

				// Initialize systems that require all objects be instantiated at this point.
				mPostWorldInitializers = new Initializers("PostWorldInitializers", this);
				mPostWorldInitializers.Initialize();
				// OnLoadFixup runs only for loaded saves outside travel-based worlds; new games
				// and travel destinations skip it.
				if (!GameStates.IsNewGame && !GameUtils.IsAnyTravelBasedWorld())
				{
					foreach (SimDescription simDescription in Household.EverySimDescription())
					{
						simDescription.OnLoadFixup();
					}
				}

				List<SimDescription> travelingSims = null;
				if (GameStates.IsTravelling)
				{
					// Pass the value back to the StoryProgressionService if it was created
					travelingSims = GameStates.PostTravelingFixUp();
				}
				if (GameStates.IsEditingOtherTown)
				{
					GameStates.PostLoadEditTownFixup();
				}
				// Runs in every case, after the edit-town fix-up above.
				GameStates.NullEditTownDataDataIfEditingOriginalStartingWorld();
				try
				{
					if (GameUtils.IsAnyTravelBasedWorld())
					{
						// An AgingManager value of -1 skips the fix-up. For example, with
						// GameStates at 3.5 years and AgingManager at 2.0, FixUpAfterTravel gets a
						// delta of 1.5. AgingManager is then set to 3.5 either way.
						if ((travelingSims != null) && (AgingManager.NumberAgingYearsElapsed != -1f))
						{
							float delta = GameStates.NumberAgingYearsElapsed - AgingManager.NumberAgingYearsElapsed;
							StoryProgressionService.FixUpAfterTravel(delta, travelingSims);
						}
						AgingManager.NumberAgingYearsElapsed = GameStates.NumberAgingYearsElapsed;
					}
				}
				catch (Exception)
				{
				}

				// Set the game speed
				GameSpeed gameSpeed = GameSpeed.Paused;
				// The story runs only when starting in LiveMode, not editing another town, and
				// either the change is forced, play-flow game entry is off, a Sim is selected, or
				// the player is travelling. Every other start stays paused.
				bool runningStory = GameStates.StartupState == InWorldState.SubState.LiveMode
					&& !GameStates.IsEditingOtherTown
					&& (GameStates.ForceStateChange
						|| !PlayFlowModel.Singleton.GameEntryLive
						|| PlumbBob.SelectedActor != null
						|| GameStates.IsTravelling);
				if (runningStory)
				{
					// A game loaded from a world file starts at Normal speed; otherwise the
					// persisted speed is restored. The flag is cleared right after, so it affects
					// only this start.
					if (Gameflow.sGameLoadedFromWorldFile)
					{
						gameSpeed = GameSpeed.Normal;
					}
					else
					{
						gameSpeed = Gameflow.sPersistedGameSpeed;
					}
				}
				Gameflow.sGameLoadedFromWorldFile = false;

				// Set the gsme speed from the command line switches
				string speed = CommandLine.FindSwitch("speed");
				int speedValue;
				// A numeric "speed" switch is cast straight to GameSpeed. Any other text is parsed
				// as an enum name, falling back to Normal when it does not parse. The switch
				// overrides the speed chosen above.
				if (speed != null)
				{
					if (int.TryParse(speed, out speedValue))
					{
						gameSpeed = (GameSpeed)speedValue;
					}
					else
					{
						ParserFunctions.TryParseEnum<GameSpeed>(speed, out gameSpeed, GameSpeed.Normal);
					}
				}

				Gameflow.SetGameSpeed(gameSpeed, Gameflow.SetGameSpeedContext.GameStates);

				// Notifications are loaded before Notify, so NotificationManager.Instance can
				// exist when the home notification is created.
				NotificationManager.Load();
				MainMenu.TriggerPendingFsiWorldNotifications();

				if (Accounts.IsLoggedIn())
				{
					Notify(0, 0, 0);
				}

				// Route to the correct subsystem
				switch (GameStates.StartupState)
				{
					case SubState.LiveMode:
						// Vacation or future worlds with no base-camp lot go to EditTown, as does
						// any start where the story is not running. Otherwise the story is running
						// and LiveMode is entered. Branches that open a UI state first enable
						// scene drawing and drop the loading screen.
						if ((GameUtils.IsOnVacation() || GameUtils.IsFutureWorld()) && !EditTownModel.IsAnyLotBaseCampStatic() || !runningStory)
						{
							GameUtils.EnableSceneDraw(true);
							LoadingScreenController.Unload();
							GotoEditTown();
						}
						else if (runningStory)
						{
							GotoLiveMode();
						}
						else
						{
							GameUtils.EnableSceneDraw(true);
							LoadingScreenController.Unload();
							GotoPlayFlow();
						}
						break;
					case SubState.EditTown:
						GameUtils.EnableSceneDraw(true);
						LoadingScreenController.Unload();
						GotoEditTown();
						break;
					case SubState.PlayFlow:
						// In world-builder edit mode, PlayFlow is never shown. Outside it,
						// PlayFlow is used only when it is enabled and game entry is live; every
						// other case falls back to LiveMode.
						if (!World.IsEditInGameFromWBMode())
						{
							if (PlayFlowModel.PlayFlowEnabled && PlayFlowModel.Singleton.GameEntryLive)
							{
								GotoPlayFlow();
								break;
							}
							GameUtils.EnableSceneDraw(true);
							LoadingScreenController.Unload();
							GotoLiveMode();
							break;
						}
						else
						{
							GameUtils.EnableSceneDraw(true);
							LoadingScreenController.Unload();
							GotoLiveMode();
							break;
						}
				}

				if (Gameflow.sShowObjectReplacedWarning)
				{
					// The replaced-objects warning is shown once per load, then its flag is
					// cleared.
					SimpleMessageDialog.Show(Localization.LocalizeString("Ui/Warning/LoadGame:Warning"), Localization.LocalizeString("Ui/Warning/LoadGame:ReplacedObjects"), ModalDialog.PauseMode.PauseSimulator);
					Gameflow.sShowObjectReplacedWarning = false;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Undoes Startup, in roughly reverse order, after the base shutdown.
		/// </summary>
		public override void Shutdown()
		{
			base.Shutdown();

			UIManager.SetOverrideCursor(4099u);
			UIManager.BlackBackground(true);

			// Do any post zoom tasks
			if (mPostZoomTask != null)
			{
				// mPostZoomTask is nulled before DoPostZoomFunction runs. DoPostZoomFunction
				// therefore still invokes the pending function immediately but does not clear
				// mPostZoomFunction itself, so the next line does.
				Simulator.DestroyObject(mPostZoomTask.ObjectId);
				mPostZoomTask = null;
				DoPostZoomFunction();
				mPostZoomFunction = null;
			}

			// Reset the hud split to full for the next state.
			mToggleState = kHUDUiNoDebugging;
			// UpdateUI changes nothing when the top window is already gone.
			UpdateUI();

			Gameflow.SetGameSpeed(GameSpeed.Paused, Gameflow.SetGameSpeedContext.GameStates);
			GameUtils.EnableSceneDraw(false);

			NotificationManager.Unload();
			mHasNotification = false;

			// Startup must have run, since mPostWorldInitializers is used here without a null
			// check.
			mPostWorldInitializers.Shutdown();
			mPostWorldInitializers = null;

			StateMachineManager.RemoveMachine(this.mStateMachine);

			Responder.GameShutdown();
		}

		/// <summary>
		/// Returns true only for LiveMode, BuildMode and BuyMode; every other value, including
		/// Count, None and unknown ids, gives false.
		/// </summary>
		public static bool HomeTNSShouldShowInThisState(int state)
		{
			bool show = false;

			switch ((SubState)state)
			{
				case SubState.LiveMode:
				case SubState.BuildMode:
				case SubState.BuyMode:
					show = true;
					break;
				case SubState.CASFullMode:
				case SubState.CASDresserMode:
				case SubState.CASMirrorMode:
				case SubState.CASTattooMode:
				case SubState.CASStylistMode:
				case SubState.CASTackMode:
				case SubState.CASCollarMode:
				case SubState.CASSurgeryFaceMode:
				case SubState.CASMermaidMode:
				case SubState.CASSurgeryBodyMode:
				case SubState.ShoppingMode:
				case SubState.CareerSelectionMode:
				case SubState.EditTown:
				case SubState.PlayFlow:
				case SubState.BlueprintMode:
				case SubState.CABotMode:
				case SubState.CABEditMode:
				case SubState.Count:
				case SubState.None:
				default:
					break;
			}

			return show;
		}

		/// <summary>
		/// Social-features callback, also called directly from Startup. The logged-in case creates
		/// the home notification once, and only when the options allow it; the logged-out case
		/// clears the home-screen category if this state created it. Exceptions are caught so the
		/// listener never throws back to the caller.
		/// </summary>
		public void Notify(uint functionID, uint result, long param)
		{
			try
			{
				CR_FUNC_ID functionId = (CR_FUNC_ID)functionID;

				switch (functionId)
				{
					case CR_FUNC_ID.GET_LOGGEDIN_STATUS:
						if (Accounts.IsLoggedIn() && Responder.Instance.OptionsModel.CanShowConnectedTNS())
						{
							NotificationManager tnsManager = NotificationManager.Instance;
							// mHasNotification prevents a second ConnectHomeNotification and a
							// repeat of the offline message send.
							if ((tnsManager != null) && !mHasNotification)
							{
								mHasNotification = true;
								ConnectHomeNotification.Create();
								InGameWallController.SendOfflineTNSMessages();
							}
						}
						break;
					case CR_FUNC_ID.LOGGED_OUT:
						NotificationManager tnsManager2 = NotificationManager.Instance;
						if ((tnsManager2 != null) && mHasNotification)
						{
							tnsManager2.ClearAllInCategory(NotificationManager.TNSCategory.HomeScreen);
							mHasNotification = false;
						}
						break;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Central route for every sub-state change. The machine performs the actual switch after
		/// SetNextState, not this method. Callers outside the Goto helpers should still use this
		/// method, so the return states, notifications and the changing event stay consistent.
		/// </summary>
		internal void GotoSubState(InWorldState.SubState stateID)
		{
			// store the previous state
			mPrevStateId = (mStateMachine.CurState != null ? (SubState)mStateMachine.CurStateId : SubState.None);

			mNextStateId = stateID;

			if (mStateMachine.CurStateId != (int)SubState.None)
			{
				// A current sub-state whose WillExit is false blocks the change. mNextStateId goes
				// back to None, and nothing else runs.
				InWorldSubState subState = mStateMachine.CurState as InWorldSubState;
				if ((subState != null) && !subState.WillExit)
				{
					mNextStateId = SubState.None;
					return;
				}
			}

			// TNS upkeep code
			if (Accounts.IsLoggedIn())
			{
				uint connectedOption = 0;
				// The home notification is kept only while logged in, the device option
				// ReceiveConnectTNS is non-zero, and the target is Live, Build or Buy. In any
				// other logged-in case an existing notification is cleared.
				DeviceConfig.GetOption("ReceiveConnectTNS", out connectedOption);
				if (HomeTNSShouldShowInThisState((int)mNextStateId) && (connectedOption != 0))
				{
					NotificationManager tnsManager = NotificationManager.Instance;
					if ((tnsManager != null) && !mHasNotification)
					{
						mHasNotification = true;
						ConnectHomeNotification.Create();
						InGameWallController.SendOfflineTNSMessages();
					}
				}
				else
				{
					NotificationManager tnsManager = NotificationManager.Instance;
					if ((tnsManager != null) && mHasNotification)
					{
						tnsManager.ClearAllInCategory(NotificationManager.TNSCategory.HomeScreen);
						mHasNotification = false;
					}
				}
			}

			// Check if we're transitioning out of build/buy mode.  In that case,
			// we need to clear out the tns messages we got from the store.
			bool prevWasBuildBuy = ((mPrevStateId == SubState.BuildMode) || (mPrevStateId == SubState.BuyMode));
			bool nextIsBuildBuy = ((mNextStateId == SubState.BuildMode) || (mNextStateId == SubState.BuyMode));
			// Store notifications are cleared only when leaving the Build/Buy pair. Moving between
			// Build and Buy keeps them.
			if (prevWasBuildBuy && !nextIsBuildBuy)
			{
				Responder.Instance.BuildBuyModel.ClearStoreTNSMessages();
			}

			foreach (InWorldSubState inWorldSubState in mSubStates)
			{
				if (inWorldSubState != null)
				{
					// Every constructed sub-state receives the requested id, not just the current
					// one.
					inWorldSubState.UpdateReturnState(stateID);
				}
			}
			UIManager.GetSceneWindow().CursorID = 0;

			// Leaving LiveMode restores the full HUD, so a hidden-HUD toggle does not carry into
			// other modes.
			if (mPrevStateId == SubState.LiveMode)
			{
				mToggleState = kHUDUiNoDebugging;
				UpdateUI();
			}

			if (InWorldSubStateChanging != null)
			{
				// Listeners get the previous and requested ids before the machine is asked to
				// switch.
				InWorldSubStateChanging(mPrevStateId, stateID);
			}

			mStateMachine.SetNextState((int)stateID);
		}

		/// <summary>
		/// True while a save prompt is open or the machine holds a pending state id (anything other
		/// than -1).
		/// </summary>
		internal bool IsCurrentlySwitchingSubStates
		{
			get
			{
				return sStateChangeDialogUp || (mStateMachine.PendingStateId != -1);
			}
		}

		/// <summary>
		/// Switches to whatever the current sub-state reports as its ReturnState. Nothing happens
		/// while a switch is in progress or when there is no current sub-state.
		/// </summary>
		internal void GotoReturnState()
		{
			if (IsCurrentlySwitchingSubStates)
			{
				return;
			}

			if (mStateMachine.CurStateId != (int)SubState.None)
			{
				InWorldSubState subState = mStateMachine.CurState as InWorldSubState;

				if (subState != null)
				{
					GotoSubState(subState.ReturnState);
				}
			}
		}

		/// <summary>
		/// With no current sub-state this reports true, so callers treat that as free to leave.
		/// </summary>
		internal bool WillExit
		{
			get
			{
				InWorldSubState subState = mStateMachine.CurState as InWorldSubState;
				return (subState == null) || subState.WillExit;
			}
		}

		/// <summary>
		/// Gives None when no sub-state is current or the current one is not an InWorldSubState.
		/// </summary>
		internal SubState ReturnState
		{
			get
			{
				if (mStateMachine.CurStateId != (int)SubState.None)
				{
					InWorldSubState subState = mStateMachine.CurState as InWorldSubState;

					if (subState != null)
						return subState.ReturnState;
				}

				return SubState.None;
			}
		}

		public bool EnableBuildMode
		{
			set
			{
				mEnableBuildMode = value;
				// The HUD is told too, so its controls match the gate used by GotoBuildMode.
				HudController.EnableBuildMode = value;
			}
		}

		/// <summary>
		/// Ignored while switching or when build mode is disabled. When coming from Buy or
		/// Blueprint, that state's transition flag is set first. The lot and args are stored on
		/// BuildModeState before the switch, so they are in place when it starts.
		/// </summary>
		internal void GotoBuildMode(Lot lot, EventArgs optionalArgs)
		{
			if (IsCurrentlySwitchingSubStates)
			{
				return;
			}

			if (mEnableBuildMode)
			{
				if (mStateMachine.CurStateId == (int)SubState.BuyMode)
				{
					BuyModeState bms = mSubStates[(int)SubState.BuyMode] as BuyModeState;
					if (bms != null)
						bms.TransitionToBuildMode = true;
				}
				else if (mStateMachine.CurStateId == (int)SubState.BlueprintMode)
				{
					BlueprintModeState bms = mSubStates[(int)SubState.BlueprintMode] as BlueprintModeState;
					if (bms != null)
						bms.TransitionToBuildBuyMode = true;
				}

				BuildModeState buildModeState = mSubStates[(int)SubState.BuildMode] as BuildModeState;
				if (buildModeState != null)
				{
					buildModeState.Lot = lot;
					buildModeState.OptionalArgs = optionalArgs;
				}

				GotoSubState(SubState.BuildMode);
			}
		}

		public bool EnableBuyMode
		{
			set
			{
				mEnableBuyMode = value;
				HudController.EnableBuyMode = value;
			}
		}

		internal void GotoBuyMode(Lot lot, EventArgs optionalArgs)
		{
			if (IsCurrentlySwitchingSubStates)
			{
				return;
			}

			if (mEnableBuyMode)
			{
				// Mirror of GotoBuildMode: flags a Build or Blueprint state as transitioning, then
				// hands the lot and args to BuyModeState.
				if (mStateMachine.CurStateId == (int)SubState.BuildMode)
				{
					BuildModeState bms = mSubStates[(int)SubState.BuildMode] as BuildModeState;
					if (bms != null)
						bms.TransitionToBuyMode = true;
				}
				else if (mStateMachine.CurStateId == (int)SubState.BlueprintMode)
				{
					BlueprintModeState bms = mSubStates[(int)SubState.BlueprintMode] as BlueprintModeState;
					if (bms != null)
						bms.TransitionToBuildBuyMode = true;
				}

				BuyModeState buyModeState = mSubStates[(int)SubState.BuyMode] as BuyModeState;
				if (buyModeState != null)
				{
					buyModeState.Lot = lot;
					buyModeState.OptionalArgs = optionalArgs;
				}

				GotoSubState(SubState.BuyMode);
			}
		}

		/// <summary>
		/// True in any build-buy-like state. Otherwise it is false only when the selected Sim's
		/// home lot is a commercial modular store; no Sim or no home lot also gives true.
		/// </summary>
		public static bool CanEnableBuildBuy()
		{
			if (GameStates.IsBuildBuyLikeState)
			{
				return true;
			}

			Sim sim = PlumbBob.SelectedActor;
			if (sim != null)
			{
				Lot lot = sim.LotHome;
				if (lot != null)
				{
					if (lot.LotType == LotType.Commercial)
					{
						if (lot.CommercialLotSubType == CommercialLotSubType.kModularStore)
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Needs both build and buy enabled. The lot and mode are stored on BlueprintModeState, and
		/// when coming from Build or Buy, that state's ReturnState is copied so Blueprint returns
		/// where Build or Buy would have.
		/// </summary>
		internal void GotoBlueprintMode(Lot lot, bool isBuyMode)
		{
			if (IsCurrentlySwitchingSubStates)
			{
				return;
			}

			if (mEnableBuyMode && mEnableBuildMode)
			{
				BlueprintModeState bms = mSubStates[(int)SubState.BlueprintMode] as BlueprintModeState;
				if (bms != null)
				{
					bms.Lot = lot;
					bms.IsBuyMode = isBuyMode;
				}

				if (mStateMachine.CurStateId == (int)SubState.BuildMode)
				{
					BuildModeState buildModeState = mSubStates[(int)SubState.BuildMode] as BuildModeState;
					if (buildModeState != null)
					{
						buildModeState.TransitionToBuyMode = true;
					}
					bms.UpdateReturnState(buildModeState.ReturnState);
				}
				else if (mStateMachine.CurStateId == (int)SubState.BuyMode)
				{
					BuyModeState buyModeState = mSubStates[(int)SubState.BuyMode] as BuyModeState;
					if (buyModeState != null)
					{
						buyModeState.TransitionToBuildMode = true;
					}
					bms.UpdateReturnState(buyModeState.ReturnState);
				}
				GotoSubState(SubState.BlueprintMode);
			}
		}


		internal void GotoPlayFlow()
		{
			GotoSubState(SubState.PlayFlow);
		}

		/// <summary>
		/// Entry from no state (-1), full CAS or PlayFlow switches directly. Build and Buy switch
		/// directly when they were opened from game entry, and otherwise ask to save first. Live
		/// and any other state always ask.
		/// </summary>
		internal void GotoEditTown()
		{
			int cur = mStateMachine.CurStateId;

			switch (cur)
			{
				case -1:
				case (int)SubState.CASFullMode:
				case (int)SubState.PlayFlow:
					GotoSubState(SubState.EditTown);
					break;
				case (int)SubState.BuildMode:
					if (Responder.Instance.BuildModel.FromGameEntry || PromptedSave())
					{
						GotoSubState(SubState.EditTown);
					}
					break;
				case (int)SubState.BuyMode:
					if (Responder.Instance.BuildModel.FromGameEntry || PromptedSave())
					{
						GotoSubState(SubState.EditTown);
					}
					break;
				case (int)SubState.LiveMode:
				default:
					if (PromptedSave())
					{
						GotoSubState(SubState.EditTown);
					}
					break;
			}
		}

		/// <summary>
		/// Leaving EditTown for LiveMode goes through the save prompt; from any other state the
		/// switch is immediate. Requests during a switch are ignored.
		/// </summary>
		internal void GotoLiveMode()
		{
			if (IsCurrentlySwitchingSubStates)
			{
				return;
			}

			if (mStateMachine.CurStateId != (int)SubState.EditTown)
			{
				GotoSubState(SubState.LiveMode);
			}
			else
			{
				if (PromptedSave())
				{
					GotoSubState(SubState.LiveMode);
				}
			}
		}

		/// <summary>
		/// The shopping state is filled with the store data before the switch, so it starts already
		/// populated.
		/// </summary>
		internal void GotoShoppingMode(Dictionary<string, List<IShoppingUIItem>> storeItemDictionary,
			List<IShoppingUIRecipe> recipeList, ShoppingRabbitHole.ShoppingFinished finishedCallback,
			ShoppingRabbitHole.CreateSellableCallback createSellableCallback, Sim curCustomer, Inventory inventory,
			List<IShopItem> loadedShoppingCart, List<string> savedCart, IShopItem couponItem, bool sortedByDefault)
		{
			ShoppingModeState shoppingModeState = mSubStates[(int)SubState.ShoppingMode] as ShoppingModeState;

			if (shoppingModeState != null)
			{
				shoppingModeState.Populate(storeItemDictionary, recipeList, finishedCallback, createSellableCallback, curCustomer, inventory,
					loadedShoppingCart, savedCart, couponItem, sortedByDefault);
			}

			GotoSubState(SubState.ShoppingMode);
		}

		/// <summary>
		/// Passes any id straight to GotoSubState, so callers must give a CAS id that has a slot.
		/// </summary>
		internal void GotoCASMode(SubState casState)
		{
			GotoSubState(casState);
		}

		/// <summary>
		/// The bounds check makes -1, None (21) and Camming (22) return null instead of indexing
		/// past the array.
		/// </summary>
		internal InWorldSubState CurrentSubState
		{
			get
			{
				if (mStateMachine.CurStateId >= 0 && mStateMachine.CurStateId < mSubStates.Length)
				{
					return mSubStates[mStateMachine.CurStateId];
				}

				return null;
			}
		}

		/// <summary>
		/// After this, a world quit event sends the game to LeaveInWorld, and social-feature events
		/// reach Notify.
		/// </summary>
		public void RegisterEventHandlers()
		{
			World.OnWorldQuitEventHandler += OnWorldQuit;
			SocialFeaturesEventSystem.Instance.RegisterListener(this);
		}

		public void UnregisterEventHandlers()
		{
			World.OnWorldQuitEventHandler -= OnWorldQuit;
		}

		public void InitSceneWindow()
		{
			SceneMgrWindow sceneWin = UIManager.GetSceneWindow();

			if (sceneWin != null)
			{
				// Routes scene-window trigger events to OnTriggerDown.
				sceneWin.TriggerDown += OnTriggerDown;
			}
		}

		public void ShutdownSceneWindow()
		{
			SceneMgrWindow sceneWin = UIManager.GetSceneWindow();

			if (sceneWin != null)
			{
				sceneWin.StopForwardingAllEvents();
			}
		}

		/// <summary>
		/// The HUD layout is applied first, then the debug display panel is loaded, then each
		/// sub-state loads its own UI.
		/// </summary>
		public void LoadUI()
		{
			UpdateUI();

			// Debug display panel positioning
			ResourceKey nameLayoutKey = ResourceKey.CreateUILayoutKey("DebugDisplayPanel", 0);
			mDebugDisplayPanelLayout = UIManager.LoadLayoutAndAddToWindow(nameLayoutKey, UICategory.GameStates);

			foreach (InWorldSubState subState in mSubStates)
			{
				if (subState != null)
				{
					subState.LoadUI();
				}
			}

			AnimationDebugWindow.Load();
		}

		/// <summary>
		/// Sub-state UI is unloaded first. The debug panel is shut down, disposed and nulled, so a
		/// second call skips it.
		/// </summary>
		public void UnloadUI()
		{
			foreach (InWorldSubState subState in mSubStates)
			{
				if (subState != null)
				{
					subState.UnloadUI();
				}
			}

			if (mDebugDisplayPanelLayout != null)
			{
				mDebugDisplayPanelLayout.Shutdown();
				mDebugDisplayPanelLayout.Dispose();
				mDebugDisplayPanelLayout = null;
			}

			AnimationDebugWindow.Unload();
		}

		public static void OnWorldQuit(object sender, EventArgs args)
		{
			GameStates.GotoState(GameState.LeaveInWorld);
		}

		private void MockTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
		{
			if (eventArgs.Context == InputContext.gDefault
				&& eventArgs.TriggerCode == 66387968u)
			{
				// Toggle to all hud elements.
				sender.Visible = !sender.Visible;
			}
		}

		public delegate void UpdateDebugDisplayPanelTextCallback();
		public static event UpdateDebugDisplayPanelTextCallback UpdateDebugDisplayPanelText;
		/// <summary>
		/// Raises the static event only when a handler is attached.
		/// </summary>
		internal static void TriggerUpdateDebugDisplayPanelText()
		{
			if (UpdateDebugDisplayPanelText != null)
			{
				UpdateDebugDisplayPanelText();
			}
		}

		/// <summary>
		/// Returns true when the caller may continue to the next state. In build-buy-like states
		/// the only choice is to continue without saving. Otherwise "save and continue" returns
		/// true only if SaveGame succeeds, "continue" returns true directly, and cancel or a failed
		/// save returns false. sStateChangeDialogUp is cleared on every path.
		/// </summary>
		internal static bool PromptedSave()
		{
			sStateChangeDialogUp = true;
			if (GameStates.IsBuildBuyLikeState)
			{
				string prompt = Localization.LocalizeString("Ui/Caption/QuitDialog:PromptEditTownNoSave");
				string save = Localization.LocalizeString("Ui/Caption/PromptedSave:Continue");
				string cancel = Localization.LocalizeString("Ui/Caption/PromptedSave:Cancel");
				// Go to edittown with no saving
				if (TwoButtonDialog.Show(prompt, save, cancel))
				{
					sStateChangeDialogUp = false;
					return true;
				}
			}
			else
			{
				string prompt = Localization.LocalizeString("Ui/Caption/PromptedSave:PromptEditTown");
				string save = Localization.LocalizeString("Ui/Caption/PromptedSave:SaveAndContinue");
				string dontSave = Localization.LocalizeString("Ui/Caption/PromptedSave:Continue");
				string cancel = Localization.LocalizeString("Ui/Caption/PromptedSave:Cancel");

				ThreeButtonDialog.ButtonPressed result = ThreeButtonDialog.Show(prompt, save, dontSave, cancel);
				if (result == ThreeButtonDialog.ButtonPressed.FirstButton)
				{
					OptionsModel optionsModel = Responder.Instance.OptionsModel as OptionsModel;
					if (optionsModel.SaveGame(true))
					{
						sStateChangeDialogUp = false;
						return true;
					}
				}
				else if (result == ThreeButtonDialog.ButtonPressed.SecondButton)
				{
					// Go to edittown without saving
					sStateChangeDialogUp = false;
					return true;
				}
			}
			sStateChangeDialogUp = false;
			return false;
		}

		/// <summary>
		/// Same pattern for quitting, but without the dialog flag, and hosting also forces the
		/// no-save prompt.
		/// </summary>
		internal static bool PromptedQuit()
		{
			if (GameStates.IsBuildBuyLikeState || Passport.Passport.Instance.IsCurrentlyHosting())
			{
				string prompt = Localization.LocalizeString("Ui/Caption/QuitDialog:PromptMainMenuNoSave");
				string exit = Localization.LocalizeString("Ui/Caption/Global:Exit");
				string cancel = Localization.LocalizeString("Ui/Caption/QuitDialog:Cancel");

				if (TwoButtonDialog.Show(prompt, exit, cancel))
				{
					return true;
				}
			}
			else
			{
				string prompt = Localization.LocalizeString("Ui/Caption/QuitDialog:Prompt");
				string save = Localization.LocalizeString("Ui/Caption/QuitDialog:SaveAndQuit");
				string dontSave = Localization.LocalizeString("Ui/Caption/QuitDialog:QuitWithoutSaving");
				string cancel = Localization.LocalizeString("Ui/Caption/QuitDialog:Cancel");

				ThreeButtonDialog.ButtonPressed result = ThreeButtonDialog.Show(prompt, save, dontSave, cancel);
				if (result == ThreeButtonDialog.ButtonPressed.FirstButton)
				{
					OptionsModel optionsModel = Responder.Instance.OptionsModel as OptionsModel;

					string morePrompt = Localization.LocalizeString("Ui/Caption/QuitDialog:PromptPassport");
					string cont = Localization.LocalizeString("Ui/Caption/QuitDialog:Continue");
					string main = Localization.LocalizeString("Ui/Caption/QuitDialog:SendSimViaPassport");

					// upsell passport?
					if (GameUtils.IsInstalled(ProductVersion.EP4) && Passport.Passport.AreSimsAvailable() && !Passport.Passport.HasSimBeenSentToPassport)
					{
						if (TwoButtonDialog.Show(morePrompt, cont, main))
						{
							if (optionsModel.SaveGame(true))
							{
								return true;
							}
						}
						else
						{
							LoginDialog.PromptIfSuccessCall(PassportBookController.Show);
						}
					}

					if (optionsModel.SaveGame(true))
					{
						return true;
					}
				}
				else if (result == ThreeButtonDialog.ButtonPressed.SecondButton)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Handles game-state triggers forwarded from elsewhere. Console and exit work are queued
		/// as simulator tasks rather than run inside the input callback.
		/// </summary>
		public void ForwardTrigger(WindowBase sender, UITriggerEventArgs eventArgs)
		{
			switch ((GameStateTriggerCode)eventArgs.TriggerCode)
			{
				case GameStateTriggerCode.QuitApplication:
					GameStates.TransitionToGameStateQuit();
					break;
				case GameStateTriggerCode.ToggleFullScreen:
					UIManager.ToggleFullScreen();
					break;
				case GameStateTriggerCode.CommandConsoleDialog:
					Simulator.AddObject(new OneShotFunctionTask(RunCommandConsole));
					break;
				case GameStateTriggerCode.ExitWorld:
					// mQuitting is set now, but the quit dialog itself runs later in
					// ExitToMainMenu.
					GameStates.mQuitting = true;
					Simulator.AddObject(new OneShotFunctionTask(ExitToMainMenu));
					break;
			}
		}

		private static void RunCommandConsole()
		{
			CommandConsoleDialog.Show();
		}

		/// <summary>
		/// Hotkeys are ignored while any loading screen exists. The current sub-state sees input
		/// first, and returning true consumes it before the shared handling below.
		/// </summary>
		private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
		{
			// Explicitly disable all hotkeys, should we have any, if the LoadingScreenController is visible
			if (LoadingScreenController.Instance != null)
				return;

			// Give the current subState first crack at the input
			InWorldSubState subState = CurrentSubState;
			if ((subState != null) && subState.OnTriggerDown(eventArgs))
			{
				return;
			}

			switch ((GameStateTriggerCode)eventArgs.TriggerCode)
			{
				case GameStateTriggerCode.ToggleUI:
					// Compares instances, so the HUD toggle works only while LiveModeState is the
					// current state.
					if (mStateMachine.CurState == mSubStates[(int)SubState.LiveMode])
					{
						ToggleUI();
					}
					break;
				case GameStateTriggerCode.Inventory:
					// The inventory key works only when the tutorial mask shows the HUD inventory.
					// It opens the Inventory panel, or closes the info panel if that panel is
					// already showing.
					if (TutorialControlMask.IsVisible(TutorialControlMask.ControlIds.HUDInventory))
					{
						Audio.StartSound("ui_secondary_button");

						// The inventory hotkey toggles the Inventory info panel.
						if (HudController.InfoState != InfoState.Inventory)
						{
							HudController.SetInfoState(InfoState.Inventory);
						}
						else
						{
							// Closes the Tray
							Audio.StartSound("ui_hud_panel_open");
							HudController.SetInfoState(InfoState.None);
						}
					}
					break;
				case GameStateTriggerCode.CenterOnSelectedSim:
					Camera.FocusOnSelectedSim();
					break;
				case GameStateTriggerCode.CenterOnSelectedSimLotCurrent:
					Audio.StartSound("ui_button_zoom_home");
					Sims3.UI.Responder.Instance.CameraModel.SetCameraView(CameraView.NearSelectedSim, true);
					break;
				case GameStateTriggerCode.SelectNextSim:
					LotManager.SelectNextSim();
					Camera.FocusOnSelectedSim();
					break;
				case GameStateTriggerCode.ExitWorld:
					GameStates.mQuitting = true;
					Simulator.AddObject(new OneShotFunctionTask(ExitToMainMenu));
					break;
				case GameStateTriggerCode.ToggleVideoRecorder:
					Audio.StartSound("ui_primary_button");
					Status status = VideoRecorder.Status;
					// The same key starts recording, or stops it when already recording.
					if (status == Status.Recording)
					{
						UIUtils.StopVideoRecorder();
					}
					else
					{
						UIUtils.StartVideoRecorder();
					}
					break;
				case GameStateTriggerCode.TakeSnapshot:
					Audio.StartSound("ui_camera_photo");
					// The snapshot file name is set before the flash and capture.
					VideoRecorder.SnapshotFileName = "Screenshot";

					CameraFlash.Flash();
					VideoRecorder.TakeSnapshot();
					break;
				case GameStateTriggerCode.TakePhotograph:
					Photography.OnTriggerTakePhotograph();
					break;
				case GameStateTriggerCode.MapViewChange:
					Camera.ToggleMapView();
					break;
			}
		}

		private static GameObject ConvertToGameObject(object o)
		{
			return o as GameObject;
		}

		/// <summary>
		/// Queues the quit dialog as a simulator task instead of showing it from the window
		/// callback.
		/// </summary>
		public static bool ExplorerExitToMainMenu(WindowBase win)
		{
			GameStates.mQuitting = true;
			Simulator.AddObject(new OneShotFunctionTask(ExitToMainMenu));
			return false;
		}

		public static bool ExplorerExitToMainMenuNoCancelLogout(WindowBase win)
		{
			GameStates.mQuitting = true;
			Simulator.AddObject(new OneShotFunctionTask(ExitToMainMenuNoCancelLogout));
			return false;
		}

		public static void ExplorerExitToLauncher()
		{
			Simulator.AddObject(new OneShotFunctionTask(ExitToLauncher));
		}

		/// <summary>
		/// Saving is allowed outside CAS and build-buy-like states.
		/// </summary>
		public static bool IsInSaveGameState()
		{
			bool result = GameStates.IsCasState || GameStates.IsBuildBuyLikeState;
			return !result;
		}

		/// <summary>
		/// Also refuses while switching sub-states, while a quit task is running, or while quitting
		/// is disabled.
		/// </summary>
		public static bool CanSaveGame()
		{
			return IsInSaveGameState() && !(GameStates.IsCurrentlySwitchingSubStates ||
				GameStates.mQuittingTaskStarted || GameStates.QuitDisabled);
		}

		public static bool InMainMenuState()
		{
			return GameStates.IsInMainMenuState;
		}

		/// <summary>
		/// Unlike ExitToMainMenu, this returns without a dialog in CAS or build-buy-like states. It
		/// offers only save or quit, with no cancel, and logs out of social features after either
		/// choice.
		/// </summary>
		private static void ExitToMainMenuNoCancelLogout()
		{
			if (GameStates.IsCurrentlySwitchingSubStates || GameStates.mQuittingTaskStarted || GameStates.QuitDisabled)
			{
				return;
			}

			if (GameStates.IsCasState || GameStates.IsBuildBuyLikeState)
			{
				return;
			}

			// Marks the quit task as started so a second queued exit returns at the check above
			// until this one finishes.
			GameStates.mQuittingTaskStarted = true;

			string prompt = Localization.LocalizeString("Ui/Caption/QuitToMainMenuDialog:Prompt");
			string save = Localization.LocalizeString("Ui/Caption/QuitToMainMenuDialog:SaveAndQuit");
			string dontSave = Localization.LocalizeString("Ui/Caption/QuitToMainMenuDialog:QuitWinhoutSaving");

			bool dontPromptForPassportAndJustSave = TwoButtonDialog.Show(prompt, save, dontSave);

			if (dontPromptForPassportAndJustSave)
			{
				OptionsModel optionsModel = Responder.Instance.OptionsModel as OptionsModel;
				if (optionsModel.SaveGame(true))
				{
					GameStates.TransitionToLeaveInWorld();
				}
			}
			else
			{
				GameStates.TransitionToLeaveInWorld();
			}

			SocialFeaturesUIManager.Logout();
			// Both quit flags are reset on every path past the early checks, whether or not the
			// transition happened.
			GameStates.mQuitting = false;
			GameStates.mQuittingTaskStarted = false;
		}

		/// <summary>
		/// Prompt for leaving to the main menu. CAS, build-buy-like states and hosting only offer
		/// exit without saving. Otherwise the choices are save then leave (leaves only if the save
		/// succeeds), leave without saving, or cancel.
		/// </summary>
		private static void ExitToMainMenu()
		{
			if (GameStates.IsCurrentlySwitchingSubStates || GameStates.mQuittingTaskStarted || GameStates.QuitDisabled)
			{
				return;
			}

			GameStates.mQuittingTaskStarted = true;

			if (GameStates.IsCasState || GameStates.IsBuildBuyLikeState || Passport.Passport.Instance.IsCurrentlyHosting())
			{
				string prompt = Localization.LocalizeString("Ui/Caption/QuitDialog:PromptMainMenuNoSave");
				string exit = Localization.LocalizeString("Ui/Caption/Global:Exit");
				string cancel = Localization.LocalizeString("Ui/Caption/QuitDialog:Cancel");

				if (TwoButtonDialog.Show(prompt, exit, cancel))
				{
					GameStates.TransitionToLeaveInWorld();
				}
			}
			else
			{
				string prompt = Localization.LocalizeString("Ui/Caption/QuitToMainMenuDialog:Prompt");
				string save = Localization.LocalizeString("Ui/Caption/QuitToMainMenuDialog:SaveAndQuit");
				string dontSave = Localization.LocalizeString("Ui/Caption/QuitToMainMenuDialog:QuitWinhoutSaving");
				string cancel = Localization.LocalizeString("Ui/Caption/QuitToMainMenuDialog:Cancel");

				ThreeButtonDialog.ButtonPressed result = ThreeButtonDialog.Show(prompt, save, dontSave, cancel);
				if (result == ThreeButtonDialog.ButtonPressed.FirstButton)
				{
					OptionsModel optionsModel = Responder.Instance.OptionsModel as OptionsModel;
					if (optionsModel.SaveGame(true))
					{
						GameStates.TransitionToLeaveInWorld();
					}
				}
				else if (result == ThreeButtonDialog.ButtonPressed.SecondButton)
				{
					GameStates.TransitionToLeaveInWorld();
				}
				
			}
			GameStates.mQuitting = false;
			GameStates.mQuittingTaskStarted = false;
		}

		/// <summary>
		/// Starts the launcher, then pauses the game.
		/// </summary>
		private static void ExitToLauncher()
		{
			GameUtils.StartLauncher();
			Gameflow.SetGameSpeed(GameSpeed.Paused, Gameflow.SetGameSpeedContext.GameStates);
		}

		public static bool ExplorerExitToMainMenuNoCheck(WindowBase win)
		{
			Simulator.AddObject(new OneShotFunctionTask(ExitToMainMenuNoCheck));
			return false;
		}

		/// <summary>
		/// Leaves the world without any prompt or flag checks.
		/// </summary>
		private static void ExitToMainMenuNoCheck()
		{
			GameStates.TransitionToLeaveInWorld();
		}

		/// <summary>
		/// Reloads the current load file into LiveMode, with its metadata refreshed from the
		/// main-menu model first.
		/// </summary>
		private static void ReloadLastWorld()
		{
			SubState curState = SubState.LiveMode;
			SaveGameMetadata saveGameMetaData = new SaveGameMetadata();
			saveGameMetaData.mSaveFile = GameStates.LoadFileName;
			Sims3.UI.Responder.Instance.MainMenuModel.GetSaveFileDetails(ref saveGameMetaData);
			GameStates.TransitionToGameStateReloadWorld(GameStates.LoadFileName, saveGameMetaData, curState, true);
		}

		/// <summary>
		/// During the intro tutorial the key does nothing, so the full HUD stays visible.
		/// </summary>
		private void ToggleUI()
		{
			// Show the full UI in intro tutorial.
			if (IntroTutorial.IsRunning)
				return;

			// For example, from 0x01 it becomes 0x04, and from 0x04 or any other value it becomes
			// 0x01.
			mToggleState = (mToggleState == kHUDUiNoDebugging) ? KNoHudWithExceptions : kHUDUiNoDebugging;
			UpdateUI();
		}

		/// <summary>
		/// Puts back the full HUD layout, bypassing the tutorial check in ToggleUI.
		/// </summary>
		public void RestoreUIVisibility()
		{
			mToggleState = kHUDUiNoDebugging;
			UpdateUI();
		}

		// Call a function after a delay once a zoom has been requested
		private Function mPostZoomFunction;
		private OneShotFunctionTask mPostZoomTask;
		/// <summary>
		/// Only one delayed call can be pending. While a task or function is stored, the request is
		/// refused with false. The delay is counted in seconds by the simulator task.
		/// </summary>
		internal bool PostZoomFunction(Function function, float delay)
		{
			// Currently the game supports 1 post zoom function
			if ((mPostZoomTask == null) && (mPostZoomFunction == null))
			{
				mPostZoomFunction = function;
				mPostZoomTask = new OneShotFunctionTask(DoPostZoomFunction, StopWatch.TickStyles.Seconds, delay);
				Simulator.AddObject(mPostZoomTask);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Reads the function before clearing the fields, so the callback may register a new
		/// post-zoom function. The function field is cleared only when a task was set; Shutdown
		/// covers the other case.
		/// </summary>
		private void DoPostZoomFunction()
		{
			Function performQ = mPostZoomFunction;
			if (mPostZoomTask != null)
			{
				mPostZoomFunction = null;
			}

			mPostZoomTask = null;
			if (performQ != null)
			{
				performQ();
			}
		}

		/// <summary>
		/// Looks up the HUD child windows of the top window by id, then sets their visibility for
		/// mToggleState. Nothing happens when there is no top window, and the open/close sound
		/// plays only when no loading screen exists.
		/// </summary>
		private void UpdateUI()
		{
			WindowBase editModeBGWin = UIManager.GetUITopWindow();
			if (editModeBGWin != null)
			{
				WindowBase moneyWin = editModeBGWin.GetChildByID(57857284u, true);
				WindowBase debugUI = editModeBGWin.GetChildByID(57857283u, true);
				WindowBase testingUI = editModeBGWin.GetChildByID(57857282u, true);
				WindowBase menuButtonGrp = editModeBGWin.GetChildByID(57857281u, true);
				WindowBase objectiveGrp = editModeBGWin.GetChildByID(57857285u, true);
				WindowBase stateSwitchGrp = editModeBGWin.GetChildByID(57857290u, true);
				WindowBase hotbarGrp = editModeBGWin.GetChildByID(57857287u, true);
				WindowBase buildBuyControls = editModeBGWin.GetChildByID(57857286u, true);
				WindowBase objectCursorWindow = editModeBGWin.GetChildByID(57857288u, true);
				WindowBase skillProgressionWindow = editModeBGWin.GetChildByID(57857289u, true);
				WindowBase locationTextWindow = editModeBGWin.GetChildByID(57857293u, true);
				WindowBase helpReminderWindow = editModeBGWin.GetChildByID(57857292u, true);
				WindowBase autoSkillWindow = editModeBGWin.GetChildByID(57857296u, true);
				WindowBase GameSpeedDropdownWindow = editModeBGWin.GetChildByID(57857295u, true);
				WindowBase localSavingProgressBar = editModeBGWin.GetChildByID(57857297u, true);

				switch (this.mToggleState)
				{
					case 0x00:
						{
							if (LoadingScreenController.Instance == null)
							{
								Audio.StartSound("ui_hardwindow_open");
							}
							moneyWin.Visible = true;
							menuButtonGrp.Visible = true;
							hotbarGrp.Visible = true;
							buildBuyControls.Visible = true;
							skillProgressionWindow.Visible = true;
							autoSkillWindow.Visible = true;
							testingUI.Visible = true;
							locationTextWindow.Visible = true;
							helpReminderWindow.Visible = true;
							GameSpeedDropdownWindow.Visible = true;
							objectiveGrp.Visible = true;
							objectCursorWindow.Visible = true;
							localSavingProgressBar.Visible = true;
							GameUtils.ToggleDebugInfo(true);
							debugUI.Visible = false;
							stateSwitchGrp.Visible = false;
							break;
						}
					// Default layout: all HUD parts except the menu buttons, debug UI and
					// state-switch group are visible, and debug info is off.
					case 0x01:
						{
							if (LoadingScreenController.Instance == null)
							{
								Audio.StartSound("ui_hardwindow_close");
							}
							moneyWin.Visible = true;
							hotbarGrp.Visible = true;
							buildBuyControls.Visible = true;
							skillProgressionWindow.Visible = true;
							autoSkillWindow.Visible = true;
							testingUI.Visible = true;
							locationTextWindow.Visible = true;
							helpReminderWindow.Visible = true;
							GameSpeedDropdownWindow.Visible = true;
							objectiveGrp.Visible = true;
							objectCursorWindow.Visible = true;
							localSavingProgressBar.Visible = true;
							GameUtils.ToggleDebugInfo(false);
							debugUI.Visible = false;
							menuButtonGrp.Visible = false;
							stateSwitchGrp.Visible = false;
							break;
						}
					case 0x02:
						{
							if (LoadingScreenController.Instance == null)
							{
								Audio.StartSound("ui_hardwindow_close");
							}
							moneyWin.Visible = false;
							debugUI.Visible = false;
							testingUI.Visible = false;
							locationTextWindow.Visible = false;
							menuButtonGrp.Visible = false;
							stateSwitchGrp.Visible = false;
							buildBuyControls.Visible = false;
							hotbarGrp.Visible = true;
							testingUI.Visible = true;
							skillProgressionWindow.Visible = false;
							helpReminderWindow.Visible = false;
							autoSkillWindow.Visible = true;
							GameSpeedDropdownWindow.Visible = true;
							objectiveGrp.Visible = false;
							objectCursorWindow.Visible = true;
							localSavingProgressBar.Visible = true;
							GameUtils.ToggleDebugInfo(false);
							break;
						}
					case 0x03:
						{
							if (LoadingScreenController.Instance == null)
							{
								Audio.StartSound("ui_hardwindow_close");
							}
							moneyWin.Visible = false;
							debugUI.Visible = false;
							testingUI.Visible = false;
							locationTextWindow.Visible = false;
							menuButtonGrp.Visible = false;
							stateSwitchGrp.Visible = false;
							buildBuyControls.Visible = false;
							hotbarGrp.Visible = true;
							skillProgressionWindow.Visible = false;
							helpReminderWindow.Visible = false;
							autoSkillWindow.Visible = true;
							GameSpeedDropdownWindow.Visible = false;
							objectiveGrp.Visible = false;
							objectCursorWindow.Visible = false;
							localSavingProgressBar.Visible = false;
							GameUtils.ToggleDebugInfo(false);
							break;
						}
					// Reduced layout used by ToggleUI: only the hotbar, testing UI, auto-skill
					// window and object cursor stay visible.
					case 0x04:
						{
							if (LoadingScreenController.Instance == null)
							{
								Audio.StartSound("ui_hardwindow_close");
							}
							moneyWin.Visible = false;
							debugUI.Visible = false;
							testingUI.Visible = false;
							locationTextWindow.Visible = false;
							menuButtonGrp.Visible = false;
							stateSwitchGrp.Visible = false;
							buildBuyControls.Visible = false;
							hotbarGrp.Visible = true;
							testingUI.Visible = true;
							skillProgressionWindow.Visible = false;
							helpReminderWindow.Visible = false;
							autoSkillWindow.Visible = true;
							GameSpeedDropdownWindow.Visible = false;
							objectiveGrp.Visible = false;
							objectCursorWindow.Visible = true;
							localSavingProgressBar.Visible = false;
							GameUtils.ToggleDebugInfo(false);
							break;
						}
					default:
						break;
				}   // switch  
			}
		}

		/// <summary>
		/// Signature of InWorldSubStateChanging: the state being left and the requested state.
		/// </summary>
		public delegate void InWorldSubStateChangingCallback(InWorldState.SubState previousState, InWorldState.SubState newState);

		/// <summary>
		/// Values are both state-machine ids and indexes into mSubStates. Count must equal the
		/// array length, and None and Camming lie past it, so they have no slot.
		/// </summary>
		public enum SubState
		{
			LiveMode = 0,
			BuildMode = 1,
			BuyMode = 2,
			CASFullMode = 3,
			CASDresserMode = 4,
			CASMirrorMode = 5,
			CASTattooMode = 6,
			CASStylistMode = 7,
			CASTackMode = 8,
			CASCollarMode = 9,
			CASSurgeryFaceMode = 10,
			CASSurgeryBodyMode = 11,
			ShoppingMode = 12,
			CareerSelectionMode = 13,
			EditTown = 14,
			PlayFlow = 15,
			BlueprintMode = 16,
			CASMermaidMode = 17,
			CABotMode = 18,
			CABEditMode = 19,
			Count = 20,
			None = 21,
			Camming = 22,
		}
	}
}
