/*
 * Keeps an object's surface slots in a list that is part of its saved state, and tells subscribers
 * when an item is placed on or removed from a slot. The AddSurface overloads differ only in how
 * routing is described. A slot name is hashed into a Slot, a single routing slot is wrapped in a
 * one-element array, and missing arguments get defaults: a 360 degree route angle, no chair
 * routing and no child-only restriction. One of two core overloads then builds the concrete slot
 * and appends it. Slots keep the order in which they are added, and duplicates are not checked.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;


namespace Sims3.Gameplay.ObjectComponents
{
    [Persistable]
    public class SurfaceAddOn
    {
        /// <summary>
        /// Public and mutable. Entries are appended in the order of AddSurface calls, and nothing
        /// in this class removes them.
        /// </summary>
        public List<SurfaceSlot> SurfaceSlots = new List<SurfaceSlot>();

        public SurfaceAddOn()
        {
        }

        /// <summary>
        /// Linear scan that returns at the first slot whose IsOfSurfaceType accepts sType. An empty
        /// list gives false.
        /// </summary>
        public bool HasSurfaceType(SurfaceType sType)
        {
            foreach (SurfaceSlot surfaceSlot in SurfaceSlots)
            {
                if (surfaceSlot.IsOfSurfaceType(sType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Wraps the single routing slot in a one-element array so it follows the array-based path.
        /// A null slot becomes an array holding null, not a null array.
        /// </summary>
        public void AddSurface(string containmentSlotName, Slot routingSlotForContainmentSlot, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot)
        {
            AddSurface(containmentSlotName, new Slot[]
            {
                routingSlotForContainmentSlot
            }, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot);
        }

        public void AddSurface(string containmentSlotName, Slot[] routingSlotsForContainmentSlot, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot)
        {
            // Slots.Hash turns the text name into a Slot value, so callers can name the
            // containment slot instead of passing the Slot itself.
            Slot containmentSlot = Slots.Hash(containmentSlotName);
            AddSurface(containmentSlot, routingSlotsForContainmentSlot, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot, false);
        }

        public void AddSurface(Slot containmentSlot, Slot[] routingSlotsForContainmentSlot, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot)
        {
            AddSurface(containmentSlot, routingSlotsForContainmentSlot, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot, false);
        }

        /// <summary>
        /// Core routing-slot overload that every routing-slot path reaches. Only a direct call here
        /// can set isChildOnlySlot; the other overloads pass false.
        /// </summary>
        public void AddSurface(Slot containmentSlot, Slot[] routingSlotsForContainmentSlot, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot, bool isChildOnlySlot)
        {
            SurfaceSlot item = new SurfaceSlotWithRoutingSlots(containmentSlot, routingSlotsForContainmentSlot, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot, isChildOnlySlot);
            SurfaceSlots.Add(item);
        }

        public void AddSurface(string containmentSlotName, float routeRadius, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot)
        {
            // Worked example: calling with only a radius of 1.5 gives a 360 degree route angle
            // with chair routing off, so the slot gets radial routing on a full circle.
            AddSurface(containmentSlotName, routeRadius, 360f, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot, false);
        }

        public void AddSurface(Slot containmentSlot, float routeRadius, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot)
        {
            AddSurface(containmentSlot, routeRadius, 360f, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot, false);
        }

        public void AddSurface(string containmentSlotName, float routeRadius, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot, bool bUseChairRoutingSlots)
        {
            AddSurface(containmentSlotName, routeRadius, 360f, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot, bUseChairRoutingSlots);
        }

        public void AddSurface(Slot containmentSlot, float routeRadius, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot, bool bUseChairRoutingSlots)
        {
            AddSurface(containmentSlot, routeRadius, 360f, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot, bUseChairRoutingSlots);
        }

        public void AddSurface(string containmentSlotName, float routeRadius, float routeAngleInDegrees, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot)
        {
            AddSurface(containmentSlotName, routeRadius, routeAngleInDegrees, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot, false);
        }

        public void AddSurface(Slot containmentSlot, float routeRadius, float routeAngleInDegrees, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot)
        {
            AddSurface(containmentSlot, routeRadius, routeAngleInDegrees, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot, false);
        }

        public void AddSurface(string containmentSlotName, float routeRadius, float routeAngleInDegrees, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot, bool bUseChairRoutingSlots)
        {
            Slot containmentSlot = Slots.Hash(containmentSlotName);
            AddSurface(containmentSlot, routeRadius, routeAngleInDegrees, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot, bUseChairRoutingSlots);
        }

        /// <summary>
        /// Core radius overload that every radius-based path reaches. bUseChairRoutingSlots chooses
        /// chair routing; otherwise the slot uses radial routing over routeAngleInDegrees. Neither
        /// variant receives a child-only flag.
        /// </summary>
        public void AddSurface(Slot containmentSlot, float routeRadius, float routeAngleInDegrees, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlotsForContainmentSlot, bool bUseChairRoutingSlots)
        {
            SurfaceSlot item = null;
            if (!bUseChairRoutingSlots)
            {
                item = new SurfaceSlotWithRadialRouting(containmentSlot, routeRadius, routeAngleInDegrees, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot);
            }
            else
            {
                item = new SurfaceSlotWithChairRouting(containmentSlot, routeRadius, routeAngleInDegrees, surfaceType, sHeight, putDownType, chairSlotsForContainmentSlot);
            }
            SurfaceSlots.Add(item);
        }

        public enum Action
        {
            ItemPlaced,
            ItemRemoved
        }

        /// <summary>
        /// Handler signature for SlotUsed. The action argument says whether item arrived on slot or
        /// left it.
        /// </summary>
        public delegate void Callback(SurfaceSlot slot, IGameObject item, Action action);

        public event Callback SlotUsed;

        /// <summary>
        /// Internal, so only code in this assembly can raise SlotUsed. With no subscribers the call
        /// does nothing.
        /// </summary>
        internal void TriggerSlotUsed(SurfaceSlot slot, IGameObject item, Action action)
        {
            // The null check is needed because invoking an event that has no handlers would throw
            // a NullReferenceException.
            if (SlotUsed != null)
            {
                SlotUsed(slot, item, action);
            }
        }
    }
}
