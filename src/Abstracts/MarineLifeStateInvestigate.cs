/*
 * First approach to a target Sim: the owner plans a route to a point 1 to 5 units from the Sim,
 * with random radius disabled, and follows it. Only when both the plan and the route succeed is
 * FinalInvestigate requested, with a delay, for the same target; a failed plan or a route that
 * returns false falls back to Wander.
 */
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Abstracts
{
	public class MarineLifeStateInvestigate : MarineLifeState
	{
		const float kMinRadialDistance = 1f;

		const float kMaxRadialDistance = 5f;

		protected SimDescription mTarget;

		public override MarineLifeStateType StateType
		{
			get
			{
				return MarineLifeStateType.Investigate;
			}
		}

		protected MarineLifeStateInvestigate()
		{
		}

		public MarineLifeStateInvestigate(MarineLifeBase owner)
			: base(owner)
		{
		}

		public MarineLifeStateInvestigate(MarineLifeBase owner, SimDescription target)
			: base(owner)
		{
			this.mTarget = target;
		}

		public override void Run()
		{
			Sim sim = this.mTarget.CreatedSim;
			this.mOwner.mActiveRoute = this.mOwner.CreateRoute();
			this.mOwner.mActiveRoute.SetOption(Route.RouteOption.DisableRandomRadius, true);
			this.mOwner.mActiveRoute.DoRouteFail = false;
			RoutePlanResult routePlanResult = this.mOwner.mActiveRoute.PlanToPointRadialRange(sim, sim.Position, 1f, 5f);
			bool doingDepart = routePlanResult.Succeeded();
			if (doingDepart)
			{
				// The pre-plan task and the post-plan subscription are set up only for a
				// successfully planned route, and the subscription is removed once DoRoute
				// returns.
				Simulator.AddObject(new OneShotFunctionTask(new Function(this.PrePlanNextRoute)));
				Route.PostPlanCallback -= new Route.PostPlanDelegate(this.PostPlanDelegate);
				Route.PostPlanCallback += new Route.PostPlanDelegate(this.PostPlanDelegate);
				doingDepart = this.mOwner.DoRoute(this.mOwner.mActiveRoute);
				if (doingDepart)
				{
					this.mOwner.DelayedRequestState(MarineLifeStateType.FinalInvestigate, this.mTarget);
				}
				Route.PostPlanCallback -= new Route.PostPlanDelegate(this.PostPlanDelegate);
			}
			if (!doingDepart)
			{
				this.mOwner.RequestState(MarineLifeStateType.Wander);
			}
		}

		/// <summary>
		/// Ignores routes other than the owner's active one and does nothing once the owner is
		/// Destroying.
		/// </summary>
		void PostPlanDelegate(Route r, string routeType, string result)
		{
			if (r != this.mOwner.mActiveRoute || this.mOwner.Destroying)
			{
				return;
			}
			this.WanderRoutePrePlanning();
		}

		void PrePlanNextRoute()
		{
			if (this.mOwner.Destroying)
			{
				return;
			}
			this.WanderRoutePrePlanning();
		}

		/// <summary>
		/// Reattaches the post-plan callback after loading whenever the owner still has an active
		/// route.
		/// </summary>
		public void PersistPostLoad()
		{
			if (this.mOwner.mActiveRoute != null)
			{
				Route.PostPlanCallback += new Route.PostPlanDelegate(this.PostPlanDelegate);
			}
		}
	}
}
