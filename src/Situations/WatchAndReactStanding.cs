/*
 * Places a standing attendee in front of a wedding arch when one is given, or otherwise just turns
 * the sim toward the target sim. It then plays a chosen wedding reaction, with random idles, until
 * a default exit reason arrives. Positioning is best effort: if the route plan or the walk fails,
 * the reaction still plays from wherever the sim stands.
 */
using System;
using System.Xml.Serialization;

using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Decorations;

using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;

namespace Sims3.Gameplay.Situations
{
    public class WatchAndReactStanding : Interaction<Sim, Sim>
    {

        private sealed class Definition : InteractionDefinition<Sim, Sim, WatchAndReactStanding>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
		
		public IWeddingArch WeddingArch = null;
        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
			if (null != WeddingArch)
			{
				Route route = Actor.CreateRoute();
				// The destination is a cone in front of the arch, along its normalized forward
				// vector and WeddingArchConeAngle wide. It lies between the minimum and maximum
				// audience distances, with the sim facing the arch.
				RadialRangeDestination radialRangeDest = new RadialRangeDestination();
				radialRangeDest.mCenterPoint = WeddingArch.Position;
				radialRangeDest.mConeVector = WeddingArch.ForwardVector.Normalize();
				radialRangeDest.mfConeAngle = WeddingCeremony.WeddingArchConeAngle; 
				radialRangeDest.mfMinRadius = WeddingCeremony.MinDistanceBetweenAudienceAndCouple;
				radialRangeDest.mfMaxRadius = WeddingCeremony.MaxDistanceBetweenAudienceAndCouple;
				radialRangeDest.mFacingPreference = RouteOrientationPreference.TowardsObject;

				route.SetOption(Route.RouteOption.UseWalkingRouteSlot, true);
				route.SetOption(Route.RouteOption.UsePreferredRouteSlot, true);

				route.AddDestination(radialRangeDest);
				// Valid rooms are limited to the arch's own room on its lot, so attendees are
				// never routed into a neighbouring room.
				route.SetValidRooms(WeddingArch.LotCurrent.LotId, new int[] { WeddingArch.RoomId });
                RoutePlanResult result = route.Plan();
				if (result.Succeeded())
				{
				    Actor.DoRoute(route);
				}
			}
			else
			{
				Actor.RouteTurnToFace(Target.Position);
			}

            StandardEntry();

            // A random delay from 0 to sWeddingReactionDelayRange lets attendees start reacting at
            // different moments.
            DoTimedLoop(RandomUtil.GetFloat( 0, WeddingCeremony.sWeddingReactionDelayRange ) );

            BeginCommodityUpdates();
			EnterStateMachine("weddingreactions", "Enter", "x");
			
			SetParameter("seated", false);

			AnimateSim( WeddingCeremony.ChooseReactionForAttendee(Actor) );
			
			bool success = DoLoop(ExitReason.Default, LookThroughLoop, mCurrentStateMachine);
			AnimateSim(@"Exit");

			EndCommodityUpdates( success );
            StandardExit();
			return success;
        }

        void LookThroughLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
        {
            // Runs on each pass of the reaction loop and, with chance sChanceToPlayIdle, plays
            // Wedding_Idle between reactions.
            if (RandomUtil.RandomChance01(WeddingCeremony.sChanceToPlayIdle))
            {
                AnimateSim(@"Wedding_Idle");
            }
        }
    }
}
