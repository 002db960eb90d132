/*
 * Raises the Sim's Athletic skill gain modifier by Buzzberry.AthleticSkillRateBump while the buff
 * is on, and removal takes the same amount off.
 */
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHerbBuzzberry : Buff
    {   
        public BuffHerbBuzzberry(Buff.BuffData info)
            : base(info)
        {
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, Buzzberry.AthleticSkillRateBump);
        }
        /// <summary>
        /// Subtracts exactly what OnAddition added, so the Athletic modifier goes back to its
        /// earlier value.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Athletic, Buzzberry.AthleticSkillRateBump);
        }
    }
}
