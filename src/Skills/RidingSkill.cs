/*
 * Tracks a Sim's horse-riding skill: level gates for riding actions, skill-scaled chances and
 * multipliers, per-horse and per-level competition win counts, and four lifetime opportunities
 * built on those counts. Competition results enter through the static WonCompetition, which
 * updates this skill and the horse's Racing and Jumping skills and then raises events;
 * AddCompetitionWon updates the counters and checks for champion and trophy transitions. The
 * counters and per-horse records go out through ExportContent and come back through ImportContent
 * under fixed hash keys, and MergeTravelData copies them across on travel. Journal stat and
 * opportunity objects read the live counters through back-references, and the nested HeroicPose
 * interaction plays a mounted pose gated by skill level.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using Sims3.UI.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Skill subclass whose counters are the only state that the journal objects, lifetime
    /// opportunities and save stream read. The per-level win arrays are indexed by
    /// (int)CompetitionLevel and hold three slots each.
    /// </summary>
    public class RidingSkill : Skill
    {
        private const string sLocalizationKey = "Gameplay/Skills/RidingSkill";
        /// <summary>
        /// Stream keys for export and import. ImportContent reads each value back under the same
        /// key, so changing a key leaves old saved data unfound and the field falls back to its
        /// read default.
        /// </summary>
        private const uint kHashRidingSkill = 0xD55AB455;
        private const uint kNumberOfSuccessfulJumpsHash = 0x08A5456A;
        private const uint kNumberOfHorsesReachedFriendLTRHash = 0x04FDA233;
        private const uint kWildHorsesAdoptedHash = 0xB2574DF8;
        private const uint kIsEquestrianChampionNewHash = 0x3CB2F257;
        private const uint kIsMustangMasterNewHash = 0xE892ABC2;
        private const uint kIsHorseFriendNewHash = 0x42D56822;
        private const uint kIsRiderOfLegendsNewHash = 0x42D56823;
        private const uint kRacingCompetitionsWon = 0x0BB66A85;
        private const uint kJumpCompetitionsWon = 0xB2CFAFA8;
        private const uint kCrossCountryCompetitionsWon = 0x0BB66A8A;

        /// <summary>
        /// Key of the child stream that holds the per-horse competition records, written by
        /// ExportHorseStats and read by ImportHorseStats.
        /// </summary>
        private const uint kHorsesStatsHash = 0xB2CFAFA9;

        /// <summary>
        /// Lifetime counters. They feed the SuccessfulJumps, HorsesReachBestFriendLTR and
        /// WildHorsesAdopted journal lines and the HorseFriend and MustangMaster thresholds.
        /// </summary>
        private uint mNumberOfSuccessfulJumps = 0;
        private uint mNumberOfHorsesReachedFriendLTR = 0;
        private uint mWildHorsesAdopted = 0;

        /// <summary>
        /// Champion threshold. It is compared against the sum of Advanced and International wins
        /// over all three competition types; Beginner wins never count.
        /// </summary>
        [TunableComment("Range:  1 - 100  Description:  Competitions Required to be an Equestrian Champion")]
        [Tunable]
        private static int kCompetitionsWonToBeChampion = 3;
        [TunableComment("Range:  1 - 100  Description: Wild Horses adopted required to be a Mustang Master")]
        [Tunable]
        private static int kWildHorsesForMustangMaster = 3;
        [Tunable]
        [TunableComment("Range:  1 - 100  Description: Horses that have Friend LTR required to become a Horse Friend")]
        private static int kHorsesForHorseFriend = 3;

        /// <summary>
        /// Level gates read by the static Can* and IsUnstableRider helpers. Each helper compares
        /// with &gt;=, except IsUnstableRider, which uses &lt; on kLevelForStableRider.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level required for Train for Racing")]
        private static int kLevelForTrainForRacing = 2;
        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level required for Troting")]
        [Tunable]
        private static int kLevelForTrot = 1;
        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level required for Galloping")]
        [Tunable]
        private static int kLevelForGallop = 2;
        [Tunable]
        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level for Entering Racing Competition")]
        private static int kLevelForEnterRacingCompetition = 2;
        [Tunable]
        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level for Entering Jumping Competition")]
        private static int kLevelForEnterJumpingCompetition = 3;
        [Tunable]
        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level for Entering Cross Country Competition")]
        private static int kLevelForEnterCrossCountryCompetition = 6;
        [Tunable]
        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level for Using horse as preferred vehicle")]
        private static int kLevelForUsingHorsesAsPreferredVehicle = 4;
        [Tunable]
        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level for Riding bareback")]
        private static int kLevelForRidingBareback = 5;
        [Tunable]
        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level for Heroic Pose")]
        private static int kLevelForHeroicPose = 7;

        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level for having stable riding animations")]
        [Tunable]
        private static int kLevelForStableRider = 3;

        [Tunable]
        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level for Adoptiing Wild Horses")]
        private static int kLevelForAdoptingWildHorse = 8;

        [Tunable]
        [TunableComment("Range:  1 - 10  Description: Minimum Riding Skill Level for allowing Whisper Social")]
        private static int kLevelForWhisperSocial = 9;


        /// <summary>
        /// Exposed only through EquestrianChampionPrizeMultiplier; this class does not apply it.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  1 - X  Description: Prize multiplier for Equestrian Champion")]
        private static float kEquestrianChampionPrizeMultiplier = 1.2f;


        /// <summary>
        /// Two-entry arrays read as [0] and [1] and passed to InterpolateSkillValue with [1] first
        /// and [0] second. Swapping the entries, or shortening an array below two, changes or
        /// breaks every helper that reads it.
        /// </summary>
        [Tunable]
        [TunableComment("Array:  [1 - X, 1-X]  Description: Min and max multipliers for LTR based on the riding skill level")]
        private static float[] kLTRSkillMultiplier = new float[] { 1.0f, 1.8f};

        [Tunable]
        [TunableComment("Array:  [1 - X, 1-X]  Description: Min and max multipliers for Jumping Skill gain based on the riding skill level of the rider")]
        private static float[] kJumpingSkillMultiplier = new float[] { 1.0f, 1.8f };

        [Tunable]
        [TunableComment("Array:  [1 - X, 1-X]  Description: Min and max multipliers for Jumping Skill gain based on the riding skill level of the rider")]
        private static float[] kRacingSkillMultiplier = new float[] { 1.0f, 1.8f };

        /// <summary>
        /// Used by GetRandomizedMountSkillLevel. The two entries run from 0.8 down to 0.0, so its
        /// interpolated chance is the near-fail roll made before the skilled roll.
        /// </summary>
        [Tunable]
        [TunableComment("Array:  [0-1, 0-1]  Description: Min and max chance for near failing a mount based on the riding skill level of the rider")]
        private static float[] kNearFailMountChance = new float[] { 0.8f, 0.0f };

        [Tunable]
        [TunableComment("Array:  [0-1, 0-1]  Description: Min and max chance for doing a Skilled (vs Amateur) mount based on the riding skill level of the rider. Note that kNearFailMountChance is determined first, and only if that does not fail is Skilled vs Amateur determined.")]
        private static float[] kSkilledMountChance = new float[] { 0.0f, 1.0f };

        /// <summary>
        /// Read by GetRandomChanceForNpcToRideHorse, which returns the interpolated chance without
        /// rolling it.
        /// </summary>
        [Tunable]
        [TunableComment("Array:  [0-1, 0-1]  Description: Min and max chance for an NPC riding a horse when traveling from home lot to another lot.")]
        private static float[] kChanceForNpcToRideHorse = new float[] { 0.0f, 1.0f };

        /// <summary>
        /// Exposed through MinSaddleSoreTime and MaxSaddleSoreTime; this class does not interpolate
        /// between them.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Time for saddle sore (on riding skill level 0)")]
        private static float kMinSaddleSoreTime = 30.0f;
        [Tunable]
        [TunableComment("Range:  Time for saddle sore (on riding skill level 10)")]
        private static float kMaxSaddleSoreTime = 80.0f;
        /// <summary>
        /// Flags behind each lifetime opportunity's IsNew property. They start true, are saved,
        /// default to true when missing on import, and are copied in MergeTravelData.
        /// </summary>
        private bool mIsEquestrianChampionNew = true;
        private bool mIsMustangMasterNew = true;
        private bool mIsHorseFriendNew = true;
        private bool mIsRiderOfLegendsNew = true;
        /// <summary>
        /// Career wins per competition level, summed over all horses; the per-horse split lives in
        /// mHorsesStats. Each slot index is a (int)CompetitionLevel.
        /// </summary>
        private uint[] mJumpCompetitionsWon = new uint[3];
        private uint[] mCrossCountryCompetitionsWon = new uint[3];
        private uint[] mRacingCompetitionsWon = new uint[3];
        [Tunable]
        [TunableComment("Range:  -100 - 100  Description: Minimum LTR for Mount interaction to be available between prospective rider and horse.")]
        public static float kMinLtrForMountAvailability = 5f;

        [TunableComment("Range:  -100 - 100  Description: Minimum LTR for Mount interaction to be accepted between prospective rider and horse.")]
        [Tunable]
        public static float kMinLtrForMountAccept = 10.0f;

        /// <summary>
        /// Per-horse win record held in mHorsesStats under the horse's SimDescriptionId. Each array
        /// has three slots indexed by (int)CompetitionLevel.
        /// </summary>
        [PersistableAttribute]
        private class CompetitionStats
        {
            public uint[] RacingCompetitions;
            public uint[] JumpingCompetitions;
            public uint[] CrossCountryCompetitions;
            public CompetitionStats()
            {
                RacingCompetitions = new uint[3];
                JumpingCompetitions = new uint[3];
                CrossCountryCompetitions = new uint[3];
            }
            /// <summary>
            /// Creates the record already holding one win, used when a horse wins for the first
            /// time under this rider.
            /// </summary>
            public CompetitionStats(CompetitionType competitionType, CompetitionLevel level)
            {
                RacingCompetitions = new uint[3];
                JumpingCompetitions = new uint[3];
                CrossCountryCompetitions = new uint[3];
                WonRace(competitionType, level);
            }
            /// <summary>
            /// Takes the given arrays as they are, without copying. The stream reader passes
            /// freshly built three-element arrays.
            /// </summary>
            public CompetitionStats(uint[] racingCompetitions, uint[] jumpingCompetitions, uint[] crossCountryCompetitions)
            {
                RacingCompetitions = racingCompetitions;
                JumpingCompetitions = jumpingCompetitions;
                CrossCountryCompetitions = crossCountryCompetitions;
            }
            /// <summary>
            /// Adds one win to the slot for the level in the array for the type. A type other than
            /// the three handled cases leaves the record unchanged, and a level cast outside 0-2
            /// would index past the three slots.
            /// </summary>
            public void WonRace(CompetitionType competitionType, CompetitionLevel level)
            {
                switch (competitionType)
                {
                    case CompetitionType.Racing:
                        RacingCompetitions[(int)level]++;
                        break;
                    case CompetitionType.Jumping:
                        JumpingCompetitions[(int)level]++;
                        break;
                    case CompetitionType.CrossCountry:
                        CrossCountryCompetitions[(int)level]++;
                        break;
                }
            }
        }
        /// <summary>
        /// Horse id to win record. It can be null after construction or after a failed import, so
        /// every writer creates it on demand, ExportHorseStats skips it when null, and Clone
        /// replaces it.
        /// </summary>
        private PairedListDictionary<ulong, CompetitionStats> mHorsesStats;

        /// <summary>
        /// Not persisted; stays null until CreateSkillJournalInfo builds it, so TrackedStats
        /// returns null before then.
        /// </summary>
        [Persistable(false)]
        private List<ITrackedStat> mTrackedStats;
        /// <summary>
        /// Not persisted; filled by CreateSkillJournalInfo with the four opportunity objects that
        /// read this skill's counters.
        /// </summary>
        [Persistable(false)]
        private List<ILifetimeOpportunity> mLifetimeOpportunities;

        /// <summary>
        /// Prefixes the entry name with this skill's localization path, so callers pass only the
        /// short key, such as "SuccessfulJumps".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Skills/RidingSkill:" + name, parameters);
        }
        
        /// <summary>
        /// Gendered form of the helper above, used by the lifetime opportunity titles and
        /// descriptions through SkillOwner.IsFemale.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Skills/RidingSkill:" + name, parameters);
        }

        public RidingSkill(SkillNames guid)
            : base(guid)
        {
        }
        private RidingSkill()
        {
        }
        /// <summary>
        /// Keeps every base requirement and adds an age rule. The &amp;= means a base refusal can't
        /// be overridden here, and a teen-or-older owner only passes if the base also passed.
        /// </summary>
        public override bool OwnerCanAcquireSkill()
        {
            bool retval = base.OwnerCanAcquireSkill();

            // Only teens and older can acquire the skill.
            retval &= SkillOwner.TeenOrAbove;
            return retval;
        }

        /// <summary>
        /// Runs the base level-up handling first, then the tutorial and the jockey event.
        /// </summary>
        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();

            // Introduce the player to Ride Horsebackstyle.
            if (SkillLevel >= 1)
            {
                // Triggered on every level-up at level 1 or above. The lesson system is called
                // each time and decides for itself whether to show the lesson.
                Tutorialette.TriggerLesson(Lessons.RidingSkill, SkillOwner.CreatedSim);
            }

            // Sent on every level-up, whatever the new level is, with a zero final argument.
            JockeyEvent jEvent = new JockeyEvent(Sims3.Gameplay.EventSystem.EventTypeId.kJockeyEvent, SkillOwner.CreatedSim, 0);
            EventTracker.SendEvent(jEvent);
        }

        //NOTE: New Skill Classes must implement a Clone to replace the MemberWise clone
        public override Skill Clone(SimDescription owner)
        {
            // Starts from the base clone, then gives the copy fresh zeroed win arrays and an empty
            // horse map, so it neither shares these objects with the source nor keeps their
            // counts.
            RidingSkill skill = base.Clone(owner) as RidingSkill;
            skill.mRacingCompetitionsWon = new uint[3];
            skill.mJumpCompetitionsWon = new uint[3];
            skill.mCrossCountryCompetitionsWon = new uint[3];
            skill.mHorsesStats = new PairedListDictionary<ulong, CompetitionStats>();
            return skill;
        }

        public override void OnSkillAddition(bool suppressTNS)
        {
            base.OnSkillAddition(suppressTNS);
            // Equestrian owners get a gain bonus of the trait multiplier minus one. For example, a
            // multiplier of 1.5 adds 0.5 to the Riding skill-gain modifier when the skill is
            // added.
            if (SkillOwner.TraitManager.HasElement(TraitNames.Equestrian))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Riding, TraitTuning.kEquestrianRidingSkillMultiplier - 1f);
            }
        }

        public static float EquestrianChampionPrizeMultiplier
        {
            get
            {
                return kEquestrianChampionPrizeMultiplier;
            }
        }

        public static float MinSaddleSoreTime
        {
            get
            {
                return kMinSaddleSoreTime;
            }
        }

        public static float MaxSaddleSoreTime
        {
            get
            {
                return kMaxSaddleSoreTime;
            }
        }

        public float JumpingSkillMultiplier
        {
            get
            {
                // Scales the horse's jumping gain by the rider's level. It multiplies the trait
                // factor from EquestrianMultiplier with the value interpolated from
                // kJumpingSkillMultiplier by the base InterpolateSkillValue.
                return EquestrianMultiplier * InterpolateSkillValue(kJumpingSkillMultiplier[1], kJumpingSkillMultiplier[0], MaxSkillLevel);
            }
        }

        public float RacingSkillMultiplier
        {
            get
            {
                // Same scheme as JumpingSkillMultiplier, but over kRacingSkillMultiplier.
                return EquestrianMultiplier * InterpolateSkillValue(kRacingSkillMultiplier[1], kRacingSkillMultiplier[0], MaxSkillLevel);
            }
        }

        /// <summary>
        /// 1 for owners without the Equestrian trait, so they get the plain interpolated value;
        /// with the trait it returns the trait tuning's preferred-pet boost.
        /// </summary>
        private float EquestrianMultiplier
        {
            get
            {
                if (!SkillOwner.HasTrait(TraitNames.Equestrian))
                {
                    return 1f;
                }

                return TraitTuning.kPreferredPetSkillGainBoost;
            }
        }

        #region GETMETHODS
        /// <summary>
        /// Level gates all read the Riding level from the given description's skill manager, so
        /// they work for any Sim description and not just this skill's owner.
        /// </summary>
        public static bool CanTrainForRacing(SimDescription simDesc)
        {
            return simDesc.SkillManager.GetSkillLevel(SkillNames.Riding) >= kLevelForTrainForRacing;
        }

        public static bool CanEnterRacingCompetition(SimDescription simDesc)
        {
            return simDesc.SkillManager.GetSkillLevel(SkillNames.Riding) >= kLevelForEnterRacingCompetition;
        }

        public static bool CanEnterJumpingCompetition(SimDescription simDesc)
        {
            return simDesc.SkillManager.GetSkillLevel(SkillNames.Riding) >= kLevelForEnterJumpingCompetition;
        }

        public static bool CanUseHorseAsPreferedVehicle(SimDescription simDesc)
        {
            return simDesc.SkillManager.GetSkillLevel(SkillNames.Riding) >= kLevelForUsingHorsesAsPreferredVehicle;
        }

        public static bool CanEnterCrossCountryCompetition(SimDescription simDesc)
        {
            return simDesc.SkillManager.GetSkillLevel(SkillNames.Riding) >= kLevelForEnterCrossCountryCompetition;
        }

        public static bool CanRideBareback(SimDescription simDesc)
        {
            return simDesc.SkillManager.GetSkillLevel(SkillNames.Riding) >= kLevelForRidingBareback;
        }

        public static bool CanUseHeroicPose(SimDescription simDesc)
        {
            return simDesc.SkillManager.GetSkillLevel(SkillNames.Riding) >= kLevelForHeroicPose;
        }

        public static bool CanHorseBeingRiddenTrot(SimDescription simDesc)
        {
            return simDesc.SkillManager.GetSkillLevel(SkillNames.Riding) >= kLevelForTrot;
        }
        public static bool CanHorseBeingRiddenGallop(SimDescription simDesc)
        {
            return simDesc.SkillManager.GetSkillLevel(SkillNames.Riding) >= kLevelForGallop;
        }
        public static bool CanAdoptWildHorse(SimDescription simDesc)
        {
            return simDesc.SkillManager.GetSkillLevel(SkillNames.Riding) >= kLevelForAdoptingWildHorse;
        }

        public static bool CanUseWhisperSocial(SimDescription simDesc)
        {
            return simDesc.SkillManager.GetSkillLevel(SkillNames.Riding) >= kLevelForWhisperSocial;
        }

        /// <summary>
        /// Levels below kLevelForStableRider count as unstable. With the default of 3, levels 0 to
        /// 2 return true.
        /// </summary>
        public static bool IsUnstableRider(SimDescription simDesc)
        {
            int riderSkillLevel = simDesc.SkillManager.GetSkillLevel(SkillNames.Riding);
            return riderSkillLevel < kLevelForStableRider;
        }

        /// <summary>
        /// Tries both directions because either Sim may be the rider. It returns true only when the
        /// larger multiplier exceeds 1; if neither direction pairs a Riding-skilled Sim with a
        /// horse, both sides give 1 and the result is false with multiplier set to 1.
        /// </summary>
        public static bool CheckForRidingSkillMultiplier(SimDescription simA, SimDescription simB, out float multiplier)
        {
            multiplier = Math.Max(GetSkillLTRMultiplier(simA, simB), GetSkillLTRMultiplier(simB, simA));
            return multiplier > 1.0f;
        }

        /// <summary>
        /// Gives 1 unless simA has a RidingSkill and simB is a horse; otherwise it interpolates
        /// kLTRSkillMultiplier over simA's level.
        /// </summary>
        private static float GetSkillLTRMultiplier(SimDescription simA, SimDescription simB)
        {
            RidingSkill skill = simA.SkillManager.GetSkill<RidingSkill>(SkillNames.Riding);
            if ((skill != null) && simB.IsHorse)
            {
                return skill.InterpolateSkillValue(kLTRSkillMultiplier[1], kLTRSkillMultiplier[0], skill.MaxSkillLevel);
            }
            return 1.0f;
        }

        /// <summary>
        /// Two chained rolls. A near-fail roll comes first, and only if it misses does the skilled
        /// roll pick Excellent over Moderate. With a near-fail chance of 0.2 and a skilled chance
        /// of 0.5, the odds are 0.2 NearFail, 0.8 × 0.5 = 0.4 Excellent and 0.4 Moderate.
        /// </summary>
        public static SkillLevel GetRandomizedMountSkillLevel(SimDescription simDesc)
        {
            RidingSkill skill = simDesc.SkillManager.GetSkill<RidingSkill>(SkillNames.Riding);
            // A Sim with no RidingSkill always gets a Moderate mount, with no roll.
            if (skill == null)
            {
                return Sims3.SimIFace.Enums.SkillLevel.Moderate;
            }

            // Interpolated from kNearFailMountChance, whose entries fall from 0.8 to 0.0.
            float nearFailMountChance = skill.InterpolateSkillValue(kNearFailMountChance[1], kNearFailMountChance[0], skill.MaxSkillLevel);
            if (RandomUtil.RandomChance01(nearFailMountChance))
            {
                return Sims3.SimIFace.Enums.SkillLevel.NearFail;
            }
            float skilledMountChance = skill.InterpolateSkillValue(kSkilledMountChance[1], kSkilledMountChance[0], skill.MaxSkillLevel);
            if (RandomUtil.RandomChance01(skilledMountChance))
            {
                return Sims3.SimIFace.Enums.SkillLevel.Excellent;
            }
            return Sims3.SimIFace.Enums.SkillLevel.Moderate;
        }
        
        /// <summary>
        /// Returns the chance itself, without rolling it; a Sim with no RidingSkill gets 0, so the
        /// caller's roll never succeeds.
        /// </summary>
        public static float GetRandomChanceForNpcToRideHorse(SimDescription simDesc)
        {
            RidingSkill skill = simDesc.SkillManager.GetSkill<RidingSkill>(SkillNames.Riding);
            if (skill == null)
            {
                return 0f;
            }

            return skill.InterpolateSkillValue(kChanceForNpcToRideHorse[1], kChanceForNpcToRideHorse[0], skill.MaxSkillLevel);
        }

        /// <summary>
        /// Registers a horse with an all-zero record, so it gets a row in the journal competitions
        /// tab before its first win. An existing record is left unchanged.
        /// </summary>
        public void AddHorseIfNeccessary(SimDescription horse)
        {
            ulong hordeID = horse.SimDescriptionId;
            if (mHorsesStats == null)
            {
                mHorsesStats = new PairedListDictionary<ulong, CompetitionStats>();
            }

            if (!mHorsesStats.ContainsKey(hordeID))
            {
                mHorsesStats.Add(hordeID, new CompetitionStats());
            }
        }

        /// <summary>
        /// Entry point for a competition win. It records the win in the rider's RidingSkill under
        /// the horse's id and in the horse's Racing and Jumping skills under the rider's
        /// description, skipping any skill the Sim doesn't have, then raises the won-competition
        /// event for each side.
        /// </summary>
        public static void WonCompetition(SimDescription riderDesc, SimDescription horseDesc, CompetitionType competitionType, CompetitionLevel level)
        {
            RidingSkill riderSkill = riderDesc.SkillManager.GetSkill<RidingSkill>(SkillNames.Riding);
            if (riderSkill != null)
            {
                riderSkill.AddCompetitionWon(competitionType, level, horseDesc);
            }

            Racing horseRacingSkill = horseDesc.SkillManager.GetSkill<Racing>(SkillNames.Racing);
            if (horseRacingSkill != null)
            {
                horseRacingSkill.AddCompetitionWon(competitionType, level, riderDesc);
            }

            Jumping horseJumpingSkill = horseDesc.SkillManager.GetSkill<Jumping>(SkillNames.Jumping);
            if (horseJumpingSkill != null)
            {
                horseJumpingSkill.AddCompetitionWon(competitionType, level, riderDesc);
            }

            Sim rider = riderDesc.CreatedSim;
            Sim horse = horseDesc.CreatedSim;

            // Two events are sent so that listeners keyed on either Sim see the win: first with
            // the rider as actor and the horse as target, then reversed. The Sims come from
            // CreatedSim, so they refer to instantiated Sims.
            HorseCompetitionEvent evt = new HorseCompetitionEvent(rider, horse, EventTypeId.kWonHorseCompetition, competitionType, level);
            EventTracker.SendEvent(evt);

            evt = new HorseCompetitionEvent(horse, rider, EventTypeId.kWonHorseCompetition, competitionType, level);
            EventTracker.SendEvent(evt);
        }

        #endregion

        #region SETMETHODS
        /// <summary>
        /// Bumps the counter behind the HorseFriend opportunity; reaching kHorsesForHorseFriend
        /// calls completes it.
        /// </summary>
        public void AddBestFriendHorse()
        {
            mNumberOfHorsesReachedFriendLTR++;
        }
        public void AddSuccessfulJump()
        {
            mNumberOfSuccessfulJumps++;
        }
        /// <summary>
        /// Records one win in three places, in order: the horse's record, which is created with
        /// this win on first sight; the career array for the level; and, through the
        /// before-and-after champion check, a one-time celebrity boost. It then checks the trophy
        /// and runs the lifetime opportunity test.
        /// </summary>
        public void AddCompetitionWon(CompetitionType competitionType, CompetitionLevel level, SimDescription horseDesc)
        {
            ulong hordeID = horseDesc.SimDescriptionId;
            if (mHorsesStats == null)
            {
                mHorsesStats = new PairedListDictionary<ulong, CompetitionStats>();
            }

            if (mHorsesStats.ContainsKey(hordeID))
            {
                mHorsesStats[hordeID].WonRace(competitionType, level);
            }
            else
            {
                mHorsesStats.Add(hordeID, new CompetitionStats(competitionType, level));
            }

            // Must be read before the career arrays change. The per-horse update above doesn't
            // feed IsEquestrianChampion, so this is the pre-win state and the boost fires only on
            // the win that crosses the threshold.
            bool wasChampionBefore = IsEquestrianChampion();
            switch (competitionType)
            {
                case CompetitionType.Racing:
                    mRacingCompetitionsWon[(int)level]++;
                    break;
                case CompetitionType.Jumping:
                    mJumpCompetitionsWon[(int)level]++;
                    break;
                case CompetitionType.CrossCountry:
                    mCrossCountryCompetitionsWon[(int)level]++;
                    break;
            }

            bool isChampionNow = IsEquestrianChampion();
            if ((!wasChampionBefore) && isChampionNow)
            {
                // Gated on that product version being installed, since the owner's
                // CelebrityManager is used.
                if (GameUtils.IsInstalled(ProductVersion.EP3))
                {
                    CelebrityManager celeb = SkillOwner.CelebrityManager;
                    uint maxPointsForBar = celeb.GetGoalPointsForCurrentLevel();
                    uint curPoints = celeb.Points;
                    // Adds just enough points to pass the current level's goal by one. With a goal
                    // of 500 and 320 points, it adds 181 for a total of 501.
                    celeb.AddPoints(maxPointsForBar - curPoints + 1);
                }
            }

            //Only Add the Trophy if the player won a competition at the international level that is required for Rider Of Legends
            if (WonCompetitionRequiredForRiderOfLegends(competitionType, level))
            {
                // Granted at most once. The test matches only the win that makes this type's
                // International count exactly 1 while both other types already have an
                // International win.
                AddRiderOfLegendsTrophy();
            }

            // Runs after the counters change, so any check it makes sees the new totals.
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Creates the trophy and puts it in the household's shared inventory. If the inventory
        /// refuses it, the created object is destroyed so it isn't left behind.
        /// </summary>
        private void AddRiderOfLegendsTrophy()
        {
            IGameObject obj = GlobalFunctions.CreateObject("sculptureFloorRewardPegasus", ProductVersion.EP5);
            GameObject gameObject = obj as GameObject;
            if (gameObject != null)
            {
                if (!SkillOwner.Household.SharedFamilyInventory.Inventory.TryToAdd(gameObject))
                {
                    obj.Destroy();
                    obj = null;
                }
            }
        }

        /// <summary>
        /// True only for the International win that completes the set. For a Racing win, Racing
        /// International must now equal exactly 1, and Jumping and CrossCountry must each be above
        /// 0. For example, with counts 1, 2 and 1 after a Racing win it returns true; a later
        /// Racing win makes Racing 2, so it returns false. It must run after the arrays are
        /// incremented.
        /// </summary>
        private bool WonCompetitionRequiredForRiderOfLegends(CompetitionType type, CompetitionLevel level)
        {
            if (level == CompetitionLevel.International)
            {
                switch (type)
                {
                    case CompetitionType.Racing:
                        if ((mRacingCompetitionsWon[(int)CompetitionLevel.International] == 1)
                            && (mJumpCompetitionsWon[(int)CompetitionLevel.International] > 0)
                            && (mCrossCountryCompetitionsWon[(int)CompetitionLevel.International] > 0))
                            return true;
                        break;
                    case CompetitionType.Jumping:
                        if ((mRacingCompetitionsWon[(int)CompetitionLevel.International] > 0)
                            && (mJumpCompetitionsWon[(int)CompetitionLevel.International] == 1)
                            && (mCrossCountryCompetitionsWon[(int)CompetitionLevel.International] > 0))
                            return true;
                        break;
                    case CompetitionType.CrossCountry:
                        if ((mRacingCompetitionsWon[(int)CompetitionLevel.International] > 0)
                            && (mJumpCompetitionsWon[(int)CompetitionLevel.International] > 0)
                            && (mCrossCountryCompetitionsWon[(int)CompetitionLevel.International] == 1))
                            return true;
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts every adoption toward MustangMaster, then runs the lifetime opportunity test with
        /// the new count. The horse description itself is not read.
        /// </summary>
        public void OnAdoptHorse(SimDescription horseDesc)
        {
            mWildHorsesAdopted++;
            TestForNewLifetimeOpp();
        }

        #endregion

        #region ACCESSMETHODS
        /// <summary>
        /// Reads the career count for one slot. An unhandled type returns 0.
        /// </summary>
        public uint GetCompetitionsWon(CompetitionType competitionType, CompetitionLevel level)
        {
            switch (competitionType)
            {
                case CompetitionType.Racing:
                    return mRacingCompetitionsWon[(int)level];
                case CompetitionType.Jumping:
                    return mJumpCompetitionsWon[(int)level];
                case CompetitionType.CrossCountry:
                    return mCrossCountryCompetitionsWon[(int)level];
            }

            return 0;
        }

        /// <summary>
        /// Adds up Advanced and International wins over the three types. For example, 2 Advanced
        /// Racing wins plus 1 International Jumping win gives 3, which meets the default threshold;
        /// Beginner wins never count.
        /// </summary>
        public bool IsEquestrianChampion()
        {
            uint count = 0;
            count += mRacingCompetitionsWon[(int)CompetitionLevel.Advanced];
            count += mRacingCompetitionsWon[(int)CompetitionLevel.International];
            count += mCrossCountryCompetitionsWon[(int)CompetitionLevel.Advanced];
            count += mCrossCountryCompetitionsWon[(int)CompetitionLevel.International];
            count += mJumpCompetitionsWon[(int)CompetitionLevel.Advanced];
            count += mJumpCompetitionsWon[(int)CompetitionLevel.International];

            return count >= kCompetitionsWonToBeChampion;
        }

        /// <summary>
        /// Thresholds default to 3 for both checks; each is a plain comparison of a lifetime
        /// counter.
        /// </summary>
        public bool IsMustangMaster()
        {
            return mWildHorsesAdopted >= kWildHorsesForMustangMaster;
        }
        public bool IsHorseFriend()
        {
            return mNumberOfHorsesReachedFriendLTR >= kHorsesForHorseFriend;
        }
        /// <summary>
        /// Reports the ongoing state, which stays true once reached. The one-time trophy depends on
        /// WonCompetitionRequiredForRiderOfLegends instead.
        /// </summary>
        public bool IsRiderOfLegends()
        {
            // Must win at least 1 International competition in each
            // of Racing, Jumping and Cross Country to get the achievement
            if ((mRacingCompetitionsWon[(int)CompetitionLevel.International] > 0)
                && (mJumpCompetitionsWon[(int)CompetitionLevel.International] > 0)
                && (mCrossCountryCompetitionsWon[(int)CompetitionLevel.International] > 0))
            {
                return true;
            }
            return false;
        }

        #endregion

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

        /// <summary>
        /// Rebuilds both journal lists from scratch. Every entry keeps a reference to this skill
        /// and formats its text at read time, so the lists follow the counters without being
        /// rebuilt.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new SuccessfulJumps(this));
            mTrackedStats.Add(new HorsesReachBestFriendLTR(this));
            mTrackedStats.Add(new RacingCompetitions(this));
            mTrackedStats.Add(new JumpingCompetitions(this));
            mTrackedStats.Add(new CrossCountryCompetitions(this));
            mTrackedStats.Add(new WildHorsesAdopted(this));
            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new EquestrianChampion(this));
            mLifetimeOpportunities.Add(new MustangMaster(this));
            mLifetimeOpportunities.Add(new HorseFriend(this));
            mLifetimeOpportunities.Add(new RiderOfLegends(this));
        }

        /// <summary>
        /// Three columns, whose order and count match the three columns each row gets in
        /// SecondaryTabs: horse thumbnail and name, skill levels, and competition totals.
        /// </summary>
        public override List<HeaderInfo> HeaderInfo(int page)
        {
            List<HeaderInfo> h = new List<HeaderInfo>();
            h.Add(new HeaderInfo("Gameplay/Skills/RidingSkill:HorseName", "Gameplay/Skills/RidingSkill:HorseTooltip", 180));
            h.Add(new HeaderInfo("Gameplay/Skills/RidingSkill:SkillsLevelName", "Gameplay/Skills/RidingSkill:SkillsLevelTooltip", 180));
            h.Add(new HeaderInfo("Gameplay/Skills/RidingSkill:CompetitionsStatName", "Gameplay/Skills/RidingSkill:CompetitionsStatTooltip", 200));
            return h;
        }

        /// <summary>
        /// Builds one row per known horse from mHorsesStats, creating the map first if it is null
        /// so the loop has something to iterate.
        /// </summary>
        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                if (mHorsesStats == null)
                {
                    mHorsesStats = new PairedListDictionary<ulong, CompetitionStats>();
                }
                List<RowInfo> data = new List<RowInfo>();
                foreach (ulong hordeId in mHorsesStats.Keys)
                {
                    // Looks for a full description first and falls back to the mini description. A
                    // horse found by neither gets no row, although its record stays in the map.
                    IMiniSimDescription horseDesc = SimDescription.Find(hordeId);
                    if (horseDesc == null)
                    {
                        horseDesc = MiniSimDescription.Find(hordeId);
                    }
                    if (horseDesc != null)
                    {
                        List<ColumnInfo> cols = new List<ColumnInfo>();
                        ThumbnailKey horseThumb = horseDesc.GetThumbnailKey(ThumbnailSize.Large, 0);
                        cols.Add(new ThumbAndTextColumn(horseThumb, horseDesc.FullName));
                        
                        CompetitionStats stat;
                        if (mHorsesStats.TryGetValue(hordeId, out stat))
                        {
                            SimDescription desc = horseDesc as Sims3.Gameplay.CAS.SimDescription;
                            Sim horse = (desc != null) ? desc.CreatedSim : null;
                            // Skill levels can only be read from an instantiated horse; otherwise
                            // the row shows 0 and 0. Math.Max clamps any level below zero to 0.
                            if (horse != null)
                            {
                                cols.Add(new TextColumn(LocalizeString("SkillLevelValues",
                                    Math.Max(horse.SkillManager.GetSkillLevel(SkillNames.Racing), 0),
                                    Math.Max(horse.SkillManager.GetSkillLevel(SkillNames.Jumping), 0))));
                            }
                            else
                            {
                                cols.Add(new TextColumn(LocalizeString("SkillLevelValues", 0, 0)));
                            }
                            // Shows totals per type, summing the Beginner, Advanced and
                            // International slots; the per-level split is not shown here.
                            cols.Add(new TextColumn(LocalizeString("CompetitionStatsValue",
                                stat.RacingCompetitions[0] + stat.RacingCompetitions[1] + stat.RacingCompetitions[2],
                                stat.JumpingCompetitions[0] + stat.JumpingCompetitions[1] + stat.JumpingCompetitions[2],
                                stat.CrossCountryCompetitions[0] + stat.CrossCountryCompetitions[1] + stat.CrossCountryCompetitions[2])));
                        }
                        // A row with no record found would have only the name column; TryGetValue
                        // succeeds here because the id comes from the same map's keys.
                        data.Add(new RowInfo(null, cols));
                    }
                }

                List<TabInfo> t = new List<TabInfo>();
                // A single tab holds all rows, with an empty list when no horses are recorded.
                t.Add(new TabInfo("coupon", LocalizeString("CompetitionsTabName"), data));
                return t;
            }
        }

        public override uint GetSkillHash()
        {
            return kHashRidingSkill;
        }

        /// <summary>
        /// Writes the base content, then the scalar counters, the three win arrays, the four IsNew
        /// flags and finally the per-horse child stream. It reports true even when the child stream
        /// is cancelled.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);

            writer.WriteUint32(kNumberOfSuccessfulJumpsHash, mNumberOfSuccessfulJumps);
            writer.WriteUint32(kNumberOfHorsesReachedFriendLTRHash, mNumberOfHorsesReachedFriendLTR);
            writer.WriteUint32(kWildHorsesAdoptedHash, mWildHorsesAdopted);
            // The win arrays are written whole under a single key each, and ImportContent copies
            // them back element by element.
            writer.WriteUint32(kRacingCompetitionsWon, mRacingCompetitionsWon);
            writer.WriteUint32(kJumpCompetitionsWon, mJumpCompetitionsWon);
            writer.WriteUint32(kCrossCountryCompetitionsWon, mCrossCountryCompetitionsWon);
            writer.WriteBool(kIsEquestrianChampionNewHash, mIsEquestrianChampionNew);
            writer.WriteBool(kIsMustangMasterNewHash, mIsMustangMasterNew);
            writer.WriteBool(kIsHorseFriendNewHash, mIsHorseFriendNew);
            writer.WriteBool(kIsRiderOfLegendsNewHash, mIsRiderOfLegendsNew);

            // Written last, after all keyed values of this skill.
            ExportHorseStats(writer);

            return true;
        }
        /// <summary>
        /// A null map writes no child stream at all. On import, the reader then meets no data and
        /// leaves mHorsesStats null.
        /// </summary>
        private bool ExportHorseStats(IPropertyStreamWriter writer)
        {
            if(mHorsesStats == null)
            {
                return true;
            }
            RidingSkillStreamWriter childWriter = new RidingSkillStreamWriter();
            // Opens a child stream under kHorsesStatsHash. It must be committed or cancelled
            // afterwards, and the choice follows the writer's result.
            writer.AdoptChild(kHorsesStatsHash, childWriter);
            bool ret = childWriter.Export(mHorsesStats);
            if (ret)
            {
                writer.CommitChild();
            }
            else
            {
                writer.CancelChild(kHorsesStatsHash);
            }
            return ret;
        }

        /// <summary>
        /// Mirrors ExportContent key for key. Missing scalars default to 0 and missing flags
        /// default to true, so older data without them loads as zero counts and new opportunities.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);

            reader.ReadUint32(kNumberOfSuccessfulJumpsHash, out mNumberOfSuccessfulJumps, 0);
            reader.ReadUint32(kNumberOfHorsesReachedFriendLTRHash, out mNumberOfHorsesReachedFriendLTR, 0);
            reader.ReadUint32(kWildHorsesAdoptedHash, out mWildHorsesAdopted, 0);
            uint[] element;
            // Copies into the existing three-slot arrays instead of replacing them, so slots
            // absent from the stored array keep their current values.
            if (reader.ReadUint32(kRacingCompetitionsWon, out element ))
            {
                for (int i = 0; i < element.Length; i++)
                {
                    mRacingCompetitionsWon[i] = element[i];
                }
            }
            if (reader.ReadUint32(kJumpCompetitionsWon, out element))
            {
                for (int i = 0; i < element.Length; i++)
                {
                    mJumpCompetitionsWon[i] = element[i];
                }
            }
            if (reader.ReadUint32(kCrossCountryCompetitionsWon, out element))
            {
                for (int i = 0; i < element.Length; i++)
                {
                    mCrossCountryCompetitionsWon[i] = element[i];
                }
            }
            reader.ReadBool(kIsEquestrianChampionNewHash, out mIsEquestrianChampionNew, true);
            reader.ReadBool(kIsMustangMasterNewHash, out mIsMustangMasterNew, true);
            reader.ReadBool(kIsHorseFriendNewHash, out mIsHorseFriendNew, true);
            reader.ReadBool(kIsRiderOfLegendsNewHash, out mIsRiderOfLegendsNew, true);

            // Runs after the keyed values; a failed child read leaves mHorsesStats null, which
            // every user of the map already handles.
            ImportHorseStats(reader);

            return true;
        }
        /// <summary>
        /// Attaches a child reader to the stream under kHorsesStatsHash and decodes the horse
        /// records from it.
        /// </summary>
        private bool ImportHorseStats(IPropertyStreamReader reader)
        {
            RidingSkillStreamReader childReader = new RidingSkillStreamReader();
            reader.AdoptChild(kHorsesStatsHash, childReader);
            // Assigns straight into mHorsesStats, so any map already present is replaced, and set
            // to null when the reader fails.
            return childReader.Import(out mHorsesStats);
        }

        /// <summary>
        /// Takes every counter, flag and map from the travel copy. The arrays and horse map are
        /// assigned by reference, so this skill and travelSkill share those objects afterwards.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            RidingSkill travelSkill = skill as RidingSkill;
            mNumberOfSuccessfulJumps = travelSkill.mNumberOfSuccessfulJumps;
            mNumberOfHorsesReachedFriendLTR = travelSkill.mNumberOfHorsesReachedFriendLTR;
            mWildHorsesAdopted = travelSkill.mWildHorsesAdopted;
            mJumpCompetitionsWon = travelSkill.mJumpCompetitionsWon;
            mRacingCompetitionsWon = travelSkill.mRacingCompetitionsWon;
            mCrossCountryCompetitionsWon = travelSkill.mCrossCountryCompetitionsWon;
            mIsEquestrianChampionNew = travelSkill.mIsEquestrianChampionNew;
            mIsMustangMasterNew = travelSkill.mIsMustangMasterNew;
            mIsHorseFriendNew = travelSkill.mIsHorseFriendNew;
            mIsRiderOfLegendsNew = travelSkill.mIsRiderOfLegendsNew;
            mHorsesStats = travelSkill.mHorsesStats;
        }

        #region NestedTypes
        /// <summary>
        /// Journal line for the jump count. Like the other tracked stats, it reads the field at the
        /// moment Description is asked for.
        /// </summary>
        private class SuccessfulJumps : ITrackedStat
        {
            RidingSkill mSkill;
            public SuccessfulJumps(RidingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("SuccessfulJumps", mSkill.mNumberOfSuccessfulJumps);
                }
            }
        }

        private class HorsesReachBestFriendLTR : ITrackedStat
        {
            RidingSkill mSkill;
            public HorsesReachBestFriendLTR(RidingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("HorsesReachBestFriendLTR", mSkill.mNumberOfHorsesReachedFriendLTR);
                }
            }
        }

        /// <summary>
        /// Shows the Racing wins per level; the uint counts are cast to int before being passed to
        /// the localizer. The Jumping and CrossCountry classes below follow the same pattern.
        /// </summary>
        private class RacingCompetitions : ITrackedStat
        {
            RidingSkill mSkill;
            public RacingCompetitions(RidingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    uint beginnerComps = mSkill.GetCompetitionsWon(CompetitionType.Racing, CompetitionLevel.Beginner);
                    uint advancedComps = mSkill.GetCompetitionsWon(CompetitionType.Racing, CompetitionLevel.Advanced);
                    uint internationalComps = mSkill.GetCompetitionsWon(CompetitionType.Racing, CompetitionLevel.International);
                    return LocalizeString("RacingCompetitions", (int)beginnerComps, (int)advancedComps, (int)internationalComps);
                }
            }
        }
        private class JumpingCompetitions : ITrackedStat
        {
            RidingSkill mSkill;
            public JumpingCompetitions(RidingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    uint beginnerComps = mSkill.GetCompetitionsWon(CompetitionType.Jumping, CompetitionLevel.Beginner);
                    uint advancedComps = mSkill.GetCompetitionsWon(CompetitionType.Jumping, CompetitionLevel.Advanced);
                    uint internationalComps = mSkill.GetCompetitionsWon(CompetitionType.Jumping, CompetitionLevel.International);
                    return LocalizeString("JumpingCompetitions", (int)beginnerComps, (int)advancedComps, (int)internationalComps);
                }
            }
        }
        private class CrossCountryCompetitions : ITrackedStat
        {
            RidingSkill mSkill;
            public CrossCountryCompetitions(RidingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    uint beginnerComps = mSkill.GetCompetitionsWon(CompetitionType.CrossCountry, CompetitionLevel.Beginner);
                    uint advancedComps = mSkill.GetCompetitionsWon(CompetitionType.CrossCountry, CompetitionLevel.Advanced);
                    uint internationalComps = mSkill.GetCompetitionsWon(CompetitionType.CrossCountry, CompetitionLevel.International);
                    return LocalizeString("CrossCountryCompetitions", (int) beginnerComps, (int) advancedComps, (int) internationalComps);
                }
            }
        }
        private class WildHorsesAdopted : ITrackedStat
        {
            RidingSkill mSkill;
            public WildHorsesAdopted(RidingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("WildHorsesAdopted", mSkill.mWildHorsesAdopted);
                }
            }
        }
        /// <summary>
        /// Lifetime opportunity whose completion is IsEquestrianChampion and whose IsNew reads and
        /// writes the skill's saved flag. The other three opportunity classes follow the same shape
        /// with their own check and flag.
        /// </summary>
        private class EquestrianChampion : ILifetimeOpportunity
        {
            RidingSkill mSkill;
            public EquestrianChampion(RidingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "EquestrianChampionTitle");
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsEquestrianChampion();
                }
            }

            public string RewardDescription
            {
                get
                {
                    // Passes the tunable threshold so the description shows the current required
                    // count.
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "EquestrianChampionDescription", kCompetitionsWonToBeChampion);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    // Passes the owner's description field as the localization argument for the
                    // achieved text.
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "EquestrianChampionAchieved", mSkill.mSkillOwner);
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mIsEquestrianChampionNew;
                }
                set
                {
                    mSkill.mIsEquestrianChampionNew = value;
                }
            }
        }
        private class MustangMaster : ILifetimeOpportunity
        {
            RidingSkill mSkill;
            public MustangMaster(RidingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "MustangMasterTitle");
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsMustangMaster();
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "MustangMasterDescription", kWildHorsesForMustangMaster);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "MustangMasterAchieved", mSkill.mSkillOwner);
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mIsMustangMasterNew;
                }
                set
                {
                    mSkill.mIsMustangMasterNew = value;
                }
            }
        }
        private class HorseFriend : ILifetimeOpportunity
        {
            RidingSkill mSkill;
            public HorseFriend(RidingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "HorseFriendTitle");
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsHorseFriend();
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "HorseFriendDescription", kHorsesForHorseFriend);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "HorseFriendAchieved", mSkill.mSkillOwner);
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mIsHorseFriendNew;
                }
                set
                {
                    mSkill.mIsHorseFriendNew = value;
                }
            }
        }
        private class RiderOfLegends : ILifetimeOpportunity
        {
            RidingSkill mSkill;
            public RiderOfLegends(RidingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "RiderOfLegendsTitle");
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsRiderOfLegends();
                }
            }

            public string RewardDescription
            {
                get
                {
                    // The only description here with no count argument, since the Rider of Legends
                    // condition has no tunable threshold.
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "RiderOfLegendsDescription");
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString(mSkill.SkillOwner.IsFemale, "RiderOfLegendsAchieved", mSkill.mSkillOwner);
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mIsRiderOfLegendsNew;
                }
                set
                {
                    mSkill.mIsRiderOfLegendsNew = value;
                }
            }
        }
        /// <summary>
        /// Writes the per-horse map as a flat binary block: an int version of 0 and an int count,
        /// then for each horse its ulong id followed by nine uints, which are Racing, Jumping and
        /// CrossCountry, each from Beginner to International. RidingSkillStreamReader must read
        /// them in exactly this order.
        /// </summary>
        private class RidingSkillStreamWriter : PropertyStreamWriter
        {
            public bool Export(PairedListDictionary<ulong, CompetitionStats> horsesStats)
            {
                // A null map writes nothing and still reports success; ExportHorseStats has
                // already returned before this point in that case.
                if (horsesStats == null)
                    return true;
                int version = 0;
                mStream.Write(version);
                int count = horsesStats.Count;
                mStream.Write(count);
                foreach (KeyValuePair<ulong, CompetitionStats> kvp in horsesStats)
                {
                    mStream.Write(kvp.Key);
                    CompetitionStats stats = kvp.Value;
                    mStream.Write(stats.RacingCompetitions[0]);
                    mStream.Write(stats.RacingCompetitions[1]);
                    mStream.Write(stats.RacingCompetitions[2]);
                    mStream.Write(stats.JumpingCompetitions[0]);
                    mStream.Write(stats.JumpingCompetitions[1]);
                    mStream.Write(stats.JumpingCompetitions[2]);
                    mStream.Write(stats.CrossCountryCompetitions[0]);
                    mStream.Write(stats.CrossCountryCompetitions[1]);
                    mStream.Write(stats.CrossCountryCompetitions[2]);
                }

                return true;
            }
        }
        /// <summary>
        /// Reads the block written by RidingSkillStreamWriter back into a new map. The out map is
        /// null whenever this returns false.
        /// </summary>
        private class RidingSkillStreamReader : PropertyStreamReader
        {
            public bool Import(out PairedListDictionary<ulong, CompetitionStats> horsesStats)
            {
                horsesStats = null;
                // No stream means no child was stored under the key, as when the map was null at
                // export.
                if (mStream == null)
                {
                    return false;
                }
                int version = mStream.ReadInt32();
                // Only version 0 is understood. Any higher version is refused, so a newer layout
                // is never misread.
                if (version > 0)
                {
                    return false;
                }
                // Each entry consumes 8 bytes of id plus 9 × 4 bytes of counts, so 44 bytes per
                // horse after the two header ints.
                int count = mStream.ReadInt32();
                horsesStats = new PairedListDictionary<ulong, CompetitionStats>();
                for (int i = 0; i < count; ++i)
                {
                    ulong id = mStream.ReadUInt64();
                    uint[] racingStats = new uint[] { 
                        mStream.ReadUInt32(),
                        mStream.ReadUInt32(),
                        mStream.ReadUInt32(),
                    };
                    uint[] jumpingStats = new uint[] { 
                        mStream.ReadUInt32(),
                        mStream.ReadUInt32(),
                        mStream.ReadUInt32(),
                    };
                    uint[] crossCountryStats = new uint[] { 
                        mStream.ReadUInt32(),
                        mStream.ReadUInt32(),
                        mStream.ReadUInt32(),
                    };
                    CompetitionStats stats = new CompetitionStats(racingStats, jumpingStats, crossCountryStats);
                    // Uses the indexer, so a repeated id keeps the last record read instead of
                    // throwing.
                    horsesStats[id] = stats;
                }

                return true;
            }
        }
        #endregion

        /// <summary>
        /// Mounted interaction that plays the heroic pose animation at a hidden jig while a
        /// broadcaster makes nearby Sims react. The jig and broadcaster are owned by the
        /// interaction and released in Cleanup on any exit path.
        /// </summary>
        public class HeroicPose : MountedInteraction
        {
            /// <summary>
            /// Tunable reaction settings handed to the broadcaster created in Run.
            /// </summary>
            [Sims3.SimIFace.TunableCommentAttribute("Broadcaster heroic pose.")]
            [Sims3.SimIFace.TunableAttribute]
            static ReactionBroadcasterParams kHeroicPoseBroadcastParams = new ReactionBroadcasterParams();
            public static readonly InteractionDefinition Singleton = new HeroicPose.Definition();

            /// <summary>
            /// Created in Run and disposed only in Cleanup, so the reactions stay active until the
            /// interaction finishes.
            /// </summary>
            ReactionBroadcaster mBroadcaster;

            /// <summary>
            /// Set in Run and destroyed there on success, then nulled so Cleanup doesn't destroy it
            /// a second time; an early return leaves it for Cleanup.
            /// </summary>
            Jig mJig;

            /// <summary>
            /// Starts the mounted sync before any other step and stops it before the final exit. In
            /// between it places and routes to the jig, sets up the broadcaster and runs the
            /// animation states.
            /// </summary>
            protected override bool Run()
            {
                if (!StartMountedSync())
                    return false;

                StandardEntry();

                // The Sim the actor is parented to; the state machine casts it as "x", while the
                // actor itself is "y".
                Sim rider = (Actor.Parent as Sim);

                mJig = CreateAndPlaceJig(rider);
                if (mJig == null)
                {
                    return false;
                }

                // Route to jig, just in case we end up in a weird place
                if(mJig.Position != rider.Position)
                {
                    // The route ignores the jig object so that its footprint doesn't block the
                    // path to its own spot. DoRouteFail is off, so a failed route plays no failure
                    // reaction and the pose goes on from wherever the Sim stands.
                    Route r = rider.CreateRoute();
                    r.ExecutionFromNonSimTaskIsSafe = true;
                    r.AddObjectToIgnoreForRoute(mJig.ObjectId);
                    r.PlanToPointFromPoint(rider.Position, mJig.Position);
                    r.DoRouteFail = false;
                    rider.RoutingComponent.DoRoute(r);
                }

                // The state machine is acquired on the parent Sim and then given both actors. Both
                // must enter "Enter" before the pose can be requested.
                mCurrentStateMachine = StateMachineClient.Acquire(rider, "horseheroicpose");

                // NearbyCheer is called for Sims the broadcaster picks up while the interaction
                // runs.
                mBroadcaster = new ReactionBroadcaster(Actor, kHeroicPoseBroadcastParams, NearbyCheer);

                BeginCommodityUpdates();
                mCurrentStateMachine.SetActor("y", Actor);
                mCurrentStateMachine.SetActor("x", rider);
                mCurrentStateMachine.EnterState("x", "Enter");
                mCurrentStateMachine.EnterState("y", "Enter");

                // Plays the pose and then the exit on "y", with commodity updates running around
                // these two states.
                mCurrentStateMachine.RequestState(true, "y", "HeroicPose");
                mCurrentStateMachine.RequestState(true, "y", "Exit");
                EndCommodityUpdates(true);

                StopMountedSync();

                // Released here on success; the null assignment tells Cleanup there is nothing
                // left to destroy.
                mJig.Destroy();
                mJig = null;

                StandardExit();
                return true;
            }

            /// <summary>
            /// Returns a hidden jig that has been added to the world and placed by the first of
            /// three options that succeeds: the Sim's own spot, a found location, or the Sim's own
            /// spot anyway. It returns null only when the jig object can't be created.
            /// </summary>
            private Jig CreateAndPlaceJig(Sim horse)
            {
                // Created outside the world so it can be positioned before AddToWorld puts it in
                // the scene.
                Jig jig = GlobalFunctions.CreateObjectOutOfWorld("horseTwoStoryAnimJig", ProductVersion.EP5) as Jig;
                if (jig == null)
                {
                    return null;
                }

                // Hidden so the jig never renders; it serves only as an anchor for placement and
                // routing.
                jig.SetHiddenFlags(HiddenFlags.All);

                // onLot is set from IsOutside. The direct placement test and the choice of search
                // center below both depend on it.
                bool onLot = horse.IsOutside;
                Vector3 position = horse.Position;
                Vector3 forwardVector = horse.ForwardVector;

                // Cache these separately, since if we go off-lot, position and forwardVector is reset
                Vector3 placePosition = Vector3.Zero;
                Vector3 placeDirection = Vector3.Zero;

                // The fast path keeps the Sim's current spot and facing when the jig fits there
                // without adjustment.
                if (onLot && World.TestObjectPlacement(jig.ObjectId, false, true, position, forwardVector))
                {
                    placePosition = position;
                    placeDirection = forwardVector;
                }
                else
                {
                    bool success = false;

                    // If we're on a lot, the target is the Sim's position. Otherwise, find a random position on Horse's home lot.
                    Vector3 center = onLot ? position : horse.LotCurrent.GetRandomPosition(false);
                    // A search center of Vector3.Invalid skips the search and goes straight to the
                    // final fallback.
                    if (center != Vector3.Invalid)
                    {
                        World.FindGoodLocationParams placementOptions = new World.FindGoodLocationParams(center);
                        // Full polygon checking makes the search test the jig's whole footprint
                        // rather than its position alone.
                        placementOptions.BooleanConstraints |= FindGoodLocationBooleans.UseFullPolygonCheck;

                        if (GlobalFunctions.FindGoodLocation(jig, placementOptions, out placePosition, out placeDirection))
                        {
                            success = true;
                        }
                    }

                    // If that all failed, just put the jig at the Sim's position/forwardvector anyway. It should be okay as long the animation resets its position
                    if (!success)
                    {
                        placePosition = position;
                        placeDirection = forwardVector;
                    }
                }

                // Position and facing are set before AddToWorld, so the jig appears already in
                // place.
                jig.SetPosition(placePosition);
                jig.SetForward(placeDirection);

                jig.AddToWorld();

                return jig;
            }

            /// <summary>
            /// Runs on every exit path, including early returns from Run. It disposes the
            /// broadcaster and destroys any jig still held, then lets the base class clean up.
            /// </summary>
            public override void Cleanup()
            {
                if (mBroadcaster != null)
                {
                    mBroadcaster.Dispose();
                    mBroadcaster = null;
                }

                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }

                base.Cleanup();
            }

            /// <summary>
            /// Each reacting Sim gets Cheer or Wow with even odds, played now or later.
            /// </summary>
            private void NearbyCheer(Sim otherSim, ReactionBroadcaster broadcaster)
            {
                otherSim.PlayReaction(RandomUtil.CoinFlip() ? ReactionTypes.Cheer : ReactionTypes.Wow, ReactionSpeed.NowOrLater);
            }

            public HeroicPose()
            { }

            /// <summary>
            /// Offered only to a Sim in a RidingPosture, targeting either itself or the posture's
            /// container, and only when the Sim's Riding level reaches kLevelForHeroicPose.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, HeroicPose>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    RidingPosture ridingPosture = (a.Posture as RidingPosture);
                    if (ridingPosture == null)
                    {
                        return false;
                    }

                    // Any target other than the Sim itself or the Sim's mount is refused.
                    if (target != a && target != ridingPosture.Container)
                    {
                        return false;
                    }

                    // The level gate comes last, after the posture and target checks; it uses the
                    // same threshold as the static CanUseHeroicPose.
                    return CanUseHeroicPose(a.SimDescription);
                }
            }
        }
    }
}
