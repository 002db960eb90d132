/*
 * Loads the celebrity tuning spreadsheet into static lookup tables and answers point and rejection
 * queries from them. ParseCelebrityData reads six named tabs. Only when all six exist does it pass
 * each tab to a parser, which lazily creates and fills one or more static collections. Rows that
 * fail to parse are skipped, and in most keyed tables the first row for a key wins. The query
 * methods read those collections and fall back to 0 or null when a collection was never filled, so
 * their answers mean something only after parsing has run.
 */
using System;
using System.Text;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using Sims3.UI;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.CelebritySystem
{
    [Persistable(false)]
    internal class CelebrityUtil
    {
        /// <summary>
        /// Name handed to XmlDbData.ReadData; public so other code can refer to the same
        /// spreadsheet.
        /// </summary>
        public const string kSpreadsheetName = "Celebrity";

        /// <summary>
        /// Column names of the Levels tab, one row per celebrity level.
        /// </summary>
        const string kLevelsTabName = "Levels";
        const string kColumnNameLevel = "Level";
        const string kColumnNamePoints = "Points";
        const string kColumnNameLevelName = "Name";
        const string kColumnNameLevelDescription = "Description";
        const string kColumnNameLevelUpTns = "LevelUpTns";
        const string kColumnNameLevelUpSting = "LevelUpSting";
        const string kColumnNameLevelUpVfxName = "LevelUpVfx";
        const string kColumnNameFreebieChance = "FreebieChance";
        const string kColumnNameDiscountChance = "DiscountChance";

        /// <summary>
        /// Tab mapping a long-term relationship type to the points it is worth.
        /// </summary>
        const string kRelationshipBenefitsTabName = "RelationshipBenefits";
        const string kColumnNameLtr = "LTR";
        const string kColumnNamePointsFromLtr = "Points";

        /// <summary>
        /// Tab of base impress points; each row belongs to one metric (skill, occupation or wealth)
        /// and holds the multipliers at celebrity level 1 and at the maximum level.
        /// </summary>
        const string kImpressPointsTabName = "ImpressPoints";
        const string kColumnNameMetricImpressPoints = "Metric";        
        const string kColumnNameLevelImpressPoints = "Level";        
        const string kColumnNameImpressPointsCelebrityLevel1 = "ImpressPointsCelebrityLevel1";        
        const string kColumnNameImpressPointsCelebrityLevelMax = "ImpressPointsCelebrityLevelMax";

        /// <summary>
        /// Tab of per-trait adjustments; a blank Trait cell means the row continues the trait named
        /// above it.
        /// </summary>
        const string kImpressTraitsTabName = "ImpressTraits";
        const string kColumnNameTrait = "Trait";
        const string kColumnNameMetricValue = "MetricValue";
        const string kColumnNameMetricTraits = "Metric";
        const string kColumnNameBonusImpressPointsFromTrait = "BonusImpressPointsFromTrait";
        /// <summary>
        /// Written in the BonusImpressPointsFromTrait cell instead of a number; it is matched after
        /// lowercasing, so "X" works too.
        /// </summary>
        const string kAutoRejectToken = "x";

        /// <summary>
        /// Public, like the spreadsheet name, so the tab can be referred to from outside this
        /// class.
        /// </summary>
        public const string kFreeStuffTabName = "FreeStuff";
        const string kColumnNameCelebrityLevel = "CelebrityLevel";
        const string kColumnNameMedatorName = "MedatorName";
        const string kColumnNameProductVersion = "ProductVersion";
        const string kColumnNameWeightedProbability = "WeightedProbability";

        /// <summary>
        /// Tab describing each disgraceful action's chance, notification and origin.
        /// </summary>
        const string kDisgracefulActionsTabName = "DisgracefulActions";
        const string kColumnNameDisgracefulAction = "DisgracefulAction";
        const string kColumnNameDisgracefulActionChance = "Chance";
        const string kColumnNameDisgracefulActionTnsId = "TNS";
        const string kColumnNameDisgracefulActionOrigin = "Origin";

        /// <summary>
        /// Level number to level data; the first row for a given level number is kept.
        /// </summary>
        internal static PairedListDictionary<uint, CelebrityLevelStaticData> sCelebrityLevelData = null;

        /// <summary>
        /// Long-term relationship type to points; the first row for a type is kept.
        /// </summary>
        internal static PairedListDictionary<LongTermRelationshipTypes, uint> sCelebrityRelationshipData = null;

        /// <summary>
        /// Skill rows in spreadsheet order; GetBaseImpressPoints indexes this by position, so row N
        /// must describe skill level N.
        /// </summary>
        internal static List<CelebrityImpressPointsStaticData> sCelebrityImpressPointsSkill = null;

        internal static List<CelebrityImpressPointsStaticData> sCelebrityImpressPointsOccupation = null;

        /// <summary>
        /// Wealth rows in spreadsheet order, treated as ascending fund thresholds by
        /// GetBaseImpressPointsForWealth.
        /// </summary>
        internal static List<CelebrityImpressPointsStaticData> sCelebrityImpressPointsWealth = null;

        /// <summary>
        /// Trait id (TraitNames cast to ulong) to an inner map from skill id (SkillNames cast to
        /// ulong) to bonus points.
        /// </summary>
        internal static PairedListDictionary<ulong, PairedListDictionary<ulong, float>> sCelebrityImpressTraitBonusPointsSkill = null;

        internal static PairedListDictionary<ulong, PairedListDictionary<ulong, float>> sCelebrityImpressTraitBonusPointsOccupation = null;

        /// <summary>
        /// Wealth bonuses need no inner map, because GetMetricValue gives wealth no metric value;
        /// the key is the trait id alone.
        /// </summary>
        internal static PairedListDictionary<ulong, float> sCelebrityImpressTraitBonusPointsWealth = null;

        /// <summary>
        /// Trait id to the skill ids that trait rejects outright, each id stored once.
        /// </summary>
        internal static PairedListDictionary<ulong, List<ulong>> sCelebrityImpressTraitAutoRejectSkill = null;

        internal static PairedListDictionary<ulong, List<ulong>> sCelebrityImpressTraitAutoRejectOccupation = null;

        /// <summary>
        /// Trait ids that reject on wealth, each stored once.
        /// </summary>
        internal static List<ulong> sCelebrityImpressTraitAutoRejectWealth = null;

        /// <summary>
        /// Celebrity level to the free-stuff entries offered at that level, with entries grouped in
        /// row order.
        /// </summary>
        internal static PairedListDictionary<uint, List<CelebrityFreeStuffStaticData>> sCelebrityFreeStuffData = null;

        internal static PairedListDictionary<DisgracefulActionType, CelebrityDisgracefulActionStaticData> sCelebrityDisgracefulActionData = null;

        #region Data Parsing

        /// <summary>
        /// Parses nothing unless the spreadsheet and all six tabs are present, so a missing tab
        /// leaves every static table untouched, not half-filled. Each table is built lazily, so on
        /// a spreadsheet that has no rows for one table, that table stays null and its query
        /// methods return 0 or null.
        /// </summary>
        public static void ParseCelebrityData()
        {
            XmlDbData celebrityData = XmlDbData.ReadData(kSpreadsheetName);
            if (celebrityData == null) return;

            XmlDbTable xmlDbTable = null;
            if (!celebrityData.Tables.TryGetValue(kLevelsTabName, out xmlDbTable)) return;

            XmlDbTable xmlDbTable2 = null;
            if (!celebrityData.Tables.TryGetValue(kRelationshipBenefitsTabName, out xmlDbTable2)) return;

            XmlDbTable xmlDbTable3 = null;
            if (!celebrityData.Tables.TryGetValue(kImpressPointsTabName, out xmlDbTable3)) return;

            XmlDbTable xmlDbTable4 = null;
            if (!celebrityData.Tables.TryGetValue(kImpressTraitsTabName, out xmlDbTable4)) return;

            XmlDbTable xmlDbTable5 = null;
            if (!celebrityData.Tables.TryGetValue(kFreeStuffTabName, out xmlDbTable5)) return;

            XmlDbTable xmlDbTable6 = null;
            if (!celebrityData.Tables.TryGetValue(kDisgracefulActionsTabName, out xmlDbTable6)) return;

            // The parsers share no state with one another, so their order does not affect the
            // result.
            ParseLevelStaticData(xmlDbTable);

            ParseCelebrityRelationshipStaticData(xmlDbTable2);

            ParseImpressPointsStaticData(xmlDbTable3);

            ParseImpressTraitsStaticData(xmlDbTable4);

            ParseFreeStuffStaticData(xmlDbTable5);

            ParseDisgracefulActionsStaticData(xmlDbTable6);
        }

        /// <summary>
        /// Builds one CelebrityLevelStaticData per row and keys it by the Level column. A row whose
        /// level number was already added is dropped whole.
        /// </summary>
        private static void ParseLevelStaticData(XmlDbTable levelsTable)
        {
            List<XmlDbRow> list = levelsTable.Rows;

            foreach (XmlDbRow row in list)
            {
                CelebrityLevelStaticData newCelebLevel = new CelebrityLevelStaticData();

                uint levelNumber = row.GetUInt(kColumnNameLevel);
                newCelebLevel.Level = levelNumber;
                uint pointsNeeded = row.GetUInt(kColumnNamePoints);
                newCelebLevel.GoalPoints = pointsNeeded;
                string levelName = row.GetString(kColumnNameLevelName);
                newCelebLevel.LevelNameLocalizationKey = levelName;
                string levelDescription= row.GetString(kColumnNameLevelDescription);
                newCelebLevel.LevelDescriptionLocalizationKey = levelDescription;
                string levelUpTns = row.GetString(kColumnNameLevelUpTns);
                newCelebLevel.LevelUpTnsLocalizationKey = levelUpTns;
                newCelebLevel.LevelUpSting = row.GetString(kColumnNameLevelUpSting);
                newCelebLevel.LevelUpVfxName = row.GetString(kColumnNameLevelUpVfxName);

                // The dictionary is sized to the row count of the first table it sees.
                if (sCelebrityLevelData == null)
                {
                    sCelebrityLevelData = new PairedListDictionary<uint, CelebrityLevelStaticData>(list.Count);
                }
                if (!sCelebrityLevelData.ContainsKey(levelNumber))
                {
                    // The chances are read only for rows that will actually be stored.
                    newCelebLevel.FreebieChance = row.GetFloat(kColumnNameFreebieChance);
                    newCelebLevel.DiscountChance = row.GetFloat(kColumnNameDiscountChance);

                    sCelebrityLevelData.Add(newCelebLevel.Level, newCelebLevel);
                }
            }
        }

        /// <summary>
        /// Maps each recognised LTR name to its point value. Rows whose name resolves to the enum's
        /// default value are ignored, as are later duplicates of a type.
        /// </summary>
        private static void ParseCelebrityRelationshipStaticData(XmlDbTable relationshipBenefitTable)
        {
            List<XmlDbRow> list = relationshipBenefitTable.Rows;

            foreach (XmlDbRow row in list)
            {
                LongTermRelationshipTypes ltrEnum = Relationship.GetLtrEnumValue(row.GetString(kColumnNameLtr));
                if (ltrEnum != default(LongTermRelationshipTypes))
                {
                    if (sCelebrityRelationshipData == null)
                    {
                        sCelebrityRelationshipData = new PairedListDictionary<LongTermRelationshipTypes, uint>(list.Count);
                    }
                    if (!sCelebrityRelationshipData.ContainsKey(ltrEnum))
                    {
                        // Points are read only when the row is kept, so a duplicate row's Points
                        // cell is never parsed.
                        uint pointsFromLtrType = row.GetUInt(kColumnNamePointsFromLtr);
                        sCelebrityRelationshipData.Add(ltrEnum, pointsFromLtrType);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts each row into the skill, occupation or wealth list by its Metric column. Rows are
        /// appended in spreadsheet order, so the tab's row order is part of the data.
        /// </summary>
        private static void ParseImpressPointsStaticData(XmlDbTable impressPointsTable)
        {
            List<XmlDbRow> list = impressPointsTable.Rows;

            MetricImpressCelebrity metric;

            foreach (XmlDbRow row in list)
            {
                // Rows with an unparseable metric are skipped.
                if (!row.TryGetEnum<MetricImpressCelebrity>(kColumnNameMetricImpressPoints, out metric,
                    MetricImpressCelebrity.Undefined))
                {
                    string badMetricValue = row.GetString(kColumnNameMetricImpressPoints);
                    continue;
                }

                List<CelebrityImpressPointsStaticData> dataList;
                // Picks the target list, creating it on first use. Undefined or any other metric
                // falls to default and skips the row.
                switch (metric)
                {
                    case MetricImpressCelebrity.Skill:
                        if (sCelebrityImpressPointsSkill == null)
                        {
                            sCelebrityImpressPointsSkill = new List<CelebrityImpressPointsStaticData>();
                        }
                        dataList = sCelebrityImpressPointsSkill;
                        break;

                    case MetricImpressCelebrity.Occupation:
                        if (sCelebrityImpressPointsOccupation == null)
                        {
                            sCelebrityImpressPointsOccupation = new List<CelebrityImpressPointsStaticData>();
                        }
                        dataList = sCelebrityImpressPointsOccupation;
                        break;

                    case MetricImpressCelebrity.Wealth:
                        if (sCelebrityImpressPointsWealth == null)
                        {
                            sCelebrityImpressPointsWealth = new List<CelebrityImpressPointsStaticData>();
                        }
                        dataList = sCelebrityImpressPointsWealth;
                        break;

                    default:
                        string badMetricValue = row.GetString(kColumnNameMetricImpressPoints);
                        continue;
                }

                string levelValue = row.GetString(kColumnNameLevelImpressPoints);
                // The literal "maxvalue" (any case) becomes uint.MaxValue; this gives a wealth row
                // that sits above every int fund amount, so it catches all remaining amounts. Any
                // other text is read as an unsigned number.
                uint level = (levelValue.ToLower() == "maxvalue") ? uint.MaxValue : row.GetUInt(kColumnNameLevelImpressPoints);

                CelebrityImpressPointsStaticData impressPointsData = new CelebrityImpressPointsStaticData();
                impressPointsData.Level = level;
                impressPointsData.ImpressPointsCelebrityLevel1 = row.GetFloat(kColumnNameImpressPointsCelebrityLevel1);
                impressPointsData.ImpressPointsCelebrityLevelMax = row.GetFloat(kColumnNameImpressPointsCelebrityLevelMax);

                dataList.Add(impressPointsData);
            }
        }

        /// <summary>
        /// Turns each row into either a bonus-point entry or an auto-reject entry for the current
        /// trait and metric. The trait carries over from the last row that named one, so a trait
        /// can be followed by several rows that differ only in metric and metric value.
        /// </summary>
        private static void ParseImpressTraitsStaticData(XmlDbTable impressTraitsTable)
        {
            List<XmlDbRow> list = impressTraitsTable.Rows;

            // Starts as Unknown so rows before the first named trait are skipped by the check
            // below.
            TraitNames currentTrait = TraitNames.Unknown;

            foreach (XmlDbRow row in list)
            {
                string traitValue = row.GetString(kColumnNameTrait);
                if (!string.IsNullOrEmpty(traitValue))
                {
                    // A Trait cell that does not parse skips this row.
                    if (!row.TryGetEnum<TraitNames>(kColumnNameTrait, out currentTrait, TraitNames.Unknown))
                    {
                        continue;
                    }
                }

                if (currentTrait == TraitNames.Unknown)
                {
                    continue;
                }

                MetricImpressCelebrity metric;

                if (!row.TryGetEnum<MetricImpressCelebrity>(kColumnNameMetricImpressPoints, out metric,
                    MetricImpressCelebrity.Undefined))
                {
                    string badMetricValue = row.GetString(kColumnNameMetricImpressPoints);
                    continue;
                }

                string metricValueString = row.GetString(kColumnNameMetricValue);
                ulong metricValue;
                // Turns the MetricValue cell into a numeric key. Skill and occupation rows whose
                // name doesn't parse are dropped; wealth rows always succeed with key 0.
                if (!GetMetricValue(metric, metricValueString, out metricValue))
                {
                    continue;
                }

                string bonusImpressPointsValueString = row.GetString(kColumnNameBonusImpressPointsFromTrait);
                // An "x" here makes the row an auto-reject entry, and it never reaches the numeric
                // parse below.
                if (bonusImpressPointsValueString.ToLower() == kAutoRejectToken)
                {
                    switch (metric)
                    {
                        case MetricImpressCelebrity.Skill:
                            AddCelebrityImpressTraitAutoRejectSkillOrOccupation(currentTrait, metric, metricValue,
                                metricValueString, ref sCelebrityImpressTraitAutoRejectSkill);
                            break;

                        case MetricImpressCelebrity.Occupation:
                            AddCelebrityImpressTraitAutoRejectSkillOrOccupation(currentTrait, metric, metricValue,
                                metricValueString, ref sCelebrityImpressTraitAutoRejectOccupation);
                            break;

                        case MetricImpressCelebrity.Wealth:
                            // Wealth auto-rejects ignore the metric value; only the trait is
                            // recorded.
                            AddCelebrityImpressTraitAutoRejectWealth(currentTrait, metric);
                            break;

                        default:
                            string badBonusImpressPointsValueString = row.GetString(kColumnNameBonusImpressPointsFromTrait);
                            break;
                    }
                    // Skips the bonus-point handling below for every auto-reject row.
                    continue;
                }

                // Only reached for rows that are not auto-reject rows, so the cell should hold a
                // number here.
                float bonusImpressPoints = row.GetFloat(kColumnNameBonusImpressPointsFromTrait);

                // Each case routes the bonus to the table matching the metric; the helpers ignore
                // a repeated trait/value pair, so the first row wins.
                switch (metric)
                {
                    case MetricImpressCelebrity.Skill:
                        AddCelebrityImpressTraitBonusPointsSkillOrOccupation(currentTrait, metric, metricValue,
                            metricValueString, bonusImpressPoints, ref sCelebrityImpressTraitBonusPointsSkill);
                        continue;

                    case MetricImpressCelebrity.Occupation:
                        AddCelebrityImpressTraitBonusPointsSkillOrOccupation(currentTrait, metric, metricValue,
                            metricValueString, bonusImpressPoints, ref sCelebrityImpressTraitBonusPointsOccupation);
                        continue;

                    case MetricImpressCelebrity.Wealth:
                        AddCelebrityImpressTraitBonusPointsWealth(currentTrait, metric, bonusImpressPoints);
                        continue;

                    default:
                        string badBonusImpressPointsValueString = row.GetString(kColumnNameBonusImpressPointsFromTrait);
                        break;
                }
            }
        }

        /// <summary>
        /// Collects free-stuff entries grouped by celebrity level. It keeps only rows whose
        /// ProductVersion parses, whose product is installed according to GameUtils.IsInstalled,
        /// and whose MedatorName cell is not empty.
        /// </summary>
        static void ParseFreeStuffStaticData(XmlDbTable freeStuffTable)
        {
            List<XmlDbRow> list = freeStuffTable.Rows;
            foreach (XmlDbRow xmlDbRow in list)
            {
                ProductVersion productVersion;
                if (xmlDbRow.TryGetEnum<ProductVersion>(kColumnNameProductVersion, out productVersion, default(ProductVersion)))
                {
                    if (GameUtils.IsInstalled(productVersion))
                    {
                        string text = xmlDbRow.GetString(kColumnNameMedatorName);
                        if (!string.IsNullOrEmpty(text))
                        {
                            uint celebrityLevel = xmlDbRow.GetUInt(kColumnNameCelebrityLevel);
                            // A missing weight is read as 0f.
                            float weightedProbability = xmlDbRow.GetFloat(kColumnNameWeightedProbability, 0f);
                            if (sCelebrityFreeStuffData == null)
                            {
                                sCelebrityFreeStuffData = new PairedListDictionary<uint, List<CelebrityFreeStuffStaticData>>();
                            }
                            List<CelebrityFreeStuffStaticData> list2;
                            // The per-level list is created on the first entry for that level;
                            // later entries for the same level are appended to it.
                            if (!sCelebrityFreeStuffData.TryGetValue(celebrityLevel, out list2))
                            {
                                list2 = new List<CelebrityFreeStuffStaticData>();
                                sCelebrityFreeStuffData.Add(celebrityLevel, list2);
                            }
                            CelebrityFreeStuffStaticData celebrityFreeStuffStaticData = new CelebrityFreeStuffStaticData();
                            celebrityFreeStuffStaticData.MedatorName = text;
                            celebrityFreeStuffStaticData.ProductVersion = productVersion;
                            celebrityFreeStuffStaticData.WeightedProbability = weightedProbability;
                            list2.Add(celebrityFreeStuffStaticData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keys each action type to its chance, TNS and origin. A row is kept only when both the
        /// action type and the origin parse; the TNS parse result is not checked, so the row
        /// survives a bad TNS cell.
        /// </summary>
        private static void ParseDisgracefulActionsStaticData(XmlDbTable disgracefulActionsTable)
        {
            List<XmlDbRow> list = disgracefulActionsTable.Rows;
            foreach (XmlDbRow xmlDbRow in list)
            {
                DisgracefulActionType actionType;
                if (xmlDbRow.TryGetEnum<DisgracefulActionType>(kColumnNameDisgracefulAction, out actionType, DisgracefulActionType.Invalid))
                {
                    // A missing chance is read as 0f.
                    float chance = xmlDbRow.GetFloat(kColumnNameDisgracefulActionChance, 0f);
                    TNSNames tnsNames;
                    xmlDbRow.TryGetEnum<TNSNames>(kColumnNameDisgracefulActionTnsId, out tnsNames, TNSNames.Invalid);
                    Origin origin;
                    if (xmlDbRow.TryGetEnum<Origin>(kColumnNameDisgracefulActionOrigin, out origin, Origin.None))
                    {
                        if (sCelebrityDisgracefulActionData == null)
                        {
                            sCelebrityDisgracefulActionData = new PairedListDictionary<DisgracefulActionType, CelebrityDisgracefulActionStaticData>();
                        }
                        sCelebrityDisgracefulActionData.Add(actionType, new CelebrityDisgracefulActionStaticData(chance, tnsNames, origin));
                    }
                }
            }
        }

        /// <summary>
        /// Adds bonusImpressPoints under trait, then under metricValue, creating the outer table
        /// (through ref, so the static field itself is assigned) and the per-trait map as needed.
        /// It returns false and keeps the existing value when the pair is already present. The
        /// metric and metricValueString parameters are not read.
        /// </summary>
        private static bool AddCelebrityImpressTraitBonusPointsSkillOrOccupation(TraitNames currentTrait,
            MetricImpressCelebrity metric, ulong metricValue, string metricValueString, float bonusImpressPoints,
            ref PairedListDictionary<ulong, PairedListDictionary<ulong, float>> impressBonusPointsData)
        {
            if (impressBonusPointsData == null)
            {
                impressBonusPointsData = new PairedListDictionary<ulong, PairedListDictionary<ulong, float>>();
            }

            PairedListDictionary<ulong, float> specificBonusPointsData;
            ulong bonusPointsDictionaryKey = (ulong)currentTrait;
            if (!impressBonusPointsData.TryGetValue(bonusPointsDictionaryKey, out specificBonusPointsData))
            {
                specificBonusPointsData = new PairedListDictionary<ulong,float>();
                impressBonusPointsData.Add(bonusPointsDictionaryKey, specificBonusPointsData);
            }

            if (specificBonusPointsData.ContainsKey(metricValue))
            {
                return false;
            }
            specificBonusPointsData.Add(metricValue, bonusImpressPoints);
            return true;
        }

        /// <summary>
        /// Records the wealth bonus for a trait, keeping the first value; it returns false for a
        /// trait already present.
        /// </summary>
        private static bool AddCelebrityImpressTraitBonusPointsWealth(TraitNames currentTrait,
            MetricImpressCelebrity metric, float bonusImpressPoints)
        {
            if (sCelebrityImpressTraitBonusPointsWealth == null)
            {
                sCelebrityImpressTraitBonusPointsWealth = new PairedListDictionary<ulong, float>();
            }

            ulong bonusPointsDictionaryKey = (ulong)currentTrait;
            if (sCelebrityImpressTraitBonusPointsWealth.ContainsKey(bonusPointsDictionaryKey))
            {
                return false;
            }
            sCelebrityImpressTraitBonusPointsWealth.Add(bonusPointsDictionaryKey, bonusImpressPoints);
            return true;
        }

        /// <summary>
        /// Appends metricValue to the trait's reject list, creating the table (via ref) and the
        /// list on demand. It returns false when the value is already listed, so each list holds
        /// distinct ids.
        /// </summary>
        private static bool AddCelebrityImpressTraitAutoRejectSkillOrOccupation(TraitNames currentTrait,
            MetricImpressCelebrity metric, ulong metricValue, string metricValueString,
            ref PairedListDictionary<ulong, List<ulong>> impressAutoRejectData)
        {
            if (impressAutoRejectData == null)
            {
                impressAutoRejectData = new PairedListDictionary<ulong, List<ulong>>();
            }

            List<ulong> specificAutoRejectData;
            ulong autoRejectDictionaryKey = (ulong)currentTrait;
            if (!impressAutoRejectData.TryGetValue(autoRejectDictionaryKey, out specificAutoRejectData))
            {
                specificAutoRejectData = new List<ulong>();
                impressAutoRejectData.Add(autoRejectDictionaryKey, specificAutoRejectData);
            }

            if (specificAutoRejectData.Contains(metricValue))
            {
                return false;
            }
            specificAutoRejectData.Add(metricValue);
            return true;
        }

        /// <summary>
        /// Adds the trait id to the wealth reject list once; it returns false for a repeat.
        /// </summary>
        private static bool AddCelebrityImpressTraitAutoRejectWealth(TraitNames currentTrait,
            MetricImpressCelebrity metric)
        {
            if (sCelebrityImpressTraitAutoRejectWealth == null)
            {
                sCelebrityImpressTraitAutoRejectWealth = new List<ulong>();
            }

            ulong autoRejectDictionaryKey = (ulong)currentTrait;
            if (sCelebrityImpressTraitAutoRejectWealth.Contains(autoRejectDictionaryKey))
            {
                return false;
            }
            sCelebrityImpressTraitAutoRejectWealth.Add(autoRejectDictionaryKey);
            return true;
        }

        /// <summary>
        /// Converts the MetricValue cell to a ulong key by parsing it as a SkillNames or
        /// OccupationNames member. Wealth needs no value and succeeds with 0. An unknown metric
        /// returns false.
        /// </summary>
        private static bool GetMetricValue(MetricImpressCelebrity metric, string metricValueString,
            out ulong metricValue)
        {
            metricValue = 0;
            switch (metric)
            {
                case MetricImpressCelebrity.Skill:
                    SkillNames skillName;
                    if (!ParserFunctions.TryParseEnum<SkillNames>(metricValueString, out skillName,
                        SkillNames.None))
                    {
                        return false;
                    }
                    metricValue = (ulong)skillName;
                    break;

                case MetricImpressCelebrity.Occupation:
                    OccupationNames occupationName;
                    if (!ParserFunctions.TryParseEnum<OccupationNames>(metricValueString, out occupationName,
                        OccupationNames.Undefined))
                    {
                        return false;
                    }
                    metricValue = (ulong)occupationName;
                    break;

                case MetricImpressCelebrity.Wealth:
                    break;

                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Picks the row for metricLevel by position (level 1 is index 0) and interpolates between
        /// its two multipliers by where celebrityLevel falls between LowestVisibleLevel and
        /// HighestLevel. It returns 0 for a missing table, a celebrity level outside that range, or
        /// a metric level of 0 or above the row count. Example: skill level 4 reads the fourth
        /// Skill row, and with multipliers 10 and 30, levels 1 to 5 and celebrity level 3, the
        /// result would be 20.
        /// </summary>
        private static float GetBaseImpressPoints(List<CelebrityImpressPointsStaticData> impressPointsStaticData,
            int metricLevel, uint celebrityLevel)
        {
            if (impressPointsStaticData == null)
            {
                return 0;
            }

            uint maxCelebLevel = CelebrityManager.HighestLevel;
            uint minCelebLevel = CelebrityManager.LowestVisibleLevel;
            if (celebrityLevel < minCelebLevel || celebrityLevel > maxCelebLevel)
            {
                return 0;
            }
            // A metric level of 0 gives index -1, which the check below rejects with 0.
            int index = metricLevel - 1;
            if (index < 0 || index >= impressPointsStaticData.Count)
            {
                return 0;
            }

            CelebrityImpressPointsStaticData info = impressPointsStaticData[index];
            float impressPointsMultiplierCelebrityLevel1 = info.ImpressPointsCelebrityLevel1;
            float impressPointsMultiplierCelebrityLevelMax = info.ImpressPointsCelebrityLevelMax;

            float baseImpressPoints = MathHelpers.LinearInterpolate(minCelebLevel, maxCelebLevel,
                impressPointsMultiplierCelebrityLevel1, impressPointsMultiplierCelebrityLevelMax,
                celebrityLevel);

            return baseImpressPoints;
        }

        /// <summary>
        /// Base points for a skill level, read from the skill rows.
        /// </summary>
        public static float GetBaseImpressPointsForSkill(int skillLevel, uint celebrityLevel)
        {
            return GetBaseImpressPoints(sCelebrityImpressPointsSkill, skillLevel, celebrityLevel);
        }

        /// <summary>
        /// Base points for an occupation level, read from the occupation rows.
        /// </summary>
        public static float GetBaseImpressPointsForOccupation(int occupationLevel, uint celebrityLevel)
        {
            return GetBaseImpressPoints(sCelebrityImpressPointsOccupation, occupationLevel, celebrityLevel);
        }

        /// <summary>
        /// Finds the first wealth row, in spreadsheet order, whose Level exceeds familyFunds, so
        /// the rows must ascend. Example: with rows 1000, 10000 and maxvalue, funds of 5000 use the
        /// 10000 row. When no row matches, both multipliers stay 0 and the result is 0. Unlike the
        /// skill and occupation path, the celebrity level is not range-checked here.
        /// </summary>
        public static float GetBaseImpressPointsForWealth(int familyFunds, uint celebrityLevel)
        {
            if (sCelebrityImpressPointsWealth == null)
            {
                return 0;
            }

            float impressPointsMultiplierCelebrityLevel1 = 0;
            float impressPointsMultiplierCelebrityLevelMax = 0;

            int count = sCelebrityImpressPointsWealth.Count;
            for (int i = 0; i < count; i++)
            {
                CelebrityImpressPointsStaticData info = sCelebrityImpressPointsWealth[i];

                // familyFunds is compared as a long, so negative funds fall below the first
                // threshold.
                if (familyFunds < (long)info.Level)
                {
                    impressPointsMultiplierCelebrityLevel1 = info.ImpressPointsCelebrityLevel1;
                    impressPointsMultiplierCelebrityLevelMax = info.ImpressPointsCelebrityLevelMax;
                    break;
                }
            }

            // The casts to float are needed because the level bounds and celebrityLevel are
            // unsigned integers.
            float baseImpressPoints = MathHelpers.LinearInterpolate((float)CelebrityManager.LowestVisibleLevel,
                (float)CelebrityManager.HighestLevel, impressPointsMultiplierCelebrityLevel1,
                impressPointsMultiplierCelebrityLevelMax, (float)celebrityLevel);

            return baseImpressPoints;
        }

        /// <summary>
        /// Two-step lookup, first by trait and then by skill or occupation id. It returns 0
        /// whenever the table, the trait or the id is absent, so a missing entry cannot be told
        /// apart from a bonus of 0.
        /// </summary>
        public static float GetBonusImpressPoints(
            PairedListDictionary<ulong, PairedListDictionary<ulong, float>> bonusImpressPoints, ulong traitName,
            ulong skillOrOccupationName)
        {
            if (bonusImpressPoints == null)
            {
                return 0;
            }

            PairedListDictionary<ulong, float> specificBonusPointsData;
            if (!bonusImpressPoints.TryGetValue(traitName, out specificBonusPointsData))
            {
                return 0;
            }

            float bonusImpressPointsValue;
            if (!specificBonusPointsData.TryGetValue(skillOrOccupationName, out bonusImpressPointsValue))
            {
                return 0;
            }

            return bonusImpressPointsValue;
        }

        /// <summary>
        /// traitName and skillName are expected as the ulong casts of TraitNames and SkillNames,
        /// matching how the table was keyed.
        /// </summary>
        public static float GetBonusImpressPointsForSkill(ulong traitName, ulong skillName)
        {
            return GetBonusImpressPoints(sCelebrityImpressTraitBonusPointsSkill, traitName, skillName);
        }

        /// <summary>
        /// Looks up a trait's occupation bonus the same way, with occupationName expected as an
        /// OccupationNames value cast to ulong.
        /// </summary>
        public static float GetBonusImpressPointsForOccupation(ulong traitName, ulong occupationName)
        {
            return GetBonusImpressPoints(sCelebrityImpressTraitBonusPointsOccupation, traitName, occupationName);
        }

        /// <summary>
        /// Looks up the bonus by trait id alone; it returns 0 when there is no wealth table or no
        /// entry for the trait.
        /// </summary>
        public static float GetBonusImpressPointsForWealth(ulong traitName)
        {
            if (sCelebrityImpressTraitBonusPointsWealth == null)
            {
                return 0;
            }

            float bonusImpressPointsValue;
            if (!sCelebrityImpressTraitBonusPointsWealth.TryGetValue(traitName, out bonusImpressPointsValue))
            {
                return 0;
            }

            return bonusImpressPointsValue;
        }

        /// <summary>
        /// Returns the trait's reject list itself, or null when the table was never built. Callers
        /// must allow for null, and any change they make to the returned list changes the shared
        /// table.
        /// </summary>
        private static List<ulong> GetAutoRejectList(
            PairedListDictionary<ulong, List<ulong>> autoRejectDict, ulong traitName)
        {
            if (autoRejectDict == null)
            {
                return null;
            }

            List<ulong> specificAutoRejectData;
            autoRejectDict.TryGetValue(traitName, out specificAutoRejectData);
            return specificAutoRejectData;
        }

        /// <summary>
        /// Skill ids that the trait rejects outright, or null when none are recorded.
        /// </summary>
        public static List<ulong> GetAutoRejectSkills(ulong traitName)
        {
            return GetAutoRejectList(sCelebrityImpressTraitAutoRejectSkill, traitName);
        }

        /// <summary>
        /// Occupation ids that the trait rejects outright, or null when none are recorded.
        /// </summary>
        public static List<ulong> GetAutoRejectOccupations(ulong traitName)
        {
            return GetAutoRejectList(sCelebrityImpressTraitAutoRejectOccupation, traitName);
        }

        /// <summary>
        /// Returns the shared static list itself, which is null when no wealth auto-reject rows
        /// were parsed.
        /// </summary>
        public static List<ulong> GetAutoRejectWealthTraits()
        {
            return sCelebrityImpressTraitAutoRejectWealth;
        }

        #endregion
    }
}
