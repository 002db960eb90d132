/*
 * Defines the New Car Smell buff, which adds no behavior of its own. It only publishes, through
 * DaysOfNewCarSmell, how many days after buying a car a Sim can still get it.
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
    public class BuffNewCarSmell : Sims3.Gameplay.ActorSystems.Buff
    {
        /// <summary>
        /// Defaults to 4 days; because it is tunable, the value read at run time can differ from
        /// this default.
        /// </summary>
        [TunableComment("Range:  Sim days.  Description:  Number of days after a car has been purchased at which a Sim will continue to get the 'New Car Smell' buff."), TunableAttribute]

        private static float kDaysOfNewCarSmell = 4f;

        public static float DaysOfNewCarSmell
        {
            get
            {
                return Sims3.Gameplay.ActorSystems.BuffNewCarSmell.kDaysOfNewCarSmell;
            }
        }

        public BuffNewCarSmell(Buff.BuffData info) : base(info)
        {
        }
    }
}
