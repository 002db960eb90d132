/*
 * Declares the sugar rush buff, which has no behavior of its own beyond a public tunable fun-gain
 * multiplier, 2.0 by default, for other code to apply.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSugarRush : Buff
    {
        #region Construction
        public BuffSugarRush(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        [Tunable, TunableComment("Range:  Multiplier above 1.0f.  Description:  Multiplier to fun gain when the Sim has the sugar rush buff.")]
        public static float kFunMultiplier = 2.0f;
    }
}
