/*
 * Answers the passport screens' questions about the active household and carries out their
 * actions, using the SocialFeatures.Passport slot and post API and PassportChallenges. Household
 * sims are filtered by age, occupation, buffs and travel flags to decide who may be sent, and
 * remote slots become placeholder SimInfo entries for sims that are away. Tooltips and image keys
 * are built from career static data, challenge venues and post types. Confirmation dialogs lead to
 * saving the game and loading a hosted sim. Delegate fields hold a UI callback between a request
 * and its asynchronous result; each result handler invokes the delegate once and then clears it.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Passport
{
    /// <summary>
    /// One shared instance is reached through Instance, but the constructor is public, so other
    /// instances can be created and they will not share callback state with it.
    /// </summary>
    public class PassportModel : IPassportModel
    {
        /// <summary>
        /// Created lazily by Instance on first access; the check and the assignment are not locked.
        /// </summary>
        private static PassportModel sSingleton;

        /// <summary>
        /// The three careers that can take part in the passport. GetAllPassportEligibleSims tests
        /// every sim against each entry; a sim has one occupation Guid, so at most one entry can
        /// match and no sim is added twice.
        /// </summary>
        OccupationNames[] passportCareers = { OccupationNames.MagicianCareer, 
												OccupationNames.SingerCareer, 
												OccupationNames.PerformanceArtistCareer };

        /// <summary>
        /// Starts as an empty array, so GetRecentChallengeItem needs an index below its current
        /// length or the array access throws IndexOutOfRangeException.
        /// </summary>
        private ChallengeItem[] mRecentChallenges;

        // Private members so we can unregister callbacks when modal closed
        private Function mUpdateCallback;
        /// <summary>
        /// Set by RequestPassportHWA and used once by GetWallCallback; UnregisterCallback also
        /// clears it.
        /// </summary>
        private FunctionWithParam mHWACallback;
        /// <summary>
        /// Set by RequestBlockUnblock and cleared only after GetBlockUnblockCallback has run.
        /// </summary>
        private FunctionWithParam mBlockUnblockCallback;

        #region Properties
        public static PassportModel Instance
        {
            get
            {
                if (sSingleton == null)
                {
                    sSingleton = new PassportModel();
                }
                return sSingleton;
            }
        }
        #endregion

        #region Ctor
        public PassportModel()
        {
            mRecentChallenges = new ChallengeItem[0];
        }
        #endregion

        #region Initialize Window
        /// <summary>
        /// Scans every sim without stopping early and returns true if any of them has the
        /// Ensorcelled buff; an empty household gives false.
        /// </summary>
        public bool IsEnsorcelledSimInHousehold()
        {
            List<Sim> allSims = Household.ActiveHousehold.Sims;
            bool hasEnsorcelledSim = false;

            foreach (Sim sim in allSims)
            {
                if (sim.BuffManager.HasElement(BuffNames.Ensorcelled))
                {
                    hasEnsorcelledSim = true;
                }
            }

            return hasEnsorcelledSim;
        }

        /// <summary>
        /// Returns true only when one sim can be sent and at least one other grown sim stays home.
        /// Only young adults, adults and elders who are not dying and not already traveling or away
        /// are counted. The first of them with an occupation, no ImKindOfABigDeal buff and not
        /// already a passport sim becomes the sendable sim. Every other counted sim, including a
        /// second sendable one, is a leftover. Example: two employed adults give sendable plus
        /// leftover, so true. A lone employed adult gives false. An unemployed adult plus an
        /// employed elder gives true.
        /// </summary>
        public bool CanHouseholdSendASim()
        {
            List<Sim> allSims = Household.ActiveHousehold.Sims;
            bool householdHasASendableSim = false;
            bool householdHasLeftOvers = false;

            foreach (Sim sim in allSims)
            {
                if (sim.SimDescription.Age == CASAgeGenderFlags.YoungAdult ||
					sim.SimDescription.Age == CASAgeGenderFlags.Adult ||
					sim.SimDescription.Age == CASAgeGenderFlags.Elder)
                {
                    if (!sim.IsDying() && !(sim.SimDescription.IsTravelingForPassport || sim.SimDescription.IsAwayForPassport))
                    {
                        // The !householdHasASendableSim term sends a second qualifying sim into
                        // the leftover branch, so more than one qualifying sim still yields one
                        // sendable sim and leftovers.
                        if (sim.Occupation != null && !sim.BuffManager.HasElement(BuffNames.ImKindOfABigDeal)
                            && !Passport.IsPassportSim(sim) && !householdHasASendableSim)
                        {
                            householdHasASendableSim = true;
                        }
                        else
                        {
                            householdHasLeftOvers = true;
                        }
                    }
                }
            }

            // Requiring a leftover means the household is never left with no grown sim at home.
            if (householdHasLeftOvers)
            {
                return householdHasASendableSim;
            }

            return false;
        }

        /// <summary>
        /// Matches against SimDescriptions, so uninstantiated household members count too. The sim
        /// must match the id and also be flagged as away for the passport.
        /// </summary>
        public bool IsSimRecallableFromPassport(SimInfo info)
        {
            List<SimDescription> householdSims = Household.ActiveHousehold.SimDescriptions;

            foreach (SimDescription sim in householdSims)
            {
                if (info.UninstantiatedSimDescriptionId == sim.SimDescriptionId && sim.IsAwayForPassport)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks only at instantiated sims (Household.Sims), not at every SimDescription.
        /// </summary>
        public bool HouseholdHasTravelingSims()
        {
            List<Sim> allSims = Household.ActiveHousehold.Sims;

            foreach (Sim sim in allSims)
            {
                if (sim.SimDescription.IsTravelingForPassport)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An ensorcelled sim anywhere in the household empties the whole result. Otherwise a sim
        /// qualifies when its occupation is one of passportCareers at level 2 or higher and is also
        /// a performance career. It must also have no big-deal or Ensorcelled buff, not be a
        /// passport sim, not be away or traveling, not be performing a show, and not be pregnant,
        /// an imaginary friend or a ghost.
        /// </summary>
        public List<SimInfo> GetAllPassportEligibleSims()
        {
            List<Sim> allSims = Household.ActiveHousehold.Sims;
            List<SimInfo> eligibleSims = new List<SimInfo>();

            if (IsEnsorcelledSimInHousehold())
            {
                return eligibleSims;
            }
			
            // loop through careers
            foreach (Sim sim in allSims)
            {
				foreach (OccupationNames careerEnum in passportCareers)
				{
					if (sim.Occupation != null && sim.OccupationAsPerformanceCareer != null
						&& sim.Occupation.Guid == careerEnum 
						&& sim.Occupation.Level >= 2
	                    && !sim.BuffManager.HasElement(BuffNames.ImKindOfABigDeal)
	                    && !Passport.IsPassportSim(sim)
	                    && !sim.SimDescription.IsAwayForPassport && !sim.SimDescription.IsTravelingForPassport
	                    && !sim.OccupationAsPerformanceCareer.IsPerformingAShow && !sim.BuffManager.HasElement(BuffNames.Ensorcelled)
						&& !sim.SimDescription.IsPregnant && !sim.SimDescription.IsImaginaryFriend && !sim.SimDescription.IsGhost)
					{
                        //SimInfo can't use Sim constructor. Build a SimInfo from our ObjectGuid
                        SimInfo objInfo = (Responder.Instance.HudModel as HudModel).GetSimInfo(sim.ObjectId);
	                    eligibleSims.Add(objInfo);
					}
				}
            }

            return eligibleSims;
        }

        /// <summary>
        /// Uses a minimum level of 0, so only the career match filters the sims.
        /// </summary>
        public List<SimInfo> GetSimsWithCareer(ulong career)
        {
            return GetSimsWithCareer(career, 0);
        }

        public List<SimInfo> GetSimsWithCareer(ulong career, int minLevel)
        {
            List<Sim> allSims = Household.ActiveHousehold.Sims;
            List<SimInfo> eligibleSims = new List<SimInfo>();

            // loop through sims
            foreach (Sim sim in allSims)
            {
                // The career argument is compared with the occupation Guid cast to ulong, so
                // callers pass the numeric OccupationNames value.
                if (sim.Occupation != null && (ulong)sim.Occupation.Guid == career && sim.Occupation.Level >= minLevel)
                {
                    //SimInfo can't use Sim constructor. Build a SimInfo from our ObjectGuid
                    SimInfo objInfo = (Responder.Instance.HudModel as HudModel).GetSimInfo(sim.ObjectId);
                    eligibleSims.Add(objInfo);
                }
            }

            return eligibleSims;
        }

        /// <summary>
        /// Links a slot to a household member through the passport GUID. Returns true only if a
        /// description with that GUID is also flagged as traveling; a match that is not traveling
        /// keeps the search going.
        /// </summary>
        private bool IsSimTraveling(PASSPORTSLOT slot)
        {
            List<SimDescription> allSims = Household.ActiveHousehold.SimDescriptions;

            long myPassportGuid = SocialFeatures.Passport.GetPassportGuid(slot);
            for (int i = 0; i < allSims.Count; i++)
            {
                if ((long)allSims[i].PassportGUID == myPassportGuid)
                {
                    if (allSims[i].IsTravelingForPassport)
                    {
                        return true;
                    }
                }
            }

            return false;

        }

        public bool GetIsHostingSim()
        {
            return Passport.GetIsHostingASim();
        }

        /// <summary>
        /// Builds one placeholder SimInfo per remote slot whose status counts as away. The HUD can
        /// then show sims that have no local description alongside real household members.
        /// </summary>
        public List<SimInfo> GetAwaySims()
        {
            List<SimInfo> awaySimInfoList = new List<SimInfo>();

            // Walks the slot enum from PASSPORTSLOT_3 up to, but not including, PASSPORTSLOT_SEND,
            // so it depends on the enum's declared order.
            for (PASSPORTSLOT i = PASSPORTSLOT.PASSPORTSLOT_3; i < PASSPORTSLOT.PASSPORTSLOT_SEND; ++i)
            {
                CROSSROADSRETURNVALUE curStatus = SocialFeatures.Passport.GetPassportStatus(i);
                // Each status from invitation through performance to sending home counts as the
                // sim being away; any other status skips the slot.
                if (curStatus == CROSSROADSRETURNVALUE.PASSPORT_STATUS_INVITED ||
                    curStatus == CROSSROADSRETURNVALUE.PASSPORT_STATUS_INVITATIONACCEPTED ||
                    curStatus == CROSSROADSRETURNVALUE.PASSPORT_STATUS_TRAVELINGTOVENUE ||
                    curStatus == CROSSROADSRETURNVALUE.PASSPORT_STATUS_ATVENUE ||
                    curStatus == CROSSROADSRETURNVALUE.PASSPORT_STATUS_PERFORMING ||
                    curStatus == CROSSROADSRETURNVALUE.PASSPORT_STATUS_PERFORMANCECOMPLETED ||
                    curStatus == CROSSROADSRETURNVALUE.PASSPORT_STATUS_SENDINGCOMPLETED ||
                    curStatus == CROSSROADSRETURNVALUE.PASSPORT_STATUS_SENDINGHOMECOMPLETED ||
                    curStatus == CROSSROADSRETURNVALUE.PASSPORT_STATUS_SENT)
                {
                    // Slots whose sim in this household is currently traveling are left out of the
                    // list.
                    if (!IsSimTraveling(i))
                    {
                        SimInfo awaySim = new SimInfo();
                        awaySim.ReasonForNotBeingInstantiated = BuildAwaySimTooltip(i);
                        awaySim.mName = SocialFeatures.Passport.GetPassportSimName(i);
                        // This field holds the slot number, not a SimDescriptionId, so readers of
                        // these placeholders must treat it as a slot.
                        awaySim.UninstantiatedSimDescriptionId = (uint)i;
                        awaySim.UninstantiatedButInHousehold = false; // not in my household, so I can't instantiate them
                        // There is no local data for a remote sim, so age, gender and zodiac are
                        // fixed placeholder values.
                        awaySim.mAge = CASAgeGenderFlags.YoungAdult;
                        awaySim.mIsFemale = false;
                        awaySim.mZodiac = Zodiac.AutoZodiac;
                        // All three mood colours use the same opaque gray (139, 137, 137) so the
                        // entry reads as inactive.
                        awaySim.mMoodBackColor = new Sims3.SimIFace.Color(139, 137, 137, 255);  // Gray
                        awaySim.mMoodFillColor = new Sims3.SimIFace.Color(139, 137, 137, 255);  // Gray
                        awaySim.mMoodSingleColor = new Sims3.SimIFace.Color(139, 137, 137, 255);

                        awaySimInfoList.Add(awaySim);
                    }
                }
            }

            return awaySimInfoList;
        }

        /// <summary>
        /// Gets the career title from the slot's career id and level. If either the career or the
        /// level lookup finds nothing, the title stays empty. A host nucleus id of zero or less
        /// means the sim was offered to everyone; otherwise the invitee's name is used. The two
        /// localized parts are joined with a newline.
        /// </summary>
        private string BuildAwaySimTooltip(PASSPORTSLOT slot)
        {
            string txtCareerAndLevel = String.Empty;
            OccupationLevelStaticData currentCareerLevelStaticData = null;

            OccupationStaticData currentCareerStaticData = Occupation.GetOccupationStaticData((OccupationNames)(ulong)SocialFeatures.Passport.GetPassportCareerId(slot));
            if (currentCareerStaticData != null)
            {
                currentCareerStaticData.LevelStaticDataMap.TryGetValue(SocialFeatures.Passport.GetPassportSimLevel(slot), out currentCareerLevelStaticData);
            }

            if (currentCareerLevelStaticData != null)
            {
                ActiveCareerLevelStaticData levelData = (currentCareerLevelStaticData as ActiveCareerLevelStaticData);
                txtCareerAndLevel = Localization.LocalizeString(levelData.LevelTitle);
            }

            long hostNucleus = SocialFeatures.Passport.GetPassportHost(slot);
            string txtHostOrHomeInfo = "";

            if (hostNucleus <= 0)
            {
                txtHostOrHomeInfo = Localization.LocalizeString("Ui/Tooltip/Passport:SentToEveryone");
            }
            else
            {
                txtHostOrHomeInfo = Localization.LocalizeString("Ui/Tooltip/Passport:SentToSpecific", SocialFeatures.Passport.GetPassportInviteeName(slot));
            }

            // The second format argument is passed as an empty string; the slot's level is passed
            // separately as the third.
            string txtTooltip = Localization.LocalizeString("Ui/Tooltip/Passport:AwaySim", txtCareerAndLevel, "", SocialFeatures.Passport.GetPassportSimLevel(slot));

            string fullTooltip = txtTooltip + "\n" + txtHostOrHomeInfo;
            return fullTooltip;
        }

        /// <summary>
        /// objID must resolve to a Sim that has an Occupation, because both are dereferenced
        /// without a check. The title and the tooltip are localized with the sim's gender, and the
        /// tooltip includes the sim's earned passport stamps.
        /// </summary>
        public string SimToolTip(ObjectGuid objID)
        {
            Sim sim = (GameObject.GetObject(objID) as Sim);
            string txtCareerAndLevel = String.Empty;
            OccupationLevelStaticData currentCareerLevelStaticData = null;

            OccupationStaticData currentCareerStaticData = Occupation.GetOccupationStaticData(sim.Occupation.Guid);
            if (currentCareerStaticData != null)
            {
                currentCareerStaticData.LevelStaticDataMap.TryGetValue(sim.Occupation.Level, out currentCareerLevelStaticData);
            }

            if (currentCareerLevelStaticData != null)
            {
                ActiveCareerLevelStaticData levelData = (currentCareerLevelStaticData as ActiveCareerLevelStaticData);
                txtCareerAndLevel = Localization.LocalizeString(sim.IsFemale, levelData.LevelTitle);
            }

            string txtTooltip = Localization.LocalizeString(sim.IsFemale, "Ui/Tooltip/Passport:Sim", txtCareerAndLevel, sim.Occupation.CareerName, sim.Occupation.CareerLevel, sim.SimDescription.AchievedPassportStamps);
            return txtTooltip;
        }

        /// <summary>
        /// Prefers a non-empty performance-career stage name over the sim's own name. If the id
        /// does not resolve to a Sim, the result is an empty string rather than null.
        /// </summary>
        public string GetSimName(ObjectGuid objId)
        {
            Sim sim = GameObject.GetObject(objId) as Sim;
            if (sim != null)
            {
                if (sim.OccupationAsPerformanceCareer != null && !string.IsNullOrEmpty(sim.OccupationAsPerformanceCareer.StageName))
                {
                    return sim.OccupationAsPerformanceCareer.StageName;
                }
                else
                {
                    return sim.Name;
                }
            }
            return String.Empty;

        }

        #endregion

        #region HUD Hooks

        public IChallegeProgressItem GetRecentChallengeItem(int index)
        {
            return mRecentChallenges[index];
        }

        /// <summary>
        /// The venue arrives as a uint and is cast to JobId; each challenge id is narrowed to uint.
        /// </summary>
        public List<uint> GetChallengeIdListForVenue(uint venue)
        {
            List<uint> eligibleChallenges = new List<uint>();
            foreach (PassportChallenges.ChallengeEntry entry in PassportChallenges.Instance.GetChallengesForVenue((JobId)venue))
            {
                eligibleChallenges.Add((uint)entry.challengeId);
            }

            return eligibleChallenges;
        }

        public List<uint> GetChallengeIdListForCareer(ulong career)
        {
            List<uint> eligibleChallenges = new List<uint>();
            foreach (PassportChallenges.ChallengeEntry entry in PassportChallenges.Instance.GetChallengesForCareer((OccupationNames)career))
            {
                eligibleChallenges.Add((uint)entry.challengeId);
            }

            return eligibleChallenges;
        }

        public string ChallengeTooltip(uint challengeId)
        {
            return PassportChallenges.Instance.GetChallengeTooltip(challengeId);
        }

        /// <summary>
        /// The argument must be a boxed long, or the unboxing cast throws. If no modal window is
        /// open, the game is saved and then the sim for the post is loaded. While a modal is open,
        /// the method schedules itself again as a one-shot simulator task with the same argument,
        /// so it keeps retrying until the modal closes.
        /// </summary>
        public void SaveWhenModalExits(object postIDAsObject)
        {
            long postID = (long)postIDAsObject;

            if (UIManager.GetModalWindow() == null)
            {
                StopWatch loadTimer = StopWatch.Create(StopWatch.TickStyles.Seconds);
                loadTimer.Start();
                Responder.Instance.OptionsModel.SaveGame(true);
                loadTimer.Stop();

                Sims3.Gameplay.Passport.Passport.LoadASim(postID);
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionWithParams(SaveWhenModalExits, postIDAsObject));
            }
        }

        /// <summary>
        /// Product registration is checked first; without it the method records PopupCancel as the
        /// wizard exit state and returns false. Post validity is checked only after the first Yes.
        /// At the second dialog, Yes saves and then loads (deferred until any modal closes) and No
        /// loads without saving; both return true. Returns false if the player declines or the post
        /// is invalid.
        /// </summary>
        public bool AcceptHostSimYesNoPopup(long postID)
        {
            string caption = Localization.LocalizeString("UI/Caption/Passport:VerifyHostSim");
            string bodyAfterSave = Localization.LocalizeString("UI/Caption/Passport:SaveBeforeHostBody");
            string noText = Localization.LocalizeString("UI/Caption/Passport:No");
            string yesText = Localization.LocalizeString("UI/Caption/Passport:Yes");

            bool bDidRegistrationHappen = SocialFeatures.Profile.HasRegisteredProduct(Sims3.SimIFace.SocialFeatures.Accounts.GetID());

            if (!bDidRegistrationHappen)
            {
                SimpleMessageDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:NoRegisteredGames"));
                PassportWizardController.mExitState = ExitState.PopupCancel;
                return false;
            }

            bool saveConfirm = TwoButtonDialog.Show(caption, yesText, noText);
            bool shouldSave = saveConfirm && SocialFeatures.Passport.IsPassportPostValid(postID);
            if (shouldSave)
            {
                if (TwoButtonDialog.Show(bodyAfterSave, yesText, noText))
                {
                    SaveWhenModalExits(postID as object);
                    return true;
                }
                else
                {
                    Sims3.Gameplay.Passport.Passport.LoadASim(postID);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the challenge on the post, the career and level it requires, and the household
        /// sims that qualify. The "no valid sims" message appears only when the list is empty and a
        /// travel slot is free. When GetAvailableTravelSlot reports PASSPORTSLOT_SEND, the method
        /// goes on to the confirmation even with no valid sims.
        /// </summary>
        public bool AcceptSendSimYesNoPopup(long postID, long senderNucleusID)
        {
            uint challengeId = (uint)SocialFeatures.Passport.GetPassportIdFromPost(postID);
            OccupationNames jobForChallenge = PassportChallenges.Instance.GetCareerRequiredForChallenge(challengeId);
            int levelRequired = PassportChallenges.Instance.GetCareerLevelRequiredForChallenge(challengeId);
            List<Sim> validSims = Passport.GetValidSimsToSend(jobForChallenge, levelRequired);
			
			PASSPORTSLOT slot = SocialFeatures.Passport.GetAvailableTravelSlot();

			if (validSims.Count <= 0 && slot != PASSPORTSLOT.PASSPORTSLOT_SEND)
            {
                SimpleMessageDialog.Show(Localization.LocalizeString("UI/Caption/Passport:NoValidSimsTitle"), Localization.LocalizeString("UI/Caption/Passport:NoValidSimsBody"));
                return false;
            }

            string verifySendSimPopupTitle = Localization.LocalizeString("UI/Caption/Passport:VerifySendASim");
            string yesText = Localization.LocalizeString("UI/Caption/Passport:Yes");
            string noText = Localization.LocalizeString("UI/Caption/Passport:No");

            bool sendConfirm = TwoButtonDialog.Show(verifySendSimPopupTitle, yesText, noText);

            if (sendConfirm)
            {
                // The send wizard's outcome is read from PassportWizardController.mExitState after
                // LaunchSendWizard returns.
                PassportWizardModel.Instance.LaunchSendWizard(challengeId, senderNucleusID, postID);

                //if Send Wizard didn't work, don't close
                if (PassportWizardController.mExitState == ExitState.PopupCancel || PassportWizardController.mExitState == ExitState.WizardIncomplete)
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// This code treats PASSPORTSLOT_SEND from GetAvailableTravelSlot as having no free travel
        /// slot, and shows the maximum-sims message in that case.
        /// </summary>
        public bool VerifyUserHasOpenSendSlot()
        {
            if (SocialFeatures.Passport.GetAvailableTravelSlot() == PASSPORTSLOT.PASSPORTSLOT_SEND)
            {
                SimpleMessageDialog.Show(Localization.LocalizeString("UI/Caption/Passport:MaxPassportSimsTitle"), Localization.LocalizeString("UI/Caption/Passport:MaxPassportSimsBody"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passport actions are refused while the game is on vacation; the player sees a message
        /// and the method returns false.
        /// </summary>
        public bool VerifyUserIsInOwnWorld()
        {
            if (GameUtils.IsOnVacation())
            {
                string caption = Localization.LocalizeString("Ui/Caption/Passport:OnVacationTitle");
                string body = Localization.LocalizeString("Ui/Caption/Passport:OnVacationBody");
                SimpleMessageDialog.Show(caption, body);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refuses a post tied to the current save and shows a same-world message.
        /// </summary>
        public bool VerifyNotSameSave(long postID)
        {
            if (SocialFeatures.Passport.IsTiedToCurentSave(postID))
            {
                string caption = Localization.LocalizeString("Ui/Caption/Passport:SameWorldTitle");
                string body = Localization.LocalizeString("Ui/Caption/Passport:SameWorldBody");
                SimpleMessageDialog.Show(caption, body);
                return false;
            }

            return true;

        }

        /// <summary>
        /// Refuses the post unless the player owns a lot matching the venue of the post's
        /// challenge.
        /// </summary>
        public bool VerifyUserHasLotType(long postID)
        {
            // The post id is narrowed to uint before it is cast to the ChallengeIds enum.
            PassportChallenges.ChallengeIds challengeId = (PassportChallenges.ChallengeIds)(uint)SocialFeatures.Passport.GetPassportIdFromPost(postID);
            JobId venue = PassportChallenges.Instance.GetVenueForChallenge((uint)challengeId);

            bool userHasValidLot = PerformanceCareer.VerifyUserHasLotForJobIdType(venue);

            if (!userHasValidLot)
            {
                string caption = Localization.LocalizeString("Ui/Caption/Passport:NoValidVenueTitle");
                string body = Localization.LocalizeString("Ui/Caption/Passport:NoValidVenueBody");
                SimpleMessageDialog.Show(caption, body);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the callback and then asks for the wall posts of the player's own account with
        /// the ALL_POSTS filter; the reply comes back through GetWallCallback.
        /// </summary>
        public void RequestPassportHWA(FunctionWithParam callback)
        {
            mHWACallback = callback;
            SocialFeaturesEventSystem.Instance.GetWall(SocialFeatures.Accounts.GetID(), 0, 50, 0, CROSSROADSWALLFILTERTYPE.ALL_POSTS);
        }

        /// <summary>
        /// A result of 0 passes param through; any other result passes 0, so receivers must read 0
        /// as failure. The callback is cleared afterwards, which makes each request one-shot. A
        /// second request made before the reply replaces the first callback.
        /// </summary>
        public void GetWallCallback(uint result, long param)
        {
            if (mHWACallback != null)
            {
                if (result == 0)
                {
                    mHWACallback(param);
                }
                else
                {
                    mHWACallback(0);
                }
            }

            mHWACallback = null;
        }

        public bool WorldIsCurrentlyHostingASimViaPassport()
        {
            return Passport.Instance.IsCurrentlyHosting();
        }

        /// <summary>
        /// If no show has been performed, the hosted sim's show result is set to SIMULATEDBAD. Any
        /// exception from that step is swallowed, and finally makes sure the hosted sim is still
        /// sent home.
        /// </summary>
        public void SendSimHomeImmediately()
        {
            try
            {
				if (!Passport.mHasPerformedShow) {
					Sim sim = Passport.Instance.GetHostedSim();
					if (sim != null && sim.SimDescription != null) {
						sim.SimDescription.mShowResult = PASSPORTFINISHTYPE.SIMULATEDBAD;
					}
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Passport.Instance.SendHostedSimHomeImmediately();
            }
        }

        /// <summary>
        /// True as soon as any instantiated household sim has the ImKindOfABigDeal buff.
        /// </summary>
        public bool DoesSimHaveBigDealBuff()
        {
            List<Sim> mySims = Household.ActiveHousehold.Sims;

            foreach (Sim sim in mySims)
            {
                if (sim.BuffManager.HasElement(BuffNames.ImKindOfABigDeal))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsShowComplete()
        {
            return Passport.mHasPerformedShow;
        }

        /// <summary>
        /// Challenge-complete posts, with or without a photo, pick an image from the challenge's
        /// venue. Send-a-sim posts pick one from the required career. A zero challenge id, any
        /// other post type, or an unmatched venue or career falls back to ParkAd.
        /// </summary>
        public ResourceKey GetHWABackgroundImage(long postId, CROSSROADSWALLPOSTTYPE postType)
        {
            uint challengeId = (uint)SocialFeatures.Passport.GetPassportIdFromPost(postId);
            if (challengeId != 0)
            {
                if (postType == CROSSROADSWALLPOSTTYPE.POSTTYPE_CHALLENGECOMPLETE || postType == CROSSROADSWALLPOSTTYPE.POSTTYPE_CHALLENGECOMPLETE_PHOTO)
                {
                    JobId venue = PassportChallenges.Instance.GetVenueForChallenge(challengeId);
					switch (venue)
                    {
						case JobId.GigPark:
							return ResourceKey.CreatePNGKey("ParkAd", 0);
						case JobId.GigBistro:
							return ResourceKey.CreatePNGKey("BistroAd", 0);
						case JobId.GigHangout:
							return ResourceKey.CreatePNGKey("HangoutAd", 0);
						case JobId.GigPrivate:
							return ResourceKey.CreatePNGKey("PrivateShowAd", 0);
						case JobId.GigBigShow:
							return ResourceKey.CreatePNGKey("BigShowAd", 0);
                    }
                }
                else if (postType == CROSSROADSWALLPOSTTYPE.POSTTYPE_SENDASIM)
                {
                    OccupationNames careerNeeded = PassportChallenges.Instance.GetCareerRequiredForChallenge(challengeId);
                    switch (careerNeeded)
                    {
						case OccupationNames.MagicianCareer:
							return ResourceKey.CreatePNGKey("MagicianAd", 0);
						case OccupationNames.SingerCareer:
							return ResourceKey.CreatePNGKey("SingerAd", 0);
						case OccupationNames.PerformanceArtistCareer:
							return ResourceKey.CreatePNGKey("PerformerAd", 0);
                    }
                }
            }

            return ResourceKey.CreatePNGKey("ParkAd", 0);
        }

        /// <summary>
        /// Completed challenges show their own stamp image; all others show the "Empty" image.
        /// </summary>
        public ResourceKey GetChallengeImage(uint challengeId)
        {
            if (PassportChallenges.Instance.IsChallengeCompleted(challengeId))
            {
                return ResourceKey.CreatePNGKey(PassportChallenges.Instance.GetChallengeStampImageName(challengeId), 0);
            }
            else
            {
                return ResourceKey.CreatePNGKey("Empty", 0);
            }
        }

        public int GetNumCompleteStamps()
        {
            return PassportChallenges.Instance.StampsComplete;
        }

        public int GetNumTotalStamps()
        {
            return PassportChallenges.Instance.TotalStamps;
        }

        /// <summary>
        /// Only one update callback is kept, so a new registration replaces the old one.
        /// </summary>
        public void RegisterUpdateCallback(Function callback)
        {
            mUpdateCallback = callback;
        }

        /// <summary>
        /// Clears the update and wall callbacks; the block/unblock callback is left as it is.
        /// </summary>
        public void UnregisterCallback()
        {
            mUpdateCallback = null;
            mHWACallback = null;
        }

        public string GetPageRewardImage(string page)
        {
            return PassportChallenges.Instance.GetPageRewardImage(page);
        }

        public void GetPageProgression(string page, out int numComplete, out int totalStamps)
        {
            PassportChallenges.Instance.GetPageProgression(page, out numComplete, out totalStamps);
        }

        /// <summary>
        /// Stores the callback and then sends either a block or an unblock request for the nucleus
        /// id; the reply arrives through GetBlockUnblockCallback.
        /// </summary>
        public void RequestBlockUnblock(long nucleusID, bool isBlock, FunctionWithParam callback)
        {
            mBlockUnblockCallback = callback;

            if (isBlock)
            {
                SocialFeatures.Friends.BlockFriend(nucleusID);
            }
            else
            {
                SocialFeatures.Friends.UnblockFriend(nucleusID);
            }
        }

        /// <summary>
        /// Works the same way as GetWallCallback: 0 passes param through, other results pass 0, and
        /// the callback is cleared after one use.
        /// </summary>
        public void GetBlockUnblockCallback(uint result, long param)
        {
            if (mBlockUnblockCallback != null)
            {
                if (result == 0)
                {
                    mBlockUnblockCallback(param);
                }
                else
                {
                    mBlockUnblockCallback(0);
                }
            }

            mBlockUnblockCallback = null;
        }

        public bool IsChallengeOutbound(uint challengeId)
        {
            return PassportChallenges.Instance.IsOutboundChallenge(challengeId);
        }

        /// <summary>
        /// Two checks run in order. A Gameflow block sets the flag and rewrites the disaster error
        /// key to the passport one. An active emergency then also sets the flag and replaces
        /// returnedString. If both apply, the emergency message is the one returned. returnedString
        /// is null when save is allowed.
        /// </summary>
        public bool IsSaveDisabled(out string returnedString)
        {
            string str;
            string returnedEmergencyId = null;
            bool isSaveDisabled = false;
            returnedString = null;

            if (Gameflow.Singleton.IsSaveDisabled(out str))
            {
                isSaveDisabled = true;
                returnedString = str;
                returnedString = returnedString.Replace("DisasterSaveError", "PassportSaveError");
            }

            if (Responder.Instance.HudModel.CheckForEmergency(ref returnedEmergencyId))
            {
                isSaveDisabled = true;
                returnedString = "Ui/Caption/HUD/PassportSaveError:" + returnedEmergencyId;
            }

            return isSaveDisabled;
        }

        /// <summary>
        /// The registered callback runs later as a one-shot simulator task, not inside this call.
        /// Nothing happens when no callback is registered.
        /// </summary>
        public void UpdatePassport()
        {
            if (mUpdateCallback != null)
            {
                Simulator.AddObject(new OneShotFunctionTask(mUpdateCallback));
            }
        }

        /// <summary>
        /// The outputs start as an invalid key and an empty name. They are filled only when the
        /// recall slot holds a host invitation, accepted or not, with a non-zero challenge id.
        /// </summary>
        public void GetHostInviteChallenge(out ResourceKey venueImage, out string venueName)
        {
            venueImage = ResourceKey.kInvalidResourceKey;
            venueName = string.Empty;

            CROSSROADSRETURNVALUE status = SocialFeatures.Passport.GetPassportStatus(PASSPORTSLOT.PASSPORTSLOT_RECALL);
            if (status == CROSSROADSRETURNVALUE.PASSPORT_STATUS_HOSTINVITATION || status == CROSSROADSRETURNVALUE.PASSPORT_STATUS_HOSTINVITEACCEPTED)
            {
                int challengeId = SocialFeatures.Passport.GetPassportId(PASSPORTSLOT.PASSPORTSLOT_RECALL);
                if (challengeId != 0)
                {
                    JobId venueType = PassportChallenges.Instance.GetVenueForChallenge((uint)challengeId);
                    venueName = PassportChallenges.Instance.GetVenueString(venueType);
                    venueImage = GetChallengeVenueImage(venueType);
                }
            }
        }

        /// <summary>
        /// Uses the same recall-slot status check as GetHostInviteChallenge. A host id of -1 means
        /// all friends and gets a fixed image and caption. Any other id is treated as one friend:
        /// WaitForDownload is called on the profile image's instance id before that image and the
        /// profile name are returned.
        /// </summary>
        public void GetHostInviteFriend(out ResourceKey friendImage, out string friendName)
        {
            friendImage = ResourceKey.kInvalidResourceKey;
            friendName = string.Empty;

            CROSSROADSRETURNVALUE status = SocialFeatures.Passport.GetPassportStatus(PASSPORTSLOT.PASSPORTSLOT_RECALL);
            if (status == CROSSROADSRETURNVALUE.PASSPORT_STATUS_HOSTINVITATION || status == CROSSROADSRETURNVALUE.PASSPORT_STATUS_HOSTINVITEACCEPTED)
            {
                long hostNucleusId = SocialFeatures.Passport.GetPassportHost(PASSPORTSLOT.PASSPORTSLOT_RECALL);

                // Inviting all friends
                if (hostNucleusId == -1)
                {
                    friendImage = ResourceKey.CreatePNGKey("AllFriendsSelected", 0);
                    friendName = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:SortStringAllFriends");
                    return;
                }

                // Inviting specific friend
                ResourceKey profileImage = SocialFeatures.Profile.GetProfileImage(hostNucleusId);
                OnlineFeatures.WaitForDownload(profileImage.InstanceId);

                friendImage = profileImage;
                friendName = SocialFeatures.Profile.GetProfileName(hostNucleusId);
            }
        }

        /// <summary>
        /// Maps each of the five gig venues to its image key; any other venue gets
        /// kInvalidResourceKey.
        /// </summary>
        private ResourceKey GetChallengeVenueImage(JobId venueType)
        {
            switch (venueType)
            {
				case JobId.GigBigShow:
					return ResourceKey.CreatePNGKey("Venue_BigShow", 0);
				case JobId.GigBistro:
					return ResourceKey.CreatePNGKey("Venue_Bistro", 0);
				case JobId.GigHangout:
					return ResourceKey.CreatePNGKey("Venue_Hangout", 0);
				case JobId.GigPark:
					return ResourceKey.CreatePNGKey("Venue_Park", 0);
				case JobId.GigPrivate:
					return ResourceKey.CreatePNGKey("Venue_Private", 0);
            }

            return ResourceKey.kInvalidResourceKey;
        }
        #endregion
    }
}
