/*
 * Defines the Stir Crazy buff. Only children and older Sims can get it, and adventurous Sims wait
 * longer before it takes hold. A tunable sets how many hours outdoors remove it.
 */
using System;

using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Controllers;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffStirCrazy : Sims3.Gameplay.ActorSystems.Buff
    {
        [TunableAttribute, TunableComment("Range:  Sim hours.  Description:  Number of hours a Sim needs to go outside the house to remove the Stir Crazy buff.")]

        private static float kHoursToRemoveBuff = 3f;

        public static float HoursToRemoveBuff
        {
            get
            {
                return Sims3.Gameplay.ActorSystems.BuffStirCrazy.kHoursToRemoveBuff;
            }
        }

        public BuffStirCrazy(Buff.BuffData info) : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Age is checked before the base rules, so Sims younger than child age are refused.
            return bm.Actor.SimDescription.ChildOrAbove && base.ShouldAdd(bm, axisEffected, moodValue);
        }

        /// <summary>
        /// Adventurous Sims get the base delay times
        /// TraitTuning.AdventurousStirCrazyDelayMultiplier, so a base of 120 with a multiplier of 2
        /// gives 240. All other Sims keep the base delay.
        /// </summary>
        public override float GetDelayTimer(BuffManager bm, BuffInstance bi, Origin origin)
        {
            if (bm.Actor.TraitManager.HasElement(TraitNames.Adventurous))
            {
                return base.GetDelayTimer(bm, bi, origin) * TraitTuning.AdventurousStirCrazyDelayMultiplier;
            }
            return base.GetDelayTimer(bm, bi, origin);
        }
    }
}
