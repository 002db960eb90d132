/*
 * Restricts this buff to sims with the Rebellious trait; the trait check runs first, and the base
 * ShouldAdd rules still apply.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffRebelRide : Buff
    {
        public BuffRebelRide(BuffData info) : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            return bm.Actor.HasTrait(TraitNames.Rebellious) && base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }
}
