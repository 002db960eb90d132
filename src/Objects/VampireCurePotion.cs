/*
 * Inventory potion that a vampire sim can drink to lose the vampire occult type. Drink can start
 * from the world or from the sim's inventory; both paths pick the potion up and then share one
 * sequence that strips two outfit parts, refreshes the outfit, plays the drink animation, removes
 * the occult type and destroys the potion. The Test step greys the interaction out for
 * non-vampires with a localized tooltip.
 */
using System;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects
{
    public class VampireCurePotion : Sims3.Gameplay.Abstracts.GameObject, ICarryable, ICarryableHasProductVersion
    {
        /// <summary>
        /// Builds keys as the class key, a colon and the name; with this namespace the key is
        /// "Gameplay/Objects/VampireCurePotion", so "OnlyVampiresCanDrink" becomes
        /// "Gameplay/Objects/VampireCurePotion:OnlyVampiresCanDrink".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        public VampireCurePotion() { }

        public override void OnStartup()
        {
            // Only a sim inventory item, unlike Gift, which may also go in a mailbox.
            AddComponent<ItemComponent>(new object[]{ Sims3.Gameplay.ObjectComponents.ItemComponent.SimInventoryItem});

            AddInteraction(PutInInventory.Singleton);
            AddInteraction(Drink.Singleton);

            // Drink is offered both in the world and in inventory, while PutInInventory is offered
            // only in the world.
            AddInventoryInteraction(Drink.Singleton);
        }

        public float CarryRouteToObjectRadius
        {
            get { return 0.7f; }
        }

        public string CarryModelName
        {
            get { return "glassBar"; }
        }

        public ProductVersion CarryProductVersion
        {
            get { return ProductVersion.BaseGame; }
        }

        public sealed class Drink : Interaction<Sim, VampireCurePotion>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            //
            // Inner Classes
            //

            #region Definition
            sealed class Definition : InteractionDefinition<Sim, VampireCurePotion, Drink>
            {
                #region Interaction Member Overrides
                protected override bool Test(Sim a, VampireCurePotion target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!a.SimDescription.IsVampire)
                    {
                        // The tooltip text is built only when the game asks for it.
                        greyedOutTooltipCallback = delegate
                        {
                            return VampireCurePotion.LocalizeString("OnlyVampiresCanDrink");
                        };
                        return false;
                    }
                    return true;
                }
                #endregion
            }
            #endregion

            /// <summary>
            /// A failed pickup ends the interaction before anything changes on the sim.
            /// </summary>
            protected override bool RunFromInventory()
            {
                if (!CarrySystem.PickUpFromSimInventory(Actor, Target)) return false;
                return RunCommon();
            }

            protected override bool Run()
            {
                if (!CarrySystem.PickUp(Actor, Target)) return false;
                return RunCommon();
            }

            /// <summary>
            /// Shared by both entry paths once the potion is in hand.
            /// </summary>
            private bool RunCommon()
            {
                CarrySystem.ExitAndKeepHolding(Actor);

                // Set before StandardEntry, so the player cannot cancel once the outfit and occult
                // changes begin.
                CancellableByPlayer = false;

                StandardEntry();

                Actor.LoopIdle();
                // Edits every stored outfit, not only the one being worn.
                Actor.SimDescription.RemoveBodyTypeFromAllOutfits((BodyTypes)35);
				Actor.SimDescription.RemoveBodyTypeFromAllOutfits((BodyTypes)38);

            // Re-applies the current outfit so the edited outfit shows on the sim right away; Wait
            // blocks until the switch is done.
            Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(Actor, Actor.CurrentOutfitCategory,Actor.CurrentOutfitIndex);
            helper.Start();
            helper.Wait(false);
            helper.Dispose();

                BeginCommodityUpdates();
                EnterStateMachine("VampireCurePotion", "Enter", "x");

                SetActor("potion", Target);
                AnimateSim("Drink");
                AnimateSim("Exit");

                // Runs after both animations finish, so the sim is still a vampire while drinking.
                Actor.OccultManager.RemoveOccultType(OccultTypes.Vampire);

                EndCommodityUpdates(true);
                StandardExit();

                // The potion is used up only on this path; a failed pickup leaves it intact.
                Target.Destroy();

                return true;
            }

            /// <summary>
            /// The target may only move into the actor's own inventory while the interaction runs.
            /// </summary>
            protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
            {
                return newInventory == Actor.Inventory;
            }
        }

        /// <summary>
        /// Type initializer that drops the first six characters of the namespace and turns dots
        /// into slashes before appending the class name.
        /// </summary>
        private static readonly string sLocalizationKey = typeof(VampireCurePotion).Namespace.Substring(6).Replace('.', '/') + "/VampireCurePotion";
    }
}
