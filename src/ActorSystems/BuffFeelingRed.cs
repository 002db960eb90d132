/*
 * Defines a transformation buff that never stacks, and whose instance reports a social bias: the
 * Insulting commodity type paired with a tunable multiplier. ShouldAdd gates the addition,
 * CreateBuffInstance builds the instance, and the two getters hand out the bias values.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems {
    public class BuffFeelingRed : BuffTransformation {
        public BuffFeelingRed(BuffData info)
            : base(info) {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue) {
            // Returns false when the sim already carries FeelingRed, so a second copy is refused;
            // otherwise the base mood check decides.
            if (bm.HasElement(BuffNames.FeelingRed)) {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override BuffInstance CreateBuffInstance() {
            return new BuffInstanceFeelingRed(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public class BuffInstanceFeelingRed : BuffTransformationInstance {
            [Tunable, TunableComment("Range: Floats.  Description:  Multiplier to bias social for Feeling Red Mood")]
            private static float kBiasSocialCommodityTypeMultiplier = 3f;

            public BuffInstanceFeelingRed() {
            }

            public BuffInstanceFeelingRed(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount) {
            }

            public override BuffInstance Clone() {
                // The copy keeps the original's remaining timeout count.
                return new BuffInstanceFeelingRed(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public float GetSocialMultiplier() {
                return kBiasSocialCommodityTypeMultiplier;
            }

            /// <summary>
            /// Read together with GetSocialMultiplier: the Insulting type is the one the multiplier
            /// applies to.
            /// </summary>
            public CommodityTypes GetBiasCommodityType() {
                return CommodityTypes.Insulting;
            }
        }
    }
}
