/*
 * Wraps a delegate as a route action. The routing object is kept as an id and looked up again when
 * the action runs, then handed to the callback, and routing is told to continue either way.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
    public class CallbackRouteAction : RouteAction
    {
        /// <summary>
        /// An invalid id stands in for a null object. PerformAction skips the callback whenever the
        /// lookup or the callback gives null.
        /// </summary>
        private ObjectGuid mRoutingObjectId;
        private Callback mCallback;

        public override GameObject RoutingObject
        {
            get { return GameObject.GetObjectPreInit(mRoutingObjectId); }
        }

        private CallbackRouteAction() { }

        public CallbackRouteAction(GameObject routingObject, Callback callback)
        {
            if (routingObject != null)
            {
                mRoutingObjectId = routingObject.ObjectId;
            }
            else
            {
                mRoutingObjectId = ObjectGuid.InvalidObjectGuid;
            }
            mCallback = callback;
        }

        public override ActionResult PerformAction()
        {
            GameObject routingObject = RoutingObject;
            if (routingObject != null && mCallback != null)
            {
                mCallback(routingObject);
            }
            // The callback's bool result is not consulted, so this action always returns Continue.
            return ActionResult.Continue;
        }

        public delegate bool Callback(GameObject routingObject);
    }
}
