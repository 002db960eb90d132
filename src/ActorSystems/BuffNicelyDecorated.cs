/*
 * Defines the nicely-decorated room buff with an instance type that replaces the mood value for
 * Sims with the Proper trait. CreateBuffInstance and Clone both produce that type, keeping the
 * override on every copy. ShouldAdd refuses the buff outright while UnfinishedRoom is active on
 * the Sim's buff manager.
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
    public class BuffNicelyDecorated : Buff
    {
        #region Buff Instances
        public class BuffInstanceNicelyDecorated : BuffInstance
        {
            public BuffInstanceNicelyDecorated()
            {
            }

            public BuffInstanceNicelyDecorated(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Proper Sims read TraitTuning.ProperMoodForNicelyDecoratedBuff; others get whatever
            /// the base class computes.
            /// </summary>
            public override int EffectValueForSim(Sim actor)
            {
                if (actor.HasTrait(TraitNames.Proper))
                {
                    return TraitTuning.ProperMoodForNicelyDecoratedBuff;
                }
                else
                {
                    return base.EffectValueForSim(actor);
                }
                
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceNicelyDecorated(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }
        #endregion

        #region Construction
        public BuffNicelyDecorated(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        #region Update Functions
        /// <summary>
        /// Returning false here means the base checks never run for a Sim in an unfinished room.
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
            return new BuffInstanceNicelyDecorated(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
    }
}
