/*
 * Adapts route following for a hover train. It names the Sim tied to a route and narrows the
 * route's interrupt reasons while the train moves. It also notifies the train and each occupant's
 * routing component before the route starts and after it ends.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.Routing
{
	public class HoverTrainScriptAdaptor : ScriptAdaptor
	{
		public override void Init(FollowRouteAction routeAction, GameObject routingObject, Route r)
		{
			base.Init(routeAction, routingObject, r);
		}

		public override Sim GetAssociatedSim(FollowRouteAction routeAction)
		{
			// A Sim attached to a sub-path action is used first, then the train's driver, and null
			// when the routing object is not a HoverTrain.
			var bFollowSubPathRouteAction = routeAction as FollowSubPathRouteAction;
			if (bFollowSubPathRouteAction != null && bFollowSubPathRouteAction.AssociatedSim != null)
			{
				return bFollowSubPathRouteAction.AssociatedSim;
			}

			var bHoverTrain = RoutingObject as HoverTrain;
			if (bHoverTrain != null)
			{
				return bHoverTrain.GetDriver();
			}

			return null;
		}

		protected override bool OnAboutToStartFollowingRoute(Route r)
		{
			var bHoverTrain = RoutingObject as HoverTrain;
			if (bHoverTrain == null)
			{
				return false;
			}

			// Keeps only the interrupt reasons found in both the fixed mask and the route;
			// PostRoute resets them.
			SetExitReasonsInterrupt((ExitReason)(2136880 & r.ExitReasonsInterrupt));

			var bSims = bHoverTrain.GetOccupants();
			if (bSims != null)
			{
				foreach (var bSim in bSims)
				{
					if ((bSim != null) && (bSim.SimRoutingComponent != null))
					{
						bSim.SimRoutingComponent.TriggerOnPreHoverTrainFollowRouteEvent();
					}
				}
			}
			bHoverTrain.OnRouteStarted();

			return true;
		}

		public override void PostRoute(FollowRouteAction.KillType killType)
		{
			ResetExitReasonsInterrupt();

			var bHoverTrain = RoutingObject as HoverTrain;
			if (bHoverTrain == null)
			{
				return;
			}

			// Occupants are copied before the train's post-route calls, and this copy, not a later
			// occupant list, receives the finish event.
			List<Sim> bSims = new List<Sim>(bHoverTrain.GetOccupants());

			if (bHoverTrain != null)
			{
				bHoverTrain.PostScriptAdaptorRoute();
			}

			bool hasPlayerOccupants = killType == FollowRouteAction.KillType.Success;
			// Counts as the last path when the followed route has exactly one path.
			bool isLastRoutePath = mRouteAction.RouteToBeFollowed.GetNumPaths() == 1;
			bHoverTrain.OnRouteFinished(mRouteAction.PathAdaptor.Route, hasPlayerOccupants, isLastRoutePath);

			foreach (Sim sim in bSims)
			{
				if ((sim != null) && (sim.SimRoutingComponent != null))
				{
					sim.SimRoutingComponent.TriggerOnHoverTrainSequenceFinishedEvent();
				}
			}
		}
	}
}
