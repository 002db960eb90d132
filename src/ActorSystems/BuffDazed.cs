/*
 * Freezes a Sim while the buff lasts: adding it cancels every queued interaction and turns off
 * autonomy and meta-autonomy, and removing it turns both back on.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.UI ;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffDazed : Buff
    {
        public BuffDazed(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            if (bm.Actor.InteractionQueue != null)
            {
                bm.Actor.InteractionQueue.CancelAllInteractions();
            }

            bm.Actor.Autonomy.AllowedToRunMetaAutonomy = false;
            // Paired with DecrementAutonomyDisabled in OnRemoval, so each addition must be matched
            // by one removal for autonomy to return.
            bm.Actor.Autonomy.IncrementAutonomyDisabled();
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Meta-autonomy is set to true whatever its value was before the buff was added.
            bm.Actor.Autonomy.AllowedToRunMetaAutonomy = true;
            bm.Actor.Autonomy.DecrementAutonomyDisabled();
        }
    }
}
