/*
 * Gives this buff only to Sims who are teens or older. It is held back when the Sim has
 * SomeoneToWatchOverMe and another Sim on the same lot has PromiseToProtect.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems.Children;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHunted : Buff
    {
        public BuffHunted(BuffData info)
            : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            bool fail = true;
            // Without SomeoneToWatchOverMe the lot is never scanned, and fail stays true.
            if (bm.HasElement(BuffNames.SomeoneToWatchOverMe))
            {
                foreach (Sim psi in bm.Actor.LotCurrent.GetSims())
                {
                    // The actor itself is skipped, so its own PromiseToProtect does not count. One
                    // protector on the lot is enough to stop the scan and block the buff.
                    if (psi != bm.Actor && psi.BuffManager.HasElement(BuffNames.PromiseToProtect))
                    {
                        fail = false;
                        break;
                    }
                }
            }

            if (bm.Actor.SimDescription.TeenOrAbove)
            {
                return fail && base.ShouldAdd(bm, axisEffected, moodValue);
            }
            return false;
        }
    }
}
