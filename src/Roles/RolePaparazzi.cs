/*
 * Drives an NPC role that moves a Sim between lots, picking each lot by a weighted score of who is
 * on it, and then has the Sim follow a celebrity found there. SimulateRole is the periodic entry
 * point. Once kStayOnLotTime hours have passed since mTimePickedLot, it clears the Sim's queue and
 * sends it to a newly chosen lot. It then picks a celebrity on the target lot, weighted by level,
 * and hands it to StartFollowingSim. StartFollowingSim queues the nested FollowCelebrity
 * interaction, whose loop callback keeps the Sim near the celebrity and plays idle, photo or note
 * animations. When the follow ends normally, the loop calls ResetSimToFollow so the role can
 * choose again.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Roles
{
    /// <summary>
    /// NPC role that keeps its Sim in the paparazzi loop; its two fields link the periodic lot
    /// choice in SimulateRole with the follow interaction that runs afterwards.
    /// </summary>
    public class RolePaparazzi : Role
    {
        [Tunable]
        [TunableComment("The number of Sim hours the paparazzi will stay on a lot.")]
        public static float kStayOnLotTime = 2f;

        [Tunable]
        [TunableComment("A modifier to the total star power of a community lot.")]
        public static float kCommunityLotCelebrityLevelModifier = 2f;

        [Tunable]
        [TunableComment("A sim with no celebrity level will be given this value on community lots.")]
        public static float kRegularSimCelebrityLevel = 0.1f;

        [Tunable]
        [TunableComment("[0-100] - chance that a paparazzi will not choose a lot that already has a paparazzi on it.")]
        public static float kPaparazziExclusionChance = 50f;

        /// <summary>
        /// SimDescriptionId of the celebrity chosen most recently, or 0 for none; SimulateRole
        /// leaves this Sim out of its candidates until the id is reset.
        /// </summary>
        protected ulong mFollowingSimId;

        /// <summary>
        /// Elapsed game hours at the last lot choice; when it is 0, SimulateRole picks a new lot on
        /// its next call once more than kStayOnLotTime hours have elapsed in total.
        /// </summary>
        protected float mTimePickedLot;

        private RolePaparazzi()
        {
        }

        public RolePaparazzi(RoleData data, SimDescription s, IRoleGiver roleGiver)
            : base(data, s, roleGiver)
        {

        }

        // Try to start this role if the Sim is loading into a save and is already involved in it.
        protected override void RestoreRoleOnLoad()
        {
            // On load only the interaction is re-added; the photography skill and outfit setup in
            // StartRole are not repeated.
            Sim sim = mSim.CreatedSim;
            if (sim != null)
            {
                sim.AddInteraction(CallOverPaparazzi.Singleton, true);
            }
        }

        protected override void StartRole()
        {
            base.StartRole();

            Sim sim = mSim.CreatedSim;

            if (sim != null)
            {
                sim.AddInteraction(CallOverPaparazzi.Singleton, true);

                SkillManager skillManager = sim.SkillManager;

                // The skill is added only when missing, so a level the Sim already has is never
                // overwritten; a new skill is forced to a random level between 1 and
                // MaxSkillLevel.
                if (GameUtils.IsInstalled(ProductVersion.EP1) && skillManager.HasElement(SkillNames.Photography) == false)
                {
                    skillManager.AddElement(SkillNames.Photography);

                    Skill photographySkill = skillManager.GetElement(SkillNames.Photography);
                    photographySkill.ForceSkillLevelUp(RandomUtil.GetInt(1, photographySkill.MaxSkillLevel));
                }

                sim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.GoingToWork, OutfitCategories.Everyday);
            }
        }

        public override void SimulateRole(float minPassed)
        {
            if (IsActive)
            {
                Sim sim = mSim.CreatedSim;

                // A follow in progress is left alone, so no lot or celebrity is picked while the
                // Sim is busy.
                if (sim != null && sim.CurrentInteraction is FollowCelebrity)
                {
                    return; // Don't mess with the Sims' interactions if following a celebrity.
                }
                else if (sim != null)
                {
                    // Defaults to the lot the Sim is standing on, so the celebrity scan below uses
                    // it when no new lot is due.
                    Lot targetLot = sim.LotCurrent;

                    // For example, with kStayOnLotTime 2 and a lot picked at hour 10, a call at
                    // hour 12.5 gives 2.5 > 2 and a new lot is chosen.
                    if (SimClock.ElapsedTime(TimeUnit.Hours) - mTimePickedLot > kStayOnLotTime)
                    {
                        targetLot = GetRandomHighCelebrityLevelLot();

                        // The old queue is cleared so the trip to the new lot is not left waiting
                        // behind earlier actions.
                        sim.InteractionQueue.CancelAllInteractions();

                        InteractionInstance goToLot = null;
                        // Community and residential lots use different go-to interactions, both at
                        // CriticalNPCBehavior priority.
                        if (targetLot.IsCommunityLot)
                        {
                            goToLot = GoToCommunityLot.Singleton.CreateInstance(
                                targetLot,
                                sim,
                                new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior),
                                true,
                                false);
                        }
                        else
                        {
                            goToLot = GoToLot.Singleton.CreateInstance(
                                targetLot,
                                sim,
                                new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior),
                                true,
                                false);
                        }

                        sim.InteractionQueue.AddAfterCheckingForDuplicates(goToLot);
                        // After a new lot is picked, targetLot is the destination, so the scan
                        // below looks at Sims there even before this Sim arrives.
                        UpdateFulfillingLot(targetLot.LotId);

                        mTimePickedLot = SimClock.ElapsedTime(TimeUnit.Hours);
                    }

                    if (targetLot.GetSimsCount() > 0)
                    {
                        IEnumerable<Sim> simsOnLot = targetLot.GetSims();

                        List<Sim> candidateTargets = new List<Sim>();

                        foreach (Sim sims in simsOnLot)
                        {
                            ulong candidateSimDescriptionId = sims.SimDescription.SimDescriptionId;

                            // Candidates must be celebrities, must not be the Sim last chosen, and
                            // must not be this paparazzo itself.
                            if (sims.SimDescription.IsCelebrity &&
                                candidateSimDescriptionId != mFollowingSimId &&
                                candidateSimDescriptionId != mSim.SimDescriptionId)
                            {
                                candidateTargets.Add(sims); // Get acceptable targets on the lot.
                            }
                        }

                        if (candidateTargets.Count > 0)
                        {
                            // Celebrity levels serve as weights, so a higher-level celebrity on
                            // the lot is more likely to be picked, and a level-0 celebrity gets no
                            // weight.
                            List<int> levels = new List<int>();

                            foreach (Sim candidate in candidateTargets)
                            {
                                levels.Add((int)candidate.SimDescription.CelebrityManager.Level);
                            }

                            int index = 0;
                            Sim pickedSim = RandomUtil.GetWeightedRandomObjectFromList<Sim>(levels, candidateTargets, out index);
                            
                            // Passing false selects the normal follow time range and skips the
                            // called-over notification in FollowCelebrity.Run.
                            StartFollowingSim(pickedSim, false);
                        }
                    }
                }
            }   
        }

        /// <summary>
        /// Lets the role send its Sim to lots other than the one it started on.
        /// </summary>
        public override bool AllowToGoToOtherLots()
        {
            return true;
        }

        protected override void EndRole()
        {
            Sim sim = mSim.CreatedSim;
            if (sim != null)
            {
                // Removes the interaction added by StartRole and RestoreRoleOnLoad before the base
                // class ends the role.
                sim.RemoveInteractionByType(CallOverPaparazzi.Singleton);
            }

            base.EndRole();
        }

        /// <summary>
        /// Predicate given to AddNext in StartFollowingSim; it returns false only when a
        /// FollowCelebrity is compared with a GoToLot or GoToCommunityLot, and true in all other
        /// cases.
        /// </summary>
        private bool ShouldPrecede(InteractionInstance instanceA, InteractionInstance instanceB)
        {
            if (instanceA is FollowCelebrity)
            {
                // Versioning issue:  before the interactions would repeat if HandleQueueConflict was overriden.  If this occurs too much problems occur.
                if (instanceB is GoToCommunityLot || instanceB is GoToLot)
                {
                    return false;
                }
            }

            return true;
        }

        public override string TooltipTitleKey
        {
            get 
            {
                return "Gameplay/Roles/RolePaparazzi:Paparazzi"; 
            }
        }

        public override string CareerTitleKey
        {
            get 
            {
                return "Gameplay/Roles/RolePaparazzi:PaparazziCareerTitle"; 
            }
        }

        /// <summary>
        /// Forces the role to drop its current follow and choose both a lot and a celebrity again.
        /// </summary>
        public void FindNewLot()
        {
            Sim sim = mSim.CreatedSim;

            if (sim != null && sim.CurrentInteraction is FollowCelebrity)
            {
                sim.InteractionQueue.CancelAllInteractions();
                // Sleeping for zero ticks yields once so the cancellation can be processed before
                // SimulateRole checks the current interaction.
                Simulator.Sleep(0);
            }

            // Zeroing the pick time makes the elapsed-hours test in SimulateRole pass, so a new
            // lot is chosen.
            mTimePickedLot = 0;

            ResetSimToFollow();
            SimulateRole(0); // Trigger role to find a new lot next tick as well as new sim to follow.
        }

        public void ResetSimToFollow()
        {
            mFollowingSimId = 0;
        }

        public static bool IsSimPaparazzi(Sim sim)
        {
            // A null Sim counts as not a paparazzo, so callers can pass Sims that may be missing.
            if (sim == null)
                return false;

            return sim.SimDescription.AssignedRole is RolePaparazzi;
        }

        public void StartFollowingSim(Sim simToFollow, bool calledToFollow)
        {
            if (simToFollow != null)
            {
                // The id is stored even when this role's Sim is not instantiated, so that
                // celebrity is still skipped by later scans.
                mFollowingSimId = simToFollow.SimDescription.SimDescriptionId;
                Sim sim = mSim.CreatedSim;

                if (sim != null)
                {
                    // The shared Definition always builds a FollowCelebrity, which makes the
                    // as-cast produce a usable instance.
                    FollowCelebrity followCelebrity = FollowCelebrity.Singleton.CreateInstance(
                        simToFollow,
                        sim,
                        new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior),
                        true,
                        false) as FollowCelebrity;

                    followCelebrity.CalledToFollow = calledToFollow;
                    sim.InteractionQueue.AddNext(followCelebrity, ShouldPrecede);
                    // The celebrity's current lot, not the paparazzo's, is recorded as the lot the
                    // role is fulfilling.
                    UpdateFulfillingLot(simToFollow.LotCurrent.LotId);
                }
            }
        }

        /// <summary>
        /// Scores every lot in the world and returns one at random, weighted by score, so lots with
        /// more or higher-level celebrities are favored.
        /// </summary>
        private Lot GetRandomHighCelebrityLevelLot()
        {
            float totalScore = 0;
            
            List<float> scores = new List<float>();
            List<Lot> objects = new List<Lot>();

            foreach (Lot lot in LotManager.AllLots)
            {
                scores.Add(CalculateLotCelebrityLevel(lot));
                objects.Add(lot);
            }

            Lot selectedLot = RandomUtil.GetWeightedRandomObjectFromList<Lot>(scores, objects, out totalScore);

            return selectedLot;
        }

        /// <summary>
        /// Sums celebrity levels on the lot; on community lots, non-celebrities add
        /// kRegularSimCelebrityLevel and the total is doubled. A community lot with one level-3
        /// celebrity and two other Sims gives (3 + 0.1 + 0.1) × 2 = 6.4; a residential lot with the
        /// same Sims gives 3.
        /// </summary>
        private float CalculateLotCelebrityLevel(Lot lot)
        {
            float score = 0;

            IEnumerable<Sim> sims = lot.GetSims();

            foreach (Sim sim in sims)
            {
                // Each paparazzo on the lot, including the calling Sim on its own lot, rolls
                // kPaparazziExclusionChance out of 100 to zero the whole score; with two paparazzi
                // at 50, the lot is dropped 75% of the time.
                if (IsSimPaparazzi(sim) && RandomUtil.RandomChance(kPaparazziExclusionChance))
                {
                    return 0;
                }

                if (sim.SimDescription.IsCelebrity)
                {
                    score += (float)sim.SimDescription.CelebrityManager.Level;
                }
                else if (lot.IsCommunityLot)
                {
                    score += kRegularSimCelebrityLevel;
                }
            }

            if (lot.IsCommunityLot)
            {
                score *= kCommunityLotCelebrityLevelModifier;
            }

            return score;
        }

        /// <summary>
        /// Once this interaction is started, the paparazzi sim will follow the celebrity sim
        /// for a specified amount of time.
        /// </summary>
        public sealed class FollowCelebrity : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Definition that StartFollowingSim uses to create each follow instance.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            [Tunable]
            [TunableComment("How long a paparazzi will follow the celebrity in sim minutes.")]
            public static float[] kFollowCelebrityTimeRange = new float[] { 30f, 45f };

            [Tunable]
            [TunableComment("How long a paparazzi will follow the celebrity in sim minutes if pushed from the CallOverPaparazzi interaction.")]
            public static float[] kFollowCelebrityTimeRangeIfCalled = new float[] { 15f, 20f };
          
            [Tunable]
            [TunableComment("Range away from a celebrity that the paparazzi should route before playing their idles.")]
            public static float[] kFollowCelebrityRouteRange = new float[] { 2f, 7f };

            [Tunable]
            [TunableComment("Range that a paparazzi will route closer to the celebrity if the celebrity goes out of this range.")]
            public static float kRefollowCelebrityRange = 10f;

            [Tunable]
            [TunableComment("Time in sim minutes that the paparazzi will check if they should route closer to the sim or reorient themselves.")]
            public static float kPaparazziRouteCheckTime = 1f;

            /// <summary>
            /// Indexed in IdleChoice order: loop idle is the most likely pick and writing notes the
            /// least likely.
            /// </summary>
            [Tunable]
            [TunableComment("Weights of paparazzi doing {loop idle, photograph, write notes}.")]
            public static float[] kIdleWeights = new float[] { 3f, 2f, 1f };

            /// <summary>
            /// Both bounds are 10, so each follow that starts in view grants exactly 10 points.
            /// </summary>
            [Tunable]
            [TunableComment("Range of celebrity points gained when a paparazzi starts following the sim.")]
            public static int[] kCelebrityPointsRange = new int[] { 10, 10 };

            [Tunable]
            [TunableComment("Range paparazzi should wander after reaching a sim.")]
            public static float[] kPaparazziWanderRange = new float[] { 1f, 2f };
            
            [Tunable]
            [TunableComment("Range of ticks a sim should sleep if they can't route close enough to the celebrity.  Used when paparazzi are waiting outside the house for the sim.")]
            public static int[] kPaparazziFailedIdleTicks = new int[] { 250, 750 };

            /// <summary>
            /// The zero weight means no photographs are taken while the celebrity is in a rabbit
            /// hole.
            /// </summary>
            [Tunable]
            [TunableComment("Weights of paparazzi doing {loop idle, photograph, write notes} while outside of a rabbithole.")]
            public static float[] kRabbitholeIdleWeights = new float[] { 3f, 0f, 1f };

            [Tunable]
            [TunableComment("Range paparazzi should wander after reaching a rabbit hole that a sim is in.")]
            public static float[] kPaparazziRabbitholeWanderRange = new float[] { 0f, 2f };

            /// <summary>
            /// Follow length in Sim minutes, drawn once in Run and compared with the loop lifetime
            /// in the callback.
            /// </summary>
            private float mLoopTime;
            public bool CalledToFollow = false;
            /// <summary>
            /// Placement object that FindGoodLocation needs; it is created in Run, put in the world
            /// only while a route is planned, and destroyed in Cleanup.
            /// </summary>
            private SocialJigOnePerson mJig;
            /// <summary>
            /// True while a paparazzi state-machine animation is playing, so it is ended with
            /// "Exit" before the next action or the exit from Run.
            /// </summary>
            private bool mAnimating;

            private sealed class Definition : InteractionDefinition<Sim, Sim, FollowCelebrity>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only a paparazzo may run this interaction, and only against a celebrity.
                    return IsSimPaparazzi(a) && target.SimDescription.IsCelebrity;
                }
            }

            protected override bool Run()
            {
                mJig = GlobalFunctions.CreateObjectOutOfWorld(
                         "SocialJigOnePerson") as SocialJigOnePerson;

                mJig.SetHiddenFlags(HiddenFlags.IconOnly);

                // If the Sim cannot get close, it waits near the spot for 250 to 750 ticks and
                // gives up before StandardEntry; mFollowingSimId stays set, so SimulateRole will
                // not pick the same celebrity next time.
                if (RouteCloseToSim() == false)
                {
                    Actor.Wander(kPaparazziWanderRange[0], kPaparazziWanderRange[1], false, RouteDistancePreference.NoPreference, false);
                    Actor.LoopIdle();
                    uint sleepTicks = (uint)RandomUtil.GetInt(kPaparazziFailedIdleTicks[0], kPaparazziFailedIdleTicks[1]);
                    Simulator.Sleep(sleepTicks);
                    return false;
                }

                StandardEntry();
                BeginCommodityUpdates();

                // Points and the limelight buff are granted only once per run, at the start, and
                // only if the celebrity is visible and not in a rabbit hole.
                if (Actor.CanSeeObject(Target) && Target.SimInRabbitHolePosture == false)
                {
                    uint pointsGain = (uint)RandomUtil.GetInt(kCelebrityPointsRange[0], kCelebrityPointsRange[1]);
                    Target.CelebrityManager.AddPoints(pointsGain);
                    Target.BuffManager.AddElement(BuffNames.InTheLimelight, Origin.FromPaparazzi);
                }

                float minLoopTime = kFollowCelebrityTimeRange[0];
                float maxLoopTime = kFollowCelebrityTimeRange[1];

                // A called-over follow is shorter (15 to 20 minutes), notifies the player, and
                // counts toward the celebrity's call-over total.
                if (CalledToFollow)
                {
                    minLoopTime = kFollowCelebrityTimeRangeIfCalled[0];
                    maxLoopTime = kFollowCelebrityTimeRangeIfCalled[1];

                    Target.ShowTNSIfSelectable(TNSNames.CallOverPaparazziSuccess, Actor, Target, new object[] { Target });
                    CelebrityManager celebrityManager = Target.CelebrityManager;

                    if (celebrityManager != null)
                        celebrityManager.IncrementCallOverPaparazziCount();
                }

                mLoopTime = RandomUtil.GetFloat(minLoopTime, maxLoopTime);

                // DoLoop invokes PaparazziLoopCallback about every kPaparazziRouteCheckTime Sim
                // minutes until an exit reason is added.
                bool success = base.DoLoop(ExitReason.Default, PaparazziLoopCallback, mCurrentStateMachine, kPaparazziRouteCheckTime);

                if (mAnimating)
                {
                    AnimateSim("Exit");
                    mAnimating = false;
                }

                EndCommodityUpdates(success);
                StandardExit();

                return success;
            }

            public void PaparazziLoopCallback(StateMachineClient smc, LoopData ld)
            {
                // Ends the previous photo or note animation so each tick starts its action from
                // standing.
                if (mAnimating)
                {
                    AnimateSim("Exit");
                    mAnimating = false;
                }

                // The follow ends when its time is up or the celebrity leaves the lot; clearing
                // the id lets SimulateRole choose any celebrity, including this one, later.
                if (ld.mLifeTime > mLoopTime || Actor.LotCurrent != Target.LotCurrent)
                {
                    RolePaparazzi paparazziRole = Actor.SimDescription.AssignedRole as RolePaparazzi;
                    if (paparazziRole != null)
                    {
                        paparazziRole.ResetSimToFollow();
                    }

                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                // Squared distances are compared, so a range of 10 becomes 100; a celebrity 12
                // away gives 144 > 100 and triggers a new route.
                if (Actor.CanSeeObject(Target) == false ||
                    Actor.GetDistanceToObjectSquared(Target) > kRefollowCelebrityRange * kRefollowCelebrityRange)
                {
                    // A failed re-route ends the follow without resetting mFollowingSimId.
                    if (RouteCloseToSim() == false)
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                        return;
                    }
                }

                IdleChoice idleChoice = (IdleChoice)RandomUtil.GetWeightedIndex(kIdleWeights);

                float minWander = kPaparazziWanderRange[0];
                float maxWander = kPaparazziWanderRange[1];

                // When the celebrity is in a rabbit hole, the first roll is replaced by one using
                // the rabbit-hole weights and wander range.
                if (Target.RabbitHoleCurrent != null)
                {
                    idleChoice = (IdleChoice)RandomUtil.GetWeightedIndex(kRabbitholeIdleWeights);
                    minWander = kPaparazziRabbitholeWanderRange[0];
                    maxWander = kPaparazziRabbitholeWanderRange[1];
                }

                Actor.Wander(minWander, maxWander, false, RouteDistancePreference.NoPreference, false);
                // The Sim wanders a little, then turns toward the celebrity so its idles face the
                // target.
                Actor.RouteTurnToFace(Target.Position);

                switch (idleChoice)
                {
                    case IdleChoice.LoopIdle:
                        Actor.LoopIdle();
                        break;
                    case IdleChoice.Photograph:
                        EnterStateMachine("paparazzi", "Enter", "x");
                        AnimateSim("PaparazziLoopPhoto");
                        // Only the photo action counts as photographing the celebrity.
                        Target.CelebrityManager.IncrementNumberOfTimesPhotographed();
                        mAnimating = true;
                        break;
                    case IdleChoice.WriteNotes:
                        EnterStateMachine("paparazzi", "Enter", "x");
                        AnimateSim("PaparazziLoopWrite");
                        mAnimating = true;
                        break;
                    default:
                        break;
                }
            }

            private bool RouteCloseToSim()
            {
                mJig.AddToWorld();
                Vector3 pos = Target.Position;
                Vector3 fwd = Target.ForwardVector;

                // For a celebrity in a rabbit hole, a random entry slot of that rabbit hole is
                // used as the goal instead of the celebrity's hidden position.
                if (Target.RabbitHoleCurrent != null)
                {
                    List<Slot> slots = Target.RabbitHoleCurrent.EnterSlots;
                    Slot slot = RandomUtil.GetRandomObjectFromList<Slot>(slots);
                    pos = Target.RabbitHoleCurrent.GetPositionOfSlot(slot);
                }

                World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(pos);

                fglParams.StartPosition = pos;
                // Restricting the search to the celebrity's room keeps the chosen spot from being
                // placed through a wall, such as outside a house.
                fglParams.RequiredRoomID = Target.RoomId;
                fglParams.PlacementCheckFunc = IsValidPaparazziPosition;

                bool success = false;

                if (GlobalFunctions.FindGoodLocation(mJig, fglParams, out pos, out fwd))
                {
                    Route route = Actor.CreateRoute();

                    route.PlanToPoint(pos);
                    // With DoRouteFail off, a failed route does not play the route-failure
                    // reaction; the false result is handled by the caller.
                    route.DoRouteFail = false;

                    success = Actor.DoRoute(route);
                }

                if (success)
                {
                    Actor.RouteTurnToFace(pos);
                }

                // The jig leaves the world whether or not the route succeeded, so it is only
                // present during this search.
                mJig.RemoveFromWorld();

                return success;
            }

            private bool IsValidPaparazziPosition(float posX, float posY, float posZ, float absAngle)
            {
                Vector3 pos = new Vector3(posX, posY, posZ);
                // Rejects spots on platforms; the angle argument is not used.
                return World.IsOnPlatform(pos) == false;
            }

            public override void Cleanup()
            {
                base.Cleanup();

                // The null check covers interactions that are cleaned up without having created
                // the jig.
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
            }

            /// <summary>
            /// Value order must match the index order of kIdleWeights and kRabbitholeIdleWeights.
            /// </summary>
            public enum IdleChoice : short
            {
                LoopIdle,
                Photograph,
                WriteNotes
            }
        }
    }
}
