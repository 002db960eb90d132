// Stand-in for the engine's PortalHandle: a routing portal an object registered (entry, exit, cost, who may use it).
using System.Collections.Generic;
using Sims3.SimIFace.CAS;

namespace Sims3.SimIFace
{
    public class PortalHandle
    {
        public readonly uint Id;
        public readonly ObjectGuid Owner;
        public readonly Vector3 Entry;
        public readonly Vector3 Exit;
        public readonly float Cost;
        public readonly PortalType Type;
        public readonly RoutePortalFlags Flags;
        public readonly CASAGSAvailabilityFlags Availability;
        public readonly List<Vector3[]> Variations = new List<Vector3[]>();

        public PortalHandle(uint id, ObjectGuid owner, Vector3 entry, Vector3 exit, float cost, PortalType type, RoutePortalFlags flags, CASAGSAvailabilityFlags availability)
        {
            Id = id;
            Owner = owner;
            Entry = entry;
            Exit = exit;
            Cost = cost;
            Type = type;
            Flags = flags;
            Availability = availability;
        }
    }
}
