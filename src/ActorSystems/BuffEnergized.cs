/*
 * When the energized buff is added, fills the Sim's Energy and BatteryPower motives to their
 * maximum, then runs the base addition logic.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffEnergized : Buff
    {
        public BuffEnergized(BuffData info)
            : base(info)
        { }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.Motives.SetMax(CommodityKind.Energy);
            bm.Actor.Motives.SetMax(CommodityKind.BatteryPower);

            base.OnAddition(bm, bi, travelReaddition);
        }

    }
}
