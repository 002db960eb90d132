/*
 * Loads per-world appearance rules from XML data and draws random skin tones, hair colours, eye
 * colours, face shapes, hair and clothing parts from them. LoadConstraints reads one data set for
 * each world in sConstrainedLocales into the static sWorldConstraints map, and Shutdown drops it
 * again. Until LoadConstraints has run, or after Shutdown, every Get method returns false and
 * ValidPartForLocale returns true. Each picker walks a list of weighted entries with a shared
 * cumulative-chance pattern. Colours, skin tone and facial blends are then jittered with a
 * tent-shaped random offset scaled by the entry's range.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.CAS.Locale
{
    class LocaleConstraints
    {
        /// <summary>
        /// Body types that LoadAgeGenderData looks for as clothing columns; each maps to a column
        /// suffix through GetBodyText.
        /// </summary>
        private static BodyTypes[] kUsedBodyTypes = { BodyTypes.UpperBody, BodyTypes.LowerBody, BodyTypes.FullBody, BodyTypes.Shoes};
        /// <summary>
        /// Facial regions the PhysicalConstraints constructor pre-creates lists for, so
        /// LoadPhysicalData can index facialPresets by region without a key check.
        /// </summary>
        private static FacialBlend.FacialRegions[] kUsedFacialRegions = { 
                                                                                FacialBlend.FacialRegions.Mouth,
                                                                                FacialBlend.FacialRegions.Nose, 
                                                                                FacialBlend.FacialRegions.Eyes,
                                                                                FacialBlend.FacialRegions.Head  };
        /// <summary>
        /// Worlds that have constraint data; LoadConstraints reads one XML data set per entry, and
        /// IsConstainedLocale tests membership in this list only, whether or not data was found.
        /// </summary>
        private static WorldName[] sConstrainedLocales = { (WorldName) 140106572, (WorldName) 140106568, (WorldName) 140106576, (WorldName) 255197482 };


        /// <summary>
        /// Parts allowed for one gender and age pair, from a table whose name is the gender
        /// followed by the age, stored lower-case.
        /// </summary>
        private class AgeGenderConstraints
        {
            /// <summary>
            /// Category, then body type, then weighted part entries; inner maps and lists are
            /// created only when a row supplies a part, so a missing key means no data for that
            /// combination.
            /// </summary>
            public Dictionary<OutfitCategories, Dictionary<BodyTypes, List<PartEntry>>> clothing = new Dictionary<OutfitCategories, Dictionary<BodyTypes, List<PartEntry>>>();
            public Dictionary<OutfitCategories, List<PartEntry>> uniforms = new Dictionary<OutfitCategories, List<PartEntry>>();
            public List<PartEntry> hairs = new List<PartEntry>();
        }
        private class PhysicalConstraints
        {
            /// <summary>
            /// Fills facialPresets with an empty list for each used region, so lookups for these
            /// regions always find a list.
            /// </summary>
            public PhysicalConstraints()
            {
                foreach (FacialBlend.FacialRegions region in kUsedFacialRegions)
                {
                    facialPresets[region] = new List<FacePresetEntry>();
                }
            }
            public List<SkinToneEntry> skinTones = new List<SkinToneEntry>();
            public List<HairColorEntry> hairColors = new List<HairColorEntry>();
            public List<ColorEntry> eyeColors = new List<ColorEntry>();
            public Dictionary<FacialBlend.FacialRegions, List<FacePresetEntry>> facialPresets = new Dictionary<FacialBlend.FacialRegions, List<FacePresetEntry>>();
        }
        private class WorldConstraints
        {
            /// <summary>
            /// Keyed by lower-cased table name; matched against the lower-cased gender name
            /// followed by the age name in GetAgeGenderConstraints.
            /// </summary>
            public Dictionary<string, AgeGenderConstraints> ageGenderConstraints;
            /// <summary>
            /// Stays null when the world's data has no table named "Physical", and the physical
            /// getters then return false.
            /// </summary>
            public PhysicalConstraints physicalConstraints;
        }

        /// <summary>
        /// Null before LoadConstraints and after Shutdown; the getters treat null as no
        /// constraints.
        /// </summary>
        private static Dictionary<WorldName, WorldConstraints> sWorldConstraints;

        private static ResourceKey MakeFacialPresetKey(string presetName)
        {
            return new ResourceKey(ResourceUtils.HashString64(presetName), 0x051DF2DD, 0); // FacialBlend
        }
        /// <summary>
        /// Builds a CASPart key from the hashed part name, with a group id derived from the pack
        /// number in the row's EP column. Values 0 to 8 map to BaseGame and EP1 to EP8; 9, 10 and
        /// 11 map to fixed ProductVersion values; anything else falls back to BaseGame.
        /// </summary>
        private static ResourceKey MakeCASPartKey(string partName, uint ep)
        {
            ProductVersion pv = ProductVersion.BaseGame;

            switch (ep)
            {
                case 0:
                    pv = ProductVersion.BaseGame;
                    break;
                case 1:
                    pv = ProductVersion.EP1;
                    break;
                case 2:
                    pv = ProductVersion.EP2;
                    break;
                case 3:
                    pv = ProductVersion.EP3;
                    break;
                case 4:
                    pv = ProductVersion.EP4;
                    break;
                case 5:
                    pv = ProductVersion.EP5;
                    break;
                case 6:
                    pv = ProductVersion.EP6;
                    break;
                case 7:
                    pv = ProductVersion.EP7;
                    break;
                case 8:
                    pv = ProductVersion.EP8;
                    break;
                case 9:
                   pv  = (ProductVersion) 131072;
                    break;
                case 10:
                    pv  = (ProductVersion) 262144  ;
                    break;
                case 11:
                   pv = (ProductVersion) 1048576  ;
                    break;
                default:
                    pv = ProductVersion.BaseGame;
                    break;
            }

            uint GroupId = ResourceUtils.ProductVersionToGroupId(pv);

            return new ResourceKey(ResourceUtils.HashString64(partName), 0x034AEECB, GroupId); // CASPart
        }

        /// <summary>
        /// Each row can add one entry to any of the physical lists, so one table can mix hair, eye,
        /// skin and face entries across rows. A column that is empty skips only that kind of entry
        /// for the row.
        /// </summary>
        private static void LoadPhysicalData(PhysicalConstraints constraints, XmlDbTable table)
        {
            foreach (XmlDbRow row in table.Rows)
            {
                string hairColor = row.GetString("HairColor");
                if (!string.IsNullOrEmpty(hairColor))
                {
                    // The HairColor value names a public static field on Genetics, read by
                    // reflection; only a Color[] value is kept. A name that matches no field makes
                    // GetField return null, and the GetValue call then throws.
                    System.Type type = typeof(Genetics);
                    object value = type.GetField(hairColor).GetValue(null);
                    if (value is Color[])
                    {
                        HairColorEntry ent;
                        ent.colors = value as Color[];
                        ent.chance = row.GetFloat("HairColorChance");
                        ent.range = row.GetFloat("HairColorRange");
                        constraints.hairColors.Add(ent);
                    }
                }
                string eyeColor = row.GetString("EyeColor");
                if (!string.IsNullOrEmpty(eyeColor))
                {
                    ColorEntry ent;
                    // Eye colour names are matched case-insensitively against a fixed list; an
                    // unknown name gives preset index 0.
                    ent.presetIndex = GetEyeColorPresetIndex(eyeColor);
                    ent.chance = row.GetFloat("EyeColorChance");
                    constraints.eyeColors.Add(ent);
                }
                float skinToneIdx = row.GetFloat("SkinToneIndex");
                // A skin tone index of 0 means the column is absent, so a tone at exactly 0 cannot
                // be listed.
                if (skinToneIdx != 0f)
                {
                    SkinToneEntry ent;
                    ent.index = skinToneIdx;
                    ent.chance = row.GetFloat("SkinToneChance");
                    ent.range = row.GetFloat("SkinToneRange");
                    constraints.skinTones.Add(ent);
                }
                string nosePreset = row.GetString("NosePreset");
                if (!string.IsNullOrEmpty(nosePreset))
                {
                    FacePresetEntry ent;
                    ent.presetKey = MakeFacialPresetKey(nosePreset);
                    ent.chance = row.GetFloat("NoseChance");
                    ent.range = row.GetFloat("NoseRange");
                    constraints.facialPresets[FacialBlend.FacialRegions.Nose].Add(ent);
                }
                string mouthPreset = row.GetString("MouthPreset");
                if (!string.IsNullOrEmpty(mouthPreset))
                {
                    FacePresetEntry ent;
                    ent.presetKey = MakeFacialPresetKey(mouthPreset);
                    ent.chance = row.GetFloat("MouthChance");
                    ent.range = row.GetFloat("MouthRange");
                    constraints.facialPresets[FacialBlend.FacialRegions.Mouth].Add(ent);
                }
                string eyesPreset = row.GetString("EyesPreset");
                if (!string.IsNullOrEmpty(eyesPreset))
                {
                    FacePresetEntry ent;
                    ent.presetKey = MakeFacialPresetKey(eyesPreset);
                    ent.chance = row.GetFloat("EyesChance");
                    ent.range = row.GetFloat("EyesRange");
                    constraints.facialPresets[FacialBlend.FacialRegions.Eyes].Add(ent);
                }
                string headPreset = row.GetString("HeadPreset");
                if (!string.IsNullOrEmpty(headPreset))
                {
                    FacePresetEntry ent;
                    ent.presetKey = MakeFacialPresetKey(headPreset);
                    ent.chance = row.GetFloat("HeadChance");
                    ent.range = row.GetFloat("HeadRange");
                    constraints.facialPresets[FacialBlend.FacialRegions.Head].Add(ent);
                }

            }
        }
        /// <summary>
        /// Column suffix for each used body type; body types outside kUsedBodyTypes get an empty
        /// suffix.
        /// </summary>
        private static string GetBodyText(BodyTypes bodyType)
        {
            switch (bodyType)
            {
                case BodyTypes.UpperBody:
                    return "Top";
                case BodyTypes.LowerBody:
                    return "Bottom";
                case BodyTypes.FullBody:
                    return "Outfit";
                case BodyTypes.Shoes:
                    return "Shoes";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Reads hair and clothing part columns from one gender and age table. Clothing columns are
        /// named after the category, followed by the body suffix, for example
        /// "&lt;Category&gt;Top", with "EP" and "Chance" appended for the pack number and the
        /// weight.
        /// </summary>
        private static void LoadAgeGenderData(AgeGenderConstraints constraint, XmlDbTable table)
        {
            foreach (XmlDbRow row in table.Rows)
            {
                string hairPart = row.GetString("Hair");
                if (!string.IsNullOrEmpty(hairPart))
                {
                    PartEntry ent;
                    uint ep = (uint) row.GetInt("HairEP");
                    ent.partKey = MakeCASPartKey(hairPart, ep);
                    ent.chance = row.GetFloat("HairChance");
                    constraint.hairs.Add(ent);
                }
                // Only the five category values listed below are read as clothing columns; any
                // other category value is skipped.
                foreach (OutfitCategories category in System.Enum.GetValues(typeof(OutfitCategories)))
                {
                    switch ((uint) category)
                    {
                        case 0x2:
                        case 0x4:
                        case 0x8:
                        case 0x10:
                        case 0x20:
                            {
                                foreach (BodyTypes bodyType in kUsedBodyTypes)
                                {
                                    string columnName = category.ToString() + GetBodyText(bodyType);
                                    string part = row.GetString(columnName);
                                    if (!string.IsNullOrEmpty(part))
                                    {
                                        PartEntry ent;
                                        uint ep = (uint) row.GetInt(columnName + "EP");
                                        ent.partKey = MakeCASPartKey(part, ep);
                                        ent.chance = row.GetFloat(columnName + "Chance");
                                        if (!constraint.clothing.ContainsKey(category))
                                            constraint.clothing[category] = new Dictionary<BodyTypes,List<PartEntry>>();
                                        if (!constraint.clothing[category].ContainsKey(bodyType))
                                            constraint.clothing[category][bodyType] = new List<PartEntry>();
                                        constraint.clothing[category][bodyType].Add(ent);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the whole map on every call, dropping earlier data. A world with no data or no
        /// tables gets no entry, so its lookups return null.
        /// </summary>
        public static void LoadConstraints()
        {
            sWorldConstraints = new Dictionary<WorldName,WorldConstraints>();
            foreach (WorldName worldName in sConstrainedLocales)
            {
                XmlDbData worldData = XmlDbData.ReadData(worldName.ToString());
                if (worldData == null || worldData.Tables.Count == 0)
                    continue;
                WorldConstraints c = new WorldConstraints();
                sWorldConstraints[worldName] = c;
                c.ageGenderConstraints = new Dictionary<string, AgeGenderConstraints>();

                // The table named "Physical" feeds the physical constraints; every other table is
                // treated as a gender and age table under its lower-cased name.
                foreach (KeyValuePair<string, XmlDbTable> entry in worldData.Tables)
                {
                    if (entry.Key == "Physical")
                    {
                        c.physicalConstraints = new PhysicalConstraints();
                        LoadPhysicalData(c.physicalConstraints, entry.Value);
                    }
                    else
                    {
                        AgeGenderConstraints constraint = new AgeGenderConstraints();
                        c.ageGenderConstraints[entry.Key.ToLower()] = constraint;
                        LoadAgeGenderData(constraint, entry.Value);
                    }
                }
            }
        }
        public static void Shutdown()
        {
            sWorldConstraints = null;
        }
        private static WorldConstraints GetWorldConstraints(WorldName homeWorld)
        {
            if (sWorldConstraints == null)
                return null;
            if (sWorldConstraints.ContainsKey(homeWorld))
                return sWorldConstraints[homeWorld];
            return null;
        }
        public static bool IsConstainedLocale(WorldName worldName)
        {
            foreach (WorldName constrained in sConstrainedLocales)
            {
                if (constrained == worldName)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the key by joining the gender and age enum names and lower-casing them, so a
        /// table named "FemaleAdult" would be found for gender Female and age Adult; no matching
        /// table gives null.
        /// </summary>
        private static AgeGenderConstraints GetAgeGenderConstraints(WorldName homeWorld, CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            WorldConstraints c = GetWorldConstraints(homeWorld);
            if (c == null)
                return null;

            string s = (gender.ToString() + age.ToString()).ToLower();
            if (!c.ageGenderConstraints.ContainsKey(s))
                return null;                
            return c.ageGenderConstraints[s];
        }
        private static PhysicalConstraints GetPhysicalConstraints(WorldName homeWorld)
        {
            WorldConstraints c = GetWorldConstraints(homeWorld);
            if (c == null)
                return null;
            
            return c.physicalConstraints;
        }
        /// <summary>
        /// Draws r1 and r2 uniformly below .5. When r1 exceeds r2, r1 drops by .5, giving values
        /// from -.5 up to 0 whose density rises towards 0. Otherwise r1 stays between 0 and .5 with
        /// density falling away from 0, so the result peaks at 0.
        /// </summary>
        private static float TentDistribution()
        {
            // returns a tent distributed value between -.5f and .5 Centered at 0
            float r1 = RandomUtil.GetFloat(.5f);
            float r2 = RandomUtil.GetFloat(.5f);

            if (r1 > r2)
                r1 -= .5f;

            // our random can't be higher then .5f
            return r1;
        }

        /// <summary>
        /// Reads source[0] to source[8], so source needs at least nine colours. Each channel is
        /// scaled to 0..1, offset by TentDistribution()*range and redrawn until it lies in 0..1.
        /// Example: Red 128 with range .2 gives about .502 plus an offset from -.1 to .1, so the
        /// byte ends up between 102 and 153.
        /// </summary>
        private static Color[] TentDistributionColor(Color[] source, float range)
        {
            Color[] colors = new Color[9];
            for (int i=0; i<9; i++)
            {
                Color dest = source[i];
                float red;
                do
                {
                    red = (dest.Red / 255f) + (TentDistribution()*range);
                } while (red <0 || red > 1);
                float green;
                do
                {
                    green = (dest.Green / 255f) + (TentDistribution()*range);
                } while (green <0 || green > 1);
                float blue;
                do
                {
                    blue = (dest.Blue / 255f) + (TentDistribution()*range);
                } while (blue <0 || blue > 1);

                dest.Red = (byte) (255f * red);
                dest.Green = (byte) (255f * green);
                dest.Blue = (byte) (255f * blue);
                colors[i] = dest;
            }
            return colors;
        }

        /// <summary>
        /// Same per-channel jitter as the array overload, for one ARGB value; alpha comes unchanged
        /// from the source value.
        /// </summary>
        private static Color TentDistributionColor(uint source, float range)
        {
            Color dest = new Color(source);
            float red;
            do
            {
                red = (dest.Red / 255f) + (TentDistribution() * range);
            } while (red < 0 || red > 1);
            float green;
            do
            {
                green = (dest.Green / 255f) + (TentDistribution() * range);
            } while (green < 0 || green > 1);
            float blue;
            do
            {
                blue = (dest.Blue / 255f) + (TentDistribution() * range);
            } while (blue < 0 || blue > 1);

            dest.Red = (byte) (255f * red);
            dest.Green = (byte) (255f * green);
            dest.Blue = (byte) (255f * blue);

            return dest;
        }

        /// <summary>
        /// Jitters the first nine colours through their ARGB values with the single-colour
        /// overload.
        /// </summary>
        private static Color[] TentDistributionHairColor(Color[] source, float range)
        {
            Color[] colors = new Color[9];
            for (int i = 0; i < 9; i++)
            {
                colors[i] = TentDistributionColor(source[i].ARGB, range);
            }
            return colors;
        }

        /// <summary>
        /// Loads the compound blend for presetKey and returns false when it does not resolve to a
        /// valid key. Otherwise each blend amount plus a tent offset scaled by range is written
        /// into blends, replacing any value already stored under the same key. The amounts are not
        /// clamped.
        /// </summary>
        private static bool AddTentDistributionBlends(ref Dictionary<ResourceKey, float> blends, ResourceKey presetKey, float range)
        {
            CompoundBlend preset = new CompoundBlend(presetKey);
            if (preset.GetKey() == ResourceKey.kInvalidResourceKey)
                return false;
            foreach (CompoundBlend.BlendInfo entry in preset.Blends)
            {
                blends[entry.key] = entry.amount + (TentDistribution() * range);
            }
            return true;
        }

        /// <summary>
        /// Picks a skin tone by cumulative chance: the weights of the entries are summed in list
        /// order, and the first entry whose running sum reaches the random value wins. A chance of
        /// 0 counts as 1/Count. The chosen index is jittered by range and redrawn until it lies in
        /// 0..1. If no entry wins, index is reset to 0 and false is returned.
        /// </summary>
        public static bool GetSkinToneIndex(ref float index, WorldName homeWorld)
        {
            PhysicalConstraints c = GetPhysicalConstraints(homeWorld);
            if (c == null)
                return false;

            // Example of the cumulative pick: with chances .5, 0 and 0 over three entries, the
            // running sums are .5, .833 and 1.167, so a value of .6 picks the second entry. With
            // chances .2 and .3 only, a value of .7 picks nothing.
            float val = RandomUtil.GetFloat(1);
            float chance = 0f;
            foreach (SkinToneEntry entry in c.skinTones)
            {
                chance += (entry.chance == 0 ? 1f/(float)c.skinTones.Count : entry.chance);
                if (val <= chance)
                {
                    if (entry.range > 1)
                        index = entry.index;
                    do
                    {
                        index = entry.index + entry.range * TentDistribution();
                    } while (index <0 || index > 1);
                    return true;
                }
            }
            index = 0;
            return false;
        }
        /// <summary>
        /// Same cumulative pick over hairColors. The chosen nine-colour set is jittered per channel
        /// by the entry's range and returned through colors. When nothing is picked, colors is left
        /// as passed in.
        /// </summary>
        public static bool GetHairColor(ref Color[] colors, WorldName homeWorld)
        {
            PhysicalConstraints c = GetPhysicalConstraints(homeWorld);
            if (c == null)
                return false;
            float val = RandomUtil.GetFloat(1);
            float chance = 0f;
            foreach (HairColorEntry entry in c.hairColors)
            {
                chance += (entry.chance == 0 ? 1f/(float)c.hairColors.Count : entry.chance);
                if (val <= chance)
                {
                    if (entry.range > 1)
                        colors = entry.colors.Clone() as Color[];
                    colors = TentDistributionHairColor(entry.colors, entry.range);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Case-insensitive position in a fixed name list; the position is the preset index stored
        /// in ColorEntry.
        /// </summary>
        private static int GetEyeColorPresetIndex(string name)
        {
            string[] colors = { "Default", "DarkBlue", "DarkHazel", "DarkGreen", "DarkBrown", "DarkAmber", "DarkGray", "DarkViolet" };
            for (int i = 0; i < colors.Length; i++)
            {
                if (colors[i].ToLower() == name.ToLower())
                    return i;
            }
            return 0;
        }
        /// <summary>
        /// Cumulative pick over eyeColors that returns only the stored preset index; no jitter is
        /// applied.
        /// </summary>
        public static bool GetEyeColor(ref uint presetIndex, WorldName homeWorld)
        {
            PhysicalConstraints c = GetPhysicalConstraints(homeWorld);
            if (c == null)
                return false;
            float val = RandomUtil.GetFloat(1);
            float chance = 0f;
            foreach (ColorEntry entry in c.eyeColors)
            {
                chance += (entry.chance == 0 ? 1f/(float)c.eyeColors.Count : entry.chance);
                if (val <= chance)
                {
                    presetIndex = (uint)entry.presetIndex;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Picks one preset for a region by cumulative chance and merges its jittered blends into
        /// blends. The dictionary is created on first use, so a caller may pass null. It returns
        /// false when the region has no list, nothing is picked, or the preset key is invalid.
        /// </summary>
        private static bool GetFacialBlends(ref Dictionary<ResourceKey, float> blends, PhysicalConstraints physicalConstraints, FacialBlend.FacialRegions region, WorldName homeWorld)
        {
            if (!physicalConstraints.facialPresets.ContainsKey(region))
                return false;
            List<FacePresetEntry> entries = physicalConstraints.facialPresets[region];
            float val = RandomUtil.GetFloat(1);
            float chance = 0f;
            foreach (FacePresetEntry entry in entries)
            {
                chance += (entry.chance == 0 ? 1f/(float)entries.Count : entry.chance);
                if (val <= chance)
                {
                    if (blends == null)
                        blends = new Dictionary<ResourceKey, float>();
                    if (!AddTentDistributionBlends(ref blends, entry.presetKey, entry.range))
                        return false;
                    if (blends == null)
                        return false;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Runs all four regions in the order Nose, Eyes, Mouth, Head, each with its own random
        /// draw. Every call runs even after a failure, and the result is true if any region added
        /// blends. Later regions overwrite earlier ones on shared blend keys.
        /// </summary>
        public static bool GetFacialShape(ref Dictionary<ResourceKey, float> blends, WorldName homeWorld)
        {
            PhysicalConstraints c = GetPhysicalConstraints(homeWorld);
            if (c == null)
                return false;

            bool rv = GetFacialBlends(ref blends, c, FacialBlend.FacialRegions.Nose, homeWorld);
            rv = GetFacialBlends(ref blends, c, FacialBlend.FacialRegions.Eyes, homeWorld) ? true : rv;
            rv = GetFacialBlends(ref blends, c, FacialBlend.FacialRegions.Mouth, homeWorld) ? true : rv;
            rv = GetFacialBlends(ref blends, c, FacialBlend.FacialRegions.Head, homeWorld) ? true : rv;
            return rv;
        }
        /// <summary>
        /// Single-region form of the above, for callers that want to re-roll one part of the face.
        /// </summary>
        public static bool GetFacialShape(ref Dictionary<ResourceKey, float> blends, FacialBlend.FacialRegions region, WorldName homeWorld)
        {
            PhysicalConstraints c = GetPhysicalConstraints(homeWorld);
            if (c == null)
                return false;
            return GetFacialBlends(ref blends, c, region, homeWorld);
        }
        /// <summary>
        /// Eye colour choice: a preset index from GetEyeColorPresetIndex and a weight, where 0
        /// means an equal share.
        /// </summary>
        private struct ColorEntry
        {
            public int presetIndex;
            public float chance;
        }
        /// <summary>
        /// One facial preset for a region: the blend key, a weight where 0 means an equal share,
        /// and the jitter range passed to AddTentDistributionBlends.
        /// </summary>
        private struct FacePresetEntry
        {
            public ResourceKey presetKey;
            public float chance;
            public float range;
        }
        private struct HairColorEntry
        {
            public Color[] colors;
            public float chance;
            public float range;
        }
        /// <summary>
        /// Skin tone choice: a target index, a weight where 0 means an equal share, and the jitter
        /// range applied to the index.
        /// </summary>
        private struct SkinToneEntry
        {
            public float index;
            public float chance;
            public float range;
        }
        private struct PartEntry
        {
            public ResourceKey partKey;
            public float chance;
        }

        /// <summary>
        /// Cumulative pick over part entries. If the chosen key does not load as a valid CASPart,
        /// it retries once with bit 0x08000000 set in the group id. It returns false if that also
        /// fails or nothing is picked. A null list also gives false.
        /// </summary>
        private static bool GetClothingPart(ref CASPart part, List<PartEntry> entries, BodyTypes bodyType, WorldName homeWorld,
                CASAgeGenderFlags age, CASAgeGenderFlags gender, OutfitCategories category)
        {
            if (entries == null)
                return false;
            float val = RandomUtil.GetFloat(1);
            float chance = 0f;
            foreach (PartEntry entry in entries)
            {
                chance += (entry.chance == 0 ? 1f/(float)entries.Count : entry.chance);
                if (val <= chance)
                {
                    part = new CASPart(entry.partKey);
                    if (part.Key == ResourceKey.kInvalidResourceKey)
                    {
                        ResourceKey key = entry.partKey;
                        key.GroupId |= 0x08000000u;
                        part = new CASPart(key);
                        if (part.Key == ResourceKey.kInvalidResourceKey)
                            return false;
                    }
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns None when bit 0x00100000 is set; otherwise it clears bit 0x00200000 and keeps
        /// the rest. For example, 0x00200004 becomes 0x4.
        /// </summary>
        private static OutfitCategories GetCoreCategory(OutfitCategories category)
        {
            uint c = (uint)category;
            if ((c & 0x00100000u) != 0)
                return OutfitCategories.None;
            return (OutfitCategories)(c & 0xffdfffffu);
        }
        public static bool GetHair(ref CASPart part, WorldName homeWorld, CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            AgeGenderConstraints c = GetAgeGenderConstraints(homeWorld, age, gender);
            if (c == null)
                return false;
            // Hair uses the hairs list directly, so the category argument does not affect which
            // entries are drawn.
            return GetClothingPart(ref part, c.hairs, BodyTypes.Hair, homeWorld, age, gender, (OutfitCategories)0xffffffffu);
        }
        /// <summary>
        /// Returns false at the first missing level: an excluded category, no gender and age table,
        /// no clothing for the category, or no entries for the body type.
        /// </summary>
        public static bool GetCASPart(ref CASPart part, WorldName homeWorld, CASAgeGenderFlags age, CASAgeGenderFlags gender, OutfitCategories category, BodyTypes bodyType)
        {
            OutfitCategories coreCategory = GetCoreCategory(category);
            if (coreCategory == OutfitCategories.None)
                return false;
            AgeGenderConstraints c = GetAgeGenderConstraints(homeWorld, age, gender);
            if (c == null)
                return false;
            if (!c.clothing.ContainsKey(coreCategory))
                return false;
            Dictionary<BodyTypes, List<PartEntry>> categories = c.clothing[coreCategory];
            if (!categories.ContainsKey(bodyType))
                return false;
            List<PartEntry> entries = categories[bodyType];
            return GetClothingPart(ref part, entries, bodyType, homeWorld, age, gender, coreCategory);
        }
        /// <summary>
        /// Returns true, meaning no restriction, when the category reduces to None or the world has
        /// no table for this gender and age. Once a table exists, the part must appear under its
        /// category and body type with an identical key.
        /// </summary>
        public static bool ValidPartForLocale(CASPart part, WorldName homeWorld, CASAgeGenderFlags age, CASAgeGenderFlags gender, OutfitCategories category)
        {
            OutfitCategories coreCategory = GetCoreCategory(category);
            if (coreCategory == OutfitCategories.None)
                return true;
            AgeGenderConstraints c = GetAgeGenderConstraints(homeWorld, age, gender);
            if (c == null)
                return true;
            if (!c.clothing.ContainsKey(coreCategory))
                return false;
            Dictionary<BodyTypes, List<PartEntry>> categories = c.clothing[coreCategory];
            if (!categories.ContainsKey(part.BodyType))
                return false;
            List<PartEntry> entries = categories[part.BodyType];
            foreach (PartEntry entry in entries)
            {
                if (entry.partKey == part.Key)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Reads from uniforms, which LoadAgeGenderData does not fill, so this returns false unless
        /// that map has entries. The pick uses a strict less-than against the running sum.
        /// </summary>
        public static bool GetUniform(ref ResourceKey uniformKey, WorldName homeWorld, CASAgeGenderFlags age, CASAgeGenderFlags gender, OutfitCategories category)
        {
            AgeGenderConstraints c = GetAgeGenderConstraints(homeWorld, age, gender);
            if (c == null)
                return false;

            OutfitCategories coreCategory = GetCoreCategory(category);
            if (coreCategory == OutfitCategories.None)
                return false;
            if (!c.uniforms.ContainsKey(coreCategory))
                return false;
            List<PartEntry> entries = c.uniforms[coreCategory];
            float chance = 0;
            float val = RandomUtil.GetFloat(1);
            foreach (PartEntry entry in entries)
            {
                chance += (entry.chance == 0 ? 1f/(float)entries.Count : entry.chance);
                if (val < chance)
                {
                    uniformKey = entry.partKey;
                    return true;
                }
            }
            return false;
        }
    }
}
