/*
 * Keeps Common, One and Two lists of object guids on a lot, so the objects in One or Two are in
 * the world only while that layout is current and the Common objects always stay. SetLayout swaps
 * layouts. Reached from the SetLayoutInteraction menu in build/buy or from UpdateLayout in live
 * mode, it takes the old layout's items out of the world, puts the new ones in, and in live mode
 * moves untracked objects that overlap them. While build/buy is open, hand-tool and
 * family-inventory callbacks add objects to the lists or remove them as they are placed, moved,
 * deleted, sold or stocked. The lists are saved through world builder data and exported or
 * imported as custom content. Clear runs on Dispose and Destroy and restores visibility.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Queries = Sims3.Gameplay.Queries;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using OptionsDialog = Sims3.UI.OptionsDialog;


namespace Sims3.Gameplay.Objects
{
    public class EventLotMarker : GameObject, IBuildBuyListener, IHasWorldBuilderData
    {
        /// <summary>
        /// WorldBuilderData system key; each layout's list is stored under the layout name plus
        /// "Items", for example "OneItems".
        /// </summary>
        const string kWorldBuilderSystemName = "EventLotMarker";
        /// <summary>
        /// Property keys for the exported item count, for each item's object-table index and for
        /// the current layout; ImportContent must read with the same keys.
        /// </summary>
        const uint kEventListSizeHash = 0x41E7689B;
        const uint kEventObjectIndexHash = 0x72A95327;
        const uint kEventDefaultLayoutHash = 0x9BF68261;

        /// <summary>
        /// Opacity given to objects outside the layout being edited in build/buy, so they look
        /// dimmed but can still be picked while the value stays above 0.3.
        /// </summary>
        [Tunable]
        [TunableCommentAttribute("Transparency for common objects when set to a layout. If <=0.3f won't be able to pick")]
        private static float kCommonTransparancy = 0.31f;


        // Enum names must match the actual layout names, and all uint.
        public enum Layout : uint
        {
            /// <summary>
            /// Common is never hidden; only the One and Two lists are taken out of and put back
            /// into the world. Enum.GetValues gives Common, One, Two in value order, and that order
            /// fixes the export layout.
            /// </summary>
            Common = 0,
            One = 1,
            Two = 2
        }

        /// <summary>
        /// Layout whose items are in the world; starts as Common through InitialUpdate and changes
        /// only in SetLayout or ImportContent.
        /// </summary>
        private Layout mCurrentLayout;
        /// <summary>
        /// Object taken by a Move pickup that was not in the current layout's list; a Cancel edit
        /// puts it back into Common.
        /// </summary>
        private ObjectGuid mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;
        /// <summary>
        /// One list per Layout value, filled in OnCreation; every method indexes it without
        /// checking the key. SetToLayout removes a guid from all lists before it adds it, which
        /// keeps the guid in only one list.
        /// </summary>
        private Dictionary<Layout, List<ObjectGuid>> mLayoutItems = null;
        /// <summary>
        /// Records the isBuildBuy argument of the last SetLayout call.
        /// </summary>
        private bool mIsBuildBuy;
        /// <summary>
        /// Makes InitialUpdate act only once per marker instance.
        /// </summary>
        private bool mInitialUpdated;

        /// <summary>
        /// Builds the per-layout lists before any load or import uses them.
        /// </summary>
        override public void OnCreation()
        {
            base.OnCreation();

            // Initialize list of items per layout
            mLayoutItems = new Dictionary<Layout, List<ObjectGuid>>();
            foreach (Layout value in Enum.GetValues(typeof(Layout)))
            {
                mLayoutItems[value] = new List<ObjectGuid>();
            }
        }

        /// <summary>
        /// Sets the marker's own hidden flags only when the engine holds a valid object for this
        /// id.
        /// </summary>
        override public void OnStartup()
        {
            base.OnStartup();

            if (Sims3.SimIFace.Objects.IsValid(ObjectId))
            {
                SetFlags();
            }
        }

        #region IHasWorldBuilderData

        /// <summary>
        /// Writes every layout's list, Common included, so LoadWorldBuilderData can rebuild all
        /// three.
        /// </summary>
        public void SaveWorldBuilderData()
        {
            foreach (Layout value in Enum.GetValues(typeof(Layout)))
            {
                WorldBuilderData.Set(kWorldBuilderSystemName, ObjectId,
                    value + "Items", mLayoutItems[value], null);
            }
        }

        /// <summary>
        /// Replaces each list with the saved one, then hides the non-Common items through
        /// InitialUpdate.
        /// </summary>
        public void LoadWorldBuilderData()
        {
            List<ObjectGuid> items;
            foreach (Layout value in Enum.GetValues(typeof(Layout)))
            {
                // Fresh list for each layout, so two layouts never share one list instance.
                items = new List<ObjectGuid>();
                WorldBuilderData.Get(kWorldBuilderSystemName, ObjectId,
                    value + "Items", ref items);
                // When Get leaves the list null, the list built in OnCreation stays in place.
                if (items != null)
                {
                    mLayoutItems[value] = items;
                }
            }

            InitialUpdate();
        }


        /// <summary>
        /// Takes every One and Two item out of the world and marks Common as current, so the world
        /// matches the state after loading.
        /// </summary>
        public void InitialUpdate()
        {
            if (!mInitialUpdated)
            {
                mInitialUpdated = true;

                // Hide all the layouts except the common one
                foreach (Layout layout in Enum.GetValues(typeof(Layout)))
                {
                    if (layout != Layout.Common)
                    {
                        foreach (ObjectGuid objectId in mLayoutItems[layout])
                        {
                            GameObject obj = GameObject.GetObject<GameObject>(objectId);
                            if (obj != null)
                            {
                                // Adding and then removing leaves the object out of the world
                                // whatever state it was in before.
                                obj.AddToWorld();
                                obj.RemoveFromWorld();
                                // Turns off the floor cutout for the hidden object; SetLayout
                                // turns it back on when the layout is shown.
                                World.SetFloorCutoutStateForObject(objectId, false);
                            }
                        }
                    }
                }

                // Matches what is now visible: only the Common items remain in the world.
                mCurrentLayout = Layout.Common;
            }
        }
        #endregion

        /// <summary>
        /// The marker gets the BuyMode hidden flag in build/buy-like states and All otherwise.
        /// </summary>
        private void SetFlags()
        {
            if (GameStates.IsBuildBuyLikeState)
            {
                SetHiddenFlags(HiddenFlags.BuyMode);
            }
            else
            {
                SetHiddenFlags(HiddenFlags.All);
            }
        }

        #region ICustomContent 

        /// <summary>
        /// Writes one child stream at the given index, holding the list count and one grandchild
        /// per item with that object's index in objIdTable.
        /// </summary>
        private void ExportLayout(Layout currentLayout, IPropertyStreamWriter writer, ObjectIdTable objIdTable, uint index)
        {
            IPropertyStreamWriter newWriter = writer.CreateChild(index);

            List<ObjectGuid> items = mLayoutItems[currentLayout];
            newWriter.WriteInt32(kEventListSizeHash, items.Count);

            uint i = 0;
            foreach (ObjectGuid objectId in items)
            {
                // Item children are numbered 0, 1, 2…, and ImportLayout reads them back by the
                // same numbers up to the stored count.
                IPropertyStreamWriter setWriter = newWriter.CreateChild(i++);
                setWriter.WriteInt32(kEventObjectIndexHash, objIdTable.GetIndex(objectId));
                newWriter.CommitChild();
            }

            // Commits the layout child made above; each item child was committed on newWriter
            // inside the loop.
            writer.CommitChild();
        }

        /// <summary>
        /// Non-Common layouts go first at children 0 and 1 (One, Two), and Common goes last at
        /// child 2; ImportContent uses the same order, so a change to the enum changes the stream
        /// format.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // Export all the layouts
            uint index = 0;
            foreach (Layout layout in Enum.GetValues(typeof(Layout)))
            {
                if (layout != Layout.Common)
                {
                    ExportLayout(layout, writer, objIdTable, index++);
                }
            }

            ExportLayout(Layout.Common, writer, objIdTable, index);

            // The current layout is stored as a 16-bit number, for example 2 for Two.
            writer.WriteInt16(kEventDefaultLayoutHash, (short)mCurrentLayout);

            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        /// <summary>
        /// Adds the stored objects to the existing list and does not clear it; a missing layout
        /// child leaves the list unchanged.
        /// </summary>
        private void ImportLayout(Layout currentLayout, IPropertyStreamReader reader, ObjectIdTable objIdTable, uint index)
        {
            IPropertyStreamReader newReader = reader.GetChild(index);
            if (newReader != null)
            {
                List<ObjectGuid> items = mLayoutItems[currentLayout];

                int setCount;
                // Count defaults to 0, so a child without it adds nothing.
                newReader.ReadInt32(kEventListSizeHash, out setCount, 0);
                for (uint i = 0; i < setCount; ++i)
                {
                    IPropertyStreamReader setReader = newReader.GetChild(i);

                    int objIndex;
                    // An entry without an index reads -1 and is skipped.
                    setReader.ReadInt32(kEventObjectIndexHash, out objIndex, -1);
                    if (objIndex != -1)
                    {
                        // Turns the table index back into the guid of the object imported
                        // alongside this one.
                        ObjectGuid objectId = objIdTable[objIndex];
                        items.Add(objectId);
                    }
                }
            }
        }

        /// <summary>
        /// Reads children 0 and 1 into One and Two and child 2 into Common, matching ExportContent.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            uint index = 0;
            foreach (Layout layout in Enum.GetValues(typeof(Layout)))
            {
                if (layout != Layout.Common)
                {
                    ImportLayout(layout, reader, objIdTable, index++);
                }
            }

            ImportLayout(Layout.Common, reader, objIdTable, index);

            short layoutIndex;
            // A stream without the key gives 0, which is Common.
            reader.ReadInt16(kEventDefaultLayoutHash, out layoutIndex, 0);
            mCurrentLayout = (Layout)layoutIndex;
            // Sets the marker's hidden flags again for the current game state after import.
            SetFlags();

            return base.ImportContent(resKeyTable, objIdTable, reader);
        }

        #endregion

        #region IBuildBuyListener members

        /// <summary>
        /// Hooks the hand-tool and family-inventory events so the lists follow objects while
        /// build/buy is open.
        /// </summary>
        public void OnEnterBuildBuyMode()
        {
            UpdateVisualState();

            // Removing first keeps each handler subscribed once even when this runs again, for
            // example from OnHandToolPlacement; delegates made from the same instance method
            // compare equal.
            World.OnHandToolPickupCallback -= new World.HandToolEventHandler(World_OnHandToolPickupCallback);
            World.OnHandToolPickupCallback += new World.HandToolEventHandler(World_OnHandToolPickupCallback);

            World.OnHandToolEditCallback -= new World.HandToolEventHandler(World_OnHandToolEditCallback);
            World.OnHandToolEditCallback += new World.HandToolEventHandler(World_OnHandToolEditCallback);

            World.OnHandToolSoldCallback -= new World.HandToolEventHandler(World_OnHandToolSoldCallback);
            World.OnHandToolSoldCallback += new World.HandToolEventHandler(World_OnHandToolSoldCallback);

            // Objects put into the active lot household's family inventory are taken out of all
            // layouts by Inventory_EventCallback.
            Household household = LotManager.ActiveLot.Household;

            if (household != null
                && household.SharedFamilyInventory != null
                && household.SharedFamilyInventory.Inventory != null)
            {
                household.SharedFamilyInventory.Inventory.EventCallback -= new InventoryEventCallback(Inventory_EventCallback);
                household.SharedFamilyInventory.Inventory.EventCallback += new InventoryEventCallback(Inventory_EventCallback);
            }
        }

        /// <summary>
        /// Undoes the subscriptions; the inventory handler is removed from LotCurrent's household.
        /// </summary>
        public void OnExitBuildBuyMode()
        {
            UpdateVisualState();

            World.OnHandToolPickupCallback -= new World.HandToolEventHandler(World_OnHandToolPickupCallback);
            World.OnHandToolEditCallback -= new World.HandToolEventHandler(World_OnHandToolEditCallback);
            World.OnHandToolSoldCallback -= new World.HandToolEventHandler(World_OnHandToolSoldCallback);

            Household household = LotCurrent.Household;

            if (household != null
                && household.SharedFamilyInventory != null
                && household.SharedFamilyInventory.Inventory != null)
            {
                household.SharedFamilyInventory.Inventory.EventCallback -= new InventoryEventCallback(Inventory_EventCallback);
            }
        }

        #endregion

        #region HandTool event callbacks

        /// <summary>
        /// Catalog and carry picks go into the current layout. A Move is first recorded when its
        /// object is not already in the current layout, then re-filed in the current layout so a
        /// later cancel can return it to Common.
        /// </summary>
        private void World_OnHandToolPickupCallback(object sender, World.HandToolEventArgs eventArgs)
        {
            World.HandToolPickupEventArgs args = eventArgs as World.HandToolPickupEventArgs;

            // Other pickup types leave the lists and mLastObjectGrabbed unchanged.
            switch (args.PickupType)
            {
                case ePickupTypeHandTool.Catalog:
                case ePickupTypeHandTool.CarryingFromCatalog:

                    // A new catalog object has no earlier layout to go back to on cancel.
                    mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;

                    SetToLayout(args.ObjectId, false);
                    break;

                case ePickupTypeHandTool.Move:
                    // With One current, picking up an object from Common records it here, and
                    // SetToLayout then moves it into One's list.
                    if (!mLayoutItems[mCurrentLayout].Contains(args.ObjectId))
                    {
                        mLastObjectGrabbed = args.ObjectId;
                    }

                    // Make sure we remove it so we get updated visuals if we 
                    // drop it on common layout
                    SetToLayout(args.ObjectId, false);
                    break;
            }
        }

        /// <summary>
        /// After a move the object stays in the current layout. A cancel returns a remembered
        /// object to Common. A delete removes the object from every list.
        /// </summary>
        private void World_OnHandToolEditCallback(object sender, World.HandToolEventArgs eventArgs)
        {
            World.HandToolEditEventArgs args = eventArgs as World.HandToolEditEventArgs;

            switch (args.EditType)
            {
                case World.eEditTypeHandTool.AfterMove:

                    mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;

                    SetToLayout(args.ObjectId, false);
                    break;

                // Example: layout One is current and a Common chair is picked up and the move
                // cancelled; the chair goes back to Common and, because Common is not current,
                // gets kCommonTransparancy opacity.
                case World.eEditTypeHandTool.Cancel:
                    if (mLastObjectGrabbed != ObjectGuid.InvalidObjectGuid)
                    {
                        SetToLayout(mLastObjectGrabbed, false, Layout.Common);
                    }
                    mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;
                    break;

                // cleanLayout true removes the object from all lists and adds it nowhere.
                case World.eEditTypeHandTool.Delete:

                    mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;

                    SetToLayout(args.ObjectId, true);
                    break;

                // Keeps mLastObjectGrabbed, so a Cancel edit that follows can still use it.
                case World.eEditTypeHandTool.ConfirmOrCancelEnded:
                    break;

                default:
                    mLastObjectGrabbed = ObjectGuid.InvalidObjectGuid;
                    break;

            }
        }

        /// <summary>
        /// A sold object is removed from every list.
        /// </summary>
        private void World_OnHandToolSoldCallback(object sender, World.HandToolEventArgs eventArgs)
        {
            SetToLayout(eventArgs.ObjectId, true);
        }

        /// <summary>
        /// An object added to the family inventory, as a new stack or onto an existing one, leaves
        /// every layout.
        /// </summary>
        private void Inventory_EventCallback(uint stackNumber, InventoryEvent inventoryEvent, IGameObject iobj)
        {
            GameObject obj = iobj as GameObject;

            switch (inventoryEvent)
            {
                case InventoryEvent.kStackAddedTo:
                case InventoryEvent.kStackCreated:
                    SetToLayout(obj.ObjectId, true);
                    break;
            }
        }

        #endregion

        #region GameObject members

        /// <summary>
        /// Placing the marker with the hand tool subscribes its handlers at once.
        /// </summary>
        public override void OnHandToolPlacement()
        {
            OnEnterBuildBuyMode();
        }

        /// <summary>
        /// Adds only the Singleton; its AddInteractions expands it into one entry per layout.
        /// </summary>
        protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            base.AddBuildBuyInteractions(buildBuyInteractions);
            buildBuyInteractions.Add(SetLayoutInteraction.Singleton);
        }

        /// <summary>
        /// Clear undoes subscriptions and makes every layout's objects visible before the object is
        /// released.
        /// </summary>
        public override void Dispose()
        {
            Clear();
            base.Dispose();
        }

        #endregion

        #region GameObject member overrides

        public override void Destroy()
        {
            Clear();
            base.Destroy();
        }

        /// <summary>
        /// Allows one marker per active lot. Placement fails when the first EventLotMarker found is
        /// a different marker or when any SeasonalLotMarker is present.
        /// </summary>
        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            Lot lot = LotManager.ActiveLot;
            if (lot != null)
            {
                EventLotMarker[] lm = lot.GetObjects<EventLotMarker>();
                SeasonalLotMarker[] slm = lot.GetObjects<SeasonalLotMarker>();

                if ((lm.Length > 0 && lm[0] != this) || slm.Length > 0)
                {
                    errorStr = Localization.LocalizeString("Gameplay/Objects/SeasonalLotMarker:OneOnly");
                    return false;
                }
            }

            return base.HandToolAllowPlacement(ref errorStr);
        }

        #endregion

        /// <summary>
        /// Layout whose items are currently in the world.
        /// </summary>
        public Layout CurrentSetup
        {
            get { return mCurrentLayout; }
        }

        /// <summary>
        /// Live-mode switch: SetLayout with isBuildBuy false resets objects, moves overlapping
        /// objects, and refreshes map tags, snow and imposters.
        /// </summary>
        public void UpdateLayout(Layout layout)
        {
            SetLayout(layout, false);
        }

        /// <summary>
        /// Removes all handlers, sets every untracked or Common-listed lot object back to full
        /// opacity, and puts the items of non-current One and Two layouts back into the world.
        /// </summary>
        private void Clear()
        {
            World.OnHandToolPickupCallback -= new World.HandToolEventHandler(World_OnHandToolPickupCallback);
            World.OnHandToolEditCallback -= new World.HandToolEventHandler(World_OnHandToolEditCallback);
            World.OnHandToolSoldCallback -= new World.HandToolEventHandler(World_OnHandToolSoldCallback);

            // In build/buy-like states the active lot is used, otherwise the marker's own lot;
            // with no lot, the handlers are still removed.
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

            if (household != null
                && household.SharedFamilyInventory != null
                && household.SharedFamilyInventory.Inventory != null)
            {
                household.SharedFamilyInventory.Inventory.EventCallback -= new InventoryEventCallback(Inventory_EventCallback);
            }

            GameObject[] objects = lot.GetObjects<GameObject>();
            bool found;

            foreach (GameObject obj in objects)
            {
                // Sims, the marker, objects out of the world and objects carrying every Walls
                // hidden bit keep their opacity.
                if (obj is Sim || obj == this || !obj.InWorld || (obj.GetHiddenFlags() & HiddenFlags.Walls) == HiddenFlags.Walls)
                {
                    continue;
                }

                found = false;

                // Only One and Two membership counts; objects listed in Common also return to full
                // opacity.
                foreach (Layout layout in Enum.GetValues(typeof(Layout)))
                {
                    if (layout != Layout.Common && mLayoutItems[layout].Contains(obj.ObjectId))
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    obj.SetOpacity(1.0f, 0.0f);
                }
            }


            // The current layout's items are already in the world, so only the other non-Common
            // layouts are added back.
            foreach (Layout layout in Enum.GetValues(typeof(Layout)))
            {
                if (layout != Layout.Common && mCurrentLayout != layout)
                {
                    foreach (ObjectGuid objectId in mLayoutItems[layout])
                    {
                        GameObject obj = GameObject.GetObject<GameObject>(objectId);

                        if (obj != null)
                        {
                            obj.AddToWorld();
                        }
                        else
                        {
                            // For a guid with no GameObject, its hidden flags are cleared directly
                            // through World.
                            World.ObjectSetHiddenFlags(objectId, (uint)HiddenFlags.None);
                        }
                    }
                }

            }
        }

        #region Visual state methods

        /// <summary>
        /// Chooses the marker's flags for the state being entered: build or buy mode hands off to
        /// UpdateVisibilityForBuildBuy, any other state hides the marker with All.
        /// </summary>
        private void UpdateVisualState()
        {
            if (GameStates.NextInWorldStateId == InWorldState.SubState.BuildMode
                || GameStates.NextInWorldStateId == InWorldState.SubState.BuyMode)
            {
                UpdateVisibilityForBuildBuy();
            }
            else
            {
                SetHiddenFlags(HiddenFlags.All);
            }
        }

        /// <summary>
        /// Even in build/buy the marker gets the All flag unless buy debug is enabled, in which
        /// case it gets BuyMode.
        /// </summary>
        private void UpdateVisibilityForBuildBuy()
        {
            if (!BuyController.IsBuyDebugEnabled())
            {
                SetHiddenFlags(HiddenFlags.All);
            }
            else
            {
                SetHiddenFlags(HiddenFlags.BuyMode);
            }
        }

        /// <summary>
        /// Files the object into whichever layout is current.
        /// </summary>
        private void SetToLayout(ObjectGuid objectId, bool cleanLayout)
        {
            SetToLayout(objectId, cleanLayout, mCurrentLayout);
        }

        /// <summary>
        /// Removes the guid from every list, then either adds it to Common (or only cleans it when
        /// cleanLayout is true) and sets its opacity, or adds it to a One or Two list together with
        /// every object held in its containment slots.
        /// </summary>
        private void SetToLayout(ObjectGuid objectId, bool cleanLayout, Layout setLayout)
        {
            GameObject obj = GameObject.GetObject<GameObject>(objectId);

            // Filter out objects not meant to be put in layouts

            if (obj is IMailbox) return;
            if (obj is EventLotMarker) return;
            if (obj is IPostBox) return;
            if (obj is IResidentialTrashCan) return;
            if (obj is IFlora) return;
            if (obj is RoomMarker || obj is TombRoomMarker) return;

            // A guid with no GameObject gives null, which passes every type filter above and is
            // still processed.
            foreach (Layout layout in Enum.GetValues(typeof(Layout)))
            {
                mLayoutItems[layout].Remove(objectId);
            }

            // Example: Delete while Two is current calls cleanLayout true with setLayout Two, so
            // the object ends in no list and gets opacity 1 because setLayout equals
            // mCurrentLayout.
            if ((setLayout == Layout.Common) || cleanLayout)
            {
                if (obj != null)
                {
                    if (!cleanLayout)
                    {
                        obj.AddToWorld();
                        mLayoutItems[setLayout].Add(objectId);
                    }

                    // Common objects are fully opaque while Common is current and dimmed to
                    // kCommonTransparancy while another layout is being edited.
                    if (setLayout == mCurrentLayout)
                    {
                        obj.SetOpacity(1.0f, 0.0f);
                    }
                    else
                    {
                        obj.SetOpacity(kCommonTransparancy, 0.0f);
                    }
                }
                else if (!cleanLayout)
                {
                    World.ObjectSetHiddenFlags(objectId, (uint)HiddenFlags.None);
                    mLayoutItems[setLayout].Add(objectId);
                }
            }
            else
            {
                // Non-Common branch: the object joins setLayout at full opacity even when
                // setLayout is not current.
                if (obj != null)
                {
                    obj.SetOpacity(1.0f, 0.0f);
                }

                mLayoutItems[setLayout].Add(objectId);

                // Each slotted child is filed into the same layout by recursion, so objects on a
                // table follow the table; grandchildren are handled by the deeper calls.
                Slot[] slotNames = Slots.GetContainmentSlotNames(objectId);
                foreach (Slot slot in slotNames)
                {
                    ObjectGuid childId = Slots.GetContainedObject(objectId, (uint)slot);
                    if (childId != ObjectGuid.InvalidObjectGuid)
                    {
                        SetToLayout(childId, false, setLayout);
                    }
                }
            }
        }

        /// <summary>
        /// True when the guid is in any list, Common included.
        /// </summary>
        public bool IsLayoutItem(ObjectGuid objectId)
        {
            foreach (Layout layout in Enum.GetValues(typeof(Layout)))
            {
                if (mLayoutItems[layout].Contains(objectId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Switches the visible layout on the marker's lot, or on the active lot during build/buy.
        /// It dims or restores untracked objects, resets and hides the old layout's items, shows
        /// the new ones and, outside build/buy, moves or destroys untracked objects that overlap
        /// them.
        /// </summary>
        private void SetLayout(Layout newLayout, bool isBuildBuy)
        {
            // Dimming applies only when a One or Two layout is chosen in build/buy.
            bool useTransparency = isBuildBuy && newLayout != Layout.Common;
            // Resets and Sleep calls happen only when this context can yield; otherwise the
            // objects are hidden and moved without waiting.
            bool IsdScript = Simulator.CheckYieldingContext(false);

            // With no lot, nothing changes, not even mCurrentLayout.
            Lot lot = LotCurrent;
            if (isBuildBuy)
            {
                lot = LotManager.ActiveLot;
            }

            if (lot == null)
            {
                return;
            }

            GameObject[] objects = lot.GetObjects<GameObject>();
            bool found;

            // Untracked and Common-listed objects get kCommonTransparancy or full opacity; One and
            // Two items keep theirs.
            foreach (GameObject obj in objects)
            {
                if (obj is Sim || obj == this || !obj.InWorld || (obj.GetHiddenFlags() & HiddenFlags.Walls) == HiddenFlags.Walls)
                {
                    continue;
                }

                found = false;

                foreach (Layout layout in Enum.GetValues(typeof(Layout)))
                {
                    if (layout != Layout.Common && mLayoutItems[layout].Contains(obj.ObjectId))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    if (useTransparency)
                    {
                        obj.SetOpacity(kCommonTransparancy, 0.0f);
                    }
                    else
                    {
                        obj.SetOpacity(1.0f, 0.0f);
                    }
                }
            }

            bool doReset = false;

            // Choosing the layout that is already current skips the reset and removal but still
            // shows its items and moves overlapping objects again.
            if (mCurrentLayout != newLayout)
            {
                // Example: switching One to Two in live mode with yielding possible resets One's
                // items and any foreign-owned objects, waits two ticks, then returns the
                // foreign-owned objects to their owners' inventories.
                if (IsdScript)
                {
                    // Set the current items to reset state
                    if (mCurrentLayout != Layout.Common)
                    {
                        foreach (ObjectGuid objectId in mLayoutItems[mCurrentLayout])
                        {
                            GameObject obj = GameObject.GetObject<GameObject>(objectId);

                            if (obj != null)
                            {
                                obj.SetObjectToReset();
                                doReset = true;
                            }
                        }
                    }

                    // Set the common items to reset state

                    // get their owned objects, these shouldn't be maids objects
                    // temporarily move them from family inventory so they can be reset
                    // then back to inventory so they can be found by maids
                    List<GameObject> moveObjects = new List<GameObject>();

                    // Only in live mode are objects owned by another lot's household with a family
                    // inventory reset; objects marked IDoNotMoveInEditTown are skipped.
                    if (!isBuildBuy)
                    {
                        GameObject[] objectsCommon = lot.GetObjects<GameObject>();
                        foreach (GameObject obj in objectsCommon)
                        {
                            if (obj is IDoNotMoveInEditTown) continue;

                            Lot ownerLot = obj.GetOwnerLot();

                            if (ownerLot != null && ownerLot != lot && ownerLot.Household != null && ownerLot.Household.SharedFamilyInventory != null)
                            {
                                obj.SetObjectToReset();
                                moveObjects.Add(obj);
                                doReset = true;
                            }
                        }
                    }

                    // Two Sleep(0) calls yield the script twice between the resets and the steps
                    // that follow; they run only when at least one object was reset.
                    if (doReset)
                    {
                        Simulator.Sleep(0);
                        Simulator.Sleep(0);

                        doReset = false;
                    }

                    // move objects back to owner's inventory
                    foreach (GameObject obj in moveObjects)
                    {
                        Lot ownerLot = obj.GetOwnerLot();

                        // Each collected object goes back into its owning household's shared
                        // family inventory.
                        ownerLot.Household.SharedFamilyInventory.Inventory.TryToAdd(obj);
                    }
                }

                // The old layout's items leave the world; ids with no GameObject get every
                // hidden-flag bit set instead.
                if (mCurrentLayout != Layout.Common)
                {
                    foreach (ObjectGuid objectId in mLayoutItems[mCurrentLayout])
                    {
                        GameObject obj = GameObject.GetObject<GameObject>(objectId);

                        if (obj != null)
                        {
                            obj.RemoveFromWorld();
                            World.SetFloorCutoutStateForObject(objectId, false);
                        }
                        else
                        {
                            World.ObjectSetHiddenFlags(objectId, 0xffffffff);
                        }
                    }
                }
            }

            // From here the new layout counts as current, so IsLayoutItem and later callbacks use
            // it.
            mCurrentLayout = newLayout;
            mIsBuildBuy = isBuildBuy;

            {
                // Display the new layout items and get rid of objects that overlap 
                // in the common layout

                Dictionary<GameObject, bool> objectsToMove = new Dictionary<GameObject, bool>();

                // Common needs nothing here, since its objects never leave the world.
                if (mCurrentLayout != Layout.Common)
                {
                    foreach (ObjectGuid objectId in mLayoutItems[mCurrentLayout])
                    {
                        GameObject obj = GameObject.GetObject<GameObject>(objectId);

                        if (obj != null)
                        {
                            obj.AddToWorld();
                            World.SetFloorCutoutStateForObject(objectId, true);
                        }
                        else
                        {
                            World.ObjectSetHiddenFlags(objectId, 0x00000000);
                        }

                        // Build/buy skips the overlap check, so placed objects are never moved
                        // while editing.
                        if (!isBuildBuy)
                        {
                            GameObject[] others = Queries.GetObjectsIntersectingObject(objectId);

                            if (others != null)
                            {
                                foreach (GameObject other in others)
                                {
                                    // The dictionary acts as a set, so each overlapping object is
                                    // moved once even when several layout items touch it; tracked
                                    // objects, flora and objects out of the world stay put.
                                    if (!objectsToMove.ContainsKey(other) && other.InWorld && !IsLayoutItem(other.ObjectId))
                                    {
                                        if (other is IFlora)
                                        {
                                            continue;
                                        }

                                        // Keep in slots or inventory, otherwise move it
                                        if (obj != null)
                                        {
                                            // An object that is the layout item's parent or child,
                                            // such as the table it sits on, is not moved.
                                            if (obj.Parent != other && other.Parent != obj)
                                            {
                                                // Avoid moving if common object is in slot or inventory
                                                objectsToMove.Add(other, true);
                                            }
                                        }
                                        else
                                        {
                                            objectsToMove.Add(other, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Resets every object about to be moved; doReset becomes true only when yielding
                // is possible.
                foreach (GameObject obj in objectsToMove.Keys)
                {
                    obj.SetObjectToReset();
                    doReset = IsdScript;
                }

                if (doReset)
                {
                    doReset = false;

                    Simulator.Sleep(0);
                    Simulator.Sleep(0);
                }

                // Each object goes to a nearby free spot. When none is found, a Sim tries to get
                // to a safe location and any other object is destroyed.
                foreach (GameObject obj in objectsToMove.Keys)
                {
                    Vector3 position = obj.Position;
                    Vector3 forward = obj.ForwardVector;
                    if (!GlobalFunctions.FindGoodLocationNearby(obj, ref position, ref forward))
                    {
                        // If not user directed, Sims can wander a bit
                        // look for reasonable spot, otherwise destroy the object
                        Sim sim = obj as Sim;
                        if (sim != null)
                        {
                            sim.AttemptToPutInSafeLocation(false);
                        }
                        else
                        {
                            obj.Destroy();
                        }
                    }
                    else
                    {
                        obj.SetPosition(position);
                        obj.SetForward(forward);
                    }

                }

                // Live-mode refresh: map tags of human Sims in the active household, the lot's
                // snow, and in a yielding context the imposter of a community or inactive lot.
                if (!isBuildBuy)
                {
                    Household activeHousehold = Household.ActiveHousehold;

                    if (activeHousehold != null)
                    {
                        foreach (Sim sim in activeHousehold.Sims)
                        {
                            if (sim.MapTagManager != null && sim.IsHuman)
                            {
                                sim.MapTagManager.RefreshTag(lot as GameObject);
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
        }

        #endregion

        #region Save helper methods

        // call when one-item pickup swaps out an object. We need to keep it fresh in the layout list.
        public void Replace(GameObject oldObject, GameObject newObject)
        {

            // Stays true when the old guid is in Common or in no list at all.
            bool isCommon = true;

            foreach (Layout layout in Enum.GetValues(typeof(Layout)))
            {
                List<ObjectGuid> items = mLayoutItems[layout];
                // The new guid takes the old one's place at the end of the first list that holds
                // it, keeping the item in the same layout.
                if (items.Contains(oldObject.ObjectId))
                {
                    items.Remove(oldObject.ObjectId);
                    items.Add(newObject.ObjectId);
                    isCommon = (layout == Layout.Common);
                    break;
                }
            }

            // Example: One is current in build/buy and a Common lamp is swapped; the new lamp is
            // dimmed to kCommonTransparancy and the old one set back to opacity 1.
            if (isCommon && mCurrentLayout != Layout.Common && GameStates.IsBuildBuyLikeState)
            {
                newObject.SetOpacity(kCommonTransparancy, 0.0f);
                oldObject.SetOpacity(1.0f, 0.0f);
            }
        }

        /// <summary>
        /// Removes the guid from One and Two only; a Common entry stays.
        /// </summary>
        public void Remove(ObjectGuid objectId)
        {
            foreach (Layout layout in Enum.GetValues(typeof(Layout)))
            {

                if (layout != Layout.Common)
                {
                    List<ObjectGuid> items = mLayoutItems[layout];

                    if (items.Contains(objectId))
                    {
                        items.Remove(objectId);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first marker on A's lot and checks Common, One, Two in order. The first list
        /// holding A or B decides: true only when it holds both. With no lot, no marker, or neither
        /// object listed, the result is true.
        /// </summary>
        public static bool SameLayout(IGameObject gameObjectA, IGameObject gameObjectB)
        {
            if (gameObjectA.LotCurrent != null)
            {
                EventLotMarker[] markers = gameObjectA.LotCurrent.GetObjects<EventLotMarker>();

                if (markers.Length > 0)
                {
                    List<ObjectGuid> list;

                    // Example: A in One and B in no list; Common holds neither, One holds A but
                    // not B, so the result is false.
                    foreach (Layout value in Enum.GetValues(typeof(Layout)))
                    {
                        list = markers[0].mLayoutItems[value];
                        if (list.Contains(gameObjectA.ObjectId))
                        {
                            if (list.Contains(gameObjectB.ObjectId))
                            {
                                return true;
                            }

                            return false;
                        }

                        if (list.Contains(gameObjectB.ObjectId))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        #endregion


        /// <summary>
        /// Build/buy menu that switches the marker's layout; Run calls SetLayout with isBuildBuy
        /// true, so no resets or moves happen.
        /// </summary>
        private sealed class SetLayoutInteraction : ImmediateInteraction<Sim, EventLotMarker>
        {
            private const string sLocalizationKey = "Gameplay/Objects/GenericLotMarker/SetLayout";

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, EventLotMarker, EventLotMarker.SetLayoutInteraction>
            {
                /// <summary>
                /// Layout this menu entry selects; the Singleton made by the public constructor
                /// holds the default, Common.
                /// </summary>
                public Layout Layout;

                public Definition()
                {
                }

                private Definition(EventLotMarker.Layout layout)
                {
                    Layout = layout;
                }

                /// <summary>
                /// The entry for the layout already current is greyed out with the
                /// "AlreadySelectedTooltip" text.
                /// </summary>
                protected override bool Test(Sim actor, EventLotMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCurrentLayout == Layout)
                    {
                        greyedOutTooltipCallback = () => EventLotMarker.SetLayoutInteraction.LocalizeString("AlreadySelectedTooltip");
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, EventLotMarker target, InteractionObjectPair iop)
                {
                    return EventLotMarker.SetLayoutInteraction.LocalizeString(Layout.ToString());
                }

                /// <summary>
                /// Expands the single definition into one entry per Layout value, each named from
                /// the localized layout name under the "Path" submenu.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, EventLotMarker target, List<InteractionObjectPair> results)
                {
                    foreach (Layout layout in Enum.GetValues(typeof(Layout)))
                    {
                        EventLotMarker.SetLayoutInteraction.Definition item = new EventLotMarker.SetLayoutInteraction.Definition(layout);
                        results.Add(new InteractionObjectPair(item, target));
                    }
                }


                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { EventLotMarker.SetLayoutInteraction.LocalizeString("Path") };
                }
            }

            /// <summary>
            /// The definition added by AddBuildBuyInteractions; AddInteractions replaces it with
            /// the per-layout entries.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Switches to the layout of the definition that was chosen.
            /// </summary>
            protected override bool Run()
            {
                Target.SetLayout((InteractionDefinition as Definition).Layout, true);
                return true;
            }

            /// <summary>
            /// Builds the key as the same prefix as sLocalizationKey, a colon, then the name, for
            /// example the prefix followed by ":One".
            /// </summary>
            private new static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Objects/GenericLotMarker/SetLayout" + ":" + name, parameters);
            }
        }
    }
}
