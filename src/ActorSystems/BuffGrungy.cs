/*
 * Defines the Grungy buff. Plant Sims never receive it, and gaining it strips the buffs for being
 * clean, wearing fresh clothing and looking attractive.
 */
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffGrungy : Sims3.Gameplay.ActorSystems.Buff
    {
        public BuffGrungy(Buff.BuffData info) : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Plant Sims are refused before the base rules are asked.
            return !bm.Actor.SimDescription.IsPlantSim && base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.SqueakyClean);
            bm.RemoveElement(BuffNames.FreshClothing);
            bm.RemoveElement(BuffNames.VeryFreshClothing);
            bm.RemoveElement(BuffNames.Attractive);
        }

        /// <summary>
        /// Only passes the removal on to the base class.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            base.OnRemoval(bm, bi);
        }
    }
}
