/*
 * Keeps one static, process-wide map from dream-theme key strings to their non-persisted dream
 * data, filled with AddMapEntry and read back by key.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.TimeTravel
{
    public class DreamThemeMap
    {
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each theme key can be registered only once.
        /// </summary>
        public static void AddMapEntry(string key, INonPersistableDreamData data)
        { sDreamThemeMap.Add(key, data); }

        public static INonPersistableDreamData GetDataFromKey(string key)
        { return sDreamThemeMap[key]; }

        public static bool ContainsKey(string key)
        { return sDreamThemeMap.ContainsKey(key); }

        public static IEnumerable<string> DreamThemeKeys
        { get { return sDreamThemeMap.Keys; } }

        static private Dictionary<string, INonPersistableDreamData> sDreamThemeMap = new Dictionary<string, INonPersistableDreamData>();
    }
}
