/*
 * Career tone that raises the owner's liking toward their boss over time. ShouldAddTone and Test
 * both require the current level to have a boss and the boss to be set. Each OnTimePassed scales a
 * per-hour base by the Charisma level and the Schmoozer trait, and applies it in proportion to
 * elapsed minutes. It also adds the SellOut buff in paused form, which EndCareerTone unpauses. If
 * the boss is gone mid-tone, the tone clears itself.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Careers
{
    public class SuckUpToBossTone : CareerTone
    {
        public class Definition : CareerToneDefinition
        {
            public Definition(string name) : base(name)
            { }

            protected override CareerTone CreateToneOverride()
            {
                return new SuckUpToBossTone();
            }
        }

        [TunableAttribute]
        private static float kRelationshipPerHour = 1.0f;

        public override bool ShouldAddTone(Career career)
        {
            return Career.CurLevel.HasBoss && Career.Boss != null;
        }

        public override bool Test(InteractionInstance ii, out StringDelegate reason)
        {
            reason = null;

            if (Career.CurLevel.HasBoss && Career.Boss != null)
            {
                return true;
            }

            return false;
        }

        public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
        {
            float relationshipIncrease = kRelationshipPerHour;

            SkillManager skillManager = Career.OwnerDescription.SkillManager;
            SkillNames skillName = SkillNames.Charisma;
            int skillLevel = skillManager.GetSkillLevel(skillName);
            if (skillLevel >= 1)
            {
                // Charisma level n reads table entry n - 1; level 0 skips this step and keeps the
                // base rate.
                relationshipIncrease *= Charisma.ImproveRelationshipWithBossForLevel[skillLevel - 1];
            }

            if (Career.OwnerDescription.TraitManager.HasElement(TraitNames.Schmoozer))
            {
                relationshipIncrease *= TraitTuning.SchmoozerTraitCareerToneMultiplier;
            }

            if (Career.Boss != null)
            {
                // deltaTime is treated as minutes, so 30 minutes at the base rate of 1 with no
                // modifiers adds 0.5 liking.
                Career.OwnerDescription.GetRelationship(Career.Boss, true).LTR.UpdateLiking(
                    (deltaTime / 60f) * relationshipIncrease);
                Sim sim2 = Career.OwnerDescription.CreatedSim;
                if (sim2 != null)
                {
                    sim2.BuffManager.AddElementPaused(BuffNames.SellOut, Origin.FromSuckingUp);
                }
            }
            else
            {
                // Clearing CurrentTone drops this tone once there is no boss to suck up to.
                interactionInstance.CurrentTone = null;
            }
        }

        protected override void EndCareerTone(InteractionInstance interactionInstance)
        {
            Sim sim = Career.OwnerDescription.CreatedSim;
            if (sim != null)
            {
                // The buff was held paused while the tone ran; unpausing lets it continue normally
                // after the tone ends.
                sim.BuffManager.UnpauseBuff(BuffNames.SellOut);
            }
            base.EndCareerTone(interactionInstance);
        }
    }
}
