/*
 * Item component for ingredients. It lets a nectar maker or an advanced bar refuse an ingredient
 * before the base predicate is consulted. When ProductVersion.EP5 is installed and a fish goes
 * into a Sim's inventory, it marks the fish's hunting state unconscious if that Sim is a pet.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.FoodObjects;

public class IngredientItemComponent : ItemComponent
{
    public IngredientItemComponent()
    {
    }

    public IngredientItemComponent(Abstracts.GameObject o, List<Type> validInventories)
        : base(o, validInventories)
    {
    }

    public override bool CanAddToInventory(Inventory inventory)
    {
        // Each owner kind can veto. Otherwise the decision falls through to the base predicate, or
        // to true when no predicate is set.
        if (inventory.Owner is INectarMaker nectarMaker && !nectarMaker.CanAddToInventory(Owner))
        {
            return false;
        }
        if (inventory.Owner is IBarAdvanced barAdvanced && !barAdvanced.CanAddToInventory(Owner))
        {
            return false;
        }
        return base.CanAddToInventory(inventory);
    }

    protected override void OnAddToInventory(Inventory inventory)
    {
        base.OnAddToInventory(inventory);
        if (GameUtils.IsInstalled(ProductVersion.EP5) && Owner is Fish fish && inventory.Owner is Sim sim)
        {
            // A pet holder sets IsUnconscious to true and a non-pet Sim sets it to false.
            fish.CatHuntingComponent.IsUnconscious = sim.IsPet;
        }
    }
}
