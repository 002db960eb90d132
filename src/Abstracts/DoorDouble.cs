/*
 * Base for doors with two leaves, indexed 0 and 1, whose states are tracked in a local array.
 * ToOpen and ToClose check the index, ask CanOpen or CanClose, run the base Open or Close, and
 * only then record the new state. Derived CanOpen rules, such as the sliding doors' all-closed
 * check, therefore read the states that earlier calls left behind. Routing and fire positions come
 * from the front and rear slots of both leaves.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    #region DoorDouble

    public abstract class DoorDouble : Door
    {
        /// <summary>
        /// One state per leaf, both starting Closed; the array length bounds every index check
        /// below.
        /// </summary>
        protected Door.tState[] mDoorStates = new Door.tState[]{ tState.Closed, tState.Closed };

        public DoorDouble()
        {
        }

        public override Vector3[] GetPortalOpenings()
        {
            // The order is leaf 0 front, leaf 0 rear, leaf 1 front, leaf 1 rear.
            return new Vector3[4]
	        {
	            GetSlotPosition(RoutingSlots.Door0_Front), 
	            GetSlotPosition(RoutingSlots.Door0_Rear), 
	            GetSlotPosition(RoutingSlots.Door1_Front), 
	            GetSlotPosition(RoutingSlots.Door1_Rear)
	        };
        }

        protected override string LockingVfxName
        {
            get
            {
                return "ep1DoubleDoorUnlock";
            }
        }

        protected override StateMachineClient AcquireStateMachineClient()
        {
            StateMachineClient stateMachineClient = base.AcquireStateMachineClient();
            if (stateMachineClient != null)
            {
                stateMachineClient.SetParameter("doorType", "doorDouble");
            }

            return stateMachineClient;
        }

        /// <summary>
        /// Returns false only for an index past the array or when Open fails. When CanOpen refuses,
        /// for instance on a locked leaf, nothing is animated or recorded and the result is still
        /// true.
        /// </summary>
        public override bool ToOpen(ObjectGuid approachingSim, uint doorIndex, CommonDoor.tSide doorSide)
        {
            if ((doorIndex < mDoorStates.Length) && (doorIndex >= 0))
            {
                if (CanOpen(doorIndex, approachingSim))
                {
                    if (Open(doorIndex, doorSide))
                    {
                        SetDoorState(doorIndex, tState.Opened);
                        return true;
                    }
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors ToOpen: a leaf that is already Closed is skipped with a true result, and the
        /// state becomes Closed only after Close succeeds.
        /// </summary>
        public override bool ToClose(ObjectGuid approachingSim, uint doorIndex, CommonDoor.tSide doorSide)
        {
            if ((doorIndex < mDoorStates.Length) && (doorIndex >= 0))
            {
                if (CanClose(doorIndex, approachingSim))
                {
                    if (Close(doorIndex, doorSide))
                    {
                        SetDoorState(doorIndex, tState.Closed);
                        return true;
                    }
                    return false;
                }
                return true;
            }
            return false;
        }

        protected override bool CanOpen(uint doorIndex, ObjectGuid simId)
        {
            // A Locked leaf never opens, whatever the base check says.
            return ((mDoorStates[doorIndex] != tState.Locked) && base.CanOpen(doorIndex, simId));
        }

        protected override bool CanClose(uint doorIndex, ObjectGuid simId)
        {
            return ((mDoorStates[doorIndex] != tState.Closed) && base.CanClose(doorIndex, simId));
        }

        public override tState GetDoorState(uint doorIndex)
        {
            // Indexes past the array read as Closed.
            if (doorIndex < mDoorStates.Length)
            {
                return mDoorStates[doorIndex];
            }
            return tState.Closed;
        }

        protected override bool SetDoorState(uint doorIndex, tState newState)
        {
            if (doorIndex < mDoorStates.Length)
            {
                mDoorStates[doorIndex] = newState;
                return true;
            }
            return false;
        }

        public override Vector3[] GetFirePositions()
        {
            return new Vector3[]
	        { 
	            GetSlotPosition(RoutingSlots.Door0_Front), 
	            GetSlotPosition(RoutingSlots.Door0_Rear), 
	            GetSlotPosition(RoutingSlots.Door1_Front), 
	            GetSlotPosition(RoutingSlots.Door1_Rear)
	        };
        }

        public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
        {
            // Velvet ropes in this one slot are refused by any sliding door, including its
            // subclasses. Other double doors accept them with slot placement flags ignored.
            if ((objectToPlaceInSlot is IVelvetRopes2x1) && (slot == (Slot)0xA820F8A6))
            {
                if (this is DoorSliding)
                {
                    return false;
                }
                else
                {
                    checks.IgnoreSlotPlacementFlags = true;
                    return true;
                }
            }

            return base.HandToolAllowPlacementInSlot(objectToPlaceInSlot, slot, checks);
        }
    }
    #endregion
}
