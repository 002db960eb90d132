/*
 * Runs a teen-hosted party, a variant of the wild party that is tied to the situation in which a
 * teen's parents are out of town. When the party starts, it notifies the host's parents-gone
 * situation. Each arriving guest gets a break-up interaction aimed at the host and at any teen
 * co-hosts, and running it sends everyone off the actor's home lot. Static helpers check whether
 * parents are gone. After a load, they either reset a vacation trigger or collapse the whole
 * scenario: bring the parents back, then exit the party and every police break-up situation.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.Dialogs;
using System;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Socializing;
namespace Sims3.Gameplay.Situations
{
    public class TeenParty : WildParty
    {
        /// <summary>
        /// Static, so every TeenParty instance shares these tuning values; both GetParams and
        /// TeenPartyParams return this same object.
        /// </summary>
        [Tunable]
        [TunableComment("Tunable party parameters")]
        private static PartyParams kTeenPartyParams = new PartyParams();

        public override PartyParams GetParams()
        {
            return kTeenPartyParams;
        }

        public static PartyParams TeenPartyParams => kTeenPartyParams;

        public TeenParty()
        {
        }

        public TeenParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime)
            : base(lot, host, guests, clothingStyle, startTime)
        {
        }

        /// <summary>
        /// Sims at this party are driven by the BeAtTeenParty commodity instead of the base party's
        /// motive.
        /// </summary>
        public override CommodityKind BeAtHostedSituationMotive(Sim sim)
        {
            return CommodityKind.BeAtTeenParty;
        }

        public override void OnHappening()
        {
            base.OnHappening();
            // This is null when the host has no parents-gone situation; the party still starts,
            // but nothing is notified.
            ParentsLeavingTownSituation goneSit = Host.GetSituationOfType<ParentsLeavingTownSituation>();
            if (goneSit != null)
            {
                goneSit.TeenPartyHasStarted();
            }
        }

        public override void OnSimGoingHome(Sim sim)
        {
            // Situation-specific interactions are removed before the base going-home handling
            // runs.
            RemoveAllInteractionsFromThisSituation();
            base.OnSimGoingHome(sim);
        }

        public override void OnGuestHasArrived(Sim sim)
        {
            base.OnGuestHasArrived(sim);
            // The string is the full name of the nested Definition type. The host always gets this
            // interaction, while co-hosts get it only if they are teens.
            base.AddSituationSpecificInteraction(sim, Host, BreakUpParty.Singleton, null, null, null, "Sims3.Gameplay.Situations.TeenParty+BreakUpParty+Definition");
            foreach (Sim host in OtherHosts)
            {
                if (host.SimDescription.Teen)
                {
                    base.AddSituationSpecificInteraction(sim, host, BreakUpParty.Singleton, null, null, null, "Sims3.Gameplay.Situations.TeenParty+BreakUpParty+Definition");
                }
            }
        }

        public override Party.PartyType TypeOfParty => Party.PartyType.TeenParty;

        /// <summary>
        /// Returns true only for a non-null teen whose parents-gone situation exists and reports
        /// the parents as out of town. A null sim, a non-teen or a missing situation all give
        /// false.
        /// </summary>
        public static bool CanSimThrowTeenParty(Sim teen)
        {
            if (teen != null && teen.SimDescription.Teen)
            {
                ParentsLeavingTownSituation goneSitTeen = ParentsLeavingTownSituation.FindParentsGoneSituationInvolvingTeen(teen);
                if (goneSitTeen != null && goneSitTeen.AreParentsOutOfTown())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike CanSimThrowTeenParty, this checks every teen in the sim's household and returns
        /// true on the first one whose parents are out of town. The sim must have a household.
        /// </summary>
        public static bool ParentsAreGone(Sim sim)
        {
            foreach (Sim member in sim.Household.Sims)
            {
                if (member != null && member.SimDescription.Teen)
                {
                    ParentsLeavingTownSituation goneSitTeen = ParentsLeavingTownSituation.FindParentsGoneSituationInvolvingTeen(member);
                    if (goneSitTeen != null && goneSitTeen.AreParentsOutOfTown())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks every sim on the actor's home lot. Sims that fail IsSimValidForLeaving are
        /// skipped, as are sims in simsToNotSendHome; a null list excludes nobody.
        /// </summary>
        public static void MakeEveryoneGoHome(Sim actor, List<Sim> simsToNotSendHome)
        {
            foreach (Sim partyGuest in actor.LotHome.GetSims())
            {
                if (!SocialCallback.IsSimValidForLeaving(partyGuest))
                {
                    continue;
                }
                if (simsToNotSendHome != null && simsToNotSendHome.Contains(partyGuest))
                {
                    continue;
                }
                VisitSituation visitingSitGuest = VisitSituation.FindVisitSituationInvolvingGuest(partyGuest);
                if (visitingSitGuest != null)
                {
                    // Visitors are marked as asked to leave before they are sent home.
                    visitingSitGuest.Reason = VisitSituation.GuestLeaveReason.AskedToLeave;
                }
                // Guests run home with their forced push priority.
                Sim.MakeSimGoHome(partyGuest, false, partyGuest.ForcePushPriority(), Sim.WalkStyle.Run, null, null, null);
            }
        }


        /// <summary>
        /// Acts only on the active household. If GameUtils reports ProductVersion.EP4 as installed,
        /// only the vacation trigger is reset; otherwise the teen party scenario is collapsed.
        /// </summary>
        public static void PostLoadFixup()
        {
            Household household = Household.ActiveHousehold;
            if (household != null)
            {
                if (GameUtils.IsInstalled(ProductVersion.EP4))
                {
                    household.ResetVacationTriggerIfNeeded();
                }
                else
                {
                    CollapseTeenPartyScenario(household);
                }
            }
        }

        /// <summary>
        /// The order matters: first the alarm is removed, then the parents come back, the party
        /// exits, and finally every police break-up situation exits. A null household does nothing.
        /// </summary>
        public static void CollapseTeenPartyScenario(Household activeHousehold)
        {
            if (activeHousehold == null)
            {
                return;
            }
            TeenParty tp = null;
            ParentsLeavingTownSituation pgts = null;
            activeHousehold.RemoveParentsFreeVacationAlarm();
            foreach (Sim member in activeHousehold.Sims)
            {
                // Only the first parents-gone situation found among the members is kept.
                if (pgts == null)
                {
                    pgts = ParentsLeavingTownSituation.FindParentsGoneSituationInvolvingTeen(member);
                }
                // Only a teen's situation is checked, and the first party found wins.
                if (tp == null && member.SimDescription.Teen)
                {
                    tp = member.GetSituationOfType<TeenParty>();
                }
            }
            // Parents are brought back only while they are still out of town.
            if (pgts != null && pgts.AreParentsOutOfTown())
            {
                pgts.BringParentsBack();
            }
            if (tp != null)
            {
                tp.Exit();
            }
            // Scans the global situation list, so police break-up situations are ended wherever
            // they are, not just on this household's lot.
            foreach (Situation sit in Situation.sAllSituations)
            {
                if (sit is PoliceBreakTeenPartySituation)
                {
                    sit.Exit();
                }
            }
        }

        public class BreakUpParty : Interaction<Sim, Sim>
        {
            private sealed class Definition : InteractionDefinition<Sim, Sim, BreakUpParty>
            {
                /// <summary>
                /// Whether the interaction is available is decided entirely by
                /// ParentsLeavingTownSituation.BreakUpPartyTest.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return ParentsLeavingTownSituation.BreakUpPartyTest(a, target);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The actor routes to within 1 unit of the target, plays the break-up animation and
            /// sends everyone on the actor's home lot home. The work sits between
            /// StandardEntry/BeginCommodityUpdates and EndCommodityUpdates/StandardExit, and the
            /// interaction always reports success.
            /// </summary>
            protected override bool Run()
            {
                Actor.RouteToDynamicObjectRadius(Target, 1f, null, null);
                StandardEntry(false);
                BeginCommodityUpdates();
                TeenParty tp = Target.GetSituationOfType<TeenParty>();
                _ = tp.Lot;
                Actor.PlaySoloAnimation("a_teenParty_breakParty_x", ProductVersion.EP4);
                // With a null exclusion list, only IsSimValidForLeaving decides who stays.
                MakeEveryoneGoHome(Actor, null);
                EndCommodityUpdates(true);
                StandardExit(false);
                return true;
            }
        }
    }
}
