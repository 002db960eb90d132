/*
 * Runs the modal moving flow that picks where a household moves. It first refuses while the intro
 * tutorial or a screen or video capture is running, then closes open windows and runs the first
 * stage through MoveDialog.Show. It then stops the scene window from forwarding events and loops.
 * Each pass either runs the move dialog or, for a lot-picking result, lists candidate lots in a
 * map-tag picker. The chosen lot id and houseboat size are kept across passes and fed into the
 * next RunWithPickedLot call. The loop ends on STAY_PUT or CANCEL, after which event forwarding is
 * restored and MoveDialog is shut down.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Island;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.MapView;
using Sims3.UI.GameEntry;

namespace Sims3.Gameplay.UI
{
    /// <summary>
    /// A modal dialog for choosing a prospective lot.
    /// </summary>
    public class MovingDialog
    {
        #region Methods
        /// <summary>
        /// Open the dialog.
        /// </summary>
        /// <returns>True if a choice was made; otherwise false.</returns>
        public static bool Show(IMovingModel model)
        {
            // While the intro tutorial is running, the dialog opens only if the player is exiting
            // the tutorial; otherwise nothing is shown and false is returned.
            if (IntroTutorial.IsRunning && !IntroTutorial.AreYouExitingTutorial())
            {
                return false;
            }
            //Fix for break in screen Grabber
            if (ScreenGrabController.InProgress || VideoGrabHelper.InUse)
            {
                return false;
            }

            // Close any windows that are open.
            UserToolUtils.OnClose();
            Responder.Instance.HudModel.CloseSecondaryInventory();
            PopupMenu.CloseOptions();
            
            // The moving lesson is triggered on every call that gets past the guards, before the
            // first stage can still be declined.
            Tutorialette.TriggerLesson(Lessons.Moving, null);

            // Created on the first lot-picking pass and cleared on later passes, so each picker
            // shows only the candidates built for the current result.
            List<IMapTagPickerInfo> lots = null;
            string title = Localization.LocalizeString("Ui/Caption/MovingDialog:ChooseLocation");
            string confirm = Localization.LocalizeString("Ui/Caption/MovingDialog:ChooseConfirm");

            // APARTMENT is not one of the four lot-picking results, so the first pass calls
            // MoveDialog.Run rather than RunWithPickedLot. selectedLotId keeps ulong.MaxValue and
            // houseboatSize keeps Unknown until a picker or the size dialog sets them.
            MoveDialogBase.Result result = MoveDialogBase.Result.APARTMENT;
            ulong selectedLotId = ulong.MaxValue;
            HouseboatSize houseboatSize = HouseboatSize.Unknown;

            // If the first stage returns false, the method returns before event forwarding is
            // stopped, so nothing needs restoring and Shutdown is not called on that path.
            bool firstPartReturnVal = MoveDialog.Show(model);
            if (false == firstPartReturnVal)
            {
                return false;
            }

            // Forwarding stays stopped for the whole loop and is restored after it. Both calls are
            // skipped when there is no scene window.
            SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
            if (sceneWindow != null)
            {
                sceneWindow.StopForwardingAllEvents();
            }

            bool didSelectALot = false;
            // Example pass: Run returns ACQUIRE_LOT, empty lots are listed, and the player picks
            // lot id 42. The next pass then calls RunWithPickedLot(42, Unknown) and acts on that
            // dialog's new result.
            do
            {
                if (result == MoveDialogBase.Result.ACQUIRE_LOT ||
                    result == MoveDialogBase.Result.SWITCH_HOME ||
                    result == MoveDialogBase.Result.SWITCH_LOT ||
                    result == MoveDialogBase.Result.HOUSEBOAT)
                {
                    result = MoveDialog.RunWithPickedLot(selectedLotId, houseboatSize);
                }
                else
                {
                    result = MoveDialog.Run();
                }

                if (result == MoveDialogBase.Result.ACQUIRE_LOT ||
                    result == MoveDialogBase.Result.SWITCH_HOME ||
                    result == MoveDialogBase.Result.SWITCH_LOT ||
                    result == MoveDialogBase.Result.HOUSEBOAT)
                {
                    if (lots == null)
                    {
                        lots = new List<IMapTagPickerInfo>();
                    }
                    else
                    {
                        lots.Clear();
                    }

                    // The funds depend on whether the source is the selected household. They only
                    // decide the affordable or unaffordable tag, so lots over budget are still
                    // listed.
                    bool hasSelectedHousehold = model.SourceIsSelectedHousehold();
                    int availableCash = model.GetHouseholdBuyingPowerFunds(hasSelectedHousehold);

                    // Bring in the houseboat size dialog
                    bool houseboatSizeDialogSuccess = true;
                    if (result == MoveDialogBase.Result.HOUSEBOAT)
                    {
                        // If the size dialog fails, no lots are listed and no picker is shown.
                        // result stays HOUSEBOAT, so the next pass calls RunWithPickedLot with the
                        // previous lot id and size.
                        houseboatSizeDialogSuccess = ChangeHouseboatDialog.Show(false, ref houseboatSize, true);
                    }

                    if (houseboatSizeDialogSuccess)
                    {
                        foreach (Lot lot in LotManager.AllLots)
                        {
                            // If you're moving to a houseboat, add all available port lots as options.
                            // Otherwise, add all regular lots.
                            // Check if this lot is empty and if it is, check that its not a houseboat.
                            if (result == MoveDialogBase.Result.HOUSEBOAT)
                            {
                                if (lot.CommercialLotSubType == CommercialLotSubType.kEP10_Port && 
                                    lot.IsUnoccupiedPortLot())
                                {
                                    //If there are houseboats of a certain size left, 
                                    // they can move to this specific port.
                                    HouseboatInfo info = HouseboatUtils.GetInfo(houseboatSize);
                                    // Every unoccupied port lot gets the same price, taken from
                                    // the info for the chosen houseboat size.
                                    MovingToPortMapTagPickerLotInfo lotInfo = 
                                        new MovingToPortMapTagPickerLotInfo(lot, MapTagType.SelectPortLot, info.Price);
                                    lots.Add(lotInfo);
                                }                                
                            }
                            else if (lot.IsWorldLot == false && lot.IsResidentialLot && 
                                lot.ResidentialLotSubType != ResidentialLotSubType.kOlympicVillage)
                            {
                                // MapTags shouldn't be shown for an uncharted island marker
                                if (!UnchartedIslandMarker.DoesLotHaveUnchartedIslandMarker(lot))
                                {
                                    // Only apartment lots and lots with no household get through.
                                    // Among the latter, "occupied" below means the lot has lot
                                    // data or objects, not residents.
                                    if (lot.IsApartmentLot || lot.Household == null)
                                    {
                                        if (lot.IsApartmentLot)
                                        {
                                            // IsApartmentLot includes standard apartments but
                                            // also boarding houses which aren't considered
                                            // a proper home but which a sim can move to.
                                            if (result == MoveDialogBase.Result.SWITCH_HOME)
                                            {
                                                // Apartment lots are offered only for SWITCH_HOME,
                                                // and only when the lot has no household or its
                                                // household is not the one being moved.
                                                if (lot.Household == null || 
                                                    !model.HouseholdIsSource(lot.Household.HouseholdId))
                                                {
                                                    MapTagPickerLotInfo lotInfo = new MapTagPickerLotInfo(lot, MapTagType.SelectOtherLot);
                                                    lots.Add(lotInfo);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            bool isEmpty;
                                            // A lot is empty if the lot data is empty and no objects are on the lot.
                                            isEmpty = (World.LotIsEmpty(lot.LotId) && lot.IsLotEmptyFromObjects());
                                            // Per result: ACQUIRE_LOT lists empty lots only,
                                            // SWITCH_LOT lists both empty and built lots, and
                                            // SWITCH_HOME lists built lots and apartments but no
                                            // empty ones.
                                            if (isEmpty)
                                            {
                                                if (result != MoveDialogBase.Result.SWITCH_HOME)
                                                {
                                                    // For example, a lot costing 20000 with 15000
                                                    // available is tagged MoveToEmptyLot_Unaffordable.
                                                    MapTagPickerLotInfo lotInfo = (lot.Cost <= availableCash) ?
                                                        new MapTagPickerLotInfo(lot, MapTagType.MoveToEmptyLot) : new MapTagPickerLotInfo(lot, MapTagType.MoveToEmptyLot_Unaffordable);

                                                    lots.Add(lotInfo);
                                                }
                                            }
                                            else
                                            {
                                                if (result != MoveDialogBase.Result.ACQUIRE_LOT)
                                                {
                                                    MapTagPickerLotInfo lotInfo = (lot.Cost <= availableCash) ?
                                                        new MapTagPickerLotInfo(lot, MapTagType.MoveToOccupiedLot) : new MapTagPickerLotInfo(lot, MapTagType.MoveToOccupiedLot_Unaffordable);
                                                    lots.Add(lotInfo);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (houseboatSizeDialogSuccess)
                    {
                        IMapTagPickerInfo chosenItem = null;
                        if (houseboatSizeDialogSuccess)
                        {
                            // If the picker returns null, selectedLotId keeps its earlier value
                            // for the next pass.
                            chosenItem = MapTagPickerDialog.Show(lots, title, confirm, null,
                                                                 false, 0f, false, ref didSelectALot);
                        }
                        if (chosenItem != null)
                        {
                            selectedLotId = chosenItem.LotId;
                        }
                    }
                }
            } while ((result != MoveDialogBase.Result.STAY_PUT) && (result != MoveDialogBase.Result.CANCEL));
            // Event forwarding is restored and MoveDialog.Shutdown runs on every path that reaches
            // the loop.
            if (sceneWindow != null)
            {
                sceneWindow.StartForwardingEventsToGame();
            }
            MoveDialog.Shutdown();
            // STAY_PUT yields true and CANCEL yields false. These are the only results that end
            // the loop.
            return (result == MoveDialogBase.Result.STAY_PUT);
        }
        #endregion
    }
}
