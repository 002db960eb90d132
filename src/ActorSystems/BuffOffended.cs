/*
 * Keeps the Offended buff off Stone Hearted Sims and exposes a multiplier for negative social
 * changes. With the default 1.5, a context change of 10 becomes 15.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffOffended : Buff
    {
        [Tunable, TunableComment("Range: Float multipliers above 1.0f.  Description:  Additional multiplier to context change when a Sim with the Offended buff is involved in a negative social interaction.")]
        private static float kOffendedBuffNegativeSocialMultiplier = 1.5f;

        public static float OffendedBuffNegativeSocialMultiplier
        {
            get
            {
                return kOffendedBuffNegativeSocialMultiplier;
            }
        }

        public BuffOffended(BuffData info)
            : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // The trait is checked before the base rules, so Stone Hearted Sims are refused
            // without consulting them.
            if (bm.Actor.HasTrait(TraitNames.StoneHearted))
            {
                return false;
            }

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }


    }
}
