// Stand-in for the engine's NameGuidMap: the map from object instance names (or their 64-bit hashes) to the guids of the object definitions. Definitions are known by the hash of their names, so a name's guid is its hash.
namespace Sims3.SimIFace
{
    public static class NameGuidMap
    {
        public static ulong GetGuidByName(string name)
        {
            return string.IsNullOrEmpty(name) ? 0uL : ResourceUtils.HashString64(name);
        }

        public static ulong GetGuidByNameHash(ulong nameHash)
        {
            return nameHash;
        }
    }
}
