/*
 * Persistable record of one route in progress: the routing object, any slave objects, the
 * destination, the animation specs and progress flags. Objects are stored as ObjectGuids and
 * looked up again through GameObject.GetObjectPreInit on every property read. Both public
 * constructors go through SetRoute. State moves only forward through NotStarted, Running, Stopping
 * and Completed.
 */
namespace Sims3.Gameplay.Routing
{
	using System.Collections.Generic;
	using Sims3.Gameplay;
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Utilities;
	using Sims3.Gameplay.ObjectComponents;
	using Sims3.SimIFace;
	using Sims3.SimIFace.CAS;
	using Sims3.SimIFace.Enums;

	using Sims3.Gameplay.EventSystem;
	using Sims3.Gameplay.Skills;

	[Persistable]
	public class RouteContext
	{
		private RouteContext() { }

		public RouteContext(GameObject routingObject, Route r, RouteAnimationSpec routeAnimSpec)
		{
			SetRoute(routingObject, null, r, routeAnimSpec, null, false);
		}

		public RouteContext(GameObject masterRoutingObject, List<GameObject> slaveRoutingObjects, Route r, RouteAnimationSpec masterRouteAnimSpec, List<RouteAnimationSpec> slaveRouteAnimSpecs, bool bSlavesRoute)
		{
			SetRoute(masterRoutingObject, slaveRoutingObjects, r, masterRouteAnimSpec, slaveRouteAnimSpecs, bSlavesRoute);
		}

		public void SetRoute(GameObject masterRoutingObject, List<GameObject> slaveRoutingObjects, Route r, RouteAnimationSpec masterRouteAnimSpec, List<RouteAnimationSpec> slaveRouteAnimSpecs, bool bSlavesRoute)
		{
			// A null master is stored as InvalidObjectGuid rather than left unset.
			if (masterRoutingObject != null)
			{
				mRoutingObjectId = masterRoutingObject.ObjectId;
			}
			else
			{
				mRoutingObjectId = ObjectGuid.InvalidObjectGuid;
			}
			// A null or empty slave list leaves mSlaveRoutingObjectIds and mbSlavesRoute as they
			// were, which means null and false on a new context. Null entries are stored as
			// InvalidObjectGuid so that the ids keep the same positions as the input list.
			if (slaveRoutingObjects != null && slaveRoutingObjects.Count > 0)
			{
				mbSlavesRoute = bSlavesRoute;
				mSlaveRoutingObjectIds = new List<ObjectGuid>();
				foreach (GameObject obj in slaveRoutingObjects)
				{
					if (obj != null)
					{
						mSlaveRoutingObjectIds.Add(obj.ObjectId);
					}
					else
					{
						mSlaveRoutingObjectIds.Add(ObjectGuid.InvalidObjectGuid);
					}
				}
			}
			mActiveRoute = r;
			// If the destination is not a GameObject, mPrevDestObjPosition is left untouched,
			// which is Vector3.Invalid on a new context.
			GameObject obj2 = r.DestObj as GameObject;
			if (obj2 != null)
			{
				mDestObjId = obj2.ObjectId;
				mPrevDestObjPosition = obj2.Position;
			}
			else
			{
				mDestObjId = ObjectGuid.InvalidObjectGuid;
			}
			// A copy of the route's interrupt exit reasons taken when the route is set, so later
			// changes on the Route do not show here.
			mInitialExitReasonsInterrupt = (ExitReason)r.ExitReasonsInterrupt;
			this.RouteAnimSpec = masterRouteAnimSpec;
			// As with the slave ids, a null or empty spec list keeps whatever SlaveRouteAnimSpecs
			// already held.
			if (slaveRouteAnimSpecs != null && slaveRouteAnimSpecs.Count > 0)
			{
				SlaveRouteAnimSpecs = slaveRouteAnimSpecs;
			}
		}

		/// <summary>
		/// Does nothing when the destination object can no longer be resolved, so the last known
		/// position is kept.
		/// </summary>
		public void UpdatePrevDestObjPosition()
		{
			GameObject destObj = this.DestObj;
			if (destObj != null)
			{
				mPrevDestObjPosition = destObj.Position;
			}
		}

		public void UpdatePrevDynamicWalkStyleUpdateTime()
		{
			mPrevDynamicWalkStyleUpdateTime = SimClock.CurrentTime();
		}

		public GameObject RoutingObject
		{
			get
			{
				return GameObject.GetObjectPreInit(mRoutingObjectId);
			}
		}

		public List<GameObject> SlaveRoutingObjects
		{
			get
			{
				// Builds a new list on each read, with one entry per stored id in stored order,
				// including entries for invalid ids.
				List<GameObject> list = new List<GameObject>();
				if (mSlaveRoutingObjectIds != null)
				{
					foreach (ObjectGuid id in mSlaveRoutingObjectIds)
					{
						list.Add(GameObject.GetObjectPreInit(id));
					}
				}
				return list;
			}
		}

		public List<ObjectGuid> SlaveRoutingObjectGuids
		{
			get
			{
				// Returns the stored list itself, so callers see and make live changes; it is null
				// when no slaves were ever set.
				return mSlaveRoutingObjectIds;
			}
		}

		public bool SlavesRoute
		{
			get
			{
				return mbSlavesRoute;
			}
		}

		public Route ActiveRoute
		{
			get
			{
				return mActiveRoute;
			}
		}

		public GameObject DestObj
		{
			get
			{
				return GameObject.GetObjectPreInit(mDestObjId);
			}
		}

		public Vector3 PrevDestObjPosition
		{
			get
			{
				return mPrevDestObjPosition;
			}
		}

		public DateAndTime PrevDynamicWalkStyleUpdateTime
		{
			get
			{
				return mPrevDynamicWalkStyleUpdateTime;
			}
		}

		public ExitReason InitialExitReasonsInterrupt
		{
			get
			{
				return mInitialExitReasonsInterrupt;
			}
		}

		public eState State
		{
			get
			{
				return mContextState;
			}
			set
			{
				// Forward-only by enum order: setting Running after Completed is ignored.
				if (value >= State)
				{
					mContextState = value;
				}
			}
		}

		public bool Success
		{
			get
			{
				return mSuccess;
			}
			set
			{
				mSuccess = value;
			}
		}
		public RouteAnimationSpec RouteAnimSpec;
		public List<RouteAnimationSpec> SlaveRouteAnimSpecs;
		private ObjectGuid mRoutingObjectId;
		/// <summary>
		/// Public so that BoatSteeringAdaptor can clear and refill it directly.
		/// </summary>
		public List<ObjectGuid> mSlaveRoutingObjectIds;
		private bool mbSlavesRoute;
		private Route mActiveRoute;
		private ObjectGuid mDestObjId;
		private Vector3 mPrevDestObjPosition = Vector3.Invalid;
		private DateAndTime mPrevDynamicWalkStyleUpdateTime;
		private ExitReason mInitialExitReasonsInterrupt;
		public bool PlayRouteFail = true;
		public StopMode StopMode = StopMode.PlayEnd;
		public List<PortalComponent> EncounteredPortalComps = new List<PortalComponent>();
		public uint CurrentSegment;
		private eState mContextState;
		private bool mSuccess;
		public bool AtDestination;
		public bool KillRequested;

		/// <summary>
		/// The State setter compares these values, so their declaration order defines the allowed
		/// progression.
		/// </summary>
		public enum eState
		{
			NotStarted,
			Running,
			Stopping,
			Completed
		}
	}
}
