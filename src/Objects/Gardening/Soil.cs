/*
 * Garden soil that holds a plant in its plant slot and stands in for it: tooltip, thumbnail,
 * catalog name, plant definition and interactions come from the slotted plant when one is present.
 * Create builds the soil out of the world with a SoilInitParameters object, and OnCreation reads
 * that object back to set the dummy-IK flag. The ghosted, dormant, fertilized and dampness flags
 * each change only through a setter that calls ChooseMaterialState on a real change, so the
 * material follows the current flags. Hand-tool hooks limit where the soil may be placed and
 * switch its footprints when it sits in a planter bowl or soil rug. PlantInitParameters and
 * FertilizePlantEvent carry data for plant creation and for fertilizing events.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects.Gardening
{
    public class Soil : GameObject, ISprinklable, INotHauntable, ICanNotAddToFamilyInventory
    {
        /// <summary>
        /// Slot hashes for the plant, weed and three fertilizer attachment points; of these, Soil's
        /// own methods read only Plant.
        /// </summary>
        public struct ContainmentSlots
        {
            public static Slot Plant = (Slot)2348773737u;

            public static Slot Weed = (Slot)1059744353u;

            public static Slot Fertilizer0 = (Slot)4232019388u;

            public static Slot Fertilizer1 = (Slot)4232019389u;

            public static Slot Fertilizer2 = (Slot)4232019390u;
        }

        /// <summary>
        /// Joint used for the dirt effect; no method of Soil reads it.
        /// </summary>
        public struct FXJoints
        {
            public static Slot Dirt = (Slot)2358705607u;
        }

        public const int DampnessCount = 3;

        public const uint FootprintHash = 1478897068u;

        /// <summary>
        /// Highest-priority material flag; while it is set, the soil also offers no interactions.
        /// </summary>
        private bool mGhosted = false;

        private bool mFertilized = false;

        /// <summary>
        /// Set by SetPlanted or by a successful import; once true it disables live dragging, and
        /// nothing in this class clears it.
        /// </summary>
        private bool mPlanted = false;

        private bool mDormant = false;

        private SoilDampness mDampness = SoilDampness.Neutral;

        /// <summary>
        /// Fallback that GetPlantDef returns only while no Plant is slotted.
        /// </summary>
        private PlantDefinition mPlantDef;

        /// <summary>
        /// Copied from SoilInitParameters in OnCreation; stays false when the object was created
        /// without them.
        /// </summary>
        private bool mIsDummyIk;

        /// <summary>
        /// Objects the hand tool may overlap when placing this soil. The list is null rather than
        /// empty when there are none; see RemoveIgnorePlacementObject.
        /// </summary>
        private List<IGameObject> mIgnoreObjectsForPlacement = null;

        public void SetPlanted()
        {
            mPlanted = true;
        }

        public void SetPlantDef(PlantDefinition plantDef)
        {
            mPlantDef = plantDef;
        }

        public override void OnCreation()
        {
            base.OnCreation();
            // Create passes a SoilInitParameters. The as-cast yields null on any other creation
            // path, which leaves mIsDummyIk at its default false.
            SoilInitParameters soilInitParameters = Simulator.GetObjectInitParameters(ObjectId) as SoilInitParameters;
            if (soilInitParameters != null)
            {
                mIsDummyIk = soilInitParameters.IsDummyIk;
            }
        }

        public override void OnStartup()
        {
            base.OnStartup();
            // Lets fade changes propagate from this object. This is done at startup and again
            // after an import.
            World.ObjectSetPropagateFade(base.ObjectId, true);
        }

        public static Soil Create(bool isDummyIk)
        {
            SoilInitParameters initData = new SoilInitParameters(isDummyIk);
            // The cast returns null if the object created under "GardenSoil" is not a Soil.
            return GlobalFunctions.CreateObjectOutOfWorld("GardenSoil", null, initData) as Soil;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            if (!base.ImportContent(resKeyTable, objIdTable, reader))
            {
                return false;
            }
            // Imported soil with no slotted plant fails the import. Otherwise the soil is marked
            // planted, which turns off live dragging.
            if (GetPlant() == null)
            {
                return false;
            }
            World.ObjectSetPropagateFade(base.ObjectId, true);
            SetPlanted();
            return true;
        }

        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            Plant plant = GetPlant();
            if (plant != null)
            {
                // Tooltips come from the plant, so bare soil shows none.
                return plant.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
            }
            return null;
        }

        public override bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
        {
            // Overlap is allowed only with objects registered through AddIgnorePlacementObject;
            // any other intersection blocks placement.
            if (mIgnoreObjectsForPlacement != null && mIgnoreObjectsForPlacement.Contains(objectToIntersect))
            {
                return true;
            }
            return false;
        }

        public override bool HandToolAllowUserPickup()
        {
            return base.HandToolAllowUserPickup();
        }

        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            // In edit-in-game mode every placement check below is skipped.
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                return true;
            }
            Household activeHousehold = Household.ActiveHousehold;
            // Outside build/buy-like states, an active household may not place soil on a lot other
            // than its home if that lot is a community lot or one its real estate manager does not
            // hold.
            if (activeHousehold != null && LotCurrent != activeHousehold.LotHome && !GameStates.IsBuildBuyLikeState && (LotCurrent.IsCommunityLot || activeHousehold.RealEstateManager.FindProperty(LotCurrent) == null))
            {
                return false;
            }
            // Inside a planter bowl or soil rug, the base rules decide. Otherwise the soil must be
            // unparented and outside, and anything else is refused.
            if (base.Parent is IPlanterBowl || base.Parent is ISoilRug)
            {
                return base.HandToolAllowPlacement(ref errorStr);
            }
            if (base.Parent == null && IsOutside)
            {
                return base.HandToolAllowPlacement(ref errorStr);
            }
            return false;
        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            // Picking the soil up turns every footprint back on, undoing what OnHandToolPlacement
            // did inside a bowl or rug.
            uint[] footprintNameHashes = GetFootprintNameHashes();
            foreach (uint footprintNameHash in footprintNameHashes)
            {
                EnableFootprint(footprintNameHash);
            }
        }

        public override void OnHandToolPlacement()
        {
            // Footprints are switched off only when the soil is placed into a planter bowl or soil
            // rug; soil placed on the ground keeps them.
            if (base.Parent is IPlanterBowl || base.Parent is ISoilRug)
            {
                uint[] footprintNameHashes = GetFootprintNameHashes();
                foreach (uint footprintNameHash in footprintNameHashes)
                {
                    DisableFootprint(footprintNameHash);
                }
            }
        }

        public override bool IsLiveDraggingEnabled()
        {
            // Planted soil cannot be live-dragged; bare soil can.
            return !mPlanted;
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            Plant plant = GetPlant();
            if (plant != null)
            {
                return plant.GetThumbnailKey();
            }
            return base.GetThumbnailKey();
        }

        public override string CatalogName
        {
            get
            {
                Plant plant = GetPlant();
                if (plant != null)
                {
                    return plant.GetLocalizedName();
                }
                return base.CatalogName;
            }
        }

        public PlantDefinition GetPlantDef()
        {
            // The slotted plant's definition takes precedence over mPlantDef.
            Plant plant = GetPlant();
            if (plant != null)
            {
                return plant.PlantDef;
            }
            return mPlantDef;
        }

        public Plant GetPlant()
        {
            // Searches the slotted children for a Plant and returns null for bare soil.
            return FindSlotted(typeof(Plant)) as Plant;
        }

        public void AddIgnorePlacementObject(GameObject ignoreObjToAdd)
        {
            // The list is created lazily on the first add.
            if (mIgnoreObjectsForPlacement == null)
            {
                mIgnoreObjectsForPlacement = new List<IGameObject>();
            }
            // Duplicates are ignored, so each object appears at most once and a single Remove call
            // drops it.
            if (!mIgnoreObjectsForPlacement.Contains(ignoreObjToAdd))
            {
                mIgnoreObjectsForPlacement.Add(ignoreObjToAdd);
            }
        }

        public void RemoveIgnorePlacementObject(GameObject ignoreObjToRemove)
        {
            if (mIgnoreObjectsForPlacement != null)
            {
                mIgnoreObjectsForPlacement.Remove(ignoreObjToRemove);
                // The list is dropped once it empties, which keeps null as the only "no
                // exceptions" state that HandToolAllowIntersection checks.
                if (mIgnoreObjectsForPlacement.Count == 0)
                {
                    mIgnoreObjectsForPlacement = null;
                }
            }
        }

        public void Ghost()
        {
            // Repeated calls do nothing, so the material is re-chosen only on a real change; the
            // same holds for the other flag setters.
            if (!mGhosted)
            {
                mGhosted = true;
                ChooseMaterialState();
            }
        }

        public void UnGhost()
        {
            if (mGhosted)
            {
                mGhosted = false;
                ChooseMaterialState();
                // Only un-ghosting fades the opacity from 0.5 to 1 over the global fade time;
                // ghosting sets no opacity here.
                SetOpacityTransition(0.5f, GameObject.kGlobalObjectFadeTime, 1f);
            }
        }

        public bool IsGhosted()
        {
            return mGhosted;
        }

        public void SetFertilized()
        {
            if (!mFertilized)
            {
                mFertilized = true;
                ChooseMaterialState();
            }
        }

        public void SetUnFertilized()
        {
            if (mFertilized)
            {
                mFertilized = false;
                ChooseMaterialState();
            }
        }

        public void SetDormant(bool dormant)
        {
            if (mDormant != dormant)
            {
                mDormant = dormant;
                ChooseMaterialState();
            }
        }

        public SoilDampness Dampness
        {
            get
            {
                return mDampness;
            }
            set
            {
                // The material is re-chosen only on a real change; assigning the current level
                // does nothing.
                if (mDampness != value)
                {
                    mDampness = value;
                    ChooseMaterialState();
                }
            }
        }

        public bool IsDummyIk
        {
            get
            {
                return mIsDummyIk;
            }
        }

        public override bool InUse
        {
            get
            {
                // The soil counts as in use whenever any object it contains is in use, before the
                // base check is made.
                if (ContainsObjectInUse())
                {
                    return true;
                }
                return base.InUse;
            }
        }

        /// <summary>
        /// The priority order is ghosted, dormant, fertilized, Wet, Dry, then Default. For example,
        /// soil that is both fertilized and wet shows Fertilized, and ghosted soil shows Ghosted
        /// whatever else is set. Any dampness other than Wet or Dry, such as Neutral, gives
        /// Default.
        /// </summary>
        public void ChooseMaterialState()
        {
            if (mGhosted)
            {
                SetMaterial("Ghosted");
            }
            else if (mDormant)
            {
                SetMaterial("Frosted");
            }
            else if (mFertilized)
            {
                SetMaterial("Fertilized");
            }
            else if (mDampness == SoilDampness.Wet)
            {
                SetMaterial("Watered");
            }
            else if (mDampness == SoilDampness.Dry)
            {
                SetMaterial("Dry");
            }
            else
            {
                SetMaterial("Default");
            }
        }

        public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
        {
            List<InteractionObjectPair> interactions;
            // Ghosted soil returns a new empty list. Otherwise the plant's interactions from the
            // Plant slot are appended to the soil's own.
            if (!mGhosted)
            {
                interactions = base.GetAllInteractionsForActor(s);
                AddInteractionsForContainedObject(s, ContainmentSlots.Plant, ref interactions);
            }
            else
            {
                interactions = new List<InteractionObjectPair>(0);
            }
            return interactions;
        }

        public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
        {
            if (!mGhosted)
            {
                // The plant is consulted only when the soil itself has no interaction, so a true
                // result from the base skips the plant.
                bool hasAny = base.HasAnyInteraction(actor, ref parameters);
                if (!hasAny)
                {
                    GameObject plant = GetContainedObject(ContainmentSlots.Plant) as GameObject;
                    if (plant != null)
                    {
                        return plant.HasAnyInteraction(actor, ref parameters);
                    }
                }
                return hasAny;
            }
            return false;
        }

        public override List<InteractionObjectPair> GetAllDebugInteractionsForActor(IActor s)
        {
            List<InteractionObjectPair> interactions;
            // Ghosting is handled the same way as in GetAllInteractionsForActor, with debug
            // interactions.
            if (!mGhosted)
            {
                interactions = base.GetAllDebugInteractionsForActor(s);
                AddDebugInteractionsForContainedObject(s, ContainmentSlots.Plant, ref interactions);
            }
            else
            {
                interactions = new List<InteractionObjectPair>(0);
            }
            return interactions;
        }

        public void OnSprinkled()
        {
            Plant plant = GetContainedObject(ContainmentSlots.Plant) as Plant;
            // Sprinkling fills a slotted plant's water level to 100. Levels already at or above
            // 100 are left alone, and bare soil is unaffected.
            if (plant != null && plant.WaterLevel < 100f)
            {
                plant.WaterLevel = 100f;
            }
        }
    }

    /// <summary>
    /// Creation data that Soil.Create passes in and Soil.OnCreation reads back.
    /// </summary>
    public class SoilInitParameters : Simulator.ObjectInitParameters
    {
        public bool IsDummyIk;

        protected SoilInitParameters()
        {
        }

        public SoilInitParameters(bool isDummyIk)
        {
            IsDummyIk = isDummyIk;
        }
    }

    /// <summary>
    /// Creation data for a plant: the seed, a quality level, the definition and the soil it grows
    /// in. Nothing in Soil reads it.
    /// </summary>
    public class PlantInitParameters : Simulator.ObjectInitParameters
    {
        public IGameObject Seed;

        public float QualityLevel;

        public PlantDefinition PlantDef;

        public Soil Soil;

        protected PlantInitParameters()
        {
        }

        public PlantInitParameters(IGameObject seed, float qualityLevel, PlantDefinition plantDef, Soil soil)
        {
            Seed = seed;
            QualityLevel = qualityLevel;
            PlantDef = plantDef;
            Soil = soil;
        }
    }

    /// <summary>
    /// An event that carries the fertilizer object in addition to the actor and target handed to
    /// the base Event.
    /// </summary>
    public class FertilizePlantEvent : Event
    {
        private IGameObject mFertilizer;

        protected FertilizePlantEvent()
        {
        }

        public FertilizePlantEvent(EventTypeId id, IActor a, IGameObject target, IGameObject fertilizer)
            : base(id, a, target)
        {
            mFertilizer = fertilizer;
        }

        public IGameObject Fertilizer
        {
            get
            {
                return mFertilizer;
            }
        }
    }
}
