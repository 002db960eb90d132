/*
 * Limits this buff to Rebellious sims and, on addition, removes FightThePower, so the two buffs
 * don't stay on the sim together.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSellOut : Buff
    {
        public BuffSellOut(BuffData info) : base(info)
        {
        }

        /// <summary>
        /// The trait check short-circuits before the base rules.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            return bm.Actor.HasTrait(TraitNames.Rebellious) && base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.FightThePower);
        }
    }
}
