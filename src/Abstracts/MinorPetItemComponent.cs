/*
 * Reacts when a minor pet enters or leaves an inventory, updating its behavior state machine,
 * visual state and inventory timestamp to match. A shared family inventory only stops behavior. A
 * Sim's inventory stops behavior and, unless a pet Sim takes a pet with a cat hunting component,
 * records the time and raises a take event. A terrarium's inventory is emptied of the pet, which
 * is placed in the containment slot instead.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Abstracts
{
	public class MinorPetItemComponent : ItemComponent
	{
		public MinorPetItemComponent()
		{
		}

		public MinorPetItemComponent(GameObject o, List<Type> validInventories) : base(o, validInventories)
		{
		}

		protected override void OnAddToInventory(Inventory inventory)
		{
			base.OnAddToInventory(inventory);
			MinorPet petOwner = this.Owner as MinorPet;
			if (petOwner != null)
			{
				// True whenever the pet has a cat hunting component; it decides whether the
				// unconscious flag is touched below.
				bool bIsCurrentlyCat = petOwner.CatHuntingComponent != null;
				if (inventory.Owner is SharedFamilyInventory)
				{
					petOwner.StopBehaviorSMC();
					return;
				}
				Sim simOwner = inventory.Owner as Sim;
				IBirdCage birdCage;
				IBirdTree birdTree;
				if (simOwner != null)
				{
					petOwner.StopBehaviorSMC();
					birdCage = (petOwner.MyTerrarium as IBirdCage);
					birdTree = (petOwner.MyTerrarium as IBirdTree);
					if (birdCage != null && birdTree == null)
					{
						birdCage.SetDoorState();
					}
					// A pet Sim taking a huntable pet leaves it unconscious and returns early, so
					// no timestamp or take event is recorded.
					if (simOwner.IsPet && bIsCurrentlyCat)
					{
						petOwner.CatHuntingComponent.IsUnconscious = true;
						petOwner.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.Unconscious);
						return;
					}
					if (bIsCurrentlyCat)
					{
						petOwner.CatHuntingComponent.IsUnconscious = false;
					}
					petOwner.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.Opaque);
					petOwner.TimeAddedToInventory = SimClock.CurrentTime();
					EventTracker.SendEvent(new MinorPetEvent(EventTypeId.kTakeMinorPet, simOwner, petOwner, petOwner.Data.MinorPetType));
				}
				else
				{
					IMinorPetTerrarium terrarium = inventory.Owner as IMinorPetTerrarium;
					if (terrarium != null)
					{
						if (bIsCurrentlyCat)
						{
							petOwner.CatHuntingComponent.IsUnconscious = false;
						}
						// The pet is hidden, forced back out of the terrarium inventory, slotted,
						// restarted and then faded in over 1.5 seconds, so it shows in its slot
						// instead of staying stored.
						petOwner.SetOpacity(0f, 0f);
						terrarium.Inventory.RemoveByForce(petOwner);
						petOwner.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.Opaque);
						petOwner.ParentToSlot(terrarium, terrarium.PetContainmentSlot);
						petOwner.StartBehaviorSMC(false);
						petOwner.FadeIn(false, 1.5f);
					}
				}
			}
		}

		public override void OnRemoveFromInventory(Inventory inventory, bool bFromDispose)
		{
			MinorPet petOwner = this.Owner as MinorPet;
			// Disposal skips clearing the timestamp; any other removal marks it invalid before the
			// base handling runs.
			if (!bFromDispose && petOwner != null)
			{
				petOwner.TimeAddedToInventory = DateAndTime.Invalid;
			}
			base.OnRemoveFromInventory(inventory, bFromDispose);
		}
	}
}
