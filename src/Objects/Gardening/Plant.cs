/*
 * Models a garden plant that sits in a Soil slot and grows once per game day. A daily alarm calls
 * EvaluatePlantGrowth, which adds the result of CalculateGrowthPerformance (soil dampness,
 * fertilizer, weeds and bonuses) to GrowthProgress, then advances the growth state or kills the
 * plant. Water level, fertilizer days, weeds and seasonal flags feed the health and material state
 * shown on the model, and the parent Soil carries the matching dampness, fertilized and dormant
 * looks. Nested interaction classes let Sims water, weed, fertilize, revive, dispose of, talk to,
 * bloom or attack plants, and the chainable ones queue the same care on the next plant on the lot.
 * ExportContent and ImportContent save and restore plant state through a keyed property stream.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects.Gardening {
    /// <summary>
    /// Abstract base for every plant type. Subclasses must implement PostGrowthEvaluation, and they
    /// can override CalculateGrowthPerformance, UpdateGrowthProgress, AddTendGardenInteraction and
    /// the material-state name methods to change growth and looks. The plant is always parented to
    /// a Soil object, and most visual and interaction code reaches that soil through GetSoil.
    /// </summary>
    public abstract class Plant : Sims3.Gameplay.Abstracts.GameObject
        , Sims3.Gameplay.Interfaces.IDataDrivenObject, IGameObject, IScriptObject, Sims3.SimIFace.IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent {
        private const string sLocalizationKey = "Gameplay/Objects/Gardening/Plant";

        /// <summary>
        /// Supplies the per-type data used throughout: WaterDecay, WeedProblem,
        /// PerformanceBonusFromWater by dampness, the model name, plant height, rarity and skill
        /// difficulty. A plant with no definition is deleted after world load, and ExportContent
        /// refuses to export it.
        /// </summary>
        public PlantDefinition PlantDef;

        /// <summary>
        /// Backing value for QualityLevel. Assign through the property so the value is clamped to
        /// the range 0 to the upper bound of Quality.Perfect.
        /// </summary>
        private float mQualityLevel;

        /// <summary>
        /// The object that was planted. OnCreation pulls it out of the world but keeps it
        /// positioned at the plant; Dispose destroys it; its Plantable component holds the player's
        /// knowledge of the plant type.
        /// </summary>
        public IGameObject Seed;

        /// <summary>
        /// Sum of daily growth performance. Reaching kPerformanceMax advances the growth state, and
        /// falling to or below mPlantSpecificMinPerformence kills the plant. SetGrowthState resets
        /// it to 0 while the plant is alive.
        /// </summary>
        public float GrowthProgress;

        private bool mAlive = true;

        public bool PlantedByGreenThumbSim = false;

        public bool PlantedByMasterPlanter = false;

        /// <summary>
        /// Used as an index into kGeoStateNames and the trash-unit tables, so its integer values
        /// must stay within their six entries.
        /// </summary>
        protected PlantGrowthState mGrowthState;

        /// <summary>
        /// Fertilizer strength added to growth performance. It counts only while
        /// mFertilizerDaysLeft is above zero.
        /// </summary>
        protected float mFertilizerValue;

        /// <summary>
        /// Days of fertilizer left. DecrementFertilizer lowers it once per daily evaluation, and
        /// when it reaches 0 the value is cleared and the soil is shown unfertilized.
        /// </summary>
        protected int mFertilizerDaysLeft;

        /// <summary>
        /// Lazily cached parent Soil; always read it through GetSoil, which fills the cache from
        /// Parent on first use.
        /// </summary>
        private Soil mSoil;

        /// <summary>
        /// Water on a scale where the soil looks dry at or below -50 and wet at or above 80.
        /// Watering raises it to 100, or to 150 for Master Farmers, and each daily evaluation
        /// lowers it by PlantDef.WaterDecay per elapsed hour.
        /// </summary>
        private float mWaterLevel;

        /// <summary>
        /// Health seen by the last UpdateHealth call, so the material is only re-applied when
        /// health actually changes.
        /// </summary>
        private PlantHealth mHealthOnLastUpdate;

        /// <summary>
        /// Minimum distance from the target that DoPlantRoute keeps the Sim away from.
        /// </summary>
        private const float kRouteRadius = 0.7f;

        /// <summary>
        /// Cap for growth performance, the growth threshold for the next state, and the water level
        /// set by watering and by rain.
        /// </summary>
        public const float kPerformanceMax = 100f;

        /// <summary>
        /// Default death threshold for growth performance and progress;
        /// mPlantSpecificMinPerformence starts here.
        /// </summary>
        public const float kPerformanceMin = -100f;

        /// <summary>
        /// Game time in hours of the last water-decay measurement; EvaluatePlantGrowth passes it by
        /// reference to SimClock.ElapsedTimeHours to find how many hours of decay to apply.
        /// </summary>
        private float mLastEvaluationTime;

        /// <summary>
        /// Handle of the daily growth alarm set in OnCreation.
        /// </summary>
        private AlarmHandle mDailyEvaluatePlantGrowthAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Exists only while the plant is dead: SetDead creates it, and SetAlive and Dispose
        /// dispose of it.
        /// </summary>
        private ReactionBroadcaster mDeadPlantBroadcast;

        /// <summary>
        /// Harvest-state visual effect, started by StartVFX and stopped by StopVFX.
        /// </summary>
        private VisualEffect mMushroomFX;

        /// <summary>
        /// Water level given to new plants and to auto-grown plants each day; at 50,
        /// GetWaterDuration scales the water time by (100 - 50) / 200 = 0.25.
        /// </summary>
        private const float kInitialWaterLevel = 50f;

        /// <summary>
        /// Upper quality-level bound of each quality band, in ascending order as Array.BinarySearch
        /// in GetQuality requires. Entry i is the upper bound of the quality whose integer value is
        /// i + 1.
        /// </summary>
        [TunableAttribute]
        private static float[] kQualityLevels = new float[] { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 0.95f, 1.0f };

        /// <summary>
        /// Indexed by (int)quality - 1 in GetFertilizerQualityMultiplierAndAdditionalDays, so it
        /// needs one entry per entry of kQualityLevels.
        /// </summary>
        [TunableAttribute, TunableComment("Multiplier on fertilizer value based on fertilizer quality.")]
        private static float[] kFertilizerQualityMultiplier = new float[] { 0.6f, 0.7f, 0.8f, 0.9f, 1.0f, 1.1f, 1.2f, 1.4f, 1.6f, 1.8f, 2.0f };

        /// <summary>
        /// Indexed the same way as kFertilizerQualityMultiplier; for example, the last entry adds 2
        /// days to the fertilizer's own duration.
        /// </summary>
        [TunableAttribute, TunableComment("Additional number of fertilizer days based on fertilizer quality.")]
        private static int[] kFertilizerQualityAdditionalDays = new int[] { 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 2 };

        /// <summary>
        /// Indexed by plant rarity and exposed through RaritySkillDifficulties.
        /// </summary>
        [TunableAttribute, TunableComment("Interactions on Plants (of varying rarities) will provide skill gain up to these Gardening skill levels.  Format: (Common, Uncommon, Rare, Special).")]
        private static int[] kRaritySkillDifficulties = new int[] { 10, 10, 10, 10 };

        /// <summary>
        /// Indexed by plant rarity and exposed through RaritySkillRequirements; for example, with
        /// these values an uncommon plant needs Gardening level 5.
        /// </summary>
        [TunableAttribute, TunableComment("Gardening skill levels required to plant harvestables of varying rarities.  Format: (Common, Uncommon, Rare, Special).")]
        private static int[] kRaritySkillRequirements = new int[] { 0, 5, 7, 7 };

        public static int[] RaritySkillRequirements {
            get { return Plant.kRaritySkillRequirements; }
        }

        public static int[] RaritySkillDifficulties {
            get { return Plant.kRaritySkillDifficulties; }
        }

        /// <summary>
        /// Starting growth performance before water, fertilizer and weed adjustments in
        /// CalculateGrowthPerformance.
        /// </summary>
        [TunableAttribute]
        private static float kGrowthPerformanceBase = 20f;

        /// <summary>
        /// Exposed to other code through GrowthPerformanceWaterLevelLinear.
        /// </summary>
        [TunableAttribute]
        private static float kGrowthPerformanceWaterLevelLinear = 0.2f;

        /// <summary>
        /// Exposed to other code through GrowthPerformanceWaterLevelQuadraticNegative.
        /// </summary>
        [TunableAttribute]
        private static float kGrowthPerformanceWaterLevelQuadraticNegative = 0.01f;

        /// <summary>
        /// Exposed to other code through GrowthPerformanceWaterLevelQuadraticPositve.
        /// </summary>
        [TunableAttribute]
        private static float kGrowthPerformanceWaterLevelQuadraticPositive = 0.0f;

        [TunableComment("Global 'knob' for ramping up/down the fertilizer value for each thing that can be fertilizer.  Set to 1.0 to have no effect.")]
        [TunableAttribute]
        private static float kGrowthPerformanceFertilizer = 1f;

        /// <summary>
        /// Fraction of performance lost to weeds; with 0.15, a performance of 60 becomes 60 × 0.85
        /// = 51.
        /// </summary>
        [TunableAttribute]
        private static float kGrowthPerformancePenaltyWeeds = 0.15f;

        public static float GrowthPerformanceBase {
            get { return Plant.kGrowthPerformanceBase; }
        }

        public static float GrowthPerformanceWaterLevelLinear {
            get { return Plant.kGrowthPerformanceWaterLevelLinear; }
        }

        public static float GrowthPerformanceWaterLevelQuadraticNegative {
            get { return Plant.kGrowthPerformanceWaterLevelQuadraticNegative; }
        }

        public static float GrowthPerformanceWaterLevelQuadraticPositve {
            get { return Plant.kGrowthPerformanceWaterLevelQuadraticPositive; }
        }

        public static float GrowthPerformancePenaltyWeeds {
            get { return Plant.kGrowthPerformancePenaltyWeeds; }
        }

        /// <summary>
        /// Indexed by (int)SoilDampness in GetWeedChance.
        /// </summary>
        [TunableComment("This number is added to a plant's base weed chance.  Format: (Dry soil, Neutral soil, Wet soil).  Range: 0.0 to 1.0.")]
        [TunableAttribute]
        private static float[] kWeedChanceIncrementWater = new float[] { 0.03f, 0.03f, 0.03f };

        [TunableComment("This number is added to a plant's base weed chance if the plant is fertilized.  If the plant is not fertilized then this number does not take effect.")]
        [TunableAttribute]
        private static float kWeedChanceIncrementFertilizer = 0.02f;

        /// <summary>
        /// Read by UpdateSoilDampness; a water level at or below this marks the soil Dry.
        /// </summary>
        [TunableComment("Range: -100.0f to 100.0f.  The water level under which the soil is set to it's dry visual state.")]
        [TunableAttribute]
        private static float kSoilDryWaterLevel = -50.0f;

        /// <summary>
        /// Read by UpdateSoilDampness; a water level at or above this marks the soil Wet and makes
        /// WaterTestCommon reject watering.
        /// </summary>
        [TunableComment("Range: -100.0f to 100.0f.  The water level above which the soil is set to it's watered visual state.")]
        [TunableAttribute]
        private static float kSoilWetWaterLevel = 80.0f;

        /// <summary>
        /// Per-interaction timing and unlock tuning shared by the water and weed interactions;
        /// GetDuration blends kTimeMin and kTimeMax by Gardening skill.
        /// </summary>
        public class GardeningInteractionTuning {
            [TunableComment("The level at which the Sim unlocks this gardening interaction.")]
            public int kInteractionSkillLevel;

            [TunableComment("The time a Sim of maximum skill will take to complete the gardening interaction.")]
            public float kTimeMin = 5.0f;

            [TunableComment("The time a Sim of minimum skill will take to complete the gardening interaction.")]
            public float kTimeMax = 20.0f;

            [TunableComment("The minimum skill a Sim must obtain to get bonuses on the interaction time.  Until the Sim has greater skill than this value, they will always take kTimeMax.")]
            public int kTimeBonusMinSkill;

            /// <summary>
            /// Compared against the actor's Gardening level by WaterTest and WeedTest.
            /// </summary>
            public int GetSkillLevelRequired() {
                return kInteractionSkillLevel;
            }

            /// <summary>
            /// Returns the interaction length for this Sim, scaled by the fraction of the task
            /// still to do. The skill ratio is (level - kTimeBonusMinSkill) / (max level -
            /// kTimeBonusMinSkill), with levels below the minimum counted as 0, and the time slides
            /// linearly from kTimeMax at ratio 0 to kTimeMin at ratio 1.
            /// </summary>
            public float GetDuration(Sims3.Gameplay.Actors.Sim sim, float percentOfTaskRemaining) {
                // Kept only when the Sim has the skill but the divisor below is not positive.
                float timeToUse = float.MaxValue;
                
                Sims3.Gameplay.Skills.Skill skill = sim.SkillManager.GetElement(SkillNames.Gardening);
                if (skill != null) {
                    int skillLevel = skill.SkillLevel;
                    int dividend = skillLevel - kTimeBonusMinSkill;
                    // Sims below the bonus threshold get ratio 0 and so the full kTimeMax.
                    if (dividend < 0) { dividend = 0; }
                    int divisor = SkillManager.GetStaticSkill(SkillNames.Gardening).MaxSkillLevel - kTimeBonusMinSkill;
                    if (divisor > 0) {
                        // For example, level 5 with kTimeBonusMinSkill 0 and a divisor of 10 gives
                        // ratio 0.5 and a time of 0.5 × 5 + 0.5 × 20 = 12.5.
                        float skillRatio = ((float)dividend) / divisor;
                        timeToUse = (skillRatio * kTimeMin) + ((1.0f - skillRatio) * kTimeMax);
                    }
                }
                else {
                    // A Sim without the Gardening skill always takes the slowest time.
                    timeToUse = kTimeMax;
                }

                // For example, GetWaterDuration passes 0.25 for a plant at water level 50, so a
                // 12.5-minute base becomes 3.125.
                return percentOfTaskRemaining * timeToUse;
            }
        }

        [TunableComment("Range: Positive float values.  Description: The length of the time in Sim Minutes that Green Thumb trait Sims will talk to plants.")]
        [TunableAttribute]
        private static float kGreenThumbTalkToPlantTime = 45f;

        /// <summary>
        /// Passed to RandomUtil.RandomChance in RevivePlant.Run as a percentage; on failure the
        /// plant is destroyed.
        /// </summary>
        [TunableComment("Range: 0.0f to 100.0f.  The percent chance of success when using the Revive interaction.  If the interaction fails, the plant is permanently destroyed.")]
        [TunableAttribute]
        private static float kReviveSuccessChance = 90f;

        [TunableComment("Range: Positive floats.  Description: The additional boost in the gaussian quality curve that Green Thumb trait Sims have when plants they planted create offspring.")]
        [TunableAttribute]
        private static float kGreenThumbPlantOffspringQualityBonus = 0.1f;

        public static GardeningInteractionTuning WaterInteractionTuning {
            get { return kWaterInteractionTuning; }
        }

        /// <summary>
        /// Shared by WaterTest, GetWaterDuration and TendGarden through the WaterInteractionTuning
        /// property.
        /// </summary>
        [TunableAttribute]
        private static GardeningInteractionTuning kWaterInteractionTuning = new GardeningInteractionTuning();

        public static GardeningInteractionTuning WeedInteractionTuning {
            get { return kWeedInteractionTuning; }
        }
        
        /// <summary>
        /// Shared by WeedTest and GetWeedDuration through the WeedInteractionTuning property.
        /// </summary>
        [TunableAttribute]
        private static GardeningInteractionTuning kWeedInteractionTuning = new GardeningInteractionTuning();

        /// <summary>
        /// Checked by CanActorFertilize and OptimumFertilizeTest.
        /// </summary>
        [TunableComment("Gardening skill level at which the 'Fertilize' interaction becomes available.")] [TunableAttribute]
        private static int kFertilizeInteractionGardeningSkillLevelRequired = 3;

        public static float GreenThumbPlantOffspringQualityBonus {
            get { return Plant.kGreenThumbPlantOffspringQualityBonus; }
        }

        public static float GreenThumbTalkToPlantTime {
            get { return Plant.kGreenThumbTalkToPlantTime; }
        }

        [TunableAttribute, TunableComment("Range: Positive float values.  Description: The Sim routes to a radial range for the 'View Plant' interaction, this variable defines the MINIMUM distance of that range.")]
        private static float kViewDistanceMin = 0.5f;

        [TunableAttribute, TunableComment("Range: Positive float values.  Description: The Sim routes to a radial range for the 'View Plant' interaction, this variable defines the MAXIMUM distance of that range.")]
        private static float kViewDistanceMax = 2.0f;

        /// <summary>
        /// Target water level for Master Farmers in DoWater and the level set by OnRevivingRain.
        /// </summary>
        [TunableComment("Normal water level goes to 100, this would be more, thus last longer.")]
        [TunableAttribute]
        private static float kMasterFarmerMaxWaterLevel = 150.0f;

        /// <summary>
        /// Added to the fertilizer's days in DoFertilize.Run when the actor is a Master Farmer.
        /// </summary>
        [TunableComment("Bonus days master farmer fertilizer lasts for.")]
        [TunableAttribute]
        private static int kMasterFarmerBonusFertilizerDays = 2;

        /// <summary>
        /// Days applied by OptimumFertilizePlant.
        /// </summary>
        [TunableComment("Number of days Simbot optimum fertilizer lasts for.")]
        [TunableAttribute]
        private static int kOptimumFertilizerDays = 3;

        /// <summary>
        /// Fertilizer value applied by OptimumFertilizePlant.
        /// </summary>
        [TunableComment("How potent the Optimum Fertilized is")]
        [TunableAttribute]
        private static int kOptimumFertilizerValue = 50;

        /// <summary>
        /// Duration returned by GetOptimumFertilizeDuration, whatever the Sim's skill.
        /// </summary>
        [TunableComment("How long it takes to perform optimum fertilization")]
        [TunableAttribute]
        private static int kOptimumFertilizeDuration = 3;

        /// <summary>
        /// Copied into mPlantSpecificMinPerformence by PlantedByBotanicalBoss, letting that plant
        /// drop further before dying.
        /// </summary>
        [TunableComment("Performence which will kill the plant if your a botanical boss.  Normal sims kill at -100.")]
        [TunableAttribute]
        private static float kBotanicalBossMinPerformence = -150;

        /// <summary>
        /// Sims credited with this plant: they get the grew-to-maturity event in SetGrowthState and
        /// cry in ReactToDeadPlant. Planting, watering, weeding and optimum fertilizing add to it,
        /// and AddSimWhoHelpedGrow keeps entries unique.
        /// </summary>
        protected List<SimDescription> mSimsWhoHelpedGrow = new List<SimDescription>();

        /// <summary>
        /// Per-day chance that AutoGrow advances the plant or clears its harvestables; passed to
        /// RandomUtil.RandomChance01.
        /// </summary>
        [TunableAttribute, TunableComment("Chance (between 0 and 1) that a plant on an NPC or Community Lot will progress (i.e. 'fake grow') to the next growth state at the update time each day.")]
        private static float kNextGrowthStateChanceForAutoGrowLots = 0.5f;

        /// <summary>
        /// Each key names one field in the exported property stream, and ImportContent reads with
        /// the same constants, so changing one would make existing exports fall back to the read
        /// defaults.
        /// </summary>
        private const uint kPlantDefinitionKey = 101511555u;

        private const uint kQualityLevelKey = 101511556u;

        private const uint kSeedKey = 101511557u;

        private const uint kGrowthProgressKey = 101511558u;

        private const uint kPlantedByGreenThumbSimKey = 101511559u;

        private const uint kGrowthStateKey = 101511560u;

        private const uint kFertilizerValueKey = 101511561u;

        private const uint kFertilizerDaysLeftKey = 101511562u;

        private const uint kWaterKevelKey = 101511564u;

        private const uint kStillAliveKey = 101511563u;

        private const uint kPlantSpecificMinPerformance = 126977300u;

        /// <summary>
        /// Growth level at or below which the plant dies, and the floor CalculateGrowthPerformance
        /// clamps to; saved and restored with the plant.
        /// </summary>
        private float mPlantSpecificMinPerformence = kPerformanceMin;

        /// <summary>
        /// Parameters for the broadcaster SetDead creates, which calls ReactToDeadPlant for Sims
        /// nearby.
        /// </summary>
        [TunableAttribute, TunableComment("Broadcaster for dead plants.")]
        private static ReactionBroadcasterParams kDeadPlantBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Indexed by (int)GrowthState in DoDispose; for example, a low plant disposed at the fifth
        /// state (Mature) makes a pile of 8 units.
        /// </summary>
        [TunableAttribute, TunableComment("Integer number of 'trash units' in the TrashPile that 'low' Plants turn into when disposed (by growth state of Plant).  Format: (Planted, Mycelium, Sprout, Growing, Mature, Harvest).  This affects the visual state (size) of the TrashPile if the Sim can't successfully place the trash bag in the trashcan & must place the trash bag/pile back on the ground.  See TrashPile tuning for the trash unit thresholds that correspond to the various sizes of TrashPiles.")]
        private static int[] kTrashUnitsLowPlants = new int[] { 3, 5, 6, 7, 8, 9 };

        [TunableAttribute, TunableComment("Integer number of 'trash units' in the TrashPile that 'medium' Plants turn into when disposed (by growth state of Plant).  Format: (Planted, Mycelium, Sprout, Growing, Mature, Harvest).  This affects the visual state (size) of the TrashPile if the Sim can't successfully place the trash bag in the trashcan & must place the trash bag/pile back on the ground.  See TrashPile tuning for the trash unit thresholds that correspond to the various sizes of TrashPiles.")]
        private static int[] kTrashUnitsMediumPlants = new int[] { 3, 7, 11, 12, 13, 14 };

        [TunableAttribute, TunableComment("Integer number of 'trash units' in the TrashPile that 'high' Plants turn into when disposed (by growth state of Plant).  Format: (Planted, Mycelium, Sprout, Growing, Mature, Harvest).  This affects the visual state (size) of the TrashPile if the Sim can't successfully place the trash bag in the trashcan & must place the trash bag/pile back on the ground.  See TrashPile tuning for the trash unit thresholds that correspond to the various sizes of TrashPiles.")]
        private static int[] kTrashUnitsHighPlants = new int[] { 3, 12, 16, 17, 18, 19 };

        /// <summary>
        /// Geometry state per growth state, indexed by (int)mGrowthState in SetGrowthState. Harvest
        /// reuses "mature"; mushrooms switch to "harvest" afterwards when ProductVersion.EP7 is
        /// installed.
        /// </summary>
        public static readonly string[] kGeoStateNames = new string[]{
            "planted",
            "mycelium",
            "sprout",
            "youngling",
            "mature",
            "mature"
        };

        /// <summary>
        /// Indexed by (int)PlantHeight in GetFootprintHash to pick the footprint disabled during
        /// disposal.
        /// </summary>
        private static readonly uint[] sFootprintHashes = new uint[]
        {
            4114955986u,
            247624722u,
            3070915742u
        };

        /// <summary>
        /// Multiplies the weed chance in GetWeedChance when PlantedByMasterPlanter is set; 0.2
        /// turns a 10% chance into 2%.
        /// </summary>
        [TunableAttribute, TunableComment("Range:  0-1  Description:  Multiplier applied to weed growth chance if this was planted by a master planter.")]
        private static float kWeedChanceReductionForMasterPlanter = 0.2f;

        [TunableComment("Plants have their growth updated every morning at a certain time (e.g. 5:00 AM) plus a random number of Sim minutes between zero and this number. This is to spread out the performance hit of updating all the Plants in the world over a period of time (instead of updating all Plants on the same frame).")]
        [TunableAttribute]
        private static float kDailyEvaluatePlantGrowthVarianceInSimMinutes = 15f;

        /// <summary>
        /// Prefixes the key with this class's localization path and a colon before lookup.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters) {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/Plant:" + name, parameters);
        }

        /// <summary>
        /// Passed to RandomUtil.RandomChance01 by Graaiins after its timed loop.
        /// </summary>
        [TunableAttribute, TunableComment("Chance that Zombie gets the Nauseous buff on attacking plant. Range 0 - 1")]
        private static float kChanceZombieGetsNauseous = 0.5f;

        /// <summary>
        /// Length of the Graaiins timed loop; finishing it kills a living plant.
        /// </summary>
        [TunableComment("Amount of time for zombie attacks to kill plant in Sim minutes")]
        [TunableAttribute]
        private static float kZombieKillsPlantMinutes = 15f;

        /// <summary>
        /// Applied before clamping in CalculateGrowthPerformance: a performance of 20 becomes 300
        /// and is capped to 100, while a performance of -10 becomes -150 and is raised to the
        /// plant's minimum.
        /// </summary>
        [TunableAttribute, TunableComment("Range: 0-x  Description: multiplier to increase growth performance if we are a Mushroom Collector (collected all mushrooms)")]
        private static float kMushroomCollectorMultiplier = 15.0f;

        /// <summary>
        /// UpdateSeasonalState turns on the leafless state when SeasonsManager.TreeLeavesCoverage
        /// drops below this.
        /// </summary>
        [TunableComment("Harvestable plant trees switch to their leafless state when the global leaf coverage falls below this amount.")]
        [TunableAttribute]
        private static float kLeavesCoverageThreshold = 0.5f;

        /// <summary>
        /// UpdateSeasonalState turns on fall colors when SeasonsManager.TreeAutumnColorAmount rises
        /// above this.
        /// </summary>
        [TunableComment("Harvestable plant trees switch to their fall color state when the autumn color amount goes above this amount.")]
        [TunableAttribute]
        private static float kLeavesAutumnColorThreshold = 0.5f;

        /// <summary>
        /// UpdateSeasonalState makes the plant dormant when SeasonsManager.FrostLevel rises above
        /// this; dormant plants skip daily growth.
        /// </summary>
        [TunableComment("Harvestable plant trees go dormant if the frost level exceeds this. Not that if there's snow on the ground, that counts as the ground being fully frosted.")]
        [TunableAttribute]
        private static float kDormantFrostThreshold = 0.5f;

        /// <summary>
        /// Fertilizer value applied by OnRevivingRain.
        /// </summary>
        [TunableAttribute, TunableComment("Range: positive floats. GPE default = 40 (as taken from good fertilizer numbers).  When reviving rain occurs, all plants get fertilized with this fertilizer amount")]
        private static float kRevivingRainFertilizerAmount = 40f;

        /// <summary>
        /// Fertilizer days applied by OnRevivingRain.
        /// </summary>
        [TunableAttribute, TunableComment("Range: positive ints. GPE default = 5 (number for a good fertilizer).  When reviving rain occurs, all plants get fertilized by this many days")]
        private static int kRevivingRainFertilizerDays = 5;

        /// <summary>
        /// Added to a ForbiddenFruitTree's quality at the end of DoWater.
        /// </summary>
        [TunableComment("Quality Level to change on watering the forbidden fruit tree")]
        [TunableAttribute]
        private static float kQualityLevelToChangeOnWatering = 0.1f;

        /// <summary>
        /// Taken from a ForbiddenFruitTree's quality in UpdateSoilDampness when the soil first
        /// turns dry.
        /// </summary>
        [TunableAttribute, TunableComment("Quality Level to change on forbidden fruit tree becoming dry")]
        private static float kQualityLevelToChangeOnDry = 0.2f;

        /// <summary>
        /// Added to a ForbiddenFruitTree's quality at the end of DoWeed.
        /// </summary>
        [TunableComment("Quality Level to change on weeding the forbidden fruit tree")]
        [TunableAttribute]
        private static float kQualityLevelToChangeOnWeeding = 0.1f;

        /// <summary>
        /// Taken from a ForbiddenFruitTree's quality in the HasWeeds setter when weeds appear.
        /// </summary>
        [TunableComment("Quality Level to change on watering the forbidden fruit tree having weed")]
        [TunableAttribute]
        private static float kQualityLevelToChangeOnHavingWeed = 0.2f;

        /// <summary>
        /// Named harvest slot ids on the plant model.
        /// </summary>
        public struct ContainmentSlots {
            public static Slot Harvest1 = (Slot)1100217230u;

            public static Slot Harvest2 = (Slot)1100217229u;

            public static Slot Harvest3 = (Slot)1100217228u;

            public static Slot Harvest4 = (Slot)1100217227u;

            public static Slot Harvest5 = (Slot)1100217226u;

            public static Slot Harvest6 = (Slot)1100217225u;
        }

        public static readonly Slot[] kGrowContainmentSlots = new Slot[] {
            (Slot)2820733094u,
            (Slot)2820733095u,
            (Slot)2820733092u
        };

        /// <summary>
        /// Every assignment is clamped: a value of 1.2 is lowered to the upper bound of
        /// Quality.Perfect, and -0.1 is raised to 0. Callers can therefore add or subtract steps
        /// such as 0.1 freely.
        /// </summary>
        public float QualityLevel {
            get { return mQualityLevel; }
            set {
                mQualityLevel = value;
                float qualityLevelUpperBound = GetQualityLevelUpperBound(Quality.Perfect);
                if (mQualityLevel > qualityLevelUpperBound) {
                    mQualityLevel = qualityLevelUpperBound;
                }
                else if (mQualityLevel < 0f) {
                    mQualityLevel = 0f;
                }
            }
        }

        /// <summary>
        /// Each assignment also recomputes soil dampness and plant health, so the DoWater loop,
        /// which assigns every frame, keeps the visuals live while the level rises.
        /// </summary>
        public float WaterLevel {
            get { return mWaterLevel; }
            set {
                mWaterLevel = value;
                UpdateSoilDampness();
                UpdateHealth();
            }
        }

        /// <summary>
        /// Weeds are a separate object held in the soil's weed slot, not a flag on the plant, so
        /// this property reads and writes that slot.
        /// </summary>
        public bool HasWeeds {
            get {
                // Reads Parent directly rather than the cached soil, so a plant not parented to
                // Soil reports no weeds.
                Soil soil = (this.Parent as Soil);
                return ((soil != null) && (soil.GetContainedObject(Soil.ContainmentSlots.Weed) != null));
            }
            set {
                // Setting the current value again does nothing, so the ForbiddenFruitTree penalty
                // applies only on the change to weedy.
                if (HasWeeds != value) {
                    if (value) {
                        // The weed object is created out of the world and placed into the soil's
                        // weed slot.
                        IGameObject weeds = GlobalFunctions.CreateObjectOutOfWorld("GardenWeeds");
                        weeds.ParentToSlot(GetSoil(), Soil.ContainmentSlots.Weed);
                        if (this is ForbiddenFruitTree) {
                            this.QualityLevel -= kQualityLevelToChangeOnHavingWeed;
                        }
                    }
                    else {
                        IGameObject weedsToDestroy = GetSoil().GetContainedObject(Soil.ContainmentSlots.Weed);
                        if (weedsToDestroy != null) {
                            weedsToDestroy.Destroy();
                        }
                    }
                    // Weeds change growth performance, so health and material are refreshed after
                    // either change.
                    UpdateHealth();
                }
            }
        }

        public bool Alive {
            get { return mAlive; }
        }

        public PlantGrowthState GrowthState {
            get { return mGrowthState; }
        }

        /// <summary>
        /// While set, CalculateGrowthPerformance returns the minimum performance, so the plant
        /// looks wilted. A successful bloom sets it on a revived plant; ApplyFertilizer, a
        /// successful revive and a bloom on a wilted plant clear it.
        /// </summary>
        private bool mBloomWilt;

        public bool HasBloomWilt { get { return mBloomWilt; } set { mBloomWilt = value; } }

        /// <summary>
        /// Seasonal look flags kept by UpdateSeasonalState. mDormant also stops daily growth and
        /// greys out watering, fertilizing and tending.
        /// </summary>
        protected bool mLeaflessState = false;

        private bool mFallColorState = false;

        protected bool mDormant = false;

        /// <summary>
        /// Set by DoCreatePlantFromSeed to the mushroom model variant drawn there, or left at 3 for
        /// other plants.
        /// </summary>
        public int mNumberOfShroomsPerPlant = 3;
        /// <summary>
        /// When set, CalculateGrowthPerformance multiplies performance by
        /// kMushroomCollectorMultiplier.
        /// </summary>
        public bool mIsMushroomCollector;

        protected Plant() { }

        /// <summary>
        /// Runs when the plant object is created: it takes quality, seed and definition from the
        /// PlantInitParameters passed at creation, sets the starting water, schedules the daily
        /// growth alarm and applies the first growth state and visuals.
        /// </summary>
        public override void OnCreation() {
            base.OnCreation();
            // The init parameters are absent when the plant is created some other way, so every
            // use is null-checked.
            PlantInitParameters initParams = Simulator.GetObjectInitParameters(ObjectId) as PlantInitParameters;
            if (initParams != null) {
                QualityLevel = initParams.QualityLevel;
                Seed = initParams.Seed;
                if (Seed != null) {
                    // The seed stays in memory but leaves the world; it is placed at the plant so
                    // later code that reads its position finds it here, and
                    // InternalOnSetRoomAndLevel keeps it in sync.
                    Seed.SetPosition(Position);
                    Seed.RemoveFromWorld();
                }
                PlantDef = initParams.PlantDef;
            }
            // Water decay is measured from creation time.
            mLastEvaluationTime = SimClock.ElapsedTime(TimeUnit.Hours);
            mWaterLevel = kInitialWaterLevel;
            // With 15 minutes of variance, the window is 0.25 hours, so the alarm fires at a
            // random time between 5:00 and 5:15 every day.
            float varianceInHours = kDailyEvaluatePlantGrowthVarianceInSimMinutes / 60f;
            float timeVariance = RandomUtil.GetFloat(varianceInHours);
            // Persisted with the save, so the daily evaluation survives loading without being
            // scheduled again.
            mDailyEvaluatePlantGrowthAlarm = AddAlarmDay(5f + timeVariance, DaysOfTheWeek.All, EvaluatePlantGrowth, "PlantGrowth: " + this.ToString(), AlarmType.AlwaysPersisted);
            PlantGrowthState growthState = PlantGrowthState.Planted;
            if (initParams != null) {
                // SoilAutoPlant decides the starting growth state for auto-planted lots;
                // everything else starts at Planted.
                SoilAutoPlant autoSoil = (initParams.Soil as SoilAutoPlant);
                if (autoSoil != null) { growthState = autoSoil.GetInitGrowthState(); }
            }
            // SetGrowthState runs before UpdateHealth so geometry and material match the chosen
            // state.
            SetGrowthState(growthState);
            UpdateHealth();
            UpdateSeasonalState();
            UpdateMaterialState();
        }

        /// <summary>
        /// A plant whose definition is missing, or whose definition name no longer resolves, is
        /// queued for deletion once the world finishes loading.
        /// </summary>
        public override void OnLoad() {
            base.OnLoad();
            if ((this.PlantDef == null) || (PlantDefinition.GetPlantDefinition(this.PlantDef.PlantName) == null)) {
                RegisterForDeletePostWorldLoad(this);
            }
        }

        /// <summary>
        /// Registers the plant's interactions every time the object starts up, including after a
        /// load.
        /// </summary>
        public override void OnStartup() {
            base.OnStartup();
            this.AddInteraction(Plant.WaterPlant.Singleton);
            this.AddInteraction(Plant.WeedPlant.Singleton);
            this.AddTendGardenInteraction();
            this.AddInteraction(Plant.DisposeDeadPlant.Singleton);
            this.AddInteraction(Plant.DisposeAlivePlant.Singleton);
            this.AddInteraction(Plant.FertilizePlant.Singleton);
            this.AddInteraction(Plant.OptimumFertilizePlant.Singleton);
            this.AddInteraction(Plant.DoFertilize.SingletonFertilizeAll);
            this.AddInteraction(Plant.RevivePlant.Singleton);
            this.AddInteraction(Plant.TalkToPlant.Singleton);
            // The plant social interaction needs ProductVersion.EP9.
            if (GameUtils.IsInstalled(ProductVersion.EP9)) {
                this.AddInteraction(Plant.PlantSocial.Singleton);
            }
            this.AddInteraction(Plant.ViewPlant.Singleton);
            this.AddInteraction(Plant.Bloom.Singleton);
            this.AddInteraction(Plant.Graaiins.Singleton);
            // Fades on the plant propagate to attached objects.
            World.ObjectSetPropagateFade(ObjectId, true);
            // Seasons may have moved on while the object was not running, so the material is
            // refreshed only if a visible seasonal state changed.
            if (UpdateSeasonalState()) {
                UpdateMaterialState();
            }

            this.StartVFX();
        }

        /// <summary>
        /// Subclasses override this to register a TendGarden interaction for their own plant type.
        /// </summary>
        protected virtual void AddTendGardenInteraction() {
            this.AddInteraction(Plant.TendGarden<Plant>.Singleton);
        }

        /// <summary>
        /// Adds debug toggles for weeds, life, growth state and water level.
        /// </summary>
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions) {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_ToggleWeed.Singleton);
            debugInteractions.Add(DEBUG_ToggleDead.Singleton);
            debugInteractions.Add(DEBUG_ToggleGrowthState.Singleton);
            debugInteractions.Add(DEBUG_ToggleWater.Singleton);
        }

        /// <summary>
        /// The plant owns its soil, seed and dead-plant broadcaster, so disposing of the plant
        /// destroys all three; StopVFX runs first so the harvest effect is not left behind.
        /// </summary>
        public override void Dispose() {
            StopVFX();
            base.Dispose();
            Soil soil = GetSoil();
            if (soil != null) {
                soil.Destroy();
                mSoil = null;
            }
            if (Seed != null) {
                Seed.Destroy();
                Seed = null;
            }
            if (mDeadPlantBroadcast != null) {
                mDeadPlantBroadcast.Dispose();
                mDeadPlantBroadcast = null;
            }
        }

        /// <summary>
        /// Caches every plant's soil, then, outside edit-in-game mode, destroys each soil that is
        /// not a dummy IK object, not in use and has nothing in its plant slot.
        /// </summary>
        public static void CleanupGardeningObjects() {
            Plant[] plants = Queries.GetObjects<Plant>();
            foreach (Plant plant in plants) {
                // Caching first records each plant's parent soil before orphaned soils are
                // destroyed below.
                plant.CacheSoil();
            }
            if (!Sims3.SimIFace.Environment.HasEditInGameModeSwitch) {
                List<Soil> soils = new List<Soil>(Queries.GetObjects<Soil>());
                foreach (Soil soil in soils) {
                    // Dummy IK soils are animation helpers that never hold a plant, so they are
                    // excluded.
                    if (!soil.IsDummyIk && !soil.InUse) {
                        SimIFace.ObjectGuid guid = soil.ObjectId;
                        SimIFace.ObjectGuid containedObject = Sims3.SimIFace.Slots.GetContainedObject(guid, (uint)Soil.ContainmentSlots.Plant);
                        if (containedObject == SimIFace.ObjectGuid.InvalidObjectGuid) {
                            soil.Destroy();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Data is valid only with a definition and a seed that still exists as a live object;
        /// GetObjectToDeleteOnInvalidData then names this plant as the object to remove.
        /// </summary>
        public bool IsDataValid() {
            return ((((this.PlantDef != null) && (this.Seed != null)) && (!this.Seed.HasBeenDestroyed && SimIFace.Objects.IsValid(this.Seed.ObjectId))));
        }

        public Sims3.Gameplay.Abstracts.GameObject GetObjectToDeleteOnInvalidData() {
            return this;
        }

        /// <summary>
        /// Keeps the out-of-world seed at the plant's position whenever the plant moves.
        /// </summary>
        public override void InternalOnSetRoomAndLevel(int roomId, int level, int previousRoomId, Lot previousLot) {
            base.InternalOnSetRoomAndLevel(roomId, level, previousRoomId, previousLot);
            if (Seed != null) { Seed.SetPosition(Position); }
        }

        /// <summary>
        /// Writes the plant's state under the key constants after the base object data. The seed is
        /// stored as its index in objIdTable, not as an object id, so ImportContent can resolve it
        /// against the imported objects.
        /// </summary>
        public override bool ExportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamWriter writer) {
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            if (PlantDef == null) { return false; }
            writer.WriteString(kPlantDefinitionKey, PlantDef.PlantName);
            writer.WriteFloat(kQualityLevelKey, mQualityLevel);
            writer.WriteInt32(kSeedKey, objIdTable.GetIndex(Seed.ObjectId));
            writer.WriteFloat(kGrowthProgressKey, GrowthProgress);
            writer.WriteBool(kPlantedByGreenThumbSimKey, PlantedByGreenThumbSim);
            writer.WriteInt32(kGrowthStateKey, (int)mGrowthState);
            writer.WriteFloat(kFertilizerValueKey, mFertilizerValue);
            writer.WriteInt32(kFertilizerDaysLeftKey, mFertilizerDaysLeft);
            writer.WriteFloat(kWaterKevelKey, mWaterLevel);
            writer.WriteBool(kStillAliveKey, mAlive);
            writer.WriteFloat(kPlantSpecificMinPerformance, this.mPlantSpecificMinPerformence);
            return result;
        }

        /// <summary>
        /// Restores the state written by ExportContent. The order matters: the soil is cached
        /// before fertilizer is applied to it, alive is read before SetGrowthState uses it, and
        /// GrowthProgress is read after SetGrowthState because that call resets it. The result is
        /// false when the seed index is missing, the definition or seed can't be resolved, or the
        /// game is in edit-in-game mode.
        /// </summary>
        public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamReader reader) {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);
            // Parent links already exist at this point, so the soil is cached before any step
            // below needs it.
            CacheSoil();
            World.ObjectSetPropagateFade(ObjectId, true);
            string pdName;
            reader.ReadString(kPlantDefinitionKey, out pdName, "");
            float qualityLevel;
            reader.ReadFloat(kQualityLevelKey, out qualityLevel, 0f);
            // Assigning through QualityLevel clamps an imported value to the valid range.
            QualityLevel = qualityLevel;
            int seedIndex;
            // Without a seed index the plant can't be reconnected to its seed, so the import is
            // marked failed.
            if (!reader.ReadInt32(kSeedKey, out seedIndex, 0)) { result = false; }
            reader.ReadBool(kPlantedByGreenThumbSimKey, out PlantedByGreenThumbSim, false);
            reader.ReadFloat(kPlantSpecificMinPerformance, out mPlantSpecificMinPerformence, kPerformanceMin);
            int growthState;
            reader.ReadInt32(kGrowthStateKey, out growthState, 0);
            reader.ReadFloat(kFertilizerValueKey, out mFertilizerValue, 0f);
            reader.ReadInt32(kFertilizerDaysLeftKey, out mFertilizerDaysLeft, 0);
            // Fertilizer days are read first so the soil shows the fertilized look again for a
            // plant that was fertilized when exported.
            if (HasFertilizer()) {
                Soil soil = GetSoil();
                if (soil != null) { soil.SetFertilized(); }
            }
            // When the key is missing, the water level defaults to 1, which lies between the dry
            // and wet thresholds and so gives neutral soil.
            reader.ReadFloat(kWaterKevelKey, out mWaterLevel, 1f);
            reader.ReadBool(kStillAliveKey, out mAlive, true);
            // Values that are not defined growth states are ignored, leaving the state unchanged.
            if (Enum.IsDefined(typeof(PlantGrowthState), growthState)) {
                mGrowthState = (PlantGrowthState)growthState;
                SetGrowthState(mGrowthState);
            }
            // Read after SetGrowthState, which zeroes GrowthProgress for living plants, so the
            // saved progress is kept.
            reader.ReadFloat(kGrowthProgressKey, out GrowthProgress, 0f);
            // Definition and seed are resolved only after a successful read, and UpdateVisuals
            // then applies dampness, health, seasons and material.
            if (result) {
                PlantDef = PlantDefinition.GetPlantDefinition(pdName);
                SimIFace.ObjectGuid objId = objIdTable[seedIndex];
                Seed = GameObject.GetObject(objId);
                if ((PlantDef == null) || (Seed == null)) { result = false; }
                UpdateVisuals();
            }
            // In edit-in-game mode the import always reports failure, and a plant on auto-plant
            // soil is detached from it and forgets the cached soil.
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch) {
                result = false;
                Soil soil = GetSoil();
                if (soil is SoilAutoPlant) {
                    UnParent();
                    mSoil = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Barren harvest plants report barren first, then dead plants report dead, and only living
        /// plants report their growth state.
        /// </summary>
        public string GetPlantGrowthStateLocalizedString() {
            HarvestPlant harvestPlant = (this as HarvestPlant);
            if ((harvestPlant != null) && harvestPlant.Barren) {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/HarvestPlant:HarvestPlantGrowthStateBarren", new object[0]);
            }
            if (!Alive) { return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/Plant:DeadTooltipText", new object[0]); }
            return PlantHelper.GetPlantGrowthStateLocalizedString(mGrowthState);
        }

        /// <summary>
        /// Until the player learns the plant type, the generic unknown-plant name is shown instead
        /// of the definition's name.
        /// </summary>
        public override string GetLocalizedName() {
            if (PlantDef == null) { return base.GetLocalizedName(); }
            string returnString;
            if (GetPlayerKnowledgeOfPlantType() == PlayerDisclosure.Concealed) {
                returnString = PlantHelper.GetUnknownPlantLocalizedString();
            }
            else {
                returnString = PlantDef.Name;
            }
            return returnString;
        }

        public static string GetQualityTooltipText(Quality quality) {
            string tooltipText = QualityHelper.GetQualityLocalizedString(quality);
            return Plant.LocalizeString("QualityTooltipText", new object[] { tooltipText });
        }

        /// <summary>
        /// Dormant plants get an extra note appended to the growth-state text.
        /// </summary>
        private static string GetGrowthStateTooltipText(Plant plant) {
            string tooltipText = plant.GetPlantGrowthStateLocalizedString();

            string returnString = Plant.LocalizeString("GrowthStateTooltipText", new object[] { tooltipText });
            if (!string.IsNullOrEmpty(returnString) && plant.mDormant) {
                returnString = returnString + Plant.LocalizeString("GrowthStateDormantTooltipAppend");
            }

            return returnString;
        }

        /// <summary>
        /// Returns an empty string unless the plant is alive and wilted; the tooltip hides the row
        /// for an empty caption.
        /// </summary>
        private static string GetWiltingWarningTooltipText(Plant plant) {
            if ((plant.GetHealth() == PlantHealth.Wilted) && (plant.Alive)) { return Plant.LocalizeString("WiltingTooltipText"); }
            return string.Empty;
        }

        public static string GetRarityTooltipText(PlantRarity rarity) {
            string tooltipText = PlantHelper.GetPlantRarityLocalizedString(rarity);
            return Plant.LocalizeString("RarityTooltipText", new object[] { tooltipText });
        }

        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition) { return new PlantInfoTooltip(this); }

        /// <summary>
        /// Plant hover tooltip. Each row gets its caption, and a filled row is auto-sized while an
        /// empty row is moved up and its space removed; the net height change is applied to the
        /// window at the end.
        /// </summary>
        private class PlantInfoTooltip : Tooltip {
            private const string sLocalizationKey = "Gameplay/Objects/Gardening/Plant/PlantInfoTooltip";
            private enum ControlID : int {
                kPlantNameID = 98575360,
                kPlantQualityID = 98575361,
                kGrowthStateID = 98575362,
                kRarityID = 98575363,
                kImageID = 98575364,
                kWiltingWarningID = 98575365,
                kFertilizerStrengthID = 98575366,
                kEmotionalChargeID = 98575367,
            }

            private Plant mPlant;
            private const string kLayoutName = "PlantInfoTooltip";
            private const int kTooltipWinExportID = 1;

            private static string LocalizeString(string name, params object[] parameters) {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/Plant/PlantInfoTooltip:" + name, parameters);
            }

            /// <summary>
            /// If the layout failed to load there is no window, and the tooltip stays empty.
            /// </summary>
            public PlantInfoTooltip(Plant plant) : base("PlantInfoTooltip", 1) {
                if (mTooltipWindow == null) { return; }

                mPlant = plant;

                Window imageWindow = (mTooltipWindow.GetChildByID((uint)ControlID.kImageID, true) as Window);
                if (imageWindow != null) {
                    ((imageWindow.Drawable as ImageDrawable)).Image = UIManager.GetThumbnailImage(mPlant.GetThumbnailKey());
                    imageWindow.Invalidate();
                }

                Text plantName = (mTooltipWindow.GetChildByID((uint)ControlID.kPlantNameID, true) as Text);
                if (plantName != null) { plantName.Caption = mPlant.GetLocalizedName(); }

                // tooltipSizeGrowth adds up every row's height change; for example, a row that
                // grows from 20 to 36 adds 16, and an empty row 20 high placed 4 below its top
                // edge removes 24, for a net change of -8.
                float tooltipSizeGrowth = 0f;
                float lastControlHeight = 0f;
                float controlShrink = 0f;
                bool previousControlIsVisible = false;

                // Each row follows the same pattern: remember the layout height, set the caption,
                // then either auto-size and add any extra height, or shift the row up and subtract
                // its height plus its top offset.
                Text rarity = (mTooltipWindow.GetChildByID((uint)ControlID.kRarityID, true) as Text);
                if (rarity != null) {
                    Rect areaRef = rarity.Area;
                    lastControlHeight = areaRef.Height;
                    rarity.Caption = Plant.GetRarityTooltipText(mPlant.PlantDef.Rarity);
                    if (!string.IsNullOrEmpty(rarity.Caption)) {
                        rarity.AutoSize(true);
                        Rect areaRef2 = rarity.Area;
                        if (areaRef2.Height > lastControlHeight) { tooltipSizeGrowth += rarity.Area.Height - lastControlHeight; }
                        previousControlIsVisible = true;
                    }
                    else {
                        Rect areaRef3 = rarity.Area;
                        controlShrink = (areaRef3.Height + rarity.Area.TopLeft.y);
                        tooltipSizeGrowth -= controlShrink;
                        rarity.Position = new Vector2(rarity.Position.x, (rarity.Position.y - controlShrink));
                    }
                }

                // Growth-state row, including the dormant note.
                Text growthState = (mTooltipWindow.GetChildByID((uint)ControlID.kGrowthStateID, true) as Text);
                if (growthState != null) {
                    Rect areaRef = growthState.Area;
                    lastControlHeight = areaRef.Height;
                    growthState.Caption = Plant.GetGrowthStateTooltipText(mPlant);
                    if (!string.IsNullOrEmpty(growthState.Caption)) {
                        growthState.AutoSize(true);
                        Rect areaRef2 = growthState.Area;
                        if (areaRef2.Height > lastControlHeight) { tooltipSizeGrowth += growthState.Area.Height - lastControlHeight; }
                        previousControlIsVisible = true;
                    }
                    else {
                        Rect areaRef3 = growthState.Area;
                        controlShrink = (areaRef3.Height + growthState.Area.TopLeft.y);
                        tooltipSizeGrowth -= controlShrink;
                        growthState.Position = new Vector2(growthState.Position.x, (growthState.Position.y - controlShrink));
                    }
                }

                // The fertilizer row is filled only while fertilizer days remain.
                Text fertilizerStrength = (mTooltipWindow.GetChildByID((uint)ControlID.kFertilizerStrengthID, true) as Text);
                if (fertilizerStrength != null) {
                    Rect areaRef = fertilizerStrength.Area;
                    lastControlHeight = areaRef.Height;
                    if (mPlant.HasFertilizer()) {
                        fertilizerStrength.Caption = Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Tooltip/PlantInfoTooltip:FertilizerHeading", new object[] { FertilizerComponent.GetLocalizedFertilizerEffectiveness(mPlant.GetFertilizerEffectiveness()) });
                    }
                    else {
                        fertilizerStrength.Caption = string.Empty;
                    }
                    if (!string.IsNullOrEmpty(fertilizerStrength.Caption)) {
                        fertilizerStrength.AutoSize(true);
                        Rect areaRef2 = fertilizerStrength.Area;
                        if (areaRef2.Height > lastControlHeight) { tooltipSizeGrowth += fertilizerStrength.Area.Height - lastControlHeight; }
                        previousControlIsVisible = true;
                    }
                    else {
                        Rect areaRef3 = fertilizerStrength.Area;
                        controlShrink = (areaRef3.Height + fertilizerStrength.Area.TopLeft.y);
                        tooltipSizeGrowth -= controlShrink;
                        fertilizerStrength.Position = new Vector2(fertilizerStrength.Position.x, (fertilizerStrength.Position.y - controlShrink));
                    }
                }

                // Quality row, which has no visible-caption check because a known plant always has
                // a quality to show.
                Text plantQuality = (mTooltipWindow.GetChildByID((uint)ControlID.kPlantQualityID, true) as Text);
                if (plantQuality != null) {
                    Rect areaRef = plantQuality.Area;
                    lastControlHeight = areaRef.Height;
                    if (plant.GetPlayerKnowledgeOfPlantType() == PlayerDisclosure.Concealed) {
                        plantQuality.Caption = "";
                        Rect areaRef2 = plantQuality.Area;
                        // The top offset is removed only when no earlier row is visible, so the
                        // spacing below an earlier row is kept.
                        controlShrink = (areaRef2.Height + (previousControlIsVisible ? 0f : plantQuality.Area.TopLeft.y));

                        tooltipSizeGrowth -= controlShrink;
                        plantQuality.Position = new Vector2(plantQuality.Position.x, (plantQuality.Position.y - controlShrink));
                    }
                    else {
                        Quality quality = GetQuality(mPlant.QualityLevel);
                        plantQuality.Caption = Plant.GetQualityTooltipText(quality);
                        // The text color follows the quality band.
                        plantQuality.TextColor = QualityHelper.sQualityToTooltipColorHash[quality];
                        plantQuality.AutoSize(true);
                        Rect areaRef2 = plantQuality.Area;
                        if (areaRef2.Height > lastControlHeight) { tooltipSizeGrowth += plantQuality.Area.Height - lastControlHeight; }
                    }
                }

                // The wilting row appears only for living wilted plants.
                Text wiltingWarning = (mTooltipWindow.GetChildByID((uint)ControlID.kWiltingWarningID, true) as Text);
                if (wiltingWarning != null) {
                    Rect areaRef = wiltingWarning.Area;
                    lastControlHeight = areaRef.Height;
                    wiltingWarning.Caption = Plant.GetWiltingWarningTooltipText(mPlant);
                    if (!string.IsNullOrEmpty(wiltingWarning.Caption)) {
                        wiltingWarning.AutoSize(true);
                        Rect areaRef2 = wiltingWarning.Area;
                        if (areaRef2.Height > lastControlHeight) { tooltipSizeGrowth += wiltingWarning.Area.Height - lastControlHeight; }
                        previousControlIsVisible = true;
                    }
                    else {
                        Rect areaRef3 = wiltingWarning.Area;
                        controlShrink = (areaRef3.Height + wiltingWarning.Area.TopLeft.y);
                        tooltipSizeGrowth -= controlShrink;
                        wiltingWarning.Position = new Vector2(wiltingWarning.Position.x, (wiltingWarning.Position.y - controlShrink));
                    }
                }

                // The caption comes from CrystalPlant.GetEmotionalChargeTooltipText.
                Text emotionalCharge = (mTooltipWindow.GetChildByID((uint)ControlID.kEmotionalChargeID, true) as Text);
                if (emotionalCharge != null) {
                    Rect areaRef = emotionalCharge.Area;
                    lastControlHeight = areaRef.Height;
                    emotionalCharge.Caption = CrystalPlant.GetEmotionalChargeTooltipText(mPlant);
                    if (!string.IsNullOrEmpty(emotionalCharge.Caption)) {
                        emotionalCharge.AutoSize(true);
                        Rect areaRef2 = emotionalCharge.Area;
                        if (areaRef2.Height > lastControlHeight) { tooltipSizeGrowth += emotionalCharge.Area.Height - lastControlHeight; }
                        previousControlIsVisible = true;
                    }
                    else {
                        Rect areaRef3 = emotionalCharge.Area;
                        controlShrink = (areaRef3.Height + emotionalCharge.Area.TopLeft.y);
                        tooltipSizeGrowth -= controlShrink;
                        emotionalCharge.Position = new Vector2(emotionalCharge.Position.x, (emotionalCharge.Position.y - controlShrink));
                    }
                }

                // Applies the net growth or shrink of all rows to the window height.
                Rect mainArea = mTooltipWindow.Area;
                mainArea.Height = (mainArea.Height + tooltipSizeGrowth);
                mTooltipWindow.Area = mainArea;
            }

        }

        /// <summary>
        /// Starts the harvest effect only when ProductVersion.EP7 is installed, the plant is at
        /// Harvest, no effect is already running and the definition names an effect; the running
        /// check keeps repeated calls from stacking effects.
        /// </summary>
        public void StartVFX() {
            if (GameUtils.IsInstalled(ProductVersion.EP7) &&
                this.mGrowthState == PlantGrowthState.Harvest &&
                this.mMushroomFX == null &&
                !String.IsNullOrEmpty(PlantDef.VFXName)) {
                mMushroomFX = VisualEffect.Create(PlantDef.VFXName);
                mMushroomFX.ParentTo(this, (Slot)831137836u);
                mMushroomFX.Start();
            }
        }

        /// <summary>
        /// Safe to call repeatedly: after the first call the field is null and later calls do
        /// nothing.
        /// </summary>
        public void StopVFX() {
            if (mMushroomFX != null) {
                mMushroomFX.Stop();
                mMushroomFX.Dispose();
                mMushroomFX = null;
            }
        }

        /// <summary>
        /// True only for an Ingredient seed whose data marks it as mushrooms; this decides the
        /// Mycelium state, the dead look and the model variants.
        /// </summary>
        public static bool IsMushroom(IGameObject Seed) {
            if (Seed != null) {
                Ingredient ingredient = (Seed as Ingredient);
                return ((ingredient != null) && (ingredient.Data != null) && ingredient.Data.IsMushrooms);
            }
            return false;
        }

        /// <summary>
        /// Only acts on a dead plant: it restores the material, calls the PostReviveSuccess hook,
        /// notifies state listeners and removes the dead-plant broadcaster.
        /// </summary>
        public void SetAlive() {
            if (!mAlive) {
                mAlive = true;
                UpdateMaterialState();
                PostReviveSuccess();
                ObjectStateChanged();
                if (mDeadPlantBroadcast != null) {
                    mDeadPlantBroadcast.Dispose();
                    mDeadPlantBroadcast = null;
                }
            }
        }

        /// <summary>
        /// Only acts on a living plant: it stops the harvest effect, applies the dead material,
        /// calls PostDead, starts a broadcaster so Sims react to the dead plant, and gives Green
        /// Thumb Sims on the lot a "Plant Died" conversation topic.
        /// </summary>
        public void SetDead() {
            if (mAlive) {
                this.StopVFX();
                mAlive = false;
                UpdateMaterialState();
                PostDead();
                ObjectStateChanged();
                // The broadcaster is created only once, even if other code reaches this point
                // again.
                if (mDeadPlantBroadcast == null) {
                    mDeadPlantBroadcast = new ReactionBroadcaster(this, Plant.kDeadPlantBroadcastParams, new ReactionBroadcaster.BroadcastCallback(this.ReactToDeadPlant));
                }
                foreach (Sim s in LotCurrent.GetSims()) {
                    if (s.TraitManager.HasElement(TraitNames.GreenThumb)) {
                        ActiveTopic.AddToSim(s, "Plant Died");
                    }
                }
            }
        }

        /// <summary>
        /// Green Thumb Sims and Sims who helped grow this plant cry; every Sim reached by the
        /// broadcaster gets a high-priority thought balloon of the plant and looks at it.
        /// </summary>
        private void ReactToDeadPlant(Sim s, ReactionBroadcaster broadcaster) {
            GameObject broadcastingObject = (broadcaster.BroadcastingObject as GameObject);
            if (s.HasTrait(TraitNames.GreenThumb) || ((mSimsWhoHelpedGrow != null) && mSimsWhoHelpedGrow.Contains(s.SimDescription))) { s.PlayReaction(ReactionTypes.Cry, broadcastingObject, Sims3.Gameplay.ActorSystems.ReactionSpeed.AfterInteraction); }
            Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData balloonData = new Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData(broadcaster.BroadcastingObject.GetThoughtBalloonThumbnailKey());
            balloonData.mPriority = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonPriority.High;
            s.ThoughtBalloonManager.ShowBalloon(balloonData);
            s.LookAtManager.ConsiderReactionLookAt(broadcastingObject, 90, LookAtJointFilter.HeadBones);
        }

        /// <summary>
        /// Maps the water level onto the soil's three dampness looks, which also feed
        /// CalculateGrowthPerformance and GetWeedChance through soil.Dampness. For example, a level
        /// of 90 gives Wet, -60 gives Dry, and 0 gives Neutral.
        /// </summary>
        private void UpdateSoilDampness() {
            Soil soil = GetSoil();
            if (soil != null) {
                if (mWaterLevel >= kSoilWetWaterLevel) { soil.Dampness = SoilDampness.Wet; }
                else if (mWaterLevel <= kSoilDryWaterLevel) {
                    // The quality penalty applies only on the change into Dry, so a tree that
                    // stays dry loses it once.
                    if ((soil.Dampness != SoilDampness.Dry) && (this is ForbiddenFruitTree)) { this.QualityLevel -= kQualityLevelToChangeOnDry; }
                    soil.Dampness = SoilDampness.Dry;
                }
                else { soil.Dampness = SoilDampness.Neutral; }
            }
        }

        /// <summary>
        /// Compares the health computed now with the health recorded last time and only re-applies
        /// the material when they differ.
        /// </summary>
        public void UpdateHealth() {
            PlantHealth newHealth = GetHealth();
            if (mHealthOnLastUpdate != newHealth) {
                mHealthOnLastUpdate = newHealth;
                UpdateMaterialState();
            }
        }

        /// <summary>
        /// Wilted means growth performance is negative (or not a number); zero counts as healthy.
        /// </summary>
        public PlantHealth GetHealth() {
            float performance = CalculateGrowthPerformance();
            if (!(performance >= 0f)) { return PlantHealth.Wilted; }
            return PlantHealth.Healthy;
        }

        /// <summary>
        /// Refreshes every visual aspect in dependency order: dampness first, since health reads
        /// it, then health, seasons and the final material.
        /// </summary>
        public void UpdateVisuals() {
            UpdateSoilDampness();
            UpdateHealth();
            UpdateSeasonalState();
            UpdateMaterialState();
        }

        /// <summary>
        /// Chooses the look. A dead plant shows "Dead" if its type has a dead state; a healthy
        /// living plant shows, in priority order, the frosted state when dormant, the leafless
        /// state, the fall-color state, or the healthy state; a wilted plant shows "Wilted". The
        /// soil's dormant look is synced every time.
        /// </summary>
        protected void UpdateMaterialState() {
            if (!mAlive) {
                if (HasDeadVisualState()) {
                    // Mushrooms show death through a geometry state rather than a material.
                    if (IsMushroom(Seed)) {
                        SetGeometryState("Dead");
                    }
                    else {
                        SetMaterial("Dead");
                    }
                }
            }
            else {
                PlantHealth newHealth = GetHealth();
                if (newHealth == PlantHealth.Healthy) {
                    // Each seasonal look is applied only if this plant type defines one; otherwise
                    // the next candidate, and finally the healthy material, is used.
                    if (mDormant && HasFrostedVisualState()) {
                        SetMaterial(GetFrostedMaterialStateName());
                    }
                    else if (mLeaflessState && HasLeaflessVisualState()) {
                        SetMaterial(GetLeaflessMaterialStateName());
                    }
                    else if (mFallColorState && HasFallColorVisualState()) {
                        SetMaterial(GetFallColorMaterialStateName());
                    }
                    else {
                        SetMaterial(GetHealthyMaterialStateName());
                    }
                }
                else if (newHealth == PlantHealth.Wilted) { SetMaterial("Wilted"); }
            }

            Soil soil = GetSoil();
            if (soil != null) { soil.SetDormant(mDormant); }
        }

        /// <summary>
        /// Subclasses override this to give their own healthy material name.
        /// </summary>
        public virtual string GetHealthyMaterialStateName() {
            return "Default";
        }

        protected virtual bool HasDeadVisualState() {
            return true;
        }

        /// <summary>
        /// Uses the object instance name, or the definition's model name when the instance name is
        /// empty; only the large tree model has a leafless state, named "Winter".
        /// </summary>
        protected virtual string GetLeaflessMaterialStateName() {
            string name = this.ObjectInstanceName;
            if (string.IsNullOrEmpty(name) && (PlantDef != null)) {
                name = this.PlantDef.MedatorName;
            }

            if (name == "PlantLargeTree") {
                return "Winter";
            }

            return string.Empty;
        }

        /// <summary>
        /// A plant type has a leafless look only when its name method returns a non-empty string;
        /// the fall-color and frosted checks below work the same way.
        /// </summary>
        private bool HasLeaflessVisualState() {
            return !string.IsNullOrEmpty(GetLeaflessMaterialStateName());
        }

        protected virtual string GetFallColorMaterialStateName() {
            string name = this.ObjectInstanceName;
            if (string.IsNullOrEmpty(name) && (PlantDef != null)) {
                name = this.PlantDef.MedatorName;
            }

            if (name == "PlantLargeTree") {
                return "Fall";
            }

            return string.Empty;
        }

        private bool HasFallColorVisualState() {
            return !string.IsNullOrEmpty(GetFallColorMaterialStateName());
        }

        /// <summary>
        /// Four listed model names have a frosted state; every other plant returns an empty string
        /// and so never shows frost.
        /// </summary>
        protected virtual string GetFrostedMaterialStateName() {
            string name = this.ObjectInstanceName;
            if (string.IsNullOrEmpty(name) && (PlantDef != null)) {
                name = this.PlantDef.MedatorName;
            }

            switch (name) {
                case "GardenPlantBush":
                case "PlantSmallVine":
                case "plantGhostChili":
                case "plantCoffee": return "Frosted";
            }

            return string.Empty;
        }

        private bool HasFrostedVisualState() {
            return !string.IsNullOrEmpty(GetFrostedMaterialStateName());
        }

        /// <summary>
        /// Hooks for subclasses, called from SetDead and SetAlive after the material changes.
        /// </summary>
        public virtual void PostDead() { }

        public virtual void PostReviveSuccess() { }

        /// <summary>
        /// Called at the end of every SetGrowthState, with true only when the state actually
        /// changed.
        /// </summary>
        public abstract void PostGrowthEvaluation(bool grew);

        /// <summary>
        /// Creates a plant in the given soil from a seed, working out its quality from the seed's
        /// quality, the planter's Gardening skill for the plant's rarity, the planter's traits and
        /// Science skill. Returns null if the seed maps to no plant definition or creation fails;
        /// the planter is credited as a helper.
        /// </summary>
        public static Plant CreatePlantFromSeed(IGameObject seedObj, Soil soil, Sim planter) {
            PlantDefinition plantDef = PlantHelper.GetPlantDefinition(seedObj);
            if (plantDef == null) { return null; }
            float qualityFactor = (seedObj.Plantable).QualityLevel;
            if (planter != null) {
                int gardeningSkillLevel = planter.SkillManager.GetSkillLevel(SkillNames.Gardening);
                // A level of -1 means the planter has no Gardening skill; it is treated as level 0
                // so the multiplier table can be indexed.
                if (gardeningSkillLevel == -1) { gardeningSkillLevel = 0; }
                // For example, a seed of quality 0.5 and a table multiplier of 1.2 give 0.6 before
                // any trait or Science multiplier; the QualityLevel setter later clamps the
                // result.
                qualityFactor *= Sims3.Gameplay.Skills.Gardening.QualityMultiplier[(int)plantDef.Rarity, gardeningSkillLevel];
                if (planter.HasTrait(TraitNames.SuperGreenThumb)) { qualityFactor *= TraitTuning.SuperGreenThumbPlantQualityMultiplier; }
                if (planter.HasTrait(TraitNames.GathererTrait)) { qualityFactor *= TraitTuning.GathererTraitSeedQualityMultiplier; }
                ScienceSkill skill = (planter.SkillManager.GetElement(SkillNames.Science) as ScienceSkill);
                // The Science bonus is added to 1 before multiplying, so a bonus of 0.1 raises the
                // quality by 10%.
                if (skill != null) { qualityFactor *= 1f + ScienceSkill.kSeedQualityBonus[skill.SkillLevel]; }
            }
            PlantInitParameters initParams = new PlantInitParameters(seedObj, qualityFactor, plantDef, soil);
            Plant plant = DoCreatePlantFromSeed(plantDef, soil, initParams, IsMushroom(seedObj));
            if (plant != null) { plant.AddSimWhoHelpedGrow(planter); }
            return plant;
        }

        /// <summary>
        /// Version of CreatePlantFromSeed for auto-plant soil: there is no planter, so no skill or
        /// trait modifiers, and a seed without a Plantable component gets the middle of the Neutral
        /// band.
        /// </summary>
        public static Plant CreateAutoPlantFromSeed(IGameObject seedObj, SoilAutoPlant soil) {
            PlantDefinition plantDef = PlantHelper.GetPlantDefinition(seedObj);
            if (plantDef == null) { return null; }
            PlantableComponent plantableComponent = (seedObj.Plantable);
            float qualityFactor = (plantableComponent == null ? GetQualityLevelMedian(Quality.Neutral) : plantableComponent.QualityLevel);
            PlantInitParameters initParams = new PlantInitParameters(seedObj, qualityFactor, plantDef, soil);
            return DoCreatePlantFromSeed(plantDef, soil, initParams, IsMushroom(seedObj));
        }

        /// <summary>
        /// Creates the model parented to the soil's plant slot, passing initParams so OnCreation
        /// can pick them up. It caches the soil directly and syncs soil dormancy and dampness right
        /// away. Mushrooms randomly pick one of up to three model variants.
        /// </summary>
        private static Plant DoCreatePlantFromSeed(PlantDefinition pd, Soil soilToParentPlantTo, PlantInitParameters initParams, bool isMushroom) {
            string medator = pd.MedatorName;
            int mushroomVariety = 3;
            ProductVersion pv = ProductVersion.BaseGame;
            if (isMushroom) {
                // A draw of 1 or 2 appends that digit to the model name; any other value keeps the
                // base model.
                mushroomVariety = RandomUtil.GetInt(0, 2);
                if (mushroomVariety == 1) { medator = (pd.MedatorName + "1"); } else if (mushroomVariety == 2) { medator = (pd.MedatorName + "2"); }
            }
            // Objects are created with the definition's data version, falling back to the base
            // game.
            if (!pd.GetDataVersion(out pv)) { pv = ProductVersion.BaseGame; }
            IGameObject newPlant = GlobalFunctions.CreateObjectParentedToSlot(medator, pv, soilToParentPlantTo, Soil.ContainmentSlots.Plant, (string)null, initParams);
            if (newPlant == null) { return null; }
            Plant plant = (newPlant as Plant);
            if (plant == null) { return null; }
            // Records the drawn variant; non-mushroom plants keep the initial 3.
            plant.mNumberOfShroomsPerPlant = mushroomVariety;
            plant.mSoil = soilToParentPlantTo;
            if (soilToParentPlantTo != null) { soilToParentPlantTo.SetDormant(plant.mDormant); }
            plant.UpdateSoilDampness();
            // When the planted item is not a seed item, a FlameFruit is told it was planted.
            if (!PlantHelper.IsSeed(initParams.Seed)) {
                FlameFruit seed = (initParams.Seed as FlameFruit);
                if (seed != null) { seed.NotifyPlanted(); }
            }
            return plant;
        }

        /// <summary>
        /// The plant is parented to its soil, so removing or fading the soil also removes or fades
        /// the plant.
        /// </summary>
        public static void RemoveFromWorld(Plant plant) {
            Soil soil = plant.GetSoil();
            if (soil != null) { soil.RemoveFromWorld(); }
        }

        public static void FadeOut(Plant plant) {
            Plant.FadeOut(plant, kGlobalObjectFadeTime);
        }

        public static void FadeOut(Plant plant, float fadeTime) {
            Soil soil = plant.GetSoil();
            if (soil != null) { soil.FadeOut(false, false, fadeTime); }
        }

        /// <summary>
        /// The conditional attribute drops calls to this method from builds that do not define the
        /// named symbol.
        /// </summary>
        [System.Diagnostics.Conditional("EA_DEBUG")]
        public void UpdateDebugText() { }

        /// <summary>
        /// Always call this instead of reading mSoil, which may not be filled yet.
        /// </summary>
        public Soil GetSoil() {
            CacheSoil();
            return mSoil;
        }

        /// <summary>
        /// Fills the cache only when it is empty; once set it is kept until Dispose or
        /// ImportContent clears it.
        /// </summary>
        public void CacheSoil() {
            if (mSoil == null) { mSoil = (this.Parent as Soil); }
        }

        /// <summary>
        /// Converts a quality level to a Quality band. The level is clamped, then located with a
        /// binary search over the ascending upper bounds. For example, 0.3 matches index 2 exactly
        /// and gives Quality value 3, while 0.35 is not found, gets insertion index 3 and gives
        /// value 4, so a level equal to a bound belongs to the lower band.
        /// </summary>
        public static Quality GetQuality(float qualityLevel) {
            float cleansedQualityLevel = qualityLevel;
            float qualityLevelUpperBound = GetQualityLevelUpperBound(Quality.Perfect);
            if (cleansedQualityLevel > qualityLevelUpperBound) {
                cleansedQualityLevel = qualityLevelUpperBound;
            }
            else if (cleansedQualityLevel < 0f) {
                cleansedQualityLevel = 0f;
            }
            int qualityIndex = Array.BinarySearch(Plant.kQualityLevels, cleansedQualityLevel);
            // A negative result from Array.BinarySearch is the bitwise complement of the first
            // larger element's index; -(index + 1) recovers that index.
            if (qualityIndex < 0) { qualityIndex = -(qualityIndex + 1); }
            return (Quality)(qualityIndex + 1);
        }

        /// <summary>
        /// The quality's integer value minus 1 indexes kQualityLevels, so a quality with value 3
        /// has upper bound 0.3.
        /// </summary>
        public static float GetQualityLevelUpperBound(Quality quality) {
            int qualityIndex = ((int)quality) - 1;
            return Plant.kQualityLevels[qualityIndex];
        }

        /// <summary>
        /// The lowest band starts at 0; every other band starts at the previous band's upper bound,
        /// so a quality with value 3 starts at 0.2.
        /// </summary>
        public static float GetQualityLevelLowerBound(Quality quality) {
            float qualityLevel = (quality == Quality.Horrifying) ? 0f : GetQualityLevelUpperBound(quality - 1);
            return qualityLevel;
        }

        /// <summary>
        /// Midpoint of a band between its lower and upper bounds; for a quality with value 3 this
        /// is (0.2 + 0.3) / 2 = 0.25, and for value 1 it is (0 + 0.1) / 2 = 0.05.
        /// </summary>
        public static float GetQualityLevelMedian(Quality quality) {
            int qualityIndex = ((int)quality);
            int prevQualityIndex = qualityIndex - 1;
            float prevQualityLevel = 0f;
            if (prevQualityIndex > 0) {
                int prevPrevQualityIndex = prevQualityIndex - 1;
                prevQualityLevel = Plant.kQualityLevels[prevPrevQualityIndex];
            }
            float qualityLevel = (prevQualityLevel + Plant.kQualityLevels[prevQualityIndex]) / 2f;
            return qualityLevel;
        }

        /// <summary>
        /// Without a seed or a Plantable component, the plant type is treated as known.
        /// </summary>
        public PlayerDisclosure GetPlayerKnowledgeOfPlantType() {
            if ((Seed != null) && (Seed.Plantable != null)) { return Seed.Plantable.PlayerKnowledgeOfPlantableType; }
            return PlayerDisclosure.Exposed;
        }

        public void SetPlayerKnowledgeOfPlantType(PlayerDisclosure playerKnowledge) {
            if ((Seed != null) && (Seed.Plantable != null)) { Seed.Plantable.PlayerKnowledgeOfPlantableType = playerKnowledge; }
        }

        /// <summary>
        /// Subclasses override this to change how each day's performance adds to progress.
        /// </summary>
        public virtual void UpdateGrowthProgress() {
            GrowthProgress += CalculateGrowthPerformance();
        }

        /// <summary>
        /// Daily update for lots where plants grow on their own, called by EvaluatePlantGrowth
        /// instead of the normal growth step.
        /// </summary>
        private void AutoGrow() {
            // Revive the plant and reset weeds, fertilizer and water.
            if (!Alive && !(this is DeathFlowerBush)) { SetAlive(); }
            if (HasWeeds) { HasWeeds = false; }
            if (mFertilizerDaysLeft > 0) { RemoveFertilizer(); }
            // Assigning through WaterLevel also refreshes soil dampness and health.
            WaterLevel = kInitialWaterLevel;
            GrowthProgress = 0f;
            // Resetting the evaluation time stops hours spent on an auto-grow lot from counting as
            // water decay later.
            mLastEvaluationTime = SimClock.ElapsedTime(TimeUnit.Hours);

            // The plant will "fake" the next growth state with some probability even though its actual growth progress is zero.
            if (Alive && RandomUtil.RandomChance01(kNextGrowthStateChanceForAutoGrowLots)) {
                if (mGrowthState == PlantGrowthState.Harvest) {
                    // At the Harvest growth state, the plant's harvestables are removed.
                    HarvestPlant harvestPlant = (this as HarvestPlant);
                    if (harvestPlant != null) { harvestPlant.DeleteHarvestables(); }
                }
                else {
                    // Otherwise, the plant grows to the next growth state.
                    PlantGrowthState nextGrowthState = (PlantGrowthState)((int)mGrowthState + 1);
                    SetGrowthState(nextGrowthState);
                }
            }
        }

        /// <summary>
        /// Reads the season data and flips the fall-color, leafless and dormant flags to match,
        /// returning true when a flip changes something this plant type can show. Plants in a
        /// greenhouse, sheltered indoors, or with seasons disabled lose all three flags.
        /// </summary>
        private bool UpdateSeasonalState() {
            bool hasStateChanged = false;

            // A greenhouse always shelters; otherwise only an indoor plant that SeasonsManager
            // considers sheltered counts.
            bool isShelteredFromPrecipitation = (World.IsPosInsideGreenhouse(this.Position) || (!this.IsOutside && SeasonsManager.IsShelteredFromPrecipitation(this)));
            if (SeasonsManager.Enabled && !isShelteredFromPrecipitation) {
                bool newFallColorEnabled = (SeasonsManager.TreeAutumnColorAmount > kLeavesAutumnColorThreshold);
                if (newFallColorEnabled != mFallColorState) {
                    mFallColorState = !mFallColorState;
                    // The flag flips even when the plant has no fall look, but only a plant with
                    // one reports a change.
                    hasStateChanged |= HasFallColorVisualState();
                }

                bool hasLeaflessState = HasLeaflessVisualState();
                bool newLeaflessEnabled = (SeasonsManager.TreeLeavesCoverage < kLeavesCoverageThreshold);
                if (newLeaflessEnabled != mLeaflessState) {
                    mLeaflessState = !mLeaflessState;
                    hasStateChanged |= hasLeaflessState;
                }

                bool newDormantEnabled = (SeasonsManager.FrostLevel > kDormantFrostThreshold);
                // For plants with a leafless look, dormancy also flips when it disagrees with the
                // new leafless flag: for example, a tree that loses its leaves in low frost
                // becomes dormant too.
                if ((newDormantEnabled != mDormant) || (hasLeaflessState && (newLeaflessEnabled != mDormant))) {
                    mDormant = !mDormant;
                    hasStateChanged |= HasFrostedVisualState();
                }

                // When a leafless-capable plant has a visible change and is now leafless or
                // dormant, ripe harvestables are removed.
                if (hasLeaflessState) {
                    if (hasStateChanged && (mLeaflessState || mDormant)) {
                        this.CheckForDeleteHarvestables();
                    }
                }
            }
            else if (mLeaflessState || mFallColorState || mDormant) {
                // Leaving the seasonal conditions clears every flag and always reports a change so
                // the material is reset.
                mLeaflessState = false;
                mFallColorState = false;
                mDormant = false;
                hasStateChanged = true;
            }

            return hasStateChanged;
        }

        /// <summary>
        /// Only a dormant harvest plant at the Harvest state loses its harvestables.
        /// </summary>
        private void CheckForDeleteHarvestables() {
            if (this.mDormant && (mGrowthState == PlantGrowthState.Harvest)) {
                HarvestPlant harvestPlant = (this as HarvestPlant);
                if (harvestPlant != null) { harvestPlant.DeleteHarvestables(); }
            }
        }

        /// <summary>
        /// Daily alarm handler. It updates seasonal state first so dormancy is current, then skips
        /// growth for dormant plants, plants out of the world, and auto-grow lots (which use
        /// AutoGrow). Otherwise it adds performance to progress, advances or kills the plant, rolls
        /// for weeds, applies rain or water decay, and uses up one fertilizer day.
        /// </summary>
        public void EvaluatePlantGrowth() {
            if (UpdateSeasonalState()) {
                UpdateMaterialState();
            }
            // Dormant plants skip weeds, water decay and fertilizer use as well as growth.
            if (mDormant || !this.InWorld) { return; }

            if (PlantHelper.IsLotAutoPlantGrow(LotCurrent)) {
                AutoGrow();
                return;
            }

            PlantGrowthState nextGrowthState = mGrowthState;
            if (Alive) {
                // Dead plants gain no progress and keep their state.
                UpdateGrowthProgress();
                // A plant already at Harvest stays there however high its progress climbs.
                if ((GrowthProgress >= kPerformanceMax) && (mGrowthState != PlantGrowthState.Harvest)) {
                    nextGrowthState = (PlantGrowthState)((int)mGrowthState + 1);
                }
                else if (GrowthProgress <= mPlantSpecificMinPerformence) { SetDead(); }
            }
            // A plant that dies keeps its current state, so hasGrown is false for it.
            bool hasGrown = !(mGrowthState == nextGrowthState);
            if (hasGrown) {
                SetGrowthState(nextGrowthState);
                if (nextGrowthState == PlantGrowthState.Harvest) {
                    Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson(Sims3.Gameplay.Tutorial.Lessons.GardeningSkill, null);
                }
            }

            // The weed roll only happens while the plant has no weeds; a roll at or below the
            // computed chance adds them.
            if (!HasWeeds) {
                double weedChance = GetWeedChance();
                if (weedChance > 0.0d) {
                    double weedChanceFactor = RandomGen.NextDouble();
                    if (weedChanceFactor <= weedChance) { HasWeeds = true; }
                }
            }

            // Hours since the last measurement, normally about one day because the alarm fires
            // daily.
            float elapsedTimeHours = SimClock.ElapsedTimeHours(ref mLastEvaluationTime);
            // Unsheltered plants in rain are set straight to full water instead of decaying.
            if (SeasonsManager.Enabled && (SeasonsManager.CurrentWeather == Sims3.SimIFace.Enums.Weather.Raining) && !SeasonsManager.IsShelteredFromPrecipitation(this)) {
                WaterLevel = kPerformanceMax;
            }
            else {
                // For example, a decay of 3 per hour over 24 hours takes a plant from 100 to 28,
                // still above the dry threshold of -50.
                WaterLevel -= (PlantDef.WaterDecay * elapsedTimeHours);
            }

            // Fertilizer is used up after growth, so the last fertilizer day still adds to today's
            // performance.
            DecrementFertilizer();
        }

        /// <summary>
        /// Moves the plant to a growth state and applies everything tied to it: visibility,
        /// geometry, player knowledge, maturity events, growth-change events, the harvest effect
        /// and the PostGrowthEvaluation hook.
        /// </summary>
        public void SetGrowthState(PlantGrowthState nextGrowthState) {
            // Only mushrooms use Mycelium; any other plant asked to enter it goes one state
            // further, so Planted + 1 lands on Sprout.
            if (!IsMushroom(Seed) && (nextGrowthState == PlantGrowthState.Mycelium)) { nextGrowthState = (nextGrowthState + 1); }
            // The harvest effect only belongs to the Harvest state.
            if (nextGrowthState != PlantGrowthState.Harvest) {
                this.StopVFX();
            }
            if ((nextGrowthState == PlantGrowthState.Mature) || (nextGrowthState == PlantGrowthState.Harvest)) {
                // A plant that reaches Mature or Harvest reveals its type to the player.
                if (GetPlayerKnowledgeOfPlantType() == PlayerDisclosure.Concealed) { SetPlayerKnowledgeOfPlantType(PlayerDisclosure.Exposed); }
                // The maturity event fires only on the first move into Mature or Harvest, not on
                // moves between them.
                if ((mGrowthState != PlantGrowthState.Mature) && (mGrowthState != PlantGrowthState.Harvest)) {
                    foreach (SimDescription sim in mSimsWhoHelpedGrow) {
                        if (sim.CreatedSim != null) { EventTracker.SendEvent(EventTypeId.kGrewPlantToMaturity, sim.CreatedSim, this); }
                    }
                }
            }
            if (nextGrowthState != mGrowthState) { EventTracker.SendEvent(EventTypeId.kPlantChangedGrowthState, null, this); }

            bool isNewGrowthState = !(mGrowthState == nextGrowthState);
            mGrowthState = nextGrowthState;
            // In the Planted state only the soil shows; the plant model is hidden.
            if (nextGrowthState == PlantGrowthState.Planted) { SetHiddenFlags(HiddenFlags.Model); } else { SetHiddenFlags(HiddenFlags.Nothing); }
            // Dead plants keep their geometry and their progress.
            if (Alive) {
                SetGeometryState(kGeoStateNames[(int)mGrowthState]);
                GrowthProgress = 0f;
            }
            // Mushrooms switch to a separate harvest geometry when ProductVersion.EP7 is
            // installed.
            if (GameUtils.IsInstalled(ProductVersion.EP7) && IsMushroom(Seed) && mGrowthState == PlantGrowthState.Harvest) {
                SetGeometryState("harvest");
            }
            // isNewGrowthState was captured before mGrowthState changed, so the hook learns
            // whether this call was a real change.
            PostGrowthEvaluation(isNewGrowthState);
        }

        /// <summary>
        /// Daily weed chance: the definition's base chance plus the dampness increment plus the
        /// fertilizer increment, all scaled for master planters. For example, 0.05 + 0.03 + 0.02 =
        /// 0.10, which a master planter's 0.2 multiplier lowers to 0.02. Without a definition the
        /// chance is 0.
        /// </summary>
        private double GetWeedChance() {
            double weedChance = 0.0d;
            if (PlantDef != null) {
                weedChance = PlantDef.WeedProblem;
                Soil soil = GetSoil();
                if (soil != null) {
                    SoilDampness dampness = soil.Dampness;
                    weedChance += Plant.kWeedChanceIncrementWater[(int)dampness];
                }
                if (mFertilizerDaysLeft > 0) { weedChance += Plant.kWeedChanceIncrementFertilizer; }
            }
            if (PlantedByMasterPlanter) { weedChance *= Plant.kWeedChanceReductionForMasterPlanter; }
            return weedChance;
        }

        /// <summary>
        /// The copy shares the same seed and definition objects as this plant.
        /// </summary>
        public override IGameObject Copy(bool movingOut) {
            Plant newPlant = (base.Copy(movingOut) as Plant);
            if (newPlant != null) {
                newPlant.Seed = Seed;
                newPlant.PlantDef = PlantDef;
            }
            return newPlant;
        }

        /// <summary>
        /// Daily growth performance: the base, plus the definition's bonus for the soil's dampness,
        /// plus fertilizer while days remain, reduced for weeds and multiplied for mushroom
        /// collectors. The result is clamped to kPerformanceMax above and to the plant's minimum
        /// below, and bloom wilt forces the minimum. For example, 20 + 10 + 40 = 70 with weeds
        /// gives 59.5.
        /// </summary>
        public virtual float CalculateGrowthPerformance() {
            float performance = Plant.kGrowthPerformanceBase;
            if (PlantDef != null) {
                Soil soil = GetSoil();
                if (soil != null) {
                    SoilDampness dampness = soil.Dampness;
                    performance = performance + PlantDef.PerformanceBonusFromWater[(int)dampness];
                }
            }
            // kGrowthPerformanceFertilizer scales every fertilizer value; at 1 the value is added
            // unchanged.
            if (mFertilizerDaysLeft > 0) { performance = performance + (Plant.kGrowthPerformanceFertilizer * mFertilizerValue); }

            if (HasWeeds) {
                // The weed penalty is a fraction of the total, so it also reduces negative
                // performance toward zero.
                performance = (performance * (1f - Plant.kGrowthPerformancePenaltyWeeds));
            }
            if (mIsMushroomCollector) performance *= kMushroomCollectorMultiplier;
            if (performance > Plant.kPerformanceMax) { performance = Plant.kPerformanceMax; }
            else if ((performance < mPlantSpecificMinPerformence) || HasBloomWilt) { performance = mPlantSpecificMinPerformence; }
            return performance;
        }

        /// <summary>
        /// A plant counts as fertilized exactly while fertilizer days remain.
        /// </summary>
        public bool HasFertilizer() {
            return (mFertilizerDaysLeft > 0);
        }

        /// <summary>
        /// Unfertilized plants report Invalid, which the tooltip never displays.
        /// </summary>
        public FertilizerComponent.FertilizerEffectiveness GetFertilizerEffectiveness() {
            if (!HasFertilizer()) { return FertilizerComponent.FertilizerEffectiveness.Invalid; }
            return FertilizerComponent.GetFertilizerEffectiveness(mFertilizerValue);
        }

        /// <summary>
        /// Looks up the multiplier and extra days for a fertilizer object's quality. Objects
        /// without a fertilizer component, or with a quality outside Horrifying to Perfect, get the
        /// neutral 1.0 and 0 days.
        /// </summary>
        public static void GetFertilizerQualityMultiplierAndAdditionalDays(GameObject fertilizerObject, out float multiplier, out int additionalDays) {
            multiplier = 1.0f;
            additionalDays = 0;
            if (fertilizerObject.FertilizerComp != null) {
                Quality quality = PlantHelper.GetQualityOfObject(fertilizerObject);
                if ((quality >= Quality.Horrifying) && (quality <= Quality.Perfect)) {
                    int index = ((int)quality) - 1;
                    multiplier = kFertilizerQualityMultiplier[index];
                    additionalDays = kFertilizerQualityAdditionalDays[index];
                }
            }
        }

        /// <summary>
        /// Replaces any fertilizer already present rather than adding to it, and also clears bloom
        /// wilt; the soil shows the fertilized look.
        /// </summary>
        public void ApplyFertilizer(float value, int days) {
            this.HasBloomWilt = false;
            mFertilizerValue = value;
            mFertilizerDaysLeft = days;
            GetSoil().SetFertilized();
            UpdateHealth();
        }

        /// <summary>
        /// Called once per daily evaluation; at zero days the value is cleared and the soil loses
        /// its fertilized look, and health is refreshed each time a day is used.
        /// </summary>
        public void DecrementFertilizer() {
            if (mFertilizerDaysLeft > 0) {
                mFertilizerDaysLeft--;
                if (mFertilizerDaysLeft == 0) {
                    mFertilizerValue = 0f;
                    GetSoil().SetUnFertilized();
                }
                UpdateHealth();
            }
        }

        /// <summary>
        /// Clears fertilizer immediately; AutoGrow uses it to reset plants each day.
        /// </summary>
        private void RemoveFertilizer() {
            mFertilizerDaysLeft = 0;
            mFertilizerValue = 0f;
            GetSoil().SetUnFertilized();
            UpdateHealth();
        }

        /// <summary>
        /// Routes the Sim to a ring around the object that starts kRouteRadius away, facing it, and
        /// allows only the object's own room. Returns whether the route succeeded.
        /// </summary>
        public static bool DoPlantRoute(Sim sim, IGameObject plantObj) {
            Route route = sim.CreateRoute();
            RouteDestinations.RadialRangeDestination destination = new RouteDestinations.RadialRangeDestination();
            destination.mTargetObject = plantObj;
            destination.mCenterPoint = plantObj.Position;
            destination.mfMinRadius = Plant.kRouteRadius;
            // A negative maximum radius leaves the outer edge of the range unset.
            destination.mfMaxRadius = -1f;
            destination.mfPreferredSpacing = 0.03f;
            destination.ScoreFunctionWeights[0] = 1.0f;
            destination.mFacingPreference = RouteOrientationPreference.TowardsObject;
            route.SetValidRooms(plantObj.LotCurrent.LotId, new int[] { plantObj.RoomId });
            route.AddDestination(destination);
            route.Plan();
            bool success = sim.DoRoute(route);
            return success;
        }

        /// <summary>
        /// The exit reasons added here let IsChainingPermitted move a chain on to the next plant
        /// after a route failure or a busy plant.
        /// </summary>
        public static bool DoPlantRouteAndCheckInUse(Sim sim, IGameObject plantObj) {
            if (!Plant.DoPlantRoute(sim, plantObj)) {
                sim.AddExitReason(ExitReason.RouteFailed);
                return false;
            }
            else if (plantObj.InUse) {
                sim.AddExitReason(ExitReason.ObjectInUse);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Routes to the soil, since the plant itself sits inside the soil's slot.
        /// </summary>
        public bool RouteSimToMeAndCheckInUse(Sim sim) {
            return Plant.DoPlantRouteAndCheckInUse(sim, GetSoil());
        }

        /// <summary>
        /// Watering needs a Sim whose home the plant's lot can count as, soil that is not already
        /// wet, and a living plant.
        /// </summary>
        private static bool WaterTestCommon(Plant plant, Sim actor) {
            if (!plant.GardenInteractionLotValidityTest(actor)) { return false; }

            Soil soil = plant.GetSoil();
            if ((soil == null) || (soil.Dampness == SoilDampness.Wet)) { return false; }
            if (!plant.Alive) { return false; }
            return true;
        }

        /// <summary>
        /// Used when watering as part of TendGarden, which also needs the tuned Gardening level;
        /// standalone watering uses WaterTestDisregardGardeningSkill.
        /// </summary>
        public static bool WaterTest(Plant plant, Sim actor) {
            if (!WaterTestCommon(plant, actor)) { return false; }
            if (actor.SkillManager.GetSkillLevel(SkillNames.Gardening) < WaterInteractionTuning.GetSkillLevelRequired()) { return false; }
            return true;
        }

        public static bool WaterTestDisregardGardeningSkill(Plant plant, Sim actor) {
            return Plant.WaterTestCommon(plant, actor);
        }

        /// <summary>
        /// Weeding needs weeds, a living plant and the tuned Gardening level.
        /// </summary>
        public static bool WeedTest(Plant plant, Sim actor) {
            if (!plant.HasWeeds) { return false; }
            if (!plant.Alive) { return false; }
            if (actor.SkillManager.GetSkillLevel(SkillNames.Gardening) < WeedInteractionTuning.GetSkillLevelRequired()) { return false; }
            return true;
        }

        public static bool DisposeDeadTest(Plant plant, Sim actor) {
            return !plant.Alive;
        }

        public bool DisposeAliveTest(Sim actor) {
            return (Alive);
        }

        /// <summary>
        /// True when a teen-or-older human whose home the lot can count as has any tending task to
        /// do here: watering, weeding, optimum fertilizing, harvesting, or emotional charging on
        /// crystal plants.
        /// </summary>
        public static bool TendTest(Plant plant, Sim actor) {
            if (!actor.IsHuman) {
                return false;
            }
            if (!plant.GardenInteractionLotValidityTest(actor)) { return false; }
            if (actor.SimDescription.TeenOrAbove) {
                if (WaterTest(plant, actor) || WeedTest(plant, actor) || Plant.OptimumFertilizeTest(plant, actor)) { return true; }
                HarvestPlant harvestPlant = (plant as HarvestPlant);
                if ((harvestPlant != null) && HarvestPlant.HarvestTest(harvestPlant, actor)) { return true; }
                CrystalPlant crystalPlant = (plant as CrystalPlant);
                if ((crystalPlant != null) && CrystalPlant.EmotionChargeTest(crystalPlant, actor)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Returns the first plant on the actor's home lot that passes TendTest, or null.
        /// </summary>
        public static Plant GetAPlantThatNeedsTending(Sim actor) {
            Lot lot = actor.LotHome;
            if (lot != null) {
                Plant[] plants = lot.GetObjects<Plant>();
                for (int index = 0; index < plants.Length; index++) {
                    if (TendTest(plants[index], actor)) { return plants[index]; }
                }
            }
            return null;
        }

        /// <summary>
        /// Only bots of the kind marked by IsEP11Bot can optimum fertilize, and only a living,
        /// unfertilized plant on a valid lot once they reach the fertilize skill level.
        /// </summary>
        public static bool OptimumFertilizeTest(Plant plant, Sim actor) {
            if (actor.SimDescription.IsEP11Bot && plant.Alive && !plant.HasFertilizer() && plant.GardenInteractionLotValidityTest(actor) && (actor.SkillManager.GetSkillLevel(SkillNames.Gardening) >= Plant.kFertilizeInteractionGardeningSkillLevelRequired)) { return true; }
            return false;
        }

        /// <summary>
        /// The Sim needs a home lot, and the plant's current lot must be one the Sim can treat as
        /// home.
        /// </summary>
        private bool GardenInteractionLotValidityTest(Sim sim) {
            if (sim == null) { return false; }
            Lot lot = sim.LotHome;
            if (lot == null) { return false; }
            return (LotCurrent.CanSimTreatAsHome(sim));
        }

        /// <summary>
        /// Creates the gardening animation state machine and enters the standing state; the dummy
        /// soil returned through dummyIk belongs to the caller, and every interaction here stores
        /// it and destroys it in Cleanup.
        /// </summary>
        public StateMachineClient GetStateMachine(Sim s, out Soil dummyIk) {
            StateMachineClient smc = CreateStateMachine(s, out dummyIk);
            smc.EnterState("x", "Enter Standing");
            return smc;
        }

        /// <summary>
        /// Builds the "plantMedium" state machine with the Sim, plant, soil and a hidden dummy soil
        /// as actors, and sets the plant-height parameter.
        /// </summary>
        public StateMachineClient CreateStateMachine(Sim s, out Soil dummyIk) {
            dummyIk = Soil.Create(true);
            StateMachineClient smc = StateMachineClient.Acquire(s, "plantMedium");
            // The cast of -1 sets every hidden flag, so the dummy soil is fully invisible.
            dummyIk.SetHiddenFlags(unchecked((HiddenFlags)(-1)));
            dummyIk.SetPosition(GetSoil().Position);
            // The dummy faces along the line from the Sim to the soil.
            Vector3 dir = GetSoil().Position - s.Position;
            dummyIk.SetForward(dir);
            dummyIk.AddToWorld();
            smc.SetActor("x", s);
            smc.SetActor("gardenPlantBush", this);
            smc.SetActor("gardenSoil", GetSoil());
            smc.SetActor("Dummy", dummyIk);
            PlantHeight plantHeightType;
            // A definition without a height animates as Medium.
            if (!PlantDef.GetPlantHeight(out plantHeightType)) { plantHeightType = PlantHeight.Medium; }
            smc.SetParameter("Plant Height", plantHeightType);
            return smc;
        }

        /// <summary>
        /// Returns 0 when the definition has no height.
        /// </summary>
        private uint GetFootprintHash() {
            uint footprintHash = 0u;
            PlantHeight plantHeightType;
            if (PlantDef.GetPlantHeight(out plantHeightType)) { footprintHash = Plant.sFootprintHashes[(int)plantHeightType]; }
            return footprintHash;
        }

        /// <summary>
        /// Shared disposal for dead and living plants. It creates a trash pile sized by plant
        /// height and growth state, routes the Sim to the plant, passes the point of no return,
        /// picks the pile up and tries to put it in a trash can. The owning interaction learns each
        /// step through IDisposePlantInteraction so its Cleanup can destroy the plant and keep or
        /// remove the pile. Returns true only when the trash reached a can.
        /// </summary>
        public static bool DoDispose(Sim Actor, Plant Target, InteractionInstance interaction) {
            IDisposePlantInteraction dispose = (interaction as IDisposePlantInteraction);
            if (dispose == null) { return false; }

            TrashPile trashPile = (TrashPile)GlobalFunctions.CreateObjectOutOfWorld("TrashPileOutdoor",
                null, new TrashPileInitParameters(true));
            // The interaction is told the pile first, and then the pile's own interactions are
            // taken away while it is being carried.
            dispose.SetTrashPile(trashPile);
            dispose.RemoveTrashPileInteractions();
            // A route failure returns before the point of no return, so the plant is not deleted.
            if (!Actor.RouteToObjectRadiusAndCheckInUse(Target.GetSoil(), trashPile.CarryRouteToObjectRadius)) { return false; }

            PlantHeight plantHeightType;
            if (!Target.PlantDef.GetPlantHeight(out plantHeightType)) { plantHeightType = PlantHeight.Medium; }
            int[] plantHeight = Plant.kTrashUnitsLowPlants;
            if (plantHeightType == PlantHeight.Medium) { plantHeight = Plant.kTrashUnitsMediumPlants; }
            else if (plantHeightType == PlantHeight.High) { plantHeight = Plant.kTrashUnitsHighPlants; }
            // For example, a medium-height plant at the fourth state (Growing) turns into 12 trash
            // units.
            int trashUnits = plantHeight[(int)Target.GrowthState];
            trashPile.TrashUnits = trashUnits;

            // The pile starts invisible; TrashPileHelper.EventCallback fades it in as the plant
            // fades out.
            trashPile.SetOpacity(0f, 0f);
            trashPile.SetGeometryState("Large");
            trashPile.AddToWorld();
            trashPile.SetPosition(Target.Position);

            // From here on, Cleanup destroys the plant whatever the outcome of the pick-up and
            // trash can steps.
            dispose.ReachedPlantDeletePointOfNoReturn();
            interaction.StandardEntry();
            interaction.BeginCommodityUpdates();
            // TrashPileHelper handles the animation event that swaps the plant for the trash bag.
            if (!CarrySystem.PickUp(Actor, trashPile as ICustomCarryable, new SacsEventHandler(new TrashPileHelper(Target, trashPile).EventCallback), 101u)) {
                interaction.EndCommodityUpdates(false);
                interaction.StandardExit();
                return false;
            }

            // The plant's and soil's footprints are disabled once the pile is picked up, so the
            // spot stops blocking routing.
            uint footprintHash = Target.GetFootprintHash();
            Target.DisableFootprint(footprintHash);
            Target.GetSoil().DisableFootprint(1478897068u);

            bool placeInTrashCanFailure = !TrashPile.PutHeldTrashInCan(interaction, true, 1);
            dispose.SetTrashPilePlaceInTrashCanFailure(placeInTrashCanFailure);

            // Commodity updates only count as successful if the Sim has put the trash in the trash can.
            interaction.EndCommodityUpdates(!placeInTrashCanFailure);

            interaction.StandardExit();

            return (!placeInTrashCanFailure);
        }

        /// <summary>
        /// Shared Cleanup for the dispose interactions: destroys the plant if the point of no
        /// return was reached. A pile left in the world after a failed trash can attempt gets its
        /// interactions back; any other pile is destroyed.
        /// </summary>
        public static void DisposeInteractionCleanup(InteractionInstance inst, ref TrashPile mTrashPile, ref List<InteractionObjectPair> mTrashPileInteractions, bool mPlantDeletePointOfNoReturn, bool mTrashPilePlaceInTrashCanFailure) {
            if (inst.Target != null) { if (mPlantDeletePointOfNoReturn) { inst.DestroyObject(inst.Target); } }
            if (mTrashPile != null) {
                if (mTrashPilePlaceInTrashCanFailure && mTrashPile.InWorld) { mTrashPile.AddInteractionList(mTrashPileInteractions); } else { mTrashPile.Destroy(); }
                mTrashPile = null;
            }
            if (mTrashPileInteractions != null) { mTrashPileInteractions.Clear(); mTrashPileInteractions = null; }
        }

        /// <summary>
        /// Lets this plant fall to kBotanicalBossMinPerformence before dying instead of
        /// kPerformanceMin.
        /// </summary>
        public void PlantedByBotanicalBoss() {
            mPlantSpecificMinPerformence = kBotanicalBossMinPerformence;
        }

        /// <summary>
        /// Water time scales with how far the water level is below 100 on a 200-point range: level
        /// -100 needs the full time, level 50 needs a quarter, and level 100 gives 0, which callers
        /// replace with 1.
        /// </summary>
        public float GetWaterDuration(Sim sim) {
            float percentLeft = ((kPerformanceMax - WaterLevel) / 200.0f);
            return WaterInteractionTuning.GetDuration(sim, percentLeft);
        }

        /// <summary>
        /// Weeding always takes the full skill-based time.
        /// </summary>
        public float GetWeedDuration(Sim sim) {
            return WeedInteractionTuning.GetDuration(sim, 1.0f);
        }

        public float GetOptimumFertilizeDuration(Sim sim) {
            return Plant.kOptimumFertilizeDuration;
        }

        /// <summary>
        /// Implemented by TendGarden so each wrapped task can report how long it ran;
        /// ConfigureInteraction uses these values to size and resume the combined progress bar.
        /// </summary>
        public interface ITendGarden {
            float WaterTimeSpent { set; }
            float WeedTimeSpent { set; }
            float HarvestTimeSpent { set; }
            float OptimumFertilizeTimeSpent { set; }
            float EmotionalChargeTimeSpent { set; }
        }

        /// <summary>
        /// Lets each wrapped interaction name the ITendGarden setter its time should go to.
        /// </summary>
        public delegate void UpdateTendGardenTimeSpentDelegate(ITendGarden tendGardenInteraction, float timeSpent);

        /// <summary>
        /// Re-sizes the TendGarden stage after a wrapped task has configured itself.
        /// </summary>
        protected static void TryConfigureTendGardenInteraction(InteractionInstance ii) {
            if (ii is ITendGarden) { ii.ConfigureInteraction(); }
        }

        /// <summary>
        /// Starts this interaction's stages and, when running under TendGarden, the TendGarden
        /// stage too, so its progress bar advances along with the task.
        /// </summary>
        protected static void StartStagesForTendableInteraction(InteractionInstance ii) {
            ii.StartStages();
            InteractionInstance tendGardenInteraction = ii.InstanceActor.CurrentInteraction;
            if (tendGardenInteraction is ITendGarden) { tendGardenInteraction.StartStages(); }
        }

        /// <summary>
        /// Pauses the TendGarden stage after a task's loop so the combined bar does not keep
        /// advancing between tasks.
        /// </summary>
        protected static void PauseTendGardenInteractionStage(InteractionInstance ii) {
            if (ii is ITendGarden) {
                TimedStage stage = (ii.ActiveStage as TimedStage);
                if (stage != null) { stage.Pause(); }
            }
        }

        /// <summary>
        /// Records how long the wrapped interaction's active stage ran, total time minus time left,
        /// into the TendGarden interaction through the given setter.
        /// </summary>
        protected static void UpdateTendGardenTimeSpent(InteractionInstance ii, UpdateTendGardenTimeSpentDelegate updateTimeSpentDelegate) {
            ITendGarden tendGardenInteraction = (ii.InstanceActor.CurrentInteraction as ITendGarden);
            if (tendGardenInteraction != null) {
                float actualTimeSpent = 0f;
                if (ii.ActiveStage != null) { actualTimeSpent = ii.ActiveStage.TotalTime() - ii.ActiveStage.TimeRemaining(ii); }
                updateTimeSpentDelegate(tendGardenInteraction, actualTimeSpent);
            }
        }

        /// <summary>
        /// The Planted state shows a dirt plot. Other states show the plant model in its mature
        /// geometry with the dead, wilted or healthy material.
        /// </summary>
        public override ThumbnailKey GetThumbnailKey() {
            if (this.GrowthState == PlantGrowthState.Planted) {
                return new ThumbnailKey(UIUtils.GetModelResourceKey("dirtPlot"), ThumbnailSize.Medium);
            }
            uint geoStateHash = ResourceUtils.HashString32("mature");
            uint materialStateHash;
            if (!mAlive) { materialStateHash = ResourceUtils.HashString32("Dead"); }
            else if (GetHealth() == PlantHealth.Wilted) { materialStateHash = ResourceUtils.HashString32("Wilted"); }
            else { materialStateHash = ResourceUtils.HashString32(GetHealthyMaterialStateName()); }
            PlantDef.GetModelKey(out ResourceKey modelKey);
            return new ThumbnailKey(modelKey, ThumbnailSize.Medium, geoStateHash, materialStateHash);
        }

        /// <summary>
        /// Null Sims and Sims already listed are ignored.
        /// </summary>
        public void AddSimWhoHelpedGrow(Sim s) {
            if ((s != null) && !mSimsWhoHelpedGrow.Contains(s.SimDescription)) {
                mSimsWhoHelpedGrow.Add(s.SimDescription);
            }
        }

        /// <summary>
        /// Revives, clears weeds, fertilizes with the reviving-rain values and waters to the Master
        /// Farmer level, in that order, so health is refreshed after each step.
        /// </summary>
        public void OnRevivingRain() {
            if (!mAlive) { SetAlive(); }
            HasWeeds = false;
            ApplyFertilizer(kRevivingRainFertilizerAmount, kRevivingRainFertilizerDays);
            WaterLevel = kMasterFarmerMaxWaterLevel;
        }

        /// <summary>
        /// Persistable handler for the disposal pick-up animation event; it holds the plant and the
        /// pile.
        /// </summary>
        [Persistable]
        internal class TrashPileHelper {
            private Plant mTarget;
            private TrashPile mTrashPile;

            /// <summary>
            /// Parameterless constructor for the persistence system.
            /// </summary>
            private TrashPileHelper() { }

            public TrashPileHelper(Plant target, TrashPile trashPile) {
                mTarget = target;
                mTrashPile = trashPile;
            }

            /// <summary>
            /// On the animation event the plant fades out, the pile switches to its bag form and
            /// fades in.
            /// </summary>
            public void EventCallback(StateMachineClient sender, IEvent evt) {
                Plant.FadeOut(mTarget);
                mTrashPile.EventCallbackSwitchToBag(sender, evt);
                mTrashPile.FadeIn();
            }
        }

        /// <summary>
        /// Test signature shared by the gardening tests, used to find the next plant in a chain.
        /// </summary>
        public delegate bool GardeningInteractionTest(Plant plant, Sim actor);

        /// <summary>
        /// Lets TendGarden run a gardening interaction inline: turn off its chaining, run it, read
        /// its motive changes and clean it up.
        /// </summary>
        [PersistableAttribute]
        public interface IChainableGardeningInteraction {
            bool EnableChaining { set; }

            bool RunInteraction();

            List<MotiveDelta> MotiveDeltas { get; }

            InteractionObjectPair GetInteractionObjectPair();

            void Cleanup();
        }

        /// <summary>
        /// Steps DoDispose reports back to its interaction so that interaction's Cleanup knows what
        /// to destroy.
        /// </summary>
        [PersistableAttribute]
        public interface IDisposePlantInteraction {
            void SetTrashPile(TrashPile trashPile);

            void RemoveTrashPileInteractions();

            void ReachedPlantDeletePointOfNoReturn();

            void SetTrashPilePlaceInTrashCanFailure(bool trashPilePlaceInTrashCanFailure);
        }

        /// <summary>
        /// Base for gardening interactions that, after finishing, queue the same interaction on the
        /// nearest other plant on the lot that still passes a test. IgnorePlants is copied along
        /// the chain so each plant is visited once.
        /// </summary>
        public abstract class ChainableGardeningInteraction<PlantType> : Interaction<Sim, PlantType>, IChainableGardeningInteraction where PlantType : Plant {
            /// <summary>
            /// Plants already handled in this chain; each new link receives a copy of the list plus
            /// its own target.
            /// </summary>
            public List<PlantType> IgnorePlants = new List<PlantType>();

            protected bool mEnableChaining = true;

            private GardeningInteractionTest mTestFunction;

            public bool EnableChaining { set { mEnableChaining = value; } }

            public InteractionObjectPair GetInteractionObjectPair() { return InteractionObjectPair; }

            public virtual void AfterCleanup() { }
            /// <summary>
            /// Clears the ignore list before calling the AfterCleanup hook and the base cleanup.
            /// </summary>
            public override void Cleanup() {
                if (IgnorePlants != null) {
                    IgnorePlants.Clear();
                    IgnorePlants = null;
                }
                AfterCleanup();
                base.Cleanup();
            }

            /// <summary>
            /// The chain continues unless chaining is off or the player cancelled: after a success,
            /// when no exit reason was set, or when the reasons include the RouteFailed |
            /// ObjectInUse mask, so one unreachable or busy plant doesn't stop the rest.
            /// </summary>
            protected bool IsChainingPermitted(bool previousInteractionSuccessful) {
                bool chainingPermitted = mEnableChaining && (!Actor.HasExitReason(ExitReason.CancelExternal)) && (previousInteractionSuccessful || (!Actor.HasExitReason()) || Actor.HasExitReason(ExitReason.RouteFailed | ExitReason.ObjectInUse));
                return chainingPermitted;
            }

            /// <summary>
            /// The test is stored in a field because CanGardenPlant, the filter passed to the lot
            /// query, has no other way to reach it.
            /// </summary>
            protected List<PlantType> GetPlantsThatNeedGardening(GardeningInteractionTest gardenTest, Lot lot) {
                mTestFunction = gardenTest;
                List<PlantType> plants = lot.GetObjects<PlantType>(CanGardenPlant);
                return plants;
            }

            /// <summary>
            /// Creates the next link on the closest qualifying plant with this interaction's
            /// priority and autonomy, and pushes it as a continuation of the current one. Returns
            /// false when no plant qualifies.
            /// </summary>
            protected bool PushNextInteractionInChain(InteractionDefinition interactionDef, GardeningInteractionTest gardenTest, Lot lot) {
                List<PlantType> plants = GetPlantsThatNeedGardening(gardenTest, lot);
                if (plants.Count <= 0) { return false; }

                PlantType closestPlant = GlobalFunctions.GetClosestObject<PlantType>(plants, Actor);
                if (closestPlant == null) { return false; }

                ChainableGardeningInteraction<PlantType> nextTendGardenInteraction = (interactionDef.CreateInstance(closestPlant, Actor, GetPriority(), Autonomous, CancellableByPlayer) as ChainableGardeningInteraction<PlantType>);
                if (nextTendGardenInteraction == null) { return false; }

                nextTendGardenInteraction.IgnorePlants = new List<PlantType>(this.IgnorePlants);
                Actor.InteractionQueue.PushAsContinuation(nextTendGardenInteraction, true);
                return true;
            }

            /// <summary>
            /// Skips the current target, plants out of the world, plants failing the test and
            /// plants already handled.
            /// </summary>
            private bool CanGardenPlant(PlantType p) {
                bool canGarden = (p != Target && p.InWorld && mTestFunction(p, Actor) && !IgnorePlants.Contains(p));
                return canGarden;
            }

            /// <summary>
            /// Gardening interactions never fulfil the garden dream.
            /// </summary>
            protected override void AddExcludedDreams(ICollection<Sims3.Gameplay.DreamsAndPromises.DreamNames> excludedDreams) {
                base.AddExcludedDreams(excludedDreams);
                excludedDreams.Add(Sims3.Gameplay.DreamsAndPromises.DreamNames.garden);
            }
        }

        /// <summary>
        /// Waters the plant, raising its water level gradually over the loop, and chains to other
        /// dry plants on the lot.
        /// </summary>
        public sealed class WaterPlant : ChainableGardeningInteraction<Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Plant, WaterPlant> {
                /// <summary>
                /// Standalone watering ignores the skill requirement; a dormant plant greys the
                /// option out with a tooltip.
                /// </summary>
                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (!Plant.WaterTestDisregardGardeningSkill(target, a)) { return false; }
                    if (target.mDormant) {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening:DormantPlant", new object[0]));
                        return false;
                    }
                    return true;
                }
            }

            /// <summary>
            /// A duration of 0 (a plant at full water) is replaced with 1 minute so the stage has a
            /// length.
            /// </summary>
            public override void ConfigureInteraction() {
                float duration = Target.GetWaterDuration(Actor);
                if (duration == 0f) { duration = 1.0f; }
                TimedStage stage = new TimedStage(GetInteractionName(), duration, false, true, true);
                base.Stages = new List<Stage>(new Stage[] { stage });
            }

            private Soil mDummyIk;
            private const string kWaterSoundName = "garden_water_lp";
            private ObjectSound mWateringSound;

            public override void Cleanup() {
                if (mDummyIk != null) {
                    mDummyIk.Destroy();
                    mDummyIk = null;
                }
                this.StopWateringSound(null, null);
                base.Cleanup();
            }

            /// <summary>
            /// Routes, re-tests, sizes the stage, and waters; then chains to the next plant using
            /// the skill-checked test when tending, or the skill-free one otherwise.
            /// </summary>
            protected override bool Run() {
                bool success = false;
                bool isTend = (Actor.CurrentInteraction is ITendGarden);
                if (Target.RouteSimToMeAndCheckInUse(Actor)) {
                    // When run inside TendGarden, the actor's current interaction is the
                    // TendGarden instance, so the stricter skill test applies.
                    if (isTend ? Plant.WaterTest(Target, Actor) : Plant.WaterTestDisregardGardeningSkill(Target, Actor)) {
                        ConfigureInteraction();
                        Plant.TryConfigureTendGardenInteraction(Actor.CurrentInteraction);
                        // Standalone watering gives the Sim the Gardening skill if it lacks one,
                        // so the skill lookups in DoWater find it.
                        if (!isTend) { Actor.SkillManager.AddElement(SkillNames.Gardening); }
                        success = DoWater();
                    }
                }
                if (IsChainingPermitted(success)) {
                    IgnorePlants.Add(Target);
                    if (isTend) {
                        PushNextInteractionInChain(Singleton, new GardeningInteractionTest(Plant.WaterTest), Target.LotCurrent);
                    }
                    else {
                        PushNextInteractionInChain(Singleton, new GardeningInteractionTest(Plant.WaterTestDisregardGardeningSkill), Target.LotCurrent);
                    }
                }
                return success;
            }

            /// <summary>
            /// Plays the water loop while blending the water level from its start value to the
            /// target over the stage duration, then grants skill points, events and buffs.
            /// </summary>
            private bool DoWater() {
                StandardEntry();
                BeginCommodityUpdates();
                Soil soil;
                // The state machine's dummy soil is kept so Cleanup can destroy it.
                mCurrentStateMachine = Target.GetStateMachine(Actor, out soil);
                if (mCurrentStateMachine == null) {
                    EndCommodityUpdates(false);
                    StandardExit();
                }
                mDummyIk = soil;
                // The animation's script events start and stop the looping water sound.
                AddOneShotScriptEventHandler(1001u, new SacsEventHandler(this.StartWateringSound));
                AddOneShotScriptEventHandler(1002u, new SacsEventHandler(this.StopWateringSound));
                mCurrentStateMachine.RequestState("x", "Loop Water");
                // Starts this stage and, when tending, the TendGarden stage.
                Plant.StartStagesForTendableInteraction(this);

                float duration = Target.GetWaterDuration(Actor);
                if (duration == 0f) { duration = 1.0f; }
                // The starting level is captured once so the blend below is linear from it.
                float startingWaterLevel = Target.WaterLevel;
                float targetWaterLevel = Plant.kPerformanceMax;

                // Master Farmers water to a higher level (which lasts longer).
                Sims3.Gameplay.Skills.Gardening gardening = Actor.SkillManager.GetSkill<Sims3.Gameplay.Skills.Gardening>(SkillNames.Gardening);
                if (gardening.IsMasterFarmer()) {
                    targetWaterLevel = Plant.kMasterFarmerMaxWaterLevel;
                }

                Target.AddSimWhoHelpedGrow(Actor);
                Actor.BuffManager.AddElement(BuffNames.ReplenishingTheEarth, Origin.FromGardening, Sims3.SimIFace.ProductVersion.EP2, TraitNames.EnvironmentallyConscious);
                EventTracker.SendEvent(EventTypeId.kWateredPlant, Actor, Target);

                // t is the fraction of the duration elapsed: watering from 20 to 100 over 10
                // minutes gives 60 after 5 minutes. The loop ends by itself once the elapsed time
                // passes the duration.
                bool stillGardening = DoLoop(ExitReason.Default, delegate(StateMachineClient unused, LoopData ld) {
                    float t = ld.mLifeTime / duration;
                    Target.WaterLevel = (t * targetWaterLevel) + ((1f - t) * startingWaterLevel);
                    if (Target.WaterLevel > targetWaterLevel) { Target.WaterLevel = targetWaterLevel; }
                    if (ld.mLifeTime > duration) { Actor.AddExitReason(ExitReason.Finished); }
                }, null);
                // The TendGarden bar stops here so it doesn't run on during the exit animation.
                Plant.PauseTendGardenInteractionStage(Actor.CurrentInteraction);

                // A loop that ended without being cancelled always leaves the plant at the full
                // target, even if the last frame fell short.
                if (stillGardening && (Target.WaterLevel < targetWaterLevel)) { Target.WaterLevel = targetWaterLevel; }

                int plantLevel = gardening.SkillLevel;
                int skillDiffMax = Target.PlantDef.GetSkillDifficulty();
                // Skill points are given only while the Sim's level is at or below the plant's
                // skill difficulty, and the gain is clamped to that level.
                if (stillGardening && (plantLevel <= skillDiffMax)) {
                    float skillPoints = Sims3.Gameplay.Skills.Gardening.WaterSkillPoints[plantLevel];

                    // Fairy Sims with the fairy version of the skill get a multiplied gain.
                    if (Actor.SimDescription.IsFairy && Actor.SkillManager.GetElement(SkillNames.Gardening).IsFairySkill()) {
                        skillPoints *= Skill.SkillLevelBumpMultiplierForFairies;
                    }

                    gardening.AddSkillPointsLevelClamped(skillPoints, skillDiffMax);
                }

                if (mCurrentStateMachine != null) {
                    mCurrentStateMachine.RequestState("x", "Exit Standing");
                }
                EventTracker.SendEvent(EventTypeId.kGardened, Actor);
                EndCommodityUpdates(true);
                StandardExit();

                // Records this task's time into TendGarden so its bar can resume from here.
                Plant.UpdateTendGardenTimeSpent(this, SetWaterTimeSpent);
                if (Target is ForbiddenFruitTree) { Target.QualityLevel += kQualityLevelToChangeOnWatering; }
                return stillGardening;
            }

            public static void SetWaterTimeSpent(ITendGarden tendGardenInteraction, float timeSpent) {
                tendGardenInteraction.WaterTimeSpent = timeSpent;
            }

            private void StartWateringSound(StateMachineClient sender, IEvent evt) {
                if (mWateringSound == null) {
                    mWateringSound = new ObjectSound(Target.ObjectId, kWaterSoundName);
                    mWateringSound.StartLoop();
                }
            }

            private void StopWateringSound(StateMachineClient sender, IEvent evt) {
                if (mWateringSound != null) {
                    mWateringSound.Stop();
                    mWateringSound.Dispose();
                    mWateringSound = null;
                }
            }
        }

        /// <summary>
        /// Removes weeds from the plant and chains to other weedy plants on the lot.
        /// </summary>
        public sealed class WeedPlant : ChainableGardeningInteraction<Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Plant, WeedPlant> {
                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return target.GardenInteractionLotValidityTest(a) && Plant.WeedTest(target, a);
                }
            }

            public override void ConfigureInteraction() {
                float duration = Target.GetWeedDuration(Actor);
                TimedStage stage = new TimedStage(GetInteractionName(), duration, false, true, true);
                base.Stages = new List<Stage>(new Stage[] { stage });
            }

            private Soil mDummyIk;

            public override void Cleanup() {
                if (mDummyIk != null) {
                    mDummyIk.Destroy();
                    mDummyIk = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// The weed test is repeated after routing because the plant may have changed while the
            /// Sim walked.
            /// </summary>
            protected override bool Run() {
                bool success = false;
                if (Target.RouteSimToMeAndCheckInUse(Actor) && Plant.WeedTest(Target, Actor)) {
                    ConfigureInteraction();
                    Plant.TryConfigureTendGardenInteraction(Actor.CurrentInteraction);
                    success = DoWeed();
                }

                if (IsChainingPermitted(success)) {
                    IgnorePlants.Add(Target);
                    PushNextInteractionInChain(Singleton, new GardeningInteractionTest(Plant.WeedTest), Target.LotCurrent);
                }
                return success;
            }

            /// <summary>
            /// Plays the weed loop for the stage time; weeds are cleared and credit granted only if
            /// the loop was not cancelled.
            /// </summary>
            private bool DoWeed() {
                StandardEntry();
                BeginCommodityUpdates();
                Soil soil;
                StateMachineClient smc = Target.GetStateMachine(Actor, out soil);
                mDummyIk = soil;
                if (smc != null) {
                    smc.RequestState("x", "Loop Weed");
                }
                Plant.StartStagesForTendableInteraction(this);
                bool stillGardening = DoLoop(ExitReason.Default);
                Plant.PauseTendGardenInteractionStage(Actor.CurrentInteraction);

                // Skill points depend on the level read here, before any gain, and are capped at
                // the plant's difficulty.
                if (stillGardening) {
                    Target.AddSimWhoHelpedGrow(Actor);
                    Target.HasWeeds = false;
                    int plantLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Gardening);
                    int skillDiffMax = Target.PlantDef.GetSkillDifficulty();
                    Actor.BuffManager.AddElement(BuffNames.ReplenishingTheEarth, Origin.FromGardening, Sims3.SimIFace.ProductVersion.EP2, TraitNames.EnvironmentallyConscious);
                    EventTracker.SendEvent(EventTypeId.kWeededPlant, Actor, Target);

                    if (plantLevel <= skillDiffMax) {
                        float skillPoints = Sims3.Gameplay.Skills.Gardening.WeedSkillPoints[plantLevel];
                        if (Actor.SimDescription.IsFairy && Actor.SkillManager.GetElement(SkillNames.Gardening).IsFairySkill()) {
                            skillPoints *= Skill.SkillLevelBumpMultiplierForFairies;
                        }
                        Actor.SkillManager.AddSkillPointsLevelClamped(SkillNames.Gardening, skillPoints, skillDiffMax);
                    }
                }

                if (smc != null) {
                    smc.RequestState("x", "Exit Standing");
                }
                // The commodity update succeeds only if the weeding finished.
                EndCommodityUpdates(stillGardening);
                StandardExit();
                EventTracker.SendEvent(EventTypeId.kGardened, Actor);

                Plant.UpdateTendGardenTimeSpent(this, SetWeedTimeSpent);
                if (Target is ForbiddenFruitTree) { Target.QualityLevel += kQualityLevelToChangeOnWeeding; }
                return stillGardening;
            }

            public static void SetWeedTimeSpent(ITendGarden tendGardenInteraction, float timeSpent) {
                tendGardenInteraction.WeedTimeSpent = timeSpent;
            }
        }

        /// <summary>
        /// Throws away a dead plant and chains through the other dead plants on the lot.
        /// </summary>
        private sealed class DisposeDeadPlant : ChainableGardeningInteraction<Plant>, IDisposePlantInteraction {
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, Plant, DisposeDeadPlant> {
                protected override string GetInteractionName(Sim actor, Plant target, InteractionObjectPair iop) {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/Plant/DisposeAllDeadPlants:DisposeAllDeadPlants", new object[0]);
                }

                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    // The plant must also be one this Sim can service.
                    if (!target.IsServiceableBySim(a)) { return false; }
                    return target.GardenInteractionLotValidityTest(a) && Plant.DisposeDeadTest(target, a);
                }
            }

            private TrashPile mTrashPile;
            private bool mPlantDeletePointOfNoReturn;
            private bool mTrashPilePlaceInTrashCanFailure;
            private List<InteractionObjectPair> mTrashPileInteractions;

            public override void Cleanup() {
                Plant.DisposeInteractionCleanup(this, ref mTrashPile, ref mTrashPileInteractions, mPlantDeletePointOfNoReturn, mTrashPilePlaceInTrashCanFailure);
                base.Cleanup();
            }

            public void SetTrashPile(TrashPile trashPile) {
                mTrashPile = trashPile;
            }

            /// <summary>
            /// The pile's interactions are kept so Cleanup can give them back if the pile is left
            /// on the ground.
            /// </summary>
            public void RemoveTrashPileInteractions() {
                mTrashPileInteractions = new List<InteractionObjectPair>(mTrashPile.Interactions);
                mTrashPile.Interactions.Clear();
            }

            public void ReachedPlantDeletePointOfNoReturn() {
                mPlantDeletePointOfNoReturn = true;
            }

            public void SetTrashPilePlaceInTrashCanFailure(bool trashPilePlaceInTrashCanFailure) {
                mTrashPilePlaceInTrashCanFailure = trashPilePlaceInTrashCanFailure;
            }

            protected override bool Run() {
                // The lot is read before disposal, since the chain search needs it and the target
                // is destroyed in Cleanup.
                Lot my_lot = Target.LotCurrent;
                bool success = Plant.DoDispose(Actor, Target, this);
                if (IsChainingPermitted(success)) {
                    if (Target != null) { IgnorePlants.Add(Target); }
                    PushNextInteractionInChain(Singleton, new GardeningInteractionTest(Plant.DisposeDeadTest), my_lot);
                }
                return success;
            }

            /// <summary>
            /// Once the target is gone, the queue icon shows the carried trash pile instead.
            /// </summary>
            public override ThumbnailKey GetIconKey() {
                if ((Target == null) && (mTrashPile != null)) { return mTrashPile.GetThumbnailKey(); }
                return base.GetIconKey();
            }
        }

        /// <summary>
        /// Throws away a living plant; it shares DoDispose with the dead-plant version but does not
        /// chain.
        /// </summary>
        private sealed class DisposeAlivePlant : Interaction<Sim, Plant>, IDisposePlantInteraction {
            public static readonly InteractionDefinition Singleton = new Definition();

            private const string sLocalizationKey = "Gameplay/Objects/Gardening/Plant/DisposeAlivePlant";

            private sealed class Definition : InteractionDefinition<Sim, Plant, DisposeAlivePlant> {
                protected override string GetInteractionName(Sim a, Plant target, InteractionObjectPair interaction) {
                    return LocalizeString("DisposeAlivePlant");
                }

                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return target.GardenInteractionLotValidityTest(a) && target.DisposeAliveTest(a);
                }
            }

            private TrashPile mTrashPile;
            private bool mPlantDeletePointOfNoReturn;
            private bool mTrashPilePlaceInTrashCanFailure;
            private List<InteractionObjectPair> mTrashPileInteractions;

            private static string LocalizeString(string name, params object[] parameters) {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/Plant/DisposeAlivePlant:" + name, parameters);
            }

            public override void Cleanup() {
                Plant.DisposeInteractionCleanup(this, ref mTrashPile, ref mTrashPileInteractions, mPlantDeletePointOfNoReturn, mTrashPilePlaceInTrashCanFailure);
                base.Cleanup();
            }

            public void SetTrashPile(TrashPile trashPile) {
                mTrashPile = trashPile;
            }

            public void RemoveTrashPileInteractions() {
                mTrashPileInteractions = new List<InteractionObjectPair>(mTrashPile.Interactions);
                // The interactions are copied before they are removed so Cleanup can restore them.
                mTrashPile.RemoveAllInteractions();
            }

            public void ReachedPlantDeletePointOfNoReturn() {
                mPlantDeletePointOfNoReturn = true;
            }

            public void SetTrashPilePlaceInTrashCanFailure(bool trashPilePlaceInTrashCanFailure) {
                mTrashPilePlaceInTrashCanFailure = trashPilePlaceInTrashCanFailure;
            }

            protected override bool Run() {
                return Plant.DoDispose(Actor, Target, this);
            }

            public override ThumbnailKey GetIconKey() {
                if ((Target == null) && (mTrashPile != null)) { return mTrashPile.GetThumbnailKey(); }
                return base.GetIconKey();
            }
        }

        /// <summary>
        /// Player-facing fertilize choice: lists the fertilizers in the actor's inventory in a
        /// picker, then reserves the chosen one and queues DoFertilize to apply it.
        /// </summary>
        public sealed class FertilizePlant : ImmediateInteraction<Sim, Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private const string sLocalizationKey = "Gameplay/Objects/Gardening/FertilizePlant";

            private sealed class Definition : InteractionDefinition<Sim, Plant, FertilizePlant> {
                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return Plant.FertilizePlant.FertilizeTest(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// One row per distinct catalog name and effectiveness, so identical fertilizers
                /// appear once; a single row with a no-fertilizer message is shown when the
                /// inventory has none.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows) {
                    NumSelectableRows = 1;
                    headers = new List<ObjectPicker.HeaderInfo>();
                    listObjs = new List<ObjectPicker.TabInfo>();
                    headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Fertilizer", "Ui/Caption/ObjectPicker:FertilizerTooltip", 170));
                    headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:FertilizerEffectiveness", "Ui/Caption/ObjectPicker:FertilizerEffectivenessTooltip"));
                    List<GameObject> availableFertilizer = parameters.Actor.Inventory.FindAll<GameObject>(true, Plant.FertilizePlant.IsFertilizerAvailable);
                    List<ObjectPicker.RowInfo> rows = new List<ObjectPicker.RowInfo>();
                    ObjectPicker.RowInfo item = null;
                    // The empty row carries no object, so picking it selects nothing.
                    if ((availableFertilizer == null) || (availableFertilizer.Count <= 0)) {
                        List<ObjectPicker.ColumnInfo> emptyColumns = new List<ObjectPicker.ColumnInfo>();
                        emptyColumns.Add(new ObjectPicker.ThumbAndTextColumn("", Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening:NoFertilizer", new object[0])));
                        emptyColumns.Add(new ObjectPicker.TextColumn(""));
                        item = new ObjectPicker.RowInfo(null, emptyColumns);
                        rows.Add(item);
                    }
                    // Keeps the first object found for each name-and-effectiveness pair.
                    Dictionary<Pair<string, FertilizerComponent.FertilizerEffectiveness>, GameObject> uniqueTypeToRecipeDictionary = new Dictionary<Pair<string, FertilizerComponent.FertilizerEffectiveness>, GameObject>();
                    foreach (GameObject fertilizer in availableFertilizer) {
                        FertilizerComponent.FertilizerEffectiveness fertilizerEffectiveness = FertilizerComponent.GetFertilizerEffectiveness(fertilizer);
                        Pair<string, FertilizerComponent.FertilizerEffectiveness> key = new Pair<string, FertilizerComponent.FertilizerEffectiveness>(fertilizer.CatalogName, fertilizerEffectiveness);
                        if (!uniqueTypeToRecipeDictionary.ContainsKey(key)) { uniqueTypeToRecipeDictionary[key] = fertilizer; }
                    }
                    foreach (KeyValuePair<Pair<string, FertilizerComponent.FertilizerEffectiveness>, GameObject> pair in uniqueTypeToRecipeDictionary) {
                        GameObject unusedObject = pair.Value;
                        List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();
                        columns.Add(new ObjectPicker.ThumbAndTextColumn(unusedObject.GetThumbnailKey(), unusedObject.GetLocalizedName()));
                        string text = "";
                        FertilizerComponent.FertilizerEffectiveness key = pair.Key.Second;
                        if (key != FertilizerComponent.FertilizerEffectiveness.Invalid) { text = FertilizerComponent.GetLocalizedFertilizerEffectiveness(key); }
                        columns.Add(new ObjectPicker.TextColumn(text));
                        // The effectiveness column sorts by the fertilizer's numeric effectiveness
                        // value rather than its text.
                        columns[1].SortValue = (int)FertilizerComponent.GetFertilizerEffectivenessValue(unusedObject);
                        item = new ObjectPicker.RowInfo(unusedObject, columns);
                        rows.Add(item);
                    }
                    ObjectPicker.TabInfo tab = new ObjectPicker.TabInfo("Coupon", Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/ObjectPicker:FertilizerTab", new object[0]), rows);
                    listObjs.Add(tab);
                }
            }

            private static string LocalizeString(string name, params object[] parameters) {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/FertilizePlant:" + name, parameters);
            }

            /// <summary>
            /// Only living, unfertilized plants can take fertilizer.
            /// </summary>
            public static bool CanBeFertilized(Plant testPlant) {
                return testPlant.Alive && !testPlant.HasFertilizer();
            }

            public static bool CanActorFertilize(Plant plant, Sim actor) {
                return (plant.GardenInteractionLotValidityTest(actor) && CanBeFertilized(plant) && (actor.SkillManager.GetSkillLevel(SkillNames.Gardening) >= Plant.kFertilizeInteractionGardeningSkillLevelRequired));
            }

            /// <summary>
            /// Bots of the kind marked by IsEP11Bot use OptimumFertilizePlant instead. For other
            /// Sims, a dormant plant or an empty fertilizer inventory greys out the option with an
            /// explaining tooltip.
            /// </summary>
            public static bool FertilizeTest(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                if (!a.SimDescription.IsEP11Bot && CanActorFertilize(target, a)) {
                    if (target.mDormant) {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening:DormantPlant", new object[0]));
                        return false;
                    }
                    if (!SimHasFertilizer(a)) {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("NeedFertilizer", a));
                        return false;
                    }
                    return true;
                }
                return false;
            }

            public static bool SimHasFertilizer(Sim a) {
                return a.Inventory.Find<IGameObject>(Plant.FertilizePlant.IsFertilizerAvailable, a) != null;
            }

            public static bool IsFertilizer(IGameObject obj) {
                return (obj.FertilizerComp != null);
            }

            /// <summary>
            /// customData is the Sim whose inventory is searched; fertilizer that Sim has already
            /// reserved is treated as unavailable.
            /// </summary>
            public static bool IsFertilizerAvailable(IGameObject obj, object customData) {
                if (!IsFertilizer(obj)) { return false; }

                Sim s = (customData as Sim);
                if ((s != null) && s.Inventory.GetInUse(obj)) { return false; }
                return true;
            }

            /// <summary>
            /// Marks the object in use so a second fertilize interaction can't pick the same item.
            /// </summary>
            public static bool ReserveFertilizerInInventory(Sim actor, GameObject fertilizerObj) {
                return actor.Inventory.SetInUse(fertilizerObj);
            }

            /// <summary>
            /// Turns the picker choice into a DoFertilize with the reserved object.
            /// DoFertilize.Cleanup releases the reservation and, once consumed, destroys the item.
            /// </summary>
            protected override bool Run() {
                GameObject fertilizerObject = (GetSelectedObject() as GameObject);
                if (fertilizerObject == null) { return false; }
                if (!ReserveFertilizerInInventory(Actor, fertilizerObject)) { return false; }

                DoFertilize actualFertilize = (Plant.DoFertilize.Singleton.CreateInstance(Target, Actor, mPriority, Autonomous, true) as DoFertilize);
                if ((actualFertilize == null) && !Actor.Inventory.SetNotInUse(fertilizerObject)) { return false; }

                actualFertilize.FertilizerObject = fertilizerObject;

                // Chaining is turned off, so a single chosen fertilizer fertilizes only this
                // plant.
                actualFertilize.EnableChaining = false;
                Actor.InteractionQueue.Add(actualFertilize);
                return true;
            }

        }

        /// <summary>
        /// Bot-only fertilizing that needs no item: applies kOptimumFertilizerValue for
        /// kOptimumFertilizerDays and chains to other unfertilized plants.
        /// </summary>
        public sealed class OptimumFertilizePlant : ChainableGardeningInteraction<Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Plant, OptimumFertilizePlant> {
                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (!Plant.OptimumFertilizeTest(target, a)) { return false; }
                    if (target.mDormant) {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening:DormantPlant", new object[0]));
                        return false;
                    }
                    return true;
                }
            }

            public override void ConfigureInteraction() {
                float duration = Target.GetOptimumFertilizeDuration(Actor);
                if (duration == 0f) { duration = 1.0f; }
                TimedStage stage = new TimedStage(GetInteractionName(), duration, false, true, true);
                base.Stages = new List<Stage>(new Stage[] { stage });
            }

            private Soil mDummyIk;

            public override void Cleanup() {
                if (mDummyIk != null) {
                    mDummyIk.Destroy();
                    mDummyIk = null;
                }
                base.Cleanup();
            }

            protected override bool Run() {
                bool success = false;
                bool isTend = (Actor.CurrentInteraction is ITendGarden);
                if (Target.RouteSimToMeAndCheckInUse(Actor) && Plant.OptimumFertilizeTest(Target, Actor)) {
                    ConfigureInteraction();
                    Plant.TryConfigureTendGardenInteraction(Actor.CurrentInteraction);
                    if (!isTend) { Actor.SkillManager.AddElement(SkillNames.Gardening); }
                    success = this.DoFertilize();
                }

                if (IsChainingPermitted(success)) {
                    IgnorePlants.Add(Target);
                    PushNextInteractionInChain(Singleton, new GardeningInteractionTest(Plant.OptimumFertilizeTest), Target.LotCurrent);
                }
                return success;
            }

            /// <summary>
            /// Plays the fertilize animation, applies the fixed optimum fertilizer, grants capped
            /// skill points and records the time for TendGarden; it always returns true.
            /// </summary>
            private bool DoFertilize() {
                StandardEntry();
                BeginCommodityUpdates();
                Soil soil;
                mCurrentStateMachine = Target.GetStateMachine(Actor, out soil);
                if (mCurrentStateMachine == null) {
                    EndCommodityUpdates(false);
                    StandardExit();
                }
                mDummyIk = soil;

                Sims3.Gameplay.Skills.Gardening gardening = Actor.SkillManager.GetSkill<Sims3.Gameplay.Skills.Gardening>(SkillNames.Gardening);
                mCurrentStateMachine.RequestState("x", "Fertilize");
                Plant.StartStagesForTendableInteraction(this);

                float duration = Target.GetOptimumFertilizeDuration(Actor);
                if (duration == 0f) { duration = 1.0f; }

                Target.AddSimWhoHelpedGrow(Actor);
                Actor.BuffManager.AddElement(BuffNames.ReplenishingTheEarth, Origin.FromGardening, Sims3.SimIFace.ProductVersion.EP2, TraitNames.EnvironmentallyConscious);
                EventTracker.SendEvent(EventTypeId.kFertilizedPlant, Actor, Target);

                Plant.PauseTendGardenInteractionStage(Actor.CurrentInteraction);
                // ApplyFertilizer replaces any current fertilizer; the test only lets unfertilized
                // plants through.
                Target.ApplyFertilizer(Plant.kOptimumFertilizerValue, Plant.kOptimumFertilizerDays);

                int plantLevel = gardening.SkillLevel;
                int skillDiffMax = Target.PlantDef.GetSkillDifficulty();
                if (plantLevel <= skillDiffMax) {
                    float skillPoints = Sims3.Gameplay.Skills.Gardening.FertilizeSkillPoints[plantLevel];

                    if (Actor.SimDescription.IsFairy && Actor.SkillManager.GetElement(SkillNames.Gardening).IsFairySkill()) {
                        skillPoints *= Skill.SkillLevelBumpMultiplierForFairies;
                    }

                    gardening.AddSkillPointsLevelClamped(skillPoints, skillDiffMax);
                }

                if (mCurrentStateMachine != null) {
                    mCurrentStateMachine.RequestState("x", "Exit Standing");
                }
                EventTracker.SendEvent(EventTypeId.kGardened, Actor);
                EndCommodityUpdates(true);
                StandardExit();

                Plant.UpdateTendGardenTimeSpent(this, SetOptimumFertilizeTimeSpent);
                return true;
            }

            public static void SetOptimumFertilizeTimeSpent(ITendGarden tendGardenInteraction, float timeSpent) {
                tendGardenInteraction.OptimumFertilizeTimeSpent = timeSpent;
            }
        }

        /// <summary>
        /// Applies a fertilizer item from the inventory. The plain Singleton is only created by
        /// FertilizePlant.Run with FertilizerObject already reserved; SingletonFertilizeAll, the
        /// one registered on plants, picks the most effective fertilizer itself and chains across
        /// the lot.
        /// </summary>
        private sealed class DoFertilize : ChainableGardeningInteraction<Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            public static readonly InteractionDefinition SingletonFertilizeAll = new DefinitionFertilizeAll();

            /// <summary>
            /// The item being applied; it stays reserved in the inventory until Cleanup or until it
            /// is consumed.
            /// </summary>
            public GameObject FertilizerObject;

            private sealed class Definition : InteractionDefinition<Sim, Plant, DoFertilize> {
                protected override string GetInteractionName(Sim actor, Plant target, InteractionObjectPair iop) {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening:FertilizePlant", new object[0]);
                }

                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return FertilizePlant.CanBeFertilized(target);
                }
            }

            /// <summary>
            /// Fertilize-all is offered only when the normal fertilize test passes and the actor
            /// holds at least one effective fertilizer.
            /// </summary>
            private sealed class DefinitionFertilizeAll : InteractionDefinition<Sim, Plant, DoFertilize> {
                protected override string GetInteractionName(Sim actor, Plant target, InteractionObjectPair iop) {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening:FertilizePlantAll", new object[0]);
                }

                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (FertilizePlant.FertilizeTest(a, target, isAutonomous, ref greyedOutTooltipCallback)) {
                        if (Plant.DoFertilize.HasEffectiveFertilizer(a)) { return true; }
                    }
                    return false;
                }
            }

            private Soil mDummyIk;

            /// <summary>
            /// Set once the item has left the inventory, so Cleanup destroys it.
            /// </summary>
            private bool mDestroyFertilizer;

            /// <summary>
            /// Set when the unicorn fertilizer replaced this plant, so AfterCleanup destroys the
            /// old one.
            /// </summary>
            private bool mTurnIntoMagicFruit;

            /// <summary>
            /// Releases a reservation the run did not use, then destroys a consumed item, in that
            /// order.
            /// </summary>
            public override void Cleanup() {
                if (mDummyIk != null) {
                    mDummyIk.Destroy();
                    mDummyIk = null;
                }
                Inventory inventory = Actor.Inventory;
                if ((inventory != null) && inventory.Contains(FertilizerObject) && inventory.GetInUse(FertilizerObject)) { inventory.SetNotInUse(FertilizerObject); }
                if (mDestroyFertilizer && (FertilizerObject != null)) {
                    FertilizerObject.Destroy();
                    FertilizerObject = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Gets the fertilizer, routes, applies it to a plant that can still be fertilized, and
            /// then either chains to the next plant while effective fertilizer remains or tells the
            /// player when unfertilized plants are left with none to use.
            /// </summary>
            protected override bool Run() {
                // Fertilize-all chooses and reserves its own item; the single version needs the
                // item FertilizePlant reserved.
                if (InteractionDefinition is DoFertilize.DefinitionFertilizeAll) {
                    if (!ChooseAndReserveBestFertilizer()) { return false; }
                }
                else if ((FertilizerObject == null) || !Actor.Inventory.GetInUse(FertilizerObject)) { return false; }

                bool success = false;
                if (Target.RouteSimToMeAndCheckInUse(Actor) && FertilizePlant.CanBeFertilized(Target)) {
                    StandardEntry();
                    Soil soil;
                    mCurrentStateMachine = Target.GetStateMachine(Actor, out soil);
                    mDummyIk = soil;
                    BeginCommodityUpdates();
                    if (mCurrentStateMachine != null) {
                        mCurrentStateMachine.RequestState("x", "Fertilize");
                    }
                    // Fertilizer is applied only if the item could be released and removed from
                    // the inventory, so the same item can't be used twice.
                    if (Actor.Inventory.SetNotInUse(FertilizerObject) && Actor.Inventory.TryToRemove(FertilizerObject)) {
                        mDestroyFertilizer = true;

                        FertilizerComponent fertilizerComponent = FertilizerObject.FertilizerComp;
                        Sims3.Gameplay.Skills.Gardening gardening = Actor.SkillManager.GetSkill<Sims3.Gameplay.Skills.Gardening>(SkillNames.Gardening);
                        int fertilizerDays = fertilizerComponent.FertilizerDays;
                        if (gardening.IsMasterFarmer()) { fertilizerDays += Plant.kMasterFarmerBonusFertilizerDays; }
                        float fertilizerValue = fertilizerComponent.FertilizerValue;

                        float fertilizerQualityMultiplier;
                        int additionalFertilizerDays;
                        Plant.GetFertilizerQualityMultiplierAndAdditionalDays(FertilizerObject, out fertilizerQualityMultiplier, out additionalFertilizerDays);
                        fertilizerDays += additionalFertilizerDays;
                        // For example, a fertilizer with 3 days and value 30 used by a Master
                        // Farmer, with a quality mapping to the last table entry, lasts 3 + 2 + 2
                        // = 7 days at 30 × 2.0 = 60. At least one day is always applied.
                        if (fertilizerDays < 1) { fertilizerDays = 1; }

                        Target.ApplyFertilizer((fertilizerQualityMultiplier * fertilizerValue), fertilizerDays);
                        Actor.BuffManager.AddElement(BuffNames.ReplenishingTheEarth, Origin.FromGardening, Sims3.SimIFace.ProductVersion.EP2, TraitNames.EnvironmentallyConscious);
                        EventTracker.SendEvent(new FertilizePlantEvent(EventTypeId.kFertilizedPlant, Actor, Target, FertilizerObject));

                        int plantLevel = gardening.SkillLevel;
                        int skillDiffMax = Target.PlantDef.GetSkillDifficulty();
                        if (plantLevel <= skillDiffMax) {
                            float skillPoints = Sims3.Gameplay.Skills.Gardening.FertilizeSkillPoints[plantLevel];

                            if (Actor.SimDescription.IsFairy && Actor.SkillManager.GetElement(SkillNames.Gardening).IsFairySkill()) {
                                skillPoints *= Skill.SkillLevelBumpMultiplierForFairies;
                            }

                            gardening.AddSkillPointsLevelClamped(skillPoints, skillDiffMax);
                        }
                    }

                    // Unicorn fertilizer has a chance to replace any plant not at Harvest with a
                    // Lifefruit plant.
                    if ((FertilizerObject is UnicornFertilizer) && (Target.GrowthState != PlantGrowthState.Harvest) && RandomUtil.RandomChance01(OccultUnicorn.ChanceForLifeFruit)) {
                        mTurnIntoMagicFruit = true;
                        // The old plant and its soil leave the world now and are destroyed in
                        // AfterCleanup, which also lets Dispose remove its seed.
                        Target.FadeOut(false, false);
                        Plant.RemoveFromWorld(Target);

                        Soil soil2 = (GlobalFunctions.CreateObjectOutOfWorld("GardenSoil") as Soil);
                        soil2.AddToWorld();
                        soil2.SetOwnerLot(Actor.LotHome);
                        soil2.SetPlanted();
                        soil2.SetPosition(Target.Position);
                        soil2.SetForward(Target.ForwardVector);

                        Ingredient seed = Ingredient.Create(IngredientData.NameToDataMap["Lifefruit"]);
                        Plant plant = Plant.CreatePlantFromSeed(seed, soil2, Actor);
                        // The new plant keeps the old plant's growth state and water level.
                        plant.SetGrowthState(Target.GrowthState);
                        plant.WaterLevel = Target.WaterLevel;
                        plant.UpdateHealth();
                        // The new plant keeps the seed as its Seed (OnCreation), so it is not destroyed.
                    }

                    if (mCurrentStateMachine != null) {
                        mCurrentStateMachine.RequestState("x", "Exit Standing");
                    }
                    EventTracker.SendEvent(EventTypeId.kGardened, Actor);
                    EndCommodityUpdates(true);
                    StandardExit();

                    success = true;
                }

                // With effective fertilizer left, the chain moves to the next plant the actor may
                // fertilize; otherwise the player is told only if such plants remain.
                if (IsChainingPermitted(success)) {
                    if (FertilizePlant.SimHasFertilizer(Actor) && HasEffectiveFertilizer(Actor)) {
                        IgnorePlants.Add(Target);
                        PushNextInteractionInChain(SingletonFertilizeAll, new GardeningInteractionTest(FertilizePlant.CanActorFertilize), Target.LotCurrent);
                    }
                    else {
                        List<Plant> plantsThatNeedFertilizing = GetPlantsThatNeedGardening(new GardeningInteractionTest(FertilizePlant.CanActorFertilize), Target.LotCurrent);
                        if (plantsThatNeedFertilizing.Count > 0) {
                            string message = Sims3.Gameplay.Utilities.Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Gardening:FertilizeAllItemTypeGoneTNS", Actor);
                            Actor.ShowTNSIfSelectable(message, Sims3.UI.StyledNotification.NotificationStyle.kGameMessageNegative);
                        }
                    }
                }
                return success;
            }

            /// <summary>
            /// Destroys the replaced plant after the interaction finishes with its target.
            /// </summary>
            public override void AfterCleanup() {
                if (mTurnIntoMagicFruit) { Target.Destroy(); }
                base.AfterCleanup();
            }

            /// <summary>
            /// Comparison for List.Sort that orders by effectiveness value, highest first.
            /// </summary>
            private int ByFertilizerEffectiveness(IGameObject a, IGameObject b) {
                int fEffectivenessA = (int)FertilizerComponent.GetFertilizerEffectivenessValue(a as GameObject);
                int fEffectivenessB = (int)FertilizerComponent.GetFertilizerEffectivenessValue(b as GameObject);
                return fEffectivenessB - fEffectivenessA;
            }

            /// <summary>
            /// Invalid and Deadly fertilizers are never chosen automatically.
            /// </summary>
            private static bool IsEffectiveFertilizer(IGameObject obj) {
                FertilizerComponent.FertilizerEffectiveness effectiveness = FertilizerComponent.GetFertilizerEffectiveness(obj as GameObject);
                return ((effectiveness != FertilizerComponent.FertilizerEffectiveness.Invalid) && (effectiveness != FertilizerComponent.FertilizerEffectiveness.Deadly));
            }

            /// <summary>
            /// Looks only at the top item of each inventory stack.
            /// </summary>
            private static bool HasEffectiveFertilizer(Sim sim) {
                List<IGameObject> stackItems = sim.Inventory.GetTopStackItems(true);
                foreach (IGameObject stackItem in stackItems) {
                    if (FertilizePlant.IsFertilizer(stackItem) && DoFertilize.IsEffectiveFertilizer(stackItem)) { return true; }
                }
                return false;
            }

            /// <summary>
            /// Picks the most effective usable fertilizer from the stack tops and reserves it;
            /// fails when none exist or the reservation fails.
            /// </summary>
            private bool ChooseAndReserveBestFertilizer() {
                List<IGameObject> stackItems = Actor.Inventory.GetTopStackItems(true);
                List<IGameObject> availableFertilizer = new List<IGameObject>();
                foreach (IGameObject stackItem in stackItems) {
                    if (FertilizePlant.IsFertilizer(stackItem) && DoFertilize.IsEffectiveFertilizer(stackItem)) { availableFertilizer.Add(stackItem); }
                }
                if (availableFertilizer.Count <= 0) { return false; }
                availableFertilizer.Sort(ByFertilizerEffectiveness);
                FertilizerObject = (availableFertilizer[0] as GameObject);
                if (!FertilizePlant.ReserveFertilizerInInventory(Actor, FertilizerObject)) { return false; }
                return true;
            }
        }

        /// <summary>
        /// Green Thumb revival of a dead plant: the outcome is rolled up front, and the animation
        /// event applies it; a failed revive fades the plant out and destroys it.
        /// </summary>
        private sealed class RevivePlant : Interaction<Sim, Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private const string kReviveVfxName = "plantReviveGlowFx";

            private const string kReviveLowVfxName = "plantReviveGlowLowFx";

            private bool reviveSuccess;

            private Soil mDummyIk;

            private VisualEffect mVfx;

            /// <summary>
            /// Animation event handler that starts the glow only on success.
            /// </summary>
            public void ScriptEventHandlerReviveVfx(StateMachineClient sender, IEvent evt) {
                if (reviveSuccess) { StartReviveVfx(); }
            }

            /// <summary>
            /// Animation event handler that revives the plant on success or fades it out on
            /// failure.
            /// </summary>
            public void ScriptEventHandlerRevive(StateMachineClient sender, IEvent evt) {
                if (reviveSuccess) { Target.SetAlive(); } else { Plant.FadeOut(Target); }
            }

            private void StartReviveVfx() {
                if (Target != null) {
                    PlantDefinition plantDef = Target.PlantDef;
                    PlantHeight plantHeightType;
                    if ((plantDef != null) && plantDef.GetPlantHeight(out plantHeightType)) {
                        Soil soil = Target.GetSoil();
                        if (soil != null) {
                            // Low plants use the low glow effect.
                            string vfxName = ((plantHeightType == PlantHeight.Low) ? kReviveLowVfxName : kReviveVfxName);
                            mVfx = VisualEffect.Create(vfxName);
                            mVfx.ParentTo(soil, Soil.FXJoints.Dirt);
                            mVfx.Start();
                        }
                    }
                }
            }

            private void StopReviveVfx() {
                if (mVfx != null) {
                    mVfx.Stop();
                    mVfx.Dispose();
                    mVfx = null;
                }
            }

            public override void Cleanup() {
                StopReviveVfx();
                if (mDummyIk != null) {
                    mDummyIk.Destroy();
                    mDummyIk = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Routes first and gives up if the plant came back to life meanwhile; then rolls the
            /// outcome, plays the matching animation and, on failure, destroys the plant after
            /// exit.
            /// </summary>
            protected override bool Run() {
                if (!Target.RouteSimToMeAndCheckInUse(Actor)) { return false; }
                if (Target.Alive) { 
                    Actor.AddExitReason(ExitReason.FailedToStart); 
                    return false; 
                }
                StandardEntry();
                BeginCommodityUpdates();

                Soil soil;
                mCurrentStateMachine = Target.GetStateMachine(Actor, out soil);
                mDummyIk = soil;
                if (mCurrentStateMachine == null) {
                    EndCommodityUpdates(false);
                    StandardExit();
                    return false;
                }

                // kReviveSuccessChance is a percentage, so 90 means 9 in 10 revives succeed.
                reviveSuccess = RandomUtil.RandomChance(Plant.kReviveSuccessChance);
                AddOneShotScriptEventHandler(102u, new SacsEventHandler(this.ScriptEventHandlerRevive));
                if (reviveSuccess) {
                    Target.HasBloomWilt = false;
                    AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.ScriptEventHandlerReviveVfx));
                    AnimateSim("Revive Success");
                    Actor.BuffManager.AddElement(BuffNames.ReplenishingTheEarth, Origin.FromGardening, Sims3.SimIFace.ProductVersion.EP2, TraitNames.EnvironmentallyConscious);
                }
                else { AnimateSim("Revive Failure"); }
                if (mCurrentStateMachine != null) { AnimateSim("Exit Standing"); }
                EventTracker.SendEvent(EventTypeId.kGardened, Actor);
                EndCommodityUpdates(reviveSuccess);
                StandardExit();

                // A failed revive is permanent: the plant is destroyed after the interaction
                // exits.
                if (!reviveSuccess) { DestroyObject(Target); }
                ActiveTopic.AddToSim(Actor, "Revived Plant");
                return (reviveSuccess);
            }

            /// <summary>
            /// Offered only to Green Thumb Sims, for dead plants on a valid lot, excluding barren
            /// harvest plants.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Plant, RevivePlant> {
                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (!target.GardenInteractionLotValidityTest(a)) { return false; }
                    if (target.Alive) { return false; }
                    if (!a.TraitManager.HasElement(TraitNames.GreenThumb)) { return false; }
                    HarvestPlant harvestTarget = (target as HarvestPlant);
                    if ((harvestTarget != null) && harvestTarget.Barren) { return false; }
                    return true;
                }
            }
        }

        /// <summary>
        /// Timed chat with a plant for Green Thumb Sims and teen-or-older fairies; it lasts
        /// kGreenThumbTalkToPlantTime minutes unless cancelled.
        /// </summary>
        private sealed class TalkToPlant : Interaction<Sim, Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Plant, TalkToPlant>, IHasTraitIcon {
                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    // The target must be alive and past Planted, and plant Sims use PlantSocial
                    // instead.
                    if (a.TraitManager.HasElement(TraitNames.GreenThumb) || ((a.SimDescription != null) && a.SimDescription.IsFairy && a.SimDescription.TeenOrAbove)) {
                        if (target.Alive && (target.GrowthState != PlantGrowthState.Planted)) { return !a.SimDescription.IsPlantSim; }
                    }
                    return false;
                }

                public ResourceKey GetTraitIcon(Sim actor, GameObject target) {
                    if (actor.SimDescription.IsFairy) {
                        return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(Sims3.SimIFace.ProductVersion.EP7));
                    }
                    return ResourceKey.kInvalidResourceKey;
                }
            }

            private Soil mDummyIk;

            public override void ConfigureInteraction() {
                // The stage length is fixed and does not depend on skill.
                TimedStage stage = new TimedStage(GetInteractionName(), Plant.GreenThumbTalkToPlantTime, false, true, false);
                base.Stages = new List<Stage>(new Stage[] { stage });
            }

            public override void Cleanup() {
                if (mDummyIk != null) {
                    mDummyIk.Destroy();
                    mDummyIk = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// The loop runs until the stage ends or the Sim is interrupted, and success reflects
            /// that.
            /// </summary>
            protected override bool Run() {
                if (!Target.RouteSimToMeAndCheckInUse(Actor)) { return false; }
                StandardEntry();
                BeginCommodityUpdates();
                StartStages();
                Soil soil;
                StateMachineClient smc = Target.GetStateMachine(Actor, out soil);
                mDummyIk = soil;
                if (smc != null) {
                    smc.RequestState("x", "Loop Talk");
                }
                Actor.BuffManager.AddElement(BuffNames.ReplenishingTheEarth, Origin.FromGardening, Sims3.SimIFace.ProductVersion.EP2, TraitNames.EnvironmentallyConscious);
                bool success = DoLoop(ExitReason.Default);
                if (smc != null) {
                    smc.RequestState("x", "Exit Standing");
                }
                EventTracker.SendEvent(EventTypeId.kGardened, Actor);
                EndCommodityUpdates(success);
                StandardExit();
                return success;
            }
        }

        /// <summary>
        /// Plant-Sim conversation with a plant: the Sim and the plant each show a speech balloon
        /// picked at random by social type, and the interaction lasts while the plant's balloon is
        /// shown.
        /// </summary>
        private sealed class PlantSocial : Interaction<Sim, Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private const string sLocalizationKey = "Gameplay/Objects/Gardening/Plant/PlantSocial";

            /// <summary>
            /// Balloon manager attached to the plant; ConversationLoop watches it to know when the
            /// exchange is over.
            /// </summary>
            private ThoughtBalloonManager mThoughtBalloonManager;

            [Tunable]
            [TunableComment("Compliment Thought Balloons")]
            private static string[] kPlantComplimentThoughtBalloons = new string[] { "balloon_moodlet_brightenedDay" };
            [Tunable]
            [TunableComment("Compliment Thought Balloons for Sim")]
            private static string[] kSimComplimentThoughtBalloons = new string[] { "ep9_balloon_plant_sim_compliment_1", "ep9_balloon_plant_sim_compliment_2", "ep9_balloon_plant_sim_compliment_3", "ep9_balloon_plant_sim_compliment_4" };
            [Tunable]
            [TunableComment("Flirt Thought Balloons")]
            private static string[] kPlantFlirtThoughtBalloons = new string[] { "balloon_moodlet_myLove" };
            [Tunable]
            [TunableComment("Flirt Thought Balloons for Sim")]
            private static string[] kSimFlirtThoughtBalloons = new string[] { "ep9_balloon_plant_sim_get_to_know_1", "ep9_balloon_plant_sim_get_to_know_2", "ep9_balloon_plant_sim_get_to_know_3", "ep9_balloon_plant_sim_get_to_know_4", "ep9_balloon_plant_sim_get_to_know_5" };
            [Tunable]
            [TunableComment("Insult Thought Balloons")]
            private static string[] kPlantInsultThoughtBalloons = new string[] { "balloon_moodlet_enemy" };
            [Tunable]
            [TunableComment("Insult Thought Balloons for Sim")]
            private static string[] kSimInsultThoughtBalloons = new string[] { "ep9_balloon_plant_sim_mother_is_an_acorn_1", "ep9_balloon_plant_sim_mother_is_an_acorn_2", "ep9_balloon_plant_sim_mother_is_an_acorn_3", "ep9_balloon_plant_sim_mother_is_an_acorn_4" };
            [Tunable]
            [TunableComment("Normal Thought Balloons")]
            private static string[] kPlantNormalThoughtBalloons = new string[] { "balloon_moodlet_coldShower", "balloon_moodlet_enjoyingSolitude", "balloon_moodlet_feelingLucky", "balloon_moodlet_inspired" };
            [Tunable]
            [TunableComment("Normal Thought Balloons for Sim")]
            private static string[] kSimNormalThoughtBalloons = new string[] { "ep9_balloon_plant_sim_ask_about_day_1", "ep9_balloon_plant_sim_ask_about_day_2", "ep9_balloon_plant_sim_ask_about_day_3", "ep9_balloon_plant_sim_ask_about_day_4", "ep9_balloon_plant_sim_ask_about_day_5" };
            /// <summary>
            /// Name of the animation state machine acquired in Run.
            /// </summary>
            private static string kPlantSocialJazz = "PlantInteraction";

            /// <summary>
            /// The first five values are the menu entries; NumPlantSocialTypes only counts them.
            /// </summary>
            private enum PlantSocialTypes {
                Compliment,
                Insulting,
                Flirt,
                AskAboutDay,
                GetToKnow,
                NumPlantSocialTypes
            }

            private static string LocalizeString(string name, params object[] parameters) {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/Plant/PlantSocial:" + name, parameters);
            }

            private sealed class Definition : InteractionDefinition<Sim, Plant, PlantSocial>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon {
                private PlantSocialTypes mSocialType;

                public PlantSocialTypes SocialType {
                    get {
                        return this.mSocialType;
                    }
                }

                public Definition() { }

                public Definition(PlantSocialTypes type) {
                    this.mSocialType = type;
                }

                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (a.SimDescription.IsPlantSim && target.Alive && (target.GrowthState != PlantGrowthState.Planted)) { return true; }
                    return false;
                }

                public override string[] GetPath(bool isFemale) {
                    return new string[] { LocalizeString("PlantSocial") + Localization.Ellipsis };
                }

                protected override string GetInteractionName(Sim actor, Plant target, InteractionObjectPair iop) {
                    switch (mSocialType) {
                        case PlantSocialTypes.AskAboutDay: return LocalizeString("AskAboutDay");
                        case PlantSocialTypes.Compliment: return LocalizeString("Compliment");
                        case PlantSocialTypes.Flirt: return LocalizeString("Flirt");
                        case PlantSocialTypes.GetToKnow: return LocalizeString("GetToKnow");
                        case PlantSocialTypes.Insulting: return LocalizeString("Insulting");
                    }
                    return string.Empty;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Plant target, List<InteractionObjectPair> results) {
                    // Adds one menu entry per social type, values 0 to 4, each with its own
                    // Definition instance that carries the type.
                    for (int i = 0; i < 5; i++) {
                        Definition definition = new Definition((PlantSocialTypes)i);
                        results.Add(new InteractionObjectPair(definition, target));
                    }
                }

                public InteractionVisualTypes GetVisualType {
                    get {
                        return InteractionVisualTypes.Trait;
                    }
                }

                public ResourceKey GetTraitIcon(Sim actor, GameObject target) {
                    return ResourceKey.CreatePNGKey("trait_PlantSim_s", ResourceUtils.ProductVersionToGroupId(Sims3.SimIFace.ProductVersion.EP9));
                }

                public ResourceKey GetPathIcon(Sim actor, GameObject target) {
                    return ResourceKey.CreatePNGKey("trait_PlantSim_s", ResourceUtils.ProductVersionToGroupId(Sims3.SimIFace.ProductVersion.EP9));
                }
            }

            /// <summary>
            /// Updates the plant's balloon each frame and ends the loop once no balloon is left.
            /// </summary>
            private void ConversationLoop(StateMachineClient smc, InteractionInstance.LoopData loopData) {
                if ((mThoughtBalloonManager != null) && mThoughtBalloonManager.HasBallon) {
                    mThoughtBalloonManager.Update(loopData.mDeltaTime);
                }
                else { Actor.AddExitReason(ExitReason.CanceledByScript); }
            }

            private void ShowThoughtBubble(string bubbleName) {
                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(bubbleName);
                data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                Actor.ThoughtBalloonManager.ShowBalloon(data);
            }

            protected override bool Run() {
                if (!Target.RouteSimToMeAndCheckInUse(Actor)) { return false; }
                StandardEntry();
                BeginCommodityUpdates();
                StartStages();
                AcquireStateMachine(kPlantSocialJazz);
                SetActor("x", Actor);
                EnterState("x", "Enter");
                mThoughtBalloonManager = new ThoughtBalloonManager(Target);
                Definition definition = (InteractionDefinition as Definition);
                string plantBubble = string.Empty;
                string simBubble = string.Empty;
                // Ask-about-day and get-to-know use the same normal balloon sets and animation.
                switch (definition.SocialType) {
                    case PlantSocialTypes.AskAboutDay:
                    case PlantSocialTypes.GetToKnow:
                        simBubble = RandomUtil.GetRandomObjectFromList(kSimNormalThoughtBalloons);
                        ShowThoughtBubble(simBubble);
                        plantBubble = RandomUtil.GetRandomObjectFromList(kPlantNormalThoughtBalloons);
                        AnimateSim("NormalLoop");
                        break;

                    case PlantSocialTypes.Compliment:
                        simBubble = RandomUtil.GetRandomObjectFromList(kSimComplimentThoughtBalloons);
                        ShowThoughtBubble(simBubble);
                        plantBubble = RandomUtil.GetRandomObjectFromList(kPlantComplimentThoughtBalloons);
                        AnimateSim("Compliment");
                        break;

                    case PlantSocialTypes.Flirt:
                        simBubble = RandomUtil.GetRandomObjectFromList(kSimFlirtThoughtBalloons);
                        ShowThoughtBubble(simBubble);
                        plantBubble = RandomUtil.GetRandomObjectFromList(kPlantFlirtThoughtBalloons);
                        AnimateSim("Flirt");
                        break;

                    case PlantSocialTypes.Insulting:
                        simBubble = RandomUtil.GetRandomObjectFromList(kSimInsultThoughtBalloons);
                        ShowThoughtBubble(simBubble);
                        plantBubble = RandomUtil.GetRandomObjectFromList(kPlantInsultThoughtBalloons);
                        AnimateSim("Insult");
                        break;
                }
                // The plant's balloon is shown after the Sim's, starting the exchange the loop
                // waits on.
                if ((mThoughtBalloonManager != null) && !string.IsNullOrEmpty(plantBubble)) {
                    ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(plantBubble);
                    data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                    mThoughtBalloonManager.ShowBalloon(data);
                }
                // The loop ends when ConversationLoop sets CanceledByScript, which is also the
                // reason it was told to stop on.
                bool finished = DoLoop(ExitReason.CanceledByScript, new InteractionInstance.InsideLoopFunction(this.ConversationLoop), mCurrentStateMachine);
                AnimateSim("NormalExit");
                EndCommodityUpdates(finished);
                StandardExit();
                if (mThoughtBalloonManager != null) {
                    mThoughtBalloonManager.Dispose();
                    mThoughtBalloonManager = null;
                }
                EventTracker.SendEvent(EventTypeId.kTalkToPlant, Actor);
                return finished;
            }

            public override void Cleanup() {
                if (mThoughtBalloonManager != null) {
                    mThoughtBalloonManager.Dispose();
                    mThoughtBalloonManager = null;
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Sim walks to within kViewDistanceMin to kViewDistanceMax of a mature or harvest-state
        /// plant and reacts to its quality.
        /// </summary>
        private sealed class ViewPlant : Interaction<Sim, Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private const string sLocalizationKey = "Gameplay/Objects/Gardening/Plant/ViewPlant";

            private sealed class Definition : InteractionDefinition<Sim, Plant, ViewPlant> {
                protected override string GetInteractionName(Sim a, Plant target, InteractionObjectPair interaction) {
                    return LocalizeString("ViewPlant");
                }

                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return ((target.GrowthState == PlantGrowthState.Mature) || (target.GrowthState == PlantGrowthState.Harvest));
                }
            }

            private static string LocalizeString(string name, params object[] parameters) {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/Plant/ViewPlant:" + name, parameters);
            }

            protected override bool Run() {
                if (!Actor.RouteToPointRadialRange(Target.Position, Plant.kViewDistanceMin, Plant.kViewDistanceMax)) { return false; }
                BeginCommodityUpdates();
                // Plants below quality level 0.3 make the Sim recoil; all others draw the joyful
                // reaction.
                if (Target.QualityLevel < 0.3f) { Actor.PlayReaction(ReactionTypes.Repel, ReactionSpeed.ImmediateWithoutOverlay); }
                else { Actor.PlayReaction(ReactionTypes.JoyousCrying, ReactionSpeed.ImmediateWithoutOverlay); }
                EndCommodityUpdates(true);
                return true;
            }
        }

        /// <summary>
        /// Player-started tending that runs harvest, weed, water, optimum fertilize and emotional
        /// charge inline on one plant, with one combined progress bar, and then chains to the next
        /// plant that needs tending.
        /// </summary>
        public sealed class TendGarden<PlantType> : ChainableGardeningInteraction<PlantType>, ITendGarden where PlantType : Plant {
            public static readonly InteractionDefinition Singleton = new Definition();

            private const string sLocalizationKey = "Gameplay/Objects/Gardening/Plant/TendGarden<PlantType>";

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, PlantType, TendGarden<PlantType>> {
                protected override string GetInteractionName(Sim actor, PlantType target, InteractionObjectPair iop) {
                    return LocalizeString("TendGarden");
                }

                /// <summary>
                /// Never autonomous, humans only, and greyed out for dormant plants. A stressed
                /// Sim, judged with the water interaction's autonomy tradeoff tuning, is refused
                /// before the tend test runs.
                /// </summary>
                protected override bool Test(Sim a, PlantType target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (isAutonomous) { return false; }
                    if (!a.IsHuman) { return false; }
                    if (target.mDormant) {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening:DormantPlant", new object[0]));
                        return false;
                    }
                    // The stress tradeoff is borrowed from the water interaction's tuning.
                    Type waterInteraction = WaterPlant.Singleton.GetType();
                    Type plantType = typeof(Plant);
                    InteractionTuning tuning = AutonomyTuning.GetTuning(waterInteraction.FullName, plantType.FullName);
                    if (tuning != null) {
                        if (a.MoodManager.StressInteractionTest(ref greyedOutTooltipCallback) || a.Motives.StressInteractionTest(ref greyedOutTooltipCallback, tuning.mTradeoff)) { return false; }
                    }
                    return Plant.TendTest(target, a);
                }
            }

            public float WaterTimeSpent { set { mWaterTimeSpent = value; } }

            public float WeedTimeSpent { set { mWeedTimeSpent = value; } }

            public float HarvestTimeSpent { set { mHarvestTimeSpent = value; } }

            public float OptimumFertilizeTimeSpent { set { mOptimumFertilizeTimeSpent = value; } }

            public float EmotionalChargeTimeSpent { set { mEmotionalChargeTimeSpent = value; } }

            /// <summary>
            /// Reports the motive changes of the task currently running, or none between tasks.
            /// </summary>
            public override List<MotiveDelta> MotiveDeltas {
                get {
                    if (mWrappedInteraction != null) {
                        return mWrappedInteraction.MotiveDeltas;
                    }
                    return new List<MotiveDelta>();
                }
            }

            /// <summary>
            /// The task currently running inline; TryWrappedInteraction sets and clears it, and
            /// Cleanup cleans it if a cancel arrives mid-task.
            /// </summary>
            private IChainableGardeningInteraction mWrappedInteraction;
            private float mWaterTimeSpent;
            private float mWeedTimeSpent;
            private float mHarvestTimeSpent;
            private float mOptimumFertilizeTimeSpent;
            private float mEmotionalChargeTimeSpent;
            private InteractionObjectPair mTendGardenIop;

            private static string LocalizeString(string name, params object[] parameters) {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/Plant/TendGarden<PlantType>:" + name, parameters);
            }

            public override void Cleanup() {
                if (mWrappedInteraction != null) {
                    mWrappedInteraction.Cleanup();
                    mWrappedInteraction = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Sizes the combined bar: tasks still to do, not yet timed and passing their test, add
            /// their expected time to the time already spent. For example, 6 minutes of watering
            /// done and 4 minutes of weeding left give a 10-minute stage that starts at 60%.
            /// </summary>
            public override void ConfigureInteraction() {
                float duration = 0f;
                if ((mWaterTimeSpent == 0f) && WaterTest(Target as Plant, Actor)) { duration += Target.GetWaterDuration(Actor); }
                if ((mWeedTimeSpent == 0f) && WeedTest(Target as Plant, Actor)) { duration += Target.GetWeedDuration(Actor); }
                if ((mOptimumFertilizeTimeSpent == 0f) && Plant.OptimumFertilizeTest(Target as Plant, Actor)) { duration += Target.GetOptimumFertilizeDuration(Actor); }

                if (mHarvestTimeSpent == 0f) {
                    HarvestPlant harvestTarget = (Target as HarvestPlant);
                    if ((harvestTarget != null) && HarvestPlant.HarvestTest(harvestTarget, Actor)) { duration += harvestTarget.GetHarvestDuration(Actor); }
                }

                if (mEmotionalChargeTimeSpent == 0f) {
                    CrystalPlant crystalTarget = (Target as CrystalPlant);
                    if ((crystalTarget != null) && CrystalPlant.EmotionChargeTest(crystalTarget, Actor)) { duration += crystalTarget.GetChargeDuration(Actor); }
                }

                // With nothing left to do, the remaining time is 1 minute so the total is never
                // zero.
                if (duration == 0f) { duration = 1.0f; }
                float timeSpent = (mWaterTimeSpent + mWeedTimeSpent + mHarvestTimeSpent + mOptimumFertilizeTimeSpent + mEmotionalChargeTimeSpent);
                float totalDuration = timeSpent + duration;
                float startTaskPercent = timeSpent / totalDuration;
                TimedStage stage = new TimedStage(GetInteractionName(), totalDuration, startTaskPercent, false, true, true);
                base.Stages = new List<Stage>(new Stage[] { stage });
            }

            /// <summary>
            /// Runs one task inline if it has not run yet, chaining is still allowed and its test
            /// passes. The task runs with chaining off, under its own interaction pair so its name
            /// and icon show, and then the TendGarden pair is restored.
            /// </summary>
            private bool TryWrappedInteraction(GardeningInteractionTest testFunction, InteractionDefinition interactionDef, float timeAlreadySpent, ref bool previousSuccess, ref bool atLeastOneSuccess) {
                bool success = false;
                bool chainingPermitted = false;
                if ((timeAlreadySpent == 0f) && IsChainingPermitted(previousSuccess) && testFunction(Target as Plant, Actor)) {
                    // Old exit reasons are cleared so one task's reason doesn't end the next.
                    Actor.ClearExitReasons();
                    mWrappedInteraction = (interactionDef.CreateInstance(Target as Plant, Actor, GetPriority(), Autonomous, CancellableByPlayer) as IChainableGardeningInteraction);
                    ConfigureInteraction();
                    // The TendGarden pair is saved before it is swapped out, so it can be put back
                    // below.
                    mTendGardenIop = InteractionObjectPair;
                    InteractionObjectPair = mWrappedInteraction.GetInteractionObjectPair();
                    mWrappedInteraction.EnableChaining = false;
                    success = mWrappedInteraction.RunInteraction();
                    mWrappedInteraction.Cleanup();
                    InteractionObjectPair = mTendGardenIop;
                    chainingPermitted = true;
                    mWrappedInteraction = null;
                }
                if (atLeastOneSuccess == false) {
                    if (success) { atLeastOneSuccess = true; }
                }
                // previousSuccess only changes for a task that actually ran, so skipped tasks
                // don't affect chaining.
                if (chainingPermitted) { previousSuccess = success; }
                return success;
            }

            /// <summary>
            /// Repeats passes over the five tasks while at least one succeeds; once a task has
            /// recorded time spent it is skipped, so each normally runs once. Returns true if any
            /// task succeeded.
            /// </summary>
            protected override bool Run() {
                bool atLeastOneSuccess = false;
                bool previousSuccess = false;
                StandardEntry(false);
                bool chainingPermitted = true;
                // The order in each pass is fixed: harvest, weed, water, optimum fertilize,
                // emotional charge.
                while (chainingPermitted && IsChainingPermitted(previousSuccess)) {
                    chainingPermitted = false;
                    if (TryWrappedInteraction(new GardeningInteractionTest(HarvestPlant.HarvestTest), HarvestPlant.Harvest.Singleton, mHarvestTimeSpent, ref previousSuccess, ref atLeastOneSuccess)) { chainingPermitted = true; }
                    if (TryWrappedInteraction(new GardeningInteractionTest(Plant.WeedTest), WeedPlant.Singleton, mWeedTimeSpent, ref previousSuccess, ref atLeastOneSuccess)) { chainingPermitted = true; }
                    if (TryWrappedInteraction(new GardeningInteractionTest(Plant.WaterTest), WaterPlant.Singleton, mWaterTimeSpent, ref previousSuccess, ref atLeastOneSuccess)) { chainingPermitted = true; }
                    if (TryWrappedInteraction(new GardeningInteractionTest(Plant.OptimumFertilizeTest), Plant.OptimumFertilizePlant.Singleton, mOptimumFertilizeTimeSpent, ref previousSuccess, ref atLeastOneSuccess)) { chainingPermitted = true; }
                    if (TryWrappedInteraction(new GardeningInteractionTest(CrystalPlant.EmotionChargeTest), CrystalPlant.Charge.AutoSetSingleton, mEmotionalChargeTimeSpent, ref previousSuccess, ref atLeastOneSuccess)) { chainingPermitted = true; }
                }

                // After this plant is done, tending continues on the closest other plant that
                // passes TendTest.
                if (IsChainingPermitted(previousSuccess)) {
                    IgnorePlants.Add(Target);
                    PushNextInteractionInChain(TendGarden<PlantType>.Singleton, new GardeningInteractionTest(Plant.TendTest), Target.LotCurrent);
                }
                StandardExit(false);
                return atLeastOneSuccess;
            }

        }

        /// <summary>
        /// Fairy magic on a plant: the outcome (success, plain failure or critical failure) and any
        /// quality gain are rolled in Run, and DoBloomAndVFX applies them when the animation event
        /// fires.
        /// </summary>
        private sealed class Bloom : Interaction<Sim, Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            [TunableComment("Range [float]:  0.0 - 100.0  Description:  The chance that the bloom will succeed as planned.")]
            [TunableAttribute]
            private static float kChanceForSuccess = 30f;

            /// <summary>
            /// Indexed by fairy skill level 0 to 10; added to kChanceForSuccess, so level 5 gives
            /// 30 + 5 = 35%.
            /// </summary>
            [TunableAttribute, TunableComment("Range [float]:  0.0 - 100.0  Description:  Additional Chance for success based on fairy skill in addition to kChanceForSuccess")]
            private static float[] kChanceForSuccessFairySkill = new float[] { 0f, 1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f, 9f, 10f };

            [TunableAttribute, TunableComment("Range [float]:  0.0 - 100.0  Description:  The chance that the bloom failure will be critical.")]
            private static float kChanceForCriticalFail = 1f;

            /// <summary>
            /// Indexed by fairy skill level; added to kChanceForCriticalFail only after a failed
            /// success roll, so level 5 gives 1 + 5 = 6%.
            /// </summary>
            [TunableComment("Range [float]:  0.0 - 100.0  Description:  Additional Chance for critical failure based on fairy skill in addition to kChanceForCriticalFail")]
            [TunableAttribute]
            private static float[] kChanceForCriticalFailFairySkill = new float[] { 10f, 9f, 8f, 7f, 6f, 5f, 4f, 3f, 2f, 1f, 0f };

            /// <summary>
            /// Indexed by fairy skill level; only levels 8 to 10 can raise quality, by 0.1.
            /// </summary>
            [TunableAttribute, TunableComment("Range [float]:  0.0 - 100.0  Description:  Additional Chance for plant blooming to increase quality one level based on fairy skill.")]
            private static float[] kChanceForQualityIncreaseFairySkill = new float[] { 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 10f, 20f, 30f };

            /// <summary>
            /// Indexed by fairy skill level; only levels 0 to 2 can lower quality on a plain
            /// failure.
            /// </summary>
            [TunableComment("Range [float]:  0.0 - 100.0  Description:  Additional Chance for failed plant blooming to decrease quality one level based on fairy skill.")]
            [TunableAttribute]
            private static float[] kChanceForQualityDecreaseFairySkill = new float[] { 30f, 20f, 10f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f };

            [TunableAttribute, TunableComment("Range [float]:  0.0 - 10.0  Description:  The minimum level of fairy magic to have the bloom interaction.")]
            private static int kMinLevelForBloom = 5;

            private Soil mDummyIk;
            private VisualEffect mBloomVfx;
            private int mFairySkill;
            private bool mSuccessfulBloom;
            private bool mCriticalBloomFailure;

            /// <summary>
            /// Needs a fairy with enough fairy magic skill and no aura-failure buff. The plant must
            /// not be at Harvest, and OmniPlant and MoneyTree targets must also be below Mature.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Plant, Bloom> {
                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (!a.SimDescription.IsFairy) { return false; }
                    if (a.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < Bloom.kMinLevelForBloom) { return false; }
                    if (a.BuffManager.HasElement(BuffNames.FairyAuraFailure)) { return false; }
                    if ((target is OmniPlant) || (target is MoneyTree)) {
                        if (target.GrowthState >= PlantGrowthState.Mature) { return false; }
                    }
                    return (target.mGrowthState != PlantGrowthState.Harvest);
                }

                protected override string GetInteractionName(Sim actor, Plant target, InteractionObjectPair iop) {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/Plant/Bloom:InteractionName", new object[0]);
                }
            }

            /// <summary>
            /// Rolls the outcome, plays the success or failure animation and, on success, sends the
            /// bloom events and raises the bloom counts. Run itself always returns true.
            /// </summary>
            protected override bool Run() {
                if (!Target.RouteSimToMeAndCheckInUse(Actor)) { return false; }
                // For one particular lifetime wish, identified by its numeric id, the actor is
                // given the Gardening skill first, so the NumberBloomed increment below has a
                // skill to update.
                if (Actor.SimDescription.HasLifetimeWish && (Actor.SimDescription.SimLifetimeWish == 203586960u)) {
                    Actor.SkillManager.AddElement(SkillNames.Gardening);
                }
                mFairySkill = Actor.SkillManager.GetSkillLevel(SkillNames.FairyMagic);
                float chance = kChanceForSuccess;
                // Skill levels outside 0 to 10 use the base chance alone.
                if ((mFairySkill >= 0) && (mFairySkill <= 10)) { chance += kChanceForSuccessFairySkill[mFairySkill]; }
                if (RandomUtil.RandomChance(chance)) {
                    mSuccessfulBloom = true;
                }
                else {
                    // The critical roll happens only when the success roll failed.
                    chance = kChanceForCriticalFail;
                    if ((mFairySkill >= 0) && (mFairySkill <= 10)) { chance += kChanceForCriticalFailFairySkill[mFairySkill]; }
                    if (RandomUtil.RandomChance(chance)) { mCriticalBloomFailure = true; }
                }
                // A successful bloom may also raise quality; for example, level 10 gives a 30%
                // chance of +0.1.
                if (mSuccessfulBloom) {
                    chance = kChanceForQualityIncreaseFairySkill[mFairySkill];
                    if ((chance > 0f) && RandomUtil.RandomChance(chance)) { Target.QualityLevel += 0.1f; }
                }
                bool success = true;
                OccultFairy.AdjustAuraPowerMultiplier(Actor, this);
                StandardEntry();
                BeginCommodityUpdates();
                Soil soil;
                StateMachineClient smc = Target.GetStateMachine(Actor, out soil);
                mDummyIk = soil;
                // The outcome is applied when the animation sends its script event, not here.
                smc.AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.DoBloomAndVFX));
                if (smc != null) {
                    if (mSuccessfulBloom) {
                        smc.RequestState("x", "Fairy Dust");
                    }
                    else {
                        smc.RequestState("x", "Fairy Failed");
                    }
                }
                EndCommodityUpdates(success);
                StandardExit();
                if (success && mSuccessfulBloom) {
                    EventTracker.SendEvent(EventTypeId.kBloomPlant, Actor, Target);
                    Sims3.Gameplay.Skills.Gardening gardening = Actor.SkillManager.GetSkill<Sims3.Gameplay.Skills.Gardening>(SkillNames.Gardening);
                    if (gardening != null) { gardening.NumberBloomed++; }
                    EventTracker.SendEvent(EventTypeId.kGreenGardens, Actor, Target);
                    OccultFairy fairy = (Actor.OccultManager.GetOccultType(Sims3.UI.Hud.OccultTypes.Fairy) as OccultFairy);
                    fairy.BloomingsPerformed++;
                }
                return success;
            }

            /// <summary>
            /// Applies the rolled outcome. A critical failure kills the plant. A plain failure
            /// lowers quality if its roll passes, otherwise adds weeds, otherwise (already weedy)
            /// kills the plant. A success revives a dead plant with bloom wilt, fixes a wilted
            /// plant's soil, clears weeds from a healthy plant, or otherwise advances one growth
            /// state.
            /// </summary>
            private void DoBloomAndVFX(StateMachineClient sender, IEvent evt) {
                if (mCriticalBloomFailure) {
                    mBloomVfx = VisualEffect.Create("ep7FairyBloomFail_main");
                    Target.SetDead();
                }
                else if (!mSuccessfulBloom) {
                    mBloomVfx = VisualEffect.Create("ep7FairyBloomFail_main");
                    float chance = kChanceForQualityDecreaseFairySkill[mFairySkill];
                    if ((chance > 0f) && RandomUtil.RandomChance(chance)) {
                        Target.QualityLevel -= 0.1f;
                    }
                    else if (!Target.HasWeeds) {
                        Target.HasWeeds = true;
                    }
                    else {
                        Target.SetDead();
                    }
                }
                else {
                    mBloomVfx = VisualEffect.Create("ep7FairyBloom_main");
                    if (!Target.Alive) {
                        Target.SetAlive();
                        // A plant revived by blooming stays wilted until bloom wilt is cleared,
                        // for example by fertilizer.
                        Target.HasBloomWilt = true;
                    }
                    else if (Target.GetHealth() == PlantHealth.Wilted) {
                        Soil soil = Target.GetSoil();
                        if (soil != null) {
                            soil.OnSprinkled();
                            soil.SetFertilized();
                        }
                        Target.HasBloomWilt = false;
                    }
                    else if ((Target.GetHealth() == PlantHealth.Healthy) && Target.HasWeeds) {
                        Target.HasWeeds = false;
                    }
                    else {
                        // The modulo wraps the last state back to Planted, but the test already
                        // rules out Harvest targets.
                        Target.SetGrowthState((PlantGrowthState)(((int)Target.GrowthState + 1) % 6));
                    }
                }
                if (mBloomVfx != null) {
                    mBloomVfx.SetPosAndOrient(Target.Position, Target.ForwardVector, Vector3.UnitY);
                    mBloomVfx.Start();
                }
            }

            public override void Cleanup() {
                if (mDummyIk != null) {
                    mDummyIk.Destroy();
                    mDummyIk = null;
                }
                if (mBloomVfx != null) {
                    mBloomVfx.Dispose();
                    mBloomVfx = null;
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Timed scratching at a plant; a completed loop kills a living plant, and the actor may
        /// become nauseous either way.
        /// </summary>
        private sealed class Graaiins : Interaction<Sim, Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private Soil mDummyIk;

            private sealed class Definition : InteractionDefinition<Sim, Plant, Graaiins> {
                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return (target.mGrowthState != PlantGrowthState.Planted) && !(target is ForbiddenFruitTree);
                }

                protected override string GetInteractionName(Sim actor, Plant target, InteractionObjectPair iop) {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/Plant/Graaiins:InteractionName", new object[0]);
                }
            }

            protected override bool Run() {
                if (!Target.RouteSimToMeAndCheckInUse(Actor)) { return false; }
                StandardEntry();
                BeginCommodityUpdates();
                StartStages();
                Soil soil;
                StateMachineClient smc = Target.GetStateMachine(Actor, out soil);
                mDummyIk = soil;
                if (smc != null) {
                    smc.RequestState("x", "ZombieScratch");
                }
                // Runs for kZombieKillsPlantMinutes unless interrupted; only a finished loop kills
                // the plant.
                bool success = DoTimedLoop(Plant.kZombieKillsPlantMinutes, ExitReason.Default);
                if (RandomUtil.RandomChance01(Plant.kChanceZombieGetsNauseous)) {
                    Actor.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromGardening);
                }
                if (success && Target.Alive) {
                    Target.SetDead();
                }
                if (smc != null) {
                    smc.RequestState("x", "Exit Standing");
                }
                EventTracker.SendEvent(EventTypeId.kGardened, Actor);
                EndCommodityUpdates(success);
                StandardExit();
                return success;
            }
        }

        /// <summary>
        /// Debug toggle that adds or removes weeds through the HasWeeds setter, so health updates
        /// as usual.
        /// </summary>
        private sealed class DEBUG_ToggleWeed : ImmediateInteraction<Sim, Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Plant, DEBUG_ToggleWeed> {
                protected override string GetInteractionName(Sim a, Plant target, InteractionObjectPair iop) {
                    if (target.HasWeeds) { return "DEBUG: Weeds - Remove"; }
                    return "DEBUG: Weeds - Add";
                }

                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
            }

            protected override bool Run() {
                Target.HasWeeds = !Target.HasWeeds;
                return true;
            }
        }

        private sealed class DEBUG_ToggleDead : ImmediateInteraction<Sim, Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Plant, DEBUG_ToggleDead> {
                protected override string GetInteractionName(Sim actor, Plant target, InteractionObjectPair iop) {
                    if (!target.Alive) { return "DEBUG: Plant Life - Alive"; }
                    return "DEBUG: Plant Life - Dead";
                }

                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
            }

            protected override bool Run() {
                if (Target.Alive) { Target.SetDead(); } else { Target.SetAlive(); }
                return true;
            }
        }

        /// <summary>
        /// Debug step to the next growth state; it is hidden at Harvest, and a non-mushroom plant
        /// asked for Mycelium skips to Sprout in SetGrowthState.
        /// </summary>
        private sealed class DEBUG_ToggleGrowthState : ImmediateInteraction<Sim, Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Plant, DEBUG_ToggleGrowthState> {
                protected override string GetInteractionName(Sim actor, Plant target, InteractionObjectPair iop) {
                    return "DEBUG: Next Growth State";
                }

                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return (target.mGrowthState != PlantGrowthState.Harvest);
                }
            }

            protected override bool Run() {
                Target.SetGrowthState((PlantGrowthState)(((int)Target.GrowthState + 1) % 6));
                return true;
            }
        }

        /// <summary>
        /// Debug toggle between full water (100) and the lowest level (-100), set through
        /// WaterLevel so dampness and health update.
        /// </summary>
        private sealed class DEBUG_ToggleWater : ImmediateInteraction<Sim, Plant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Plant, DEBUG_ToggleWater> {
                protected override string GetInteractionName(Sim actor, Plant target, InteractionObjectPair iop) {
                    if (target.WaterLevel < kPerformanceMax) { return "DEBUG: Water Level - Max"; }
                    return "DEBUG: Water Level - Min";
                }

                protected override bool Test(Sim a, Plant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
            }

            protected override bool Run() {
                if (Target.WaterLevel < kPerformanceMax) { Target.WaterLevel = kPerformanceMax; } else { Target.WaterLevel = kPerformanceMin; }
                return true;
            }
        }
    }
}
