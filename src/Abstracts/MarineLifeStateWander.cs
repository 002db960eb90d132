/*
 * Wandering step: when the owner's active route has a successful plan, the owner follows it while
 * a one-shot task and a post-plan callback drive WanderRoutePrePlanning; with no route or a failed
 * plan it requests Depart instead.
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
	public class MarineLifeStateWander : MarineLifeState
	{
		public override MarineLifeStateType StateType
		{
			get
			{
				return MarineLifeStateType.Wander;
			}
		}

		protected MarineLifeStateWander()
		{
		}

		public MarineLifeStateWander(MarineLifeBase owner)
			: base(owner)
		{
		}

		public override void Run()
		{
			if (this.mOwner.mActiveRoute != null && this.mOwner.mActiveRoute.PlanResult.Succeeded())
			{
				Simulator.AddObject(new OneShotFunctionTask(new Function(this.PrePlanNextRoute)));
				// Remove-then-add keeps one subscription, and the callback is removed after
				// DoRoute so it only runs during this route.
				Route.PostPlanCallback -= new Route.PostPlanDelegate(this.PostPlanDelegate);
				Route.PostPlanCallback += new Route.PostPlanDelegate(this.PostPlanDelegate);
				this.mOwner.DoRoute(this.mOwner.mActiveRoute);
				Route.PostPlanCallback -= new Route.PostPlanDelegate(this.PostPlanDelegate);
			}
			else
			{
				this.mOwner.RequestState(MarineLifeStateType.Depart);
			}
		}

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
		/// After loading, the callback is reattached if the owner has an active route.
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
