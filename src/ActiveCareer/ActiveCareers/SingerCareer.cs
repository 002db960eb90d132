/*
 * Implements the singer performance career: its tuning, the names of song and sing-a-gram audio
 * clips, and the interactions a singing Sim runs. A song is one PerformSong interaction. It stores
 * its state machine, sound array, microphone and current segment on the career, or on an NPC
 * Singer service. Queued SongSegment and song-boost interactions are then pulled in one at a time
 * by an animation-event callback, which queues its own segments and an End segment as the length
 * limit nears. Sing-a-grams are jobs that a static event listener creates when life events happen
 * in the active household. SingAGram performs for a listener, who runs a linked ListenToSingAGram,
 * and WaitForSingagramSituation keeps the job's target waiting for the singer. Per-career state
 * shared across these pieces includes the current singagram job, album purchase times and per-song
 * play counts.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.TuningValues;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay;
using Sims3.Gameplay.Visa;
using Sims3.Gameplay.Opportunities;
using ObjectPicker = Sims3.UI.ObjectPicker;
using ReferenceData = Sims3.SimIFace.ObjectGuid;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	public class SingerCareer : PerformanceCareer
	{
		#region Localization
		/// <summary>
		/// Prefix joined to singer string keys; both SingerLocalizeString overloads and GetSongName
		/// append a key name to it.
		/// </summary>
		private static readonly string sLocalizationKey = "Gameplay/PerformanceCareers/SingerCareer:";

		/// <summary>
		/// The public lookup always uses the non-female form; ProcessEvent uses the private
		/// overload so the text can follow the subject's sex.
		/// </summary>
		public static string SingerLocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(false, sLocalizationKey + name, parameters);
		}
		private static string SingerLocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}
		/// <summary>
		/// Menu root shared by the GetPath of PerformSong and SingAGram, built from the career
		/// services string plus the localized ellipsis.
		/// </summary>
		private static string SingerPieMenuLabel
		{
			get
			{
				return Localization.LocalizeString("Gameplay/Excel/ActiveCareers/ActiveCareers:SingerSocializationCareerServices", new object[0]) + Localization.Ellipsis;
			}
		}
		#endregion

		#region Tunables
		/// <summary>
		/// Trick tuning returned through the Tuning override; CanPerformTips reads
		/// PerformForTipsMinCareerLevel from it.
		/// </summary>
		[Tunable]
		private static PerformanceCareer.PerformanceTrickTuning kTrickTuning = new PerformanceCareer.PerformanceTrickTuning();
		/// <summary>
		/// These broadcaster parameters reach the base class through the WatchBroadcasterParams and
		/// TrickBroadcasterParams overrides.
		/// </summary>
		[Tunable]
		private static ReactionBroadcasterParams kWatchBroadcasterParams = new ReactionBroadcasterParams();
		[Tunable]
		private static ReactionBroadcasterParams kTrickBroadcasterParams = new ReactionBroadcasterParams();

		[Tunable, TunableComment("The Level at which the Talk About Vocal Skills interaction becomes available")]
		public static int kTalkAboutVocalSkillsUnlockLevel = 5;
		[Tunable, TunableComment("Experience gained for Talking About Vocal Skills")]
		public static float kTalkAboutVocalSkillsXP = 10f;
		[Tunable, TunableComment("Experience gained for failing to talk About Vocal Skills")]
		public static float kTalkAboutVocalSkillsFailXP = 10f;

		[Tunable, TunableComment("The Level at which the Sell Album interaction becomes available")]
		public static int kSellAlbumUnlockLevel = 9;
		[Tunable, TunableComment("Number of Simoleons a singer receives when selling an album")]
		public static int kSellAlbumPrice = 100;
		/// <summary>
		/// Read by DecideWhetherToBuyAlbum, which compares it with the Sim hours elapsed since that
		/// buyer's last recorded purchase; a buyer who bought at hour 10 is refused until hour 34.
		/// </summary>
		[Tunable, TunableComment("Minimum time after buying an album before the same Sim can buy another album (in Sim hours)")]
		public static int kSellAlbumCooldown = 24;
		[Tunable, TunableComment("Experience earned for selling an album")]
		public static float kXPforSellingAlbum = 10f;
		[Tunable, TunableComment("Experience earned for failing to sell an album")]
		public static float kXPforSellingAlbumFail = 10f;

		/// <summary>
		/// Client books gig % is calculated in PerformanceCareer.  This is the level multiplier.  Lowest sim has 0 levels, so no bonus for them
		/// </summary>
		[Tunable, TunableComment("The career level contribution to the 'client books gig?' calculation.  A value of 10 means a client is 10% more likely to book a gig for each career level")]
		private static float kClientBooksGigLevelMultiplier = 10.0f;

		/// <summary>
		/// Exposed read-only through the static SingerBonusLevel property.
		/// </summary>
		[Tunable, TunableComment("Range:  Career level.  Description:  Career level in either branch at which the Sim gets a bonus added to performing tricks, making listeners always react positively and have fun.")]
		private static int kSingerBonusLevel = 6;

		/// <summary>
		/// PerformSong's callback subtracts the minutes since the song started from this value. It
		/// queues the End segment once two segment lengths or less remain. With 60 and a fast song
		/// at 16 per segment, that happens on the first check at or after 28 minutes.
		/// </summary>
		[Tunable, TunableComment("The maximum length of a song, in sim minutes.")]
		private static float kMaxSongLength = 60f;
		/// <summary>
		/// Compared with mSegmentsSinceLastBreak, which counts segments taken from the queue and is
		/// reset by each boost. An automatic boost can only happen when both a front stage kit and
		/// a show stage are present.
		/// </summary>
		[Tunable, TunableComment("When a song is running autonomously, this many Verse/Chorus segments will run between each Song Boost interaction")]
		private static int kSegmentsBetweenBreaks = 2;

		#region Learning Singagrams
    /// <summary>
    /// These three thresholds seed each career's mSkillToLearn array, indexed by SingAGrams, when
    /// the career object is constructed; Celebration and CheerUp both take kEasySkill.
    /// </summary>
    [Tunable, TunableComment("Range: 0 - infinity, Description: Points To Learn Easy SingAGrams")]
		public static float kEasySkill = 25.0f;
    [Tunable, TunableComment("Range: 0 - infinity, Description: Points To Learn Medium SingAGrams")]
		public static float kMediumSkill = 50.0f;
    [Tunable, TunableComment("Range: 0 - infinity, Description: Points To Learn Hard SingAGrams")]
		public static float kHardSkill = 75.0f;

    /// <summary>
    /// A percentage passed to RandomUtil.RandomChance in SingAGram.Run. NaturalBornPerformer
    /// subtracts a trait tuning value from it, floored at 0. The FeelingElvish buff multiplies it,
    /// and the career's heckle chance is added.
    /// </summary>
    [Tunable, TunableComment("Chance to Fail SingAGram 0-100")]
    public static float kChanceToFail = 10.0f;
    /// <summary>
    /// Rolled only after a regular failure, only for a non-NPC performing YouAreSpecial, and with
    /// the career's heckle chance added.
    /// </summary>
    [Tunable, TunableComment("This is the chance to Epic Fail *if* regular fail has already fired 0-100")]
    public static float kChanceToEpicFail = 10.0f;
    [Tunable, TunableComment("Chance To Fail When Starting To learn new SingAGram 0-100")]
    public static float kStartChanceToFailDuringPractice = 30.0f;
    [Tunable, TunableComment("As they get better they will not drop below this chance of failure 0-100")]
    public static float kMinChanceToFail = 5.0f;
    
    [Tunable, TunableComment("If the singer performs the wrong sing-a-gram, or fails it, their xp and money rewards will be multiplied by this number.  e.g. if this number is .3, they will get 30% of normal rewards")]
    public static float kSingagramFailureMultiplier = 0.3f;
    #endregion Learning Singagrams
	
		#region Auto Singagrams

    /// <summary>
    /// Each event array pairs by index with its SpawnTimes array, and ProcessEvent reads the time
    /// at the same index, so each times array must be at least as long as its events. An event
    /// listed in several arrays takes the type of the last array checked, and YouAreSpecial is
    /// checked last.
    /// </summary>
    [Tunable, TunableComment("These events will trigger a Celebration Sing-a-Gram")]
    public static EventTypeId[] kCelebrationEvents = new EventTypeId[] { EventTypeId.kCareerNewJob, EventTypeId.kCareerGotRaise, EventTypeId.kSimAgeTransition };
    /// <summary>
    /// With 18 for the third event, one arriving at 20:00 schedules the sing-a-gram for 18:00 the
    /// next day, while one at 10:00 schedules it for 18:00 the same day.
    /// </summary>
    [Tunable, TunableComment("Hours that correspond to the EventTypes in kCelebrationEvents.  Zero means the sing-a-gram will spawn immediately when the event happens.  Otherwise, it will wait until the specified hour of day.")]
    public static float[] kCelebrationSpawnTimes = new float[] { 0f, 0f, 18f };

    [Tunable, TunableComment("These events will trigger a Cheer Up Sing-a-Gram")]
    public static EventTypeId[] kCheerUpEvents = new EventTypeId[] { EventTypeId.kCareerDemotion, EventTypeId.kCareerFired, EventTypeId.kWasRobbed };
    [Tunable, TunableComment("Hours that correspond to the EventTypes in kCheerUpEvents.  Zero means the sing-a-gram will spawn immediately when the event happens.  Otherwise, it will wait until the specified hour of day.")]
    public static float[] kCheerUpSpawnTimes = new float[] { 0f, 0f, 18f };

    [Tunable, TunableComment("These events will trigger a Romantic Sing-a-Gram")]
    public static EventTypeId[] kRomanticEvents = new EventTypeId[] { EventTypeId.kMarriage, EventTypeId.kHadFirstKiss, EventTypeId.kHadFirstRomance };
    [Tunable, TunableComment("Hours that correspond to the EventTypes in kRomanticEvents.  Zero means the sing-a-gram will spawn immediately when the event happens.  Otherwise, it will wait until the specified hour of day.")]
    public static float[] kRomanticSpawnTimes = new float[] { 0f, 0f, 18f };

    [Tunable, TunableComment("These events will trigger a You Are Special Sing-a-Gram")]
    public static EventTypeId[] kYouAreSpecialEvents = new EventTypeId[] { EventTypeId.kBladderFailure, EventTypeId.kDidMeanSocial, EventTypeId.kHadBaby };
    [Tunable, TunableComment("Hours that correspond to the EventTypes in kYouAreSpecialEvents.  Zero means the sing-a-gram will spawn immediately when the event happens.  Otherwise, it will wait until the specified hour of day.")]
    public static float[] kYouAreSpecialSpawnTimes = new float[] { 0f, 0f, 18f };
    #endregion Auto Singagrams
    
		#region Song Unlock
		/// <summary>
		/// Indexed by (int)SingerSongType, in parallel with kSongCanUseGuitar, IsSongFast and
		/// SoundClipNames. PerformSong.Definition.Test hides a song whose entry is above the career
		/// level. The random pick in PerformSong.Run only considers entries at or below the level.
		/// </summary>
		[Tunable, TunableComment("Order is Invalid, ThreeChordRock, Disco, Surprise, RockBallad, CountryPopBallad, Rock, LoungeJazz, HipHop, PowerBallad, PopDance")]
		public static int[] kSongUnlockLevels = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
		/// <summary>
		/// When true at a song's index, a guitar variant of that song is added to the menu and
		/// proxy lists.
		/// </summary>
		[Tunable, TunableComment("Uses same order as kSongUnlockLevels")]
		public static bool[] kSongCanUseGuitar = { false, true, false, true, false, true, false, true, false, false, true };
		#endregion
		#endregion

    #region Attributes
    public SingerCareer()
    {
    }
    public SingerCareer(OccupationNames guid) : base(guid)
    {
    }
    public override PerformanceCareer.PerformanceTrickTuning Tuning
    {
      get
      {
        return kTrickTuning;
      }
    }
    public override ReactionBroadcasterParams WatchBroadcasterParams
    {
      get
      {
        return kWatchBroadcasterParams;
      }
    }
    public override ReactionBroadcasterParams TrickBroadcasterParams
    {
      get
      {
        return kTrickBroadcasterParams;
      }
    }
    public static int SingerBonusLevel
    {
      get
      {
        return kSingerBonusLevel;
      }
    }
    public override float CareerLevelMultiplier
    {
      get
      {
        return kClientBooksGigLevelMultiplier;
      }
    }
    /// <summary>
    /// All three solicitation hooks return a new SingAGram definition marked as a solicitation. In
    /// that mode Run skips the failure roll and the gift, and calls OnSolicitJobAccepted instead of
    /// reporting a completed gig.
    /// </summary>
    public override InteractionDefinition SocialDefinitionSolicitAccept
    {
      get
      {
        return new SingAGram.Definition(true);
      }
    }
    public override InteractionDefinition SocialDefinitionSolicitAcceptCarrying
    {
      get
      {
        return new SingAGram.Definition(true);
      }
    }
    public override InteractionDefinition SocialDefinitionSolicitReject
    {
      get
      {
        return new SingAGram.Definition(true);
      }
    }
    /// <summary>
    /// Microphone prop created on first use by PerformSong.Run when no guitar is used, and
    /// destroyed in PerformSong.Cleanup; InvalidObjectGuid means none exists.
    /// </summary>
    private ObjectGuid mMicrophone = ObjectGuid.InvalidObjectGuid;
    /// <summary>
    /// Guitar used for the current song; PerformSong.Run sets it and CleanupStageAndInstruments
    /// clears it.
    /// </summary>
    private IGameObject mGuitar;
    public IGameObject Guitar
    {
      get
      {
        return mGuitar;
      }
    }
    public ObjectGuid Microphone
    {
      get
      {
        return mMicrophone;
      }
    }
    /// <summary>
    /// Last album purchase time keyed by the buyer's SimDescriptionId; DecideWhetherToBuyAlbum
    /// reads and overwrites entries and Clone replaces the whole table.
    /// </summary>
    private Dictionary<ulong, Sims3.Gameplay.Utilities.DateAndTime> mLastPurchaseTimes = new Dictionary<ulong, Sims3.Gameplay.Utilities.DateAndTime>();
    /// <summary>
    /// mSongStateMachine and mSoundArray belong to the song in progress. PerformSong.Run creates
    /// them, SongSegment.Run and the boost code update them, and PerformSong.Cleanup disposes them
    /// and sets them back to null.
    /// </summary>
    public StateMachineClient mSongStateMachine;
    public SoundArray mSoundArray;
    /// <summary>
    /// Set at the start of each PerformSong.Run and read by SongSegment.Run and the callback to
    /// pick clips, and by IsCurrentSongFast.
    /// </summary>
    internal SingerSongType mCurrentSong;
    /// <summary>
    /// Gift table shared by all singers. It is loaded by GetSingAGramGifts, cleared by Shutdown and
    /// read by SingAGram.PutGiftInTargetInventory.
    /// </summary>
    private static XmlDbTable mGifts;

    public SingerSongType CurrentSong
    {
      get
      {
        return mCurrentSong;
      }
    }
    public bool IsCurrentSongFast
    {
      get { return IsSongFast[(int)mCurrentSong]; }
    }
    /// <summary>
    /// mLearnedValue and mLearned have one slot per SingAGrams value below Count; Clone replaces
    /// both with fresh arrays.
    /// </summary>
    private float[] mLearnedValue = new float[(int)SingAGrams.Count];
    private bool[] mLearned = new bool[(int)SingAGrams.Count];
    /// <summary>
    /// Skill thresholds per sing-a-gram, in the enum order Celebration, CheerUp, Romantic,
    /// YouAreSpecial; the static tunables are read when each career object is constructed.
    /// </summary>
    private float[] mSkillToLearn = new float[] { kEasySkill, kEasySkill, kMediumSkill, kHardSkill };
    /// <summary>
    /// Minimum career level per sing-a-gram in the same order. It is checked by
    /// SingAGram.AddInteractions, by the random pick in SingAGram.Run and by the event listener
    /// that chooses a singer.
    /// </summary>
    private int[] mLevelToLearn = new int[] { 1, 1, 2, 3 };
    /// <summary>
    /// Segment the song is in. PerformSong.Run sets it to SongIntro and SongSegment.Run overwrites
    /// it. The callback reads it to award meter progress and to stop once it is SongEnd.
    /// </summary>
    private PerformanceTricks mLastPerformedSegment;
    /// <summary>
    /// Progress passed to PerformanceMeter.AddPerformanceProgress on each accepted animation
    /// callback; PerformSong.Run and SongSegment.Run set it to kSegmentBoostProgress.
    /// </summary>
    private float mLastPerformanceMeterAdjustment = 0f;
    /// <summary>
    /// Per-song play counts indexed by (int)SingerSongType, used to favor the least-performed song.
    /// The array starts empty and is resized to kSongUnlockLevels.Length on the first random pick.
    /// </summary>
    public int[] mNPCNumberOfTimesSongPerformed = new int[0];
    public PerformanceTricks LastPerformedSegment
    {
      get
      {
        return mLastPerformedSegment;
      }
      set
      {
        mLastPerformedSegment = value;
      }
    }
    public float LastPerformanceMeterAdjustment
    {
      get
      {
        return mLastPerformanceMeterAdjustment;
      }
      set
      {
        mLastPerformanceMeterAdjustment = value;
      }
    }
    #endregion

    #region Singagram Stuff
    /// <summary>
    /// Looks up the song name under sLocalizationKey, with the enum name as the key suffix.
    /// </summary>
    public static string GetSongName(SingerSongType song)
    {
      return Localization.LocalizeString(sLocalizationKey + song.ToString());
    }
    /// <summary>
    /// Indexed by (int)PerformanceMeter.PerformanceResult in GetShowFinishedBuff, so the results
    /// must map onto 0 to 4 in this order.
    /// </summary>
    private BuffNames[] SingerShowBuffs = {
                                         BuffNames.SingerPoor,
                                         BuffNames.SingerStandard,
                                         BuffNames.SingerGreat,
                                         BuffNames.SingerExcellent,
                                         BuffNames.SingerLegendary
                                       };

    /// <summary>
    /// Values 0 to 3 index SingagramTypeNames, mLevelToLearn, mSkillToLearn and the learning
    /// arrays; Count sizes those arrays and None marks no choice yet.
    /// </summary>
    public enum SingAGrams
    {
      None = -1,
      Celebration,
      CheerUp,
      Romantic,
      YouAreSpecial,
      Count
    }

    /// <summary>
    /// Values index SegmentStrings for clip names; GetPerformanceTricksFromSongSegmentType maps
    /// each value to a trick.
    /// </summary>
    public enum SegmentType
    {
      Intro,
      Verse,
      Chorus,
      Break,
      End
    }

    /// <summary>
    /// These counts are returned by the name-count overrides near the end of the class for
    /// generated singer names.
    /// </summary>
    [Tunable, TunableComment("Number of Last Names in string database")]
    private static int kNumLastNames = 10;
    [Tunable, TunableComment("Number of Male First Names in string database")]
    private static int kNumMaleFirstNames = 10;
    [Tunable, TunableComment("Number of Female First Names in string database")]
    private static int kNumFemaleFirstNames = 10;
    [Tunable, TunableComment("Level at which ask for autograph interaction is available")]
    private static int kAutographLevel = 0;
    /// <summary>
    /// GetSingAGramClip uses the b_ variant only for successes at or above this level. At 0 every
    /// success qualifies, including calls to the static overload, which passes level 0.
    /// </summary>
    [Tunable, TunableComment("Career level at which Sing-a-gram audio switches to a more professional-sounding version")]
    private static int kImprovedSingagramLevel = 0;
    /// <summary>
    /// kPositiveTraits pairs by index with kPositiveBonuses, and kNegativeTraits with
    /// kNegativeBonuses; GetSkillModifier adds the bonus for every listed trait the owner has.
    /// </summary>
    [Tunable, TunableComment("Positive trait bonuses")]
    private static TraitNames[] kPositiveTraits = {
                                             TraitNames.Diva,
                                             TraitNames.SocialButterfly,
                                             TraitNames.Ambitious,
                                             TraitNames.NaturalBornPerformer
                                               };
    [Tunable, TunableComment("Positive bonus percentage")]
    private static float[] kPositiveBonuses = {
                                         0.2f,
                                         0.1f,
                                         0.1f,
                                         0.3f
                                       };
    [Tunable, TunableComment("Negative trait bonuses")]
    private static TraitNames[] kNegativeTraits = {
                                             TraitNames.AbsentMinded,
                                             TraitNames.Clumsy,
                                             TraitNames.Coward,
                                             TraitNames.Loser
                                               };
    [Tunable, TunableComment("Negative bonus percentage")]
    private static float[] kNegativeBonuses = {
                                         -0.2f,
                                         -0.2f,
                                         -0.2f,
                                         -0.2f
                                       };

    /// <summary>
    /// Granted in PerformSong's animation callback for player singers, at most once per accepted
    /// callback, and callbacks closer than five Sim minutes apart are ignored.
    /// </summary>
    [Tunable, TunableComment("Career XP granted for each segment of Perform Song.  Can be awarded between 2 and 5 times per song.")]
    private static float kXPPerSongSegment = 10f;

    /// <summary>
    /// Assigned to LastPerformanceMeterAdjustment when a player's song starts and on each segment.
    /// </summary>
    [Tunable, TunableComment("Bonus to performance meter on doing segment interaction. Range 0 - 1")]
    public static float kSegmentBoostProgress = 0.05f;

    /// <summary>
    /// Segment lengths in Sim minutes as used by GetSongSegmentLength: 16 for fast songs and 20 for
    /// slow ones.
    /// </summary>
    private static float kFastSongSegmentLength = 16.0f;
    private static float kSlowSongSegmentLength = 20.0f;
    /// <summary>
    /// Set once the intro notification has been shown at a work-day start, so each career object
    /// shows it only once.
    /// </summary>
    private bool mHasShownSingagramIntroTNS = false;
    #endregion

    #region SoundClips
    /// <summary>
    /// Clip base names indexed by (int)SingerSongType, in the same order as kSongUnlockLevels.
    /// </summary>
    private static string[] SoundClipNames = { 
                                         "invalid",
                                         "sngcar_a",
                                         "sngcar_i",
                                         "sngcar_j",
                                         "sngcar_b",
                                         "sngcar_c",
                                         "sngcar_d",
                                         "sngcar_e",
                                         "sngcar_f",
                                         "sngcar_g",
                                         "sngcar_h"
                                       };
    /// <summary>
    /// Clip suffixes indexed by (int)SegmentType: Intro, Verse, Chorus, Break, End.
    /// </summary>
    private static string[] SegmentStrings = { "_intr", "_vers", "_chrs", "_brk", "_out" };
    /// <summary>
    /// Indexed by (int)SingerSongType. It decides the segment length, the isFast animation
    /// parameter and IsCurrentSongFast.
    /// </summary>
    private static bool[] IsSongFast = { false, true, true, true, true, true, false, true, true, false, true };

    /// <summary>
    /// Maps a song to its performance trick; any song without a case, Invalid included, yields
    /// PerformanceTricks.Invalid. RequestAutonomousShowInteraction does the inverse mapping.
    /// </summary>
    public static PerformanceTricks GetPerformanceTricksFromSongType(SingerSongType type)
    {
      PerformanceTricks returnedTrick = PerformanceTricks.Invalid;
      switch (type)
      {
        case SingerSongType.ThreeChordRock:
          returnedTrick = PerformanceTricks.SongThreeChordRock;
          break;
        case SingerSongType.Disco:
          returnedTrick = PerformanceTricks.SongDisco;
          break;
        case SingerSongType.Boonitz:
          returnedTrick = PerformanceTricks.SongDueChaChaBoonitz;
          break;
        case SingerSongType.RockBallad:
          returnedTrick = PerformanceTricks.SongRockBallad;
          break;
        case SingerSongType.CountryPopBallad:
          returnedTrick = PerformanceTricks.SongCountryPopBallad;
          break;
        case SingerSongType.Rock:
          returnedTrick = PerformanceTricks.SongRock;
          break;
        case SingerSongType.LoungeJazz:
          returnedTrick = PerformanceTricks.SongLoungeJazz;
          break;
        case SingerSongType.HipHop:
          returnedTrick = PerformanceTricks.SongHipHop;
          break;
        case SingerSongType.PowerBallad:
          returnedTrick = PerformanceTricks.SongPowerBallad;
          break;
        case SingerSongType.PopDance:
          returnedTrick = PerformanceTricks.SongPopDance;
          break;
        default:
          break;
      }
      return returnedTrick;
    }
    /// <summary>
    /// The result is stored as the singer's last performed segment by SongSegment.Run.
    /// </summary>
    public static PerformanceTricks GetPerformanceTricksFromSongSegmentType(SegmentType type)
    {
      PerformanceTricks returnedTrick = PerformanceTricks.Invalid;
      switch (type)
      {
        case SegmentType.Intro:
          {
            returnedTrick = PerformanceTricks.SongIntro;
            break;
          }
        case SegmentType.Verse:
          {
            returnedTrick = PerformanceTricks.SongVerse;
            break;
          }
        case SegmentType.Chorus:
          {
            returnedTrick = PerformanceTricks.SongChorus;
            break;
          }
        case SegmentType.Break:
          {
            returnedTrick = PerformanceTricks.SongBreak;
            break;
          }
        case SegmentType.End:
          {
            returnedTrick = PerformanceTricks.SongEnd;
            break;
          }
        default:
          break;
      }
      return returnedTrick;
    }

    /// <summary>
    /// PerformSong's callback doubles this length to decide when to queue the End segment.
    /// </summary>
    public static float GetSongSegmentLength(SingerSongType currentSong)
    {
      if (SingerCareer.IsSongFast[(int)currentSong])
      {
        return SingerCareer.kFastSongSegmentLength;
      }
      else
      {
        return SingerCareer.kSlowSongSegmentLength;
      }
    }
    /// <summary>
    /// Builds the name from base name, arrangement, segment suffix and sex. With a null gig, which
    /// NPC singers always pass, indices up to 6 use _arra and higher ones _arrb. With a gig,
    /// indices up to 8 use _arrc for GigBigShow, _arrb for GigHangout or GigPrivate and _arra
    /// otherwise; higher indices use _arra for GigBigShow and _arrb otherwise. Example: index 2, no
    /// gig, Verse, male gives sngcar_i_arra_vers_m.
    /// </summary>
    private static string GetSongClipName(SingerSongType songIndex, SegmentType segment, bool isFemale, Gig gig)
    {
      string album;
      if (gig == null)
      {
        if ((int)songIndex <= 6)
        {
          album = "_arra";
        }
        else
        {
          album = "_arrb";
        }
      }
      else
      {
        if ((int)songIndex <= 8)
        {
          if (gig.Id == JobId.GigBigShow)
          {
            album = "_arrc";
          }
          else if (gig.Id == JobId.GigHangout || gig.Id == JobId.GigPrivate)
          {
            album = "_arrb";
          }
          else
          {
            album = "_arra";
          }
        }
        else
        {
          if (gig.Id == JobId.GigBigShow)
          {
            album = "_arra";
          }
          else
          {
            album = "_arrb";
          }
        }
      }
      return SingerCareer.SoundClipNames[(int)songIndex] + album + SingerCareer.SegmentStrings[(int)segment] + (isFemale ? "_f" : "_m");
    }

    /// <summary>
    /// SingagramTypeNames is indexed by (int)SingAGrams. VoiceStrings is indexed by the voice,
    /// which callers take from the Sim's VoiceVariation, so only voices 0 to 2 have a letter.
    /// </summary>
    private static string[] SingagramTypeNames = { "celebrate_", "cheer_", "romantic_", "special_" };
    private static string[] VoiceStrings = { "a", "b", "c" };
    /// <summary>
    /// The instance form passes the career level, so successes switch to the b_ clips once
    /// kImprovedSingagramLevel is reached.
    /// </summary>
    internal string GetSingagramClipName(SingerCareer.SingAGrams type, bool success, bool isFemale, int voice)
    {
      return SingerCareer.GetSingAGramClip(type, success, isFemale, voice, this.Level);
    }
    public static string GetSingAGramClip(SingerCareer.SingAGrams type, bool success, bool isFemale, int voice)
    {
      return GetSingAGramClip(type, success, isFemale, voice, 0);
    }
    /// <summary>
    /// Builds singagram_ + type + suc_ or fail_ + a_ or b_ + f or m + voice letter, and failures
    /// always use a_. Example: Celebration, success, female, voice 1, at or above the threshold
    /// gives singagram_celebrate_suc_b_fb.
    /// </summary>
    public static string GetSingAGramClip(SingerCareer.SingAGrams type, bool success, bool isFemale, int voice, int level)
    {
      string name = "singagram_" + SingagramTypeNames[(int)type];
      if (success)
      {
        name += "suc_";
      }
      else
      {
        name += "fail_";
      }
      if (!success || level < kImprovedSingagramLevel)
      {
        name += "a_";
      }
      else
      {
        name += "b_";
      }
      if (isFemale)
      {
        name += "f";
      }
      else
      {
        name += "m";
      }
      name += VoiceStrings[voice];
      return name;
    }
    #endregion

    #region Overrides

    public override SkillNames GetAssociatedSkill()
    {
      return SkillNames.Entertainer;
    }
    public override CommodityKind GetAssociatedCommodityKind()
    {
      return CommodityKind.SkillEntertainer;
    }
    /// <summary>
    /// Example: a Diva who is also Clumsy gets 0.2 - 0.2 = 0; a NaturalBornPerformer who is also a
    /// SocialButterfly gets 0.4. SetSkillModifier in PerformSong and SingAGram applies the result
    /// to the SkillEntertainer commodity's update multiplier.
    /// </summary>
    public override float GetSkillModifier()
    {
      float bonus = 0f;
      for (int i = 0; i < kPositiveTraits.Length; ++i)
      {
        if (this.OwnerSim.TraitManager.HasElement(kPositiveTraits[i]))
        {
          bonus += kPositiveBonuses[i];
        }
      }
      for (int i = 0; i < kNegativeTraits.Length; ++i)
      {
        if (this.OwnerSim.TraitManager.HasElement(kNegativeTraits[i]))
        {
          bonus += kNegativeBonuses[i];
        }
      }
      return bonus;
    }

    public override bool IsActiveCareerAvailable()
    {
      return true;
    }
    /// <summary>
    /// Days off are updated before the abort check, so they change even on days the rest of the
    /// start-of-day logic is skipped. The sing-a-gram intro notification appears on the first
    /// workday start that gets past that check.
    /// </summary>
    protected override void RegularWorkDayStartAlarmHandler()
    {
        this.UpdateDaysOff();
        if (this.ShouldAbortStartOfDayLogic)
        {
            return;
        }
        if(mHasShownSingagramIntroTNS == false)
        {
          this.OwnerSim.ShowTNSIfSelectable(SingerCareer.SingerLocalizeString("SingagramIntro"), StyledNotification.NotificationStyle.kGameMessagePositive);
          mHasShownSingagramIntroTNS = true;
        }
        base.RegularWorkDayStartAlarmHandler();
    }
    /// <summary>
    /// Clears any sing-a-gram job held in mCurrentJob before the base handler runs, so CurrentJob
    /// and IsAtWork fall back to the base career.
    /// </summary>
    protected override void RegularWorkDayEndAlarmHandler()
    {
      this.mCurrentJob = null;
      base.RegularWorkDayEndAlarmHandler();
    }
    /// <summary>
    /// Lists every song value from ThreeChordRock to PopDance, with a guitar variant where
    /// kSongCanUseGuitar allows, plus the Verse, Chorus and End segments. The definitions' own
    /// Tests decide which of them are offered.
    /// </summary>
    public override List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target)
    {
      List<InteractionObjectPair> proxyIOPs = new List<InteractionObjectPair>();
      for (SingerSongType song = SingerSongType.ThreeChordRock; song <= SingerSongType.PopDance; ++song)
      {
        proxyIOPs.Add(new InteractionObjectPair(new PerformSong.Definition(song, false), target));
        if (kSongCanUseGuitar[(int)song])
        {
          proxyIOPs.Add(new InteractionObjectPair(new PerformSong.Definition(song, true), target));
        }
      }
      proxyIOPs.Add(new InteractionObjectPair(new SongSegment.Definition(SegmentType.Verse), target));
      proxyIOPs.Add(new InteractionObjectPair(new SongSegment.Definition(SegmentType.Chorus), target));
      proxyIOPs.Add(new InteractionObjectPair(new SongSegment.Definition(SegmentType.End), target));
      return proxyIOPs;
    }

    /// <summary>
    /// Only the four sing-a-gram job ids produce a job here; every other id yields null.
    /// </summary>
    protected override Job CreateJob(JobCreationSpec spec)
    {
      switch(spec.mJobId)
      {
        case JobId.SingagramCelebration:
        case JobId.SingagramCheerUp:
        case JobId.SingagramRomantic:
        case JobId.SingagramYouAreSpecial:
          return new SingagramJob(spec);
        default:
          return null;
      }
    }

    public static Job CreateJob(SingagramCreationSpec spec)
    {
      return new SingagramJob(spec);
    }

    /// <summary>
    /// Becoming selectable and taking a new job both register the shared event listener; after the
    /// first registration AddEventListeners does nothing.
    /// </summary>
    public override void OnOwnerBecameSelectable()
    {
      base.OnOwnerBecameSelectable();
      AddEventListeners();
    }

    public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
    {
      base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
      AddEventListeners();
    }

    /// <summary>
    /// A sing-a-gram job routes with GoToSingagram bound to that job; every other job uses the
    /// standard go-to-location interaction.
    /// </summary>
    public override InteractionDefinition GetInteractionToTakeSimToJobLocation(Job job)
    {
      if(job is SingagramJob)
      {
        return new GoToSingagram.Definition(job as SingagramJob);
      }
      return GoToOccupationJobLocation.Singleton;
    }

    /// <summary>
    /// Sing-a-gram job in progress. SetCurrentSingagram sets it, and RemoveJob or the work-day end
    /// handler clears it. While set, it overrides the base CurrentJob and makes IsAtWork report
    /// true.
    /// </summary>
    private Job mCurrentJob = null;
    public override Job CurrentJob
    {
      get
      {
        return (mCurrentJob != null) ? mCurrentJob : base.CurrentJob;
      }
    }

    /// <summary>
    /// The setter only writes the base value, so while mCurrentJob is set the getter still reports
    /// true whatever was assigned.
    /// </summary>
    public override bool IsAtWork
    {
      get
      {
        return (mCurrentJob != null) ? true : base.IsAtWork;
      }
      set
      {
        base.IsAtWork = value;
      }
    }

    public override string LocalizedPieMenuLabel
    {
      get
      {
        return SingerPieMenuLabel;
      }
    }

    public override string StageIdleJazzGraph
    {
      get
      {
        return "SingerStageIdle";
      }
    }

    /// <summary>
    /// The job tracker is hidden and then shown again after the current job is replaced, leaving it
    /// visible.
    /// </summary>
    public void SetCurrentSingagram(Job job)
    {
      mCurrentJob = job;
      SimDisplay.JobTrackerVisibility = false;
      SimDisplay.JobTrackerVisibility = true;
    }
    /// <summary>
    /// Clears mCurrentJob only when the job being removed is the one in progress, then lets the
    /// base class remove it.
    /// </summary>
    public override bool RemoveJob(Job job, bool bCleanup)
    {
        if (mCurrentJob == job)
        {
            mCurrentJob = null;
        }
        return base.RemoveJob(job, bCleanup);
    }
    /// <summary>
    /// Queues an autonomous PerformSong at CriticalNPCBehavior priority, with the song index the
    /// singleton definition carries.
    /// </summary>
    public override bool PushAutonomousShowInteractionInternal(IGameObject target)
    {
      PerformSong performSong = PerformSong.Singleton.CreateInstance(target, OwnerSim,
                new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true)
                as PerformSong;
      performSong.SetAutonomous();
      return OwnerSim.InteractionQueue.Add(performSong);
    }
    /// <summary>
    /// Converts the requested trick back to a song. Tricks without a case leave
    /// SingerSongType.Invalid, which makes PerformSong.Run pick the least-performed unlocked song.
    /// </summary>
    public override bool RequestAutonomousShowInteraction(PerformanceTricks trick, IGameObject target)
    {
      PerformSong performSong = PerformSong.Singleton.CreateInstance(target, OwnerSim,
                new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true)
                as PerformSong;
      SingerSongType targetSong = SingerSongType.Invalid;
      switch(trick)
      {
        case PerformanceTricks.SongThreeChordRock:
          targetSong = SingerSongType.ThreeChordRock;
          break;
        case PerformanceTricks.SongRockBallad:
          targetSong = SingerSongType.RockBallad;
          break;
        case PerformanceTricks.SongCountryPopBallad:
          targetSong = SingerSongType.CountryPopBallad;
          break;
        case PerformanceTricks.SongRock:
          targetSong = SingerSongType.Rock;
          break;
        case PerformanceTricks.SongLoungeJazz:
          targetSong = SingerSongType.LoungeJazz;
          break;
        case PerformanceTricks.SongHipHop:
          targetSong = SingerSongType.HipHop;
          break;
        case PerformanceTricks.SongPowerBallad:
          targetSong = SingerSongType.PowerBallad;
          break;
        case PerformanceTricks.SongPopDance:
          targetSong = SingerSongType.PopDance;
          break;
        case PerformanceTricks.SongDisco:
          targetSong = SingerSongType.Disco;
          break;
        case PerformanceTricks.SongDueChaChaBoonitz:
          targetSong = SingerSongType.Boonitz;
          break;
      }
      performSong.mSongIndex = targetSong;
      performSong.SetAutonomous();
      return OwnerSim.InteractionQueue.Add(performSong);
    }
    /// <summary>
    /// Only Sims in the Proprietor role can become customers, and the base checks must pass as
    /// well.
    /// </summary>
    public override bool CanCreateRandomJobForCustomer(Sim target)
    {
      return target.SimDescription.HasActiveRole && target.SimDescription.AssignedRole.Type == Role.RoleType.Proprietor && base.CanCreateRandomJobForCustomer(target);
    }

    /// <summary>
    /// Indexes SingerShowBuffs by the result value.
    /// </summary>
    public override BuffNames GetShowFinishedBuff(PerformanceMeter.PerformanceResult quality)
    {
      return this.SingerShowBuffs[(int)quality];
    }

    public override List<string> ActiveJobExtraInfo()
    {
      SingagramJob singagram = CurrentJob as SingagramJob;
      if(singagram != null)
      {
        return new List<string>{SingerCareer.SingerLocalizeString("TargetLabel") + "\n" + singagram.Target.FullName};
      }
      return base.ActiveJobExtraInfo();
    }

    public override EventTypeId PerformForTipsEventId { get { return EventTypeId.kPerformForTipsAsSinger; } }

    /// <summary>
    /// Requires the career level to reach the trick tuning's PerformForTipsMinCareerLevel.
    /// </summary>
    public override bool CanPerformTips ()
    {
        if (this.CareerLevel < Tuning.PerformForTipsMinCareerLevel)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Perform-for-tips offers singers only the two boom box tricks.
    /// </summary>
    public override List<PerformanceTricks> GetPossibleTricksList()
    {
        return new List<PerformanceTricks> { PerformanceTricks.BoomBoxBump, PerformanceTricks.BoomBoxFunk };
    }
    
    public bool RandomRareSuccess(PerformanceTricks trick)
    {
        return false;
    }

    /// <summary>
    /// Refuses a buyer who bought within the last kSellAlbumCooldown Sim hours. Otherwise it
    /// replaces that buyer's entry with the current time and returns true, so a true result also
    /// starts the next cooldown. A buyer with no entry is always accepted.
    /// </summary>
    public bool DecideWhetherToBuyAlbum(Sim singer, Sim buyer)
    {
      if(mLastPurchaseTimes.ContainsKey(buyer.SimDescription.SimDescriptionId))
      {
        if(SimClock.ElapsedTime(TimeUnit.Hours, mLastPurchaseTimes[buyer.SimDescription.SimDescriptionId]) < kSellAlbumCooldown)
        {
          return false;
        }
        mLastPurchaseTimes.Remove(buyer.SimDescription.SimDescriptionId);
      }
      mLastPurchaseTimes.Add(buyer.SimDescription.SimDescriptionId, SimClock.CurrentTime());
      return true;
    }

    /// <summary>
    /// Registers one shared SingerEventListener for every event in the four sing-a-gram event
    /// arrays. This only happens while sSingerEventListener is null, so across all singer careers
    /// it happens once until ClearEventListeners resets the field.
    /// </summary>
    private void AddEventListeners()
    {
      if(sSingerEventListener == null)
      {
        sSingerEventListener = new SingerEventListener();
        for(int index = 0; index < kCelebrationEvents.Length; ++index)
        {
          EventTracker.AddListener(kCelebrationEvents[index], sSingerEventListener.ProcessEvent);
        }
        for(int index = 0; index < kCheerUpEvents.Length; ++index)
        {
          EventTracker.AddListener(kCheerUpEvents[index], sSingerEventListener.ProcessEvent);
        }
        for(int index = 0; index < kRomanticEvents.Length; ++index)
        {
          EventTracker.AddListener(kRomanticEvents[index], sSingerEventListener.ProcessEvent);
        }
        for(int index = 0; index < kYouAreSpecialEvents.Length; ++index)
        {
          EventTracker.AddListener(kYouAreSpecialEvents[index], sSingerEventListener.ProcessEvent);
        }
      }
    }

    public static void ClearEventListeners()
    {
      sSingerEventListener = null;
    }

    /// <summary>
    /// True only when a PerformSong is queued and no end is pending. A PerformSong with
    /// mEndSegmentInQueue set, or any queued SongSegment of type End, makes it return false at
    /// once. SongSegment.Definition.Test uses this to stop new segments once a song is ending.
    /// </summary>
    public static bool IsPerformingSongThatIsNotEnding(Sim a)
    {
      bool isPerforming = false;
      foreach (InteractionInstance ii in a.InteractionQueue.InteractionList)
      {
        PerformSong performSong = ii as PerformSong;
        if (performSong != null)
        {
          isPerforming = true;
          if (performSong.mEndSegmentInQueue)
          {
            return false;
          }
        }
        SongSegment segment = ii as SongSegment;
        if (segment != null && segment.mType == SegmentType.End)
        {
          return false;
        }
      }
      return isPerforming;
    }

    /// <summary>
    /// Any value without a case, None included, maps to the failure task.
    /// </summary>
    internal static TaskId GetTaskIdFromSingAGramType(SingAGrams gram)
    {
      switch (gram)
      {
        case SingAGrams.Celebration:
          return TaskId.PerformSingagramCelebration;
        case SingAGrams.CheerUp:
          return TaskId.PerformSingagramCheerUp;
        case SingAGrams.Romantic:
          return TaskId.PerformSingagramRomantic;
        case SingAGrams.YouAreSpecial:
          return TaskId.PerformSingagramYouAreSpecial;
        default:
          return TaskId.PerformSingagramFailure;
      }
    }

    /// <summary>
    /// This mapping and GetSingAGramFromJobId are inverses over the four types; unmatched values
    /// give JobId.Invalid or SingAGrams.None.
    /// </summary>
    internal static JobId GetJobIdFromSingAGramType(SingAGrams gram)
    {
      switch (gram)
      {
        case SingAGrams.Celebration:
          return JobId.SingagramCelebration;
        case SingAGrams.CheerUp:
          return JobId.SingagramCheerUp;
        case SingAGrams.Romantic:
          return JobId.SingagramRomantic;
        case SingAGrams.YouAreSpecial:
          return JobId.SingagramYouAreSpecial;
        default:
          return JobId.Invalid;
      }
    }

    internal static SingAGrams GetSingAGramFromJobId(JobId id)
    {
      switch (id)
      {
        case JobId.SingagramCelebration:
          return SingAGrams.Celebration;
        case JobId.SingagramCheerUp:
          return SingAGrams.CheerUp;
        case JobId.SingagramRomantic:
          return SingAGrams.Romantic;
        case JobId.SingagramYouAreSpecial:
          return SingAGrams.YouAreSpecial;
        default:
          return SingAGrams.None;
      }
    }

    /// <summary>
    /// Every Sim on the lot except the actor who is teen or older; SingAGram's picker offers these
    /// when the performer targets themself.
    /// </summary>
    public static List<Sim> GetPotentialListeners(Sim Actor, Lot targetLot)
    {
      List<Sim> listeners = new List<Sim>();
      foreach (Sim sim in targetLot.GetSims())
      {
        if (sim != Actor && sim.SimDescription.TeenOrAbove)
        {
          listeners.Add(sim);
        }
      }
      return listeners;
    }

    /// <summary>
    /// Loads the Objects table of SingAGramGiftData into mGifts; PutGiftInTargetInventory needs it
    /// loaded before a Celebration can succeed.
    /// </summary>
    public static void GetSingAGramGifts()
    {
      XmlDbData data = XmlDbData.ReadData("SingAGramGiftData");
      data.Tables.TryGetValue("Objects", out mGifts);
    }

    public static void Shutdown()
    {
      mGifts = null;
    }

    /// <summary>
    /// The single listener shared by all singer careers; AddEventListeners creates it and
    /// ClearEventListeners drops it.
    /// </summary>
    private static SingerEventListener sSingerEventListener = null;
    private class SingerEventListener
    {
      /// <summary>
      /// Turns a life event into a sing-a-gram job. The subject comes from the event's
      /// SimDescription, or else from its actor. The event id picks the type, the spawn hour and a
      /// localized job name. A random eligible singer in the active household then gets the job at
      /// the subject's home lot, either now or at the spawn hour. Keep is returned on every path,
      /// so the listener stays registered.
      /// </summary>
      public ListenerAction ProcessEvent(Event e)
      {
        JobId jobid = JobId.Invalid;
        SimDescription description = null;
        SimDescriptionEvent sde = e as SimDescriptionEvent;
        SingAGrams singagram = SingAGrams.None;
        float spawnHour = 0f;
        string name = null;
        if(sde != null)
        {
          description = sde.SimDescription;
        }
        else if(e.Actor != null)
        {
          description = (e.Actor as Sim).SimDescription;
        }
        // Subjects that are missing, children or younger, or not human get no sing-a-gram.
        if(description == null || description.ChildOrBelow || !description.IsHuman)
        {
          return ListenerAction.Keep;
        }
        for(int index = 0; index < SingerCareer.kCelebrationEvents.Length; ++index)
        {
          if(e.Id == SingerCareer.kCelebrationEvents[index])
          {
            jobid = JobId.SingagramCelebration;
            singagram = SingAGrams.Celebration;
            spawnHour = kCelebrationSpawnTimes[index];
            // The event's enum name is the string key, the subject's full name fills the text, and
            // the gendered form follows the subject.
            name = SingerCareer.SingerLocalizeString(description.IsFemale, kCelebrationEvents[index].ToString(), new object[]{description.FullName});
          }
        }
        for(int index = 0; index < SingerCareer.kCheerUpEvents.Length; ++index)
        {
          if(e.Id == SingerCareer.kCheerUpEvents[index])
          {
            jobid = JobId.SingagramCheerUp;
            singagram = SingAGrams.CheerUp;
            spawnHour = kCheerUpSpawnTimes[index];
            name = SingerCareer.SingerLocalizeString(description.IsFemale, kCheerUpEvents[index].ToString(), new object[]{description.FullName});
          }
        }
        for(int index = 0; index < SingerCareer.kRomanticEvents.Length; ++index)
        {
          if(e.Id == SingerCareer.kRomanticEvents[index])
          {
            jobid = JobId.SingagramRomantic;
            singagram = SingAGrams.Romantic;
            spawnHour = kRomanticSpawnTimes[index];
            name = SingerCareer.SingerLocalizeString(description.IsFemale, kRomanticEvents[index].ToString(), new object[]{description.FullName});
          }
        }
        for(int index = 0; index < SingerCareer.kYouAreSpecialEvents.Length; ++index)
        {
          if(e.Id == SingerCareer.kYouAreSpecialEvents[index])
          {
            jobid = JobId.SingagramYouAreSpecial;
            singagram = SingAGrams.YouAreSpecial;
            spawnHour = kYouAreSpecialSpawnTimes[index];
            name = SingerCareer.SingerLocalizeString(description.IsFemale, kYouAreSpecialEvents[index].ToString(), new object[]{description.FullName});
          }
        }
        // A job is only created when the subject has a home lot with a nonzero id and an active
        // household exists to supply a singer.
        if(jobid != JobId.Invalid && description != null && description.LotHome != null && description.LotHome.LotId != 0 && Household.ActiveHousehold != null)
        {
          List<SingerCareer> singerCareers = new List<SingerCareer>();
          foreach(Sim sim in Household.ActiveHousehold.Sims)
          {
            if(sim.Occupation is SingerCareer)
            {
              SingerCareer singer = sim.Occupation as SingerCareer;
              // The subject never sings to themself, and the singer must reach the chosen type's
              // level: with the defaults 1 for Celebration and CheerUp, 2 for Romantic and 3 for
              // YouAreSpecial.
              if(sim.SimDescription.SimDescriptionId != description.SimDescriptionId && singer.mLevel >= singer.mLevelToLearn[(int)singagram])
              {
                singerCareers.Add(singer);
              }
            }
          }
          if(singerCareers.Count > 0)
          {
            // One eligible singer is chosen at random; the spec carries the subject's home lot,
            // the subject and the localized name.
            SingagramCreationSpec creationSpec = new SingagramCreationSpec(RandomUtil.GetRandomObjectFromList(singerCareers) as SingerCareer, jobid,
                              description.LotHome.LotId, description, name);
            SingagramSpawner spawner = new SingagramSpawner(creationSpec);
            // A spawn hour of 0 means at once. Otherwise a persisted one-shot alarm fires at that
            // hour today, or tomorrow if the current hour is already past it.
            if(spawnHour == 0f)
            {
              spawner.Spawn();
            }
            else
            {
              AlarmManager.Global.AddAlarmDayNonRepeating(spawnHour, ((SimClock.Hours24 > spawnHour) ? SimClock.DayAfter(SimClock.CurrentDayOfWeek) : SimClock.CurrentDayOfWeek), new AlarmTimerCallback(spawner.Spawn), "Spawn Singagram", AlarmType.AlwaysPersisted, null);
            }
          }
        }
        return ListenerAction.Keep;
      }
    }
    public sealed class TalkAboutVocalSkills : SocialInteractionA
    {
      /// <summary>
      /// The singleton has an empty menu path; AddInteractions builds the real entries with the
      /// career's socialization submenu as their path.
      /// </summary>
      public static readonly InteractionDefinition Singleton = new TalkAboutVocalSkills.Definition("Talk About Vocal Skills", "");
      public override void Cleanup()
      {
        base.Cleanup();
      }
      private sealed class Definition : SocialInteractionA.Definition
      {
        public Definition()
        {
        }
        public Definition(string text, string path) : base(text, new string[]{path}, null, false)
        {
        }
        /// <summary>
        /// Adds two entries of this same social, with the texts Talk About Vocal Skills and Sell
        /// Album, under the career's socialization submenu; the text given to each definition is
        /// what sets them apart.
        /// </summary>
        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
        {
          if (actor.Occupation is SingerCareer)
          {
            string songmenulabel = actor.OccupationAsPerformanceCareer.SocializationTextTopLevel + Localization.Ellipsis;
            results.Add(new InteractionObjectPair(new TalkAboutVocalSkills.Definition("Talk About Vocal Skills", songmenulabel), iop.Target));
            results.Add(new InteractionObjectPair(new TalkAboutVocalSkills.Definition("Sell Album", songmenulabel), iop.Target));
          }
        }
        /// <summary>
        /// Both Sims need postures that allow normal socials. The target must not need greeting or
        /// be in a service that blocks socializing, and the actor must be a singer before the base
        /// social test runs.
        /// </summary>
        protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          if (!a.Posture.AllowsNormalSocials())
          {
            return false;
          }
          if (!target.Posture.AllowsNormalSocials())
          {
            return false;
          }
          if (a.NeedsToBeGreeted(target))
          {
            return false;
          }
          if (SocialComponent.IsInServicePreventingSocialization(target))
          {
            return false;
          }
          return a.Occupation is SingerCareer && base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
        }
      }
    }

    /// <summary>
    /// The song itself. Run sets up the stage, guitar or microphone, the state machine and the
    /// sound array on the singer, then loops until mForceExit is set. AnimationFinishedCallback
    /// advances the song one segment or boost at a time.
    /// </summary>
    public sealed class PerformSong : Interaction<Sim, IGameObject>
    {
      public static readonly InteractionDefinition Singleton = new PerformSong.Definition();

      public sealed class Definition : InteractionDefinition<Sim, IGameObject, PerformSong>, IUsableDuringShow
      {
        private SingerSongType mSongIndex;
        public Definition()
        {
        }
        public Definition(SingerSongType song, bool useGuitar)
        {
          this.mSongIndex = song;
          this.mUseGuitar = useGuitar;
        }
        /// <summary>
        /// A guitar is attached here only when the actor carries exactly one. With more,
        /// PopulatePieMenuPicker shows a guitar picker and Run takes the chosen one through
        /// GetSelectedObject.
        /// </summary>
        protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
        {
          PerformSong performSong = new PerformSong();
          performSong.mSongIndex = this.mSongIndex;
          if (this.mUseGuitar)
          {
            List<IGuitar> guitars = parameters.Actor.Inventory.FindAll<IGuitar>();
            if (guitars.Count == 1)
            {
              performSong.mGuitar = guitars[0];
            }
          }
          performSong.Init(ref parameters);
          return performSong;
        }
        /// <summary>
        /// Singers only. A Sim target must be the actor, a show controller needs a running show,
        /// and only one PerformSong may be queued. The song's unlock level must be reached, and a
        /// guitar variant needs at least one guitar in the inventory.
        /// </summary>
        protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          if (!(a.Occupation is SingerCareer))
          {
            return false;
          }
          if (target is Sim && a != target)
          {
            return false;
          }
          if (target is IShowController && !a.OccupationAsPerformanceCareer.IsPerformingAShow)
          {
            return false;
          }
          if (a.InteractionQueue.HasInteractionOfType(PerformSong.Singleton))
          {
            return false;
          }
          if (a.Occupation.Level < SingerCareer.kSongUnlockLevels[(int)this.mSongIndex])
          {
            return false;
          }
          List<IGuitar> guitars = a.Inventory.FindAll<IGuitar>();
          return !mUseGuitar || guitars.Count >= 1;
        }
        /// <summary>
        /// Adds the same song list as GetAllProxyInteractions, for singer actors only.
        /// </summary>
        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
        {
          SingerCareer singer = actor.Occupation as SingerCareer;
          if (singer != null)
          {
            for (SingerSongType song = SingerSongType.ThreeChordRock; song <= SingerSongType.PopDance; ++song)
            {
                 results.Add(new InteractionObjectPair(new PerformSong.Definition(song, false), target));
                 if (kSongCanUseGuitar[(int)song])
                 {
                   results.Add(new InteractionObjectPair(new PerformSong.Definition(song, true), target));
                 }
            }
          }
        }
        /// <summary>
        /// Guitar variants appear under their own PerformSongWithGuitar submenu inside the singer
        /// menu.
        /// </summary>
        public override string[] GetPath(bool isFemale)
        {
          if (this.mUseGuitar)
          {
            return new string[]{ 
                                                           SingerCareer.SingerPieMenuLabel, 
                                                           SingerCareer.SingerLocalizeString("PerformSongWithGuitar") + Localization.Ellipsis
                            };
          }
          else
          {
            return new string[]{ 
                                                           SingerCareer.SingerPieMenuLabel, 
                                                           SingerCareer.SingerLocalizeString("PerformSong") + Localization.Ellipsis
                            };
          }
        }
        protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
        {
          return SingerCareer.SingerLocalizeString(this.mSongIndex.ToString());
        }
        private bool mUseGuitar;

        /// <summary>
        /// With two or more guitars in the inventory, builds a single-selection picker with one row
        /// per guitar, showing its thumbnail and catalog name; otherwise the base picker is used.
        /// </summary>
        public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
        {
            List<IGuitar> guitars = parameters.Actor.Inventory.FindAll<IGuitar>();
            if (guitars.Count > 1)
            {
                NumSelectableRows = 1;
                headers = new List<ObjectPicker.HeaderInfo>();
                listObjs = new List<ObjectPicker.TabInfo>();

                headers.Add(new ObjectPicker.HeaderInfo("Gameplay/PerformanceCareers/SingerCareer/ChooseGuitar:Header", "Gameplay/PerformanceCareers/SingerCareer/ChooseGuitar:HeaderTooltip", 500));

                List<ObjectPicker.RowInfo> Rows = new List<ObjectPicker.RowInfo>();

                foreach (IGuitar g in parameters.Actor.Inventory.FindAll<IGuitar>())
                {
                    List<ObjectPicker.ColumnInfo> col = new List<ObjectPicker.ColumnInfo>();
                    col.Add(new ObjectPicker.ThumbAndTextColumn((g as GameObject).GetThumbnailKey(), (g as GameObject).CatalogName));
                    ObjectPicker.RowInfo row = new ObjectPicker.RowInfo(g, col);
                    Rows.Add(row);
                }
                ObjectPicker.TabInfo tabInfo = new ObjectPicker.TabInfo("guitarRowImageName", StringTable.GetLocalizedString("Gameplay/PerformanceCareers/SingerCareer/ChooseGuitar:TabText"), Rows);
                listObjs.Add(tabInfo);
            }
            else
            {
                base.PopulatePieMenuPicker(ref parameters, out listObjs, out headers, out NumSelectableRows);
            }
        }
      }

      /// <summary>
      /// One icon per song; Boonitz and any value without a case fall to the generic perform-song
      /// icon.
      /// </summary>
      public override ThumbnailKey GetIconKey()
      {
        ThumbnailKey key = ThumbnailKey.kInvalidThumbnailKey;
        switch(this.mSongIndex)
        {
          case SingerSongType.ThreeChordRock:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_fast_rock", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
            break;
          case SingerSongType.Disco:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_perform_song", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
            break;
          case SingerSongType.RockBallad:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_rock_ballad", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
            break;
          case SingerSongType.CountryPopBallad:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_country_pop_ballad", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
            break;
          case SingerSongType.Rock:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_classic_rock", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
            break;
          case SingerSongType.LoungeJazz:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_vegas_lounge_jazz", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
            break;
          case SingerSongType.HipHop:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_hip_hop", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
            break;
          case SingerSongType.PowerBallad:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_pop_ballad", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
            break;
          case SingerSongType.PopDance:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_pop_dance", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
            break;
          default:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_perform_song", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
            break;
        }
        return key;
      }

      public override string GetInteractionName()
      {
        return SingerLocalizeString("Performsong");
      }
      /// <summary>
      /// Unlike the definition's Test, this also lets an NPC with the Singer service run the song.
      /// </summary>
      public override bool Test()
      {
        if (!(Actor.Occupation is SingerCareer) && !(Actor.Service is Singer))
        {
          return false;
        }
        if (Target is IShowController && !Actor.OccupationAsPerformanceCareer.IsPerformingAShow)
        {
          return false;
        }
        return true;
      }
      /// <summary>
      /// The order of steps matters. The stage kit or fallback jig is reached before StandardEntry,
      /// and the guitar goes into the inventory before entry and comes out after it. The song,
      /// state machine and sound array are stored on the singer before the loop, so SongSegment and
      /// the callback can find them, and Cleanup later disposes them. Run returns false when the
      /// jig, guitar pickup or sound start fails.
      /// </summary>
      protected override bool Run()
      {
        // mStartTime is the tick count that the callback's kMaxSongLength check measures from.
        mForceExit = false;
        mStartTime = SimClock.CurrentTicks;
        if(mGuitar == null)
        {
          mGuitar = GetSelectedObject() as IGuitar;
        }
        // No front stage kit is looked up while performing for tips; otherwise the target kit is
        // used, or else the first unused kit in the actor's room.
        if (!(Actor.CurrentInteraction is PerformanceCareer.PerformerPerformForTips))
        {

          if (Target is IFrontStageKit)
          {
            mFrontStageKit = Target as IFrontStageKit;
          }
          else
          {
            List<IFrontStageKit> kits = Actor.LotCurrent.GetObjectsInRoom<IFrontStageKit>(Actor.RoomId);
            foreach (IFrontStageKit kit in kits)
            {
              if (!kit.InUse)
              {
                mFrontStageKit = kit as IFrontStageKit;
                break;
              }
            }
          }
        }
        // If the actor cannot reach the kit's routing slot, the kit is dropped and the song goes
        // on without it.
        if(mFrontStageKit != null && !Actor.RouteToSlot(mFrontStageKit, Slot.RoutingSlot_0))
        {
            mFrontStageKit = null;
        }
        if(mFrontStageKit != null)
        {
            mFrontStageKit.AddToUseList(Actor);
        }
        SingerCareer singer = Actor.Occupation as SingerCareer;
        Singer npcSinger = Actor.Service as Singer;

        // A player singer with no kit and no running show sings on an invisible one-person jig
        // placed nearby. If no spot is found or the route fails, the song does not start.
        if (mFrontStageKit == null && npcSinger == null && !(Actor.OccupationAsPerformanceCareer.IsPerformingAShow))
        {
            if (!(Actor.CurrentInteraction is PerformanceCareer.PerformerPerformForTips))
            {
                mJig = GlobalFunctions.CreateObject("kitFrontStage_Sing_Jig", ProductVersion.EP7, Vector3.OutOfWorld, 0, Vector3.UnitZ, "Sims3.Gameplay.Core.SocialJigOnePerson") as SocialJigOnePerson;
                Vector3 position = Actor.Position;
                Vector3 angle = Actor.ForwardVector;
                if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref angle))
                {
                    mJig.Dispose();
                    mJig = null;
                    return false;
                }
                mJig.SetPosition(position);
                mJig.SetForward(angle);
                mJig.SetOpacity(0f, 0f);
                mJig.AddToWorld();
                mJig.RegisterParticipants(Actor, null);
                Route route = mJig.RouteToJigA(Actor);
                if (route == null || !Actor.DoRoute(route))
                {
                    return false;
                }
            }
        }
        // A guitar lying in the world is faded out and moved into the inventory first; if that
        // fails, the song is abandoned.
        if (mGuitar != null && !mGuitar.InInventory)
        {
          mGuitar.FadeOut(true);
          if(!Actor.TryAddObjectToInventory(mGuitar))
          {
            return false;
          }
        }
        // The guitar leaves the inventory after entry; CleanupStageAndInstruments puts it back.
        StandardEntry(false);
        if (mGuitar != null)
        {
          Actor.Inventory.TryToRemove(mGuitar);
        }
        // NPC singers count as level 10, so with the default unlock levels every song is open to
        // them.
        int mlevel = (npcSinger != null) ? 10 : singer.Level;
        int[] timesPerformed = (npcSinger != null) ? npcSinger.mNPCNumberOfTimesSongPerformed : singer.mNPCNumberOfTimesSongPerformed;

        StateMachineClient stateMachine = (npcSinger != null) ? npcSinger.mSongStateMachine : singer.mSongStateMachine;
        SoundArray soundArray = (npcSinger != null) ? npcSinger.mSoundArray : singer.mSoundArray;
        Gig currentGig = (npcSinger != null) ? null : singer.GetTodaysGig();
        // Picks at random among the unlocked songs with the fewest plays. Example at level 3 with
        // counts 2, 1, 1 for indices 1 to 3: value starts at 2, drops to 1 at index 2 with count
        // 1, and index 3 ties for a count of 2. The choice is then between indices 2 and 3, and
        // the picked song's count is increased.
        if (this.mSongIndex == SingerSongType.Invalid)
        {
          // get a random song
          int maxIndex = 1;
          while (maxIndex < SingerCareer.kSongUnlockLevels.Length - 1 && SingerCareer.kSongUnlockLevels[maxIndex + 1] <= mlevel)
          {
            maxIndex++;
          }
          // The count array is created or resized to match kSongUnlockLevels and stored back on
          // whichever owner supplied it; resizing discards the old counts.
          if (timesPerformed.Length != SingerCareer.kSongUnlockLevels.Length)
          {
            timesPerformed = new int[SingerCareer.kSongUnlockLevels.Length];
            if (npcSinger != null)
            {
              npcSinger.mNPCNumberOfTimesSongPerformed = timesPerformed;
            }
            else
            {
              singer.mNPCNumberOfTimesSongPerformed = timesPerformed;
            }
          }
          int value = timesPerformed[1];
          int count = 1;
          for (int i = 2; i < timesPerformed.Length; ++i)
          {
            if (SingerCareer.kSongUnlockLevels[i] <= mlevel)
            {
              if (value > timesPerformed[i])
              {
                value = timesPerformed[i];
                count = 1;
              }
              else if (value == timesPerformed[i])
              {
                count++;
              }
            }
          }
          int[] songChoices = new int[count];
          int index = 0;
          for (int i = 1; i < timesPerformed.Length; ++i)
          {
            if (SingerCareer.kSongUnlockLevels[i] <= mlevel && timesPerformed[i] == value)
            {
              songChoices[index] = i;
              ++index;
            }
          }
          this.mSongIndex = (SingerSongType)songChoices[RandomUtil.GetInt(count - 1)];
          timesPerformed[(int)this.mSongIndex]++;
        }
        // Song state is kept on the career or service so that SongSegment.Run and the callback,
        // which run outside this method, can read it; the segment starts at SongIntro.
        if (npcSinger != null)
        {
          npcSinger.mCurrentSong = mSongIndex;
          npcSinger.mLastPerformedSegment = PerformanceTricks.SongIntro;
        }
        else
        {
          singer.mCurrentSong = mSongIndex;
          singer.mGuitar = mGuitar;
          singer.mLastPerformedSegment = PerformanceTricks.SongIntro;
          singer.mLastPerformanceMeterAdjustment = kSegmentBoostProgress;
        }
        // A newly acquired state machine replaces the local and the stored one; the guitar or
        // microphone is bound to it before it enters its first state.
        stateMachine = StateMachineClient.Acquire(Actor, "SingerPerformSong");
        stateMachine.Reset();
        if (npcSinger != null)
        {
          npcSinger.mSongStateMachine = stateMachine;
        }
        else
        {
          singer.mSongStateMachine = stateMachine;
        }
        stateMachine.SetActor("x", Actor);
        stateMachine.SetParameter("useGuitar", (mGuitar != null));
        if (mGuitar != null)
        {
          mGuitar.AddToUseList(Actor);
          mGuitar.SetGeometryState("guitarOnly");
          stateMachine.SetActor("guitar", mGuitar);
        }
        else if (singer != null)
        {
          // The microphone is created once and reused by later songs until Cleanup destroys it.
          if (singer.mMicrophone == ObjectGuid.InvalidObjectGuid)
          {
            singer.mMicrophone = GlobalFunctions.CreateProp("accessoryMic", ProductVersion.EP7, Vector3.OutOfWorld, 0, Vector3.UnitZ);
          }
          stateMachine.SetPropActor("mic", singer.mMicrophone);
        }
        else
        {
          if (npcSinger.mMicrophone == ObjectGuid.InvalidObjectGuid)
          {
            npcSinger.mMicrophone = GlobalFunctions.CreateProp("accessoryMic", ProductVersion.EP7, Vector3.OutOfWorld, 0, Vector3.UnitZ);
          }
          stateMachine.SetPropActor("mic", npcSinger.mMicrophone);
        }
        stateMachine.EnterState("x", "Enter");
        stateMachine.RequestState("x", "SingIdle");
        // The sound array starts with the intro clip; later segments and boosts swap the clip with
        // Update and do not build a new array.
        SoundSpec[] sounds = {new SoundSpec()};
        sounds[0].ObjectId = Actor.ObjectId.Value;
        sounds[0].Name = SingerCareer.GetSongClipName(this.mSongIndex, SegmentType.Intro, this.Actor.IsFemale, currentGig);
        soundArray = new SoundArray("singersong", sounds);
        if (npcSinger != null)
        {
          npcSinger.mSoundArray = soundArray;
        }
        else
        {
          singer.mSoundArray = soundArray;
        }
        {
            if (!soundArray.Start())
            {
                return false;
            }
        }
        BeginCommodityUpdates();
        SetSkillModifier();

        // On a show stage the sound-on event and a random effect fire; without a stage, a front
        // stage kit is told that singing has started.
        if (singer != null && singer.mStagePerformingOn != null)
        {
          singer.mStagePerformingOn.PostEvent(ShowEventType.kShowSoundOn);
          this.FireRandomTransitionEvent(singer);
        }
        if(singer != null && singer.mStagePerformingOn == null && mFrontStageKit != null)
        {
          (mFrontStageKit as FrontStageKit).StartSingingOnFrontStage();
        }
        // The genre parameter is the raw song index.
        stateMachine.SetParameter("genre", (Number)((int)this.mSongIndex));
        stateMachine.SetParameter("isFast", IsSongFast[(int)this.mSongIndex]);
        stateMachine.RequestState(false, "x", "Sing");
        // mEntryTime starts the five-minute spacing that the callback enforces, and animation
        // event 201 drives every change of segment.
        mEntryTime = SimClock.CurrentTime();
        stateMachine.AddPersistentSynchronousScriptEventHandler(201u, new SacsEventHandler(AnimationFinishedCallback));
        bool success = false;

		if (Actor.Occupation is SingerCareer || npcSinger != null)
        {
          // DoLoop runs PerformLoop until Finished or CanceledByScript; PerformLoop adds
          // CanceledByScript once the callback has set mForceExit.
          success = DoLoop(ExitReason.Finished | ExitReason.CanceledByScript, new InsideLoopFunction(PerformLoop), mCurrentStateMachine);
        }
        if (Actor.Occupation is SingerCareer || npcSinger != null)
        {
          // A normal end fires one more stage effect, plays the exit animation and posts
          // kPerformedSong with the song index.
          FireRandomTransitionEvent(singer);
          stateMachine.RequestState("x", "Exit");
          EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedSong, Actor, mSongIndex));
        }
        else
        {
          stateMachine.Reset();
        }
        EndCommodityUpdates(success);
        CleanupStageAndInstruments(singer);
        StandardExit(false, false);
        Actor.LoopIdle();
        Simulator.Sleep(((uint)SimClock.ConvertToTicks(3, TimeUnit.Minutes)));
        return success;
      }
      /// <summary>
      /// Undoes the stage and guitar setup. It releases the kit, turns stage sound off or stops
      /// front-stage singing, returns the guitar to the inventory and clears the singer's guitar.
      /// Exit reasons are cleared, except when the singer is playing for tips with a cancel-type
      /// reason pending; in that case they are kept.
      /// </summary>
      public void CleanupStageAndInstruments(SingerCareer singer)
      {
        if (this.mFrontStageKit != null)
        {
          this.mFrontStageKit.RemoveFromUseList(Actor);
        }
        if (singer != null && singer.mStagePerformingOn != null)
        {
          singer.mStagePerformingOn.PostEvent(ShowEventType.kShowSoundOff);
        }
        if (singer != null && singer.mStagePerformingOn == null && mFrontStageKit != null)
        {
          (mFrontStageKit as FrontStageKit).StopSingingOnFrontStage();
        }
        if((singer != null && singer.PlayingForTips == false) || 
        (singer != null && singer.PlayingForTips == true && Actor.HasExitReason(ExitReason.HigherPriorityNext | ExitReason.UserCanceled | ExitReason.CanceledByScript | ExitReason.BuffFailureState) == false))
        {
          Actor.ClearExitReasons();
        }
        if (this.mGuitar != null)
        {
          this.mGuitar.ResetBindPose();
          this.mGuitar.SetGeometryState("guitarAndStand");
          this.mGuitar.UnParent();
          Actor.Inventory.TryToAdd(this.mGuitar);
          if (this.mGuitar.IsActorUsingMe(Actor))
          {
            this.mGuitar.RemoveFromUseList(Actor);
          }
          singer.mGuitar = null;
        }
      }
      /// <summary>
      /// Queued segments and kit interactions are cancelled first. If the interaction never
      /// started, only base cleanup runs. Otherwise the sound array is stopped and disposed, the
      /// state machine disposed and the microphone destroyed, and each field on the career or NPC
      /// service is cleared.
      /// </summary>
      public override void Cleanup()
      {
        if (mJig != null)
        {
          mJig.Destroy();
            mJig = null;
        }
        Actor.InteractionQueue.CancelAllInteractionsByType(SongSegment.Singleton);
          Actor.InteractionQueue.CancelAllInteractionsByType(FrontStageKit.KissesToCrowd.Singleton);
          Actor.InteractionQueue.CancelAllInteractionsByType(FrontStageKit.MakeAPose.Singleton);
          Actor.InteractionQueue.CancelAllInteractionsByType(FrontStageKit.Flourish.Singleton);
        if(InteractionStartedAt.Ticks == 0)
        {
          base.Cleanup();
          return;
        }
        SoundArray soundArray = null;
        SingerCareer singer = Actor.Occupation as SingerCareer;
        Singer npcSinger = Actor.Service as Singer;
        if (npcSinger != null)
        {
          soundArray = npcSinger.mSoundArray;
        }
        else if (singer != null)
        {
          soundArray = singer.mSoundArray;
        }
        StateMachineClient mSongStateMachine = null;
        if (npcSinger != null)
        {
          mSongStateMachine = npcSinger.mSongStateMachine;
        }
        else if (singer != null)
        {
          mSongStateMachine = singer.mSongStateMachine;
        }
        if(soundArray != null)
        {
          soundArray.Stop();
          soundArray.Dispose();
          soundArray = null;
          if (singer != null)
          {
            singer.mSoundArray = null;
          }
          if (npcSinger != null)
          {
            npcSinger.mSoundArray = null;
          }
        }
        if(mSongStateMachine != null)
        {
          mSongStateMachine.Dispose();
          mSongStateMachine = null;
          if (singer != null)
          {
            singer.mSongStateMachine = null;
          }
          if (npcSinger != null)
          {
            npcSinger.mSongStateMachine = null;
          }
        }
        if (singer != null && singer.mMicrophone != ObjectGuid.InvalidObjectGuid)
        {
          Simulator.DestroyObject(singer.mMicrophone);
          singer.mMicrophone = ObjectGuid.InvalidObjectGuid;
        }
        if (npcSinger != null && npcSinger.mMicrophone != ObjectGuid.InvalidObjectGuid)
        {
          Simulator.DestroyObject(npcSinger.mMicrophone);
          npcSinger.mMicrophone = ObjectGuid.InvalidObjectGuid;
        }
        base.Cleanup();
      }
      /// <summary>
      /// The trait bonus is applied only when the actor is not performing a service and has a
      /// performance career.
      /// </summary>
      private void SetSkillModifier()
      {
        if (!Actor.IsPerformingAService)
        {
          PerformanceCareer performanceCareer = this.Actor.OccupationAsPerformanceCareer;
          if (performanceCareer != null)
          {
            float bonus = Actor.OccupationAsPerformanceCareer.GetSkillModifier();
            AlterSkillUpdateMultiplier(Actor.OccupationAsPerformanceCareer.GetAssociatedCommodityKind(), bonus);
          }
        }
      }
      /// <summary>
      /// On a show stage, posts one of the effect events chosen at random.
      /// </summary>
      private void FireRandomTransitionEvent(SingerCareer singer)
      {
        if (singer != null && singer.StagePerformingOn != null)
        {
          switch (RandomUtil.GetInt(2))
          {
            case 0:
              {
                singer.mStagePerformingOn.PostEvent(ShowEventType.kShowEffect3);
                break;
              }
            case 1:
              {
                singer.mStagePerformingOn.PostEvent(ShowEventType.kShowEffect5);
                break;
              }
            case 2:
              {
                singer.mStagePerformingOn.PostEvent(ShowEventType.kShowEffect6);
                break;
              }
          }
        }
      }
      /// <summary>
      /// Handler for animation event 201; calls within five Sim minutes of the last accepted one
      /// are ignored. For a player singer it grants XP and meter progress for the last segment. The
      /// song stops when that segment was SongEnd or an exit reason exists. Next it runs whatever
      /// is queued right after the song; if nothing is, it picks the next part itself.
      /// </summary>
      private void AnimationFinishedCallback(StateMachineClient smc, IEvent evt)
      {
        DateAndTime currtime = SimClock.CurrentTime();
        if (SimClock.ConvertFromTicks((currtime - mEntryTime).Ticks, TimeUnit.Minutes) < 5)
          return;
        mEntryTime = SimClock.CurrentTime();

        SingerCareer singer = this.Actor.Occupation as SingerCareer;
        Singer npcSinger = this.Actor.Service as Singer;

        // An actor who is no longer a singer or a Singer service ends the song.
        if(singer == null && npcSinger == null)
        {
          mForceExit = true;
          Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.CanceledByScript);
          return;
        }
        if (singer != null && !mForceExit)
        {
          singer.UpdateXp(kXPPerSongSegment);

          PerformanceMeter.AddPerformanceProgress(Actor, singer.mLastPerformanceMeterAdjustment, singer.mLastPerformedSegment, Autonomous);

          // After one of the three glow tricks, the kit light is set back to its normal color.
          if (this.mFrontStageKit != null && this.mFrontStageKit is IFrontStageKit)
          {
            if (singer.LastPerformedSegment == PerformanceTricks.SongTeliportGlow ||
                 singer.LastPerformedSegment == PerformanceTricks.SongFireGlow ||
              singer.LastPerformedSegment == PerformanceTricks.SongMoneyGlow)
            {
              (this.mFrontStageKit as IFrontStageKit).ReturnLightToNormalColor();
            }
          }
        }
        PerformanceTricks trick;
        if (singer != null)
        {
          trick = singer.mLastPerformedSegment;
        }
        else
        {
          trick = npcSinger.mLastPerformedSegment;
        }
        if (trick == PerformanceTricks.SongEnd || Actor.HasExitReason())
        {
          mForceExit = true;
          return;
        }
        // Scans the queue for the entry right after the current PerformSong or PerformForTips.
        // During tips only a boost or a SongSegment counts, and other entries are passed over. A
        // cancelled song sets mForceExit, and mEndSegmentInQueue is recomputed on every call.
        InteractionInstance nextSingInteraction = null;
        bool foundCurrent = false;
        mEndSegmentInQueue = false;
        foreach (InteractionInstance ii in Actor.InteractionQueue.InteractionList)
        {
          if(ii is SongSegment && (ii as SongSegment).mType == SegmentType.End)
          {
            mEndSegmentInQueue = true;
          }
          if (nextSingInteraction != null)
          {
            break;
          }
          if (foundCurrent)
          {
            if (Actor.InteractionQueue.GetCurrentInteraction() is PerformanceCareer.PerformerPerformForTips)
            {
              if (ii.InteractionDefinition is ISongBoostInteraction || ii is SongSegment)
              {
                nextSingInteraction = ii;
                foundCurrent = false;
              }
            }
            else
            {
              nextSingInteraction = ii;
              foundCurrent = false;
            }
          }
          // Marks the current song, so the next pass of the loop takes the entry that follows it.
          if(ii is SingerCareer.PerformSong || ii is PerformanceCareer.PerformerPerformForTips)
          {
            if (ii.Cancelled)
            {
              mForceExit = true;
              break;
            }
            foundCurrent = true;
          }
        }
        // NPC singers never use a gig; player singers use today's gig to choose the arrangement.
        Gig currentGig = (npcSinger != null) ? null : singer.GetTodaysGig();
        SingerSongType mCurrentSong = (npcSinger != null) ? npcSinger.mCurrentSong : singer.mCurrentSong;
        SoundArray soundArray = (npcSinger != null) ? npcSinger.mSoundArray : singer.mSoundArray;
        // A queued boost plays the break clip and resets the break counter; a queued segment adds
        // one to the counter; anything else ends the song. Each queued entry is run here and then
        // removed from the queue.
        if (nextSingInteraction != null)
        {
          if (nextSingInteraction.InteractionDefinition is ISongBoostInteraction)
          {
            DoSongBoost(nextSingInteraction, soundArray, currentGig);
            Actor.InteractionQueue.RemoveInteractionByRef(nextSingInteraction);
          }
          else if (nextSingInteraction is SongSegment)
          {
            mSegmentsSinceLastBreak++;

            RunNextSegment(nextSingInteraction);
            Actor.InteractionQueue.RemoveInteractionByRef(nextSingInteraction);
          }
          else
          {
            mForceExit = true;
          }
        }
        else
        {
          if (!mEndSegmentInQueue && nextSingInteraction == null)
          {
            // Example: a fast song 30 minutes in has 30 minutes left, which is within 2 x 16 = 32,
            // so the End segment runs now; a slow song reaches its 40-minute threshold 20 minutes
            // in.
            float timeLeft = kMaxSongLength - SimClock.ConvertFromTicks(SimClock.CurrentTicks - mStartTime, TimeUnit.Minutes);
            if (timeLeft <= 2 * GetSongSegmentLength(mCurrentSong))
            {
              mEndSegmentInQueue = true;
              SongSegment.Definition mendSegment = new SongSegment.Definition(SegmentType.End);
              InteractionInstance endSegment;
              // Segments target the show stage when there is one, otherwise the actor.
              if (singer != null && singer.StagePerformingOn != null)
              {
                endSegment = mendSegment.CreateInstance(singer.StagePerformingOn, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected, mPriority.Value), false, true);
              }
              else
              {
                endSegment = mendSegment.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected, mPriority.Value), false, true);
              }
              endSegment.SetAutonomous();
              RunNextSegment(endSegment);
              return;
            }

            // Boost candidates come from the front stage kit's and the show stage's interactions;
            // one is picked at random and run.
            if (mFrontStageKit != null && singer.mStagePerformingOn != null && mSegmentsSinceLastBreak >= kSegmentsBetweenBreaks)
            {
              List<InteractionObjectPair> boosts = new List<InteractionObjectPair>();
              foreach (InteractionObjectPair iop in mFrontStageKit.Interactions)
              {
                if (iop.InteractionDefinition is ISongBoostInteraction)
                {
                  boosts.Add(iop);
                }
              }
              if (singer.mStagePerformingOn != null)
              {
                foreach (InteractionObjectPair iop in (singer.mStagePerformingOn as IGameObject).Interactions)
                {
                  if (iop.InteractionDefinition is ISongBoostInteraction)
                  {
                    boosts.Add(iop);
                  }
                }
              }
              int index = RandomUtil.GetInt(boosts.Count - 1);
              InteractionInstance nextInteraction = boosts[index].InteractionDefinition.CreateInstance(boosts[index].Target, Actor,
                new InteractionPriority(InteractionPriorityLevel.UserDirected, mPriority.Value), false, true);
              nextInteraction.SetAutonomous();
              DoSongBoost(nextInteraction, soundArray, currentGig);
              return;
            }

            // Otherwise a coin flip picks Verse or Chorus.
            SongSegment.Definition nextSegment = new SongSegment.Definition(RandomUtil.CoinFlip() ? SegmentType.Verse : SegmentType.Chorus);
            InteractionInstance mnextSegment;
            if (singer != null && singer.StagePerformingOn != null)
            {
              mnextSegment = nextSegment.CreateInstance(singer.StagePerformingOn, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected, mPriority.Value), false, true);
            }
            else
            {
              mnextSegment = nextSegment.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected, mPriority.Value), false, true);
            }
            mnextSegment.SetAutonomous();
            RunNextSegment(mnextSegment);
          }
        }
      }
      /// <summary>
      /// Swaps in the Break clip for this song and resets mSegmentsSinceLastBreak, then runs the
      /// boost so that the player cannot cancel it.
      /// </summary>
      private void DoSongBoost(InteractionInstance ii, SoundArray soundArray, Gig gig)
      {
        SoundSpec[] sounds = { new SoundSpec() };
        sounds[0].ObjectId = Actor.ObjectId.Value;
        sounds[0].Name = SingerCareer.GetSongClipName(this.mSongIndex, SegmentType.Break, this.Actor.IsFemale, gig);
        soundArray.Update(sounds);
        mSegmentsSinceLastBreak = 0;
        ii.CancellableByPlayer = false;
        ii.RunInteraction();
      }
      /// <summary>
      /// On a stage, posts the performer-interaction-end event and fires a random effect, then runs
      /// the segment so that the player cannot cancel it.
      /// </summary>
      private void RunNextSegment(InteractionInstance segment)
      {
        PerformanceCareer performance = Actor.Occupation as PerformanceCareer;
        if (performance != null && performance.StagePerformingOn != null)
        {
          performance.StagePerformingOn.PostEvent(ShowEventType.kPerformerInteractionEndEvent);
        }
        FireRandomTransitionEvent((Actor.Occupation as SingerCareer));
        segment.CancellableByPlayer = false;
        segment.RunInteraction();
      }
      /// <summary>
      /// Only turns a forced exit, or the loss of the singer role, into CanceledByScript; all song
      /// progress happens in AnimationFinishedCallback.
      /// </summary>
      public void PerformLoop(StateMachineClient smc, LoopData loopData)
      {
        SingerCareer singer = Actor.Occupation as SingerCareer;
        Singer npcsinger = Actor.Service as Singer;
        if (singer == null && npcsinger == null)
        {
          Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.CanceledByScript);
          return;
        }
        SingerSongType song = (npcsinger != null) ? npcsinger.mCurrentSong : singer.mCurrentSong;
        if (mForceExit)
        {
          Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.CanceledByScript);
          return;
        }
      }

      /// <summary>
      /// Starts at 1 and is reset to 0 by each boost; only segments taken from the queue increase
      /// it.
      /// </summary>
      private int mSegmentsSinceLastBreak = 1;
      public SingerSongType mSongIndex;
      private IGuitar mGuitar;
      /// <summary>
      /// Time of the last accepted animation callback.
      /// </summary>
      private DateAndTime mEntryTime = new DateAndTime(0);
      private SocialJigOnePerson mJig;
      private IFrontStageKit mFrontStageKit;
      private long mStartTime;
      /// <summary>
      /// Set by the callback to end the song; PerformLoop turns it into an exit reason.
      /// </summary>
      private bool mForceExit;
      /// <summary>
      /// Public so that IsPerformingSongThatIsNotEnding can see that an End segment is pending.
      /// </summary>
      public bool mEndSegmentInQueue = false;
    }

    /// <summary>
    /// A segment swaps the running song's clip and animation and records itself as the last
    /// performed segment; PerformSong's callback reads that on the next event.
    /// </summary>
    public sealed class SongSegment : Interactions.Interaction<Sim, IGameObject>
    {
      public static readonly SongSegment.Definition Singleton = new SongSegment.Definition();
      public SegmentType mType;
      public sealed class Definition : InteractionDefinition<Sim, IGameObject, SongSegment>, IUsableDuringShow
      {
        public Definition()
        {
        }
        public Definition(SegmentType type)
        {
          mType = type;
        }
        /// <summary>
        /// Offered only to singers or service performers, and only while a song runs and is not
        /// ending, or during perform-for-tips. During tips the player cannot queue one directly;
        /// only autonomous ones pass.
        /// </summary>
        protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          if (!(a.Occupation is SingerCareer) && !a.IsPerformingAService)
          {
            return false;
          }
          if (target is Sim && a != target)
          {
            return false;
          }
          if (!isAutonomous && a.InteractionQueue.GetCurrentInteraction() is PerformanceCareer.PerformerPerformForTips)
          {
            return false;
          }
          return (SingerCareer.IsPerformingSongThatIsNotEnding(a)) || (a.InteractionQueue.GetCurrentInteraction() is PerformanceCareer.PerformerPerformForTips);
        }
        protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
        {
          SongSegment songSegment = new SongSegment();
          songSegment.mType = this.mType;
          songSegment.Init(ref parameters);
          return songSegment;
        }
        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
        {
          if (actor.Occupation is SingerCareer)
          {
            results.Add(new InteractionObjectPair(new Definition(SegmentType.Verse), target));
            results.Add(new InteractionObjectPair(new Definition(SegmentType.Chorus), target));
            results.Add(new InteractionObjectPair(new Definition(SegmentType.End), target));
          }
        }
        protected override string GetInteractionName(Sim s, IGameObject target, InteractionObjectPair interaction)
        {
          return Localization.LocalizeString(s.IsFemale, kLocalizationNamespace + this.mType, new object[0]);
        }
        private SegmentType mType;
        private const string kLocalizationNamespace = "Interactions/SongSegment:";
      }
      public override ThumbnailKey GetIconKey()
      {
        ThumbnailKey key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_perform_song", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
        return key;
      }
      /// <summary>
      /// Changes nothing unless the state machine and sound array that PerformSong.Run builds
      /// already exist. NPC Singer state is updated the same way, except for the meter adjustment.
      /// </summary>
      protected override bool Run()
      {
        bool success = false;
        StandardEntry(false);

        BeginCommodityUpdates();
        SingerCareer singer = Actor.Occupation as SingerCareer;
        Singer npcSinger = Actor.Service as Singer;
        Gig currentGig = (npcSinger != null) ? null : singer.GetTodaysGig();
        if (singer != null && singer.mSongStateMachine != null && singer.mSoundArray != null)
        {
          SoundSpec[] sounds = { new SoundSpec() };
          sounds[0].ObjectId = Actor.ObjectId.Value;
          sounds[0].Name = SingerCareer.GetSongClipName(singer.mCurrentSong, mType, this.Actor.IsFemale, currentGig);
          singer.mSoundArray.Update(sounds);
          singer.mSongStateMachine.SetParameter("isFast", IsSongFast[(int)singer.mCurrentSong]);
          singer.mSongStateMachine.RequestState(false, "x", "Sing");
          singer.mLastPerformedSegment = GetPerformanceTricksFromSongSegmentType(mType);
          singer.mLastPerformanceMeterAdjustment = kSegmentBoostProgress;
        }
        else if (npcSinger != null && npcSinger.mSongStateMachine != null && npcSinger.mSoundArray != null)
        {
          SoundSpec[] sounds = { new SoundSpec() };
          sounds[0].ObjectId = Actor.ObjectId.Value;
          sounds[0].Name = SingerCareer.GetSongClipName(npcSinger.mCurrentSong, mType, this.Actor.IsFemale, currentGig);
          npcSinger.mSoundArray.Update(sounds);
          npcSinger.mSongStateMachine.SetParameter("isFast", IsSongFast[(int)npcSinger.mCurrentSong]);
          npcSinger.mSongStateMachine.RequestState(false, "x", "Sing");
          npcSinger.mLastPerformedSegment = GetPerformanceTricksFromSongSegmentType(mType);
        }
        EndCommodityUpdates(success);

        StandardExit(false, false);
        return success;
      }
    }
    #endregion

    #region Singagram Creation
    /// <summary>
    /// Sing-a-gram performance for one listener. Run routes both Sims onto a two-person jig, plays
    /// the animation with failure and epic-failure rolls, and gives a gift for a successful
    /// Celebration. It reports the outcome as a task, a gig event or a solicitation acceptance.
    /// </summary>
    public class SingAGram : Interaction<Sim, Sim>
    {
      public static readonly InteractionDefinition Singleton = new SingerCareer.SingAGram.Definition();
      private SingAGrams mSingAGram = SingAGrams.None;
      private Sim mListener;
      private SocialJigTwoPerson mJig;
      private Sim mOrderingSim;
      private float mLTRIncrease;
      private bool mIsSolicitation;

      [Tunable, TunableComment("Range: 2-100, Default: 2, If the sim is within this distance then they will move this distance out of the way allowing the other sim to route.  Anything under 2 might cause routing issues.")]
      private static float kDistanceToForceRouteAway = 2;

      /// <summary>
      /// These write-only setters let the creator of the interaction preset the type, the Sim who
      /// ordered it and the liking gain for that Sim.
      /// </summary>
      public SingAGrams SingAGramToPerform
      {
        set
        {
          mSingAGram = value;
        }
      }
      public Sim OrderingSim
      {
        set
        {
          mOrderingSim = value;
        }
      }
      public float LTRIncrease
      {
        set
        {
          mLTRIncrease = value;
        }
      }
      public sealed class Definition : InteractionDefinition<Sim, Sim, SingAGram>, IOverridesVisualType
      {
        /// <summary>
        /// Recomputed on every Test; when true, the menu entry shows as an opportunity because it
        /// would complete the singer's current job.
        /// </summary>
        private bool mCompletesJob = false;
        public SingerCareer.SingAGrams selectedSingAGram = SingAGrams.None;
        public bool mIsSolicitation;
        public string MenuTextStringKey = string.Empty;
        public Definition()
        {
        }
        public Definition(string menuText, SingAGrams singAGram)
        {
          this.MenuTextStringKey = menuText;
          this.selectedSingAGram = singAGram;
        }
        public Definition(bool isSolicitation)
        {
          mIsSolicitation = isSolicitation;
          this.selectedSingAGram = SingAGrams.None;
        }
        public override string[] GetPath(bool isFemale)
        {
          return new string[]{ 
                                                         SingerCareer.SingerPieMenuLabel, 
                                                         SingerCareer.SingerLocalizeString("PerformSingAGram") + Localization.Ellipsis
                          };
        }
        /// <summary>
        /// Non-autonomous NPC performers skip every check. Otherwise the target must be older than
        /// a toddler and not a pet, and a Romantic target must be older than a child. Both Sims
        /// need normal socials with socials shown, and the target must not be blocked by a service
        /// or its current interaction; only singers pass.
        /// </summary>
        protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          mCompletesJob = false;
          if(a.IsNPC && !isAutonomous)
          {
            return true;
          }
          if(target.SimDescription.ToddlerOrBelow || target.SimDescription.IsPet)
          {
            return false;
          }
          if(this.selectedSingAGram == SingAGrams.Romantic && target.SimDescription.ChildOrBelow)
          {
            return false;
          }
          if (!a.Posture.AllowsNormalSocials())
          {
            return false;
          }
          if (!target.Posture.AllowsNormalSocials())
          {
            return false;
          }
          if (a.SimDescription.ShowSocialsOnSim == false)
          {
            return false;
          }
          if (target.SimDescription.ShowSocialsOnSim == false)
          {
            return false;
          }
          if(SocialComponent.IsInServicePreventingSocialization(target))
          {
            return false;
          }
          IPreventSocialization otherCurr = target.CurrentInteraction as IPreventSocialization;
          if (otherCurr != null && !otherCurr.SocializationAllowed( a, target ))
          {
            return false;
          }
          SingerCareer singerOccu = a.Occupation as SingerCareer;
          if (singerOccu != null)
          {
            SingagramJob job = singerOccu.CurrentJob as SingagramJob;
            // Compared with the job's first task, so only the matching type aimed at the job's
            // target is highlighted.
            if(job != null && job.Target == target && SingerCareer.GetTaskIdFromSingAGramType(selectedSingAGram) == job.Tasks[0])
            {
              this.mCompletesJob = true;
            }
            return true;
          }
          else
          {
            return false;
          }
        }
        protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
        {
          if (this.MenuTextStringKey != string.Empty)
          {
            return SingerCareer.SingerLocalizeString(this.MenuTextStringKey, new object[0]);
          }
          return SingerCareer.SingerLocalizeString("PerformSingAGram", new object[0]);
        }
        /// <summary>
        /// When the singer targets another Sim the base picker is used; when targeting themself,
        /// the singer picks one listener from GetPotentialListeners.
        /// </summary>
        public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
        {
          if (parameters.Target != parameters.Actor)
          {
            base.PopulatePieMenuPicker(ref parameters, out listObjs, out headers, out NumSelectableRows);
            return;
          }
          NumSelectableRows = 1;
          Sim actor = parameters.Actor as Sim;
          base.PopulateSimPicker(ref parameters, out listObjs, out headers, SingerCareer.GetPotentialListeners(actor, actor.LotCurrent), false);
        }
        /// <summary>
        /// Adds one entry per sing-a-gram that the career level has unlocked through mLevelToLearn;
        /// the enum name is the menu string key.
        /// </summary>
        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
        {
          SingerCareer singer = actor.Occupation as SingerCareer;

          if(singer != null)
          {
            int numSingagrams = (int)SingAGrams.Count;
            for (int index = 0; index < numSingagrams; ++index)
            {
              if (singer.mLevelToLearn[index] <= singer.Level)
              {
                SingAGrams singagram = (SingAGrams)index;
                results.Add(new InteractionObjectPair(new SingAGram.Definition(singagram.ToString(), singagram), target));
              }
            }
          }
        }
        public InteractionVisualTypes GetVisualType
        {
          get
          {
            return mCompletesJob ? InteractionVisualTypes.Opportunity : InteractionVisualTypes.Standard; 
          }
        }
      }
      /// <summary>
      /// One icon per type; None falls to the generic sing-a-gram icon.
      /// </summary>
      public override ThumbnailKey GetIconKey()
      {
        SingAGram.Definition def = InteractionDefinition as SingAGram.Definition;
        ThumbnailKey key = ThumbnailKey.kInvalidThumbnailKey;
        switch(def.selectedSingAGram)
        {
          case SingAGrams.Celebration:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_perform_singagram_celebration", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium); 
            break; 
          case SingAGrams.CheerUp:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_perform_singagram_cheerup", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium); 
            break; 
          case SingAGrams.Romantic:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_perform_singagram_romantic", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium); 
            break; 
          case SingAGrams.YouAreSpecial:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_perform_singagram_youarespecial", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium); 
            break; 
          default:
            key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_perform_singagram", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium); 
            break;
        }
        return key;
      }
      protected override bool Run()
      {
        // Targeting themself means the listener was chosen in the picker.
        if (Actor == Target)
        {
          mListener = GetSelectedObject() as Sim;
        }
        else
        {
          mListener = Target;
        }
        // Only a sing-a-gram ordered by another Sim shows the arrival notice and puts a map tag on
        // the singer.
        if(mOrderingSim != null)
        {
          string text = SingerCareer.SingerLocalizeString("SingAGramArrive", mListener.Name);
          StyledNotification.Format format = new StyledNotification.Format(text, mListener.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
          StyledNotification.Show(format);
          AddMapTags();
        }
        if(mSingAGram == SingAGrams.None)
        {
          mSingAGram = (InteractionDefinition as SingAGram.Definition).selectedSingAGram;
        }
        // With no type from the setter or the definition, random types are drawn until one is
        // unlocked; a level-2 singer redraws YouAreSpecial, which needs level 3.
        if(mSingAGram == SingAGrams.None)
        {
          SingerCareer singer = Actor.Occupation as SingerCareer;
          do
          {
            mSingAGram = (SingAGrams)RandomUtil.GetInt(3);
          } while(singer.mLevelToLearn[(int)mSingAGram] > singer.Level);
        }
        bool success = true;
        mIsSolicitation = (InteractionDefinition as SingAGram.Definition).mIsSolicitation;
        // The jig is placed near the listener; if no spot is found, the map tags are removed and
        // Run fails.
        mJig = GlobalFunctions.CreateObjectOutOfWorld("singAGramFxPack_perform_jig", ProductVersion.EP7) as SocialJigTwoPerson;
        mJig.RegisterParticipants(Actor, mListener);
        mJig.SetOpacity(0f, 0f);
        Vector3 position = mListener.Position;
        Vector3 angle = mListener.ForwardVector;
        if(!GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref angle))
        {
          RemoveMapTags();
          return false;
        }
        mJig.SetPosition(position);
        mJig.SetForward(angle);
        mJig.AddToWorld();
        // The listener is given a linked ListenToSingAGram that routes to the jig's B side and
        // sets RouteComplete; the wait loop below depends on it.
        if(Actor.HasExitReason() == false)
        {
          ListenToSingAGram listenToSingAGramInteraction = ListenToSingAGram.Singleton.CreateInstance(Target, mListener, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as ListenToSingAGram;
          listenToSingAGramInteraction.LinkedInteractionInstance = this;
          listenToSingAGramInteraction.SingerSim = Actor;
          listenToSingAGramInteraction.Jig = mJig;
          mListener.InteractionQueue.AddNext(listenToSingAGramInteraction);
        }
        else
        {
          RemoveMapTags();
          return false;
        }

        // If this sim is too close to the jig, then they won't route towards it,
        // which leaves them in this interaction until forever!  route away if too close
        if(Actor.GetDistanceToObject(mJig) < kDistanceToForceRouteAway)
        {
          Actor.RouteToObjectRadialRange(mJig, kDistanceToForceRouteAway, kDistanceToForceRouteAway);
        }

        // Waits until the listener reaches the jig or the singer gets an exit reason;
        // ListenToSingAGram cancels the singer if the listener's route fails.
        while(!mJig.RouteComplete && Actor.HasExitReason(ExitReason.Default) == false)
        {
          Simulator.Sleep(0u);
        }

        // Player singers change into performance wear; NPCs get a generated singer uniform applied
        // over their first everyday outfit.
        if(!Actor.IsNPC && Actor.CurrentOutfitCategory != OutfitCategories.Performance)
        {
          Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork, OutfitCategories.Performance);
        }
        else if(Actor.IsNPC)
        {
          string catalogOutfitName = "activeCareer_" + ((Actor.IsFemale) ? 'f' : 'm') + "a_Singer1";
          SimOutfit catalogOutfit;
          if(OutfitUtils.TryGenerateSimOutfit(catalogOutfitName, ProductVersion.EP7, out catalogOutfit))
          {
            SimOutfit currOutfit = Actor.SimDescription.GetOutfit(OutfitCategories.Everyday, 0);
            SimOutfit updatedOutfit;
            if(OutfitUtils.TryApplyUniformToOutfit(currOutfit, catalogOutfit, Actor.SimDescription, "SingAGram.PerformerOutfit", out updatedOutfit))
            {
              Actor.SimDescription.AddSpecialOutfit(updatedOutfit, "SingAGramOutfit");
              Actor.SwitchToOutfitWithSpin(updatedOutfit.Key);
            }
          }
        }

        // The singer routes to the jig's A side; an exit reason or a failed route ends Run with
        // the map tags removed.
        success = Actor.DoRoute(mJig.RouteToJigA(Actor));
        if (Actor.HasExitReason(ExitReason.Default) || !success)
        {
          RemoveMapTags();
          return false;
        }
        EnterStateMachine("PersonalFXPack", "Enter", "x");
        SetActor("y", mListener);
        SetParameter("practice", false);
        AnimateSim("Idle");

        // Animation events 1001 to 1008 each play one clip; PlaySingagramAudio treats 1001 to 1004
        // as success clips and 1005 to 1008 as failure clips.
        AddSynchronousOneShotScriptEventHandler(1001u, new SacsEventHandler(PlaySingagramAudio));
        AddSynchronousOneShotScriptEventHandler(1002u, new SacsEventHandler(PlaySingagramAudio));
        AddSynchronousOneShotScriptEventHandler(1003u, new SacsEventHandler(PlaySingagramAudio));
        AddSynchronousOneShotScriptEventHandler(1004u, new SacsEventHandler(PlaySingagramAudio));
        AddSynchronousOneShotScriptEventHandler(1005u, new SacsEventHandler(PlaySingagramAudio));
        AddSynchronousOneShotScriptEventHandler(1006u, new SacsEventHandler(PlaySingagramAudio));
        AddSynchronousOneShotScriptEventHandler(1007u, new SacsEventHandler(PlaySingagramAudio));
        AddSynchronousOneShotScriptEventHandler(1008u, new SacsEventHandler(PlaySingagramAudio));
        StandardEntry();
        BeginCommodityUpdates();
        SetSkillModifier();
        // Example: with kChanceToFail at 10, no FeelingElvish buff (factor 1) and no heckle
        // chance, the roll fails 10 percent of performances; solicitations never roll.
        float chanceToFail = kChanceToFail;
        if(Actor.HasTrait(TraitNames.NaturalBornPerformer))
        {
            chanceToFail = Math.Max(chanceToFail - TraitTuning.kNaturalBornPerformerReducedChanceToFailWhilePerforming, 0);
        }
        float chanceToFailOnElvishBuff = Actor.BuffManager.HasElement(BuffNames.FeelingElvish) ? BuffFeelingElvish.TunableElvishBuffFailureChance : 1.0f;
        float chanceOfHeckleAndCollect = 0f;
        if (Actor.OccupationAsPerformanceCareer != null)
        {
            chanceOfHeckleAndCollect = Actor.OccupationAsPerformanceCareer.ChanceOfHeckleFail;
        }
        
        if (!mIsSolicitation && RandomUtil.RandomChance(chanceToFail * chanceToFailOnElvishBuff  + chanceOfHeckleAndCollect))
        {
            float chanceToHeckle = 0f;
            
            if (Actor.Occupation is PerformanceCareer)
            {

                chanceToHeckle = Actor.OccupationAsPerformanceCareer.ChanceOfHeckleFail;
            }
            // An epic failure also cancels the listener and sets the singer on fire.
            if (!Actor.IsNPC && mSingAGram == SingAGrams.YouAreSpecial && RandomUtil.RandomChance(kChanceToEpicFail + chanceToHeckle))
            {
                SetParameter("EpicFail", true);
                mListener.AddExitReason(ExitReason.CanceledByScript);
                Actor.BuffManager.AddElement(BuffNames.OnFire, Sims3.Gameplay.ActorSystems.Origin.FromFire);
            }
            AnimateSim(mSingAGram + " Fail");
            success = false;
        }
        else
        {
            AnimateSim(mSingAGram.ToString());
        }
       
        // Only a successful Celebration that was not a solicitation gives a gift.
        if(mSingAGram == SingAGrams.Celebration) 
        {
          if(success && !mIsSolicitation)
          {
            PutGiftInTargetInventory();
          }
        }
        // Passes the result to the listener's interaction, which returns it from its own Run.
        if (LinkedInteractionInstance != null)
        {
          (LinkedInteractionInstance as ListenToSingAGram).mSuccess = success;
        }
        EndCommodityUpdates(success);
        AnimateSim("Exit");
        StandardExit();

        // An ordered sing-a-gram raises the ordering Sim's liking of the listener by mLTRIncrease
        // and removes the map tags.
        if (mOrderingSim != null)
        {
          string text = SingerCareer.SingerLocalizeString("ThankYouSingAGram");
          StyledNotification.Format format = new StyledNotification.Format(text, mListener.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
          StyledNotification.Show(format);
          Relationship relationship = Relationship.Get(mOrderingSim, mListener, true);
          relationship.LTR.UpdateLiking(mLTRIncrease);
          RemoveMapTags();
        }
        // Solicited performances report acceptance to the career. Others post a completed-gig
        // event with a Pass result, then complete the type's task on success or the failure task
        // otherwise.
        if (mIsSolicitation)
        {
          this.Actor.OccupationAsPerformanceCareer.OnSolicitJobAccepted( this.Target );
        }
        else
        {
          EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kCompletedGig, Actor, SingerCareer.GetJobIdFromSingAGramType(mSingAGram), Lot.MetaAutonomyType.None, PerformanceMeter.PerformanceResult.Pass));
          if (success)
          {
              SingerCareer.SimCompletedTask(Actor, GetTaskIdFromSingAGramType(mSingAGram));
          }
          else
          {
              SingerCareer.SimCompletedTask(Actor, TaskId.PerformSingagramFailure);
          }
        }
        return success;
      }

      /// <summary>
      /// Success clips come from events 1001 to 1004; a singer's career adds its level, and
      /// otherwise level 0 is used.
      /// </summary>
      private void PlaySingagramAudio(StateMachineClient smc, IEvent evt)
      {
        SingerCareer singer = Actor.Occupation as SingerCareer;
        bool isSuccessful = false;
        if(evt.EventId == 1001u || evt.EventId == 1002u || evt.EventId == 1003u || evt.EventId == 1004u)
        {
          isSuccessful = true;
        }
        if(singer == null)
        {
          Audio.StartSound(SingerCareer.GetSingAGramClip(mSingAGram, isSuccessful, Actor.IsFemale, (int)Actor.SimDescription.VoiceVariation), Actor.Position);
        }
        else
        {
          Audio.StartSound(singer.GetSingagramClipName(mSingAGram, isSuccessful, Actor.IsFemale, (int)Actor.SimDescription.VoiceVariation), Actor.Position);
        }
      }
      /// <summary>
      /// Adds a map tag on the singer, or refreshes the existing one, for every active household
      /// member that has a tag manager.
      /// </summary>
      public void AddMapTags()
      {
        if (Household.ActiveHousehold != null)
        {
          if (Actor != null)
          {
            foreach (Sim member in Household.ActiveHousehold.Sims)
            {
              if (member.MapTagManager != null)
              {
                if (member.MapTagManager.HasTag(Actor))
                {
                  member.MapTagManager.RefreshTag(Actor);
                }
                else
                {
                  member.MapTagManager.AddTag(Actor);
                }
              }
            }
          }
        }
      }
      public void RemoveMapTags()
      {
        if (Household.ActiveHousehold != null)
        {
          foreach (Sim member in Household.ActiveHousehold.Sims)
          {
            if(member.MapTagManager != null && member.MapTagManager.HasTag(Actor))
            {
              member.MapTagManager.RemoveTag(Actor);
            }
          }
        }
      }
      /// <summary>
      /// Draws random gift rows until one fits. Kids-only rows are skipped for teens and older.
      /// Skill book rows need at least one zero-minimum skill book for a skill the listener lacks.
      /// The row's ObjectList names the object to create, or BookSkill for a random qualifying
      /// book, and the gift goes into the listener's inventory. mGifts must already be loaded.
      /// </summary>
      private void PutGiftInTargetInventory()
      {

        ProductVersion productVersion = ProductVersion.BaseGame;
        string table = "";
        XmlDbRow[] rows = mGifts.Rows.ToArray();
        List<BookSkillData> skillChoices = new List<BookSkillData>();
        
        while(true)  // keep trying to find something
        {
          XmlDbRow row = rows[RandomUtil.GetInt(rows.Length - 1)];
          if(row["Target"] == "Kids")
          {
            if(mListener.SimDescription.TeenOrAbove)
            {
              continue;
            }
          }
          if(row["Game"] == "EP6")
          {
            productVersion = ProductVersion.EP7;
          }
          table = row["ObjectList"];
          if(table == "BookSkill")
          {
            foreach(KeyValuePair<string, BookSkillData> kvp in BookData.BookSkillDataList)
            {
              if(kvp.Value.MinSkill == 0 && !mListener.SimDescription.SkillManager.HasElement(kvp.Value.SkillGuid))
              {
                skillChoices.Add(kvp.Value);
              }
            }
            if(skillChoices.Count < 1)  // if no skills remain that meet criteria, find a new gift
            {
              continue;
            }
          }
          break;
        }
        if(table == "BookSkill")
        {
          BookSkill skillbook = BookSkill.CreateOutOfWorld(skillChoices[RandomUtil.GetInt(skillChoices.Count - 1)]);
          mListener.Inventory.TryToAdd(skillbook);
        }
        else
        {
          IGameObject gift = GlobalFunctions.CreateObjectOutOfWorld(table, productVersion);
          mListener.Inventory.TryToAdd(gift);
        }
      }
      public override void Cleanup()
      {
        if(mJig != null)
        {
          mJig.Destroy();
            mJig = null;
        }
        base.Cleanup();
      }
      private void SetSkillModifier()
      {
        if (Actor.Occupation is PerformanceCareer)
        {
          float bonus = Actor.OccupationAsPerformanceCareer.GetSkillModifier();
          AlterSkillUpdateMultiplier(Actor.OccupationAsPerformanceCareer.GetAssociatedCommodityKind(), bonus);
        }
      }
    }

    /// <summary>
    /// Listener side of a sing-a-gram, created and linked by SingAGram.Run, which also supplies the
    /// singer and the jig.
    /// </summary>
    private sealed class ListenToSingAGram : Interaction<Sim, Sim>
    {
      public static readonly InteractionDefinition Singleton = new SingerCareer.ListenToSingAGram.Definition();
      private Sim mSingerSim;
      private SocialJigTwoPerson mJig;
      public bool mSuccess;
      public Sim SingerSim
      {
        set
        {
          mSingerSim = value;
        }
      }
      public SocialJigTwoPerson Jig
      {
        set
        {
          mJig = value;
        }
      }
      private sealed class Definition : InteractionDefinition<Sim, Sim, SingerCareer.ListenToSingAGram>
      {
        protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return true;
        }
      }
      /// <summary>
      /// Routes to the jig's B side, and a failed route cancels the singer. Setting RouteComplete
      /// releases the singer's wait loop. The listener then loops until an exit reason and returns
      /// the success flag the singer wrote.
      /// </summary>
      protected override bool Run()
      {
        if(!Actor.DoRoute(mJig.RouteToJigB(Actor)))
        {
          mSingerSim.AddExitReason(Sims3.Gameplay.Actors.ExitReason.CanceledByScript);
          return false;
        }
        mJig.RouteComplete = true;
        StandardEntry();
        BeginCommodityUpdates();
        DoLoop(ExitReason.Default);
        EndCommodityUpdates(mSuccess);
        StandardExit();
        return mSuccess;
      }
    }
    #endregion

    #region Abstract Career overrides

    #region Public Methods and Data Members

    public override string LocalizationName
    {
      get { return "SingerCareer"; }
    }

    protected override string FamilyNameKeyBase
    {
        get { return "Gameplay/SimNames/SingerFamilyName:Name"; }
    }

    protected override string MaleGivenNameKeyBase
    {
        get { return "Gameplay/SimNames/SingerMaleName:Name"; }
    }

    protected override string FemaleGivenNameKeyBase
    {
        get { return "Gameplay/SimNames/SingerFemaleName:Name"; }
    }

    protected override int GetNumberOfFamilyNames
    {
      get { return kNumLastNames; }
    }

    protected override int GetNumberOfMaleGivenNames
    {
      get { return kNumMaleFirstNames; }
    }

    protected override int GetNumberFemaleGivenNames
    {
      get { return kNumFemaleFirstNames; }
    }

    public override int AutographSocialLevel
    {
      get { return kAutographLevel; }
    }

    public override bool UsePerformForTipsBoomBox ()
    {
        return true;
    }

    #endregion

    #endregion
	
	#region Autonomy 
    /// <summary>
    /// Zeroes the per-song play counts so that random picks start level again.
    /// </summary>
    public override void PerformForTipsInit()
    {
      if (this.mNPCNumberOfTimesSongPerformed != null)
      {
        for (int i = 0; i < this.mNPCNumberOfTimesSongPerformed.Length; i++)
        {
          this.mNPCNumberOfTimesSongPerformed[i] = 0;
        }
      }
    }
	
    #region Singagram NPC Autonomy Stuff
    /// <summary>
    /// Builds the SingAGram menu entry matching the job's type, aimed at the job's target.
    /// </summary>
    public static InteractionObjectPair GetSingagramInteractionFromJob(SingagramJob job)
    {
      SingAGrams gram = GetSingAGramFromJobId(job.Id);
      return new InteractionObjectPair(new SingAGram.Definition(gram.ToString(), gram), job.Target);
    }

    /// <summary>
    /// Keeps the sing-a-gram target waiting for the singer and gives the target this situation's
    /// role. The lot-change handler is registered at construction and again after load, and removed
    /// on Dispose.
    /// </summary>
    public class WaitForSingagramSituation : RootSituation
    {
      public SingagramJob Job;
      public WaitForSingagramSituation()
      {
      }
      private WaitForSingagramSituation(SingagramJob job) :
        base(job.Lot)
      {
        Job = job;
        Job.Target.AssignRole(this);
        Sim.OnLotChangedEvent += new Sim.OnLotChanged(OnSimLotChanged);
        // Init the first child
        SetState(new WaitAround(this));
      }
      public override void PostLoad()
      {
        base.PostLoad();
        Sim.OnLotChangedEvent += new Sim.OnLotChanged(OnSimLotChanged);
      }
      public override void Dispose()
      {
        base.Dispose();
        Sim.OnLotChangedEvent -= new Sim.OnLotChanged(OnSimLotChanged);
      }
      /// <summary>
      /// A deleted participant only loses the role.
      /// </summary>
      protected override void OnParticipantDeleted(Sim participant)
      {
        participant.RemoveRole(this);
      }
      protected override void CleanUp()
      {
        if(Job != null && Job.Target != null)
        {
          Job.Target.RemoveRole(this);
        }
        base.CleanUp();
      }
      private void OnSimLotChanged(Sim s, Lot oldLot, Lot newLot)
      {
        // The person we were waiting for left the lot, back to work!
        if(s == Job.Target)
        {
          ForceLeaveJob();
        }
      }
      /// <summary>
      /// Ends the job as invalid; used when the target leaves the lot, waits too long or the wait
      /// interaction fails.
      /// </summary>
      private void ForceLeaveJob()
      {
        Job.LeaveJob(Sims3.Gameplay.Careers.Career.LeaveJobReason.kJobBecameInvalid);
      }

      public static WaitForSingagramSituation CreateWaitForSingagramSituation(SingagramJob job)
      {
        return new WaitForSingagramSituation(job);
      }

      private class WaitAround : ChildSituation<WaitForSingagramSituation>
      {
        [Tunable, TunableComment("Max number of Sim hours that customer Sim will wait for a Singagram when 'Perform Job' has been selected.  This is a fail-safe so we should tune this to be greater than the longest duration that a Job map tag icon can be visible for during any given day.")]
        private static float kMaxWaitHours = 20.0f;
        private static string[] kWaitAnims = new string[]{
                                          "a_react_waveA_standing_x",
                                          "a_react_waveB_standing_x",
                                          "a_soc_idle_neutral_boredLookAtWatch",
                                          "a_react_bored2_x"
                                        };
        private DateAndTime mInitTime;
        private AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;

        private WaitAround()
        {
        }

        public WaitAround(WaitForSingagramSituation parent) : base(parent)
        {
        }
        protected override void CleanUp()
        {
          if (mAlarmHandle != AlarmHandle.kInvalidHandle)
          {
            AlarmManager.RemoveAlarm(mAlarmHandle);
            mAlarmHandle = AlarmHandle.kInvalidHandle;
          }
          base.CleanUp();
        }
        /// <summary>
        /// Records when waiting began and pulses every five Sim minutes; CleanUp removes the alarm.
        /// </summary>
        public override void Init(WaitForSingagramSituation parent)
        {
          mInitTime = SimClock.CurrentTime();
          mAlarmHandle = AlarmManager.AddAlarmRepeating(0f, Utilities.TimeUnit.Minutes, PushWaitIfNecessary, 5f, Utilities.TimeUnit.Minutes,
            "Singagram Situation pulse", AlarmType.AlwaysPersisted, Parent.Job.Target);
        }
        /// <summary>
        /// Sim hours since Init, compared with kMaxWaitHours.
        /// </summary>
        private bool WaitedTooLong()
        {
          float elapsedHours = SimClock.ElapsedTime(TimeUnit.Hours, mInitTime);
          return elapsedHours > kMaxWaitHours;
        }

        /// <summary>
        /// Ends the job once the wait limit passes. The pulse returns early if the target is
        /// already waiting, listening to this singer, interacting with the singer, going home or
        /// going to school. Otherwise it forces a WaitForSim toward the singer at
        /// CriticalNPCBehavior and raises the target's autonomy detail level.
        /// </summary>
        private void PushWaitIfNecessary()
        {
          if(WaitedTooLong())
          {
            Parent.ForceLeaveJob();
          }

          WaitForSim.Definition waitForSim = new WaitForSim.Definition(WaitForSim.DefaultGetInteractionName,
            RouteToGoodLocationForWait, WaitBehavior);
          Sim owner = Parent.Job.Target;
          // already waiting
          if(owner.InteractionQueue.HasInteractionOfType(waitForSim))
          {
            return;
          }

          // don't push interaction if the singer Sim is in the interaction queue
          Sim singer = Parent.Job.Occupation.OwnerDescription.CreatedSim;
          IEnumerable<InteractionInstance> iiList = owner.InteractionQueue.InteractionList;
          foreach(InteractionInstance ii in iiList)
          {
            // Any of these means the target is already busy with the singer or is leaving, so no
            // wait is pushed on this pulse.
            if(ii is ListenToSingAGram && ii.LinkedInteractionInstance != null && ii.LinkedInteractionInstance.InstanceActor == singer)
            {
              return;
            }
            if(ii.Target == singer)
            {
              return;
            }
            if(ii is GoHome)
            {
              return;
            }
            if(ii is GoToSchoolInRabbitHole)
            {
              return;
            }
          }

          ForceSituationSpecificInteraction(singer, owner, waitForSim, null, null,
                       new Callback(OnWaitFail), InteractionPriorityLevel.CriticalNPCBehavior);
          owner.Autonomy.SetIsHighAutonomyLOD(true);
        }

        private void OnWaitFail(Sim s, float x)
        {
          Parent.ForceLeaveJob();
        }

        private bool RouteToGoodLocationForWait(Sim actor, Sim target)
        {
          return true;
        }

        /// <summary>
        /// Lowers the wait to UserDirected priority -1, so any queued interaction with higher
        /// priority ends it at once. It then alternates random wave or bored animations with idles.
        /// This continues until an exit reason, a next interaction, the wait limit or the job's map
        /// tag turning off, after which a target away from home is sent home.
        /// </summary>
        private bool WaitBehavior(Sim actor, Sim target)
        {
          // Exit this waitBehavior if we are higher priority, let us get RouteToInteraction out soon after
          WaitForSim wait = actor.InteractionQueue.GetCurrentInteraction() as WaitForSim;
          if(wait != null)
          {
            wait.SetPriority(new InteractionPriority(InteractionPriorityLevel.UserDirected, -1));
            InteractionInstance nextInteraction = actor.InteractionQueue.GetNextInteraction();
            if(nextInteraction != null)
            {
              if(nextInteraction.GetPriority().CompareTo(wait.GetPriority()) == 1)
              {
                return true;
              }
            }
          }
          // 50% chance to do an animation, 50% chance to just idle
          bool doAnimation;
          string waitAnim;
          float loopTime;
          bool waitedTooLong;
          do
          {
            doAnimation = RandomUtil.CoinFlip();
            if(doAnimation)
            {
              waitAnim = RandomUtil.GetRandomStringFromList(kWaitAnims);
              actor.PlaySoloAnimation(waitAnim, true);
            }
            else
            {
              actor.LoopIdle();
            }
            // After an animation the exit check uses no wait; after an idle it waits up to 5.
            loopTime = (doAnimation) ? 0f : 5f;
            if(actor.WaitForExitReason(loopTime, ExitReason.Default))
            {
              return true;
            }
            if(actor.InteractionQueue.GetNextInteraction() != null)
            {
              return true;
            }
            // Fail safe for fast forwarding time.  If we've waited long enough, let the singer go home
            waitedTooLong = WaitedTooLong();
            if(waitedTooLong)
            {
              Parent.ForceLeaveJob();
            }
            else if(Parent.Job.MapTagEnabled == false)
            {
              // End the jig early if the singer is gong to go home and turn off the tag
              Exit();
            }
          } while(Parent.Job.MapTagEnabled == true && !waitedTooLong);
          if (actor.LotCurrent != actor.LotHome)
            Sim.MakeSimGoHome(actor, false);

          return true;
        }
      }
    }
    #endregion

    #endregion
    #region Save/Load
    /// <summary>
    /// Replaces the learning arrays, the album purchase times and the song play counts on this
    /// object with empty ones, then returns base.Clone().
    /// </summary>
    public override Occupation Clone()
    {
      mLearnedValue = new float[(int)SingAGrams.Count];
      mLearned = new bool[(int)SingAGrams.Count];
      mLastPurchaseTimes = new Dictionary<ulong, DateAndTime>();
      mNPCNumberOfTimesSongPerformed = new int[0];
      return base.Clone();
    }
    #endregion
  }

}
