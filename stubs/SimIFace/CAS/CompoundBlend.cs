// Stand-in for the engine's CompoundBlend: a preset that sets several facial blends at once for one face region.
using System.Collections.Generic;

namespace Sims3.SimIFace.CAS
{
    public class CompoundBlend : BaseBlend
    {
        public struct BlendInfo
        {
            public ResourceKey key;
            public float amount;

            public BlendInfo(ResourceKey key, float amount)
            {
                this.key = key;
                this.amount = amount;
            }
        }

        private static readonly Dictionary<ResourceKey, BlendInfo[]> sComponents = new Dictionary<ResourceKey, BlendInfo[]>();

        public CompoundBlend(ResourceKey key)
            : base(key)
        {
        }

        public static void RegisterComponents(ResourceKey key, BlendInfo[] components)
        {
            sComponents[key] = components;
        }

        public BlendInfo[] Blends
        {
            get
            {
                BlendInfo[] blends;
                return sComponents.TryGetValue(mKey, out blends) ? (BlendInfo[])blends.Clone() : new BlendInfo[0];
            }
        }

        public uint AgeGender
        {
            get { return mDefinition.AgeGender; }
        }
    }
}
