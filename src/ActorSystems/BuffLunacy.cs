/*
 * Makes a Sim freak out when the buff is added, then keeps a random alarm chain running. Every 30
 * to 180 sim-minutes, AddRandomSocial either queues another freak-out or forces an embrace or slap
 * on another Sim on the lot, then schedules the next alarm. Alarm handles are kept per Sim in
 * mSocialAlarms so OnRemoval can cancel the right one. mActorSim must be set before
 * ResetRandomSocialAlarm or AddRandomSocial runs, since both read it.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;

using Sims3.Gameplay.Abstracts;

using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffLunacy : Buff
    {
        /// <summary>
        /// Held on the Buff rather than on a BuffInstance, so this state and the alarm below only
        /// describe the Sim being handled right now; each Sim's own alarm is kept in mSocialAlarms.
        /// </summary>
        private Sim mActorSim;

        /// <summary>
        /// One pending alarm per Sim; the entry is replaced on each reschedule and dropped in
        /// OnRemoval.
        /// </summary>
        private Dictionary<Sim, AlarmHandle> mSocialAlarms = new Dictionary<Sim, AlarmHandle>();

        /// <summary>
        /// Mirrors only the most recently scheduled handle; the dictionary is what cancelling
        /// relies on.
        /// </summary>
        public AlarmHandle mRandomSocialAlarm = AlarmHandle.kInvalidHandle;




        public BuffLunacy(Buff.BuffData info)
            : base(info)
        {
        }

        [Tunable]
        [TunableComment("Range:  0-1  Description:  Chance of doing a Lunatic social or freak out social")]
        public static float kChanceFreakOutSocial = 0.5f;

        [TunableComment("Minimum time after doing last social to do a new one")]
        [Tunable]
        public static float kMinRange = 30.0f;

        [TunableComment("Maximum time after doing last social to do a new one")]
        [Tunable]
        public static float kMaxRange = 180.0f;

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Queued next at CriticalNPCBehavior priority so the freak-out comes ahead of the
            // Sim's other queued actions.
            InteractionInstance instance = Sim.LunacyFreakOut.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
            bm.Actor.InteractionQueue.AddNext(instance);

            this.mActorSim = bm.Actor;

            ResetRandomSocialAlarm();

            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            AlarmHandle handle;
            if (mSocialAlarms.TryGetValue(bm.Actor, out handle))
            {
                bm.Actor.RemoveAlarm(handle);
                mSocialAlarms.Remove(bm.Actor);
            }
            mRandomSocialAlarm = AlarmHandle.kInvalidHandle;

            mActorSim = null;

            base.OnRemoval(bm, bi);
        }

        /// <summary>
        /// Cancels this Sim's pending alarm, if any, then schedules a new one after a random delay.
        /// For example, NextDouble 0.5 gives 30 + 0.5 × 150 = 105 minutes. The delegate captures
        /// the local actor and writes it back to mActorSim before AddRandomSocial, because the
        /// field may name another Sim by the time the alarm fires.
        /// </summary>
        private void ResetRandomSocialAlarm()
        {
            Sim actor = this.mActorSim;
            AlarmHandle handle;
            this.mRandomSocialAlarm = this.mSocialAlarms.TryGetValue(actor, out handle) ? handle : AlarmHandle.kInvalidHandle;
            if (this.mRandomSocialAlarm != AlarmHandle.kInvalidHandle)
            {
                this.mActorSim.RemoveAlarm(this.mRandomSocialAlarm);
                this.mRandomSocialAlarm = AlarmHandle.kInvalidHandle;
            }
            float randomTime = kMinRange + (float)(RandomGen.NextDouble() * (kMaxRange - kMinRange));
            this.mRandomSocialAlarm = actor.AddAlarm(randomTime, TimeUnit.Minutes, delegate { this.mActorSim = actor; AddRandomSocial(); }, "Buff Lunacy Social", AlarmType.NeverPersisted);
            this.mSocialAlarms[actor] = this.mRandomSocialAlarm;
        }

        /// <summary>
        /// Picks a freak-out when the actor is alone on the lot or on a 33% roll. Otherwise it
        /// forces a social on a random other Sim, and an empty lot gets neither. It always
        /// reschedules at the end, so the chain stops only through OnRemoval.
        /// </summary>
        public void AddRandomSocial()
        {
            List<Sim> sims = new List<Sim>(mActorSim.LotCurrent.GetSims());

            if (sims.Count == 1 || RandomUtil.RandomChance01(0.33f))
            {
                InteractionInstance instance = Sim.LunacyFreakOut.Singleton.CreateInstance(mActorSim, mActorSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
                mActorSim.InteractionQueue.AddNext(instance);
            }
            else if (sims.Count > 1)
            {
                Sim selectedSim = RandomUtil.GetRandomObjectFromList<Sim>(sims);
                int attempts = 0;

                // Rerolls while the pick is the actor itself; after 51 rerolls it stops and keeps
                // the last pick.
                while(mActorSim == selectedSim)
                {
                    if (attempts++ > 50)
                    {
                        break;
                    }
                    selectedSim = RandomUtil.GetRandomObjectFromList<Sim>(sims);
                }

                if (RandomUtil.CoinFlip())
                {
                    Sim.ForceSocial(mActorSim, selectedSim, "Lunatic Embrace", InteractionPriorityLevel.UserDirected, true);
                }
                else
                {
                    Sim.ForceSocial(mActorSim, selectedSim, "Lunatic Slap", InteractionPriorityLevel.UserDirected, true);
                }
            }

            ResetRandomSocialAlarm();
        }
    }
}
