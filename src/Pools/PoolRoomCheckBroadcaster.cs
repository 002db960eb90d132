/*
 * Narrows a reaction broadcaster's room test for pools: a Sim reacts to a Pool only from the
 * pool's own room or the room GetAdjoiningRoom reports for it.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Pools
{
    public class PoolRoomCheckBroadcaster : ReactionBroadcaster
    {
        private PoolRoomCheckBroadcaster()
        { }
        public PoolRoomCheckBroadcaster(IGameObject broadcaster, ReactionBroadcasterParams broadcasterParams, BroadcastCallback onEnterCallback)
            : base(broadcaster, broadcasterParams, onEnterCallback)
        { }

        protected override bool RoomCheck(Sim sim, IGameObject broadcastingObject)
        {
            Pool obj = broadcastingObject as Pool;
            // Any broadcaster that isn't a Pool falls back to the base ReactionBroadcaster room
            // rule.
            if (obj == null)
            {
                return base.RoomCheck(sim, broadcastingObject);
            }

            // The sim must be in the same room as the pool or in the room adjoining it.
            int objectsRoom = obj.RoomId;
            int adjoiningPoolRoom = obj.GetAdjoiningRoom(objectsRoom);
            if (sim.RoomId != objectsRoom && sim.RoomId != adjoiningPoolRoom)
            {
                return false;
            }

            return true;
        }
    }
}
