/*
 * Removes sleepiness buffs and boosts Athletic skill gain and fitness shape change while the buff
 * lasts. OnRemoval subtracts exactly what OnAddition added, so the two must stay paired.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffPumped : Buff
    {
        public BuffPumped(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.Exhausted);
            bm.RemoveElement(BuffNames.Tired);
            bm.RemoveElement(BuffNames.Sleepy);
            // Adds only the part above 1: with a multiplier of 1.5, the modifier rises by 0.5, and
            // removal takes 0.5 off again.
            bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, AthleticGameObject.PumpedBuffAthleticSkillMultiplier - 1f);
            bm.Actor.SimDescription.UpdateShapeDeltaMultiplier(AthleticGameObject.PumpedBuffFitnessShapeMultiplier);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, -(AthleticGameObject.PumpedBuffAthleticSkillMultiplier - 1f));
            bm.Actor.SimDescription.UpdateShapeDeltaMultiplier(-AthleticGameObject.PumpedBuffFitnessShapeMultiplier);
        }
    }
}
