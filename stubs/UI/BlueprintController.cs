// Stand-in for the engine UI's blueprint mode panel: loaded for a lot, in build or buy flavour, previewing a blueprint or not.
namespace Sims3.UI
{
    public static class BlueprintController
    {
        public static ulong LotId { get; private set; }
        public static bool IsLoaded { get; private set; }
        public static bool IsShowing { get; private set; }
        public static bool IsBuyMode { get; private set; }
        public static bool IsPreviewing { get; set; }

        public static void Load(ulong lotId)
        {
            LotId = lotId;
            IsLoaded = true;
        }

        public static void Unload()
        {
            IsLoaded = false;
            IsShowing = false;
            IsPreviewing = false;
        }

        public static void Show()
        {
            IsShowing = true;
        }

        public static void Hide()
        {
            IsShowing = false;
        }

        public static void SetIsBuyMode(bool isBuyMode)
        {
            IsBuyMode = isBuyMode;
        }
    }
}
