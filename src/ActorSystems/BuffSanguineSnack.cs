/*
 * Stops a vampire's thirst from decaying while the sanguine-snack buff is active and restores
 * normal decay when the buff is removed.
 */
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSanguineSnack : Buff
    {
        public BuffSanguineSnack(BuffData info)
            : base(info)
        { }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.Motives.FreezeDecay(CommodityKind.VampireThirst, false);
            base.OnAddition(bm, bi, travelReaddition);
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.Motives.RestoreDecay(CommodityKind.VampireThirst);
            base.OnRemoval(bm, bi);
        }
    }
}
