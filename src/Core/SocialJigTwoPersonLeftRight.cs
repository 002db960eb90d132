/*
 * Provides a jig in which the initiator stands on either a left or a right slot beside a fixed
 * target slot, and chooses that side while placing the jig. Subclasses supply the three slots, the
 * two side footprint hashes and which side counts as mirrored. Placement tests the spot with both
 * side footprints, then each footprint alone, and can also search nearby. mUsingLeftSide records
 * the result, and GetSlotForActor and IsMirrored read it, so their answers mean something only
 * after a placement method has set it.
 */
using System;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Roles;
using Sims3.UI.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Electronics;


using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Core
{
    public abstract class SocialJigTwoPersonLeftRight : SocialJigTwoPerson
    {
        /// <summary>
        /// Only placement code writes this field. Until then it is false, which reads as the right
        /// side.
        /// </summary>
        protected bool mUsingLeftSide;

        protected abstract Slot TargetRoutingSlot { get; }

        protected abstract Slot LeftRoutingSlot { get; }

        protected abstract Slot RightRoutingSlot { get; }

        protected abstract uint LeftFootprintHash { get; }

        protected abstract uint RightFootprintHash { get; }

        /// <summary>
        /// Example: with LeftIsMirroredSide false, IsMirrored is true exactly while the right side
        /// is in use; with it true, while the left side is in use.
        /// </summary>
        public bool IsMirrored
        {
            get
            {
                return mUsingLeftSide == LeftIsMirroredSide;
            }
        }

        public bool UsingLeftSide { get { return mUsingLeftSide; } }

        protected abstract bool LeftIsMirroredSide { get; }

        public override Slot GetSlotForActor(Sim actor, bool isInitiator)
        {
            return GetSlotForActor(actor);
        }

        /// <summary>
        /// isInitiator plays no part here. The sim stored as SimA gets the side slot chosen by
        /// placement, and any other actor gets the target slot.
        /// </summary>
        public Slot GetSlotForActor(Sim actor)
        {
            if (actor == SimA)
            {
                if (mUsingLeftSide)
                {
                    return LeftRoutingSlot;
                }
                return RightRoutingSlot;
            }
            return TargetRoutingSlot;
        }

        public override bool PlaceJig(Sim actorA, Sim actorB)
        {
            // Placement starts at actorB's floor-snapped position and facing, and searches nearby
            // with every strategy only if that spot fails.
            Vector3 vector = World.SnapToFloor(actorB.Position);
            Vector3 forwardVector = actorB.ForwardVector;
            GlobalFunctions.FindGoodLocationStrategies searchStrategies = GlobalFunctions.FindGoodLocationStrategies.All;
            return this.TryPlaceAtGoodLocationNearbyAndSetSide(ref vector, ref forwardVector, searchStrategies);
        }

        protected virtual bool UseLeftSideWhenEquidistant()
        {
            return RandomUtil.CoinFlip();
        }

        /// <summary>
        /// Squared distances are compared, so no square root is taken and the 0.1 tolerance applies
        /// to squared values. Example: 1.00 against 1.05 differ by 0.05, which counts as a tie for
        /// UseLeftSideWhenEquidistant, while 1.0 against 2.0 picks left.
        /// </summary>
        protected bool ActorShouldUseLeftSideBasedOnDistance(Sim actor)
        {
            ObjectGuid objectId = ObjectId;
            Vector3 positionOfSlot = Slots.GetPositionOfSlot(objectId, (uint)LeftRoutingSlot);
            Vector3 positionOfSlot2 = Slots.GetPositionOfSlot(objectId, (uint)RightRoutingSlot);
            Vector3 position = actor.Position;
            float num = (position - positionOfSlot).LengthSqr();
            float num2 = (position - positionOfSlot2).LengthSqr();
            if (Math.Abs(num - num2) < 0.1f)
            {
                return UseLeftSideWhenEquidistant();
            }
            return num < num2;
        }

        /// <summary>
        /// Both sides are set explicitly on every call, so a single call fully determines which
        /// side shapes the next World.TestObjectPlacement sees.
        /// </summary>
        protected void SetFootprints(bool leftEnabled, bool RightEnabled)
        {
            if (leftEnabled)
            {
                EnableFootprint(LeftFootprintHash);
            }
            else
            {
                DisableFootprint(LeftFootprintHash);
            }
            if (RightEnabled)
            {
                EnableFootprint(RightFootprintHash);
                return;
            }
            DisableFootprint(RightFootprintHash);
        }

        public bool TryPlaceJigAndSetSide(Vector3 position, Vector3 forward)
        {
            GlobalFunctions.FindGoodLocationStrategies all = GlobalFunctions.FindGoodLocationStrategies.All;
            // Passing false skips the nearby search, and because position and forward are passed
            // by value, the caller's variables never change.
            return this.TryPlaceAtGoodLocationNearbyAndSetSide(ref position, ref forward, all, false);
        }

        public bool TryPlaceAtGoodLocationNearbyAndSetSide(ref Vector3 position, ref Vector3 forward, GlobalFunctions.FindGoodLocationStrategies searchStrategies)
        {
            return TryPlaceAtGoodLocationNearbyAndSetSide(ref position, ref forward, searchStrategies, true);
        }

        /// <summary>
        /// The attempts run in order and the first success wins. With both footprints, a clear spot
        /// lets distance pick the side, and the other footprint is then turned off. With the left
        /// footprint only, the left side is forced; with the right only, the right side. Finally,
        /// if allowed, a nearby search with both footprints enabled lets distance pick again. Each
        /// success positions, hides and adds the jig, then returns true.
        /// </summary>
        private bool TryPlaceAtGoodLocationNearbyAndSetSide(ref Vector3 position, ref Vector3 forward, GlobalFunctions.FindGoodLocationStrategies searchStrategies, bool doFindGoodLocation)
        {
            ObjectGuid guid = ObjectId;
            SetFootprints(true, true);
            if (World.TestObjectPlacement(guid, TestObjectPlacementBooleans.UseAllClubs, position, forward))
            {
                SetPosition(position);
                SetForward(forward);
                mUsingLeftSide = ActorShouldUseLeftSideBasedOnDistance(SimA);
                SetFootprints(mUsingLeftSide, !mUsingLeftSide);
                SetOpacity(0f, 0f);
                AddToWorld();
                return true;
            }
            else
            {
                SetFootprints(true, false);
                if (World.TestObjectPlacement(guid, TestObjectPlacementBooleans.UseAllClubs, position, forward))
                {
                    SetPosition(position);
                    SetForward(forward);
                    mUsingLeftSide = true;
                    SetOpacity(0f, 0f);
                    AddToWorld();
                    return true;
                }
                else
                {
                    SetFootprints(false, true);
                    if (World.TestObjectPlacement(guid, TestObjectPlacementBooleans.UseAllClubs, position, forward))
                    {
                        SetPosition(position);
                        SetForward(forward);
                        mUsingLeftSide = false;
                        SetOpacity(0f, 0f);
                        AddToWorld();
                        return true;
                    }
                    else
                    {
                        if (doFindGoodLocation)
                        {
                            SetFootprints(true, true);
                            // A found location is written back through the ref parameters, so
                            // callers of the public ref overload learn where the jig ended up.
                            if (GlobalFunctions.FindGoodLocationNearby(this, ref position, ref forward, 0f, searchStrategies, FindGoodLocationBooleans.UseFallback | FindGoodLocationBooleans.StayInSameRoom | FindGoodLocationBooleans.UseAllClubs | FindGoodLocationBooleans.PlaceNotInWater))
                            {
                                SetPosition(position);
                                SetForward(forward);
                                mUsingLeftSide = ActorShouldUseLeftSideBasedOnDistance(SimA);
                                SetFootprints(mUsingLeftSide, !mUsingLeftSide);
                                SetOpacity(0f, 0f);
                                AddToWorld();
                                return true;
                            }
                        }
                        return false;
                    }
                }
            }
        }
    }
}
