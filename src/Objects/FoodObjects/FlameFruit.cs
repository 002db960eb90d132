/*
 * Models the Flame Fruit ingredient, which for a quality-dependent period "provides benefits": an
 * environment score scaled by quality, a light dimmer set to its quality level, oscillating flame
 * effects at high quality, and a buff counter on a Sim carrying it. mIsProvidingBenefits is the
 * shared state. SetBenefitsOn sets it and lights the fruit, AddBenefitsTimeoutAlarm schedules
 * SetBenefitsOff, and SetBenefitsOffCommon lowers the buff counter, stops lighting and clears the
 * flag. The flag is saved, and on import it is turned back on through the same path with a new
 * alarm. The nested item component raises or lowers the carrier's counter as the fruit enters or
 * leaves an inventory.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class FlameFruit : Ingredient, GameObject.IDoNotDuplicateOnClone
    {
        #region Fields & Properties

        // Keyed Constants
        public const string kKey = "Flame Fruit";
        public const string kMedatorName = "FlameFruit";
        /// <summary>
        /// Returned unchanged by GetFootprintHash.
        /// </summary>
        private const uint kFootprintHash = 0x4F9E07F4;
        /// <summary>
        /// Property key under which ExportContent writes mIsProvidingBenefits and ImportContent
        /// reads it back, so both sides must use the same key.
        /// </summary>
        private const uint kFlameFruitIsProvidingBenefits = 0x82A13FD0;

        /// <summary>
        /// AddBenefitsTimeoutAlarm indexes this with (int)quality - 1, so a quality whose integer
        /// value is 1 reads the first entry. Perfect never reaches the lookup because that method
        /// returns early for it.
        /// </summary>
        [Tunable]
        [TunableComment("Amount of hours (starting when the Flame Fruit is harvested) for which the Flame Fruit exhibits benefits (env score, vfx) based on the quality level of the Flame Fruit.  Format: (Horrifying, Putrid, Foul, Bad, Neutral, Nice, VeryNice, Great, Excellent, Outstanding).  Perfect quality flame fruits never lose their benefits (and hence have no entry in this tuning variable).")]
        private static float[] kBenefitDurationHours = new float[] { 1.0f, 1.0f, 2.0f, 4.0f, 8.0f, 16.0f, 24.0f, 32.0f, 40.0f, 48.0f };

        /// <summary>
        /// GetEnvironmentScore multiplies its EnvironmentScore by the plant quality level, and uses
        /// zero whenever benefits are off.
        /// </summary>
        [Tunable]
        [TunableComment("Environment Tuning for Flame Fruits that are exhibiting benefits (env score, vfx).  The value specified here is for Flame Fruits of Perfect quality, other quality values will be linearly reduced from this value (e.g. Neutral quality Flame Fruits will provide half the environment score specified here).  Flame fruits that are *not* exhibiting benefits have zero environment score.")]
        private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();

        /// <summary>
        /// StartEmittingLight compares the fruit's quality with this value using EqualOrBetter, so
        /// this level itself also gets flames.
        /// </summary>
        [Tunable]
        [TunableComment("Flame Fruits of this quality level and higher will occasionally have flame vfx playing (until the Flame Fruit's 'benefits' period expires).")]
        private static Quality kMinQualityForFlameVfx = Quality.Excellent;

        /// <summary>
        /// OscilatingVfxHelper passes entries 0 and 1 to RandomUtil.GetFloat, so the array needs at
        /// least two entries.
        /// </summary>
        [Tunable]
        [TunableComment("Number of Sim Minutes that the Flame VFX stays on for.  Actual value is a random float between these two numbers.  Format: (Min, Max).")]
        public static float[] kFlameVfxDuration = new float[] {1.0f, 4.0f};

        /// <summary>
        /// Read as a [Min, Max] pair in the same way as kFlameVfxDuration, to set the dark gap
        /// between flame bursts.
        /// </summary>
        [Tunable]
        [TunableComment("Number of Sim Minutes between successive Flame VFX.  Actual value used is a random float between these two numbers.  Format: (Min, Max).")]
        public static float[] kFlameVfxSpacing = new float[] {5.0f, 20.0f};

        // Instance fields
        private bool mIsProvidingBenefits;
        public bool IsProvidingBenefits
        {
            get { return mIsProvidingBenefits;}
        }

        /// <summary>
        /// Kept so AddBenefitsTimeoutAlarm can cancel the previous timeout before it schedules a
        /// new one.
        /// </summary>
        private AlarmHandle mBenefitsTimeoutHandle = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Created lazily in StartEmittingLight and set back to null in StopEmittingLight, so the
        /// next start builds a fresh helper.
        /// </summary>
        private OscilatingVfxHelper fxHelper;

        #endregion


        #region Constructors/Destructors

        public FlameFruit(): base() {}

        #endregion

       
        #region Overridden Methods

        public override void OnCreation()
        {
            // Runs the base creation first, then dims the light so the fruit stays dark until
            // OnStartup or AddToWorld decides otherwise.
            base.OnCreation();

            // Make sure the fruit doesn't emit light while in escrow
            this.StopEmittingLight();
        }

        // Called whenever a game is loaded.
        public override void OnLoad()
        {
            // Assigned before calling base.OnLoad, so the base load sees this fruit's key rather
            // than an unset one.
            mIngredientKey = FlameFruit.kKey;
            base.OnLoad();
        }

        // Called when the object's runtime data is setup.  Only called at initial creation, not in subsequent gameplay sessions.
        public override void OnStartup()
        {
            base.OnStartup();

            // Make sure component data is available
            if (this.Data == null)
            {
                // make sure base fields are resolved
                mIngredientKey = FlameFruit.kKey;
                // TryGetValue sets Data to null when the key is not in NameToDataMap.
                IngredientData.NameToDataMap.TryGetValue(mIngredientKey, out this.Data);
            }

            // Only an object created with IngredientInitParameters starts a benefit period. Others
            // only try to light, which does nothing unless benefits are already on.
            IngredientInitParameters initParams = Simulator.GetObjectInitParameters(this.ObjectId) as IngredientInitParameters;
            if (initParams != null)
            {
                // Begin providing benefits when created with ingredient init parameters
                SetBenefitsOn();
                // Must come after SetBenefitsOn, because AddBenefitsTimeoutAlarm does nothing
                // while the flag is false.
                AddBenefitsTimeoutAlarm();
            }
            else
            {
                this.StartEmittingLight();
            }
        }

        public override void Dispose()
        {
            // Goes through the timeout path first. A Perfect fruit keeps its flag and light, while
            // any other fruit lowers the buff counter, dims and clears the flag before the base
            // disposal.
            this.SetBenefitsOff();
            base.Dispose();
        }

        // Called when we are saving game and need to store arbitrary data.
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            
            // Only the flag is written, and ImportContent schedules a new alarm for the full
            // quality duration.
            writer.WriteBool(kFlameFruitIsProvidingBenefits, mIsProvidingBenefits);

            return result;
        }

        // Called when we are reading game content that was previously stored using ExportContent().
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool ret = base.ImportContent(resKeyTable, objIdTable, reader);

            // Benefits were on before, so turn them back on again
            reader.ReadBool(kFlameFruitIsProvidingBenefits, out mIsProvidingBenefits, false);
            if (mIsProvidingBenefits)
            {
                mIsProvidingBenefits = false; // set to false, so that turning on works
                SetBenefitsOn();
                AddBenefitsTimeoutAlarm();
            }
            else
            {
                // Dims a fruit that was loaded without benefits.
                StopEmittingLight();
            }

            return ret;
        }

        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            // Dims and stops the flames before the base reset, then relights. StartEmittingLight
            // acts only if benefits are still on and the fruit is not a seed.
            StopEmittingLight();
            base.DoReset(resetInformation);
            StartEmittingLight();
        }

        protected override void AddItemComponent()
        {
            // Supplies the nested FlameFruitItemComponent, whose inventory callbacks adjust the
            // carrying Sim's buff counter.
            this.AddComponent<FlameFruitItemComponent>(new object[] { this.GetValidInventories() });
        }

        public override float GetEnvironmentScore(Sim mSim)
        {
            if (this.IsProvidingBenefits)
            {
                // Without a Plantable component the full tuned score is used. Otherwise the score
                // is scaled by QualityLevel, so a score of 10 with a QualityLevel of 0.5 gives 5.
                float multiplier = 1.0f;
                PlantableComponent plantable = this.Plantable;
                if (plantable != null)
                {
                    // get the quality based environment
                    multiplier = plantable.QualityLevel;
                }
                return FlameFruit.kEnvironmentTuning.EnvironmentScore * multiplier;
            }
            else
            {
                return 0.0f;
            }
        }

        public override bool EmitsLight
        {
            // Always true, even while dark; the actual brightness comes from the dimmer calls.
            get { return true; }
        }

        protected override uint GetFootprintHash()
        {
            return kFootprintHash;
        }

        public override void AddToWorld()
        {
            // This is not guaranteed to be idempotent, so guard against it.
            bool wasInWorld = this.InWorld;
            base.AddToWorld();
            // Lights the fruit only when it moves into the world, so a repeat call does not
            // restart the flame cycle.
            if (false == wasInWorld)
            {
                StartEmittingLight();
            }
        }

        public override void RemoveFromWorld()
        {
            // This is not guaranteed to be idempotent, so guard against it.
            bool wasInWorld = this.InWorld;
            base.RemoveFromWorld();
            if (wasInWorld)
            {
                // Dims the fruit only when it actually leaves the world.
                StopEmittingLight();
            }
        }

        public override bool PackForMovingOverride()
        {
            return true;
        }

        #endregion


        #region Public Methods

        public void StartEmittingLight()
        {
            // Seeds never glow. A fruit without a Plantable component keeps its current dimmer but
            // can still get flames.
            if (this.IsProvidingBenefits && !PlantHelper.IsSeed(this))
            {
                PlantableComponent plantable = this.Plantable;
                if (plantable != null)
                {
                    // The dimmer level equals QualityLevel, the same factor used for the
                    // environment score.
                    World.LightSetDimmer(this.Proxy.ObjectId, plantable.QualityLevel);
                }
                if (QualityHelper.ComparesTo(GetQuality(), kMinQualityForFlameVfx, QualityComparison.EqualOrBetter))
                {
                    if (fxHelper == null) { fxHelper = new OscilatingVfxHelper(this, "flamingFruitFlames"); }
                    // Starts the cycle in its off phase, so the first flames appear only after a
                    // random spacing interval.
                    fxHelper.FlamesOffContinueOscillating();
                }
            }
        }

        public void StopEmittingLight()
        {
            // Unconditional, so it can be called when the fruit is already dark.
            World.LightSetDimmer(this.Proxy.ObjectId, 0f);
            if (fxHelper != null) { fxHelper.StopFlames(); fxHelper = null; }
        }

        public void SetBenefitsOn()
        {
            // A second call while benefits are on leaves the lighting alone.
            if (!this.IsProvidingBenefits)
            {
                mIsProvidingBenefits = true;
                FlameFruitItemComponent itemComp = this.ItemComp as FlameFruitItemComponent;
                // Lights only a fruit lying in the world and not held in an inventory. If the
                // fruit is not yet in the world, AddToWorld lights it later.
                if ((itemComp != null) && (itemComp.InventoryParent == null) && this.InWorld)
                {
                    this.StartEmittingLight();
                }
            }
        }

        public void AddBenefitsTimeoutAlarm()
        {
            // No alarm is set for Perfect quality. Any earlier alarm is removed first, so only one
            // timeout is pending at a time.
            if (this.IsProvidingBenefits)
            {
                Quality quality = this.GetQuality();
                if (quality != Quality.Perfect)
                {
                    RemoveBenefitsTimeoutAlarm();

                    float hours = kBenefitDurationHours[(int)quality - 1];
                    // Registered as AlwaysPersisted; when it fires, SetBenefitsOff runs.
                    mBenefitsTimeoutHandle = this.AddAlarm(hours, TimeUnit.Hours, new AlarmTimerCallback(this.SetBenefitsOff), "FlameFruitBenefitsTimeoutAlarm: " + this.ToString(), AlarmType.AlwaysPersisted);
                }
            }
        }
        public void RemoveBenefitsTimeoutAlarm()
        {
            this.RemoveAlarm(mBenefitsTimeoutHandle);
            mBenefitsTimeoutHandle = AlarmHandle.kInvalidHandle;
        }

        #endregion


        #region Helper Methods

        private void SetBenefitsOff()
        {
            Quality quality = this.GetQuality();
            if (quality == Quality.Perfect) { return; } // perfect quality never loses its benefits
            SetBenefitsOffCommon();
        }

        /// <summary>
        /// Shared by the timeout path and the planting path. It lowers the buff counter before
        /// clearing the flag, because UpdateCozyFireBuffCounter acts only while IsProvidingBenefits
        /// is true.
        /// </summary>
        private void SetBenefitsOffCommon()
        {
            FlameFruitItemComponent itemComp = this.ItemComp as FlameFruitItemComponent;
            if (itemComp != null)
            {
                itemComp.UpdateCozyFireBuffCounter(itemComp.InventoryParent, -1);
            }
            this.StopEmittingLight();
            mIsProvidingBenefits = false;
            return;
        }

        /// <summary>
        /// Planting ends benefits at any quality, because it skips the Perfect check in
        /// SetBenefitsOff.
        /// </summary>
        public void NotifyPlanted() { SetBenefitsOffCommon(); }

        #endregion

        #region Inner Types

        /// <summary>
        /// Keeps the carrying Sim's buff counter in step with inventory moves: plus 1 on add, minus
        /// 1 on remove or dispose.
        /// </summary>
        private class FlameFruitItemComponent : IngredientItemComponent
        {
            #region Constructors/Destructors

            public FlameFruitItemComponent() : base() {}

            public FlameFruitItemComponent(GameObject o, List<Type> validInventories) : base(o, validInventories) {}

            #endregion


            #region Overridden Methods

            public override void Dispose()
            {
                // UpdateCozyFireBuffCounter skips this decrement when the parent is not owned by a
                // Sim or when benefits are already off.
                this.UpdateCozyFireBuffCounter(this.InventoryParent, -1);
                base.Dispose();
            }

            protected override void OnAddToInventory(Inventory inventory)
            {
                base.OnAddToInventory(inventory);
                // Adds 1 after the base add. The removal path subtracts 1 before calling its base.
                this.UpdateCozyFireBuffCounter(inventory, 1);
            }

            public override void OnRemoveFromInventory(Inventory inventory, bool bFromDispose)
            {
                this.UpdateCozyFireBuffCounter(inventory, -1);
                base.OnRemoveFromInventory(inventory, bFromDispose);
            }

            #endregion


            #region Public Methods

            public void UpdateCozyFireBuffCounter(Inventory inventory, int delta)
            {
                // Only inventories owned by a Sim count, and fruit without benefits or fruit that
                // is a seed changes nothing.
                if (inventory != null && inventory.Owner is Sim)
                {
                    FlameFruit fruit = this.Owner as FlameFruit; 
                    if (fruit != null &&
                        fruit.IsProvidingBenefits &&
                        !PlantHelper.IsSeed(fruit))
                    {
                        // sims and mermaids get different buffs from same object
                        BuffNames buff = BuffNames.CozyFire;
                        if (((Sim)inventory.Owner).SimDescription.IsMatureMermaid)
                        {
                            buff = BuffNames.DryingUp;
                        }

                        // The delta is passed through unchanged, and the fruit itself is named as
                        // the source of the counter change.
                        inventory.UpdateBuffCounters(new BuffNames[] { buff }, ReactionTypes.None, delta, this.Owner);
                    }
                }
            }

            #endregion
        }
        #endregion
    }
}
