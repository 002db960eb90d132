/*
 * Defines two abstract shell types that let Sims reach a building through a door held in a
 * containment slot. HybridShellWithDoorAndRabbitHole exposes the interactions of its main door and
 * its rabbit hole through proxy interactions on the shell. It routes Sims to and through that
 * door. It also switches the shell between a visible state and a transparent "dark lot" state in
 * which outdoor lot objects are hidden, and the boolean mShellInDarkLotMode records which state
 * was last applied so that map-view, active-lot and inactive-lot events can restore it.
 * ShellWithDoorPrivateVenue repeats the door routing and door proxy on top of ShellWithDoor, with
 * no rabbit hole or dark-lot handling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.RouteDestinations;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class HybridShellWithDoorAndRabbitHole : Shell, IBecameActiveLotListener
    {
        /// <summary>
        /// Containment slot that MainEntranceDoor reads; the door is found by looking up whatever
        /// object occupies this slot.
        /// </summary>
        protected const Slot kMainEntranceContainmentSlot = (Slot)2820733094u;

        /// <summary>
        /// Containment slot that RabbitHoleEntranceDoor reads.
        /// </summary>
        protected const Slot kRabbitHoleEntranceContainmentSlot = (Slot)2820733095u;

        /// <summary>
        /// Proxy interaction that lets a Sim pick the rabbit hole's interactions from the shell
        /// itself. Its Definition adds the contained rabbit hole's own interactions to the results.
        /// The proxy never does any work of its own, so Run throws if it is ever started.
        /// </summary>
        private sealed class RabbitHoleInteractionProxy : Interaction<Sim, HybridShellWithDoorAndRabbitHole>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, HybridShellWithDoorAndRabbitHole, RabbitHoleInteractionProxy>
            {
                /// <summary>
                /// Offered only while a RabbitHole occupies the rabbit hole slot.
                /// </summary>
                protected override bool Test(Sim a, HybridShellWithDoorAndRabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.HasRabbitHole;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, HybridShellWithDoorAndRabbitHole target, List<InteractionObjectPair> results)
                {
                    RabbitHole rabbitHoleEntranceDoor = target.RabbitHoleEntranceDoor;
                    // The slot is read again here and checked for null, so an empty slot adds no
                    // interactions instead of failing.
                    if (rabbitHoleEntranceDoor != null)
                    {
                        results.AddRange(rabbitHoleEntranceDoor.GetAllInteractionsForActor(actor));
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                throw new NotImplementedException("This interaction should never be run");
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }
        }

        [Conditional("EA_DEBUG")]
        [Conditional("EA_DEBUGRELEASE")]
        private static void VerifyContainedObjects()
        {
            foreach (HybridShellWithDoorAndRabbitHole hybridShellWithDoorAndRabbitHole in Queries.GetObjects<HybridShellWithDoorAndRabbitHole>())
            {
            }
        }

        public static void PostLoadFixup()
        {
        }

        /// <summary>
        /// Looked up from the slot on every read. It is null when the slot is empty or holds an
        /// object that is not a CommonDoor.
        /// </summary>
        public CommonDoor MainEntranceDoor
        {
            get
            {
                return GetContainedObject(kMainEntranceContainmentSlot) as CommonDoor;
            }
        }

        /// <summary>
        /// Null when the slot is empty or holds something other than a RabbitHole.
        /// </summary>
        public RabbitHole RabbitHoleEntranceDoor
        {
            get
            {
                return GetContainedObject(kRabbitHoleEntranceContainmentSlot) as RabbitHole;
            }
        }

        public bool HasRabbitHole
        {
            get
            {
                return (RabbitHoleEntranceDoor != null);
            }
        }

        public bool HasShellDoor
        {
            get
            {
                return (MainEntranceDoor != null);
            }
        }

        /// <summary>
        /// Same proxy pattern as RabbitHoleInteractionProxy, but it forwards the main entrance
        /// door's interactions.
        /// </summary>
        private sealed class ShellDoorInteractionProxy : Interaction<Sim, HybridShellWithDoorAndRabbitHole>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, HybridShellWithDoorAndRabbitHole, ShellDoorInteractionProxy>
            {
                protected override bool Test(Sim a, HybridShellWithDoorAndRabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.HasShellDoor;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, HybridShellWithDoorAndRabbitHole target, List<InteractionObjectPair> results)
                {
                    CommonDoor mainEntranceDoor = target.MainEntranceDoor;
                    if (mainEntranceDoor != null)
                    {
                        results.AddRange(mainEntranceDoor.GetAllInteractionsForActor(actor));
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                throw new NotImplementedException("This interaction should never be run");
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }
        }

        /// <summary>
        /// True after SetVisibilityInternal(false) has made the shell transparent and turned
        /// dark-lot rendering on. It is false after SetVisibilityInternal(true) and on creation.
        /// </summary>
        private bool mShellInDarkLotMode;

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // The base result is kept and returned unchanged, and AddContainedObjects runs after
            // the base import whatever that result is.
            bool flag = base.ImportContent(resKeyTable, objIdTable, reader);
            AddContainedObjects();

            return flag;
        }

        public override void OnStartup()
        {
            // Both proxies are registered unconditionally; their Test methods hide whichever one
            // has no object in its slot.
            AddInteraction(RabbitHoleInteractionProxy.Singleton);
            AddInteraction(ShellDoorInteractionProxy.Singleton);

            SetVisibility(IsVisible);
            // Map-view toggles call OnEnterOrExitMapView for as long as this subscription exists.
            CameraController.OnCameraMapViewEnabledCallback += OnEnterOrExitMapView;
        }

        /// <summary>
        /// A NonAnimatedDoor lets Sims in only while it is open. Any other door lets them in while
        /// it is unlocked. With no door nothing can route inside.
        /// </summary>
        public override bool CanRouteInsideShell()
        {
            if (MainEntranceDoor != null)
            {
                NonAnimatedDoor nonAnimatedDoor = MainEntranceDoor as NonAnimatedDoor;
                if (nonAnimatedDoor != null)
                {
                    return nonAnimatedDoor.IsOpen;
                }
                else
                {
                    return MainEntranceDoor.IsLocked == false;
                }
            }
            else
            {
                return false;
            }
        }

        public override void OnHandToolPlacement()
        {
            CommonDoor entranceDoor = MainEntranceDoor;

            base.OnHandToolPlacement();
        }

        public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
        {
            // Any CommonDoor is accepted in any slot, and the slot's placement flags are ignored
            // for it. Every other object is refused.
            if (objectToPlaceInSlot is CommonDoor)
            {
                checks.IgnoreSlotPlacementFlags = true;

                return true;
            }
            return false;
        }

        public override Route GetRouteToShell(Sim actor)
        {
            Route route = actor.CreateRoute();
            if (MainEntranceDoor != null)
            {
                // The destination is a cone in front of the door: its centre is the door position,
                // its axis is the door's forward vector, its angle is π/2 radians (90 degrees) and
                // its radius is at most 3 units. The Sim therefore stops within 3 units on the
                // door's front side.
                RadialRangeDestination rrd = new RadialRangeDestination();
                rrd.mCenterPoint = MainEntranceDoor.Position;
                rrd.mConeVector = MainEntranceDoor.ForwardVector;
                rrd.mfConeAngle = (float)(Math.PI / 2);
                rrd.mfMaxRadius = 3.0f;
                rrd.mTargetObject = MainEntranceDoor;
                route.AddDestination(rrd);
                route.Plan();
            }
            else
            {
                // Without a door the Sim is routed to the lot as a whole.
                LotCurrent.PlanToLot(route);
            }
            return route;
        }

        public override bool RouteInsideShell(Sim actor)
        {
            // Short-circuits, so with no door RouteThroughDoor is never called and the result is
            // false.
            return (MainEntranceDoor != null && MainEntranceDoor.RouteThroughDoor(actor));
        }
        protected override void SetVisibilityForBuildMode()
        {
            bool isEditInGameFromWBMode = World.IsEditInGameFromWBMode();
            // In build mode the shell is always made transparent. Dark-lot rendering is skipped
            // when editing in game from world-builder mode or when the game will return to town
            // editing. mShellInDarkLotMode is not changed here.
            SetOpacity(0.0f, 1.0f);
            if (!isEditInGameFromWBMode && GameStates.ReturnState != InWorldState.SubState.EditTown)
            {
                SetDarkLotRendering(true);
            }
            if (RabbitHoleEntranceDoor != null)
            {
                RabbitHoleEntranceDoor.SetOpacity(0.0f, 1.0f);
            }
        }
        public override void OnCreation()
        {
            // The flag is cleared before base.OnCreation runs, so a new shell starts in the
            // visible state.
            this.mShellInDarkLotMode = false;

            base.OnCreation();
        }

        protected override void OnEnterOrExitMapView(bool isEnter)
        {
            // SetVisibilityInternal rewrites mShellInDarkLotMode, so the value is saved first and
            // restored after the call. Map view therefore shows the shell temporarily without
            // losing the recorded mode. Example: flag true, entering map view gives
            // SetVisibilityInternal(true) and the flag is reset to true. On exit, isEnter is false
            // and !mShellInDarkLotMode is false, so the shell is hidden again.
            bool isShellInDarkLotMode = mShellInDarkLotMode;
            if (!GameStates.IsBuildBuyLikeState)
            {
                SetVisibilityInternal(isEnter || (IsVisible && !mShellInDarkLotMode));
            }
            mShellInDarkLotMode = isShellInDarkLotMode;
        }
        protected override void SetDarkLotRendering(bool isDarkLotEnabled)
        {
            if (isDarkLotEnabled)
            {
                // On enable, the lot's display level is set to 0 and the walls view mode is
                // changed before dark-lot rendering is turned on.
                World.LotSetDisplayLevel(LotCurrent.LotId, 0);
                LotManager.SetWallsViewMode(301u);
            }

            World.SetDarkLotRendering(LotCurrent.LotId, isDarkLotEnabled);

            var plumbBob = PlumbBob.Singleton;
            // Every object on the current lot is visited. Excluded from culling are the shell
            // itself, Sims, doors, items in inventories, the plumb bob object and performance
            // meters.
            foreach (GameObject obj in Queries.GetObjects<GameObject>(LotCurrent))
            {
                var isPlumbBob = false;
                if (plumbBob != null && plumbBob.ObjectId == obj.ObjectId)
                {
                    isPlumbBob = true;
                }

                // Don't cull ourself but cull everything else
                if (obj.ObjectId != ObjectId &&
                    ((obj is Sim) == false) &&
                    ((obj is Door) == false) &&
                    (obj.InInventory == false) &&
                    (isPlumbBob == false) &&
                    ((obj is PerformanceMeter) == false))
                {
                    if (isDarkLotEnabled)
                    {
                        // Only outdoor objects whose model is not already hidden are marked with
                        // HiddenForDarkLot. Objects hidden for another reason are left alone.
                        if (obj.IsOutside && ((obj.GetHiddenFlags() & HiddenFlags.Model) == 0))
                        {
                            obj.SetHiddenFlags(obj.GetHiddenFlags() | HiddenFlags.HiddenForDarkLot);
                        }
                    }
                    else if (obj.IsHiddenForDarkLot)
                    {
                        // On disable, every object marked HiddenForDarkLot has both that flag and
                        // the Model flag cleared.
                        obj.SetHiddenFlags(obj.GetHiddenFlags() & ~(HiddenFlags.HiddenForDarkLot | HiddenFlags.Model));
                    }
                }
            }

            // The lot's visibility is refreshed once, after all flags have changed.
            LotCurrent.UpdateVisibility();
        }

        protected override void SetVisibilityInternal(bool visible)
        {
            if (visible)
            {
                // Showing the shell restores full opacity on it and on the rabbit hole and turns
                // dark-lot rendering off.
                SetOpacity(1.0f, 1.0f);
                SetDarkLotRendering(false);
                mShellInDarkLotMode = false;

                if(RabbitHoleEntranceDoor != null)
                {
                    RabbitHoleEntranceDoor.SetOpacity(1.0f, 1.0f);
                }
            }
            else
            {
                SetOpacity(0.0f, 1.0f);

                // Dark-lot rendering is turned on only if the world does not already report it on
                // for this lot, so the per-object culling pass runs just once.
                if (World.IsDarkLotRenderingEnabled(LotCurrent.LotId) == false)
                {
                    SetDarkLotRendering(true);
                }

                // The selected Sim is re-selected, the plumb bob is shown, and all of the Sim's
                // hidden flags are cleared, so the controlled Sim stays visible while the lot is
                // dark.
                if (PlumbBob.SelectedActor != null)
                {
                    PlumbBob.ForceSelectActor(PlumbBob.SelectedActor);
                    PlumbBob.ShowPlumbBob();
                    PlumbBob.SelectedActor.SetHiddenFlags(HiddenFlags.None);
                }

                if (RabbitHoleEntranceDoor != null)
                {
                    RabbitHoleEntranceDoor.SetOpacity(0.0f, 1.0f);
                }

                mShellInDarkLotMode = true;
            }
        }


        #region IBecameActiveLotListener Members
        /// <summary>
        /// When the lot becomes active again, a recorded dark-lot mode is applied once more.
        /// </summary>
        public void OnBecameActiveLot()
        {
            if (mShellInDarkLotMode)
            {
                SetVisibility(false);
            }
        }

        public void OnBecameInactiveLot()
        {
            // The shell is shown while the lot is inactive. The flag is restored afterwards, so
            // OnBecameActiveLot will still see dark-lot mode and hide the shell again.
            bool isShellInDarkLotMode = mShellInDarkLotMode;
            if (isShellInDarkLotMode)
            {
                SetVisibility(true);
            }
            mShellInDarkLotMode = isShellInDarkLotMode;
        }
        #endregion
    }

    /// <summary>
    /// Door-only shell with the same routing, door-slot placement and door proxy as the hybrid
    /// shell. It also offers visit interactions, and it has no rabbit hole or dark-lot handling.
    /// </summary>
    public abstract class ShellWithDoorPrivateVenue : ShellWithDoor
    {
        [Conditional("EA_DEBUG")]
        [Conditional("EA_DEBUGRELEASE")]
        private static void VerifyContainedObjects()
        {
            foreach (HybridShellWithDoorAndRabbitHole hybridShellWithDoorAndRabbitHole in Queries.GetObjects<HybridShellWithDoorAndRabbitHole>())
            {
            }
        }

        public bool HasShellDoor
        {
            get
            {
                return (MainEntranceDoor != null);
            }
        }

        /// <summary>
        /// Forwards the main entrance door's interactions to the shell, offered only while a door
        /// is contained. Run throws because the proxy never runs itself.
        /// </summary>
        private sealed class ShellDoorInteractionProxy : Interaction<Sim, ShellWithDoorPrivateVenue>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, ShellWithDoorPrivateVenue, ShellDoorInteractionProxy>
            {
                protected override bool Test(Sim a, ShellWithDoorPrivateVenue target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.HasShellDoor;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ShellWithDoorPrivateVenue target, List<InteractionObjectPair> results)
                {
                    CommonDoor mainEntranceDoor = target.MainEntranceDoor;
                    if (mainEntranceDoor != null)
                    {
                        results.AddRange(mainEntranceDoor.GetAllInteractionsForActor(actor));
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                throw new NotImplementedException("This interaction should never be run");
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }
        }

        public override void OnStartup()
        {
            // The visit interactions are added before the door proxy. Visibility is then applied
            // and map-view changes are subscribed to, in the same order as the hybrid shell.
            AddInteraction(VisitShell.Singleton);
            AddInteraction(VisitShellWith.Singleton);
            AddInteraction(ShellDoorInteractionProxy.Singleton);

            SetVisibility(IsVisible);
            CameraController.OnCameraMapViewEnabledCallback += OnEnterOrExitMapView;
        }

        /// <summary>
        /// Same entry rule as the hybrid shell: an open NonAnimatedDoor, or any other door that is
        /// unlocked.
        /// </summary>
        public override bool CanRouteInsideShell()
        {
            if (MainEntranceDoor != null)
            {
                NonAnimatedDoor nonAnimatedDoor = MainEntranceDoor as NonAnimatedDoor;
                if (nonAnimatedDoor != null)
                {
                    return nonAnimatedDoor.IsOpen;
                }
                else
                {
                    return MainEntranceDoor.IsLocked == false;
                }
            }
            else
            {
                return false;
            }
        }

        public override void OnHandToolPlacement()
        {
            CommonDoor entranceDoor = MainEntranceDoor;

            base.OnHandToolPlacement();
        }

        public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
        {
            if (objectToPlaceInSlot is CommonDoor)
            {
                checks.IgnoreSlotPlacementFlags = true;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Same 3-unit, π/2-radian cone in front of the door as the hybrid shell, falling back to
        /// routing to the lot.
        /// </summary>
        public override Route GetRouteToShell(Sim actor)
        {
            Route route = actor.CreateRoute();
            if (MainEntranceDoor != null)
            {
                RadialRangeDestination rrd = new RadialRangeDestination();
                rrd.mCenterPoint = MainEntranceDoor.Position;
                rrd.mConeVector = MainEntranceDoor.ForwardVector;
                rrd.mfConeAngle = (float)(Math.PI / 2);
                rrd.mfMaxRadius = 3.0f;
                rrd.mTargetObject = MainEntranceDoor;
                route.AddDestination(rrd);
                route.Plan();
            }
            else
            {
                LotCurrent.PlanToLot(route);
            }
            return route;
        }

        public override bool RouteInsideShell(Sim actor)
        {
            return (MainEntranceDoor != null && MainEntranceDoor.RouteThroughDoor(actor));
        }

        protected void SetBasementCulling(bool isVisible)
        {
            LotCurrent.UpdateVisibility();
        }
    }
}
