/*
 * Declares the inspired buff and exposes a tunable count of art-gallery views, 3 by default, that
 * other code reads through ViewsForBuff to decide when to award it.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffInspired : Buff
    {
        #region Tunable Members
        [Tunable, TunableComment("Range: Number of views.  Description:  Number of views of art objects in the art gallery to get the inspired buff.")]
        private static float kViewsForBuff = 3.0f;
        #endregion

        #region Properties
        /// <summary>
        /// The count is stored and returned as a float, 3.0 by default.
        /// </summary>
        public static float ViewsForBuff
        {
            get
            {
                return kViewsForBuff;
            }
        }
        #endregion

        #region Construction
        public BuffInspired(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion
    }
}
