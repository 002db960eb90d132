/*
 * Marks a Sim as out of magic. Adding it removes the LowOnMagic and DangerouslyLowOnMagic buffs.
 * Removing it resets the MagicFatigue motive to a tunable recovery value.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffDepletedMagic : Buff
    {
        [TunableComment("MagicFatigue motive gets set to this value when this buff wears off. Range: -100 to 100"), Tunable]
        private static float kRecoveryValue;

        public BuffDepletedMagic(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            actor.BuffManager.RemoveElement(BuffNames.LowOnMagic);
            actor.BuffManager.RemoveElement(BuffNames.DangerouslyLowOnMagic);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sim actor = bm.Actor;
            actor.Motives.SetValue(CommodityKind.MagicFatigue, kRecoveryValue, 0f);
        }
    }
}
