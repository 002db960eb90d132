/*
 * Defines the Uneven Cooking buff, which only carries a tunable chance, read through Chance, of a
 * Sim getting it after eating food from a cheap stove.
 */
using System;

using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Seasons;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.MapTags;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffUnevenCooking : Sims3.Gameplay.ActorSystems.Buff
    {
        /// <summary>
        /// Defaults to 1, the top of the stated range.
        /// </summary>
        [TunableComment("Range:  Probability value under 1.0f.  Description:  Chance that a Sim will get an 'Uneven Cooking' buff after eating food cooked on a cheap stove."), TunableAttribute]

        private static float kChance = 1f;

        public static float Chance
        {
            get
            {
                return Sims3.Gameplay.ActorSystems.BuffUnevenCooking.kChance;
            }
        }

        public BuffUnevenCooking(Buff.BuffData info) : base(info)
        {
        }
    }
}
