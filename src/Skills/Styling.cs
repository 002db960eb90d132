/*
 * Runs the Sim makeover flow. It decides whether a Sim may be styled and rolls the makeover
 * outcome and the reactions of customer and styler. It also applies makeover uniforms, opens CAS
 * in stylist mode, and settles payment, relationships, buffs, events and Stylist career job tasks
 * afterwards. The rolls are built to chain: GetCustomerReactionType takes a MakeoverOutcome, and
 * GetStylerReactionType and DoPayment take the customer's reaction. The CASChangeReporter
 * singleton carries state across the steps: DisplayCAS clears it before CAS opens, later steps ask
 * whether anything changed, and PostMakeover clears it last. Uniform names are parsed from the
 * MakeoverUniforms data into a static table that the outfit loaders pick from at random.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.UI;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Static helpers with no instance state; the static fields in the Tuning region, including the
    /// uniform table and the payment notice flag, are shared by every caller.
    /// </summary>
    public static class Styling
    {
        #region Localization

        private const string sLocalizationKey = "Gameplay/Skills/Styling";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return LocalizeString(false, name, parameters);
        }

        /// <summary>
        /// Builds the full key by joining the class prefix and the name with a colon, so the name
        /// TransformedTooltip becomes Gameplay/Skills/Styling:TransformedTooltip. The gender flag
        /// is passed through so a gendered string can be chosen; the short overload always passes
        /// false.
        /// </summary>
        private static string LocalizeString(bool bIsFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(bIsFemale, sLocalizationKey + ":" + name, parameters);
        }

        #endregion

        #region Code for Entering & Exiting the Makeover CAS

        /// <summary>
        /// Opens CAS in stylist mode for simInCAS and blocks the calling script until CAS has been
        /// left, then reports changes and updates Stylist job tasks. It returns false without
        /// opening CAS when a save is running, when the interaction state semaphore cannot be
        /// taken, or when the deciding Sim is not in the active household. tookSemaphore tells the
        /// caller whether the semaphore was taken, and it can be true on a false return from the
        /// household check.
        /// </summary>
        public static bool DisplayCAS(Sim simInCAS, Sim stylerSim, ref bool tookSemaphore, bool forceFailureOutfit)
        {
            if (Sims3.Gameplay.UI.Responder.Instance.OptionsModel.SaveGameInProgress)
            {
                return false;
            }
            // Assigned before the later early returns, so the caller learns the semaphore state
            // even when the household check fails.
            tookSemaphore = GameStates.WaitForInteractionStateChangeSemaphore(simInCAS, ExitReason.Default);
            if (!tookSemaphore)
            {
                return false;
            }
            // The household check uses the styler, or simInCAS when no styler is given, so a
            // self-makeover needs simInCAS itself to be in the active household.
            Sim sim = stylerSim;
            if (sim == null)
            {
                sim = simInCAS;
            }
            if (sim.Household != Household.ActiveHousehold)
            {
                return false;
            }
            // Yields the script with Sleep(0) until the game is unpaused and no move dialog is
            // open; the loop has no timeout.
            while (Gameflow.CurrentGameSpeed == Sims3.SimIFace.Gameflow.GameSpeed.Pause || MoveDialog.InProgress())
            {
                Simulator.Sleep(0);
            }
            StyledNotification notification = null;
            // A task notification is built only when the styler is in the Stylist career and its
            // current Makeover job targets this Sim. It shows the job title, then one dash line
            // per task description from GetTaskNames, and stays open while CAS runs.
            if (stylerSim != null)
            {
                ActiveCareer.ActiveCareers.Stylist career = stylerSim.Occupation as ActiveCareer.ActiveCareers.Stylist;
                if (career != null)
                {
                    ActiveCareer.ActiveCareers.Stylist.Makeover makeoverJob = career.CurrentJob as ActiveCareer.ActiveCareers.Stylist.Makeover;
                    if (makeoverJob != null && makeoverJob.MakeoverTarget == simInCAS)
                    {
                        string text = makeoverJob.JobTitle + ":\n\n";
                        Dictionary<uint, TaskInfo> currentTasks = career.GetTaskNames();
                        foreach (TaskInfo taskInfo in currentTasks.Values)
                        {
                            text = text + "- " + taskInfo.TaskDescription + "\n";
                        }
                        StyledNotification.Format format = new StyledNotification.Format(text, StyledNotification.NotificationStyle.kGameMessagePositive);
                        notification = StyledNotification.Show(format);
                    }
                }
            }
            // Cleared before entering CAS so the reporter records only the edits made in this
            // session; UpdateJobTrackerIfNecessary, the completion callback and PostMakeover later
            // read these flags.
            CASChangeReporter.Instance.ClearChanges();
            GameStates.TransitionToCASStylistMode();
            // CAS starts on the Sim's current outfit category, at outfit index 0.
            CASLogic.GetSingleton().LoadSim(simInCAS.SimDescription, simInCAS.CurrentOutfitCategory, 0);
            if (forceFailureOutfit)
            {
                // For a forced failure, the outfit the Sim leaves CAS in is overridden to the
                // first MakeoverFailure outfit, and the face painting timer for the Sim is
                // removed.
                CASLogic.GetSingleton().SetOverrideExitOutfit(OutfitCategories.MakeoverFailure, 0);
                FacePaintingBooth.RemoveTimer(simInCAS.SimDescription);
            }
            // Waits until the next in-world state is live mode, which is how this method detects
            // that the player has left CAS; everything below runs after CAS.
            while (GameStates.NextInWorldStateId != InWorldState.SubState.LiveMode)
            {
                Simulator.Sleep(0);
            }
            // Change events are sent only for a normal makeover; a forced failure sends none, even
            // if the player edited the Sim.
            if (!forceFailureOutfit)
            {
                CASChangeReporter.Instance.SendChangedEvents(simInCAS);
            }
            if (notification != null)
            {
                notification.CloseNow();
            }
            // forceFailureOutfit is passed as the epic failure flag, so a forced failure never
            // updates the job tracker.
            UpdateJobTrackerIfNecessary(simInCAS, stylerSim, forceFailureOutfit);
            return true;
        }

        #endregion

        #region Makeover Outcome

        /// <summary>
        /// Result of the makeover roll; EpicFailure is a rarer kind of failure picked by a second
        /// roll in GetMakeoverOutcome.
        /// </summary>
        public enum MakeoverOutcome
        {
            Success,
            Failure,
            EpicFailure
        }

        /// <summary>
        /// Rolls failure with the chance from GetMakeoverFailureChance. On failure it rolls again
        /// with kMakeoverEpicVsNormalFailureChance to pick epic over normal failure. Example with a
        /// playable Sim and styler skill 5: the failure chance is 0.3, so Success is 70%,
        /// EpicFailure is 0.3 × 0.15 = 4.5% and Failure is 25.5%.
        /// </summary>
        public static MakeoverOutcome GetMakeoverOutcome(Sim stylee, Sim styler, bool enteringCAS)
        {
            int stylerSkillLevel = styler.SkillManager.GetSkillLevel(SkillNames.Styling);
            bool bothSimsNpc = stylee.IsNPC && styler.IsNPC;
            float failureChance = GetMakeoverFailureChance(stylerSkillLevel, bothSimsNpc);
            MakeoverOutcome outcome = MakeoverOutcome.Success;
            bool isFailure = RandomUtil.RandomChance01(failureChance);
            if (isFailure)
            {
                // When entering CAS with a stylee already in the MakeoverFailure category, the
                // epic branch is skipped and any failure becomes a normal Failure.
                bool showEpicFailureOutfit = !enteringCAS || stylee.CurrentOutfitCategory != OutfitCategories.MakeoverFailure;
                if (showEpicFailureOutfit && RandomUtil.RandomChance01(kMakeoverEpicVsNormalFailureChance))
                {
                    outcome = MakeoverOutcome.EpicFailure;
                }
                else
                {
                    outcome = MakeoverOutcome.Failure;
                }
            }
            return outcome;
        }

        #endregion

        #region Failure Chance

        // Returns a value between 0 and 1
        private static float GetMakeoverFailureChance(int stylerSkillLevel, bool bothSimsNpc)
        {
            // A non-negative skill level indexes the 11-entry per-level table directly, so levels
            // are expected to be 0 to 10; a negative level uses the no-skill value. Pairs where
            // both Sims are NPCs use the NPC tuning. For example, level 3 gives 0.2 for NPC pairs
            // and 0.4 otherwise, and no skill gives 0.2 or 0.75.
            float failureChance;
            if (stylerSkillLevel >= 0)
            {
                float[] failureChances;
                if (bothSimsNpc)
                {
                    failureChances = kMakeoverFailureChancesPerStylingSkillLevelNPC;
                }
                else
                {
                    failureChances = kMakeoverFailureChancesPerStylingSkillLevel;
                }
                failureChance = failureChances[stylerSkillLevel];
            }
            else
            {
                if (bothSimsNpc)
                {
                    failureChance = kMakeoverFailureChanceNoStylingSkillNPC;
                }
                else
                {
                    failureChance = kMakeoverFailureChanceNoStylingSkill;
                }
            }
            return failureChance;
        }

        #endregion

        #region Customer Reaction

        // Returns positive, neutral, or negative reaction type.
        public static SkillLevel GetCustomerReactionType(Sim stylee, Sim styler, MakeoverOutcome makeoverOutcome, bool forceNonNegativeReaction)
        {
            // Same roll with no extra weight bonus from the caller.
            return GetCustomerReactionType(stylee, styler, makeoverOutcome, forceNonNegativeReaction, null);
        }

        // Returns positive, neutral, or negative reaction type.
        // This version includes a parameter for adding a bonus/penalty to the reaction weights.
        public static SkillLevel GetCustomerReactionType(Sim stylee, Sim styler, MakeoverOutcome makeoverOutcome, bool forceNonNegativeReaction, float[] reactionWeightsBonus)
        {
            // A stylee who is this styler's Stylist job target and still has pending job tasks
            // always reacts Bad, before any weights are considered.
            bool isStyleeJobTarget = ActiveCareer.ActiveCareers.Stylist.IsStyleeJobTarget(stylee, styler);
            if (isStyleeJobTarget)
            {
                List<TaskId> taskIds = ActiveCareer.ActiveCareers.Stylist.GetPendingActiveCareerTasks(stylee, styler);
                if (taskIds.Count > 0)
                {
                    return SkillLevel.Bad;
                }
            }

            // Base weights are picked by outcome and by whether both Sims are NPCs. Index 0 is the
            // positive weight, 1 neutral and 2 negative, and an unlisted outcome uses the success
            // weights.
            float[] reactionWeights;
            if (stylee.IsNPC && styler.IsNPC)
            {
                switch (makeoverOutcome)
                {
                    case MakeoverOutcome.Success:
                        reactionWeights = kCustomerReactionWeightsGoodMakeoverNPC;
                        break;
                    case MakeoverOutcome.Failure:
                        reactionWeights = kCustomerReactionWeightsNormalFailureMakeoverNPC;
                        break;
                    case MakeoverOutcome.EpicFailure:
                        reactionWeights = kCustomerReactionWeightsEpicFailureMakeoverNPC;
                        break;
                    default:
                        reactionWeights = kCustomerReactionWeightsGoodMakeoverNPC;
                        break;
                }
            }
            else
            {
                switch (makeoverOutcome)
                {
                    case MakeoverOutcome.Success:
                        reactionWeights = kCustomerReactionWeightsGoodMakeover;
                        break;
                    case MakeoverOutcome.Failure:
                        reactionWeights = kCustomerReactionWeightsNormalFailureMakeover;
                        break;
                    case MakeoverOutcome.EpicFailure:
                        reactionWeights = kCustomerReactionWeightsEpicFailureMakeover;
                        break;
                    default:
                        reactionWeights = kCustomerReactionWeightsGoodMakeover;
                        break;
                }
            }

            // Work on a copy so the tuned weights stay unchanged.
            reactionWeights = new List<float>(reactionWeights).ToArray();

            // Adjustments run in a fixed order: caller bonus, then Easily Impressed or the Gleeful
            // Grape buff, then Artistic, Snob and Diva. ModifyReactionWeights clamps to zero after
            // each step, so the order matters. Example with playable Sims and a success (65, 30,
            // 5): Easily Impressed gives (105, 30, 0), and Snob then gives (105, 30, 20), not
            // (105, 30, 5).
            if (reactionWeightsBonus != null)
            {
                ModifyReactionWeights(ref reactionWeights, ref reactionWeightsBonus); 
            }

            if (stylee.TraitManager.HasElement(TraitNames.EasilyImpressed) || stylee.BuffManager.HasElement(BuffNames.GleefulGrape))
            {
                ModifyReactionWeights(ref reactionWeights, ref kEasilyImpressedTraitReactionWeightsBonus); 
            }

            if (stylee.TraitManager.HasElement(TraitNames.Artistic))
            {
                ModifyReactionWeights(ref reactionWeights, ref kArtisticTraitReactionWeightsBonus);
            }

            if (stylee.TraitManager.HasElement(TraitNames.Snob))
            {
                ModifyReactionWeights(ref reactionWeights, ref kSnobTraitReactionWeightsBonus); 
            }

            if (stylee.TraitManager.HasElement(TraitNames.Diva))
            {
                ModifyReactionWeights(ref reactionWeights, ref kDivaTraitReactionWeightsBonus); 
            }

            // Make sure no weightings are negative.
            int numReactionTypes = reactionWeights.Length;
            for (int i = 0; i < numReactionTypes; i += 1)
            {
                if (reactionWeights[i] < 0.0f) 
                {
                    reactionWeights[i] = 0.0f;
                }
            }

            // Dramatic stylees never react neutrally; this runs after the clamping loop, so
            // nothing restores the neutral weight.
            if (stylee.HasTrait(TraitNames.Dramatic))
            {
                reactionWeights[1] = 0.0f;
            }

            // A non-negative request removes the negative reaction entirely, whatever its weight
            // was.
            if (forceNonNegativeReaction)
            {
                reactionWeights[2] = 0.0f;
            }

            // Detects the case where the zeroing steps left no positive weight, for example a
            // Dramatic stylee with forceNonNegativeReaction and a positive weight of zero.
            bool forceNeutralResponse = true;
            for (int i = 0; i < numReactionTypes; i += 1)
            {
                if (reactionWeights[i] > 0)
                {
                    forceNeutralResponse = false;
                    break;
                }
            }

            // Force a neutral response if no weight is positive.
            if (forceNeutralResponse)
            {
                reactionWeights[1] = 1.0f;
            }

            // The drawn index maps to a reaction: 0 is Good, 1 is Neutral, and anything else is
            // Bad. Indices 1 and 2 are written directly above, so every weight array needs at
            // least three entries.
            int weightedIndex = RandomUtil.GetWeightedIndex(reactionWeights);
            switch (weightedIndex)
            {
                case 0:
                    return SkillLevel.Good;
                case 1:
                    return SkillLevel.Neutral;
                default:
                    return SkillLevel.Bad;
            }
        }
        
        /// <summary>
        /// Adds each delta to the matching weight and clamps it at zero at once. The loop walks the
        /// length of reactionWeights, so deltas must have at least that many entries. Neither
        /// reference is reassigned, but the contents of reactionWeights change in place, which is
        /// why GetCustomerReactionType works on a copy of the tuned array.
        /// </summary>
        private static void ModifyReactionWeights(ref float[] reactionWeights, ref float[] deltas)
        {
            int numReactionTypes = reactionWeights.Length;
            for (int i = 0; i < numReactionTypes; i += 1)
            {
                reactionWeights[i] += deltas[i];
                if (reactionWeights[i] < 0.0f) 
                {
                    reactionWeights[i] = 0.0f;
                }
            }
        }

        #endregion

        #region Styler Reaction

        /// <summary>
        /// Draws the styler's own reaction from weights chosen by the customer's reaction; Good,
        /// VeryGood and any unlisted level use the positive-reaction weights. Example: a Neutral
        /// customer reaction draws from (30, 60, 10), so Good, Neutral and Bad come up in
        /// proportion 30:60:10.
        /// </summary>
        public static SkillLevel GetStylerReactionType(SkillLevel customerReactionType)
        {
            float[] weights;
            switch (customerReactionType)
            {
                case SkillLevel.Bad:
                    weights = kStylerReactionWeightsNegativeStyleeReaction;
                    break;
                case SkillLevel.Neutral:
                    weights = kStylerReactionWeightsNeutralStyleeReaction;
                    break;
                case SkillLevel.Good:
                case SkillLevel.VeryGood:
                default:
                    weights = kStylerReactionWeightsPositiveStyleeReaction;
                    break;
            }

            int weightedIndex = RandomUtil.GetWeightedIndex(weights);
            switch (weightedIndex)
            {
                case 0:
                    return SkillLevel.Good;
                case 1:
                    return SkillLevel.Neutral;
                default:
                    return SkillLevel.Bad;
            }
        }

        #endregion

        #region Makeover Processing

        /// <summary>
        /// Runs before styling; the outfit switch decision is left entirely to the Stylist career's
        /// Makeover job helper.
        /// </summary>
        public static void PreMakeover(Sim stylee, Sim styler)
        {
            ActiveCareer.ActiveCareers.Stylist.Makeover.SwitchIntoTargetOutfitIfNecessary(stylee, styler);
        }

        /// <summary>
        /// Applies the results of a finished makeover in this order: the optional clothing-change
        /// mark, the completion callback, sending an NPC customer home, buffs and relationship
        /// loss, the negative reaction notification, the failure sound, the topic, the events, the
        /// HUD refresh, and clearing the change reporter. The callback runs first because its two
        /// out values feed the relationship change and the notification check.
        /// </summary>
        public static void PostMakeover(Sim customer, Sim styler, Styling.MakeoverOutcome makeoverOutcome, bool intentionallyEpicFailure, SkillLevel customerReactionType, bool markUserDirectedClothingChange, bool userDirectedMakeoverInCAS, Styling.OnMakeoverCompletedCallback onMakeoverCompleted)
        {
            if (markUserDirectedClothingChange)
            {
                customer.MarkUserDirectedClothingChange();
            }

            // Defaults used when no callback is given: no extra relationship change and no
            // incomplete job notice.
            float relationshipChange = 0.0f;
            bool showedJobIncompleteTns = false;
            if (onMakeoverCompleted != null)
            {
                onMakeoverCompleted(customer, styler, customerReactionType, makeoverOutcome, out relationshipChange, out showedJobIncompleteTns);
            }

            // Make the NPC customer go home.  Conditions:
            // - Styler is selectable.
            // - Customer is an NPC.
            // - Customer is not performing a service.
            // - Customer does not have an active role assigned.
            // - Customer is at a clothing store lot.
            if (styler.IsSelectable && customer.IsNPC && !customer.IsPerformingAService && !customer.SimDescription.HasActiveRole && 
                (customer.LotCurrent.CommercialLotSubType == CommercialLotSubType.kEP08_Sub_ClothingStore))
            {
                Sim.MakeSimGoHome(customer, false, new InteractionPriority(InteractionPriorityLevel.UserDirected));
            }

            // The Stylin' buff needs both a Good reaction and styler skill of at least
            // SkillLevelForStylinMoodlet, 8 by default; a Good reaction at lower skill adds
            // nothing.
            int stylingSkillLevel = styler.SkillManager.GetSkillLevel(SkillNames.Styling);
            if (customerReactionType == SkillLevel.Good && stylingSkillLevel >= SkillLevelForStylinMoodlet)
            {
                customer.BuffManager.AddElement(BuffNames.Stylin, Origin.FromMakeover);
            }
            else if (customerReactionType == SkillLevel.Bad)
            {
                // Self-makeovers skip the relationship change. Otherwise the relationship is
                // fetched, and created if missing. It then changes by the callback's value plus
                // kRelationshipChangeForNegativeCustomerReaction: -5 from an unfinished Stylist
                // job plus -10 gives -15. The change goes through the Insulting commodity, and
                // negative social feedback is set for both Sims.
                if (customer != styler)
                {
                    Relationship r = Relationship.Get(customer, styler, true);
                    float continuousRelationshipChange = relationshipChange + Styling.kRelationshipChangeForNegativeCustomerReaction;
                    CommodityTypes rule = CommodityTypes.Insulting;
                    r.UpdateSTCAndLTR(styler, customer, rule, continuousRelationshipChange);
                    SocialComponent.SetSocialFeedback( rule, styler, false );
                    SocialComponent.SetSocialFeedback( rule, customer, false );
                }

                // Embarrassed is added on every Bad reaction, self-makeovers included.
                customer.BuffManager.AddElement(BuffNames.Embarrassed, Origin.FromMakeover);
            }

            // Skip the negative reaction notification if the incomplete job notification was shown or the epic failure was intentional.
            if (!showedJobIncompleteTns && !intentionallyEpicFailure && customerReactionType == SkillLevel.Bad && styler.IsSelectable)
            {
                // The notification key follows the outcome and falls back to the success text. The
                // styler and the customer are the string parameters, and the styler's gender
                // selects the text.
                string str3;
                switch (makeoverOutcome)
                {
                    case Styling.MakeoverOutcome.Success:
                        str3 = "tnsNegativeCustomerReactionMakeoverSuccess";
                        break;
                    case Styling.MakeoverOutcome.Failure:
                        str3 = "tnsNegativeCustomerReactionMakeoverFailure";
                        break;
                    case Styling.MakeoverOutcome.EpicFailure:
                        str3 = "tnsNegativeCustomerReactionMakeoverEpicFailure";
                        break;
                    default:
                        str3 = "tnsNegativeCustomerReactionMakeoverSuccess";
                        break;
                }
                string localizedText = LocalizeString(styler.IsFemale, str3, new object[]
                {
                styler,
                customer
                 });
                styler.ShowTNSIfSelectable(localizedText, StyledNotification.NotificationStyle.kGameMessageNegative);
            }

            if (makeoverOutcome == Styling.MakeoverOutcome.EpicFailure)
            {
                // The failure sting plays only when at least one of the two Sims is selectable.
                if (styler.IsSelectable || customer.IsSelectable)
                {
                    Audio.StartObjectSound(customer.ObjectId, "sting_stylist_fail", false);
                }
            }

            // Mark that the customer got a makeover.
            ActiveTopic.AddToSim( customer, "Got a Makeover" );

            // Skip the events for a user-directed makeover in CAS that changed nothing.
            bool sendEvent = (!userDirectedMakeoverInCAS) || CASChangeReporter.Instance.GetPropertyChanged(CASChangeReporter.ChangeFlags.Any);
            // Reads the reporter flags left by CAS, which is why ClearChanges must stay the last
            // step of this method.
            if (sendEvent)
            {
                EventTracker.SendEvent(EventTypeId.kGaveMakeover, styler, customer);
                EventTracker.SendEvent(EventTypeId.kGotMakeover, customer, styler);
            }

            // Notify the HUD of the new customer outfit change, if necessary.
            if (customer == Sim.ActiveActor)
            {
                // Only the active Sim triggers a HUD refresh, and only when the responder's HUD
                // model is the gameplay HudModel type.
                HudModel hudModel = Sims3.UI.Responder.Instance.HudModel as HudModel;
                if (hudModel != null)
                {
                    hudModel.NotifySimChanged(customer.ObjectId);
                }
            }

            // Resets the reporter so a later makeover does not see this session's changes.
            CASChangeReporter.Instance.ClearChanges();
        }

        #endregion

        #region Update Stylist Career If Necessary

        /// <summary>
        /// Reports Stylist job tasks completed in CAS to the career. It returns early for an epic
        /// failure, when CAS recorded no property change, or when the styler has no pending tasks
        /// for this stylee. Otherwise it checks the pending tasks and reports the completed subset
        /// for the styler. It needs the reporter flags, so it must run before they are cleared.
        /// </summary>
        public static void UpdateJobTrackerIfNecessary(Sim stylee, Sim styler, bool epicFailure)
        {
            if (epicFailure)
            {
                return;
            }
            if (!CASChangeReporter.Instance.GetPropertyChanged(CASChangeReporter.ChangeFlags.Any))
            {
                return;
            }

            List<TaskId> currentActiveCareerTaskIds = ActiveCareer.ActiveCareers.Stylist.GetPendingActiveCareerTasks(stylee, styler);
            if (currentActiveCareerTaskIds.Count == 0)
            {
                return;
            }

            List<TaskId> completedTaskIds = ActiveCareer.ActiveCareers.Stylist.GetCompletedActiveCareerTasks(currentActiveCareerTaskIds);
            ActiveCareer.ActiveCareers.Stylist.NotifyCompletedActiveCareerTasks(styler, completedTaskIds);
        }

        #endregion

        #region Post-Dressing Room Processing

        /// <summary>
        /// Completion callback for PostMakeover when a player directs the styler. Both out values
        /// are set first, so every early return leaves 0 and false. Unchanged CAS with a stylee who
        /// is not a job target returns at once; unchanged CAS with a job target still processes
        /// tasks but is not paid. A stylee who is not a target gets payment, plus the XP effect
        /// with the career's headline icon when the styler is a Stylist.
        /// </summary>
        public static void OnMakeoverCompletedByUserDirectedStyler(Sim stylee, Sim styler, SkillLevel styleeReactionType, MakeoverOutcome makeoverOutcome, out float relationshipChange, out bool showedJobIncompleteTns)
        {
            relationshipChange = 0.0f;
            showedJobIncompleteTns = false;

            bool isStyleeJobTarget = ActiveCareer.ActiveCareers.Stylist.IsStyleeJobTarget(stylee, styler);

            bool ableToGetPaid = true;
            if (!CASChangeReporter.Instance.GetPropertyChanged(CASChangeReporter.ChangeFlags.Any))
            {
                // User clicked OK w/o making any changes (if not a career target, we don't care, just exit immediately)...
                if (!isStyleeJobTarget)
                {
                    return;
                }
                // ...If Sim is a career target, process the tasks without payment.
                ableToGetPaid = false;
            }

            if (ableToGetPaid)
            {
                DoPayment(stylee, styler, styleeReactionType);
            }

            // If the Sim isn't the target of a Stylist active career job, show the XP effect and exit.
            if (!isStyleeJobTarget)
            {
                ActiveCareer.ActiveCareers.Stylist career = styler.OccupationAsActiveCareer as ActiveCareer.ActiveCareers.Stylist;
                if (career != null)
                {
                    ActiveCareerStaticData occupationData = Occupation.GetOccupationStaticData(career.Guid) as ActiveCareerStaticData;
                    ActiveCareer.ActiveCareer.ShowXpEffect(styler, occupationData.HeadlineIcon, 3);
                }
                return;
            }

            // Pending tasks are read after CAS, so an empty list means every task was met during
            // this session.
            List<TaskId> taskIds = ActiveCareer.ActiveCareers.Stylist.GetPendingActiveCareerTasks(stylee, styler);

            // If we've completed all the tasks in CAS, complete the job...
            bool completedAllTasks = (taskIds.Count == 0);
            if (completedAllTasks)
            {
                // The job is completed whenever all tasks are done. It is marked for the photo
                // step only when the reaction was not Bad and the outcome was not an epic failure.
                if (styleeReactionType != SkillLevel.Bad && makeoverOutcome != Styling.MakeoverOutcome.EpicFailure)
                {
                    ActiveCareer.ActiveCareers.Stylist.MarkCurrentJobForTakePhoto(styler);
                }
                ActiveCareer.ActiveCareers.Stylist career = styler.Occupation as ActiveCareer.ActiveCareers.Stylist;
                if (career != null)
                {
                    career.CompleteCurrentJob();
                }
            }
            // ...If we have tasks remaining in the job, leave job & display the Incomplete TNS.
            else
            {
                // With tasks left, the incomplete notification names both Sims and the styler
                // leaves the job as invalid. The returned flag lets PostMakeover skip its own
                // negative reaction notification.
                string text = LocalizeString("TnsIncompleteStylistJob", new object[] { styler, stylee });
                styler.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessageNegative, styler.ObjectId, stylee.ObjectId);
                showedJobIncompleteTns = true;
                styler.OccupationAsActiveCareer.CurrentJob.LeaveJob(Career.LeaveJobReason.kJobBecameInvalid);
            }
            // Example: leaving CAS with a task unmet returns
            // kRelationshipChangeForFailingToSatisfyJobRequirements (-5). PostMakeover adds it to
            // its own change only when the reaction is Bad.
            relationshipChange = completedAllTasks ? 0.0f : kRelationshipChangeForFailingToSatisfyJobRequirements;
        }

        /// <summary>
        /// Pays the styler for a user-directed makeover: base pay by styling skill level, plus a
        /// bonus by reaction, plus a Stylist career bonus, floored at zero. Example: skill level 4
        /// with a Good reaction gives 500 + 300 = 800. A Stylist gets 800 + 500 = 1300, paid
        /// through the career along with 1300 × 0.01 = 13 experience.
        /// </summary>
        public static void DoPayment(Sim stylee, Sim styler, SkillLevel styleeReactionType)
        {
            // Paying self or NPC pays nothing.
            if (styler.Household == null || (styler.Household == stylee.Household))
            {
                return;
            }

            // Check payment cooldown.
            double elapsedSimHours = SimClock.ElapsedTime(TimeUnit.Hours, stylee.SimDescription.LastMakeoverReceivedUserDirected, SimClock.CurrentTime());
            // Within kPaymentCooldownHoursOfferMakeover (24) Sim hours of the stylee's last paid
            // makeover, nothing is paid. The timestamp is not refreshed on this path, so the
            // window always runs from the last actual payment.
            if (elapsedSimHours < kPaymentCooldownHoursOfferMakeover)
            {
                // The cooldown notice shows only while the static flag is false, so after the
                // first notice later cooldown hits return silently.
                if (!sPaymentTnsShown)
                {
                    string text = LocalizeString("PaymentCooldownTnsText", new object[] { kPaymentCooldownHoursOfferMakeover });
                    styler.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid);
                    sPaymentTnsShown = true;
                }
                return;
            }

            // Base payment.
            int paymentOfferMakeover = kBasePaymentOfferMakeoverNoStylingSkill;
            Skill stylingSkill = styler.SkillManager.GetElement(SkillNames.Styling);
            if (stylingSkill != null)
            {
                // The skill level indexes the 11-entry table, which covers levels 0 to 10. A
                // styler with no Styling skill element keeps the flat no-skill base of 10.
                paymentOfferMakeover = kBasePaymentOfferMakeoverPerStylingSkillLevel[stylingSkill.SkillLevel];
            }
            // Bad and any other reaction take the third bonus entry, 0 by default.
            switch (styleeReactionType)
            {
                case SkillLevel.Good:
                    paymentOfferMakeover += kBonusPaymentOfferMakeoverPerCustomerReaction[0];
                    break;
                case SkillLevel.Neutral:
                    paymentOfferMakeover += kBonusPaymentOfferMakeoverPerCustomerReaction[1];
                    break;
                case SkillLevel.Bad:
                default:
                    paymentOfferMakeover += kBonusPaymentOfferMakeoverPerCustomerReaction[2];
                    break;
            }

            // Boost if in doing styling as a career.
            ActiveCareer.ActiveCareers.Stylist career = styler.Occupation as ActiveCareer.ActiveCareers.Stylist;
            if (career != null)
            {
                paymentOfferMakeover += kBonusPaymentOfferMakeoverStylistCareer;
            }

            // Don't allow negative payment.
            if (paymentOfferMakeover < 0)
            {
                paymentOfferMakeover = 0;
            }

            // Stylists are paid through their career and gain experience.
            if (styler.Occupation is ActiveCareer.ActiveCareers.Stylist)
            {
                styler.Occupation.PayOwnerSim(paymentOfferMakeover, GotPaidEvent.PayType.kCareerNormalPay);

              float experienceAmount = paymentOfferMakeover * Styling.kStylistCareerExperienceMultiplier;
              styler.Occupation.UpdatePerformanceOrExperience(experienceAmount);
            }
            else
            {
                styler.ModifyFunds(paymentOfferMakeover);
            }


            // Stamped only after a payment, which restarts the cooldown; the event reports the
            // final amount, which can be 0.
            stylee.SimDescription.LastMakeoverReceivedUserDirected = SimClock.CurrentTime();
            EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kEarnedMoneyFromMakeover, styler, stylee, paymentOfferMakeover));
        }

        #endregion

        #region Load Makeover Outfit

        /// <summary>
        /// How the makeover outfit is stored: Permanent replaces an outfit in the current category
        /// and is added to the household wardrobe, while both temporary kinds are stored under
        /// MakeoverFailure.
        /// </summary>
        private enum MakeoverOutfitResult
        {
            Permanent,
            Temporary,
            EpicFailureTemporary
        }

        /// <summary>
        /// Picks a random uniform, merges it onto the Sim's current outfit and stores the result
        /// under targetCategory. newOutfitKey returns the merged key, or kInvalidResourceKey when
        /// no uniform key was produced, in which case nothing is stored or removed.
        /// </summary>
        private static void LoadMakeoverOutfit(Sim simChangingOutfit, bool makeoverEpicFailure, bool isAutonomous, out SimIFace.ResourceKey newOutfitKey, out OutfitCategories targetCategory)
        {
            MakeoverOutfitResult result;
            if (makeoverEpicFailure)
            {
                result = MakeoverOutfitResult.EpicFailureTemporary;
            }
            else if (isAutonomous)
            {
                result = MakeoverOutfitResult.Temporary;
            }
            else
            {
                result = MakeoverOutfitResult.Permanent;
            }

            OutfitCategories oldOutfit = simChangingOutfit.CurrentOutfitCategory;
            // Categories other than the makeover categories fall back to Everyday.
            OutfitCategories validationMask = OutfitCategories.Everyday | OutfitCategories.Formal 
                | OutfitCategories.Swimwear | OutfitCategories.Sleepwear | OutfitCategories.Athletic;
            // Example: a Sim wearing a category outside the mask, such as Career, is treated as
            // Everyday, and the base outfit is then the first Everyday outfit instead of the one
            // worn.
            OutfitCategories currentValidOutfit = ((oldOutfit & validationMask) != 0) ? oldOutfit : OutfitCategories.Everyday;
            targetCategory = (result == MakeoverOutfitResult.Permanent) ? currentValidOutfit : OutfitCategories.MakeoverFailure;
            SimOutfit oldOutfitFor = (currentValidOutfit == oldOutfit) ? simChangingOutfit.CurrentOutfit : simChangingOutfit.SimDescription.GetOutfit(OutfitCategories.Everyday, 0);

            // An epic failure draws from the MakeoverFailure uniform pool. An autonomous makeover
            // that is not an epic failure draws from the stylish pool of the current category but
            // is still stored under MakeoverFailure.
            OutfitCategories categoryToEdit = (result == MakeoverOutfitResult.EpicFailureTemporary) ? OutfitCategories.MakeoverFailure : currentValidOutfit;
            newOutfitKey = GetRandomMakeoverUniform(categoryToEdit, simChangingOutfit);
            if (newOutfitKey != ResourceKey.kInvalidResourceKey)
            {
                // Only player-directed makeovers that are not epic failures add the uniform to the
                // household wardrobe.
                if (!isAutonomous && !makeoverEpicFailure)
                {
                    simChangingOutfit.Household.AddOutfitToWardrobe(newOutfitKey);
                }

                SimOutfit simOutfit = new SimOutfit(newOutfitKey);
                newOutfitKey = OutfitUtils.ApplyUniformToOutfit(oldOutfitFor, simOutfit, simChangingOutfit.SimDescription, "Styling.LoadMakeoverOutfit");

                int numMakeoverOutfits = simChangingOutfit.SimDescription.GetOutfitCount(targetCategory);
                // Permanent categories keep up to 3 outfits and MakeoverFailure only 1. At the
                // cap, the outfit whose key matches the base outfit is removed, or index 0 when
                // none matches, and then the new outfit is added. For example, with 3 Everyday
                // outfits and the base at index 2, index 2 is removed.
                int maximumOutfits = (result == MakeoverOutfitResult.Permanent) ? 3 : 1;
                if (numMakeoverOutfits >= maximumOutfits)
                {
                    // Find the index of our old outfit (the one we're replacing)
                    int outfitIndex = 0;
                    ArrayList outfits = simChangingOutfit.SimDescription.GetOutfits(targetCategory);
                    for (int i = 0; i < numMakeoverOutfits; i++)
                    {
                        if (oldOutfitFor.Key == (outfits[i] as SimOutfit).Key)
                        {
                            outfitIndex = i;
                            break;
                        }
                    }
                    simChangingOutfit.SimDescription.RemoveOutfit(targetCategory, outfitIndex, true);
                }
                simChangingOutfit.SimDescription.AddOutfit(new SimOutfit(newOutfitKey), targetCategory, false);
            }
        }

        // For the clothes spin.
        public static void LoadMakeoverOutfitForClothesSpin(Sim simChangingOutfit, bool epicMakeoverFailure, bool isAutonomous, ref Sim.SwitchOutfitHelper switchOutfitHelper)
        {
            SimIFace.ResourceKey mPreviousOutfitKey;
            OutfitCategories targetCategory;
            LoadMakeoverOutfit(simChangingOutfit, epicMakeoverFailure, isAutonomous, out mPreviousOutfitKey, out targetCategory);
            // The outfit switch helper is created and started only when a key came back; otherwise
            // switchOutfitHelper keeps whatever the caller passed in.
            if (mPreviousOutfitKey != ResourceKey.kInvalidResourceKey)
            {
                switchOutfitHelper = new Sim.SwitchOutfitHelper(simChangingOutfit, mPreviousOutfitKey);
                switchOutfitHelper.Start();
            }
        }

        // For the failure CAS outfit display override as we want this to go directly from last outfit to the failure outfit without passing through
        // the clothes spin.
        public static void LoadMakeoverEpicFailureOutfitForCasOverride(Sim simChangingOutfit)
        {
            SimIFace.ResourceKey newOutfitKey;
            OutfitCategories targetCategory;
            // Passes epic failure true and autonomous false, so the uniform comes from the
            // MakeoverFailure pool, is stored under MakeoverFailure and is never added to the
            // wardrobe, with no outfit switch started here.
            LoadMakeoverOutfit(simChangingOutfit, true, false, out newOutfitKey, out targetCategory);
        }

        // Picks a random uniform parsed from the makeover uniforms data for the Sim's age and gender.
        private static ResourceKey GetRandomMakeoverUniform(OutfitCategories category, Sim sim)
        {
            // Young adults share the adult uniform lists. The table is indexed directly, so an
            // entry must exist for the category and the age and gender flags; the Dictionary
            // indexer throws KeyNotFoundException otherwise.
            CASAgeGenderFlags rangeFlag = sim.SimDescription.YoungAdult ? CASAgeGenderFlags.Adult : sim.SimDescription.Age;
            CASAgeGenderFlags wardrobeFlags = rangeFlag | sim.SimDescription.Gender;
            List<string> uniformOutfitNumbers = sMakeoverUniforms[category][wardrobeFlags];
            string uniformOufitNumber = RandomUtil.GetRandomStringFromList(uniformOutfitNumbers.ToArray());

            // The chosen name becomes an outfit key for the EP8 product version, matching the
            // names ParseCommaSeparatedOutfits built.
            return ResourceKey.CreateOutfitKeyFromProductVersion(uniformOufitNumber, ProductVersion.EP8);
        }

        #endregion

        #region Permutation Tree Filter Handling

        private static string UnusedJunk()
        {
            return "";
        }

        public static bool CanSimReceiveMakeover(Sim stylee, Sim styler, bool isAutonomous)
        {
            // The tooltip chosen by the full overload is discarded here; the local exists only to
            // satisfy the ref parameter.
            GreyedOutTooltipCallback tempGreyedOutTooltipCallback = UnusedJunk;
            return CanSimReceiveMakeover(stylee, styler, isAutonomous, ref tempGreyedOutTooltipCallback);
        }

        /// <summary>
        /// Autonomous requests pass extra checks first, then every request passes the general ones.
        /// The first failing check decides the result, and the later checks also set the greyed-out
        /// tooltip.
        /// </summary>
        public static bool CanSimReceiveMakeover(Sim stylee, Sim styler, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (isAutonomous)
            {
                // No autonomous makeovers for selectable stylees.
                if (stylee.IsSelectable)
                {
                    return false;
                }

                // No styling-related interactions for service Sims.
                if ((stylee.SimDescription != null) && ((stylee.SimDescription.AssignedRole != null && (stylee.SimDescription.AssignedRole.IsActive || stylee.SimDescription.AssignedRole is Styling.StylistRole)) || stylee.SimDescription.IsServicePerson))
                {
                    return false;
                }

                // No styling-related interactions if the styler is the selected Stylist at a clothing store.
                if (styler == Core.PlumbBob.SelectedActor && styler.LotCurrent.CommercialLotSubType == CommercialLotSubType.kEP08_Sub_ClothingStore && (styler.Occupation is ActiveCareer.ActiveCareers.Stylist))
                {
                    return false;
                }

                // Stylee is part of an active career makeover job, so allow user-directed interactions only.
                if (ActiveCareer.ActiveCareers.Stylist.IsStyleeJobTargetOfAnyStyler(stylee))
                {
                    return false;
                }

                // No styling-related interactions if the stylee recently got a makeover.
                if (stylee.SocialComponent.HasActiveTopic("Got a Makeover"))
                {
                    return false;
                }

                // Count the free styling stations on the lot.
                if ((styler != null && !styler.IsSelectable) || (styler == null && !stylee.IsSelectable))
                {
                    int numAvailableFreeStylingChairs = 0;
                    IStylingStation[] stylingStations = stylee.LotCurrent.GetObjects<IStylingStation>();
                    foreach (IStylingStation stylingStation in stylingStations)
                    {
                        if (!stylingStation.InUse)
                        {
                            numAvailableFreeStylingChairs += 1;
                        }
                    }

                    // Prevent an autonomous makeover unless there are more free stations than selectable Stylists on the lot.
                    List<Sim> Stylists = stylee.LotCurrent.GetObjects<Sim>(IsSimASelectableStylist);
                    // Example: with 2 free stations and 2 selectable Stylists on the lot the
                    // autonomous makeover is refused; a third free station would allow it.
                    if (numAvailableFreeStylingChairs <= Stylists.Count)
                    {
                        return false;
                    }
                }
            }

            if (stylee.IsPet)
            {
                return false;
            }

            if (!stylee.SimDescription.ChildOrAbove)
            {
                return false;
            }

            if (stylee.Service is GrimReaper)
            {
                return false;
            }

            // The greyed-out tooltip reasons appear in order from most-significant to least-significant.
            if (styler != null)
            {
                // A Stylist whose solicitation this stylee recently rejected gets the solicit-fail
                // tooltip.
                ActiveCareer.ActiveCareers.Stylist career = styler.Occupation as ActiveCareer.ActiveCareers.Stylist;
                if (career != null && career.SolicitJobRecentlyRecentlyRejectedByClient(stylee))
                {
                    greyedOutTooltipCallback = GetLocalizedCannotMakeoverSolicitFail;
                    return false;
                }
            }

            if (stylee.SimDescription.IsPregnant)
            {
                // A pregnancy that is not yet visible still blocks the makeover but leaves the
                // tooltip unchanged, so no reason is shown.
                if (stylee.SimDescription.IsVisuallyPregnant)
                {
                    greyedOutTooltipCallback = GetLocalizedCannotMakeoverPregnant;
                }
                return false;
            }

            // Ghosts, occult states that forbid clothing changes, and Bonehilda all share the
            // occult tooltip.
            if (stylee.SimDescription.IsGhost || stylee.OccultManager.DisallowClothesChange())
            {
                greyedOutTooltipCallback = GetLocalizedCannotMakeoverOccult;
                return false;
            }
            if (stylee.SimDescription.IsBonehilda)
            {
                greyedOutTooltipCallback = GetLocalizedCannotMakeoverOccult;
                return false;
            }

            if (stylee.BuffManager != null && stylee.BuffManager.HasTransformBuff())
            {
                // The transform tooltip is built from a localized string, using the stylee's
                // gender, instead of one of the fixed tooltip methods.
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(stylee.IsFemale, "TransformedTooltip", new object[] { stylee }));
                return false;
            }

            // The relationship threshold applies only when ShouldDoRelationshipCheck returns true;
            // the exemptions are decided there.
            if (ShouldDoRelationshipCheck(stylee, styler) && !(IsRelationshipHighEnough(stylee, styler)))
            {
                greyedOutTooltipCallback = GetLocalizedCannotMakeoverRelationshipTooLow;
                return false;
            }

            // Naked Sims and Sims whose clothes are hidden by the embarrassed buff cannot be
            // restyled.
            if (stylee.BuffManager.HasElement(BuffNames.EmbarrassedClothesHidden) || stylee.CurrentOutfitCategory == OutfitCategories.Naked)
            {
                greyedOutTooltipCallback = GetLocalizedCannotMakeoverClothesHidden;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Filter for the lot query: true only for selectable Sims in the Stylist career.
        /// </summary>
        private static bool IsSimASelectableStylist(IGameObject obj)
        {
            Sim sim = obj as Sim;
            return ((sim != null) && sim.IsSelectable && (sim.Occupation is ActiveCareer.ActiveCareers.Stylist));
        }

        /// <summary>
        /// Decides whether the relationship threshold applies. It does not for a missing styler, a
        /// styler in an active StylistRole, or a stylee who is the styler's job target. It also
        /// does not when no relationship exists and both thresholds are zero or below. That last
        /// case keeps strangers from being blocked by IsRelationshipHighEnough, which fails for a
        /// missing relationship.
        /// </summary>
        public static bool ShouldDoRelationshipCheck(Sim stylee, Sim styler)
        {
            if (styler == null)
            {
                return false;
            }

            StylistRole role = styler.SimDescription.AssignedRole as StylistRole;
            if (role != null && role.IsActive)
            {
                return false;
            }

            bool isStyleeJobTarget = ActiveCareer.ActiveCareers.Stylist.IsStyleeJobTarget(stylee, styler);
            if (isStyleeJobTarget)
            {
                return false;
            }

            Relationship relationship = Relationship.Get(stylee, styler, false);
            if (relationship == null && kStcThresholdForMakeover <= 0.0f && kLtrThresholdForMakeover <= 0.0f)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes on a positive short-term context of at least kStcThresholdForMakeover (100), or a
        /// liking of at least kLtrThresholdForMakeover (20). Example: liking 25 passes whatever the
        /// context, and liking 10 passes only with a positive context at 100 or more. A missing
        /// relationship fails.
        /// </summary>
        public static bool IsRelationshipHighEnough(Sim stylee, Sim styler)
        {
            Relationship relationship = Relationship.Get(stylee, styler, false);
            if (relationship == null)
            {
                return false;
            }

            if (relationship.STC.IsPositive && (relationship.STC.CurrentCommodityValue >= kStcThresholdForMakeover))
            {
                return true;
            }

            if (relationship.CurrentLTRLiking >= kLtrThresholdForMakeover) 
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The tooltip callbacks that CanSimReceiveMakeover assigns each localize one fixed key
        /// under the class prefix.
        /// </summary>
        private static string GetLocalizedCannotMakeoverPregnant()
        {
            return LocalizeString("CannotMakeoverPregnant");
        }

        private static string GetLocalizedCannotMakeoverOccult()
        {
            return LocalizeString("CannotMakeoverOccult");
        }

        private static string GetLocalizedCannotMakeoverRelationshipTooLow()
        {
            return LocalizeString("CannotMakeoverRelationshipTooLow");
        }

        private static string GetLocalizedCannotMakeoverSolicitFail()
        {
            return LocalizeString("CannotMakeoverSolicitFail");
        }

        private static string GetLocalizedCannotMakeoverClothesHidden()
        {
            return LocalizeString("CannotMakeoverClothesHidden");
        }

        #endregion

        #region Tuning

        [Tunable, TunableComment("Sims receiving a makeover which they react positively to from a Sim with Styling Skill Level of this value or higher will receive the Stylin' Moodlet.  Also used in 'Makeover Self' interaction.")]
        public static int SkillLevelForStylinMoodlet = 8;

        /// <summary>
        /// Uniform name lists keyed first by outfit category, then by age flags combined with
        /// gender flags. ParseCommaSeparatedOutfits fills it, and GetRandomMakeoverUniform reads
        /// it.
        /// </summary>
        private static Dictionary<OutfitCategories, Dictionary<CASAgeGenderFlags, List<string>>> sMakeoverUniforms = new Dictionary<OutfitCategories, Dictionary<CASAgeGenderFlags, List<string>>>();

        /// <summary>
        /// Static, so one notice state serves every DoPayment call; DoPayment sets it to true after
        /// its first cooldown notice.
        /// </summary>
        private static bool sPaymentTnsShown = false;

        [Tunable]
        [TunableComment("Relationship change between the styler Sim and the customer Sim for a makeover after which the customer reacts negatively (note: not the same thing as 'makeover failure' case).  Valid values: Any number (negative for relationship hit, positive for relationship gain).")]
        private static float kRelationshipChangeForNegativeCustomerReaction = -10.0f;

        [Tunable]
        [TunableComment("Relationship change between Stylist (active career) Sim and the customer Sim (who is the active career Job target for a makeover) if CAS is exited without the Player having fulfilled all the Job requirements.  Valid values: Any number (negative for relationship hit, positive for relationship gain).")]
        private static float kRelationshipChangeForFailingToSatisfyJobRequirements = -5.0f;

        // Offer Makeover Payment
        [Tunable]
        [TunableComment("Number of Sim hours after a Sim pays for a user-directed 'Offer Makeover To' before they will pay again.")]
        private static float kPaymentCooldownHoursOfferMakeover = 24.0f;

        [Tunable]
        [TunableComment("Base payment the Sim doing the styling receives for the 'Offer Makeover To' interaction if they don't have the Styling Skill.")]
        private static int kBasePaymentOfferMakeoverNoStylingSkill = 10;

        /// <summary>
        /// Indexed by styling skill level, so it needs one entry for each level from 0 to 10.
        /// </summary>
        [Tunable]
        [TunableComment("Base payment the Sim doing the styling receives for the 'Offer Makeover To' interaction for Styling Skill levels 0 through 10.")]
        private static int[] kBasePaymentOfferMakeoverPerStylingSkillLevel = new int[] { 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000, 1100 };

        /// <summary>
        /// DoPayment reads index 0 for Good, 1 for Neutral and 2 for Bad or any other reaction.
        /// </summary>
        [Tunable]
        [TunableComment("Bonus payment the Sim doing the styling receives for the 'Offer Makeover To' interaction for the customer reaction types. Format: (bonusForPositiveReaction, bonusForNeutralReaction, bonusForNegativeReaction).")]
        private static int[] kBonusPaymentOfferMakeoverPerCustomerReaction = new int[] { 300, 100, 0 };

        [Tunable]
        [TunableComment("Bonus payment the Sim doing the styling receives for the 'Offer Makeover To' interaction if they're in the Stylist career.")]
        private static int kBonusPaymentOfferMakeoverStylistCareer = 500;

        [Tunable, TunableComment("Multiplier of payment that gets added to career exp if a stylist")]
        private static float kStylistCareerExperienceMultiplier = 0.01f;

        // Permutation Filtering Thresholds
        [Tunable]
        [TunableComment("LTR threshold between Styler & Stylee for allowing makeover interactions to appear in pie menu (otherwise greyed-out pie menu).  There are certain exemptions to this (e.g. Stylees who are the makeover target of a Stylist career Job, STC between Styler & Stylee is positive, Styler is the NPC Stylist, etc.).")]
        private static float kLtrThresholdForMakeover = 20.0f;

        [Tunable]
        [TunableComment("STC threshold (for positive context) between Styler & Stylee for allowing makeover interactions to appear in pie menu (otherwise greyed-out pie menu).  If negative context then this value isn't considered.")]
        private static float kStcThresholdForMakeover = 100.0f;

        // Makeover Chances
        [Tunable]
        [TunableComment("When both Sims are NPCs.  Chances of makeover failure (normal failure and epic failure combined) for Styling Skill (of Sim doing the styling) levels 0 through 10.  When both Sims are NPCs.  Valid ranges: 0 to 1.")]
        private static float[] kMakeoverFailureChancesPerStylingSkillLevelNPC = new float[] { 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f };

        /// <summary>
        /// Indexed by the styler's skill level; the chance falls by 0.05 per level, from 0.55 at
        /// level 0 to 0.05 at level 10.
        /// </summary>
        [Tunable]
        [TunableComment("Chances of makeover failure (normal failure and epic failure combined) for Styling Skill (of Sim doing the styling) levels 0 through 10.  When the Styler and/or Stylee is playable.  Valid ranges: 0 to 1.")]
        private static float[] kMakeoverFailureChancesPerStylingSkillLevel = new float[] { 0.55f, 0.5f, 0.45f, 0.4f, 0.35f, 0.3f, 0.25f, 0.2f, 0.15f, 0.1f, 0.05f };

        [Tunable]
        [TunableComment("Chance of makeover failure (normal failure and epic failure combined) when Sim doing the styling does not have the Styling Skill.  When both Sims are NPCs.  Valid range: 0 to 1.")]
        private static float kMakeoverFailureChanceNoStylingSkillNPC = 0.2f;

        [Tunable]
        [TunableComment("Chance of makeover failure (normal failure and epic failure combined) when Sim doing the styling does not have the Styling Skill.  When the Styler and/or Stylee is playable.  Valid range: 0 to 1.")]
        private static float kMakeoverFailureChanceNoStylingSkill = 0.75f;

        // Varying The Failure State
        [Tunable]
        [TunableComment("Once we've determined that a makeover will be a failure, we do another roll to determine whether it will be an epic failure or normal failure.  This value governs that roll.  Valid range: 0 to 1 (where 0 is always normal failure, 1 is always epic failure).")]
        private static float kMakeoverEpicVsNormalFailureChance = 0.15f;

        // Customer Reaction To Outcome
        [Tunable]
        [TunableComment("Weighted probabilities of how a customer will react to an *epic failure* makeover.  When both Sims are NPCs.  Can add up to any value.  Valid values: Any number 0 and up.  Format: (weightPositiveReaction, weightNeutralReaction, weightNegativeReaction).")]
        private static float[] kCustomerReactionWeightsEpicFailureMakeoverNPC= new float [] {10f, 10f, 80f};

        [Tunable]
        [TunableComment("Weighted probabilities of how a customer will react to a *normal failure* makeover.  When both Sims are NPCs.  Can add up to any value.  Valid values: Any number 0 and up.  Format: (weightPositiveReaction, weightNeutralReaction, weightNegativeReaction).")]
        private static float[] kCustomerReactionWeightsNormalFailureMakeoverNPC = new float[] { 10f, 10f, 40f };

        [Tunable]
        [TunableComment("Weighted probabilities of how a customer will react to a *successful* makeover.  When both Sims are NPCs.  Can add up to any value.  Valid values: Any number 0 and up.  Format: (weightPositiveReaction, weightNeutralReaction, weightNegativeReaction).")]
        private static float[] kCustomerReactionWeightsGoodMakeoverNPC = new float[] { 60f, 10f, 30f };

        [Tunable]
        [TunableComment("Weighted probabilities of how a customer will react to an *epic failure* makeover.  When the Styler and/or Stylee is playable.  Can add up to any value.  Valid values: Any number 0 and up.  Format: (weightPositiveReaction, weightNeutralReaction, weightNegativeReaction).")]
        private static float[] kCustomerReactionWeightsEpicFailureMakeover = new float[] { 5f, 15f, 80f };

        [Tunable]
        [TunableComment("Weighted probabilities of how a customer will react to a *normal failure* makeover.  When the Styler and/or Stylee is playable.  Can add up to any value.  Valid values: Any number 0 and up.  Format: (weightPositiveReaction, weightNeutralReaction, weightNegativeReaction).")]
        private static float[] kCustomerReactionWeightsNormalFailureMakeover = new float[] { 5f, 15f, 40f };

        [Tunable]
        [TunableComment("Weighted probabilities of how a customer will react to a *successful* makeover.  When the Styler and/or Stylee is playable.  Can add up to any value.  Valid values: Any number 0 and up.  Format: (weightPositiveReaction, weightNeutralReaction, weightNegativeReaction).")]
        private static float[] kCustomerReactionWeightsGoodMakeover = new float[] { 65f, 30f, 5f };

        /// <summary>
        /// Applied through ModifyReactionWeights. The negative entry can push the negative weight
        /// to zero, which is clamped before the next trait's bonus.
        /// </summary>
        [Tunable]
        [TunableComment("Additional weighting values for Easily Impressed customers' reactions.  Use positive numbers to increase weighting, negative numbers to decrease weighting, or zero to leave weighting unaffected.  Format: (bonusWeightPositiveReaction, bonusWeightNeutralReaction, bonusWeightNegativeReaction).")]
        private static float[] kEasilyImpressedTraitReactionWeightsBonus = new float[] { 40f, 0f, -20f };

        [Tunable]
        [TunableComment("Additional weighting values for Artistic customers' reactions.  Use positive numbers to increase weighting, negative numbers to decrease weighting, or zero to leave weighting unaffected.  Format: (bonusWeightPositiveReaction, bonusWeightNeutralReaction, bonusWeightNegativeReaction).")]
        private static float[] kArtisticTraitReactionWeightsBonus = new float[] { 20f, 0f, 0f };

        [Tunable]
        [TunableComment("Additional weighting values for Snob customers' reactions.  Use positive numbers to increase weighting, negative numbers to decrease weighting, or zero to leave weighting unaffected.  Format: (bonusWeightPositiveReaction, bonusWeightNeutralReaction, bonusWeightNegativeReaction).")]
        private static float[] kSnobTraitReactionWeightsBonus = new float[] { 0f, 0f, 20f };

        [Tunable]
        [TunableComment("Additional weighting values for Diva customers' reactions.  Use positive numbers to increase weighting, negative numbers to decrease weighting, or zero to leave weighting unaffected.  Format: (bonusWeightPositiveReaction, bonusWeightNeutralReaction, bonusWeightNegativeReaction).")]
        private static float[] kDivaTraitReactionWeightsBonus = new float[] { 0f, 0f, 20f };
        
        // Styler Reaction To Customer Reaction
        [Tunable]
        [TunableComment("Weighted probabilities of how a Sim who just styled another Sim will react when the styled Sim has a negative reaction.  Can add up to any value.  Valid values: Any number 0 and up.  Format: (weightPositiveReaction, weightNeutralReaction, weightEmbarrassedReaction).")]
        private static float[] kStylerReactionWeightsNegativeStyleeReaction = { 5f, 25f, 70f };

        [Tunable]
        [TunableComment("Weighted probabilities of how a Sim who just styled another Sim will react when the styled Sim has a neutral reaction.  Can add up to any value.  Valid values: Any number 0 and up.  Format: (weightPositiveReaction, weightNeutralReaction, weightEmbarrassedReaction).")]
        private static float[] kStylerReactionWeightsNeutralStyleeReaction = { 30f, 60f, 10f };

        [Tunable]
        [TunableComment("Weighted probabilities of how a Sim who just styled another Sim will react when the styled Sim has a positive reaction.  Can add up to any value.  Valid values: Any number 0 and up.  Format: (weightPositiveReaction, weightNeutralReaction, weightEmbarrassedReaction).")]
        private static float[] kStylerReactionWeightsPositiveStyleeReaction = { 80f, 15f, 5f };

        #endregion

        #region NPC Generation

        /// <summary>
        /// NPC stylist role. When started, it raises the Sim's Styling skill to kSkillLevelStylist
        /// and registers the role giver's interaction on the Sim. When a role that was active ends,
        /// it sends the Sim home. CanSimReceiveMakeover and ShouldDoRelationshipCheck treat holders
        /// of this role specially.
        /// </summary>
        public class StylistRole : Role
        {
            [Tunable, TunableComment("Range:  0 - 10  Description:  The skill level of the NPC Stylist")]
            private static int kSkillLevelStylist = 10;

            private StylistRole()
            {
            }

            public StylistRole(RoleData data, SimDescription s, IRoleGiver roleGiver) : base(data, s, roleGiver)
            {
            }

            public override string CareerTitleKey
            {
                get
                {
                    return "Gameplay/Roles/RoleStylist:StylistCareerTitle";
                }
            }

            public override string TooltipTitleKey
            {
                get
                {
                    return this.CareerTitleKey;
                }
            }

            public override bool TestForUserDirectedOnly()
            {
                return false;
            }

            protected override void StartRole()
            {
                base.StartRole();
                Skill skill = this.mSim.SkillManager.AddElement(SkillNames.Styling);
                // Forces whole levels until the target is reached, so kSkillLevelStylist must be a
                // level the skill can reach for the loop to stop.
                while (skill.SkillLevel < StylistRole.kSkillLevelStylist)
                {
                    skill.ForceGainPointsForLevelUp();
                }
                this.mRoleGivingObject.AddRoleGivingInteraction(this.mSim.CreatedSim);
            }

            protected override void EndRole()
            {
                // IsActive is read before base.EndRole, so the go-home step uses the state the
                // role had while running.
                bool wasActive = this.IsActive;
                base.EndRole();
                if (wasActive && this.mSim.CreatedSim != null)
                {
                    Sim.MakeSimGoHome(this.mSim.CreatedSim, false);
                }
            }

            /// <summary>
            /// Returns the Sim of the first active Stylist-type role that is on the given lot and
            /// whose role object is a StylistRole, or null when none matches.
            /// </summary>
            public static Sim GetOnDutyNpcStylistOnLot(Lot lot)
            {
                List<Role> roles = RoleManager.GetRolesOfType(Role.RoleType.Stylist);
                foreach (Role role in roles)
                {
                    if (!(role.IsActive))
                    {
                        continue;
                    }

                    if (role.SimInRole == null)
                    {
                        continue;
                    }

                    if (role.SimInRole.LotCurrent != lot)
                    {
                        continue;
                    }

                    StylistRole stylistRole = role as StylistRole;
                    if (stylistRole == null)
                    {
                        continue;
                    }

                    return role.SimInRole;
                }

                return null;
            }

            /// <summary>
            /// Social for joining the Stylist active career, offered on a Sim that holds an active
            /// StylistRole.
            /// </summary>
            public sealed class JoinActiveCareerStylistSocial : SocialInteractionA
            {
                public JoinActiveCareerStylistSocial()
                {
                }

                #region Definition

                public readonly static InteractionDefinition Singleton = new JoinActiveCareerStylistSocial.Definition("Join Stylist Active Career");

                private sealed class Definition : SocialInteractionA.Definition
                {
                    public Definition()
                    {
                    }

                    public Definition(string text)
                        : base(text, new string[0], null, false)
                    {
                    }

                    /// <summary>
                    /// Both Sims' postures must allow normal socials, and the target must hold an
                    /// active StylistRole, before the base social test runs.
                    /// </summary>
                    protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        if (!actor.Posture.AllowsNormalSocials())
                        {
                            return false;
                        }
                        if (!target.Posture.AllowsNormalSocials())
                        {
                            return false;
                        }

                        if (!target.SimDescription.HasActiveRole)
                        {
                            return false;
                        }
                        if (!(target.SimDescription.AssignedRole is StylistRole))
                        {
                            return false;
                        }
                        return base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
                    }
                }

                #endregion
            }
        }

        #endregion

        /// <summary>
        /// Signature of the completion hook PostMakeover calls. Through out parameters, an
        /// implementation returns the extra relationship change to add on a Bad reaction and
        /// whether an incomplete job notice was shown. OnMakeoverCompletedByUserDirectedStyler
        /// matches it.
        /// </summary>
        public delegate void OnMakeoverCompletedCallback(Sim stylee, Sim styler, SkillLevel styleeReactionType, MakeoverOutcome makeoverOutcome, out float relationshipChange, out bool showedJobIncompleteTns);

        #region Uniform Verify

        /// <summary>
        /// The Conditional attributes drop calls to this method unless EA_DEBUGRELEASE or EA_DEBUG
        /// is defined where it is called. It tries to generate an outfit for each stored uniform
        /// name under the EP8 product version.
        /// </summary>
        [Conditional("EA_DEBUGRELEASE"), Conditional("EA_DEBUG")]
        public static void VerifyStylingUniforms()
        {
            if (sMakeoverUniforms == null)
            {
                return;
            }

            foreach (KeyValuePair<OutfitCategories, Dictionary<CASAgeGenderFlags, List<string>>> outerKvpair in sMakeoverUniforms)
            {
                foreach (KeyValuePair<CASAgeGenderFlags, List<string>> innerKvpair in outerKvpair.Value)
                {
                    foreach (string number in innerKvpair.Value)
                    {
                        SimOutfit outfit;
                        OutfitUtils.TryGenerateSimOutfit(number, ProductVersion.EP8, out outfit);
                    }
                }
            }
        }

        #endregion

        #region Uniform Parse

        /// <summary>
        /// Parses one comma-separated cell of a row into full uniform names and stores them under
        /// the category and age and gender key. An empty or unparsable cell adds nothing. Each
        /// number becomes the prefix, an underscore, the age prefix, m or f, another underscore,
        /// then the number. So number 3 in the Everyday column for a male gives stylish_, then the
        /// age prefix, then m_3.
        /// </summary>
        private static void ParseCommaSeparatedOutfits(string columnName, XmlDbRow row, OutfitCategories category, CASAgeGenderFlags ageGender, string packagePrefix)
        {
            string[] uniformNumbers;
            if (!ParserFunctions.ParseCommaSeparatedString(row.GetString(columnName), out uniformNumbers))
            {
                return;
            }
            // Any flags without the Male bit count as female.
            string gender = ((ageGender & CASAgeGenderFlags.Male) != 0) ? "m" : "f";
            packagePrefix = packagePrefix + "_" + OutfitUtils.GetAgePrefix(ageGender) + gender + "_";
            List<string> uniforms = new List<string>();
            foreach (string param in uniformNumbers)
            {
                uniforms.Add(packagePrefix + param);
            }

            Dictionary<CASAgeGenderFlags, List<string>> outerDic;
            if (!sMakeoverUniforms.TryGetValue(category, out outerDic))
            {
                outerDic = new Dictionary<CASAgeGenderFlags, List<string>>();
                sMakeoverUniforms.Add(category, outerDic);
            }
            // Dictionary.Add throws when the same age and gender appear on a second row for this
            // category, so each pair may appear only once in the table.
            outerDic.Add(ageGender, uniforms);
        }

        /// <summary>
        /// Reads the MakeoverUniforms data and returns quietly when it or its Uniforms table is
        /// missing. Each row names an age and a gender and fills six category columns.
        /// MakeoverFailure names use the makeoverFailure prefix, and the other five use stylish.
        /// </summary>
        public static void ParseMakeoverOutfits()
        {
            XmlDbData data = XmlDbData.ReadData("MakeoverUniforms");
            if (data == null || data.Tables == null)
            {
                return;
            }

            if (!data.Tables.ContainsKey("Uniforms"))
            {
                return;
            }

            XmlDbTable uniformsTable = data.Tables["Uniforms"];
            foreach (XmlDbRow row in uniformsTable.Rows)
            {
                CASAgeGenderFlags ageFlags;
                CASAgeGenderFlags genderFlags;
                // Rows whose Age or Gender cannot be parsed are skipped; the third arguments are
                // the defaults handed to TryParseEnum.
                if (!(ParserFunctions.TryParseEnum<CASAgeGenderFlags>(row.GetString("Age"), out ageFlags, CASAgeGenderFlags.Adult)
                    && ParserFunctions.TryParseEnum<CASAgeGenderFlags>(row.GetString("Gender"), out genderFlags, CASAgeGenderFlags.Male)))
                {
                    continue;
                }

                // The combined age and gender flags form the same key GetRandomMakeoverUniform
                // builds, where young adults are looked up as Adult.
                ParseCommaSeparatedOutfits("MakeoverFailure", row, OutfitCategories.MakeoverFailure, ageFlags | genderFlags, "makeoverFailure");
                ParseCommaSeparatedOutfits("Everyday", row, OutfitCategories.Everyday, ageFlags | genderFlags, "stylish");
                ParseCommaSeparatedOutfits("Formal", row, OutfitCategories.Formal, ageFlags | genderFlags, "stylish");
                ParseCommaSeparatedOutfits("Sleepwear", row, OutfitCategories.Sleepwear, ageFlags | genderFlags, "stylish");
                ParseCommaSeparatedOutfits("Athletic", row, OutfitCategories.Athletic, ageFlags | genderFlags, "stylish");
                ParseCommaSeparatedOutfits("Swimwear", row, OutfitCategories.Swimwear, ageFlags | genderFlags, "stylish");
            }
        }

        #endregion
    }
}
