// Stand-in for the engine's modular buy-mode object resource: the table of piece keys that one modular object lists.
using System.Collections.Generic;

namespace Sims3.SimIFace.BuildBuy
{
    public class ModularObject
    {
        private static readonly Dictionary<ResourceKey, ResourceKey[]> sKeyTables = new Dictionary<ResourceKey, ResourceKey[]>();
        private readonly ResourceKey mKey;

        public ModularObject(ResourceKey key)
        {
            mKey = key;
        }

        public static void Register(ResourceKey key, ResourceKey[] pieces)
        {
            sKeyTables[key] = pieces;
        }

        public ResourceKey[] GetResourceKeys()
        {
            ResourceKey[] pieces;
            return sKeyTables.TryGetValue(mKey, out pieces) ? pieces : new ResourceKey[0];
        }
    }
}
