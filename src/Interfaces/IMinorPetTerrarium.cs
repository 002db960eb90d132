using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// The Interface for for the Minor Pet Terrariums.
    /// </summary>
    [Persistable]
    public interface IMinorPetTerrarium : INotHauntable, IGameObject, IScriptObject
    {
        /// <summary>
        /// The Sims using the Terrarium.
        /// </summary>
        System.Collections.Generic.List<Sim> ActorsUsingMe
        {
            // Sims currently using the terrarium; callers should not add or remove through this
            // list.
            get;
        }

        /// <summary>
        /// Gets the type for Minor Pet that is allowed in the Terrarium. 
        /// </summary>
        MinorPetTypes AllowedPetType
        {
            // Pet must match this type; AllowsPetType checks it for a given type.
            get;
        }

        /// <summary>
        /// A Slot where a Minor Pet resides in the Terrarium.
        /// </summary>
        Slot PetContainmentSlot
        {
            // Slot the pet is parented to inside the terrarium.
            get;
        }

        /// <summary>
        /// Gets the number of servings a Terrarium can hold.
        /// </summary>
        int NumFoodServings
        {
            // Food servings left; UpdateFoodState changes it by the given amount.
            get;
        }

        /// <summary>
        /// Gets the Minor Pet in the Terrarium.
        /// </summary>
        MinorPet Pet
        {
            // May be present while HasLivingPet is false, after the pet dies.
            get;
        }

        /// <summary>
        /// Checks if the Terrarium Door is open.
        /// </summary>
        bool DoorIsOpen
        {
            // Door state follows the geo set by SetGeoStateOpen and SetGeoStateClosed.
            get;
        }

        /// <summary>
        /// Checks if a Minor Pet is alive.
        /// </summary>
        bool HasLivingPet
        {
            // Checked before pet care interactions; OnPetDeath runs when the pet dies.
            get;
        }

        /// <summary>
        /// Handles how a Terrarium should behave when its Pet dies.
        /// </summary>
        void OnPetDeath();

        /// <summary>
        /// Updates the Food servings in the Terrarium.
        /// </summary>
        /// <param name="amount">The number of servings to be added.</param>
        void UpdateFoodState(int amount);

        /// <summary>
        /// Checks if a specified type of Minor Pet is allowed in the Terrarium
        /// </summary>
        /// <param name="petType">A Minor Pet type</param>
        /// <returns>A boolean value to indicate whether a specified Minor Pet can be in the Terrarium.</returns>
        bool AllowsPetType(MinorPetTypes petType);

        /// <summary>
        /// Checks if a Sim can route to the Terrarium.
        /// </summary>
        /// <param name="sim">A Sim.</param>
        /// <param name="checkInUse">A boolean value to indicate whether the Sim can use the Terrarium.</param>
        /// <param name="useNearSlot">A boolean value to indicate whether a sim should route to a near slot.</param>
        /// <param name="ignoreWatchers">A boolean value to indicate whether watchers should be used.</param>
        /// <returns>A boolean value to whether the Sim can route to the Terrarium.</returns>
        bool RouteToTerrarium(Sim sim, bool checkInUse, bool useNearSlot, bool ignoreWatchers);

        /// <summary>
        /// Sets the terrarium geo to its open state.
        /// </summary>
        void SetGeoStateOpen();

        /// <summary>
        /// Sets the terrarium geo to its closed state.
        /// </summary>
        void SetGeoStateClosed();

        /// <summary>
        /// Turns on mogwai mourn broadcaster.
        /// </summary>
        void TurnOnMournBroadcaster();

        /// <summary>
        /// Turns off mogwai mourn broadcaster.
        /// </summary>
        void TurnOffMournBroadcaster();
    }
}
