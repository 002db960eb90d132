/*
 * Defines the My Love buff between romantic Sims. Its instance type holds a public Lover field set
 * by other code. The class exposes two tunables: the lowest long-term liking needed, and how many
 * days after a new romantic state the buff is given.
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
    public class BuffMyLove : Sims3.Gameplay.ActorSystems.Buff
    {
        public class BuffInstanceMyLove : BuffInstance
        {
            /// <summary>
            /// Filled in by callers; Clone does not copy it, so a cloned instance starts with no
            /// Lover.
            /// </summary>
            public Sim Lover;

            public BuffInstanceMyLove()
            {
            }

            public BuffInstanceMyLove(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceMyLove(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
            }
        }

        /// <summary>
        /// Both tunables are read-only to other code through the properties below; the defaults are
        /// a liking of 0 and 3 days.
        /// </summary>
        [TunableComment("Range:  Liking value.  Description:  Minimum LTR liking value to get this buff between romantic sims."), TunableAttribute]

        private static float kLikingValueForBuff = 0f;

        [TunableComment("Range:  Days.  Description:  Number of days after achieving a new romantic state at which Sims will get this buff."), TunableAttribute]

        private static float kDaysSinceLTRChangeForBuff = 3f;

        public static float LikingValueForBuff
        {
            get
            {
                return Sims3.Gameplay.ActorSystems.BuffMyLove.kLikingValueForBuff;
            }
        }

        public static float DaysSinceLTRChangeForBuff
        {
            get
            {
                return Sims3.Gameplay.ActorSystems.BuffMyLove.kDaysSinceLTRChangeForBuff;
            }
        }

        public BuffMyLove(Buff.BuffData info) : base(info)
        {
        }

        /// <summary>
        /// Every instance of this buff is created as BuffInstanceMyLove so it can hold Lover.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceMyLove(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }
    }
}
