/*
 * Tracks a cat's hunting skill: it counts caught prey by prey type and by rarity, saves and
 * restores those counts, and decides which prey the cat's current level allows it to catch.
 * RegisterCaughtPrey is the write path, raising both counters and sending events. The tracked-stat
 * and lifetime-opportunity helper classes hold a reference back to the skill and read its
 * dictionaries and flags live, so journal text and completion always show the latest counts.
 * ExportContent and ImportContent store the two dictionaries as pairs of index-aligned arrays,
 * plus one "is new" flag per opportunity. The CanCatch methods scan the minor pet, beetle and fish
 * data tables for a prey entry whose level window holds the skill level.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Objects.Fishing;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Skill subclass for cat hunting. Its counters live in two dictionaries that the Clone and
    /// import paths create before use.
    /// </summary>
    public class CatHuntingSkill : Skill
    {
        #region Tuning
        /// <summary>
        /// Prefix for every localized string of this skill. LocalizeString joins it to a name with
        /// a colon.
        /// </summary>
        public static string sLocalizationKey = "Gameplay/Skills/CatHunting";

        /// <summary>
        /// Beetle count at which OppCreepingAndCrawlingCompleted becomes true. The test is &gt;=,
        /// so reaching exactly this number is enough.
        /// </summary>
        [Tunable]
        [TunableComment("Num Beetles cat must catch to get Creeping and crawling skill achievement.")]
        public static int kNumBeetlesForCreepAndCrawl = 20;

        /// <summary>
        /// Threshold for the combined total of lizards, snakes and turtles checked by
        /// OppSlitherStalkerCompleted.
        /// </summary>
        [Tunable]
        [TunableComment("Num reptiles cat must catch to get Slither Stalker skill achievement.")]
        public static int kNumReptilesForSlitherStalker = 20;

        /// <summary>
        /// Fish count at which OppFelineFisherCompleted becomes true.
        /// </summary>
        [Tunable]
        [TunableComment("Num Fish cat must catch to get Feline Fisher skill achievement.")]
        public static int kNumFishForFelineFisher = 20;

        /// <summary>
        /// Count of prey with rarity Rare needed for OppHomingWhiskersCompleted. Prey of other
        /// rarities never adds to this count.
        /// </summary>
        [Tunable]
        [TunableComment("Num rare prey cat must catch to get Homing Whiskers skill achievement.")]
        public static int kNumRarePreyForHomingWhiskers = 20;
        #endregion

        #region Constants
        /// <summary>
        /// Property key for the byte array of prey type keys. It pairs index-for-index with the
        /// count array stored under the next key.
        /// </summary>
        private const uint kExportGuidPreyCaughtTypeStatsBtye = 202503762u;
        private const uint kExportGuidPreyCaughtTypeStatsInt = 202503770u;
        /// <summary>
        /// Property key for the rarity keys, each stored widened to ulong. It pairs with the count
        /// array under the next key.
        /// </summary>
        private const uint kExportGuidPreyCaughtRarityStatsEnum = 202505303u;
        private const uint kExportGuidPreyCaughtRarityStatsInt = 202505311u;
        /// <summary>
        /// Property keys for the four opportunity "is new" flags written by ExportContent.
        /// </summary>
        private const uint kHashOppCreepingAndCrawlingIsNew = 202562752u;
        private const uint kHashOppSlitherStalkerIsNew = 202563127u;
        private const uint kHashOppFelineFisherIsNew = 202563136u;
        private const uint kHashOppHomingWhiskersIsNew = 202563154u;
        #endregion

        #region PreyType
        /// <summary>
        /// The underlying type is byte because export casts each key to a byte. The numeric values
        /// are what gets saved, so reordering or inserting members would remap saved counts to
        /// different prey types.
        /// </summary>
        public enum PreyType : byte
        {
            Bird,
            Snake,
            Rodent,
            Beetle,
            Fish,
            Lizard,
            Turtle,
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// Catch counts per prey type. A type only gets a key once its first catch is registered,
        /// so a missing key means zero.
        /// </summary>
        private Dictionary<PreyType, int> mPreyCaughtTypeStats;
        /// <summary>
        /// Catch counts per rarity. A missing key means zero here as well.
        /// </summary>
        private Dictionary<MinorPetRarity, int> mPreyCaughtRarityStats;
        /// <summary>
        /// Handle of the pending map tag removal alarm. kInvalidHandle means no alarm is pending.
        /// </summary>
        private AlarmHandle mRemoveMapTagsHandle = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// "Is new" flags for the four lifetime opportunities. They are read and written through
        /// each opportunity's IsNew property, saved by ExportContent, and default to true on import
        /// when absent.
        /// </summary>
        private bool mOppCreepingAndCrawlingIsNew = true;
        private bool mOppSlitherStalkerIsNew = true;
        private bool mOppFelineFisherIsNew = true;
        private bool mOppHomingWhiskersIsNew = true;

        /// <summary>
        /// Journal helper lists, not persisted. They stay null until CreateSkillJournalInfo builds
        /// them, so TrackedStats and LifetimeOpportunities return null before that.
        /// </summary>
        [Persistable(false)]
        private List<ITrackedStat> mTrackedStats = null;
        [Persistable(false)]
        private List<ILifetimeOpportunity> mLifetimeOpportunities = null;
        #endregion

        #region Lifetime Stuff

        public CatHuntingSkill(SkillNames guid)
            : base(guid)
        { }

        private CatHuntingSkill() : base()
        { }

        /// <summary>
        /// Gives the clone its own empty counters, so no catch history carries over to the new
        /// owner.
        /// </summary>
        public override Skill Clone(SimDescription owner)
        {
            // The as-cast relies on base.Clone producing an object of this same type; otherwise
            // clone would be null and the next line would throw.
            CatHuntingSkill clone = base.Clone(owner) as CatHuntingSkill;
            clone.mPreyCaughtTypeStats = new Dictionary<PreyType, int>();
            clone.mPreyCaughtRarityStats = new Dictionary<MinorPetRarity, int>();
            return clone;
        }
        #endregion

        #region Implemented Skill
        /// <summary>
        /// For owners with the HunterPet trait, the skill gain modifier rises by the tuning
        /// multiplier minus one. A multiplier of 1.5, for example, adds 0.5.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            if (this.SkillOwner.TraitManager.HasElement(TraitNames.HunterPet))
            {
                this.SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.CatHunting, TraitTuning.HunterPetTraitCatHuntingSkillMultiplier - 1f);
            }
        }

        /// <summary>
        /// Takes over the other skill's dictionaries by reference rather than copying them, so both
        /// skill objects share the same counters afterwards.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            CatHuntingSkill huntingSkill = skill as CatHuntingSkill;
            mPreyCaughtTypeStats = huntingSkill.mPreyCaughtTypeStats;
            mPreyCaughtRarityStats = huntingSkill.mPreyCaughtRarityStats;
        }

        /// <summary>
        /// The lesson is triggered only at level 1 and only when the owner has an instantiated sim
        /// to show it on.
        /// </summary>
        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();
            if (SkillLevel == 1 && SkillOwner.CreatedSim != null)
            {
                Tutorialette.TriggerLesson(Lessons.CatHunting, SkillOwner.CreatedSim);
            }
        }

        public override List<ITrackedStat> TrackedStats
        {
            get { return mTrackedStats; }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get { return mLifetimeOpportunities; }
        }

        /// <summary>
        /// Rebuilds the journal lists on each call. The stats appear in this order: seven prey
        /// types, then four rarities. Each helper holds this skill and reads its counters when its
        /// text is requested.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new NumPreyCaughtStat(this, PreyType.Beetle));
            mTrackedStats.Add(new NumPreyCaughtStat(this, PreyType.Bird));
            mTrackedStats.Add(new NumPreyCaughtStat(this, PreyType.Fish));
            mTrackedStats.Add(new NumPreyCaughtStat(this, PreyType.Lizard));
            mTrackedStats.Add(new NumPreyCaughtStat(this, PreyType.Rodent));
            mTrackedStats.Add(new NumPreyCaughtStat(this, PreyType.Snake));
            mTrackedStats.Add(new NumPreyCaughtStat(this, PreyType.Turtle));
            mTrackedStats.Add(new NumRarityCaughtStat(this, MinorPetRarity.Common));
            mTrackedStats.Add(new NumRarityCaughtStat(this, MinorPetRarity.Uncommon));
            mTrackedStats.Add(new NumRarityCaughtStat(this, MinorPetRarity.Rare));
            mTrackedStats.Add(new NumRarityCaughtStat(this, MinorPetRarity.ExtraordinarilyUnusual));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new OppCreepingAndCrawling(this));
            mLifetimeOpportunities.Add(new OppSlitherStalker(this));
            mLifetimeOpportunities.Add(new OppFelineFisher(this));
            mLifetimeOpportunities.Add(new OppHomingWhiskers(this));
        }

        /// <summary>
        /// Reads the beetle count. TryGetValue writes 0 when the key is absent, so a cat with no
        /// beetles yet simply fails the threshold.
        /// </summary>
        public bool OppCreepingAndCrawlingCompleted
        {
            get
            {
                int num = 0;
                mPreyCaughtTypeStats.TryGetValue(PreyType.Beetle, out num);
                return (num >= kNumBeetlesForCreepAndCrawl);
            }
        }

        /// <summary>
        /// Sums lizards, snakes and turtles. Each TryGetValue overwrites num, with 0 for an absent
        /// key, so a missing type adds nothing rather than repeating the previous value. Example: 8
        /// lizards, no snake key and 12 turtles gives 20, which meets the default threshold of 20.
        /// </summary>
        public bool OppSlitherStalkerCompleted
        {
            get 
            {
                int num = 0;
                int total = 0;
                mPreyCaughtTypeStats.TryGetValue(PreyType.Lizard, out num);
                total += num;
                mPreyCaughtTypeStats.TryGetValue(PreyType.Snake, out num);
                total += num;
                mPreyCaughtTypeStats.TryGetValue(PreyType.Turtle, out num);
                total += num;

                return (total >= kNumReptilesForSlitherStalker);
            }
        }

        public bool OppFelineFisherCompleted
        {
            get
            {
                int num = 0;
                mPreyCaughtTypeStats.TryGetValue(PreyType.Fish, out num);
                return (num >= kNumFishForFelineFisher);
            }
        }

        /// <summary>
        /// Counts only prey of rarity Rare. Uncommon or ExtraordinarilyUnusual catches do not
        /// advance this opportunity.
        /// </summary>
        public bool OppHomingWhiskersCompleted
        {
            get
            {
                int num = 0;
                mPreyCaughtRarityStats.TryGetValue(MinorPetRarity.Rare, out num);
                return (num >= kNumRarePreyForHomingWhiskers);
            }
        }

        /// <summary>
        /// Writes the counters, then the four flags, then the base skill data. ImportContent reads
        /// them in the same order.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            ExportPreyCaughtTypeStats(writer);
            ExportPreyCaughtRarityStats(writer);
            writer.WriteBool(kHashOppCreepingAndCrawlingIsNew, mOppCreepingAndCrawlingIsNew);
            writer.WriteBool(kHashOppSlitherStalkerIsNew, mOppSlitherStalkerIsNew);
            writer.WriteBool(kHashOppFelineFisherIsNew, mOppFelineFisherIsNew);
            writer.WriteBool(kHashOppHomingWhiskersIsNew, mOppHomingWhiskersIsNew);
            return base.ExportContent(writer);
        }

        /// <summary>
        /// The return values of the two dictionary imports are ignored. When a save holds no
        /// counters, the reads fail and the dictionaries stay as they were, or empty if newly
        /// created. Missing flags default to true.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            ImportPreyCaughtTypeStats(reader);
            ImportPreyCaughtRarityStats(reader);
            reader.ReadBool(kHashOppCreepingAndCrawlingIsNew, out mOppCreepingAndCrawlingIsNew, true);
            reader.ReadBool(kHashOppSlitherStalkerIsNew, out mOppSlitherStalkerIsNew, true);
            reader.ReadBool(kHashOppFelineFisherIsNew, out mOppFelineFisherIsNew, true);
            reader.ReadBool(kHashOppHomingWhiskersIsNew, out mOppHomingWhiskersIsNew, true);
            return base.ImportContent(reader);
        }

        /// <summary>
        /// When the dictionary is empty, nothing is written under either key. The import side then
        /// sees failed reads rather than empty arrays.
        /// </summary>
        private bool ExportPreyCaughtTypeStats(IPropertyStreamWriter writer)
        {
            if (mPreyCaughtTypeStats.Count == 0)
            {
                return true;
            }

            // Two parallel arrays filled by one enumeration. Index i holds the key and count of
            // the same pair, so the import can zip them back together.
            byte[] preyTypeData = new byte[mPreyCaughtTypeStats.Count];
            int[] preyTypeCount = new int[mPreyCaughtTypeStats.Count];
            int i = 0;
            foreach (KeyValuePair<PreyType, int> pair in mPreyCaughtTypeStats)
            {
                preyTypeData[i] = (byte)pair.Key;
                preyTypeCount[i] = pair.Value;
                i++;
            }
            writer.WriteByte(kExportGuidPreyCaughtTypeStatsBtye, preyTypeData);
            writer.WriteInt32(kExportGuidPreyCaughtTypeStatsInt, preyTypeCount);
            return true;
        }

        /// <summary>
        /// Creates the dictionary if it is null, then refills it from the two parallel arrays. The
        /// loop runs over the key array's length and indexes the count array with the same i, so
        /// both arrays must have matching length.
        /// </summary>
        private bool ImportPreyCaughtTypeStats(IPropertyStreamReader reader)
        {
            bool success = true;
            if (mPreyCaughtTypeStats == null)
            {
                mPreyCaughtTypeStats = new Dictionary<PreyType, int>();
            }
            byte[] preyTypeData;
            // Stops at the first failed read and leaves the dictionary unchanged, so a save with
            // no counters loads as an empty dictionary.
            success = reader.ReadByte(kExportGuidPreyCaughtTypeStatsBtye, out preyTypeData);
            if (!success)
            {
                return false;
            }

            int[] preyTypeCount;
            success = reader.ReadInt32(kExportGuidPreyCaughtTypeStatsInt, out preyTypeCount);
            if (!success)
            {
                return false;
            }

            for (int i = 0; i < preyTypeData.Length; i++)
            {
                // Dictionary.Add throws on a key that is already present. The dictionary is
                // expected to lack these keys before import.
                mPreyCaughtTypeStats.Add((PreyType)preyTypeData[i], preyTypeCount[i]);
            }
            return success;
        }

        /// <summary>
        /// Same scheme as the type stats, except each rarity key is cast to ulong and written with
        /// WriteUint64.
        /// </summary>
        private bool ExportPreyCaughtRarityStats(IPropertyStreamWriter writer)
        {
            if (mPreyCaughtRarityStats.Count == 0)
            {
                return true;
            }

            ulong[] preyRarityData = new ulong[mPreyCaughtRarityStats.Count];
            int[] preyRarityCount = new int[mPreyCaughtRarityStats.Count];
            int i = 0;
            foreach (KeyValuePair<MinorPetRarity, int> pair in mPreyCaughtRarityStats)
            {
                preyRarityData[i] = (ulong)pair.Key;
                preyRarityCount[i] = pair.Value;
                i++;
            }
            writer.WriteUint64(kExportGuidPreyCaughtRarityStatsEnum, preyRarityData);
            writer.WriteInt32(kExportGuidPreyCaughtRarityStatsInt, preyRarityCount);
            return true;
        }

        /// <summary>
        /// Mirror of ImportPreyCaughtTypeStats for the rarity counters. Each stored ulong is cast
        /// back to MinorPetRarity.
        /// </summary>
        private bool ImportPreyCaughtRarityStats(IPropertyStreamReader reader)
        {
            bool success = true;
            if (mPreyCaughtRarityStats == null)
            {
                mPreyCaughtRarityStats = new Dictionary<MinorPetRarity, int>();
            }
            ulong[] preyRarityData;
            success = reader.ReadUint64(kExportGuidPreyCaughtRarityStatsEnum, out preyRarityData);
            if (!success)
            {
                return false;
            }

            int[] preyRarityCount;
            success = reader.ReadInt32(kExportGuidPreyCaughtRarityStatsInt, out preyRarityCount);
            if (!success)
            {
                return false;
            }

            for (int i = 0; i < preyRarityData.Length; i++)
            {
                mPreyCaughtRarityStats.Add((MinorPetRarity)preyRarityData[i], preyRarityCount[i]);
            }
            return success;
        }

        /// <summary>
        /// Base class for the journal stat lines. It keeps the owning skill so subclasses can read
        /// its counters and use the skill's localization prefix.
        /// </summary>
        protected abstract class HuntingSkillTrackedStat : ITrackedStat
        {
            protected CatHuntingSkill mSkill;
            public HuntingSkillTrackedStat(CatHuntingSkill skill)
            {
                mSkill = skill;
            }

            public abstract string Description { get; }

            public string LocalizeString(string name, params object[] parameters)
            {
                return mSkill.LocalizeString(name, parameters);
            }
        }

        /// <summary>
        /// Journal line for one prey type. Its text is rebuilt from the live count every time
        /// Description is read.
        /// </summary>
        private class NumPreyCaughtStat : HuntingSkillTrackedStat
        {
            PreyType mPreyType;

            public NumPreyCaughtStat(CatHuntingSkill skill, PreyType preyType)
                : base(skill)
            {
                mPreyType = preyType;
            }

            /// <summary>
            /// The string name is "NumCaught" plus the enum member name. For Beetle the full key
            /// becomes "Gameplay/Skills/CatHunting:NumCaughtBeetle", with the count as parameter;
            /// an absent key passes 0.
            /// </summary>
            public override string Description
            {
                get 
                {
                    int num = 0;
                    mSkill.mPreyCaughtTypeStats.TryGetValue(mPreyType, out num);
                    return LocalizeString("NumCaught" + mPreyType.ToString(), num);
                }
            }
        }

        /// <summary>
        /// Journal line for one rarity. It builds names such as "NumCaughtRare" from the rarity's
        /// enum name and passes its live count, 0 when absent.
        /// </summary>
        private class NumRarityCaughtStat : HuntingSkillTrackedStat
        {
            MinorPetRarity mRarity;

            public NumRarityCaughtStat(CatHuntingSkill skill, MinorPetRarity rarity)
                : base(skill)
            {
                mRarity = rarity;
            }

            public override string Description
            {
                get
                {
                    int num = 0;
                    mSkill.mPreyCaughtRarityStats.TryGetValue(mRarity, out num);
                    return LocalizeString("NumCaught" + mRarity.ToString(), num);
                }
            }
        }

        /// <summary>
        /// Beetle opportunity. Its texts come from the skill's localization, its IsNew flag writes
        /// through to the skill's saved field, and Completed defers to
        /// OppCreepingAndCrawlingCompleted.
        /// </summary>
        private class OppCreepingAndCrawling : ILifetimeOpportunity
        {
            CatHuntingSkill mSkill;
            public OppCreepingAndCrawling(CatHuntingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return mSkill.LocalizeString("CreepingAndCrawlingTitle"); }
            }

            public string RewardDescription
            {
                // The reward text receives the tuned threshold, so changing the tunable changes
                // the displayed number too.
                get { return mSkill.LocalizeString("CreepingAndCrawlingDescription", kNumBeetlesForCreepAndCrawl); }
            }

            /// <summary>
            /// The achieved text receives the skill owner's SimDescription as its localization
            /// parameter.
            /// </summary>
            public string AchievedDescription
            {
                get { return mSkill.LocalizeString("CreepingAndCrawlingAchieved", mSkill.mSkillOwner); }
            }

            /// <summary>
            /// Writes change the skill's own field, so the value survives through ExportContent.
            /// </summary>
            public bool IsNew
            {
                get
                {
                    return mSkill.mOppCreepingAndCrawlingIsNew;
                }
                set
                {
                    mSkill.mOppCreepingAndCrawlingIsNew = value;
                }
            }

            public bool Completed
            {
                get { return mSkill.OppCreepingAndCrawlingCompleted; }
            }
        }

        /// <summary>
        /// Reptile opportunity, backed by the summed lizard, snake and turtle count.
        /// </summary>
        private class OppSlitherStalker : ILifetimeOpportunity
        {
            CatHuntingSkill mSkill;
            public OppSlitherStalker(CatHuntingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return mSkill.LocalizeString("SlitherStalkerTitle"); }
            }

            public string RewardDescription
            {
                get { return mSkill.LocalizeString("SlitherStalkerDescription", kNumReptilesForSlitherStalker); }
            }

            public string AchievedDescription
            {
                get { return mSkill.LocalizeString("SlitherStalkerAchieved", mSkill.mSkillOwner); }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mOppSlitherStalkerIsNew;
                }
                set
                {
                    mSkill.mOppSlitherStalkerIsNew = value;
                }
            }

            public bool Completed
            {
                get { return mSkill.OppSlitherStalkerCompleted; }
            }
        }

        /// <summary>
        /// Fish opportunity, backed by the fish count and kNumFishForFelineFisher.
        /// </summary>
        private class OppFelineFisher : ILifetimeOpportunity
        {
            CatHuntingSkill mSkill;
            public OppFelineFisher(CatHuntingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return mSkill.LocalizeString("FelineFisherTitle"); }
            }

            public string RewardDescription
            {
                get { return mSkill.LocalizeString("FelineFisherDescription", kNumFishForFelineFisher); }
            }

            public string AchievedDescription
            {
                get { return mSkill.LocalizeString("FelineFisherAchieved", mSkill.mSkillOwner); }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mOppFelineFisherIsNew;
                }
                set
                {
                    mSkill.mOppFelineFisherIsNew = value;
                }
            }

            public bool Completed
            {
                get { return mSkill.OppFelineFisherCompleted; }
            }
        }

        /// <summary>
        /// Rare prey opportunity, backed by the Rare entry of the rarity counters.
        /// </summary>
        private class OppHomingWhiskers : ILifetimeOpportunity
        {
            CatHuntingSkill mSkill;
            public OppHomingWhiskers(CatHuntingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return mSkill.LocalizeString("HomingWhiskersTitle"); }
            }

            public string RewardDescription
            {
                get { return mSkill.LocalizeString("HomingWhiskersDescription", kNumRarePreyForHomingWhiskers); }
            }

            public string AchievedDescription
            {
                get { return mSkill.LocalizeString("HomingWhiskersAchieved", mSkill.mSkillOwner); }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mOppHomingWhiskersIsNew;
                }
                set
                {
                    mSkill.mOppHomingWhiskersIsNew = value;
                }
            }

            public bool Completed
            {
                get { return mSkill.OppHomingWhiskersCompleted; }
            }
        }
        #endregion

        #region Public methods and properties
        /// <summary>
        /// Prefixes the name with sLocalizationKey and a colon, and picks the gendered text from
        /// the owner's IsFemale. Example: "FelineFisherTitle" becomes
        /// "Gameplay/Skills/CatHunting:FelineFisherTitle".
        /// </summary>
        public string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(this.SkillOwner.IsFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Expects the dictionaries to exist already, as they do after Clone or import. Prey
        /// without PreyData changes no counter and sends no event, but TestForNewLifetimeOpp still
        /// runs.
        /// </summary>
        public void RegisterCaughtPrey(ICatPrey prey)
        {
            CatHuntingComponent.PreyData data = prey.CatHuntingComponent.mPreyData;
            if (data != null)
            {
                // The first catch of a type inserts the key with 1, and later catches add 1. For
                // example, a second beetle turns Beetle=1 into Beetle=2.
                if (!mPreyCaughtTypeStats.ContainsKey(data.PreyType))
                {
                    mPreyCaughtTypeStats.Add(data.PreyType, 1);
                }
                else
                {
                    mPreyCaughtTypeStats[data.PreyType] = mPreyCaughtTypeStats[data.PreyType] + 1;
                }

                if (!mPreyCaughtRarityStats.ContainsKey(data.Rarity))
                {
                    mPreyCaughtRarityStats.Add(data.Rarity, 1);
                }
                else
                {
                    mPreyCaughtRarityStats[data.Rarity] = mPreyCaughtRarityStats[data.Rarity] + 1;
                }

                // One event per dimension, type and rarity, both sent with the owner's
                // instantiated sim as actor.
                EventTracker.SendEvent(new GuidEvent<CatHuntingSkill.PreyType>(EventTypeId.kPreyTypeCaught, (IActor)this.SkillOwner.CreatedSim, data.PreyType));
                EventTracker.SendEvent(new GuidEvent<MinorPetRarity>(EventTypeId.kPreyRarityCaught, (IActor)this.SkillOwner.CreatedSim, data.Rarity));
            }
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Cancels any pending removal alarm before adding a new one, so at most one is pending.
        /// Each call pushes the fade back to kMinsUntilMaptagsFade minutes from now.
        /// </summary>
        public void StartMapTagAlarm()
        {
            if (mRemoveMapTagsHandle != AlarmHandle.kInvalidHandle)
            {
                mSkillOwner.CreatedSim.RemoveAlarm(mRemoveMapTagsHandle);
            }
            mRemoveMapTagsHandle = mSkillOwner.CreatedSim.AddAlarm(CatHuntingComponent.kMinsUntilMaptagsFade, TimeUnit.Minutes, RemoveMapTagsAlarmCallback, "Remove cathunting map tags", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Clears the handle first, so a later StartMapTagAlarm does not try to remove an alarm
        /// that has already fired. Then it drops every Cat_Hunting map tag on the owner's sim.
        /// </summary>
        private void RemoveMapTagsAlarmCallback()
        {
            mRemoveMapTagsHandle = AlarmHandle.kInvalidHandle;
            mSkillOwner.CreatedSim.MapTagManager.RemoveMapTagsOfType(MapTagType.Cat_Hunting);
        }

        /// <summary>
        /// Looks only at the type counters and needs one entry above zero. A null dictionary counts
        /// as no catches.
        /// </summary>
        public bool HasCaughtAnyPrey()
        {
            if (mPreyCaughtTypeStats != null)
            {
                foreach (KeyValuePair<PreyType, int> pair in mPreyCaughtTypeStats)
                {
                    if (pair.Value > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// True only when the type has a key and its count is above zero. A null dictionary gives
        /// false.
        /// </summary>
        public bool HasCaughtPreyOfType(PreyType preyType)
        {
            if (mPreyCaughtTypeStats != null)
            {
                int num = 0;
                return mPreyCaughtTypeStats.TryGetValue(preyType, out num) && num > 0;
            }
            return false;
        }

        /// <summary>
        /// Same test as HasCaughtPreyOfType, applied to the rarity counters.
        /// </summary>
        public bool HasCaughtPreyOfRarity(MinorPetRarity rarity)
        {
            if (mPreyCaughtRarityStats != null)
            {
                int num = 0;
                return mPreyCaughtRarityStats.TryGetValue(rarity, out num) && num > 0;
            }
            return false;
        }

        /// <summary>
        /// True when some prey of this type has a level window containing the current skill level.
        /// The window is inclusive: with MinSkillLevel 3 and MaxSkillLevel 7, level 7 passes and
        /// level 8 fails.
        /// </summary>
        public bool CanCatchPreyOfType(PreyType preyType)
        {
            switch (preyType)
            {
                case PreyType.Bird:
                case PreyType.Snake:
                case PreyType.Rodent:
                case PreyType.Lizard:
                case PreyType.Turtle:
                    // Minor pet entries are filtered by their PreyType. The scan returns on the
                    // first entry in range.
                    foreach (KeyValuePair<MinorPetSpecies, MinorPetData> data in MinorPet.sData)
                    {
                        CatHuntingComponent.PreyData peyData = data.Value.PreyData;
                        if (peyData != null && peyData.PreyType == preyType)
                        {
                            if (this.SkillLevel >= peyData.MinSkillLevel &&
                                this.SkillLevel <= peyData.MaxSkillLevel)
                            {
                                return true;
                            }
                        }
                    }
                    break;
                // Every BeetleData insect entry with prey data counts here; the entry's PreyType
                // is not compared. Insect entries that are not BeetleData are skipped.
                case PreyType.Beetle:
                    foreach (KeyValuePair<InsectType, InsectData> data in InsectData.sData)
                    {
                        BeetleData beetleData = data.Value as BeetleData;
                        if (beetleData != null)
                        {
                            CatHuntingComponent.PreyData peyData = beetleData.PreyData;
                            if (peyData != null)
                            {
                                if (this.SkillLevel >= peyData.MinSkillLevel &&
                                    this.SkillLevel <= peyData.MaxSkillLevel)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    break;
                // Any fish entry with prey data counts here; its PreyType is not compared either.
                case PreyType.Fish:
                    foreach (KeyValuePair<FishType, FishData> data in Fish.sFishData)
                    {
                        CatHuntingComponent.PreyData peyData = data.Value.PreyData;
                        if (peyData != null)
                        {
                            if (this.SkillLevel >= peyData.MinSkillLevel &&
                                this.SkillLevel <= peyData.MaxSkillLevel)
                            {
                                return true;
                            }
                        }
                    }
                    break;
            }
            // Reached when no entry's window fits the level, or when the type matches no case.
            return false;
        }

        /// <summary>
        /// Scans minor pets, then beetles, then fish, keeping entries of the given rarity. It
        /// returns true on the first whose inclusive level window holds the skill level.
        /// </summary>
        public bool CanCatchPreyOfRarity(MinorPetRarity rarity)
        {
            foreach (KeyValuePair<MinorPetSpecies, MinorPetData> data in MinorPet.sData)
            {
                CatHuntingComponent.PreyData peyData = data.Value.PreyData;
                if (peyData != null && peyData.Rarity == rarity)
                {
                    if (this.SkillLevel >= peyData.MinSkillLevel &&
                        this.SkillLevel <= peyData.MaxSkillLevel)
                    {
                        return true;
                    }
                }
            }
            foreach (KeyValuePair<InsectType, InsectData> data in InsectData.sData)
            {
                BeetleData beetleData = data.Value as BeetleData;
                if (beetleData != null)
                {
                    CatHuntingComponent.PreyData peyData = beetleData.PreyData;
                    if (peyData != null && peyData.Rarity == rarity)
                    {
                        if (this.SkillLevel >= peyData.MinSkillLevel &&
                            this.SkillLevel <= peyData.MaxSkillLevel)
                        {
                            return true;
                        }
                    }
                }
            }
            foreach (KeyValuePair<FishType, FishData> data in Fish.sFishData)
            {
                CatHuntingComponent.PreyData peyData = data.Value.PreyData;
                if (peyData != null && peyData.Rarity == rarity)
                {
                    if (this.SkillLevel >= peyData.MinSkillLevel &&
                        this.SkillLevel <= peyData.MaxSkillLevel)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same three-table scan as CanCatchPreyOfRarity with no rarity filter. True if any prey at
        /// all is catchable at the current level.
        /// </summary>
        public bool CanCatchAnything()
        {
            foreach (KeyValuePair<MinorPetSpecies, MinorPetData> data in MinorPet.sData)
            {
                CatHuntingComponent.PreyData peyData = data.Value.PreyData;
                if (peyData != null)
                {
                    if (this.SkillLevel >= peyData.MinSkillLevel &&
                        this.SkillLevel <= peyData.MaxSkillLevel)
                    {
                        return true;
                    }
                }
            }
            foreach (KeyValuePair<InsectType, InsectData> data in InsectData.sData)
            {
                BeetleData beetleData = data.Value as BeetleData;
                if (beetleData != null)
                {
                    CatHuntingComponent.PreyData peyData = beetleData.PreyData;
                    if (peyData != null)
                    {
                        if (this.SkillLevel >= peyData.MinSkillLevel &&
                            this.SkillLevel <= peyData.MaxSkillLevel)
                        {
                            return true;
                        }
                    }
                }
            }
            foreach (KeyValuePair<FishType, FishData> data in Fish.sFishData)
            {
                CatHuntingComponent.PreyData peyData = data.Value.PreyData;
                if (peyData != null)
                {
                    if (this.SkillLevel >= peyData.MinSkillLevel &&
                        this.SkillLevel <= peyData.MaxSkillLevel)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
