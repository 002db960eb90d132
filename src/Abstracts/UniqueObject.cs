/*
 * A claimable one-of-a-kind object that belongs to the sim whose SimDescriptionId it stores. It
 * becomes claimed when it is added to an inventory: the claim records the sim, sets the object's
 * key bits in the household's UniqueObjectsObtained, watches for that sim's death so the claim can
 * pass on, and notifies the spawner. Household split and merge events either move the object with
 * the sims or leave it behind, and destroy it when the receiving household already has one. Export
 * and import reject unclaimed objects. The nested interaction offers Claim only while the object
 * is unclaimed and Put In Inventory only once it is claimed.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Abstracts
{
	public abstract class UniqueObject : ObjectWithFlexibleBuyModePlacement
	{
		/// <summary>
		/// Both definitions share this Run. Their tests are exact opposites on Unclaimed, so the
		/// two are never offered for the same object at once.
		/// </summary>
		public class UniqueObject_Claim : PutInInventory
		{
			public static readonly InteractionDefinition ClaimSingleton = new ClaimDefinition();
			public static readonly InteractionDefinition PutInInventorySingleton = new PutInInventoryDefinition();
			[DoesntRequireTuning]
			public class ClaimDefinition : InteractionDefinition<Sim, UniqueObject, UniqueObject_Claim>
			{
				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return UniqueObject_Claim.LocalizeString("ClaimInteractionName", new object[0]);
				}
				protected override bool Test(Sim a, UniqueObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.Unclaimed;
				}
			}
			[DoesntRequireTuning]
			public class PutInInventoryDefinition : PutInInventory.Definition
			{
				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return UniqueObject_Claim.LocalizeString("PutInInventoryInteractionName", new object[0]);
				}
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					UniqueObject uniqueObject = target as UniqueObject;
					return !uniqueObject.Unclaimed && base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}
			private const string sLocalizationKey = "Gameplay/Abstracts/UniqueObject/Claim";
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Abstracts/UniqueObject/Claim:" + name, parameters);
			}
			/// <summary>
			/// kUniqueObjectTaken is raised only when the base put-in-inventory run reports
			/// success.
			/// </summary>
			protected override bool Run()
			{
				bool success = base.Run();
				if (success)
				{
					EventTracker.SendEvent(EventTypeId.kUniqueObjectTaken, Actor, Target);
				}
				return success;
			}
		}

		/// <summary>
		/// Bits that Claim ORs into the claimant household's UniqueObjectsObtained, and that
		/// Destroy and the split/merge handler mask out again.
		/// </summary>
		public abstract UniqueObjectKey SpawnedObjectKey { get; }
		private static uint kHashClaimantId = 143568275u;
		private ObjectGuid mSpawnerId;
		/// <summary>
		/// A value of 0 means unclaimed. Claimed and Unclaimed read only this field, not the cached
		/// sim.
		/// </summary>
		private ulong mClaimantId;
		private EventListener mEventListener;
		/// <summary>
		/// The cached sim and spawner are not saved. Claimant and Spawner rebuild them from the
		/// stored ids on first access.
		/// </summary>
		[Persistable(false)]
		private Sim mClaimant;
		[Persistable(false)]
		private IUniqueObjectSpawner mSpawner;

		public Sim Claimant
		{
			get
			{
				// The lookup repeats on each access while it yields no sim, for example while the
				// claimant has no instantiated CreatedSim.
				if (this.mClaimant == null)
				{
					SimDescription simDescription = SimDescription.Find(this.mClaimantId);
					if (simDescription != null)
					{
						this.mClaimant = simDescription.CreatedSim;
					}
				}
				return this.mClaimant;
			}
		}
		public Household Household
		{
			get
			{
				if (this.Claimant == null)
				{
					return null;
				}
				return this.Claimant.Household;
			}
		}
		public IUniqueObjectSpawner Spawner
		{
			get
			{
				if (this.mSpawner == null)
				{
					this.mSpawner = (GameObject.GetObject(this.mSpawnerId) as IUniqueObjectSpawner);
				}
				return this.mSpawner;
			}
		}
		public ObjectGuid SpawnerId
		{
			get
			{
				return this.mSpawnerId;
			}
		}
		public bool Claimed
		{
			get
			{
				return this.mClaimantId != 0uL;
			}
		}
		public bool Unclaimed
		{
			get
			{
				return this.mClaimantId == 0uL;
			}
		}
		public UniqueObject()
		{
		}
		/// <summary>
		/// The two static event hooks added here are removed again in Destroy.
		/// </summary>
		public override void OnStartup()
		{
			base.AddComponent<ItemComponent>(new object[]
			{
				ItemComponent.SimInventoryItem
			});
			this.AddFlags(GameObject.FlagField.DoesNotStack);
			this.ItemComp.OnAddToInventoryEvent += new ItemComponent.OnAddToInventoryCallback(this.ItemComp_OnAddToInventoryEvent);
			GameEntryMovingModel.SplitMergeHouseholds += new GameEntryMovingModel.SplitMergeHouseholdsCallback(this.GameEntryMovingModel_SplitMergeHouseholds);
			GameStates.PreReturnHome += new GameStates.TravelCallback(this.GameStates_PreReturnHome);
		}
		public override void LoadWorldBuilderData()
		{
			base.LoadWorldBuilderData();
			// Unclaimed objects are not kept when world-builder data is loaded.
			if (this.Unclaimed)
			{
				this.Destroy();
			}
		}
		private void GameEntryMovingModel_SplitMergeHouseholds(Household sourceHousehold, Household targetHousehold, List<Sim> simsMovingToTargetHousehold, bool familyInventoriesWillMerge)
		{
			// This handler acts only when the object's claimant household is the one splitting and
			// at least one sim is moving.
			if (this.Unclaimed || sourceHousehold == null || targetHousehold == null || simsMovingToTargetHousehold == null || simsMovingToTargetHousehold.Count == 0 || sourceHousehold != this.Household)
			{
				return;
			}
			// The whole household is moving, for example 3 of 3 sims. That counts as an inventory
			// merge, and the object is first put back into the claimant's inventory.
			bool flag = simsMovingToTargetHousehold.Count == sourceHousehold.Sims.Count;
			familyInventoriesWillMerge |= flag;
			if (familyInventoriesWillMerge && flag)
			{
				this.MoveToInventory();
			}
			bool flag2 = this.AvoidMovingToNewHousehold(sourceHousehold, targetHousehold, simsMovingToTargetHousehold, familyInventoriesWillMerge);
			// If the target household lacks this object and the object should move, the bit is
			// cleared now and the completion handler re-claims it afterwards. If the target
			// already has one, the handler continues only when the object is held by a moving sim,
			// or sits in the shared family inventory during a merge.
			if (!targetHousehold.HasObtained(this.SpawnedObjectKey))
			{
				if (!flag2)
				{
					sourceHousehold.UniqueObjectsObtained &= ~this.SpawnedObjectKey;
					GameEntryMovingModel.SplitMergeHouseholdsComplete += new VoidEventHandler(this.GameEntryMovingModel_SplitMergeHouseholdsComplete);
					return;
				}
			}
			else if (!this.InInventory || (!simsMovingToTargetHousehold.Contains(this.ItemComp.InventoryParent.Owner as Sim) && (!familyInventoriesWillMerge || !sourceHousehold.SharedFamilyInventory.Inventory.Contains(this))))
			{
				return;
			}
			bool flag3 = false;
			// This is the destination if the object stays behind. During a partial merge it
			// becomes the inventory of the first sim who is not moving.
			Inventory inventory = sourceHousehold.SharedFamilyInventory.Inventory;
			if (familyInventoriesWillMerge)
			{
				if (flag)
				{
					flag3 = true;
				}
				else
				{
					foreach (Sim current in sourceHousehold.Sims)
					{
						if (!simsMovingToTargetHousehold.Contains(current))
						{
							inventory = current.Inventory;
							break;
						}
					}
				}
			}
			sourceHousehold.UniqueObjectsObtained &= ~this.SpawnedObjectKey;
			GameEntryMovingModel.SplitMergeHouseholdsComplete += new VoidEventHandler(this.GameEntryMovingModel_SplitMergeHouseholdsComplete);
			// A duplicate, or an object that should stay, ends up here. When the whole household
			// moved there is nowhere to leave it, so it is destroyed. Otherwise it is moved into
			// the chosen inventory, and if either the removal or the add fails it is destroyed.
			if (targetHousehold.HasObtained(this.SpawnedObjectKey) || flag2)
			{
				if (flag3)
				{
					GameEntryMovingModel.SplitMergeHouseholdsComplete -= new VoidEventHandler(this.GameEntryMovingModel_SplitMergeHouseholdsComplete);
					this.Destroy();
					return;
				}
				bool flag4 = true;
				flag4 &= (this.ItemComp.InventoryParent == null || this.ItemComp.InventoryParent.TryToRemove(this));
				flag4 &= inventory.TryToAdd(this);
				if (!flag4)
				{
					GameEntryMovingModel.SplitMergeHouseholdsComplete -= new VoidEventHandler(this.GameEntryMovingModel_SplitMergeHouseholdsComplete);
					this.Destroy();
				}
			}
		}
		/// <summary>
		/// By default the object stays behind unless inventories merge; subclasses may decide
		/// otherwise.
		/// </summary>
		protected virtual bool AvoidMovingToNewHousehold(Household sourceHousehold, Household targetHousehold, List<Sim> simsMovingToTargetHousehold, bool familyInventoriesWillMerge)
		{
			return !familyInventoriesWillMerge;
		}
		/// <summary>
		/// Runs once after the split or merge ends. Re-claiming sets the bit on whatever household
		/// the claimant belongs to by then, and notifies the spawner.
		/// </summary>
		private void GameEntryMovingModel_SplitMergeHouseholdsComplete()
		{
			GameEntryMovingModel.SplitMergeHouseholdsComplete -= new VoidEventHandler(this.GameEntryMovingModel_SplitMergeHouseholdsComplete);
			this.OnAddToInventory(this.Claimant);
		}
		/// <summary>
		/// A sim owner claims the object. A shared family inventory claims it for its household's
		/// first sim. A family inventory whose household has no sims clears the claimant id and
		/// cached sim instead.
		/// </summary>
		private void ItemComp_OnAddToInventoryEvent(IGameObject objAdded, Inventory inventory)
		{
			this.mIsOnWall = false;
			this.UpdateGeoStateAndFootprint();
			Sim sim = inventory.Owner as Sim;
			if (sim != null)
			{
				this.OnAddToInventory(sim);
				return;
			}
			SharedFamilyInventory sharedFamilyInventory = inventory.Owner as SharedFamilyInventory;
			if (sharedFamilyInventory != null)
			{
				if (sharedFamilyInventory.OwnerHousehold.Sims.Count > 0)
				{
					sim = sharedFamilyInventory.OwnerHousehold.Sims[0];
					this.OnAddToInventory(sim);
					return;
				}
				this.mClaimantId = 0uL;
				this.mClaimant = null;
			}
		}
		/// <summary>
		/// Only claimed objects in a travel-based world are pulled back into an inventory before
		/// returning home.
		/// </summary>
		private void GameStates_PreReturnHome()
		{
			if (this.Unclaimed)
			{
				return;
			}
			if (!GameUtils.IsAnyTravelBasedWorld())
			{
				return;
			}
			this.MoveToInventory();
		}
		/// <summary>
		/// The object is left where it is when its inventory owner is a sim or family inventory of
		/// the object's household, or any other kind of owner. It is force-added to the claimant's
		/// inventory when it is in no inventory or belongs to another household. Nothing happens if
		/// no claimant sim is found.
		/// </summary>
		protected void MoveToInventory()
		{
			if (base.HasBeenDestroyed)
			{
				return;
			}
			IGameObject gameObject = null;
			if (this.InInventory)
			{
				gameObject = this.ItemComp.InventoryParent.Owner;
			}
			Sim sim = gameObject as Sim;
			if (sim != null && sim.Household != this.Household)
			{
				sim = null;
				gameObject = null;
			}
			SharedFamilyInventory sharedFamilyInventory = gameObject as SharedFamilyInventory;
			if (sharedFamilyInventory != null && sharedFamilyInventory.OwnerHousehold != this.Household)
			{
				sharedFamilyInventory = null;
				gameObject = null;
			}
			if (gameObject == null && this.Claimant != null)
			{
				this.Claimant.Inventory.ForceAdd(this);
			}
		}
		/// <summary>
		/// Unclaimed objects write nothing and report failure.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			if (this.Unclaimed)
			{
				return false;
			}
			writer.WriteUint64(UniqueObject.kHashClaimantId, this.mClaimantId);
			return base.ExportContent(resKeyTable, objIdTable, writer);
		}
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			// The cached sim is dropped so that Claimant resolves the imported id. An id of 0
			// fails the import without running the base import.
			reader.ReadUint64(UniqueObject.kHashClaimantId, out this.mClaimantId, 0uL);
			this.mClaimant = null;
			return !this.Unclaimed && base.ImportContent(resKeyTable, objIdTable, reader);
		}
		public void SetSpawnData(ObjectGuid spawnerId, bool isOnWall)
		{
			this.mSpawnerId = spawnerId;
			this.mIsOnWall = isOnWall;
		}
		/// <summary>
		/// Each inventory add re-claims the object and notifies the spawner, while OnClaimed runs
		/// only on the first claim.
		/// </summary>
		protected void OnAddToInventory(Sim sim)
		{
			if (sim == null)
			{
				return;
			}
			bool flag = this.Unclaimed;
			this.Claim(sim);
			this.mIsOnWall = false;
			if (flag)
			{
				this.OnClaimed(sim);
			}
			if (this.Spawner != null)
			{
				this.Spawner.OnClaimed(this);
			}
		}
		/// <summary>
		/// Any earlier death listener is removed first, so at most one listener, scoped to the
		/// current claimant, is kept.
		/// </summary>
		private void Claim(Sim sim)
		{
			this.mClaimantId = sim.SimDescription.SimDescriptionId;
			this.mClaimant = sim;
			if (this.mEventListener != null)
			{
				EventTracker.RemoveListener(this.mEventListener);
			}
			this.mEventListener = EventTracker.AddListener(EventTypeId.kSimDied, new ProcessEventDelegate(this.EventTracker_SimDied), sim);
			sim.Household.UniqueObjectsObtained |= this.SpawnedObjectKey;
		}
		/// <summary>
		/// The claim passes to the first other sim in the household. The listener always removes
		/// itself; Claim registered a fresh one if a successor was found, and if none was, the
		/// claim stays with the dead sim.
		/// </summary>
		private ListenerAction EventTracker_SimDied(Event e)
		{
			if (e.Actor == this.Claimant)
			{
				foreach (Sim current in this.Household.Sims)
				{
					if (current != this.Claimant)
					{
						this.Claim(current);
						break;
					}
				}
			}
			return ListenerAction.Remove;
		}
		protected virtual void OnClaimed(Sim sim)
		{
		}
		/// <summary>
		/// Clears the stored spawner id and the cached spawner.
		/// </summary>
		public void DetachFromSpawner()
		{
			this.mSpawnerId = ObjectGuid.InvalidObjectGuid;
			this.mSpawner = null;
		}
		/// <summary>
		/// Household bits are cleared and the spawner is told only for a claimed object whose
		/// household can still be found.
		/// </summary>
		public override void Destroy()
		{
			GameEntryMovingModel.SplitMergeHouseholds -= new GameEntryMovingModel.SplitMergeHouseholdsCallback(this.GameEntryMovingModel_SplitMergeHouseholds);
			GameStates.PreReturnHome -= new GameStates.TravelCallback(this.GameStates_PreReturnHome);
			if (this.mEventListener != null)
			{
				EventTracker.RemoveListener(this.mEventListener);
			}
			if (this.Claimed && this.Household != null)
			{
				Household household = this.Household;
				household.UniqueObjectsObtained &= ~this.SpawnedObjectKey;
				if (this.Spawner != null)
				{
					this.Spawner.OnDestroyed(this);
				}
			}
			base.Destroy();
		}
	}
}
