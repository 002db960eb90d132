/*
 * Routes a sim to the surface slot that holds a given object, or only tests whether that route is
 * possible. Both methods find the slot through the surface's SurfacePair and return false when the
 * object sits in no slot.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
    public static class SurfaceUtil
    {
        public static bool RouteToObjectOnSurface(ISurface surface, Sim a, IGameObject objectToRouteTo)
        {
            SurfacePair surfacePair = surface.Surface;
            ISurface surfaceScriptObject = surfacePair.ScriptObjectOn;
            // The slot is looked up from the contained object for this sim, and a null result
            // means the object is not on this surface.
            SurfaceSlot surfaceSlot = surfacePair.GetSurfaceSlotFromContainedObject(objectToRouteTo, a);
            if (surfaceSlot != null)
            {
                bool routedToSurfaceSlot = false;
                Vector3 originalPosition = objectToRouteTo.Position;
                try
                {
                    // The sim is on the object's routing reference list only while the route runs,
                    // and the finally block removes it even if routing throws.
                    objectToRouteTo.AddToRoutingReferenceList(a);
                    
                    routedToSurfaceSlot = surfaceSlot.RouteToSurfaceSlot(a, surfaceScriptObject);
                }
                finally
                {
                    objectToRouteTo.RemoveFromRoutingReferenceList(a);
                }

                // If the object moved while the sim was routing, reaching the slot no longer means
                // reaching the object, so the sim plays a route failure and the call reports
                // false.
                if (routedToSurfaceSlot && objectToRouteTo.Position != originalPosition)
                {
                    a.PlayRouteFailure(objectToRouteTo.GetThoughtBalloonThumbnailKey());
                    return false;
                }

                return routedToSurfaceSlot;
            }

            return false;
        }

        public static bool CanRouteToObjectOnSurface(ISurface surface, Sim a, IGameObject objectToRouteTo)
        {
            SurfacePair surfacePair = surface.Surface;
            SurfaceSlot surfaceSlot = surfacePair.GetSurfaceSlotFromContainedObject(objectToRouteTo, a);

            // Short-circuits on a missing slot, so CanRouteToSurfaceSlot only runs when the object
            // is actually slotted.
            return surfaceSlot != null && surfaceSlot.CanRouteToSurfaceSlot(a, surface);
        }

    }
}
