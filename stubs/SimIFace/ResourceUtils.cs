// Stand-in for the engine's ResourceUtils: the name hashes (FNV) that resource keys, slots and states are made from,
// and the mapping between product versions and resource group ids.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    /// <summary>
    /// Each hash lowercases its text (null counts as empty), folds in the low byte of every char,
    /// and records the text under its full hash so that UnHash can return it; a hash never recorded
    /// comes back as hex digits.
    /// </summary>
    public static class ResourceUtils
    {
        public enum ThumbnailTypes : uint
        {
            Lot = 0x6C6F7421,
            Household = 0x686F7573,
            Sim = 0x73696D21,
            Object = 0x6F626A21
        }

        public static readonly uint kStoreGroupId = 0x00FFFFFFu;

        private static readonly Dictionary<ulong, string> sNames = new Dictionary<ulong, string>();

        public static uint HashString32(string text)
        {
            uint hash = 2166136261u;
            foreach (char c in Normalize(text))
            {
                hash *= 16777619u;
                hash ^= (byte)c;
            }
            Remember(hash, text);
            return hash;
        }

        public static ulong HashString64(string text)
        {
            ulong hash = 14695981039346656037uL;
            foreach (char c in Normalize(text))
            {
                hash *= 1099511628211uL;
                hash ^= (byte)c;
            }
            Remember(hash, text);
            return hash;
        }

        public static uint HashString24(string text)
        {
            uint hash = HashString32(text);
            return (hash >> 24) ^ (hash & 0xFFFFFFu);
        }

        public static uint XorFoldHashString32(string text)
        {
            ulong hash = HashString64(text);
            return (uint)(hash >> 32) ^ (uint)hash;
        }

        public static string UnHash(ulong hash)
        {
            string name;
            lock (sNames)
            {
                if (sNames.TryGetValue(hash, out name))
                {
                    return name;
                }
            }
            return "0x" + hash.ToString("X8");
        }

        public static uint ProductVersionToGroupId(ProductVersion version)
        {
            if (version == ProductVersion.BaseGame || version == ProductVersion.Undefined)
            {
                return 0u;
            }
            return (uint)version;
        }

        public static ProductVersion GroupIdToProductVersion(uint groupId)
        {
            if (groupId == 0u || !Enum.IsDefined(typeof(ProductVersion), groupId))
            {
                return ProductVersion.BaseGame;
            }
            return (ProductVersion)groupId;
        }

        private static string Normalize(string text)
        {
            return text == null ? string.Empty : text.ToLowerInvariant();
        }

        private static void Remember(ulong hash, string text)
        {
            if (text != null)
            {
                lock (sNames)
                {
                    sNames[hash] = text;
                }
            }
        }
    }
}
