/*
 * Limits this dehydration buff to plant Sims. For any other Sim, ShouldAdd returns false before
 * the base checks run.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
   public class BuffPlantSimDehydrated : Buff
   {
      public BuffPlantSimDehydrated(BuffData info)
         : base(info)
      {
      }

      public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
      {
         Sim actor = bm.Actor;
         return actor.SimDescription.IsPlantSim && base.ShouldAdd(bm, axisEffected, moodValue);
      }
   }
}
