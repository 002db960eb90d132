/*
 * Static helpers for adults handling babies and toddlers. Picking up a child parents it to the
 * carrier's right-carry slot and gives both sims paired postures that share one CarryBabyToddler
 * state machine. Putting the child down detaches it, places it and clears both postures. A static
 * table tracks which object interaction currently holds each child, and the floor-interaction test
 * refuses children that are held. The stuffed-animal helpers add sleep buffs paused and return a
 * list, which the caller later passes back to unpause them.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems.Children
{
    public static class ChildUtils
    {
        /// <summary>
        /// Result of StartInteractionWithChildOnFloor, which returns Continue once any carried
        /// child is put down and the actor has reached the target.
        /// </summary>
        public enum Return
        {
            False,
            True,
            Continue
        }

        /// <summary>
        /// PutDownChild only distinguishes SpecificSpot, which routes to the stored location;
        /// ClosestSpot and BestSpot both drop the child one forward vector ahead of the actor.
        /// </summary>
        public enum Where
        {
            ClosestSpot,
            SpecificSpot,
            BestSpot
        }

        public const string kLocalizationKey = "Gameplay/ActorSystems/Children:";
        public static readonly Slot ToddlerCarrySlot = Sim.ContainmentSlots.RightCarry;
        private const string kCarryStateMachine = "CarryBabyToddler";
        /// <summary>
        /// Maps a child's ObjectId to the object interaction that claimed it, one per child; an
        /// entry is removed only by FinishObjectInteractionWithChild called with that same
        /// instance.
        /// </summary>
        private static Dictionary<ObjectGuid, InteractionInstance> sObjectInteractionsWithChild = new Dictionary<ObjectGuid, InteractionInstance>();

        /// <summary>
        /// Holds the put-down parameters so PutDownChild can run later, for example after routing
        /// has been set up.
        /// </summary>
        public class PutDownClass
        {
            private Sim mActor;
            private Sim mChild;
            private Where mWhere;
            private Vector3 mTargetLocation;
            private InteractionDefinition mSocialToPushToTarget;
            private SocialJigTwoPerson mJig;
            private GlobalFunctions.FindGoodLocationStrategies mStrategies;

            public PutDownClass(Sim actor, Sim child, Where where, Vector3 targetLocation, InteractionDefinition socialToPushToTarget, SocialJigTwoPerson jig, GlobalFunctions.FindGoodLocationStrategies strategies)
            {
                mActor = actor;
                mChild = child;
                mWhere = where;
                mTargetLocation = targetLocation;
                mSocialToPushToTarget = socialToPushToTarget;
                mJig = jig;
                mStrategies = strategies;
            }

            /// <summary>
            /// Fails without changing anything unless the actor is carrying exactly this child.
            /// Example for a non-specific spot: an actor at (0,0,0) facing +X leaves the child at
            /// (1,0,0), facing +X.
            /// </summary>
            public bool PutDownChild()
            {
                CarryingChildPosture carrying = mActor.CarryingChildPosture;
                if (carrying == null || carrying.Child != mChild)
                {
                    return false;
                }
                Vector3 position;
                if (mWhere == Where.SpecificSpot)
                {
                    // If routing to within radius 1 of the target fails, the method returns before
                    // unparenting, so the child stays carried.
                    if (!mActor.RouteToPointRadius(mTargetLocation, 1f))
                    {
                        return false;
                    }
                    position = mTargetLocation;
                }
                else
                {
                    position = mActor.Position + mActor.ForwardVector;
                    // An optional jig is moved to the drop point so a following social uses the
                    // child's new location.
                    if (mJig != null)
                    {
                        mJig.SetPosition(position);
                        mJig.SetForward(mActor.ForwardVector);
                    }
                }
                // The child was parented to ToddlerCarrySlot in CarryChild; it must be detached
                // before SetPosition so that it is placed in the world rather than relative to the
                // carrier.
                mChild.UnParent();
                mChild.SetPosition(position);
                mChild.SetForward(mActor.ForwardVector);
                // Clears the paired BeingCarried and CarryingChild postures created together in
                // CarryChild; both are cleared so neither sim keeps a carry posture.
                mChild.Posture = null;
                mActor.Posture = null;
                if (mSocialToPushToTarget != null)
                {
                    // The optional social is queued as a continuation on the actor, targeting the
                    // child that was just set down.
                    mActor.InteractionQueue.PushAsContinuation(mSocialToPushToTarget, mChild, true);
                }
                return true;
            }
        }

        /// <summary>
        /// Prefixes the key, so name "Feed" becomes "Gameplay/ActorSystems/Children:Feed".
        /// </summary>
        public static string Localize(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, kLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Replaces the interaction's posture preconditions with a single option: the given posture
        /// at weight 1, with the extra commodities as its conditions.
        /// </summary>
        public static void SetPosturePrecondition(InteractionInstance ii, CommodityKind posture, params CommodityKind[] conditions)
        {
            PosturePreconditionSetData set = new PosturePreconditionSetData(posture, 1f);
            set.AddConditions(new List<CommodityKind>(conditions));
            PosturePreconditionOptionsData data = new PosturePreconditionOptionsData();
            data.AddOption(set);
            ii.PosturePreconditions = new PreconditionOptions(data);
        }

        /// <summary>
        /// Sims that are neither babies nor toddlers always count as having mastered the skill,
        /// because Baby is false in that branch. Babies and toddlers need the skill present and at
        /// max level; a missing skill yields false.
        /// </summary>
        private static bool HasMastered(Sim sim, SkillNames skill)
        {
            if (!sim.SimDescription.Toddler && !sim.SimDescription.Baby)
            {
                return !sim.SimDescription.Baby;
            }
            Skill element = sim.SkillManager.GetElement(skill);
            return element != null && element.ReachedMaxLevel();
        }

        public static bool ToddlerCanWalk(Sim toddler)
        {
            return HasMastered(toddler, SkillNames.LearnToWalk);
        }

        public static bool ToddlerCanTalk(Sim toddler)
        {
            return HasMastered(toddler, SkillNames.LearnToTalk);
        }

        public static void UpdateRelationshipWithChild(Sim actor, Sim child, float likingDelta)
        {
            // If no relationship comes back, the liking change is skipped.
            Relationship relationship = Relationship.Get(actor, child, true);
            if (relationship != null)
            {
                relationship.LTR.UpdateLiking(likingDelta);
            }
        }

        /// <summary>
        /// The buff always goes to the parent; the child gets it only when the parent is currently
        /// carrying one.
        /// </summary>
        public static void AddBuffToParentAndChild(Sim parent, BuffNames buff, Origin origin)
        {
            parent.BuffManager.AddElement(buff, origin);
            CarryingChildPosture carrying = parent.CarryingChildPosture;
            if (carrying != null && carrying.Child != null)
            {
                carrying.Child.BuffManager.AddElement(buff, origin);
            }
        }

        /// <summary>
        /// True when any posture-precondition option in the tuning requires CarryingChild. Missing
        /// tuning or missing preconditions yields false.
        /// </summary>
        public static bool CanCarryChild(InteractionObjectPair iop)
        {
            InteractionTuning tuning = iop.Tuning;
            if (tuning == null || tuning.PosturePreconditions == null)
            {
                return false;
            }
            foreach (PosturePreconditionSetData set in tuning.PosturePreconditions.Options)
            {
                if (set.Commodity == CommodityKind.CarryingChild)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool ShouldApplyAutonomousOffLotToddlerRoutingRules(Sim sim, InteractionInstance interaction)
        {
            return interaction != null && interaction.Autonomous && sim.CarryingChildPosture != null;
        }

        /// <summary>
        /// Returns true straight away if the current posture already satisfies the request. A
        /// walking posture is created only for toddlers that have mastered LearnToWalk. Any other
        /// request resets the posture to null and then checks again.
        /// </summary>
        public static bool FixToddlerPosture(Sim toddler, CommodityKind posture, IGameObject target)
        {
            if (toddler.Posture.Satisfies(posture, target))
            {
                return true;
            }
            if (posture == CommodityKind.WalkingToddler)
            {
                if (!ToddlerCanWalk(toddler))
                {
                    return false;
                }
                toddler.Posture = WalkingToddlerPosture.Create(toddler);
            }
            else
            {
                toddler.Posture = null;
            }
            return toddler.Posture.Satisfies(posture, target);
        }

        /// <summary>
        /// Route event callback. It does nothing unless the route's follower is a sim in
        /// WalkingToddlerPosture.
        /// </summary>
        public static void EndRouteSittingCallback(Route r, RouteEvent re)
        {
            Sim toddler = r.Follower != null ? r.Follower.Target as Sim : null;
            WalkingToddlerPosture walking = toddler != null ? toddler.Posture as WalkingToddlerPosture : null;
            if (walking != null)
            {
                walking.EndRouteSitting();
            }
        }

        /// <summary>
        /// Order matters here. The state machine gets actors "x" (parent) and "y" (child), and each
        /// enters "Enter" before the child is slotted. Both new postures receive the same state
        /// machine client. Newborns also get SetOpacity(1f, 0f).
        /// </summary>
        public static void CarryChild(Sim parent, Sim child, bool isNewborn)
        {
            StateMachineClient smc = StateMachineClient.Acquire(parent, kCarryStateMachine);
            smc.SetActor("x", parent);
            smc.SetActor("y", child);
            smc.EnterState("x", "Enter");
            smc.EnterState("y", "Enter");
            child.ParentToSlot(parent, ToddlerCarrySlot);
            parent.Posture = new CarryingChildPosture(parent, child, smc);
            child.Posture = new BeingCarriedPosture(parent, child, smc);
            if (isNewborn)
            {
                child.SetOpacity(1f, 0f);
            }
        }

        /// <summary>
        /// Refuses if the child is already carried or the parent is already carrying someone, so a
        /// second carry never overwrites the first. The optional jig only snaps the parent to the
        /// jig's position.
        /// </summary>
        public static bool PickUpChild(Sim parent, Sim child, SocialJig jig, string animationState)
        {
            if (child.Posture is BeingCarriedPosture || parent.CarryingChildPosture != null)
            {
                return false;
            }
            if (jig != null)
            {
                parent.SetPosition(jig.Position);
            }
            CarryChild(parent, child, false);
            if (!string.IsNullOrEmpty(animationState))
            {
                // The animation request goes to actor "x", the parent, on the state machine that
                // CarryChild just attached.
                parent.CarryingChildPosture.CurrentStateMachine.RequestState("x", animationState);
            }
            return true;
        }

        /// <summary>
        /// Only babies and toddlers qualify, and only if no object interaction has claimed them. A
        /// child being carried qualifies only if the actor is the one carrying it. Autonomous
        /// requests also require both sims on the same lot.
        /// </summary>
        public static bool TestInteractionWithChildOnFloor(Sim actor, Sim target, bool autonomous)
        {
            if (!target.SimDescription.Baby && !target.SimDescription.Toddler)
            {
                return false;
            }
            if (sObjectInteractionsWithChild.ContainsKey(target.ObjectId))
            {
                return false;
            }
            BeingCarriedPosture carried = target.Posture as BeingCarriedPosture;
            if (carried != null && carried.Parent != actor)
            {
                return false;
            }
            return !autonomous || actor.LotCurrent == target.LotCurrent;
        }

        /// <summary>
        /// Runs the test as non-autonomous, so the same-lot rule is skipped. If the actor is
        /// carrying a child, which may be the target itself, the child is first put down in front
        /// of the actor. The actor then routes to within radius 1 of the target.
        /// </summary>
        public static Return StartInteractionWithChildOnFloor(SocialInteraction ii, string childInteractionName)
        {
            Sim actor = ii.Actor;
            Sim child = ii.Target;
            if (!TestInteractionWithChildOnFloor(actor, child, false))
            {
                return Return.False;
            }
            CarryingChildPosture carrying = actor.CarryingChildPosture;
            if (carrying != null)
            {
                PutDownClass putDown = new PutDownClass(actor, carrying.Child, Where.ClosestSpot, actor.Position, null, null, GlobalFunctions.FindGoodLocationStrategies.SamePosition);
                if (!putDown.PutDownChild())
                {
                    return Return.False;
                }
            }
            if (!actor.RouteToObjectRadius(child, 1f))
            {
                return Return.False;
            }
            return Return.Continue;
        }

        /// <summary>
        /// Succeeds only if the target ended up not being carried.
        /// </summary>
        public static bool FinishInteractionWithChildOnFloor(SocialInteraction ii)
        {
            return !(ii.Target.Posture is BeingCarriedPosture);
        }

        /// <summary>
        /// Valid only while the actor is carrying exactly the target.
        /// </summary>
        public static bool StartInteractionWithCarriedChild(SocialInteraction ii, string childInteractionName)
        {
            CarryingChildPosture carrying = ii.Actor.CarryingChildPosture;
            return carrying != null && carrying.Child == ii.Target;
        }

        public static bool FinishInteractionWithCarriedChild(SocialInteraction ii)
        {
            return ii.Target != null && !ii.Target.HasBeenDestroyed;
        }

        /// <summary>
        /// Calling again with the same instance succeeds. Example: if A holds the child, a call
        /// with B returns false until A finishes.
        /// </summary>
        public static bool StartObjectInteractionWithChild(InteractionInstance ii, Sim child, CommodityKind childPosture, string childInteractionName)
        {
            InteractionInstance current;
            if (sObjectInteractionsWithChild.TryGetValue(child.ObjectId, out current) && current != ii)
            {
                return false;
            }
            sObjectInteractionsWithChild[child.ObjectId] = ii;
            return true;
        }

        /// <summary>
        /// Releases the claim only if this instance holds it, so a stale finish cannot free another
        /// interaction's claim.
        /// </summary>
        public static void FinishObjectInteractionWithChild(InteractionInstance ii, Sim child)
        {
            InteractionInstance current;
            if (sObjectInteractionsWithChild.TryGetValue(child.ObjectId, out current) && current == ii)
            {
                sObjectInteractionsWithChild.Remove(child.ObjectId);
            }
        }

        /// <summary>
        /// Gathers stuffed animals from the sleeper's inventory and from its room on the current
        /// lot. Each buff is added paused at most once, even when several animals offer it. The
        /// returned list is meant for UnpauseStuffedAnimalSleepBuffs.
        /// </summary>
        public static List<BuffNames> AddStuffedAnimalSleepBuffsAsPaused(Sim sleeper)
        {
            List<BuffNames> added = new List<BuffNames>();
            List<IStuffedAnimal> animals = new List<IStuffedAnimal>(sleeper.Inventory.FindAll<IStuffedAnimal>(true));
            if (sleeper.LotCurrent != null)
            {
                animals.AddRange(sleeper.LotCurrent.GetObjectsInRoom<IStuffedAnimal>(sleeper.RoomId));
            }
            foreach (IStuffedAnimal animal in animals)
            {
                BuffNames buff;
                Origin origin;
                if (animal.ShouldAddBuffWhenKidSleeps(sleeper, out buff, out origin) && !added.Contains(buff))
                {
                    sleeper.BuffManager.AddElementPaused(buff, origin);
                    added.Add(buff);
                }
            }
            return added;
        }

        public static void UnpauseStuffedAnimalSleepBuffs(Sim sleeper, List<BuffNames> buffs)
        {
            // A null list, meaning nothing was recorded, is a no-op.
            if (buffs == null)
            {
                return;
            }
            foreach (BuffNames buff in buffs)
            {
                sleeper.BuffManager.UnpauseBuff(buff);
            }
        }
    }
}
