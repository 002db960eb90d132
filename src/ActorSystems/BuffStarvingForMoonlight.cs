/*
 * Implements the Starving For Moonlight buff, which the buff system may add only to Sims carrying
 * the hidden fairy trait. On addition it records the owner and creates a persisted alarm that
 * calls ChangeIdle after kIdleChangeTime. On removal it destroys that alarm and clears the owner.
 * The order matters: CreateIdleAlarm needs mOwner already set, and DestroyIdleAlarm both uses and
 * clears it.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffStarvingForMoonlight : Sims3.Gameplay.ActorSystems.Buff
    {
        /// <summary>
        /// CreateIdleAlarm passes this value with TimeUnit.Minutes, so it is counted in sim
        /// minutes.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0 - x float - Description:  check for idle change every 'x' seconds")]
        private static float kIdleChangeTime = 5;
        /// <summary>
        /// A percentage handed to RandomUtil.RandomChance in ChangeIdle.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0 - x float - Description:  chance of tired idle being called")]
        private static float kChanceOfTiredIdle = 10;

        // -- fairy specific code for starving for moonlight buff
        public class BuffInstanceStarvingForMoonlight : BuffInstance
        {
            public Sim mOwner = null;
            public AlarmHandle mIdleAlarm = AlarmHandle.kInvalidHandle;

            public BuffInstanceStarvingForMoonlight() : base () {}
            public BuffInstanceStarvingForMoonlight(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount) {}

            /// <summary>
            /// Requires mOwner to be set; calling it again before DestroyIdleAlarm would overwrite
            /// the stored handle of the earlier alarm.
            /// </summary>
            public void CreateIdleAlarm()
            {
                // -- generate alarm that triggers the change idle method for the sim
                mIdleAlarm = mOwner.AddAlarm(BuffStarvingForMoonlight.kIdleChangeTime, TimeUnit.Minutes, new AlarmTimerCallback(ChangeIdle), "Starving For Moodlight Buff", AlarmType.AlwaysPersisted);
                mOwner.AlarmWillYield(mIdleAlarm);
            }

            /// <summary>
            /// Uses mOwner to remove the alarm and then clears it, so it is meant to run once per
            /// addition; a second call would find no owner.
            /// </summary>
            public void DestroyIdleAlarm()
            {
                // -- remove idle change alarm
                mOwner.RemoveAlarm(mIdleAlarm);
                mIdleAlarm = AlarmHandle.kInvalidHandle;
                mOwner = null;
            }

            public void ChangeIdle()
            {
                RandomUtil.RandomChance(BuffStarvingForMoonlight.kChanceOfTiredIdle);
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceStarvingForMoonlight(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }

        public BuffStarvingForMoonlight(Buff.BuffData info) : base(info) {}

        /// <summary>
        /// Gate run before the buff is added: non-fairies are refused outright, and fairies fall
        /// through to the base mood-axis test.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if(!bm.Actor.TraitManager.HasElement(TraitNames.FairyHiddenTrait))
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // The owner is stored first because CreateIdleAlarm adds the alarm through mOwner.
            BuffInstanceStarvingForMoonlight smbi = bi as BuffInstanceStarvingForMoonlight;
            smbi.mOwner = bm.Actor;
            smbi.CreateIdleAlarm();

            base.OnAddition(bm, bi, travelReaddition);
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceStarvingForMoonlight smbi = bi as BuffInstanceStarvingForMoonlight;

            // -- remove idle change alarm
            smbi.DestroyIdleAlarm();
            base.OnRemoval(bm, bi);
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceStarvingForMoonlight(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
    }
}
