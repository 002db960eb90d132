// Stand-in for the engine's Lazy: helpers for collections that exist only while they hold something (allocated on the first add, released when emptied; a null collection reads as empty).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Sims3.SimIFace
{
    public static class Lazy
    {
        public static void Allocate<T>(ref T collection) where T : class, new()
        {
            if (collection == null)
            {
                collection = new T();
            }
        }

        public static void Deallocate<TList, T>(ref TList list) where TList : class, ICollection<T>
        {
            if (list != null)
            {
                list.Clear();
                list = null;
            }
        }

        public static int Count<T>(ICollection<T> collection)
        {
            return collection == null ? 0 : collection.Count;
        }

        public static void Add<TList, T>(ref TList list, T item) where TList : class, ICollection<T>, new()
        {
            if (list == null)
            {
                list = new TList();
            }
            list.Add(item);
        }

        public static bool Contains<TList, T>(TList list, T item) where TList : class, ICollection<T>
        {
            return list != null && list.Contains(item);
        }

        public static bool Remove<TList, T>(ref TList list, T item) where TList : class, ICollection<T>
        {
            if (list == null || !list.Remove(item))
            {
                return false;
            }
            if (list.Count == 0)
            {
                list = null;
            }
            return true;
        }

        public static bool TryGetValue<TDict, TKey, TValue>(TDict dictionary, TKey key, out TValue value) where TDict : class, IDictionary<TKey, TValue>
        {
            if (dictionary == null)
            {
                value = default(TValue);
                return false;
            }
            return dictionary.TryGetValue(key, out value);
        }

        public static void Set<TDict, TKey, TValue>(ref TDict dictionary, TKey key, TValue value) where TDict : class, IDictionary<TKey, TValue>, new()
        {
            if (dictionary == null)
            {
                dictionary = new TDict();
            }
            dictionary[key] = value;
        }

        public static bool RemoveKey<TDict, TKey, TValue>(ref TDict dictionary, TKey key) where TDict : class, IDictionary<TKey, TValue>
        {
            if (dictionary == null || !dictionary.Remove(key))
            {
                return false;
            }
            if (dictionary.Count == 0)
            {
                dictionary = null;
            }
            return true;
        }

        public static bool RemoveKey<TDict, TKey>(ref TDict dictionary, TKey key) where TDict : class, IEnumerable
        {
            if (dictionary == null)
            {
                return false;
            }
            int count;
            IDictionary plain = dictionary as IDictionary;
            if (plain != null)
            {
                if (!plain.Contains(key))
                {
                    return false;
                }
                plain.Remove(key);
                count = plain.Count;
            }
            else
            {
                // A generic dictionary whose value type the caller leaves out: reach its Remove(key) and Count by name.
                Type type = dictionary.GetType();
                MethodInfo remove = type.GetMethod("Remove", new Type[] { typeof(TKey) });
                if (remove == null || !(bool)remove.Invoke(dictionary, new object[] { key }))
                {
                    return false;
                }
                count = (int)type.GetProperty("Count").GetValue(dictionary);
            }
            if (count == 0)
            {
                dictionary = null;
            }
            return true;
        }
    }
}
