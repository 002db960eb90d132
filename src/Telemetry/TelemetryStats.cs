/*
 * Sets up one statistics collector per game session, held in the static Session field. The private
 * constructor means instances come only from Startup. Startup creates the instance, starts its
 * up-time timer, registers its events and, if a sim is selected, reports that sim's household.
 * Between Startup and Shutdown the counters, dictionaries, lists and timers below hold the state
 * that the rest of this partial class adds to. Shutdown stops the timers, reports the totals,
 * unregisters the events and clears Session, so it must run only after Startup and only once per
 * session.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using static Sims3.Gameplay.ChildAndTeenUpdates.BoardingSchool;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Opportunities;
using static Sims3.Gameplay.Passport.PassportChallenges;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using static Sims3.SimIFace.SocialFeatures.Passport;
using static Sims3.UI.BuildController;


namespace Sims3.Gameplay.Telemetry
{
    public partial class TelemetryStats
    {
		/// <summary>
		/// The audio key names are const strings, so they are fixed at compile time and can be used
		/// as switch case labels or as dictionary keys without allocating a new string.
		/// </summary>
		private const string kAudioQualityKey = "AudioQuality";

		private const string kVoiceLevelKey = "VoiceLevel";

		private const string kSoundFXLevelKey = "SoundFXLevel";

		private const string kMusicLevelKey = "MusicLevel";

		private const string kAmbientLevelKey = "AmbientLevel";

		private const string kVoiceMuteKey = "VoiceMute";

		private const string kSoundFXMuteKey = "SoundFXMute";

		private const string kMusicMuteKey = "MusicMute";

		private const string kAmbientMuteKey = "AmbientMute";

		private const string kFocusMuteKey = "FocusMute";

		private const string kAudioOutputModeKey = "AudioOutputMode";

		/// <summary>
		/// Created empty with each instance, so a new session starts with no listeners and does not
		/// share any with an earlier one.
		/// </summary>
		private List<EventListener> mEventListeners = new List<EventListener>();

		private int mBirthCount;

		private int mSelectableSimDeathCount;

		private int mNumberOfSimsInSelectedHousehold;

		private bool mGoHomeShortcutUsed;

		/// <summary>
		/// This field has no initializer and the constructor is empty, so it is null until some
		/// other code assigns it. The same holds for every collection field here that is declared
		/// without "= new".
		/// </summary>
		private Dictionary<ulong, int> mChosenLotCounts;

		private int mChildrenTakenBySocialWorker;

		private int mPetTakenBySocialWorker;

		private Dictionary<AfterschoolActivityType, int> mAfterSchoolActivityCounts;

		private int mPranksPulled;

		private int mHouseholdMoved;

		private int mNumPetsAdopted;

		private int mPetPutUpForAdoption;

		private int mPetHadOffspring;

		private int mLoginDialogCancelClicked;

		private int mLoginDialogOKClicked;

		private int mBuyFeaturedItemClicked;

		private int mBuyFeaturedItemDialogCanceled;

		private int mBuyFeaturedItemSuccess;

		private int mBuyFeaturedItemNotEnoughSimPoints;

		private int mBuyFeaturedItemAlreadyOwned;

		private int mBuyFeaturedItemUnknownFailure;

		private int mBuySimPointsOkClicked;

		private int mBuySimPointsCancelClicked;

		private Dictionary<TraitNames, int> mGainReinforcementTrait;

		private Dictionary<TraitNames, int> mLoseReinforcementTrait;

		private Dictionary<TraitNames, int> mTraitReinforced;

		private int mObjectPurchaseCount;

		private int mObjectPurchaseOnFurnishedLotCount;

		private Dictionary<string, int> mFeaturedItemsViewed;

		private Dictionary<string, int> mFeaturedItemsClicked;

		private int mCollectedRelicCount;

		private int mMagicGnomesCollected;

		/// <summary>
		/// The key pairs an occupation with a job id, so the same job under two occupations is
		/// counted separately.
		/// </summary>
		private PairedListDictionary<Pair<OccupationNames, JobId>, int> mNumJobsCompleted;

		private PairedListDictionary<Pair<OccupationNames, JobId>, int> mNumJobsMissed;

		private Dictionary<BoardingSchoolTypes, int> mBoardingSchoolCounts;

		/// <summary>
		/// Not initialized, so a new session starts at the enum's default (zero) value.
		/// </summary>
		private TelemetryStats.GameModes mGameMode;

		private int mInteractionCancelationCount;

		private int mDesignModeCount;

		private int mCasModeCount;

		private int mLessonYesCount;

		private int mLessonClosedCount;

		private int mLessonNeverCount;

		private int mNumberOfAutonomousInteractionsCancelled;

		/// <summary>
		/// A running total of autonomous interactions, kept next to the cancelled count above so
		/// the two can be compared.
		/// </summary>
		private int mTotalNumberofAutonomousInteractions;

		private int mMapViewEnteredCount;

		private Dictionary<string, int> mServiceNPCFiredCounts;

		private Dictionary<string, int> mServiceNPCKissedCounts;

		private Dictionary<string, int> mServiceNPCMarriedCounts;

		private List<TraitNames> mRewardsPurchased;

		private Dictionary<Pair<string, string>, int> mTombEntryCounts;

		private Dictionary<Pair<string, string>, int> mTombCompletionCounts;

		private List<TelemetryStats.VacationTelemetryInfo> mVacationInfo;

		private uint mAdoptionCount;

		private uint mChildrenBorn;

		private List<TelemetryStats.PartyTelemetryInfo> mPartyInfo;

		private Dictionary<MinorPetSpecies, int> mMinorPetSpeciesCaught;

		private Dictionary<CASAgeGenderFlags, List<float>> mAgeOptionChanges;

		/// <summary>
		/// Each Timer is constructed with its instance, so a new session starts with fresh timers.
		/// Of these, Startup starts only mTimerUpTime.
		/// </summary>
		private TelemetryStats.Timer mTimerUpTime = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimerSpentAtHome = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimerBuildBuyMode = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimerBuildMode = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimerLiveMode = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimerCasMode = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimerEditTown = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimerCameraNear = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimerCameraMedium = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimerCameraFar = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimerMotivePanel = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimeControllingBaby = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimeControllingToddler = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimeControllingChild = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimeControllingTeen = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimeControllingYoungAdult = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimeControllingAdult = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimeControllingElder = new TelemetryStats.Timer();

		private TelemetryStats.Timer mTimeInRidingPosture = new TelemetryStats.Timer();

		/// <summary>
		/// Pet timers are created on demand per age/species flag value. The dictionary starts
		/// empty, not pre-filled.
		/// </summary>
		private Dictionary<CASAgeGenderFlags, TelemetryStats.PetTimer> mPetTimers = new Dictionary<CASAgeGenderFlags, TelemetryStats.PetTimer>();

		private Dictionary<SimDescription.DeathType, int> mDeathTypeCounts = new Dictionary<SimDescription.DeathType, int>();

		private Dictionary<CASAgeGenderFlags, int> mAges = new Dictionary<CASAgeGenderFlags, int>();

		private Dictionary<CASAgeGenderFlags, int> mGenders = new Dictionary<CASAgeGenderFlags, int>();

		private Dictionary<CASAgeGenderFlags, int> mSpecies = new Dictionary<CASAgeGenderFlags, int>();

		private Dictionary<TraitNames, int> mTraits = new Dictionary<TraitNames, int>();

		private Dictionary<ResourceKey, int> mParts = new Dictionary<ResourceKey, int>();

		private List<int> mNumberOfSimsInHouseHold = new List<int>();

		private List<int> mNumberOfPetsInHouseHold = new List<int>();

		/// <summary>
		/// Two levels deep: the outer key is a ulong and the inner map goes from skill name to a
		/// level/points pair. Each inner map must be created before values can be added to it.
		/// </summary>
		private PairedListDictionary<ulong, PairedListDictionary<SkillNames, TelemetryStats.LevelPointPair>> mInitialSkillState = new PairedListDictionary<ulong, PairedListDictionary<SkillNames, TelemetryStats.LevelPointPair>>();

		private PairedListDictionary<ulong, PairedListDictionary<OccupationNames, TelemetryStats.LevelPointPair>> mInitialCareerState = new PairedListDictionary<ulong, PairedListDictionary<OccupationNames, TelemetryStats.LevelPointPair>>();

		private Dictionary<ServiceType, int> mServiceHireCounts = new Dictionary<ServiceType, int>();

		private Dictionary<string, int> mObjectPurchaseCounts = new Dictionary<string, int>();

		private Dictionary<ulong, int> mCollectedRockCounts = new Dictionary<ulong, int>();

		private Dictionary<ulong, int> mCaughtBugCounts = new Dictionary<ulong, int>();

		private Dictionary<OccupationNames, int> mCareerSelections = new Dictionary<OccupationNames, int>();

		/// <summary>
		/// Nested dictionaries: a lookup by occupation gives a second map from ulong to int, which
		/// must exist before it is indexed.
		/// </summary>
		private Dictionary<OccupationNames, Dictionary<ulong, int>> mCareerLevels = new Dictionary<OccupationNames, Dictionary<ulong, int>>();

		private Dictionary<SkillNames, Dictionary<ulong, int>> mSkillLevels = new Dictionary<SkillNames, Dictionary<ulong, int>>();

		private Dictionary<MetaAutonomyVenueType, int> mVenueVisitCounts = new Dictionary<MetaAutonomyVenueType, int>();

		private Dictionary<string, int> mCheatCounts = new Dictionary<string, int>();

		private Dictionary<BuffNames, int> mBuffs = new Dictionary<BuffNames, int>();

		private Dictionary<RabbitHoleType, int> mRabbitHoleVisits = new Dictionary<RabbitHoleType, int>();

		/// <summary>
		/// Initial and final celebrity levels are kept in separate maps with the same ulong key, so
		/// one entry can be matched with the other.
		/// </summary>
		private Dictionary<ulong, uint> mInitialCelebrityLevels = new Dictionary<ulong, uint>();

		private Dictionary<ulong, uint> mFinalCelebrityLevels = new Dictionary<ulong, uint>();

		/// <summary>
		/// Starts as the text "N/A" rather than null, so it can be written out before any
		/// interaction has set it.
		/// </summary>
		private string mLastInteractionInstance = "N/A";

		private string mLastInteractionInstanceName = "N/A";

		/// <summary>
		/// Starts at ulong.MaxValue, the largest possible ulong, not at zero.
		/// </summary>
		private ulong mLastAutonomousInteractionGroupId = ulong.MaxValue;

		/// <summary>
		/// Each lesson name maps to a pair of two int counts.
		/// </summary>
		private Dictionary<string, Pair<int, int>> mLessonInformation = new Dictionary<string, Pair<int, int>>();

		private List<Pair<DreamNames, Pair<string, DateAndTime>>> mDreamsCompleted = new List<Pair<DreamNames, Pair<string, DateAndTime>>>();

		/// <summary>
		/// Fixed at three slots, so an index outside 0 to 2 throws IndexOutOfRangeException. The
		/// pitch and rotate arrays below have the same size.
		/// </summary>
		private int[] mCameraZoomCount = new int[3];

		private int[] mCameraPitchCount = new int[3];

		private int[] mCameraRotateCount = new int[3];

		private Dictionary<ItemState, int> mBuildModePanelActivated = new Dictionary<ItemState, int>();

		private Dictionary<int, int> mTutorialResponseByID = new Dictionary<int, int>();

		private Dictionary<Pair<OpportunityNames, OpportunityEventType>, int> mOpportunitiesTracked = new Dictionary<Pair<OpportunityNames, OpportunityEventType>, int>();

		/// <summary>
		/// These counters are uint, so they cannot go below zero, and in an unchecked context an
		/// increment past uint.MaxValue wraps to zero.
		/// </summary>
		private uint mFriendsBlockFriendCount;

		private uint mFriendsUnblockFriendCount;

		private uint mFriendsInviteFriendCount;

		private uint mFriendsAcceptFriendCount;

		private uint mFriendsRejectFriendCount;

		private uint mFriendsRemoveFriendCount;

		private uint mSearchedForFriendCount;

		private uint mWallSendPostCount;

		private uint mWallSendPostToSelfCount;

		private uint mWallPlayerConnectToFriendOnTheirWallCount;

		private uint mWallPostToFacebookCount;

		private uint mWallPostToTwitterCount;

		private uint mWallSendCommentCount;

		private uint mWallSendCommentToSelfCount;

		private uint mWallSendPostImageCount;

		private uint mWallSendPostImageToSelfCount;

		private uint mWallHidePostCount;

		private uint mWallFlagPostCount;

		private uint mWallDeletePostCount;

		private uint mWallFlagCommentCount;

		private uint mWallDeleteCommentCount;

		private uint mLikeSystemPostCount;

		private uint mProfileChallengeCompletedCount;

		private uint mWallLikeCommentCount;

		private uint mWallLikePostCount;

		private uint mPassportCancelPassportCount;

		private uint mSimsSentAway;

		private uint mSimsRemoved;

		private uint mSessionAchievementCompletedOffline;

		private uint mOfflineAchievementUploadFails;

		private uint mOfflineAchievementUploadSucesses;

		/// <summary>
		/// Declared without an initializer, like the other lists that follow, so these are null
		/// until some other code assigns them.
		/// </summary>
		private List<Guid> mSessionCompletedAchievementGuids;

		private List<uint> mSimportErrors;

		private List<PassportPostingEventArgs> mPassportAcceptHostMySimInviteArgs;

		private List<PassportPostingEventArgs> mPassportRejectPassportInviteArgs;

		private List<ChallengeCompleteEventArgs> mChallengeCompleteEventArgs;

		/// <summary>
		/// Nine slots, indices 0 to 8. Any larger index throws IndexOutOfRangeException.
		/// </summary>
		private int[] mActionQueueSizeAtAdd = new int[9];

		private int mBuildUndoCount;

		private int mBuyUndoCount;

		private int mBuildRedoCount;

		private int mBuyRedoCount;

		private bool mbMotivePanelShowing;

		private bool mbAudioChangedDuringSession;

		private int mBuildModeCount;

		private int mBuyModeCount;

		/// <summary>
		/// Tracks whether a camera timer is running, used together with mCameraLevel.
		/// </summary>
		private bool mbCameraTimerRunning;

		private TelemetryStats.CameraZoomLevel mCameraLevel;

		private PairedListDictionary<OccupationNames, int> mCareerFiredCounts;

		private PairedListDictionary<OccupationNames, int> mCareerQuitCounts;

		/// <summary>
		/// Keyed by a ulong paired with an occupation and holding a bool, so each (ulong,
		/// occupation) pair has one yes/no flag.
		/// </summary>
		private PairedListDictionary<Pair<ulong, OccupationNames>, bool> mCareerWentToWorkToday;

		private PairedListDictionary<OccupationNames, int> mCareerMissedDayCounts;

		/// <summary>
		/// The key pairs an occupation with an int, so counts for different int values under one
		/// occupation are kept separate.
		/// </summary>
		private PairedListDictionary<Pair<OccupationNames, int>, int> mOccupationWorkDayEndedCounts;

		/// <summary>
		/// The single shared session. It is null before Startup and after Shutdown, so code that
		/// reads it outside that window must check for null.
		/// </summary>
		public static TelemetryStats Session;

		/// <summary>
		/// Private and empty, so only code inside this class can create an instance, and every
		/// field gets only its declared initializer.
		/// </summary>
		private TelemetryStats()
		{
		}

		/// <summary>
		/// Builds a new session and makes it the one in Session. It must run before anything that
		/// reads TelemetryStats.Session.
		/// </summary>
		public static void Startup()
		{
			// Assigns Session first, so the later steps, and any code they call that reads
			// Session, see the new instance.
			TelemetryStats.Session = new TelemetryStats();
			// The up-time timer starts before the events are registered, so the time spent on
			// registration and household reporting is counted.
			TelemetryStats.Session.mTimerUpTime.Start();
			TelemetryStats.Session.RegisterEvents();
			// PlumbBob.SelectedActor can be null when no sim is selected, and in that case no
			// household is reported.
			Sim selectedActor = PlumbBob.SelectedActor;
			if (selectedActor != null)
			{
				// Reports the selected sim's Household so the session starts out knowing which
				// household is active.
				TelemetryStats.Session.ReportHouseholdSelection(selectedActor.Household);
			}
		}

		/// <summary>
		/// Ends the session. It reads Session without checking for null, so calling it before
		/// Startup, or a second time, throws NullReferenceException at the first step.
		/// </summary>
		public static void Shutdown()
		{
			// Timers are stopped before the report so that the durations it reads are final and no
			// longer growing.
			TelemetryStats.Session.StopAllTimers();
			// Runs while the listeners are still registered and Session is still set, so the
			// report can read all the data the session collected.
			TelemetryStats.Session.ReportCumulativeMeasurements();
			// Listeners are removed before Session is cleared, while the instance is still
			// reachable through the field.
			TelemetryStats.Session.UnregisterEvents();
			// Clearing the field drops the session, so the next Startup begins with all fields
			// back at their initial values.
			TelemetryStats.Session = null;
		}
    }
}
