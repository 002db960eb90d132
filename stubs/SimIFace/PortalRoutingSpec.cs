// Stand-in for the engine's PortalRoutingSpec: how a sim crosses a portal lane (slots, positions and facings at both ends).
namespace Sims3.SimIFace
{
    public class PortalRoutingSpec
    {
        public ObjectGuid PortalObject;
        public uint LaneIndex;
        public uint EntrySlot;
        public uint ExitSlot;
        public Vector3 EntryPosition;
        public Quaternion EntryOrientation;
        public Vector3 ExitPosition;
        public Quaternion ExitOrientation;
        public uint Direction;

        public PortalRoutingSpec(ObjectGuid portalObject, uint laneIndex, uint entrySlot, uint exitSlot, Vector3 entryPosition, Quaternion entryOrientation, Vector3 exitPosition, Quaternion exitOrientation, uint direction)
        {
            PortalObject = portalObject;
            LaneIndex = laneIndex;
            EntrySlot = entrySlot;
            ExitSlot = exitSlot;
            EntryPosition = entryPosition;
            EntryOrientation = entryOrientation;
            ExitPosition = exitPosition;
            ExitOrientation = exitOrientation;
            Direction = direction;
        }
    }
}
