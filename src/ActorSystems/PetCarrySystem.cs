/*
 * Pet version of the carry system: a pet takes an object in its mouth, carries it under the
 * PetCarryGeneric state machine, and then sets it on the floor, puts it in its inventory, or exits
 * the machine while still holding it. Pick-up routes to the object or its surface, marks it in
 * use, acquires and enters the machine, plays PickUp then Carry, and parents the object to the
 * mouth. Put-down makes a jig from the held object, finds and routes to a spot for it, then plays
 * PutDown. A script event in that animation fires PetPutDownCallback, which moves the real object
 * onto the jig's spot. The sim's CarryStateMachine is shared with CarryUtils, which binds, drives
 * and clears it.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
    public static class PetCarrySystem
    {
        /// <summary>
        /// Keeps what a put-down needs until the animation's script event fires; the private
        /// parameterless constructor leaves every field null.
        /// </summary>
        [PersistableAttribute]
        private class PetPutDownCallback
        {
            private Sim mSim;
            private IGameObject mObjectToPutDown;
            private IGameObject mTempObject;
            private SacsEventHandler mPutDownEvent;

            private PetPutDownCallback()
            {
            }

            public PetPutDownCallback(Sim s, IGameObject objectToPutDown, IGameObject tempObject, SacsEventHandler putDownEvent)
            {
                mSim = s;
                mObjectToPutDown = objectToPutDown;
                mTempObject = tempObject;
                mPutDownEvent = putDownEvent;
            }

            /// <summary>
            /// Runs the caller's handler first, while the object is still parented to the sim. It
            /// then detaches the object, copies the jig's position and facing onto it, resets its
            /// pose and fades it to full opacity over kFadeTime. The closing
            /// VerifyAnimationUnParent call sees the sim is no longer the parent and does nothing.
            /// </summary>
            public void EventCallback(StateMachineClient smc, IEvent iEvent)
            {
                if (mPutDownEvent != null)
                {
                    mPutDownEvent(smc, iEvent);
                }
                mObjectToPutDown.UnParent();
                mObjectToPutDown.SetPosition(mTempObject.Position);
                mObjectToPutDown.SetForward(mTempObject.ForwardVector);
                mObjectToPutDown.ResetBindPoseWithRotation();
                mObjectToPutDown.SetOpacity(1f, kFadeTime);
                CarryUtils.VerifyAnimationUnParent(mObjectToPutDown, mSim, mTempObject);
            }
        }

        /// <summary>
        /// Graph name that CarryUtils.GetGraphName returns for pets, so it is the name
        /// CarryUtils.Acquire loads and compares against.
        /// </summary>
        public const string kStateName = "PetCarryGeneric";

        /// <summary>
        /// Name that CarryUtils.GetSystemName returns for pets.
        /// </summary>
        public const string kSystemName = "PetCarrySystem";

        [Tunable]
        [TunableComment("Look-at threshold to apply while Sim is actively picking up an object.")]
        public static int kLookAtThresholdPickUp = 140;

        [Tunable]
        [TunableComment("Look-at threshold to apply while Sim is actively putting down an object.")]
        public static int kLookAtThresholdPutDown = 140;

        [Tunable]
        [TunableComment("Look-at threshold to apply while Sim is actively using inventory animations.")]
        public static int kLookAtThresholdInventory = -1;

        [Tunable]
        [TunableComment("Fade in/out time (in real-time seconds) when putting down an object.")]
        public static float kFadeTime = 0.3f;

        [Tunable]
        [TunableComment("The maximum distance a sim will travel to a surface to put down a held object.")]
        public static float kMaxSurfaceDist = 20f;

        public static readonly string GenericCarryModelName = "carryObject";

        public const float kSurfaceRouteRadius = 1f;

        /// <summary>
        /// Route radius for floor put-down when the held object is not IPetCarryable, and the lower
        /// bound on the radius used to search for a free spot near the sim.
        /// </summary>
        public const float kFloorRouteRadius = 0.7f;

        public const float kMinRadiusForNonCarrySwipe = 0.5f;

        public const float kMaxRadiusForNonCarrySwipe = 2f;

        /// <summary>
        /// Script event the put-down callback is bound to whenever the caller passes no handler of
        /// its own.
        /// </summary>
        public const uint kPutDownDefaultScriptEventId = 100u;

        /// <summary>
        /// Objects that are null or not IPetCarryable give false, because the as-cast passes null
        /// to the second overload.
        /// </summary>
        public static bool CouldPickUp(IGameObject objectToPickUp)
        {
            if (objectToPickUp == null)
            {
                return false;
            }
            return CouldPickUp(objectToPickUp as IPetCarryable);
        }

        public static bool CouldPickUp(IPetCarryable objectToPickUp)
        {
            if (objectToPickUp == null)
            {
                return false;
            }
            // A loose object can be picked up; a parented one only if its parent is a surface, and
            // any other parent is refused.
            if (objectToPickUp.Parent != null)
            {
                return objectToPickUp.Parent is ISurface;
            }
            return true;
        }

        /// <summary>
        /// Takes the object out of the inventory unless removeFromInventory is false, puts it in
        /// the world, and plays PickUp then Carry with Height set to SimInventory. Returns false
        /// only when the removal fails.
        /// </summary>
        public static bool PickUpFromSimInventory(Sim a, IPetCarryable target, bool removeFromInventory)
        {
            if (removeFromInventory && !a.Inventory.TryToRemove(target))
            {
                return false;
            }
            target.AddToWorld();
            // The object stays hidden through Acquire and Enter and is shown again right after the
            // PickUp request.
            target.SetHiddenFlags(HiddenFlags.Everything);
            CarryUtils.Acquire(a, target);
            Enter(a, target);
            a.CarryStateMachine.SetParameter("Height", SurfaceHeight.SimInventory);
            target.AddToUseList(a);
            Sims3.SimIFace.Objects.EnableDropShadow(target.ObjectId, false);
            CarryUtils.Request(a, "PickUp");
            target.SetHiddenFlags(HiddenFlags.Nothing);
            CarryUtils.Request(a, "Carry");
            CarryUtils.VerifyAnimationParent(target, a);
            return true;
        }

        public static bool PickUpWithoutRouting(Sim a, IPetCarryable target)
        {
            return PickUpWithoutRouting(a, target, false);
        }

        /// <summary>
        /// Passes doNotRoute as true, so the pet picks up from where it stands; ignoreInUse lets it
        /// take an object others are using.
        /// </summary>
        public static bool PickUpWithoutRouting(Sim a, IPetCarryable target, bool ignoreInUse)
        {
            return PickUp(a, target, target.CarryRouteToObjectRadius, null, 0u, true, ignoreInUse, null);
        }

        /// <summary>
        /// Routes first, using the object's own CarryRouteToObjectRadius and no pick-up event.
        /// </summary>
        public static bool PickUp(Sim a, IPetCarryable target)
        {
            return PickUp(a, target, target.CarryRouteToObjectRadius, null, 0u);
        }

        public static bool PickUp(Sim a, IPetCarryable target, SacsEventHandler pickUpEvent, uint eventNumber)
        {
            return PickUp(a, target, target.CarryRouteToObjectRadius, pickUpEvent, eventNumber);
        }

        private static bool PickUp(Sim Actor, IGameObject Target, float routeToObjectRadius, SacsEventHandler pickUpEvent, uint eventID)
        {
            return PickUp(Actor, Target, routeToObjectRadius, pickUpEvent, eventID, false, false, null);
        }

        /// <summary>
        /// Returns false before any use list or machine is touched when routing fails, when the
        /// object has a parent that is not a surface (exit reason FailedToStart), or when it is in
        /// use and ignoreInUse is false (exit reason ObjectInUse). Target must be a GameObject, or
        /// the cast throws.
        /// </summary>
        public static bool PickUp(Sim sim, IGameObject Target, float routeToObjectRadius, SacsEventHandler pickUpEvent, uint eventID, bool doNotRoute, bool ignoreInUse, CarrySystem.PostStateMachineAquiredCallback postAquireCallback)
        {
            GameObject gameObject = (GameObject)Target;
            bool result = false;
            ISurface surface = null;
            if (gameObject.Parent == null)
            {
                // With doNotRoute the OR short-circuits, so result is true and the sim does not
                // move.
                result = doNotRoute || sim.RouteToObjectRadius(gameObject, routeToObjectRadius);
            }
            else
            {
                surface = gameObject.Parent as ISurface;
                if (surface == null)
                {
                    sim.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }
                result = doNotRoute || SurfaceUtil.RouteToObjectOnSurface(surface, sim, gameObject);
            }
            if (!result)
            {
                return false;
            }
            if (!ignoreInUse && gameObject.InUse)
            {
                sim.AddExitReason(ExitReason.ObjectInUse);
                return false;
            }
            // The flag records whether this call put the sim on the surface's use list, so only
            // that entry is removed at the end and an earlier use by the sim is left alone.
            bool flag = false;
            if (surface != null && !surface.IsActorUsingMe(sim))
            {
                flag = true;
                surface.AddToUseList(sim);
            }
            gameObject.AddToUseList(sim);
            CarryUtils.Acquire(sim, gameObject as IPetCarryable);
            if (postAquireCallback != null)
            {
                // The callback gets the machine after Acquire but before Height is set and Enter
                // runs.
                postAquireCallback(sim.CarryStateMachine);
            }
            sim.CarryStateMachine.SetParameter("Height", SurfaceHeight.Floor);
            Enter(sim, gameObject as IPetCarryable);
            if (pickUpEvent != null)
            {
                // The handler is registered before PickUp is requested, so it is in place while
                // that animation plays.
                sim.CarryStateMachine.AddSynchronousSacsEventHandler(6u, eventID, pickUpEvent, eventID != 0);
            }
            // The shadow stays off while the object is carried; CarryUtils.ExitCarry turns it back
            // on.
            Sims3.SimIFace.Objects.EnableDropShadow(gameObject.ObjectId, false);
            CarryUtils.Request(sim, "PickUp");
            CarryUtils.Request(sim, "Carry");
            // Makes sure the object ends up in the mouth slot after the animations, whatever
            // parent they left it with.
            CarryUtils.VerifyAnimationParent(gameObject, sim);
            if (surface != null && flag)
            {
                surface.RemoveFromUseList(sim);
            }
            return true;
        }

        /// <summary>
        /// Does nothing for a sim with no current lot; otherwise it always puts the object on the
        /// floor.
        /// </summary>
        public static void PutDown(Sim sim, bool forceRoute)
        {
            Lot lotCurrent = sim.LotCurrent;
            if (lotCurrent == null)
            {
                return;
            }
            PutDownOnFloor(sim);
        }

        public static void PutDownOnFloor(Sim sim)
        {
            // Vector3.Invalid as the position makes PutDownOnSpot search for a spot near the sim
            // instead of using a given one.
            PutDownOnSpot(sim, Vector3.Invalid, Vector3.Invalid, null, 0u);
        }

        public static void PutDownOnFloor(Sim sim, SacsEventHandler putDownEvent, uint eventID)
        {
            PutDownOnSpot(sim, Vector3.Invalid, Vector3.Invalid, putDownEvent, eventID);
        }

        public static bool PutDownOnSpot(Sim sim, Vector3 position, Vector3 forward, SacsEventHandler putDownEvent, uint eventID)
        {
            return PutDownOnSpot(sim, position, forward, putDownEvent, eventID, true, true);
        }

        /// <summary>
        /// The route radius is the held object's CarryRouteToObjectRadius when it is IPetCarryable,
        /// else kFloorRouteRadius; an empty mouth returns false.
        /// </summary>
        public static bool PutDownOnSpot(Sim sim, Vector3 position, Vector3 forward, SacsEventHandler putDownEvent, uint eventID, bool checkPlacement, bool doRouting)
        {
            IGameObject objectInMouth = sim.GetObjectInMouth();
            if (objectInMouth == null)
            {
                return false;
            }
            float routeRadius = kFloorRouteRadius;
            if (objectInMouth is IPetCarryable petCarryable)
            {
                routeRadius = petCarryable.CarryRouteToObjectRadius;
            }
            return PutDownOnSpot(sim, position, forward, routeRadius, putDownEvent, eventID, checkPlacement, doRouting);
        }

        /// <summary>
        /// Returns false when the mouth is empty, when the given spot fails placement, or when the
        /// route to it fails; in those cases the pet keeps carrying. Otherwise it returns true,
        /// even when no reachable spot is found and the object is set down at the pet's own
        /// position. ICarryDestroyOnPutDown objects go to CarryUtils.PutInSimInventory, which
        /// destroys them.
        /// </summary>
        public static bool PutDownOnSpot(Sim sim, Vector3 position, Vector3 forward, float routeRadius, SacsEventHandler putDownEvent, uint eventID, bool checkPlacement, bool doRouting)
        {
            IGameObject objectInMouth = sim.GetObjectInMouth();
            if (objectInMouth == null)
            {
                return false;
            }
            if (objectInMouth is ICarryDestroyOnPutDown)
            {
                return CarryUtils.PutInSimInventory(sim);
            }
            IGameObject gameObject = null;
            try
            {
                sim.CarryStateMachine.SetParameter("Height", SurfaceHeight.Floor);
                // Placement and routing work on the jig, so the real object stays in the mouth
                // until the put-down event moves it to the jig's spot.
                gameObject = GlobalFunctions.CreateJigFromObject(objectInMouth);
                gameObject.AddToWorld();
                if (doRouting)
                {
                    if (position != Vector3.Invalid)
                    {
                        // With checkPlacement, the held object itself is tested at the given spot,
                        // with off-lot allowed.
                        if (checkPlacement && !World.TestObjectPlacement(objectInMouth.ObjectId, TestObjectPlacementBooleans.AllowOffLot, position, forward))
                        {
                            return false;
                        }
                        gameObject.SetPosition(position);
                        gameObject.SetForward(forward);
                        Route route = sim.CreateRoute();
                        route.SetOption(Route.RouteOption.DoLineOfSight, true);
                        route.SetOption(Route.RouteOption.DoRequirePlayerIntent, true);
                        route.SetOption(Route.RouteOption.DoRouteFail, false);
                        route.ExitReasonsInterrupt = (int)ExitReason.None;
                        route.PlanToPointRadius(gameObject, gameObject.Position, routeRadius);
                        if (!sim.DoRoute(route))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // The first search is near the pet, and the flag records whether a route
                        // to a found spot succeeded. Example: a routeRadius of 0.5 searches within
                        // Math.Max(0.7, 0.5) = 0.7.
                        bool flag = false;
                        Vector3 position2 = sim.Position;
                        Vector3 forward2 = sim.ForwardVector;
                        if (GlobalFunctions.FindGoodLocationNearby(gameObject, ref position2, ref forward2, Math.Max(kFloorRouteRadius, routeRadius), GlobalFunctions.FindGoodLocationStrategies.All, FindGoodLocationBooleans.AllowOffLot | FindGoodLocationBooleans.AllowIntersectionWithPlatformWalls))
                        {
                            flag = CarryUtils.RouteToObject(sim, gameObject, ref position2, ref forward2, routeRadius);
                        }
                        Lot lotCurrent = sim.LotCurrent;
                        // The outdoor fallbacks run only when the jig is outside and the pet is on
                        // a lot. They try near the lot's mailbox first, then near each lot corner
                        // in order from Corner.Origin, and stop at the first corner whose route
                        // succeeds.
                        if (gameObject.IsOutside && lotCurrent != null)
                        {
                            if (!flag)
                            {
                                Mailbox mailbox = lotCurrent.FindMailbox();
                                if (mailbox != null)
                                {
                                    position2 = mailbox.Position;
                                    forward2 = mailbox.ForwardVector;
                                    if (GlobalFunctions.FindGoodLocationNearby(gameObject, ref position2, ref forward2))
                                    {
                                        flag = CarryUtils.RouteToObject(sim, gameObject, ref position2, ref forward2, routeRadius);
                                    }
                                }
                            }
                            if (!flag)
                            {
                                for (Corner corner = Corner.Origin; corner < Corner.SIZE; corner++)
                                {
                                    position2 = lotCurrent.Corners[corner];
                                    if (GlobalFunctions.FindGoodLocationNearby(gameObject, ref position2, ref forward2))
                                    {
                                        flag = CarryUtils.RouteToObject(sim, gameObject, ref position2, ref forward2, routeRadius);
                                        if (flag)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // If every attempt failed, the jig moves to the pet's own position and the
                        // put-down goes ahead there.
                        if (!flag)
                        {
                            gameObject.SetPosition(sim.Position);
                        }
                    }
                }
                else
                {
                    // Without routing, the given position and forward are used as they are, with
                    // no placement test.
                    gameObject.SetPosition(position);
                    gameObject.SetForward(forward);
                }
                PetPutDownCallback petPutDownCallback = new PetPutDownCallback(sim, objectInMouth, gameObject, putDownEvent);
                // With no caller handler, the event id becomes kPutDownDefaultScriptEventId so the
                // callback still has an event to fire on; a caller's handler keeps its own
                // eventID.
                if (putDownEvent == null)
                {
                    eventID = kPutDownDefaultScriptEventId;
                }
                FinishPutDown(sim, objectInMouth, petPutDownCallback.EventCallback, eventID);
                // If the sim is still the object's parent after the animation, this drops it on
                // the jig's spot.
                CarryUtils.VerifyAnimationUnParent(objectInMouth, sim, gameObject);
            }
            finally
            {
                // The finally block removes the jig on every exit path, including the early false
                // returns.
                if (gameObject != null)
                {
                    gameObject.Destroy();
                }
            }
            return true;
        }

        /// <summary>
        /// The one-shot handler is registered before PutDown is requested so the animation's event
        /// can reach it. CarryUtils.ExitCarry then plays Exit and clears the machine. After that
        /// the sim is taken off the object's use list if it is still on it.
        /// </summary>
        public static void FinishPutDown(Sim sim, IGameObject objectToPutDown, SacsEventHandler putDownEvent, uint eventID)
        {
            sim.CarryStateMachine.AddSynchronousOneShotScriptEventHandler(eventID, putDownEvent);
            sim.CarryStateMachine.RequestState("x", "PutDown");
            CarryUtils.ExitCarry(sim);
            if (objectToPutDown.IsActorUsingMe(sim))
            {
                objectToPutDown.RemoveFromUseList(sim);
            }
        }

        /// <summary>
        /// Only ICarryPutAwayFromSeated objects play PutDown at SimInventory height; other objects
        /// leave the carry with no put-away animation. Either way the machine is cleared before the
        /// caller stores or destroys the object.
        /// </summary>
        public static void AnimateIntoSimInventory(Sim actor)
        {
            if (actor.GetObjectInMouth() is ICarryPutAwayFromSeated)
            {
                actor.CarryStateMachine.SetParameter("Height", SurfaceHeight.SimInventory);
                actor.CarryStateMachine.RequestState("x", "PutDown");
            }
            CarryUtils.ExitCarry(actor);
        }

        public static void ExitAndKeepHolding(Sim a)
        {
            ExitAndKeepHolding(a, Sim.ContainmentSlots.Mouth);
        }

        /// <summary>
        /// Leaves the carry machine but keeps the object parented in the slot. Unlike ExitCarry, it
        /// returns quietly when no machine is bound and leaves the drop shadow as it is.
        /// </summary>
        private static void ExitAndKeepHolding(Sim a, Slot slot)
        {
            if (a.CarryStateMachine != null)
            {
                a.CarryStateMachine.RequestState("x", "Exit");
                a.CarryStateMachine = null;
                IGameObject containedObject = a.GetContainedObject(slot);
                if (containedObject != null)
                {
                    containedObject.RemoveFromUseList(a);
                }
            }
        }

        public static void EnterWhileHolding(Sim a, IPetCarryable target)
        {
            EnterWhileHolding(a, target, true);
        }

        /// <summary>
        /// Defaults shouldVerifyParent to true; the one-argument overload also defaults
        /// bAddToUseList to true.
        /// </summary>
        public static void EnterWhileHolding(Sim a, IPetCarryable target, bool bAddToUseList)
        {
            EnterWhileHolding(a, target, bAddToUseList, true);
        }

        /// <summary>
        /// Binds the carry machine to an object the pet already holds and goes straight to Carry
        /// with no PickUp animation. If no machine is bound after Acquire, the use-list and state
        /// steps are skipped, but the parent check still runs when asked.
        /// </summary>
        public static void EnterWhileHolding(Sim a, IPetCarryable target, bool bAddToUseList, bool shouldVerifyParent)
        {
            CarryUtils.Acquire(a, target);
            if (a.CarryStateMachine != null)
            {
                if (bAddToUseList)
                {
                    target.AddToUseList(a);
                }
                Enter(a, target);
                a.CarryStateMachine.RequestState("x", "Carry");
            }
            if (shouldVerifyParent)
            {
                CarryUtils.VerifyAnimationParent(target, a);
            }
        }

        /// <summary>
        /// Binds the sim to actor "x" and the object to "object", maps the object's CarryModelName
        /// namespace onto "object", and enters the Enter state. Callers run it after Acquire and
        /// before any PickUp or Carry request, which need these bindings.
        /// </summary>
        private static void Enter(Sim a, IBaseCarryable target)
        {
            a.CarryStateMachine.SetActor("x", a);
            a.CarryStateMachine.SetActor("object", target);
            a.CarryStateMachine.SetParameter("model", target.CarryModelName, ProductVersion.EP5);
            a.CarryStateMachine.SetParameter("NamespaceMap0From", target.CarryModelName);
            a.CarryStateMachine.SetParameter("NamespaceMap0To", "object");
            a.CarryStateMachine.EnterState("x", "Enter");
        }
    }
}
