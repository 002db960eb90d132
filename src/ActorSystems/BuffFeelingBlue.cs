/*
 * Defines a transformation buff whose instance raises the sim's Musical skill gain modifier by a
 * tunable amount while its effects are applied. ApplyEffects adds the amount and RemoveEffects
 * subtracts the same static value, each before handing off to the base transformation logic.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System;

namespace Sims3.Gameplay.ActorSystems {
    public class BuffFeelingBlue : BuffTransformation {
        /// <summary>
        /// Read on both apply and remove: with the default 1, adding then subtracting returns the
        /// Musical modifier to where it started, but a change between the two calls would leave the
        /// difference behind.
        /// </summary>
        [TunableComment("Range: Floats.  Description:  Modifier to Musical Skills for Feeling Blue Mood"), Tunable]
        private static float kSkillGainModifierFeelingBlue = 1f;

        public BuffFeelingBlue(BuffData info)
            : base(info) {
        }

        public override BuffInstance CreateBuffInstance() {
            return new BuffInstanceFeelingBlue(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public class BuffInstanceFeelingBlue : BuffTransformationInstance {
            public BuffInstanceFeelingBlue() {
            }

            public BuffInstanceFeelingBlue(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount) {
            }

            public override BuffInstance Clone() {
                // Keeps the remaining timeout count, so the copy carries on the musical modifier
                // behavior for the time left.
                return new BuffInstanceFeelingBlue(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            protected override void ApplyEffects(Sim actor, BuffInstance bi) {
                actor.SkillManager.AddToCategoryGainModifier(SkillCategory.Musical, kSkillGainModifierFeelingBlue);
                base.ApplyEffects(actor, bi);
            }

            public override void RemoveEffects(Sim actor, BuffInstance bi) {
                actor.SkillManager.SubtractFromCategoryGainModifier(SkillCategory.Musical, kSkillGainModifierFeelingBlue);
                base.RemoveEffects(actor, bi);
            }
        }
    }
}
