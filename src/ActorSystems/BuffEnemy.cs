/*
 * Defines the enemy mood buff and how it treats two traits: StoneHearted Sims never receive it,
 * while MeanSpirited Sims receive it with a different mood value and description. ShouldAdd
 * handles the StoneHearted refusal before the base checks. The mood swap lives in the instance's
 * EffectValueForSim, and the description swap happens in OnAddition after the base addition.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffEnemy : Buff
    {
        private const string kMeanSpiritedEnemyDescriptionKey = "Gameplay/Excel/buffs/BuffList:EnemyDescriptionMeanSpirited";

        #region Buff Instances
        public class BuffInstanceEnemy : BuffInstance
        {
            /// <summary>
            /// Public per-instance slot for a Sim. Nothing in this class assigns or reads it, and
            /// Clone does not carry it to the copy.
            /// </summary>
            public Sim EnemySim;

            public BuffInstanceEnemy()
            {
            }

            public BuffInstanceEnemy(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceEnemy(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// MeanSpirited Sims get TraitTuning.MeanSpiritedMoodForEnemyBuff in place of the
            /// stored effect value.
            /// </summary>
            public override int EffectValueForSim(Sim actor)
            {
                if (actor.HasTrait(TraitNames.MeanSpirited))
                {
                    return TuningValues.TraitTuning.MeanSpiritedMoodForEnemyBuff;
                }
                else
                {
                    return base.EffectValueForSim(actor);
                }
            }
        }
        #endregion

        #region Construction
        public BuffEnemy(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceEnemy(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

        #region Update Functions
        /// <summary>
        /// A refusal here skips the base ShouldAdd entirely.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Only check for stonehearted sims, not mean spirited
            if (bm.Actor.HasTrait(TraitNames.StoneHearted) == true)
            {
                return false;
            }

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Normal proces of adding a buff
            base.OnAddition(bm, bi, travelReaddition);

            // For a mean-spirited sim, we want to use different language for this buff
            if (bm.Actor.HasTrait(TraitNames.MeanSpirited) == true)
            {
               // This is set after the base call, so this key replaces whatever description the
               // base addition left on the instance.
               bi.mDescription = kMeanSpiritedEnemyDescriptionKey;
            }
        }
        #endregion
    }
}
