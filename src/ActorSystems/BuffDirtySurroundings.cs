/*
 * Gives Proper Sims a different mood effect from a dirty-surroundings buff. The buff hands out its
 * own instance type. That instance answers EffectValueForSim with a trait-tuned value in place of
 * the default.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffDirtySurroundings - Buff
    public class BuffDirtySurroundings : Buff
    {
        public class BuffInstanceDirtySurroundings : BuffInstance
        {
            public BuffInstanceDirtySurroundings()
            {
            }

            public BuffInstanceDirtySurroundings(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Proper Sims get TraitTuning.ProperMoodForDirtySurroundingsBuff; any other Sim gets
            /// the base value, seeded from the buff's EffectValue by CreateBuffInstance.
            /// </summary>
            public override int EffectValueForSim(Sim actor)
            {
                if (actor.HasTrait(TraitNames.Proper))
                {
                    return TraitTuning.ProperMoodForDirtySurroundingsBuff;
                }
                return base.EffectValueForSim(actor);
            }

            /// <summary>
            /// Clone must return this subclass, or a copied instance would lose the Proper
            /// override.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceDirtySurroundings(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }

        public BuffDirtySurroundings(BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Without this override the default instance would be used and Proper Sims would receive
        /// the ordinary effect.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceDirtySurroundings(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
    }
    #endregion
}
