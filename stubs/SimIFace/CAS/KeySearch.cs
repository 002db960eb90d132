// Stand-in for the engine's KeySearch: walks the keys of all resources of one type that the host handed the simulator.
using System.Collections;

namespace Sims3.SimIFace.CAS
{
    public class KeySearch : IEnumerable, IEnumerator
    {
        private readonly ResourceKey[] mKeys;
        private int mIndex = -1;

        public KeySearch(uint typeId)
        {
            mKeys = Simulator.FindResourceKeys(typeId);
        }

        public object Current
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

        public IEnumerator GetEnumerator()
        {
            Reset();
            return this;
        }
    }
}
