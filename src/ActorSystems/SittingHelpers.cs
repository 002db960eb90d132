using System;

using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Static helpers for finding sittables and reserving or freeing their seat parts.
    /// </summary>
    public abstract class SittingHelpers
    {
        /// <summary>
        /// Physical radius of a sim, in world units.
        /// </summary>
        public const float kSimPhysicsRadius = 0.475f;

        // Helper function to wrap whatever is being used for ISittable
        public static ISittable CastToSittable(GameObject gameObj)
        {
           Sims3.Gameplay.Interfaces.ISittable s = gameObj as Sims3.Gameplay.Interfaces.ISittable;
           if( s != null )
              return s;
           // Objects that do not implement ISittable may expose one through their Sittable
           // property.
           return gameObj.Sittable;
        }

        // Reserve partToSitDownIn in sittable and tag it with Sim.
        public static bool ReserveSittable(InteractionInstance interaction, Sim s, ISittable sittable, SitData partToSitDownIn)
        {
            // Returns false, reserving nothing, when the interaction, sittable or part is null.
            if (interaction == null || sittable == null || partToSitDownIn == null)
                return false;

            // Standard entry doesn't set Sim posture to sitting.
            interaction.StandardEntry(false);

            // This adds the instance actor to the container's used list.
            partToSitDownIn.Container.AddToUseList(interaction.InstanceActor);

            // Set s as container of object
            partToSitDownIn.SetContainedSim(s, sittable.PartComponent);
            
            return true;
        }

        // Unreserve sittable and free up s 
        // partSimIsSittingIn can be null to ignore removing sim from a specific part.
        public static void UnreserveSittable(InteractionInstance interaction, ISittable sittable, SitData partSimWasSittingIn)
        {
            // A null part skips clearing the seat, but the use list and the interaction are still
            // released.
            if (partSimWasSittingIn != null)
                partSimWasSittingIn.SetContainedSim(null, sittable.PartComponent);

            GameObject gameObj = sittable as GameObject;
            if (gameObj == null)
            {
                // When the sittable is not itself a GameObject, the actor is removed from the
                // interaction target's use list instead.
                interaction.Target.RemoveFromUseList(interaction.InstanceActor);
            }
            else
            {
                gameObj.RemoveFromUseList(interaction.InstanceActor);
            }

            interaction.StandardExit(false);
        }

        /// <summary>
        /// Builds a multi-line text of the object's location plus its parent's type and object ID.
        /// </summary>
        public static string GetParentedSeatData(GameObject obj, IGameObject parent)
        {
            return obj.GetObjectLocationInformation() + "\n" +
                " Parent type: " + parent.GetType() + "\n" +
                " Parent Object ID: " + parent.ObjectId + "\n";
        }
    }
}
