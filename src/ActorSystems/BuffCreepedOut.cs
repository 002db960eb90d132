/*
 * Defines a buff that remembers which Sim caused it. The buff creates its own instance type, whose
 * public mCreepySim field is set by other code and reported through the TargetSim override.
 */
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
    public class BuffCreepedOut : Sims3.Gameplay.ActorSystems.Buff
    {
        public  class BuffInstanceCreepedOut : BuffInstance
        {
            /// <summary>
            /// Not set in this class; it stays null until a caller assigns it, and Clone does not
            /// carry it over.
            /// </summary>
            public SimDescription mCreepySim;

            public BuffInstanceCreepedOut()
            {
            }

            public BuffInstanceCreepedOut(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceCreepedOut(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
            }

            /// <summary>
            /// Reports the stored Sim as the buff's target, or null when none was assigned.
            /// </summary>
            public override SimDescription TargetSim
            {
                get
                {
                    return mCreepySim;
                }
            }
        }

        public BuffCreepedOut(Buff.BuffData info) : base(info)
        {
        }

        /// <summary>
        /// Every instance of this buff is created as the subclass that holds mCreepySim.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceCreepedOut(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }
    }
}
