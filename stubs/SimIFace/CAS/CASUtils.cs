// Stand-in for the engine's CASUtils: CAS queries over the part catalog the host registers (parts for an age, category and
// body type, part presets), the age/species availability flags of an age, the outfit worn by a game object, hair and
// eyebrow colours carried in a part preset, and the CAS camera settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Sims3.SimIFace.CAS
{
    public static class CASUtils
    {
        public delegate void SwapReadyCallback();

        private const string kHairTag = "<!--hair:";
        private const string kEyebrowTag = "<!--eyebrow:";

        private static readonly Dictionary<ResourceKey, string[]> sPartPresets = new Dictionary<ResourceKey, string[]>();
        private static readonly Dictionary<ulong, ResourceKey> sObjectOutfits = new Dictionary<ulong, ResourceKey>();
        private static readonly Dictionary<ResourceKey, float> sSkinTones = new Dictionary<ResourceKey, float>();
        private static readonly HashSet<ResourceKey> sDominantSkinTones = new HashSet<ResourceKey>();
        private static readonly Random sRandom = new Random(0);

        public static bool CASCameraEnabled;
        public static float PieMenuHeadScale = 1f;
        public static Vector3 CameraOffset;

        public static void RegisterPartPresets(ResourceKey part, string[] presets)
        {
            sPartPresets[part] = presets ?? new string[0];
        }

        public static void RegisterSkinTone(ResourceKey skinTone, float defaultIndex, bool dominant)
        {
            sSkinTones[skinTone] = defaultIndex;
            if (dominant)
            {
                sDominantSkinTones.Add(skinTone);
            }
        }

        public static CASAGSAvailabilityFlags CASAGSAvailabilityFlagsFromCASAgeGenderFlags(CASAgeGenderFlags flags)
        {
            CASAgeGenderFlags species = flags & CASAgeGenderFlags.SpeciesMask;
            CASAGSAvailabilityFlags result = CASAGSAvailabilityFlags.None;
            bool young = (flags & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child)) != 0;
            bool adult = (flags & (CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult)) != 0;
            bool elder = (flags & CASAgeGenderFlags.Elder) != 0;
            if (species == CASAgeGenderFlags.Human || species == CASAgeGenderFlags.None)
            {
                return (CASAGSAvailabilityFlags)((uint)flags & (uint)CASAGSAvailabilityFlags.HumanAgeMask);
            }
            if (species == CASAgeGenderFlags.Horse)
            {
                result |= (young ? CASAGSAvailabilityFlags.ChildHorse : 0) | (adult ? CASAGSAvailabilityFlags.AdultHorse : 0) | (elder ? CASAGSAvailabilityFlags.ElderHorse : 0);
            }
            else if (species == CASAgeGenderFlags.Dog)
            {
                result |= (young ? CASAGSAvailabilityFlags.ChildDog : 0) | (adult ? CASAGSAvailabilityFlags.AdultDog : 0) | (elder ? CASAGSAvailabilityFlags.ElderDog : 0);
            }
            else if (species == CASAgeGenderFlags.LittleDog)
            {
                result |= (young ? CASAGSAvailabilityFlags.ChildLittleDog : 0) | (adult ? CASAGSAvailabilityFlags.AdultLittleDog : 0) | (elder ? CASAGSAvailabilityFlags.ElderLittleDog : 0);
            }
            else if (species == CASAgeGenderFlags.Cat)
            {
                result |= (young ? CASAGSAvailabilityFlags.ChildCat : 0) | (adult ? CASAGSAvailabilityFlags.AdultCat : 0) | (elder ? CASAGSAvailabilityFlags.ElderCat : 0);
            }
            else if (species == CASAgeGenderFlags.Deer)
            {
                result |= CASAGSAvailabilityFlags.AdultBunnyOrDeer;
            }
            else if (species == CASAgeGenderFlags.Raccoon)
            {
                result |= CASAGSAvailabilityFlags.AdultRaccoon;
            }
            return result;
        }

        public static ResourceKey GetRigKeyForAgeGenderSpecies(CASAgeGenderFlags flags)
        {
            CASAgeGenderFlags species = flags & CASAgeGenderFlags.SpeciesMask;
            CASAgeGenderFlags age = flags & CASAgeGenderFlags.AgeMask;
            return ResourceKey.CreateRigKey("rig_" + (species == CASAgeGenderFlags.None ? CASAgeGenderFlags.Human : species) + "_" + age, 0u);
        }

        private static bool Suits(CASPart part, uint ageGenderSpecies, uint category, uint bodyType)
        {
            uint age = ageGenderSpecies & (uint)CASAgeGenderFlags.AgeMask;
            uint gender = ageGenderSpecies & (uint)CASAgeGenderFlags.GenderMask;
            uint species = ageGenderSpecies & (uint)CASAgeGenderFlags.SpeciesMask;
            return (uint)part.BodyType == bodyType
                && (age == 0u || ((uint)part.Age & age) != 0u)
                && (gender == 0u || ((uint)part.Gender & gender) != 0u)
                && (species == 0u || (uint)part.Species == species || part.Species == CASAgeGenderFlags.None)
                && (category == 0u || (part.CategoryFlags & category) != 0u);
        }

        public static CASPart GetCASPart(uint ageGenderSpecies, uint category, uint bodyType, bool randomize)
        {
            List<CASPart> found = new List<CASPart>();
            foreach (CASPart part in CASPart.Catalog)
            {
                if (Suits(part, ageGenderSpecies, category, bodyType))
                {
                    found.Add(part);
                }
            }
            if (found.Count == 0)
            {
                return new CASPart();
            }
            found.Sort(delegate(CASPart a, CASPart b) { return a.Key.InstanceId.CompareTo(b.Key.InstanceId); });
            return randomize ? found[sRandom.Next(found.Count)] : found[0];
        }

        public static CASPart FindReplacementPartForCategory(ResourceKey nakedKey, uint ageGenderSpecies, uint category, uint bodyType)
        {
            CASPart part = GetCASPart(ageGenderSpecies, category, bodyType, false);
            return part.Key != ResourceKey.kInvalidResourceKey ? part : new CASPart(nakedKey);
        }

        public static ResourceKey GetDefaultThumbnailCASPartKey(uint ageGenderSpecies, uint category, uint bodyType)
        {
            return GetCASPart(ageGenderSpecies, category, bodyType, false).Key;
        }

        public static uint PartDataNumPresets(ResourceKey part)
        {
            string[] presets;
            return sPartPresets.TryGetValue(part, out presets) ? (uint)presets.Length : 0u;
        }

        public static string PartDataGetPreset(ResourceKey part, uint index)
        {
            string[] presets;
            return sPartPresets.TryGetValue(part, out presets) && index < presets.Length ? presets[index] : null;
        }

        public static string PartDataGetDefaultPreset(ResourceKey part)
        {
            return PartDataGetPreset(part, 0u);
        }

        public static string PartDataGetMedatorPreset(ResourceKey part)
        {
            return PartDataGetPreset(part, 0u);
        }

        public static string PartDataGetName(ResourceKey part)
        {
            CASPart data = new CASPart(part);
            return data.Name ?? ResourceUtils.UnHash(part.InstanceId);
        }

        public static bool ApplyPresetToPart(SimBuilder builder, CASPart part, string preset)
        {
            if (builder == null || preset == null)
            {
                return false;
            }
            builder.SetPartPreset(part.Key, null, preset);
            return true;
        }

        public static SkinTonePreset GetSkinTonePreset(ResourceKey skinTone)
        {
            SkinTonePreset preset = new SkinTonePreset();
            preset.skinToneResourceKey = skinTone;
            float amount;
            preset.amount = sSkinTones.TryGetValue(skinTone, out amount) ? amount : 0.5f;
            return preset;
        }

        public static bool GetSkinColorDominant(ResourceKey skinTone)
        {
            return sDominantSkinTones.Contains(skinTone);
        }

        // Hair and eyebrow colours travel inside the part preset as a trailing tag the Extract methods read back.
        private static string Inject(string preset, string tag, Color[] colors)
        {
            if (preset == null)
            {
                return null;
            }
            int start = preset.IndexOf(tag, StringComparison.Ordinal);
            if (start >= 0)
            {
                int end = preset.IndexOf("-->", start, StringComparison.Ordinal);
                preset = preset.Remove(start, (end < 0 ? preset.Length : end + 3) - start);
            }
            StringBuilder text = new StringBuilder(preset).Append(tag);
            for (int i = 0; i < colors.Length; i++)
            {
                text.Append(i > 0 ? "," : string.Empty).Append(colors[i].ARGB.ToString("X8"));
            }
            return text.Append("-->").ToString();
        }

        private static Color[] Extract(string preset, string tag)
        {
            int start = preset != null ? preset.IndexOf(tag, StringComparison.Ordinal) : -1;
            if (start < 0)
            {
                return new Color[0];
            }
            start += tag.Length;
            int end = preset.IndexOf("-->", start, StringComparison.Ordinal);
            string[] parts = preset.Substring(start, (end < 0 ? preset.Length : end) - start).Split(',');
            List<Color> colors = new List<Color>();
            foreach (string part in parts)
            {
                uint argb;
                if (uint.TryParse(part, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
                {
                    colors.Add(new Color(argb));
                }
            }
            return colors.ToArray();
        }

        public static string InjectHairColors(SimBuilder builder, CASPart part, string preset, Color[] colors)
        {
            if (builder != null && colors != null && colors.Length > 0)
            {
                builder.HairBaseColor = new Vector3(colors[0].Red / 255f, colors[0].Green / 255f, colors[0].Blue / 255f);
            }
            return Inject(preset, kHairTag, colors ?? new Color[0]);
        }

        public static string InjectEyebrowColor(SimBuilder builder, CASPart part, string preset, Color color)
        {
            return Inject(preset, kEyebrowTag, new Color[] { color });
        }

        public static Color[] ExtractHairColor(string preset)
        {
            return Extract(preset, kHairTag);
        }

        public static Color[] ExtractEyebrowColor(string preset)
        {
            return Extract(preset, kEyebrowTag);
        }

        public static ResourceKey GetOutfitInGameObject(ObjectGuid id)
        {
            ResourceKey key;
            return sObjectOutfits.TryGetValue(id.Value, out key) ? key : ResourceKey.kInvalidResourceKey;
        }

        public static void SetOutfitInGameObject(ResourceKey outfit, ObjectGuid id)
        {
            sObjectOutfits[id.Value] = outfit;
        }

        public static void SetModelInGameObjectDelayed(uint modelHandle, ObjectGuid id, SwapReadyCallback callback)
        {
            if (callback != null)
            {
                callback();
            }
        }

        public static void ResetTexture(ObjectGuid id, bool all)
        {
            sObjectOutfits.Remove(id.Value);
        }

        public static void sSimOutfitAddRef(ResourceKey outfit)
        {
            SimOutfit.AddRef(outfit);
        }

        public static void sSimOutfitUncache(ResourceKey outfit)
        {
            SimOutfit.Release(outfit);
        }

        public static void CASCamera(bool enable)
        {
            CASCameraEnabled = enable;
        }

        public static void SetPieMenuHeadScale(float scale)
        {
            PieMenuHeadScale = scale;
        }

        public static void SetCameraOffset(float x, float y, float z)
        {
            CameraOffset = new Vector3(x, y, z);
        }
    }
}
