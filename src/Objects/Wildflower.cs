/*
 * Defines a collectable flower object that grows on lots, expires on alarms, and can be picked
 * into a Sim's inventory. Per-type data such as price, spawn weight, product version and material
 * states is loaded from the Wildflower spreadsheet into the static sWildflowerData. Most instance
 * and static methods index that table by TypeOfWildFlower, so ParseData must run before any flower
 * is created or drawn. SetState moves a flower between InWorld, InInventory and InVase, swapping
 * model and material and setting mCollected, which then gates picking, expiry, tooltips and the
 * world cap. A season listener registered in PostWorldInit shortens lifespans in winter, and in
 * spring it queues lots that an hourly global alarm drains one at a time.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Gameplay.Objects {
    public class Wildflower : GameObject, GameObject.IDoNotDuplicateOnClone, ICannotBeEyedropperPicked,
        IViewable {

        /// <summary>
        /// Object name passed to GlobalFunctions.CreateObjectOutOfWorld in CreateWildflowerOfType
        /// to build every flower instance.
        /// </summary>
        private const string kMedatorName = "wildflower";
        /// <summary>
        /// Model names for the three states; SetState applies them and GetModelNameFromState maps a
        /// state back to one for thumbnails.
        /// </summary>
        private const string kInWorldModelName = "wildflowersPlant";
        private const string kInInventoryModelName = "wildflowersSingle";
        private const string kInVaseModelName = "wildflowersVase";
        /// <summary>
        /// Spreadsheet and tab read by LoadSpreadsheet; the column-name constants below name the
        /// fields parsed from each row.
        /// </summary>
        private const string kSpreadsheet = "Wildflower";
        private const string kTab = "Wildflower";
        private const string kName = "Name";
        private const string kDescription = "Description";
        private const string kEnumName = "EnumName";
        private const string kPrice = "Price";
        private const string kRarity = "Rarity";
        private const string kSpawnWeight = "SpawnWeight";
        private const string kLookAtInterest = "LookAtInterest";
        private const string kProductVersion = "ProductVersion";
        private const string kInWorldMaterialState = "InWorldMaterialState";
        private const string kInInventoryMaterialState = "InInventoryMaterialState";
        private const string kInVaseMaterialState = "InVaseMaterialState";
        /// <summary>
        /// Prepended to the spreadsheet's Name column by GetFlowerNameFromType to form the
        /// localization key of the display name.
        /// </summary>
        private const string kSpreadsheetLocalizationPrefix = "Gameplay/Excel/Wildflower/Wildflower:";
        /// <summary>
        /// Prefix used only by the two private LocalizeString helpers.
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay/Objects/Spawners/Wildflower:";

        // Constants
        [Tunable, TunableComment("Range 0.0 - 1.0.  The chance an insect spawner will attempt to spawn a minor pet instead of the normally spawned objects.")]
        public static float kChanceInsectSpawnerSpawnsWildflower = 0.5f;
        [Tunable, TunableComment("Range 0.0 - 1.0.  The chance a rock/gem/metal spawner will attempt to spawn a minor pet instead of the normally spawned objects.")]
        public static float kChanceRGMSpawnerSpawnsWildflower = 0.5f;
        [Tunable, TunableComment("Range 0.0 - 1.0.  The chance a seed spawner will attempt to spawn a minor pet instead of the normally spawned objects.")]
        public static float kChanceSeedSpawnerSpawnsWildflower = 0.5f;
        /// <summary>
        /// Compared against SeasonsManager.Temperature in CanSpawnWildflowers, and only when EP8 is
        /// installed and seasons are enabled.
        /// </summary>
        [Tunable, TunableComment("Range 0.0+.  The minimum temperature at which a Wildflower is allowed to spawn. Anything below this temperature will cause a wildflower to not spawn.")]
        public static float kMinimumTemperatureForWildflowerSpawn = 15f;
        /// <summary>
        /// Counts only uncollected flowers; collected ones in inventories or vases never count
        /// toward this cap.
        /// </summary>
        [Tunable, TunableComment("The maximum number of wildflowers allowed in the world at any given time")]
        public static int kMaxWildflowersInWorld = 20;
        // Variables
        public static PairedListDictionary<WildflowerType, WildflowerData> sWildflowerData = null;
        /// <summary>
        /// Created on the first PostWorldInit and re-registered on later calls, so one listener
        /// object is reused.
        /// </summary>
        private static EventListener sSeasonChangedListener = null;

        /// <summary>
        /// After this many days OnBaseLifespanEnded runs and starts the second, jittered alarm; an
        /// uncollected flower therefore lasts kBaseLifespan plus its jitter, e.g. 10 + 3.4 = 13.4
        /// days.
        /// </summary>
        [TunableComment("The base lifespan of a wildflower, in sim days. 0.0+"), Tunable]
        private static float kBaseLifespan = 10f;
        /// <summary>
        /// Element 0 is the minimum and element 1 the maximum of the random extra days rolled once
        /// per flower in OnCreation.
        /// </summary>
        [Tunable, TunableComment("The min/max jitter applied to the base lifespan. 0.0+")]
        private static float[] kLifespanJitter = new float[] { 2f, 5f };

        /// <summary>
        /// Indexed by processor level in OnSeasonChanged; any level other than Low, Medium or High
        /// uses element 3.
        /// </summary>
        [Tunable, TunableComment("The max number of lots, per CPU level, to get some wildflowers in the spring time. " +
            "{Low, Medium, High, Uber}")]
        private static int[] kMaxLotsToGetFlowers = new int[] { 5, 10, 20, 30 };

        //Persistable variables
        [PersistableStatic(false)]
        private static AlarmHandle sGrowWildflowerInSpringAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Queue of lot ids consumed from the front by OnGrowWildflowersOnLot, one per hourly alarm
        /// tick; null whenever no spring spawn is running.
        /// </summary>
        [PersistableStatic(false)]
        private static List<ulong> sLotsToGetWildflowers = null;

        /// <summary>
        /// Localizes a key built from sLocalizationKey plus the given name.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters) {
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Same as the other overload, but selects the gendered form of the string.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters) {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Empty when the spreadsheet data is missing or has no row for this type, as
        /// GetFlowerNameFromType returns string.Empty then.
        /// </summary>
        public string LocalizedName {
            get {
                return GetFlowerNameFromType(TypeOfWildFlower);
            }
        }

        #region Keys

        // ObjectState keys
        private const uint kStateKey = 0x0E60ACFE;

        // Type key
        private const uint kTypeKey = 0x0E60AD02;

        // Wildflower tutorial keys
        private const uint kCollectedKey = 0x0E60AD05;

        #endregion

        #region State Enums

        /// <summary>
        /// Stored in mWildflowerState and persisted by ExportContent; SetState chooses model,
        /// material and mCollected from it.
        /// </summary>
        public enum WildflowerState {
            Invalid = -1, // The state is invalid
            InWorld = 0, // The flower is just growing in the world
            InInventory = 1, // The flower has been collected by a Sim
            InVase = 2, // The flower has been placed in a vase by the Sim
        }

        #endregion

        #region Type Enums

        public enum WildflowerType {
            Invalid = -1, // The flower's type is invalid
            Daisy = 0, // Daisy
            BlackEyedSusan = 1, // Black-Eyed Susan
            IndianBlanket = 2, // Indian Blanket
            Sulfur = 3, // Sulfur
            BlueFlax = 4, // Blue Flax
            Azalea = 5, // Azalea
            Cosmos = 6, // Cosmos
            SweetWilliam = 7, // Sweet Williams
        }

        #endregion

        #region Variables

        /// <summary>
        /// Invalid until SetState or ImportContent assigns a real state.
        /// </summary>
        private WildflowerState mWildflowerState = WildflowerState.Invalid;
        /// <summary>
        /// Set from WildflowerInitParameters in OnCreation or from saved content in ImportContent;
        /// it keys every lookup into sWildflowerData.
        /// </summary>
        public WildflowerType TypeOfWildFlower = WildflowerType.Invalid;
        /// <summary>
        /// Holds whichever lifespan alarm is pending, the base one first and then the jittered one.
        /// </summary>
        private AlarmHandle mLifespanAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// True for InInventory and InVase, false for InWorld; uncollected flowers can be picked,
        /// expire, block hand-tool pickup and count toward kMaxWildflowersInWorld.
        /// </summary>
        private bool mCollected;
        /// <summary>
        /// Rolled once at creation so the second lifespan stage has a fixed length per flower.
        /// </summary>
        private float mLifespanJitter;

        #endregion

        #region Initialization and Object Creation

        // Default constructor
        public Wildflower() { }

        // Should be called when an object is first placed in the world.
        public override void OnCreation() {
            // Base setup runs first so the object has an id before its init parameters are looked
            // up.
            base.OnCreation();

            // Pass on the initialization parameters we were given
            WildflowerInitParameters initParams = Simulator.GetObjectInitParameters(ObjectId) as WildflowerInitParameters;
            // Without parameters, as when not created through CreateWildflowerOfType, the type
            // stays Invalid here.
            if (initParams != null) {
                TypeOfWildFlower = initParams.Type;
            }

            // Example: with the default range {2, 5} this yields a value such as 3.7 days, used
            // later by OnBaseLifespanEnded.
            mLifespanJitter = RandomUtil.GetFloat(kLifespanJitter[0], kLifespanJitter[1]);
            // Persisted so the countdown survives saves; it starts even for flowers created
            // straight into an inventory, but the handlers return early once mCollected is set.
            mLifespanAlarm = AddAlarm(kBaseLifespan, TimeUnit.Days, OnBaseLifespanEnded, "Base lifespan wildflower", AlarmType.AlwaysPersisted);
        }

        // Should be called after an object is added to the world, as well as when new objects are created from existing objects
        public override void OnStartup() {
            // Makes the flower storable in a Sim inventory and registers the view and pick
            // interactions before base startup.
            AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
            AddInteraction(ViewObjects.Singleton);
            AddInteraction(PickFlower.Singleton);
            base.OnStartup();
        }

        #endregion

        /// <summary>
        /// Carries the chosen type from CreateWildflowerOfType into OnCreation through
        /// Simulator.GetObjectInitParameters.
        /// </summary>
        public class WildflowerInitParameters : Simulator.ObjectInitParameters {
            public WildflowerType Type;

            /// <summary>
            /// Parameterless constructor kept private so callers must supply a type.
            /// </summary>
            private WildflowerInitParameters() { }
            public WildflowerInitParameters(WildflowerType type) {
                Type = type;
            }
        }
        #region Spreadsheet Data

        /// <summary>
        /// One spreadsheet row per flower type; implements IWeightable so SpawnWeight serves as its
        /// weight in weighted picks.
        /// </summary>
        public class WildflowerData : IWeightable {
            public string Name;
            public string Description;
            public int Price;
            public PlantRarity Rarity;
            public float SpawnWeight;
            public int LookAtScore;
            public ProductVersion ProductVersion;
            public string InWorldMaterialState;
            public string InInventoryMaterialState;
            public string InVaseMaterialState;

            /// <summary>
            /// Exposes SpawnWeight for IWeightable consumers; GetRandomWildflowerType reads
            /// SpawnWeight directly instead.
            /// </summary>
            public float Weight { get { return SpawnWeight; } }
        }

        #endregion

        /// <summary>
        /// Fills sWildflowerData; needs to run before any code that indexes it, such as creation,
        /// SetState, Cost or thumbnails.
        /// </summary>
        public static void ParseData() {
            LoadSpreadsheet();
            ValidateSpreadsheet();
        }

        // Called from PostWorldInit, which is called after the world has been initialized
        public static void PostWorldInit() {
            // Skipped while travelling, so no season listener is added in that game state.
            if (GameStates.IsTravelling) {
                return;
            }

            // The first call creates the listener; later calls re-add the same listener object to
            // the tracker.
            if (sSeasonChangedListener == null) {
                sSeasonChangedListener = EventTracker.AddListener(EventTypeId.kSeasonTransition, OnSeasonChanged);
            } else {
                EventTracker.AddListener(sSeasonChangedListener);
            }
        }

        /// <summary>
        /// Price comes from the spreadsheet row for this flower's type; a null row gives 0.
        /// </summary>
        public override int Cost {
            get {
                WildflowerData data = sWildflowerData[TypeOfWildFlower];
                if (data == null) {
                    return 0;
                }

                return data.Price;
            }
        }

        /// <summary>
        /// Collected flowers get the richer WildFlowerTooltip with a thumbnail; flowers still
        /// growing only show their name.
        /// </summary>
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition) {
            if (mCollected) {
                return new WildFlowerTooltip(GetThumbnailKey(), this);
            }
            return new SimpleTextTooltip(LocalizedName);
        }

        /// <summary>
        /// Only flowers of the same type stack, so an inventory keeps one stack per type.
        /// </summary>
        public override bool StacksWith(IGameObject other) {
            Wildflower flower = other as Wildflower;
            if (flower == null) {
                return false;
            }

            return TypeOfWildFlower == flower.TypeOfWildFlower;
        }

        /// <summary>
        /// Uses the spreadsheet LookAtScore when the type has a row, otherwise the base object's
        /// value.
        /// </summary>
        public override int GetLookAtInterestingness(Sim watcher) {
            if (sWildflowerData != null && sWildflowerData.ContainsKey(TypeOfWildFlower)) {
                return Wildflower.sWildflowerData[TypeOfWildFlower].LookAtScore;
            }
            return base.GetLookAtInterestingness(watcher);
        }

        /// <summary>
        /// Growing flowers cannot be lifted with the hand tool; collected ones defer to the base
        /// rule.
        /// </summary>
        public override bool HandToolAllowUserPickup() {
            if (!mCollected) {
                return false;
            }
            return base.HandToolAllowUserPickup();
        }

        /// <summary>
        /// Needs a row for TypeOfWildFlower, since data is dereferenced without a null check.
        /// </summary>
        public override ThumbnailKey GetThumbnailKey() {
            WildflowerData data = sWildflowerData[TypeOfWildFlower];
            // Model resource comes from the current state's model name and the type's product
            // version.
            ResourceKey resourceKey = UIUtils.GetModelResourceKey(GetModelNameFromState(mWildflowerState), data.ProductVersion);
            // The thumbnail group id is the 32-bit hash of the material state name for this type
            // and state, matching what SetState applies via SetMaterial.
            uint groupId = ResourceUtils.HashString32(GetMaterialStateFromTypeAndState(TypeOfWildFlower, mWildflowerState));
            return new ThumbnailKey(resourceKey, ThumbnailSize.Small, 0u, groupId);
        }

        /// <summary>
        /// Reads back the three values written by ExportContent, then rebuilds model and material
        /// through SetState.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader) {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);

            short readVal;
            // Default when the key is absent is InInventory.
            reader.ReadInt16(kStateKey, out readVal, (short)WildflowerState.InInventory);
            mWildflowerState = (WildflowerState)readVal;

            // Default type when the key is absent is Azalea.
            reader.ReadInt16(kTypeKey, out readVal, (short)WildflowerType.Azalea);
            TypeOfWildFlower = (WildflowerType)readVal;

            // Default when absent is true; SetState below overwrites mCollected from the state
            // anyway for the three valid states.
            reader.ReadBool(kCollectedKey, out mCollected, true);

            // Applies model and material for the loaded state; needs sWildflowerData to hold the
            // loaded type.
            SetState(mWildflowerState);
            return result;
        }

        /// <summary>
        /// Writes state, type and collected flag under the same keys ImportContent reads.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer) {
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            writer.WriteInt16(kStateKey, (short)mWildflowerState);
            writer.WriteInt16(kTypeKey, (short)TypeOfWildFlower);
            writer.WriteBool(kCollectedKey, mCollected);
            return result;
        }

        //get our flower growing back in spring time

        #region Seasons Listener Methods

        // Anytime the season changes, this is called.
        // Every winter the remaining wildflowers start their final lifespan.
        // Every spring a set of lots is chosen to grow new wildflowers.
        private static ListenerAction OnSeasonChanged(Event e) {
            // Events that are not SeasonTransitionEvent are ignored, but the listener still stays
            // registered.
            SeasonTransitionEvent eventArgs = e as SeasonTransitionEvent;
            if (eventArgs != null) {
                switch (eventArgs.CurrentSeason) {
                    // Any pending spring spawning is cancelled before winter starts.
                    case Sims3.SimIFace.Enums.Season.Winter:
                        ClearSpringSpawnAlarm();

                        // Forcing the base-lifespan end moves every uncollected flower straight to
                        // its jitter countdown, so it fades within its 2 to 5 days; collected
                        // flowers only lose their alarm.
                        foreach (Wildflower flower in Queries.GetObjects<Wildflower>()) {
                            flower.OnBaseLifespanEnded();
                        } 

                        break;
                    // A fresh queue is built each spring, replacing any unfinished one via
                    // ClearSpringSpawnAlarm.
                    case Sims3.SimIFace.Enums.Season.Spring:
                        //start spawning flowers on valid lots, distribute over a time period (1 every game hour per lot)
                        ClearSpringSpawnAlarm();
                        sLotsToGetWildflowers = new List<ulong>();

                        // Only community lots are collected here; residential lots other than the
                        // active home are not queued.
                        List<Lot> lots = LotManager.GetAllCommunityLots();
                        if (lots != null) {
                            foreach (Lot lot in lots) {
                                sLotsToGetWildflowers.Add(lot.LotId);
                            }

                            //randomize the lots and remove items based on the cpu level
                            RandomUtil.RandomizeListOfObjects(sLotsToGetWildflowers);

                            // Holds a lot count, not an index; it starts at element 3 so unlisted
                            // processor levels use the largest cap.
                            int maxLotsToGetFlowersIndex = kMaxLotsToGetFlowers[3];
                            switch (DeviceConfig.GetProcessorLevel()) {
                                case DeviceConfig.ProcessorLevel.Low:
                                    maxLotsToGetFlowersIndex = kMaxLotsToGetFlowers[0];
                                    break;
                                case DeviceConfig.ProcessorLevel.Medium:
                                    maxLotsToGetFlowersIndex = kMaxLotsToGetFlowers[1];
                                    break;
                                case DeviceConfig.ProcessorLevel.High:
                                    maxLotsToGetFlowersIndex = kMaxLotsToGetFlowers[2];
                                    break;
                            }

                            // Example: 25 community lots on a Medium CPU with cap 10 gives 15, so
                            // the first 15 shuffled ids are dropped and 10 remain.
                            int outOfBoundsCount = sLotsToGetWildflowers.Count - maxLotsToGetFlowersIndex;
                            if (outOfBoundsCount > 0) {
                                // Removing from the front of the already shuffled list keeps a
                                // random subset of size equal to the cap.
                                sLotsToGetWildflowers.RemoveRange(0, outOfBoundsCount);
                            }
                        }

                        //add the household lot if they have one
                        Household activeHousehold = Household.ActiveHousehold;
                        // The home lot is inserted after trimming, so it is added on top of the
                        // cap; in the example the queue holds 11 lots.
                        if (activeHousehold != null) {
                            // Placed at index 0 so the first hourly tick serves the home lot.
                            sLotsToGetWildflowers.Insert(0, activeHousehold.LotHome.LotId); //always put active household first
                        }

                        //add repeating alarm to spawn flowers, 1 flower per lot, per game hour
                        sGrowWildflowerInSpringAlarm = AlarmManager.Global.AddAlarmRepeating(1f, TimeUnit.Hours, OnGrowWildflowersOnLot, 1f,
                            TimeUnit.Hours, "grow wildflowers on lot", AlarmType.AlwaysPersisted, null);
                        
                        break;
                }
            }
            // Keep leaves the listener registered for future season changes.
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Runs once per game hour while the spring alarm exists and serves one queued lot per
        /// tick.
        /// </summary>
        private static void OnGrowWildflowersOnLot() {
            // When spawning is blocked the lot is not dequeued, so it is retried on the next tick.
            if (!CanSpawnWildflowers()) {
                return;
            }

            // Null after ClearSpringSpawnAlarm, so a tick after cancellation does nothing.
            if (sLotsToGetWildflowers != null) {
                // The lot is dequeued before spawning, so a lot that no longer exists or fails
                // placement is simply dropped.
                Lot lot = LotManager.GetLot(sLotsToGetWildflowers[0]);
                sLotsToGetWildflowers.RemoveAt(0);

                if (lot != null) {
                    //spawn a wildflower in a valid community lot and randomly distribute it around the lot
                    IGameObject newObject = CreateRandomWildflowerForSpawner();
                    // Null when no flower type's product version is installed or object creation
                    // fails.
                    if (newObject != null) {
                        // Random placement on the lot, filtered by the terrain check below.
                        RandomObjectPlacementParams objectParams = new RandomObjectPlacementParams(
                        false, true);
                        // Restricts candidate spots to natural ground types accepted by
                        // IsValidWildflowerLocation.
                        objectParams.FglParams.PlacementCheckFunc = IsValidWildflowerLocation;

                        // On success the object created out of world joins the world with a
                        // fade-in; on failure it is destroyed so no orphan object remains.
                        if (GlobalFunctions.PlaceObjectOnLot(newObject, lot, objectParams)) {
                            newObject.AddToWorld();
                            newObject.FadeIn();
                        } else {
                            ((IScriptObject)newObject).Destroy();
                        }
                    }
                }

                //last lot, remove alarm since we do not need it anymore
                if (sLotsToGetWildflowers.Count == 0) {
                    // Clearing also sets the queue to null, ending spawning until the next spring.
                    ClearSpringSpawnAlarm();
                }
            }
        }

        /// <summary>
        /// Removes the global alarm, marks its handle invalid and drops the lot queue.
        /// </summary>
        private static void ClearSpringSpawnAlarm() {
            AlarmManager.Global.RemoveAlarm(sGrowWildflowerInSpringAlarm);
            sGrowWildflowerInSpringAlarm = AlarmHandle.kInvalidHandle;
            sLotsToGetWildflowers = null;
        }

        #endregion

        #region Altarms and Updates

        /// <summary>
        /// First lifespan stage: always clears the alarm, then starts the jittered stage only for
        /// flowers still growing.
        /// </summary>
        private void OnBaseLifespanEnded() {
            ClearLifespanAlarm();

            // Collected flowers stop aging and keep no lifespan alarm.
            if (mCollected) {
                return;
            }

            // Persisted like the base alarm; OnLifespanEnded runs when it fires.
            mLifespanAlarm = AddAlarm(mLifespanJitter, TimeUnit.Days, OnLifespanEnded, "Jitter lifespan wildflower", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Final stage: an uncollected flower fades out; a collected one just loses its alarm.
        /// </summary>
        private void OnLifespanEnded() {
            ClearLifespanAlarm();

            if (mCollected) {
                return;
            }

            FadeOut(false, true);
        }

        /// <summary>
        /// Removes the pending lifespan alarm and marks the handle invalid so it is not removed
        /// twice.
        /// </summary>
        private void ClearLifespanAlarm() {
            RemoveAlarm(mLifespanAlarm);
            mLifespanAlarm = AlarmHandle.kInvalidHandle;
        }
        #endregion

        /// <summary>
        /// Needs a spreadsheet row for TypeOfWildFlower, as data is used without a null check.
        /// </summary>
        private void SetState(WildflowerState state) {
            WildflowerData data = sWildflowerData[TypeOfWildFlower];
            ProductVersion productVersion = data.ProductVersion;

            // Each valid state sets mCollected, the model for that state and the matching material
            // state name from the spreadsheet.
            switch (state) {
                case WildflowerState.InWorld:
                    mCollected = false;
                    SetModel(kInWorldModelName, productVersion);
                    SetMaterial(data.InWorldMaterialState);
                    break;
                case WildflowerState.InInventory:
                    mCollected = true;
                    SetModel(kInInventoryModelName, productVersion);
                    SetMaterial(data.InInventoryMaterialState);
                    break;
                case WildflowerState.InVase:
                    mCollected = true;
                    SetModel(kInVaseModelName, productVersion);
                    SetMaterial(data.InVaseMaterialState);
                    break;
            }
            // Stored after the switch, so the field always reflects the last requested state.
            mWildflowerState = state;
        }

        /// <summary>
        /// Returns the localized name from the type's spreadsheet Name column, or string.Empty when
        /// the data or row is missing.
        /// </summary>
        public static string GetFlowerNameFromType(WildflowerType type) {
            if (sWildflowerData == null || !sWildflowerData.ContainsKey(type)) {
                return string.Empty;
            }

            return Localization.LocalizeString(kSpreadsheetLocalizationPrefix + sWildflowerData[type].Name);
        }

        #region Wildflower Utils
        // used by seeds,rgm,insect spawners
        public static bool CanSpawnWildflowers() {
            //check if its even possible to spawn wildflowers(IE expansion is installed)
            bool isAnyWildflowerInstalled = false;
            // Spawning needs at least one flower type whose product version is installed; an empty
            // or unloaded table blocks it.
            if (sWildflowerData != null) {
                foreach (KeyValuePair<WildflowerType, WildflowerData> entry in sWildflowerData) {
                    if (GameUtils.IsInstalled(entry.Value.ProductVersion)) {
                        //we found one, break out...
                        isAnyWildflowerInstalled = true;
                        break;
                    }
                }
            }

            //none of the Wildflower are installed so dont check other things.
            if (!isAnyWildflowerInstalled) {
                return false;
            }

            //if seasons are enabled, check the temperature, if its too cold then do not allow wildflower spawning
            if (GameUtils.IsInstalled(ProductVersion.EP8) && SeasonsManager.Enabled) {
                // Current temperature is compared with kMinimumTemperatureForWildflowerSpawn;
                // without EP8 or with seasons disabled no temperature check is made.
                float lowestTemperature = SeasonsManager.Temperature;
                if (lowestTemperature < kMinimumTemperatureForWildflowerSpawn) {
                    return false;
                }
            }

            // Check for limits
            int currentFlowerCount = 0;
            // Counts uncollected flowers, stopping early once the cap is reached.
            foreach (Wildflower existingwildflower in Sims3.Gameplay.Queries.GetObjects<Wildflower>()) {
                if (!existingwildflower.mCollected) {
                    // Example with the default cap 20: 19 growing flowers give a count of 19 and
                    // return true, allowing a 20th; a 20th existing flower makes the count 20 and
                    // returns false.
                    if (++currentFlowerCount >= kMaxWildflowersInWorld) {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a growing InWorld flower of a weighted random installed type, or returns null
        /// when no type is available.
        /// </summary>
        public static Wildflower CreateRandomWildflowerForSpawner() {
            WildflowerType newType = GetRandomWildflowerType();
            if (newType == WildflowerType.Invalid) {
                return null;
            }

            Wildflower obj = CreateWildflowerOfType(newType, WildflowerState.InWorld);
            return obj;
        }

        /// <summary>
        /// Needs a spreadsheet row for the type; it supplies the product version for creation.
        /// </summary>
        public static Wildflower CreateWildflowerOfType(WildflowerType type, WildflowerState state) {
            WildflowerData data = sWildflowerData[type];

            // The type travels to OnCreation through these parameters, since SetState below
            // already reads TypeOfWildFlower.
            WildflowerInitParameters initParams = new WildflowerInitParameters(type);

            // Created out of world; callers must place it and add it to the world, as
            // OnGrowWildflowersOnLot does, or put it in an inventory.
            Wildflower flower = GlobalFunctions.CreateObjectOutOfWorld(kMedatorName, data.ProductVersion, null, initParams) as Wildflower;
            if (flower == null) {
                return null;
            }

            //set the state of the object, could be either in world, in inventory, or in vase
            flower.SetState(state);

            return flower;
        }

        /// <summary>
        /// Placement callback that accepts a spot only on dirt, grass, soil, forest or meadow
        /// surfaces; height and angle are not checked.
        /// </summary>
        public static bool IsValidWildflowerLocation(float posX, float posY, float posZ, float absAngle) {
            Vector3 vector = new Vector3(posX, posY, posZ);

            // Surface type is sampled at the candidate position.
            TerrainTypes terrainType = World.GetTerrainSurfaceType(vector);
            switch (terrainType) {
                case TerrainTypes.Dirt:
                case TerrainTypes.Grass:
                case TerrainTypes.Soil:
                case TerrainTypes.Forest:
                case TerrainTypes.Meadow:
                    return true;  // Valid terrain types
                default:
                    return false; // Invalid terrain type
            }
        }

        /// <summary>
        /// Chooses a type with probability proportional to SpawnWeight among installed types only.
        /// </summary>
        private static WildflowerType GetRandomWildflowerType() {
            //create the weight and value pair lists
            List<float> weightList = new List<float>();
            List<WildflowerType> wildflowerTypesList = new List<WildflowerType>();

            //load up the indexed dictionary data 
            foreach (KeyValuePair<WildflowerType, WildflowerData> entry in sWildflowerData) {
                // Weights and types are added in pairs so index i in both lists refers to the same
                // flower. Example: weights 1, 1 and 2 give the third type a 50% chance.
                if (GameUtils.IsInstalled(entry.Value.ProductVersion)) {
                    weightList.Add(entry.Value.SpawnWeight);
                    wildflowerTypesList.Add(entry.Key);
                }
            }

            // No installed type yields Invalid, which CreateRandomWildflowerForSpawner turns into
            // null.
            if (weightList.Count == 0) {
                return WildflowerType.Invalid;
            }

            return RandomUtil.GetWeightedRandomObjectFromList<WildflowerType>(weightList, wildflowerTypesList);
        }

        /// <summary>
        /// Maps a state to its model name; Invalid or unknown states give string.Empty.
        /// </summary>
        private static string GetModelNameFromState(WildflowerState state) {
            switch (state) {
                case WildflowerState.InInventory: return kInInventoryModelName;
                case WildflowerState.InWorld: return kInWorldModelName;
                case WildflowerState.InVase: return kInVaseModelName;

                default: return string.Empty;
            }
        }

        /// <summary>
        /// Returns the spreadsheet material state name for the type and state, or string.Empty when
        /// either is Invalid or the data or row is missing.
        /// </summary>
        private static string GetMaterialStateFromTypeAndState(WildflowerType type, WildflowerState state) {
            if (type == WildflowerType.Invalid || state == WildflowerState.Invalid || sWildflowerData == null || !sWildflowerData.ContainsKey(type)) {
                return string.Empty;
            }

            WildflowerData data = sWildflowerData[type];
            switch (state) {
                case WildflowerState.InInventory: return data.InInventoryMaterialState;
                case WildflowerState.InWorld: return data.InWorldMaterialState;
                case WildflowerState.InVase: return data.InVaseMaterialState;

                default: return string.Empty;
            }
        }

        #endregion

        #region Spreadsheet Loading

        /// <summary>
        /// Replaces any previous table, so calling ParseData again reloads from scratch.
        /// </summary>
        private static void LoadSpreadsheet() {
            sWildflowerData = new PairedListDictionary<WildflowerType, WildflowerData>();

            // If the spreadsheet or its tab is missing, the table stays empty and
            // CanSpawnWildflowers returns false.
            XmlDbData data = XmlDbData.ReadData(kSpreadsheet);
            if (data != null && data.Tables != null) {
                XmlDbTable table;
                if (data.Tables.TryGetValue(kTab, out table)) {
                    foreach (XmlDbRow row in table.Rows) {
                        WildflowerType type;
                        // Rows whose EnumName is not a WildflowerType are skipped entirely.
                        if (!row.TryGetEnum(kEnumName, out type, WildflowerType.Invalid)) {
                            GenericParseFieldWarning(row, kEnumName);
                            continue;
                        }

                        WildflowerData wildflowerData = new WildflowerData();

                        wildflowerData.Name = row.GetString(kName);
                        wildflowerData.Description = row.GetString(kDescription);

                        // Register individual items if they are valid
                        wildflowerData.Price = row.GetInt(kPrice, int.MinValue);
                        // int.MinValue marks a missing Price column; the sentinel is still stored
                        // in the row data.
                        if (wildflowerData.Price == int.MinValue) {
                            GenericParseFieldWarning(row, kPrice);
                        }
                        // A bad or missing Rarity falls back to Common.
                        if (!row.TryGetEnum(kRarity, out wildflowerData.Rarity, PlantRarity.Common)) {
                            GenericParseFieldWarning(row, kRarity);
                        }
                        // A missing SpawnWeight defaults to 1.0, giving an equal share in weighted
                        // picks.
                        wildflowerData.SpawnWeight = row.GetFloat(kSpawnWeight, 1.0f);
                        // Same int.MinValue sentinel as Price when LookAtInterest is missing.
                        wildflowerData.LookAtScore = row.GetInt(kLookAtInterest, int.MinValue);
                        if (wildflowerData.LookAtScore == int.MinValue) {
                            GenericParseFieldWarning(row, kLookAtInterest);
                        }
                        // A bad or missing ProductVersion falls back to BaseGame.
                        if (!row.TryGetEnum<ProductVersion>(kProductVersion, out wildflowerData.ProductVersion, ProductVersion.BaseGame)) {
                            GenericParseFieldWarning(row, kProductVersion);
                        }
                        wildflowerData.InWorldMaterialState = row.GetString(kInWorldMaterialState);
                        wildflowerData.InInventoryMaterialState = row.GetString(kInInventoryMaterialState);
                        wildflowerData.InVaseMaterialState = row.GetString(kInVaseMaterialState);

                        // Rows are keyed by type, so each type maps to a single data entry.
                        sWildflowerData[type] = wildflowerData;
                    }
                }
            }
        }

        private static void ValidateSpreadsheet() {
            return;
        }

        private static void GenericParseFieldWarning(XmlDbRow row, string column) {

        }

        #endregion

        #region IViewable Implementation

        /// <summary>
        /// No artistic effects are applied while viewing a flower.
        /// </summary>
        public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState) {
            return false;
        }

        /// <summary>
        /// Reuses the sculpture view-interaction string, filled with this flower's localized name.
        /// </summary>
        public string GetViewInteractionName(Sim actor) {
            return Localization.LocalizeString(actor.IsFemale, "Gameplay/ObjectComponents/SculptureComponent:ViewInteractionName", new object[] {
                LocalizedName
            });
        }

        public Sims3.Gameplay.Abstracts.GameObject GetViewRouteTarget() {
            return this;
        }

        /// <summary>
        /// Viewers stand between 0.5 and 1.5 units from the flower.
        /// </summary>
        public float MinDistanceFromObjectToView {
            get { return 0.5f; }
        }

        public float MaxDistanceFromObjectToView {
            get { return 1.5f; }
        }

        /// <summary>
        /// Any Sim may view a flower; OnView adds no extra effect.
        /// </summary>
        public bool IsViewable(Sim viewingSim) {
            return true;
        }

        public void OnView(Sim viewingSim) {
        }

        #endregion

        #region Interactions

        // PickFlower
        private sealed class PickFlower : Interaction<Sim, Wildflower> {
            /// <summary>
            /// Rolled before the health manager's own check, so an allergic Sim only gets a chance
            /// at the buff 80% of the time by default.
            /// </summary>
            [Tunable, TunableComment("The chance a Sim with allergies will contract the AllergyHaze buff from picking a wildflower. 0.0 - 1.0")]
            private static float kChanceOfGettingAllergyHaze = 0.8f;

            /// <summary>
            /// Shared definition added to every flower in OnStartup.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, Wildflower, PickFlower> {
                /// <summary>
                /// Only growing flowers offer the pick interaction.
                /// </summary>
                protected override bool Test(Sim a, Wildflower target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return (target.mCollected == false);
                }

                protected override string GetInteractionName(Sim actor, Wildflower target, InteractionObjectPair iop) {
                    return Localization.LocalizeString("Gameplay/Objects/Wildflower/PickFlower:InteractionName", target.LocalizedName);
                }
            }

            /// <summary>
            /// Routes to the plant, creates a separate InInventory flower for the Sim and leaves
            /// removal of the plant to Cleanup.
            /// </summary>
            protected override bool Run() {
                // Route the Sim to the wildflower plant
                if (!Actor.RouteToObjectRadialRange(Target, 1.0f, 1.5f)) {
                    return false;
                }

                // Failing to face the plant ends the interaction before anything is created.
                if (!Actor.RouteTurnToFace(Target.Position)) {
                    return false;
                }

                // Once we arrive, check to make sure the wildflower is still in the world
                if (Target == null || Target.InUse || Target.HasBeenDestroyed) {
                    return false;
                }

                // A new object is made instead of moving the plant, so the inventory item starts
                // collected with its own model.
                Wildflower newFlower = CreateWildflowerOfType(Target.TypeOfWildFlower, WildflowerState.InInventory);
                if (newFlower == null) {
                    return false;
                }

                // Tracks whether the inventory add succeeded; it is passed to EndCommodityUpdates
                // and returned.
                bool passedTest = true;

                // After this call Cleanup fades out the plant, whether or not the inventory add
                // succeeds.
                StandardEntry();

                BeginCommodityUpdates();
                EnterStateMachine("Wildflower", "Enter", "x");
                SetActor("flower", newFlower);
                AnimateSim("Exit");

                // If the inventory refuses the item the new flower is destroyed and the
                // interaction reports failure.
                if (!Actor.TryAddObjectToInventory(newFlower)) {
                    DestroyObject(newFlower);
                    passedTest = false;
                } else {
                    // Allergy roll and the collection event run only after the item reaches the
                    // inventory.
                    TriggerAllergies();
                    EventTracker.SendEvent(EventTypeId.kCollectedWildFlower, Actor);
                    newFlower.SetState(WildflowerState.InVase);
                }
                // Ends commodity updates with the success flag, then exits before returning it.
                EndCommodityUpdates(passedTest);
                StandardExit();

                return passedTest;
            }

            /// <summary>
            /// Allergies only apply with EP8 installed.
            /// </summary>
            private void TriggerAllergies() {
                // Without EP8 no allergy roll is made.
                if (!GameUtils.IsInstalled(ProductVersion.EP8)) {
                    return;
                }

                // A missing health manager skips the roll entirely.
                HealthManager healthManager = Actor.SimDescription.HealthManager;
                //if the sim has allergies, they can get an allergy buff
                if (healthManager != null && RandomUtil.RandomChance01(kChanceOfGettingAllergyHaze)) {
                    healthManager.PossiblyGiveSimAllergyHazeBuff(Origin.FromPickingWildflower);
                }
            }
            /// <summary>
            /// Cleanup runs however Run ended, so the plant is faded out once StandardEntry has
            /// been reached.
            /// </summary>
            public override void Cleanup() {
                // Failures before StandardEntry, such as routing failures, leave the plant in the
                // world.
                if (StandardEntryCalled) {
                    // Same fade-out call used by OnLifespanEnded.
                    Target.FadeOut(false, true);
                }
                base.Cleanup();
            }

        }

        #endregion
    }
}
