/*
 * Picks a display name for a social action key from conditional entries registered per key. Each
 * entry depends on the actor's career and level, skill level, trait, age, or a working relation
 * with the target. Add appends entries in registration order and SpecificName walks them in that
 * order. A reflected naming function or an opportunity entry returns at once. Otherwise each plain
 * entry that passes overwrites the result and passive key, so the last passing one wins before
 * localization.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using System.Reflection;

namespace Sims3.Gameplay.Socializing
{
    public class ActionNameData
    {
        public readonly string Key;

        public readonly OccupationNames Career;

        public readonly int CareerLevel;

        public readonly SkillNames Skill;

        public readonly int SkillLevel;

        public readonly TraitNames ActorTrait;

        public readonly bool OnlyWithCoworkerOrBoss;

        public readonly string Name;

        public readonly string PassiveName;

        public readonly bool UseOpportunityName;

        public readonly MethodInfo Function;

        public readonly MethodInfo PassiveFunction;

        public readonly CASAgeGenderFlags ActorAge;

        public ActionNameData(string key, string career, int careerLevel, string skill, int skillLevel, string actorTrait, CASAgeGenderFlags actorAge, bool onlyWithCoworkerOrBoss, string name, string passiveName, bool useOpportunityName, MethodInfo function, MethodInfo passiveFunction)
        {
            Key = key;
            // An empty career string means Undefined, which SpecificName treats as no career
            // requirement. Empty skill or trait strings leave those fields at their default enum
            // value.
            if (career != "")
            {
                ParserFunctions.TryParseEnum(career, out Career, OccupationNames.Undefined);
            }
            else
            {
                Career = OccupationNames.Undefined;
            }
            CareerLevel = careerLevel;
            if (skill != "")
            {
                ParserFunctions.TryParseEnum(skill, out Skill, SkillNames.None);
            }
            SkillLevel = skillLevel;
            if (actorTrait != "")
            {
                ParserFunctions.TryParseEnum(actorTrait, out ActorTrait, TraitNames.Unknown);
            }
            ActorAge = actorAge;
            OnlyWithCoworkerOrBoss = onlyWithCoworkerOrBoss;
            // Both names become localization keys under the ActionNames table, even when the name
            // is empty. With a Function set, Name is passed to it as its first argument.
            Name = "Gameplay/Excel/Socializing/ActionNames:" + name;
            PassiveName = "Gameplay/Excel/Socializing/ActionNames:" + passiveName;
            UseOpportunityName = useOpportunityName;
            Function = function;
            PassiveFunction = passiveFunction;
        }

        public static void Add(ActionNameData data)
        {
            List<ActionNameData> list;
            if (!sData.TryGetValue(data.Key, out list))
            {
                list = new List<ActionNameData>();
                sData[data.Key] = list;
            }

            list.Add(data);
        }

        /// <summary>
        /// True only when the key has exactly one entry and that entry uses the opportunity name.
        /// </summary>
        public static bool IsOpportunityInteraction(string actionKey)
        {
            List<ActionNameData> list;
            if (sData.TryGetValue(actionKey, out list) && list.Count == 1)
            {
                return list[0].UseOpportunityName;
            }

            return false;
        }
        
        private static Dictionary<string, List<ActionNameData>> sData = new Dictionary<string, List<ActionNameData>>();

        /// <summary>
        /// An unknown key returns the key wrapped in asterisks, not localized. Names from a
        /// Function or an opportunity are returned without localization; the plain-entry result is
        /// localized with target, actor, parameter. passiveKeyLocalized is set only when a passive
        /// function supplied the passive key.
        /// </summary>
        public static string SpecificName(bool isFemale, string key, ref string passiveKey, ref bool passiveKeyLocalized, Sim target, Sim actor, SimDescription parameter)
        {
            string result = "";
            if (sData.ContainsKey(key))
            {
                List<ActionNameData> list = sData[key];
                foreach (ActionNameData data in list)
                {
                    if (data.Function == null)
                    {
                        if (data.UseOpportunityName)
                        {
                            // Returns the first opportunity whose target object is the target; if
                            // none match, it returns the literal "Opportunity Error". Either way,
                            // later entries and other conditions are skipped.
                            foreach (Opportunity opportunity in actor.OpportunityManager.List)
                            {
                                if (opportunity.TargetObject == target)
                                {
                                    result = opportunity.TargetInteractionName;
                                    return result;
                                }
                            }

                            result = "Opportunity Error";
                            return result;
                        }

                        if (data.Career != OccupationNames.Undefined && (actor.Occupation == null || actor.Occupation.Guid != data.Career || actor.Occupation.Level < data.CareerLevel))
                        {
                            continue;
                        }

                        if (data.Skill != SkillNames.None && actor.SkillManager.GetSkillLevel(data.Skill) < (float)data.SkillLevel)
                        {
                            continue;
                        }

                        if (data.ActorTrait != TraitNames.Unknown && !actor.TraitManager.HasElement(data.ActorTrait))
                        {
                            continue;
                        }

                        // ActorAge works as an exclusion mask: an entry is skipped when the
                        // actor's age shares any bit with it.
                        if ((data.ActorAge & actor.SimDescription.Age) != CASAgeGenderFlags.None)
                        {
                            continue;
                        }
                        
                        if (data.OnlyWithCoworkerOrBoss && !Occupation.HaveWorkingRelation(actor, target))
                        {
                            continue;
                        }

                        // Later passing entries replace this, so the last matching entry in
                        // registration order wins.
                        result = data.Name;
                    }
                    else
                    {
                        // Both functions receive the same arguments: the entry's Name key, actor,
                        // target and parameter.
                        object[] args = new object[]
						{
							data.Name,
						    actor,
                            target,
						    parameter
						};
                        string name = (string)data.Function.Invoke(null, args);
                        if (data.PassiveFunction != null)
                        {
                            passiveKeyLocalized = true;
                            passiveKey = (string)data.PassiveFunction.Invoke(null, args);
                        }
                        else
                        {
                            passiveKey = data.PassiveName;
                        }

                        result = name;
                        return result;
                    }

                    // Skipped entries do not reach this line, so the passive key comes from the
                    // last entry that passed.
                    passiveKey = data.PassiveName;
                }

                return Localization.LocalizeString(isFemale, result, new object[]
				{
					target,
					actor,
					parameter
				});
            }

            return "**** " + key + " ****";
        }

    }
}
