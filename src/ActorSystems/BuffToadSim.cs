/*
 * Defines a toad transformation buff that refuses sims with any occult type and ghosts, and
 * narrows the outfit components the transformation applies to. ShouldAdd is the gate, and the
 * instance masks the component bits it is given.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems {
    public class BuffToadSim : BuffTransformation {
        public BuffToadSim(BuffData info)
            : base(info) {
        }

        public override BuffInstance CreateBuffInstance() {
            return new BuffInstanceToadSim(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue) {
            // A null OccultManager counts as having no occult type, so only the ghost test can
            // block such a sim.
            if (((bm.Actor.OccultManager != null) && bm.Actor.OccultManager.HasAnyOccultType()) || bm.Actor.SimDescription.IsGhost) {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public class BuffInstanceToadSim : BuffTransformationInstance {
            public BuffInstanceToadSim() {
            }

            public BuffInstanceToadSim(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount) {
            }

            public override BuffInstance Clone() {
                return new BuffInstanceToadSim(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            protected override ulong GetTransformUniformComponents(ulong outfitComponents) {
                ulong num = outfitComponents;
                // The AND drops each bit that is cleared in the fixed mask and passes every other
                // input bit through, so the result never holds a bit the input lacked.
                return num & 18446744073709551603UL;
            }
        }
    }
}
