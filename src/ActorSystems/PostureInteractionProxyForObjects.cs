/*
 * Builds a menu-only interaction whose definition hands back, as its offered interactions, the
 * pairs a posture already holds that aim at the chosen object. A Definition is bound to one
 * posture given at construction, and equality and hashing follow that posture, so two definitions
 * built from the same posture compare equal. The interaction itself only feeds the menu and is
 * never run.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// This is effectively a pie-menu-proxy interaction. It offers the interactions held
	/// by a posture that target the given object.
	/// </summary>
    internal sealed class PostureInteractionProxyForObjects : Interaction<IActor, IGameObject>
    {
        [DoesntRequireTuning]
        public class Definition : InteractionDefinition<IActor, IGameObject, PostureInteractionProxyForObjects>
        {
            /// <summary>
            /// Set once by the public constructor and read by Equals, GetHashCode and
            /// AddInteractions.
            /// </summary>
            private Posture mPosture;

            #region Private Constructor
            private Definition()
            {
            }
            #endregion

            #region Construction and Destruction
            public Definition(Posture posture)
                : this()
            {
                if (posture == null)
                    throw new ArgumentNullException("posture");

                mPosture = posture;
            }
            #endregion

            #region Public Methods
            /// <summary>
            /// Two definitions are equal when their postures compare equal with ==, which matches
            /// GetHashCode hashing the same field.
            /// </summary>
            public override bool Equals(object obj)
            {
                Definition def = obj as Definition;
                if (def == null)
                    return false;
				else
                return (mPosture == def.mPosture);
            }

            public override int GetHashCode()
            {
                return mPosture.GetHashCode();
            }
            #endregion

            #region Protected Methods
            protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
            {
                return "PostureInteractionProxyForObjects (never displayed)";
            }

            /// <summary>
            /// The check always passes, so whether anything shows up depends only on what
            /// AddInteractions finds.
            /// </summary>
            protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            /// <summary>
            /// The passed pair is ignored. Each posture pair whose Target equals the given object
            /// is appended in the posture's own order, and when none match, results is left as it
            /// was.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair ignored, IActor actor, IGameObject target, List<InteractionObjectPair> results)
            {
                foreach (InteractionObjectPair iop in mPosture.Interactions)
                {
                    if (iop.Target == target)
                        results.Add(iop);
                }
            }
            #endregion
        }

        /// <summary>
        /// Throws on purpose, because picking this entry should lead to the posture's own
        /// interactions rather than to this one.
        /// </summary>
        protected override bool Run()
        {
            throw new NotImplementedException("This interaction should never be run");
        }
    }
}
