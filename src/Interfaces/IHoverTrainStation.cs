/*
 * Declares a hover-train station contract, extending IStation, with a station number, placement of
 * Sims arriving from an origin station, and travel definitions built from origin, destination and
 * acting Sim.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IHoverTrainStation : IStation, IGameObject, IScriptObject
    {
        int StationNumber
        {
            get;
        }

        void PlaceArrivingSim(Sim s, IHoverTrainStation originStation);

        bool IsSimInWoohooInteraction(Sim s);

        InteractionDefinition GetTravelToDefinition(IHoverTrainStation originStation, IHoverTrainStation destinationStation, Sim Actor);

        void StopAmbientStationSounds();
    }
}
