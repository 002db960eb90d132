/*
 * Defines a buff that refuses to attach to toddlers or younger Sims and otherwise defers to the
 * base buff rules. The lightning strike in BuffLightningMagnet adds it.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffChargedWithDisaster : Buff
    {
        public BuffChargedWithDisaster(BuffData info)
            : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.SimDescription.ToddlerOrBelow)
            {
                return false;
            }

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }
}
