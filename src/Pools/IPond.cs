using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Pools
{
    /// <summary>
    /// Contract for a pond that Sims can skate on when it is frozen, as well as the queries used to
    /// find its shoreline.
    /// </summary>
    public interface IPond
    {
        /// <summary>
        /// The callback is passed by ref so the implementation can set a greyed-out tooltip when it
        /// returns false.
        /// </summary>
        bool CanSkateOnPond( Sim actor, ref SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback );
        SkatableTerrain GetSkatableTerrainForActor( Sim actor, SimIFace.Vector3 hitPoint, bool doDistanceToHitpointCheck );

        /// <summary>
        /// Output: a position on the pond that can be used to represent the pond
        /// </summary>
        SimIFace.Vector3 RepresentativePondPosition();

        /// <summary>
        /// Returns true when the Sim's current skating area belongs to this pond, and passes that
        /// area out.
        /// </summary>
        bool ContainsSimsCurrentSkatingArea( Sim sim, out ISkatableObject skatingLocation );

        /// <summary>
        /// simPos is the Sim's position, passed so the implementation can pick shoreline points
        /// relative to it.
        /// </summary>
        SimIFace.Vector3[] GetShorelinePoints( SimIFace.Vector3 simPos );
        /// <summary>
        /// Solely for debugging the skating system
        /// </summary>
        bool DEBUG_CanDrawSkateRink();
        bool DEBUG_HasDrawObjects();
        void DEBUG_DrawSkateRink();
        void DEBUG_UndrawSkateRink();
    }

    public interface IPondInteraction
    {
        bool TerrainIsWaterPond 
        {
            get; 
        }
    }
}
