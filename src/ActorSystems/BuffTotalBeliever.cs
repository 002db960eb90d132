/*
 * Holds two tunable loss-rate multipliers, one for fun and one for social, and exposes them
 * through read-only static properties. The class adds no behavior beyond the base constructor.
 */
using System;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.TuningValues;
using Sims3.UI;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Opportunities ;

using Vector3 = Sims3.SimIFace.Vector3;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffTotalBeliever : Buff
    {

        /// <summary>
        /// Scales the rate at which fun trends toward zero: the default of 0.5 halves it, and 1.0
        /// leaves it unchanged.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0 - 1. Description: Fun loss rate multiplier (rate at which it trends toward zero).  This is a multiplier, thus set to 1.0 to have no effect.")]
        private static float kFunLossMultiplier = 0.50f;

        /// <summary>
        /// Read through SocialLossMultiplier; with the default of 0.5 the loss rate is halved.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0 - 1. Description: Stress loss rate multiplier (rate at which it trends toward zero).  This is a multiplier, thus set to 1.0 to have no effect.")]
        private static float kSocialsLossMultiplier = 0.50f;


        public static float FunLossMultiplier
        {
            get { return kFunLossMultiplier; }
        }

        public static float SocialLossMultiplier
        {
            get { return kSocialsLossMultiplier; }
        }

        public BuffTotalBeliever(BuffData info)
            : base(info)
        {
        }
    }
}
