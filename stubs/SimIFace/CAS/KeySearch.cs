// Stand-in for the engine's KeySearch: walks the keys of all resources of one type that the host handed the simulator.
using System.Collections;
using System.Collections.Generic;

namespace Sims3.SimIFace.CAS
{
    public class KeySearch : IEnumerable<ResourceKey>, IEnumerator<ResourceKey>
    {
        private readonly ResourceKey[] mKeys;
        private int mIndex = -1;

        public KeySearch(uint typeId)
        {
            mKeys = Simulator.FindResourceKeys(typeId);
        }

        public ResourceKey Current
        {
            get { return mIndex >= 0 && mIndex < mKeys.Length ? mKeys[mIndex] : default(ResourceKey); }
        }

        object IEnumerator.Current
        {
            get { return mIndex >= 0 && mIndex < mKeys.Length ? (object)mKeys[mIndex] : null; }
        }

        public bool MoveNext()
        {
            return ++mIndex < mKeys.Length;
        }

        public void Reset()
        {
            mIndex = -1;
        }

        public void Dispose()
        {
        }

        public IEnumerator<ResourceKey> GetEnumerator()
        {
            Reset();
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
