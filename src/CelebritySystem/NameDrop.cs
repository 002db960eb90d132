/*
 * Defines the Name Drop social, which is offered under the Try To Impress menu and lets the actor
 * pick a celebrity they know to mention to the target Sim. The Definition's Test and its Sim
 * picker both use one filter, GetKnownCelebrities. As a result, once the shared celebrity test
 * passes, the option is greyed out exactly when the picker would have no rows. The filter starts
 * from the celebrities the actor knows in this world and keeps the ones the actor likes enough.
 * Actors with the XFactor trait face a lower liking bar.
 */
using System;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem {
    public sealed class NameDrop : SocialInteractionA, ICelebrityImpressInteraction {
        [Tunable, TunableComment("When running 'Name Drop' interaction on a not-yet-impressed " +
            "Celebrity Sim, it will be accepted if the Celebrity Sim you're talking to and the " +
            "Celebrity Sim chosen from the Sim Picker dialog are within this many Celebrity " +
            "Levels of each other. Positive integer.")]
        public static int kCelebrityLevelDeltaThresholdForNameDropAccept = 1;

        [Tunable]
        [TunableComment("This is the minimum amount of LTR liking that is necessary to be able " + 
            "to name drop a sim that has relatinoship with you. First value is for a regular sim. " + 
            "Second value is for an actor that has XFactor trait. Positive float array. Range: [0, 100]. " + 
            "Initial GPE Default: 30f, 20f.")]        
        private static float[] kLtrLikingThresholdToNameDrop = new float[] { 30f, 20f };

        [Tunable, TunableComment("While performing Name Drop, the delta in celebrity level is " +
            "multipled by this number to convert it into impress points. If the delta is negative, " +
            "this multipler is not used and impress poitns are set to zero. Initial GPE default: 30.")]
        public static float kCelebrityLevelDeltaConversionToImpressPoints = 30f;

        /// <summary>
        /// Shared definition instance used to create NameDrop interactions.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        public sealed class Definition : SocialInteractionA.Definition {
            public const string kLocalizationKeyNoKnownCelebrities = "NoKnownCelebrities";

            public const int kCelebrityColumnWidth = 120;

            /// <summary>
            /// Set only by the bool constructor; GetPath localizes with its own argument.
            /// </summary>
            bool mIsFemale;

            public Definition() {}
            /// <summary>
            /// Passes the fixed name "Name Drop" and an empty path to the base; the parameterless
            /// constructor relies on the base defaults instead.
            /// </summary>
            public Definition( bool isFemale ) : base("Name Drop", new string[0], null, false) {
                mIsFemale = isFemale;
            }

            protected override InteractionInstance CreateInstance( ref InteractionInstanceParameters parameters ) {
                SocialInteractionA interaction = new NameDrop();
                interaction.Init(ref parameters);
                return interaction;
            }

            protected override string GetInteractionName( Sim s, Sim target, InteractionObjectPair interaction ) {
                // The trailing ellipsis signals that choosing the entry leads on to the Sim
                // picker.
                return CelebrityManager.LocalizeString(s.IsFemale, "NameDropMenuName") +
                    Localization.Ellipsis;
            }

            /// <summary>
            /// A one-element path places Name Drop directly under the impress menu, with no
            /// submenu.
            /// </summary>
            public override string[] GetPath( bool isFemale ) {
                return new string[] { CelebrityManager.GetLocalizedImpressPieMenuPath(isFemale) };
            }

            public override void PopulatePieMenuPicker( ref InteractionInstanceParameters parameters, out
            List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows )
            {
                // The outputs start as null with one selectable row; if no celebrity qualifies,
                // listObjs and headers stay null and no picker content is built.
                listObjs = null;
                headers = null;
                NumSelectableRows = 1;

                // Uses the same filter as Test, so the rows match whatever made the option
                // available.
                List<SimDescription> knownCelebrityDescriptions = GetKnownCelebrities(parameters.Actor as Sim, parameters.Target as Sim);
                if (knownCelebrityDescriptions.Count > 0) {
                    // Adds one extra column showing each listed celebrity's level;
                    // GetLocalizedCelebrityColumnCellText fills it in row by row.
                    SimPickerAdditionalTextColumn celebrityColumn;
                    celebrityColumn.HeaderTextId = "Ui/Caption/ObjectPicker:CelebrityLevel";
                    celebrityColumn.HeaderTooltipId = "Ui/Caption/ObjectPicker:CelebrityLevelTooltip";
                    celebrityColumn.Width = Definition.kCelebrityColumnWidth;
                    celebrityColumn.GetCellText = GetLocalizedCelebrityColumnCellText;

                    List<SimPickerAdditionalTextColumn> columns = new List<SimPickerAdditionalTextColumn>();
                    columns.Add(celebrityColumn);
                    PopulateSimPicker(ref parameters, out listObjs, out headers,
                        knownCelebrityDescriptions, false, columns);
                }
            }

            protected override bool Test( Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback ) {
                // The shared celebrity test must pass first. Only after that is the
                // known-celebrity list checked, and an empty list greys the option out with the
                // NoKnownCelebrities tooltip.
                if (CelebrityManager.CelebrityInteractionsCommonTest(a, target)) {
                    if (GetKnownCelebrities(a, target).Count == 0) {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CelebrityManager.LocalizeString(a.
                            IsFemale, Definition.kLocalizationKeyNoKnownCelebrities, a));

                        return false;
                    }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Localizes the level text using the listed Sim's own gender and the Level from that
            /// Sim's CelebrityManager.
            /// </summary>
            public static string GetLocalizedCelebrityColumnCellText( SimDescription actor, SimDescription simDescription ) {
                return CelebrityManager.LocalizeString(simDescription.IsFemale, "CelebrityLevelForSimPicker",
                    simDescription.CelebrityManager.Level);
            }

            /// <summary>
            /// Always returns a freshly built list; the list may be empty but is never null.
            /// </summary>
            static List<SimDescription> GetKnownCelebrities( Sim actor, Sim target ) {
                List<SimDescription> namedropableCelebrities = new List<SimDescription>();
                List<SimDescription> celebritiesSeenInThisWorld = actor.CelebrityManager.GetCelebritiesKnownInThisWorld();
                SimDescription playerSim = actor.SimDescription;
                SimDescription targetSim = target.SimDescription;
                ulong targetSimId = targetSim.SimDescriptionId;

                // Turns the trait into an index into kLtrLikingThresholdToNameDrop: 0 for a
                // regular Sim and 1 for an XFactor Sim. With the defaults {30, 20}, an XFactor
                // actor needs liking of at least 20, and everyone else needs at least 30.
                int xFactorMultiplier = actor.HasTrait(TraitNames.XFactor) ? 1 : 0;
                float minimumLtrLiking = kLtrLikingThresholdToNameDrop[xFactorMultiplier];

                foreach (SimDescription simDescription in celebritiesSeenInThisWorld) {
                    // Skips celebrities younger than young adult, and skips the conversation
                    // target itself.
                    if (simDescription.YoungAdultOrAbove && (simDescription.SimDescriptionId != targetSimId)) {
                        // A celebrity counts only when a relationship with the actor is returned;
                        // a null result is skipped. Liking exactly at the threshold passes,
                        // because the comparison is >=.
                        Relationship relationship = Relationship.Get(playerSim, simDescription, false);
                        if (relationship != null && relationship.LTR.Liking >= minimumLtrLiking) {
                            namedropableCelebrities.Add(simDescription);
                        }
                    }
                }

                return namedropableCelebrities;
            }
        }
    }
}
