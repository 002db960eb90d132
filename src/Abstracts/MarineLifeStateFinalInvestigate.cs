/*
 * Last approach to a target Sim: the owner plans a route to a point between 1 and 5 units from the
 * Sim's position, follows it if planning succeeds, and then returns to Wander whatever happened.
 * While routing, a Route.PostPlanCallback subscription and a one-shot task trigger
 * WanderRoutePrePlanning for the owner's active route unless the owner is Destroying.
 * PersistPostLoad restores the subscription after loading when a route exists.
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
	public class MarineLifeStateFinalInvestigate : MarineLifeState
	{
		const float kMinRadialDistance = 1f;

		const float kMaxRadialDistance = 5f;

		protected SimDescription mTarget;

		public override MarineLifeStateType StateType
		{
			get
			{
				return MarineLifeStateType.FinalInvestigate;
			}
		}

		protected MarineLifeStateFinalInvestigate()
		{
		}

		public MarineLifeStateFinalInvestigate(MarineLifeBase owner)
			: base(owner)
		{
		}

		public MarineLifeStateFinalInvestigate(MarineLifeBase owner, SimDescription target)
			: base(owner)
		{
			this.mTarget = target;
		}

		public override void Run()
		{
			Sim sim = this.mTarget.CreatedSim;
			// A target without a created Sim in the world sends the owner straight back to Wander.
			if (sim == null)
			{
				this.mOwner.RequestState(MarineLifeStateType.Wander);
				return;
			}
			this.mOwner.mActiveRoute = this.mOwner.CreateRoute();
			this.mOwner.mActiveRoute.DoRouteFail = false;
			Simulator.AddObject(new OneShotFunctionTask(new Function(this.PrePlanNextRoute)));
			// Removing before adding keeps a single subscription even if one was left from an
			// earlier run.
			Route.PostPlanCallback -= new Route.PostPlanDelegate(this.PostPlanDelegate);
			Route.PostPlanCallback += new Route.PostPlanDelegate(this.PostPlanDelegate);
			this.mOwner.mActiveRoute.SetOption(Route.RouteOption.DisableRandomRadius, false);
			RoutePlanResult routePlanResult = this.mOwner.mActiveRoute.PlanToPointRadialRange(sim, sim.Position, 1f, 5f);
			bool doingDepart = routePlanResult.Succeeded();
			if (doingDepart)
			{
				this.mOwner.DoRoute(this.mOwner.mActiveRoute);
			}
			Route.PostPlanCallback -= new Route.PostPlanDelegate(this.PostPlanDelegate);
			this.mOwner.RequestState(MarineLifeStateType.Wander);
		}

		/// <summary>
		/// The callback fires for every planned route, so it filters to the owner's active route
		/// and defers pre-planning to a separate one-shot function.
		/// </summary>
		void PostPlanDelegate(Route r, string routeType, string result)
		{
			if (r != this.mOwner.mActiveRoute || this.mOwner.Destroying)
			{
				return;
			}
			Simulator.AddObject(new OneShotFunction(new Function(this.WanderRoutePrePlanning)));
		}

		void PrePlanNextRoute()
		{
			if (this.mOwner.Destroying)
			{
				return;
			}
			this.WanderRoutePrePlanning();
		}

		public void PersistPostLoad()
		{
			if (this.mOwner.mActiveRoute != null)
			{
				Route.PostPlanCallback += new Route.PostPlanDelegate(this.PostPlanDelegate);
			}
		}
	}
}
