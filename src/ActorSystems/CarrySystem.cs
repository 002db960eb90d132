/*
 * Moves objects into, through and out of a Sim's hands by driving the Sim's carry animation state
 * machine (`CarryStateMachine`). The pick-up routines route the Sim to the object, whether it sits
 * on the floor, on a surface or inside a container on a surface. They then mark the object and
 * surface in use, acquire and enter the machine, set its "Height" and seating parameters, and
 * request the PickUp and then Carry states. The put-down routines pick a destination: a given
 * surface slot, the nearest usable surface, a floor spot found with a temporary jig, or the Sim's
 * inventory. They then request PutDown, with a script event handler that parents or places the
 * object, and exit the carry. Parameters and actors are only set after `CarryUtils.Acquire` has
 * provided a machine, and interaction look-at thresholds are saved and restored around the
 * animations.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Holds no per-instance state, only tunables, constants, static helpers and the nested
    /// callback, interaction and surface-filter types used by those helpers.
    /// </summary>
    public class CarrySystem
    {
        /// <summary>
        /// Carries everything the floor put-down's script event needs to move the held object onto
        /// the jig's transform. It is created by `PutDownOnSpot` and bound as a synchronous
        /// one-shot handler.
        /// </summary>
        [Persistable]
        private class PutDownCallback
        {
            private Sim mSim;
            private IGameObject mObjectToPutDown;
            private IGameObject mTempObject;
            private SacsEventHandler mPutDownEvent;

            private PutDownCallback()
            {
            }

            public PutDownCallback(Sim s, IGameObject objectToPutDown, IGameObject tempObject,
                SacsEventHandler putDownEvent)
            {
                this.mSim = s;
                this.mObjectToPutDown = objectToPutDown;
                this.mTempObject = tempObject;
                this.mPutDownEvent = putDownEvent;
            }

            /// <summary>
            /// Runs the caller's own put-down handler first, then detaches the object and copies
            /// the jig's position and facing onto it. The jig is destroyed in `PutDownOnSpot`'s
            /// finally block, so this must fire during `FinishPutDown`, before that cleanup.
            /// </summary>
            public void EventCallback(StateMachineClient smc, IEvent iEvent)
            {
                if (this.mPutDownEvent != null)
                    this.mPutDownEvent(smc, iEvent);
                this.mObjectToPutDown.UnParent();
                this.mObjectToPutDown.SetPosition(this.mTempObject.Position);
                this.mObjectToPutDown.SetForward(this.mTempObject.ForwardVector);
                this.mObjectToPutDown.ResetBindPoseWithRotation();
                // Fades the object's opacity from 0 to 1 over `kFadeTime`; with the default 0.3
                // the object reappears over 0.3 real-time seconds at its new spot.
                this.mObjectToPutDown.SetOpacityTransition(0.0f, CarrySystem.kFadeTime, 1f);
                CarryUtils.VerifyAnimationUnParent(this.mObjectToPutDown, this.mSim, this.mTempObject);
            }
        }

        /// <summary>
        /// Player-facing "put down" interaction for whatever the Sim holds in the right hand.
        /// </summary>
        public class PutDownHeldObject : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new PutDownHeldObject.Definition();

            protected override bool Run()
            {
                // A routing Sim pockets the object instead of stopping to find a surface;
                // otherwise `PutDown` tries surfaces in the room, then surfaces on the same level,
                // then the floor.
                if (this.Actor.IsRouting)
                    CarrySystem.PutInSimInventory(this.Actor);
                else
                    CarrySystem.PutDown(this.Actor, SurfaceType.Normal);
                // Success means the definition test now fails: either the carry machine is gone or
                // the right hand no longer holds the target.
                return !this.Test();
            }

            /// <summary>
            /// Implements `IAllowedOnClosedVenues`, so it is offered on closed venues as well.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, CarrySystem.PutDownHeldObject>,
                IAllowedOnClosedVenues
            {
                protected override string GetInteractionName(Sim actor, IGameObject target,
                    InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale,
                        "Gameplay/ActorSystems/ICarryable/Food_PutCounterTableFloor:InteractionName");
                }

                /// <summary>
                /// Offered only while a carry machine exists and the target is exactly the object
                /// in the Sim's right hand.
                /// </summary>
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.CarryStateMachine == null)
                        return false;
                    return a.GetObjectInRightHand() == target;
                }
            }
        }

        /// <summary>
        /// Supplies a predicate for `Lot.GetObjects`, keeping only surfaces on the same level as
        /// the Sim; `PutDown` uses it as its second search tier.
        /// </summary>
        internal class ValidSurfaceHelper
        {
            private Sim mSim;

            public ValidSurfaceHelper(Sim sim)
            {
                this.mSim = sim;
            }

            public bool IsValidSurface(ISurface surface)
            {
                return surface.Level == this.mSim.Level;
            }
        }

        public delegate void PostStateMachineAquiredCallback(StateMachineClient smc);
        public const string kStateName = "CarryGeneric";
        public const string kSystemName = "CarrySystem";
        public const float kSurfaceRouteRadius = 1f;
        /// <summary>
        /// Default route radius for floor put-downs, and the minimum search radius used when
        /// looking for a free floor spot.
        /// </summary>
        public const float kFloorRouteRadius = 0.7f;
        public const float kMinRadiusForNonCarrySwipe = 0.5f;
        public const float kMaxRadiusForNonCarrySwipe = 2f;
        /// <summary>
        /// Script event id that put-down handlers are bound to when no caller-specific id applies.
        /// </summary>
        public const uint kPutDownDefaultScriptEventId = 100;

        [Tunable]
        [TunableComment("Look-at threshold to apply while Sim is actively picking up an object.")]
        public static int kLookAtThresholdPickUp = 140;

        [Tunable]
        [TunableComment("Look-at threshold to apply while Sim is actively putting down an object.")]
        public static int kLookAtThresholdPutDown = 140;

        /// <summary>
        /// A negative value makes `SetLookAtThreshold` leave the threshold untouched and return -1,
        /// so the paired restore does nothing for inventory animations.
        /// </summary>
        [Tunable]
        [TunableComment("Look-at threshold to apply while Sim is actively using inventory animations.")]
        public static int kLookAtThresholdInventory = -1;

        [Tunable]
        [TunableComment("Fade in/out time (in real-time seconds) when putting down an object.")]
        public static float kFadeTime = 0.3f;

        /// <summary>
        /// Search limit passed to `FindNearestSurfaceOfType`; surfaces farther than 20 units are
        /// not considered.
        /// </summary>
        [Tunable]
        [TunableComment("The maximum distance a sim will travel to a surface to put down a held object.")]
        public static float kMaxSurfaceDist = 20f;

        public static readonly string GenericCarryModelName = "carryObject";

        /// <summary>
        /// An unparented object can be picked up, and so can one resting on a surface; one parented
        /// to anything else, such as a Sim's hand, cannot.
        /// </summary>
        public static bool CouldPickUp(ICarryable objectToPickUp)
        {
            if (objectToPickUp == null)
                return false;
            if (objectToPickUp.Parent != null)
                return objectToPickUp.Parent is ISurface;
            return true;
        }

        public static bool CouldPickUp(ICustomCarryable objectToPickUp)
        {
            if (objectToPickUp == null)
                return false;
            if (objectToPickUp.Parent != null)
                return objectToPickUp.Parent is ISurface;
            return true;
        }

        /// <summary>
        /// Each cast yields null when the interface is absent, and the typed overloads return false
        /// for null. An object that is neither `ICarryable` nor `ICustomCarryable` therefore gives
        /// false.
        /// </summary>
        public static bool CouldPickUp(IGameObject objectToPickUp)
        {
            if (objectToPickUp == null)
                return false;
            return CarrySystem.CouldPickUp(objectToPickUp as ICarryable) ||
                   CarrySystem.CouldPickUp(objectToPickUp as ICustomCarryable);
        }

        /// <summary>
        /// Routing pick-up that refuses objects already in use.
        /// </summary>
        public static bool PickUp(Sim Actor, IGameObject Target, bool useGenericCarry, string CustomCarryGraphName,
            string CustomCarryGraphObjectName, float routeToObjectRadius, SacsEventHandler pickUpEvent, uint eventID)
        {
            return CarrySystem.PickUp(Actor, Target, useGenericCarry, CustomCarryGraphName, CustomCarryGraphObjectName,
                routeToObjectRadius, pickUpEvent, eventID, false, false);
        }

        /// <summary>
        /// Shared pick-up core. It finds the surface and routes to the object, checks and claims
        /// use lists, acquires and enters the carry machine with the right height, and plays PickUp
        /// then Carry. When `doNotRoute` is set, every routing step counts as reached. It returns
        /// false on a failed route, an unsupported parent or an object in use, without touching the
        /// machine.
        /// </summary>
        private static bool PickUp(Sim Actor, IGameObject Target, bool useGenericCarry, string CustomCarryGraphName,
            string CustomCarryGraphObjectName, float routeToObjectRadius, SacsEventHandler pickUpEvent, uint eventID,
            bool doNotRoute, bool ignoreInUse)
        {
            GameObject gameObject = (GameObject) Target;
            // For a stack, the routine works on the bottom object, so routing, in-use checks and
            // parenting apply to the stack's base.
            if (Target is IStackingCarryable)
                gameObject = (GameObject) (Target as IStackingCarryable).GetBottomOfStack();
            bool flag1 = false;
            Sim actor = Actor;
            // The previous threshold is kept and restored between the PickUp and Carry requests,
            // so the raised threshold covers only the pick-up motion.
            int lookAtThreshold =
                CarrySystem.SetLookAtThreshold(actor, CarrySystem.kLookAtThresholdPickUp);
            ISurface surface = (ISurface) null;
            bool flag2 = false;
            // The object sits inside a container. Routing and slot lookup then target the
            // container on its surface, and `flag2` records that choice for the slot lookup below.
            // A container that is not on a surface fails with `FailedToStart`.
            if (gameObject.Parent is INestedContainment)
            {
                if (gameObject.Parent != null)
                {
                    surface = gameObject.Parent.Parent as ISurface;
                    if (surface != null)
                    {
                        flag1 = doNotRoute ||
                                SurfaceUtil.RouteToObjectOnSurface(surface, Actor, gameObject.Parent);
                        flag2 = true;
                    }
                    else
                    {
                        Actor.AddExitReason(ExitReason.FailedToStart);
                        return false;
                    }
                }
            }
            else if (gameObject.Parent == null)
            {
                flag1 = doNotRoute || Actor.RouteToObjectRadius(gameObject, routeToObjectRadius);
            }
            else
            {
                surface = gameObject.Parent as ISurface;
                if (surface == null)
                {
                    Actor.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }

                flag1 = doNotRoute || SurfaceUtil.RouteToObjectOnSurface(surface, Actor, (IGameObject) gameObject);
            }
            // A failed route returns false without adding an exit reason here.
            if (!flag1)
                return false;
            // The in-use check comes after routing, so it is the object's state on arrival that
            // decides.
            if (!ignoreInUse && gameObject.InUse)
            {
                Actor.AddExitReason(ExitReason.ObjectInUse);
                return false;
            }
            // `flag3` records whether this call added the Sim to the surface's use list, so the
            // cleanup below undoes only its own addition.
            bool flag3 = false;
            if (surface != null && !surface.IsActorUsingMe(Actor))
            {
                flag3 = true;
                surface.AddToUseList(Actor);
            }
            // The object stays on the Sim's use list for the whole carry; `FinishPutDown` or
            // `ExitAndKeepHolding` removes it later.
            gameObject.AddToUseList(Actor);
            if (useGenericCarry)
                CarryUtils.Acquire(Actor, (IGameObject) (gameObject as ICarryable));
            else
                CarryUtils.Acquire(Actor, CustomCarryGraphName);
            SurfaceSlot surfaceSlot = (SurfaceSlot) null;
            if (surface != null)
            {
                if (flag2)
                {
                    SurfacePair surface1 = surface.Surface;
                    surfaceSlot =
                        surface1.GetSurfaceSlotFromContainedObject(gameObject.Parent, (IActor) Actor);
                }
                else
                {
                    SurfacePair surface1 = surface.Surface;
                    surfaceSlot =
                        surface1.GetSurfaceSlotFromContainedObject((IGameObject) gameObject, (IActor) Actor);
                }
                // The "Height" parameter selects the pick-up clip: the slot's height, or Table if
                // no slot matched. Objects with no surface use Wall when wall-mounted and Floor
                // otherwise.
                Actor.CarryStateMachine.SetParameter("Height",
                    (object) (surfaceSlot != null ? surfaceSlot.Height : SurfaceHeight.Table));
            }
            else if (gameObject.IsOnWall)
                Actor.CarryStateMachine.SetParameter("Height", (object) SurfaceHeight.Wall);
            else
                Actor.CarryStateMachine.SetParameter("Height", (object) SurfaceHeight.Floor);
            CarrySystem.SetSeatedParameters(Actor);
            if (useGenericCarry)
                CarrySystem.Enter(Actor, (IBaseCarryable) (gameObject as ICarryable));
            else
                CarrySystem.Enter(Actor, (IGameObject) gameObject, CustomCarryGraphObjectName);
            if (pickUpEvent != null)
                Actor.CarryStateMachine.AddSynchronousSacsEventHandler(6U, eventID, pickUpEvent,
                    eventID != 0U);
            // The surface is bound as an animation actor only for the PickUp request and is
            // unbound again before returning.
            Actor.CarryStateMachine.SetActor("surface", (IHasScriptProxy) surface);
            // The object's drop shadow is turned off while it is held.
            Sims3.SimIFace.Objects.EnableDropShadow(gameObject.ObjectId, false);
            CarryUtils.Request(Actor, "PickUp");
            CarrySystem.RestoreLookAtThreshold(actor, lookAtThreshold);
            CarryUtils.Request(Actor, "Carry");
            // Checks that the object ended up parented to the Sim's right hand once the animation
            // finished.
            CarrySystem.VerifyAnimationParent((IGameObject) gameObject, Actor);
            if (surface != null)
            {
                if (flag3)
                    surface.RemoveFromUseList(Actor);
                // Tells the surface that the slot the object came from is now empty.
                surface.Surface.TriggerSlotUsed(surfaceSlot, (IGameObject) gameObject,
                    SurfaceAddOn.Action.ItemRemoved);
            }
            Actor.CarryStateMachine.RemoveActor("surface");
            return true;
        }

        public static bool PickUpWithoutRouting(Sim a, ICarryable target)
        {
            return CarrySystem.PickUpWithoutRouting(a, target, false);
        }

        /// <summary>
        /// Skips routing (`doNotRoute` is true); `ignoreInUse` lets the caller pick up an object
        /// that is already marked in use.
        /// </summary>
        public static bool PickUpWithoutRouting(Sim a, ICarryable target, bool ignoreInUse)
        {
            return CarrySystem.PickUp(a, (IGameObject) target, true, (string) null, (string) null,
                target.CarryRouteToObjectRadius, (SacsEventHandler) null, 0U, true, ignoreInUse);
        }

        public static bool PickUpWithoutRouting(Sim a, ICustomCarryable target, SacsEventHandler pickUpEvent,
            uint eventNumber)
        {
            return CarrySystem.PickUp(a, (IGameObject) target, false, target.CustomCarryGraphName,
                target.CustomCarryGraphObjectName, target.CarryRouteToObjectRadius, pickUpEvent, eventNumber, true,
                false);
        }

        public static bool PickUp(Sim a, ICarryable target)
        {
            return CarrySystem.PickUp(a, (IGameObject) target, true, (string) null, (string) null,
                target.CarryRouteToObjectRadius, (SacsEventHandler) null, 0U);
        }

        public static bool PickUp(Sim a, ICarryable target, SacsEventHandler pickUpEvent, uint eventNumber)
        {
            // Uses the generic carry graph and registers `pickUpEvent` under script event 101.
            return CarrySystem.PickUp(a, (IGameObject) target, true, (string) null, (string) null,
                target.CarryRouteToObjectRadius, pickUpEvent, 101U);
        }

        public static bool PickUp(Sim a, ICustomCarryable target)
        {
            return CarrySystem.PickUp(a, (IGameObject) target, false, target.CustomCarryGraphName,
                target.CustomCarryGraphObjectName, target.CarryRouteToObjectRadius, (SacsEventHandler) null, 0U);
        }

        public static bool PickUp(Sim a, ICustomCarryable target, SacsEventHandler pickUpEvent, uint eventNumber)
        {
            return CarrySystem.PickUp(a, (IGameObject) target, false, target.CustomCarryGraphName,
                target.CustomCarryGraphObjectName, target.CarryRouteToObjectRadius, pickUpEvent, eventNumber);
        }

        public static bool PickUp(Sim a, IGameObject target, string customCarryGraphName,
            string customCarryGraphObjectName, float routeRadius)
        {
            return CarrySystem.PickUp(a, target, false, customCarryGraphName, customCarryGraphObjectName, routeRadius,
                (SacsEventHandler) null, 0U);
        }

        /// <summary>
        /// Adds `Target` to the top of the stack already held in the right hand, rather than
        /// starting a new carry. It fails if the hand holds no stacking object or the stack has no
        /// top. Unlike `PickUp`, it refuses when the surface itself is in use by anyone, and it
        /// always adds and later removes the Sim from the surface's use list.
        /// </summary>
        private static bool PickUpAnother(Sim Actor, IStackingCarryable Target, float routeToObjectRadius,
            SacsEventHandler pickUpEvent, uint eventID)
        {
            IStackingCarryable objectInRightHand = Actor.GetContainedObject(Sim.ContainmentSlots.RightHand) as
                IStackingCarryable;
            if (objectInRightHand == null)
                return false;
            IStackingCarryable topOfStack = objectInRightHand.GetTopOfStack();
            if (topOfStack == null)
                return false;
            bool flag1 = false;
            ISurface surface = (ISurface) null;
            if (Target.Parent == null)
            {
                flag1 = Actor.RouteToObjectRadius((IGameObject) Target, routeToObjectRadius);
            }
            else
            {
                surface = Target.Parent as ISurface;
                if (surface == null)
                {
                    Actor.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }

                flag1 = SurfaceUtil.RouteToObjectOnSurface(surface, Actor, (IGameObject) Target);
            }
            if (!flag1)
                return false;
            if ((surface != null && surface.InUse) || Target.InUse)
            {
                Actor.AddExitReason(ExitReason.ObjectInUse);
                return false;
            }
            if (surface != null)
                surface.AddToUseList(Actor);
            Target.AddToUseList(Actor);
            SurfaceSlot surfaceSlot = (SurfaceSlot) null;
            if (surface != null)
            {
                SurfacePair surface1 = surface.Surface;
                surfaceSlot = surface1.GetSurfaceSlotFromContainedObject((IGameObject) Target, (IActor) Actor);
                Actor.CarryStateMachine.SetParameter("Height", (object) surfaceSlot.Height);
            }
            else
                Actor.CarryStateMachine.SetParameter("Height", (object) SurfaceHeight.Floor);
            if (pickUpEvent != null)
                Actor.CarryStateMachine.AddSynchronousOneShotScriptEventHandler(eventID, pickUpEvent);
            // The "surface" actor is bound only when the current carry graph defines one.
            if (Actor.CarryStateMachine.HasActorDefinition("surface"))
                Actor.CarryStateMachine.SetActor("surface", (IHasScriptProxy) surface);
            Sims3.SimIFace.Objects.EnableDropShadow(((IScriptObject) Target).ObjectId, false);
            CarryUtils.Request(Actor, "PickUpAnother");
            // The target joins the stack between the PickUpAnother and Carry requests, once the
            // grab animation has played.
            topOfStack.StackWith((IStackingCarryable) Target);
            CarryUtils.Request(Actor, "Carry");
            if (surface != null)
            {
                surface.RemoveFromUseList(Actor);
                surface.Surface.TriggerSlotUsed(surfaceSlot, (IGameObject) Target,
                    SurfaceAddOn.Action.ItemRemoved);
                if (Actor.CarryStateMachine.HasActorDefinition("surface"))
                    Actor.CarryStateMachine.RemoveActor("surface");
            }
            return true;
        }

        public static bool PickUpAnother(Sim a, IStackingCarryable target)
        {
            return CarrySystem.PickUpAnother(a, target, target.CarryRouteToObjectRadius, (SacsEventHandler) null, 0U);
        }

        public static bool PickUpFromSimInventory(Sim a, ICarryable target)
        {
            return CarrySystem.PickUpFromSimInventory(a, target, true);
        }

        /// <summary>
        /// When `removeFromInventory` is false the caller must already have taken the object out of
        /// the inventory. The object is added to the world fully hidden so it is not seen before
        /// the PickUp animation, and it is unhidden only after that request.
        /// </summary>
        public static bool PickUpFromSimInventory(Sim a, ICarryable target, bool removeFromInventory)
        {
            int lookAtThreshold =
                CarrySystem.SetLookAtThreshold(a, CarrySystem.kLookAtThresholdInventory);
            if (removeFromInventory && !a.Inventory.TryToRemove((IGameObject) target))
                return false;
            target.AddToWorld();
            target.SetHiddenFlags(HiddenFlags.Everything);
            CarryUtils.Acquire(a, (IGameObject) target);
            CarrySystem.Enter(a, (IBaseCarryable) target);
            // Pocket height picks the take-from-inventory clip rather than a surface or floor
            // clip.
            a.CarryStateMachine.SetParameter("Height", (object) SurfaceHeight.Pocket);
            target.AddToUseList(a);
            Sims3.SimIFace.Objects.EnableDropShadow(((IScriptObject) target).ObjectId, false);
            CarryUtils.Request(a, "PickUp");
            target.SetHiddenFlags(HiddenFlags.Nothing);
            CarryUtils.Request(a, "Carry");
            CarryUtils.VerifyAnimationParent((IGameObject) target, a);
            CarrySystem.RestoreLookAtThreshold(a, lookAtThreshold);
            return true;
        }

        /// <summary>
        /// Custom-graph variant that always removes from inventory and leaves the look-at threshold
        /// untouched.
        /// </summary>
        public static bool PickUpFromSimInventory(Sim a, ICustomCarryable target)
        {
            if (!a.Inventory.TryToRemove((IGameObject) target))
                return false;
            target.AddToWorld();
            CarryUtils.Acquire(a, target.CustomCarryGraphName);
            CarrySystem.Enter(a, (IGameObject) target, target.CustomCarryGraphObjectName);
            a.CarryStateMachine.SetParameter("Height", (object) SurfaceHeight.Pocket);
            target.AddToUseList(a);
            Sims3.SimIFace.Objects.EnableDropShadow(((IScriptObject) target).ObjectId, false);
            CarryUtils.Request(a, "PickUp");
            target.SetHiddenFlags(HiddenFlags.Nothing);
            CarryUtils.Request(a, "Carry");
            CarrySystem.VerifyAnimationParent((IGameObject) target, a);
            return true;
        }

        /// <summary>
        /// Requires an acquired carry machine. It binds the Sim as actor "x" and the object under
        /// the graph's own actor name, then enters the graph at "Enter".
        /// </summary>
        public static void Enter(Sim a, IGameObject target, string objectName)
        {
            a.CarryStateMachine.SetActor("x", (IHasScriptProxy) a);
            a.CarryStateMachine.SetActor(objectName, (IHasScriptProxy) target);
            a.CarryStateMachine.EnterState("x", "Enter");
        }

        /// <summary>
        /// Generic-graph entry. The object is always bound as "object", and namespace map 0
        /// redirects the model's own name onto that actor, so one graph can drive many carry
        /// models. The model parameter carries the product version that `GetCarryProductVersion`
        /// works out.
        /// </summary>
        private static void Enter(Sim a, IBaseCarryable target)
        {
            a.CarryStateMachine.SetActor("x", (IHasScriptProxy) a);
            a.CarryStateMachine.SetActor("object", (IHasScriptProxy) target);
            a.CarryStateMachine.SetParameter("model", target.CarryModelName,
                CarrySystem.GetCarryProductVersion(target));
            a.CarryStateMachine.SetParameter("NamespaceMap0From", target.CarryModelName);
            a.CarryStateMachine.SetParameter("NamespaceMap0To", "object");
            a.CarryStateMachine.EnterState("x", "Enter");
        }

        /// <summary>
        /// Uses the version an `ICarryableHasProductVersion` reports; otherwise derives it from the
        /// group id of the object's resource key.
        /// </summary>
        public static ProductVersion GetCarryProductVersion(IBaseCarryable target)
        {
            ProductVersion productVersion = ProductVersion.BaseGame;
            ICarryableHasProductVersion carryableHasProductVersion =
                target as ICarryableHasProductVersion;
            if (carryableHasProductVersion != null)
                productVersion = carryableHasProductVersion.CarryProductVersion;
            else
                productVersion =
                    ResourceUtils.GroupIdToProductVersion((target as GameObject).GetResourceKey().GroupId);
            return productVersion;
        }

        public static void ExitAndKeepHolding(Sim a)
        {
            CarrySystem.ExitAndKeepHolding(a, Sim.ContainmentSlots.RightHand);
        }

        /// <summary>
        /// Ends the carry animation without putting anything down and clears the Sim's machine
        /// reference. The object stays in the slot and only its use-list entry is dropped. With no
        /// machine it returns at once and the use list is left as it is.
        /// </summary>
        private static void ExitAndKeepHolding(Sim a, Slot slot)
        {
            if (a.CarryStateMachine == null)
                return;
            a.CarryStateMachine.RequestState("x", "ExitNoPut");
            // With the reference cleared, `PutInSimInventory` takes its no-animation branch, and
            // `PutDownHeldObject`'s test fails.
            a.CarryStateMachine = (StateMachineClient) null;
            IGameObject containedObject = a.GetContainedObject(slot);
            if (containedObject == null)
                return;
            containedObject.RemoveFromUseList(a);
        }

        /// <summary>
        /// Re-enters the carry for an object already in the hand, jumping straight to Carry with no
        /// PickUp clip. If `Acquire` leaves no machine, only the parenting check runs.
        /// `FinishPutDown` uses this to restore the carry after a failed put-down.
        /// </summary>
        public static void EnterWhileHolding(Sim a, ICarryable target, bool bAddToUseList)
        {
            CarryUtils.Acquire(a, (IGameObject) target);
            if (a.CarryStateMachine != null)
            {
                if (bAddToUseList)
                    target.AddToUseList(a);
                CarrySystem.Enter(a, (IBaseCarryable) target);
                CarrySystem.SetSeatedParameters(a);
                a.CarryStateMachine.RequestState("x", "Carry");
            }
            CarrySystem.VerifyAnimationParent((IGameObject) target, a);
        }

        public static void EnterWhileHolding(Sim a, ICarryable target)
        {
            CarrySystem.EnterWhileHolding(a, target, true);
        }

        public static void EnterWhileHolding(Sim a, ICustomCarryable target)
        {
            CarrySystem.EnterWhileHolding(a, (IGameObject) target, target.CustomCarryGraphName,
                target.CustomCarryGraphObjectName);
        }

        /// <summary>
        /// Custom-graph counterpart; it always adds the Sim to the object's use list when a machine
        /// is available.
        /// </summary>
        public static void EnterWhileHolding(Sim a, IGameObject target, string customCarryGraphName,
            string customCarryGraphObjectName)
        {
            CarryUtils.Acquire(a, customCarryGraphName);
            if (a.CarryStateMachine != null)
            {
                target.AddToUseList(a);
                CarrySystem.Enter(a, target, customCarryGraphObjectName);
                a.CarryStateMachine.RequestState("x", "Carry");
            }
            CarryUtils.VerifyAnimationParent(target, a);
        }

        /// <summary>
        /// Puts the held object on the floor. A jig copy of the object stands in as a placement
        /// probe and route target. With an explicit position, an invalid placement or failed route
        /// returns false before any animation and the object stays held. Without one, the floor
        /// search never returns false: if every fallback fails, the jig is left at the Sim's own
        /// position.
        /// </summary>
        public static bool PutDownOnSpot(Sim sim, Vector3 posistion, Vector3 forward, SacsEventHandler putDownEvent = null,
            uint eventID = 0u)
        {
            IGameObject objectInRightHand = sim.GetContainedObject(Sim.ContainmentSlots.RightHand);
            if (objectInRightHand == null)
                return false;
            if (objectInRightHand is ICarryDestroyOnPutDown)
                return CarrySystem.PutInSimInventory(sim);
            // Route radius comes from the carryable's own radius and falls back to
            // `kFloorRouteRadius` (0.7) for objects that implement neither interface.
            float num = CarrySystem.kFloorRouteRadius;
            ICarryable carryable1 = objectInRightHand as ICarryable;
            ICustomCarryable carryable2;
            if (carryable1 != null)
            {
                num = carryable1.CarryRouteToObjectRadius;
            }
            else
            {
                carryable2 = objectInRightHand as ICustomCarryable;
                if (carryable2 != null)
                    num = carryable2.CarryRouteToObjectRadius;
            }
            IGameObject jig = (IGameObject) null;
            try
            {
                // Floor height is set before any placement test, so the floor clip is used whether
                // the spot is explicit or searched for.
                sim.CarryStateMachine.SetParameter("Height", (object) SurfaceHeight.Floor);
                jig = GlobalFunctions.CreateJigFromObject(objectInRightHand);
                jig.AddToWorld();
                if (posistion != Vector3.Invalid)
                {
                    if (!World.TestObjectPlacement(((IScriptObject) objectInRightHand).ObjectId,
                            TestObjectPlacementBooleans.InWorldSpace, posistion, forward))
                        return false;
                    jig.SetPosition(posistion);
                    jig.SetForward(forward);
                    Route r = sim.CreateRoute();
                    r.SetOption(Route.RouteOption.DoLineOfSightChecks, true);
                    r.SetOption(Route.RouteOption.AvoidFootprints, true);
                    // Sets the route's `ExitReasonsInterrupt` mask to `ExitReason.None`.
                    r.ExitReasonsInterrupt = (int)ExitReason.None;
                    r.PlanToPointRadius(jig.Position, num);
                    if (!sim.DoRoute(r))
                        return false;
                }
                else
                {
                    bool flag1 = false;
                    Vector3 pos = sim.Position;
                    Vector3 forward1 = sim.ForwardVector;
                    // The search radius is never below 0.7: a carry radius of 0.5 searches within
                    // 0.7, while 1.2 searches within 1.2.
                    if (GlobalFunctions.FindGoodLocationNearby(jig, ref pos, ref forward1,
                        Math.Max(CarrySystem.kFloorRouteRadius, num), GlobalFunctions.FindGoodLocationStrategies.All,
                        FindGoodLocationBooleans.PlaceOutside | FindGoodLocationBooleans.PlaceInside |
                        FindGoodLocationBooleans.PartyOk))
                        flag1 = CarryUtils.RouteToObject(sim, jig, ref pos, ref forward1, num);
                    Lot lotCurrent = sim.LotCurrent;
                    // Only outdoor jigs on a known lot get the fallbacks: first near the lot's
                    // mailbox, then near each lot corner in turn, stopping at the first corner the
                    // Sim can route to.
                    if (jig.IsOutside && lotCurrent != null)
                    {
                        if (!flag1)
                        {
                            Mailbox mailbox = lotCurrent.FindMailbox();
                            if (mailbox != null)
                            {
                                pos = mailbox.Position;
                                forward1 = mailbox.ForwardVector;
                                if (GlobalFunctions.FindGoodLocationNearby(jig, ref pos, ref forward1))
                                    flag1 = CarryUtils.RouteToObject(sim, jig, ref pos, ref forward1, num);
                            }
                        }
                        if (!flag1)
                        {
                            for (Corner index = Corner.Origin; index < Corner.COUNT; ++index)
                            {
                                pos = lotCurrent.Corners[(int) index];
                                forward1 = Vector3.UnitX;
                                if (GlobalFunctions.FindGoodLocationNearby(jig, ref pos, ref forward1))
                                {
                                    flag1 = CarryUtils.RouteToObject(sim, jig, ref pos, ref forward1, num);
                                    if (flag1)
                                        break;
                                }
                            }
                        }
                    }
                    // If no spot was reached, the jig is placed at the Sim's feet and the object
                    // is put down there.
                    if (!flag1)
                        jig.SetPosition(sim.Position);
                }
                CarrySystem.PutDownCallback putDownCallback =
                    new CarrySystem.PutDownCallback(sim, objectInRightHand, jig, putDownEvent);
                // Without a caller handler the callback is bound to event 100; a caller's handler
                // keeps the caller's `eventID`, even 0.
                if (putDownEvent == null)
                    eventID = CarrySystem.kPutDownDefaultScriptEventId;
                CarrySystem.FinishPutDown(sim, objectInRightHand, new SacsEventHandler(putDownCallback.EventCallback),
                    eventID);
                CarrySystem.VerifyAnimationUnParent(objectInRightHand, sim, jig);
            }
            finally
            {
                // The jig is destroyed on every exit path, including the early false returns and
                // exceptions.
                jig?.Destroy();
            }
            return true;
        }

        public static void PutDownOnFloor(Sim sim, SacsEventHandler putDownEvent, uint eventID)
        {
            CarrySystem.PutDownOnSpot(sim, Vector3.Invalid, Vector3.Invalid, putDownEvent, eventID);
        }

        public static void PutDownOnFloor(Sim sim)
        {
            CarrySystem.PutDownOnSpot(sim, Vector3.Invalid, Vector3.Invalid, (SacsEventHandler) null, 0U);
        }

        /// <summary>
        /// Returns false when the hand is empty. Without a carry machine nothing animates: a
        /// destroy-on-put-down object is destroyed, and anything else goes through `TryToAdd`. With
        /// a machine, the pocket animation plays first, then the object is destroyed or
        /// force-added.
        /// </summary>
        public static bool PutInSimInventory(Sim actor)
        {
            IGameObject objectInRightHand = actor.GetObjectInRightHand();
            if (objectInRightHand == null)
                return false;
            if (actor.CarryStateMachine == null)
            {
                if (objectInRightHand is ICarryDestroyOnPutDown)
                {
                    objectInRightHand.RemoveFromUseList(actor);
                    objectInRightHand.Destroy();
                }
                else
                {
                    // If TryToAdd fails the object stays held and marked in use, and false is
                    // returned.
                    if (!actor.Inventory.TryToAdd(objectInRightHand))
                        return false;
                    objectInRightHand.RemoveFromUseList(actor);
                }
                return true;
            }
            // Objects marked destroy-on-put-down play the pocket animation and are destroyed; they
            // never reach the inventory.
            if (objectInRightHand is ICarryDestroyOnPutDown)
            {
                CarrySystem.AnimateIntoSimInventory(actor);
                objectInRightHand.Destroy();
                return true;
            }
            // `CanAdd` is checked before animating, so a full inventory leaves the Sim still
            // carrying with the machine intact.
            if (!actor.Inventory.CanAdd(objectInRightHand))
                return false;
            CarrySystem.AnimateIntoSimInventory(actor);
            actor.Inventory.ForceAdd(objectInRightHand);
            return true;
        }

        /// <summary>
        /// Plays the Pocket put-down clip only when the Sim stands, holds an umbrella posture, or
        /// the object allows being put away while seated; otherwise the carry just ends with no
        /// clip. `ExitCarry` runs in every case.
        /// </summary>
        public static void AnimateIntoSimInventory(Sim actor)
        {
            int lookAtThreshold =
                CarrySystem.SetLookAtThreshold(actor, CarrySystem.kLookAtThresholdInventory);
            bool flag = actor.Posture == actor.Standing ||
                        actor.Posture.Satisfies(CommodityKind.HoldingUmbrella, (IGameObject) null);
            if (flag || actor.GetObjectInRightHand() is ICarryPutAwayFromSeated)
            {
                actor.CarryStateMachine.SetParameter("Height", (object) SurfaceHeight.Pocket);
                CarrySystem.SetSeatedParameters(actor);
                actor.CarryStateMachine.RequestState("x", "PutDown");
            }
            CarrySystem.ExitCarry(actor);
            CarrySystem.RestoreLookAtThreshold(actor, lookAtThreshold);
        }

        /// <summary>
        /// Requires a carry machine. Postures counting as sitting set "isSitting" and a
        /// "seatedHeight" of barStool or seated, and bind the seat as the Barstool or Chair actor;
        /// any other posture only sets "isSitting" to false.
        /// </summary>
        public static void SetSeatedParameters(Sim actor)
        {
            Posture posture = actor.Posture;
            if (posture is ICountsAsSittingForCarry countsAsSittingForCarry)
            {
                actor.CarryStateMachine.SetParameter("isSitting", true);
                if (countsAsSittingForCarry.ContainerIsBarStool)
                {
                    actor.CarryStateMachine.SetParameter("seatedHeight", "barStool");
                    actor.CarryStateMachine.SetActor("Barstool", (IHasScriptProxy) posture.Container);
                }
                else
                {
                    actor.CarryStateMachine.SetParameter("seatedHeight", "seated");
                    actor.CarryStateMachine.SetActor("Chair", (IHasScriptProxy) posture.Container);
                }
            }
            else
                actor.CarryStateMachine.SetParameter("isSitting", false);
        }

        /// <summary>
        /// Pairs with `RestoreLookAtThreshold`: it returns the value
        /// `SetInteractionLookAtThreshold` gives back, for later restoring, or -1 when `threshold`
        /// is negative and nothing was changed.
        /// </summary>
        public static int SetLookAtThreshold(Sim sim, int threshold)
        {
            int num = -1;
            if (threshold >= 0)
                num = sim.LookAtManager.SetInteractionLookAtThreshold(threshold);
            return num;
        }

        /// <summary>
        /// A negative saved value means nothing was changed, so nothing is restored.
        /// </summary>
        public static void RestoreLookAtThreshold(Sim sim, int savedThreshold)
        {
            if (savedThreshold < 0)
                return;
            sim.LookAtManager.SetInteractionLookAtThreshold(savedThreshold);
        }

        public static bool PutDownOnSurface(Sim sim, ISurface surface, SurfaceType surfaceSlotType)
        {
            return CarrySystem.PutDownOnSurface(sim, surface, surfaceSlotType, false, false, true);
        }

        /// <summary>
        /// Routes to the nearest empty slot of the requested type and puts the object there. It
        /// gives up if the surface became in use during the route or, when asked, if the slot's
        /// chair is unavailable. The Sim joins the surface's use list for the put-down, and
        /// `FinishPutDown` takes it off again.
        /// </summary>
        public static bool PutDownOnSurface(Sim sim, ISurface surface, SurfaceType surfaceSlotType, bool forceRoute,
            bool requireAvailableChair, bool playRouteFail)
        {
            if (surface == null)
                return false;
            IGameObject objectInRightHand = sim.GetObjectInRightHand();
            if (objectInRightHand == null)
                return false;
            // Destroy-on-put-down objects are pocketed and destroyed instead of placed.
            if (objectInRightHand is ICarryDestroyOnPutDown)
                return CarrySystem.PutInSimInventory(sim);
            SurfacePair surface1 = surface.Surface;
            SurfaceSlot fromSimAndSurface =
                surface1.GetNearestEmptySurfaceSlot(surfaceSlotType, (IActor) sim, requireAvailableChair,
                    objectInRightHand);
            if (fromSimAndSurface == null ||
                !fromSimAndSurface.RouteToSurfaceSlot(sim, surface, forceRoute, playRouteFail))
                return false;
            if (surface.InUse)
                return false;
            if (requireAvailableChair)
            {
                SurfacePair surface2 = surface.Surface;
                if (!surface2.DoesSurfaceSlotHaveAvailableChair(fromSimAndSurface))
                    return false;
            }
            surface.AddToUseList(sim);
            SurfacePair surface3 = surface.Surface;
            surface3.TriggerSlotUsed(fromSimAndSurface, objectInRightHand, SurfaceAddOn.Action.ItemRemoved);
            sim.CarryStateMachine.SetParameter("Height", (object) fromSimAndSurface.Height);
            // On failure, `FinishPutDown` has already re-entered the carry, so the Sim keeps the
            // object.
            if (!CarrySystem.FinishPutDown(sim, surface, objectInRightHand, fromSimAndSurface))
                return false;
            // Chair availability is checked again after the put-down, and the returned result
            // reflects that second check.
            if (requireAvailableChair)
            {
                SurfacePair surface2 = surface.Surface;
                if (!surface2.DoesSurfaceSlotHaveAvailableChair(fromSimAndSurface))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Tries surfaces from nearest to farthest until one accepts the object. Candidates must be
        /// in the world, and on a residential lot that is not home and where the Sim is not
        /// greeted, only outdoor surfaces count. Surfaces in rooms without a toilet or urinal are
        /// preferred, falling back to all candidates if that leaves none.
        /// </summary>
        public static bool PutDownOnNearestSurface(Sim sim, List<ISurface> surfaces, SurfaceType surfaceSlotType,
            bool forceRoute, bool requireAvailableChair, bool playRouteFail)
        {
            IGameObject objectInRightHand = sim.GetObjectInRightHand();
            if (objectInRightHand == null)
                return false;
            if (objectInRightHand is ICarryDestroyOnPutDown)
                return CarrySystem.PutInSimInventory(sim);
            List<ISurface> isurfaceList = new List<ISurface>();
            bool flag = sim.LotCurrent.IsResidentialLot && sim.LotHome != sim.LotCurrent &&
                        !sim.IsGreetedOnLot(sim.LotCurrent);
            foreach (ISurface iSurface in surfaces)
            {
                if (iSurface.InWorld && (!flag || iSurface.IsOutside))
                    isurfaceList.Add(iSurface);
            }
            List<ISurface> source1 = new List<ISurface>();
            foreach (ISurface source2 in isurfaceList)
            {
                if (source2.LotCurrent.CountObjectsInRoom<IToiletOrUrinal>(source2.RoomId) == 0U)
                    source1.Add(source2);
            }
            if (source1.Count > 0)
                isurfaceList = source1;
            // Each failed surface is removed and the next nearest within `kMaxSurfaceDist` is
            // tried; with three candidates where the nearest fails, the second nearest is tried
            // next. The loop stops when none is found.
            while (isurfaceList.Count > 0)
            {
                ISurface nearestSurfaceOfType = GlobalFunctions.FindNearestSurfaceOfType((IGameObject) sim,
                    surfaceSlotType, (IGameObject) sim.GetObjectInRightHand(), isurfaceList, false,
                    CarrySystem.kMaxSurfaceDist);
                if (nearestSurfaceOfType != null)
                {
                    // Per-surface route failures are silenced, so the failure animation plays at
                    // most once, after every candidate is exhausted.
                    if (CarrySystem.PutDownOnSurface(sim, nearestSurfaceOfType, surfaceSlotType, forceRoute,
                        requireAvailableChair, false))
                        return true;
                    isurfaceList.Remove(nearestSurfaceOfType);
                }
                else
                    break;
            }
            if (playRouteFail)
                sim.PlayRouteFailure();
            return false;
        }

        /// <summary>
        /// After the put-down attempt, an empty-handed Sim still in the carrying posture has that
        /// posture popped.
        /// </summary>
        public static void PutDown(Sim sim, SurfaceType surfaceSlotType)
        {
            CarrySystem.PutDown(sim, surfaceSlotType, false);
            if (sim.GetObjectInRightHand() != null || !(sim.Posture is SimCarryingObjectPosture))
                return;
            sim.PopPosture();
        }

        /// <summary>
        /// Tries three tiers in order: surfaces in the Sim's room, then every surface on the lot at
        /// the Sim's level, then the floor. Destroy-on-put-down objects go to the inventory
        /// instead.
        /// </summary>
        public static void PutDown(Sim sim, SurfaceType surfaceSlotType, bool forceRoute)
        {
            IGameObject objectInRightHand = sim.GetObjectInRightHand();
            if (objectInRightHand == null)
                return;
            if (objectInRightHand is ICarryDestroyOnPutDown)
            {
                CarrySystem.PutInSimInventory(sim);
            }
            else
            {
                if (sim == null)
                    return;
                Lot lotCurrent = sim.LotCurrent;
                if (lotCurrent == null)
                    return;
                List<ISurface> surfaces = lotCurrent.GetObjectsInRoom<ISurface>(sim.RoomId);
                if (CarrySystem.PutDownOnNearestSurface(sim, surfaces, surfaceSlotType, forceRoute, false, false))
                    return;
                CarrySystem.ValidSurfaceHelper validSurfaceHelper =
                    new CarrySystem.ValidSurfaceHelper(sim);
                surfaces = new List<ISurface>((IEnumerable<ISurface>) lotCurrent.GetObjects<ISurface>(
                    new Predicate<ISurface>(validSurfaceHelper.IsValidSurface)));
                validSurfaceHelper = (CarrySystem.ValidSurfaceHelper) null;
                if (CarrySystem.PutDownOnNearestSurface(sim, surfaces, surfaceSlotType, forceRoute, false, false))
                    return;
                CarrySystem.PutDownOnFloor(sim);
            }
        }

        /// <summary>
        /// Puts the object into one given containment slot. `PutDownTest` runs before routing and
        /// again after, so the slot's state on arrival decides. The Sim is added to the surface's
        /// use list only if it is not already on it.
        /// </summary>
        public static bool PutDownInSlot(Sim sim, ISurface surface, Slot containmentSlot, bool forceRoute)
        {
            IGameObject calller = sim.GetObjectInRightHand();
            if (calller == null)
                return false;
            if (calller is ICarryDestroyOnPutDown)
                return CarrySystem.PutInSimInventory(sim);
            SurfacePair surface1 = surface.Surface;
            SurfaceSlot fromContainmentSlot = surface1.GetSurfaceSlotFromContainmentSlot(containmentSlot);
            if (fromContainmentSlot == null)
                return false;
            SurfacePair surface2 = surface.Surface;
            if (!surface2.PutDownTest(fromContainmentSlot, calller))
                return false;
            if (!fromContainmentSlot.RouteToSurfaceSlot(sim, surface, forceRoute))
                return false;
            SurfacePair surface3 = surface.Surface;
            if (!surface3.PutDownTest(fromContainmentSlot, calller))
                return false;
            if (!surface.IsActorUsingMe(sim))
                surface.AddToUseList(sim);
            sim.CarryStateMachine.SetParameter("Height", (object) fromContainmentSlot.Height);
            return CarrySystem.FinishPutDown(sim, surface, calller, fromContainmentSlot);
        }

        /// <summary>
        /// Binds the surface actor when the graph defines one, and plays PutDown with a handler on
        /// event 100 that parents the object into the slot. If the event never fires,
        /// `VerifyAnimationUnParent` decides success instead. On failure the carry is re-entered so
        /// the object stays in hand. The Sim is removed from the surface's use list in every case.
        /// </summary>
        private static bool FinishPutDown(Sim sim, ISurface surface, IGameObject objectToPutDown, SurfaceSlot ss)
        {
            if (sim.CarryStateMachine.HasActorDefinition("surface"))
                sim.CarryStateMachine.SetActor("surface", (IHasScriptProxy) surface);
            bool bAnimEventFired = false;
            bool bPutDownSuccessful = false;
            // The handler is registered as a synchronous one-shot, so the captured flags are
            // already set by the time this call returns and they are read below.
            CarrySystem.FinishPutDown(sim, objectToPutDown, (SacsEventHandler)((a, b) =>
            {
                bAnimEventFired = true;
                bPutDownSuccessful = objectToPutDown.ParentToSlot((IGameObject) surface, ss.ContainmentSlot);
                if (bPutDownSuccessful)
                    objectToPutDown.ResetBindPoseWithRotation();
                objectToPutDown.SetOpacityTransition(0.0f, CarrySystem.kFadeTime, 1f);
            }), CarrySystem.kPutDownDefaultScriptEventId);
            if (!bAnimEventFired)
                bPutDownSuccessful =
                    CarrySystem.VerifyAnimationUnParent(objectToPutDown, sim, surface, ss);
            if (!bPutDownSuccessful)
            {
                if (objectToPutDown is ICustomCarryable)
                    CarrySystem.EnterWhileHolding(sim, objectToPutDown as ICustomCarryable);
                else
                    CarrySystem.EnterWhileHolding(sim, objectToPutDown as ICarryable);
            }
            surface.RemoveFromUseList(sim);
            return bPutDownSuccessful;
        }

        /// <summary>
        /// The handler must be registered before PutDown is requested, because the request plays
        /// the event. The object's use-list entry is removed only if the Sim still holds one, and
        /// the look-at threshold is raised only for the duration of the clip.
        /// </summary>
        public static void FinishPutDown(Sim sim, IGameObject objectToPutDown, SacsEventHandler putDownEvent,
            uint eventID)
        {
            int lookAtThreshold =
                CarrySystem.SetLookAtThreshold(sim, CarrySystem.kLookAtThresholdPutDown);
            sim.CarryStateMachine.AddSynchronousOneShotScriptEventHandler(eventID, putDownEvent);
            sim.CarryStateMachine.RequestState("x", "PutDown");
            CarrySystem.ExitCarry(sim);
            if (objectToPutDown.IsActorUsingMe(sim))
                objectToPutDown.RemoveFromUseList(sim);
            CarrySystem.RestoreLookAtThreshold(sim, lookAtThreshold);
        }

        /// <summary>
        /// Returns whether the object ended up in the slot, as reported by `CarryUtils`.
        /// </summary>
        public static bool VerifyAnimationUnParent(IGameObject objectToPutDown, Sim a, ISurface surface,
            SurfaceSlot ss)
        {
            return CarryUtils.VerifyAnimationUnParent(objectToPutDown, a, surface, ss);
        }

        public static void VerifyAnimationUnParent(IGameObject objectToPutDown, Sim a, IGameObject tempObject)
        {
            CarryUtils.VerifyAnimationUnParent(objectToPutDown, a, tempObject);
        }

        /// <summary>
        /// Defaults the expected parent slot to the Sim's right hand.
        /// </summary>
        public static void VerifyAnimationParent(IGameObject objectToParent, Sim newParent)
        {
            CarrySystem.VerifyAnimationParent(objectToParent, newParent, Sim.ContainmentSlots.RightHand);
        }

        public static void VerifyAnimationParent(IGameObject objectToParent, Sim newParent, Slot slot)
        {
            CarryUtils.VerifyAnimationParent(objectToParent, newParent, slot);
        }

        public static void ExitCarry(Sim a)
        {
            CarryUtils.ExitCarry(a);
        }
    }
}
