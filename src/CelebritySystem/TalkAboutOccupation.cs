/*
 * Defines the Talk About Occupation social, which appears as a submenu of the Try To Impress menu
 * with one entry per occupation plus an optional unemployment entry. AddInteractions scores every
 * eligible occupation through CelebrityManager and sorts the scores high to low using
 * ImpressMerticTuple. It offers the best positive-scoring occupations first and removes each one
 * from the list of allowed occupation names. It then may add the unemployment entry, and fills the
 * remaining slots from the leftover names, starting at an index from
 * CelebrityManager.GetRandomSeed and wrapping around. Each entry is a new Definition carrying
 * either an occupation or the unemployment flag, which GetInteractionName and GetPath read to
 * label and place it.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using System;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem {
    public sealed class TalkAboutOccupation : SocialInteractionA, ICelebrityImpressInteraction {
        [Tunable, TunableComment("When running 'Talk About Occupation' interaction on a not-yet-" +
            "impressed Celebrity Sim, we will only create pie menu options for the playable Sim's " +
            "Occupations (current/retired/quit) with an Occupation Level greater than or equal to " +
            "this value.")]
        public static int kMinOccupationLevelForTalkAboutOccupation = 1;

        [Tunable, TunableComment("If both the participants have a matching occupation, we grant a bonus " +
            "impress points. At the same time, if actor doesn't have the occupation but picks a occupation " +
            "that the celebrity possesses, we grant the same bonus impress points. Positive floats. " +
            "Length: 5. i.e. for every celebrity level from 1 through 5.")]
        public static float[] kBonusImpressPointsForSameOccupationOrGoodChoiceOfOccupation = new float[] { 10, 13, 15, 18, 20 };

        [Tunable, TunableComment("Additional Impress Points granted if player is currently in the film career.")]
        public static float kBonusImpressPointsForHavingFilmCareer = 10;

        [Tunable, TunableComment("The Try To Impress... Talk About Occupation... will show at most " +
            "these many occupations in its nested pie menu. Positive Integer. Initial GPE default: 12")]
        public static int kMaximumNumberOfOccupationsInPieMenu = 12;

        [Tunable, TunableComment("The Try To Impress... Talk About Occupation... will show at most " +
            "these many best option occupations in its nested pie menu i.e. these are skills with the " +
            "highest yielding impress points. Positive Integer. This number should be smaller than " +
            "kMaximumNumberOfOccupationsInPieMenu. Initial GPE default: 5.")]
        public static int kMaximumNumberOfBestChoiceOccupationsInPieMenu = 5;

        /// <summary>
        /// Root definition with no occupation set and Unemployment false; its AddInteractions
        /// builds the per-occupation entries.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        public sealed class Definition : SocialInteractionA.Definition {
            private const string kLocalizationKeyNoOccupationHighEnough = "NoOccupationHighEnough";

            /// <summary>
            /// The occupation this entry talks about; OccupationNames.Undefined marks the submenu
            /// root in GetInteractionName and GetPath.
            /// </summary>
            public OccupationNames Occupation;

            /// <summary>
            /// Set only through the bool constructor; when true it takes precedence over Occupation
            /// in GetInteractionName and GetPath.
            /// </summary>
            public bool Unemployment;

            public Definition() : base("Talk About Occupation", new string[0], null, false) {}
            public Definition( OccupationNames occupation ) : base("Talk About Occupation", new string[0], null,
                false)
            {
                Occupation = occupation;
            }

            public Definition( bool unemployment ) : base("Talk About Occupation", new string[0], null, false) {
                Unemployment = unemployment;
            }

            protected override InteractionInstance CreateInstance( ref InteractionInstanceParameters parameters ) {
                SocialInteractionA interaction = new TalkAboutOccupation();
                interaction.Init(ref parameters);
                return interaction;
            }

            protected override void AddInteractions( InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results ) {
                // Both lists are created lazily together, so if either is still null after the
                // loop, no occupation passed the filters and nothing is added.
                List<ulong> listOfAllowedOccupationNames = null;
                List<ImpressMerticTuple> listForBestChoiceOccupations = null;

                foreach (OccupationNames occupationName in Enum.GetValues(typeof(OccupationNames))) {
                    Occupation occupation = CareerManager.GetStaticOccupation(occupationName);
                    // Skips occupations that have no static data, and never offers School.
                    if ((occupation != null) && !(occupation is School)) {
                        Career career = occupation as Career;
                        SimDescription actorSimDescription = actor.SimDescription;
                        // Occupations that are not a Career skip the age test; careers must accept
                        // the actor's age.
                        if ((career == null) || career.CareerAgeTest(actorSimDescription)) {
                            // Active careers also need static data whose ValidAges flags include
                            // the actor's age; if the bitwise AND is zero, the occupation is
                            // dropped.
                            if (occupation is ActiveCareer.ActiveCareer) {
                                ActiveCareerStaticData acareerData = ActiveCareer.ActiveCareer.GetActiveCareerStaticData(occupationName);
                                if ((acareerData == null) || ((acareerData.ValidAges & actorSimDescription.Age) == 0)) {
                                    continue;
                                }
                            }

                            if (listOfAllowedOccupationNames == null) {
                                listOfAllowedOccupationNames = new List<ulong>();
                            }

                            listOfAllowedOccupationNames.Add(((ulong)occupationName));

                            if (listForBestChoiceOccupations == null) {
                                listForBestChoiceOccupations = new List<ImpressMerticTuple>();
                            }

                            // Each eligible occupation is scored against this target, so the best
                            // ones can be picked after sorting.
                            float score = CelebrityManager.GetCelebrityImpressPointsForTalkAboutOccupation(actor, target, occupationName, false);
                            ImpressMerticTuple tuple = new ImpressMerticTuple((ulong)occupationName, score);
                            listForBestChoiceOccupations.Add(tuple);
                        }
                    }
                }

                if ((listForBestChoiceOccupations == null) || (listOfAllowedOccupationNames == null)) {
                    return;
                }

                // ImpressMerticTuple orders descending, so index 0 holds the highest score.
                listForBestChoiceOccupations.Sort();

                // Counts every entry added, whether a best choice, the unemployment entry or a
                // fill entry, so kMaximumNumberOfOccupationsInPieMenu caps all three together;
                // with the defaults that means up to 5 best choices and 12 entries in total.
                int currentPieMenuOptionCount = 0;

                // Best choices are capped at the tunable, so up to five
                // with the defaults.
                for (int bestChoiceIndex = 0; ((bestChoiceIndex < listForBestChoiceOccupations.Count) &&
                    (currentPieMenuOptionCount < TalkAboutOccupation.kMaximumNumberOfBestChoiceOccupationsInPieMenu) &&
                    (currentPieMenuOptionCount < TalkAboutOccupation.kMaximumNumberOfOccupationsInPieMenu));
                    ++currentPieMenuOptionCount, ++bestChoiceIndex)
                {
                    ImpressMerticTuple tuple = listForBestChoiceOccupations[bestChoiceIndex];
                    // The list is sorted descending, so once a score is zero or below, every later
                    // score is too.
                    if (tuple.Score <= 0) {

                        // this means that there is no remaining occupation of the Celebrity Sim
                        // known by the actor Sim and from whom the Celebrity Sim can gain
                        // impress points. Other occupations are useless since we can always at
                        // least gain the generic 'talk about occupations' impress points.

                        break;
                    }

                    // Metric holds the occupation enum value cast to ulong; it is cast back here
                    // to build the definition.
                    Definition interactionDefinition = new TalkAboutOccupation.Definition(((OccupationNames)
                        tuple.Metric));

                    results.Add(new InteractionObjectPair(interactionDefinition, target));

                    // remove from the list so we don't add a pie menu option twice

                    listOfAllowedOccupationNames.Remove(tuple.Metric);
                }

                // fill remaining occupation options up to the maximum allowed limit in a sorted manner
                int countOfRemainingOccupations = listOfAllowedOccupationNames.Count;
                // A separate countdown for the fill loop, so countOfRemainingOccupations can stay
                // fixed as the wrap-around divisor.
                int remainingOccupationOptions = countOfRemainingOccupations;

                // add unemployment option with some probabilty or if get impressed in this way
                float weight = (float) (1.0 / (countOfRemainingOccupations + 1));
                float workImpressPoints = CelebrityManager.
                    GetCelebrityImpressPointsForTalkAboutUnemployment(actor, target, false);

                // Offered whenever talking about unemployment would earn points. Otherwise it is
                // offered by chance with weight 1/(n+1) for n leftover occupations: 7 leftovers
                // give 0.125, and none gives 1. When added, it counts against the overall cap.
                if ((workImpressPoints > 0) || RandomUtil.RandomChance01(weight)) {
                    Definition interactionDefinition = new TalkAboutOccupation.Definition(true);
                    results.Add(new InteractionObjectPair(interactionDefinition, target));
                    currentPieMenuOptionCount++;
                }

                // The fill loop walks the leftover list as a ring from this start index, and
                // remainingOccupationOptions stops it after one full pass so no name repeats.
                // Example: 4 leftovers, start index 2 and room for 3 entries give indices 2, 3, 0.
                // With no leftovers the loop never runs, so the modulo by zero is never evaluated.
                int randomIndex = CelebrityManager.GetRandomSeed(actor, target, countOfRemainingOccupations);
                for ( ; ((currentPieMenuOptionCount < TalkAboutOccupation.kMaximumNumberOfOccupationsInPieMenu) &&
                    (remainingOccupationOptions > 0)); ++currentPieMenuOptionCount, --remainingOccupationOptions)
                {
                    Definition interactionDefinition = new TalkAboutOccupation.Definition((OccupationNames)
                        listOfAllowedOccupationNames[randomIndex]);

                    results.Add(new InteractionObjectPair(interactionDefinition, target));

                    // rotate around to the beginning of the list
                    randomIndex = ((randomIndex + 1) % countOfRemainingOccupations);
                }
            }

            protected override string GetInteractionName( Sim s, Sim target, InteractionObjectPair interaction ) {

                // Unemployment is checked first, so the bool constructor's entry is labelled
                // Unemployment whatever Occupation holds.
                if (this.Unemployment) {
                    return Localization.LocalizeString(s.IsFemale,
                        "Gameplay/CelebritySystem/CelebrityManager:Unemployment");
                }

                // The root entry shows the submenu label; entries with a real occupation show that
                // occupation's localized career name.
                if (this.Occupation == OccupationNames.Undefined) {
                    return GetLocalizedTalkAboutOccupationPieMenuPath(s.IsFemale);
                }

                return Careers.Occupation.GetLocalizedCareerName(this.Occupation, s.SimDescription);
            }

            public override string[] GetPath( bool isFemale ) {
                // The root's path is just [impress menu]. Occupation and unemployment entries get
                // [impress menu, Talk About Occupation submenu], which nests them under the root.
                bool isUnknownOcccupation = (this.Occupation == OccupationNames.Undefined);
                string[] result = new string[ (isUnknownOcccupation && !this.Unemployment) ? 1 : 2 ];
                result[0] = CelebrityManager.GetLocalizedImpressPieMenuPath(isFemale);
                if (!isUnknownOcccupation || this.Unemployment) {
                    result[1] = GetLocalizedTalkAboutOccupationPieMenuPath(isFemale);
                }

                return result;
            }

            protected override bool Test( Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback ) {
                // Only the shared celebrity test applies here; if no occupation qualifies,
                // AddInteractions simply adds nothing.
                return CelebrityManager.CelebrityInteractionsCommonTest(a, target);
            }

            /// <summary>
            /// Serves both as the root entry's name and as the second path element, so the submenu
            /// label and the root label match.
            /// </summary>
            static string GetLocalizedTalkAboutOccupationPieMenuPath( bool isFemale ) {
                return CelebrityManager.LocalizeString(isFemale,
                    "TalkAboutOccupationMenuPath") + Localization.Ellipsis;
            }
        }
    }
}
