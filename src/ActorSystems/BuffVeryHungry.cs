/*
 * Applies the middle hunger stage. It schedules a distress idle, looks for an evil Sim to laugh
 * and removes the other hunger stages and Stuffed. For Sims who are not pets it also starts a
 * HungryWarning cry, which removal stops.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffVeryHungry : Buff
    {
        public BuffVeryHungry(Buff.BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            // The idle priority comes from the instance. This buff's own override returns
            // DistressMedium, one level below Starving's DistressHigh.
            actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);
            TraitFunctions.SearchForEvilSimToTriggerLaugh(bm.Actor);
            actor.BuffManager.RemoveElement(BuffNames.Hungry);
            actor.BuffManager.RemoveElement(BuffNames.Starving);
            actor.BuffManager.RemoveElement(BuffNames.Stuffed);
            if (!actor.IsPet)
            {
                actor.IdleManager.StartCrying(IdleManager.CryingReasons.HungryWarning);
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            if (!bm.Actor.IsPet)
            {
                // The stop pairs with the HungryWarning cry started on addition; pets are skipped
                // on both sides.
                bm.Actor.IdleManager.StopCrying(IdleManager.CryingReasons.HungryWarning);
            }
            base.OnRemoval(bm, bi);
        }

        /// <summary>
        /// Returns DistressMedium whatever the timeout count passed in.
        /// </summary>
        public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
        {
            return IdleAnimationPriority.DistressMedium;
        }
    }
}
