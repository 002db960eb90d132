/*
 * Makes honey a drinkable ingredient that gives a quality-scaled LifeIsSweet buff and is used up
 * in the process. It also turns honey quality into a food-point bonus for other code to use. On
 * load and startup the honey key is put in place, so the ingredient data can be looked up by name.
 * After that, the Drink interaction is registered for honey in the world and in inventory.
 * Drink.Run walks the Sim to the honey, picks it up into inventory and then runs the same path as
 * an inventory drink: animate, apply the buff, destroy the honey.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Services;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.FoodObjects;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class Honey : Ingredient
    {
        /// <summary>
        /// The name looked up in IngredientData.NameToDataMap; OnLoad and OnStartup both assign it
        /// to mIngredientKey.
        /// </summary>
        public const string kKey = "Honey";
        public const string kMedatorName = "honeyObject";

        [Tunable, TunableComment("Range:  0 - 100  Description:  For each level of the Honey's quality (Normal and above) a dish gains this many food points when targeted by the Sweeten It Up interaction.")]
        private static float kSweetenItUpFoodPointBonusPerHoneyQuality = 2.5f;

        public Honey()
        {
        }

        public override void OnLoad()
        {
            // The key is assigned before base.OnLoad runs, so it is already in place during base
            // loading.
            mIngredientKey = kKey;
            base.OnLoad();
        }

        public override void OnStartup()
        {
            base.OnStartup();
            // The lookup runs only if base startup left Data unset; a missing key leaves Data
            // null, because TryGetValue clears its out value.
            if (Data == null)
            {
                mIngredientKey = kKey;
                IngredientData.NameToDataMap.TryGetValue(mIngredientKey, out Data);
            }
            // Drink is registered twice, so it is offered both on honey lying in the world and on
            // honey in a Sim's inventory.
            AddInteraction(Drink.Singleton);
            AddInventoryInteraction(Drink.Singleton);
        }

        /// <summary>
        /// Counts quality steps away from Neutral; for example, two steps above Neutral gives 2 *
        /// 2.5 = 5 points, and qualities below Neutral give a negative result because the
        /// difference is not clamped.
        /// </summary>
        public static float GetFoodPointBonusForHoneyQuality(Quality honeyQuality)
        {
            int normalQuality = (Int32)Quality.Neutral;
            int currentQuality = (Int32)honeyQuality;
            return (kSweetenItUpFoodPointBonusPerHoneyQuality * (currentQuality - normalQuality));
        }

        private sealed class Drink : Interaction<Sim, Honey>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool RunFromInventory()
            {
                StandardEntry();
                EnterStateMachine("drinkhoney", "Enter", "x", "honey");
                BeginCommodityUpdates();
                AnimateSim("Exit");
                // A buff value of zero or less, as set by the buff's own quality table, skips the
                // buff, but the honey is still consumed below.
                int buffValue = BuffLifeIsSweet.GetBuffValueForQuality(Target.GetQuality());
                if (buffValue > 0)
                {
                    BuffInstance instance = Actor.BuffManager.GetElement(BuffNames.LifeIsSweet);
                    // An active LifeIsSweet buff is replaced only when its value is no greater
                    // than the new one; for example, an active 10 is replaced by a new 20, while
                    // an active 30 is kept.
                    if (instance != null && instance.mEffectValue <= buffValue)
                    {
                        Actor.BuffManager.RemoveElement(BuffNames.LifeIsSweet);
                        Actor.BuffManager.AddElement(BuffNames.LifeIsSweet, buffValue, Origin.FromDrinkingHoney);
                    }
                    else if (instance == null)
                    {
                        Actor.BuffManager.AddElement(BuffNames.LifeIsSweet, buffValue, Origin.FromDrinkingHoney);
                    }
                }
                EndCommodityUpdates(true);
                StandardExit();
                // Runs after StandardExit, whether or not a buff was applied.
                Target.Destroy();
                return true;
            }

            protected override bool Run()
            {
                // The walk must end 0.5 to 1.0 units from the honey and passes the in-use check,
                // or the interaction ends with false.
                bool routeSucceeded = Actor.RouteToObjectRadialRangeAndCheckInUse(Target, 0.5f, 1.0f);
                if (!routeSucceeded)
                {
                    return false;
                }
                Actor.PlaySoloAnimation("A_genericSwipe_pickUp_counter_x");
                // Short-circuits, so if the honey cannot go into inventory, the drinking part
                // never runs.
                return Actor.Inventory.TryToAdd(Target) && RunFromInventory();
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, Honey, Drink>
            {
                /// <summary>
                /// No conditions apply; the interaction is always offered.
                /// </summary>
                protected override bool Test(Sim a, Honey target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
    }
}
