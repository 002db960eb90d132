/*
 * Declares the power-study buff and exposes its tunable performance multiplier, 2.0 by default,
 * through PerformanceMultiplier. The buff adds no behavior of its own beyond the base class.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffPowerStudy : Buff
    {
        #region Tunable Members
        /// <summary>
        /// Private, so code outside the class reads it only through PerformanceMultiplier and
        /// cannot change it.
        /// </summary>
        [Tunable, TunableComment("Range:  Multiplier.  Description:  Multiplier for performance gain when working from home at a library.")]
        private static float kPerformanceMultiplier = 2.0f;
        #endregion

        #region Properties
        public static float PerformanceMultiplier
        {
            get
            {
                return kPerformanceMultiplier;
            }
        }
        #endregion

        #region Construction
        public BuffPowerStudy(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion
    }
}
