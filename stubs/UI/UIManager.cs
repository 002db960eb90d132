// Stand-in for the engine UI's window manager: the window tree, the modal stack, images, cursor and content-install events.
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public static class UIManager
    {
        public delegate void NewContentInstalledCallback(string message);
        public delegate void NewHotInstallStoreDataCallback(ResourceKey[] keys);
        public delegate void NewHotInstallStorePlantsDataCallback(ResourceKey[] keys);
        public delegate void NewHotInstallStoreTraitsCallback(ResourceKey[] keys);

        public const float kMouseDragDistanceSquared = 16f;

        private static readonly Window sMainWindow = new Window();
        private static readonly WindowBase sUITopWindow = new Window();
        private static readonly SceneMgrWindow sSceneWindow = new SceneMgrWindow(0u);
        private static readonly List<WindowBase> sModalStack = new List<WindowBase>();
        private static readonly Dictionary<InputContext, WindowBase> sFocus = new Dictionary<InputContext, WindowBase>();
        private static readonly Dictionary<InputContext, WindowBase> sCapture = new Dictionary<InputContext, WindowBase>();
        private static readonly Dictionary<WindowBase, Vector3> sWorldAttachments = new Dictionary<WindowBase, Vector3>();
        private static readonly Dictionary<string, SaveGameInfo> sSaveGames = new Dictionary<string, SaveGameInfo>();

        public static int TaskCount;
        public static uint OverrideCursor;
        public static bool BackgroundDarkened;
        public static bool BackgroundBlack;
        public static bool FullScreen;
        public static Vector2 CursorPosition;

        public static event NewContentInstalledCallback NewContentInstalled;
        public static event NewHotInstallStoreDataCallback NewHotInstallStoreBuffData;
        public static event NewHotInstallStoreTraitsCallback NewHotInstallStoreTraitsData;
        public static event NewHotInstallStoreDataCallback NewHotInstallStoreSkillsData;
        public static event NewHotInstallStorePlantsDataCallback NewHotInstallStorePlantsData;
        public static event NewHotInstallStoreDataCallback NewHotInstallStoreIngredientsData;
        public static event NewHotInstallStoreDataCallback NewHotInstallStoreRecipeMasterListData;
        public static event NewHotInstallStoreDataCallback NewHotInstallStoreDreamAndPromisesData;
        public static event NewHotInstallStoreDataCallback NewHotInstallStoreSetObjectsData;
        public static event NewHotInstallStoreDataCallback NewHotInstallStoreTextBlob;
        public static event NewHotInstallStoreDataCallback NewHotInstallDynamicChallenge;
        public static event NewHotInstallStoreDataCallback NewHotInstallTuningInteractionData;

        private class SaveGameInfo
        {
            public string HouseholdName;
            public string HouseholdBio;
            public string WorldName;
            public ulong HouseholdId;
            public ulong LotId;
            public bool IsTravel;
        }

        private class WorldInfo
        {
            public WorldName WorldName;
            public WorldType WorldType;
            public int LotCount;
            public string Caption;
        }

        private static readonly Dictionary<string, WorldInfo> sWorlds = new Dictionary<string, WorldInfo>();

        static UIManager()
        {
            sMainWindow.AddChild(sSceneWindow);
            sMainWindow.AddChild(sUITopWindow);
        }

        public static Window GetMainWindow()
        {
            return sMainWindow;
        }

        public static WindowBase GetUITopWindow()
        {
            return sUITopWindow;
        }

        public static SceneMgrWindow GetSceneWindow()
        {
            return sSceneWindow;
        }

        public static WindowBase GetModalWindow()
        {
            return sModalStack.Count > 0 ? sModalStack[sModalStack.Count - 1] : null;
        }

        public static bool IsModal()
        {
            return sModalStack.Count > 0;
        }

        public static void PushModal(WindowBase window)
        {
            sModalStack.Add(window);
        }

        public static void PopModal(WindowBase window)
        {
            sModalStack.Remove(window);
        }

        public static WindowBase GetFocus(InputContext context)
        {
            WindowBase window;
            return sFocus.TryGetValue(context, out window) ? window : null;
        }

        public static void SetFocus(InputContext context, WindowBase window)
        {
            sFocus[context] = window;
        }

        public static void SetCaptureTarget(InputContext context, WindowBase window)
        {
            sCapture[context] = window;
        }

        public static void ReleaseCapture(InputContext context, WindowBase window)
        {
            WindowBase current;
            if (sCapture.TryGetValue(context, out current) && current == window)
            {
                sCapture.Remove(context);
            }
        }

        /// <summary>
        /// Gives back the settable CursorPosition field, while the game reads the live mouse
        /// position.
        /// </summary>
        public static Vector2 GetCursorPosition()
        {
            return CursorPosition;
        }

        public static void SetOverrideCursor(uint cursorId)
        {
            OverrideCursor = cursorId;
        }

        /// <summary>
        /// Here and in the two methods below only a flag changes, while the game dims, blackens or
        /// switches the actual screen.
        /// </summary>
        public static void DarkenBackground(bool darken)
        {
            BackgroundDarkened = darken;
        }

        public static void BlackBackground(bool black)
        {
            BackgroundBlack = black;
        }

        public static void ToggleFullScreen()
        {
            FullScreen = !FullScreen;
        }

        public static void CancelAnyDragDrop()
        {
            while (sSceneWindow.DraggedObjectsCount > 0)
            {
                sSceneWindow.ConsumeDraggedObjectsTopObject(false);
            }
        }

        public static UIImage GetThumbnailImage(ThumbnailKey key)
        {
            return new UIImage(key.mDescKey);
        }

        public static UIImage LoadUIImage(ResourceKey key)
        {
            return new UIImage(key);
        }

        /// <summary>
        /// Captures nothing here: the key is hashed from the rectangle and the style and flags are
        /// ignored, unlike the game, which renders the scene into the image.
        /// </summary>
        public static UIImage CaptureSceneAsImage(PaintingStyle style, int x, int y, int width, int height, uint flags)
        {
            return new UIImage(new ResourceKey(ResourceUtils.HashString64("SceneCapture:" + x + "," + y + "," + width + "," + height), ResourceKey.kPNGType, 0u));
        }

        // The stand-in has no layout resources: the host registers, per layout key, the windows a layout makes
        // (by export id, each with the function that makes it from a window handle).
        private static readonly Dictionary<ResourceKey, SortedDictionary<uint, Func<uint, WindowBase>>> sLayoutWindows = new Dictionary<ResourceKey, SortedDictionary<uint, Func<uint, WindowBase>>>();
        private static uint sNextWinHandle = 1;

        public static void RegisterLayoutWindow(ResourceKey layoutKey, uint exportId, Func<uint, WindowBase> create)
        {
            SortedDictionary<uint, Func<uint, WindowBase>> windows;
            if (!sLayoutWindows.TryGetValue(layoutKey, out windows))
            {
                windows = new SortedDictionary<uint, Func<uint, WindowBase>>();
                sLayoutWindows[layoutKey] = windows;
            }
            windows[exportId] = create;
        }

        public static Layout LoadLayout(ResourceKey key)
        {
            Layout layout = new Layout(key);
            SortedDictionary<uint, Func<uint, WindowBase>> windows;
            if (sLayoutWindows.TryGetValue(key, out windows))
            {
                foreach (KeyValuePair<uint, Func<uint, WindowBase>> entry in windows)
                {
                    WindowBase window = entry.Value(sNextWinHandle++);
                    window.ID = entry.Key;
                    layout.Windows[entry.Key] = window;
                    window.Init();
                }
            }
            return layout;
        }

        public static Layout LoadLayoutAndAddToWindow(ResourceKey key, UICategory category)
        {
            Layout layout = LoadLayout(key);
            foreach (WindowBase window in layout.Windows.Values)
            {
                sUITopWindow.AddChild(window);
            }
            return layout;
        }

        /// <summary>
        /// Keeps only the world position; offset, clamping, occlusion and distance scaling are
        /// ignored here, though the game uses them to place the window.
        /// </summary>
        public static void WinAttachToWorldPosition(WindowBase window, Vector3 position, Vector2 offset, bool clampToScreen, bool hideWhenOccluded, bool scaleWithDistance)
        {
            sWorldAttachments[window] = position;
        }

        public static void WinDetachFromWorldPosition(WindowBase window, bool hide, bool destroy)
        {
            sWorldAttachments.Remove(window);
            if (hide)
            {
                window.Visible = false;
            }
        }

        public static void SetSaveGameMetadata(string saveFile, string householdName, string householdBio, string worldName, ulong householdId, ulong lotId, bool isTravel)
        {
            SaveGameInfo info = new SaveGameInfo();
            info.HouseholdName = householdName;
            info.HouseholdBio = householdBio;
            info.WorldName = worldName;
            info.HouseholdId = householdId;
            info.LotId = lotId;
            info.IsTravel = isTravel;
            sSaveGames[saveFile] = info;
        }

        public static bool GetSaveGameMetadata(string saveFile, ref string metadata, ref UIImage householdThumbnail, ref UIImage lotThumbnail)
        {
            SaveGameInfo info;
            if (saveFile == null || !sSaveGames.TryGetValue(saveFile, out info))
            {
                return false;
            }
            metadata = string.Join("|", new string[] { info.WorldName, info.HouseholdName, info.HouseholdBio, string.Empty, string.Empty, "0",
                string.Empty, string.Empty, string.Empty, string.Empty, "0", info.WorldName });
            return true;
        }

        public static void RegisterWorld(string worldFile, WorldName worldName, WorldType worldType, int lotCount, string caption)
        {
            WorldInfo info = new WorldInfo();
            info.WorldName = worldName;
            info.WorldType = worldType;
            info.LotCount = lotCount;
            info.Caption = caption;
            sWorlds[worldFile] = info;
        }

        public static string GetWorldMetadata(string worldFile, ref int lotCount, ref UIImage thumbnail, ref ulong description, ref WorldType worldType, ref WorldName worldName)
        {
            WorldInfo info;
            if (worldFile == null || !sWorlds.TryGetValue(worldFile, out info))
            {
                return null;
            }
            lotCount = info.LotCount;
            worldType = info.WorldType;
            worldName = info.WorldName;
            thumbnail = new UIImage(ResourceKey.CreatePNGKey(worldFile, 0u));
            return info.Caption;
        }

        /// <summary>
        /// Always false here, as if no custom music were installed; the game fills in the song key,
        /// name and artist for a song that exists.
        /// </summary>
        public static bool GetCustomMusicInfo(uint songNumber, ref ResourceKey songKey, ref string songName, ref string artist)
        {
            return false;
        }

        public static void OnNewContentInstalled(string message)
        {
            NewContentInstalled?.Invoke(message);
        }

        public static void OnHotInstall(ResourceKey[] keys)
        {
            NewHotInstallStoreBuffData?.Invoke(keys);
            NewHotInstallStoreTraitsData?.Invoke(keys);
            NewHotInstallStoreSkillsData?.Invoke(keys);
            NewHotInstallStorePlantsData?.Invoke(keys);
            NewHotInstallStoreIngredientsData?.Invoke(keys);
            NewHotInstallStoreRecipeMasterListData?.Invoke(keys);
            NewHotInstallStoreDreamAndPromisesData?.Invoke(keys);
            NewHotInstallStoreSetObjectsData?.Invoke(keys);
            NewHotInstallStoreTextBlob?.Invoke(keys);
            NewHotInstallDynamicChallenge?.Invoke(keys);
            NewHotInstallTuningInteractionData?.Invoke(keys);
        }
    }
}
