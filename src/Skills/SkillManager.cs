/*
 * Loads skill definitions from XML tables into a static table of template skills, then gives each
 * sim description a manager that holds its own cloned skills keyed by guid. CreateSkillTable and
 * ParseSkillData fill the templates and the pet fatigue tuning. Base rows are parsed first, and
 * store rows may then replace them by version. AddElement clones a template into the sim's set and
 * wires up the motive, UI and venue updates. Gain rates combine per-skill modifiers with an
 * overall sum built from mood, buff and robot parts, and the meter is refreshed whenever that sum
 * changes. ExportContent and ImportContent write and read the owned skills, the stashed
 * robot-learned skills and the per-skill modifiers, and OnLoadFixup then rebuilds the overall sum,
 * which is not persisted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.WorldBuilderUtil;

namespace Sims3.Gameplay.Skills
{
    public class SkillManager : GenericManager<SkillNames, Skill, Skill>, IExportableContent
    {
        /// <summary>
        /// Appended to the part of a store row's CustomClassName before its first comma, so
        /// Type.GetType looks for the class in that assembly. For example, "Foo,Bar" is looked up
        /// as "Foo" followed by this suffix.
        /// </summary>
        private const string kStoreObjectsAssembly = ",Sims3StoreObjects";
        /// <summary>
        /// Property-stream keys used by export and import. kHashSkillGuid is both a key inside each
        /// skill's child block and the base to which a skill's guid is added to form that block's
        /// key. kHashNOfSkills keys the skill count, the two modifier keys hold the parallel guid
        /// and value arrays, and kHashSkillRobotOverrides keys the child block for stashed
        /// robot-learned skills.
        /// </summary>
        private const uint kHashSkillClassName = 2483428109u;
        private const uint kHashSkillGuid = 886895363u;
        private const uint kHashNOfSkills = 3402253836u;
        private const uint kHashSkillModifiers = 167835000u;
        private const uint kHashSkillModifiersCount = 167835005u;
        private const uint kHashSkillRobotOverrides = 231295518u;

        /// <summary>
        /// Maps each non-None commodity read from skill rows to the skill that declared it. A later
        /// row with the same commodity overwrites the earlier entry, so store rows parsed after
        /// base rows win.
        /// </summary>
        public static System.Collections.Generic.Dictionary<CommodityKind, SkillNames> SkillCommodityMap = new System.Collections.Generic.Dictionary<CommodityKind, SkillNames>();

        /// <summary>
        /// Holds every skill guid registered by ParseSkillData, added only the first time a guid
        /// enters the template table. Category modifiers and ImportSkillsHelper walk these values,
        /// so a guid missing here is neither adjusted by category nor restored from a save.
        /// </summary>
        public static SuperSetEnum<SkillNames> sSkillEnumValues = new SuperSetEnum<SkillNames>();

        // Data for handling pet skills when they are being ridden.
        private static Dictionary<SkillNames, Dictionary<CASAgeGenderFlags, float>> sPetSkillFatigueTuning =
            new Dictionary<SkillNames, Dictionary<CASAgeGenderFlags, float>>();

        /// <summary>
        /// One stopwatch shared by every manager, created lazily by the constructor or by the
        /// influence-effect methods. Each manager keeps only its own last-fire time against it.
        /// </summary>
        private static StopWatch mStopWatch = null;

        /// <summary>
        /// Running sum of the mood, buff and robot-learning parts, kept current by the property
        /// setters, which adjust it by the difference. It is not persisted, so OnLoadFixup rebuilds
        /// it from mBuffModifier and mRobotLearningModifier. Mood starts over at zero because it is
        /// not persisted either.
        /// </summary>
        [Persistable(false)]
        public float mOverallModifier;
        /// <summary>
        /// Mood part of mOverallModifier. Change it only through MoodModifier so the sum stays in
        /// step.
        /// </summary>
        [Persistable(false)]
        public float mMoodModifier;
        /// <summary>
        /// Meter for the skill currently being gained, or null. ShowSkillMeter reuses it when the
        /// same skill is shown again, and HideSkillMeter clears it.
        /// </summary>
        private SkillMeter mSkillMeter;
        /// <summary>
        /// Additive per-skill gain modifiers, created lazily on the first change. Entries are never
        /// removed, so a skill whose changes cancel out keeps a zero entry. GetSkillGainModifier
        /// treats a missing entry as zero.
        /// </summary>
        private Dictionary<SkillNames, float> mSkillModifiers;
        /// <summary>
        /// Skills stashed for a robot sim, keyed by guid as ulong. TryAddRobotLearnedSkill stores
        /// only skills with points and replaces any earlier copy. The stash is exported and
        /// imported in its own child block.
        /// </summary>
        private Dictionary<ulong, Skill> mRobotLearnedSkills;
        private SimDescription mSimDescription;
        /// <summary>
        /// Stopwatch seconds at which this manager last fired the influence gain effect. It starts
        /// at zero.
        /// </summary>
        private float mLastInfluenceEffectTime;
        /// <summary>
        /// Buff part of mOverallModifier. Unlike the sum it is persisted, and OnLoadFixup adds it
        /// back into the sum.
        /// </summary>
        private float mBuffModifier;
        /// <summary>
        /// Robot-learning part of mOverallModifier, handled the same way as mBuffModifier.
        /// </summary>
        private float mRobotLearningModifier;
        /// <summary>
        /// Class state per skill. A false entry means the class was paid for but not taken, and
        /// true means it was taken. A skill with no entry has neither.
        /// </summary>
        private Dictionary<SkillNames, bool> mSkillClassTracking = new Dictionary<SkillNames, bool>();

        #region Tunables
        /// <summary>
        /// Minimum gap in stopwatch seconds between two influence gain effects from the same
        /// manager, compared in CanFireAnotherInfluenceSkillGainEffect.
        /// </summary>
        [Tunable, TunableComment("Duration in seconds of real time of the influence skill gain VFX")]
        private static float kInfluenceSkillGainEffectDuration = 1.0f;
        #endregion

        #region RobotOverrideSkillList
        /// <summary>
        /// Create the Static Skill Table
        /// This is the skill template for all skills....No skills will be added to any sims until they read a book, take a class, have someone else read them, do anything that will cause them to get a skill
        /// Note, if you add a version column and columns, this function needs to be changed
        /// </summary>
        public static void CreateSkillTable()
        {
            // Base rows are parsed first with bStore false, so their guids and commodities are
            // read by name and their SkillVersion stays 0. Store rows parsed next can replace a
            // base template only by carrying a higher Version.
            XmlDbData xmlDbDataList = XmlDbData.ReadData("Skills");
            ParseSkillData(xmlDbDataList, false);

            // The store table is optional. A null result leaves only the base skills until a hot
            // install triggers LoadNewlyAddedSkillRecords.
            ResourceKey modStoreResourceId = new ResourceKey(ResourceUtils.HashString64("skills_store"), 0xA8D58BE5, ResourceUtils.kStoreGroupId);
            XmlDbData modStoreData = XmlDbData.ReadData(modStoreResourceId, false);
            if (modStoreData != null)
            {
                ParseSkillData(modStoreData, true);
            }

            // Subscribes so that skills installed while the game runs get parsed. Each raise
            // re-reads the whole store table.
            UIManager.NewHotInstallStoreSkillsData += LoadNewlyAddedSkillRecords;
        }

        public static void LoadNewlyAddedSkillRecords(ResourceKey[] keys)
        {
            // The keys argument is not consulted; the same store resource as in CreateSkillTable
            // is re-read in full. Rows already registered are replaced only when their Version is
            // higher, so re-parsing unchanged rows leaves the templates as they were.
            // SkillCommodityMap entries are still rewritten.
            ResourceKey modStoreResourceId = new ResourceKey(ResourceUtils.HashString64("skills_store"), 0xA8D58BE5, ResourceUtils.kStoreGroupId);
            XmlDbData modStoreData = XmlDbData.ReadData(modStoreResourceId, false);
            if (modStoreData != null)
            {
                ParseSkillData(modStoreData, true);
            }
        }

		/// <summary>If the store skills are not found, this will return null</summary>
        private static ulong GetGuid(ref string guid_key, bool isStore)
        {
            // Base rows pass the Hex column to ParseGuid unchanged. Store rows must read
            // "Name=hex". The ref parameter is rewritten to the name part, which later becomes the
            // label added to sSkillEnumValues, and the hex part becomes the guid. For example,
            // "Juggling=1F" gives guid_key "Juggling" and guid 31. Any other shape returns 0.
            if (!isStore)
            {
                return GenericManager<SkillNames, Skill, Skill>.ParseGuid(guid_key);
            }
            string[] guidSplit = guid_key.Split(new char[] { '=' });
            if (guidSplit.Length == 2)
            {
                // Override the hex value          
                guid_key = guidSplit[0];

                // Convert.ToUInt64 with base 16 accepts hex digits only. Text that is not hex
                // throws FormatException, and ParseSkillData has no handler for it.
                return System.Convert.ToUInt64(guidSplit[1], 16);
            }
            return 0;
        }

        private static int GetCommodity(string commodityString, bool isStore)
        {
            // Base rows give a CommodityKind name, which Enum.Parse turns into its value; an
            // unknown name throws ArgumentException. Store rows give "Name=hex" and only the hex
            // index is used, so "Fun=A" yields 10. Any other store shape yields 0.
            if (!isStore)
            {
                return (int)Enum.Parse(typeof(CommodityKind), commodityString);
            }

            string[] commoditySplit = commodityString.Split(new char[] { '=' });
            if (commoditySplit.Length == 2)
            {
                // Override the index
                return Convert.ToInt32(commoditySplit[1], 16);
            }

            return 0;
        }

        public static void ParseSkillData(XmlDbData data, bool bStore)
        {
            // Returns quietly when the data or its SkillList table is absent, so a missing store
            // table adds nothing. On this early return the pet fatigue tuning is not reparsed
            // either.
            if (data == null || data.Tables == null)
            {
                return;
            }
            XmlDbTable skillDatabase = null;
            data.Tables.TryGetValue("SkillList", out skillDatabase);
            if (skillDatabase == null)
            {
                return;
            }
            foreach (XmlDbRow row in skillDatabase.Rows)
            {
                // Collects every reason to drop this row. The row is registered only if this is
                // still false after the custom data sheet check near the end.
                bool error = false;

                // Set the new skill name enum, making a check that it is valid...Set it into the skill template
                string guid_key = row.GetString("Hex");
                // The cast keeps whatever value GetGuid returned. A None guid marks the row as an
                // error.
                SkillNames enumValue = (SkillNames)GetGuid(ref guid_key, bStore);

                if (enumValue == SkillNames.None)
                {
                    error = true;
                }

                // Check the minimum product version
                ProductVersion minimumVersion;
                // A missing or unparsable CodeVersion sets error, and so does a version that is
                // not installed. minimumVersion is also turned into the resource group id used for
                // the row's three PNG keys.
                if (!row.TryGetEnum<ProductVersion>("CodeVersion", out minimumVersion, ProductVersion.BaseGame))
                {
                    error = true;
                }
                else if (!GameUtils.IsInstalled(minimumVersion))
                {
                    error = true;
                }

                // Stays 0 for base rows. Only store rows read a Version column, and that value
                // decides whether they replace an existing template.
                double skillVersion = 0;
                if (!error)
                {
                    Skill skill = null;
                    string className = row.GetString("CustomClassName");
                    // An empty CustomClassName builds a plain Skill. Otherwise the class must be
                    // found and must have a public constructor taking exactly one SkillNames
                    // argument, because GetTypeArray(args) builds the lookup signature from the
                    // boxed enumValue.
                    bool hasCustomClass = className.Length > 0;
                    if (hasCustomClass)
                    {
                        System.Type type = null;
                        if (bStore)
                        {
                            // Store class names must contain a comma. Only the part before it is
                            // kept and joined with kStoreObjectsAssembly. With no comma, error is
                            // set; the lookup below may still find the type, but the row stays
                            // rejected.
                            string[] typeSplit = className.Split(new char[] { ',' });
                            if (typeSplit.Length < 2)
                            {
                                error = true;
                            }
                            else
                            {
                                type = System.Type.GetType(typeSplit[0] + kStoreObjectsAssembly);
                            }
                        }

                        // Fallback for base rows and for store types not found in the store
                        // assembly: the full CustomClassName string is resolved as given.
                        if (type == null)
                        {
                            type = Type.GetType(className);
                        }

                        if (type == null)
                        {
                            error = true;
                        }
                        else
                        {
                            object[] args = new object[] { enumValue };
                            ConstructorInfo constructor = type.GetConstructor(System.Type.GetTypeArray(args));
                            if (constructor == null)
                            {
                                error = true;
                            }
                            else
                            {
                                // The as cast yields null when the constructed object is not a
                                // Skill, and that rejects the row.
                                skill = constructor.Invoke(args) as Skill;
                                if (skill == null)
                                {
                                    error = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        skill = new Skill(enumValue);
                    }

                    if (!error)
                    {
                        // This data object is attached to the skill before any further column is
                        // read. The rest of the row fills it, and it becomes the template's
                        // descriptive data in the static table.
                        Skill.NonPersistableSkillData nonPersistableData = new Skill.NonPersistableSkillData();
                        skill.NonPersistableData = nonPersistableData;

                        // Determine the group id for the minimum required version
                        uint groupId = ResourceUtils.ProductVersionToGroupId(minimumVersion);

                        // Set the custom data for the skill
                        nonPersistableData.SkillProductVersion = minimumVersion;
                        // Names are stored as localization keys by prefixing the table path to the
                        // SkillName column.
                        nonPersistableData.Name = "Gameplay/Excel/Skills/SkillList:" + row.GetString("SkillName");
                        if (bStore)
                        {
                            // If the name localization string has not been updated, skip this skill.
                            // The user hasn't patched their game.
                            if (!Localization.HasLocalizationString(nonPersistableData.Name))
                            {
                                continue;
                            }
                        }
                        string skillDesc = row.GetString("SkillDescription");
                        // An empty description stays an empty string rather than becoming a bare
                        // prefix, so callers can test for no description.
                        nonPersistableData.Description = string.IsNullOrEmpty(skillDesc)
                            ? ""
                            : "Gameplay/Excel/Skills/SkillList:" + skillDesc;
                        // Defaults to 0 when the column is missing. With 0, the points array below
                        // is empty and the level-up array has a single slot.
                        nonPersistableData.MaxSkillLevel = row.GetInt("MaxSkillLevel", 0);
                        skill.Guid = enumValue;
                        nonPersistableData.ThoughtBalloonTopicString = row.GetString("ThoughtBalloonTopic");

                        string iconString = row.GetString("IconKey");
                        nonPersistableData.IconKey = ResourceKey.CreatePNGKey(iconString, groupId);

                        nonPersistableData.SkillUIIconKey =
                            ResourceKey.CreatePNGKey(row.GetString("SkillUIIcon"), groupId);

                        // We previously had the commodity in the XML, but then changed it so it sits with the skill itself.
                        string commodityString = row.GetString("Commodity");
                        // Only a non-None commodity goes into SkillCommodityMap. The value is also
                        // kept on the data, where AddDesireIfNecessary later uses a nonzero
                        // commodity to create a motive on the sim.
                        CommodityKind commNum = (CommodityKind)GetCommodity(commodityString, bStore);
                        nonPersistableData.Commodity = commNum;
                        if (commNum != CommodityKind.None)
                        {
                            // Add to the list of commodity mappings.
                            SkillCommodityMap[commNum] = enumValue;
                        }

                        if (bStore)
                        {
                            // A store Version such as "1.5" becomes 1.5, which is greater than the
                            // 0 every base row carries, so this row replaces the base template
                            // with the same guid.
                            skillVersion = System.Convert.ToDouble(row.GetString("Version"));
                        }
                        nonPersistableData.SkillVersion = skillVersion;

                        // Each true flag column adds one category. The checks are independent, so
                        // a skill may carry several categories at once.
                        if (row.GetBool("Physical"))
                        {
                            skill.AddCategoryToSkill(SkillCategory.Physical);
                        }
                        if (row.GetBool("Mental"))
                        {
                            skill.AddCategoryToSkill(SkillCategory.Mental);
                        }
                        if (row.GetBool("Musical"))
                        {
                            skill.AddCategoryToSkill(SkillCategory.Musical);
                        }
                        if (row.GetBool("Creative"))
                        {
                            skill.AddCategoryToSkill(SkillCategory.Creative);
                        }
                        if (row.GetBool("Artistic"))
                        {
                            skill.AddCategoryToSkill(SkillCategory.Artistic);
                        }
                        if (row.GetBool("Hidden"))
                        {
                            skill.AddCategoryToSkill(SkillCategory.Hidden);
                        }
                        if (row.GetBool("Certificate"))
                        {
                            skill.AddCategoryToSkill(SkillCategory.Certificate);
                        }
                        // Added as a new optional column, so need to verify exists first.
                        if (row.Exists("HiddenWithSkillProgress") && row.GetBool("HiddenWithSkillProgress") &&
                            skill.HasCategory(SkillCategory.Hidden))
                        {
                            // Reached only when the row is also Hidden, which is why the Hidden
                            // column is handled before this check.
                            skill.AddCategoryToSkill(SkillCategory.HiddenWithSkillProgress);
                        }
                        if (row.GetBool("CanDecay"))
                        {
                            skill.AddCategoryToSkill(SkillCategory.CanDecay);
                        }

                        // Set the points needed for the levels, although there is no level 1 at 0 points
                        int[] pointsForNextLevel = new int[skill.MaxSkillLevel];
                        // Each slot holds the running total of points needed to reach that level,
                        // not the cost of that level alone. Columns Level_1=100, Level_2=200 and
                        // Level_3=400 give [100, 300, 700], so slot n is the total for level n+1.
                        // A missing column adds 0, so its slot repeats the previous total.
                        // TimeToGainLevel indexes this array by the current level, and
                        // SetTakenClass reads slot 0.
                        int totalPointsForAllLevels = 0;
                        for (int i = 1; i <= skill.MaxSkillLevel; i++)
                        {
                            string levelkey = "Level_" + (i).ToString();
                            totalPointsForAllLevels += row.GetInt(levelkey, 0);
                            pointsForNextLevel[i - 1] = totalPointsForAllLevels;
                        }
                        nonPersistableData.PointsForNextLevel = pointsForNextLevel;

                        nonPersistableData.AlwaysDisplayLevelUpTns = row.GetBool("AlwaysDisplayTNS");

                        // Sized MaxSkillLevel + 1. Slot 0 is never filled, slots 1 to
                        // MaxSkillLevel-1 come from Level_2_Text up to the text of the last level,
                        // and the last slot holds Level_10_Text_Alternate. With MaxSkillLevel 10,
                        // slots 1 to 9 come from Level_2_Text to Level_10_Text and slot 10 from
                        // the alternate column.
                        string[] levelUpStrings = new string[skill.MaxSkillLevel + 1];
                        for (int i = 2; i <= skill.MaxSkillLevel; i++)
                        {
                            string levelUptext = "Level_" + (i).ToString() + "_Text";
                            levelUpStrings[i - 1] = row.GetString(levelUptext);
                            // Only non-empty texts get the localization prefix, so a level without
                            // text keeps an empty string.
                            if (levelUpStrings[i - 1] != string.Empty)
                            {
                                levelUpStrings[i - 1] = "Gameplay/Excel/Skills/SkillList:" + levelUpStrings[i - 1];
                            }

                        }

                        // The alternate column name is fixed at Level_10 whatever MaxSkillLevel
                        // is.
                        levelUpStrings[skill.MaxSkillLevel] = row.GetString("Level_10_Text_Alternate");
                        if (levelUpStrings[skill.MaxSkillLevel] != string.Empty)
                        {
                            levelUpStrings[skill.MaxSkillLevel] = "Gameplay/Excel/Skills/SkillList:" + levelUpStrings[skill.MaxSkillLevel];
                        }
                        nonPersistableData.LevelUpStrings = levelUpStrings;

                        // A custom class may name an extra sheet in the same XML data. A named
                        // sheet that is absent rejects the row. When no sheet is named, the
                        // class's own ParseSkillData still runs and receives null, and a false
                        // result from it also rejects the row.
                        if (hasCustomClass)
                        {
                            // Get the custom data
                            XmlDbTable data2 = null;
                            string customData = row.GetString("CustomDataSheet");
                            data.Tables.TryGetValue(customData, out data2);
                            if (data2 == null && customData.Length > 0)
                            {
                                error = true;
                                skill = null;
                            }
                            else if (!skill.ParseSkillData(data2))
                            {
                                error = true;
                                skill = null;
                            }
                        }

                        // These fields are written to the data object even after error was just
                        // set, since skill may be null here but nonPersistableData is not.
                        nonPersistableData.AvailableAgeSpecies =
                            ParserFunctions.ParseAllowableAgeSpecies(row, "AvailableAgeSpecies");

                        nonPersistableData.DreamsAndPromisesIcon = row.GetString("DreamsAndPromisesIcon");
                        nonPersistableData.DreamsAndPromisesIconKey =
                            ResourceKey.CreatePNGKey(nonPersistableData.DreamsAndPromisesIcon, groupId);

                        nonPersistableData.LogicSkillBoost = row.GetBool("LogicSkillBoost");

                        // Registration keeps one template per guid. A guid already present is
                        // replaced only when the new row's SkillVersion is strictly higher: a base
                        // template at 0 is replaced by a store row at 1.5, and a second row at 1.5
                        // is ignored. sSkillEnumValues learns the guid's label only on first
                        // registration.
                        if (!error)
                        {
                            if (sDictionary.ContainsKey((ulong)enumValue))
                            {
                                // Add it to the static hash, with an check for versioning.
                                if (sDictionary[(ulong)enumValue].SkillVersion < skill.SkillVersion)
                                {
                                    sDictionary[(ulong)enumValue] = skill;
                                }
                            }
                            else
                            {
                                sDictionary.Add((ulong)enumValue, skill);

                                // Update the super set skill enum values.
                                sSkillEnumValues.AddNewEnumValue(guid_key, enumValue);
                            }
                        }
                    }
                }
            }

            // Fatigue tuning comes from the base data only, so it is reparsed only on the
            // non-store pass. Store passes leave it as it was.
            if (!bStore)
            {
                // Parse fatigue tuning data.
                ParsePetSkillFatigueRates(data);
            }
        }

        public static void ParsePetSkillFatigueRates(XmlDbData data)
        {
            // Cleared first so that a reparse replaces the table rather than extending it. When
            // ProductVersion.EP5 is not installed or the table is missing, it stays empty.
            sPetSkillFatigueTuning.Clear();

            // This tuning is for pets.
            if (!GameUtils.IsInstalled(ProductVersion.EP5))
            {
                return;
            }

            // Get the tuning data.
            XmlDbTable petfatigueDatabase = null;
            data.Tables.TryGetValue("PetSkillFatigue", out petfatigueDatabase);
            if (petfatigueDatabase == null)
            {
                return;
            }
            // The fatigue rate could be set as a global rate: "DefaultTuning" applied to all pet species
            // Could also be set specifically for pets by species.

            CASAgeGenderFlags[] speciesToLookFor = new CASAgeGenderFlags[] {
                                                   CASAgeGenderFlags.Cat,
                                                   CASAgeGenderFlags.Dog,
                                                   CASAgeGenderFlags.LittleDog,
                                                   CASAgeGenderFlags.Horse};

            // Go through the file and fetch the data for each skill.
            foreach (XmlDbRow row in petfatigueDatabase.Rows)
            {
                // A DefaultTuning row is stored under SkillNames.None, and GetPetSkillFatigueRate
                // falls back to that entry for skills without their own row. Other names are
                // parsed as SkillNames, with None as the default when parsing fails.
                string skillName = row.GetString("SkillName");
                SkillNames name;
                if (skillName == "DefaultTuning")
                {
                    // This is the default tuning.
                    name = SkillNames.None;
                }
                else
                {
                    // Get the skill.
                    ParserFunctions.TryParseEnum<SkillNames>(skillName, out name, SkillNames.None);
                }
                // Rates are keyed by the bare species flag, which is what GetPetSkillFatigueRate
                // looks up from the sim's Species.
                Dictionary<CASAgeGenderFlags, float> fatigueRates = new Dictionary<CASAgeGenderFlags, float>();
                foreach (CASAgeGenderFlags ageGender in speciesToLookFor)
                {
                    // Adding the Adult bit gives one age-species flag per species, and its printed
                    // name minus "Adult" is the column read: when the converted flag prints as
                    // CatAdult, the column is Cat. A species is recorded only for the default row
                    // or when the skill's template lists that age-species.
                    CASAgeGenderFlags genderInvariant =
                        ageGender | CASAgeGenderFlags.Adult;
                    // Check to see if this pet species can have this skill.

                    CASAGSAvailabilityFlags checkFlags =
                        CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(genderInvariant);

                    if (name == SkillNames.None ||
                        ((checkFlags & SkillManager.GetStaticSkill(name).AvailableAgeSpecies) != 0))
                    {
                        // Valid skill and co-existing pet species.
                        string tuningName = checkFlags.ToString();
                        tuningName = tuningName.Replace("Adult", "");
                        float fatigueRate = row.GetFloat(tuningName);

                        fatigueRates.Add(ageGender, fatigueRate);
                    }
                }

                // One entry per row, keyed by the row's skill. Dictionary.Add throws on a key
                // already present, so each skill name, and DefaultTuning, may appear in only one
                // row.
                sPetSkillFatigueTuning.Add(name, fatigueRates);
            }
        }

        /// <summary>
        /// Typed lookup into the sim's own skills. It returns null both when the sim lacks the
        /// skill and when the skill is not of type T.
        /// </summary>
        public T GetSkill<T>(SkillNames name) where T : class
        {
            return GetElement(name) as T;
        }
        #endregion

        #region SkillsChangedCode
        [Persistable(false)]
        public delegate void SkillsChangedCallback(SkillNames guid);
        public event SkillsChangedCallback SkillsChanged;

        /// <summary>
        /// An owned skill is returned unchanged, so repeated calls add nothing. Otherwise the
        /// static template is cloned for this sim, initialized, registered through
        /// InternalAddElement and told it was added. If the fresh skill already has a level,
        /// SkillLeveledUp runs once. Returns null when no template exists for the guid.
        /// </summary>
        public Skill AddElement(SkillNames guid)
        {
            Skill value = GetElement(guid);
            if (value != null)
            {
                return value;
            }

            value = GetStaticSkillClone((ulong)guid);
            if (value != null)
            {
                value.InitSkill();
                InternalAddElement(guid, value);
                value.OnSkillAddition(false);
                if (value.SkillLevel > 0)
                {
                    value.SkillLeveledUp();
                }
            }

            return value;
        }

        /// <summary>
        /// Clones the template with this manager's SimDescription as the argument. Returns null
        /// when the guid has no template.
        /// </summary>
        private Skill GetStaticSkillClone(ulong guid)
        {
            Skill skill;
            if (!sDictionary.TryGetValue(guid, out skill))
            {
                return null;
            }
            return skill.Clone(ActorDescription);
        }

        /// <summary>
        /// The motive is created before the skill enters mValues. The skill is added before
        /// UpdateSkillUI because that method fetches it back by guid. mValues.Add throws on a guid
        /// already present, so callers remove or check first. Venue preferences are not refreshed
        /// while a character import is running.
        /// </summary>
        private void InternalAddElement(SkillNames guid, Skill skill)
        {
            AddDesireIfNecessary(Actor, skill);
            mValues.Add((ulong)guid, skill);
            UpdateSkillUI(guid);

            if (!CharacterImportOnGameLoad.InProgress)
            {
                MetaAutonomyManager.UpdatePreferredVenuesForSim(Actor);
            }
        }

        /// <summary>
        /// Empty override. Removal side effects such as dropping the motive are done in
        /// RemoveElement instead.
        /// </summary>
        protected override void OnRemoved(Skill value)
        {
        }

        /// <summary>
        /// The SkillNames overloads cast the guid to the ulong key that the base manager uses.
        /// </summary>
        public bool HasElement(SkillNames guid)
        {
            return base.HasElement((ulong)guid);
        }

        public Skill GetElement(SkillNames guid)
        {
            return base.GetElement((ulong)guid);
        }

        /// <summary>
        /// The motive is looked up from the static template rather than from the owned skill, and
        /// venue preferences are refreshed only outside character import.
        /// </summary>
        public void RemoveElement(SkillNames guid)
        {
            RemoveDesire(Actor, guid);
            base.RemoveElement((ulong)guid);

            if (!CharacterImportOnGameLoad.InProgress)
            {
                MetaAutonomyManager.UpdatePreferredVenuesForSim(Actor);
            }
        }

        public void RemoveAllElements()
        {
            // The keys are copied first because RemoveElement changes mValues, and a Dictionary
            // throws if it is modified while being enumerated.
            foreach (ulong guid in new List<ulong>(mValues.Keys))
            {
                RemoveElement((SkillNames)guid);
            }
        }

        public void ClearElements()
        {
            RemoveAllElements();
        }
        #endregion

        #region SkillGainCode
        /// <summary>
        /// Returns false without adding anything when the sim lacks the skill.
        /// StartGainAndAddSkillIfNeeded adds the skill first instead.
        /// </summary>
        public bool StartSkillGain(SkillNames name, float rate)
        {
            Skill value = GetElement(name);
            if (value != null)
            {
                value.StartSkillGain(rate);
                return true;
            }
            return false;
        }

        /// <summary>
        /// AddElement returns the owned skill or a fresh clone, so gain starts either way for a
        /// guid that has a template.
        /// </summary>
        public void StartGainAndAddSkillIfNeeded(SkillNames name, float rate)
        {
            Skill value = AddElement(name);
            value.StartSkillGain(rate);
        }

        /// <summary>
        /// Passes (false, true) as the extra arguments to Skill.StartSkillGain. addSkillIfNeeded
        /// chooses between adding the skill and requiring that the sim already owns it. Returns
        /// false only when no skill could be obtained.
        /// </summary>
        public bool StartGainWithoutSkillMeter(SkillNames name, float rate, bool addSkillIfNeeded)
        {
            Skill value = null;

            if (addSkillIfNeeded)
            {
                value = this.AddElement(name);
            }
            else
            {
                value = this.GetElement(name);
            }

            if (value != null)
            {
                value.StartSkillGain(rate, false, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both overloads return false when the sim lacks the skill. The second one passes the rate
        /// being stopped on to the skill.
        /// </summary>
        public bool StopSkillGain(SkillNames name)
        {
            Skill value = GetElement(name);
            if (value != null)
            {
                value.StopSkillGain();
                return true;
            }
            return false;
        }

        public bool StopSkillGain(SkillNames name, float rate)
        {
            Skill value = GetElement(name);
            if (value != null)
            {
                value.StopSkillGain(rate);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the sim lacks the skill; these point methods never add it.
        /// </summary>
        public void AddSkillPoints(SkillNames name, float numPoints)
        {
            Skill skill = GetElement(name);
            if (skill != null)
            {
                skill.AddPoints(numPoints);
            }
        }

        public void AddSkillPointsLevelClamped(SkillNames name, float numPoints, int skillLevelClamp)
        {
            Skill skill = GetElement(name);
            if (skill != null)
            {
                skill.AddSkillPointsLevelClamped(numPoints, skillLevelClamp);
            }
        }
        #endregion

        #region SkillModifierCode
        /// <summary>
        /// Add and subtract both go through ChangeSkillGainModifier, so equal and opposite calls
        /// cancel: +0.5 followed by SubtractFrom 0.5 leaves 0.
        /// </summary>
        public void AddToSkillGainModifier(SkillNames name, float amount)
        {
            ChangeSkillGainModifier(name, amount);
        }

        public void SubtractFromSkillGainModifier(SkillNames name, float amount)
        {
            ChangeSkillGainModifier(name, -amount);
        }
        /// <summary>
        /// Accumulates rather than sets: starting with no entry, calls with 0.25 and 0.5 leave
        /// 0.75. Only DebugSetSkillGainModifier overwrites a value.
        /// </summary>
        public void ChangeSkillGainModifier(SkillNames skill, float amount)
        {
            if (mSkillModifiers == null)
            {
                mSkillModifiers = new Dictionary<SkillNames, float>();
            }

            if (mSkillModifiers.ContainsKey(skill))
            {
                mSkillModifiers[skill] += amount;
            }
            else
            {
                mSkillModifiers.Add(skill, amount);
            }
        }

        /// <summary>
        /// Zero when no modifiers exist or the skill has no entry, so callers can use the result
        /// without checks.
        /// </summary>
        public float GetSkillGainModifier(SkillNames skill)
        {
            if (mSkillModifiers != null)
            {
                float mod = 0;
                if (mSkillModifiers.TryGetValue(skill, out mod))
                {
                    return mod;
                }
            }
            return 0;
        }

        public void DebugSetSkillGainModifier(SkillNames skill, float amount)
        {
            if (mSkillModifiers == null)
            {
                mSkillModifiers = new Dictionary<SkillNames, float>();
            }

            if (mSkillModifiers.ContainsKey(skill))
            {
                mSkillModifiers[skill] = amount;
            }
            else
            {
                mSkillModifiers.Add(skill, amount);
            }
        }

        /// <summary>
        /// Walks every registered guid and checks the static template's categories. The modifier
        /// therefore lands on every matching skill, whether or not the sim owns it.
        /// </summary>
        public void AddToCategoryGainModifier(SkillCategory cat, float amount)
        {
            foreach (SkillNames currSkill in sSkillEnumValues.GetValues())
            {
                Skill tempSkill = GetStaticSkill(currSkill);
                if ((tempSkill != null) && (tempSkill.HasCategory(cat)))
                {
                    ChangeSkillGainModifier(currSkill, amount);
                }
            }
        }

        public void SubtractFromCategoryGainModifier(SkillCategory cat, float amount)
        {
            AddToCategoryGainModifier(cat, -amount);
        }
        #endregion

        #region Misc
        /// <summary>
        /// Every owned skill advances by the elapsed sim minutes, and each receives the same
        /// OverallModifier.
        /// </summary>
        public void UpdateSkills(float simMinutesPassed)
        {
            foreach (Skill thisSkill in List)
            {
                thisSkill.UpdateSkill(simMinutesPassed, OverallModifier);
            }
        }

        public void UpdateSkillProgress(SkillNames name)
        {
            Skill value = GetElement(name);
            if (value != null)
            {
                value.UpdateProgress();
            }
        }

        /// <summary>
        /// Template lookup only. Returns null for an unregistered guid, so callers that dereference
        /// the result need a registered skill.
        /// </summary>
        public static Skill GetStaticSkill(SkillNames skillName)
        {
            Skill skill = null;
            sDictionary.TryGetValue((ulong)skillName, out skill);
            return skill;
        }

        /// <summary>
        /// -1 signals an unknown skill, which is distinct from a registered skill with a maximum of
        /// 0.
        /// </summary>
        public static int GetMaximumSupportedSkillLevel(SkillNames skillName)
        {
            Skill skill = null;
            if (sDictionary.TryGetValue((ulong)skillName, out skill))
            {
                return skill.MaxSkillLevel;
            }
            return -1;
        }

        /// <summary>
        /// False for an unknown skill. Otherwise the sim may learn the skill when its age-species
        /// flags share at least one bit with the template's AvailableAgeSpecies.
        /// </summary>
        public static bool SimCanLearnSkill(SkillNames skillName, SimDescription simDesc)
        {
            Skill skill = null;
            if (sDictionary.TryGetValue((ulong)skillName, out skill))
            {
                return SkillManager.SimCanLearnSkill(skill, simDesc);
            }
            return false;
        }

        public static bool SimCanLearnSkill(Skill skill, SimDescription simDesc)
        {
            CASAGSAvailabilityFlags temp = simDesc.GetCASAGSAvailabilityFlags();

            if (((temp & skill.AvailableAgeSpecies) != 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// -1 means the sim does not own the skill, which keeps it distinct from an owned skill at
        /// level 0.
        /// </summary>
        public int GetSkillLevel(SkillNames skill)
        {
            Skill actorSkill = GetElement(skill);
            if (actorSkill != null)
            {
                return actorSkill.SkillLevel;
            }
            return -1;
        }

        /// <summary>
        /// Falls back to SkillLevel.SkillDefault for an unowned skill.
        /// </summary>
        public SkillLevel GetSkillLevelParameterForJazzGraph(SkillNames skill)
        {
            Skill actorSkill = GetElement(skill);
            if (actorSkill != null)
            {
                return actorSkill.GetSkillLevelParameterForJazzGraph();
            }
            return SkillLevel.SkillDefault;
        }

        /// <summary>
        /// Divides the points still needed by the rate times the skill's gain multiplier, then
        /// multiplies by 60; since the rate is per hour, the result is in minutes. At level 1 with
        /// PointsForNextLevel[1] = 300 and 250 points, a rate of 30 and multiplier 1 give 50 * 60 /
        /// 30 = 100. Without the skill, the template's level and points are used. -1 means no
        /// estimate: a rate of zero or less, max level, or a multiplier not above 0.
        /// </summary>
        public float TimeToGainLevel(SkillNames skill, float estimatedRatePerHour)
        {
            Skill actorSkill = GetElement(skill);
            if (actorSkill == null)
            {
                actorSkill = GetStaticSkill(skill);
            }

            if ((estimatedRatePerHour > 0) && (!actorSkill.ReachedMaxLevel()))
            {
                float mult = actorSkill.ComputeSkillGainMod();
                if (mult > 0)
                {
                    float pointsNeeded = actorSkill.PointsForNextLevel[actorSkill.SkillLevel] - actorSkill.SkillPoints;
                    return pointsNeeded * 60f / (estimatedRatePerHour * mult);
                }
            }

            return -1.0f;
        }

        /// <summary>
        /// Returns whichever owned skill the dictionary enumerates first, which is not a defined
        /// order, or null when the sim owns none.
        /// </summary>
        public Skill GetTopElement()
        {
            IEnumerator<Skill> enumerator = mValues.Values.GetEnumerator();
            if (enumerator.MoveNext())
            {
                return enumerator.Current;
            }
            return null;
        }

        /// <summary>
        /// The meter refreshes for any sim, but SkillsChanged fires only for a selectable sim and
        /// only when the skill is visible in the UI. The skill must already be owned, because it is
        /// fetched back by guid.
        /// </summary>
        public void UpdateSkillUI(SkillNames guid)
        {
            if (mSkillMeter != null)
            {
                mSkillMeter.UpdateProgress(false);
            }

            // Check that user controls the sim has a skill journal and is not an NPC.
            bool displayNotification = (Actor != null) && Actor.IsSelectable;
            if (displayNotification &&
                (null != SkillsChanged))
            {
                Skill skill = GetElement(guid);
                if (skill.IsVisibleInUI())
                {
                    SkillsChanged(guid);
                }
            }
        }

        /// <summary>
        /// These three force helpers do nothing for an unowned skill, and
        /// ForceLevelUpRequirementsComplete then reports false.
        /// </summary>
        public void ForceGainPointsForLevelUp(SkillNames name)
        {
            Skill skill = GetElement(name);
            if (skill != null)
            {
                skill.ForceGainPointsForLevelUp();
            }
        }

        public bool ForceLevelUpRequirementsComplete(SkillNames name)
        {
            Skill skill = GetElement(name);
            return (skill != null) && skill.ForceLevelUpRequirementsComplete();
        }

        public void ForceDecayPointsForLevelDown(SkillNames name)
        {
            Skill skill = GetElement(name);
            if (skill != null)
            {
                skill.ForceDecayPointsForLevelDown();
            }
        }

        /// <summary>
        /// Forces the points for the next level of the specified skill if the Sim has not gained a level in it yet.
        /// If the skill does not exist on Sim descripton, the skill will be added.
        /// </summary>
        public void AddAutomaticSkill(SkillNames skillNames)
        {
            // Unlike AddElement, this path puts the clone straight into mValues. No motive is
            // created, no SkillsChanged or meter update happens, venues are not refreshed, and
            // OnSkillAddition receives true.
            Skill skill = GetElement(skillNames);

            if (skill == null)
            {
                skill = GetStaticSkill(skillNames).Clone(ActorDescription);
                if (skill == null)
                {
                    return;
                }

                skill.InitSkill();

                mValues.Add((ulong)skillNames, skill);

                skill.OnSkillAddition(true);
            }

            // Only for skills without any level yet.
            if (skill.SkillLevel == 0)
            {
                skill.ForceGainPointsForLevelUp();
            }
        }

        /// <summary>
        /// Paid for the class already
        /// </summary>
        public void SetPaidForClass(SkillNames skill)
        {
            // Records the paid-for state as false, meaning not yet taken. HasPaidForClass only
            // checks that the key exists.
            mSkillClassTracking.Add(skill, false);
        }

        /// <summary>
        ///     Adds all the relevant points needed to take the class now.
        /// </summary>
        public void SetTakenClass(SkillNames skill)
        {
            // The indexer adds or overwrites, so taking a class works whether or not it was paid
            // for first. An owned skill gains PointsForNextLevel[0], the cumulative total for
            // level 1 (100 when Level_1=100). An unowned skill goes through AddAutomaticSkill,
            // which forces the level-up points instead.
            mSkillClassTracking [ skill ] = true;

            Skill skillInstance = GetElement ( skill );
            if ( skillInstance == null )
            {
                AddAutomaticSkill ( skill );
                return;
            }

            skillInstance.AddPoints ( (float)skillInstance.PointsForNextLevel[0] );
        }

        public bool HasPaidForClass(SkillNames skill)
        {
            return mSkillClassTracking.ContainsKey(skill);
        }

        /// <summary>
        /// TryGetValue leaves ret false for a missing entry, so an unpaid class and a paid but
        /// untaken class both read false.
        /// </summary>
        public bool HasTakenClass(SkillNames skill)
        {
            bool ret = false;
            mSkillClassTracking.TryGetValue(skill, out ret);
            return ret;
        }

        /// <summary>
        /// True only for a class not yet taken whose template shares an age-species bit with the
        /// sim. It needs a created sim, because Actor is dereferenced.
        /// </summary>
        public bool CanTakeClass(SkillNames skill)
        {
            if (!HasTakenClass(skill))
            {
                Skill value = GetStaticSkill(skill);
                if (value != null)
                {
                    return ((value.AvailableAgeSpecies & Actor.SimDescription.GetCASAGSAvailabilityFlags()) != 0);
                }
            }
            return false;
        }

        /// <summary>
        /// Overwrites the whole sum directly rather than one of its parts, and refreshes the meter
        /// glow only on an actual change.
        /// </summary>
        public void SetDebugOverallSkillModifier(float value)
        {
            if (mOverallModifier != value)
            {
                mOverallModifier = value;
                GainRateChanged();
            }
        }

        public float OverallModifier
        {
            get
            {
                return mOverallModifier;
            }
        }

        /// <summary>
        /// Each modifier setter swaps its old part out of the sum and puts the new one in. With a
        /// sum of 0.5 and mood 0.2, setting mood to 0.3 gives 0.5 - 0.2 + 0.3 = 0.6. Setting the
        /// current value does nothing.
        /// </summary>
        public float MoodModifier
        {
            get
            {
                return mMoodModifier;
            }
            set
            {
                if (value != mMoodModifier)
                {
                    mOverallModifier = mOverallModifier - mMoodModifier;
                    mMoodModifier = value;
                    mOverallModifier = mOverallModifier + mMoodModifier;
                    GainRateChanged();
                }
            }
        }

        /// <summary>
        /// Same swap as MoodModifier. GainRateChanged runs inside the setter.
        /// </summary>
        public float BuffModifier
        {
            get
            {
                return mBuffModifier;
            }
            set
            {
                if (value != mBuffModifier)
                {
                    mOverallModifier = mOverallModifier - mBuffModifier;
                    mBuffModifier = value;
                    mOverallModifier = mOverallModifier + mBuffModifier;
                    GainRateChanged();
                }
            }
        }
        /// <summary>
        /// Goes through BuffModifier, so the reward replaces the current buff part of the sum
        /// instead of adding to it.
        /// </summary>
        public void SetSkillModifierFromProtestReward(float value)
        {
            if (this.BuffModifier != value)
            {
                this.BuffModifier = value;
                this.GainRateChanged();
            }
        }

        /// <summary>
        /// Replaces the sum outright, like SetDebugOverallSkillModifier. The mood, buff and robot
        /// parts keep their old values, so a later change to one part adjusts from this new sum.
        /// </summary>
        public void SetOverallSkillModifierFromTraitChips(float value)
        {
            if (mOverallModifier != value)
            {
                mOverallModifier = value;
                GainRateChanged();
            }
        }

        /// <summary>
        /// Same swap as MoodModifier. This part is persisted and added back into the sum in
        /// OnLoadFixup.
        /// </summary>
        public float RobotLearningModifier
        {
            get
            {
                return mRobotLearningModifier;
            }
            set
            {
                if (value != mRobotLearningModifier)
                {
                    mOverallModifier = mOverallModifier - mRobotLearningModifier;
                    mRobotLearningModifier = value;
                    mOverallModifier = mOverallModifier + mRobotLearningModifier;
                    GainRateChanged();
                }
            }
        }

        /// <summary>
        /// Returns the discount of the first listed member whose Handiness is at max level.
        /// Discounts are not summed across members, and 0 means no member qualifies.
        /// </summary>
        public static float GetHousholdBuildDiscount(List<Sim> famMembers)
        {
            foreach (Sim s in famMembers)
            {
                Handiness handiness = s.SkillManager.GetElement(SkillNames.Handiness) as Handiness;
                if (handiness != null && handiness.ReachedMaxLevel())
                {
                    return handiness.MaxSkillBuildDiscount;
                }
            }

            return 0;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Writes the full collection count, then a child block only for skills whose GetSkillHash
        /// is nonzero, so the count can exceed the number of blocks. Each block's key is
        /// kHashSkillGuid plus the guid as a uint. The block holds the concrete class name, the
        /// guid and the skill's own content.
        /// </summary>
        private void ExportSkillsHelper(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer, ICollection<Skill> skills)
        {
            if (skills == null)
            {
                return;
            }

            writer.WriteUint32(kHashNOfSkills, (uint)skills.Count);

            // MUST ITERATE OVER NON-ZERO SKILLS ONLY
            foreach (Skill skill in skills)
            {
                // uint addition wraps on overflow in the default unchecked context, and
                // ImportSkillsHelper forms the same key the same way.
                uint hashGuid = kHashSkillGuid + (uint)skill.Guid;

                if (skill.GetSkillHash() != 0)
                {
                    IPropertyStreamWriter skillchildwriter = writer.CreateChild(hashGuid);
                    // The assembly-qualified name lets import rebuild the same subclass through
                    // Type.GetType.
                    string assemblyQualifiedName = skill.GetType().AssemblyQualifiedName.ToString();
                    skillchildwriter.WriteString(kHashSkillClassName, assemblyQualifiedName);
                    skillchildwriter.WriteUint32(kHashSkillGuid, (uint)skill.Guid);
                    skill.ExportContent(resKeyTable, objIdTable, skillchildwriter);
                    writer.CommitChild();
                }
            }
        }

        /// <summary>
        /// Rather than reading blocks in sequence, probes a child block for each guid in
        /// sSkillEnumValues, so only skills registered before import are restored. A class that
        /// cannot be built falls back to plain Skill. A skill is kept only when its own
        /// ImportContent succeeds.
        /// </summary>
        private void ImportSkillsHelper(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader, IDictionary<ulong, Skill> skills)
        {
            if (skills == null)
            {
                return;
            }

            uint nOfSkills = 0;
            reader.ReadUint32(kHashNOfSkills, out nOfSkills, 0);

            foreach (SkillNames guidEnum in sSkillEnumValues.GetValues())
            {
                Skill skill = null;
                uint hashGuid = kHashSkillGuid + (uint)guidEnum;
                IPropertyStreamReader childReader = reader.GetChild(hashGuid);
                if (childReader != null)
                {
                    string skillclassname;
                    // Defaults to plain Skill's name when the block has no class name.
                    childReader.ReadString(kHashSkillClassName, out skillclassname, typeof(Skill).AssemblyQualifiedName.ToString());

                    uint hashskillguid;
                    childReader.ReadUint32(kHashSkillGuid, out hashskillguid, 0);

                    // Try to create the class indicated in the stream.
                    System.Type type = System.Type.GetType(skillclassname);
                    if (type != null)
                    {
                        object[] args = new object[] { (SkillNames)hashskillguid };
                        ConstructorInfo constructor = type.GetConstructor(System.Type.GetTypeArray(args));
                        if (constructor != null)
                        {
                            skill = constructor.Invoke(args) as Skill;
                        }
                    }

                    // Fall back to the Skill class if there was some issue with the specialized creation.
                    if (skill == null && hashskillguid != 0)
                    {
                        skill = new Skill((SkillNames)hashskillguid);
                    }

                    // skills.Add throws on a guid already present, so the target collection must
                    // not already hold these guids. CreateSkillJournalInfo runs only after the
                    // owner is set.
                    if (skill != null && skill.ImportContent(resKeyTable, objIdTable, childReader))
                    {
                        // Some really old saves where sim descriptions were saved without a skillowner populated.
                        skill.SkillOwner = mSimDescription;
                        skill.CreateSkillJournalInfo();
                        skills.Add((ulong)hashskillguid, skill);
                    }
                }
            }
        }

        /// <summary>
        /// Writes two parallel arrays paired by index: guids narrowed to ushort under
        /// kHashSkillModifiers, and values under kHashSkillModifiersCount. Nothing is written when
        /// no modifiers exist.
        /// </summary>
        private bool ExportSkillGainMods(IPropertyStreamWriter writer)
        {
            if (mSkillModifiers == null)
            {
                return true;
            }

            ushort[] skillNames = new ushort[mSkillModifiers.Count];
            float[] skillMods = new float[mSkillModifiers.Count];
            int index = 0;
            foreach (KeyValuePair<SkillNames, float> pair in mSkillModifiers)
            {
                skillNames[index] = (ushort)pair.Key;
                skillMods[index] = pair.Value;
                index++;
            }

            writer.WriteUint16(kHashSkillModifiers, skillNames);
            writer.WriteFloat(kHashSkillModifiersCount, skillMods);

            return true;
        }

        /// <summary>
        /// Reads the two arrays back, pairs them by index and widens each guid from ushort. Each
        /// value goes through AddToSkillGainModifier, so entries already present are summed rather
        /// than replaced.
        /// </summary>
        private bool ImportSkillGainMods(IPropertyStreamReader reader)
        {
            if (mSkillModifiers == null)
            {
                mSkillModifiers = new Dictionary<SkillNames, float>();
            }

            ushort[] skillNames;
            reader.ReadUint16(kHashSkillModifiers, out skillNames);

            float[] skillMods;
            reader.ReadFloat(kHashSkillModifiersCount, out skillMods);

            for (int index = 0; index < skillNames.Length; index++)
            {
                float mod = skillMods[index];
                SkillNames skillName = (SkillNames)skillNames[index];

                this.AddToSkillGainModifier(skillName, mod);
            }

            return true;
        }

        /// <summary>
        /// Shows at most one meter per manager. An EP11 bot without the TVCM chip gets none, and a
        /// request for the skill already being metered keeps the current meter. Otherwise a new
        /// meter starts only for a created sim whose skill the owner can acquire, and it receives
        /// the current OverallModifier.
        /// </summary>
        internal void ShowSkillMeter(Skill skill, bool showSkillMeterEvenForNpc)
        {
            // EP11 bots come with the Educated trait which means they start off with a bunch of skills they
            // shouldn't have. This next if statement prevents the skill journal from displaying skill gains
            // for EP11 bots that don't have the TVCM chip.
            if (this.Actor != null && this.Actor.IsEP11Bot && this.Actor.SimDescription != null
                && this.Actor.SimDescription.TraitChipManager != null
                && !this.Actor.SimDescription.TraitChipManager.HasElement((ulong)TraitChipNames.TVCM))
            {
                return;
            }

            // Only create a new SkillMeter if the old skill meter is a different skill.
            if (mSkillMeter != null && mSkillMeter.SkillBeingGainedName == skill.Name)
            {
                return;
            }

            if (Actor != null && skill.OwnerCanAcquireSkill())
            {
                SkillMeter skillMeter =
                    SkillMeter.StartSkillGain(Actor, skill, OverallModifier, showSkillMeterEvenForNpc);
                mSkillMeter = skillMeter;
            }
        }

        /// <summary>
        /// Called after any change to the overall sum so the running meter's glow follows it. Does
        /// nothing when there is no meter.
        /// </summary>
        internal void GainRateChanged()
        {
            if (mSkillMeter != null)
            {
                mSkillMeter.UpdateGainRateGlow(OverallModifier);
            }
        }

        /// <summary>
        /// Clearing the field lets the next ShowSkillMeter start a fresh meter, even for the same
        /// skill.
        /// </summary>
        internal void HideSkillMeter()
        {
            if (mSkillMeter != null)
            {
                mSkillMeter.HideMeter();
                mSkillMeter = null;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Counts owned skills only, not the stashed robot-learned ones.
        /// </summary>
        public int NumSkillsSimHas
        {
            get { return mValues.Count; }
        }

        /// <summary>
        /// Returns every registered template, not this sim's skills.
        /// </summary>
        public static IEnumerable<Skill> SkillDictionary
        {
            get
            {
                return sDictionary.Values;
            }
        }

        public SimDescription ActorDescription
        {
            get
            {
                return mSimDescription;
            }
        }

        /// <summary>
        /// Null when mSimDescription or its CreatedSim is null. Many methods here check this before
        /// using it.
        /// </summary>
        private Sim Actor
        {
            get
            {
                if (mSimDescription != null)
                {
                    return mSimDescription.CreatedSim;
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a new list on each read, holding only the skills visible in the UI.
        /// SkillJournalEntries does the same with the journal visibility test.
        /// </summary>
        public List<ISkillJournalEntry> SkillPanelEntries
        {
            get
            {
                List<ISkillJournalEntry> skillPanelEntries = new List<ISkillJournalEntry>(mValues.Count);
                foreach (Skill item in List)
                {
                    if (item.IsVisibleInUI())
                    {
                        skillPanelEntries.Add(item);
                    }
                }
                return skillPanelEntries;
            }
        }

        public List<ISkillJournalEntry> SkillJournalEntries
        {
            get
            {
                List<ISkillJournalEntry> skillPanelEntries = new List<ISkillJournalEntry>(mValues.Count);
                foreach (Skill item in List)
                {
                    if (item.IsVisibleInJournal())
                    {
                        skillPanelEntries.Add(item);
                    }
                }
                return skillPanelEntries;
            }
        }

        public SkillMeter SkillMeter
        {
            get
            {
                return mSkillMeter;
            }
        }
        #endregion

        #region IDnPExportable Members

        /// <summary>
        /// Wraps each owned skill's own DnPExport output in one Skills element.
        /// </summary>
        public void DnPExport(CustomXmlWriter writer)
        {
            writer.WriteStartElement("Skills");

            foreach (Skill skill in List)
            {
                skill.DnPExport(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// True for an unknown guid as well as for a template that is hidden for this sim's
        /// age-species.
        /// </summary>
        public bool IsHiddenSkill(SkillNames skill)
        {
            Skill staticSkill = GetStaticSkill(skill);
            return ((staticSkill == null) || staticSkill.IsHiddenSkill(ActorDescription.GetCASAGSAvailabilityFlags()));
        }

        #endregion

        #region IExportableContent Members

        /// <summary>
        /// Vampire skill modifiers are removed before saving in two cases: a vampire description
        /// with no created sim at night, or a created sim carrying the VampiricVigor buff. Sections
        /// are then written in order: owned skills, the robot stash in its own child block when
        /// present, and the gain modifiers. Always returns true.
        /// </summary>
        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            if (Actor == null)
            {
                if (mSimDescription.IsVampire && SimClock.IsNightTime())
                {
                    OccultVampire.RemoveVampireSkillModifiers(this);
                }
            }
            else if (Actor.BuffManager.HasElement(BuffNames.VampiricVigor))
            {
                OccultVampire.RemoveVampireSkillModifiers(this);
            }

            ExportSkillsHelper(resKeyTable, objIdTable, writer, mValues.Values);

            if (mRobotLearnedSkills != null)
            {
                IPropertyStreamWriter skillchildwriter = writer.CreateChild(kHashSkillRobotOverrides);
                ExportSkillsHelper(resKeyTable, objIdTable, skillchildwriter, mRobotLearnedSkills.Values);
                writer.CommitChild();
            }

            ExportSkillGainMods(writer);

            return true;
        }

        /// <summary>
        /// Reads the same sections back in the same order. The robot stash dictionary is created
        /// only when its block exists, and gain modifiers are summed onto any that are already
        /// present.
        /// </summary>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            ImportSkillsHelper(resKeyTable, objIdTable, reader, mValues);

            IPropertyStreamReader robotReader = reader.GetChild(kHashSkillRobotOverrides);
            if (robotReader != null)
            {
                if (mRobotLearnedSkills == null)
                {
                    mRobotLearnedSkills = new Dictionary<ulong, Skill>();
                }
                ImportSkillsHelper(resKeyTable, objIdTable, robotReader, mRobotLearnedSkills);
            }

            ImportSkillGainMods(reader);

            return true;
        }

        /// <summary>
        /// True only for an EP11 bot's skill other than Future that sits at its max level with zero
        /// points.
        /// </summary>
        public bool IsRobotOverrideSkill(Skill skill)
        {
            bool retVal = (skill.Guid != SkillNames.Future); // Future isn't one of the skills the robot keeps vs learns
            retVal &= (skill.SkillLevel == skill.MaxSkillLevel) && (skill.SkillPoints == 0);
            retVal &= mSimDescription.IsEP11Bot;

            return retVal;
        }

        /// <summary>
        /// Without a stash, the test is a level above 0 and points above 0. Once a stash exists,
        /// membership in it alone decides. Either way the result is false for a sim that is not an
        /// EP11 bot.
        /// </summary>
        public bool IsRobotLearnedSkill(Skill skill)
        {
            bool retVal = (skill.SkillLevel > 0) && (skill.SkillPoints > 0);
            if (mRobotLearnedSkills != null)
            {
                retVal = mRobotLearnedSkills.ContainsKey((ulong)skill.Guid);
            }
            retVal &= mSimDescription.IsEP11Bot;

            return retVal;
        }

        public static bool IsValidDnPSkill(SkillNames skill, CASAgeGenderFlags skillOwnerSpecies)
        {
            return IsValidDnPSkill(skill, skillOwnerSpecies, false);
        }

        /// <summary>
        /// Each owner species maps to its adult and elder flags, and humans map to teen through
        /// elder. Any other value maps to None and fails the test. The skill must be registered,
        /// not Hidden unless includeHidden is set, and available to one of those flags.
        /// </summary>
        public static bool IsValidDnPSkill(SkillNames skill, CASAgeGenderFlags skillOwnerSpecies, bool includeHidden)
        {
            // Get the skill
            Skill tempSkill = SkillManager.GetStaticSkill(skill);

            // Get the skill owner's age/species availability
            CASAGSAvailabilityFlags testAvailabilityFlags = CASAGSAvailabilityFlags.None;
            switch (skillOwnerSpecies)
            {
                case CASAgeGenderFlags.Cat:
                    testAvailabilityFlags = CASAGSAvailabilityFlags.CatAdult | CASAGSAvailabilityFlags.CatElder;
                    break;
                case CASAgeGenderFlags.Dog:
                    testAvailabilityFlags = CASAGSAvailabilityFlags.DogAdult | CASAGSAvailabilityFlags.DogElder;
                    break;
                case CASAgeGenderFlags.Horse:
                    testAvailabilityFlags = CASAGSAvailabilityFlags.HorseAdult | CASAGSAvailabilityFlags.HorseElder;
                    break;
                case CASAgeGenderFlags.LittleDog:
                    testAvailabilityFlags = CASAGSAvailabilityFlags.LittleDogAdult | CASAGSAvailabilityFlags.LittleDogElder;
                    break;
                case CASAgeGenderFlags.Human:
                    testAvailabilityFlags = CASAGSAvailabilityFlags.HumanTeen | CASAGSAvailabilityFlags.HumanYoungAdult
                        | CASAGSAvailabilityFlags.HumanAdult | CASAGSAvailabilityFlags.HumanElder;
                    break;
            }

            // Check to see if the skill can be displayed as something player controllable
            if (tempSkill != null)
            {
                if ((includeHidden) || (!tempSkill.HasCategory(SkillCategory.Hidden)))
                {
                    if (CASAGSAvailabilityFlags.None != (tempSkill.AvailableAgeSpecies & testAvailabilityFlags))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Owned at level 1 or higher. An owned skill at level 0 counts as not visible.
        /// </summary>
        public bool IsPlayerVisible(SkillNames skillName)
        {
            Skill skill = GetElement(skillName);
            return ((skill != null) && (skill.SkillLevel >= 1));
        }

        // Should be called anytime a Sim resets en masse (into a new lot)
        public void DoReset()
        {
            // Owned skills and stashed robot skills are both reset.
            foreach (Skill currSkill in mValues.Values)
            {
                currSkill.DoReset();
            }

            if (mRobotLearnedSkills != null)
            {
                foreach (Skill currSkill in mRobotLearnedSkills.Values)
                {
                    currSkill.DoReset();
                }
            }
        }

        /// <summary>
        /// For each skill the other manager owns, a missing local skill is cloned from its template
        /// and registered, with its motive and UI update, before merging. The modifiers are then
        /// taken by reference, so both managers share one dictionary object afterwards.
        /// </summary>
        public void MergeTravelData(SkillManager skillManager)
        {
            foreach (KeyValuePair<ulong, Skill> pair in skillManager.mValues)
            {
                Skill skill = this.GetElement(pair.Key);
                if (skill == null)
                {
                    skill = this.GetStaticSkillClone(pair.Key);
                    this.InternalAddElement((SkillNames)pair.Key, skill);
                }
                skill.MergeTravelData(pair.Value);
            }

            mSkillModifiers = skillManager.mSkillModifiers;
        }

        /// <summary>
        /// Returns true as soon as one non-hidden skill with a positive gain rate is below its max
        /// level.
        /// </summary>
        public bool IsGainingAnyVisibleNonMaxedSkill()
        {
            foreach (Skill skill in List)
            {
                if ((!skill.IsHiddenSkill()) && (skill.SkillGainRate > 0.0f))
                {
                    if (skill.SkillLevel < skill.MaxSkillLevel)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Return the rate at which the skills that this Sim is
        /// gaining affect their fatigue.
        /// </summary>
        public float GetPetSkillFatigueRate()
        {
            float fatigueRate = 0.0f;
            // Count up all the skills affecting the fatigue rate. Since every
            // skill is gained at a different rate depending upon things like
            // Pet Prowess multipers or bonuses while enjoying/protestinjg, we
            // track the inverse of the rate since the rates is a inverse function
            // (modifies the time between motive decays).
            foreach (Skill skill in List)
            {
                // Take into account the status bits about whether the skill is being
                // progressed or not as well as whether the skill is hidden or visible.
                // Hidden skills don't count.
                if ((!skill.IsHiddenSkill()) && (skill.SkillGainRate > 0))
                {
                    float fatigue = 0.0f;
                    Dictionary<CASAgeGenderFlags, float> fatigueData;
                    // A skill without its own row uses the DefaultTuning entry stored under None.
                    if (!sPetSkillFatigueTuning.TryGetValue(skill.Guid, out fatigueData))
                    {
                        sPetSkillFatigueTuning.TryGetValue(SkillNames.None, out fatigueData);
                    }

                    // A species absent from the tuning leaves fatigue at 0, and such skills drop
                    // out below.
                    fatigueData.TryGetValue(Actor.SimDescription.Species, out fatigue);
                    // Racing skills whose IsEnduranceEquine is true add nothing. Other Racing
                    // skills are scaled by the Racing multiplier for their level.
                    Racing historicalRacing = skill as Racing;
                    if (historicalRacing != null)
                    {
                        if (historicalRacing.IsEnduranceEquine())
                        {
                            fatigue = 0.0f;
                        }
                        else
                        {
                            fatigue *= Racing.GetMotiveDecayMultiplier(historicalRacing.SkillLevel);
                        }
                    }

                    if (fatigue != 0.0f)
                    {
                        // Rates combine like parallel resistances: 2 and 4 give 1/2 + 1/4 = 0.75,
                        // and inverting that yields about 1.33.
                        float multiplier = 1.0f / fatigue;
                        fatigueRate += multiplier;
                    }
                }
            }

            // With no contributing skill the sum stays 0 and is returned as 0, because the
            // multiplier below only scales it.
            if (fatigueRate != 0.0f)
            {
                fatigueRate = 1.0f / fatigueRate;
            }

            // The running interaction may scale the result. This needs a created sim, because
            // Actor is dereferenced.
            IProvidesPetSkillFatigueMultiplier fatigueMultiplierProvider =
                Actor.InteractionQueue.RunningInteraction as IProvidesPetSkillFatigueMultiplier;
            if (fatigueMultiplierProvider != null)
            {
                fatigueRate *= fatigueMultiplierProvider.GetPetSkillFatigueMultiplier();
            }
            return fatigueRate;
        }

        /// <summary>
        /// Picks by enumeration position over mValues. Returns null when nothing is owned and the
        /// only skill when one is owned.
        /// </summary>
        public Skill GetRandomSkillSimHas()
        {
            int numSkillsAvailable = this.NumSkillsSimHas;
            if (numSkillsAvailable == 0)
            {
                return null;
            }

            int skillToPick = 0;
            if (numSkillsAvailable > 1)
            {
                // RandomUtil.GetInt(n) is used as an inclusive upper bound elsewhere in this file
                // (count - 1), so the same bound is used here to stay within the last index.
                skillToPick = RandomUtil.GetInt(numSkillsAvailable - 1);
            }

            int i = 0;
            foreach (Skill currSkill in mValues.Values)
            {
                if (i == skillToPick)
                {
                    return currSkill;
                }

                ++i;
            }

            return null;
        }

        public Skill GetRandomVisibleSkillSimHas()
        {
            return GetRandomVisibleSkillSimHas(new List<SkillNames>());
        }

        public Skill GetRandomVisibleSkillSimHas(SkillNames skillToOmit)
        {
            List<SkillNames> skillsToOmit = new List<SkillNames>();
            skillsToOmit.Add(skillToOmit);

            return GetRandomVisibleSkillSimHas(skillsToOmit);
        }

        /// <summary>
        /// Hidden skills and any guid in skillsToOmit are excluded before picking, and the result
        /// is null when nothing remains. The overloads above pass an empty list or a one-item list.
        /// </summary>
        public Skill GetRandomVisibleSkillSimHas(List<SkillNames> skillsToOmit)
        {
            int numSkillsAvailable = this.NumSkillsSimHas;
            if (numSkillsAvailable == 0)
            {
                return null;
            }

            List<Skill> skillsSimHas = new List<Skill>();

            foreach (Skill currSkill in mValues.Values)
            {
                if (!(currSkill.IsHiddenSkill() || skillsToOmit.Contains(currSkill.Guid)))
                {
                    skillsSimHas.Add(currSkill);
                }
            }

            if (skillsSimHas.Count == 0)
            {
                return null;
            }

            int skillToPick = 0;
            if (skillsSimHas.Count > 1)
            {
                skillToPick = RandomUtil.GetInt(skillsSimHas.Count - 1);
            }

            return skillsSimHas[skillToPick];
        }

        /// <summary>
        /// A template is eligible when the sim does not own it, its age-species flags overlap the
        /// sim's, and it is not hidden for those flags. One is picked and added through AddElement,
        /// so the returned skill is the sim's new clone. Returns null when nothing is eligible.
        /// </summary>
        public Skill AddRandomVisibleSkill()
        {
            List<Skill> eligibleSkills = new List<Skill>();

            CASAGSAvailabilityFlags simAvailability = mSimDescription.GetCASAGSAvailabilityFlags();
            foreach (Skill currSkill in SkillManager.SkillDictionary)
            {
                if ((!this.HasElement(currSkill.Guid)) &&
                    (CASAGSAvailabilityFlags.None != (currSkill.AvailableAgeSpecies & simAvailability)) &&
                    (!currSkill.IsHiddenSkill(simAvailability)))
                {
                    eligibleSkills.Add(currSkill);
                }
            }

            int count = eligibleSkills.Count;
            if (count == 0)
            {
                return null;
            }

            int index = RandomUtil.GetInt(count - 1);
            SkillNames skillName = eligibleSkills[index].Guid;

            Skill sim = AddElement(skillName);

            return sim;
        }

        /// <summary>
        /// Compares this manager's last fire time with the shared stopwatch. With a duration of
        /// 1.0, a fire at 10.0 blocks until elapsed time passes 11.0, so 10.5 returns false and
        /// 11.2 returns true. Because the last time starts at 0, the first call returns true once
        /// the stopwatch has run past the duration.
        /// </summary>
        public bool CanFireAnotherInfluenceSkillGainEffect()
        {
            if (mStopWatch == null)
            {
                mStopWatch = StopWatch.Create(StopWatch.TickStyles.Seconds);
                mStopWatch.Restart();
            }

            float currTime = mStopWatch.GetElapsedTimeFloat();

            if ((currTime - mLastInfluenceEffectTime) > kInfluenceSkillGainEffectDuration)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Records the current elapsed time for CanFireAnotherInfluenceSkillGainEffect. Creates the
        /// shared stopwatch if needed so both methods read the same clock.
        /// </summary>
        public void SetInfluenceSkillGainEffectFired()
        {
            if (mStopWatch == null)
            {
                mStopWatch = StopWatch.Create(StopWatch.TickStyles.Seconds);
                mStopWatch.Restart();
            }

            mLastInfluenceEffectTime = mStopWatch.GetElapsedTimeFloat();
        }

        /// <summary>
        /// Only a skill with points is stashed. Removing before adding replaces an earlier copy,
        /// since Dictionary.Add throws on a key already present. Returns whether the skill was
        /// stashed.
        /// </summary>
        private bool TryAddRobotLearnedSkill(Skill skill)
        {
            bool retVal = false;
            if ((skill != null) && (skill.SkillPoints > 0))
            {
                if (mRobotLearnedSkills == null)
                {
                    mRobotLearnedSkills = new Dictionary<ulong, Skill>();
                }

                mRobotLearnedSkills.Remove((ulong)skill.Guid);
                mRobotLearnedSkills.Add((ulong)skill.Guid, skill);
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Stashes the sim's current skill when it has points, then replaces it with a fresh
        /// template clone set to max level. RemoveElement must run first because the Add inside
        /// InternalAddElement rejects a guid already owned. Only Future also gets SkillLeveledUp.
        /// </summary>
        public void AddRobotOverrideSkill(SkillNames skillName)
        {
            Skill currSkill = GetElement(skillName);
            TryAddRobotLearnedSkill(currSkill);

            currSkill = GetStaticSkillClone((ulong)skillName);

            if (currSkill != null)
            {
                RemoveElement(skillName);

                currSkill.InitSkill();
                currSkill.SkillLevel = currSkill.MaxSkillLevel;
                InternalAddElement(skillName, currSkill);
                currSkill.OnSkillAddition(true);

                if (skillName == SkillNames.Future)
                {
                    currSkill.SkillLeveledUp();
                }
            }
        }

        /// <summary>
        /// Drops the override and puts the stashed skill back only for a sim with the Educated
        /// trait. The stash entry itself is kept.
        /// </summary>
        public void RemoveRobotOverrideSkill(SkillNames skillName)
        {
            this.RemoveElement(skillName);

            bool hasTraitEducated = mSimDescription.TraitManager.HasElement((ulong)TraitNames.Educated);
            if (hasTraitEducated && (mRobotLearnedSkills != null))
            {
                Skill skill;
                if (mRobotLearnedSkills.TryGetValue((ulong)skillName, out skill))
                {
                    InternalAddElement(skillName, skill);
                }
            }
        }

        /// <summary>
        /// Restores stashed skills that the sim lacks or holds at level 0. Each restore removes the
        /// current skill before InternalAddElement adds the stashed one.
        /// </summary>
        public void AddRobotLearnedSkills()
        {
            if (mRobotLearnedSkills == null)
            {
                return;
            }

            // collect skills to reconstitute while loop is iterating mRobotLearnedSkills
            List<Skill> skills = new List<Skill>();

            foreach (Skill skill in mRobotLearnedSkills.Values)
            {
                Skill existingSkill = GetElement(skill.Guid);
                if ((existingSkill == null) || (existingSkill.SkillLevel == 0))
                {
                    Skill currSkill;
                    if (mRobotLearnedSkills.TryGetValue((ulong)skill.Guid, out currSkill))
                    {
                        skills.Add(currSkill);
                    }
                }
            }

            foreach (Skill currSkill in skills)
            {
                this.RemoveElement(currSkill.Guid);
                InternalAddElement(currSkill.Guid, currSkill);
            }
        }

        /// <summary>
        /// Works in two passes. Every owned skill with points is stashed while List is walked, and
        /// those skills are removed afterwards, so the owned set does not change during the walk.
        /// Skills with no points stay owned.
        /// </summary>
        public void RemoveRobotLearnedSkills()
        {
            List<Skill> skills = new List<Skill>();

            foreach (Skill skill in List)
            {
                if (TryAddRobotLearnedSkill(skill))
                {
                    skills.Add(skill);
                }
            }

            foreach (Skill currSkill in skills)
            {
                this.RemoveElement(currSkill.Guid);
            }
        }

        /// <summary>
        /// Raises SkillsChanged with None, meaning no single skill, and reselects the sim only when
        /// it is the selected actor.
        /// </summary>
        public void RobotSkillsChanged()
        {
            if (SkillsChanged != null)
            {
                SkillsChanged(SkillNames.None);
            }

            if ((mSimDescription.CreatedSim != null) && (mSimDescription.CreatedSim == PlumbBob.SelectedActor))
            {
                // refresh gameplay tints on bot skill change.
                PlumbBob.SelectActor(mSimDescription.CreatedSim);
            }
        }
        #endregion

        #region Construction and load fixup
        /// <summary>
        /// The parameterless constructor leaves mSimDescription null, so the Actor property then
        /// yields null.
        /// </summary>
        protected SkillManager()
        {
        }

        /// <summary>
        /// Only the first manager creates the shared stopwatch; later managers reuse it.
        /// </summary>
        public SkillManager(SimDescription description)
        {
            mSimDescription = description;

            // get time relative to current tick cts...skill gain rate is {points/simhours}
            if (mStopWatch == null)
            {
                mStopWatch = StopWatch.Create(StopWatch.TickStyles.Seconds);
                mStopWatch.Restart();
            }
        }

        /// <summary>
        /// Skills whose own OnLoadFixup fails are removed from the owned set, along with their
        /// motives, and from the stash. They are collected first so neither collection changes
        /// mid-walk. The same list is cleared and reused for the stash.
        /// </summary>
        public void OnLoadFixup()
        {
            List<Skill> toBeRemoved = new List<Skill>();

            foreach (Skill skill in List)
            {
                if (!skill.OnLoadFixup())
                {
                    toBeRemoved.Add(skill);
                }
            }

            foreach (Skill skill in toBeRemoved)
            {
                this.RemoveElement(skill.Guid);
            }

            toBeRemoved.Clear();

            if (mRobotLearnedSkills != null)
            {
                foreach (Skill skill in mRobotLearnedSkills.Values)
                {
                    if (!skill.OnLoadFixup())
                    {
                        toBeRemoved.Add(skill);
                    }
                }

                foreach (Skill skill in toBeRemoved)
                {
                    mRobotLearnedSkills.Remove((ulong)skill.Guid);
                }

                toBeRemoved.Clear();
            }

            // A null dictionary means none was saved. When a trait manager exists, the dictionary
            // is recreated empty and refilled through each trait's skill gain modifiers.
            if (mSkillModifiers == null)
            {
                TraitManager traitManager = mSimDescription.TraitManager;

                if (traitManager != null)
                {
                    mSkillModifiers = new Dictionary<SkillNames, float>();

                    foreach (Trait currTrait in traitManager.List)
                    {
                        traitManager.AddTraitSkillGainModifiers(mSimDescription, currTrait.Guid);
                    }
                }
            }

            // The sum is rebuilt after the modifiers and reset to 0 first, so repeated calls do
            // not add the parts twice. Mood is not persisted and contributes 0.
            mOverallModifier = 0;

            if (mBuffModifier != 0)
            {
                mOverallModifier += mBuffModifier;
            }

            if (mRobotLearningModifier != 0)
            {
                mOverallModifier += mRobotLearningModifier;
            }
        }

        /// <summary>
        /// Recreates the motive for every owned skill on the given sim.
        /// </summary>
        public void AddDesires(Sim s)
        {
            foreach (Skill skill in List)
            {
                AddDesireIfNecessary(s, skill);
            }
        }

        /// <summary>
        /// A motive is created only when there is a sim, the skill has template data and its
        /// commodity is nonzero.
        /// </summary>
        private void AddDesireIfNecessary(Sim s, Skill newSkill)
        {
            if (s != null && newSkill != null && newSkill.NonPersistableData != null)
            {
                if (newSkill.Commodity != 0)
                {
                    s.Autonomy.Motives.CreateMotive(s, s.Autonomy.InteractionScorer, newSkill.Commodity);
                }
            }
        }

        /// <summary>
        /// Uses the template's commodity, so it does not depend on the owned skill still being
        /// present. An unknown guid or a null sim does nothing.
        /// </summary>
        public void RemoveDesire(Sim Actor, SkillNames guid)
        {
            Skill skill = null;
            sDictionary.TryGetValue((ulong)guid, out skill);
            if (skill == null || Actor == null)
            {
                return;
            }

            if (skill.Commodity != 0 && Actor != null)
            {
                Actor.Autonomy.Motives.RemoveMotive(skill.Commodity);
            }
        }
        #endregion
    }
}
