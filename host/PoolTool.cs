using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;

namespace Host
{
    public static partial class Start
    {
        // Build mode's pool tool: a pool bought at x z is dug there, four metres square about it, a level below the ground (a pool room
        // whose water is the pool's), with one lane on its +x side: the deck slot half a metre off the water's edge, the water slot a
        // metre inside it and lower (the lanes the engine makes a built pool, which its portal takes the sims through).
        private static void DigPool(GameObject pool)
        {
            Vector3 at = pool.Position;
            ulong lotId = pool.LotCurrent.LotId;
            Vector3 corner = World.LotGetCorners(lotId).mCorner0;
            World.AddPoolRoom(lotId, 100 + World.GetPoolRooms(lotId).Length, -1, new Rect(at.x - 2f - corner.x, at.z - 2f - corner.z, at.x + 2f - corner.x, at.z + 2f - corner.z), pool.ObjectId);
            Slot outside = Slots.Hash("RoutingSlot_Pool_Outside0");
            Slot inside = Slots.Hash("RoutingSlot_Pool_Inside0");
            Slots.SetSlotNames(pool.ObjectId, null, new Slot[] { outside, inside });
            Slots.SetSlotOffset(pool.ObjectId, outside, new Vector3(2.5f, 0f, 0f));
            Slots.SetSlotOffset(pool.ObjectId, inside, new Vector3(1.5f, -1f, 0f));
        }
    }
}
