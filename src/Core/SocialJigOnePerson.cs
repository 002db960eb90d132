/*
 * Hidden jig that gives one Sim a single routing slot, SimA, for a social. PlaceJig(Sim, Sim) asks
 * Route.PlaceGroupSocial for spots for both Sims, places this jig at the second result and keeps
 * the arrays. RouteToJigB later uses the first result to place a second jig, held in mSimBJig, and
 * routes actor B there, so it returns null unless that placement succeeded earlier. The route
 * overloads funnel into RouteToJig, which plans to SimA while ignoring and locking this jig.
 * Destroy removes the second jig along with this one.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
    public class SocialJigOnePerson : SocialJig
    {
        /// <summary>
        /// Both factories build the object from createKey; the result is null if the created object
        /// is not a SocialJigOnePerson.
        /// </summary>
        public static SocialJigOnePerson Create(Vector3 position, int level, Vector3 forward)
        {
            return GlobalFunctions.CreateObject(createKey, position, level, forward) as SocialJigOnePerson;
        }
        public static SocialJigOnePerson CreateOutOfWorld()
        {
            return GlobalFunctions.CreateObjectOutOfWorld(createKey, null, null) as SocialJigOnePerson;
        }
        public override bool HandToolAllowIntersection(Sims3.Gameplay.Interfaces.IGameObject objectToIntersect, Sims3.SimIFace.Matrix44 testMatrix, bool bThisObjectShifted)
        {
            // Hand-tool placement may overlap only the Sim stored in SimA.
            return objectToIntersect == SimA;
        }
        public bool PlaceJig(Vector3 placePos, Vector3 facePos)
        {
            // Flattening facePos to placePos's height keeps the forward vector level: placing at
            // (0,1,0) facing (3,5,4) gives forward (3,0,4).
            facePos.y = placePos.y;
            base.SetPosition(placePos);
            base.SetForward(facePos - placePos);
            base.SetHiddenFlags(SimIFace.HiddenFlags.Model);
            base.AddToWorld();
            return true;
        }
        public bool PlaceJig(Gameplay.Actors.Sim actorA, Vector3 facePos)
        {
            if(actorA != null)
            {
                return PlaceJig(actorA.Position, facePos);
            }

            return false;
        }
        public override Slot GetSlotForActor(Actors.Sim actor, bool isInitiator)
        {
            return SocialJigOnePerson.RoutingSlots.SimA;
        }
        public override bool PlaceJig(Actors.Sim actorA, Actors.Sim actorB)
        {
            if (actorA == null || actorB == null)
            {
                return false;
            }

            // PlaceGroupSocial gets actor B's id first and A's second, with 0.7 as the last
            // argument. This jig goes to result index 1 facing along orientation 1, and index 0 is
            // kept for RouteToJigB.
            if (Route.PlaceGroupSocial(new ulong[] { actorB.ObjectId.Value }, new ulong[] { actorA.ObjectId.Value }, out mPosResults, out mOrientResults, 0.7f))
            {
                return PlaceJig(mPosResults[1], mPosResults[1] + mOrientResults[1]);
            }
            return false;
        }
        public override bool PlaceJigAlongRoute(Actors.Sim actorA, Actors.Sim actorB, Route routeToActorB)
        {
            if(actorA == null || actorB == null)
            {
                return false;
            }

            // Places the SimA footprint on the route at actor B's position for the jig's proxy
            // object; actorA is only null-checked.
            return routeToActorB.PlaceSocialFootprint(SocialJigOnePerson.RoutingSlots.SimA, actorB.Position, 0, Proxy.ObjectId);
        }
        public override Route RouteToJigA(Actors.Sim actorA)
        {
            return RouteToJigA(actorA, SimIFace.ObjectGuid.InvalidObjectGuid);
        }
        public override Route RouteToJigA(Actors.Sim actorA, SimIFace.ObjectGuid simObjIdToIgnore)
        {
            Route r = actorA.CreateRoute();
            return PlanRouteToJigA(r, actorA);
        }
        public override Route RouteToJigA(Actors.Sim actorA, SimIFace.ObjectGuid simObjIdToIgnore, Vector3 routeFromPoint)
        {
            Route r = actorA.CreateRoute();
            return PlanRouteToJigA(r, actorA, routeFromPoint);
        }
        public override Route PlanRouteToJigA(Route r, Actors.Sim actorA)
        {
            // Vector3.Invalid means no start point, so RouteToJig plans with PlanToSlot rather
            // than from a given point.
            return PlanRouteToJigA(r, actorA, SimIFace.Vector3.Invalid);
        }
        public Route PlanRouteToJigA(Route r, Actors.Sim actorA, Vector3 routeFromPoint)
        {
            if (actorA == null)
            {
                return null;
            }

            return RouteToJig(r, actorA, routeFromPoint);
        }
        public override Route RouteToJigB(Actors.Sim actorB)
        {
            return RouteToJigB(actorB, SimIFace.ObjectGuid.InvalidObjectGuid, SimIFace.Vector3.Invalid);
        }
        public override Route RouteToJigB(Actors.Sim actorB, SimIFace.ObjectGuid simObjIdToIgnore)
        {
            return RouteToJigB(actorB, simObjIdToIgnore, SimIFace.Vector3.Invalid);
        }
        public override Route RouteToJigB(Actors.Sim actorB, SimIFace.ObjectGuid simObjIdToIgnore, Vector3 routeFromPoint)
        {
            if (actorB == null)
            {
                return null;
            }

            // SimB is recorded even when the later checks fail and null is returned.
            SimB = actorB;
            // The jig for B is created by name out of the world; any earlier mSimBJig is
            // destroyed first.
            if (mSimBJig != null)
            {
                mSimBJig.Destroy();
            }
            mSimBJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson") as SocialJigOnePerson;
            // Needs at least two entries in both result arrays from PlaceJig(Sim, Sim); otherwise
            // no route is made.
            if (mSimBJig != null && mPosResults != null && mPosResults.Length >= 2 && mOrientResults != null && mOrientResults.Length >= 2)
            {
                mSimBJig.SimA = actorB;
                mSimBJig.PlaceJig(mPosResults[0], mPosResults[0] + mOrientResults[0]);
                Route r = actorB.CreateRoute();
                return mSimBJig.RouteToJig(r, actorB, routeFromPoint);
            }
            return null;
        }
        private Route RouteToJig(Actors.Sim actor)
        {
            Route r = actor.CreateRoute();

            return RouteToJig(r, actor);
        }
        private Route RouteToJig(Route r, Actors.Sim actor)
        {
            return RouteToJig(r, actor, SimIFace.Vector3.Invalid);
        }
        private Route RouteToJig(Route r, Actors.Sim actor, Vector3 routeFromPoint)
        {
            if (actor == null)
            {
                return null;
            }

            // The jig's own id is the route's lock key, and the jig is ignored as an obstacle
            // while routing to its slot.
            r.SetOption(SimIFace.Route.RouteOption.DestinationSocial, false);
            r.SetLockKeys(new ulong[1] { ObjectId.mValue });
            r.AddObjectToIgnoreForRoute(ObjectId);
            // A valid routeFromPoint plans from that point, while Vector3.Invalid uses PlanToSlot
            // without one.
            if (routeFromPoint != SimIFace.Vector3.Invalid)
            {
                r.PlanToSlotFromPoint(routeFromPoint, this, SocialJigOnePerson.RoutingSlots.SimA);
            }
            else
            {
                r.PlanToSlot(this, SocialJigOnePerson.RoutingSlots.SimA);
            }
            return r;
        }
        public override void Destroy()
        {
            // Destroys the second jig that RouteToJigB created and stored here before destroying
            // this one.
            if (mSimBJig != null)
            {
                mSimBJig.Destroy();
                mSimBJig = null;
            }

            base.Destroy();
        }

        private static readonly ResourceKey createKey = GlobalFunctions.CreateProductKey("SocialJigOnePerson");

        /// <summary>
        /// Position and orientation results from PlaceGroupSocial, with index 0 for actor B's jig
        /// and 1 for this one.
        /// </summary>
        private Vector3[] mPosResults;

        private Vector3[] mOrientResults;

        private SocialJigOnePerson mSimBJig;

        public struct RoutingSlots
        {
            public static Slot SimA = (Slot)3794648706u;
        }

    }
}
