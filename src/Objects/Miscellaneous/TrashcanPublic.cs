/*
 * Public trashcan: a Trashcan with eight routing slots and a capacity read from a tunable that
 * defaults to -1. Everything else comes from the Trashcan base class.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.UI.CAS;
using Sims3.Metadata;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    #region TrashcanPublic
    public class TrashcanPublic : Trashcan
    {
        /// <summary>
        /// Defaults to -1, and TrashUnitCapacity below returns it unchanged.
        /// </summary>
        [Tunable]
        private static int kTrashUnitCapacity = -1;

        #region Properties
        /// <summary>
        /// Eight routing slots, twice the four offered by the indoor can.
        /// </summary>
        public override Slot[] RouteEnterSlots
        {
            get
            {
                return new Slot[] {Slot.RoutingSlot_0,
                                           Slot.RoutingSlot_1,
                                           Slot.RoutingSlot_2,
                                           Slot.RoutingSlot_3,
                                           Slot.RoutingSlot_4,
                                           Slot.RoutingSlot_5,
                                           Slot.RoutingSlot_6,
                                           Slot.RoutingSlot_7 };
            }
        }

        public override int TrashUnitCapacity
        {
            get
            {
                return kTrashUnitCapacity;
            }
        }
        #endregion
    }
    #endregion
}
