/*
 * On timeout, a single random roll adds either Oddly Powerful or Nauseous, and then the base
 * timeout logic runs.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffRadioactiveBugBite : Buff
    {
        /// <summary>
        /// At 0.4, about four in ten timeouts give Oddly Powerful and the rest Nauseous, both with
        /// the radioactive bug bite origin.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 1  Description:  This is the chance that the sim will receive the Oddly Powerful " +
            "buff when this buff times out. Otherwise they will become Nauseous")]
        static float kOddlyPowerfulChance = 0.4f;


        public BuffRadioactiveBugBite(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
        {
            if (RandomUtil.RandomChance01(kOddlyPowerfulChance))
            {
                bm.AddElement(BuffNames.OddlyPowerful, Origin.FromRadioactiveBugBite);
            }
            else
            {
               bm.AddElement(BuffNames.Nauseous, Origin.FromRadioactiveBugBite);
            }
            base.OnTimeout(bm, bi, reason);
        }
    }
}
