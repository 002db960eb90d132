/*
 * Lets a Sim place an object with the hand tool onto a lot chosen for it. The interaction's Test
 * and Run both call FindTargetLot, which tries three lots in turn: the lot under the camera
 * target, then the Sim's current lot, then the target lot of its current interaction.
 * CanPlaceAndInteractOnLot checks each one. Run locks the chosen lot as active, shows a faint
 * clone held in the static FakePlaceableObject, and hands control to the hand tool. The Placed and
 * BeingPlaced flags on the object record the outcome, and the hand-tool hooks, the inventory event
 * and Cleanup read or reset them.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Pools;

namespace Sims3.Gameplay.Abstracts
{
    public static class PlaceableObjectUtil
    {
        /// <summary>
        /// Returns null when no candidate passes. The out flag is true only when a fallback lot is
        /// chosen, because the camera is not over that lot. For example, if the camera target lies
        /// on the world lot, the first check fails; if the Sim then stands on its home lot, that
        /// lot is returned with the flag set.
        /// </summary>
        public static Lot FindTargetLot(Sim Actor, IGameObject Target, InteractionDefinition Singleton, bool Autonomous, out bool lerpCameraToTargetLot)
        {
            /*
             * Find a valid target lot, either the one that's under the mouse cursor,
             * or in case of Notify, the lot the Sim is targeting.
             * They must be set as the active lot beforehand so that we'll be in build mode.
             */
            Lot targetLot = null;
            lerpCameraToTargetLot = false;
            // The first candidate comes from the camera's target point, not from the Sim's
            // position.
            Vector3 point = CameraController.GetTarget();
            LotLocation lOTLocation = new LotLocation();
            ulong lotGuid = World.GetLotLocation(point, ref lOTLocation);
            Lot selectedLot = LotManager.GetLot(lotGuid);
            if (PlaceableObjectUtil.CanPlaceAndInteractOnLot(selectedLot, Actor, Target, Singleton, Autonomous))
            {
                targetLot = selectedLot;
            }
            else if (PlaceableObjectUtil.CanPlaceAndInteractOnLot(Actor.LotCurrent, Actor, Target, Singleton, Autonomous))
            {
                targetLot = Actor.LotCurrent;
                lerpCameraToTargetLot = true;
            }
            else if (Actor.CurrentInteraction != null && PlaceableObjectUtil.CanPlaceAndInteractOnLot(Actor.CurrentInteraction.GetTargetLot(), Actor, Target, Singleton, Autonomous))
            {
                targetLot = Actor.CurrentInteraction.GetTargetLot();
                lerpCameraToTargetLot = true;
            }
            return targetLot;
        }

        /// <summary>
        /// Rejects null lots and the world lot. A user-directed placement on a residential lot
        /// other than the Sim's home also needs a target that is an IPlaceableObject allowing other
        /// residential lots; autonomous placements skip that rule. A lot that passes these checks
        /// is finally tested by the Sim's autonomy for availability of this interaction on that
        /// lot.
        /// </summary>
        static bool CanPlaceAndInteractOnLot(Lot lot, Sim Actor, IGameObject Target, InteractionDefinition Singleton, bool Autonomous)
        {
            if (lot == null)
            {
                return false;
            }

            if (lot.IsWorldLot)
            {
                return false;
            }

            if (Autonomous == false && lot.IsResidentialLot)
            {
                if (lot != Actor.LotHome)
                {
                    IPlaceableObject thePlaceable = Target as IPlaceableObject;
                    if (thePlaceable == null || thePlaceable.CanBePlacedOnOtherResidentialLots == false)
                    {
                        return false;
                    }
                }
            }

            return Actor.Autonomy.CheckAvailabilityOnLot(new InteractionObjectPair(Singleton, Target), lot, Autonomous);
        }

        /// <summary>
        /// Hooks the inventory event so that putting the object away clears its flags. An object
        /// that cannot be stowed in the world counts as Placed exactly when it is in the world, so
        /// one flag serves both kinds of object.
        /// </summary>
        public static void OnStartup(IPlaceableObject obj)
        {
            obj.ItemComp.OnAddToInventoryEvent += OnAddToInventoryEvent;

            // Only explicitly place object if it isn't supposed to be all the time
            // (Using BuildableObject.Placed to guard behavior like this allow us to unify the two systems, and have CanBeStowedInWorld control it directly.)
            if (!obj.CanBeStowedInWorld)
            {
                obj.Placed = obj.InWorld;
            }
        }

        /// <summary>
        /// Outside build/buy mode and outside placement, a stowable object can be picked up only
        /// while it is not Placed. An object that cannot be stowed is then never picked up by the
        /// user.
        /// </summary>
        public static bool HandToolAllowUserPickup(IPlaceableObject obj)
        {
            // In EP9 (BusinessAndHobby) we will start showing these objects in Build/Buy Mode, so allow them to 
            // be picked up then.
            if (LotManager.sIsBuildBuyModeOn)
            {
                return true;
            }

            // This object is being placed with PlaceObjectOnLot, so allow it to be moved around freely.
            if (obj.BeingPlaced)
            {
                return true;
            }

            // This is a normal building exterior object, only then this can be stowed, so restrict it being removed then.
            return obj.CanBeStowedInWorld && !obj.Placed;
        }

        /// <summary>
        /// Only the faint clone made by Run may be overlapped; every other object blocks. The
        /// matrix and shift flag are not used.
        /// </summary>
        public static bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
        {
            // This is the object being placed, so allow intersection (should normally never collide with anything, but might in pathological cases, e.g. using UnlimitedRotation).
            return objectToIntersect == IPlaceableObject_Place.FakePlaceableObject;
        }

        /// <summary>
        /// Clearing both flags lets Test offer placement again, since Test requires Placed to be
        /// false.
        /// </summary>
        public static void OnAddToInventoryEvent(IGameObject objAdded, Inventory inventory)
        {
            IPlaceableObject obj = objAdded as IPlaceableObject;
            if (obj != null)
            {
                obj.BeingPlaced = false;
                obj.Placed = false;
            }
        }
    }

    /// <summary>
    /// Place using the hand tool.
    /// </summary>
    public class IPlaceableObject_Place : ImmediateInteraction<Sim, IPlaceableObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        const string sLocalizationKey = "Gameplay/Abstracts/PlaceableObject/Place";
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        private sealed class Definition : ImmediateInteractionDefinition<Sim, IPlaceableObject, IPlaceableObject_Place>
        {
            /// <summary>
            /// The interaction is offered only outside map view, only when an in-world target may
            /// be picked up, and only when a target lot exists and the object is not already
            /// Placed. The lot search runs here just for its result; the camera flag is discarded.
            /// </summary>
            protected override bool Test(Sim a, IPlaceableObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (CameraController.IsMapViewModeEnabled())
                {
                    greyedOutTooltipCallback = MapViewGreyedTooltip;
                    return false;
                }

                // If the object is already placed with a hand tool, don't allow user to re-pick it with the tool again.
                if (target.InWorld && (target.HandToolAllowUserPickupBase() == false))
                {
                    return false;
                }

                bool lerpCameraToTargetLot;
                Lot targetLot = PlaceableObjectUtil.FindTargetLot(a, target, this, isAutonomous, out lerpCameraToTargetLot);
                return targetLot != null && target.Placed == false;
            }

            private string MapViewGreyedTooltip()
            {
                return LocalizeString("MapViewGreyedOutTooltip");
            }
        }

        /// <summary>
        /// Set by RunFromInventory before it calls Run, so Run takes the inventory branch instead
        /// of making a clone.
        /// </summary>
        private bool mbFromInventory = false;

        protected override bool Run()
        {
            bool lerpCameraToTargetLot;
            Lot targetLot = FindTargetLot(out lerpCameraToTargetLot);
            if (targetLot == null)
            {
                return false;
            }

            // Cleanup destroys the clone only when StandardEntry has run, so entry must come
            // before the clone is made.
            StandardEntry(false);

            if (targetLot != LotManager.ActiveLot)
            {
                // The lock makes the chosen lot active for the hand tool. mbLockedActiveLot
                // records that this instance holds the lock, so only this instance unlocks it.
                LotManager.LockActiveLot(targetLot);
                mbLockedActiveLot = true;
            }

            if (lerpCameraToTargetLot)
            {
                CameraController.RequestLerpToTarget(targetLot.DisplayPosition, 1.0f, true);
            }

            if (mbFromInventory == true)
            {
                Target.ItemComp.InventoryParent.SetInUse(Target);
            }
            else
            {
                // Creates a semitransparent copy of the object at its current position while the hand tool is active.
                (Target as GameObject).ObjectStateChanged();
                // The clone is stored statically so that HandToolAllowIntersection can recognise
                // it; Cleanup destroys it.
                sFakePlaceableObject = Target.Clone() as IPlaceableObject;
                sFakePlaceableObject.SetPosition(Target.Position);
                sFakePlaceableObject.SetForward(Target.ForwardVector);
                sFakePlaceableObject.AddToWorld();
                sFakePlaceableObject.SetOpacity(0.3f, 1);

                sFakePlaceableObject.DisableInteractions();
            }

            // While this is set, HandToolAllowUserPickup lets the object move freely.
            Target.BeingPlaced = true;

            // Leaving the game state or entering map view during placement calls Cancel. Cleanup
            // removes both handlers.
            Responder.Instance.GameStateChanging += OnGameStateChanging;
            CameraController.OnCameraMapViewEnabledCallback += OnMapViewEnabled;
            World.eEditTypeHandTool result;
            // The result code is read only on failure, to decide whether an inventory item leaves
            // its inventory.
            if (GlobalFunctions.PlaceWithHandTool(Target, false, out result))
            {
                // Means only place could successfully happen 
                if (mbLockedActiveLot)
                {
                    LotManager.UnlockActiveLot();
                }

                if (mbFromInventory == true)
                {
                    Target.ItemComp.InventoryParent.SetNotInUse(Target);
                    // An inventory item that was placed is taken out of the inventory it came
                    // from.
                    Target.ItemComp.InventoryParent.TryToRemove(Target);
                }

                Target.BeingPlaced = false;
                Target.Placed = true;

                Target.PostPlacedBehavior(Actor);

                StandardExit(false, false);
                return true;
            }
            else
            {
                if (mbLockedActiveLot)
                {
                    LotManager.UnlockActiveLot();
                }

                if (mbFromInventory == true)
                {
                    // A failed placement from inventory takes the object out of the world and
                    // parks it at the out-of-world position. Only an abort with this result code
                    // also removes it from the inventory.
                    Target.ItemComp.InventoryParent.SetNotInUse(Target);
                    Target.RemoveFromWorld();
                    Target.SetPosition(Vector3.OutOfWorld);
                    if (result == World.eEditTypeHandTool.CMD_ABORT_READY_FOR_PLACEMENT)
                    {
                        Target.ItemComp.InventoryParent.TryToRemove(Target);
                    }
                }
            }

            // Reached only on failure; the success path returns earlier after setting Placed.
            Target.BeingPlaced = false;
            StandardExit(false, false);
            return false;
        }

        protected override bool RunFromInventory()
        {
            mbFromInventory = true;
            return Run();
        }

        /// <summary>
        /// Clearing mbLockedActiveLot stops Run's later unlock check from unlocking a second time
        /// once the hand tool returns.
        /// </summary>
        void Cancel()
        {
            if (mbLockedActiveLot)
            {
                LotManager.UnlockActiveLot();
                mbLockedActiveLot = false;
            }
            UserToolUtils.OnClose();
        }

        void OnGameStateChanging(Responder.GameSubState previousState, Responder.GameSubState newState)
        {
            Cancel();
        }

        void OnMapViewEnabled(bool enabled)
        {
            Cancel();
        }

        bool mbLockedActiveLot = false;

        /// <summary>
        /// Removing handlers that were never added does nothing, so this is fine when Run returned
        /// before subscribing. The clone and flag are reset only if StandardEntry ran; on the
        /// inventory path there is no clone to destroy.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            Responder.Instance.GameStateChanging -= OnGameStateChanging;
            CameraController.OnCameraMapViewEnabledCallback -= OnMapViewEnabled;

            if (StandardEntryCalled)
            {
                if (sFakePlaceableObject != null)
                {
                    (sFakePlaceableObject as IScriptObject).Destroy();
                    sFakePlaceableObject = null;
                }
                Target.BeingPlaced = false;
            }
        }

        Lot FindTargetLot(out bool lerpCameraToTargetLot)
        {
            return PlaceableObjectUtil.FindTargetLot(Actor, Target, Singleton, Autonomous, out lerpCameraToTargetLot);
        }

        /// <summary>
        /// Shared by all instances; set by Run on the world path and cleared by Cleanup.
        /// </summary>
        static IPlaceableObject sFakePlaceableObject;
        public static IPlaceableObject FakePlaceableObject
        {
            get
            {
                return sFakePlaceableObject;
            }
        }
    }
}
