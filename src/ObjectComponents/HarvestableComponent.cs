/*
 * Gives an object a proxy interaction that offers the interactions of the Plant it is parented to,
 * so a Sim using the object is shown the plant's choices instead. The component adds the proxy in
 * AddInteractions and removes it by type in Dispose. The proxy's definition builds its list from
 * the parent Plant at query time, so the choices follow whatever that Plant currently offers. The
 * proxy's own Run is not meant to be reached.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;

namespace Sims3.Gameplay.ObjectComponents
{
    public class HarvestableComponent : DynamicObjectComponent
    {
        public override System.Type BaseType
        {
            get { return typeof( HarvestableComponent ); }
        }

        private HarvestableComponent()
        {
        }

        public HarvestableComponent( GameObject o )
            : base( o )
        {
        }

        public override void AddInteractions()
        {
            base.AddInteractions();
            // Base interactions are added first, then the proxy, whose definition supplies the
            // plant's pairs when the object's interactions are gathered.
            Owner.AddInteraction( HarvestableInteractionProxy.Singleton );
        }

        public override void Dispose()
        {
            // The proxy is removed before base disposal, while Owner is still set.
            Owner.RemoveInteractionByType( HarvestableInteractionProxy.Singleton );
            base.Dispose();
        }

        private sealed class HarvestableInteractionProxy : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, HarvestableInteractionProxy>
            {
                protected override string GetInteractionName( Sim a, IGameObject target, InteractionObjectPair interaction )
                {
                    return "NeverVisible!!!";
                }

                protected override bool Test( Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
                {
                    return true;
                }

                /// <summary>
                /// Does not call the base version, so the pairs added here are only the parent
                /// Plant's own, built for this actor. If the target has no parent or the parent is
                /// not a Plant, nothing is added.
                /// </summary>
                protected override void AddInteractions( InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results )
                {
                    Plant plant = target.Parent as Plant;
                    if ( plant != null )
                    {
                        List<InteractionObjectPair> plantInteractions = plant.GetAllInteractionsForActor( actor );
                        results.AddRange( plantInteractions );
                    }
                }
            }

            /// <summary>
            /// Throws if run, because only the plant interactions it stands in for are meant to
            /// run.
            /// </summary>
            protected override bool Run()
            {
                throw new NotImplementedException( "This interaction should never be run" );
            }
        }
    }
}
