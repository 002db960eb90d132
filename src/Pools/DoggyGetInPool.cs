/*
 * Sends a dog that is not yet in the target pool toward one of the pool's inside routing slots,
 * then hands off to a DoggySwimHere continuation aimed at that slot. The entry and the swimming
 * itself happen in that continuation.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Pools
{
    internal sealed class DoggyGetInPool : Interaction<Sim, Pool>
    {
        public new static readonly InteractionDefinition Singleton = new Definition();
        protected override bool Run()
        {
            Slot[] routingSlotsForGroup = Target.PoolPortalComponent.GetRoutingSlotsForGroup(PoolPortalComponent.RoutingSlotGroup.Inside);
            Route route = Actor.CreateRoute();
            // The route is only planned here and never run. If no inside slot can be planned, the
            // interaction fails without queuing anything.
            if (!route.PlanToSlot(Target, routingSlotsForGroup, null, true).Succeeded())
            {
                return false;
            }
            DoggySwimHere doggySwimHere = DoggySwimHere.Singleton.CreateInstance(Terrain.Singleton, Actor, GetPriority(), Autonomous, CancellableByPlayer) as DoggySwimHere;
            // The planner records which of the inside slots it chose. That slot's position for
            // this dog's age, gender and species becomes the swim destination.
            Slot destSlotNameHash = (Slot)route.PlanResult.mDestSlotNameHash;
            doggySwimHere.SetDestination(Target.GetPositionOfSlot(destSlotNameHash, Actor.SimDescription.AgeGenderSpecies, false), false);
            return Actor.InteractionQueue.TryPushAsContinuation(this, doggySwimHere);
        }

        private sealed class Definition : InteractionDefinition<Sim, Pool, DoggyGetInPool>
        {
            protected override bool Test(Sim a, Pool target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Offered only while the dog's posture container is something other than this
                // pool.
                return a.Posture.Container != target;
            }
        }
    }
}
