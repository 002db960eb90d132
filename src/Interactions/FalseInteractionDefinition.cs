/*
 * Defines a base for interaction definitions whose Test always returns false, so no subclass can
 * ever pass it, together with an empty interaction instance type for them to use.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActiveCareer;

namespace Sims3.Gameplay.Interactions
{
    public abstract class FalseInteractionDefinition<TActor, TTarget> : InteractionDefinition<TActor, TTarget, FalseInteractionInstance>
            where TActor : class, IActor
            where TTarget : class, IGameObject
    {
        protected FalseInteractionDefinition() : base()
        {
        }

        /// <summary>
        /// Sealed so derived definitions cannot override Test to return true.
        /// </summary>
        protected sealed override bool Test(TActor actor, TTarget target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return false;
        }
    }

    public class FalseInteractionInstance : InteractionInstance
    {
        public FalseInteractionInstance() : base()
        {
        }
    }
}
