// Stand-in for the engine's World: the loaded world as plain data the host sets (lots and their rooms, flat terrain,
// sea level, sun and moon), the per-object and per-tile state the gameplay hands it (hidden flags, opacity, puddles,
// leaves, burnt tiles...), the world events the gameplay listens to, and the search for a free spot to place an object.
using System;
using System.Collections.Generic;
using Sims3.SimIFace.CAS;

namespace Sims3.SimIFace
{
    public static class World
    {
        public enum eEditTypeHandTool
        {
            kFinish,
            kCancel,
            kDelete,
            kMoveInstance,
            kEditObjectStats,
            kRestockObject,
            kSendToMT,
            AfterMove,
            CMD_ABORT_READY_FOR_PLACEMENT,
            Cancel,
            ColorRecycled,
            ConfirmOrCancelEnded,
            Delete,
            Duplicated,
            Flipped,
            Folded,
            Linked,
            Recolor,
            Repaired,
            Rotate,
            Sold
        }

        public enum SurfaceClass
        {
            Default,
            Grass,
            Sand,
            Water,
            Floor
        }

        public class OnObjectPendingDestructionEventArgs : EventArgs
        {
            public ObjectGuid ObjectId;

            public OnObjectPendingDestructionEventArgs(ObjectGuid objectId)
            {
                ObjectId = objectId;
            }
        }

        public class OnFinishedLoadingSaveGameEventArgs : EventArgs
        {
            public int warnings;
        }

        public class LotLevelInfoChangeEventArgs : EventArgs
        {
            public ulong LotId;
            public int Level;

            public LotLevelInfoChangeEventArgs(ulong lotId)
                : this(lotId, 0)
            {
            }

            public LotLevelInfoChangeEventArgs(ulong lotId, int level)
            {
                LotId = lotId;
                Level = level;
            }
        }

        public class DoorRoutingEventArgs : EventArgs
        {
            public ObjectGuid DoorObjId;
            public ObjectGuid SimObjId;
            public uint DoorData;

            public DoorRoutingEventArgs(ObjectGuid doorId, ObjectGuid simId, uint doorData)
            {
                DoorObjId = doorId;
                SimObjId = simId;
                DoorData = doorData;
            }
        }

        public class HandToolEventArgs : EventArgs
        {
            public ObjectGuid ObjectId;

            public HandToolEventArgs(ObjectGuid objectId)
            {
                ObjectId = objectId;
            }
        }

        public class HandToolEditEventArgs : HandToolEventArgs
        {
            public eEditTypeHandTool EditType;

            public HandToolEditEventArgs(ObjectGuid objectId, eEditTypeHandTool editType)
                : base(objectId)
            {
                EditType = editType;
            }
        }

        public class HandToolPickupEventArgs : HandToolEventArgs
        {
            public ePickupTypeHandTool PickupType;

            public HandToolPickupEventArgs(ObjectGuid objectId, ePickupTypeHandTool pickupType)
                : base(objectId)
            {
                PickupType = pickupType;
            }
        }

        public class FamilyFundsMakeChangeEventArgs : EventArgs
        {
            public int Amount;

            public FamilyFundsMakeChangeEventArgs(int amount)
            {
                Amount = amount;
            }
        }

        public class FindGoodLocationParams
        {
            public Vector3 StartPosition;
            public FindGoodLocationBooleans BooleanConstraints;
            public ValidatePlacementDelegate PlacementCheckFunc;
            public int RequiredRoomID = -1;
            public float MaximumSearchRadius = 10f;
            public uint FacingMask;
            public int InitialSearchDirection = -1;
            public float OffsetScale = 1f;

            public FindGoodLocationParams(Vector3 startPosition)
            {
                StartPosition = startPosition;
            }

            public FindGoodLocationParams(Vector3 startPosition, FindGoodLocationBooleans constraints)
            {
                StartPosition = startPosition;
                BooleanConstraints = constraints;
            }
        }

        public delegate void HandToolEventHandler(object sender, HandToolEventArgs eventArgs);

        public delegate bool FamilyFundsMakeChangeEventHandler(object sender, FamilyFundsMakeChangeEventArgs args);

        public delegate int FamilyFundsQueryAvailableEventHandler(object sender, EventArgs args);

        private sealed class LotData
        {
            public ulong Id;
            public Vector3 Corner;
            public float Width;
            public float Depth;
            public LotType Type;
            public CommercialLotSubType CommercialSubType;
            public ResidentialLotSubType ResidentialSubType;
            public string Name = string.Empty;
            public string Description = string.Empty;
            public string NameKey = string.Empty;
            public string DescriptionKey = string.Empty;
            public string AddressKey = string.Empty;
            public string SaveFileName = string.Empty;
            public int EmptyWorth;
            public int Worth;
            public bool BuildBuyEnabled = true;
            public bool IsHouseboat;
            public ulong HouseboatParent;
            public readonly Dictionary<int, ObjectGuid> FrontDoors = new Dictionary<int, ObjectGuid>();
            public readonly List<Room> Rooms = new List<Room>();
            public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

            public bool Contains(Vector3 p)
            {
                return p.x >= Corner.x && p.x <= Corner.x + Width && p.z >= Corner.z && p.z <= Corner.z + Depth;
            }

            public Vector3 Center
            {
                get { return new Vector3(Corner.x + Width * 0.5f, Corner.y, Corner.z + Depth * 0.5f); }
            }
        }

        private sealed class Room
        {
            public int Id;
            public int Level;
            public Rect Area;
            public bool IsPool;
            public ObjectGuid Pool = ObjectGuid.InvalidObjectGuid;
        }

        public const float kLevelHeight = 3f;
        public const short kExteriorRoomId = 0;
        public const ulong kWorldLotId = ulong.MaxValue;
        public const short kInvalidRoomId = -1;
        public const uint FacingMaskUseCurrentOrientationOnly = 0x1u;
        public const uint FacingMaskForSquares = 0xFu;
        public static readonly ObjectGuid GlobalObjectManagerId = new ObjectGuid(0xFFFFFFFFFFFFFFF0uL);

        public static event EventHandler OnStartupAppEventHandler;
        public static event EventHandler OnQuitAppEventHandler;
        public static event EventHandler OnWorldLoadStartedEventHandler;
        public static event EventHandler OnWorldLoadStatusEventHandler;
        public static event EventHandler OnWorldLoadFinishedEventHandler;
        public static event EventHandler OnWorldLoadFailedEventHandler;
        public static event EventHandler OnFinishedLoadingWorldFileEventHandler;
        public static event EventHandler<OnFinishedLoadingSaveGameEventArgs> OnFinishedLoadingSaveGameEventHandler;
        public static event EventHandler OnWorldQuitEventHandler;
        public static event EventHandler OnEnterNotInWorldEventHandler;
        public static event EventHandler OnObjectPendingDestructionEventHandler;
        public static event EventHandler OnAddLotPostLoadCallback;
        public static event EventHandler OnTelemetryEventCallback;
        public static event HandToolEventHandler OnHandToolEditCallback;
        public static event HandToolEventHandler OnHandToolPickupCallback;
        public static event HandToolEventHandler OnHandToolSoldCallback;
        public static FamilyFundsMakeChangeEventHandler FamilyFundsMakeChangeCallback;
        public static FamilyFundsQueryAvailableEventHandler FamilyFundsQueryAvailableCallback;

        private static readonly Dictionary<ulong, LotData> sLots = new Dictionary<ulong, LotData>();
        private static readonly Dictionary<ulong, KeyValuePair<ulong, LotLocation>> sPlaces = new Dictionary<ulong, KeyValuePair<ulong, LotLocation>>();
        private static readonly Dictionary<string, object> sObjectState = new Dictionary<string, object>();
        private static readonly HashSet<string> sTiles = new HashSet<string>();
        private static readonly Dictionary<string, float> sTerrainHeights = new Dictionary<string, float>();
        private static readonly Dictionary<ulong, ulong> sObjectManagers = new Dictionary<ulong, ulong>();
        private static readonly HashSet<ResourceKey> sResources = new HashSet<ResourceKey>();
        private static ulong sNextLotId = 0x1000uL;
        private static bool sCallbacksRegistered;

        public static float TerrainHeight;
        public static float SeaLevel = -1000f;
        public static Rect TerrainExtents = new Rect(0f, 0f, 512f, 512f);
        public static float SunriseTime = 6f;
        public static float SunsetTime = 20f;
        public static string WorldFileName = string.Empty;
        public static string WorldNameKey = string.Empty;
        public static long StartTime;
        public static float AdvancedTime;
        private static int sLunarPhase = -1;
        // The gameplay clock ticks this many times a day (a tick is 1.6 sim seconds).
        private const double kTicksPerDay = 24 * 60 * 60 / 1.6;
        private static int sLunarCycle;
        private static uint sVisualOverride;
        private static ObjectGuid sHandToolObject = ObjectGuid.InvalidObjectGuid;

        // The host builds the world: lots (a rectangle of tiles from a corner), their rooms, the resources that exist.
        public static ulong AddLot(ulong lotId, Vector3 corner, float width, float depth, LotType type, string name)
        {
            LotData lot = new LotData();
            lot.Id = lotId != 0uL ? lotId : sNextLotId++;
            lot.Corner = corner;
            lot.Width = width;
            lot.Depth = depth;
            lot.Type = type;
            lot.Name = name ?? string.Empty;
            sLots[lot.Id] = lot;
            if (OnAddLotPostLoadCallback != null)
            {
                OnAddLotPostLoadCallback(lot.Id, EventArgs.Empty);
            }
            return lot.Id;
        }

        // A save keeps the world's lots; leaving the world drops them, loading the save brings them back.
        internal static object SaveLots()
        {
            return new Dictionary<ulong, LotData>(sLots);
        }

        internal static void LoadLots(object saved)
        {
            sLots.Clear();
            foreach (KeyValuePair<ulong, LotData> entry in (Dictionary<ulong, LotData>)saved)
            {
                sLots[entry.Key] = entry.Value;
            }
        }

        internal static void LeaveWorld()
        {
            sLots.Clear();
        }

        public static ulong[] GetLotIds()
        {
            return new List<ulong>(sLots.Keys).ToArray();
        }

        // The room's area is in the lot's own tiles, counted from its corner.
        public static void AddRoom(ulong lotId, int roomId, int level, Rect area, bool isPool)
        {
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                Room room = new Room();
                room.Id = roomId;
                room.Level = level;
                room.Area = area;
                room.IsPool = isPool;
                lot.Rooms.Add(room);
                // A lot with a room built on it is no longer empty.
                SetLotProperty(lotId, "Empty", false);
            }
        }

        // A pool the build tools dig: a pool room, its water that of the pool object.
        public static void AddPoolRoom(ulong lotId, int roomId, int level, Rect area, ObjectGuid pool)
        {
            AddRoom(lotId, roomId, level, area, true);
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                lot.Rooms[lot.Rooms.Count - 1].Pool = pool;
            }
        }

        public static void AddResource(ResourceKey key)
        {
            sResources.Add(key);
        }

        public static void RaiseEvent(string name)
        {
            EventHandler handler = null;
            switch (name)
            {
                case "StartupApp": handler = OnStartupAppEventHandler; break;
                case "QuitApp": handler = OnQuitAppEventHandler; break;
                case "WorldLoadStarted": handler = OnWorldLoadStartedEventHandler; break;
                case "WorldLoadStatus": handler = OnWorldLoadStatusEventHandler; break;
                case "WorldLoadFinished": handler = OnWorldLoadFinishedEventHandler; break;
                case "WorldLoadFailed": handler = OnWorldLoadFailedEventHandler; break;
                case "FinishedLoadingWorldFile": handler = OnFinishedLoadingWorldFileEventHandler; break;
                case "FinishedLoadingSaveGame":
                    if (OnFinishedLoadingSaveGameEventHandler != null)
                    {
                        OnFinishedLoadingSaveGameEventHandler(null, new OnFinishedLoadingSaveGameEventArgs());
                    }
                    break;
                case "WorldQuit": handler = OnWorldQuitEventHandler; break;
                case "EnterNotInWorld": handler = OnEnterNotInWorldEventHandler; break;
            }
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        public static void RaiseObjectPendingDestruction(ObjectGuid id)
        {
            if (OnObjectPendingDestructionEventHandler != null)
            {
                OnObjectPendingDestructionEventHandler(null, new OnObjectPendingDestructionEventArgs(id));
            }
        }

        // An object whose move takes it off one lot and onto another leaves the first and comes onto the second (off
        // every lot is the world lot, whose id is kWorldLotId); a move to another lot, room or level than it was last told
        // tells it its room and level (a new object was told none: the lot it was made on, where its startup placed it, room -1).
        public static void OnObjectMoved(ObjectGuid id, Vector3 from, Vector3 to)
        {
            KeyValuePair<ulong, LotLocation> told;
            if (!sPlaces.TryGetValue(id.Value, out told))
            {
                told = new KeyValuePair<ulong, LotLocation>(LotIdAt(from), new LotLocation(0, 0, 0, kInvalidRoomId));
            }
            ulong beforeLot = told.Key;
            LotLocation before = told.Value;
            LotLocation after = LotLocation.Invalid;
            ulong afterLot = GetLotLocation(to, ref after);
            if (afterLot == 0uL)
            {
                afterLot = kWorldLotId;
                after = new LotLocation(0, 0, 0, kExteriorRoomId);
            }
            if (beforeLot == afterLot && before.mRoom == after.mRoom && before.mLevel == after.mLevel)
            {
                return;
            }
            sPlaces[id.Value] = new KeyValuePair<ulong, LotLocation>(afterLot, after);
            ILotScript entered = LotScript(afterLot);
            ILotScript left = beforeLot != afterLot ? LotScript(beforeLot) : entered;
            if (beforeLot != afterLot && left != null)
            {
                left.RemoveObjectFromLot(id, false);
            }
            if (entered != null)
            {
                if (beforeLot != afterLot)
                {
                    entered.AddObjectToLot(id);
                }
                entered.SetRoomAndLevel(id, after.mRoom, after.mLevel, before.mRoom, left);
            }
        }

        // A destroyed object leaves the lot it stands on.
        public static void OnObjectDestroyed(ObjectGuid id)
        {
            ILotScript lot = LotScript(LotIdAt(Objects.GetPosition(id)));
            sPlaces.Remove(id.Value);
            if (lot != null)
            {
                lot.RemoveObjectFromLot(id, true);
            }
        }

        // The engine tells a lot's script its type when the script comes up and whenever the type is set.
        public static void TellLotType(ILotScript lot)
        {
            if (lot != null)
            {
                lot.OnLotTypeChanged(GetLotType(lot.LotId));
            }
        }

        private static ulong LotIdAt(Vector3 position)
        {
            LotData lot = LotAt(position);
            return lot != null ? lot.Id : kWorldLotId;
        }

        private static ILotScript LotScript(ulong lotId)
        {
            foreach (ITask task in ScriptProxy.AllTasks)
            {
                ScriptProxy proxy = task as ScriptProxy;
                ILotScript lot = proxy != null && proxy.Initialized ? proxy.Target as ILotScript : null;
                if (lot != null && lot.LotId == lotId)
                {
                    return lot;
                }
            }
            return null;
        }

        public static void RaiseHandToolPickup(ObjectGuid id, ePickupTypeHandTool pickupType)
        {
            if (OnHandToolPickupCallback != null)
            {
                OnHandToolPickupCallback(null, new HandToolPickupEventArgs(id, pickupType));
            }
        }

        public static void RaiseHandToolEdit(ObjectGuid id, eEditTypeHandTool editType)
        {
            if (OnHandToolEditCallback != null)
            {
                OnHandToolEditCallback(null, new HandToolEditEventArgs(id, editType));
            }
        }

        public static void RegisterAllCallbacks()
        {
            sCallbacksRegistered = true;
        }

        public static bool CallbacksRegistered
        {
            get { return sCallbacksRegistered; }
        }

        private static LotData Lot(ulong lotId)
        {
            LotData lot;
            return sLots.TryGetValue(lotId, out lot) ? lot : null;
        }

        // The point moved onto the lot, half a metre inside its edge, for a route whose destinations must lie on it.
        internal static Vector3 ClampToLot(ulong lotId, Vector3 p)
        {
            LotData lot = Lot(lotId);
            if (lot == null || p == Vector3.Invalid || lot.Contains(p))
            {
                return p;
            }
            return new Vector3(Math.Max(lot.Corner.x + 0.5f, Math.Min(p.x, lot.Corner.x + lot.Width - 0.5f)), p.y,
                               Math.Max(lot.Corner.z + 0.5f, Math.Min(p.z, lot.Corner.z + lot.Depth - 0.5f)));
        }

        private static LotData LotAt(Vector3 position)
        {
            foreach (LotData lot in sLots.Values)
            {
                if (!lot.IsHouseboat && lot.Contains(position))
                {
                    return lot;
                }
            }
            return null;
        }

        private static T LotProperty<T>(ulong lotId, string name, T fallback)
        {
            LotData lot = Lot(lotId);
            object value;
            return lot != null && lot.Properties.TryGetValue(name, out value) && value is T ? (T)value : fallback;
        }

        private static void SetLotProperty(ulong lotId, string name, object value)
        {
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                lot.Properties[name] = value;
            }
        }

        private static T ObjectState<T>(ObjectGuid id, string name, T fallback)
        {
            object value;
            return sObjectState.TryGetValue(name + ":" + id.Value, out value) && value is T ? (T)value : fallback;
        }

        private static void SetObjectState(ObjectGuid id, string name, object value)
        {
            sObjectState[name + ":" + id.Value] = value;
        }

        private static string TileKey(string kind, ulong lotId, LotLocation location)
        {
            return kind + ":" + lotId + ":" + location.mX + ":" + location.mZ + ":" + location.mLevel;
        }

        private static void SetTile(string kind, ulong lotId, LotLocation location, bool on)
        {
            if (on)
            {
                sTiles.Add(TileKey(kind, lotId, location));
            }
            else
            {
                sTiles.Remove(TileKey(kind, lotId, location));
            }
        }

        private static bool HasTile(string kind, ulong lotId, LotLocation location)
        {
            return sTiles.Contains(TileKey(kind, lotId, location));
        }

        private static LotLocation[] Tiles(string kind, ulong lotId)
        {
            List<LotLocation> tiles = new List<LotLocation>();
            string prefix = kind + ":" + lotId + ":";
            foreach (string key in sTiles)
            {
                if (key.StartsWith(prefix, StringComparison.Ordinal))
                {
                    string[] parts = key.Substring(prefix.Length).Split(':');
                    tiles.Add(new LotLocation(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), 0));
                }
            }
            return tiles.ToArray();
        }

        // Lots and tiles.
        public static ulong GetLotLocation(Vector3 position, ref LotLocation location)
        {
            LotData lot = LotAt(position);
            if (lot == null)
            {
                location = LotLocation.Invalid;
                return 0uL;
            }
            int level = (int)Math.Floor((position.y - GetTerrainHeight(position.x, position.z) + 0.01f) / kLevelHeight);
            location = new LotLocation((int)Math.Floor(position.x - lot.Corner.x), (int)Math.Floor(position.z - lot.Corner.z), level, 0);
            location.mRoom = RoomAt(lot, location);
            return lot.Id;
        }

        /// <summary>
        /// In this stub the room definition is not read by any overload here.
        /// GetLotLocationAtFloor, too, gives just what GetLotLocation gives for the same point.
        /// </summary>
        public static ulong GetLotLocation(Vector3 position, ref LotLocation location, eRoomDefinition roomDefinition)
        {
            return GetLotLocation(position, ref location);
        }

        public static ulong GetLotLocationAtFloor(Vector3 position, ref LotLocation location)
        {
            return GetLotLocation(position, ref location);
        }

        public static ulong GetLotLocationAtFloor(Vector3 position, ref LotLocation location, eRoomDefinition roomDefinition)
        {
            return GetLotLocation(position, ref location);
        }

        public static bool GetWorldPosition(ulong lotId, LotLocation location, ref Vector3 position)
        {
            LotData lot = Lot(lotId);
            if (lot == null)
            {
                return false;
            }
            float x = lot.Corner.x + location.mX + 0.5f;
            float z = lot.Corner.z + location.mZ + 0.5f;
            position = new Vector3(x, GetLevelHeight(x, z, location.mLevel), z);
            return true;
        }

        private static int RoomAt(LotData lot, LotLocation location)
        {
            foreach (Room room in lot.Rooms)
            {
                if (room.Level == location.mLevel && location.mX >= room.Area.TopLeft.x && location.mX < room.Area.BottomRight.x
                    && location.mZ >= room.Area.TopLeft.y && location.mZ < room.Area.BottomRight.y)
                {
                    return room.Id;
                }
            }
            return kExteriorRoomId;
        }

        public static short GetRoomId(Vector3 position)
        {
            LotLocation location = LotLocation.Invalid;
            return GetLotLocation(position, ref location) != 0uL ? (short)location.mRoom : kExteriorRoomId;
        }

        public static short GetRoomId(Vector3 position, eRoomDefinition roomDefinition)
        {
            return GetRoomId(position);
        }

        public static short GetRoomId(ulong lotId, Vector3 position)
        {
            LotLocation location = LotLocation.Invalid;
            return GetLotLocation(position, ref location) == lotId ? (short)location.mRoom : kInvalidRoomId;
        }

        public static short GetRoomId(ulong lotId, Vector3 position, eRoomDefinition roomDefinition)
        {
            return GetRoomId(lotId, position);
        }

        public static short GetRoomId(ulong lotId, LotLocation location)
        {
            LotData lot = Lot(lotId);
            return lot != null ? (short)RoomAt(lot, location) : kInvalidRoomId;
        }

        public static short GetRoomId(ulong lotId, LotLocation location, eRoomDefinition roomDefinition)
        {
            return GetRoomId(lotId, location);
        }

        public static bool IsPositionOutside(Vector3 position)
        {
            return GetRoomId(position) == kExteriorRoomId;
        }

        public static bool IsInPool(Vector3 position)
        {
            LotLocation location = LotLocation.Invalid;
            LotData lot = Lot(GetLotLocation(position, ref location));
            return lot != null && lot.Rooms.Exists(delegate(Room r) { return r.IsPool && r.Id == location.mRoom; });
        }

        public static int[] GetInsideRoomsAtLevel(ulong lotId, int level)
        {
            LotData lot = Lot(lotId);
            List<int> rooms = new List<int>();
            if (lot != null)
            {
                foreach (Room room in lot.Rooms)
                {
                    if (room.Level == level && !room.IsPool && !rooms.Contains(room.Id))
                    {
                        rooms.Add(room.Id);
                    }
                }
            }
            return rooms.ToArray();
        }

        public static int[] GetInsideRoomsAtLevel(ulong lotId, int level, eRoomDefinition roomDefinition)
        {
            return GetInsideRoomsAtLevel(lotId, level);
        }

        public static int[] GetPoolRooms(ulong lotId)
        {
            LotData lot = Lot(lotId);
            List<int> rooms = new List<int>();
            if (lot != null)
            {
                foreach (Room room in lot.Rooms)
                {
                    if (room.IsPool)
                    {
                        rooms.Add(room.Id);
                    }
                }
            }
            return rooms.ToArray();
        }

        /// <summary>
        /// In this stub, rooms are not joined through doors or walls: the exterior connects to
        /// every inside room at the level, and any inside room connects only to the exterior.
        /// </summary>
        public static int[] GetConnectedRooms(ulong lotId, int roomId, int level)
        {
            return roomId == kExteriorRoomId ? GetInsideRoomsAtLevel(lotId, level) : new int[] { kExteriorRoomId };
        }

        public static int[] GetDoorRooms(ObjectGuid door, eRoomDefinition roomDefinition)
        {
            return new int[] { GetRoomId(Objects.GetPosition(door)), kExteriorRoomId };
        }

        /// <summary>
        /// In this stub the location is not read: this is true for every tile of a lot that has any
        /// pool room at all.
        /// </summary>
        public static bool HasPool(ulong lotId, LotLocation location)
        {
            return GetPoolRooms(lotId).Length > 0;
        }

        public static bool WallExistsBetween(ulong lotId, LotLocation a, LotLocation b)
        {
            return GetRoomId(lotId, a) != GetRoomId(lotId, b);
        }

        public static bool WallExistsBetweenPoints(ulong lotId, Vector3 a, Vector3 b, eRoomDefinition roomDefinition)
        {
            return GetRoomId(a) != GetRoomId(b);
        }

        /// <summary>
        /// This gives a fixed false in this stub, and so do the deck-foundation and foundation
        /// checks below, whatever was built on the lot.
        /// </summary>
        public static bool HasDiagonalWall(ulong lotId, LotLocation location)
        {
            return false;
        }

        public static bool HasSolidFloor(ulong lotId, LotLocation location)
        {
            return Lot(lotId) != null;
        }

        public static bool IsDeckFoundationAtLotLoc(ulong lotId, float x, float z, int level)
        {
            return false;
        }

        public static bool DoesFoundationExistOnLot(ulong lotId)
        {
            return false;
        }

        public static Vector3 LotGetPtInside(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? SnapToFloor(lot.Center) : Vector3.Invalid;
        }

        public static Vector3 GetLotCenter(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? SnapToFloor(lot.Center) : Vector3.Invalid;
        }

        public static LotCorners LotGetCorners(ulong lotId)
        {
            LotCorners corners = new LotCorners();
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                corners.mCorner0 = lot.Corner;
                corners.mCorner1 = lot.Corner + new Vector3(lot.Width, 0f, 0f);
                corners.mCorner2 = lot.Corner + new Vector3(lot.Width, 0f, lot.Depth);
                corners.mCorner3 = lot.Corner + new Vector3(0f, 0f, lot.Depth);
            }
            return corners;
        }

        public static Matrix44 LotGetWorldToLotTransform(ulong lotId)
        {
            LotData lot = Lot(lotId);
            Vector3 origin = lot != null ? lot.Corner : Vector3.Zero;
            return new Matrix44(Vector4.UnitX, Vector4.UnitY, Vector4.UnitZ, (-origin).P4);
        }

        public static bool LotIsEmpty(ulong lotId)
        {
            return LotProperty(lotId, "Empty", true);
        }

        public static float GetHighestPointOnLot(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.Corner.y + kLevelHeight * LotProperty(lotId, "Levels", 1) : 0f;
        }

        public static bool GetLotMainEntranceLocation(ulong lotId, out Vector3 position)
        {
            LotData lot = Lot(lotId);
            position = lot != null ? SnapToFloor(new Vector3(lot.Corner.x + lot.Width * 0.5f, 0f, lot.Corner.z)) : Vector3.Invalid;
            return lot != null;
        }

        public static Vector3 LotGetEntraceTargetPoint(ulong lotId)
        {
            return LotProperty(lotId, "EntranceTarget", Vector3.Invalid);
        }

        public static void LotSetEntranceByTargetPoint(ulong lotId, bool fromTarget, Vector3 target)
        {
            SetLotProperty(lotId, "EntranceFromTarget", fromTarget);
            SetLotProperty(lotId, "EntranceTarget", target);
        }

        public static bool LotIsEntranceFromTargetPoint(ulong lotId)
        {
            return LotProperty(lotId, "EntranceFromTarget", false);
        }

        public static ObjectGuid GetLotFrontDoor(ulong lotId, eFrontDoorType type)
        {
            LotData lot = Lot(lotId);
            ObjectGuid door;
            return lot != null && lot.FrontDoors.TryGetValue((int)type, out door) ? door : ObjectGuid.InvalidObjectGuid;
        }

        public static void SetLotFrontDoor(ulong lotId, ObjectGuid door, eFrontDoorType type)
        {
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                lot.FrontDoors[(int)type] = door;
            }
        }

        public static LotType GetLotType(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.Type : default(LotType);
        }

        public static void SetLotType(ulong lotId, LotType type)
        {
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                lot.Type = type;
                TellLotType(LotScript(lotId));
            }
        }

        public static CommercialLotSubType GetCommercialLotSubType(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.CommercialSubType : default(CommercialLotSubType);
        }

        public static void SetCommercialLotSubType(ulong lotId, CommercialLotSubType type)
        {
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                lot.CommercialSubType = type;
            }
        }

        public static ResidentialLotSubType GetResidentialLotSubType(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.ResidentialSubType : default(ResidentialLotSubType);
        }

        public static void SetResidentialLotSubType(ulong lotId, ResidentialLotSubType type)
        {
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                lot.ResidentialSubType = type;
            }
        }

        public static string GetLotName(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.Name : string.Empty;
        }

        public static void SetLotName(ulong lotId, string name)
        {
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                lot.Name = name ?? string.Empty;
            }
        }

        public static string GetLotDescription(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.Description : string.Empty;
        }

        public static void SetLotDescription(ulong lotId, string description)
        {
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                lot.Description = description ?? string.Empty;
            }
        }

        public static string GetLotNameKey(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.NameKey : string.Empty;
        }

        public static string GetLotDescriptionKey(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.DescriptionKey : string.Empty;
        }

        public static string GetLotAddressKey(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.AddressKey : string.Empty;
        }

        public static string GetLotSaveFileName(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.SaveFileName : string.Empty;
        }

        public static int GetLotWorth(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.Worth : 0;
        }

        public static int GetEmptyLotWorth(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null ? lot.EmptyWorth : 0;
        }

        public static int GetUnfurnishedLotWorth(ulong lotId)
        {
            return GetEmptyLotWorth(lotId);
        }

        public static void SetLotWorth(ulong lotId, int emptyWorth, int worth)
        {
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                lot.EmptyWorth = emptyWorth;
                lot.Worth = worth;
            }
        }

        public static float GetLotAdditionalPropertyValue(ulong lotId)
        {
            return LotProperty(lotId, "AdditionalPropertyValue", 0f);
        }

        public static void MarkLotWorthDirty(ulong lotId)
        {
            SetLotProperty(lotId, "WorthDirty", true);
        }

        public static bool GetLotBuildBuyEnabledFlag(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot == null || lot.BuildBuyEnabled;
        }

        public static void SetLotBuildBuyEnabledFlag(ulong lotId, bool enabled)
        {
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                lot.BuildBuyEnabled = enabled;
            }
        }

        public static bool GetLotIsPartiallyInSea(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null && lot.Corner.y < SeaLevel;
        }

        /// <summary>
        /// In this stub, bulldozing only marks the lot empty. Its rooms, doors and other properties
        /// stay, so room queries still find the old rooms after LotIsEmpty turns true.
        /// </summary>
        public static void BulldozeLot(ulong lotId, bool allowDestruction, bool restartRenderer)
        {
            SetLotProperty(lotId, "Empty", true);
        }

        public static ulong CreateHouseboatLot(int width, int depth, LotType type, uint flags)
        {
            ulong lotId = AddLot(0uL, Vector3.Zero, width, depth, type, string.Empty);
            Lot(lotId).IsHouseboat = true;
            return lotId;
        }

        public static void DeleteHouseboatLot(ulong lotId)
        {
            sLots.Remove(lotId);
        }

        public static bool IsHouseboatLot(ulong lotId)
        {
            LotData lot = Lot(lotId);
            return lot != null && lot.IsHouseboat;
        }

        public static void ParentLotToHouseboat(ulong lotId, ObjectGuid houseboat)
        {
            LotData lot = Lot(lotId);
            if (lot != null)
            {
                lot.HouseboatParent = houseboat.Value;
            }
        }

        public static bool GetWorldToHouseboatDisplayPosition(ulong lotId, Vector3 world, out Vector3 display)
        {
            Vector3 forward;
            return GetWorldToHouseboatDisplayPositionAndForward(lotId, world, Vector3.UnitZ, out display, out forward);
        }

        public static bool GetHouseboatDisplayToWorldPosition(ulong lotId, Vector3 display, out Vector3 world)
        {
            Vector3 forward;
            return GetHouseboatDisplayToWorldPositionAndForward(lotId, display, Vector3.UnitZ, out world, out forward);
        }

        public static bool GetWorldToHouseboatDisplayPositionAndForward(ulong lotId, Vector3 world, Vector3 worldForward, out Vector3 display, out Vector3 displayForward)
        {
            LotData lot = Lot(lotId);
            Vector3 boat = lot != null && lot.HouseboatParent != 0uL ? Objects.GetPosition(new ObjectGuid(lot.HouseboatParent)) : Vector3.Zero;
            display = world - boat + (lot != null ? lot.Corner : Vector3.Zero);
            displayForward = worldForward;
            return lot != null;
        }

        public static bool GetHouseboatDisplayToWorldPositionAndForward(ulong lotId, Vector3 display, Vector3 displayForward, out Vector3 world, out Vector3 worldForward)
        {
            LotData lot = Lot(lotId);
            Vector3 boat = lot != null && lot.HouseboatParent != 0uL ? Objects.GetPosition(new ObjectGuid(lot.HouseboatParent)) : Vector3.Zero;
            world = display + boat - (lot != null ? lot.Corner : Vector3.Zero);
            worldForward = displayForward;
            return lot != null;
        }

        public static void SetUnchartedLot(ulong lotId, float radius) { SetLotProperty(lotId, "UnchartedRadius", radius); }
        public static void LotSetDisplayLevel(ulong lotId, int level) { SetLotProperty(lotId, "DisplayLevel", level); }
        public static void LotChangeDisplayLevel(ulong lotId, bool up) { SetLotProperty(lotId, "DisplayLevel", LotProperty(lotId, "DisplayLevel", 0) + (up ? 1 : -1)); }
        public static void LotSetVisibility(ulong lotId, bool visible, bool outside) { SetLotProperty(lotId, "Visible", visible); }
        public static void LotUpdateVisibility(ulong lotId) { SetLotProperty(lotId, "VisibilityUpdated", true); }
        public static void LotShowRoof(ulong lotId, bool show) { SetLotProperty(lotId, "ShowRoof", show); }
        public static void LotRoofUp(ulong lotId) { SetLotProperty(lotId, "ShowRoof", true); }
        public static void LotSetDetailPriority(ulong lotId, LotDetailPriority priority) { SetLotProperty(lotId, "DetailPriority", priority); }
        public static void LotSetForceDoorVisibilityCheck(ulong lotId, bool force) { SetLotProperty(lotId, "ForceDoorVisibilityCheck", force); }
        public static void LotSetHighlightColor(ulong lotId, float red, float green, float blue) { SetLotProperty(lotId, "HighlightColor", new Vector3(red, green, blue)); }
        /// <summary>
        /// Only the on/off flag is kept in this stub. The multicoloured flag, the light type and
        /// the colour are dropped.
        /// </summary>
        public static void LotSetHolidayHouseLights(ulong lotId, bool enable, bool multiColored, uint lightsType, float red, float green, float blue) { SetLotProperty(lotId, "HolidayLights", enable); }
        public static bool LotAreHolidayHouseLightsEnabled(ulong lotId) { return LotProperty(lotId, "HolidayLights", false); }
        public static void LotSetAutoRoofStyle(ulong lotId, ResourceKey style) { SetLotProperty(lotId, "AutoRoofStyle", style); }
        public static ResourceKey LotGetAutoRoofStyle(ulong lotId) { return LotProperty(lotId, "AutoRoofStyle", ResourceKey.kInvalidResourceKey); }
        public static ResourceKey LotGetDefaultAutoRoofStyle(ulong lotId) { return ResourceKey.kInvalidResourceKey; }
        public static bool LotGetIsAutoRoofEnabled(ulong lotId) { return LotProperty(lotId, "AutoRoof", false); }
        public static void LotDoAutoRoof(ulong lotId) { SetLotProperty(lotId, "AutoRoof", true); }
        public static bool LotAreRoofChangesAllowed(ulong lotId) { return Lot(lotId) != null; }
        public static bool LotWasRefreshed(ulong lotId) { return LotProperty(lotId, "Refreshed", false); }
        public static void RebuildLotCompositors(ulong lotId) { SetLotProperty(lotId, "Refreshed", true); }
        public static void RegenImposter(ulong lotId) { SetLotProperty(lotId, "Refreshed", true); }
        public static void LotSnowUpdate(ulong lotId) { SetLotProperty(lotId, "Refreshed", true); }
        public static void SetDarkLotRendering(ulong lotId, bool enabled) { SetLotProperty(lotId, "DarkLotRendering", enabled); }
        public static bool IsDarkLotRenderingEnabled(ulong lotId) { return LotProperty(lotId, "DarkLotRendering", false); }
        public static bool HasAnyRoof(ulong lotId) { return LotProperty(lotId, "Roof", false); }
        public static bool HasAnyRoofAtPos(Vector3 position) { return !IsPositionOutside(position); }
        public static bool HasAnyRoofOrFloorAbovePos(Vector3 position) { return !IsPositionOutside(position); }
        public static bool IsPosInsideGreenhouse(Vector3 position) { return false; }
        public static bool IsOnRoof(ulong objectId) { return false; }
        public static bool IsOnPlatform(Vector3 position) { return false; }
        public static void ChangeStairState(ulong lotId, ObjectGuid stairs, bool hidden) { SetObjectState(stairs, "StairHidden", hidden); }
        public static void DoorLockStateChanged(ObjectGuid door, bool locked) { SetObjectState(door, "Locked", locked); }
        public static void MarkRoomForUpdate(ulong lotId, int roomId) { }

        public static LotDisplayLevelInfo LotGetDisplayLevelInfo(ulong lotId)
        {
            return new LotDisplayLevelInfo();
        }

        public static EnvironmentRoomInfo GetInformationAboutRoom(ulong lotId, int roomId)
        {
            return new EnvironmentRoomInfo();
        }

        public static float GetPercentageOfWallsCovered(ulong lotId, int roomId)
        {
            return LotProperty(lotId, "WallsCovered:" + roomId, 0f);
        }

        public static void WaitForLot(ulong lotId, bool detailed, bool visible)
        {
            SetLotProperty(lotId, "Loaded", true);
        }

        /// <summary>
        /// In this stub this is an empty body, so it returns at once. WaitForLot only sets the
        /// lot's Loaded property.
        /// </summary>
        public static void WaitForDetailedLots()
        {
        }

        // Tiles: puddles, leaves, burnt ground, kept per lot location.
        public static void SetPuddle(ulong lotId, LotLocation location, bool on)
        {
            SetTile("Puddle", lotId, location, on);
        }

        public static void SetPuddle(ulong lotId, LotLocation location, bool on, bool rain, ushort subLocationMask)
        {
            SetTile("Puddle", lotId, location, on);
            SetTile("RainPuddle", lotId, location, on && rain);
        }

        public static bool HasPuddle(ulong lotId, LotLocation location) { return HasTile("Puddle", lotId, location); }
        public static ushort GetPuddleMask(ulong lotId, LotLocation location) { return (ushort)(HasPuddle(lotId, location) ? 0xFFFF : 0); }
        public static LotLocation[] GetPuddles(ulong lotId, LotLocation near) { return Tiles("Puddle", lotId); }
        public static List<Vector3> GetRainPuddles(ulong lotId)
        {
            List<Vector3> positions = new List<Vector3>();
            foreach (LotLocation location in Tiles("RainPuddle", lotId))
            {
                Vector3 position = Vector3.Invalid;
                GetWorldPosition(lotId, location, ref position);
                positions.Add(position);
            }
            return positions;
        }

        public static bool HasRainPuddle(ulong lotId, Vector3 position)
        {
            LotLocation location = LotLocation.Invalid;
            ulong id = GetLotLocation(position, ref location);
            return HasTile("RainPuddle", lotId != 0uL ? lotId : id, location);
        }

        public static void SetLeaves(ulong lotId, LotLocation location, bool on) { SetTile("Leaves", lotId, location, on); }
        public static bool HasLeaves(ulong lotId, LotLocation location) { return HasTile("Leaves", lotId, location); }
        public static LotLocation[] GetLeavesTiles(ulong lotId, LotLocation near) { return Tiles("Leaves", lotId); }
        public static void DecayLeaves(ulong lotId, float fraction) { RemoveFraction("Leaves", lotId, fraction); }

        public static void DropLeavesFromTrees(ulong lotId, float fraction)
        {
            LotData lot = Lot(lotId);
            if (lot != null && fraction > 0f)
            {
                int step = Math.Max(1, (int)(1f / fraction));
                for (int x = 0; x < (int)lot.Width; x += step)
                {
                    for (int z = 0; z < (int)lot.Depth; z += step)
                    {
                        SetLeaves(lotId, new LotLocation(x, z, 0, 0), true);
                    }
                }
            }
        }

        private static void RemoveFraction(string kind, ulong lotId, float fraction)
        {
            LotLocation[] tiles = Tiles(kind, lotId);
            int count = (int)(tiles.Length * fraction);
            for (int i = 0; i < count; i++)
            {
                SetTile(kind, lotId, tiles[i], false);
            }
        }

        public static void SetBurnt(ulong lotId, LotLocation location, bool burnt) { SetTile("Burnt", lotId, location, burnt); }
        public static bool IsBurnt(ulong lotId, LotLocation location) { return HasTile("Burnt", lotId, location); }
        public static LotLocation[] GetBurntTiles(ulong lotId, LotLocation near) { return Tiles("Burnt", lotId); }

        public static ObjectGuid[] GetObjects(ulong lotId, LotLocation location)
        {
            List<ObjectGuid> found = new List<ObjectGuid>();
            foreach (ITask task in ScriptProxy.AllTasks)
            {
                LotLocation at = LotLocation.Invalid;
                if (task is IScriptProxy && GetLotLocation(Objects.GetPosition(task.ObjectId), ref at) == lotId && at.mX == location.mX && at.mZ == location.mZ && at.mLevel == location.mLevel)
                {
                    found.Add(task.ObjectId);
                }
            }
            return found.ToArray();
        }

        // Terrain: flat at TerrainHeight unless a lot tile was given its own height.
        public static float GetTerrainHeight(float x, float z)
        {
            LotData lot = LotAt(new Vector3(x, 0f, z));
            float height;
            if (lot != null && sTerrainHeights.TryGetValue(lot.Id + ":" + (int)Math.Floor(x - lot.Corner.x) + ":" + (int)Math.Floor(z - lot.Corner.z), out height))
            {
                return height;
            }
            return TerrainHeight;
        }

        public static float GetTerrainHeight(float x, float z, bool includeWater)
        {
            float height = GetTerrainHeight(x, z);
            return includeWater ? Math.Max(height, SeaLevel) : height;
        }

        public static void LotSetTerrainHeight(ulong lotId, float x, float z, float height)
        {
            sTerrainHeights[lotId + ":" + (int)Math.Floor(x) + ":" + (int)Math.Floor(z)] = height;
        }

        public static float GetLevelHeight(float x, float z, int level)
        {
            return GetTerrainHeight(x, z) + level * kLevelHeight;
        }

        public static Vector3 SnapToFloor(Vector3 position)
        {
            int level = (int)Math.Max(0.0, Math.Floor((position.y - GetTerrainHeight(position.x, position.z) + 0.01f) / kLevelHeight));
            return new Vector3(position.x, GetLevelHeight(position.x, position.z, level), position.z);
        }

        public static float GetSeaLevel()
        {
            return SeaLevel;
        }

        public static Rect GetTerrainExtents()
        {
            return TerrainExtents;
        }

        public static bool IsPointInWorld(Vector3 p)
        {
            return p != Vector3.Invalid && p.x >= TerrainExtents.TopLeft.x && p.x <= TerrainExtents.BottomRight.x
                && p.z >= TerrainExtents.TopLeft.y && p.z <= TerrainExtents.BottomRight.y;
        }

        public static TerrainType GetTerrainType(Vector3 position)
        {
            return GetTerrainType(position.x, position.z, 0);
        }

        public static TerrainType GetTerrainType(float x, float z, int level)
        {
            if (!IsPointInWorld(new Vector3(x, 0f, z)))
            {
                return TerrainType.OutOfBounds;
            }
            if (GetTerrainHeight(x, z) < SeaLevel)
            {
                return TerrainType.Ocean;
            }
            return LotAt(new Vector3(x, 0f, z)) != null ? TerrainType.LotTerrain : TerrainType.WorldTerrain;
        }

        /// <summary>
        /// In this stub this is Grass at every position, even where SurfaceIs reports water because
        /// the terrain lies below the sea level.
        /// </summary>
        public static TerrainTypes GetTerrainSurfaceType(Vector3 position)
        {
            return TerrainTypes.Grass;
        }

        public static bool SurfaceIs(Vector3 position, SurfaceClass surface)
        {
            return surface == (GetTerrainHeight(position.x, position.z) < SeaLevel ? SurfaceClass.Water : SurfaceClass.Grass);
        }

        public static bool IsSimRoutable(float x, float z) { return IsPointInWorld(new Vector3(x, 0f, z)) && GetTerrainHeight(x, z) >= SeaLevel; }
        public static bool IsCameraRoutable(float x, float z) { return IsPointInWorld(new Vector3(x, 0f, z)); }
        public static bool IsSimOnHill(ObjectGuid sim) { return false; }
        public static bool ArePointsConnectedByLand(Vector3 a, Vector3 b) { return IsPointInWorld(a) && IsPointInWorld(b); }
        public static bool ArePointsInSameBodyOfWater(Vector3 a, Vector3 b) { return a.y < SeaLevel && b.y < SeaLevel; }
        public static bool IsSimNearShoreline(IScriptProxy sim, Vector3 position) { return Math.Abs(GetTerrainHeight(position.x, position.z) - SeaLevel) < 1f; }
        public static void LoadHeightMapRelatedData(bool load) { }
        public static void UnloadHeightMapRelatedData(bool unload) { }
        public static void BuildRoutingData() { }

        public static bool GetNearestSwimmingPoint(Vector3 position, ref Vector3 point, ref Vector3 forward)
        {
            return false;
        }

        public static bool FindNearbyPointToSwimTo(Vector3 position, float distance, float depth, ref Vector3 point)
        {
            return false;
        }

        // The pool whose water lies under the point, at any level.
        public static ObjectGuid GetPoolObjectIdForPoolBelowPosition(Vector3 position)
        {
            LotLocation location = LotLocation.Invalid;
            LotData lot = Lot(GetLotLocation(position, ref location));
            if (lot != null)
            {
                foreach (Room room in lot.Rooms)
                {
                    if (room.IsPool && location.mX >= room.Area.TopLeft.x && location.mX < room.Area.BottomRight.x
                        && location.mZ >= room.Area.TopLeft.y && location.mZ < room.Area.BottomRight.y)
                    {
                        return room.Pool;
                    }
                }
            }
            return ObjectGuid.InvalidObjectGuid;
        }

        public static void SetIsSimInPool(ObjectGuid sim, bool inPool, float surfaceHeight) { SetObjectState(sim, "InPool", inPool); }

        // Ponds: none unless the host adds them.
        private static readonly List<PondInfo> sPonds = new List<PondInfo>();

        public static void AddPond(PondInfo pond) { sPonds.Add(pond); }
        /// <summary>
        /// The lot id is not read in this stub: the count covers every pond the host added.
        /// GetPondInfo, GetAllPondIds and the pond lookups below likewise search all ponds,
        /// whatever lot they are asked about.
        /// </summary>
        public static uint GetNumPonds(ulong lotId) { return (uint)sPonds.Count; }

        public static bool GetPondInfo(uint pondId, ulong lotId, ref PondInfo info)
        {
            foreach (PondInfo pond in sPonds)
            {
                if (pond.mID == pondId)
                {
                    info = pond;
                    return true;
                }
            }
            return false;
        }

        public static uint GetPondAtPoint(ulong lotId, Vector3 point)
        {
            foreach (PondInfo pond in sPonds)
            {
                if (point.x >= Math.Min(pond.mBoundCorner0.x, pond.mBoundCorner2.x) && point.x <= Math.Max(pond.mBoundCorner0.x, pond.mBoundCorner2.x)
                    && point.z >= Math.Min(pond.mBoundCorner0.z, pond.mBoundCorner2.z) && point.z <= Math.Max(pond.mBoundCorner0.z, pond.mBoundCorner2.z))
                {
                    return pond.mID;
                }
            }
            return 0u;
        }

        public static bool GetAllPondIds(ulong lotId, ref uint[] ids)
        {
            ids = sPonds.ConvertAll(delegate(PondInfo p) { return p.mID; }).ToArray();
            return ids.Length > 0;
        }

        public static bool GetPondLevel(float x, float z, out float height)
        {
            uint id = GetPondAtPoint(0uL, new Vector3(x, 0f, z));
            PondInfo info = new PondInfo();
            bool found = id != 0u && GetPondInfo(id, 0uL, ref info);
            height = found ? info.mfWaterHeight : 0f;
            return found;
        }

        public static bool FindPondRepresentativePositions(ulong lotId, out Vector3[] positions)
        {
            positions = sPonds.ConvertAll(delegate(PondInfo p) { return (p.mBoundCorner0 + p.mBoundCorner2) * 0.5f; }).ToArray();
            return positions.Length > 0;
        }

        // Placement: the stand-in has no collision data, so a requested location is good as asked.
        public static bool TestObjectPlacement(ObjectGuid id, TestObjectPlacementBooleans options, Vector3 position)
        {
            return IsPointInWorld(position);
        }

        public static bool TestObjectPlacement(ObjectGuid id, TestObjectPlacementBooleans options, Vector3 position, Vector3 forward)
        {
            return IsPointInWorld(position);
        }

        public static bool TestObjectPlacement(ObjectGuid id, TestObjectPlacementBooleans options, ObjectGuid[] ignore, Vector3 position, Vector3 forward)
        {
            return IsPointInWorld(position);
        }

        public static bool TestObjectPlacement(ObjectGuid id, bool allowOffLot, bool checkSims, Vector3 position, Vector3 forward)
        {
            return IsPointInWorld(position);
        }

        public static bool TestObjectPlacement(ObjectGuid id, TestObjectPlacementBooleans options, ObjectGuid[] ignore, Vector3 position, Quaternion rotation, uint maxErrors, ref uint numErrors, ref ObjectPlacementError[] errors)
        {
            numErrors = 0u;
            return IsPointInWorld(position);
        }

        public static bool FindGoodLocation(ObjectGuid id, FindGoodLocationParams parameters, out Vector3 position, out Vector3 forward)
        {
            return FindGoodLocation(id, parameters, null, out position, out forward);
        }

        /// <summary>
        /// In this stub, no search is made. Only the start position, snapped to its floor, is
        /// tried, with the object's current facing. The ignore list is not read, and neither are
        /// the parameters' radius, required room, facing mask, search direction, offset scale or
        /// boolean constraints, so the result is either that one spot or failure.
        /// </summary>
        public static bool FindGoodLocation(ObjectGuid id, FindGoodLocationParams parameters, ObjectGuid[] ignore, out Vector3 position, out Vector3 forward)
        {
            position = SnapToFloor(parameters.StartPosition);
            forward = Objects.GetForward(id);
            float yaw = (float)Math.Atan2(forward.x, forward.z);
            return IsPointInWorld(position) && (parameters.PlacementCheckFunc == null || parameters.PlacementCheckFunc(position.x, position.y, position.z, yaw));
        }

        public static bool FindGoodLocationOnWorld(ObjectGuid id, FindGoodLocationParams parameters, out Vector3 position, out Vector3 forward)
        {
            return FindGoodLocation(id, parameters, null, out position, out forward);
        }

        public static bool FindGoodLocationOnWorldAtCustomDepth(ObjectGuid id, FindGoodLocationParams parameters, ObjectGuid[] ignore, float minDepth, float maxDepth, out Vector3 position, out Vector3 forward)
        {
            return FindGoodLocation(id, parameters, ignore, out position, out forward);
        }

        public static bool FindGoodLocationForSpecialLotObject(ulong objectId, ulong ignoreId, ulong lotId, ref Vector3 position, ref Quaternion rotation)
        {
            Vector3 entrance;
            if (GetLotMainEntranceLocation(lotId, out entrance))
            {
                position = entrance;
                return true;
            }
            return false;
        }

        public static bool FindPlaceOnRoad(IScriptProxy proxy, Vector3 near, uint options, ref Vector3 position, ref Quaternion rotation)
        {
            position = SnapToFloor(near);
            rotation = Quaternion.Identity;
            return IsPointInWorld(position);
        }

        public static bool FindPlacesOnRoad(IScriptProxy proxy, ObjectGuid[] ignore, Vector3 near, FindPlaceOnRoadOption options, uint count, float spacing, out Vector3[] positions, out Quaternion[] rotations)
        {
            positions = new Vector3[count];
            rotations = new Quaternion[count];
            for (int i = 0; i < count; i++)
            {
                positions[i] = SnapToFloor(near + new Vector3(spacing * i, 0f, 0f));
                rotations[i] = Quaternion.Identity;
            }
            return count > 0 && IsPointInWorld(near);
        }

        public static bool FindPlaceOnRoadOffScreen(IScriptProxy proxy, Vector3 near, FindPlaceOnRoadOption options, float distance, out Vector3[] positions, out Quaternion[] rotations)
        {
            // The road runs along x; the spot is distance away along it, or the road's farther end within the world.
            float x = IsPointInWorld(near + new Vector3(distance, 0f, 0f)) ? near.x + distance : IsPointInWorld(near - new Vector3(distance, 0f, 0f)) ? near.x - distance
                : (near.x - TerrainExtents.TopLeft.x > TerrainExtents.BottomRight.x - near.x ? TerrainExtents.TopLeft.x : TerrainExtents.BottomRight.x);
            return FindPlacesOnRoad(proxy, null, new Vector3(x, near.y, near.z), options, 1u, 0f, out positions, out rotations);
        }

        // The shore near a point: dry tiles within 5 metres that border water (terrain below the sea level), nearest first,
        // each facing the point.
        public static bool FindPlacesOnShoreline(IScriptProxy proxy, Vector3 near, uint count, bool sort, out Vector3[] positions, out Quaternion[] rotations)
        {
            List<Vector3> found = new List<Vector3>();
            for (float dx = -5f; dx <= 5f; dx++)
            {
                for (float dz = -5f; dz <= 5f; dz++)
                {
                    float x = (float)Math.Floor(near.x + dx) + 0.5f, z = (float)Math.Floor(near.z + dz) + 0.5f;
                    if (IsSimRoutable(x, z) && (GetTerrainHeight(x + 1f, z) < SeaLevel || GetTerrainHeight(x - 1f, z) < SeaLevel || GetTerrainHeight(x, z + 1f) < SeaLevel || GetTerrainHeight(x, z - 1f) < SeaLevel))
                    {
                        found.Add(new Vector3(x, GetTerrainHeight(x, z), z));
                    }
                }
            }
            found.Sort((a, b) => (a - near).LengthSqr().CompareTo((b - near).LengthSqr()));
            positions = found.GetRange(0, (int)Math.Min(count, (uint)found.Count)).ToArray();
            rotations = Array.ConvertAll(positions, p => Quaternion.MakeFromForwardVector(new Vector3(near.x - p.x, 0f, near.z - p.z)));
            return positions.Length > 0;
        }

        /// <summary>
        /// This fails in this stub with empty arrays for any point, so a caller never gets a place
        /// to land from the water.
        /// </summary>
        public static bool FindPlacesToDisembarkOnShoreline(IScriptProxy proxy, Vector3 near, uint count, out Vector3[] positions, out Quaternion[] rotations)
        {
            positions = new Vector3[0];
            rotations = new Quaternion[0];
            return false;
        }

        public static void FindPointsOnRoofsAbove(ulong lotId, ref Vector3[] floorPositions, out Vector3[] roofPositions)
        {
            roofPositions = new Vector3[0];
        }

        /// <summary>
        /// In this stub no sight line is traced: two points see each other exactly when GetRoomId
        /// puts them in the same room. Any two points outside every lot therefore always see each
        /// other, and the ignore argument is not read.
        /// </summary>
        public static bool CanSeePoint(Vector3 from, Vector3 to, ObjectGuid ignore)
        {
            return GetRoomId(from) == GetRoomId(to);
        }

        public static bool CanSeeObject(Vector3 from, ObjectGuid target, bool ignoreSims)
        {
            return CanSeePoint(from, Objects.GetPosition(target), ObjectGuid.InvalidObjectGuid);
        }

        /// <summary>
        /// This is a fixed zero in this stub, whatever the centre and radius are.
        /// </summary>
        public static uint TreesWithinRadialRange(ObjectGuid id, Vector3 center, float radius)
        {
            return 0u;
        }

        // Objects: the per-object render and footprint state the gameplay sets, kept by id.
        public static void ObjectSetHiddenFlags(ObjectGuid id, uint flags) { SetObjectState(id, "HiddenFlags", flags); }
        public static void ObjectSetHiddenFlagsWithWorldFootprint(ObjectGuid id, uint flags) { SetObjectState(id, "HiddenFlags", flags); }
        public static uint ObjectGetHiddenFlags(ObjectGuid id) { return ObjectState(id, "HiddenFlags", 0u); }
        public static void ObjectResetParentVisibilityFlags(ObjectGuid id) { SetObjectState(id, "ParentVisibility", 0u); }
        /// <summary>
        /// In this stub the new opacity is stored at once and the time is ignored, so there is no
        /// fade to watch. The transition overload below likewise stores only its final value, and
        /// so does ObjectSetColorTintTransition.
        /// </summary>
        public static void ObjectSetOpacity(ObjectGuid id, float opacity, float time) { SetObjectState(id, "Opacity", opacity); }
        public static void ObjectSetOpacityTransition(ObjectGuid id, float from, float time, float to) { SetObjectState(id, "Opacity", to); }
        public static float ObjectGetOpacity(ObjectGuid id) { return ObjectState(id, "Opacity", 1f); }
        public static bool ObjectSetVisualOverride(ObjectGuid id, eVisualOverrideTypes type, float[] tuning) { SetObjectState(id, "VisualOverride", type); SetObjectState(id, "VisualOverrideTuning", tuning); return true; }
        public static void ObjectRemoveVisualOverride(ObjectGuid id, eVisualOverrideTypes type) { SetObjectState(id, "VisualOverride", null); }
        public static void ObjectSetGhostState(ObjectGuid id, uint ghostState, uint ageGenderSpecies) { SetObjectState(id, "GhostState", ghostState); }
        public static void ObjectSetMaterial(ObjectGuid id, string material, float time, bool immediate) { SetObjectState(id, "Material", material); }
        public static void ObjectPreloadMaterial(ObjectGuid id, string material) { SetObjectState(id, "PreloadedMaterial", material); }
        public static void ObjectSetModel(ObjectGuid id, ResourceKey model) { SetObjectState(id, "Model", model); }
        public static void ObjectSetModel(ObjectGuid id, string modelName, uint groupId) { SetObjectState(id, "Model", ResourceKey.CreateRigKey(modelName, groupId)); }
        public static void ObjectSetSculptureType(ObjectGuid id, uint material) { SetObjectState(id, "SculptureMaterial", material); }
        public static void ObjectSetColorTint(ObjectGuid id, float red, float green, float blue, float time) { SetObjectState(id, "ColorTint", new Vector3(red, green, blue)); }
        public static void ObjectSetColorTintTransition(ObjectGuid id, float red1, float green1, float blue1, float time, float red2, float green2, float blue2) { SetObjectState(id, "ColorTint", new Vector3(red2, green2, blue2)); }
        public static void ObjectSetPropagateFade(ObjectGuid id, bool propagate) { SetObjectState(id, "PropagateFade", propagate); }
        public static void ObjectSetNeverFade(ObjectGuid id, bool neverFade) { SetObjectState(id, "NeverFade", neverFade); }
        public static void ObjectSetGeometryVisibilityState(ObjectGuid id, string state) { SetObjectState(id, "GeometryVisibility", state); }
        public static void ObjectSetCustomLightRig(ObjectGuid id, string rig) { SetObjectState(id, "LightRig", rig); }
        public static void ObjectSetElevationOffset(ObjectGuid id, float offset) { SetObjectState(id, "ElevationOffset", offset); }
        public static void ObjectSetCurrentLotFlag(ObjectGuid id, bool onCurrentLot) { SetObjectState(id, "CurrentLot", onCurrentLot); }
        public static void ObjectResetBindPose(ObjectGuid id) { SetObjectState(id, "BindPose", true); }
        public static void ObjectResetBindPoseWithRotation(ObjectGuid id) { SetObjectState(id, "BindPose", true); }
        public static void ObjectDetachAutoDestroyEffects(ObjectGuid id, bool detach) { SetObjectState(id, "DetachEffects", detach); }
        public static void SetObjectHighlight(ObjectGuid id, bool on) { SetObjectState(id, "Highlight", on); }
        public static void SetObjectSnow(ObjectGuid id, bool on) { SetObjectState(id, "Snow", on); }
        public static void SetFloorCutoutStateForObject(ObjectGuid id, bool on) { SetObjectState(id, "FloorCutout", on); }
        public static void ScratchObject(ObjectGuid id, bool scratched) { SetObjectState(id, "Scratched", scratched); }
        public static void BurninateWindow(ObjectGuid id) { SetObjectState(id, "Burnt", true); }
        public static void LightSetDimmer(ObjectGuid id, float value) { SetObjectState(id, "Dimmer", value); }
        public static float LightGetDimmer(ObjectGuid id) { return ObjectState(id, "Dimmer", 1f); }
        public static void LightSetColor(ObjectGuid id, float red, float green, float blue) { SetObjectState(id, "LightColor", new Vector3(red, green, blue)); }
        public static void SetRoomMarkerSeed(ObjectGuid id, RoomMarkerTypes type) { SetObjectState(id, "RoomMarker:" + type, true); }
        public static void ClearRoomMarkerSeed(ObjectGuid id, RoomMarkerTypes type) { SetObjectState(id, "RoomMarker:" + type, false); }
        public static void OnObjectSoundMaterialUpdated(ObjectGuid id, uint index, uint material) { SetObjectState(id, "SoundMaterial:" + index, material); }
        public static bool IsObjectOnScreen(ObjectGuid id) { return ObjectState(id, "OnScreen", false); }
        public static bool IsObjectOnScreen(IHasScriptProxy obj) { return obj != null && obj.Proxy != null && IsObjectOnScreen(obj.Proxy.ObjectId); }
        public static bool IsLiveDraggingEnabled(ObjectGuid id) { return ObjectState(id, "LiveDrag", true); }
        public static bool StaysAfterEvict(ObjectGuid id) { return ObjectState(id, "StaysAfterEvict", false); }
        public static uint ObjectGetPlacementMode(ObjectGuid id) { return ObjectState(id, "PlacementMode", 1u); }
        public static ResourceKey ObjectGetProductKey(ObjectGuid id) { IScriptProxy proxy = Simulator.GetProxy(id); return proxy != null ? proxy.GetResourceKey() : ResourceKey.kInvalidResourceKey; }
        public static uint GetNumSpeedTree(ObjectGuid id) { return 0u; }
        public static short GetObjectTombRoomId(ObjectGuid id) { return ObjectState(id, "TombRoom", (short)0); }
        public static void AddObjectToScene(ObjectGuid id) { SetObjectState(id, "InScene", true); }

        public static bool ObjectEnableFootprint(ObjectGuid id, uint footprint, bool enable)
        {
            SetObjectState(id, "Footprint:" + footprint, enable);
            return true;
        }

        public static bool ObjectIsFootprintEnabled(ObjectGuid id, uint footprint)
        {
            return ObjectState(id, "Footprint:" + footprint, true);
        }

        public static uint[] ObjectGetFootprintNameHashes(ObjectGuid id)
        {
            List<uint> hashes = new List<uint>();
            string suffix = ":" + id.Value;
            foreach (string key in sObjectState.Keys)
            {
                if (key.StartsWith("Footprint:", StringComparison.Ordinal) && key.EndsWith(suffix, StringComparison.Ordinal))
                {
                    hashes.Add(uint.Parse(key.Substring(10, key.Length - 10 - suffix.Length)));
                }
            }
            return hashes.ToArray();
        }

        public static bool ObjectResetFootprintState(ObjectGuid id)
        {
            foreach (uint hash in ObjectGetFootprintNameHashes(id))
            {
                sObjectState.Remove("Footprint:" + hash + ":" + id.Value);
            }
            return true;
        }

        public static bool ObjectGetFootprintExtents(ObjectGuid id, uint footprint, out Vector2 min, out Vector2 max, out sbyte level)
        {
            BoundingBox box = Objects.GetBoundingBox(id);
            Vector3 position = Objects.GetPosition(id);
            min = new Vector2(position.x + box.min.x, position.z + box.min.z);
            max = new Vector2(position.x + box.max.x, position.z + box.max.z);
            level = 0;
            return true;
        }

        public static bool ObjectFootprintContainsPoint(ObjectGuid id, uint footprint, Vector3 point)
        {
            Vector2 min;
            Vector2 max;
            sbyte level;
            ObjectGetFootprintExtents(id, footprint, out min, out max, out level);
            return point.x >= min.x && point.x <= max.x && point.z >= min.y && point.z <= max.y;
        }

        public static bool ObjectFootprintContainsPoints(ObjectGuid id, uint footprint, ulong[] objectIds, ref int[] results)
        {
            bool any = false;
            results = new int[objectIds.Length];
            for (int i = 0; i < objectIds.Length; i++)
            {
                bool inside = ObjectFootprintContainsPoint(id, footprint, Objects.GetPosition(new ObjectGuid(objectIds[i])));
                results[i] = inside ? 1 : 0;
                any |= inside;
            }
            return any;
        }

        public static byte[] GetGameObjTuningData(ulong id)
        {
            return ObjectState<byte[]>(new ObjectGuid(id), "TuningData", null);
        }

        public static void SetGameObjTuningData(ObjectGuid id, byte[] data)
        {
            SetObjectState(id, "TuningData", data);
        }

        public static ObjectGuid HandToolGetObjectHeld()
        {
            return sHandToolObject;
        }

        public static void SetHandToolObjectHeld(ObjectGuid id)
        {
            sHandToolObject = id;
        }

        // Object managers: each object belongs to the global manager unless moved to another.
        public static void AddObjectToObjectManager(ObjectGuid id) { sObjectManagers[id.Value] = GlobalObjectManagerId.Value; }
        public static void RemoveObjectFromObjectManager(ObjectGuid id) { sObjectManagers.Remove(id.Value); }
        public static void MoveObjectToObjectManager(ObjectGuid id, ulong managerId) { sObjectManagers[id.Value] = managerId; }

        public static ulong GetManagerIdForObject(ObjectGuid id)
        {
            ulong manager;
            return sObjectManagers.TryGetValue(id.Value, out manager) ? manager : GlobalObjectManagerId.Value;
        }

        // Sun, moon, time and rendering settings.
        public static float GetSunriseTime() { return SunriseTime; }
        public static float GetSunsetTime() { return SunsetTime; }
        // The moon: a phase set or forced stays; otherwise, day by day (sunrise to sunrise), it goes through the eight
        // phases from the full moon (0) in a cycle of sLunarCycle + 1 days (the option's cycle length), full on the first
        // day and night (Monday). Forcing a cycle lets the moon move again.
        public static int GetLunarPhase()
        {
            if (sLunarPhase >= 0)
            {
                return sLunarPhase;
            }
            long ticks = Simulator.TicksElapsed() + StartTime + (long)AdvancedTime;
            int day = (int)Math.Floor(ticks / kTicksPerDay - SunriseTime / 24f) - 1;
            int length = Math.Max(1, sLunarCycle + 1);
            return (day % length + length) % length * 8 / length;
        }
        public static void SetLunarPhase(int phase) { sLunarPhase = phase; }
        public static void ForceLunarPhase(int phase) { sLunarPhase = phase; }
        public static int GetLunarCycle() { return sLunarCycle; }
        public static void SetLunarCycle(int cycle) { sLunarCycle = cycle; }
        public static void ForceLunarCycle(int cycle) { sLunarCycle = cycle; sLunarPhase = -1; }
        public static void SetStartTime(long ticks) { StartTime = ticks; }
        public static void SetAdvancedTime(float value) { AdvancedTime = value; }
        public static void SetVisualOverride(uint state) { sVisualOverride = state; }
        public static uint GetVisualOverride() { return sVisualOverride; }
        public static void SetLightingValues(LightTuning tuning) { sObjectState["Lighting"] = tuning; }
        public static void EnableCustomLightRigging(bool enable) { sObjectState["CustomLightRigging"] = enable; }
        public static void SetImposterMode(bool on) { sObjectState["ImposterMode"] = on; }
        public static void SetMapViewActiveLotMode(bool on) { sObjectState["MapViewActiveLot"] = on; }
        public static void SetWallCutawayFocusPos(Vector3 position) { sObjectState["WallCutawayFocus"] = position; }
        public static void FogOfExplorationSetFadeTime(float seconds) { sObjectState["FogFadeTime"] = seconds; }
        public static void ForceVisibilityForPicture(bool force) { sObjectState["ForceVisibilityForPicture"] = force; }
        public static void EnableObjectScreenCoverage(uint mode) { sObjectState["ScreenCoverage"] = mode; }
        public static void UpdateMoodState(uint id, bool inWorld, float red, float green, float blue, float mood) { sObjectState["Mood:" + id] = mood; }
        public static bool IsEditInGameFromWBMode() { return false; }
        public static string GetWorldFileName() { return WorldFileName; }
        public static string GetWorldNameKey() { return WorldNameKey; }
        public static bool ResourceExists(ResourceKey key) { return sResources.Contains(key) || Simulator.CountResources(key) > 0; }
        public static void DeleteTravelDBResource(ResourceKey key) { sResources.Remove(key); }

        // Pictures and sculptures: the stand-in renders nothing, so a capture is a key made from what was asked.
        public static ResourceKey CapturePhoto(PaintingStyle style, ObjectGuid[] subjects)
        {
            return ResourceKey.CreatePNGKey("Photo_" + style + "_" + DateTime.UtcNow.Ticks, 0u);
        }

        public static ResourceKey CaptureSceneForMemoryOrPicture(PaintingStyle style, uint x, uint y, uint width, uint height, uint skillLevel, bool forMemory)
        {
            return ResourceKey.CreatePNGKey("Capture_" + style + "_" + x + "_" + y + "_" + width + "_" + height + "_" + DateTime.UtcNow.Ticks, 0u);
        }

        public static ResourceKey CaptureMeshForSculpture(ObjectGuid id)
        {
            return ResourceKey.CreateRigKey("Sculpture_" + id.Value, 0u);
        }

        public static void DeleteSculptureMesh(ResourceKey key)
        {
            sResources.Remove(key);
        }

        public static void StairsGetProductInformation(Vector3 position, out ResourceKey purchaseKey, out ObjectGuid stairs)
        {
            purchaseKey = ResourceKey.kInvalidResourceKey;
            stairs = ObjectGuid.InvalidObjectGuid;
        }

        public static void StairsGetFloorCoverExtents(ObjectGuid stairs, out Vector3 min, out Vector3 max)
        {
            Vector3 position = Objects.GetPosition(stairs);
            min = position - new Vector3(0.5f, 0f, 0.5f);
            max = position + new Vector3(0.5f, 0f, 0.5f);
        }
    }
}
