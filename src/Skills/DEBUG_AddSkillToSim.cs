/*
 * Debug immediate interaction that adds a skill to the target Sim or raises it. The Singleton
 * definition builds one menu entry per non-hidden skill under a shared submenu path, each entry a
 * new Definition carrying its skill. When an entry runs, Run reads the skill back from that
 * definition and gets the skill element from the target's skill manager. It then forces enough
 * points for a level-up and, if the skill is gated, marks the level-up requirements complete.
 * Entries are never greyed out.
 */
namespace Sims3.Gameplay.Skills
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.UI;
    using System;
    using System.Collections.Generic;

    internal sealed class DEBUG_AddSkillToSim : ImmediateInteraction<Sim, Sim>
    {
        public DEBUG_AddSkillToSim()
        {
        }

        protected override bool Run()
        {
            // The cast relies on the running definition being one built in AddInteractions, since
            // only those carry a chosen skill.
            SkillNames selectedSkill = (InteractionDefinition as DEBUG_AddSkillToSim.Definition).SelectedSkill;
            Skill element = Target.SkillManager.AddElement(selectedSkill);
            element.ForceGainPointsForLevelUp();
            // Gated skills need their requirements forced complete as well, since points alone
            // leave them blocked from leveling.
            if (element.GatedFromLevelingUp)
            {
                element.ForceLevelUpRequirementsComplete();
            }
            return true;
        }

        /// <summary>
        /// Parameterless definition with no skill and no menu path; its AddInteractions produces
        /// the per-skill entries.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new DEBUG_AddSkillToSim.Definition();

        [DoesntRequireTuning]
        private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_AddSkillToSim>
        {
            // Fields
            public SkillNames SelectedSkill;
            public string[] MenuPath;
            public string MenuText = string.Empty;

            public Definition()
            {
            }

            public Definition(string path, SkillNames chosenSkill)
            {
                MenuText = chosenSkill.ToString();
                MenuPath = new string[] { path };
                SelectedSkill = chosenSkill;
            }

            public override string[] GetPath(bool isFemale)
            {
                return MenuPath;
            }

            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
            {
                // Walks every SkillNames value and skips those with no static skill or in the
                // Hidden category.
                foreach (object chosenSkill in Enum.GetValues(typeof(SkillNames)))
                {
                    SkillNames skillNames = (SkillNames)chosenSkill;
                    Skill staticSkill = SkillManager.GetStaticSkill(skillNames);

                    if ((staticSkill != null) && !staticSkill.HasCategory(SkillCategory.Hidden))
                    {
                        // Each entry is a fresh Definition, so GetPath and GetInteractionName
                        // report that entry's submenu and skill name.
                        DEBUG_AddSkillToSim.Definition item = new DEBUG_AddSkillToSim.Definition("Add or Increment Skill...", skillNames);
                        results.Add(new InteractionObjectPair(item, target));
                    }
                }
            }

            protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
            {
                return MenuText;
            }

            protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Always available, for autonomous and user-directed use alike.
                return true;
            }
        }
    }
}
