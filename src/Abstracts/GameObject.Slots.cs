/*
 * Slot and parenting helpers for game objects: they look up objects held in containment slots,
 * attach or detach this object to another object's slots, read slot positions and orientations,
 * check routing slots for blockers and pick the nearest or first free slot. Attaching goes through
 * Slots.AttachToSlot, then brings this object into the world if its new host is in it, then tells
 * an IParentedToObjectListener. Lookups turn an ObjectGuid into a script object through
 * Simulator.GetProxy. The same file also handles mouse picks and hovers, and the static
 * sLastHoverTarget is shared by all objects so that only one of them counts as hovered at a time.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class GameObject : ScriptObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ITooltippable, IDisposable, IAlarmOwner
    {
        /// <summary>
        /// Returns the first object, in the order the containment slot names come back, whose
        /// runtime type is the given type or one assignable to it; returns null if no slot holds a
        /// match. Empty slots and guids with no proxy are skipped.
        /// </summary>
        public IGameObject FindSlotted(Type type)
        {
            Slot[] containmentSlotNames = Sims3.SimIFace.Slots.GetContainmentSlotNames(ObjectId);
            IGameObject result = null;
            foreach (Slot index in containmentSlotNames)
            {
                ObjectGuid containedObject = Slots.GetContainedObject(ObjectId, (uint)index);
                if (containedObject != ObjectGuid.InvalidObjectGuid)
                {
                    IScriptProxy proxy = Simulator.GetProxy(containedObject);
                    // The proxy is checked for null before its Target is read, so a guid with no
                    // script proxy is skipped instead of throwing.
                    if (proxy != null && Reflection.IsTypeAssignableFrom(type, proxy.Target.GetType()))
                    {
                        result = (proxy.Target as IGameObject);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True exactly when FindSlotted finds a match, so it costs the same full slot scan.
        /// </summary>
        public bool IsSlotted(Type type)
        {
            return FindSlotted(type) != null;
        }

        /// <summary>
        /// Only ever adds this object to the world, and only when the host is in the world. An
        /// object parented to a host that is out of the world is left as it is; nothing here
        /// removes it.
        /// </summary>
        private void EnsureConsistencyWithParent(IGameObject objectWithSlot)
        {
            if (objectWithSlot.InWorld)
            {
                if (!InWorld)
                {
                    AddToWorld();
                }
            }
        }

        /// <summary>
        /// The name overloads hash the slot name with Slots.Hash and forward the result. The string
        /// is never checked against the host's real slots, so a misspelled name only shows up as a
        /// failed attach.
        /// </summary>
        public bool ParentToSlot(IGameObject objectWithSlot, string slotName)
        {
            return ParentToSlot(objectWithSlot, Sims3.SimIFace.Slots.Hash(slotName));
        }

        public bool ParentToSlot(IGameObject objectWithSlot, string slotName, ref TransformParentingReturnCode parentReturnCode)
        {
            return ParentToSlot(objectWithSlot, Sims3.SimIFace.Slots.Hash(slotName), ref parentReturnCode);
        }

        public bool ParentToSlot(IGameObject objectWithSlot, Slot slotName)
        {
            return ParentToSlot(objectWithSlot, (uint)slotName);
        }

        public bool ParentToSlot(IGameObject objectWithSlot, Slot slotName, ref TransformParentingReturnCode parentReturnCode)
        {
            return ParentToSlot(objectWithSlot, (uint)slotName, ref parentReturnCode);
        }

        /// <summary>
        /// Gives the out code a starting value because a ref argument must be assigned;
        /// AttachToSlot replaces it before it is read.
        /// </summary>
        public bool ParentToSlot(IGameObject objectWithSlot, uint slotName)
        {
            TransformParentingReturnCode returnCode = TransformParentingReturnCode.InvalidParentSlot;
            return ParentToSlot(objectWithSlot, slotName, ref returnCode);
        }

        /// <summary>
        /// Stores the raw AttachToSlot code in returnCode on success and on failure alike, so
        /// callers can see why an attach failed. Only Success is treated as success here.
        /// </summary>
        public bool ParentToSlot(IGameObject objectWithSlot, uint slotName, ref TransformParentingReturnCode returnCode)
        {
            // The trailing true is passed the same way by CopySlotting, so attaches made there go
            // through the same call.
            returnCode = Slots.AttachToSlot(ObjectId, objectWithSlot.ObjectId, slotName, true);
            if (returnCode == TransformParentingReturnCode.Success)
            {
                // World consistency is fixed before the listener runs, so OnParentedToGameObject
                // sees this object already in the world whenever its host is.
                EnsureConsistencyWithParent(objectWithSlot);
                IParentedToObjectListener parentedToObjectListener = this as IParentedToObjectListener;
                if (parentedToObjectListener != null)
                {
                    parentedToObjectListener.OnParentedToGameObject(objectWithSlot);
                }
                return true;
            }
            return false;
        }

        public bool ParentToSlot(IGameObject objectWithSlot, string slotName, float angleInRadians)
        {
            return ParentToSlot(objectWithSlot, Sims3.SimIFace.Slots.Hash(slotName), angleInRadians);
        }

        public bool ParentToSlot(IGameObject objectWithSlot, Slot slotName, float angleInRadians)
        {
            return ParentToSlot(objectWithSlot, (uint)slotName, angleInRadians);
        }

        public bool ParentToSlot(IGameObject objectWithSlot, Slot slotName, float angleInRadians, bool bForceBindPose)
        {
            return ParentToSlot(objectWithSlot, (uint)slotName, angleInRadians, bForceBindPose);
        }

        /// <summary>
        /// Forces the bind pose by passing true for bForceBindPose.
        /// </summary>
        public bool ParentToSlot(IGameObject objectWithSlot, uint slotName, float angleInRadians)
        {
            return ParentToSlot(objectWithSlot, slotName, angleInRadians, true);
        }

        /// <summary>
        /// Attaches with a zero offset, UnitY as the rotation axis and the given angle in radians.
        /// Success is judged by Slots.IsSuccess and not by matching Success, and the return code is
        /// thrown away, so callers get only a bool.
        /// </summary>
        public bool ParentToSlot(IGameObject objectWithSlot, uint slotName, float angleInRadians, bool bForceBindPose)
        {
            Vector3 zero = Vector3.Zero;
            Vector3 unitY = Vector3.UnitY;
            if (Slots.IsSuccess(Slots.AttachToSlot(ObjectId, objectWithSlot.ObjectId, slotName, true, bForceBindPose, ref zero, ref unitY, angleInRadians)))
            {
                EnsureConsistencyWithParent(objectWithSlot);
                IParentedToObjectListener parentedToObjectListener = this as IParentedToObjectListener;
                if (parentedToObjectListener != null)
                {
                    parentedToObjectListener.OnParentedToGameObject(objectWithSlot);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// GetPositionOfSlot and GetSlotPosition both read the same native slot position on this
        /// object. The second overload also takes age, gender and species flags and whether the
        /// slot is an exit slot.
        /// </summary>
        public Vector3 GetPositionOfSlot(Slot slotName)
        {
            return Slots.GetPositionOfSlot(ObjectId, (uint)slotName);
        }

        public Vector3 GetPositionOfSlot(Slot slotName, CASAgeGenderFlags ageGenderSpecies, bool isExitSlot)
        {
            return Slots.GetPositionOfSlot(ObjectId, (uint)slotName, (uint)ageGenderSpecies, isExitSlot);
        }

        /// <summary>
        /// The matrix, side, up and forward readers pass the Slot straight through for this
        /// object's ObjectId. They read the slot's frame without changing anything.
        /// </summary>
        public Matrix44 GetMatrixOfSlot(Slot slotName)
        {
            return Slots.GetMatrixOfSlot(ObjectId, slotName);
        }

        public Vector3 GetSideOfSlot(Slot slotName)
        {
            return Slots.GetSideOfSlot(ObjectId, slotName);
        }

        public Vector3 GetUpOfSlot(Slot slotName)
        {
            return Slots.GetUpOfSlot(ObjectId, slotName);
        }

        public Vector3 GetForwardOfSlot(Slot slotName)
        {
            return Slots.GetForwardOfSlot(ObjectId, slotName);
        }

        /// <summary>
        /// Short overload: the sim is both the routing actor and the only object ignored, sims
        /// count as blockers, route options are default and no age flags are given.
        /// </summary>
        public bool IsRoutingSlotObstructed(Sim s, Slot slotName)
        {
            BlockedStatus blockedStatus;
            return IsRoutingSlotObstructed(s, slotName, null, true, default(Route.RouteOption), CASAgeGenderFlags.None, false, out blockedStatus);
        }

        public bool IsRoutingSlotObstructed(Sim s, Slot slotName, GameObject objectToIgnore, bool checkForSims, Route.RouteOption routeOptions)
        {
            BlockedStatus blockedStatus;
            return IsRoutingSlotObstructed(s, slotName, objectToIgnore, checkForSims, routeOptions, CASAgeGenderFlags.None, false, out blockedStatus);
        }

        public bool IsRoutingSlotObstructed(Sim s, Slot slotName, GameObject objectToIgnore, bool checkForSims, Route.RouteOption routeOptions, CASAgeGenderFlags agsFlags, bool isExitSlot)
        {
            BlockedStatus blockedStatus;
            return IsRoutingSlotObstructed(s, slotName, objectToIgnore, checkForSims, routeOptions, agsFlags, isExitSlot, out blockedStatus);
        }

        /// <summary>
        /// Returns true unless Route.IsSlotUnobstructed reports Unblocked, so every other
        /// BlockedStatus counts as obstructed. The full status is also handed back through
        /// blockedStatus.
        /// </summary>
        public bool IsRoutingSlotObstructed(Sim s, Slot slotName, GameObject objectToIgnore, bool checkForSims, Route.RouteOption routeOptions, CASAgeGenderFlags agsFlags, bool isExitSlot, out BlockedStatus blockedStatus)
        {
            // The sim's id is used as the routing actor; with no sim it stays InvalidObjectGuid.
            ObjectGuid mActorBeingIgnored = ObjectGuid.InvalidObjectGuid;
            if (s != null)
            {
                mActorBeingIgnored = s.ObjectId;
            }
            // A given objectToIgnore takes the sim's place in the ignore argument. The sim is
            // still passed as the actor being ignored.
            ObjectGuid objectsToIgnore = mActorBeingIgnored;
            if (objectToIgnore != null)
            {
                objectsToIgnore = objectToIgnore.ObjectId;
            }
            Fire[] array = null;
            // Only for a sim on fire: every Fire found within radius 1 of the slot position gets
            // the Footprint hidden flag for the length of the check. The flag is set before and
            // reset after the single IsSlotUnobstructed call, so no other call sees it.
            if (s != null && FirefighterSituation.IsSimOnFire(s))
            {
                array = Queries.GetObjects<Fire>(GetSlotPosition(slotName), 1f);
                for (int i = 0; i < array.Length; i++)
                {
                    array[i].SetHiddenFlags(HiddenFlags.Footprint);
                }
            }
            blockedStatus = Route.IsSlotUnobstructed(mActorBeingIgnored, ObjectId, slotName, checkForSims, routeOptions, objectsToIgnore, agsFlags, isExitSlot);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    // Resetting to HiddenFlags.Nothing clears every hidden flag on those fires,
                    // including any they had before the check.
                    array[i].SetHiddenFlags(HiddenFlags.Nothing);
                }
            }
            return blockedStatus != BlockedStatus.Unblocked;
        }

        [Conditional("EA_LOG_ENABLED")]
        private void LogUnParentingEvent()
        {
        }

        /// <summary>
        /// Marked Conditional, so calls to it are compiled out unless EA_LOG_ENABLED is defined. It
        /// writes the event text, the return code and the unhashed slot name to whichever side of
        /// the pairing is ISacsAware.
        /// </summary>
        [Conditional("EA_LOG_ENABLED")]
        private void LogParentingEvents(IGameObject objectWithSlot, uint slotName, string eventText, TransformParentingReturnCode parentingReturnCodeValue)
        {
            bool flag = false;
            bool flag2 = false;
            ISacsAware sacsAware = this as ISacsAware;

            // Logs through this object when it is ISacsAware and the host's mActorsUsingMe holds
            // it as a Sim.
            if (sacsAware != null && objectWithSlot is GameObject &&                   // If "this" is a sacsAware and the "hosting" object is a game object
                (objectWithSlot as GameObject).mActorsUsingMe.Contains(this as Sim))   // and this is a sim using the other object
            {
                sacsAware.LogDebugOutput(ToString(), objectWithSlot.ToString(), eventText + " : " + parentingReturnCodeValue.ToString(), Sims3.SimIFace.ResourceUtils.UnHash(slotName), "--Parenting Event--");
                flag = true;
            }

            sacsAware = (objectWithSlot as ISacsAware);

            // Then logs through the host when the host is ISacsAware and this object's
            // mActorsUsingMe holds it. Both logs can fire for one event.
            if (sacsAware != null &&
                mActorsUsingMe.Contains(objectWithSlot as Sim))
            {
                sacsAware.LogDebugOutput(ToString(), objectWithSlot.ToString(), eventText + " : " + parentingReturnCodeValue.ToString(), Sims3.SimIFace.ResourceUtils.UnHash(slotName), "--Parenting Event--");
                flag2 = true;
            }

            // When neither side logged, the active actor's log is used instead, provided there is
            // an active actor.
            if (!flag && !flag2 && Sim.ActiveActor != null)
            {
                (Sim.ActiveActor as ISacsAware).LogDebugOutput(ToString(), objectWithSlot.ToString(), eventText + " : " + parentingReturnCodeValue.ToString(), Sims3.SimIFace.ResourceUtils.UnHash(slotName), "--Parenting Event--");
            }
        }

        /// <summary>
        /// Copies the host slot's position and forward onto this object without parenting it.
        /// Nothing later keeps the two together, so this object stays put when the host moves.
        /// </summary>
        public void SnapToSlot(IGameObject objectWithSlot, string slotName)
        {
            SnapToSlot(objectWithSlot, Sims3.SimIFace.Slots.Hash(slotName));
        }

        public void SnapToSlot(IGameObject objectWithSlot, Slot slot)
        {
            Vector3 slotPosition = objectWithSlot.GetSlotPosition(slot);
            Vector3 forwardOfSlot = objectWithSlot.GetForwardOfSlot(slot);
            SetPosition(slotPosition);
            SetForward(forwardOfSlot);
        }

        /// <summary>
        /// The position depends on the age, gender, species flags and the exit flag, but the
        /// forward is read without them.
        /// </summary>
        public void SnapToSlot(IGameObject objectWithSlot, Slot slot, CASAgeGenderFlags ageGenderSpecies, bool isExitSlot)
        {
            Vector3 slotPosition = objectWithSlot.GetSlotPosition(slot, (uint)ageGenderSpecies, isExitSlot);
            Vector3 forwardOfSlot = objectWithSlot.GetForwardOfSlot(slot);
            SetPosition(slotPosition);
            SetForward(forwardOfSlot);
        }

        /// <summary>
        /// Parent is read before the detach so OnUnParent can be given the object this was attached
        /// to. OnUnParent runs even if DetachFromSlot fails. Only a Sim whose detach succeeded is
        /// added back to the scene.
        /// </summary>
        public bool UnParent()
        {
            IGameObject parent = Parent;
            bool result = Slots.DetachFromSlot(ObjectId);
            if (result && this is Sim)
            {
                World.AddObjectToScene(ObjectId);
            }
            OnUnParent(parent);
            return result;
        }

        /// <summary>
        /// The new position and forward are applied whether or not the detach succeeded. By the
        /// time they are applied, OnUnParent has already run.
        /// </summary>
        public bool UnParent(Vector3 newPosition, Vector3 newForward)
        {
            bool result = UnParent();
            SetPosition(newPosition);
            SetForward(newForward);
            return result;
        }

        /// <summary>
        /// Empty hook that UnParent calls after every detach attempt; subclasses override it.
        /// </summary>
        public virtual void OnUnParent(IGameObject parent)
        {
        }

        /// <summary>
        /// Walks up the Parent chain starting at the direct parent, so an object is never counted
        /// as its own descendant. For a chain A→B→C (C is B's parent), A.IsTransformDescendantOf(C)
        /// is true.
        /// </summary>
        public bool IsTransformDescendantOf(IGameObject obj)
        {
            for (IGameObject gameObject = Parent; gameObject != null; gameObject = gameObject.Parent)
            {
                if (gameObject == obj)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks both directions of the parent chain. An object compared with itself gives false,
        /// because neither walk starts from the object itself.
        /// </summary>
        public bool IsTransformAncestorOrDescendant(IGameObject obj)
        {
            return IsTransformDescendantOf(obj) || obj.IsTransformDescendantOf(this);
        }

        /// <summary>
        /// Returns null for an object with no parent, not the object itself. For A→B→C it returns
        /// C.
        /// </summary>
        public IGameObject GetTopMostTransformAncestor()
        {
            IGameObject gameObject = Parent;
            if (gameObject != null)
            {
                while (gameObject.Parent != null)
                {
                    gameObject = gameObject.Parent;
                }
            }
            return gameObject;
        }

        public Slot[] GetContainmentSlots()
        {
            return Sims3.SimIFace.Slots.GetContainmentSlotNames(ObjectId);
        }

        public Slot[] GetRoutingSlots()
        {
            return Sims3.SimIFace.Slots.GetRoutingSlotNames(ObjectId);
        }

        /// <summary>
        /// Keeps, in native order, each routing slot that the short IsRoutingSlotObstructed
        /// overload finds clear for this sim. Returns an empty array when all of them are blocked.
        /// </summary>
        public Slot[] GetUnobstructedRoutingSlots(Sim s)
        {
            List<Slot> list = new List<Slot>();
            Slot[] routingSlotNames = Sims3.SimIFace.Slots.GetRoutingSlotNames(ObjectId);
            foreach (Slot slot in routingSlotNames)
            {
                if (!IsRoutingSlotObstructed(s, slot))
                {
                    list.Add(slot);
                }
            }
            return list.ToArray();
        }

        public Slot GetNearestRoutingSlot(Vector3 pos)
        {
            return GetNearestSlot(pos, GetRoutingSlots());
        }

        public Slot GetNearestContainmentSlot(Vector3 pos)
        {
            return GetNearestSlot(pos, GetContainmentSlots());
        }

        /// <summary>
        /// Free means GetContainedObject returns null, so a slot holding a guid with no proxy also
        /// counts as free. With no free slot the result is (Slot)0.
        /// </summary>
        public Slot GetNearestUnusedContainmentSlot(Vector3 pos)
        {
            Slot[] containmentSlots = GetContainmentSlots();
            List<Slot> list = new List<Slot>();
            Slot[] array = containmentSlots;
            foreach (Slot slot in array)
            {
                if (GetContainedObject(slot) == null)
                {
                    list.Add(slot);
                }
            }
            return GetNearestSlot(pos, list.ToArray());
        }

        /// <summary>
        /// Same search as the overload below, except that slot positions are taken for the sim's
        /// age, gender and species and for the exit flag. s must not be null because its
        /// SimDescription is read for every slot.
        /// </summary>
        public Slot GetNearestSlot(Sim s, bool isExitSlot, Vector3 pos, Slot[] slots)
        {
            Slot result = (Slot)0u;
            float num = float.MaxValue;
            foreach (Slot slot in slots)
            {
                Vector3 positionOfSlot = Sims3.SimIFace.Slots.GetPositionOfSlot(ObjectId, (uint)slot, (uint)s.SimDescription.AgeGenderSpecies, isExitSlot);
                if (positionOfSlot != Vector3.Empty)
                {
                    Vector3 a = positionOfSlot - pos;
                    float num2 = a.LengthSqr();
                    if (num2 < num)
                    {
                        result = slot;
                        num = num2;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the slot with the smallest squared distance to pos. Squared distances sort the
        /// same way as real distances, so no square root is needed. Example: slots 3 and 2 units
        /// away give 9 and 4, so the second slot wins. On a tie the earlier slot is kept.
        /// </summary>
        public Slot GetNearestSlot(Vector3 pos, Slot[] slots)
        {
            Slot result = (Slot)0u;
            float num = float.MaxValue;
            foreach (Slot slot in slots)
            {
                Vector3 positionOfSlot = Sims3.SimIFace.Slots.GetPositionOfSlot(ObjectId, (uint)slot);
                // A slot whose position comes back as Vector3.Empty is skipped. If all slots are
                // skipped, or the array is empty, the result stays (Slot)0.
                if (positionOfSlot != Vector3.Empty)
                {
                    Vector3 a = positionOfSlot - pos;
                    float num2 = a.LengthSqr();
                    if (num2 < num)
                    {
                        result = slot;
                        num = num2;
                    }
                }
            }
            return result;
        }

        private bool TestExitSlot(Sim s, Slot exitSlot)
        {
            bool result = false;
            result = !IsRoutingSlotObstructed(s, exitSlot);
            return result;
        }

        /// <summary>
        /// Scans slotList in a ring from startingIndex and returns the index of the first exit slot
        /// that is not obstructed. With 4 slots and a start of 2, the order is 2, 3, 0, 1.
        /// startingIndex must lie in [0, Length); an empty list throws on the first index.
        /// </summary>
        protected int FindAvailableExitSlot(Sim s, Slot[] slotList, int startingIndex)
        {
            int num = slotList.Length;
            int num2 = startingIndex;
            do
            {
                if (TestExitSlot(s, slotList[num2]))
                {
                    return num2;
                }
                num2++;
                if (num2 == num)
                {
                    num2 = 0;
                }
            }
            while (num2 != startingIndex);
            // Reached only after every slot has been tried once. It calls Simulator.Sleep(10)
            // before returning -1.
            Simulator.Sleep(10u);
            return -1;
        }

        public int GetRoomIdOfSlot(Slot slot)
        {
            return GetRoomIdOfSlot(slot, eRoomDefinition.FireRoom | eRoomDefinition.Waterproof);
        }

        /// <summary>
        /// Reads the room number of the lot location at the slot's position on its floor, with the
        /// given room definition flags. The overload above passes FireRoom | Waterproof.
        /// </summary>
        public int GetRoomIdOfSlot(Slot slot, eRoomDefinition roomDef)
        {
            LotLocation result = default(LotLocation);
            World.GetLotLocationAtFloor(GetPositionOfSlot(slot), ref result, roomDef);
            return result.mRoom;
        }

        /// <summary>
        /// Result order follows slotList. A slot named twice gives its object twice, and slots that
        /// are empty or hold something other than T are left out.
        /// </summary>
        public List<T> GetContainedObjectList<T>(params Slot[] slotList) where T : class, IGameObject
        {
            List<T> list = new List<T>();
            T val;
            foreach (Slot slotName in slotList)
            {
                val = (GetContainedObject(slotName) as T);
                if (val != null)
                {
                    list.Add(val);
                }
            }
            return list;
        }

        public IGameObject GetContainedObject(string slotName)
        {
            return GetContainedObject(Sims3.SimIFace.Slots.Hash(slotName));
        }

        public IGameObject GetContainedObject(Slot slotName)
        {
            return GetContainedObject((uint)slotName);
        }

        /// <summary>
        /// Returns null both for an empty slot and for a guid with no script proxy, so callers
        /// cannot tell the two apart.
        /// </summary>
        public IGameObject GetContainedObject(uint slotName)
        {
            IGameObject result = null;
            ObjectGuid containedObject = Sims3.SimIFace.Slots.GetContainedObject(ObjectId, slotName);
            if (containedObject != ObjectGuid.InvalidObjectGuid)
            {
                IScriptProxy proxy = Simulator.GetProxy(containedObject);
                if (proxy != null)
                {
                    result = (proxy.Target as IGameObject);
                }
            }
            return result;
        }

        /// <summary>
        /// Null for an invalid guid, a missing proxy or a target that is not a GameObject.
        /// </summary>
        public static GameObject GetObject(ObjectGuid objID)
        {
            if (objID != ObjectGuid.InvalidObjectGuid)
            {
                IScriptProxy proxy = Simulator.GetProxy(objID);
                if (proxy != null)
                {
                    return proxy.Target as GameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetObject but through Simulator.GetProxyPreInit.
        /// </summary>
        public static GameObject GetObjectPreInit(ObjectGuid objID)
        {
            if (objID != ObjectGuid.InvalidObjectGuid)
            {
                IScriptProxy proxyPreInit = Simulator.GetProxyPreInit(objID);
                if (proxyPreInit != null)
                {
                    return proxyPreInit.Target as GameObject;
                }
            }
            return null;
        }

        public static T GetObject<T>(ObjectGuid objID) where T : class, IGameObject
        {
            return GetObject(objID) as T;
        }

        public bool IsSlotOccupied(Slot slotName)
        {
            return IsSlotOccupied((uint)slotName);
        }

        /// <summary>
        /// Tests only whether the slot holds a valid guid; unlike GetContainedObject, no proxy is
        /// needed.
        /// </summary>
        public bool IsSlotOccupied(uint slotName)
        {
            return Sims3.SimIFace.Slots.GetContainedObject(ObjectId, slotName) != ObjectGuid.InvalidObjectGuid;
        }

        public Vector3 GetSlotPosition(uint slotName)
        {
            return Sims3.SimIFace.Slots.GetPositionOfSlot(ObjectId, slotName);
        }

        public Vector3 GetSlotPosition(Slot slotName)
        {
            return Sims3.SimIFace.Slots.GetPositionOfSlot(ObjectId, (uint)slotName);
        }

        public Vector3 GetSlotPosition(Slot slotName, uint ageGenderSpecies, bool isExitSlot)
        {
            return Sims3.SimIFace.Slots.GetPositionOfSlot(ObjectId, (uint)slotName, ageGenderSpecies, isExitSlot);
        }

        public Vector3 GetSlotPosition(string slotName)
        {
            return Sims3.SimIFace.Slots.GetPositionOfSlot(ObjectId, (uint)Sims3.SimIFace.Slots.Hash(slotName));
        }

        /// <summary>
        /// Copies slotting between game objects.  Assumes the newObj is
        /// being placed at the same position as the current object.
        /// </summary>
        public void CopySlotting(IGameObject newObj)
        {
            if (newObj == null)
            {
                return;
            }
            // Only the first containment slot of the parent that holds this object is moved. This
            // object is detached, newObj is attached in its place, and newObj is then given this
            // object's transform from before the move.
            Matrix44 matrixOfSlot = Transform;
            ObjectGuid objectGuid;
            if (Parent != null)
            {
                objectGuid = Parent.ObjectId;
                Slot[] containmentSlots = Parent.GetContainmentSlots();
                foreach (Slot slot in containmentSlots)
                {
                    if (Sims3.SimIFace.Slots.GetContainedObject(objectGuid, (uint)slot) == ObjectId)
                    {
                        Slots.DetachFromSlot(ObjectId);
                        Slots.AttachToSlot(newObj.ObjectId, objectGuid, (uint)slot, true);
                        GameObject gameObject = newObj as GameObject;
                        gameObject.Transform = matrixOfSlot;
                        break;
                    }
                }
            }
            // Moves every object held in this object's containment slots onto newObj, using the
            // same slot names. Each child's transform is saved before its attach and restored
            // after it, so the child keeps its placement.
            Slot[] containmentSlots2 = GetContainmentSlots();
            foreach (Slot slot2 in containmentSlots2)
            {
                ObjectGuid containedObject = Sims3.SimIFace.Slots.GetContainedObject(ObjectId, (uint)slot2);
                if (containedObject != ObjectGuid.InvalidObjectGuid)
                {
                    GameObject gameObject2 = Simulator.GetProxy(containedObject).Target as GameObject;
                    // The same matrix variable is reused here; it no longer holds this object's
                    // transform after this point.
                    matrixOfSlot = gameObject2.Transform;
                    Slots.AttachToSlot(containedObject, newObj.ObjectId, (uint)slot2, true);
                    gameObject2.Transform = matrixOfSlot;
                }
            }
        }

        /// <summary>
        /// Builds and shows the pie menu for a click on this object, unless the game is in the play
        /// flow state. Build/buy is tested before the shift-cheat case, so cheat interactions never
        /// appear in build/buy.
        /// </summary>
        public virtual void OnPick(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit)
        {
            if (GameStates.IsPlayFlowState)
            {
                return;
            }
            Sim activeActor = Sim.ActiveActor;
            List<InteractionObjectPair> list = null;
            if (GameStates.IsBuildBuyLikeState)
            {
                // Only interactions whose definitions are IActorlessDefinition are offered in
                // build/buy. HidePieMenuSimHead is set only around this one menu call and is
                // turned off again right after it.
                List<InteractionObjectPair> allBuildBuyInteractionsForActor = GetAllBuildBuyInteractionsForActor(Sim.ActiveActor);
                List<InteractionObjectPair> list2 = new List<InteractionObjectPair>();
                foreach (InteractionObjectPair interactionObjectPair in allBuildBuyInteractionsForActor)
                {
                    if (interactionObjectPair.InteractionDefinition is IActorlessDefinition)
                    {
                        list2.Add(interactionObjectPair);
                    }
                }
                PieMenu.HidePieMenuSimHead = true;
                PieMenu.TestAndBringUpPieMenu(this, eventArgs, gameObjectHit, list2, InteractionMenuTypes.Debug);
                PieMenu.HidePieMenuSimHead = false;
            }
            else if ((eventArgs.Modifiers & Modifiers.kModifierMaskShift) != Modifiers.kModifierMaskNone && Sims3.Gameplay.Core.Cheats.sTestingCheatsEnabled)
            {
                List<InteractionObjectPair> allCheatInteractionsForActor = GetAllCheatInteractionsForActor(activeActor);
                if (list != null)
                {
                    list.InsertRange(0, allCheatInteractionsForActor);
                }
                else
                {
                    list = allCheatInteractionsForActor;
                }
                ValidateInteractionList(activeActor, list);
                PieMenu.TestAndBringUpPieMenu(this, eventArgs, gameObjectHit, list, InteractionMenuTypes.Debug);
            }
            else if (activeActor != null && activeActor.InteractionQueue.CanPlayerQueue())
            {
                // Charred objects offer their charred interactions in place of the full list.
                if (Charred)
                {
                    list = GetCharredInteractions(activeActor);
                }
                else
                {
                    list = GetAllInteractionsForActor(activeActor);
                }
                ValidateInteractionList(activeActor, list);
                Lot lot = LotManager.GetLot(gameObjectHit.mId);
                // A scuba-dive proxy interaction is added when this object is on a diving floor
                // and the actor is on a different level or lot. Otherwise it is added when the
                // click hit a diving lot of type Lot and the actor is not on level 0 of that lot.
                if (IsOnDivingFloor && (activeActor.Level != Level || activeActor.LotCurrent != LotCurrent))
                {
                    list.Add(new InteractionObjectPair(Sims3.Gameplay.Scuba.ProxyGoToTargetsLotAndScubaDive.Singleton, LotCurrent));
                }
                else if (lot != null && lot.IsDivingLot && gameObjectHit.mType == GameObjectHitType.Lot && (activeActor.Level != 0 || activeActor.LotCurrent != lot))
                {
                    list.Add(new InteractionObjectPair(Sims3.Gameplay.Scuba.ProxyGoToTargetsLotAndScubaDive.Singleton, lot));
                }
                PieMenu.TestAndBringUpPieMenu(this, eventArgs, gameObjectHit, list, InteractionMenuTypes.Normal);
            }
            else if (activeActor != null && !activeActor.InteractionQueue.CanPlayerQueue())
            {
                PieMenu.ShowGreyedOutTooltip(Localization.LocalizeString("Gameplay/Abstracts/GameObject:TooManyInteractions"), eventArgs.MousePosition);
            }
            else
            {
                PieMenu.ShowGreyedOutTooltip(Localization.LocalizeString("Gameplay/Abstracts/GameObject:NoInteractions"), eventArgs.MousePosition);
            }
        }

        /// <summary>
        /// Before this object becomes the shared hover target, the previous target, if it is a
        /// different object, gets OnUnHover. Hovering the same object again does not unhover it. A
        /// tomb component is then told about the hover as well.
        /// </summary>
        public virtual void OnHover(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit)
        {
            if (sLastHoverTarget != null && sLastHoverTarget != this)
            {
                sLastHoverTarget.OnUnHover(eventArgs, gameObjectHit);
            }
            sLastHoverTarget = this;
            if (TombObjectComponent != null)
            {
                TombObjectComponent.OnHover();
            }
        }

        /// <summary>
        /// Empty by default; OnHover of another object calls it when the pointer moves away from
        /// this one.
        /// </summary>
        public virtual void OnUnHover(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit)
        {
        }
    }
}
