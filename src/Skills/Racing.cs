/*
 * Implements the racing skill for adult horses. It keeps running totals of meters galloped and
 * hours spent training for racing, counts competition wins by type and level, and keeps per-rider
 * totals keyed by sim description id. The nested tracked-stat and lifetime-opportunity classes
 * each hold a back-reference to the skill and read its private fields whenever the journal asks
 * for text, so they always show the current values. The Add methods update the counters, may grant
 * a buff, and then call TestForNewLifetimeOpp. CreateSkillJournalInfo must run before TrackedStats
 * or LifetimeOpportunities return non-null lists. ExportContent and ImportContent save and restore
 * state under fixed keys, and MergeTravelData takes over another instance's state.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Skill-level thresholds on this class gate competition entry, gallop speed, the racing outfit
    /// and the Pumped Pony buff, while the counters drive three lifetime opportunities.
    /// </summary>
    public class Racing : Skill
    {
        /// <summary>
        /// Per-rider totals stored as values in mRiderInfos; a new entry starts with both counts at
        /// zero.
        /// </summary>
        [PersistableAttribute]
        private class RiderInfo
        {
            public uint CompetitionsWon;

            public float MetersGalloped;

            public RiderInfo()
            {
            }

            /// <summary>
            /// Used by ImportContent to rebuild an entry from the matching elements of the saved
            /// parallel arrays.
            /// </summary>
            public RiderInfo(uint competitionsWon, float metersGalloped)
            {
                CompetitionsWon = competitionsWon;
                MetersGalloped = metersGalloped;
            }
        }

        /// <summary>
        /// Journal stat that formats the skill's total meters galloped, including distance covered
        /// with no rider.
        /// </summary>
        private class MetersGalloped : ITrackedStat
        {
            private const string sLocalizationKey = "Gameplay/Skills/Racing/MetersGalloped";

            private Racing mSkill;

            public MetersGalloped(Racing skill)
            {
                mSkill = skill;
            }

            private static string LocalizeString(string name, params object[] parameters)
            {
                // Builds the full key as the class prefix, a colon, then the entry name, for
                // example "...MetersGalloped:MetersGalloped".
                return Localization.LocalizeString("Gameplay/Skills/Racing/MetersGalloped:" + name, parameters);
            }

            public string Description
            {
                get
                {
                    return LocalizeString("MetersGalloped", new object[] { mSkill.mMetersGalloped });
                }
            }
        }

        /// <summary>
        /// Journal stat that formats the total hours added through AddTrainForRacingTime.
        /// </summary>
        private class TimeInTrainForRacing : ITrackedStat
        {
            private const string sLocalizationKey = "Gameplay/Skills/Racing/TimeInTrainForRacing";

            private Racing mSkill;

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Skills/Racing/TimeInTrainForRacing:" + name, parameters);
            }

            public TimeInTrainForRacing(Racing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("TimeInTrainForRacing", new object[] { mSkill.mTimeInTrainForRacing });
                }
            }
        }

        /// <summary>
        /// Journal stat that shows racing wins as three values in the order Beginner, Advanced,
        /// International.
        /// </summary>
        private class RacingCompetitionsWon : ITrackedStat
        {
            private const string sLocalizationKey = "Gameplay/Skills/Racing/RacingCompetitionsWon";

            private Racing mSkill;

            public RacingCompetitionsWon(Racing skill)
            {
                mSkill = skill;
            }

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Skills/Racing/RacingCompetitionsWon:" + name, parameters);
            }

            public string Description
            {
                get
                {
                    // Each CompetitionLevel value is cast to an index into the three-element
                    // array, so these levels must map to 0, 1 or 2 or the read throws.
                    return LocalizeString("RacingCompetitionsWon", new object[] { mSkill.mRacingCompetitionsWon[(uint)CompetitionLevel.Beginner], mSkill.mRacingCompetitionsWon[(uint)CompetitionLevel.Advanced], mSkill.mRacingCompetitionsWon[(uint)CompetitionLevel.International] });
                }
            }
        }

        /// <summary>
        /// Same layout as RacingCompetitionsWon, but reads the cross-country win counts.
        /// </summary>
        private class CrossCountryCompetitionsWon : ITrackedStat
        {
            private const string sLocalizationKey = "Gameplay/Skills/Racing/CrossCountryCompetitionsWon";

            private Racing mSkill;

            public CrossCountryCompetitionsWon(Racing skill)
            {
                mSkill = skill;
            }

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Skills/Racing/CrossCountryCompetitionsWon:" + name, parameters);
            }

            public string Description
            {
                get
                {
                    return LocalizeString("CrossCountryCompetitionsWon", new object[] { mSkill.mCrossCountryCompetitionsWon[(uint)CompetitionLevel.Beginner], mSkill.mCrossCountryCompetitionsWon[(uint)CompetitionLevel.Advanced], mSkill.mCrossCountryCompetitionsWon[(uint)CompetitionLevel.International] });
                }
            }
        }

        /// <summary>
        /// Lifetime opportunity completed through IsChampionRacehorse; IsNew reads and writes the
        /// skill's own flag, so the flag is saved by ExportContent.
        /// </summary>
        private class ChampionRacehorse : ILifetimeOpportunity
        {
            private Racing mSkill;

            public ChampionRacehorse(Racing skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    // Calls the outer class's gendered LocalizeString, picking the string variant
                    // from the owner's IsFemale.
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "ChampionRacehorseTitle", new object[0]);
                }
            }

            public string RewardDescription
            {
                get
                {
                    // The tunable requirement is passed as a format argument, so a retuned value
                    // shows up in the text.
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "ChampionRacehorseDescription", new object[] { kChampionRacehorseRequirement });
                }
            }

            public string AchievedDescription
            {
                get
                {
                    // Passes the owner's SimDescription itself as the format argument.
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "ChampionRacehorseAchieved", new object[] { mSkill.mSkillOwner });
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsChampionRacehorse();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mChampionRacehorseIsNew;
                }
                set
                {
                    mSkill.mChampionRacehorseIsNew = value;
                }
            }
        }

        /// <summary>
        /// Lifetime opportunity completed through IsLongDistanceRacer, which compares the skill's
        /// total meters galloped with its requirement.
        /// </summary>
        private class LongDistanceRacer : ILifetimeOpportunity
        {
            private Racing mSkill;

            public LongDistanceRacer(Racing skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "LongDistanceRacerTitle", new object[0]);
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "LongDistanceRacerDescription", new object[] { kLongDistanceRacerRequirement });
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString(mSkill.mSkillOwner.IsFemale, "LongDistanceRacerAchieved", new object[] { mSkill.mSkillOwner });
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsLongDistanceRacer();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mLongDistanceRacerIsNew;
                }
                set
                {
                    mSkill.mLongDistanceRacerIsNew = value;
                }
            }
        }

        /// <summary>
        /// Lifetime opportunity completed through IsEnduranceEquine, which compares the skill's
        /// total training hours with its requirement.
        /// </summary>
        private class EnduranceEquine : ILifetimeOpportunity
        {
            private Racing mSkill;

            public EnduranceEquine(Racing skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "EnduranceEquineTitle", new object[0]);
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "EnduranceEquineDescription", new object[] { kEnduranceEquineRequirement });
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "EnduranceEquineAchieved", new object[] { mSkill.mSkillOwner });
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsEnduranceEquine();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mEnduranceEquineIsNew;
                }
                set
                {
                    mSkill.mEnduranceEquineIsNew = value;
                }
            }
        }

        /// <summary>
        /// IsChampionRacehorse compares this value with the sum of racing wins at array indices 1
        /// and 2; cross-country wins are not counted.
        /// </summary>
        [Tunable]
        [TunableComment("Description:  Number of advanced or higher competitions to win for Champion Racehorse")]
        private static int kChampionRacehorseRequirement = 100;
        /// <summary>
        /// Compared with mMetersGalloped, which grows on every AddGallopDistance call, with or
        /// without a rider.
        /// </summary>
        [Tunable]
        [TunableComment("Description:  Total meters jogged for Long Distance Racer")]
        private static float kLongDistanceRacerRequirement = 100f;
        /// <summary>
        /// Compared with mTimeInTrainForRacing, which is in hours as passed to
        /// AddTrainForRacingTime.
        /// </summary>
        [Tunable]
        [TunableComment("Description:  Total hours spent in train for racing to get Endurance Equine")]
        private static float kEnduranceEquineRequirement = 100f;
        /// <summary>
        /// CanCompete tests SkillLevel &gt;= this value, so at 0 every skill level may enter
        /// beginner competitions.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Skill level.  Description:  Skill level to enter beginner level competitions")]
        private static int kLevelForBeginnerComps = 0;
        /// <summary>
        /// GallopWalkStyleAvailable returns PetGallopFaster from this level up to one below
        /// kLevelForGallopFastestSpeed; with 4 and 10, levels 4 to 9 get it.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Skill level.  Description:  Skill level to get a faster speed for galloping (Speed 2)")]
        private static int kLevelForGallopFasterSpeed = 4;
        [Tunable]
        [TunableComment("Range:  Skill level.  Description:  Skill level to get the fastest speed for galloping (Speed 3)")]
        private static int kLevelForGallopFastestSpeed = 10;
        /// <summary>
        /// HasRacingSaddleOutfit also requires the skill not to be hidden.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Skill level.  Description:  Skill level to unlock Racing Outfit")]
        private static int kLevelForRacingOutfit = 1;
        [Tunable]
        [TunableComment("Range:  Skill level.  Description:  Skill level to enter advanced level competitions")]
        private static int kLevelForAdvancedComps = 3;
        /// <summary>
        /// Once reached, every AddTrainForRacingTime call adds the Pumped Pony buff.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Skill level.  Description:  Skill level to allow Pumped Pony moodlet")]
        private static int kLevelForPumpedPony = 5;
        [Tunable]
        [TunableComment("Range:  Skill level.  Description:  Skill level to enter international level competitions")]
        private static int kLevelForInternationalComps = 7;
        /// <summary>
        /// Element 0 is the multiplier at level 0 and element 1 at level 10;
        /// GetMotiveDecayMultiplier interpolates between them, so both elements must be present.
        /// </summary>
        [Tunable]
        [TunableComment("Array: Decay multiplier. Description: Decay multipliers for min and max level of racing for fatigue. The higher the level, the smaller the decay. Used for interpolation")]
        private static float[] kFatigueDecayPerLevel = new float[] { 1f, 0.7f };
        /// <summary>
        /// Used the same way by GetThirstMultiplier, with element 0 at level 0 and element 1 at
        /// level 10.
        /// </summary>
        [Tunable]
        [TunableComment("Array: Decay multiplier. Description: Commodity multiplier for thirst for training for racing interaction")]
        private static float[] kThirstMultiplierPerLevel = new float[] { 1f, 0.7f };
        /// <summary>
        /// Win counts for each competition type, indexed by CompetitionLevel cast to int; the
        /// length of three is kept because ImportContent copies into these arrays in place.
        /// </summary>
        private uint[] mRacingCompetitionsWon = new uint[3];
        private uint[] mCrossCountryCompetitionsWon = new uint[3];
        /// <summary>
        /// Keyed by rider SimDescriptionId; AddGallopDistance, AddCompetitionWon and
        /// AddRiderIfNeccessary add entries, and ImportContent rebuilds the table from saved data.
        /// </summary>
        private Dictionary<ulong, RiderInfo> mRiderInfos = new Dictionary<ulong, RiderInfo>();
        private float mMetersGalloped;
        private float mTimeInTrainForRacing;
        /// <summary>
        /// Not saved; CreateSkillJournalInfo rebuilds these lists, and they stay null until it
        /// runs.
        /// </summary>
        [PersistableAttribute(false)]
        private List<ITrackedStat> mTrackedStats;
        [PersistableAttribute(false)]
        private List<ILifetimeOpportunity> mLifetimeOpportunities;
        /// <summary>
        /// These flags start true for a new skill and are saved and restored, so the "new" state
        /// survives save and load.
        /// </summary>
        private bool mChampionRacehorseIsNew = true;
        private bool mLongDistanceRacerIsNew = true;
        private bool mEnduranceEquineIsNew = true;
        private const string sLocalizationKey = "Gameplay/Skills/Racing";
        /// <summary>
        /// GetSkillHash returns this hash; the constants below are the property keys used by
        /// ExportContent and ImportContent, which must match each other for saved data to load.
        /// </summary>
        private const uint kRacingSkill = 196504175u;
        private const uint kMetersGalloped = 196504181u;
        private const uint kTimeInTrainForRacing = 196504198u;
        private const uint kRacingCompetitionsWon = 196504197u;
        private const uint kCrossCountryCompetitionsWon = 196504202u;
        private const uint kRiderIds = 196504207u;
        private const uint kCompetitionsWon = 196504212u;
        private const uint kMetersGallopedSim = 196504216u;
        private const uint kChampionRacehorseIsNew = 196504812u;
        private const uint kLongDistanceRacerIsNew = 196504816u;
        private const uint kEnduranceEquineIsNew = 196504820u;

        /// <summary>
        /// Read-only public access to the tunable requirements, matching the values the completion
        /// checks use.
        /// </summary>
        public static int ChampionRacehorseRequirement
        {
            get
            {
                return kChampionRacehorseRequirement;
            }
        }

        public static float LongDistanceRacerRequirement
        {
            get
            {
                return kLongDistanceRacerRequirement;
            }
        }

        public static float EnduranceEquineRequirement
        {
            get
            {
                return kEnduranceEquineRequirement;
            }
        }

        /// <summary>
        /// Gendered lookup under the skill's own prefix, used by the lifetime-opportunity wrappers.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Skills/Racing:" + name, parameters);
        }

        /// <summary>
        /// Adds two conditions to the base check: the owner must be adult or older and a horse.
        /// </summary>
        public override bool OwnerCanAcquireSkill()
        {
            bool result = base.OwnerCanAcquireSkill();
            result = result && SkillOwner.AdultOrAbove && SkillOwner.IsHorse;
            return result;
        }

        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();
            // The tutorial fires only on the level-up that reaches exactly level 1, and only when
            // an instantiated sim exists and is selectable.
            if (SkillLevel == 1)
            {
                Sim createdSim = SkillOwner.CreatedSim;
                if (createdSim != null && createdSim.IsSelectable)
                {
                    Tutorialette.TriggerLesson(Lessons.RacingSkill, createdSim);
                }
            }
        }

        /// <summary>
        /// Adjusts the owner's Racing gain modifier for traits before the base addition runs. For
        /// example, a lazy multiplier of 0.8 subtracts 0.2, and a fast multiplier of 1.25 adds
        /// 0.25.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            if (SkillOwner.TraitManager.HasElement(TraitNames.LazyHorse))
            {
                SkillOwner.SkillManager.SubtractFromSkillGainModifier(SkillNames.Racing, 1f - TuningValues.TraitTuning.LazyPetRacingSkillMultiplier);
            }
            if (SkillOwner.TraitManager.HasElement(TraitNames.FastPet))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Racing, TuningValues.TraitTuning.FastPetRacingSkillMultiplier - 1f);
            }
            base.OnSkillAddition(suppressTNS);
        }

        /// <summary>
        /// Replaces the counters and rider table on the clone with new empty ones of the same
        /// length, so the clone starts with zero wins and no riders and shares no collection with
        /// this instance.
        /// </summary>
        public override Skill Clone(CAS.SimDescription owner)
        {
            Racing racing = base.Clone(owner) as Racing;
            racing.mRacingCompetitionsWon = new uint[mRacingCompetitionsWon.Length];
            racing.mCrossCountryCompetitionsWon = new uint[mCrossCountryCompetitionsWon.Length];
            racing.mRiderInfos = new Dictionary<ulong, RiderInfo>();
            return racing;
        }

        /// <summary>
        /// Each wrapper keeps a reference to this skill, so the journal reads live values rather
        /// than copies made here.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new MetersGalloped(this));
            mTrackedStats.Add(new TimeInTrainForRacing(this));
            mTrackedStats.Add(new RacingCompetitionsWon(this));
            mTrackedStats.Add(new CrossCountryCompetitionsWon(this));
            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new ChampionRacehorse(this));
            mLifetimeOpportunities.Add(new LongDistanceRacer(this));
            mLifetimeOpportunities.Add(new EnduranceEquine(this));
        }

        /// <summary>
        /// Returns the same five headers for every page; their order and count match the columns
        /// SecondaryTabs adds for each row: rider, riding level, relationship, competitions won,
        /// meters galloped.
        /// </summary>
        public override List<HeaderInfo> HeaderInfo(int page)
        {
            return new List<HeaderInfo>
            {
                new HeaderInfo("Gameplay/Skills/Racing:RiderName", "Gameplay/Skills/Racing:RiderTooltip", 180),
                new HeaderInfo("Gameplay/Skills/Racing:SkillsLevelName", "Gameplay/Skills/Racing:SkillsLevelTooltip", 50),
                new HeaderInfo("Gameplay/Skills/Racing:RelationshipStatName", "Gameplay/Skills/Racing:RelationshipStatTooltip", 200),
                new HeaderInfo("Gameplay/Skills/Racing:CompetitionsStatName", "Gameplay/Skills/Racing:CompetitionsStatTooltip", 70),
                new HeaderInfo("Gameplay/Skills/Racing:MetersGallopedStatName", "Gameplay/Skills/Racing:MetersGallopedStatTooltip", 70)
            };
        }

        /// <summary>
        /// Builds one row for each saved rider id. An id found in neither SimDescription nor
        /// MiniSimDescription gives no row, so a rider can stay in mRiderInfos but not be shown.
        /// </summary>
        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                List<RowInfo> list = new List<RowInfo>();
                foreach (ulong current in mRiderInfos.Keys)
                {
                    IMiniSimDescription miniSimDescription = SimDescription.Find(current);
                    if (miniSimDescription == null)
                    {
                        miniSimDescription = MiniSimDescription.Find(current);
                    }
                    if (miniSimDescription != null)
                    {
                        List<ColumnInfo> list2 = new List<ColumnInfo>();
                        ThumbnailKey thumbnailKey = miniSimDescription.GetThumbnailKey(ThumbnailSize.ExtraLarge, 0);
                        list2.Add(new ThumbAndTextColumn(thumbnailKey, miniSimDescription.FullName));
                        SimDescription simDescription = miniSimDescription as SimDescription;
                        // The riding level can only be read from an instantiated sim; other riders
                        // show 0, and Math.Max keeps the shown value at 0 or above.
                        if (simDescription != null && simDescription.CreatedSim != null)
                        {
                            list2.Add(new NumberColumn(Math.Max(simDescription.CreatedSim.SkillManager.GetSkillLevel(SkillNames.Riding), 0)));
                        }
                        else
                        {
                            list2.Add(new NumberColumn(0));
                        }
                        List<IMiniRelationship> miniRelationships = Relationship.GetMiniRelationships(SkillOwner);
                        IMiniRelationship miniRelationship = null;
                        // Finds the owner's relationship with this rider by comparing the other
                        // side's id; with no match the relationship label falls back to Stranger.
                        foreach (IMiniRelationship current2 in miniRelationships)
                        {
                            if (current2.GetOtherSimDescriptionId(SkillOwner) == current)
                            {
                                miniRelationship = current2;
                                break;
                            }
                        }
                        LongTermRelationshipTypes longTermRelationshipTypes = LongTermRelationshipTypes.Stranger;
                        if (miniRelationship != null)
                        {
                            longTermRelationshipTypes = miniRelationship.CurrentLTR;
                        }
                        LTRData lTRData = LTRData.Get(longTermRelationshipTypes);
                        string name = lTRData.GetName(SkillOwner, miniSimDescription);
                        list2.Add(new TextColumn(name));
                        RiderInfo riderInfo;
                        // The last two columns come from the rider's stored totals, with meters
                        // cut to a whole number.
                        if (mRiderInfos.TryGetValue(current, out riderInfo))
                        {
                            list2.Add(new NumberColumn((int)riderInfo.CompetitionsWon));
                            list2.Add(new NumberColumn((int)riderInfo.MetersGalloped));
                        }
                        list.Add(new RowInfo(null, list2));
                    }
                }
                // All rider rows go into a single tab.
                return new List<TabInfo>
                {
                    new TabInfo("coupon", "", list)
                };
            }
        }

        /// <summary>
        /// True once the outfit level is reached, but only while the skill is not hidden.
        /// </summary>
        public bool HasRacingSaddleOutfit
        {
            get
            {
                return SkillLevel >= kLevelForRacingOutfit && !IsHiddenSkill();
            }
        }
        public bool CanGetPumpedPonyBuff
        {
            get
            {
                return SkillLevel >= kLevelForPumpedPony;
            }
        }

        public Racing(SkillNames guid) : base(guid)
        {
        }

        private Racing()
        {
        }

        /// <summary>
        /// Levels outside the three listed return false, so no other level can ever be entered.
        /// </summary>
        public bool CanCompete(CompetitionLevel level)
        {
            switch (level)
            {
                case CompetitionLevel.Beginner:
                    return SkillLevel >= kLevelForBeginnerComps;
                case CompetitionLevel.Advanced:
                    return SkillLevel >= kLevelForAdvancedComps;
                case CompetitionLevel.International:
                    return SkillLevel >= kLevelForInternationalComps;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Picks the gallop style by threshold. With the default values, level 3 gives PetRun,
        /// level 7 gives PetGallopFaster and level 10 gives PetGallopFastest.
        /// </summary>
        public Sim.WalkStyle GallopWalkStyleAvailable()
        {
            if (SkillLevel < kLevelForGallopFasterSpeed)
            {
                return Sim.WalkStyle.PetRun;
            }
            if (SkillLevel < kLevelForGallopFastestSpeed)
            {
                return Sim.WalkStyle.PetGallopFaster;
            }
            return Sim.WalkStyle.PetGallopFastest;
        }

        /// <summary>
        /// A horse without the Racing skill gets PetRun, the same result as a horse below the
        /// faster-speed threshold.
        /// </summary>
        public static Sim.WalkStyle GetHorseGallop(Sim horse)
        {
            Racing skill = horse.SkillManager.GetSkill<Racing>(SkillNames.Racing);
            if (skill != null)
            {
                return skill.GallopWalkStyleAvailable();
            }
            return Sim.WalkStyle.PetRun;
        }

        public static float GetMotiveDecayMultiplier(int level)
        {
            // A level of -1 returns a neutral multiplier of 1 instead of interpolating.
            if (level == -1)
            {
                return 1f;
            }
            // Maps level 0..10 linearly from element 0 to element 1; with the defaults, level 5
            // gives 1 + (0.7 - 1) * 0.5 = 0.85.
            return MathHelpers.LinearInterpolate(0f, 10f, kFatigueDecayPerLevel[0], kFatigueDecayPerLevel[1], (float)level);
        }

        public static float GetThirstMultiplier(int level)
        {
            if (level == -1)
            {
                return 1f;
            }
            // Same mapping as the fatigue multiplier; with the defaults, level 10 gives 0.7.
            return MathHelpers.LinearInterpolate(0f, 10f, kThirstMultiplierPerLevel[0], kThirstMultiplierPerLevel[1], (float)level);
        }

        /// <summary>
        /// The distance always adds to the skill's total; it also adds to the rider's entry only
        /// when a rider is given, and a rider seen for the first time gets a new zeroed entry.
        /// </summary>
        public void AddGallopDistance(SimDescription rider, float meters)
        {
            mMetersGalloped += meters;
            // Once the total meets the requirement, every later call adds the buff again. This
            // needs the owner to have an instantiated sim.
            if (IsLongDistanceRacer())
            {
                SkillOwner.CreatedSim.BuffManager.AddElement(BuffNames.RunningWithTheWind, Origin.None);
            }
            if (rider != null)
            {
                RiderInfo riderInfo;
                if (!mRiderInfos.TryGetValue(rider.SimDescriptionId, out riderInfo))
                {
                    riderInfo = new RiderInfo();
                    mRiderInfos.Add(rider.SimDescriptionId, riderInfo);
                }
                riderInfo.MetersGalloped += meters;
            }
            // Runs after the counters change, so the check sees the updated totals.
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Adds to the training total; from the Pumped Pony level on, each call also adds that buff
        /// to the owner's instantiated sim.
        /// </summary>
        public void AddTrainForRacingTime(float hours)
        {
            mTimeInTrainForRacing += hours;
            if (CanGetPumpedPonyBuff)
            {
                SkillOwner.CreatedSim.BuffManager.AddElement(BuffNames.PumpedPony, Origin.FromTrainingForRacing);
            }
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// The rider must be non-null because its id is read first. The rider's win count goes up
        /// for every competition type, but only Racing and CrossCountry also raise a per-level
        /// count.
        /// </summary>
        public void AddCompetitionWon(CompetitionType type, CompetitionLevel level, SimDescription rider)
        {
            RiderInfo riderInfo;
            if (!mRiderInfos.TryGetValue(rider.SimDescriptionId, out riderInfo))
            {
                riderInfo = new RiderInfo();
                mRiderInfos.Add(rider.SimDescriptionId, riderInfo);
            }
            riderInfo.CompetitionsWon += 1u;
            switch (type)
            {
                case CompetitionType.Racing:
                    // The level is cast to an array index and must be 0, 1 or 2.
                    mRacingCompetitionsWon[(int)level] += 1u;
                    break;
                case CompetitionType.CrossCountry:
                    mCrossCountryCompetitionsWon[(int)level] += 1u;
                    break;
            }
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Makes sure a zeroed entry exists so the rider can be listed before any distance or wins;
        /// an existing entry is left unchanged.
        /// </summary>
        public void AddRiderIfNeccessary(SimDescription rider)
        {
            if (!mRiderInfos.ContainsKey(rider.SimDescriptionId))
            {
                mRiderInfos.Add(rider.SimDescriptionId, new RiderInfo());
            }
        }

        public bool IsChampionRacehorse()
        {
            // The two uint counts are added and then widened to long for the comparison; with the
            // default requirement, 60 wins at index 1 plus 40 at index 2 gives 100 and returns
            // true.
            return (long)(mRacingCompetitionsWon[1] + mRacingCompetitionsWon[2]) >= kChampionRacehorseRequirement;
        }

        /// <summary>
        /// Uses &gt;=, so reaching exactly the requirement counts as achieved.
        /// </summary>
        public bool IsLongDistanceRacer()
        {
            return mMetersGalloped >= kLongDistanceRacerRequirement;
        }

        public bool IsEnduranceEquine()
        {
            return mTimeInTrainForRacing >= kEnduranceEquineRequirement;
        }

        /// <summary>
        /// Returns the list built by CreateSkillJournalInfo, or null if it has not run yet.
        /// </summary>
        public override List<ITrackedStat> TrackedStats
        {
            get
            {
                return mTrackedStats;
            }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get
            {
                return mLifetimeOpportunities;
            }
        }

        public override uint GetSkillHash()
        {
            return kRacingSkill;
        }

        /// <summary>
        /// Writes the base content, then the totals and win arrays, then the rider table as three
        /// parallel arrays in which index i of each array belongs to the same rider, and last the
        /// IsNew flags. It returns true whatever the base call returns.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);
            writer.WriteFloat(kMetersGalloped, mMetersGalloped);
            writer.WriteFloat(kTimeInTrainForRacing, mTimeInTrainForRacing);
            writer.WriteUint32(kRacingCompetitionsWon, mRacingCompetitionsWon);
            writer.WriteUint32(kCrossCountryCompetitionsWon, mCrossCountryCompetitionsWon);
            // With no riders the three rider keys are not written at all; ImportContent then
            // leaves its rider table as it is.
            if (mRiderInfos.Count > 0)
            {
                ulong[] array = new ulong[mRiderInfos.Count];
                uint[] value = new uint[mRiderInfos.Count];
                float[] value2 = new float[mRiderInfos.Count];
                int num = 0;
                // Filling all three arrays in one pass over the dictionary keeps ids, win counts
                // and meters in the same order.
                foreach (KeyValuePair<ulong, RiderInfo> current in mRiderInfos)
                {
                    array[num] = current.Key;
                    value[num] = current.Value.CompetitionsWon;
                    value2[num] = current.Value.MetersGalloped;
                    num++;
                }
                writer.WriteUint64(kRiderIds, array);
                writer.WriteUint32(kCompetitionsWon, value);
                writer.WriteFloat(kMetersGallopedSim, value2);
            }
            writer.WriteBool(kChampionRacehorseIsNew, mChampionRacehorseIsNew);
            writer.WriteBool(kLongDistanceRacerIsNew, mLongDistanceRacerIsNew);
            writer.WriteBool(kEnduranceEquineIsNew, mEnduranceEquineIsNew);
            return true;
        }

        /// <summary>
        /// Missing float keys default to 0. The saved win arrays are copied element by element into
        /// the existing three-element arrays, so a saved array must not be longer than three. The
        /// IsNew flags are not read back here.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);
            reader.ReadFloat(kMetersGalloped, out mMetersGalloped, 0f);
            reader.ReadFloat(kTimeInTrainForRacing, out mTimeInTrainForRacing, 0f);
            uint[] array;
            if (reader.ReadUint32(kRacingCompetitionsWon, out array))
            {
                for (int i = 0; i < array.Length; i++)
                {
                    mRacingCompetitionsWon[i] = array[i];
                }
            }
            if (reader.ReadUint32(kCrossCountryCompetitionsWon, out array))
            {
                for (int j = 0; j < array.Length; j++)
                {
                    mCrossCountryCompetitionsWon[j] = array[j];
                }
            }
            ulong[] array2 = new ulong[mRiderInfos.Count];
            uint[] array3 = new uint[mRiderInfos.Count];
            float[] array4 = new float[mRiderInfos.Count];
            // The rider table is replaced only if all three arrays can be read; the loop follows
            // the id array and takes the other two arrays at the same index.
            if (reader.ReadUint64(kRiderIds, out array2) && reader.ReadUint32(kCompetitionsWon, out array3) && reader.ReadFloat(kMetersGallopedSim, out array4))
            {
                // Clearing only after all three reads succeed means a save without rider keys
                // keeps the entries already present.
                mRiderInfos.Clear();
                for (int k = 0; k < array2.Length; k++)
                {
                    SimDescription simDescription;
                    // When the household id map is present and holds an old id, the entry is
                    // stored under the new sim's id; otherwise the saved id is kept.
                    // Dictionary.Add throws if two saved ids end up as the same key.
                    if (Household.sOldIdToNewSimDescriptionMap != null && Household.sOldIdToNewSimDescriptionMap.TryGetValue(array2[k], out simDescription))
                    {
                        mRiderInfos.Add(simDescription.SimDescriptionId, new RiderInfo(array3[k], array4[k]));
                    }
                    else
                    {
                        mRiderInfos.Add(array2[k], new RiderInfo(array3[k], array4[k]));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Takes over the other instance's state instead of adding to it. The argument must be a
        /// Racing skill. The arrays and the rider dictionary are assigned by reference, so
        /// afterwards both instances share the same collections.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            Racing racing = skill as Racing;
            mMetersGalloped = racing.mMetersGalloped;
            mTimeInTrainForRacing = racing.mTimeInTrainForRacing;
            mRacingCompetitionsWon = racing.mRacingCompetitionsWon;
            mCrossCountryCompetitionsWon = racing.mCrossCountryCompetitionsWon;
            mRiderInfos = racing.mRiderInfos;
            mChampionRacehorseIsNew = racing.mChampionRacehorseIsNew;
            mLongDistanceRacerIsNew = racing.mLongDistanceRacerIsNew;
            mEnduranceEquineIsNew = racing.mEnduranceEquineIsNew;
        }
    }
}
