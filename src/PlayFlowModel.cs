/*
 * Runs the game-entry map screen, where the player picks a lot and a household before play starts.
 * Initialize pauses the game, takes over maptag serving and the camera, and may run a camera
 * fly-through before it reports a startup state through the init-complete event. Each play request
 * hides the UI and hands MiniLoad three callbacks (screen masked, lots loaded, screen unmasked)
 * that share one parameter, either a Tuple or a boxed lot id, and the unmasked step ends in a move
 * to live mode. Selected-lot, active-lot and bin-item ids are kept in fields that use kInvalidId
 * for "none", and the bin-based properties look the item up again on every read. Lot-content
 * placement is a call sequence: BeginPlaceLotContents stores the lot and contents,
 * PlaceLotContents uses them, and EndPlaceStartGame or CancelPlaceStartGame finishes the sequence.
 */
using System;
using System.IO;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Visa;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Responder = Sims3.Gameplay.UI.Responder;
using Tuple = Sims3.UI.Tuple;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay
{
    /// <summary>
    /// The one shared instance comes from Singleton. It serves both the play-flow UI and the maptag
    /// manager, which gets this object in Initialize and loses it in Shutdown.
    /// </summary>
    public class PlayFlowModel : IPlayFlowModel, IGameEntryMaptagServer
	{
        /// <summary>
        /// Sentinel for "no lot / no bin item / no houseboat". The id fields start at this value,
        /// and the getters compare against it before they do any lookup. A bin household whose
        /// LotId equals it has no lot contents.
        /// </summary>
        private const ulong kInvalidId = 0xffffffffffffffff;
        /// <summary>
        /// Passed as the transition time to Camera.FocusOnLot when a zoom onto a lot finishes.
        /// </summary>
        private const float kLerpTime = 1f;
        /// <summary>
        /// Number of ShutDownZoomTask runs before it takes the final camera branch. The counter
        /// reaches 1 on the first run, and the 20th run is the first that fails the "&lt;
        /// kZoomDelayTick" test.
        /// </summary>
        private const int kZoomDelayTick = 20;

        /// <summary>
        /// Backing delegate for OnModelInitComplete. Only InitComplete raises it, and only when it
        /// has at least one subscriber.
        /// </summary>
        private ModelInitCompleteDelegate mModelInitComplete;
        public event ModelInitCompleteDelegate OnModelInitComplete
        {
            add { mModelInitComplete += value; }
            remove { mModelInitComplete -= value; } 
        }

        /// <summary>
        /// Lot picked on the map. SelectedLot and SelectedHousehold resolve it on each read.
        /// </summary>
        private ulong mSelectedLotId = kInvalidId;
        /// <summary>
        /// Lot the ActiveLot property resolves. The setter only stores the value, and the
        /// LotManager active lot is not changed by it.
        /// </summary>
        private ulong mActiveLotId = kInvalidId;
        /// <summary>
        /// Export-bin item the player chose. CurrentFunds, PlacementSize, PlacingHouseboat and
        /// FindCurrentSelectedExportBinContents all look it up, and GotoCAS clears it.
        /// </summary>
        private ulong mSelectedBinContentId = kInvalidId;

        /// <summary>
        /// Static counter for the polled shutdown zoom. Shutdown resets it before the first post,
        /// and both finishing branches of ShutDownZoomTask reset it too.
        /// </summary>
        private static int sCurrentZoomDelayTick = 0;
        /// <summary>
        /// The three houseboat fields change together. CreateHouseboatLot sets all three, and
        /// RemoveCreatedHouseboat and ResetCreatedHouseboatState clear all three.
        /// </summary>
        private HouseboatSize mCreatedHouseboatSize = HouseboatSize.None;
        private ulong mCreatedHouseboatLotId = kInvalidId;
        private ulong mPortLotId = kInvalidId;

        /// <summary>
        /// Placement state shared between BeginPlaceLotContents and PlaceLotContents,
        /// EndPlaceStartGame or CancelPlaceStartGame. It is only cleared after a successful
        /// EndPlaceStartGame.
        /// </summary>
        private Lot mPlacementLot;
        private ExportBinContents mHouseholdInfo;

        /// <summary>
        /// Stays false from the start of Initialize until InitComplete runs. When a fly-through
        /// plays, that means false for its whole length.
        /// </summary>
        private bool mIsInitialized = false;
        public bool IsInitialized { get { return mIsInitialized; } }

        public void Initialize()
        {
            // Cleared first so that IsInitialized reads false until InitComplete runs, whether
            // that happens below or after a fly-through.
            mIsInitialized = false;
            GameUtils.Pause();

            // StartupState is worked out from GameStates on every read, so it is captured once
            // here and used for both the fly-through choice and the direct completion.
            PlayFlowStartupState startupState = StartupState;

            // Maptag requests go to this object from now on. Shutdown sets this back to null.
            GameEntryMaptagManager.Instance.MaptagServer = this;

            // No Plumbbob selection in GameEntry
            PlumbBob.ForceSelectActor(null);

            // Use a special point-of-view
            Sims3.SimIFace.CameraController.SetGameEntryMode(true);

            // For some startup states, we use a sprinter path
            if (startupState == PlayFlowStartupState.StartState ||
                startupState == PlayFlowStartupState.StartupTutorial ||
                startupState == PlayFlowStartupState.TravelState ||
                startupState == PlayFlowStartupState.MovingWorldsState)
            {
                // uint.MaxValue means no fly-through path was chosen. A custom index or a matching
                // world name replaces it.
                uint pathIndex = uint.MaxValue;

                // A nonzero custom index wins. Otherwise the path depends on the loaded world's
                // file name.
                uint customSprinterPath = Sims3.SimIFace.CameraController.GetCustomFlyThroughIndex();
                if (customSprinterPath != 0)
                {
                    pathIndex = customSprinterPath;
                }
                else
                {
                    // Names are compared exactly. Any other world leaves pathIndex at MaxValue, so
                    // the fly-through is skipped and completion runs at once.
                    if (GameStates.LoadFileName == "Pleasant Valley.world" ||
                        GameStates.LoadFileName == "Sunset Valley.world")
                    {
                        pathIndex = 1;
                    }
                    else if (GameStates.LoadFileName == "Riverview.world")
                    {
                        pathIndex = 2;
                    }
                }

                // A fly-through runs only when a path was chosen and the startup state is one of
                // the four tested above.
                if (pathIndex != uint.MaxValue)
                {
                    if (startupState == PlayFlowStartupState.TravelState)
                    {
                        // The MMHood is pretty bad if we light lots at game speed 0
                        Gameflow.SetGameSpeed(Gameflow.GameSpeed.Speed1, Gameflow.SetGameSpeedContext.GameStates);

                        // To keep the lot lighting from happening at the same time that the Uni:Map.wav cue from one of the billboards is
                        // fading out, we'll set this here and reset it after the flythrough is done. That way only the music can drive
                        // which music module is playing.
                        AudioManager.MusicMode = MusicMode.Flyby;
                    }

                    // The handler is attached before the fly-through starts so the finish event
                    // reaches it, and the handler detaches itself when it runs.
                    Sims3.SimIFace.CameraController.OnCameraFlyThroughFinishedCallback += OnCameraFlyThroughFinishedEvent;
                    Sims3.SimIFace.CameraController.StartFlyThrough(pathIndex, false);
                    PopupMenu.CloseOptions();
                    // InitComplete is not called here. OnCameraFlyThroughFinishedEvent calls it
                    // when the path ends, and the FreeRealEstate reset below is not reached on
                    // this path.
                    return;
                }
            }
            
            // If we did not get a listener for the flythrough, call completion directly
            InitComplete(startupState);

            // In case we came from returning from an edit town use case, always reset the 
            // FReE flag or else the OPP system doesn't work again until the next reload.
            BinModel.Singleton.FreeRealEstate = false;
        }

        /// <summary>
        /// Leaves the entry screen. When it goes into live mode, it
        /// unpauses a paused game unless a "speed" switch was given, refreshes virtual residential
        /// slots, and for a household with a home it hands the camera to a delayed zoom task;
        /// otherwise it drops map-view active-lot mode at once.
        /// </summary>
        public void Shutdown()
        {
            // The export bin is emptied every time the entry screen closes, whatever state comes
            // next.
            BinModel.Singleton.ClearExportBin();

            // The server reference is cleared before the manager is destroyed, so the manager
            // never holds this object after teardown.
            GameEntryMaptagManager.Instance.MaptagServer = null;
            GameEntryMaptagManager.Destroy();
            // Game-entry camera mode ends here. The zoom branch below turns it back on for the
            // length of the delayed zoom.
            Sims3.SimIFace.CameraController.SetGameEntryMode(false);

            // Only a move into live mode gets the extra setup. Any other next state gets just the
            // teardown above.
            if (GameStates.NextInWorldStateId == InWorldState.SubState.LiveMode)
            {
                // The switch disables the unpause if it is present with any value. A game that is
                // already running keeps its speed.
                string speedSetting = Sims3.SimIFace.CommandLine.FindSwitch("speed");
                if( speedSetting == null && ( Gameflow.CurrentGameSpeed == Gameflow.GameSpeed.Paused ) )
                {
                    Gameflow.SetGameSpeed( Gameflow.GameSpeed.Speed1, Gameflow.SetGameSpeedContext.GameStates );
                }

                // Every lot refreshes its virtual residential slots before live play begins.
                foreach (Lot lot in LotManager.AllLots)
                {
                    lot.UpdateVirtualResidentialSlots();
                }

                // Accommodation search is skipped when the game was entered for editing from
                // world-builder mode.
                if (!World.IsEditInGameFromWBMode())
                {
                    Household.FindSuitableServiceAndTownieAccomodations();
                }

                // Tutorial runs outside the university world reset the camera to the entry view
                // and start the gameplay tutorial only when the selected sim has a home.
                if (TutorialModel.Singleton.IsDoTutorial && !GameUtils.IsUniversityWorld())
                {
                    Camera.SetView(CameraView.GameEntryPlayFlowView, false, true);
                    if (PlumbBob.SelectedActor != null)
                    {
                        if (PlumbBob.SelectedActor.LotHome != null)
                        {
                            IntroTutorial.StartGameplayTutorial(PlumbBob.SelectedActor);
                        }
                    }
                    TurnOffMapViewActiveLotMode();
                }
                else
                {
                    Actors.Sim selectedActor = PlumbBob.SelectedActor;
                    if (selectedActor != null && selectedActor.LotHome != null)
                    {
                        // The game is unpaused and the entry camera mode is turned back on, so the
                        // zoom task starts from the entry view. The task later turns that mode
                        // off.
                        GameUtils.Unpause();
                        Sims3.SimIFace.CameraController.SetGameEntryMode(true);

                        // Counter set to zero before the first post, so the task counts its runs
                        // from 1.
                        sCurrentZoomDelayTick = 0;
                        // First poll of the zoom task, posted with no delay. Each run reposts
                        // itself while it waits.
                        GameStates.PostZoomFunction(new Function(ShutDownZoomTask),0f);
                        // The map-view controller is blocked until ShutDownZoomTask sets this back
                        // to true.
                        HudController.AllowMapViewController = false;                             
                    }
                    else
                    {
                        // With no homed selected sim there is nothing to zoom to, so the orbit
                        // view is set and the map-view active-lot mode is dropped at once.
                        Camera.SetView(CameraView.Orbit, false, false);
                        TurnOffMapViewActiveLotMode();
                    }
                }
            }
        }

        /// <summary>
        /// Posted by Shutdown and run again by PostZoomFunction. Each run adds one to the counter.
        /// Before the limit, it reposts and returns while the game is in neither play-flow nor
        /// edit-town state and the post is accepted. Otherwise it finishes early without moving the
        /// camera. On the 20th run it finishes and focuses the camera on the selected sim or its
        /// home.
        /// </summary>
        private void ShutDownZoomTask()
        {
            sCurrentZoomDelayTick++;

            // Example: on runs 1 to 19 the counter is below 20 and this branch runs. On run 20 the
            // counter equals kZoomDelayTick and the else branch runs.
            if (sCurrentZoomDelayTick < kZoomDelayTick)
            {
                //if we're still transition to some other mode, we'll wait.

                if (GameStates.IsPlayFlowState == false &&
                    GameStates.IsEditTownState == false &&
                    GameStates.PostZoomFunction(new Function(ShutDownZoomTask), 0f) == true)
                {
                    return;
                }

                // Early finish: active-lot mode off, entry camera mode off, map view allowed
                // again. No camera target is set on this path.
                TurnOffMapViewActiveLotMode();

                Sims3.SimIFace.CameraController.SetGameEntryMode(false);
                HudController.AllowMapViewController = true;
                sCurrentZoomDelayTick = 0;
            }
            else
            {
                // Reset first so that the next zoom sequence counts from zero.
                sCurrentZoomDelayTick = 0;

                TurnOffMapViewActiveLotMode();
            
                Actors.Sim selectedActor = PlumbBob.SelectedActor;
                
                Sims3.SimIFace.CameraController.SetGameEntryMode(false);

                // Map view is re-enabled only when a homed sim is selected. Otherwise the
                // controller stays blocked from Shutdown.
                if (selectedActor != null && selectedActor.LotHome != null)
                {
                    HudController.AllowMapViewController = true;

                    // the selected actor's house will already be the active lot. 
                    if (selectedActor.LotCurrent == selectedActor.LotHome)
                    {
                        // The sim is on its home lot, so the camera orbits the sim. Otherwise the
                        // camera shows the home lot from above, with the last argument true.
                        Camera.FocusOnSelectedSim();
                        Camera.SetView(CameraView.Orbit, false, false);
                    }
                    else
                    {
                        Camera.FocusOnLot(selectedActor.LotHome.LotId, 0f);
                        Camera.SetView(CameraView.System_AboveLotView, false, true);
                    }
                }
            }
        }
       
        /// <summary>
        /// UI trigger events are passed to GameStates unchanged.
        /// </summary>
        public void ForwardTrigger(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            GameStates.ForwardTrigger(sender, eventArgs);
        }

        #region IMaptagServer Member

        public MaptagTypes CurrentMaptagFilter
        {
            // The filter is stored in the maptag manager, so this getter and RefreshMaptags read
            // the manager's value, not a copy kept here.
            get
            {
                return GameEntryMaptagManager.Instance.CurrentMaptagFilter;
            }

            set
            {
                // Setting a filter redraws the maptags at once and turns off locked-lot display
                // each time, so a filter set here never shows locked lots.
                GameEntryMaptagManager.Instance.ShowMaptags(value);
                GameEntryMaptagManager.Instance.AllowLockedLots = false;
            }
        }

        /// <summary>
        /// Redraws the maptags with the manager's current filter and leaves AllowLockedLots
        /// unchanged.
        /// </summary>
        public void RefreshMaptags()
        {
            GameEntryMaptagManager.Instance.ShowMaptags(GameEntryMaptagManager.Instance.CurrentMaptagFilter);
        }
        #endregion

        public void GotoCAS()
        {
            // The bin selection is cleared before CAS, so the bin-based properties return their
            // defaults afterwards, for example int.MaxValue from CurrentFunds.
            mSelectedBinContentId = kInvalidId;
            GameStates.TransitionToCASMode();
        }

        public void ZoomOnLot(ulong lotId)
        {
            // The parameter is the lot id boxed as a ulong. ZoomScreenMaskedFunc and
            // ZoomScreenUnmaskedFunc unbox it with (ulong), so it must stay that type. The first
            // argument is false here, while every play path passes true.
            MiniLoad.Show(false, lotId, new BoolFuncWithParam(ZoomScreenMaskedFunc), new BoolFuncWithParam(LotsLoadedFunc), new BoolFuncWithParam(ZoomScreenUnmaskedFunc), lotId);
        }

        public void ExitLotZoom()
        {
            // Clears the active-lot override that ZoomScreenUnmaskedFunc sets, using 0 as the
            // cleared value, and returns to the entry view.
            Camera.SetActiveLotOverride(0);
            Camera.SetView(CameraView.GameEntryPlayFlowView, false, true);
        }

        public void ShowSims(ulong lotId, bool show)
        {
            // Does nothing when the lot, its household or the actor list is missing. Otherwise
            // each actor is shown (no hidden flags) or hidden with the game-entry flag.
            Lot lot = LotManager.GetLot(lotId);
            if(lot != null && lot.Household != null && lot.Household.AllActors != null)
            {
                foreach (var sim in lot.Household.AllActors)
                {
                    sim.SetHiddenFlags(show ? HiddenFlags.None : HiddenFlags.SimInGameEntry);
                }
            }
        }

        public WallMode WallMode
        {
            get
            {
                // Half walls is the default. A view-mode code outside the three mapped ones also
                // reads back as HalfWalls.
                WallMode wallMode = WallMode.HalfWalls;
                switch (LotManager.GetWallsViewMode())
                {
                    // The codes 300, 302 and 301 must match the ones the setter, SetWallMode and
                    // the play callbacks pass to SetWallsViewMode.
                    case 300: // NoWall
                        wallMode = WallMode.NoWalls;
                        break;

                    case 302: // HalfWall
                        wallMode = WallMode.HalfWalls;
                        break;

                    case 301: // FullWall
                        wallMode = WallMode.FullWalls;
                        break;
                }
                return wallMode;
            }
            set
            {
                switch (value)
                {
                    case WallMode.NoWalls:
                        LotManager.SetWallsViewMode(300);
                        break;

                    case WallMode.HalfWalls:
                        LotManager.SetWallsViewMode(302);
                        break;

                    case WallMode.FullWalls:
                        LotManager.SetWallsViewMode(301);
                        break;
                }

                // After the wall change, the active lot's display level is pulled down so that it
                // is at most one below the roof level.
                Lot lot = LotManager.ActiveLot;
                if (lot != null)
                {
                    // Example: RoofLevel 2 and display level 4 give 2 - 4 - 1 = -3, so the level
                    // drops by 3 to 1. Display level 1 gives 0, so nothing changes. Only negative
                    // deltas are applied, so the level is never raised.
                    int investigationLevels = lot.RoofLevel - lot.CurrentLotDisplayLevel - 1;
                    if (investigationLevels < 0)
                    {
                        lot.ChangeDisplayLevel(investigationLevels);
                    }
                }
            }
        }

        /// <summary>
        /// Same mapping and level clamp as the WallMode setter, but the clamp acts on the lot given
        /// by id instead of the active lot. An unmapped mode skips the wall change but still
        /// clamps.
        /// </summary>
        public void SetWallMode(ulong lotId, WallMode wallMode)
        {
            switch (wallMode)
            {
                case WallMode.NoWalls:
                    LotManager.SetWallsViewMode(300);
                    break;

                case WallMode.HalfWalls:
                    LotManager.SetWallsViewMode(302);
                    break;

                case WallMode.FullWalls:
                    LotManager.SetWallsViewMode(301);
                    break;
            }

            Lot lot = LotManager.GetLot(lotId);
            if (lot != null)
            {
                int investigationLevels = lot.RoofLevel - lot.CurrentLotDisplayLevel - 1;
                if (investigationLevels < 0)
                {
                    lot.ChangeDisplayLevel(investigationLevels);
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no active lot. Otherwise the delta goes unchanged to the lot,
        /// which handles its own limits.
        /// </summary>
        public void ChangeDisplayLevel(int delta)
        {
            Lot activeLot = LotManager.ActiveLot;
            if (activeLot != null)
            {
                activeLot.ChangeDisplayLevel(delta);
            }
        }

        /// <summary>
        /// Same as the overload above, for the lot found by id. It does nothing when the id matches
        /// no lot.
        /// </summary>
        public void ChangeDisplayLevel(ulong lotId, int delta)
        {
            Lot lot = LotManager.GetLot(lotId);
            if (lot != null)
            {
                lot.ChangeDisplayLevel(delta);
            }
        }

        /// <summary>
        /// Nothing happens when the lot or its household is missing. If the selected sim already
        /// belongs to that household, play goes straight to live mode. Otherwise the household is
        /// activated behind a loading screen. The lot-chosen event is sent in both cases.
        /// </summary>
        public void PlayExisting(ulong lotId)
        {
            Lot selectedLot = LotManager.GetLot(lotId);
            if (selectedLot != null)
            {
                Household selectedHousehold = selectedLot.Household;
                if (selectedHousehold != null)
                {
                    if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household == selectedHousehold)
                    {
                        GotoLiveMode();
                    }
                    else
                    {
                        ActivateExisting(selectedHousehold, selectedLot);
                    }

                    EventTracker.SendEvent(EventTypeId.kLotChosenForActiveHousehold, null, selectedLot);
                }
            }
        }

        /// <summary>
        /// Skipped while the game is quitting. The Tuple order (household, lot) must match what
        /// ActivateSimScreenMaskedFunc reads: Param1 as Household and Param2 as Lot.
        /// </summary>
        private void ActivateExisting(Household selectedHousehold, Lot selectedLot)
        {
            if (GameStates.mQuitting == false)
            {
                PlayFlowController.Singleton.HidePlayFlowUI();
               
                MiniLoad.Show(true, selectedLot.LotId, 
                    new BoolFuncWithParam(ActivateSimScreenMaskedFunc),
                    new BoolFuncWithParam(LotsLoadedFunc),
                    new BoolFuncWithParam(ScreenUnmaskedFunc), 
                    new Tuple(selectedHousehold, selectedLot));
            }
        }

        /// <summary>
        /// Does nothing while quitting, or when the lot or bin household is missing. The Tuple
        /// (lot, bin household, furnished flag) is read in this order by
        /// PlayBinHouseholdScreenMaskedFunc and PlayBinHouseholScreenUnmaskedTask. Both unbox
        /// Param3 as bool, so the flag must be a bool.
        /// </summary>
        public void PlayBinHousehold(IExportBinContents binHousehold, ulong lotId, bool buyFurnished)
        {
            if (GameStates.mQuitting == false)
            {
                Lot selectedLot = LotManager.GetLot(lotId);
                if (selectedLot != null)
                {
                    if (binHousehold != null)
                    {
                        PlayFlowController.Singleton.HidePlayFlowUI();

                        Tuple param = new Tuple(selectedLot, binHousehold, buyFurnished);
                        MiniLoad.Show(true, lotId,
                            new BoolFuncWithParam(PlayBinHouseholdScreenMaskedFunc),
                            new BoolFuncWithParam(LotsLoadedFunc),
                            new BoolFuncWithParam(PlayBinHouseholScreenUnmaskedFunc),
                            param);
                        // The event is sent right after MiniLoad.Show returns, only when the load
                        // was started.
                        EventTracker.SendEvent(EventTypeId.kLotChosenForActiveHousehold, null, selectedLot);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the bin path but uses the travel household saved in GameStates. The furnished
        /// flag is always true here. It is skipped while quitting, or when the lot or travel
        /// household is missing.
        /// </summary>
        public void PlayWithTravelHousehold(ulong lotId)
        {
            if (GameStates.mQuitting == false)
            {
                Lot selectedLot = LotManager.GetLot(lotId);
                if (selectedLot != null)
                {
                    if (GameStates.TravelHousehold != null)
                    {
                        PlayFlowController.Singleton.HidePlayFlowUI();

                        Tuple param = new Tuple(selectedLot, GameStates.TravelHousehold, true);
                        MiniLoad.Show(true, lotId,
                            new BoolFuncWithParam(PlayTravelHouseholdScreenMaskedFunc),
                            new BoolFuncWithParam(LotsLoadedFunc),
                            new BoolFuncWithParam(PlayTravelHouseholdScreenUnmaskedFunc),
                            param);
                        EventTracker.SendEvent(EventTypeId.kLotChosenForActiveHousehold, null, selectedLot);
                    }
                }
            }
        }

        /// <summary>
        /// Reads GameStates.TravelHousehold without a null check, so it expects a travel household
        /// to be set. The same applies to the name and gender methods below.
        /// </summary>
        public ulong GetTravelHouseholdId()
        {
            return GameStates.TravelHousehold.HouseholdId;
        }

        public string GetTravelHouseholdName()
        {
            return GameStates.TravelHousehold.Name;
        }

        public CASAgeGenderFlags GetTravelHouseholdGenders()
        {
            // Gender flags of all members are OR-ed together. Example: one male and one female
            // member give both flags set. An empty household gives None.
            CASAgeGenderFlags genders = CASAgeGenderFlags.None;

            foreach (SimDescription subSim in GameStates.TravelHousehold.SimDescriptions)
            {
                genders |= subSim.Gender;
            }

            return genders;
        }

        /// <summary>
        /// With no travel household this returns int.MaxValue, the same default CurrentFunds uses.
        /// </summary>
        public int GetTravelHouseholdFunds() 
        {
            if (GameStates.TravelHousehold != null)
            {
                return GameStates.TravelHousehold.FamilyFunds;
            }
            return int.MaxValue;
        }

        public void LoadMovingWorldSave()
        {
            // The dialog is queued as a one-shot simulator task, so this method returns before the
            // player answers.
            Simulator.AddObject(new OneShotFunctionTask(new Function(ShowLoadAfterMoveDialog)));
        }

        /// <summary>
        /// TwoButtonDialog.Show returns the choice. On "yes", a selected bin item that is the
        /// moving-world bin is deleted first, then the moving save loads. On "no", nothing changes.
        /// </summary>
        void ShowLoadAfterMoveDialog()
        {
            const string loadPreviousMovingSave = "Ui/Caption/MovingDialog:LoadSaveVerification";
            string caption = Localization.LocalizeString(loadPreviousMovingSave, new object[0]);
            string yes = Localization.LocalizeString("Ui/Caption/Global:Yes", new object[0]);
            string no = Localization.LocalizeString("Ui/Caption/Global:No", new object[0]);

            // Ask if the user wants to load a saved moving world
            if (TwoButtonDialog.Show(caption, yes, no))
            {
                // if we selected a bin file to play, remove it now
                if( GameStates.MovingBinID == mSelectedBinContentId )
                {
                    ExportBinContents bin = BinModel.Singleton.FindExportBinItem(mSelectedBinContentId);
                    BinModel.Singleton.DeleteFromExportBin(bin.BinInfo);
                }

                GameStates.TransitionToLoadMovingSave();
            }
        }

        private void GotoLiveMode()
        {
            // Every path into live play from this class ends here or calls
            // GameStates.TransitionToLiveMode directly.
            GameStates.TransitionToLiveMode();
        }

        #region IPlayFlowModel Member
        /// <summary>
        /// The setters store whatever they are given, with no check. kInvalidId means "none" for
        /// all three ids.
        /// </summary>
        public ulong SelectedLotId
        {
            get
            {
                return mSelectedLotId;
            }
            set
            {
                mSelectedLotId = value;
            }
        }

        public ulong ActiveLotId
        {
            get
            {
                return mActiveLotId;
            }
            set
            {
                mActiveLotId = value;
            }
        }

        public ulong SelectedBinContentId
        {
            get
            {
                return mSelectedBinContentId;
            }
            set
            {
                mSelectedBinContentId = value;
            }
        }

        /// <summary>
        /// Returns the first failing check in the order: no candidate lot, none affordable, none
        /// fits. A candidate is unoccupied, residential and not the world lot. A household with lot
        /// contents needs an empty lot. During the tutorial, a household without contents may not
        /// take an empty lot. Affordable means unfurnished cost at most the household's funds.
        /// Example: funds 20000 and a single candidate at 25000 give CantAffordAnyLot.
        /// </summary>
        public LotAvailability CheckLotAvailability(IExportBinContents binHousehold)
        {
            bool anyLot = false;
            bool anyAffordable = false;
            bool anyFits = false;
            bool hasContents = true;
            // With no lot contents there is nothing to fit, so anyFits starts true and any
            // unoccupied residential lot counts, empty or not.
            if (binHousehold.LotId == kInvalidId)
            {
                anyFits = true;
                hasContents = false;
            }
            foreach (Lot lot in LotManager.AllLots)
            {
                bool isResidential = (lot.IsResidentialLot && !lot.IsWorldLot);
                bool isOccupied = lot.Household != null;
                // A lot counts as empty only when both the world and the lot's object check agree.
                bool isEmpty = (World.LotIsEmpty(lot.LotId) && lot.IsLotEmptyFromObjects());
                if (!isOccupied && isResidential && (isEmpty || !hasContents) && (!Responder.Instance.TutorialModel.IsDoTutorial || !isEmpty || hasContents))
                {
                    anyLot = true;
                    if (lot.GetUnfurnishedCost() <= binHousehold.HouseholdFunds)
                    {
                        anyAffordable = true;
                        // The fit test runs only on lots that are empty and affordable. The cast
                        // means a household with contents must be an ExportBinContents.
                        if (!anyFits && hasContents && isEmpty && BinCommon.ContentsFit((ExportBinContents)binHousehold, lot))
                        {
                            anyFits = true;
                        }
                        // The scan stops at the first affordable lot once anyFits is true. Without
                        // contents, that is the first affordable candidate.
                        if (anyLot && anyAffordable && anyFits)
                        {
                            break;
                        }
                    }
                }
            }
            if (!anyLot)
            {
                return LotAvailability.AreNoLots;
            }
            if (!anyAffordable)
            {
                return LotAvailability.CantAffordAnyLot;
            }
            if (!anyFits)
            {
                return LotAvailability.NoLotCanFitContents;
            }
            return LotAvailability.Available;
        }

        /// <summary>
        /// False in edit-in-game-from-world-builder mode, or when the "NoGameEntry" switch is
        /// present with any value.
        /// </summary>
        public bool GameEntryLive
        {
            get
            {
                bool zNotWbMode = World.IsEditInGameFromWBMode() == false;
                string disableCommandLine = CommandLine.FindSwitch("NoGameEntry");

                return zNotWbMode && (disableCommandLine == null);
            }
        }

        /// <summary>
        /// These three reflect the last successful CreateHouseboatLot until one of the clearing
        /// methods runs.
        /// </summary>
        public HouseboatSize CreatedHouseboatSize
        {
            get {return mCreatedHouseboatSize;}
        }

        public ulong CreatedHouseboatLotId
        {
            get { return mCreatedHouseboatLotId; }
        }

        public ulong SelectedPortLotId
        {
            get { return mPortLotId; }
        }

        /// <summary>
        /// Returns kInvalidId and leaves the stored state unchanged when the port lot or its
        /// gangway is missing. Otherwise the gangway resizes the houseboat, and the size, the lot
        /// id the gangway returns and the port id are stored. A second call overwrites the first.
        /// </summary>
        public ulong CreateHouseboatLot(ulong portLotId, HouseboatSize size)
        {
            Lot port = LotManager.GetLot(portLotId);
            Gangway gangway = port == null ? null : port.GetGangway();
            if (gangway == null)
            {
                return kInvalidId;
            }

            mCreatedHouseboatSize = size;
            mCreatedHouseboatLotId = gangway.ChangeHouseboatSize(size);
            mPortLotId = portLotId;
            return mCreatedHouseboatLotId;
        }

        public void RemoveCreatedHouseboat()
        {
            // Does nothing unless a houseboat was recorded. The fields are cleared even when the
            // port or gangway is gone.
            if (mPortLotId != kInvalidId)
            {
                Lot port = LotManager.GetLot(mPortLotId);
                Gangway gangway = port == null ? null : port.GetGangway();
                if (gangway != null)
                {
                    // Size None tells the gangway to remove the houseboat it made.
                    gangway.ChangeHouseboatSize(HouseboatSize.None);
                }

                mCreatedHouseboatSize = HouseboatSize.None;
                mCreatedHouseboatLotId = kInvalidId;
                mPortLotId = kInvalidId;
            }
        }

        /// <summary>
        /// Clears the recorded houseboat without asking the gangway to remove it, so any created
        /// houseboat stays in the world.
        /// </summary>
        public void ResetCreatedHouseboatState()
        {
            mCreatedHouseboatSize = HouseboatSize.None;
            mCreatedHouseboatLotId = kInvalidId;
            mPortLotId = kInvalidId;
        }

        /// <summary>
        /// Source order: travel-household funds in the university world while travelling, then the
        /// selected bin item's funds, then int.MaxValue when neither applies or the bin item is not
        /// found.
        /// </summary>
        public int CurrentFunds
        {
            get
            {
                int funds = int.MaxValue;
                if (GameUtils.IsUniversityWorld() && GameStates.IsTravelling)
                {
                    funds = GetTravelHouseholdFunds();
                }
                else if (mSelectedBinContentId != kInvalidId)
                {
                    ExportBinContents binInfo = BinModel.Singleton.FindExportBinItem(mSelectedBinContentId);
                    if (binInfo != null)
                    {
                        funds = binInfo.HouseholdFunds;
                    }
                }

                return funds;
            }
        }

        /// <summary>
        /// Vector2.OutOfWorld is returned when no bin item is selected or found. Otherwise the
        /// result is the item's contents size in X and Y.
        /// </summary>
        public Vector2 PlacementSize
        {
            get
            {
                Vector2 placementSize = Vector2.OutOfWorld;
                if (mSelectedBinContentId != kInvalidId)
                {
                    ExportBinContents binInfo = BinModel.Singleton.FindExportBinItem(mSelectedBinContentId);
                    if (binInfo != null)
                    {
                        placementSize = new Vector2(binInfo.LotContentsSizeX, binInfo.LotContentsSizeY);
                    }
                }

                return placementSize;
            }
        }

        /// <summary>
        /// True only when a selected bin item exists and is a houseboat lot.
        /// </summary>
        public bool PlacingHouseboat
        {
            get
            {
                bool placingHouseboat = false;
                if (mSelectedBinContentId != kInvalidId)
                {
                    ExportBinContents binInfo = BinModel.Singleton.FindExportBinItem(mSelectedBinContentId);
                    if (binInfo != null)
                    {
                        placingHouseboat = binInfo.IsHouseboatLot;
                    }
                }

                return placingHouseboat;
            }
        }

        /// <summary>
        /// Null when the id is kInvalidId or LotManager has no such lot. SelectedLot below works
        /// the same way.
        /// </summary>
        public Lot ActiveLot
        {
            get
            {
                Lot activeLot = null;
                if (mActiveLotId != kInvalidId)
                {
                    activeLot = LotManager.GetLot(mActiveLotId);
                }

                return activeLot;
            }
        }

        public Lot SelectedLot
        {
            get
            {
                Lot selectedLot = null;
                if (mSelectedLotId != kInvalidId)
                {
                    selectedLot = LotManager.GetLot(mSelectedLotId);
                }

                return selectedLot;
            }
        }

        /// <summary>
        /// The household comes from the selected lot, so it is null when there is no selected lot
        /// or the lot is empty.
        /// </summary>
        public Household SelectedHousehold
        {
            get
            {
                Household selectedHousehold = null;
                Lot selectedLot = SelectedLot;
                if (selectedLot != null)
                {
                    selectedHousehold = selectedLot.Household;
                }

                return selectedHousehold;
            }
        }
        
        /// <summary>
        /// Null when no bin item is selected. Otherwise it is whatever BinModel finds, which may
        /// also be null.
        /// </summary>
        public ExportBinContents FindCurrentSelectedExportBinContents()
        {
            if (mSelectedBinContentId != kInvalidId)
            {
                return BinModel.Singleton.FindExportBinItem(mSelectedBinContentId);
            }

            return null;
        }
        #endregion

        #region IPlayFlowModel Functions

        /// <summary>
        /// Waits by wall clock while yielding to other simulator tasks. Example: Sleep(1.5) calls
        /// Simulator.Sleep(0) again and again until DateTime.Now passes now + 1.5 s. Sleep(0)
        /// yields exactly once. Game speed does not affect the wait, so it also lasts while the
        /// game is paused.
        /// </summary>
        private void Sleep(double secs)
        {
            if (secs == 0)
            {
                Simulator.Sleep(0);
            }
            else
            {
                DateTime sometimeInTheFuture = System.DateTime.Now.AddSeconds(secs);
                while (DateTime.Now < sometimeInTheFuture)
                {
                    Simulator.Sleep(0);
                }
            }
        }

        /// <summary>
        /// Runs while the loading screen hides the view. Sims are removed from the lot, the lot is
        /// locked as active and the bin household is placed as a real play. The camera setup, the
        /// 1.5 s wait and the moving-bin removal happen only on PlaceResult.Okay. The method
        /// returns true whenever lot and household are present, even if placement fails.
        /// </summary>
        public bool PlayBinHouseholdScreenMaskedFunc(object tupleParam)
        {
            Tuple param = tupleParam as Tuple;
            if (param != null)
            {
                Lot lot = param.Param1 as Lot;
                IExportBinContents binHousehold = param.Param2 as IExportBinContents;
                bool buyFurnished = (bool)param.Param3;
                if (lot != null && binHousehold != null)
                {
                    BinCommon.KickSimsOffLot(lot, true);
                    Camera.SetMapViewActiveLotMode(true);
                    // Locks the active lot. TurnOffMapViewActiveLotMode later unlocks it only if
                    // it is still locked.
                    LotManager.LockActiveLot(lot);

                    Actors.Sim mostRecentlyActivatedSim = null;
                    PlaceResult placeResult = BinCommon.PlaceFromExportBin((ExportBinContents)binHousehold, lot, PlaceAction.ReallyPlayFromBin, buyFurnished, ref mostRecentlyActivatedSim);
                    if (placeResult == PlaceResult.Okay)
                    {
                        // 302 is the half-wall code in the WallMode mapping.
                        LotManager.SetWallsViewMode(302);

                        // Lots with a foundation show level 1. Others show level 0.
                        lot.SetDisplayLevel(lot.DoesFoundationExistOnLot() ? 1 : 0);
                        Camera.FocusOnSelectedSim();
                        Camera.SetView(CameraView.Orbit, false, false);
                        Sleep(1.5);

                        // A bin item used for moving worlds is deleted once it has been played, so
                        // it cannot be played twice.
                        if (GameStates.MovingBinID == mSelectedBinContentId)
                        {
                            // remove the bin file now that we're done playing it
                            ExportBinContents bin = BinModel.Singleton.FindExportBinItem(mSelectedBinContentId);
                            BinModel.Singleton.DeleteFromExportBin(bin.BinInfo);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same masked step as the bin path, but the travel household moves in directly. The method
        /// returns true whenever lot and household are present.
        /// </summary>
        public bool PlayTravelHouseholdScreenMaskedFunc(object tupleParam)
        {
            Tuple param = tupleParam as Tuple;
            if (param != null)
            {
                Lot lot = param.Param1 as Lot;
                Household travelHousehold = param.Param2 as Household;
                bool buyFurnished = (bool)param.Param3;
                if (lot != null && travelHousehold != null)
                {
                    BinCommon.KickSimsOffLot(lot, true);
                    Camera.SetMapViewActiveLotMode(true);
                    LotManager.LockActiveLot(lot);

                    // Dormitory and apartment lots take the household as roommates. Other lots get
                    // a normal move-in.
                    if (lot.IsDormitoryLot || lot.IsApartmentLot)
                    {
                        lot.MoveSelectableIntoRoommateLot(travelHousehold);
                    }
                    else
                    {
                        lot.MoveIn(travelHousehold);
                    }

                    // set the walls for half walls.
                    LotManager.SetWallsViewMode(302);

                    lot.SetDisplayLevel(lot.DoesFoundationExistOnLot() ? 1 : 0);

                    Sleep(1.5);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Queues the real work as a one-shot simulator task and returns true at once, so
        /// MiniLoad's unmasked step is not held up by it.
        /// </summary>
        bool PlayBinHouseholScreenUnmaskedFunc(object tupleParam)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.PlayBinHouseholScreenUnmaskedTask), tupleParam));
            return true;
        }

        /// <summary>
        /// The tutorial skips the scenario and welcome-wagon steps. Otherwise a lot that is not
        /// empty gets the welcome wagon, and also a scenario when it has no virtual residential
        /// slots. Live mode follows in every case where lot and household are present.
        /// </summary>
        private void PlayBinHouseholScreenUnmaskedTask(object tupleParam)
        {
            Tuple param = tupleParam as Tuple;
            if (param != null)
            {
                Lot lot = param.Param1 as Lot;
                IExportBinContents binHousehold = param.Param2 as IExportBinContents;
                bool buyFurnished = (bool)param.Param3;
                if (lot != null && binHousehold != null)
                {
                    if (!TutorialModel.Singleton.IsDoTutorial)
                    {
                        bool isEmptyLot = World.LotIsEmpty(lot.LotId) && lot.IsLotEmptyFromObjects();
                        if (!isEmptyLot)
                        {
                            if (!lot.HasVirtualResidentialSlots)
                            {
                                Scenario.TriggerScenario(lot);
                            }

                            WelcomeWagonSituation.Create(lot);
                        }
                    }

                    GotoLiveMode();
                }
            }
        }

        /// <summary>
        /// Queues the task and returns true at once, like the bin variant.
        /// </summary>
        bool PlayTravelHouseholdScreenUnmaskedFunc(object tupleParam)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.PlayTravelHouseholdScreenUnmaskedTask), tupleParam));
            return true;
        }

        private void PlayTravelHouseholdScreenUnmaskedTask(object tupleParam)
        {
            Tuple param = tupleParam as Tuple;
            if (param != null)
            {
                Lot lot = param.Param1 as Lot;
                Household household = param.Param2 as Household;
                if (lot != null && household != null)
                {
                    // A random non-roommate member becomes the selected sim before the lot's
                    // objects are ensured and live mode starts.
                    PlumbBob.ForceSelectActor(household.GetRandomNonRoommateSim());
                    lot.EnsureLotObjects();
                    GotoLiveMode();
                }
            }
        }

        /// <summary>
        /// Unpacks the (household, lot) Tuple from ActivateExisting. It returns false when the
        /// parameter is not a Tuple or activation fails.
        /// </summary>
        bool ActivateSimScreenMaskedFunc(object tupleParam)
        {
            Tuple param = tupleParam as Tuple;
            if (param != null)
            {
                Household selectedHousehold = param.Param1 as Household;
                Lot selectedLot = param.Param2 as Lot;
                if (ActivateSimScreenMaskedFuncFromHousehold(selectedHousehold, selectedLot))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the household by id and uses its home lot, and returns false when either is
        /// missing. This overload also turns off map-view active-lot mode after activation, whether
        /// activation succeeded or not.
        /// </summary>
        public bool ActivateSimScreenMaskedFunc(ulong householdId)
        {
            Household selectedHousehold = Household.Find(householdId);
            if (selectedHousehold == null)
            {
                return false;
            }

            Lot selectedLot = selectedHousehold.LotHome;
            if (selectedLot == null)
            {
                return false;
            }

            bool result = ActivateSimScreenMaskedFuncFromHousehold(selectedHousehold, selectedLot);
            TurnOffMapViewActiveLotMode();
            return result;
        }

        /// <summary>
        /// Returns false unless both arguments are set. The method locks the lot as active,
        /// prepares the household, activates one of its sims, sets half walls and the display
        /// level, places the camera, checks the babysitter need and waits 1.5 s.
        /// </summary>
        public bool ActivateSimScreenMaskedFuncFromHousehold(Household selectedHousehold, Lot selectedLot)
        {
            if (selectedHousehold != null && selectedLot != null)
            {
                Camera.SetMapViewActiveLotMode(true);
                LotManager.LockActiveLot(selectedLot);

                selectedHousehold.PrepareToBecomeActiveHousehold();

                Actors.Sim selectedActor = BinCommon.ActivateSim(selectedHousehold, selectedLot);

                LotManager.SetWallsViewMode(302);

                selectedLot.SetDisplayLevel(selectedLot.DoesFoundationExistOnLot() ? 1 : 0);

                // A sim on its home lot gets an orbit camera. One away from home gets an above-lot
                // view of the home lot.
                if (selectedActor.LotCurrent == selectedActor.LotHome)
                {
                    Camera.FocusOnSelectedSim();
                    Camera.SetView(CameraView.Orbit, false, false);
                }
                else
                {
                    Camera.FocusOnLot(selectedActor.LotHome.LotId, 0f);
                    Camera.SetView(CameraView.System_AboveLotView, false, false);
                }

                selectedLot.CheckIfLotNeedsBabysitter();

                Sleep(1.5);

                return true;
            }
            return false;
        }

        /// <summary>
        /// The lots-loaded callback shared by every MiniLoad call in this class. It ignores its
        /// parameter, returns to the entry view and waits 1.5 s.
        /// </summary>
        bool LotsLoadedFunc(object param)
        {
            Camera.SetView(CameraView.GameEntryPlayFlowView, false, false);
            Sleep(1.5);

            return true;
        }

        /// <summary>
        /// Also called directly with null by EndPlaceStartGame, because the parameter is ignored.
        /// </summary>
        bool ScreenUnmaskedFunc(object param)
        {
            GotoLiveMode();
            return true;
        }

        /// <summary>
        /// Returns false unless the parameter is a Sim with a home lot. The camera is then focused
        /// on the currently selected sim, not on the parameter sim.
        /// </summary>
        bool TutorialScreenMaskedFunc(object param)
        {
            Actors.Sim sim = param as Actors.Sim;
            if (sim != null)
            {
                Lot lot = sim.LotHome;
                if (lot != null)
                {
                    Camera.FocusOnSelectedSim();
                    Camera.SetView(CameraView.Orbit, false, false);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The tutorial starts only for a non-null sim. The move to live mode happens either way.
        /// </summary>
        bool TutorialScreenUnmaskedFunc(object param)
        {
            Actors.Sim sim = (Actors.Sim)param;
            if (sim != null)
            {
                IntroTutorial.StartGameplayTutorial(sim);
            }

            GameStates.TransitionToLiveMode();
            return true;
        }

        /// <summary>
        /// The parameter must be a boxed ulong lot id. The zoom view is set and true returned only
        /// when the id is valid and the lot exists.
        /// </summary>
        bool ZoomScreenMaskedFunc(object param)
        {
            ulong lotId = (ulong)param;
            if (lotId != kInvalidId)
            {
                Lot lot = LotManager.GetLot(lotId);
                if (lot != null)
                {
                    Camera.SetView(CameraView.GameEntryPlayFlowZoomView, false, false);
                    return true;
                }
            }
            return false;
        }

        bool ZoomScreenUnmaskedFunc(object param)
        {
            // The camera glides to the lot over kLerpTime and the lot becomes the active-lot
            // override until ExitLotZoom clears it.
            Camera.FocusOnLot((ulong)param, kLerpTime);
            Camera.SetActiveLotOverride((ulong)param);
            Camera.SetView(CameraView.GameEntryPlayFlowZoomView, false, true);

            return true;
        }

        /// <summary>
        /// Does nothing when the active lot is not locked, which leaves map-view active-lot mode as
        /// it is. Otherwise it unlocks the lot and posts the mode change with a delay of 10. If the
        /// post is refused, the change runs right away.
        /// </summary>
        void TurnOffMapViewActiveLotMode()
        {
            if( LotManager.ActiveLotLocked )
            {
                LotManager.UnlockActiveLot();
                if( !GameStates.PostZoomFunction(new Function(TurnOffActiveMapViewModeTask),10f))
                {
                    TurnOffActiveMapViewModeTask();
                }
            }            
        }

        void TurnOffActiveMapViewModeTask()
        {
            Camera.SetMapViewActiveLotMode(false);
        }

        private void OnCameraFlyThroughFinishedEvent(uint pathIndex)
        {
            // The handler removes itself, so it runs only once for each Initialize that attached
            // it.
            Sims3.SimIFace.CameraController.OnCameraFlyThroughFinishedCallback -= OnCameraFlyThroughFinishedEvent;

            // Do this now, it matches the start of the AudioManager.MusicMode = MusicMode.Flyby above.
            if (GameUtils.IsUniversityWorld())
            {
                AudioManager.MusicMode = MusicMode.Map;
            }
            
            // Camera is in a good location
            InitComplete(PlayFlowStartupState.StartStateNoFlyThrough);
        }

        /// <summary>
        /// Marks the model initialized, sets the entry view and raises the event.
        /// StartStateNoFlyThrough is swapped for the current StartupState. Example: after a travel
        /// fly-through, the event receives TravelState if the travel household is still set.
        /// </summary>
        private void InitComplete(PlayFlowStartupState startupState)
        {
            mIsInitialized = true;
            Camera.SetView(CameraView.GameEntryPlayFlowView, false, true);
            if( mModelInitComplete != null )
            {
                if (startupState == PlayFlowStartupState.StartStateNoFlyThrough)
                {
                    // Use the actual startState for the callback
                    startupState = StartupState;
                }

                mModelInitComplete(startupState);
            }
        }

        /// <summary>
        /// Priority order: travel (requires both ProductVersion.EP9 installed and a travel
        /// household), then moving worlds, then the previous in-world substate. The tutorial flag
        /// turns the None and LiveMode cases into StartupTutorial. Any substate not listed keeps
        /// StartState.
        /// </summary>
        private PlayFlowStartupState StartupState
        {
            get
            {
                PlayFlowStartupState startupState = PlayFlowStartupState.StartState;

                // EP9 will send us to travel selection if it's installed
                if (GameUtils.IsInstalled(ProductVersion.EP9) && GameStates.TravelHousehold != null)
                {
                    startupState = PlayFlowStartupState.TravelState;
                }
                else if (GameStates.IsMovingWorlds)
                {
                    startupState = PlayFlowStartupState.MovingWorldsState;
                }
                else
                {
                    switch (GameStates.PrevInWorldStateId)
                    {
                        case InWorldState.SubState.None:
                            if (TutorialModel.Singleton.IsDoTutorial)
                            {
                                startupState = PlayFlowStartupState.StartupTutorial;
                            }
                            else
                            {
                                startupState = PlayFlowStartupState.StartState;
                            }
                            break;
                        case InWorldState.SubState.EditTown:
                            startupState = PlayFlowStartupState.ReturnFromEditTown;
                            break;
                        case InWorldState.SubState.LiveMode:
                            if (TutorialModel.Singleton.IsDoTutorial)
                            {
                                startupState = PlayFlowStartupState.StartupTutorial;
                            }
                            else
                            {
                                startupState = PlayFlowStartupState.GoodbyeState;
                            }
                            break;
                        case InWorldState.SubState.CASFullMode: // CAS
                            startupState = PlayFlowStartupState.GotoCAS;
                            break;
                    }
                }
                return startupState;
            }
        }
        #endregion

        /// <summary>
        /// Stores the lot and contents before any check, so a failed call still leaves them set.
        /// Contents are imported and the lot is paid for. Success requires lot contents with a
        /// valid id. rotationCount is 3 when the contents' longer side fits the lot's shorter side,
        /// else 1. Example: contents 2x3 on a 3x4 lot give 3, and contents 2x4 give 1.
        /// </summary>
        public bool BeginPlaceLotContents(IExportBinContents contentInfo, ulong lotId, out int rotationCount)
        {
            mPlacementLot = LotManager.GetLot(lotId);
            mHouseholdInfo = contentInfo as ExportBinContents;
            rotationCount = 0;

            if (mPlacementLot != null && mHouseholdInfo != null)
            {
                mHouseholdInfo.Import(true);

                if (BinCommon.PayForLot(mHouseholdInfo.Household, mPlacementLot, true))
                {
                    if (mHouseholdInfo.LotContents != null && mHouseholdInfo.LotContents.ContentId != kInvalidId)
                    {
                        Vector2 lotSize = BinCommon.GetLotDimensions(mPlacementLot);

                        // Bit of a hack because of the way a half x half is really a 1x1...
                        rotationCount = (Math.Max(mHouseholdInfo.LotContentsSizeX, mHouseholdInfo.LotContentsSizeY) <= Math.Min(lotSize.x, lotSize.y)) ? 3 : 1;
                        return true;
                    }
                }
            }

            return false;
        }

        public bool PlaceLotContents(ref LotRotationAngle angle, ref LotPosition position, bool bShowProcessingDialog)
        {
            // Requires a successful BeginPlaceLotContents, since both stored fields are
            // dereferenced. After placing, the display level is set one above the roof level.
            bool bResult = BinCommon.PlaceLotContents(mPlacementLot, mHouseholdInfo.LotContents.ContentId, ref angle, ref position, bShowProcessingDialog, false);
            mPlacementLot.SetDisplayLevel(mPlacementLot.RoofLevel + 1);
            return bResult;
        }

        /// <summary>
        /// Unlocks the lot and places the stored household for play from CAS behind an overlay and
        /// progress dialog. On Okay it flushes the contents, hides the UI, waits for the lot,
        /// enters live mode, closes the dialogs and clears the placement fields. On any other
        /// result it flushes, closes the dialogs, returns to the entry view and leaves the fields
        /// set.
        /// </summary>
        public PlaceResult EndPlaceStartGame()
        {
            Camera.OnExitBuildBuy();
            LotManager.UnlockActiveLot();

            PlaceResult placeResult = PlaceResult.NoLot;

            if (mPlacementLot != null && mHouseholdInfo != null)
            {
                Actors.Sim mostRecentlyActivatedSim = null;

                ScreenCaptureOverlay.Display(true, true);
                Sims3.UI.ProgressDialog.Show(Localization.LocalizeString("Ui/Caption/Options:Loading", new object[0]), false);
                placeResult = BinCommon.PlaceFromExportBin(mHouseholdInfo.Household, mHouseholdInfo, mPlacementLot, PlaceAction.VirtualPlayFromCAS, true, ref mostRecentlyActivatedSim);
                if (placeResult == PlaceResult.Okay)
                {
                    mHouseholdInfo.Flush();
                    PlayFlowController.Singleton.HidePlayFlowUI();

                    Camera.SetMapViewActiveLotMode(true);

                    // Blocks until the placed lot is ready, before the live-mode move below.
                    World.WaitForLot(mPlacementLot.LotId, true, true);

                    // Goes to live mode through the shared unmasked callback. Its parameter is
                    // ignored.
                    ScreenUnmaskedFunc(null);
                    Sims3.UI.ProgressDialog.Close();
                    ScreenCaptureOverlay.Display(false, true);
                    // Yields once after the overlay closes, before the method returns.
                    Simulator.Sleep(0);
                    mPlacementLot = null;
                    mHouseholdInfo = null;

                    return placeResult;
                }
            }

            mHouseholdInfo.Flush();
            Sims3.UI.ProgressDialog.Close();
            ScreenCaptureOverlay.Display(false, true);
            Simulator.Sleep(0);

            Camera.SetView(CameraView.GameEntryPlayFlowView, false, true);

            return placeResult;
        }

        /// <summary>
        /// Undoes a started placement. The stored lot is bulldozed, the contents flushed, the
        /// old-to-new sim description map cleaned up, the active lot unlocked and the entry view
        /// restored. It needs the fields set by BeginPlaceLotContents and does not clear them.
        /// </summary>
        public void CancelPlaceStartGame()
        {
            ScreenCaptureOverlay.Display(true, true);
            Sims3.UI.ProgressDialog.Show(Localization.LocalizeString("Ui/Caption/Global:Processing", new object[0]), false);

            mPlacementLot.Bulldoze();

            mHouseholdInfo.Flush();
            Household.CleanupOldIdToNewSimDescriptionMap();

            Camera.OnExitBuildBuy();

            Sims3.UI.ProgressDialog.Close();
            ScreenCaptureOverlay.Display(false, true);

            LotManager.UnlockActiveLot();

            Camera.SetView(CameraView.GameEntryPlayFlowView, false, true);
        }

        #region Singleton
        private static PlayFlowModel sSingleton;

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public static PlayFlowModel Singleton
        {
            get
            {
                if (sSingleton == null)
                {
                    sSingleton = new PlayFlowModel();
                }
                return sSingleton;
            }
        }
        #endregion

        /// <summary>
        /// Same rule as GameEntryLive, but switched off by the "NoPlayFlow" switch.
        /// </summary>
        public static bool PlayFlowEnabled
        {
            get
            {
                // We'll eventually defer the off-lot camera moves until there is user input, so don't
                // even enable the entry view from the edit town entry point. The main reason for this
                // particular change is when a user clicks 'skip' during the tutorial, we go into edit town mode
                // that we don't want to show until user input, which we'll put them in Live mode.
                bool zNotWbMode = World.IsEditInGameFromWBMode() == false;

                string disableCommandLine = CommandLine.FindSwitch("NoPlayFlow");

                return zNotWbMode && (disableCommandLine == null);
            }
        }

        #region IGameEntryMaptagServer
        /// <summary>
        /// Handlers are added to and removed from the maptag manager instance current at that
        /// moment, and nothing is stored on this object.
        /// </summary>
        public event MaptagSelection MaptagSelected
        {
            add { GameEntryMaptagManager.Instance.MaptagSelected += value; }
            remove { GameEntryMaptagManager.Instance.MaptagSelected -= value; }
        }

        public event MaptagFocused MaptagFocused
        {
            add { GameEntryMaptagManager.Instance.MaptagFocused += value; }
            remove { GameEntryMaptagManager.Instance.MaptagFocused -= value; }
        }

        /// <summary>
        /// The id is tried as a game object first and its current lot is used. Failing that, the id
        /// is tried as a lot id. The world lot and unknown ids both give kInvalidId.
        /// </summary>
        public ulong GetLotForObject(ulong objectId)
        {
            GameObject obj = GameObject.GetObject(new ObjectGuid(objectId));
            Lot lot = null;
            if (obj != null)
            {
                lot = obj.LotCurrent;
            }
            else
            {
                // may be a maptag..
                lot = LotManager.GetLot(objectId);
            }

            if (lot != null && !lot.IsWorldLot)
            {
                return lot.LotId;
            }

            return kInvalidId;
        }

        /// <summary>
        /// Validity is judged against the maptag filter currently set in the manager.
        /// </summary>
        public LotValidity GetLotValidity(ulong lotId)
        {
            return GameEntryMaptagManager.Instance.GetLotValidityForCurrentFilter(lotId);
        }

        /// <summary>
        /// Returns false and leaves both ref values unchanged when the lot is missing. Otherwise it
        /// fills both values and returns true.
        /// </summary>
        public bool GetLotPrice(ulong lotId, ref int unfurnishedPrice, ref int furnishedPrice)
        {
            bool validId = false;

            Lot lot = LotManager.GetLot(lotId);
            if (lot != null)
            {
                if (lot.ResidentialLotSubType == ResidentialLotSubType.kApartmentLot)
                {
                    //Apartments/rental lots should bypass both discount and house sales.
                    unfurnishedPrice = furnishedPrice = lot.RentalCost;
                }
                else
                {
                    // Non-apartment lots report the unfurnished cost and the full cost as the
                    // furnished price.
                    unfurnishedPrice = lot.GetUnfurnishedCost();
                    furnishedPrice = lot.Cost;
                }
                validId = true;
            }

            return validId;
        }

        /// <summary>
        /// Only in the university world. Both prices are scaled by the lot's rental ratio and
        /// truncated toward zero. Example: ratio 0.5 and an unfurnished cost of 15001 give 7500.
        /// Otherwise it returns false and leaves the refs unchanged.
        /// </summary>
        public bool GetUniversityLotRentalPrice(ulong lotId, ref int unfurnishedPrice, ref int furnishedPrice)
        {
            bool validId = false;

            Lot lot = LotManager.GetLot(lotId);
            if (lot != null && GameUtils.IsUniversityWorld())
            {
                float ratio = TravelUtil.GetUniversityLotRentalRatio(lot);
                unfurnishedPrice = (int)(lot.GetUnfurnishedCost() * ratio);
                furnishedPrice = (int)(lot.Cost * ratio);

                validId = true;
            }

            return validId;
        }
        #endregion

        /// <summary>
        /// Captures the scene window's on-screen rectangle, with its top-left corner converted to
        /// screen coordinates. It returns null when there is no scene window.
        /// </summary>
        public UIImage ScreenGrab()
        {
            WindowBase sceneWindow = UIManager.GetSceneWindow();
            if (sceneWindow != null)
            {
                Vector2 position = sceneWindow.WindowToScreen(Vector2.Zero);
                int x = (int)position.x;
                int y = (int)position.y;
                int width = (int)sceneWindow.Area.Width;
                int height = (int)sceneWindow.Area.Height;
                return UIManager.CaptureSceneAsImage(PaintingStyle.Stretch, x, y, width, height, 0);
            }

            return null;
        }
	}
}
