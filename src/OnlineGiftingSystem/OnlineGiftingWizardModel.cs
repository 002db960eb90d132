/*
 * Holds the state of a multi-step gift-sending wizard: the steps in the current flow, which step
 * is active, and the friend, gift and message chosen so far. A LaunchWizard overload checks the
 * internet connection and the gift limit, then calls the matching InitializeNewFlow. That method
 * resets the selections, builds the step list from BasicFlowSteps and opens the controller, and
 * HandleExitState sends a "go to friends" result to the message center. The controller then moves
 * mCurrentStep through mCurrentWizardFlow with AcceptAndAdvance and BackUpStep, fills in choices
 * with GiftSelected and SetUserMessage, and hands everything to OnlineGiftingManager through
 * SaveAndEnd. Friend paging keeps an offset and page counters sized by GetNumberOfFriends, and
 * GatherGiftableItems builds the gift list from a mystery-box table plus household inventories.
 */
using System;
using System.Collections.Generic;

using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.SimIFace.RouteDestinations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.OnlineGiftingSystem
{
	/// <summary>
	/// One shared model reached through Instance. The wizard's state lives in instance fields that
	/// outlive a single flow, so each InitializeNewFlow must reset them before the controller is
	/// shown.
	/// </summary>
	public class OnlineGiftingWizardModel : IOnlineGiftingWizardModel
	{
		// Static methods --------------------------------------
        #region Static

        public static OnlineGiftingWizardModel Instance
        {
            get
            {
                // The instance is created on first access, and the constructor counts friends at
                // that moment. Page totals stay at that count until GetNumberOfFriends is called
                // again.
                if (OnlineGiftingWizardModel.sSingleton == null)
                {
                    OnlineGiftingWizardModel.sSingleton = new OnlineGiftingWizardModel();
                }
                return OnlineGiftingWizardModel.sSingleton;
            }
        }

        #endregion

		// Private const variables ---------------------------
        #region Private Variables



        #endregion

		// Private data members -----------------------
        #region Members

        static private OnlineGiftingWizardModel sSingleton = null;

        /// <summary>
        /// When false, RequestFriends sends no request and instead invokes the callback with null.
        /// </summary>
        private bool mDoRequests = true;

        /// <summary>
        /// Ordered steps of the active flow, indexed by mCurrentStep. An index at or past Count
        /// means the flow is finished and reads as IDLE.
        /// </summary>
        List<OnlineGiftingWizardController.OnlineGiftingWizardState> mCurrentWizardFlow;
        int mCurrentStep;
        /// <summary>
        /// 0 (NO_FRIEND_SELECTED) means no friend is chosen. A value of -1 is drawn with the
        /// "AllFriendsSelected" image in GetImageNameForSteps, and any other value is treated as a
        /// profile id.
        /// </summary>
        long mChosenFriend;
        /// <summary>
        /// Holds a placeholder with InvalidObjectGuid until a gift is picked. The ITEM_SELECT step
        /// will not advance while it is invalid and not a mystery gift.
        /// </summary>
        OnlineGiftingObject mChosenGift;
        string mUserText;

        /// <summary>
        /// Used both as the request size and in the page arithmetic, so the offset and page counts
        /// stay consistent with what each request returns.
        /// </summary>
        const int NUM_FRIENDS_PER_PAGE = 15;
        const long NO_FRIEND_SELECTED = 0;

        /// <summary>
        /// Offset of the first friend on the current page. Paging only through FriendPageForwardOne
        /// and FriendPageBackOne keeps it equal to mCurrentPage * 15.
        /// </summary>
        int mCurrentFriendIndex;
        /// <summary>
        /// Number of pages, rounded up. It is set only by GetNumberOfFriends.
        /// </summary>
        uint mNumPages;
        uint mCurrentPage;

        /// <summary>
        /// The last callback passed to RequestFriends.
        /// </summary>
        FunctionWithParam mCallback;

        #endregion
		
		// Properties ---------------------------------
        #region Properties

        public OnlineGiftingWizardController.OnlineGiftingWizardState CurrentState
        {
            get
            {
                // Also yields IDLE before any flow is built, because the list starts empty and 0 <
                // 0 is false.
                if( mCurrentStep < mCurrentWizardFlow.Count )
                {
                    return mCurrentWizardFlow[mCurrentStep];
                }
                else
                {
                    return OnlineGiftingWizardController.OnlineGiftingWizardState.IDLE;
                }
            }
        }
        #endregion
		
		// Constructors -------------------------------

        public OnlineGiftingWizardModel()
        {
            // The capacity matches the three entries of BasicFlowSteps.
            mCurrentWizardFlow = new List<OnlineGiftingWizardController.OnlineGiftingWizardState>(3);
            mCurrentStep = 0;

            // Computes mNumPages so the paging methods have a bound before the first friend
            // request.
            GetNumberOfFriends();
        }
        // Methods ------------------------------------

        static OnlineGiftingWizardController.OnlineGiftingWizardState[] BasicFlowSteps =
        {
           OnlineGiftingWizardController.OnlineGiftingWizardState.FRIEND_SELECT,
            OnlineGiftingWizardController.OnlineGiftingWizardState.ITEM_SELECT,
            OnlineGiftingWizardController.OnlineGiftingWizardState.MESSAGE_SELECT
        };

        /// <summary>
        /// friendID 0 means no friend is preselected. Without friends, a dialog offers to view
        /// friends: a true result returns GoToFriends, anything else returns Cancel, and both are
        /// also stored in the controller's mExitState. With friends, the method resets all
        /// selections, builds the three-step flow and opens the controller, preselected or not. It
        /// returns Cancel if the account has no registered product.
        /// </summary>
        public ExitState InitializeNewFlow(long friendID)
        {
            if (!SocialFeatures.Friends.HasFriends())
            {
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                if (TwoButtonDialog.Show(localizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:NoFriendNotification", new object[0]), localizationModel.LocalizeString("Ui/Tooltip/NotificationManager:ViewFriends", new object[0]), localizationModel.LocalizeString("Ui/Caption/SocialFeatures:AcceptRejectCancelOption", new object[0])))
                {
                    OnlineGiftingWizardController.mExitState = ExitState.GoToFriends;
                    return ExitState.GoToFriends;
                }
                OnlineGiftingWizardController.mExitState = ExitState.Cancel;
                return ExitState.Cancel;
            }
            else
            {
                // The singleton still holds the previous flow and step, so both must be cleared or
                // the new flow would append to the old steps.
                mCurrentWizardFlow.Clear();

                mCurrentStep = 0;

                OnlineGiftingWizardController.OnlineGiftingWizardState[] stateList = BasicFlowSteps;

                mChosenFriend = friendID;
                // A placeholder gift with an invalid id and the mystery flag false makes
                // ITEM_SELECT refuse to advance until GiftSelected supplies a real object or a
                // mystery gift.
                mChosenGift = new OnlineGiftingObject(ObjectGuid.InvalidObjectGuid, string.Empty, string.Empty, ThumbnailKey.kInvalidThumbnailKey, ResourceKey.kInvalidResourceKey, ProductVersion.Undecided, string.Empty, false, 0, ProductVersion.Undecided);
                mUserText = string.Empty;

                // Every step in BasicFlowSteps has a case here, so the flow becomes FRIEND_SELECT,
                // ITEM_SELECT, MESSAGE_SELECT.
                foreach (OnlineGiftingWizardController.OnlineGiftingWizardState test in stateList)
                {
                    switch (test)
                    {
                        case OnlineGiftingWizardController.OnlineGiftingWizardState.FRIEND_SELECT:
                            {
                                mCurrentWizardFlow.Add(test);
                                break;
                            }
                        case OnlineGiftingWizardController.OnlineGiftingWizardState.ITEM_SELECT:
                            {
                                mCurrentWizardFlow.Add(test);
                                break;
                            }
                        case OnlineGiftingWizardController.OnlineGiftingWizardState.MESSAGE_SELECT:
                            {
                                mCurrentWizardFlow.Add(test);
                                break;
                            }
                    }
                }

                // The product check runs after the flow state has been reset. A Cancel here still
                // leaves the new empty selections in place.
                bool hasGames = SocialFeatures.Profile.HasRegisteredProduct(SocialFeatures.Accounts.GetID());
                if (hasGames)
                {
                    // Chooses the controller entry point: a plain show when no friend was passed,
                    // otherwise a show that starts with that friend picked.
                    if (mChosenFriend == OnlineGiftingWizardModel.NO_FRIEND_SELECTED)
                    {
                        OnlineGiftingWizardController.Show();
                    }
                    else
                    {
                        OnlineGiftingWizardController.ShowWithSelectedFriend(mChosenFriend);
                    }
                    return ExitState.StartedNewWizard;
                }
                else
                {
                    SimpleMessageDialog.Show(string.Empty, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:NoRegisteredGames", new object[0]));
                    OnlineGiftingWizardController.mExitState = ExitState.Cancel;
                    return ExitState.Cancel;
                }
            }
        }

        /// <summary>
        /// The gift is fixed up front, and the friend is reset to none. The switch has no
        /// ITEM_SELECT case, so the flow becomes just FRIEND_SELECT then MESSAGE_SELECT, and the
        /// step indices shift accordingly. The friend checks, the dialog and the product gate match
        /// the friend overload.
        /// </summary>
        public ExitState InitializeNewFlow(OnlineGiftingObject giftID)
        {
            if (!SocialFeatures.Friends.HasFriends())
            {
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                if (TwoButtonDialog.Show(localizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:NoFriendNotification", new object[0]), localizationModel.LocalizeString("Ui/Tooltip/NotificationManager:ViewFriends", new object[0]), localizationModel.LocalizeString("Ui/Caption/SocialFeatures:AcceptRejectCancelOption", new object[0])))
                {
                    OnlineGiftingWizardController.mExitState = ExitState.GoToFriends;
                    return ExitState.GoToFriends;
                }
                OnlineGiftingWizardController.mExitState = ExitState.Cancel;
                return ExitState.Cancel;
            }
            else
            {
                mCurrentWizardFlow.Clear();

                mCurrentStep = 0;

                OnlineGiftingWizardController.OnlineGiftingWizardState[] stateList = BasicFlowSteps;

                mChosenFriend = OnlineGiftingWizardModel.NO_FRIEND_SELECTED;
                mChosenGift = giftID;
                mUserText = string.Empty;

                foreach (OnlineGiftingWizardController.OnlineGiftingWizardState test in stateList)
                {
                    switch (test)
                    {
                        case OnlineGiftingWizardController.OnlineGiftingWizardState.FRIEND_SELECT:
                            {
                                mCurrentWizardFlow.Add(test);
                                break;
                            }
                        case OnlineGiftingWizardController.OnlineGiftingWizardState.MESSAGE_SELECT:
                            {
                                mCurrentWizardFlow.Add(test);
                                break;
                            }
                    }
                }

                bool hasGames = SocialFeatures.Profile.HasRegisteredProduct(SocialFeatures.Accounts.GetID());
                if (hasGames)
                {
                    // The controller is always opened with this gift here; there is no unselected
                    // branch as in the friend overload.
                    OnlineGiftingWizardController.ShowWithSelectedGift(giftID);
                    return ExitState.StartedNewWizard;
                }
                else
                {
                    SimpleMessageDialog.Show(string.Empty, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:NoRegisteredGames", new object[0]));
                    OnlineGiftingWizardController.mExitState = ExitState.Cancel;
                    return ExitState.Cancel;
                }
             
            }
        }

        /// <summary>
        /// Commits the current step's choice and returns the next state. At FRIEND_SELECT, index is
        /// stored as the friend id. At ITEM_SELECT, the same state is returned with mCurrentStep
        /// unchanged while no valid or mystery gift is held. MESSAGE_SELECT just advances. For
        /// example, in the three-step flow at step 2, the step becomes 3, which equals Count, so
        /// IDLE is returned.
        /// </summary>
        public OnlineGiftingWizardController.OnlineGiftingWizardState AcceptAndAdvance(long index)
        {
            // Guards calls made after the flow finished or before any flow was built, so the list
            // is never indexed out of range.
            if (mCurrentStep >= mCurrentWizardFlow.Count) 
            {
                return OnlineGiftingWizardController.OnlineGiftingWizardState.IDLE;
            }
            switch (mCurrentWizardFlow[mCurrentStep])
            {
                case OnlineGiftingWizardController.OnlineGiftingWizardState.FRIEND_SELECT:
                    {
                        mChosenFriend = index;
                        break;
                    }
                case OnlineGiftingWizardController.OnlineGiftingWizardState.ITEM_SELECT:
                    {
                        if (mChosenGift.mObjectID == ObjectGuid.InvalidObjectGuid && !mChosenGift.mMysteryGift)
                        {
                            return this.mCurrentWizardFlow[this.mCurrentStep];
                        }
                        break;
                    }
            }
            this.mCurrentStep++;
            // Passing the last step reports IDLE instead of indexing past the end.
            if (this.mCurrentWizardFlow.Count == this.mCurrentStep)
            {
                return OnlineGiftingWizardController.OnlineGiftingWizardState.IDLE;
            }
            return this.mCurrentWizardFlow[this.mCurrentStep];
        }

        public void GiftSelected(OnlineGiftingObject gift)
        {
            mChosenGift = gift;
        }

        /// <summary>
        /// Clears only the id and name in place. Every other field, including mMysteryGift, keeps
        /// its value and still counts in the ITEM_SELECT check.
        /// </summary>
        public void ClearGift()
        {
            mChosenGift.mObjectID = ObjectGuid.InvalidObjectGuid;
            mChosenGift.mObjectName = string.Empty;
        }

        /// <summary>
        /// Searches the world files for a case-insensitive match, after stripping the ".sims3"
        /// extension from each entry. For example, "MyWorld.Sims3" becomes "MyWorld", which matches
        /// "myworld".
        /// </summary>
        static bool SaveFileNameExists(string fileName)
        {
            WorldFileSearch search = new WorldFileSearch(1);
            foreach (string str in search)
            {
                string str2 = str;
                if (str2.ToLower().EndsWith(".sims3"))
                {
                    // 6 is the length of ".sims3".
                    str2 = str2.Substring(0, str2.Length - 6);
                }
                if (str2.ToLower() == fileName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The connection is checked again at send time, not only at launch, so a dropped
        /// connection shows the error instead of sending. Sends the currently held gift, friend and
        /// message.
        /// </summary>
        public void SaveAndEnd()
        {
            if (!OnlineFeatures.IsConnectedToInternet())
            {
                ShowConnectionError();
                return;                
            }
            OnlineGiftingManager.Instance.SendItemAsOnlineGift(mChosenGift, mChosenFriend, mUserText);
        }

        #region Localization functions

        public string GetLocalizedString( string path )
        {
            return Localization.LocalizeString(path);
        }

        public void ShowConnectionError()
        {
            SimpleMessageDialog.Show(
                   Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle")
                   , Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg"));
        }

        /// <summary>
        /// timeLeft is split as minutes. For example, 135 gives 2 hours 15 minutes and the
        /// hour-and-minute message. 45 gives 0 hours, so the minutes-only message is shown with 45.
        /// </summary>
        public void ShowLimitReachedError()
        {
            int timeLeft = OnlineGiftingManager.Instance.GetTimeUntilGiftsAvailable();
            int numHours = 0;
            int numMinutes = 0;
            numHours = timeLeft / 60;
            numMinutes = timeLeft % 60;
            if(numHours > 0)
            {
                SimpleMessageDialog.Show(
                    Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:GiftLimitReachedTitle")
                    , Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:GiftLimitReachedHourMinute", numHours, numMinutes));
            }
            else
            {
                SimpleMessageDialog.Show(
                    Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:GiftLimitReachedTitle")
                    , Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:GiftLimitReachedMinutesOnly", numMinutes));
            }

        }

        /// <summary>
        /// The three overloads share the same order: connection first, then the gift limit, and
        /// only then a new flow. Passing 0 means no friend is preselected.
        /// </summary>
        public void LaunchWizard()
        {
            if (!OnlineFeatures.IsConnectedToInternet())
            {
                ShowConnectionError();
                return;
            }

            if (OnlineGiftingManager.Instance.HasGiftLimitBeenReached())
            {
                ShowLimitReachedError();
                return;
            }

            this.HandleExitState(this.InitializeNewFlow(0L));
        }

        /// <summary>
        /// Same gating as the no-argument overload, but the flow starts with this friend.
        /// </summary>
        public void LaunchWizard(long friendID)
        {
            if (!OnlineFeatures.IsConnectedToInternet())
            {
                ShowConnectionError();
                return;
            }

            if (OnlineGiftingManager.Instance.HasGiftLimitBeenReached())
            {
                ShowLimitReachedError();
                return;
            }

            this.HandleExitState(this.InitializeNewFlow(friendID));
        }

        /// <summary>
        /// Same gating, but the flow starts with this gift fixed and has no item step.
        /// </summary>
        public void LaunchWizard(OnlineGiftingObject itemID)
        {
            if (!OnlineFeatures.IsConnectedToInternet())
            {
                ShowConnectionError();
                return;
            }

            if (OnlineGiftingManager.Instance.HasGiftLimitBeenReached())
            {
                ShowLimitReachedError();
                return;
            }

            this.HandleExitState(this.InitializeNewFlow(itemID));
        }
        #endregion

        /// <summary>
        /// Only GoToFriends does anything, by opening the in-game wall on its message center. Cases
        /// not listed, such as StartedNewWizard, fall through with no action.
        /// </summary>
        private void HandleExitState(ExitState state)
        {
            switch (state)
            {
                case ExitState.Invalid:
                case ExitState.Cancel:
                case ExitState.Default:
                    break;
                case ExitState.GoToFriends:
                    {
                        InGameWallController.Show(InGameWallController.InGameWallState.MESSAGE_CENTER);
                        break;
                    }
            }
        }

        /// <summary>
        /// Requests one page of friends starting at mCurrentFriendIndex. The page methods only move
        /// the offset, so this must be called again after paging to fetch the new page.
        /// </summary>
        public void RequestFriends(Sims3.UI.FunctionWithParam f)
        {            
            this.mCallback = f;
            if (this.mDoRequests)
            {
                // Asks for the current page of 15 friends sorted by nickname.
                Responder.Instance.ConnectedDialogModel.RequestFriendsList(SocialFeatures.Accounts.GetID(), (uint)this.mCurrentFriendIndex, NUM_FRIENDS_PER_PAGE, CRFRIENDSTATUS_SEARCH.ALL_FRIENDS, CRFRIENDSEARCH_SORT_FILTER.NICKNAME_ASC, false, f);
                return;
            }
            // With requests disabled, the callback runs at once with null.
            if (f != null)
            {
                f.Invoke(null);
            }
        }

        public void EndFlow()
        {
            // do nothing
        }

        /// <summary>
        /// Fails on the last page. For example, 32 friends gives 3 pages, and from page 2 the check
        /// 3 &gt;= 3 returns false. With 0 pages it always fails.
        /// </summary>
        public bool FriendPageForwardOne()
        {
            if (this.mCurrentPage + 1U >= this.mNumPages)
            {
                return false;
            }
            this.mCurrentPage += 1U;
            this.mCurrentFriendIndex += OnlineGiftingWizardModel.NUM_FRIENDS_PER_PAGE;
            return true;
        }

        /// <summary>
        /// Fails on page 0. The guard also keeps the unsigned page from wrapping below zero.
        /// </summary>
        public bool FriendPageBackOne()
        {
            if (this.mCurrentPage <= 0U)
            {
                return false;
            }
            this.mCurrentPage -= 1U;
            this.mCurrentFriendIndex -= OnlineGiftingWizardModel.NUM_FRIENDS_PER_PAGE;
            return true;
        }

        // page stuff
        public uint GetCurrentFriendPage()
        {
            return this.mCurrentPage;
        }

        public uint GetNumFriendPages()
        {
            return this.mNumPages;
        }

        /// <summary>
        /// Counts accepted friends only, and sets mNumPages as a ceiling division by 15. For
        /// example, 30 friends gives 2 pages, 31 gives 3, and 0 gives 0.
        /// </summary>
        public uint GetNumberOfFriends()
        {
            uint numFriends = SocialFeatures.Friends.GetNumberOfFriends(SocialFeatures.Accounts.GetID(), CRFRIENDSTATUS.ACCEPTED);

            this.mNumPages = (numFriends / (uint)OnlineGiftingWizardModel.NUM_FRIENDS_PER_PAGE);

            if (numFriends % (uint)OnlineGiftingWizardModel.NUM_FRIENDS_PER_PAGE > 0U)
            {
                this.mNumPages += 1U;
            }
            return numFriends;
        }

        public ProductVersion GetCurrentGiftProductVersion()
        {
            return mChosenGift.mProductVersion;
        }

        /// <summary>
        /// Walks BasicFlowSteps, but only FRIEND_SELECT adds an image and MESSAGE_SELECT has no
        /// case, so the list holds exactly one entry. The image depends on the chosen friend:
        /// nothing selected, all friends, or that friend's profile thumbnail.
        /// </summary>
        public List<UIImage> GetImageNameForSteps()
        {
            List<UIImage> imageList = new List<UIImage>();

            foreach (OnlineGiftingWizardController.OnlineGiftingWizardState state in OnlineGiftingWizardModel.BasicFlowSteps)
            {
                switch (state)
                {
                    case OnlineGiftingWizardController.OnlineGiftingWizardState.FRIEND_SELECT:
                        {
                            UIImage imageName;
                            if (mChosenFriend == NO_FRIEND_SELECTED)
                            {
                                imageName = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("NothingSelected", 0U));
                            }
                            else if (mChosenFriend == -1)
                            {
                                imageName = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("AllFriendsSelected", 0U));
                            }
                            else
                            {
                                // figure out the image for the chosen friend
                                ResourceKey key = SocialFeatures.Profile.GetProfileImage(mChosenFriend);
                                // Keeps only the instance id of the profile image key, with the
                                // type given here and group 0, and then asks for a medium
                                // thumbnail of it.
                                ResourceKey key2 = new ResourceKey(key.InstanceId, 0xDC0FB990U, 0U);

                                ThumbnailKey thumbKey = new ThumbnailKey(key2, ThumbnailSize.Medium);

                                imageName = UIManager.GetThumbnailImage(thumbKey);
                            }
                            imageList.Add(imageName);
                            break;
                        }
                    case OnlineGiftingWizardController.OnlineGiftingWizardState.ITEM_SELECT:
                        {
                            break;
                        }
                }
            }

            return imageList;
        }
        /// <summary>
        /// Backing up is offered on any step after the first.
        /// </summary>
        public bool IsBackUpEnabled()
        {
            return mCurrentStep > 0;
        }

        /// <summary>
        /// Steps back one and clamps at 0. Landing on FRIEND_SELECT clears the chosen friend, so it
        /// has to be picked again. From IDLE, where the step equals Count, this returns to the last
        /// step.
        /// </summary>
        public OnlineGiftingWizardController.OnlineGiftingWizardState BackUpStep()
        {
            --mCurrentStep;
            if (mCurrentStep < 0)
            {
                mCurrentStep = 0;
            }
            switch (mCurrentWizardFlow[mCurrentStep])
            {
                case OnlineGiftingWizardController.OnlineGiftingWizardState.FRIEND_SELECT:
                    {
                        mChosenFriend = OnlineGiftingWizardModel.NO_FRIEND_SELECTED;
                        break;
                    }
                case OnlineGiftingWizardController.OnlineGiftingWizardState.ITEM_SELECT:
                    {
                        break;
                    }
                case OnlineGiftingWizardController.OnlineGiftingWizardState.MESSAGE_SELECT:
                    {
                        break;                        
                    }
            }
            return mCurrentWizardFlow[mCurrentStep];
        }

		/// <summary>
		/// Starts with the base confirmation text. A mystery gift with a cost above 0 adds a blank
		/// line and a cost line; a non-mystery gift adds the object-to-send line. A free mystery
		/// gift gets only the base text.
		/// </summary>
		public string GetVerifyString()
		{
			string verifyString = Localization.LocalizeString("Ui/Caption/OnlineGifting:VerifySendGift");
			if( mChosenGift.mMysteryGift && mChosenGift.mCost > 0 )
			{
				verifyString = verifyString + "\n\n";
				verifyString = verifyString + Localization.LocalizeString("UI/Caption/OnlineGifting:VerifyMysteryBox", new object [] {mChosenGift.mCost});
			}
			else if( !mChosenGift.mMysteryGift )
			{
				verifyString = verifyString + "\n\n";
				verifyString = verifyString + Localization.LocalizeString("UI/Caption/OnlineGifting:VerifyObjectToSend");
			}

			return verifyString;
		}
		/// <summary>
		/// Returns empty for every step.
		/// </summary>
		public string GetBreadcrumbText(uint step)
		{
			return string.Empty;
		}

		// this function looks at all the objects in a sim's inventory and gets their thumbnails and creates
		// a dictionary of them to be displayed in the gift selection wizard screen.
		// this thumbnail list is built every time this wizard screen is shown, the thumbnails are
		// not saved off, because it's possible possessions could be added and sold while this wizard is open,
		// which would invalidate the thumbnail list we generate here.
		public Dictionary<string, OnlineGiftingObject> GatherGiftableItems(long friendID)
		{
			// Mystery-box rows are added first, keyed by their "Key" column; Dictionary.Add throws
			// on a repeated key, so keys in the table must be distinct. Inventory items are added
			// afterwards by mObjectName, skipping any name already present. As a result, a table
			// key always wins over an inventory item with the same name.
			Dictionary<string, OnlineGiftingObject> giftableItems = new Dictionary<string, OnlineGiftingObject>();

            List<OnlineGiftingObject> giftableItemsTemp = new List<OnlineGiftingObject>();
			// get the entitlements for this friend - this will tell us what games are loaded on that
			// friend's machine. We can restrict what boxes we send/can get depending upon that
			uint friendEntitlements = SocialFeatures.Profile.GetProfileEntitlements(friendID);

            XmlDbData mysteryboxData = XmlDbData.ReadData("MysteryBoxes", true);
            if (mysteryboxData != null)
            {
                XmlDbTable entry = null;
                mysteryboxData.Tables.TryGetValue("BoxList", out entry);

                foreach (XmlDbRow row in entry.Rows)
                {
                    ProductVersion codeVer = row.GetEnum<ProductVersion>("CodeVersion", ProductVersion.BaseGame);

                    // Rows for the base game are always kept. Any other row is kept only if the
                    // friend's entitlement mask shares a bit with that version's games tag.
                    if (codeVer != ProductVersion.BaseGame &&
                        (friendEntitlements & Convert.ToUInt32(OnlineGiftingManager.Instance.GetCRGamesTagFromVersion(codeVer))) == 0)
                    {
                        continue;
                    }

                    OnlineGiftTypeKey giftType = OnlineGiftTypeKey.MysteryBox;
                    // Any type other than "CarePackage" is sent as a mystery box.
                    if (row.GetString("Type") == "CarePackage")
                    {
                        giftType = OnlineGiftTypeKey.CarePackage;
                    }

                    OnlineGiftingObject gift = new OnlineGiftingObject(
                            new ObjectGuid(),
                            row.GetString("Key"),
                            row.GetString("Name"),
                            new ThumbnailKey(ResourceKey.CreatePNGKey(row.GetString("Icon"), 0U), ThumbnailSize.Medium),
                            ResourceKey.kInvalidResourceKey,
                            row.GetEnum<ProductVersion>("CodeVersion", ProductVersion.BaseGame),
                            giftType.ToString(),
                            true,
                            row.GetInt("Price"),
                            row.GetEnum<ProductVersion>("MessageTagVersion", ProductVersion.Undecided)
                        );
                    // Records the version the sender needs in order to send this box.
                    gift.SetNeededVersionToSend(row.GetEnum<ProductVersion>("OwnerVersion", ProductVersion.BaseGame));

                    giftableItems.Add(row.GetString("Key"), gift);
                }
            }
			
			// go through all the sims in the household
			foreach(Sim sim in Household.ActiveHousehold.Sims )
			{
				// For personal inventories, an item is dropped when its owning version stays
				// Undecided or its instance name is empty.
				if(sim.Inventory != null && sim.Inventory.InventoryItems != null)
				{
					// go through all the stacks of inventory items
					foreach(InventoryStack stack in sim.Inventory.InventoryItems.Values)
					{
						// go through all inventory objects in the stack
						foreach(InventoryItem item in stack.List)
						{
							// check to see if this object is giftable
							if (Sims3.SimIFace.UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.TYPE_OBJ_BUY, item.Object.GetResourceKey()).IsGiftable)
							{
								ProductVersion owner = ProductVersion.Undecided;
								string instanceName = string.Empty;
								// Potions take the version their recipe requires. Other game
								// objects take the version mapped from the group id of their
								// resource key.
								if(item.Object is AlchemyPotion) 
								{
									owner = AlchemyRecipe.GetAlchemyRecipe((item.Object as AlchemyPotion).RecipeKey).RequiredCodeVersion;
									instanceName = (item.Object as GameObject).ObjectInstanceName;
								}
								else if(item.Object is GameObject)
								{
									owner = ResourceUtils.GroupIdToProductVersion((item.Object as GameObject).GetResourceKey().GroupId);
									instanceName = (item.Object as GameObject).ObjectInstanceName;
								}

								if (owner != ProductVersion.Undecided && !string.IsNullOrEmpty(instanceName))
								{
									giftableItemsTemp.Add(new OnlineGiftingObject(item.Object.ObjectId, item.Object.GetLocalizedName(), instanceName, item.Object.GetThumbnailKey(),
													(item.Object as GameObject).GetResourceKey(), owner, GetInitData(item), false, 0, GetVersionTextForPostPrepend(item)));
								}
							}
						}
					}
				}
			}

			// go through all the stacks of shared inventory items
			ProductVersion ownerSFI;
			// The shared family inventory is read without the Undecided or empty-name filter used
			// for personal inventories. It also maps versions from ObjectGroupId rather than the
			// resource key's group.
			foreach (InventoryStack stack in Household.ActiveHousehold.SharedFamilyInventory.Inventory.InventoryItems.Values )
			{
				// go through all inventory objects in the stack
				foreach (InventoryItem item in stack.List)
				{
					// check to see if this object is giftable
					if (Sims3.SimIFace.UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.TYPE_OBJ_BUY, item.Object.GetResourceKey()).IsGiftable)
					{
						if (item.Object is AlchemyPotion)
						{
							ownerSFI = AlchemyRecipe.GetAlchemyRecipe((item.Object as AlchemyPotion).RecipeKey).RequiredCodeVersion;
						}
						else
						{
							ownerSFI = ResourceUtils.GroupIdToProductVersion((uint)(item.Object as GameObject).ObjectGroupId);
						}

						giftableItemsTemp.Add(new OnlineGiftingObject(item.Object.ObjectId, item.Object.GetLocalizedName(), (item.Object as GameObject).ObjectInstanceName, item.Object.GetThumbnailKey(),
												(item.Object as GameObject).GetResourceKey(), ownerSFI, GetInitData(item), false, 0, GetVersionTextForPostPrepend(item)));
					}
				}
			}
			// Sorting happens before de-duplication, so the comparer's order decides which of
			// several same-named items is kept.
			giftableItemsTemp.Sort( new OnlineGiftComparer() );
			foreach( OnlineGiftingObject obj in giftableItemsTemp )
			{
				if(!giftableItems.ContainsKey(obj.mObjectName))
				{
					giftableItems.Add( obj.mObjectName, obj );
				}
			}
				
			return giftableItems;
		}

		public void SetUserMessage(string message)
		{
			mUserText = message;
		}

		/// <summary>
		/// Builds the init string sent with the gift. A potion gives the potion type, its recipe
		/// key and its mixed-drink flag, joined by "/". The two accessory programs give their box
		/// type name. Anything else gives an empty string.
		/// </summary>
		private string GetInitData(InventoryItem item)
		{
			string initData = string.Empty;

			switch( (item.Object as GameObject).ObjectInstanceName)
			{
				case "alchemyPotionSquare":
				case "alchemyPotionRound" :
				case "alchemyPotionSpecial" :
					{
						initData = OnlineGiftTypeKey.AlchemyPotion + "/";
						initData = initData + (item.Object as AlchemyPotion).RecipeKey + "/";
						initData = initData + (item.Object as AlchemyPotion).mIsMixedDrink;
						break;
					}
				case "accessoryProgramDreamPod":
					{
						initData = OnlineGiftTypeKey.SimThumpBox.ToString();
						break;
					}
				case "accessoryProgramVideoWall":
					{
						initData = OnlineGiftTypeKey.VideoWallBox.ToString();
						break;
					}
				default:
					{
						break;
					}
			}

			return initData;
		}


		/// <summary>
		/// Potion instance names map to EP09, and all other items map to Undecided. The result is
		/// passed as the last argument of the gift object.
		/// </summary>
		private ProductVersion GetVersionTextForPostPrepend(InventoryItem item)
		{
			switch ((item.Object as GameObject).ObjectInstanceName)
			{
				case "alchemyPotionSquare":
				case "alchemyPotionRound":
				case "alchemyPotionSpecial":
					{
						return ProductVersion.EP09;
					}
				default:
					{
						break;
					}
			}

			return ProductVersion.Undecided;
		}

		public int GetGiftPerTimeframeLimit()
		{
			return OnlineGiftingManager.kGiftsPerResetPeriod;
		}

		public int GetGiftTimeLimit()
		{
			return OnlineGiftingManager.kResetPeriod;
		}

		/// <summary>
		/// Compares against the family funds of the currently selected actor.
		/// </summary>
		public bool CanHouseholdAfford(int cost)
		{
			// Funds must be at least the cost; a household with exactly the cost can afford it.
			return PlumbBob.SelectedActor.FamilyFunds >= cost;
		}

		/// <summary>
		/// Passes the conversion through to OnlineGiftingManager.
		/// </summary>
		public ProductVersion CRGAMEStoProductVersion(CRGAMES version)
		{
			return OnlineGiftingManager.Instance.GetVersionFromCRGamesTag(version);
		}

		/// <summary>
		/// Passes the reverse conversion through to OnlineGiftingManager.
		/// </summary>
		public CRGAMES ProductVersionToCRGames(ProductVersion version)
		{
			return OnlineGiftingManager.Instance.GetCRGamesTagFromVersion(version);
		}
    }
}
