/*
 * Defines the Talk About Skill social, shown as a submenu of the Try To Impress menu with one
 * entry per skill. AddInteractions scores every skill that exists and is not hidden for adult
 * humans, and sorts the scores high to low through ImpressMerticTuple. It offers the best
 * positive-scoring skills first and removes each one from the allowed list. The remaining slots,
 * up to kMaximumNumberOfSkillsInPieMenu, are filled from the leftover skills, starting at an index
 * from CelebrityManager.GetRandomSeed and wrapping around the list. Each entry is a new Definition
 * holding its skill, which GetInteractionName and GetPath use to label and place it.
 */
using System;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem {
    public sealed class TalkAboutSkill : SocialInteractionA, ICelebrityImpressInteraction {
        [Tunable, TunableComment("If both the participants have the same skill, we grant a bonus " +
            "impress points. At the same time, if actor doesn't have the skill but picks a skill " +
            "that the celebrity possesses, we grant the same bonus impress points. Positive floats. " +
            "Length: 5. i.e. for every celebrity level from 1 through 5.")]
        public static float[] kBonusImpressPointsForSameSkillOrGoodChoiceOfSkill = new float[] { 10, 13, 15, 18, 20 };

        [Tunable, TunableComment("The Try To Impress... Talk About Skills... will show at most " +
            "these many skills in its nested pie menu. Positive Integer. Initial GPE default: 12.")]
        public static int kMaximumNumberOfSkillsInPieMenu = 12;

        [Tunable, TunableComment("The Try To Impress... Talk About Skills... will show at most " +
            "these many best option skills in its nested pie menu i.e. these are skills with the " +
            "highest yielding impress points. Positive Integer. This number should be smaller than " +
            "kMaximumNumberOfSkillsInPieMenu. Initial GPE default: 5.")]
        public static int kMaximumNumberOfBestChoiceSkillsInPieMenu = 5;

        /// <summary>
        /// Root definition with no skill set; its AddInteractions builds the per-skill entries.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        public sealed class Definition : SocialInteractionA.Definition {
            private const string kLocalizationKeyNoSkillHighEnough = "NoSkillsHighEnough";

            /// <summary>
            /// The skill this entry talks about; SkillNames.None marks the submenu root in
            /// GetInteractionName and GetPath.
            /// </summary>
            public SkillNames Skill;

            public Definition() : base("Talk About Skill", new string[0], null, false) {}
            public Definition( SkillNames skill ) : base("Talk About Skill", new string[0], null,
                false)
            {
                Skill = skill;
            }

            protected override InteractionInstance CreateInstance( ref InteractionInstanceParameters parameters ) {
                SocialInteractionA interaction = new TalkAboutSkill();
                interaction.Init(ref parameters);
                return interaction;
            }

            protected override void AddInteractions( InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results ) {
                // Both lists are created lazily together, so a null list after the loop means no
                // skill qualified and no entry is added.
                List<ulong> listOfAllowedSkillNames = null;
                List<ImpressMerticTuple> listForBestChoiceSkills = null;

                foreach (SkillNames skillName in SkillManager.sSkillEnumValues.GetValues()) {
                    Skill skill = SkillManager.GetStaticSkill(skillName);
                    // The hidden check always uses the adult human flags, whatever the actor's
                    // age.
                    if (skill != null && !skill.IsHiddenSkill(CASAGSAvailabilityFlags.HumanAdult)) {
                        if (listOfAllowedSkillNames == null) {
                            listOfAllowedSkillNames = new List<ulong>();
                        }

                        listOfAllowedSkillNames.Add(((ulong)skillName));

                        if (listForBestChoiceSkills == null) {
                            listForBestChoiceSkills = new List<ImpressMerticTuple>();
                        }

                        // Each skill is scored against this target, so the best skills can be
                        // ranked after sorting.
                        float score = CelebrityManager.GetCelebrityImpressPointsForTalkAboutSkill(actor, target, skillName, false);
                        ImpressMerticTuple tuple = new ImpressMerticTuple((ulong) skillName, score);
                        listForBestChoiceSkills.Add(tuple);
                    }
                }

                if ((listForBestChoiceSkills == null) || (listOfAllowedSkillNames == null)) {
                    return;
                }

                // Sorts in descending order, so index 0 has the highest score.
                listForBestChoiceSkills.Sort();

                // Counts entries from both loops, so kMaximumNumberOfSkillsInPieMenu caps the best
                // choices and the fill together; with the defaults that means up to 5 best
                // choices, then fill to 12 in total.
                int skillOptionIndex = 0;

                // The checks allow at most as many best-choice options as the tunable; with the
                // default 5 up to five can be added.
                for (int bestChoiceIndex = 0;
                    ((bestChoiceIndex < listForBestChoiceSkills.Count) &&
                    (skillOptionIndex < TalkAboutSkill.kMaximumNumberOfBestChoiceSkillsInPieMenu) &&
                    (skillOptionIndex < TalkAboutSkill.kMaximumNumberOfSkillsInPieMenu));
                    ++skillOptionIndex, ++bestChoiceIndex)
                {
                    ImpressMerticTuple tuple = listForBestChoiceSkills[bestChoiceIndex];
                    // The list is sorted descending, so the first non-positive score ends the best
                    // choices.
                    if (tuple.Score <= 0) {

                        // this means that there is no remaining skill of the Celebrity Sim
                        // known by the actor Sim and from whom the Celebrity Sim can gain
                        // impress points. Other skills are useless since we can always at least
                        // gain the generic 'talk about skills' impress points.

                        break;
                    }

                    // Metric holds the skill enum value cast to ulong; it is cast back to build
                    // the definition.
                    Definition interactionDefinition = new TalkAboutSkill.Definition(((SkillNames)tuple.Metric));
                    results.Add(new InteractionObjectPair(interactionDefinition, target));

                    // remove from the list so we don't add a pie menu option twice
                    listOfAllowedSkillNames.Remove(tuple.Metric);
                }

                // fill remaining skill options up to the maximum allowed limit in a sorted manner
                int countOfRemainingSkills = listOfAllowedSkillNames.Count;
                // countOfRemainingSkills stays fixed as the wrap-around divisor, while
                // remainingSkillOptions ends the fill after one full pass so no skill repeats.
                int remainingSkillOptions = countOfRemainingSkills;
                // Example: 6 leftovers, start index 4 and room for 3 entries give indices 4, 5, 0.
                // With no leftovers the fill loop does not run, so the modulo by zero is never
                // evaluated.
                int randomIndex = CelebrityManager.GetRandomSeed(actor, target, countOfRemainingSkills);

                for ( ; ((skillOptionIndex < TalkAboutSkill.kMaximumNumberOfSkillsInPieMenu) &&
                    (remainingSkillOptions > 0)); ++skillOptionIndex, --remainingSkillOptions)
                {
                    Definition interactionDefinition = new TalkAboutSkill.Definition((SkillNames)
                        listOfAllowedSkillNames[randomIndex]);

                    results.Add(new InteractionObjectPair(interactionDefinition, target));

                    // rotate around to the beginning of the list
                    randomIndex = ((randomIndex + 1) % countOfRemainingSkills);
                }
            }

            protected override string GetInteractionName( Sim s, Sim target, InteractionObjectPair interaction ) {
                // The root entry shows the submenu label; an entry with a real skill shows that
                // skill's localized name for the actor.
                if (Skill == SkillNames.None) {
                    return GetLocalizedTalkAboutSkillPieMenuPath(s.IsFemale);
                }

                return Skills.Skill.GetLocalizedSkillName(Skill, s.SimDescription);
            }

            public override string[] GetPath( bool isFemale ) {
                // The root's path is [impress menu]; a skill entry gets [impress menu, Talk About
                // Skill submenu], which nests the skills under the root.
                bool isUnknownSkill = (Skill == SkillNames.None);
                string[] result = new string[ isUnknownSkill ? 1 : 2 ];
                result[0] = CelebrityManager.GetLocalizedImpressPieMenuPath(isFemale);
                if (!isUnknownSkill) {
                    result[1] = GetLocalizedTalkAboutSkillPieMenuPath(isFemale);
                }

                return result;
            }

            protected override bool Test( Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback ) {
                // Only the shared celebrity test applies here; if no skill qualifies,
                // AddInteractions simply adds nothing.
                return CelebrityManager.CelebrityInteractionsCommonTest(a, target);
            }

            /// <summary>
            /// Used both as the root entry's name and as the submenu element in GetPath, which
            /// keeps the two labels identical.
            /// </summary>
            static string GetLocalizedTalkAboutSkillPieMenuPath( bool isFemale ) {
                return CelebrityManager.LocalizeString(isFemale,
                    "TalkAboutSkillMenuPath") + Localization.Ellipsis;
            }
        }
    }
}
