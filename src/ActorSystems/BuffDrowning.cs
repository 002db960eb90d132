/*
 * Models drowning as a timed buff. If it times out while a Sim who is not pregnant is still
 * swimming, that Sim dies. On addition, a swimming Sim gets a get-out-of-pool interaction queued.
 * A pregnant Sim also has the timeout count set to -1 and gets a repeating alarm, stored on the
 * buff instance, that re-queues the exit. After a load, OnLoadFixup restores the Sim reference and
 * the alarm on the instance. Removal deletes the alarm and grants fear when the Sim is in a tomb
 * room.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffDrowning : Buff
    {
        public BuffDrowning(Buff.BuffData info)
            : base(info)
        {
        }
        /// <summary>
        /// This value is both the first delay and the repeat interval of the pregnancy alarm. At
        /// the default of 5, the exit is re-queued at minutes 5, 10, 15 and so on.
        /// </summary>
        [Tunable, TunableComment("Frequency that the sim will try to get out of the pool if pregnant and 'drowning' in minutes")]
        public static float kPregnantGetOutOfPoolTime = 5f;

        /// <summary>
        /// Negative because fear is a negative mood value. It goes through BuffFear.GiveFear, which
        /// scales it by the Sim's traits and visa level before applying it.
        /// </summary>
        [Tunable]
        private static int kFearBuffStrengthFromAlmostDrowningInTomb = -80;

        public class BuffInstanceDrowning : BuffInstance
        {
            /// <summary>
            /// Set in OnAddition or OnLoadFixup. PregnantAlarmCallback reads it, so it has to be
            /// set before the alarm is created.
            /// </summary>
            public Sim mSim;
            /// <summary>
            /// OnRemoval removes this alarm only when it differs from kInvalidHandle. OnLoadFixup
            /// creates a new alarm only when it still equals kInvalidHandle.
            /// </summary>
            public AlarmHandle mPregnancyPoolAlarm;

            public BuffInstanceDrowning()
                : base()
            {
            }
            public BuffInstanceDrowning(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            //Clone
            public override BuffInstance Clone()
            {
                // Copies only the buff, guid, effect value and timeout count. The Sim reference
                // and the alarm handle are not carried over.
                return new BuffInstanceDrowning(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Queues the exit only while the Sim is both pregnant and in the swimming posture.
            /// Once either stops holding, each firing does nothing until removal deletes the alarm.
            /// </summary>
            public void PregnantAlarmCallback()
            {
                SwimmingInPool swimmingInPool = mSim.Posture as SwimmingInPool;
                if (mSim.SimDescription.IsPregnant && swimmingInPool != null)                                 
                {
                    InteractionInstance ii = GetOutOfPool.Singleton.CreateInstance(swimmingInPool.Container, mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false);
                    mSim.InteractionQueue.AddNextIfPossible(ii);
                }
            }

            /// <summary>
            /// Restores the Sim reference that the callback needs. The alarm is re-created only if
            /// the loaded Sim is swimming, pregnant and has no recorded handle.
            /// </summary>
            public override bool OnLoadFixup(Sim actor)
            {
                mSim = actor;
                SwimmingInPool swimmingInPool = mSim.Posture as SwimmingInPool;

                if (swimmingInPool != null &&
                    mPregnancyPoolAlarm == AlarmHandle.kInvalidHandle &&
                        mSim.SimDescription.IsPregnant)
                {
                    mPregnancyPoolAlarm = mSim.AddAlarmRepeating(BuffDrowning.kPregnantGetOutOfPoolTime, TimeUnit.Minutes, PregnantAlarmCallback, BuffDrowning.kPregnantGetOutOfPoolTime, TimeUnit.Minutes, "Pregnant Get Out", AlarmType.DeleteOnReset);
                }

                return base.OnLoadFixup(actor);
            }
        }

        /// <summary>
        /// Refuses the buff while a Drowning buff is already present. An active drowning is
        /// therefore never added a second time.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Shouldn't already be drowning
            if (bm.HasElement(BuffNames.Drowning))
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override BuffInstance CreateBuffInstance()
        {
            BuffInstanceDrowning bi = new BuffInstanceDrowning(this, BuffGuid, EffectValue, TimeoutSimMinutes);

            return bi;

        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            TraitFunctions.SearchForUnrelatedEvilSimToTriggerLaugh(bm.Actor);
            SwimmingInPool swimmingInPool = bm.Actor.Posture as SwimmingInPool;
            if (swimmingInPool != null)
            {
                // Pregnant swimmers are pushed out at once, and the repeating alarm keeps retrying
                // the exit in case the first attempt does not stick.
                if (bm.Actor.SimDescription.IsPregnant)
                {
                    InteractionInstance ii = GetOutOfPool.Singleton.CreateInstance(swimmingInPool.Container, bm.Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false);
                    bm.Actor.InteractionQueue.AddNextIfPossible(ii);

                    BuffInstanceDrowning bid = bi as BuffInstanceDrowning;
                    if (bid != null)
                    {
                        bid.mSim = bm.Actor;
                        bid.mPregnancyPoolAlarm = bm.Actor.AddAlarmRepeating(kPregnantGetOutOfPoolTime, TimeUnit.Minutes, bid.PregnantAlarmCallback, kPregnantGetOutOfPoolTime, TimeUnit.Minutes, "Pregnant Get Out", AlarmType.DeleteOnReset);
                    }
                    // The timeout count becomes -1 instead of a remaining time. OnTimeout also
                    // skips pregnant Sims, so neither path kills them.
                    bi.mTimeoutCount = -1;
                }
                else
                {
                    // The exit and the scream balloon happen only when no interaction is running
                    // or the current one reports no positive Energy update. Otherwise nothing is
                    // queued, and the Sim stays in the pool while the timeout runs down.
                    if (bm.Actor.CurrentInteraction == null ||
                        bm.Actor.CurrentInteraction.GetCommodityUpdate(CommodityKind.Energy) <= 0)
                    {
                        InteractionInstance ii = GetOutOfPool.Singleton.CreateInstance(swimmingInPool.Container, bm.Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                        bm.Actor.InteractionQueue.AddNextIfPossible(ii);
                        ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData("balloon_moodlet_drowning");
                        bd.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                        bd.mPriority = ThoughtBalloonPriority.High;
                        bm.Actor.ThoughtBalloonManager.ShowBalloon(bd);
                    }
                }
            }
        }
        /// <summary>
        /// Death needs all three conditions at once: the reason is an actual timeout, the Sim is
        /// still in the swimming posture, and the Sim is not pregnant. Other removal reasons never
        /// kill.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
        {
            if (reason == OnTimeoutReasons.kBuffTimedOut && bm.Actor.Posture is SwimmingInPool && !bm.Actor.SimDescription.IsPregnant)
            {
                //if the sim is still not out of the pool then then the buff expired. kill the sim
                ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData("balloon_moodlet_drowning");
                bd.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                bd.mPriority = ThoughtBalloonPriority.High;
                bm.Actor.ThoughtBalloonManager.ShowBalloon(bd);
                bm.Actor.Kill(SimDescription.DeathType.Drown);
            }

        }

        /// <summary>
        /// The alarm is removed first, so the exit callback stops once the buff is gone. The
        /// tomb-room fear then applies on any removal, including a successful escape from the pool.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceDrowning bid = bi as BuffInstanceDrowning;
            if (bid != null && bid.mPregnancyPoolAlarm != AlarmHandle.kInvalidHandle)
            {
                bm.Actor.RemoveAlarm(bid.mPregnancyPoolAlarm);
            }

            if (TombRoomManager.IsObjectInATombRoom(bm.Actor))
            {
                BuffFear.GiveFear(bm.Actor, BuffDrowning.kFearBuffStrengthFromAlmostDrowningInTomb, Origin.FromSwimming);
            }

            base.OnRemoval(bm, bi);
        }
        

        
    }
}
