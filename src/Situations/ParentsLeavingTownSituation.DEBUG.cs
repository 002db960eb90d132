/*
 * Three immediate, actorless interactions on a Sim let the parents-away event be driven by hand.
 * One offers the free-vacation dialog to the active household, one ends an ongoing absence at
 * once, and one forces the police warning for a running teen party. Each Definition's Test limits
 * the action to the active household, or to a target with no household, and greys it out with a
 * localized tooltip when the situation is in the wrong state. Each Run then looks the situation up
 * again and calls the matching static or instance method of ParentsLeavingTownSituation.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
    public partial class ParentsLeavingTownSituation
    {
        /// <summary>
        /// Starts the free-vacation offer for the active household. It only shows the dialog; the
        /// situation itself is created only if the player accepts it.
        /// </summary>
        public class DEBUG_HaveParentsTakeFreeVacation : ImmediateInteraction<Sim, Sim>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, DEBUG_HaveParentsTakeFreeVacation>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "Debug: Have Parents Take Free Vacation";
                }

                /// <summary>
                /// Offered only when no ParentsLeavingTownSituation already involves the target,
                /// the game is not on vacation, and the target's household passes the same
                /// eligibility check that the random offer uses.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target == null)
                    {
                        return false;
                    }
                    Household household = target.Household;
                    // A target with no household gets past this check, but
                    // HouseholdContainsValidTeenAndAdults returns false for null, so such a target
                    // ends up greyed out with the "NoValidFamily" tooltip.
                    if (household != null && household != Household.ActiveHousehold)
                    {
                        return false;
                    }
                    if (GameUtils.IsOnVacation())
                    {
                        return false;
                    }
                    ParentsLeavingTownSituation parentsLeavingTownSituation = FindParentsGoneSituationInvolvingTeen(target);
                    if (parentsLeavingTownSituation != null)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("ParentsAreAlreadyGone"));
                        return false;
                    }
                    if (!HouseholdContainsValidTeenAndAdults(household))
                    {
                        greyedOutTooltipCallback = () => LocalizeString("NoValidFamily");
                        return false;
                    }
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Uses the active household rather than the target's, which Test has already matched.
            /// TryGetAdultsAndTeens skips Sims whose situations forbid leaving town, so it can
            /// still find no teen or no adult; then Run returns false. Once the dialog has been
            /// shown, Run returns true whether or not the player accepts.
            /// </summary>
            protected override bool Run()
            {
                List<Sim> teens;
                List<Sim> adults;
                Household activeHousehold = Household.ActiveHousehold;
                if (TryGetAdultsAndTeens(activeHousehold, out teens, out adults))
                {
                    TryShowingDialogForVacation(activeHousehold, teens, adults);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Ends the absence right away instead of waiting for the vacation alarms.
        /// </summary>
        public class DEBUG_BringParentsBackFromFreeVacation : ImmediateInteraction<Sim, Sim>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, DEBUG_BringParentsBackFromFreeVacation>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "Debug: Bring Parents Back From Vacation";
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target == null)
                    {
                        return false;
                    }
                    Household household = target.Household;
                    if (household != null && household != Household.ActiveHousehold)
                    {
                        return false;
                    }
                    // Searches every Sim of the household, so the target need not be one of the
                    // situation's teens.
                    ParentsLeavingTownSituation parentsLeavingTownSituation = FindParentsGoneSituationForHousehold(household);
                    if (parentsLeavingTownSituation == null)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("NoAdultsAway"));
                        return false;
                    }
                    // In ParentsAreBack the adults are already on their way home, so ending the
                    // absence again is blocked.
                    if (parentsLeavingTownSituation.Child is ParentsAreBack)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("ParentsAlreadyBack"));
                        return false;
                    }
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // BringParentsBack only acts in the ParentsAreAway state and has no effect in any
                // other state.
                ParentsLeavingTownSituation parentsLeavingTownSituation = FindParentsGoneSituationForHousehold(Target.Household);
                parentsLeavingTownSituation?.BringParentsBack();
                return true;
            }
        }

        /// <summary>
        /// Sends the police warning for the teen party hosted by one of the situation's teens,
        /// skipping the random roll.
        /// </summary>
        public class DEBUG_BringCop : ImmediateInteraction<Sim, Sim>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, DEBUG_BringCop>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "Debug: Bring Cop While parents are out";
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Household household = target.Household;
                    if (household != null && household != Household.ActiveHousehold)
                    {
                        return false;
                    }
                    ParentsLeavingTownSituation parentsLeavingTownSituation = FindParentsGoneSituationInvolvingTeen(target);
                    if (parentsLeavingTownSituation == null)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("NoAdultsAway"));
                        return false;
                    }
                    if (parentsLeavingTownSituation.Child is ParentsAreBack)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("ParentsAlreadyBack"));
                        return false;
                    }
                    // Only a party hosted by one of the situation's teens counts; a party the
                    // teens merely attend does not.
                    TeenParty teenPartyForParentLeavingSituation = parentsLeavingTownSituation.GetTeenPartyForParentLeavingSituation();
                    if (teenPartyForParentLeavingSituation == null)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("NoTeenParty"));
                        return false;
                    }
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // force: true skips ChanceForPoliceToArrive; the warning call and the arrival
                // alarm then follow the normal path in MakePoliceShowUp.
                ParentsLeavingTownSituation parentsLeavingTownSituation = FindParentsGoneSituationInvolvingTeen(Target);
                parentsLeavingTownSituation?.MakePoliceShowUp(force: true);
                return true;
            }
        }
    }
}
