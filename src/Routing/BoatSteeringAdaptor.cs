/*
 * Steers a boat along a route: it picks a walk style for the route through BoatWalkStyleRules,
 * builds animation specs for the boat and for each rider Sim, and sets up the RouteContext. The
 * single-object Init stores the boat and its walk style, then hands off to the base class. The
 * master/slave Init builds the route context itself. ForceUpdateWalkStyle rebuilds the specs
 * mid-route and pushes them to the Route. RouteStart does this for rowboats carrying three or more
 * passengers after refreshing the slave list. mForcedSlowWalkStyle is written by the route
 * walk-style rule and then read when choosing rider walk styles.
 */
namespace Sims3.Gameplay.Routing
{
	using System.Collections.Generic;
	using Sims3.Gameplay;
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActiveCareer.ActiveCareers;
	using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.Objects;
	using Sims3.Gameplay.Objects.Vehicles;
	using Sims3.SimIFace;
	using Sims3.SimIFace.CAS;
	using Sims3.SimIFace.Enums;

	using Sims3.Gameplay.EventSystem;

	internal class BoatSteeringAdaptor : SteeringAdaptor
	{
		private IBoat mBoat;
		private Sim.WalkStyle mWalkStyle;
		/// <summary>
		/// Set by reference in GetAdjustedWalkStyleForRoute and passed on to GetRiderWalkStyle for
		/// each rider.
		/// </summary>
		private bool mForcedSlowWalkStyle;

		public override void Init(FollowRouteAction routeAction, GameObject routingObject, Route r)
		{
			mBoat = routingObject as IBoat;
			// A non-boat routing object returns before base.Init, so no route context is created
			// for it.
			if (mBoat == null)
			{
				return;
			}
			mWalkStyle = BoatWalkStyleRules.GetAdjustedWalkStyleForRoute(r, mBoat, ref mForcedSlowWalkStyle);
			base.Init(routeAction, routingObject, r);
		}

		public override void Init(FollowRouteAction routeAction, GameObject masterRoutingObject, List<GameObject> slaveRoutingObjects, bool bSlavesRoute, Route r)
		{
			mBoat = masterRoutingObject as IBoat;
			if (mBoat == null)
			{
				return;
			}
			mWalkStyle = BoatWalkStyleRules.GetAdjustedWalkStyleForRoute(r, mBoat, ref mForcedSlowWalkStyle);
			List<RouteAnimationSpec> slaveRouteAnimSpecs = CreateSlaveRouteAnimationSpecs(r, slaveRoutingObjects);
			// This overload fills mRouteAction and mRouteContext itself instead of calling
			// base.Init.
			mRouteAction = routeAction;
			// CreateSlaveRouteAnimationSpecs returns null for a null or empty slave list, in which
			// case the boat gets a single-object context.
			if (slaveRouteAnimSpecs != null && slaveRoutingObjects != null)
			{
				mRouteContext = new RouteContext(masterRoutingObject, slaveRoutingObjects, r, CreateRouteAnimationSpec(r), slaveRouteAnimSpecs, bSlavesRoute);
			}
			else
			{
				mRouteContext = new RouteContext(masterRoutingObject, r, CreateRouteAnimationSpec(r));
			}
			// The State setter only moves forward, so this takes a fresh context from NotStarted
			// to Running.
			mRouteContext.State = RouteContext.eState.Running;
		}

		public override RouteAnimationSpec CreateRouteAnimationSpec(Route r)
		{
			string locomotionStateForWalkStyle = SimWalkStyleRules.GetLocomotionStateForWalkStyle(mWalkStyle);
			CASAgeGenderFlags boatSpecies = mBoat.GetBoatSpecies();
			// The boat's species flags are masked into both the age and the species slots of the
			// spec, with gender left at 0.
			return new RouteAnimationSpec(locomotionStateForWalkStyle, (uint)boatSpecies & 127u, 0u, (uint)boatSpecies & 52992u);
		}

		public List<RouteAnimationSpec> CreateSlaveRouteAnimationSpecs(Route r, List<GameObject> slaveRoutingObjects)
		{
			if (slaveRoutingObjects == null || slaveRoutingObjects.Count == 0)
			{
				return null;
			}
			List<RouteAnimationSpec> list = new List<RouteAnimationSpec>();
			foreach (GameObject obj2 in slaveRoutingObjects)
			{
				// Slaves that are not Sims are skipped, so the list can be shorter than
				// slaveRoutingObjects, or empty but not null.
				Sim sim = obj2 as Sim;
				if (sim != null)
				{
					CASAgeGenderFlags aspecies = sim.SimDescription.AgeGenderSpecies;
					Sim.WalkStyle riderWalkStyle = mBoat.GetRiderWalkStyle(sim, mForcedSlowWalkStyle);
					// Each rider overwrites mWalkStyle, so after the loop it holds the last Sim
					// rider's style. Both Init and ForceUpdateWalkStyle call
					// CreateRouteAnimationSpec after this loop, so the boat's own spec uses that
					// style.
					mWalkStyle = riderWalkStyle;
					string locomotionStateForWalkStyle = SimWalkStyleRules.GetLocomotionStateForWalkStyle(riderWalkStyle);
					list.Add(new RouteAnimationSpec(locomotionStateForWalkStyle, (uint)aspecies & 127u, (uint)aspecies & 12288u, (uint)aspecies & 52992u));
				}
			}
			return list;
		}

		public void ForceUpdateWalkStyle(Route r)
		{
			if (mRouteContext != null)
			{
				mWalkStyle = BoatWalkStyleRules.GetAdjustedWalkStyleForRoute(r, mBoat, ref mForcedSlowWalkStyle);
				if (mRouteContext.SlaveRouteAnimSpecs != null && mRouteContext.SlaveRouteAnimSpecs.Count > 0)
				{
					mRouteContext.SlaveRouteAnimSpecs = CreateSlaveRouteAnimationSpecs(r, mRouteContext.SlaveRoutingObjects);
					// Slave guids are flattened to raw ulong values in the same order as the slave
					// specs.
					ulong[] routingObjects = new ulong[mRouteContext.SlaveRoutingObjectGuids.Count];
					for (int j = 0; j < mRouteContext.SlaveRoutingObjectGuids.Count; j++)
					{
						routingObjects[j] = mRouteContext.SlaveRoutingObjectGuids[j].Value;
					}
					// Four uints per rider in the order style hash, age, gender, species; for
					// example, two riders give 8 entries, with the second rider at indices 4 to 7.
					uint[] numArray2 = new uint[mRouteContext.SlaveRouteAnimSpecs.Count * 4];
					for (int k = 0; k < mRouteContext.SlaveRouteAnimSpecs.Count; k++)
					{
						int index = k * 4;
						numArray2[index] = mRouteContext.SlaveRouteAnimSpecs[k].mStyleNameHash;
						numArray2[index + 1] = mRouteContext.SlaveRouteAnimSpecs[k].mAge;
						numArray2[index + 2] = mRouteContext.SlaveRouteAnimSpecs[k].mGender;
						numArray2[index + 3] = mRouteContext.SlaveRouteAnimSpecs[k].mSpecies;
					}
					// Rebuilt after the slave specs, so the boat spec picks up mWalkStyle as the
					// rider loop last left it.
					mRouteContext.RouteAnimSpec = CreateRouteAnimationSpec(r);
					r.UpdateRouteAnimationSpec(mBoat.ObjectId, mRouteContext.RouteAnimSpec, numArray2, routingObjects);
				}
				else
				{
					mRouteContext.RouteAnimSpec = CreateRouteAnimationSpec(r);
					r.UpdateRouteAnimationSpec(mBoat.ObjectId, mRouteContext.RouteAnimSpec);
				}
			}
		}

		public override bool RouteStart(RouteStartFlags routeStartFlags)
		{
			BoatRowBoat boat = mBoat as BoatRowBoat;
			// Only rowboats with at least three passengers re-evaluate their slaves here;
			// IsSlaveRoute fills slaveObjects and sets mbSlavesRoute by reference.
			if (boat != null && boat.Passengers.Length >= 3)
			{
				List<GameObject> slaveObjects = new List<GameObject>();
				boat.IsSlaveRoute(ref slaveObjects, ref mRouteAction.mbSlavesRoute, mRouteContext.ActiveRoute);
				// The action's and the context's id lists are cleared and refilled in the same
				// order so that both describe the same slaves.
				mRouteAction.mSlaveObjectIds.Clear();
				mRouteContext.mSlaveRoutingObjectIds.Clear();
				foreach (GameObject obj2 in slaveObjects)
				{
					ObjectGuid item = obj2.ObjectId;
					mRouteAction.mSlaveObjectIds.Add(item);
					mRouteContext.mSlaveRoutingObjectIds.Add(item);
				}
				// The specs are rebuilt for the new slave set before the base class starts the
				// route.
				ForceUpdateWalkStyle(mRouteContext.ActiveRoute);
			}
			return base.RouteStart(routeStartFlags);
		}
	}
}
