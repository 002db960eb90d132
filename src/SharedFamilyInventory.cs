/*
 * Gives a household a shared inventory held by a game object that never goes on a lot. Create
 * registers the object with the simulator and attaches it to the household persist group, and
 * Dispose detaches it again. OnStartup adds an inventory component and hooks
 * InventoryEventCallback, which starts a tutorial lesson when items reach the active household's
 * shared inventory. Two nested debug interactions move a target object into or out of the shared
 * inventory of the household on the target's current lot, then open that inventory in the HUD.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay
{
	public class SharedFamilyInventory : GameObject, IHouseholdInventory
	{
		/// <summary>
		/// Owner household, set by the one-argument constructor or SetOwnerHousehold; it can be
		/// null, which SetLotOwner checks for.
		/// </summary>
		Sims3.Gameplay.CAS.Household mHousehold;

		#region Constructors
		/// <summary>
		/// Leaves mHousehold null until SetOwnerHousehold is called.
		/// </summary>
		private SharedFamilyInventory()
        { }

		private SharedFamilyInventory(Sims3.Gameplay.CAS.Household household)
        {
            mHousehold = household;
        }

		public void SetOwnerHousehold(Sims3.Gameplay.CAS.Household household)
        {
            mHousehold = household;
        }

        public Sims3.Gameplay.CAS.Household OwnerHousehold
        {
            get { return mHousehold; }
        }

        public override void OnStartup()
		{
			// The component is added first because the following lines configure it through
			// Inventory and InventoryComp.
			this.AddComponent<InventoryComponent>(new object[0]);
            this.Inventory.IgnoreInventoryValidation = true;
            // From here on, every inventory event on this object reaches InventoryEventCallback.
            this.Inventory.EventCallback += new InventoryEventCallback(this.InventoryEventCallback);
            this.InventoryComp.OnLoadFixup();
            this.Inventory.UnparentingStyle = Sims3.SimIFace.UserToolUtils.UnparentingStyle.kUnparentingStyle16;
		}

        /// <summary>
        /// The new object is added to the simulator before it joins the persist group; Dispose
        /// undoes the group attachment.
        /// </summary>
        public static SharedFamilyInventory Create(Sims3.Gameplay.CAS.Household household)
		{
            SharedFamilyInventory inv = new SharedFamilyInventory(household);
            Simulator.AddObject(inv);
			Sims3.Gameplay.CAS.Household.GetPersistGroup().AttachObject(inv);
            return inv;
		}

        public override void Dispose()
        {
            // If there is no persist group, only base.Dispose runs.
            IScriptObjectGroup persistGroup = Sims3.Gameplay.CAS.Household.GetPersistGroup();
            if(persistGroup != null)
            { persistGroup.DetachObject(this); }
            base.Dispose();
        }

		/// <summary>
		/// Returning false keeps this object off any lot.
		/// </summary>
		public override bool AddToLot()
		{
			return false;
		}

        /// <summary>
        /// Acts only on kStackAddedTo and kStackCreated events, and only when this instance is the
        /// active household's shared inventory; removals and other households' inventories trigger
        /// nothing, and stackNumber and obj are not read.
        /// </summary>
        public void InventoryEventCallback(uint stackNumber, InventoryEvent inventoryEvent, IGameObject obj)
        {
            Sims3.Gameplay.CAS.Household household = Sims3.Gameplay.CAS.Household.ActiveHousehold;
            if ((inventoryEvent == InventoryEvent.kStackAddedTo || inventoryEvent == InventoryEvent.kStackCreated) && household != null)
            {
                if (household.SharedFamilyInventory == this)
                { Tutorialette.TriggerLesson(Lessons.OpportunityFamilyInventory, null); }
            }
        }

		public bool DEBUG_ToggleInventoryDisplay()
        {
            // Opens the HUD inventory view for this inventory's owner and always reports success.
            HudModel.OpenObjectInventoryForOwner(Inventory.Owner);
            return true;
        }
		#endregion

		#region IHouseholdInventory
		/// <summary>
		/// Assigns obj to the owner household's home lot; with no owner or no home lot, obj is left
		/// unchanged.
		/// </summary>
		void IHouseholdInventory.SetLotOwner(IGameObject obj)
		{
			if(this.OwnerHousehold != null && this.OwnerHousehold.LotHome != null)
			{
				obj.SetOwnerLot(this.OwnerHousehold.LotHome);
			}
		}
		#endregion

        #region DEBUG_AddToFamilyInventory
		public class DEBUG_AddToFamilyInventory : Interaction<Sim, IGameObject>
		{
            public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
                // The HUD opens only if the target lies on a lot with a household and TryToAdd
                // succeeds; Run returns true either way.
                if (Target.LotCurrent != null 
                    && Target.LotCurrent.Household != null
                    && Target.LotCurrent.Household.SharedFamilyInventory.Inventory.TryToAdd(Target))
                { HudModel.OpenObjectInventoryForOwner(Target.LotCurrent.Household.SharedFamilyInventory.Inventory.Owner); }
				return true;
			}

            [DoesntRequireTuning]
			private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Interfaces.IGameObject, SharedFamilyInventory.DEBUG_AddToFamilyInventory>
			{
				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Interfaces.IGameObject target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction)
				{
					return "DEBUG_AddToFamilyInventory";
				}

				/// <summary>
				/// Hides the action for objects already in that household's inventory, but still
				/// offers it for objects on lots without a household, where Run then does nothing.
				/// </summary>
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Interfaces.IGameObject target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
                    if (target.LotCurrent != null && target.LotCurrent.Household != null && target.LotCurrent.Household.SharedFamilyInventory.Inventory.Contains(target))
                    { return false; }
					return true;
				}
			}
		}
		#endregion

        #region DEBUG_RemoveFromFamilyInventory
        public class DEBUG_RemoveFromFamilyInventory : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // The inventory view opens only after TryToRemove succeeds; a failed removal
                // leaves the HUD alone.
                if (Target.LotCurrent != null 
                    && Target.LotCurrent.Household != null
                    && Target.LotCurrent.Household.SharedFamilyInventory.Inventory.TryToRemove(Target))
                { HudModel.OpenObjectInventoryForOwner(Target.LotCurrent.Household.SharedFamilyInventory.Inventory.Owner); }
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Interfaces.IGameObject, SharedFamilyInventory.DEBUG_RemoveFromFamilyInventory>
            {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Interfaces.IGameObject target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction)
                {
                    return "DEBUG_RemoveFromFamilyInventory";
                }

                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Interfaces.IGameObject target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only for objects already held in the shared inventory of the
                    // household on their current lot, the mirror of the add test.
                    if (target.LotCurrent != null && target.LotCurrent.Household != null && target.LotCurrent.Household.SharedFamilyInventory.Inventory.Contains(target))
                    { return true; }
                    return false;
                }
            }
        }
        #endregion
    }
}
