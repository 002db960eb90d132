/*
 * Gives Sims with the Dramatic trait a fun boost and a forced reaction when the big-deal buff is
 * added; all other Sims are refused the buff.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffBigDeal : Buff
    {
        [Tunable]
        [TunableComment("bonus to fun when the big deal buff is added")]
        private static float kBigDealFunBonus = 20.0f;

        public BuffBigDeal(BuffData info)
            : base(info)
        { }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Returns the trait check alone and never consults base.ShouldAdd, so the mood axis
            // and value play no part in the decision.
            return bm.Actor.HasTrait(TraitNames.Dramatic);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);
            // A re-addition after travel still runs the base handling but skips the fun bonus and
            // the reaction, so each happens once per real addition.
            if (travelReaddition)
            {
                return;
            }
            bm.Actor.Motives.ChangeValue(CommodityKind.Fun, kBigDealFunBonus);

            //dramatic sims get a weird reaction to making a big deal out of something
            bm.Actor.PlayReaction(ReactionTypes.Yawn, new InteractionPriority(InteractionPriorityLevel.High), null, ReactionSpeed.AfterInteraction);
        }


    }
}
