/*
 * Defines the Tastes Like Fridge buff, which only carries a tunable chance, read through Chance,
 * of being added after a Sim eats leftovers.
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
    public class BuffTastesLikeFridge : Sims3.Gameplay.ActorSystems.Buff
    {
        /// <summary>
        /// Defaults to 1, the top of the stated range; because it is tunable, the value read
        /// through Chance may differ at run time.
        /// </summary>
        [TunableComment("Range:  Probability value under 1.0f.  Description:  Chance after eating a leftover food item that the 'Tastes Like Fridge' buff is added."), TunableAttribute]

        private static float kChance = 1f;

        public static float Chance
        {
            get
            {
                return Sims3.Gameplay.ActorSystems.BuffTastesLikeFridge.kChance;
            }
        }

        public BuffTastesLikeFridge(Buff.BuffData info) : base(info)
        {
        }
    }
}
