/*
 * A sliding shell door that cannot be picked up, counts as being in a public residential room, and
 * drives its animation through its own state machine rather than the base door's. SacsRequest
 * builds the client on first need and keeps it in mSmcDoor. Each request resets the rig's door
 * type before asking for the named state.
 */
using System;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Abstracts
{
    #region DoorSlidingBuildableShell
    public abstract class DoorSlidingBuildableShell : DoorSliding, IAmNotAFrontDoor
    {
        public override bool HandToolAllowUserPickup()
        {
            return false;
        }

        public override bool IsInPublicResidentialRoom
        {
            get
            {
                return true;
            }
        }

        protected override StateMachineClient AcquireStateMachineClient()
        {
            // Skips the base acquisition so that the doorDoubleSliding machine is used with this
            // shell's actor and door type.
            StateMachineClient client = null;
            try
            {
                client = StateMachineClient.Acquire(ObjectId, "doorDoubleSliding", AnimationPriority.kAPDefault, false);
            }
            catch (Exception ex)
            {
                // Reset exceptions must keep unwinding. Any other failure just yields no client,
                // which SacsRequest turns into a false result.
                if (ex is ResetException)
                {
                    throw;
                }
                else
                {
                    return null;
                }
            }

            if (client != null)
            {
                client.UseActorBridgeOrigins = false;
                client.SetActor("door", this);
                client.SetParameter("doorType", "shellDoor2x1EP11_rig");
                // The Enable state is entered once here, before SacsRequest asks for any other
                // state.
                client.EnterState("door", "Enable");
            }
            return client;
        }

        protected override bool SacsRequest(uint doorIndex, CommonDoor.tSide doorSide, string statePrefix) 
        {
            if (mSmcDoor == null)
            {
                mSmcDoor = AcquireStateMachineClient();
            }

            if (mSmcDoor != null)
            {
                mSmcDoor.SetParameter("doorType", "shellDoor2x1EP11_rig");
                // The requested state is named by the caller's prefix, and the call returns true
                // once the request is made.
                mSmcDoor.RequestState(false, "door", statePrefix);
                return true;
            }

            return false; 
        }
    }
    #endregion
}
