/*
 * Runs the Passport wizard for two jobs: hosting a challenge invite, where the user picks a venue,
 * a challenge and a friend, and sending a Sim, where the user picks a Sim, a challenge and a
 * friend, which also covers replying to a friend's request for a Sim. Each Launch overload checks
 * the internet connection and calls InitializeNewFlow. InitializeNewFlow builds the list of steps
 * still to ask by dropping any step whose value was passed in, stores the given choices, and hands
 * control to PassportWizardController. The controller walks the steps through CurrentState,
 * AcceptAndAdvance and BackUpStep, which read and write the shared chosen-venue, Sim, challenge
 * and friend fields; the thumbnail and breadcrumb methods read those same fields back. SaveAndEnd
 * turns the choices into the network call that fits the flow type, and friends are fetched in
 * pages of 15 through RequestFriends and the paging methods.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using static Sims3.SimIFace.Gameflow;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Passport
{
    /// <summary>
    /// One shared instance holds all wizard state in instance fields. A new flow resets the step
    /// list, the step index and the four chosen values, but it leaves the friend paging position
    /// where the last flow left it.
    /// </summary>
    public class PassportWizardModel : IPassportWizardModel
    {
        /// <summary>
        /// Created lazily on the first read of Instance, with no locking. Because the constructor
        /// queries the friend count, that first read also makes a SocialFeatures call.
        /// </summary>
        private static PassportWizardModel sSingleton;
        public static PassportWizardModel Instance
        {
            get
            {
                if (PassportWizardModel.sSingleton == null)
                {
                    PassportWizardModel.sSingleton = new PassportWizardModel();
                }
                return PassportWizardModel.sSingleton;
            }
        }
        /// <summary>
        /// The steps the user still has to answer for the current flow, in order. Steps whose value
        /// was supplied at launch are left out, so the list holds zero to three entries.
        /// </summary>
        private System.Collections.Generic.List<PassportWizardController.PassportWizardState> mCurrentWizardFlow;
        /// <summary>
        /// Index into mCurrentWizardFlow. A value equal to or past its count means every step is
        /// answered and the wizard is on Confirm.
        /// </summary>
        private int mCurrentStep;
        /// <summary>
        /// JobId.Invalid here means no venue has been chosen yet.
        /// </summary>
        private JobId mChosenVenue;
        private Sim mChosenSim;
        /// <summary>
        /// Zero means no challenge chosen. Any other value is a challenge id, not a list position.
        /// </summary>
        private uint mChosenChallenge;
        /// <summary>
        /// Zero means no friend chosen and -1 means all friends. Any other value is a single
        /// friend's id, used for profile image and name lookups.
        /// </summary>
        private long mChosenFriend;
        /// <summary>
        /// Id of the friend's request being answered. Only the reply overload of LaunchSendWizard
        /// sets it, and SaveAndEnd puts it back to -1 after a successful reply upload; -1 means no
        /// request is pending.
        /// </summary>
        private long mPostIDForAcceptSendSimRequest = -1;
        /// <summary>
        /// Full step order for each flow type. InitializeNewFlow filters these lists, while
        /// GetImageNameForSteps and the breadcrumb positions use them unfiltered, so all three
        /// slots still show when some values were preset.
        /// </summary>
        private static PassportWizardController.PassportWizardState[] HostFlowSteps = new PassportWizardController.PassportWizardState[] { PassportWizardController.PassportWizardState.ChooseVenue, PassportWizardController.PassportWizardState.ChooseChallenge, PassportWizardController.PassportWizardState.ChooseFriends };
        private static PassportWizardController.PassportWizardState[] SendFlowSteps = new PassportWizardController.PassportWizardState[] { PassportWizardController.PassportWizardState.ChooseSim, PassportWizardController.PassportWizardState.ChooseChallenge, PassportWizardController.PassportWizardState.ChooseFriends };
        /// <summary>
        /// Offset passed to RequestFriendsList. The paging methods change it together with
        /// mCurrentPage, so it stays at mCurrentPage times 15.
        /// </summary>
        private int mCurrentFriendIndex = 0;
        private const int NUM_FRIENDS_PER_PAGE = 15;
        /// <summary>
        /// Page count from the last GetNumberOfFriends call; pages are numbered from 0 to mNumPages
        /// minus 1.
        /// </summary>
        private uint mNumPages = 0;
        private uint mCurrentPage = 0;
        
        public PassportWizardModel()
        {
            // Capacity 3 matches the longest step list; the flow stays empty until
            // InitializeNewFlow fills it.
            this.mCurrentWizardFlow = new System.Collections.Generic.List<PassportWizardController.PassportWizardState>(3);
            this.mCurrentStep = 0;
            // Called only for its side effect of filling mNumPages; the returned friend count is
            // discarded.
            this.GetNumberOfFriends();
        }
        
        /// <summary>
        /// Reports Confirm once every remaining step is answered, including the case where all
        /// steps were preset and the flow is empty.
        /// </summary>
        public PassportWizardController.PassportWizardState CurrentState
        {
            get
            {
                if (this.mCurrentStep >= this.mCurrentWizardFlow.Count)
                {
                    return PassportWizardController.PassportWizardState.Confirm;
                }
                return this.mCurrentWizardFlow[this.mCurrentStep];
            }
        }
        
        /// <summary>
        /// Set by InitializeNewFlow after the friend check passes. SaveAndEnd, the image, verify
        /// and breadcrumb methods all branch on it.
        /// </summary>
        Sims3.UI.PassportWizardFlow mFlowType;
        
        /// <summary>
        /// On the venue step, the index given to AcceptAndAdvance is read as a position in this
        /// array; for example, index 2 selects GigBistro.
        /// </summary>
        public static readonly JobId[] VenueOptions = new JobId[]
        { 
            JobId.GigPark,
            JobId.GigHangout,
            JobId.GigBistro,
            JobId.GigPrivate,
            JobId.GigBigShow 
        };
        /// <summary>
        /// Static Sim handed to Passport.SetUploadSim after a successful upload; SendASimOneShot
        /// clears it.
        /// </summary>
        private static Sim ms_SimToSend = null;
        
        /// <summary>
        /// Once a challenge is known, only Sims that qualify for it are offered; otherwise every
        /// passport-eligible Sim is offered. AcceptAndAdvance indexes into this same list, so its
        /// order must match the list the user picked from.
        /// </summary>
        public System.Collections.Generic.List<SimInfo> GetEligibleSims()
        {
            System.Collections.Generic.List<SimInfo> result = new System.Collections.Generic.List<SimInfo>();
            if (this.mChosenChallenge != 0U)
            {
                result = this.GetSimsEligibleForChallenge(this.mChosenChallenge);
            }
            else
            {
                result = PassportModel.Instance.GetAllPassportEligibleSims();
            }
            return result;
        }
        
        /// <summary>
        /// Asks PassportModel for Sims matching the career and minimum level the challenge
        /// requires, then removes Sims that are busy or otherwise unable to travel.
        /// </summary>
        public System.Collections.Generic.List<SimInfo> GetSimsEligibleForChallenge(uint challengeID)
        {
            ulong occId = (ulong)PassportChallenges.Instance.GetCareerRequiredForChallenge(challengeID);
            int minLevel = PassportChallenges.Instance.GetCareerLevelRequiredForChallenge(challengeID);
            
            System.Collections.Generic.List<SimInfo> result = PassportModel.Instance.GetSimsWithCareer(occId, minLevel);
            // Filter out busy or ensorcelled or pregnant sims
            System.Collections.Generic.List<SimInfo> output = new System.Collections.Generic.List<SimInfo>();
            // If any Sim in the household is ensorcelled, the list comes back empty and no Sim can
            // be sent for the challenge.
            if (Responder.Instance.PassportModel.IsEnsorcelledSimInHousehold())
            {
                return output;
            }
            // Each check below is independent, and any one of them clears bAdd. A Sim is kept only
            // if it has neither the ImKindOfABigDeal nor the Ensorcelled buff, is not performing a
            // show, has no performing interactions, and is not pregnant.
            for (int i = 0; i < result.Count; i++)
            {
                // A SimInfo carries only a guid, so the live Sim is looked up to read its buffs,
                // performance career and description.
                Sim s = GameObject.GetObject(result[i].mGuid) as Sim;
                bool bAdd = true;
                if (s.BuffManager.HasElement(ActorSystems.BuffNames.ImKindOfABigDeal))
                {
                    bAdd = false;
                }
                if (s.OccupationAsPerformanceCareer.IsPerformingAShow)
                {
                    bAdd = false;
                }
                if (s.OccupationAsPerformanceCareer.HasPerformingInteractions)
                {
                    bAdd = false;
                }
                if (s.BuffManager.HasElement(ActorSystems.BuffNames.Ensorcelled))
                {
                    bAdd = false;
                }
                if (s.SimDescription.IsPregnant)
                {
                    bAdd = false;
                }
                if (bAdd)
                {
                    output.Add(result[i]);
                }
            }
            return output;
        }
        
        /// <summary>
        /// A chosen Sim takes priority over a chosen venue. If neither is set, the list is empty,
        /// and only the numeric challenge ids are returned.
        /// </summary>
        public System.Collections.Generic.List<uint> GetChallenges()
        {
            System.Collections.Generic.List<PassportChallenges.ChallengeEntry> result = new System.Collections.Generic.List<PassportChallenges.ChallengeEntry>();
            if (this.mChosenSim != null)
            {
                result.AddRange(PassportChallenges.Instance.GetChallengesForSim(this.mChosenSim));
            }
            else
            {
                if (this.mChosenVenue != JobId.Invalid)
                {
                    result.AddRange(PassportChallenges.Instance.GetChallengesForVenue(this.mChosenVenue));
                }
            }
            System.Collections.Generic.List<uint> output = new System.Collections.Generic.List<uint>();
            foreach (PassportChallenges.ChallengeEntry current in result)
            {
                output.Add((uint)current.challengeId);
            }
            return output;
        }
        
        /// <summary>
        /// Stores the given presets, builds the step list and runs the wizard. The outcome is
        /// reported through PassportWizardController.mExitState, never through a return value.
        /// </summary>
        public void InitializeNewFlow(PassportWizardFlow flowType, JobId selectedVenue, Sim selectedSim, uint ChallengeID, long friendId)
        {
            // With no friends there is nobody to invite, so the wizard never starts. A yes answer
            // sets the exit state to ViewFriends and a no answer sets it to Cancelled, and the
            // previous flow state is left untouched.
            if (!SocialFeatures.Friends.HasFriends())
            {
                // Ensure players have friends first
                var model = Sims3.UI.Responder.Instance.LocalizationModel;
                string caption = model.LocalizeString("Ui/Caption/Passport:NoFriendNotification");
                string postText = model.LocalizeString("Ui/Tooltip/NotificationManager:ViewFriends");
                string cancelText = model.LocalizeString("Ui/Caption/SocialFeatures:AcceptRejectCancelOption");
                bool yes = TwoButtonDialog.Show(caption, postText, cancelText);
                if (yes)
                {
                    PassportWizardController.mExitState = ExitState.ViewFriends;
                }
                else
                {
                    PassportWizardController.mExitState = ExitState.Cancelled;
                }
                return;
            }
            
            // The step list and index are reset before the new flow is built, so leftovers from an
            // earlier run do not carry over.
            this.mCurrentWizardFlow.Clear();
            this.mCurrentStep = 0;
            PassportWizardController.PassportWizardState[] steps;
            // The reply flow asks the same steps as a plain send. An unknown flow type gets no
            // steps, so CurrentState goes straight to Confirm.
            switch(flowType)
            {
                case PassportWizardFlow.HostWizard:
                    steps = PassportWizardModel.HostFlowSteps;
                    break;
                case PassportWizardFlow.SendWizard:
                case PassportWizardFlow.SendInviteReplyWizard: 
                    steps = PassportWizardModel.SendFlowSteps;
                    break;
                default:
                    steps = new PassportWizardController.PassportWizardState[0];
                    break;
            }
            
            mFlowType = flowType;
            
            PassportWizardController.PassportWizardState[] array = steps;
			for (int i = 0; i < array.Length; i++)
			{
				PassportWizardController.PassportWizardState step = array[i];
				// A step is added only when its value was not supplied. For example,
				// LaunchHostWizard(challengeId) supplies a venue and a challenge, so the flow
				// becomes just ChooseFriends.
				switch (step)
				{
				    case PassportWizardController.PassportWizardState.ChooseVenue:
				        if (selectedVenue != JobId.Invalid)
				        {
				            break;
				        }
				        this.mCurrentWizardFlow.Add(step);
				        break;
				    case PassportWizardController.PassportWizardState.ChooseSim:
				        if (selectedSim != null)
				        {
				            break;
				        }
				        this.mCurrentWizardFlow.Add(step);
				        break;
				    case PassportWizardController.PassportWizardState.ChooseChallenge:
				        if (ChallengeID != 0u)
				        {
				            break;
				        }
				        this.mCurrentWizardFlow.Add(step);
				        break;
				    case PassportWizardController.PassportWizardState.ChooseFriends:
				        if (friendId != 0)
				        {
				            break;
				        }
				        this.mCurrentWizardFlow.Add(step);
				        break;
				}
			}
			
			// Preset values are stored as if already answered; the image and breadcrumb methods
			// show them as chosen even though their steps are skipped.
			this.mChosenVenue = selectedVenue;
			this.mChosenSim = selectedSim;
			this.mChosenChallenge = ChallengeID;
			this.mChosenFriend = friendId;
			// The registration check comes after the state is set up. An unregistered account sees
			// a message and gets the Cancelled exit state before the controller is started.
			bool profileRegistered = SocialFeatures.Profile.HasRegisteredProduct( SocialFeatures.Accounts.GetID() );
			if(!profileRegistered)
			{
				SimpleMessageDialog.Show(string.Empty, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:NoRegisteredGames"));
                PassportWizardController.mExitState = ExitState.Cancelled;
				return;
			}
			// Control goes to the controller here for every flow type. mExitState is read right
			// after this call to decide whether to show the sending notification.
			PassportWizardController.StartHostWizard();
			// The notification appears only for the send and reply flows, and only when they end
			// in Done or DoneFadeOut.
			if((this.mFlowType == PassportWizardFlow.SendWizard || this.mFlowType == PassportWizardFlow.SendInviteReplyWizard) && (PassportWizardController.mExitState == ExitState.DoneFadeOut || PassportWizardController.mExitState == ExitState.Done))
			{
				string displayName;
				// A performance career with a non-empty stage name supplies the displayed name;
				// otherwise the Sim's own name is used.
				if(mChosenSim.OccupationAsPerformanceCareer != null && !string.IsNullOrEmpty(mChosenSim.OccupationAsPerformanceCareer.StageName))
				{
					displayName = mChosenSim.OccupationAsPerformanceCareer.StageName;
				}
				else
				{
					displayName = mChosenSim.Name;
				}
				
				// The Sim's gender is passed so the localized text can agree with it, and the
				// notification is tied to the Sim's object id.
				var tns = new StyledNotification.Format(Responder.Instance.LocalizationModel.LocalizeString(mChosenSim.IsFemale, "Ui/Caption/Passport:SendingSimTNS", new object[]{displayName}), mChosenSim.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
				tns.mTNSCategory = NotificationManager.TNSCategory.SocialPassport;
				StyledNotification.Show(tns);
			}
		}
        
        /// <summary>
        /// The meaning of index depends on the current step. On the venue step it is a position in
        /// VenueOptions, on the Sim step it is a position in GetEligibleSims, on the challenge step
        /// it is the challenge id itself, and on the friend step it is the friend id, with -1
        /// meaning all friends. If the wizard is already past the last step, nothing is stored and
        /// Confirm is returned.
        /// </summary>
        public PassportWizardController.PassportWizardState AcceptAndAdvance(long index)
        {
            if (this.mCurrentStep >= this.mCurrentWizardFlow.Count)
            {
                return PassportWizardController.PassportWizardState.Confirm;
            }
            switch (this.mCurrentWizardFlow[this.mCurrentStep])
            {
                case PassportWizardController.PassportWizardState.ChooseVenue:
                    this.mChosenVenue = PassportWizardModel.VenueOptions[(int)index];
                    break;
                case PassportWizardController.PassportWizardState.ChooseSim:
                    // The eligible list is rebuilt here. If a challenge was preset, it is filtered
                    // by that challenge, just as it was when shown to the user.
                    this.mChosenSim = GameObject.GetObject(this.GetEligibleSims()[(int)index].mGuid) as Sim;
                    break;
                case PassportWizardController.PassportWizardState.ChooseChallenge:
                    this.mChosenChallenge = (uint)index;
                    break;
                case PassportWizardController.PassportWizardState.ChooseFriends:
                    this.mChosenFriend = index;
                    break;
            }
            // Example: with the flow ChooseChallenge, ChooseFriends at step 1, the step becomes 2,
            // which equals the count, so Confirm is returned.
            this.mCurrentStep++;
            if (this.mCurrentWizardFlow.Count == this.mCurrentStep)
            {
                return PassportWizardController.PassportWizardState.Confirm;
            }
            return this.mCurrentWizardFlow[this.mCurrentStep];
        }
        
        /// <summary>
        /// Enumerates saves with WorldFileSearch and compares each yielded string whole. A trailing
        /// ".sims3" (6 characters) is stripped first, and both the strip check and the comparison
        /// ignore case; for example, "MyTown.sims3" matches "mytown".
        /// </summary>
        static bool SaveFileNameExists(string fileName)
        {
            System.Collections.IEnumerable saves = new WorldFileSearch(1u);
            foreach (string currFilePath in saves)
            {
                string currSaveName = currFilePath;
                
                if (currSaveName.ToLower().EndsWith(".sims3"))
			    {
				    currSaveName = currSaveName.Substring(0, currSaveName.Length - 6);
			    }
			
			    if (currSaveName.ToLower() == fileName.ToLower())
			    {
				    return true;
			    }
            }
            return false;
        }
        
        /// <summary>
        /// Turns the stored choices into the upload or invite that fits the flow type. The send and
        /// reply branches prepare the Sim the same way and differ only in the network call they
        /// make.
        /// </summary>
        public void SaveAndEnd()
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            switch (this.mFlowType)
            {
                case PassportWizardFlow.SendWizard:
                    // When the game has no save name yet, the user is asked for one until a name
                    // is kept. Naming an existing save asks whether to overwrite it: declining
                    // clears the text so the loop asks again, and accepting deletes the old save
                    // so the name can be reused.
                    string text = Responder.Instance.OptionsModel.SaveName;
                    while (string.IsNullOrEmpty(text))
                    {
                        text = StringInputDialog.Show(localizationModel.LocalizeString("Gameplay/Passport/Passport:ForceSaveTitle", new object[0]), localizationModel.LocalizeString("Gameplay/Passport/Passport:ForceSaveBody", new object[0]), localizationModel.LocalizeString("Gameplay/Passport/Passport:ForceSaveDefaultName", new object[0]), StringInputDialog.Validation.NoBlankNames);
                        if(PassportWizardModel.SaveFileNameExists(text))
                        {
                            string confirmString = localizationModel.LocalizeString("Ui/Caption/Options:SaveConfirm", new object[0]);
                            if (!Sims3.UI.AcceptCancelDialog.Show(confirmString, true))
					        {
						        text = null;
                            }
						    else
						    {
						        Sims3.SimIFace.GameUtils.DeleteSaveFile(text);
						    }
                        }
					}
                    // The chosen name is handed to Passport as the forced file name for the save
                    // that goes with sending the Sim.
                    Passport.SetForcedFilenameForSave_OnSendSimViaPassport(text);
                    // The Sim's description is stamped with the challenge, a free travel slot and
                    // the sender's account id before the upload reads them.
                    this.mChosenSim.SimDescription.mCurrentPassportChallengeID =(PassportChallenges.ChallengeIds)this.mChosenChallenge;
                    this.mChosenSim.SimDescription.mStoredSlot = SocialFeatures.Passport.GetAvailableTravelSlot();
                    long num = System.Convert.ToInt64(this.mChosenSim.Occupation.Guid);
                    int level = this.mChosenSim.Occupation.Level;
                    this.mChosenSim.SimDescription.mSenderNucleusID = (ulong)SocialFeatures.Accounts.GetID();
                    // The stage name is sent when it is non-empty; otherwise the Sim's name is
                    // sent.
                    string occupationName = this.mChosenSim.SimDescription.CareerManager.Occupation.StageName;
                    if (occupationName == string.Empty)
                    {
                        occupationName = this.mChosenSim.Name;
                    }
                    // The upload Sim is cleared before the attempt and set again only after the
                    // invite call succeeds.
                    Passport.SetUploadSim(null);
                    // The Sim's queued interactions are cancelled and it is flagged as traveling
                    // for Passport before the upload is attempted.
                    this.mChosenSim.InteractionQueue.CancelAllInteractions();
                    this.mChosenSim.SimDescription.IsTravelingForPassport = true;
                    // The friend id may be -1 here, meaning all friends. The career guid, level
                    // and challenge venue are passed both as numbers and as strings, and the Sim
                    // description is passed twice.
                    var bReturn = DownloadContent.CreateHostMySimInvite(this.mChosenFriend, (int)this.mChosenChallenge, (uint)this.mChosenSim.SimDescription.mStoredSlot, (long)this.mChosenSim.SimDescription.PassportGUID, num, level, occupationName, System.Convert.ToString(this.mChosenSim.Occupation.mCareerGuid), this.mChosenSim.Occupation.Level.ToString(), System.Convert.ToString(PassportChallenges.Instance.GetVenueForChallenge(this.mChosenChallenge)), this.mChosenSim.SimDescription, this.mChosenSim.SimDescription);
                    // On failure the game speed is unlocked and an upload-failed dialog is shown;
                    // the method returns without storing the Sim for upload.
                    if (!bReturn)
                    {
                        Responder.Instance.ClockSpeedModel.UnlockGameSpeed();
                        SimpleMessageDialog.Show(localizationModel.LocalizeString("UI/Caption/Passport:PassportUploadFailedTitle"), localizationModel.LocalizeString("UI/Caption/Passport:PassportUploadFailedBody"));
                        return;
                    }
                    PassportWizardModel.ms_SimToSend = this.mChosenSim;
                    Passport.SetUploadSim(PassportWizardModel.ms_SimToSend);
                    // On success the game speed is unlocked and relocked at Pause, the screen
                    // overlay is shown, and a progress dialog covers the upload.
                    GameSpeed currentGameSpeed = Responder.Instance.ClockSpeedModel.CurrentGameSpeed;
                    Responder.Instance.ClockSpeedModel.UnlockGameSpeed();
                    Responder.Instance.ClockSpeedModel.LockGameSpeed(GameSpeed.Pause);
                    Sims3.UI.GameEntry.ScreenCaptureOverlay.Display(true);
                    ProgressDialog.Show(localizationModel.LocalizeString("Ui/Caption/SocialFeatures:UploadingSim"), false);
                    break;
                    
                    // Same preparation as the send branch, but the upload answers the stored
                    // friend request through AcceptSendMeYourSimInvite instead of creating a new
                    // invite.
                    case  PassportWizardFlow.SendInviteReplyWizard :
                    
                                          string theText = Responder.Instance.OptionsModel.SaveName;
                    while (string.IsNullOrEmpty(theText))
                    {
                        theText = StringInputDialog.Show(localizationModel.LocalizeString("Gameplay/Passport/Passport:ForceSaveTitle", new object[0]), localizationModel.LocalizeString("Gameplay/Passport/Passport:ForceSaveBody", new object[0]), localizationModel.LocalizeString("Gameplay/Passport/Passport:ForceSaveDefaultName", new object[0]), StringInputDialog.Validation.NoBlankNames);
                        if(PassportWizardModel.SaveFileNameExists(theText))
                        {
                            string confirmString = localizationModel.LocalizeString("Ui/Caption/Options:SaveConfirm", new object[0]);
                            if (!Sims3.UI.AcceptCancelDialog.Show(confirmString, true))
					        {
						        theText = null;
                            }
						    else
						    {
						        Sims3.SimIFace.GameUtils.DeleteSaveFile(theText);
						    }
                        }
					}
					
					
                    Passport.SetForcedFilenameForSave_OnSendSimViaPassport(theText);
                
                
                    this.mChosenSim.SimDescription.mCurrentPassportChallengeID =(PassportChallenges.ChallengeIds)this.mChosenChallenge;
                    this.mChosenSim.SimDescription.mStoredSlot = SocialFeatures.Passport.GetAvailableTravelSlot();
                    long theNum = System.Convert.ToInt64(this.mChosenSim.Occupation.Guid);
                    int theLevel = this.mChosenSim.Occupation.Level;
                    this.mChosenSim.SimDescription.mSenderNucleusID = (ulong)SocialFeatures.Accounts.GetID();
                    string theOccupationName = this.mChosenSim.SimDescription.CareerManager.Occupation.StageName;
                    if (theOccupationName == string.Empty)
                    {
                        theOccupationName = this.mChosenSim.Name;
                    }
                    Passport.SetUploadSim(null);
                    this.mChosenSim.InteractionQueue.CancelAllInteractions();
                    this.mChosenSim.SimDescription.IsTravelingForPassport = true;
                    
                    // The stored post id passes through Convert.ToUInt32, which throws
                    // OverflowException for a negative value such as the -1 default. This branch
                    // therefore relies on the reply launch having stored the id first.
                    bool theReturn = DownloadContent.AcceptSendMeYourSimInvite(System.Convert.ToUInt32(mPostIDForAcceptSendSimRequest), (int)this.mChosenChallenge, (uint)this.mChosenSim.SimDescription.mStoredSlot, (long)this.mChosenSim.SimDescription.PassportGUID, theNum, theLevel, theOccupationName, this.mChosenSim.SimDescription, this.mChosenSim.SimDescription);
                    if (!theReturn)
                    {
                        Responder.Instance.ClockSpeedModel.UnlockGameSpeed();
                        SimpleMessageDialog.Show(localizationModel.LocalizeString("UI/Caption/Passport:PassportUploadFailedTitle"), localizationModel.LocalizeString("UI/Caption/Passport:PassportUploadFailedBody"));
                        return;
                    }
                    PassportWizardModel.ms_SimToSend = this.mChosenSim;
                    Passport.SetUploadSim(PassportWizardModel.ms_SimToSend);
                    // The request id is cleared only after a successful reply. After a failure it
                    // stays stored, so the same request can be answered again.
                    mPostIDForAcceptSendSimRequest = -1;
                    GameSpeed currentGameSpeed1 = Responder.Instance.ClockSpeedModel.CurrentGameSpeed;
                    Responder.Instance.ClockSpeedModel.UnlockGameSpeed();
                    Responder.Instance.ClockSpeedModel.LockGameSpeed(GameSpeed.Pause);
                    Sims3.UI.GameEntry.ScreenCaptureOverlay.Display(true);
                    ProgressDialog.Show(localizationModel.LocalizeString("Ui/Caption/SocialFeatures:UploadingSim"), false);
                    
                    break;
                    
                    // Hosting sends an invite asking the friend for a Sim; nothing is uploaded
                    // from this game.
                    case PassportWizardFlow.HostWizard:
                    CROSSROADSRETURNVALUE crossroads_status = SocialFeatures.Passport.GetPassportStatus(PASSPORTSLOT.PASSPORTTOWNSLOT);
                    // The check relies on the enum order: any status from
                    // ERRORSLOTPENDINGOPERATION through ERRORSLOTFEATURECONFLICT counts as the
                    // slot being in use, and answering No returns without sending.
                    if((crossroads_status >= CROSSROADSRETURNVALUE.ERRORSLOTPENDINGOPERATION && crossroads_status <= CROSSROADSRETURNVALUE.ERRORSLOTFEATURECONFLICT))
                    {
                        if(!TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:SendMeASimInviteSlotFilledBody"), Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:Yes"), Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:No")))
                        {
                            return;
                        }
                    }
                    // Career, level and venue for the challenge are sent as strings. The call's
                    // result is not checked, and no progress dialog or pause is shown for this
                    // flow.
                    SocialFeatures.Passport.CreateSendMeYourSimInvite(this.mChosenFriend, (int)this.mChosenChallenge, System.Convert.ToString(PassportChallenges.Instance.GetCareerRequiredForChallenge(this.mChosenChallenge)), System.Convert.ToString(PassportChallenges.Instance.GetCareerLevelRequiredForChallenge(this.mChosenChallenge)), System.Convert.ToString(PassportChallenges.Instance.GetVenueForChallenge(this.mChosenChallenge)));
                    break;
            }
        }
        
        /// <summary>
        /// Thin pass-through to Localization, taking a string table path.
        /// </summary>
        public string GetLocalizedString(string path)
        {
            return Localization.LocalizeString(path);
        }
        
        public void ShowConnectionError()
        {
            SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle"), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg"));
        }
        /// <summary>
        /// Every Launch overload checks the internet connection first and shows the connection
        /// error instead of starting when it is offline.
        /// </summary>
        public void LaunchHostWizard()
        {
            if (!OnlineFeatures.IsConnectedToInternet())
            {
                this.ShowConnectionError();
                return;
            }
            this.InitializeNewFlow(PassportWizardFlow.HostWizard, JobId.Invalid, null, 0u, 0L);
        }
        /// <summary>
        /// The venue is derived from the challenge, so both the venue and challenge steps are
        /// skipped and only the friend step remains.
        /// </summary>
        public void LaunchHostWizard(uint challengeId)
        {
            if (!OnlineFeatures.IsConnectedToInternet())
            {
                this.ShowConnectionError();
                return;
            }
            this.InitializeNewFlow(PassportWizardFlow.HostWizard, PassportChallenges.Instance.GetVenueForChallenge(challengeId), null, challengeId, 0L);
        }
        /// <summary>
        /// Venue, challenge and friend are all preset, so the flow is empty and CurrentState is
        /// Confirm from the start.
        /// </summary>
        public void LaunchHostWizard(uint challengeId, long friendId)
        {
            if (!OnlineFeatures.IsConnectedToInternet())
            {
                this.ShowConnectionError();
                return;
            }
            this.InitializeNewFlow(PassportWizardFlow.HostWizard, PassportChallenges.Instance.GetVenueForChallenge(challengeId), null, challengeId, friendId);
        }
        public void LaunchSendWizard()
        {
            if (!OnlineFeatures.IsConnectedToInternet())
            {
                this.ShowConnectionError();
                return;
            }
            this.InitializeNewFlow(PassportWizardFlow.SendWizard, JobId.Invalid, null, 0U, 0L);
        }
        /// <summary>
        /// If the guid does not resolve to a Sim, the lookup gives null and the Sim step stays in
        /// the flow.
        /// </summary>
        public void LaunchSendWizard(ObjectGuid simGuid)
        {
            if (!OnlineFeatures.IsConnectedToInternet())
            {
                this.ShowConnectionError();
                return;
            }
            Sim targetSim = GameObject.GetObject(simGuid) as Sim;
            this.InitializeNewFlow(PassportWizardFlow.SendWizard, JobId.Invalid, targetSim, 0U, 0L);
        }
        public void LaunchSendWizard(uint challengeID)
        {
            if (!OnlineFeatures.IsConnectedToInternet())
            {
                this.ShowConnectionError();
                return;
            }
            this.InitializeNewFlow(PassportWizardFlow.SendWizard, JobId.Invalid, null, challengeID, 0L);
        }
        /// <summary>
        /// The post id is stored before InitializeNewFlow, which does not touch it, so SaveAndEnd
        /// can answer the right request later.
        /// </summary>
        public void LaunchSendWizard(uint challengeId, long friendId, long postID)
        {
            if (!OnlineFeatures.IsConnectedToInternet())
            {
                this.ShowConnectionError();
                return;
            }
            this.mPostIDForAcceptSendSimRequest = postID;
            this.InitializeNewFlow(PassportWizardFlow.SendInviteReplyWizard, JobId.Invalid, null, challengeId, friendId);
        }
        
        /// <summary>
        /// Clears the remembered Sim; when nothing is stored, the call returns without changes.
        /// </summary>
        static void SendASimOneShot()
        {
            if (ms_SimToSend == null)
            {
                return;
            }
            ms_SimToSend = null;
        }
        
        /// <summary>
        /// When false, RequestFriends skips the network request and calls the callback with null at
        /// once.
        /// </summary>
        private bool mDoRequests = true;
        
        private FunctionWithParam mCallback;
        
        /// <summary>
        /// The callback is remembered in mCallback, but the network request is given f directly.
        /// </summary>
        public void RequestFriends(FunctionWithParam f)
        {
            this.mCallback = f;
            if (this.mDoRequests)
            {
                // This requests 15 approved friends starting at the current page offset, sorted by
                // user name in ascending order, and the callback receives the result.
                Responder.Instance.ConnectedDialogModel.RequestFriendsList(SocialFeatures.Accounts.GetID(), (uint)this.mCurrentFriendIndex, 15U, CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_APPROVED, CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSEARCH_SORT_BYUSERNAMEASC, false, f);
                return;
            }
            if (mCallback != null)
            {
                mCallback(null);
            }
        }
        
        public void EndFlow()
        {
        }
        /// <summary>
        /// Moves one page forward unless already on the last page. For example, 40 friends make 3
        /// pages, and from page 2 this returns false. The caller must call RequestFriends again to
        /// fetch the new page.
        /// </summary>
        public bool FriendPageForwardOne()
        {
            if(this.mCurrentPage >= this.mNumPages - 1)
            {
                return false;
            }
            this.mCurrentPage++;
            this.mCurrentFriendIndex += NUM_FRIENDS_PER_PAGE;
            return true;
        }
        /// <summary>
        /// Stops at page 0. Otherwise it moves the offset back by 15 together with the page number.
        /// </summary>
        public bool FriendPageBackOne()
        {
            if(this.mCurrentPage <= 0)
            {
                return false;
            }
            this.mCurrentPage--;
            this.mCurrentFriendIndex -= NUM_FRIENDS_PER_PAGE;
            return true;
        }
        public uint GetCurrentFriendPage()
        {
            return this.mCurrentPage;
        }
        public uint GetNumFriendPages()
        {
            return this.mNumPages;
        }
        /// <summary>
        /// Counts approved friends and rounds the page count up. For example, 31 friends give 31 /
        /// 15 = 2 with remainder 1, so 3 pages; 30 friends give exactly 2 pages.
        /// </summary>
        public uint GetNumberOfFriends()
        {
            uint num = SocialFeatures.Friends.GetNumberOfFriends(SocialFeatures.Accounts.GetID(), CRFRIENDSTATUS.CRFRIENDSTATUS_APPROVED);
            this.mNumPages = num / NUM_FRIENDS_PER_PAGE;
            if(num % NUM_FRIENDS_PER_PAGE > 0)
            {
                this.mNumPages++;
            }
            return num;
        }
        /// <summary>
        /// Forwards to PassportChallenges, keyed by challenge id.
        /// </summary>
        public string GetChallengeWizardTooltip( uint challengeID )
        {
            return PassportChallenges.Instance.GetChallengeWizardTooltip(challengeID);
        }
        
        /// <summary>
        /// Builds one image per step in the full, unfiltered step list for the flow type, in the
        /// same order, so preset steps also get a slot. Unset values show the NothingSelected
        /// image.
        /// </summary>
        public System.Collections.Generic.List<UIImage> GetImageNameForSteps()
        {
            System.Collections.Generic.List<UIImage> list = new System.Collections.Generic.List<UIImage>();
            PassportWizardController.PassportWizardState[] steps;
            switch (this.mFlowType)
            {
            case PassportWizardFlow.HostWizard:
                steps = PassportWizardModel.HostFlowSteps;
                break;
            case PassportWizardFlow.SendWizard:
            case PassportWizardFlow.SendInviteReplyWizard:
                steps = PassportWizardModel.SendFlowSteps;
                break;
            default:
                steps = new PassportWizardController.PassportWizardState[0];
                break;
            }
            PassportWizardController.PassportWizardState[] array = steps;
            for (int i = 0; i < array.Length; i++)
            {
                PassportWizardController.PassportWizardState step = array[i];
                switch (step)
                {
                    case PassportWizardController.PassportWizardState.ChooseSim:
                        if (this.mChosenSim == null)
                        {
                            list.Add(UIManager.LoadUIImage(ResourceKey.CreatePNGKey("NothingSelected", 0U)));
                        }
                        else
                        {
                            // A chosen Sim is shown as a small thumbnail of its game object.
                            ThumbnailKey thumbnailForGameObject = Sims3.UI.Responder.Instance.HudModel.GetThumbnailForGameObject(this.mChosenSim.ObjectId, ThumbnailSize.Small, 1);
                            list.Add(UIManager.GetThumbnailImage(thumbnailForGameObject));
                        }
                        break;
                    case PassportWizardController.PassportWizardState.ChooseVenue:
                        if (this.mChosenVenue == JobId.Invalid)
                        {
                            list.Add(UIManager.LoadUIImage(ResourceKey.CreatePNGKey("NothingSelected", 0U)));
                        }
                        else
                        {
                            // Each known venue maps to a PNG key of "Venue_" plus a suffix. Any
                            // other venue falls back to a generic image key.
                            string val = "Venue_";
                            switch (this.mChosenVenue)
                            {
                            case JobId.GigBigShow:
                                val += "BigShow";
                                break;
                            case JobId.GigBistro:
                                val += "Bistro";
                                break;
                            case JobId.GigHangout:
                                val += "Hangout";
                                break;
                            case JobId.GigPark:
                                val += "Park";
                                break;
                            case JobId.GigPrivate:
                                val += "Private";
                                break;
                            default:
                                val = "glb_i_ok_r2";
                                break;
                            }
                            list.Add(UIManager.LoadUIImage(ResourceKey.CreatePNGKey(val, 0U)));
                        }
                        break;
                    case PassportWizardController.PassportWizardState.ChooseChallenge:
                        if (this.mChosenChallenge == 0u)
                        {
                            list.Add(UIManager.LoadUIImage(ResourceKey.CreatePNGKey("NothingSelected", 0U)));
                        }
                        else
                        {
                            // The challenge image key comes from PassportModel, looked up by
                            // challenge id.
                            list.Add(UIManager.LoadUIImage(Sims3.UI.Responder.Instance.PassportModel.GetChallengeImage(this.mChosenChallenge)));
                        }
                        break;
                    case PassportWizardController.PassportWizardState.ChooseFriends:
                        if (this.mChosenFriend == 0L)
                        {
                            list.Add(UIManager.LoadUIImage(ResourceKey.CreatePNGKey("NothingSelected", 0U)));
                        }
                        else
                        {
                            UIImage image;
                            // -1 stands for all friends, which has its own image instead of a
                            // profile picture.
                            if (this.mChosenFriend == -1L)
                            {
                                image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("AllFriendsSelected", 0U));
                            }
                            else
                            {
                                ResourceKey profileImage = SocialFeatures.Profile.GetProfileImage( this.mChosenFriend );
                                // Only the instance id of the profile image key is kept. It is
                                // paired with a fixed type and group 0 to form a medium thumbnail
                                // key.
                                ResourceKey profilekey = new ResourceKey(profileImage.InstanceId, 3692018064U, 0U);
                                ThumbnailKey thumbnailkey = new ThumbnailKey(profilekey, ThumbnailSize.Medium);
                                image = UIManager.GetThumbnailImage(thumbnailkey);
                            }
                            list.Add(image);
                        }
                        break;
                }
            }
            return list;
        }
        
        /// <summary>
        /// Backing up is allowed from any step after the first, including from Confirm.
        /// </summary>
        public bool IsBackUpEnabled()
        {
            return this.mCurrentStep > 0;
        }
        
        /// <summary>
        /// Steps back one and clears the value stored at the step it lands on, so that step must be
        /// answered again. At step 0 the index stays at 0, but the first step's value is still
        /// cleared. For example, at Confirm with the flow ChooseChallenge, ChooseFriends, the step
        /// moves from 2 to 1 and the friend is cleared.
        /// </summary>
        public PassportWizardController.PassportWizardState BackUpStep()
        {
            this.mCurrentStep--;
            if (this.mCurrentStep < 0)
            {
                this.mCurrentStep = 0;
            }
            switch (this.mCurrentWizardFlow[this.mCurrentStep])
            {
                case PassportWizardController.PassportWizardState.ChooseVenue:
                    this.mChosenVenue = JobId.Invalid;
                    break;
                case PassportWizardController.PassportWizardState.ChooseSim:
                    this.mChosenSim = null;
                    break;
                case PassportWizardController.PassportWizardState.ChooseChallenge:
                    this.mChosenChallenge = 0u;
                    break;
                case PassportWizardController.PassportWizardState.ChooseFriends:
                    this.mChosenFriend = 0L;
                    break;
            }
            return this.mCurrentWizardFlow[this.mCurrentStep];
        }
        /// <summary>
        /// Only the host flow gets the invite wording; the send, reply and unknown flow types all
        /// get the send-Sim wording.
        /// </summary>
        public string GetVerifyString()
        {
            if (this.mFlowType == PassportWizardFlow.HostWizard)
            {
                return Localization.LocalizeString("Ui/Caption/Passport:VerifySendHostInvite");
            }
            return Localization.LocalizeString("UI/Caption/Passport:VerifySendSim");
        }
        
        /// <summary>
        /// Step numbers are 1-based positions in the full step lists: 1 is the venue or the Sim, 2
        /// is the challenge, 3 is the friend, and any other number gives an empty string. In the
        /// send flows, step 1 always shows the generic Sim caption, even after a Sim is chosen.
        /// </summary>
        public string GetBreadcrumbText(uint step)
        {
            uint num = step;
            switch (num)
            {
                case 1u:
                    if (this.mFlowType == PassportWizardFlow.HostWizard)
                    {
                        if (this.mChosenVenue == JobId.Invalid)
                        {
                            return Localization.LocalizeString("Ui/Caption/Passport/Wizard:VenueCaption");
                        }
                        switch (this.mChosenVenue)
                        {
                            case JobId.GigBigShow:
                                return Localization.LocalizeString("Ui/Caption/Passport/Wizard:BigShow");
                            case JobId.GigPark:
                                return Localization.LocalizeString("Ui/Caption/Passport/Wizard:Park");
                            case JobId.GigHangout:
                                return Localization.LocalizeString("Ui/Caption/Passport/Wizard:Hangout");
                            case JobId.GigPrivate:
                                return Localization.LocalizeString("Ui/Caption/Passport/Wizard:Private");
                            case JobId.GigBistro:
                                return Localization.LocalizeString("Ui/Caption/Passport/Wizard:Bistro");
                            default:
                                // A venue outside the five known ones falls back to the Park
                                // caption.
                                return Localization.LocalizeString("Ui/Caption/Passport/Wizard:Park");
                        }
                    }
                    return Localization.LocalizeString("Ui/Caption/Passport/Wizard:SimCaption");
                case 2u:
                    if (this.mChosenChallenge == 0u)
                    {
                        return Localization.LocalizeString("Ui/Caption/Passport/Wizard:ChallengeCaption");
                    }
                    return this.GetCrumbStringForChallenge(this.mChosenChallenge);
                case 3u:
                    if (this.mChosenFriend == 0L)
                    {
                        return Localization.LocalizeString("Ui/Caption/Passport/Wizard:FriendCaption");
                    }
                    if (this.mChosenFriend == -1L)
                    {
                        return Localization.LocalizeString("Ui/Caption/Passport:SortStringAllFriends");
                    }
                    // A single friend is shown by profile name; the all-friends and no-friend
                    // cases are handled above.
                    return SocialFeatures.Profile.GetProfileName( this.mChosenFriend );
            }
            return string.Empty;
        }
        /// <summary>
        /// In the host flow, the crumb shows the career the challenge requires, since the venue
        /// already fills crumb 1. In the send flows, it shows the challenge's venue name.
        /// </summary>
        public string GetCrumbStringForChallenge(uint challengeId)
        {
            if (this.mFlowType == PassportWizardFlow.HostWizard)
            {
                return Occupation.GetLocalizedCareerName(PassportChallenges.Instance.GetCareerRequiredForChallenge(challengeId), null);
            }
            return PassportChallenges.Instance.GetVenueString(PassportChallenges.Instance.GetVenueForChallenge(challengeId));
        }
    }
}
