/*
 * Turns the power-nap buff into an actual nap followed by a full refill. On addition it queues a
 * high-priority pass-out interaction as the actor's next action. On removal it sets six motives to
 * their maximum.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.ActorSystems
{
   public class BuffPowerNap : Buff
   {
      public BuffPowerNap(Buff.BuffData info)
         : base(info)
      {
      }

      public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
      {
         BuffExhausted.PassOut instance = BuffExhausted.PassOut.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.High), false, false) as BuffExhausted.PassOut;
         // The pass-out length below is taken from this instance's remaining timeout, so the nap
         // lasts as long as the buff.
         instance.IgnoreExhaustedBuff = true;
         instance.PassOutMinutesOverride = bi.mTimeoutCount;
         bm.Actor.InteractionQueue.AddNext(instance);
         base.OnAddition(bm, bi, travelReaddition);
      }

      public override void OnRemoval(BuffManager bm, BuffInstance bi)
      {
         // Energy, Fun, Hunger, Hygiene, Social and Bladder are all maxed whenever the buff is
         // removed.
         bm.Actor.Motives.SetMax(CommodityKind.Energy);
         bm.Actor.Motives.SetMax(CommodityKind.Fun);
         bm.Actor.Motives.SetMax(CommodityKind.Hunger);
         bm.Actor.Motives.SetMax(CommodityKind.Hygiene);
         bm.Actor.Motives.SetMax(CommodityKind.Social);
         bm.Actor.Motives.SetMax(CommodityKind.Bladder);
         base.OnRemoval(bm, bi);
      }
   }
}
