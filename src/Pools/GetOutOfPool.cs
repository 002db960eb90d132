/*
 * Takes a swimming Sim out of a pool. It prefers the nearest pool ladder on the Sim's current lot
 * and falls back to routing to the edge of the swim target. Run does the work and
 * FindClosestLadder supplies the ladder. The nested Definition names the interaction and offers it
 * only while the Sim is in the SwimmingInPool posture.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Pools
{
    public class GetOutOfPool : Interaction<Sim, ISwimLocation>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            SwimmingInPool swimming = Actor.Posture as SwimmingInPool;
            // A Sim that is not swimming has nothing to leave, so the interaction ends at once as
            // a success.
            if (swimming == null)
            {
                return true;
            }
            // The ladder path returns GetOut's result directly. The edge fallback is reached only
            // when there is no ladder or routing to the ladder's inside slot fails.
            PoolLadder ladder = FindClosestLadder();
            if (ladder != null)
            {
                Route route = ladder.CreateGetOutRoute(Actor, PoolLadder.RoutingSlots.Pool_Inside0);
                if (Actor.DoRoute(route))
                {
                    return ladder.GetOut(Actor, PoolLadder.RoutingSlots.Pool_Inside0, PoolLadder.RoutingSlots.Pool_Outside0);
                }
            }
            if (!Target.RouteToEdge(Actor))
            {
                return false;
            }
            // Reached only after the Sim has routed to the edge: swimming updates stop first, then
            // the posture becomes standing.
            swimming.StopSwimmingUpdates(true);
            Actor.Posture = Actor.Standing;
            return true;
        }

        private PoolLadder FindClosestLadder()
        {
            if (Actor.LotCurrent == null)
            {
                return null;
            }
            PoolLadder closest = null;
            float closestDistance = float.MaxValue;
            foreach (PoolLadder ladder in Actor.LotCurrent.GetObjects<PoolLadder>())
            {
                // The squared length skips a square root but keeps the same order; ladders 3 and 4
                // units away compare as 9 and 16. With no ladders on the lot, null is returned.
                float distance = (ladder.Position - Actor.Position).LengthSqr();
                if (distance < closestDistance)
                {
                    closest = ladder;
                    closestDistance = distance;
                }
            }
            return closest;
        }

        private sealed class Definition : InteractionDefinition<Sim, ISwimLocation, GetOutOfPool>, IUsableDuringFire
        {
            protected override string GetInteractionName(Sim actor, ISwimLocation target, InteractionObjectPair iop)
            {
                // The actor's gender is passed so the name can be localized in a gendered form.
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Pools:GetOutOfPool");
            }

            protected override bool Test(Sim a, ISwimLocation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return a.Posture is SwimmingInPool;
            }
        }
    }
}
