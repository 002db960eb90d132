using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
    [Persistable]
    public class ListSorted<T> : IEnumerable<T> where T : IComparable<T>
    {
        /// <summary>
        /// Backing list, kept in ascending CompareTo order so Add and Contains can binary-search
        /// it.
        /// </summary>
        private List<T> mList;
        
        /// <summary>
        /// Tracked separately from mList.Count; Remove and RemoveAt bound their loops and checks by
        /// this value, so it must match the list's length.
        /// </summary>
        public int Count;
        
        public T this[int index]
        {
            get
            {
                return mList[index];
            }
        }

        public ListSorted() 
        { 
            mList = new List<T>();
        }

        public void Add(T item)
        {
            if (mList.Count == 0)
            {
                mList.Add(item);
            }
            else
            {
                int index = mList.BinarySearch(item);
                if (index < 0)
                {
                    // On a miss, BinarySearch returns the complement of the insertion point. For
                    // example, with [2,5] and adding 3 it returns ~1 = -2, and ~(-2) = 1 puts 3
                    // between them.
                    index = ~index;
                }
                mList.Insert(index, item);
            }
            Count++;
        }

        public void Remove(T item)
        {
            // A linear scan by Equals rather than CompareTo; only the first match is removed, and
            // nothing happens if none matches.
            for (int i = 0; i < Count; i++)
            {
                if (mList[i].Equals(item))
                {
                    RemoveAt(i);
                    return;
                }
            }
        }

        public void RemoveAt(int index)
        {
            // An out-of-range index is ignored silently.
            if (index >= 0 && index < Count)
            {
                mList.RemoveAt(index);
                Count--;
            }
        }

        public void Clear()
        {
            mList.Clear();
            Count = 0;
        }

        public void ReplaceAt(int index, T item)
        {
            // The list is not re-sorted, so the item must belong at this position or later binary
            // searches may miss.
            mList[index] = item;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return mList.GetEnumerator();
        }

        public bool Contains(T item)
        {
            // Matches by CompareTo, so any item that compares equal counts as contained.
            int index = mList.BinarySearch(item);
            if (index >= 0)
            {
                return true;
            }

            return false;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mList.GetEnumerator();
        }
    }
}
