/*
 * Raises a Sim's hygiene when the fresh-clothing buff is added and tells the laundry manager when
 * it is removed.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Rewards;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFreshClothing : Buff
    {
        [Tunable]
        [TunableComment("Range:  0+  Description:  The minimum level of Hygiene reached by the Sim")]
        private static float kHygieneMinimumLevel = 30.0f;

        [Tunable]
        [TunableComment("Range:  0+  Description:  The increase in Hygiene for the Sim")]
        private static float kHygieneIncrease = 10.0f;

        public BuffFreshClothing(BuffData info)
           : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // The new value is computed from the current one, so the result depends on hygiene at
            // the moment of addition.
            float currentHygiene = bm.Actor.Motives.GetValue(CommodityKind.Hygiene);

            // Adds the increase but never leaves hygiene below the floor: with defaults, 5 becomes
            // max(30, 15) = 30 and 50 becomes 60.
            bm.Actor.Motives.SetValue(CommodityKind.Hygiene, Math.Max(kHygieneMinimumLevel, currentHygiene + kHygieneIncrease));
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // On removal, we will inform the LaundryManager that the laundry's freshness buff has expired for this actor
            Sims3.Gameplay.Controllers.LaundryManager.OnFreshClothingBuffRemoved(bm.Actor);
        }
    }
}
