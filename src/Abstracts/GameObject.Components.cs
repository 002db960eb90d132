using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay.UI;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Roles;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Abstracts
{
	public abstract partial class GameObject : ScriptObject, IGameObject, 
		IObjectUI, IAlarmOwner
	{
		/// <summary>
		/// Implementation of pickup from an Inventory, eg. pick this GameObject up into the hand.
		/// This will look to see if this GameObject is in an Inventory and picks it up into the hand
		/// if possible.  It bypasses all other picking mechanism and unregisteres the object from
		/// other systems as required.
		/// </summary>
		public void OnPickFromInventory(UIMouseEventArgs eventArgs, bool stackOfObjectsPicked)
		{
			Sim sim = Sim.ActiveActor;

			if (sim != null)
			{
				if (ItemComp != null && ItemComp.InventoryParent != null)
				{
					Inventory fromInventory = ItemComp.InventoryParent;

					// Items are only picked into the hand from inventories whose owner is neither
					// a Sim nor an IHasObjectInventoryInteractions. Those inventories skip this
					// block and get the pie menu further down instead.
					if (!(fromInventory.Owner is Sim || fromInventory.Owner is IHasObjectInventoryInteractions))
					{
						// Now make sure we aren't heading to this object...
						bool canPickUp = true;

						// If any referencing actor has this object as the target of its head
						// interaction while the object is in the world, pickup is blocked. One
						// such actor is enough, so the loop keeps going without breaking.
						foreach (IActor actor in mReferenceList)
						{
							InteractionInstance headInteraction = actor.InteractionQueue.GetHeadInteraction();

							if (headInteraction != null && headInteraction.Target == this)
							{
								if (InWorld)
								{
									canPickUp = false;
								}
							}
						}

						if (canPickUp)
						{
							canPickUp = HandToolAllowUserPickup();
						}

						if (canPickUp)
						{
							ITreasureChest treasureChest = fromInventory.Owner as ITreasureChest;

							if (treasureChest != null)
							{
								if (!treasureChest.CanItemsBeRemovedFromInventory())
								{
									canPickUp = treasureChest.CanItemsBeRemovedFromInventory();
								}
							}
						}

						if (canPickUp)
						{
							Inventory simInventory = sim.Inventory;

							if (stackOfObjectsPicked)
							{
								// The stack's objects are copied into a new list before the stack
								// is removed. The removal empties the stack, so without the copy
								// there would be nothing left to add to the Sim's inventory.
								uint stackNum = fromInventory.GetStackNumber(this);

								List<IGameObject> stackObjects = new List<IGameObject>(fromInventory.GetStackObjects(stackNum, true));

								// The Sim's inventory is only added to after removal from the
								// source succeeds. A failed add returns the stack to the source.
								if (fromInventory.TryToRemoveStack(stackNum))
								{
									if (!simInventory.TryToAddStack(stackObjects))
									{
										fromInventory.TryToAddStack(stackObjects);
									}
								}
							}
							else
							{
								// This is the single-object version of the same pattern: remove
								// from the source first, then add to the Sim's inventory.
								if (fromInventory.TryToRemove(this))
								{
									if (!simInventory.TryToAdd(this))
									{
										fromInventory.TryToAdd(this);
									}
								}
							}

							// Once pickup has been allowed, the method returns whether or not the
							// transfer succeeded. No pie menu is shown in that case.
							return;
						}
					}
				}
			}

			// Also if we get to here, we may want to example the object to determine what interactions are available
			// and throw up the pie menu, eg. treasure boxes can be smashed open and interacted with, even if
			// they are in the world and not in an inventory.
			if (sim != null && sim.InteractionQueue.CanPlayerQueue())
			{
				// Use inventory interactions 
				List<InteractionObjectPair> pairs = null;
				// Charred objects get a reduced menu from GetCharredInteractions instead of the
				// normal inventory interactions.
				if (Charred == true)
				{
					pairs = GetCharredInteractions(Sim.ActiveActor);
				}
				else
				{
					pairs = GetAllInventoryInteractionsForActor(Sim.ActiveActor);
				}

				// The pie menu is only offered when the player is allowed to queue more
				// interactions. Otherwise the greyed-out tooltip below is shown.
				PieMenu.TestAndBringUpPieMenu(this, eventArgs, GameObjectHit.NoHit, pairs, InteractionMenuTypes.Inventory,
					"Ui/Caption/HUD/InventoryPanel:GreyedOutTooltip", stackOfObjectsPicked, null);
			}
			else
			{
				PieMenu.ShowGreyedOutTooltip(Localization.LocalizeString("Gameplay/Abstracts/GameObject:TooManyInteractions"), eventArgs.MousePosition);
			}
		}

		/// <summary>
		/// Gets a list of all of the interactions available
		/// to a sim for this object
		/// </summary>
		/// <param name="sim">The sim to get the interactions for</param>
		/// <returns>A list of the interactions available for this sim</returns>
		public virtual List<InteractionObjectPair> GetCharredInteractions(Sim sim)
		{
			List<InteractionObjectPair> pairs = new List<InteractionObjectPair>();

			// Pets only get surface interactions, and only if this object has a
			// PetSurfaceComponent they can use. Otherwise the returned list is empty.
			if (sim.IsPet)
			{
				if (PetSurfaceComponent != null)
				{
					if (PetSurfaceComponent.CanUsePetSurface(sim))
					{
						pairs.Add(new InteractionObjectPair(JumpOnObject.Singleton, this));
						pairs.Add(new InteractionObjectPair(SleepAndNapOnObject.Singleton, this));
						pairs.Add(new InteractionObjectPair(SleepAndNapOnObject.NapSingleton, this));
						pairs.Add(new InteractionObjectPair(StretchOnObject.Singleton, this));
					}
				}
				return pairs;
			}

			// Every non-pet actor gets these four interactions on a charred object. The type
			// checks below then add extras for sittables, terrain mimics, stoves, rubble piles and
			// doors.
			pairs.Add(new InteractionObjectPair(
				Sims3.Gameplay.ObjectComponents.RepairableComponent.Replace.Singleton, this));
			pairs.Add(new InteractionObjectPair(
				Sims3.Gameplay.Actors.Sim.LootObject.Singleton, this));
			pairs.Add(new InteractionObjectPair(
				Sims3.Gameplay.ActiveCareer.ActiveCareers.ActiveFireFighter.SmashObject.Singleton, this));
			pairs.Add(new InteractionObjectPair(
				Sims3.Gameplay.Skills.InventingSkill.Detonate_Setup.Singleton, this));
			if (SittingHelpers.CastToSittable(this) != null)
			{
				pairs.Add(new InteractionObjectPair(
				Sims3.Gameplay.InteractionsShared.Sit.Singleton, this));
				pairs.Add(new InteractionObjectPair(
				Sims3.Gameplay.InteractionsShared.SitAndWait.MySingleton, this));
				pairs.Add(new InteractionObjectPair(
				Sims3.Gameplay.ChildAndTeenUpdates.Punishment.Sulk.Singleton, this));
			}
			if (this is ITerrainMimic)
			{
				// A terrain mimic also appends all of its normal interactions to the charred set.
				pairs.AddRange(GetAllInteractionsForActor(sim));
			}

			IStove stove = this as IStove;
			if (stove != null)
			{
				pairs.Add(new InteractionObjectPair(stove.GetFixGasLeakDefinition(), this));
			}

			IFireRubblePile rubblePile = this as IFireRubblePile;
			if (rubblePile != null)
			{
				pairs.Add(new InteractionObjectPair(rubblePile.GetClearFireRubbleDefinition(), this));
			}

			Door door = this as Door;
			if (door != null)
			{
				pairs.Add(new InteractionObjectPair(Door.BreakDownDoor.Singleton, this));
			}
			return pairs;
		}

		public virtual bool OnSelect(UIMouseEventArgs eventArgs)
		{
			return false;
		}

		/// <summary>
		/// Records a change in this object's current lotloc.
		/// </summary>
		public virtual void InternalOnSetLotCurrent(Lot lot)
		{
			Lot worldLot = LotManager.GetWorldLot();
			// A null lot, for either the stored current lot or the new one, stands for the world
			// lot. Moving from null to null therefore compares world lot with world lot and
			// returns early.
			Lot previousLot = (mLotCurrent != null) ? mLotCurrent : worldLot;
			Lot currentLot = (lot != null) ? lot : worldLot;

			if (mLotCurrent == currentLot)
			{
				return;
			}

			// The owner lot is updated from the raw argument, which may be null, before
			// mLotCurrent changes. UpdateOwnerLot only assigns an owner when none is set yet.
			UpdateOwnerLot(lot);

			previousLot.RefreshObjectCachesIfNecessary(this);

			// Reactions and room look-ats are only moved when the object previously had a real
			// recorded lot, not a defaulted world lot.
			if (mLotCurrent != null)
			{
				previousLot.MoveReactions(this, currentLot);
				previousLot.RemoveRoomLookAt(this, RoomId);
			}

			// Only non-Sim objects carry their inventory items and alarms across the lot change.
			// Sims instead check for a formal outfit switch.
			if (this is Sim == false)
			{
				if (Inventory != null)
				{
					ulong objectGroupId = ObjectGroupId;

					Inventory.MoveItemsToManager(objectGroupId);

					// The inventory's lot owner is only updated for non-world lots, so an
					// inventory keeps its previous owner when its object moves onto the world lot.
					if (currentLot != null && currentLot.IsWorldLot == false)
					{
						Inventory.SetLotOwner(currentLot);
					}
				}

				// Alarms of an object on the world lot live in the global alarm manager, not in a
				// per-lot manager.
				if (previousLot == worldLot)
				{
					AlarmManager.Global.MoveAlarms(this, currentLot);
				}
				else
				{
					previousLot.AlarmManager.MoveAlarms(this, currentLot);
				}
			}
			else
			{
				Sim sim = this as Sim;
				if (Sim.ShouldSwitchToFormalOutfitIfCocktail(sim, currentLot))
				{
					SimDescription simDesc = sim.SimDescription;
					// The formal outfit is only pushed for Sims not already in formal wear, with a
					// description, and without a service or an assigned role.
					if (sim.CurrentOutfitCategory != OutfitCategories.Formal && simDesc != null && 
						simDesc.Service == null && simDesc.AssignedRole == null)
					{
						sim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.GoingToRabbitHole, OutfitCategories.Formal);
					}
				}
			}

			// mLotCurrent is assigned last, so every step above still sees the old value through
			// previousLot and the mLotCurrent null check.
			mLotCurrent = currentLot;
		}

		/// <summary>
		/// Records a change in this object's current level.
		/// </summary>
		public virtual void InternalOnSetLevel(int level)
		{
			mLevel = level;
		}

		/// <summary>
		/// Records a change in both this object's current lotloc and this object's current level and room.
		/// Will only invoke RoomChanged once for either potential change.
		/// </summary>
		public virtual void InternalOnSetRoomAndLevel(int roomId, int level, int previousRoomId, Lot previousLot)
		{
			// LotCurrent is read as already updated. The previous lot comes from the caller, so a
			// lot change and a room change are both detected by comparing against it.
			Lot currentLot = LotCurrent;

			// Record the level change
			InternalOnSetLevel(level);

			// Record a room and lot change
			if (previousLot != currentLot || previousRoomId != roomId)
			{
				// Room look-at registration is only kept in step for objects that can be looked
				// at.
				if (CanBeLookedAt)
				{
					if (previousLot != null)
					{
						previousLot.RemoveRoomLookAt(this, previousRoomId);
					}

					if (currentLot != null)
					{
						currentLot.AddRoomLookAt(this, roomId);
					}
				}

				// mRoomId must be set before RoomChanged and UpdateCommodityInteractionMap run,
				// because the map update reads RoomId.
				mRoomId = roomId;
				// Invoke RoomChanged
				RoomChanged(roomId, previousRoomId, previousLot);
				UpdateCommodityInteractionMap();
			}
		}

		/// <summary>
		/// Update the CommodityInteractionMap assignment based on new room and lot assignments.
		/// </summary>
		private void UpdateCommodityInteractionMap()
		{
			Lot currentLot = LotCurrent;

			// A room id of -1 or no current lot takes the object out of any commodity interaction
			// map.
			if ((RoomId == -1) || (currentLot == null))
			{
				ChangeCommodityInteractionMap(null);
				return;
			}

			ChangeCommodityInteractionMap(currentLot.Map);
		}

		/// <summary>
		/// Records that this object has just changed from one lotloc to another.
		/// </summary>
		public virtual void LotChanged(Lot previousLot, int previousLevel, int previousRoomId) { }

		/// <summary>
		/// Records that this object has just changed to a new room within the same lotloc. Both roomIDs
		/// are global indexes to the rooms. If this is the first time the object was assigned to a room,
		/// the previous roomId will equal -1.
		/// </summary>
		protected virtual void RoomChanged(int roomId, int previousRoomId, Lot previousLot) { }

		/// <summary>
		/// Records that this object is no longer filming something in front of a green screen
		/// </summary>
		public virtual void InternalOnVideoStopped() { }

		/// <summary>
		/// Records a change in whether the camera follows this object
		/// </summary>
		public virtual void InternalOnCameraFollowEnabled(bool enabled) { }

		/// <summary>
		/// This is how to override the CommodityInteractionMap that is in use for a particular GameObject
		/// </summary>
		/// <param name="newValue">The CommodityInteractionMap that you want this object to be a part of</param>
		public void SetCommodityInteractionMap(CommodityInteractionMap newValue)
		{
			ChangeCommodityInteractionMap(newValue);
		}

		/// <summary>
		/// This changes which CommodityInteractionMap this object is a part of (including adding and removing it as required).
		/// </summary>
		/// <param name="newValue">The CommodityInteractionMap that you want this object to be a part of</param>
		protected virtual void ChangeCommodityInteractionMap(CommodityInteractionMap newValue)
		{
			// Assigning the same map again does nothing, which avoids removing the object and
			// adding it straight back. The old map is always left before the new one is joined.
			if (mCurrentCommodityInteractionMap == newValue)
			{
				return;
			}

			if (mCurrentCommodityInteractionMap != null)
			{
				mCurrentCommodityInteractionMap.RemoveObject(this);
			}

			mCurrentCommodityInteractionMap = newValue;

			if (mCurrentCommodityInteractionMap != null)
			{
				mCurrentCommodityInteractionMap.AddObject(this);
			}
		}

		public CommodityInteractionMap CurrentCommodityInteractionMap
		{
			get { return mCurrentCommodityInteractionMap; }
		}

		/// <summary>
		/// Gets the object group ID in which an object exists. 0 (World) is the default group
		/// and a new one is created each time a lot is loaded. 
		/// </summary>
		public virtual ulong ObjectGroupId
		{
			get
			{
				ulong result = World.GetManagerIdForObject(Proxy.ObjectId);
				// A manager id of 0 means no lot manager owns the object, so the global object
				// manager id is returned instead.
				if (result == 0L)
				{
					result = World.GlobalObjectManagerId.mValue;
				}

				return result;
			}
		}

		/// <summary>
		/// Marks the game object as belonging to the specified lot. This exists so a lot can mark
		/// objects that not immediately part of a lot (i.e. owned) such as those in an inventory.
		/// </summary>
		public virtual void SetOwnerLot(Lot lot)
		{
			mOwnerLot = lot;

			if (Inventory != null)
			{
				Inventory.SetLotOwner(lot);
			}

			// Recurse through all the containees and set the owner lot to be the same thing
			List<GameObject> containeeList = GetContainedObjectList<GameObject>(GetContainmentSlots());
			foreach (GameObject containee in containeeList)
			{
				containee.SetOwnerLot(lot);
			}
		}

		public Lot GetOwnerLot()
		{
			return mOwnerLot;
		}

        /// <summary>
        /// Get a string identifying the object and any key attributes for an inventory stack.
        /// </summary>
		public virtual string GetLocalizedNameForInventoryStack()
		{
			return null;
		}

        /// <summary>
        /// Gets the maximum number of items in this stack, if this item can stack.
        /// </summary>
		public virtual int GetStackCapacity()
		{
			return 0;
		}

        /// <summary>
        /// Gets the name for the object picker - should be overridden if the default (localized) name is not enough 
        /// to disambiguate the object.
        /// (It should be prefaced with Gameplay/Objects so it can be localized)
        /// </summary>
		public virtual string GetObjectPickerUiName()
		{
			return GetLocalizedName();
		}

		public virtual string GetLocalizedName()
		{
			return BaseGetLocalizedName();
		}

		public ulong GetNameKey()
		{
			return BaseGetNameKey();
		}

		protected string BaseGetLocalizedName()
		{
			NameComponent comp = NameComponent;
			if ((comp != null) && (comp.Name != null))
			{
				return comp.Name;
			}

			return CatalogName;
		}

		protected ulong BaseGetNameKey()
		{
			BuildBuyProduct product = Product;
			if (product == null)
			{
				return 0;
			}

			return product.CatalogNameKey;
		}

		/// <summary>
		/// Checks if this object's owner lot should be updated, and if so, does that.
		/// </summary>
		private void UpdateOwnerLot(Lot lot)
		{
			// The owner lot is only set once, when none exists yet and a lot is given. Later lot
			// changes never reassign it here.
			if ((mOwnerLot == null) && (lot != null))
			{
				// Don't change the owner if it's not world
				if ((lot != null)
					&& (lot.LotId != ulong.MaxValue))
				{
					SetOwnerLot(lot);
				}
				else if (InInventory == true)
				{
					// Unowned objects in inventories with worldlot locations
					// should default to the ownership of the inventory owner.
					Inventory inv = Inventory.ParentInventory(this);
					if (inv != null)
					{
						Sim simOwner = inv.Owner as Sim;
						SharedFamilyInventory familyInventory = inv.Owner as SharedFamilyInventory;
						SharedFridgeInventory fridgeInventory = inv.Owner as SharedFridgeInventory;
						// Sim, family and fridge inventories map to their household's home lot.
						// Any other owner passes on its own owner lot.
						if (simOwner != null)
						{
							SetOwnerLot(simOwner.LotHome);
						}
						else if (familyInventory != null)
						{
							SetOwnerLot(familyInventory.OwnerHousehold.LotHome);
						}
						else if (fridgeInventory != null)
						{
							SetOwnerLot(fridgeInventory.OwnerHousehold.LotHome);
						}
						else
						{
							SetOwnerLot(inv.Owner.GetOwnerLot());
						}
					}
				}
			}
		}

		/// <summary>
		/// Defines whether or not objects stack (when not in Stackable InventoryWindow). In other words,
		/// objects of the same type.
		/// </summary>
		public virtual bool StacksWith(IGameObject other)
		{
			// Objects flagged DoesNotStack never stack. Otherwise two objects stack only when
			// their resource keys are equal.
			if ((other == null) || HasFlags(FlagField.DoesNotStack))
			{
				return false;
			}

			return (other.GetResourceKey() == GetResourceKey());
		}

		/// <summary>
		/// Called when the managed object is instantiated by initialization
		/// </summary>
		public sealed override ScriptExecuteType Init(bool postLoad)
		{
			// Init runs only once per object. Repeated calls just return the execute type without
			// re-running any setup.
			if (mbInited)
			{
				return GetScriptExecuteType();
			}
			mbInited = true;

			base.Init(postLoad);
			mProduct = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.BBBldgSimObject, GetResourceKey());
			if (mProduct != null)
			{
				mbProductInited = true;
			}

			while (mActorsUsingMe.Remove(null));
			if (postLoad)
			{
				if (mRoutingReferenceList != null)
				{
					int i = 0;
					// The index only advances when an entry is kept, so entries are not skipped
					// after a RemoveAt. Entries whose object id is no longer valid are dropped
					// after a load.
					while (i < mRoutingReferenceList.Count)
					{
						if ((mRoutingReferenceList[i] == null) || Sims3.SimIFace.Objects.IsValid(mRoutingReferenceList[i].ObjectId) == false)
						{
							mRoutingReferenceList.RemoveAt(i);
						}
						else
						{
							i++;
						}
					}
				}

				// OnLoad or OnCreation runs before the object is placed on a lot and before
				// OnStartup, as the overridable hooks document.
				OnLoad();
			}
			else
			{
				OnCreation();
			}

			if (AddToLot())
			{
				LotManager.PlaceObjectOnLot(this, Proxy.ObjectId);
			}
			OnStartup();

			// Components get OnLoad, on a load only, and then OnStartup, after the object's own
			// OnStartup. Null slots are removed without advancing the index.
			if (mObjComponents != null)
			{
				int compIndex = 0;
				while (compIndex < mObjComponents.Count)
				{
					ObjectComponent comp = mObjComponents[compIndex];
					if (comp != null)
					{
						if (postLoad == true)
						{
							comp.OnLoad();
						}
						comp.OnStartup();
						compIndex++;
					}
					else
					{
						mObjComponents.RemoveAt(compIndex);
					}
				}

				// An empty component list is set back to null, which is the state the other
				// component methods check for.
				if (mObjComponents.Count == 0)
					mObjComponents = null;
			}

			// Objects newly created while build/buy mode is on are owned by the active lot.
			if ((postLoad == false) && (LotManager.sIsBuildBuyModeOn == true))
			{
				SetOwnerLot(LotManager.ActiveLot);
			}

			UpdateOwnerLot(LotCurrent);

			return GetScriptExecuteType();
		}

		/// <summary>
		/// Whether or not this object should be added to a lot when created or loaded. 
		/// </summary>
		public virtual bool AddToLot()
		{
			return true;
		}

		public virtual ScriptExecuteType GetScriptExecuteType()
		{
			return ScriptExecuteType.Normal;
		}

		/// <summary>
		/// Called the first time the object is instantiated in the game (ie not loaded).
		/// By default, we don't override this - put in any one time initialization here. This gets
		/// called *before* OnStartup.
		/// </summary>
		public virtual void OnCreation()
		{}

		/// <summary>
		/// Called when instantiated from a load operation (using IPersistable.)
		/// By default, we don't override this. This gets called *before* the OnStartup() call.
		/// </summary>
		public virtual void OnLoad()
		{}

		public static void ValidateDataDrivenObjects()
		{
			// Delete any data driven objects that have non-sensical data.  Otherwise we will get a lot
			// of asserts and crashing in our loading
			Dictionary<ObjectGuid, GameObject> deleteList = new Dictionary<ObjectGuid, GameObject>();
			IDataDrivenObject[] objects = Queries.GetObjects<IDataDrivenObject>();

			foreach (IDataDrivenObject dataObject in objects)
			{
				if (dataObject.IsDataValid() == false)
				{
					GameObject gameObject = dataObject.GetObjectToDeleteOnInvalidData();
					deleteList[gameObject.ObjectId] = gameObject;
				}
			}

			int numDeleted = 1;
			foreach (GameObject gameObject in deleteList.Values)
			{
				numDeleted++;
				gameObject.Destroy();
			}
		}

		/// <summary>
		/// This is called on every lot change to clean up dangling references on
		/// every object across the game (except for the startup lot).
		/// </summary>
		public static void ValidateAllReferenceListsAndUseLists()
		{
			foreach (GameObject go in Queries.GetObjects<GameObject>())
			{
				go.ValidateReferenceListAndUseList();
			}
		}

		private void ValidateReferenceListAndUseList()
		{
			// Dead actors are collected first and removed afterwards, because a list cannot be
			// changed while a foreach walks it. A null proxy counts as dead.
			List<Sim> deadActorList = new List<Sim>();

			// Validate the reference list
			foreach (Sim sim in ReferenceList)
			{
				if (Simulator.GetProxyPreInit(sim.ObjectId) == null)
				{
					deadActorList.Add(sim);
				}
			}
			foreach (Sim sim in deadActorList)
			{
				ReferenceList.Remove(sim);
			}

			// Validate the usage list
			deadActorList.Clear();
			foreach (Sim sim in mActorsUsingMe)
			{
				if (Simulator.GetProxyPreInit(sim.ObjectId) == null)
				{
					deadActorList.Add(sim);
				}
			}
			foreach (Sim sim in deadActorList)
			{
				mActorsUsingMe.Remove(sim);
			}
		}

		public static void FixupObjectsWithFootprintsOnWorldLot()
		{
			IHasFootprintOnWorldLot[] objects = Queries.GetObjects<IHasFootprintOnWorldLot>();

			foreach (IHasFootprintOnWorldLot obj in objects)
			{
				if ((obj.LotCurrent != null) && obj.LotCurrent.IsWorldLot)
				{
					HiddenFlags flags = (HiddenFlags)World.ObjectGetHiddenFlags(obj.Proxy.ObjectId);

					// Only objects lacking the WorldFootprint flag are touched. The flag is set
					// and then the original flags are written back, so the stored hidden flags end
					// up unchanged.
					if (((flags & HiddenFlags.WorldFootprint) == 0))
					{
						HiddenFlags withFootprint = flags | HiddenFlags.WorldFootprint;
						World.ObjectSetHiddenFlagsWithWorldFootprint(obj.Proxy.ObjectId, (uint)withFootprint);
						World.ObjectSetHiddenFlagsWithWorldFootprint(obj.Proxy.ObjectId, (uint)flags);
					}
				}
			}
		}

		/// <summary>
		/// Called after an object is done getting/creating its information.  This is guaranteed to be
		/// before any editor functions are called.  This is called after load, creation, world init, etc
		/// and should be fairly low-cost. 
		/// 
		/// There is only one OnStartup across all scripts.  
		/// </summary>
		public virtual void OnStartup()
		{}

		private Type GetComponentType(Type type, out int currentVersionNumber)
		{
			// A throwaway component is built through its parameterless constructor, public or not,
			// only to read its BaseType. A type without such a constructor fails here.
			ObjectComponent oc = (ObjectComponent)type.GetConstructor(
				BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
				new Type[] { }, null).Invoke(null);

            object[] attributes = type.GetCustomAttributes(typeof(VersionAttribute), true);
            // Component types without a VersionAttribute are treated as version 0.
            if (attributes.Length == 0)
            {
                currentVersionNumber = 0;
            }
			else
			{
				currentVersionNumber = ((VersionAttribute)attributes[0]).mVersionNumber;
			}

			return oc.BaseType;
		}

		public bool AddComponent<C>(params object[] args) where C : ObjectComponent
		{
			Type type = typeof(C);

			// Static components are only accepted while the object has no simulator proxy, and
			// dynamic ones only when it has one. A mismatched type returns false and adds nothing.
			bool staticAllowed = (Simulator.GetProxy(ObjectId) == null);

			return AddComponentInternal(type, staticAllowed, args);
		}

		public bool AddComponentFromImport<C>(params object[] args) where C : ObjectComponent
		{
			Type type = typeof(C);

			return AddComponentInternal(type, true, args);
		}

		private bool AddComponentInternal(Type cType, bool staticAllowed, params object[] args)
		{
			if (staticAllowed)
			{
				if (typeof(StaticObjectComponent).IsAssignableFrom(cType) == false)
					return false;
			}
			else
			{
				if (typeof(DynamicObjectComponent).IsAssignableFrom(cType) == false)
					return false;
			}

			int currentVersionNumber;
			Type baseComponentType;

			Pair<Type, int> cachedInfo;
			// The base type and version are cached per component type, so GetComponentType, and
			// the instance it builds, runs only once per type.
			if (sComponentVersionCache.TryGetValue(cType, out cachedInfo))
			{
				baseComponentType = cachedInfo.First;
				currentVersionNumber = cachedInfo.Second;
			}
			else
			{
				baseComponentType = GetComponentType(cType, out currentVersionNumber);
				//will be calling invoke on it after this so caching this value should be fine
				sComponentVersionCache[cType] = new Pair<Type, int>(baseComponentType, currentVersionNumber);
			}

			// The owner object is always the first constructor argument, followed by the caller's
			// arguments. The constructor is looked up by the runtime types of these values, so a
			// null argument fails in GetType, and a subtype argument needs a matching constructor.
			List<object> cArgs = new List<object>();
			cArgs.Add(this);
			cArgs.AddRange(args);

			// Try to see if we have this, if so call validate
			ObjectComponent toAdd = null;
			if (mObjComponents == null)
			{
				mObjComponents = new List<ObjectComponent>();
			}
			else
			{
				// If several components share the base type, the last one in the list is the one
				// used.
				for (int i = 0; i < mObjComponents.Count; i++)
				{
					ObjectComponent comp = mObjComponents[i];
					if (comp != null)
					{
						if (comp.BaseType == baseComponentType)
						{
							toAdd = comp;
						}
					}
				}

				if (toAdd != null)
				{
					// An existing component with an older or newer version is upgraded through
					// UpdateVersion. The stored version only changes if that call reports success,
					// and in this case ValidateComponent is not called.
					if (toAdd.VersionNumber != currentVersionNumber)
					{
						bool updated = toAdd.UpdateVersion(currentVersionNumber, cArgs);
						if (updated)
						{
							typeof(ObjectComponent).GetField("mVersionNumber", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(toAdd, currentVersionNumber);
						}
						return updated;
					}
				}
			}

			if (toAdd == null)
			{
				// A new component is only created when a constructor matches the argument types.
				// With no match, the method returns false and adds nothing.
				List<Type> argTypes = cArgs.ConvertAll<Type>(delegate(object o) { return o.GetType(); });
				ConstructorInfo cinfo = cType.GetConstructor(argTypes.ToArray());
				if (cinfo != null)
				{
					toAdd = cinfo.Invoke(cArgs.ToArray()) as ObjectComponent;
					toAdd.OnCreation();

					typeof(ObjectComponent).GetField("mVersionNumber", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(toAdd, currentVersionNumber);
					mObjComponents.Add(toAdd);
					return true;
				}
			}
			else
			{
				// An existing component already at the current version is only validated, and the
				// method returns false.
				toAdd.ValidateComponent(cArgs);
			}
			// The method returns true only for a newly created component or a successful version
			// update.
			return false;
		}

		/// <summary>
		/// Removes a component from the base type object 
		/// </summary>
		/// <typeparam name="C"></typeparam>
		public void RemoveComponent<C>() where C : ObjectComponent
		{
			int currentVersionNumber;

			// The component type is also instantiated here to find its base type, and only the
			// first component with that base type is removed and disposed.
			Type baseComponentType = GetComponentType(typeof(C), out currentVersionNumber);

			RemoveComponentInternal(baseComponentType);
		}

		private void RemoveComponentInternal(Type cType)
		{
			if (mObjComponents != null)
			{
				for (int i = 0; i < mObjComponents.Count; i++)
				{
					if (mObjComponents[i].BaseType == cType)
					{
						mObjComponents[i].Dispose();
						mObjComponents.RemoveAt(i);
						break;
					}
				}
				if (mObjComponents.Count == 0)
				{
					mObjComponents = null;
				}
			}
		}

		private C GetComponent<C>() where C : ObjectComponent
		{
			// Try to see if we have this, if so call validate 
			if (mObjComponents != null)
			{
				Type baseComponentType = typeof(C);
				for (int i = 0; i < mObjComponents.Count; i++)
				{
					ObjectComponent comp = mObjComponents[i];
					if (comp != null)
					{
						// Matching is on BaseType against C exactly, so C must be the base
						// component type rather than a derived one.
						if (comp.BaseType == baseComponentType)
						{
							return (comp as C);
						}
					}
				}
			}

			return default(C);
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is donatable.
		/// </summary>
		public DonatableComponent Donatable
		{
			get { return GetComponent<DonatableComponent>(); }
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is repairable.
		/// </summary>
		public bool IsRepairable
		{
			get { return (GetComponent<RepairableComponent>() != null); }
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is repairable.
		/// </summary>
		public RepairableComponent Repairable
		{
			get { return GetComponent<RepairableComponent>(); }
		}

		public WorldBuilderDeathComponent WorldBuilderDeath
		{
			get { return GetComponent<WorldBuilderDeathComponent>(); }
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is upgradable.
		/// </summary>
		public bool IsUpgradable
		{
			get { return (GetComponent<UpgradableComponent>() != null); }
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is upgradable.
		/// </summary>
		public UpgradableComponent Upgradable
		{
			get { return GetComponent<UpgradableComponent>(); }
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is cleanable.
		/// </summary>
		public bool IsCleanable
		{
			get { return (GetComponent<CleanableComponent>() != null); }
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is cleanable.
		/// </summary>
		public CleanableComponent Cleanable
		{
			get { return GetComponent<CleanableComponent>(); }
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is tombstone.
		/// </summary>
		public ITombObjectComponent TombObjectComponent
		{
			get
			{
				ITombObjectComponent result;

				//We prioritize the Dynamic format over the Static format, because there are circumstances where we need a dynamic per-object id
				result = GetComponent<TombObjectDynamicComponent>();
				if (result != null)
					return result;

				result = GetComponent<TombObjectStaticComponent>();
				if (result != null)
					return result;

				// Objects that can have a tomb component but don't yet get the shared placeholder
				// instead of null.
				if (this is ICanHasTombObjectComponent)
					return TombObjectPlaceholderComponent.Singleton;

				return null;
			}
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is treasure.
		/// </summary>
		public TreasureComponent TreasureComponent
		{
			get { return GetComponent<TreasureComponent>(); }
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is treasure.
		/// </summary>
		public AdventureComponent AdventureComponent
		{
			get { return GetComponent<AdventureComponent>(); }
		}

		public string AdventureKey
		{
			get
			{
				// The adventure key comes from the adventure component first, then from the tomb
				// component, and is an empty string when neither exists.
				if (AdventureComponent != null)
				{
					return AdventureComponent.AdventureKey;
				}
				if (TombObjectComponent != null)
				{
					return TombObjectComponent.AdventureKey;
				}
				return String.Empty;
			}
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is sittable.
		/// </summary>
		public bool IsSittable
		{
			get { return (GetComponent<SittableComponent>() != null); }
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is sittable.
		/// </summary>
		public SittableComponent Sittable
		{
			get { return GetComponent<SittableComponent>(); }
		}

		[ScoringFunction]
		public static float SitInteractionModifier(Sim actor, InteractionObjectPair iop)
		{
			GameObject obj = (iop.Target as GameObject);
			ISittable sit = SittingHelpers.CastToSittable(obj);

			if (sit == null)
			{
				return 1f;
			}

			// Comfort raises the score linearly from 1. For example, with ComfyScore 5 and a
			// per-point value of 0.1, the modifier is 5 × 0.1 + 1 = 1.5.
			float modifier = (sit.ComfyScore*kSitAdditionalPercentPerComfyPoint) + 1f;

			modifier *= sit.GetCouchPotatoMultiplier(actor);

			// An object already in use scores 0 no matter what the other multipliers are.
			if (obj.InUse == true)
			{
				return 0.0f;
			}

			modifier *= Autonomy.Autonomy.SittingOnChairMultiplier(obj, actor);

			return modifier;
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is a choperate surface for pets.
		/// </summary>
		public PetSurfaceComponent PetSurfaceComponent
		{
			get { return GetComponent<PetSurfaceComponent>(); }
		}

		/// <summary>
		/// For multi-part objects this property determines if an object is an inventory item
		/// </summary>
		public bool IsItem
		{
			get { return (ItemComp != null); }
		}

		/// <summary>
		/// For multi-part objects this property returns the Item component.
		/// </summary>
		public ItemComponent ItemComp
		{
			get
			{
				ItemComponent itemComponent = GetComponent<ItemComponent>();
				if (itemComponent == null)
				{
					// Ingredients carry their own item component type, so it is looked up when no
					// plain ItemComponent exists.
					itemComponent = GetComponent<Objects.FoodObjects.IngredientItemComponent>();
				}
				return itemComponent;
			}
		}

		/// <summary>
		/// For multi-part objects this property determines if an object has inventory capacity.
		/// </summary>
		public bool HasInventory
		{
			get { return (GetComponent<InventoryComponent>() != null); }
		}

		/// <summary>
		/// To keep a pile of ingredients hidden from inventory count,
		/// we cannot do null check in this property.
		/// It has to be done in specific area of code. Thus having a virtual
		/// to override that.
		/// </summary>
		public virtual InventoryComponent InventoryComp
		{
			get { return GetComponent<InventoryComponent>(); }
		}
		/// <summary>
		/// For multi-part objects this property returns the inventory of the inventory component.
		/// </summary>
		public Inventory Inventory
		{
			get
			{
				InventoryComponent inventoryComponent = InventoryComp;
				if (inventoryComponent != null)
					return inventoryComponent.Inventory;

				return null;
			}
		}

		public void SetInventorysLot(Lot lot)
		{
			// A null lot leaves the inventory's owner unchanged.
			if (lot != null)
			{
				Inventory inventory = Inventory;
				if (inventory != null)
				{
					inventory.SetLotOwner(lot);
				}
			}
		}
	}
}
