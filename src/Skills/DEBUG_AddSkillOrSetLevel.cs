/*
 * Debug interaction on a sim that lists every skill the skill manager can create in a picker,
 * showing its name, product version, the target's current level and GUID, and then asks for a
 * level to apply. Each picker row holds a static Skill instance, which Run reads back through
 * GetSelectedObject and matches to the target's skill by GUID. Entering 0 resets the skill's
 * stats, a higher number levels it up one level at a time up to its maximum, and a lower nonzero
 * number only adds the skill if it was missing. Input that does not parse as a number changes
 * nothing.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Controller;
using Sims3.Metadata;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Skills
{
    internal sealed class DEBUG_AddSkillOrSetLevel : ImmediateInteraction<Sim, Sim>
    {
        /// <summary>
        /// Shared definition used to register this interaction with the pie menu.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_AddSkillOrSetLevel>
        {
            /// <summary>
            /// Hidden-category skills are drawn in this colour so they stand apart from the rest.
            /// </summary>
            static readonly SimIFace.Color kHiddenTxtColor = new SimIFace.Color(64, 136, 60, 255);
            static readonly SimIFace.Color kTxtColor = new SimIFace.Color(11, 6, 91, 255);
            const uint kTxtStyle = 103722502;
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return "Add Skill Or Set Skill Level";
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { "Skills..." };
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            /// <summary>
            /// Builds a single tab that allows one selection, with four columns per skill in the
            /// same order as the headers.
            /// </summary>
            public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<global::Sims3.UI.ObjectPicker.TabInfo> listObjs, out List<global::Sims3.UI.ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
            {
                NumSelectableRows = 1;

                headers = new List<global::Sims3.UI.ObjectPicker.HeaderInfo>();
                listObjs = new List<global::Sims3.UI.ObjectPicker.TabInfo>();

                headers.Add(new global::Sims3.UI.ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Name", "Ui/Tooltip/ObjectPicker:Name", 250));
                headers.Add(new global::Sims3.UI.ObjectPicker.HeaderInfo("Product Version", "Product Version"));
                headers.Add(new global::Sims3.UI.ObjectPicker.HeaderInfo("Current Level", "Empty if Sim does not have skill"));
                headers.Add(new global::Sims3.UI.ObjectPicker.HeaderInfo("Skill GUID", "GUID of skill", 150));
                List<global::Sims3.UI.ObjectPicker.RowInfo> list = new List<global::Sims3.UI.ObjectPicker.RowInfo>();

                List<Skill> skills = GetSkillDataList();
                Sim sim = parameters.Target as Sim;
                foreach (Skill skill in skills)
                {
                    SimIFace.Color color = skill.HasCategory(SkillCategory.Hidden) ? kHiddenTxtColor : kTxtColor;

                    List<global::Sims3.UI.ObjectPicker.ColumnInfo> list2 = new List<global::Sims3.UI.ObjectPicker.ColumnInfo>();

                    string str = skill.Name;
                    // Names starting with "*" are shown as the skill's GUID instead.
                    if (str.StartsWith("*")) str = skill.Guid.ToString();

                    global::Sims3.UI.ObjectPicker.TextColumn textColumn = new global::Sims3.UI.ObjectPicker.TextColumn(str);
                    textColumn.TextColor = color;
                    textColumn.TextStyle = kTxtStyle;
                    list2.Add(textColumn);
                    Skill.NonPersistableSkillData skillData = skill.NonPersistableData;
                    global::Sims3.UI.ObjectPicker.TextColumn textColumn2 = new global::Sims3.UI.ObjectPicker.TextColumn(skillData.SkillProductVersion.ToString());
                    // Gives the version column a numeric sort key so rows sort by value rather
                    // than by text.
                    textColumn2.SortValue = (int)(uint)skillData.SkillProductVersion;
                    textColumn2.TextColor = color;
                    textColumn2.TextStyle = kTxtStyle;
                    list2.Add(textColumn2);

                    // Stays empty when the target does not have the skill or has no skill manager,
                    // matching the header's tooltip.
                    string star = "";
                    if (sim.SkillManager != null)
                    {
                        Skill star2 = sim.SkillManager.GetElement(skill.Guid);
                        if (star2 != null)
                        {
                            star = star2.SkillLevel.ToString();
                        }
                    }
                    global::Sims3.UI.ObjectPicker.TextColumn textColumn3 = new global::Sims3.UI.ObjectPicker.TextColumn(star);
                    textColumn3.TextColor = color;
                    textColumn3.TextStyle = kTxtStyle;
                    list2.Add(textColumn3);

                    global::Sims3.UI.ObjectPicker.TextColumn textColumn4 = new global::Sims3.UI.ObjectPicker.TextColumn(skill.Guid.ToString());
                    textColumn4.TextColor = color;
                    textColumn4.TextStyle = kTxtStyle;
                    list2.Add(textColumn4);


                    list.Add(new global::Sims3.UI.ObjectPicker.RowInfo(skill, list2));
                }
                listObjs.Add(new global::Sims3.UI.ObjectPicker.TabInfo("Coupon", "Select Skill", list));
            }

            /// <summary>
            /// Walks every SkillNames value and skips any value that has no static skill.
            /// </summary>
            static List<Skill> GetSkillDataList()
            {
                Array values = SkillManager.sSkillEnumValues.GetValues();
                List<Skill> list2 = new List<Skill>();
                foreach (object val in values)
                {
                    SkillNames guid = (SkillNames)val;
                    Skill staticSkill = SkillManager.GetStaticSkill(guid);
                    if (staticSkill != null)
                    {
                        list2.Add(staticSkill);
                    }
                }
                return list2;
            }
        }

        protected override bool Run()
        {
            Skill skill = GetSelectedObject() as Skill;
            if (skill != null)
            {
                int currentLevel = 0;
                Skill elt = Target.SkillManager.GetElement(skill.Guid);
                if (elt != null)
                {
                    currentLevel = elt.SkillLevel;
                }
                // The suggested input is one above the current level, e.g. "4" for a sim at level
                // 3.
                string text = StringInputDialog.Show("Set Skill Level", "Current Level Is " + currentLevel, "" + (currentLevel + 1), true, 2);
                int skillLevel = 1;
                if (int.TryParse(text, out skillLevel))
                {
                    if (elt == null)
                    {
                        // The skill is added once the input parses, even if the entered level then
                        // causes no level-up.
                        elt = Target.SkillManager.AddElement(skill.Guid);
                    }
                    if (skillLevel == 0)
                    {
                        elt.ResetStats();
                    }
                    else if (skillLevel > elt.SkillLevel)
                    {
                        // Entering 15 for a skill whose maximum is 10 is clamped to 10.
                        skillLevel = Math.Min(skillLevel, elt.MaxSkillLevel);
                        // One pass per missing level, e.g. going from 3 to 5 runs twice; each pass
                        // forces the points for the next level and clears any gate that would
                        // block it.
                        for (int i = elt.SkillLevel; i < skillLevel; i++)
                        {
                            elt.ForceGainPointsForLevelUp();
                            if (elt.GatedFromLevelingUp)
                            {
                                elt.ForceLevelUpRequirementsComplete();
                            }
                        }
                    }
                }
            }
            // Always reports success, including when nothing was selected or the input was
            // rejected.
            return true;
        }
    }
}
