/*
 * Buff whose addition and removal overrides have empty bodies, so neither hook does anything; the
 * constructor just passes its data to Buff.
 */
namespace Sims3.Gameplay.ActorSystems
{
    using Sims3.Gameplay.Actors;

    public class BuffRejected : Buff
    {
        public BuffRejected(Buff.BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {

        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
        }
    }
}
