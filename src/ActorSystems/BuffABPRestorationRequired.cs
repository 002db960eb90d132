/*
 * Distress buff: on addition it schedules an idle on the Sim's idle manager at the instance's
 * distress priority, then runs the base addition.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffABPRestorationRequired : Buff
    {
        public BuffABPRestorationRequired(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);
            base.OnAddition(bm, bi, travelReaddition);
        }

        /// <summary>
        /// The priority is DistressMedium whatever the timeout count.
        /// </summary>
        public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
        {
            return IdleAnimationPriority.DistressMedium;
        }
    }
}
