/*
 * Carries one door event. It is either a sim routing through a door, built from the world's
 * routing event arguments, or an event of a given type with no sender or door. The creator
 * supplies a local index, which stays settable, and IsSameAs matches events without regard to that
 * index or the door side.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    #region DoorEvent

    public class DoorEvent : IDisposable
    {
        /// <summary>
        /// Index given by the creator; it plays no part in IsSameAs.
        /// </summary>
        uint mLocalIndex;

        #region Types
        public enum tEventType : uint
        {
            EventUndefined,
            EventRoutingThroughDoor,
            EventLockDoor,
            MaxEventType
        }
        #endregion

        ObjectGuid mSenderObjId;
        ObjectGuid mDoorObjId;
        uint mDoorIndex;
        uint mDoorSide;
        tEventType mType;

        #region Properties
        public tEventType EventType
        {
            get
            {
                return mType;
            }
        }

        /// <summary>
        /// Returns the same value as DoorObjId.
        /// </summary>
        public ObjectGuid ObjectID
        {
            get
            {
                return mDoorObjId;
            }
        }

        /// <summary>
        /// Despite its name, this returns the door side, which the routing constructor copies from
        /// DoorData.
        /// </summary>
        public uint Data
        {
            get
            {
                return mDoorSide;
            }
        }


        public uint EventIndex
        {
            get
            {
                return mLocalIndex;
            }
            set
            {
                mLocalIndex = value;
            }
        }

        public ObjectGuid SenderObjId
        {
            get
            {
                return mSenderObjId;
            }
            set
            {
                mSenderObjId = value;
            }
        }

        public ObjectGuid DoorObjId
        {
            get
            {
                return mDoorObjId;
            }
            set
            {
                mDoorObjId = value;
            }
        }

        public uint DoorSide
        {
            get
            {
                return mDoorSide;
            }
            set
            {
                mDoorSide = value;
            }
        }

        public uint DoorIndex
        {
            get
            {
                return mDoorIndex;
            }
            set
            {
                mDoorIndex = value;
            }
        }

        public tEventType Type
        {
            get
            {
                return mType;
            }
        }
        #endregion

        public DoorEvent(World.DoorRoutingEventArgs evArg, uint index)
        {
            mSenderObjId = evArg.SimObjId;
            mDoorObjId = evArg.DoorObjId;
            // The routing arguments' DoorData becomes the side, and this constructor sets the leaf
            // index to 0.
            mDoorSide = evArg.DoorData;
            mLocalIndex = index;
            mType = DoorEvent.tEventType.EventRoutingThroughDoor;
            mDoorIndex = 0u;
        }

        public DoorEvent(DoorEvent.tEventType type, uint index)
        {
            // Typed events start with invalid sender and door ids, side 0 and leaf 0; callers can
            // fill these in through the properties.
            mSenderObjId = ObjectGuid.InvalidObjectGuid; ;
            mDoorObjId = ObjectGuid.InvalidObjectGuid; ;
            mDoorSide = 0u;
            mLocalIndex = index;
            mType = type;
            mDoorIndex = 0u;
        }

        public void Dispose()
        {
        }

        public bool IsSameAs(DoorEvent b)
        {
            // Two events match on type, sender and door alone. A routing event for the same sim
            // and door but another side or index therefore counts as the same.
            return mType == b.mType && mSenderObjId == b.mSenderObjId && mDoorObjId == b.mDoorObjId;
        }
    }
    #endregion
}
