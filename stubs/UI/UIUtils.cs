// Stand-in for the engine UI's helpers: model keys from names, money text, modal-dialog checks, sorting by text.
using System.Collections.Generic;
using System.Globalization;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public static class UIUtils
    {
        public delegate string GetStringDelegate<T>(T item);

        public static readonly uint kModelType = ResourceUtils.HashString32("ResourceType:Model");

        private static bool sVideoRecording;

        public static bool VideoRecording
        {
            get { return sVideoRecording; }
        }

        public static ResourceKey GetModelResourceKey(string name)
        {
            return GetModelResourceKey(name, ProductVersion.BaseGame);
        }

        public static ResourceKey GetModelResourceKey(string name, ProductVersion version)
        {
            return new ResourceKey(ResourceUtils.HashString64(name), kModelType, ResourceUtils.ProductVersionToGroupId(version));
        }

        public static UIImage GetUIImageFromThumbnailKey(ThumbnailKey key)
        {
            return UIManager.GetThumbnailImage(key);
        }

        public static string FormatMoney(int amount)
        {
            return "§" + amount.ToString("N0", CultureInfo.InvariantCulture);
        }

        public static bool IsOkayToStartModalDialog()
        {
            return IsOkayToStartModalDialog(false, false);
        }

        public static bool IsOkayToStartModalDialog(bool ignoreModalWindow)
        {
            return IsOkayToStartModalDialog(ignoreModalWindow, false);
        }

        public static bool IsOkayToStartModalDialog(bool ignoreModalWindow, bool ignoreVideoRecording)
        {
            if (!ModalDialog.EnableModalDialogs)
            {
                return false;
            }
            if (!ignoreModalWindow && UIManager.IsModal())
            {
                return false;
            }
            return ignoreVideoRecording || !sVideoRecording;
        }

        public static void SortListAlphabetically<T>(ref List<T> list, GetStringDelegate<T> getString)
        {
            list.Sort(delegate (T a, T b) { return string.Compare(getString(a), getString(b), System.StringComparison.CurrentCulture); });
        }

        public static readonly HashSet<ResourceKeyContentCategory> CustomFilteredCategories = new HashSet<ResourceKeyContentCategory>();
        public static readonly HashSet<ResourceKeyContentCategory> InstalledCategories = new HashSet<ResourceKeyContentCategory>();

        public static bool IsCustomFiltered(ResourceKeyContentCategory category)
        {
            return CustomFilteredCategories.Contains(category);
        }

        public static bool IsInstalledContent(ResourceKeyContentCategory category)
        {
            return InstalledCategories.Contains(category);
        }

        /// <summary>
        /// Only sets the flag that IsOkayToStartModalDialog checks; no video is recorded, unlike
        /// the game.
        /// </summary>
        public static void StartVideoRecorder()
        {
            sVideoRecording = true;
        }

        public static void StopVideoRecorder()
        {
            sVideoRecording = false;
        }
    }
}
