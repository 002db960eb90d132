/*
 * Provides the shared base for the sub-states that run while a world is loaded, together with
 * static gates and load-time prompts those sub-states call. Startup waits until a static counter,
 * raised by DelayNextStateStartup and lowered by UnDelayNextStateStartup, reaches zero, and only
 * then posts an entry event; Shutdown posts the matching exit event. IsEditTownValid runs its own
 * chain of refusals and then falls through to IsBuildBuyValid, writing a reason key into
 * failReason on most refusals. The venue-placement paths call AutoVenuPlacementData.Parse to fill
 * a static table, match rows against export-bin entries and target lots, and release the table
 * with Shutdown when done.
 */
namespace Sims3.Gameplay
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Moving;
    using Sims3.Gameplay.Services;
    using Sims3.Gameplay.Situations;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Utilities;
    using Sims3.Gameplay.Visa;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CustomContent;
    using Sims3.UI;
    using Sims3.UI.GameEntry;
    using System;
    using System.Collections.Generic;
    using Responder = Sims3.Gameplay.UI.Responder;

    /// <summary>
    /// Subclasses supply their own UI loading, unloading and trigger handling; the sub-state enum
    /// value doubles as the state machine's integer id.
    /// </summary>
    public abstract class InWorldSubState : StateMachineState
    {
        /// <summary>
        /// Read through ReturnState; nothing in this class assigns it, and UpdateReturnState here
        /// is empty, so any value comes from a subclass.
        /// </summary>
        protected InWorldState.SubState mReturnState;
        /// <summary>
        /// Number of outstanding startup delays, shared by every sub-state instance;
        /// UnDelayNextStateStartup clamps it so it never goes below zero.
        /// </summary>
        private static int sDelayNextStateStartupCount;

        public abstract void LoadUI();

        public abstract void UnloadUI();

        public abstract bool OnTriggerDown(UITriggerEventArgs eventArgs);

        public InWorldSubState(InWorldState.SubState stateID, string stateName) : base((int)stateID, stateName)
        {
        }

        public string StateName
        {
            get { return Name; }
        }

        public InWorldState.SubState ReturnState
        {
            get
            {
                return this.mReturnState;
            }
        }

        /// <summary>
        /// Defaults to true for every sub-state; a subclass overrides it to report otherwise.
        /// </summary>
        public virtual bool WillExit
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns false without writing failReason for a null lot and for the disabled-build/buy
        /// case, so callers must not assume a reason is set. failReason is written only on refusal,
        /// so on success the caller's earlier value is left in place. The sAlwaysAllowBuildBuy
        /// check comes before every other test, so when it is set even a fire or meteor does not
        /// block.
        /// </summary>
        public static bool IsBuildBuyValid(Lot lot, ref string failReason, bool forEditTown)
        {
            if (lot == null)
            {
                return false;
            }
            if (GameStates.sAlwaysAllowBuildBuy)
            {
                return true;
            }
            if (lot.IsFireOnLot())
            {
                failReason = "Fire";
                return false;
            }
            // Blocks only when all five parts agree: build/buy is off for the lot, the game is not
            // in edit-in-game-from-WB mode, the call is not for edit town, the per-lot cheat is
            // off, and IsBuildBuyRestrictedForStageSetup is false. For example, IsEditTownValid
            // passes forEditTown as true, which makes the whole condition false, so the disabled
            // flag never blocks that path.
            if (((!lot.BuildBuyEnabledOnLot && !World.IsEditInGameFromWBMode()) && (!forEditTown && !lot.BuildBuyOnThisLotCheatEnabled)) && !GameObject.IsBuildBuyRestrictedForStageSetup())
            {
                return false;
            }
            // A burglar blocks only while it has a burglar situation whose current child is not
            // the Leave step; a burglar with no such situation (the cast yields null) or one
            // already leaving lets the checks continue.
            if (Burglar.Instance != null)
            {
                Sim simActiveOnLot = Burglar.Instance.GetSimActiveOnLot(lot);
                if (simActiveOnLot != null)
                {
                    BurglarSituation situation = ServiceSituation.FindServiceSituationInvolving(simActiveOnLot) as BurglarSituation;
                    if ((situation != null) && !(situation.Child is BurglarSituation.Leave))
                    {
                        failReason = "Burglar";
                        return false;
                    }
                }
            }
            Repoman instance = Repoman.Instance;
            if (instance != null)
            {
                Sim actor = instance.GetSimActiveOnLot(lot);
                // The repo sim must actually be standing on this lot, not just assigned to it, and
                // a move-in service run never blocks.
                if (((actor != null) && (actor.LotCurrent == lot)) && !instance.IsMoveInService)
                {
                    failReason = "Repoman";
                    return false;
                }
            }
            if (MovingSituation.MovingInProgress)
            {
                failReason = "MoveInProgress";
                return false;
            }
            if (lot.IsMeteorFallingOnLot())
            {
                failReason = "Meteor";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The moving and family-selection checks run before the null test, so they apply even
        /// without a lot; a null lot then returns true at once, skipping every lot-specific check
        /// including IsBuildBuyValid. Any request that passes all checks here is finally judged by
        /// IsBuildBuyValid with forEditTown set to true.
        /// </summary>
        public static bool IsEditTownValid(Lot lot, ref string failReason)
        {
            if (MovingSituation.MovingInProgress)
            {
                failReason = "MoveInProgress";
                return false;
            }
            // LeavingToFamilySelection is compared against two reasons here; any other value falls
            // through to the lot checks.
            if (ServiceSituation.LeavingToFamilySelection == ServiceSituation.FamilySelectionReason.Reaper)
            {
                failReason = "Death";
                return false;
            }
            if (ServiceSituation.LeavingToFamilySelection == ServiceSituation.FamilySelectionReason.SocialWorker)
            {
                failReason = "SocialWorker";
                return false;
            }
            if (lot == null)
            {
                return true;
            }
            if (Household.IsSomeActiveSimAging || AgeUp.ActiveAgingInteraction)
            {
                failReason = "Aging";
                return false;
            }
            if (OccultImaginaryFriend.AnImaginaryFriendIsTurningReal())
            {
                failReason = "ImaginaryFriend";
                return false;
            }
            if (GrimReaper.Instance != null)
            {
                if (GrimReaper.Instance.IsAnySimActiveOnLot(lot) || GrimReaper.Instance.IsServiceRequested(lot))
                {
                    failReason = "Death";
                    return false;
                }
            }
            if (UFOInvasionSituation.DoesUFOInvasionSituationExist())
            {
                failReason = "UFOInvasion";
                return false;
            }
            // Sims enrolled in boarding school with no instantiated sim are skipped; every other
            // household member is checked for ensorcellment and death.
            if (lot.Household != null)
            {
                foreach (SimDescription simDescription in lot.Household.AllSimDescriptions)
                {
                    if (!simDescription.IsEnrolledInBoardingSchool() || (simDescription.CreatedSim != null))
                    {
                        // The ensorcelled check needs an instantiated sim, so a member with only a
                        // description is tested for death alone.
                        if (((simDescription.CreatedSim != null) && simDescription.CreatedSim.BuffManager.HasElement(BuffNames.Ensorcelled)))
                        {
                            failReason = "Ensorceled";
                            return false;
                        }
                        // Any death style other than None blocks unless the sim is both a ghost
                        // and a playable ghost. For example, a dead sim that is a ghost but not
                        // playable blocks with "Death"; a playable ghost passes.
                        if ((simDescription.DeathStyle != SimDescription.DeathType.None) && (!simDescription.IsGhost || !simDescription.IsPlayableGhost))
                        {
                            failReason = "Death";
                            return false;
                        }
                    }
                }
            }
            if (SocialWorkerChildAbuse.Instance != null)
            {
                // When the visit is only pending (service requested, no sim on the lot), the
                // active-sim lookup yields nothing and the generic "SocialWorker" reason is used.
                if (SocialWorkerChildAbuse.Instance.IsAnySimActiveOnLot(lot) || SocialWorkerChildAbuse.Instance.IsServiceRequested(lot))
                {
                    Sim simActiveOnLot = SocialWorkerChildAbuse.Instance.GetSimActiveOnLot(lot);
                    if (simActiveOnLot != null)
                    {
                        SocialWorkerChildAbuseSituation situation = simActiveOnLot.GetSituationOfType<SocialWorkerChildAbuseSituation>();
                        // A visit that has collected only pets reports the pet put-up reason
                        // instead of the generic social worker one.
                        if ((situation != null) && situation.OnlyPetsCollected())
                        {
                            failReason = "SocialWorkerPetPutUp";
                            return false;
                        }
                    }
                    failReason = "SocialWorker";
                    return false;
                }
            }
            if (SocialWorkerAdoption.Instance != null)
            {
                if (SocialWorkerAdoption.Instance.IsAnySimActiveOnLot(lot) || SocialWorkerAdoption.Instance.IsServiceRequested(lot))
                {
                    failReason = "SocialWorkerAdoption";
                    return false;
                }
            }
            if (SocialWorkerPetAdoption.Instance != null)
            {
                if (SocialWorkerPetAdoption.Instance.IsAnySimActiveOnLot(lot) || SocialWorkerPetAdoption.Instance.IsServiceRequested(lot))
                {
                    failReason = "SocialWorkerPetAdoption";
                    return false;
                }
            }
            if (SocialWorkerPetPutUp.Instance != null)
            {
                if (SocialWorkerPetPutUp.Instance.IsAnySimActiveOnLot(lot) || SocialWorkerPetPutUp.Instance.IsServiceRequested(lot))
                {
                    failReason = "SocialWorkerPetPutUp";
                    return false;
                }
            }
            if (TravelUtil.PlayerMadeTravelRequest)
            {
                failReason = "TravelInProgress";
                return false;
            }
            // Reached only after every edit-town check passes; forEditTown true makes the
            // disabled-build/buy test inert, but fire, burglar, repo, moving and meteor checks
            // still apply.
            return IsBuildBuyValid(lot, ref failReason, true);
        }

        /// <summary>
        /// Each call must be matched by one UnDelayNextStateStartup; while any call is unmatched,
        /// every sub-state Startup keeps waiting.
        /// </summary>
        public static void DelayNextStateStartup()
        {
            sDelayNextStateStartupCount++;
        }

        public static void UnDelayNextStateStartup()
        {
            // Extra undelay calls are absorbed by clamping at zero. For example, two delays then
            // three undelays leave the count at 0, not -1, so a later single delay still blocks.
            if (--sDelayNextStateStartupCount < 0)
            {
                sDelayNextStateStartupCount = 0;
            }
        }

        /// <summary>
        /// The entry event is sent only after base.Startup and after the delay count drains, so
        /// listeners never see a sub-state as entered while startup is still held back.
        /// </summary>
        public override void Startup()
        {
            base.Startup();
            while (sDelayNextStateStartupCount > 0)
            {
                // Sleeping for zero yields to other simulator tasks each pass, which is how the
                // code that called DelayNextStateStartup gets to run and release the delay.
                Simulator.Sleep(0);
            }
            EventTracker.SendEvent(new InWorldSubStateEvent(this, true));
        }

        public override void Shutdown()
        {
            // The exit event goes out before base.Shutdown, mirroring Startup, which sends its
            // entry event after base.Startup.
            EventTracker.SendEvent(new InWorldSubStateEvent(this, false));
            base.Shutdown();
        }

        /// <summary>
        /// The current product flags are masked with a fixed constant, then any bits already
        /// recorded in SuppressOpportunityDialogsWarningProducts are cleared; a nonzero result
        /// means a masked flag has not been recorded yet. For example, masked flags of 0x3 with a
        /// stored value of 0x1 leave 0x2, so the check continues. If SupressOpportunityDialogs
        /// reads 0 the current flags are recorded silently; otherwise a dialog task is queued.
        /// </summary>
        public static void OpportunityDialogCheck()
        {
            uint num;
            DeviceConfig.GetOption("SuppressOpportunityDialogsWarningProducts", out num);
            uint productFlags = GameUtils.GetProductFlags();
            uint num3 = productFlags;
            num3 &= 0xfff6caabu;
            num3 &= ~num;
            if (num3 != 0)
            {
                uint num4;
                DeviceConfig.GetOption("SupressOpportunityDialogs", out num4);
                if (num4 == 0)
                {
                    DeviceConfig.SetOption("SuppressOpportunityDialogsWarningProducts", productFlags);
                    DeviceConfig.SaveOptions();
                }
                else
                {
                    // The dialog runs in its own simulator task, so this method returns without
                    // waiting for the player.
                    Simulator.AddObject(new OneShotFunctionTask(OpportunityDialogCheckTask));
                }
            }
        }

        /// <summary>
        /// Asks the player about opportunity dialogs and stores the answer: a true result from
        /// TwoButtonDialog.Show, meaning the first button labelled from the DisableText key, stores
        /// 1, otherwise 0. Recording the current product flags afterwards makes
        /// OpportunityDialogCheck find no new bits on later loads until the flags change.
        /// </summary>
        public static void OpportunityDialogCheckTask()
        {
            string text = Localization.LocalizeString("Ui/Caption/OnLoadWarning/DisableOpportunityDialogs:DisableOpportunityDialogsText", new object[0]);
            string noButtonText = Localization.LocalizeString("Ui/Caption/OnLoadWarning/DisableOpportunityDialogs:DisableText", new object[0]);
            string yesButtonText = Localization.LocalizeString("Ui/Caption/OnLoadWarning/DisableOpportunityDialogs:EnableText", new object[0]);

            if (TwoButtonDialog.Show(text, noButtonText, yesButtonText))
            {
                DeviceConfig.SetOption("SupressOpportunityDialogs", 1);
            }
            else
            {
                DeviceConfig.SetOption("SupressOpportunityDialogs", 0);
            }
            DeviceConfig.SetOption("SuppressOpportunityDialogsWarningProducts", GameUtils.GetProductFlags());
            DeviceConfig.SaveOptions();
        }

        /// <summary>
        /// Runs only while EdgeScrollingWarning is nonzero and the current resolution is
        /// widescreen. With edge scrolling off the prompt is queued as a task; with it already on
        /// the warning is cleared and saved, so the check stops without asking.
        /// </summary>
        public static void EdgeScrollCheck()
        {
            uint num;
            DeviceConfig.GetOption("EdgeScrollingWarning", out num);
            if (num != 0)
            {
                bool bWidescreen;
                DeviceConfig.GetCurrentResolution(out bWidescreen);
                if (bWidescreen)
                {
                    DeviceConfig.GetOption("EdgeScrolling", out num);
                    if (num == 0)
                    {
                        Simulator.AddObject(new OneShotFunctionTask(EdgeScrollCheckTask));
                    }
                    else
                    {
                        DeviceConfig.SetOption("EdgeScrollingWarning", 0);
                        DeviceConfig.SaveOptions();
                    }
                }
            }
        }

        /// <summary>
        /// A true result from TwoButtonDialog.Show, meaning the first button labelled from the
        /// TurnOnText key, stores EdgeScrolling as 1, otherwise 0. Either way EdgeScrollingWarning
        /// is cleared and saved, so EdgeScrollCheck will not queue this prompt again.
        /// </summary>
        public static void EdgeScrollCheckTask()
        {
            string text = Localization.LocalizeString("Ui/Caption/OnLoadWarning/EdgeScroll:EdgeScrollingText", new object[0]);
            string noButtonText = Localization.LocalizeString("Ui/Caption/OnLoadWarning/EdgeScroll:TurnOnText", new object[0]);
            string yesButtonText = Localization.LocalizeString("Ui/Caption/OnLoadWarning/EdgeScroll:TurnOffText", new object[0]);

            if (TwoButtonDialog.Show(text, noButtonText, yesButtonText))
            {
                DeviceConfig.SetOption("EdgeScrolling", 1);
            }
            else
            {
                DeviceConfig.SetOption("EdgeScrolling", 0);
            }
            DeviceConfig.SetOption("EdgeScrollingWarning", 0);
            DeviceConfig.SaveOptions();
        }

        /// <summary>
        /// Empty here; subclasses override it when they track a return state.
        /// </summary>
        public virtual void UpdateReturnState(InWorldState.SubState stateID)
        {
        }

        /// <summary>
        /// Skipped entirely when the edit-in-game mode switch is present or no sim is selected. The
        /// move prompt needs a newly installed world, a game that is neither fresh nor just entered
        /// from travel, a Base or Downtown world, a valid adult sim, an available world, enough
        /// funds and permission to move.
        /// </summary>
        protected void MovingWorldsWizardCheck()
        {
            if (!Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                Sim selectedActor = PlumbBob.SelectedActor;
                if (selectedActor != null)
                {
                    WorldType currentWorldType = GameUtils.GetCurrentWorldType();
                    GreyedOutTooltipCallback tooltipCallback = InteractionInstance.CreateTooltipCallback(string.Empty);
                    if (GameStates.HasNewWorldBeenInstalled() && (!GameStates.IsAFreshGame && !GameStates.EnteredInWorldStateFromTravelling))
                    {
                        // FindValidAdultSim takes the sim by ref, so the funds, move checks and
                        // the move itself may use a different sim than the one selected.
                        if (((currentWorldType == WorldType.Base) || (currentWorldType == WorldType.Downtown)) &&
                            GameStates.FindValidAdultSim(ref selectedActor) &&
                            MovingWorldDialog.AvaliableWorlds() && MovingWorldsModel.ValidateHouseholdFundsForMove(selectedActor) &&
                            TravelUtil.CanMoveWorlds(selectedActor, true, ref tooltipCallback))
                        {
                            string text = Localization.LocalizeString("Ui/Caption/MovingDialog:MoveNewWorldNewGameText", new object[0]);
                            string yesButtonText = Localization.LocalizeString("Ui/Caption/Global:Yes", new object[0]);
                            string noButtonText = Localization.LocalizeString("Ui/Caption/Global:No", new object[0]);
                            if (TwoButtonDialog.Show(text, yesButtonText, noButtonText))
                            {
                                MovingWorldsModel model = new MovingWorldsModel(selectedActor);
                                if (MovingWorldDialog.Show(model) && ((model.WorldName != null) && MovingWorldUtil.VerifyWorldMove()))
                                {
                                    // GameStates.WorldMoveRequested is set before travel starts;
                                    // PlaceLotWizardCheck reads it and stays silent once a move is
                                    // requested.
                                    bool flag3 = MovingWorldUtil.SaveGameForWorldMove();
                                    GameStates.WorldMoveRequested = true;
                                    MovingWorldUtil.TriggerTravelToOtherWorld(selectedActor, model, flag3);
                                }
                            }
                        }
                    }
                    // Runs whenever a sim is selected, whether or not the prompt appeared or was
                    // accepted.
                    GameStates.UpdateInstalledWorldList();
                }
            }
        }

        /// <summary>
        /// Acts only for a game that is not new, in a Base or Downtown world, on the first in-world
        /// sub-state (no previous one) and with no world move requested.
        /// ShouldPlaceRequiredEPVenues covers the new-game case instead, so the two paths do not
        /// both fire on one load.
        /// </summary>
        protected void PlaceLotWizardCheck()
        {
            WorldType currentWorldType = GameUtils.GetCurrentWorldType();
            if (!GameStates.IsNewGame && (((currentWorldType == WorldType.Base) || (currentWorldType == WorldType.Downtown)) && ((GameStates.PrevInWorldStateId == InWorldState.SubState.None) && !GameStates.WorldMoveRequested)))
            {
                BinModel.Singleton.PopulateExportBin();
                Dictionary<CommercialLotSubType, string> lotTypesToPrompt = EditTownModel.LotTypesToPrompt;
                if (lotTypesToPrompt.Count != 0)
                {
                    if (BinModel.Singleton.IsClear())
                    {
                        BinModel.Singleton.PopulateExportBin();
                    }
                    AutoVenuPlacementData.Parse();
                    string text = Localization.LocalizeString("Ui/Caption/GameEntry/PlaceEPLotsWizard:EnterPrompt", new object[0]);
                    // Builds the prompt as the heading, a blank line, then one lot type per line.
                    // For example, two entries A and B give "heading\n\nA\nB".
                    text = text + '\n';
                    foreach (KeyValuePair<CommercialLotSubType, string> pair in lotTypesToPrompt)
                    {
                        text = text + '\n' + pair.Value;
                        // Forced locations are registered only when the placement table has rows
                        // for this world; the prompt lists every lot type either way.
                        if (AutoVenuPlacementData.HasPlacementDataForWorldName(World.GetWorldFileName()))
                        {
                            UIBinInfo info = null;
                            UIBinInfo info2 = null;
                            LotRotationAngle lotAngle = LotRotationAngle.Wizard;
                            List<IExportBinContents> exportBinContents = BinModel.Singleton.ExportBinContents;
                            if (FindRequiredEPVenuePlacementInfo(pair.Key, exportBinContents, out info, out info2, out lotAngle))
                            {
                                EditTownModel.AddForcedLocationLotToPlace(pair.Key, info, info2, lotAngle);
                            }
                        }
                    }
                    // Parse must come before the loop and Shutdown after, because both the world
                    // lookup and FindRequiredEPVenuePlacementInfo read the static table that
                    // Shutdown drops.
                    AutoVenuPlacementData.Shutdown();
                    if (TwoButtonDialog.Show(text, Localization.LocalizeString("Ui/Caption/GameEntry/PlaceEPLotsWizard:Accept", new object[0]), Localization.LocalizeString("Ui/Caption/GameEntry/PlaceEPLotsWizard:Decline", new object[0])))
                    {
                        // Accepting turns on the wizard flow and enters edit town unless already
                        // there; declining turns it off and empties the export bin, except inside
                        // edit town.
                        EditTownModel.PlaceLotsWizardFlow = true;
                        if (!GameStates.IsEditTownState)
                        {
                            GameStates.TransitionToEditTown();
                        }
                    }
                    else
                    {
                        EditTownModel.PlaceLotsWizardFlow = false;
                        if (!GameStates.IsEditTownState)
                        {
                            BinModel.Singleton.ClearExportBin();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves one venue type into a bin entry to place, the lot to place it on and an angle.
        /// It needs AutoVenuPlacementData.Parse to have run, since without the table the row lookup
        /// yields null and this returns false. All outputs are preset, so any false return leaves
        /// both infos null and the angle at Wizard.
        /// </summary>
        private bool FindRequiredEPVenuePlacementInfo(CommercialLotSubType lotSubType, List<IExportBinContents> exportBin, out UIBinInfo lotToPlaceInfo, out UIBinInfo targetLotInfo, out LotRotationAngle lotAngle)
        {
            lotToPlaceInfo = null;
            targetLotInfo = null;
            lotAngle = LotRotationAngle.Wizard;
            IEditTownModel editTownModel = Responder.Instance.EditTownModel;
            if (editTownModel == null)
            {
                return false;
            }
            AutoVenuPlacementData placementDataByWorldName = AutoVenuPlacementData.GetPlacementDataByWorldName(World.GetWorldFileName(), lotSubType);
            if (placementDataByWorldName == null)
            {
                return false;
            }
            UIBinInfo info = null;
            string packageName = placementDataByWorldName.PackageName;
            // Each element is cast to ExportBinContents by the foreach; an element of another
            // IExportBinContents type would throw InvalidCastException here. The first commercial
            // entry of the wanted subtype that is not custom-filtered and matches the package name
            // wins.
            foreach (ExportBinContents contents in exportBin)
            {
                if (((contents.LotType == LotType.Commercial) && (contents.CommercialLotSubType == lotSubType)) &&
                    !UIUtils.IsCustomFiltered((ResourceKeyContentCategory)contents.DownloadType))
                {
                    // Every ".package" occurrence is removed before comparing, so "Venue.package"
                    // compares as "Venue"; a row with a null or empty PackageName accepts the
                    // first otherwise matching entry.
                    string str2 = contents.PackageName.Replace(".package", "");
                    if (string.IsNullOrEmpty(packageName) || (packageName == str2))
                    {
                        info = contents.BinInfo;
                        break;
                    }
                }
            }
            if (info == null)
            {
                return false;
            }
            ulong lotId = placementDataByWorldName.LotId;
            // A row whose Lot_Id was empty keeps the id at 0 and yields no placement.
            if (lotId == 0L)
            {
                return false;
            }
            // The target lot is looked up as a household bin entry first, then as a lot, then as a
            // community lot, taking the first hit.
            UIBinInfo info2 = editTownModel.FindHouseholdBinInfo(lotId);
            if (info2 == null)
            {
                info2 = editTownModel.FindLotBinInfo(lotId);
            }
            if (info2 == null)
            {
                info2 = editTownModel.FindCommunityLotBinInfo(lotId);
            }
            if (info2 == null)
            {
                return false;
            }
            lotToPlaceInfo = info;
            targetLotInfo = info2;
            lotAngle = placementDataByWorldName.LotAngle;
            return true;
        }

        /// <summary>
        /// True only for a new game that is not travelling, not in edit-in-game-from-WB mode, and
        /// is on its first in-world sub-state.
        /// </summary>
        public static bool ShouldPlaceRequiredEPVenues()
        {
            return ((GameStates.IsNewGame && (!GameStates.IsTravelling && !World.IsEditInGameFromWBMode())) && (GameStates.PrevInWorldStateId == InWorldState.SubState.None));
        }

        /// <summary>
        /// Compares longer side with longer side and shorter with shorter after rounding, so
        /// rotation is ignored. For example, a 20x30 lot fits a 30x20 target (30 vs 30, 20 vs 20),
        /// but not a 40x15 one, since 20 rounds above 15. A null on either side returns false.
        /// </summary>
        private bool CanVenueBePlacedOnLot(UIBinInfo lotToPlace, UIBinInfo targetLot)
        {
            if ((lotToPlace == null) || (targetLot == null))
            {
                return false;
            }
            float lotSizeX = Math.Max(lotToPlace.LotSizeX, lotToPlace.LotSizeY);
            float num2 = Math.Min(lotToPlace.LotSizeX, lotToPlace.LotSizeY);
            float num3 = Math.Max(targetLot.LotSizeX, targetLot.LotSizeY);
            float num4 = Math.Min(targetLot.LotSizeX, targetLot.LotSizeY);
            // Math.Round rounds halves to even, so 30.5 becomes 30 and fits a 30-wide target.
            if (Math.Round((double)lotSizeX) > Math.Round((double)num3))
            {
                return false;
            }
            if (Math.Round((double)num2) > Math.Round((double)num4))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing unless the model is the concrete EditTownModel. When placement does not
        /// apply it only clears the wizard flow; otherwise it may stash the export bin during a
        /// world move, fill the bin if empty, place each listed venue, and restore the bin to how
        /// it was found.
        /// </summary>
        protected void PlaceRequiredEPVenues()
        {
            EditTownModel editTownModel = Responder.Instance.EditTownModel as EditTownModel;
            if (editTownModel != null)
            {
                if (!ShouldPlaceRequiredEPVenues())
                {
                    EditTownModel.PlaceLotsWizardFlow = false;
                }
                else
                {
                    List<IExportBinContents> exportBinContents = null;
                    if (GameStates.IsMovingWorlds)
                    {
                        // With a moving bin id the current export bin contents are set aside and
                        // the bin emptied without destroying them; each exit path below puts them
                        // back.
                        if (GameStates.MovingBinID != 0L)
                        {
                            exportBinContents = BinModel.Singleton.ExportBinContents;
                            BinModel.Singleton.ClearWithoutContentDestroy();
                        }
                        editTownModel.DirtyWorldBins();
                    }
                    // Records whether the bin was empty before being filled, so each exit path can
                    // empty it again.
                    bool flag = BinModel.Singleton.IsClear();
                    if (BinModel.Singleton.IsClear())
                    {
                        BinModel.Singleton.PopulateExportBin();
                    }
                    // The loop iterates this copy, so changes to EditTownModel.LotTypesToPrompt
                    // during placement do not affect it.
                    Dictionary<CommercialLotSubType, string> dictionary = new Dictionary<CommercialLotSubType, string>(EditTownModel.LotTypesToPrompt);
                    EditTownModel.PlaceLotsWizardFlow = false;
                    if (dictionary.Count == 0)
                    {
                        if (flag)
                        {
                            BinModel.Singleton.ClearExportBin();
                        }
                        if (exportBinContents != null)
                        {
                            BinModel.Singleton.ExportBinContents = exportBinContents;
                        }
                    }
                    else
                    {
                        AutoVenuPlacementData.Parse();
                        if (!AutoVenuPlacementData.HasPlacementDataForWorldName(World.GetWorldFileName()))
                        {
                            EditTownModel.PlaceLotsWizardFlow = false;
                            AutoVenuPlacementData.Shutdown();
                            if (flag)
                            {
                                BinModel.Singleton.ClearExportBin();
                            }
                            if (exportBinContents != null)
                            {
                                BinModel.Singleton.ExportBinContents = exportBinContents;
                            }
                        }
                        else
                        {
                            // Thumbnail refresh is held off for the whole loop and released
                            // afterwards, once placement is over.
                            editTownModel.SetDelayDirtyLotThumbnails(true);
                            List<IExportBinContents> list2 = BinModel.Singleton.ExportBinContents;
                            foreach (KeyValuePair<CommercialLotSubType, string> pair in dictionary)
                            {
                                UIBinInfo info = null;
                                UIBinInfo info2 = null;
                                LotRotationAngle lotAngle = LotRotationAngle.Wizard;
                                LotPosition unknown = LotPosition.Unknown;
                                // An exception while placing one venue is caught and the loop
                                // moves on to the next type, so Shutdown, the thumbnail release
                                // and the bin restore below still run.
                                try
                                {
                                    if (FindRequiredEPVenuePlacementInfo(pair.Key, list2, out info, out info2, out lotAngle))
                                    {
                                        int num;
                                        // A failed size check or a failed BeginPlaceLotContents
                                        // skips the venue without calling End or Cancel; once
                                        // Begin succeeds, exactly one of EndPlaceLotContents or
                                        // CancelPlaceLotContents follows.
                                        if (this.CanVenueBePlacedOnLot(info, info2) && editTownModel.BeginPlaceLotContents(info, info2.LotId, out num))
                                        {
                                            if (editTownModel.PlaceLotContents(ref lotAngle, ref unknown, false, true))
                                            {
                                                // Entries whose HouseholdId equals ulong.MaxValue
                                                // skip the export-bin placement and go straight to
                                                // ending the lot placement.
                                                if (info.HouseholdId != ulong.MaxValue)
                                                {
                                                    editTownModel.PlaceFromExportBin(info, info2.LotId, PlaceAction.Rehab);
                                                }
                                                editTownModel.EndPlaceLotContents();
                                            }
                                            else
                                            {
                                                editTownModel.CancelPlaceLotContents();
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            AutoVenuPlacementData.Shutdown();
                            editTownModel.SetDelayDirtyLotThumbnails(false);
                            if (flag)
                            {
                                BinModel.Singleton.ClearExportBin();
                            }
                            if (exportBinContents != null)
                            {
                                BinModel.Singleton.ExportBinContents = exportBinContents;
                            }
                            // Called only on this branch, after venues were attempted; the earlier
                            // return-paths leave the progress dialog alone.
                            ProgressDialog.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One row of the AutoVenuePlacement data; the static sAutoVenuPlacementData maps a
        /// lower-cased table name to that table's rows. It exists only between Parse and Shutdown,
        /// and every lookup treats a null table as no data.
        /// </summary>
        public class AutoVenuPlacementData
        {
            private CommercialLotSubType mVenueType;
            private LotRotationAngle mLotAngle = LotRotationAngle.Wizard;
            private string mLotAddress;
            private ulong mLotId;
            private ProductVersion mProductVersion = ProductVersion.EP3;
            public static Dictionary<string, List<AutoVenuPlacementData>> sAutoVenuPlacementData;
            private string mPackageName;

            /// <summary>
            /// Lot_Id is trimmed; a lowercase "0x" prefix selects hex and anything else is read as
            /// decimal, so "0x1F" and "31" both give 31. An empty value leaves the id at 0, and
            /// text that is not a number makes Convert throw. ProductVersion is read with EP3
            /// passed as the fallback.
            /// </summary>
            public AutoVenuPlacementData(XmlDbRow row)
            {
                string typeName = row.GetString("Venu_Name");
                this.mVenueType = this.ConvertVenuNameToType(typeName);
                this.mLotAddress = row.GetString("Lot_Address");
                string angleString = row.GetString("Lot_Rotation");
                this.mLotAngle = this.ConvertRotateStrToAngle(angleString);
                string str3 = row.GetString("Lot_Id");
                str3 = str3.Trim();
                if (str3.Length > 0)
                {
                    if (str3.StartsWith("0x"))
                    {
                        this.mLotId = Convert.ToUInt64(str3.Substring(2), 0x10);
                    }
                    else
                    {
                        this.mLotId = Convert.ToUInt64(str3, 10);
                    }
                }
                this.mProductVersion = row.GetEnum<ProductVersion>("ProductVersion", ProductVersion.EP3);
                this.mPackageName = row.GetString("PackageName");
            }

            public CommercialLotSubType VenuType
            {
                get
                {
                    return this.mVenueType;
                }
            }

            public string LotAddress
            {
                get
                {
                    return this.mLotAddress;
                }
            }

            public ulong LotId
            {
                get
                {
                    return this.mLotId;
                }
            }

            public LotRotationAngle LotAngle
            {
                get
                {
                    return this.mLotAngle;
                }
            }

            public ProductVersion ProductVersion
            {
                get
                {
                    return this.mProductVersion;
                }
            }

            public string PackageName
            {
                get
                {
                    return this.mPackageName;
                }
            }

            /// <summary>
            /// Each table's name, lower-cased, becomes a world key, and the first row of each table
            /// is skipped. The dictionary is created only when a row is added, so tables with a
            /// single row leave it null. Calling Parse twice without Shutdown appends every row a
            /// second time.
            /// </summary>
            public static void Parse()
            {
                XmlDbData data = XmlDbData.ReadData("AutoVenuePlacement");
                foreach (KeyValuePair<string, XmlDbTable> pair in data.Tables)
                {
                    string key = pair.Key.ToLower();
                    XmlDbTable value = pair.Value;
                    bool flag = true;
                    foreach (XmlDbRow row in value.Rows)
                    {
                        if (flag)
                        {
                            flag = false;
                        }
                        else
                        {
                            if (sAutoVenuPlacementData == null)
                            {
                                sAutoVenuPlacementData = new Dictionary<string, List<AutoVenuPlacementData>>();
                            }
                            if (!sAutoVenuPlacementData.ContainsKey(key))
                            {
                                sAutoVenuPlacementData.Add(key, new List<AutoVenuPlacementData>());
                            }
                            sAutoVenuPlacementData[key].Add(new AutoVenuPlacementData(row));
                        }
                    }
                }
            }

            public static void Shutdown()
            {
                sAutoVenuPlacementData = null;
            }

            public static bool HasPlacementDataForWorldName(string worldName)
            {
                List<AutoVenuPlacementData> dataList;
                return (GetPlacementDataListForWorldName(worldName, out dataList) && (dataList.Count > 0));
            }

            /// <summary>
            /// Reduces the name to the text before the first dot, removes spaces and lower-cases
            /// it, so "Green Hills.world" looks up "greenhills". Returns false when Parse has not
            /// run or Shutdown has cleared the table.
            /// </summary>
            public static bool GetPlacementDataListForWorldName(string worldName, out List<AutoVenuPlacementData> dataList)
            {
                dataList = null;
                if (sAutoVenuPlacementData == null)
                {
                    return false;
                }
                string str = worldName;
                if (worldName.Contains("."))
                {
                    string[] strArray = worldName.Split(new char[] { '.' });
                    str = strArray[0];
                }
                if (str.Contains(" "))
                {
                    str = str.Replace(" ", "");
                }
                return sAutoVenuPlacementData.TryGetValue(str.ToLower(), out dataList);
            }

            /// <summary>
            /// Among rows for the venue type whose product is installed, keeps the one with the
            /// highest ProductVersion above Base; ties keep the earlier row and a Base row is never
            /// chosen. For example, installed EP3 and a later version both match, and the later one
            /// wins.
            /// </summary>
            public static AutoVenuPlacementData GetPlacementDataByWorldName(string worldName, CommercialLotSubType venueType)
            {
                ProductVersion softwareEdition = ProductVersion.Base;
                AutoVenuPlacementData data = null;
                List<AutoVenuPlacementData> list;
                if (GetPlacementDataListForWorldName(worldName, out list))
                {
                    foreach (AutoVenuPlacementData data2 in list)
                    {
                        if (((data2.VenuType == venueType) && GameUtils.IsInstalled(data2.ProductVersion)) && (data2.ProductVersion > softwareEdition))
                        {
                            data = data2;
                            softwareEdition = data2.ProductVersion;
                        }
                    }
                }
                return data;
            }

            private CommercialLotSubType ConvertVenuNameToType(string typeName)
            {
                // Venue names that do not parse as a CommercialLotSubType stay
                // kCommercialUndefined, which never matches a real venue type in the lookup.
                CommercialLotSubType type = CommercialLotSubType.kCommercialUndefined;
                ParserFunctions.TryParseEnum<CommercialLotSubType>(typeName, out type, type);
                return type;
            }

            /// <summary>
            /// Only the exact strings "0", "90", "180" and "270" map to fixed angles; anything
            /// else, such as "360" or " 90", yields Wizard.
            /// </summary>
            private LotRotationAngle ConvertRotateStrToAngle(string angleString)
            {
                string str = angleString.ToLower();
                if (str == "0")
                {
                    return LotRotationAngle.Deg000;
                }
                if (str == "90")
                {
                    return LotRotationAngle.Deg090;
                }
                if (str == "180")
                {
                    return LotRotationAngle.Deg180;
                }
                if (str == "270")
                {
                    return LotRotationAngle.Deg270;
                }
                return LotRotationAngle.Wizard;
            }
        }
    }
}
