using System.Collections;
using System.Collections.Generic;

namespace Sims3.Gameplay.Utilities
{
    // The alarm queue: values kept in ascending key order (the alarm's tick); equal keys keep the order they were added in.
    public class PriorityQueue : IEnumerable
    {
        private readonly List<long> mKeys = new List<long>();
        private readonly List<object> mValues = new List<object>();

        public int Count
        {
            get { return mValues.Count; }
        }

        public object this[int index]
        {
            get { return mValues[index]; }
        }

        public void Add(long key, object value)
        {
            int index = mKeys.Count;
            while (index > 0 && mKeys[index - 1] > key)
            {
                index--;
            }
            mKeys.Insert(index, key);
            mValues.Insert(index, value);
        }

        public void RemoveAt(int index)
        {
            mKeys.RemoveAt(index);
            mValues.RemoveAt(index);
        }

        public IEnumerator GetEnumerator()
        {
            return mValues.GetEnumerator();
        }
    }
}
