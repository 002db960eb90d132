/*
 * Shuts down fairy aura projection: on addition it removes the soothe, creative and mind
 * projecting buffs and freezes AuraPower decay; on removal it restores decay and resets AuraPower
 * to a tunable value.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFairyAuraFailure : Buff
    {
        [Tunable, TunableComment("The AuraPower will be set to this value on the removal of the Aura Failure buff.")]
        public static float kAuraPowerValueOnRemoval = -50f;

        public BuffFairyAuraFailure(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // All three projecting buffs are removed, whichever one is active.
            bm.RemoveElement(BuffNames.FairyAuraProjectingSoothe);
            bm.RemoveElement(BuffNames.FairyAuraProjectingCreative);
            bm.RemoveElement(BuffNames.FairyAuraProjectingMind);
            bm.Actor.Motives.FreezeDecay(CommodityKind.AuraPower, false);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // The reset only happens when the Sim has an AuraPower motive. With the default tuning
            // the value becomes -50, whatever it was before.
            Motive motive = bm.Actor.Motives.GetMotive(CommodityKind.AuraPower);
            if (motive != null)
            {
                motive.RestoreDecay();
                bm.Actor.Motives.SetValue(CommodityKind.AuraPower, BuffFairyAuraFailure.kAuraPowerValueOnRemoval);
            }
            bi.Dispose(bm);
        }
    }
}
