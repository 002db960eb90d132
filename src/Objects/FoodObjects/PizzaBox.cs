/*
 * PizzaBox is a takeout box that holds a slice count in mServingsLeft and acts as a group food
 * container. Serve puts the box down and queues EatPizza for Sims in the actor's household. Each
 * EatPizza routes to the box, plays a swipe animation and calls PushEatHeldFoodInteraction, which
 * takes one slice and adds hunger. HasFood, IsEdible and both interaction tests read the same
 * counter, so once it reaches zero no further eating or serving is offered. FoodQuality is always
 * Neutral.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    /// <summary>
    /// The box of pizza that the delivery courier brings (the object "FoodPizza" the delivery situation makes): carried
    /// to the door, handed over, and served by the one who took it: put down, and the household on the lot is called
    /// to eat from it, a slice each, as from any group serving (IFoodContainer).
    /// </summary>
    public class PizzaBox : GameObject, IPizzaBox, IFoodContainer
    {
        /// <summary>
        /// Read by the mServingsLeft initializer when a box is constructed, so a later tuning
        /// change does not alter existing boxes.
        /// </summary>
        [Tunable]
        [TunableComment("Slices a delivered pizza holds")]
        public static int kServingsInBox = 6;

        /// <summary>
        /// Added to the eater's Hunger motive once per slice through ChangeValue.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  The amount of Hunger a slice satisfies")]
        public static float kHungerPerServing = 30f;

        /// <summary>
        /// Eating cannot push this below zero, because the decrement only runs while HasFood is
        /// true.
        /// </summary>
        private int mServingsLeft = kServingsInBox;

        public float CarryRouteToObjectRadius
        {
            get
            {
                return 0.45f;
            }
        }

        public string CarryModelName
        {
            get
            {
                return "pizzabox";
            }
        }

        public bool HasFood
        {
            get
            {
                return mServingsLeft > 0;
            }
        }

        public Quality FoodQuality
        {
            get
            {
                return Quality.Neutral;
            }
        }

        public InteractionDefinition GetServeInteractionDefinition()
        {
            return Serve.Singleton;
        }

        public override void OnStartup()
        {
            base.OnStartup();
            // Only EatPizza is attached to the object here. Serve is handed out separately through
            // GetServeInteractionDefinition.
            AddInteraction(EatPizza.Singleton);
        }

        public void CreateFinishedFoodFromRecipe(Recipe recipe, Recipe.MealQuantity quantity, Quality quality, int foodPoints, Sim preparer, bool forceVegetarian)
        {
            // Only quantity is used. Group resets the box to kServingsInBox (6 by default), and
            // any other quantity gives a single slice.
            mServingsLeft = quantity == Recipe.MealQuantity.Group ? kServingsInBox : 1;
        }

        public void PushEatInteraction(Sim sim)
        {
            sim.InteractionQueue.Add(EatPizza.Singleton.CreateInstance(this, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
        }

        // The sim takes one slice and its hunger rises.
        public void PushEatHeldFoodInteraction(Sim sim)
        {
            // On an empty box nothing changes: there is no decrement and no hunger gain.
            if (IsEdible())
            {
                mServingsLeft--;
                sim.Motives.ChangeValue(CommodityKind.Hunger, kHungerPerServing);
            }
        }

        public bool IsEdible()
        {
            return HasFood;
        }

        public int GetNumServingsLeft()
        {
            return mServingsLeft;
        }

        // The one who took the pizza puts the box down and calls the household on the lot to eat.
        public sealed class Serve : Interaction<Sim, PizzaBox>
        {
            private sealed class Definition : InteractionDefinition<Sim, PizzaBox, Serve>
            {
                protected override bool Test(Sim a, PizzaBox target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A box with no slices left cannot be served.
                    return target.HasFood;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // The put-down is queued as a continuation, so it follows this interaction rather
                // than running before the eaters are called.
                Actor.InteractionQueue.PushAsContinuation(PutDown.Singleton, Target, false);
                // The household's Sims are copied into a new list, and the loop runs over that
                // list.
                List<Sim> eaters = new List<Sim>(Actor.Household.Sims);
                foreach (Sim sim in eaters)
                {
                    // A Sim qualifies by being on the box's lot, or by being the actor. For
                    // example, with four household members, two at home and one away, the two at
                    // home plus the actor are queued. More Sims than slices may be queued, and the
                    // late ones fail EatPizza's run-time check.
                    if (sim.LotCurrent == Target.LotCurrent || sim == Actor)
                    {
                        Target.PushEatInteraction(sim);
                    }
                }
                return true;
            }
        }

        public sealed class EatPizza : Interaction<Sim, PizzaBox>
        {
            private sealed class Definition : InteractionDefinition<Sim, PizzaBox, EatPizza>
            {
                protected override string GetInteractionName(Sim a, PizzaBox target, InteractionObjectPair interaction)
                {
                    return Eat.EatLocalizedText;
                }

                protected override bool Test(Sim a, PizzaBox target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The box is not offered as food to a Sim who is carrying it in their
                    // inventory.
                    return target.IsEdible() && !a.Inventory.Contains(target);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // The servings are checked again at run time because other queued eaters may have
                // emptied the box. The Sim must also reach within 0.5 of it.
                if (!Target.IsEdible() || !Actor.RouteToObjectRadius(Target, 0.5f))
                {
                    return false;
                }
                StandardEntry();
                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
                // The slice is taken only after the animation has been started.
                Target.PushEatHeldFoodInteraction(Actor);
                StandardExit();
                return true;
            }
        }
    }
}
