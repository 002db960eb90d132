/*
 * Defines the shared base for performance-career props that live in a Sim's inventory and can be
 * set out in the world or on a show stage. OnStartup makes the object an inventory item and hooks
 * its inventory callbacks. Taking it out of an owned inventory records the owning Sim and starts a
 * repeating lost check, and putting it back in stops that check. CheckIfLost returns a prop that
 * was left behind to its owner's inventory, or destroys it. Show start and end events, the
 * pending-stage-setup flag and the build/buy restriction mode decide when it may be picked up,
 * placed or sold.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using System;

namespace Sims3.Gameplay.Objects.Misc
{
	public abstract class GenericPerformanceObject : GameObject, IPlaceableObject, IHasRouteRadius, ICannotBeDestroyedByMeteor, IShowStagePlaceable, IGenericPerformanceObject, IShowSlave, INonPurgeableFromNPCInventory, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
        /// <summary>
        /// Cleared by ProcessEvent between show start and show end, and HandToolAllowUserPickup
        /// refuses pickup while it is false.
        /// </summary>
        protected bool mCurrentlyPlaceable = true;

        public enum kPerformerType
        {
            DiscJockey,
            Magician,
            PerformanceArtist,
            Singer,
            Invalid
        }

        /// <summary>
        /// Interval in game minutes of the repeating alarm that AddLostAlarm starts to call
        /// CheckIfLost.
        /// </summary>
        [
            Tunable,
            TunableComment("Length in minutes before trying to check for lost performance object")
        ]
        private static float kLostCheckFrequency = 60f;

        /// <summary>
        /// Owner is set the first time the prop leaves an owned inventory, or by AddedToShowStage.
        /// It decides who may store or pick it up and where it is sent back.
        /// </summary>
        private Sims3.Gameplay.CAS.SimDescription mSimOwner;

        /// <summary>
        /// Holds kInvalidHandle whenever no lost-check alarm is running, and AddLostAlarm relies on
        /// that to avoid starting a second alarm.
        /// </summary>
        private AlarmHandle mLostAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// While true, HandToolAllowUserPickup allows pickup only in build/buy-like states.
        /// </summary>
        private bool mPendingStageSetup;

        private bool mBeingPlaced;

        private bool mPlaced;

		public abstract List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target);

		public abstract GenericPerformanceObject.kPerformerType PerformerType
		{
			get;
		}

		public abstract float CarryRouteToObjectRadius
		{
			get;
		}

		public Sims3.Gameplay.CAS.SimDescription SimOwner
		{
			get
			{
				return this.mSimOwner;
			}
			set
			{
				this.mSimOwner = value;
			}
		}

        public bool CurrentlyPlaceable
		{
			get
			{
				return this.mCurrentlyPlaceable;
			}
		}

		public bool PendingStageSetup
		{
			get
			{
				return this.mPendingStageSetup;
			}
			set
			{
				this.mPendingStageSetup = value;
			}
		}

		public virtual void ProcessEvent(ShowEventType eventType)
		{
			switch (eventType)
			{
			case ShowEventType.kShowStart:
				this.mCurrentlyPlaceable = false;
				break;
			case ShowEventType.kShowEnd:
				this.mCurrentlyPlaceable = true;
				break;
			}
		}

        public override void OnStartup()
		{
			// The item component has to exist before the callbacks are attached to ItemComp below.
			this.AddComponent<ItemComponent>(new object[]
            {
                Sims3.Gameplay.ObjectComponents.ItemComponent.SimInventoryItem
            });
			AddFlags(GameObject.FlagField.DoesNotStack);
			AddInteraction(PutInInventory.Singleton);
			AddInventoryInteraction(IPlaceableObject_Place.Singleton);
			PlaceableObjectUtil.OnStartup(this);
			ItemComp.OnAddToInventoryEvent += new ItemComponent.OnAddToInventoryCallback(this.OnAddToInventoryEvent);
			ItemComp.OnRemoveFromInventoryEvent += new ItemComponent.OnRemoveFromInventoryCallback(this.OnRemoveFromInventory);
			ItemComp.CanAddToInventoryDelegate = new ItemComponent.CanAddToInventoryCallback(this.CanAddToInventory);
		}

        public override void Dispose()
		{
			// Tells the owner's performance career, by object instance name, that its prop is
			// going away, but only when the owner is valid and has such a career.
			if (this.mSimOwner != null && this.mSimOwner.IsValid && this.mSimOwner.OccupationAsPerformanceCareer != null)
			{
				this.mSimOwner.OccupationAsPerformanceCareer.OnCareerObjectDelete(base.ObjectInstanceName);
			}
			base.Dispose();
		}

		public void RemoveLostAlarm()
		{
			// Resetting the handle lets a later AddLostAlarm start a fresh alarm.
			RemoveAlarm(this.mLostAlarm);
			this.mLostAlarm = AlarmHandle.kInvalidHandle;
		}

        public void AddLostAlarm(Sim sim)
		{
			// Does nothing if an alarm is already running, so repeated placements never stack lost
			// checks.
			if (this.mLostAlarm == AlarmHandle.kInvalidHandle)
			{
				this.mLostAlarm = AddAlarmRepeating(GenericPerformanceObject.kLostCheckFrequency, TimeUnit.Minutes, new AlarmTimerCallback(this.CheckIfLost), "Lost GenericPerformanceObject Alarm", AlarmType.AlwaysPersisted);
			}
		}

		public virtual void OnRemoveFromInventory(IGameObject gnome, Inventory inventory)
		{
			// The first Sim-owned inventory the prop leaves sets SimOwner, and later removals
			// never replace it. The lost check starts for any owned inventory.
			if (inventory.Owner != null)
			{
				if (this.mSimOwner == null)
				{
					Sim sim = inventory.Owner as Sim;
					if (sim != null)
					{
						this.mSimOwner = sim.SimDescription;
					}
				}
				this.AddLostAlarm(inventory.Owner as Sim);
			}
		}

		private void OnAddToInventoryEvent(IGameObject objAdded, Inventory inventory)
		{
			// The prop is back in an inventory, so there is nothing to check for.
			this.RemoveLostAlarm();
		}

		public virtual bool CanAddToInventory(Inventory inventory)
		{
			// Allowed when there is no instantiated owner, or only into the owner's own inventory,
			// and never while any Sim is using the prop.
			return (this.mSimOwner == null || this.mSimOwner.CreatedSim == null || inventory.Owner == this.mSimOwner.CreatedSim) && this.ActorsUsingMe.Count == 0;
		}

		public virtual void AddedToShowStage(Sim actor)
		{
			this.SimOwner = actor.SimDescription;
		}

		public virtual void ReturnToOwner()
		{
			// Does nothing when the owner is not instantiated or the prop is already in an
			// inventory.
			if (this.mSimOwner != null && this.mSimOwner.CreatedSim != null && !this.InInventory)
			{
				this.mSimOwner.CreatedSim.Inventory.TryToAdd(this);
			}
		}

		public string PlaceInteractionName
		{
			get
			{
				return Localization.LocalizeString("Sims3/Gameplay/Objects/PerformanceObjects/Place:InteractionName", new object[0]);
			}
		}

		public bool CanBeStowedInWorld
		{
			get
			{
				return !GameUtils.IsAnyTravelBasedWorld();
			}
		}

		public bool BeingPlaced
		{
			get
			{
				return this.mBeingPlaced;
			}
			set
			{
				this.mBeingPlaced = value;
			}
		}

		public bool Placed
		{
			get
			{
				return GameUtils.IsAnyTravelBasedWorld();
			}
			set
			{
				this.mPlaced = value;
			}
		}

		public virtual bool CanBePutInInventory
		{
			get
			{
				// Follows the same rule as CanAddToInventory, but compares the owner with the
				// currently selected Sim instead of the inventory owner.
				return (this.mSimOwner == null || this.mSimOwner.CreatedSim == null || PlumbBob.SelectedActor == this.mSimOwner.CreatedSim) && this.ActorsUsingMe.Count == 0;
			}
		}

		public bool CanBePlacedOnOtherResidentialLots
		{
			get
			{
				return true;
			}
		}

        public virtual void PostPlacedBehavior(Sim actor)
		{
			// Each placement starts the lost check.
			AddLostAlarm(actor);
		}

		public override bool HandToolAllowUserPickup()
		{
			// Example: during a show mCurrentlyPlaceable is false, so pickup is refused. Otherwise
			// pickup is allowed in build/buy, with no instantiated owner, or when the owner is
			// selected. A pending stage setup narrows this to build/buy only.
			bool flag = this.mCurrentlyPlaceable && (GameStates.IsBuildBuyLikeState || this.mSimOwner == null || this.mSimOwner.CreatedSim == null || PlumbBob.SelectedActor == this.mSimOwner.CreatedSim);
			if (this.PendingStageSetup)
			{
				if (flag)
				{
					flag = GameStates.IsBuildBuyLikeState;
				}
			}
			return flag && PlaceableObjectUtil.HandToolAllowUserPickup(this);
		}

		public override bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
		{
			return PlaceableObjectUtil.HandToolAllowIntersection(objectToIntersect, testMatrix, bThisObjectShifted);
		}

		public override bool PackForMovingOverride()
		{
			return true;
		}

		public kStageObjectType StageObjectType
		{
			get
			{
				return kStageObjectType.CareerObject;
			}
		}

		protected override bool HandToolRestrictInteractions()
		{
			// Interactions are restricted in every restriction mode except RestrictShowStage and
			// RestrictNone.
			return GameObject.sBuildBuyRestrictionMode != GameObject.BuildBuyRestrictionMode.RestrictShowStage && GameObject.sBuildBuyRestrictionMode != GameObject.BuildBuyRestrictionMode.RestrictNone;
		}

		public override bool HandToolAllowPlacement(ref string errorStr)
		{
			if (GameObject.sBuildBuyRestrictionMode == GameObject.BuildBuyRestrictionMode.RestrictShowStage)
			{
				// In show-stage mode the base checks are skipped, and placement succeeds only
				// while the prop has a parent.
				return this.Parent != null;
			}
			return base.HandToolAllowPlacement(ref errorStr);
		}

		public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
		{
			// The prop never accepts other objects into its slots.
			return false;
		}

        protected GenericPerformanceObject() : base()
        {
        }

        private void CheckIfLost()
		{
			// The checks run in order. With no instantiated owner it keeps waiting. A dead owner,
			// or the prop being back in the owner's inventory, ends the alarm. Lying on the
			// owner's home lot keeps the alarm running. Only a prop on a lot other than the one
			// the owner stands on is reclaimed, and it is destroyed if the inventory refuses it.
			if (this.mSimOwner == null || this.mSimOwner.CreatedSim == null)
			{
				return;
			}
			if (this.mSimOwner.IsDead)
			{
				this.RemoveLostAlarm();
				return;
			}
			if (this.mSimOwner.CreatedSim.Inventory.Contains(this))
			{
				this.RemoveLostAlarm();
				return;
			}
			if (this.LotCurrent == this.mSimOwner.CreatedSim.LotHome)
			{
				return;
			}
			if (this.LotCurrent != this.mSimOwner.CreatedSim.LotCurrent)
			{
				this.RemoveLostAlarm();
				this.mSimOwner.CreatedSim.ShowTNSIfSelectable(TNSNames.ObjectLostAndReplacedTNS);
				if (!this.mSimOwner.CreatedSim.Inventory.TryToAdd(this))
				{
					this.Destroy();
				}
			}
		}

		protected static bool CommonStageTest(Sim a, GenericPerformanceObject target)
		{
			// The test only applies when the prop is parented to a show controller and has an
			// owner. It then passes if the owner has no performance career or is not performing on
			// a stage, and otherwise only the owner passes.
			if (target.Parent is IShowController && target.SimOwner != null)
			{
				PerformanceCareer performanceCareer = target.SimOwner.Occupation as PerformanceCareer;
				if (performanceCareer == null || performanceCareer.StagePerformingOn == null || (performanceCareer.StagePerformingOn != null && a.SimDescription == target.SimOwner))
				{
					return true;
				}
				return false;
			}
			return true;
		}

		public override bool CanBeSold()
		{
			// The prop can be sold only in show-stage restriction mode.
			return GameObject.sBuildBuyRestrictionMode == GameObject.BuildBuyRestrictionMode.RestrictShowStage;
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public void ResetPerformanceObject()
		{
			// Resets the object with default reset information.
			this.DoReset(new GameObject.ResetInformation());
		}
	}
}
