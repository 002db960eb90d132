// Stand-in for the engine UI's loading screen: which loading screen is up (new game, saved game, travel), its interactive
// findables and the points the player earned finding them during the last load.
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.GameEntry;

namespace Sims3.UI
{
    public class FindableObject
    {
        public ulong[] mButtonIds;
        public string mLocalizedFindText;
        public int mPointValue;
    }

    public class InteractiveLoadingData
    {
        public string mLayoutName;
        public ProductVersion mProductVersion;
        public string mStoreWorldName;
        public List<FindableObject> mFindables;
    }

    public class LoadingScreenController
    {
        public enum ScreenKind
        {
            NewGame,
            SaveGame,
            Travelling
        }

        public static List<InteractiveLoadingData> sInteractiveLoadScreens;

        private static LoadingScreenController sInstance;
        private static int sPointsEarnedDuringLastLoad;

        private readonly ScreenKind mKind;
        private readonly string mWorldFile;
        private readonly string mDestinationName;
        private readonly WorldName mDestinationWorld;
        private readonly bool mReturningHome;
        private bool mShuttingDown;

        private LoadingScreenController(ScreenKind kind, string worldFile, string destinationName, WorldName destinationWorld, bool returningHome)
        {
            mKind = kind;
            mWorldFile = worldFile;
            mDestinationName = destinationName;
            mDestinationWorld = destinationWorld;
            mReturningHome = returningHome;
        }

        public static LoadingScreenController Instance
        {
            get { return sInstance; }
        }

        public ScreenKind Kind
        {
            get { return mKind; }
        }

        public string WorldFile
        {
            get { return mWorldFile; }
        }

        public string DestinationName
        {
            get { return mDestinationName; }
        }

        public WorldName DestinationWorld
        {
            get { return mDestinationWorld; }
        }

        public bool ReturningHome
        {
            get { return mReturningHome; }
        }

        private static void Load(LoadingScreenController controller)
        {
            if (sInstance != null)
            {
                sInstance.mShuttingDown = true;
            }
            sInstance = controller;
        }

        /// <summary>
        /// No loading screen appears in this stub, unlike the game, which loads and shows a loading
        /// screen layout. Each Load call here only records the kind and destination and marks any
        /// earlier controller as shutting down.
        /// </summary>
        public static void LoadNewGameLoadingScreen(WorldFileMetadata world)
        {
            Load(new LoadingScreenController(ScreenKind.NewGame, world == null ? null : world.mWorldFile, null, WorldName.Undefined, false));
        }

        public static void LoadSaveGameLoadingScreen(SaveGameMetadata save)
        {
            Load(new LoadingScreenController(ScreenKind.SaveGame, save == null ? null : save.mWorldFile, null, WorldName.Undefined, false));
        }

        public static void LoadTravellingLoadingScreen(string destinationName, WorldName destinationWorld, bool returningHome, bool firstTimeToFutureWorld)
        {
            Load(new LoadingScreenController(ScreenKind.Travelling, null, destinationName, destinationWorld, returningHome));
        }

        public static void Unload()
        {
            if (sInstance != null)
            {
                sInstance.mShuttingDown = true;
                sInstance = null;
            }
        }

        public static bool IsLayoutLoaded()
        {
            return sInstance != null;
        }

        public static bool IsActiveAndNotShuttingDown()
        {
            return sInstance != null && !sInstance.mShuttingDown;
        }

        public static void FindObject(FindableObject findable)
        {
            if (sInstance != null && findable != null)
            {
                sPointsEarnedDuringLastLoad += findable.mPointValue;
            }
        }

        public static int GetPointsEarnedDuringLastLoad()
        {
            return sPointsEarnedDuringLastLoad;
        }

        public static void ClearPointsEarned()
        {
            sPointsEarnedDuringLastLoad = 0;
        }
    }
}
