/*
 * Maintains an object built from a base plus child pieces. Each piece is a MultiGameObjectPiece
 * parented to one slot and described by an ObjectPieceInfo in mAdditionalPieces. Subclasses fill
 * that list through AddAttachedPieces and AddPiece, and AssembleObject creates any pieces that are
 * missing. Assembly runs from a zero-delay alarm at startup, or from a hand-tool pickup while
 * mAssemblyRequired is set. ExportContent and ImportContent save and restore the list with object
 * ids, falling back to a fresh assembly when ids cannot be resolved. Interaction queries merge the
 * pieces' own interactions into the base's list, while each piece forwards its queries back here.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Environment = Sims3.SimIFace.Environment;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class MultiGameObjectBase : GameObject
    {
        private const uint kInventoryExportKey = 250259151u;    // "ICIT" - Was stored in inventory?
        private uint kPieceCountKey = 250193905u; // "cic" - count of child pieces
        /// <summary>
        /// Element i of each key array names the property for piece i. The piece count must
        /// therefore stay within the five entries of these arrays for both export and import.
        /// </summary>
        private static readonly uint[] sPieceInstanceKeys = unchecked(new uint[] { 250193430u, 250193437u, 250193441u, 250193445u, 250193452u });
        private static readonly uint[] sPieceProductKeys = unchecked(new uint[] {250193590u, 250193595u, 250193598u, 250193601u, 250193604u });
        private static readonly uint[] sPieceScriptKeys = unchecked(new uint[] {250193607u, 250193611u, 250193614u, 250193617u, 250193621u });
        private static readonly uint[] sPieceSlotKeys = unchecked(new uint[] {250193624u, 250193627u, 250193630u, 250193634u, 250193638u });
        private static readonly uint[] sPieceObjectIdKeys = unchecked(new uint[] {250201271u, 250201274u, 250201277u, 250201281u, 250201284u });
        /// <summary>
        /// Kept sorted by slot, with at most one entry per slot, when filled through AddPiece.
        /// </summary>
        protected List<ObjectPieceInfo> mAdditionalPieces;
        /// <summary>
        /// Set on creation. Cleared once every piece exists, either after AssembleObject or after
        /// an import that re-parents all saved pieces.
        /// </summary>
        protected bool mAssemblyRequired;
        /// <summary>
        /// Records whether the saved object was in an inventory when it was exported.
        /// </summary>
        protected bool mFromInventoryImport;

        public MultiGameObjectBase()
        {
            mAdditionalPieces = new List<ObjectPieceInfo>();
        }

        public override void OnCreation()
        {
            mAssemblyRequired = true;

            base.OnCreation();
        }

        public override void OnStartup()
        {
            base.OnStartup();

            // If something is stored in the inventory, keep the children parented to this one (so that they move with if it's picked up, etc).
            AddComponent<ItemComponentKeepChildrenParented>(OnStartupGetInventoryTypes());
            SubscribeToInventoryEvents();

            // The alarm has zero delay and is always persisted, so assembly happens soon after
            // startup unless the edit-in-game switch is present.
            if (Environment.HasEditInGameModeSwitch == false)
            {
                AddAlarm(0f, TimeUnit.Minutes,
                    ForceAssemblyIfNeeded, "MultiGameObject Assembly", AlarmType.AlwaysPersisted);
            }
        }

        public override void Destroy()
        {
            // List of pieces to destroy after this base object
            List<GameObject> objectsToDestroyAfterBase = new List<GameObject>();

            for (int i = 0; i < mAdditionalPieces.Count; i++)
            {
                ObjectPieceInfo info = mAdditionalPieces[i];

                // Collect our children to destroy them afterwards
                GameObject detachedObject = (GameObject)GetContainedObject(info.Slot);
                // Slots without a child are skipped, so a partly assembled object is handled.
                if (detachedObject != null)
                {
                    objectsToDestroyAfterBase.Add(detachedObject);
                }
            }

            // Destroy this object first
            base.Destroy();

            // Now destroy the child GameObjects, since we might have our bounding box destroyed if
            // doing this before calling GameObject.Destroy(), which will crash
            foreach (GameObject child in objectsToDestroyAfterBase)
            {
                Simulator.DestroyObject(child.ObjectId);
            }

        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            base.OnHandToolPickup(pickupType);

            if (Environment.HasEditInGameModeSwitch == false)
            {
                if (pickupType == ePickupTypeHandTool.PlaceCameraOnCameraLocator)
                {
                    if (mAssemblyRequired == true)
                    {
                        AssembleObject();
                    }
                }
            }
        }

        /// <summary>
        /// Destroys every piece whose id was recorded by assembly or import, then drops the list.
        /// </summary>
        public override void Dispose()
        {
            if (mAdditionalPieces != null)
            {
                for (int i = 0; i < mAdditionalPieces.Count; i++)
                {
                    ObjectPieceInfo info = mAdditionalPieces[i];
                    if (info.InstantiatedObjectId != ObjectGuid.InvalidObjectGuid)
                    {
                        Simulator.DestroyObject(info.InstantiatedObjectId);
                    }
                }
            }
            mAdditionalPieces.Clear();
            mAdditionalPieces = null;

            base.Dispose();
        }

        protected virtual List<Type> OnStartupGetInventoryTypes()
        {
            return ItemComponent.FamilyInventoryItem;
        }

        /// <summary>
        /// Removing each handler before adding it keeps a single subscription even if this runs
        /// more than once. This works because delegates to the same method on the same instance
        /// compare equal.
        /// </summary>
        protected virtual void SubscribeToInventoryEvents()
        {
            ItemComp.OnAddToInventoryEvent -= new ItemComponent.OnAddToInventoryCallback(OnObjectAddedToInventory);
            ItemComp.OnAddToInventoryEvent += new ItemComponent.OnAddToInventoryCallback(OnObjectAddedToInventory);

            ItemComp.OnRemoveFromInventoryEvent -= new ItemComponent.OnRemoveFromInventoryCallback(OnObjectRemovedFromInventory);
            ItemComp.OnRemoveFromInventoryEvent += new ItemComponent.OnRemoveFromInventoryCallback(OnObjectRemovedFromInventory);
        }

        /// <summary>
        /// Empty hooks for subclasses to override.
        /// </summary>
        protected virtual void OnObjectAddedToInventory(IGameObject obj, Inventory inventory)
        {
        }

        protected virtual void OnObjectRemovedFromInventory(IGameObject obj, Inventory inventory)
        {
        }

        /// <summary>
        /// Called by the startup alarm; does nothing once assembly has run.
        /// </summary>
        public void ForceAssemblyIfNeeded()
        {
            if (mAssemblyRequired == true)
            {
                AssembleObject();
            }
        }

        /// <summary>
        /// An empty list is first filled by AddAttachedPieces. Each slot then reuses the child
        /// already there, or creates one from the piece's instance name, product and script class.
        /// Because ObjectPieceInfo is a struct, the updated copy must be stored back into the list,
        /// or the id would be lost.
        /// </summary>
        protected virtual void AssembleObject()
        {
            if ((mAdditionalPieces == null) || (mAdditionalPieces.Count == 0))
            {
                AddAttachedPieces();
            }

            // Assemble object in place
            for (int i = 0; i < mAdditionalPieces.Count; i++)
            {
                ObjectPieceInfo info = mAdditionalPieces[i];
                MultiGameObjectPiece obj = (MultiGameObjectPiece)GetContainedObject(info.Slot);
                if (obj == null)
                {
                    obj = GlobalFunctions.CreateObjectParentedToSlot(info.InstanceName, info.Product, this, info.Slot, info.ScriptClass, null) as MultiGameObjectPiece;
                }
                info.InstantiatedObjectId = obj.ObjectId;
                mAdditionalPieces[i] = info;
            }

            mAssemblyRequired = false;
        }

        /// <summary>
        /// Subclasses override this to add their pieces through AddPiece. The base version leaves
        /// an empty list, so the base class assembles nothing.
        /// </summary>
        protected virtual void AddAttachedPieces()
        {
            mAdditionalPieces = new List<ObjectPieceInfo>();
        }

        /// <summary>
        /// Inserts the piece in slot order. It returns false and leaves the list unchanged when a
        /// piece for that slot already exists. For example, with slot values 2 and 5 in the list,
        /// adding 4 makes BinarySearch return ~1, which is -2. Complementing that gives index 1,
        /// and the list becomes 2, 4, 5.
        /// </summary>
        protected bool AddPiece(ref ObjectPieceInfo newPiece)
        {
            bool bObjectAdded = false;

            if (mAdditionalPieces.Count == 0)
            {
                mAdditionalPieces.Add(newPiece);
                bObjectAdded = true;
            }
            else
            {
                int nInsertPosition = mAdditionalPieces.BinarySearch(newPiece);
                if (nInsertPosition >= 0)
                {
                    // Found existing value
                    bObjectAdded = false;
                }
                else
                {
                    // Use ~ to get actual insert position back
                    nInsertPosition = ~nInsertPosition;
                    bObjectAdded = true;
                    mAdditionalPieces.Insert(nInsertPosition, newPiece);
                }
            }
            return bObjectAdded;
        }

        /// <summary>
        /// Each failed read clears bSuccess, but reading continues.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool bSuccess = base.ImportContent(resKeyTable, objIdTable, reader);

            bool bAssembleObject = false;
            uint pieceCount = 0;

            bSuccess &= reader.ReadUint32(kPieceCountKey, out pieceCount, 0);

            bSuccess &= reader.ReadBool(kInventoryExportKey, out mFromInventoryImport, false);

            // A piece saved without an id reads as -1 and forces a new assembly. Any other id is
            // mapped through the import table to the new object id.
            for (int i = 0; i < pieceCount; i++)
            {
                string instanceName;
                bSuccess &= reader.ReadString(sPieceInstanceKeys[i], out instanceName, string.Empty);

                uint productVersion;
                bSuccess &= reader.ReadUint32(sPieceProductKeys[i], out productVersion, 0);

                uint slot;
                bSuccess &= reader.ReadUint32(sPieceSlotKeys[i], out slot, 0);

                string scriptKey;
                bSuccess &= reader.ReadString(sPieceScriptKeys[i], out scriptKey, string.Empty);

                int idKey;
                bSuccess &= reader.ReadInt32(sPieceObjectIdKeys[i], out idKey, -1);

                // Make new piece
                ObjectPieceInfo newPiece = new ObjectPieceInfo(instanceName, (ProductVersion)productVersion, scriptKey, (Slot)slot);
                if (idKey == -1)
                {
                    bAssembleObject = true;
                }
                else
                {
                    // Grab ID from import table
                    newPiece.InstantiatedObjectId = objIdTable[idKey];
                }
                mAdditionalPieces.Add(newPiece);
            }

            // Now parent all our pieces back
            if (bSuccess && !bAssembleObject)
            {
                // Re-parenting runs only when every read succeeded and every piece had an id. Any
                // id that no longer resolves to an object forces assembly instead.
                for (int i = 0; i < mAdditionalPieces.Count; i++)
                {
                    ObjectPieceInfo info = mAdditionalPieces[i];
                    MultiGameObjectPiece obj = (MultiGameObjectPiece)GameObject.GetObject(info.InstantiatedObjectId);
                    if (obj != null)
                    {
                        obj.ParentToSlot(this, info.Slot);
                    }
                    else
                    {
                        // Missing object - problem retrieving saved ids.
                        bAssembleObject = true;
                    }
                }

                if (!bAssembleObject)
                {
                    // Everything assembled ok - don't try to assemble again.
                    mAssemblyRequired = false;
                }
            }

            // Destroying the resolved pieces and clearing the list makes the next AssembleObject
            // call AddAttachedPieces and build fresh pieces, so no slot ends up with two children.
            if (bAssembleObject == true)
            {
                // Destroy anything we got before trying to create new ones - prevent double instances.
                for (int i = 0; i < mAdditionalPieces.Count; i++)
                {
                    ObjectPieceInfo info = mAdditionalPieces[i];
                    if (info.InstantiatedObjectId != ObjectGuid.InvalidObjectGuid)
                    {
                        Simulator.DestroyObject(info.InstantiatedObjectId);
                    }
                }
                mAdditionalPieces.Clear();
            }

            return bSuccess;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // For each piece, AddId gives the integer for its object id, which ImportContent later
            // resolves through its id table.
            writer.WriteUint32(kPieceCountKey, (uint)mAdditionalPieces.Count);

            writer.WriteBool(kInventoryExportKey, InInventory);

            for (int i = 0; i < mAdditionalPieces.Count; i++)
            {
                ObjectPieceInfo info = mAdditionalPieces[i];
                writer.WriteString(sPieceInstanceKeys[i], info.InstanceName);
                writer.WriteUint32(sPieceProductKeys[i], (uint)info.Product);
                writer.WriteUint32(sPieceSlotKeys[i], (uint)info.Slot);
                writer.WriteString(sPieceScriptKeys[i], info.ScriptClass);
                writer.WriteInt32(sPieceObjectIdKeys[i], objIdTable.AddId(info.InstantiatedObjectId));
            }

            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        /// <summary>
        /// Adds each present piece's own interactions through that piece's helper, which calls
        /// GameObject's version directly. Calling the piece's override instead would forward back
        /// here and recurse.
        /// </summary>
        public override List<Autonomy.InteractionObjectPair> GetAllInteractionsForActor(IActor s)
        {
            List<Autonomy.InteractionObjectPair> actorInteractions = base.GetAllInteractionsForActor(s);

            foreach (ObjectPieceInfo info in mAdditionalPieces)
            {
                MultiGameObjectPiece theObj = GetContainedObject(info.Slot) as MultiGameObjectPiece;
                if (theObj != null)
                {
                    actorInteractions.AddRange(theObj.GetAllInteractionsForActorHelper(s));
                }
            }
            return actorInteractions;
        }

        public override List<Autonomy.InteractionObjectPair> GetAllDebugInteractionsForActor(IActor s)
        {
            List<Autonomy.InteractionObjectPair> actorInteractions = base.GetAllDebugInteractionsForActor(s);

            foreach (ObjectPieceInfo info in mAdditionalPieces)
            {
                MultiGameObjectPiece theObj = GetContainedObject(info.Slot) as MultiGameObjectPiece;
                if (theObj != null)
                {
                    actorInteractions.AddRange(theObj.GetAllDebugInteractionsHelper(s));
                }
            }
            return actorInteractions;
        }

        /// <summary>
        /// Pieces are asked only when the base has no interaction, and the search stops at the
        /// first piece that has one.
        /// </summary>
        public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
        {
            bool hasAnyInteraction = base.HasAnyInteraction(actor, ref parameters);

            if (!hasAnyInteraction)
            {
                // Check for interactions on pieces as well
                foreach (ObjectPieceInfo info in mAdditionalPieces)
                {
                    MultiGameObjectPiece theObj = GetContainedObject(info.Slot) as MultiGameObjectPiece;
                    if (theObj != null)
                    {
                        hasAnyInteraction = theObj.HasAnyInteractionHelper(actor, ref parameters);
                        if (hasAnyInteraction)
                        {
                            break;
                        }
                    }
                }
            }
            return hasAnyInteraction;
        }
    }
}
