/*
 * Adds seating details to a part: a containment slot, an IK suffix, a sit style and a direction
 * for each routing slot. SitDirections runs parallel to RoutingSlot by index, so the lookups
 * translate between a routing slot and the direction stored at the same index. GetContainmentSlot
 * returns the stored slot instead of the base default.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
    public class SitData : PartData
    {
        public Slot ContainmentSlot;
        public string IKSuffix;
        public SitStyle SitStyle;

        public SitDirection[] SitDirections;

        protected SitData() { }

        public SitData(PartArea area, Slot routingSlot, Slot containmentSlot, string ikSuffix, SitStyle sitStyle)
            : this(area, new Slot[] { routingSlot }, new SitDirection[0], containmentSlot, ikSuffix, sitStyle)
        {
        }

        public SitData(PartArea area, Slot[] routingSlots, SitDirection[] sitDirections,
            Slot containmentSlot, string ikSuffix, SitStyle sitStyle) :
            base(area, routingSlots)
        {
            IKSuffix = ikSuffix;
            ContainmentSlot = containmentSlot;
            SitStyle = sitStyle;
            SitDirections = sitDirections;
        }

        public SitDirection GetSitDirection(Slot routingSlot)
        {
            // Without a direction table every slot counts as facing N, and a slot that is not one
            // of this part's routing slots also gives N.
            if (SitDirections == null) return SitDirection.N;

            // Example: with RoutingSlot {A, B} and SitDirections {N, S}, asking for B finds index
            // 1 and returns S.
            for (int i = 0; i < RoutingSlot.Length; i++)
                if (RoutingSlot[i] == routingSlot)
                    return SitDirections[i];

            return SitDirection.N;
        }

        public Slot GetRoutingSlotForDirection(SitDirection direction)
        {
            // The first index whose direction matches wins; when no direction matches, the default
            // Slot is returned.
            for (int i = 0; i < SitDirections.Length; i++)
                if (SitDirections[i] == direction)
                    return RoutingSlot[i];

            return default(Slot);
        }

        public ISittable Sittable => Container as ISittable;

        public override Slot GetContainmentSlot()
        {
            return ContainmentSlot;
        }
    }
}
