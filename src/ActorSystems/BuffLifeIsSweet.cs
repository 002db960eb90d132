/*
 * Handles the honey buff. On addition, if the Sim also has either spicy buff, any sickness or
 * plague buff is removed. GetBuffValueForQuality maps a food quality to one of four tunable mood
 * values.
 */
using System;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffLifeIsSweet : Buff
    {
        [Tunable, TunableComment("Range:  0 - 100  Description:  The mood increase for Normal, Nice or Very Nice honey")]
        private static int kBuffMoodValueLevel1 = 10;

        [Tunable, TunableComment("Range:  0 - 100  Description:  The mood increase for Excellent or Great honey")]
        private static int kBuffMoodValueLevel2 = 20;

        [Tunable, TunableComment("Range:  0 - 100  Description:  The mood increase for Outstanding honey")]
        private static int kBuffMoodValueLevel3 = 30;

        [Tunable, TunableComment("Range:  0 - 100  Description:  The mood increase for Perfect honey")]
        private static int kBuffMoodValueLevel4 = 40;

        public BuffLifeIsSweet(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // check to see if they eat spicy food at the same time, if so remove the Food Poisoning
            if (bm.HasElement(BuffNames.Spicy) || bm.HasElement(BuffNames.TooSpicy))
            {
                // These removals happen only when a spicy buff is also present, so a Sim with just
                // this buff keeps any sickness or plague.
                if (bm.HasElement(BuffNames.SickAndTired))
                {
                    bm.RemoveElement(BuffNames.SickAndTired);
                }

                if (bm.HasElement(BuffNames.PestilencePlague))
                {
                    bm.RemoveElement(BuffNames.PestilencePlague);
                }
            }
        }

        /// <summary>
        /// Groups qualities into four bands. Neutral, Nice and VeryNice get level 1 (10 by
        /// default). Excellent and Great get level 2 (20). Outstanding gets level 3 (30), and
        /// Perfect gets level 4 (40).
        /// </summary>
        public static int GetBuffValueForQuality(Quality quality)
        {
            switch (quality)
            {
                case Quality.Neutral:
                case Quality.Nice:
                case Quality.VeryNice:
                    return kBuffMoodValueLevel1;
                case Quality.Excellent:
                case Quality.Great:
                    return kBuffMoodValueLevel2;
                case Quality.Outstanding:
                    return kBuffMoodValueLevel3;
                case Quality.Perfect:
                    return kBuffMoodValueLevel4;
                // Any quality not listed above returns 0, which gives no mood increase.
                default:
                    return 0;
            }
        }
    }
}
