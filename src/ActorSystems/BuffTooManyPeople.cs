/*
 * Holds Loner crowd tuning as read-only static properties: a search distance, a Sim count and a
 * per-hour fun penalty. The buff class adds no behaviour beyond its constructor.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffTooManyPeople - Buff
    public class BuffTooManyPeople : Buff
    {
        /// <summary>
        /// The radius around the Loner within which nearby Sims are counted; exposed through
        /// TooManyPeopleDistance.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description:  The distance check in which we see how many Sims are close to the 'Loner' Sim.  If more than 3 non-immediate-family members, then we trigger the TooManyPeople Buff")]
        private static float kTooManyPeopleDistance = 5f;
        /// <summary>
        /// Paired with the distance above, exposed through TooManyPeopleSimCount; the buff class
        /// applies neither value itself.
        /// </summary>
        [Tunable, TunableComment("Range: Positive integers.  Description:  The minimum number of people for the 'Too Many People' buff to apply for 'Loner' Sims.")]
        private static int kTooManyPeopleSimCount = 3;
        /// <summary>
        /// Negative per-hour change; at the default -20, three hours under the buff amount to -60.
        /// </summary>
        [Tunable, TunableComment("Range: Negative floats.  Description:  When a 'Loner' Sim has the 'Too Many People' buff, his or her fun/stress motive value goes down by the amount in this tunable per Sim hour.")]
        private static float kTooManyPeopleFunPenalty = -20f;

        public static float TooManyPeopleFunPenalty
        {
            get
            {
                return kTooManyPeopleFunPenalty;
            }
        }

        public static float TooManyPeopleDistance
        {
            get
            {
                return kTooManyPeopleDistance;
            }
        }

        public static int TooManyPeopleSimCount
        {
            get
            {
                return kTooManyPeopleSimCount;
            }
        }

        public BuffTooManyPeople(BuffData info)
            : base(info)
        {
        }
    }
    #endregion
}
