/*
 * Checks, when this buff times out, whether the Sim received a gift while it was active.
 * GiftReceived starts false and is set by outside code. If it is still false at timeout, the Sim
 * is queued to throw a tantrum and given the WhereAreMyGifts buff. The base timeout handling runs
 * in every case.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems.Children;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSpoiled : Buff
    {
        public class BuffInstanceSpoiled : BuffInstance
        {
            /// <summary>
            /// Public and written by outside code; only OnTimeout reads it.
            /// </summary>
            public bool GiftReceived = false;

            public BuffInstanceSpoiled()
            {
            }

            public BuffInstanceSpoiled(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceSpoiled(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }

        public BuffSpoiled(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceSpoiled(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

        public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
        {
            // If bi is an instance of another type, the cast yields null and the tantrum logic is
            // skipped.
            BuffSpoiled.BuffInstanceSpoiled spoiledBuff = bi as BuffSpoiled.BuffInstanceSpoiled;

            if (spoiledBuff != null)
            {
                if (!spoiledBuff.GiftReceived)
                {
                    // Add Got Tantrum Reaction
                    Sim actor = bm.Actor;
                    // The tantrum targets the Sim itself at high priority and is placed next in
                    // its queue.
                    InteractionInstance tantrum = Sim.GiveGiftTantrum.Singleton.CreateInstance(actor, actor, new InteractionPriority(InteractionPriorityLevel.High), false, false);
                    actor.InteractionQueue.AddNext(tantrum);

                    actor.BuffManager.AddElement(BuffNames.WhereAreMyGifts, Origin.FromGettingGifts);

                }
            }

            // Runs for every timeout reason, whether or not a tantrum was queued.
            base.OnTimeout(bm, bi, reason);
        }
    }
}
