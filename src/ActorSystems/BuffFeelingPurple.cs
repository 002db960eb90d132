/*
 * Defines a transformation buff whose only addition is a no-stacking rule: ShouldAdd declines when
 * FeelingPurple is already present and otherwise defers to the base check.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems {
    public class BuffFeelingPurple : BuffTransformation {
        public BuffFeelingPurple(BuffData info)
            : base(info) {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue) {
            if (bm.HasElement(BuffNames.FeelingPurple)) {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }
}
