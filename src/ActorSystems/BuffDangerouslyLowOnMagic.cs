/*
 * When added to a Sim, removes the LowOnMagic and DepletedMagic buffs from that Sim's buff
 * manager, so those two do not stay alongside this buff.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffDangerouslyLowOnMagic : Buff
    {
        public BuffDangerouslyLowOnMagic(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            actor.BuffManager.RemoveElement(BuffNames.LowOnMagic);
            actor.BuffManager.RemoveElement(BuffNames.DepletedMagic);
        }
    }
}
