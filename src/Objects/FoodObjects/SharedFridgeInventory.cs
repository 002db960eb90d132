/*
 * Holds one inventory per household, kept out of the world, whose food items are shared by every
 * fridge on the household's home lot. Inventory stack events keep a list of spoiled items, switch
 * the stink effect on or off on each fridge of the home lot, and rescale each spoilable's spoilage
 * time by a shared multiplier. UpdateFridgeSpoilageMultiplier derives that multiplier from the
 * lot's fridges and rescales the stored items when it changes. Create registers the object with
 * the simulator and the household persist group, and Dispose detaches it. Assigning
 * CurrOpenedFridge moves the previous value into LastOpenedFridge.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class SharedFridgeInventory : GameObject, IHouseholdInventory
	{
		/// <summary>
		/// Tunable count that the static property below exposes as a float.
		/// </summary>
		[Tunable]
		static int kMaxNumberOfRecipeServingsToTrack = 10;

		private Household mHousehold;

		public Household OwnerHousehold
		{
			get
			{
				return mHousehold;
			}
		}

		/// <summary>
		/// 0 means not yet computed; -1 wins over any other fridge value; 1 is used when no fridge
		/// gives a positive value.
		/// </summary>
		private float mFridgeSpoilageMultiplier;

		public float FridgeSpoilageMultiplier
		{
			get
			{
				return mFridgeSpoilageMultiplier;
			}
		}

		private GameObject mLastOpenedFridge;

		public GameObject LastOpenedFridge
		{
			get
			{
				return mLastOpenedFridge;
			}
		}

		private GameObject mCurrOpenedFridge;

		public GameObject CurrOpenedFridge
		{
			get
			{
				return mCurrOpenedFridge;
			}
			set
			{
				// Shifts the old current fridge into last before storing the new one, so assigning
				// the same fridge twice makes both equal.
				mLastOpenedFridge = mCurrOpenedFridge;
				mCurrOpenedFridge = value;
			}
		}

		public static float MaxNumberOfRecipeServingsToTrack
		{
			get
			{
				return (float)kMaxNumberOfRecipeServingsToTrack;
			}
		}

		/// <summary>
		/// Spoiled items now in the inventory; the stink effect starts when the first one is added
		/// and stops when the list empties.
		/// </summary>
		private List<ISpoilable> SpoiledFood = new List<ISpoilable>();

		/// <summary>
		/// Constructors are private; Create is the entry point that also registers the object.
		/// </summary>
		private SharedFridgeInventory(Household household)
		{
			this.mHousehold = household;
		}

		private SharedFridgeInventory()
		{
		}

		public override void OnStartup()
		{
			// The inventory component is added at startup and fixed up before the event hook below
			// is attached.
			base.AddComponent<InventoryComponent>();
			base.InventoryComp.OnLoadFixup();
			// Routes every inventory change through InventoryEventCallback so SpoiledFood and
			// spoilage times stay current.
			this.Inventory.EventCallback += InventoryEventCallback;
		}

		public static SharedFridgeInventory Create(Household household)
		{
			SharedFridgeInventory sharedFridgeInventory = new SharedFridgeInventory(household);
			Simulator.AddObject(sharedFridgeInventory);
			Household.GetPersistGroup().AttachObject(sharedFridgeInventory);
			return sharedFridgeInventory;
		}

		public override void Dispose()
		{
			// The persist group may be null here, so detaching is skipped in that case.
			IScriptObjectGroup persistGroup = Household.GetPersistGroup();
			if (persistGroup != null)
			{
				persistGroup.DetachObject(this);
			}
			base.Dispose();
		}

		/// <summary>
		/// Static pass that recomputes the multiplier for any inventory still at 0 or 1. It then
		/// destroys ingredients that are not in use, sit in no inventory and lie at the world
		/// origin.
		/// </summary>
		public static void CleanupFridgeRecipeCaches()
		{
			List<SharedFridgeInventory> objects = new List<SharedFridgeInventory>(Queries.GetObjects<SharedFridgeInventory>());
			foreach (SharedFridgeInventory current in objects)
			{
				if (current.FridgeSpoilageMultiplier == 0f || current.FridgeSpoilageMultiplier == 1f)
				{
					current.UpdateFridgeSpoilageMultiplier(null);
				}
			}
			List<Ingredient> objects2 = new List<Ingredient>(Queries.GetObjects<Ingredient>());
			foreach (Ingredient current2 in objects2)
			{
				if (!current2.InUse && current2.ItemComp != null && current2.ItemComp.InventoryParent == null && current2.Position == Vector3.Zero)
				{
					current2.Destroy();
				}
			}
		}

		/// <summary>
		/// Refuses placement so the object never appears on a lot.
		/// </summary>
		public override bool AddToLot()
		{
			return false;
		}

		public void InventoryEventCallback(uint stackNumber, InventoryEvent inventoryEvent, IGameObject obj)
		{
			// Only stack add, remove, create and delete events matter; all other events are
			// ignored.
			if (inventoryEvent != InventoryEvent.kStackAddedTo && inventoryEvent != InventoryEvent.kStackRemovedFrom && inventoryEvent != InventoryEvent.kStackCreated && inventoryEvent != InventoryEvent.kStackDeleted)
			{
				return;
			}
			ISpoilable spoilable = obj as ISpoilable;
			if (spoilable != null)
			{
				if (inventoryEvent == InventoryEvent.kStackAddedTo || inventoryEvent == InventoryEvent.kStackCreated)
				{
					// A spoiled item enters the list once, and each fridge on the home lot starts
					// its stink effect.
					if (spoilable.IsSpoiled && !this.SpoiledFood.Contains(spoilable))
					{
						this.SpoiledFood.Add(spoilable);
						if (this.OwnerHousehold != null && this.OwnerHousehold.LotHome != null)
						foreach (IFridge current in this.OwnerHousehold.LotHome.GetObjects<IFridge>())
						{
							current.StartFridgeFrontStinkVFX();
						}
					}
					// true marks the item as entering the fridge inventory and applies the current
					// multiplier to its spoilage time.
					spoilable.UpdateSpoilageTime(true, this.mFridgeSpoilageMultiplier);
					return;
				}
				if (inventoryEvent == InventoryEvent.kStackDeleted || inventoryEvent == InventoryEvent.kStackRemovedFrom)
				{
					if (this.SpoiledFood.Contains(spoilable))
					{
						this.SpoiledFood.Remove(spoilable);
					}
					// false marks the item as leaving, so its spoilage time is updated with the
					// same multiplier.
					spoilable.UpdateSpoilageTime(false, this.mFridgeSpoilageMultiplier);
					// The stink stops only when the item leaving was spoiled and no spoiled items
					// remain.
					if (spoilable.IsSpoiled && !this.HasSpoiledFood() && this.OwnerHousehold != null && this.OwnerHousehold.LotHome != null)
					{
						foreach (IFridge current2 in this.OwnerHousehold.LotHome.GetObjects<IFridge>())
						{
							current2.StopFridgeFrontStinkVFX();
						}
					}
				}
			}
		}

		public void UpdateFridgeSpoilageMultiplier(IFridge fridgeToIgnore)
		{
			// Without a home lot there are no fridges to read, so the multiplier is left
			// unchanged.
			Lot lotHome = mHousehold.LotHome;
			if (lotHome == null)
			{
				return;
			}
			// The old value is kept for the rescale, with 0 read as 1 so an uncomputed multiplier
			// compares and rescales as the default.
			float num = mFridgeSpoilageMultiplier;
			if (num == 0f)
			{
				num = 1f;
			}
			// Takes the largest fridge value starting from 0, and -1 ends the search at once. With
			// fridges at 0.5 and 0.8 the result is 0.8, and with a -1 fridge the result is -1.
			mFridgeSpoilageMultiplier = 0f;
			List<IFridge> list = new List<IFridge>(lotHome.GetObjects<IFridge>());
			// Leaves one fridge out of the calculation when the caller passes it.
			if (fridgeToIgnore != null && list.Contains(fridgeToIgnore))
			{
				list.Remove(fridgeToIgnore);
			}
			foreach (IFridge current in list)
			{
				if (current.SpoilageMultiplier > this.mFridgeSpoilageMultiplier || current.SpoilageMultiplier == -1f)
				{
					mFridgeSpoilageMultiplier = current.SpoilageMultiplier;
					if (this.mFridgeSpoilageMultiplier == -1f)
					{
						break;
					}
				}
			}
			// No fridges, or none with a positive value, falls back to 1.
			if (this.mFridgeSpoilageMultiplier == 0f)
			{
				this.mFridgeSpoilageMultiplier = 1f;
			}
			// An unchanged multiplier needs no rescaling of stored items.
			if (num == this.mFridgeSpoilageMultiplier)
			{
				return;
			}
			List<ISpoilable> list2 = this.Inventory.FindAll<ISpoilable>(true);
			foreach (ISpoilable current2 in list2)
			{
				// Each stored spoilable converts its remaining time from the old multiplier to the
				// new one.
				current2.UpdateSpoilageTimeFromFridge(num, mFridgeSpoilageMultiplier);
			}
		}

		public bool HasSpoiledFood()
		{
			return this.SpoiledFood.Count > 0;
		}

		public bool RemoveSpoiledFood()
		{
			bool result = false;
			// RemoveByForce can fire InventoryEventCallback, which may already drop the item from
			// SpoiledFood. The check below removes the head only if it is still the same item, so
			// another entry is never dropped by mistake.
			while (this.SpoiledFood.Count > 0)
			{
				ISpoilable spoilable = this.SpoiledFood[0];
				this.Inventory.RemoveByForce(spoilable);
				if (this.SpoiledFood.Count > 0 && this.SpoiledFood[0] == spoilable)
				{
					this.SpoiledFood.RemoveAt(0);
				}
				spoilable.Destroy();
				result = true;
			}
			// The stink effects stop only if at least one item was removed.
			if (result && OwnerHousehold != null && OwnerHousehold.LotHome != null)
			{
				foreach (IFridge current in this.OwnerHousehold.LotHome.GetObjects<IFridge>())
				{
					current.StopFridgeFrontStinkVFX();
				}
			}
			return result;
		}

		public void FoodSpoiledCallback(ISpoilable container)
		{
			// The stink starts only on the change from no spoiled food to some.
			if (!this.HasSpoiledFood() && this.OwnerHousehold != null && this.OwnerHousehold.LotHome != null)
			{
				foreach (IFridge current in this.OwnerHousehold.LotHome.GetObjects<IFridge>())
				{
					current.StartFridgeFrontStinkVFX();
				}
			}
			// The Contains check keeps the list free of duplicates if the inventory event has
			// already added this item.
			if (!this.SpoiledFood.Contains(container))
			{
				this.SpoiledFood.Add(container);
			}
		}

		public void OnInventoryImportCallback()
		{
			// Forgets all tracked spoiled items on import; the fridge stink effects are not
			// changed here.
			this.SpoiledFood.Clear();
		}

		/// <summary>
		/// Left empty so this object gets no owner lot; items get the household's lot through
		/// SetLotOwner below.
		/// </summary>
		public override void SetOwnerLot(Lot lot)
		{
		}

		void IHouseholdInventory.SetLotOwner(IGameObject obj)
		{
			// Items receive the household's home lot as owner; with no household or home lot
			// nothing is set.
			if (OwnerHousehold != null && OwnerHousehold.LotHome != null)
			{
				obj.SetOwnerLot(OwnerHousehold.LotHome);
			}
		}
	}
}
