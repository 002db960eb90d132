/*
 * Debug menu that adds any static opportunity to the actor, first putting the actor into the
 * career the opportunity's name points to. AddInteractions lists every OpportunityNames value that
 * has a static opportunity, filed under submenus built from its category and name, with each entry
 * carrying its own Definition. When an entry is chosen, Run clears the actor's opportunity history
 * and hands off to DebugAddOpportunity. That method joins the career, forces unmet requirements,
 * and only then adds the opportunity. DebugAddOpportunity is public and static, and the by-name
 * debug interaction calls it too.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using System.Collections.Generic;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Opportunities
{
    internal sealed class DEBUG_AddOpportunity : ImmediateInteraction<Sim, Sim>
    {
        #region Debug helpers

        /// <summary>
        /// A sim already in the career keeps its job. Otherwise the current job is quit only once a
        /// location for the new career is found, because a sim holds only one occupation at a time.
        /// </summary>
        static bool AcquireJob(Sim actor, OccupationNames career)
        {
            Occupation occupation = actor.Occupation;
            // Matching by Guid means a sim already in the career returns true with its current job
            // left as it is.
            if (occupation != null && occupation.Guid == career)
            {
                return true;
            }

            CareerLocation location = Career.FindClosestCareerLocation(actor, career);
            if (location == null)
            {
                return false;
            }

            if (occupation != null)
            {
                occupation.LeaveJob(false, Career.LeaveJobReason.kQuit);
            }
            AcquireOccupationParameters parameters
                = new AcquireOccupationParameters(location, false, true);
            bool ret = actor.AcquireOccupation(parameters);
            return ret;
        }

        /// <summary>
        /// Maps the enum name's prefix to an occupation and tries to join it. Prefixes are tested
        /// in order and the first match wins; "AthleticCareer" maps to ProfessionalSports. A name
        /// with no listed prefix returns true with no career change.
        /// </summary>
        static bool JoinCareer(Sim actor, OpportunityNames opName)
        {
            string opNameStr = opName.ToString();

            if (opNameStr.StartsWith("Medical"))
            {
                return AcquireJob(actor, OccupationNames.Medical);
            }
            else if (opNameStr.StartsWith("Business"))
            {
                return AcquireJob(actor, OccupationNames.Business);
            }
            else if (opNameStr.StartsWith("Criminal"))
            {
                return AcquireJob(actor, OccupationNames.Criminal);
            }
            else if (opNameStr.StartsWith("Political"))
            {
                return AcquireJob(actor, OccupationNames.Political);
            }
            else if (opNameStr.StartsWith("Culinary"))
            {
                return AcquireJob(actor, OccupationNames.Culinary);
            }
            else if (opNameStr.StartsWith("LawEnforcement"))
            {
                return AcquireJob(actor, OccupationNames.LawEnforcement);
            }
            else if (opNameStr.StartsWith("Music"))
            {
                return AcquireJob(actor, OccupationNames.Music);
            }
            else if (opNameStr.StartsWith("Military"))
            {
                return AcquireJob(actor, OccupationNames.Military);
            }
            else if (opNameStr.StartsWith("Science"))
            {
                return AcquireJob(actor, OccupationNames.Science);
            }
            else if (opNameStr.StartsWith("Journalism"))
            {
                return AcquireJob(actor, OccupationNames.Journalism);
            }
            else if (opNameStr.StartsWith("AthleticCareer"))
            {
                return AcquireJob(actor, OccupationNames.ProfessionalSports);
            }
            return true;
        }

        /// <summary>
        /// Checks availability after joining the career. If the opportunity is unavailable, it
        /// forces the requirements once and checks again. If it is still unavailable the result is
        /// false, with a dialog naming the opportunity when bPrompt is set. Otherwise the result
        /// comes from AddOpportunityNow with bPrompt passed through.
        /// </summary>
        public static bool DebugAddOpportunity(Sim Actor, Opportunity op, bool bPrompt)
        {
            JoinCareer(Actor, op.Guid);

            if (!op.IsAvailable(Actor))
            {
                op.TryForceRequirements(Actor, null);

                if (!op.IsAvailable(Actor))
                {
                    if (bPrompt)
                    {
                        SimpleMessageDialog.Show("", Localization.LocalizeString("Gameplay/Debug:OpportunityFulfillFail", op.ToString()));
                    }
                    return false;
                }
            }

            return Actor.OpportunityManager.AddOpportunityNow(op.Guid, bPrompt, false);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Always returns true, even when the add fails, because DebugAddOpportunity reports
        /// failures in a dialog. The parameterless Singleton has no opportunity and does nothing.
        /// </summary>
        protected override bool Run()
        {
            Definition myDefinition = (InteractionDefinition as Definition);
            Opportunity opp = myDefinition.Opportunity;
            if (opp != null)
            {
                Actor.OpportunityManager.ClearOpportunityHistory();
                DebugAddOpportunity(Actor, opp, true);
            }
            
            return true;
        }

        #endregion

        public static readonly InteractionDefinition Singleton = new Definition();

        #region Definition

        [DoesntRequireTuning]
        private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_AddOpportunity>
        {
            /// <summary>
            /// Set per menu entry by AddInteractions. MenuText is the full enum name shown as the
            /// item, and MenuPath is the chain of submenus above it.
            /// </summary>
            public Opportunity Opportunity;
            public string MenuText;
            public string[] MenuPath;

            public Definition()
            {
            }

            public Definition(Opportunity opportunity, string menuText, string[] menuPath)
            {
                this.Opportunity = opportunity;
                this.MenuText = menuText;
                this.MenuPath = menuPath;
            }

            public override string[] GetPath(bool isFemale)
            {
                return MenuPath;
            }

            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return MenuText;
            }

            /// <summary>
            /// Greys out an entry while the actor has any opportunity in the same category, not
            /// just this one.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // We shouldn't try to add an opportunity we already have...
                return a.OpportunityManager != null && !a.HasOpportunity(Opportunity.OpportunityCategory);
            }

            /// <summary>
            /// The path always starts with Opportunities... and Add Opportunity.... It then adds
            /// one category folder, checked in the order career, skill, adventure (with a China,
            /// Egypt, France or Other subfolder), social group, day job, dare, and no folder when
            /// none of these applies.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
            {
                foreach (OpportunityNames opName in System.Enum.GetValues(typeof(OpportunityNames)))
                {
                    Opportunity opportunity = OpportunityManager.GetStaticOpportunity(opName);
                    if (opportunity != null)
                    {
                        List<string> menuPath = new List<string>();
                        menuPath.Add("Opportunities...");
                        menuPath.Add("Add Opportunity...");
                        if (opportunity.IsCareer)
                        {
                            menuPath.Add("Careers...");
                        }
                        else if (opportunity.IsSkill)
                        {
                            menuPath.Add("Skills...");
                        }
                        else if (opportunity.IsAdventure)
                        {
                            menuPath.Add("Adventure...");
                            if (opportunity.IsAdventureChina)
                            {
                                menuPath.Add("China...");
                            }
                            else if (opportunity.IsAdventureEgypt)
                            {
                                menuPath.Add("Egypt...");
                            }
                            else if (opportunity.IsAdventureFrance)
                            {
                                menuPath.Add("France...");
                            }
                            else
                            {
                                menuPath.Add("Other...");
                            }
                        }
                        else if (opportunity.IsSocialGroup)
                        {
                            menuPath.Add("SocialGroup...");
                        }
                        else if (opportunity.IsDayJob)
                        {
                            menuPath.Add("DayJob...");
                        }
                        else if (opportunity.IsDare)
                        {
                            menuPath.Add("Dare...");
                        }

                        // The last folder groups names by their first underscore-separated piece,
                        // skipping a leading piece that parses as a ProductVersion. For example, a
                        // name A_B_C gets the folder "B..." when A is a ProductVersion and "A..."
                        // otherwise, and a name without underscores gets a folder of its own.
                        string optionName = opName.ToString();
                        string[] split = optionName.Split('_');
                        string name;
                        object obj;
                        if (ParserFunctions.TryParseEnumType(
                            typeof(ProductVersion),
                            split[0], out obj, false))
                        {
                            name = split[1];
                        }
                        else
                        {
                            name = split[0];
                        }
                        menuPath.Add(name + "...");

                        // The item text keeps the full enum name, so names that share a folder
                        // still show distinct items.
                        Definition definition = new Definition(opportunity, optionName, menuPath.ToArray());
                        results.Add(new InteractionObjectPair(definition, target));
                    }
                }
            }
        }
        #endregion
    }
}
