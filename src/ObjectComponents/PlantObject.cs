/*
 * Plants gardening objects in a fixed order: reserve the target, create ghosted garden soil that
 * the player places with the hand tool, then queue one DoPlant that receives every target paired
 * with its soil. DoSoilPlacementAndPlant drives this and keeps its progress in the protected
 * fields. Subclasses change how soil is placed through PlaceSoil and set the interaction type
 * before calling it. For plant-many, each successful placement moves the loop to the next object
 * in the inventory stack. Cleanup releases the current target and soil when no DoPlant was queued
 * or the last placement failed, and hands unqueued pairs to DoPlant for cleanup.
 */
namespace Sims3.Gameplay.ObjectComponents
{
    using System.Collections.Generic;
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.FoodObjects;
    using Sims3.Gameplay.Objects.Gardening;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.SimIFace.Enums;
    using Sims3.UI;
    using Sims3.UI.GameEntry;

    public class PlantObject : ImmediateInteraction<Sim, GameObject>
    {
        #region Members

        public static readonly InteractionDefinition Singleton = new Definition();
        private const string sLocalizationKey = "Gameplay/ObjectComponents/PlantObject";
        /// <summary>
        /// The object being reserved now: set from Target at the start, replaced by the next stack
        /// object in plant-many, and set to null when it is already in use.
        /// </summary>
        protected IGameObject mCurrentTarget;
        /// <summary>
        /// Soil created for the current target; Cleanup destroys it when planting does not go
        /// ahead.
        /// </summary>
        protected Soil mCurrentSoil;
        protected PlantInteractionType mInteractionType;
        /// <summary>
        /// Target/soil pairs collected by the loop and handed to DoPlant; stays null until the
        /// first soil is placed.
        /// </summary>
        protected List<PlantableObjectData> mObjectsToPlant;
        /// <summary>
        /// Set only after the actor's queue accepts DoPlant; from then on Cleanup leaves the
        /// collected pairs to DoPlant.
        /// </summary>
        private bool mInteractionPushed;
        /// <summary>
        /// Records that the last soil was not placed, so Cleanup frees that target and soil even
        /// when earlier pairs were queued.
        /// </summary>
        private bool mSoilPlacementFailure;
        #endregion // Members

        public struct PlantableObjectData
        {
            public IGameObject PlantableObject;
            public Soil Soil;

            public PlantableObjectData(IGameObject plantableObject, Soil soil)
            {
                this.PlantableObject = plantableObject;
                this.Soil = soil;
            }
        }

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/ObjectComponents/PlantObject:" + name, parameters);
        }

        #region Overrides
        /// <summary>
        /// Frees the current target and soil when nothing was queued or the last placement failed;
        /// the list of pairs is cleaned here only when nothing was queued.
        /// </summary>
        public override void Cleanup()
        {
            if (mInteractionPushed == false || (mSoilPlacementFailure == true))
            {
                if (mCurrentTarget != null)
                {
                    UnreservePlantablePlantingFailed(mCurrentTarget, Actor, mInteractionType);
                }

                if (mCurrentSoil != null)
                {
                    mCurrentSoil.Destroy();
                    mCurrentSoil = null;
                }
            }

            if (mInteractionPushed == false && mObjectsToPlant != null)
            {
                // Removing from the front until the list is empty passes each pair to
                // DoPlant.CleanupPlantInstances.
                while (mObjectsToPlant.Count > 0)
                {
                    DoPlant.CleanupPlantInstances(mObjectsToPlant[0], Actor, mInteractionType);
                    mObjectsToPlant.RemoveAt(0);
                }
            }
            base.Cleanup();
        }

        protected override bool RunFromInventory()
        {
            mInteractionType = PlantInteractionType.FromInventory;
            return DoSoilPlacementAndPlant();
        }
        #endregion // Overrides

        /// <summary>
        /// If someone else is using the target, mCurrentTarget is cleared and false ends the loop.
        /// Inventory items are then marked in use in the inventory, while world objects are drawn
        /// at half opacity instead.
        /// </summary>
        protected bool ReservePlantable()
        {
            if (mCurrentTarget.InUse)
            {
                mCurrentTarget = null;
                return false;
            }

            mCurrentTarget.AddToUseList(Actor);

            if (mInteractionType == PlantInteractionType.FromInventory ||
                mInteractionType == PlantInteractionType.FromInventoryPlantMany)
            {
                if (false == Actor.Inventory.SetInUse(mCurrentTarget))
                {
                    return false;
                }
                return true;
            }

            mCurrentTarget.SetOpacity(0.5f, 0f);

            return true;
        }

        /// <summary>
        /// Undoes ReservePlantable for a target that will not be planted; if the inventory will not
        /// mark the item not in use, the item is destroyed. World objects get full opacity back,
        /// and an Ingredient or PlantableNonIngredient gets its footprint re-enabled, matching what
        /// PlantObjectHere.CanPlaceSoil turns off.
        /// </summary>
        public static void UnreservePlantablePlantingFailed(IGameObject currentTarget, Sim sim, PlantInteractionType interactionType)
        {
            currentTarget.RemoveFromUseList(sim);

            if (interactionType == PlantInteractionType.FromInventory ||
                interactionType == PlantInteractionType.FromInventoryPlantMany)
            {
                if (false == sim.Inventory.SetNotInUse(currentTarget))
                {
                    currentTarget.Destroy();
                }
            }
            else
            {
                currentTarget.SetOpacity(1f, 0f);

                Ingredient ingredient = currentTarget as Ingredient;
                if (ingredient != null)
                {
                    ingredient.EnableFootprint();
                    return;
                }

                PlantableNonIngredient plantable = currentTarget as PlantableNonIngredient;
                if (plantable != null)
                {
                    plantable.EnableFootprint();
                    return;
                }
            }
        }

        /// <summary>
        /// Only the active sim gets the hand tool; the soil is owned by the actor's home lot, and a
        /// false result from PlaceWithHandTool fails placement.
        /// </summary>
        protected virtual bool PlaceSoil()
        {
            if (false == Actor.IsActiveSim)
            {
                return false;
            }

            mCurrentSoil.SetOwnerLot(Actor.LotHome);

            World.eEditTypeHandTool editType;
            if (GlobalFunctions.PlaceWithHandTool(mCurrentSoil, out editType) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Always returns true; the outcome is carried by mObjectsToPlant and mInteractionPushed,
        /// not by the return value.
        /// </summary>
        protected bool DoSoilPlacementAndPlant()
        {
            mCurrentTarget = this.Target;
            bool retry = false;
            // Each pass handles one target: reserve it, create soil, place it, record the pair. A
            // failure breaks out but keeps the pairs already recorded, so placing three stack
            // items and failing the fourth still queues the first three.
            do
            {
                retry = false;
                if (ReservePlantable() == false)
                {
                    break;
                }

                mCurrentSoil = GlobalFunctions.CreateObjectOutOfWorld("GardenSoil") as Soil;
                if (mCurrentSoil == null)
                {
                    break;
                }

                // The soil gets the target's plant definition and is added to the world ghosted
                // before placement is attempted.
                mCurrentSoil.SetPlantDef(PlantHelper.GetPlantDefinition(mCurrentTarget));
                mCurrentSoil.AddToWorld();
                mCurrentSoil.Ghost();

                if (false == PlaceSoil())
                {
                    mSoilPlacementFailure = true;
                    break;
                }

                // Placed soil is put on the actor's use list and marked planted before the pair is
                // recorded.
                mCurrentSoil.AddToUseList(this.Actor);
                mCurrentSoil.SetPlanted();

                if (this.mObjectsToPlant == null)
                {
                    this.mObjectsToPlant = new List<PlantableObjectData>();
                }
                this.mObjectsToPlant.Add(new PlantableObjectData(this.mCurrentTarget, this.mCurrentSoil));

                if (mInteractionType == PlantInteractionType.FromInventoryPlantMany)
                {
                    // Reading the stack of the current target again picks the next object; the
                    // loop stops when the stack number is zero or the list is empty.
                    uint stackNumber = this.Actor.Inventory.GetStackNumber(this.mCurrentTarget);
                    if (stackNumber != 0)
                    {
                        List<IGameObject> StackObjects = this.Actor.Inventory.GetStackObjects(stackNumber, true);
                        if (StackObjects.Count > 0)
                        {
                            this.mCurrentTarget = StackObjects[0];
                            retry = true;
                        }
                    }
                }
            } while (retry);

            // One DoPlant gets the whole list; if creating it or queueing it fails,
            // mInteractionPushed stays false and Cleanup frees everything.
            if (mObjectsToPlant != null && mObjectsToPlant.Count > 0)
            {
                DoPlant doPlantInstance = DoPlant.Singleton.CreateInstance(Target, Actor, mPriority, Autonomous, true) as DoPlant;
                if (doPlantInstance != null)
                {
                    doPlantInstance.SetObjectsToPlant(mObjectsToPlant);
                    doPlantInstance.PlantInteractionType = mInteractionType;
                    if (this.Actor.InteractionQueue.Add(doPlantInstance))
                    {
                        mInteractionPushed = true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks run in order: opportunity test, map view, lot, gardening skill. Only the map-view
        /// and lot checks set their own greyed-out tooltip here.
        /// </summary>
        protected static bool CommonPlantingTest(Sim a, GameObject target, Lot lotTryingToPlantingOn, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (false == PlantableComponent.PlantInteractionOpportunityTest(a, target))
            {
                return false;
            }

            if (CameraController.IsMapViewModeEnabled())
            {
                greyedOutTooltipCallback = MapViewGreyedTooltip;
                return false;
            }

            if (false == PlantingLotTest(lotTryingToPlantingOn, a))
            {
                greyedOutTooltipCallback = CanOnlyPlantOnHomeLot;
                return false;
            }

            if (false == PlantableComponent.PlantInteractionGardeningSkillTest(a, target, ref greyedOutTooltipCallback))
            {
                return false;
            }

            return true;
        }

        protected static string MapViewGreyedTooltip()
        {
            return LocalizeString("CantPlantInMapView");
        }

        protected static string CanOnlyPlantOnHomeLot()
        {
            return LocalizeString("CanOnlyPlantOnHomeLot");             
        }

        protected static bool PlantingLotTest(Lot lotTryingToPlantingOn, Sim simTryingToPlant)
        {
            // Passes only for a non-community lot that the sim can treat as home.
            return !lotTryingToPlantingOn.IsCommunityLot && lotTryingToPlantingOn.CanSimTreatAsHome(simTryingToPlant);
        }

        #region Definition

        private sealed class Definition : InteractionDefinition<Sim, GameObject, PlantObject>
        {
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return CommonPlantingTest(a, target, LotManager.ActiveLot, ref greyedOutTooltipCallback);
            }
        }
        #endregion //Definition
    }
}
