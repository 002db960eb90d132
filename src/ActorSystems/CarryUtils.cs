/*
 * Shared helpers for the human and pet carry code. They choose a carry graph, slot and held object
 * by whether the sim is a pet, and they bind or clear the sim's CarryStateMachine. They also move
 * an object between the sim's hand or mouth, a surface slot, the floor and the sim's inventory.
 * That CarryStateMachine field is the state shared across calls: Acquire sets it, Request and the
 * put-away paths read it, and ExitCarry clears it, so Acquire must come first. Pet paths go to
 * PetCarrySystem and all others to CarrySystem.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
    public static class CarryUtils
    {
        /// <summary>
        /// Picks the graph from the sim alone, "CarryGeneric" for non-pets and
        /// PetCarrySystem.kStateName for pets, and hands it to the string overload.
        /// </summary>
        public static void Acquire(Sim a, IGameObject carryObject)
        {
            string graphName = GetGraphName(a);
            Acquire(a, graphName);
        }

        public static void Acquire(Sim a, string carryGraphName)
        {
            // An already bound machine with a matching name is kept, so repeated Acquire calls for
            // the same graph share one machine; any other name replaces it.
            if (a.CarryStateMachine == null || a.CarryStateMachine.Name != carryGraphName)
            {
                a.CarryStateMachine = StateMachineClient.Acquire(a.Proxy.ObjectId, carryGraphName);
            }
        }

        public static void Request(Sim a, string stateName)
        {
            // Precondition: CarryStateMachine must already be bound by Acquire, and "x" is the
            // actor name that PetCarrySystem.Enter binds to the sim.
            a.CarryStateMachine.RequestState("x", stateName);
        }

        public static void ExitCarry(Sim a)
        {
            // Exiting with no bound machine is a caller error here and throws rather than
            // returning quietly.
            if (a.CarryStateMachine == null)
            {
                throw new ApplicationException(a + " attempted to exit carry with no carry state machine.");
            }
            // Exit is requested before the field is cleared because the request goes through that
            // machine; once cleared, a later Acquire builds a fresh one.
            a.CarryStateMachine.RequestState("x", "Exit");
            a.CarryStateMachine = null;
            // Humans hold carried items in the right hand and every other sim in the mouth.
            Slot slot = (a.IsHuman ? Sim.ContainmentSlots.RightHand : Sim.ContainmentSlots.Mouth);
            IGameObject containedObject = a.GetContainedObject(slot);
            if (containedObject != null)
            {
                // The use-list entry is removed only if the sim is on it, and the drop shadow that
                // pick-up turns off is turned back on; the object stays in the slot.
                if (containedObject.IsActorUsingMe(a))
                {
                    containedObject.RemoveFromUseList(a);
                }
                Sims3.SimIFace.Objects.EnableDropShadow(containedObject.ObjectId, true);
            }
        }

        /// <summary>
        /// Returns false when nothing is held or the inventory refuses the object. With no carry
        /// machine, the object is handled directly with no animation. With a machine, the pet or
        /// human put-away animation plays first. ICarryDestroyOnPutDown objects are destroyed
        /// instead of stored on both paths.
        /// </summary>
        public static bool PutInSimInventory(Sim actor)
        {
            IGameObject carriedObject = GetCarriedObject(actor);
            if (carriedObject == null)
            {
                return false;
            }
            GetSystemName(actor);
            if (actor.CarryStateMachine == null)
            {
                if (carriedObject is ICarryDestroyOnPutDown)
                {
                    carriedObject.RemoveFromUseList(actor);
                    carriedObject.Destroy();
                }
                else
                {
                    actor.Inventory.TryToAdd(carriedObject);
                    carriedObject.RemoveFromUseList(actor);
                }
                return true;
            }
            if (carriedObject is ICarryDestroyOnPutDown)
            {
                if (actor.IsPet)
                {
                    PetCarrySystem.AnimateIntoSimInventory(actor);
                }
                else
                {
                    CarrySystem.AnimateIntoSimInventory(actor);
                }
                carriedObject.Destroy();
                return true;
            }
            // CanAdd is checked before animating, so a refused object returns false and the sim
            // keeps its carry state; ForceAdd stores it only after the animation has exited the
            // carry.
            if (actor.Inventory.CanAdd(carriedObject))
            {
                if (actor.IsPet)
                {
                    PetCarrySystem.AnimateIntoSimInventory(actor);
                }
                else
                {
                    CarrySystem.AnimateIntoSimInventory(actor);
                }
                actor.Inventory.ForceAdd(carriedObject);
                return true;
            }
            return false;
        }

        private static string GetGraphName(Sim sim)
        {
            if (!sim.IsPet)
            {
                return "CarryGeneric";
            }
            return PetCarrySystem.kStateName;
        }

        private static string GetSystemName(Sim sim)
        {
            if (!sim.IsPet)
            {
                return "CarrySystem";
            }
            return PetCarrySystem.kSystemName;
        }

        private static Slot GetCarrySlot(Sim sim)
        {
            if (!sim.IsPet)
            {
                return Sim.ContainmentSlots.RightHand;
            }
            return Sim.ContainmentSlots.Mouth;
        }

        /// <summary>
        /// Reads the same slot that GetCarrySlot names: right hand for non-pets, mouth for pets.
        /// </summary>
        private static IGameObject GetCarriedObject(Sim sim)
        {
            if (!sim.IsPet)
            {
                return sim.GetObjectInRightHand();
            }
            return sim.GetObjectInMouth();
        }

        private static float GetFloorRadius(Sim sim)
        {
            if (!sim.IsPet)
            {
                return 0.7f;
            }
            return PetCarrySystem.kFloorRouteRadius;
        }

        private static uint GetDefaultPutDownEventId(Sim sim)
        {
            if (!sim.IsPet)
            {
                return 100u;
            }
            return PetCarrySystem.kPutDownDefaultScriptEventId;
        }

        private static float GetFadeTime(Sim sim)
        {
            if (!sim.IsPet)
            {
                return CarrySystem.kFadeTime;
            }
            return PetCarrySystem.kFadeTime;
        }

        /// <summary>
        /// Uses the sim's carry slot, right hand or mouth, with the three-argument overload.
        /// </summary>
        public static void VerifyAnimationParent(IGameObject objectToParent, Sim newParent)
        {
            Slot carrySlot = GetCarrySlot(newParent);
            VerifyAnimationParent(objectToParent, newParent, carrySlot);
        }

        public static void VerifyAnimationParent(IGameObject objectToParent, Sim newParent, Slot slot)
        {
            GetGraphName(newParent);
            // Nothing happens when the slot already holds this object. If the object is a child of
            // the sim in some other slot, it is unparented first and then parented to the
            // requested slot.
            if (Slots.GetContainedObject(newParent.ObjectId, (uint)slot) != objectToParent.ObjectId)
            {
                if (objectToParent.Parent == newParent)
                {
                    objectToParent.UnParent();
                }
                objectToParent.ParentToSlot(newParent, slot);
            }
        }

        /// <summary>
        /// Moves the object to the surface slot only while the sim is still its parent. It returns
        /// true when the sim is not the parent, so an object already off the sim counts as success.
        /// The bind pose is reset only after a successful reparent.
        /// </summary>
        public static bool VerifyAnimationUnParent(IGameObject objectToPutDown, Sim a, ISurface surface, SurfaceSlot ss)
        {
            GetSystemName(a);
            bool result = true;
            if (objectToPutDown.Parent == a)
            {
                result = objectToPutDown.ParentToSlot(surface, ss.ContainmentSlot);
                if (result)
                {
                    objectToPutDown.ResetBindPoseWithRotation();
                }
            }
            return result;
        }

        /// <summary>
        /// Floor version: if the sim still parents the object, it is dropped at the jig's position
        /// and the jig is destroyed; otherwise nothing is touched.
        /// </summary>
        public static void VerifyAnimationUnParent(IGameObject objectToPutDown, Sim a, IGameObject tempObject)
        {
            GetSystemName(a);
            if (objectToPutDown.Parent == a)
            {
                objectToPutDown.UnParent();
                objectToPutDown.SetPosition(tempObject.Position);
                objectToPutDown.ResetBindPoseWithRotation();
                tempObject.Destroy();
            }
        }

        /// <summary>
        /// Places the jig at the given position and facing, then routes the sim to within radius of
        /// it with line of sight, ignoring the jig as an obstacle, and returns whether the route
        /// succeeded.
        /// </summary>
        public static bool RouteToObject(Sim sim, IGameObject gameObject, ref Vector3 position, ref Vector3 forward, float radius)
        {
            gameObject.SetPosition(position);
            gameObject.SetForward(forward);
            Route route = sim.CreateRoute();
            route.SetOption(Route.RouteOption.DoLineOfSight, true);
            route.SetOption(Route.RouteOption.DoRequirePlayerIntent, true);
            route.AddObjectToIgnoreForRoute(gameObject.ObjectId);
            // ExitReason.None lets no exit reason interrupt this route.
            route.ExitReasonsInterrupt = (int)ExitReason.None;
            route.PlanToPointRadius(gameObject.Position, radius);
            return sim.DoRoute(route);
        }
    }
}
