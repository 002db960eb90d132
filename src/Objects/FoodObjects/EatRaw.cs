/*
 * Lets a werewolf Sim eat an ingredient raw. The definition test allows it for fish that have a
 * raw-eating animation and for ingredients whose data marks them edible raw, and greys out fish
 * without one. From the world, the Sim routes close, plays a swipe, fades the target and adds it
 * to its inventory before running the inventory path. That path removes the ingredient by force,
 * picks a turkey, fish or generic animation, sends the raw-food and ingredient events, and
 * destroys the ingredient.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.FoodObjects;

internal sealed class EatRaw : Interaction<Sim, Ingredient>
{
    private sealed class Definition : InteractionDefinition<Sim, Ingredient, EatRaw>
    {
        protected override bool Test(Sim a, Ingredient target, bool isAutonomous, ref GreyedOutTooltipCallback? greyedOutTooltipCallback)
        {
            if (!a.SimDescription.IsWerewolf)
            {
                return false;
            }
            bool result = false;
            Fish fish = target as Fish;
            // A fish with no raw animation gets a greyed-out tooltip instead of a silent refusal.
            if (fish != null && string.IsNullOrEmpty(fish.EdibleRawAnimation))
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Abstracts/GameObject/WerewolfEatRaw:CantEatFish", a));
                return false;
            }
            if (fish != null && !string.IsNullOrEmpty(fish.EdibleRawAnimation))
            {
                result = true;
            }
            // The data flag can allow ingredients that are not fish.
            if (target.Data.WerewolfEdibleRaw)
            {
                result = true;
            }
            if (result && a.SimDescription.IsWerewolf)
            {
                return true;
            }
            return false;
        }
    }

    public static readonly InteractionDefinition Singleton = new Definition();

    protected override bool Run()
    {
        // The Sim must get within a radius of 0.7 of the target, or the interaction fails.
        if (!Actor.RouteToObjectRadius(Target, 0.7f))
        {
            return false;
        }
        Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", loop: true);
        Target.FadeOut(true);
        // Opacity is reset to 1 on both branches, so a failed add leaves the item visible in the
        // world.
        if (Actor.Inventory.TryToAdd(Target))
        {
            Target.SetOpacity(1f, 0f);
            // The result of the inventory path is not checked, and Run reports success.
            RunFromInventory();
            return true;
        }
        Target.SetOpacity(1f, 0f);
        return false;
    }

    protected override bool RunFromInventory()
    {
        StandardEntry();
        BeginCommodityUpdates();
        // instantEat is kept and passed to PostEatIngredient once the animation ends.
        Target.PreEatIngredient(Actor, out var instantEat);
        EnterStateMachine("EatRaw", "Enter", "x");
        SetParameter("x:Age", Actor.SimDescription.Age);
        if (Target is Fish fish)
        {
            SetParameter("fishAnimationName", fish.EdibleRawAnimation);
        }
        // Taken out of the inventory by force before it becomes an animation actor and is
        // destroyed.
        Actor.Inventory.RemoveByForce(Target);
        // Turkey is matched by ingredient type name before the Fish check. Anything else uses the
        // generic Eat state.
        if (Target.IngredientTypeName == "Turkey")
        {
            SetActor("turkey", Target);
            AnimateSim("EatTurkey");
        }
        else if (Target is Fish)
        {
            SetActor("fish", Target);
            AnimateSim("EatFish");
        }
        else
        {
            SetActor("ingredient", Target);
            AnimateSim("Eat");
        }
        EventTracker.SendEvent(EventTypeId.kEatRawFood, Actor);
        EventTracker.SendEvent(EventTypeId.kEatIngredient, Actor, Target);
        AnimateSim("Exit");
        Target.PostEatIngredient(Actor, instantEat);
        DestroyObject(Target);
        EndCommodityUpdates(succeeded: true);
        StandardExit();
        return true;
    }
}
