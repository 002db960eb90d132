/*
 * A nauseous buff variant that runs a repeating alarm on the Sim while it is active. On each tick,
 * if the buff's target Sim is inside a rabbit hole, a random roll may cancel all of its
 * interactions and play a nauseous reaction. The buff builds its own instance type, so each Sim's
 * buff carries its own target Sim and alarm handle. OnAddition starts the alarm after the base
 * addition, and both OnRemoval and Dispose remove it.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHerbNausea : BuffNauseous
    {
        /// <summary>
        /// AlarmCallback passes this to RandomUtil.RandomChance on each alarm tick.
        /// </summary>
        [TunableComment("Range: Float.  Description: Chance that this buff will cause Sim to leave a rabbit-hole; " +
            "checked periodically.")]
        [Tunable]
        static float kChanceToLeaveRabbitHole = 10.0f;

        /// <summary>
        /// Repeat interval in Sim minutes for the alarm made in AddAlarm; 20 gives three checks per
        /// Sim hour.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float.  Description: How often the check is made to see if the Sim should leave the " +
            "Rabbit Hole.")]
        static float kTimeIntervalForLeaveCheck = 20.0f; 

        /// <summary>
        /// Per-buff instance that keeps the target Sim and the alarm handle, so alarm state belongs
        /// to one Sim's buff.
        /// </summary>
        public class BuffInstanceHerbNausea : BuffInstance
        {
            /// <summary>
            /// Set only through SetTargetSim; while it is null, each alarm tick does nothing.
            /// </summary>
            CAS.SimDescription mTargetSim = null;
            public AlarmHandle LeaveRabbitHoleAlarmHandle = AlarmHandle.kInvalidHandle;

            public BuffInstanceHerbNausea()
            {
            }
            public BuffInstanceHerbNausea(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Copies only buff, guid, effect value and timeout, so the clone starts with no target
            /// Sim and an invalid alarm handle.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceHerbNausea(this.mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Removes the alarm before base disposal so the repeating callback is not left
            /// registered for a discarded instance.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                RemoveAlarm(bm);
                base.Dispose(bm);
            }

            public override void SetTargetSim(Sims3.Gameplay.CAS.SimDescription targetSim)
            {
                mTargetSim = targetSim;
            }

            public override Sims3.Gameplay.CAS.SimDescription TargetSim
            {
                get
                {
                    return mTargetSim;
                }
            }

            /// <summary>
            /// Registered on the actor as AlarmType.AlwaysPersisted, and the handle is kept so
            /// RemoveAlarm cancels exactly this alarm.
            /// </summary>
            public void AddAlarm(BuffManager bm)
            {
                LeaveRabbitHoleAlarmHandle = bm.Actor.AddAlarmRepeating(kTimeIntervalForLeaveCheck, TimeUnit.Minutes, new AlarmTimerCallback(AlarmCallback), "Alarm Leave Rabbithole check", AlarmType.AlwaysPersisted);
            }

            public void RemoveAlarm(BuffManager bm)
            {
                bm.Actor.RemoveAlarm(LeaveRabbitHoleAlarmHandle);
                // Reset to the invalid handle so the field no longer points at the removed alarm.
                LeaveRabbitHoleAlarmHandle = AlarmHandle.kInvalidHandle;
            }

            public void AlarmCallback()
            {
                // The roll is made only when a target Sim is set, is instantiated in the world and
                // is currently in a rabbit hole.
                if (mTargetSim != null && mTargetSim.CreatedSim != null && mTargetSim.CreatedSim.RabbitHoleCurrent != null && RandomUtil.RandomChance(BuffHerbNausea.kChanceToLeaveRabbitHole))
                {
                    // Cancel what the Sim is doing.
                    mTargetSim.CreatedSim.InteractionQueue.CancelAllInteractions();
                    // Play the nauseous reaction.
                    mTargetSim.CreatedSim.PlayReaction(ReactionTypes.Nauseous, new InteractionPriority(InteractionPriorityLevel.Autonomous), null, ReactionSpeed.AfterInteraction);
                }
            }
        }
        public BuffHerbNausea(Buff.BuffData info)
            : base(info)
        {
        }
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceHerbNausea(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);
            // bi is the instance built by CreateBuffInstance, which is why it carries the alarm
            // fields.
            BuffInstanceHerbNausea binh = bi as BuffInstanceHerbNausea;
            binh.AddAlarm(bm);
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            base.OnRemoval(bm, bi);
            BuffInstanceHerbNausea binh = bi as BuffInstanceHerbNausea;
            binh.RemoveAlarm(bm);
        }
    }
}
