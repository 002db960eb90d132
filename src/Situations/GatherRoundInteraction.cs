/*
 * Sends a sim to stand around a target sim: it plans a route to a ring around the target's
 * position, walks it, then turns to face the target. The interaction succeeds only when both the
 * route and the final turn succeed. A failed route ends it with false and no turn.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Situations
{
    public class GatherRoundInteraction : Interaction<Sim, Sim>
    {
        public sealed class Definition : InteractionDefinition<Sim, Sim, GatherRoundInteraction>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

		public IWeddingArch WeddingArch = null;

        protected override bool Run()
        {
			if (null != WeddingArch)
			{
				Route route = Actor.CreateRoute();
				// The destination is any point between MinDistanceBetweenAudienceAndCouple and
				// MaxDistanceBetweenAudienceAndCouple from the target, facing it. It is limited to
				// the target's current lot and to that single room, so the sim never gathers in a
				// different room.
				route.PlanToPointRadialRange(Target.Position, WeddingCeremony.MinDistanceBetweenAudienceAndCouple, WeddingCeremony.MaxDistanceBetweenAudienceAndCouple, RouteDistancePreference.NoPreference, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[]{ Target.RoomId });
				if (Actor.DoRoute(route))
				{
					return Actor.RouteTurnToFace(Target.Position);
				}
				// Route failure returns false without turning, so the caller sees that the sim
				// never took its place.
				return false;
			}
			else
			{
				Route route = Actor.CreateRoute();
				route.PlanToPointRadialRange(Target.Position, WeddingCeremony.MinDistanceBetweenAudienceAndCouple, WeddingCeremony.MaxDistanceBetweenAudienceAndCouple, RouteDistancePreference.NoPreference, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[]{ Target.RoomId });
				if (Actor.DoRoute(route))
				{
					return Actor.RouteTurnToFace(Target.Position);
				}
				return false;
			}
        }
    }
}
