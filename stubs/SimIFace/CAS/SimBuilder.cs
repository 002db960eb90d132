// Stand-in for the engine's SimBuilder: the CAS builder that assembles a sim's look (parts and their presets, facial
// blends, skin tone, body shape, hair colours) and caches it as an outfit resource that SimOutfit reads back. The
// stand-in keeps all of it as data; "building the model" hands out a model handle and draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sims3.SimIFace.CAS
{
    public delegate object PresetEntryFromPresetStringDelegate(string preset);

    public delegate string PresetStringFromPresetEntryDelegate(object presetEntry);

    public enum CASHighlightModes : uint
    {
        None = 0u,
        Part = 1u,
        Region = 2u,
        Selection = 3u
    }

    public class SimBuilder : IDisposable
    {
        public static event PresetEntryFromPresetStringDelegate PresetEntryFromPresetString;
        public static event PresetStringFromPresetEntryDelegate PresetStringFromPresetEntry;

        private static uint sNextHandle = 1u;

        private readonly List<CASPart> mParts = new List<CASPart>();
        private readonly Dictionary<ResourceKey, string> mPresets = new Dictionary<ResourceKey, string>();
        private readonly Dictionary<ResourceKey, object> mPresetEntries = new Dictionary<ResourceKey, object>();
        private readonly Dictionary<ResourceKey, float> mBlends = new Dictionary<ResourceKey, float>();
        private readonly Dictionary<string, ResourceKey> mPatterns = new Dictionary<string, ResourceKey>();
        private readonly HashSet<ResourceKey> mCachedParts = new HashSet<ResourceKey>();
        // The sim model has two secondary normal maps (the gameplay weighs maps 0 and 1).
        private float[] mSecondaryNormalMapWeights = new float[2];
        private readonly uint mHandle = sNextHandle++;
        private uint mModelHandle;
        private ObjectGuid mSceneObject = ObjectGuid.InvalidObjectGuid;

        public CASAgeGenderFlags Age;
        public CASAgeGenderFlags Gender;
        public CASAgeGenderFlags Species = CASAgeGenderFlags.Human;
        public ResourceKey SkinTone = ResourceKey.kInvalidResourceKey;
        public float SkinToneIndex;
        public float MorphFat;
        public float MorphFit;
        public float MorphThin;
        public float MorphSpecial;
        public Vector3 HairBaseColor;
        public Vector3 HairHaloLowColor;
        public Vector3 HairHaloHighColor;
        public float CurlPixelRadius;
        public float NumCurls;
        public ResourceKey FurMap = ResourceKey.kInvalidResourceKey;
        public bool UseCompression;
        public bool WaitForTextures;
        public bool CacheAtlases;
        public uint TextureSize = 1024u;
        public ResourceKey SkinToneRamp = ResourceKey.kInvalidResourceKey;
        public CASHighlightModes HighlightMode;
        public uint HighlightIndex;
        public uint SelectionIndex;
        private bool mDirty;
        private bool mRigDirty;
        private CASAgeGenderFlags mBuiltAgeGenderSpecies;
        private static ulong sCaches;
        private readonly Dictionary<string, Vector3[]> mBoneDeltas = new Dictionary<string, Vector3[]>();
        private readonly Dictionary<string, string> mSavedPresets = new Dictionary<string, string>();

        public uint SimBuilderHandle
        {
            get { return mHandle; }
        }

        public uint ModelHandle
        {
            get { return mModelHandle; }
        }

        public IList<CASPart> Parts
        {
            get { return mParts; }
        }

        public ICollection<ResourceKey> FacialBlends
        {
            get { return new List<ResourceKey>(mBlends.Keys); }
        }

        // Dirty until the next build: something about the look changed; rig-dirty when age, gender or species changed.
        public bool IsDirty()
        {
            return mDirty || IsRigDirty();
        }

        public bool IsRigDirty()
        {
            return mRigDirty || (Age | Gender | Species) != mBuiltAgeGenderSpecies;
        }

        public bool ResetAnimation()
        {
            return true;
        }

        public void ApplyBoneDeltas()
        {
            mDirty = true;
        }

        public uint GetNumBones()
        {
            return (uint)mBoneDeltas.Count;
        }

        public void SetBoneDelta(string bone, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            mBoneDeltas[bone] = new Vector3[] { position, rotation.v, new Vector3(rotation.n, 0f, 0f), scale };
            mDirty = true;
        }

        public string GetBoneDelta(uint index, out Vector3 position, out Quaternion rotation, out Vector3 scale)
        {
            uint i = 0u;
            foreach (KeyValuePair<string, Vector3[]> delta in mBoneDeltas)
            {
                if (i++ == index)
                {
                    position = delta.Value[0];
                    rotation = new Quaternion(delta.Value[1], delta.Value[2].x);
                    scale = delta.Value[3];
                    return delta.Key;
                }
            }
            position = Vector3.Zero;
            rotation = Quaternion.Identity;
            scale = Vector3.Zero;
            return null;
        }

        // Pick data packs a body type and a part region into one id.
        public uint GetPickDataFromBodyTypeAndRegion(int bodyType, int partRegion)
        {
            return ((uint)bodyType << 16) | ((uint)partRegion & 0xFFFFu);
        }

        public void GetBodyTypeAndRegionFromPickData(int pickData, ref int bodyType, ref int partRegion)
        {
            bodyType = (int)((uint)pickData >> 16);
            partRegion = pickData & 0xFFFF;
        }

        public void SavePartPreset(ResourceKey part, string name, string preset)
        {
            mSavedPresets[name] = preset;
        }

        public ResourceKey SaveCompoundBlend(uint region, string name)
        {
            ResourceKey key = new ResourceKey(ResourceUtils.HashString64(name), ResourceUtils.HashString32("ResourceType:CompoundBlend"), 0u);
            List<CompoundBlend.BlendInfo> blends = new List<CompoundBlend.BlendInfo>();
            foreach (KeyValuePair<ResourceKey, float> blend in mBlends)
            {
                blends.Add(new CompoundBlend.BlendInfo(blend.Key, blend.Value));
            }
            CompoundBlend.RegisterComponents(key, blends.ToArray());
            BaseBlend.Register(key, name, region, (uint)(Age | Gender | Species), false);
            return key;
        }

        public static object GetPresetEntryFromPresetString(string preset)
        {
            return PresetEntryFromPresetString != null ? PresetEntryFromPresetString(preset) : null;
        }

        private static string PresetStringOf(object entry)
        {
            return PresetStringFromPresetEntry != null && entry != null ? PresetStringFromPresetEntry(entry) : null;
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool clearBlends)
        {
            mParts.Clear();
            mPresets.Clear();
            mPresetEntries.Clear();
            mPatterns.Clear();
            if (clearBlends)
            {
                mBlends.Clear();
            }
        }

        // A part replaces whatever was worn on its body type.
        public bool AddPart(ResourceKey part)
        {
            return AddPart(new CASPart(part));
        }

        public bool AddPart(CASPart part)
        {
            mDirty = true;
            mParts.RemoveAll(delegate(CASPart p) { return p.BodyType == part.BodyType || p.Key == part.Key; });
            mParts.Add(part);
            return true;
        }

        public bool RemovePart(CASPart part)
        {
            mPresets.Remove(part.Key);
            mPresetEntries.Remove(part.Key);
            return mParts.RemoveAll(delegate(CASPart p) { return p.Key == part.Key; }) > 0;
        }

        public void RemoveParts(params BodyTypes[] bodyTypes)
        {
            foreach (CASPart part in GetWornParts(bodyTypes))
            {
                RemovePart(part);
            }
        }

        public List<CASPart> GetWornParts(params BodyTypes[] bodyTypes)
        {
            List<BodyTypes> wanted = new List<BodyTypes>(bodyTypes);
            return mParts.FindAll(delegate(CASPart p) { return wanted.Contains(p.BodyType); });
        }

        public void SetPartPreset(ResourceKey part, object presetEntry, string preset)
        {
            mPresetEntries[part] = presetEntry;
            mPresets[part] = preset ?? PresetStringOf(presetEntry);
        }

        public string GetDesignPresetString(CASPart part)
        {
            string preset;
            if (mPresets.TryGetValue(part.Key, out preset) && preset != null)
            {
                return preset;
            }
            object entry;
            return mPresetEntries.TryGetValue(part.Key, out entry) ? PresetStringOf(entry) : null;
        }

        public object GetDesignPresetEntry(CASPart part)
        {
            object entry;
            if (mPresetEntries.TryGetValue(part.Key, out entry) && entry != null)
            {
                return entry;
            }
            string preset;
            return mPresets.TryGetValue(part.Key, out preset) ? GetPresetEntryFromPresetString(preset) : null;
        }

        public void SetPartCompositor(CASPart part, CASPartFlags flags, bool isSpecular, string variable, byte[] data)
        {
            mPatterns[part.Key + "/" + variable] = new ResourceKey(ResourceUtils.HashString64(variable), (uint)flags, isSpecular ? 1u : 0u);
        }

        public ResourceKey GetPatternKey(CASPart part, string variable)
        {
            ResourceKey key;
            return mPatterns.TryGetValue(part.Key + "/" + variable, out key) ? key : ResourceKey.kInvalidResourceKey;
        }

        public void SetFacialBlend(ResourceKey blend, float amount)
        {
            if (amount == 0f)
            {
                mBlends.Remove(blend);
            }
            else
            {
                mBlends[blend] = amount;
            }
        }

        public float GetFacialBlend(ResourceKey blend)
        {
            float amount;
            return mBlends.TryGetValue(blend, out amount) ? amount : 0f;
        }

        public Hashtable GetFacialBlends()
        {
            Hashtable blends = new Hashtable();
            foreach (KeyValuePair<ResourceKey, float> blend in mBlends)
            {
                blends[blend.Key] = blend.Value;
            }
            return blends;
        }

        public void ClearBlends()
        {
            mBlends.Clear();
        }

        public void SetSecondaryNormalMapWeights(float[] weights)
        {
            mSecondaryNormalMapWeights = weights != null ? (float[])weights.Clone() : new float[0];
        }

        public void SetSecondaryNormalMapWeight(int index, float weight)
        {
            SetSecondaryNormalMapWeight((uint)index, weight);
        }

        public void SetSecondaryNormalMapWeight(uint index, float weight)
        {
            if (index >= mSecondaryNormalMapWeights.Length)
            {
                Array.Resize(ref mSecondaryNormalMapWeights, (int)index + 1);
            }
            mSecondaryNormalMapWeights[index] = weight;
        }

        public bool CachePart(ResourceKey part)
        {
            return mCachedParts.Add(part) || true;
        }

        public void UncachePart(ResourceKey part)
        {
            mCachedParts.Remove(part);
        }

        public void AttachToSceneObject(ObjectGuid id)
        {
            mSceneObject = id;
        }

        public bool BuildModel(int lod)
        {
            return BuildModel(lod, 1u);
        }

        /// <summary>
        /// Here lod and maxIterations are ignored and no mesh is made, while the engine builds the
        /// sim's model at the level of detail asked for.
        /// </summary>
        public bool BuildModel(int lod, uint maxIterations)
        {
            mModelHandle = sNextHandle++;
            mDirty = false;
            mRigDirty = false;
            mBuiltAgeGenderSpecies = Age | Gender | Species;
            if (mSceneObject.IsValid)
            {
                CASUtils.SetOutfitInGameObject(CacheOutfit("Model_" + mSceneObject.Value), mSceneObject);
            }
            return true;
        }

        private SimOutfit.Data Snapshot(ulong components)
        {
            SimOutfit.Data data = new SimOutfit.Data();
            data.Parts.AddRange(mParts);
            foreach (CASPart part in mParts)
            {
                string preset = GetDesignPresetString(part);
                if (preset != null)
                {
                    data.Presets[part.Key] = preset;
                }
            }
            foreach (KeyValuePair<ResourceKey, float> blend in mBlends)
            {
                data.Blends.Add(new SimOutfit.BlendInfo(blend.Key, blend.Value));
            }
            data.AgeGenderSpecies = Age | Gender | Species;
            data.SkinToneKey = SkinTone;
            data.SkinToneIndex = SkinToneIndex;
            data.SecondaryNormalMapWeights = (float[])mSecondaryNormalMapWeights.Clone();
            data.MorphWeightA = MorphFat;
            data.MorphWeightB = MorphFit;
            data.MorphWeightC = MorphThin;
            data.MorphWeightD = MorphSpecial;
            data.HairBaseColor = HairBaseColor;
            data.HairHaloLowColor = HairHaloLowColor;
            data.HairHaloHighColor = HairHaloHighColor;
            data.CurlPixelRadius = CurlPixelRadius;
            data.NumCurls = NumCurls;
            data.FurMap = FurMap;
            data.Components = components;
            data.References = 1;
            return data;
        }

        // Stores the current look as an outfit resource under a key made from the name: a saved outfit's is the name's, a
        // cached one's the name's with a running count, so each cache is an outfit of its own.
        public ResourceKey CacheOutfit(string name)
        {
            return CacheOutfit(name, ulong.MaxValue, false);
        }

        public ResourceKey CacheOutfit(string name, ulong components, bool preserve)
        {
            ResourceKey key = ResourceKey.CreateOutfitKey(preserve ? name : name + "#" + sCaches++, 0u);
            SimOutfit.Store(key, Snapshot(components));
            return key;
        }

        public ResourceKey SaveOutfit(string name, ulong components)
        {
            return CacheOutfit(name, components, true);
        }

        public void Dispose()
        {
            mParts.Clear();
            mBlends.Clear();
            mModelHandle = 0u;
        }
    }
}
