/*
 * Turns the object into a two-sided portal that Sims climb onto and off by adding a
 * PlatformPortalComponent at startup and hiding the object as a system object. A caller first
 * plans a route to the outside slot (CreateGetUpRoute) or to the inside slot (CreateGetDownRoute),
 * then calls GetUp or GetDown. Those snap the Sim to the starting slot, place a temporary jig past
 * the target slot and play the PlatformGetUpDown state machine, whose events make a
 * PlatformSnapHandler move the Sim onto the target slot. Room and opening queries use the first
 * non-None slot of the outside and inside slot groups.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Core
{
    public class Platform : GameObject, IPortalConnectionObject, INotHauntable
    {
        /// <summary>
        /// Distances along a slot's forward vector by which CreateWorldJigForSlot moves the jig
        /// past the slot: 0.22 for outside (ground) slots and 0.18 for inside (platform) slots.
        /// </summary>
        static float kSlotOffsetToEdgeOutside = 0.22f; 
        static float kSlotOffsetToEdgeInside = 0.18f; 


        public Platform()
        {
        }


        /// <summary>
        /// Cast of PortalComponent, so it yields null when that component is absent or is of
        /// another type.
        /// </summary>
        public PlatformPortalComponent PlatformPortalComponent
        {
            get
            {
                return PortalComponent as PlatformPortalComponent;
            }
        }


        public override void OnStartup()
        {
            base.OnStartup();

            // Every route and slot-group lookup below goes through this component.
            AddComponent<PlatformPortalComponent>();

            // Platforms are done with system objects.  This is so they behave consistently in terms of going in and out of buildmode.  In buildmode, objects can turn visual systems off.
            // This allows them to persist between buildmode and gameplay modes and still work.
            SetHiddenFlags(HiddenFlags.System);
        }


        /// <summary>
        /// Scans only the platforms on the lot containing worldPos and keeps the one with the
        /// smallest squared distance, which ranks candidates the same as true distance without a
        /// square root. Returns null when the point is on no lot or the lot has no platform; on a
        /// tie the first candidate found is kept because the comparison is strict.
        /// </summary>
        public static Platform GetPlatformNearestPoint(Vector3 worldPos)
        {

            LotLocation llPos = new LotLocation();
            ulong lotId = World.GetLotLocation(worldPos, ref llPos);
            Lot lot = LotManager.GetLot(lotId);

            Platform platformObj = null;
            if (lot != null)
            {
                float displacement = Single.MaxValue;

                foreach (Platform platformCandidate in lot.GetObjects<Platform>())
                {
                    float candidateDisplacement = (platformCandidate.Position - worldPos).LengthSqr();
                    if (candidateDisplacement < displacement)
                    {
                        platformObj = platformCandidate;
                        displacement = candidateDisplacement;
                    }
                }
            }

            return platformObj;
        }

        /// <summary>
        /// Builds a route through the portal component that ends at the outside slot, where GetUp
        /// snaps the Sim to begin; ExitReasonsInterrupt is cleared so no exit reason is set to
        /// interrupt the route.
        /// </summary>
        public Route CreateGetUpRoute(Sim s, Slot outsideSlot)
        {
            Route route = PlatformPortalComponent.ComponentCreateRoute(s);
            route.ExitReasonsInterrupt = 0;
            route.PlanToSlot(this, outsideSlot, true);
            return route;
        }

        /// <summary>
        /// Returns true only when a state machine was acquired and ValidatePlatform accepts the
        /// platform after the animation; the finally block releases the state machine and the jig
        /// even if the animation throws.
        /// </summary>
        public bool GetUp(Sim s, Slot outsideSlot, Slot insideSlot)
        {
            bool success = false;

            // By default, we assume that the outsideSlot is a valid transit point on the ground.
            s.SnapToSlot(this, outsideSlot, s.SimDescription.AgeGenderSpecies, false);

            StateMachineClient smc = this.GetStateMachine(s);
            if (smc != null)
            {
                smc.EnableSynchronousEventSupport = true;

                // The jig, 0.18 past the inside slot, is the "world" actor the animation plays
                // against, and the finally block destroys it.
                IGameObject platformWorldTemp = this.CreateWorldJigForSlot(insideSlot, true);
                try
                {
                    smc.SetActor("x", s);
                    smc.SetActor("world", platformWorldTemp);

                    Vector3 snapToPos = this.GetPositionOfSlot(insideSlot, s.SimDescription.AgeGenderSpecies, true);
                    // Clears other Sims away from the inside slot position before the climb.
                    s.PushSims(snapToPos, 1f, true);
                    s.LookAtManager.DisableLookAts();

                    // The configure call must run before RequestState because it registers the
                    // event 101 snap handler that has to be in place while the GetUp state plays.
                    smc.EnterState("x", "Enter");
                    string state = this.GetStateAndConfigureSMCForSimEnteringPlatform(s, smc, insideSlot, outsideSlot);
                    smc.RequestState("x", state);
                    smc.RequestState("x", "Exit");

                    // The platform may have been destroyed while the animation played; look-ats
                    // are re-enabled only when a usable platform remains.
                    if (this.ValidatePlatform(s, ref outsideSlot, ref insideSlot))
                    {
                        s.LookAtManager.EnableLookAts();
                        success = true;
                    }
                }
                finally
                {
                    smc.Dispose();
                    ((IScriptObject)platformWorldTemp).Destroy();
                }
            }

            return success;
        }

        /// <summary>
        /// Returns true at once for a live platform. For a destroyed one it locks a routing lane on
        /// the platform nearest the Sim, rewrites the slots from that lane (index 0 outside, 1
        /// inside) and adds the Sim to that platform's use list once. With no platform nearby the
        /// Sim is reset and false is returned; false is also returned when the lane cannot be
        /// locked or read.
        /// </summary>
        private bool ValidatePlatform(Sim s, ref Slot outsideSlot, ref Slot insideSlot)
        {
            // Check for validity during the GetUp in case the platform was destroyed.
            if (this.HasBeenDestroyed)
            {
                Platform replacementPlatform = Platform.GetPlatformNearestPoint(s.Position);
                if (replacementPlatform == null)
                {
                    // There is no valid platform for the sim to use, so reset so we can avoid a NREX.
                    s.SetObjectToReset();
                    return false;
                }
                else
                {
                    bool destroyed;
                    PortalComponent.LaneInfo activeLaneInfo;
                    if (replacementPlatform.PortalComponent.LockRoutingLane(s, this.GetPositionOfSlot(outsideSlot), false, 0, out destroyed) &&
                        replacementPlatform.PortalComponent.GetLaneInfo(s, out activeLaneInfo))
                    {
                        outsideSlot = activeLaneInfo.mLaneSlots[0];
                        insideSlot = activeLaneInfo.mLaneSlots[1];

                        if (!replacementPlatform.IsActorUsingMe(s))
                        {
                            replacementPlatform.AddToUseList(s);
                        }

                        return true;
                    }
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Works like GetUp in the other direction: it snaps the Sim to the inside slot and plays
        /// GetDown against a jig 0.22 past the outside slot. It returns false only when no state
        /// machine could be acquired.
        /// </summary>
        public bool GetDown(Sim s, Slot insideSlot, Slot outsideSlot)
        {
            
            // By default, we assume that the insideSlot is on the platform.
            s.SnapToSlot(this, insideSlot, s.SimDescription.AgeGenderSpecies, false);

            StateMachineClient smc = this.GetStateMachine(s);
            if (smc != null)
            {
                smc.EnableSynchronousEventSupport = true;

                IGameObject platformWorldTemp = this.CreateWorldJigForSlot(outsideSlot, false);

                smc.SetActor("x", s);
                smc.SetActor("world", platformWorldTemp);
                
                // Clears other Sims around both the outside landing position and the inside
                // starting position.
                s.PushSims(GetPositionOfSlot(outsideSlot, s.SimDescription.AgeGenderSpecies, true), 0.6f, true);
                s.PushSims(GetPositionOfSlot(insideSlot, s.SimDescription.AgeGenderSpecies, false), 1.0f, true);
                s.LookAtManager.DisableLookAts();

                smc.EnterState("x", "Enter");
                // This must run before RequestState so that the handlers for events 102 and 103
                // are in place when GetDown plays.
                string state = this.GetStateAndConfigureSMCForSimExitingPlatform(s, smc, insideSlot, outsideSlot);
                smc.RequestState("x", state);
                smc.RequestState("x", "Exit");
                smc.Dispose();

                s.LookAtManager.EnableLookAts();
                ((IScriptObject)platformWorldTemp).Destroy();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Route to the inside slot, where GetDown snaps the Sim to begin; it is built the same way
        /// as the get-up route.
        /// </summary>
        public Route CreateGetDownRoute(Sim s, Slot insideSlot)
        {
            Route route = PlatformPortalComponent.ComponentCreateRoute(s);
            route.ExitReasonsInterrupt = 0;
            route.PlanToSlot(this, insideSlot, true);
            return route;
        }


        /// <summary>
        /// Creates a system-hidden SocialJigOnePerson that faces along the slot's forward vector
        /// and sits past the slot by the inside or outside distance. For example, a slot at (2, 0,
        /// 5) with forward (0, 0, 1) puts an inside jig at (2, 0, 5.18) and an outside jig at (2,
        /// 0, 5.22). The caller owns the returned object and must destroy it.
        /// </summary>
        protected IGameObject CreateWorldJigForSlot(Slot targetSlot, bool bInside)
        {
            IGameObject worldToCreate = GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson");
            worldToCreate.SetHiddenFlags(HiddenFlags.System);
            Matrix44 mat44 = this.GetMatrixOfSlot(targetSlot);
            Vector3 forwardVect = mat44.at.V3;

            float offsetToEdge = bInside ? kSlotOffsetToEdgeInside : kSlotOffsetToEdgeOutside;
            Vector3 pos = mat44.pos.V3 + forwardVect * offsetToEdge;
            worldToCreate.SetPosition(pos);
            worldToCreate.SetForward(forwardVect);


            worldToCreate.AddToWorld();

            return worldToCreate;
        }

        /// <summary>
        /// Registers this platform's portals with the routing system by object id.
        /// </summary>
        public void AddPlatformPortalsCallback()
        {
            Route.AddPlatformPortals(this.ObjectId);
        }

        /// <summary>
        /// Acquires a new PlatformGetUpDown client for the Sim on each call; GetUp and GetDown
        /// dispose it and treat null as failure.
        /// </summary>
        public StateMachineClient GetStateMachine(Sim s)
        {
            StateMachineClient smc = StateMachineClient.Acquire(s, "PlatformGetUpDown");
            
            return smc;
        }

        /// <summary>
        /// The target is the inside slot, with the Sim facing opposite the slot's forward vector in
        /// its default standing pose. The handler fires once on event 101, and the method always
        /// returns the state name GetUp.
        /// </summary>
        public string GetStateAndConfigureSMCForSimEnteringPlatform(Sim s, StateMachineClient smc, 
            Slot insideSlot, Slot outsideSlot)
        {
            Vector3 pos = this.GetPositionOfSlot(insideSlot, s.SimDescription.AgeGenderSpecies, true);
            Vector3 forward = this.GetForwardOfSlot(insideSlot);
            Platform.PlatformSnapHandler smchandler = new Platform.PlatformSnapHandler(s, pos, -forward, 
                s.GetDefaultPoseResourceKey(s.Standing));
            smc.AddSynchronousOneShotScriptEventHandler(101U, new SacsEventHandler(smchandler.SacsEventHandler));

            return "GetUp";
        }

        /// <summary>
        /// The target is the outside slot, with the stored forward vector along the slot's forward.
        /// Handlers are registered for events 102 and 103, but the snap handler moves the Sim only
        /// on 103, where it faces the Sim along the negated forward.
        /// </summary>
        public string GetStateAndConfigureSMCForSimExitingPlatform(Sim s, StateMachineClient smc, 
            Slot insideSlot, Slot outsideSlot)
        {
            Vector3 pos = this.GetPositionOfSlot(outsideSlot, s.SimDescription.AgeGenderSpecies, true);
            Vector3 forward= this.GetForwardOfSlot(outsideSlot);
            Platform.PlatformSnapHandler smchandler = new Platform.PlatformSnapHandler(s, pos, forward, 
                s.GetDefaultPoseResourceKey(s.Standing));
            smc.AddSynchronousOneShotScriptEventHandler(102U, new SacsEventHandler(smchandler.SacsEventHandler));
            smc.AddSynchronousOneShotScriptEventHandler(103U, new SacsEventHandler(smchandler.SacsEventHandler));

            return "GetDown";
        }

        /// <summary>
        /// Returns the first slot in the group that is not Slot.None, or Slot.None when the group
        /// is empty or holds no such slot.
        /// </summary>
        private Slot GetValidSlotFromGroupSide(PlatformPortalComponent.RoutingSlotGroupSide groupSide)
        {
            foreach (Slot s in PlatformPortalComponent.GetRoutingSlotsForGroupSide(groupSide))
            {
                if (s != Slot.None)
                {
                    return s;
                }
            }
            return Slot.None;
        }

        /// <summary>
        /// Returns the room on the other side from roomId. With outside room 3 and inside room 7,
        /// roomId 3 gives 7, while 7 or any other id gives 3. When there is no outside slot, 36863
        /// is used as the outside room id, so only a roomId equal to it reaches the inside lookup.
        /// </summary>
        public int GetAdjoiningRoom(int roomId)
        {
            int outideRoomId = 36863;
            Slot outsideSlot = GetValidSlotFromGroupSide(PlatformPortalComponent.RoutingSlotGroupSide.Outside);
            if (outsideSlot != Slot.None)
            {
                outideRoomId = GetRoomIdOfSlot(outsideSlot);
            }

            if (roomId == outideRoomId)
            {
                Slot insideSlot = GetValidSlotFromGroupSide(PlatformPortalComponent.RoutingSlotGroupSide.Inside);
                if (insideSlot != Slot.None)
                {
                    return GetRoomIdOfSlot(insideSlot);
                }
            }
            return outideRoomId;
        }

        /// <summary>
        /// Yields [outside room, inside room], or an empty array when either side has no slot, so
        /// callers never get a one-sided connection.
        /// </summary>
        public int[] GetRoomConnections()
        {
            Slot outsideSlot = GetValidSlotFromGroupSide(PlatformPortalComponent.RoutingSlotGroupSide.Outside);
            if (outsideSlot == Slot.None)
            {
                return new int[0];
            }
            Slot insideSlot = GetValidSlotFromGroupSide(PlatformPortalComponent.RoutingSlotGroupSide.Inside);
            if (insideSlot == Slot.None)
            {
                return new int[0];
            }
            return new int[] {GetRoomIdOfSlot(outsideSlot), GetRoomIdOfSlot(insideSlot)};
        }

        /// <summary>
        /// Pairs the slots the same way as GetRoomConnections but returns their world positions,
        /// outside first.
        /// </summary>
        public Vector3[] GetPortalOpenings()
        {
            Slot outsideSlot = GetValidSlotFromGroupSide(PlatformPortalComponent.RoutingSlotGroupSide.Outside);
            if (outsideSlot == Slot.None)
            {
                return new Vector3[0];
            }
            Slot insideSlot = GetValidSlotFromGroupSide(PlatformPortalComponent.RoutingSlotGroupSide.Inside);
            if (insideSlot == Slot.None)
            {
                return new Vector3[0];
            }
            return new Vector3[] {GetSlotPosition(outsideSlot), GetSlotPosition(insideSlot)};
        }

        /// <summary>
        /// Room ids are ignored: Sims that are toddlers or younger and deer get DoorRestriction,
        /// and every other actor passes.
        /// </summary>
        public PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
        {
            if (actor.SimDescription.ToddlerOrBelow || actor.IsDeer)
            {
                return PortalRestriction.DoorRestriction;
            }
            else
            {
                return PortalRestriction.None;
            }
        }


        /// <summary>
        /// Persistable event target that holds a Sim by object id rather than by reference,
        /// together with the position, the forward vector and an optional pose to apply when the
        /// state machine fires an event.
        /// </summary>
        [Persistable]
        protected class PlatformSnapHandler
        {
            PlatformSnapHandler()
            {
            }

            /// <summary>
            /// Without a pose key mbPoseValid stays false, so a snap moves and turns the Sim but
            /// plays no pose.
            /// </summary>
            public PlatformSnapHandler(Sim s, Vector3 position, Vector3 forward)
            {
                if (s != null)
                {
                    mSimGuid = s.ObjectId;
                }
                else
                {
                    mSimGuid = ObjectGuid.InvalidObjectGuid;
                }
                mPosition = position;
                mForward = forward;
            }

            public PlatformSnapHandler(Sim s, Vector3 position, Vector3 forward, ResourceKey poseKey)
            {
                if (s != null)
                {
                    mSimGuid = s.ObjectId;
                }
                else
                {
                    mSimGuid = ObjectGuid.InvalidObjectGuid;
                }
                mPosition = position;
                mForward = forward;
                mbPoseValid = true;
                mPoseKey = poseKey;
            }

            /// <summary>
            /// Looks the Sim up again on every call, so a Sim that no longer exists is skipped.
            /// Event 101 faces the stored forward, 103 faces its negation, and any other id moves
            /// nothing. Snapped is set in every case, including when the Sim is missing.
            /// </summary>
            public void SacsEventHandler(StateMachineClient smc, IEvent evt)
            {
                Sim s = GetObject<Sim>(mSimGuid);

                if (s != null)
                {
                    switch (evt.EventId)
                    {
                        case 101:
                            s.SetPosition(mPosition);
                            s.SetForward(mForward);
                            if (mbPoseValid)
                            {
                                Animation.PlayAnimation(s.ObjectId, 10000u, mPoseKey); 
                            }
                            break;

                        case 103: 
                            s.SetPosition(mPosition);
                            s.SetForward(-mForward);
                            if (mbPoseValid)
                            {
                                Animation.PlayAnimation(s.ObjectId, 10000u, mPoseKey);
                            }
                            break;
                    }
                }

                this.Snapped = true;
            }

            ResourceKey mPoseKey;
            ObjectGuid mSimGuid;
            Vector3 mPosition;
            Vector3 mForward;
            bool mbPoseValid;
            public bool Snapped;
        }
    }
}
