/*
 * Base for hit-based interactions that, during Init, choose the routing slot of the target part
 * nearest the clicked point. A target without a part component gets the default slot.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
    public abstract class PartInteraction<TActor, TTarget> : InteractionGameObjectHit<TActor, TTarget>
        where TActor : class, IActor
        where TTarget : class, IGameObject
    {
        public Slot PreferredRoutingSlot;

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            base.Init(ref parameters);
            if (Target.PartComponent == null)
            {
                PreferredRoutingSlot = default(Slot);
                return;
            }
            // GetNearestPart writes the chosen slot directly into PreferredRoutingSlot.
            PartComponent.GetNearestPart(parameters.Hit.mPoint, Target.PartComponent.PartDataList.Values, out PreferredRoutingSlot);
        }
    }
}
