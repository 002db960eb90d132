/*
 * Models a Sim's golf skill as a shot simulation driven by tuning rows loaded into a static
 * per-level table. ParseSkillData fills mGolfData with one GolfSkillData per skill level. Each
 * row's Init builds cumulative weight arrays from its values, and the three special-target
 * dictionaries are filled afterwards. CalculateShotData rolls a shot's quality first and derives
 * its distance, reaction, special target and flight from that quality into a ShotData. Each
 * GolfingSkill instance keeps its own GolferStatistics, which UpdateRecordsWithShotData advances
 * and ExportContent and ImportContent save and load under fixed hash keys. The table and
 * dictionaries are static and shared by every instance, so ParseSkillData has to succeed before
 * any per-level lookup.
 */
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Skill subclass whose instances hold per-Sim golf statistics, while all tuning lives in
    /// static members; per-level methods read mGolfData[SkillLevel], so the Sim's current level
    /// selects which row's weights and ranges apply.
    /// </summary>
    public class GolfingSkill : Skill
    {
        public GolfingSkill(SkillNames guid) : base(guid)
        {
        }

        private GolfingSkill()
        {
        }

        /// <summary>
        /// Returns false when the table is null or has no rows, leaving any earlier table in place.
        /// Otherwise it replaces mGolfData with a fresh array sized MaxSkillLevel + 1, so levels 0
        /// to the maximum each get a slot; levels with no row stay null.
        /// </summary>
        public override bool ParseSkillData(XmlDbTable skillData)
        {
            if (skillData == null)
            {
                return false;
            }

            if (skillData.Rows.Count == 0)
            {
                return false;
            }

            GolfingSkill.mGolfData = new GolfingSkill.GolfSkillData[MaxSkillLevel + 1];

            foreach (XmlDbRow xmlDbRow in skillData.Rows)
            {
                // A missing SkillLevel column reads as -1 and, like any level above MaxSkillLevel,
                // fails the range check, so that row is skipped instead of indexing out of bounds.
                int level = xmlDbRow.GetInt("SkillLevel", -1);
                if (level >= 0 && level <= MaxSkillLevel)
                {
                    // Reusing an existing entry means a second row for the same level overwrites
                    // the first row's values instead of adding another object.
                    if (GolfingSkill.mGolfData[level] == null)
                    {
                        GolfingSkill.mGolfData[level] = new GolfingSkill.GolfSkillData();
                    }

                    // Missing numeric columns default to 0, which gives that outcome zero weight
                    // in the cumulative ranges built by Init.
                    GolfingSkill.mGolfData[level].QualityBadMiss = xmlDbRow.GetInt("QualityBadMiss", 0);
                    GolfingSkill.mGolfData[level].QualityMiss = xmlDbRow.GetInt("QualityMiss", 0);
                    GolfingSkill.mGolfData[level].QualityNegative = xmlDbRow.GetInt("QualityNegative", 0);
                    GolfingSkill.mGolfData[level].QualityNormal = xmlDbRow.GetInt("QualityNormal", 0);
                    GolfingSkill.mGolfData[level].QualityPositive = xmlDbRow.GetInt("QualityPositive", 0);
                    GolfingSkill.mGolfData[level].QualityAwesome = xmlDbRow.GetInt("QualityAwesome", 0);
                    // The Total columns are read from the table, not summed from the weights; they
                    // bound each roll, and a roll above the last cumulative entry falls back to
                    // the rolling method's default result.
                    GolfingSkill.mGolfData[level].QualityTotal = xmlDbRow.GetInt("QualityTotal", 0);
                    GolfingSkill.mGolfData[level].ReactionNegative = xmlDbRow.GetInt("ReactionNegative", 0);
                    GolfingSkill.mGolfData[level].ReactionNormal = xmlDbRow.GetInt("ReactionNormal", 0);
                    GolfingSkill.mGolfData[level].ReactionPositive = xmlDbRow.GetInt("ReactionPositive", 0);
                    GolfingSkill.mGolfData[level].ReactionAwesome = xmlDbRow.GetInt("ReactionAwesome", 0);
                    GolfingSkill.mGolfData[level].ReactionTotal = xmlDbRow.GetInt("ReactionTotal", 0);
                    GolfingSkill.mGolfData[level].DistanceMoodNegative = xmlDbRow.GetInt("DistanceMoodNegative", 0);
                    GolfingSkill.mGolfData[level].DistanceMoodPositive = xmlDbRow.GetInt("DistanceMoodPositive", 0);
                    GolfingSkill.mGolfData[level].DistanceRandomMin = xmlDbRow.GetInt("DistanceRandomMin", 0);
                    GolfingSkill.mGolfData[level].DistanceRandomMax = xmlDbRow.GetInt("DistanceRandomMax", 0);
                    GolfingSkill.mGolfData[level].DistanceTraitFitness = xmlDbRow.GetInt("DistanceTraitFitness", 0);
                    GolfingSkill.mGolfData[level].DistanceTraitAthletic = xmlDbRow.GetInt("DistanceTraitAthletic", 0);
                    GolfingSkill.mGolfData[level].DistanceTraitLoser = xmlDbRow.GetInt("DistanceTraitLoser", 0);
                    GolfingSkill.mGolfData[level].SpecialTargetNone = xmlDbRow.GetInt("SpecialTargetNone", 0);
                    GolfingSkill.mGolfData[level].SpecialTargetCommon = xmlDbRow.GetInt("SpecialTargetCommon", 0);
                    GolfingSkill.mGolfData[level].SpecialTargetUncommon = xmlDbRow.GetInt("SpecialTargetUncommon", 0);
                    GolfingSkill.mGolfData[level].SpecialTargetRare = xmlDbRow.GetInt("SpecialTargetRare", 0);
                    GolfingSkill.mGolfData[level].SpecialTargetTotal = xmlDbRow.GetInt("SpecialTargetTotal", 0);
                    GolfingSkill.mGolfData[level].SkillGainAthleticSkillLevel0 = xmlDbRow.GetFloat("SkillGainAthleticSkillLevel0", 0f);
                    GolfingSkill.mGolfData[level].SkillGainAthleticSkillMaxLevel = xmlDbRow.GetFloat("SkillGainAthleticSkillMaxLevel", 0f);
                    GolfingSkill.mGolfData[level].GolfClubPropName = xmlDbRow.GetString("GolfClubPropName");
                    // Init has to follow the assignments, because it builds the range arrays from
                    // the values just read; a duplicate row rebuilds them from the later row's
                    // values.
                    GolfingSkill.mGolfData[level].Init();
                }
            }
            // Runs after the table is built, so the dictionaries are ready for
            // GetARandomSpecialTarget; its own guard keeps a repeated parse from adding the
            // entries twice.
            InitSpecialTargetData();
            return true;
        }

        /// <summary>
        /// Fills the three frequency dictionaries once, keyed by target name. Each entry pairs that
        /// name with a sound and a tracker type, and the tracker type decides which hit counter a
        /// shot on that target raises.
        /// </summary>
        public static void InitSpecialTargetData()
        {
            if (!GolfingSkill.SpecialTargetsInitialized)
            {
                // The flag is set before the Add calls, so later calls return at once; adding the
                // same keys again would make Dictionary.Add throw on the duplicates.
                GolfingSkill.SpecialTargetsInitialized = true;
                // Common gets four targets, Uncommon four and Rare three; NotTracked entries still
                // play their sound but raise no counter in GolferStatistics.
                GolfingSkill.SpecialTargetsCommon.Add("CarCommon", new GolfingSkill.SpecialTarget("CarCommon", "driverange_offscreen_car_common", GolfingSkill.SpecialTargetFrequency.Common, GolfingSkill.SpecialTargetTrackerTypes.Car));
                GolfingSkill.SpecialTargetsCommon.Add("Water", new GolfingSkill.SpecialTarget("Water", "driverange_offscreen_water", GolfingSkill.SpecialTargetFrequency.Common, GolfingSkill.SpecialTargetTrackerTypes.Water));
                GolfingSkill.SpecialTargetsCommon.Add("GlassCommon", new GolfingSkill.SpecialTarget("GlassCommon", "driverange_offscreen_glass_common", GolfingSkill.SpecialTargetFrequency.Common, GolfingSkill.SpecialTargetTrackerTypes.Window));
                GolfingSkill.SpecialTargetsCommon.Add("Common", new GolfingSkill.SpecialTarget("Common", "driverange_offscreen_common", GolfingSkill.SpecialTargetFrequency.Common, GolfingSkill.SpecialTargetTrackerTypes.NotTracked));
                GolfingSkill.SpecialTargetsUncommon.Add("CarOccasional", new GolfingSkill.SpecialTarget("CarOccasional", "driverange_offscreen_car_occasional", GolfingSkill.SpecialTargetFrequency.Uncommon, GolfingSkill.SpecialTargetTrackerTypes.Car));
                GolfingSkill.SpecialTargetsUncommon.Add("GlassOccasional", new GolfingSkill.SpecialTarget("GlassOccasional", "driverange_offscreen_glass_occasional", GolfingSkill.SpecialTargetFrequency.Uncommon, GolfingSkill.SpecialTargetTrackerTypes.Window));
                GolfingSkill.SpecialTargetsUncommon.Add("InjuryOccasional", new GolfingSkill.SpecialTarget("InjuryOccasional", "driverange_offscreen_injury_occasional", GolfingSkill.SpecialTargetFrequency.Uncommon, GolfingSkill.SpecialTargetTrackerTypes.PossibleInjury));
                GolfingSkill.SpecialTargetsUncommon.Add("Occasional", new GolfingSkill.SpecialTarget("Occasional", "driverange_offscreen_occasional", GolfingSkill.SpecialTargetFrequency.Uncommon, GolfingSkill.SpecialTargetTrackerTypes.NotTracked));
                GolfingSkill.SpecialTargetsRare.Add("CarRare", new GolfingSkill.SpecialTarget("CarRare", "driverange_offscreen_car_rare", GolfingSkill.SpecialTargetFrequency.Rare, GolfingSkill.SpecialTargetTrackerTypes.Car));
                GolfingSkill.SpecialTargetsRare.Add("InjuryRare", new GolfingSkill.SpecialTarget("InjuryRare", "driverange_offscreen_injury_rare", GolfingSkill.SpecialTargetFrequency.Rare, GolfingSkill.SpecialTargetTrackerTypes.PossibleInjury));
                GolfingSkill.SpecialTargetsRare.Add("Rare", new GolfingSkill.SpecialTarget("Rare", "driverange_offscreen_rare", GolfingSkill.SpecialTargetFrequency.Rare, GolfingSkill.SpecialTargetTrackerTypes.NotTracked));
            }
        }

        /// <summary>
        /// Clears the golf statistics in place after the base reset, so existing references to
        /// GolferStats keep pointing at the zeroed object.
        /// </summary>
        public override void ResetStats()
        {
            base.ResetStats();
            GolferStats.Reset();
        }

        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();
        }

        /// <summary>
        /// Uses the tuning row for the Sim's current level, so mGolfData must already be parsed and
        /// hold a row at that index.
        /// </summary>
        public GolfShotQuality GetARandomShotQuality()
        {
            return GolfingSkill.mGolfData[SkillLevel].GetARandomShotQuality();
        }

        /// <summary>
        /// The prop name comes from the current level's row, so the table can give each level a
        /// different club.
        /// </summary>
        public string GetGolfClubPropName()
        {
            return GolfingSkill.mGolfData[SkillLevel].GolfClubPropName;
        }

        public override uint GetSkillHash()
        {
            return kHashGolfingSkill;
        }

        /// <summary>
        /// Writes the base skill data first, then each of the seven statistics under its own hash
        /// key. ImportContent reads the same keys, so changing a key here without changing it there
        /// makes that statistic load back as 0.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);
            writer.WriteUint32(kHashPersonalBestYards, GolferStats.PersonalBestYards);
            writer.WriteUint32(kHashNumberOfSwingsTaken, GolferStats.NumberOfSwingsTaken);
            writer.WriteUint32(kHashCumulativeYards, GolferStats.CumulativeYards);
            writer.WriteUint32(kHashNumberOfHitsWindow, GolferStats.NumberOfHitsWindow);
            writer.WriteUint32(kHashNumberOfHitsWater, GolferStats.NumberOfHitsWater);
            writer.WriteUint32(kHashNumberOfHitsCar, GolferStats.NumberOfHitsCar);
            writer.WriteUint32(kHashNumberOfHitsPossibleInjury, GolferStats.NumberOfHitsPossibleInjury);
            return true;
        }

        /// <summary>
        /// Any key absent from the stream reads back as 0, so data saved without golf statistics
        /// loads with empty counters.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);
            reader.ReadUint32(kHashPersonalBestYards, out GolferStats.PersonalBestYards, 0u);
            reader.ReadUint32(kHashNumberOfSwingsTaken, out GolferStats.NumberOfSwingsTaken, 0u);
            reader.ReadUint32(kHashCumulativeYards, out GolferStats.CumulativeYards, 0u);
            reader.ReadUint32(kHashNumberOfHitsWindow, out GolferStats.NumberOfHitsWindow, 0u);
            reader.ReadUint32(kHashNumberOfHitsWater, out GolferStats.NumberOfHitsWater, 0u);
            reader.ReadUint32(kHashNumberOfHitsCar, out GolferStats.NumberOfHitsCar, 0u);
            reader.ReadUint32(kHashNumberOfHitsPossibleInjury, out GolferStats.NumberOfHitsPossibleInjury, 0u);
            return true;
        }

        /// <summary>
        /// Overwrites this skill's statistics with the other skill's values field by field. The
        /// argument is dereferenced, so it cannot be null; a null GolferStats on it resets the
        /// counters instead (see GolferStatistics.Copy).
        /// </summary>
        public void Copy(GolfingSkill golfingSkill)
        {
            GolferStats.Copy(golfingSkill.GolferStats);
        }

        /// <summary>
        /// The base merge runs first; the golf statistics are then taken from the incoming skill,
        /// replacing the local counts instead of adding to them.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            Copy(skill as GolfingSkill);
        }

        /// <summary>
        /// After the base addition, adds an Athletic-based modifier to the Golfing skill gain. This
        /// happens only when the table is loaded, the current level has a slot and the owner has an
        /// Athletic skill.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            base.OnSkillAddition(suppressTNS);
            // Checking both null and length guards the index below against a table that was never
            // parsed or is shorter than the current level.
            if ((GolfingSkill.mGolfData != null) && (SkillLevel < GolfingSkill.mGolfData.Length))
            {
                if (SkillOwner.SkillManager.GetElement(SkillNames.Athletic) is Athletic athleticSkill)
                {
                    float skillGainModifier = GolfingSkill.mGolfData[SkillLevel].GetSkillGainAthleticSkill(athleticSkill);
                    SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Golfing, skillGainModifier);
                }
            }
        }

        /// <summary>
        /// The clone gets its own new empty statistics; this instance's statistics are kept.
        /// </summary>
        public override Skill Clone(SimDescription owner)
        {
            GolfingSkill golfClone = base.Clone(owner) as GolfingSkill;
            golfClone.GolferStats = new GolferStatistics();
            return golfClone;
        }

        /// <summary>
        /// Per-instance counters; Clone swaps in a new object, while Copy, ImportContent and
        /// ResetStats change this object's fields.
        /// </summary>
        public GolferStatistics GolferStats = new GolferStatistics();

        /// <summary>
        /// Percent thresholds for GetRandomShotFlight, one straight/hook pair per quality band,
        /// with the rest of the roll becoming a slice; for Negative, a roll below 2 is straight,
        /// above 51 is hook, and 2 to 51 is slice.
        /// </summary>
        private const int kNegativeQuality_ChanceOfStraight = 2;

        private const int kNegativeQuality_ChanceOfHook = 49;

        private const int kNormalQuality_ChanceOfStraight = 70;

        private const int kNormalQuality_ChanceOfHook = 15;

        private const int kPositiveQuality_ChanceOfStraight = 80;

        private const int kPositiveQuality_ChanceOfHook = 10;

        /// <summary>
        /// For Awesome, a roll below 98 is straight, above 99 is hook, and 98 or 99 is slice.
        /// </summary>
        private const int kAwesomeQuality_ChanceOfStraight = 98;

        private const int kAwesomeQuality_ChanceOfHook = 1;

        /// <summary>
        /// Hash keys naming this skill and each saved statistic in the property stream;
        /// ImportContent finds saved values only under these exact keys.
        /// </summary>
        private const uint kHashGolfingSkill = 4166372382u;

        private const uint kHashPersonalBestYards = 731628782u;

        private const uint kHashNumberOfSwingsTaken = 2227730801u;

        private const uint kHashCumulativeYards = 434581079u;

        private const uint kHashNumberOfHitsWindow = 1698356867u;

        private const uint kHashNumberOfHitsWater = 3361402092u;

        private const uint kHashNumberOfHitsCar = 2976817567u;

        private const uint kHashNumberOfHitsPossibleInjury = 2248864779u;

        /// <summary>
        /// Static per-level tuning shared by every GolfingSkill instance, indexed by skill level
        /// and rebuilt on each successful ParseSkillData.
        /// </summary>
        public static GolfSkillData[] mGolfData;

        /// <summary>
        /// Guard for InitSpecialTargetData; once set to true, nothing shown here sets it back to
        /// false.
        /// </summary>
        public static bool SpecialTargetsInitialized = false;

        /// <summary>
        /// Target pools that GetARandomSpecialTarget picks from once a frequency band has been
        /// rolled.
        /// </summary>
        public static Dictionary<string, SpecialTarget> SpecialTargetsCommon = new Dictionary<string, SpecialTarget>();

        public static Dictionary<string, SpecialTarget> SpecialTargetsUncommon = new Dictionary<string, SpecialTarget>();

        public static Dictionary<string, SpecialTarget> SpecialTargetsRare = new Dictionary<string, SpecialTarget>();

        /// <summary>
        /// Outcome of one swing as built by CalculateShotData; shotSpecialTarget stays null when no
        /// target was hit.
        /// </summary>
        [Persistable]
        public class ShotData
        {
            public ShotData()
            {
            }

            /// <summary>
            /// Returns every field to zero or the lowest enum member and drops the target, so a
            /// reused instance reports NotTracked and plays no sound.
            /// </summary>
            public void Clear()
            {
                shotNumber = 0u;
                mood = 0;
                shotQuality = GolfShotQuality.BadMiss;
                shotFlight = GolfShotFlight.Miss;
                shotReaction = GolfShotReaction.Negative;
                distance = 0u;
                shotSpecialTarget = null;
            }

            /// <summary>
            /// Does nothing when no target was hit, so it can be called for every shot.
            /// </summary>
            public void PlaySpecialTargetSound(ObjectGuid objectHandle)
            {
                if (shotSpecialTarget != null)
                {
                    shotSpecialTarget.PlaySound(objectHandle);
                }
            }

            /// <summary>
            /// Lets UpdateRecordsWithShotData count a hit without null-checking the target itself.
            /// </summary>
            public SpecialTargetTrackerTypes GetSpecialTargetTrackerType()
            {
                if (shotSpecialTarget != null)
                {
                    return shotSpecialTarget.mTrackerType;
                }

                return SpecialTargetTrackerTypes.NotTracked;
            }

            public uint shotNumber;

            public int mood;

            public GolfShotQuality shotQuality;

            public GolfShotFlight shotFlight;

            /// <summary>
            /// Starts as Negative, matching Clear; GolfShotReaction has no member with value 0, so
            /// the field's default would otherwise be an unnamed value.
            /// </summary>
            public GolfShotReaction shotReaction = GolfShotReaction.Negative;

            public uint distance;

            public SpecialTarget shotSpecialTarget;
        }

        /// <summary>
        /// Off-screen object a long shot can hit, made of a name, a sound started on the shot's
        /// object, a frequency band and the counter it raises.
        /// </summary>
        [Persistable]
        public class SpecialTarget
        {
            public SpecialTarget()
            {
            }

            public SpecialTarget(string targetName, string soundName, SpecialTargetFrequency frequency, SpecialTargetTrackerTypes trackerType)
            {
                mTargetName = targetName;
                mSoundName = soundName;
                mFrequency = frequency;
                mTrackerType = trackerType;
            }

            public void PlaySound(ObjectGuid objectHandle)
            {
                Audio.StartObjectSound(objectHandle, mSoundName, false);
            }

            public string mTargetName;

            public string mSoundName;

            /// <summary>
            /// Defaults to Common, so an instance made by the parameterless constructor reports
            /// that band until the field is set.
            /// </summary>
            public SpecialTargetFrequency mFrequency = SpecialTargetFrequency.Common;

            public SpecialTargetTrackerTypes mTrackerType;
        }

        /// <summary>
        /// Running totals for one Sim's golf. Every field is uint, which is why GetShotDistance
        /// clamps negative distances to 0 before they arrive here.
        /// </summary>
        [Persistable]
        public class GolferStatistics
        {
            public GolferStatistics()
            {
            }

            /// <summary>
            /// Copy constructor; a null source gives all-zero counters because Copy falls back to
            /// Reset.
            /// </summary>
            public GolferStatistics(GolferStatistics stats)
            {
                Copy(stats);
            }

            /// <summary>
            /// Copies all seven counters; a null source resets them to zero instead of keeping the
            /// old values.
            /// </summary>
            public void Copy(GolferStatistics stats)
            {
                if (stats != null)
                {
                    PersonalBestYards = stats.PersonalBestYards;
                    NumberOfSwingsTaken = stats.NumberOfSwingsTaken;
                    CumulativeYards = stats.CumulativeYards;
                    NumberOfHitsWindow = stats.NumberOfHitsWindow;
                    NumberOfHitsWater = stats.NumberOfHitsWater;
                    NumberOfHitsCar = stats.NumberOfHitsCar;
                    NumberOfHitsPossibleInjury = stats.NumberOfHitsPossibleInjury;
                }
                else
                {
                    Reset();
                }
            }

            public void Reset()
            {
                PersonalBestYards = 0u;
                NumberOfSwingsTaken = 0u;
                CumulativeYards = 0u;
                NumberOfHitsWindow = 0u;
                NumberOfHitsWater = 0u;
                NumberOfHitsCar = 0u;
                NumberOfHitsPossibleInjury = 0u;
            }

            /// <summary>
            /// Records one swing: the swing count always rises, cumulative yards grow by the
            /// distance, and the matching special-target counter increases. A record needs strictly
            /// more yards than the current best, so with a best of 180, a 180 shot leaves
            /// justAchievedRecord false, while 181 sets it and becomes the best.
            /// </summary>
            public void UpdateRecordsWithShotData(ShotData shotData, out bool justAchievedRecord)
            {
                NumberOfSwingsTaken += 1u;
                bool isNewRecord = false;
                if (shotData.distance > PersonalBestYards)
                {
                    PersonalBestYards = shotData.distance;
                    isNewRecord = true;
                }

                CumulativeYards += shotData.distance;
                IncrementSpecialTargetStats(shotData.GetSpecialTargetTrackerType());
                justAchievedRecord = isNewRecord;
            }

            /// <summary>
            /// NotTracked and MaxNum match no case and leave every counter unchanged.
            /// </summary>
            public void IncrementSpecialTargetStats(SpecialTargetTrackerTypes trackerType)
            {
                switch (trackerType)
                {
                    case SpecialTargetTrackerTypes.Window:
                        NumberOfHitsWindow += 1u;
                        break;
                    case SpecialTargetTrackerTypes.Water:
                        NumberOfHitsWater += 1u;
                        break;
                    case SpecialTargetTrackerTypes.Car:
                        NumberOfHitsCar += 1u;
                        break;
                    case SpecialTargetTrackerTypes.PossibleInjury:
                        NumberOfHitsPossibleInjury += 1u;
                        break;
                }
            }

            public uint PersonalBestYards;

            public uint NumberOfSwingsTaken;

            public uint CumulativeYards;

            public uint NumberOfHitsWindow;

            public uint NumberOfHitsWater;

            public uint NumberOfHitsCar;

            public uint NumberOfHitsPossibleInjury;
        }

        /// <summary>
        /// One tuning row for a single skill level: integer weights for each outcome band, distance
        /// bounds and trait bonuses, plus cumulative arrays built by Init that turn one random roll
        /// into a band.
        /// </summary>
        public class GolfSkillData
        {
            public void Init()
            {
                InitQualityRange();
                InitReactionRange();
                InitSpecialTargetRange();
            }

            /// <summary>
            /// Builds running totals in GolfShotQuality order, so index i is the upper bound for
            /// quality i; for example, weights 5, 10, 20, 40, 20 and 5 give 5, 15, 35, 75, 95 and
            /// 100.
            /// </summary>
            public void InitQualityRange()
            {
                int count = 6;
                mQualityRange = new int[count];
                int runningTotal = QualityBadMiss;
                mQualityRange[0] = runningTotal;
                runningTotal += QualityMiss;
                mQualityRange[1] = runningTotal;
                runningTotal += QualityNegative;
                mQualityRange[2] = runningTotal;
                runningTotal += QualityNormal;
                mQualityRange[3] = runningTotal;
                runningTotal += QualityPositive;
                mQualityRange[4] = runningTotal;
                runningTotal += QualityAwesome;
                mQualityRange[5] = runningTotal;
            }

            /// <summary>
            /// Slot 0 stays 0 and slots 1 to 4 hold running totals, so each index equals the
            /// GolfShotReaction value it stands for (Negative = 1); for example, weights 10, 50, 30
            /// and 10 give 0, 10, 60, 90 and 100.
            /// </summary>
            public void InitReactionRange()
            {
                int count = 5;
                mReactionRange = new int[count];
                int runningTotal = ReactionNegative;
                mReactionRange[1] = runningTotal;
                runningTotal += ReactionNormal;
                mReactionRange[2] = runningTotal;
                runningTotal += ReactionPositive;
                mReactionRange[3] = runningTotal;
                runningTotal += ReactionAwesome;
                mReactionRange[4] = runningTotal;
            }

            /// <summary>
            /// Index order matches SpecialTargetFrequency, with None at 0, so a roll within the
            /// None weight produces no target.
            /// </summary>
            public void InitSpecialTargetRange()
            {
                int count = 4;
                mSpecialTargetRange = new int[count];
                int runningTotal = SpecialTargetNone;
                mSpecialTargetRange[0] = runningTotal;
                runningTotal += SpecialTargetCommon;
                mSpecialTargetRange[1] = runningTotal;
                runningTotal += SpecialTargetUncommon;
                mSpecialTargetRange[2] = runningTotal;
                runningTotal += SpecialTargetRare;
                mSpecialTargetRange[3] = runningTotal;
            }

            /// <summary>
            /// Picks the first band whose running total is at least the roll. With ranges 5, 15,
            /// 35, 75, 95 and 100, a roll of 12 gives Miss and a roll of 35 gives Negative; a roll
            /// above every total leaves BadMiss.
            /// </summary>
            public GolfShotQuality GetARandomShotQuality()
            {
                GolfShotQuality result = GolfShotQuality.BadMiss;
                int roll = RandomUtil.GetInt(QualityTotal);
                for (int i = 0; i < mQualityRange.Length; i++)
                {
                    if (roll <= mQualityRange[i])
                    {
                        result = (GolfShotQuality)i;
                        break;
                    }
                }

                return result;
            }

            /// <summary>
            /// Splits a roll from RandomUtil.GetInt(100) three ways: below chanceStraight is
            /// Straight, above 100 - chanceHook is Hook, and anything between is Slice. For Normal
            /// (70, 15), 69 is Straight, 70 to 85 is Slice, and 86 or more is Hook.
            /// </summary>
            private GolfShotFlight GetRandomShotFlight(int chanceStraight, int chanceHook)
            {
                int roll = RandomUtil.GetInt(100);
                if (roll < chanceStraight)
                {
                    return GolfShotFlight.Straight;
                }
                else if (roll > 100 - chanceHook)
                {
                    return GolfShotFlight.Hook;
                }
                return GolfShotFlight.Slice;
            }

            /// <summary>
            /// BadMiss, Miss and any value outside Negative to Awesome give the Miss flight without
            /// a roll; the literals 2 and 1 equal the Negative straight and Awesome hook constants.
            /// </summary>
            public GolfShotFlight GetARandomShotFlight(GolfShotQuality shotQuality)
            {
                switch (shotQuality)
                {
                    case GolfingSkill.GolfShotQuality.Negative:
                        return GetRandomShotFlight(2, kNegativeQuality_ChanceOfHook);
                    case GolfingSkill.GolfShotQuality.Normal:
                        return GetRandomShotFlight(kNormalQuality_ChanceOfStraight, kNormalQuality_ChanceOfHook);
                    case GolfingSkill.GolfShotQuality.Positive:
                        return GetRandomShotFlight(kPositiveQuality_ChanceOfStraight, kPositiveQuality_ChanceOfHook);
                    case GolfingSkill.GolfShotQuality.Awesome:
                        return GetRandomShotFlight(kAwesomeQuality_ChanceOfStraight, 1);
                    default:
                        return GolfShotFlight.Miss;
                }
            }

            /// <summary>
            /// BadMiss and Miss return Negative at once. Other qualities roll within part of 0 to
            /// ReactionTotal: Negative the lower three quarters, Normal all of it, Positive the
            /// upper three quarters, and Awesome the top quarter. With ReactionTotal 100, Negative
            /// rolls 0 to 75 and Awesome rolls 75 to 100.
            /// </summary>
            public GolfShotReaction GetARandomShotReaction(GolfShotQuality shotQuality, uint shotDistance)
            {
                GolfShotReaction result = GolfShotReaction.Negative;
                int min = 0;
                int reactionTotal = ReactionTotal;
                int range = reactionTotal - min;
                int threeQuarterRange = 3 * range / 4;
                int roll = 0;
                switch (shotQuality)
                {
                    case GolfShotQuality.BadMiss:
                        result = GolfShotReaction.Negative;
                        return result;
                    case GolfShotQuality.Miss:
                        result = GolfShotReaction.Negative;
                        return result;
                    case GolfShotQuality.Negative:
                        roll = RandomUtil.GetInt(min, min + threeQuarterRange);
                        break;
                    case GolfShotQuality.Normal:
                        roll = RandomUtil.GetInt(min, reactionTotal);
                        break;
                    case GolfShotQuality.Positive:
                        roll = RandomUtil.GetInt(reactionTotal - threeQuarterRange, reactionTotal);
                        break;
                    case GolfShotQuality.Awesome:
                        roll = RandomUtil.GetInt(min + threeQuarterRange, reactionTotal);
                        break;
                }

                // A shot shorter than the level's minimum random distance has its roll cut to
                // three quarters with integer division, so 90 becomes 67, which pushes it toward a
                // lower band.
                if (shotDistance < DistanceRandomMin)
                {
                    roll = (roll * 3) / 4;
                }

                result = GolfShotReaction.Negative;
                // Starts at 1 because slot 0 of mReactionRange is an unused zero; a roll above
                // every running total keeps Negative. With ranges 0, 10, 60, 90 and 100, a roll of
                // 67 gives Positive.
                for (int i = 1; i < mReactionRange.Length; i++)
                {
                    if (roll <= mReactionRange[i])
                    {
                        result = (GolfShotReaction)i;
                        break;
                    }
                }

                return result;
            }

            /// <summary>
            /// Adds a mood term, trait bonuses and a quality-dependent random amount, then clamps
            /// any total below zero to 0.
            /// </summary>
            public uint GetShotDistance(GolfShotQuality shotQuality, int mood, bool hasFitnessTrait, bool hasAthleticTrait, bool hasLoserTrait)
            {
                int distance = 0;
                // Maps mood from -100 to 100 linearly: at -100 the term is -DistanceMoodNegative,
                // and each mood step adds (Positive - Negative)/200 with integer division. With
                // Negative 10 and Positive 30, mood 0 gives 100*20/200 - 10 = 0, and mood 100
                // gives 10.
                distance += ((mood - -100) * (DistanceMoodPositive - DistanceMoodNegative) / 200) - DistanceMoodNegative;
                if (hasFitnessTrait)
                {
                    distance += DistanceTraitFitness;
                }

                if (hasAthleticTrait)
                {
                    distance += DistanceTraitAthletic;
                }

                if (hasLoserTrait)
                {
                    distance += DistanceTraitLoser;
                }

                // The random spans mirror the reaction roll: Negative takes the lower three
                // quarters of Min to Max, Normal all of it, Positive the upper three quarters, and
                // Awesome the top quarter. With Min 100 and Max 200, Awesome adds 175 to 200.
                int range = DistanceRandomMax - DistanceRandomMin;
                int threeQuarterRange = 3 * range / 4;
                switch (shotQuality)
                {
                    // Both miss qualities discard the mood and trait total already accumulated, so
                    // a miss travels 0.
                    case GolfingSkill.GolfShotQuality.BadMiss:
                        distance = 0;
                        break;
                    case GolfingSkill.GolfShotQuality.Miss:
                        distance = 0;
                        break;
                    case GolfingSkill.GolfShotQuality.Negative:
                        distance += RandomUtil.GetInt(DistanceRandomMin, DistanceRandomMin + threeQuarterRange);
                        break;
                    case GolfingSkill.GolfShotQuality.Normal:
                        distance += RandomUtil.GetInt(DistanceRandomMin, DistanceRandomMax);
                        break;
                    case GolfingSkill.GolfShotQuality.Positive:
                        distance += RandomUtil.GetInt(DistanceRandomMax - threeQuarterRange, DistanceRandomMax);
                        break;
                    case GolfingSkill.GolfShotQuality.Awesome:
                        distance += RandomUtil.GetInt(DistanceRandomMin + threeQuarterRange, DistanceRandomMax);
                        break;
                }

                uint result;
                // A negative total, possible when the mood or trait terms are below zero, is
                // clamped to 0, since casting it to uint would wrap to a huge distance.
                if (distance < 0)
                {
                    result = 0u;
                }
                else
                {
                    result = (uint)distance;
                }

                return result;
            }

            /// <summary>
            /// Only Normal, Positive and Awesome shots (quality 3 or more) longer than 50 can hit a
            /// target; any other shot returns null. A roll that maps to None, or falls above every
            /// running total, also returns null because frequency stays None.
            /// </summary>
            public SpecialTarget GetARandomSpecialTarget(GolfShotQuality shotQuality, uint distance)
            {
                SpecialTarget result = null;
                if ((int)shotQuality >= 3 && distance > 50u)
                {
                    SpecialTargetFrequency frequency = SpecialTargetFrequency.None;
                    int roll = RandomUtil.GetInt(SpecialTargetTotal);
                    for (int i = 0; i < mSpecialTargetRange.Length; i++)
                    {
                        if (roll <= mSpecialTargetRange[i])
                        {
                            frequency = (SpecialTargetFrequency)i;
                            break;
                        }
                    }

                    // Each band picks an entry from its own dictionary through RandomUtil, so
                    // InitSpecialTargetData must already have filled the dictionaries.
                    if (frequency != SpecialTargetFrequency.Common)
                    {
                        if (frequency != SpecialTargetFrequency.Uncommon)
                        {
                            if (frequency == SpecialTargetFrequency.Rare)
                            {
                                result = RandomUtil.GetRandomObjectFromDictionary(SpecialTargetsRare);
                            }
                        }
                        else
                        {
                            result = RandomUtil.GetRandomObjectFromDictionary(SpecialTargetsUncommon);
                        }
                    }
                    else
                    {
                        result = RandomUtil.GetRandomObjectFromDictionary(SpecialTargetsCommon);
                    }
                }

                return result;
            }

            /// <summary>
            /// The order matters: quality is rolled first, distance depends on it, reaction and
            /// special target depend on both, and flight depends on quality alone. Moving a step
            /// earlier would feed it the default value of a field not yet set.
            /// </summary>
            public void CalculateShotData(uint shotNumber, int mood, bool hasFitnessTrait, bool hasAthleticTrait, bool hasLoserTrait, out ShotData shotData)
            {
                shotData = new ShotData();
                shotData.shotNumber = shotNumber;
                shotData.mood = mood;
                shotData.shotQuality = GetARandomShotQuality();
                shotData.distance = GetShotDistance(shotData.shotQuality, mood, hasFitnessTrait, hasAthleticTrait, hasLoserTrait);
                shotData.shotReaction = GetARandomShotReaction(shotData.shotQuality, shotData.distance);
                shotData.shotSpecialTarget = GetARandomSpecialTarget(shotData.shotQuality, shotData.distance);
                shotData.shotFlight = GetARandomShotFlight(shotData.shotQuality);
            }

            /// <summary>
            /// Interpolates between the two gain values by Athletic level, using (level + 1) / (max
            /// + 1), so even level 0 gets part of the step. With max 10, Level0 1.0 and MaxLevel
            /// 2.0, level 0 gives about 1.09 and level 10 gives 2.0; a null skill gives 0.
            /// </summary>
            public float GetSkillGainAthleticSkill(Athletic athleticSkill)
            {
                float result = 0f;
                if (athleticSkill != null)
                {
                    float levelRatio = (athleticSkill.SkillLevel + 1f) / (athleticSkill.MaxSkillLevel + 1f);
                    result = levelRatio * (SkillGainAthleticSkillMaxLevel - SkillGainAthleticSkillLevel0) + SkillGainAthleticSkillLevel0;
                }

                return result;
            }

            public int SkillLevel;

            public int QualityBadMiss;

            public int QualityMiss;

            public int QualityNegative;

            public int QualityNormal;

            public int QualityPositive;

            public int QualityAwesome;

            public int QualityTotal;

            public int ReactionNegative;

            public int ReactionNormal;

            public int ReactionPositive;

            public int ReactionAwesome;

            public int ReactionTotal;

            /// <summary>
            /// Distance tuning: the two mood values set the mood term's endpoints, the random
            /// bounds set the quality-dependent span and the short-shot reaction cut, and each
            /// trait value is added when its flag is set.
            /// </summary>
            public int DistanceMoodNegative;

            public int DistanceMoodPositive;

            public int DistanceRandomMin;

            public int DistanceRandomMax;

            public int DistanceTraitFitness;

            public int DistanceTraitAthletic;

            public int DistanceTraitLoser;

            public int SpecialTargetNone;

            public int SpecialTargetCommon;

            public int SpecialTargetUncommon;

            public int SpecialTargetRare;

            public int SpecialTargetTotal;

            /// <summary>
            /// Endpoints that GetSkillGainAthleticSkill interpolates across Athletic levels.
            /// </summary>
            public float SkillGainAthleticSkillLevel0;

            public float SkillGainAthleticSkillMaxLevel;

            public string GolfClubPropName;

            /// <summary>
            /// Cumulative arrays built by Init; they are null until Init runs, so a row has to be
            /// initialised before any roll uses it.
            /// </summary>
            public int[] mQualityRange;

            public int[] mReactionRange;

            public int[] mSpecialTargetRange;
        }

        /// <summary>
        /// The member order is relied on: quality rolls cast an array index to this type, and
        /// GetARandomSpecialTarget compares against 3 (Normal). MaxNum follows the six real values,
        /// and no roll here produces it.
        /// </summary>
        public enum GolfShotQuality
        {
            BadMiss,

            Miss,

            Negative,

            Normal,

            Positive,

            Awesome,

            MaxNum
        }

        /// <summary>
        /// Miss is returned for any quality outside Negative to Awesome; the other three come from
        /// the percent split in GetRandomShotFlight.
        /// </summary>
        public enum GolfShotFlight
        {
            Miss,

            Hook,

            Straight,

            Slice,

            MaxNum
        }

        /// <summary>
        /// Starts at 1 so the values line up with mReactionRange slots 1 to 4;
        /// default(GolfShotReaction) is 0, which has no name here.
        /// </summary>
        public enum GolfShotReaction
        {
            Negative = 1,
            Normal,
            Positive,
            Awesome,
            MaxNum
        }

        /// <summary>
        /// The values index mSpecialTargetRange, with None at slot 0 producing no target.
        /// </summary>
        public enum SpecialTargetFrequency
        {
            None,

            Common,

            Uncommon,

            Rare,

            MaxNum
        }

        /// <summary>
        /// Selects which GolferStatistics counter a target hit raises; NotTracked raises none.
        /// </summary>
        public enum SpecialTargetTrackerTypes
        {
            NotTracked,

            Window,

            Water,

            Car,

            PossibleInjury,

            MaxNum
        }
    }
}
