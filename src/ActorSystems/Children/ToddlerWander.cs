/*
 * An autonomous, hidden idle for a toddler, which walks it toward a caregiver or, failing that,
 * toward its home lot. Run cancels itself when a caregiver on the same level, lot and room is
 * already within CaregiverRoutingMonitor.kMaxRadius. Otherwise it picks a random same-level
 * caregiver, or the home mailbox, or the home lot. It plans a radial route to that target and
 * either walks it or hands off to CaregiverRoutingMonitor for a long route ending on another lot.
 * It scores a flat kAutonomyScoreMultiplier.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;

namespace Sims3.Gameplay.ActorSystems.Children
{
	public class ToddlerWander : Interaction<Sim, Sim>
	{
		[Tunable]
		[TunableComment("When routing to a caregiver, the minimum radius for the destination.")]
		public static float kToddlerRouteToCaregiverMinRadius = 1f;
		[TunableComment("When routing to a caregiver, the maximum radius for the destination.")]
		[Tunable]
		public static float kToddlerRouteToCaregiverMaxRadius = 3f;
		[TunableComment("When a route to a caregiver would cross a lot boundary and the route is longer than this value the toddler will teleport instead. (Prevents toddlers routing down the street.)")]
		[Tunable]
		public static float kToddlerWanderMaxInterLotRouteLength = 15f;
		[Tunable]
		public static float kAutonomyScoreMultiplier = 0.01f;
		public static readonly InteractionDefinition Singleton = new Definition();
		[ScoringFunction]
		public static float ToddlerWanderScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
		{
			// Constant score: every offer scores 0.01 by default, whatever the situation.
			return ToddlerWander.kAutonomyScoreMultiplier;
		}
		public override void ConfigureInteraction()
		{
			base.ConfigureInteraction();
			this.Hidden = true;
		}
		protected override bool Run()
		{
			// Squared so distances can be compared with LengthSqr without a square root. With a
			// radius of 4, the threshold is 16, and a caregiver 3 m away (9) is close enough.
			float num = CaregiverRoutingMonitor.kMaxRadius * CaregiverRoutingMonitor.kMaxRadius;
			List<Sim> caregivers = this.GetCaregivers();
			int i = 0;
			// Index advances only when an element is kept. Removing the current element shifts the
			// next one into index i, which is then checked without skipping.
			while (i < caregivers.Count)
			{
				Sim sim = caregivers[i];
				if (sim.Level == base.Actor.Level)
				{
					if (sim.LotCurrent == base.Actor.LotCurrent && sim.RoomId == base.Actor.RoomId)
					{
						Vector3 v;
						v = sim.Position - base.Actor.Position;
						if (v.LengthSqr() < num)
						{
							// A caregiver already close by makes the walk unnecessary. The exit
							// happens before StandardEntry, so nothing is left to close.
							base.Actor.AddExitReason(ExitReason.CanceledByScript);
							return false;
						}
					}
					i++;
				}
				else
				{
					// Caregivers on other levels are dropped, so only same-level ones can become
					// route targets.
					caregivers.RemoveAt(i);
				}
			}
			GameObject gameObject = null;
			if (caregivers.Count > 0)
			{
				gameObject = RandomUtil.GetRandomObjectFromList<Sim>(caregivers);
			}
			if (gameObject == null)
			{
				if (base.Actor.LotHome != null)
				{
					// Prefers the home mailbox and falls back to the home lot itself. A toddler
					// with no home lot has no fallback and fails.
					gameObject = ((GameObject)base.Actor.LotHome.FindMailbox() ?? base.Actor.LotHome);
				}
				else
				{
					return false;
				}
			}
			base.StandardEntry();
			base.BeginCommodityUpdates();
			Route route = base.Actor.CreateRoute();
			route.SetValidRooms(gameObject.LotCurrent.LotId, new int[]
			{
				gameObject.RoomId
			});
			RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
			radialRangeDestination.mTargetObject = gameObject;
			if (gameObject is Sim)
			{
				radialRangeDestination.mCenterPoint = gameObject.Position;
				radialRangeDestination.mfMinRadius = ToddlerWander.kToddlerRouteToCaregiverMinRadius;
				radialRangeDestination.mfMaxRadius = ToddlerWander.kToddlerRouteToCaregiverMaxRadius;
				// Near a caregiver, the toddler aims for a ring 1 to 3 m from them by default,
				// with extra weight on two of the destination's scoring terms.
				radialRangeDestination.ScoreFunctionWeights[6] = 2f;
				radialRangeDestination.ScoreFunctionWeights[2] = 1f;
			}
			else
			{
				radialRangeDestination.mCenterPoint = gameObject.LotCurrent.Position;
				radialRangeDestination.mfMinRadius = 1f;
				// Radius is half the distance between corners 0 and 2 across the lot. Corners 30 m
				// apart give a 15 m radius around the lot centre.
				radialRangeDestination.mfMaxRadius = (gameObject.LotCurrent.Corners[0] - gameObject.LotCurrent.Corners[2]).Length() / 2f;
				radialRangeDestination.ScoreFunctionWeights[0] = 100f;
			}
			// Turns off the route-fail behaviour, so a failed plan or walk just shows up as
			// DoRoute returning false.
			route.DoRouteFail = false;
			route.AddDestination(radialRangeDestination);
			route.SetValidRooms(gameObject.LotCurrent.LotId, new int[]
			{
				gameObject.RoomId
			});
			route.Plan();
			// Both conditions are needed. A 20 m route ending on the toddler's own lot is walked,
			// while a 20 m route ending on another lot hands off to CaregiverRoutingMonitor
			// instead.
			if (route.GetDistanceRemaining() > ToddlerWander.kToddlerWanderMaxInterLotRouteLength && LotManager.GetLotAtPoint(route.GetDestPoint()) != base.Actor.LotCurrent)
			{
				CaregiverRoutingMonitor.StartMonitoring(base.Actor);
				base.EndCommodityUpdates(false);
				base.StandardExit();
				return false;
			}
			bool flag = base.Actor.DoRoute(route);
			base.EndCommodityUpdates(flag);
			base.StandardExit();
			return flag;
		}
		private List<Sim> GetCaregivers()
		{
			int num;
			int num2;
			int num3;
			Sim sim;
			Dictionary<Sim, Vector3> caregivers = new Dictionary<Sim, Vector3>();
			// Only the caregiver dictionary is used. The counts and the extra Sim output are
			// ignored.
			CaregiverRoutingMonitor.CountBabiesToddlersAndCaregivers(base.Actor.Household, base.Actor.LotCurrent, caregivers, out num, out num2, out num3, out sim);
			// Returns a new list, so Run can remove entries without changing the dictionary.
			return new List<Sim>(caregivers.Keys);
		}
		private sealed class Definition : InteractionDefinition<Sim, Sim, ToddlerWander>, IOverridesAgeTests
		{
			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
			{
				return "ToddlerWander (Hidden)";
			}
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Offered only on the toddler itself, and only while its posture's container is
				// the toddler itself rather than another object or Sim.
				return a == target && a.Posture.Container == a;
			}
			public SpecialCaseAgeTests GetSpecialCaseAgeTests()
			{
				return SpecialCaseAgeTests.None;
			}
		}
	}
}
