using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// If the object testing routine determines that an actor can interact with
	/// another actor via a posture, it adds a PostureInteractionProxyForSims to 
	/// the target actor, which causes the actor to appear in the selection pie menu.
	/// 
	/// However, the actual work isn't done by the PostureInteractionProxyForSims but
	/// by the posture we found stored in the actor.  This proxy exists to allow
    /// the posture to populate the pie menu of one actor based on the second.
    /// 
    /// When this interaction is selected, the behavior mesh moves on to the posture's
	/// interactions.  This interaction should never actually be run, and will throw
	/// an exception if it is.
	/// </summary>
    internal sealed class PostureInteractionProxyForSims : Interaction<IActor, IGameObject>
    {
        #region Attributes
        public static readonly InteractionDefinition Singleton = new Definition();
        #endregion

        #region Protected Methods
        protected override bool Run()
        {
            // The menu expands this proxy into the posture's own interactions, so reaching Run
            // means that expansion was skipped.
            throw new NotImplementedException("This interaction should never be run");
        }
        #endregion

        #region Definition
		[DoesntRequireTuning]
		private sealed class Definition : InteractionDefinition<IActor, IActor, PostureInteractionProxyForSims>
		{
            #region Protected Methods
            protected override string GetInteractionName(IActor a, IActor target, InteractionObjectPair interaction)
            {
                // This name is never shown in the menu because the entry is replaced by the
                // posture's interactions.
                return "PostureInteractionProxyForSims (never displayed)";
            }

            protected override bool Test(IActor a, IActor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Only a target that currently holds a posture can have one to offer; without this
                // the proxy would show for actors with nothing to add.
                return (target.Posture != null);
            }

            protected override void AddInteractions(InteractionObjectPair iop, IActor actor, IActor target, List<InteractionObjectPair> results)
            {                
                // Read once into a local so the null check and the call use the same posture even
                // if the target's posture changes between them.
                Posture posture = target.Posture;
                if (posture != null)
                    posture.AddInteractions(actor, target, results);
            }
            #endregion
		}
		#endregion
    }
}
