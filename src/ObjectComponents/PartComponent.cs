/*
 * Tracks an object's parts, each PartData keyed by its PartArea, along with which Sim occupies
 * each part and which routing slots lead to it. Lookups scan mPartDataList linearly. Occupancy
 * changes go through SetSimAtPart into PartData.SetContainedSim, and OnReset clears every
 * occupant. The generic PartComponent<T> fills the dictionary at construction, sets each part's
 * Container to the owner, and wraps the base lookups with casts to T. PersistPostLoad restores a
 * missing Container after loading.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.ObjectComponents
{
	/// <summary>
	/// Pairs an area with a typed part; SetTarget assigns only Target and leaves Area unchanged.
	/// </summary>
	public struct PartReference<T>
		where T : PartData
	{
		public PartArea Area;
		public T Target;

		public void SetTarget(T t)
		{	
			Target = t;
		}
	};

	public abstract class PartComponent : StaticObjectComponent
	{
		public delegate void PartAvailabilityChanged(IGameObject obj, PartData part);
		public PartComponent.PartAvailabilityChanged OnPartAvailabilityChangedCallback;

		/// <summary>
		/// Keyed by area, so two parts cannot share an Area; Dictionary.Add in the generic
		/// constructor throws on a duplicate.
		/// </summary>
		protected Dictionary<PartArea, PartData> mPartDataList = new Dictionary<PartArea, PartData>();

		#region Accessors
		/// <summary>
		/// Returns the live dictionary rather than a copy, so callers that modify it change this
		/// component's parts.
		/// </summary>
		public Dictionary<PartArea, PartData> PartDataList
		{
			get { return mPartDataList; }
		}
		#endregion

		protected PartComponent() { }

		protected PartComponent(GameObject owner) : base(owner) { }

        /// <summary>
        /// Reports PartComponent for every subclass, including each generic instantiation.
        /// </summary>
        public override Type BaseType
        {
            get
            {
                return typeof(PartComponent);
            }
        }

		#region Get
		/// <summary>
		/// Get a list of Parts
		/// </summary>
		/// <returns>A new list containing all of the Parts</returns>
		public List<PartData> GetParts()
		{
			// return a copy of the values
			return new List<PartData>(this.PartDataList.Values);
		}

		/// <summary>
		/// Resolves the slot through GetPart and then reads that part's occupant, so the slot must
		/// belong to one of the parts.
		/// </summary>
		public Sim GetSimInPart(Slot slotRoutedTo)
		{
			PartData partData = GetPart(slotRoutedTo);
			return GetSimInPart(partData);
		}

		public Sim GetSimInPart(PartData Part)
		{
			return Part.ContainedSim;
		}
		
		#endregion

		#region Set

		/// <summary>
		/// The slot must belong to a part; this overload does not pass back the bool from the part
		/// overload.
		/// </summary>
		public void SetSimAtPart(Sim sim, Slot routingSlotRoutedTo)
		{
			PartData p = GetPart(routingSlotRoutedTo);
			SetSimAtPart(sim,p);
		}

        /// <summary>
        /// A free part contributes all of its routing slots, and occupied parts contribute none.
        /// </summary>
        public Slot[] GetRoutingSlotsNotBeingUsed()
        {
            List<Slot> slotList = new List<Slot>();
            foreach (PartData part in mPartDataList.Values)
            {
                if (part.InUse == false)
                {
                    slotList.AddRange(part.RoutingSlot);
                }
            }

            return slotList.ToArray();
        }


        /// <summary>
        /// Returns every slot of every part, busy or not, in dictionary enumeration order.
        /// </summary>
        public Slot[] GetRoutingSlots()
        {
            List<Slot> slotList = new List<Slot>();
            foreach (PartData part in mPartDataList.Values)
            {
                foreach (Slot slot in part.RoutingSlot)
                {
                    slotList.Add(slot);
                }
            }

            return slotList.ToArray();
        }

        /// <summary>
        /// Obstruction is checked per slot against the owning part's RouteTarget for this sim; the
        /// list is empty when every slot is blocked.
        /// </summary>
        public List<Slot> GetUnobstructedRoutingSlots(Sim sim)
        {
            List<Slot> output = new List<Slot>();

            foreach (PartData part in mPartDataList.Values)
            {
                foreach (Slot slot in part.RoutingSlot)
                {
                    if (!part.RouteTarget.IsRoutingSlotObstructed(sim, slot))
                    {
                        output.Add(slot);
                    }
                }
            }
            return output;
        }

        /// <summary>
		/// Gets whether there are any empty Parts
		/// </summary>
		/// <returns>Whether there are any empty Parts</returns>
		public bool HasEmptyParts()
		{
			// Stops at the first free part; an empty dictionary yields false.
			foreach(PartData part in mPartDataList.Values)
			{
				if(part.InUse == false)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares by reference; passing null returns the first part with no occupant, if there is
		/// one.
		/// </summary>
		public PartData GetPartSimIsIn(Sim s)
		{
			foreach (PartData p in mPartDataList.Values)
			{
				if (p.ContainedSim == s)
				{
					return p;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first part whose slot list contains the slot, or null when no part does.
		/// </summary>
		public PartData GetPart(Slot routingSlotRoutedTo)
		{
			foreach (PartData p in mPartDataList.Values)
			{
				foreach(Slot s in p.RoutingSlot)
				{
					if(s == routingSlotRoutedTo)
					{
						return p;
					}
				}
			}

			return null;
		}	

		/// <summary>
		/// Warning - sets the sim active in the part without doing any parenting, so that must be handled seperately
		/// </summary>
		public bool SetSimAtPart(Sim sim, PartData part)
		{
			// An occupied part refuses a new sim, but null always clears it: with A seated,
			// SetSimAtPart(B, part) returns false, while SetSimAtPart(null, part) empties the part
			// and returns true.
			if (sim != null && part.ContainedSim != null)
			{
				return false;
			}

			part.SetContainedSim(sim, this);
			return true;
		}

		/// <summary>
		/// Prefers an occupied part in another area, stopping at the first one found; otherwise it
		/// keeps the last unoccupied other part seen, or null when no other area exists.
		/// </summary>
		public PartData GetOtherPart(PartData currentPart)
		{
			PartData otherPartData = null;

			foreach (PartData part in mPartDataList.Values)
			{
				if (part.Area != currentPart.Area)
				{
					otherPartData = part;
					if (part.ContainedSim != null)
					{
						break;
					}
				}
			}

			return otherPartData;
		}

		/// <summary>
		/// Returns the first occupant that is not currentSim; with null it returns any occupant.
		/// </summary>
		public Sim GetSimInOtherPart(Sim currentSim)
		{
			foreach (PartData part in mPartDataList.Values)
			{
				if (part.ContainedSim != currentSim && part.ContainedSim != null)
				{
					return part.ContainedSim;
				}
			}
			return null;
		}
		
		#endregion

		/// <summary>
		/// Reset Parts.
		/// </summary>
		public override void OnReset()
		{
			// Every occupant is cleared before the base reset runs.
			foreach (PartData Part in mPartDataList.Values)
				Part.SetContainedSim(null, this);

			base.OnReset();
		}

		/// <summary>
		/// Get the closest Part to pos
		/// </summary>
		/// <param name="pos">Get the Part that is closest to this position.</param>
		/// <returns>The closest Part</returns>
		public PartData GetNearestPart(Vector3 pos)
		{
			// The nearest routing slot is computed but dropped here.
			Slot slot;
			return GetNearestPart(pos, this.PartDataList.Values, out slot);
		}

		/// <summary>
		/// Get the closest Part to pos
		/// </summary>
		/// <param name="pos">Get the Part that is closest to this position.</param>
		/// <returns>The closest Part</returns>
		public static PartData GetNearestPart(Vector3 pos, IEnumerable<PartData> parts, out Slot nearestRoutingSlot)
		{
			// There are two strategies. If any part has a nonzero containment slot, the part whose
			// containment slot is nearest wins, and then its nearest routing slot on RouteTarget
			// is chosen. Otherwise the nearest routing slot across all parts decides both results.
			// If there are no candidates, the method returns null and the out slot is (Slot)0.
			PartData nearestPart = null;
			nearestRoutingSlot = (Slot)0;
			float minDistSq = float.MaxValue;
			
			// first determine nearest containment slot.
			foreach (PartData part in parts)
			{
				Slot containmentSlot = part.GetContainmentSlot();
				if (containmentSlot != (Slot)0)
				{
					Vector3 partPos = Slots.GetPositionOfSlot(part.Container.ObjectId, (uint)containmentSlot);
					Vector3 diff = partPos - pos;
					float distSq = diff.LengthSqr();

					if (distSq < minDistSq)
					{
						nearestPart = part;
						minDistSq = distSq;
					}
				}
			}

			if (nearestPart != null)
			{
				// Resets the distance so the second pass compares only routing-slot distances and
				// not containment distances.
				minDistSq = float.MaxValue;
				foreach (Slot slot in nearestPart.RoutingSlot)
				{
					Vector3 slotPos = Slots.GetPositionOfSlot(nearestPart.RouteTarget.ObjectId, (uint)slot);
					Vector3 diff = slotPos - pos;
					float distSq = diff.LengthSqr();

					if (distSq < minDistSq)
					{
						nearestRoutingSlot = slot;
						minDistSq = distSq;
					}
				}
			}
			else
			{
				foreach (PartData part in parts)
				{
					foreach (Slot slot in part.RoutingSlot)
					{
						// Parts whose RouteTarget has no valid object id are skipped in the
						// fallback pass.
						if (part.RouteTarget.ObjectId.IsValid)
						{
							Vector3 slotPos = Slots.GetPositionOfSlot(part.RouteTarget.ObjectId, (uint)slot);
							Vector3 diff = slotPos - pos;
							float distSq = diff.LengthSqr();

							if (distSq < minDistSq)
							{
								nearestRoutingSlot = slot;
								nearestPart = part;
								minDistSq = distSq;
							}
						}
					}
				}
			}

			return nearestPart;
		}
	}

	public class PartComponent<T> : PartComponent, IPersistPostLoad
		where T : PartData
	{
		#region Constructors
		protected PartComponent() : base() { }

		/// <summary>
		/// Create a PartComponent
		/// </summary>
		/// <param name="owner">This container's owner.</param>
		/// <param name="parts">A list of all Parts in this container.</param>
		public PartComponent(GameObject owner, List<T> parts) : base(owner)
		{
			PartData part;
			foreach (T t in parts)
			{
				part = (PartData)t;
				// Each part is bound to the owner before it is stored, so Container is set for
				// every part from the start.
				part.Container = owner;
				mPartDataList.Add(part.Area, part);
			}
		}
		#endregion

		#region Accessors
		/// <summary>
		/// Builds a new dictionary on every access; `as T` stores null for any part that is not a
		/// T.
		/// </summary>
		public new Dictionary<PartArea, T> PartDataList
		{
			get
			{
				Dictionary<PartArea, T> parts = new Dictionary<PartArea, T>();

				foreach(PartArea area in mPartDataList.Keys)
				{
					parts.Add(area, mPartDataList[area] as T);
				}

				return parts;
			}
		}
		#endregion
		
		#region Get
		public new T GetPartSimIsIn(Sim s)
		{
			return base.GetPartSimIsIn(s) as T;
		}

		public new T GetPart(Slot routingSlotRoutedTo)
		{
			return base.GetPart(routingSlotRoutedTo) as T;
		}
		#endregion

		#region Set
		/// <summary>
		/// Overload for T arguments that forwards to the base rule: an occupied part refuses a new
		/// sim.
		/// </summary>
		public bool SetSimAtPart(Sim sim, T part)
		{
			return base.SetSimAtPart(sim, part);
		}

		public T GetOtherPart(T currentPart)
		{
			return base.GetOtherPart(currentPart) as T;
		}

		/// <summary>
		/// Distance is measured from the Container's position of each free part's first routing
		/// slot, so every part needs at least one slot; returns null when all parts are in use.
		/// </summary>
		public T GetClosestEmptyPart(Vector3 toWhere)
		{
			float distClosest = float.MaxValue;
			T closestPart = default(T);
			T checkingPart;
			Vector3 partPosition;
			foreach (PartData part in mPartDataList.Values)
			{
				// A part that is not a T throws InvalidCastException here.
				checkingPart = (T)part;
				if (checkingPart.InUse == false)
				{
					partPosition = checkingPart.Container.GetPositionOfSlot(checkingPart.RoutingSlot[0]);

					float checkingDist = (partPosition - toWhere).LengthSqr();

					if (checkingDist < distClosest)
					{
						distClosest = checkingDist;
						closestPart = checkingPart;
					}
				}
			}

			return closestPart;
		}

		/// <summary>
		/// Same search as GetClosestEmptyPart without the InUse filter.
		/// </summary>
		public T GetClosestPart(Vector3 toWhere)
		{
			float distClosest = float.MaxValue;
			T closestPart = default(T);
			T checkingPart;
			Vector3 partPosition;
			foreach (PartData part in mPartDataList.Values)
			{
				checkingPart = (T)part;
				partPosition = checkingPart.Container.GetPositionOfSlot(checkingPart.RoutingSlot[0]);

				float checkingDist = (partPosition - toWhere).LengthSqr();

				if (checkingDist < distClosest)
				{
					distClosest = checkingDist;
					closestPart = checkingPart;
				}
			}

			return closestPart;
		}
		#endregion

		#region IPersist

		public void PersistPostLoad()
		{

			// Iterates the copied dictionary, whose values are the same part objects, so setting
			// Container here updates the stored parts; null entries are parts that are not a T and
			// are skipped.
			foreach(KeyValuePair<PartArea, T> item in this.PartDataList)
			{
				T partData = item.Value;

				if(partData != null)
				{
					if(partData.Container == null)
					{
						partData.Container = mScriptObject;
					}
				}
			}
		}

		#endregion
	}
}
