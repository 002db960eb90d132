/*
 * Trains a toddler's LearnToWalk skill by having an adult repeatedly step the toddler toward them,
 * catching it or letting it fall. Run has two ways in. If the actor's posture container is not the
 * toddler, it tries to place a hidden two-person jig in front of a standing toddler and route the
 * adult there, pushing the toddler's B-side social when the adult gets close. If that fails short
 * of an exit, it requeues itself with a precondition to carry the child. If the actor's posture
 * container is the toddler, the PutDownChild base Run is used instead. After entry, a hand-written
 * step loop runs until LeveledUp adds MaxSkillPointsReached or another exit reason appears. The
 * exit then carries the toddler or leaves it standing, and may start crying. Animation events
 * drive a Plant Sim walking effect, and Cleanup tears down everything Run registered.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Vector3 = Sims3.SimIFace.Vector3;
using Matrix44 = Sims3.SimIFace.Matrix44;

namespace Sims3.Gameplay.ActorSystems.Children
{
    internal sealed class TeachToWalk : PutDownChild, ISkillCallbackUser, IPopCaneAndUmbrellaPostureOnInteractionRouteEnd, IPopCanePostureOnInteractionRouteEnd
    {
        /// <summary>
        /// Creates the jig only once, so a requeued run reuses it. The jig starts out of the world
        /// and is placed only when Run finds a valid spot.
        /// </summary>
        protected override void CreateJig()
        {
            if (this.SocialJig == null)
            {
                SocialJigTwoPerson socialJigTwoPerson = GlobalFunctions.CreateObjectOutOfWorld("TeachToWalkJig") as SocialJigTwoPerson;
                socialJigTwoPerson.RegisterParticipants(this.Actor, this.Target);
                this.SocialJig = socialJigTwoPerson;
            }
        }

        /// <summary>
        /// Fires once, when the adult's remaining route is under kBRouteTriggerDistance. It queues
        /// the toddler's B-side interaction, linked back to this one and sharing the same jig.
        /// </summary>
        private void StartToddlerRouteCallback(Route r, RouteEvent re)
        {
            SocialInteractionB socialInteractionB = this.mSocialToPushToTarget.CreateInstance(this.Actor, this.Target, base.GetPriority(), false, base.CancellableByPlayer) as SocialInteractionB;
            socialInteractionB.LinkedInteractionInstance = null;
            socialInteractionB.LinkedInteractionInstance = this;
            socialInteractionB.SocialJig = this.SocialJig;
            this.Target.InteractionQueue.Add(socialInteractionB);
        }

        private bool StartToddlerRouteCallbackCondition(Route r, RouteEvent re)
        {
            return re.DistanceRemaining < TeachToWalk.kBRouteTriggerDistance;
        }

        /// <summary>
        /// Only Plant Sim toddlers get the effect. Any effect still present is stopped and disposed
        /// first, so only one is attached at a time.
        /// </summary>
        private void StartWalking(SimIFace.StateMachineClient smc, SimIFace.IEvent evt)
        {
            if (this.Target.SimDescription.IsPlantSim)
            {
                if (this.mPlantSimBabyWalkingVFX != null)
                {
                    this.mPlantSimBabyWalkingVFX.Stop();
                    this.mPlantSimBabyWalkingVFX.Dispose();
                }
                this.mPlantSimBabyWalkingVFX = SimIFace.VisualEffect.Create("ep9PlantSimWalkingToddler_main");
                this.mPlantSimBabyWalkingVFX.ParentTo(this.Target, Sim.FXJoints.Pelvis);
                this.mPlantSimBabyWalkingVFX.Start(SimIFace.VisualEffect.TransitionType.SoftTransition);
            }
        }

        /// <summary>
        /// Runs on the stop event for any toddler. It is harmless when no effect exists because of
        /// the null check.
        /// </summary>
        private void StopWalking(SimIFace.StateMachineClient smc, SimIFace.IEvent evt)
        {
            if (this.mPlantSimBabyWalkingVFX != null)
            {
                this.mPlantSimBabyWalkingVFX.Stop(SimIFace.VisualEffect.TransitionType.SoftTransition);
                this.mPlantSimBabyWalkingVFX.Dispose();
                this.mPlantSimBabyWalkingVFX = null;
            }
        }

        protected override bool Run()
        {
            // Builds the B-side definition pushed onto the toddler by StartToddlerRouteCallback,
            // with a name localized for the toddler's sex.
            this.mSocialToPushToTarget = new SocialInteractionB.NoAgeCheckDefinition(ChildUtils.Localize(this.Target.IsFemale, "LearnToWalk", new object[0]), false);
            this.CreateJig();
            bool reachedJig = false;
            if (this.Actor.Posture.Container != this.Target)
            {
                reachedJig = false;
                // The jig placement is tried only for a standing toddler; otherwise reachedJig
                // stays false and the carry fallback below is used.
                if (this.Target.Posture.Satisfies(CommodityKind.Standing, null))
                {
                    // Proposes a jig 0.7 m in front of the toddler, facing back toward it. For a
                    // toddler at the origin facing +X, the jig sits at (0.7, 0, 0) facing -X.
                    Vector3 position = this.Target.Position + this.Target.ForwardVector * 0.7f;
                    Vector3 toTarget = this.Target.Position - position;
                    Vector3 forward = toTarget.Normalize();
                    Vector3 idealPosition = position;
                    // The room search may move the jig. The spot is kept only if it moved less
                    // than kMaxDistanceToCrawlToJig, compared squared: 4 m gives a limit of 16.
                    if (GlobalFunctions.FindGoodLocationInSameRoom(this.SocialJig, ref position, ref forward, true) && (idealPosition - position).LengthSqr() < kMaxDistanceToCrawlToJig * kMaxDistanceToCrawlToJig)
                    {
                        this.SocialJig.SetPosition(position);
                        this.SocialJig.SetForward(forward);
                        this.SocialJig.SetHiddenFlags(HiddenFlags.Model);
                        this.SocialJig.AddToWorld();
                        // Marks the adult as initiator of a synchronized pair with the toddler,
                        // starting at the Started level. Later steps raise the level to Routed and
                        // then Committed.
                        this.Actor.SynchronizationRole = Sim.SyncRole.Initiator;
                        this.Actor.SynchronizationTarget = this.Target;
                        this.Actor.SynchronizationLevel = Sim.SyncLevel.Started;
                        Route route = this.SocialJig.RouteToJigA(this.Actor);
                        route.DoRouteFail = false;
                        route.RegisterCallback(new RouteCallback(this.StartToddlerRouteCallback), RouteCallbackType.TriggerOnce, new RouteCallbackCondition(this.StartToddlerRouteCallbackCondition));
                        // A failed route ends the interaction outright rather than falling back to
                        // carrying.
                        if (!this.Actor.DoRoute(route))
                        {
                            return false;
                        }
                        this.Actor.LoopIdle();
                        this.Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                        base.SetInitialRouteComplete();
                        // Waits up to 30 for the toddler to reach Routed. A timeout here falls
                        // through to the carry fallback, but a Committed timeout of up to 15 ends
                        // the interaction.
                        if (this.Actor.WaitForSynchronizationLevelWithSim(this.Target, Sim.SyncLevel.Routed, 30f))
                        {
                            this.Actor.LoopIdle();
                            this.Actor.SynchronizationLevel = Sim.SyncLevel.Committed;
                            if (!this.Actor.WaitForSynchronizationLevelWithSim(this.Target, Sim.SyncLevel.Committed, 15f))
                            {
                                return false;
                            }
                            reachedJig = true;
                        }
                    }
                }
                // Without the jig, the interaction requeues itself as a continuation that needs
                // the adult carrying the target. This happens only when the actor has no exit
                // reason and, if a linked B-side exists, neither does the toddler.
                if (!reachedJig && this.Actor.HasNoExitReason() && (this.LinkedInteractionInstance == null || this.Target.HasNoExitReason()))
                {
                    PosturePreconditionSetData posturePreconditionSetData = new PosturePreconditionSetData(CommodityKind.CarryingChild, 1f);
                    posturePreconditionSetData.AddCheck(CommodityKind.IsTarget);
                    PosturePreconditionOptionsData posturePreconditionOptionsData = new PosturePreconditionOptionsData();
                    posturePreconditionOptionsData.AddOption(posturePreconditionSetData);
                    this.PosturePreconditions = new PreconditionOptions(posturePreconditionOptionsData);
                    this.Actor.InteractionQueue.PushAsContinuation(this, false);
                    return true;
                }
            }
            else if (!base.Run())
            {
                return false;
            }
            // Whichever entry path ran, a pending exit reason on either Sim ends the interaction
            // before any skill setup.
            if (this.Actor.HasExitReason() || this.Target.HasExitReason())
            {
                return false;
            }
            // Paired with StandardExit at the end of Run.
            base.StandardEntry(false);
            this.Actor.CheckAndAddDislikesChildrenBuff(this.Target);
            this.Actor.LookAtManager.SetInteractionLookAtThreshold(TeachToWalk.kLookAtThresholdAdult);
            this.Target.LookAtManager.SetInteractionLookAtThreshold(TeachToWalk.kLookAtThresholdToddler);
            base.EnterStateMachine("TeachToWalk", "EnterStanding", "x", "y");
            // Same setup as the talk interaction: cache the points for the next level and register
            // LeveledUp, which Cleanup later unregisters.
            this.mLearnToWalk = (this.Target.SkillManager.AddElement(SkillNames.LearnToWalk) as ToddlerSkill);
            this.mPointsForLevelUp = this.mLearnToWalk.PointsForNextLevel[0];
            this.mLearnToWalk.RegisterForSkillLevelUpEvent(new Skill.SkillLevelUpCallback(this.LeveledUp), this);
            // Animation events 101 and 102 drive the start and stop of the Plant Sim walking
            // effect for as long as the state machine runs.
            base.AddPersistentSynchronousScriptEventHandler(101U, new SacsEventHandler(this.StartWalking));
            base.AddPersistentSynchronousScriptEventHandler(102U, new SacsEventHandler(this.StopWalking));
            base.BeginCommodityUpdates();
            this.mSocialMotive = this.Target.CurrentInteraction.AddMotiveDelta(CommodityKind.Social, TeachToWalk.kSocialChange);
            this.Target.SocialComponent.AddRelationshipUpdate(this.Actor, TeachToWalk.kRelationshipSTC, TeachToWalk.kRelationshipDeltaSTC, TeachToWalk.kRelationshipDeltaLTR);
            // Base kSkillGainPerSimMinute (10), multiplied by each trait multiplier the adult has.
            float skillGainRate = (float)TeachToWalk.kSkillGainPerSimMinute;
            if (this.Actor.HasTrait(TraitNames.FamilyOriented))
            {
                skillGainRate *= TraitTuning.FamilyOrientedTraitTeachToWalkMultiplier;
            }
            if (this.Actor.HasTrait(TraitNames.SuperNanny))
            {
                skillGainRate *= Daycare.kSuperNannyTeachToWalkSkillGainMultiplier;
            }
            bool inDaycare = DaycareSituation.IsChildInDaycareSituationWithDaycareProvider(this.Target, this.Actor);
            this.mLearnToWalk.StartSkillGain(skillGainRate, inDaycare);
            // These flags carry the outcome of the last step cycle into the exit logic below.
            bool rejected = false;
            bool caught = false;
            bool autonomous = false;
            bool fell = false;
            // If the skill levelled up or another default exit arrived during entry, the whole
            // step sequence is skipped.
            if (!this.Actor.HasExitReason(ExitReason.MaxSkillPointsReached | ExitReason.Default))
            {
                base.AnimateJoinSims("Start");
                // A low-mood toddler plays Reject. The rejected and fell flags let the exit choose
                // kCryAfterReject over kCryAfterFallAndExit.
                if (this.Target.MoodManager.MoodValue < TeachToWalk.kTeachToWalkToddlerMinimumMood)
                {
                    this.Actor.AddExitReason(ExitReason.CanceledByScript);
                    this.Target.AddExitReason(ExitReason.MoodFailure);
                    base.AnimateSim("Reject");
                    rejected = true;
                    fell = true;
                }
                SocialInteractionB socialInteractionB = this.Target.CurrentInteraction as SocialInteractionB;
                if (socialInteractionB != null)
                {
                    socialInteractionB.StressExit = true;
                }
                // Starting transforms are saved so each cycle that ends in a catch can put both
                // Sims back where they began.
                Matrix44 transform = this.Actor.Transform;
                Matrix44 transform2 = this.Target.Transform;
                // One cycle is StepTogether, AdultStepBack, then Fall or Catch, then Start again.
                // Exit reasons are checked between steps so an exit ends the cycle mid-way.
                while (!this.Actor.HasExitReason(ExitReason.MaxSkillPointsReached | ExitReason.Default))
                {
                    this.Actor.CheckAndAddDislikesChildrenBuff(this.Target);
                    base.AnimateSim("StepTogether");
                    if (this.Actor.HasExitReason())
                    {
                        break;
                    }
                    base.AnimateSim("AdultStepBack");
                    if (this.Actor.HasExitReason())
                    {
                        break;
                    }
                    // The fall chance shrinks linearly with progress. With kMaxChanceToFall 50, a
                    // toddler with no points gets 50 and one halfway to the level gets 25. At game
                    // speeds above 1 the toddler is always caught.
                    float chance = TeachToWalk.kMaxChanceToFall * (1f - this.mLearnToWalk.SkillPoints / this.mPointsForLevelUp);
                    if (GameUtils.GetGameTimeScale() <= 1f && RandomUtil.RandomChance(chance))
                    {
                        base.AnimateJoinSims("Fall");
                        fell = true;
                    }
                    else
                    {
                        base.AnimateJoinSims("Catch");
                        caught = true;
                    }
                    // Set after the first Fall or Catch. If no cycle gets that far, Run returns
                    // false.
                    autonomous = true;
                    if (this.Actor.HasExitReason())
                    {
                        break;
                    }
                    base.AnimateSim("Start");
                    // After a fall the Sims are left where the animation put them; after a catch
                    // they are reset to the saved transforms.
                    if (!fell)
                    {
                        this.Actor.Transform = transform;
                        this.Target.Transform = transform2;
                    }
                    // Cleared once a cycle completes, so after the loop the flags describe only a
                    // cycle that was cut short.
                    caught = false;
                    fell = false;
                    // The loop is hand-written, so fun and stress exits are checked here each
                    // cycle. FunSuccess is added when the interaction is not providing fun,
                    // FunFailure when it is.
                    if (base.InteractionObjectPair.Tuning != null)
                    {
                        Tradeoff tradeoff = base.InteractionObjectPair.Tuning.mTradeoff;
                        if (base.DoFunExit())
                        {
                            bool notProvidingFun = !base.IsInteractionProvidingSatiableMotive(CommodityKind.Fun);
                            if (this.Actor.Motives.FunExitCheck(this, notProvidingFun, base.Autonomous))
                            {
                                ExitReason exitReason = (!notProvidingFun) ? ExitReason.FunFailure : ExitReason.FunSuccess;
                                this.Actor.AddExitReason(exitReason);
                            }
                        }
                        if (base.DoStressExit())
                        {
                            this.Actor.AddExitReason(ExitReason.MoodFailure);
                        }
                    }
                }
            }
            base.PostLoop();
            this.mLearnToWalk.StopSkillGain();
            this.RemoveSocialMotiveDelta();
            if (this.Target != null && this.Target.SocialComponent != null)
            {
                this.Target.SocialComponent.RemoveRelationshipUpdate(this.Actor);
            }
            base.EndCommodityUpdates(autonomous);
            // A level-up forces a caught ending. A fallen toddler first plays Start, Catch plays
            // if it was not already caught, and the exit then carries the child.
            bool maxedOut = this.Actor.HasExitReason(ExitReason.MaxSkillPointsReached);
            if (maxedOut)
            {
                if (inDaycare)
                {
                    this.mLearnToWalk.PlayStingAndShowLevelUpText();
                }
                if (fell)
                {
                    base.AnimateSim("Start");
                }
                if (!caught)
                {
                    base.AnimateSim("Catch");
                }
                caught = true;
            }
            // A caught toddler ends in the adult's arms via CarryChild; otherwise both Sims exit
            // standing.
            if (caught)
            {
                base.AnimateSim("ExitCarrying");
                ChildUtils.CarryChild(this.Actor, this.Target, false);
            }
            else
            {
                base.AnimateJoinSims("ExitStanding");
            }
            // Crying is considered only after a fall, with separate tunables for a rejection and
            // for a fall at exit. With the defaults, a fall at exit cries and a rejection does
            // not.
            bool shouldCry = false;
            if (fell)
            {
                if (rejected)
                {
                    shouldCry = TeachToWalk.kCryAfterReject;
                }
                else
                {
                    shouldCry = TeachToWalk.kCryAfterFallAndExit;
                }
            }
            if (shouldCry)
            {
                TimedCry.StartCrying(this.Target, "CryAfterWalkFall", Sim.ToddlerWalkFallCryMinutes, IdleManager.CryingReasons.Fell);
            }
            this.Actor.CheckAndAddDislikesChildrenBuff(this.Target);
            base.StandardExit(false, false);
            // Succeeds only if the carried-child finish succeeds and at least one step cycle
            // reached its Fall or Catch.
            return ChildUtils.FinishInteractionWithCarriedChild(this) && autonomous;
        }

        private void Snap(Sim sim, Slot slot)
        {
            sim.SetPosition(this.SocialJig.GetPositionOfSlot(slot));
            sim.SetForward(this.SocialJig.GetForwardOfSlot(slot));
        }

        /// <summary>
        /// Any level-up ends the step loop in Run through this exit reason.
        /// </summary>
        private void LeveledUp(int skillLevel)
        {
            this.Actor.AddExitReason(ExitReason.MaxSkillPointsReached);
        }

        /// <summary>
        /// Undoes the delta, relationship update, skill callback and walking effect. Each step is
        /// guarded because Run may have stopped before setting it up.
        /// </summary>
        public override void Cleanup()
        {
            this.RemoveSocialMotiveDelta();
            if (this.Target != null && this.Target.SocialComponent != null)
            {
                this.Target.SocialComponent.RemoveRelationshipUpdate(this.Actor);
            }
            if (this.mLearnToWalk != null)
            {
                this.mLearnToWalk.UnRegisterForSkillLevelUpEvent(new Skill.SkillLevelUpCallback(this.LeveledUp), this);
            }
            if (this.mPlantSimBabyWalkingVFX != null)
            {
                this.mPlantSimBabyWalkingVFX.Stop(SimIFace.VisualEffect.TransitionType.SoftTransition);
                this.mPlantSimBabyWalkingVFX.Dispose();
                this.mPlantSimBabyWalkingVFX = null;
            }
            base.Cleanup();
        }

        /// <summary>
        /// Safe to call twice: nulling the field makes the Cleanup call after Run a no-op. If the
        /// toddler has no current interaction, the field is left set.
        /// </summary>
        private void RemoveSocialMotiveDelta()
        {
            if (this.mSocialMotive != null && this.Target != null && this.Target.CurrentInteraction != null)
            {
                this.Target.CurrentInteraction.RemoveMotiveDelta(this.mSocialMotive);
                this.mSocialMotive = null;
            }
        }

        /// <summary>
        /// Gives the skill system a new delegate to the same LeveledUp method Run registers.
        /// </summary>
        public Skill.SkillLevelUpCallback GetSkillCallback()
        {
            return new Skill.SkillLevelUpCallback(this.LeveledUp);
        }

        /// <summary>
        /// Base skill gain per Sim minute, before trait multipliers.
        /// </summary>
        [Tunable]
        private static int kSkillGainPerSimMinute = 10;
        [Tunable]
        [TunableComment("Minimum mood the toddler must have to accept the interaction.")]
        private static float kTeachToWalkToddlerMinimumMood = -20f;
        [TunableComment("Should the toddler cry after rejecting the interaction?")]
        [Tunable]
        private static bool kCryAfterReject = false;
        [TunableComment("Should the toddler cry after falling if the interaction exits?")]
        [Tunable]
        private static bool kCryAfterFallAndExit = true;
        [TunableComment("What chance the toddler has of falling when just starting to learn.")]
        [Tunable]
        private static float kMaxChanceToFall = 50f;

        [Tunable]
        [TunableComment("Maximum distance in meters the child should crawl to get to the jig.  Otherwise, the adult will pick up and carry them.")]
        private static float kMaxDistanceToCrawlToJig = 4f;

        [Tunable]
        [TunableComment("Minimum distance in meters the parent should be from the child before they turn to face the parent or crawl to get to the jig.")]
        private static float kBRouteTriggerDistance = 2f;
        [Tunable]
        [TunableComment("Social STC for this interaction.")]
        private static CommodityTypes kRelationshipSTC = CommodityTypes.Friendly;
        [Tunable]
        [TunableComment("STC delta per Sim hour.")]
        private static float kRelationshipDeltaSTC = 50f;
        [Tunable]
        [TunableComment("LTR delta per Sim hour.")]
        private static float kRelationshipDeltaLTR = 1f;
        [Tunable]
        [TunableComment("How interesting something has to be to make a participant look away from this interaction.")]
        public static int kLookAtThresholdAdult = 200;
        [TunableComment("How interesting something has to be to make a participant look away from this interaction.")]
        [Tunable]
        public static int kLookAtThresholdToddler = 200;
        [TunableComment("The social change during the interaction for toddlers (adds a motive delta).")]
        [Tunable]
        public static float kSocialChange = 30f;
        public static readonly InteractionDefinition Singleton = new TeachToWalk.Definition();
        private MotiveDelta mSocialMotive;
        private SimIFace.VisualEffect mPlantSimBabyWalkingVFX;
        private ToddlerSkill mLearnToWalk;

        /// <summary>
        /// Read once in Run and used as the divisor when scaling the fall chance.
        /// </summary>
        private int mPointsForLevelUp;

        /// <summary>
        /// The toddler's mid slot reuses the jig's standard SimB routing slot; the other three
        /// slots are looked up by name hash.
        /// </summary>
        public class Jig : SocialJigTwoPerson
        {
            public static readonly SimIFace.Slot MidSlotAdult = SimIFace.Slots.Hash("MidSlotAdult");

            public static readonly SimIFace.Slot MidSlotToddler = SocialJigTwoPerson.RoutingSlots.SimB;

            public static readonly SimIFace.Slot EndSlotAdult = SimIFace.Slots.Hash("EndSlotAdult");

            public static readonly SimIFace.Slot EndSlotToddler = SimIFace.Slots.Hash("EndSlotToddler");
        }

        private sealed class Definition :
            InteractionDefinition<Sim, Sim, TeachToWalk>, IOverridesAgeTests
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Offered only to a related or same-household adult, for a toddler that cannot yet
                // walk. Unlike the talk interaction, there is no floor test here.
                return a.IsRelatedOrSameHousehold(target) && target.SimDescription.Toddler && !ChildUtils.ToddlerCanWalk(target);
            }

            public SpecialCaseAgeTests GetSpecialCaseAgeTests()
            {
                return SpecialCaseAgeTests.IfOtherHouseholdOnlyAtTargetsHomeAndWhenFriendly;
            }
        }
    }
}
