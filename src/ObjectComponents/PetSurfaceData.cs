/*
 * Describes a spot on an object where a pet can sit or perch. It extends SitData with how the pet
 * reaches the spot (JumpStyle) and an optional containment offset used instead of a slot.
 * Constructors either copy an existing SitData with the RoutingSlot jump style, or build
 * dining-style sit data around the given routing and containment slots. GetContainmentSlot lets
 * counters remap the slot. CanUse decides, by container type, whether a given sim may use the spot
 * right now.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Seating;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
    public class PetSurfaceData : SitData
    {
        private JumpStyle mJumpStyle = JumpStyle.Unknown;
        /// <summary>
        /// Vector3.Invalid marks "no offset"; UsesOffset and CanUse test against it.
        /// </summary>
        private Vector3 mContainmentOffset = Vector3.Invalid;

        public Vector3 StartPosition = Vector3.Invalid;
        public Vector3 SittingPosition = Vector3.Invalid;

        public JumpStyle MyJumpStyle { get { return mJumpStyle; } }
        public bool UsesOffset { get { return mContainmentOffset != Vector3.Invalid; } }
        public Vector3 ContainmentOffset { get { return mContainmentOffset; } }

        protected PetSurfaceData()
        {}

        /// <summary>
        /// Copies the given SitData's area, slots, directions, IK suffix and style, and always uses
        /// the RoutingSlot jump style.
        /// </summary>
        public PetSurfaceData(SitData sitData) : base(sitData.Area, sitData.RoutingSlot, sitData.SitDirections, sitData.ContainmentSlot, sitData.IKSuffix, sitData.SitStyle)
        {
            mJumpStyle = JumpStyle.RoutingSlot;
        }

        /// <summary>
        /// Offset-based surface: the containment slot is 0 and a single default sit direction is
        /// supplied.
        /// </summary>
        public PetSurfaceData(Slot[] routingSlots, Vector3 offset, JumpStyle jumpStyle) : base(PartArea.Middle, routingSlots, new SitDirection[1], 0, "", SitStyle.Dining)
        {
            mJumpStyle = jumpStyle;
            mContainmentOffset = offset;
        }

        public PetSurfaceData(Slot[] routingSlots, Slot containmentSlot, JumpStyle jumpStyle) : base(PartArea.Middle, routingSlots, new SitDirection[1], containmentSlot, "", SitStyle.Dining)
        {
            mJumpStyle = jumpStyle;
        }

        public PetSurfaceData(PartArea area, Slot routingSlot, Slot containmentSlot, JumpStyle jumpStyle) : base(area, routingSlot, containmentSlot, "", SitStyle.Dining)
        {
            mJumpStyle = jumpStyle;
        }

        public PetSurfaceData(Slot routingSlot, Slot containmentSlot, JumpStyle jumpStyle) : this(PartArea.Middle, routingSlot, containmentSlot, jumpStyle)
        {}

        public PetSurfaceData(Slot routingSlot, Slot containmentSlot) : this(routingSlot, containmentSlot, JumpStyle.RoutingSlot)
        {}

        /// <summary>
        /// Uses slot value 0 as the routing slot and radial routing as the jump style.
        /// </summary>
        public PetSurfaceData(Slot containmentSlot) : this(0, containmentSlot, JumpStyle.RadialRoute)
        {}

        public override Slot GetContainmentSlot()
        {
            // A counter maps the stored slot to one of its own; other containers use the slot
            // unchanged.
            ICounter containter = Container as ICounter;
            if (containter != null)
            {
                return containter.MapSlot(ContainmentSlot);
            }
            return ContainmentSlot;
        }

        /// <summary>
        /// The sim already contained here may always use the spot. Otherwise the first matching
        /// branch decides: a sittable needs to be unparented with its seat part empty; a Murphy bed
        /// must be open; a bed needs the part at the first routing slot unused; a lounge chair must
        /// not be in use; a cat on other containers needs a free counter and routing slot, plus a
        /// check of the containment slot.
        /// </summary>
        public bool CanUse(Sim s)
        {
            if (ContainedSim == s)
                return true;

            bool canUse = false;
            if (Sittable != null)
            {
                IGameObject sittable = Sittable as IGameObject;
                if (sittable.Parent == null)
                {
                    SitData sitData = Sittable.PartComponent.GetPart(RoutingSlot[0]) as SitData;
                    if (sitData == null)
                    {
                        // Falls back to the first part when no part matches the first routing
                        // slot.
                        sitData = Sittable.PartComponent.GetParts()[0] as SitData;
                    }
                    if (sitData.ContainedSim == null)
                    {
                        Seat seat = sitData as Seat;
                        // A full-size dog also needs an empty adjacent seat; other sims only need
                        // this seat empty.
                        if (!s.IsFullSizeDog || (seat != null && seat.GetEmptyAdjacentSeat() != null))
                            canUse = true;
                    }
                }
            }
            else if (Container is IMurphyBed)
            {
                IMurphyBed bed = Container as IMurphyBed;
                if (bed.IsOpen)
                {
                    canUse = true;
                }

            }
            else if (Container is IBed)
            {
                IBed bedContainer = Container as IBed;
                if (bedContainer != null)
                {
                    PartData slot = bedContainer.PartComponent.GetPart(RoutingSlot[0]);
                    if (slot != null)
                    {
                        if (slot.InUse == false)
                        {
                            canUse = true;
                        }
                    }
                }
            }
            else if (Container is IChairLounge)
            {
                canUse = !Container.InUse;
            }
            else if (s.IsCat)
            {
                canUse = true;

                if ((Container is ICounter) && Container.InUse)
                    canUse = false;

                else if (Container.IsSlotOccupied(RoutingSlot[0]))
                    canUse = false;

                else if (ContainmentOffset == Vector3.Invalid)
                {
                    // Slot-based spots only: an object already in the containment slot blocks the
                    // cat outright.
                    if (Container.GetContainedObject(GetContainmentSlot()) != null)
                    {
                        return false;
                    }

                    CatManager catManager = s.SimDescription.PetManager as CatManager;
                    if (catManager != null)
                    {
                        // A test jig from the cat's manager is checked against the containment
                        // slot; a sim without a CatManager skips this check.
                        TransformParentingReturnCode retVal = Slots.CanAttachToSlot(catManager.TestPetSurfaceJigGuid, Container.ObjectId, (uint)GetContainmentSlot(), true);
                        if (retVal != TransformParentingReturnCode.Success)
                            canUse = false;
                    }
                }
            }

            // A non-cat sim on a container matching no earlier branch gets false.
            return canUse;
        }

        /// <summary>
        /// Hides any base JumpStyle. Unknown is the value left only by the protected constructor;
        /// every other constructor sets a style.
        /// </summary>
        public new enum JumpStyle
        {
            RadialRoute,
            RoutingSlot,
            RadialRouteContainmentForwardOnly,
            Unknown
        }
    }
}
