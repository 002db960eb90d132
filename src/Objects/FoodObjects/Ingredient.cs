/*
 * Represents a food item whose behavior comes from an IngredientData record, found through a
 * string key in IngredientData.NameToDataMap. The static Create and CreateID methods put the data,
 * quality, seed flag and disclosure into init parameters, and OnStartup reads them back. Loading
 * and import instead recover the record from the saved key through LoadData. PostConfiguration
 * then sets the model, adds a fertilizer component and registers interactions, and OnStartup or
 * ImportContent adds a plantable component. Eating runs through EatIngredientInHand,
 * PreEatIngredient and PostEatIngredient. The inventory and spawner helpers build whole stacks and
 * destroy them when placement fails.
 */
using System;
using System.Collections.Generic;

using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    /// <summary>
    /// The virtual members (CraftType, IsEdible, IsLiveBait, GetQuality, PostConfiguration,
    /// GetValidInventories, ShouldDeleteDuringPostLoadFixup and others) are where derived
    /// ingredient types change behavior. The non-virtual helpers assume Data was set from a valid
    /// key before they run.
    /// </summary>
    public class Ingredient : GameObject, ICarryable, IHasRouteRadius, IAlchemyIngredient, IOmniPlantFeedable, IFishBait, IHarvestable, IComparable, ITreasureSpawnableObject, IDataDrivenObject, IPlaySpecialAcquisitionBehavior, ICraft
    {        
        #region Constants

        // The name of the default medator prefab.
        private const string kMedatorName = "Ingredient";
            
        // The uint that identifies the ingredient footprint.
        private const uint kFootprintHash = 0xE1C3AF7E;
            
        // The uint that identifies the ingredient key name.
        private const uint kIngredientKey = 0x60CA851;

        /// <summary>
        /// Property-stream key under which ExportContent writes mIsOnSpawner and ImportContent
        /// reads it back, defaulting to false when absent.
        /// </summary>
        private const uint kExportGuidIsOnSpawner = 0x8DAF836;

        /// <summary>
        /// Property-stream key for mHasBeenCollected, paired with the one above in both
        /// ExportContent and ImportContent.
        /// </summary>
        private const uint kExportGuidHasBeenCollected = 0x8E5DE74;
        #endregion Constants

        /// <summary>
        /// Master dictionary containing the mapping between Quality and point value.
        /// </summary>
        public static Dictionary<Quality, int> QualityToIngredientPointMap = new Dictionary<Quality, int>();

        // Key at which this ingredient is stored in data.
        protected string mIngredientKey = null;

        // Local copy of data.
        public IngredientData Data = null;

        /// <summary>
        /// Read only by SoldFor, where a sale raises a GotPaidEvent for the active Sim only when
        /// this is true; nothing in this class sets it.
        /// </summary>
        public bool IsFresh = false;

        /// <summary>
        /// True while the item sits on a treasure or seed spawner. HandToolAllowUserPickup refuses
        /// pickup while it is set, OnStartup clears it for items that start inside an inventory,
        /// and export and import carry it across.
        /// </summary>
        private bool mIsOnSpawner = false;

        /// <summary>
        /// Set by OnTreasureCollected and never cleared in this class; it is exported and imported
        /// together with mIsOnSpawner.
        /// </summary>
        private bool mHasBeenCollected = false;

        /// <summary>
        /// Light effect used only for Spotlight Mushrooms. It is null when no effect is running,
        /// and StartMushroomVFX relies on that to avoid creating a second effect.
        /// </summary>
        private VisualEffect mMushroomVfx = null;

        /// <summary>
        /// LifeFruitEatEffects passes this value to ExtendElderLifeSpan for elders and to
        /// ExtendAgingState for every other stage, so each Life Fruit adds the same number of days
        /// at any age.
        /// </summary>
        [Tunable]
        [TunableComment("Number of Sim days that a Sim's life is extended by for each Life Fruit they eat.")]
        private static float kLifeFruitEatenLifetimeExtensionDays = 1f;

        [Tunable]
        [TunableComment("modification to hunger when horse eating a carrot")]
        public static float kEatingCarrotMod = 1.2f;

        [Tunable]
        [TunableComment("modification to scoring advertising for eatting a carrot for horses")]
        public static float kEatingCarrotScoringMod = 1.2f;

        /// <summary>
        /// Probability given to RandomUtil.RandomChance01 in AteGourmetFood. With 0.25, about one
        /// gourmet meal in four grants extra days, and only while the eater lacks the buff.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0.0 - 1.0  Description: Chance of pet getting aditional days added to their age from eating gourmet food.")]
        private static float kAddedLifeFromGourmetFoodChance = 0.25f;

        /// <summary>
        /// AteGourmetFood scales this by the food quality value. A quality value of 0.5 requests 2
        /// * 0.5 = 1 extra day, before the eater's lifespan limit is applied.
        /// </summary>
        [Tunable]
        [TunableComment("Maximum number of aditional days pets get added to their age from eating gourmet food. Will give pet (%quality * maxDays) more days to their current age.")]
        private static float kAddedLifeDaysFromGourmetFood = 2f;

        /// <summary>
        /// Fills QualityToIngredientPointMap once for the type. Values run from -50 for Horrifying
        /// to 30 for Perfect, with Neutral at 0 and steps of 5 above Neutral. Dictionary.Add throws
        /// on a duplicate key, so each Quality may appear only once.
        /// </summary>
        static Ingredient()
        {
            QualityToIngredientPointMap.Add(Quality.Horrifying, -50);
            QualityToIngredientPointMap.Add(Quality.Putrid, -25);
            QualityToIngredientPointMap.Add(Quality.Foul, -15);
            QualityToIngredientPointMap.Add(Quality.Bad, -5);
            QualityToIngredientPointMap.Add(Quality.Neutral, 0);
            QualityToIngredientPointMap.Add(Quality.Nice, 5);
            QualityToIngredientPointMap.Add(Quality.VeryNice, 10);
            QualityToIngredientPointMap.Add(Quality.Great, 15);
            QualityToIngredientPointMap.Add(Quality.Excellent, 20);
            QualityToIngredientPointMap.Add(Quality.Outstanding, 25);
            QualityToIngredientPointMap.Add(Quality.Perfect, 30);
        }

        /// <summary>
        /// Fixed to Fruit for this type; derived types may override it.
        /// </summary>
        public virtual CraftType CraftType
        {
            get
            {
                return CraftType.Fruit;
            }
        }

        /// <summary>
        /// GetQuality uses the stored value only for non-plantable items, and Cost uses it only for
        /// Honey and BeesWax. Plantable items take their quality from the component instead.
        /// </summary>
        public void SetQuality(Quality quality)
        {
            mQuality = quality;
        }

        /// <summary>
        /// Returns the same field as IngredientKey. It stays null until init parameters or an
        /// import supply a key.
        /// </summary>
        public string Key
        {
            get { return mIngredientKey; }
        }

        private Quality mQuality = Quality.Neutral;
        /// <summary>
        /// For plantable items, quality comes from the component's numeric QualityLevel through
        /// Plant.GetQuality, which overrides mQuality. Other items return mQuality, which stays
        /// Neutral unless SetQuality was called.
        /// </summary>
        public virtual Quality GetQuality()
        {
            Quality quality = mQuality;
            if (Plantable != null)
            {
                quality = Plant.GetQuality(Plantable.QualityLevel);
            }

            return quality;
        }

        /// <summary>
        /// Delegates to PlantHelper.IsSeed, the same test that EatIngredientTest, IsFeedable and
        /// GetLocalizedName call directly.
        /// </summary>
        public bool IsSeed
        {
            get

            {
                return PlantHelper.IsSeed(this);
            }
        }

        /// <summary>
        /// Reads Data without a null check, so callers need Data to be set first. EatIngredientTest
        /// calls this before any other check.
        /// </summary>
        public virtual bool IsEdible
        {
            get
            {
                return Data.IsEdible;
            }
        }

        /// <summary>
        /// Always false for this type; derived types may override it.
        /// </summary>
        public virtual bool IsLiveBait
        {
            get
            {
                return (false);
            }
        }

        public string ModelName
        {
            get { return Data.ModelName; }
        }

        public string IngredientKey
        {
            get { return mIngredientKey; }
        }

        /// <summary>
        /// Taken from the data record's RequiredCodeVersion, which Create and CreateID also pass to
        /// the object factory.
        /// </summary>
        public ProductVersion RequiredProductVersion
        {
            get { return Data.RequiredCodeVersion; }
        }

        // Loads ingredient data.
        private void LoadData()
        {
            // A null key skips the lookup and leaves Data as it was. Both OnLoad and ImportContent
            // depend on this step to rebuild Data from the saved key.
            if (mIngredientKey != null)
            {
                IngredientData.NameToDataMap.TryGetValue(mIngredientKey, out this.Data);
            }
        }

        /// <summary>
        /// Deletion is chosen when the key found no record, or when the record's own key is no
        /// longer in the map. Derived types can widen this rule.
        /// </summary>
        protected virtual bool ShouldDeleteDuringPostLoadFixup()
        {
            return (Data == null || !IngredientData.NameToDataMap.ContainsKey(Data.Key));
        }

        /// <summary>
        /// LoadData must run before the check, because ShouldDeleteDuringPostLoadFixup tests the
        /// Data it sets. Failing items are not removed here; they are registered for deletion after
        /// the world finishes loading.
        /// </summary>
        public override void OnLoad()
        {
            base.OnLoad();

            LoadData();

            if (ShouldDeleteDuringPostLoadFixup())
            {
                RegisterForDeletePostWorldLoad(this);
            }
        }

        /// <summary>
        /// Lists the inventory owners that may hold the item: Sims, shared fridges, outdoor trash
        /// cans, mailboxes, and objects implementing INectarMaker or IBarAdvanced. Derived types
        /// can return a different list.
        /// </summary>
        protected virtual List<System.Type> GetValidInventories()
        {
            return (new List<System.Type>(new System.Type[] { typeof(Sim), typeof(SharedFridgeInventory), typeof(TrashcanOutside), typeof(Mailbox), typeof(INectarMaker), typeof(IBarAdvanced) }));
        }

        /// <summary>
        /// Passes the valid-inventory list to the IngredientItemComponent constructor. OnStartup
        /// calls this before PostConfiguration and before the plantable component is added.
        /// </summary>
        protected virtual void AddItemComponent()
        {
            AddComponent<IngredientItemComponent>(new object[] { GetValidInventories() });
        }

        // Event handler for mushroom plant vfx
        public void StartMushroomVFX()
        {
            // The effect is created only when EP7 is installed, only for data whose PlantName is
            // Spotlight Mushrooms, and only when no effect exists yet. Repeated calls therefore do
            // not stack effects.
            if (GameUtils.IsInstalled(ProductVersion.EP7))
            {
                if (Data != null)
                {
                    if (Data.PlantName == "Spotlight Mushrooms" && mMushroomVfx == null)
                    {
                        // Create may return null. The effect is attached to the root slot and
                        // started only when it exists; otherwise the field stays null and a later
                        // call tries again.
                        mMushroomVfx = VisualEffect.Create("ep7EnvMushroomLight_main");

                        if (mMushroomVfx != null)
                        {
                            mMushroomVfx.ParentTo(this, Slot.RootPart);
                            mMushroomVfx.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no effect exists. Clearing the field afterwards lets StartMushroomVFX
        /// create a fresh effect later; PostEatIngredient and the stack-cleanup helpers call this.
        /// </summary>
        public void StopMushroomVFX()
        {
            if (mMushroomVfx != null)
            {
                mMushroomVfx.Stop();
                mMushroomVfx.Dispose();
                mMushroomVfx = null;
            }
        }

        /// <summary>
        /// trySetModelToDefault is true whenever the object was created with any init parameters.
        /// IngredientInitParameters also supply Data and the key; without them, Data keeps whatever
        /// it had.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            Simulator.ObjectInitParameters initData = Simulator.GetObjectInitParameters(this.ObjectId);
            bool trySetModelToDefault = initData != null;
            IngredientInitParameters parameters = initData as IngredientInitParameters;
            if (parameters != null)
            {
                IngredientData ingredientData = parameters.IngredientData;
                this.Data = ingredientData;
                this.mIngredientKey = ingredientData.Key;
            }

            // The item component is added before PostConfiguration registers interactions and
            // before the plantable component is added.
            AddItemComponent();

            PostConfiguration(trySetModelToDefault, false);

            if (Data != null)
            {
                // A non-empty PlantName makes the item plantable. Component values come from the
                // init parameters if present, otherwise from an existing PlantableComponent,
                // otherwise from Neutral, non-seed and Exposed defaults.
                if (!string.IsNullOrEmpty(Data.PlantName))
                {
                    Quality plantableQuality;
                    bool plantableIsSeed;
                    PlayerDisclosure playerKnowledgeOfPlantableType;
                    if (parameters != null)
                    {
                        plantableQuality = parameters.PlantableQuality;
                        plantableIsSeed = parameters.IsSeed;
                        playerKnowledgeOfPlantableType = parameters.PlayerKnowledgeOfPlantableType;
                    }
                    else if (Plantable != null)
                    {
                        plantableQuality = Plant.GetQuality(Plantable.QualityLevel);
                        plantableIsSeed = Plantable.IsSeed;
                        playerKnowledgeOfPlantableType = Plantable.PlayerKnowledgeOfPlantableType;
                    }
                    else
                    {
                        plantableQuality = Quality.Neutral;
                        plantableIsSeed = false;
                        playerKnowledgeOfPlantableType = PlayerDisclosure.Exposed;
                    }

                    AddComponent<PlantableComponent>(new object[] { Data.PlantName, plantableQuality, plantableIsSeed, playerKnowledgeOfPlantableType });
                }
            }

            // An item that starts inside an inventory cannot be on a spawner, so the flag is
            // cleared. Only items out in the world get the mushroom light.
            if (InInventory)
            {
                mIsOnSpawner = false;
            }
            else
            {
                StartMushroomVFX();
            }
        }

        /// <summary>
        /// Stops the light with a soft transition, unlike StopMushroomVFX, and releases it before
        /// the base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            if ( mMushroomVfx != null )
            {
                mMushroomVfx.Stop(VisualEffect.TransitionType.SoftTransition);
                mMushroomVfx.Dispose();
                mMushroomVfx = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// trySetModelToDefault is true only when OnStartup had init parameters; ImportContent
        /// passes false. onImport switches to AddComponentFromImport so the fertilizer component is
        /// rebuilt from imported data. With null Data, every step here is skipped, because
        /// IsDirectlyEdible also requires Data.
        /// </summary>
        protected virtual void PostConfiguration(bool trySetModelToDefault, bool onImport)
        {
            if ( Data != null )
            {
                if ( trySetModelToDefault && !string.IsNullOrEmpty(Data.ModelName) )
                {
                    string str;
                    string str2;
                    string str3;
                    // ModelName packs the model, geometry-state and material names together. Only
                    // the model, and the material when present, are applied; the geometry-state
                    // part is not used.
                    ParserFunctions.ParseModelGeoStateMaterialNames(Data.ModelName, out str, out str2, out str3);
                    SetModel(str, Data.RequiredDataVersion);

                    if ( str3 != null )
                    {
                        SetMaterial(str3);
                    }
                }

                // A FertilizerValue equal to float.MinValue, or a FertilizerDays of zero or less,
                // skips the fertilizer component. For example, a record with FertilizerDays 0 gets
                // no component.
                if ( Data.FertilizerValue != float.MinValue && Data.FertilizerDays > 0 )
                {
                    if ( onImport )
                    {
                        AddComponentFromImport<FertilizerComponent>( new object[] { Data.FertilizerValue, Data.FertilizerDays } );
                    }
                    else
                    {
                        AddComponent<FertilizerComponent>( new object[] { Data.FertilizerValue, Data.FertilizerDays } );
                    }
                }
            }

            // Fruit and vegetables get Eat and the pyromaniac transmogrify interaction, both in
            // the world and in inventories.
            if( IsDirectlyEdible() )
            {
                AddInteraction( TraitFunctions.PyromaniacTransmogrifyFruit.Singleton );
                AddInteraction(Eat.Singleton);
                AddInventoryInteraction( Eat.Singleton );
                AddInventoryInteraction( TraitFunctions.PyromaniacTransmogrifyFruit.Singleton );

            }

            // Every item with data, edible or not, gets EatRaw and the pet eat and guard
            // interactions. The spell interaction is added when EP7 is installed, and the two
            // experiment interactions when EP9 is installed.
            if (Data != null)
            {
                AddInteraction(EatRaw.Singleton);
                AddInventoryInteraction(EatRaw.Singleton);
                AddInteraction(EatHarvestablePet.Singleton);
                AddInteraction(PetGuardSitutation.GuardObject.Singleton);

                if ( GameUtils.IsInstalled( ProductVersion.EP7 ) )
                {
                    AddInteraction( MagicWand.CastConvert.Singleton );
                    AddInventoryInteraction( MagicWand.CastConvert.Singleton );
                }

                if (GameUtils.IsInstalled(ProductVersion.EP9))
                {
                    AddInteraction( GeneSplicingExperiment.Singleton );
                    AddInventoryInteraction( GeneSplicingExperiment.Singleton );
                    AddInteraction( HorticultureExperiment.Singleton );
                    AddInventoryInteraction( HorticultureExperiment.Singleton );
                }
            }
        }

        /// <summary>
        /// Convenience overload that uses Neutral quality, no seed flag and Exposed disclosure.
        /// </summary>
        public static Ingredient Create(IngredientData data)
        {
            return (Create(data, Quality.Neutral, false, PlayerDisclosure.Exposed));
        }

        public static Ingredient Create(IngredientData data, Quality quality, bool isSeed, PlayerDisclosure playerKnowledgeOfPlantableType)
        {
            return (Create(data, quality, isSeed, false, playerKnowledgeOfPlantableType));
        }

        /// <summary>
        /// Abstract data records cannot be instantiated and return null. Keys of the Fish item type
        /// must parse to a FishType other than None and are built from the Fish prefab with
        /// FishInitParameters, so quality and seed settings are ignored for them. The result is
        /// null when the created object is not an Ingredient.
        /// </summary>
        public static Ingredient Create(IngredientData data, Quality quality, bool isSeed, bool isMushroom, PlayerDisclosure playerKnowledgeOfPlantableType)
        {
            if (data.IsAbstract)
            {
                return null;
            }

            Ingredient ingredient;
            if (ItemTypes.IsOfType(data.Key, "Fish"))
            {
                FishType fishType;
                ParserFunctions.TryParseEnum<FishType>(data.Key, out fishType, FishType.None, true);
                if (fishType == FishType.None)
                {
                    return null;
                }

                FishInitParameters initData = new FishInitParameters(fishType);
                ingredient = GlobalFunctions.CreateObject("Fish", Vector3.Origin, 0, Vector3.UnitZ, null, initData) as Ingredient;
            }
            else
            {
                IngredientInitParameters idata = new IngredientInitParameters(data, quality, isSeed, isMushroom, playerKnowledgeOfPlantableType);
                // Uses the data's MedatorName, or the default Ingredient prefab when that name is
                // empty. The object is placed at the origin facing UnitZ, and the init parameters
                // carry the values that OnStartup reads back.
                ingredient = GlobalFunctions.CreateObject((data.MedatorName.Length > 0) ? data.MedatorName : kMedatorName, data.RequiredCodeVersion, Vector3.Origin, (ushort)0, Vector3.UnitZ, null, idata) as Ingredient;
            }

            return ingredient;
        }

        private static string GetMedatorNameFromKey(string key)
        {
            switch (key)
            {
                case "Flame Fruit":
                    return "FlameFruit";
                case "Lifefruit":
                    return "LifeFruit";
                case "VampireFruit":
                    return "VampireFruit";
                case "horseFertilizer":
                    return "horseFertilizer";
                case "unicornFertilizer":
                    return "unicornFertilizer";
                case "Honey":
                    return "honeyObject";
                case "Pumpkin":
                    return "Pumpkin";
                case "Kelp":
                    return "KelpIngredient";
                default:
                    return kMedatorName;
            }
        }

        public static ObjectGuid CreateID(IngredientData data, ref Simulator.ObjectInitParameters initData)
        {
            return (CreateID(data, Quality.Neutral, ref initData));
        }

        /// <summary>
        /// Works like Create, but builds the object out of the world, returns its id and hands the
        /// init parameters back through the ref argument. Seed and mushroom flags are always false
        /// and disclosure is Exposed. Every failure returns InvalidObjectGuid.
        /// </summary>
        public static ObjectGuid CreateID(IngredientData data, Quality quality, ref Simulator.ObjectInitParameters initData)
        {
            if (data.IsAbstract)
            {
                return ObjectGuid.InvalidObjectGuid;
            }

            if (ItemTypes.IsOfType(data.Key, "Fish"))
            {
                FishType type;
                ParserFunctions.TryParseEnum<FishType>(data.Key, out type, FishType.None, true);
                if (type == FishType.None)
                {
                    return ObjectGuid.InvalidObjectGuid;
                }

                initData = new FishInitParameters(type);
                IGameObject obj2 = GlobalFunctions.CreateObjectOutOfWorld("Fish", null, initData);
                if (obj2 == null)
                {
                    return ObjectGuid.InvalidObjectGuid;
                }

                return obj2.ObjectId;
            }
            else
            {
                initData = new IngredientInitParameters(data, quality, false, false, PlayerDisclosure.Exposed);
                IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld((data.MedatorName.Length > 0) ? data.MedatorName : kMedatorName, data.RequiredCodeVersion, null, initData);
                if (obj == null)
                {
                    return ObjectGuid.InvalidObjectGuid;
                }

                return obj.ObjectId;
            }
        }

        /// <summary>
        /// Writes the key and both spawner flags after the base content, under the same property
        /// keys that ImportContent reads. The base result is returned unchanged.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool success = base.ExportContent(resKeyTable, objIdTable, writer);

            // write exports
            writer.WriteString(kIngredientKey, mIngredientKey);

            writer.WriteBool(kExportGuidIsOnSpawner, mIsOnSpawner);

            writer.WriteBool(kExportGuidHasBeenCollected, mHasBeenCollected);

            return success;
        }

        /// <summary>
        /// Restores the key and flags, then rebuilds Data and the configuration with onImport set.
        /// A plantable item gets its component added from import with Neutral, non-seed and Exposed
        /// values, starts it, and then lets it import its own content; that result replaces
        /// success. If Data is missing, the whole import fails.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool success = base.ImportContent(resKeyTable, objIdTable, reader);

            reader.ReadString(kIngredientKey, out mIngredientKey, "");

            reader.ReadBool(kExportGuidIsOnSpawner, out mIsOnSpawner, false);

            reader.ReadBool(kExportGuidHasBeenCollected, out mHasBeenCollected, false);

            LoadData();

            PostConfiguration(false, true);

            if (success)
            {
                if (Data != null)
                {
                    if (!string.IsNullOrEmpty(Data.PlantName))
                    {
                        if (AddComponentFromImport<PlantableComponent>(new object[] { Data.PlantName, Quality.Neutral, false, PlayerDisclosure.Exposed }))
                        {
                            PlantableComponent plant = Plantable;
                            if (plant != null)
                            {
                                plant.OnStartup();
                                success = plant.ImportContent(resKeyTable, objIdTable, reader);
                            }
                        }
                    }
                }
                
            }

            // Ingredients still attached to a plant take the plantHarvest geometry state, the same
            // state CloneForOmniPlant sets on copies.
            if (Parent is Plant)
            {
                SetGeometryState("plantHarvest");
            }

            if( Data == null )
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Data is valid when there is a key and a loaded record, and, for records that name a
        /// plant, an existing PlantableComponent.
        /// </summary>
        public bool IsDataValid()
        {

            if (mIngredientKey == null || Data == null)
            {
                return false;
            }

            // check to see if the component was properly created
            if (!string.IsNullOrEmpty(Data.PlantName))
            {
                if (Plantable == null)
                {
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// An ingredient attached to a plant is deleted together with the plant; otherwise only the
        /// ingredient itself is deleted.
        /// </summary>
        public GameObject GetObjectToDeleteOnInvalidData()
        {
            Plant plant = Parent as Plant;
            if (plant != null)
            {
                return plant;
            }

            return this;
        }

        #region ICarryable Members
        public float CarryRouteToObjectRadius
        {
            get
            {
                return 0.7f;
            }
        }

        public virtual string CarryModelName
        {
            get
            {
                return "harvestable";
            }
        }
        #endregion

        #region IOmniPlantFeedable Members
        /// <summary>
        /// Seeds cannot be fed to an omni plant; any other ingredient can.
        /// </summary>
        public virtual bool IsFeedable()
        {
            return !PlantHelper.IsSeed(this);
        }

        /// <summary>
        /// The copy is switched to the plantHarvest geometry state before it is returned.
        /// </summary>
        public virtual IGameObject CloneForOmniPlant()
        {
            IGameObject obj2 = Copy();
            obj2.SetGeometryState("plantHarvest");
            return obj2;
        }
        #endregion

        #region ITreasureSpawnableObject Members

        /// <summary>
        /// The notification plays only when requested, but the collected flag is set either way.
        /// </summary>
        public void OnTreasureCollected(Sim s, bool playCollectionBehavior)
        {
            if (playCollectionBehavior)
            {
                this.PlayAcquisitionBehavior(s);
            }
            mHasBeenCollected = true;
        }

        public bool HasBeenCollected
        {
            get
            {
                return mHasBeenCollected;
            }
        }

        public bool IsOnSpawner
        {
            get
            {
                return mIsOnSpawner;
            }
            set
            {
                mIsOnSpawner = value;
            }
        }
        #endregion

        #region IPlaySpecialAcquisitionBehavior Members

        /// <summary>
        /// Builds a localized message that uses the actor's gender and names both the actor and
        /// this item. It is passed to ShowTNSAndPlayStingIfSelectable with the positive message
        /// style and the treasure sting.
        /// </summary>
        public void PlayAcquisitionBehavior(Sim actor)
        {
            string message = Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Gardening/SeedSpawnerRarity:IngredientCollectedTNS", new object[] { actor, this });
            actor.ShowTNSAndPlayStingIfSelectable(message, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, actor.ObjectId, "sting_treasure_med");
        }

        #endregion

        #region IFishBait Members
        /// <summary>
        /// The fish-bait type name is the data key, so Data must be set.
        /// </summary>
        public string IngredientTypeName
        {
            get
            {
                return Data.Key;
            }
        }
        /// <summary>
        /// Always false for this type.
        /// </summary>
        public bool IsMatchingCut(string cutName)
        {
            return (false);
        }
        #endregion

        #region IAlchemyIngredient Members

        public virtual AlchemyRecipe.AlchemyIngredientType AlchemyIngredientType
        {
            get { return AlchemyRecipe.AlchemyIngredientType.Ingredient; }
        }

        /// <summary>
        /// Compares using the string mIngredientKey
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // Sorts by key using string.CompareTo, which is culture-sensitive. A non-Ingredient
            // argument, or a null key on this object, returns -1. A null key on the other object
            // makes string.CompareTo return 1.
            Ingredient ing = obj as Ingredient;
            if (ing != null)
            {
                if (mIngredientKey != null)
                {
                    return mIngredientKey.CompareTo(ing.mIngredientKey);
                }
            }

            return -1;
        }

        #endregion

        /// <summary>
        /// Wraps this ingredient in a new CookedIngredient; derived types may return something
        /// else.
        /// </summary>
        public virtual CookedIngredient ConvertToCookedIngredient()
        {
            return new CookedIngredient(this);
        }

        /// <summary>
        /// An item is directly edible when its data is tagged with the item type Fruit or
        /// Vegetable. Returns false when there is no Data.
        /// </summary>
        public bool IsDirectlyEdible()
        {
            return Data != null && (ItemTypes.IsOfType(Data.Key, "Fruit") || ItemTypes.IsOfType(Data.Key, "Vegetable"));
        }

        /// <summary>
        /// EatIngredientInHand registers this as a one-shot script event handler. When the
        /// animation raises that event, the object is hidden with the ClonedObject flag.
        /// </summary>
        private void HideIngredient(StateMachineClient smc, IEvent evt)
        {
            SetHiddenFlags( HiddenFlags.ClonedObject );
        }

        // *** Helper functions ***
        public static bool IsFruitOrVegetable(IGameObject obj, object customData)
        {
            // Filter callback that ignores customData. It accepts fruit or vegetable ingredients
            // with no plantable component, or with a plantable component that is not a seed.
            Ingredient ingredient = obj as Ingredient;

            return ingredient != null &&
                (ingredient.IsDirectlyEdible() && (ingredient.Plantable == null || !ingredient.Plantable.IsSeed));
            // fruits and veggies as defined by data
        }

        /// <summary>
        /// Inedible, in-use and seed items are rejected for everyone. For autonomous choices,
        /// robots never eat, vampires eat only VampireFruit, imaginary friends eat anything that
        /// passed the first checks, and other Sims skip Special-rarity plants unless Starving.
        /// Player-directed eating stops after the first three checks.
        /// </summary>
        public static bool EatIngredientTest(Ingredient ingredient, Sim sim, bool autonomous)
        {
            if (!ingredient.IsEdible)
            {
                return false;
            }

            if (ingredient.InUse)
            {
                return false;
            }

            if (PlantHelper.IsSeed(ingredient))
            {
                return false;
            }

            if (autonomous)
            {
                if ( sim.SimDescription.IsRobot )
                {
                    return false;
                }
                else if (sim.SimDescription.IsVampire)
                {
                    return ingredient is VampireFruit;
                }
                else if (sim.SimDescription.IsImaginaryFriend)
                {
                    return true;
                }
                else
                {
                    PlantDefinition pd = PlantHelper.GetPlantDefinition(ingredient);

                    // special plants can only be eaten autonomously when starving
                    if (pd != null && pd.Rarity == PlantRarity.Special)
                    {
                        if (!sim.BuffManager.HasElement(BuffNames.Starving))
                        {
                            return false;
                        }
                    } 
                }
            }

            return true;
        }

        /// <summary>
        /// Acquires the DrinkIngredient state machine with the same actors and parameters as
        /// GetEatIngredientSMC. A seated actor sets diningChair or barStool depending on whether
        /// the seat is an IChairBarStool. sitTemplateSuffix holds the seat part's IK suffix, or is
        /// empty outside a SittingPosture.
        /// </summary>
        public static StateMachineClient GetDrinkIngredientSMC(IActor actor, IGameObject ingredient)
        {
            StateMachineClient stateMachine = StateMachineClient.Acquire(actor, "DrinkIngredient");

            bool sitting = false;
            IGameObject seat = null;
            bool barOrCounter = false;

            if (actor.Posture != null)
            {
                seat = actor.Posture.Container;
                sitting = actor.Posture.Satisfies(CommodityKind.Sitting, seat);
                barOrCounter = seat is IChairBarStool;
            }

            stateMachine.SetActor("x", actor);
            stateMachine.SetActor("ingredient", ingredient);
            stateMachine.SetActor("seat", sitting ? seat : null);

            stateMachine.SetParameter("standing", actor.Posture.Satisfies(CommodityKind.Standing, actor.Posture.Container));
            stateMachine.SetParameter("diningChair", sitting && !barOrCounter);
            stateMachine.SetParameter("barStool", sitting && barOrCounter);

            string breastFeedSuffix = "";
            SittingPosture sittingPosture = actor.Posture as SittingPosture;
            if (sittingPosture != null)
            {
              breastFeedSuffix = sittingPosture.Part.Target.IKSuffix;
            }
            stateMachine.SetParameter("sitTemplateSuffix", breastFeedSuffix);

            return stateMachine;
        }

        /// <summary>
        /// Same setup for the EatIngredient state machine. For example, a Sim sitting on a bar
        /// stool gets that stool as the seat actor, diningChair false and barStool true. A standing
        /// Sim gets a null seat and both seat flags false.
        /// </summary>
        public static StateMachineClient GetEatIngredientSMC(IActor actor, IGameObject ingredient)
        {
            StateMachineClient stateMachine = StateMachineClient.Acquire(actor, "EatIngredient");

            bool sitting = false;
            IGameObject seat = null;
            bool barOrCounter = false;

            if (actor.Posture != null)
            {
                seat = actor.Posture.Container;
                sitting = actor.Posture.Satisfies(CommodityKind.Sitting, seat);
                barOrCounter = seat is IChairBarStool;
            }

            stateMachine.SetActor("x", actor);
            stateMachine.SetActor("ingredient", ingredient);
            stateMachine.SetActor("seat", sitting ? seat : null);

            stateMachine.SetParameter("standing", actor.Posture.Satisfies(CommodityKind.Standing, actor.Posture.Container));
            stateMachine.SetParameter("diningChair", sitting && !barOrCounter);
            stateMachine.SetParameter("barStool", sitting && barOrCounter);

            string breastFeedSuffix = "";
            SittingPosture sittingPosture = actor.Posture as SittingPosture;
            if (sittingPosture != null)
            {
                breastFeedSuffix = sittingPosture.Part.Target.IKSuffix;
            }
            stateMachine.SetParameter("sitTemplateSuffix", breastFeedSuffix);

            return stateMachine;
        }

        /// <summary>
        /// Runs for every eaten ingredient; minty breath is removed even when there is no data.
        /// Key-specific effects follow: pregnancy gender odds for Watermelon and Apple, garlic
        /// effects for vampires, Lifefruit life extension, VampireFruit effects, the Ghost Chili
        /// event and coffee breath. After that, the record's post-ingestion buff is added and the
        /// mushroom light is stopped.
        /// </summary>
        private static void PostEatIngredient(Sim sim, Ingredient ingredient)
        {
            sim.BuffManager.RemoveElement(BuffNames.MintyBreath);

            if (ingredient == null || ingredient.Data == null)
            {
                return;
            }

            switch (ingredient.Data.Key)
            {
                case "Watermelon":
                    if (sim.SimDescription.IsPregnant)
                    {
                        sim.SimDescription.Pregnancy.IncreaseFemaleChance();
                    }
                    break;
                case "Apple":
                    if (sim.SimDescription.IsPregnant)
                    {
                        sim.SimDescription.Pregnancy.IncreaseMaleChance();
                    }
                    break;
                case "Garlic":
                    if (sim.SimDescription.IsVampire)
                    {
                        OccultVampire.GarlicEffects(sim, Origin.FromEatingGarlic);
                    }
                    break;

                // The event is sent before the life-extension effects are applied.
                case "Lifefruit":
                    EventTracker.SendEvent(EventTypeId.kAteLifefruit, sim);
                    LifeFruitEatEffects(sim);
                    break;

                case "VampireFruit":
                    VampireFruit.EatEffects(sim, ingredient.GetQuality());
                    break;

                case "Ghost Chili":
                    EventTracker.SendEvent(EventTypeId.kEatAGhostChili, sim);
                    break;

                // These five keys reach the same coffee-breath buff through case fall-through.
                case "KonaBean":
                case "BlackBean":
                case "ElderSwan":
                case "ExpensiveBerry":
                case "MauiBean":
                    sim.BuffManager.AddElement(BuffNames.CoffeeBreath, Origin.FromEatingCoffeeBean); 
                    break;
                default:
                    break;
            }

            // Added on top of any key-specific effect above, whenever the record defines a buff
            // other than Undefined.
            if (ingredient.Data.PostIngestionBuff != BuffNames.Undefined)
            {
                sim.BuffManager.AddElement(ingredient.Data.PostIngestionBuff, ingredient.Data.PostIngestionBuffOrigin);
            }

            ingredient.StopMushroomVFX();
        }

        /// <summary>
        /// Cancels the Sim's aging alarms, then extends either the elder lifespan or the current
        /// age stage. Afterwards a notification is shown if the Sim is selectable, and the HUD is
        /// told the age changed. OnEatenByPet uses this too.
        /// </summary>
        public static void LifeFruitEatEffects(Sim sim)
        {
            AgingManager.Singleton.CancelAgingAlarmsForSim(sim);

            if (sim.SimDescription.Elder)
            {
                sim.SimDescription.AgingState.ExtendElderLifeSpan(kLifeFruitEatenLifetimeExtensionDays);
            }
            else
            {
                sim.SimDescription.AgingState.ExtendAgingState(kLifeFruitEatenLifetimeExtensionDays);
            }

            string message = Localization.LocalizeString(sim.IsFemale, "Gameplay/Excel/Ingredients/Data:LifefruitTNS", new object[] { sim });
            sim.ShowTNSIfSelectable(message, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, sim.ObjectId);

            Sims3.Gameplay.UI.HudModel model = (Sims3.Gameplay.UI.HudModel)Responder.Instance.HudModel;
            if (model != null)
            {
                model.OnSimAgeChanged(sim.ObjectId);
            }
        }

        /// <summary>
        /// Full eat sequence for an ingredient held in hand. It builds the state machine, shows the
        /// hunger arrow, starts commodity updates, records fullness, hooks the hide handler, enters
        /// Enter and requests Eat and Exit. Eating effects follow, then commodity updates end, and
        /// the Flame Fruit and Herb extras are applied last.
        /// </summary>
        public static void EatIngredientInHand(InteractionInstance ii)
        {
            Sim sim = ii.InstanceActor;
            Ingredient ingredient = ii.Target as Ingredient;

            ii.mCurrentStateMachine = GetEatIngredientSMC(sim, ingredient);
            ii.AddMotiveArrow(CommodityKind.Hunger, true);
            ii.BeginCommodityUpdates();

            bool isSufficientlyFullForStuffed;
            // Fullness is measured before the meal, so the Stuffed buff depends on how full the
            // Sim was beforehand rather than afterwards.
            ingredient.PreEatIngredient(sim, out isSufficientlyFullForStuffed);

            // The handler is hooked before the Enter state is entered; it hides the ingredient
            // when the animation raises the event.
            ii.mCurrentStateMachine.AddOneShotScriptEventHandler( 100, ingredient.HideIngredient );
            ii.mCurrentStateMachine.EnterState("x", "Enter");

            ii.mCurrentStateMachine.RequestState("x", "Eat");
            ii.mCurrentStateMachine.RequestState("x", "Exit");

            ingredient.PostEatIngredient(sim, isSufficientlyFullForStuffed);
            ii.EndCommodityUpdates(true);

            // Pyromaniacs gain Energy and Fun from Flame Fruit, matched by exact key.
            if (sim.HasTrait(TraitNames.Pyromaniac) && ingredient.Key == "Flame Fruit")
            {
                sim.Motives.ChangeValue(CommodityKind.Energy, TraitTuning.PyromaniacTraitEnergyGainFromFlameFruit);
                sim.Motives.ChangeValue(CommodityKind.Fun, TraitTuning.PyromaniacTraitFunGainFromFlameFruit);
            }

            if( ingredient is Herb )
            {
                ( ingredient as Herb ).ApplyHerbEffects( sim, Herb.IngestionType.EatRaw );
            }
        }

        /// <summary>
        /// Call this before the eat animation; its out value is the argument PostEatIngredient
        /// expects.
        /// </summary>
        public void PreEatIngredient(Sim sim, out bool isSufficientlyFullForStuffed)
        {
            isSufficientlyFullForStuffed = sim.Motives.IsFullEnoughForStuffedBuff();
        }

        /// <summary>
        /// Ghost Chili of Horrifying, Putrid, Foul, Bad or Neutral quality gives TooSpicy, and any
        /// other quality gives Spicy. The static PostEatIngredient runs last for the shared
        /// effects.
        /// </summary>
        public void PostEatIngredient(Sim sim, bool isSufficientlyFullForStuffed)
        {
            if (isSufficientlyFullForStuffed)
            {
                sim.BuffManager.AddElement(BuffNames.Stuffed, Origin.FromOvereating);
            }

            if (IngredientTypeName == "Ghost Chili")
            {
                if (GetQuality() == Quality.Horrifying || GetQuality() == Quality.Putrid || GetQuality() == Quality.Foul || GetQuality() == Quality.Neutral || GetQuality() == Quality.Bad)
                {
                    sim.BuffManager.AddElement(BuffNames.TooSpicy, Origin.FromEatingGhostChili);
                }
                else
                {
                    sim.BuffManager.AddElement(BuffNames.Spicy, Origin.FromEatingGhostChili);
                }
            }

            PostEatIngredient(sim, this);
        }

        /// <summary>
        /// Returns whether the whole stack was added; the created objects are not returned to the
        /// caller.
        /// </summary>
        public static bool AddIngredientsToSimInventory(Sim sim, int number, string key, Quality quality, bool bIsSeed, PlayerDisclosure disclosure)
        {
            List<IGameObject> ingredients = null;
            return AddIngredientsToSimInventory(sim, number, key, quality, bIsSeed, disclosure, ref ingredients);
        }
        public static bool AddIngredientsToSimInventory(Sim sim, int number, string key, Quality quality, bool bIsSeed, PlayerDisclosure disclosure, ref List<IGameObject> ingredients)
        {
            return AddIngredientsToInventory(sim.Inventory, number, key, quality, bIsSeed, disclosure, ref ingredients);
        }

        /// <summary>
        /// Builds the stack and hands it to the target's TreasureComponent. If placement fails,
        /// every created object is destroyed and any mushroom light is stopped. An empty stack
        /// returns false.
        /// </summary>
        public static bool AddIngredientsToTreasureSpawner(Sim sim, int number, string key, Quality quality, bool bIsSeed, PlayerDisclosure disclosure, GameObject obj)
        {
            bool added = false;

            List<IGameObject> ingredientStack = GetIngredientStack(number, key, quality, bIsSeed, disclosure);

            if (ingredientStack.Count > 0)
            {
                added = obj.TreasureComponent.PlaceAdventureTreasure(ingredientStack);

                if (!added)
                {
                    foreach (IGameObject ingredientObj in ingredientStack)
                    {
                        ingredientObj.Destroy();

                        Ingredient ig = ingredientObj as Ingredient;
                        if (ig != null)
                        {
                            ig.StopMushroomVFX();
                        }
                    }
                }
            }

            return added;
        }

        public static bool AddIngredientsToInventory(Inventory inventory, int number, string key, Quality quality, bool bIsSeed, PlayerDisclosure disclosure)
        {
            List<IGameObject> ingredients = null;
            return AddIngredientsToInventory(inventory, number, key, quality, bIsSeed, disclosure, ref ingredients);
        }
        /// <summary>
        /// All or nothing: the stack is offered to the inventory in a single TryToAddStack call,
        /// and on failure every ingredient is destroyed. The ref list is replaced with the new
        /// stack in both cases, so after a failure the caller holds the destroyed objects.
        /// </summary>
        public static bool AddIngredientsToInventory(Inventory inventory, int number, string key, Quality quality, bool bIsSeed, PlayerDisclosure disclosure, ref List<IGameObject> ingredientStack)
        {
            bool added = false;

            ingredientStack = GetIngredientStack(number, key, quality, bIsSeed, disclosure);

            // try to add all ingredients to inventory in a stack
            if (ingredientStack.Count > 0)
            {
                added = inventory.TryToAddStack(ingredientStack);
                if (!added)
                {
                    foreach (Ingredient ingredient in ingredientStack)
                    {
                        ingredient.Destroy();
                        ingredient.StopMushroomVFX();
                    }
                }
            }

            return added;
        }

        /// <summary>
        /// The key is looked up on each pass. A key with no concrete record is treated as an
        /// abstract type and resolved to its cheapest ingredient. Unknown keys and failed creations
        /// are skipped, so the stack can be shorter than number, and is empty when number is 0 or
        /// less.
        /// </summary>
        private static List<IGameObject> GetIngredientStack(int number, string key, Quality quality, bool bIsSeed, PlayerDisclosure disclosure)
        {
            List<IGameObject> ingredientStack = new List<IGameObject>();

            // create n ingredients
            for (int i = 0; i < number; i++)
            {
                IngredientData data = null;
                if (!IngredientData.NameToDataMap.TryGetValue(key, out data))
                {
                    data = IngredientData.GetCheapestIngredientOfAbstractType(key, true);
                }

                if (data != null)
                {
                    Ingredient ingredient = Create(data, quality, bIsSeed, false, disclosure);
                    if (ingredient != null)
                    {
                        ingredientStack.Add(ingredient);
                    }
                }
            }
            return ingredientStack;
        }

        protected virtual string GetMedatorName()
        {
            return kMedatorName;
        }

        protected virtual uint GetFootprintHash()
        {
            return kFootprintHash;
        }

        /// <summary>
        /// Toggles the footprint chosen by GetFootprintHash, which derived types can override;
        /// DisableFootprint below uses the same hash.
        /// </summary>
        public bool EnableFootprint()
        {
            return (EnableFootprint(GetFootprintHash()));
        }

        public bool DisableFootprint()
        {
            return (DisableFootprint(GetFootprintHash()));
        }

        /// <summary>
        /// Only non-seed plantables switch to the plantSurface geometry; seeds and non-plantables
        /// keep their current state.
        /// </summary>
        public void SetGeoStateInHandOnSurface()
        {
            PlantableComponent plantable = Plantable;

            if (plantable != null && !plantable.IsSeed)
            {
                SetGeometryState("plantSurface");
            }
        }

        /// <summary>
        /// Exact comparison of the key.
        /// </summary>
        public bool IsCarrot()
        {
            return (mIngredientKey == "Carrot");
        }

        public override string CatalogName
        {
            get
            {
                return GetLocalizedName();
            }
        }
        /// <summary>
        /// Starts from the data price and scales it by HarvestPlant.CostMultiplierForPlantables at
        /// the index of the quality minus one. Plantables use the quality from their component,
        /// Honey and BeesWax use mQuality, and other items keep the raw price. For example, price
        /// 10 with a multiplier of 1.5 at that index gives 15. The result is truncated to int, and
        /// an item without data costs 0.
        /// </summary>
        public override int Cost
        {
            get 
            {
                if (Data == null)
                {
                    return 0;
                }
                float cost = Data.Price;
                PlantableComponent plantable = Plantable;
                if (plantable != null)
                {
                    float qualityValue = plantable.QualityLevel;
                    Quality q = Plant.GetQuality(qualityValue);
                    float mult = HarvestPlant.CostMultiplierForPlantables[(int)q-1];
                    cost *= mult;
                }
                else if (Key == "Honey" || Key == "BeesWax")
                {
                    float mult = HarvestPlant.CostMultiplierForPlantables[(int)mQuality-1];
                    cost *= mult;
                }

                return (int)cost;
            }
        }

        /// <summary>
        /// Empty override, so the daily appreciation or depreciation update does nothing for
        /// ingredients.
        /// </summary>
        public override void AppreciateDepreciateDailyUpdate()
        {
        }

        /// <summary>
        /// Seeds use PlantHelper's seed name and everything else uses the data name. Without Data
        /// the name is empty, and CatalogName returns the same.
        /// </summary>
        public override string GetLocalizedName()
        {
            if (Data == null)
            {
                return string.Empty;
            }

            if (PlantHelper.IsSeed(this))
            {
                return PlantHelper.GetSeedName(this);
            }

            return Data.Name;
        }

        // a null mousedOverWindow is sometimes valid in this function, but not all the time
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            // Non-plantables show their quality with Common rarity. Plantables always show their
            // rarity, and show quality and fertilizer effectiveness only when the player's
            // knowledge is not Concealed.
            string ingredientName = GetLocalizedName();
            Tooltip toolTip = null;
            PlantableComponent plantable = Plantable;
            if (plantable == null)
            {
                toolTip = new PlantableObjectInfoTooltip(GetThumbnailKey(), ingredientName, GetQuality(), PlantRarity.Common, null);
            }
            else
            {
                Quality objectQuality = Plant.GetQuality(plantable.QualityLevel);
                PlantRarity rarity = plantable.PlantDef.Rarity;
                if(PlantHelper.GetPlayerKnowledgeOfPlantableObject(this) == PlayerDisclosure.Concealed)
                {
                    toolTip = new PlantableObjectInfoTooltip(GetThumbnailKey(), ingredientName, rarity);
                }
                else
                {
                    toolTip = new PlantableObjectInfoTooltip(GetThumbnailKey(), ingredientName, objectQuality, rarity, FertilizerComponent.GetLocalizedFertilizerEffectiveness(FertilizerComponent.GetFertilizerEffectiveness(this)));
                }
            }

            return toolTip;
        }

        public override IGameObject Copy(bool movingOut)
        {
            //Fridge Fix TM - choosing quality based on fruit in hand.
            Quality quality = Quality.Neutral;
            // The copy takes its quality from the plantable component, or Neutral when there is
            // none. It is never created as a seed, and Data is assigned again on the copy after
            // creation.
            PlantableComponent plantableComponent = Plantable;
            if(plantableComponent != null)
            {
                quality = Plant.GetQuality(plantableComponent.QualityLevel);
            }

            Ingredient ingredient = Ingredient.Create(Data, quality, false, PlayerDisclosure.Exposed);
            if(ingredient != null)
            {
                ingredient.Data = Data;
            }

            return ingredient;
        }

        public ThumbnailKey GetThumbnailKey(ThumbnailSize thumbnailSize)
        {
            // A concealed seed shows the generic seed model thumbnail at Medium size, whatever
            // size was requested. Otherwise the data's thumbnail is used, or the invalid key when
            // there is no Data.
            if ( PlantHelper.IsSeed( this ) && PlantHelper.GetPlayerKnowledgeOfPlantableObject( this ) == PlayerDisclosure.Concealed )
            {
                return new ThumbnailKey( UIUtils.GetModelResourceKey( "seed" ), ThumbnailSize.Medium );
            }

            if ( Data == null )
            {
                return ThumbnailKey.kInvalidThumbnailKey;
            }
            return Data.GetThumbnailKey( thumbnailSize );
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            return GetThumbnailKey(ThumbnailSize.Medium);
        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            base.OnHandToolPickup(pickupType);

            // After the base pickup, an item not attached to a plant switches to its surface
            // geometry through SetGeoStateInHandOnSurface.
            if (Parent == null || !(Parent is Plant))
            {
                SetGeoStateInHandOnSurface();
            }
        }

        public override bool HandToolAllowUserPickup()
        {
            //ingredients placed on treasure spawners or seed spawners cannot be picked up or carried off
            if (mIsOnSpawner)
            {
                return false;
            }

            return base.HandToolAllowUserPickup();
        }

        public override void SoldFor(int value)
        {
            // A GotPaidEvent of kind kSoldIngredient is raised for the active Sim only when the
            // item is fresh and an active Sim exists.
            if (IsFresh && Sim.ActiveActor != null)
            {
                EventTracker.SendEvent(new GotPaidEvent(Sim.ActiveActor, value, GotPaidEvent.PayType.kSoldIngredient));
            }
        }

        public override bool StacksWith(IGameObject other)
        {
            // PlantHelper decides first. Only an undecided result falls back to comparing keys, so
            // non-Ingredients never stack and Ingredients with equal keys do.
            switch (PlantHelper.ShouldStack(this, other))
            {
                case PlantHelper.ShouldStackResult.ReturnFalse:
                    return false;

                case PlantHelper.ShouldStackResult.ReturnTrue:
                    return true;

                default:
                    Ingredient otherIngredient = other as Ingredient;
                    return otherIngredient != null && IngredientKey == otherIngredient.IngredientKey;
            }
        }

        /// <summary>
        /// Horses get the carrot or apple buff, or the gourmet rule at Nice quality for
        /// horseGranola. Lifefruit sends its event and applies life extension to any pet. Other
        /// keys do nothing here.
        /// </summary>
        public void OnEatenByPet(Sim pet)
        {
            if (pet.IsHorse)
            {
                switch (mIngredientKey)
                {
                    case "Carrot":
                        pet.BuffManager.AddElement(BuffNames.MMMCarrots, Origin.FromEatingACarrot);
                        break;
                    case "Apple":
                        pet.BuffManager.AddElement(BuffNames.MMMApples, Origin.FromEatingAnApple);
                        break;
                    case "horseGranola":
                        AteGourmetFood( pet, Quality.Nice, BuffNames.GourmetHorse );
                        break;
                }
            }

            if (mIngredientKey == "Lifefruit")
            {
                EventTracker.SendEvent(EventTypeId.kAteLifefruit, pet);
                LifeFruitEatEffects(pet as Sim);
            }
        }

        /// <summary>
        /// The bonus roll happens only while the eater lacks the buff, so repeat meals during the
        /// buff add no days. For a quality value q, 2 * q days are requested and then reduced by
        /// GetAgingBoostFromGourmetFood.
        /// </summary>
        public static void AteGourmetFood( Sim eater, Quality foodQuality, BuffNames buffName )
        {
            // At most 1 buff per pet is allowed.
            if ( !eater.BuffManager.HasElement( buffName ) && RandomUtil.RandomChance01( kAddedLifeFromGourmetFoodChance ) )
            {
                // Convert the quality to a value from 0.0-1.0.
                float qualityValue = QualityHelper.GetQualityValue( foodQuality );
                // A quality value of zero or less requests no days.
                if ( qualityValue > 0.0f )
                {
                    // Make sure the sim doesn't exceed their maximum lifespan from our aging boost.
                    float days = eater.SimDescription.GetAgingBoostFromGourmetFood( kAddedLifeDaysFromGourmetFood * qualityValue );
                    
                    // The lifespan limit can reduce the boost to zero, in which case the aging
                    // state is left unchanged.
                    if ( days > 0.0f ) 
                    {
                        eater.SimDescription.AgingState.ExtendAgingState( days );
                    }
                }
            }

            // Always give the buff.
            eater.BuffManager.AddElement( buffName, Origin.FromEatingGourmetFood );
        }

    }
}
