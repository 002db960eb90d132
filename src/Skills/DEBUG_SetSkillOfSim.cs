/*
 * Debug immediate interaction that sets a chosen skill of the target Sim to a typed level. As with
 * DEBUG_AddSkillToSim, the Singleton definition lists one entry per non-hidden skill, here under a
 * "Set Skill Level..." path. Running an entry shows a text input dialog and parses the answer as
 * an integer. It then gets the skill element from the target's skill manager, forces it to that
 * level and marks its level-up requirements complete.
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

    internal sealed class DEBUG_SetSkillOfSim : ImmediateInteraction<Sim, Sim>
    {
        public DEBUG_SetSkillOfSim()
        {
        }

        protected override bool Run()
        {
            // The dialog is prefilled with 10, and the same 10 is passed to ParseInt as its second
            // argument, so accepting the default gives level 10.
            int skillLevel = ParserFunctions.ParseInt(StringInputDialog.Show("Set Skill level Debug: Quorvex", "Level", "10"), 10);
            SkillNames selectedSkill = (InteractionDefinition as DEBUG_SetSkillOfSim.Definition).SelectedSkill;
            // The skill comes from the Definition that produced this entry, so each menu item sets
            // only its own skill.
            Skill element = Target.SkillManager.AddElement(selectedSkill);
            element.ForceSkillLevelUp(skillLevel);
            // Unlike DEBUG_AddSkillToSim, requirements are forced complete every time, not only
            // when the skill is gated.
            element.ForceLevelUpRequirementsComplete();
            return true;
        }

        /// <summary>
        /// Parameterless definition with no skill; its AddInteractions builds the entries users
        /// actually see.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new DEBUG_SetSkillOfSim.Definition();

        [DoesntRequireTuning]
        private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_SetSkillOfSim>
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
                // Every SkillNames value is checked; a value with no static skill or in the Hidden
                // category gets no entry.
                foreach (object chosenSkill in Enum.GetValues(typeof(SkillNames)))
                {
                    SkillNames skillNames = (SkillNames)chosenSkill;
                    Skill staticSkill = SkillManager.GetStaticSkill(skillNames);

                    if ((staticSkill != null) && !staticSkill.HasCategory(SkillCategory.Hidden))
                    {
                        // A new Definition per skill carries its own menu text, path and
                        // SelectedSkill for Run to read.
                        DEBUG_SetSkillOfSim.Definition item = new DEBUG_SetSkillOfSim.Definition("Set Skill Level...", skillNames);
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
                // Never greyed out and open to autonomous use as well.
                return true;
            }
        }
    }
}
