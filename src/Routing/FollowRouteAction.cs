/*
 * Moves one object, optionally with slave objects, along a Route. It builds path, steering and
 * script adaptors to suit the routing object's type, then runs them through pre-route, the route
 * itself and post-route. Objects are held as ObjectGuids and looked up on every access, so an
 * object that is gone reads as null. mKillType is the shared stop signal: PerformRoute polls it
 * each tick until Kill moves it off None, and its final value picks the ActionResult.
 * CreateAdaptors must run before PerformRoute; without a steering adaptor the route fails at once.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
    [Persistable]
    public abstract class FollowRouteAction : RouteAction
    {
        /// <summary>
        /// None means the route is still running and any other value ends it; PerformRoute turns
        /// the final value into an ActionResult.
        /// </summary>
        public enum KillType
        {
            None,
            Success,
            Cancel,
            Kill,
            KillNoStop,
            RouteFail,
            ExitReason,
            Dont
        }

        protected Route mRoute;
        protected ObjectGuid mRoutingObjectId = ObjectGuid.InvalidObjectGuid;
        /// <summary>
        /// Holds one entry per slave passed in, with InvalidObjectGuid standing in for a null slave
        /// so positions match the input list.
        /// </summary>
        public List<ObjectGuid> mSlaveObjectIds = new List<ObjectGuid>();
        public bool mbSlavesRoute;
        public Sim.WalkStyle mWalkStyle = Sim.WalkStyle.Walk;
        /// <summary>
        /// While true, the next CreateAdaptors for a Sim recomputes mWalkStyle from the route and
        /// clears the flag, so later calls keep that walk style.
        /// </summary>
        protected bool mbRegenerateWalkStyle = true;
        protected KillType mKillType = KillType.None;
        protected StopMode mStopMode = StopMode.NoAnimation;
        protected PathAdaptor mPathAdaptor;
        protected SteeringAdaptor mSteeringAdaptor;
        protected ScriptAdaptor mScriptAdaptor;

        protected FollowRouteAction()
        {
        }

        protected FollowRouteAction(GameObject routingObject, Route r)
            : this(routingObject, r, null, false)
        {
        }

        protected FollowRouteAction(GameObject masterRoutingObject, Route r, List<GameObject> slaveRoutingObjects, bool bSlavesRoute)
        {
            mRoute = r;
            if (masterRoutingObject != null)
            {
                mRoutingObjectId = masterRoutingObject.ObjectId;
            }
            if (slaveRoutingObjects != null)
            {
                foreach (GameObject slave in slaveRoutingObjects)
                {
                    // For slaves [a, null, c] this stores [a's id, InvalidObjectGuid, c's id].
                    mSlaveObjectIds.Add(slave != null ? slave.ObjectId : ObjectGuid.InvalidObjectGuid);
                }
            }
            mbSlavesRoute = bSlavesRoute;
        }

        public override GameObject RoutingObject
        {
            get { return GameObject.GetObject(mRoutingObjectId); }
        }

        public List<GameObject> SlaveRoutingObjects
        {
            get
            {
                // Builds a new list on each call and drops any id that no longer resolves to an
                // object.
                List<GameObject> slaves = new List<GameObject>();
                foreach (ObjectGuid id in mSlaveObjectIds)
                {
                    GameObject slave = GameObject.GetObject(id);
                    if (slave != null)
                    {
                        slaves.Add(slave);
                    }
                }
                return slaves;
            }
        }

        public Route RouteToBeFollowed
        {
            get { return mRoute; }
        }

        public KillType RouteKillType
        {
            get { return mKillType; }
        }

        public PathAdaptor PathAdaptor
        {
            get { return mPathAdaptor; }
        }

        public SteeringAdaptor SteeringAdaptor
        {
            get { return mSteeringAdaptor; }
        }

        public ScriptAdaptor ScriptAdaptor
        {
            get { return mScriptAdaptor; }
        }

        public abstract FollowRouteAction Clone();

        protected RouteStartFlags GetDefaultRouteStartFlags()
        {
            return RouteStartFlags.Animate;
        }

        protected void CreateAdaptors()
        {
            GameObject routingObject = RoutingObject;
            if (routingObject == null || mRoute == null)
            {
                return;
            }
            Sim sim = routingObject as Sim;
            // The walk style is adjusted to the route only once, guarded by mbRegenerateWalkStyle.
            if (sim != null && mbRegenerateWalkStyle)
            {
                mWalkStyle = new SimWalkStyleRules(sim).GetAdjustedWalkStyleForRoute(mRoute);
                mbRegenerateWalkStyle = false;
            }
            // Clears any earlier kill so that a rebuilt action can route again.
            mKillType = KillType.None;
            mPathAdaptor = new PathAdaptor();
            mPathAdaptor.Init(this, routingObject, mRoute);
            // The tests run in order and the first match wins, so a routing object that fits more
            // than one case gets the pair of the earliest test. Anything that is not a Sim,
            // HoverTrain, IBoat or Vehicle gets the marine-life pair.
            if (sim != null)
            {
                mScriptAdaptor = new SimScriptAdaptor();
                mSteeringAdaptor = new SimSteeringAdaptor();
            }
            else if (routingObject is HoverTrain)
            {
                mScriptAdaptor = new HoverTrainScriptAdaptor();
                mSteeringAdaptor = new VehicleSteeringAdaptor();
            }
            else if (routingObject is IBoat)
            {
                mScriptAdaptor = new BoatScriptAdaptor();
                mSteeringAdaptor = new BoatSteeringAdaptor();
            }
            else if (routingObject is Vehicle)
            {
                mScriptAdaptor = new VehicleScriptAdaptor();
                mSteeringAdaptor = new VehicleSteeringAdaptor();
            }
            else
            {
                mScriptAdaptor = new MarineLifeScriptAdaptor();
                mSteeringAdaptor = new MarineLifeSteeringAdaptor();
            }
            mScriptAdaptor.Init(this, routingObject, mRoute);
            List<GameObject> slaves = SlaveRoutingObjects;
            // Steering gets the slave list only when at least one slave still resolves. Otherwise
            // it steers the routing object alone.
            if (slaves.Count > 0)
            {
                mSteeringAdaptor.Init(this, routingObject, slaves, mbSlavesRoute, mRoute);
            }
            else
            {
                mSteeringAdaptor.Init(this, routingObject, mRoute);
            }
        }

        protected ActionResult PerformRoute(RouteStartFlags flags)
        {
            // Script pre-route always runs, but the path and steering steps after it are skipped
            // once a kill has been recorded.
            if (mScriptAdaptor != null)
            {
                mScriptAdaptor.PreRoute(mRoute);
            }
            if (mPathAdaptor != null && mKillType == KillType.None)
            {
                mPathAdaptor.PreRoute(mRoute);
            }
            if (mSteeringAdaptor != null && mKillType == KillType.None)
            {
                mSteeringAdaptor.PreRoute(mRoute);
            }
            if (mKillType == KillType.None)
            {
                if (mSteeringAdaptor == null || !mSteeringAdaptor.RouteStart(flags))
                {
                    // A missing steering adaptor or a refused start counts as a planning failure
                    // and ends as RouteFail.
                    AddFailureExplanation(FailureExplanation.InitialPlanFailure);
                    mKillType = KillType.RouteFail;
                }
                // Blocks one simulator tick at a time until Kill, called from elsewhere, sets a
                // kill type.
                while (mKillType == KillType.None)
                {
                    Simulator.Sleep(1);
                }
            }
            // Post-route runs on every exit path, in the reverse order of pre-route, and each
            // adaptor receives the final kill type.
            if (mSteeringAdaptor != null)
            {
                mSteeringAdaptor.PostRoute(mKillType);
            }
            if (mPathAdaptor != null)
            {
                mPathAdaptor.PostRoute(mKillType);
            }
            if (mScriptAdaptor != null)
            {
                mScriptAdaptor.PostRoute(mKillType);
            }
            switch (mKillType)
            {
                case KillType.Success:
                    return ActionResult.ContinueAndPopPath;
                // A follow is killed to let the action queued after it run.
                case KillType.Kill:
                case KillType.KillNoStop:
                    return ActionResult.Continue;
                case KillType.Dont:
                    return ActionResult.ContinueAndFollowPath;
                // None, Cancel, RouteFail and ExitReason all land here and end the action.
                default:
                    return ActionResult.Terminate;
            }
        }

        public virtual void Kill(KillType killType, StopMode stopMode)
        {
            // The first kill wins. Later calls change neither the kill type nor the stop mode.
            if (mKillType != KillType.None)
            {
                return;
            }
            mKillType = killType;
            mStopMode = stopMode;
            // Only the script and path adaptors are told here; steering learns the kill type in
            // PostRoute.
            if (mScriptAdaptor != null)
            {
                mScriptAdaptor.Kill(killType);
            }
            if (mPathAdaptor != null)
            {
                mPathAdaptor.Kill(killType);
            }
        }

        public virtual void ForceReplan(bool load)
        {
            GameObject routingObject = RoutingObject;
            // Replans from the routing object's current position through the path adaptor when one
            // exists, and otherwise asks the route itself to replan. Either branch marks the
            // action as forcibly replanned.
            if (mPathAdaptor != null && routingObject != null)
            {
                mbForciblyReplanned = true;
                mPathAdaptor.Replan(routingObject.Position, false);
            }
            else if (mRoute != null)
            {
                mbForciblyReplanned = true;
                mRoute.Replan();
            }
        }

        public bool SubstitutePathsFromRoute(Route r)
        {
            // Refused once the route has been killed. Only the path adaptor is re-initialized; the
            // script and steering adaptors keep the route they were initialized with.
            if (r == null || mKillType != KillType.None)
            {
                return false;
            }
            mRoute = r;
            GameObject routingObject = RoutingObject;
            if (mPathAdaptor != null && routingObject != null)
            {
                mPathAdaptor.Init(this, routingObject, r);
            }
            return true;
        }

        public override void OnReset()
        {
            // A reset stops the route with no stop animation, which releases PerformRoute's wait
            // loop.
            Kill(KillType.Kill, StopMode.NoAnimation);
        }
    }
}
