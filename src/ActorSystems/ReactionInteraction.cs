/*
 * Lets one Sim play a reaction animation aimed at a target object. Before the reaction it can run
 * toward the target, turn, look at it and show a thought balloon, and it fires caller-supplied
 * callbacks before and after. Callers configure an instance through the Set methods, then the
 * interaction system calls Test, Run and finally Cleanup. Static helpers broadcast reactions,
 * balloons and look-ats to every nearby Sim in the same room as an object. For negative events, a
 * reactor's traits can swap the requested reaction for a trait-specific one.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class ReactionInteraction
        : Interaction<Sim, Sim>
    {
        private const string sLocalizationKey = "Gameplay/ActorSystems/ReactionInteraction";

        /// <summary>
        /// Run routes only when the actor is farther than this from the target, and it plans to a
        /// ring between this distance and twice it: 3 to 6 with the default of 3.
        /// </summary>
        [Tunable, TunableComment("Range:  Distance.  Description:  Distance at which a Sim will route to react to strong events (another Sim on fire, electrocuted, etc.")]
        private static float kRouteDistance = 3f;

        /// <summary>
        /// Builds the lookup key by joining the base key and the name with a colon, so "Foo"
        /// becomes "Gameplay/ActorSystems/ReactionInteraction:Foo".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        private ReactionTypes mReactionType;
        private GameObject mLookAtTarget;
        private bool mRouteToTarget;
        private string mThoughtBalloon;
        /// <summary>
        /// Starts invalid, and only a valid key is used as a balloon source. When it is valid, Run
        /// picks it ahead of mThoughtBalloon and the target's thumbnail.
        /// </summary>
        private ResourceKey mKey = ResourceKey.kInvalidResourceKey;
        private ThoughtBalloonAxis mAxis;
        private Sim.PlayReactionCallback mPlayReactionCallback;
        private Sim.PlayReactionCallback mPlayBeforeReactionCallback;
        /// <summary>
        /// Both flags are passed to the callbacks as the succeeded argument and the speed choice.
        /// Run sets mPlayedReactionAsCurrentInteraction only after calling the before-callback, so
        /// that callback sees the earlier values, which are false on a first run.
        /// </summary>
        private bool mPlayedReaction;
        private bool mPlayedReactionAsCurrentInteraction;
        private bool mShouldWatch;
        private bool mIsOwnChild;
        /// <summary>
        /// A negative value turns off the expiry check in Test. SetTimeout is the only setter.
        /// </summary>
        private float mTimeout = -1f;
        private DateAndTime mTimeoutTime;
        /// <summary>
        /// An extra posture that Test accepts besides sitting and standing. It stays null unless
        /// SetPosture is called, and then only sitting or standing pass.
        /// </summary>
        private Type mPostureType;

        public bool ShouldWatch
        {
            get { return mShouldWatch; }
        }

        public ReactionTypes ReactionType
        {
            get { return mReactionType; }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Matches the Sim.PlayReactionCallback shape but ignores its reaction arguments. Sims
        /// within 10 of the reactor, other than the reactor, get a balloon of the reactor's
        /// thumbnail and look at it with priority 90, and then they are asked to cheer.
        /// </summary>
        public static void PositiveReactionCallback(Sim reactor, GameObject obj, ReactionTypes reactionType, ReactionSpeed speed, bool succeeded)
        {
            List<Sim> skip = new List<Sim>();
            skip.Add(reactor);
            // An empty key makes OneShotThoughtBalloon fall back to the object's thumbnail.
            OneShotThoughtBalloon(reactor, "", ThoughtBalloonAxis.kNeutral, 10f, 90, skip);
            OneShotReaction(reactor as GameObject, 10f, ReactionTypes.Cheer, ReactionSpeed.AfterInteraction, false, skip);
        }

        /// <summary>
        /// Same broadcast as PositiveReactionCallback, but nearby Sims get Startled instead of
        /// Cheer.
        /// </summary>
        public static void NegativeReactionCallback(Sim reactor, GameObject obj, ReactionTypes reactionType, ReactionSpeed speed, bool succeeded)
        {
            List<Sim> skip = new List<Sim>();
            skip.Add(reactor);
            OneShotThoughtBalloon(reactor, "", ThoughtBalloonAxis.kNeutral, 10f, 90, skip);
            OneShotReaction(reactor as GameObject, 10f, ReactionTypes.Startled, ReactionSpeed.AfterInteraction, false, skip);
        }

        // Call back to make everyone within some distance of the object react
        public static void CriticalOneShotReaction(GameObject obj, float distance, bool isNegative, List<Sim> ignoredSims)
        {
            // ignoredSims must not be null here because Contains is called on it directly. When
            // obj is not a Sim, the cast below gives null, and ReactionByTrait then treats the
            // event as coming from a non-friend.
            Sim[] allSims = Queries.GetObjects<Sim>(obj.Position, distance);

            if (allSims.Length == 0)
            {
                return;
            }

            ReactionTypes reaction;

            foreach (Sim sim in allSims)
            {
                if (sim.CanIndividualSimReact)
                {
                    if (!ignoredSims.Contains(sim))
                    {
                        if (sim.RoomId == obj.RoomId)
                        {
                            // The reaction is reset to Shocked for each Sim, so one Sim's trait
                            // pick does not leak to the next.
                            reaction = ReactionTypes.Shocked;
                            ReactionByTrait(sim, obj as Sim, isNegative, ref reaction);

                            // Reactions here always use High priority and play after the Sim's
                            // current interaction, whatever the Sim is doing.
                            sim.PlayReaction(reaction, new InteractionPriority(InteractionPriorityLevel.High), obj, ReactionSpeed.AfterInteraction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Traits only replace the reaction for negative events, and only when there is no target
        /// Sim, no relationship, or the two are not friends or romantic. Each matching trait adds
        /// one entry and one entry is picked at random. With Coward and Grumpy the pick is 50/50
        /// between TraitCoward and TraitGrumpy. If no trait matches, the reaction is left
        /// unchanged.
        /// </summary>
        private static void ReactionByTrait(Sim sim, Sim targetSim, bool isNegative, ref ReactionTypes reaction)
        {
            List<ReactionTypes> traitReactionList = new List<ReactionTypes>();

            Relationship relationship = null;

            if (targetSim != null)
            {
                relationship = Relationship.Get(sim, targetSim, false);
            }

            if (isNegative)
            {
                if ((relationship == null) || !relationship.AreFriendsOrRomantic())
                {
                    if (sim.HasTrait(TraitNames.AbsentMinded))
                    {
                        traitReactionList.Add(ReactionTypes.TraitAbsentMinded);
                    }
                    if (sim.HasTrait(TraitNames.Coward))
                    {
                        traitReactionList.Add(ReactionTypes.TraitCoward);
                    }
                    // Applies only when the target is a human child or younger. A null target
                    // skips this check.
                    if ((sim.HasTrait(TraitNames.DislikesChildren)) && (targetSim != null && targetSim.IsHuman) && targetSim.SimDescription.ChildOrBelow)
                    {
                        traitReactionList.Add(ReactionTypes.TraitDislikesChildren);
                    }
                    if (sim.HasTrait(TraitNames.Evil))
                    {
                        traitReactionList.Add(ReactionTypes.TraitEvil);
                    }
                    if (sim.HasTrait(TraitNames.Grumpy))
                    {
                        traitReactionList.Add(ReactionTypes.TraitGrumpy);
                    }
                    if (sim.HasTrait(TraitNames.Insane))
                    {
                        traitReactionList.Add(ReactionTypes.TraitInsane);
                    }
                    // Either trait adds a single PointLaugh entry, so having both does not double
                    // its weight.
                    if (sim.HasTrait(TraitNames.MeanSpirited) || sim.HasTrait(TraitNames.Inappropriate))
                    {
                        traitReactionList.Add(ReactionTypes.PointLaugh);
                    }
                    if (sim.HasTrait(TraitNames.OverEmotional))
                    {
                        traitReactionList.Add(ReactionTypes.TraitOverEmotional);
                    }
                }
            }
            if (traitReactionList.Count > 0)
            {
                reaction = RandomUtil.GetRandomObjectFromList<ReactionTypes>(traitReactionList);
            }
        }



        // Call back to make everyone within some distance of the object react
        public static void OneShotReaction(GameObject obj, float distance, ReactionTypes reaction, ReactionSpeed reactionSpeed, bool isNegative, List<Sim> ignoredSims)
        {
            // Shorthand with no balloon and NonCriticalNPCBehavior priority.
            OneShotReaction(obj, distance, reaction, reactionSpeed, isNegative, ignoredSims, string.Empty, InteractionPriorityLevel.NonCriticalNPCBehavior);
        }

        public static void OneShotReaction(GameObject obj, float distance, ReactionTypes reaction, ReactionSpeed reactionSpeed, bool isNegative, List<Sim> ignoredSims, string thoughtBalloon, InteractionPriorityLevel priorityLevel)
        {
            // Unlike CriticalOneShotReaction, this does not check CanIndividualSimReact, and
            // ignoredSims must still be non-null.
            Sim[] allSims = Queries.GetObjects<Sim>(obj.Position, distance);

            if (allSims.Length == 0)
            {
                return;
            }

            Sim sim = obj as Sim;

            foreach (Sim s in allSims)
            {
                if (!ignoredSims.Contains(s))
                {
                    if (s.RoomId == obj.RoomId)
                    {
                        // Each Sim starts from the requested reaction, so a trait reaction chosen
                        // for one Sim does not carry over to later Sims in the list.
                        ReactionTypes simReaction = reaction;
                        ReactionByTrait(s, sim, isNegative, ref simReaction);

                        InteractionPriority priority = s.InheritedPriority();
                        // Sims already doing something at NonCriticalNPCBehavior priority or above
                        // are skipped entirely, so they get neither the balloon nor the reaction.
                        if ((int)priority.Level < (int)InteractionPriorityLevel.NonCriticalNPCBehavior)
                        {
                            if (!string.IsNullOrEmpty(thoughtBalloon))
                            {
                                // The double balloon pairs the object's thumbnail with the given
                                // balloon string.
                                ThoughtBalloonManager.DoubleBalloonData data = new ThoughtBalloonManager.DoubleBalloonData(obj.GetThumbnailKey(), thoughtBalloon);
                                s.ThoughtBalloonManager.ShowBalloon(data);
                            }

                            // Passing BeforeReactionCallback makes a Sim target turn toward each
                            // reacting Sim.
                            s.PlayReaction(simReaction, new InteractionPriority(priorityLevel), obj, string.Empty, ResourceKey.kInvalidResourceKey, ThoughtBalloonAxis.kNeutral, reactionSpeed, BeforeReactionCallback, null, false, s.ReactionDefaultTimeout);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used as the before-callback of broadcast reactions. When the target is an idle Sim with
        /// a look-at manager, it queues a hidden turn-to-face toward the reactor's current
        /// position, at the target's own inherited priority.
        /// </summary>
        private static void BeforeReactionCallback(Sim reactor, GameObject target, ReactionTypes reactionType, ReactionSpeed speed, bool succeeded)
        {
            Sim targetSim = target as Sim;

            if (targetSim != null && targetSim.LookAtManager != null)
            {
                if (targetSim.IsStandingIdle)
                {
                    Sim.TurnToFacePoint.Definition def = new Sim.TurnToFacePoint.Definition(reactor.Position);
                    InteractionInstance instance = def.CreateInstance(reactor, targetSim, targetSim.InheritedPriority(), true, true);
                    instance.Hidden = true; // hide the cancel interaction
                    targetSim.InteractionQueue.Add(instance);
                }
            }
        }

        // Make everyone within some distance of the object have a thought balloon and look at the object
        public static void OneShotThoughtBalloon(GameObject obj, string balloonKey, ThoughtBalloonAxis axis, float distance, int lookAtPriority, List<Sim> ignoredSims)
        {
            // ignoredSims may be null here, unlike in the reaction helpers.
            Sim[] allSims = Queries.GetObjects<Sim>(obj.Position, distance);

            if (allSims.Length == 0)
            {
                return;
            }

            foreach (Sim sim in allSims)
            {
                if (ignoredSims == null || !ignoredSims.Contains(sim))
                {
                    if (sim.RoomId == obj.RoomId)
                    {
                        ThoughtBalloonManager.BalloonData data = null;
                        if (string.IsNullOrEmpty(balloonKey))
                        {
                            // Without a key, a balloon is only built for an object with a valid
                            // id. Either way the Sim still looks at the object below.
                            if (obj.ObjectId != ObjectGuid.InvalidObjectGuid)
                            {
                                data = new ThoughtBalloonManager.BalloonData(obj.GetThoughtBalloonThumbnailKey());
                            }
                        }
                        else
                        {
                            data = ThoughtBalloonManager.GetBalloonData(balloonKey, sim);
                        }

                        if (data != null)
                        {
                            // High priority helps the balloon show over others. Only the low axis
                            // is set, unlike Run, which sets both axes.
                            data.mPriority = ThoughtBalloonPriority.High;
                            data.LowAxis = axis;
                            sim.ThoughtBalloonManager.ShowBalloon(data);
                        }
                        sim.LookAtManager.ConsiderReactionLookAt(obj, lookAtPriority, LookAtJointFilter.RelaxedLookAt);
                    }
                }
            }
        }

        /// <summary>
        /// Reads Actor's traits, so Actor must be set before this is called.
        /// </summary>
        public void SetReactionType(ReactionTypes reactionType)
        {
            // A Grumpy Sim replaces any reaction whose idle animation is marked Positive with
            // TraitGrumpy. A non-positive reaction, or one missing from sReactionAnimations,
            // sets mReactionType to the requested type.
            if (Actor.TraitManager.HasElement(TraitNames.Grumpy))
            {
                IdleAnimationInfo info;
                if (IdleManager.sReactionAnimations.TryGetValue(reactionType, out info) && info.Positive)
                {
                    mReactionType = ReactionTypes.TraitGrumpy;
                }
                else
                {
                    mReactionType = reactionType;
                }
            }
            else
            {
                mReactionType = reactionType;
            }
        }

        public void SetLookAtTarget(GameObject target)
        {
            mLookAtTarget = target;
        }

        public void SetRoute(bool routeToTarget)
        {
            mRouteToTarget = routeToTarget;
        }

        public void SetThoughtBalloon(string thoughtBalloon)
        {
            mThoughtBalloon = thoughtBalloon;
        }

        public void SetThoughtBalloonAxis(ThoughtBalloonAxis axis)
        {
            mAxis = axis;
        }

        public void SetResourceKey(ResourceKey key)
        {
            mKey = key;
        }

        public void SetReactionBeforeCallback(Sim.PlayReactionCallback callback)
        {
            mPlayBeforeReactionCallback = callback;
        }

        public void SetReactionCallback(Sim.PlayReactionCallback callback)
        {
            mPlayReactionCallback = callback;
        }

        public void SetWatch(bool ShouldWatch)
        {
            mShouldWatch = ShouldWatch;
        }

        public void SetCheckOwnChild(bool isOwnChild)
        {
            mIsOwnChild = isOwnChild;
        }

        public void SetPosture(Posture posture)
        {
            // Stores the runtime type of the posture, so Test later matches that exact type, not
            // subclasses. posture must be non-null.
            mPostureType = posture.GetType();
        }

        public void SetTimeout(float timeout, DateAndTime creationTime)
        {
            mTimeout = timeout;
            // Sim-clock minutes. For example, a timeout of 30 with creation at 8:00 gives an
            // expiry of 8:30.
            mTimeoutTime = SimClock.Add(creationTime, TimeUnit.Minutes, timeout);
        }

        public override bool Test()
        {
            // While the actor is in a conversation, only reactions at RequiredNPCBehavior priority
            // or above, or ones that route to the target, may run.
            if (Actor.Conversation != null)
            {
                if (mPriority.Level < InteractionPriorityLevel.RequiredNPCBehavior && !mRouteToTarget)
                {
                    return false;
                }
            }

            // The sitting and standing checks use "is", so subclasses pass. The stored posture
            // must match exactly.
            if (!((Actor.Posture is SittingPosture) || (Actor.Posture is Sim.StandingPosture) || (Actor.Posture.GetType() == mPostureType)))
            {
                return false;
            }

            Sim simTarget = mLookAtTarget as Sim;

            if (simTarget != null && simTarget.SimDescription.IsTombMummy)
            {
                return false;
            }

            // A negative mTimeout disables the expiry check. Otherwise the reaction fails its test
            // once the current time reaches mTimeoutTime, which SetTimeout sets to the creation
            // time plus the timeout.
            if (mTimeout >= 0 && !(SimClock.CurrentTime() < mTimeoutTime))
            {
                return false;
            }

            // The final gate is whether the idle manager can play this reaction for the actor,
            // taking the own-child flag into account.
            return Actor.IdleManager.TestReactionAnimation(mReactionType, mIsOwnChild, false);
        }

        public override string GetInteractionName()
        {
            return Actor.IdleManager.GetReactionName(mReactionType);
        }

        protected override bool Run()
        {
            // The animation test is repeated because the actor's state can change between Test and
            // Run. Carrying something or sitting in a vehicle also ends the run with a false
            // result.
            if (!Actor.IdleManager.TestReactionAnimation(mReactionType, mIsOwnChild, false))
            {
                return false;
            }
            if (Actor.CarryStateMachine != null)
            {
                return false;
            }
            if (Actor.Posture is SittingInVehicle)
            {
                return false;
            }

            CallBeforeReactionCallback();

            // Routing and turning happen only when this is the actor's current interaction.
            // Otherwise the actor just looks at the target.
            mPlayedReactionAsCurrentInteraction = (Actor.CurrentInteraction == this);

            // The target must still have a valid id, not be destroyed and be in the world, or the
            // whole look-at block is skipped.
            if (mLookAtTarget != null && mLookAtTarget.ObjectId != ObjectGuid.InvalidObjectGuid && !mLookAtTarget.HasBeenDestroyed && mLookAtTarget.InWorld)
            {
                if (mPlayedReactionAsCurrentInteraction)
                {
                    // Route to target if required and we're not already within range
                    if (mRouteToTarget && !GlobalFunctions.ObjectsWithinRadiusOfEachOther(Actor, mLookAtTarget, kRouteDistance))
                    {
                        // The run style is withdrawn after the route attempt whether or not the
                        // plan succeeded.
                        RequestWalkStyle(Sim.WalkStyle.Run);

                        Route route = Actor.CreateRoute();
                        // The plan keeps to the target's room on the actor's current lot and
                        // prefers the point nearest the actor.
                        RoutePlanResult result = route.PlanToPointRadialRange(mLookAtTarget.Position, kRouteDistance, kRouteDistance * 2, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, Actor.LotCurrent.LotId, new int[] { mLookAtTarget.RoomId });

                        if (result.Succeeded())
                        {
                            Actor.DoRoute(route);
                        }

                        UnrequestWalkStyle(Sim.WalkStyle.Run);
                    }
                    // The actor turns to the target even when no route was needed or planning
                    // failed.
                    Actor.RouteTurnToFace(mLookAtTarget.Position);
                }

                // Now look at the target
                Actor.LookAtManager.ConsiderReactionLookAt(mLookAtTarget, 50, LookAtJointFilter.ReactionLookAt);
            }

            // Show a thought balloon created by the object (thumbnail reference) or a custom thought balloon string resource
            ThoughtBalloonManager.BalloonData data = null;

            // Balloon sources are tried in order: explicit resource key, then balloon string, then
            // the target's thumbnail. A result that is not valid shows nothing.
            if (mKey != ResourceKey.kInvalidResourceKey)
            {
                data = new ThoughtBalloonManager.BalloonData(new ThumbnailKey(mKey, ThumbnailSize.Medium));
            }
            else if (!string.IsNullOrEmpty(mThoughtBalloon))
            {
                data = ThoughtBalloonManager.GetBalloonData(mThoughtBalloon, Actor);
            }
            else if (mLookAtTarget != null && mLookAtTarget.ObjectId != ObjectGuid.InvalidObjectGuid)
            {
                data = new ThoughtBalloonManager.BalloonData(mLookAtTarget.GetThoughtBalloonThumbnailKey());
            }

            if (data != null && data.IsValid)
            {
                // Both axes are set, so the balloon shows the single configured axis.
                data.LowAxis = mAxis;
                data.HighAxis = mAxis;
                Actor.ThoughtBalloonManager.ShowBalloon(data);
            }

            Actor.LoopIdle();

            // Update overlays
            Actor.OverlayComponent.UpdateInteractionFreeParts(AwarenessLevel.PersistantIconsBalloonsAndAnimation);

            // Play the reaction
            mPlayedReaction = Actor.IdleManager.PlayReactionAnimation(mReactionType);

            // Play callback after reaction too
            CallPlayReactionCallback();

            // The watch animation plays after the after-callback, and its result is ignored.
            if (mShouldWatch)
            {
                Actor.IdleManager.PlayReactionAnimation(ReactionTypes.ReactionWatch);
            }

            return mPlayedReaction;
        }

        /// <summary>
        /// Clearing the delegate after the call makes each callback fire at most once per instance.
        /// The speed argument is ImmediateWithoutIntro when the reaction ran as the current
        /// interaction, otherwise AfterInteraction.
        /// </summary>
        private void CallBeforeReactionCallback()
        {
            if (mPlayBeforeReactionCallback != null)
            {
                mPlayBeforeReactionCallback(Actor, Target, mReactionType, mPlayedReactionAsCurrentInteraction ? ReactionSpeed.ImmediateWithoutIntro : ReactionSpeed.AfterInteraction, mPlayedReaction);
                mPlayBeforeReactionCallback = null;
            }
        }

        private void CallPlayReactionCallback()
        {
            if (mPlayReactionCallback != null)
            {
                mPlayReactionCallback(Actor, Target, mReactionType, mPlayedReactionAsCurrentInteraction ? ReactionSpeed.ImmediateWithoutIntro : ReactionSpeed.AfterInteraction, mPlayedReaction);
                mPlayReactionCallback = null;
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Gives callers their after-callback even when Run exited early or never ran. In that
            // case succeeded is false. A callback that Run already fired was cleared, so it does
            // not fire twice.
            CallPlayReactionCallback();
        }

        /// <summary>
        /// Always passes its test and returns an empty name. The shown name comes from the
        /// instance's GetInteractionName through the idle manager.
        /// </summary>
        private sealed class Definition : InteractionDefinition<Sim, Sim, ReactionInteraction>, IUsableWhileOnFire, IUsableDuringFire
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return "";
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
    }
}
