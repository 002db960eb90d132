/*
 * Pulses a ripple visual effect on and off on random timers while the fruit is outside any
 * inventory. StartVfxPulsing begins with an off phase; its alarm calls VfxOnContinuePulsing, whose
 * alarm calls VfxOffContinuePulsing, and the two keep alternating. Each phase clears both alarm
 * handles first, so at most one alarm is pending at a time. The nested item component stops
 * pulsing when the fruit enters an inventory and restarts it when the fruit leaves one, unless it
 * leaves because it is being disposed.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Ingredient = Sims3.Gameplay.Objects.FoodObjects.Ingredient;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class LifeFruit : Ingredient, GameObject.IDoNotDuplicateOnClone
    {
        public const string kKey = "Lifefruit";

        public const string kMedatorName = "LifeFruit";

        private const uint kFootprintHash = 0xA8BE8194;

        #region Tunable
        /// <summary>
        /// VfxOnContinuePulsing reads index 0 as the minimum and index 1 as the maximum. With {1,
        /// 4}, each on phase lasts between 1 and 4 sim minutes.
        /// </summary>
        [TunableComment("Number of Sim Minutes that the VFX stays on for.  Actual value is a random float between these two numbers.  Format: (Min, Max).")]
        [Tunable]
        private static float[] kVfxDuration = new float[]{1f, 4f};

        /// <summary>
        /// VfxOffContinuePulsing reads this as the gap between ripple bursts. With {5, 20}, the
        /// fruit stays dark for 5 to 20 sim minutes.
        /// </summary>
        [TunableComment("Number of Sim Minutes that the VFX stays off for.  Actual value used is a random float between these two numbers.  Format: (Min, Max).")]
        [Tunable]
        private static float[] kFlameVfxSpacing = new float[]{5f, 20f};
        #endregion

        /// <summary>
        /// Null whenever the effect is off. VfxOn sets it and VfxOff clears it.
        /// </summary>
        private VisualEffect mVfx;

        /// <summary>
        /// Holds kInvalidHandle when no on-phase alarm is pending.
        /// </summary>
        private AlarmHandle mVfxOnAlarmHandle = AlarmHandle.kInvalidHandle;

        private AlarmHandle mVfxOffAlarmHandle = AlarmHandle.kInvalidHandle;
        #region Overrides

        public LifeFruit(){}

        protected override void AddItemComponent()
        {
            // The array supplies the validInventories argument of the component constructor.
            this.AddComponent<LifeFruitItemComponent>(new object[] { base.GetValidInventories() });
        }

        protected override uint GetFootprintHash()
        {
            return kFootprintHash;
        }

        ///Can this object be packed as part of sims hands move or a move object?
        public override bool PackForMovingOverride()
        {
            return true;
        }
        #endregion

        #region Callbacks
        private void VfxOn()
        {
            // This does not dispose an earlier effect. In the pulse cycle it only runs after an
            // off phase, which already disposed the previous one.
            this.mVfx = VisualEffect.Create("lifeFruitRipples");
            // Parenting to a slot makes the ripples follow the fruit as it moves.
            this.mVfx.ParentTo(this, Slot.Mouth);
            this.mVfx.Start();
        }

        private void VfxOff()
        {
            if (this.mVfx != null)
            {
                this.mVfx.Stop();
                this.mVfx.Dispose();
                this.mVfx = null;
            }
        }
        #endregion

        #region Helpers
        private void RemoveVfxAlarms()
        {
            RemoveAlarm(this.mVfxOnAlarmHandle);
            RemoveAlarm(this.mVfxOffAlarmHandle);
            this.mVfxOnAlarmHandle = AlarmHandle.kInvalidHandle;
            this.mVfxOffAlarmHandle = AlarmHandle.kInvalidHandle;
        }

        private void VfxOnContinuePulsing()
        {
            // Clears the alarm that fired so that a stale handle is not kept.
            RemoveVfxAlarms();
            VfxOn();
            float num = RandomUtil.GetFloat(kVfxDuration[0], kVfxDuration[1]);
            // When this alarm fires, the effect is switched off and the next gap is scheduled.
            this.mVfxOnAlarmHandle = AddAlarm(num, TimeUnit.Minutes, VfxOffContinuePulsing, "LifeFruitVfxOnAlarm", AlarmType.NeverPersisted);
        }

        private void VfxOffContinuePulsing()
        {
            // Also removes the on-phase alarm that called this method and disposes the current
            // effect.
            StopVfxPulsing();
            float num = RandomUtil.GetFloat(kFlameVfxSpacing[0], kFlameVfxSpacing[1]);
            this.mVfxOffAlarmHandle = AddAlarm(num, TimeUnit.Minutes, VfxOnContinuePulsing, "LifeFruitVfxOffAlarm", AlarmType.NeverPersisted);
        }

        public void StartVfxPulsing()
        {
            // Seeds never pulse.
            if (!PlantHelper.IsSeed(this))
            {
                // Pulsing starts dark, so the first ripples appear only after a spacing delay.
                VfxOffContinuePulsing();
            }
        }

        public void StopVfxPulsing()
        {
            RemoveVfxAlarms();
            VfxOff();
        }
        #endregion

        #region Nested class: LifeFruitItemComponent
        private class LifeFruitItemComponent : IngredientItemComponent
        {
            #region Constructors
            public LifeFruitItemComponent()
            {
            }

            public LifeFruitItemComponent(GameObject o, List<System.Type> validInventories) : base(o, validInventories)
            {
            }
            #endregion

            #region Overrides
            protected override void OnAddToInventory(Inventory inventory)
            {
                base.OnAddToInventory(inventory);
                LifeFruit lifeCracker = this.Owner as LifeFruit;
                if (lifeCracker != null)
                {
                    // A fruit held in an inventory shows no effect and has no pending alarms.
                    lifeCracker.StopVfxPulsing();
                }
            }

            public override void OnRemoveFromInventory(Inventory inventory, bool bFromDispose)
            {
                // A fruit removed because it is being disposed must not schedule new alarms.
                if (!bFromDispose)
                {
                    LifeFruit lifeCracker = this.Owner as LifeFruit;
                    if (lifeCracker != null)
                    {
                        lifeCracker.StartVfxPulsing();
                    }
                }
                base.OnRemoveFromInventory(inventory, bFromDispose);
            }
            #endregion
        }
        #endregion
    }
}
