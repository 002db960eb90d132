/*
 * Runs a pet's sleep or nap on a pet surface, or on the floor jig that stands in for the floor.
 * The two definitions share BaseDefinition and differ only in the IsNap flag. ConfigureInteraction
 * copies that flag into mIsNap and builds one stage: a random-length timed stage for naps, an
 * energy stage for sleeping cats, or a sleep stage for other pets. Run takes over the posture's
 * state machine, starts the zzz effect and repeats SleepLoop until the interaction exits.
 * SleepLoop counts down timers for dream balloons and nightmare checks, and flips cats between
 * sleeping on their back and on their stomach. Afterwards, Run works out whether the pet was
 * startled, plays the wake-up animations, and updates the favourite sleeping spot after a full
 * sleep. Cleanup stops the effect and clears the sleeping flag.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.InteractionsShared
{
    public class SleepAndNapOnObject : PartInteraction<Sim, GameObject>
    {
        /// <summary>
        /// The full-sleep definition. It passes isNap false, so the energy threshold applies.
        /// </summary>
        private class Definition : BaseDefinition<SleepAndNapOnObject>
        {
            public Definition() : base(false)
            {
            }
        }

        /// <summary>
        /// Generic so that derived interactions can reuse the test and naming. The parameterless
        /// constructor leaves IsNap false.
        /// </summary>
        protected class BaseDefinition<T> : InteractionDefinition<Sim, GameObject, T> where T : SleepAndNapOnObject, new()
        {
            public bool IsNap;

            public BaseDefinition()
            {
            }

            public BaseDefinition(bool isNap)
            {
                this.IsNap = isNap;
            }

            protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
            {
                if (IsNap)
                    return Sim.LocalizeString(actor.IsFemale, "NapOnSurface");
                else
                return Sim.LocalizeString(actor.IsFemale, "SleepOnSurface");
            }

            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // A target without a pet surface component skips this check.
                if (target.PetSurfaceComponent != null && !target.PetSurfaceComponent.CanUsePetSurface(a))
                {
                    return false;
                }

                // A floor jig can only be used by the Sim it already contains.
                if (target is PetSurfacePosture.PetSurfaceFloorJig)
                {
                    PetSurfacePosture.PetSurfaceFloorJig targetJig = target as PetSurfacePosture.PetSurfaceFloorJig;

                    if (targetJig.ContainedSim != a)
                    {
                        return false;
                    }
                }

                // The last gate is the energy check, which applies only to full sleeps.
                return SurfaceSleepTest(a, IsNap, ref greyedOutTooltipCallback);
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();
        public static readonly InteractionDefinition NapSingleton = new NapDefinition();
        /// <summary>
        /// Stays false until SetInteractionVars copies the definition's flag in
        /// ConfigureInteraction.
        /// </summary>
        protected bool mIsNap = false;

        private class NapDefinition : BaseDefinition<SleepAndNapOnObject>
        {
            public NapDefinition()
                : base(true)
            {
            }
        }

        /// <summary>
        /// The test rejects only energy strictly above the threshold. For example, a cat at energy
        /// 60 may sleep and a cat at 61 may not.
        /// </summary>
        [TunableComment("Range: -100 to 100.  Description:  Cat's energy level must be below this number to do the sleep interaction.")]
        [Tunable]
        public static int kEnergyThresholdForSleepCat = 60;
        [Tunable]
        [TunableComment("Range: -100 to 100.  Description:  Dog's energy level must be below this number to do the sleep interaction.")]
        public static int kEnergyThresholdForSleepDog = 40;

        /// <summary>
        /// Liking must be strictly greater than this value. A household member at exactly 50 does
        /// not unlock back sleeping.
        /// </summary>
        [TunableComment("Min LTR required by at least 1 sim in household to unlock sleep on back animation loop for cats.")]
        [Tunable]
        static private int kLTRForBackSleep = 50;
        /// <summary>
        /// The two bounds passed to RandomUtil.GetInt to pick the nap's timed-stage length.
        /// </summary>
        [Tunable, TunableComment("Min/Max amount of time in sim mins pets should nap. Actual time will be randomly picked between min/max")]
        static private int[] kNapTimeMinMax = new int[2] { 15, 20 };
        [TunableComment("Frequency of displaying thought balloons in Sim Mins.")]
        [Tunable]
        static private float kFrequencyOfThoughtBalloon = 6f;
        /// <summary>
        /// Counted down by the loop's delta time in SleepLoop and reset to
        /// kFrequencyOfThoughtBalloon after each balloon.
        /// </summary>
        private float mTimeUntilNextBalloon = 0f;

        /// <summary>
        /// Paired index by index with kNightmareChanceMoodLevels, so a mood of -50 maps to 80 and a
        /// mood of 100 maps to 10. A mood of 25 lies halfway between them, which gives 45.
        /// </summary>
        [Tunable, TunableComment("Range: 0-100, Max/Min Chance of nightmare linearly interpolated between matching tuned mood values.")]
        private static int[] kNightmareChance = new int[] { 80, 10 };
        [Tunable, TunableComment("Range: -100 to 150, Mood levels to linearly interpolate between to pick chance of nightmare.")]
        private static int[] kNightmareChanceMoodLevels = new int[] { -50, 100 };

        /// <summary>
        /// Passed to RandomChance on every loop tick in which a cat is eligible to flip, whichever
        /// direction the flip goes.
        /// </summary>
        [TunableComment("Range: 0.0-100.0, Max/Min Chance of switching between sleeping on back and sleeping on stomach for cats")]
            [Tunable]
            static private float kCatFlipChance = 10.0f;

        [Tunable, TunableComment("Time between checks to have nightmare in Sim Mins.")]
        private static int kTimeBetweenNightmareChecks = 5;
        /// <summary>
        /// One timer serves three purposes: the interval between checks, the length of a running
        /// nightmare, and the cooldown after one ends.
        /// </summary>
        private float mTimeUntilNextNightmareCheck = 0;

        [TunableComment("Time before pet can have another nightmare in Sim Mins.")]
        [Tunable]
        static private int kNightmareCooldown = 10;
        [Tunable, TunableComment("Min/Max amount of time in sim mins a nightmare lasts. Actual time will be randomly picked between min/max")]
        static private int[] kNightmareLength = new int[2] { 10, 15 };

        [TunableComment("Range: 0-100. Chance of pet stretching after waking up.")]
        [Tunable]
        static private int kChanceStretch = 50;
        /// <summary>
        /// Tracks whether a cat is currently in the back-sleep loop. SleepLoop changes it only for
        /// cats.
        /// </summary>
        private bool mOnBack = false;
        /// <summary>
        /// While true, SleepLoop blocks back flips and picks nightmare balloon topics.
        /// </summary>
        private bool mIsHavingNightmare = false;

        /// <summary>
        /// A 0 to 1 probability passed to RandomChance01, unlike the percentage tunables above.
        /// </summary>
        [TunableComment("Dreaming: Chance thoughtballoon is of human..")]
        [Tunable]
        static private float kDreamOfHumanChance = 0.15f;

        /// <summary>
        /// Created and started in Run, stopped after the loop, and stopped again and disposed in
        /// Cleanup.
        /// </summary>
        private VisualEffect mSleepFX;

        /// <summary>
        /// Tests if the sim qualifies to use the interaction in the context of:
        /// 1) A nap.
        /// 2) A sleep.
        /// </summary>
        /// <param name="a">Actor performing the interaction.</param>
        /// <param name="isNap"></param>
        /// <returns></returns>
        public static bool SurfaceSleepTest(Sim a, bool isNap, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Naps skip the energy requirement entirely.
            if (!isNap)
            {
                // Any pet that is not a cat uses the dog threshold.
                int sleepThreshold = a.IsCat ? kEnergyThresholdForSleepCat : kEnergyThresholdForSleepDog;
                if (a.Motives.GetValue(CommodityKind.Energy) > sleepThreshold) return false;
            }

            return true;
        }

        public override void ConfigureInteraction()
        {
            // Both countdowns start full, so the first balloon and the first nightmare check wait
            // one full interval.
            mTimeUntilNextBalloon = kFrequencyOfThoughtBalloon;
            mTimeUntilNextNightmareCheck = kTimeBetweenNightmareChecks;
            // Must run before the nap branch below, because mIsNap is only set here.
            SetInteractionVars();

            Stage stage = null;
            if (mIsNap)
            {
                // The nap length is a random number of minutes between the two tuned bounds.
                stage = new TimedStage(Sim.LocalizeString(Actor.IsFemale, "NapOnSurface"), RandomUtil.GetInt(kNapTimeMinMax[0], kNapTimeMinMax[1]), false, true, true);
            }
            else
            {
                if (Actor.IsCat)
                {
                    float energyIncrease = 0f;

                    // The energy rate is taken from the tuned tradeoff outputs. If several outputs
                    // are energy, the last one wins, and if none are, the rate stays 0. A
                    // HyperPet's rate is multiplied, so an output of 10 becomes 10 times the trait
                    // multiplier.
                    Tradeoff tradeoff = InteractionObjectPair.Tuning.mTradeoff;
                    foreach (CommodityChange outputData in tradeoff.mOutputs)
                    {
                        if (outputData.Commodity == CommodityKind.Energy)
                        {
                            energyIncrease = outputData.mActualValue;

                            if (Actor.HasTrait(TraitNames.HyperPet))
                                energyIncrease *= TraitTuning.HyperPetTraitSleepEnergyGainMultiplier;
                        }
                    }

                    stage = new CommodityStage(this.Actor, CommodityKind.Energy, Sim.LocalizeString(Actor.IsFemale, "SleepOnSurface"), energyIncrease, 1f);
                }
                else
                {
                    // Pets other than cats use a sleep stage driven by the energy commodity
                    // update.
                    stage = new SleepStage(Localization.LocalizeString("Gameplay/Objects/Beds/BedSleep:WellRestedStage"), Actor, GetCommodityUpdate(CommodityKind.Energy), true, true, true);
                }
            }

            // Exactly one stage, which is also made active.
            Stages = new List<Stage>(new Stage[] { stage });
            ActiveStage = stage;
        }

        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(ResourceKey.CreatePNGKey("iq_sleep_on_floor", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Large);
        }

        protected virtual void SetInteractionVars()
        {
            // Reads the nap flag from the definition. Derived classes can override this to read
            // their own definition type.
            mIsNap = (InteractionDefinition as BaseDefinition<SleepAndNapOnObject>).IsNap;
        }

        [ScoringFunction]
        public static float SleepAndNapOnObjectScoringFunction(Sim actor, InteractionObjectPair interactionObjectPair)
        {
            // Autonomy weights this interaction by the pet manager's per-object multiplier.
            return actor.SimDescription.PetManager.GetScoringMultiplierForObject(interactionObjectPair.Target);
        }

        protected override bool Run()
        {
            // The actor must already be in a pet surface posture. Otherwise the run fails before
            // StandardEntry.
            PetSurfacePosture sleepPosture = Actor.Posture as PetSurfacePosture;
            if (sleepPosture == null)
            {
                return false;
            }

            EventTracker.SendEvent(EventTypeId.kLieDown, Actor);

            StandardEntry();
            // Animates on the posture's own state machine, so the sleep states follow on from the
            // surface posture.
            mCurrentStateMachine = sleepPosture.CurrentStateMachine;

            // Seeds the back-sleep parameter from the current relationships. SleepLoop checks
            // again on every tick.
            SetParameter("CanUseSleepOnBack", CanUseBackSleepLoops());

            {
                StateMachineClient stateMachine = mCurrentStateMachine;
                // Cleared at the start and set to true only when the sleep ends in a startle.
                stateMachine.SetParameter("startedWakeup", false);
            }

            // A child description uses the smaller zzz effect.
            string zzzKey = Actor.SimDescription.Child ? "zzzSmall" : "zzz";
            mSleepFX = VisualEffect.Create(zzzKey);
            mSleepFX.ParentTo(Actor, Sim.ContainmentSlots.Mouth);

            if (Actor.IsADogSpecies)
            {
                // For dogs, the bridge origin is cleared on the actor before the captured
                // reference is given the sleep state machine.
                BridgeOrigin currentArc = Actor.BridgeOrigin;
                if (currentArc != null)
                {
                    Actor.BridgeOrigin = null;
                    currentArc.MakeOrSkipRequest(true, mCurrentStateMachine);
                }
            }

            // Enters the sleep state before flagging the Sim as sleeping and starting the effect
            // and stages.
            AnimateSim(PetSurfacePosture.kJazzStateSleep);
            Actor.SetIsSleeping(true);
            mSleepFX.Start();
            StartStages();

            // A HyperPet gets an extra energy update with the trait multiplier, started before the
            // general updates.
            if (Actor.HasTrait(TraitNames.HyperPet))
                BeginCommodityUpdate(CommodityKind.Energy, TraitTuning.HyperPetTraitSleepEnergyGainMultiplier);

            BeginCommodityUpdates();

            // Calls SleepLoop on every tick until an exit reason is set. The result becomes the
            // interaction's return value.
            bool success = DoLoop(ExitReason.Default, new InsideLoopFunction(SleepLoop), mCurrentStateMachine);

            bool isStartled = false;

            // A startle needs a script cancel and a subclass that allows startling. Only then is
            // the wake-up parameter set.
            if (Actor.HasExitReason(ExitReason.CanceledByScript) && this.CanBeStartled)
            {
                {
                    StateMachineClient stateMachine = mCurrentStateMachine;
                    stateMachine.SetParameter("startedWakeup", true);
                }
                isStartled = true;
            }

            EndCommodityUpdates(success);

            mSleepFX.Stop();
            Actor.SetIsSleeping(false);

            // A cat on its back that woke up normally plays "Loop Sleep" before the post-sleep
            // animations.
            if (!isStartled)
            {
                if (this.mOnBack)
                {
                    AnimateSim("Loop Sleep");
                }
            }
            PlayPostSleepAnims(sleepPosture, success, isStartled);

            // Only full sleeps count toward the favourite spot. On the floor jig the position is
            // recorded instead of an object.
            if (!mIsNap)
            {
                if (this.Target is PetSurfacePosture.PetSurfaceFloorJig)
                {
                    Actor.SimDescription.PetManager.CheckForChangeOfFavoriteSleepingSpot(null, Actor.Position);
                }
                else
                {
                    Actor.SimDescription.PetManager.CheckForChangeOfFavoriteSleepingSpot(this.Target, Vector3.Invalid);
                }
            }

            StandardExit();

            return success;
        }

        /// <summary>
        /// Hooks for derived interactions. Both default to true, which allows cat flips and
        /// startled wake-ups.
        /// </summary>
        protected virtual bool CanFlip
        {
            get
            {
                return true;
            }
        }

        protected virtual bool CanBeStartled
        {
            get
            {
                return true;
            }
        }

        protected virtual void PlayPostSleepAnims(PetSurfacePosture posture, bool succeeded, bool isStartled)
        {
            // A startled pet always goes to idle, even if the posture is lying down.
            if (posture.IsLayingDown && !isStartled)
            {
                AnimateSim(PetSurfacePosture.kJazzStateLayDown);
            }
            else
            {
                AnimateSim(PetSurfacePosture.kJazzStateIdle);
            }

            // The random chance applies even when startled. With the default 50, a startled pet
            // still stretches about half the time, and a rested, unstartled one can too.
            if ((!isStartled && Actor.Motives.GetValue(CommodityKind.Energy) < StretchOnObject.kEnergyThresholdForStretch) ||
                RandomUtil.RandomChance(kChanceStretch))
            {
                AnimateSim(PetSurfacePosture.kJazzStateStretch);
            }

            // A skittish pet that was startled gets the Spooked buff.
            if (isStartled && this.Actor.TraitManager.HasElement(TraitNames.SkittishPet))
            {
                this.Actor.BuffManager.AddElement(BuffNames.Spooked, Origin.None);
            }
        }

        private void SleepLoop(StateMachineClient smc, LoopData data)
        {
            // Sent on every loop tick, not only once.
            EventTracker.SendEvent(EventTypeId.kSleepOn, Actor, Target);

            mTimeUntilNextBalloon -= data.mDeltaTime;
            mTimeUntilNextNightmareCheck -= data.mDeltaTime;

            // Raccoons and naps never have nightmares. When the timer runs out, an active
            // nightmare ends and the cooldown starts. Otherwise a mood-based roll starts a
            // nightmare lasting kNightmareLength minutes. If the roll fails, the normal check
            // interval starts again.
            if (!Actor.IsRaccoon && !mIsNap && mTimeUntilNextNightmareCheck <= 0)
            {
                if (mIsHavingNightmare)
                {
                    AnimateSim(PetSurfacePosture.kJazzStateSleep);
                    mTimeUntilNextNightmareCheck = kNightmareCooldown;
                    mIsHavingNightmare = false;
                }

                else if (RandomUtil.InterpolatedChance(kNightmareChanceMoodLevels[0], kNightmareChanceMoodLevels[1], kNightmareChance[0], kNightmareChance[1], Actor.MoodManager.MoodValue))
                {
                    // A cat on its back returns to the normal sleep state before entering the
                    // nightmare state.
                    if (mOnBack)
                    {
                        AnimateSim(PetSurfacePosture.kJazzStateSleep);
                        mOnBack = false;
                    }
                    AnimateSim(PetSurfacePosture.kJazzStateNightmare);
                    mIsHavingNightmare = true;
                    mTimeUntilNextNightmareCheck = RandomUtil.GetInt(kNightmareLength[0], kNightmareLength[1]);
                }

                else
                {
                    mTimeUntilNextNightmareCheck = kTimeBetweenNightmareChecks;
                }
            }

            // Checked on every tick for cats that are not having a nightmare. If the relationship
            // requirement is lost, a cat on its back is forced back to stomach sleeping.
            if (CanFlip && !mIsHavingNightmare && Actor.IsCat)
            {
                bool canUseBackSleepLoops = CanUseBackSleepLoops();
                if (this.mOnBack)
                {
                    if (!canUseBackSleepLoops)
                    {
                        AnimateSim(PetSurfacePosture.kJazzStateSleep);
                        mOnBack = false;
                    }
                    else if (RandomUtil.RandomChance(kCatFlipChance))
                    {
                        AnimateSim(PetSurfacePosture.kJazzStateSleep);
                        mOnBack = false;
                    }
                }
                else if (canUseBackSleepLoops)
                {
                    if (RandomUtil.RandomChance(kCatFlipChance))
                    {
                        AnimateSim(PetSurfacePosture.kJazzStateSleepBack);
                        mOnBack = true;
                    }
                }
            }

            // Tries a dream about a household member first and falls back to the topic balloon.
            // The timer is reset either way.
            if (mTimeUntilNextBalloon <= 0.0f)
            {
                if (!TryDreamAboutHuman(Actor))
                {
                    ThoughtBalloonManager.BalloonData tb = ThoughtBalloonManager.GetBalloonData(this.GetThoughtBalloonTopic(), this.Actor);
                    tb.mFlags = ThoughtBalloonFlags.ShowIfSleeping;
                    Actor.ThoughtBalloonManager.ShowBalloon(tb);
                }
                mTimeUntilNextBalloon = kFrequencyOfThoughtBalloon;
            }
        }

        /// <summary>
        /// The topic depends on the nightmare flag and the species. Any pet that is not a cat gets
        /// the dog topics.
        /// </summary>
        private String GetThoughtBalloonTopic()
        {
            if (mIsHavingNightmare)
            {
                if (!Actor.IsCat)
                {
                    return "DogNightmares";
                }
                else
                {
                    return "CatNightmares";
                }
            }
            else
            {
                if (!Actor.IsCat)
                {
                    return "DogDreams";
                }
                else
                {
                    return "CatDreams";
                }
            }
        }

        /// <summary>
        /// Returns true if anims which involve laying on back are unlocked
        /// </summary>
        private bool CanUseBackSleepLoops()
        {
            // Returns true on the first household member whose liking exceeds the threshold.
            // Members with no relationship are skipped, and an empty household gives false.
            foreach (SimDescription sim in Actor.SimDescription.GetHouseholdSims())
            {
                Relationship rel = Actor.GetRelationship(sim, false);
                if (rel != null)
                {
                    if (rel.CurrentLTRLiking > kLTRForBackSleep)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool TryDreamAboutHuman(Sim pet)
        {
            // Needs a non-empty household Sim list. Then the chance roll picks a random member,
            // whose thumbnail is shown as a low-priority balloon that appears even while the pet
            // sleeps. It returns false when no balloon is shown, so the caller shows its normal
            // dream instead.
            if (pet.Household.Sims != null && pet.Household.Sims.Count > 0)
            {
                if (RandomUtil.RandomChance01(kDreamOfHumanChance))
                {
                    Sim human = RandomUtil.GetRandomObjectFromList(pet.Household.Sims);

                    if (human != null)
                    {
                        ThoughtBalloonManager.BalloonData data2 = new ThoughtBalloonManager.BalloonData(human.GetThumbnailKey());
                        data2.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                        data2.mPriority = ThoughtBalloonPriority.Low;
                        data2.mFlags = ThoughtBalloonFlags.ShowIfSleeping;
                        pet.ThoughtBalloonManager.ShowBalloon(data2);

                        return true;
                    }
                }
            }

            return false;
        }

        public override void Cleanup()
        {
            // The effect exists only if Run got as far as creating it. The sleeping flag is
            // cleared even after an early failure.
            if (mSleepFX != null)
            {
                mSleepFX.Stop();
                mSleepFX.Dispose();
            }

            Actor.SetIsSleeping(false);
            base.Cleanup();
        }
    }
}
