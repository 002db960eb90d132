/*
 * An interaction that routes the target boat itself into a slot on mJig. Its definition always
 * passes and has an empty name. Run plans the route with the caller's zone allowed and returns
 * false if planning fails; otherwise it returns the result of driving the route.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Controllers
{
	public class PositionBoatForAttack : Interaction<Sim, Boat>
	{
		public sealed class Definition : InteractionDefinition<Sim, Boat, PositionBoatForAttack>
		{
			protected override bool Test(Sim a, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return InteractionTestResult.Pass;
			}

			public override string GetInteractionName(ref InteractionInstanceParameters parameters)
			{
				return "";
			}
		}

		/// <summary>
		/// Nothing in this class sets the jig, so it must be assigned before Run plans the route to
		/// its slot.
		/// </summary>
		public Jig mJig;

		protected override bool Run()
		{
			Route route = Target.CreateRoute();
			route.SetOption2(Route.RouteOption2.AllowCallersZone, true);
			if (!route.PlanToSlot(mJig, (Slot)824351308).Succeeded())
			{
				return false;
			}
			return Target.DoRoute(route);
		}
	}
}
