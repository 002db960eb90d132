/*
 * Defines a buff whose instance records, through HasBeenReduced, whether its remaining time has
 * already been cut. Three tunables are exposed through read-only static properties: an energy rate
 * multiplier for sleep, the hours of sleep needed before the time is cut, and how many hours are
 * cut. No code in this class applies these values itself.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffNoMonsters : Buff
    {
        public class BuffInstanceNoMonsters : BuffInstance
        {
            /// <summary>
            /// Starts false, and Clone does not copy it, so a cloned instance reports that it has
            /// not been reduced.
            /// </summary>
            private bool mHasbeenReduced = false;

            public bool HasBeenReduced
            {
                get { return mHasbeenReduced; }
                set { mHasbeenReduced = value; }
            }

            public BuffInstanceNoMonsters()
            {
            }

            public BuffInstanceNoMonsters(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
            : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceNoMonsters(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
            }

        }

        /// <summary>
        /// The default of 1.5 turns a sleeping energy gain of 10 per hour into 15.
        /// </summary>
        [Tunable, TunableComment("Range:  1 - 2  Description:  This value will be multiplied by the energy regeneration rate while sleeping if the sim has the NoMonsters buff.")]
        private static float kEnergyRateMultiplier = 1.5f;

        [Tunable, TunableComment("Range:  0 - 100  Description:  Hours that a sim must sleep in order for this buff to be removed faster.")]
        private static int kMinHoursSleptForQuickRemoval = 1;

        [Tunable, TunableComment("Range:  0 - 100  Description:  The number of hours that will be subtracted from the buff's remaining time once kMinHoursSleptForQuickRemoval has been reached.")]
        private static int kHoursSubtractedForQuickRemoval = 1;

        public static float EnergyRateMultiplier
        {
            get { return kEnergyRateMultiplier; }
        }

        /// <summary>
        /// Exposed as a float although the tunable is an int, so the default of 1 reads as 1.0.
        /// </summary>
        public static float MinHoursSleptForQuickRemoval
        {
            get { return kMinHoursSleptForQuickRemoval; }
        }

        /// <summary>
        /// With both defaults at 1, one hour of sleep earns one hour off the buff's remaining time.
        /// </summary>
        public static int HoursSubtractedForQuickRemoval
        {
            get { return kHoursSubtractedForQuickRemoval; }
        }

        public BuffNoMonsters(Buff.BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceNoMonsters(this, this.mBuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
    }
}
