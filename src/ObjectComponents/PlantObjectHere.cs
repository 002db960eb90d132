/*
 * Plants an object lying on the ground where it already is. Soil is moved to the target's position
 * once a placement test passes, so no hand tool is used. CanPlaceSoil turns off the target's
 * footprint, tests placement there, and turns the footprint back on only when the test fails. The
 * availability test runs the same check with temporary soil, then turns the footprint back on and
 * destroys the soil. Run sets the world plant-here type, so the base reservation fades the target
 * rather than using the inventory.
 */
namespace Sims3.Gameplay.ObjectComponents
{
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.FoodObjects;
    using Sims3.Gameplay.Objects.Gardening;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.UI;
    using Sims3.UI.GameEntry;
    internal sealed class PlantObjectHere : PlantObject
    {
        #region Members

        public static readonly InteractionDefinition Singleton = new Definition();
        private const string sLocalizationKey = "Gameplay/ObjectComponents/PlantObjectHere";
        #endregion // Members

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/ObjectComponents/PlantObjectHere:" + name, parameters);
        }

        #region Overrides
        /// <summary>
        /// On a passing test the soil is moved onto the target. On failure, the base loop sets the
        /// placement-failure flag, and Cleanup turns the footprint back on through
        /// UnreservePlantablePlantingFailed.
        /// </summary>
        protected override bool PlaceSoil()
        {
            if (CanPlaceSoil(Actor, mCurrentTarget, mCurrentSoil))
            {
                mCurrentSoil.SetPosition(mCurrentTarget.Position);
                return true;
            }
            return false;
        }
        #endregion // Overrides

        private static bool CanPlaceSoil(Sim sim, IGameObject target, Soil soilToPlace)
        {
            // First we check our ingredient-ness.
            Ingredient ingredient = target as Ingredient;
            // Stays null for an Ingredient, so the restore step below touches only the footprint
            // that was actually turned off.
            PlantableNonIngredient plantable = null;
            if (ingredient != null)
            {
                if (false == ingredient.DisableFootprint())
                {
                    // do not return false, it seems that sometimes this reports false but work just fine
                }
            }
            else
            {
                plantable = target as PlantableNonIngredient;
                if (plantable != null)
                {
                    plantable.DisableFootprint();
                }
            }

            // The sim is on the soil's ignore list only for TestObjectPlacement and is removed
            // right after, whatever the result.
            soilToPlace.AddIgnorePlacementObject(sim);

            bool testResult = World.TestObjectPlacement(soilToPlace.ObjectId, TestObjectPlacementBooleans.NormalPlacement, target.Position);
            soilToPlace.RemoveIgnorePlacementObject(sim);
            // On failure the footprint turned off above is restored; on success it stays off for
            // the planting that follows.
            if (false == testResult)
            {
                if (ingredient != null)
                {
                    if (false == ingredient.EnableFootprint())
                    {
                    }
                }
                else if (plantable != null)
                {
                    plantable.EnableFootprint();
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// The target comes from the world, not the inventory, so the type is set in Run rather
        /// than in RunFromInventory.
        /// </summary>
        protected override bool Run()
        {
            mInteractionType = PlantInteractionType.FromWorldPlantHere;
            return DoSoilPlacementAndPlant();
        }

        #region Definition

        private sealed class Definition : InteractionDefinition<Sim, GameObject, PlantObjectHere>
        {
            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
            {
                return PlantObjectHere.LocalizeString("PlantObjectHere");
            }

            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The checks below reject, in turn, an object that is already in use, has no
                // plantable component, is in a seed spawner, lies on terrain other than world or
                // lot terrain, has a parent, or is not outside.
                if (target.InUse)
                {
                    return false;
                }

                PlantableComponent plantable = target.Plantable;
                if (plantable == null)
                {
                    return false;
                }
                if (plantable.InSeedSpawner)
                {
                    return false;
                }

                TerrainType terrain = World.GetTerrainType(target.Position.x, target.Position.z, 0);
                if (terrain != TerrainType.WorldTerrain && terrain != TerrainType.LotTerrain)
                {
                    return false;
                }

                if (target.Parent != null)
                {
                    return false;
                }

                if (target.IsOutside == false)
                {
                    return false;
                }

                // Uses the lot the object lies on rather than the active lot, so the home-lot rule
                // applies where the soil would go.
                if (CommonPlantingTest(a, target, target.LotCurrent, ref greyedOutTooltipCallback))
                {
                    // Temporary ghosted soil lets the test call CanPlaceSoil just as Run does; the
                    // soil is destroyed whatever the result.
                    Soil soilToPlace = GlobalFunctions.CreateObjectOutOfWorld("GardenSoil") as Soil;
                    if (soilToPlace == null)
                    {
                        return false;
                    }

                    soilToPlace.AddToWorld();
                    soilToPlace.Ghost();

                    bool result = PlantObjectHere.CanPlaceSoil(a, target, soilToPlace);

                    // CanPlaceSoil leaves the footprint off on success; nothing is planted by the
                    // test, so it is restored here.
                    if (result)
                    {
                        Ingredient ingredient = target as Ingredient;
                        if (ingredient != null)
                        {
                            ingredient.EnableFootprint();
                        }
                        else
                        {
                            PlantableNonIngredient plantableObject = target as PlantableNonIngredient;
                            if (plantableObject != null)
                            {
                                plantableObject.EnableFootprint();
                            }
                        }
                    }
                    soilToPlace.Destroy();

                    return result;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion //Definition
    }
}
