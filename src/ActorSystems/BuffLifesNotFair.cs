/*
 * Lowers fun when the life's-not-fair buff is added, and only Sims with the Dramatic trait can
 * receive the buff.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffLifesNotFair : Buff
    {
        [TunableComment("penalty to fun when the life's not fair buff is added (note: expecting this to be set to a negative number)")]
        [Tunable]
        private static float kLifesNotFairFunPenalty = -20f;

        public BuffLifesNotFair(BuffData info)
            : base(info)
        { }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Only the trait check decides; base.ShouldAdd is never consulted.
            return bm.Actor.HasTrait(TraitNames.Dramatic);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);
            // Applied on every call, including travel re-additions; with the default of -20, a fun
            // value of 30 drops to 10.
            bm.Actor.Motives.ChangeValue(CommodityKind.Fun, kLifesNotFairFunPenalty);
        }
    }
}
