/*
 * Configures the left/right jig for nursing with fixed slot and footprint values, and the left
 * side counts as mirrored. When the target, SimB, is in a box-stall posture, route planning
 * ignores the stall for end turns. In that case placement also skips the placement tests: it puts
 * the jig on SimB and picks a side SimA can route to. Otherwise placement uses the base left/right
 * logic.
 */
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
    public class SocialJigTwoPersonNurseFoal : SocialJigTwoPersonLeftRight
    {
        protected override Slot TargetRoutingSlot
        {
            get
            {
                return (Slot)2454127379u;
            }
        }

        protected override Slot LeftRoutingSlot
        {
            get
            {
                return (Slot)1903590969u;
            }
        }

        protected override Slot RightRoutingSlot
        {
            get
            {
                return (Slot)4127346156u;
            }
        }

        protected override uint LeftFootprintHash
        {
            get
            {
                return 2493833326u;
            }
        }

        protected override uint RightFootprintHash
        {
            get
            {
                return 433252336u;
            }
        }

        protected override bool LeftIsMirroredSide
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// SimB must already be set, since its posture is read on every call. The stall container
        /// is added to the route's end-turn ignore list only while SimB is in the stall posture.
        /// </summary>
        protected override void AddRouteOptionsToJigA(Route r)
        {
            if (SimB.Posture is IInBoxStallPosture)
            {
                r.AddObjectToIgnoreForRouteEndTurn(((IScriptObject)SimB.Posture.Container).ObjectId);
            }
        }

        protected override void AddRouteOptionsToJigB(Route r)
        {
            if (SimB.Posture is IInBoxStallPosture)
            {
                r.AddObjectToIgnoreForRouteEndTurn(((IScriptObject)SimB.Posture.Container).ObjectId);
            }
        }

        /// <summary>
        /// In the stall branch the method always returns true and runs no placement test. The side
        /// is chosen by distance and flipped once if SimA cannot plan a route to that side's slot;
        /// the flipped side is used without planning a route to it. Footprints are set after the
        /// jig is in the world, leaving only the chosen side's shape enabled.
        /// </summary>
        public override bool PlaceJig(Sim actorA, Sim actorB)
        {
            if (SimB.Posture is IInBoxStallPosture)
            {
                Vector3 position = World.SnapToFloor(SimB.Position);
                Vector3 forwardVector = actorB.ForwardVector;
                SetPosition(position);
                SetForward(forwardVector);
                SetOpacity(0f, 0f);
                AddToWorld();
                mUsingLeftSide = ActorShouldUseLeftSideBasedOnDistance(SimA);
                Route route = SimA.CreateRoute();
                if (!route.PlanToSlot(this, mUsingLeftSide ? LeftRoutingSlot : RightRoutingSlot).Succeeded())
                {
                    mUsingLeftSide = !mUsingLeftSide;
                }
                SetFootprints(mUsingLeftSide, !mUsingLeftSide);
                return true;
            }
            return base.PlaceJig(actorA, actorB);
        }
    }
}
