/*
 * Hooks TelemetryStats up to game, UI, social and challenge notifications, and takes those hooks
 * down again. It uses two mechanisms. Game events identified by an EventTypeId go through
 * RegisterEvent, which keeps each listener handle that EventTracker returns in mEventListeners.
 * Notifications exposed as C# events are attached directly with += and have no stored handle.
 * UnregisterEvents reverses both: it removes every stored listener, then detaches each +=
 * subscription one by one, so the two methods are meant to be called as a pair.
 */
#region

using Sims3.Gameplay.DynamicChallenges;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using static Sims3.SimIFace.SocialFeatures;
using Sims3.UI;
using Sims3.UI.Hud;
using Responder = Sims3.Gameplay.UI.Responder;
#endregion

namespace Sims3.Gameplay.Telemetry
{
    public partial class TelemetryStats
    {
        /// <summary>
        /// Every handler attached here, by either mechanism, needs a matching removal in
        /// UnregisterEvents. RegisterEvent entries are covered by the listener loop, but each +=
        /// needs its own -= line there. Calling this again without UnregisterEvents in between adds
        /// every += handler a second time, so those handlers would run twice per notification.
        /// </summary>
        private void RegisterEvents()
        {
            // Sim Milestones

            RegisterEvent(EventTypeId.kNewBaby, OnBirth);
            RegisterEvent(EventTypeId.kEventCareerHired, OnCareerSelected);
            // Promotion in a regular career and level advance in an active career both go to
            // OnCareerLevelUp, so that handler receives both kinds of event.
            RegisterEvent(EventTypeId.kEventCareerPromotion, OnCareerLevelUp);
            RegisterEvent(EventTypeId.kActiveCareerAdvanceLevel, OnCareerLevelUp);
            RegisterEvent(EventTypeId.kSelectableSimDied, OnSelectableSimDeath);

            // Economy
            RegisterEvent(EventTypeId.kBoughtObject, OnObjectPurchased);
            RegisterEvent(EventTypeId.kBoughtObjectInEditTownMode, OnObjectPurchasedInEditTownMode);
            RegisterEvent(EventTypeId.kOrderedService, OnServiceHire);

            // Learning a new skill and levelling an existing one share OnSkillAcquiredOrLeveledUp.
            RegisterEvent(EventTypeId.kSkillLearnedSkill, OnSkillAcquiredOrLeveledUp);
            RegisterEvent(EventTypeId.kSkillLevelUp, OnSkillAcquiredOrLeveledUp);
            RegisterEvent(EventTypeId.kEnteredRabbithole, OnRabbitHoleEntered);
            RegisterEvent(EventTypeId.kGotBuff, OnBuff);
            
            // Player Actions
            RegisterEvent(EventTypeId.kHouseholdCreated, OnHouseholdCreated);
            RegisterEvent(EventTypeId.kHouseholdSelected, OnHouseholdSelected);

            RegisterEvent(EventTypeId.kInteractionCanceled, OnInteractionCanceled);
            RegisterEvent(EventTypeId.kEventSimMovedToLot, OnLotChanged);
            RegisterEvent(EventTypeId.kEventSimSelected, OnSelectedSimChanged);
            RegisterEvent(EventTypeId.kEnterInWorldSubState, OnEnterInWorldSubState);
            RegisterEvent(EventTypeId.kExitInWorldSubState, OnExitInWorldSubState);

            // Active Career Activities
            RegisterEvent(EventTypeId.kOccupationJobCompleted, OnJobCompleted);
            RegisterEvent(EventTypeId.kOccupationJobMissed, OnJobMissed);
            RegisterEvent(EventTypeId.kCollectedRock, OnCollectedRock);
            RegisterEvent(EventTypeId.kCaughtBug, OnCaughtBug);
            RegisterEvent(EventTypeId.kCollectedRelic, OnCollectedRelic);

            RegisterEvent(EventTypeId.kGoHomeButtonClicked, OnGoHomeClicked);

            // buy/edit/create
            RegisterEvent(EventTypeId.kLotChosenForActiveHousehold, OnLotChosenForActiveHousehold);

            RegisterEvent(EventTypeId.kUserDirectedInteraction, OnUserDirectedInteraction);
            RegisterEvent(EventTypeId.kUserDirectedInteractionName, OnUserDirectedInteractionName);

            // Only autonomous actions for selectable Sims are tracked here; user-directed
            // interactions come through the two registrations above.
            RegisterEvent(EventTypeId.kSelectableSimAutonomousActionInsertedIntoQueue,
                          OnSelectableSimAutonomousActionInsertedIntoQueue);

            RegisterEvent(EventTypeId.kOpportunityTracked, OnOpportunityEvent);

            // Promised Dreams events
            RegisterEvent(EventTypeId.kPromisedDreamCompleted, OnPromisedDreamCompleted);

            // Service NPC events
            RegisterEvent(EventTypeId.kServiceNPCFired, OnServiceNPCFired);

            // relationship
            RegisterEvent(EventTypeId.kSimKissed, OnSimKissed);

            // Marriage
            RegisterEvent(EventTypeId.kMarriage, OnMarriage);

            // Fire/Quit
            RegisterEvent(EventTypeId.kCareerFired, OnCareerFired);
            RegisterEvent(EventTypeId.kCareerQuitJob, OnCareerQuitJob);

            // Occupation
            RegisterEvent(EventTypeId.kOccupationEndOfWorkDay, OnOccupationEndOfWorkDay);
            RegisterEvent(EventTypeId.kOccupationShouldHaveWorkedToday, OnOccupationShouldHaveWorkedToday);
            RegisterEvent(EventTypeId.kOccupationStartedWorkDay, OnOccupationStartedWorkDay);

            // Reward Trait
            RegisterEvent(EventTypeId.kRewardPurchased, OnRewardPurchased);

            // Tombs
            RegisterEvent(EventTypeId.kSimEnteredTomb, OnTombEvent);
            // Entering and completing a tomb both reach OnTombEvent; any distinction between them
            // has to come from the event object the handler is given.
            RegisterEvent(EventTypeId.kSimCompletedTomb, OnTombEvent);

            RegisterEvent(EventTypeId.kVacationTelemetryInfo, OnVacationTelemetryInfoEvent);

            // Child
            RegisterEvent(EventTypeId.kAdoptedChild, OnChildAdopted);
            RegisterEvent(EventTypeId.kNewOffspring, OnChildBorn);
            RegisterEvent(EventTypeId.kPartyBegan, OnPartyBegan);

            // Middle School Events
            RegisterEvent(EventTypeId.kMagicGnomeCreated, OnMagicGnomeCreated);
            // Five different boarding school events, one per school, all share
            // OnBoardingSchoolEnroll.
            RegisterEvent(EventTypeId.kSentSimToArtSchool, OnBoardingSchoolEnroll);
            RegisterEvent(EventTypeId.kSentSimToMilitarySchool, OnBoardingSchoolEnroll);
            RegisterEvent(EventTypeId.kSentSimToNewFreeSchool, OnBoardingSchoolEnroll);
            RegisterEvent(EventTypeId.kSentSimToPrepSchool, OnBoardingSchoolEnroll);
            RegisterEvent(EventTypeId.kSentSimToSportsAcademy, OnBoardingSchoolEnroll);
            RegisterEvent(EventTypeId.kChildTakenBySocialWorker, OnChildTakenBySocialWorker);
            RegisterEvent(EventTypeId.kSignedUpForAfterschoolActivity, OnSignedUpForAfterschoolActivity);

            // Prank
            RegisterEvent(EventTypeId.kPullPrank, OnPrankPulled);

            // Move Houses
            RegisterEvent(EventTypeId.kMovedHouses, OnHouseholdMoved);

            // Pets
            RegisterEvent(EventTypeId.kPetAdoption, OnPetAdopted);
            // Stocking a minor pet and catching one are both counted through OnMinorPetAcquired.
            RegisterEvent(EventTypeId.kStockMinorPet, OnMinorPetAcquired);
            RegisterEvent(EventTypeId.kCaughtMinorPet, OnMinorPetAcquired);
            RegisterEvent(EventTypeId.kPutPetUpForAdoption, OnPetPutUpForAdoption);
            RegisterEvent(EventTypeId.kPetHadOffspring, OnPetHadOffspring);

            // Traits
            RegisterEvent(EventTypeId.kLoseReinforcementTrait, OnReinforcementTraitLoss);
            RegisterEvent(EventTypeId.kGainedReinforcementTrait, OnReinforcementTraitGain);

            RegisterEvent(EventTypeId.kAgeOptionChange, OnAgeOptionChanged);

            RegisterEvent(EventTypeId.kPetTakenBySocialWorker, OnPetTakenBySocialWorker);

            RegisterEvent(EventTypeId.kTraitReinforced, OnTraitReinforced);

            RegisterEvent(EventTypeId.kSimMountsHorse, OnSimMountDismountHorse);
            // Mounting and dismounting share one handler, as with the tomb events above.
            RegisterEvent(EventTypeId.kSimDismountsHorse, OnSimMountDismountHorse);

            // The login, featured item and SimPoints registrations below follow user choices in
            // store dialogs: OK and cancel clicks, and each purchase outcome, get their own
            // handler.
            RegisterEvent(EventTypeId.kLoginDialogCancelClicked, OnLoginDialogCancel);
            RegisterEvent(EventTypeId.kLoginDialogOKClicked, OnLoginDialogOk);

            RegisterEvent(EventTypeId.kBuyFeaturedItemClicked, OnBuyFeaturedItem);
            RegisterEvent(EventTypeId.kBuyFeaturedItemDialogCanceled, OnBuyFeaturedItemDialogCanceled);
            RegisterEvent(EventTypeId.kBuyFeaturedItemSuccess, OnBuyFeaturedItemSuccess);
            RegisterEvent(EventTypeId.kBuyFeaturedItemNotEnoughSimPoints, OnBuyFeaturedItemNotEnoughSimPoints);
            RegisterEvent(EventTypeId.kBuyFeaturedItemAlreadyOwned, OnBuyFeaturedItemAlreadyOwned);
            RegisterEvent(EventTypeId.kBuyFeaturedItemUnknownFailure, OnBuyFeaturedItemUnknownFailure);

            RegisterEvent(EventTypeId.kBuySimPointsOkClicked, OnBuySimPointsOk);
            RegisterEvent(EventTypeId.kBuySimPointsCancelClicked, OnBuySimPointsCanceled);

            RegisterEvent(EventTypeId.kFeaturedItemViewed, OnFeaturedItemViewed);
            RegisterEvent(EventTypeId.kFeaturedItemClicked, OnFeaturedItemClicked);


            // Static Events
            Responder.Instance.BuildBuyModel.EnteredDesignMode += OnDesignModeEntered;

            // Responder.Instance must already be set when this runs; otherwise reading its models
            // throws a NullReferenceException before the remaining subscriptions are made.
            Responder.Instance.TutorialModel.LessonYes += OnLessonYes;
            Responder.Instance.TutorialModel.LessonClosed += OnLessonClosed;
            Responder.Instance.TutorialModel.LessonNever += OnLessonNever;
            Responder.Instance.HudModel.AutonomousInteractionCancelledFromUI += OnAutonomousInteractionCancelledFromUI;
            Responder.Instance.TutorialModel.PageUpdated += OnTutorialPageUpdated;
            CameraController.OnCameraMapViewEnabledCallback += OnMapViewEnabled;
            // Telemetry events raised from the world side arrive through this callback into
            // HandleTelemetryEvent rather than through EventTracker.
            World.OnTelemetryEventCallback += HandleTelemetryEvent;

            // AP Social Events
            Friends.BlockFriendEvent += OnBlockFriend;
            // These friend, wall and profile events are plain C# events. Their subscriptions are
            // kept only in the event sources, so the -= lines in UnregisterEvents are the only way
            // to detach them.
            Friends.UnblockFriendEvent += OnUnblockFriend;
            Friends.InviteFriendEvent += OnInviteFriend;
            Friends.AcceptFriendEvent += OnAcceptFriend;
            Friends.RejectFriendEvent += OnRejectFriend;
            Friends.RemoveFriendEvent += OnRemoveFriend;
            Friends.SearchForFriendEvent += OnSearchForFriend;

            Wall.SendPostEvent += OnSendPost;
            Wall.LikeCommentEvent += OnLikeComment;
            Wall.LikePostEvent += OnLikePost;
            Wall.PostToSocialEvent += OnPostToSocial;
            Wall.SendCommentEvent += OnSendComment;
            Wall.SendPostImageEvent += OnSendPostImage;
            Wall.HidePostEvent += OnHidePost;
            Wall.FlagPostEvent += OnFlagPost;
            Wall.DeletePostEvent += OnDeletePost;
            Wall.FlagCommentEvent += OnFlagComment;
            Wall.DeleteCommentEvent += OnDeleteComment;

            SystemPostsWall.LikeSystemPostEvent += OnLikeSystemPost;

            Profile.PostChallengeCompletionEvent += OnChallengeCompleted;

            // The fully qualified name is needed here. Inside Sims3.Gameplay.Telemetry, a bare
            // Passport resolves to the Sims3.Gameplay.Passport namespace used below, not to the
            // SocialFeatures type.
            Sims3.SimIFace.SocialFeatures.Passport.AcceptHostMySimInviteEvent += OnAcceptHostMySimInvite;
            Sims3.SimIFace.SocialFeatures.Passport.RejectPassportInviteEvent += OnRejectPassportInvite;
            Sims3.SimIFace.SocialFeatures.Passport.CancelPassportEvent += OnCancelPassport;
        

            // Passport Events
            PassportChallenges.MarkChallengeAsCompleteEvent += OnCompletedPassportChallenge;
            // Passport.Passport names the Passport type inside the Sims3.Gameplay.Passport
            // namespace.
            Passport.Passport.PassportErrorEvent += OnPassportError;
            // These two Passport game events use RegisterEvent, so UnregisterEvents removes them
            // through the listener loop and has no -= line for them.
            RegisterEvent(EventTypeId.kPassportSentSimLeftWorld, OnSentSimLeftWorld);
            RegisterEvent(EventTypeId.kRemovedSimFromPassport, OnSimRemoved);

            // Dynamic Challenges
            DynamicChallengeManager.AchievementCompletionEvent += OnAchievementComplete;
            // Achievement completion and the success or failure of its upload are reported as
            // three separate events.
            DynamicChallengeManager.CompletionUploadFailedEvent += OnAchievementUploadFailed;
            DynamicChallengeManager.CompletionUploadSucceededEvent += OnAchievementUploadSucceeded;
        }

        /// <summary>
        /// Wraps EventTracker.AddListener so that no listener handle is dropped; for example,
        /// registering one id with two handlers stores two handles, and both are later removed.
        /// </summary>
        private void RegisterEvent(EventTypeId id, ProcessEventDelegate del)
        {
            // The returned handle is the only thing RemoveListener accepts. If it were not added
            // to the list, this listener could never be detached.
            mEventListeners.Add(EventTracker.AddListener(id, del));
        }

        /// <summary>
        /// Detaches everything RegisterEvents attached. The EventTracker listeners come first, then
        /// each += subscription is undone with a matching -= on the same source and handler.
        /// </summary>
        private void UnregisterEvents()
        {
            // Each stored handle is passed back to EventTracker; handles added by any number of
            // RegisterEvent calls are covered.
            foreach(EventListener listener in mEventListeners)
            {
                EventTracker.RemoveListener(listener);
            }
            // The list is cleared only after the loop, because removing items from a List while a
            // foreach runs over it throws InvalidOperationException. Clearing means a later
            // RegisterEvents starts from an empty list.
            mEventListeners.Clear();

            // Static Event Listeners
            Responder.Instance.BuildBuyModel.EnteredDesignMode -= OnDesignModeEntered;

            // Responder.Instance has to be non-null here too, or unregistering throws before the
            // later detachments run.
            Responder.Instance.TutorialModel.LessonYes -= OnLessonYes;
            Responder.Instance.TutorialModel.LessonClosed -= OnLessonClosed;
            Responder.Instance.TutorialModel.LessonNever -= OnLessonNever;
            Responder.Instance.HudModel.AutonomousInteractionCancelledFromUI -= OnAutonomousInteractionCancelledFromUI;
            Responder.Instance.TutorialModel.PageUpdated -= OnTutorialPageUpdated;
            CameraController.OnCameraMapViewEnabledCallback -= OnMapViewEnabled;
            // This must mirror the += in RegisterEvents exactly. If it is left out,
            // HandleTelemetryEvent stays attached to World after unregistering.
            World.OnTelemetryEventCallback -= HandleTelemetryEvent;

            // AP Social Events
            Friends.BlockFriendEvent -= OnBlockFriend;
            Friends.UnblockFriendEvent -= OnUnblockFriend;
            Friends.InviteFriendEvent -= OnInviteFriend;
            Friends.AcceptFriendEvent -= OnAcceptFriend;
            Friends.RejectFriendEvent -= OnRejectFriend;
            Friends.RemoveFriendEvent -= OnRemoveFriend;
            Friends.SearchForFriendEvent -= OnSearchForFriend;

            Wall.SendPostEvent -= OnSendPost;
            Wall.LikeCommentEvent -= OnLikeComment;
            Wall.LikePostEvent -= OnLikePost;
            Wall.PostToSocialEvent -= OnPostToSocial;
            Wall.SendCommentEvent -= OnSendComment;
            Wall.SendPostImageEvent -= OnSendPostImage;
            Wall.HidePostEvent -= OnHidePost;
            Wall.FlagPostEvent -= OnFlagPost;
            Wall.DeletePostEvent -= OnDeletePost;
            Wall.FlagCommentEvent -= OnFlagComment;
            Wall.DeleteCommentEvent -= OnDeleteComment;

            SystemPostsWall.LikeSystemPostEvent -= OnLikeSystemPost;

            Profile.PostChallengeCompletionEvent -= OnChallengeCompleted;

            // Written with the same full qualification as in RegisterEvents, for the same name
            // lookup reason.
            Sims3.SimIFace.SocialFeatures.Passport.AcceptHostMySimInviteEvent -= OnAcceptHostMySimInvite;
            Sims3.SimIFace.SocialFeatures.Passport.RejectPassportInviteEvent -= OnRejectPassportInvite;
            Sims3.SimIFace.SocialFeatures.Passport.CancelPassportEvent -= OnCancelPassport;

            // Passport Events
            PassportChallenges.MarkChallengeAsCompleteEvent -= OnCompletedPassportChallenge;
            // No -= exists for the two Passport EventTypeId registrations. They were already
            // removed through mEventListeners at the start of this method.
            Passport.Passport.PassportErrorEvent -= OnPassportError;

            // These three lines close the dynamic challenge subscriptions. They complete the
            // mirror of every += made in RegisterEvents.
            DynamicChallengeManager.AchievementCompletionEvent -= OnAchievementComplete;
            DynamicChallengeManager.CompletionUploadFailedEvent -= OnAchievementUploadFailed;
            DynamicChallengeManager.CompletionUploadSucceededEvent -= OnAchievementUploadSucceeded;
        }
    }
}
