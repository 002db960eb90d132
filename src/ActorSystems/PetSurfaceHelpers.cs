/*
 * Lets an interaction claim and release a pet surface part for a Sim. ReservePetSurface enters the
 * interaction, adds its actor to the container's use list and marks the part as holding the Sim.
 * It also marks the matching seat or bed part found through the part's first routing slot, and a
 * full-size dog on a seat takes an empty adjacent seat too. UnreservePetSurface looks parts up
 * from the part it is given, reverses each step and exits the interaction.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public static class PetSurfaceHelpers
    {
        /// <summary>
        /// Returns the object itself when it implements IPetSurface, otherwise its
        /// PetSurfaceComponent.
        /// </summary>
        public static IPetSurface CastToPetSurface(GameObject gameObj)
        {
            IPetSurface petSurface = gameObj as IPetSurface;
            if (petSurface != null)
            {
                return petSurface;
            }

            return gameObj.PetSurfaceComponent;
        }

        public static bool ReservePetSurface(InteractionInstance interaction, Sim s, IPetSurface petSurface, PetSurfaceData partToOccupy, out bool mirrored)
        {
            // mirrored stays false on every early failure, and a false return leaves use lists and
            // parts untouched.
            mirrored = false;
            if (interaction == null || petSurface == null || partToOccupy == null)
            {
                return false;
            }

            if (!partToOccupy.CanUse(s))
            {
                return false;
            }

            interaction.StandardEntry(false);
            partToOccupy.Container.AddToUseList(interaction.InstanceActor);
            partToOccupy.SetContainedSim(s, petSurface.PartComponent);

            ISittable sittable = partToOccupy.Sittable;
            if (sittable != null)
            {
                PartData part = sittable.PartComponent.GetPart(partToOccupy.RoutingSlot[0]);
                if (part != null)
                {
                    part.SetContainedSim(s, sittable.PartComponent);

                    Seat seat = part as Seat;
                    // A full-size dog takes two seats, so the empty neighbour is claimed too, and
                    // if it is the seat to the right, mirrored becomes true; a dog on the left
                    // seat of a two-seat sofa thus gets the right seat and a mirrored result.
                    if (seat != null && s.IsFullSizeDog)
                    {
                        Seat emptyAdjacentSeat = seat.GetEmptyAdjacentSeat();
                        if (emptyAdjacentSeat == seat.Right)
                        {
                            mirrored = true;
                        }
                        emptyAdjacentSeat.SetContainedSim(s, sittable.PartComponent);
                    }
                }
            }

            IBed bed = partToOccupy.Container as IBed;
            if (bed != null)
            {
                PartData part = bed.PartComponent.GetPart(partToOccupy.RoutingSlot[0]);
                if (part != null)
                {
                    // For beds, a surface part in the Right area sets mirrored.
                    if (partToOccupy.Area == PartArea.Right)
                    {
                        mirrored = true;
                    }
                    part.SetContainedSim(s, bed.PartComponent);
                }
            }
            return true;
        }

        public static void UnreservePetSurface(InteractionInstance interaction, IPetSurface petSurface, PetSurfaceData partPetWasOccupying)
        {
            if (partPetWasOccupying != null)
            {
                partPetWasOccupying.SetContainedSim(null, petSurface.PartComponent);
            }

            // A null partPetWasOccupying has no seat or bed parts to release.
            ISittable sittable = partPetWasOccupying != null ? partPetWasOccupying.Sittable : null;
            if (sittable != null)
            {
                PartData part = sittable.PartComponent.GetPart(partPetWasOccupying.RoutingSlot[0]);
                if (part != null)
                {
                    part.SetContainedSim(null, sittable.PartComponent);

                    Seat seat = part as Seat;
                    if (seat != null)
                    {
                        // Each neighbour is cleared only if the interaction's actor holds it, so a
                        // dog's second seat is released without touching a Sim on the other side.
                        Seat seat2 = seat.Left;
                        if (seat2 != null && seat2.ContainedSim == interaction.InstanceActor)
                        {
                            seat2.SetContainedSim(null, sittable.PartComponent);
                        }
                        seat2 = seat.Right;
                        if (seat2 != null && seat2.ContainedSim == interaction.InstanceActor)
                        {
                            seat2.SetContainedSim(null, sittable.PartComponent);
                        }
                    }
                }
            }

            IBed bed = partPetWasOccupying != null ? partPetWasOccupying.Container as IBed : null;
            if (bed != null)
            {
                PartData part = bed.PartComponent.GetPart(partPetWasOccupying.RoutingSlot[0]);
                if (part != null)
                {
                    part.SetContainedSim(null, bed.PartComponent);
                }
            }

            // Use-list removal goes through the surface object when it is a GameObject, otherwise
            // through the interaction's target.
            var gameObj = petSurface as GameObject;
            if (gameObj == null)
            {
                interaction.Target.RemoveFromUseList(interaction.InstanceActor);
            }
            else
            {
                gameObj.RemoveFromUseList(interaction.InstanceActor);
            }

            // StandardExit closes the StandardEntry made in ReservePetSurface.
            interaction.StandardExit(false);
        }
    }
}
