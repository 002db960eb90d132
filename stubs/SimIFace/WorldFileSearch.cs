// Stand-in for the engine's WorldFileSearch: walks the world files (kind 0) or the save files (kind 1) the host made
// available.
using System.Collections;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public class WorldFileSearch : IEnumerable
    {
        public const uint kWorldFiles = 0u;
        public const uint kSaveFiles = 1u;

        private static readonly Dictionary<uint, List<string>> sFiles = new Dictionary<uint, List<string>>();

        private readonly uint mKind;

        public WorldFileSearch(uint kind)
        {
            mKind = kind;
        }

        public static void AddFile(uint kind, string name)
        {
            List<string> files;
            if (!sFiles.TryGetValue(kind, out files))
            {
                sFiles[kind] = files = new List<string>();
            }
            if (!files.Contains(name))
            {
                files.Add(name);
            }
        }

        public IEnumerator GetEnumerator()
        {
            List<string> files;
            return (sFiles.TryGetValue(mKind, out files) ? new List<string>(files) : new List<string>()).GetEnumerator();
        }
    }
}
