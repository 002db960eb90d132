namespace Sims3.Gameplay.Utilities
{
  using System;
  using System.Collections.Generic;
  using Sims3.SimIFace;
  using Sims3.SimIFace.CustomContent;

	/// <summary>
	/// Keyed store of boxed values. GetItem returns null for a missing key.
	/// </summary>
	public class StacheManager
	{
		protected Dictionary<ulong, ValueType> mValues = new Dictionary<ulong, ValueType>();

		/// <summary>
		/// Get a list containing the current values stored in the Manager.
		/// Use the Get/Set methods to interact with the manager
		/// </summary>
		public ICollection<ValueType> List
		{
			get
			{
        return mValues.Values;
			}
		}

		public int Count
		{
			get
			{
        return mValues.Count;
			}
		}

		public StacheManager() { }

		public void SetItem(ulong guid, ValueType value)
		{
			if (HasItem(guid))
			{
				mValues[guid] = value;
			}
			else
			{
				mValues.Add(guid, value);
			}
		}

		public bool HasItem(ulong guid)
		{
			return mValues.ContainsKey(guid);
		}

		public ValueType GetItem(ulong guid)
		{
			ValueType value;
			if (mValues.TryGetValue(guid, out value))
			{
				return value;
			}

			return null;
		}

		public void RemoveItem(ulong guid)
		{
			ValueType value;
			if (mValues.TryGetValue(guid, out value))
			{
				mValues.Remove(guid);
			}
		}

		public void RemoveAllItems()
		{
      // The enumerator is restarted after each removal because removing from the dictionary
      // invalidates it.
      Dictionary<ulong, ValueType>.Enumerator elements = mValues.GetEnumerator();
			while (elements.MoveNext())
			{
				RemoveItem(elements.Current.Key);
        elements = mValues.GetEnumerator();
			}

			mValues = new Dictionary<ulong, ValueType>();
		}

		/// <summary>
		/// Generate an element key based on a type and a postfix.  Can be
		/// used when creating a new value to add to the manager.
		/// </summary>
		/// <typeparam name="T">Type for which to create the key</typeparam>
		/// <param name="postfix">
		/// Postfix to add to the GUID.  If null, no postfix is added.
		/// </param>
		/// <returns>64-bit element key</returns>
		public static ulong CreateKey<T>(string postfix)
		{
			// The key comes from the type name of default(T). For a reference or nullable type that default is
			// null, so GetType throws.
			T dummy;
			dummy = default(T);
			
			string key = dummy.GetType().ToString();
			
			// A null postfix leaves the key as the type's name alone.
			if (postfix != null)
				key += postfix;

			return Hash64(key);
		}

		private static ulong Hash64(string key)
		{
			return ResourceUtils.HashString64(key);
		}
	}
}
