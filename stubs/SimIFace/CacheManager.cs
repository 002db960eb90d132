// Stand-in for the engine's CacheManager: the cache of parsed tuning data by name, and the byte form of world-builder data. Both live in memory for the session: the bytes are a handle to the object they were made from.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public static class CacheManager
    {
        private static readonly Dictionary<string, object> sTuning = new Dictionary<string, object>();
        private static readonly Dictionary<ulong, object> sSerialized = new Dictionary<ulong, object>();
        private static ulong sNextHandle = 1uL;

        public static bool IsCachingEnabled = true;

        public static object PersistGroup
        {
            get { return LoadSaveManager.GetObjectGroup(new ObjectGuid(ulong.MaxValue - 1uL)); }
        }

        public static void SaveTuningData(string key, object data)
        {
            sTuning[key] = data;
        }

        public static object LoadTuningData(string key)
        {
            object data;
            return sTuning.TryGetValue(key, out data) ? data : null;
        }

        public static byte[] Serialize(object data, object context)
        {
            if (data == null)
            {
                return null;
            }
            ulong handle = sNextHandle++;
            sSerialized[handle] = data;
            return BitConverter.GetBytes(handle);
        }

        public static object Deserialize(byte[] bytes)
        {
            object data;
            if (bytes == null || bytes.Length != 8 || !sSerialized.TryGetValue(BitConverter.ToUInt64(bytes, 0), out data))
            {
                return null;
            }
            return data;
        }
    }
}
