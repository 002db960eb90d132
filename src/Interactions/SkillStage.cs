/*
 * Measures progress toward the Sim's next level in one skill, as the share of points gained
 * between a starting total and the target read for the current level. The completion test rebases
 * those points while the interaction is still queued and latches completion once the target is
 * passed. It also refreshes the total time from the skill manager's level-up estimate on every
 * check, using the expected rate, which UpdateTimeOfCompletion can replace.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Interactions
{
    public class SkillStage : SimpleStage
    {
        private SkillNames mSkill;
        private float mStartSkillPoints;
        private float mEndSkillPoints;
        private float mExpectedRateOfChange;

        public float ExpectedRateOfChange
        {
            get { return mExpectedRateOfChange; }
        }

        public SkillStage(string name, SkillNames skill, Sim actor, float expectedRateOfChange, bool showCompletionTime, bool selectable)
            : base(name, float.MaxValue, null, showCompletionTime, selectable, true)
        {
            mSkill = skill;
            mCompletionTest = new CompletionTest(CompletionFraction);
            int initialSkillLevel = actor.SkillManager.GetSkillLevel(mSkill);
            // A negative level is treated as level 0 with no points, so the target is looked up
            // for level 0.
            if (initialSkillLevel < 0)
            {
                initialSkillLevel = 0;
                mStartSkillPoints = 0.0f;
            }
            else
            {
                mStartSkillPoints = actor.SkillManager.GetSkill<Skill>(skill).SkillPoints;
            }

            mExpectedRateOfChange = expectedRateOfChange;
            InitializeSkillStage(actor, initialSkillLevel);
        }

        private void InitializeSkillStage(Sim actor, int skillLevel)
        {
            Skill tempSkill = SkillManager.GetStaticSkill(mSkill);
            // At or above the skill's maximum level there is no next target, so the stage starts
            // complete.
            if (tempSkill.MaxSkillLevel > skillLevel)
            {
                mEndSkillPoints = tempSkill.PointsForNextLevel[skillLevel];
            }
            else
            {
                mAlreadyCompleted = true;
                mEndSkillPoints = 0.0f;
            }

            float timeForLevelUp = actor.SkillManager.TimeToGainLevel(mSkill, mExpectedRateOfChange);
            // Negative estimates are clamped so the total time is never below zero.
            timeForLevelUp = Math.Max(timeForLevelUp, 0.0f);
            mTotalTime = timeForLevelUp;
        }

        protected SkillStage()
        {
        }

        private void UpdateInInteractionQueue(InteractionInstance instance)
        {
            // Only while queued: the start moves to the current points, and if these already
            // exceed the target, for example after a level-up while waiting, the target is
            // recomputed for the new level. Nothing changes when the Sim lacks the skill.
            if (!instance.StandardEntryCalled)
            {
                Skill instanceSkill = instance.InstanceActor.SkillManager.GetSkill<Skill>(mSkill);
                float skillPoints = 0.0f;
                if (instanceSkill != null)
                {
                    skillPoints = instanceSkill.SkillPoints;
                    mStartSkillPoints = skillPoints;
                }

                if (mEndSkillPoints < skillPoints && instanceSkill != null)
                {
                    InitializeSkillStage(instance.InstanceActor, instanceSkill.SkillLevel);
                }
            }
        }

        private float CompletionFraction(InteractionInstance instance)
        {
            // Fix due to rare crash in queue.
            UpdateInInteractionQueue(instance);

            if (mAlreadyCompleted)
            {
                return 1.0f;
            }
            float currentSkillPoints = 0.0f;
            Skill instanceSkill = instance.InstanceActor.SkillManager.GetSkill<Skill>(mSkill);
            if (instanceSkill != null)
            {
                currentSkillPoints = instanceSkill.SkillPoints;
            }
            // If end equals start this divides by zero in float and gives infinity or NaN;
            // infinity clamps to 1, while NaN is treated as no progress.
            float fraction = (currentSkillPoints - mStartSkillPoints) / (mEndSkillPoints - mStartSkillPoints);
            // Start 100, end 200 and current 150 give 0.5. A negative result counts as no
            // progress, and only a result above 1 latches completion.
            if (fraction < 0.0f || float.IsNaN(fraction))
            {
                fraction = 0.0f;
            }
            else if (fraction > 1.0f)
            {
                fraction = 1.0f;
                mAlreadyCompleted = true;
            }

            // Refreshed on every check so the shown estimate follows the current rate and skill
            // state.
            float timeForLevelUp = instance.InstanceActor.SkillManager.TimeToGainLevel(mSkill, mExpectedRateOfChange);
            mTotalTime = Math.Max(timeForLevelUp, 0.0f);
            return fraction;
        }

        /// <summary>
        /// Code to handle rate of change not being updated when autonomics interactions
        /// are substituted in.
        /// </summary>
        /// <param name="expectedRateOfChange"></param>
        /// <param name="actor"></param>
        public void UpdateTimeOfCompletion(float expectedRateOfChange, Sim actor)
        {
            // Stores the rate so later completion checks keep estimating with it.
            mExpectedRateOfChange = expectedRateOfChange;
            float timeForLevelUp = actor.SkillManager.TimeToGainLevel(mSkill, expectedRateOfChange);
            mTotalTime = Math.Max(timeForLevelUp, 0.0f);
        }

        override public ResourceKey GetIconKey()
        {
            return ResourceKey.CreatePNGKey("hud_interactions_stage_skillup", 0);
        }
    }
}
