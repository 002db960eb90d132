/*
 * Adapts a game Inventory to the IInventory interface. Each call resolves ObjectGuids to game
 * objects and forwards the query or change to the wrapped Inventory. A parallel list of
 * InventoryItemStack wrappers mirrors the inventory's stacks in display order. That list changes
 * only in StackModifiedCallback, which the Inventory invokes on stack events and which then raises
 * InventoryChanged for visible stacks. Positions used by callers count only non-hidden stacks, so
 * helpers translate between visible positions and list positions. The insert methods set
 * mInsertionIndex just before creating a stack, so the callback places the new wrapper there, and
 * then reset it.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.Gameplay.Utilities;
namespace Sims3.Gameplay
{
    [Persistable]
    public class InventoryModel : IPersistPostLoad, IInventory
    {
        #region persisted data
        Inventory mInventory; // the actual inventory
        #endregion //persisted data

        #region public properties
        public Inventory Inventory
        {
            get
            {
                return mInventory;
            }
        }
        #endregion  //public properties

        /// <summary>
        /// Visible position at which the next created stack's wrapper is placed; uint.MaxValue
        /// means append at the end. It is set only around CreateNewStack calls in the insert
        /// methods, and StackModifiedCallback advances it once for each stack created in between.
        /// </summary>
        uint mInsertionIndex = uint.MaxValue;
        /// <summary>
        /// List order is the display order, and the list includes hidden stacks, which the
        /// visible-index helpers skip.
        /// </summary>
        List<InventoryItemStack> mInventoryItemStacks = new List<InventoryItemStack>(); // a list of all the stacks in the inventory

        #region constructors/persist methods
        /// <summary>
        /// Leaves mInventory null; PersistPostLoad checks for that before hooking the callback.
        /// </summary>
        public InventoryModel()
        {
        }

        public InventoryModel(Inventory inventory)
        {
            mInventory = inventory;
            // Subscribing is what keeps mInventoryItemStacks in step, since wrappers are created
            // only from kStackCreated events delivered to StackModifiedCallback.
            mInventory.EventCallback += new InventoryEventCallback(this.StackModifiedCallback);
        }

        /// <summary>
        /// Drops every wrapper without touching the inventory itself; the model then lists no
        /// stacks until new kStackCreated events arrive.
        /// </summary>
        public void ClearInvalidItemStacks()
        {
            mInventoryItemStacks.Clear();
        }

        public void PersistPostLoad()
        {
            if (mInventory != null)
            {
                // The subscription is re-established after load and before PostLoad, so any stack
                // events PostLoad raises reach StackModifiedCallback.
                mInventory.EventCallback += new InventoryEventCallback(this.StackModifiedCallback);
                mInventory.PostLoad();
            }
        }
        #endregion

        #region Implementing IInventory
        #region Container stuff
        /*
         * external querying and modification of the inventory
         */

        /// <summary>
        /// In-game contents of the inventory.
        /// </summary>
        public List<IInventoryItemStack> InventoryItems
        {
            get
            {
                // Builds a fresh list on every read, in display order and without hidden stacks;
                // callers get a snapshot, not a live view.
                List<IInventoryItemStack> items = new List<IInventoryItemStack>();
                foreach (InventoryItemStack stack in mInventoryItemStacks)
                {
                    if (!stack.IsHidden)
                    {
                        items.Add(stack);
                    }
                }
                return items;
            }
        }

        public bool CanAddObjectToInventory(ObjectGuid objectGuid)
        {
            IGameObject gameObject = GameObject.GetObject<IGameObject>(objectGuid);
            if (gameObject != null)
            {
                return mInventory.CanAdd(gameObject);
            }
            return false;
        }

        public bool CanAddStackToInventory(IInventoryItemStack stack)
        {
            // Only the stack's top object is tested, standing in for the whole stack; an empty
            // stack gives false.
            IGameObject topObject = GameObject.GetObject<IGameObject>(stack.TopObject);
            if (topObject != null)
            {
                return mInventory.CanAdd(topObject);
            }
            return false;
        }

        public bool CanAddObjectToStack(ObjectGuid objectGuid, IInventoryItemStack stack)
        {
            IGameObject gameObject = GameObject.GetObject<IGameObject>(objectGuid);
            if (gameObject != null)
            {
                return mInventory.CanAddToStack(gameObject, stack.StackId);
            }
            return false;
        }

        public bool CanAddObjectsToStack(List<ObjectGuid> objectGuids, IInventoryItemStack stack)
        {
            List<IGameObject> objects = new List<IGameObject>();
            foreach (ObjectGuid guid in objectGuids)
            {
                objects.Add(GameObject.GetObject<IGameObject>(guid));
            }

            // An empty guid list gives false without asking the inventory.
            if (stack != null && objects.Count > 0)
            {
                return mInventory.CanAddToStack(objects, stack.StackId);
            }
            return false;
        }

        public bool CanAddNewStackToInventory(List<ObjectGuid> objectGuids)
        {
            if (objectGuids.Count > 0)
            {
                // Only the first object decides whether the new stack fits.
                IGameObject gameObject = GameObject.GetObject<IGameObject>(objectGuids[0]);
                return mInventory.CanAdd(gameObject);
            }
            return false;
        }

        public bool TryAddObjectToInventory(ObjectGuid objectGuid)
        {
            IGameObject gameObject = GameObject.GetObject<IGameObject>(objectGuid);
            if (gameObject != null)
            {
                // An object already held returns true without being added again.
                if (mInventory.Contains(gameObject))
                {
                    return true;
                }
                return mInventory.TryToAdd(gameObject);
            }
            return false;
        }

        public bool TryAddNewStackToInventory(List<ObjectGuid> objectGuids)
        {
            if (objectGuids.Count == 0)
            {
                return false;
            }

            IGameObject gameObject = GameObject.GetObject<IGameObject>(objectGuids[0]);
            // A first object that is missing or already held fails the whole request.
            if (gameObject == null || mInventory.Contains(gameObject))
            {
                return false;
            }

            List<IGameObject> objects = new List<IGameObject>(objectGuids.Count);
            objects.Add(gameObject);

            // Pop the first object off since we just added it
            objectGuids.RemoveAt(0);
            // Later guids that do not resolve are skipped rather than failing the call. The
            // RemoveAt above changes the caller's list, which no longer holds its first guid after
            // this call.
            foreach (ObjectGuid itemGuid in objectGuids)
            {
                gameObject = GameObject.GetObject<IGameObject>(itemGuid);
                if (gameObject != null)
                {
                    objects.Add(gameObject);
                }
            }


            return mInventory.TryToAddStack(objects);
        }

        public bool TryInsertObjectAt(ObjectGuid objectGuid, int index, bool combineStack)
        {
            IGameObject gameObject = GameObject.GetObject<IGameObject>(objectGuid);
            // Both count and index are in visible stacks.
            int count = CountStacks();
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= count)
            {
                // Out-of-range indices are clamped: combining targets the last visible stack, and
                // a new stack goes at the end. With 3 visible stacks, index 7 becomes 2 when
                // combining and 3 otherwise. With 0 stacks and combining, the index becomes -1 and
                // the call returns false.
                index = combineStack ? count - 1 : count;
            }

            if ((gameObject != null) && (0 <= index) && (index <= count))
            {
                if (combineStack)
                {
                    if (index < count)
                    {
                        InventoryItemStack stack = GetStackAtIndex(index);
                        return mInventory.TryToAddToStack(gameObject, stack.mStackNumber);
                    }
                }
                else
                {
                    // Tells StackModifiedCallback where to place the wrapper for the stack
                    // CreateNewStack makes. It is reset right after, so stacks created later by
                    // other paths are appended.
                    mInsertionIndex = (uint)index;
                    uint number = mInventory.CreateNewStack(gameObject);
                    mInsertionIndex = uint.MaxValue;
                    // A stack id of 0 is treated as failure.
                    return number != 0;
                }
            }

            return false;
        }

        public bool TryAddObjectToStack(ObjectGuid objGuid, IInventoryItemStack stack)
        {
            IGameObject gameObject = GameObject.GetObject<IGameObject>(objGuid);
            // A stack that is not this model's wrapper type is refused.
            InventoryItemStack invStack = stack as InventoryItemStack;
            if (gameObject != null && invStack != null)
            {
                return mInventory.TryToAddToStack(gameObject, invStack.mStackNumber);
            }
            return false;
        }

        /// <summary>
        /// Returns how many objects can go in. When combining, the limit is the room left in the
        /// target stack. If the objects are not already held, it is also capped by the free
        /// inventory space. A result of -1 means no limit was found. Example: a stack with capacity
        /// 10 holding 4 gives 6, and an inventory with capacity 20 holding 17 lowers that to 3.
        /// </summary>
        public int MaxInsertNewStackAt(List<ObjectGuid> objectGuids, int index, bool combineStack)
        {
            int count = CountStacks();
            int maxStackSize = -1;
            if (combineStack)
            {
                if (index >= count)
                    index = count - 1;

                if (index >= 0 && index <= count && index < count)
                {
                    InventoryItemStack invStack = GetStackAtIndex(index);
                    // A stack capacity of 0 or less leaves the result at -1, which means
                    // unbounded.
                    if (invStack.Capacity > 0)
                        maxStackSize = invStack.Capacity - invStack.Count;
                }
            }

            // A non-positive inventory Capacity leaves whatever limit the stack gave.
            if (Capacity > 0)
            {
                int remainingSpace = Capacity - Count;
                IGameObject gameObject = GameObject.GetObject<IGameObject>(objectGuids[0]);
                // Free space is checked only when the first object is not already in this
                // inventory.
                if (!mInventory.Contains(gameObject))
                {
                    if (remainingSpace < maxStackSize || maxStackSize == -1)
                        maxStackSize = remainingSpace;
                }
            }

            return maxStackSize;
        }

        public bool TryInsertNewStackAt(List<ObjectGuid> objectGuids, int index, bool combineStack)
        {
            // Refuses when the first object is already held. The loop below also refuses when any
            // guid does not resolve, whereas TryAddNewStackToInventory skips missing guids.
            IGameObject gameObject = GameObject.GetObject<IGameObject>(objectGuids[0]);
            if (mInventory.Contains(gameObject))
            {
                return false;
            }

            List<IGameObject> objects = new List<IGameObject>();
            foreach (ObjectGuid itemGuid in objectGuids)
            {
                gameObject = GameObject.GetObject<IGameObject>(itemGuid);
                if (gameObject == null)
                {
                    return false;
                }
                objects.Add(gameObject);
            }

            // Same clamping as TryInsertObjectAt: 0 stacks while combining ends as index -1 and
            // returns false.
            int count = CountStacks();
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= count)
            {
                index = combineStack ? count - 1 : count;
            }

            if ((0 <= index) && (index <= count))
            {
                if (combineStack)
                {
                    if (index < count)
                    {
                        InventoryItemStack stack = GetStackAtIndex(index);
                        return mInventory.TryToAddToStack(objects, stack.mStackNumber);
                    }
                }
                else
                {
                    // If CreateNewStack raises several kStackCreated events, the callback advances
                    // mInsertionIndex for each one, so the new stacks keep their order from this
                    // position.
                    mInsertionIndex = (uint)index;
                    uint stackId = mInventory.CreateNewStack(objects);
                    mInsertionIndex = uint.MaxValue;
                    return stackId != 0;
                }
            }

            return false;
        }

        public bool TryAddObjectsToStack(List<ObjectGuid> objectGuids, IInventoryItemStack stack)
        {
            InventoryItemStack invStack = stack as InventoryItemStack;

            List<IGameObject> objects = new List<IGameObject>();
            foreach (ObjectGuid guid in objectGuids)
            {
                objects.Add(GameObject.GetObject<IGameObject>(guid));
            }

            if (stack != null && objects.Count > 0)
            {
                return mInventory.TryToAddToStack(objects, invStack.mStackNumber);
            }
            return false;
        }

        public bool Contains(ObjectGuid objectGuid)
        {
            IGameObject gameObject = GameObject.GetObject<IGameObject>(objectGuid);
            if (gameObject != null)
            {
                return mInventory.Contains(gameObject);
            }
            return false;
        }

        /// <summary>
        /// True only if every guid resolves and is held; an empty list gives true.
        /// </summary>
        public bool Contains(List<ObjectGuid> objectGuids)
        {
            foreach (ObjectGuid guid in objectGuids)
            {
                IGameObject gameObject = GameObject.GetObject<IGameObject>(guid);
                if (gameObject == null || !mInventory.Contains(gameObject))
                {
                    return false;
                }
            }
            return true;
        }


        public bool TryRemoveObjectFromInventory(ObjectGuid objectGuid)
        {
            IGameObject gameObject = GameObject.GetObject<IGameObject>(objectGuid);
            if (gameObject != null)
            {

                // An object that is not held counts as already removed, so the call returns true.
                if (!mInventory.Contains(gameObject))
                {
                    return true;
                }

                return mInventory.TryToRemove(gameObject);
            }
            return false;
        }

        public bool TryRemoveObjectFromInventory(ObjectGuid objectGuid, bool addToScene)
        {
            IGameObject gameObject = GameObject.GetObject<IGameObject>(objectGuid);
            if (gameObject != null)
            {
                bool result = true;

                // addToScene goes only to TryToRemove; the AddToWorld call below depends on the
                // result alone, not on this flag.
                if (mInventory.Contains(gameObject))
                    result = mInventory.TryToRemove(gameObject, addToScene);

                // Adds the object to the world unless removal failed; an object not held is added too.
                if (result)
                    gameObject.AddToWorld();
                return result;
            }
            return false;
        }

        public bool TryRemoveStackFromInventory(IInventoryItemStack stack)
        {
            // Only stacks wrapped by this model are accepted; a foreign stack or a non-wrapper
            // stack gives false.
            if (!mInventoryItemStacks.Contains(stack as InventoryItemStack))
                return false;

            InventoryItemStack invStack = stack as InventoryItemStack;
            if (invStack != null)
            {
                return mInventory.TryToRemoveStack(invStack.mStackNumber);
            }
            return false;
        }

        public bool TryRemoveTopObjectFromStack(IInventoryItemStack stack)
        {
            if (!mInventoryItemStacks.Contains(stack as InventoryItemStack))
                return false;

            InventoryItemStack invStack = stack as InventoryItemStack;
            if (invStack != null)
            {
                return mInventory.TryToRemoveTopObject(invStack.mStackNumber);
            }
            return false;
        }

        public bool IsItemInUse(ObjectGuid objGuid)
        {
            IGameObject gameObject = GameObject.GetObject<IGameObject>(objGuid);
            // An unresolved guid reads as not in use.
            return (gameObject != null) && mInventory.GetInUse(gameObject);
        }

        public void SetItemInUse(ObjectGuid objGuid, bool inUse)
        {
            IGameObject gameObject = GameObject.GetObject<IGameObject>(objGuid);
            // An unresolved guid is ignored without any error.
            if (gameObject != null)
            {
                if (inUse)
                {
                    mInventory.SetInUse(gameObject);
                }
                else
                {
                    mInventory.SetNotInUse(gameObject);
                }
            }
        }

        public void SetStackInUse(uint stackNumber, bool inUse)
        {
            mInventory.SetStackInUse(stackNumber, inUse);
        }

        public string OwnerName
        {
            get
            {
                // For a shared fridge inventory, the name comes from the fridge currently open and
                // is empty if none is open. Other owners use their catalog name, and an owner that
                // is not a GameObject gives an empty string.
                SharedFridgeInventory sharedFridgeInventory = mInventory.Owner as SharedFridgeInventory;
                if (sharedFridgeInventory != null)
                {
                    if (sharedFridgeInventory.CurrOpenedFridge != null)
                    {
                        return sharedFridgeInventory.CurrOpenedFridge.CatalogName;
                    }
                }
                else
                {
                    GameObject gameObject = mInventory.Owner as GameObject;
                    if (gameObject != null)
                    {
                        return gameObject.CatalogName;
                    }
                }
                return string.Empty;
            }
        }

        public ObjectGuid Owner
        {
            get
            {
                return mInventory.Owner.ObjectId;
            }
        }

        public ThumbnailKey OwnerThumb
        {
            get
            {
                SharedFridgeInventory sharedFridgeInventory = mInventory.Owner as SharedFridgeInventory;
                if (sharedFridgeInventory != null)
                {
                    if (sharedFridgeInventory.CurrOpenedFridge != null)
                    {
                        ThumbnailKey key = sharedFridgeInventory.CurrOpenedFridge.GetThumbnailKey();
                        // The returned thumbnail is always set to the large size.
                        key.mSize = ThumbnailSize.Large;
                        return key;
                    }
                }
                else
                {
                    ThumbnailKey key = (mInventory.Owner as GameObject).GetThumbnailKey();
                    key.mSize = ThumbnailSize.Large;
                    return key;
                }
                // Reached only when a shared fridge inventory has no fridge open.
                return ThumbnailKey.kInvalidThumbnailKey;
            }
        }

        public UserToolUtils.UnparentingStyle UnparentingStyle
        {
            get
            {
                // This style is what ShouldAddChildren receives when children are gathered below.
                return mInventory.UnparentingStyle;
            }
            set
            {
                mInventory.UnparentingStyle = value;
            }
        }
        #endregion

        #region unparenting/deleting/destroying your children
        /// <summary>
        /// Collects the guids of everything held in parent's containment slots, depth first, with
        /// each object listed before its own children; parent itself is not included. An object's
        /// children are followed when it has no ItemComp, or when its ItemComp's ShouldAddChildren
        /// approves the current UnparentingStyle.
        /// </summary>
        public List<ObjectGuid> GetChildrenAsList(ObjectGuid parent)
        {
            List<ObjectGuid> children = new List<ObjectGuid>();
            IGameObject parentObject = parent.ObjectFromId<IGameObject>();
            if (parentObject == null)
            {
                // An unresolved parent yields an empty list.
                return children;
            }

            Sims3.Gameplay.ObjectComponents.ItemComponent itemComp = parentObject.ItemComp;
            if ((itemComp == null) || (itemComp != null) && itemComp.ShouldAddChildren(UnparentingStyle))
            {
                Slot[] containmentSlots = parentObject.GetContainmentSlots();
                foreach (Slot slot in containmentSlots)
                {
                    IGameObject child = parentObject.GetContainedObject(slot);
                    if (child != null)
                    {
                        GetChildrenAsStackRecursive(child, children);
                    }
                }
            }
            return children;
        }

        /// <summary>
        /// Objects implementing IUnparentableWhenInInventory are refused. For any other object,
        /// UnParent runs before the add, so if the add then fails the object remains unparented.
        /// </summary>
        public bool TryUnparentAndAddObjectToInventory(ObjectGuid objectGuid)
        {
            IGameObject gameObject = objectGuid.ObjectFromId<IGameObject>();
            if ((gameObject != null) && !(gameObject is IUnparentableWhenInInventory))
            {
                gameObject.UnParent();
                return TryAddObjectToInventory(objectGuid);
            }
            return false;
        }

        /// <summary>
        /// Unlike GetChildrenAsList, adds obj itself first and then recurses into its slots under
        /// the same ItemComp rule.
        /// </summary>
        private void GetChildrenAsStackRecursive(IGameObject obj, List<ObjectGuid> children)
        {
            children.Add(obj.ObjectId);
            Sims3.Gameplay.ObjectComponents.ItemComponent itemComp = obj.ItemComp;
            if ((itemComp == null) || (itemComp != null) && itemComp.ShouldAddChildren(UnparentingStyle))
            {
                Slot[] containmentSlots = obj.GetContainmentSlots();
                foreach (Slot slot in containmentSlots)
                {
                    IGameObject child = obj.GetContainedObject(slot);
                    if (child != null)
                    {
                        GetChildrenAsStackRecursive(child, children);
                    }
                }
            }
        }

        #endregion

        #region attributes
        public int Count
        {
            get
            {
                // Counts stored objects, not stacks; MaxInsertNewStackAt compares this value with
                // Capacity.
                return mInventory.NumItemsStored;
            }
        }
        public int Capacity
        {
            get
            {
                // MaxInsertNewStackAt treats a value of 0 or less as no limit.
                return mInventory.mMaxInventoryCapacity;
            }
        }
        public bool HeldBySim
        {
            get
            {
                return mInventory.HeldBySim;
            }
        }
        #endregion

        #region callbacks
        /// <summary>
        /// Raised by StackModifiedCallback after a stack event, unless the stack concerned is
        /// hidden.
        /// </summary>
        public event InventoryChangedCallback InventoryChanged;
        #endregion
        #endregion // Implementing IInventory

        #region helpers
        /// <summary>
        /// Linear search of the wrappers; gives null when no wrapper has that number.
        /// </summary>
        InventoryItemStack GetStackByNumber(uint stackNumber)
        {
            foreach (InventoryItemStack stack in mInventoryItemStacks)
            {
                if (stack.mStackNumber == stackNumber)
                {
                    return stack;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a visible position to its wrapper by skipping hidden stacks. With stacks [A, hidden
        /// H, B], index 1 returns B, and any index past the last visible stack returns null.
        /// </summary>
        InventoryItemStack GetStackAtIndex(int index)
        {
            foreach (InventoryItemStack stack in mInventoryItemStacks)
            {
                if (stack.IsHidden)
                {
                    continue;
                }
                else if (index == 0)
                {
                    return stack;
                }
                index--;
            }
            return null;
        }

        /// <summary>
        /// Same number as InventoryItems.Count, without building a list.
        /// </summary>
        int CountStacks()
        {
            int count = 0;
            foreach (InventoryItemStack stack in mInventoryItemStacks)
            {
                if (!stack.IsHidden)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Turns a visible position into a list position. For [A, hidden H, B] with index 1: A is
        /// visible, so index drops to 0 and count becomes 1; H is skipped and count becomes 2; B is
        /// visible with index 0, so the result is 2. An index at or past the visible count gives
        /// the list length, which appends.
        /// </summary>
        int ConvertIndexToAbsoluteIndex(uint index)
        {
            int count = 0;
            foreach (InventoryItemStack stack in mInventoryItemStacks)
            {
                if (!stack.IsHidden)
                {
                    if (index == 0)
                    {
                        return count;
                    }
                    index--;
                }
                count++; // Increment the count so we skip over the items we know are hidden when computing the absolute index position
            }
            return count;
        }
        #endregion //helpers

        #region modification handling/callback
        // Stack modified callback
        public void StackModifiedCallback(uint stackNumber, InventoryEvent inventoryEvent, IGameObject obj)
        {
            // isHidden is taken from the existing wrapper before the switch changes the list.
            bool isHidden = false;
            InventoryItemStack stack = GetStackByNumber(stackNumber);
            if (stack != null)
            {
                isHidden = stack.IsHidden;
            }
            switch (inventoryEvent)
            {
                case InventoryEvent.kStackCreated:
                    {
                        InventoryItemStack invStack = new InventoryItemStack(this, stackNumber);
                        // Check to see if somebody is doing an insert
                        if ((mInsertionIndex >= 0) && (mInsertionIndex <= CountStacks()))
                        {
                            // Converting the visible position to a list position keeps hidden
                            // stacks where they are relative to visible ones.
                            int index = ConvertIndexToAbsoluteIndex(mInsertionIndex);
                            mInventoryItemStacks.Insert(index, invStack);

                            // The inventory adds the new object first and then calls this function for it,
                            // so the insertion index is incremented to keep later stacks from being
                            // inserted ahead of earlier ones.
                            mInsertionIndex++;
                        }
                        else
                        {
                            // Reached when no insert is in progress, because uint.MaxValue exceeds
                            // any visible count.
                            mInventoryItemStacks.Add(invStack);
                        }
                        // A newly created hidden stack raises no InventoryChanged.
                        isHidden = invStack.IsHidden;
                        break;
                    }
                case InventoryEvent.kStackDeleted:
                    {
                        if (stack != null)
                        {
                            // A delete event for a stack without a wrapper changes nothing in the
                            // list, but still raises InventoryChanged because isHidden stays
                            // false.
                            mInventoryItemStacks.Remove(stack);
                        }
                        break;
                    }
            }

            // Tell the UI to redraw stuffs
            if ((InventoryChanged != null) && !isHidden)
            {
                InventoryChanged();
            }
        }

        #endregion modification handling/callback


        // The class is never actually exposed to the Sim UI. We give it back wrapped up as the interface type only.
        [Persistable]
        public class InventoryItemStack : IInventoryItemStack
        {
            public uint mStackNumber; // the stack number in the actual inventory
            InventoryModel mModel; // the model that can change this stack. We keep this for efficient callbacks.

            /// <summary>
            /// A capacity of 0 or less, including a stack whose top is missing, means unlimited and
            /// is reported as int.MaxValue. Example: capacity 8 holding 5 gives 3.
            /// </summary>
            public int NumSpacesAvailable
            {
                get
                {
                    if (Capacity <= 0)
                    {
                        return int.MaxValue;
                    }
                    else
                    {
                        return (Capacity - Count);
                    }
                }
            }

            public InventoryItemStack()
            {
            }

            public InventoryItemStack(InventoryModel model, uint stackNumber)
            {
                mModel = model;
                mStackNumber = stackNumber;
            }

            /// <summary>
            /// This and the properties below read live from the inventory by stack number; the
            /// wrapper caches none of the stack's contents.
            /// </summary>
            public List<ObjectGuid> StackObjects
            {
                get
                {
                    List<ObjectGuid> guids = new List<ObjectGuid>();
                    List<IGameObject> objects = mModel.mInventory.GetStackObjects(mStackNumber, false);

                    foreach (IGameObject item in objects)
                    {
                        guids.Add(item.ObjectId);
                    }
                    return guids;
                }
            }

            public ObjectGuid TopObject
            {
                get
                {
                    IGameObject obj = mModel.mInventory.GetStackTop(mStackNumber);
                    if (obj != null)
                    {
                        return obj.ObjectId;
                    }
                    // An empty stack reports InvalidObjectGuid.
                    return ObjectGuid.InvalidObjectGuid;
                }
            }

            public int Count
            {
                get
                {
                    return mModel.mInventory.GetStackCount(mStackNumber);
                }
            }

            public bool InUse
            {
                get
                {
                    return mModel.mInventory.GetStackInUse(mStackNumber);
                }
            }

            public string ItemName
            {
                get
                {
                    IGameObject gameObject = mModel.mInventory.GetStackTop(mStackNumber);
                    if (gameObject != null)
                    {
                        return gameObject.GetLocalizedName();
                    }
                    return string.Empty;
                }
            }

            public bool IsHidden
            {
                get
                {
                    return mModel.mInventory.GetStackHidden(mStackNumber);
                }
            }

            public int Capacity
            {
                get
                {
                    // Capacity comes from the top object's stack capacity and is 0 when the stack
                    // has no top, which NumSpacesAvailable reads as unlimited.
                    IGameObject gameObject = mModel.mInventory.GetStackTop(mStackNumber);
                    if (gameObject != null)
                    {
                        return gameObject.GetStackCapacity();
                    }
                    return 0;
                }
            }

            public uint StackId
            {
                get
                {
                    return mStackNumber;
                }
            }

            public string StackTooltip
            {
                get
                {
                    IGameObject gameObject = mModel.mInventory.GetStackTop(mStackNumber);
                    if (gameObject != null)
                    {
                        return gameObject.GetLocalizedNameForInventoryStack();
                    }
                    // Gives null rather than the empty string that ItemName uses.
                    return null;
                }
            }

            public void GetExpandedStackInfo(out List<ExpandedStackItem> items)
            {
                // The inventory fills items directly for this stack number.
                mModel.mInventory.GetStackExpandedInfo(mStackNumber, out items);
            }
        }
    }
}
