/*
 * Answers room-adjacency questions for a room-linking object, such as a door, by asking
 * World.GetDoorRooms which room ids are joined at this object's ObjectId. ConnectsToRoom scans the
 * full returned list. GetAdjoiningRoom and GetRoomIdContainingFrontTile instead use
 * GetRoomConnections, which always yields exactly two ids. Overloads without an eRoomDefinition
 * use PhysicallyConnectedRoom.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class RoomConnectionObject : GameObject, INotHauntable, ICantBeStruckByLightning, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        /// <summary>
        /// This property determines if the object is considered to be outdoors.
        /// </summary>
        public override bool IsOutside
        {
            get
            {
                // The object counts as outside only when room id 0 is among its physically
                // connected rooms.
                return ConnectsToRoom(0);
            }
        }

        public bool ConnectsToRoom(int roomId)
        {
            return ConnectsToRoom(roomId, eRoomDefinition.PhysicallyConnectedRoom);
        }

        public bool ConnectsToRoom(int roomId, eRoomDefinition roomDef)
        {
            int[] roomConnections = World.GetDoorRooms(ObjectId, roomDef);
            // Every returned id is checked, not just the first two, so a match beyond index 1
            // still counts; an empty result gives false.
            foreach (int roomConnection in roomConnections)
            {
                if (roomConnection == roomId)
                {
                    return true;
                }
            }
            return false;
        }

        public int GetAdjoiningRoom(int roomId)
        {
            return GetAdjoiningRoom(roomId, eRoomDefinition.PhysicallyConnectedRoom);
        }

        public int GetAdjoiningRoom(int roomId, eRoomDefinition roomDef)
        {
            // This stays 36863 when roomId matches neither of the two connections, including when
            // both slots hold that fallback. Example: with connections {4, 9}, roomId 9 returns 4.
            int adjoiningId = 36863;
            int[] roomConnections = GetRoomConnections(roomDef);
            if (roomConnections.Length >= 2)
            {
                if (roomConnections[0] == roomId)
                {
                    adjoiningId = roomConnections[1];
                }
                else if (roomConnections[1] == roomId)
                {
                    adjoiningId = roomConnections[0];
                }
            }
            return adjoiningId;
        }

        public int[] GetRoomConnections()
        {
            return GetRoomConnections(eRoomDefinition.PhysicallyConnectedRoom);
        }

        public int[] GetRoomConnections(eRoomDefinition roomDef)
        {
            int[] connectingRoomIds = World.GetDoorRooms(ObjectId, roomDef);
            // The result is normalized to exactly two entries. Fewer than two becomes {36863,
            // 36863}, so a lone real room is dropped; more than two keeps only the first two.
            if (connectingRoomIds.Length < 2)
            {
                connectingRoomIds = new int[2];
                connectingRoomIds[0] = 36863;
                connectingRoomIds[1] = 36863;
            }
            else if (connectingRoomIds.Length > 2)
            {
                connectingRoomIds = new int[] { connectingRoomIds[0], connectingRoomIds[1] };
            }
            return connectingRoomIds;
        }

        /// <summary>
        /// This method returns the roomId of the room that contains the front tile.
        /// </summary>
        /// <returns>roomId of room containing door front</returns>
        public int GetRoomIdContainingFrontTile()
        {
            int[] roomConnections = GetRoomConnections();

            // Index 0 is taken as the front-tile room; it is 36863 when the object links fewer
            // than two rooms.
            int exteriorRoomId = roomConnections[0];

            return exteriorRoomId;
        }
    }
}
