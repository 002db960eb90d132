/*
 * Scores meta interactions for non-local autonomy by how much the target venue wants the sim at
 * the current hour of the day. Local autonomy falls back to the base scoring.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Interactions
{
    public abstract class MetaInteractionScoredByVenue<TActor, TTarget, TInteraction> : MetaInteractionDefinition<TActor, TTarget, TInteraction>
        where TActor : Sim
        where TTarget : class, IMetaObject
        where TInteraction : InteractionInstance, new()
    {
        public override float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy.Autonomy autonomy)
        {
            if (autonomy.IsRunningLocalAutonomy)
                return base.CalculateScore(interactionObjectPair, autonomy);
            var actor = autonomy.Actor;
            var metaObject = interactionObjectPair.Target as IMetaObject;
            var num1 = metaObject.HowMuchItWantsSimToCome(actor, SimClock.HoursPassedOfDay);
            var visitorStatus = metaObject.GetHotSpotStatus();
            // Celebrities are drawn to dead-zone venues by the global multiplier; a multiplier
            // below 1 would push them away instead.
            if (visitorStatus == HotSpotStatus.DeadZone && actor.SimDescription.IsCelebrity)
                num1 *= MetaAutonomyManager.kGlobalMultiplierForCelebritiesScoreToGoToDeadZone;
            return num1;
        }
    }
}
