// Stand-in for the engine's GameUtils: which world is loaded and of what kind, which products are installed (those whose gameplay this build holds), the game clock's pause and speed, and the save-file and scene hooks of the host. Loading a world and leaving it finish on the simulator's next turn, raising World's load events as the engine does.
using System;
using System.Collections.Generic;
using System.IO;

namespace Sims3.SimIFace
{
    // The engine also hands the gameplay its game utilities as an object, under the app-domain data key "GameUtils".
    public interface IGameUtils
    {
        uint GetProductFlags();
    }

    public static class GameUtils
    {
        private sealed class Instance : IGameUtils
        {
            public uint GetProductFlags()
            {
                return GameUtils.GetProductFlags();
            }
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            AppDomain.CurrentDomain.SetData("GameUtils", new Instance());
        }

        public static Dictionary<WorldName, WorldType> WorldNameToType = new Dictionary<WorldName, WorldType>();

        private static WorldName sCurrentWorld = WorldName.Undefined;
        private static string sLoadFileName;
        // The products whose gameplay this build holds: the base game and every expansion and stuff pack.
        private const uint kHeldProducts = (uint)ProductVersion.BaseGame | (uint)ProductVersion.EP1 | (uint)ProductVersion.EP2 | (uint)ProductVersion.EP3
            | (uint)ProductVersion.EP4 | (uint)ProductVersion.EP5 | (uint)ProductVersion.EP6 | (uint)ProductVersion.EP7
            | (uint)ProductVersion.EP8 | (uint)ProductVersion.EP9 | (uint)ProductVersion.EP10 | (uint)ProductVersion.EP11 | (uint)ProductVersion.SP1 | (uint)ProductVersion.SP2
            | (uint)ProductVersion.SP3 | (uint)ProductVersion.SP4 | (uint)ProductVersion.SP5 | (uint)ProductVersion.SP6 | (uint)ProductVersion.SP7
            | (uint)ProductVersion.SP8 | (uint)ProductVersion.SP9;
        /// <summary>
        /// Every product in kHeldProducts counts as installed in this stub, and InitProductFlags
        /// restores that set; the engine instead reports the packs actually installed on the
        /// player's machine.
        /// </summary>
        private static uint sProductFlags = kHeldProducts;
        private static bool sPaused;
        private static int sSpeedLevel = 1;
        private static float sTimeScale = 1f;
        private static bool sSceneDraw = true;
        private static bool sDebugInfo;
        private static bool sLotLODsFrozen;
        private static float sAutonomyRadius;
        private static int sPostProcessStyle;
        private static bool sInWorld;
        private static bool sQuitRequested;
        private static readonly Stack<string> sLoadEvents = new Stack<string>();

        static GameUtils()
        {
            foreach (WorldName name in new WorldName[] { WorldName.France, WorldName.China, WorldName.Egypt, WorldName.ChinaWorld, WorldName.FranceWorld, WorldName.EgyptWorld, WorldName.ShangriLa, WorldName.DesertIslandWorld })
            {
                WorldNameToType[name] = WorldType.Vacation;
            }
            WorldNameToType[WorldName.FutureWorld] = WorldType.Future;
            WorldNameToType[WorldName.Future] = WorldType.Future;
            WorldNameToType[WorldName.University] = WorldType.University;
            WorldNameToType[WorldName.UniversityCity] = WorldType.University;
            WorldNameToType[WorldName.Downtown] = WorldType.Downtown;
            WorldNameToType[WorldName.SunsetValley] = WorldType.Base;
            WorldNameToType[WorldName.AppaloosaPlains] = WorldType.Base;
            WorldNameToType[WorldName.IslandParadise] = WorldType.Base;
            WorldNameToType[WorldName.UserCreated] = WorldType.OtherUserCreatedWorld;
        }

        public static bool IsInstalled(ProductVersion version)
        {
            return version == ProductVersion.Undefined || (sProductFlags & (uint)version) == (uint)version;
        }

        public static bool IsProductRegistered(ProductVersion version)
        {
            return IsInstalled(version);
        }

        public static bool IsSP(ProductVersion version)
        {
            return version >= ProductVersion.SP1 && version <= ProductVersion.SP9;
        }

        public static bool AreAllEPsAndSPsInstalled()
        {
            return (sProductFlags & (kHeldProducts | (uint)ProductVersion.EP8)) == (kHeldProducts | (uint)ProductVersion.EP8);
        }

        public static uint GetProductFlags()
        {
            return sProductFlags;
        }

        public static void InitProductFlags()
        {
            sProductFlags = kHeldProducts;
        }

        public static WorldName GetCurrentWorld()
        {
            return sCurrentWorld;
        }

        public static WorldType GetWorldType(WorldName world)
        {
            WorldType type;
            return WorldNameToType.TryGetValue(world, out type) ? type : WorldType.Base;
        }

        public static WorldType GetCurrentWorldType()
        {
            return GetWorldType(sCurrentWorld);
        }

        public static bool IsWorldInstalled(WorldName world)
        {
            return world == sCurrentWorld || WorldNameToType.ContainsKey(world);
        }

        public static bool IsFutureWorld()
        {
            return GetCurrentWorldType() == WorldType.Future;
        }

        public static bool IsOnVacation()
        {
            return GetCurrentWorldType() == WorldType.Vacation;
        }

        public static bool IsUniversityWorld()
        {
            return GetCurrentWorldType() == WorldType.University;
        }

        public static bool IsDowntownWorld()
        {
            return GetCurrentWorldType() == WorldType.Downtown;
        }

        public static bool IsAnyTravelBasedWorld()
        {
            return IsOnVacation() || IsUniversityWorld() || IsFutureWorld();
        }

        public static bool IsCurrentWorldLivable()
        {
            return sInWorld && !IsAnyTravelBasedWorld();
        }

        public static void Pause()
        {
            sPaused = true;
        }

        public static void Unpause()
        {
            sPaused = false;
        }

        public static bool IsPaused()
        {
            return sPaused;
        }

        public static void SetGameTimeSpeedLevel(int level)
        {
            sSpeedLevel = level;
        }

        public static int GetGameTimeSpeedLevel()
        {
            return sSpeedLevel;
        }

        public static void SetGameTimeScale(float scale)
        {
            sTimeScale = scale;
        }

        public static float GetGameTimeScale()
        {
            return sTimeScale;
        }

        public static string GetGenericString(GenericStringID id)
        {
            switch (id)
            {
                case GenericStringID.BuildInfoCommandLine:
                    return string.Join(" ", System.Environment.GetCommandLineArgs());
                case GenericStringID.BuildInfoTags:
                    return "Engine";
                default:
                    return typeof(GameUtils).Assembly.GetName().Name;
            }
        }

        // Loading the world file names its world: "SunsetValley.world" loads WorldName.SunsetValley; the world files whose
        // names are not their worlds' are listed.
        private static readonly Dictionary<string, WorldName> sWorldFiles = new Dictionary<string, WorldName> { { "Sims University", WorldName.University }, { "Oasis Landing", WorldName.FutureWorld } };

        public static void TransitionToLoadWorld(string fileName)
        {
            sLoadFileName = fileName;
            World.WorldFileName = fileName ?? string.Empty;
            WorldName world;
            string name = Path.GetFileNameWithoutExtension(fileName ?? string.Empty);
            int cut = name.IndexOf('_');
            if (Enum.TryParse(name, true, out world) || (cut > 0 && Enum.TryParse(name.Substring(0, cut), true, out world)) || sWorldFiles.TryGetValue(cut > 0 ? name.Substring(0, cut) : name, out world))
            {
                sCurrentWorld = world;
            }
            sInWorld = true;
            bool saveGame = !string.Equals(Path.GetExtension(fileName ?? string.Empty), ".world", StringComparison.OrdinalIgnoreCase);
            Simulator.AddObject(new OneShotFunction(delegate
            {
                World.RaiseEvent("WorldLoadStarted");
                if (LoadSaveManager.HasSave(fileName))
                {
                    sCurrentWorld = LoadSaveManager.LoadSavedWorld(fileName);
                }
                World.RaiseEvent(saveGame ? "FinishedLoadingSaveGame" : "FinishedLoadingWorldFile");
                World.RaiseEvent("WorldLoadFinished");
            }));
        }

        public static void TransitionToNotInWorld()
        {
            sInWorld = false;
            sCurrentWorld = WorldName.Undefined;
            Simulator.AddObject(new OneShotFunction(delegate
            {
                Simulator.DropWorld();
                World.LeaveWorld();
                LoadSaveManager.LeaveWorld();
                World.RaiseEvent("EnterNotInWorld");
            }));
        }

        public static void TransitionToQuit()
        {
            // This stub only raises a flag, which callers read through QuitRequested, whereas the
            // engine goes on to shut the game down.
            sQuitRequested = true;
        }

        // Whether a world is loaded: what is made meanwhile belongs to it.
        internal static bool WorldLoaded
        {
            get { return sInWorld; }
        }

        public static bool QuitRequested
        {
            get { return sQuitRequested; }
        }

        public static string LoadFileName
        {
            get { return sLoadFileName; }
        }

        public static void StartLauncher()
        {
            sQuitRequested = true;
        }

        public static bool IsValidSavegame(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && (File.Exists(fileName) || LoadSaveManager.HasSave(fileName));
        }

        public static bool IsSaveGameCorruptedByEP1(string fileName)
        {
            return false;
        }

        public static bool DeleteSaveFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return false;
            }
            File.Delete(fileName);
            return true;
        }

        public static void BeginLoadEvent(string name)
        {
            sLoadEvents.Push(name);
        }

        public static void EndLoadEvent()
        {
            if (sLoadEvents.Count > 0)
            {
                sLoadEvents.Pop();
            }
        }

        public static void EnableSceneDraw(bool enable)
        {
            sSceneDraw = enable;
        }

        public static void ToggleDebugInfo(bool show)
        {
            sDebugInfo = show;
        }

        public static void FreezeLotLODs(bool freeze)
        {
            sLotLODsFrozen = freeze;
        }

        public static void UpdateLocalAutonomyRadiusDisplay(float radius)
        {
            sAutonomyRadius = radius;
        }

        public static void SetScreenPostProcessOverrideStyle(int style)
        {
            sPostProcessStyle = style;
        }

        public static void RemoveStartupScreen()
        {
            sSceneDraw = true;
        }

        // The stand-in draws no frames and loads no scene, so frames and scenes are ready at once.
        public static void WaitForFrameEvaluation()
        {
        }

        public static void WaitForSceneReadiness(SceneMaskFlags flags)
        {
        }

        public static void ResetProfilerScopeAverages()
        {
        }
    }
}
