/*
 * On addition, gives the Sim a "Woken Up" active topic with no related Sim attached, then runs the
 * base addition.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffRudeAwakening : Buff
    {
        public BuffRudeAwakening(BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            ActiveTopic.AddToSim(bm.Actor, "Woken Up", (SimDescription)null);
            base.OnAddition(bm, bi, travelReaddition);
        }
    }
}
