/*
 * Holds the per-part state of a multi-part object: its area, its routing slots, the container
 * object and the sim using the part. Occupancy is derived only from the contained sim. CanBeUsedBy
 * accepts a part that is free or already held by the asking sim. SetContainedSim stores the sim
 * and then fires the part component's availability callback, so listeners see the new occupant.
 * The footprint and obstruction helpers all act on the first routing slot of RouteTarget, which
 * defaults to Container.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects.Seating;
using Sims3.SimIFace;
using System.Diagnostics;

namespace Sims3.Gameplay.ObjectComponents
{
    [DebuggerDisplay("{Area}:{RoutingSlot[0]}")]
    [Persistable]
    public abstract class PartData
    {
        public Slot[] RoutingSlot;
        public PartArea Area;

        private Sim mContainedSim;
        public GameObject Container;

        protected PartData() { }

        public PartData(PartArea area, Slot routingSlot)
          : this(area, new Slot[] { routingSlot })
        { }

        public PartData(PartArea area, params Slot[] routingSlots)
        {
            RoutingSlot = routingSlots;
            Area = area;
        }

        /// <summary>
        /// Overriding this moves where the footprint and obstruction helpers below act, since each
        /// of them goes through RouteTarget.
        /// </summary>
        public virtual GameObject RouteTarget => Container;

        public virtual Slot GetContainmentSlot() => default(Slot);

        public virtual Sim ContainedSim => mContainedSim;

        public virtual bool InUse => ContainedSim != null;

        public static bool CanBeUsedBy(PartData part, Sim sim)
        {
            // A null part is never usable, and a sim may reuse a part it already holds.
            return part != null && (!part.InUse || part.ContainedSim == sim);
        }

        public void SetContainedSim(Sim s, PartComponent partComp)
        {
            mContainedSim = s;

            if (partComp != null)
            {
                if (partComp.OnPartAvailabilityChangedCallback != null)
                {
                    // The callback runs after the field is set, so it already sees the new
                    // occupant.
                    partComp.OnPartAvailabilityChangedCallback(Container, this);
                }
            }
        }

        public bool PushSimsFromFootprint(Sim Actor)
        {
            // Only RoutingSlot[0] is used here and in the helpers below, so every part needs at
            // least one routing slot.
            return RouteTarget.PushSimsFromFootprint((uint)RoutingSlot[0], Actor, null, true);
        }

        public bool IsRoutingSlotObstructed(Sim Actor)
        {
            return RouteTarget.IsRoutingSlotObstructed(Actor, RoutingSlot[0]);
        }

        public void EnableFootprint()
        {
            RouteTarget.EnableFootprint((uint)RoutingSlot[0]);
        }

        public void DisableFootprint()
        {
            RouteTarget.DisableFootprint((uint)RoutingSlot[0]);
        }

        public override string ToString()
        {
            return "Part[" + Area + "]";
        }
    }
}
