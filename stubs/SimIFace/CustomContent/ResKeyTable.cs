// Stand-in for the engine's ResKeyTable: the table of resource keys in one export; exported data refers to keys by
// their index here.
using System.Collections.Generic;

namespace Sims3.SimIFace.CustomContent
{
    public class ResKeyTable : IEnumerable<ResourceKey>
    {
        private readonly List<ResourceKey> mKeys = new List<ResourceKey>();

        public int Count
        {
            get { return mKeys.Count; }
        }

        public int AddKey(ResourceKey key)
        {
            int index = mKeys.IndexOf(key);
            if (index < 0)
            {
                mKeys.Add(key);
                index = mKeys.Count - 1;
            }
            return index;
        }

        public ResourceKey this[int index]
        {
            get { return index >= 0 && index < mKeys.Count ? mKeys[index] : ResourceKey.kInvalidResourceKey; }
        }

        public IEnumerator<ResourceKey> GetEnumerator()
        {
            return mKeys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
