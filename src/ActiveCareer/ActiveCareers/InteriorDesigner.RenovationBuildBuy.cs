/*
 * Tracks one renovation contract while the designer sim is in build/buy mode, then scores the
 * finished work and turns the score into a localized report. OnEnterBuildBuy installs UI-tick,
 * hand-tool, family-funds and family-inventory hooks, and OnExitBuildBuy removes them, restores
 * the saved funds callbacks and puts moved items back, so the two must run as a pair. While the
 * hooks are active, build/buy spending and refunds go to the contract balance mBalance through
 * ChangeBalance rather than to household funds. Hand-tool and inventory events record an Action
 * per touched object. GenerateReport adds up every reflection-found Metric method into
 * mReportTotalScore, and GenerateReportTns reads that score to pick tone, bonus and wording.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.InteriorDesigner;
using Sims3.UI.Store;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public partial class InteriorDesigner : PortfolioActiveCareer
    {
        #region Renovation

        /// <summary>
        /// The Renovation class represents a contract for performing a renovation at a
        /// given lot for one household or two households.  There is one Renovation instance
        /// for each renovation contract, which can be multi-week now.
        /// </summary>
        public partial class Renovation : Job, IRenovationModel
        {
            /// <summary>
            /// Marks build/buy as active and fills in a missing secondary client. Only when the
            /// renovation lot is the active lot does it install the hooks; OnExitBuildBuy later
            /// removes them without checking which lot is active.
            /// </summary>
            internal void OnEnterBuildBuy()
            {
                EnteredBuildBuy = true;
                if (mSecondaryClient == null)
                {
                    // The secondary client is filled only if still unset, from the primary
                    // client's partner's CreatedSim, so it can stay null when there is no partner
                    // or no created sim.
                    if (mPrimaryClient.Partner != null)
                    {
                        mSecondaryClient = mPrimaryClient.Partner.CreatedSim;
                    }
                }

                // Every hook below is installed only for the active lot, so a renovation on
                // another lot records nothing while build/buy is open.
                if (LotManager.ActiveLot == Lot)
                {
                    // Vehicles standing on this lot but owned by another lot's household are put
                    // into the inventory of whichever sim of that household has the vehicle
                    // reserved; vehicles owned by this lot, or by a lot with no household, are
                    // left alone.
                    foreach (Vehicle item in Queries.GetObjects<Vehicle>(Lot))
                    {
                        Lot itemOwnerLot = item.GetOwnerLot();
                        if (itemOwnerLot != Lot && itemOwnerLot.Household != null)
                        {
                            foreach (Sim sim2 in itemOwnerLot.Household.Sims)
                            {
                                if (sim2.GetReservedVehicle() == item)
                                {
                                    sim2.Inventory.TryToAdd(item);
                                }
                            }
                        }
                    }

                    // Must come before the inventory hook is attached, so that moving the sim's
                    // items into the family inventory is not counted by Inventory_EventCallback as
                    // a balance change.
                    MoveItemsFromSimInventoryToFamilyInventory();

                    // UiTick runs on every scene-window tick and diffs the room and pool state
                    // against the last values it saw.
                    UIManager.GetSceneWindow().Tick += UiTick;

                    Sims3.SimIFace.World.OnHandToolPickupCallback += World_OnHandToolPickupCallback;
                    Sims3.SimIFace.World.OnHandToolEditCallback += World_OnHandToolEditCallback;
                    Sims3.SimIFace.World.OnHandToolSoldCallback += World_OnHandToolSoldCallback;

                    // The previous callback is saved before it is replaced, not chained, so while
                    // build/buy is open all charges go through the contract balance and
                    // OnExitBuildBuy can put the original back.
                    mOldFamilyFundsMakeChangeCallback = Sims3.SimIFace.World.FamilyFundsMakeChangeCallback;
                    Sims3.SimIFace.World.FamilyFundsMakeChangeCallback = World_FamilyFundsMakeChangeEventHandler;

                    mOldFamilyFundsQueryAvailableCallback = Sims3.SimIFace.World.FamilyFundsQueryAvailableCallback;
                    Sims3.SimIFace.World.FamilyFundsQueryAvailableCallback = World_FamilyFundsQueryAvailableEventHandler;

                    // The same null chain guards the unsubscription on exit, so the add and the
                    // remove always match.
                    if (mSim != null && mSim.Household != null && mSim.Household.SharedFamilyInventory != null &&
                        mSim.Household.SharedFamilyInventory.Inventory != null)
                    {
                        mSim.Household.SharedFamilyInventory.Inventory.EventCallback += Inventory_EventCallback;
                    }
                }
            }

            /// <summary>
            /// Tears down in roughly the reverse order of OnEnterBuildBuy. Removing an event
            /// handler that was never added is a no-op in .NET, so the unsubscriptions are harmless
            /// when the lot was not active on entry.
            /// </summary>
            internal void OnExitBuildBuy()
            {
                EnteredBuildBuy = false;

                SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
                if (sceneWindow != null)
                {
                    UIManager.GetSceneWindow().Tick -= UiTick;
                }

                Sims3.SimIFace.World.OnHandToolPickupCallback -= World_OnHandToolPickupCallback;
                Sims3.SimIFace.World.OnHandToolEditCallback -= World_OnHandToolEditCallback;
                Sims3.SimIFace.World.OnHandToolSoldCallback -= World_OnHandToolSoldCallback;

                Sims3.SimIFace.World.FamilyFundsMakeChangeCallback = mOldFamilyFundsMakeChangeCallback;
                Sims3.SimIFace.World.FamilyFundsQueryAvailableCallback = mOldFamilyFundsQueryAvailableCallback;

                if (mSim != null && mSim.Household != null && mSim.Household.SharedFamilyInventory != null &&
                    mSim.Household.SharedFamilyInventory.Inventory != null)
                {
                    mSim.Household.SharedFamilyInventory.Inventory.EventCallback -= Inventory_EventCallback;
                }

                // Tints are cleared before items are handed back, once build/buy is no longer
                // being edited.
                ClearObjectTints();

                // Owner lots are assigned to owned items already placed in the world first. The
                // returned set then only holds items still sitting in the family inventory.
                SetOwnerLotOfObjectsPlacedFromFamilyInventory();
                ReturnItemsFromFamilyInventoryToSimInventory();

                // Each recorded Action is canonicalized once build/buy closes, so later scoring
                // sees the final state of its item.
                foreach (Action action in mActions)
                {
                    action.CanonicalizeItem();
                }

                // When the flag is set, the completion interaction on the renovation lot is pushed
                // as a user-directed continuation for the designer sim.
                if (mPushCompleteOnExitBuildBuy)
                {
                    InteractionInstance instance = CompleteRenovation.Singleton.CreateInstance(Lot, mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false,
                                                                                               true);
                    mSim.InteractionQueue.PushAsContinuation(instance, true);
                }
            }

            /// <summary>
            /// Items whose Action origin is Owned, meaning they came from the family inventory,
            /// take the lot they now stand on as their owner lot. Owned items still in an inventory
            /// and any non-Owned items are not changed.
            /// </summary>
            private void SetOwnerLotOfObjectsPlacedFromFamilyInventory()
            {
                foreach (Action action in mActions)
                {
                    if (action.Origin == Origin.Owned)
                    {
                        if (action.Item.InWorld)
                        {
                            action.Item.SetOwnerLot(action.Item.LotCurrent);
                        }
                    }
                }
            }

            /// <summary>
            /// Each item except those of type IPhoneCell, IPortfolioDigital or Cane is removed from
            /// the sim's inventory and offered to the shared family inventory. An item the family
            /// inventory refuses goes back to the sim and is not recorded, so
            /// ReturnItemsFromFamilyInventoryToSimInventory never touches it.
            /// </summary>
            private void MoveItemsFromSimInventoryToFamilyInventory()
            {
                foreach (GameObject item in mSim.Inventory.FindAll<GameObject>(true))
                {
                    // The add is tried only after a successful removal, so an item never sits in
                    // both inventories.
                    if (!((item is IPhoneCell) || (item is IPortfolioDigital) || (item is Cane)) &&
                        mSim.Inventory.TryToRemove(item))
                    {
                        if (mSim.Household.SharedFamilyInventory.Inventory.TryToAdd(item))
                        {
                            mObjectsMovedToFamilyInventory.Add(item);
                        }
                        else
                        {
                            mSim.Inventory.TryToAdd(item);
                        }
                    }
                }
            }

            /// <summary>
            /// Returns only recorded items that still exist and still sit in the family inventory;
            /// items placed, sold or destroyed during build/buy stay where they are. If the sim's
            /// inventory refuses an item, it goes back to the family inventory. The list is cleared
            /// afterwards, so no item is returned twice.
            /// </summary>
            private void ReturnItemsFromFamilyInventoryToSimInventory()
            {
                foreach (GameObject obj2 in mObjectsMovedToFamilyInventory)
                {
                    if (!obj2.HasBeenDestroyed)
                    {
                        if (((mSim.Household != null) &&
                             (obj2.ItemComp.InventoryParent == mSim.Household.SharedFamilyInventory.Inventory)) &&
                            mSim.Household.SharedFamilyInventory.Inventory.TryToRemove(obj2))
                        {
                            if (!mSim.Inventory.TryToAdd(obj2))
                            {
                                mSim.Household.SharedFamilyInventory.Inventory.TryToAdd(obj2);
                            }
                        }
                    }
                }
                mObjectsMovedToFamilyInventory.Clear();
            }

            /// <summary>
            /// Does real work only on every 11th tick, because the counter must exceed 10 before it
            /// resets, and it skips ticks while a user tool is busy. For each NewRoom, NewPool or
            /// EnlargePool requirement it compares the current state with the last seen state and
            /// calls the matching callback once per unit of change.
            /// </summary>
            private void UiTick(WindowBase sender, UIEventArgs eventArgs)
            {
                mTickCount++;
                if (mTickCount > 10)
                {
                    mTickCount = 0;
                    if (!UserToolUtils.IsUserToolBusy())
                    {
                        foreach (Requirement requirement in GetRequirements())
                        {
                            if (requirement.TaskId == TaskId.NewRoom)
                            {
                                int num = CountRooms();
                                // A negative previous count means not yet compared, so the first
                                // comparison uses the room count taken at the start of the
                                // contract. Example: initial 3, now 5 gives RoomAdded twice, and
                                // the previous count becomes 5.
                                if (mPreviousRoomCount < 0)
                                {
                                    mPreviousRoomCount = mInitialRoomCount;
                                }
                                if (num > mPreviousRoomCount)
                                {
                                    while (mPreviousRoomCount < num)
                                    {
                                        requirement.RoomAdded();
                                        mPreviousRoomCount++;
                                    }
                                }
                                else if (num < mPreviousRoomCount)
                                {
                                    while (mPreviousRoomCount > num)
                                    {
                                        requirement.RoomRemoved();
                                        mPreviousRoomCount--;
                                    }
                                }
                            }

                            if (requirement.TaskId == TaskId.NewPool
                                || requirement.TaskId == TaskId.EnlargePool)
                            {
                                // Pool count and total pool size are tracked separately. Example:
                                // initial sizes [10, 20] (count 2, sum 30) and now [10, 25, 5]
                                // (count 3, sum 40) give one PoolAdded and ten PoolEnlarged calls.
                                List<int> newPoolSizes = GetPoolSizes();

                                // A null list means no comparison yet, so the baseline comes from
                                // the initial sizes. Only the count and the sum are compared
                                // later; the stored list is just replaced.
                                if (mPreviousPoolSizes == null)
                                {
                                    mPreviousPoolSizes = mInitialPoolSizes;
                                    mPreviousPoolSize = Sum(mInitialPoolSizes);
                                    mPreviousPoolCount = mInitialPoolSizes.Count;
                                }

                                int newPoolCount = newPoolSizes.Count;
                                int newSize = Sum(newPoolSizes);

                                if (newPoolCount > mPreviousPoolCount)
                                {
                                    while (mPreviousPoolCount < newPoolCount)
                                    {
                                        requirement.PoolAdded();
                                        mPreviousPoolCount++;
                                    }
                                }
                                else if (newPoolCount < mPreviousPoolCount)
                                {
                                    while (mPreviousPoolCount > newPoolCount)
                                    {
                                        requirement.PoolRemoved();
                                        mPreviousPoolCount--;
                                    }
                                }

                                if (newSize > mPreviousPoolSize)
                                {
                                    while (mPreviousPoolSize < newSize)
                                    {
                                        requirement.PoolEnlarged();
                                        mPreviousPoolSize++;
                                    }
                                }
                                else if (newSize < mPreviousPoolSize)
                                {
                                    while (mPreviousPoolSize > newSize)
                                    {
                                        requirement.PoolShrunk();
                                        mPreviousPoolSize--;
                                    }
                                }
                                mPreviousPoolSizes = newPoolSizes;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Adds the values in order; an empty sequence gives 0.
            /// </summary>
            public static int Sum(IEnumerable<int> list)
            {
                int sum = 0;
                foreach (int item in list)
                {
                    sum += item;
                }
                return sum;
            }

            /// <summary>
            /// Records where a picked-up object came from. On PutDown, an object still in the
            /// family inventory becomes Owned/RemovedFromFamilyInventory and any other becomes
            /// Existed/Grabbed. InitialPlacement and CopyBottomPlaceList mean a new purchase,
            /// recorded as Bought/Created. Other pickup types and unknown object ids are ignored,
            /// and unlike the edit and sold handlers this one does not call FireModelUpdated.
            /// </summary>
            private void World_OnHandToolPickupCallback(object sender, Sims3.SimIFace.World.HandToolEventArgs eventArgs)
            {
                Sims3.SimIFace.World.HandToolPickupEventArgs handToolPickupEventArgs =
                    (Sims3.SimIFace.World.HandToolPickupEventArgs)eventArgs;
                GameObject @object = GetObject(handToolPickupEventArgs.ObjectId);
                if (@object != null)
                {
                    switch (handToolPickupEventArgs.PickupType)
                    {
                        case Sims3.SimIFace.ePickupTypeHandTool.PutDown:
                        {
                            // The membership test runs while the callback fires, so it decides
                            // origin by whether the object is still listed in the family inventory
                            // at that moment.
                            if (FamilyInventory.Contains(@object.ObjectId))
                            {
                                UpdateOrCreateAction(@object, Origin.Owned,
                                                     ActionType.RemovedFromFamilyInventory);
                            }
                            else
                            {
                                UpdateOrCreateAction(@object, Origin.Existed,
                                                     ActionType.Grabbed);
                            }
                        }
                            break;
                        case Sims3.SimIFace.ePickupTypeHandTool.InitialPlacement:
                        case Sims3.SimIFace.ePickupTypeHandTool.CopyBottomPlaceList:
                        {
                            UpdateOrCreateAction(@object, Origin.Bought,
                                                 ActionType.Created);
                        }
                            break;
                    }
                }
            }

            /// <summary>
            /// Only Rotate and Sold change the records: Rotate marks the object as Moved, and Sold
            /// marks only objects that already have an Action. The listed cosmetic and duplicate
            /// edits record nothing. FireModelUpdated runs even when the object id is unknown.
            /// </summary>
            private void World_OnHandToolEditCallback(object sender, Sims3.SimIFace.World.HandToolEventArgs eventArgs)
            {
                Sims3.SimIFace.World.HandToolEditEventArgs handToolEditEventArgs =
                    (Sims3.SimIFace.World.HandToolEditEventArgs)eventArgs;
                GameObject @object = GetObject(handToolEditEventArgs.ObjectId);
                if (@object != null)
                {
                    switch (handToolEditEventArgs.EditType)
                    {
                        case Sims3.SimIFace.World.eEditTypeHandTool.Rotate:
                        {
                            UpdateAction(@object, ActionType.Moved);
                            break;
                        }
                        case Sims3.SimIFace.World.eEditTypeHandTool.Recolor:
                        case Sims3.SimIFace.World.eEditTypeHandTool.ColorRecycled:
                        case Sims3.SimIFace.World.eEditTypeHandTool.Duplicated:
                        case Sims3.SimIFace.World.eEditTypeHandTool.Flipped:
                        case Sims3.SimIFace.World.eEditTypeHandTool.Folded:
                        case Sims3.SimIFace.World.eEditTypeHandTool.Linked:
                        case Sims3.SimIFace.World.eEditTypeHandTool.Repaired:
                        {
                            break;
                        }
                        case Sims3.SimIFace.World.eEditTypeHandTool.Sold:
                        {
                            Action action;
                            if (TryGetAction(@object, out action))
                            {
                                UpdateAction(@object, ActionType.Sold);
                            }
                        }
                            break;
                    }
                }

                FireModelUpdated();
            }

            /// <summary>
            /// Same rule as the Sold edit case: only objects that already have an Action are marked
            /// Sold. Reservations are refreshed either way.
            /// </summary>
            private void World_OnHandToolSoldCallback(object sender, Sims3.SimIFace.World.HandToolEventArgs eventArgs)
            {
                GameObject obj2 = GetObject(eventArgs.ObjectId);
                Action action;
                if ((obj2 != null) &&
                    TryGetAction(obj2, out action))
                {
                    UpdateAction(obj2, ActionType.Sold);
                }
                FireModelUpdated();
            }

            /// <summary>
            /// Replaces the build/buy charge callback. The amount goes straight to ChangeBalance,
            /// which returns true in every case, so this handler never refuses a charge itself.
            /// </summary>
            private bool World_FamilyFundsMakeChangeEventHandler(object sender,
                                                                 Sims3.SimIFace.World.FamilyFundsMakeChangeEventArgs args)
            {
                int delta = args.Amount;

                return ChangeBalance(delta);
            }

            /// <summary>
            /// Tells build/buy how much can be spent: the contract balance alone, or the balance
            /// plus household funds when over-budget spending is allowed. Example: balance 500 and
            /// household funds 2000 give 2500 or 500.
            /// </summary>
            private int World_FamilyFundsQueryAvailableEventHandler(object sender, EventArgs eventArgs)
            {
                if (kAllowPlayerToUseFamilyFundsToGoOverBudget)
                {
                    return mBalance + mSim.FamilyFunds;
                }
                else
                {
                    return mBalance;
                }
            }

            /// <summary>
            /// Keeps mDebitToFamilyFunds equal to how far the balance is below zero, as a zero or
            /// negative number, and charges the household the difference between the new and old
            /// debit. Example: balance 100, delta -150 charges -50 and leaves debit -50 and balance
            /// -50. A later delta +80 brings the balance to 30, refunds +50 and resets the debit to
            /// 0. mBalance changes by delta in every case.
            /// </summary>
            private bool ChangeBalance(int delta)
            {
                if (mBalance + delta < 0)
                {
                    if (kAllowPlayerToUseFamilyFundsToGoOverBudget)
                    {
                        int newDebitToFamilyFunds = mBalance + delta;
                        ChangeFamilyFunds(newDebitToFamilyFunds - mDebitToFamilyFunds);
                        mDebitToFamilyFunds = newDebitToFamilyFunds;
                    }
                }
                else if (mDebitToFamilyFunds != 0)
                {
                    if (kAllowPlayerToUseFamilyFundsToGoOverBudget)
                    {
                        int newDebitToFamilyFunds = 0;
                        ChangeFamilyFunds(newDebitToFamilyFunds - mDebitToFamilyFunds);
                        mDebitToFamilyFunds = newDebitToFamilyFunds;
                    }
                }

                // After the balance changes, build/buy is told to re-query available funds, which
                // calls World_FamilyFundsQueryAvailableEventHandler again.
                mBalance += delta;
                Responder.Instance.BuildBuyModel.OnAvailableFundsChanged();

                FireModelUpdated();

                return true;
            }

            /// <summary>
            /// Applies the same rule as ChangeBalance without side effects. It returns false only
            /// when the balance would drop below zero and either over-budget spending is off or
            /// household funds cannot cover the shortfall.
            /// </summary>
            private bool CouldChangeBalance(int delta)
            {
                if (mBalance + delta < 0)
                {
                    if (kAllowPlayerToUseFamilyFundsToGoOverBudget)
                    {
                        // With a negative delta this is the balance plus the delta. Example:
                        // balance 100 and delta -150 give -50, which is checked against household
                        // funds.
                        int extraFundsRequiredBeyondBalance = mBalance + delta;
                        if (mSim.FamilyFunds + extraFundsRequiredBeyondBalance < 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Build/buy asks whether an object may go into the family inventory. An id with no
            /// GameObject is allowed, and a known object is allowed only if it has an Action with
            /// Owned origin. Bought, pre-existing and untracked objects are refused.
            /// </summary>
            public bool CanAddObjectToFamilyInventory(ObjectGuid objectGuid)
            {
                GameObject obj2 = GetObject(objectGuid);
                if (obj2 != null)
                {
                    Action action;
                    if (!TryGetAction(obj2, out action))
                    {
                        return false;
                    }
                    return (action.Origin == Origin.Owned);
                }
                return true;
            }

            /// <summary>
            /// Applies family-inventory changes to tracked Owned items only. Stacking one back
            /// credits the contract balance with its effective value and charges household funds
            /// the same amount, and removing one reverses that. Example: an owned item worth 50 put
            /// back gives balance +50 and household -50. The object is cast to GameObject, so each
            /// inventory event is expected to carry one.
            /// </summary>
            private void Inventory_EventCallback(uint stackNumber, InventoryEvent inventoryEvent, IGameObject iobj)
            {
                GameObject obj2 = (GameObject)iobj;
                Action action = null;
                switch (inventoryEvent)
                {
                    case InventoryEvent.kStackCreated:
                    case InventoryEvent.kStackAddedTo:
                    {
                        if (!TryGetAction(obj2, out action))
                        {
                            break;
                        }
                        if (action.Origin != Origin.Owned)
                        {
                            break;
                        }
                        UpdateAction(obj2, ActionType.PlacedInFamilyInventory);
                        ChangeBalanceAndFamilyFunds(GetOwnedObjectEffectiveValue(obj2));
                        break;
                    }
                    case InventoryEvent.kStackRemovedFrom:
                    {
                        if (!TryGetAction(obj2, out action))
                        {
                            break;
                        }
                        if (action.Origin != Origin.Owned)
                        {
                            break;
                        }
                        ChangeBalanceAndFamilyFunds(-GetOwnedObjectEffectiveValue(obj2));
                        break;
                    }
                    // Deletion only reverses the credit when the item was already marked Sold, so
                    // selling from the family inventory takes back the value it added to the
                    // balance.
                    case InventoryEvent.kStackDeleted:
                    {
                        if (TryGetAction(obj2, out action))
                        {
                            if (action.Origin != Origin.Owned)
                            {
                                break;
                            }
                            if (action.Change == ActionType.Sold)
                            {
                                ChangeBalanceAndFamilyFunds(-GetOwnedObjectEffectiveValue(obj2));
                            }
                        }
                        break;
                    }
                }
            }

            /// <summary>
            /// Moves value between the household and the contract: the balance rises by value and
            /// household funds fall by it. ChangeBalance may also adjust household funds itself
            /// when the balance crosses zero.
            /// </summary>
            private void ChangeBalanceAndFamilyFunds(int value)
            {
                ChangeBalance(value);
                ChangeFamilyFunds(-value);
            }

            /// <summary>
            /// Gives the object's Value, plus bonuses only from career level
            /// kLevelToGetHomemadeObjectBonus upward and only for objects with an Action. The
            /// homemade and personal bonuses are added independently, so an item that is both gets
            /// Value plus both constants. The score from ScoreSpecialItemHomemade is ignored here.
            /// </summary>
            private int GetOwnedObjectEffectiveValue(GameObject obj)
            {
                int ownedObjectEffectiveValue = 0;

                if (Occupation.Level >= kLevelToGetHomemadeObjectBonus)
                {
                    // Give extra money for homemade stuff.
                    Action action;
                    if (TryGetAction(obj, out action))
                    {
                        float score;
                        bool isHomeMade;
                        bool isPersonal;

                        ScoreSpecialItemHomemade(action, out score, out isHomeMade, out isPersonal);

                        if (isHomeMade)
                        {
                            ownedObjectEffectiveValue += kHomemadeObjectBonusSimoleonsAwardedPerHomeMadeObject;
                        }

                        if (isPersonal)
                        {
                            ownedObjectEffectiveValue += kHomemadeObjectBonusSimoleonsAwardedPerPersonalObject;
                        }
                    }
                }

                return obj.Value + ownedObjectEffectiveValue;
            }

            /// <summary>
            /// Changes household funds through ModifyFunds and shows the before/after change in
            /// whichever of buy or build mode is active. In neither mode the funds still change but
            /// nothing is shown.
            /// </summary>
            private void ChangeFamilyFunds(int delta)
            {
                int before = mSim.FamilyFunds;
                mSim.ModifyFunds(delta);
                int after = mSim.FamilyFunds;
                if (GameStates.IsBuyState)
                {
                    BuyController.ShowHouseholdFundsChanged(before, after);
                }
                else if (GameStates.IsBuildState)
                {
                    BuildController.ShowHouseholdFundsChanged(before, after);
                }
            }

            /// <summary>
            /// Recomputes which family-inventory items are marked in use. Any item whose Value
            /// could not be paid under CouldChangeBalance is set in use and kept in mReservedItems,
            /// and any reserved item that has become affordable is released. Example: with
            /// over-budget off, an item worth 150 at balance 100 is reserved and is released once
            /// the balance reaches 150. OnUpdate is raised afterwards.
            /// </summary>
            private void FireModelUpdated()
            {
                foreach (GameObject obj2 in mSim.Household.SharedFamilyInventory.Inventory.FindAll<GameObject>(true))
                {
                    if (!CouldChangeBalance(-(obj2).Value))
                    {
                        mSim.Household.SharedFamilyInventory.Inventory.SetInUse(obj2);
                        mReservedItems.Add(obj2);
                    }
                }
                // Loops over a snapshot so entries can be removed from mReservedItems inside the
                // loop.
                foreach (GameObject obj3 in mReservedItems.ToArray())
                {
                    if (CouldChangeBalance(-(obj3).Value))
                    {
                        mSim.Household.SharedFamilyInventory.Inventory.SetNotInUse(obj3);
                        mReservedItems.Remove(obj3);
                    }
                }

                if (OnUpdate != null)
                {
                    OnUpdate();
                }
            }

            /// <summary>
            /// Puts every report field back to its starting value; GenerateReport calls it first so
            /// repeated scoring does not build on an earlier run.
            /// </summary>
            private void ResetReportInfo()
            {
                mReportTotalScore = kReportStartingScore;
                mLocalizedMissingObjectNames.Clear();
                mHighestContributingTrait = TraitNames.Unknown;
                mHighestContributingTraitContribution = 0;
                mBiggestPenalizingTrait = TraitNames.Unknown;
                mBiggestPenalizingTraitContribution = 0;
                mBonusAwarded = 0;

                mbSpecialDecorativeObjectsUsed = false;
                mbSpecialHandmadeObjectsUsed = false;
                mbSpecialPersonalizedObjectsUsed = false;
                mbSlotsWereObstructed = false;
                mbBrokenObjectsPlaced = false;
                mbDirtyObjectsPlaced = false;
                mbRoomsLeftUnfurnished = false;
            }

            /// <summary>
            /// Fetches the fee (the XP output is ignored), sets mReportTone from the total score
            /// and chooses the bonus, then builds the report paragraphs. A score exactly equal to
            /// either tone threshold counts as Neutral.
            /// </summary>
            private string GenerateReportTns()
            {
                float temp;
                Occupation.TryGetXpAndCash(Id, out temp, out mFee);

                if (mReportTotalScore < kReportToneThresholdBad)
                {
                    mReportTone = ReportTone.Bad;
                }
                else if (mReportTotalScore > kReportToneThresholdGreat)
                {
                    mReportTone = ReportTone.Great;
                }
                else
                {
                    mReportTone = ReportTone.Neutral;
                }

                // Scans the thresholds from the last index down and takes the bonus at the first
                // threshold the score strictly exceeds. Example: thresholds [10, 20, 30] and score
                // 25 give kReportBonusAmount[1]. If none is exceeded, mBonusAwarded keeps its
                // earlier value.
                for (int i = kReportThresholdToGetBonus.Length - 1; i >= 0; i--)
                {
                    if (mReportTotalScore > kReportThresholdToGetBonus[i])
                    {
                        mBonusAwarded = kReportBonusAmount[i];
                        break;
                    }
                }

                StringBuilder sb = new StringBuilder();

                sb.AppendLine(LocalizeReportString(mPrimaryClient, "Preamble" + mReportTone));
                sb.AppendLine();

                // Once an earlier paragraph or sentence has been written, later keys take their
                // "Also" form, so the wording can refer back to it.
                string also = "";
                string slotReport = "";
                if (mLocalizedMissingObjectNames.Count > 0)
                {
                    sb.AppendLine(LocalizeReportMissingRequirementPreamble(mPrimaryClient, Id));
                    foreach (string name in mLocalizedMissingObjectNames)
                    {
                        sb.AppendLine(LocalizeString(mPrimaryClient, "BulletItem", name));
                    }
                    sb.AppendLine();
                    also = "Also";
                }
                // Obstructed slots, broken objects and dirty objects are merged into one
                // paragraph. Each new sentence is joined to the text so far with the
                // "TwoSentences" key, so obstructed plus dirty gives TwoSentences(ObstructedSlots,
                // DirtyObjectsAlso).
                if (mbSlotsWereObstructed)
                {
                    string temp3 = LocalizeReportString(mPrimaryClient, "ObstructedSlots" + also);
                    if (string.IsNullOrEmpty(slotReport))
                    {
                        slotReport = temp3;
                    }
                    else
                    {
                        slotReport = LocalizeReportString(mPrimaryClient, "TwoSentences", slotReport, temp3);
                    }
                    also = "Also";
                }
                if (mbBrokenObjectsPlaced)
                {
                    string temp3 = LocalizeReportString(mPrimaryClient, "BrokenObjects" + also);
                    if (string.IsNullOrEmpty(slotReport))
                    {
                        slotReport = temp3;
                    }
                    else
                    {
                        slotReport = LocalizeReportString(mPrimaryClient, "TwoSentences", slotReport, temp3);
                    }
                    also = "Also";
                }

                if (mbDirtyObjectsPlaced)
                {
                    string temp3 = LocalizeReportString(mPrimaryClient, "DirtyObjects" + also);
                    if (string.IsNullOrEmpty(slotReport))
                    {
                        slotReport = temp3;
                    }
                    else
                    {
                        slotReport = LocalizeReportString(mPrimaryClient, "TwoSentences", slotReport, temp3);
                    }
                    also = "Also";
                }

                if (!string.IsNullOrEmpty(slotReport))
                {
                    sb.AppendLine(slotReport);
                    sb.AppendLine();
                }

                if (mbRoomsLeftUnfurnished)
                {
                    sb.AppendLine(LocalizeReportString(mPrimaryClient, "UnfinishedRoom"));
                    sb.AppendLine();
                }

                // Tones at or above Neutral get a praise paragraph: the top trait line, then at
                // most one special-object line chosen in the order personalized, handmade,
                // decorative. A Bad tone shows the most penalizing trait instead, if one was
                // found.
                if (mReportTone >= ReportTone.Neutral)
                {
                    // The suffix is reset here, so the praise paragraph's wording does not depend
                    // on problems reported above it.
                    also = "";
                    string detail = "";
                    if (mHighestContributingTrait != TraitNames.Unknown)
                    {
                        detail += LocalizeReportString(mPrimaryClient, mHighestContributingTrait, mHighestContributingTraitOwner);
                        also = "Also";
                    }
                    if (mbSpecialPersonalizedObjectsUsed)
                    {
                        detail += LocalizeReportString(mPrimaryClient, "SpecialPersonalizedObjects" + also);
                    }
                    else if (mbSpecialHandmadeObjectsUsed)
                    {
                        detail += LocalizeReportString(mPrimaryClient, "SpecialHandmadeObjects" + also);
                    }
                    else if (mbSpecialDecorativeObjectsUsed)
                    {
                        detail += LocalizeReportString(mPrimaryClient, "SpecialDecorativeObjects" + also);
                    }
                    if (!string.IsNullOrEmpty(detail))
                    {
                        sb.AppendLine(detail);
                        sb.AppendLine();
                    }
                }
                else if (mBiggestPenalizingTrait != TraitNames.Unknown)
                {
                    sb.AppendLine(LocalizeReportString(mPrimaryClient, mBiggestPenalizingTrait, mBiggestPenalizingTraitOwner));
                    sb.AppendLine();
                }

                sb.AppendLine(LocalizeReportString(mPrimaryClient, "Postscript" + mReportTone));
                sb.AppendLine();

                // Both keys receive the same arguments (fee plus bonus, fee, bonus); only the key
                // changes when a bonus was earned.
                if (mBonusAwarded > 0)
                {
                    sb.AppendLine(LocalizeReportString(mPrimaryClient, "EarnedSimoleonsWithBonus", mSim, mFee + mBonusAwarded, mFee, mBonusAwarded));
                }
                else
                {
                    sb.AppendLine(LocalizeReportString(mPrimaryClient, "EarnedSimoleons", mSim, mFee + mBonusAwarded, mFee, mBonusAwarded));
                }

                return sb.ToString();
            }

            /// <summary>
            /// Generate a boss report.
            /// </summary>
            /// <returns>The tone of the report, depending on the score.</returns>

            public ReportTone GenerateReport()
            {
                // Scores without showing the per-metric notification.
                return GenerateReport(false);
            }

            /// <summary>
            /// Filter used by Lot.GetObjects to pick out doors that are not open.
            /// </summary>
            private static bool IsClosed(NonAnimatedDoor door)
            {
                return (!door.IsOpen);
            }

            /// <summary>
            /// Adds portals to closed doors and refreshes the lot's object cache before scoring,
            /// then removes them and refreshes again afterwards, so the metrics run with those
            /// portals present. Each scoring Action's contribution is reset to 0 before the metrics
            /// run, and the chosen tone is returned.
            /// </summary>
            public ReportTone GenerateReport(bool displayDebugTNS)
            {
                ResetReportInfo();

                List<NonAnimatedDoor> closedDoors = Lot.GetObjects<NonAnimatedDoor>(IsClosed);
                foreach (NonAnimatedDoor door in closedDoors)
                {
                    door.PortalComponent.AddPortals();
                }
                Lot.RefreshObjectCacheUsers();

                foreach (Action action in ScoringActions)
                {
                    action.ScoreContribution = 0;
                }
                // Every non-public instance method whose name starts with "Metric" is run with no
                // arguments and its result cast to float. The list is sorted by name, so metrics
                // always run, and totals accumulate, in the same order.
                List<MethodInfo> methodInfos = new List<MethodInfo>(typeof(Renovation).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic));
                List<FieldInfo> fields = new List<FieldInfo>(typeof(Renovation).GetFields(BindingFlags.Static | BindingFlags.Public));

                methodInfos.Sort(SortByMethodName);

                string runningMetricTotals = string.Empty;
                foreach (MethodInfo info in methodInfos)
                {
                    if (!info.Name.StartsWith("Metric"))
                    {
                        continue;
                    }
                    bool isTraitMetric = info.Name.StartsWith("Metric_Trait_");

                    // The key is the text after the last underscore, lowercased; for example
                    // "Metric_Trait_Foo" gives "foo". Public static fields whose lowercase names
                    // contain the key are listed, minus their first seven characters, only for the
                    // per-metric message.
                    string lookupKey = info.Name.Substring(info.Name.LastIndexOf('_') + 1).ToLowerInvariant();
                    string uselessDebugMessage = "";

                    foreach (FieldInfo fieldInfo in fields)
                    {
                        if (fieldInfo.Name.ToLowerInvariant().Contains(lookupKey))
                        {
                            if (string.IsNullOrEmpty(uselessDebugMessage))
                            {
                                uselessDebugMessage = fieldInfo.Name.Substring(7);
                            }
                            else
                            {
                                uselessDebugMessage += ", " + fieldInfo.Name.Substring(7);
                            }
                        }
                    }

                    try
                    {
                        // Any exception from the call or the float cast lands in the empty catch,
                        // so that metric adds nothing and scoring moves on to the next one.
                        float value = (float)info.Invoke(this, null);

                        string extra = string.Empty;

                        if (!string.IsNullOrEmpty(uselessDebugMessage))
                        {
                            extra = uselessDebugMessage + "\n";
                        }

                        string metricDebugMessage = string.Format("Metric: {0}\n{1:0.00}\n{2}", info.Name.Substring("Metric_".Length), value, extra);

                        TraitNames trait;
                        // A trait metric counts only if its key parses, ignoring case, to a
                        // TraitNames value held by either client; otherwise its value is zeroed
                        // and not added. A trait metric whose key does not parse falls to the else
                        // branch and is added like a normal metric.
                        if (isTraitMetric &&
                            ParserFunctions.TryParseEnum<TraitNames>(lookupKey, out trait, TraitNames.Unknown, true))
                        {
                            bool ownedByPrimary = mPrimaryClient.TraitManager.HasElement(trait);
                            bool ownedBySecondary = mSecondaryClient != null && mSecondaryClient.TraitManager.HasElement(trait);

                            if (ownedByPrimary || ownedBySecondary)
                            {
                                // Both trackers start at 0 and use strict comparisons, so only
                                // positive values can become the top trait and only negative ones
                                // the penalizing trait. On ties the earlier name-sorted metric is
                                // kept. When both clients have the trait, the secondary client is
                                // named as its owner.
                                if (value > mHighestContributingTraitContribution)
                                {
                                    mHighestContributingTrait = trait;
                                    mHighestContributingTraitContribution = value;
                                    if (ownedBySecondary)
                                    {
                                        mHighestContributingTraitOwner = mSecondaryClient;
                                    }
                                    else
                                    {
                                        mHighestContributingTraitOwner = mPrimaryClient;
                                    }
                                }

                                if (value < mBiggestPenalizingTraitContribution)
                                {
                                    mBiggestPenalizingTrait = trait;
                                    mBiggestPenalizingTraitContribution = value;
                                    if (ownedBySecondary)
                                    {
                                        mBiggestPenalizingTraitOwner = mSecondaryClient;
                                    }
                                    else
                                    {
                                        mBiggestPenalizingTraitOwner = mPrimaryClient;
                                    }
                                }

                                mReportTotalScore += value;
                            }
                            else
                            {
                                value = 0.0f;
                            }
                        }
                        else
                        {
                            mReportTotalScore += value;
                        }

                        // Only nonzero metrics appear in the running-total notification.
                        if (displayDebugTNS && value != 0.0)
                        {
                            if (!string.IsNullOrEmpty(runningMetricTotals))
                            {
                                runningMetricTotals += "\n\n";
                            }
                            runningMetricTotals += string.Format("{0}RunningTotal: {1:0.00}", metricDebugMessage, mReportTotalScore);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (displayDebugTNS && !string.IsNullOrEmpty(runningMetricTotals))
                {
                    StyledNotification.Show(new StyledNotification.Format(runningMetricTotals, StyledNotification.NotificationStyle.kSystemMessage));
                }

                // Called for its side effects on tone, fee and bonus; the text is thrown away here
                // and rebuilt by ShowReportTns.
                GenerateReportTns();

                foreach (NonAnimatedDoor door in closedDoors)
                {
                    door.PortalComponent.RemovePortals();
                }
                Lot.RefreshObjectCacheUsers();

                return mReportTone;
            }

            /// <summary>
            /// Rebuilds the report from the stored score and flags, so GenerateReport must have run
            /// first for the text to reflect the current lot.
            /// </summary>
            public void ShowReportTns()
            {
                string report = GenerateReportTns();

                ShowTns(report, mReportTone);
            }

            /// <summary>
            /// A Bad tone uses the negative dialog style and every other tone the positive one. The
            /// notification is attached to the primary client.
            /// </summary>
            private void ShowTns(string report, ReportTone reportTone)
            {
                StyledNotification.Format format = new StyledNotification.Format();
                format.mText = report;
                format.mCloseable = true;
                format.mObject1 = mPrimaryClient.ObjectId;
                if (reportTone == ReportTone.Bad)
                {
                    format.mStyle = StyledNotification.NotificationStyle.kDialogNegative;
                }
                else
                {
                    format.mStyle = StyledNotification.NotificationStyle.kDialogPositive;
                }
                format.mConnectionType = StyledNotification.ConnectionType.kObject1;
                StyledNotification.Show(format);
            }

            /// <summary>
            /// String.Compare without a comparison type sorts using the current culture.
            /// </summary>
            private int SortByMethodName(MethodInfo a, MethodInfo b)
            {
                return String.Compare(a.Name, b.Name);
            }
        }
        #endregion
    }
}
