/*
 * Carries a UFO across a sub-path without stepping along it. After the adaptors' PreRoute hooks,
 * it plays take-off and places the UFO at the end of segment 0. It then plays landing and marks
 * the kill type Success before the PostRoute hooks. The finally block runs even if an exception
 * escapes: it calls ForceAnimation with false on the UFO and its driver and
 * HideMapTagForAllOccupants with false. Every completed call returns ContinueAndPopPath.
 */
namespace Sims3.Gameplay.Routing
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.Vehicles;
    using Sims3.Gameplay.Roles;
    using Sims3.Gameplay.Services;
    using Sims3.Gameplay.Skills;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.ThoughtBalloons;
    using Sims3.SimIFace;
    using Sims3.SimIFace.Enums;

    public class UFOFollowSubPathRouteAction : FollowSubPathRouteAction
    {
        public UFOFollowSubPathRouteAction()
        {
        }

        public UFOFollowSubPathRouteAction(GameObject routingObject, Route r)
            : base(routingObject, r)
        {
        }

        public override RouteAction.ActionResult PerformAction()
        {
            try
            {
                base.CreateAdaptors();
                // PreRoute runs script, path, then steering, and PostRoute runs in reverse order,
                // so the hooks nest in pairs.
                if (this.mScriptAdaptor != null)
                {
                    this.mScriptAdaptor.PreRoute(this.mRoute);
                }
                if (this.mPathAdaptor != null)
                {
                    this.mPathAdaptor.PreRoute(this.mRoute);
                }
                if (this.mSteeringAdaptor != null)
                {
                    this.mSteeringAdaptor.PreRoute(this.mRoute);
                }
                CarUFO ufo = base.RoutingObject as CarUFO;
                if (ufo != null)
                {
                    ufo.PlayTakeOffForRouteActionCallback(base.AssociatedSim);
                    Vector3 position = new Vector3();
                    this.mRoute.GetSegmentEndPoint(0, out position);
                    Vector3 forward = new Vector3();
                    Vector3 pos = position;
                    Quaternion rot = Quaternion.Identity;
                    // The road lookup only supplies the heading, from the rotation's forward axis.
                    // The UFO is placed at the raw segment end point, not at the road position
                    // found. With no road, the segment's own end direction is used.
                    if (World.FindPlaceOnRoad(ufo.Proxy, position, 0, ref pos, ref rot))
                    {
                        forward = rot.ToMatrix().at.V3;
                    }
                    else
                    {
                        this.mRoute.GetSegmentEndDirection(0, out forward);
                    }
                    ufo.SetPosition(position);
                    ufo.SetForward(forward);
                    ufo.PlayLandingForRouteActionCallback(base.AssociatedSim);
                    // If the routing object is not a CarUFO, mKillType keeps its earlier value and
                    // that is what PostRoute receives.
                    this.mKillType = FollowRouteAction.KillType.Success;
                }
                if (this.mSteeringAdaptor != null)
                {
                    this.mSteeringAdaptor.PostRoute(this.mKillType);
                }
                if (this.mPathAdaptor != null)
                {
                    this.mPathAdaptor.PostRoute(this.mKillType);
                }
                if (this.mScriptAdaptor != null)
                {
                    this.mScriptAdaptor.PostRoute(this.mKillType);
                }
            }
            finally
            {
                // Looked up again because the try block's variable is not in scope here.
                CarUFO ufo2 = base.RoutingObject as CarUFO;
                if (ufo2 != null)
                {
                    Animation.ForceAnimation(ufo2.ObjectId, false);
                    Sim driver = ufo2.Driver;
                    if (driver != null)
                    {
                        Animation.ForceAnimation(driver.ObjectId, false);
                    }
                    ufo2.HideMapTagForAllOccupants(false);
                }
            }
            return RouteAction.ActionResult.ContinueAndPopPath;
        }

        public override FollowRouteAction Clone()
        {
            return new UFOFollowSubPathRouteAction(base.RoutingObject, this.mRoute) { AssociatedSim = base.AssociatedSim };
        }
    }
}
