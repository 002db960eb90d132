/*
 * Lets a player-directed Sim call another human Sim over to sit nearby. The definition's Test
 * decides when the option is offered, and Run asks FindTarget for a seat before queuing an
 * interaction on the target. If the chosen seat is sittable but has no empty parts, the target
 * gets BeCalledOver. Otherwise the target gets SitAndWait aimed at that seat.
 */
namespace Sims3.Gameplay.Objects.Seating
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.InteractionsShared;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.StoryProgression;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using System.Collections.Generic;

    internal sealed class CallOver_Seated : ImmediateInteraction<Sim, Sim>
    {
        // Methods
        [DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, Sim, CallOver_Seated>
        {
            // Methods
            protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair interaction)
            {
                // The menu text is taken from the ordinary CallOver interaction, so both options
                // read the same.
                return CallOver.Singleton.GetInteractionName(actor, target, new InteractionObjectPair(CallOver.Singleton, target));
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Player-only, so autonomy never picks this.
                if (isAutonomous)
                {
                    return false;
                }
                if (a == target)
                {
                    return false;
                }
                if (target.SimDescription.Age == CASAgeGenderFlags.Baby)
                {
                    return false;
                }
                if (!target.IsHuman)
                {
                    return false;
                }
                // If both Sims sit in the same seating group they are already together, so calling
                // over is refused.
                IHasSeatingGroup container = a.Posture.Container as IHasSeatingGroup;
                IHasSeatingGroup targetContainer = target.Posture.Container as IHasSeatingGroup;
                if ((container != null) && (targetContainer != null))
                {
                    SeatingGroup group = container.SeatingGroup;
                    SeatingGroup targetGroup = targetContainer.SeatingGroup;
                    if (group == targetGroup)
                    {
                        return false;
                    }
                }
                // A target with a non-null Service is excluded.
                if (target.Service != null)
                {
                    return false;
                }
                if (!target.Posture.AllowsCallOver())
                {
                    return false;
                }
                // SocialInteractionA's socialize check runs last and may fill
                // greyedOutTooltipCallback to explain a refusal.
                if (!InteractionDefinitionUtilities.IsPass(SocialInteractionA.Definition.CanSocializeWith(null, a, target, isAutonomous, ref greyedOutTooltipCallback)))
                {
                    return false;
                }
                return true;
            }
        }

        // Static Fields
        public static readonly InteractionDefinition Singleton = new CallOver_Seated.Definition();

        // Methods
        public static IGameObject FindTarget(Sim Actor, bool earlyOut)
        {
            // The nearest free and nearest in-use seats are tracked separately so that a free seat
            // always wins over a closer occupied one.
            IGameObject closestFreeObject = null;
            IGameObject closestObject = null;
            float shortestFreeDistance = float.MaxValue;
            float shortestDistance = float.MaxValue;
            // Only objects within a 6-unit radius of the actor are considered.
            List<GameObject> list = new List<GameObject>(Sims3.Gameplay.Queries.GetObjects<GameObject>(Actor.Position, 6f));
            IHasSeatingGroup container = Actor.Posture.Container as IHasSeatingGroup;
            // If the actor's own seating group has any SitData not in use, that group's container
            // is returned at once, before any scan.
            if (container != null)
            {
                foreach (SitData data in container.SeatingGroup.SitDataArray)
                {
                    if (!data.InUse)
                    {
                        return (container as IGameObject);
                    }
                }
            }
            foreach (GameObject nearbyObject in new List<GameObject>(list))
            {
                GameObject candidate = nearbyObject;
                Sim sim = nearbyObject as Sim;
                if (sim != null)
                {
                    // For a nearby Sim, the object it is sitting or posed on becomes the candidate
                    // instead of the Sim itself.
                    candidate = sim.Posture.Container as GameObject;
                }
                // The actor's own container is skipped, as are candidates outside the actor's room
                // or not castable to ISittable.
                if ((candidate == null) || (candidate == Actor.Posture.Container))
                {
                    continue;
                }
                if (candidate.RoomId != Actor.RoomId)
                {
                    continue;
                }
                ISittable sittable = SittingHelpers.CastToSittable(candidate);
                if (sittable == null)
                {
                    continue;
                }
                // With earlyOut the first qualifying candidate is returned, ignoring distance and
                // occupancy.
                if (earlyOut)
                {
                    return candidate as IGameObject;
                }
                // Squared length is enough for comparing distances. A candidate 3 units away
                // scores 9 and beats one 4 units away at 16.
                float distance = (candidate.Position - Actor.Position).LengthSqr();
                if (candidate.InUse)
                {
                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        closestObject = candidate;
                    }
                }
                else
                {
                    if (distance < shortestFreeDistance)
                    {
                        shortestFreeDistance = distance;
                        closestFreeObject = candidate;
                    }
                }
            }
            // The fallback order is nearest free candidate, then nearest in-use candidate, then
            // the actor's own container. The result can be null when the actor has no container.
            return (closestFreeObject ?? (closestObject ?? Actor.Posture.Container));
        }

        protected override bool Run()
        {
            InteractionInstance interactionInstance;
            IGameObject seatObject = FindTarget(Actor, false);
            if (seatObject == null)
            {
                return false;
            }
            ISittable sittable = seatObject as ISittable;
            // A sittable seat with no empty parts has no room, so the target only comes over to
            // the actor.
            if ((sittable != null) && !sittable.PartComponent.HasEmptyParts())
            {
                // BeCalledOver is queued at user-directed priority and is not autonomous.
                interactionInstance = BeCalledOver.Singleton.CreateInstance(Actor, Target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                Target.InteractionQueue.Add(interactionInstance);
                return true;
            }
            // Any other seat gets SitAndWait with the target as actor. It reuses this
            // interaction's priority and cancellable setting.
            interactionInstance = SitAndWait.MySingleton.CreateInstance(seatObject, Target, GetPriority(), true, CancellableByPlayer);
            Target.InteractionQueue.Add(interactionInstance);
            return true;
        }
    }
}
