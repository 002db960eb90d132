// Stand-in for the engine's BaseBlend: a CAS morph known by its resource key (the base of facial and compound blends).
// The stand-in has no blend resources, so a blend's name and regions come from what the host registered for its key.
using System.Collections.Generic;

namespace Sims3.SimIFace.CAS
{
    public abstract class BaseBlend
    {
        internal sealed class Definition
        {
            public string Name;
            public uint Regions;
            public uint AgeGender;
            public bool IsBodyBlend;
        }

        private static readonly Dictionary<ResourceKey, Definition> sDefinitions = new Dictionary<ResourceKey, Definition>();

        protected readonly ResourceKey mKey;
        internal readonly Definition mDefinition;

        protected BaseBlend(ResourceKey key)
        {
            mKey = key;
            if (!sDefinitions.TryGetValue(key, out mDefinition))
            {
                mDefinition = new Definition();
                mDefinition.Name = ResourceUtils.UnHash(key.InstanceId);
                mDefinition.AgeGender = uint.MaxValue;
            }
        }

        public static void Register(ResourceKey key, string name, uint regions, uint ageGender, bool isBodyBlend)
        {
            Definition definition = new Definition();
            definition.Name = name;
            definition.Regions = regions;
            definition.AgeGender = ageGender;
            definition.IsBodyBlend = isBodyBlend;
            sDefinitions[key] = definition;
        }

        public string Name
        {
            get { return mDefinition.Name; }
        }

        public uint Region
        {
            get { return mDefinition.Regions; }
        }

        public ResourceKey GetKey()
        {
            return mKey;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
