/*
 * Defines the Tired From Moving buff, which adds no behavior of its own. It holds two tunables
 * read through properties: the chance of getting it when moving, and the hours of sleep or napping
 * that remove it.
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
    public class BuffTiredFromMoving : Sims3.Gameplay.ActorSystems.Buff
    {
        /// <summary>
        /// Defaults to 0.5, an even chance.
        /// </summary>
        [TunableComment("Range:  Probability under 1.0f.  Description:  Chance of a Sim to get the 'Tired From Moving' buff when moving."), TunableAttribute]

        private static float kChance = 0.5f;

        /// <summary>
        /// Defaults to half a Sim hour of sleep or napping; the value is in hours, not minutes.
        /// </summary>
        [TunableComment("Range:  Sim hours.  Description:  Number of hours of sleeping or napping required to get rid of the 'Tired From Moving' buff."), TunableAttribute]

        private static float kTimeToRemove = 0.5f;

        public static float Chance
        {
            get
            {
                return Sims3.Gameplay.ActorSystems.BuffTiredFromMoving.kChance;
            }
        }

        public static float TimeToRemove
        {
            get
            {
                return Sims3.Gameplay.ActorSystems.BuffTiredFromMoving.kTimeToRemove;
            }
        }

        public BuffTiredFromMoving(Buff.BuffData info) : base(info)
        {
        }
    }
}
