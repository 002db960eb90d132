/*
 * Adds debug interactions on a Sim, grouped under an "Opportunities..." submenu, for testing the
 * opportunity system. The localization test walks every OpportunityNames value, adds each
 * opportunity to the acting Sim, reads its texts, wipes the Sim's opportunities, history and
 * skills, then sorts the results into four groups and passes each group to LogMessage. The other
 * interactions act on the target Sim: showing when its next opportunity call is due, clearing its
 * opportunity history, rescheduling the call, or placing it right away. The localization test
 * needs no tuning and any Sim may run it; the target-side interactions gate on the target's
 * OpportunityManager or age.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.UI.Controller;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Opportunities
{
    sealed class DEBUG_OpportunitiesLocalizationTest : ImmediateInteraction<Sim, Sim>
    {
        /// <summary>
        /// Shared definition instance through which this interaction is offered; Definition gives
        /// it a fixed name, the submenu path and a Test that always passes.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_OpportunitiesLocalizationTest>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return "Opportunities Localization Test";
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { "Opportunities..." };
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        /// <summary>
        /// Builds an indent of three spaces per level, so level 2 gives six spaces; the GUID label
        /// and message are accepted alongside it.
        /// </summary>
        static void LogMessage(string guidAsString, string message, int indentCount)
        {
            StringBuilder indentBuilder = new StringBuilder("");

            for (int i = 0; i < indentCount; i++)
            {
                indentBuilder.Append("   ");
            }
        }

        /// <summary>
        /// Holds one opportunity's test result: its enum name and, for opportunities that could be
        /// added, the texts read from the active instance.
        /// </summary>
        class OpportunityInfo : IComparable
        {
            public string GuidString = string.Empty;
            public string Name = string.Empty;
            public string Description = string.Empty;
            public string Progress = string.Empty;
            public string Hint = string.Empty;
            public string Completion = string.Empty;
            public string Failure = string.Empty;
            public bool ProperlyLocalized = false;

            /// <summary>
            /// Used for opportunities that were cut or could not be added, so every text field
            /// stays empty and ProperlyLocalized stays false.
            /// </summary>
            public OpportunityInfo(string guid)
            {
                GuidString = guid;
            }

            public OpportunityInfo(string guid, string name, string desc, string prog, string hint, string compl, string fail, bool localized)
            {
                GuidString = guid;
                Name = name;
                Description = desc;
                Progress = prog;
                Hint = hint;
                Completion = compl;
                Failure = fail;
                ProperlyLocalized = localized;
            }

            public void PrintInfo()
            {
                // The status line is always written, so cut and failed entries also report as
                // improperly localized.
                LogMessage(GuidString, (this.ProperlyLocalized) ? "Appears to be properly localized." : "Appears to be improperly localized.", 2);

                // Entries built with only a GUID have an empty Name, so they print only the status
                // line above.
                if (!string.IsNullOrEmpty(Name))
                {
                    LogMessage(GuidString + " Name", Name, 3);
                    LogMessage(GuidString + " Description", Description, 3);
                    LogMessage(GuidString + " Progress", Progress, 3);
                    LogMessage(GuidString + " Hint", Hint, 3);
                    LogMessage(GuidString + " Completion", Completion, 3);

                    // Failure is empty for opportunities with no timeout, as set in Run, so that
                    // line is left out for them.
                    if (Failure != string.Empty)
                    {
                        LogMessage(GuidString + " Failure", Failure, 3);
                    }
                }
            }

            /// <summary>
            /// Sorting orders entries by their enum name string using the current culture's
            /// comparison; passing anything other than an OpportunityInfo makes the cast yield null
            /// and the member access throw.
            /// </summary>
            public int CompareTo(object obj)
            {
                OpportunityInfo oppInfo = obj as OpportunityInfo;
                return this.GuidString.CompareTo(oppInfo.GuidString);
            }
        }

        /// <summary>
        /// Treats a leftover brace or a triple asterisk as a sign of unlocalized text, so "Deliver
        /// {0} items" gives false and "Deliver the package" gives true.
        /// </summary>
        bool IsProperlyLocalized(string testString)
        {
            return !testString.Contains("{") && !testString.Contains("***");
        }

        public override void Cleanup()
        {
        }

        /// <summary>
        /// Checks each opportunity one at a time on the acting Sim, because the Sim's state is
        /// wiped after each one so the next is read from a clean start.
        /// </summary>
        protected override bool Run()
        {
            List<OpportunityInfo> properlyLocalized = new List<OpportunityInfo>();
            // Holds opportunities whose texts failed IsProperlyLocalized; it is printed under the
            // "Improperly Localized" heading.
            List<OpportunityInfo> amibiguouslyLocalized = new List<OpportunityInfo>();
            List<OpportunityInfo> failed = new List<OpportunityInfo>();
            List<OpportunityInfo> cut = new List<OpportunityInfo>();

            OpportunityNames[] allOppNames = (OpportunityNames[])Enum.GetValues(typeof(OpportunityNames));
            // Undefined is skipped in the loop, so it is subtracted from the total used for the
            // summary percentages.
            int totalAmount = allOppNames.Length - 1;

            foreach (OpportunityNames name in allOppNames)
            {
                if (name != OpportunityNames.Undefined)
                {
                    string asString = name.ToString();

                    // A null static opportunity means the enum value has no opportunity data, and
                    // it is filed under the "Cut" group.
                    Opportunity opportunity = OpportunityManager.GetStaticOpportunity(name);
                    if (opportunity != null)
                    {
                        if (DEBUG_AddOpportunity.DebugAddOpportunity(Actor, opportunity, false))
                        {
                            // The added opportunity is found again by its category, since the
                            // active opportunity is looked up per category.
                            Opportunity activeOpp = Actor.OpportunityManager.GetActiveOpportunity(opportunity.OpportunityCategory);

                            if (activeOpp != null)
                            {
                                string name2 = activeOpp.Name;
                                string description = activeOpp.Description;
                                string progressText = activeOpp.ProgressText;
                                string hint = activeOpp.Hint;
                                string completeText = activeOpp.CompletionText;
                                // Failure text only matters when the opportunity can time out, so
                                // a zero Timeout leaves it empty; an empty string passes
                                // IsProperlyLocalized.
                                string failText = (activeOpp.Timeout == 0) ? string.Empty : activeOpp.FailureText;

                                // One bad field is enough to place the whole opportunity in the
                                // improperly localized group.
                                if (!IsProperlyLocalized(name2) || !IsProperlyLocalized(description) || !IsProperlyLocalized(progressText) || !IsProperlyLocalized(hint) || !IsProperlyLocalized(completeText) || !IsProperlyLocalized(failText))
                                {
                                    amibiguouslyLocalized.Add(new OpportunityInfo(asString, name2, description, progressText, hint, completeText, failText, false));
                                }
                                else
                                {
                                    properlyLocalized.Add(new OpportunityInfo(asString, name2, description, progressText, hint, completeText, failText, true));
                                }


                                // Clean account
                                Actor.OpportunityManager.CancelAllOpportunities();
                                // Cancelling, clearing history and removing skills means the next
                                // opportunity in the same category is not blocked or mixed up with
                                // this one; this wipes real state on the acting Sim and runs only
                                // when an active opportunity was found.
                                Actor.OpportunityManager.ClearOpportunityHistory();

                                Actor.SkillManager.RemoveAllElements();
                            }
                            else
                            {
                                // Adding reported success but nothing is active in that category,
                                // so it counts as a failed add.
                                failed.Add(new OpportunityInfo(asString));
                            }
                        }
                        else
                        {
                            // DebugAddOpportunity refused the opportunity, filed under the "Could
                            // Not Be Added" group.
                            failed.Add(new OpportunityInfo(asString));
                        }
                    }
                    else
                    {
                        cut.Add(new OpportunityInfo(asString));
                    }
                }
            }

            // Sorting uses OpportunityInfo.CompareTo, so each group is listed alphabetically by
            // enum name.
            properlyLocalized.Sort();
            amibiguouslyLocalized.Sort();
            failed.Sort();
            cut.Sort();

            LogMessage("***Properly Localized***", string.Format("Count: {0}", properlyLocalized.Count), 0);
            foreach (OpportunityInfo oppInfo in properlyLocalized)
            {
                oppInfo.PrintInfo();
            }

            LogMessage("***Improperly Localized***", string.Format("Count: {0}", amibiguouslyLocalized.Count), 0);
            foreach (OpportunityInfo oppInfo in amibiguouslyLocalized)
            {
                oppInfo.PrintInfo();
            }

            LogMessage("***Could Not Be Added***", string.Format("Count: {0}", failed.Count), 0);
            foreach (OpportunityInfo oppInfo in failed)
            {
                oppInfo.PrintInfo();
            }

            LogMessage("***Cut???***", string.Format("Count: {0}", cut.Count), 0);
            foreach (OpportunityInfo oppInfo in cut)
            {
                oppInfo.PrintInfo();
            }


            // Each percentage is the count over totalAmount rounded to three decimals and then
            // scaled, so 1 of 3 gives 0.333 and shows about 33.3.
            LogMessage("***Summary***", string.Format("Num properly localized: {0}/{1}. {2}%", properlyLocalized.Count, totalAmount, (float)(Math.Round((float)properlyLocalized.Count / (float)totalAmount, 3)) * 100f), 0);
            LogMessage("***Summary***", string.Format("Num improperly localized: {0}/{1}. {2}%", amibiguouslyLocalized.Count, totalAmount, (float)(Math.Round((float)amibiguouslyLocalized.Count / (float)totalAmount, 3)) * 100f), 0);
            LogMessage("***Summary***", string.Format("Num requirements fail: {0}/{1}. {2}%", failed.Count, totalAmount, (float)(Math.Round((float)failed.Count / (float)totalAmount, 3)) * 100f), 0);
            LogMessage("***Summary***", string.Format("Num cut (not in spreadsheet): {0}/{1}. {2}%", cut.Count, totalAmount, (float)(Math.Round((float)cut.Count / (float)totalAmount, 3)) * 100f), 0);

            SimpleMessageDialog.Show("Done", "Localization test complete.");

            return true;
        }
    }

    sealed class DEBUG_ShowTimeToOpportunityCall : ImmediateInteraction<Sim, Sim>
    {
        /// <summary>
        /// Shared definition instance; its Test allows only young adult or older targets.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, DEBUG_ShowTimeToOpportunityCall>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return "Show Time To Opportunity Call";
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { "Opportunities..." };
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               return (target.SimDescription).YoungAdultOrAbove;
            }
        }

        protected override bool Run()
        {
            // An invalid handle means no call is scheduled, so the "no call" message is shown
            // instead of a time.
            if (Target.OpportunitiesAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                // The alarm gives time remaining in hours; converting it to ticks and adding the
                // current tick count turns it into an absolute game time, so 2.5 hours left from
                // 9:00 shows 11:30.
                float timeLeft = AlarmManager.Global.GetTimeLeft(Target.OpportunitiesAlarmHandle, TimeUnit.Hours);
                long ticks = SimClock.ConvertToTicks(timeLeft, TimeUnit.Hours);
                DateAndTime newTime = new DateAndTime(SimClock.CurrentTime().Ticks + ticks);

                SimpleMessageDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Debug:OpportunityCall", newTime.ToString()));
            }
            else
            {
                SimpleMessageDialog.Show("", StringTable.GetLocalizedString("Gameplay/Debug:OpportunityNoCall"));
            }

            return true;
        }
    }

    sealed class DEBUG_ClearOpportunityHistory : ImmediateInteraction<Sim, Sim>
    {
        /// <summary>
        /// Shared definition instance; its Test requires the target to have an OpportunityManager,
        /// which Run relies on.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, DEBUG_ClearOpportunityHistory>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return "Clear Opportunity History";
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { "Opportunities..." };
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return (target.OpportunityManager != null);
            }
        }

        protected override bool Run()
        {
            // Only the history is cleared; active opportunities and scheduled calls on the target
            // are left alone.
            Target.OpportunityManager.ClearOpportunityHistory();

            return true;
        }
    }

    sealed class DEBUG_RescheduleOpportunityCall : ImmediateInteraction<Sim, Sim>
    {
        /// <summary>
        /// Shared definition instance; offered only when the target has an OpportunityManager.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, DEBUG_RescheduleOpportunityCall>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return "Reschedule Opportunity Call";
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { "Opportunities..." };
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return (target.OpportunityManager != null);
            }
        }

        protected override bool Run()
        {
            // Goes through the Sim's own scheduling method rather than the alarm manager directly.
            Target.DEBUG_ScheduleOpportunityCallForOneHourFromNow();

            return true;
        }
    }

    sealed class DEBUG_PlaceOpportunityCallNow : ImmediateInteraction<Sim, Sim>
    {
        /// <summary>
        /// Shared definition instance; offered only when the target has an OpportunityManager.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, DEBUG_PlaceOpportunityCallNow>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return "Place Opportunity Call Now";
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { "Opportunities..." };
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return (target.OpportunityManager != null);
            }
        }

        protected override bool Run()
        {
            // Places the call at once through the Sim, without waiting for the scheduled alarm.
            Target.PlaceOpportunityCall();

            return true;
        }
    }
}
