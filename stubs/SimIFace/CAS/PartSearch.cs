// Stand-in for the engine's PartSearch: walks every CAS part of the host's catalog.
using System.Collections;
using System.Collections.Generic;

namespace Sims3.SimIFace.CAS
{
    public class PartSearch : IEnumerable, IEnumerator
    {
        private readonly List<CASPart> mParts = new List<CASPart>(CASPart.Catalog);
        private int mIndex = -1;

        public object Current
        {
            get { return mIndex >= 0 && mIndex < mParts.Count ? (object)mParts[mIndex] : null; }
        }

        public bool MoveNext()
        {
            return ++mIndex < mParts.Count;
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
