/*
 * Implements the painting skill: shared tables of paintings for each canvas size, the random
 * choice of a painting texture and its quality, and the per-sim tallies, journal entries and
 * persistence that go with the skill. Startup fills the tables once, either from the tuning cache
 * or by reading each canvas table of the PaintingSkillDB XML and its Names table, then sorting
 * every painting into level or special-quality buckets. At paint time PickPaintingQualityAndLevel
 * turns the painter's skill or job level into a quality and a bucket index. PickPainting then
 * filters that bucket, picks an entry and a trait variant, and builds a texture resource key.
 * NotifyPaintingComplete and NotifyPaintingSold update the counters. The journal classes read
 * those counters live, and ExportContent, ImportContent and MergeTravelData carry them across
 * saves and travel.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.ActorSystems;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Skill subclass whose instance fields are the owner's painting tallies; the catalogue fields
    /// are static and shared by all painters.
    /// </summary>
    public class PaintingSkill : Skill
    {
        /// <summary>
        /// Each value's integer is also the index into mPaintingData and mLevelToPaintingMap (Small
        /// 0 through Sketch 3), matching the order in which Startup loads the tables, so reordering
        /// the values breaks the lookup in PickPainting.
        /// </summary>
        public enum CanvasSize
        {
            Small,
            Medium,
            Large,
            Sketch
        }
        const string sLocalizationKey = "Gameplay/Skills/Painting";

        /// <summary>
        /// Holds all installed rows of each canvas table, indexed by CanvasSize; Startup and
        /// LoadData fill it and Shutdown empties each list.
        /// </summary>
        static List<PaintingData>[] mPaintingData = new List<PaintingData>[4];
        /// <summary>
        /// For each canvas size, a list of 14 slots (indices 0 through kDabble). Each slot holds
        /// the paintings that can be chosen at that level or special quality.
        /// </summary>
        static List<List<PaintingData>>[] mLevelToPaintingMap = new List<List<PaintingData>>[4];
        /// <summary>
        /// Must equal the CanvasSize count and both array lengths; LoadCachedPaintingData rejects a
        /// cache whose arrays have any other length.
        /// </summary>
        const int kNumCanvasSizes = 4;
        /// <summary>
        /// Optional column; when a table has it, each row's flags mark that painting as a portrait
        /// candidate for PickRepresentativePaintingOfASim.
        /// </summary>
        const string kAgesGendersColumnName = "RepresentsAgesGenders";

        /// <summary>
        /// Bucket indices past the normal levels 0 to 10: PickPaintingQualityAndLevel returns these
        /// as the level for special qualities, and PickPainting maps 11 and 12 back to a quality.
        /// </summary>
        public const int kBrilliant = 11;
        public const int kMasterpiece = 12;
        /// <summary>
        /// Bucket used when the painter has no usable skill or job level; paintings drawn from it
        /// always come out at normal quality.
        /// </summary>
        public const int kDabble = 13;
        /// <summary>
        /// Texture name used for the key when no painting matches the filters.
        /// </summary>
        public const string kMissingTexture = "PaintingMissingTexture";

        /// <summary>
        /// Every skill and occupation seen in any loaded row, without duplicates, so
        /// PaintingsExistForSkill and PaintingsExistForOccupation can answer without scanning the
        /// tables.
        /// </summary>
        static List<SkillNames> sPaintingSkills = new List<SkillNames>();
        static List<OccupationNames> sPaintingOccupations = new List<OccupationNames>();
        /// <summary>
        /// Rows with a nonzero RepresentsAgesGenders value from all canvas sizes, scanned by
        /// PickRepresentativePaintingOfASim.
        /// </summary>
        static List<PaintingData> sPaintingsOfSims = new List<PaintingData>();

        /// <summary>
        /// One row of a canvas table, marked Persistable so the whole catalogue can be saved to and
        /// restored from the tuning cache as objects.
        /// </summary>
        [Persistable]
        public class PaintingData
        {
            public SkillNames mSkill;
            public OccupationNames mOccupation;
            public string mBaseName;
            public int mMinLevelCanPaint;
            /// <summary>
            /// Default upper level bound; LoadData overwrites it with the row's MaxLevelToPaint.
            /// </summary>
            public int mMaxLevelCanPaint = 10;
            public bool mIsBrilliant;
            public bool mIsMasterpiece;
            public bool mIsDabble;
            /// <summary>
            /// Maps a trait to an alternative texture name for this painting. Only nonempty cells
            /// are stored, so a trait missing from the map has no variant.
            /// </summary>
            public Dictionary<TraitNames, string> mTraitPaintings;
            public CASAgeGenderFlags mRepresentsAgesGenders;

            // Constructor mainly for use with persistence
            private PaintingData() { }

            public PaintingData(SkillNames skill, OccupationNames occupation, string baseName,
                                int min, int max, bool isBrilliant, bool isMasterpiece, bool isDabble, Dictionary<TraitNames, string> traitPaintings, CASAgeGenderFlags representsAgesGenders)
            {
                mSkill = skill;
                mOccupation = occupation;
                mBaseName = baseName;
                mMinLevelCanPaint = min;
                mMaxLevelCanPaint = max;
                mIsBrilliant = isBrilliant;
                mIsMasterpiece = isMasterpiece;
                mIsDabble = isDabble;
                mTraitPaintings = traitPaintings;
                mRepresentsAgesGenders = representsAgesGenders;
            }
        }

        /// <summary>
        /// Amazing is an alias with Brilliant's value, so comparisons against either name behave
        /// the same.
        /// </summary>
        public enum PaintingQuality
        {
            normal,
            Brilliant,
            Masterpiece,
            Amazing = Brilliant
        }

        /// <summary>
        /// Keys under which each persisted field is written and read; ExportContent and
        /// ImportContent must use the same key for each field.
        /// </summary>
        const uint kHashPaintingSkillSkill = 1359017711u;
        const uint kHashNumSmallPaintingsPainted = 3902256010u;
        const uint kHashNumMediumPaintingsPainted = 3713793764u;
        const uint kHashNumLargePaintingsPainted = 1537089186u;
        const uint kHashNumSketchPaintingsPainted = 2890598617u;
        const uint kHashMoneyMadeFromSelling = 765923004u;
        const uint kHashNumBrilliantPaintingsMade = 2014806496u;
        const uint kHashNumMasterpiecePaintingsMade = 3495338155u;
        const uint kHashMostValuablePaintingSold = 3469459048u;
        const uint kHashMostValuableSoldPaintingName = 4118273685u;
        const uint kHashMostValuableSoldPaintingQualityString = 3082074456u;
        private const uint kHashBrushMasterIsNew = 2361203877u;
        private const uint kHashProficientPainterIsNew = 581076725u;
        private const uint kHashMasterPainterIsNew = 1020254770u;
        private const uint kHashValueMultiplier = 3322659241u;
        private const uint kHashNumBoostedValuePaintings = 3852524249u;

        /// <summary>
        /// Lifetime counts for each canvas size, incremented by NotifyPaintingComplete.
        /// </summary>
        int mNumSmallPaintingsPainted;
        int mNumMediumPaintingsPainted;
        int mNumLargePaintingsPainted;
        int mNumSketchPaintingsPainted;

        /// <summary>
        /// Sketches are left out of this sum and counted only in TotalNumSketchesSketched, so
        /// sketching never advances the Brushmaster goal or the Artistic trait tip.
        /// </summary>
        public int TotalNumPaintingsPainted
        {
            get { return mNumSmallPaintingsPainted + mNumMediumPaintingsPainted + mNumLargePaintingsPainted; }
        }

        public int TotalNumSketchesSketched
        {
            get { return mNumSketchPaintingsPainted; }
        }

        /// <summary>
        /// Adds up both NotifyPaintingSold prices and MoneyEarned amounts.
        /// </summary>
        int mMoneyMadeFromSelling;
        int mNumBrilliantPaintingsMade;
        int mNumMasterpiecePaintingsMade;
        /// <summary>
        /// Base chances for the quality rolls. Proficient painters use the ForProficientPainter
        /// values, which replace these values rather than add to them.
        /// </summary>
        [TunableAttribute, TunableCommentAttribute("Range 0-100: Percent chance of painting a brilliant painting once at tunable level")]
        static int kChanceBrilliant = 50;
        [TunableAttribute, TunableCommentAttribute("Range 0-100: Percent chance of painting a masterpiece painting once at tunable level.")]
        static int kChanceMasterpiece = 50;
        [TunableAttribute, TunableCommentAttribute("Range 0-100: Percent chance of painting a brilliant painting once at tunable level")]
        static int kChanceBrilliantForProficientPainter = 80;
        [TunableAttribute, TunableCommentAttribute("Range 0-100: Percent chance of painting a masterpiece painting once at tunable level.")]
        static int kChanceMasterpieceForProficientPainter = 80;
        /// <summary>
        /// A level equal to the tunable already qualifies; the dabble level 13 is excluded before
        /// this test runs.
        /// </summary>
        [TunableAttribute, TunableCommentAttribute("Skill level at which sim starts having a chance to paint a brilliant painting")]
        static int kLevelCanMakeBrilliant = 6;
        [TunableAttribute, TunableCommentAttribute("Skill level at which sim starts having a chance to paint a masterpiece painting")]
        static int kLevelCanMakeMasterpiece = 9;

        /// <summary>
        /// Highest single sale price, with that sale's name and quality label; a strictly higher
        /// price is needed to replace them.
        /// </summary>
        int mMostValuablePaintingSold;
        string mMostValuableSoldPaintingName;
        string mMostValuableSoldPaintingQualityString;
        /// <summary>
        /// Paintings left before mValueMultiplier resets to 1. A value of -1 keeps
        /// SetValueMultiplier from changing the count and NotifyPaintingComplete from counting it
        /// down.
        /// </summary>
        int mNumBoostedValuePaintings;

        [TunableAttribute]
        [TunableCommentAttribute("Number of paintings sim needs to paint to get Brushmaster achievement")]
        static int kNumPaintingsNeededForBrushmaster = 10;
        [TunableAttribute]
        [TunableCommentAttribute("Number of brilliant paintings sim needs to paint to get Prolific Painter achievement")]
        static int kNumBrilliantNeededForProficientPainter = 10;
        [TunableAttribute]
        [TunableCommentAttribute("Number of masterpiece paintings sim needs to paint to get Master Painter achievement")]
        static int kNumMasterpiecesNeededForMasterPainter = 10;

        /// <summary>
        /// Flags read and written by the lifetime opportunity classes; they are persisted, with
        /// true as the import default.
        /// </summary>
        private bool mBrushMasterIsNew = true;
        private bool mProficientPainterIsNew = true;
        private bool mMasterPainterIsNew = true;
        /// <summary>
        /// Multiplier reported by GetValueMultiplier; 1 means no boost.
        /// </summary>
        private float mValueMultiplier = 1f;

        [TunableAttribute]
        [TunableCommentAttribute("The skill level at which extra painting styles become available via the kTraitsThatUnlock* tunables.")]
        public static int kPaintingStyleUnlockLevel = 6;
        /// <summary>
        /// Paired by index with kSpecialPaintingStyleUnlockLevels, so both arrays need the same
        /// length; the defaults unlock Somber at level 9 for any sim.
        /// </summary>
        [TunableAttribute]
        [TunableCommentAttribute("List of painting styles that are unlocked at particular levels regardless of a Sim's traits.")]
        public static PaintingStyle[] kSpecialPaintingStyleUnlockStyles = new PaintingStyle[]{ PaintingStyle.Somber };
        [TunableAttribute]
        [TunableCommentAttribute("List of skill levels at which the kSpecialPaintingStyleUnlockStyles are unlocked.")]
        public static int[] kSpecialPaintingStyleUnlockLevels = new int[] { 9 };
        /// <summary>
        /// GetStyleForNewCapture checks forced styles in the order Somber, Insane, Genius. An empty
        /// trait array here leaves only the matching buff list able to force that style.
        /// </summary>
        [TunableAttribute]
        public static TraitNames[] kTraitsThatForceSomberPaintings = new TraitNames[0];
        [TunableAttribute]
        public static TraitNames[] kTraitsThatForceInsanePaintings = new TraitNames[0];
        [TunableAttribute]
        public static TraitNames[] kTraitsThatForceGeniusPaintings = new TraitNames[0];
        /// <summary>
        /// Any one listed trait is enough, but SkillOwnerCanPaint checks these lists only at or
        /// above kPaintingStyleUnlockLevel.
        /// </summary>
        [TunableAttribute]
        public static TraitNames[] kTraitsThatUnlockSomberPaintings = new TraitNames[] { TraitNames.Artistic, TraitNames.Grumpy };
        [TunableAttribute]
        public static TraitNames[] kTraitsThatUnlockInsanePaintings = new TraitNames[] { TraitNames.Artistic, TraitNames.Insane };
        [TunableAttribute]
        public static TraitNames[] kTraitsThatUnlockGeniusPaintings = new TraitNames[] { TraitNames.Artistic, TraitNames.Genius };
        [TunableAttribute]
        public static BuffNames[] kBuffsThatForceSomberPaintings = new BuffNames[] { BuffNames.Desolate, BuffNames.Disappointed, BuffNames.HeartBroken, BuffNames.LostAFriend, BuffNames.Mourning };
        [TunableAttribute]
        public static BuffNames[] kBuffsThatForceInsanePaintings = new BuffNames[0];
        [TunableAttribute]
        public static BuffNames[] kBuffsThatForceGeniusPaintings = new BuffNames[] { BuffNames.Buzzed };

        /// <summary>
        /// The achievement tests compare lifetime counters against the tunable thresholds; with the
        /// defaults, the tenth non-sketch painting makes IsBrushmaster true.
        /// </summary>
        public bool IsBrushmaster
        {
            get { return TotalNumPaintingsPainted >= kNumPaintingsNeededForBrushmaster; }
        }

        public bool IsProficientPainter
        {
            get { return mNumBrilliantPaintingsMade >= kNumBrilliantNeededForProficientPainter; }
        }

        public bool IsMasterPainter
        {
            get { return mNumMasterpiecePaintingsMade >= kNumMasterpiecesNeededForMasterPainter; }
        }

        public int GetNumMasterpiecesPainted()
        {
            return mNumMasterpiecePaintingsMade;
        }

        /// <summary>
        /// Any size outside the four named values returns 0.
        /// </summary>
        public int GetNumPaintingsPaintedPerSize(CanvasSize size)
        {
            switch (size)
            {
                case CanvasSize.Small:
                    return mNumSmallPaintingsPainted;
                case CanvasSize.Medium:
                    return mNumMediumPaintingsPainted;
                case CanvasSize.Large:
                    return mNumLargePaintingsPainted;
                case CanvasSize.Sketch:
                    return mNumSketchPaintingsPainted;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Rebuilt by CreateSkillJournalInfo rather than saved; both lists stay null until that
        /// method runs.
        /// </summary>
        [Persistable(false)]
        List<ITrackedStat> mTrackedStats;

        [Persistable(false)]
        List<ILifetimeOpportunity> mLifetimeOpportunities;

        public PaintingSkill(SkillNames guid)
            : base(guid)
        { }

        private PaintingSkill() { }

        /// <summary>
        /// Prefixes the painting localization key and passes the owner's gender so gendered text
        /// variants resolve; for example, the name MoneyMade looks up
        /// Gameplay/Skills/Painting:MoneyMade.
        /// </summary>
        public string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(SkillOwner.IsFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Starts the skill at the level earned from completed toddler painting books. With 2
        /// books, SkillLevel becomes 2 and SkillPoints is set to PointsForNextLevel[1]. The guard
        /// skips level 0, where the index would be -1.
        /// </summary>
        public override void InitSkill()
        {
            SkillLevel = GetSkillBoostFromToddlerBooks();
            if (SkillLevel > 0)
            {
                SkillPoints = PointsForNextLevel[SkillLevel - 1];
            }
        }

        public int GetSkillBoostFromToddlerBooks()
        {
            return BookToddler.CountCompletedToddlerBooks(mSkillOwner, BookToddlerData.Kinds.Painting);
        }

        /// <summary>
        /// Builds the shared catalogue once. When caching is enabled the cache is tried first. Only
        /// if caching is off or the cache load fails are the four tables read in CanvasSize order
        /// and the names loaded, after which a fresh cache is saved.
        /// </summary>
        public static void Startup()
        {
            if (!CacheManager.IsCachingEnabled || !LoadCachedPaintingData())
            {
                // Fresh lists are created here because LoadData appends to the lists it is given.
                for (int i = 0; i < kNumCanvasSizes; i++)
                {
                    mPaintingData[i] = new List<PaintingData>();
                    mLevelToPaintingMap[i] = new List<List<PaintingData>>();
                }

                // load painting data from XML db
                LoadData("PaintingSkillDB", "Small", PaintingSkill.mPaintingData[0], mLevelToPaintingMap[0]);
                LoadData("PaintingSkillDB", "Medium", PaintingSkill.mPaintingData[1], mLevelToPaintingMap[1]);
                LoadData("PaintingSkillDB", "Large", PaintingSkill.mPaintingData[2], mLevelToPaintingMap[2]);
                LoadData("PaintingSkillDB", "Sketch", PaintingSkill.mPaintingData[3], mLevelToPaintingMap[3]);

                LoadNames();

                if (CacheManager.IsCachingEnabled)
                {
                    // The element order here is the contract that LoadCachedPaintingData reads by
                    // index 0 to 5; changing one without the other makes cached loads fail or put
                    // data into the wrong fields.
                    CacheManager.SaveTuningData("PaintingSkillData", new object[] { sPaintingNames, mPaintingData, mLevelToPaintingMap,
                                                                                    sPaintingSkills, sPaintingOccupations, sPaintingsOfSims });
                }
            }
        }

        /// <summary>
        /// Name keys for GetName, one for each row of the Names table.
        /// </summary>
        private static List<string> sPaintingNames;

        private static void LoadNames()
        {
            sPaintingNames = new List<string>();
            XmlDbData data = XmlDbData.ReadData("PaintingSkillDB");
            XmlDbTable table;
            // A missing Names table leaves the list empty.
            if (data.Tables.TryGetValue("Names", out table))
            {
                foreach (XmlDbRow row in table.Rows)
                {
                    sPaintingNames.Add(row.GetString("Name"));
                }
            }
        }

        /// <summary>
        /// Restores the catalogue from the tuning cache on an all-or-nothing basis. A missing
        /// element, a wrong type (the as casts give null) or an array length other than
        /// kNumCanvasSizes returns false before any static field is assigned, so Startup can
        /// rebuild from XML.
        /// </summary>
        private static bool LoadCachedPaintingData()
        {
            object[] objects = CacheManager.LoadTuningData("PaintingSkillData") as object[];
            if (objects != null && objects.Length >= 6)
            {
                List<string> paintingNames = objects[0] as List<string>;
                List<PaintingData>[] paintingData = objects[1] as List<PaintingData>[];
                List<List<PaintingData>>[] levelToPaintingMap = objects[2] as List<List<PaintingData>>[];
                List<SkillNames> paintingSkills = objects[3] as List<SkillNames>;
                List<OccupationNames> paintingOccupations = objects[4] as List<OccupationNames>;
                List<PaintingData> paintingsOfSims = objects[5] as List<PaintingData>;
                if (paintingNames != null && paintingSkills != null && paintingOccupations != null && paintingData != null && levelToPaintingMap != null && paintingsOfSims != null)
                {
                    if (paintingData.Length != kNumCanvasSizes || levelToPaintingMap.Length != kNumCanvasSizes)
                    {
                        return false;
                    }

                    PaintingSkill.mPaintingData = paintingData;
                    mLevelToPaintingMap = levelToPaintingMap;
                    sPaintingNames = paintingNames;
                    sPaintingSkills = paintingSkills;
                    sPaintingOccupations = paintingOccupations;
                    sPaintingsOfSims = paintingsOfSims;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks a random name key and localizes it under the PaintingSkillDB Names path.
        /// </summary>
        public static string GetName()
        {
            return Localization.LocalizeString("Gameplay/Excel/PaintingSkillDB/Names:" + RandomUtil.GetRandomObjectFromList(sPaintingNames));
        }

        /// <summary>
        /// Reads one canvas table into paintingDataList and builds its level buckets in
        /// levelToPaintingMap. It returns quietly if the file or table is absent, leaving both
        /// lists empty. It also appends to the shared skill, occupation and portrait lists, and
        /// Startup calls it once for each table.
        /// </summary>
        protected static void LoadData(string dataFileName, string dataTableName, List<PaintingData> paintingDataList, List<List<PaintingData>> levelToPaintingMap)
        {
            XmlDbData data = XmlDbData.ReadData(dataFileName);
            if (data == null)
            {
                return;
            }

            XmlDbTable table;
            data.Tables.TryGetValue(dataTableName, out table);
            if (table == null)
            {
                return;
            }

            // determine all the different trait columns for this table
            List<string> traitColumnNames = new List<string>(table.DefaultRow.ColumnNames);
            // Recorded before the removals below, because this column name is removed from the
            // list along with the fixed columns.
            bool hasAgesGendersColumn = traitColumnNames.Contains(kAgesGendersColumnName);
            // After the fixed columns are removed, the remaining columns are treated as trait
            // columns whose names must parse as TraitNames.
            traitColumnNames.Remove("SKU");
            traitColumnNames.Remove("Skill");
            traitColumnNames.Remove("Occupation");
            traitColumnNames.Remove("PaintingNames");
            traitColumnNames.Remove("MinLevelToPaint");
            traitColumnNames.Remove("MaxLevelToPaint");
            traitColumnNames.Remove("Brilliant");
            traitColumnNames.Remove("Masterpiece");
            traitColumnNames.Remove("Dabble");
            traitColumnNames.Remove(kAgesGendersColumnName);
            List<TraitNames> allTraits = new List<TraitNames>();
            TraitNames temp;
            // Names that fail to parse come back as Unknown and are skipped, so allTraits can be
            // shorter than traitColumnNames.
            foreach (string traitString in traitColumnNames)
            {
                ParserFunctions.TryParseEnum(traitString, out temp, TraitNames.Unknown);
                if (temp != TraitNames.Unknown)
                {
                    allTraits.Add(temp);
                }
            }
            // Realigns the column list so that traitColumnNames[i] and allTraits[i] name the same
            // trait; the row loop depends on this when it indexes both with i. Example: columns A,
            // Bad, C where Bad fails to parse give allTraits A, C. At i=1, Bad differs from C and
            // is removed, leaving A, C.
            if (allTraits.Count != traitColumnNames.Count)
            {
                // No column parsed, so no trait variants are read.
                if (allTraits.Count == 0)
                {
                    traitColumnNames.Clear();
                }
                else
                {
                    int i = 0;
                    while (i < traitColumnNames.Count)
                    {
                        if (i >= allTraits.Count || traitColumnNames[i] != allTraits[i].ToString())
                        {
                            traitColumnNames.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }

            CASAgeGenderFlags representsAllAgesGenders = (CASAgeGenderFlags)0;
            // read all the db rows and add them to unified data list for skill store window
            PaintingData d = null;
            foreach (XmlDbRow row in table.Rows)
            {
                // Rows whose SKU is not installed are skipped entirely and appear in no list.
                if (row.IsInstalled("SKU"))
                {
                    SkillNames skill = row.GetEnum<SkillNames>("Skill", SkillNames.None);
                    OccupationNames occupation = row.GetEnum<OccupationNames>("Occupation", OccupationNames.Undefined);
                    string paintingName = row.GetString("PaintingNames");
                    int minLevel = row.GetInt("MinLevelToPaint");
                    int maxLevel = row.GetInt("MaxLevelToPaint");
                    bool brilliant = row.GetBool("Brilliant");
                    bool masterpiece = row.GetBool("Masterpiece");
                    bool dabble = row.GetBool("Dabble");
                    // Stays 0 when the table has no age/gender column, which keeps the row out of
                    // sPaintingsOfSims.
                    CASAgeGenderFlags representsAgesGenders = 0;
                    if (hasAgesGendersColumn)
                    {
                        string ageGenderString = row.GetString(kAgesGendersColumnName);
                        representsAgesGenders = ParserFunctions.ParseAgeGenderFlags(ageGenderString);
                        representsAllAgesGenders |= representsAgesGenders;
                    }
                    Dictionary<TraitNames, string> traitPaintings = new Dictionary<TraitNames, string>();
                    // An empty cell means no variant for that trait; allTraits[i] pairs with
                    // traitColumnNames[i] because of the realignment above.
                    for (int i = 0; i < traitColumnNames.Count; i++)
                    {
                        string paintingFile = row.GetString(traitColumnNames[i]);
                        if (paintingFile.Length > 0)
                        {
                            traitPaintings.Add(allTraits[i], paintingFile);
                        }
                    }
                    d = new PaintingSkill.PaintingData(skill, occupation, paintingName, minLevel, maxLevel, brilliant, masterpiece, dabble, traitPaintings, representsAgesGenders);
                    paintingDataList.Add(d);

                    // The Contains checks keep these lists free of duplicates across all four
                    // tables.
                    if (!sPaintingSkills.Contains(skill))
                    {
                        sPaintingSkills.Add(skill);
                    }

                    if (!sPaintingOccupations.Contains(occupation))
                    {
                        sPaintingOccupations.Add(occupation);
                    }
                }
            }

            // build level to paintings map and add paintings who represent sims to list
            for (int j = 0; j <= kDabble; j++)
            {
                // Fourteen empty buckets, indices 0 through kDabble, are created before any item
                // is placed.
                levelToPaintingMap.Add(new List<PaintingData>());
            }

            // Each item goes to only one kind of bucket. The flags are checked in the order
            // brilliant, masterpiece, dabble, so a row flagged both brilliant and masterpiece
            // lands only in the brilliant bucket.
            foreach (PaintingData item in paintingDataList)
            {
                if (item.mIsBrilliant)
                {
                    levelToPaintingMap[kBrilliant].Add(item);
                }
                else if (item.mIsMasterpiece)
                {
                    levelToPaintingMap[kMasterpiece].Add(item);
                }
                else if (item.mIsDabble)
                {
                    levelToPaintingMap[kDabble].Add(item);
                }
                else
                {
                    // A normal painting is listed in every level bucket from min to max inclusive;
                    // MinLevelToPaint 3 and MaxLevelToPaint 5 put it in buckets 3, 4 and 5. Both
                    // bounds must stay within 0 to kDabble for this indexing to hold.
                    for (int j = item.mMinLevelCanPaint; j <= item.mMaxLevelCanPaint; j++)
                    {
                        levelToPaintingMap[j].Add(item);
                    }
                }

                // Whether a row is a portrait candidate does not depend on which bucket it went
                // into above.
                if (item.mRepresentsAgesGenders != 0)
                {
                    sPaintingsOfSims.Add(item);
                }
            }
        }

        /// <summary>
        /// Empties every per-size catalogue list and bucket list in place; Startup must have
        /// created them first.
        /// </summary>
        public static void Shutdown()
        {
            foreach (List<List<PaintingData>> levelToPaintingMap in mLevelToPaintingMap)
            {
                levelToPaintingMap.Clear();
            }
            foreach (List<PaintingData> paintingDataList in mPaintingData)
            {
                paintingDataList.Clear();
            }

        }

        /// <summary>
        /// True if any installed row in any canvas table names this skill.
        /// </summary>
        public static bool PaintingsExistForSkill(SkillNames skill)
        {
            return (sPaintingSkills.Contains(skill));
        }

        public static bool PaintingsExistForOccupation(OccupationNames occupation)
        {
            return (sPaintingOccupations.Contains(occupation));
        }

        /// <summary>
        /// Rolls the quality and bucket for the painter, then delegates. The overload overwrites
        /// the rolled quality by deriving it again from the level, which gives the same result.
        /// </summary>
        public static bool PickPainting(Sim s, SkillNames skill, OccupationNames occupation, CanvasSize size, out ResourceKey key, out PaintingQuality q)
        {
            int lvl;
            PickPaintingQualityAndLevel(s, skill, occupation, out q, out lvl);
            return PickPainting(s, skill, occupation, size, out key, out q, lvl);
        }

        /// <summary>
        /// Picks a texture from bucket lvl of the size's map; lvl must lie within 0 to kDabble.
        /// Levels 11 and 12 give Brilliant and Masterpiece, and every other level gives normal.
        /// </summary>
        public static bool PickPainting(Sim s, SkillNames skill, OccupationNames occupation, CanvasSize size, out ResourceKey key, out PaintingQuality q, int lvl)
        {
            switch (lvl)
            {
                case PaintingSkill.kBrilliant:
                    q = PaintingSkill.PaintingQuality.Brilliant;
                    break;
                case PaintingSkill.kMasterpiece:
                    q = PaintingSkill.PaintingQuality.Masterpiece;
                    break;
                default:
                    q = PaintingSkill.PaintingQuality.normal;
                    break;
            }

            // filter painting selection based on skill/occupation
            List<List<PaintingData>> levelToPaintingMap = mLevelToPaintingMap[(int)size];
            // Copied so the removals below leave the shared bucket intact.
            List<PaintingData> paintingChoices = new List<PaintingData>(levelToPaintingMap[lvl]);
            // The index advances only when an entry is kept, because RemoveAt shifts the next item
            // into slot i. A requested skill of None, or an occupation of Undefined or Any,
            // applies no filter on that field.
            for (int i = 0; i < paintingChoices.Count;)
            {
                if (skill != SkillNames.None && skill != paintingChoices[i].mSkill)
                {
                    paintingChoices.RemoveAt(i);
                }
                else if (occupation != OccupationNames.Undefined && occupation != OccupationNames.Any && occupation != paintingChoices[i].mOccupation)
                {
                    paintingChoices.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            // bail out and use missing texture if none were found
            if (paintingChoices.Count == 0)
            {
                key = ResourceKey.CreateTextureKey(kMissingTexture, 0u);
                return false;
            }

            // pick specific painting and then a trait variation for it
            PaintingData d = RandomUtil.GetRandomObjectFromList(paintingChoices);
            // The base texture is always one candidate, and each of the painter's traits that has
            // a variant adds one more; with two matching traits the base has a one-in-three
            // chance.
            List<string> variationChoices = new List<string>();
            variationChoices.Add(d.mBaseName);
            foreach (Trait t in s.TraitManager.List)
            {
                if (d.mTraitPaintings.ContainsKey(t.Guid))
                {
                    variationChoices.Add(d.mTraitPaintings[t.Guid]);
                }
            }
            string name = RandomUtil.GetRandomObjectFromList(variationChoices);

            // split product version from the name if it exists and strip it off to get product specific resource key
            string[] keyParts = name.Split(':');
            // A name of the form texture:Version gives the texture from the text before the colon
            // and a version parsed from the text after it. Without a colon the whole string is the
            // texture and BaseGame is used. Only the first two parts are read.
            ProductVersion version = ProductVersion.BaseGame;
            if (keyParts.Length > 1)
            {
                name = keyParts[0];
                ParserFunctions.TryParseEnum(keyParts[1], out version, ProductVersion.BaseGame);
            }
            // The version is turned into the key's group id.
            key = ResourceKey.CreateTextureKey(name, ResourceUtils.ProductVersionToGroupId(version));

            return true;
        }

        /// <summary>
        /// Chooses a portrait texture for a subject sim by matching its age and gender against the
        /// flags on sPaintingsOfSims, then picks a trait variant from the subject's traits, not the
        /// painter's.
        /// </summary>
        public static bool PickRepresentativePaintingOfASim(CAS.SimDescription subjectSimDesc, CanvasSize size, out ResourceKey key)
        {
            // filter painting selection based on age/gender
            List<PaintingData> paintingChoices = new List<PaintingData>();
            foreach (PaintingData d in sPaintingsOfSims)
            {
                CASAgeGenderFlags paintAges = d.mRepresentsAgesGenders & CASAgeGenderFlags.Ages;
                CASAgeGenderFlags paintGenders = d.mRepresentsAgesGenders & CASAgeGenderFlags.Genders;
                if (paintAges == 0 && paintGenders == 0)
                {
                    // we got an odd painting entry in the table which doesn't specify either ages or genders
                    continue;
                }

                // A row that names only ages matches any gender, and one that names only genders
                // matches any age; a row flagged Child alone fits a child of either gender.
                if (paintAges != 0 && paintGenders == 0)
                {
                    paintGenders = CASAgeGenderFlags.Genders;
                }

                if (paintGenders != 0 && paintAges == 0)
                {
                    paintAges = CASAgeGenderFlags.Ages;
                }

                // Both tests must pass, so a row flagged only for female adults skips a male
                // adult.
                bool matchesAge = (paintAges & subjectSimDesc.Age) != 0;
                bool matchesGender = (paintGenders & subjectSimDesc.Gender) != 0;

                if (matchesAge && matchesGender)
                {
                    paintingChoices.Add(d);
                }
            }

            // bail out and use missing texture if none were found
            if (paintingChoices.Count == 0)
            {
                key = ResourceKey.CreateTextureKey(kMissingTexture, 0u);
                return false;
            }

            // pick specific painting and then a trait variation for it
            PaintingData d2 = RandomUtil.GetRandomObjectFromList(paintingChoices);
            List<string> variationChoices = new List<string>();
            variationChoices.Add(d2.mBaseName);
            foreach (Trait t in subjectSimDesc.TraitManager.List)
            {
                if (d2.mTraitPaintings.ContainsKey(t.Guid))
                {
                    variationChoices.Add(d2.mTraitPaintings[t.Guid]);
                }
            }
            string name = RandomUtil.GetRandomObjectFromList(variationChoices);

            // split product version from the name if it exists and strip it off to get product specific resource key
            string[] keyParts = name.Split(':');
            ProductVersion version = ProductVersion.BaseGame;
            if (keyParts.Length > 1)
            {
                name = keyParts[0];
                ParserFunctions.TryParseEnum(keyParts[1], out version, ProductVersion.BaseGame);
            }
            key = ResourceKey.CreateTextureKey(name, ResourceUtils.ProductVersionToGroupId(version));

            return true;
        }

        /// <summary>
        /// Returns only the quality; the rolled level is discarded.
        /// </summary>
        public static PaintingQuality PickPaintingQuality(Sim s, SkillNames skill, OccupationNames occupation)
        {
            PaintingQuality q;
            int lvl;
            PickPaintingQualityAndLevel(s, skill, occupation, out q, out lvl);
            return q;
        }

        /// <summary>
        /// Turns the painter's standing into a bucket index and rolls for quality. When skill is
        /// Painting, the level comes from the painting skill; when another skill is named and the
        /// sim has it, from that skill; when only a matching occupation is given, from the clamped
        /// job level. In any other case the level stays kDabble, which skips the rolls and gives a
        /// normal dabble painting.
        /// </summary>
        private static void PickPaintingQualityAndLevel(Sim s, SkillNames skill, OccupationNames occupation, out PaintingQuality q, out int lvl)
        {
            lvl = kDabble;
            q = PaintingQuality.normal;
            // Fetched whatever the branch, because the proficient-painter chances below also apply
            // when the level came from another skill or a job.
            PaintingSkill paintingSkill = s.SkillManager.GetSkill<PaintingSkill>(SkillNames.Painting);
            if (skill == SkillNames.Painting)
            {
                if (paintingSkill != null)
                {
                    lvl = s.SkillManager.GetSkillLevel(SkillNames.Painting);
                }
            }
            else if (skill != SkillNames.None)
            {
                if (s.SkillManager.HasElement(skill))
                {
                    lvl = s.SkillManager.GetSkillLevel(skill);
                }
            }
            else if (occupation != OccupationNames.Undefined && occupation != OccupationNames.Any)
            {
                Occupation o = s.Occupation;
                if (o != null && o.Guid == occupation)
                {
                    // Clamped to the range 0 through the job's highest level before it is used as
                    // a bucket index.
                    lvl = MathUtils.Clamp(o.Level, 0, o.HighestLevel);
                }
            }

            if (lvl != kDabble)
            {
                // Masterpiece is rolled first, and the brilliant roll happens only on a miss. At
                // level 9 with default chances and no bonuses, this gives masterpiece 50%,
                // brilliant 25% and normal 25%.
                if (lvl >= kLevelCanMakeMasterpiece)
                {
                    int chance = kChanceMasterpiece;

                    // The branches are exclusive. A proficient painter uses the replacement chance
                    // and ignores ExtraCreative and Perfectionist, and a sim with both traits gets
                    // only ExtraCreative's bonus.
                    if (paintingSkill != null && paintingSkill.IsProficientPainter)
                    {
                        chance = kChanceMasterpieceForProficientPainter;
                    }
                    else if (s.HasTrait(TraitNames.ExtraCreative))
                    {
                        chance += TraitTuning.ExtraCreativeMasterpieceChanceAdd;
                    }
                    else if (s.HasTrait(TraitNames.Perfectionist))
                    {
                        chance += TraitTuning.PerfectionistTraitPaintingMasterpieceChanceAdd;
                    }

                    if (RandomUtil.RandomChance(chance))
                    {
                        q = PaintingQuality.Masterpiece;
                    }
                }

                if (lvl >= kLevelCanMakeBrilliant && q != PaintingQuality.Masterpiece)
                {
                    int chance = kChanceBrilliant;

                    if (paintingSkill != null && paintingSkill.IsProficientPainter)
                    {
                        chance = kChanceBrilliantForProficientPainter;
                    }
                    else if (s.HasTrait(TraitNames.ExtraCreative))
                    {
                        chance += TraitTuning.ExtraCreativeBrilliantChanceAdd;
                    }
                    else if (s.HasTrait(TraitNames.Perfectionist))
                    {
                        chance += TraitTuning.PerfectionistTraitPaintingBrilliantChanceAdd;
                    }

                    if (RandomUtil.RandomChance(chance))
                    {
                        q = PaintingQuality.Brilliant;
                    }
                }
            }

            // Special qualities redirect the level to their own buckets so that PickPainting draws
            // from the brilliant or masterpiece paintings.
            if (q == PaintingQuality.Brilliant)
            {
                lvl = kBrilliant;
            }
            else if (q == PaintingQuality.Masterpiece)
            {
                lvl = kMasterpiece;
            }
        }

        /// <summary>
        /// The counters are raised before TestForNewLifetimeOpp is called, so that check sees this
        /// painting.
        /// </summary>
        public void NotifyPaintingComplete(Sim artist, PaintingQuality qual, CanvasSize size)
        {
            switch (size)
            {
                case CanvasSize.Small:
                    mNumSmallPaintingsPainted++;
                    break;
                case CanvasSize.Medium:
                    mNumMediumPaintingsPainted++;
                    break;
                case CanvasSize.Large:
                    mNumLargePaintingsPainted++;
                    break;
                case CanvasSize.Sketch:
                    mNumSketchPaintingsPainted++;
                    break;
            }

            if (qual == PaintingQuality.Brilliant)
            {
                mNumBrilliantPaintingsMade++;
            }
            else if (qual == PaintingQuality.Masterpiece)
            {
                mNumMasterpiecePaintingsMade++;
            }

            TestForNewLifetimeOpp();

            // Counts down the boost; the painting that brings the count from 1 to 0 resets the
            // multiplier to 1. A count of 0 or -1 is never decremented here, so such a multiplier
            // is not reset by this method.
            if (mValueMultiplier != 1f && mNumBoostedValuePaintings > 0)
            {
                mNumBoostedValuePaintings--;
                if (mNumBoostedValuePaintings == 0)
                {
                    mValueMultiplier = 1f;
                }
            }

            // Once the count is reached, the tip check runs on every later completion; sketches do
            // not count toward it.
            if (mSkillOwner.TraitManager.HasElement(TraitNames.Artistic) && TotalNumPaintingsPainted >= TraitTipsManager.kPaintingCountToShowArtisticTraitTip)
            {
                TraitTipsManager.ShowTraitTip(13271263770231521648ul, mSkillOwner.CreatedSim);
            }
        }
             
        /// <summary>
        /// An Artistic owner gets a painting skill gain modifier equal to the tuned multiplier
        /// minus 1; for example, a 1.5 multiplier adds 0.5. When the toddler book message is shown,
        /// suppressTNS is passed to the base call as true.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            if (SkillOwner.TraitManager.HasElement(TraitNames.Artistic))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Painting, TraitTuning.ArtisticTraitSimPaintingSkillMultiplier - 1f);
            }

            int preLoadLevel = GetSkillBoostFromToddlerBooks();

            if (!suppressTNS && preLoadLevel > 0)
            {
                string message = LocalizeString("SkillLearnedBoostFromToddlerBooksText", new object[] { SkillOwner.CreatedSim, preLoadLevel });
                ShowTNSWindow(message);
                suppressTNS = true;
            }

            base.OnSkillAddition(suppressTNS);
        }

        /// <summary>
        /// Base level-up handling runs first; the conversation topic is added only when CreatedSim
        /// is set.
        /// </summary>
        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();
            Sim sim = SkillOwner.CreatedSim;
            if (sim != null)
            {
                ActiveTopic.AddToSim(sim, "Increased Painting Skill");
            }
        }

        /// <summary>
        /// Every sale adds its price to the total; a tie with the current record keeps the earlier
        /// painting's name and quality.
        /// </summary>
        public void NotifyPaintingSold(ResourceKey pictureKey, string paintingName, string artistName, string qual, int price)
        {
            mMoneyMadeFromSelling += price;
            if (price > mMostValuablePaintingSold)
            {
                mMostValuableSoldPaintingName = paintingName;
                mMostValuableSoldPaintingQualityString = qual;
                mMostValuablePaintingSold = price;
            }
        }

        /// <summary>
        /// Adds to the same total as NotifyPaintingSold, so both paths feed the MoneyMade stat.
        /// </summary>
        public override void MoneyEarned(int money)
        {
            mMoneyMadeFromSelling += money;
        }

        /// <summary>
        /// Keeps the larger multiplier and the larger remaining count, so a weaker boost never
        /// shortens a stronger one. With 1.5 active for 2 paintings, a call with 1.2 and 5 leaves
        /// 1.5 for 5 paintings. A count of -1 is left unchanged.
        /// </summary>
        public void SetValueMultiplier(float multiplier, int numPaintings)
        {
            mValueMultiplier = Math.Max(multiplier, mValueMultiplier);
            if (mNumBoostedValuePaintings != -1)
            {
                mNumBoostedValuePaintings = Math.Max(numPaintings, mNumBoostedValuePaintings);
            }
        }

        public float GetValueMultiplier()
        {
            return mValueMultiplier;
        }

        #region ITrackedStat / ILifetimeOpportunity

        public override List<ITrackedStat> TrackedStats
        {
            get { return mTrackedStats; }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get { return mLifetimeOpportunities; }
        }

        /// <summary>
        /// Each journal stat keeps a reference to its skill and builds its text on every read, so
        /// it always shows the current counters.
        /// </summary>
        private class PaintingsMade : ITrackedStat
        {
            private PaintingSkill mSkill;

            public PaintingsMade(PaintingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return mSkill.LocalizeString("PaintingsMade", mSkill.TotalNumPaintingsPainted); }
            }
        }

        private class SketchesMade : ITrackedStat
        {
            private PaintingSkill mSkill;

            public SketchesMade(PaintingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return mSkill.LocalizeString("SketchesMade", mSkill.TotalNumSketchesSketched); }
            }
        }

        private class BrilliantMade : ITrackedStat
        {
            private PaintingSkill mSkill;

            public BrilliantMade(PaintingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return mSkill.LocalizeString("BrilliantMade", mSkill.mNumBrilliantPaintingsMade); }
            }
        }

        private class MasterpiecesMade : ITrackedStat
        {
            private PaintingSkill mSkill;

            public MasterpiecesMade(PaintingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return mSkill.LocalizeString("MasterpiecesMade", mSkill.mNumMasterpiecePaintingsMade); }
            }
        }

        /// <summary>
        /// Uses MostExpensiveUpdated once any sale has been recorded and MostExpensive while the
        /// record price is still 0; both strings receive the price, name and quality.
        /// </summary>
        private class MostExpensive : ITrackedStat
        {
            private PaintingSkill mSkill;

            public MostExpensive(PaintingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    string stringName = "MostExpensive";
                    if (mSkill.mMostValuablePaintingSold != 0)
                    {
                        stringName = "MostExpensiveUpdated";
                    }
                    return mSkill.LocalizeString(stringName, mSkill.mMostValuablePaintingSold,
                                                    mSkill.mMostValuableSoldPaintingName,
                                                    mSkill.mMostValuableSoldPaintingQualityString);
                }
            }
        }

        private class MoneyMade : ITrackedStat
        {
            private PaintingSkill mSkill;

            public MoneyMade(PaintingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return mSkill.LocalizeString("MoneyMade", mSkill.mMoneyMadeFromSelling); }
            }
        }

        /// <summary>
        /// Each lifetime opportunity reads its completion from the skill's achievement property and
        /// stores its IsNew flag on the skill, so the flag is saved with the skill.
        /// </summary>
        private class BrushMaster : ILifetimeOpportunity
        {
            private PaintingSkill mSkill;

            public BrushMaster(PaintingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return mSkill.LocalizeString("BrushMasterTitle"); }
            }

            public string RewardDescription
            {
                get { return mSkill.LocalizeString("BrushMasterDescription", kNumPaintingsNeededForBrushmaster); }
            }

            public string AchievedDescription
            {
                get { return mSkill.LocalizeString("BrushMasterAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsBrushmaster; }
            }

            public bool IsNew
            {
                get { return mSkill.mBrushMasterIsNew; }
                set { mSkill.mBrushMasterIsNew = value; }
            }
        }

        /// <summary>
        /// Goal completed after kNumBrilliantNeededForProficientPainter brilliant paintings.
        /// </summary>
        private class ProficentPainter : ILifetimeOpportunity
        {
            private PaintingSkill mSkill;

            public ProficentPainter(PaintingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return mSkill.LocalizeString("ProficentPainterTitle"); }
            }

            public string RewardDescription
            {
                get { return mSkill.LocalizeString("ProficentPainterDescription", kNumBrilliantNeededForProficientPainter); }
            }

            public string AchievedDescription
            {
                get { return mSkill.LocalizeString("ProficentPainterAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsProficientPainter; }
            }

            public bool IsNew
            {
                get { return mSkill.mProficientPainterIsNew; }
                set { mSkill.mProficientPainterIsNew = value; }
            }
        }

        /// <summary>
        /// Goal completed after kNumMasterpiecesNeededForMasterPainter masterpieces.
        /// </summary>
        private class MasterPainter : ILifetimeOpportunity
        {
            private PaintingSkill mSkill;

            public MasterPainter(PaintingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return mSkill.LocalizeString("MasterPainterTitle"); }
            }

            public string RewardDescription
            {
                get { return mSkill.LocalizeString("MasterPainterDescription", kNumMasterpiecesNeededForMasterPainter); }
            }

            public string AchievedDescription
            {
                get { return mSkill.LocalizeString("MasterPainterAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsMasterPainter; }
            }

            public bool IsNew
            {
                get { return mSkill.mMasterPainterIsNew; }
                set { mSkill.mMasterPainterIsNew = value; }
            }
        }

        /// <summary>
        /// Recreates both journal lists with new wrappers bound to this skill. The wrappers hold no
        /// state of their own, so rebuilding them loses nothing.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new PaintingsMade(this));
            mTrackedStats.Add(new BrilliantMade(this));
            mTrackedStats.Add(new MasterpiecesMade(this));
            mTrackedStats.Add(new MostExpensive(this));
            mTrackedStats.Add(new MoneyMade(this));
            mTrackedStats.Add(new SketchesMade(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new BrushMaster(this));
            mLifetimeOpportunities.Add(new ProficentPainter(this));
            mLifetimeOpportunities.Add(new MasterPainter(this));
        }
        #endregion

        /// <summary>
        /// Forced styles are checked in a fixed order, so a sim matching both the somber and the
        /// genius lists paints Somber. With the defaults, a sim with the Buzzed buff and none of
        /// the somber buffs gets Genius.
        /// </summary>
        public PaintingStyle GetStyleForNewCapture()
        {
            if (SkillOwnerHasTraitOrBuff(kTraitsThatForceSomberPaintings, kBuffsThatForceSomberPaintings))
            {
                return PaintingStyle.Somber;
            }
            else if (SkillOwnerHasTraitOrBuff(kTraitsThatForceInsanePaintings, kBuffsThatForceInsanePaintings))
            {
                return PaintingStyle.Insane;
            }
            else if (SkillOwnerHasTraitOrBuff(kTraitsThatForceGeniusPaintings, kBuffsThatForceGeniusPaintings))
            {
                return PaintingStyle.Genius;
            }

            // No forced style applies, fall back to the default style
            return (PaintingStyle)5;
        }

        /// <summary>
        /// A listed trait on the sim description or a listed buff on the created sim is enough.
        /// </summary>
        public bool SkillOwnerHasTraitOrBuff(TraitNames[] traits, BuffNames[] buffs)
        {
            return SkillOwnerHasTrait(traits) || SkillOwnerHasBuff(buffs);
        }

        public bool SkillOwnerHasTrait(params TraitNames[] traits)
        {            
            if (SkillOwner.TraitManager.HasAnyElement(traits))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Buffs live on the created sim, so an owner with no created sim never matches.
        /// </summary>
        public bool SkillOwnerHasBuff(params BuffNames[] buffs)
        {
            Sim sim = SkillOwner.CreatedSim;
            if (sim != null && sim.BuffManager.HasAnyElement(buffs))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports the current skill level as an unsigned value.
        /// </summary>
        public uint GetLevelForNewCapture()
        {
            return (uint)(0u + SkillLevel);
        }

        /// <summary>
        /// Checks the unlock rules in turn, and any one grants the style. Any masterpiece unlocks
        /// Genius at any level. At kPaintingStyleUnlockLevel or above, a listed trait unlocks
        /// Somber, Insane or Genius. Each special style entry unlocks its style at the paired
        /// level. With the defaults, a level 9 sim with no traits can paint Somber but not Insane.
        /// </summary>
        public bool SkillOwnerCanPaint(PaintingStyle style)
        {
            if (style == PaintingStyle.Genius && mNumMasterpiecePaintingsMade > 0)
            {
                return true;
            }

            if (SkillLevel >= PaintingSkill.kPaintingStyleUnlockLevel)
            {
                switch (style)
                {
                    case PaintingStyle.Somber:
                        if (SkillOwnerHasTrait(kTraitsThatUnlockSomberPaintings))
                        {
                            return true;
                        }
                        break;
                    case PaintingStyle.Insane:
                        if (SkillOwnerHasTrait(kTraitsThatUnlockInsanePaintings))
                        {
                            return true;
                        }
                        break;
                    case PaintingStyle.Genius:
                        if (SkillOwnerHasTrait(kTraitsThatUnlockGeniusPaintings))
                        {
                            return true;
                        }
                        break;

                    default:
                        break;
                }
            }

            // Indexes kSpecialPaintingStyleUnlockLevels by the styles array's index, so the levels
            // array must be at least as long.
            for (int i = 0; i < kSpecialPaintingStyleUnlockStyles.Length; i++)
            {
                if (kSpecialPaintingStyleUnlockStyles[i] == style &&
                    SkillLevel >= kSpecialPaintingStyleUnlockLevels[i])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both sounds are started as loops.
        /// </summary>
        public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
        {
            classSound1 = new ObjectSound(targetGuid, "rhole_school_artclass_loop");
            classSound1.StartLoop();
            classSound2 = new ObjectSound(targetGuid, "rhole_school_artclass_oneshot");
            classSound2.StartLoop();
        }

        #region Persist

        public override uint GetSkillHash()
        {
            return kHashPaintingSkillSkill;
        }

        /// <summary>
        /// Writes the base skill data and then every painting stat under its own hash key; any
        /// field added here needs a matching read in ImportContent.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);
            writer.WriteInt32(kHashNumSmallPaintingsPainted, mNumSmallPaintingsPainted);
            writer.WriteInt32(kHashNumMediumPaintingsPainted, mNumMediumPaintingsPainted);
            writer.WriteInt32(kHashNumLargePaintingsPainted, mNumLargePaintingsPainted);
            writer.WriteInt32(kHashNumSketchPaintingsPainted, mNumSketchPaintingsPainted);
            writer.WriteInt32(kHashMoneyMadeFromSelling, mMoneyMadeFromSelling);
            writer.WriteInt32(kHashNumBrilliantPaintingsMade, mNumBrilliantPaintingsMade);
            writer.WriteInt32(kHashNumMasterpiecePaintingsMade, mNumMasterpiecePaintingsMade);
            writer.WriteInt32(kHashMostValuablePaintingSold, mMostValuablePaintingSold);
            writer.WriteString(kHashMostValuableSoldPaintingName, mMostValuableSoldPaintingName);
            writer.WriteString(kHashMostValuableSoldPaintingQualityString, mMostValuableSoldPaintingQualityString);
            writer.WriteBool(kHashBrushMasterIsNew, mBrushMasterIsNew);
            writer.WriteBool(kHashProficientPainterIsNew, mProficientPainterIsNew);
            writer.WriteBool(kHashMasterPainterIsNew, mMasterPainterIsNew);
            writer.WriteFloat(kHashValueMultiplier, mValueMultiplier);
            writer.WriteInt32(kHashNumBoostedValuePaintings, mNumBoostedValuePaintings);

            return true;
        }

        /// <summary>
        /// Each read falls back to the field's initial value when its key is absent, so
        /// mValueMultiplier comes back as 1 and the new-opportunity flags come back as true.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);
            reader.ReadInt32(kHashNumSmallPaintingsPainted, out mNumSmallPaintingsPainted, 0);
            reader.ReadInt32(kHashNumMediumPaintingsPainted, out mNumMediumPaintingsPainted, 0);
            reader.ReadInt32(kHashNumLargePaintingsPainted, out mNumLargePaintingsPainted, 0);
            reader.ReadInt32(kHashNumSketchPaintingsPainted, out mNumSketchPaintingsPainted, 0);
            reader.ReadInt32(kHashMoneyMadeFromSelling, out mMoneyMadeFromSelling, 0);
            reader.ReadInt32(kHashNumBrilliantPaintingsMade, out mNumBrilliantPaintingsMade, 0);
            reader.ReadInt32(kHashNumMasterpiecePaintingsMade, out mNumMasterpiecePaintingsMade, 0);
            reader.ReadInt32(kHashMostValuablePaintingSold, out mMostValuablePaintingSold, 0);
            reader.ReadString(kHashMostValuableSoldPaintingName, out mMostValuableSoldPaintingName, "");
            reader.ReadString(kHashMostValuableSoldPaintingQualityString, out mMostValuableSoldPaintingQualityString, "");
            reader.ReadBool(kHashBrushMasterIsNew, out mBrushMasterIsNew, true);
            reader.ReadBool(kHashProficientPainterIsNew, out mProficientPainterIsNew, true);
            reader.ReadBool(kHashMasterPainterIsNew, out mMasterPainterIsNew, true);
            reader.ReadFloat(kHashValueMultiplier, out mValueMultiplier, 1f);
            reader.ReadInt32(kHashNumBoostedValuePaintings, out mNumBoostedValuePaintings, 0);

            return true;
        }

        /// <summary>
        /// Copies every painting tally, record and boost from the other instance of this skill,
        /// overwriting the current values rather than adding to them.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);

            PaintingSkill otherSkill = skill as PaintingSkill;

            mNumSmallPaintingsPainted = otherSkill.mNumSmallPaintingsPainted;
            mNumMediumPaintingsPainted = otherSkill.mNumMediumPaintingsPainted;
            mNumLargePaintingsPainted = otherSkill.mNumLargePaintingsPainted;
            mNumSketchPaintingsPainted = otherSkill.mNumSketchPaintingsPainted;
            mMoneyMadeFromSelling = otherSkill.mMoneyMadeFromSelling;
            mNumBrilliantPaintingsMade = otherSkill.mNumBrilliantPaintingsMade;
            mNumMasterpiecePaintingsMade = otherSkill.mNumMasterpiecePaintingsMade;
            mMostValuablePaintingSold = otherSkill.mMostValuablePaintingSold;
            mMostValuableSoldPaintingName = otherSkill.mMostValuableSoldPaintingName;
            mMostValuableSoldPaintingQualityString = otherSkill.mMostValuableSoldPaintingQualityString;
            mBrushMasterIsNew = otherSkill.mBrushMasterIsNew;
            mProficientPainterIsNew = otherSkill.mProficientPainterIsNew;
            mMasterPainterIsNew = otherSkill.mMasterPainterIsNew;
            mValueMultiplier = otherSkill.mValueMultiplier;
            mNumBoostedValuePaintings = otherSkill.mNumBoostedValuePaintings;
        }

        #endregion
    }
}
