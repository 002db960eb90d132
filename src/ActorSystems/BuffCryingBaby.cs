/*
 * Defines the crying-baby buff and a per-Sim instance that holds the crying baby, so a listener
 * can react toward that baby. The buff overrides CreateBuffInstance to hand out this instance
 * type. Two tunables expose the stress rate and the outdoor reach of the crying.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffCryingBaby - Buff
    public class BuffCryingBaby : Buff
    {
        public class BuffInstanceCryingBaby : BuffInstance
        {
            /// <summary>
            /// Nothing in this class assigns it; PlayReaction uses it both as the reaction target
            /// and to skip Sims already interacting with this baby.
            /// </summary>
            public Sim Baby;

            public BuffInstanceCryingBaby()
            {
            }

            public BuffInstanceCryingBaby(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Clone copies only the buff, guid, effect value and timeout, so Baby is not carried
            /// into the copy.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceCryingBaby(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// The bad-noise reaction plays only when all three tests pass: the Sim can react, it
            /// is not already busy with this same baby, and the instance's mood axis is Angry.
            /// Otherwise nothing happens.
            /// </summary>
            public void PlayReaction(Sim actor)
            {
                if (actor.CanIndividualSimReact)
                {
                    if (actor.CurrentInteraction == null || actor.CurrentInteraction.Target != Baby)
                    {
                        if (mAxisEffected == MoodAxis.Angry)
                        {
                            actor.PlayReaction(ReactionTypes.BadNoise, Baby, ReactionSpeed.NowOrLater);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Negative by tuning; exposed read-only through StressPerHour. At the default -10, two
        /// hours under the buff amount to -20.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Stress per hour.  Description:  Stress per hour when a Sim has the 'Crying Baby' buff.")]
        private static float kStressPerHour = -10f;
        [Tunable]
        [TunableComment("Range: Tiles.  Description:  Distance at which crying baby affects other Sims when out on community or world lots.")]
        public static float CryRadiusWhenOutside = 10f;

        public static float StressPerHour
        {
            get
            {
                return kStressPerHour;
            }
        }

        public BuffCryingBaby(BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Overrides the default so the manager receives a BuffInstanceCryingBaby with a Baby slot,
        /// seeded from this buff's guid, effect value and timeout.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceCryingBaby(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
    }
    #endregion
}
