/*
 * Defines the record kept for one inventory object and the stack that groups such records.
 * InventoryStack returns InventoryEvent values (created, added to, removed from, deleted), which
 * Inventory forwards to its callbacks. The stack's Hidden flag is set from its first item only.
 * CompareTo ranks higher-quality ingredients, or otherwise more valuable objects, ahead of others.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay
{
	[Persistable]
	public class InventoryItem : IComparable<InventoryItem>
	{
		private IGameObject mObject;

		private uint mStackNumber;

		private bool mInUse;

		public IGameObject Object
		{
			get
			{
				return mObject;
			}
		}

		public uint StackNumber
		{
			get
			{
				return mStackNumber;
			}
		}

		public bool InUse
		{
			get
			{
				return mInUse;
			}
			set
			{
				mInUse = value;
			}
		}

		private InventoryItem()
		{
		}

		public InventoryItem(IGameObject obj, uint stackNum)
		{
			mObject = obj;
			mStackNumber = stackNum;
			mInUse = false;
		}

		/// <summary>
		/// Quality is compared only when both objects are live Ingredients. Otherwise Value
		/// decides: for values 50 and 20, the result is 20 - 50 = -30, so the item worth 50 ranks
		/// first.
		/// </summary>
		public int CompareTo(InventoryItem other)
		{
			Ingredient ingredient = mObject as Ingredient;
			if (ingredient != null && !ingredient.HasBeenDestroyed)
			{
				Ingredient ingredient2 = other.mObject as Ingredient;
				if (ingredient2 != null && !ingredient2.HasBeenDestroyed)
				{
					return -ingredient.GetQuality().CompareTo(ingredient2.GetQuality());
				}
			}
			return other.mObject.Value - mObject.Value;
		}
	}

	[Persistable]
	public class InventoryStack
	{
		public ListSorted<InventoryItem> List;

		public bool Hidden;

		public bool InUse;

		public InventoryStack()
		{
		}

		/// <summary>
		/// The list is created on the first add, which is why a stack just registered by
		/// Inventory.GetStack has a null List. That first add returns kStackCreated.
		/// </summary>
		public InventoryEvent AddItem(InventoryItem newItem)
		{
			InventoryEvent result = InventoryEvent.kStackAddedTo;
			if (List == null)
			{
				List = new ListSorted<InventoryItem>();
				Hidden = newItem.Object is IHiddenInInventory;
				result = InventoryEvent.kStackCreated;
			}
			List.Add(newItem);

			return result;
		}

		public InventoryEvent RemoveItem(InventoryItem item)
		{
			List.Remove(item);
			if (List.Count == 0)
			{
				return InventoryEvent.kStackDeleted;
			}
			return InventoryEvent.kStackRemovedFrom;
		}
	}
}
