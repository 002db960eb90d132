// Stand-in for the engine's SimOutfit: an outfit resource (the parts a sim wears with their presets, blends, skin tone,
// body shape and colours), read by key from the outfits a SimBuilder cached or, for a product's outfit, from its package.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace.CAS
{
    public class SimOutfit
    {
        [Serializable]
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

        internal sealed class Data
        {
            public readonly List<CASPart> Parts = new List<CASPart>();
            public readonly Dictionary<ResourceKey, string> Presets = new Dictionary<ResourceKey, string>();
            public readonly List<BlendInfo> Blends = new List<BlendInfo>();
            public CASAgeGenderFlags AgeGenderSpecies;
            public ResourceKey SkinToneKey = ResourceKey.kInvalidResourceKey;
            public float SkinToneIndex;
            public float[] SecondaryNormalMapWeights = new float[2];
            public float MorphWeightA;
            public float MorphWeightB;
            public float MorphWeightC;
            public float MorphWeightD;
            public Vector3 HairBaseColor;
            public Vector3 HairHaloLowColor;
            public Vector3 HairHaloHighColor;
            public float CurlPixelRadius;
            public float NumCurls;
            public ResourceKey FurMap = ResourceKey.kInvalidResourceKey;
            public ulong Components = ulong.MaxValue;
            public int References;
        }

        private static readonly Dictionary<ResourceKey, Data> sOutfits = new Dictionary<ResourceKey, Data>();

        private readonly ResourceKey mKey;
        private readonly Data mData;

        public SimOutfit(ResourceKey key)
            : this(key, false)
        {
        }

        public SimOutfit(ResourceKey key, bool asReference)
        {
            mKey = key;
            if (!sOutfits.TryGetValue(key, out mData) && key.TypeId == ResourceKey.kOutfitType)
            {
                // An outfit of a product's package (its group is the product's, or 0 for the base game's, such as the
                // drivers' uniforms): read from the package, which here holds its key and no parts, so it covers no
                // body type and no attribute.
                mData = new Data();
                mData.Components = 0uL;
                // Its name starts with the age and gender it is made for (YmDeath: a young adult male), which it carries.
                string name = ResourceUtils.UnHash(key.InstanceId);
                int age = name.Length > 2 && char.IsUpper(name[2]) && (name[1] == 'm' || name[1] == 'f') ? "BPCTYAE".IndexOf(name[0]) : -1;
                if (age >= 0)
                {
                    mData.AgeGenderSpecies = (CASAgeGenderFlags)(1u << age) | (name[1] == 'm' ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female) | CASAgeGenderFlags.Human;
                }
                Store(key, mData);
            }
        }

        internal static void Store(ResourceKey key, Data data)
        {
            sOutfits[key] = data;
        }

        internal static Data Find(ResourceKey key)
        {
            Data data;
            return sOutfits.TryGetValue(key, out data) ? data : null;
        }

        internal static void AddRef(ResourceKey key)
        {
            Data data = Find(key);
            if (data != null)
            {
                data.References++;
            }
        }

        internal static void Release(ResourceKey key)
        {
            Data data = Find(key);
            if (data != null && --data.References <= 0)
            {
                sOutfits.Remove(key);
            }
        }

        public ResourceKey Key
        {
            get { return mKey; }
        }

        public bool IsValid
        {
            get { return mData != null; }
        }

        public CASPart[] Parts
        {
            get { return mData != null ? mData.Parts.ToArray() : new CASPart[0]; }
        }

        public BlendInfo[] Blends
        {
            get { return mData != null ? mData.Blends.ToArray() : new BlendInfo[0]; }
        }

        public CASAgeGenderFlags AgeGenderSpecies
        {
            get { return mData != null ? mData.AgeGenderSpecies : CASAgeGenderFlags.None; }
        }

        public ResourceKey RigKey
        {
            get { return CASUtils.GetRigKeyForAgeGenderSpecies(AgeGenderSpecies); }
        }

        public ResourceKey SkinToneKey { get { return mData != null ? mData.SkinToneKey : ResourceKey.kInvalidResourceKey; } }
        public float SkinToneIndex { get { return mData != null ? mData.SkinToneIndex : 0f; } }
        public float[] SecondaryNormalMapWeights { get { return mData != null ? (float[])mData.SecondaryNormalMapWeights.Clone() : new float[0]; } }
        public Vector3 HairBaseColor { get { return mData != null ? mData.HairBaseColor : Vector3.Zero; } }
        public Vector3 HairHaloLowColor { get { return mData != null ? mData.HairHaloLowColor : Vector3.Zero; } }
        public Vector3 HairHaloHighColor { get { return mData != null ? mData.HairHaloHighColor : Vector3.Zero; } }
        public float CurlPixelRadius { get { return mData != null ? mData.CurlPixelRadius : 0f; } }
        public float NumCurls { get { return mData != null ? mData.NumCurls : 0f; } }
        public ResourceKey FurMap { get { return mData != null ? mData.FurMap : ResourceKey.kInvalidResourceKey; } }

        public float MorphWeightA
        {
            get { return mData != null ? mData.MorphWeightA : 0f; }
            set { if (mData != null) { mData.MorphWeightA = value; } }
        }

        public float MorphWeightB
        {
            get { return mData != null ? mData.MorphWeightB : 0f; }
            set { if (mData != null) { mData.MorphWeightB = value; } }
        }

        public float MorphWeightC
        {
            get { return mData != null ? mData.MorphWeightC : 0f; }
            set { if (mData != null) { mData.MorphWeightC = value; } }
        }

        public float MorphWeightD
        {
            get { return mData != null ? mData.MorphWeightD : 0f; }
            set { if (mData != null) { mData.MorphWeightD = value; } }
        }

        public string GetPartPreset(ResourceKey part)
        {
            string preset;
            return mData != null && mData.Presets.TryGetValue(part, out preset) ? preset : null;
        }

        public void SetPartPreset(ResourceKey part, string preset)
        {
            if (mData != null)
            {
                mData.Presets[part] = preset;
            }
        }

        // Which body types the outfit covers, one bit per body type; the top bit marks an outfit that covers them all.
        public ulong GetComponents()
        {
            return mData != null ? mData.Components : ulong.MaxValue;
        }

        public ulong GetPartsAsFlags()
        {
            ulong flags = 0uL;
            foreach (CASPart part in Parts)
            {
                if ((int)part.BodyType < 64)
                {
                    flags |= 1uL << (int)part.BodyType;
                }
            }
            return flags;
        }

        public void Uncache()
        {
            Release(mKey);
        }

        public string Dump()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            text.Append("Outfit ").Append(mKey).Append(' ').Append(AgeGenderSpecies).AppendLine();
            foreach (CASPart part in Parts)
            {
                text.Append("  ").Append(part).Append(' ').Append(GetPartPreset(part.Key)).AppendLine();
            }
            return text.ToString();
        }
    }
}
