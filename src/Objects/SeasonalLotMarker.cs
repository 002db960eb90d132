/*
 * Keeps a list of lot objects for each season and shows only the objects of the season in effect,
 * taking the others out of the world. UpdateSeason works out the season from the Seasons manager
 * and passes it to SetSeason. SetSeason swaps which lists are in the world, dims or restores
 * unlisted objects, and moves anything the incoming objects overlap. While build/buy is active,
 * hand-tool and household-inventory callbacks go through SetToSeason, so placing, moving, selling
 * or storing an object changes which list holds it. The lists persist through world-builder data
 * and lot export/import, and daily alarms tie the searchlights to the lot's hours.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.WorldBuilderUtil;

namespace Sims3.Gameplay.Objects
{
    /// <summary>
    /// A lot can hold only one of these markers; HandToolAllowPlacement enforces that. All season
    /// state lives in the instance fields below and is reached only through the marker's own
    /// methods and nested interactions.
    /// </summary>
    public class SeasonalLotMarker : GameObject, IBuildBuyListener, IHasWorldBuilderData
    {
        /// <summary>
        /// Values index mSeasonalItems and mSeasonalLotNames, and the numeric value is added to
        /// kBaseNameHash when a season's lot name is exported. Common holds objects present in
        /// every season. Construction is chosen only during the first Seasons day, and only when it
        /// has objects.
        /// </summary>
        public enum LotSeason : uint
        {
            Common,
            Spring,
            Summer,
            Fall,
            Winter,
            Construction
        }

        /// <summary>
        /// Applied to unlisted objects while another season is shown in build/buy. SetToSeason also
        /// applies it to a Common object when the shown season differs.
        /// </summary>
        [Tunable, TunableComment("Transparency for common objects when set to a season. If <=0.3f won't be able to pick")]
        private static float kCommonTransparancy = 0.31f;
        /// <summary>
        /// IsKickNeeded schedules FestivalTNS for this hour on a festival change. When the hour has
        /// already passed that day, the alarm fires one hour later instead.
        /// </summary>
        [Tunable, TunableComment("Time of day (in hours) to display festival TNS")]
        private static float kTimeForFestivalTNS = 8f;
        /// <summary>
        /// The on and off hours below are the fallback daily times UpdateAlarms uses when venue
        /// tuning is off or the venue reports no hours.
        /// </summary>
        [Tunable, TunableComment("Time of day (in hours) to turn on searchlights")]
        private static float kTimeToTurnOnSearchLights = 8f;
        [Tunable, TunableComment("Time of day (in hours) to turn off searchlights")]
        private static float kTimeToTurnOffSearchLights = 23f;
        [Tunable, TunableComment("Whether or not to use venue tuning hours of operation to turn on/off searches")]
        private static bool kUseVenueTuningForLights = true;

        /// <summary>
        /// FestivalTNS plays this sting every time it runs, including for seasons that show no
        /// notification.
        /// </summary>
        private const string kFestivalSting = "sting_festival_start";

        /// <summary>
        /// Key used with WorldBuilderData. Each season's list is stored under a field named after
        /// the season plus "Items", for example "WinterItems".
        /// </summary>
        private const string kWorldBuilderSystemName = "SeasonalLotMarker";
        /// <summary>
        /// Property keys for ExportSeason and ImportSeason. kBaseNameHash is offset by the season's
        /// enum value so each season's lot name gets its own key.
        /// </summary>
        private const uint kListSizeHash = 219326218u;
        private const uint kObjectIndexHash = 219326226u;
        private const uint kDefaultSeasonHash = 219326232u;
        private const uint kBaseNameHash = 233914552u;
        private const uint kEndNameHash = 233914557u;

        /// <summary>
        /// Season currently applied to the lot; it starts as Common. Only SetSeason, InitialUpdate
        /// and ImportContent assign it.
        /// </summary>
        private LotSeason mLotSeason;
        /// <summary>
        /// One list of object ids per season. OnCreation fills it with an empty list for every enum
        /// value, so indexing by any season never misses. SetToSeason removes an id from every list
        /// before adding it to one, so each object it handles sits in a single list.
        /// </summary>
        private Dictionary<LotSeason, List<ObjectGuid>> mSeasonalItems;
        /// <summary>
        /// Optional display name per season, stored as a localization key or as literal text.
        /// Readers localize it only when the string table has the value.
        /// </summary>
        private Dictionary<LotSeason, string> mSeasonalLotNames = new Dictionary<LotSeason, string>();
        /// <summary>
        /// Daily searchlight alarms on the owner lot's AlarmManager. UpdateAlarms replaces both
        /// each time it runs.
        /// </summary>
        private AlarmHandle mTurnOnLightsAlarm = AlarmHandle.kInvalidHandle;
        private AlarmHandle mTurnOffLightsAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Mode the last SetSeason call ran in. UpdateSeason compares against it to decide whether
        /// the shown state must be applied again.
        /// </summary>
        private bool mIsBuildBuy;
        /// <summary>
        /// Created by IsKickNeeded and removed in Dispose and Destroy.
        /// </summary>
        private AlarmHandle mDisplayFestivalTNSAlarm;
        /// <summary>
        /// Object taken with a plain pickup that was not already in the shown season's list. A
        /// following move edit sends it back to Common.
        /// </summary>
        private ObjectGuid mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;
        /// <summary>
        /// Limits InitialUpdate to one run per instance.
        /// </summary>
        private bool mInitialUpdated;

        public LotSeason MarkerSeason
        {
            get
            {
                return mLotSeason;
            }
        }

        /// <summary>
        /// The getter returns null when the shown season has no stored name. A stored value found
        /// in the string table comes back localized; otherwise it comes back as written. The setter
        /// writes the name for whichever season is active, Common included.
        /// </summary>
        public string LotName
        {
            get
            {
                string lotName = null;
                if (mSeasonalLotNames.TryGetValue(mLotSeason, out lotName) && StringTable.HasLocalizedString(lotName))
                {
                    lotName = Localization.LocalizeString(lotName);
                }
                return lotName;
            }
            set
            {
                mSeasonalLotNames[mLotSeason] = value;
            }
        }

        public SeasonalLotMarker()
        {
        }

        #region GameObject
        /// <summary>
        /// Creates the per-season lists before any load, import or callback indexes them.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            mSeasonalItems = new Dictionary<LotSeason, List<ObjectGuid>>();
            foreach (LotSeason value in Enum.GetValues(typeof(LotSeason)))
            {
                mSeasonalItems[value] = new List<ObjectGuid>();
            }
        }

        /// <summary>
        /// Matches the marker's own visibility to the current game state once its engine object is
        /// valid.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            if (Sims3.SimIFace.Objects.IsValid(ObjectId))
            {
                SetFlags();
            }
        }

        /// <summary>
        /// UpdateAlarms runs before the base call so mLotCurrent still names the lot the alarms
        /// were registered on. That lets the old alarms be removed from it before the new ones go
        /// on the new lot.
        /// </summary>
        public override void SetOwnerLot(Lot lot)
        {
            UpdateAlarms(mLotCurrent, lot);
            base.SetOwnerLot(lot);
        }

        /// <summary>
        /// Removes any existing searchlight alarms from oldLot, then schedules a daily on alarm and
        /// off alarm on newLot. When venue tuning is enabled and the venue has hours, its HourOpen
        /// and HourClose replace the tunable 8 and 23. UpdateSeason passes the same lot on both
        /// sides to rebuild the alarms in place.
        /// </summary>
        private void UpdateAlarms(Lot oldLot, Lot newLot)
        {
            if (mTurnOnLightsAlarm != AlarmHandle.kInvalidHandle)
            {
                oldLot.AlarmManager.RemoveAlarm(mTurnOnLightsAlarm);
            }
            if (mTurnOffLightsAlarm != AlarmHandle.kInvalidHandle)
            {
                oldLot.AlarmManager.RemoveAlarm(mTurnOffLightsAlarm);
            }
            float hourOpen = kTimeToTurnOnSearchLights;
            float hourClose = kTimeToTurnOffSearchLights;
            if (kUseVenueTuningForLights)
            {
                MetaAutonomyTuning venue = MetaAutonomyManager.GetTuning(newLot.GetMetaAutonomyVenueType());
                if (venue != null && venue.HasHours())
                {
                    hourOpen = venue.HourOpen;
                    hourClose = venue.HourClose;
                }
            }
            mTurnOnLightsAlarm = newLot.AlarmManager.AddAlarmDay(hourOpen, DaysOfTheWeek.All, StartSearchLights, "SeasonalLotMarker: Start searchlights", AlarmType.AlwaysPersisted, this);
            mTurnOffLightsAlarm = newLot.AlarmManager.AddAlarmDay(hourClose, DaysOfTheWeek.All, StopSearchLights, "SeasonalLotMarker: Stop searchlights", AlarmType.AlwaysPersisted, this);
        }

        /// <summary>
        /// Lights come on only for the downtown resort lot subtype and never while the Construction
        /// set is shown. Turning them off below is unconditional.
        /// </summary>
        private void StartSearchLights()
        {
            if (mLotSeason != LotSeason.Construction && LotCurrent.CommercialLotSubType == CommercialLotSubType.kEP9_Downtown_Resort)
            {
                LightGameObject.TurnOnAllSearchLights(LotCurrent);
            }
        }

        private void StopSearchLights()
        {
            LightGameObject.TurnOffAllSearchLights(LotCurrent);
        }

        /// <summary>
        /// In build/buy-like states only the footprint is hidden, so the marker model can be seen.
        /// Elsewhere every hidden-flag bit is set (all bits of -1), hiding it completely.
        /// </summary>
        private void SetFlags()
        {
            if (GameStates.IsBuildBuyLikeState)
            {
                SetHiddenFlags(HiddenFlags.Footprint);
            }
            else
            {
                SetHiddenFlags(unchecked((HiddenFlags)(-1)));
            }
        }

        #endregion

        #region IHasWorldBuilderData

        /// <summary>
        /// Writes every season's list, Common included, so LoadWorldBuilderData reads back the same
        /// six keys.
        /// </summary>
        public void SaveWorldBuilderData()
        {
            foreach (LotSeason value in Enum.GetValues(typeof(LotSeason)))
            {
                WorldBuilderData.Set(SeasonalLotMarker.kWorldBuilderSystemName, ObjectId, value + "Items", mSeasonalItems[value], null);
            }
        }

        /// <summary>
        /// Each read starts from an empty list, and a null result keeps the list made in
        /// OnCreation. InitialUpdate follows so the loaded non-Common objects start out of the
        /// world.
        /// </summary>
        public void LoadWorldBuilderData()
        {
            List<ObjectGuid> objectGuids;
            foreach (LotSeason value in Enum.GetValues(typeof(LotSeason)))
            {
                objectGuids = new List<ObjectGuid>();
                WorldBuilderData.Get(SeasonalLotMarker.kWorldBuilderSystemName, ObjectId, value + "Items", ref objectGuids);
                if (objectGuids != null)
                {
                    mSeasonalItems[value] = objectGuids;
                }
            }
            InitialUpdate();
        }

        /// <summary>
        /// Takes every resolvable non-Common item out of the world and clears its floor cutout. It
        /// then forces mLotSeason to Common, so UpdateSeason(false) sees any real season as a
        /// change and calls SetSeason to bring that season's items back.
        /// </summary>
        public void InitialUpdate()
        {
            if (mInitialUpdated == false)
            {
                mInitialUpdated = true;
                foreach (LotSeason value in Enum.GetValues(typeof(LotSeason)))
                {
                    if (value != LotSeason.Common)
                    {
                        foreach (ObjectGuid guid in mSeasonalItems[value])
                        {
                            GameObject go = GameObject.GetObject<GameObject>(guid);
                            if (go != null)
                            {
                                // Added first so that the removal that follows starts from an
                                // object that is in the world.
                                go.AddToWorld();
                                go.RemoveFromWorld();
                                World.SetFloorCutoutStateForObject(guid, false);
                            }
                        }
                    }
                }
                mLotSeason = LotSeason.Common;
                UpdateSeason(false);
            }
        }

        #endregion

        #region Import/Export

        /// <summary>
        /// Writes one child at index holding the list count, with one grandchild per object
        /// carrying that object's index in objIdTable. The season's name, when present, goes on the
        /// parent writer at kBaseNameHash plus the enum value, outside the child. For example,
        /// Winter (4) is written at base plus 4.
        /// </summary>
        private void ExportSeason(LotSeason lotSeason, IPropertyStreamWriter writer, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, uint index)
        {
            IPropertyStreamWriter child = writer.CreateChild(index);
            List<ObjectGuid> objectGuids = mSeasonalItems[lotSeason];
            child.WriteInt32(kListSizeHash, objectGuids.Count);
            uint objIndex = 0;
            foreach (ObjectGuid objectGuid in objectGuids)
            {
                IPropertyStreamWriter item = child.CreateChild(objIndex++);
                item.WriteInt32(kObjectIndexHash, objIdTable.GetIndex(objectGuid));
                // Commits the item child just created; writer.CommitChild below commits the season
                // child.
                child.CommitChild();
            }
            writer.CommitChild();
            string lotName;
            if (mSeasonalLotNames.TryGetValue(lotSeason, out lotName))
            {
                writer.WriteString(kBaseNameHash + (uint)lotSeason, lotName);
            }
        }

        /// <summary>
        /// Seasons are written in enum order with Common skipped, and Common takes the last index:
        /// Spring 0, Summer 1, Fall 2, Winter 3, Construction 4, Common 5. ImportContent reads in
        /// the same order, so the two methods must change together. The current season is stored as
        /// a short.
        /// </summary>
        public override bool ExportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            uint index = 0;
            foreach (LotSeason lotSeason in Enum.GetValues(typeof(LotSeason)))
            {
                if (lotSeason != LotSeason.Common)
                {
                    ExportSeason(lotSeason, writer, objIdTable, index++);
                }
            }
            ExportSeason(LotSeason.Common, writer, objIdTable, index);
            writer.WriteInt16(kDefaultSeasonHash, (short)mLotSeason);
            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        /// <summary>
        /// A missing child skips the whole season, its name included. Entries whose object index
        /// reads as the default -1 are dropped. Ids that are found are appended to whatever list
        /// the season already holds.
        /// </summary>
        private void ImportSeason(LotSeason lotSeason, IPropertyStreamReader reader, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, uint index)
        {
            IPropertyStreamReader child = reader.GetChild(index);
            if (child != null)
            {
                List<ObjectGuid> objectGuids = mSeasonalItems[lotSeason];
                int numItems;
                child.ReadInt32(kListSizeHash, out numItems, 0);
                uint objIndex = 0;
                while (objIndex < numItems)
                {
                    IPropertyStreamReader item = child.GetChild(objIndex++);
                    int objIdIndex;
                    item.ReadInt32(kObjectIndexHash, out objIdIndex, -1);
                    if (objIdIndex != -1)
                    {
                        ObjectGuid objectGuid = objIdTable[objIdIndex];
                        objectGuids.Add(objectGuid);
                    }
                }
                string lotName;
                // Add throws on a repeated key. ImportContent clears the names first, so each
                // season is added at most once per import.
                if (reader.ReadString(kBaseNameHash + (uint)lotSeason, out lotName, string.Empty))
                {
                    mSeasonalLotNames.Add(lotSeason, lotName);
                }
            }
        }

        /// <summary>
        /// Sets mLotSeason directly without calling SetSeason, so the world presence of the listed
        /// objects is not changed here. A missing value reads as 0, which is Common. SetFlags then
        /// matches the marker's own visibility to the current state.
        /// </summary>
        public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            uint index = 0;
            mSeasonalLotNames.Clear();
            foreach (LotSeason lotSeason in Enum.GetValues(typeof(LotSeason)))
            {
                if (lotSeason != LotSeason.Common)
                {
                    ImportSeason(lotSeason, reader, objIdTable, index++);
                }
            }
            ImportSeason(LotSeason.Common, reader, objIdTable, index);
            short num;
            reader.ReadInt16(kDefaultSeasonHash, out num, 0);
            mLotSeason = (LotSeason)num;
            SetFlags();
            return base.ImportContent(resKeyTable, objIdTable, reader);
        }
        #endregion


        #region IBuildBuyListener
            
        /// <summary>
        /// Each handler is removed before it is added, so repeated calls such as the one from
        /// OnHandToolPlacement leave a single subscription. UpdateSeason(true) runs SetSeason in
        /// build/buy mode on the active lot, dimming unlisted objects when a non-Common season is
        /// shown. The inventory hook drops objects moved into the active household's shared
        /// inventory from every season list.
        /// </summary>
        public void OnEnterBuildBuyMode()
        {
            UpdateVisualState();
            UpdateSeason(true);
            World.OnHandToolPickupCallback -= new World.HandToolEventHandler(World_OnHandToolPickupCallback);
            World.OnHandToolPickupCallback += new World.HandToolEventHandler(World_OnHandToolPickupCallback);
            World.OnHandToolEditCallback -= new World.HandToolEventHandler(World_OnHandToolEditCallback);
            World.OnHandToolEditCallback += new World.HandToolEventHandler(World_OnHandToolEditCallback);
            World.OnHandToolSoldCallback -= new World.HandToolEventHandler(World_OnHandToolSoldCallback);
            World.OnHandToolSoldCallback += new World.HandToolEventHandler(World_OnHandToolSoldCallback);
            Household household = LotManager.ActiveLot.Household;
            if (household != null && household.SharedFamilyInventory != null && household.SharedFamilyInventory.Inventory != null)
            {
                household.SharedFamilyInventory.Inventory.EventCallback -= new InventoryEventCallback(Inventory_EventCallback);
                household.SharedFamilyInventory.Inventory.EventCallback += new InventoryEventCallback(Inventory_EventCallback);
            }
        }

        /// <summary>
        /// Unsubscribes from the same events, using the marker's own lot for the inventory.
        /// UpdateSeason(false) then applies live mode; because the mode changed, SetSeason runs,
        /// restoring full opacity and applying the lists again.
        /// </summary>
        public void OnExitBuildBuyMode()
        {
            UpdateVisualState();
            World.OnHandToolPickupCallback -= new World.HandToolEventHandler(World_OnHandToolPickupCallback);
            World.OnHandToolEditCallback -= new World.HandToolEventHandler(World_OnHandToolEditCallback);
            World.OnHandToolSoldCallback -= new World.HandToolEventHandler(World_OnHandToolSoldCallback);
            Household household = LotCurrent.Household;
            if (household != null && household.SharedFamilyInventory != null && household.SharedFamilyInventory.Inventory != null)
            {
                household.SharedFamilyInventory.Inventory.EventCallback -= new InventoryEventCallback(Inventory_EventCallback);
            }
            UpdateSeason(false);
        }
        #endregion

        #region WorldCallBacks

        /// <summary>
        /// The kPickupObjectInMT and kPutObjectInMT cases assign the object to the shown season at
        /// once. A plain kPickup also assigns it, but first records it when it was not already in
        /// the shown season. World_OnHandToolEditCallback uses that record to send it back to
        /// Common when the move completes.
        /// </summary>
        private void World_OnHandToolPickupCallback(object sender, World.HandToolEventArgs eventArgs)
        {
            World.HandToolPickupEventArgs e = eventArgs as World.HandToolPickupEventArgs;
            switch (e.PickupType)
            {
                case ePickupTypeHandTool.kPickupObjectInMT:
                case ePickupTypeHandTool.kPutObjectInMT:
                    mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;
                    SetToSeason(e.ObjectId, false);
                    break;
                case ePickupTypeHandTool.kPickup:
                    if(mSeasonalItems[mLotSeason].Contains(e.ObjectId) == false)
                    {
                        mLastObjectGrabbed = e.ObjectId;
                    }
                    SetToSeason(e.ObjectId, false);
                    break;
            }
        }

        /// <summary>
        /// A stats edit claims the object for the shown season, and kSendToMT removes it from every
        /// list. A completed move sends a recorded pickup back to Common. For example, a Common
        /// table dragged while Winter is shown becomes Winter on pickup, then returns to Common on
        /// release and shows at kCommonTransparancy. Restocking keeps the record; any other edit
        /// clears it.
        /// </summary>
        private void World_OnHandToolEditCallback(object sender, World.HandToolEventArgs eventArgs)
        {
            World.HandToolEditEventArgs e = eventArgs as World.HandToolEditEventArgs;
            switch (e.EditType)
            {
                case World.eEditTypeHandTool.kEditObjectStats:
                    mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;
                    SetToSeason(e.ObjectId, false);
                    break;
                case World.eEditTypeHandTool.kMoveInstance:
                    if (mLastObjectGrabbed != ObjectGuid.InvalidObjectGuid) 
                    {
                        SetToSeason(mLastObjectGrabbed, false, LotSeason.Common);
                    }
                    mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;
                    break;
                case World.eEditTypeHandTool.kSendToMT:
                    mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;
                    SetToSeason(e.ObjectId, true);
                    break;
                case World.eEditTypeHandTool.kRestockObject:
                    break;
                default:
                    mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;
                    break;
            }
        }

        /// <summary>
        /// A sold object leaves every season list and is shown at full opacity.
        /// </summary>
        private void World_OnHandToolSoldCallback(object sender, World.HandToolEventArgs eventArgs)
        {
            SetToSeason(eventArgs.ObjectId, true);
        }

        /// <summary>
        /// When a stack in the household inventory is created or grows, the added object leaves
        /// every season list, so season changes no longer swap it in or out.
        /// </summary>
        private void Inventory_EventCallback(uint stackNumber, InventoryEvent inventoryEvent, IGameObject iobj)
        {
            GameObject obj = iobj as GameObject;
            switch (inventoryEvent)
            {
                case InventoryEvent.kStackAddedTo:
                case InventoryEvent.kStackCreated:
                    SetToSeason(obj.ObjectId, true);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Runs the build/buy entry steps as soon as the marker itself is placed, so it starts
        /// following hand-tool events immediately.
        /// </summary>
        public override void OnHandToolPlacement()
        {
            OnEnterBuildBuyMode();
        }

        #region Menu

        /// <summary>
        /// Build/buy menu item that changes the shown season through SetSeason in build/buy mode.
        /// </summary>
        private sealed class SetSeasonInteraction : ImmediateInteraction<Sim, SeasonalLotMarker>
        {
            private const string sLocalizationKey = "Gameplay/Objects/SeasonalLotMarker/SetSeason";

            public static readonly InteractionDefinition Singleton = new Definition();

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, SeasonalLotMarker, SetSeasonInteraction>
            {
                public LotSeason LotSeason;

                public Definition() 
                { 
                }

                private Definition(LotSeason lotSeason) 
                {
                    LotSeason = lotSeason;
                }

                /// <summary>
                /// Greys out the entry for the season already shown and gives it a tooltip.
                /// </summary>
                protected override bool Test(Sim actor, SeasonalLotMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mLotSeason == LotSeason)
                    {
                        greyedOutTooltipCallback = () => { return LocalizeString("AlreadySelectedTooltip"); };
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, SeasonalLotMarker target, InteractionObjectPair iop)
                {
                    return LocalizeString(LotSeason.ToString());
                }

                /// <summary>
                /// Expands the single registered definition into one entry per season, six in all,
                /// each carrying the season that Run applies.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, SeasonalLotMarker target, List<InteractionObjectPair> results)
                {
                    Definition definition;
                    foreach (LotSeason value in Enum.GetValues(typeof(LotSeason)))
                    {
                        definition = new Definition(value);
                        results.Add(new InteractionObjectPair(definition, target));
                    }
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString("Path") };
                }

            }
            /// <summary>
            /// Passing true makes SetSeason work on the active lot and keep unlisted objects dimmed
            /// for any season other than Common.
            /// </summary>
            protected override bool Run()
            {
                Target.SetSeason(((Definition)InteractionDefinition).LotSeason, true);
                return true;
            }

        }

        /// <summary>
        /// Build/buy menu item that names each season's version of a community lot. Common edits
        /// the lot's own RawName rather than mSeasonalLotNames.
        /// </summary>
        private sealed class SetSeasononalLotNameInteraction : ImmediateInteraction<Sim, SeasonalLotMarker>
        {
            private const string sLocalizationKey = "Gameplay/Objects/SeasonalLotMarker/SetSeasonLotName";

            public static readonly InteractionDefinition Singleton = new Definition();

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, SeasonalLotMarker, SetSeasononalLotNameInteraction>
            {
                public LotSeason Season;

                public Definition() 
                { 
                }

                private Definition(LotSeason lotSeason) 
                {
                    Season = lotSeason;
                }

                /// <summary>
                /// Offered only while the marker stands on a community lot.
                /// </summary>
                protected override bool Test(Sim actor, SeasonalLotMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.LotCurrent.IsCommunityLot;
                }

                /// <summary>
                /// Uses the "&lt;Season&gt;Set" key with the stored name when one exists, or with
                /// the lot's RawName for Common when none is stored. Any other case uses
                /// "&lt;Season&gt;UnSet".
                /// </summary>
                protected override string GetInteractionName(Sim actor, SeasonalLotMarker target, InteractionObjectPair iop)
                {
                    string lotName = null;
                    if (target.mSeasonalLotNames.TryGetValue(Season, out lotName))
                    {
                        if (StringTable.HasLocalizedString(lotName))
                        {
                            lotName = Localization.LocalizeString(lotName);
                        }
                        return LocalizeString(Season.ToString() + "Set", lotName);
                    }
                    else if (Season == LotSeason.Common)
                    {
                        return LocalizeString(Season.ToString() + "Set", target.LotCurrent.RawName);
                    }
                    return LocalizeString(Season.ToString() + "UnSet");
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, SeasonalLotMarker target, List<InteractionObjectPair> results)
                {
                    Definition definition;
                    foreach (LotSeason value in Enum.GetValues(typeof(LotSeason)))
                    {
                        definition = new Definition(value);
                        results.Add(new InteractionObjectPair(definition, target));
                    }
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString("Path") };
                }

            }

            /// <summary>
            /// Prefills the dialog with the stored name, localized when it is a string table key,
            /// or with RawName for Common, or else with the lot's current Name. A null result means
            /// the dialog was cancelled and nothing changes. For non-Common seasons the old name is
            /// removed first, so an empty entry leaves the season unnamed.
            /// </summary>
            protected override bool Run()
            {
                string lotName = Target.LotCurrent.Name;
                LotSeason season = ((Definition)InteractionDefinition).Season;
                string storedName;
                if (Target.mSeasonalLotNames.TryGetValue(season, out storedName))
                {
                    lotName = storedName;
                    if (StringTable.HasLocalizedString(lotName))
                    {
                        lotName = Localization.LocalizeString(lotName);
                    }
                }
                else if (season == LotSeason.Common)
                {
                    lotName = Target.LotCurrent.RawName;
                }
                string newName = StringInputDialog.Show(null, LocalizeString("DialogPrompt", LocalizeString(season.ToString() + "UnSet")), lotName, -1, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1f, -1f), (StringInputDialog.Validation)10, false, (ModalDialog.PauseMode)2, false, true);
                if (newName != null)
                {
                    if (season == LotSeason.Common)
                    {
                        Target.LotCurrent.RawName = newName;
                    }
                    else
                    {
                        Target.mSeasonalLotNames.Remove(season);
                        if (!string.IsNullOrEmpty(newName))
                        {
                            Target.mSeasonalLotNames.Add(season, newName);
                        }
                    }
                }
                return true;
            }

        }

        /// <summary>
        /// Build/buy menu item that rebuilds the Common list from every lot object not held by
        /// another season list and not flora.
        /// </summary>
        private sealed class AddUnclaimedToCommonInteraction : ImmediateInteraction<Sim, SeasonalLotMarker>
        {
            private const string sLocalizationKey = "Gameplay/Objects/SeasonalLotMarker/AddUnclaimedToCommon";

            public static readonly InteractionDefinition Singleton = new Definition();

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, SeasonalLotMarker, AddUnclaimedToCommonInteraction>
            {
                protected override bool Test(Sim actor, SeasonalLotMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, SeasonalLotMarker target, InteractionObjectPair iop)
                {
                    return LocalizeString("Name");
                }

            }
            protected override bool Run()
            {
                // Clearing first means the IsSeasonItem check below sees only the non-Common
                // lists, and objects that left the lot drop out of Common.
                Target.mSeasonalItems[LotSeason.Common].Clear();
                foreach (GameObject go in Target.LotCurrent.GetObjects<GameObject>())
                {
                    if(Target.IsSeasonItem(go.ObjectId) == false && (go is IFlora) == false)
                    {
                        Target.mSeasonalItems[LotSeason.Common].Add(go.ObjectId);
                    }
                }
                return true;
            }

        }
        #endregion

        /// <summary>
        /// Registers the three marker menus among the build/buy interactions.
        /// </summary>
        protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            base.AddBuildBuyInteractions(buildBuyInteractions);
            buildBuyInteractions.Add(SetSeasonInteraction.Singleton);
            buildBuyInteractions.Add(SetSeasononalLotNameInteraction.Singleton);
            buildBuyInteractions.Add(AddUnclaimedToCommonInteraction.Singleton);
        }

        /// <summary>
        /// Clear puts every season's objects back in the world at full opacity before the festival
        /// alarm is removed. Destroy below follows the same steps.
        /// </summary>
        public override void Dispose()
        {
            Clear();
            RemoveAlarm(mDisplayFestivalTNSAlarm);
            base.Dispose();
        }

        public override void Destroy()
        {
            Clear();
            RemoveAlarm(mDisplayFestivalTNSAlarm);
            base.Destroy();
        }

        /// <summary>
        /// Refuses placement when the active lot already holds a different SeasonalLotMarker or any
        /// EventLotMarker. A search that finds only this marker passes.
        /// </summary>
        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            Lot activeLot = LotManager.ActiveLot;
            if (activeLot != null)
            {
                EventLotMarker[] markers1 = activeLot.GetObjects<EventLotMarker>();
                SeasonalLotMarker[] markers2 = activeLot.GetObjects<SeasonalLotMarker>();
                if (((markers2.Length > 0) && (markers2[0] != this)) || (markers1.Length > 0))
                {
                    errorStr = Localization.LocalizeString("Gameplay/Objects/SeasonalLotMarker:OneOnly");
                    return false;
                }
            }
            return base.HandToolAllowPlacement(ref errorStr);
        }

        /// <summary>
        /// Undoes the marker's effect on its lot. It unhooks the callbacks and restores full
        /// opacity to in-world objects that are in no non-Common list. It then puts back every
        /// non-Common season other than the shown one, leaving all seasonal objects present
        /// together. In build/buy-like states the active lot replaces LotCurrent; with no lot, only
        /// the world callbacks are removed.
        /// </summary>
        private void Clear()
        {
            World.OnHandToolPickupCallback -= new World.HandToolEventHandler(World_OnHandToolPickupCallback);
            World.OnHandToolEditCallback -= new World.HandToolEventHandler(World_OnHandToolEditCallback);
            World.OnHandToolSoldCallback -= new World.HandToolEventHandler(World_OnHandToolSoldCallback);
            Lot lot = LotCurrent;
            if (GameStates.IsBuildBuyLikeState)
            {
                lot = LotManager.ActiveLot;
            }
            if (lot == null)
            {
                return;
            }
            Household household = lot.Household;
            if (household != null && household.SharedFamilyInventory != null && household.SharedFamilyInventory.Inventory != null)
            {
                household.SharedFamilyInventory.Inventory.EventCallback -= new InventoryEventCallback(Inventory_EventCallback);
            }
            foreach (GameObject go in lot.GetObjects<GameObject>())
            {
                if ((!(go is Sim)) && (go != this) && (go.InWorld) && ((go.GetHiddenFlags() & HiddenFlags.Model) != HiddenFlags.Model))
                {
                    bool inSeason = false;
                    foreach (LotSeason value in Enum.GetValues(typeof(LotSeason)))
                    {
                        if ((value != LotSeason.Common) && mSeasonalItems[value].Contains(go.ObjectId))
                        {
                            inSeason = true;
                        }
                    }
                    if (inSeason == false)
                    {
                        go.SetOpacity(1f, 0f);
                    }
                }
            }
            foreach (LotSeason season in Enum.GetValues(typeof(LotSeason)))
            {
                if ((season != LotSeason.Common) && mLotSeason != season)
                {
                    foreach (ObjectGuid guid in mSeasonalItems[season])
                    {
                        GameObject go = GameObject.GetObject<GameObject>(guid);
                        if (go != null)
                        {
                            go.AddToWorld();
                        }
                        else
                        {
                            // Ids that no longer resolve to a GameObject have their hidden flags
                            // cleared directly.
                            World.ObjectSetHiddenFlags(guid, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides from the state about to be entered. Build or buy mode goes to
        /// UpdateVisibilityForBuildBuy, and any other state hides the marker completely.
        /// </summary>
        private void UpdateVisualState()
        {
            if (GameStates.NextInWorldStateId == InWorldState.SubState.BuildMode || GameStates.NextInWorldStateId == InWorldState.SubState.BuyMode)
            {
                UpdateVisibilityForBuildBuy();
            }
            else
            {
                SetHiddenFlags(unchecked((HiddenFlags)(-1)));
            }
        }

        /// <summary>
        /// In build or buy mode the model shows, with only the footprint hidden, when buy debug is
        /// enabled; otherwise every hidden flag is set.
        /// </summary>
        private void UpdateVisibilityForBuildBuy()
        {
            if (!BuyController.IsBuyDebugEnabled())
            {
                SetHiddenFlags(unchecked((HiddenFlags)(-1)));
            }
            else
            {
                SetHiddenFlags(HiddenFlags.Footprint);
            }
        }

        /// <summary>
        /// Assigns the object to the season currently shown.
        /// </summary>
        private void SetToSeason(ObjectGuid objectId, bool cleanSeason)
        {
            SetToSeason(objectId, cleanSeason, mLotSeason);
        }

        /// <summary>
        /// Bookkeeping for one object. Exempt types return before any list changes. Otherwise the
        /// id leaves every list and, with cleanSeason, stays out of all of them. A non-Common
        /// season gets the object at full opacity and lists it there. For Common, the object is put
        /// in the world and listed, then shown at full opacity when Common is the shown season, or
        /// at kCommonTransparancy when it is not. Ids with no GameObject get their hidden flags
        /// cleared instead.
        /// </summary>
        private void SetToSeason(ObjectGuid objectId, bool cleanSeason, LotSeason season)
        {
            GameObject go = GameObject.GetObject<GameObject>(objectId);
            // A null lookup fails every type test below, so ids without a GameObject still reach
            // the list updates.
            if (go is IMailbox)
            {
                return;
            }
            if (go is SeasonalLotMarker)
            {
                return;
            }
            if (go is IPostBox)
            {
                return;
            }
            if (go is IResidentialTrashCan)
            {
                return;
            }
            if (go is IFlora)
            {
                return;
            }
            if (go is RoomMarker || go is TombRoomMarker)
            {
                return;
            }
            if (go is IStayInCommonSeason)
            {
                return;
            }
            foreach (LotSeason value in Enum.GetValues(typeof(LotSeason)))
            {
                mSeasonalItems[value].Remove(objectId);
            }
            if (season != LotSeason.Common && cleanSeason == false)
            {
                if (go != null)
                {
                    go.SetOpacity(1f, 0f);
                }
                mSeasonalItems[season].Add(objectId);
                // Contained objects follow their container, recursively. For example, items
                // slotted on a Winter shelf also become Winter.
                Slot[] containmentSlot = Slots.GetContainmentSlotNames(objectId);
                foreach (Slot slot in containmentSlot)
                {
                    ObjectGuid sid = Slots.GetContainedObject(objectId, (uint)slot);
                    if (sid != ObjectGuid.InvalidObjectGuid)
                    {
                        SetToSeason(sid, false, season);
                    }
                }
            }
            else if (go != null)
            {
                if (cleanSeason == false)
                {
                    go.AddToWorld();
                    mSeasonalItems[season].Add(objectId);
                }
                // Through the two-argument overload, season always equals mLotSeason, so a cleaned
                // object returns to full opacity.
                if (season == mLotSeason)
                {
                    go.SetOpacity(1f, 0f);
                }
                else
                {
                    go.SetOpacity(kCommonTransparancy, 0f);
                }
            }
            else
            {
                if (cleanSeason == false)
                {
                    World.ObjectSetHiddenFlags(objectId, 0);
                    mSeasonalItems[season].Add(objectId);
                }
            }
        }

        /// <summary>
        /// Checks every list, Common included.
        /// </summary>
        public bool IsSeasonItem(ObjectGuid objectId)
        {
            foreach (LotSeason season in Enum.GetValues(typeof(LotSeason)))
            {
                if (mSeasonalItems[season].Contains(objectId)) return true;
            }
            return false;
        }

        /// <summary>
        /// Runs in this order: set opacity on unlisted objects, take the outgoing season out of the
        /// world, switch mLotSeason, and bring the incoming season in. In live mode it then moves
        /// whatever the incoming objects overlap and refreshes map tags, snow and the imposter.
        /// isBuildBuy picks the active lot over LotCurrent and skips the moving and refreshing.
        /// </summary>
        private void SetSeason(LotSeason newSeason, bool isBuildBuy)
        {
            // Only a build/buy switch to a real season dims unlisted objects; every other call
            // restores them to full opacity.
            bool setCommon = isBuildBuy && newSeason != LotSeason.Common;
            // Simulator.Sleep is called only when this is true, so the reset-and-wait steps are
            // skipped when the caller cannot yield.
            bool needsYield = Simulator.CheckYieldingContext(false);
            Lot lot = LotCurrent;
            if (isBuildBuy)
            {
                lot = LotManager.ActiveLot;
            }
            if (lot == null)
            {
                return;
            }
            foreach (GameObject go in lot.GetObjects<GameObject>())
            {
                if ((!(go is Sim)) && (go != this) && (go.InWorld) && ((go.GetHiddenFlags() & HiddenFlags.Model) != HiddenFlags.Model))
                {
                    bool inSeason = false;
                    foreach (LotSeason season in Enum.GetValues(typeof(LotSeason)))
                    {
                        if ((season != LotSeason.Common) && mSeasonalItems[season].Contains(go.ObjectId))
                        {
                            inSeason = true;
                            break;
                        }
                    }
                    if (inSeason == false)
                    {
                        if (setCommon)
                        {
                            go.SetOpacity(kCommonTransparancy, 0f);
                        }
                        else
                        {
                            go.SetOpacity(1f, 0f);
                        }
                    }
                }
            }
            bool needsToYield = false;
            if ((mLotSeason != newSeason))
            {
                // Outgoing objects are reset before removal. In live mode, objects on this lot
                // owned by another lot whose household has a shared inventory are reset too. Two
                // Sleep(0) calls let the resets run before those objects go into their owners'
                // inventories.
                if (needsYield)
                {
                    if (mLotSeason != LotSeason.Common)
                    {
                        foreach (ObjectGuid guid in mSeasonalItems[mLotSeason])
                        {
                            GameObject go = GameObject.GetObject<GameObject>(guid);
                            if (go != null)
                            {
                                go.SetObjectToReset();
                                needsToYield = true;
                            }
                        }
                    }
                    List<GameObject> resetObjects = new List<GameObject>();
                    if (isBuildBuy == false)
                    {
                        GameObject[] gos = lot.GetObjects<GameObject>();
                        foreach (GameObject go in gos)
                        {
                            if ((go is IDoNotMoveInEditTown) == false)
                            {
                                Lot otherLot = go.GetOwnerLot();
                                if ((otherLot != null) && otherLot != lot && (otherLot.Household != null) && (otherLot.Household.SharedFamilyInventory != null))
                                {
                                    go.SetObjectToReset();
                                    resetObjects.Add(go);
                                    needsToYield = true;
                                }
                            }
                        }
                    }
                    if (needsToYield)
                    {
                        Simulator.Sleep(0);
                        Simulator.Sleep(0);
                        needsToYield = false;
                    }
                    foreach (GameObject go in resetObjects)
                    {
                        Lot otherLot = go.GetOwnerLot();
                        otherLot.Household.SharedFamilyInventory.Inventory.TryToAdd(go);
                    }
                }
                // Runs whether or not yielding was possible. Ids that do not resolve get every
                // hidden flag set, the counterpart of clearing them to 0 when shown.
                if (mLotSeason != LotSeason.Common)
                {
                    foreach (ObjectGuid guid in mSeasonalItems[mLotSeason])
                    {
                        GameObject go = GameObject.GetObject<GameObject>(guid);
                        if (go != null)
                        {
                            go.RemoveFromWorld();
                            World.SetFloorCutoutStateForObject(guid, false);
                        }
                        else
                        {
                            World.ObjectSetHiddenFlags(guid, unchecked((uint)(-1)));
                        }
                    }
                }
            }
            // When newSeason equals mLotSeason (a change of mode only), the outgoing step above is
            // skipped, but the incoming items below are still added again.
            mLotSeason = newSeason;
            mIsBuildBuy = isBuildBuy;
            // Used as a set so an object that overlaps several incoming items is moved only once.
            Dictionary<GameObject, bool> displaceObjects = new Dictionary<GameObject, bool>();
            if (mLotSeason != LotSeason.Common)
            {
                foreach (ObjectGuid guid in mSeasonalItems[mLotSeason])
                {
                    GameObject go = GameObject.GetObject<GameObject>(guid);
                    if (go != null)
                    {
                        go.AddToWorld();
                        World.SetFloorCutoutStateForObject(guid, true);
                    }
                    else
                    {
                        World.ObjectSetHiddenFlags(guid, 0);
                    }
                    if (isBuildBuy == false)
                    {
                        GameObject[] gos = Queries.GetObjectsIntersectingObject(guid);
                        if (gos != null)
                        {
                            foreach (GameObject obj in gos)
                            {
                                // Only in-world, unlisted, non-flora objects are moved, and never
                                // one that is the parent or child of the incoming object.
                                if ((displaceObjects.ContainsKey(obj) == false) && obj.InWorld && (IsSeasonItem(obj.ObjectId) == false) && ((obj is IFlora) == false))
                                {
                                    if (go != null)
                                    {
                                        if ((go.Parent != obj) && (obj.Parent != go))
                                        {
                                            displaceObjects.Add(obj, true);
                                        }
                                    }
                                    else
                                    {
                                        displaceObjects.Add(obj, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // needsToYield becomes true only when something is moved and yielding is allowed.
            foreach (GameObject go in displaceObjects.Keys)
            {
                go.SetObjectToReset();
                needsToYield = needsYield;
            }
            if (needsToYield)
            {
                needsToYield = false;
                Simulator.Sleep(0);
                Simulator.Sleep(0);
            }
            // Each moved object goes to a nearby good spot. When none is found, a Sim goes through
            // AttemptToPutInSafeLocation and any other object is destroyed.
            foreach (GameObject go in displaceObjects.Keys)
            {
                Vector3 pos = go.Position;
                Vector3 forward = go.ForwardVector;
                if (GlobalFunctions.FindGoodLocationNearby(go, ref pos, ref forward))
                {
                    go.SetPosition(pos);
                    go.SetForward(forward);
                }
                else
                {
                    Sim s = go as Sim;
                    if (s != null)
                    {
                        s.AttemptToPutInSafeLocation(false);
                    }
                    else
                    {
                        go.Destroy();
                    }
                }
            }
            // Live mode only: humans in the active household refresh their map tag for the lot and
            // snow is recomputed. Community or inactive lots also regenerate their imposter when
            // the context can yield.
            if (isBuildBuy == false)
            {
                Household h = Household.ActiveHousehold;
                if (h != null)
                {
                    foreach (Sim sim in h.Sims)
                    {
                        if (sim.MapTagManager != null && sim.IsHuman)
                        {
                            sim.MapTagManager.RefreshTag(lot);
                        }
                    }
                }
                World.LotSnowUpdate(lot.LotId);
                if (lot.IsCommunityLot || !lot.IsActive)
                {
                    if (Simulator.CheckYieldingContext(false))
                    {
                        World.RegenImposter(lot.LotId);
                        World.SetImposterMode(false);
                    }
                }
            }
        }

        /// <summary>
        /// Alarm callback set up by IsKickNeeded. Common and Construction show no notification, but
        /// the sting plays for every season.
        /// </summary>
        private void FestivalTNS()
        {
            switch (mLotSeason)
            {
                case LotSeason.Spring:
                    NotificationSystem.Show(TNSNames.SpringFestivalTNS);
                    break;
                case LotSeason.Summer:
                    NotificationSystem.Show(TNSNames.SummerFestivalTNS);
                    break;
                case LotSeason.Fall:
                    NotificationSystem.Show(TNSNames.FallFestivalTNS);
                    break;
                case LotSeason.Winter:
                    NotificationSystem.Show(TNSNames.WinterFestivalTNS);
                    break;
            }
            Audio.StartSound(kFestivalSting);
        }

        /// <summary>
        /// A build/buy request does nothing when the state is already applied in build/buy. Without
        /// Seasons installed and enabled, the season stays as it is. Otherwise the first day
        /// (DaysElapsed below 1) picks Construction when it has objects, and later days map the
        /// game season across. SetSeason runs only when the season or the mode changes. In live
        /// mode the searchlight alarms are rebuilt on the current lot every time.
        /// </summary>
        public void UpdateSeason(bool isBuildBuy)
        {
            if ((isBuildBuy) && (mIsBuildBuy)) return;
            LotSeason newSeason = mLotSeason;
            if (GameUtils.IsInstalled(ProductVersion.EP8) && Seasons.SeasonsManager.Enabled)
            {
                if ((Seasons.SeasonsManager.DaysElapsed < 1f) && (mSeasonalItems[LotSeason.Construction].Count > 0))
                {
                    newSeason = LotSeason.Construction;
                }
                else
                {
                    switch (Seasons.SeasonsManager.CurrentSeason)
                    {
                        case Season.Spring:
                            newSeason = LotSeason.Spring;
                            break;
                        case Season.Summer:
                            newSeason = LotSeason.Summer;
                            break;
                        case Season.Fall:
                            newSeason = LotSeason.Fall;
                            break;
                        case Season.Winter:
                            newSeason = LotSeason.Winter;
                            break;
                    }
                }
            }
            if ((newSeason != mLotSeason) || (isBuildBuy != mIsBuildBuy))
            {
                SetSeason(newSeason, isBuildBuy);
            }
            if (isBuildBuy == false)
            {
                UpdateAlarms(mLotCurrent, mLotCurrent);
            }
        }

        /// <summary>
        /// Reports whether a season change would swap visible objects, meaning Sims on the lot may
        /// need to be moved; the check requires Seasons to be installed and enabled.
        /// </summary>
        public bool IsKickNeeded()
        {
            // Works out the target season the same way UpdateSeason does, but never assigns
            // mLotSeason.
            LotSeason newSeason = mLotSeason;
            if (GameUtils.IsInstalled(ProductVersion.EP8) && Seasons.SeasonsManager.Enabled)
            {
                if ((Seasons.SeasonsManager.DaysElapsed < 1f) && (mSeasonalItems[LotSeason.Construction].Count > 0))
                {
                    newSeason = LotSeason.Construction;
                }
                else
                {
                    switch (Seasons.SeasonsManager.CurrentSeason)
                    {
                        case Season.Spring:
                            newSeason = LotSeason.Spring;
                            break;
                        case Season.Summer:
                            newSeason = LotSeason.Summer;
                            break;
                        case Season.Fall:
                            newSeason = LotSeason.Fall;
                            break;
                        case Season.Winter:
                            newSeason = LotSeason.Winter;
                            break;
                    }
                }
            }
            if (newSeason != mLotSeason)
            {
                // Returns true only when one side of the change has objects. For example, Summer
                // to Fall with both lists empty returns false.
                if ((mSeasonalItems[newSeason].Count > 0) || (mSeasonalItems[mLotSeason].Count > 0))
                {
                    // On downtown resort lots, preferred venues are also refreshed for every Sim.
                    // For festival seasons, each active household Sim gets the festival event and
                    // FestivalTNS is scheduled.
                    if (LotCurrent.CommercialLotSubType == CommercialLotSubType.kEP9_Downtown_Resort)
                    {
                        foreach (Sim s in Sims3.Gameplay.Queries.GetObjects<Sim>())
                        {
                            MetaAutonomyManager.UpdatePreferredVenuesForSim(s);
                        }
                        if (newSeason != LotSeason.Construction)
                        {
                            foreach (Sim sim in Household.ActiveHousehold.Sims)
                            {
                                EventTracker.SendEvent(EventTypeId.kFestivalStarted, sim);
                            }
                            DateAndTime now = SimClock.CurrentTime();
                            float hour = now.Hour;
                            // At hour 5 the notification comes 3 hours later, at 8. At hour 14 the
                            // difference is -6, so it fires in 1 hour.
                            float timeIn = (kTimeForFestivalTNS - hour);
                            if (timeIn < 0)
                            {
                                timeIn = 1f;
                            }
                            mDisplayFestivalTNSAlarm = base.AddAlarm(timeIn, TimeUnit.Hours, FestivalTNS, "FestivalTNS", AlarmType.AlwaysPersisted);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the old object's id to the new one in the first list that holds it. season stays
        /// true when the old object was Common or in no list. In build/buy with a real season
        /// shown, such a replacement is dimmed to kCommonTransparancy and the old object is
        /// restored to full opacity.
        /// </summary>
        public void Replace(GameObject oldObject, GameObject newObject)
        {
            bool season = true;
            foreach (LotSeason value in Enum.GetValues(typeof(LotSeason)))
            {
                List<ObjectGuid> list = mSeasonalItems[value];
                if (list.Contains(oldObject.ObjectId))
                {
                    list.Remove(oldObject.ObjectId);
                    list.Add(newObject.ObjectId);
                    season = value == LotSeason.Common;
                    break;
                }
            }
            if (season && mLotSeason != LotSeason.Common && GameStates.IsBuildBuyLikeState)
            {
                newObject.SetOpacity(kCommonTransparancy, 0f);
                oldObject.SetOpacity(1f, 0f);
            }
        }

        /// <summary>
        /// Common membership is left alone; only the season lists drop the id.
        /// </summary>
        public void Remove(ObjectGuid objectId)
        {
            foreach (LotSeason value in Enum.GetValues(typeof(LotSeason)))
            {
                if (value != LotSeason.Common)
                {
                    List<ObjectGuid> list = mSeasonalItems[value];
                    if (list.Contains(objectId))
                    {
                        list.Remove(objectId);
                    }
                }
            }
        }

        #region static methods

        /// <summary>
        /// Applies the live-mode season again for every marker in the world.
        /// </summary>
        public static void PostWorldLoad()
        {
            foreach (SeasonalLotMarker marker in Queries.GetObjects<SeasonalLotMarker>())
            {
                marker.UpdateSeason(false);
            }
        }

        /// <summary>
        /// Uses the first marker on A's lot and walks the lists in enum order; the first list
        /// holding either object decides. It returns true when that list holds both and false when
        /// it holds only one. For example, A in Winter and B in Common gives false at the Common
        /// list. It also returns true when neither object is listed, when there is no marker, or
        /// when A has no lot.
        /// </summary>
        public static bool SameSeason(IGameObject gameObjectA, IGameObject gameObjectB)
        {
            if (gameObjectA.LotCurrent != null)
            {
                SeasonalLotMarker[] markers = gameObjectA.LotCurrent.GetObjects<SeasonalLotMarker>();
                if (markers.Length > 0)
                {
                    foreach (SeasonalLotMarker.LotSeason value in Enum.GetValues(typeof(SeasonalLotMarker.LotSeason)))
                    {
                        List<ObjectGuid> objectGuids = markers[0].mSeasonalItems[value];
                        if (objectGuids.Contains(gameObjectA.ObjectId))
                        {
                            if (objectGuids.Contains(gameObjectB.ObjectId))
                            {
                                return true;
                            }
                            return false;
                        }
                        if (objectGuids.Contains(gameObjectB.ObjectId))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        #endregion
    }
}
