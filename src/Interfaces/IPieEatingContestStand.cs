/*
 * Game object with the hotdog stand's shape: a capacity check by Sim count and a participation
 * push for two Sims.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Interfaces
{
    public interface IPieEatingContestStand : IGameObject
    {
        bool HasRoomForSpecifiedNumberOfSims(int numSims);
        void PushParticipateOnSims(Sim actor, Sim target, InteractionInstance triggeringInteraction);
    }
}
