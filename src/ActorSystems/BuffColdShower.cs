/*
 * Defines the buff a Sim may get after using a cheap shower. It has a tunable chance that other
 * code reads through Chance, and it plays a shiver reaction when the buff is added.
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
    public class BuffColdShower : Sims3.Gameplay.ActorSystems.Buff
    {
        /// <summary>
        /// Exposed read-only through Chance; the default of 1 is the top of its stated range.
        /// </summary>
        [TunableComment("Range:  Probability value under 1.0f.  Description:  Chance that a Sim will get a 'Cold Shower' buff after using a cheap shower."), TunableAttribute]

        private static float kChance = 1f;

        public static float Chance
        {
            get
            {
                return Sims3.Gameplay.ActorSystems.BuffColdShower.kChance;
            }
        }

        public BuffColdShower(Buff.BuffData info) : base(info)
        {
        }

        /// <summary>
        /// Queues a shiver reaction to play after the current interaction ends.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.PlayReaction(ReactionTypes.Shiver, ReactionSpeed.AfterInteraction);
        }
    }
}
