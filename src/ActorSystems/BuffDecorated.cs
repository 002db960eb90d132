/*
 * Defines the decorated-room mood buff, with an instance subclass that swaps in a tuned mood value
 * for Sims with the Proper trait. CreateBuffInstance hands out that subclass and Clone keeps it.
 * ShouldAdd blocks the buff entirely while UnfinishedRoom is active on the same buff manager.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ThoughtBalloons;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffDecorated : Buff
    {
        #region Buff Instances
        public class BuffInstanceDecorated : BuffInstance
        {
            public BuffInstanceDecorated()
            {
            }

            public BuffInstanceDecorated(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// The trait is checked on each call rather than stored, so the result follows the
            /// Sim's traits at the time of asking.
            /// </summary>
            public override int EffectValueForSim(Sim actor)
            {
                if (actor.HasTrait(TraitNames.Proper))
                {
                    return TraitTuning.ProperMoodForDecoratedBuff;
                }
                else
                {
                    return base.EffectValueForSim(actor);
                }
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceDecorated(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }
        #endregion

        #region Construction
        public BuffDecorated(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        #region Update Functions
        /// <summary>
        /// The UnfinishedRoom check runs before the base rules, so an unfinished room wins over any
        /// mood or axis condition the base might accept.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Do not apply if this buff should not
            if (bm.HasElement(BuffNames.UnfinishedRoom) == true)
            {
                return false;
            }

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
        #endregion

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceDecorated(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
    }
}
