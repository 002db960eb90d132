/*
 * Gives a Sim a visible stink effect at the neck and makes nearby Sims react as they do to a
 * smelly Sim. A custom instance type holds the effect and a reaction broadcaster, which are
 * created in OnAddition and released in the instance's Dispose, called from OnRemoval. The
 * broadcaster settings and the enter and exit callbacks come from BuffSmelly, so both buffs
 * trigger the same Disgusted handling. The buff is refused while GarlicBreath or Smelly is already
 * active.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffGarlicBreath : Buff
    {
        public BuffGarlicBreath(Buff.BuffData info) : base(info)
        {
        }

        /// <summary>
        /// Overriding this makes the manager store a BuffInstanceGarlicBreath, which OnAddition
        /// casts bi back to.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceGarlicBreath(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
            {
                return false;
            }
            // Smelly already covers this, and BuffSmelly removes GarlicBreath when it is added, so
            // the two never coexist.
            return !bm.HasElement(BuffNames.GarlicBreath) && !bm.HasElement(BuffNames.Smelly);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceGarlicBreath instance = bi as BuffInstanceGarlicBreath;
            instance.Effect = VisualEffect.Create("stinkBaby");
            Vector3 offset = new Vector3(0f, 0.06f, 0.16f);
            // The effect is started only if parenting to the neck joint succeeds; otherwise it is
            // created but left idle until Dispose.
            if (instance.Effect.ParentTo(bm.Actor, Sim.FXJoints.Neck, ref offset))
            {
                instance.Effect.Start();
            }
            ReactionBroadcasterParams broadcasterParams = BuffSmelly.GetSmellyReactionBroadcasterParams();
            instance.Irb = new ReactionBroadcaster(bm.Actor, broadcasterParams, BuffSmelly.OnEnterBroadcastCallback, BuffSmelly.OnExitBroadcastCallback);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Dispose on the instance releases the broadcaster and the effect before the base
            // disposal.
            bi.Dispose(bm);
        }

        public class BuffInstanceGarlicBreath : BuffInstance
        {
            public ReactionBroadcaster Irb;
            public VisualEffect Effect;

            public BuffInstanceGarlicBreath() : base()
            {
            }

            public BuffInstanceGarlicBreath(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // A clone copies only the base values, so it starts with no broadcaster or effect
                // of its own.
                return new BuffInstanceGarlicBreath(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void Dispose(BuffManager bm)
            {
                if (Irb != null)
                {
                    Irb.Dispose();
                    Irb = null;
                }
                if (Effect != null)
                {
                    Effect.Stop();
                    // As with the smelly instances, the effect is stopped, disposed and dropped.
                    Effect.Dispose();
                    Effect = null;
                }
                base.Dispose(bm);
            }
        }
    }
}
