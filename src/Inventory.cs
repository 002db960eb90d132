/*
 * Keeps a game object's inventory as numbered stacks of items. An object is checked against the
 * owner's type and the free capacity, then put into a stack it can join or into a new one. It is
 * taken out of the world, flagged as in an inventory and linked to this inventory, and each add or
 * remove is reported through EventCallback with a stack event. Removal reverses those steps and
 * puts the object back in the scene. After loading, PostLoad registers each inventory, and
 * UpdateInventoryDataStructure then runs once to drop dead entries, move older flat-list items
 * into stacks and re-sync the UI model. ExportContent and ImportContent save and restore the items
 * and the capacity.
 */
namespace Sims3.Gameplay
{
	using System;
	using System.Collections.Generic;
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.Autonomy;
	using Sims3.Gameplay.Controllers;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.EventSystem;
	using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.Objects;
	using Sims3.Gameplay.Objects.Alchemy;
	using Sims3.Gameplay.Objects.FoodObjects;
	using Sims3.Gameplay.Objects.Gardening;
	using Sims3.Gameplay.Objects.Miscellaneous;
	using Sims3.Gameplay.ObjectComponents;
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace;
	using Sims3.SimIFace.CAS;
	using Sims3.SimIFace.CustomContent;
	using Sims3.SimIFace.Enums;
	using Sims3.UI;
	using Sims3.UI.CAS;
	using Sims3.UI.GameEntry;
	using Sims3.UI.Hud;
	using Urnstone = Sims3.Gameplay.Objects.Urnstone;

	[Persistable]
	public class Inventory : IDisposable, IExportableContent
	{
		/// <summary>
		/// Stack number 0 means "no stack". GetStack treats it as a request to open a new stack,
		/// and lookups return it when nothing is found. Real ids start at 1 from
		/// mStackNumberCounter.
		/// </summary>
		public const uint kStackIdInvalid = 0;
		/// <summary>
		/// Property keys under which ExportContent writes, and ImportContent reads, the item handle
		/// array and the capacity.
		/// </summary>
		const uint kHashItems = 0x804459AB;
		const uint kHashMaxCapacity = 0x086C4285;

		/// <summary>
		/// Called with the stack number, the InventoryEvent and the object after each add and
		/// remove and each item in-use change. When it is null, CallEventCallbacks does nothing.
		/// </summary>
		public InventoryEventCallback EventCallback;
		public CommodityInteractionMap CommodityInteractionMap;

		/// <summary>
		/// When set, ValidForThisInventory accepts any object that is not
		/// ICanNotAddToFamilyInventory and skips the type and item component checks. CanAdd still
		/// enforces free space.
		/// </summary>
		public bool IgnoreInventoryValidation;
		/// <summary>
		/// Passed to ItemComponent.ShouldAddChildren to decide whether objects slotted into an
		/// added object come into this inventory with it.
		/// </summary>
		public UserToolUtils.UnparentingStyle UnparentingStyle;

		/// <summary>
		/// Maximum number of items across all stacks. A value of 0 means unlimited, because
		/// NumSpacesAvailable then returns int.MaxValue.
		/// </summary>
		public int mMaxInventoryCapacity;

		public IGameObject Owner;

		/// <summary>
		/// Flat item list from older saved data. FixMyDataStructure moves its items into stacks and
		/// then sets it to null, so it is null after the load pass.
		/// </summary>
		List<InventoryItem> mInventoryItems;

		// Static to hold all inventories for updates
		static List<Inventory> sInventoryList;
		/// <summary>
		/// Stacks keyed by stack number. An emptied stack is removed from here, and many lookups
		/// read List[0] with no check, so every stored stack is expected to hold at least one item.
		/// </summary>
		Dictionary<uint, InventoryStack> mItems = new Dictionary<uint, InventoryStack>();
		List<Type> mValidTypes = new List<Type>();
		Dictionary<BuffNames, int> mBuffCounters = new Dictionary<BuffNames, int>();
		/// <summary>
		/// Next stack number to hand out. GenerateNewStackId returns the current value and then
		/// increments it, so new ids start at 1 and stay away from kStackIdInvalid.
		/// </summary>
		uint mStackNumberCounter = 1;

		/// <summary>
		/// Sets up only the commodity map. Owner stays null.
		/// </summary>
		private Inventory() {
			CommodityInteractionMap = new CommodityInteractionMap(this, "Inventory");
		}

		public Inventory(IGameObject owner) {
			CommodityInteractionMap = new CommodityInteractionMap(this, "Inventory");
			Owner = owner;
		}

		/// <summary>
		/// A capacity of 0 leaves the inventory unlimited.
		/// </summary>
		public Inventory(IGameObject owner, int capacity)
			: this(owner) {
			mMaxInventoryCapacity = capacity;
		}

		~Inventory() {
			Dispose(true);
		}

		public virtual void Dispose() {
			Dispose(false);
		}

		/// <summary>
		/// Shared by the finalizer (true) and Dispose (false). It destroys every item and disposes
		/// the commodity map once, because the map is set to null afterwards. On the explicit path
		/// it also suppresses finalization so this work is not repeated.
		/// </summary>
		void Dispose(bool bFromDtor) {
			DestroyItems();
			if (CommodityInteractionMap != null) {
				CommodityInteractionMap.Dispose();
				CommodityInteractionMap = null;
			}

			if (bFromDtor == false) {
				GC.SuppressFinalize(this);
			}

		}
		/// <summary>
		/// Adds this inventory to the static list that UpdateInventoryDataStructure repairs. The
		/// list is created on first use.
		/// </summary>
		public void PostLoad() {
			if (sInventoryList == null) {
				sInventoryList = new List<Inventory>();
			}

			sInventoryList.Add(this);
		}

		/// <summary>
		/// For every registered inventory, in order: remove dead stack entries, drop or migrate the
		/// legacy flat list, then re-home items whose ItemComp points to another inventory. Setting
		/// sInventoryList to null at the end makes a second call do nothing until PostLoad
		/// registers inventories again.
		/// </summary>
		public static void UpdateInventoryDataStructure() {
			if (sInventoryList == null) {
				return;
			}

			foreach (Inventory inventory in sInventoryList) {
				inventory.RemoveDeadItems();

				// An empty legacy list is simply dropped. A non-empty one is migrated into stacks.
				if (inventory.mInventoryItems != null) {
					if (inventory.mInventoryItems.Count == 0) {
						inventory.mInventoryItems = null;
					}
					else {
						inventory.FixMyDataStructure();
					}
				}

				inventory.MakeChildrenParentConsistent();
			}

			sInventoryList = null;
		}

		/// <summary>
		/// Objects whose ItemComp.InventoryParent is not this inventory are collected first and
		/// handled after the loop, because changing mItems inside the foreach would break the
		/// enumeration. Each one is force-removed and added back, which sets its parent to this
		/// inventory. If the add fails, the object is destroyed. Items with no object or no
		/// ItemComp are left alone.
		/// </summary>
		void MakeChildrenParentConsistent() {
			List<IGameObject> guids = null;

			foreach (InventoryStack stack in mItems.Values) {
				if (stack.List == null) {
					continue;
				}

				foreach (InventoryItem item in stack.List) {
					IGameObject obj = item.Object;
					if (obj == null) {
						continue;
					}

					ItemComponent ic = obj.ItemComp;
					if (ic == null) {
						continue;
					}

					if (ic.InventoryParent != this) {
						Lazy.Add(ref guids, obj);
					}
				}
			}

			if (guids != null) {
				foreach (IGameObject gameObject in guids) {
					RemoveByForce(gameObject);
					if (!TryToAdd(gameObject)) {
						gameObject.Destroy();
					}
				}
			}
		}

		/// <summary>
		/// Walks each stack with a manual index so that RemoveAt does not skip the next item; i
		/// advances only when an item is kept. Entries are dropped when they are null, have no
		/// object, have an invalid object id, or hold an AttractionGift.
		/// </summary>
		void RemoveDeadItems() {
			List<uint> removalList = new List<uint>();

			foreach (KeyValuePair<uint, InventoryStack> pair in mItems) {

				ListSorted<InventoryItem> items = pair.Value.List;
				int i = 0;
				while (i < items.Count) {
					InventoryItem item = items[i];
					if (item == null || item.Object == null || !SimIFace.Objects.IsValid(item.Object.ObjectId)) {
						items.RemoveAt(i);
					}
					else {
						if (item.Object is Objects.Misc.AttractionGift) {
							items.RemoveAt(i);
						}
						else {
							i++;
						}
					}
				}

				// Emptied stacks are collected here and removed after the loop, because mItems
				// cannot change while it is being enumerated.
				if (items.Count == 0) {
					removalList.Add(pair.Key);
				}

			}

			foreach (uint id in removalList) {
				mItems.Remove(id);
			}
		}

		/// <summary>
		/// Replays mItems into the owner's UI model: each stack's first item is sent as
		/// kStackCreated and the rest as kStackAddedTo. It then moves each valid legacy item into
		/// stacks. It needs Owner.InventoryComp with a UI model, and non-empty stacks, which
		/// RemoveDeadItems has already ensured.
		/// </summary>
		void FixMyDataStructure() {
			InventoryModel inventoryUIModel = Owner.InventoryComp.InventoryUIModel;
			inventoryUIModel.ClearInvalidItemStacks();

			foreach (KeyValuePair<uint, InventoryStack> pair in mItems) {

				ListSorted<InventoryItem> items = pair.Value.List;
				inventoryUIModel.StackModifiedCallback(pair.Key, InventoryEvent.kStackCreated, items[0].Object);

				for (int i = 1; i < items.Count; i++) {
					inventoryUIModel.StackModifiedCallback(pair.Key, InventoryEvent.kStackAddedTo, items[i].Object);
				}

			}

			foreach (InventoryItem item in mInventoryItems) {
				if (item == null || item.Object == null || !SimIFace.Objects.IsValid(item.Object.ObjectId)) {
					continue;
				}

				// The item component's buff and parent link are released first so that TryToAdd
				// can set them up again from a clean state.
				ItemCompRemoval(false, item.Object);

				if (item.Object is IPhoneCell) {
					// No Refunds, Refunds.
					item.Object.Destroy();
				}
				else {
					// testPurge is false, so re-adding into an NPC Sim's inventory here does not
					// destroy the item.
					TryToAdd(item.Object, false);
				}
			}

			mInventoryItems = null;
		}

		public override string ToString() {
			if (Owner != null) {
				return "Inventory of " + Owner.ToString();
			}
			else {
				return base.ToString();
			}
		}

		/// <summary>
		/// Counts stacks, not items. This still tells whether any item is stored, because emptied
		/// stacks are removed.
		/// </summary>
		public bool IsEmpty {
			get {
				return mItems.Count == 0;
			}
		}

		/// <summary>
		/// Sums the item count of every stack on each read. NumSpacesAvailable reads it on every
		/// capacity check.
		/// </summary>
		public int NumItemsStored {
			get {
				int num = 0;
				foreach (InventoryStack s in mItems.Values) {
					num += s.List.Count;
				}
				return num;
			}
		}

		/// <summary>
		/// Returns the live dictionary itself. Changes made through it bypass events, buffs and
		/// item component links.
		/// </summary>
		public Dictionary<uint, InventoryStack> InventoryItems {
			get {
				return mItems;
			}
		}

		/// <summary>
		/// True when the owner is a Sim. Otherwise it follows the owner's own InventoryParent
		/// upwards, so an object inside an object inside a Sim's inventory also counts. Owner must
		/// not be null.
		/// </summary>
		public bool HeldBySim {
			get {
				if (Owner is Sim) {
					return true;
				}

				if (Owner.ItemComp == null || Owner.ItemComp.InventoryParent == null) {
					return false;
				}

				return Owner.ItemComp.InventoryParent.HeldBySim;
			}
		}

		/// <summary>
		/// Stack capacity is not considered here; FindValidStack handles that when choosing a
		/// stack.
		/// </summary>
		public bool CanAdd(IGameObject obj) {

			if (!ValidForThisInventory(obj))
				return false;

			if (NumSpacesAvailable <= 0) {
				return false;
			}

			return true;
		}

		public bool TryToAdd(IGameObject obj) {
			return TryToAdd(obj, true);
		}

		public bool TryToAddTemporary(IGameObject obj) {
			return TryToAdd(obj, false);
		}

		/// <summary>
		/// Joins the first stack that has room, or passes kStackIdInvalid so GetStack opens a new
		/// stack. With testPurge true, an NPC Sim's inventory destroys the object instead of
		/// storing it, and this still returns true.
		/// </summary>
		private bool TryToAdd(IGameObject obj, bool testPurge) {
			if (CanAdd(obj)) {
				uint stackNum = FindValidStack(obj);
				AddInternal(obj, stackNum, testPurge);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Adds a list whose objects are assumed to stack with its first one, and needs room for
		/// all of them. The list must hold at least one object. Stacks are capped at the first
		/// object's GetStackCapacity; for example, with a cap of 5, an existing stack of 3 and 6
		/// new objects, 2 fill that stack and the recursive call puts 4 into a new stack. Objects
		/// moved in a split are removed from the caller's list.
		/// </summary>
		public bool TryToAddStack(List<IGameObject> stack) {
			IGameObject firstObj = stack[0];
			int capacity = firstObj.GetStackCapacity();
			if (ValidForThisInventory(firstObj) && NumSpacesAvailable >= stack.Count) {
				// For these owners CanStack never joins distinct objects, so each object gets its
				// own new stack.
				if (Owner is IHasObjectInventoryInteractions) {
					foreach (IGameObject obj in stack) {
						AddInternal(obj, 0, false);
					}
				}
				else {
					uint stackNum = FindValidStack(firstObj);
					int spaceInStackForNewItems = capacity;
					if (stackNum != 0) {
						InventoryStack invStack = GetStack(ref stackNum);
						spaceInStackForNewItems = capacity - invStack.List.Count;
					}

					// A split is needed only when stacks have a cap (capacity > 0) and the
					// incoming objects exceed the room left in the chosen stack.
					if (capacity > 0 && spaceInStackForNewItems < stack.Count) {
						List<IGameObject> decomposedStack = new List<IGameObject>();
						for (; spaceInStackForNewItems > 0; --spaceInStackForNewItems) {
							decomposedStack.Add(stack[0]);
							stack.RemoveAt(0);
						}

						AddInternal(decomposedStack, stackNum);

						return TryToAddStack(stack);
					}

					AddInternal(stack, stackNum);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// If the object cannot be stored, it is placed in the world near the owner instead.
		/// Objects with an invalid id are ignored.
		/// </summary>
		public void ForceAdd(IGameObject obj) {
			if (SimIFace.Objects.IsValid(obj.ObjectId)) {
				if (!TryToAdd(obj)) {
					World.FindGoodLocationParams parameters = new World.FindGoodLocationParams(Owner.Position);
					GlobalFunctions.PlaceAtGoodLocation(obj, parameters, true);
				}
			}
		}

		/// <summary>
		/// Always opens a new stack instead of joining an existing one. Returns the new stack
		/// number, or kStackIdInvalid when CanAdd refuses.
		/// </summary>
		public uint CreateNewStack(IGameObject obj) {
			if (CanAdd(obj)) {
				return AddInternal(obj, 0, true);
			}
			else {
				return kStackIdInvalid;
			}
		}

		/// <summary>
		/// Checks only the first object's validity and the total free space, then puts all the
		/// objects into one new stack, each with testPurge true.
		/// </summary>
		public uint CreateNewStack(List<IGameObject> initialItems) {
			if (ValidForThisInventory(initialItems[0]) && NumSpacesAvailable >= initialItems.Count) {
				uint stackNum = AddInternal(initialItems, kStackIdInvalid);
				return stackNum;
			}
			else {
				return kStackIdInvalid;
			}
		}

		/// <summary>
		/// Moves an object from one inventory to another.  If the destination inventory can't
		/// take the object, then the object is put back into the original inventory.
		/// </summary>
		/// <param name="obj">The object to move.</param>
		/// <returns>True if the object was moved, false otherwise.</returns>
		public bool TryToMove(IGameObject obj) {
			ItemComponent itemComp = obj.ItemComp;
			// Uses the object's ItemComp parent, or the household shared inventory for objects
			// without one. An object that is in no inventory is simply added.
			Inventory sourceInventory = ParentInventory(obj);

			bool removed = true;
			if (sourceInventory != null) {
				// TryToRemove puts the object back in the scene; TryToAdd then takes it out again.
				removed = sourceInventory.TryToRemove(obj);
			}

			if (removed) {
				bool added = false;

				added = TryToAdd(obj);

				// When the target refuses, the object goes back to its source. TryToAdd picks the
				// stack again, so it may end up in a different stack than before.
				if (added == false && sourceInventory != null) {
					sourceInventory.TryToAdd(obj);
				}

				return added;
			}

			return false;
		}

		/// <summary>
		/// Compares against the stack's top object. An unknown stack number gives null, and
		/// CanStack returns false for null. The per-stack capacity is not checked.
		/// </summary>
		public bool CanAddToStack(IGameObject obj, uint stackNumber) {
			if (!CanStack(obj, GetStackTop(stackNumber))) {
				return false;
			}
			else if (NumSpacesAvailable <= 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// An empty list always passes. Otherwise the list must stack with its own first element,
		/// that element must stack with the target stack's top, and free space must cover the whole
		/// list.
		/// </summary>
		public bool CanAddToStack(List<IGameObject> stack, uint stackNumber) {
			if (stack.Count == 0) {
				return true;
			}

			if (false == IsValidStack(stack)) {
				return false;
			}

			if (false == CanStack(stack[0], GetStackTop(stackNumber))) {
				return false;
			}
			else if (NumSpacesAvailable < stack.Count) {
				return false;
			}

			return true;
		}

		public bool TryToAddToStack(IGameObject obj, uint stackNumber) {
			if (CanAddToStack(obj, stackNumber)) {
				AddInternal(obj, stackNumber, true);
				return true;
			}

			return false;
		}

		public bool TryToAddToStack(List<IGameObject> objects, uint stackNumber) {
			if (CanAddToStack(objects, stackNumber)) {
				AddInternal(objects, stackNumber);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Each element is compared with the first one only, not with every other element.
		/// </summary>
		bool IsValidStack(List<IGameObject> objects) {
			IGameObject bottom = objects[0];

			for (int i = 1; i < objects.Count; ++i) {
				if (false == CanStack(bottom, objects[i])) {
					return false;
				}
			}

			return true;
		}

		bool IsValidStack(ListSorted<InventoryItem> items) {
			IGameObject bottom = items[0].Object;
			for (int i = 1; i < items.Count; i++) {
				if (false == CanStack(bottom, items[i].Object)) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// An unknown stack number gives an empty list.
		/// </summary>
		public List<IGameObject> GetStackObjects(uint stackNumber, bool checkInUse) {
			List<IGameObject> objList = new List<IGameObject>();
			InventoryStack stack;
			if (mItems.TryGetValue(stackNumber, out stack)) {
				// If the stack is checked, don't return items inside stacks.
				// If the stack is unchecked, only return items that aren't checked.
				if (checkInUse && stack.InUse) {
					return objList;
				}

				foreach (InventoryItem item in stack.List) {
					if (!checkInUse || !item.InUse) {
						objList.Add(item.Object);
					}
				}
			}

			return objList;
		}

		/// <summary>
		/// Returns the stack's first item, or null for an unknown stack number.
		/// </summary>
		public IGameObject GetStackTop(uint stackNumber) {
			InventoryStack stack;
			if (mItems.TryGetValue(stackNumber, out stack)) {
				return stack.List[0].Object;
			}

			return null;
		}

		public int GetStackCount(uint stackNumber) {
			InventoryStack stack;
			if (mItems.TryGetValue(stackNumber, out stack)) {
				return stack.List.Count;
			}

			return 0;
		}

		/// <summary>
		/// A stack counts as in use when its own flag is set or any item in it is.
		/// </summary>
		public bool GetStackInUse(uint stackNumber) {
			InventoryStack stack;
			if (mItems.TryGetValue(stackNumber, out stack)) {
				if (stack.InUse) {
					return true;
				}

				foreach (InventoryItem item in stack.List) {
					if (item.InUse) {
						return true;
					}
				}

				return false;
			}
			else {
				return false;
			}
		}

		public bool GetStackHidden(uint stackNumber) {
			InventoryStack stack;
			if (mItems.TryGetValue(stackNumber, out stack)) {
				return stack.Hidden;
			}
			else {
				return false;
			}
		}

		public void SetStackHidden(uint stackNumber, bool isHidden) {
			InventoryStack stack;
			if (mItems.TryGetValue(stackNumber, out stack)) {
				stack.Hidden = isHidden;
			}
		}

		/// <summary>
		/// Sets only the stack flag and raises no event. The items keep their own InUse flags.
		/// </summary>
		public void SetStackInUse(uint stackNumber, bool inUse) {
			InventoryStack stack;
			if (mItems.TryGetValue(stackNumber, out stack)) {
				stack.InUse = inUse;
			}
		}

		public void GetStackExpandedInfo(uint stackNumber, out List<ExpandedStackItem> items) {
			items = new List<ExpandedStackItem>();
			InventoryStack stack;
			if (mItems.TryGetValue(stackNumber, out stack)) {
				foreach (InventoryItem invItem in stack.List) {
					ExpandedStackItem item = new ExpandedStackItem();
					item.Guid = invItem.Object.ObjectId;
					item.InUse = invItem.InUse;
					items.Add(item);
				}
			}
		}

		public List<IGameObject> GetTopStackItems() {
			return GetTopStackItems(false);
		}

		/// <summary>
		/// Returns one object per stack: the first item, or, with checkInUse, the first item not in
		/// use. With checkInUse, stacks flagged in use, and stacks whose items are all in use,
		/// contribute nothing.
		/// </summary>
		public List<IGameObject> GetTopStackItems(bool checkInUse) {
			List<IGameObject> objList = new List<IGameObject>();
			foreach (InventoryStack stack in mItems.Values) {
				if (checkInUse && stack.InUse) {
					continue;
				}

				ListSorted<InventoryItem> items = stack.List;
				for (int i = 0, numItems = items.Count; i < numItems; ++i) {
					if (!checkInUse || !items[i].InUse) {
						objList.Add(items[i].Object);
						break;
					}
				}
			}

			return objList;
		}

		/// <summary>
		/// Refuses when the object or its stack is in use, and returns false when the object is not
		/// here. The removed object is put back in the scene.
		/// </summary>
		public bool TryToRemove(IGameObject obj) {
			bool addToScene = true;
			return RemoveInternal(obj, false, true, addToScene);
		}

		public bool TryToRemove(IGameObject obj, bool addToScene) {
			return RemoveInternal(obj, false, true, addToScene);
		}

		/// <summary>
		/// Ignores the in-use flags of the object and its stack.
		/// </summary>
		public void RemoveByForce(IGameObject obj) {
			RemoveInternal(obj, false, false);
		}

		/// <summary>
		/// bFromDispose is passed on to the item component's remove event. An empty inventory skips
		/// the lookup.
		/// </summary>
		public void RemoveByForce(IGameObject obj, bool bFromDispose) {
			if (!IsEmpty) {
				RemoveInternal(obj, bFromDispose, false);
			}
		}

		/// <summary>
		/// Collects every not-in-use item assignable to t that passes testFunction, sorts them with
		/// sortFn when given, and takes up to number of them. With bDoDelete false the objects are
		/// only listed and stay stored. With true each is removed from the inventory, not
		/// destroyed, and only successful removals count. A number of 0 or less returns an empty
		/// list.
		/// </summary>
		public List<IGameObject> RemoveUpToNumberOfType(Type t, int number, ItemTestFunction testFunction, object customData, InventoryItemSortDelegate sortFn, bool bDoDelete) {
			List<IGameObject> returnList = new List<IGameObject>();
			if (number > 0) {
				List<InventoryItem> itemList = FindItemListNotInUse(t, testFunction, customData);
				if (sortFn != null)
					itemList.Sort((InventoryItem x, InventoryItem y) => {
						return sortFn(x, y);
					});

				foreach (InventoryItem item in itemList) {
					if (bDoDelete == false || RemoveInternal(item.Object, false, false)) {
						returnList.Add(item.Object);
						number--;
					}
					if (number <= 0) {
						return returnList;
					}
				}
			}

			return returnList;
		}

		/// <summary>
		/// Only the first item is tried. If it is in use, nothing is removed even when other items
		/// are free. The stack's own InUse flag is not checked.
		/// </summary>
		public bool TryToRemoveTopObject(uint stackNum) {
			InventoryStack stack;
			if (mItems.TryGetValue(stackNum, out stack)) {
				if (stack.List[0].InUse == false) {
					RemoveInternal(stack.List[0], false, stack);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Removes from index 0 until the stack is empty. The last removal deletes the entry from
		/// mItems, but the loop keeps working through its own stack reference.
		/// </summary>
		public bool TryToRemoveStack(uint stackNum) {
			InventoryStack stack;
			if (mItems.TryGetValue(stackNum, out stack)) {
				// Don't allow us to remove the stack if an item inside is in use
				foreach (InventoryItem item in stack.List) {
					if (item.InUse) {
						return false;
					}
				}

				while (stack.List.Count > 0) {
					RemoveInternal(stack.List[0], false, stack);
				}

				return true;
			}

			return false;
		}

		public T Find<T>()
			where T : class, IGameObject {
			return Find<T>(null, null, false);
		}

		public T Find<T>(bool checkInUse)
			where T : class, IGameObject {
			return Find<T>(null, null, checkInUse);
		}

		public T Find<T>(ItemTestFunction testFunction)
			where T : class, IGameObject {
			return Find<T>(testFunction, null, false);
		}

		public T Find<T>(ItemTestFunction testFunction, object customData)
			where T : class, IGameObject {
			return Find<T>(testFunction, customData, false);
		}

		/// <summary>
		/// Returns the first match in dictionary order. FindItem tests the type on each stack's
		/// first object only, so all items of a stack are treated as sharing that type.
		/// </summary>
		public T Find<T>(ItemTestFunction testFunction, object customData, bool checkInUse)
			where T : class, IGameObject {
			InventoryItem item = FindItem(typeof(T), testFunction, customData, checkInUse);
			if (item != null) {
				T obj = item.Object as T;
				return obj;
			}

			return null;
		}

		public List<T> FindAll<T>()
			where T : class, IGameObject {
			return FindAll<T>(false, null, null);
		}

		public List<T> FindAll<T>(bool checkInUse)
			where T : class, IGameObject {
			return FindAll<T>(checkInUse, null, null);
		}

		public List<T> FindAll<T>(bool checkInUse, ItemTestFunction testFunction)
			where T : class, IGameObject {
			return FindAll<T>(checkInUse, testFunction, null);
		}

		/// <summary>
		/// With checkInUse, an item is skipped if it or its stack is in use. GetStackInUse also
		/// looks at the other items in the stack, so one in-use item hides its whole stack here.
		/// </summary>
		public List<T> FindAll<T>(bool checkInUse, ItemTestFunction testFunction, object customData)
			where T : class, IGameObject {
			List<T> retList = new List<T>();
			ApplyFuncToAllItems((item) => {
				if (checkInUse) {
					if (item.InUse || GetStackInUse(item.StackNumber))
						return;
				}

				T obj = item.Object as T;
				if (obj != null) {
					if (testFunction == null || testFunction(item.Object, customData)) {
						retList.Add(obj);
					}
				}
			}, false);
			return retList;
		}

		/// <summary>
		/// Unlike FindAll, this tests each item's own type. It always skips items flagged in use
		/// but ignores the stack flag.
		/// </summary>
		public List<IGameObject> FindAllOfType(Type t) {
			List<IGameObject> retList = new List<IGameObject>();
			ApplyFuncToAllItems((item) => {

				IGameObject obj = item.Object;
				if (!item.InUse && t.IsAssignableFrom(obj.GetType())) {
					retList.Add(obj);
				}
			}, false);
			return retList;
		}

		/// <summary>
		/// Finds a T that is also a U by using an "is U" test as the item filter.
		/// </summary>
		public T Find<T, U>(bool checkInUse)
			where T : class, IGameObject
			where U : class, IGameObject {
			return Find<T>((IGameObject obj, object customData) => obj is U, null, checkInUse);
		}

		public List<T> FindAll<T, U>(bool checkInUse)
			where T : class, IGameObject
			where U : class, IGameObject {
			return FindAll<T>(checkInUse, (IGameObject obj, object customData) => obj is U, null);
		}

		/// <summary>
		/// True when the item flag or the stack flag is set. Objects not in this inventory give
		/// false.
		/// </summary>
		public bool GetInUse(IGameObject obj) {
			InventoryItem result = FindItem(obj);
			if (result != null) {
				InventoryStack stack;
				mItems.TryGetValue(result.StackNumber, out stack);
				return (stack.InUse || result.InUse);
			}
			else {
				// object is not in this inventory.
				return false;
			}
		}

		/// <summary>
		/// Flags an object in the inventory as being in use.
		/// </summary>
		/// <param name="obj">The object to flag as in use.</param>
		/// <returns>True if the object is in this inventory and was flagged, false otherwise.</returns>
		public bool SetInUse(IGameObject obj) {
			InventoryItem result = FindItem(obj);
			if (result != null) {
				bool wasInUse = result.InUse;
				result.InUse = true;
				// The event is raised even when the flag was already set.
				CallEventCallbacks(result.StackNumber, InventoryEvent.kStackInUseChanged, result.Object);
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Marks the first match that is not in use and returns it, or null when there is none.
		/// Stack flags are not considered.
		/// </summary>
		public IGameObject SetInUse(Type classType, ItemTestFunction testFunction, object customData) {
			IGameObject retObj = null;
			InventoryItem result = FindItem(classType, testFunction, customData, true);

			if (result != null) {
				result.InUse = true;
				retObj = result.Object;
				CallEventCallbacks(result.StackNumber, InventoryEvent.kStackInUseChanged, retObj);
			}
			return retObj;
		}

		/// <summary>
		/// Clears the in-use flag of an object in the inventory.
		/// </summary>
		/// <param name="obj">The object to flag as not in use.</param>
		/// <returns>True if the object is in this inventory and was flagged, false otherwise.</returns>
		public bool SetNotInUse(IGameObject obj) {
			InventoryItem result = FindItem(obj);
			if (result != null) {
				bool wasInUse = result.InUse;
				result.InUse = false;
				CallEventCallbacks(result.StackNumber, InventoryEvent.kStackInUseChanged, result.Object);
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Returns the amount of object found in the inventory of the passed in type.
		/// </summary>
		public int AmountIn<T>()
			where T : class, IGameObject {
			return AmountIn<T>(null, null);
		}

		/// <summary>
		/// Returns the amount of object found in the inventory of the passed in type.
		/// </summary>
		public int AmountIn<T>(ItemTestFunction testFunction)
			where T : class, IGameObject {
			return AmountIn<T>(testFunction, null);
		}

		/// <summary>
		/// Returns the amount of object found in the inventory of the passed in type.
		/// </summary>
		public int AmountIn<T>(ItemTestFunction testFunction, object testParam)
			where T : class, IGameObject {
			// The type test uses only each stack's first object. Every item in a matching stack
			// that passes testFunction is counted, in use or not.
			int foundCount = 0;
			foreach (InventoryStack stack in mItems.Values) {
				if (stack.List[0].Object is T) {
					foreach (InventoryItem item in stack.List) {
						if ((testFunction == null) || testFunction(item.Object, testParam)) {
							foundCount++;
						}
					}
				}
			}
			return foundCount;
		}

		/// <summary>
		/// Returns the amount of object found in the inventory of the passed in type.
		/// </summary>
        public int AmountIn(Type t, ItemTestFunction testFunction, object customData, int requiredAmount)
        {
            // Counting stops once requiredAmount items are found.
            List<InventoryItem> resultList = FindItemListNotInUse(t, testFunction, customData, requiredAmount);

            return resultList.Count;
        }

		/// <summary>
		/// Advances the values enumerator to the stack index drawn from RandomUtil and returns that
		/// stack's first object. The draw is per stack, not per item.
		/// </summary>
		public IGameObject GetRandomInventoryObject() {
			if (IsEmpty) {
				return null;
			}

			int count = RandomUtil.GetInt(mItems.Count - 1);
			IEnumerator<InventoryStack> valuesEnumerator = mItems.Values.GetEnumerator();
			valuesEnumerator.MoveNext();
			for (; count > 0; --count) {
				valuesEnumerator.MoveNext();
			}

			return valuesEnumerator.Current.List[0].Object;
		}

		/// <summary>
		/// Objects without the InInventory flag are rejected first. For objects with an ItemComp,
		/// the answer comes from InventoryParent. Otherwise, stacks whose first object is
		/// type-compatible are scanned for the exact instance.
		/// </summary>
		public bool Contains(IGameObject instance) {
			if (instance == null) {
				return false;
			}
			if (instance.InInventory == false) {
				return false;
			}

			ItemComponent itemComponent = instance.ItemComp;
			if (itemComponent == null) {
				Type type = instance.GetType();
				foreach (InventoryStack s in mItems.Values) {
					if (Reflection.IsTypeAssignableFrom(type, s.List[0].Object.GetType())) {
						foreach (InventoryItem item in s.List) {
							if (item.Object == instance) {
								return true;
							}
						}
					}
				}

				return false;
			}
			else {
				return itemComponent.InventoryParent == this;
			}
		}
		public bool ContainsTypeNotInUse(Type type, int number) {
			return ContainsTypeNotInUse(type, number, null, null);
		}
		public bool ContainsTypeNotInUse(Type type, int number, ItemTestFunction testFunction) {
			return ContainsTypeNotInUse(type, number, testFunction, null);
		}
		public bool ContainsTypeNotInUse(Type type, int number, ItemTestFunction testFunction, object customData) {
			return ContainsType(type, true, number, testFunction, customData);
		}
		public bool ContainsType(Type type, int number) {
			return ContainsType(type, false, number, null, null);
		}
		/// <summary>
		/// Counts matches down from number and returns true as soon as it reaches 0; a number of 0
		/// or less is true at once. For example, number 3 with only two matching items returns
		/// false after every stack has been checked.
		/// </summary>
		private bool ContainsType(Type type, bool checkInUse, int number, ItemTestFunction testFunction, object customData) {
			if (number <= 0) {
				return true;
			}

			foreach (InventoryStack stack in mItems.Values) {
				if (Reflection.IsTypeAssignableFrom(type, stack.List[0].Object.GetType())) {
					foreach (InventoryItem item in stack.List) {
						if (checkInUse && item.InUse) {
							continue;
						}

						if (testFunction == null || testFunction(item.Object, customData)) {
							number--;
							if (number <= 0) {
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the stack number that this object is in.
		/// </summary>
		/// <param name="instance">The object to query the stack number for.</param>
		public uint GetStackNumber(IGameObject instance) {
			InventoryItem item = FindItem(instance);
			if (item != null) {
				return item.StackNumber;
			}
			else {
				return kStackIdInvalid;
			}
		}

		/// <summary>
		/// Called when an object in the inventory has had something happen to it that might affect its stacking
		/// abilities.  If that object doesn't stack anymore, then we move it.
		/// </summary>
		/// <param name="obj">An object that has been modfied.  </param>
		public void StackStateChanged(IGameObject obj) {
			// obj must be in this inventory. Only stacks with two or more items are checked: the
			// object stays if it still stacks with the first two items. Otherwise it is removed
			// and added again through TryToAdd, which may place it in another stack or a new one
			// and applies the NPC purge rule.
			InventoryItem item = FindItem(obj);

			InventoryStack stack = mItems[item.StackNumber];

			if (stack.List.Count >= 2) {
				if (CanStack(obj, stack.List[0].Object) && CanStack(obj, stack.List[1].Object)) {
					return;
				}

				RemoveInternal(item, false, stack);
				TryToAdd(obj);
			}
		}

		/// <summary>
		/// Sums Value over every item, in use or not.
		/// </summary>
		public int Worth() {
			int returnVal = 0;
			ApplyFuncToAllItems((item) => {
				returnVal += item.Object.Value;
			}, false);

			return returnVal;
		}

		public void AppreciateDepreciateInventoryItems() {
			ApplyFuncToAllItems((item) => {
				item.Object.AppreciateDepreciateDailyUpdate();
			}, false);
		}

		private delegate void ItemFunction(InventoryItem item);
		/// <summary>
		/// Pass stackItemsCanChange true when func may add, remove or destroy items. The stack and
		/// item lists are then copied first so the loops stay valid. With false, the live
		/// collections are iterated and func must not change them.
		/// </summary>
		private void ApplyFuncToAllItems(ItemFunction func, bool stackItemsCanChange) {
			if (stackItemsCanChange) {
				List<InventoryStack> stackList = new List<InventoryStack>(mItems.Values);
				foreach (InventoryStack stack in stackList) {
					List<InventoryItem> itemList = new List<InventoryItem>(stack.List);
					foreach (InventoryItem item in itemList) {
						func(item);
					}
				}
			}
			else {
				foreach (InventoryStack stack in mItems.Values) {
					foreach (InventoryItem item in stack.List) {
						func(item);
					}
				}
			}
		}

		/// <summary>
		/// Destroys all of the items that are in inventory.
		/// </summary>
		public void DestroyItems() {
			DestroyItems(true);
		}

		/// <summary>
		/// With bIgnoreInUse true, every item's component link is released and the object
		/// destroyed, mItems is cleared, and, when the owner has a UI model, invalid stacks are
		/// cleared and kInvalidEvent is raised. With false, only items not in use are destroyed,
		/// and mItems keeps its entries.
		/// </summary>
		public void DestroyItems(bool bIgnoreInUse) {
			// Go through all inventory items, and destroy them.
			ApplyFuncToAllItems((item) => {
				if (bIgnoreInUse) {
					ItemCompRemoval(false, item.Object);
					item.Object.Destroy();
				}
				else if (item.InUse == false) {
					item.Object.Destroy();
				}
			}, true);

			if (bIgnoreInUse) {
				mItems.Clear();
				if (Owner != null && Owner.InventoryComp != null && Owner.InventoryComp.InventoryUIModel != null) {
					Owner.InventoryComp.InventoryUIModel.ClearInvalidItemStacks();
					CallEventCallbacks(kStackIdInvalid, InventoryEvent.kInvalidEvent, null);
				}
			}
		}

		/// <summary>
		/// Checks whether the supplied object is valid to go into inventory.
		/// </summary>
		/// <param name="obj">The object to test for allowance into this inventory.</param>
		/// <returns>A boolean indicating whether the passed in object is valid for this inventory.</returns>
		public bool ValidForThisInventory(IGameObject obj) {
			// Accepts an object, other than the owner itself, whose item component allows this
			// inventory and lists a type matching the owner's type. Only the first matching type
			// is used. If the component says slotted children come along, each child must pass
			// too, checked recursively.
			bool returnVal = false;
			if (IgnoreInventoryValidation && !(obj is ICanNotAddToFamilyInventory)) {
				return true;
			}

			if (obj != null && obj != Owner) {
				ItemComponent ic = obj.ItemComp;
				if (ic != null && ic.CanAddToInventory(this)) {
					// Check if any listed inventory type matches our desired inventory
					Type thisType = Owner.GetType();
					foreach (Type idType in ic.ValidInventories) {
						if (Reflection.IsTypeAssignableFrom(idType, thisType)) {
							returnVal = true;
							if (ic.ShouldAddChildren(UnparentingStyle)) {
								Slot[] containmentSlots = obj.GetContainmentSlots();
								foreach (Slot containmentSlot in containmentSlots) {
									IGameObject containedObj = obj.GetContainedObject(containmentSlot);
									if (containedObj != null) {
										returnVal &= ValidForThisInventory(containedObj);
									}
								}
							}

							// One match found!
							break;
						}
					}
				}
			}

			return returnVal;
		}

		/// <summary>
		/// Searches only stacks whose first object stacks with obj, so it relies on CanStack
		/// holding for every member of a stack. The item is then found by identity.
		/// </summary>
		InventoryItem FindItem(IGameObject obj) {

			foreach (InventoryStack stack in mItems.Values) {
				if (CanStack(obj, stack.List[0].Object)) {
					foreach (InventoryItem item in stack.List) {
						if (item.Object == obj) {
							return item;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// checkInUse skips items flagged in use but ignores stack flags.
		/// </summary>
		InventoryItem FindItem(Type classType, ItemTestFunction testFunction, object customData, bool checkInUse) {
			foreach (InventoryStack stack in mItems.Values) {
				if ((stack == null) || (stack.List == null) || (stack.List[0] == null) || (stack.List[0].Object == null)) continue; // skip inconsistent entries
				if (Reflection.IsTypeAssignableFrom(classType, stack.List[0].Object.GetType())) {
					foreach (InventoryItem item in stack.List) {
						if (item == null) continue;
						if (item.Object == null) continue;
						if (checkInUse && item.InUse) {
							continue;
						}

						if (testFunction == null || testFunction(item.Object, customData)) {
							return item;
						}
					}
				}
			}

			return null;
		}

		public List<InventoryItem> FindItemListNotInUse(Type classType, ItemTestFunction testFunction, object customData) {
			return FindItemListNotInUse(classType, testFunction, customData, int.MaxValue);
		}

        /// <summary>
        /// Stops scanning once requiredAmount items are found. The public overload passes
        /// int.MaxValue to collect them all.
        /// </summary>
        List<InventoryItem> FindItemListNotInUse(Type classType, ItemTestFunction testFunction, object customData, int requiredAmount)
        {
			List<InventoryItem> foundList = new List<InventoryItem>();

			foreach (InventoryStack stack in mItems.Values) {
				if (Reflection.IsTypeAssignableFrom(classType, stack.List[0].Object.GetType())) {
					foreach (InventoryItem item in stack.List) {
						if (item.InUse) {
							continue;
						}

						if (testFunction == null || testFunction(item.Object, customData)) {
							foundList.Add(item);
							if (foundList.Count >= requiredAmount)
								return foundList;
						}
					}
				}
			}

			return foundList;
		}

		/// <summary>
		/// A zero or unknown number is replaced, through the ref, by a new id whose empty stack is
		/// registered in mItems at once. Its List stays null until the first AddItem.
		/// </summary>
		InventoryStack GetStack(ref uint stackNumber) {
			InventoryStack stack;
			if (stackNumber == kStackIdInvalid || mItems.TryGetValue(stackNumber, out stack) == false) {
				// Create a new stack
				stackNumber = GenerateNewStackId();
				stack = new InventoryStack();
				mItems.Add(stackNumber, stack);
			}

			return stack;
		}

		uint AddInternal(IGameObject obj, uint stackNumber, bool testPurge) {
			InventoryStack stack = GetStack(ref stackNumber);
			AddInternal(obj, stackNumber, stack, testPurge);
			return stackNumber;
		}

		/// <summary>
		/// Every object goes into the stack number chosen for the first one, and each is added with
		/// testPurge true.
		/// </summary>
		uint AddInternal(List<IGameObject> objects, uint stackNumber) {
			InventoryStack stack = GetStack(ref stackNumber);
			foreach (IGameObject obj in objects) {
				AddInternal(obj, stackNumber, stack, true);
			}
			return stackNumber;
		}

		InventoryItem AddInternal(IGameObject o, uint stackNumber, InventoryStack stack, bool testPurge) {
			// Runs before anything else. If the owner is an NPC Sim the object is destroyed, and
			// the stack GetStack may have just created, whose List is still null, is removed
			// again.
			if (testPurge && !(o is INonPurgeableFromNPCInventory)) {
				Sim sim = Owner as Sim;
				if (sim != null && sim.IsNPC) {
					o.Destroy();
					if (stack.List == null) {
						mItems.Remove(stackNumber);
					}
					return null;
				}
			}
			GameObject obj = o as GameObject;
			// An object already in this stack returns its existing item with no further changes.
			if (stack.List != null) {
				foreach (InventoryItem existingItem in stack.List) {
					if (existingItem.Object == obj) {
						return existingItem;
					}
				}
			}

			InventoryItem newItem = new InventoryItem(obj, stackNumber);
			InventoryEvent e = stack.AddItem(newItem);

			RemoveItemFromWorld(obj);

			World.ObjectSetOpacity(obj.ObjectId, 1f, 0f);
			obj.AddFlags(GameObject.FlagField.InInventory);
			ItemComponent ic = obj.ItemComp;

			// The parent link and buffs are set before the add event and callbacks run, so
			// listeners see the object as stored.
			if (ic != null) {
				ic.InventoryParent = this;
				UpdateBuffCounters(ic.InventoryBuffs, ic.Reaction, 1, obj);
			}

			// Turn off the commodity advertising while in a Sim's inventory...
			obj.SetCommodityInteractionMap(null);

			if (ic != null) {
				ic.TriggerOnAddToInventoryEvent(this);
			}

			CallEventCallbacks(stackNumber, e, obj);

			// Objects without an item component also bring their children. Children that are
			// IUnparentableWhenInInventory, or that the hand tool may not pick up, stay attached.
			if (ic == null || (ic != null && ic.ShouldAddChildren(UnparentingStyle))) {
				// Find the children, add them to this inventory
				Slot[] childSlots = obj.GetContainmentSlots();
				foreach (Slot childSlot in childSlots) {
					IGameObject child = obj.GetContainedObject(childSlot);
					if (child != null && !(child is IUnparentableWhenInInventory) && child.HandToolAllowUserPickupBase()) {
						child.UnParent();
						uint childStack = kStackIdInvalid;
						// A child that stacks with its parent joins the parent's stack; otherwise
						// kStackIdInvalid opens a new one. Children are added with testPurge true.
						if (CanStack(obj, child)) {
							childStack = stackNumber;
						}
						AddInternal(child, childStack, true);
					}
				}
			}

			SetLotOwner(obj);

			return newItem;
		}

		/// <summary>
		/// The lot comes from the owner: a Sim's home lot (with a kInventoryObjectAdded event), a
		/// household inventory's own rule, or otherwise the owner's lot. Owners with a treasure
		/// component and an adventure key also send kObjectMovedToTreasureComponent.
		/// </summary>
		protected void SetLotOwner(GameObject obj) {
			Sim sim = Owner as Sim;
			IHouseholdInventory householdInventory = Owner as IHouseholdInventory;

			if (sim != null) {
				EventTracker.SendEvent(EventTypeId.kInventoryObjectAdded, sim, obj);
				obj.SetOwnerLot(sim.LotHome);
			}
			else if (householdInventory != null) {
				householdInventory.SetLotOwner(obj);
			}
			else {
				obj.SetOwnerLot(Owner.GetOwnerLot());
			}

			if (Owner.TreasureComponent != null && string.IsNullOrEmpty(Owner.AdventureKey) == false) {
				EventTracker.SendEvent(new StringEvent(EventTypeId.kObjectMovedToTreasureComponent, null, obj, Owner.AdventureKey));
			}
		}

		bool RemoveInternal(IGameObject obj, bool fromDispose, bool checkInUse) {
			bool addToScene = true;
			return RemoveInternal(obj, fromDispose, checkInUse, addToScene);
		}

		/// <summary>
		/// An object that FindItemStack cannot find returns false with no side effects.
		/// </summary>
		bool RemoveInternal(IGameObject obj, bool fromDispose, bool checkInUse, bool addToScene) {
			InventoryStack stack;
			uint stackNumber = FindItemStack(obj, out stack);
			if (stackNumber == kStackIdInvalid) {
				return false;
			}

			return RemoveInternal(obj, fromDispose, checkInUse, stack, addToScene);
		}

		bool RemoveInternal(IGameObject obj, bool fromDispose, bool checkInUse, InventoryStack stack) {
			bool addToScene = true;
			return RemoveInternal(obj, false, checkInUse, stack, addToScene);
		}

		/// <summary>
		/// With checkInUse, removal is refused when the stack or the matching item is in use. The
		/// item is matched by identity.
		/// </summary>
		bool RemoveInternal(IGameObject obj, bool fromDispose, bool checkInUse, InventoryStack stack, bool addToScene) {
			if (checkInUse && stack.InUse) {
				return false;
			}

			for (int i = 0; i < stack.List.Count; i++) {
				InventoryItem item = stack.List[i];

				if (obj == item.Object) {
					if (checkInUse && item.InUse) {
						return false;
					}

					RemoveInternal(item, fromDispose, stack, addToScene);
					return true;
				}
			}

			return false;
		}

		void RemoveInternal(InventoryItem item, bool fromDispose, InventoryStack stack) {
			bool addToScene = true;
			RemoveInternal(item, fromDispose, stack, addToScene);
		}

		/// <summary>
		/// The item is taken out of the stack first. If that empties the stack, the stack's entry
		/// leaves mItems. The object then loses its InInventory flag, is optionally added back to
		/// the scene and has its item component released. The event fires last, with the old stack
		/// number.
		/// </summary>
		void RemoveInternal(InventoryItem item, bool fromDispose, InventoryStack stack, bool addToScene) {
			InventoryEvent e = stack.RemoveItem(item);
			if (e == InventoryEvent.kStackDeleted) {
				mItems.Remove(item.StackNumber);
			}

			IGameObject obj = item.Object;
			obj.RemoveFlags(GameObject.FlagField.InInventory);
			if (addToScene == true) {
				World.AddObjectToScene(obj.ObjectId);
			}
			ItemCompRemoval(fromDispose, obj);

			CallEventCallbacks(item.StackNumber, e, obj);
		}

		/// <summary>
		/// Reverses the item component part of AddInternal: buffs are updated by -1 and the remove
		/// event is raised while InventoryParent is still set, then the link is cleared.
		/// </summary>
		void ItemCompRemoval(bool fromDispose, IGameObject obj) {
			ItemComponent ic = obj.ItemComp;

			if (ic != null) {
				UpdateBuffCounters(ic.InventoryBuffs, ic.Reaction, -1, obj);

				ic.TriggerOnRemoveFromInventoryEvent(this, fromDispose);

				// Deregister the inventory	   			
				ic.InventoryParent = null;
			}
		}

		/// <summary>
		/// Returns the first stack, in dictionary order, whose top stacks with obj and which holds
		/// fewer items than obj's stack capacity; a capacity of 0 or less means no limit. For
		/// example, with capacity 10 and matching stacks of 10 and 4 items, the full stack is
		/// skipped and the one with 4 is chosen.
		/// </summary>
		uint FindValidStack(IGameObject obj) {
			int capacity = obj.GetStackCapacity();
			foreach (KeyValuePair<uint, InventoryStack> pair in mItems) {
				if (CanStack(obj, pair.Value.List[0].Object) &&
					((capacity <= 0) || (capacity > pair.Value.List.Count))) {
					return pair.Key;
				}
			}

			return kStackIdInvalid;
		}

		/// <summary>
		/// Same search as FindItem, but it also hands back the stack, or null with kStackIdInvalid
		/// on a miss.
		/// </summary>
		uint FindItemStack(IGameObject obj, out InventoryStack stack) {
			foreach (InventoryStack s in mItems.Values) {
				if (CanStack(obj, s.List[0].Object)) {
					foreach (InventoryItem item in s.List) {
						if (item.Object == obj) {
							stack = s;
							return item.StackNumber;
						}
					}
				}
			}

			stack = null;
			return kStackIdInvalid;
		}

		/// <summary>
		/// Identical objects always stack. Owners with IHasObjectInventoryInteractions never stack
		/// distinct objects. A null second object, or one that is both destroyed and has an invalid
		/// id, does not stack. Otherwise obj2.StacksWith(obj1) decides.
		/// </summary>
		bool CanStack(IGameObject obj1, IGameObject obj2)
		{
			if (obj1 == obj2) return true;
			if (Owner is IHasObjectInventoryInteractions) return false;
			if (obj2 == null || ((IScriptObject)obj2).HasBeenDestroyed && !SimIFace.Objects.IsValid(((IScriptObject)obj2).ObjectId)) return false;
			return obj2.StacksWith(obj1);
		}

		void CallEventCallbacks(uint stackNumber, InventoryEvent inventoryEvent, IGameObject obj) {
			if (EventCallback != null)
				EventCallback(stackNumber, inventoryEvent, obj);
		}

		uint GenerateNewStackId() {
			return mStackNumberCounter++;
		}

		/// <summary>
		/// An unlimited inventory reports int.MaxValue spaces, so it is never full.
		/// </summary>
		public bool IsFull() {
			return (NumSpacesAvailable == 0);
		}

		/// <summary>
		/// For example, a capacity of 20 with 18 items stored gives 2.
		/// </summary>
		int NumSpacesAvailable {
			get {
				if (mMaxInventoryCapacity == 0) {
					return int.MaxValue;
				}
				else {
					return mMaxInventoryCapacity - NumItemsStored;
				}
			}
		}

		/// <summary>
		/// An object with an item component reports its InventoryParent, which may be null. Only
		/// objects without one fall back to the shared family inventory of the household on their
		/// current lot.
		/// </summary>
		public static Inventory ParentInventory(IGameObject obj)
		{
			if (obj.ItemComp != null)
			{
				return obj.ItemComp.InventoryParent;
			}
			else if (obj.LotCurrent != null && obj.LotCurrent.Household != null && obj.LotCurrent.Household.SharedFamilyInventory != null && obj.LotCurrent.Household.SharedFamilyInventory.Inventory.Contains(obj))
			{
				return obj.LotCurrent.Household.SharedFamilyInventory.Inventory;
			}
			return null;
		}

		/// <summary>
		/// Runs the pre-leave hook before unparenting and removal, then parks the object at
		/// Vector3.OutOfWorld.
		/// </summary>
		static void RemoveItemFromWorld(IGameObject obj) {
			obj.DoPreLeavingValidSpatialConfiguration();
			obj.UnParent();
			obj.RemoveFromWorld();
			obj.SetPosition(SimIFace.Vector3.OutOfWorld);
		}

		public void AddToObjectIdTable(ObjectIdTable objectIdTable) {
			ApplyFuncToAllItems((item) => {
				objectIdTable.AddId(item.Object.ObjectId);
			}, false);
		}

		/// <summary>
		/// Removes every item without destroying its object, putting objects back in the scene.
		/// Returns the removed records, or null if nothing was stored. RestoreInventoryFromList
		/// adds them back and destroys any that no longer fit.
		/// </summary>
		public List<InventoryItem> DestroyInventoryAndStoreInList() {
			List<InventoryItem> itemList = null;
			List<InventoryStack> stackList = new List<InventoryStack>(mItems.Values);

			foreach (InventoryStack stack in stackList) {
				while (stack.List.Count > 0) {
					if (itemList == null) {
						itemList = new List<InventoryItem>();
					}
					InventoryItem item = stack.List[0];
					RemoveInternal(item, false, stack);
					itemList.Add(item);
				}
			}

			return itemList;
		}

		public void RestoreInventoryFromList(List<InventoryItem> items) {
			if (items != null) {
				foreach (InventoryItem item in items) {
					if (!TryToAdd(item.Object)) {
						item.Object.Destroy();
					}
				}
			}
		}

		/// <summary>
		/// Objects the target refuses are destroyed, not kept here. The stacks are copied to a list
		/// first because removing a stack's last item deletes it from mItems.
		/// </summary>
		public void MoveObjectsTo(Inventory inventory) {
			List<InventoryStack> stackList = new List<InventoryStack>(mItems.Values);

			foreach (InventoryStack stack in stackList) {
				while (stack.List.Count > 0) {
					InventoryItem item = stack.List[0];
					RemoveInternal(item, false, stack);
					if (!inventory.TryToAdd(item.Object)) {
						item.Object.Destroy();
					}
				}
			}
		}

		/// <summary>
		/// Only objects that have a Proxy are moved.
		/// </summary>
		public void MoveItemsToManager(ulong objectManagerId) {
			ApplyFuncToAllItems((item) => {
				if (item.Object.Proxy != null) {
					World.MoveObjectToObjectManager(item.Object.ObjectId, objectManagerId);
				}
			}, false);
		}

		public void SetLotOwner(Lot lot) {
			ApplyFuncToAllItems((item) => {
				if (item.Object != null) {
					item.Object.SetOwnerLot(lot);
				}
			}, false);
		}

		/// <summary>
		/// If the object has the passed in buffs, the buff counters are incremented and reapplied.
		/// </summary>
		public void UpdateBuffCounters(BuffNames[] buffs, ReactionTypes reaction, int modValue,
			IGameObject obj) {

			// Acts only when the owner is a Sim. With modValue > 0, each buff is added paused and
			// tagged with the object id so removal can target it; a reaction plays only if the Sim
			// does not already have the buff. With modValue < 0, CozyFire is removed and other
			// buffs are unpaused. A modValue of 0 does nothing.
			Sim thisSim = Owner as Sim;

			if ((thisSim != null) && (buffs != null)) {
				// For each of the buffs...
				foreach (BuffNames buffName in buffs) {
					if (modValue > 0) {
						// Play reaction
						if (!thisSim.BuffManager.HasElement(buffName)) {
							thisSim.PlayReaction(reaction, ReactionSpeed.AfterInteraction);
						}
						// Add it to the sim
						if (BuffNames.CozyFire == buffName) {
							thisSim.BuffManager.AddElementPaused(
								buffName, BuffCozyFire.kFlameFruitMoodEffect, Origin.FromFlameFruit,
								obj.ObjectId.Value, true);
						}
						else if (buffName == BuffNames.DryingUp) {
							thisSim.BuffManager.AddElementPaused(buffName, Origin.FromFlameFruit);
						}
						else if (obj is TrashPile) {
							thisSim.BuffManager.AddElementPaused(buffName, Origin.FromTrashPile, obj.ObjectId.Value, true);
						}
						else {
							// The notification appears only for selectable Sims, and only when no
							// Disgusted source from disgusting food in an inventory exists yet, so
							// several spoiled items give one notification.
							bool flag = true;
							if (thisSim.IsSelectable) {
								BuffManager buffManager = thisSim.BuffManager;
								BuffInstance element = thisSim.BuffManager.GetElement(BuffNames.Disgusted);
								if (element != null) {
									List<BuffManager.BuffSourceInfo> buffSourceList = buffManager.GetBuffSourceList(BuffNames.Disgusted);
									foreach (BuffManager.BuffSourceInfo info in buffSourceList) {
										if (info.InInventory && info.SourceOrigin == Origin.FromDisgustingFood) {
											flag = false;
											break;
										}
									}
								}
								if (flag) {
									string notificationText = Localization.LocalizeString(thisSim.IsFemale, "Gameplay/Notifications:DisgustedBySpoiledFoodInInventory", new object[] { thisSim });
									StyledNotification.Format format = new StyledNotification.Format(notificationText, ObjectGuid.InvalidObjectGuid, thisSim.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
									StyledNotification.Show(format);
								}
							}
							thisSim.BuffManager.AddElementPaused(buffName, Origin.FromDisgustingFood, obj.ObjectId.Value, true);
						}
					}
					else if (modValue < 0) {
						// Remove
						if (buffName == BuffNames.CozyFire) {
							thisSim.BuffManager.RemoveElement(buffName, obj.ObjectId.Value, true);
						}
						else {
							thisSim.BuffManager.UnpauseBuff(buffName, obj.ObjectId.Value, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each item becomes a child record keyed by its objIdTable handle. An export that fails or
		/// throws invalidates the id and cancels the child. An item whose child is cancelled
		/// because nothing was written still has its handle listed, and ImportContent adds such
		/// objects without reading a child.
		/// </summary>
		public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer) {
			List<uint> itemHandles = new List<uint>(NumItemsStored);

			ApplyFuncToAllItems((item) => {
				// Make a child for the item, this will be the persisted item
				uint handle = (uint)objIdTable.AddId(item.Object.ObjectId);
				IPropertyStreamWriter childWriter = writer.CreateChild(handle);

				try {
					if (!((IExportableContent)item.Object).ExportContent(resKeyTable, objIdTable, childWriter)) {
						// Failed, invalidate and cancel
						objIdTable.InvalidateId(item.Object.ObjectId);
						writer.CancelChild(handle);
						return;
					}
				}
				catch (Exception) {
					objIdTable.InvalidateId(item.Object.ObjectId);
					writer.CancelChild(handle);
					return;
				}

				itemHandles.Add(handle);

				if (childWriter.Count > 0) {
					// inventory item written, close the item
					writer.CommitChild();
				}
				else {
					// Nothing was written for this item, so it is not persisted.
					writer.CancelChild(handle);
				}
			}, false);

			// Write handles of persisted items
			writer.WriteUint32(kHashItems, itemHandles.ToArray());
			// The returned result reflects only the capacity write.
			return writer.WriteInt32(kHashMaxCapacity, mMaxInventoryCapacity);
		}

		/// <summary>
		/// Clears the current items and UI stacks, then resolves each handle through objIdTable.
		/// Objects whose child import fails or throws are destroyed. The others are added with
		/// testPurge false and destroyed if they do not fit. A missing handle array returns false
		/// before any item is added.
		/// </summary>
		public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader) {
			// Remove all existing items
			DestroyItems();
			Owner.InventoryComp.InventoryUIModel.ClearInvalidItemStacks();

			// Start restoring the persisted items
			uint[] itemHandles;
			if (!reader.ReadUint32(kHashItems, out itemHandles)) {
				return false;
			}

			foreach (uint handle in itemHandles) {
				IGameObject obj = GameObject.GetObject<IGameObject>(objIdTable[(int)handle]);
				if (obj != null) {
					IPropertyStreamReader childReader = reader.GetChild(handle);
					if (childReader != null) {
						bool success = true;

						try {
							Urnstone urnstone = obj as Urnstone;
							if (urnstone != null) {
								success = urnstone.ImportContent(resKeyTable, objIdTable, childReader, Owner);
							}
							else if (obj is IPhoneCell) {
								// No Refunds, Refunds.
								if (AmountIn<IPhoneCell>() == 1) {
									// The count is taken before this phone is added, so it is
									// rejected when exactly one IPhoneCell is already stored.
									success = false;
								}
							}
							else {
								success = ((IExportableContent)obj).ImportContent(resKeyTable, objIdTable, childReader);
							}
						}
						catch (Exception) {
							success = false;
						}

						// Is this a good item?
						if (!success) {
							// No, remove and destroy it.	
							obj.Destroy();
							continue;
						}
					}

					// Yes item is okay, so add it to inventory.
					if (!TryToAdd(obj, false)) {
						obj.Destroy();
					}
				}
			}

			// Read capacity
			reader.ReadInt32(kHashMaxCapacity, out mMaxInventoryCapacity, 0);

			return true;
		}

		/// <summary>
		/// Compiled in only when INVENTORY_DEBUG is defined; otherwise calls to it are dropped.
		/// Stacks whose members do not all stack with the first have their objects destroyed and
		/// the stack removed. Dictionary.Add throws if the same object id appears twice.
		/// </summary>
		[System.Diagnostics.Conditional("INVENTORY_DEBUG")]
		public void ValidateInventory() {
			// All objects
			Dictionary<ObjectGuid, InventoryItem> check = new Dictionary<ObjectGuid, InventoryItem>();
			List<uint> removals = null;

			foreach (KeyValuePair<uint, InventoryStack> pair in mItems) {
				uint stackNum = pair.Key;
				ListSorted<InventoryItem> sorted = pair.Value.List;
				if (IsValidStack(sorted) == false) {
					if (removals == null) {
						removals = new List<uint>();
					}
					removals.Add(stackNum);
				}
				else {
					foreach (InventoryItem item in sorted) {
						if (!item.Object.HasBeenDestroyed) {
							ObjectGuid guid = item.Object.ObjectId;
							check.Add(guid, item);
							ItemComponent ic = item.Object.ItemComp;
						}
					}
				}
			}

			if (removals != null) {
				foreach (uint stackNum in removals) {
					foreach (InventoryItem item in mItems[stackNum].List) {
						item.Object.Destroy();
					}
					mItems.Remove(stackNum);
				}
			}
		}

		/// <summary>
		/// From each stack whose first object is a non-seed Ingredient, takes up to three items
		/// that are not in use, in stack order.
		/// </summary>
		internal List<Ingredient> GetCookableIngredients() {
			List<Ingredient> cookIngredientList = new List<Ingredient>();
			foreach (InventoryStack stack in mItems.Values) {
				Ingredient foodIngItem = stack.List[0].Object as Ingredient;
				if (foodIngItem != null && !PlantHelper.IsSeed(foodIngItem)) {
					for (int count = 0, index = 0; count < 3 && index < stack.List.Count; index++) {
						if (!stack.List[index].InUse) {
							cookIngredientList.Add(stack.List[index].Object as Ingredient);
							count++;
						}
					}
				}
			}
			return cookIngredientList;
		}

		/// <summary>
		/// There are three modes. Mushroom requests return the cheapest mushroom Ingredient. "Any"
		/// returns the cheapest item of the wanted ingredient type. A named request returns the
		/// first not-in-use item of that name; gems may also need a cut matching mData1, and metals
		/// a smelted cut when mBoolData1 is set. For example, "Any" over costs 5 and 3 returns the
		/// item costing 3. Only the named mode checks item in-use flags.
		/// </summary>
		public IGameObject FindAlchemyIngredient(AlchemyRecipe.AlchemyIngredientInfo ingredientInfo, bool checkInUse) {
			IGameObject gmObject = null;

			int minCost = int.MaxValue;
			bool any = ingredientInfo.mIngredientName == "Any";

			foreach (InventoryStack stack in mItems.Values) {
				if (checkInUse && stack.InUse) {
					continue;
				}

				IAlchemyIngredient foodIngItem = stack.List[0].Object as IAlchemyIngredient;
				Ingredient foodIngItem2 = stack.List[0].Object as Ingredient;
				if (ingredientInfo.mIngredientType == AlchemyRecipe.AlchemyIngredientType.Mushroom && foodIngItem2 != null) {
					foreach (InventoryItem item in stack.List) {
						foodIngItem = item.Object as IAlchemyIngredient;
						foodIngItem2 = item.Object as Ingredient;
						if (foodIngItem2 != null && foodIngItem2.Data != null && foodIngItem != null && foodIngItem.Cost < minCost && foodIngItem2.Data.IsMushrooms) {
							minCost = foodIngItem.Cost;
							gmObject = item.Object;
						}
					}
				}
				else if (foodIngItem != null && ingredientInfo.mIngredientType == foodIngItem.AlchemyIngredientType) {
					if (any) {
						foreach (InventoryItem item in stack.List) {
							foodIngItem = item.Object as IAlchemyIngredient;
							if (foodIngItem != null && foodIngItem.Cost < minCost) {
								minCost = foodIngItem.Cost;
								gmObject = item.Object;
							}
						}
					}
					else if (foodIngItem.IngredientTypeName == ingredientInfo.mIngredientName) {
						foreach (InventoryItem item in stack.List) {
							foodIngItem = item.Object as IAlchemyIngredient;
							if (foodIngItem != null && (!checkInUse || !item.InUse)) {
								if (ingredientInfo.mIngredientType == AlchemyRecipe.AlchemyIngredientType.Gem) {
									bool cutMatch = !string.IsNullOrEmpty(ingredientInfo.mData1);
									if (cutMatch && !foodIngItem.IsMatchingCut(ingredientInfo.mData1)) {
										continue;
									}
									return item.Object;
								}
								else if (ingredientInfo.mIngredientType == AlchemyRecipe.AlchemyIngredientType.Metal) {
									bool cutMatch = ingredientInfo.mBoolData1;
									if (cutMatch && !foodIngItem.IsMatchingCut("smelted")) {
										continue;
									}
									return item.Object;
								}
								else {
									return item.Object;
								}
							}
						}
					}
				}
			}

			// Only the "Any" search and the mushroom search report the cheapest candidate they
			// collected; otherwise a result comes only from an early return.
			if (any || ingredientInfo.mIngredientType == AlchemyRecipe.AlchemyIngredientType.Mushroom) {
				return gmObject;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Has the shape of an ItemTestFunction so it can filter Find calls; customData is ignored.
		/// </summary>
		public static bool ObjectHasInventory(IGameObject obj, object customData) {
			return ((obj != null) && (obj.Inventory != null));
		}

		/// <summary>
		/// Stops music on every stored portable MP3 player.
		/// </summary>
		public void TurnOfMP3() {
			foreach (InventoryStack stack in mItems.Values) {
				foreach (InventoryItem item in stack.List) {
					IPortableMp3Player isMP3 = item.Object as IPortableMp3Player;
					if (isMP3 != null) {
						isMP3.StopMusic();
					}
				}
			}
		}

		/// <summary>
		/// Mutes every stored portable MP3 player.
		/// </summary>
		public void MuteMP3() {
			foreach (InventoryStack stack in mItems.Values) {
				foreach (InventoryItem item in stack.List) {
					IPortableMp3Player isMP3 = item.Object as IPortableMp3Player;
					if (isMP3 != null) {
						isMP3.MutePlayer();
					}
				}
			}
		}

		/// <summary>
		/// Calls SetVolume on every stored portable MP3 player.
		/// </summary>
		public void UnmuteMP3() {
			foreach (InventoryStack stack in mItems.Values) {
				foreach (InventoryItem item in stack.List) {
					IPortableMp3Player isMP3 = item.Object as IPortableMp3Player;
					if (isMP3 != null) {
						isMP3.SetVolume();
					}
				}
			}
		}

		// In inventory, not a future object and not broken.
		public IComputer FindUsableLaptop() {
			// Returns the first match in dictionary order and ignores in-use flags.
			List<IComputer> laptops =  FindAll<IComputer>(false);
			foreach (IComputer laptop in laptops) {
				if (!(laptop is IFutureObject) && !laptop.Repairable.Broken) {
					return laptop;
				}
			}
			return null;
		}
	}
}
