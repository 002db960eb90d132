/*
 * Defines the feeling-shy buff, which adds no behavior to its base buff and only carries two
 * tunables, a distance and a Sim count, exposed through read-only static properties.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFeelingShy : Buff
    {
        [Tunable]
        [TunableComment("Range: Positive floats. Description: Everyone around a sim that are below friend status and within this distance will contribute to the sim feeling shy.")]
        private static float kFeelingShyDistance = 5.0f;

        /// <summary>
        /// Default 1; the getter returns it as tuned, with no clamping, so any value set in tuning
        /// reaches callers unchanged.
        /// </summary>
        [TunableComment("Range: Non-negative integers. Description: This is the number of nearby sims below friend status that causes the sim to feel shy.")]
        [Tunable]
        private static int kFeelingShySimCount = 1;

        public static float FeelingShyDistance
        {
            get
            {
                return kFeelingShyDistance;
            }

        }

        public static int FeelingShySimCount
        {
            get
            {
                return kFeelingShySimCount;
            }

        }

        public BuffFeelingShy(BuffData info)
            : base(info)
        { }
    }
}
