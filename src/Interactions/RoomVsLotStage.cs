using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Interactions
{
    /// <summary>
    /// A helper for Sims to get objects that are both on their lot and in the specified
    /// room.
    /// 
    /// Loads all the objects of the given type from the lot and whittles down as objects
    /// are found.
    /// 
    /// Use RoomVsLotStage.
    /// </summary>
    [Persistable]
    public class RoomVsLotStageHelper<T> where T : class, IGameObject
    {
        private Sim mActor;
        private int mRoomId;
        /// <summary>A list of objects that still need to be interacted with</summary>
        private List<T> mObjects = new List<T>();

        /// <summary>A list of objects that have already been interacted with</summary>
        private List<T> mIgnored = new List<T>();

        private GlobalFunctions.FindObjectValidityTest mValidityTest;

        private RoomVsLotStageHelper() { }

        /// <summary>
        /// Collects every matching object on the target's lot up front; the list is never pruned,
        /// finished objects go into mIgnored.
        /// </summary>
        public RoomVsLotStageHelper(Sim actor, T target, int roomId, Predicate<T> predicate)
        {
            mActor = actor;
            mRoomId = roomId;
            mObjects.AddRange(target.LotCurrent.GetObjects<T>(predicate));
        }

        public RoomVsLotStageHelper(Sim actor, T target, int roomId, Predicate<T> predicate, GlobalFunctions.FindObjectValidityTest validityTest)
            : this(actor, target, roomId, predicate)
        {
            mValidityTest = validityTest;
        }

        /// <summary>
        /// Same as the other overloads but takes the lot directly when there is no target object.
        /// </summary>
        public RoomVsLotStageHelper(Sim actor, Lot currentLot, int roomId, Predicate<T> predicate, GlobalFunctions.FindObjectValidityTest validityTest)
        {
            mValidityTest = validityTest;
            mActor = actor;
            mRoomId = roomId;
            mObjects.AddRange(currentLot.GetObjects<T>(predicate));
        }

        /// <summary>
        /// Get the next closest object to the Sim and mark it as already interacted with.
        /// </summary>
        /// <param name="searchAllRooms">True to search for objects in every room</param>
        /// <returns>An object or null if there are no objects left that can be found by the Sim</returns>
        public T GetNext(bool searchAllRooms)
        {
            // Null is added to mIgnored too when nothing is left, so repeated calls at the end add
            // more null entries.
            T next = GlobalFunctions.GetClosestObject<T>(mObjects, mActor, true, searchAllRooms, false, mRoomId, mIgnored, mValidityTest);
            mIgnored.Add(next);
            return next;
        }

        /// <summary>
        /// Returns the completion percentage based on if the Sim is done in the current room.
        /// 
        /// This is applicable for the Living Room stage in the Make Friends interaction and the
        /// Bath in the Bath interaction.
        /// </summary>
        public float IsDoneInRoom(InteractionInstance ii)
        {
            // Looks only in mRoomId, so the room stage ends while objects may still remain
            // elsewhere on the lot.
            T next = GlobalFunctions.GetClosestObject<T>(mObjects, mActor, true, false, false, mRoomId, mIgnored, mValidityTest);
            return (next == null) ? 1.0f : 0.0f;
        }

        /// <summary>
        /// Returns the completion percentage based on if the Sim is done on the lot i.e. 
        /// no more objects exist for them to interact with.
        /// </summary>
        public float IsDoneOnLot(InteractionInstance ii)
        {
            // We can't just delete ignored objects here because the delete will occurr on the wrong room i.e.
            // we will delete from the room of the last object and not from the room of the Sim when they
            // actually entered this function.  (And we need to use the Sim's room because on some lots
            // game objects don't respond correctly to GetInRoom.)
            T next = GlobalFunctions.GetClosestObject<T>(mObjects, mActor, true, true, false, mRoomId, mIgnored, mValidityTest);
            // Returns 1 only when no unvisited, valid object is left anywhere on the lot.
            return (next == null) ? 1.0f : 0.0f;
        }
    }

    /// <summary>
    /// Supports determining when a Sims is done with all the objects of a cetain type they are planning to
    /// interact with in a given room and when they are finally done everywhere.
    /// 
    /// Use RoomVsLotStageHelper to manage the state of searching for objects.
    /// </summary>
    public class RoomVsLotStage<T> : SimpleStage where T : class, IGameObject
    {
        private const float kTimeToCompletion = 10f;

        private RoomVsLotStageHelper<T> mHelper;
        private bool mShouldSearchAllRooms;
        public bool ShouldSearchAllRooms
        {
            get { return mShouldSearchAllRooms; }
        }

        private RoomVsLotStage() {}

        /// <summary>
        /// The completion test replaces the fixed ten minutes; progress jumps straight from 0 to 1.
        /// </summary>
        public RoomVsLotStage(string name, bool shouldSearchAllRooms, RoomVsLotStageHelper<T> helper)
            : base(name, kTimeToCompletion, null, false /*showCompletionTime*/, true /*selectable*/, false)
        {
            mHelper = helper;
            mShouldSearchAllRooms = shouldSearchAllRooms;
            // The room test is the default and is replaced by the lot test when every room is
            // searched.
            mCompletionTest = new CompletionTest(helper.IsDoneInRoom);
            if (mShouldSearchAllRooms)
            {
                mCompletionTest = new CompletionTest(helper.IsDoneOnLot);
            }
        }

        public T GetNext()
        {
            return mHelper.GetNext(mShouldSearchAllRooms);
        }

        // Custom ring bell for spread compliments when done everywhere in the house.
        static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_ringbell");
        public override ResourceKey GetIconKey()
        {
            if (mShouldSearchAllRooms)
            {
                // Only the lot-wide stage shows the ring bell icon; the room stage keeps the base
                // icon.
                return new ResourceKey(kIconNameHash, 0x2F7D0004, 0x00);
            }
            else
            {
                return base.GetIconKey();
            }
        }
    }
}
