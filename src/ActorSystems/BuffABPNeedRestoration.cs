/*
 * Distress buff: on addition it asks the Sim's idle manager to schedule an idle at the instance's
 * distress priority, then runs the base addition.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffABPNeedRestoration : Buff
    {
        public BuffABPNeedRestoration(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);
            base.OnAddition(bm, bi, travelReaddition);
        }

        /// <summary>
        /// The priority is LowestDistressPriority whatever the timeout count.
        /// </summary>
        public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
        {
            return IdleAnimationPriority.LowestDistressPriority;
        }
    }
}
