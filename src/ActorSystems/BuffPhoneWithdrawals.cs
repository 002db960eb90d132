/*
 * Withdrawal buff that is refused for Sims with the AntiTV trait and otherwise always allowed,
 * without the base ShouldAdd or its mood checks.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffPhoneWithdrawals : Buff
    {
        public BuffPhoneWithdrawals(Buff.BuffData info)
            : base(info)
        {
        }
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            Sim actor = bm.Actor;
            if (actor.TraitManager.HasElement(TraitNames.AntiTV))
            {
                return false;
            }
            return true;
        }
    }
}
