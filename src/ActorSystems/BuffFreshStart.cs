/*
 * Defines the Fresh Start buff, which only carries a tunable chance of being given when a Sim
 * moves to an empty lot; the default of 0.5 is an even chance.
 */
using System;

using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFreshStart : Sims3.Gameplay.ActorSystems.Buff
    {
        /// <summary>
        /// Exposed read-only through Chance; the buff itself adds no behavior on top of the base
        /// Buff.
        /// </summary>
        [TunableAttribute, TunableComment("Range:  Probability under 1.0f.  Description:  Chance of a Sim to get the 'Fresh Start' buff when moving to an empty lot.")]

        private static float kChance = 0.5f;

        public static float Chance
        {
            get
            {
                return Sims3.Gameplay.ActorSystems.BuffFreshStart.kChance;
            }
        }

        public BuffFreshStart(Buff.BuffData info) : base(info)
        {
        }
    }
}
