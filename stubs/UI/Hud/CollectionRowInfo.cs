// Stand-in for the engine UI's collection journal row: one collectible, its rarity, how many were found, and two extra lines.
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public class CollectionRowInfo
    {
        public readonly string Name;
        public readonly string Rarity;
        public readonly int Count;
        public readonly ThumbnailKey Thumbnail;
        public readonly ProductVersion Version;
        public readonly string Extra;
        public readonly string Extra2;

        public CollectionRowInfo(string name, string rarity, int count, ThumbnailKey thumbnail, ProductVersion version, string extra, string extra2)
        {
            Name = name;
            Rarity = rarity;
            Count = count;
            Thumbnail = thumbnail;
            Version = version;
            Extra = extra;
            Extra2 = extra2;
        }
    }
}
