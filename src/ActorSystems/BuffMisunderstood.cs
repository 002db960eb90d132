/*
 * Turns the Misunderstood buff into a lead-in to brooding. OnTimeout adds the NeedToBrood buff
 * with the FromMisunderstood origin, whatever the timeout reason is.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffMisunderstood : Buff
    {
        public BuffMisunderstood(Buff.BuffData info)
            : base(info)
        { }

        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            bm.AddElement(BuffNames.NeedToBrood, Origin.FromMisunderstood);
        }
    }
}
