/*
 * Runs top-level gameplay flow. The constructor makes this object the engine's game-flow
 * singleton, starts the state machines and game states, and hooks simulator, world, load, online
 * and social callbacks. Simulate then calls SimulateTick on every simulator tick until a reset.
 * Game speed lives in static fields: requests go through the context-checked public SetGameSpeed
 * and then the protected overload, which turns a GameSpeed into a time scale and speed level,
 * persists it and raises GameSpeedChanged. Saving is refused by IsSaveDisabled for world, travel
 * and social-worker conditions, or while an interaction registered through DisableSave is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Tasks;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.UI.Hud;
using Sims3.UI.Controller;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Visa;
using Sims3.Metadata;
using Responder = Sims3.Gameplay.UI.Responder;
namespace Sims3.Gameplay
{
    public class Gameflow : SimIFace.Gameflow
    {
        private const string sLocalizationKey = "Gameplay/Gameflow";
        /// <summary>
        /// Pause stepping keeps the game unpaused for this many ticks before pausing again.
        /// </summary>
        private const int FRAMES_TO_SKIP = 8;
        private const float kBaseGameRate = 1f;
        private static Gameflow sGameflowSingleton;
        private static GameStates sGameStates;
        private static uint sGameflowTriggerHook;
        /// <summary>
        /// Starting at FRAMES_TO_SKIP+1 marks pause stepping as idle, so the next step begins by
        /// unpausing.
        /// </summary>
        private static int sFramesSkipped = FRAMES_TO_SKIP+1;
        /// <summary>
        /// Set through PauseStep and cleared by SimulateTick once one step of FRAMES_TO_SKIP ticks
        /// has run.
        /// </summary>
        private static bool sPauseStep;
        public static bool sGameLoadedFromWorldFile = false;
        public static bool sShowObjectReplacedWarning = false;
        public static string sFailedClassName;
        /// <summary>
        /// When true, GetTimeRateForGameSpeed scales every rate by kSlowMotionMultiplier; it is
        /// read only when a speed is applied.
        /// </summary>
        public static bool SlowMotion;
        /// <summary>
        /// Mirrors mGameSpeed after each unlocked speed change, so a temporary locked speed is
        /// never stored here.
        /// </summary>
        [PersistableStatic]
        public static GameSpeed sPersistedGameSpeed = GameSpeed.Normal;
        [Tunable]
        private static float kNormalTimeRate = 1f;
        /// <summary>
        /// Relative to kNormalTimeRate, so Double runs at three times and Triple at ten times
        /// normal rate by default.
        /// </summary>
        [Tunable]
        private static float kDoubleTimeRate = 1 * 3f;
        [Tunable]
        private static float kTripleTimeRate = 1 * 10f;
        /// <summary>
        /// Skip runs at twenty times normal rate and lasts only while the skipped interaction, or a
        /// follower in its group, is being removed and replaced.
        /// </summary>
        [Tunable]
        private static float kSkipTimeRate = 1 * 20f;
        [Tunable]
        private static float kSlowMotionMultiplier = 0.25f;
        /// <summary>
        /// The speed most recently applied; Skip falls back to Normal when no head interaction
        /// exists.
        /// </summary>
        private static GameSpeed mGameSpeed = GameSpeed.Normal;
        /// <summary>
        /// The active Sim's head interaction at the moment Skip was chosen;
        /// NotifyOfInteractionRemoval watches for its removal.
        /// </summary>
        private static InteractionInstance mInteractionInstanceToSkip = null;
        /// <summary>
        /// Speed saved by LockGameSpeed and restored by UnlockGameSpeed.
        /// </summary>
        private static GameSpeed mGameSpeedSaved = GameSpeed.Normal;
        /// <summary>
        /// Last running speed before a pause, used when a second Paused request resumes the game.
        /// </summary>
        private static GameSpeed mGameSpeedNonPaused = GameSpeed.Normal;
        /// <summary>
        /// While true, non-GameStates requests to the public SetGameSpeed are ignored.
        /// </summary>
        private static bool mGameSpeedLocked = false;
        private static ClockSpeedModel mClockSpeedModel = new ClockSpeedModel();
        /// <summary>
        /// Interactions that block saving; the list may hold one interaction more than once. It is
        /// created on the first DisableSave and set back to null once empty.
        /// </summary>
        private List<InteractionInstance> mSaveGameLocks;
        /// <summary>
        /// One message key per interaction; a repeated DisableSave for the same interaction
        /// overwrites its key.
        /// </summary>
        private Dictionary<InteractionInstance, string> mSaveGameLockTnsKeys;

        /// <summary>
        /// Builds the full key by prefixing the name with the Gameplay/Gameflow table.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Gameflow:" + name, parameters);
        }
        /// <summary>
        /// Write-only; setting it to true makes SimulateTick run one pause step.
        /// </summary>
        public static bool PauseStep
        {
            set
            {
                sPauseStep = value;
            }
        }
        /// <summary>
        /// Reports false when no Gameflow has been constructed yet; the message key from
        /// IsSaveDisabled is discarded.
        /// </summary>
        public static bool SaveIsDisabled
        {
            get
            {
                string tnsKey;
                return sGameflowSingleton != null && sGameflowSingleton.IsSaveDisabled(out tnsKey);
            }
        }

        public static Gameflow Singleton
        {
            get
            {
                return sGameflowSingleton;
            }
        }
        /// <summary>
        /// Codes compared with the trigger code of main-window trigger events in OnTriggerDown.
        /// </summary>
        private enum GameflowTriggerEventCode : uint
        {
            SimDebugWindow = 0x04ECBE51,
            QuitApplication = 0x04EF48CD,
            CommandConsoleDialog = 0xBB8165D3,
            ToggleFullScreen = 0x0F2F0826,
            ToggleDebugShowLayoutNames = 0x081670E0,
        }
        /// <summary>
        /// Registers every engine, world and UI callback that this class and the game states rely
        /// on, in the order shown.
        /// </summary>
        public Gameflow()
        {
            // Both the engine-side singleton and this class's own field point at the new instance,
            // so Singleton and SaveIsDisabled work from here on.
            SimIFace.Gameflow.sSingleton = sGameflowSingleton = this;
            Sims3.SimIFace.Environment.GameplayInitialize();
            RegisterObjectFactories();
            StateMachineManager.Startup();
            sGameStates = new GameStates();
            // The game-state machine is created and sent to Startup before any later callback can
            // request a state transition.
            GameStates.GotoState(GameState.Startup);
            Responder.Initialize();
            // Post-init wiring of the trigger hook and script error window happens in
            // GameflowOnPostInit, after the simulator has initialized.
            Simulator.PostInit += new EventHandler(GameflowOnPostInit);
            World.RegisterAllCallbacks();
            World.OnStartupAppEventHandler += new EventHandler(GameflowOnStartupApp);
            World.OnQuitAppEventHandler += new EventHandler(GameflowOnQuitApp);
            CameraController.RegisterAllCallbacks();
            // Any object whose class cannot be created is routed through
            // CreateObjectFailureCallback.
            Simulator.SetLogicFailureCallback(new LogicFailureCallback(CreateObjectFailureCallback));
            LoadSaveManager.ObjectGroupLoaded += new ObjectGroupLoadedHandler(ObjectGroupLoaded);
            OnlineFeatures.RegisterPromptForCredentialsDelegate(new UiPromptForCredentialsDelegate(LoginDialog.StartShowTask));
            OnlineFeatures.RegisterPromptForShareCredentialsDelegate(new UiPromptForShareCredentialsDelegate(InGameBrowser.StartPromptForShareCredentialsTask));
            OnlineFeatures.RegisterPromptForCredentialsFromScriptDelegate(new UiPromptForCredentialsFromScriptDelegate(LoginDialog.StartFromScript));
            OnlineFeatures.RegisterShowProgressDialogDelegate(new UiShowProgressDialogDelegate(LoginDialog.ShowProgressDialog));
            OnlineFeatures.RegisterCloseProgressDialogDelegate(new UiCloseProgressDialogDelegate(LoginDialog.CloseProgressDialog));
            OnlineFeatures.RegisterAllCallbacksForGame();
            SocialFeatures.Initialize();
            SocialFeatures.RegisterSocialFeaturesCallbacks();
        }
        /// <summary>
        /// Registers class-name substitutions with the Simulator: several nested item components
        /// map to ItemComponent or ItemComponentKeepChildrenParented, and the remaining entries map
        /// one class name to another by full name.
        /// </summary>
        public static void SetLogicReplacements()
        {
            Type ic = typeof(ItemComponent);
            Type icKeepChildrenParented = typeof(ItemComponentKeepChildrenParented);
            Simulator.SetLogicReplacement("Sims3.Gameplay.Objects.CookingObjects.NectarBottle+NectarBottleItemComponent", ic);
            Simulator.SetLogicReplacement("Sims3.Gameplay.Objects.Electronics.GoboLight+GoboItemComponent", ic);
            Simulator.SetLogicReplacement("Sims3.Gameplay.Objects.HobbiesSkills.Easel+EaselItemComponent", icKeepChildrenParented);
            Simulator.SetLogicReplacement("Sims3.Gameplay.Objects.HobbiesSkills.ImageObject+ImageObjectItemComponent", icKeepChildrenParented);
            Simulator.SetLogicReplacement("Sims3.Gameplay.Objects.Miscellaneous.Newspaper+NewspaperItemComponent", ic);
            Simulator.SetLogicReplacement("Sims3.Gameplay.Objects.Toys.CraftedToyBoxToy+CraftedToyBoxToyItemComponent", ic);
            Simulator.SetLogicReplacement("Sims3.Gameplay.Abstracts.RockGemMetalBase+RgmItemComponent", ic);
            Simulator.SetLogicReplacement("Sims3.Gameplay.Objects.Gardening.PlantableNonIngredientItemComponent", ic);
            Simulator.SetLogicReplacement("Sims3.Gameplay.Objects.Gardening.SeedItemComponent", ic);

            // The generic Interaction`2 nested types are mapped to the non-generic nested types on
            // InteractionInstance, passed by full name.
            Simulator.SetLogicReplacement("Sims3.Gameplay.Interactions.Interaction`2+LoopData", typeof(InteractionInstance.LoopData).FullName);
            Simulator.SetLogicReplacement("Sims3.Gameplay.Interactions.Interaction`2+InsideLoopFunction", typeof(InteractionInstance.InsideLoopFunction).FullName);
            Simulator.SetLogicReplacement("Sims3.Gameplay.Objects.Environment.JunkPile", "Sims3.Gameplay.Objects.Environment.JunkPileSmall");
            Simulator.SetLogicReplacement("Sims3.Gameplay.Objects.ShelvesStorage.Wardrobe", "Sims3.Gameplay.Objects.ShelvesStorage.WardrobeClassic");
        }

        /// <summary>
        /// Records the class that failed in the public sFailedClassName and asks the Simulator to
        /// build a FailureObject in its place.
        /// </summary>
        private static void CreateObjectFailureCallback(string failedclassname, out string newclassname)
        {
            sFailedClassName = failedclassname;
            newclassname = ("Sims3.Gameplay.Core.FailureObject");
        }
        /// <summary>
        /// Re-adds each loaded script logic object to the Simulator, reusing its stored object id
        /// when it has one.
        /// </summary>
        private static void ObjectGroupLoaded(IScriptObjectGroup scriptObjectGroup)
        {
            // An empty group has nothing to register.
            if (scriptObjectGroup.AttachedObjects.Count == 0)
            {
                return;
            }
            object root;
            IScriptLogic scriptLogic;
            ulong scriptObjectIdValue;

            foreach (DictionaryEntry attachedObject in scriptObjectGroup.AttachedObjects)
            {
                root = attachedObject.Key;
                scriptLogic = root as IScriptLogic;
                if (scriptLogic != null)
                {
                    // Entries whose value is not a ulong count as having no stored id.
                    scriptObjectIdValue = 0;
                    if (attachedObject.Value is ulong)
                    {
                        scriptObjectIdValue = (ulong)attachedObject.Value;
                    }
                    // With a stored id, the object is added under that id and the returned id is
                    // kept.
                    if (scriptObjectIdValue != 0)
                    {
                        scriptObjectIdValue = Simulator.AddObjectPostLoad(root, new ObjectGuid(scriptObjectIdValue)).Value;
                    }
                    // Reached when there was no stored id or the add with the stored id gave back
                    // zero; the object is then added with InvalidObjectGuid.
                    if (scriptObjectIdValue == 0)
                    {
                        Simulator.AddObjectPostLoad(root, ObjectGuid.InvalidObjectGuid);
                    }
                }
            }
        }

        private static void RegisterObjectFactories()
        {
        }

        public static event GameSpeedChangedCallback GameSpeedChanged;

        public static GameSpeed CurrentGameSpeed
        {
            get
            {
                return mGameSpeed;
            }
        }
        public static ISimClockSpeedModel SimClockSpeedModel
        {
            get
            {
                return mClockSpeedModel;
            }
        }

        /// <summary>
        /// Filters a speed request by its context, then applies it through the protected overload.
        /// GameStates requests skip every check and the pause toggle.
        /// </summary>
        public static void SetGameSpeed(GameSpeed requestedSpeed, Gameflow.SetGameSpeedContext setGameSpeedContext)
        {
            if (setGameSpeedContext != Gameflow.SetGameSpeedContext.GameStates)
            {
                if (setGameSpeedContext == Gameflow.SetGameSpeedContext.Gameplay)
                {
                    // A "speed" command-line switch blocks only Gameplay-context requests, leaving
                    // User and Automation requests free.
                    if (CommandLine.FindSwitch("speed") != null)
                    {
                        return;
                    }
                }
                // In edit-in-game mode, speed changes are refused unless the "eigpauseoverride"
                // switch is present.
                if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
                {
                    if (CommandLine.FindSwitch("eigpauseoverride") == null)
                    {
                        return;
                    }
                }
                if (mGameSpeedLocked)
                {
                    return;
                }
                // Paused acts as a toggle: for example, pausing from Triple saves Triple, and a
                // second Paused request while paused turns into a Triple request.
                if (requestedSpeed == GameSpeed.Paused)
                {
                    if (CurrentGameSpeed == GameSpeed.Paused)
                    {
                        requestedSpeed = mGameSpeedNonPaused;
                    }
                    else
                    {
                        mGameSpeedNonPaused = CurrentGameSpeed;
                    }
                }
            }
            // Always passes false for the lock flag, so any request that gets this far also clears
            // an existing lock.
            SetGameSpeed(requestedSpeed, false);
        }

        /// <summary>
        /// Applies a speed: computes the time rate, records mGameSpeed, persists it if not locking,
        /// sets the engine time scale and speed level, then raises GameSpeedChanged.
        /// </summary>
        protected static void SetGameSpeed(GameSpeed requestedSpeed, bool lockSpeed)
        {
            float timeRate = 0f;
            mGameSpeedLocked = lockSpeed;
            // Any request for a speed other than Paused reports the UnPaused step to the intro
            // tutorial.
            if (requestedSpeed != GameSpeed.Paused)
            {
                Tutorial.IntroTutorial.StateComplete(Tutorial.TutorialStates.UnPaused);
            }
            switch (requestedSpeed)
            {
                case GameSpeed.Paused:
                case GameSpeed.Normal:
                case GameSpeed.Double:
                case GameSpeed.Triple:
                    timeRate = GetTimeRateForGameSpeed(requestedSpeed);
                    mGameSpeed = requestedSpeed;
                    break;
                // Skip needs something to skip: it stores the active Sim's head interaction, and
                // if the queue is empty it drops to Normal speed.
                case GameSpeed.Skip:
                    if (Sim.ActiveActor != null)
                    {
                        InteractionInstance interaction = Sim.ActiveActor.InteractionQueue.GetHeadInteraction();
                        if (interaction != null)
                        {
                            mInteractionInstanceToSkip = interaction;
                            timeRate = GetTimeRateForGameSpeed(GameSpeed.Skip);
                            mGameSpeed = requestedSpeed;
                        }
                        else
                        {
                            timeRate = GetTimeRateForGameSpeed(GameSpeed.Normal);
                            mGameSpeed = GameSpeed.Normal;
                        }
                    }
                    break;
            }
            // Locked speeds are temporary, so only unlocked changes update the persisted speed.
            if (lockSpeed == false)
            {
                sPersistedGameSpeed = mGameSpeed;
            }
            GameUtils.SetGameTimeScale(timeRate);
            // Speed levels run 0 to 3 from Paused to Triple; Skip shares level 3 with Triple.
            switch (requestedSpeed)
            {
                case GameSpeed.Paused:
                    GameUtils.SetGameTimeSpeedLevel(0);
                    break;
                case GameSpeed.Normal:
                    GameUtils.SetGameTimeSpeedLevel(1);
                    break;
                case GameSpeed.Double:
                    GameUtils.SetGameTimeSpeedLevel(2);
                    break;
                case GameSpeed.Triple:
                case GameSpeed.Skip:
                    GameUtils.SetGameTimeSpeedLevel(3);
                    break;
            }
            // Handlers receive the speed actually applied, which can be Normal when Skip was
            // requested without an interaction.
            if (GameSpeedChanged != null)
            {
                GameSpeedChanged(mGameSpeed, lockSpeed);
            }
        }
        /// <summary>
        /// Returns the tuned rate for a speed, with unknown values treated as Normal. For example,
        /// Double gives 3 * 1 = 3, or 0.75 with SlowMotion at the default 0.25 multiplier.
        /// </summary>
        private static float GetTimeRateForGameSpeed(GameSpeed speed)
        {
            float timeRate = 0f;
            switch (speed)
            {
                case GameSpeed.Paused:
                    timeRate = 0f;
                    break;
                case GameSpeed.Normal:
                    timeRate = kNormalTimeRate * kBaseGameRate;
                    break;
                case GameSpeed.Double:
                    timeRate = kDoubleTimeRate * kBaseGameRate;
                    break;
                case GameSpeed.Triple:
                    timeRate = kTripleTimeRate * kBaseGameRate;
                    break;
                case GameSpeed.Skip:
                    timeRate = kSkipTimeRate * kBaseGameRate;
                    break;
                default:
                    timeRate = kNormalTimeRate * kBaseGameRate;
                    break;
            }
            if (SlowMotion)
            {
                timeRate = timeRate * kSlowMotionMultiplier;
            }
            return timeRate;
        }
        /// <summary>
        /// Reapplies the current speed in the GameStates context so a changed SlowMotion or tuning
        /// takes effect; this bypasses the checks and clears any lock.
        /// </summary>
        public static void RecalculateGameSpeed()
        {
            SetGameSpeed(mGameSpeed, SetGameSpeedContext.GameStates);
        }
        public static bool GameSpeedLocked
        {
            get
            {
                return mGameSpeedLocked;
            }
        }
        /// <summary>
        /// Nested locks are ignored: only the first lock saves the running speed, so the unlock
        /// restores the speed from before that first lock.
        /// </summary>
        public static void LockGameSpeed(GameSpeed speed)
        {
            if (mGameSpeedLocked == false)
            {
                mGameSpeedSaved = mGameSpeed;
                SetGameSpeed(speed, true);
            }
        }
        /// <summary>
        /// Restores the saved speed without the context checks, which also clears the lock and
        /// persists that speed.
        /// </summary>
        public static void UnlockGameSpeed()
        {
            if (mGameSpeedLocked)
            {
                SetGameSpeed(mGameSpeedSaved, false);
            }
        }
        /// <summary>
        /// Clears the lock flag only; the current speed, saved speed and persisted speed stay as
        /// they are.
        /// </summary>
        public static void JustUnlockGameSpeed()
        {
            mGameSpeedLocked = false;
        }
        /// <summary>
        /// Keeps Skip going while the removed interaction is followed in the queue by one from the
        /// same group, and otherwise returns to Normal.
        /// </summary>
        public static void NotifyOfInteractionRemoval(InteractionInstance interactionInstance)
        {
            if (mGameSpeed == GameSpeed.Skip)
            {
                if (interactionInstance == mInteractionInstanceToSkip)
                {
                    InteractionInstance interactionInQueue = interactionInstance.InstanceActor.InteractionQueue.GetNextInteraction();
                    // For example, removing the skipped interaction when the next one shares its
                    // GroupId moves the skip target to that next interaction.
                    if (interactionInQueue != null && interactionInstance.GroupId == interactionInQueue.GroupId)
                    {
                        mInteractionInstanceToSkip = interactionInQueue;
                    }
                    else
                    {
                        // Goes through the Gameplay context, so a "speed" switch or a lock can
                        // block the return to Normal; the skip target is cleared either way.
                        SetGameSpeed(GameSpeed.Normal, SetGameSpeedContext.Gameplay);
                        mInteractionInstanceToSkip = null;
                    }
                }
            }
        }
        /// <summary>
        /// Runs after simulator initialization: hooks main-window triggers, loads the ScriptError
        /// layout, applies command-line switches, and publishes the script error window in
        /// AppDomain data, even when it was not found.
        /// </summary>
        private static void GameflowOnPostInit(object sender, EventArgs args)
        {
            Window win = UIManager.GetMainWindow();
            if (win != null)
            {
                win.TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
                // Adds the script_gameflow hook so this class's trigger codes are delivered to
                // OnTriggerDown.
                sGameflowTriggerHook = win.AddTriggerHook("script_gameflow", TriggerActivationMode.HookOnly, 0);
            }
            ResourceKey key = ResourceKey.CreateUILayoutKey("ScriptError", 0);
            Layout scriptErrorLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.NonGame);
            ScriptErrorWindow scriptErrorWnd = scriptErrorLayout.GetWindowByExportID(1) as ScriptErrorWindow;
            if (scriptErrorWnd != null)
            {
                // The ScriptErrorAction switch value is passed as given, and is null when the
                // switch is absent.
                string ft = CommandLine.FindSwitch("ScriptErrorAction");
                scriptErrorWnd.SetDefaultAction(ft);
            }
            if (CommandLine.FindSwitch("enablespawnerwarnings") != null)
            {
                ObjectSpawner.EnableSpawnerWarnings = true;
            }
            if (CommandLine.FindSwitch("nodialogs") != null)
            {
                ModalDialog.EnableModalDialogs = false;
            }
            // Make scriptErrorWnd availible to sponderproperties, etc. in the scripting layer.
            AppDomain.CurrentDomain.SetData("ScriptErrorWindow", scriptErrorWnd);
        }
        private static void RunCommandConsole()
        {
            CommandConsoleDialog.Show();
        }
        /// <summary>
        /// Handles the main-window trigger codes; codes without a case are left untouched.
        /// </summary>
        private static void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            StateMachine machine;
            switch ((GameflowTriggerEventCode)eventArgs.TriggerCode)
            {
                case GameflowTriggerEventCode.QuitApplication:
                    GameStates.TransitionToGameStateQuit();
                    break;
                case GameflowTriggerEventCode.SimDebugWindow:
                    eventArgs.Handled = true;
                    break;
                case GameflowTriggerEventCode.CommandConsoleDialog:
                    machine = StateMachineManager.FindMachineById(0);
                    // The console opens only while state machine 0 is in state 4 or 2. It is shown
                    // from a one-shot task added to the Simulator rather than inside this handler.
                    if ((machine.CurStateId == 4) || (machine.CurStateId == 2))
                    {
                        Simulator.AddObject(new OneShotFunctionTask(RunCommandConsole));
                    }
                    break;
                case GameflowTriggerEventCode.ToggleFullScreen:
                    machine = StateMachineManager.FindMachineById(0);
                    if ((machine.CurStateId == 4) || (machine.CurStateId == 2))
                    {
                        UIManager.ToggleFullScreen();
                    }
                    break;
            }
        }
        /// <summary>
        /// Starts the quit transition and always returns false.
        /// </summary>
        public static bool ExplorerQuitGame(WindowBase win)
        {
            GameStates.TransitionToGameStateQuit();
            return false;
        }
        protected virtual void GameflowOnStartupApp(object sender, EventArgs args)
        {
            GameStates.TransitionToGameStateStartupApp();
        }
        protected virtual void GameflowOnQuitApp(object sender, EventArgs args)
        {
            GameStates.TransitionToGameStateQuit();
        }
        /// <summary>
        /// Loops SimulateTick forever, yielding to the Simulator between ticks; a ResetException
        /// ends the loop quietly.
        /// </summary>
        public sealed override void Simulate()
        {
            try
            {
                while (true)
                {
                    SimulateTick();
                    Simulator.Sleep(0U);
                }
            }
            catch (ResetException)
            {
                // This is ok since we reset simulate task.
            }
        }
        /// <summary>
        /// Steps a paused game by unpausing, counting ticks, and pausing again. Trace: with the
        /// counter at 9, the first tick unpauses and leaves it at 1; ticks raise it to 8; the next
        /// tick pauses, clears sPauseStep and leaves it at 9, ready for the next step.
        /// </summary>
        public virtual void SimulateTick()
        {
            if (sPauseStep == true)
            {
                if (sFramesSkipped == (FRAMES_TO_SKIP+1))
                {
                    GameUtils.Unpause();
                    sFramesSkipped = 0;
                }
                else if (sFramesSkipped == FRAMES_TO_SKIP)
                {
                    sPauseStep = false;
                    GameUtils.Pause();
                }
                // Incrementing after both branches is what moves the counter from 0 to 1 and from
                // FRAMES_TO_SKIP back to the idle value.
                sFramesSkipped++;
            }
        }
        public override void Stop()
        {
        }

        /// <summary>
        /// Register a lock on saves. This lock blocks saving as long as the block condition holds.
        /// </summary>
        /// <param name="disablingInteraction">The interaction instance controlling this saving.</param>
        /// <param name="tnsKey">The key to retrieve the reason why saving is disabled.</param>
        public void DisableSave(InteractionInstance disablingInteraction, string tnsKey)
        {
            // Storage is created lazily, so both collections are either present together or null
            // together.
            if (mSaveGameLocks == null)
            {
                mSaveGameLocks = new List<InteractionInstance>();
                mSaveGameLockTnsKeys = new Dictionary<InteractionInstance, string>();
            }
            mSaveGameLocks.Add(disablingInteraction);
            // The indexer overwrites rather than throws on a repeated interaction.
            mSaveGameLockTnsKeys[disablingInteraction] = tnsKey;
        }

        /// <summary>
        /// Drops one registration of the interaction; its message key is kept while other
        /// registrations of it remain.
        /// </summary>
        public void EnableSave(InteractionInstance disablingInteraction)
        {
            if (mSaveGameLocks != null)
            {
                mSaveGameLocks.Remove(disablingInteraction);
                // List.Remove takes only the first match, so a twice-disabled interaction still
                // blocks saving after one EnableSave.
                if (!mSaveGameLocks.Contains(disablingInteraction))
                {
                    mSaveGameLockTnsKeys.Remove(disablingInteraction);
                }
                // Both collections return to null when the last lock goes, which IsSaveDisabled
                // and DisableSave rely on.
                if (mSaveGameLocks.Count == 0)
                {
                    mSaveGameLocks = null;
                    mSaveGameLockTnsKeys = null;
                }
            }
        }

        /// <summary>
        /// Checks the reasons in a fixed order and returns the first match with its message key;
        /// tnsKey stays null when saving is allowed.
        /// </summary>
        public override bool IsSaveDisabled(out string tnsKey)
        {
            tnsKey = null;
            if (GameStates.IsEditingOtherTown)
            {
                tnsKey = "Ui/Caption/HUD/DisasterSaveError:EditOtherTown";
                return true;
            }

            if (TravelUtil.PlayerMadeTravelRequest)
            {
                tnsKey = "Ui/Caption/HUD/DisasterSaveError:Traveling";
                return true;
            }
            if (GameStates.WorldMoveRequested)
            {
                tnsKey = "Ui/Caption/HUD/DisasterSaveError:Traveling";
                return true;
            }
            // A social worker situation blocks saving only when its Sim is found on the active
            // Sim's home lot and the situation has SaveDisabled set.
            Actors.Sim simActive = Sim.ActiveActor;
            if (simActive != null)
            {
                Lot lotHome = simActive.LotHome;
                if (lotHome != null)
                {
                    SocialWorkerChildAbuse help = SocialWorkerChildAbuse.Instance;
                    if (help != null)
                    {
                        SocialWorkerChildAbuseSituation situation = ServiceSituation.FindServiceSituationInvolving(help.GetSimActiveOnLot(lotHome)) as SocialWorkerChildAbuseSituation;
                        if (situation != null && situation.SaveDisabled)
                        {
                            tnsKey = "Ui/Caption/HUD/DisasterSaveError:SocialWorker";
                            return true;
                        }
                    }
                }
            }
            // No registered locks means nothing else can block saving.
            if (mSaveGameLocks == null)
            {
                return false;
            }
            // Prunes stale locks while scanning. EnableSave shifts the list and may set it to
            // null, so the index advances only when an entry is kept, and the null check guards
            // the loop.
            int i = 0;
            while (mSaveGameLocks != null && i < mSaveGameLocks.Count)
            {
                InteractionInstance interaction = mSaveGameLocks[i];
                // A lock whose interaction has no actor is removed at once.
                Sim actor = interaction.InstanceActor;
                if (actor == null)
                {
                    // invalid, so re-enable immediately
                    EnableSave(interaction);
                }
                else if (actor.InteractionQueue.IsInteractionRunning(interaction))
                {
                    // Only an interaction that is actually running blocks saving; one still
                    // waiting in the queue is skipped over and kept.
                    tnsKey = mSaveGameLockTnsKeys[interaction];
                    return true;
                }
                else if (!actor.InteractionQueue.HasInteraction(interaction))
                {
                    EnableSave(interaction);
                }
                else
                {
                    // Entries that stay queued but are not running remain registered for later
                    // checks.
                    i++;
                }
            }
            return false;
        }

        /// <summary>
        /// Exposes the static speed state through ISimClockSpeedModel; setting CurrentGameSpeed
        /// goes through the User context, so the pause toggle, edit-in-game and lock checks apply
        /// but the "speed" switch does not.
        /// </summary>
        private class ClockSpeedModel : ISimClockSpeedModel
        {
            public GameSpeed CurrentGameSpeed
            {
                get
                {
                    return Gameflow.CurrentGameSpeed;
                }
                set
                {
                    Gameflow.SetGameSpeed(value, Gameflow.SetGameSpeedContext.User);
                }
            }

            public bool GameSpeedLocked
            {
                get { return Gameflow.GameSpeedLocked; }
            }

            public void LockGameSpeed(GameSpeed speed)
            { Gameflow.LockGameSpeed(speed); }

            public void UnlockGameSpeed()
            { Gameflow.UnlockGameSpeed(); }

            public void JustUnlockGameSpeed() {
                Gameflow.JustUnlockGameSpeed();
            }
        }
        /// <summary>
        /// Where a speed request comes from: GameStates bypasses every check in the public
        /// SetGameSpeed, Gameplay is also subject to the "speed" switch, and User and Automation
        /// get the remaining checks.
        /// </summary>
        public enum SetGameSpeedContext
        {
            GameStates = 0,
            Gameplay,
            User,
            Automation
        }
    }
}
