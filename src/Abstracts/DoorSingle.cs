/*
 * A one-leaf door keeps the state of leaf 0 in one field. ToOpen and ToClose turn down any other
 * index, ask CanOpen or CanClose, then call the base Open or Close. When that call succeeds they
 * store the new state through SetDoorState, and the next CanOpen or CanClose check reads that
 * field.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class DoorSingle : Door
    {
        /// <summary>
        /// Starts as Closed. SetDoorState writes this field, and CanOpen and CanClose read it to
        /// block opening a locked door or closing a closed one.
        /// </summary>
        protected Door.tState mDoorState = tState.Closed;

        public DoorSingle()
        {
        }

        public override Vector3[] GetPortalOpenings()
        {
            // The front and rear routing slots of leaf 0 are the door's two openings, and
            // GetFirePositions returns the same points.
            return new Vector3[2]
            {
                GetSlotPosition(RoutingSlots.Door0_Front),
                GetSlotPosition(RoutingSlots.Door0_Rear)
            };
        }

        protected override string LockingVfxName
        {
            get { return "ep1SingleDoorUnlock"; }
        }

        protected override StateMachineClient AcquireStateMachineClient()
        {
            StateMachineClient stateMachineClient = base.AcquireStateMachineClient();
            if (stateMachineClient != null)
            {
                // The state machine is told this is a single door. A null client from the base is
                // returned as it is.
                stateMachineClient.SetParameter("doorType", "doorSingle");
            }
            return stateMachineClient;
        }

        public override bool ToOpen(ObjectGuid approachingSim, uint doorIndex, CommonDoor.tSide doorSide)
        {
            if (doorIndex != 0)
            {
                return false;
            }
            // When the door can't open, because it is locked or the base refuses, the method
            // returns true without opening. Only a failed Open returns false.
            if (!CanOpen(doorIndex, approachingSim))
            {
                return true;
            }
            if (Open(doorIndex, doorSide))
            {
                SetDoorState(doorIndex, tState.Opened);
                return true;
            }
            return false;
        }

        public override bool ToClose(ObjectGuid approachingSim, uint doorIndex, CommonDoor.tSide doorSide)
        {
            if (doorIndex != 0)
            {
                return false;
            }
            // Closing a door that is already closed returns true without calling Close.
            if (!CanClose(doorIndex, approachingSim))
            {
                return true;
            }
            if (Close(doorIndex, doorSide))
            {
                SetDoorState(doorIndex, tState.Closed);
                return true;
            }
            return false;
        }

        protected override bool CanOpen(uint doorIndex, ObjectGuid simId)
        {
            return mDoorState != tState.Locked && base.CanOpen(doorIndex, simId);
        }

        protected override bool CanClose(uint doorIndex, ObjectGuid simId)
        {
            return mDoorState != tState.Closed && base.CanClose(doorIndex, simId);
        }

        public override tState GetDoorState(uint doorIndex)
        {
            // Any index other than 0 reads as Closed.
            return doorIndex == 0 ? mDoorState : tState.Closed;
        }

        protected override bool SetDoorState(uint doorIndex, tState newState)
        {
            if (doorIndex != 0)
            {
                return false;
            }
            mDoorState = newState;
            return true;
        }

        public override Vector3[] GetFirePositions()
        {
            return GetPortalOpenings();
        }
    }
}
