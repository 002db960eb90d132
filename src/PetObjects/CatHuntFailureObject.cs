/*
 * Defines the abstract base for items a cat brings back from a failed hunt, which subclasses
 * differ in only by their world and carried model names. On startup each item becomes a Sim
 * inventory item with a hunting component flagged unconscious. It offers two interactions: one
 * where a dog eats it, with a chance of nausea, and the shared cleanup that bags it as trash.
 * UpdateVisualState switches the model according to the hunting component's model state.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.PetObjects
{
    public abstract class CatHuntFailureObject : GameObject, ICatPrey
    {
        #region Constants / Fields

        /// <summary>
        /// Prefix joined with the entry name in LocalizeString.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3/Gameplay/PetObjects/CatHuntFailureObject:";
        /// <summary>
        /// Percent chance, scaled per pet by PetManager.GetSkittishPetNausousMultiplier before the
        /// roll in EatFailureObject.Run.
        /// </summary>
        [Tunable, TunableComment("Range 0-100: Chance of dog getting nauseous buff from eating failure prey object")]
        private static int kEatChanceNauseous = 50;

        protected abstract string ModelName
        {
            get;
        }

        #endregion

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Every subclass shares the same generic carry name, and only SpecificCarryModelName
        /// differs.
        /// </summary>
        public string CarryModelName => "prey";

        public abstract string SpecificCarryModelName
        {
            get;
        }

        /// <summary>
        /// Reports false when the item has no hunting component.
        /// </summary>
        public bool IsUnconscious
        {
            get
            {
                if (CatHuntingComponent != null)
                {
                    return CatHuntingComponent.IsUnconscious;
                }

                return false;
            }
        }

        #region Methods

        private sealed class EatFailureObject : Interaction<Sim, CatHuntFailureObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private bool mDestroyPrey = false;

            protected override bool Run()
            {
                // Puppies and adult dogs use different eating distances, and little dogs override
                // both with their own puppy and adult values.
                float distance = Actor.IsPuppy ? CatHuntingComponent.PetEatPrey.kPuppyEatingDistance : CatHuntingComponent.PetEatPrey.kDogEatingDistance;

                if (Actor.IsLittleDog)
                {
                    distance = Actor.IsPuppy ? CatHuntingComponent.PetEatPrey.kLittlePuppyEatingDistance : CatHuntingComponent.PetEatPrey.kLittleDogEatingDistance;
                }

                if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, distance))
                {
                    return false;
                }

                StandardEntry();
                EnterStateMachine("eatofffloor", "Enter", "x");
                BeginCommodityUpdates();

                AnimateSim("EatOffFloorLoop");
                // DoTimedLoop runs the eating loop for the tuned number of Sim minutes, and its
                // result becomes the interaction's result.
                bool succeeded = DoTimedLoop(CatHuntingComponent.PetEatPrey.kSimMinutesForDogToEatPrey, ExitReason.Default);

                EndCommodityUpdates(succeeded);

                // Destroy consumed prey
                mDestroyPrey = true;

                AnimateSim("Exit");

                // For example, with the default 50 and a multiplier of 1, the dog has a 50 percent
                // chance of getting the nauseous buff.
                if (RandomUtil.RandomChance(kEatChanceNauseous * PetManager.GetSkittishPetNausousMultiplier(Actor)))
                {
                    Actor.BuffManager.AddElement(BuffNames.NauseousPet, Origin.FromEatingTrash);
                }

                StandardExit();

                return succeeded;
            }

            /// <summary>
            /// The prey fades out here instead of in Run, so it stays visible until the exit
            /// animation and StandardExit have finished.
            /// </summary>
            public override void Cleanup()
            {
                if (mDestroyPrey)
                {
                    Target.FadeOut(false, true);
                }

                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, ICatPrey, EatFailureObject>
            {
                /// <summary>
                /// Any Sim and any ICatPrey target pass, with no in-use or age check at this stage.
                /// </summary>
                protected override bool Test(Sim a, ICatPrey target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        public override void OnStartup()
        {
            AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
            AddComponent<CatHuntingComponent>();
            // Setting the flag at startup makes IsUnconscious report true for these items.
            CatHuntingComponent.IsUnconscious = true;
            AddInteraction(EatFailureObject.Singleton);
            AddInteraction(CleanUp.Singleton);
        }

        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            return new SimpleTextTooltip(CatalogName);
        }

        /// <summary>
        /// Distance within which a carrier must be to this item.
        /// </summary>
        public float CarryRouteToObjectRadius
        {
            get
            {
                return 0.7f;
            }
        }

        /// <summary>
        /// World and inventory states share ModelName, the carried state uses the accessory model,
        /// and any other state leaves the model unchanged.
        /// </summary>
        public void UpdateVisualState(CatHuntingComponent.CatHuntingModelState currentState)
        {
            switch (currentState)
            {
                case (CatHuntingComponent.CatHuntingModelState.InWorld):
                case (CatHuntingComponent.CatHuntingModelState.InInventory):
                    SetModel(ModelName, ProductVersion.EP5);
                    break;

                case (CatHuntingComponent.CatHuntingModelState.Carried):
                    SetModel(SpecificCarryModelName, ProductVersion.EP5);
                    break;
            }
        }
        #endregion
        #region Protected Classes

        /// <summary>
        /// Uses every CleanUpBase default: up to 5 items per trip, an indoor trash pile and 1 trash
        /// unit per item, with further items searched as CatHuntFailureObject.
        /// </summary>
        private class CleanUp : CleanUpBase<CatHuntFailureObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            #region Nested Types

            protected new class Definition : CleanUpDefinition<CleanUp>
            {
            }

            #endregion
        }

        #endregion
    }
}
