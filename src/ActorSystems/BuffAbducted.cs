/*
 * When this temperature buff times out, it may give the Male Pregnancy buff to the Sim. The Sim
 * must be male, young adult or older, have no occult type, and be outside a university world. The
 * base timeout handling runs afterwards in every case.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffAbducted : SharedTemperatureBuffs
    {
        /// <summary>
        /// RandomChance01 reads this as a 0-1 probability on each qualifying timeout.
        /// </summary>
        [TunableComment("Range: 0.0 - 1.0.  The percent chance a valid male Sim will get the Male Pregnancy buff on timeout.")]
        [Tunable]
        static float kChanceMalePregnancy = 1.0f;

        public BuffAbducted(Buff.BuffData info) : base(info)
        {
        }
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            CAS.SimDescription simDesc = bm.Actor.SimDescription;
            if (!GameUtils.IsUniversityWorld() && simDesc.IsMale && simDesc.YoungAdultOrAbove && !simDesc.OccultManager.HasAnyOccultType())
            {
                if (RandomUtil.RandomChance01(kChanceMalePregnancy))
                {
                    bm.AddElement(BuffNames.MalePregnancy, Origin.None);
                }
            }
            base.OnTimeout(bm, bi, reason);
        }
    }
}
