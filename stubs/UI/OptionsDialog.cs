// Stand-in for the engine UI's options screen: its memories setting, its custom music entries, and whether it is open.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public static class OptionsDialog
    {
        public enum MemoriesMode
        {
            None,
            Limited,
            All
        }

        public struct SongData
        {
            public ResourceKey mSongKey;
            public string mSongName;
            public string mArtist;
        }

        public static bool IsShowing { get; private set; }

        public static void Show()
        {
            IsShowing = ModalDialog.EnableModalDialogs;
        }

        public static void Close()
        {
            IsShowing = false;
        }
    }
}
