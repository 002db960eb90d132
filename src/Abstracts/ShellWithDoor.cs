/*
 * Shell whose way in is a door kept in one containment slot. The door in that slot decides whether
 * Sims may enter, where the approach route ends and how the Sim gets inside; with no door there,
 * entry fails and the approach route only plans to the lot. Only doors may be placed into the
 * shell's slots.
 */
using System;
using System.Diagnostics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using RouteDestination=Sims3.SimIFace.RouteDestination;
using ResourceKey=Sims3.SimIFace.ResourceKey;
using Slot=Sims3.SimIFace.Slot;
using ThumbnailKey=Sims3.SimIFace.ThumbnailKey;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Pools;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class ShellWithDoor : Shell
    {
        #region Attributes

        /// <summary>
        /// Slot read by MainEntranceDoor; the property returns null when the slot is empty or holds
        /// something other than a CommonDoor.
        /// </summary>
        protected const Slot kMainEntranceContainmentSlot = (Slot)2820733094u;

        public CommonDoor MainEntranceDoor
        {
            get { return GetContainedObject(kMainEntranceContainmentSlot) as CommonDoor; }
        }
        #endregion

        #region MethodsCreation
        public static void PostLoadFixup()
        {
        }

        [Conditional("EA_DEBUG"), Conditional("EA_DEBUGRELEASE")]
        static void VerifyContainedObjects()
        {
            foreach (ShellWithDoor door in Queries.GetObjects<ShellWithDoor>())
            {
            }
        }
        #endregion

        #region Methods

        public override bool CanRouteInsideShell()
        {
            // A NonAnimatedDoor counts by its open state alone, whatever its lock; any other door
            // counts when unlocked; no door means no entry.
            if (MainEntranceDoor != null)
            {
                NonAnimatedDoor naDoor = MainEntranceDoor as NonAnimatedDoor;
                if (naDoor != null)
                    return naDoor.IsOpen;
                return !MainEntranceDoor.IsLocked;
            }
            else
                return false;
        }
        #endregion

        #region Overrides
        public override void OnHandToolPlacement()
        {
            CommonDoor mainEntranceDoor = MainEntranceDoor;
            base.OnHandToolPlacement();
        }

        public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
        {
            // Doors go into any slot with slot placement flags ignored; every other object is
            // refused.
            if (objectToPlaceInSlot is CommonDoor)
            {
                checks.IgnoreSlotPlacementFlags = true;
                return true;
            }
            return false;
        }
        #endregion
        #region Methods to IActor
        public override Route GetRouteToShell(Sim actor)
        {
            Route route = actor.CreateRoute();
            if (MainEntranceDoor != null)
            {
                // The route ends within 3 units of the door, inside a cone of angle pi/2 around
                // the door's forward vector, and targets the door itself.
                RouteDestination destination = new RouteDestinations.RadialRangeDestination
                {
                    mCenterPoint = MainEntranceDoor.Position,
                    mConeVector = MainEntranceDoor.ForwardVector,
                    mfConeAngle = (float)Math.PI / 2f,
                    mfMaxRadius = 3f,
                    mTargetObject = MainEntranceDoor
                };
                route.AddDestination(destination);
                route.Plan();
            }
            else
            {
                // With no door the Sim is routed only as far as the shell's lot.
                LotCurrent.PlanToLot(route);
            }
            return route;
        }
        #endregion
        #region IActor Methods


        public override bool RouteInsideShell(Sim actor)
        {
            // Fails without a door; otherwise the result is whatever RouteThroughDoor reports.
            return ((MainEntranceDoor != null) && MainEntranceDoor.RouteThroughDoor(actor));
        }
        #endregion
    }
}
