// Stand-in for the engine's RoutingFootprintLocking: which lock keys hold an object's routing footprint (a locked door,
// an exit kept clear, a footprint in normal use).
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public static class RoutingFootprintLocking
    {
        public enum LockType
        {
            NormalFootprint,
            DOORLOCK,
            Exit
        }

        private static readonly Dictionary<ulong, HashSet<string>> sLocks = new Dictionary<ulong, HashSet<string>>();

        public static void AddLockKey(ObjectGuid id, LockType type, ulong key)
        {
            HashSet<string> locks;
            if (!sLocks.TryGetValue(id.Value, out locks))
            {
                sLocks[id.Value] = locks = new HashSet<string>();
            }
            locks.Add(type + ":" + key);
        }

        public static void RemoveLockKey(ObjectGuid id, LockType type, ulong key)
        {
            HashSet<string> locks;
            if (sLocks.TryGetValue(id.Value, out locks))
            {
                locks.Remove(type + ":" + key);
            }
        }

        public static bool IsLocked(ObjectGuid id, LockType type)
        {
            HashSet<string> locks;
            if (!sLocks.TryGetValue(id.Value, out locks))
            {
                return false;
            }
            foreach (string l in locks)
            {
                if (l.StartsWith(type + ":"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
