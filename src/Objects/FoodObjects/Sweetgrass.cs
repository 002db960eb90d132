/*
 * Sweet grass herb: it grants no buff of its own, but its map entry marks it as curing nausea,
 * gives a nausea multiplier of 0.05 and registers ApplySweetGrassEffects as its callback. Because
 * it can cure nausea, ApplyHerbEffects always rolls for it instead of keeping existing herb
 * nausea. The callback then removes the listed sickness buffs.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class SweetGrass : Herb
    {
        /// <summary>
        /// ApplySweetGrassEffects clears these; herb nausea itself is handled in ApplyHerbEffects.
        /// </summary>
        private static BuffNames[] sBuffsToRemove = { BuffNames.Seasick, BuffNames.Nauseous, BuffNames.TiberiumNausea, BuffNames.VRNausea, BuffNames.BuzzCrashed };

        public static float sNauseaMultiplier
        {
            get
            {
                return kNauseaMultiplier;
            }
        }

        [Tunable]
        [TunableComment("Range: Float.  Description: Chance of Nausea multiplier when ingesting Sweet Grass.")]
        private static float kNauseaMultiplier = .05f;

        public static BuffNames sHerbBuff = BuffNames.Undefined;

        protected override bool CanCureNausea
        {
            get
            {
                return true;
            }
        }

        protected override float NauseaChanceMultiplier
        {
            get 
            { 
                return kNauseaMultiplier; 
            }
        }

        /// <summary>
        /// Runs after the nausea step, even when the roll made the sim nauseous.
        /// </summary>
        public static void ApplySweetGrassEffects(Sim actor, IngestionType ingestType, HerbData herbData)
        {
            foreach (BuffNames name in sBuffsToRemove)
            {
                actor.BuffManager.RemoveElement(name);
            }
        }
    }
}
