/*
 * Implements a sim's martial arts skill. Static per-level data parsed from skill XML decides which
 * benefits, uniforms and breakable boards each skill level unlocks, and per-sim fields hold
 * counters for sparring, meditation, board breaking and tournaments. The nested interactions
 * (meditation and its two teleports, sparring, watching a match, showing off a new belt) read the
 * unlock flags and write the counters back, which then feed TestForNewLifetimeOpp and the
 * journal's tracked stats and lifetime opportunities. A level-up first tries to add that level's
 * uniform and then applies that level's benefits. Import and travel replay the benefits of every
 * level up to the current one, because ExportContent does not write the benefit flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.Services;
namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Per-sim skill object. The static dictionaries below are shared by every instance and filled
    /// once from skill data, while instance fields hold only this sim's progress, tournament state
    /// and uniform unlocks.
    /// </summary>
    public class MartialArts : Skill
    {
        /// <summary>
        /// Names of jigs, state machines, XML columns, animations, localization keys and sounds
        /// used by the interactions and parsing code below.
        /// </summary>
        const string kSparJig = "SparJig";
        const string kSparStateMachine = "spar";
        const string kSkillLevel = "SkillLevel";
        const string kMartialArts = "MartialArts";
        const string kMediateStateMachine = "meditate";
        const string kLevelProgression = "LevelProgression";
        const string kCheckOutOutfitJig = "WorkOutJig";
        /// <summary>
        /// Column in each skill data row that ParseSkillData reads as the hardest board that level
        /// can break; a missing value parses as BoardType.None.
        /// </summary>
        const string kToughestBoardTypeColumnName = "ToughestBoardType";
        /// <summary>
        /// Belt showcase animation played when CheckOutMyAwesomeBelt placed and reached its jig;
        /// the fallback below plays when placement or routing failed.
        /// </summary>
        const string kIdealCheckOutMyBeltAnimationName = "a_martialArts_idle_x";
        const string kFallbackCheckOutMyBeltAnimationName = "a_react_newMartialArtsBelt_x";
        const string kMartialArtsUnlocalizedText = "***MartialArtsUnlocalizedText***";
        const string kSparInteractionName = "Gameplay/Actors/Sim/Spar:InteractionName";
        const string kMeditateSoundNameLooping = "meditate_lp";
        /// <summary>
        /// Sound names chosen in NotifyMatchResult by match type and by whether the winner or the
        /// loser is the active sim.
        /// </summary>
        const string kSparStringRegularMatchWin = "mararts_match_win";
        const string kSparStringRegularMatchLoss = "mararts_match_lose";
        const string kSparStringTournamentMatchWin = "mararts_tourn_win";
        const string kSparStringTournamentMatchLoss = "mararts_tourn_lose";
        const string kMeditateSoundNameAppearAfterTeleport = "meditate_appear_lp";

        // Unlocked benefits
        private bool mbCanSpar;
        /// <summary>
        /// These flags are only ever set to true, by UnlockLevelSpecificBenefits, and they are
        /// rebuilt from the skill level on import and after travel rather than being written out.
        /// </summary>
        private bool mbCanMeditate;
        private bool mbCanUseBoardBreaker;
        private bool mbCanPlaySuperAnimations;
        private bool mbCanStartMasteryEffects;
        private bool mbImmuneToBadCatacombEvents;
        private bool mbCanTrainOtherMartialArtists;
        private bool mbCanParticipateInTournaments;
        /// <summary>
        /// Set the first time a sim reaches levitation, so DoLevitate shows the first-teleport
        /// notification at most once for this skill owner.
        /// </summary>
        private bool mbAlreadyNotifedPlayerAbsoluteMeditativeFocus;

        /// <summary>
        /// Lifetime counters shown in the journal. Participation counts both wins and losses and
        /// drives IsSparMaster; hours meditated drives IsMasterOfMeditation.
        /// </summary>
        private int mSparringMatchWins;
        private float mHoursSpentMeditating;
        private int mMeditativeFocusReceivedCount;
        private int mSparringMatchParticipationCount;

        /// <summary>
        /// Keys are sim description ids of trained sims. TryAddingNewTrainee refuses duplicates, so
        /// Count is the number of distinct students that StudentsTrained reports.
        /// </summary>
        private Dictionary<ulong, bool> mSimsTrained;

        // Strongest board broken metrics
        private int mBoardsBrokenToBeAdvancedBoardBreaker;
        /// <summary>
        /// Raised with a &gt; comparison in UpdateBoardBreakerStatisticsAndProvideRewards, which
        /// relies on BoardType values being declared from weakest to strongest.
        /// </summary>
        private BoardType mStrongestBoardBroken;

        // Tournament Metrics
        private int mTournamentRank;
        /// <summary>
        /// Sim description id of the current tournament opponent; the TournamentChallenger getter
        /// resolves it and searches for a replacement when that sim is gone.
        /// </summary>
        private ulong mTournamentChallenger;
        /// <summary>
        /// Tournament wins are recounted against kTournamentWinsToImproveSparringRank in
        /// OnSparTournamentMatchWin to set mTournamentRank.
        /// </summary>
        private int mSparringTournamentMatchWins;
        private int mSparringTournamentMatchLosses;

        /// <summary>
        /// Best practice stack size per board, keyed by the int value of BoardType so the child
        /// stream writer can store plain int pairs.
        /// </summary>
        private Dictionary<int, int> mBoardTypeMapToBoardBreakerStackSize;

        /// <summary>
        /// Indexed by skill level minus one. Clone sizes it to MaxSkillLevel, and an entry is true
        /// once that level's uniform was added as an outfit.
        /// </summary>
        private bool[] mHasUniformForLevel;

        /// <summary>
        /// Journal lists are rebuilt by CreateSkillJournalInfo rather than saved, and they hold
        /// wrappers that read this skill's live fields.
        /// </summary>
        [Persistable(false)]
        private List<ITrackedStat> mTrackedStats;
        [Persistable(false)]
        private List<ILifetimeOpportunity> mLifetimeOpportunities;

        /// <summary>
        /// IsNew flags for the four lifetime opportunities. They start true, the journal wrappers
        /// read and clear them, and they are saved under their own hash keys.
        /// </summary>
        private bool mbSparMasterLifetimeOpportunityIsNew = true;
        private bool mbGrandMasterLifetimeOpportunityIsNew = true;
        private bool mbMasterOfMeditationLifetimeOpportunityIsNew = true;
        private bool mbAdvancedBoardBreakerLifetimeOpportunityIsNew = true;

        #region Skill.Names
        /// <summary>
        /// Column names for the teen, adult and elder uniforms. The array position matches the
        /// uniformIndex that GetUniform derives from age, and young adults share the adult column.
        /// </summary>
        static string[] kMaleOutfitNames = new string[] { "OutfitNameMaleTeen", "OutfitNameMaleAdult", "OutfitNameMaleElder"   };
        static string[] kFemaleOutfitNames = new string[] { "OutfitNameFemaleTeen", "OutfitNameFemaleAdult", "OutfitNameFemaleElder"   };
        #endregion

        #region Skill Data XML
        /// <summary>
        /// Benefit tokens parsed from the comma-separated LevelProgression column of a skill level
        /// row. None is the parse default and has no case in UnlockLevelSpecificBenefits, so it
        /// unlocks nothing.
        /// </summary>
        enum LevelProgression
        {
            None,
            UnlockSpar,
            UnlockBoardBreaker,
            UnlockTournaments,
            UnlockMeditate,
            UnlockCatacombImmunity,
            UnlockTrainOtherSims,
            UnlockMasteryEffects,
            UnlockSuperAnimations,
        }

        /// <summary>
        /// Declared weakest to strongest. Code compares boards with &gt; and &gt;=, so OakBoard,
        /// ThinStoneBlock and SpaceRockBlock count toward the advanced board breaker goal, and
        /// reordering the members would change behavior.
        /// </summary>
        public enum BoardType
        {
            None,
            FoamBoard,
            BalsaWoodBoard,
            OakBoard,
            ThinStoneBlock,
            SpaceRockBlock,
        }

        /// <summary>
        /// Result of UnlockLevelSpecificKarateGi. Callers only test for None, which means a new
        /// uniform was added as an outfit.
        /// </summary>
        enum UnlockUniformFailureReason
        {
            None,
            InvalidRequest,
            MissingTuningDataForLevel,
            NoUniformForLevel,
            SimAlreadyHasUniformForLevel,
            FailedToCreateUniform,
        }

        [Persistable(false)]
        class MartialArtsSkillLevel
        {
            public string[] UniformNameMale;
            public string[] UniformNameFemale;
            /// <summary>
            /// Both outfit arrays stay null until BuildOrLookupSimOutfitCache first builds an
            /// outfit for that gender; the instance lives in a static table, so the cache is shared
            /// by all sims.
            /// </summary>
            public SimOutfit[] UniformMale;		// Hack for now, look up table
            public SimOutfit[] UniformFemale;	// Hack for now, look up table

            public BoardType ToughestBoardType;
            public List<LevelProgression> UnlockedBenefits;

            internal MartialArtsSkillLevel(string[] maleUniformNames, string[] femaleUniformNames, BoardType boardType, List<LevelProgression> unlockedBenefits)
            {
                UniformMale = null;
                UniformFemale = null;
                UniformNameMale = maleUniformNames;
                UniformNameFemale = femaleUniformNames;
                ToughestBoardType = boardType;
                UnlockedBenefits = unlockedBenefits;
            }
        }

        /// <summary>
        /// Static tables keyed by skill level, filled by ParseSkillData and read by every sim's
        /// skill. If a level appears twice, the first row wins.
        /// </summary>
        static Dictionary<int, MartialArtsSkillLevel> sMartialArtsSkillData = new Dictionary<int, MartialArtsSkillLevel>();
        /// <summary>
        /// Maps a board (as int) to the level whose row named it as toughest; if two levels name
        /// the same board, the later row overwrites the earlier.
        /// </summary>
        static Dictionary<int, int> sBoardTypeToUnlockingSkillLevelMap = new Dictionary<int, int>();

        #region Tunable Values
        [Tunable]
        [TunableComment("Fade in and out duration. Positive float. Initial GPE Default: 2f")]
        static float kFadeInAndOutTimeForMeditationTeleportation = 2f;
        [TunableComment("While performaing meditate interaction, Meditative Focus buff is added to the sim (unpaused) after this duration. Units: Sim Minutes. Positive float. Initial GPE Default: 60f")]
        [Tunable]
        static float kMeditationDurationToUnlockMeditativeFocus = 60f;
        [Tunable]
        [TunableComment("Once the sim possesses Meditative focus for a base timeout, every x minutes, we increment the buff's timeout. This is x. Units: Sim Minutes. Positive float. Initial GPE Default: 30f")]
        static float kMeditationIntervalToIncrementMeditativeFocus = 30f;
        [TunableComment("For each meditation interval, we bump up the Meditative Focus buff's timeout by this amount. Units: Sim Minutes. Positive float. Initial GPE Default: 60f")]
        [Tunable]
        static float kIncrementInMeditativeFocusTimeout = 60f;
        [TunableComment("This is the upper cap on the meditative focus timeout. At this point we start levitation. Units: Sim Minutes. Positive float. Initial GPE Default: 240f")]
        [Tunable]
        static float kMaximumMeditativeFocusTimeout = 240f;
        [TunableComment("Every interval the meditating sim will lose a negative mental moodlet. Units: Sim Minutes. Positive float. Initial GPE Default: 15f")]
        [Tunable]
        static float kFrequencyToRemoveNegativeMentalMoodlets = 15f;

        [Tunable]
        [TunableComment("Specific traits slow meditation. Each tunable for meditation timing are multiplied with this tunable. Positive float. Initial GPE Default: 1.5f")]
        static float kMultiplierToSlowMeditation = 1.5f;
        [Tunable]
        [TunableComment("Specific traits speed up meditation. Each tunable for meditation timing is multiplied with this tunable. Positive float. Range: [0, 1]. Initial GPE Default: 0.75f")]
        static float kMultiplierToSpeedUpMeditation = 0.75f;

        [TunableComment("If the sim has Meditative Focus moodlet, any increase in performance is modified (incremented) by this tunable. Positive float. Initial GPE default: 5f.")]
        [Tunable]
        public static float kMeditativeFocusCareerPerformanceModifier = 5f;
        [TunableComment("If the sim has Meditative Focus moodlet, any increase in skill is modified (incremented) by this tunable. Positive float. Initial GPE default: 0.25f.")]
        [Tunable]
        public static float kMeditativeFocusSkillGainModifier = 0.25f;
        [TunableComment("Each time a master of meditation teleports, this amount is reduced from his Meditative Focus buff. Units: Sim Minutes. Positive float. Initial GPE default: 30f.")]
        [Tunable]
        public static float kMeditativeFocusTimeOutReductionForMasterOfMeditationTeleport = 30f;

        #region Spar
        [Tunable]
        [TunableComment("Minimum energy motive value to be able to spar. Negative float. Initial GPE default: -50f.")]
        static float kMinimumEnergyToBeAbleToSpar = -50f;
        [TunableComment("Maximum number of rounds in a sparring match. Positive integer. Odd number. Initial GPE default: 3.")]
        [Tunable]
        static int kRoundsInSpar = 3;
        [Tunable]
        [TunableComment("Given the highest difference in the skill levels of the opponents, this is the time taken for the sim to Win. Positive float. Initial GPE Default: 3f")]
        static float kMinimumTimeForSingleSparRound = 3f;
        [Tunable]
        [TunableComment("Given the smallest difference in the skill levels of the opponents, i.e. 0, this is the time taken for the sim to Win. Positive float. Constrains: Greater than minimum counterpart. Initial GPE Default: 30f")]
        static float kMaximumTimeForSingleSparRound = 30f;
        [Tunable]
        [TunableComment("Once the actual time to procede in a round t is computed, we'll find a random number between (t - this tunable) and (t + this tunable). Positive float. Constrains: Smaller than the minimum value to participate in a round. Initial GPE Default: 1.5f")]
        static float kSparRoundTimeJitter = 1.5f;

        [Tunable]
        [TunableComment("Increase in LTR per spar round. Positive float. Initial GPE Default: 0.75f")]
        static float kLtrIncreasePerSparRound = 0.75f;
        
        [Tunable]
        [TunableComment("Target STC at the end for each spar round. String. Valid STC enum value. Initial GPE Default: Friendly")]
        static CommodityTypes kStcAtTheEndOfSparRound = CommodityTypes.Friendly;
        [Tunable]
        [TunableComment("Target STC value at the end for each spar round. Positive float. Initial GPE Default: 75f")]
        static float kStcValueAtTheEndOfSparRound = 75f;

        [Tunable]
        [TunableComment("Scaling Martial arts skill level to increase chances of winning a sparring round. Positive float. Initial GPE Default: 3f")]
        static float kMartialArtsSkillLevelMultiplier = 3f;
        [TunableComment("Scaling Athletic skill level to increase chances of winning a sparring round. Positive float. Initial GPE Default: 1.5f")]
        [Tunable]
        static float kAthleticSkillLevelMultipler = 1.5f;
        [TunableComment("Increment score to win a sparing round by this amount for each designed buff and trait. This value stacks per buff or trait. Positive float. Initial GPE Default: 2.5f")]
        [Tunable]
        static float kIncreasedScoreDueToBuffOrTrait = 2.5f;

        [Tunable]
        [TunableComment("For the lowest skill level (i.e. 1), this is the skill gain rate for the sparring opponent. Positive float. Initial GPE Default: 1.5f")]
        static float kMinimumMartialArtsSkillGainRateWhileSparring = 1.5f;
        [TunableComment("For the highest skill level, this is the skill gain rate for the sparring opponent. Positive float. Initial GPE Default: 7f")]
        [Tunable]
        static float kMaximumMartialArtsSkillGainRateWhileSparring = 7f;
        [TunableComment("Athletic skill gain rate when you spar. Independent of the opponent's skills. Positive float. Initial GPE Default: 3f")]
        [Tunable]
        static float kAthleticSkillGainRateWhileSparring = 3f;
        [Tunable]
        [TunableComment("Once the martial artist is a Grand Master, the opponent's skill gain rate is incremented by this tunable. Positive float. Initial GPE Default: 3f")]
        static float kGrandMasterSkillGainModifier = 3f;

        [TunableComment("When you choose to watch sparring sims, this is the maximum radius around sparring sims (in an attempt to route). Positive float. Initial GPE Default: 4f")]
        [Tunable]
        static float kMaximumRadiusToWatchSparringMatch = 4f;
        /// <summary>
        /// A watcher's liking must be strictly greater than this for WatchSparMatch to pick that
        /// participant as a favourite.
        /// </summary>
        [TunableComment("When a sim is watching a spar game, this is the amount of LTR liking needed to be cheering for the sim. Positive float. Initial GPE Default: 40f")]
        [Tunable]
        static float kLtrLikingToBeASparMatchFan = 40f;
        /// <summary>
        /// A watcher whose liking of the winner is at or below this value boos in WatchDelegate.
        /// </summary>
        [TunableComment("When a sim is watching a spar game, if the LTR between the sim and the winner is less than this number, the sim boos. Negative float. Initial GPE Default: -20f")]
        [Tunable]
        static float kLtrLikingToBooASparMatchParticipant = -20f;
        [Tunable]
        [TunableComment("In worst case, if a sim is stuck watching spar interaction, we will bail out of the interaction if its lifetime is more than this amount. Positive float. Units: Sim Minutes. Initial GPE Default: 180f")]
        static float kWatchSparTimeOut = 180f;

        [TunableComment("RGB values for Mastery effects 1. Positive floats.")]
        [Tunable]
        static float[] kSparMasteryEffectsRgbAlpha = new float[] { 1f, 0.1f, 0.1f };
        [TunableComment("RGB values for Mastery effects 1. Positive floats.")]
        [Tunable]
        static float[] kSparMasteryEffectsRgbBeta = new float[] { 0.1f, 1f, 0.1f };
        [TunableComment("RGB values for Mastery effects 1. Positive floats.")]
        [Tunable]
        static float[] kSparMasteryEffectsRgbGamma = new float[] { 0.1f, 0.1f, 1f };
        [Tunable]
        [TunableComment("RGB values for Mastery effects 1. Positive floats.")]
        static float[] kSparMasteryEffectsRgbDelta = new float[] { 0.5f, 0.5f, 0.5f };
        [Tunable]
        [TunableComment("RGB values for Mastery effects 1. Positive floats.")]
        static float[] kSparMasteryEffectsRgbEpsilon = new float[] { 1f, 0.2f, 0.5f };

        [Tunable]
        [TunableComment("Number of matches you need to participate to unlock this lifetime achievement. Positive int. Initial GPE default: 50.")]
        public static float kSparMatchParticipationToBeSparMaster = 50f;
        [TunableComment("If the sim is a Spar Master, increment score to win a sparring round by this amount. This value stacks. Positive float. Initial GPE Default: 5f")]
        [Tunable]
        static float kIncreasedScoreForSparMaster = 5f;
        #endregion

        [TunableComment("Number of Oak or higher level board you need to break to get the Board Breaker Lifetime Opportunity. Positive int. Initial GPE default: 50.")]
        [Tunable]
        public static float kNumberOfBoardsBrokenForLifetimeOpportunity = 50f;
        [TunableComment("Number of hours needed to be a master of meditation. Positive int. Initial GPE default: 100.")]
        [Tunable]
        public static int kHoursMeditatedToBeMasterOfMeditation = 100;

        #region Advanced Board Breaker
        [TunableComment("Advanced board breaker breaks Space rock. Chance of nothing happening. Score between [0, 100). Positive float. Initial GPE default: 30f.")]
        [Tunable]
        public static float kChanceToGiveNoGems = 30f;
        [TunableComment("Advanced board breaker breaks Space rock. Chance of Low priced gem. Score between (0, 100). Greater than no chance. Positive float. Initial GPE default: 80f.")]
        [Tunable]
        public static float kChanceToGiveLowPricedGems = 80f;
        [Tunable]
        [TunableComment("Advanced board breaker breaks Space rock. Chance of nothing happening. Score between (0, 100). Positive float. Greater than low priced. Anythgin above this is the chance to get high priced gems. Initial GPE default: 95f.")]
        public static float kChanceToGiveMediumPricedGems = 95f;

        [Tunable]
        [TunableComment("Advanced board breaker breaks Space rock. The sim gets a random number of gems between 1 and this number. Positive int. Initial GPE default: 3.")]
        public static int kMaximumNumberOfGemsAwarded = 3;
        [TunableComment("Gems with price below this number are low priced gems. Positive float. Initial GPE default: 50f.")]
        [Tunable]
        public static float kGemPriceThresholdBetweenLowAndMedium = 50f;
        [TunableComment("Gems above this price are high priced gems. Positive float. Initial GPE default: 200f.")]
        [Tunable]
        public static float kGemPriceThresholdBetweenMediumAndHigh = 200f;
        #endregion

        [Tunable]
        [TunableComment("Number of wins over in a tournament needed to level up in Spar Tournament Ranking. Right now we assume 5 is the highest rank (that is why there are 5 numbers in this array). Implementation wise there are six ranks (0 to 5). Make sure this list has at least 1 number (that'll maintain at least 1 ranks). Positive increasing set of integers. NOTE: If you change the size of this array, talk with Robin (or some GPE).")]
        static int[] kTournamentWinsToImproveSparringRank = new int[] { 3, 5, 9, 15, 20 };
        [Tunable]
        [TunableComment("Ideal Martial arts skill of the opponent at a given Spar Tournament rank. Right now we assume 5 is the highest rank. Make sure this list has one more element than kTournamentWinsToImproveSparringRank. Initial GPE default for the first element is 2. Positive increasing set of integers. NOTE: If you change the size of this array, talk with Robin (or some GPE).")]
        static int[] kMartialArtsSkillForOpponentPerTournamentRank = new int[] { 2, 4, 5, 7, 8, 10 };
        [Tunable]
        [TunableComment("When we are selecting the next spar opponent, anyone with Athletic skill is preferred by providing this score. This will help improve initial randomness in selection i.e. the case when the world is devoid of Martial Artists. Positive int. Initial GPE default: 3.")]
        public static int kIncreaseInAffinityForOpponentsWithAthleticSkill = 3;
        [TunableComment("How much a particular sim's Martial Skill be increased (while we are faking the skill level of a newly chosen challenger). Positive integet. Initial GPE Default: 2.")]
        [Tunable]
        public static int kMaximumVarienceInSkillLevelForSparTournametOpponent = 2;
        #endregion
        #endregion

        #region Localization
        const string sLocalizationKey = "Gameplay/Skills/MartialArts";
        /// <summary>
        /// Prefixes the skill's localization namespace so callers pass only the entry name;
        /// isFemale selects gendered text.
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        const string sLocalizationBoardKey = "Gameplay/Objects/HobbiesSkills/BoardBreaker";
        /// <summary>
        /// Board names are looked up by BoardType member name, as StrongestBoardBroken does with
        /// ToString().
        /// </summary>
        public static string LocalizeBoardString(string name)
        {
            return Localization.LocalizeString(sLocalizationBoardKey + ":" + name);
        }
        #endregion

        #region Construction and Properties
        /// <summary>
        /// Neither constructor allocates the dictionaries or the uniform array; Clone and
        /// ImportContent create them.
        /// </summary>
        public MartialArts(SkillNames guid) : base(guid)
        {
        }

        public MartialArts()
        {
        }

        public bool CanSpar
        {
            get { return mbCanSpar; }
        }

        public bool CanUseBoardBreaker
        {
            get { return mbCanUseBoardBreaker; }
        }

        public bool ImmuneToBadCatacombEvents
        {
            get { return mbImmuneToBadCatacombEvents; }
        }

        public bool CanParticipateInTournaments
        {
            get { return mbCanParticipateInTournaments; }
        }

        public bool CanTrainOtherMartialArtists
        {
            get { return mbCanTrainOtherMartialArtists; }
        }

        public bool IsGrandMaster
        {
            // True only when every threshold in kTournamentWinsToImproveSparringRank has been
            // reached; with five entries that is rank 5.
            get { return (mTournamentRank == kTournamentWinsToImproveSparringRank.Length); }
        }

        public bool IsSparMaster
        {
            // Participation counts wins and losses alike, so losing matches also progress toward
            // spar master.
            get { return (mSparringMatchParticipationCount >= kSparMatchParticipationToBeSparMaster); }
        }

        public bool IsMasterOfMeditation
        {
            get { return (mHoursSpentMeditating >= kHoursMeditatedToBeMasterOfMeditation); }
        }

        public bool IsAdvancedBoardBreaker
        {
            get { return (mBoardsBrokenToBeAdvancedBoardBreaker >= kNumberOfBoardsBrokenForLifetimeOpportunity); }
        }

        /// <summary>
        /// Getter with side effects: if the stored challenger is missing, dead, not instantiated,
        /// removed by world builder or invalid, it searches for a replacement, which overwrites
        /// mTournamentChallenger when found. The search returns null outside the China world,
        /// during character import, or for an inactive household.
        /// </summary>
        public SimDescription TournamentChallenger
        {
            get
            {
                SimDescription challenger = SimDescription.Find(mTournamentChallenger);
                if ((challenger == null) || (challenger.DeathStyle != SimDescription.DeathType.None) || (challenger.CreatedSim == null)
                    || (challenger.CreatedSim.WorldBuilderDeath != null) || !challenger.IsValidDescription)
                {
                    challenger = FindSparTournamentOpponent(challenger);
                }
                return challenger;
            }
        }

        /// <summary>
        /// Gives the clone its own empty trainee and board maps and an all-false uniform array
        /// sized by MaxSkillLevel, so no collection is shared with the source.
        /// </summary>
        public override Skill Clone(SimDescription owner)
        {
            MartialArts martialArts = base.Clone(owner) as MartialArts;
            martialArts.mSimsTrained = new Dictionary<ulong, bool>();
            martialArts.mBoardTypeMapToBoardBreakerStackSize = new Dictionary<int, int>();
            martialArts.mHasUniformForLevel = new bool[MaxSkillLevel];
            return martialArts;
        }

        public override void OnInstantiated()
        {
            // The conversation topic is added only when the sim is instantiated; SkillLeveledUp
            // adds it again on each level.
            Sim sim = SkillOwner.CreatedSim;
            if (sim != null)
            {
                ActiveTopic.AddToSim(sim, "Martial Arts Skill");
            }
        }

        public override void OnSkillAddition(bool suppressTNS)
        {
            base.OnSkillAddition(suppressTNS);
            // Disciplined sims gain an extra modifier equal to the trait multiplier minus one, so
            // a multiplier of 1.5 adds 0.5 to the skill gain modifier.
            if (SkillOwner.TraitManager.HasElement(TraitNames.Disciplined))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.MartialArts, TraitTuning.kDisciplinedTraitsMartialArtsSkillMultiplier - 1f);
            }
            Tutorialette.TriggerLesson(Lessons.MartialArtsSkill, SkillOwner.CreatedSim);
        }
        #endregion

        #region Meditation
        const string kSitOnFloorJig = "SimSittingOnFloorJig";

        #region Meditation Tuning
        /// <summary>
        /// Slope of the line from (0, maximum round time) to (MaxSkillLevel, minimum round time).
        /// With 3 and 30 and a maximum level of 10 it is 27 / -10 = -2.7. It returns 0 when the
        /// static skill is unavailable, which makes every round last the maximum time.
        /// </summary>
        static float sSlopeOfLineRepresentingTimeVsDeltaSkillLevel
        {
            get
            {
                Skill skill = SkillManager.GetStaticSkill(SkillNames.MartialArts);
                if (skill != null)
                {
                    float deltaTime = (kMaximumTimeForSingleSparRound - kMinimumTimeForSingleSparRound);
                    float deltaSkillLevel = (0 - skill.MaxSkillLevel); // Traversing a downward sloping line towards x-axis
                    return (deltaTime / deltaSkillLevel);
                }

                return 0f;
            }
        }

        /// <summary>
        /// Slope of gain rate from (1, minimum rate) to (MaxSkillLevel, maximum rate). With 1.5, 7
        /// and a maximum level of 10 it is 5.5 / 9, about 0.611.
        /// </summary>
        static float sSlopeOfLineRepresentingOpponentSkillLevelVsSkillGainRate
        {
            get
            {
                Skill skill = SkillManager.GetStaticSkill(SkillNames.MartialArts);
                if (skill != null)
                {
                    float deltaSkillGain = (kMaximumMartialArtsSkillGainRateWhileSparring - kMinimumMartialArtsSkillGainRateWhileSparring);
                    float deltaSkillLevel = (skill.MaxSkillLevel - 1);
                    return (deltaSkillGain / deltaSkillLevel);
                }

                return 0f;
            }
        }
        #endregion

        /// <summary>
        /// Solo interaction in which the sim sits on a floor jig and loops, building Meditative
        /// Focus and shedding negative mental moodlets. Once the focus timeout reaches its cap the
        /// sim levitates. TeleportDuringMeditation can then hand it a destination, and the next
        /// loop tick starts the teleport whose animation event finishes the interaction.
        /// </summary>
        internal sealed class Meditate : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Animation event raised after the teleport animation; PostTeleportCallback handles it
            /// to move the sim and end meditation.
            /// </summary>
            const uint kPostTeleportOneShotAnimationToScriptEvent = 111;

            /// <summary>
            /// Sound events handled by AudioSpecificEventCallback; an id without a case there has
            /// no effect.
            /// </summary>
            static readonly uint[] kPersistentAnimationToScriptEvents = new uint[] { 1001, 1002, 1003, 1004, 1005, 1006, 1007 };

            /// <summary>
            /// Next interval index for focus extension and for moodlet removal. Both start at 1, so
            /// the first step happens one full interval after its start point.
            /// </summary>
            int mMeditationInterval = 1;
            int mMoodletRemovalInterval = 1;

            BuffInstance mMeditativeFocus;
            SocialJigOnePerson mSitOnFloorJig;

            bool mbHasLevitationStarted;
            bool mbHasTeleportationStarted;
            /// <summary>
            /// Vector3.Invalid means no teleport has been requested; DoTeleport tests for it every
            /// tick.
            /// </summary>
            Vector3 mTeleportationDestination = Vector3.Invalid;

            ObjectSound mSoundHandleMeditation;
            ObjectSound mSoundHandlePostTeleport;

            public bool IsActorLevitating
            {
                get { return mbHasLevitationStarted; }
            }
            public SocialJigOnePerson MeditationJig 
            {
                get { return mSitOnFloorJig; }
            }

            public bool EnableTeleportation(Vector3 destination)
            {
                // Rejects Invalid and Zero. On success the next loop tick may start the teleport,
                // but only after levitation has begun.
                if (destination != Vector3.Invalid && destination != Vector3.Zero)
                {
                    mTeleportationDestination = destination;
                    return true;
                }

                return false;
            }

            protected override bool Run()
            {
                SocialJigOnePerson jig;
                // Returns false from Run when no spot or route is found; the helper destroys the
                // jig itself in that case, so there is nothing to clean up here.
                if (!CreatePlaceAndRouteToJig(this.Actor, MartialArts.kSitOnFloorJig, out jig, true))
                {
                    return false;
                }

                mSitOnFloorJig = jig;

                DateAndTime startTime = SimClock.CurrentTime();

                EnterStateMachine("meditate", "Enter", "x");
                // Handlers are registered after entering the state machine and before the looping
                // animations start, so the events those animations raise are caught.
                AddOneShotScriptEventHandler(kPostTeleportOneShotAnimationToScriptEvent, PostTeleportCallback);
                foreach (uint persistentSoundAEvent in kPersistentAnimationToScriptEvents)
                {
                    AddPersistentScriptEventHandler(persistentSoundAEvent, AudioSpecificEventCallback);
                }
                StartDisciplinedFunCommodity(this);
                Actor.LookAtManager.DisableLookAts();
                // Focus stays paused for the whole loop so DoMeditate can extend its timeout
                // without it counting down; it is unpaused only if it is still present afterwards.
                Actor.BuffManager.PauseBuff(BuffNames.MeditativeFocus);
                BeginCommodityUpdates();
                AnimateSim("Meditate");

                bool isFinished = DoLoop(ExitReason.Default, MeditateDelegate, mCurrentStateMachine);

                EndCommodityUpdates(isFinished);
                MartialArts.EndDisciplinedFunCommodity(this);
                if (Actor.BuffManager.HasElement(BuffNames.MeditativeFocus))
                {
                    Actor.BuffManager.UnpauseBuff(BuffNames.MeditativeFocus);
                }
                // A sim that teleported leaves through its own exit animation.
                string animationName = ((mbHasTeleportationStarted) ? "Teleportation Exit" : "Exit");
                AnimateSim(animationName);
                DateAndTime endTime = SimClock.CurrentTime();
                // Hours meditated come from the clock difference, not the loop lifetime. Only the
                // hour and minute parts are counted, so a 2:45 session adds 2.75 hours.
                DateAndTime duration = endTime - startTime;

                MartialArts skill = Actor.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);
                skill.mHoursSpentMeditating += (duration.Hour + duration.Minute / 60.0f);
                // Lets the base skill react to a lifetime opportunity this update may have
                // completed, such as master of meditation.
                skill.TestForNewLifetimeOpp();

                return isFinished;
            }

            public override void Cleanup()
            {
                // Cleanup also runs when Run returned early, so each release below is
                // null-guarded. It restores look-ats disabled in Run and destroys the floor jig.
                base.Cleanup();
                DisposeSoundHandles();

                if (Actor != null && Actor.LookAtManager != null)
                {
                    Actor.LookAtManager.EnableLookAts();
                }
                if (mSitOnFloorJig != null)
                {
                    mSitOnFloorJig.Destroy();
                    mSitOnFloorJig = null;
                }
            }

            void MeditateDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                // Once a teleport has begun the tick does nothing, so the teleport animation and
                // PostTeleportCallback finish undisturbed.
                if (mbHasTeleportationStarted)
                {
                    return;
                }

                // Reports each tick's elapsed time to event listeners, plus per-lot events when
                // the sim stands on a lot.
                EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kMeditated, Actor, null, loopData.mDeltaTime));
                Lot lot = Actor.LotCurrent;
                if (lot != null)
                {
                    EventTracker.SendEvent(new StringEvent(EventTypeId.kSimMeditatedAtLot, Actor, lot, lot.AddressLocalizationKey));
                    EventTracker.SendEvent(new TimePassedStringEvent(EventTypeId.kSimMeditatedAtLot, Actor, lot, loopData.mDeltaTime, lot.AddressLocalizationKey));
                }

                float lifeTime = loopData.mLifeTime;
                // Traits and buffs scale only the start delay and the extension interval, not the
                // increment or cap.
                float multiplier = GetTimeMultipler();
                float start = kMeditationDurationToUnlockMeditativeFocus * multiplier;
                // For example, with a multiplier of 1.5 the focus work starts after 90 minutes of
                // loop lifetime.
                if (lifeTime > start)
                {
                    // Meditative focus DoMeditate
                    DoMeditate(lifeTime, multiplier);
                }

                // Removal thresholds are 15, 30, 45... minutes. Only one moodlet is removed per
                // tick, so if a tick jumps past several thresholds the index catches up on later
                // ticks.
                float intervalFrequency = mMoodletRemovalInterval * kFrequencyToRemoveNegativeMentalMoodlets;
                if (lifeTime >= intervalFrequency)
                {
                    ++mMoodletRemovalInterval;

                    var buffMgr = Actor.BuffManager;
                    // Removes one random negative mental moodlet if any exists; when none does,
                    // the interval is still used up.
                    BuffInstance bi = buffMgr.GetRandomBuffOfGivenCategoryAndPolarity(BuffCategory.Mental, BuffPolarity.Negative);
                    if (bi != null)
                    {
                        buffMgr.RemoveElement(bi.BuffGuid);
                    }
                }

                // Checked on every tick, so a destination set after levitation starts is acted on
                // at the next tick.
                DoTeleport();
            }

            /// <summary>
            /// The first call after the start delay adds the focus buff paused and counts it. Later
            /// calls extend its timeout once per interval, and at the cap they start levitation
            /// instead. With a multiplier of 1, the buff appears just after 60 minutes, the
            /// extensions fall at lifetimes of 90, 120, 150 and so on, each adding 60, and the
            /// timeout stops at 240.
            /// </summary>
            void DoMeditate(float lifeTime, float scaling)
            {
                // The instance is cached, so a focus buff the sim already had before meditating is
                // extended rather than replaced.
                if (mMeditativeFocus == null)
                {
                    mMeditativeFocus = Actor.BuffManager.GetElement(BuffNames.MeditativeFocus);
                }

                if (mMeditativeFocus != null)
                {
                    // The cap check and the extension are separate calls, so levitation begins on
                    // the tick after the timeout reaches the cap.
                    if (mMeditativeFocus.mTimeoutCount >= kMaximumMeditativeFocusTimeout)
                    {
                        DoLevitate();
                        return;
                    }

                    float coefficient = (kMeditationIntervalToIncrementMeditativeFocus * scaling);
                    float totalTime = (kMeditationDurationToUnlockMeditativeFocus + (mMeditationInterval * coefficient));
                    if (lifeTime >= totalTime)
                    {
                        ++mMeditationInterval;

                        float x = mMeditativeFocus.mTimeoutCount + kIncrementInMeditativeFocusTimeout;
                        // Clamped so the timeout never exceeds the cap; an extension from 200
                        // gives 240, not 260.
                        mMeditativeFocus.mTimeoutCount = Math.Min(kMaximumMeditativeFocusTimeout, x);
                    }
                }
                else
                {
                    // Added paused so it does not count down during meditation, and Run unpauses
                    // it afterwards. mMeditativeFocus stays null until the next tick looks the
                    // buff up.
                    Actor.BuffManager.AddElementPaused(BuffNames.MeditativeFocus, Origin.FromMeditation);
                    MartialArts skill = Actor.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);
                    ++skill.mMeditativeFocusReceivedCount;
                }
            }

            void DoLevitate()
            {
                // The levitate animation plays once per interaction, while the first-time
                // notification below is gated by a flag on the skill, so it appears once per skill
                // owner.
                if (!mbHasLevitationStarted)
                {
                    mbHasLevitationStarted = true; 
                    AnimateSim("Levitate");

                    MartialArts skill = Actor.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);
                    if (!skill.mbAlreadyNotifedPlayerAbsoluteMeditativeFocus)
                    {
                        skill.mbAlreadyNotifedPlayerAbsoluteMeditativeFocus = true;
                        string str = LocalizeString(Actor.IsFemale, "FirstTeleportMessage", new object[] { Actor });
                        Actor.ShowTNSIfSelectable(str, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                    }
                }
            }

            void DoTeleport()
            {
                // A teleport needs levitation and a stored destination. FadeOut runs between the
                // two animations, and finishing the teleport raises event 111, which
                // PostTeleportCallback handles.
                if (!mbHasTeleportationStarted && mbHasLevitationStarted && mTeleportationDestination != Vector3.Invalid)
                {
                    mbHasTeleportationStarted = true;
                    AnimateSim("Initiate Teleportation");
                    Actor.FadeOut(true, false, kFadeInAndOutTimeForMeditationTeleportation);
                    AnimateSim("Finish Teleportation");
                }
            }

            void PostTeleportCallback(StateMachineClient sender, IEvent evt)
            {
                // The jig and sim move only if the jig can be placed at the destination; otherwise
                // the sim fades back in where it was. Either way the interaction is told to finish
                // and Meditative Focus is removed.
                if (World.TestObjectPlacement(mSitOnFloorJig.ObjectId, TestObjectPlacementBooleans.DisableRoofCheck, mTeleportationDestination))
                {
                    mSitOnFloorJig.SetPosition(mTeleportationDestination);
                    Actor.SetPosition(mTeleportationDestination);
                }
                Actor.FadeIn(false, kFadeInAndOutTimeForMeditationTeleportation);
                Actor.AddExitReason(ExitReason.Finished);

                Actor.BuffManager.RemoveElement(BuffNames.MeditativeFocus);
            }

            void AudioSpecificEventCallback(StateMachineClient sender, IEvent evt)
            {
                // 1001 and 1004 each start a looping sound once, and 1003 stops the meditation
                // loop. 1002 or 1006 and 1005 or 1007 stop and release a handle, so a later start
                // event creates a new one.
                switch (evt.EventId)
                {
                    case 1001u:
                        if (mSoundHandleMeditation == null)
                        {
                            mSoundHandleMeditation = new ObjectSound(Actor.ObjectId, kMeditateSoundNameLooping);
                            mSoundHandleMeditation.StartLoop();
                        }
                        break;
                    case 1003u:
                        mSoundHandleMeditation.Stop();
                        break;
                    case 1004u:
                        if (mSoundHandlePostTeleport == null)
                        {
                            mSoundHandlePostTeleport = new ObjectSound(Actor.ObjectId, kMeditateSoundNameAppearAfterTeleport);
                            mSoundHandlePostTeleport.StartLoop();
                        }
                        break;
                    case 1002u:
                    case 1006u:
                        DisposeMeditationSoundHandle();
                        break;
                    case 1005u:
                    case 1007u:
                        DisposePostTeleportSoundHandle();
                        break;
                }
            }

            float GetTimeMultipler()
            {
                // Factors stack: one factor of 1.5 for any of the three slowing traits (not one
                // per trait), 0.75 for Loner, and each buff's own factor. Absent-minded plus Loner
                // gives 1.125.
                float multiplier = 1f;
                if (Actor.HasTrait(TraitNames.AbsentMinded) || Actor.HasTrait(TraitNames.Excitable) || Actor.HasTrait(TraitNames.Neurotic))
                {
                    multiplier *= kMultiplierToSlowMeditation;
                }

                if (Actor.HasTrait(TraitNames.Loner))
                {
                    multiplier *= kMultiplierToSpeedUpMeditation;
                }

                if (Actor.BuffManager.HasElement(BuffNames.Zen))
                {
                    multiplier *= BuffZen.MultiplierToSpeedUpMeditation;
                }

                if (Actor.BuffManager.HasElement(BuffNames.NeuronicSynergy))
                {
                    multiplier *= BuffNeuronicSynergy.MultiplierToSpeedUpMeditation;
                }

                return multiplier;
            }

            void DisposeSoundHandles()
            {
                // Called from Cleanup so looping sounds end even if the stopping animation events
                // never arrive.
                DisposeMeditationSoundHandle();
                DisposePostTeleportSoundHandle();
            }

            void DisposeMeditationSoundHandle()
            {
                if (mSoundHandleMeditation != null)
                {
                    mSoundHandleMeditation.Stop();
                    mSoundHandleMeditation.Dispose();
                    mSoundHandleMeditation = null;
                }
            }

            void DisposePostTeleportSoundHandle()
            {
                if (mSoundHandlePostTeleport != null)
                {
                    mSoundHandlePostTeleport.Stop();
                    mSoundHandlePostTeleport.Dispose();
                    mSoundHandlePostTeleport = null;
                }
            }

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            sealed class Definition : SoloSimInteractionDefinition<Meditate>
            {
                /// <summary>
                /// Offered only once some level has unlocked meditation; sims without the skill
                /// fail the test.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback))
                    {
                        var skill = actor.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);
                        if (skill != null)
                        {
                            return skill.mbCanMeditate;
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Immediate terrain interaction that passes the clicked point to the running Meditate. The
        /// teleport itself happens on that interaction's next loop tick, not here.
        /// </summary>
        internal sealed class TeleportDuringMeditation : InteractionGameObjectHit<Sim, Terrain>, IImmediateInteraction
        {
            protected override bool Run()
            {
                var self = this.Actor.InteractionQueue.RunningInteraction as Meditate;
                Vector3 destination = this.Hit.mPoint;
                // Returns false for an Invalid or Zero point, which leaves meditation unchanged.
                return self.EnableTeleportation(destination);
            }

            [DoesntRequireTuning]
            sealed class Definition : ImmediateInteractionDefinition<Sim, Terrain, TeleportDuringMeditation>
            {
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Passes only when the sim's running interaction is a levitating Meditate, the
                    // terrain allows a teleport there, and the meditation jig can be placed at the
                    // point. PostTeleportCallback repeats that same placement test.
                    InteractionTestResult test = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (test != InteractionTestResult.Pass)
                    {
                        return test;
                    }

                    var actor = parameters.Actor as Sim;
                    var self = actor.InteractionQueue.RunningInteraction as Meditate;
                    if (self == null || self.IsActorLevitating == false)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }

                    InteractionTestResult result = Sims3.Gameplay.Core.Terrain.CanSimTeleport(parameters.Hit, actor);
                    // Any result other than GenericFail is accepted at this step, but the method
                    // still returns only Pass or Def_TestFailed.
                    if (result != InteractionTestResult.GenericFail)
                    {
                        Vector3 destination = parameters.Hit.mPoint;
                        SocialJigOnePerson jig = self.MeditationJig;
                        if (World.TestObjectPlacement(jig.ObjectId, TestObjectPlacementBooleans.DisableRoofCheck, destination))
                        {
                            return InteractionTestResult.Pass;
                        }
                    }
                    return InteractionTestResult.Def_TestFailed;
                }
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Player-directed only, and only for sims that have the skill.
                    return ((isAutonomous == false) && actor.SkillManager.HasElement(SkillNames.MartialArts));
                }
                protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "TeleportWhileMeditating", new object[0]);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Terrain teleport for masters of meditation that costs Meditative Focus time on each use.
        /// </summary>
        internal sealed class TeleportMasterOfMeditation : Terrain.TeleportMeHere
        {
            static ResourceKey meditationIcon = new ResourceKey(0x0000000000000E95UL,  0x319E4F1D, 0x00000000);

            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey key = new ThumbnailKey(meditationIcon, ThumbnailSize.Medium);
                return key;
            }

            protected override void PostTeleport()
            {
                // For example, a timeout of 100 drops to 70. If the timeout has fallen to the cost
                // or below by the time the teleport completes, it clamps to 0 and the buff is
                // removed.
                base.PostTeleport();

                // Meditative Focus - Reduce time out, go down to it's origin (pre-meditation activity) if it goes below 0
                BuffInstance buff = Actor.BuffManager.GetElement(BuffNames.MeditativeFocus);
                if (buff != null)
                {
                    float effectiveTimeout = Math.Max(0, (buff.mTimeoutCount - kMeditativeFocusTimeOutReductionForMasterOfMeditationTeleport));
                    if (effectiveTimeout == 0)
                    {
                        Actor.BuffManager.RemoveElement(BuffNames.MeditativeFocus);
                    }
                    else
                    {
                        buff.mTimeoutCount = effectiveTimeout;
                    }
                }
            }
           
            public static readonly InteractionDefinition Singleton = new TeleportMasterOfMeditationDefinition();

            private sealed class TeleportMasterOfMeditationDefinition : Terrain.TeleportMeHere.BaseDefinition<TeleportMasterOfMeditation>
            {
                protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "MasterOfMeditationTeleport", new object[0]);
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to masters of meditation whose focus timeout is above the cost,
                    // so a teleport cannot start with less focus than it uses up; the terrain
                    // check decides the rest.
                    InteractionTestResult test = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (test != InteractionTestResult.Pass)
                    {
                        return test;
                    }

                    var actor = parameters.Actor as Sim;
                    MartialArts skill = actor.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);
                    if (skill != null && skill.IsMasterOfMeditation)
                    {
                        // Meditative Focus - reduce time out by an amount, or make the effect go away
                        var buff = actor.BuffManager.GetElement(BuffNames.MeditativeFocus);
                        if (buff != null && buff.mTimeoutCount > kMeditativeFocusTimeOutReductionForMasterOfMeditationTeleport)
                        {
                            return Sims3.Gameplay.Core.Terrain.CanSimTeleport(parameters.Hit, actor);
                        }
                    }
                    return InteractionTestResult.Def_TestFailed;
                }
            }
        }
        #endregion

        #region Spar
        /// <summary>
        /// Round and match states for the spar loop. Block and Hit states also record which
        /// participant is currently animated as x.
        /// </summary>
        enum SparState
        {
            None,
            StartRound,
            BlockX,
            BlockY,
            HitX,
            HitY,
            ActorWinsMatch,
            TargetWinsMatch,
            ActorCancelledMatch,
            TargetCancelledMatch,
        }

        internal enum SparMatchType
        {
            None,
            Regular, 
            Tournament,
        }

        /// <summary>
        /// Two-sim social interaction played as a best-of-kRoundsInSpar match. Run sets up
        /// uniforms, the state machine, effects and skill gain. SparLoopDelegate then alternates
        /// block animations until each round's random deadline, when FinishRound plays the hit for
        /// the winner chosen at round setup. PostMatchCeremony then records statistics, notifies
        /// the player and lets watchers react.
        /// </summary>
        internal sealed class Spar : SocialInteraction
        {
            int mCurrentRound;
            int mRoundsActorWon;
            /// <summary>
            /// Chosen at round start by GetWinnerForRound, before any block animation; FinishRound
            /// only animates the result.
            /// </summary>
            bool mbActorWinsRound = true;

            /// <summary>
            /// Tournament matches also update tournament counters and the winner's rank in
            /// UpdateStatistics.
            /// </summary>
            internal SparMatchType mSparMatchType = SparMatchType.Regular;
            /// <summary>
            /// Filled by WatchSparMatch through SetWatchingSim and used after the match to tell
            /// those watchers the winner.
            /// </summary>
            List<SimDescription> mSimsWatchingThisMatch = new List<SimDescription>();
            MartialArts mActorsMartialArtsSkill;
            MartialArts mTargetsMartialArtsSkill;
            
            SparEffectsHelper mActorsSparEffects;
            SparEffectsHelper mTargetsSparEffects;
            SparState mCurrentSparState;

            /// <summary>
            /// Absolute loop lifetime at which the current round ends, compared with mLifeTime each
            /// tick.
            /// </summary>
            float mTimeToPlayWinAnimationForCurrentRound;

            protected override bool Run()
            {
                if(!this.SafeToSync())
                {
                    return false;
                }

                Lot lot = this.Actor.LotCurrent;
                ObjectGuid guid = this.Target.ObjectId;
                Household house = this.Target.Household;
                // The target's household is marked as greeted on the actor's home lot before the
                // social begins.
                if (house != null && lot == this.Actor.LotHome && !house.IsGreetedOnLot(lot, guid))
                {
                    house.AddGreetedLotToHousehold(lot, guid);
                }

                // The spar jig is created out of world and assigned to SocialJig before
                // BeginSocialInteraction joins the two sims.
                SocialJig = GlobalFunctions.CreateObjectOutOfWorld(kSparJig) as SocialJigTwoPerson;
                if (!BeginSocialInteraction(new SocialInteractionB.Definition(null, Localization.LocalizeString(MartialArts.kSparInteractionName, new object[0]), false), true, false))
                {
                    return false;
                }

                // Later steps dereference both skills, so both participants are expected to have
                // the skill.
                mActorsMartialArtsSkill = Actor.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);
                mTargetsMartialArtsSkill = Target.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);

                StandardEntry();
                mActorsMartialArtsSkill.ChangeIntoKarateGi();
                mTargetsMartialArtsSkill.ChangeIntoKarateGi();
                Actor.LookAtManager.DisableLookAts();
                Target.LookAtManager.DisableLookAts();
                EnterStateMachine("spar", "Enter", "x", "y");
                // These animation parameters say whether each side may play super animations, and
                // they are set again whenever x and y swap.
                SetParameter("CanXplaySuperAnimations", mActorsMartialArtsSkill.mbCanPlaySuperAnimations);
                SetParameter("CanYplaySuperAnimations", mTargetsMartialArtsSkill.mbCanPlaySuperAnimations);
                // Effect handlers are registered before the Bow animation so mastery events are
                // not missed.
                this.RegisterAnimationToScriptEventCallbacks();
                EnableWatchInteraction();

                AnimateJoinSims("Bow");
                StartDisciplinedFunCommodity(this);
                BeginCommodityUpdates();
                // Each sim's gain rate depends on the other sim's level and grand master status.
                StartSkillGain();

                mCurrentSparState = SparState.StartRound;
                bool isfinished = DoLoop(ExitReason.Default, SparLoopDelegate, mCurrentStateMachine);
                // Stopped right after the loop; Cleanup stops gain again in case Run returned
                // early.
                StopSkillGain();

                this.DisposeVisualEffects();
                AnimateSim("Exit");

                // Runs after the exit animation and relies on mCurrentSparState holding a win or,
                // after the cancellation check, a cancel state.
                PostMatchCeremony();

                FinishLinkedInteraction(true);
                EndCommodityUpdates(isfinished);
                MartialArts.EndDisciplinedFunCommodity(this);
                DisableWatchInteraction();
                StandardExit();
                WaitForSyncComplete();
                return isfinished;
            }

            public override void Cleanup()
            {
                base.Cleanup();
                StopSkillGain();
                DisableWatchInteraction();
                DisposeVisualEffects();
                EnableLookAts();
            }

            void SparLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                // Each tick sets up a new round if needed, then either ends the round when its
                // deadline has passed or keeps blocking. Once a match winner is known, the actor
                // is told to finish.
                if (mCurrentSparState == SparState.StartRound)
                {
                    SetupRoundAttributes(loopData);
                }

                if (loopData.mLifeTime >= mTimeToPlayWinAnimationForCurrentRound)
                {
                    FinishRound();
                }
                else
                {
                    ContinueBlocking();
                }

                if (mCurrentSparState == SparState.ActorWinsMatch || mCurrentSparState == SparState.TargetWinsMatch)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            void SetupRoundAttributes(InteractionInstance.LoopData loopData)
            {
                // Counts rounds started, so target wins are always mCurrentRound minus
                // mRoundsActorWon.
                ++mCurrentRound;

                AnimateSim("Assume Stance");
                int delta = Math.Abs(mActorsMartialArtsSkill.SkillLevel - mTargetsMartialArtsSkill.SkillLevel);
                // With slope -2.7 and a skill difference of 4, the base time is 30 - 10.8 = 19.2,
                // and the jitter then picks a value in [17.7, 20.7] in loop lifetime units.
                float timeToTakeWin = sSlopeOfLineRepresentingTimeVsDeltaSkillLevel * delta + kMaximumTimeForSingleSparRound;
                float jitter = RandomUtil.GetFloat(Math.Max(0, (timeToTakeWin - kSparRoundTimeJitter)), (timeToTakeWin + kSparRoundTimeJitter));
                mTimeToPlayWinAnimationForCurrentRound = loopData.mLifeTime + jitter;

                this.mbActorWinsRound = (GetWinnerForRound(Actor, Target, mActorsMartialArtsSkill, mTargetsMartialArtsSkill) == Actor);
            }

            /// <summary>
            /// The round winner is set as x for the hit animation. Every round, whoever won, adds
            /// liking and moves the short-term context toward the tuned target.
            /// </summary>
            void FinishRound()
            {
                int numberOfWins;
                if (mbActorWinsRound)
                {
                    mCurrentSparState = SparState.HitX;
                    mRoundsActorWon++;
                    SwapParticipantsMakeInstanceActorX();
                    AnimateSim("Hit");

                    numberOfWins = mRoundsActorWon;
                    UpdateWiningSparState(SparState.ActorWinsMatch, numberOfWins);
                }
                else
                {
                    mCurrentSparState = SparState.HitY;
                    SwapParticpantsMakeInstanceActorY();
                    AnimateSim("Hit");

                    numberOfWins = (mCurrentRound - mRoundsActorWon);
                    UpdateWiningSparState(SparState.TargetWinsMatch, numberOfWins);
                }

                Relationship relationship = Relationship.Get(Actor, Target, true);
                if (relationship != null)
                {
                    relationship.LTR.UpdateLiking(MartialArts.kLtrIncreasePerSparRound);
                    relationship.UpdateSTCFromOutsideConversation(Actor, Target, MartialArts.kStcAtTheEndOfSparRound, MartialArts.kStcValueAtTheEndOfSparRound);
                }
            }

            void UpdateWiningSparState(SparState winState, int numberOfWins)
            {
                // With 3 rounds, 2 wins ends the match; otherwise the state returns to StartRound
                // and the next tick sets up a new round. Effects are torn down as soon as a winner
                // is known.
                if (numberOfWins >= (MartialArts.kRoundsInSpar + 1) / 2)
                {
                    mCurrentSparState = winState;
					this.DisposeVisualEffects();
                }
                else
                {
                    mCurrentSparState = SparState.StartRound;
                }
            }

            void ContinueBlocking()
            {
                // The first call in a round enters the block animation with the actor as x; after
                // that a coin flip on each tick may swap who is x, without replaying the
                // animation.
                if (mCurrentSparState != SparState.BlockX && mCurrentSparState != SparState.BlockY)
                {
                    mCurrentSparState = SparState.BlockX;
                    AnimateSim("Block");
                }

                bool swap = RandomUtil.CoinFlip();
                if (swap)
                {
                    switch (mCurrentSparState)
                    {
                        case SparState.BlockX:
                            mCurrentSparState = SparState.BlockY;
                            SwapParticpantsMakeInstanceActorY();
                            break;
                        case SparState.BlockY:
                            mCurrentSparState = SparState.BlockX;
                            SwapParticipantsMakeInstanceActorX();
                            break;
                    }
                }
            }

            void RegisterAnimationToScriptEventCallbacks()
            {
                // Mastery effects start on one-shot animation events, 201 for the actor and 203
                // for the target, so each fires once per match.
                if (mActorsMartialArtsSkill.mbCanStartMasteryEffects)
                {
                    mActorsSparEffects = new SparEffectsHelper(Actor);
                    AddOneShotScriptEventHandler(201, mActorsSparEffects.StartJawesomeEffects);
                }

                if (mTargetsMartialArtsSkill.mbCanStartMasteryEffects)
                {
                    mTargetsSparEffects = new SparEffectsHelper(Target);
                    AddOneShotScriptEventHandler(203, mTargetsSparEffects.StartJawesomeEffects);
                }
            }

            void DisposeVisualEffects()
            {
                // Removes every handler on the state machine, including sound and effect handlers,
                // then stops the effects. It can run more than once because the helpers null out
                // what they stopped.
                if (mCurrentStateMachine != null)
                {
                    mCurrentStateMachine.RemoveAllEventHandlers();
                }

                if (mActorsSparEffects != null)
                {
                    mActorsSparEffects.DisposeEffects();
                }

                if (mTargetsSparEffects != null)
                {
                    mTargetsSparEffects.DisposeEffects();
                }
            }

            void SwapParticipantsMakeInstanceActorX()
            {
                // State machine roles follow whoever is x, and the super animation flags are moved
                // along with the actors.
                SetActor("x", Actor);
                SetActor("y", Target);
                SetParameter("CanXplaySuperAnimations", mActorsMartialArtsSkill.mbCanPlaySuperAnimations);
                SetParameter("CanYplaySuperAnimations", mTargetsMartialArtsSkill.mbCanPlaySuperAnimations);
            }

            void SwapParticpantsMakeInstanceActorY()
            {
                SetActor("x", Target);
                SetActor("y", Actor);
                SetParameter("CanXplaySuperAnimations", mTargetsMartialArtsSkill.mbCanPlaySuperAnimations);
                SetParameter("CanYplaySuperAnimations", mActorsMartialArtsSkill.mbCanPlaySuperAnimations);
            }

            void StartSkillGain()
            {
                StartSkillGainForSim(Actor.SkillManager, mTargetsMartialArtsSkill.SkillLevel, mTargetsMartialArtsSkill.IsGrandMaster);
                StartSkillGainForSim(Target.SkillManager, mActorsMartialArtsSkill.SkillLevel, mActorsMartialArtsSkill.IsGrandMaster);
            }

            void StartSkillGainForSim(SkillManager skillManager, int opponentSkillLevel, bool bIsOpponentGrandMaster)
            {
                // Rate = slope * (opponentLevel - 1) + 1.5. Against a level 10 opponent with a
                // maximum of 10 that is 0.611 * 9 + 1.5 = 7, or 10 if that opponent is a grand
                // master. Athletic gains a flat rate without a meter.
                if (skillManager != null)
                {
                    float toGain = (sSlopeOfLineRepresentingOpponentSkillLevelVsSkillGainRate * (opponentSkillLevel - 1) + kMinimumMartialArtsSkillGainRateWhileSparring);
                    if (bIsOpponentGrandMaster)
                    {
                        toGain += kGrandMasterSkillGainModifier;
                    }

                    skillManager.StartSkillGain(SkillNames.MartialArts, toGain);
                    skillManager.StartGainWithoutSkillMeter(SkillNames.Athletic, kAthleticSkillGainRateWhileSparring, true);
                }
            }

            void StopSkillGain()
            {
                // Null-guarded because Cleanup can call this after only part of the setup ran.
                if (Actor != null && Actor.SkillManager != null)
                {
                    Actor.SkillManager.StopSkillGain(SkillNames.Athletic);
                    Actor.SkillManager.StopSkillGain(SkillNames.MartialArts);
                }

                if (Target != null && Target.SkillManager != null)
                {
                    Target.SkillManager.StopSkillGain(SkillNames.Athletic);
                    Target.SkillManager.StopSkillGain(SkillNames.MartialArts);
                }
            }

            void PostMatchCeremony()
            {
                // A cancellation overrides the loop's final state, and the side that did not
                // cancel is declared winner. Scores come from the rounds actually played, so a
                // cancelled match can report 0-1 for its winner.
                int wins = 0;
                int losses = 0;
                Sim winner = null; 
                Sim loser = null;
                MartialArts lossersMartialArts = null;
                MartialArts winnersMartialArts = null;

                // The actor is checked first, so if both cancelled, the actor is treated as the
                // one who cancelled.
                CheckIfSomeoneBailedOutOfTheMatch();
                switch (mCurrentSparState)
                {
                    case SparState.ActorWinsMatch:
                    case SparState.TargetCancelledMatch:
                        winner = Actor;
                        loser = Target;
                        wins = mRoundsActorWon;
                        losses = (mCurrentRound - mRoundsActorWon);
                        winnersMartialArts = mActorsMartialArtsSkill;
                        lossersMartialArts = mTargetsMartialArtsSkill;
                        break;
                    case SparState.TargetWinsMatch:
                    case SparState.ActorCancelledMatch:
                        winner = Target;
                        loser = Actor;
                        wins = (mCurrentRound - mRoundsActorWon);
                        losses = mRoundsActorWon;
                        winnersMartialArts = mTargetsMartialArtsSkill;
                        lossersMartialArts = mActorsMartialArtsSkill;
                        break;
                }

                // One event per participant, each with its own win flag and whether the match was
                // a ranked tournament match.
                EventTracker.SendEvent(new SparEvent(winner, loser, true, (mSparMatchType == SparMatchType.Tournament)));
                EventTracker.SendEvent(new SparEvent(loser, winner, false, (mSparMatchType == SparMatchType.Tournament)));
                // Statistics, notification and audience reactions need both a winner and a loser.
                if (winner != null && loser != null)
                {
                    UpdateStatistics(lossersMartialArts, winnersMartialArts);
                    NotifyMatchResult(winner, loser, wins, losses);
                    LetAudienceReact(winner.SimDescription);
                }
            }

            void CheckIfSomeoneBailedOutOfTheMatch()
            {
                if (Actor.HasExitReason(ExitReason.UserCanceled))
                {
                    mCurrentSparState = SparState.ActorCancelledMatch;
                }
                else if (Target.HasExitReason(ExitReason.UserCanceled))
                {
                    mCurrentSparState = SparState.TargetCancelledMatch;
                }
            }

            void UpdateStatistics(MartialArts losersMartialArts, MartialArts winnersMartialArts)
            {
                // Both participants count a participation and a lifetime opportunity check. Only a
                // tournament win triggers the rank recount and a new challenger search.
                ++losersMartialArts.mSparringMatchParticipationCount;
                ++winnersMartialArts.mSparringMatchParticipationCount;
                ++winnersMartialArts.mSparringMatchWins;

                switch (mSparMatchType)
                {
                    case SparMatchType.Tournament:
                        ++winnersMartialArts.mSparringTournamentMatchWins;
                        ++losersMartialArts.mSparringTournamentMatchLosses;
                        winnersMartialArts.OnSparTournamentMatchWin();
                        break;
                }

                losersMartialArts.TestForNewLifetimeOpp();
                winnersMartialArts.TestForNewLifetimeOpp();
            }

            void NotifyMatchResult(Sim winner, Sim loser, int wins, int losses)
            {
                string str = String.Empty;
                string sound = String.Empty;
                // Sound choice uses IsActiveSim, while the notification owner below uses
                // IsSelectable.
                bool isLoserSelectable = loser.IsActiveSim;
                bool isWinnerSelectable = winner.IsActiveSim;
                bool isMatchCancelled = (mCurrentSparState == SparState.ActorCancelledMatch || mCurrentSparState == SparState.TargetCancelledMatch);
                
                Sim notificationOwner = null;
                // The winner's side takes precedence; with neither participant selectable, no
                // notification or sound is shown.
                if (winner.IsSelectable)
                {
                    notificationOwner = winner;
                }
                else if (loser.IsSelectable)
                {
                    notificationOwner = loser;
                }

                switch (mSparMatchType)
                {
                    case MartialArts.SparMatchType.Regular:
                        if (isMatchCancelled)
                        {
                            str = LocalizeString(winner.IsFemale, "RegularSparScore_MatchCancelled", new object[] { winner, loser, wins, losses });
                        }
                        else
                        {
                            str = LocalizeString(winner.IsFemale, "RegularSparScore", new object[] { winner, loser, wins, losses });
                        }
                        
                        if (isWinnerSelectable)
                        {
                            sound = kSparStringRegularMatchWin;
                        }
                        else if (isLoserSelectable)
                        {
                            sound = kSparStringRegularMatchLoss;
                        }
                        break;
                    case SparMatchType.Tournament:
                        // The tournament win event is sent even when the match ended by
                        // cancellation.
                        EventTracker.SendEvent(EventTypeId.kSimWonSparTournamentMatch, winner);
                        if (isMatchCancelled)
                        {
                            str = LocalizeString(winner.IsFemale, "TournamentSparScore_MatchCancelled", new object[] { winner, loser, wins, losses });
                        }
                        else
                        {
                            str = LocalizeString(winner.IsFemale, "TournamentSparScore", new object[] { winner, loser, wins, losses });
                        }
                        
                        if (isWinnerSelectable)
                        {
                            sound = kSparStringTournamentMatchWin;
                        }
                        else if (isLoserSelectable)
                        {
                            sound = kSparStringTournamentMatchLoss;
                        }
                        break;
                }

                if (notificationOwner != null)
                {
                    if (!String.IsNullOrEmpty(sound))
                    {
                        Sims3.SimIFace.Audio.StartObjectSound(notificationOwner.ObjectId, sound, false);
                    }

                    StyledNotification.Format notification = new StyledNotification.Format(str, StyledNotification.NotificationStyle.kGameMessagePositive);
                    StyledNotification.Show(notification);
                }
            }

            void LetAudienceReact(SimDescription winner)
            {
                Sim sim;
                WatchSparMatch watch;
                // Only watchers still running WatchSparMatch are told the winner; watchers that
                // left or are no longer instantiated are skipped.
                foreach (SimDescription clientSim in mSimsWatchingThisMatch)
                {
                    sim = clientSim.CreatedSim;
                    if (sim != null)
                    {
                        watch = sim.InteractionQueue.RunningInteraction as WatchSparMatch;
                        if (watch != null)
                        {
                            watch.SetWinner(winner);
                        }
                    }
                }
            }

            void EnableWatchInteraction()
            {
                // Both participants get a watch interaction so other sims can pick either of them;
                // the definition stores both ids so a participant cannot watch its own match.
                SimDescription[] participants = new SimDescription[] { Actor.SimDescription, Target.SimDescription };
                Actor.AddInteraction(new WatchSparMatch.WatchSparMatchDefinition(participants));
                Target.AddInteraction(new WatchSparMatch.WatchSparMatchDefinition(participants));
            }

            void DisableWatchInteraction()
            {
                if (Actor != null)
                {
                    Actor.RemoveInteractionByType(WatchSparMatch.Singleton);
                }

                if (Target != null)
                {
                    Target.RemoveInteractionByType(WatchSparMatch.Singleton);
                }
            }

            void EnableLookAts()
            {
                if ((Actor != null) && (Actor.LookAtManager != null))
                {
                    Actor.LookAtManager.EnableLookAts();
                }

                if ((Target != null) && (Target.LookAtManager != null))
                {
                    Target.LookAtManager.EnableLookAts();
                }
            }

            public void SetWatchingSim(SimDescription actor)
            {
                // Ignores null and already listed watchers, so a sim reacts once per match.
                if ((actor != null) && (mSimsWatchingThisMatch != null) && (!mSimsWatchingThisMatch.Contains(actor)))
                {
                    mSimsWatchingThisMatch.Add(actor);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : SocialInteractionDefinition<Spar>
            {
                /// <summary>
                /// The spar test itself places no restriction on the two sims.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            [Persistable]
            class SparEffectsHelper
            {
                Sim mActor;
                VisualEffect mSparEffectsTorso;
                VisualEffect[] mSparEffectsArm = new VisualEffect[4];
                VisualEffect[] mSparEffectsLeg = new VisualEffect[4];

                static Slot[] kArmJoints = new Slot[] { Sim.FXJoints.LeftUpperArm, Sim.FXJoints.LeftForearm, Sim.FXJoints.RightUpperArm, Sim.FXJoints.RightForearm };
                static Slot[] kLegJoints = new Slot[] { Sim.FXJoints.LeftThighFront, Sim.FXJoints.LeftCalfFront, Sim.FXJoints.RightThighFront, Sim.FXJoints.RightCalfFront };
                const string kArm = "ep1MotionArm";
                const string kLeg = "ep1MotionLeg";
                const string kTorso = "ep1MotionTorso";

                public SparEffectsHelper()
                {
                }

                internal SparEffectsHelper(Sim actor)
                {
                    mActor = actor;
                }

                internal void StartJawesomeEffects(StateMachineClient sender, IEvent evt)
                {
                    float[] rgb = GetRgbForMasteryEffects(mActor);

                    // Fills up to the shorter of the joint list and the effect array.
                    for (int i = 0; (i < kArmJoints.Length) && (i < this.mSparEffectsArm.Length); ++i)
                    {
                        VisualEffect effect = VisualEffect.Create(kArm);
                        effect.ParentTo(mActor, kArmJoints[i]);
                        effect.SetEffectColorScale(rgb[0], rgb[1], rgb[2]);
                        effect.Start();
                        this.mSparEffectsArm[i] = effect;
                    }

                    for (int i = 0; (i < kLegJoints.Length) && (i < this.mSparEffectsLeg.Length); ++i)
                    {
                        VisualEffect effect = VisualEffect.Create(kLeg);
                        effect.ParentTo(mActor, kLegJoints[i]);
                        effect.SetEffectColorScale(rgb[0], rgb[1], rgb[2]);
                        effect.Start();
                        this.mSparEffectsLeg[i] = effect;
                    }

                    mSparEffectsTorso = VisualEffect.Create(kTorso);
                    mSparEffectsTorso.ParentTo(mActor, Sim.FXJoints.Spine1);
                    mSparEffectsTorso.SetEffectColorScale(rgb[0], rgb[1], rgb[2]);
                    mSparEffectsTorso.Start();
                }

                internal void DisposeEffects()
                {
                    // Each effect is stopped with a hard transition, disposed and cleared, and
                    // then the arrays themselves are nulled.
                    if (mSparEffectsArm != null)
                    {
                        for (int i = 0; i < mSparEffectsArm.Length; ++i)
                        {
                            if (mSparEffectsArm[i] != null)
                            {
                                mSparEffectsArm[i].Stop(VisualEffect.TransitionType.HardTransition);
                                mSparEffectsArm[i].Dispose();
                                mSparEffectsArm[i] = null;
                            }
                        }
                        this.mSparEffectsArm = null;
                    }

                    if (mSparEffectsLeg != null)
                    {
                        for (int i = 0; i < mSparEffectsLeg.Length; ++i)
                        {
                            if (mSparEffectsLeg[i] != null)
                            {
                                mSparEffectsLeg[i].Stop(VisualEffect.TransitionType.HardTransition);
                                mSparEffectsLeg[i].Dispose();
                                mSparEffectsLeg[i] = null;
                            }
                        }
                        this.mSparEffectsLeg = null;
                    }

                    if (this.mSparEffectsTorso != null)
                    {
                        this.mSparEffectsTorso.Stop();
                        this.mSparEffectsTorso.Dispose();
                        this.mSparEffectsTorso = null;
                    }
                }
            }
        }
        #endregion

        #region Watch Sparing
        public const string kWatchMartialArtistStateMachine = "watch_martial_artist";

        public enum WatchReactions
        {
            None,
            Boo,
            Clap,
            Cheer,
            Laugh,
        }

        /// <summary>
        /// A bystander routes near a sparring sim and watches until told the winner or until
        /// kWatchSparTimeOut. The reaction depends on the watcher's relationships with the two
        /// participants.
        /// </summary>
        internal sealed class WatchSparMatch : Interaction<Sim, Sim>
        {
            private WatchReactions mWatchSparMatchReaction = WatchReactions.Clap;
            private SimDescription mWinner;
            private SimDescription mFavouriteSim;

            internal void SetWinner(SimDescription winner)
            {
                if (winner != null)
                {
                    mWinner = winner;
                }
            }

            protected override bool Run()
            {
                // The definition carries the two participants; the watcher registers with
                // whichever of them is running the Spar and fails when neither is.
                var definition = InteractionDefinition as WatchSparMatchDefinition;
                SimDescription sdSparOne = definition.mSparringSims[0];
                SimDescription sdSparTwo = definition.mSparringSims[1];

                if ((sdSparOne.CreatedSim == null) || (sdSparTwo.CreatedSim == null))
                {
                    return false;
                }

                Spar spar = sdSparOne.CreatedSim.InteractionQueue.RunningInteraction as Spar;
                if (spar == null)
                {
                    spar = sdSparTwo.CreatedSim.InteractionQueue.RunningInteraction as Spar;
                }

                if (spar == null)
                {
                    return false;
                }

                spar.SetWatchingSim(this.Actor.SimDescription);
                Relationship relationshipOne = Relationship.Get(Actor.SimDescription, sdSparOne, false);
                Relationship relationshipTwo = Relationship.Get(Actor.SimDescription, sdSparTwo, false);
                // With one relationship, that sim becomes favourite if liking is above the fan
                // threshold. With both, the more liked sim is favourite if above it, otherwise the
                // other if its liking is above it. Equal liking favours the second participant.
                if ((relationshipOne != null) && (relationshipTwo == null))
                {
                    if (relationshipOne.LTR.Liking > MartialArts.kLtrLikingToBeASparMatchFan)
                    {
                        mFavouriteSim = sdSparOne;
                    }
                }
                else if ((relationshipOne == null) && (relationshipTwo != null))
                {
                    if (relationshipTwo.LTR.Liking > MartialArts.kLtrLikingToBeASparMatchFan)
                    {
                        mFavouriteSim = sdSparTwo;
                    }
                }
                else if ((relationshipOne != null) && (relationshipTwo != null))
                {
                    SimDescription biased = ((relationshipOne.LTR.Liking > relationshipTwo.LTR.Liking) ? sdSparOne : sdSparTwo);
                    if ((biased == sdSparOne) && (relationshipOne.LTR.Liking > MartialArts.kLtrLikingToBeASparMatchFan))
                    {
                        mFavouriteSim = sdSparOne;
                    }
                    else if (relationshipTwo.LTR.Liking > MartialArts.kLtrLikingToBeASparMatchFan)
                    {
                        mFavouriteSim = sdSparTwo;
                    }
                }

                // Routing goes to within the tuned radius of the target sim; a failed route ends
                // the watch.
                if (!Actor.RouteToPointRadius(this.Target.Position, MartialArts.kMaximumRadiusToWatchSparringMatch))
                {
                    return false;
                }

                // If the winner arrived while the watcher was routing, the watch ends before any
                // animation plays.
                if (mWinner != null)
                {
                    // just broke the spar
                    return false;
                }

                StandardEntry();
                EnterStateMachine("watch_martial_artist", "Enter", "x");
                BeginCommodityUpdates();
                AnimateSim("Watch");

                bool isfinished = DoLoop(ExitReason.Default, WatchDelegate, mCurrentStateMachine);

                AnimateSim("Exit");
                EndCommodityUpdates(isfinished);
                StandardExit();
                return isfinished;
            }

            private void WatchDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                // Cheer if the favourite won. Boo if the watcher had a different favourite or
                // dislikes the winner at or below the boo threshold. Otherwise the default Clap
                // plays.
                if (mWinner != null)
                {
                    if (mWinner == mFavouriteSim)
                    {
                        mWatchSparMatchReaction = WatchReactions.Cheer;
                    }
                    else
                    {
                        Relationship relationship = Relationship.Get(Actor.SimDescription, mWinner, false);
                        bool isHateWinner = ((relationship != null) && (relationship.LTR != null) && (relationship.LTR.Liking <= MartialArts.kLtrLikingToBooASparMatchParticipant));
                        if (isHateWinner || (mFavouriteSim != null))
                        {
                            mWatchSparMatchReaction = WatchReactions.Boo;
                        }
                    }

                    switch (mWatchSparMatchReaction)
                    {
                        case WatchReactions.Boo:
                            AnimateSim("Boo");
                            break;
                        case WatchReactions.Cheer:
                            AnimateSim("Cheer");
                            break;
                        default:
                            AnimateSim("Clap");
                            break;
                    }
                    Actor.AddExitReason(ExitReason.Finished);
                }

                // Upper bound on watching, for matches that never report a winner to this sim.
                if (loopData.mLifeTime >= MartialArts.kWatchSparTimeOut)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// DisableWatchInteraction passes this parameterless definition to remove the per-match
            /// definitions by type.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new WatchSparMatchDefinition();

            internal sealed class WatchSparMatchDefinition : InteractionDefinition<Sim, Sim, WatchSparMatch>
            {
                internal SimDescription[] mSparringSims;

                internal WatchSparMatchDefinition()
                {
                }

                /// <summary>
                /// Keeps its own copy of the participant array; Test reads entries 0 and 1.
                /// </summary>
                internal WatchSparMatchDefinition(SimDescription[] sparringSims)
                {
                    mSparringSims = new SimDescription[sparringSims.Length];
                    mSparringSims = sparringSims.Clone() as SimDescription[];
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Participants cannot watch their own match.
                    return ((mSparringSims[0] != a.SimDescription) && (mSparringSims[1] != a.SimDescription));
                }
            }
        }
        #endregion

        #region UniformChange
        /// <summary>
        /// Belt showcase queued after a new uniform is unlocked: it switches into the martial arts
        /// outfit, plays the ideal animation if a jig was placed and reached, otherwise the
        /// fallback, and then notifies the player.
        /// </summary>
        sealed class CheckOutMyAwesomeBelt : Interaction<Sim, Sim>
        {
            SocialJigOnePerson mMartialArtsMoveJig;

            protected override bool Run()
            {
                SocialJigOnePerson jig;
                // doRouteFail is false, so a failed route shows no route-fail reaction and only
                // selects the fallback animation.
                bool somethingCool = CreatePlaceAndRouteToJig(Actor, kCheckOutOutfitJig, out jig, false);
                mMartialArtsMoveJig = jig;

                Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSparOrTrain, OutfitCategories.MartialArts, true);

                if (somethingCool)
                {
                    Actor.PlaySoloAnimation(kIdealCheckOutMyBeltAnimationName, true);
                }
                else
                {
                    Actor.PlaySoloAnimation(kFallbackCheckOutMyBeltAnimationName, true);
                }

                string notificationText = MartialArts.LocalizeString(Actor.IsFemale, "CheckOutMyAwesomeBeltTns", new object[] { Actor });
                Actor.ShowTNSIfSelectable(notificationText, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                return true;
            }

            public override void Cleanup()
            {
                base.Cleanup();
                if (mMartialArtsMoveJig != null)
                {
                    mMartialArtsMoveJig.Destroy();
                    mMartialArtsMoveJig = null;
                }
            }

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            sealed class Definition : SoloSimInteractionDefinition<CheckOutMyAwesomeBelt>
            {
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Requires the skill and excludes visibly pregnant sims.
                    return (base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback) 
                        && actor.SkillManager.HasElement(SkillNames.MartialArts)
                        && (actor.SimDescription.IsVisuallyPregnant == false));
                }
            }
        }
        #endregion

        #region Tournament
        /// <summary>
        /// Runs only in the China world, outside character import, and for owners with no household
        /// or an active household. It picks a candidate through
        /// TournamentManagement.FindSuitableOpponent scored by GetAffinity and stores it. A
        /// candidate from a non-active, non-travel household then has its skill raised toward the
        /// ideal for the owner's rank.
        /// </summary>
        SimDescription FindSparTournamentOpponent(SimDescription presentChallenger)
        {
            if ((GameUtils.GetCurrentWorld() != WorldName.China) || WorldBuilderUtil.CharacterImportOnGameLoad.InProgress)
            {
                return null;
            }

            if ((SkillOwner == null) || ((SkillOwner.Household != null) && (!SkillOwner.Household.IsActive)))
            {
                return null;
            }
            
            SimDescription challenger = TournamentManagement.FindSuitableOpponent(mSkillOwner, Household.sHouseholdList, presentChallenger, GetAffinity);
            if (challenger != null)
            {
                mTournamentChallenger = challenger.SimDescriptionId;

                // Fake Skilllevel
                Household household = challenger.Household;
                // Active and travel households keep their real skill levels.
                if (!household.IsActive && !household.IsTravelHousehold)
                {
                    MartialArts martialArts = challenger.SkillManager.AddElement(SkillNames.MartialArts) as MartialArts;
                    if (martialArts != null)
                    {
                        // Raised only when below the ideal. The new level is the ideal plus
                        // RandomUtil.GetInt(0, variance), clamped between the rank 1 ideal and
                        // MaxSkillLevel. At rank 0 the ideal is 2, but the lower clamp is 4, so
                        // the opponent ends at 4 or more.
                        int idealSkillLevel = kMartialArtsSkillForOpponentPerTournamentRank[this.mTournamentRank];
                        if (martialArts.SkillLevel < idealSkillLevel)
                        {
                            int deltaSkillLevel = idealSkillLevel;
                            deltaSkillLevel += RandomUtil.GetInt(0, kMaximumVarienceInSkillLevelForSparTournametOpponent);
                            deltaSkillLevel = MathUtils.Clamp(deltaSkillLevel, kMartialArtsSkillForOpponentPerTournamentRank[1], martialArts.MaxSkillLevel);
                            martialArts.ForceSkillLevelUp(deltaSkillLevel);
                        }
                    }
                }
            }

            return challenger;
        }


        /// <summary>
        /// Candidate score: +1 for being in another household, plus MaxSkillLevel minus the
        /// distance from the rank's ideal skill (no skill counts as level 0), plus a bonus for
        /// Athletic. Active-household candidates without a tournament-eligible skill score 0. At
        /// rank 1 (ideal 4) with a maximum of 10, an outside level 6 sim with Athletic scores 1 + 8
        /// + 3 = 12.
        /// </summary>
        private int GetAffinity(SimDescription simDescription)
        {
            int affinity = 0;
            // favour off lot sims
            if (mSkillOwner.Household != simDescription.Household)
            {
                ++affinity;
            }

            int desiredSkill = kMartialArtsSkillForOpponentPerTournamentRank[mTournamentRank];
            SkillManager skillManager = simDescription.SkillManager;
            if (skillManager != null)
            {
                MartialArts martialArts = skillManager.GetSkill<MartialArts>(SkillNames.MartialArts);

                // if household is active, we only compete with MA skilled sims.
                if (simDescription.Household.IsActive && ((martialArts == null) || (!martialArts.CanParticipateInTournaments)))
                {
                    return 0;
                }

                if (martialArts != null)
                {
                    int diffSkill = Math.Abs(desiredSkill - martialArts.SkillLevel);
                    affinity += (this.MaxSkillLevel - diffSkill);
                }
                else
                {
                    affinity += (this.MaxSkillLevel - desiredSkill);
                }

                if (skillManager.HasElement(SkillNames.Athletic))
                {
                    affinity += kIncreaseInAffinityForOpponentsWithAthleticSkill;
                }
            }
            return affinity;
        }


        void OnSparTournamentMatchWin()
        {
            int tournamentRankIncrease = 0;
            // Counts how many thresholds the total tournament wins have reached; the loop stops at
            // the first threshold still above the total.
            while (tournamentRankIncrease < kTournamentWinsToImproveSparringRank.Length)
            {
                if (mSparringTournamentMatchWins < kTournamentWinsToImproveSparringRank[tournamentRankIncrease])
                {
                    break;
                }
                tournamentRankIncrease++;
            }

            // Rank only ever rises here, and each rise is announced before the lifetime
            // opportunity check.
            if (mTournamentRank < tournamentRankIncrease)
            {
                ShowTNSWindow(LocalizeString(mSkillOwner.IsFemale, "SparTournamentRankIncreased"
                    , mSkillOwner, tournamentRankIncrease));

                mTournamentRank = tournamentRankIncrease;
                TestForNewLifetimeOpp();
            }

            // Grand masters send this event on every tournament win, not just the first.
            if (IsGrandMaster)
            {
                EventTracker.SendEvent(EventTypeId.kSimIsMartialArtsGrandMaster, mSkillOwner.CreatedSim);
            }

            // Each win starts a new search, passing the current challenger from the getter, which
            // may itself search first.
            FindSparTournamentOpponent(this.TournamentChallenger);
        }
        #endregion

        public override List<ITrackedStat> TrackedStats
        {
            get { return mTrackedStats; }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get { return mLifetimeOpportunities; }
        }

        public override void CreateSkillJournalInfo()
        {
            // The wrappers read this skill's fields live, so journal text stays current without
            // explicit updates.
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new TournamentRank(this));
            mTrackedStats.Add(new SparringTournamentWinsAndLosses(this));
            mTrackedStats.Add(new SparringMatchsWon(this));
            mTrackedStats.Add(new HoursSpentMeditating(this));
            mTrackedStats.Add(new MeditativeFocusReceivedCount(this));
            mTrackedStats.Add(new StrongestBoardBroken(this));
            mTrackedStats.Add(new StudentsTrained(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new GrandMaster(this));
            mLifetimeOpportunities.Add(new MasterOfMeditation(this));
            mLifetimeOpportunities.Add(new SparMaster(this));
            mLifetimeOpportunities.Add(new AdvancedBoardBreaker(this));
        }

        #region AgingPersistable
        /// <summary>
        /// Child stream layout: version 0, count, then key and value pairs in dictionary order. A
        /// null dictionary writes nothing and still reports success.
        /// </summary>
        class MartialArtsPropertyStreamWriter : PropertyStreamWriter
        {
            public bool Export(Dictionary<ulong, bool> simsTrained)
            {
                if (simsTrained == null)
                {
                    return true;
                }

                const int ver = 0;
                mStream.Write(ver);

                int count = simsTrained.Count;
                mStream.Write(count);
                foreach (var kv in simsTrained)
                {
                    mStream.Write(kv.Key);
                    mStream.Write(kv.Value);
                }
                return true;
            }

            public bool Export(Dictionary<int, int> boardTypeToStackSizeMap)
            {
                if (boardTypeToStackSizeMap == null)
                {
                    return true;
                }

                const int ver = 0;
                mStream.Write(ver);

                int count = boardTypeToStackSizeMap.Count;
                mStream.Write(count);
                foreach (var kv in boardTypeToStackSizeMap)
                {
                    mStream.Write(kv.Key);
                    mStream.Write(kv.Value);
                }

                return true;
            }
        }

        /// <summary>
        /// Reads that layout back into a new dictionary. A null stream or a version above 0 leaves
        /// the output null and returns false; a repeated key keeps its last value.
        /// </summary>
        class MartialArtsPropertyStreamReader : PropertyStreamReader
        {
            public bool Import(out Dictionary<ulong, bool> simsTrained)
            {
                simsTrained = null;
                if (mStream == null)
                {
                    return false;
                }

                int ver = mStream.ReadInt32();
                if (ver > 0)
                {
                    return false;
                }

                int count = mStream.ReadInt32();
                simsTrained = new Dictionary<ulong, bool>();
                for (int i = 0; i < count; ++i)
                {
                    ulong id = mStream.ReadUInt64();
                    bool  b = mStream.ReadBoolean();
                    simsTrained[id] = b;
                }
                return true;
            }

            public bool Import(out Dictionary<int, int> boardTypeToStackSizeMap)
            {
                boardTypeToStackSizeMap = null;
                if (mStream == null)
                {
                    return false;
                }

                int ver = mStream.ReadInt32();
                if (ver > 0)
                {
                    return false;
                }

                int count = mStream.ReadInt32();
                boardTypeToStackSizeMap = new Dictionary<int, int>();
                for (int i = 0; i < count; ++i)
                {
                    int boardType = mStream.ReadInt32();
                    int stackSize = mStream.ReadInt32();
                    boardTypeToStackSizeMap[boardType] = stackSize;
                }
                return true;
            }
        }
            
        const uint kHashMartialArtsSkill = 1686701310u;  // don't change
        /// <summary>
        /// Each field is stored under its own hash key, and ImportContent gives a default for any
        /// key that is absent.
        /// </summary>
        const uint kHashSparringMatchWins = 3226911199u;
        const uint kHashHoursSpentMeditating = 3314205252u;
        const uint kHashMeditativeFocusReceivedCount = 386563019u;
        const uint kHashSparringMatchParticipationCount = 2316266698u;
        const uint kHashSimsTrained = 2893326410u;
        const uint kHashBoardsBrokenToBeAdvancedBoardBreaker = 3283842579u;
        const uint kHashStrongestBoardBroken = 1047218399u;
        const uint kHashTournamentRank = 1407655670u;
        const uint kHashSparringTournamentMatchWins = 3556810684u;
        const uint kHashSparringTournamentMatchLosses = 3970790436u;
        const uint kHashSparMasterLifetimeOpportunityIsNew = 2277903937u;
        const uint kHashGrandMasterLifetimeOpportunityIsNew = 1627220185u;
        const uint kHashMasterOfMeditationLifetimeOpportunityIsNew = 2726569446u;
        const uint kHashAdvancedBoardBreakerLifetimeOpportunityIsNew = 2429055553u;
        const uint kHashBoardBreakerStackSizeMap = 1137671927u;
        const uint kHashHasUniformForLevel = 141247492u;

        public override uint GetSkillHash()
        {
            return kHashMartialArtsSkill;
        }

        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            // The benefit flags are not written; ImportContent rebuilds them from the skill level.
            base.ExportContent(writer);

            writer.WriteInt32(kHashSparringMatchWins, mSparringMatchWins);
            writer.WriteFloat(kHashHoursSpentMeditating, mHoursSpentMeditating);
            writer.WriteInt32(kHashMeditativeFocusReceivedCount, mMeditativeFocusReceivedCount);
            writer.WriteInt32(kHashSparringMatchParticipationCount, mSparringMatchParticipationCount);
            writer.WriteInt32(kHashBoardsBrokenToBeAdvancedBoardBreaker, mBoardsBrokenToBeAdvancedBoardBreaker);
            writer.WriteInt32(kHashStrongestBoardBroken, (int)mStrongestBoardBroken);
            writer.WriteInt32(kHashTournamentRank, mTournamentRank);
            writer.WriteInt32(kHashSparringTournamentMatchWins, mSparringTournamentMatchWins);
            writer.WriteInt32(kHashSparringTournamentMatchLosses, mSparringTournamentMatchLosses);
            writer.WriteBool(kHashSparMasterLifetimeOpportunityIsNew, mbSparMasterLifetimeOpportunityIsNew);
            writer.WriteBool(kHashGrandMasterLifetimeOpportunityIsNew, mbGrandMasterLifetimeOpportunityIsNew);
            writer.WriteBool(kHashMasterOfMeditationLifetimeOpportunityIsNew, mbMasterOfMeditationLifetimeOpportunityIsNew);
            writer.WriteBool(kHashAdvancedBoardBreakerLifetimeOpportunityIsNew, mbAdvancedBoardBreakerLifetimeOpportunityIsNew);
            writer.WriteBool(kHashHasUniformForLevel, mHasUniformForLevel);

            ExportSimsTrained(writer);
            ExportMapFromBoardTypeToStackSize(writer);
            return true;
        }

        private bool ExportSimsTrained(IPropertyStreamWriter writer)
        {
            // A null map writes no child. Otherwise the child is committed only if its export
            // succeeded, and cancelled under the same key if not.
            if (mSimsTrained == null)
            {
                return true;
            }

            MartialArtsPropertyStreamWriter childWriter = new MartialArtsPropertyStreamWriter();
            writer.AdoptChild(kHashSimsTrained, childWriter);
            bool success = childWriter.Export(mSimsTrained);
            if (success)
            {
                writer.CommitChild();
            }
            else
            {
                writer.CancelChild(kHashSimsTrained);
            }

            return success;
        }

        private bool ExportMapFromBoardTypeToStackSize(IPropertyStreamWriter writer)
        {
            if (mBoardTypeMapToBoardBreakerStackSize == null)
            {
                return true;
            }

            MartialArtsPropertyStreamWriter childWriter = new MartialArtsPropertyStreamWriter();
            writer.AdoptChild(kHashBoardBreakerStackSizeMap, childWriter);
            bool success = childWriter.Export(mBoardTypeMapToBoardBreakerStackSize);
            if (success)
            {
                writer.CommitChild();
            }
            else
            {
                writer.CancelChild(kHashBoardBreakerStackSizeMap);
            }

            return success;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);

            reader.ReadInt32(kHashSparringMatchWins, out mSparringMatchWins , 0);
            reader.ReadFloat(kHashHoursSpentMeditating, out mHoursSpentMeditating , 0);
            reader.ReadInt32(kHashMeditativeFocusReceivedCount, out mMeditativeFocusReceivedCount , 0);
            reader.ReadInt32(kHashSparringMatchParticipationCount, out mSparringMatchParticipationCount , 0);

            reader.ReadInt32(kHashBoardsBrokenToBeAdvancedBoardBreaker, out mBoardsBrokenToBeAdvancedBoardBreaker , 0);
            int strongestBoardBroken = 0;
            // Uses int.MaxValue as the absent marker, so a missing or unknown value falls back to
            // BoardType.None instead of an undefined enum value.
            reader.ReadInt32(kHashStrongestBoardBroken, out strongestBoardBroken, int.MaxValue);
            if ((strongestBoardBroken == int.MaxValue) || (!Enum.IsDefined(typeof(BoardType), strongestBoardBroken)))
            {
                mStrongestBoardBroken = BoardType.None;
            }
            else
            {
                mStrongestBoardBroken = (BoardType) strongestBoardBroken;
            }

            reader.ReadInt32(kHashTournamentRank, out mTournamentRank, 0);
            reader.ReadInt32(kHashSparringTournamentMatchWins, out mSparringTournamentMatchWins, 0);
            reader.ReadInt32(kHashSparringTournamentMatchLosses, out mSparringTournamentMatchLosses, 0);

            reader.ReadBool(kHashSparMasterLifetimeOpportunityIsNew, out mbSparMasterLifetimeOpportunityIsNew, true);
            reader.ReadBool(kHashGrandMasterLifetimeOpportunityIsNew, out mbGrandMasterLifetimeOpportunityIsNew, true);
            reader.ReadBool(kHashMasterOfMeditationLifetimeOpportunityIsNew, out mbMasterOfMeditationLifetimeOpportunityIsNew, true);
            reader.ReadBool(kHashAdvancedBoardBreakerLifetimeOpportunityIsNew, out mbAdvancedBoardBreakerLifetimeOpportunityIsNew, true);
            reader.ReadBool(kHashHasUniformForLevel, out mHasUniformForLevel);

            // Each map is read from the child stream adopted under the same hash used on export.
            ImportSimsTrained(reader);
            ImportMapFromBoardTypeToStackSize(reader);

            // Replays the benefits of every level from 0 to the current level, which restores the
            // flags and, for a level unlocking tournaments, also starts an opponent search.
            for (int i = 0; i <= SkillLevel; ++i)
            {
                UnlockLevelSpecificBenefits(i);
            }
            return true;
        }

        /// <summary>
        /// Given specialized skill involving multiple uniforms, while traveling, merge martial arts data (e.g. board break) and uniforms(based on skill level)
        /// </summary>
        /// <param name="skill"></param>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);

            // Copies counters from the travelling skill. The dictionaries and uniform array are
            // assigned by reference, so both skill objects share them.
            MartialArts martialArts = skill as MartialArts;
            mSparringMatchWins = martialArts.mSparringMatchWins;
            mHoursSpentMeditating = martialArts.mHoursSpentMeditating;
            mMeditativeFocusReceivedCount = martialArts.mMeditativeFocusReceivedCount;
            mSparringMatchParticipationCount = martialArts.mSparringMatchParticipationCount;
            mBoardsBrokenToBeAdvancedBoardBreaker = martialArts.mBoardsBrokenToBeAdvancedBoardBreaker;
            mStrongestBoardBroken = martialArts.mStrongestBoardBroken;
            mTournamentRank = martialArts.mTournamentRank;
            mSparringTournamentMatchWins = martialArts.mSparringTournamentMatchWins;
            mSparringTournamentMatchLosses = martialArts.mSparringTournamentMatchLosses;

            mbSparMasterLifetimeOpportunityIsNew = martialArts.mbSparMasterLifetimeOpportunityIsNew;
            mbGrandMasterLifetimeOpportunityIsNew = martialArts.mbGrandMasterLifetimeOpportunityIsNew;
            mbMasterOfMeditationLifetimeOpportunityIsNew = martialArts.mbMasterOfMeditationLifetimeOpportunityIsNew;
            mbAdvancedBoardBreakerLifetimeOpportunityIsNew = martialArts.mbAdvancedBoardBreakerLifetimeOpportunityIsNew;

            mSimsTrained = martialArts.mSimsTrained;
            mBoardTypeMapToBoardBreakerStackSize = martialArts.mBoardTypeMapToBoardBreakerStackSize;

            mHasUniformForLevel = martialArts.mHasUniformForLevel;
            // Benefit unlocking waits until travel completes; the handler unsubscribes itself so
            // it runs once per merge.
            GameStates.TravelComplete += UnlockBenefitsPostLoad;
        }

        void UnlockBenefitsPostLoad()
        {
            GameStates.TravelComplete -= UnlockBenefitsPostLoad;
            for (int i = 0; i <= SkillLevel; ++i)
            {
                UnlockLevelSpecificBenefits(i);
            }
        }

        private bool ImportSimsTrained(IPropertyStreamReader reader)
        {
            // If the child reader gets no stream, Import returns false and leaves the map null.
            MartialArtsPropertyStreamReader childReader = new MartialArtsPropertyStreamReader();
            reader.AdoptChild(kHashSimsTrained, childReader);
            return childReader.Import(out mSimsTrained);
        }

        private bool ImportMapFromBoardTypeToStackSize(IPropertyStreamReader reader)
        {
            MartialArtsPropertyStreamReader childReader = new MartialArtsPropertyStreamReader();
            reader.AdoptChild(kHashBoardBreakerStackSizeMap, childReader);
            return childReader.Import(out mBoardTypeMapToBoardBreakerStackSize);
        }
        #endregion

        #region Lifetime Opportunity 
        /// <summary>
        /// Journal adapter: Completed reads IsGrandMaster live, and IsNew reads and writes the
        /// saved flag on the skill.
        /// </summary>
        class GrandMaster : Sims3.UI.Hud.ILifetimeOpportunity
        {
            MartialArts mSkill;
            public GrandMaster(MartialArts skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "GrandMasterTitle", new object[0]); }
            }

            public bool Completed
            {
                get { return mSkill.IsGrandMaster; }
            }

            public string RewardDescription
            {
                // The description parameter is the number of rank thresholds, which is also the
                // grand master rank.
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "GrandMasterDescription", new object[] { MartialArts.kTournamentWinsToImproveSparringRank.Length }); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "GrandMasterAchievementDescription", new object[] { mSkill.mSkillOwner }); }
            }

            public string Icon
            {
                get { return kMartialArtsUnlocalizedText; }
            }

            public bool IsNew
            {
                get { return mSkill.mbGrandMasterLifetimeOpportunityIsNew; }
                set { mSkill.mbGrandMasterLifetimeOpportunityIsNew = value; }
            }
        }

        /// <summary>
        /// Journal adapter whose Completed state is IsMasterOfMeditation; the description shows the
        /// tuned hour requirement.
        /// </summary>
        class MasterOfMeditation : Sims3.UI.Hud.ILifetimeOpportunity
        {
            MartialArts mSkill;
            public MasterOfMeditation(MartialArts skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "MasterOfMeditationTitle", new object[0]); }
            }

            public bool Completed
            {
                get { return mSkill.IsMasterOfMeditation; }
            }

            public string RewardDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "MasterOfMeditationDescription", new object[] { MartialArts.kHoursMeditatedToBeMasterOfMeditation}); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "MasterOfMeditationAchievementDescription", new object[] { mSkill.mSkillOwner }); }
            }

            public string Icon
            {
                get { return kMartialArtsUnlocalizedText; }
            }

            public bool IsNew
            {
                get { return mSkill.mbMasterOfMeditationLifetimeOpportunityIsNew; }
                set { mSkill.mbMasterOfMeditationLifetimeOpportunityIsNew = value; }
            }
        }

        /// <summary>
        /// Journal adapter whose description shows both the requirement and the current
        /// participation count.
        /// </summary>
        class SparMaster : Sims3.UI.Hud.ILifetimeOpportunity
        {
            MartialArts mSkill;
            public SparMaster(MartialArts skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "SparMasterTitle", new object[0]); }
            }

            public bool Completed
            {
                get { return mSkill.IsSparMaster; }
            }

            public string RewardDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "SparMasterDescription", new object[] { mSkill.mSkillOwner, MartialArts.kSparMatchParticipationToBeSparMaster, mSkill.mSparringMatchParticipationCount }); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "SparMasterAchievementDescription", new object[] { mSkill.mSkillOwner }); }
            }

            public string Icon
            {
                get { return kMartialArtsUnlocalizedText; }
            }

            public bool IsNew
            {
                get { return mSkill.mbSparMasterLifetimeOpportunityIsNew; }
                set { mSkill.mbSparMasterLifetimeOpportunityIsNew = value; }
            }
        }

        /// <summary>
        /// Journal adapter for breaking Oak or stronger boards; the description shows both the goal
        /// and the current count.
        /// </summary>
        class AdvancedBoardBreaker : Sims3.UI.Hud.ILifetimeOpportunity
        {
            MartialArts mSkill;
            public AdvancedBoardBreaker(MartialArts skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "AdvancedBoardBreakerOpportunityTitle", new object[0]); }
            }

            public bool Completed
            {
                get { return mSkill.IsAdvancedBoardBreaker; }
            }

            public string RewardDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "AdvancedBoardBreakerDescription", new object[] { MartialArts.kNumberOfBoardsBrokenForLifetimeOpportunity, mSkill.mBoardsBrokenToBeAdvancedBoardBreaker }); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "AdvancedBoardBreakerAchievementDescription", new object[] { mSkill.mSkillOwner }); }
            }

            public string Icon
            {
                get { return kMartialArtsUnlocalizedText; }
            }

            public bool IsNew
            {
                get { return mSkill.mbAdvancedBoardBreakerLifetimeOpportunityIsNew; }
                set { mSkill.mbAdvancedBoardBreakerLifetimeOpportunityIsNew = value; }
            }
        }
        #endregion

        #region Tracked Stats
        /// <summary>
        /// Each tracked stat formats one live field of the skill through localization when the
        /// journal asks for it.
        /// </summary>
        class TournamentRank : Sims3.UI.Hud.ITrackedStat
        {
            MartialArts mSkill;
            public TournamentRank(MartialArts skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "TrackedStatTournamentRank", new object[] { mSkill.mTournamentRank }); }
            }
        }

        class SparringTournamentWinsAndLosses : Sims3.UI.Hud.ITrackedStat
        {
            MartialArts mSkill;
            public SparringTournamentWinsAndLosses(MartialArts skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "TrackedStatTournamentWinsAndLosses", new object[] { mSkill.mSparringTournamentMatchWins, mSkill.mSparringTournamentMatchLosses }); }
            }
        }

        class SparringMatchsWon : Sims3.UI.Hud.ITrackedStat
        {
            MartialArts mSkill;
            public SparringMatchsWon(MartialArts skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "TrackedStatTotalSparWins", new object[] { mSkill.mSparringMatchWins }); }
            }
        }

        class HoursSpentMeditating : Sims3.UI.Hud.ITrackedStat
        {
            MartialArts mSkill;
            public HoursSpentMeditating(MartialArts skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "TrackedStatTotalHoursMeditated", new object[] { mSkill.mHoursSpentMeditating }); }
            }
        }

        class MeditativeFocusReceivedCount : Sims3.UI.Hud.ITrackedStat
        {
            MartialArts mSkill;
            public MeditativeFocusReceivedCount(MartialArts skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "TrackedStatCountOfMeditativeFocus", new object[] { mSkill.mMeditativeFocusReceivedCount }); }
            }
        }

        class StrongestBoardBroken : Sims3.UI.Hud.ITrackedStat
        {
            MartialArts mSkill;
            public StrongestBoardBroken(MartialArts skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                // The board name is looked up by BoardType member name, so None is looked up under
                // the key "None" like any other board.
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "TrackedStatStrongestBoardBroken", new object[] { LocalizeBoardString(mSkill.mStrongestBoardBroken.ToString()) }); }
            }
        }

        class StudentsTrained : Sims3.UI.Hud.ITrackedStat
        {
            MartialArts mSkill;
            public StudentsTrained(MartialArts skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "TrackedStatStudentsTrained", new object[] { mSkill.mSimsTrained.Count }); }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Sent twice per match, once from each participant's point of view.
        /// </summary>
        public class SparEvent : Event
        {
            // People who lose wont get free gems (Opp 4 trophy).
            bool mHasWon;
            bool mIsRanked;

            public bool HasWon
            {
                get { return mHasWon; }
            }

            public bool IsRanked
            {
                get { return mIsRanked; }
            }

            private SparEvent()
            {
            }

            public SparEvent(Sim actor, Sim target, bool hasWon, bool isRanked) : base(EventTypeId.kSparred, actor, target)
            {
                mHasWon = hasWon;
                mIsRanked = isRanked;
            }
        }
        #endregion

        #region Tracking Fields - Sims Trained
        public bool TryAddingNewTrainee(ulong simDescriptionId)
        {
            // Returns true only the first time an id is added; the stored value is always true.
            if (!mSimsTrained.ContainsKey(simDescriptionId))
            {
                mSimsTrained[simDescriptionId] = true;
                return true;
            }

            return false;
        }
        #endregion

        #region Manage Uniforms/Outfits based on Skill Level
        /// <summary>
        /// Reads each row's SkillLevel, board column, uniform names and benefit list into the
        /// static tables. A row for a level already present is skipped, so a second parse or a
        /// duplicate level keeps the first row. Returns false only for a missing table.
        /// </summary>
        public override bool ParseSkillData(XmlDbTable skillData)
        {
            if ((skillData == null) || (skillData.Rows == null))
            {
                return false;
            }

            BoardType boardType;
            foreach (XmlDbRow row in skillData.Rows)
            {
                int ratingLevel = row.GetInt(kSkillLevel);
                row.TryGetEnum<BoardType>(kToughestBoardTypeColumnName, out boardType, BoardType.None);

                if (!sMartialArtsSkillData.ContainsKey(ratingLevel))
                {
                    String[] maleUniformNames = new String[kMaleOutfitNames.Length];
                    String[] femaleUniformNames = new String[kFemaleOutfitNames.Length];
                    // Loops over the shorter of the two name lists, so lists of different lengths
                    // stay within both arrays.
                    for (int i = 0, count = Math.Min(kMaleOutfitNames.Length, kFemaleOutfitNames.Length); i < count; ++i)
                    {
                        maleUniformNames[i] = row.GetString(kMaleOutfitNames[i]);
                        femaleUniformNames[i] = row.GetString(kFemaleOutfitNames[i]);
                    }

                    if (boardType != BoardType.None)
                    {
                        // Only rows that name a board record an unlock level for it.
                        sBoardTypeToUnlockingSkillLevelMap[(int)boardType] = ratingLevel;
                    }

                    string benefitsStr = row.GetString(kLevelProgression);
                    List<LevelProgression> unlockedBenefits = new List<LevelProgression>();
                    // None is the parser's default value; UnlockLevelSpecificBenefits has no case
                    // for None, so such entries unlock nothing.
                    ParserFunctions.TryParseCommaSeparatedList(benefitsStr, out unlockedBenefits, LevelProgression.None);

                    MartialArtsSkillLevel martialArtsSkillLevel = new MartialArtsSkillLevel(maleUniformNames, femaleUniformNames, boardType, unlockedBenefits);
                    sMartialArtsSkillData[ratingLevel] = martialArtsSkillLevel;
                }
            }

            return true;
        }

        private void GenerateSimOutfit(string uniformName, out SimOutfit uniform)
        {
            // Outputs null for an empty name or for an outfit key that does not give a valid
            // outfit.
            uniform = null;
            if (String.IsNullOrEmpty(uniformName))
            {
                return;
            }

            ResourceKey outfitkey = ResourceKey.CreateOutfitKey(uniformName, 0);
            uniform = new SimOutfit(outfitkey);

            if (!uniform.IsValid)
            {
                uniform = null;
            }
        }

        public override void SkillLeveledUp()
        {
            // Adds the new level's uniform first (queuing the belt showcase if one is added), then
            // applies only this level's benefits; earlier levels were applied as they were
            // reached.
            base.SkillLeveledUp();
            UnlockLevelSpecificKarateGi(SkillLevel, true);
            UnlockLevelSpecificBenefits(SkillLevel);

            Sim sim = SkillOwner.CreatedSim;
            if (sim != null)
            {
                ActiveTopic.AddToSim(sim, "Martial Arts Skill");
            }
        }

        void UnlockLevelSpecificBenefits(int skillLevel)
        {
            // Benefits only switch flags on. Levels missing from the table are ignored, and the
            // tournament unlock also starts an opponent search.
            if (sMartialArtsSkillData == null)
            {
                return;
            }

            MartialArtsSkillLevel martialArtsSkillLevel;
            if (sMartialArtsSkillData.TryGetValue(skillLevel, out martialArtsSkillLevel))
            {
                foreach (LevelProgression levelProgression in martialArtsSkillLevel.UnlockedBenefits)
                {
                    switch (levelProgression)
                    {
                        case LevelProgression.UnlockSpar:
                            mbCanSpar = true;
                            break;
                        case LevelProgression.UnlockBoardBreaker:
                            mbCanUseBoardBreaker = true;
                            break;
                        case LevelProgression.UnlockTournaments:
                            mbCanParticipateInTournaments = true;
                            this.FindSparTournamentOpponent(null);
                            break;
                        case LevelProgression.UnlockMeditate:
                            mbCanMeditate = true;
                            break;
                        case LevelProgression.UnlockCatacombImmunity:
                            mbImmuneToBadCatacombEvents = true;
                            break;
                        case LevelProgression.UnlockTrainOtherSims:
                            mbCanTrainOtherMartialArtists = true;
                            break;
                        case LevelProgression.UnlockMasteryEffects:
                            mbCanStartMasteryEffects = true;
                            break;
                        case LevelProgression.UnlockSuperAnimations:
                            mbCanPlaySuperAnimations = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// If the sim has no martial arts outfit yet, unlocks the uniform of the highest skill level that has one.
        /// </summary>
        private void EnsureAtLeastOneMartialArtsOutfit()
        {
            ArrayList outfits = mSkillOwner.Outfits[OutfitCategories.MartialArts] as ArrayList;
            if ((outfits == null) || (outfits.Count == 0))
            {
                // Walks down from the current level and stops at the first level that actually
                // adds a uniform; levels without data or a uniform, or already unlocked, are
                // passed over.
                for (int i = SkillLevel; i > 0; --i)
                {
                    if (UnlockLevelSpecificKarateGi(i, false) == UnlockUniformFailureReason.None)
                    {
                        break;
                    }
                }
            }
        }

        public void ChangeIntoKarateGi()
        {
            // Makes sure an outfit exists in the martial arts category before switching, so the
            // spin change has something to wear.
            EnsureAtLeastOneMartialArtsOutfit();
            Sim sim = mSkillOwner.CreatedSim;
            if (sim != null)
            {
                sim.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSparOrTrain, OutfitCategories.MartialArts);
            }
        }

        /// <summary>
        /// Stores if Sim has unlocked the associated level's uniform
        /// Uses the index requested.  If the index has already been unlocked for a uniform, will just return with no error.
        /// </summary>
        /// <param name="level">Level who's uniform we should unlock, or if already unlocked, return without notice</param>
        /// <param name="bPushCheckOutMyAwesomeBelt">Should be play the "do uniform dance" while switching on sim's karate outfit</param>
        private UnlockUniformFailureReason UnlockLevelSpecificKarateGi(int level, bool bPushCheckOutMyAwesomeBelt)
        {
            // Level 0 has no uniform, and the index calculation below relies on level being at
            // least 1.
            if (WorldBuilderUtil.CharacterImportOnGameLoad.InProgress || (level <= 0))
            {
                return UnlockUniformFailureReason.InvalidRequest;
            }

            MartialArtsSkillLevel testData;
            if (!sMartialArtsSkillData.TryGetValue(level, out testData))
            {
                return UnlockUniformFailureReason.MissingTuningDataForLevel;
            }

            // Resolves the uniform from the owner's age and gender, caching the built outfit in
            // the static level data.
            SimOutfit uniform = GetUniform(testData);
            if (uniform == null)
            {
                return UnlockUniformFailureReason.NoUniformForLevel;
            }
            else
            {
                testData = null;
            }

            // Map level to index into array that stores, have Sims gotten this level's uniform
            int index = level - 1;

            // Returns early for a level already unlocked, so repeated calls add no duplicate
            // outfits.
            if (mHasUniformForLevel[index])
            {
                return UnlockUniformFailureReason.SimAlreadyHasUniformForLevel;
            }

            // Start with normal daywear and apply the uniform
            SimOutfit currentOutfit = mSkillOwner.GetOutfit(OutfitCategories.Everyday, 0);

            // The uniform is layered onto the owner's first everyday outfit, producing a new
            // outfit key.
            ResourceKey actualKey = OutfitUtils.ApplyUniformToOutfit(currentOutfit, uniform, mSkillOwner, "MartialArts.UnlockLevelSpecificKarateGi");
            //slam outfit on sim
            SimOutfit newSkillOutfit = new SimOutfit(actualKey);
            if (!newSkillOutfit.IsValid)
            {
                return UnlockUniformFailureReason.FailedToCreateUniform;
            }

            // Marked only after a valid outfit was built, so a failed build leaves the level free
            // to try again.
            mHasUniformForLevel[index] = true;
            mSkillOwner.AddOutfit(newSkillOutfit, OutfitCategories.MartialArts, true);

            Sim sim = mSkillOwner.CreatedSim;
            if (bPushCheckOutMyAwesomeBelt && (sim != null))
            {
                // Queued next at user-directed priority so the showcase runs right after the
                // current action.
                InteractionInstance checkOutMyAwesomeBelt = CheckOutMyAwesomeBelt.Singleton.CreateInstance(sim, sim
                    , new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                if (checkOutMyAwesomeBelt != null)
                {
                    sim.InteractionQueue.AddNext(checkOutMyAwesomeBelt);
                }
            }

            return UnlockUniformFailureReason.None;
        }

        /// <summary>
        /// Given a skill level, gets the correct uniform (which is based on level/age/gender)
        /// This does do some caching in the levelData for male & Female uniforms
        /// </summary>
        /// <param name="levelData">uniform upgrades which occur at some skill level</param>
        private SimOutfit GetUniform(MartialArtsSkillLevel levelData)
        {
            // Teen maps to 0, adult and young adult to 1, elder to 2; any other age leaves -1,
            // which yields no uniform.
            int uniformIndex = -1;
            switch (this.SkillOwner.Age)
            {
                case CASAgeGenderFlags.Teen:
                    uniformIndex = 0;
                    break;
                case CASAgeGenderFlags.Adult:
                case CASAgeGenderFlags.YoungAdult:
                    uniformIndex = 1;
                    break;
                case CASAgeGenderFlags.Elder:
                    uniformIndex = 2;
                    break;
            }

            return BuildOrLookupSimOutfitCache(ref levelData, uniformIndex);
        }

        /// <summary>
        /// Returns the cached outfit for this gender and age index when present; otherwise it
        /// builds one, stores it and returns it. A null result is stored too, but a null entry is
        /// rebuilt on the next call.
        /// </summary>
        private SimOutfit BuildOrLookupSimOutfitCache(ref MartialArtsSkillLevel levelData, int uniformIndex)
        {
            if (uniformIndex == -1)
            {
                return null;
            }

            string[] uniformNames = ((SkillOwner.IsMale) ? levelData.UniformNameMale : levelData.UniformNameFemale);
            if ((uniformNames == null) || (uniformNames.Length < uniformIndex) || (uniformNames[uniformIndex] == null))
            {
                return null;
            }

            SimOutfit so = null;
            SimOutfit[] uniforms = (SkillOwner.IsMale ? levelData.UniformMale : levelData.UniformFemale);
            if (uniforms != null)
            {
                so = uniforms[uniformIndex];
                if (so != null)
                {
                    return so;
                }
            }

            GenerateSimOutfit(uniformNames[uniformIndex], out so);

            if (SkillOwner.IsMale)
            {
                if (levelData.UniformMale == null)
                {
                    levelData.UniformMale = new SimOutfit[kMaleOutfitNames.Length];
                }
                levelData.UniformMale[uniformIndex] = so;
            }
            else
            {
                if (levelData.UniformFemale == null)
                {
                    levelData.UniformFemale = new SimOutfit[kFemaleOutfitNames.Length];
                }
                levelData.UniformFemale[uniformIndex] = so;
            }

            return so;
        }

        /// <summary>
        /// For any Level <= current martial arts skill level, unlocks the martial arts uniform of that level.
        /// </summary>
        public void LoadAllUniforms()
        {
            // Levels already unlocked or lacking data or a uniform are skipped, and no showcase is
            // queued.
            for (int i = SkillLevel; i > 0; --i)
            {
                UnlockLevelSpecificKarateGi(i, false);
            }
        }

        /// <summary>
        /// Return a list of uniforms the Sim should be participating in.  This is all skill levels <= current skill level.
        /// </summary>
        /// <param name="age">current age type for participant Sim</param>
        public List<SimOutfit> GetSimUniforms(CASAgeGenderFlags age)
        {
            // Returns null rather than an empty list when no level yields a uniform, and lists the
            // highest level first; the age used is the owner's.
            List<SimOutfit> result = null;

            for (int i = SkillLevel; i >= 1; --i)
            {
                MartialArtsSkillLevel testData;
                if (sMartialArtsSkillData.TryGetValue(i, out testData))
                {
                    SimOutfit so = this.GetUniform(testData);
                    if (so != null)
                    {
                        if (result == null)
                        {
                            result = new List<SimOutfit>();
                        }
                        result.Add(so);
                    }
                }
            }

            return result;
        }
        #endregion

        #region Board Breaker Stack Size
        /// <summary>
        /// Keeps the largest practice stack size seen for each board; after 3, a 2 keeps 3 and a 5
        /// stores 5.
        /// </summary>
        public void UpdateBoardBreakerPracticeStatistics(BoardType boardType, int stackSize)
        {
            if (boardType == BoardType.None)
            {
                return;
            }

            int maximumStackSizeForBoard;
            int intBoardType = (int)boardType;
            if (mBoardTypeMapToBoardBreakerStackSize.TryGetValue(intBoardType, out maximumStackSizeForBoard))
            {
                if (stackSize > maximumStackSizeForBoard)
                {
                    mBoardTypeMapToBoardBreakerStackSize[intBoardType] = stackSize;
                }
            }
            else
            {
                mBoardTypeMapToBoardBreakerStackSize[intBoardType] = stackSize;
            }
        }

        /// <summary>
        /// Raises the strongest board broken, adds the stack size toward the advanced goal for Oak
        /// and stronger, and, for advanced breakers breaking space rock, rolls for gems.
        /// </summary>
        public IGameObject UpdateBoardBreakerStatisticsAndProvideRewards(BoardType board, int stackSize)
        {
            if (board == BoardType.None)
            {
                return null;
            }

            if (board > mStrongestBoardBroken)
            {
                mStrongestBoardBroken = board;
            }

            if (board >= BoardType.OakBoard)
            {
                // Adds the whole stack, so breaking a stack of 5 oak boards counts 5 toward the 50
                // needed.
                mBoardsBrokenToBeAdvancedBoardBreaker += stackSize;
                this.TestForNewLifetimeOpp();
            }

            IGameObject reward = null;
            if (this.IsAdvancedBoardBreaker && (board == BoardType.SpaceRockBlock))
            {
                // reward holds the result of the latest roll, so the value returned reflects the
                // final iteration.
                int gemsToGive = RandomUtil.GetInt(1, kMaximumNumberOfGemsAwarded);
                for (int i = 0; i < gemsToGive; ++i)
                {
                    // For example, a roll of 85 is above 80 but not above 95, which selects a
                    // medium priced gem.
                    float dice = RandomUtil.GetFloat(0, 100);
                    if (dice <= kChanceToGiveNoGems)
                    {
                        reward = null;
                    }
                    else if (dice <= kChanceToGiveLowPricedGems)
                    {
                        reward = RockGemMetalBase.GetGemInPriceRange(0, kGemPriceThresholdBetweenLowAndMedium, false);
                    }
                    else if (dice <= kChanceToGiveMediumPricedGems)
                    {
                        reward = RockGemMetalBase.GetGemInPriceRange(kGemPriceThresholdBetweenLowAndMedium, kGemPriceThresholdBetweenMediumAndHigh, false);
                    }
                    else
                    {
                        reward = RockGemMetalBase.GetGemInPriceRange(kGemPriceThresholdBetweenMediumAndHigh, float.MaxValue, false);
                    }
                }
            }
            return reward;
        }
        #endregion

        public bool TryGetBestStackSizeForPracticingOnBoardBreaker(BoardType boardType, out int stackSize)
        {
            // Returns false with -1 for None. For a board never practiced, TryGetValue sets
            // stackSize to 0 and the method returns false.
            stackSize = -1;
            if ((boardType != BoardType.None) && (mBoardTypeMapToBoardBreakerStackSize.TryGetValue((int)boardType, out stackSize)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches down from the given level for the nearest row naming a board; returns None when
        /// none does or the level is below 1.
        /// </summary>
        public static BoardType GetMostCompatibleBoard(int skillLevel)
        {
            BoardType result = BoardType.None;
            for (int i = skillLevel; i >= 1; --i)
            {
                MartialArtsSkillLevel martialArtsSkillLevel;
                if (sMartialArtsSkillData.TryGetValue(i, out martialArtsSkillLevel))
                {
                    BoardType currentBoard = martialArtsSkillLevel.ToughestBoardType;
                    if (currentBoard != BoardType.None)
                    {
                        result = currentBoard;
                        break;
                    }
                }
            }

            return result;
        }

        public static List<BoardType> GetBreakableBoards()
        {
            // Lists every board except None in value order, which is weakest first.
            Array values = Enum.GetValues(typeof(BoardType));
            List<BoardType> breakableBoards = new List<BoardType>();
            for (int i = 0; i < values.Length; ++i)
            {
                BoardType currentBoard = (BoardType) values.GetValue(i);
                if (currentBoard != BoardType.None)
                {
                    breakableBoards.Add(currentBoard);
                }
            }

            return breakableBoards;
        }

        public static int GetSkillLevelToUnlockBoard(BoardType type)
        {
            // Returns -1 for None or for a board that no level row named.
            int unlockingSkillLevel;
            if ((type != BoardType.None) && (sBoardTypeToUnlockingSkillLevelMap.TryGetValue((int)type, out unlockingSkillLevel)))
            {
                return unlockingSkillLevel;
            }
            return -1;
        }

        static Sim GetWinnerForRound(Sim x, Sim y, MartialArts xSkill, MartialArts ySkill)
        {
            float xScore = GetScoreForMartialArtist(x, xSkill);
            float yScore = GetScoreForMartialArtist(y, ySkill);
            // Draws a float up to the sum of both scores, and x wins when it lands below x's
            // score, so scores of 12 and 6 give x about two chances in three.
            float maxRandomLimit = RandomUtil.GetFloat(xScore + yScore);
            if (maxRandomLimit < xScore)
            {
                return x;
            }
            return y;
        }

        /// <summary>
        /// Example: level 5 with Athletic 4, the Pumped buff and the Disciplined trait scores 15 +
        /// 6 + 2.5 + 2.5 = 26, and a spar master adds 5 more.
        /// </summary>
        static float GetScoreForMartialArtist(Sim actor, MartialArts martialArtsSkill)
        {
            if ((actor == null) || (martialArtsSkill == null))
            {
                return 0f;
            }

            int martialArtsSkillLevel = martialArtsSkill.SkillLevel;
            float score = martialArtsSkillLevel * kMartialArtsSkillLevelMultiplier;

            int athleticSkillLevel = actor.SkillManager.GetSkillLevel(SkillNames.Athletic);
            if (athleticSkillLevel > 0)
            {
                score += athleticSkillLevel * kAthleticSkillLevelMultipler;
            }

            // Each listed buff the sim has adds the same bonus, so all three stack.
            BuffNames[] boostingBuffs = new BuffNames[] { BuffNames.MeditativeFocus, BuffNames.OddlyPowerful, BuffNames.Pumped };
            for (int i = 0; i < boostingBuffs.Length; ++i)
            {
                if (actor.BuffManager.HasElement(boostingBuffs[i]))
                {
                    score += kIncreasedScoreDueToBuffOrTrait;
                }
            }

            if (actor.HasTrait(TraitNames.Disciplined))
            {
                score += kIncreasedScoreDueToBuffOrTrait;
            }

            if (martialArtsSkill.IsSparMaster)
            {
                score += kIncreasedScoreForSparMaster;
            }

            return score;
        }

        static float[] GetRgbForMasteryEffects(Sim actor)
        {
            if (actor == null)
            {
                return new float[] { 1f, 1f, 1f };
            }

            // Object id modulo 5 picks one of five tuned colors, so a given sim keeps the same
            // color; a null sim gets white.
            int colorIndex = Math.Abs((int)actor.ObjectId.mValue % 5);
            switch (colorIndex)
            {
                case 1:
                    return kSparMasteryEffectsRgbBeta;
                case 2:
                    return kSparMasteryEffectsRgbGamma;
                case 3:
                    return kSparMasteryEffectsRgbDelta;
                case 4:
                    return kSparMasteryEffectsRgbEpsilon;
                default:
                    return kSparMasteryEffectsRgbAlpha;
            }
        }

        #region Meditation
        /// <summary>
        /// Adds the Disciplined fun delta to the actor's interaction and, for a Disciplined target,
        /// to whatever interaction the target is running. EndDisciplinedFunCommodity removes both
        /// and is called with the same instance.
        /// </summary>
        public static void StartDisciplinedFunCommodity(InteractionInstance ii)
        {
            if (ii.InstanceActor.HasTrait(TraitNames.Disciplined))
            {
                ii.AddMotiveDelta(CommodityKind.Fun, TraitTuning.kDisciplinedTraitMartialArtsFun);
            }

            Sim target = ii.Target as Sim;
            if ((target != null) && (target.HasTrait(TraitNames.Disciplined)) && (target.CurrentInteraction != null))
            {
                target.CurrentInteraction.AddMotiveDelta(CommodityKind.Fun, TraitTuning.kDisciplinedTraitMartialArtsFun);
            }
        }

        public static void EndDisciplinedFunCommodity(InteractionInstance ii)
        {
            if (ii.InstanceActor.HasTrait(TraitNames.Disciplined))
            {
                ii.RemoveMotiveDelta(CommodityKind.Fun);
            }

            Sim target = ii.Target as Sim;
            if ((target != null) && (target.HasTrait(TraitNames.Disciplined)) && (target.CurrentInteraction != null))
            {
                target.CurrentInteraction.RemoveMotiveDelta(CommodityKind.Fun);
            }
        }

        /// <summary>
        /// Creates the jig out of world, finds a nearby spot starting from the sim's position and
        /// facing, places the jig hidden and routes the sim onto it, ignoring the jig as an
        /// obstacle. On any failure the jig is destroyed and the out value nulled, so a caller owns
        /// a jig only on success.
        /// </summary>
        static bool CreatePlaceAndRouteToJig(Sim sim, string jigName, out SocialJigOnePerson jig, bool doRouteFail)
        {
            jig = GlobalFunctions.CreateObjectOutOfWorld(jigName) as SocialJigOnePerson;
            if (jig == null)
            {
                return false;
            }

            Vector3 goodLocationInRoomToPlaceJig = sim.Position;
            Vector3 goodFacingLocationDuringInteraction = sim.ForwardVector;

            jig.RegisterParticipants(sim, null);
            if (!GlobalFunctions.FindGoodLocationNearby(jig, ref goodLocationInRoomToPlaceJig, ref goodFacingLocationDuringInteraction))
            {
                jig.Destroy();
                jig = null;
                return false;
            }

            jig.SetPosition(goodLocationInRoomToPlaceJig);
            jig.SetForward(goodFacingLocationDuringInteraction);

            jig.AddToWorld();
            // The jig is added to the world for placement and routing, but its model is hidden.
            jig.SetHiddenFlags(HiddenFlags.Model);

            Route route = sim.CreateRoute();
            RouteDestinations.PointDestination destination = new RouteDestinations.PointDestination();
            destination.mPoint = goodLocationInRoomToPlaceJig;
            destination.mFacingDirection = goodFacingLocationDuringInteraction;

            route.AddDestination(destination);
            route.AddObjectToIgnoreForRoute(jig.ObjectId);
            route.Plan();
            // doRouteFail decides whether a failed route plays the route-fail reaction.
            route.DoRouteFail = doRouteFail;
            if (!sim.DoRoute(route))
            {
                jig.Destroy();
                jig = null;
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Requires motives to exist, no Fatigued buff, and energy strictly above
        /// kMinimumEnergyToBeAbleToSpar, which defaults to -50.
        /// </summary>
        public static bool IsSimsMotiveSparWorthy(Sim actor)
        {
            // 0 is full in our case
            if ((actor != null) && (actor.Motives != null) && (!actor.BuffManager.HasElement(BuffNames.Fatigued))
                && actor.Motives.GetValue(CommodityKind.Energy) > kMinimumEnergyToBeAbleToSpar)
            {
                return true;
            }

            return false;
        }
    }
}
