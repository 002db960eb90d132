/*
 * Declares the buff with only a constructor and two tunable chances, overriding none of the Buff
 * callbacks.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Alchemy;


namespace Sims3.Gameplay.ActorSystems
{
    public class BuffMagicInTheAir : Buff
    {
        public BuffMagicInTheAir(Buff.BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// A fraction rather than a percentage. The default 0.5 adds 0.5 to the base chance for
        /// each parent holding the buff, or 1.0 when both hold it.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0-1  Description:  Additive chance of having a child when using the Try for Baby interaction. If both sims have it this will be added to the base chance twice.")]
        public static float kBabyMakingChanceIncrease = 0.5f;

        /// <summary>
        /// Follows the same additive rule; with both parents buffed the default adds 0.3 in total.
        /// </summary>
        [TunableComment("Range:  0-1  Description: Additive chance of having a baby receives a mutation of a randomly selected occult. If both sims have it this will be added to the base chance twice.")]
        [Tunable]
        public static float kRandomOccultMutationChanceIncrease = 0.15f;
    }
}
