/*
 * Runs as a simulator task that keeps the signed-in profile's list of dynamic challenges. The list
 * is built from shipped challenge-set XML, from downloaded challenge resources and from a
 * per-profile progress save, and each challenge is filtered by the downloaded manifest and the
 * installed products. A login callback in Notify queues OnSignedInToCrossroads, which reads the
 * save, merges in game-data and downloaded challenges and writes the save back; logout saves and
 * tears the state down, and world quit saves, destroys and reloads. Every Simulate call runs
 * Update, which attaches the selected household's Sims, shows the new-challenges notification,
 * drops completed challenges and starts at most one completion post at a time, whose result
 * returns through Notify. All state lives in one lazily created singleton, and the static helpers
 * that read sSingleton assume Instance has already been read.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.DynamicChallenges
{
    /// <summary>
    /// Deriving from Task lets the simulator call Simulate once Initializer adds the instance, and
    /// implementing ISocialFeaturesEventListener lets OnStartup register it so Notify receives
    /// login, logout, upload and badge callbacks.
    /// </summary>
    public class DynamicChallengeManager : Task, ISocialFeaturesEventListener
    {

        #region Event Declarations

        /// <summary>
        /// Raised only through OnCompleteAchievement, with a null sender and event args carrying
        /// the challenge Guid and whether the completion was stored offline.
        /// </summary>
        static public event DynamicChallenge.AchievementCompleteHandler AchievementCompletionEvent;

        /// <summary>
        /// The null test is needed because raising an event with no subscribers would throw.
        /// SignalCompletedChallenge calls this last, after the completion has either been queued
        /// for posting or stored offline, so handlers see the final offline flag.
        /// </summary>
        static public void OnCompleteAchievement(DynamicChallenge challenge, bool offline)
        {
            if(AchievementCompletionEvent != null)
            {
                AchievementCompletionEvent(null, new DynamicChallenge.AchievementCompleteEventArgs(challenge.ChallengeGuid, offline));
            }
        }
        /// <summary>
        /// Raised with a null sender and null event args, so handlers must not read the arguments;
        /// Notify raises it when a completion post returns anything other than OK.
        /// </summary>
        static public event DynamicChallenge.AchievementCompleteHandler CompletionUploadFailedEvent;

        static public void OnCompletionUploadFail()
        {
            if (CompletionUploadFailedEvent != null)
            {
                CompletionUploadFailedEvent(null, null);
            }
        }
        /// <summary>
        /// Raised, like the failure event, with null sender and null args, after Notify has removed
        /// the challenges the database now lists as completed.
        /// </summary>
        static public event DynamicChallenge.AchievementCompleteHandler CompletionUploadSucceededEvent;

        static public void OnCompletionUploadSucceed()
        {
            if (CompletionUploadSucceededEvent != null)
            {
                CompletionUploadSucceededEvent(null, null);
            }
        }

        #endregion

        //Constants
        public const int kNumRecentBadges = 10;
        /// <summary>
        /// Passed to LoadSaveManager in place of a login name, so the downloaded resource-key list
        /// is stored once and shared by every profile instead of being kept per profile.
        /// </summary>
        private const string kSharedSaveDirectory = "shared";
        private const string kNoChallengeDownloadFlag = "noChallengeDownload";
        /// <summary>
        /// When this command-line switch is present, ManifestHasChallengeGuid accepts every Guid
        /// and ReconcileMissingEntries clears every missing entry.
        /// </summary>
        private const string kAllowLocalTestingFlag = "localChallengeTest";

        //Date Components of CRTIME
        private const int CRTIME_DAY_SHIFT = 11;
        /// <summary>
        /// The masks place the day in bits 11 to 15 (0 to 31), the month in bits 16 to 19 and the
        /// year in bits 20 to 31. VerifyCompletedDataWithXR masks and then shifts each field; for a
        /// raw value of 0x0001A000, (0x0001A000 &amp; 0xF800) &gt;&gt; 11 gives day 20 and
        /// (0x0001A000 &amp; 0xF0000) &gt;&gt; 16 gives month 1.
        /// </summary>
        private const uint CRTIME_DAY_MASK = 0x0000F800;
        private const int CRTIME_MON_SHIFT = 16;
        private const uint CRTIME_MON_MASK = 0x000F0000;
        private const int CRTIME_YEAR_SHIFT = 20;
        private const uint CRTIME_YEAR_MASK = 0xFFF00000;

        /// <summary>
        /// FIFO of Guids waiting to be posted. Update posts only index 0 and the post-completion
        /// branch of Notify removes index 0, so Guids go out one at a time in the order queued.
        /// </summary>
        private List<System.Guid> mCurrentUploadingChallenges = new List<System.Guid>();
        /// <summary>
        /// Null until a load, sign-in or download creates it, and set back to null by
        /// DestroyChallenges and Dispose, which is why nearly every reader checks it first.
        /// </summary>
        private List<DynamicChallenge> mCurrentChallenges;
        /// <summary>
        /// -1 means the baseline friend count is unknown. Load overwrites it from the save's
        /// OriginalNumFriends, and the badges-info callback fills it from the live friend count
        /// only while it is still -1; being static, it survives DestroyChallenges.
        /// </summary>
        private static int mOriginalNumberOfFriends = -1;
        
        /// <summary>
        /// True from the moment Update posts the queue head until Notify handles that post's
        /// result; while true, Update starts no further post.
        /// </summary>
        private bool mIsUploadingChallenge = false;
        /// <summary>
        /// Holds the previous tick's edit-town state so Update can detect the tick on which edit
        /// town is left.
        /// </summary>
        private bool mIsInEditTownState = false;

        /// <summary>
        /// Guids of challenges added from shipped game data. AddInstalledChallenge and
        /// AddNewChallenge refuse any Guid already here, so the same set is not added twice, and
        /// Save writes the list as GameDataChallenge elements.
        /// </summary>
        private List<System.Guid> mChallengesLoaded = new List<System.Guid>();
        /// <summary>
        /// Guids of downloaded challenges already turned into DynamicChallenge objects. Checked
        /// before building a downloaded challenge, saved as DownloadedChallenge elements, and its
        /// count is reported to the database as the number downloaded.
        /// </summary>
        private List<System.Guid> mChallengesDownloaded = new List<System.Guid>();
        /// <summary>
        /// Resource keys of downloaded challenge files, kept in the shared save rather than per
        /// profile; null until LoadDownloadedResourceKeys or a hot-install callback supplies a key.
        /// </summary>
        private List<ResourceKey> mDownloadedChallengeKeys;

        /// <summary>
        /// When true, Update uploads offline completions and adds a repeating
        /// ForceCompleteOneChallenge alarm on each tick it runs.
        /// </summary>
        private bool mForceOfflineUpload = false;
        /// <summary>
        /// True while the posts in flight came from UploadOfflineChallengeCompletions; Notify then
        /// passes each post result to RemoveCompletedOfflineChallengeAtIndex so the attempted list
        /// is consumed in step with the results.
        /// </summary>
        private bool mWasOfflineUpload = false;
        /// <summary>
        /// False until the selected household's Sims are attached to the current challenges.
        /// Save-game load, world quit and DestroyChallenges reset it so Update attaches again, and
        /// download paths use it to decide whether new challenges need attaching and starting.
        /// </summary>
        private bool mIsAttachedToSims = false;

        /// <summary>
        /// Gates the delegate test harness in the constructor and in RunTestHarnessFunctions; it
        /// starts false.
        /// </summary>
        private static bool sRunDelegatesTest = false;

        /// <summary>
        /// Kept at kNumRecentBadges entries, padded with Guid.Empty. The head is the oldest entry
        /// and new Guids join the tail, so AddCompletedChallenge and ForceEnqueueOfGuid keep the
        /// size by dequeuing one before enqueuing one.
        /// </summary>
        private Queue<System.Guid> mRecentlyCompletedChallengeIDs = new Queue<System.Guid>(kNumRecentBadges);

        /// <summary>
        /// Set by SetNewChallengesAvailable. Update shows the notification once while this is true
        /// and mNewChallengesTNSShown is false, and opening the challenge wall page clears both
        /// flags.
        /// </summary>
        private bool mNewChallengesAvailable = false;
        private bool mNewChallengesTNSShown = false;
        /// <summary>
        /// Guids met in game data, saves or downloads that the manifest does not list. While the
        /// manifest has no entries, ManifestHasChallengeGuid rejects exactly these Guids and
        /// accepts everything else.
        /// </summary>
        private List<Guid> mMissingEntries = new List<Guid>();
        private EventListener mHouseholdChangedEventListener = null;
        private EventListener mLoadingScreenDisposedEventListener = null;
        /// <summary>
        /// Set when sign-in finds no readable save. VerifyCompletedDataWithXR then saves once badge
        /// data has arrived, and the badges-info branch of Notify clears it afterwards.
        /// </summary>
        private bool mIsCreateSave = false;
        /// <summary>
        /// These three lists track completions made without a connection.
        /// mChallengesCompletedOffline holds Guids waiting to be sent, the attempted list holds
        /// Guids queued by UploadOfflineChallengeCompletions and consumed one per post result, and
        /// the failed list collects attempted Guids whose post did not return OK.
        /// </summary>
        private List<System.Guid> mChallengesCompletedOffline = new List<Guid>();
        private List<System.Guid> mChallengesCompletedOfflineAndAttemptedUpload = new List<Guid>();
        private List<System.Guid> mChallengesCompletedOfflineAndFailedUpload = new List<Guid>();
        /// <summary>
        /// Handle of the non-persisted alarm that triggers the dynamic-challenges tutorial three
        /// sim hours after a loading screen closes.
        /// </summary>
        private AlarmHandle mTutorialWait3SimHours = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// The new-challenges notification currently shown, or null. OnTnsClosed clears it when the
        /// player closes it, and CheckTnsVisibility replaces it when it stops being visible.
        /// </summary>
        private Sims3.UI.StyledNotification mTNSMessage = null;

        /// <summary>
        /// Set by VerifyLogin from the account and used by Save, Load and PackageIzeSaveFile as the
        /// save directory name. Sign-out resets them to an empty name and id 0, so saving and
        /// loading stop until the next valid login.
        /// </summary>
        private string mLastValidLoginName = string.Empty;
        private long mLastValidLoginID = -1;
        #region Debug Variables

        /// <summary>
        /// Debug challenge created by AddTestChallenge and the event type it is set up to watch.
        /// </summary>
        private static DynamicChallenge sDebugChallenge = null;
        private static Sims3.Gameplay.EventSystem.EventTypeId sDebugID = Sims3.Gameplay.EventSystem.EventTypeId.kReadBook;
        #endregion


        #region Instance Variables and Access

        private static DynamicChallengeManager sSingleton = null;

        /// <summary>
        /// The manager is created on first read. Initializer reads it before OnStartup, and Dispose
        /// sets sSingleton back to null so the next read builds a fresh manager with empty state.
        /// </summary>
        static public DynamicChallengeManager Instance
        {
            get
            {
                if (sSingleton == null)
                {
                    sSingleton = new DynamicChallengeManager();
                }
                return sSingleton;
            }
        }

        /// <summary>
        /// Wraps the live list instead of copying it, so later changes show through the wrapper;
        /// returns null when no challenge list exists.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<DynamicChallenge> CurrentChallengesReadOnly
        {
            get
            {
                if (mCurrentChallenges != null)
                {
                    return mCurrentChallenges.AsReadOnly();
                }
                return null;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Only when sRunDelegatesTest is set, loads the delegate-list XML from a fixed path and
        /// builds the test harness. Any load or parse exception is swallowed so the manager is
        /// still created.
        /// </summary>
        private DynamicChallengeManager()
        {
            if (sRunDelegatesTest)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load("C:/Sims3/SB/GamePlay/Localbuild/GameAndNativeToolsWin32/Debug/ChallengeDelegateFunctions.xml");
                    BuildTestCase(doc);
                }
                catch (Exception)
                {
                    //bad case directory
                }
            }
        }

        #endregion

        #region Destructor
        ~DynamicChallengeManager()
        {

        }

        #endregion

        #region Private Instance Methods

        /// <summary>
        /// Records whether attachment succeeded, so Update keeps retrying on each tick until a
        /// selected household with Sims exists.
        /// </summary>
        private void AttachSimsToChallenges()
        {
            mIsAttachedToSims = AttachSimsToChallenges(mCurrentChallenges);
        }

        /// <summary>
        /// Returns false for a null list or when there is no selected Sim, household or Sims
        /// collection. An empty list still returns true whenever a household is selected, so the
        /// attached flag can become true before any challenge exists.
        /// </summary>
        private bool AttachSimsToChallenges(List<DynamicChallenge> challengesToAttach)
        {
            if (challengesToAttach == null)
            {
                return false;
            }
            if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null && PlumbBob.SelectedActor.Household.Sims != null)
            {

                foreach (DynamicChallenge challenge in challengesToAttach)
                {
                    challenge.AttachSimsToChallenges(PlumbBob.SelectedActor.Household.Sims);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Alarm callback that marks only the first current challenge for forced completion; it
        /// does nothing when the list is null or empty.
        /// </summary>
        private void ForceCompleteOneChallenge()
        {
            if (mCurrentChallenges != null && mCurrentChallenges.Count > 0)
            {
                mCurrentChallenges[0].ForceComplete = true;
            }
        }

        /// <summary>
        /// Disposes every challenge and resets all per-profile tracking, refilling the recent queue
        /// with kNumRecentBadges empty Guids. The downloaded resource keys and the database are
        /// left as they are, so callers clear DynamicChallengeDatabase themselves.
        /// </summary>
        private void DestroyChallenges()
        {
            if (mCurrentChallenges != null)
            {
                foreach (DynamicChallenge challenge in mCurrentChallenges)
                {
                    challenge.Dispose();
                }
            }
            mCurrentChallenges = null;
            mChallengesLoaded.Clear();
            mChallengesDownloaded.Clear();
            mMissingEntries.Clear();
            mChallengesCompletedOffline.Clear();
            mChallengesCompletedOfflineAndAttemptedUpload.Clear();
            mChallengesCompletedOfflineAndFailedUpload.Clear();
            ClearRecentlyCompletedChallengeQueue();
            mIsAttachedToSims = false;
            mNewChallengesAvailable = false;
            mNewChallengesTNSShown = false;
            mTNSMessage = null;
            GC.Collect();
        }

        /// <summary>
        /// After a save game loads, clears the attached flag so Update attaches the challenges to
        /// the newly selected household.
        /// </summary>
        private void OnFinishedLoadingSaveGameEventHandler(object sender, EventArgs e)
        {
            mIsAttachedToSims = false;
        }

        /// <summary>
        /// Starts the three-sim-hour tutorial alarm and, when logged in, queues a friend-status
        /// event. Returning Remove unregisters the listener, so this runs once for each world load
        /// that registers it.
        /// </summary>
        private ListenerAction OnLoadingScreenDisposed(Event e)
        {
            mTutorialWait3SimHours = AlarmManager.Global.AddAlarm(3f,
                                                          TimeUnit.Hours,
                                                          FireTutorial,
                                                          "FireTutorialForDynamicChallenges",
                                                          AlarmType.NeverPersisted,
                                                          null);

            if (Sims3.SimIFace.SocialFeatures.Accounts.IsLoggedIn())
            {
                Simulator.AddObject(new OneShotFunction(SendFriendEventTask));
            }
            return ListenerAction.Remove;
        }

        /// <summary>
        /// Lets each challenge react to the finished world load, then registers OnHouseholdChanged
        /// for household selection and for a Sim returning from passport, plus the loading-screen
        /// listener that starts the tutorial alarm.
        /// </summary>
        private void OnWorldLoadFinishedHander(object sender, EventArgs e)
        {
            if (mCurrentChallenges != null)
            {
                foreach (DynamicChallenge challenge in mCurrentChallenges)
                {
                    challenge.OnGameLoaded();
                }
            }
            mHouseholdChangedEventListener = EventTracker.AddListener(EventTypeId.kHouseholdSelected, OnHouseholdChanged);
            mHouseholdChangedEventListener = EventTracker.AddListener(EventTypeId.kPassportSentSimReturned, OnHouseholdChanged);
            mLoadingScreenDisposedEventListener = EventTracker.AddListener(EventTypeId.kLoadingScreenDisposed, OnLoadingScreenDisposed);
        }

        /// <summary>
        /// Saves before OnWorldQuit and DestroyChallenges so progress is written while the
        /// challenges still exist. It then clears the database and calls Load, which rebuilds the
        /// challenges from the save for the same login name.
        /// </summary>
        private void OnWorldQuitEventHandler(object sender, EventArgs e)
        {
            Save(true);

            if (mCurrentChallenges != null)
            {
                foreach (DynamicChallenge challenge in mCurrentChallenges)
                {
                    challenge.OnWorldQuit();
                }
            }
            mIsAttachedToSims = false;

            mHouseholdChangedEventListener = null;

            DestroyChallenges();

            DynamicChallengeDatabase.Instance.Clear();
            Load();
        }
        
        /// <summary>
        /// Runs as a one-shot task queued by Notify on login. It clears the database and returns
        /// early, skipping everything below, when VerifyLogin holds no name and id. Otherwise it
        /// downloads challenges, reconciles missing entries, loads the save, queues offline
        /// completions, then merges game-data, saved-key and newly downloaded challenges and saves.
        /// Each stage swallows its own exceptions, and challenges get OnGameLoaded at the end only
        /// if the player is in a world.
        /// </summary>
        private void OnSignedInToCrossroads()
        {
            //Set up state
            DynamicChallengeDatabase.Instance.Clear();
            try
            {
                if (!VerifyLogin())
                {
                    return;
                }
                try
                {
                    bool firstTime = true;
                    if (firstTime)
                    {
                        // Reconciling runs after the download so the manifest it checks against is
                        // the freshly downloaded one.
                        DownloadContent.DownloadChallenges();
                        ReconcileMissingEntries();
                    }
                    // A false Load means no save text was read or it failed to parse, so the later
                    // badge sync must create the save.
                    if (!Load())
                    {
                        mIsCreateSave = true;
                    }
                }
                catch (Exception)
                {
                    //something failed
                }
                

                // Queues the Guids Load restored from CompletedOffline elements; nothing is posted
                // unless the account is logged in.
                UploadOfflineChallengeCompletions();
                //Load all game data, from game data and get from database
                if (mCurrentChallenges == null)
                {
                    mCurrentChallenges = new List<DynamicChallenge>();
                }
                // The order matters: shipped sets come first, LoadChallengesFromResourceKeys uses
                // the keys Load read from the shared file, and the final Save writes the merged
                // list.
                try
                {
                    ParseChallengeSetsFromGameData();
                    LoadChallengesFromResourceKeys();
                    LoadNewlyDownloadedChallenges();
                    Save(false);     
                }
                catch (Exception)
                {
                    //something failed
                }
                
            }
            catch (Exception)
            {
                // Something bad happened
            }

            //notify the challenges
            if (GameStates.IsInWorld() && mCurrentChallenges != null)
            {
                foreach (DynamicChallenge challenge in mCurrentChallenges)
                {
                    challenge.OnGameLoaded();
                }
            }
        }

        /// <summary>
        /// Does nothing when no challenge list exists. Otherwise it folds attempted and failed
        /// uploads back into the offline list without duplicates, then removes those Guids from the
        /// other two lists; for example offline {A}, attempted {A, B} and failed {C} become offline
        /// {A, B, C} with both other lists empty. It then saves, tears down the state and forgets
        /// the login.
        /// </summary>
        public void OnSignedOutOfCrossroads()
        {
            if (mCurrentChallenges != null)
            {
                //change attempted uploads and failed uploads back to offline completes and save.
                if (mChallengesCompletedOfflineAndAttemptedUpload != null && mChallengesCompletedOfflineAndAttemptedUpload.Count > 0)
                {
                    foreach (System.Guid challengeID in mChallengesCompletedOfflineAndAttemptedUpload)
                    {
                        if (!mChallengesCompletedOffline.Contains(challengeID))
                        {
                            mChallengesCompletedOffline.Add(challengeID);
                        }
                    }
                }
                if (mChallengesCompletedOfflineAndFailedUpload != null && mChallengesCompletedOfflineAndFailedUpload.Count > 0)
                {
                    foreach (System.Guid challengeID in mChallengesCompletedOfflineAndFailedUpload)
                    {
                        if (!mChallengesCompletedOffline.Contains(challengeID))
                        {
                            mChallengesCompletedOffline.Add(challengeID);
                        }
                    }
                }
                if (mChallengesCompletedOffline != null)
                {
                    foreach (System.Guid challengeID in mChallengesCompletedOffline)
                    {
                        if (mChallengesCompletedOfflineAndAttemptedUpload.Contains(challengeID))
                        {
                            mChallengesCompletedOfflineAndAttemptedUpload.Remove(challengeID);
                        }
                        if (mChallengesCompletedOfflineAndFailedUpload.Contains(challengeID))
                        {
                            mChallengesCompletedOfflineAndFailedUpload.Remove(challengeID);
                        }
                    }
                }
                // Saving must come before DestroyChallenges and before the login name is cleared,
                // because Save needs both the challenge list and the name of the save directory.
                Save(false);
                //Destroy all challenges
                DestroyChallenges();

                DynamicChallengeDatabase.Instance.Clear();

                mLastValidLoginName = string.Empty;
                mLastValidLoginID = 0;
            }
        }

        /// <summary>
        /// Called once from Initializer. Hooks world quit, world load and save-game load, the
        /// hot-install callback for new challenge downloads, and registers this manager for
        /// social-feature callbacks.
        /// </summary>
        private void OnStartup()
        {
            World.OnWorldQuitEventHandler += OnWorldQuitEventHandler;
            World.OnWorldLoadFinishedEventHandler += OnWorldLoadFinishedHander;
            World.OnFinishedLoadingSaveGameEventHandler += OnFinishedLoadingSaveGameEventHandler;
            UIManager.NewHotInstallDynamicChallenge += HandleNewChallengeDownloadCallback;
            SocialFeaturesEventSystem.Instance.RegisterListener(this);
        }

        /// <summary>
        /// Handles keys reported by a hot install. Each unseen key of the accepted type is recorded
        /// and its challenge data read. A Guid missing from the manifest is noted and skipped;
        /// otherwise an undownloaded Guid is built with AddNewChallenge, joins the current list, is
        /// started in a world and attached when Sims are attached, and the shared key list is
        /// saved.
        /// </summary>
        private void HandleNewChallengeDownloadCallback(ResourceKey[] newChallengeKeys)
        {
            foreach (ResourceKey key in newChallengeKeys)
            {
                // Only keys with this type id are treated as challenge data; other keys in the
                // same install are ignored.
                if (key.TypeId == 206550257u)
                {
                    if (mDownloadedChallengeKeys == null || !mDownloadedChallengeKeys.Contains(key))
                    {
                        if (mDownloadedChallengeKeys == null)
                        {
                            mDownloadedChallengeKeys = new List<ResourceKey>();
                        }
                        mDownloadedChallengeKeys.Add(key);
                        DynamicChallengeData saveData = LoadSaveDataFromResourceKey(key);
                        if (!ManifestHasChallengeGuid(saveData.ChallengeGuid))
                        {
                            if (!mMissingEntries.Contains(saveData.ChallengeGuid))
                            {
                                mMissingEntries.Add(saveData.ChallengeGuid);
                            }
                            continue;
                        }
                        System.Guid downloadedID = saveData.ChallengeGuid;
                        // The Guid is recorded as downloaded even when AddNewChallenge rejects it
                        // for unmet product requirements, and the new-challenges flag is set
                        // either way.
                        if (!mChallengesDownloaded.Contains(downloadedID))
                        {
                            List<DynamicChallenge> toAdd = new List<DynamicChallenge>();
                            AddNewChallenge(saveData, toAdd);
                            
                            if (mCurrentChallenges == null)
                            {
                                mCurrentChallenges = new List<DynamicChallenge>();
                            }
                            mCurrentChallenges.AddRange(toAdd);
                            if (GameStates.IsInWorld())
                            {
                                foreach (DynamicChallenge challenge in toAdd)
                                {
                                    challenge.OnGameLoaded();
                                }
                            }
                            if (mIsAttachedToSims)
                            {
                                AttachSimsToChallenges(toAdd);
                            }
                            SetNewChallengesAvailable();
                            mChallengesDownloaded.Add(downloadedID);
                            SaveDownloadedResourceKeys();
                        }
                    }
                }
            }
            // Reported after the loop so the database sees the final downloaded count even when no
            // key was accepted.
            DynamicChallengeDatabase.Instance.SetNumDownloaded((uint)mChallengesDownloaded.Count);
        }

        /// <summary>
        /// Walks the saved keys backwards so RemoveAt leaves the indices still to visit unchanged.
        /// Keys whose resource no longer loads are dropped and the shared list rewritten.
        /// Undownloaded Guids in the manifest become installed challenges, and Guids absent from
        /// the manifest are noted missing. mCurrentChallenges must already exist, which
        /// OnSignedInToCrossroads ensures before calling.
        /// </summary>
        private void LoadChallengesFromResourceKeys()
        {
            if (mDownloadedChallengeKeys != null)
            {
                bool invalidKey = false;
                for (int i = mDownloadedChallengeKeys.Count - 1; i >= 0; --i)
                {
                    ResourceKey key = mDownloadedChallengeKeys[i];
                    DynamicChallengeData saveData = LoadSaveDataFromResourceKey(key);
                    if (saveData == null)
                    {//no longer valid.
                        mDownloadedChallengeKeys.RemoveAt(i);
                        invalidKey = true;
                        continue;
                    }
                    if (!mChallengesDownloaded.Contains(saveData.ChallengeGuid) && ManifestHasChallengeGuid(saveData.ChallengeGuid))
                    {
                        List<DynamicChallenge> toAdd = new List<DynamicChallenge>();
                        AddInstalledChallenge(saveData, toAdd);
                        mCurrentChallenges.AddRange(toAdd);
                        // Challenges are attached and started here only if Sims were already
                        // attached; otherwise Update attaches them later together with the rest.
                        if (mIsAttachedToSims)
                        {
                            AttachSimsToChallenges(toAdd);
                            foreach (DynamicChallenge challenge in toAdd)
                            {
                                challenge.OnGameLoaded();
                            }
                        }
                        mChallengesDownloaded.Add(saveData.ChallengeGuid);
                        SetNewChallengesAvailable();
                        continue;
                    }
                    else if (!ManifestHasChallengeGuid(saveData.ChallengeGuid) && !mMissingEntries.Contains(saveData.ChallengeGuid))
                    {
                        mMissingEntries.Add(saveData.ChallengeGuid);
                    }
                }
                if (invalidKey)
                {//at least one challenge is no longer valid.
                    SaveDownloadedResourceKeys();
                }
            }
            DynamicChallengeDatabase.Instance.SetNumDownloaded((uint)mChallengesDownloaded.Count);
        }

        /// <summary>
        /// Returns null only when the resource cannot be loaded. Otherwise it reads the first
        /// ChallengeData element's children, collecting Circumstance and ThemeKey nodes in lists
        /// and keeping every other element by name, a later duplicate name replacing an earlier
        /// one, then hands them to ParseDynamicChallengeData.
        /// </summary>
        private DynamicChallengeData LoadSaveDataFromResourceKey(ResourceKey key)
        {
            XmlDocument saveData = new XmlDocument();
            saveData = Sims3.SimIFace.Simulator.LoadFromResourceKey(key);

            if (saveData != null)
            {
                XmlNodeList elementsByTagName = saveData.GetElementsByTagName("ChallengeData");
                Dictionary<string, XmlElement> challengeElements = new Dictionary<string, XmlElement>();
                List<XmlNode> circumstanceNodes = new List<XmlNode>();
                List<XmlNode> themeNodes = new List<XmlNode>();

                XmlNode itemAt = elementsByTagName[0];
                foreach (XmlNode node in itemAt.ChildNodes)
                {
                    if (node.Name.Equals("Circumstance"))
                    {
                        circumstanceNodes.Add(node);
                        continue;
                    }
                    if (node.Name.Equals("ThemeKey"))
                    {
                        themeNodes.Add(node);
                        continue;
                    }
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        challengeElements[node.Name] = (XmlElement)node;
                    }
                }

                return ParseDynamicChallengeData(challengeElements, themeNodes, circumstanceNodes);
            }
            return null;
        }

        /// <summary>
        /// Parses every set key and pools the resulting challenge data. Guids the manifest lists go
        /// through AddInstalledChallenge, which also skips unmet product requirements and Guids
        /// already in mChallengesLoaded, and the rest are noted missing. Returns true only when at
        /// least one challenge was added; null keys or nothing new give false.
        /// </summary>
        private bool InstantiateAndAddGameDataChallengeSets(ResourceKey[] newSetKeys)
        {
            if (newSetKeys == null)
            {
                return false;
            }

            List<DynamicChallenge> toFill = new List<DynamicChallenge>();
            List<DynamicChallengeData> councated = new List<DynamicChallengeData>();
            ResourceKey key;
            for (int index = 0; index < newSetKeys.Length; index++)
            {
                key = newSetKeys[index];
                List<DynamicChallengeData> newChallengeData = ParseSetDataFromResourceKey(key);
                if (newChallengeData != null)
                {
                    councated.AddRange(newChallengeData);
                }
            }

            if (councated.Count > 0)
            {
                foreach (DynamicChallengeData newData in councated)
                {
                    if (ManifestHasChallengeGuid(newData.ChallengeGuid))
                    {
                        AddInstalledChallenge(newData, toFill);
                    }
                    else if (!mMissingEntries.Contains(newData.ChallengeGuid))
                    {
                        mMissingEntries.Add(newData.ChallengeGuid);
                    }
                }
                if (toFill.Count > 0)
                {
                    if (mCurrentChallenges == null)
                    {
                        mCurrentChallenges = new List<DynamicChallenge>();
                    }
                    // Recording the Guids stops a later call from adding the same game-data
                    // challenge again, and Save writes them as GameDataChallenge elements.
                    foreach (DynamicChallenge guide in toFill)
                    {
                        mChallengesLoaded.Add(guide.ChallengeGuid);
                    }
                    mCurrentChallenges.AddRange(toFill);
                    if (mIsAttachedToSims)
                    {
                        AttachSimsToChallenges(toFill);
                        foreach (DynamicChallenge challenge in toFill)
                        {
                            challenge.OnGameLoaded();
                        }
                    }
                    return true;
                }//else nothing to add
            }//else nothing to add
            return false;
        }

        /// <summary>
        /// Reads the ShippedChallenges table of the ChallengeSets data. Each row whose
        /// ProductShippedWith product is installed contributes an XML resource key built from its
        /// Filename, and a row without that value uses the enum's default. A missing data file or
        /// table adds nothing.
        /// </summary>
        private void ParseChallengeSetsFromGameData()
        {
            List<ResourceKey> challengeKeys = new List<ResourceKey>();
            XmlDbData xdd = XmlDbData.ReadData("ChallengeSets");
            if (xdd == null)
            {
                return;
            }
            XmlDbTable xdt = null;
            xdd.Tables.TryGetValue("ShippedChallenges", out xdt);
            if (xdt != null)
            {
                Sims3.SimIFace.ProductVersion shippedWith;
                string setName, keyName;

                foreach (XmlDbRow row in xdt.Rows)
                {
                    setName = row.GetString("Name");
                    row.TryGetEnum("ProductShippedWith", out shippedWith, default(Sims3.SimIFace.ProductVersion));
                    if (!GameUtils.IsInstalled( shippedWith))
                    {
                        continue;
                    }

                    keyName = row.GetString("Filename");
                    int instanceId = row.GetInt("Id");
                    challengeKeys.Add(ResourceKey.CreateXMLKey(keyName, 0));
                }
                if (challengeKeys.Count > 0)
                {
                    InstantiateAndAddGameDataChallengeSets(challengeKeys.ToArray());
                }
            }
        }

        /// <summary>
        /// The new XmlDocument is replaced by the loaded resource, which can be null;
        /// ParseChallengeSetHelper returns null in that case.
        /// </summary>
        private List<DynamicChallengeData> ParseSetDataFromResourceKey(ResourceKey challengeSetKey)
        {
            System.Xml.XmlDocument setData = new System.Xml.XmlDocument();
            setData = Simulator.LoadFromResourceKey(challengeSetKey);

            return ParseChallengeSetHelper(setData);
        }

        /// <summary>
        /// Returns null for a null document; otherwise one DynamicChallengeData per
        /// DynamicChallengeData element anywhere in the document. The working dictionary and lists
        /// are cleared for each element so no child of one challenge leaks into the next, and a
        /// parse exception in any element ends the whole set.
        /// </summary>
        private List<DynamicChallengeData> ParseChallengeSetHelper(System.Xml.XmlDocument xmlData)
        {
            if (xmlData != null)
            {
                XmlNode root = xmlData["ChallengeSetData"];
                XmlElement xmlName = root["Name"];
                if (xmlName != null)
                {
                    string setName = xmlName.InnerText;
                }

                List<DynamicChallengeData> newChallenges = new List<DynamicChallengeData>();

                XmlNodeList elementsByTagName = xmlData.GetElementsByTagName("DynamicChallengeData");
                Dictionary<string, XmlElement> challengeElements = new Dictionary<string, XmlElement>();

                List<XmlNode> circumstanceNodes = new List<XmlNode>();
                List<XmlNode> themeNodes = new List<XmlNode>();

                foreach (XmlNode itemAt in elementsByTagName)
                {
                    challengeElements.Clear();
                    circumstanceNodes.Clear();
                    themeNodes.Clear();

                    foreach (XmlNode node in itemAt.ChildNodes)
                    {
                        if (node.Name.Equals("Circumstance"))
                        {
                            circumstanceNodes.Add(node);
                            continue;
                        }
                        if (node.Name.Equals("ThemeKey"))
                        {
                            themeNodes.Add(node);
                            continue;
                        }
                        if (node.NodeType == XmlNodeType.Element)
                        {
                            challengeElements[node.Name] = (XmlElement)node;
                        }
                    }

                    DynamicChallengeData newData = ParseDynamicChallengeData(challengeElements, themeNodes, circumstanceNodes);
                    newChallenges.Add(newData);
                }

                return newChallenges;
            }

            return null;
        }

        /// <summary>
        /// Comparison for sorting manifest entries by Guid: two null Guids are equal, a null Guid
        /// sorts before any other, and otherwise Guid.CompareTo decides.
        /// </summary>
        private static int EntryGuidComparison(UploadedChallengeManifestEntry x, UploadedChallengeManifestEntry y)
        {
            if (x.ChallengeGuid == null)
            {
                if (y.ChallengeGuid == null)
                {
                    return 0;
                }
                return -1;
            }
            else
            {
                if (y.ChallengeGuid == null)
                {
                    return 1;
                }
                return x.ChallengeGuid.CompareTo(y.ChallengeGuid);
            }
        }

        /// <summary>
        /// With the local testing switch every Guid passes. Otherwise, once the manifest has any
        /// entries, the Guid is converted to the XR string form and must appear in the manifest,
        /// and mMissingEntries no longer matters.
        /// </summary>
        public bool ManifestHasChallengeGuid(System.Guid challengeGuid)
        {
            //without a downloaded manifest, only challenges known to be missing are rejected.
            if (CommandLine.FindSwitch(kAllowLocalTestingFlag) != null)
            {
                return true; // Allow all challenges to load
            }

            uint manifestEntries = DownloadContent.GetNumChallengeManifestEntries();
            if (manifestEntries == 0)
            {
                return !mMissingEntries.Contains(challengeGuid);
            }
            string xrChallengeGuid = SocialFeatures.ConvertCSharpGuidToXRGuid(challengeGuid.ToString());
            if (DownloadContent.ChallengeManifestContainsEntry(xrChallengeGuid))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks backwards so RemoveAt leaves the indices still to visit unchanged. A Guid is
        /// removed when the manifest now lists it, or unconditionally with the testing switch; with
        /// an empty manifest and no switch nothing is removed.
        /// </summary>
        private void ReconcileMissingEntries()
        {
            for (int index = mMissingEntries.Count - 1; index >= 0; --index)
            {
                string guid = SocialFeatures.ConvertCSharpGuidToXRGuid(mMissingEntries[index].ToString());
                if (CommandLine.FindSwitch(kAllowLocalTestingFlag) != null || (DownloadContent.GetNumChallengeManifestEntries() > 0 &&
                    DownloadContent.ChallengeManifestContainsEntry(guid)))
                {
                    mMissingEntries.RemoveAt(index);
                }
            }
        }
        #region Parsing Instance Methods

        /// <summary>
        /// Reads each optional child element and falls back to a default when it is missing or
        /// empty: ids and input number 0, NecessaryCompletions 1, flags false, TriggerEvent
        /// kEventNone. Non-empty text that is not a valid number or bool makes Parse throw, and the
        /// exception leaves this method.
        /// </summary>
        private CircumstanceData ParseCircumstanceData(XmlNode toParse)
        {
            string innerText;
            uint circID = 0;
            XmlElement xmlCircID = toParse["Id"];
            if (xmlCircID != null)
            {
                innerText = xmlCircID.InnerText;
                if (!string.IsNullOrEmpty(innerText))
                {
                    circID = uint.Parse(innerText);
                }
            }

            string failureText;
            bool failureCondition = false;
            XmlElement xmlFailCondition = toParse["IsFailureCondition"];
            if (xmlFailCondition != null)
            {
                failureText = xmlFailCondition.InnerText;
                if (!string.IsNullOrEmpty(failureText))
                {
                    failureCondition = bool.Parse(failureText);
                }
            }

            string completionText;
            uint completionCondition = 0;
            XmlElement xmlCompleteID = toParse["CompletionConditionId"];
            if (xmlCompleteID != null)
            {
                completionText = xmlCompleteID.InnerText;
                if (!string.IsNullOrEmpty(completionText))
                {
                    completionCondition = uint.Parse(completionText);
                }
            }

            string inputText;
            int inputNumber = 0;
            XmlElement xmlInputNum = toParse["InputNumber"];
            if (xmlInputNum != null)
            {
                inputText = xmlInputNum.InnerText;
                if (!string.IsNullOrEmpty(inputText))
                {
                    inputNumber = int.Parse(inputText);
                }
            }

            string completionsText;
            int necessaryCompletions = 1;
            XmlElement xmlFoundReqs = toParse["NecessaryCompletions"];
            if (xmlFoundReqs != null)
            {
                completionsText = xmlFoundReqs.InnerText;
                if (!string.IsNullOrEmpty(completionsText))
                {
                    necessaryCompletions = int.Parse(completionsText);
                }
            }

            string specialTargetText;
            uint specialTargetId = 0;
            XmlElement xmlSpecTargID = toParse["SpecialTargetId"];
            if (xmlSpecTargID != null)
            {
                specialTargetText = xmlSpecTargID.InnerText;
                if (!string.IsNullOrEmpty(specialTargetText))
                {
                    specialTargetId = uint.Parse(specialTargetText);
                }
            }


            // StartFunctionName stays null when absent, while the check, count and feedback names
            // below fall back to their Default function names when absent or empty.
            string startFunctionName = null;
            XmlElement xmlStartFunction = toParse["StartFunctionName"];
            if (xmlStartFunction != null)
            {
                startFunctionName = xmlStartFunction.InnerText;
            }

            string checkFunctionName = null;
            XmlElement xmlCheckFunction = toParse["CheckFunctionName"];
            if (xmlCheckFunction != null)
            {
                checkFunctionName = xmlCheckFunction.InnerText;
            }
            if (string.IsNullOrEmpty(checkFunctionName))
            {
                checkFunctionName = "DefaultCheckFunction";
            }

            string countFunctionName = null;
            XmlElement xmlCountFunction = toParse["CountFunctionName"];
            if (xmlCountFunction != null)
            {
                countFunctionName = xmlCountFunction.InnerText;
            }
            if (string.IsNullOrEmpty(countFunctionName))
            {
                countFunctionName = "DefaultCountFunction";
            }

            string feedbackFunctionName = null;
            XmlElement xmlFeedbackFunction = toParse["FeedbackFunctionName"];
            if (xmlFeedbackFunction != null)
            {
                feedbackFunctionName = xmlFeedbackFunction.InnerText;
            }
            if (string.IsNullOrEmpty(feedbackFunctionName))
            {
                feedbackFunctionName = "DefaultFeedbackFunction";
            }

            string displayName = null;
            XmlElement xmlDisplayName = toParse["DisplayName"];
            if (xmlDisplayName != null)
            {
                displayName = xmlDisplayName.InnerText;
            }

            string innerEvent = null;
            EventTypeId triggerEvent = EventTypeId.kEventNone;  // just default to none...
            XmlElement xmlTriggerEvent = toParse["TriggerEvent"];
            if (xmlTriggerEvent != null)
            {
                innerEvent = xmlTriggerEvent.InnerText;
                if (!string.IsNullOrEmpty(innerEvent))
                {
                    // Text that does not name an EventTypeId leaves the trigger at kEventNone
                    // rather than throwing.
                    ParserFunctions.TryParseEnum<EventTypeId>(innerEvent, out triggerEvent, EventTypeId.kEventNone);
                }
            }

            string socialPrimitiveText = null;
            bool isSocialPrimitive = false;
            XmlElement xmlSocialPrimitive = toParse["IsSocialPrimitive"];
            if (xmlSocialPrimitive != null)
            {
                socialPrimitiveText = xmlSocialPrimitive.InnerText;
                if (!string.IsNullOrEmpty(socialPrimitiveText))
                {
                    isSocialPrimitive = bool.Parse(socialPrimitiveText);
                }
            }
            // SocialName is read only for social primitives; other circumstances get an empty
            // scoring tag even if the element exists.
            string defaultScoringTag = string.Empty;
            if (isSocialPrimitive)
            {
                XmlElement xmlSocialName = toParse["SocialName"];
                if (xmlSocialName != null)
                {
                    defaultScoringTag = xmlSocialName.InnerText;
                }
            }


            string thirdPartyText = null;
            bool satisfiableByThirdParty = false;
            XmlElement xmlThirdParty = toParse["SatisfiableByThirdParty"];
            if (xmlThirdParty != null)
            {
                thirdPartyText = xmlThirdParty.InnerText;
                if (!string.IsNullOrEmpty(thirdPartyText))
                {
                    satisfiableByThirdParty = bool.Parse(thirdPartyText);
                }
            }
            string checkOnTargetText = null;
            bool passTargetToCheckFun = false;
            XmlElement xmlCheckOnTarget = toParse["CallCheckFunctionOnTarget"];
            if (xmlCheckOnTarget != null)
            {
                checkOnTargetText = xmlCheckOnTarget.InnerText;
                if (!string.IsNullOrEmpty(checkOnTargetText))
                {
                    passTargetToCheckFun = bool.Parse(checkOnTargetText);
                }
            }
            // Whether any SubjectValuePair children exist chooses between the two CircumstanceData
            // constructors below.
            List<XmlNode> valuePairs = new List<XmlNode>();

            foreach (System.Xml.XmlNode node in toParse.ChildNodes)
            {
                if (node.Name.Equals("SubjectValuePair"))
                {
                    valuePairs.Add(node);
                }
            }
            //backwards compatible
            if (valuePairs.Count == 0)
            {
                // Older layout: one SubjectType plus StringEnumValue, KeyValue and EnumValue
                // children directly under the circumstance, each collected in document order.
                // Enum.Parse is case-sensitive here and throws for an unknown subject type name.
                string subjectText = null;
                ChallengeSubjectType subjectType = ChallengeSubjectType.None;
                XmlElement xmlSubjectType = toParse["SubjectType"];
                if (xmlSubjectType != null)
                {
                    subjectText = xmlSubjectType.InnerText;
                    if (!string.IsNullOrEmpty(subjectText))
                    {
                        subjectType = (ChallengeSubjectType)System.Enum.Parse(typeof(ChallengeSubjectType), subjectText);
                    }
                }
                List<string> enumNames = new List<string>();
                List<string> keyValues = new List<string>();
                List<System.UInt64> enumVals = new List<System.UInt64>();
                foreach (System.Xml.XmlNode node in toParse.ChildNodes)
                {
                    if (node.Name.Equals("StringEnumValue"))       
                    {
                        enumNames.Add(node.InnerText);
                    }
                    else if (node.Name.Equals("KeyValue"))
                    {
                        keyValues.Add(node.InnerText);
                    }
                    else if (node.Name.Equals("EnumValue"))
                    {
                        enumVals.Add(System.UInt64.Parse(node.InnerText));
                    }
                }
                return new CircumstanceData(circID, failureCondition, completionCondition, inputNumber, necessaryCompletions, specialTargetId,
                                            passTargetToCheckFun, startFunctionName, checkFunctionName, countFunctionName, feedbackFunctionName,
                                            isSocialPrimitive, defaultScoringTag, satisfiableByThirdParty, triggerEvent,
                                            subjectType, displayName, keyValues.ToArray(), enumNames.ToArray(), enumVals.ToArray());
            }
            else
            {
                // One pair is parsed per SubjectValuePair node, in document order; in this path
                // any circumstance-level SubjectType or value children are ignored.
                SubjectValuePair[] svps = new SubjectValuePair[valuePairs.Count];
                for (int svpCount = 0; svpCount < svps.Length; ++svpCount)
                {
                    svps[svpCount] = ParseSubjectValuePair(valuePairs[svpCount]);
                }
                return new CircumstanceData(circID, failureCondition, completionCondition, inputNumber, necessaryCompletions, specialTargetId,
                                            passTargetToCheckFun, startFunctionName, checkFunctionName, countFunctionName, feedbackFunctionName,
                                            isSocialPrimitive, defaultScoringTag, satisfiableByThirdParty, triggerEvent,
                                            displayName, svps);
            }

        }

        /// <summary>
        /// Pair children are named EnumName, KeyValue and UlongValue, unlike StringEnumValue and
        /// EnumValue in the older layout. SubjectType defaults to None when missing or empty, and
        /// UInt64.Parse throws on text that is not an unsigned number.
        /// </summary>
        private SubjectValuePair ParseSubjectValuePair(System.Xml.XmlNode toParse)
        {
            string subjectText = null;
            ChallengeSubjectType subjectType = ChallengeSubjectType.None;
            XmlElement xmlSubjectType = toParse["SubjectType"];
            if (xmlSubjectType != null)
            {
                subjectText = xmlSubjectType.InnerText;
                if (!string.IsNullOrEmpty(subjectText))
                {
                    subjectType = (ChallengeSubjectType)System.Enum.Parse(typeof(ChallengeSubjectType), subjectText);
                }
            }

            List<string> keyValues = new List<string>();
            List<string> enumNames = new List<string>();
            List<System.UInt64> enumVals = new List<ulong>();
            
            foreach (System.Xml.XmlNode node in toParse.ChildNodes)
            {
                if (node.Name.Equals("EnumName"))
                {
                    enumNames.Add(node.InnerText);
                }
                else if (node.Name.Equals("KeyValue"))
                {
                    keyValues.Add(node.InnerText);
                }
                else if (node.Name.Equals("UlongValue"))
                {
                    enumVals.Add(System.UInt64.Parse(node.InnerText));
                }
            }
            return new SubjectValuePair(subjectType, enumVals.ToArray(), keyValues.ToArray(), enumNames.ToArray());
        }

        /// <summary>
        /// Builds the circumstances keyed by id, where a duplicate id makes Dictionary.Add throw,
        /// and collects theme music names. Every challenge element is then read through the
        /// indexer, which throws KeyNotFoundException when any is absent. Empty text keeps the
        /// defaults: 0 points, Bronze, Expression, PC, no products, not expiring and today for each
        /// date.
        /// </summary>
        private DynamicChallengeData ParseDynamicChallengeData(Dictionary<string, XmlElement> challengeElements, List<XmlNode> themeNodes, List<XmlNode> circumstanceNodes)
        {
            DynamicChallengeData returnThis;
            Dictionary<uint, CircumstanceData> circumstances = new Dictionary<uint, CircumstanceData>();
            List<string> themeMusics = new List<string>();
            foreach (XmlNode circumstanceNode in circumstanceNodes)
            {
                CircumstanceData newCircumstance = ParseCircumstanceData(circumstanceNode);
                circumstances.Add(newCircumstance.CircumstanceId, newCircumstance);
            }
            foreach (XmlNode music in themeNodes)
            {
                themeMusics.Add(music.InnerText);
            }
            string chNameKey = challengeElements["NameKey"].InnerText;
            string chDescKey = challengeElements["DescriptionKey"].InnerText;
            string challengeGuid = challengeElements["ChallengeGuid"].InnerText;
            string unlockCodeID =challengeElements["UnlockCodeReward"].InnerText;
            string pointValueText = challengeElements["CrossroadsPointsReward"].InnerText;
            ushort pointValue = 0;
            if (!string.IsNullOrEmpty(pointValueText))
            {
                pointValue = ushort.Parse(pointValueText);
            }
            string difficultyText = challengeElements["Difficulty"].InnerText;
            DynamicChallenge.DynamicChallengeMedalType difficulty = DynamicChallenge.DynamicChallengeMedalType.Bronze; 
            if (!string.IsNullOrEmpty(difficultyText))
            {
                difficulty = (DynamicChallenge.DynamicChallengeMedalType)System.Enum.Parse(typeof(DynamicChallenge.DynamicChallengeMedalType), difficultyText);
            }
            
            string scopeText = challengeElements["ChallengeType"].InnerText;
            DynamicChallenge.DynamicChallengeScope challengeScope = DynamicChallenge.DynamicChallengeScope.Expression;
                if (!string.IsNullOrEmpty(scopeText))
                {
                    challengeScope = (DynamicChallenge.DynamicChallengeScope)System.Enum.Parse(typeof(DynamicChallenge.DynamicChallengeScope), scopeText);
                }

            string platformText = challengeElements["Platforms"].InnerText;
            DynamicChallenge.DynamicChallengePlatform challengePlatform = DynamicChallenge.DynamicChallengePlatform.PC; 
                if (!string.IsNullOrEmpty(platformText))
                {
                    challengePlatform = (DynamicChallenge.DynamicChallengePlatform)System.Enum.Parse(typeof(DynamicChallenge.DynamicChallengePlatform), platformText);
                }

            string requiredProducts_StringNode = challengeElements["RequiredProducts"].InnerText;
            // Turns space-separated product names into the comma-separated form Enum.Parse accepts
            // for a combination, so "A B" becomes "A, B" and parses to the two values ORed
            // together.
            requiredProducts_StringNode = requiredProducts_StringNode.Replace(" ", ", ");

            ProductVersion requiredProducts = default(ProductVersion);
            if (!string.IsNullOrEmpty(requiredProducts_StringNode))
            {
                requiredProducts = (ProductVersion)System.Enum.Parse(typeof(ProductVersion), requiredProducts_StringNode);
            }

            string expireText = challengeElements["Expires"].InnerText;
            bool expire = false;
                if (!string.IsNullOrEmpty(expireText))
                {
                    expire = bool.Parse(expireText);
                }
            string startText = challengeElements["StartDateTime"].InnerText;
            // DateTime.Parse reads the text with the current culture's formats, and an empty field
            // leaves the date at today.
            System.DateTime startDateTime = System.DateTime.Today;
            if (!string.IsNullOrEmpty(startText))
            {
                startDateTime = System.DateTime.Parse(startText);
            }

            string nonNewText = challengeElements["NonNewDate"].InnerText;
            System.DateTime nonNewDateTime = System.DateTime.Today;
            if (!string.IsNullOrEmpty(nonNewText))
            {
                nonNewDateTime = System.DateTime.Parse(nonNewText);
            }

            string endText = challengeElements["EndDateTime"].InnerText;
            System.DateTime endDateTime = System.DateTime.Today;
            if (!string.IsNullOrEmpty(endText))
            {
                endDateTime = System.DateTime.Parse(endText);
            }
            string setName = challengeElements["SetName"].InnerText;

            returnThis = new DynamicChallengeData(chNameKey, chDescKey, themeMusics, challengeGuid, unlockCodeID,
                                                       pointValue, difficulty, challengeScope, challengePlatform, requiredProducts,
                                                       expire, startDateTime, nonNewDateTime, endDateTime, setName);
            // Each circumstance gets its owner before the logic strings are parsed.
            foreach (CircumstanceData circumstance in circumstances.Values)
            {
                circumstance.Owner = returnThis;
            }
            string circumstanceString = challengeElements["LogicString"].InnerText;
            string failureString = challengeElements["FailureString"].InnerText;
            // Both roots are built from the same circumstance dictionary, so a circumstance id can
            // appear in the completion logic, the failure logic or both.
            returnThis.CircumstanceRoot = CircumstanceData.ConstructFromLogicString(circumstanceString, circumstances);
            returnThis.FailureRoot = CircumstanceData.ConstructFromLogicString(failureString, circumstances);
            returnThis.DebugName = challengeElements["Name"].InnerText;

            return returnThis;
        }
        #endregion Parsing Instance Methods

        #endregion


        #region PUBLIC

        #region Public Static Methods

        /// <summary>
        /// Reading Instance here creates the manager; adding it to the simulator makes Simulate
        /// run, and OnStartup then hooks the world and social-feature events.
        /// </summary>
        public static void Initializer()
        {
            Simulator.AddObject(Instance);
            Instance.OnStartup();
        }

        public static void Shutdown()
        {

        }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Disposes every challenge, nulls the lists and the singleton field; the object must not
        /// be used afterwards, and the next Instance read builds a new manager.
        /// </summary>
        public override void Dispose()
        {
            if (mCurrentChallenges != null)
            {
                foreach (DynamicChallenge challenge in mCurrentChallenges)
                {
                    challenge.Dispose();
                }
            }
            mCurrentChallenges = null;
            mChallengesCompletedOffline = null;
            mChallengesCompletedOfflineAndAttemptedUpload = null;
            mChallengesCompletedOfflineAndFailedUpload = null;
            mChallengesLoaded = null;
            mMissingEntries.Clear();
            mMissingEntries = null;
            sSingleton = null;
        }

        /// <summary>
        /// Writes the XML through LoadSaveManager under the login name and then loads it back under
        /// the same name.
        /// </summary>
        private void PackageIzeSaveFile(string compiledXMLFile)
        {
            LoadSaveManager.SaveChallengeData(compiledXMLFile, mLastValidLoginName);
            LoadSaveManager.LoadChallengeData(mLastValidLoginName);
        }

        /// <summary>
        /// DO NOT CALL THIS FUNCTION IF THERE IS ALREADY A SAVE FILE FOR THIS ACCOUNT
        /// </summary>
        public void CreateNewSave()
        {
            // Writes ProfileName, the current challenges, downloaded Guids, the database's
            // completed list and offline completions. Unlike Save it writes no OriginalNumFriends,
            // GameDataChallenge, RecentlyCompleted or MissingEntry elements, and any exception is
            // caught and dropped.
            try
            {
                StringWriter w = new StringWriter();
                CustomXmlWriter writer = new CustomXmlWriter(w);
                writer.WriteStartDocument();
                writer.WriteStartElement("ChallengeProgressSave");
                writer.WriteElementString("ProfileName", SocialFeatures.Profile.GetProfileName(SocialFeatures.Accounts.GetID()));
                if (mCurrentChallenges != null)
                {
                    foreach (DynamicChallenge entry in mCurrentChallenges)
                    {
                        writer.WriteStartElement("Challenge");
                        entry.SaveChallenge(writer);
                        writer.WriteEndElement();
                    }
                    SaveDownloadedList(writer);
                    DynamicChallengeDatabase.Instance.SaveCompletedList(writer);
                    SaveCompletedOfflineList(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                string compiledXMLFile = w.ToString();
                PackageIzeSaveFile(compiledXMLFile);
            }
            catch (Exception ex)
            {
                //something bad.
                string temp = ex.ToString();
            }
        }

        /// <summary>
        /// Leaves exactly kNumRecentBadges (10) empty Guids, the full-queue state that
        /// AddCompletedChallenge and ForceEnqueueOfGuid rely on when they dequeue one entry before
        /// enqueuing one.
        /// </summary>
        private void ClearRecentlyCompletedChallengeQueue()
        {
            mRecentlyCompletedChallengeIDs.Clear();
            for (int index = 0; index < kNumRecentBadges; ++index)
            {
                mRecentlyCompletedChallengeIDs.Enqueue(System.Guid.Empty);
            }
        }
        
        /// <summary>
        /// Writes the full progress document only when a challenge list exists and the login name
        /// is not null; write failures are caught and dropped. The shared downloaded-key file is
        /// written afterwards in every case, even when the profile save was skipped.
        /// </summary>
        public void Save(bool log)
        {
            if (mLastValidLoginName != null && mCurrentChallenges != null)
            {
                try
                {
                    
                    StringWriter w = new StringWriter();
                    CustomXmlWriter writer = new CustomXmlWriter(w);
                    writer.WriteStartDocument();
                    writer.WriteStartElement("ChallengeProgressSave");
                    writer.WriteElementString("ProfileName", SocialFeatures.Profile.GetProfileName(SocialFeatures.Accounts.GetID()));
                    writer.WriteElementString("OriginalNumFriends", mOriginalNumberOfFriends.ToString());
                    if (mCurrentChallenges != null)
                    {
                        foreach (DynamicChallenge entry in mCurrentChallenges)
                        {
                            writer.WriteStartElement("Challenge");
                            entry.SaveChallenge(writer);
                            writer.WriteEndElement();
                        }
                        SaveDownloadedList(writer);
                        SaveCompletedOfflineList(writer);
                        SaveGameDataChallenges(writer);
                        SaveRecentlyCompletedQueue(writer);
                        SaveMissingEntries(writer);
                        DynamicChallengeDatabase.Instance.SaveCompletedList(writer);
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    string compiledXMLFile = w.ToString();
                    PackageIzeSaveFile(compiledXMLFile);
                }
                catch (Exception ex)
                {
                    //something bad.
                    string temp = ex.ToString();
                }
            }
            SaveDownloadedResourceKeys();
        }
        /// <summary>
        /// One DownloadedChallenge element per Guid, read back by Load into mChallengesDownloaded.
        /// </summary>
        private void SaveDownloadedList(CustomXmlWriter writer)
        {
            foreach (System.Guid downloadedID in mChallengesDownloaded)
            {
                writer.WriteElementString("DownloadedChallenge", downloadedID.ToString());
            }
        }
        /// <summary>
        /// One CompletedOffline element per Guid; Load keeps only those that pass the manifest
        /// check.
        /// </summary>
        private void SaveCompletedOfflineList(CustomXmlWriter writer)
        {
            foreach (System.Guid completedOfflineID in mChallengesCompletedOffline)
            {
                writer.WriteElementString("CompletedOffline", completedOfflineID.ToString());
            }
        }
        /// <summary>
        /// Writes from the tail, so the newest Guid comes first in the file; a queue holding X, Y,
        /// Z from head to tail is written as Z, Y, X, padding included.
        /// </summary>
        private void SaveRecentlyCompletedQueue(CustomXmlWriter writer)
        {
            System.Guid[] queueContents = mRecentlyCompletedChallengeIDs.ToArray();
            for (int index = queueContents.Length - 1; index >= 0; --index)
            {
                writer.WriteElementString("RecentlyCompleted", queueContents[index].ToString());
            }
        }
        /// <summary>
        /// One GameDataChallenge element per Guid in mChallengesLoaded.
        /// </summary>
        private void SaveGameDataChallenges(CustomXmlWriter writer)
        {
            foreach (System.Guid challengeGuid in mChallengesLoaded)
            {
                writer.WriteElementString("GameDataChallenge", challengeGuid.ToString());
            }
        }
        
        /// <summary>
        /// One MissingEntry element per Guid, which Load uses to replace mMissingEntries.
        /// </summary>
        private void SaveMissingEntries(CustomXmlWriter writer)
        {
            foreach (System.Guid missingEntry in mMissingEntries)
            {
                writer.WriteElementString("MissingEntry", missingEntry.ToString());
            }
        }

        /// <summary>
        /// Writes nothing while the key list is null; otherwise one ResourceKey element per key
        /// with its instance, group and type ids as decimal text, into the shared directory where
        /// LoadDownloadedResourceKeys reads them by element name.
        /// </summary>
        private void SaveDownloadedResourceKeys()
        {
            if (mDownloadedChallengeKeys != null)
            {
                StringWriter w = new StringWriter();
                CustomXmlWriter writer = new CustomXmlWriter(w);
                writer.WriteStartDocument();
                writer.WriteStartElement("DownloadedChallengeKeys");

                foreach (ResourceKey key in mDownloadedChallengeKeys)
                {
                    writer.WriteStartElement("ResourceKey");
                    writer.WriteElementString("InstanceId", key.InstanceId.ToString());
                    writer.WriteElementString("GroupId", key.GroupId.ToString());
                    writer.WriteElementString("TypeId", key.TypeId.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                string compiledXMLFile = w.ToString();
                LoadSaveManager.SaveChallengeData(compiledXMLFile, kSharedSaveDirectory);
            }
        }
        /// <summary>
        /// Only returns false when there is no login name. Otherwise it reads the profile save,
        /// resets the recent queue and reloads the shared keys, then either writes a new save when
        /// none exists or parses the text and rebuilds each tracked list from its elements,
        /// dropping challenges and offline completions whose Guids fail the manifest check.
        /// </summary>
        public bool Load()
        {
            string resultSave = string.Empty;
            if (mLastValidLoginName != null && mLastValidLoginName != string.Empty)
            {
                resultSave = LoadSaveManager.LoadChallengeData(mLastValidLoginName);
                ClearRecentlyCompletedChallengeQueue();
                LoadDownloadedResourceKeys();
                System.Xml.XmlDocument parsedSaveData = new System.Xml.XmlDocument();

            // When the loader reports NotLoaded, a fresh save is written from the current state
            // and resultSave keeps that marker, so Load returns false.
            if (resultSave == "NotLoaded")
            {
                CreateNewSave();
            }
            else
                {
                    try
                    {
                        parsedSaveData.LoadXml(resultSave);  //likely to throw an exception here.
                    }
                    catch (Exception ex)
                    {
                        //something bad.
                        string temp = ex.ToString();
                        // On unparsable save text the method returns false at once, and every list
                        // keeps what it held before this call.
                        resultSave = temp;
                        return false;
                    }
                    // Cleared again so the RecentlyCompleted elements below are appended to a
                    // queue of exactly kNumRecentBadges padding Guids.
                    ClearRecentlyCompletedChallengeQueue();
                    //Load all saved challenges
                    XmlNodeList challengeNodes = parsedSaveData.GetElementsByTagName("Challenge");
                    // Current challenges are replaced only when the save holds at least one
                    // Challenge element; otherwise the existing list is left as it was.
                    if (challengeNodes.Count > 0)
                    {
                        if (mCurrentChallenges == null)
                        {
                            mCurrentChallenges = new List<DynamicChallenge>();
                        }
                        mCurrentChallenges.Clear();

                        foreach (XmlNode node in challengeNodes)
                        {
                            
                            DynamicChallenge loadChallenge = DynamicChallenge.ParseLoadedChallengeXml(node);
                            // A saved challenge that passes the manifest check is registered with
                            // the database as an existing challenge; one that fails is disposed
                            // and its Guid noted missing.
                            if (ManifestHasChallengeGuid(loadChallenge.ChallengeGuid))
                            {
                                DynamicChallengeDatabase.Instance.UpdateWithOldChallenge(loadChallenge);
                                mCurrentChallenges.Add(loadChallenge);
                                continue;
                            }
                            else
                            {
                                if (!mMissingEntries.Contains(loadChallenge.ChallengeGuid))
                                {
                                    mMissingEntries.Add(loadChallenge.ChallengeGuid);
                                }
                                loadChallenge.Dispose();
                                continue;
                            }
                        }
                    }


                    //Load all downloaded challenges
                    XmlNodeList downloadedNodes = parsedSaveData.GetElementsByTagName("DownloadedChallenge");
                    mChallengesDownloaded.Clear();
                    foreach (XmlNode node in downloadedNodes)
                    {
                        mChallengesDownloaded.Add(new System.Guid(node.InnerText));
                    }

                    //Load all offline completed challenges.
                    XmlNodeList completedOffline = parsedSaveData.GetElementsByTagName("CompletedOffline");
                    mChallengesCompletedOffline.Clear();
                    foreach (XmlNode node in completedOffline)
                    {
                        //Make sure we don't already have/can't load this challenge.  
                        if (ManifestHasChallengeGuid(new System.Guid(node.InnerText)))
                        {
                            mChallengesCompletedOffline.Add(new System.Guid(node.InnerText));
                        }
                    }

                    System.Guid challengeGUID;
                    XmlNodeList recentlyCompleted = parsedSaveData.GetElementsByTagName("RecentlyCompleted");
                    // The file holds the newest entry first, so it is read from the end to put the
                    // oldest entry at the head of the queue, as Save found it.
                    for (int index = recentlyCompleted.Count - 1; index >= 0; --index)
                    {
                        challengeGUID = new System.Guid(recentlyCompleted[index].InnerText);
                        if (ManifestHasChallengeGuid(challengeGUID))
                        {
                            mRecentlyCompletedChallengeIDs.Enqueue(challengeGUID);
                        }
                    }

                    // Dequeuing from the head drops the padding first. With 10 padding Guids from
                    // the clear and 3 saved Guids that pass the check, the queue holds 13, three
                    // empty Guids are removed, and it ends as 7 empty Guids followed by the 3
                    // restored ones.
                    while (mRecentlyCompletedChallengeIDs.Count > kNumRecentBadges)
                    {
                        mRecentlyCompletedChallengeIDs.Dequeue();
                    }

                    //Load all challenges from game data.
                    XmlNodeList loadedNodes = parsedSaveData.GetElementsByTagName("GameDataChallenge");
                    mChallengesLoaded.Clear();
                    foreach (XmlNode node in loadedNodes)
                    {
                        mChallengesLoaded.Add(new System.Guid(node.InnerText));
                    }

                    //Load all missing game data/downloaded challenges.
                    XmlNodeList missingNodes = parsedSaveData.GetElementsByTagName("MissingEntry");
                    // The missing list is replaced by the saved one.
                    mMissingEntries.Clear();
                    foreach (XmlNode node in missingNodes)
                    {
                        mMissingEntries.Add(new System.Guid(node.InnerText));
                    }

                    // Errors in the database's completed list are ignored so the friend count
                    // below is still restored.
                    try
                    {
                        DynamicChallengeDatabase.Instance.LoadCompleted(parsedSaveData);
                    }
                    catch (Exception)
                    {
                    }

                    XmlNodeList numFriends = parsedSaveData.GetElementsByTagName("OriginalNumFriends");
                    if (numFriends != null && numFriends.Count > 0)
                    {
                        XmlNode friendCountNode = numFriends.Item(0);
                        if (friendCountNode != null && friendCountNode.InnerText != null && friendCountNode.InnerText != string.Empty)
                        {
                            // A restored baseline stops the badges-info callback from recounting
                            // friends, and in live mode a friend-status event is queued right
                            // away.
                            mOriginalNumberOfFriends = int.Parse(friendCountNode.InnerText);
                            if (GameStates.IsLiveState)
                            {
                                //notify if we're ingame.
                                Simulator.AddObject(new OneShotFunction(SendFriendEventTask));
                            }
                        }
                    }
                }
            }
            // Returns true when save text was read for a valid login name. It returns false when
            // there is no login name, no existing save, or save text that cannot be parsed.
            return resultSave != "NotLoaded" && !string.IsNullOrEmpty(resultSave);
        }
        /// <summary>
        /// Returns without change when the shared file is absent or is not XML. Otherwise existing
        /// keys are cleared and each ResourceKey element becomes a key parsed from its InstanceId,
        /// TypeId and GroupId texts. The three strings carry over between elements, so an element
        /// without one child reuses the previous element's value.
        /// </summary>
        private void LoadDownloadedResourceKeys()
        {
            string xmlResult = LoadSaveManager.LoadChallengeData(kSharedSaveDirectory);
            XmlDocument parsedData = new XmlDocument();

            if (xmlResult != "NotLoaded")
            {
                try
                {
                    parsedData.LoadXml(xmlResult);  //likely to throw an exception here.
                }
                catch
                {
                    //something bad.
                    return;
                }

                //Load all resource keys.
                XmlNodeList keyNodes = parsedData.GetElementsByTagName("ResourceKey");
                string typeId = string.Empty;
                string instanceId = string.Empty;
                string groupId = string.Empty;
                if (mDownloadedChallengeKeys != null)
                {
                    mDownloadedChallengeKeys.Clear();
                }
                foreach (XmlNode node in keyNodes)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode.Name == "GroupId")
                        {
                            groupId = childNode.InnerText;
                            continue;
                        }
                        else if (childNode.Name == "TypeId")
                        {
                            typeId = childNode.InnerText;
                            continue;
                        }
                        else if (childNode.Name == "InstanceId")
                        {
                            instanceId = childNode.InnerText;
                            continue;
                        }
                    }
                    if (mDownloadedChallengeKeys == null)
                    {
                        mDownloadedChallengeKeys = new List<ResourceKey>();
                    }
                    mDownloadedChallengeKeys.Add(new ResourceKey(ulong.Parse(instanceId), uint.Parse(typeId), uint.Parse(groupId)));
                }
            }
        }
        /// <summary>
        /// Static but reads sSingleton, so the manager must already exist; also triggers the
        /// dynamic-challenges tutorial lesson for the selected Sim.
        /// </summary>
        private static void SetNewChallengesAvailable()
        {
            sSingleton.mNewChallengesAvailable = true;
            Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson( Lessons.DynamicChallenges, PlumbBob.SelectedActor);
        }

        /// <summary>
        /// Callback of the new-challenges notification; it hands ShowMyWallBadgesPage to
        /// LoginDialog.PromptIfSuccessCall.
        /// </summary>
        private static void ViewNewChallengesOnWall()
        {
            LoginDialog.PromptIfSuccessCall(ShowMyWallBadgesPage);
        }

        /// <summary>
        /// Does nothing when not logged in. In live mode with no tutorial running it opens the
        /// challenge list and clears the new flags and notification, so Update can show a notice
        /// again for later downloads; otherwise it shows a not-available dialog and leaves the
        /// flags set.
        /// </summary>
        private static void ShowMyWallBadgesPage()
        {
            if (SocialFeatures.Accounts.IsLoggedIn())
            {
                if (Responder.Instance.InLiveMode && !Responder.Instance.TutorialModel.IsTutorialRunning())
                {
                    InGameWallController.Show(InGameWallController.InGameWallState.MyChallengesList);
                    sSingleton.mNewChallengesAvailable = false;
                    sSingleton.mNewChallengesTNSShown = false;
                    if (sSingleton.mTNSMessage != null)
                    {
                        sSingleton.mTNSMessage.CloseNow();
                        sSingleton.mTNSMessage = null;
                    }
                }
                else
                {
                    SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle"),
                   Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable"));
                }
            }
        }

        /// <summary>
        /// Reruns the whole sign-in sequence synchronously when logged in with no challenges,
        /// rather than queuing it as Notify does.
        /// </summary>
        public void ValidateCurrentData()
        {
            if (SocialFeatures.Accounts.IsLoggedIn())
            {
                if (mCurrentChallenges == null || mCurrentChallenges.Count == 0)
                {
                    OnSignedInToCrossroads();
                }
            }
        }

        public int GetOriginalFriends()
        {
            return mOriginalNumberOfFriends;
        }


        /// <summary>
        /// Forwards the change to each challenge without saving, unlike OnHouseholdChanged, which
        /// saves before and after.
        /// </summary>
        public void HouseholdChanged()
        {
            if (mCurrentChallenges != null)
            {
                foreach (DynamicChallenge challenge in mCurrentChallenges)
                {
                    challenge.HouseholdChanged();
                }
            }
        }

        /// <summary>
        /// Adds a Guid to the tail unless it is already present, dropping the head to keep the
        /// size. The queue must not be empty, since Queue.Dequeue throws on an empty queue.
        /// </summary>
        public void ForceEnqueueOfGuid(System.Guid toEnqueue)
        {
            if (!mRecentlyCompletedChallengeIDs.Contains(toEnqueue))
            {
                mRecentlyCompletedChallengeIDs.Dequeue();
                mRecentlyCompletedChallengeIDs.Enqueue(toEnqueue);
            }
        }

        /// <summary>
        /// Appends the Guid without a duplicate check; OnSignedOutOfCrossroads only filters the
        /// Guids it merges in from the other lists.
        /// </summary>
        public void AddCompletedChallengeOffline(DynamicChallenge completed)
        {
            long userID = SocialFeatures.Accounts.GetID();
            System.Guid challengeGUID = completed.ChallengeGuid;
            mChallengesCompletedOffline.Add(challengeGUID);
        }

        /// <summary>
        /// Same as the overload above, for callers that hold only the Guid, such as a failed post
        /// result in Notify.
        /// </summary>
        public void AddCompletedChallengeOffline(System.Guid completed)
        {
            long userID = SocialFeatures.Accounts.GetID();
            mChallengesCompletedOffline.Add(completed);
        }

        /// <summary>
        /// Posts localized text with the badge name to the user's wall, and only when an internet
        /// connection is reported.
        /// </summary>
        public void GenerateWallPost(System.Guid challengeID)
        {
            if (OnlineFeatures.IsConnectedToInternet())
            {
                long userID = SocialFeatures.Accounts.GetID();
                string badgeName = DynamicChallengeDatabase.Instance.GetBadgeNameForID(challengeID);
                string resilt = Localization.LocalizeString("Ui/Caption/BadgeTab:CompletedWallPost", badgeName);
                SocialFeatures.Wall.SendPost(userID, resilt);
            }
        }

        /// <summary>
        /// Returns Guids whose NonNewDateTime is still later than the local clock; returns an empty
        /// list, not null, when no challenge list exists.
        /// </summary>
        public List<Guid> GetNewChallenges()
        {
            List<Guid> newChallenges = new List<Guid>();
            if (mCurrentChallenges == null)
            {
                return newChallenges;
            }
            foreach (DynamicChallenge challenge in mCurrentChallenges)
            {
                if (challenge.NonNewDateTime > System.DateTime.Now)
                {
                    newChallenges.Add(challenge.ChallengeGuid);
                }
            }
            return newChallenges;
        }

        /// <summary>
        /// Copy from head to tail, oldest first, including Guid.Empty padding.
        /// </summary>
        public Guid[] GetRecentlyCompletedChallenges()
        {
            if (mRecentlyCompletedChallengeIDs != null)
            {
                return mRecentlyCompletedChallengeIDs.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Ignores a Guid the database already lists as completed. Otherwise it records the
        /// completion under the completer's name and places the Guid at the tail: with padding
        /// present, real Guids are compacted forward, so A, B and eight empties become A, B, C and
        /// seven empties; with no padding the head is dropped, so G1 to G10 become G2 to G10 and C.
        /// </summary>
        public void AddCompletedChallenge(DynamicChallenge toRemove, string name)
        {
            if (DynamicChallengeDatabase.Instance.CompletedContainsGuid(toRemove.ChallengeGuid))
            {
                return;
            }
            DynamicChallengeDatabase.Instance.UpdateWithCompletedChallenge(toRemove, name);
            if (mRecentlyCompletedChallengeIDs.Contains(Guid.Empty))
            {
                Guid[] contents = mRecentlyCompletedChallengeIDs.ToArray();
                mRecentlyCompletedChallengeIDs.Clear();
                for (int i = 0; i < contents.Length; i++)
                {
                    if (contents[i] != Guid.Empty)
                    {
                        mRecentlyCompletedChallengeIDs.Enqueue(contents[i]);
                    }
                }
                mRecentlyCompletedChallengeIDs.Enqueue(toRemove.ChallengeGuid);
                while (mRecentlyCompletedChallengeIDs.Count < kNumRecentBadges)
                {
                    mRecentlyCompletedChallengeIDs.Enqueue(Guid.Empty);
                }
            }
            else
            {
                mRecentlyCompletedChallengeIDs.Dequeue();
                mRecentlyCompletedChallengeIDs.Enqueue(toRemove.ChallengeGuid);
            }
        }

        /// <summary>
        /// Only queues the Guid; Update performs the post, one queue head at a time.
        /// </summary>
        public void PostChallengeCompletionToCrossroads(System.Guid challengeID)
        {
            mCurrentUploadingChallenges.Add(challengeID);
        }

        /// <summary>
        /// Records the completion first. When logged in and connected, the Guid is queued for
        /// posting and stored offline completions are queued after it; otherwise the Guid is stored
        /// offline. AchievementCompletionEvent is raised in both cases with the matching flag.
        /// </summary>
        public void SignalCompletedChallenge(DynamicChallenge challenge, string completersName)
        {

            AddCompletedChallenge(challenge, completersName);
            bool offline = false;
            if (SocialFeatures.Accounts.IsLoggedIn() && OnlineFeatures.IsConnectedToInternet())
            {
                PostChallengeCompletionToCrossroads(challenge.ChallengeGuid);
                UploadOfflineChallengeCompletions();
            }
            else
            {
                offline = true;
                AddCompletedChallengeOffline(challenge);
            }

            OnCompleteAchievement(challenge, offline);
        }


        /// <summary>
        /// Clearing the field lets Update and CheckTnsVisibility see that no notification is open.
        /// </summary>
        private void OnTnsClosed()
        {
            mTNSMessage = null;
        }

        /// <summary>
        /// Polls every second while a notification exists, the boxed bool saying whether the last
        /// Show failed. After a failed show, or when the notice is no longer visible, it is closed
        /// and shown again; a null result retries with the failed flag, a success subscribes
        /// OnTnsClosed and keeps polling. With no notice and no failure, polling stops.
        /// </summary>
        private void CheckTnsVisibility(object bLastShowCallFailed)
        {
            bool lastShowCallFailed = (bool)bLastShowCallFailed;
            if (lastShowCallFailed || (mTNSMessage != null && 
                !mTNSMessage.Visible))
            {
                if (mTNSMessage != null)
                {
                    mTNSMessage.CloseNow();
                }

                mTNSMessage = NotificationSystem.Show(TNSNames.NewChallengesAvailableTNS, ViewNewChallengesOnWall, true);

                //failed to find TNS.  Try again in 1 sec, we could be casting a bit.
                if (mTNSMessage == null)
                {
                    Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionWithParams(CheckTnsVisibility, true, StopWatch.TickStyles.Seconds, 1.0f));
                }
                else
                {
                    mTNSMessage.Closed += OnTnsClosed;
                    Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionWithParams(CheckTnsVisibility, false, StopWatch.TickStyles.Seconds, 1.0f));
                }
            }
            else if (mTNSMessage != null)
            {
                Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionWithParams(CheckTnsVisibility, false, StopWatch.TickStyles.Seconds, 1.0f));
            }
        }

        /// <summary>
        /// The simulator calls this for the task added in Initializer, so every manager tick goes
        /// through Update.
        /// </summary>
        public override void Simulate()
        {
            Update();
        }

        public void Update()
        {

            if (mForceOfflineUpload)
            {
                UploadOfflineChallengeCompletions();
                // A new repeating alarm is added on every tick this flag is true, first firing
                // after 30 minutes and then repeating every 30 seconds.
                AlarmManager.Global.AddAlarmRepeating((float)30.0f, TimeUnit.Minutes, ForceCompleteOneChallenge, 
                                                      (float)30.0f, TimeUnit.Seconds, "ForceCompleteChallenge", AlarmType.NeverPersisted, null);
            }

            // Attachment is retried on every tick until a selected household with Sims exists.
            if (!mIsAttachedToSims)
            {
                AttachSimsToChallenges();  //Has to be some infrequent check
                
            }
            // The notice is shown only after Sims are attached, only once per new-challenges flag,
            // and only when no notice is already open.
            if (mNewChallengesAvailable && mIsAttachedToSims && !mNewChallengesTNSShown && (mTNSMessage == null))
            {
                mTNSMessage = NotificationSystem.Show(TNSNames.NewChallengesAvailableTNS, ViewNewChallengesOnWall, true);
                if (mTNSMessage != null)
                {
                    //we have to check because there is a chance that this notification has been replaced by another, and we have no way of knowing what that is.
                    Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionWithParams(CheckTnsVisibility, false, StopWatch.TickStyles.Seconds, 1.0f));
                    mTNSMessage.Closed += OnTnsClosed;
                    mNewChallengesTNSShown = true;
                }
            }

            //PERIODIC UPDATES
            if (mCurrentChallenges != null)
            {
                // Completed challenges are gathered first and removed after the loop, because
                // changing mCurrentChallenges inside its foreach would break the enumerator; a
                // single save follows when anything was removed.
                List<DynamicChallenge> toRemove = new List<DynamicChallenge>();
                foreach (DynamicChallenge challenge in mCurrentChallenges)
                {
                    DynamicChallenge.DynamicChallengeState status = challenge.Update();
                    if (status == DynamicChallenge.DynamicChallengeState.Complete)
                    {
                        toRemove.Add(challenge);
                    }
                }
                foreach (DynamicChallenge challenge in toRemove)
                {
                    mCurrentChallenges.Remove(challenge);
                }
                if (toRemove.Count > 0)
                {
                    Save(false);
                }
            }
            // The flag blocks further posts until Notify reports this one's result, so only the
            // queue head is ever in flight.
            if (mCurrentUploadingChallenges.Count > 0 && !mIsUploadingChallenge)
            {
                mIsUploadingChallenge = true;
                System.Guid challengeID = mCurrentUploadingChallenges[0];
                SocialFeaturesEventSystem.Instance.PostChallengeCompletion(challengeID.ToString());
            }
            // Fakes a household change on the tick edit town is left, unless the game, world or
            // main menu is taking over; the state is then stored for the next tick's comparison.
            if (mIsInEditTownState && !GameStates.IsEditTownState && !GameStates.IsGameShuttingDown 
                && !GameStates.IsWorldShuttingDown && !GameStates.IsInMainMenuState)
            {
                OnHouseholdChanged(null);//fake that event.
            }

            mIsInEditTownState = GameStates.IsEditTownState;
        }

        /// <summary>
        /// Works only while logged in. Each offline Guid is queued for posting and copied to the
        /// attempted list, and mWasOfflineUpload marks that the coming results belong to offline
        /// uploads; with offline A and B, both are queued, the attempted list gains A and B, and
        /// the offline list ends empty.
        /// </summary>
        public void UploadOfflineChallengeCompletions()
        {
            if (SocialFeatures.Accounts.IsLoggedIn())
            {
                if (mChallengesCompletedOffline != null && mChallengesCompletedOffline.Count > 0)
                {
                    //move them out first, because they can be moved back to mChallengesCompletedOffline while this runs from the Update loop.
                    foreach (System.Guid challengeID in mChallengesCompletedOffline)
                    {
                        mWasOfflineUpload = true;
                        PostChallengeCompletionToCrossroads(challengeID);
                        mChallengesCompletedOfflineAndAttemptedUpload.Add(challengeID);
                    }

                    foreach (System.Guid challengeID in mChallengesCompletedOfflineAndAttemptedUpload)
                    {
                        //For now, just remove them from the offline completion tracking.
                        mChallengesCompletedOffline.Remove(challengeID);
                    }
                }
            }
        }

        #endregion

        #region Private Static Methods
        #endregion


        #region Private Instance Methods

        /// <summary>
        /// Callback of the three-sim-hour alarm set when a loading screen closes.
        /// </summary>
        private void FireTutorial()
        {
            Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson( Lessons.DynamicChallenges, PlumbBob.SelectedActor);
        }

        /// <summary>
        /// Saves before the challenges react and again afterwards, so both the old and the new
        /// household state are written. With no challenge list only the second save runs, which
        /// writes just the shared key file. Keep leaves the listener registered.
        /// </summary>
        private ListenerAction OnHouseholdChanged(Event e)
        {
            if (mCurrentChallenges != null)
            {
                Save(false);
                foreach (DynamicChallenge challenge in mCurrentChallenges)
                {
                    challenge.HouseholdChanged();
                }
            }
            Save(false);
            return ListenerAction.Keep;
        }

        private void SetupChallenges()
        {
            List<DynamicChallengeData> toConvert = new List<DynamicChallengeData>();
            if (toConvert != null)
            {
                mCurrentChallenges = new List<DynamicChallenge>();
                DynamicChallenge toAdd;
                foreach (DynamicChallengeData data in toConvert)
                {
                    // Player-scope challenge data is skipped; every other entry becomes a
                    // DynamicChallenge registered with the database as new.
                    if (data.ChallengeScope != DynamicChallenge.DynamicChallengeScope.Player)
                    {
                        toAdd = new DynamicChallenge();
                        toAdd.SetupChallenges(data);
                        mCurrentChallenges.Add(toAdd);

                        DynamicChallengeDatabase.Instance.UpdateWithNewChallenge(toAdd);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the challenge only when every required product is installed and the Guid is not
        /// already a game-data challenge, then registers it with the database as an existing
        /// challenge.
        /// </summary>
        private void AddInstalledChallenge(DynamicChallengeData challengeData, List<DynamicChallenge> listToAddTo)
        {
            DynamicChallenge newChallenge = new DynamicChallenge();
            if (InstallationMeetsProductRequirements(challengeData) && !mChallengesLoaded.Contains(challengeData.ChallengeGuid))
            {
                newChallenge.SetupChallenges(challengeData);
                listToAddTo.Add(newChallenge);
                DynamicChallengeDatabase.Instance.UpdateWithOldChallenge(newChallenge);
            }
        }

        /// <summary>
        /// Same filter as AddInstalledChallenge, but the challenge is registered with the database
        /// as new, which is how downloads are announced.
        /// </summary>
        private void AddNewChallenge(DynamicChallengeData challengeData, List<DynamicChallenge> listToAddTo)
        {
            DynamicChallenge newChallenge = new DynamicChallenge();
            if (InstallationMeetsProductRequirements(challengeData) && !mChallengesLoaded.Contains(challengeData.ChallengeGuid))
            {
                newChallenge.SetupChallenges(challengeData);
                listToAddTo.Add(newChallenge);
                DynamicChallengeDatabase.Instance.UpdateWithNewChallenge(newChallenge);
            }
        }

        /// <summary>
        /// ANDs the installed product flags with the required ones, so the result equals the
        /// requirement only if every required flag is installed: required 0b0110 against installed
        /// 0b0011 gives 0b0010 and fails, and a requirement of 0 always passes.
        /// </summary>
        private bool InstallationMeetsProductRequirements(DynamicChallengeData toCheck)
        {
            ProductVersion installed = (ProductVersion)(GameUtils.GetProductFlags() & (uint)toCheck.RequiredProducts);
            return installed == toCheck.RequiredProducts;
        }

        /// <summary>
        /// Consumes the head of the attempted list for one post result, first copying it to the
        /// failed list when the result is not OK; the attempted list must not be empty. When it
        /// empties, the offline run ends, any failures become the new attempted list, and
        /// UploadOfflineChallengeCompletions is queued to run after five seconds.
        /// </summary>
        private void RemoveCompletedOfflineChallengeAtIndex(uint result)
        {
            if (((CROSSROADSRETURNVALUE)result) != CROSSROADSRETURNVALUE.CROSSROADSRETURNVALUE_OK)
            {
                mChallengesCompletedOfflineAndFailedUpload.Add(mChallengesCompletedOfflineAndAttemptedUpload[0]);
            }
            mChallengesCompletedOfflineAndAttemptedUpload.RemoveAt(0);
            if (mChallengesCompletedOfflineAndAttemptedUpload.Count == 0)
            {
                mWasOfflineUpload = false;
                if (mChallengesCompletedOfflineAndFailedUpload.Count > 0)
                {
                    mChallengesCompletedOfflineAndAttemptedUpload = null;
                    mChallengesCompletedOfflineAndAttemptedUpload = mChallengesCompletedOfflineAndFailedUpload;
                    mChallengesCompletedOfflineAndFailedUpload = new List<System.Guid>();
                    Simulator.AddObject(new OneShotFunctionTask(UploadOfflineChallengeCompletions, StopWatch.TickStyles.Seconds, 5f));
                }
            }
        }

        /// <summary>
        /// Runs when badge info arrives and returns early when logged out or the account id is
        /// still 0. For each earned badge it marks the Guid complete in the database, decodes the
        /// earned date, removes the Guid from the offline and attempted lists and drops the
        /// matching current challenge; it then syncs the database and rebuilds the recent queue
        /// from the newest badges.
        /// </summary>
        private void VerifyCompletedDataWithXR()
        {
            if (!SocialFeatures.Accounts.IsLoggedIn())
            {
                return;
            }
            UploadOfflineChallengeCompletions();
            DynamicChallengeDatabase.Instance.SyncWithXR();

            long userID = SocialFeatures.Accounts.GetID();
            if (userID == 0)
            {
                return;//too soon, we haven't logged in.
            }
            uint achievements = SocialFeatures.Profile.GetNumberOfEarnedBadges(userID);
            List<Pair<DateTime, System.Guid>> badges = new List<Pair<DateTime, System.Guid>>();
            for (uint i = 0; i < achievements; i++)
            {
                System.Guid challengeGuid = new System.Guid(SocialFeatures.Profile.GetEarnedBadgeID(userID, i));
                DynamicChallengeDatabase.Instance.EnsureIsComplete(challengeGuid);

                DateTime challengeDate = System.DateTime.Now;
                uint timeCompleted = SocialFeatures.Profile.GetEarnedBadgeEarnedDate(SocialFeatures.Accounts.GetID(), i);

                uint days = (timeCompleted & CRTIME_DAY_MASK) >> CRTIME_DAY_SHIFT;
                uint months = (timeCompleted & CRTIME_MON_MASK) >> CRTIME_MON_SHIFT;
                uint years = (timeCompleted & CRTIME_YEAR_MASK) >> CRTIME_YEAR_SHIFT;

                // new DateTime rejects a zero or out-of-range day, month or year with
                // ArgumentOutOfRangeException, which ends this method and is caught by Notify.
                challengeDate = new System.DateTime((int)years, (int)months, (int)days);
                badges.Add(new Pair<DateTime, System.Guid>(challengeDate, challengeGuid));

                if (mChallengesCompletedOffline.Contains(challengeGuid))
                {
                    mChallengesCompletedOffline.Remove(challengeGuid);
                }
                if (mChallengesCompletedOfflineAndAttemptedUpload.Contains(challengeGuid))
                {
                    mChallengesCompletedOfflineAndAttemptedUpload.Remove(challengeGuid);
                }
                if (mCurrentChallenges != null)
                {
                    foreach (DynamicChallenge challenge in mCurrentChallenges)
                    {
                        // Breaking right after Remove keeps the foreach from continuing over the
                        // changed list; at most one challenge per Guid is dropped.
                        if (challenge.ChallengeGuid == challengeGuid)
                        {
                            mCurrentChallenges.Remove(challenge);
                            break;
                        }
                    }
                }
            }

            DynamicChallengeDatabase.Instance.SyncData();

            //sort the achievements
            for (int i = 0; i < badges.Count; i++)
            {
                for (int j = 0; j < badges.Count - 1; j++)
                {
                    if (badges[j].First < badges[j + 1].First)
                    {
                        Pair<DateTime, System.Guid> temp = badges[j];
                        badges[j] = badges[j + 1];
                        badges[j + 1] = temp;
                    }
                }
            }

            // Only the newest kNumRecentBadges badges are kept; with 12 earned badges the two
            // oldest are left out.
            int numToAdd = kNumRecentBadges;
            if (badges.Count < kNumRecentBadges)
            {
                numToAdd = badges.Count;
            }
            mRecentlyCompletedChallengeIDs.Clear();
            // badges is sorted newest first; the oldest of the kept ones goes to the head.
            for (int i = numToAdd - 1; i >= 0; i--)
            {
                mRecentlyCompletedChallengeIDs.Enqueue(badges[i].Second);
            }
            // Padding goes to the tail here, so with 3 badges the queue holds the oldest, the
            // middle and the newest Guid followed by 7 empty Guids.
            for (int i = numToAdd; i < kNumRecentBadges; i++)
            {
                mRecentlyCompletedChallengeIDs.Enqueue(Guid.Empty);
            }

            // A save is written here only when sign-in found no readable save, so the first save
            // already reflects the synced badges.
            if (mIsCreateSave)
            {
                Save(false);
            }
        }

        /// <summary>
        /// While logged in, copies the account id and any non-empty profile name into the
        /// last-valid fields; while logged out the previous values are kept. Returns true only when
        /// a non-empty name and a non-zero id are held, so a fresh manager with id -1 and an empty
        /// name fails until a profile name is read.
        /// </summary>
        private bool VerifyLogin()
        {
            if (SocialFeatures.Accounts.IsLoggedIn())
            {
                long userID = SocialFeatures.Accounts.GetID();
                if (userID != mLastValidLoginID)
                {
                    mLastValidLoginID = userID;
                }

                string currentLogin = SocialFeatures.Profile.GetProfileName(userID);
                if (currentLogin != null && currentLogin != string.Empty && currentLogin != mLastValidLoginName)
                {
                    mLastValidLoginName = currentLogin;
                }
            }

            return !string.IsNullOrEmpty(mLastValidLoginName) && mLastValidLoginID != 0;
        }

        /// <summary>
        /// Builds a debug challenge watching sDebugID for the selected household; a selected Sim
        /// with a household and an existing challenge list are required.
        /// </summary>
        public void AddTestChallenge()
        {
            sDebugChallenge = new DynamicChallenge();
            sDebugChallenge.DebugSetupCircumstances();
            sDebugChallenge.DebugSetupCircumstanceSims(PlumbBob.SelectedActor.Household.Sims, sDebugID);
            mCurrentChallenges.Add(sDebugChallenge);
        }

        /// <summary>
        /// Matches any challenge whose Guid is Guid.Empty, so RemoveDebugChallenge removes every
        /// such challenge, not only the most recent debug one.
        /// </summary>
        private bool RemoveDebugChallengePredicate(DynamicChallenge challenge)
        {
            if (challenge.ChallengeGuid == Guid.Empty)
            {
                return true;
            }
            return false;
        }

        public void RemoveDebugChallenge()
        {
            mCurrentChallenges.RemoveAll(RemoveDebugChallengePredicate);
        }

        #region TestHarness
        /// <summary>
        /// Harness objects filled by BuildTestCase and exercised by RunTestHarnessFunctions.
        /// </summary>
        private static DynamicChallengeLeafCircumstance sPhonyCircumstance = null;
        private static ChallengeNode sHarnessNode = null;
        private static List<ChallengeCheckFunctionDelegate> sCheckDelegateTestList = null;
        private static List<ChallengeFeedbackFunctionDelegate> sFeedbackDelegateTestList = null;
        #endregion
        /// <summary>
        /// Forwards to DownloadContent so challenges it has newly downloaded get loaded.
        /// </summary>
        public void LoadNewlyDownloadedChallenges()
        {
            Sims3.SimIFace.CustomContent.DownloadContent.LoadNewlyDownloadedChallenges();
        }
        #endregion

        #region TEST CODE
        /// <summary>
        /// Builds a harness node around a player circumstance with no subject, then, for every
        /// non-empty CheckFunc and FeedbackFunc element, binds the static method of that name on
        /// the delegate class. Names that cannot be bound are skipped, and if the type cannot be
        /// found every bind fails and both lists stay empty.
        /// </summary>
        private static void BuildTestCase(System.Xml.XmlDocument doc)
        {
            sPhonyCircumstance = new DynamicChallengePlayerCircumstance();
            sHarnessNode = new ChallengeNode(sPhonyCircumstance);
            sHarnessNode.NodeSubject = ChallengeNodeSubject.Create( ChallengeSubjectType.None);
            sCheckDelegateTestList = new List<ChallengeCheckFunctionDelegate>();
            sFeedbackDelegateTestList = new List<ChallengeFeedbackFunctionDelegate>();
            System.Type donkey = System.Type.GetType("Sims3.Gameplay.Objects.ChallengeDelegates.ChallengeDelegateFunctions,Sims3GameplayObjects", false);
            System.Xml.XmlNodeList checkDelegates = doc.GetElementsByTagName("CheckFunc");
            ChallengeCheckFunctionDelegate checkDele;
            foreach (System.Xml.XmlNode accessNode in checkDelegates)
            {
                if (accessNode != null && accessNode.InnerText != null && accessNode.InnerText != string.Empty)
                {
                    try
                    {
                        checkDele = System.Delegate.CreateDelegate(typeof(ChallengeCheckFunctionDelegate), donkey, accessNode.InnerText) as ChallengeCheckFunctionDelegate;
                        sCheckDelegateTestList.Add(checkDele);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            System.Xml.XmlNodeList feedDelegates = doc.GetElementsByTagName("FeedbackFunc");
            ChallengeFeedbackFunctionDelegate feedDele;
            foreach (System.Xml.XmlNode accessNode in feedDelegates)
            {
                if (accessNode != null && accessNode.InnerText != null && accessNode.InnerText != string.Empty)
                {
                    try
                    {
                        feedDele = System.Delegate.CreateDelegate(typeof(ChallengeFeedbackFunctionDelegate), donkey, accessNode.InnerText) as ChallengeFeedbackFunctionDelegate;
                        sFeedbackDelegateTestList.Add(feedDele);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Calls every bound delegate with the harness node and the selected Sim, catching each
        /// exception separately so one failing delegate does not stop the rest.
        /// </summary>
        public void RunTestHarnessFunctions(Sims3.Gameplay.EventSystem.Event e)
        {
            if (sRunDelegatesTest)
            {
                Sims3.Gameplay.Actors.Sim sim = PlumbBob.SelectedActor;
                if (sCheckDelegateTestList != null)
                {
                    foreach (ChallengeCheckFunctionDelegate checkDele in sCheckDelegateTestList)
                    {
                        try
                        {
                            checkDele(sHarnessNode, sim);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
                if (sFeedbackDelegateTestList != null)
                {
                    foreach (ChallengeFeedbackFunctionDelegate feedDele in sFeedbackDelegateTestList)
                    {
                        try
                        {
                            feedDele(e, sHarnessNode, sim);
                        }
                        catch(System.Exception)
                        {
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Dispatches social-feature callbacks by function id, swallowing any exception. Login work
        /// is queued as a one-shot task, while logout runs immediately and also signs the database
        /// out.
        /// </summary>
        public void Notify(uint functionID, uint result, long param)
        {
            try
            {
                Sims3.SimIFace.CR_FUNC_ID id = (Sims3.SimIFace.CR_FUNC_ID)functionID;
                switch (id)
                {
                    case Sims3.SimIFace.CR_FUNC_ID.CR_USER_LOG_IN:
                        {
                            Simulator.AddObject(new OneShotFunctionTask(OnSignedInToCrossroads));
                        }
                        break;
                    case Sims3.SimIFace.CR_FUNC_ID.CR_USER_LOG_OUT:
                        {
                            OnSignedOutOfCrossroads();
                            DynamicChallengeDatabase.Instance.OnSignedOutOfCrossroads();
                            break;
                        }
                    case Sims3.SimIFace.CR_FUNC_ID.CR_POST_CHALLENGE_COMPLETION:
                        {

                            // On failure the queue head goes back to the offline list and, for an
                            // offline run, the attempted head is consumed. On success the
                            // attempted head is consumed and every current challenge the database
                            // lists as completed is removed. Either way the queue head is removed
                            // and the in-flight flag cleared, so Update can post the next Guid.
                            CROSSROADSRETURNVALUE code = (CROSSROADSRETURNVALUE)result;
                            if (code != CROSSROADSRETURNVALUE.CROSSROADSRETURNVALUE_OK)
                            {
                                if (mCurrentUploadingChallenges.Count > 0 && mIsUploadingChallenge)
                                {
                                    AddCompletedChallengeOffline(mCurrentUploadingChallenges[0]);
                                }
                                // The Guid is back on the offline list, so only its attempted
                                // entry is retired here.
                                if (mWasOfflineUpload)
                                {
                                    RemoveCompletedOfflineChallengeAtIndex((uint)CROSSROADSRETURNVALUE.CROSSROADSRETURNVALUE_OK);
                                }
                                OnCompletionUploadFail();
                            }
                            else
                            {
                                if (mWasOfflineUpload)
                                {
                                    // The OK result is passed on, so the attempted head is
                                    // consumed without going to the failed list.
                                    RemoveCompletedOfflineChallengeAtIndex(result);
                                }

                                List<DynamicChallenge> toRemove = new List<DynamicChallenge>();
                                if (mCurrentChallenges != null)
                                {
                                    foreach (DynamicChallenge challenge in mCurrentChallenges)
                                    {
                                        if (DynamicChallengeDatabase.Instance.ChallengesCompleted.Contains(challenge.ChallengeGuid))
                                        {
                                            toRemove.Add(challenge);
                                        }
                                    }
                                }
                                foreach (DynamicChallenge challenge in toRemove)
                                {
                                    mCurrentChallenges.Remove(challenge);
                                }

                                OnCompletionUploadSucceed();
                            }

                            mCurrentUploadingChallenges.Remove(mCurrentUploadingChallenges[0]);
                            mIsUploadingChallenge = false;
                        }
                        break;
                    case Sims3.SimIFace.CR_FUNC_ID.CR_GET_BADGES_INFO:
                        {
                            // Only a zero result triggers the badge sync; the friend baseline is
                            // captured only while it is still -1, so a value restored by Load is
                            // kept.
                            if (result == 0)
                            {
                                VerifyCompletedDataWithXR();
                                if (mIsCreateSave)
                                {
                                    mIsCreateSave = false;
                                }

                                if (mOriginalNumberOfFriends == -1)
                                {
                                    mOriginalNumberOfFriends = (int)SocialFeatures.Friends.GetNumberOfFriends(SocialFeatures.Accounts.GetID(), CRFRIENDSTATUS.CRFRIENDSTATUS_EVERYONE);
                                }
                            }
                        }
                        break;
                    case Sims3.SimIFace.CR_FUNC_ID.CR_GET_DESCRIPTION_FOR_SWID:
                        {
                            CROSSROADSRETURNVALUE getDescrComplete = (Sims3.SimIFace.CROSSROADSRETURNVALUE)result;
                            // Only a result saying the two users are friends queues a
                            // friend-status event; any other result is ignored.
                            if (getDescrComplete == CROSSROADSRETURNVALUE.CROSSROADSRETURNVALUE_FRIENDRELATIONSHIP_ARE_FRIENDS)
                            {
                                Simulator.AddObject(new OneShotFunction(SendFriendEventTask));
                            }
                            break;
                        }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Static so it can be queued as a OneShotFunction from instance and listener code; it
        /// sends a FriendStatusChanged social-features event.
        /// </summary>
        private static void SendFriendEventTask()
        {
            EventTracker.SendEvent(new SocialFeaturesEvent(Sims3.SimIFace.SocialFeatureEventType.FriendStatusChanged));
        }

        #endregion
    }
}
