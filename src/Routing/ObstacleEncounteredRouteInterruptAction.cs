using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
    // Queued when a routing sim runs into obstacles: it replans around them, or, when allowed,
    // first stands a moment for sims on the move to get out of the way.
    internal class ObstacleEncounteredRouteInterruptAction : RouteInterruptAction
    {
        [Tunable, TunableComment("Sim minutes a sim waits for moving sims to pass before replanning")]
        public static float kWaitForSimsToPassMinutes = 2f;

        private bool mReplanAroundObstacles;
        private bool mAllowWait;

        private ObstacleEncounteredRouteInterruptAction()
        {
        }

        public ObstacleEncounteredRouteInterruptAction(Sim routingSim, bool replanAroundObstacles, bool allowWait)
            : base(routingSim, null, default(StopMode), true)
        {
            mReplanAroundObstacles = replanAroundObstacles;
            mAllowWait = allowWait;
        }

        // PerformAction replans the interrupted route and has it followed anew, so no copy of the
        // interrupted follow is queued.
        public override void OnEnqueue()
        {
            FollowRouteAction before = mRoutingSim.RoutingComponent.GetRouteActionBefore(this) as FollowRouteAction;
            if (before != null)
            {
                mInterruptedPath = before.RouteToBeFollowed;
                before.Kill(mCallStop ? FollowRouteAction.KillType.Kill : FollowRouteAction.KillType.KillNoStop, mStopMode);
            }
        }

        // A sim that is itself on the move will clear the way by itself.
        public static bool IsSimAvoidable(Sim routingSim, Sim other)
        {
            return other != null && other != routingSim && !other.HasBeenDestroyed && other.IsRouting;
        }

        public override ActionResult PerformAction()
        {
            if (mInterruptedPath == null)
            {
                return ActionResult.Terminate;
            }
            if (!mReplanAroundObstacles && mAllowWait)
            {
                new StandAndWaitController
                {
                    Duration = kWaitForSimsToPassMinutes
                }.Run(mRoutingSim);
            }
            mInterruptedPath.Replan();
            return mInterruptedPath.PlanResult.Succeeded() ? ActionResult.ContinueAndFollowPath : ActionResult.Terminate;
        }
    }
}
