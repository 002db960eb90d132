// Stand-in for the engine's CASPart: one piece a sim can wear (hair, top, shoes, skin detail...), known by its resource key.
// The stand-in has no part resources: a part's body type, ages, genders, species and categories come from the catalog the
// host registers (Register); an unregistered key is a part with none of them.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace.CAS
{
    [Flags]
    public enum CASPartFlags : uint
    {
        None = 0x0u,
        Specular = 0x1u,
        Pattern = 0x2u,
        Color = 0x4u
    }

    [Flags]
    public enum eCASPeltLayerRegionFlags : uint
    {
        None = 0x0u,
        Back = 0x1u,
        Chest = 0x2u,
        Head = 0x4u,
        Legs = 0x8u,
        Tail = 0x10u,
        All = 0x1Fu
    }

    [Serializable]
    public struct CASPart : IEquatable<CASPart>
    {
        public static readonly uint TYPE = ResourceUtils.HashString32("ResourceType:CASPart");

        private static readonly Dictionary<ResourceKey, CASPart> sCatalog = new Dictionary<ResourceKey, CASPart>();

        public ResourceKey Key;
        public BodyTypes BodyType;
        public CASAgeGenderFlags Age;
        public CASAgeGenderFlags Gender;
        public CASAgeGenderFlags Species;
        public uint CategoryFlags;
        public uint DisplayIndex;
        public eCASPeltLayerRegionFlags PeltRegion;
        public ResourceKey ParentKey;
        public ResourceKey NakedKey;
        public string Name;

        public CASPart(ResourceKey key)
        {
            CASPart registered;
            this = sCatalog.TryGetValue(key, out registered) ? registered : default(CASPart);
            Key = key;
        }

        public CASAgeGenderFlags AgeGenderSpecies
        {
            get { return Age | Gender | Species; }
        }

        // The host's catalog of parts: what each key dresses and for whom.
        public static void Register(CASPart part)
        {
            sCatalog[part.Key] = part;
        }

        public static CASPart Define(string name, BodyTypes bodyType, CASAgeGenderFlags ages, CASAgeGenderFlags genders, CASAgeGenderFlags species, OutfitCategories categories)
        {
            CASPart part = new CASPart();
            part.Key = new ResourceKey(ResourceUtils.HashString64(name), TYPE, 0u);
            part.Name = name;
            part.BodyType = bodyType;
            part.Age = ages;
            part.Gender = genders;
            part.Species = species;
            part.CategoryFlags = (uint)categories;
            part.ParentKey = ResourceKey.kInvalidResourceKey;
            Register(part);
            return part;
        }

        public static ICollection<CASPart> Catalog
        {
            get { return sCatalog.Values; }
        }

        public bool Equals(CASPart other)
        {
            return Key == other.Key;
        }

        public override bool Equals(object obj)
        {
            return obj is CASPart && Equals((CASPart)obj);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public override string ToString()
        {
            return (Name ?? Key.ToString()) + " (" + BodyType + ")";
        }
    }
}
