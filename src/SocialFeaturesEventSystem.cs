using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay
{
    /// <summary>
    /// Queues calls to the SocialFeatures services one at a time and
    /// passes their callbacks on to the registered listeners.
    /// </summary>
    public class SocialFeaturesEventSystem : Task
    {
        // Static Members
        private static List<ISocialFeaturesEventListener> mEventListeners;
        private static SocialFeaturesEventSystem sInstance;

        // Member Variables
        private Queue<JobCallItem> mFunctionQueue;
        private SocialFeaturesDelegate mEventCallbackDelegate;
        private bool mSeemsBroken;
        private DateTime mLastStart = DateTime.Now;
        private bool mNetworkErrorDialogActive;
        private bool mStartPending;

        private SocialFeaturesEventSystem()
        {
            mEventListeners = new List<ISocialFeaturesEventListener>();
            mEventCallbackDelegate = new SocialFeaturesDelegate(SocialFeaturesCallbackFunction);
            SocialFeatures.RegisterSocialFeaturesCallbackFunction(mEventCallbackDelegate);
            mFunctionQueue = new Queue<JobCallItem>();
            mNetworkErrorDialogActive = false;

            mSeemsBroken = false;
        }

        #region public methods
        public static void EmptyQueue()
        {
            if (Instance != null)
            {
                Instance.mFunctionQueue.Clear();
            }
        }
        #endregion // public methods

        #region system control methods
        public static void Startup()
        {
            sInstance = new SocialFeaturesEventSystem();
            Simulator.AddObject(sInstance);
        }

        public static void Shutdown()
        {
            SocialFeatures.UnregisterSocialFeaturesCallbackFunction(sInstance.mEventCallbackDelegate);
            sInstance = null;
        }

        public static SocialFeaturesEventSystem Instance
        {
            get { return sInstance; }
        }

        public override void Simulate()
        {
            if (mSeemsBroken)
            {
                SafeClearQueue();
            }
        }

        public bool SeemsBroken
        {
            get { return mSeemsBroken; }
            set { mSeemsBroken = value; }
        }
        #endregion // system control methods

        #region social features control methods
        public static bool SocialFeaturesCallbackFunction(uint functionId, uint result, Int64 param)
        {
            // Notify all of the listeners that something has happened
            foreach (ISocialFeaturesEventListener listener in mEventListeners)
            {
                try
                {
                    listener.Notify(functionId, result, param);
                }
                catch (Exception)
                {
                    // Right now this is here to capture cross-assembly exceptions
                    // This is because not all of the assemblies share the same version
                }
            }

            sInstance.AdvanceQueue((CR_FUNC_ID)functionId);

            return true;
        }

        /// <summary>
        /// This will cause your calls to be invoked on your object 
        /// you passed in.
        /// </summary>
        /// <param name="listener"></param>
        public void RegisterListener(ISocialFeaturesEventListener listener)
        {
            if (!mEventListeners.Contains(listener))
            {
                mEventListeners.Add(listener);
            }
        }

        /// <summary>
        /// Unregisters this listener from CAS calls.
        /// </summary>
        /// <param name="listener"></param>
        public void UnregisterListener(ISocialFeaturesEventListener listener)
        {
            if (mEventListeners.Contains(listener))
            {
                mEventListeners.Remove(listener);
            }
        }


        #region Crossroad Wall calls
        public void GetWall(Int64 nucleusId, uint startIndex, uint maxResults, uint maxComments, CROSSROADSWALLFILTERTYPE filter)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_WallPosts,
                nucleusId, startIndex, maxResults, maxComments, filter));

            CheckStartQueue();
        }

        public void GetWallPostComments(Int64 nucleusId, Int64 postId, uint maxComments)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_WallPostComments,
                nucleusId, postId, maxComments));

            CheckStartQueue();
        }

        public void GetSystemWall(Int64 nucleusId, Int32 startIndex, uint maxResults, CROSSROADSSYSTEMWALLFILTERTYPE filter)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_EAWallPosts,
                nucleusId, startIndex, maxResults, filter));

            CheckStartQueue();
        }

        public void SendWallPost(Int64 nucleusId, string postText)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_WallSetPost,
                nucleusId, postText));

            CheckStartQueue();
        }

        public void SendComment(Int64 nucleusId, Int64 postId, string postText)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_WallSetComment,
                nucleusId, postId, postText));

            CheckStartQueue();
        }

        public void SendCommentFromXRId(Int64 nucleusId, Int64 postId, string postText)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_WallSetComment,
                nucleusId, postId, postText));

            CheckStartQueue();
        }

        public void LikeComment(Int64 nucleusId, Int64 postId, Int64 commentId)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_SocialLikeComment,
                nucleusId, postId, commentId));

            CheckStartQueue();
        }

        public void LikePost(Int64 nucleusId, Int64 postId)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_SocialLikePost,
                nucleusId, postId));

            CheckStartQueue();
        }

        public void LikeSystemPost(Int64 nucleusId, Int64 postId)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_SystemPostsWallLikePost,
                nucleusId, postId));

            CheckStartQueue();
        }

        public void DeleteComment(Int64 nucleusId, Int64 postId, Int64 commentId)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_WallDeleteComment,
                nucleusId, postId, commentId));

            CheckStartQueue();
        }

        public void DeletePost(Int64 nucleusId, Int64 postId)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_WallDeletePost,
                nucleusId, postId));

            CheckStartQueue();
        }
        #endregion // wall calls

        #region Friend Callbacks
        public void PostToSocial(Int64 postId, CRSOCIALNETWORKS network)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_PostToSocial,
                postId, network));

            CheckStartQueue();
        }

        public void GetFriends(Int64 nucleusId, Int32 startIndex, CRFRIENDSTATUS_SEARCH searchType,
            Int32 maxResults, CRFRIENDSEARCH_SORT_FILTER sortType, bool isAscending)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_GetFriends,
                nucleusId, startIndex, maxResults, searchType, sortType, isAscending));

            CheckStartQueue();
        }

        public void GetUserSearchResults(Int64 nucleusID, string searchParams, bool isFriendSearch,
            CRGAMES ep, uint pageNumber, uint totalUsersToFind,
            CRFRIENDSEARCH_SORT_FILTER sortFilter, CRFRIENDSEARCH_SORT_TYPE sortType)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_Friends_SearchForFriend, nucleusID,
                searchParams, isFriendSearch, ep, pageNumber, totalUsersToFind, sortFilter,
                sortType));

            CheckStartQueue();
        }

        public void InviteToBeFriend(Int64 nucleusId)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_InviteToBeFriend, 
                nucleusId));

            CheckStartQueue();
        }

        public void BlockFriend(Int64 nucleusId)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_BlockFriend,
                nucleusId));

            CheckStartQueue();
        }

        public void UnblockFriend(Int64 nucleusId)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_UnblockFriend,
                nucleusId));

            CheckStartQueue();
        }

        public void AcceptFriendInvite(Int64 nucleusId)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_AcceptFriendInvite,
                nucleusId));

            CheckStartQueue();
        }

        public void RejectFriendInvite(Int64 nucleusId)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_RejectFriendInvite,
                nucleusId));

            CheckStartQueue();
        }

        public void GetFriendCount(Int64 nucleusId, CRFRIENDSTATUS_SEARCH searchFlag)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_GetFriendCount,
                nucleusId, searchFlag));

            CheckStartQueue();
        }
        #endregion // Friend Callbacks

        #region Profile callbacks
        public void GetProfile(Int64 nucleusID, uint numBadges, uint numRegGames)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_GetProfile,
                nucleusID, numBadges, numRegGames));

            CheckStartQueue();
        }

        public void GetEntitlements(Int64 nucleusID)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_GetEntitlements, nucleusID));
            CheckStartQueue();
        }

        public void DownloadSim(Int64 nucleusID, Int64 postID)
        {
            // need to clear queue for CAP passport
            if (mFunctionQueue.Count > 0)
            {
                mFunctionQueue.Clear();
            }

            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_DownloadSim,
                nucleusID, postID));

            CheckStartQueue();
        }

        public void SetCrossroadsDesc(Int64 nucleusID, string descText)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_SetProfileCrossroadsDesc,
                nucleusID, descText));

            CheckStartQueue();
        }

        public void GetBadges(uint startIndex, uint numBadges)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_GetBadges,
                startIndex, numBadges));

            CheckStartQueue();
        }

        public void GetAllBadges()
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_GetBadges,
                0, int.MaxValue));

            CheckStartQueue();
        }

        /// <summary>
        /// Post's completion of challenge to Crossroads Network.
        /// </summary>
        /// <param name="badgeID"></param>
        public void PostChallengeCompletion(string badgeID)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_PostChallengeCompletion,
                badgeID));

            CheckStartQueue();
        }

        public void GetEarnedBadges(Int64 nucleusID, uint start, uint numBadges)
        {
            mFunctionQueue.Enqueue(new JobCallItem(CR_FUNC_ID.CAL_GetEarnedBadges,
                nucleusID, start, numBadges, CR_BADGE_PLATFORM.CR_BADGE_PLATFORM_CAL));

            CheckStartQueue();
        }
        #endregion // Profile Callbacks
        #endregion // social features control methods

        #region internal control methods
        private void CheckStartQueue()
        {
            if (mFunctionQueue.Count == 1 && !mStartPending)
            {
                StartNextJob();
            }
        }

        /// <summary>
        /// NOTE::This advances the queue to the next item there
        /// if this is the function id of the current item at the
        /// front of the queue. No matter what it will do any 
        /// remaining clean up that is required)
        /// </summary>
        /// <param name="returnedFunctionId"></param>
        public void AdvanceQueue(CR_FUNC_ID returnedFunctionId)
        {
            if (mFunctionQueue.Count > 0)
            {
                CR_FUNC_ID expectedId = mFunctionQueue.Peek().Func_ID;
                if (returnedFunctionId == expectedId)
                {
                    mFunctionQueue.Dequeue();
                    if (mFunctionQueue.Count > 0)
                    {
                        mStartPending = true;
                        Simulator.AddObject(new OneShotFunctionTask(StartDeferredJob,
                            StopWatch.TickStyles.Milliseconds, 500f));
                    }
                    else
                    {
                        UIManager.SetOverrideCursor(95342848u);
                    }
                }
            }
        }

        public void SafeClearQueue()
        {
            if (mFunctionQueue.Count > 1)
            {
                JobCallItem jobToKeep = mFunctionQueue.Dequeue();
                mFunctionQueue.Clear();
                mFunctionQueue.Enqueue(jobToKeep);
            }
        }

        private void StartDeferredJob()
        {
            mStartPending = false;
            if (mFunctionQueue.Count > 0)
            {
                StartNextJob();
            }
            else
            {
                UIManager.SetOverrideCursor(95342848u);
            }
        }

        private bool IsFailureValue(CROSSROADSRETURNVALUE valToCheck)
        {
            return valToCheck == CROSSROADSRETURNVALUE.FAILED;
        }

        private void ShowConnectionError()
        {
            SimpleMessageDialog.Show(
                Responder.Instance.LocalizationModel.LocalizeString(
                    "Ui/Caption/SocialFeatures:NetworkNotConnectedTitle"),
                Responder.Instance.LocalizationModel.LocalizeString(
                    "Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg"));
            mNetworkErrorDialogActive = false;
        }

        private void StartNextJob()
        {
            CROSSROADSRETURNVALUE stillRunning = CROSSROADSRETURNVALUE.RUNNING;

            JobCallItem job = mFunctionQueue.Peek();
            object[] parameters = job.Parameters;

            mLastStart = DateTime.Now;

            CR_FUNC_ID functionId = mFunctionQueue.Peek().Func_ID;
            UIManager.SetOverrideCursor(4099u);

            if (!OnlineFeatures.IsConnectedToInternet())
            {
                 if (!mNetworkErrorDialogActive)
                 {
                     Simulator.AddObject(new OneShotFunctionTask(ShowConnectionError,
                        StopWatch.TickStyles.Milliseconds, 500f));
                     mNetworkErrorDialogActive = true;
                 }

                 mFunctionQueue.Dequeue();
                 if (mFunctionQueue.Count > 0)
                 {
                     StartNextJob();
                 }
                 else
                 {
                     UIManager.SetOverrideCursor(95342848u);
                 }
                 return;
            }

            switch (functionId)
            {
                case CR_FUNC_ID.CAL_GetFriends:                                        
                    // convert bool to enum
                    CRFRIENDSEARCH_SORT_TYPE sortType = 
                        CRFRIENDSEARCH_SORT_TYPE.CR_FRIENDSEARCH_SORT_DESC;

                    if (Convert.ToBoolean(parameters[5]))
                    {
                        sortType = CRFRIENDSEARCH_SORT_TYPE.CR_FRIENDSEARCH_SORT_ASC;
                    }

                    stillRunning = SocialFeatures.Friends.GetFriends(Convert.ToInt64(parameters[0]),
                        Convert.ToUInt32(parameters[1]), Convert.ToUInt32(parameters[2]),
                        (CRFRIENDSTATUS_SEARCH)parameters[3], (CRFRIENDSEARCH_SORT_FILTER)parameters[4],
                        sortType);
                    break;

                case CR_FUNC_ID.CAL_Friends_SearchForFriend:
                    {
                        CRGAMES games = (CRGAMES)parameters[3];

#if DEBUG
                        System.Diagnostics.Debug.WriteLine("Searching for Friend: {0} - {1}", parameters[0], parameters[1]);
#endif

                        stillRunning = SocialFeatures.Friends.SearchForFriend(Convert.ToInt64(parameters[0]),
                            Convert.ToString(parameters[1]), CRFRIENDSTATUS_SEARCH.CR_FRIENDSTATUS_ACCEPTED,
                            Convert.ToBoolean(parameters[2]),
                            
                            games, 
                            Convert.ToUInt32(parameters[4]),
                            Convert.ToUInt32(parameters[5]),
                            (CRFRIENDSEARCH_SORT_FILTER)Convert.ToUInt32(parameters[6]),
                            (CRFRIENDSEARCH_SORT_TYPE)Convert.ToUInt32(parameters[7]));
                    }
                    break;

                case CR_FUNC_ID.CAL_InviteToBeFriend:
                    SocialFeatures.Friends.InviteToBeFriend(Convert.ToInt64(parameters[0]));
                    break;

                case CR_FUNC_ID.CAL_BlockFriend:
                    SocialFeatures.Friends.BlockFriend(Convert.ToInt64(parameters[0]));
                    break;

                case CR_FUNC_ID.CAL_UnblockFriend:
                    SocialFeatures.Friends.UnblockFriend(Convert.ToInt64(parameters[0]));
                    break;

                case CR_FUNC_ID.CAL_AcceptFriendInvite:
                    SocialFeatures.Friends.AcceptFriendInvite(Convert.ToInt64(parameters[0]));
                    break;

                case CR_FUNC_ID.CAL_RejectFriendInvite:
                    SocialFeatures.Friends.RejectFriendInvite(Convert.ToInt64(parameters[0]));
                    break;

                case CR_FUNC_ID.CAL_WallPosts:
                    // limit the number of results when this is not the user's own wall
                    uint maxResults = Convert.ToUInt32(parameters[2]);
                    if (SocialFeatures.Accounts.GetID() != Convert.ToInt64(parameters[0]))
                    {
                        maxResults = 30;
                    }
                    stillRunning = SocialFeatures.Wall.GetWall(Convert.ToInt64(parameters[0]),
                        Convert.ToUInt32(parameters[1]), maxResults,
                        Convert.ToUInt32(parameters[3]),
                        (CROSSROADSWALLFILTERTYPE)Convert.ToUInt32(parameters[4]));
                    break;

                case CR_FUNC_ID.CAL_WallPostComments:
                    stillRunning = SocialFeatures.Wall.GetWallPostComments(Convert.ToInt64(parameters[0]),
                        Convert.ToInt64(parameters[1]), Convert.ToUInt32(parameters[2]));
                    break;

                case CR_FUNC_ID.CAL_EAWallPosts:
                    stillRunning = SocialFeatures.SystemPostsWall.GetSystemPostsWall(Convert.ToInt64(parameters[0]),
                        Convert.ToUInt32(parameters[1]), Convert.ToUInt32(parameters[2]),
                        (CROSSROADSSYSTEMWALLFILTERTYPE)Convert.ToUInt32(parameters[3]));
                    break;

                case CR_FUNC_ID.CAL_WallSetPost:
                    stillRunning = SocialFeatures.Wall.SendPost(Convert.ToInt64(parameters[0]),
                        Convert.ToString(parameters[1]));
                    break;

                case CR_FUNC_ID.CAL_WallSetComment:
                    stillRunning = SocialFeatures.Wall.SendComment(Convert.ToInt64(parameters[0]),
                        Convert.ToInt64(parameters[1]), Convert.ToString(parameters[2]));
                    break;

                case CR_FUNC_ID.CAL_WallSetCommentFromXRId:
                    break;

                case CR_FUNC_ID.CAL_SocialLikePost:
                    stillRunning = SocialFeatures.Wall.LikePost(Convert.ToInt64(parameters[0]),
                        Convert.ToInt64(parameters[1]));
                    break;

                case CR_FUNC_ID.CAL_SocialLikeComment:
                    stillRunning = SocialFeatures.Wall.LikeComment(Convert.ToInt64(parameters[0]),
                        Convert.ToInt64(parameters[1]), Convert.ToInt64(parameters[2]));
                    break;

                case CR_FUNC_ID.CAL_SystemPostsWallLikePost:
                    stillRunning = SocialFeatures.SystemPostsWall.LikeSystemPost(Convert.ToInt64(parameters[0]),
                        Convert.ToUInt32(parameters[1]));
                    break;

                case CR_FUNC_ID.CAL_WallDeleteComment:
                    stillRunning = SocialFeatures.Wall.DeleteComment(Convert.ToInt64(parameters[0]),
                        Convert.ToInt64(parameters[1]), Convert.ToInt64(parameters[2]));
                    break;

                case CR_FUNC_ID.CAL_WallDeletePost:
                    stillRunning = SocialFeatures.Wall.DeletePost(Convert.ToInt64(parameters[0]),
                        Convert.ToInt64(parameters[1]));
                    break;

                case CR_FUNC_ID.CAL_GetProfile:
                    stillRunning = SocialFeatures.Profile.GetProfile(Convert.ToInt64(parameters[0]),
                        Convert.ToUInt32(parameters[1]), Convert.ToUInt32(parameters[2]));
                    break;

                case CR_FUNC_ID.CAL_RefreshProfile:
                    stillRunning = SocialFeatures.Profile.RefreshProfile(Convert.ToInt64(parameters[0]),
                        Convert.ToUInt32(parameters[1]), Convert.ToUInt32(parameters[2]));
                    break;

                case CR_FUNC_ID.CAL_GetEntitlements:
                    SocialFeatures.Profile.GetProfileEntitlements(Convert.ToInt64(parameters[0]));
                    break;

                case CR_FUNC_ID.CAL_PostToSocial:
                    stillRunning = SocialFeatures.Wall.PostToSocial(Convert.ToInt64(parameters[0]),
                        (CRSOCIALNETWORKS)Convert.ToUInt32(parameters[1]));
                    break;

                case CR_FUNC_ID.CAL_SetProfileCrossroadsDesc:
                    stillRunning = 
                        SocialFeatures.Profile.SetProfileCrossroadsDesc(Convert.ToInt64(parameters[0]),
                        Convert.ToString(parameters[1]));
                    break;

                case CR_FUNC_ID.CAL_DownloadSim:
                    SocialFeatures.Passport.AcceptHostMySimInvite(Convert.ToInt64(parameters[1]));
                    break;

                case CR_FUNC_ID.CAL_GetFriendCount:
                    stillRunning = SocialFeatures.Friends.GetFriendCount((CRFRIENDSTATUS_SEARCH)Convert.ToUInt32(parameters[1]));
                    break;

                case CR_FUNC_ID.CAL_GetBadges:
                    stillRunning = SocialFeatures.Accounts.GetBadges(
                        Convert.ToUInt32(parameters[0]), Convert.ToUInt32(parameters[1]),
                        CR_BADGE_PLATFORM.CR_BADGE_PLATFORM_CAL);
                    break;

                case CR_FUNC_ID.CAL_GetEarnedBadges:
                    stillRunning = SocialFeatures.Profile.GetEarnedBadges(
                        Convert.ToInt64(parameters[0]),
                        Convert.ToUInt32(parameters[1]), Convert.ToUInt32(parameters[2]),
                        CR_BADGE_PLATFORM.CR_BADGE_PLATFORM_CAL);
                    break;

                case CR_FUNC_ID.CAL_PostChallengeCompletion:
                    stillRunning = SocialFeatures.Profile.PostChallengeCompletion(
                        Convert.ToString(parameters[0]));
                    break;

                case CR_FUNC_ID.CAL_GetBadgeStatistics:
                    stillRunning = SocialFeatures.Accounts.GetBadgeStatistics(
                        CR_BADGE_PLATFORM.CR_BADGE_PLATFORM_CAL);
                    break;

                default:
                    stillRunning = CROSSROADSRETURNVALUE.FAILED;
                    break;
            }

            if (IsFailureValue(stillRunning))
            {
                if (mFunctionQueue.Count > 0)
                {
                    mFunctionQueue.Dequeue();
                    if (mFunctionQueue.Count > 0)
                    {
                        StartNextJob();
                    }
                    else
                    {
                        UIManager.SetOverrideCursor(95342848u);
                    }
                }
            }
        }
        #endregion // internal control methods

        #region struct JobCallItem
        struct JobCallItem
        {
            private CR_FUNC_ID function;
            private object[] parameters;

            public JobCallItem(CR_FUNC_ID f, params object[] p)
            {
                function = f;
                parameters = p;
            }

            #region Public Properties
            public CR_FUNC_ID Func_ID
            {
                get { return function; }
            }

            public object[] Parameters
            {
                get { return parameters; }
            }
            #endregion
        }
        #endregion // struct JobCallItem
    }
}
