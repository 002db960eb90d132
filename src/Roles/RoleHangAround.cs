/*
 * Keeps a Sim whose active role matches the target's role type loitering near the role giver. The
 * loop alternates between waiting nearby, a run of short wanders, and routing back into a ring
 * around the target. Run wraps DoLoop with commodity updates, and the loop ends once another
 * interaction is queued.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System;

namespace Sims3.Gameplay.Roles
{
	public class RoleHangAround : Interaction<Sim, IRoleGiver>
	{
		public abstract class Definition : InteractionDefinition<Sim, IRoleGiver, RoleHangAround>
		{
			protected override string GetInteractionName(Sim actor, IRoleGiver target, InteractionObjectPair iop)
			{
				return Localization.LocalizeString("Gameplay/Roles/RoleHangAround:InteractionName", new object[0]);
			}

			protected override bool Test(Sim a, IRoleGiver target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				Role assignedRole = a.SimDescription.AssignedRole;
				if (assignedRole == null)
				{
					return false;
				}
				if (!assignedRole.IsActive)
				{
					return false;
				}
				if (assignedRole.Type != target.RoleType)
				{
					return false;
				}
				return true;
			}
		}

		[Tunable]
		[TunableComment("Range:  0+  Description:  The minimum routing distance when hanging around the object")]
		private static float kHangAroundDistanceMinimum = 2f;

		[TunableComment("Range:  0+  Description:  The maximum routing distance when hanging around the object")]
		[Tunable]
		private static float kHangAroundDistanceMaximum = 4f;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The average time between hanging around and wandering")]
		private static float kHangAroundDuration = 15f;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The minimum distance to wander away")]
		private static float kWanderDistanceMinimum = 6f;

		[TunableComment("Range:  0+  Description:  The maximum distance to wander away")]
		[Tunable]
		private static float kWanderDistanceMaximum = 12f;

		[TunableComment("Range:  0+  Description:  The distance from target that, when passed, will have the Sim hang around again")]
		[Tunable]
		private static float kWanderDistanceThreshold = 18f;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The number of times to wander before hanging around again")]
		private static int kWanderAmount = 3;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The average time between instances of wander")]
		private static float kWanderDuration = 10f;

		/// <summary>
		/// Wanders done since the last return to the target; mTimeOfLastAction is the loop lifetime
		/// at the last wander or return.
		/// </summary>
		private int mWanderAmounts;

		private float mTimeOfLastAction;

		public override void Cleanup()
		{
			// Leaves the Sim set to always play route failures once the interaction ends.
			Actor.PlayRouteFailFrequency = Sim.RouteFailFrequency.AlwaysPlayRouteFail;
			base.Cleanup();
		}

		protected override bool Run()
		{
			StandardEntry(false);
			BeginCommodityUpdates();
			base.Actor.LoopIdle();
			bool result = DoLoop(ExitReason.Default, Loop, mCurrentStateMachine);
			EndCommodityUpdates(result);
			StandardExit(false, false);
			return result;
		}

		private void Loop(StateMachineClient smc, LoopData loopData)
        {
            float distanceToObject = base.Actor.GetDistanceToObject(Target);
            float num = loopData.mLifeTime - mTimeOfLastAction;
            // With the defaults, a Sim within 18 of the target wanders once 15 units of loop
            // lifetime have passed. It then wanders twice more, 10 units apart. Ten units after
            // the third wander, it routes back into the 2 to 4 ring and the count resets.
            if (mWanderAmounts < kWanderAmount && distanceToObject < kWanderDistanceThreshold)
            {
                if ((mWanderAmounts == 0 && num >= kHangAroundDuration) || (mWanderAmounts > 0 && num >= kWanderDuration))
                {
                    mTimeOfLastAction = loopData.mLifeTime;
                    Actor.Wander(kWanderDistanceMinimum, kWanderDistanceMaximum, false, RouteDistancePreference.NoPreference, false);
                    ++mWanderAmounts;
                }
            }
            else if (distanceToObject >= kWanderDistanceThreshold || num >= kWanderDuration)
            {
                mTimeOfLastAction = loopData.mLifeTime;
                // Route failures are silenced only while routing back, then switched on again.
                Actor.PlayRouteFailFrequency = Sim.RouteFailFrequency.NeverPlayRouteFail;
                Actor.RouteToPointRadialRange(Target.Position, kHangAroundDistanceMinimum, kHangAroundDistanceMaximum);
                Actor.PlayRouteFailFrequency = Sim.RouteFailFrequency.AlwaysPlayRouteFail;
                mWanderAmounts = 0;
            }
            Actor.LoopIdle();
            // Adds an exit reason only when none is set yet and another interaction is waiting,
            // which ends DoLoop.
            if (base.Actor.HasNoExitReason() && base.Actor.InteractionQueue.GetNextInteraction() != null)
            {
                base.Actor.AddExitReason(ExitReason.CanceledByScript);
            }
        }
	}
}
