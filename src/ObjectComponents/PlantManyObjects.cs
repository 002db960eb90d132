/*
 * Offers planting many objects from the actor's inventory, only when the target sits in an
 * inventory stack holding at least two objects. It then sets the plant-many interaction type and
 * runs the shared soil-placement loop in PlantObject, which moves on to further stack members
 * after each placed soil.
 */
namespace Sims3.Gameplay.ObjectComponents
{
    using System;
    using System.Collections.Generic;
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.FoodObjects;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.UI;
    using Sims3.UI.GameEntry;
    /// <summary>
    /// Keeps PlantObject's reservation, placement, queueing and cleanup; only the interaction type
    /// and the availability test differ.
    /// </summary>
    internal sealed class PlantManyObjects : PlantObject
    {
        #region Members
        public static readonly InteractionDefinition Singleton = new Definition();
        private const string sLocalizationKey = "Gameplay/ObjectComponents/PlantManyObjects";
        #endregion // Members

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/ObjectComponents/PlantManyObjects:" + name, parameters);
        }

        #region Overrides
        /// <summary>
        /// The type must be set first, because DoSoilPlacementAndPlant and ReservePlantable read it
        /// to choose inventory reservation and to keep looping over the stack.
        /// </summary>
        protected override bool RunFromInventory()
        {
            mInteractionType = PlantInteractionType.FromInventoryPlantMany;
            return DoSoilPlacementAndPlant();
        }
        #endregion // Overrides

        #region Definition

        private sealed class Definition : InteractionDefinition<Sim, GameObject, PlantManyObjects>
        {
            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
            {
                return PlantManyObjects.LocalizeString("PlantManyObjects");
            }

            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // A stack number of zero means the target is not in an inventory stack, so the
                // interaction is not offered.
                uint stackNumber = a.Inventory.GetStackNumber(target);
                if (stackNumber == 0)
                {
                    return false;
                }
                else
                {
                    // A stack of one leaves nothing beyond what plain planting offers, so it
                    // fails; a stack of three passes on to the shared test.
                    List<IGameObject> StackObjects = a.Inventory.GetStackObjects(stackNumber, false);
                    if (StackObjects.Count <= 1)
                    {
                        return false;
                    }
                }

                // As with plain planting, the check runs against the active lot.
                return CommonPlantingTest(a, target, LotManager.ActiveLot, ref greyedOutTooltipCallback);
            }
        }
        #endregion //Definition
    }
}
