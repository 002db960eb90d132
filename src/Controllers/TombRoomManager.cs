/*
 * Keeps a per-lot table of tomb and hidden rooms, keyed by room id, and uses it to drive fog of
 * exploration, route restrictions, tomb music, tomb buffs and exploration events.
 * RetrieveTombRoomInfoFromTombRoomMarkers builds the table from the TombRoomMarker objects on the
 * lot. SendTombRoomInfoToTombRoomMarkers copies it back to them before build/buy or export, so the
 * two must be resynced in that order around edit modes. A room counts as fogged only when it is in
 * the table, its fog is enabled and drawing, and the selected sim's household has not yet visited
 * it; objects in such rooms fade to zero opacity, and opacities requested through SetOpacity are
 * remembered so unfogging can restore them. Static startup code hooks route planning to forbid
 * portals into fogged rooms and listens for sim selection to refresh the music.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Controllers
{
   /// <summary>
   /// One instance is attached to each lot that has tomb room markers. It stores the lot id rather
   /// than the lot object and resolves the lot through LotManager each time it is needed.
   /// </summary>
   [Persistable]
    public class TombRoomManager
    {
        // --------- Class Constants ---------

        private static string LocalizeString(string name, params object[] parameters) {
            // Builds the key from the same prefix held in sLocalizationKey, joined with ":" to the
            // entry name, and passes the format arguments through.
            return Localization.LocalizeString("Gameplay/Controllers/TombRoomManager" + ":" + name, parameters);
        }
        const string sLocalizationKey = "Gameplay/Controllers/TombRoomManager";
        /// <summary>
        /// Fade time in seconds. It is used for every fog and unfog opacity change and for each
        /// fog-of-exploration fade set before a room marker seed changes.
        /// </summary>
        [Tunable]
        static float kSecondsToFadeFoggedRoom = 1.0f;
        // number of quadrants a room has to have to be considered medium
        [Tunable, TunableComment("This is the size of the room in 'quadrants' to be considered a medium room.")]
        static int kMediumTombRoomSize = 75;
        // number of quadrants a room has to have to be considered large
        [Tunable, TunableComment("This is the size of the room in 'quadrants' to be considered a large room.")]
        static int kLargeTombRoomSize = 150;
        // between 0 and 1
        [Tunable, TunableComment("0-1 chance of playing the awe animation the first time entering a small room")]
        static float kSmallRoomChance = 0.5f;
        // between 0 and 1
        [Tunable, TunableComment("0-1 chance of playing the awe animation the first time entering a medium room")]
        static float kMediumRoomChance = 0.7f;
        // between 0 and 1
        [Tunable, TunableComment("0-1 chance of playing the awe animation the first time entering a large room")]
        static float kLargeRoomChance = 1.0f;
        /// <summary>
        /// Every sound name array is indexed by a MusicType value cast to uint: 0 Default, 1
        /// LockedDoors, 2 Secrets, 3 ArmedTraps. For example, ArmedTraps (3) in the France set
        /// picks "tomb_room_amb_francea". All four indexable values have an entry.
        /// </summary>
        static readonly string[] kFranceTombMusicNames = new string[] {
            "tomb_room_amb_franced",
            "tomb_room_amb_francec",
            "tomb_room_amb_franceb",
            "tomb_room_amb_francea"
        };
        static readonly string[] kEgyptTombMusicNames = new string[] {
            "tomb_room_amb_egyptd",
            "tomb_room_amb_egyptc",
            "tomb_room_amb_egyptb",
            "tomb_room_amb_egypta"
        };
        static readonly string[] kChinaTombMusicNames = new string[] {
            "tomb_room_amb_chinad",
            "tomb_room_amb_chinac",
            "tomb_room_amb_chinab",
            "tomb_room_amb_chinaa"
        };
        /// <summary>
        /// Entry sounds follow the same MusicType indexing as the music arrays. PlayTombEntrySound
        /// plays them once on the room's marker.
        /// </summary>
        static readonly string[] kFranceTombEntrySoundNames = new string[] {
            "tomb_room_entry_franced",
            "tomb_room_entry_francec",
            "tomb_room_entry_franceb",
            "tomb_room_entry_francea"
        };
        static readonly string[] kEgyptTombEntrySoundNames = new string[] {
            "tomb_room_entry_egyptd",
            "tomb_room_entry_egyptc",
            "tomb_room_entry_egyptb",
            "tomb_room_entry_egypta"
        };
        static readonly string[] kChinaTombEntrySoundNames = new string[] {
            "tomb_room_entry_chinad",
            "tomb_room_entry_chinac",
            "tomb_room_entry_chinab",
            "tomb_room_entry_chinaa"
        };
        /// <summary>
        /// Playlist names are started alongside the music name of the same index, and each gets its
        /// own handle.
        /// </summary>
        static readonly string[] kFranceTombPlaylistNames = new string[] {
            "tomb_room_plist_franced",
            "tomb_room_plist_francec",
            "tomb_room_plist_franceb",
            "tomb_room_plist_francea"
        };
        static readonly string[] kEgyptTombPlaylistNames = new string[] {
            "tomb_room_plist_egyptd",
            "tomb_room_plist_egyptc",
            "tomb_room_plist_egyptb",
            "tomb_room_plist_egypta"
        };
        static readonly string[] kChinaTombPlaylistNames = new string[] {
            "tomb_room_plist_chinad",
            "tomb_room_plist_chinac",
            "tomb_room_plist_chinab",
            "tomb_room_plist_chinaa"
        };

        /// <summary>
        /// The values double as array indices. None is the largest uint and is never used as an
        /// index, because every lookup first checks for None.
        /// </summary>
        enum MusicType : uint
        {
            None = 0xFFFFFFFFu,
            Default = 0u,
            LockedDoors = 1u,
            Secrets = 2u,
            ArmedTraps = 3u
        }

        /// <summary>
        /// Sting played with the completion notification the acting sim gets when it enters the
        /// final room of a tomb.
        /// </summary>
        const string kTombCompletionSoundName = "sting_tomb_complete";

        // --------- Class Data ---------

        static uint sTombMusicHandle = 0u;
        /// <summary>
        /// Handles are 0 when nothing is playing. These fields are static, so a single tomb track
        /// is shared across all lots and follows only the selected sim.
        /// </summary>
        static uint sTombPlaylistHandle = 0u;
        /// <summary>
        /// The music type last applied. UpdateTombMusic compares the new type with it to choose
        /// between restarting the sounds and only moving them.
        /// </summary>
        static MusicType sMusicType = MusicType.None;
        /// <summary>
        /// Kept so that PostWorldStartup can remove an earlier listener before adding a new one,
        /// leaving a single registration after repeated startups.
        /// </summary>
        static EventListener sOnSimSelectedEventListener = null;

        // --------- Instance Data ---------

        ulong mLotId;
        /// <summary>
        /// Holds an entry for each tomb room and each hidden room. Hidden rooms are stored with
        /// TombType.NonTomb, so being in the table means "tomb or hidden", and only the TombType
        /// separates the two.
        /// </summary>
        Dictionary<short, TombRoomInfo> mTombRoomInfoTable = new Dictionary<short, TombRoomInfo>();
        /// <summary>
        /// Stores the opacity requested through SetOpacity or SetOpacityTransition for foggable
        /// objects on this lot. A request of 1.0 removes the entry, since UnfogObject falls back to
        /// 1.0 anyway.
        /// </summary>
        Dictionary<ObjectGuid, float> mDesiredOpacities = new Dictionary<ObjectGuid, float>();

        // --------- Constructors ---------

        TombRoomManager()
        {
            // parameterless constructor for serialization
        }

        /// <summary>
        /// Creates an empty room table. The table stays empty until
        /// RetrieveTombRoomInfoFromTombRoomMarkers fills it.
        /// </summary>
        public TombRoomManager(ulong lotId)
        {
            mLotId = lotId;
        }

        #region class functions and properties

        /// <summary>
        /// Does nothing when no world builder data is present. Markers load their own data first
        /// because the later table rebuild reads marker.TombRoomInfo. Each lot then gains or loses
        /// its manager depending on whether it holds markers, and only lots that keep a manager
        /// rebuild their table.
        /// </summary>
        static void LoadWorldBuilderData()
        {
            if (!WorldBuilderData.HasData) {
                return;
            }
            foreach (TombRoomMarker marker in Queries.GetObjects<TombRoomMarker>()) {
                marker.LoadWorldBuilderData();
            }
            foreach (Lot lot in LotManager.Lots) {
                if (CreateOrRemoveTombRoomManagerFromLotAsNecessary(lot)) {
                    lot.TombRoomManager.RetrieveTombRoomInfoFromTombRoomMarkers();
                }
            }            
        }

        /// <summary>
        /// Looked up fresh on each access. CanChangeLotCameraLevel checks the result for null; the
        /// other members use it directly.
        /// </summary>
        Lot Lot
        {
            get
            {
                return LotManager.GetLot(mLotId);
            }
        }

        /// <summary>
        /// Returns true at the first trap on the lot that is both armed and located in the given
        /// room. A lot with no traps gives false.
        /// </summary>
        bool AreThereArmedTrapsInRoom(short roomId)
        {
            Lot lot = Lot;
            foreach (ITombTrap tombTrap in lot.GetObjects<ITombTrap>()) {
                if ((GetRoomId(tombTrap) == roomId) && tombTrap.IsArmed()) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether a secret belongs to the room in one of three ways. Doors and windows
        /// count when they connect to the room. Stairs count when either their bottom or top
        /// routing slot lies in it. Any other object counts when its own room matches. The first
        /// undiscovered secret that belongs to the room returns true.
        /// </summary>
        bool AreThereSecretsInRoom(short roomId)
        {
            Lot lot = Lot;
            foreach (ISecretObject secretObject in lot.GetObjects<ISecretObject>()) {
                if (secretObject is RoomConnectionObject) {
                    RoomConnectionObject roomConnectionObject = secretObject as RoomConnectionObject;
                    if (!roomConnectionObject.ConnectsToRoom(roomId, eRoomDefinition.NativeRoom)) {
                        continue;
                    }
                }
                else if (secretObject is Stairs) {
                    Stairs stairs = secretObject as Stairs;
                    if ((GetRoomId(stairs.GetPositionOfSlot(Stairs.RoutingSlots.Stairs_Bottom0)) != roomId) &&
                        (GetRoomId(stairs.GetPositionOfSlot(Stairs.RoutingSlots.Stairs_Top0)) != roomId)) {
                        continue;
                    }
                }
                else if (GetRoomId(secretObject) != roomId) {
                    continue;
                }

                if (!secretObject.IsDiscovered) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A locked door counts if it connects to the room on either side, so a locked exit of a
        /// neighbouring room also affects this room.
        /// </summary>
        bool AreThereLockedDoorsInRoom(short roomId)
        {
            Lot lot = Lot;
            foreach (CommonDoor door in lot.GetObjects<CommonDoor>()) {
                if (door.ConnectsToRoom(roomId, eRoomDefinition.NativeRoom)) {
                    if (door.IsLocked) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Priority is ArmedTraps, then Secrets, then LockedDoors, then Default. The result is None
        /// when there is no selected sim, when another in-world state is pending, when the sim's
        /// lot has no manager, or when the room is not a tomb room. Hidden rooms therefore give
        /// None.
        /// </summary>
        static MusicType GetNewMusicType()
        {
            if (PlumbBob.SelectedActor == null) {
                return MusicType.None;
            }
            // A pending state change, such as entering build or buy, suppresses tomb music even
            // while the sim is still standing in a tomb.
            if (GameStates.NextInWorldStateId == InWorldState.SubState.None) {
                Lot lot = PlumbBob.SelectedActor.LotCurrent;
                if ((lot != null) && (lot.TombRoomManager != null)) {
                    short roomId = GetRoomId(PlumbBob.SelectedActor);
                    if (lot.TombRoomManager.IsRoomInTomb(roomId)) {
                        if (lot.TombRoomManager.AreThereArmedTrapsInRoom(roomId)) {
                            return MusicType.ArmedTraps;
                        }
                        else if (lot.TombRoomManager.AreThereSecretsInRoom(roomId)) {
                            return MusicType.Secrets;
                        }
                        else if (lot.TombRoomManager.AreThereLockedDoorsInRoom(roomId)) {
                            return MusicType.LockedDoors;
                        } else {
                            return MusicType.Default;
                        }
                    }
                }
            }
            return MusicType.None;
        }

        /// <summary>
        /// When the music type changes, the old sounds are stopped and new ones started at the room
        /// marker's position. When the type is unchanged, the existing sounds are only moved to the
        /// current room's marker, which keeps the sound following the selected sim from room to
        /// room within the same type.
        /// </summary>
        public static void UpdateTombMusic()
        {
            MusicType newMusicType = GetNewMusicType();

            TombRoomManager tombRoomManager = null;
            TombRoomMarker tombRoomMarker = null;
            Vector3 targetPosition = Vector3.OutOfWorld;

            // A type other than None already implies a selected actor on a lot that has a manager,
            // because GetNewMusicType only returns other values in that case.
            if (newMusicType != MusicType.None && PlumbBob.SelectedActor != null) {
                tombRoomManager = PlumbBob.SelectedActor.LotCurrent.TombRoomManager;
                tombRoomMarker = tombRoomManager.GetTombRoomMarkerInRoom(GetRoomId(PlumbBob.SelectedActor));
                targetPosition = (tombRoomMarker != null) ? tombRoomMarker.Position : Vector3.OutOfWorld;
            }

            // The old sounds are stopped only when a type was active, and each handle is reset to
            // 0 so later checks see nothing playing.
            if (newMusicType != sMusicType) {

                if (sMusicType != MusicType.None) {
                    if (sTombMusicHandle != 0u) {
                        Audio.StopSound(sTombMusicHandle);
                        sTombMusicHandle = 0u;
                    }
                    if (sTombPlaylistHandle != 0u) {
                        Audio.StopSound(sTombPlaylistHandle);
                        sTombPlaylistHandle = 0u;
                    }
                }

                if (newMusicType != MusicType.None) {

                    WorldName worldName = GameUtils.GetCurrentWorld();
                    string[] tombMusicNames = null;
                    string[] tombPlaylistNames = null;
                    // Any world other than the China and France sites, including the Egypt site,
                    // uses the Egypt sound set.
                    switch (worldName) {
                        case WorldName.ChinaNienGao_Site:
                            tombMusicNames = kChinaTombMusicNames;
                            tombPlaylistNames = kChinaTombPlaylistNames;
                            break;

                        case WorldName.EgyptPyramid_Site:
                        default: 
                            tombMusicNames = kEgyptTombMusicNames;
                            tombPlaylistNames = kEgyptTombPlaylistNames;
                            break;

                        case WorldName.FranceLouvre_Site:
                            tombMusicNames = kFranceTombMusicNames;
                            tombPlaylistNames = kFranceTombPlaylistNames;
                            break;                            
                    }

                    // newMusicType is not None here, so the cast yields an index from 0 to 3.
                    string musicName = tombMusicNames[(uint)newMusicType];
                    string playlistName = tombPlaylistNames[(uint)newMusicType];

                    // With no marker in the room, nothing starts, yet sMusicType is still updated
                    // below. Later calls with the same type then see no marker and do nothing, so
                    // the handles stay 0 until the type changes.
                    if (tombRoomMarker != null) {
                        if (musicName != null && musicName != "") {
                            sTombMusicHandle = Audio.StartSound(musicName, targetPosition);
                        }
                        if (playlistName != null && playlistName != "") {
                            sTombPlaylistHandle = Audio.StartSound(playlistName, targetPosition);
                        }
                    }
                }
                sMusicType = newMusicType;
            } else if (tombRoomMarker != null && sMusicType != MusicType.None) {
                Audio.SetSoundProperty(sTombMusicHandle, 84696423u, targetPosition.x);
                Audio.SetSoundProperty(sTombMusicHandle, 84696422u, targetPosition.y);
                Audio.SetSoundProperty(sTombMusicHandle, 84696421u, targetPosition.z);
                Audio.SetSoundProperty(sTombPlaylistHandle, 84696423u, targetPosition.x);
                Audio.SetSoundProperty(sTombPlaylistHandle, 84696422u, targetPosition.y);
                Audio.SetSoundProperty(sTombPlaylistHandle, 84696421u, targetPosition.z);
            }
        }

        /// <summary>
        /// Chooses the entry sound with the same rules and priority as the music, so a room with
        /// armed traps gets the ArmedTraps entry sound. The sound is played once on the marker
        /// object in the selected sim's room; if that room has no marker, nothing plays.
        /// </summary>
        static void PlayTombEntrySound()
        {
            MusicType newMusicType = GetNewMusicType();

            if (newMusicType != MusicType.None) {
                WorldName worldName = GameUtils.GetCurrentWorld();
                string[] soundNames = null;

                switch (worldName) {
                    case WorldName.ChinaNienGao_Site:
                        soundNames = kChinaTombEntrySoundNames;
                        break;

                    case WorldName.EgyptPyramid_Site:
                    default:
                        soundNames = kEgyptTombEntrySoundNames;
                        break;

                    case WorldName.FranceLouvre_Site:
                        soundNames = kFranceTombEntrySoundNames;
                        break;
                }

                string entrySoundName = soundNames[(uint)newMusicType];

                if (entrySoundName != null && entrySoundName != "") {
                    // A type other than None already implies that the selected actor's current lot
                    // has a manager.
                    TombRoomManager tombRoomManager = PlumbBob.SelectedActor.LotCurrent.TombRoomManager;
                    TombRoomMarker marker = tombRoomManager.GetTombRoomMarkerInRoom(GetRoomId(PlumbBob.SelectedActor));
                    if (marker != null) {
                        Audio.StartObjectSound(marker.ObjectId, entrySoundName, false);
                    }
                }
            }
        }

        /// <summary>
        /// Registered in PostWorldStartup. Returning Keep keeps the listener active, so every later
        /// sim selection refreshes the tomb music.
        /// </summary>
        public static ListenerAction OnSimSelected(Event e)
        {
            UpdateTombMusic();

            return ListenerAction.Keep;
        }

        static short GetRoomId(Vector3 point)
        {
            // Uses the native room definition, the same one passed to every room query in this
            // class.
            return World.GetRoomId(point, eRoomDefinition.NativeRoom);
        }

        /// <summary>
        /// A null object gives -1. Objects that override their floor position are located by that
        /// position, and all other objects use the world's tomb room id for their object id.
        /// </summary>
        static short GetRoomId(IGameObject gameObject)
        {
            if (gameObject == null) {
                return -1;
            }
            else if (gameObject is IOverridePositionOnFloor) {
                return World.GetRoomId(gameObject.PositionOnFloor, eRoomDefinition.NativeRoom);
            }
            else {
                return World.GetObjectTombRoomId(gameObject.ObjectId);
            }
        }

        #endregion

        #region non class functions and properties

        public bool HasAnyTombOrHiddenRooms()
        {
            // Counts hidden rooms too, so a lot holding only hidden room markers returns true here
            // but false from HasAnyTombRooms.
            return (mTombRoomInfoTable.Count > 0);
        }

        public bool HasAnyTombRooms()
        {
            // Returns true at the first entry whose type is not NonTomb. An empty table gives
            // false.
            foreach (KeyValuePair<short, TombRoomInfo> pair in mTombRoomInfoTable) {
                if (pair.Value.TombType != TombType.NonTomb) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives every marker the table entry for its room. Markers in rooms without an entry get a
        /// new TombRoomInfo built from the marker. Two markers in one room end up holding the same
        /// info object.
        /// </summary>
        void SendTombRoomInfoToTombRoomMarkers()
        {
            Lot lot = Lot;
            foreach (TombRoomMarker marker in lot.GetObjects<TombRoomMarker>()) {
                short roomId = GetRoomId(marker);
                if (mTombRoomInfoTable.ContainsKey(roomId)) {
                    marker.TombRoomInfo = mTombRoomInfoTable[roomId];
                }
                else {
                    marker.TombRoomInfo = new TombRoomInfo(marker);
                }
            }
        }

        /// <summary>
        /// Rebuilds the table from scratch. Hidden room markers are forced to NonTomb, and this
        /// changes the marker's own info object. When two markers share a room, a NonTomb entry
        /// replaces an existing one, and otherwise the first entry stays. For example, a tomb
        /// marker followed by a hidden marker in room 5 leaves the hidden entry, and the reverse
        /// order keeps the hidden one too.
        /// </summary>
        void RetrieveTombRoomInfoFromTombRoomMarkers()
        {
            Lot lot = Lot;
            mTombRoomInfoTable.Clear();
            foreach (TombRoomMarker marker in lot.GetObjects<TombRoomMarker>()) {
                TombRoomInfo tombRoomInfo = marker.TombRoomInfo;
                
                if (marker is HiddenRoomMarker) {
                    if (tombRoomInfo.TombType != TombType.NonTomb) {
                        tombRoomInfo.TombType = TombType.NonTomb;
                    }
                }

                short roomId = GetRoomId(marker);
                if (mTombRoomInfoTable.ContainsKey(roomId)) {
                    if (tombRoomInfo.TombType == TombType.NonTomb) {
                        mTombRoomInfoTable[roomId] = tombRoomInfo;
                    }
                }
                else {
                    mTombRoomInfoTable.Add(roomId, tombRoomInfo);
                }
            }
        }

        /// <summary>
        /// Returns the first marker found in the room. When a room holds duplicate markers, which
        /// one that is depends on enumeration order. A room without a marker returns null.
        /// </summary>
        TombRoomMarker GetTombRoomMarkerInRoom(short roomId)
        {
            foreach (TombRoomMarker marker in Lot.GetObjects<TombRoomMarker>()) {
                if (roomId == GetRoomId(marker)) {
                    return marker;
                }
            }
            return null;
        }

        /// <summary>
        /// A room is fogged only when it is in the table, is not outside, its fog status is
        /// EnabledAndDrawing, a sim is selected, and that sim's household has not visited it. With
        /// useCachedValues, the household list comes from the autonomy cache when one exists and
        /// otherwise from the sim description.
        /// </summary>
        bool IsRoomFogged(short roomId, bool useCachedValues)
        {
            if (!mTombRoomInfoTable.ContainsKey(roomId)) {
                return false;
            }

            // can't fog outside rooms.
            if (LotManager.RoomIdIsOutside(roomId)) {
                return false;
            }

            TombRoomInfo tombRoomInfo = mTombRoomInfoTable[roomId];

            // Any other fog status, or having no selected sim, leaves the room visible.
            if (tombRoomInfo.FogStatus == FogStatus.EnabledAndDrawing) {
                Sim selectedSim = PlumbBob.SelectedActor;
                if (selectedSim != null) {
                    List<ulong> householdIds = (useCachedValues && (selectedSim.Autonomy.CachedSimHouseholdMembers != null)) ?
                        selectedSim.Autonomy.CachedSimHouseholdMembers :
                        selectedSim.SimDescription.HouseholdMembers;

                    return !tombRoomInfo.HasHouseholdBeenToThisRoom(householdIds);
                }
            }

            return false;
        }

        bool IsRoomFogged(short roomId)
        {
            // Uses the live household list rather than the autonomy cache.
            return IsRoomFogged(roomId, false);
        }

        bool IsRoomInTombOrHidden(short roomId)
        {
            // Hidden rooms are included, because any table entry counts.
            return mTombRoomInfoTable.ContainsKey(roomId);
        }

        /// <summary>
        /// Rooms missing from the table, and hidden rooms, both return false.
        /// </summary>
        bool IsRoomInTomb(short roomId)
        {
            TombRoomInfo tombRoomInfo;
            if (mTombRoomInfoTable.TryGetValue(roomId, out tombRoomInfo)) {
                return (tombRoomInfo.TombType != TombType.NonTomb);
            }
            return false;
        }

        /// <summary>
        /// Every connected room must be fogged. A connection list that is empty returns true.
        /// </summary>
        bool DoesObjectConnectOnlyFoggedRooms(RoomConnectionObject roomConnectionObject)
        {
            int[] rooms = roomConnectionObject.GetRoomConnections(eRoomDefinition.NativeRoom);
            foreach (int room in rooms) {
                short roomId = (short)room;
                if (!IsRoomFogged(roomId)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Both the bottom and the top slot of the stairs must lie in fogged rooms.
        /// </summary>
        bool DoesObjectConnectOnlyFoggedRooms(Stairs stairs)
        {
            short roomId = GetRoomId(stairs.GetPositionOfSlot(Stairs.RoutingSlots.Stairs_Bottom0));
            if (!IsRoomFogged(roomId)) {
                return false;
            }
            roomId = GetRoomId(stairs.GetPositionOfSlot(Stairs.RoutingSlots.Stairs_Top0));
            if (!IsRoomFogged(roomId)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true as soon as any connected room is fogged. An empty connection list returns
        /// false.
        /// </summary>
        bool DoesObjectConnectAtLeastOneFoggedRoom(RoomConnectionObject roomConnectionObject)
        {
            int[] rooms = roomConnectionObject.GetRoomConnections(eRoomDefinition.NativeRoom);
            foreach (int room in rooms) {
                short roomId = (short)room;
                if (IsRoomFogged(roomId)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when either the bottom or the top slot lies in a fogged room.
        /// </summary>
        bool DoesObjectConnectAtLeastOneFoggedRoom(Stairs stairs)
        {
            short roomId = GetRoomId(stairs.GetPositionOfSlot(Stairs.RoutingSlots.Stairs_Bottom0));
            if (IsRoomFogged(roomId)) {
                return true;
            }
            roomId = GetRoomId(stairs.GetPositionOfSlot(Stairs.RoutingSlots.Stairs_Top0));
            if (IsRoomFogged(roomId)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows Parent links up to the top-level object, so an item sitting on or held by
        /// another object is judged by the room of its root.
        /// </summary>
        static IGameObject GetObjectWhoseRoomWeCareAbout(IGameObject gameObject)
        {
            IGameObject objectWhoseRoomWeCareAbout = gameObject;
            {
                IGameObject parent = objectWhoseRoomWeCareAbout.Parent;
                while (parent != null) {
                    objectWhoseRoomWeCareAbout = parent;
                    parent = objectWhoseRoomWeCareAbout.Parent;
                }
            }

            return objectWhoseRoomWeCareAbout;
        }

        /// <summary>
        /// Fades the object to 0. Its previous opacity is not recorded here; UnfogObject restores
        /// the value kept in mDesiredOpacities.
        /// </summary>
        void FogObject(GameObject gameObject)
        {
            World.ObjectSetOpacity(gameObject.ObjectId, 0.0f, kSecondsToFadeFoggedRoom);
        }

        void UnfogObject(GameObject gameObject)
        {
            float opacity;
            // The stored opacity is kept, so every later unfog restores it; objects without a
            // stored opacity return to full opacity (1.0).
            if (!mDesiredOpacities.TryGetValue(gameObject.ObjectId, out opacity)) {
                opacity = 1.0f;
            }
            World.ObjectSetOpacity(gameObject.ObjectId, opacity, kSecondsToFadeFoggedRoom);
        }

        /// <summary>
        /// Forbids routes through every door, window or stairway that touches at least one fogged
        /// room. The single exception is the portal the sim is currently entering or climbing,
        /// which the callback passes in, so that action is not blocked by its own route. Lots
        /// without a manager are skipped.
        /// </summary>
        static void AddForbiddenPortalsToRouteForLot(Route r, Lot lot, RoomConnectionObject doorException, Stairs stairsException)
        {
            if (lot == null) {
                return;
            }
            if (lot.TombRoomManager == null) {
                return;
            }
            foreach (RoomConnectionObject roomConnectionObject in lot.GetObjects<RoomConnectionObject>()) {
                if (roomConnectionObject == doorException) {
                    continue;
                }
                if (!lot.TombRoomManager.DoesObjectConnectAtLeastOneFoggedRoom(roomConnectionObject)) {
                    continue;
                }
                r.AddObjectToForbiddenPortalList(roomConnectionObject.ObjectId);
            }
            foreach (Stairs stairs in lot.GetObjects<Stairs>()) {
                if (stairs == stairsException) {
                    continue;
                }
                if (!lot.TombRoomManager.DoesObjectConnectAtLeastOneFoggedRoom(stairs)) {
                    continue;
                }
                r.AddObjectToForbiddenPortalList(stairs.ObjectId);
            }
        }

        /// <summary>
        /// Only routes followed by sims are restricted. Portals are forbidden on the sim's current
        /// lot and also on the lot containing the destination point, and the second pass is skipped
        /// when both are the same lot.
        /// </summary>
        static void AboutToPlanRouteCallback(Route r, string routeType, Vector3 point)
        {
            if (r.Follower == null) {
                return;
            }
            Sim sim = r.Follower.Target as Sim;
            if (sim == null) {
                return;
            }
            // Interactions other than entering a door or climbing stairs leave both exceptions
            // null, so no portal is exempt.
            CommonDoor.EnterDoor enterDoor = sim.CurrentInteraction as CommonDoor.EnterDoor;
            CommonDoor door = null;
            if (enterDoor != null) {
                door = enterDoor.Target;
            }
            Stairs.ClimbStairs climbStairsInteraction = sim.CurrentInteraction as Stairs.ClimbStairs;
            Stairs stairs = null;
            if (climbStairsInteraction != null) {
                stairs = climbStairsInteraction.Target;
            }
            Lot lot = sim.LotCurrent;
            if ((lot != null) && (lot.TombRoomManager != null)) {
                AddForbiddenPortalsToRouteForLot(r, lot, door, stairs);
            }
            LotLocation lotLocation = LotLocation.Invalid;
            // Resolves the destination point to a lot id; a point on no known lot gives a null
            // lot2, and that lot is then skipped.
            ulong lotId = World.GetLotLocation(point, ref lotLocation);
            Lot lot2 = LotManager.GetLot(lotId);
            if ((lot2 != lot) && (lot2 != null) && (lot2.TombRoomManager != null)) {
                AddForbiddenPortalsToRouteForLot(r, lot2, door, stairs);
            }
        }

        /// <summary>
        /// Room 0 and rooms missing from the table are ignored. The marker becomes a sphere seed
        /// for the fog effect, and then each foggable object whose root lies in the room fades out.
        /// Doors and windows connecting to the room stay visible when their other side is an
        /// unfogged room, so a fogged room's entrance can still be seen from outside.
        /// </summary>
        void FogRoomWithTombRoomMarker(TombRoomMarker marker)
        {
            short roomId = GetRoomId(marker);
            if (roomId == 0) {
                return;
            }
            if (!mTombRoomInfoTable.ContainsKey(roomId)) {
                return;
            }
            Lot lot = Lot;
            World.FogOfExplorationSetFadeTime(kSecondsToFadeFoggedRoom);
            World.SetRoomMarkerSeed(marker.ObjectId, RoomMarkerTypes.Sphere);
            foreach (GameObject gameObject in lot.GetObjects<GameObject>()) {
                if (!IsObjectFoggable(gameObject)) {
                    continue;
                }
                IGameObject objWeCareAbout = GetObjectWhoseRoomWeCareAbout(gameObject);
                if (!(objWeCareAbout is RoomConnectionObject)) {
                    // not a door or window
                    if (GetRoomId(objWeCareAbout) != roomId) {
                        continue;
                    }
                }
                else {
                    RoomConnectionObject roomConnectionObject = objWeCareAbout as RoomConnectionObject;
                    if (!roomConnectionObject.ConnectsToRoom(roomId, eRoomDefinition.NativeRoom)) {
                        continue;
                    }
                    // Passing true lets hidden rooms count as the fogged side, which matches the
                    // fogging of hidden rooms themselves.
                    if (DoesObjectConnectAFoggedRoomToAnUnfoggedRoom(roomConnectionObject, true)) {
                        continue;
                    }
                }

                FogObject(gameObject);
            }
        }

        /// <summary>
        /// The reverse of FogRoomWithTombRoomMarker. Every marker found in the room clears its
        /// sphere seed, and objects in the room, along with doors and windows connecting to it, get
        /// their remembered opacity back. Hidden room markers are restored even if they are not
        /// foggable. Unlike fogging, a door is unfogged here whatever lies on its other side.
        /// </summary>
        public void UnfogRoomWithTombRoomMarker(TombRoomMarker marker)
        {
            short roomId = GetRoomId(marker);
            if (roomId == 0) {
                return;
            }
            if (!mTombRoomInfoTable.ContainsKey(roomId)) {
                return;
            }
            Lot lot = Lot;
            foreach (GameObject gameObject in lot.GetObjects<GameObject>()) {
                IGameObject objWeCareAbout = GetObjectWhoseRoomWeCareAbout(gameObject);
                if (!(objWeCareAbout is RoomConnectionObject)) {
                    // not a door or window
                    if (GetRoomId(objWeCareAbout) != roomId) {
                        continue;
                    }
                }
                else {
                    RoomConnectionObject roomConnectionObject = objWeCareAbout as RoomConnectionObject;
                    if (!roomConnectionObject.ConnectsToRoom(roomId, eRoomDefinition.NativeRoom)) {
                        continue;
                    }
                }

                if (gameObject is TombRoomMarker) {
                    World.FogOfExplorationSetFadeTime(kSecondsToFadeFoggedRoom);
                    World.ClearRoomMarkerSeed(gameObject.ObjectId, RoomMarkerTypes.Sphere);
                }

                if (IsObjectFoggable(gameObject) || gameObject is HiddenRoomMarker) {
                    UnfogObject(gameObject);
                }
            }
        }

        /// <summary>
        /// Changes only what is drawn and records no visit. Callers that need the visit recorded
        /// use UnfogRoom(short, Sim).
        /// </summary>
        void UnfogRoom(short roomId)
        {
            if (roomId == 0) {
                return;
            }
            if (!mTombRoomInfoTable.ContainsKey(roomId)) {
                return;
            }
            TombRoomMarker marker = GetTombRoomMarkerInRoom(roomId);
            if (marker != null) {
                UnfogRoomWithTombRoomMarker(marker);
            }
        }

        /// <summary>
        /// Hidden rooms are included, because any table entry qualifies.
        /// </summary>
        void UnfogAllRooms()
        {
            foreach (TombRoomMarker marker in Lot.GetObjects<TombRoomMarker>()) {
                short roomId = GetRoomId(marker);
                if (mTombRoomInfoTable.ContainsKey(roomId)) {
                    UnfogRoomWithTombRoomMarker(marker);
                }
            }
        }

        /// <summary>
        /// Skips hidden rooms, so they stay fogged while tomb rooms are opened for restricted build
        /// and buy.
        /// </summary>
        void UnfogAllTombRooms()
        {
            foreach (TombRoomMarker marker in Lot.GetObjects<TombRoomMarker>()) {
                short roomId = GetRoomId(marker);
                TombRoomInfo tombRoomInfo = null;
                if (mTombRoomInfoTable.TryGetValue(roomId, out tombRoomInfo)) {
                    if (tombRoomInfo.TombType != TombType.NonTomb) {
                        UnfogRoomWithTombRoomMarker(marker);
                    }
                }
            }
        }

        /// <summary>
        /// Only fogs; rooms that should be visible are not unfogged here. That is why
        /// RefogAppropriateRooms exists for cases where the visited state can go either way.
        /// </summary>
        void FogAppropriateRooms()
        {
            foreach (TombRoomMarker marker in Lot.GetObjects<TombRoomMarker>()) {
                short roomId = GetRoomId(marker);
                if (!mTombRoomInfoTable.ContainsKey(roomId)) {
                    continue;
                }
                if (!IsRoomFogged(roomId)) {
                    continue;
                }
                FogRoomWithTombRoomMarker(marker);
            }
        }

        /// <summary>
        /// Works in two passes. The first sets or clears each marker's fog seed and collects the
        /// ids of fogged rooms. The second fogs or unfogs each foggable object from that set. A
        /// door or window fogs only when all of its connected rooms are fogged, and one with no
        /// connections stays fogged because fogObject starts true. Other objects are judged by
        /// their root's floor position.
        /// </summary>
        void RefogAppropriateRooms()
        {
            PairedListDictionary<short, bool> fogMarkers = new PairedListDictionary<short, bool>();
            Lot lot = Lot;
            foreach (TombRoomMarker marker in lot.GetObjects<TombRoomMarker>()) {
                // Uses the marker's floor position directly rather than GetRoomId, so the
                // tomb-room-id path for objects is not used here.
                short roomId = World.GetRoomId(marker.PositionOnFloor, eRoomDefinition.NativeRoom);
                if (!mTombRoomInfoTable.ContainsKey(roomId)) {
                    continue;
                }
                World.FogOfExplorationSetFadeTime(kSecondsToFadeFoggedRoom);
                if (IsRoomFogged(roomId)) {
                    World.SetRoomMarkerSeed(marker.ObjectId, RoomMarkerTypes.Sphere);
                    fogMarkers[roomId] = true;
                }
                else {
                    World.ClearRoomMarkerSeed(marker.ObjectId, RoomMarkerTypes.Sphere);
                }
            }
            foreach (GameObject gameObject in lot.GetObjects<GameObject>()) {
                bool fogObject = false;
                if (IsObjectFoggable(gameObject)) {
                    IGameObject objectWhoseRoomWeCareAbout = GetObjectWhoseRoomWeCareAbout(gameObject);
                    if (objectWhoseRoomWeCareAbout is RoomConnectionObject) {
                        RoomConnectionObject roomConnectionObject = objectWhoseRoomWeCareAbout as RoomConnectionObject;
                        fogObject = true;
                        int[] rooms = roomConnectionObject.GetRoomConnections(eRoomDefinition.NativeRoom);
                        foreach (int room in rooms) {
                            short roomId = (short)room;
                            if (fogMarkers.ContainsKey(roomId)) {
                                continue;
                            }
                            fogObject = false;
                            break;
                        }
                    }
                    else {
                        short roomId = World.GetRoomId(objectWhoseRoomWeCareAbout.PositionOnFloor, eRoomDefinition.NativeRoom);
                        fogObject = fogMarkers.ContainsKey(roomId);
                    }
                    if (fogObject) {
                        FogObject(gameObject);
                    }
                    else {
                        UnfogObject(gameObject);
                    }
                }
            }
        }

        private static bool ShouldAdjacentRoomsUnfogIfDoorIsAdjacentToUnfoggedRoom(CommonDoor door)
        {
            // we don't want double wide doors to unfog on peek because when you walk to them the intermediate door you are closest to opens up
            // and then closes.  This fires the "unfog on peek rule" unexpectedly resulting in us peaking into whatever room you are walking to
            // without intentions of entering that room.  We do however only want to fog adjacent rooms as soon as the door frame can be seen
            // through the DoorArch or DoorDoubleArch
            if (door is DoorSingleArch || door is DoorDoubleArch) {
                // Open arches, and non-animated doors that are open, count as see-through. All
                // other doors return false, so adjacent rooms stay fogged behind them.
                return true;
            }
            NonAnimatedDoor nonAnimatedDoor = door as NonAnimatedDoor;
            if ((nonAnimatedDoor != null) && nonAnimatedDoor.IsOpen) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each see-through door touching the given room, the room on its other side is
        /// unfogged when it is in the table. This goes through UnfogRoom(id, actor), so it also
        /// counts as a visit by the actor's household.
        /// </summary>
        void UnfogAdjacentRooms(Sim actor, short roomId, Lot lot)
        {
            foreach (CommonDoor door in lot.GetObjects<CommonDoor>()) {
                if (!door.ConnectsToRoom(roomId, eRoomDefinition.NativeRoom)) {
                    continue;
                }
                if (!ShouldAdjacentRoomsUnfogIfDoorIsAdjacentToUnfoggedRoom(door)) {
                    continue;
                }
                short adjacentRoomId = (short)door.GetAdjoiningRoom(roomId, eRoomDefinition.NativeRoom);
                TombRoomInfo tombRoomInfo;
                if (mTombRoomInfoTable.TryGetValue(adjacentRoomId, out tombRoomInfo)) {
                    UnfogRoom(adjacentRoomId, actor);
                }
            }
        }

        /// <summary>
        /// The ids are collected first and removed afterward, because a Dictionary cannot be
        /// changed while it is being enumerated. Entries whose object no longer resolves or has
        /// been destroyed are dropped.
        /// </summary>
        void DeleteExtraneousDesiredOpacityEntries()
        {
            List<ObjectGuid> extraneousDesiredOpacityEntries = new List<ObjectGuid>();
            foreach (KeyValuePair<ObjectGuid, float> kvp in mDesiredOpacities) {
                GameObject gameObject = kvp.Key.ObjectFromId<GameObject>();
                if ((gameObject == null) || gameObject.HasBeenDestroyed) {
                    extraneousDesiredOpacityEntries.Add(kvp.Key);
                }
            }
            foreach (ObjectGuid key in extraneousDesiredOpacityEntries) {
                mDesiredOpacities.Remove(key);
            }
        }

        /// <summary>
        /// Runs after world load for each lot that has a manager, so entries for objects destroyed
        /// while saved are not carried forward.
        /// </summary>
        static void PostWorldLoadFixup()
        {
            foreach (Lot lot in LotManager.Lots) {
                if (lot.TombRoomManager != null) {
                    lot.TombRoomManager.DeleteExtraneousDesiredOpacityEntries();
                }
            }
        }

        /// <summary>
        /// All four tomb buffs are removed first, so at most one is active. A NonTomb type, or any
        /// type not listed, only removes them.
        /// </summary>
        void AddTombRoomBuff(Sim sim, TombType tombType)
        {
            RemoveTombRoomBuff(sim);
            switch (tombType) {
                case TombType.Death:
                    sim.BuffManager.AddElement(BuffNames.TombTypeDeath, Origin.FromTombRoom);
                    break;

                case TombType.Fire:
                    sim.BuffManager.AddElement(BuffNames.TombTypeFire, Origin.FromTombRoom);
                    break;

                case TombType.Magic:
                    sim.BuffManager.AddElement(BuffNames.TombTypeMagic, Origin.FromTombRoom);
                    break;

                case TombType.Water:
                    sim.BuffManager.AddElement(BuffNames.TombTypeWater, Origin.FromTombRoom);
                    break;
            }
        }

        void RemoveTombRoomBuff(Sim sim)
        {
            sim.BuffManager.RemoveElement(BuffNames.TombTypeDeath);
            sim.BuffManager.RemoveElement(BuffNames.TombTypeFire);
            sim.BuffManager.RemoveElement(BuffNames.TombTypeMagic);
            sim.BuffManager.RemoveElement(BuffNames.TombTypeWater);
        }

        /// <summary>
        /// Plays only when the selected sim's household has not been in the room yet, so
        /// OnSimsRoomChanged must call it before UnfogRoom marks the visit. The chance depends on
        /// room size in quadrants: below 75 uses kSmallRoomChance, below 150 kMediumRoomChance, and
        /// anything larger kLargeRoomChance. A 100-quadrant room therefore plays with 0.7.
        /// </summary>
        void PlayAwedOverlay(TombRoomInfo tombRoomInfo, Sim sim, ulong lotID, int roomID)
        {
            if (PlumbBob.SelectedActor != null && !tombRoomInfo.HasHouseholdBeenToThisRoom(PlumbBob.SelectedActor.SimDescription.HouseholdMembers))
            {
                EnvironmentRoomInfo info = World.GetInformationAboutRoom(lotID, roomID);

                uint roomSize = info.roomData.sizeInTileQuadrants;

                // Every branch below overwrites this starting value.
                float chanceOfPlayingAnim = 0.5f;
                if (roomSize < kMediumTombRoomSize) {
                    chanceOfPlayingAnim = kSmallRoomChance;
                }
                else if (roomSize < kLargeTombRoomSize) {
                    chanceOfPlayingAnim = kMediumRoomChance;
                }
                else {
                    chanceOfPlayingAnim = kLargeRoomChance;
                }

                if (RandomUtil.RandomChance01(chanceOfPlayingAnim)) {
                    sim.PlayReaction(ReactionTypes.Awe, ReactionSpeed.NowOrLater);
                }
            }
        }

        public void OnEnterBuildBuyMode()
        {
            // Switching directly between build and buy skips unfogging, because that was already
            // done on entry.
            if ((GameStates.PrevInWorldStateId != InWorldState.SubState.BuildMode) &&
                (GameStates.PrevInWorldStateId != InWorldState.SubState.BuyMode)) {
                // With build/buy restricted in buildings and buy debug off, only tomb rooms are
                // opened and hidden rooms stay fogged.
                if (Commands.sRestrictBuildBuyInBuildings && !Sims3.UI.BuyController.IsBuyDebugEnabled()) {
                    UnfogAllTombRooms();
                }
                else {
                    UnfogAllRooms();
                }
            }
            // Markers receive the current table so edits in build or buy act on marker data.
            // OnExitBuildBuyMode reads them back.
            SendTombRoomInfoToTombRoomMarkers();
            UpdateTombMusic();
        }

        /// <summary>
        /// Order matters: the table is rebuilt from the possibly edited markers before fogging
        /// decides which rooms to hide.
        /// </summary>
        public void OnExitBuildBuyMode()
        {
            RetrieveTombRoomInfoFromTombRoomMarkers();
            FogAppropriateRooms();
            UpdateTombMusic();
        }

        /// <summary>
        /// Before export, markers receive the table and every room is unfogged, so the exported
        /// objects keep their normal opacity.
        /// </summary>
        public void OnPreExport()
        {
            SendTombRoomInfoToTombRoomMarkers();
            UnfogAllRooms();
        }

        public void OnPostExport()
        {
            FogAppropriateRooms();
        }

        /// <summary>
        /// An imported lot has only marker data, so the table is rebuilt from it before fog is
        /// applied.
        /// </summary>
        public void OnPostImport()
        {
            RetrieveTombRoomInfoFromTombRoomMarkers();
            FogAppropriateRooms();
        }

        /// <summary>
        /// Fog depends on the selected household's visits, so every lot with a manager is refogged
        /// when the household changes. Nothing happens while a move is in progress or when the
        /// household is null.
        /// </summary>
        public static void OnChangeHousehold(Household household)
        {
            if ((household == null) || GameplayMovingModel.MovingCurrentlyInProgress) {
                return;
            }
            foreach (Lot lot in LotManager.Lots) {
                if (lot == null) {
                    continue;
                }
                if (lot.TombRoomManager == null) {
                    continue;
                }
                lot.TombRoomManager.RefogAppropriateRooms();
            }
        }

        /// <summary>
        /// Level 0 is always allowed, as is any level without inside rooms. Other levels are
        /// allowed only when at least one of their rooms is unfogged; for example, a level whose
        /// rooms 7 and 8 are both fogged cannot be shown.
        /// </summary>
        public bool CanChangeLotCameraLevel(int newLotLevel)
        {
            Lot lot = Lot;
            if ((newLotLevel == 0) || (lot == null)) {
                return true;
            }
            int[] roomsAtLevel = World.GetInsideRoomsAtLevel(mLotId, newLotLevel, eRoomDefinition.NativeRoom);
            if (roomsAtLevel.Length == 0) {
                return true;
            }
            foreach (int room in roomsAtLevel) {
                short roomId = (short)room;
                if (!IsRoomFogged(roomId)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Must be paired with Shutdown. Removing a new delegate for the same static method
        /// detaches the one added here.
        /// </summary>
        public static void Startup()
        {
            Route.AboutToPlanCallback += new Route.AboutToPlanDelegate(AboutToPlanRouteCallback);
        }

        public static void Shutdown()
        {
            Route.AboutToPlanCallback -= new Route.AboutToPlanDelegate(AboutToPlanRouteCallback);
        }

        /// <summary>
        /// Order matters. World builder data may create managers and rebuild tables, stale opacity
        /// entries are then purged, the sim-selected listener is replaced rather than duplicated,
        /// and finally each managed lot is fogged.
        /// </summary>
        public static void PostWorldStartup()
        {
            LoadWorldBuilderData();
            PostWorldLoadFixup();

            if (sOnSimSelectedEventListener != null) {
                EventTracker.RemoveListener(sOnSimSelectedEventListener);
                sOnSimSelectedEventListener = null;
            }
            sOnSimSelectedEventListener = EventTracker.AddListener(EventTypeId.kEventSimSelected, OnSimSelected);

            foreach (Lot lot in LotManager.AllLots) {
                if (lot.TombRoomManager != null) {
                    lot.TombRoomManager.FogAppropriateRooms();
                }
            }
        }

        /// <summary>
        /// Every room on the lot, hidden rooms included, gets the same visited flag. The lot is
        /// then refogged, since rooms may need to become visible or hidden.
        /// </summary>
        public void SetWhetherOrNotHouseholdHasBeenToThisLot(List<ulong> householdMembers, bool hasBeenToLot)
        {
            foreach (TombRoomInfo tombRoomInfo in mTombRoomInfoTable.Values) {
                tombRoomInfo.SetWhetherOrNotHouseholdHasBeenToThisRoom(householdMembers, hasBeenToLot);
            }
            RefogAppropriateRooms();
        }

        /// <summary>
        /// Debugging aid. Markers are grouped by room, and for each room holding more than one
        /// marker, every marker in it gets a modal notification and a red box drawn for 3 seconds.
        /// If no room has duplicates, a single notification says so.
        /// </summary>
        public void CheckForAndDrawConflictingTombRoomMarkers()
        {
            Lot lot = Lot;

            Dictionary<short, List<TombRoomMarker>> markers = new Dictionary<short, List<TombRoomMarker>>();
            foreach (TombRoomMarker marker in lot.GetObjects<TombRoomMarker>()) {
                short roomId = GetRoomId(marker);
                List<TombRoomMarker> markerList;
                if (!markers.TryGetValue(roomId, out markerList)) {
                    markerList = new List<TombRoomMarker>();
                    markers.Add(roomId, markerList);
                }
                markerList.Add(marker);
            }

            // TNS is that there are multiple tomb room markers in a particular room
            bool foundDuplicateMarkers = false;
            foreach (KeyValuePair<short, List<TombRoomMarker>> pair in markers) {
                if (pair.Value.Count > 1) {
                    foundDuplicateMarkers = true;
                    foreach (TombRoomMarker marker in pair.Value) {
                        StyledNotification.Format format = new StyledNotification.Format(LocalizeString("DuplicateMarkersFoundTNS", pair.Key, marker.RoomId, marker.Level), StyledNotification.NotificationStyle.GameModalMessage);
                        StyledNotification.Show(format);
                        // The box is the marker's local bounds, rotated to the marker's forward
                        // direction and then moved to its position.
                        BoundingBox bb = new BoundingBox();
                        Quaternion quaternion = Quaternion.MakeFromForwardVector(marker.ForwardVector);
                        bb.min = Quaternion.VRotate(quaternion, marker.BoundingBox.min) + marker.Position;
                        bb.max = Quaternion.VRotate(quaternion, marker.BoundingBox.max) + marker.Position;
                        DebugDraw.DrawBoxTimed(bb, Color.Preset.Red, 3.0f);
                    }
                }
            }

            // TNS is that there are no duplicate tomb room markers
            if (!foundDuplicateMarkers) {
                StyledNotification.Format format = new StyledNotification.Format(LocalizeString("NoDuplicateMarkersTNS"), StyledNotification.NotificationStyle.GameModalMessage);
                StyledNotification.Show(format);
            }
        }

        #endregion

        #region class functions and properties that can be called from other scripts


        public static bool IsObjectFoggable(IGameObject gameObject)
        {
            // the reason we're doing this recursive solution is that the IDoNotGetFogged object can be at any parentage level under the lot
            // and any object with IDoNotGetFogged high up in the parentage chain needs to be excluded
            for (IGameObject parent = gameObject; parent != null; parent = parent.Parent) {
                if (parent is IDoNotGetFogged) {
                    return false;
                }
            }
            // A null object skips the loop and counts as foggable.
            return true;
        }

        /// <summary>
        /// Returns null for rooms not in the table. The int id is narrowed to short to match the
        /// table keys.
        /// </summary>
        public TombRoomInfo GetTombRoomInfo(int roomId)
        {
            TombRoomInfo tombRoomInfo = null;
            mTombRoomInfoTable.TryGetValue((short)roomId, out tombRoomInfo);
            return tombRoomInfo;
        }

        public static bool IsObjectInATombOrHiddenRoom(IGameObject gameObject)
        {
            return IsObjectInATombOrHiddenRoom(gameObject, true);
        }

        public static bool IsObjectInATombRoom(IGameObject gameObject)
        {
            return IsObjectInATombOrHiddenRoom(gameObject, false);
        }

        /// <summary>
        /// With a manager and a non-empty table, the answer comes from the table, and hidden rooms
        /// count only when allowHidden is set. Otherwise, outside live mode, the markers on the lot
        /// are compared with the object's room directly, skipping hidden markers unless allowHidden
        /// is set. In live mode, that fallback case returns false.
        /// </summary>
        public static bool IsObjectInATombOrHiddenRoom(IGameObject gameObject, bool allowHidden)
        {
            if (gameObject == null) {
                return false;
            }

            IGameObject objectWhoseRoomWeCareAbout = GetObjectWhoseRoomWeCareAbout(gameObject);
            Lot lot = objectWhoseRoomWeCareAbout.LotCurrent;
            if (lot == null) {
                return false;
            }
            // short.MinValue marks the room id as not yet computed.
            short roomId = -32768;
            TombRoomManager tombRoomManager = lot.TombRoomManager;
            if ((tombRoomManager != null) && tombRoomManager.HasAnyTombOrHiddenRooms()) {
                roomId = GetRoomId(objectWhoseRoomWeCareAbout);
                TombRoomInfo tombRoomInfo;
                if (!tombRoomManager.mTombRoomInfoTable.TryGetValue(roomId, out tombRoomInfo)) {
                    return false;
                }
                if (allowHidden) {
                    return true;
                } else {
                    return (tombRoomInfo.TombType != TombType.NonTomb);
                }
            }
            else if (!GameStates.IsLiveState) {
                if (roomId == -32768) {
                    roomId = GetRoomId(objectWhoseRoomWeCareAbout);
                }
                foreach (TombRoomMarker tombRoomMarker in lot.GetObjects<TombRoomMarker>()) {
                    if (!allowHidden && (tombRoomMarker is HiddenRoomMarker)) {
                        continue;
                    }
                    if (roomId == GetRoomId(tombRoomMarker)) {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsObjectInATombRoom(LotLocation ll)
        {
            // Resolves the room from a lot-relative location. Hidden rooms return false.
            short roomId = World.GetRoomId(Lot.LotId, ll, eRoomDefinition.NativeRoom);
            return IsRoomInTomb(roomId);
        }

        public static bool IsPointInATombOrHiddenRoom(Vector3 point)
        {
            Lot lot = LotManager.GetLotAtPoint(point);
            // Lots without a manager or without any table entries return early, so no room lookup
            // happens on them.
            if ((lot == null) || (lot.TombRoomManager == null) || !lot.TombRoomManager.HasAnyTombOrHiddenRooms()) {
                return false;
            }
            short roomId = GetRoomId(point);
            return lot.TombRoomManager.IsRoomInTombOrHidden(roomId);
        }

        public static bool IsPointInATombRoom(Vector3 point)
        {
            Lot lot = LotManager.GetLotAtPoint(point);
            // Checks HasAnyTombRooms rather than the general count, so lots holding only hidden
            // rooms exit early.
            if ((lot == null) || (lot.TombRoomManager == null) || !lot.TombRoomManager.HasAnyTombRooms()) {
                return false;
            }
            short roomId = GetRoomId(point);
            return lot.TombRoomManager.IsRoomInTomb(roomId);
        }

        /// <summary>
        /// Lot objects are never fogged. Doors, windows and stairs count as fogged only when every
        /// room they connect is fogged. Other objects use their root's room, and useCachedValues
        /// chooses the autonomy household cache.
        /// </summary>
        public static bool IsObjectInAFoggedRoom(IGameObject gameObject, bool useCachedValues)
        {
            if ((gameObject == null) || (gameObject is Lot)) {
                return false;
            }

            IGameObject objectWhoseRoomWeCareAbout = GetObjectWhoseRoomWeCareAbout(gameObject);
            Lot lot = objectWhoseRoomWeCareAbout.LotCurrent;
            if ((lot == null) || (lot.TombRoomManager == null) || !lot.TombRoomManager.HasAnyTombOrHiddenRooms()) {
                return false;
            }
            else if (objectWhoseRoomWeCareAbout is RoomConnectionObject) {
                RoomConnectionObject roomConnectionObject = objectWhoseRoomWeCareAbout as RoomConnectionObject;
                return lot.TombRoomManager.DoesObjectConnectOnlyFoggedRooms(roomConnectionObject);
            }
            else if (objectWhoseRoomWeCareAbout is Stairs) {
                Stairs stairs = objectWhoseRoomWeCareAbout as Stairs;
                return lot.TombRoomManager.DoesObjectConnectOnlyFoggedRooms(stairs);
            }
            else {
                short roomId = GetRoomId(objectWhoseRoomWeCareAbout);
                return lot.TombRoomManager.IsRoomFogged(roomId, useCachedValues);
            }
        }

        public static bool IsObjectInAFoggedRoom(IGameObject gameObject)
        {
            return IsObjectInAFoggedRoom(gameObject, false);
        }

        public static bool IsPointInAFoggedRoom(Vector3 point)
        {
            Lot lot = LotManager.GetLotAtPoint(point);
            if ((lot == null) || (lot.TombRoomManager == null) || !lot.TombRoomManager.HasAnyTombOrHiddenRooms()) {
                return false;
            }
            short roomId = GetRoomId(point);
            return lot.TombRoomManager.IsRoomFogged(roomId);
        }

        /// <summary>
        /// Tells the caller whether the opacity may be applied now. For a foggable object on a
        /// managed lot, the requested value is stored first, and the request is refused while the
        /// object's room is fogged outside build/buy-like states. For example, a lamp in a fogged
        /// room asking for 0.5 gets false, and unfogging later restores 0.5.
        /// </summary>
        static bool AskPermissionToSetOpacity(GameObject gameObject, float opacity)
        {
            if (gameObject == null) {
                return false;
            }

            if (!IsObjectFoggable(gameObject)) {
                return true;
            }

            Lot lot = gameObject.LotCurrent;
            if (lot == null) {
                return true;
            }
            TombRoomManager tombRoomManager = lot.TombRoomManager;
            if (tombRoomManager == null) {
                return true;
            }

            short roomId = GetRoomId(gameObject);
            // 1.0 is the default UnfogObject uses when no value is stored, so storing it is
            // unnecessary.
            if (opacity == 1.0f) {
                tombRoomManager.mDesiredOpacities.Remove(gameObject.ObjectId);
            }
            else {
                tombRoomManager.mDesiredOpacities[gameObject.ObjectId] = opacity;
            }

            return !tombRoomManager.IsRoomFogged(roomId) || GameStates.IsBuildBuyLikeState;
        }

        public static void SetOpacity(GameObject gameObject, float opacity, float transitionTime)
        {
            if (AskPermissionToSetOpacity(gameObject, opacity)) {
                World.ObjectSetOpacity(gameObject.ObjectId, opacity, transitionTime);
            }
        }

        /// <summary>
        /// Only the final opacity2 is checked and stored, because it is the value the object
        /// settles on.
        /// </summary>
        public static void SetOpacityTransition(GameObject gameObject, float opacity1, float transitionTime, float opacity2)
        {
            if (AskPermissionToSetOpacity(gameObject, opacity2)) {
                World.ObjectSetOpacityTransition(gameObject.ObjectId, opacity1, transitionTime, opacity2);
            }
        }

        #endregion

        #region non-class functions and properties that can be called from other scripts

        /// <summary>
        /// Order matters here. Adjacent rooms are unfogged first and the active sim's music and
        /// entry sound are refreshed. A room outside the table ends the tomb situation and removes
        /// the tomb and adventuring buffs. A hidden room returns early, before the awe reaction,
        /// the room's own unfog and the tomb events. A tomb room gets its buff, then awe, then
        /// unfog, then events.
        /// </summary>
        public void OnSimsRoomChanged(Actors.Sim actor, int previousRoomId, Lot previousLot)
        {
            short roomId = GetRoomId(actor);
            List<ulong> householdMembers = actor.SimDescription.HouseholdMembers;
            Lot lot = Lot;

            UnfogAdjacentRooms(actor, roomId, lot);

            if (actor.IsActiveSim) {
                UpdateTombMusic();
                PlayTombEntrySound();
            }

            TombRoomInfo tombRoomInfo;
            if (!mTombRoomInfoTable.TryGetValue(roomId, out tombRoomInfo)) {
                SneakOntoLotSituation.LeaveTombRoom(actor);
                RemoveTombRoomBuff(actor);
                actor.BuffManager.RemoveElement(BuffNames.Adventuring);
                return;
            }
            if (tombRoomInfo.TombType == TombType.NonTomb) {
                return;
            }
            SneakOntoLotSituation.EnterTombRoom(actor);
            AddTombRoomBuff(actor, tombRoomInfo.TombType);
            if (actor.HasTrait(TraitNames.Adventurous)) {
                // Added with a duration of -1 and origin FromTombRoom. It is removed when the sim
                // moves to a room outside the table.
                actor.BuffManager.AddElement(BuffNames.Adventuring, -1.0f, Origin.FromTombRoom);
            }
            // Must run before UnfogRoom, because the awe check reads the visited flag that
            // UnfogRoom sets.
            PlayAwedOverlay(tombRoomInfo, actor, actor.LotCurrent.LotId, actor.RoomId);
            UnfogRoom(roomId, actor);
            Tutorialette.TriggerLesson(Lessons.TombTech, actor);

            EventTracker.SendEvent(new StringEvent(EventTypeId.kSimEnterSpecificTombRoom, actor, null, tombRoomInfo.Owner.AdventureKey));
            EventTracker.SendEvent(new StringEvent(EventTypeId.kSimEnterTombRoomOnSpecificLot, actor, null, lot.AddressLocalizationKey));

            TombRoomInfo prevTombRoomInfo;
            // kSimEnteredTomb fires only when the sim comes from another lot, from a room missing
            // from this lot's table, or from a hidden room. Moving from one tomb room to another
            // does not fire it again.
            if ((previousLot != actor.LotCurrent) || 
                !mTombRoomInfoTable.TryGetValue((short) previousRoomId, out prevTombRoomInfo) || 
                (prevTombRoomInfo.TombType == TombType.NonTomb)) {
                EventTracker.SendEvent(new StringEvent(EventTypeId.kSimEnteredTomb, actor, Lot, tombRoomInfo.Owner.AdventureKey));
            }

            // Every household member on the same lot receives completion credit. Stats and the
            // first-time event come only from a new credit, and only the acting sim gets the
            // notification. kSimCompletedTomb is sent for each such sim whether or not the credit
            // was new.
            if (tombRoomInfo.IsFinalRoom) {
                foreach (Sim sim in actor.Household.Sims) {
                    if (sim.LotCurrent != actor.LotCurrent) {
                        continue;
                    }
                    if (tombRoomInfo.GiveCompletionCredit(sim)) {
                        sim.SimDescription.TombStats.AddExploredTomb();
                        EventTracker.SendEvent(new Event(EventTypeId.kSimFullyExploredTombForFirstTime, sim));
                        if (sim == actor) {
                            string tombText = tombRoomInfo.TnsText;
                            // TnsText is used as a localization key when one exists for it, and
                            // otherwise as literal text.
                            if (Localization.HasLocalizationString(tombRoomInfo.TnsText)) {
                                tombText = Localization.LocalizeString(tombRoomInfo.TnsText);
                            }
                            actor.ShowTNSAndPlayStingIfSelectable(Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/TombText/Completion:Description", tombText, actor), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, actor.ObjectId, kTombCompletionSoundName);
                        }
                    }
                    EventTracker.SendEvent(new StringEvent(EventTypeId.kSimCompletedTomb, sim, Lot, tombRoomInfo.Owner.AdventureKey));
                }
            }
        }

        /// <summary>
        /// Returns true once both a fogged side and an unfogged side have been seen. When
        /// allowHiddenRooms is false, a fogged hidden room counts as an unfogged side. For example,
        /// a door between fogged tomb room 4 and unfogged room 2 gives true, and a door between two
        /// fogged tomb rooms gives false.
        /// </summary>
        public bool DoesObjectConnectAFoggedRoomToAnUnfoggedRoom(RoomConnectionObject roomConnectionObject, bool allowHiddenRooms)
        {
            bool connectedToNonFoggedRoom = false;
            bool connectedToFoggedRoom = false;
            int[] rooms = roomConnectionObject.GetRoomConnections(eRoomDefinition.NativeRoom);
            foreach (int room in rooms) {
                short roomId = (short)room;
                if (IsRoomFogged(roomId)) {
                    if (IsRoomInTomb(roomId) || allowHiddenRooms) {
                        connectedToFoggedRoom = true;
                    } else {
                        connectedToNonFoggedRoom = true;
                    }
                }
                else {
                    connectedToNonFoggedRoom = true;
                }
                if (connectedToFoggedRoom && connectedToNonFoggedRoom) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the same result as DoesObjectConnectAFoggedRoomToAnUnfoggedRoom with
        /// allowHiddenRooms false, because only fogged tomb rooms count as the fogged side.
        /// </summary>
        public bool DoesObjectConnectAFoggedTombRoomToAnUnfoggedRoom(RoomConnectionObject roomConnectionObject)
        {
            bool connectedToNonFoggedRoom = false;
            bool connectedToFoggedRoom = false;
            int[] rooms = roomConnectionObject.GetRoomConnections(eRoomDefinition.NativeRoom);
            foreach (int room in rooms) {
                short roomId = (short)room;
                if (IsRoomFogged(roomId) && IsRoomInTomb(roomId)) {
                    connectedToFoggedRoom = true;
                }
                else {
                    connectedToNonFoggedRoom = true;
                }
                if (connectedToFoggedRoom && connectedToNonFoggedRoom) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The index of the first fogged room in the native-room list is used to read the list
        /// returned by the parameterless GetRoomConnections. The code therefore relies on the two
        /// lists sharing order and length. When no room is fogged, 36863 is returned.
        /// </summary>
        public int GetFoggedRoutingRoomIdConnectedToThisObject(RoomConnectionObject roomConnectionObject)
        {
            int[] rooms = roomConnectionObject.GetRoomConnections(eRoomDefinition.NativeRoom);
            for (int i = 0; i < rooms.Length; i++) {
                if (IsRoomFogged((short)rooms[i])) {
                    return roomConnectionObject.GetRoomConnections()[i];
                }
            }
            return 36863;
        }

        /// <summary>
        /// Adds a manager when the lot holds at least one marker and removes it when none remain.
        /// An existing manager is kept along with its stored opacities. The return value tells the
        /// caller whether it should rebuild the table.
        /// </summary>
        public static bool CreateOrRemoveTombRoomManagerFromLotAsNecessary(Lot lot)
        {
            if (lot == null) {
                return false;
            }
            bool haveTombRoomMarkers = (lot.CountObjects<TombRoomMarker>() > 0U);
            if (haveTombRoomMarkers) {
                if (lot.TombRoomManager == null) {
                    lot.TombRoomManager = new TombRoomManager(lot.LotId);
                }
            } else if (lot.TombRoomManager != null) {
                lot.TombRoomManager = null;
            }
            return haveTombRoomMarkers;
        }

        public bool DoesObjectConnectAnyTombRooms(RoomConnectionObject roomConnectionObject)
        {
            // Hidden rooms do not count; only entries with a tomb type return true.
            int[] rooms = roomConnectionObject.GetRoomConnections(eRoomDefinition.NativeRoom);
            foreach (int room in rooms) {
                short roomId = (short)room;
                if (IsRoomInTomb(roomId)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves an adventure key to its marker object and returns that marker's lot id. An
        /// unknown key, or an id that does not resolve to a TombRoomMarker, gives 0.
        /// </summary>
        public static ulong GetTombMarkerLotId(string markerName)
        {
            ObjectGuid markerId;
            if (!AdventureComponent.AdventureKeys.TryGetValue(markerName, out markerId)) {
                return 0UL;
            }

            TombRoomMarker marker = markerId.ObjectFromId<TombRoomMarker>();
            if (marker == null) {
                return 0UL;
            }
            return marker.LotCurrent.LotId;
        }

        #endregion

        public bool UnfogRoom(short roomId, Sim sim)
        {
            // The household is marked as having visited the room whether or not it was fogged.
            // Only an actual unfog counts toward explored-room stats and refreshes the level
            // display. Rooms not in the table are skipped; UnfogRoomContainingObject passes any
            // room.
            if (IsRoomFogged(roomId)) {
                UnfogRoom(roomId);
                sim.SimDescription.TombStats.IncrementTombRoomsExplored();
                mTombRoomInfoTable[roomId].SetWhetherOrNotHouseholdHasBeenToThisRoom(sim.SimDescription.HouseholdMembers, true);
                // The HUD is told that the lot's level info changed only when the responder's HUD
                // model is the gameplay HudModel.
                Sims3.Gameplay.UI.HudModel model = Sims3.UI.Responder.Instance.HudModel as Sims3.Gameplay.UI.HudModel;
                if (model != null) {
                    model.OnLotLevelInfoChange(null, new World.LotLevelInfoChangeEventArgs(Lot.LotId));
                }
                return true;
            }
            TombRoomInfo tombRoomInfo;
            if (mTombRoomInfoTable.TryGetValue(roomId, out tombRoomInfo)) {
                tombRoomInfo.SetWhetherOrNotHouseholdHasBeenToThisRoom(sim.SimDescription.HouseholdMembers, true);
            }
            return false;
        }

        /// <summary>
        /// Visit bookkeeping goes to the selected sim's household. A null object resolves to room
        /// -1.
        /// </summary>
        public bool UnfogRoomContainingObject(IGameObject gameObject)
        {
            return UnfogRoom(GetRoomId(gameObject), PlumbBob.SelectedActor);
        }

        /// <summary>
        /// Runs only when the changed door is now see-through and separates a fogged room, hidden
        /// ones included, from an unfogged one. Each sim on the door's lot standing in one of the
        /// door's rooms then unfogs the rooms adjacent to its own room, which can reveal the far
        /// side. Sims elsewhere are ignored.
        /// </summary>
        public void NotifyDoorChanged(CommonDoor door)
        {
            if (!ShouldAdjacentRoomsUnfogIfDoorIsAdjacentToUnfoggedRoom(door)) {
                return;
            }
            if (!DoesObjectConnectAFoggedRoomToAnUnfoggedRoom(door, true)) {
                return;
            }
            int[] rooms = door.GetRoomConnections(eRoomDefinition.NativeRoom);
            Lot lot = door.LotCurrent;
            foreach (Sim sim in lot.GetSims()) {
                short roomId = GetRoomId(sim);
                // Find out if this is one of the rooms
                for (int i = 0; i < rooms.Length; i++) {
                    if (roomId == (short) rooms[i]) {
                        UnfogAdjacentRooms(sim, roomId, lot);
                        break;
                    }
                }
            }
        }
    }
}
