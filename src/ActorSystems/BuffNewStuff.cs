/*
 * Declares the new-stuff buff, a tunable number of new objects a room needs for it, and an
 * instance type that gives Snob Sims their own mood value. CreateBuffInstance returns that
 * instance type, so the Snob check applies to every instance. NewObjectsForBuff exposes the
 * threshold, 2 by default, to code that counts new objects.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffNewStuff : Buff
    {
        #region Tunable Members
        [Tunable, TunableComment("Range:  Number of objects.  Description:  Number of new objects needed in a room to get the 'New Stuff' buff.")]
        private static int kNewObjectsForBuff = 2;
        #endregion

        #region Buff Instances
        public class BuffInstanceNewStuff : BuffInstance
        {
            /// <summary>
            /// Public counter on each instance. Nothing here updates it, and Clone does not copy
            /// it.
            /// </summary>
            public int NewObjectCount;
            
            public BuffInstanceNewStuff()
            {
            }

            public BuffInstanceNewStuff(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceNewStuff(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Snob Sims get TraitTuning.SnobTraitNewStuffMood; any other Sim gets the base value.
            /// </summary>
            public override int EffectValueForSim(Sim actor)
            {
                if (actor.HasTrait(TraitNames.Snob))
                {
                    return TraitTuning.SnobTraitNewStuffMood;
                }
                
                return base.EffectValueForSim(actor);
            }
        }
        #endregion

        #region Properties
        public static int NewObjectsForBuff
        {
            get
            {
                return kNewObjectsForBuff;
            }
        }
        #endregion

        #region Construction
        public BuffNewStuff(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceNewStuff(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
    }
}
