/*
 * Tracks one persistable challenge. It holds display and reward metadata, a date window, and two
 * circumstance trees (success and failure), each flattened into an ordered array of leaves.
 * Triggered events are queued per leaf through EnqueueTriggerInfoForCircumstance. Update later
 * drains those queues and runs each leaf's feedback function; when any leaf reports progress, it
 * calls CheckFulfillment or CheckFailure, which test the tree against the active Sims, the
 * household or the player, depending on scope. Completion marks the challenge Complete, shows a
 * notification, sends an event, signals the manager and moves its themes from the category at
 * index 6 to the one at index 5. A challenge is built from DynamicChallengeData by SetupChallenges
 * or from saved XML by ParseLoadedChallengeXml. Both paths end with SetupCircumstanceToQueueMap,
 * which must run before anything is queued or Update runs.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller.SocialFeatures;

namespace Sims3.Gameplay.DynamicChallenges
{
    [Persistable]
    public class DynamicChallenge 
    {
        /// <summary>
        /// Carries the Guid of the challenge it reports on and a flag set from the offline
        /// argument, both stored unchanged by the constructor.
        /// </summary>
        public class AchievementCompleteEventArgs : EventArgs
        {
            public Guid mChallengeGuid;
            public bool mCompletedOffline;
            public AchievementCompleteEventArgs(Guid challengeGuid, bool offline)
            {
                mChallengeGuid = challengeGuid;
                mCompletedOffline = offline;
            }
        }

        public delegate void AchievementCompleteHandler(object sender, AchievementCompleteEventArgs eventArgs);
        
        /// <summary>
        /// Pairs a leaf circumstance with the event that fired it. Instances wait in the per-leaf
        /// lists of mCircumstanceToEventQueueMap until Update passes TriggerEvent to
        /// Circumstance.RunFeedbackFunction.
        /// </summary>
        public struct CircumstanceTriggeredInfo 
        {
            public Event TriggerEvent;
            public DynamicChallengeLeafCircumstance Circumstance;

            public CircumstanceTriggeredInfo(DynamicChallengeLeafCircumstance circ, Event e) 
            { 
                TriggerEvent = e;
                Circumstance = circ;
            }
        }
        
        /// <summary>
        /// Each member is a single bit, so the values can be combined; for example, PC | Server has
        /// the value 5.
        /// </summary>
        [Flags()]
        public enum DynamicChallengePlatform : uint
        {
            PC = 0x00000001,
            Console = 0x00000002,
            // A challenge the challenge server hands out, whatever platform plays it.
            Server = 0x00000004,
        }
        
        /// <summary>
        /// Returns the live array. OnCompletion and SetupChallenges replace the whole array rather
        /// than editing it, so a reference taken earlier keeps the old themes. It is null on an
        /// instance made with the parameterless constructor until SetupChallenges or
        /// SetupUnloadableChallenge assigns it.
        /// </summary>
        public string[] Themes
        {
            get { return mThemes; }
        }

        public enum DynamicChallengeMedalType
        {
            None,
            Bronze,
            Silver,
            Gold,
            Platinum
        }

        /// <summary>
        /// A fresh instance starts as New. Update moves it to Incomplete once NonNewDateTime has
        /// passed, and OnCompletion sets Complete.
        /// </summary>
        public enum DynamicChallengeState
        {
            Incomplete, 
            Complete, 
            New
        }

        /// <summary>
        /// For community
        /// </summary>
        public enum DynamicChallengeScope
        {
            /// <summary>
            /// CheckFulfillment and CheckFailure act only on Sim, Household and Player. Expression
            /// and CAS reach their default case, so those checks return false for them.
            /// </summary>
            Expression,
            Player,
            Household,
            Sim,
            // A challenge made in Create a Sim, before the Sim is in a world.
            CAS
        }

        public DynamicChallengeState ChallengeState
        {
            get { return mCurrentState; }
            set { mCurrentState = value; }
        }
        public Guid ChallengeGuid
        {
            get { return mChallengeGuid; }
            set { mChallengeGuid = value; }
        }
        /// <summary>
        /// When true, the next Update that does not complete through CheckFulfillment completes the
        /// challenge for the currently selected Sim.
        /// </summary>
        public bool ForceComplete
        {
            get { return mForceComplete; }
            set { mForceComplete = value; }
        }
        public string SetName
        {
            get { return mSetName; }
        }
        public string NameKey
        {
            get { return mNameKey; }
        }
        public string DescriptionKey
        {
            get { return mDescriptionKey; }
        }

        /// <summary>
        /// Set by SetupChallenges and SetupUnloadableChallenge. SaveChallenge does not write it and
        /// ParseLoadedChallengeXml does not read it, so a challenge loaded from XML reports false.
        /// </summary>
        public bool Expires
        {
            get { return mExpires; }
        }
        public DateTime StartDateTime
        {
            get { return mStartDateTime; }
        }
        public DateTime NonNewDateTime
        {
            get { return mNonNewDateTime; }
        }
        public DateTime EndDateTime
        {
            get { return mEndDateTime; }
        }
        public DynamicChallengeMedalType MedalType
        {
            get { return mMedalType; }
            set { mMedalType = value; }
        }
        public DynamicChallengeScope ChallengeScope
        {
            get { return mChallengeScope; }
        }

        /// <summary>
        /// Null on a challenge built from a null XML node, and replaced by
        /// DebugSetupCircumstanceSims.
        /// </summary>
        public DynamicChallengeCircumstance SuccessCircumstances
        {
            get { return mSuccessCircumstancesToFill; }
        }

        public DynamicChallengeCircumstance FailureCircumstances
        {
            get { return mFailureCircumstancesToFill; }
        }

        /// <summary>
        /// Indexed by casting an XMLNodeKeyEnum value to int, so this array and the enum must list
        /// their entries in the same order. For example, (int)XMLNodeKeyEnum.SetName is 10, which
        /// selects "SetName" here.
        /// </summary>
        private static string[] XMLNodeKeys = new string[]{
            "ChallengeId",
            "ThemeKey",
            "DebugName",
            "NameKey",
            "DescriptionKey",
            "RewardCode",
            "RewardPoints",
            "StartDate",
            "EndDate",
            "NonNewDate",
            "SetName",
            "CurrentState",
            "MedalType",
            "SuccessTree",
            "FailureTree",
            "ChallengeScope"
        };

        /// <summary>
        /// Position only; the member names mirror the strings in XMLNodeKeys, and reordering one
        /// without the other makes saves and loads use the wrong element names.
        /// </summary>
        private enum XMLNodeKeyEnum
        {
            ChallengeId,
            ThemeKey,
            DebugName,
            NameKey,
            DescriptionKey,
            RewardCode,
            RewardPoints,
            StartDate,
            EndDate,
            NonNewDate,
            SetName,
            CurrentState,
            MedalType,
            SuccessTree,
            FailureTree,
            ChallengeScope
        }

        public string DebugName
        {
            get { return mDebugName; }
        }
        
        /// <summary>
        /// New until Update sees NonNewDateTime pass. A challenge parsed from XML without a
        /// CurrentState element starts as Incomplete instead.
        /// </summary>
        protected DynamicChallengeState mCurrentState = DynamicChallengeState.New;

        protected string mDebugName = string.Empty;

        private DynamicChallengeScope mChallengeScope;

        private string mNameKey;

        private string mSetName;

        private string mDescriptionKey;

        private string[] mThemes;

        private string mRewardCode;

        private uint mRewardPoints;

        /// <summary>
        /// Bronze only for a fresh instance. ParseLoadedChallengeXml uses None when the MedalType
        /// element is missing.
        /// </summary>
        private DynamicChallengeMedalType mMedalType = DynamicChallengeMedalType.Bronze;

        private bool mExpires = false;

        private DateTime mStartDateTime;

        private DateTime mNonNewDateTime;

        private DateTime mEndDateTime;

        /// <summary>
        /// Filled by OnCompletion with either the completing Sim's name or the profile name, then
        /// handed to the manager.
        /// </summary>
        private string mCompletersName;

        private Guid mChallengeGuid;

        protected DynamicChallengeCircumstance mSuccessCircumstancesToFill;

        protected DynamicChallengeCircumstance mFailureCircumstancesToFill;

        /// <summary>
        /// Leaves of each tree in left-to-right order. Update walks these arrays to find queues;
        /// completion and Dispose set them to null.
        /// </summary>
        protected DynamicChallengeLeafCircumstance[] mSuccessCircumstanceArray;

        protected DynamicChallengeLeafCircumstance[] mFailureCircumstanceArray;

        /// <summary>
        /// One pending-trigger list per leaf, keyed by the leaf objects of both arrays. Internal
        /// tree nodes are never keys, so events enqueued for them are dropped.
        /// </summary>
        protected Dictionary<DynamicChallengeCircumstance, List<CircumstanceTriggeredInfo>> mCircumstanceToEventQueueMap;

        protected bool mForceComplete = false;

        /// <summary>
        /// Set to a hashed key during setup or parsing, then overwritten in OnCompletion with the
        /// key returned for the badge image.
        /// </summary>
        private ResourceKey mCompleteImageKey;

        /// <summary>
        /// Kept so that ShowMyWallBadgesPage can close the notification that opened it.
        /// </summary>
        private StyledNotification mTNSCompletionMessage;

        public DynamicChallenge()
        { }

        /// <summary>
        /// new Guid(string) throws FormatException on a malformed string. ParseLoadedChallengeXml
        /// passes the text of Guid.Empty when it has no id.
        /// </summary>
        public DynamicChallenge(string guidString, string[] themes)
        {
            mChallengeGuid = new Guid(guidString);
            mThemes = themes;
        }

        /// <summary>
        /// Hands the same Sim list to both trees; either tree may be null and is then skipped.
        /// </summary>
        public virtual void AttachSimsToChallenges(List<Sim> sims)
        {
            if (mSuccessCircumstancesToFill != null)
            {
                mSuccessCircumstancesToFill.CreateNodes(sims);
            }
            if (mFailureCircumstancesToFill != null)
            {
                mFailureCircumstancesToFill.CreateNodes(sims);
            }
        }

        /// <summary>
        /// Disposes both trees and drops both leaf arrays; the queue map itself is kept.
        /// </summary>
        public virtual void Dispose()
        {
            if (mSuccessCircumstancesToFill != null)
            {
                mSuccessCircumstancesToFill.Dispose();
            }
            if (mFailureCircumstancesToFill != null)
            {
                mFailureCircumstancesToFill.Dispose();
            }
            mFailureCircumstanceArray = null;
            mSuccessCircumstanceArray = null;
        }

        protected void GiveRewards()
        {
        }


        /// <summary>
        /// Any exception is swallowed. If the success tree throws, the failure tree is not notified
        /// on that call.
        /// </summary>
        public void HouseholdChanged()
        {
            try
            {
                if (mSuccessCircumstancesToFill != null)
                {
                    mSuccessCircumstancesToFill.HouseholdChanged();
                }
                if (mFailureCircumstancesToFill != null)
                {
                    mFailureCircumstancesToFill.HouseholdChanged();
                }
            }
            catch (Exception)
            {               
            }
        }

        /// <summary>
        /// Tests the success tree with an id chosen by scope. Sim scope tries each active-household
        /// Sim's SimDescriptionId and stops at the first match; for example, with three Sims where
        /// only the second succeeds, that Sim's id goes to OnCompletion. Household scope uses the
        /// HouseholdId, and Player scope uses 0. Returns true only when OnCompletion was called.
        /// </summary>
        public bool CheckFulfillment()
        {
            bool retFlag = false;
            // Stays 0 for Player scope; OnCompletion reads 0 as "no Sim" and falls back to the
            // profile name.
            ulong finishedSimId = 0;

            if (mSuccessCircumstancesToFill != null)
            {
                switch (mChallengeScope)
                {
                    case DynamicChallengeScope.Sim:
                        if ((Household.ActiveHousehold != null) && (Household.ActiveHousehold.Sims != null))
                        {
                            foreach (Sim s in Household.ActiveHousehold.Sims)
                            {
                                finishedSimId = s.SimDescription.SimDescriptionId;
                                retFlag = mSuccessCircumstancesToFill.HasBeenFulfilled(finishedSimId);
                                if (retFlag)
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    case DynamicChallengeScope.Household:
                        if (Household.ActiveHousehold != null)
                        {
                            finishedSimId = Household.ActiveHousehold.HouseholdId;
                            retFlag = mSuccessCircumstancesToFill.HasBeenFulfilled(finishedSimId);
                        }
                        break;
                    case DynamicChallengeScope.Player:
                        retFlag = mSuccessCircumstancesToFill.HasBeenFulfilled(0);
                        break;
                    default:
                        break;
                }

                if (retFlag)
                {
                    OnCompletion(finishedSimId);
                }
            }
            
            return retFlag;
        }

        /// <summary>
        /// Same scope rules as CheckFulfillment but against the failure tree, calling OnFail with
        /// the matching id instead of completing.
        /// </summary>
        public bool CheckFailure()
        {
            bool retFlag = false;
            ulong finishedSimId = 0;

            if (mFailureCircumstancesToFill != null)
            {
                switch (mChallengeScope)
                {
                    case DynamicChallengeScope.Sim:
                        if ((Household.ActiveHousehold != null) && (Household.ActiveHousehold.Sims != null))
                        {
                            foreach (Sim s in Household.ActiveHousehold.Sims)
                            {
                                finishedSimId = s.SimDescription.SimDescriptionId;
                                retFlag = mFailureCircumstancesToFill.HasBeenFulfilled(finishedSimId);
                                if (retFlag)
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    case DynamicChallengeScope.Household:
                        if (Household.ActiveHousehold != null)
                        {
                            finishedSimId = Household.ActiveHousehold.HouseholdId;
                            retFlag = mFailureCircumstancesToFill.HasBeenFulfilled(finishedSimId);
                        }
                        break;
                    case DynamicChallengeScope.Player:
                        retFlag = mFailureCircumstancesToFill.HasBeenFulfilled(0);
                        break;
                    default:
                        break;
                }

                if (retFlag)
                {
                    OnFail(finishedSimId);
                }
            }
            return retFlag;

        }

        /// <summary>
        /// Both guards make repeat calls do nothing. This covers the database already recording
        /// this Guid and this instance already being Complete, so OnCompletion can be reached from
        /// CheckFulfillment, ForceComplete and Complete without double notifications.
        /// </summary>
        protected virtual void OnCompletion(ulong simDescId)
        {
            // Skip challenges that are already completed
            
            if (DynamicChallengeDatabase.Instance.CompletedContainsGuid(ChallengeGuid))
            {
                return;
            }

            if (mCurrentState == DynamicChallengeState.Complete)
            {
                return;
            }

            //The "Completed" Challenge Category for community challenges
            string communityCategory = ChallengesController.kFixedChallengeCategoryNames[5]; ;

            //The "Completed" Category for curated challenges
            string curatedCategory = ChallengesController.kFixedChallengeCategoryNames[6]; ;


            // Set only when simDescId is nonzero; the else branch needs neither.
            SimDescription sd;
            Sim hero;

            // A nonzero id that resolves to a SimDescription with an instantiated Sim gives that
            // Sim's name. Any other case, including id 0 or a Sim not in the world, uses the
            // signed-in profile's name.
            if (simDescId != 0)
            {
                
                sd = SimDescription.Find(simDescId);
               
                hero = (sd != null) ? sd.CreatedSim : null;

                mCompletersName = (hero != null) ? hero.Name : Sims3.SimIFace.SocialFeatures.Profile.GetProfileName(Sims3.SimIFace.SocialFeatures.Accounts.GetID());
            }
            else
                 mCompletersName = Sims3.SimIFace.SocialFeatures.Profile.GetProfileName(Sims3.SimIFace.SocialFeatures.Accounts.GetID());

            // Set this to complete:
            mCurrentState = DynamicChallengeState.Complete;

            GiveRewards();

            // Get the picture for the badge earned
            String idStr = "0x" + mChallengeGuid.ToString();
            // Guid.ToString gives 36 characters grouped 8-4-4-4-12. After the hyphens are
            // stripped, the key string is "0x" plus 32 hex digits; for example,
            // 1a2b3c4d-5e6f-7a8b-9c0d-1e2f3a4b5c6d becomes 0x1a2b3c4d5e6f7a8b9c0d1e2f3a4b5c6d.
            idStr = idStr.Replace("-", "");
            mCompleteImageKey = Sims3.SimIFace.SocialFeatures.Accounts.GetBadgeImageKey(idStr);

            // If we are connected to the internet, let the player open the badges page from the notification
            if (SimIFace.OnlineFeatures.IsConnectedToInternet())
            {
                
                // Only the online variant registers OnTnsButtonClicked, so ShowMyWallBadgesPage
                // only runs for a message stored here. Both variants pass a two-element bool array
                // (all false) and the badge name looked up by Guid.
                mTNSCompletionMessage = NotificationSystem.Show(TNSNames.ChallengeCompleteTNSWithOnlineFeaturesOn, mCompleteImageKey,
                    null, new StyledNotification.ButtonPressed(OnTnsButtonClicked), null,
                    new bool[2], false, null, DynamicChallengeDatabase.Instance.GetBadgeNameForID(mChallengeGuid));
            }
            else
            {
                mTNSCompletionMessage = NotificationSystem.Show(TNSNames.ChallengeCompleteTNSWithOnlineFeaturesOff, mCompleteImageKey,
                    null, null, null, new bool[2], false, null, DynamicChallengeDatabase.Instance.GetBadgeNameForID(mChallengeGuid));
            }

            // Sends the Guid as its string form, in the same format that SaveChallenge writes.
            EventTracker.SendEvent(new ChallengeEvent(EventTypeId.kCompletedChallenge, null, mChallengeGuid.ToString()));

            // Runs after the state is already Complete, so anything the manager does sees a
            // finished challenge.
            DynamicChallengeManager.Instance.SignalCompletedChallenge(this, mCompletersName);

            // Move the challenge out of the curated category into the completed category.
            List<string> validList = new List<string>
                (this.Themes);

            // Remove drops only the first copy of the index-6 category, and the index-5 category
            // is added only when absent. For example, themes {"Social", cat6} become {"Social",
            // cat5}.
            if (validList.Contains(curatedCategory))
                validList.Remove(curatedCategory);

            if (!validList.Contains(communityCategory))
                validList.Add(communityCategory);

            // Replaces the array rather than editing it, in line with how Themes is exposed.
            this.mThemes = null;
            this.mThemes = validList.ToArray();


        }

        /// <summary>
        /// Schedules the page opening as a OneShotFunctionTask on the simulator instead of running
        /// it inside the notification callback.
        /// </summary>
        private void OnTnsButtonClicked() // triggered when player clicks the bottom area of the notification
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowMyWallBadgesPage));
        }

        /// <summary>
        /// Opens the completed-challenges tab only in live mode with no tutorial running. It first
        /// closes the stored notification and clears the field; otherwise it shows a localized "not
        /// available" dialog and leaves the notification open.
        /// </summary>
        private void ShowMyWallBadgesPage()
        {
            if (Responder.Instance.InLiveMode && !Responder.Instance.TutorialModel.IsTutorialRunning())
            {
                mTNSCompletionMessage.CloseNow(); // make sure we close the notification
                mTNSCompletionMessage = null;
                InGameWallController.ShowChallengesTabCategoryComplete();
            }
            else
            {
                SimpleMessageDialog.Show(
                    Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle"),
                    Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable"));
            }
        }

        /// <summary>
        /// Resets both trees for the same id, so a failure also wipes that Sim's, household's or
        /// player's progress toward success.
        /// </summary>
        protected virtual void OnFail(ulong simID)
        {
            mSuccessCircumstancesToFill.Reset(simID);
            mFailureCircumstancesToFill.Reset(simID);
        }

        // Setup all the event listeners now that the game has loaded and the events system is set up.
        public virtual void OnGameLoaded()
        {
            // The success tree is used without a null check, so a challenge must have one before
            // this runs. The failure tree is optional.
            mSuccessCircumstancesToFill.SetupListener();
            if (mFailureCircumstancesToFill != null)
            {
                mFailureCircumstancesToFill.SetupListener();
            }
        }

        // Dispose the in-game parts of the circumstances when the world is quit.
        public virtual void OnWorldQuit()
        {
            if (mSuccessCircumstancesToFill != null)
            {
                mSuccessCircumstancesToFill.DisposeInGameParts();
            }

            if (mFailureCircumstancesToFill != null)
            {
                mFailureCircumstancesToFill.DisposeInGameParts();
            }
        }

        /// <summary>
        /// Writes one element per field using the XMLNodeKeys names, one ThemeKey element per
        /// theme, and FailureTree before SuccessTree. ParseLoadedChallengeXml finds elements by
        /// name, so only the order of themes among themselves carries over. Dates use
        /// culture-dependent DateTime.ToString and are read back with DateTime.TryParse; enums are
        /// written by name for Enum.Parse. mThemes must be non-null, since the foreach loop would
        /// throw on null.
        /// </summary>
        public virtual void SaveChallenge(CustomXmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.DebugName], mDebugName);
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.NameKey], mNameKey);
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.DescriptionKey], mDescriptionKey);
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.ChallengeId], mChallengeGuid.ToString());
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.RewardCode], mRewardCode);
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.RewardPoints], mRewardPoints.ToString());
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.MedalType], mMedalType.ToString());
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.StartDate], mStartDateTime.ToString());
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.NonNewDate], mNonNewDateTime.ToString());
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.EndDate], mEndDateTime.ToString());
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.ChallengeScope], mChallengeScope.ToString());
            foreach(string theme in mThemes)
            {
                xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.ThemeKey], theme);
            }
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.SetName], mSetName);
            xmlWriter.WriteElementString(XMLNodeKeys[(int)XMLNodeKeyEnum.CurrentState], mCurrentState.ToString());
            if(mFailureCircumstancesToFill != null)
            {
                xmlWriter.WriteStartElement(XMLNodeKeys[(int)XMLNodeKeyEnum.FailureTree]);
                mFailureCircumstancesToFill.Save(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            if (mSuccessCircumstancesToFill != null)
            {
                xmlWriter.WriteStartElement(XMLNodeKeys[(int)XMLNodeKeyEnum.SuccessTree]);
                mSuccessCircumstancesToFill.Save(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            
        }

        /// <summary>
        /// Copies only display, reward and date fields from the data. The Guid, scope, both
        /// circumstance trees, the leaf arrays and the queue map are left as they were.
        /// </summary>
        public virtual void SetupUnloadableChallenge(DynamicChallengeData challenge)
        {
            mNameKey = challenge.NameKey;
            mDescriptionKey = challenge.DescriptionKey;
            mRewardCode = challenge.UnlockCodeReward;
            mRewardPoints = challenge.CrossroadsPointsReward;
            mThemes = challenge.ThemeKeys;
            mSetName = challenge.SetName;
            mStartDateTime = challenge.StartDateTime;
            mEndDateTime = challenge.EndDateTime;
            mNonNewDateTime = challenge.NonNewDateTime;
            mExpires = challenge.Expires;
            mMedalType = challenge.MedalType;
        }

        // This will be called on all the challenges after they get de-serialized.
        // It will do the conversion from the challengeData because, unfortunately, there is a
        // difference between the data coming in from the engine and the data loaded from an xml file
        public virtual void SetupChallenges(DynamicChallengeData challenge)
        {
            mNameKey = challenge.NameKey;
            mDescriptionKey = challenge.DescriptionKey;
            mRewardCode = challenge.UnlockCodeReward;
            mRewardPoints = challenge.CrossroadsPointsReward;
            mThemes = challenge.ThemeKeys;
            mSetName = challenge.SetName;
            mChallengeGuid = challenge.ChallengeGuid;
            mStartDateTime = challenge.StartDateTime;
            mEndDateTime = challenge.EndDateTime;
            mNonNewDateTime = challenge.NonNewDateTime;
            mExpires = challenge.Expires;
            mChallengeScope = challenge.ChallengeScope;
            mMedalType = challenge.MedalType;

            // The key is built from a 64-bit hash of the Guid string with "_com" appended.
            // OnCompletion later replaces it with the key looked up for the badge.
            mCompleteImageKey = new ResourceKey(ResourceUtils.HashString64(mChallengeGuid.ToString() + "_com"), 0x2F7D0004u, 0);

            // The success root is always built, and this challenge is passed along with the data;
            // its leaves are then flattened for Update.
            mSuccessCircumstancesToFill = DynamicChallengeCircumstance.CreateCircumstanceFromData(challenge.CircumstanceRoot, this);
            mSuccessCircumstanceArray = GetOrderedLeafCircumstances(mSuccessCircumstancesToFill);

            // Without a failure root, both the failure tree and its array stay null.
            // SetupCircumstanceToQueueMap, Update and the Check methods all test for that.
            if (challenge.FailureRoot != null)
            {
                mFailureCircumstancesToFill = DynamicChallengeCircumstance.CreateCircumstanceFromData(challenge.FailureRoot, this);
                mFailureCircumstanceArray = GetOrderedLeafCircumstances(mFailureCircumstancesToFill);
            }

            // Must follow both array assignments, because the map is keyed by their leaves.
            SetupCircumstanceToQueueMap();

            //The "Completed" category for community challenges
            string communityCategory = ChallengesController.kFixedChallengeCategoryNames[5];

            //The category for curated challenges
            string curatedCategory = ChallengesController.kFixedChallengeCategoryNames[6];
            

            // Adds the index-6 category only when neither it nor the index-5 category is present,
            // so a completed challenge keeps its completed category across setup. For example,
            // {"Social"} becomes {"Social", cat6}, while {"Social", cat5} is unchanged.
            List<string> validList = new List<string>
                (this.Themes);

            if (!validList.Contains(curatedCategory) &&
                !validList.Contains(communityCategory))
            {
                validList.Add(curatedCategory);

                this.mThemes = validList.ToArray();
            }



            mDebugName = challenge.DebugName;
        }

        private static void ValidateXMLNodeKeys(XmlNode xmlNode)
        {
            foreach (XMLNodeKeyEnum key in Enum.GetValues(typeof(XMLNodeKeyEnum)))
            {
                if (key == XMLNodeKeyEnum.FailureTree)
                    continue; 

                XmlNode node = xmlNode[XMLNodeKeys[(int)key]];
            }
        }

        /// <summary>
        /// Null root gives an empty array, not null, so the loops in Update and
        /// SetupCircumstanceToQueueMap still run.
        /// </summary>
        private static DynamicChallengeLeafCircumstance[] GetOrderedLeafCircumstances(DynamicChallengeCircumstance root)
        {
            return GetOrderedLeafCircumstancesHelper(root).ToArray();
        }

        /// <summary>
        /// Depth-first, left child before right. A root with left leaf A and right internal node
        /// (B, C) yields [A, B, C]. Internal nodes themselves are never added.
        /// </summary>
        private static List<DynamicChallengeLeafCircumstance> GetOrderedLeafCircumstancesHelper(DynamicChallengeCircumstance currentCircumstance)
        {
            List<DynamicChallengeLeafCircumstance> orderedLeaves = new List<DynamicChallengeLeafCircumstance>();
            DynamicChallengeInternalTreeCircumstance internalCircumstance = currentCircumstance as DynamicChallengeInternalTreeCircumstance;
            if (internalCircumstance != null)
            {
                if (internalCircumstance.LeftChild != null)
                {
                    orderedLeaves.AddRange(GetOrderedLeafCircumstancesHelper(internalCircumstance.LeftChild));
                }
                if (internalCircumstance.RightChild != null)
                {
                    orderedLeaves.AddRange(GetOrderedLeafCircumstancesHelper(internalCircumstance.RightChild));
                }
            }
            else if(currentCircumstance != null)
            {
                orderedLeaves.Add(currentCircumstance as DynamicChallengeLeafCircumstance);
            }
            return orderedLeaves;
        }

        /// <summary>
        /// Rebuilds the map from scratch with an empty list per leaf. The success array must be
        /// non-null; the failure array may be null. A leaf that appears in both arrays keeps a
        /// single shared list.
        /// </summary>
        private void SetupCircumstanceToQueueMap()
        {
            mCircumstanceToEventQueueMap = new Dictionary<DynamicChallengeCircumstance, List<CircumstanceTriggeredInfo>>();
            for (int i = 0; i < mSuccessCircumstanceArray.Length; i++)
            {
                mCircumstanceToEventQueueMap[mSuccessCircumstanceArray[i]] = new List<CircumstanceTriggeredInfo>();
            }
            if (mFailureCircumstanceArray != null)
            {
                for (int i = 0; i < mFailureCircumstanceArray.Length; i++)
                {
                    mCircumstanceToEventQueueMap[mFailureCircumstanceArray[i]] = new List<CircumstanceTriggeredInfo>();
                }
            }
        }

        /// <summary>
        /// Ignores circumstances that are not keys, including internal nodes and anything arriving
        /// after completion has cleared the map. Otherwise it queues the event for the given leaf.
        /// It also queues the same event for every leaf whose TriggerEvent is
        /// kChallengeCircumstanceFulfilled, so those leaves are re-run on the next Update. A leaf
        /// of that type that is itself the target gets two entries.
        /// </summary>
        internal void EnqueueTriggerInfoForCircumstance(DynamicChallengeCircumstance circumstance, Event e)
        {
            if (mCircumstanceToEventQueueMap.ContainsKey(circumstance))
            {
                // Every key is a leaf from one of the arrays, so this cast does not yield null for
                // a key in the map.
                DynamicChallengeLeafCircumstance leaf = circumstance as DynamicChallengeLeafCircumstance;
                mCircumstanceToEventQueueMap[circumstance].Add(new CircumstanceTriggeredInfo(leaf, e));

                foreach(KeyValuePair<DynamicChallengeCircumstance, List<CircumstanceTriggeredInfo>> kvp in mCircumstanceToEventQueueMap)
                {
                    if(kvp.Key.TriggerEvent == EventTypeId.kChallengeCircumstanceFulfilled)
                    {
                        kvp.Value.Add(new CircumstanceTriggeredInfo(kvp.Key as DynamicChallengeLeafCircumstance, e));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a challenge from a saved element. A null node gives a challenge with an empty
        /// Guid, no themes and no trees, map or arrays. For a real node, each missing element gets
        /// a fallback value. Enum.Parse throws on an unknown state, medal or scope name, and the
        /// constructor throws on a malformed ChallengeId.
        /// </summary>
        public static DynamicChallenge ParseLoadedChallengeXml(XmlNode xmlNode)
        {
            List<string> themesList = new List<string>();
            string challengeGuidString;
            DynamicChallenge loadedChallenge;
            
            if(xmlNode == null)
            {
                challengeGuidString = Guid.Empty.ToString();
                loadedChallenge = new DynamicChallenge(challengeGuidString, themesList.ToArray());
            }
            else
            {
                ValidateXMLNodeKeys(xmlNode);

                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.ChallengeId]] != null)
                {
                    challengeGuidString = xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.ChallengeId]].InnerText;
                }
                else
                {
                    challengeGuidString = Guid.Empty.ToString();
                }

                // Collects every child named ThemeKey, in document order, matching the
                // one-element-per-theme layout SaveChallenge writes.
                if (xmlNode.ChildNodes != null && xmlNode.ChildNodes.Count > 0)
                {
                    foreach(XmlNode node in xmlNode.ChildNodes)
                    {
                        if (node != null
                            && node.Name.Equals(XMLNodeKeys[(int)XMLNodeKeyEnum.ThemeKey]))
                        {
                            themesList.Add(node.InnerText);
                        }
                    }
                }

                // required for diff content load
                string completedCategory = Sims3.UI.Controller.SocialFeatures.ChallengesController.kFixedChallengeCategoryNames[5];
                string curatedCategory = Sims3.UI.Controller.SocialFeatures.ChallengesController.kFixedChallengeCategoryNames[6];

                // Same category rule as SetupChallenges: add the index-6 category unless either
                // category is already listed.
                if (!themesList.Contains(curatedCategory) &&
                    !themesList.Contains(completedCategory))
                {
                    themesList.Add(curatedCategory);
                }

                loadedChallenge = new DynamicChallenge(challengeGuidString, themesList.ToArray());
                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.DebugName]] != null)
                {
                    loadedChallenge.mDebugName = xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.DebugName]].InnerText;
                }
                else
                {
                    // A missing name or description falls back to this fixed localization key
                    // rather than staying null.
                    loadedChallenge.mDebugName = "Engine:EN_US_ERROR_UNKNOWN";
                }

                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.NameKey]] != null)
                {
                    loadedChallenge.mNameKey = xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.NameKey]].InnerText;
                }
                else
                {
                    loadedChallenge.mNameKey = "Engine:EN_US_ERROR_UNKNOWN";
                }
                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.DescriptionKey]] != null)
                {
                    loadedChallenge.mDescriptionKey = xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.DescriptionKey]].InnerText;
                }
                else
                {
                    loadedChallenge.mDescriptionKey = "Engine:EN_US_ERROR_UNKNOWN";
                }
                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.RewardCode]] != null)
                {
                    loadedChallenge.mRewardCode = xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.RewardCode]].InnerText;
                }
                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.RewardPoints]] != null)
                {
                    uint points = 0;
                    if (uint.TryParse(xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.RewardPoints]].InnerText, out points))
                    {
                        loadedChallenge.mRewardPoints = points;
                    }
                }
                // DateTime.TryParse writes DateTime.MinValue to its out argument on failure, so
                // the else branch assigns Today (local midnight) explicitly. A missing or
                // unreadable date therefore becomes today.
                DateTime startTime = DateTime.Today;
                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.StartDate]] != null
                    && DateTime.TryParse(xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.StartDate]].InnerText, out startTime))
                    loadedChallenge.mStartDateTime = startTime;
                else
                    loadedChallenge.mStartDateTime = DateTime.Today;
                DateTime endTime = DateTime.Today;
                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.EndDate]] != null
                    && DateTime.TryParse(xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.EndDate]].InnerText, out endTime))
                    loadedChallenge.mEndDateTime = endTime;
                else
                    loadedChallenge.mEndDateTime = DateTime.Today;
                DateTime nonNewTime = DateTime.Today;
                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.NonNewDate]] != null
                    && DateTime.TryParse(xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.NonNewDate]].InnerText, out nonNewTime))
                    loadedChallenge.mNonNewDateTime = nonNewTime;
                else
                    loadedChallenge.mNonNewDateTime = DateTime.Today;
                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.SetName]] != null)
                {
                    loadedChallenge.mSetName = xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.SetName]].InnerText;
                }
                else
                {
                    loadedChallenge.mSetName = "No set name was found";
                }
                // A missing CurrentState becomes Incomplete rather than New, so a loaded challenge
                // skips the New phase.
                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.CurrentState]] != null)
                {
                    loadedChallenge.mCurrentState = (DynamicChallengeState)Enum.Parse(typeof(DynamicChallengeState), xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.CurrentState]].InnerText);
                }
                else
                {
                    loadedChallenge.mCurrentState = DynamicChallengeState.Incomplete;
                }
                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.MedalType]] != null)
                {
                    loadedChallenge.mMedalType = (DynamicChallengeMedalType)Enum.Parse(typeof(DynamicChallengeMedalType), xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.MedalType]].InnerText);
                }
                else
                {
                    // A missing medal becomes None; this goes through the MedalType property,
                    // unlike the other fields.
                    loadedChallenge.MedalType = DynamicChallengeMedalType.None;
                }
                if (xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.ChallengeScope]] != null)
                {
                    loadedChallenge.mChallengeScope = (DynamicChallengeScope)Enum.Parse(typeof(DynamicChallengeScope), xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.ChallengeScope]].InnerText);
                }
                else
                {
                    // A missing scope defaults to Sim, which makes the Check methods test each
                    // active-household Sim.
                    loadedChallenge.mChallengeScope = DynamicChallengeScope.Sim;
                }
                // Each indexer returns null when its element is absent; SaveChallenge omits
                // FailureTree when there is no failure tree.
                loadedChallenge.mSuccessCircumstancesToFill = DynamicChallengeCircumstance.CreateCircumstanceFromXml(xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.SuccessTree]], loadedChallenge);
                loadedChallenge.mFailureCircumstancesToFill = DynamicChallengeCircumstance.CreateCircumstanceFromXml(xmlNode[XMLNodeKeys[(int)XMLNodeKeyEnum.FailureTree]], loadedChallenge);
                // Built even when the success tree is null, giving an empty array, so the map and
                // Update work with zero success leaves.
                loadedChallenge.mSuccessCircumstanceArray = GetOrderedLeafCircumstances(loadedChallenge.mSuccessCircumstancesToFill);

                if (loadedChallenge.mFailureCircumstancesToFill != null)
                {
                    loadedChallenge.mFailureCircumstanceArray = GetOrderedLeafCircumstances(loadedChallenge.mFailureCircumstancesToFill);
                }
                loadedChallenge.SetupCircumstanceToQueueMap();
                // Same key scheme as SetupChallenges: a 64-bit hash of the Guid string plus
                // "_com".
                loadedChallenge.mCompleteImageKey = new ResourceKey(ResourceUtils.HashString64(loadedChallenge.mChallengeGuid.ToString() + "_com"), 0x2F7D0004u, 0);
            }

            return loadedChallenge;

        }

        /// <summary>
        /// Update every circumstance in this challenge instance.
        /// </summary>
        /// <returns>Return current challenge state, for a new
        /// circumstance is full fulfilled or failed.</returns>
        public virtual DynamicChallengeState Update()
        {
            // Compares with local DateTime.Now; the flip happens at the first Update on or after
            // NonNewDateTime.
            if (mCurrentState == DynamicChallengeState.New &&
                NonNewDateTime <= DateTime.Now)
            {
                mCurrentState = DynamicChallengeState.Incomplete;
            }

            bool shouldCheckForCompletion = false;
            bool shouldCheckForFailure = false;
            // Drains each success leaf's queue and clears it after processing, so each queued
            // event is applied once. RunFeedbackFunction must not enqueue into the list being
            // walked, or the List enumerator throws InvalidOperationException.
            for (int i = 0; i < mSuccessCircumstanceArray.Length; i++)
            {
                List<CircumstanceTriggeredInfo> eventInfos = mCircumstanceToEventQueueMap[mSuccessCircumstanceArray[i]];
                foreach (CircumstanceTriggeredInfo info in eventInfos)
                {
                    if(info.Circumstance.RunFeedbackFunction(info.TriggerEvent))
                    {
                        shouldCheckForCompletion = true;
                    }
                }
                eventInfos.Clear();
            }
            // After completion, the map is cleared and both arrays are nulled. With the state now
            // Complete and the failure array null, the failure step below is skipped on this call.
            if (shouldCheckForCompletion && CheckFulfillment())
            {
                mCircumstanceToEventQueueMap.Clear();
                mSuccessCircumstanceArray = null;
                mFailureCircumstanceArray = null;
            }
            else if (ForceComplete)
            {
                // Completes for the selected Sim's id. OnCompletion's guards still apply, but the
                // map and arrays are cleared either way.
                OnCompletion(PlumbBob.SelectedActor.SimDescription.SimDescriptionId);
                mCircumstanceToEventQueueMap.Clear();
                mSuccessCircumstanceArray = null;
                mFailureCircumstanceArray = null;
            }
            // Failure queues are drained only while the challenge is not Complete and a failure
            // tree exists.
            if (mCurrentState != DynamicChallengeState.Complete && mFailureCircumstanceArray != null)
            {
                for (int i = 0; i < mFailureCircumstanceArray.Length; i++)
                {
                    List<CircumstanceTriggeredInfo> eventInfos = mCircumstanceToEventQueueMap[mFailureCircumstanceArray[i]];
                    foreach (CircumstanceTriggeredInfo info in eventInfos)
                    {
                        if(info.Circumstance.RunFeedbackFunction(info.TriggerEvent))
                        {
                            shouldCheckForFailure = true;
                        }
                    }
                    eventInfos.Clear();
                }
            }
            // The result of CheckFailure is not used; any effect comes through OnFail resetting
            // the trees.
            if(shouldCheckForFailure)
            {
                CheckFailure();
            }
            return ChallengeState;
        }

        /// <summary>
        /// Shows only the debug name, which is "Engine:EN_US_ERROR_UNKNOWN" for a parsed challenge
        /// without a DebugName element.
        /// </summary>
        public override string ToString()
        {
            return "Title: " + mDebugName;
        }

        ///////////////////
        // Debug Code
        ///////////////////

        private static DynamicChallengeHouseholdCircumstance sDebugCircumstance = null;

        /// <summary>
        /// Completes for the currently selected Sim without consulting the circumstances;
        /// OnCompletion's guards still skip an already completed challenge.
        /// </summary>
        public void Complete()
        {
            OnCompletion(PlumbBob.SelectedActor.SimDescription.SimDescriptionId);
        }

        /// <summary>
        /// Stores the new circumstance in a static field, so every challenge instance shares it.
        /// </summary>
        public void DebugSetupCircumstances()
        {
            sDebugCircumstance = new DynamicChallengeHouseholdCircumstance();
        }

        /// <summary>
        /// Creates the shared debug circumstance on first use, attaches the Sims and installs it as
        /// the success tree. The leaf arrays and queue map keep the leaves built earlier; the id
        /// argument is not read.
        /// </summary>
        public void DebugSetupCircumstanceSims(List<Sim> sims, EventTypeId id)
        {
            if (sDebugCircumstance == null)
            {
                this.DebugSetupCircumstances();
            }
            sDebugCircumstance.CreateNodes(sims);
            this.mSuccessCircumstancesToFill = sDebugCircumstance;
        }
    }
}
