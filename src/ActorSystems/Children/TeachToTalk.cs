/*
 * Trains a toddler's LearnToTalk skill through a floor social between an adult and the toddler,
 * until the skill levels up or the interaction is stopped. Run sets up a two-role state machine,
 * registers LeveledUp on the skill and starts skill gain, a Social motive delta and a relationship
 * update on the toddler. DoLoop then calls LoopFunc repeatedly until the actor gets
 * MaxSkillPointsReached or a default exit reason. LeveledUp is what adds MaxSkillPointsReached.
 * Cleanup and RemoveSocialMotiveDelta undo the registration, delta and relationship update even
 * when Run ends early.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;
using Sims3.SimIFace.Enums;
using StateMachineClient = Sims3.SimIFace.StateMachineClient;
using Route = Sims3.SimIFace.Route;
using Vector3 = Sims3.SimIFace.Vector3;
using Matrix44 = Sims3.SimIFace.Matrix44;

namespace Sims3.Gameplay.ActorSystems.Children
{
    internal sealed class TeachToTalk : SocialInteraction, ISkillCallbackUser
    {
        protected override bool Run()
        {
            // The floor helper can end the interaction at once with True or False; any other
            // result falls through to the teaching itself.
            switch (ChildUtils.StartInteractionWithChildOnFloor(this, "LearnToTalk"))
            {
                case ChildUtils.Return.True:
                    return true;
                case ChildUtils.Return.False:
                    return false;
            }
            this.Actor.LookAtManager.SetInteractionLookAtThreshold(TeachToTalk.kLookAtThresholdAdult);
            this.Target.LookAtManager.SetInteractionLookAtThreshold(TeachToTalk.kLookAtThresholdToddler);
            this.Target.LoopIdle();
            this.AcquireStateMachine("TeachToTalk");
            // Role "x" is the adult and "y" is the toddler, matching the actor names the
            // TeachToTalk state machine expects.
            this.SetActorAndEnter("x", this.Actor, "EnterAdult");
            this.SetActorAndEnter("y", this.Target, "EnterToddler");
            this.mLearnToTalk = (this.Target.SkillManager.AddElement(SkillNames.LearnToTalk) as ToddlerSkill);
            // Caches the points needed for the next level so LoopFunc can turn current points into
            // a progress fraction.
            this.mPointsForLevelUp = this.mLearnToTalk.PointsForNextLevel[0];
            // Must be undone in Cleanup, which unregisters the same callback and owner pair.
            this.mLearnToTalk.RegisterForSkillLevelUpEvent(new Skill.SkillLevelUpCallback(this.LeveledUp), this);
            // Paired with EndCommodityUpdates at the end of Run on both the reject and the
            // teaching path.
            base.BeginCommodityUpdates();
            this.Actor.CheckAndAddDislikesChildrenBuff(this.Target);
            // Stays false when the toddler rejects, so Run then returns false; otherwise it takes
            // the result of DoLoop.
            bool autonomous = false;
            this.Actor.LookAtManager.DisableLookAts();
            this.Target.LookAtManager.DisableLookAts();
            // With the default minimum of -20, a toddler at mood -30 rejects and the teaching loop
            // never runs.
            if (this.Target.MoodManager.MoodValue < TeachToTalk.kTeachToTalkToddlerMinimumMood)
            {
                this.Actor.AddExitReason(ExitReason.CanceledByScript);
                this.Target.AddExitReason(ExitReason.MoodFailure);
                base.AnimateJoinSims("Reject");
            }
            else
            {
                SocialInteractionB socialInteractionB = this.Target.CurrentInteraction as SocialInteractionB;
                if (socialInteractionB != null)
                {
                    socialInteractionB.StressExit = true;
                }
                base.Animate("x", "Start");
                // The returned delta is kept so RemoveSocialMotiveDelta can later remove exactly
                // this delta from the toddler's interaction.
                this.mSocialMotive = this.Target.CurrentInteraction.AddMotiveDelta(CommodityKind.Social, TeachToTalk.kSocialChange);
                this.Target.SocialComponent.AddRelationshipUpdate(this.Actor, TeachToTalk.kRelationshipSTC, TeachToTalk.kRelationshipDeltaSTC, TeachToTalk.kRelationshipDeltaLTR);
                base.AnimateJoinSims("TeachToTalk");
                // Base rate is kSkillGainPerSimMinute (10). Each trait the adult has multiplies it
                // in turn, so an adult with both traits gets both multipliers.
                float skillGainRate = (float)TeachToTalk.kSkillGainPerSimMinute;
                if (this.Actor.HasTrait(TraitNames.FamilyOriented))
                {
                    skillGainRate *= TraitTuning.FamilyOrientedTraitTeachToTalkMultiplier;
                }
                if (this.Actor.HasTrait(TraitNames.SuperNanny))
                {
                    skillGainRate *= Daycare.kSuperNannyTeachToTalkSkillGainMultiplier;
                }
                // Used twice: it is passed to StartSkillGain, and it decides whether the level-up
                // sting plays after the loop.
                bool inDaycare = DaycareSituation.IsChildInDaycareSituationWithDaycareProvider(this.Target, this.Actor);
                this.mLearnToTalk.StartSkillGain(skillGainRate, inDaycare);
                // The loop ends when the actor gets MaxSkillPointsReached (added by LeveledUp) or
                // a default exit reason.
                autonomous = this.DoLoop(ExitReason.MaxSkillPointsReached | ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.LoopFunc), this.mCurrentStateMachine);
                base.PostLoop();
                this.mLearnToTalk.StopSkillGain();
                this.RemoveSocialMotiveDelta();
                // Only a daycare session that ended by levelling up plays the sting and level-up
                // text here.
                if (inDaycare && this.Actor.HasExitReason(ExitReason.MaxSkillPointsReached))
                {
                    this.mLearnToTalk.PlayStingAndShowLevelUpText();
                }
                if (this.Target != null && this.Target.SocialComponent != null)
                {
                    this.Target.SocialComponent.RemoveRelationshipUpdate(this.Actor);
                }
                base.AnimateJoinSims("Stop");
            }
            base.AnimateJoinSims("Exit");
            this.Actor.CheckAndAddDislikesChildrenBuff(this.Target);
            base.EndCommodityUpdates(autonomous);
            // Succeeds only if the floor helper finishes cleanly and the loop reported success.
            return ChildUtils.FinishInteractionWithChildOnFloor(this) && autonomous;
        }

        /// <summary>
        /// Called after the loop and again from Cleanup. Nulling the field makes the second call do
        /// nothing. If the toddler has no current interaction, the field is left set.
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
        /// Reuses the actor's visible balloon, or picks a random one and shows it only in high-LOD
        /// simulation. The toddler then has a chance to echo it as speech. The chance is the
        /// progress fraction times kLearnToTalkSuccessMultiplier: at 0.5 progress with the default
        /// 0.5, the chance is 0.25 per call.
        /// </summary>
        private void LoopFunc(StateMachineClient smc, InteractionInstance.LoopData loopData)
        {
            ThoughtBalloonManager.BalloonData balloonData = null;
            if (this.Actor.ThoughtBalloonManager.CurrentBalloon == null)
            {
                balloonData = ThoughtBalloonManager.GetRandomBalloon(this.Actor);
                if (this.Actor.Autonomy.IsRunningHighLODSimulation)
                {
                    balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                    balloonData.mCoolDown = ThoughtBalloonCooldown.Medium;
                    this.Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
                }
            }
            else
            {
                balloonData = this.Actor.ThoughtBalloonManager.CurrentBalloon;
            }
            float progress = this.mLearnToTalk.SkillPoints / this.mPointsForLevelUp;
            if (RandomUtil.RandomChance01(progress * TeachToTalk.kLearnToTalkSuccessMultiplier))
            {
                // The toddler repeats the adult's balloon only when one is valid. The Success
                // animation plays either way, then the state returns to the TeachToTalk loop.
                if (balloonData != null && balloonData.IsValid)
                {
                    balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                    balloonData.mCoolDown = ThoughtBalloonCooldown.Medium;
                    this.Target.ThoughtBalloonManager.ShowBalloon(balloonData);
                }
                base.AnimateJoinSims("Success");
                base.AnimateJoinSims("TeachToTalk");
            }
            this.Actor.CheckAndAddDislikesChildrenBuff(this.Target);
        }

        /// <summary>
        /// Ignores the level number: any level-up stops the DoLoop in Run through this exit reason.
        /// </summary>
        private void LeveledUp(int skillLevel)
        {
            this.Actor.AddExitReason(ExitReason.MaxSkillPointsReached);
        }

        /// <summary>
        /// Runs however the interaction ends, so each teardown step checks whether its setup
        /// actually happened.
        /// </summary>
        public override void Cleanup()
        {
            if (this.mLearnToTalk != null)
            {
                this.mLearnToTalk.UnRegisterForSkillLevelUpEvent(new Skill.SkillLevelUpCallback(this.LeveledUp), this);
            }
            this.RemoveSocialMotiveDelta();
            if (this.Target != null && this.Target.SocialComponent != null)
            {
                this.Target.SocialComponent.RemoveRelationshipUpdate(this.Actor);
            }
            // Look-ats are re-enabled only on Sims that still exist.
            if (!this.Actor.HasBeenDestroyed)
            {
                this.Actor.LookAtManager.EnableLookAts();
            }
            if (!this.Target.HasBeenDestroyed)
            {
                this.Target.LookAtManager.EnableLookAts();
            }
            base.Cleanup();
        }

        /// <summary>
        /// Gives the skill system a new delegate to LeveledUp, the same target method Run
        /// registers.
        /// </summary>
        public Skill.SkillLevelUpCallback GetSkillCallback()
        {
            return new Skill.SkillLevelUpCallback(this.LeveledUp);
        }

        /// <summary>
        /// Base skill gain per Sim minute, before any trait multipliers.
        /// </summary>
        [Tunable]
        private static int kSkillGainPerSimMinute = 10;

        public static readonly InteractionDefinition Singleton = new TeachToTalk.Definition();

        [Tunable]
        [TunableComment("Minimum mood the toddler must have to accept the interaction.")]
        private static float kTeachToTalkToddlerMinimumMood = -20f;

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

        [Tunable]
        [TunableComment("How interesting something has to be to make a participant look away from this interaction.")]
        public static int kLookAtThresholdToddler = 200;

        [Tunable]
        [TunableComment("The social change during the interaction for toddlers (adds a motive delta).")]
        public static float kSocialChange = 30f;

        [Tunable]
        [TunableComment("Range:  0.0 - 1.0  Description:  Multiplier fudging how often toddlers repeat correctly when learning to talk")]
        private static float kLearnToTalkSuccessMultiplier = 0.5f;

        private MotiveDelta mSocialMotive;

        private ToddlerSkill mLearnToTalk;

        /// <summary>
        /// Read once in Run from PointsForNextLevel[0] and used as the divisor in LoopFunc.
        /// </summary>
        private int mPointsForLevelUp;

        /// <summary>
        /// Decides who may start the interaction and overrides the usual age tests for Sims from
        /// other households.
        /// </summary>
        private sealed class Definition : InteractionDefinition<Sim, Sim, TeachToTalk>, IOverridesAgeTests
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Requires the floor-interaction test, a related or same-household adult, a
                // toddler target, and LearnToTalk below level 1, so the interaction stops being
                // offered once level 1 is reached.
                return ChildUtils.TestInteractionWithChildOnFloor(a, target, isAutonomous) && a.IsRelatedOrSameHousehold(target) && target.SimDescription.Age == CASAgeGenderFlags.Toddler && target.SkillManager.GetSkillLevel(SkillNames.LearnToTalk) < 1;
            }

            public SpecialCaseAgeTests GetSpecialCaseAgeTests()
            {
                return SpecialCaseAgeTests.IfOtherHouseholdOnlyAtTargetsHomeAndWhenFriendly;
            }
        }
    }
}
