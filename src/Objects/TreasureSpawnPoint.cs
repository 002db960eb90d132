/*
 * Places one treasure item at the spawner's own position and tracks it until it is collected into
 * an inventory, disposed, or removed with the spawner. PostWorldInit clears stray treasure left
 * exactly on spawners in a new game and subscribes OnTravelComplete, which spawns standard
 * treasure on every spawner once and then unsubscribes. SpawnTreasure and
 * ReplaceSpawnedObjectWithAdventureItem both go through PlaceTreasure, which slots the item,
 * records it as mSpawnedTreasure, adds the PickupTreasure interaction and hooks disposal and
 * inventory events; if a pushable statue covers the spawner, the item is instead kept hidden as
 * the clobbered treasure. ExportContent and ImportContent persist both item references and the
 * adventure flag through the object id table.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects
{
    public class TreasureSpawnPoint : SpawnerBase, IBuildBuyListener, ICanHasTombObjectComponent
    {
        /// <summary>
        /// Property keys shared by ExportContent and ImportContent; each key must stay distinct and
        /// identical on both sides or saved references are lost.
        /// </summary>
        private const uint kSpawnedTreasureExportGuid = 0x08A24A1E;
        private const uint kIsAdventureTreasureExportGuid = 0x089194F2;
        private const uint kClobberedTreasureExportGuid = 0x08C1FA71;
        /// <summary>
        /// Item currently on the spawner; while non-null it carries the PickupTreasure interaction
        /// and this spawner's disposal and inventory handlers, and HasActiveSpawnedObject reports
        /// true.
        /// </summary>
        private ITreasureSpawnableObject mSpawnedTreasure = null;
        /// <summary>
        /// Set only when ReplaceSpawnedObjectWithAdventureItem places an item with no statue
        /// present; SpawnTreasure and CleanupConnectionToTreasure reset it to false.
        /// </summary>
        private bool mIsAdventureTreasure = false;
        /// <summary>
        /// Hidden item held for later, either a standard treasure displaced by an adventure item or
        /// an item that could not be shown because a statue covered the spawner. Assign it through
        /// the ClobberedTreasure property so the disposal handler follows the reference.
        /// </summary>
        private ITreasureSpawnableObject mClobberedTreasure = null;
        /// <summary>
        /// Extra looping effect created by StartHelperEffect, paused and restarted around build/buy
        /// mode and released by StopHelperEffect.
        /// </summary>
        private VisualEffect mCollectionHelperEffect = null;

        /// <summary>
        /// Substring(6) drops the leading "Sims3." and dots become slashes, giving the key
        /// "Gameplay/Objects/TreasureSpawnPoint".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects".Substring(6).Replace('.','/') + "/TreasureSpawnPoint";
        private static string LocalizeString(string name, params object[] parameters)
        {
            // The final key is the prefix, a colon, then the entry name.
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        public override void OnStartup()
        {
            base.OnStartup();
            AddComponent<TreasureComponent>();
            AddComponent<AdventureComponent>();
            // Outside build/buy-like states the spawner's model is hidden so only the treasure
            // shows; OnEnterBuildBuyMode and OnExitBuildBuyMode toggle it from then on.
            if (!GameStates.IsBuildBuyLikeState)
            {
                SetHiddenFlags(HiddenFlags.Model);
            }
            // A treasure reference restored before startup may lack the pickup interaction; this
            // adds it only if it is not already present.
            AddPickupInteractionToCurrentTreasure();
            // SetupEventListening removes each handler before adding it, so repeating it after
            // ImportContent leaves a single subscription.
            SetupEventListening();
        }

        protected override void AddDebugInteractions(List<Sims3.Gameplay.Interactions.InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_SpawnObject.Singleton);
            debugInteractions.Add(DEBUG_ForceAdventureTreasure.Singleton);
        }

        protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            base.AddBuildBuyInteractions(buildBuyInteractions);
            buildBuyInteractions.Add(BuildBuy_DeleteSpawnedTreasure.Singleton);
        }

        /// <summary>
        /// Runs on the first travel completion after PostWorldInit subscribed it; SpawnTreasure
        /// skips spawners that already hold treasure.
        /// </summary>
        private static void OnTravelComplete()
        {
            // The relic weight cache exists only for this loop, so every spawner in this pass
            // shares one set of computed weights and nothing persists afterwards.
            RelicStatTracking.sCollectableRelicWeightCache = new Dictionary<CollectableRelicGuid, float>();
            foreach (TreasureSpawnPoint tsp in Sims3.Gameplay.Queries.GetObjects<TreasureSpawnPoint>())
            {
                tsp.SpawnTreasure();
                tsp.SetupEventListening();
            }
            RelicStatTracking.sCollectableRelicWeightCache.Clear();
            RelicStatTracking.sCollectableRelicWeightCache = null;
            // Unsubscribing makes the handler one-shot; it runs again only if PostWorldInit
            // subscribes it again.
            GameStates.TravelComplete -= OnTravelComplete;
        }

        /// <summary>
        /// In a new game, treasure objects sitting at exactly a spawner's position but not tracked
        /// by it are destroyed before anything is spawned.
        /// </summary>
        public static void PostWorldInit()
        {
            if (GameStates.IsNewGame)
            {
                foreach (TreasureSpawnPoint item in Sims3.Gameplay.Queries.GetObjects<TreasureSpawnPoint>())
                {
                    // The 0.3 radius only narrows the candidates; the equality test below still
                    // requires an exact position match.
                    foreach (ITreasureSpawnableObject item2 in Sims3.Gameplay.Queries.GetObjects<ITreasureSpawnableObject>(item.Position, 0.3f))
                    {
                        if (item2.Position == item.Position && item.mSpawnedTreasure != item2)
                        {
                            item2.Destroy();
                        }
                    }
                }
            }
            GameStates.TravelComplete += OnTravelComplete;
        }

        public override void Dispose()
        {
            // The spawner owns its tracked treasure, so disposing the spawner destroys that item
            // rather than leaving it behind.
            CleanupConnectionToTreasure(destroyObject: true);
            if (mClobberedTreasure != null)
            {
                mClobberedTreasure.Destroy();
                // Going through the property also removes the disposal handler from the destroyed
                // item.
                ClobberedTreasure = null;
            }
            base.Dispose();
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // If the base export fails nothing of this class is written and false is returned.
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            if (!result)
            {
                return false;
            }
            // Treasure references are written only when present, as indexes into the object id
            // table; ImportContent treats a missing key as no item.
            if (mSpawnedTreasure != null)
            {
                writer.WriteInt32(kSpawnedTreasureExportGuid, objIdTable.GetIndex(mSpawnedTreasure.ObjectId));
            }
            if (mClobberedTreasure != null)
            {
                writer.WriteInt32(kClobberedTreasureExportGuid, objIdTable.GetIndex(mClobberedTreasure.ObjectId));
            }
            // The adventure flag is written unconditionally, so ImportContent only falls back to
            // false for data lacking this key.
            writer.WriteBool(kIsAdventureTreasureExportGuid, mIsAdventureTreasure);
            return true;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool flag = base.ImportContent(resKeyTable, objIdTable, reader);
            if (!flag)
            {
                return false;
            }
            int value = 0;
            // Without the key no spawned treasure is restored and the spawner starts empty.
            if (reader.ReadInt32(kSpawnedTreasureExportGuid, out value, 0))
            {
                ObjectGuid id = objIdTable[value];
                mSpawnedTreasure = (GameObject.GetObject(id) as ITreasureSpawnableObject);
                // A saved reference that no longer resolves to a treasure object makes the whole
                // import report failure.
                if (mSpawnedTreasure == null)
                {
                    return false;
                }
                ((GameObject)mSpawnedTreasure).AddInteraction(PickupTreasure.PickupTreasureSingleton);
                // Re-attaches the disposal and inventory handlers, which are not stored in the
                // saved data.
                SetupEventListening();
            }
            if (reader.ReadInt32(kClobberedTreasureExportGuid, out value, 0))
            {
                ObjectGuid id2 = objIdTable[value];
                ClobberedTreasure = (GameObject.GetObject(id2) as ITreasureSpawnableObject);
                // As with the spawned treasure, an unresolved clobbered reference fails the
                // import.
                if (mClobberedTreasure == null)
                {
                    return false;
                }
                ((IGameObject)mClobberedTreasure).SetHiddenFlags(HiddenFlags.Everything);
            }
            // Missing key leaves the flag false.
            reader.ReadBool(kIsAdventureTreasureExportGuid, out mIsAdventureTreasure, false);
            if (!GameStates.IsBuildBuyLikeState)
            {
                SetHiddenFlags(HiddenFlags.Model);
            }
            return true;
        }

        /// <summary>
        /// Bulldozing a lot removes the spawner instead of keeping it.
        /// </summary>
        public override bool StaysAfterBulldoze
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Picking up or deleting the spawner with the hand tool destroys its tracked treasure
        /// first, so no orphaned item is left at the old spot.
        /// </summary>
        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            DeleteSpawnedTreasure();
            base.OnHandToolPickup(pickupType);
        }

        public override void OnHandToolDeleted()
        {
            DeleteSpawnedTreasure();
            base.OnHandToolDeleted();
        }

        /// <summary>
        /// The spawner may go into any slot of a multi-item collection display; on a surface it is
        /// allowed only in a slot that is the containment slot of one of that surface's surface
        /// slots. Any other object, or an unmatched slot, returns false.
        /// </summary>
        public override bool HandToolChildAllowPlacementInSlot(IGameObject objectWithSlot, Slot slot)
        {
            if (objectWithSlot is ICollectionDisplayMultiItem)
            {
                return true;
            }
            ISurface surface = objectWithSlot as ISurface;
            if (surface != null)
            {
                foreach (SurfaceSlot surfaceSlot in surface.Surface.AddOn.SurfaceSlots)
                {
                    if (surfaceSlot.ContainmentSlot == slot)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The item was disposed elsewhere, so only the references and handlers are dropped;
        /// destroying again is not needed.
        /// </summary>
        private void TreasureDisposed(GameObject obj)
        {
            CleanupConnectionToTreasure(destroyObject: false);
        }

        private void ClobberedTreasureDisposed(GameObject obj)
        {
            ClobberedTreasure = null;
        }

        /// <summary>
        /// Fires the tomb trigger registered in OnAddTombObjectComponent, then releases the item
        /// without destroying it, so it stays in the inventory and the spawner becomes empty.
        /// </summary>
        protected void OnObjectAddedToInventory(IGameObject obj, Inventory inventory)
        {
            TombObjectComponent.ActivateTrigger(Trigger.RemovedItem, null);
            CleanupConnectionToTreasure(destroyObject: false);
        }

        /// <summary>
        /// Undoes what PlaceTreasure attached: the pickup interaction, the event handlers, the
        /// on-spawner flag and the adventure flag. With destroyObject false the item itself
        /// survives; with true it is destroyed as well. Nothing happens when no treasure is
        /// tracked.
        /// </summary>
        private void CleanupConnectionToTreasure(bool destroyObject)
        {
            if (mSpawnedTreasure != null)
            {
                ((GameObject)mSpawnedTreasure).RemoveInteractionByType(PickupTreasure.PickupTreasureSingleton);
                CleanupEventListening();
                if (destroyObject)
                {
                    mSpawnedTreasure.Destroy();
                }
                mSpawnedTreasure.IsOnSpawner = false;
                mSpawnedTreasure = null;
                mIsAdventureTreasure = false;
            }
        }

        /// <summary>
        /// Stops the helper effects too, since they only run while treasure is tracked.
        /// </summary>
        private void CleanupEventListening()
        {
            if (mSpawnedTreasure != null)
            {
                StopHelperEffect();
                GameObject gameObject = mSpawnedTreasure as GameObject;
                gameObject.ObjectDisposed -= TreasureDisposed;
                if (mSpawnedTreasure.ItemComp != null)
                {
                    mSpawnedTreasure.ItemComp.OnAddToInventoryEvent -= OnObjectAddedToInventory;
                }
            }
        }

        /// <summary>
        /// Remove-then-add keeps exactly one subscription per handler however often this runs
        /// (OnStartup, ImportContent, OnTravelComplete, PlaceTreasure).
        /// </summary>
        private void SetupEventListening()
        {
            if (mSpawnedTreasure != null)
            {
                GameObject gameObject = mSpawnedTreasure as GameObject;
                gameObject.ObjectDisposed -= TreasureDisposed;
                gameObject.ObjectDisposed += TreasureDisposed;
                if (mSpawnedTreasure.ItemComp != null)
                {
                    mSpawnedTreasure.ItemComp.OnAddToInventoryEvent -= OnObjectAddedToInventory;
                    mSpawnedTreasure.ItemComp.OnAddToInventoryEvent += OnObjectAddedToInventory;
                }
            }
        }

        /// <summary>
        /// Spawns only when the spawner is empty, in the world, and the environment has no
        /// edit-in-game mode switch. A held clobbered item is reused and unhidden first; otherwise
        /// the first entry of the standard treasure list is used, and an empty list leaves the
        /// spawner empty.
        /// </summary>
        public void SpawnTreasure()
        {
            if (mSpawnedTreasure == null && InWorld && !Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                ITreasureSpawnableObject treasureSpawnableObject = null;
                if (mClobberedTreasure != null)
                {
                    treasureSpawnableObject = mClobberedTreasure;
                    treasureSpawnableObject.SetHiddenFlags(HiddenFlags.Nothing);
                    // Cleared before placing, because PlaceTreasure may store the item as
                    // clobbered again if a statue now covers the spawner.
                    ClobberedTreasure = null;
                }
                else
                {
                    List<IGameObject> standardTreasure = TreasureComponent.GetStandardTreasure();
                    if (standardTreasure.Count > 0)
                    {
                        treasureSpawnableObject = (standardTreasure[0] as ITreasureSpawnableObject);
                    }
                }
                if (treasureSpawnableObject != null)
                {
                    PlaceTreasure((GameObject)treasureSpawnableObject);
                    mIsAdventureTreasure = false;
                }
            }
        }

        /// <summary>
        /// The current treasure is hidden, unparented and kept as the clobbered item, then released
        /// without destruction so SpawnTreasure can bring it back later; the adventure item then
        /// takes its place.
        /// </summary>
        public void ReplaceSpawnedObjectWithAdventureItem(GameObject objToPlace)
        {
            // With a statue on the spawner, PlaceTreasure only stores the item hidden in the
            // clobbered slot, so the spawned treasure is left where it is.
            bool statueOnSpawner = IsStatueOnSpawner();
            if (mSpawnedTreasure != null && !statueOnSpawner)
            {
                ClobberedTreasure = mSpawnedTreasure;
                mClobberedTreasure.SetHiddenFlags(HiddenFlags.Everything);
                mClobberedTreasure.UnParent();
                CleanupConnectionToTreasure(destroyObject: false);
            }
            PlaceTreasure(objToPlace);
            // With a statue present the adventure item sits hidden and is not tracked, so the flag
            // stays unchanged.
            if (!statueOnSpawner)
            {
                mIsAdventureTreasure = true;
            }
        }

        /// <summary>
        /// Write-only; moves the ObjectDisposed handler from the old item to the new one so a
        /// disposed clobbered item clears the reference by itself. Assigning the value already held
        /// does nothing.
        /// </summary>
        private ITreasureSpawnableObject ClobberedTreasure
        {
            set
            {
                if (mClobberedTreasure != value)
                {
                    GameObject gameObject;
                    if (mClobberedTreasure != null)
                    {
                        gameObject = (mClobberedTreasure as GameObject);
                        gameObject.ObjectDisposed -= ClobberedTreasureDisposed;
                    }
                    if (value != null)
                    {
                        mClobberedTreasure = value;
                        gameObject = (mClobberedTreasure as GameObject);
                        gameObject.ObjectDisposed += ClobberedTreasureDisposed;
                    }
                    else
                    {
                        mClobberedTreasure = null;
                    }
                }
            }
        }

        public bool IsAdventureTreasure
        {
            get
            {
                return mIsAdventureTreasure;
            }
        }

        /// <summary>
        /// When the spawner is slotted, finds the containment slot of the parent whose first child
        /// is this spawner, re-attaches the spawner to that slot keeping its facing, attaches the
        /// treasure to the same slot and notifies the parent. The treasure is then tracked, moved
        /// to the spawner's position and facing, and added to the world.
        /// </summary>
        private void PlaceTreasure(GameObject treasure)
        {
            // A covering statue hides the item as clobbered and skips placement entirely, leaving
            // mSpawnedTreasure unchanged.
            if (IsStatueOnSpawner())
            {
                ClobberedTreasure = (treasure as ITreasureSpawnableObject);
                mClobberedTreasure.SetHiddenFlags(HiddenFlags.Everything);
                return;
            }
            bool flag = false;
            Slot slot = (Slot)2820733094L;
            if (Parent != null)
            {
                Slot[] containmentSlots = Parent.GetContainmentSlots();
                for (int i = 0; i < containmentSlots.Length; i++)
                {
                    Slot slot2 = containmentSlots[i];
                    ObjectGuid[] children = Slots.GetChildren(Parent.ObjectId, slot2);
                    if (children.Length > 0)
                    {
                        // Only the first child of each slot is checked; a slot whose first child
                        // is another object is skipped.
                        TreasureSpawnPoint treasureSpawnPoint = GameObject.GetObject(children[0]) as TreasureSpawnPoint;
                        if (treasureSpawnPoint != null && treasureSpawnPoint == this)
                        {
                            slot = slot2;
                            flag = true;
                            break;
                        }
                    }
                }
                if (flag)
                {
                    Vector3 forwardVector = ForwardVector;
                    ObjectGuid objectId = Parent.ObjectId;
                    // Detaching and re-attaching the spawner before attaching the treasure puts
                    // both on the same slot in a known order.
                    UnParent();
                    Slots.AttachToSlot(ObjectId, objectId, (uint)slot, false);
                    SetForward(forwardVector);
                    Slots.AttachToSlot(treasure.ObjectId, Parent.ObjectId, (uint)slot, true);
                    Parent.OnHandToolChildSlottedBase(treasure, slot);
                }
            }
            // Objects that are not ITreasureSpawnableObject are still placed but stay untracked,
            // with no pickup interaction.
            ITreasureSpawnableObject treasureSpawnableObject = treasure as ITreasureSpawnableObject;
            if (treasureSpawnableObject != null)
            {
                mSpawnedTreasure = treasureSpawnableObject;
                mSpawnedTreasure.IsOnSpawner = true;
                treasure.AddInteraction(PickupTreasure.PickupTreasureSingleton);
            }
            SetupEventListening();
            treasure.SetPosition(Position);
            treasure.SetForward(ForwardVector);
            treasure.AddToWorld();
        }

        /// <summary>
        /// Statues within 2 units are queried; one counts as on the spawner when its squared
        /// distance is at most 0.6, i.e. within about 0.77 units. A statue 1 unit away gives 1.0
        /// and does not count.
        /// </summary>
        private bool IsStatueOnSpawner()
        {
            IPushableStatue[] objects = Queries.GetObjects<IPushableStatue>(Position, 2f);
            foreach (IPushableStatue item in objects)
            {
                if ((item.Position - Position).LengthSqr() <= 0.6f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear search over the spawners on the treasure's current lot; returns null for null
        /// input or when no spawner tracks that item.
        /// </summary>
        public static TreasureSpawnPoint GetSpawnerObjectIsOn(ITreasureSpawnableObject tso)
        {
            if (tso == null)
            {
                return null;
            }
            Lot lotCurrent = tso.LotCurrent;
            TreasureSpawnPoint[] objects = lotCurrent.GetObjects<TreasureSpawnPoint>();
            foreach (TreasureSpawnPoint treasureSpawnPoint in objects)
            {
                if (treasureSpawnPoint.mSpawnedTreasure == tso)
                {
                    return treasureSpawnPoint;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans the existing interactions so the pickup interaction is never added twice.
        /// </summary>
        private void AddPickupInteractionToCurrentTreasure()
        {
            if (mSpawnedTreasure != null)
            {
                GameObject gameObject = mSpawnedTreasure as GameObject;
                bool flag = false;
                foreach (InteractionObjectPair interaction in gameObject.Interactions)
                {
                    if (interaction.InteractionDefinition == PickupTreasure.PickupTreasureSingleton)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    gameObject.AddInteraction(PickupTreasure.PickupTreasureSingleton);
                }
            }
        }

        private void DeleteSpawnedTreasure()
        {
            CleanupConnectionToTreasure(destroyObject: true);
        }

        public void OnEnterBuildBuyMode()
        {
            // Shows the spawner's model and hard-stops the extra effect so it does not play while
            // the spawner can be moved.
            SetHiddenFlags(HiddenFlags.Nothing);
            if (mCollectionHelperEffect != null)
            {
                mCollectionHelperEffect.Stop(VisualEffect.TransitionType.HardTransition);
            }
        }

        public void OnExitBuildBuyMode()
        {
            SetHiddenFlags(HiddenFlags.Model);
            if (mCollectionHelperEffect != null)
            {
                // The spawner may have moved during build/buy, so the effect is repositioned
                // before restarting.
                mCollectionHelperEffect.SetPosAndOrient(Position, ForwardVector, UpVector);
                mCollectionHelperEffect.Start();
            }
        }

        public override CollectionHelperSearchType SpawnerType
        {
            get
            {
                return CollectionHelperSearchType.kDigSitesAndRelics;
            }
        }

        /// <summary>
        /// Reports only whether an item is tracked; a hidden clobbered item does not count.
        /// </summary>
        public override bool HasActiveSpawnedObject
        {
            get
            {
                return mSpawnedTreasure != null;
            }
        }

        /// <summary>
        /// In a tomb room on a lot that is not the world lot and has a nonzero id, only the first
        /// spawner on each lot starts the base effect, recorded in CollectionHelper.LotIds. For two
        /// spawners in one tomb, the first adds the lot id and starts it, the second finds the id
        /// and skips. The extra effect below is created either way if not already present.
        /// </summary>
        protected override void StartHelperEffect(CollectionHelperSearchType type)
        {
            bool flag = true;
            if (LotCurrent != null && !LotCurrent.IsWorldLot && LotCurrent.LotId != 0L && TombRoomManager.IsObjectInATombRoom(this))
            {
                if (CollectionHelper.LotIds.Contains(LotCurrent.LotId))
                {
                    flag = false;
                }
                else
                {
                    CollectionHelper.LotIds.Add(LotCurrent.LotId);
                }
            }
            if (flag)
            {
                base.StartHelperEffect(type);
            }
            if (mCollectionHelperEffect == null)
            {
                mCollectionHelperEffect = VisualEffect.Create("ep1tearofhorusfx");
                mCollectionHelperEffect.SetPosAndOrient(Position, ForwardVector, UpVector);
                mCollectionHelperEffect.Start();
            }
        }

        /// <summary>
        /// Stops the base effect and disposes the extra one, nulling it so the next
        /// StartHelperEffect creates a fresh effect.
        /// </summary>
        protected override void StopHelperEffect()
        {
            base.StopHelperEffect();
            if (mCollectionHelperEffect != null)
            {
                mCollectionHelperEffect.Stop();
                mCollectionHelperEffect.Dispose();
                mCollectionHelperEffect = null;
            }
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            // Spawners inside a tomb room get a different thumbnail from those elsewhere.
            if (TombRoomManager.IsObjectInATombRoom(this))
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("hud_icon_landmarktombegypt_r2", 0u), ThumbnailSize.Medium);
            }
            return new ThumbnailKey(ResourceKey.CreatePNGKey("w_findancientcoin", 0u), ThumbnailSize.Medium);
        }

        public void OnAddTombObjectComponent(ITombObjectComponent tombObjectComponent)
        {
            // Registers the trigger that OnObjectAddedToInventory activates when the treasure is
            // collected.
            tombObjectComponent.RegisterTrigger(Trigger.RemovedItem);
        }

        /// <summary>
        /// Collects the treasure into the actor's inventory via PutInInventory; the inventory event
        /// then detaches it from the spawner.
        /// </summary>
        public class PickupTreasure : PutInInventory
        {
            public class PickupTreasureDefinition : InteractionDefinition<Sim, ITreasureSpawnableObject, PickupTreasure>
            {
                protected override bool Test(Sim Actor, ITreasureSpawnableObject Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// The interaction is offered only while the target sits on a spawner; the typed
                /// Test always passes, so the base test decides the rest.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    ITreasureSpawnableObject treasureSpawnableObject = parameters.Target as ITreasureSpawnableObject;
                    if (treasureSpawnableObject != null && treasureSpawnableObject.IsOnSpawner)
                    {
                        return base.Test(ref parameters, ref greyedOutTooltipCallback);
                    }
                    return InteractionTestResult.Def_TestFailed;
                }

                protected override string GetInteractionName(Sim actor, ITreasureSpawnableObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/PickupRelic:Collect");
                }
            }

            /// <summary>
            /// OnTreasureCollected is called only when the base pickup succeeded.
            /// </summary>
            protected override bool Run()
            {
                bool result = base.Run();
                if (result)
                {
                    ITreasureSpawnableObject treasureSpawnableObject = Target as ITreasureSpawnableObject;
                    treasureSpawnableObject.OnTreasureCollected(base.Actor, true);
                }
                return result;
            }

            public static readonly PickupTreasureDefinition PickupTreasureSingleton = new PickupTreasureDefinition();
        }

        /// <summary>
        /// Debug interaction that calls SpawnTreasure; it is offered only when the spawner has a
        /// treasure component and has no effect if treasure is already tracked.
        /// </summary>
        private sealed class DEBUG_SpawnObject : ImmediateInteraction<Sim, TreasureSpawnPoint>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TreasureSpawnPoint, DEBUG_SpawnObject>
            {
                protected override string GetInteractionName(Sim a, TreasureSpawnPoint target, InteractionObjectPair interaction)
                {
                    return DEBUG_SpawnObject.LocalizeString("DebugSpawnTreasureObject");
                }

                protected override bool Test(Sim a, TreasureSpawnPoint target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.TreasureComponent != null)
                    {
                        return true;
                    }
                    return false;
                }
            }

            protected override bool Run()
            {
                Target.SpawnTreasure();
                return true;
            }

            private const string sLocalizationKey = "Gameplay/Objects/TreasureSpawnPoint/DEBUG_SpawnObject";
            /// <summary>
            /// Prefixes the entry name with this interaction's key path and a colon.
            /// </summary>
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Objects/TreasureSpawnPoint/DEBUG_SpawnObject:" + name, parameters);
            }
            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Debug interaction that places the first entry of the adventure treasure list through
        /// ReplaceSpawnedObjectWithAdventureItem; an empty list does nothing.
        /// </summary>
        private sealed class DEBUG_ForceAdventureTreasure : ImmediateInteraction<Sim, TreasureSpawnPoint>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TreasureSpawnPoint, DEBUG_ForceAdventureTreasure>
            {
                protected override string GetInteractionName(Sim a, TreasureSpawnPoint target, InteractionObjectPair interaction)
                {
                    return "Force Adventure Treasure";
                }

                protected override bool Test(Sim a, TreasureSpawnPoint target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.TreasureComponent != null)
                    {
                        return true;
                    }
                    return false;
                }
            }

            protected override bool Run()
            {
                List<IGameObject> adventureTreasure = Target.TreasureComponent.GetAdventureTreasure();
                if (adventureTreasure.Count > 0)
                {
                    Target.ReplaceSpawnedObjectWithAdventureItem((GameObject)adventureTreasure[0]);
                }
                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Build/buy interaction, offered only while a treasure is tracked, that destroys it and
        /// empties the spawner.
        /// </summary>
        public class BuildBuy_DeleteSpawnedTreasure : ImmediateInteraction<Sim, TreasureSpawnPoint>
        {
            public sealed class Definition : ActorlessInteractionDefinition<Sim, TreasureSpawnPoint, BuildBuy_DeleteSpawnedTreasure>
            {
                protected override bool Test(Sim actor, TreasureSpawnPoint target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.mSpawnedTreasure != null;
                }
            }

            protected override bool Run()
            {
                base.Target.DeleteSpawnedTreasure();
                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }
    }
}
