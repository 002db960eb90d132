/*
 * Shows a one-of-a-kind SpawnedObject at this spawner's spot until the active household has
 * obtained it, using a static key and instance name kept separately for each SpawnedObject type.
 * Sim selection, household split or merge, leaving build/buy, and the spawned object's destruction
 * all lead to CheckSpawnedObject, which reseats the spawner in its parent slot, creates or removes
 * the spawned object, and sets how the spawner looks. Entering build/buy, Destroy and claiming
 * release the spawned object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.UI;
using Environment = Sims3.SimIFace.Environment;

namespace Sims3.Gameplay.Abstracts
{
	public abstract class UniqueObjectSpawner<SpawnedObject> : ObjectWithFlexibleBuyModePlacement, IUniqueObjectSpawner, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, IBuildBuyListener where SpawnedObject : UniqueObject
	{
		/// <summary>
		/// Ownership bit tested against the active household's UniqueObjectsObtained mask.
		/// </summary>
		public static UniqueObjectKey sSpawnedObjectKey;

		public static string sSpawnedObjectInstance;

		/// <summary>
		/// The object currently out in the world for this spawner, or null when none is spawned or
		/// it was claimed or destroyed.
		/// </summary>
		SpawnedObject mSpawnedObject;

		EventListener mOnSimSelectedEventListener;

		Slot mSlot;

		public UniqueObjectSpawner()
		{
		}

		public override void OnStartup()
		{
			// Remove-then-add keeps a single handler if OnStartup runs more than once; the
			// Sim-selected listener is likewise added only once.
			GameEntryMovingModel.SplitMergeHouseholdsComplete -= new VoidEventHandler(this.GameEntryMovingModel_SplitMergeHouseholdsComplete);
			GameEntryMovingModel.SplitMergeHouseholdsComplete += new VoidEventHandler(this.GameEntryMovingModel_SplitMergeHouseholdsComplete);
			if (this.mOnSimSelectedEventListener == null)
			{
				this.mOnSimSelectedEventListener = EventTracker.AddListener(EventTypeId.kEventSimSelected, new ProcessEventDelegate(OnSimSelected));
			}
		}

		void GameEntryMovingModel_SplitMergeHouseholdsComplete()
		{
			this.CheckSpawnedObjectFromCallback();
		}

		ListenerAction OnSimSelected(Event e)
		{
			this.CheckSpawnedObjectFromCallback();
			return ListenerAction.Keep;
		}

		void CheckSpawnedObjectFromCallback()
		{
			// Edit-in-game mode counts as buy mode here, so no object is spawned while editing.
			this.CheckSpawnedObject(LotManager.sIsBuildBuyModeOn || Environment.HasEditInGameModeSwitch);
		}

		[Conditional("EA_DEBUG"), Conditional("EA_DEBUGRELEASE")]
		public static void Validate()
		{
			SpawnedObject[] objects = Queries.GetObjects<SpawnedObject>();
			bool flag = false;
			Dictionary<ulong, bool> dictionary = new Dictionary<ulong, bool>();
			SpawnedObject[] aobj = objects;
			for (int i = 0; i < aobj.Length; i++)
			{
				SpawnedObject spawnedObject = aobj[i];
				if (spawnedObject.Unclaimed)
				{
					flag = true;
				}
				else if (spawnedObject.Household != null)
				{
					dictionary.ContainsKey(spawnedObject.Household.HouseholdId);
					spawnedObject.Household.HasObtained(UniqueObjectSpawner<SpawnedObject>.sSpawnedObjectKey);
					dictionary[spawnedObject.Household.HouseholdId] = true;
				}
			}
			UniqueObjectSpawner<SpawnedObject>[] objects2 = Queries.GetObjects<UniqueObjectSpawner<SpawnedObject>>();
			int count = objects2.Length;
		}

		public override void OnHandToolPlacementInSlot(IGameObject objectSlottedInto, Slot slot)
		{
			this.mSlot = slot;
			base.OnHandToolPlacementInSlot(objectSlottedInto, slot);
		}

		public override void Destroy()
		{
			this.DestroySpawnedObject();
			EventTracker.RemoveListener(this.mOnSimSelectedEventListener);
			GameEntryMovingModel.SplitMergeHouseholdsComplete -= new VoidEventHandler(this.GameEntryMovingModel_SplitMergeHouseholdsComplete);
			base.Destroy();
		}

		public void OnEnterBuildBuyMode()
		{
			this.DestroySpawnedObject();
			this.UpdateAppearance(true);
		}

		public void OnExitBuildBuyMode()
		{
			this.CheckSpawnedObject(false);
		}

		void CheckSpawnedObject(bool inBuyMode)
		{
			if (base.Parent != null)
			{
				// With no slot recorded yet, the parent's containment slots are searched for the
				// one holding this spawner.
				if (this.mSlot == 0)
				{
					Slot[] containmentSlots = base.Parent.GetContainmentSlots();
					Slot[] array = containmentSlots;
					for (int i = 0; i < array.Length; i++)
					{
						Slot slot = array[i];
						if (base.Parent.GetContainedObject(slot) == this)
						{
							this.mSlot = slot;
							break;
						}
					}
				}
				// The facing is saved before UnParent and set again after reattaching to the same
				// slot, so the spawner keeps its direction.
				Vector3 forwardVector = base.ForwardVector;
				ObjectGuid objectId = base.Parent.ObjectId;
				base.UnParent();
				ObjectGuid cObjectId = base.ObjectId;
				int slotNum = (int)this.mSlot;
				Slots.AttachToSlot(cObjectId, objectId, (uint)slotNum, false);
				base.SetForward(forwardVector);
			}
			if (!inBuyMode && !Environment.HasEditInGameModeSwitch && Sims3.Gameplay.CAS.Household.ActiveHousehold != null)
			{
				// True when the household lacks the bit: an obtained mask 0b0101 AND key 0b0010
				// gives 0, so the object is spawned; with key 0b0100 the result is nonzero and any
				// spawned object is removed.
				bool flag2 = 0uL == (Sims3.Gameplay.CAS.Household.ActiveHousehold.UniqueObjectsObtained & UniqueObjectSpawner<SpawnedObject>.sSpawnedObjectKey);
				if (flag2 && this.mSpawnedObject == null)
				{
					// The object is created out of the world, attached to the spawner's slot,
					// given this spawner's id, position and facing, and only then added to the
					// world.
					this.mSpawnedObject = (GlobalFunctions.CreateObjectOutOfWorld(UniqueObjectSpawner<SpawnedObject>.sSpawnedObjectInstance) as SpawnedObject);
					if (this.mSpawnedObject != null)
					{
						if (base.Parent != null)
						{
							ObjectGuid cObjectId = this.mSpawnedObject.ObjectId;
							ObjectGuid objectId = base.Parent.ObjectId;
							int slotNum = (int)this.mSlot;
							Slots.AttachToSlot(cObjectId, objectId, (uint)slotNum, true);
						}
						this.mSpawnedObject.SetSpawnData(base.ObjectId, base.IsOnWall);
						this.mSpawnedObject.SetPosition(base.Position);
						this.mSpawnedObject.SetForward(base.ForwardVector);
						this.mSpawnedObject.AddToWorld();
						this.mSpawnedObject.UpdateGeoStateAndFootprint();
					}
				}
				if (!flag2 && this.mSpawnedObject != null)
				{
					this.DestroySpawnedObject();
				}
			}
			this.UpdateAppearance(inBuyMode);
		}

		void DestroySpawnedObject()
		{
			if (this.mSpawnedObject != null)
			{
				// Detaching before destroying separates it from this spawner, and clearing the
				// field lets a later check spawn a new one.
				this.mSpawnedObject.DetachFromSpawner();
				this.mSpawnedObject.Destroy();
				this.mSpawnedObject = default(SpawnedObject);
			}
		}

		void UpdateAppearance(bool inBuyMode)
		{
			// While a spawned object exists the spawner itself is hidden; otherwise in buy mode it
			// shows at 0.8 opacity with a white tint, in edit-in-game mode with a red tint, and
			// elsewhere its model is hidden.
			if (this.mSpawnedObject != null)
			{
				base.SetHiddenFlags(~HiddenFlags.Nothing);
                this.mSpawnedObject.UpdateGeoStateAndFootprint();
				return;
			}
			if (inBuyMode)
			{
				base.SetHiddenFlags(HiddenFlags.Nothing);
				base.SetColorTint(1f, 1f, 1f, 0f);
				base.SetOpacity(0.8f, 0f);
				return;
			}
			if (Environment.HasEditInGameModeSwitch)
			{
				base.SetHiddenFlags(HiddenFlags.Nothing);
				base.SetColorTint(1f, 0f, 0f, 0f);
				base.SetOpacity(0.8f, 0f);
				return;
			}
			base.SetHiddenFlags(HiddenFlags.Nothing);
			base.SetHiddenFlags(HiddenFlags.Model);
		}

		public void OnClaimed(UniqueObject obj)
		{
			// Only this spawner's own object is released; it is detached but, unlike in
			// DestroySpawnedObject, left in the world.
			if (obj != this.mSpawnedObject)
			{
				return;
			}
			this.mSpawnedObject.DetachFromSpawner();
			this.mSpawnedObject = default(SpawnedObject);
		}

		public void OnDestroyed(UniqueObject obj)
		{
			if (obj == this.mSpawnedObject)
			{
				this.mSpawnedObject = default(SpawnedObject);
			}
			// The check runs with inBuyMode false, so a replacement can be spawned if the active
			// household still lacks the bit.
			this.CheckSpawnedObject(false);
		}
	}
}
