/*
 * Ties the BeUninhibited motive to the buff's lifetime. The motive is created before the base
 * addition runs and removed before the base removal runs.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.ActorSystems
{
   public class BuffUninhibited : Buff
   {
      public BuffUninhibited(BuffData info)
         : base(info)
      {
      }

      public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
      {
         bm.Actor.Motives.CreateMotive(CommodityKind.BeUninhibited);
         base.OnAddition(bm, bi, travelReaddition);
      }

      public override void OnRemoval(BuffManager bm, BuffInstance bi)
      {
         bm.Actor.Motives.RemoveMotive(CommodityKind.BeUninhibited);
         base.OnRemoval(bm, bi);
      }
   }

}
