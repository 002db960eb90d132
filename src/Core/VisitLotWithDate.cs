/*
 * Routes the actor to the target lot with OtherSim following, after asking both to walk. The car
 * chance is rolled every time but turns car planning off only for autonomous runs. The follower
 * list is validated after routing, whatever the result.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.Core
{
	public class VisitLotWithDate : Interaction<Sim, Lot>
	{
		private sealed class Definition : MetaInteractionScoredByVenue<Sim, Lot, VisitLotWithDate>
		{
			protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		/// <summary>
		/// Set by the caller before Run. Run makes it the only follower and requests its walk
		/// style.
		/// </summary>
		public Sim OtherSim;

		protected override bool Run()
		{
			RequestWalkStyle(Sim.WalkStyle.Walk);
			RequestWalkStyle(this.OtherSim, Sim.WalkStyle.Walk);
			Route route = base.Actor.CreateRoute();
			// Rolled even for non-autonomous runs, where the result is ignored. A failed roll on
			// an autonomous run turns car planning off.
			bool flag = RandomUtil.RandomChance(Lot.ChanceOfGoingToCommunityLotByCar);
			if (base.Autonomous && !flag)
			{
				route.SetOption(Route.RouteOption.EnablePlanningAsCar, flag);
			}
			base.Target.PlanToLotEx(route);
			List<Sim> list = new List<Sim>();
			list.Add(this.OtherSim);
			bool result = base.Actor.DoRouteWithFollowers(route, list);
			// Runs after routing whether or not the route succeeded.
			Lot.ValidateFollowers(list);
			return result;
		}
	}
}
