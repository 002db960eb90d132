/*
 * A buff type that adds no behaviour beyond the base Buff.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffDidNotInhale : Buff
    {
        public BuffDidNotInhale(Buff.BuffData info)
            : base(info)
        {
        }
    }
}
