/*
 * Helpers for interaction code. One reads the first selected object of an interaction as a given
 * type, and the rest build or test a new interaction from an existing one's parameters. Each
 * CreateInstance and Test overload clones the supplied parameters for the new definition,
 * optionally with a new target and actor, and hands that clone by ref to the definition. The
 * overloads that take a triggering interaction only fetch its parameters and call the matching
 * parameters overload, so all creation ends in CreateInstanceFromParameters.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interactions
{
    public static class InteractionUtil
    {
        /// <summary>
        /// Only the first entry of SelectedObjects is examined, and later entries are ignored. On
        /// every false return selectedValue is default(T), for example null for a class or 0 for
        /// int.
        /// </summary>
        public static bool TryGetSelectedObject<T>(InteractionInstance ii, out T selectedValue)
        {
            // Validate arguments
            if (ii.SelectedObjects == null || ii.SelectedObjects.Count < 1)
            {
                selectedValue = default(T);
                return false;
            }

            object firstSelectedObject = ii.SelectedObjects[0];
            if (firstSelectedObject == null)
            {
                selectedValue = default(T);
                return false;
            }

            // A cast to the wrong type throws InvalidCastException, which is caught and turned
            // into false. For a value type T the boxed object must be exactly that type, so a
            // boxed int read as long also fails.
            try
            {
                selectedValue = (T)firstSelectedObject;
                return true;
            }
            catch
            {
                selectedValue = default(T);
                return false;
            }
        }

        public static InteractionInstance CreateInstance(
            InteractionInstanceParameters parameters,
            InteractionDefinition interactionDefinition)
        {
            // The new instance is built from the clone, not the caller's parameters. Because the
            // clone is a local, anything CreateInstanceFromParameters writes back through the ref
            // stays here.
            var clonedForNewInteraction = parameters.CloneForNewInteraction(interactionDefinition);

            return interactionDefinition.CreateInstanceFromParameters(ref clonedForNewInteraction);
        }

        public static InteractionInstance CreateInstance(
            InteractionInstanceParameters parameters,
            InteractionDefinition interactionDefinition,
            IGameObject target)
        {
            var clonedForNewInteraction = parameters.CloneForNewInteraction(
                interactionDefinition, target);

            return interactionDefinition.CreateInstanceFromParameters(ref clonedForNewInteraction);
        }

        public static InteractionInstance CreateInstance(
            InteractionInstanceParameters parameters,
            InteractionDefinition interactionDefinition,
            IGameObject target,
            IActor actor)
        {
            var clonedForNewInteraction = parameters.CloneForNewInteraction(
                interactionDefinition, target, actor);

            return interactionDefinition.CreateInstanceFromParameters(ref clonedForNewInteraction);
        }

        public static InteractionInstance CreateInstance(
            InteractionInstance triggeringInteraction,
            InteractionDefinition interactionDefinition)
        {
            return CreateInstance(
                triggeringInteraction.GetInteractionParameters(), interactionDefinition);
        }

        public static InteractionInstance CreateInstance(
            InteractionInstance triggeringInteraction,
            InteractionDefinition interactionDefinition,
            IGameObject target)
        {
            return CreateInstance(
                triggeringInteraction.GetInteractionParameters(), interactionDefinition, target);
        }

        public static InteractionInstance CreateInstance(
            InteractionInstance triggeringInteraction,
            InteractionDefinition interactionDefinition,
            IGameObject target,
            IActor actor)
        {
            return CreateInstance(
                triggeringInteraction.GetInteractionParameters(), interactionDefinition, target,
                actor);
        }

        public static InteractionTestResult Test(
            InteractionDefinition interactionDefinition,
            ref InteractionInstanceParameters parameters,
            ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Although parameters is taken by ref, it is only read. The definition tests the local
            // clone, so nothing it assigns through that ref reaches the caller, while the tooltip
            // callback ref is passed straight through and can be set for the caller.
            var clonedForNewInteraction = parameters.CloneForNewInteraction(interactionDefinition);

            return interactionDefinition.Test(ref clonedForNewInteraction, ref greyedOutTooltipCallback);
        }

        public static InteractionTestResult Test(
            InteractionDefinition interactionDefinition,
            IGameObject target,
            ref InteractionInstanceParameters parameters,
            ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            var clonedForNewInteraction = parameters.CloneForNewInteraction(
                interactionDefinition, target);

            return interactionDefinition.Test(ref clonedForNewInteraction, ref greyedOutTooltipCallback);
        }

        public static InteractionTestResult Test(
            InteractionDefinition interactionDefinition,
            IGameObject target,
            IActor actor,
            ref InteractionInstanceParameters parameters,
            ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            var clonedForNewInteraction = parameters.CloneForNewInteraction(
                interactionDefinition, target, actor);

            return interactionDefinition.Test(
                ref clonedForNewInteraction, ref greyedOutTooltipCallback);
        }
    }
}
