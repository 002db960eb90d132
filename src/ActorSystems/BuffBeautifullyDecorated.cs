/*
 * Defines a room-decoration mood buff whose instances give Sims with the Proper trait a separate
 * tuned mood value. The buff creates its own instance type through CreateBuffInstance, so the
 * Proper check in EffectValueForSim applies to every instance it makes. ShouldAdd refuses the buff
 * while the Sim's buff manager holds UnfinishedRoom.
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
    public class BuffBeautifullyDecorated : Buff
    {
        #region Buff Instances
        public class BuffInstanceBeautifullyDecorated : BuffInstance
        {
            public BuffInstanceBeautifullyDecorated()
            {
            }

            public BuffInstanceBeautifullyDecorated(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Proper Sims get TraitTuning.ProperMoodForBeautifullyDecoratedBuff regardless of the
            /// instance's stored effect value; all other Sims fall back to the base calculation.
            /// </summary>
            public override int EffectValueForSim(Sim actor)
            {
                if (actor.HasTrait(TraitNames.Proper))
                {
                    return TraitTuning.ProperMoodForBeautifullyDecoratedBuff;
                }
                else
                {
                    return base.EffectValueForSim(actor);
                }
            }

            /// <summary>
            /// Builds the copy from the buff, id, effect value and timeout only; the copy keeps the
            /// Proper override because it has the same type.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceBeautifullyDecorated(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }
        #endregion

        #region Construction
        public BuffBeautifullyDecorated(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        #region Update Functions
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
            return new BuffInstanceBeautifullyDecorated(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
    }
}
