/*
 * Models a trash pile created for an opportunity, with its own dispose interaction. Run picks the
 * pile up and puts it in a can, and the bag callback sends a kDisposedOfDocuments event before
 * handing off to the pile's own nuke-bag handler. On startup the pile registers an item component,
 * marks itself as not stacking and offers only this custom interaction.
 */
using System;
using System.Collections.Generic;
using Sims3;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    public class TrashPileOpportunity : TrashPile
    {
        public class DisposeOpportunityTrash : Interaction<Sim, TrashPileOpportunity>
        {
            private sealed class Definition : InteractionDefinition<IActor, TrashPile, DisposeOpportunityTrash>
            {
                protected override bool Test(IActor a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The interaction is offered only while the pile is on a lot.
                    return target.LotCurrent != null;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The event is sent before forwarding, so listeners are notified before the pile's own
            /// bag handler runs.
            /// </summary>
            public void EventCallbackNukeBag(StateMachineClient sender, IEvent evt)
            {
                EventTracker.SendEvent(EventTypeId.kDisposedOfDocuments, Actor, Target);
                Target.EventCallbackNukeBag(sender, evt);
            }

            protected override bool Run()
            {
                // If the pickup fails, Run returns false before any commodity updates begin.
                if (!CarrySystem.PickUp(Actor, (ICustomCarryable)base.Target, new SacsEventHandler(Target.EventCallbackSwitchToBag), 101u))
                {
                    return false;
                }
                BeginCommodityUpdates();
                // Passing EventCallbackNukeBag instead of the target's handler is what makes the
                // document event fire.
                TrashPile.PutHeldTrashInCan(this, false, Target.TrashUnits, new SacsEventHandler(EventCallbackNukeBag));
                EndCommodityUpdates(true);
                return true;
            }
        }

        public TrashPileOpportunity()
        {
        }

        public override void OnCreation()
        {
            // Creation sets a fixed "Medium" geometry state and does not call the base OnCreation.
            SetGeometryState("Medium");
        }

        public override void OnStartup()
        {
            AddComponent<ItemComponent>(new List<Type>
            {
                typeof(Trashcan),
                typeof(Sim)
            });
            AddFlags(GameObject.FlagField.DoesNotStack);
            // Only the opportunity dispose interaction is added here, not the standard
            // DisposeTrash one.
            AddInteraction(DisposeOpportunityTrash.Singleton);
        }
    }
}
