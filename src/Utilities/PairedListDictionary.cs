/*
 * A key-to-value map stored as two parallel lists, where the key at each index pairs with the
 * value at the same index. Lookups are linear scans with IndexOf instead of hashing. Every change
 * touches both lists at the same index, which keeps their lengths equal and their entries paired.
 * Add rejects a duplicate key, so each key appears once. Enumeration, CopyTo, Keys and Values all
 * follow insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
    [Persistable]
    public class PairedListDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ICollection<KeyValuePair<TKey, TValue>>, IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable
    {
        /// <summary>
        /// mKeys[i] pairs with mValues[i], so both lists must always have the same length.
        /// </summary>
        private List<TKey> mKeys;

        private List<TValue> mValues;

        public int Count
        {
            get
            {
                // The count is read from the key list alone, which relies on both lists being the
                // same length.
                return mKeys.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                // AsReadOnly wraps the live list, so later changes to the dictionary show through
                // this view, but callers cannot change the list through it.
                return mKeys.AsReadOnly();
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                return mValues.AsReadOnly();
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                // The key is found by a linear search using its default equality, and a missing
                // key throws instead of returning a default value.
                int num = mKeys.IndexOf(key);
                if (num == -1)
                {
                    throw new KeyNotFoundException();
                }
                return mValues[num];
            }
            set
            {
                int num = mKeys.IndexOf(key);
                if (num == -1)
                {
                    // Add appends to the end of both lists, so the new pair sits at Count - 1, and
                    // the line below then writes the same value into it.
                    Add(key, value);
                    num = Count - 1;
                }
                mValues[num] = value;
            }
        }

        public PairedListDictionary()
            : this(16)
        {
        }

        public PairedListDictionary(int capacity)
        {
            // A negative capacity is rejected before any list is allocated; the parameterless
            // constructor passes 16.
            if (capacity < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            mKeys = new List<TKey>(capacity);
            mValues = new List<TValue>(capacity);
        }

        public PairedListDictionary(IDictionary<TKey, TValue> dictionary)
            : this(dictionary.Count)
        {
            // Each entry goes through Add, so the pairs are stored in the source's enumeration
            // order.
            foreach (KeyValuePair<TKey, TValue> item in dictionary)
            {
                Add(item);
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Add(TKey key, TValue value)
        {
            // Contains is a linear scan, so Add costs time proportional to Count, and a duplicate
            // key throws before either list changes.
            if (mKeys.Contains(key))
            {
                throw new ArgumentException();
            }
            mKeys.Add(key);
            mValues.Add(value);
        }

        public void Clear()
        {
            mKeys.Clear();
            mValues.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            int num = mKeys.IndexOf(item.Key);
            if (num != -1)
            {
                // A matching key is not enough: the stored value must also equal the given value
                // under TValue's default comparer.
                if (EqualityComparer<TValue>.Default.Equals(mValues[num], item.Value))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool ContainsKey(TKey key)
        {
            return mKeys.Contains(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException();
            }
            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            // For example, an array of length 5 with arrayIndex 3 holds 2 entries but not 3. An
            // arrayIndex equal to the array's length throws even when Count is 0.
            if (arrayIndex >= array.Length || array.Length - arrayIndex < Count)
            {
                throw new ArgumentException();
            }
            int num = arrayIndex;
            for (int i = 0; i < Count; i++)
            {
                array[num] = new KeyValuePair<TKey, TValue>(mKeys[i], mValues[i]);
                num++;
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Entries are read by index on each step with no change tracking, so a removal during
            // iteration shifts the later entries down.
            for (int i = 0; i < Count; i++)
            {
                yield return new KeyValuePair<TKey, TValue>(mKeys[i], mValues[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Remove(TKey key)
        {
            int num = mKeys.IndexOf(key);
            if (num != -1)
            {
                // Both lists are removed from at the same index to keep the pairs aligned, and
                // every later entry moves down by one.
                mKeys.RemoveAt(num);
                mValues.RemoveAt(num);
                return true;
            }
            return false;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            int num = mKeys.IndexOf(item.Key);
            if (num != -1)
            {
                // When the key exists but its value differs, the method returns false and changes
                // nothing.
                if (EqualityComparer<TValue>.Default.Equals(mValues[num], item.Value))
                {
                    mKeys.RemoveAt(num);
                    mValues.RemoveAt(num);
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            int num = mKeys.IndexOf(key);
            if (num != -1)
            {
                value = mValues[num];
                return true;
            }
            // A missing key sets value to default(TValue).
            value = default(TValue);
            return false;
        }
    }
}
