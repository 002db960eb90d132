/*
 * Plays a named visual effect on a host object in a repeating on/off cycle driven by
 * never-persisted alarms on the host. FlamesOffContinueOscillating stops the effect and schedules
 * FlamesOnContinueOscillating after a random spacing. That method starts the effect and schedules
 * the off step after a random duration, so the cycle runs until StopFlames. Both ranges come from
 * FlameFruit's tuning arrays. Each step clears both alarm handles first, so at most one alarm is
 * pending.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class OscilatingVfxHelper
    {
        private const Slot kFlameVfxSlot = (Slot)0x318A282Cu;

        private VisualEffect mFlameVfx;
        private AlarmHandle mFlameOnHandle = AlarmHandle.kInvalidHandle;
        private AlarmHandle mFlameOffHandle = AlarmHandle.kInvalidHandle;
        private string mVfxName;
        private GameObject mHost;

        public OscilatingVfxHelper() { }
        public OscilatingVfxHelper(GameObject host, string vfxName)
        {
            mHost = host;
             mVfxName = vfxName;
        }

        private void FlameVfxOn()
        {
            // Disposes any running effect first, so turning the effect on twice does not leave one
            // behind.
            FlameVfxOff();
            mFlameVfx = VisualEffect.Create(mVfxName);
            mFlameVfx.ParentTo(mHost, kFlameVfxSlot);
            mFlameVfx.Start();
        }
        private void FlameVfxOff()
        {
            if (mFlameVfx != null)
            {
                mFlameVfx.Stop();
                mFlameVfx.Dispose();
                mFlameVfx = null;
            }
        }
        private void FlamesOnContinueOscillating()
        {
            RemoveFlameAlarms();
            FlameVfxOn();
            // With the starting tuning of 1 to 4, the flames stay lit for between 1 and 4 Sim
            // minutes.
            float duration = RandomUtil.GetFloat(FlameFruit.kFlameVfxDuration[0], FlameFruit.kFlameVfxDuration[1]);
            // NeverPersisted, so the cycle is not kept across a save and the owner must start it
            // again.
            mFlameOnHandle = mHost.AddAlarm(duration, TimeUnit.Minutes, FlamesOffContinueOscillating, "FlameFruitVfxOnAlarm", AlarmType.NeverPersisted);
        }
        public void FlamesOffContinueOscillating()
        {
            RemoveFlameAlarms();
            FlameVfxOff();
            float spacing = RandomUtil.GetFloat(FlameFruit.kFlameVfxSpacing[0], FlameFruit.kFlameVfxSpacing[1]);
            mFlameOffHandle = mHost.AddAlarm(spacing, TimeUnit.Minutes, FlamesOnContinueOscillating, "FlameFruitVfxOffAlarm", AlarmType.NeverPersisted);
        }
        private void RemoveFlameAlarms()
        {
            mHost.RemoveAlarm(mFlameOnHandle);
            mHost.RemoveAlarm(mFlameOffHandle);
            // Resets both handles so the next RemoveFlameAlarms does not target alarms that were
            // already removed.
            mFlameOnHandle = mFlameOffHandle = AlarmHandle.kInvalidHandle;
        }

        public void StopFlames() { RemoveFlameAlarms(); FlameVfxOff(); }
        /// <summary>
        /// Lights the effect permanently: the alarms are cleared and no off step is scheduled.
        /// </summary>
        public void FlameOn() { RemoveFlameAlarms(); FlameVfxOn(); }
    }
}
