/*
 * While the stuffed buff is active, the Sim's hunger motive stops decaying. Decay is frozen on
 * addition and restored on removal, so the two calls stay paired. Adding the buff also clears the
 * three hunger buffs, and plant Sims are refused it.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffStuffed : Buff
    {
        /// <summary>
        /// Motive threshold for granting Stuffed, as the tuning comment describes; this class only
        /// declares it and never reads it.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Motive value.  " +
            "Description:  If a Sim eats an object that wasn't the same object that caused the Sim to be full and " +
            "the Sim is greater than this motive value when he/she starts eating, then he/she will get the Stuffed buff.  If a Sim eats " +
            "half a turkey, gets full, and eats the rest of the turkey we do not add the Stuffed buff.  If a Sim eats half a turkey " +
            "then half a jelly sandwich, then we do add the Stuffed buff.")]
        public static float MotiveValueForStuffed = 90f;

        public BuffStuffed(BuffData info)
            : base(info)
        { }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Freezes hunger decay; RestoreDecay in OnRemoval undoes this.
            bm.Actor.Motives.FreezeDecay(CommodityKind.Hunger, true);

            // None of the following can coexist with "Stuffed"
            bm.Actor.BuffManager.RemoveElement(BuffNames.Hungry);
            bm.Actor.BuffManager.RemoveElement(BuffNames.VeryHungry);
            bm.Actor.BuffManager.RemoveElement(BuffNames.Starving);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.Motives.RestoreDecay(CommodityKind.Hunger);
        }

        /// <summary>
        /// Plant Sims are refused before the base check runs.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            Sim sim = bm.Actor;
            if (sim.SimDescription.IsPlantSim)
            {
                return false;
            }

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }
}
