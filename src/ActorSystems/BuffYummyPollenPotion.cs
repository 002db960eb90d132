/*
 * Raises Hunger by kHungerMotiveAddition when the buff is first applied. A readdition after travel
 * skips the change so it is not granted twice, and the base handler runs either way.
 */
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace.Enums;


namespace Sims3.Gameplay.ActorSystems
{
    public class BuffYummyPollenPotion : Buff
    {
        public BuffYummyPollenPotion(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            if (!travelReaddition)
            {
                bm.Actor.Motives.ChangeValue(CommodityKind.Hunger, kHungerMotiveAddition);
            }
            base.OnAddition(bm, bi, travelReaddition);
        }

        /// <summary>
        /// Private tunable; the default 15 goes straight to ChangeValue as a motive delta.
        /// </summary>
        [TunableComment("Motive amount to be added the Hunger")]
        [Tunable]
        private static float kHungerMotiveAddition = 15f;
    }
}
