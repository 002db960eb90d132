/*
 * Answers placement questions for one surface add-on on one object: whether a slot of a given
 * surface type can take an item, which slot holds a given item, which free slot is nearest a Sim,
 * and which chairs sit at a slot. The struct keeps only two references and reads slot occupancy
 * live through Slots.GetContainedObject on ScriptObjectOn for each query. Put-down checks run in a
 * fixed order: IsSlotAvailableForPutDown, then PutDownTest, then IsSlotEmpty and
 * CanObjectBePutDownInSlot. Chair checks resolve the object in each chair slot and test it as an
 * ISittable.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.ObjectComponents
{
    /// <summary>
    /// A Surface Pair contains all of the complex structures that exist on a
    /// surface which have containment slots.
    /// 
    /// When adding functions for queries, make them as generic as
    /// ever can.  For example, instead of writting a query to work
    /// with Cake Slots and another for Cups, create one that
    /// is given the SurfaceType as an argument.  Yet another way
    /// of making things more generic is having the CS itself return
    /// the buckets of slots matching the queries.
    /// 
    /// Something to keep in mind: All queries should be context free
    /// and have no values ot lasting state.  If the query may result
    /// in a change to that object, have it return a new instance; do
    /// not mutate the current.
    /// </summary>
    public struct SurfacePair
    {
        /// <summary>
        /// Add-on whose SurfaceSlots list every query here walks; copies of this struct share the
        /// same reference.
        /// </summary>
        public SurfaceAddOn AddOn;
        /// <summary>
        /// Object the slots belong to. Its ObjectId is the parent id for every contained-object and
        /// attach test, so each query sees current occupancy.
        /// </summary>
        public ISurface ScriptObjectOn;

        public SurfacePair(SurfaceAddOn sAddOn, ISurface objectInstance)
        {
            AddOn = sAddOn;
            ScriptObjectOn = objectInstance;
        }

        #region Placement on slots tests

        /// <summary>
        /// Returns true at the first slot that passes IsSlotAvailableForPutDown for this type and
        /// object; an empty slot list gives false.
        /// </summary>
        public bool HasFreeSurfaceSlot(SurfaceType sType, IGameObject objectToSlot)
        {
            foreach (SurfaceSlot ss in AddOn.SurfaceSlots)
            {
                if (IsSlotAvailableForPutDown(ss, sType, objectToSlot))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same search as HasFreeSurfaceSlot, but the free slot must also have a chair slot holding
        /// a sittable that is not BeingUsed. Slots with null ChairSlots never qualify.
        /// </summary>
        public bool HasFreeSurfaceSlotWithAvailableChair(SurfaceType sType, IGameObject objectToSlot)
        {
            foreach (SurfaceSlot ss in AddOn.SurfaceSlots)
            {
                if (IsSlotAvailableForPutDown(ss, sType, objectToSlot))
                {
                    if (ss.ChairSlots != null)
                    {
                        foreach (Slot slot in ss.ChairSlots)
                        {
                            if (DoesSlotHaveAvailableChair(slot))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for surface slots whose chair slots hold this chair, compared by ObjectId, and
        /// returns true if any such slot is free for the object. A chair listed under several
        /// surface slots is tested against each of them.
        /// </summary>
        public bool DoesChairHaveFreeSurfaceSlot(IGameObject chair, SurfaceType sType, IGameObject objectToSlot)
        {
            foreach (SurfaceSlot ss in AddOn.SurfaceSlots)
            {
                if (ss.ChairSlots != null)
                {
                    foreach (Slot slot in ss.ChairSlots)
                    {
                        ObjectGuid contained = Slots.GetContainedObject(ScriptObjectOn.ObjectId, (uint)slot);
                        if (contained == chair.ObjectId)
                        {
                            if (IsSlotAvailableForPutDown(ss, sType, objectToSlot))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Assumes the ss is new and has not been added.
        /// </summary>
        public bool PutDownTest(SurfaceSlot ss, IGameObject objectToPlace)
        {
            // An occupied containment slot fails first, so the engine attach test only runs for
            // empty slots.
            if (!IsSlotEmpty(ss.ContainmentSlot))
                return false;

            if (!CanObjectBePutDownInSlot(ss, objectToPlace))
                return false;

            return true;
        }

        /// <summary>
        /// Empty means the contained id does not resolve to a GameObject, so an id that no longer
        /// names a live object also counts as empty.
        /// </summary>
        public bool IsSlotEmpty(Slot slotToTest)
        {
            ObjectGuid id = Slots.GetContainedObject(ScriptObjectOn.ObjectId, (uint)slotToTest);
            GameObject cObject = GameObject.GetObject(id);
            if (cObject != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// With a null object the attach test is skipped and only the slot's NoPut rule decides.
        /// Otherwise the engine must return Success for attaching to the containment slot.
        /// </summary>
        private bool CanObjectBePutDownInSlot(SurfaceSlot ss, IGameObject objectToPlace)
        {
            if (objectToPlace != null)
            {
                Slot contained = ss.ContainmentSlot;
                TransformParentingReturnCode code = Slots.CanAttachToSlot(objectToPlace.ObjectId, ScriptObjectOn.ObjectId, (uint)contained, true);
                if (code != TransformParentingReturnCode.Success)
                {
                    return false;
                }
            }
            return !ss.IsPutDownForbidden();
        }

        /// <summary>
        /// Checks run as null slot, surface-type flag overlap, then emptiness and attachability
        /// through PutDownTest; any failure returns false.
        /// </summary>
        public bool IsSlotAvailableForPutDown(SurfaceSlot ss, SurfaceType sType, IGameObject objectToPlace)
        {
            if (ss == null)
            {
                return false;
            }
            if (!ss.IsOfSurfaceType(sType))
            {
                return false;
            }
            if (!PutDownTest(ss, objectToPlace))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true at the first chair slot holding an unused sittable. A null slot or null
        /// ChairSlots gives false.
        /// </summary>
        public bool DoesSurfaceSlotHaveAvailableChair(SurfaceSlot ss)
        {
            if (ss == null)
            {
                return false;
            }
            if (ss.ChairSlots != null)
            {
                foreach (Slot s in ss.ChairSlots)
                {
                    if (DoesSlotHaveAvailableChair(s))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first sittable found in the chair slots whether or not it is BeingUsed; null
        /// when none.
        /// </summary>
        public ISittable GetAvailableChairFromSurfaceSlot(SurfaceSlot ss)
        {
            if (ss == null)
            {
                return null;
            }
            if (ss.ChairSlots != null)
            {
                foreach (Slot s in ss.ChairSlots)
                {
                    ISittable found = GetAvailableChairFromSlot(s);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// False for an empty slot, an occupant that is not ISittable, or a chair whose BeingUsed
        /// is set.
        /// </summary>
        public bool DoesSlotHaveAvailableChair(Slot slotToTest)
        {
            ObjectGuid id = Slots.GetContainedObject(ScriptObjectOn.ObjectId, (uint)slotToTest);
            IGameObject gameObject = GameObject.GetObject(id);
            if (gameObject != null)
            {
                ISittable isitObject = gameObject as ISittable;
                if (isitObject != null)
                {
                    return (!isitObject.BeingUsed);
                }
            }
            return false;
        }

        public ISittable GetAvailableChairFromSlot(Slot slotToTest)
        {
            ObjectGuid id = Slots.GetContainedObject(ScriptObjectOn.ObjectId, (uint)slotToTest);
            IGameObject gameObject = GameObject.GetObject(id);
            if (gameObject != null)
            {
                ISittable isitObject = gameObject as ISittable;
                if (isitObject != null)
                {
                    return isitObject;
                }
            }
            return null;
        }

        #endregion

        #region Surface Slot Query Functions

        /// <summary>
        /// Get a surface slot with the given containment slot.
        /// </summary>
        public SurfaceSlot GetSurfaceSlotFromContainmentSlot(Slot slot)
        {
            // First slot in list order with a matching containment slot; null when none matches.
            foreach (SurfaceSlot ss in AddOn.SurfaceSlots)
            {
                if (ss.ContainmentSlot == slot)
                {
                    return ss;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a surface slot object based on the containment slot that contains an object.
        /// Only one slot must have this specific item in it.
        /// 
        /// This method is not tied to a SimDescription because we'll allow
        /// the Sim to carry objects around they cannot put down.
        /// </summary>
        public SurfaceSlot GetSurfaceSlotFromContainedObject(IGameObject objectToGet)
        {
            return GetSurfaceSlotFromContainedObject(objectToGet, null);
        }

        /// <summary>
        /// Matches by reference equality with the object in each containment slot. A non-Sim actor
        /// gets the first match. For a child Sim, a child-only routing slot wins at once; any other
        /// match is kept and the search goes on, so a later match replaces it. Example: plain A
        /// then child-only B gives B; plain A then plain C gives C. Other Sims get the first match
        /// that passes CheckIfSurfaceSlotIsAgeCompatible. Null when nothing matches.
        /// </summary>
        public SurfaceSlot GetSurfaceSlotFromContainedObject(IGameObject objectToGet, IActor actor)
        {
            SurfaceSlot retValue = null;

            foreach (SurfaceSlot ss in AddOn.SurfaceSlots)
            {
                if (ScriptObjectOn.GetContainedObject(ss.ContainmentSlot) == objectToGet)
                {
                    Sim sim = actor as Sim;
                    if (sim == null)
                    {
                        return ss;
                    }
                    else if (sim.SimDescription.Child)
                    {
                        SurfaceSlotWithRoutingSlots swrs = ss as SurfaceSlotWithRoutingSlots;
                        if (swrs != null && swrs.IsChildOnlySlot)
                        {
                            retValue = ss;
                            break;
                        }
                        else
                        {
                            retValue = ss;
                        }
                    }
                    else if (CheckIfSurfaceSlotIsAgeCompatible(ss, sim))
                    {
                        retValue = ss;
                        break;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Rejects only a child-only routing slot paired with a Sim that is not a child; slots
        /// without routing slots suit every age.
        /// </summary>
        private bool CheckIfSurfaceSlotIsAgeCompatible(SurfaceSlot ss, Sim actor)
        {
            SurfaceSlotWithRoutingSlots swrs = ss as SurfaceSlotWithRoutingSlots;
            if (swrs == null || (!swrs.IsChildOnlySlot || actor.SimDescription.Child))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the nearest empty surface slot to
        /// the sim calling the function.
        /// </summary>
        public SurfaceSlot GetNearestEmptySurfaceSlot(SurfaceType sType, IActor actor, bool requireAvailableChair, IGameObject objectToPlace)
        {
            // Non-Sim actors get null because the distance test needs a Sim's position.
            Sim sim = actor as Sim;
            if (sim == null)
            {
                return null;
            }

            // Each surface-slot list is kept index-for-index with a list of its containment slots,
            // which GetNearestSlot takes as an array.
            List<SurfaceSlot> intendedSlots = new List<SurfaceSlot>();
            List<Slot> intendedContainmentSlots = new List<Slot>();

            List<SurfaceSlot> alternateSlots = new List<SurfaceSlot>();
            List<Slot> alternateContainmentSlots = new List<Slot>();

            foreach (SurfaceSlot ss in AddOn.SurfaceSlots)
            {
                if (IsSlotAvailableForPutDown(ss, sType, objectToPlace))
                {
                    if (!requireAvailableChair || DoesSurfaceSlotHaveAvailableChair(ss))
                    {
                        // Slots marked PreferOtherSlotsOnSurface go to the fallback lists, which
                        // are searched only when no other eligible slot is found.
                        if (ss.PutDownType == CarrySystemPutDownRule.PreferOtherSlotsOnSurface)
                        {
                            alternateSlots.Add(ss);
                            alternateContainmentSlots.Add(ss.ContainmentSlot);
                        }
                        else
                        {
                            intendedSlots.Add(ss);
                            intendedContainmentSlots.Add(ss.ContainmentSlot);
                        }
                    }
                }
            }

            // Example: with two eligible intended slots and one alternate nearer the Sim, the
            // nearer intended slot is still returned.
            SurfaceSlot nearestSlot = GetNearestSurfaceSlot(intendedSlots, intendedContainmentSlots, sim);
            if (nearestSlot != null) return nearestSlot;

            nearestSlot = GetNearestSurfaceSlot(alternateSlots, alternateContainmentSlots, sim);
            return nearestSlot;
        }

        /// <summary>
        /// Asks the object which containment slot is nearest the Sim's position, then maps it back
        /// to a surface slot. A routing slot whose child-only flag differs from the Sim's Child
        /// flag is remembered and the loop goes on in case another entry with the same containment
        /// slot fits. The remembered one is returned if none does. Non-routing slots are returned
        /// at once, and an empty list gives null.
        /// </summary>
        private SurfaceSlot GetNearestSurfaceSlot(List<SurfaceSlot> surfaceSlots, List<Slot> containmentSlots, Sim sim)
        {
            if (containmentSlots.Count > 0)
            {
                Slot nearest = ScriptObjectOn.GetNearestSlot(sim.Position, containmentSlots.ToArray());

                SurfaceSlot possibleSlot = null;

                foreach (SurfaceSlot ss in surfaceSlots)
                {
                    if (ss.ContainmentSlot == nearest)
                    {
                        SurfaceSlotWithRoutingSlots ssWithRouting = ss as SurfaceSlotWithRoutingSlots;
                        if (ssWithRouting != null)
                        {
                            possibleSlot = ss;
                            if (ssWithRouting.IsChildOnlySlot != sim.SimDescription.Child)
                            {
                                continue;
                            }
                            return ss;
                        }
                        else
                        {
                            return ss;
                        }
                    }
                }

                return possibleSlot;
            }
            return null;
        }

        public SurfaceSlot GetNearestEmptySurfaceSlot(SurfaceType sType, IActor a, IGameObject objectToPlace)
        {
            // Same query as above without requiring a free chair.
            return GetNearestEmptySurfaceSlot(sType, a, false, objectToPlace);
        }

        /// <summary>
        /// The result is index-aligned with ChairSlots, holding null where a slot is empty or its
        /// occupant is not sittable. A null slot or null ChairSlots gives an empty array.
        /// </summary>
        public ISittable[] GetChairs(SurfaceSlot slot)
        {
            if (slot == null || slot.ChairSlots == null)
            {
                return new ISittable[0];
            }

            ISittable[] chairs = new ISittable[slot.ChairSlots.Length];
            for (int i = 0; i < slot.ChairSlots.Length; i++)
            {
                ISittable chair = ScriptObjectOn.GetContainedObject(slot.ChairSlots[i]) as ISittable;
                chairs[i] = chair;
            }

            return chairs;
        }

        #endregion

        public void TriggerSlotUsed(SurfaceSlot slot, IGameObject item, SurfaceAddOn.Action action)
        {
            // Hands the slot, item and action unchanged to the add-on's TriggerSlotUsed.
            AddOn.TriggerSlotUsed(slot, item, action);
        }
    }
}
