/*
 * Restricts this buff to Rebellious Sims: it is added only when the actor has that trait and the
 * base checks pass. Adding it clears any existing SellOut buff from the actor.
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
    public class BuffFightThePower : Buff
    {
        public BuffFightThePower(BuffData info)
            : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // The trait test runs first, so the base check is skipped entirely for Sims without
            // the trait.
            return bm.Actor.HasTrait(TraitNames.Rebellious) && base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.SellOut);
        }
    }
}
