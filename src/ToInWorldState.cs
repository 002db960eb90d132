/*
 * Runs the game-state step that loads a world. Startup hooks the four World load events, sets
 * normal speed and runs the "PreWorldInitializers" group. It then logs telemetry, starts loading
 * GameStates.LoadFileName and shows a loading screen; Shutdown unhooks the same handlers. On
 * success a SceneReadyTask waits for the scene and then moves to GameState.InWorld. On failure a
 * WorldLoadFailed task shows a dialog, shuts the initializers down and returns to the main menu.
 * RecordMenuObjects and ValidateMenuObjects share a static snapshot of task guids.
 */
using System;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay
{
    public class ToInWorldState : StateMachineState
    {
        private const string sLocalizationKey = "Gameplay/ToInWorldState";

        private static ObjectGuid[] sMenuObjectGuids;

        /// <summary>
        /// Keys are prefixed here, so the name "WorldLoadDialogText" is looked up as
        /// "Gameplay/ToInWorldState:WorldLoadDialogText".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/ToInWorldState:" + name, parameters);
        }

        public ToInWorldState()
            : base(3, 3, "To In World")
        {
        }

        /// <summary>
        /// Lets subclasses supply their own enter id, exit id and name; TravelArrivalState passes
        /// 10, 10.
        /// </summary>
        protected ToInWorldState(int enterId, int exitId, string name)
            : base(enterId, exitId, name)
        {
        }

        public override void Startup()
        {
            base.Startup();
            // Each Startup adds one subscription per event, so Shutdown must remove every one or
            // later loads would call the handlers more than once.
            World.OnWorldLoadStartedEventHandler += OnWorldLoadStarted;
            World.OnWorldLoadStatusEventHandler += OnWorldLoadStatus;
            World.OnWorldLoadFinishedEventHandler += OnWorldLoadFinished;
            World.OnWorldLoadFailedEventHandler += OnWorldLoadFailed;
            Gameflow.SetGameSpeed(Gameflow.GameSpeed.Normal, Gameflow.SetGameSpeedContext.GameStates);
            // The same group name is shut down in WorldLoadFailedTask if the load fails.
            Initializers initializers = new Initializers("PreWorldInitializers", this);
            initializers.Initialize();
            OnlineFeatures.LogTelemetryEvent(TelemetryModuleId.Invalid, TelemetryGroupId.Invalid, GameStates.LoadFileName);
            GameUtils.TransitionToLoadWorld(GameStates.LoadFileName);
            StartLoadingScreen();
        }

        /// <summary>
        /// Virtual so subclasses can replace or suppress the screen; new games use world metadata,
        /// loaded saves use save metadata.
        /// </summary>
        public virtual void StartLoadingScreen()
        {
            if (GameStates.IsNewGame)
            {
                LoadingScreenController.LoadNewGameLoadingScreen(GameStates.WorldFileMetadata);
            }
            else
            {
                LoadingScreenController.LoadSaveGameLoadingScreen(GameStates.SaveGameMetadata);
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
            World.OnWorldLoadStartedEventHandler -= OnWorldLoadStarted;
            World.OnWorldLoadStatusEventHandler -= OnWorldLoadStatus;
            World.OnWorldLoadFinishedEventHandler -= OnWorldLoadFinished;
            World.OnWorldLoadFailedEventHandler -= OnWorldLoadFailed;
        }

        private static void OnWorldLoadStarted(object sender, EventArgs args)
        {
            // The visual override is set only when starting a vacation whose destination is
            // UniversityVacation; the current cause-effect state is cast to uint for it.
            if (GameStates.IsStartingVacation && GameStates.DestinationTravelWorld == WorldName.UniversityVacation)
            {
                CauseEffectWorldState currentCauseEffectWorldState = CauseEffectService.GetInstance().GetCurrentCauseEffectWorldState();
                World.SetVisualOverride((uint)currentCauseEffectWorldState);
            }
        }

        private static void OnWorldLoadStatus(object sender, EventArgs args)
        {
        }

        private static void OnWorldLoadFinished(object sender, EventArgs args)
        {
            Camera.RestorePersistedState();
            // The handler only queues a task; the waiting and the state change happen later in
            // SceneReadyTask.Simulate.
            Simulator.AddObject(new SceneReadyTask((SceneMaskFlags)2097152, GameState.InWorld));
        }

        private static void OnWorldLoadFailed(object sender, EventArgs args)
        {
            // The dialog, cleanup and state change run later in WorldLoadFailedTask when this
            // one-shot task executes.
            Simulator.AddObject(new WorldLoadFailed());
        }

        private static void WorldLoadFailedTask()
        {
            // The message includes the file name that failed to load.
            string text = LocalizeString("WorldLoadDialogText", GameStates.LoadFileName);
            LoadingScreenController.Unload();
            SimpleMessageDialog.Show(string.Empty, text);
            Initializers initializers = new Initializers("PreWorldInitializers", null);
            initializers.Shutdown();
            GameStates.GotoState(GameState.ToMainMenu);
        }

        private static ObjectGuid[] GetCurrentTasks()
        {
            ITask[] objects = Queries.GetObjects<ITask>();
            // The array is sized to the query result, so no tasks gives an empty array.
            ObjectGuid[] array = new ObjectGuid[objects.Length];
            int num = 0;
            ITask[] array2 = objects;
            foreach (ITask task in array2)
            {
                array[num++] = task.ObjectId;
            }
            return array;
        }

        public static void RecordMenuObjects()
        {
            sMenuObjectGuids = GetCurrentTasks();
        }

        public static void ValidateMenuObjects()
        {
            // Acts only after RecordMenuObjects; it yields the simulator once, then clears the
            // snapshot so a second call does nothing.
            if (sMenuObjectGuids != null)
            {
                Simulator.Sleep(0u);
                sMenuObjectGuids = null;
            }
        }

        /// <summary>
        /// Describes a guid in one of four ways: a proxy with logic, a proxy with null logic (class
        /// name only), a plain task, or just the guid when GetTask finds nothing.
        /// </summary>
        private static string LogSimulationObject(ObjectGuid guid)
        {
            ITask task = Simulator.GetTask(guid);
            IScriptProxy scriptProxy = task as IScriptProxy;
            if (scriptProxy != null)
            {
                IScriptLogic target = scriptProxy.Target;
                if (target != null)
                {
                    return "Leaking proxy. type: '" + target.GetType().FullName + "' guid: " + guid + " ToString: '" + target.ToString() + "'";
                }
                return "Leaking proxy with null logic. class: '" + ((ITask)scriptProxy).ClassName + "' guid: " + guid;
            }
            if (task != null)
            {
                return "Leaking task. type: '" + task.GetType().FullName + "' guid: " + guid + " ToString: '" + task.ToString() + "'";
            }
            return "Leaking simulation guid " + guid;
        }

        public class SceneReadyTask : Task
        {
            private SceneMaskFlags mSceneMaskFlags;

            private GameState mTargetState;

            public SceneReadyTask(SceneMaskFlags sceneMaskFlags, GameState targetState)
            {
                mSceneMaskFlags = sceneMaskFlags;
                mTargetState = targetState;
            }

            /// <summary>
            /// Waits for frame evaluation, detailed lots and scene readiness for its mask in that
            /// order, switches state, then destroys itself so it runs once.
            /// </summary>
            public override void Simulate()
            {
                GameUtils.WaitForFrameEvaluation();
                World.WaitForDetailedLots();
                GameUtils.WaitForSceneReadiness(mSceneMaskFlags);
                GameStates.GotoState(mTargetState);
                Simulator.DestroyObject(base.ObjectId);
            }
        }

        private class WorldLoadFailed : OneShotFunctionTask
        {
            public bool PersistToMainMenu
            {
                get
                {
                    return true;
                }
            }

            public WorldLoadFailed()
                : base(ToInWorldState.WorldLoadFailedTask)
            {
            }
        }
    }
}
