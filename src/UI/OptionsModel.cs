/*
 * Backs the game options dialog. It runs the save flow, forwards quit, passport, edit-town and
 * tutorial requests to game state, and exposes option key names along with getters and setters
 * that forward to the aging, seasons, autonomy, world and device-config systems. A save starts in
 * SaveGame, which sets mSaveInProgress and then either runs SaveGameSynchronous at once or queues
 * SaveGameTask on the simulator; that task clears the flag when it finishes. SaveGameSynchronous
 * passes several gates, picks a file name (reusing mSaveName when one is stored), pauses the
 * clock, checks the gates again, writes the save, and restores the clock in a finally block.
 * Option values are stored in DeviceConfig under the constant key strings, and the key properties
 * hand those strings to the dialog.
 */
using System;
using System.Runtime.CompilerServices;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.DynamicChallenges;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.StoryProgression;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Controller;
using Responder = Sims3.Gameplay.UI.Responder;
using GameSpeed = Sims3.SimIFace.Gameflow.GameSpeed;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Seasons;
using Sims3.UI.GameEntry;

namespace Sims3.Gameplay.UI
{
    /// <summary>
    /// A model that handles game option settings for the game options dialog
    /// </summary>
    public class OptionsModel : IOptionsModel
    {
        #region Settings Option Key Strings

        /// <summary>
        /// Defines for saving and loading the settings from the config files
        /// </summary>
        public const string kAutonomyLevelKey = "AutonomyLevel";
        /// <summary>
        /// Each key string is the name under which the value is stored in device config, so
        /// changing a string's text stops existing stored values from being found under the new
        /// name.
        /// </summary>
        public const string kPetAutonomyLevelKey = "PetAutonomyLevel";
        public const string kDisableAutonomyForSelectedSimKey = "DisableAutonomyForSelectedSim";
        public const string kAgingIntervalKey = "AgingInterval";
        public const string kEnableAgingKey = "EnableAging";
        public const string kEnableStoryProgression = "EnableStoryProgression";
        public const string kEnableTutorial = "EnableTutorial";
        public const string kEnableIntroTutorial = "EnableIntroTutorial";
        public const string kTwelveHourClockKey = "TwelveHourClock";
        public const string kEnableTombResetsKey = "EnableTombResets";
        public const string kEnableInGameStoreKey = "EnableInGameStore";
        public const string kEnableTelemetryKey = "EnableTelemetry";
        public const string kEnableMemoriesKey = "EnableMemories";
        /// <summary>
        /// The stored text is spelled "SupressOpportunityDialogs" and differs from the constant's
        /// name; configs that already exist are read under this exact spelling.
        /// </summary>
        public const string kSuppressOpportunityDialogsKey = "SupressOpportunityDialogs";
        public const string kEnableLunarCycleKey = "EnableLunarCycle";
        public const string kEnableLunarPhaseKey = "EnableLunarPhase";
        public const string kLunarCycleLengthKey = "LunarCycleLength";
        public const string kLunarPhaseLengthKey = "LunarPhaseLength";
        public const string kEnableVampiresKey = "EnableVampires";
        public const string kEnableWerewolvesKey = "EnableWerewolves";
        public const string kEnablePetsKey = "EnablePets";
        public const string kEnableCelebritiesKey = "EnableCelebrities";
        public const string kEnableFairiesKey = "EnableFairies";
        public const string kEnableWitchesKey = "EnableWitches";
        public const string kEnableHorsesKey = "EnableHorses";
        /// <summary>
        /// The constant's name and its value differ; EnableCelebOpt returns this key.
        /// </summary>
        public const string kEnableCelebOptKey = "EnableOptOutCeleb";
        public const string kEnableInteractiveLoadingKey = "EnableInteractiveLoading";
        
        /// <summary>
        /// Per-age stage-length keys for Sims, handed to the dialog through the matching
        /// AgingStageLength...Key properties below.
        /// </summary>
        public const string kAgingStageLengthBabyKey = "AgingStageLengthBaby";
        public const string kAgingStageLengthToddlerKey = "AgingStageLengthToddler";
        public const string kAgingStageLengthChildKey = "AgingStageLengthChild";
        public const string kAgingStageLengthTeenKey = "AgingStageLengthTeen";
        public const string kAgingStageLengthYoungAdultKey = "AgingStageLengthYoungAdult";
        public const string kAgingStageLengthAdultKey = "AgingStageLengthAdult";
        public const string kAgingStageLengthElderKey = "AgingStageLengthElder";

        /// <summary>
        /// Pet and horse stage-length keys follow the same pattern as the Sim ages above.
        /// </summary>
        public const string kAgingStageLengthPuppyKey = "AgingStageLengthPuppy";
        public const string kAgingStageLengthDogAdultKey = "AgingStageLengthDogAdult";
        public const string kAgingStageLengthDogElderKey = "AgingStageLengthDogElder";
        public const string kAgingStageLengthKittenKey = "AgingStageLengthKitten";
        public const string kAgingStageLengthCatAdultKey = "AgingStageLengthCatAdult";
        public const string kAgingStageLengthCatElderKey = "AgingStageLengthCatElder";
        public const string kAgingStageLengthFoalKey = "AgingStageLengthFoal";
        public const string kAgingStageLengthHorseAdultKey = "AgingStageLengthHorseAdult";
        public const string kAgingStageLengthHorseElderKey = "AgingStageLengthHorseElder";

        /// <summary>
        /// Season keys come in pairs (enabled flag and length) for each of the four seasons; the
        /// seasons properties below read and write through SeasonsManager rather than through these
        /// keys directly.
        /// </summary>
        public const string kSummerEnabledKey = "SummerEnabled";
        public const string kSummerLengthKey = "SummerLength";
        public const string kFallEnabledKey = "FallEnabled";
        public const string kFallLengthKey = "FallLength";
        public const string kWinterEnabledKey = "WinterEnabled";
        public const string kWinterLengthKey = "WinterLength";
        public const string kSpringEnabledKey = "SpringEnabled";
        public const string kSpringLengthKey = "SpringLength";
        /// <summary>
        /// The value stored under this key is 1 for Celsius; the IsCelcius property reads and
        /// writes it.
        /// </summary>
        public const string kTemperatureKey = "IsCelcius";

        /// <summary>
        /// Weather keys are used only when the seasons manager is disabled;
        /// IsWeatherEnabledInConfig and SetWeatherEnabled map each of the four weather kinds to one
        /// of these keys.
        /// </summary>
        public const string kFogEnabledKey = "FogEnabled";
        public const string kRainEnabledKey = "RainEnabled";
        public const string kSnowEnabledKey = "SnowEnabled";
        public const string kHailEnabledKey = "HailEnabled";

        /// <summary>
        /// Prefix joined by the private LocalizeString with a colon, so "SaveGameDialog" becomes
        /// "Ui/Caption/Options:SaveGameDialog".
        /// </summary>
        private const string sLocalizationKey = "Ui/Caption/Options";

        #endregion // Settings Option Key Strings

        #region IOptionsModel Implementation
        /// <summary>
        /// Raised only from OnOptionsChanged.
        /// </summary>
        public event OptionsChangedHandler OptionsChanged;

        #region Event & Protocol Handlers

        /// <summary>
        /// After a name prompt succeeds, this holds the chosen name with ".sims3" appended. Later
        /// saves reuse it and skip the prompt unless forceSaveAs is set. It is also the file ID
        /// when forceUseSaveName is set or the current save has no ID.
        /// </summary>
        string mSaveName; // temp space for savename when saving progress
        public string SaveName { get { return mSaveName; } set { mSaveName = value; } }

        /// <summary>
        /// Set at the start of SaveGame. In the queued path it stays true until SaveGameTask
        /// returns, so SaveGameInProgress covers the whole deferred save.
        /// </summary>
        bool mSaveInProgress; // true while a save is doing stuff
        public bool SaveGameInProgress { get { return mSaveInProgress; } }

        #endregion // Event & Protocol Handlers

        #region Save options

        /// <summary>
        /// Opening the options advances the intro tutorial past its saved-game-or-closed-options
        /// step.
        /// </summary>
        public void OptionsOpened()
        {
            Tutorial.IntroTutorial.StateComplete(TutorialStates.SavedGameOrClosedOptions);
        }

        /// <summary>
        /// The parameterless form is asynchronous, so the caller gets no result.
        /// </summary>
        public void SaveGame()
        {
            SaveGame(false);
        }

        public bool SaveGame(bool synchronous)
        {
            return SaveGame(synchronous, false, false);
        }

        public bool SaveGame(bool synchronous, bool forceUseSaveName)
        {
            return SaveGame(synchronous, forceUseSaveName, false);
        }

        /// <summary>
        /// In the synchronous path the return value is the real outcome. In the queued path it is
        /// always true because the work has not run yet, and failures there surface only as dialogs
        /// or notifications.
        /// </summary>
        public bool SaveGame(bool synchronous, bool forceUseSaveName, bool forceSaveAs)
        {
            mSaveInProgress = true;

            if (synchronous)
            {
                bool success = SaveGameSynchronous(forceUseSaveName, forceSaveAs);
                mSaveInProgress = false;
                return success;
            }
            else
            {
                // The two flags travel as a tuple because the one-shot function takes a single
                // object parameter; SaveGameTask unpacks them in the same order.
                Simulator.AddObject(new OneShotFunctionWithParams(SaveGameTask, new Sims3.UI.Tuple(forceUseSaveName, forceSaveAs)));
                return true;
            }
        }

        /// <summary>
        /// The NoCancelLogout, NoCheck and launcher variants below differ only in which transition
        /// they request from game state.
        /// </summary>
        public void QuitToMainMenu()
        {
            InWorldState.ExplorerExitToMainMenu(null);
        }

        public void QuitToMainMenuNoCancelLogout()
        {
            InWorldState.ExplorerExitToMainMenuNoCancelLogout(null);
        }

        public void QuitToLauncher()
        {
            InWorldState.ExplorerExitToLauncher();
        }

        public void QuitToWindows()
        {
            GameStates.TransitionToGameStateQuit();
        }

        public void QuitToWindowsNoCheck()
        {
            GameStates.TransitionToGameStateQuitNoCheck();
        }

        /// <summary>
        /// The &amp;&amp; short-circuit means nothing is saved when the player cancels, and the
        /// game quits only if the synchronous save returns true. A cancelled or failed save leaves
        /// the game running.
        /// </summary>
        public void QuitToWindowsAndSave()
        {
            if (AcceptCancelDialog.Show(Localization.LocalizeString("Gameplay/Gameflow:QuitSims3DialogTitle")) && SaveGame(true))
            {
                GameStates.TransitionToGameStateQuitNoCheck();
            }
        }

        /// <summary>
        /// Runs on the simulator after SaveGame queues it, so any prompts shown by
        /// SaveGameSynchronous come from a simulator task.
        /// </summary>
        private void SaveGameTask(object obj)
        {
            Sims3.UI.Tuple tuple = obj as Sims3.UI.Tuple;
            if (tuple != null)
            {
                bool force = (bool)tuple.Param1;
                bool forceSaveAs = (bool)tuple.Param2;
                SaveGameSynchronous(force, forceSaveAs);
            }
            // The flag is cleared even when the argument is not a tuple, so SaveGameInProgress
            // cannot remain true after a bad call.
            mSaveInProgress = false;
        }

        // 'Synchronous' implies the function is either called from the UI in the sim thread,
        // or is called from OneShotObject above, which is outside the UI thread.
        private bool SaveGameSynchronous(bool forceUseSaveName, bool forceSaveAs)
        {
            // First gate: if saving is disabled, the localized reason is shown as a negative
            // notification and no name prompt appears.
            string failReason;
            if (Gameflow.Singleton.IsSaveDisabled(out failReason))
            {
                string failReasonString = Localization.LocalizeString(failReason);
                StyledNotification.Format format = new StyledNotification.Format(failReasonString,
                    StyledNotification.NotificationStyle.kGameMessageNegative);
                StyledNotification.Show(format);
                return false;
            }

            // Second gate: an open modal window, a screen grab in progress, or the UIDisableSave
            // flag each block the save with the generic failure dialog.
            if (UIManager.GetModalWindow() != null ||
                ScreenGrabController.InProgress ||
                mUIDisableSave)
            {
                SimpleMessageDialog.Show(LocalizeString("SaveGameDialog"), LocalizeString("SaveGameFailModalDialog"));
                return false;
            }

            // When editing in-game from WB mode, the world itself is saved and the method returns
            // true at once, skipping the name prompt, pause and metadata steps.
            if (World.IsEditInGameFromWBMode())
            {
                UIManager.DarkenBackground(true);
                LoadSaveManager.SaveWorld();
                UIManager.DarkenBackground(false);
                return true;
            }
            else
            {
                // only ask this question if there are some lots on the additional lots clipboard
                if (Responder.Instance.EditTownModel != null &&
                    Responder.Instance.EditTownModel.GetGameBinInfoList().Count > 0)
                {
                    // This prompt appears only when the edit-town bin holds entries; choosing
                    // Cancel aborts the save.
                    if (!TwoButtonDialog.Show(Localization.LocalizeString("Ui/Caption/GameEntry/EditTown:ClipboardSaveWarning"),
                                    Localization.LocalizeString("Ui/Caption/CAF/Misc:Continue"),
                                    Localization.LocalizeString("Ui/Caption/Global:Cancel")))
                    {
                        return false;
                    }
                }

                string disasterDialogLocKey = null;
                // CheckForEmergency fills in a key suffix that is appended to the
                // DisasterSavePrompt key, so each emergency kind gets its own warning text.
                if (Responder.Instance.HudModel.CheckForEmergency(ref disasterDialogLocKey))
                {
                    if (!TwoButtonDialog.Show(Localization.LocalizeString("Ui/Caption/HUD/DisasterSavePrompt:" + disasterDialogLocKey),
                                    Localization.LocalizeString("Ui/Caption/HUD/DisasterSavePrompt:Accept"),
                                    Localization.LocalizeString("Ui/Caption/Global:Cancel")))
                    {
                        return false;
                    }
                }


                string title = Localization.LocalizeString("Ui/Caption/GameEntry/MainMenu:NewTownTitle");
                string prompt = Localization.LocalizeString("Ui/Caption/GameEntry/MainMenu:NewTownPrompt");

                // Start from the stored name. The prompt below runs only when that name is null or
                // empty, or when forceSaveAs forces it.
                string newFileName = SaveName;

                if (newFileName == null || newFileName == string.Empty || forceSaveAs)
                {
                    // Without forceSaveAs, the default name comes from the world file caption, or
                    // from the save's world file details when only save metadata exists, or is
                    // empty. If the details lookup fails, the name stays as it was.
                    if (!forceSaveAs)
                    {
                        // See if we have a file name we can use from the main menu functions.
                        if (GameStates.WorldFileMetadata != null)
                        {
                            // World file metadata takes priority over save metadata when both are
                            // present.
                            newFileName = GameStates.WorldFileMetadata.mCaption;
                        }
                        else if (GameStates.SaveGameMetadata != null)
                        {
                            // This may well happen when ComponentsToDo==0
                            Sims3.UI.GameEntry.WorldFileMetadata wfm = new Sims3.UI.GameEntry.WorldFileMetadata();
                            wfm.mWorldFile = GameStates.SaveGameMetadata.mWorldFile;
                            if (Responder.Instance.MainMenuModel.GetWorldFileDetails(ref wfm))
                                newFileName = wfm.mCaption;
                        }
                        else
                        {
                            newFileName = string.Empty;
                        }

                        // We get this, sometimes.
                        if (newFileName != null && newFileName.ToLower().EndsWith(".world"))
                            newFileName = newFileName.Substring(0, newFileName.Length - 6);
                    }
                    else
                    {
                        // When saving a state in-world under the WB skin, we get this.
                        if (newFileName != null && newFileName.ToLower().EndsWith(".sims3"))
                            newFileName = newFileName.Substring(0, newFileName.Length - 6);
                    }

                    bool isForceShowSaveDialogEnabled = false;
                    // The switch is passed to both the name dialog and the overwrite confirmation.
                    if (CommandLine.FindSwitch("ForceShowSaveDialog") != null)
                    {
                        isForceShowSaveDialogEnabled = true;
                    }

                    // The loop ends when the player cancels (name becomes null), enters a name no
                    // save uses, or agrees to overwrite. Declining the overwrite shows the prompt
                    // again with the declined name as the default.
                    do
                    {
                        // The dialog pauses the simulator while it is open and returns null on
                        // cancel.
                        newFileName = StringInputDialog.Show(title, prompt, newFileName, -1, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1f, -1f), StringInputDialog.Validation.SimDescription, false, ModalDialog.PauseMode.PauseSimulator, isForceShowSaveDialogEnabled, false);
                        if (newFileName == null)
                            break;

                        // A typed ".sims3" suffix is removed so that the existence check and the
                        // later suffixing work on the bare name.
                        if (newFileName.ToLower().EndsWith(".sims3"))
                            newFileName = newFileName.Substring(0, newFileName.Length - 6);

                        // If this exists, we need to overwrite it (for mods).
                        if (SaveFileNameExists(newFileName))
                        {
                            string saveExisting = Localization.LocalizeString("Ui/Caption/Options:SaveConfirm");
                            if (AcceptCancelDialog.Show(saveExisting, isForceShowSaveDialogEnabled))
                            {
                                // Delete old thumbnails.
                                GameUtils.DeleteSaveFile(newFileName);
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }

                        // We can check again.

                    } while (true);

                }

                // Example: "MyTown" is stored as "MyTown.sims3". The case-insensitive EndsWith
                // keeps "MyTown.SIMS3" from getting a second suffix. A null or empty name (cancel,
                // or no usable default) returns false and leaves SaveName unchanged.
                if (newFileName != null && newFileName.Length > 0)
                {
                    if (!newFileName.EndsWith(".sims3", true, null))
                    {
                        newFileName = newFileName + ".sims3";
                    }
                    SaveName = newFileName;
                }
                else
                {
                    // We've never got a file name we could use: we'd better start using save as.
                    return false;
                }

                // Make sure the user tool is closed before starting the capture, take snapshot, etc 
                UserToolUtils.OnClose();

                // Close any secondary inventory
                Responder.Instance.HudModel.CloseSecondaryInventory();

                // These stay null or zero when no household is selected, and are passed unchanged
                // to SetSaveGameMetadata after the write.
                string displayName = null;
                string bio = null;
                string homeworldName = null;
                ulong householdId = 0;
                ulong lotId = 0;

                // The overlay is told whether the current context can yield. The same check is
                // repeated before each later call that hides the overlay.
                bool inSimTask = Simulator.CheckYieldingContext(false);
                ScreenCaptureOverlay.Display(true, inSimTask);

                // The prior speed and lock state are recorded so the clock is unlocked only when
                // this method locked it, and the speed is restored afterwards.
                GameSpeed currentSpeed = Responder.Instance.ClockSpeedModel.CurrentGameSpeed;

                bool speedWasPreviouslyLocked = Responder.Instance.ClockSpeedModel.GameSpeedLocked;
                if (!speedWasPreviouslyLocked)
                {
                    Responder.Instance.ClockSpeedModel.LockGameSpeed(GameSpeed.Pause);
                }

                // We need a tiny delay after locking the game speed before the world will ack the
                // game speed change.
                Simulator.Sleep(0);

                // The gates are checked again after the yield, because the game state may have
                // changed while the prompts and the sleep ran.
                if (Gameflow.Singleton.IsSaveDisabled(out failReason) ||
                    UIManager.GetModalWindow() != null ||
                    ScreenGrabController.InProgress)
                {
                    // A null fail reason means this branch was reached through a modal window or a
                    // screen grab, so the generic dialog is shown in place of the localized
                    // reason.
                    if (failReason == null)
                    {
                        SimpleMessageDialog.Show(LocalizeString("SaveGameDialog"), LocalizeString("SaveGameFailModalDialog"));
                    }
                    else
                    {
                        string failReasonString = Localization.LocalizeString(failReason);
                        StyledNotification.Format format = new StyledNotification.Format(failReasonString,
                            StyledNotification.NotificationStyle.kGameMessageNegative);
                        StyledNotification.Show(format);
                    }

                    // This return comes before the try, so it undoes the overlay, lock and speed
                    // change itself, in the same way as the finally block.
                    inSimTask = Simulator.CheckYieldingContext(false);
                    ScreenCaptureOverlay.Display(false, inSimTask);

                    if (!speedWasPreviouslyLocked)
                    {
                        Responder.Instance.ClockSpeedModel.UnlockGameSpeed();
                    }

                    // The speed is reassigned only when it was not Pause; when it was Pause,
                    // unlocking alone leaves the game paused.
                    if (currentSpeed != GameSpeed.Pause)
                    {
                        Responder.Instance.ClockSpeedModel.CurrentGameSpeed = currentSpeed;
                    }
                    return false;
                }

                // Opened here and closed in the finally block on every later exit.
                ProgressDialog.Show(LocalizeString("Saving"), false);

                // let's iterate over the new lots thumbnails that may have changed
                // and make sure those get updated now, if a purchase was made this
                // send will allow us to make sure the front end gets updated too
                ThumbnailHelper.UpdateDirtyLotThumbnails();

                // Update the thumbnails for the current household (name, bio, and homeworld info)
                if (PlumbBob.SelectedActor != null)
                {
                    // The selected Sim's household supplies the metadata and the lot and household
                    // whose thumbnails are regenerated before the write.
                    Household household = PlumbBob.SelectedActor.Household;

                    if (household != null)
                    {
                        displayName = household.Name;
                        bio = household.BioText;
                        householdId = household.HouseholdId;
                        homeworldName = GameStates.HomeworldMetadataName;
                        lotId = household.LotId;

                        ThumbnailManager.GenerateLotThumbnailsForGroup(lotId, lotId, ThumbnailSizeMask.Large, 0);
                        ThumbnailManager.GenerateHouseholdThumbnail(householdId, householdId, ThumbnailSizeMask.Large);
                    }
                }

                // Every exit from here on, including the early returns for a null Info and for
                // write errors, unlocks the clock, restores the speed, closes the progress dialog
                // and hides the overlay.
                try
                {
                    using (LoadSaveFileInfo OldInfo = LoadSaveManager.GetCurrentSaveGameInfo())
                    {
                        // Example: if the current save's ID is "A.sims3" and mSaveName is
                        // "B.sims3", the file ID is "A.sims3" when forceUseSaveName is false and
                        // "B.sims3" when it is true. With no current ID, mSaveName is used in both
                        // cases. The write is attempted only when the result is non-empty.
                        string fileID = (!forceUseSaveName && OldInfo.ID != null) ? OldInfo.ID : mSaveName;
                        if (fileID != null && fileID.Length > 0)
                        {
                            LoadSaveManager.eLoadSaveErrorCode errorCode = LoadSaveManager.eLoadSaveErrorCode.Success;
                            string saveFileName = null;

                            using (LoadSaveFileInfo Info = LoadSaveManager.CreateLoadSaveFileInfo(fileID))
                            {
                                // Disposing a null Info at the end of the using block is harmless
                                // in C#, so returning here is fine.
                                if (Info == null)
                                    return false;

                                // The second argument is true when travel data exists or a world
                                // move is pending.
                                errorCode = LoadSaveManager.SaveGame(Info,
                                    GameStates.HasTravelData || (GameStates.MovingWorldName != null));

                                if (errorCode == LoadSaveManager.eLoadSaveErrorCode.Success)
                                {
                                    // The ID as written becomes the load file name, so a later
                                    // load reopens this file.
                                    saveFileName = Info.ID;
                                    // This call's result is discarded, but the check below
                                    // ignores case, so an ID ending in ".SIMS3" keeps its
                                    // single extension.
                                    saveFileName.ToLower();
                                    if (!saveFileName.EndsWith(".sims3", true, null))
                                    {
                                        saveFileName += ".sims3";
                                    }

                                    GameStates.LoadFileName = saveFileName;
                                }
                                else
                                {
                                    // Size errors and invalid names have their own messages. Any
                                    // other code is shown through SaveGameFailErrorCode with the
                                    // code as a parameter.
                                    switch (errorCode)
                                    {
                                        case LoadSaveManager.eLoadSaveErrorCode.FailedToSerializeTooLarge:
                                        case LoadSaveManager.eLoadSaveErrorCode.FailedToSaveFileTooLarge:
                                            SimpleMessageDialog.Show(LocalizeString("SaveGameDialog"),
                                                LocalizeString("SaveGameFailTooLong"), ModalDialog.PauseMode.PauseSimulator);
                                            break;

                                        case LoadSaveManager.eLoadSaveErrorCode.InvalidSaveFileName:
                                            SimpleMessageDialog.Show(LocalizeString("SaveGameDialog"),
                                                LocalizeString("SaveGameFailInvalid"), ModalDialog.PauseMode.PauseSimulator);
                                            break;

                                        default:
                                            SimpleMessageDialog.Show(LocalizeString("SaveGameDialog"),
                                                LocalizeString("SaveGameFailErrorCode", errorCode), ModalDialog.PauseMode.PauseSimulator);
                                            break;
                                    }
                                    return false;
                                }
                            }

                            // Metadata is recorded only after a successful write. Info has been
                            // disposed by this point, and saveFileName holds the copied ID.
                            if (errorCode == LoadSaveManager.eLoadSaveErrorCode.Success)
                            {
                                UIManager.SetSaveGameMetadata(saveFileName, displayName, bio,
                                    homeworldName, householdId, lotId, false);
                            }
                        }
                    }

                    // force a save of the challenge manager to make sure we have all the info on our detectives
                    DynamicChallengeManager.Instance.Save(true);


                    return true;
                }
                finally
                {
                    if (!speedWasPreviouslyLocked)
                    {
                        Responder.Instance.ClockSpeedModel.UnlockGameSpeed();
                    }

                    if (currentSpeed != GameSpeed.Pause)
                    {
                        Responder.Instance.ClockSpeedModel.CurrentGameSpeed = currentSpeed;
                    }

                    // The progress dialog is closed before the overlay is hidden, which reverses
                    // the order in which they were opened.
                    ProgressDialog.Close();

                    inSimTask = Simulator.CheckYieldingContext(false);
                    ScreenCaptureOverlay.Display(false, inSimTask);
                }
            }
        }

        /// <summary>
        /// These three queries forward to InWorldState unchanged.
        /// </summary>
        public bool IsInSaveGameState()
        {
            return InWorldState.IsInSaveGameState();
        }

        public bool CanSaveGame()
        {
            return InWorldState.CanSaveGame();
        }

        public bool InMainMenuState()
        {
            return InWorldState.InMainMenuState();
        }

        /// <summary>
        /// Scans the files WorldFileSearch(1) returns, removing ".sims3" and comparing in
        /// lowercase. For example, "town" matches "Town.SIMS3". The scan stops at the first match.
        /// </summary>
        static bool SaveFileNameExists(string fileName)
        {
            foreach (string foundFile in new WorldFileSearch(1))
            {
                string sansSaveExt = foundFile;
                if (sansSaveExt.ToLower().EndsWith(".sims3"))
                {
                    sansSaveExt = sansSaveExt.Substring(0, sansSaveExt.Length - 6);
                }
                if (sansSaveExt.ToLower() == fileName.ToLower())
                    return true;
            }
            return false;
        }

        #endregion // Save options

        #region Passport Option

        /// <summary>
        /// After requesting play flow, each lot recomputes its venue-related autonomy type and its
        /// virtual residential slots, and then every Sim route is replanned. The result reports
        /// whether the next in-world state is PlayFlow.
        /// </summary>
        public bool PlayFlow()
        {
            GameStates.TransitionToPlayFlow();

            foreach (Lot lot in LotManager.AllLots) {
                // Re-evaluate properties associated with sim-to-venue status.
                // Note that these properties could be changed by story progression.
                lot.CalculateMetaAutonomyTypeAndConsiderAddingToPublicMetaObjects();
                lot.UpdateVirtualResidentialSlots();
            }
            LotManager.ForceReplanOfAllSimRoutes();

            return (GameStates.NextInWorldStateId == InWorldState.SubState.PlayFlow);
        }

        /// <summary>
        /// These passport methods forward to PassportChallenges, casting results to the integer
        /// types the interface expects.
        /// </summary>
        public bool IsOutboundChallenge(uint challengeID)
        {
            return Passport.PassportChallenges.Instance.IsOutboundChallenge(challengeID);
        }

        public uint GetJobIdFromChallengeId(uint challengeID)
        {
            return (uint)Passport.PassportChallenges.Instance.GetVenueForChallenge(challengeID);
        }

        public ulong GetCareerFromChallengeId(uint challengeID)
        {
            return (ulong)Passport.PassportChallenges.Instance.GetCareerRequiredForChallenge(challengeID);
        }

        public void MarkChallengeAsComplete(uint challengeID, string simWhoCompleted, string friendWhoCompleted, bool isOutbound)
        {
            Passport.PassportChallenges.Instance.MarkChallengeAsComplete(challengeID, simWhoCompleted, friendWhoCompleted, isOutbound);
        }

        #endregion // Passport Option

        #region Edit Town

        /// <summary>
        /// Does nothing while edit town is disabled. The selected Sim's home lot, which is null
        /// without a selected Sim or household, is passed to the validity check together with a
        /// failure-reason slot.
        /// </summary>
        public void EditTown()
        {
            if (Sims3.UI.GameEntry.EditTownController.EditTownEnabled)
            {
                Lot activeHouseholdLot = null;
                if ((PlumbBob.SelectedActor != null) &&
                    (PlumbBob.SelectedActor.Household != null))
                {
                    activeHouseholdLot = PlumbBob.SelectedActor.Household.LotHome;
                }

                string failureReason = null;
                if (InWorldSubState.IsEditTownValid(activeHouseholdLot, ref failureReason))
                {
                    string failReason;
                    // Entering edit town is refused, with a notification, whenever saving is
                    // disabled.
                    if (Gameflow.Singleton.IsSaveDisabled(out failReason))
                    {
                        string failReasonString = Localization.LocalizeString(failReason);
                        StyledNotification.Format format = new StyledNotification.Format(failReasonString,
                            StyledNotification.NotificationStyle.kGameMessageNegative);
                        StyledNotification.Show(format);
                    }
                    else
                    {
                        GameStates.TransitionToEditTown();
                    }
                }
                else if (failureReason != null)
                {
                    // The failure reason is appended to the EntryFailed key. The dialog runs from
                    // a one-shot task, not directly, and nothing is shown when the check fails
                    // without a reason.
                    Function onFailure = new Function(delegate
                    {
                        SimpleMessageDialog.Show(null,
                            Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:EntryFailed" + failureReason));
                    });
                    Simulator.AddObject(new OneShotFunctionTask(onFailure));
                }
            }
        }

        #endregion

        #region Training Mode

        /// <summary>
        /// Starts the hosting lesson with no target object.
        /// </summary>
        public void TriggerPassportTutorial()
        {
            Tutorialette.TriggerLesson(Lessons.HostingASim, null);
        }

        #endregion

        #region Dialogs
        public void DisplayOptions()
        {
            OptionsDialog.Show();
        }
        #endregion

        #region Behavior Options

        /// <summary>
        /// Each key property returns one of the constants above, so the dialog and this model share
        /// the same config names.
        /// </summary>
        public string AutonomyLevelKey { get { return kAutonomyLevelKey; } }
        public string PetAutonomyLevelKey { get { return kPetAutonomyLevelKey; } }

        // Sim autonomy for currently-selected Sim only: synchronized between UI and AutonomyRestrictions
        public string DisableAutonomyForSelectedSimKey { get { return kDisableAutonomyForSelectedSimKey; } }

        public string AgingIntervalKey { get { return kAgingIntervalKey; } }
        public string EnableAgingKey { get { return kEnableAgingKey; } }
        public string EnableStoryProgressionKey { get { return kEnableStoryProgression; } }
        public string EnableTutorialKey { get { return kEnableTutorial; } }
        public string EnableIntroTutorialKey { get { return kEnableIntroTutorial; } }
        public string EnableTwelveHourClockKey { get { return kTwelveHourClockKey; } }
        public string EnableTombResetsKey { get { return kEnableTombResetsKey; } }
        public string EnableInGameStoreKey { get { return kEnableInGameStoreKey; } }
        public string EnableTelemetryKey { get { return kEnableTelemetryKey; } }
        public string EnableMemoriesKey { get { return kEnableMemoriesKey; } }
        public string EnableInteractiveLoadingKey { get { return kEnableInteractiveLoadingKey; } }
        public string SuppressOpportunitiesDialogsKey { get { return kSuppressOpportunityDialogsKey; } }

        #endregion

        #region Event Options

        public string AgingStageLengthBabyKey { get { return kAgingStageLengthBabyKey; } }

        /// <summary>
        /// Each DaysIn... method forwards the span level to AgingManager's static helper for that
        /// age.
        /// </summary>
        public float DaysInBabyStage(int spanLevel)
        {
            return Sims3.Gameplay.ActorSystems.AgingManager.DaysInBabyStage(spanLevel);
        }

        public string AgingStageLengthToddlerKey { get { return kAgingStageLengthToddlerKey; } }

        public float DaysInToddlerStage(int spanLevel)
        {
            return Sims3.Gameplay.ActorSystems.AgingManager.DaysInToddlerStage(spanLevel);
        }

        public string AgingStageLengthChildKey { get { return kAgingStageLengthChildKey; } }

        public float DaysInChildStage(int spanLevel)
        {
            return Sims3.Gameplay.ActorSystems.AgingManager.DaysInChildStage(spanLevel);
        }

        public string AgingStageLengthTeenKey { get { return kAgingStageLengthTeenKey; } }

        public float DaysInTeenStage(int spanLevel)
        {
            return Sims3.Gameplay.ActorSystems.AgingManager.DaysInTeenStage(spanLevel);
        }

        public string AgingStageLengthYoungAdultKey { get { return kAgingStageLengthYoungAdultKey; } }

        public float DaysInYoungAdultStage(int spanLevel)
        {
            return Sims3.Gameplay.ActorSystems.AgingManager.DaysInYoungAdultStage(spanLevel);
        }

        public string AgingStageLengthAdultKey { get { return kAgingStageLengthAdultKey; } }

        public float DaysInAdultStage(int spanLevel)
        {
            return Sims3.Gameplay.ActorSystems.AgingManager.DaysInAdultStage(spanLevel);
        }

        public string AgingStageLengthElderKey { get { return kAgingStageLengthElderKey; } }

        /// <summary>
        /// Elder returns a minimum day count, unlike the fixed-length stages above.
        /// </summary>
        public float MinimumDaysInElderStage(int spanLevel)
        {
            return Sims3.Gameplay.ActorSystems.AgingManager.MinimumDaysInElderStage(spanLevel);
        }

        public string EnableLunarCycleKey { get { return kEnableLunarCycleKey; } }
        public string EnableLunarPhaseKey { get { return kEnableLunarPhaseKey; } }
        public string LunarCycleLengthKey { get { return kLunarCycleLengthKey; } }
        public string LunarPhaseLengthKey { get { return kLunarPhaseLengthKey; } }

        /// <summary>
        /// Despite having no "Key" suffix, these properties return key strings, not flag values.
        /// </summary>
        public string EnableVampires { get { return kEnableVampiresKey; } }
        public string EnableWerewolves { get { return kEnableWerewolvesKey; } }
        public string EnablePets { get { return kEnablePetsKey; } }
        public string EnableCelebrities { get { return kEnableCelebritiesKey; } }
        public string EnableFairies { get { return kEnableFairiesKey; } }
        public string EnableWitches { get { return kEnableWitchesKey; } }
        public string EnableHorses { get { return kEnableHorsesKey; } }
        public string EnableCelebOpt { get { return kEnableCelebOptKey; } }

        public string AgingStageLengthPuppyKey { get { return kAgingStageLengthPuppyKey; } }
        public string AgingStageLengthDogAdultKey { get { return kAgingStageLengthDogAdultKey; } }
        public string AgingStageLengthDogElderKey { get { return kAgingStageLengthDogElderKey; } }
        public string AgingStageLengthKittenKey { get { return kAgingStageLengthKittenKey; } }
        public string AgingStageLengthCatAdultKey { get { return kAgingStageLengthCatAdultKey; } }
        public string AgingStageLengthCatElderKey { get { return kAgingStageLengthCatElderKey; } }
        public string AgingStageLengthFoalKey { get { return kAgingStageLengthFoalKey; } }
        public string AgingStageLengthHorseAdultKey { get { return kAgingStageLengthHorseAdultKey; } }
        public string AgingStageLengthHorseElderKey { get { return kAgingStageLengthHorseElderKey; } }

        public string SummerEnabledKey { get { return kSummerEnabledKey; } }
        public string SummerLengthKey { get { return kSummerLengthKey; } }
        public string FallEnabledKey { get { return kFallEnabledKey; } }
        public string FallLengthKey { get { return kFallLengthKey; } }
        public string WinterEnabledKey { get { return kWinterEnabledKey; } }
        public string WinterLengthKey { get { return kWinterLengthKey; } }
        public string SpringEnabledKey { get { return kSpringEnabledKey; } }
        public string SpringLengthKey { get { return kSpringLengthKey; } }
        public string TemperatureKey { get { return kTemperatureKey; } }

        public string FogEnabledKey { get { return kFogEnabledKey; } }
        public string RainEnabledKey { get { return kRainEnabledKey; } }
        public string SnowEnabledKey { get { return kSnowEnabledKey; } }
        public string HailEnabledKey { get { return kHailEnabledKey; } }

        #endregion

        /// <summary>
        /// Without a version, every tutorial tip status is reset; the overload resets only the tips
        /// for the given product version.
        /// </summary>
        public void ResetTutorial()
        {
            Tutorialette.ResetAllTutorialTipStatus();
        }

        public void ResetTutorial(ProductVersion version)
        {
            Tutorialette.ResetTutorialTipStatus(version);
        }

        /// <summary>
        /// Calling this with no subscribers is a no-op.
        /// </summary>
        public void OnOptionsChanged()
        {
            if (OptionsChanged != null)
            {
                // give external parties an options changed callback since we can 
                // get those in any state (especially sub states).
                OptionsChanged();
            }
        }

        #region Set/Get Options

        /// <summary>
        /// Passes DeviceConfig's bool result through. GetAutonomyLevelSavedOption uses it to fall
        /// back to a default, while GetMemoryMode and IsCelcius ignore it.
        /// </summary>
        public static bool GetOptionSetting(string key, out uint value)
        {
            return DeviceConfig.GetOption(key, out value);
        }

        public static bool SetOptionSetting(string key, uint value)
        {
            return DeviceConfig.SetOption(key, value);
        }

        /// <summary>
        /// Calls DeviceConfig.ApplyOptions after values are set through SetOptionSetting.
        /// </summary>
        public static void SaveOptionSettings()
        {
            DeviceConfig.ApplyOptions();
        }

        #endregion // Set/Get Options

        #region Audio settings

        /// <summary>
        /// The int is cast directly to and from the MusicMode enum, so the dialog's values must
        /// match that enum's numbering.
        /// </summary>
        public int CurMusicMode
        {
            get { return (int)AudioManager.MusicMode; }
            set { AudioManager.MusicMode = (MusicMode)value; }
        }

        // Get a piece of custommusic song info
        public bool GetCustomMusicInfo(uint songNumber, ref OptionsDialog.SongData info)
        {
            // Copies the key, song name and artist for the given song number into the caller's
            // SongData fields by ref, and returns the call's result.
            return UIManager.GetCustomMusicInfo(songNumber, ref info.mSongKey, ref info.mSongName, ref info.mArtist);
        }

        #endregion // Audio settings

        #region Clock Settings

        /// <summary>
        /// Reads and writes the clock-format setting kept by SimClockUtils.
        /// </summary>
        public bool TwelveHourClock
        {
            get { return SimClockUtils.TwelveHourClockSetting; }
			set { SimClockUtils.TwelveHourClockSetting = value; }
		}

		#endregion

        #region Safeguards

		/// <summary>
		/// Checked only in the first gate of SaveGameSynchronous, not in the recheck after pausing.
		/// The property can only be set.
		/// </summary>
		private bool mUIDisableSave; // gets set by ObjectsExplorerDialog if its visible for now, but that the game is locking the
										// save button.
        public bool UIDisableSave { set { mUIDisableSave = value; } }

		#endregion

		#region Memory Mode

        /// <summary>
        /// The stored value is one greater than the enum value, so a stored 1 maps to enum value 0
        /// and a stored 3 maps to 2. Whether the option was found is not checked.
        /// </summary>
        public static OptionsDialog.MemoriesMode GetMemoryMode()
        {
            uint memStatus;
            GetOptionSetting(OptionsModel.kEnableMemoriesKey, out memStatus);
            return (OptionsDialog.MemoriesMode)(--memStatus);  // subtract 1 from result to get back into "None", "Always", "OneTown" mode
		}

		#endregion

		#region PC Link options

        /// <summary>
        /// True only when all three hold: the game is in a world, the "ReceiveConnectTNS" option is
        /// non-zero, and an in-world substate exists whose ID allows the home notification.
        /// </summary>
        public bool CanShowConnectedTNS()
        {
            if (!GameStates.IsInWorld())
                return false;

            uint tnsOpt = 0;
            DeviceConfig.GetOption("ReceiveConnectTNS", out tnsOpt);
            if (tnsOpt == 0)
                return false;

            return (GameStates.GetInWorldSubState() != null
                && InWorldState.HomeTNSShouldShowInThisState(GameStates.GetInWorldSubState().StateId));
        }

        #endregion

        #region Gameplay Options
        //

        #region General Options

        public bool AllowAgingOptions
        {
            // Aging options are offered only while the aging manager exists.
            get { return (Sims3.Gameplay.ActorSystems.AgingManager.Singleton != null); }
        }

        /// <summary>
        /// The getter rounds down, so 2.7 days per year reads as 2, and it reports 2 when there is
        /// no aging manager. The setter does nothing without the manager.
        /// </summary>
        public int CurSimDaysPerYear
        {
            get
            {
                if (Sims3.Gameplay.ActorSystems.AgingManager.Singleton != null)
                {
                    return (int)Math.Floor(Sims3.Gameplay.ActorSystems.AgingManager.Singleton.SimDaysPerAgingYear);
                }
                else
                {
                    return 2; // Default two sim days per aging year
                }
            }
            set
            {
                if (Sims3.Gameplay.ActorSystems.AgingManager.Singleton != null)
                {
                    Sims3.Gameplay.ActorSystems.AgingManager.Singleton.SetSimDaysPerAgingYear(value);
                }
            }
        }

        /// <summary>
        /// Returns an empty string without the aging manager. Otherwise it formats the average
        /// lifespan in days for the given level.
        /// </summary>
        public string GetSimDayPerYearForLevelString(int level)
        {
            string string_result = "";
            if (Sims3.Gameplay.ActorSystems.AgingManager.Singleton != null)
            {
                string_result = LocalizeString("AgingDescription", Sims3.Gameplay.ActorSystems.AgingManager.Singleton.GetAverageSimLifespanInDaysForUI(level));
            }
            return string_result;
        }

        /// <summary>
        /// Returns the localized versions of the "day or days" strings
        /// </summary>
        /// <param name="value">current value of the slider</param>
        public string GetSliderDays(int value)
        {
            // Only a value of exactly 1 uses the single-day caption; 0 and every other value use
            // the plural form.
            if (value == 1)
                return Localization.LocalizeString("Ui/Caption/Options/ExtendedGameplay:SingleDayCaption", new object[] { value });
            else
                return Localization.LocalizeString("Ui/Caption/Options/ExtendedGameplay:MultipleDaysCaption", new object[] { value });
        }

        /// <summary>
        /// Returns the localized version of the aging splitter text label
        /// </summary>
        /// <param name="value">current value of the slider</param>
        public string LocalizeAgingIntervalDescCaption(int value)
        {
            return LocalizeString("AgingDescription", value);
        }

        /// <summary>
        /// Set-only, and ignored when there is no aging manager.
        /// </summary>
        public bool AgingEnabled
        {
            set 
            {
                if (Sims3.Gameplay.ActorSystems.AgingManager.Singleton != null)
                {
                    Sims3.Gameplay.ActorSystems.AgingManager.Singleton.Enabled = value;
                }
            }
        }

        /// <summary>
        /// True maps to Mode.Enabled and false to Mode.Disabled.
        /// </summary>
        public bool StoryProgressionEnabled
        {
            set 
            {
                if (value)
                {
                    StoryProgressionService.SetMode(StoryProgressionService.Mode.Enabled);
                }
                else
                {
                    StoryProgressionService.SetMode(StoryProgressionService.Mode.Disabled);
                }
            }
        }

        /// <summary>
        /// The dialog supplies sim days, which are converted to aging years before being stored;
        /// GetAgingStageLength reverses the conversion.
        /// </summary>
        public void SetAgingStageLength(CASAgeGenderFlags species, CASAgeGenderFlags age, float value)
        {
            AgingManager aging_manager = AgingManager.Singleton;
            if (aging_manager != null)
            {
                aging_manager.SetAgingStageLength(species, age, aging_manager.SimDaysToAgingYears(value));
            }
                
        }

        /// <summary>
        /// Example: a stage of 3.5 aging years at 2 sim days per aging year gives 7 days, rounded
        /// to a whole number. Without the manager, the default in default sim years is returned and
        /// spanLevel is ignored.
        /// </summary>
        public uint GetAgingStageLength(CASAgeGenderFlags species, CASAgeGenderFlags age, int spanLevel)
        {
            AgingManager aging_manager = AgingManager.Singleton;
            if (aging_manager != null)
            {
                // File stores Actor Aging Years, but we want the displayed value to be Sim Days
                return (uint)Math.Round(AgingManager.GetSimDaysPerAgingYear(spanLevel) * aging_manager.GetAgingStageLengthForSpecies(species, age));
            }
            else
            {
                return (uint)Math.Round(AgingManager.GetAgingStageLengthDefaultInDefaultSimYears(species, age));
            }
        }

        /// <summary>
        /// Same conversion applied to the default stage length, with the same fallback when there
        /// is no manager.
        /// </summary>
        public uint GetAgingStageLengthDefault(CASAgeGenderFlags species, CASAgeGenderFlags age, int spanLevel)
        {
            AgingManager aging_manager = AgingManager.Singleton;
            if (aging_manager != null)
            {
                return (uint)Math.Round(AgingManager.GetSimDaysPerAgingYear(spanLevel)* AgingManager.GetAgingStageLengthDefault(species, age));
            }
            else
            {
                return (uint)Math.Round(AgingManager.GetAgingStageLengthDefaultInDefaultSimYears(species, age));
            }
        }

        public uint MinAgingDays
        {
            get
            {
                return AgingManager.kMinAgingDays;
            }
        }

        /// <summary>
        /// The difference in days travels with the species and age so listeners can react to the
        /// size of the change.
        /// </summary>
        public void SendAgeOptionEvent(CASAgeGenderFlags species, CASAgeGenderFlags age, float diff)
        {
            EventTracker.SendEvent(new AgeOptionChangeEvent(species, age, diff));
        }

        #endregion

        #region Seasons Options
        /// <summary>
        /// Returns the localized version of the time passage splitter text label
        /// </summary>
        /// <param name="value">current value of the slider</param>
        public string LocalizeYearLengthTextCaption(int value)
        {
            // Formats the slider value into the YearLengthDescription caption under the options
            // prefix.
            return LocalizeString("YearLengthDescription", value);
        }

        /// <summary>
        /// The dialog's season sliders are bounded by these two constants.
        /// </summary>
        public int MinSeasonDays
        {
            get
            {
                return SeasonsManager.kMinSeasonDays;
            }
        }

        public int MaxSeasonDays
        {
            get
            {
                return SeasonsManager.kMaxSeasonDays;
            }
        }

        /// <summary>
        /// Each season property reads and writes the enabled flag for its season through
        /// SeasonsManager.
        /// </summary>
        public bool SummerEnabled
        {
            get
            {
                return SeasonsManager.GetSeasonEnabled(Sims3.SimIFace.Enums.Season.Summer);
            }
            set
            {
                SeasonsManager.SetSeasonEnabled(Sims3.SimIFace.Enums.Season.Summer, value);
            }
        }

        public bool FallEnabled
        {
            get
            {
                return SeasonsManager.GetSeasonEnabled(Sims3.SimIFace.Enums.Season.Fall);
            }
            set
            {
                SeasonsManager.SetSeasonEnabled(Sims3.SimIFace.Enums.Season.Fall, value);
            }
        }

        public bool WinterEnabled
        {
            get
            {
                return SeasonsManager.GetSeasonEnabled(Sims3.SimIFace.Enums.Season.Winter);
            }
            set
            {
                SeasonsManager.SetSeasonEnabled(Sims3.SimIFace.Enums.Season.Winter, value);
            }
        }

        public bool SpringEnabled
        {
            get
            {
                return SeasonsManager.GetSeasonEnabled(Sims3.SimIFace.Enums.Season.Spring);
            }
            set
            {
                SeasonsManager.SetSeasonEnabled(Sims3.SimIFace.Enums.Season.Spring, value);
            }
        }

        // Used to compare temperatures
        public bool IsCelcius
        {
            // Only a stored 1 counts as Celsius; any other stored value reads as false. Setting
            // stores 1 or 0.
            get
            {
                uint value;
                GetOptionSetting(OptionsModel.kTemperatureKey, out value);
                return value == 1u;
            }
            set
            {
                SetOptionSetting(OptionsModel.kTemperatureKey, (value) ? 1u : 0u);
            }
        }

        /// <summary>
        /// Length, default length and setter all forward to SeasonsManager for the given season.
        /// </summary>
        public uint GetSeasonLength(Sims3.SimIFace.Enums.Season season)
        {
            return SeasonsManager.GetSeasonLength(season);
        }

        public uint GetSeasonLengthDefault(Sims3.SimIFace.Enums.Season season)
        {
            return SeasonsManager.GetSeasonLengthDefault(season);
        }

        public void SetSeasonLength(Sims3.SimIFace.Enums.Season season, uint newLength)
        {
            SeasonsManager.SetSeasonLength(season, newLength);
        }

        /// <summary>
        /// When the seasons manager is enabled it answers; otherwise the stored config value is
        /// used.
        /// </summary>
        public bool IsWeatherEnabled(Sims3.SimIFace.Enums.Weather weather)
        {
            if (SeasonsManager.Enabled)
            {
                return SeasonsManager.IsWeatherEnabled(weather);
            }

            return IsWeatherEnabledInConfig(weather);
        }

        /// <summary>
        /// A weather kind outside the four cases leaves the key null, so value stays 1 and the
        /// method returns true.
        /// </summary>
        public bool IsWeatherEnabledInConfig(Sims3.SimIFace.Enums.Weather weather)
        {
            string key = null;

            switch (weather)
            {
                case Sims3.SimIFace.Enums.Weather.Fog:
                    key = kFogEnabledKey; break;
                case Sims3.SimIFace.Enums.Weather.Rain:
                    key = kRainEnabledKey; break;
                case Sims3.SimIFace.Enums.Weather.Snow:
                    key = kSnowEnabledKey; break;
                case Sims3.SimIFace.Enums.Weather.Hail:
                    key = kHailEnabledKey; break;
            }
            uint value = 1u;

            if (key != null)
            {
                DeviceConfig.GetOption(key, out value);
            }
            return value == 1u;
        }

        /// <summary>
        /// When the seasons manager is enabled, only the manager is updated and config is left
        /// unchanged. Otherwise 1 or 0 is stored, and weather kinds outside the four cases are
        /// ignored.
        /// </summary>
        public void SetWeatherEnabled(Sims3.SimIFace.Enums.Weather weather, bool enabled)
        {
            if (SeasonsManager.Enabled)
            {
                SeasonsManager.SetWeatherEnabled(weather, enabled);
                return;
            }

            string key = null;

            switch (weather)
            {
                case Sims3.SimIFace.Enums.Weather.Fog:
                    key = kFogEnabledKey; break;
                case Sims3.SimIFace.Enums.Weather.Rain:
                    key = kRainEnabledKey; break;
                case Sims3.SimIFace.Enums.Weather.Snow:
                    key = kSnowEnabledKey; break;
                case Sims3.SimIFace.Enums.Weather.Hail:
                    key = kHailEnabledKey; break;
            }
            if (key != null)
            {
                DeviceConfig.SetOption(key, enabled ? 1u : 0u);
            }
        }

        /// <summary>
        /// Has no effect while the seasons manager is disabled.
        /// </summary>
        public void ResetWeatherQueue()
        {
            if (SeasonsManager.Enabled)
            {
                SeasonsManager.ResetWeatherQueue();
            }
        }

        #endregion

        #region Autonomy Options

        /// <summary>
        /// Slider positions 0, 1 and 2 map to levels One, Two and Three; any other value leaves the
        /// level unchanged.
        /// </summary>
        public uint AutonomySetLevel
        {
            set
            {
                switch (value)
                {
                    case 0:
                        AutonomyRestrictions.SetLevel(AutonomyLevel.One);
                        break;
                    case 1:
                        AutonomyRestrictions.SetLevel(AutonomyLevel.Two);
                        break;
                    case 2:
                        AutonomyRestrictions.SetLevel(AutonomyLevel.Three);
                        break;
                }
            }
        }

        /// <summary>
        /// Same mapping as AutonomySetLevel, applied to pets.
        /// </summary>
        public uint AutonomySetPetLevel
        {
            set
            {
                switch (value)
                {
                    case 0:
                        AutonomyRestrictions.SetPetLevel(AutonomyLevel.One);
                        break;
                    case 1:
                        AutonomyRestrictions.SetPetLevel(AutonomyLevel.Two);
                        break;
                    case 2:
                        AutonomyRestrictions.SetPetLevel(AutonomyLevel.Three);
                        break;
                }
            }
        }

        /// <summary>
        /// A stored 0, 1 or 2 maps to One, Two or Three. A missing option or any other stored
        /// value, such as 5, falls back to Three.
        /// </summary>
        public static AutonomyLevel GetAutonomyLevelSavedOption()
        {
            uint level = 0;
            if (GetOptionSetting(kAutonomyLevelKey, out level))
            {
                switch (level)
                {
                    case 0:
                        return AutonomyLevel.One;
                    case 1:
                        return AutonomyLevel.Two;
                    case 2:
                        return AutonomyLevel.Three;
                }
            }

            return AutonomyLevel.Three;
        }

        /// <summary>
        /// Same mapping and fallback as the Sim version, read from the pet key.
        /// </summary>
        public static AutonomyLevel GetPetAutonomyLevelSavedOption()
        {
            uint level = 0;
            if (GetOptionSetting(kPetAutonomyLevelKey, out level))
            {
                switch (level)
                {
                    case 0:
                        return AutonomyLevel.One;
                    case 1:
                        return AutonomyLevel.Two;
                    case 2:
                        return AutonomyLevel.Three;
                }
            }

            return AutonomyLevel.Three;
        }    

        /// <summary>
        /// Both accessors work on a static field, so every OptionsModel instance sees the same
        /// flag.
        /// </summary>
        public bool DisableAutonomyForSelectedSim
        {
            get
            {
                return AutonomyRestrictions.sDisableAutonomyForSelectedSim;
            }
            set
            {
                AutonomyRestrictions.sDisableAutonomyForSelectedSim = value;
            }
        }

        #endregion
        #region Ghosts Option

        /// <summary>
        /// Lunar cycle and phase are read from and written to World directly, not config.
        /// </summary>
        public int LunarCycle
        {
            get { return World.GetLunarCycle(); }
            set { World.SetLunarCycle(value); }
        }

        public int LunarPhase
        {
            get { return World.GetLunarPhase(); }
            set { World.SetLunarPhase(value); }
        }
        #endregion

        #endregion
        //
        #endregion // Gameplay Options

        private static string LocalizeString(string name, params object[] parameters)
        {
            // Every options caption goes through the Options prefix; the parameters fill
            // placeholders in the localized text.
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
    }
}
